/*
 * Records an event raised by a solution as an EVENT entity through the object manager and returns
 * the stored record. StampEvent fills a fixed EVENT template from its arguments and from the
 * engine's user and session. It then queues one ENTITY CREATEDATA operation, runs it through
 * OMInterface.Execute, and reads the EVENT with its new id back from the rewritten queue XML.
 * Object-manager failures and exceptions come back as error collection XML, and a success is
 * written to the tenant log.
 */
using System;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.NotificationEngine
{
    /// <summary>
    /// Stamps event messages: each event a solution raises (a new asset version, deleted assets, a process to
    /// notify about ...) is stored as an EVENT with STATUS NEW, for the notifications to pick up.
    /// </summary>
    public class EventMessageEngine : ALBaseEngine
    {
        /// <summary>
        /// Every event StampEvent stores carries this STATUS.
        /// </summary>
        public const string NewEventStatus = "NEW";

        public EventMessageEngine(UInt64 SessionID, UInt64 UserID, string Language, string TenantName) : base(SessionID, UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Stores the event: EventInfoXML describes it (&lt;EVENT TYPE='…'&gt;…&lt;/EVENT&gt;), EventDataXML is the data it
        /// is about (&lt;DIGITALASSETID&gt;…&lt;/DIGITALASSETID&gt; …). OutputXML is the stored &lt;EVENT&gt; with its EVENTID.
        /// </summary>
        public string StampEvent(string SolutionName, string EventType, string EventInfoXML, string EventDataXML, ref string OutputXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objEventDoc = new XmlDocument();
            XmlDocument objResultDoc = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "CREATEDATA");
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                // The template fixes the order of the elements and leaves EVENTID empty for the
                // stored record to fill.
                objEventDoc.LoadXml("<EVENT><EVENTID/><SOLUTIONNAME/><EVENTTYPE/><STATUS/><USERID/><SESSIONID/><CREATEDON/><EVENTINFO/><EVENTDATA/></EVENT>");
                objEventDoc.DocumentElement.SelectSingleNode("SOLUTIONNAME").InnerText = SolutionName;
                objEventDoc.DocumentElement.SelectSingleNode("EVENTTYPE").InnerText = EventType;
                objEventDoc.DocumentElement.SelectSingleNode("STATUS").InnerText = NewEventStatus;
                // USERID and SESSIONID come from the engine itself, not from the caller's XML.
                objEventDoc.DocumentElement.SelectSingleNode("USERID").InnerText = UserID.ToString();
                objEventDoc.DocumentElement.SelectSingleNode("SESSIONID").InnerText = SessionID.ToString();
                // This is local time in the sortable pattern yyyy-MM-ddTHH:mm:ss, with no offset.
                objEventDoc.DocumentElement.SelectSingleNode("CREATEDON").InnerText = DateTime.Now.ToString("s");
                // InnerXml parses the fragment, so a malformed EventInfoXML or EventDataXML throws
                // into the catch; null leaves the element empty.
                objEventDoc.DocumentElement.SelectSingleNode("EVENTINFO").InnerXml = EventInfoXML ?? "";
                objEventDoc.DocumentElement.SelectSingleNode("EVENTDATA").InnerXml = EventDataXML ?? "";

                objOperation.AddParameter("INPUTXML", objEventDoc.OuterXml);
                objQueue.AddOperation(objOperation);
                strQueueXML = objQueue.Xml;
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("NOTIFICATIONENGINE_EVENTMESSAGE_EVENTCREATIONFAILED", GetType().ToString(), "StampEvent", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objResultDoc.LoadXml(strQueueXML);
                // The EVENT is read back from the queue XML that Execute rewrote, since that is
                // where its EVENTID appears.
                OutputXML = objResultDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/EVENT").OuterXml;
                // The log line is written only after the store succeeded; any failure above
                // returns before reaching it.
                ALCommon.WriteLog(TenantName, "NotificationEngine", "EventMessageEngine", SessionID.ToString(), "Event " + EventType + " of " + SolutionName + " stamped.");
                return null;
            }
            catch (Exception ex)
            {
                objError.AppendError("NOTIFICATIONENGINE_EVENTMESSAGE_STAMPEVENTFAILED", GetType().ToString(), "StampEvent", ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                return objError.ErrorCollectionXML;
            }
        }
    }
}
