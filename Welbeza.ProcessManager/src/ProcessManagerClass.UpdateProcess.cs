/*
 * Saves changes to an existing workflow process, deletes a process, updates an entity and converts
 * minute durations into working days, all through the OM interface. UpdateProcess first reads the
 * stored process, its dates and any activity that runs it as a subflow. It then strips status,
 * duration, due date and percent done from the request, and hands modified and new activities one
 * at a time to UpdateActivity or CreateActivity. What remains is saved with one Execute call, and
 * only after that save come the timeline recalculation, any status change through
 * ChangeProcessState and the percent-done recalculation. Failures come back as serialized error
 * XML with null meaning success, except that UpdateProcess rethrows unexpected exceptions and
 * ConvertMinutesToDays returns zero.
 */
namespace Welbeza.ProcessManager
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Text;
    using System.Xml.XPath;
    using System.Collections;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using Welbeza.Services.Engines;
    using Welbeza.Diagnostic;

    public partial class ProcessManagerClass : WelbezaBase
    {
        #region UpdateProcess

        /// <summary>
        /// Returns null on success or serialized error XML on failure. On a successful save
        /// InputXML is replaced through the ref argument by the entity XML taken out of the
        /// executed operation, so callers read the saved data from it. CalculateTimeLineFlag turns
        /// on the timeline recalculation after the save and lets new or disassociated activities
        /// trigger a percent-done recalculation. Check_IsSubmissionValid is only passed on to
        /// ChangeProcessState.
        /// </summary>
        public string UpdateProcess(bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, ref string InputXML)
        {
            XmlDocument objInput = null;
            System.Xml.XmlNode objXmlNode = null;
            System.Xml.XmlNode objSubXmlNode = null;
            string Output = null;
            string strError = null;
            string strXml = null;
            Welbeza.Framework.OMInterface objOM = null;
            ALError objErrXml = null;
            String strPackageDefinitionID = null;
            String strProcessDefinition = null;
            String strActivityDefId = null;
            XmlNode objParentXmlNode = null;
            XmlNode objPackXmlNode = null;
            XmlNode objProcDefXmlNode = null;
            XmlNode objNameXml = null;
            XmlNode objDurationXmlNode = null;
            XmlNode objDuaDateXmlNode = null;
            XmlNode objActDefXmlNode = null;
            XmlNode objStatusXmlNode = null;
            XmlNode objDescriptionXmlNode = null;
            XmlNode objExpDurXmlNode = null;
            XmlNode objExpDuaDateXmlNode = null;
            XmlNode objModifiedAttrXmlNode = null;
            XmlNode objSubFlowXmlNode = null;
            XmlNode objActivityXmlNode = null;
            XmlNode objStartDateXmlNode = null;
            XmlNodeList objActivityNodeList = null;
            XmlNodeList objActivityChildNodeList = null;
            XmlNodeList objChildNodeList = null;
            string strProcessID = null;
            string strStatus = null;
            string strActivityID = null;
            string strProcessName = null;
            string strDescription = null;
            bool blnPackDefIdPresent = false;
            bool blnStatusNodePresent = false;
            bool blnStartDateChanged = false;
            // blnSubProcessFlag is set when the stored process runs as the subflow of an activity.
            // blnChangedSubProcess records that the request carries a field copied onto that
            // activity: name, start-date lock, description or start date. Both must be true for
            // the SUBFLOWACTIVITY block to be added before the save.
            bool blnSubProcessFlag = false;
            bool blnChangedSubProcess = false;
            // Set only when CalculateTimeLineFlag is true, either when an activity is left in
            // PROCESS_ACTIVITY for the process save to create or when a disassociated activity is
            // found. It triggers CalculatePercentDoneForParent as the last step.
            bool blnCalculationRequired = false;
            //USed for calculation percent done if new activities are added

            StringBuilder strOM = null;
            StringBuilder objStringBuilder = null;
            StringBuilder strNewXml = null;
            XPathDocument objXmlDoc=null;
            StringReader objStringReader = null;
            XPathNavigator objProcNavigator = null;
            XPathNavigator objProcessCollectionNavigator = null;
            XPathNavigator objSubFlowActivityNavigator = null;
            XPathNavigator objStartDateNav = null;
            XPathNavigator objDueDateNav = null;
            // objDueDate holds the due date read from the database and objStartDate the start
            // date. Both start at year one, month one, day one, and that value stays when the
            // stored process has no such date.
            DateTime objDueDate;
            DateTime objStartDate;
            // Starts empty and is passed by ref to every CalculateTimeLineForParent call in this
            // method.
            List<ActivityInfo> listActivityInfo = null;
            string strActivityInfoID = null;
            string strStartDateLocked = null;
            System.Xml.XmlNode objStartDateLocked = null;
            ALEngineError objEngineError = null;
             
            bool blnReturn = true;

            try
            {
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- Entered in UpdateProcess() function.");
                objInput = new XmlDocument();
                // One OMInterface, bound to the current user, language and tenant, serves both the
                // read of the stored process and the final Execute.
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                strOM = new StringBuilder(250);

                objDueDate = new DateTime(1, 1, 1);
                objStartDate = new DateTime(1, 1, 1);
                listActivityInfo = new List<ActivityInfo>();

                //
                // Get the parent process information				
                // SubFlow info will also be outputted at the Process Level in the output xml
                objInput.LoadXml(InputXML);

                // The request root must be WORKFLOWPROCESS; its direct children are the process
                // fields and relations handled below.
                objParentXmlNode = objInput.SelectSingleNode("WORKFLOWPROCESS");
                if (objParentXmlNode != null)
                {
                    ((XmlElement)objParentXmlNode).SetAttribute("MODIFIED", "TRUE");
                    objXmlNode = objParentXmlNode.SelectSingleNode("WORKFLOWPROCESSID");

                    // A missing or empty WORKFLOWPROCESSID is rejected, so this method never
                    // creates a process.
                    if (objXmlNode != null && objXmlNode.InnerText != "")
                    {
                        strProcessID = objXmlNode.InnerText;

                        // Builds a read request filtered on WORKFLOWPROCESSID equal to
                        // strProcessID, with authorization switched off. It returns the process's
                        // STARTDATE and DUEDATE and the ID of its PROCESS_INFORMATION row. Through
                        // SUBFLOWACTIVITY it also returns the ID and ACTIVITY_INFORMATION ID of
                        // the activity that runs this process as a subflow.
                        strOM.AppendFormat("<SEARCH>\r\n\t                                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                                    <TARGETENTITY>\r\n\t\t                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n\t\t                                                    <SELECTLIST>\r\n\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t                                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t\t                                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t\t                                                    </EXPRESSION>\r\n\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t                                                    <FIELDNAME>STARTDATE</FIELDNAME>\r\n\t\t\t\t                                                    <ALIAS>STARTDATE</ALIAS>\r\n\t\t\t                                                    </EXPRESSION>\r\n\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t                                                    <FIELDNAME>DUEDATE</FIELDNAME>\r\n\t\t\t\t                                                    <ALIAS>DUEDATE</ALIAS>\r\n\t\t\t                                                    </EXPRESSION>\r\n\t\t                                                    </SELECTLIST>\r\n\t\t                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>\r\n\t\t\t                                                    <SELECTLIST>\r\n\t\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>\r\n\t\t\t                                                    </SELECTLIST>\r\n\t\t                                                    </RELATIONSHIP>\r\n\t\t                                                    <RELATIONSHIP NAME='SUBFLOWACTIVITY'>\r\n\t\t\t                                                    <SELECTLIST>\r\n\t\t\t\t                                                    <EXPRESSION>\r\n\t\t\t\t\t                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t\t\t\t                                                    <ALIAS>ACTIVITYID</ALIAS>\r\n\t\t\t\t                                                    </EXPRESSION>\r\n\t\t\t                                                    </SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ALIAS>ACTIVITYINFORMATIONID</ALIAS>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</RELATIONSHIP>\r\n\t\t                                                    </RELATIONSHIP>\r\n\t\t                                                    <FILTERLIST>\r\n\t\t\t                                                    <FILTER>\r\n\t\t\t\t                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t                                                    <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                                    <FILTERID>1</FILTERID>\r\n\t\t\t                                                    </FILTER>\r\n\t\t                                                    </FILTERLIST>\r\n\t                                                    </TARGETENTITY>\r\n                                                    </SEARCH>", strProcessID);
                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- Before GetProcess() function.");
                        // A null return means the read worked and strXml holds the result. Any
                        // other value leads to the ActivityEntityException error in the else
                        // branch, before anything has been changed.
                        strError = objOM.GetHierarchialData(strOM.ToString(), ref strXml);
                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- After GetProcess() function.");

                        if (strError == null)
                        {

                            // The stored process is loaded read-only through XPath, while the
                            // request stays in objInput, the XmlDocument that the following steps
                            // edit.
                            objStringReader = new StringReader(strXml);
                            objXmlDoc = new XPathDocument(objStringReader);
                            objProcNavigator = objXmlDoc.CreateNavigator();
                            // The rest of this branch assumes the result holds a
                            // WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS node. Without it the next
                            // line throws, and control goes to the catch block, which rethrows.
                            objProcessCollectionNavigator = objProcNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                            objStartDateNav = objProcessCollectionNavigator.SelectSingleNode("STARTDATE");
                            objDueDateNav = objProcessCollectionNavigator.SelectSingleNode("DUEDATE");
                            // Dates come back as YEAR, MONTH and DAY children. An empty DUEDATE
                            // element has no children, so the year-one value stays.
                            if (objDueDateNav != null && objDueDateNav.HasChildren)
                            {
                                //Getting Process DueDate stored in DB
                                objDueDate = new DateTime(
                                Convert.ToInt32(objDueDateNav.SelectSingleNode("YEAR").Value),
                                Convert.ToInt32(objDueDateNav.SelectSingleNode("MONTH").Value),
                                Convert.ToInt32(objDueDateNav.SelectSingleNode("DAY").Value));

                            }
                            if (objStartDateNav != null && objStartDateNav.HasChildren)
                            {
                                //Getting Process StartDate stored in DB
                                objStartDate = new DateTime(
                                Convert.ToInt32(objStartDateNav.SelectSingleNode("YEAR").Value),
                                Convert.ToInt32(objStartDateNav.SelectSingleNode("MONTH").Value),
                                Convert.ToInt32(objStartDateNav.SelectSingleNode("DAY").Value));
                            }
                            objSubFlowActivityNavigator = objProcessCollectionNavigator.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                            // An ACTIVITY under SUBFLOWACTIVITY means this process is a subflow.
                            // Its activity ID and activity-information ID are kept so that the
                            // name, description, start-date lock and start date changed here can
                            // be copied to that activity.
                            if (objSubFlowActivityNavigator != null && objSubFlowActivityNavigator.HasChildren)
                            {
                                blnSubProcessFlag = true;
                                strActivityID = objSubFlowActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
                                strActivityInfoID = objSubFlowActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            }

                            //Changed to check whether the any value exists or not for the following variables
                            objNameXml = objParentXmlNode.SelectSingleNode("PROCESSNAME");


                            // Name, start-date lock and description are captured only when the
                            // process is a subflow. Either way, their nodes stay in the process
                            // XML and are saved on the process itself too.
                            if (objNameXml != null && objNameXml.InnerText != "" )
                            {
                                if (blnSubProcessFlag)
                                {
                                    strProcessName = objNameXml.InnerText;
                                    blnChangedSubProcess = true;
                                }
                            }

                            objStartDateLocked = objParentXmlNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED");


                            if (objStartDateLocked != null && objStartDateLocked.InnerText != "")
                            {
                                if (blnSubProcessFlag)
                                {

                                    strStartDateLocked = objStartDateLocked.InnerText;
                                    blnChangedSubProcess = true;
                                }
                            }


                            objDescriptionXmlNode = objParentXmlNode.SelectSingleNode("DESCRIPTION");
                            if (objDescriptionXmlNode != null && objDescriptionXmlNode.InnerText != "")
                            {
                                if (blnSubProcessFlag)
                                {
                                    strDescription = objDescriptionXmlNode.InnerText;
                                    blnChangedSubProcess = true;
                                }
                            }

                           


                            objStatusXmlNode = objParentXmlNode.SelectSingleNode("STATUS");
                            if (objStatusXmlNode != null && objStatusXmlNode.InnerText != "")
                            {

                                // Removing the status node as state change is to be recorded through Chanage Process State function.
                                strStatus = objStatusXmlNode.InnerText;
                                // The flag drives three later steps. STATUS nodes are stripped
                                // from modified activities, ChangeProcessState runs after the
                                // save, and a COMPLETED or CANCELLED status can trigger one more
                                // timeline calculation.
                                blnStatusNodePresent = true;
                                objParentXmlNode.RemoveChild(objStatusXmlNode);
                            }

                           

                            objDurationXmlNode = objParentXmlNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION");
                            // An element's InnerText is an empty string rather than null, so the
                            // first matching DURATION node is removed whether it is empty or not.
                            // It is taken out before the process is saved.
                            if (objDurationXmlNode != null && objDurationXmlNode.InnerText != null)
                            {
                                objXmlNode = objDurationXmlNode.ParentNode;
                                objXmlNode.RemoveChild(objDurationXmlNode);

                            }

                            objDuaDateXmlNode = objParentXmlNode.SelectSingleNode("DUEDATE");

                            //Changed for Both STARTDATE and DUEDATE as follows oly if the DUEDATE exists in the input XML
                            if (objDuaDateXmlNode != null && objDuaDateXmlNode.HasChildNodes)
                            {
                                // DUEDATE is removed only when it has child nodes; an empty
                                // DUEDATE element stays in the XML that is saved.
                                objParentXmlNode.RemoveChild(objDuaDateXmlNode);
                                
                                
                            }

                            // Removes PERCENTDONE from the process information so the save does
                            // not take that value from the request.
                            objExpDurXmlNode = objParentXmlNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE");
                            if (objExpDurXmlNode != null && objExpDurXmlNode.InnerText != null)
                            {
                                objXmlNode = objExpDurXmlNode.ParentNode;
                                objXmlNode.RemoveChild(objExpDurXmlNode);
                            }

                            // Runs the same lookup again, so a second PERCENTDONE matching the
                            // path, if the request has one, is removed as well. With a single
                            // PERCENTDONE this finds nothing.
                            objExpDuaDateXmlNode = objParentXmlNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PERCENTDONE");
                            if (objExpDuaDateXmlNode != null && objExpDuaDateXmlNode.InnerText != null)
                            {
                                objXmlNode = objExpDuaDateXmlNode.ParentNode;
                                objXmlNode.RemoveChild(objExpDuaDateXmlNode);
                            }

                            //Changed For both STARTDATE and DUEDATE Added Follows
                            objStartDateXmlNode = objParentXmlNode.SelectSingleNode("STARTDATE");

                            // STARTDATE stays in the XML and is saved. Parsing it here makes bad
                            // values fail before any activity or process is written: a non-numeric
                            // part or an impossible date such as MONTH 13 throws, and the catch
                            // block rethrows it. A valid STARTDATE also marks the subflow activity
                            // for update.
                            if (objStartDateXmlNode != null && objStartDateXmlNode.HasChildNodes)
                            {
                                DateTime StartDate = new DateTime(
                                Convert.ToInt32(objStartDateXmlNode.SelectSingleNode("YEAR").InnerText),
                                Convert.ToInt32(objStartDateXmlNode.SelectSingleNode("MONTH").InnerText),
                                Convert.ToInt32(objStartDateXmlNode.SelectSingleNode("DAY").InnerText));
                                blnStartDateChanged = true;
                                if (blnSubProcessFlag)
                                {
                                    blnChangedSubProcess = true;
                                }
                            }


                            //
                            // Get the Activities
                            objActivityXmlNode = objParentXmlNode.SelectSingleNode("PROCESS_ACTIVITY");
                            // Each ACTIVITY child takes one of three paths. MODIFIED='TRUE' ones
                            // go to UpdateActivity, others carrying all three definition IDs go to
                            // CreateActivity, and the rest are validated and left for the process
                            // save to create. Activities handled by UpdateActivity or
                            // CreateActivity are removed from PROCESS_ACTIVITY.
                            if (objActivityXmlNode != null && objActivityXmlNode.HasChildNodes)
                            {
                                //read all child node - activity to be modified/deleted from the input XML.
                                objActivityNodeList = objActivityXmlNode.SelectNodes("ACTIVITY");
                                if (objActivityNodeList.Count > 0)
                                {
                                    foreach (XmlNode objActvityXmlNode in objActivityNodeList)
                                    {
                                        // Only the exact text TRUE marks an activity as modified.
                                        // Any other value, or no attribute at all, sends it down
                                        // the create path.
                                        objModifiedAttrXmlNode = objActvityXmlNode.Attributes.GetNamedItem("MODIFIED");
                                        // Activity is to be deleted or modified in the welbeza DB.
                                        if (objModifiedAttrXmlNode != null && objModifiedAttrXmlNode.InnerText == "TRUE")
                                        {
                                            // While the process status is changing, every STATUS
                                            // descendant of a modified activity is removed before
                                            // that activity is updated. The activity update
                                            // therefore does not set a status in the same request
                                            // as the process status change.
                                            if (blnStatusNodePresent)
                                            {
                                                objChildNodeList = objActvityXmlNode.SelectNodes("descendant::STATUS");
                                                if (objChildNodeList.Count > 0)
                                                {
                                                    foreach (XmlNode objTmpXmlNode in objChildNodeList)
                                                    {
                                                        objXmlNode = objTmpXmlNode.ParentNode;
                                                        objXmlNode.RemoveChild(objTmpXmlNode);
                                                    }
                                                }
                                            }
                                            objActivityChildNodeList = objActvityXmlNode.ChildNodes;
                                            // objSubXmlNode is reset for each activity, so only an
                                            // activity with exactly two children that has a
                                            // SEQUENCENUMBER is skipped and stays in the process
                                            // XML. Activities
                                            // with fewer than two children are also not sent to
                                            // UpdateActivity and stay in the document.
                                            objSubXmlNode = null;
                                            if (objActivityChildNodeList.Count == 2)
                                            {
                                                objSubXmlNode = objActvityXmlNode.SelectSingleNode("SEQUENCENUMBER");
                                            }
                                            //Changed for Bug9.0_#4402 to remove status and directly call UpdateActivity
                                            if ((objActivityChildNodeList.Count >= 2) && (objSubXmlNode == null))
                                            {
                                                // strXml is reused for the activity's own XML; the
                                                // search result it held earlier was already loaded
                                                // into objXmlDoc.
                                                strXml = objActvityXmlNode.OuterXml;
                                                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- Before UpdateActivity() function.");
                                                // A null return means success; the boolean arguments
                                                // are the same for every activity updated from here.
                                                strError = this.UpdateActivity(ref strXml,false,false,true,false);  //Added For Defect#13531  
                                                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- After UpdateActivity() function.");
                                                if (strError != null)
                                                {
                                                    // The first failing activity ends the method, with
                                                    // the failure wrapped as
                                                    // ACTIVITY_MODIFICATION_FAILED in an engine error
                                                    // collection. Activities already updated stay
                                                    // updated, and the process fields are not saved.
                                                    objEngineError = new ALEngineError();
                                                    objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateActivity()", null, strError);
                                                    strError = objEngineError.ErrorCollectionXML;
                                                    return strError;
                                                }
                                                else
                                                {
                                                    // Removing the updated activity keeps it out of the
                                                    // process XML sent to Execute, so it is not written
                                                    // a second time.
                                                    objActivityXmlNode.RemoveChild(objActvityXmlNode);
                                                }
                                                
                                            }
                                        }
                                        else
                                        {
                                            // Create Flow
                                            //adding modification for Bug9.0_#4402

                                            objSubFlowXmlNode = objActvityXmlNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                                            // An activity that is not MODIFIED='TRUE' is treated
                                            // as new. One carrying a WORKFLOWPROCESS under
                                            // SUBFLOWACTIVITY would create a process, which this
                                            // method refuses with SubProcessNotAllowed.
                                            if (objSubFlowXmlNode != null && objSubFlowXmlNode.HasChildNodes)
                                            {
                                                objErrXml = new ALError(ErrorCodes.SubProcessNotAllowed, "Can not create Process within Update Process.", ErrorObjectType.Workflow, "Entity", ErrorType.Warning, null, InputXML);
                                                strError = objErrXml.Serialize();
                                                return strError;
                                            }

                                            //
                                            // Get Package Define ID, process, activity information for create activity.
                                            blnPackDefIdPresent = false;
                                            objPackXmlNode = objActvityXmlNode.SelectSingleNode("PACKAGEDEFINITIONID");
                                            // blnPackDefIdPresent is true when an ID is missing,
                                            // the reverse of what its name says. It is reset for
                                            // each activity, so each activity is checked on its
                                            // own.
                                            if (objPackXmlNode != null && objPackXmlNode.InnerText != "")
                                            {
                                                strPackageDefinitionID = objPackXmlNode.InnerText;
                                            }
                                            else
                                            {
                                                blnPackDefIdPresent = true;
                                            }
                                            // The three IDs are checked in order: package
                                            // definition, then process definition, then activity
                                            // definition. The first missing one stops the checks
                                            // and sends the activity to validation instead of
                                            // CreateActivity.
                                            if (blnPackDefIdPresent == false)
                                            {
                                                objProcDefXmlNode = objActvityXmlNode.SelectSingleNode("PROCESSDEFINITIONID");
                                                if (objProcDefXmlNode != null && objProcDefXmlNode.InnerText != "")
                                                {
                                                    strProcessDefinition = objProcDefXmlNode.InnerText;
                                                }
                                                else
                                                {
                                                    blnPackDefIdPresent = true;
                                                }
                                                if (blnPackDefIdPresent == false)
                                                {
                                                    objActDefXmlNode = objActvityXmlNode.SelectSingleNode("ACTIVITYDEFINITIONID");
                                                    if (objActDefXmlNode != null && objActDefXmlNode.InnerText != "")
                                                    {
                                                        strActivityDefId = objActDefXmlNode.InnerText;
                                                    }
                                                    else
                                                    {
                                                        blnPackDefIdPresent = true;
                                                    }
                                                }
                                            }
                                            //
                                            // Prepare XML and create the activity.
                                            if (blnPackDefIdPresent == false)
                                            {
                                                strXml = objActvityXmlNode.OuterXml;
                                                // strProcessID links the new activity to this
                                                // process. A failure stops the method with
                                                // CreateActivityFailed, and activities created or
                                                // updated before it stay in place.
                                                strError = this.CreateActivity(strPackageDefinitionID, strProcessDefinition, strActivityDefId, strProcessID, null, false, ref strXml);
                                                if (strError != null)
                                                {
                                                    objErrXml = new ALError(ErrorCodes.CreateActivityFailed, "Error while creating activity within UpdateProcess.", ErrorObjectType.Activity, "Entity", ErrorType.Warning, null, InputXML);
                                                    strError = objErrXml.Serialize();
                                                    return strError;
                                                }

                                                // The created activity is taken out so the process
                                                // save does not create it again.
                                                objActivityXmlNode.RemoveChild(objActvityXmlNode);

                                            }
                                            else
                                            {
                                                // With an ID missing, the activity is only validated
                                                // here and stays in PROCESS_ACTIVITY, so the process
                                                // save creates it. An invalid one stops the method
                                                // with ActivityCreationFailed before the process
                                                // fields are saved, though activities handled
                                                // earlier in the loop are already written.
                                                blnReturn = ValidateActivity(objActvityXmlNode.CreateNavigator(), null);
                                                if (blnReturn == false)
                                                {
                                                    objErrXml = new ALError(ErrorCodes.ActivityCreationFailed, "Activity to be created is not an valid activity.", ErrorObjectType.Activity, "Entity", ErrorType.Warning, null, InputXML);
                                                    strError = objErrXml.Serialize();
                                                    return strError;
                                                }
                                                
                                                //Added on 14 April to take account activity creation
                                                if (CalculateTimeLineFlag)
                                                {
                                                    // An activity left for the process save to create
                                                    // changes the process's percent done, but
                                                    // recalculation is requested only when the caller
                                                    // asked for timeline calculation.
                                                    blnCalculationRequired = true;
                                                }
                                                //Added End
                                            }
                                        }
                                    }   // end of For Each
                                }
                            }
                            // When every activity went through UpdateActivity or CreateActivity,
                            // PROCESS_ACTIVITY is left with no children and is removed from the
                            // process XML. The variable is then reused for the disassociation
                            // lookup.
                            if (objActivityXmlNode != null && !objActivityXmlNode.HasChildNodes)
                            {
                                objParentXmlNode.RemoveChild(objActivityXmlNode);
                                objActivityXmlNode = null;
                            }

                            //Added for checking duration and percentdone on parent on 14 April
                            if (!blnCalculationRequired && CalculateTimeLineFlag)
                            {
                                // A disassociated PROCESS_ACTIVITY also changes the percent done.
                                // The check only counts it when the element's text is not empty.
                                objActivityXmlNode = objParentXmlNode.SelectSingleNode("descendant::PROCESS_ACTIVITY[@DISASSOCIATE='TRUE']");
                                if (objActivityXmlNode != null && !String.IsNullOrEmpty(objActivityXmlNode.InnerText))
                                {
                                    blnCalculationRequired = true;
                                }
                            }
                            //Added for checking duration and percentdone on parent on 14 April

                            if (blnSubProcessFlag && blnChangedSubProcess != false) // The condition given is if any of the following variables are set
                            {
                                // Builds a WORKFLOWPROCESS holding the remaining process fields
                                // plus a SUBFLOWACTIVITY relation that updates the activity
                                // running this subflow. For example, a request that renames the
                                // process produces an ACTIVITY with MODIFIED='TRUE', its
                                // ACTIVITYID and an ACTIVITYNAME with the new name, so one Execute
                                // updates both the process and that activity.
                                objStringBuilder = new StringBuilder(100);
                                strNewXml = new StringBuilder(250);
                                objStringBuilder.AppendFormat("<SUBFLOWACTIVITY TYPE='RELATION'>\r\n                                                            <ACTIVITY MODIFIED='TRUE'>\r\n                                                                <ACTIVITYID>{0}</ACTIVITYID>", strActivityID);
                                if (strProcessName != null)
                                {
                                    // Name and description go through
                                    // ALCommon.TrimAndReplaceSpecialChars before they are placed
                                    // in the XML. The start-date lock value and the STARTDATE
                                    // outer XML are copied as they came in.
                                    objStringBuilder.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(strProcessName));
                                }
                                if (strStartDateLocked != null)
                                {
                                    // The start-date lock is written to the activity's information
                                    // record, identified by the ACTIVITYINFORMATIONID read from
                                    // the database.
                                    objStringBuilder.AppendFormat("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n\t\t\t\t\t\t\t\t\t\t                                <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n\t\t\t\t\t\t\t\t\t\t\t                                <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>\r\n\t\t\t\t\t\t\t\t\t\t\t                                <STARTDATELOCKED>{1}</STARTDATELOCKED>\r\n\t\t\t\t\t\t\t\t\t\t                                </ACTIVITYINFORMATION>\r\n\t\t\t\t\t\t\t\t\t                                </ACTIVITY_INFORMATION>", strActivityInfoID, strStartDateLocked);
                                }

                                if (strDescription != null)
                                {
                                    objStringBuilder.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(strDescription));
                                }
                                if (blnStartDateChanged)
                                {
                                    // objStartDateXmlNode still holds the request's STARTDATE
                                    // node, which was not removed, so the same date goes to both
                                    // the process and the activity.
                                    objStringBuilder.AppendFormat("{0}", objStartDateXmlNode.OuterXml);
                                }
                                objStringBuilder.AppendFormat("</ACTIVITY>\r\n                                                        </SUBFLOWACTIVITY>");

                                // Only the parent's InnerXml is copied, so the root element is
                                // written again here with MODIFIED='TRUE'.
                                strNewXml.Append(@"<WORKFLOWPROCESS MODIFIED='TRUE'>");
                                strNewXml.Append(objParentXmlNode.InnerXml);
                                strNewXml.Append(objStringBuilder.ToString());
                                strNewXml.Append("</WORKFLOWPROCESS>");
                                InputXML = strNewXml.ToString();
                            }
                            else
                            {
                                // Without subflow changes the process XML is saved as it now
                                // stands, including the MODIFIED attribute set at the start.
                                InputXML = objParentXmlNode.OuterXml;
                                // A single remaining child means only one field, such as the
                                // WORKFLOWPROCESSID, is left after status, dates and activities
                                // were taken out. The save is then skipped and Output stays null,
                                // so the method reports success while the timeline, state and
                                // percent-done steps still run.
                                if (objParentXmlNode.HasChildNodes && objParentXmlNode.ChildNodes.Count == 1)
                                {
                                    blnReturn = false;
                                }
                            }
                            if (blnReturn == true)
                            {
                                // GetOperationXML may rewrite InputXML through its ref argument
                                // before Execute receives it. A non-null return skips Execute and
                                // is kept as Output, which is returned after the later steps.
                                Output = this.GetOperationXML(ref InputXML, true, "ENTITY", null);

                                if (Output == null)
                                {
                                    ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- Before Execute() function.");
                                    Output = objOM.Execute(ref InputXML);
                                    ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- After Execute() function.");
                                    if (Output != null)
                                    {
                                        //Added for Pop up in case of insufficient machine Avbl instead of update success On 20 Apr

                                        XPathDocument objWarningXmlDoc = null;
                                        XPathNavigator objWarningXMLNavigator = null;
                                        string ErrorTypeNode = null;
                                        objWarningXmlDoc = new XPathDocument(new StringReader(Output));
                                        objWarningXMLNavigator = objWarningXmlDoc.CreateNavigator();
                                        // A result whose first ERROR has ERRORTYPE WARNING, in any
                                        // letter case, counts as success and Output is cleared.
                                        // Any other error type is wrapped by PrepareErrorXML,
                                        // InputXML is cleared, and the method returns before the
                                        // timeline, state and percent-done steps. A result with no
                                        // ERRORTYPE keeps Output non-null, so InputXML is not
                                        // unwrapped and that Output is returned at the end.
                                        if (objWarningXMLNavigator.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE") != null)
                                        {
                                            ErrorTypeNode = objWarningXMLNavigator.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE").Value;
                                            if (String.Compare(ErrorTypeNode, "WARNING", true) != 0)
                                            {
                                                strError = PrepareErrorXML(Output, ErrorCodes.OperationExecutionFailed, ErrorObjectType.Workflow);
                                                InputXML = null;
                                                return strError;
                                            }
                                            Output = null;
                                        }
                                        //Added for Pop up in case of insufficient machine Avbl instead of update success On 20 Apr
                                    }
                                    // After a successful save InputXML holds the operation
                                    // document, and the entity XML inside PARAM Name='INPUTXML' is
                                    // handed back through the ref argument. If that PARAM is
                                    // missing, InputXML is left as it is.
                                    if (String.IsNullOrEmpty(Output))
                                    {
                                        //
                                        // OUTPUT should  be inputXML and not the outputxml from OM
                                        XPathDocument objActivityDoc = new XPathDocument(new StringReader(InputXML));
                                        XPathNavigator objActivityNavigator = objActivityDoc.CreateNavigator();
                                        XPathNavigator objActivityInfo = objActivityNavigator.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']");
                                        if (objActivityInfo != null)
                                        {
                                            InputXML = objActivityInfo.InnerXml;
                                        }
                                    }
                                }
                            }

                            #region CalculateTimeLine

                            // The timeline is recalculated after the save, from the process ID
                            // alone, so it works from what is now stored, including a new
                            // STARTDATE. An error text becomes the details of a Warning-type
                            // Internal error, and the status change and percent-done steps are
                            // skipped.
                            if (CalculateTimeLineFlag)
                            {

                                strError = CalculateTimeLineForParent(strProcessID, ref listActivityInfo);

                                if (strError != null)
                                {
                                    objErrXml = new ALError(
                                        ErrorCodes.Internal,
                                        "Error while calculating time line for the given process.",
                                        ErrorObjectType.Workflow,
                                        "ENTITY",
                                        ErrorType.Warning,
                                        null,
                                        strError);
                                    Output = objErrXml.Serialize();
                                    return Output;
                                }
                            }
                            #endregion

                            //
                            // Change process state.
                            if (blnStatusNodePresent)
                            {
                                // Runs after the save and the timeline, using the status removed
                                // from the request. A non-numeric WORKFLOWPROCESSID throws in
                                // Convert.ToUInt64 and reaches the catch block.
                                strError = this.ChangeProcessState(Convert.ToUInt64(strProcessID), strStatus, Check_IsSubmissionValid, false);
                                if (strError != null)
                                {
                                    objErrXml = new ALError(ErrorCodes.Internal, "Error while updating Process status.", ErrorObjectType.Workflow, "Entity", ErrorType.Warning, null, InputXML);
                                    strError = objErrXml.Serialize();
                                    return strError;
                                }
                                // For COMPLETED or CANCELLED, in any letter case, the timeline is
                                // calculated once more unless the due date read before the save
                                // equals today. A process with no stored due date keeps the
                                // year-one value and so always gets this second calculation, even
                                // when CalculateTimeLineFlag is false.
                                if (strStatus.ToUpper() == "COMPLETED" || strStatus.ToUpper() == "CANCELLED")
                                {
                                    if (objDueDate != System.DateTime.Today.Date)
                                    {
                                        CalculateTimeLineForParent(strProcessID, ref listActivityInfo);
                                    }
                                }

                            }

                            // Runs last, after any state change. A failure is returned as an
                            // Internal error even though the process, its activities and its state
                            // are already saved.
                            if (blnCalculationRequired)
                            {
                                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- Before CalculatePercentDoneForParent() function.");
                                strError = CalculatePercentDoneForParent(strProcessID, false);
                                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(), "Process Manager (UpdateProcess):- After CalculatePercentDoneForParent() function.");
                                if (strError != null)
                                {
                                    objErrXml = new ALError(ErrorCodes.Internal, "Error while calculating percent done.", ErrorObjectType.Workflow, "Entity", ErrorType.Warning, null, InputXML);
                                    strError = objErrXml.Serialize();
                                    return strError;
                                }
                            }
                
                         
                            // Null means success, with the saved entity XML in InputXML. A
                            // non-null value here is either the GetOperationXML result or an
                            // Execute result without ERRORTYPE.
                            return Output;
                        }
                        else
                        {
                            objErrXml = new ALError(ErrorCodes.ActivityEntityException, "Error while getting Process details.", ErrorObjectType.Workflow, "Entity", ErrorType.Warning, null, InputXML);
                            strError = objErrXml.Serialize();
                            return strError;
                        }


                    }
                    else
                    {
                       // Creation of Process which doesn't exist is invalid
                        objErrXml = new ALError(ErrorCodes.ProcessIDNotFound, "Process ID  (WORKFLOWPROCESSID) not Found in input XML", ErrorObjectType.Workflow, "ENTITY", ErrorType.Warning, null, InputXML);
                        Output = objErrXml.Serialize();
                        return Output;
                    }
                }
                else
                {
                    // A request whose root is not WORKFLOWPROCESS is rejected before any read or
                    // write.
                    objErrXml = new ALError(ErrorCodes.ProcessIDNotFound, "Process  (WORKFLOWPROCESS) not Found in input XML", ErrorObjectType.Workflow, "ENTITY", ErrorType.Warning, null, InputXML);
                    Output = objErrXml.Serialize();
                    return Output;

                }
            }
            catch (Exception objEx)
            {
                // Unexpected exceptions are logged as error XML and then rethrown, so callers get
                // an exception rather than an error string. Activities already written before the
                // exception stay written.
                objErrXml = new ALError(ErrorCodes.Internal, "Exception while modifiying process", ErrorObjectType.Workflow, "ENITITY", ErrorType.Error, objEx, InputXML);
                Output = objErrXml.Serialize();
                ExceptionTracing.LogError(this.TenantName, Output);
                throw objEx;        //This is being cautch at dialog level
            }
        }
        #endregion

        #region DeleteEntity
        /// <summary>
        /// Deletes one process by queueing a single ENTITY DELETE operation for the WORKFLOWPROCESS
        /// entity type with the given ID and running it through OMInterface.Execute. Returns null
        /// on success. An Execute result is wrapped by PrepareErrorXML as DeleteEntityFailed. An
        /// exception is logged and returned as error XML naming the process ID, not rethrown.
        /// </summary>
        public string DeleteProcess(ulong WorkflowProcessID)
        {
            OperationQueue objOpQueue = null;
            Operation objOperation = null;
            Welbeza.Framework.OMInterface objOM = null;

            string Output = null;
            string InputXML = null;
            StringBuilder strMessage = null;

            ALError objErrXml = null;

            try
            {
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                objOpQueue = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "DELETE");
                strMessage = new StringBuilder();

                objOperation.AddParameter("ENTITYID", WorkflowProcessID.ToString());
                objOperation.AddParameter("ENTITYTYPENAME", "WORKFLOWPROCESS");
                objOpQueue.AddOperation(objOperation);

                // The queue's XML is passed by ref, so Execute may rewrite InputXML; it is not
                // read afterwards.
                InputXML = objOpQueue.Xml;

                Output = objOM.Execute(ref InputXML);

                // A non-null Execute result is treated as failure and converted, while null passes
                // through as success.
                if (Output != null)
                {
                    Output = this.PrepareErrorXML(Output, ErrorCodes.DeleteEntityFailed, ErrorObjectType.Workflow);
                }

                return Output;
            }
            catch (Exception objEx)
            {
                strMessage.AppendFormat("WorkflowProcessID = {0}", WorkflowProcessID.ToString());
                objErrXml = new ALError(ErrorCodes.DeleteEntityFailed, "Exception while deleting process.", ErrorObjectType.Workflow, "ENTITY", ErrorType.Error, objEx, strMessage.ToString());
                Output = objErrXml.Serialize();
                ExceptionTracing.LogError(this.TenantName, Output);
                return Output;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Assigns IDs to new entity facets in InputXML, then applies the update through
        /// UpdateEntity with a fresh Hashtable and returns UpdateEntity's result, with ReturnXML
        /// filled by that call. Exceptions are logged and returned as UpdateEntityFailed error XML
        /// carrying the target entity ID, not rethrown.
        /// </summary>
        public string Update(string TargetEntityID, string RelationShipName, string ObjectName, ref string InputXML, ErrorObjectType ObjectTypeName, ref string ReturnXML)
        {
            string strOutput = null;
            Hashtable strHashTable = null;
            StringBuilder sbMessagae = null;
            ALError objErrXml = null;

            try
            {
                strHashTable = new Hashtable();
                
                // InputXML is changed in place through ref, so UpdateEntity receives the version
                // with generated IDs and the caller's string is updated too.
                strOutput = GenerateUniqueIDForNewEntityFacet(ref InputXML);

                strOutput = UpdateEntity(TargetEntityID, RelationShipName, ObjectName, InputXML, ObjectTypeName, strHashTable, ref ReturnXML);

                return strOutput;
            }
            catch (Exception objEx)
            {
                sbMessagae = new StringBuilder(10);
                sbMessagae.Append("TargetEntityID = " + TargetEntityID);
                objErrXml = new ALError(ErrorCodes.UpdateEntityFailed, "Exception while updating entity.", ErrorObjectType.Workflow, "Entity", ErrorType.Error, objEx, sbMessagae.ToString());
                strOutput = objErrXml.Serialize();
                ExceptionTracing.LogError(this.TenantName, strOutput);
                return strOutput;
            }
        }
        #endregion

        #region ConvertMinutesToDays
        /// <summary>
        /// Converts a minute count into whole working days using the tenant's WORKINGHOURS setting,
        /// with 8 hours as the default, and returns the leftover minutes through RemainingMins. For
        /// example, 1000 minutes with 8-hour days gives 1000 / 480 = 2 days and 1000 % 480 = 40
        /// remaining; 480 gives 1 day and 0. Zero or negative input gives 0 and 0. Any exception,
        /// such as a missing configuration file, a duration above Int32.MaxValue, or a zero
        /// WORKINGHOURS with a positive duration, is logged and yields 0 and 0.
        /// </summary>
        public Int64 ConvertMinutesToDays(Int64 DurationInMinutes, out Int64 RemainingMins)
        {
            XmlDocument objXmlDoc = null;
            StringBuilder strMessage = null;
            System.Xml.XmlNode objTenantValues = null;
            System.Xml.XmlNode objWorkDaysNode = null;
            System.Xml.XmlNode objWorkHoursNode = null;
            string strWorkingHours = null;
            int WorkingMinutesinADay = 0;
            double DaysDuration = 0;
            ALError objErrXml = null;
            StringBuilder objMessage = null;
            string strMsg = null;
            string MserversInstallationDir = null;

            try
            {
                objXmlDoc = new XmlDocument();
                strMessage = new StringBuilder();
                // RemainingMins is an out parameter, so it is set first; it stays 0 for durations
                // of zero or less.
                RemainingMins = 0;
                MserversInstallationDir = ALCommon.GetInstallationDir();
                //This Change is to store Tenant wise XML Path  

                strMessage.AppendFormat("{0}", ALCommon.GetTenantXMLPath(base.TenantName));

                //This |Change has ended

                objXmlDoc.Load(strMessage.ToString());
                // The tenant file is loaded on every call. A missing DATECALCULATION section and a
                // missing or empty WORKINGHOURS both fall back to 8 hours.
                objTenantValues = objXmlDoc.SelectSingleNode("CONFIGURATION/DATECALCULATION");
                if (objTenantValues != null && objTenantValues.HasChildNodes)
                {
                    objWorkDaysNode = objTenantValues.SelectSingleNode("WORKINGDAYS");
                    if (objWorkDaysNode != null && objWorkDaysNode.InnerText != "")
                    {
                        strMsg = objWorkDaysNode.InnerText;
                    }

                    objWorkHoursNode = objTenantValues.SelectSingleNode("WORKINGHOURS");
                    if (objWorkHoursNode != null && objWorkHoursNode.InnerText != "")
                    {
                        strWorkingHours = objWorkHoursNode.InnerText;
                    }
                    else
                    {
                        strWorkingHours = "8";
                    }

                }
                else
                {
                    strWorkingHours = "8";
                }
                // Hours must be a whole number; a value such as 7.5 makes Convert.ToInt32 throw a
                // FormatException, which ends in the zero result.
                WorkingMinutesinADay = Convert.ToInt32(strWorkingHours) * 60;
                if (Convert.ToInt32(DurationInMinutes) > 0)
                {
                    // Int64 divided by int is whole-number division, so a partial day is dropped
                    // here and shows up in RemainingMins; the double only holds that whole result.
                    DaysDuration = DurationInMinutes / WorkingMinutesinADay;//Round of Removed
                    RemainingMins = DurationInMinutes % WorkingMinutesinADay;
                }
                else
                {
                    DaysDuration = 0;
                }
                // Convert.ToInt64 of the already whole double returns the same day count.
                return Convert.ToInt64(DaysDuration);
            }
            catch (Exception objEx)
            {
                objMessage = new StringBuilder(10);
                objMessage.Append("Duration in Minutes = " + DurationInMinutes);
                objErrXml = new ALError(ErrorCodes.DateConversionFailed, "Exception while converting duration from Minutes to Days.", ErrorObjectType.Activity, "Entity", ErrorType.Error, objEx, objMessage.ToString());
                strMsg = objErrXml.Serialize();
                ExceptionTracing.LogError(this.TenantName, strMsg);
                RemainingMins = 0;
                return 0;
            }

        }
        #endregion


    }
}
