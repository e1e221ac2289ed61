using System;
using System.Diagnostics;
using System.Xml;
using Welbeza.Services.Engines.DAMEngine;

namespace Welbeza.Services.WindowsService.QueueHost
{
    /// <summary>
    /// The component of the COPY_MOVE queue: a DAM copy or move request (REQUEST/INPUTXML/INPUT with USERID,
    /// SESSIONID, TENANTNAME, LANGUAGE, CATALOGJOBID and JOBTYPE, as 013's Section sends it) runs its stored catalog
    /// job through Section.Copy or Section.Move as the requesting user.
    /// </summary>
    public class CopyMoveProcessor : ALQueueComponent
    {
        public override void ProcessMessage(string QMessage)
        {
            XmlDocument objRequest = new XmlDocument();
            XmlDocument objJobs = new XmlDocument();
            string strJobsXML = null;
            string strJobXML = null;
            string strErrorXML = null;
            try
            {
                objRequest.LoadXml(QMessage);
                XmlNode objInput = objRequest.SelectSingleNode("REQUEST/INPUTXML/INPUT");
                ulong ulUserID = Convert.ToUInt64(objInput.SelectSingleNode("USERID").InnerText);
                ulong ulSessionID = Convert.ToUInt64(objInput.SelectSingleNode("SESSIONID").InnerText);
                string strLanguage = objInput.SelectSingleNode("LANGUAGE").InnerText;
                string strTenantName = objInput.SelectSingleNode("TENANTNAME").InnerText;

                SearchHelper objSearch = new SearchHelper(ulUserID, strLanguage, strTenantName);
                objSearch.Init("CATALOGJOB", "ENTITY");
                objSearch.AuthorizationRequired = false;
                objSearch.AddFilter("CATALOGJOBID", "EQUALTO", objInput.SelectSingleNode("CATALOGJOBID").InnerText, false, "CATALOGJOB");
                objSearch.AddFields("ENTITY", null, "CATALOGJOB");
                strErrorXML = objSearch.DoSearch(ref strJobsXML);
                if (strErrorXML == null)
                {
                    objJobs.LoadXml(strJobsXML);
                    strJobXML = objJobs.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB").OuterXml;
                    Section objSection = new Section(ulSessionID, ulUserID, strLanguage, strTenantName);
                    strErrorXML = objInput.SelectSingleNode("JOBTYPE").InnerText.ToUpper() == "MOVE" ? objSection.Move(ref strJobXML) : objSection.Copy(ref strJobXML);
                }
                if (strErrorXML != null)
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
            if (EventLogObj == null)
            {
                EventLogObj = new EventLog("SAS MOM", ".", "CopyMoveProcessor");
            }
            EventLogObj.WriteEntry("CopyMoveProcessor : InputXML :- " + InputXML + "\r\nMessage :- " + ErrorDetails, EventLogEntryType.Error);
        }
    }
}
