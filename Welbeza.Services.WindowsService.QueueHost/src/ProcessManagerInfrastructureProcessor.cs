/*
 * Takes one queued XML status event, builds a ProcessManagerClass for the requesting user from the
 * message header, and forwards the instance ID with its previous and new status to
 * ProcessStatusChanged or ActivityStatusChanged, chosen by EVENT. Error text returned by those
 * calls, an unknown event and any exception raised while parsing or handling are all written to
 * the event log together with the whole message.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Welbeza.ProcessManager;

namespace Welbeza.Services.WindowsService.QueueHost
{
    /// <summary>
    /// The component of the PROCESSMANAGERINFRASTRUCTURE queue: a status event of 020's state engine (REQUEST with
    /// REQUESTHEADER USERID, SESSIONID, TENANTNAME and LANGUAGE, and INPUTXML with INSTANCEID, PREVSTATUS, NEWSTATUS,
    /// TRANSFERDATA and EVENT, as ChangeProcessState and ChangeActivityState send it) goes to ProcessStatusChanged
    /// (PROCESS_STATUS_CHANGED) or ActivityStatusChanged (ACTIVITY_STATUS_CHANGED) as the requesting user, which
    /// start the next activities.
    /// </summary>
    public class ProcessManagerInfrastructureProcessor : ALQueueComponent
    {
        public override void ProcessMessage(string QMessage)
        {
            XmlDocument objRequest = new XmlDocument();
            string strErrorXML = null;
            try
            {
                objRequest.LoadXml(QMessage);
                XmlNode objHeader = objRequest.SelectSingleNode("REQUEST/REQUESTHEADER");
                XmlNode objInput = objRequest.SelectSingleNode("REQUEST/INPUTXML");
                // SESSIONID and USERID must hold unsigned 64-bit integer text. A missing header
                // node makes SelectSingleNode return null, and the InnerText access then throws
                // into the catch below. The constructor takes language before tenant, unlike the
                // header's order.
                ProcessManagerClass objProcessManager = new ProcessManagerClass(Convert.ToUInt64(objHeader.SelectSingleNode("SESSIONID").InnerText),
                    Convert.ToUInt64(objHeader.SelectSingleNode("USERID").InnerText), objHeader.SelectSingleNode("LANGUAGE").InnerText, objHeader.SelectSingleNode("TENANTNAME").InnerText);
                string strInstanceID = objInput.SelectSingleNode("INSTANCEID").InnerText;
                string strPrevStatus = objInput.SelectSingleNode("PREVSTATUS").InnerText;
                string strNewStatus = objInput.SelectSingleNode("NEWSTATUS").InnerText;

                // The event name is upper-cased before matching, so "activity_status_changed" is
                // handled too.
                switch (objInput.SelectSingleNode("EVENT").InnerText.ToUpper())
                {
                    case "PROCESS_STATUS_CHANGED":
                        strErrorXML = objProcessManager.ProcessStatusChanged(strInstanceID, strPrevStatus, strNewStatus);
                        break;
                    case "ACTIVITY_STATUS_CHANGED":
                        // TRANSFERDATA is read only for activity events. Convert.ToBoolean accepts
                        // "true" or "false" in any case and throws on other text such as "1".
                        strErrorXML = objProcessManager.ActivityStatusChanged(strInstanceID, strPrevStatus, strNewStatus,
                            Convert.ToBoolean(objInput.SelectSingleNode("TRANSFERDATA").InnerText));
                        break;
                    default:
                        strErrorXML = "Unknown event " + objInput.SelectSingleNode("EVENT").InnerText;
                        break;
                }
                // A null or empty return means the call succeeded; any other text is logged as an
                // error.
                if (!string.IsNullOrEmpty(strErrorXML))
                {
                    LogErrorEvent(strErrorXML, QMessage);
                }
            }
            catch (Exception ex)
            {
                LogErrorEvent(ex.Message + " " + ex.StackTrace, QMessage);
            }
        }

        private void LogErrorEvent(string ErrorDetails, string InputXML)
        {
            // FromConfiguration normally supplies EventLogObj. When it is unset, one is created on
            // the first error under the "SAS MOM" log with this class's name as source.
            if (EventLogObj == null)
            {
                EventLogObj = new EventLog("SAS MOM", ".", "ProcessManagerInfrastructureProcessor");
            }
            EventLogObj.WriteEntry("ProcessManagerInfrastructureProcessor : InputXML :- " + InputXML + "\r\nMessage :- " + ErrorDetails, EventLogEntryType.Error);
        }
    }
}
