/*
 * Handles one COPY_MOVE queue message. The user, session, language and tenant are read from the
 * request, and the CATALOGJOB is found by id without an authorization check. RecordJobDetails
 * makes sure the job has JOBDETAILS rows, and Section then moves or copies the job. Each step runs
 * only if the previous one returned no error XML. Errors and exceptions go to the event log
 * together with the raw message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines.DAMEngine;

namespace Welbeza.Services.WindowsService.QueueHost
{
    /// <summary>
    /// The component of the COPY_MOVE queue: a DAM copy or move request (REQUEST/INPUTXML/INPUT with USERID,
    /// SESSIONID, TENANTNAME, LANGUAGE, CATALOGJOBID and JOBTYPE, as 013's Section sends it) runs its stored catalog
    /// job through Section.Copy or Section.Move as the requesting user. A job without JOBDETAILS rows first gets them
    /// (RecordJobDetails), as the copy and the move read them.
    /// </summary>
    public class CopyMoveProcessor : ALQueueComponent
    {
        /// <summary>
        /// The method returns nothing: every failure ends in LogErrorEvent.
        /// </summary>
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
                // A missing input element gives a null node and a NullReferenceException here,
                // which the catch logs.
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
                    // The job XML is taken before RecordJobDetails runs. If the search finds no
                    // job, SelectSingleNode returns null and the exception is logged.
                    strJobXML = objJobs.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB").OuterXml;
                    strErrorXML = RecordJobDetails(new OMInterface(ulUserID, strLanguage, strTenantName), objJobs.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB"));
                }
                if (strErrorXML == null)
                {
                    Section objSection = new Section(ulSessionID, ulUserID, strLanguage, strTenantName);
                    // JOBTYPE is compared upper-cased, so "move" also moves; any other value
                    // copies.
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

        /// <summary>
        /// When the job has no JOBDETAILS rows: one for each section, digital asset and collection its JOBXML names
        /// (PARENTSECTIONID 0, a section its own ROOTSECTIONID), and one for each sub-section, digital asset and collection
        /// below a named section (its section as PARENTSECTIONID, the named section as ROOTSECTIONID), all New.
        /// </summary>
        private string RecordJobDetails(OMInterface OM, XmlNode Job)
        {
            string strJobID = Job.SelectSingleNode("CATALOGJOBID").InnerText;
            string strResultXML = null;
            // Only the existence of rows for this job is checked; no relationships are requested.
            string strErrorXML = OM.GetHierarchialData(Search("JOBDETAILS", "CATALOGJOBID", strJobID, ""), ref strResultXML);
            XmlDocument objResult = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            Queue<string[]> queueSections = new Queue<string[]>();
            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            objResult.LoadXml(strResultXML);
            // One existing row is enough to skip all creation, so a job that is delivered again
            // does not get a second set of rows.
            if (objResult.SelectSingleNode("*/JOBDETAILS") != null)
            {
                return null;
            }
            foreach (string strType in new string[] { "SECTION", "DIGITALASSET", "COLLECTION" })
            {
                // The // axis finds entity ids at any depth of JOBXML. For example, a section 10
                // and an asset 5 become (SECTION,10,parent 0,root 10) and (DIGITALASSET,5,0,0).
                foreach (XmlNode objID in Job.SelectNodes("JOBXML//" + strType + "/" + strType + "ID"))
                {
                    AddJobDetails(objQueue, strJobID, strType, objID.InnerText, "0", strType == "SECTION" ? objID.InnerText : "0");
                    if (strType == "SECTION")
                    {
                        // Each queued pair is the section to expand and the root section its
                        // descendants record.
                        queueSections.Enqueue(new string[] { objID.InnerText, objID.InnerText });
                    }
                }
            }
            // Expansion is breadth-first. If section 10 has sub-section 11 holding asset 7, the
            // rows are (SECTION,11,10,10) and then, once 11 is dequeued, (DIGITALASSET,7,11,10).
            while (queueSections.Count > 0)
            {
                string[] strSection = queueSections.Dequeue();
                strErrorXML = OM.GetHierarchialData(Search("SECTION", "SECTIONID", strSection[0], "<RELATIONSHIP NAME='SECTION_SUBSECTION'/><RELATIONSHIP NAME='SECTION_DIGITALASSET'/>" +
                    "<RELATIONSHIP NAME='SECTION_COLLECTION'/>"), ref strResultXML);
                if (strErrorXML != null)
                {
                    return strErrorXML;
                }
                // strResultXML and objResult are reused for each section's search, so earlier
                // results are discarded once their ids are queued.
                objResult.LoadXml(strResultXML);
                foreach (string strType in new string[] { "SECTION", "DIGITALASSET", "COLLECTION" })
                {
                    // The path is: collection root, then SECTION, then any relationship element,
                    // then the related entity and its id.
                    foreach (XmlNode objID in objResult.SelectNodes("*/SECTION/*/" + strType + "/" + strType + "ID"))
                    {
                        AddJobDetails(objQueue, strJobID, strType, objID.InnerText, strSection[0], strSection[1]);
                        if (strType == "SECTION")
                        {
                            queueSections.Enqueue(new string[] { objID.InnerText, strSection[1] });
                        }
                    }
                }
            }
            // All rows are created in one Execute at the end, so a search error midway returns
            // before any row is created.
            strResultXML = objQueue.Xml;
            return OM.Execute(ref strResultXML);
        }

        private static string Search(string Entity, string Field, string Value, string Relationships)
        {
            // Builds a single EQUALTO filter, with any relationship elements placed inside
            // TARGETENTITY.
            return "<SEARCH><TARGETOBJECT>" + Entity + "</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>" + Field +
                "</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + Value + "</EXPRESSIONVALUE></FILTER></FILTERLIST>" + Relationships + "</TARGETENTITY></SEARCH>";
        }

        private static void AddJobDetails(OperationQueue Queue, string JobID, string EntityType, string EntityID, string ParentSectionID, string RootSectionID)
        {
            Operation objOperation = new Operation("ENTITY", "CREATEDATA");
            // Every row starts with STATUS New.
            objOperation.AddParameter("INPUTXML", "<JOBDETAILS><CATALOGJOBID>" + JobID + "</CATALOGJOBID><ENTITYTYPENAME>" + EntityType + "</ENTITYTYPENAME><ENTITYID>" + EntityID +
                "</ENTITYID><PARENTSECTIONID>" + ParentSectionID + "</PARENTSECTIONID><ROOTSECTIONID>" + RootSectionID + "</ROOTSECTIONID><STATUS>New</STATUS></JOBDETAILS>");
            Queue.AddOperation(objOperation);
        }

        private void LogErrorEvent(string ErrorDetails, string InputXML)
        {
            // The event log object is created on first use (log "SAS MOM", local machine, source
            // CopyMoveProcessor) and is reused afterwards.
            if (EventLogObj == null)
            {
                EventLogObj = new EventLog("SAS MOM", ".", "CopyMoveProcessor");
            }
            EventLogObj.WriteEntry("CopyMoveProcessor : InputXML :- " + InputXML + "\r\nMessage :- " + ErrorDetails, EventLogEntryType.Error);
        }
    }
}
