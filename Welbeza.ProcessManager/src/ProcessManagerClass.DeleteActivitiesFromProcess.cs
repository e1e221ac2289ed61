/*
 * Removes a comma-separated list of activities from a stored workflow process and reconnects the
 * flow around them. DeleteActivitiesFromProcess loads the process with GetProcess, reads its
 * activities and transitions through XPath, and builds one WORKFLOWPROCESS update document. That
 * document disassociates the deleted activities and their transitions, adds bridging transitions
 * and renumbers sequences, and is saved with UpdateProcess. The reduced duration is then written
 * to the process information facet, the timeline is recalculated, and the parent's percent done is
 * refreshed, each step running only if the ones before it returned no error. Helpers cover weekend
 * start-date shifting with a cached tenant working-day setting, a single-operation entity create
 * or update, and a solution-name lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Welbeza.Services.Engines;
using System.IO;
using System.Xml.XPath;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.Collections;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass: WelbezaBase
    {
        #region Delete Activities

        /// <summary>
        /// Returns null when every step succeeded, otherwise an error collection XML. If either ID
        /// argument is null or empty, nothing is loaded or changed and null is returned.
        /// </summary>
        public string DeleteActivitiesFromProcess(string str_ProcessID, string str_ActivityIDs, bool bool_CalculateTimeLine)
        {
            string str_Error = null;
            string str_RetException = null;
            XPathDocument xpath_doc = null;
            XPathNavigator xpath_nav_node, xpath_SubFlowActivity, xpath_nav_SubflowWorkflow, xpath_nav_DeleteActivity;
            XPathNavigator xpath_nav_AllActivities, xpath_nav_AllTransitions;
            XPathNodeIterator iterator_Next;
            string str_Inputxml = null;
            string str_PredecessorActivitiesXML = null;
            string str_SuccessorActivitiesXML = null;
            string str_UpdatedActivitiesXML = null;
            string str_ProcessDuration = null;
            string str_WorkflowProcessInfoID = null;
            string str_ActivityDuration = null;
            string[] arr_DeleteActivityIDs = null;

            string str_None = null;
            string str_Next = null;
            string str_SubflowActivityID = null;

            // -1 means no duration was subtracted; the facet update further down runs only when
            // this has been changed.
            long long_NewDuration = -1;
            // Set only when the subflow's linked WORKFLOWPROCESS node has children. It selects the
            // timeline branch and is passed to FindSuccessorsOfActivity and
            // CalculatePercentDoneForParent.
            bool bool_SubProcessExist = false;

            // Maps each deleted activity ID found in the process to its name. Hashtable.Add throws
            // on a repeated key, so an ID listed twice in the input ends in the catch block.
            Hashtable hsh_DeleteActivityIDs = null;
            // Filled by PutTransitionBetween_Pred_Succ through ref. A nonzero count is what
            // triggers CheckForStartEndLink.
            Hashtable hsh_AddedTransitionIDs = null;
            // Filled by FindSuccessorsOfActivity and handed to CalculateTimeLine_Ex, so the
            // timeline is recalculated from the successors of the removed activities.
            List<ActivityInfo> lstUpdateActivityInfo = null;

            DateTime dt_ProcessDueDate, dt_StartDate;
            Welbeza.Services.Engines.ALEngineError oALEngineError = new Welbeza.Services.Engines.ALEngineError();
            string str_ProcessXML = null;
            Welbeza.Framework.OMInterface oOM = null;

            // Delete collects the update document, Row and BulkRow are the request templates for
            // GetProcess, IterNext is a reused XPath buffer, and NextFinish collects new
            // transition XML across all deleted activities.
            StringBuilder oStrBuild_Delete = null;
            StringBuilder oStrBuild_BulkRowAssociation = null;
            StringBuilder oStrBuild_RowAssociation = null;
            StringBuilder oStrBuild_IterNext = null;
            StringBuilder oStrBuild_NextFinish = null;

            try
            {
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                    "Process Manager (DeleteActivitiesFromProcess):- Start DeleteActivitiesFromProcess() function.");

                oStrBuild_Delete = new StringBuilder(150);
                oStrBuild_BulkRowAssociation = new StringBuilder(50);
                oStrBuild_RowAssociation = new StringBuilder(250);
                oStrBuild_IterNext = new StringBuilder(50);
                oStrBuild_NextFinish = new StringBuilder(100);

                hsh_DeleteActivityIDs = new Hashtable();
                hsh_AddedTransitionIDs = new Hashtable();
                lstUpdateActivityInfo = new List<ActivityInfo>();

                oOM = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);

                if (!String.IsNullOrEmpty(str_ProcessID) && !String.IsNullOrEmpty(str_ActivityIDs))
                {
                    // The split does no trimming, so "12, 13" yields " 13", which matches no
                    // ACTIVITYID text and is skipped silently.
                    arr_DeleteActivityIDs = str_ActivityIDs.Split(',');

                    // Opens the update document with the process ID. The matching closing tag is
                    // appended only after all disassociations, new transitions and sequence
                    // updates.
                    oStrBuild_Delete.Append(String.Format("<WORKFLOWPROCESS>\r\n" +
                                                        "                                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", str_ProcessID));

                    // Second template for GetProcess, requesting only the WORKFLOWPROCESSID and
                    // STARTDATE fields.
                    oStrBuild_BulkRowAssociation.Append("<WORKFLOWPROCESS> \r\n" +
                                                "                                                <WORKFLOWPROCESSID/>\r\n\t" +
                                                "                                            <STARTDATE/>\r\n" +
                                                "                                             </WORKFLOWPROCESS>");

                    // Names every related node read further down: activities with duration,
                    // transitions with both endpoints, the subflow and the process duration.
                    // Removing a field here makes the matching SelectSingleNode return null, and
                    // reading .Value on that throws into the catch block.
                    oStrBuild_RowAssociation.Append("<ASSOCIATION>\r\n\t" +
                        "                                            <PROCESS_ACTIVITY Type='RELATION'>\r\n\t\t" +
                        "                                            <ACTIVITYID/>\r\n\t\t" +
                        "                                            <ACTIVITYNAME/>\r\n\t\t" +
                        "                                            <STATUS/>\r\n\t\t" +
                        "                                            <STARTACTIVITY/>\r\n\t\t" +
                        "                                            <ENDACTIVITY/>\r\n\t\t" +
                        "                                            <SEQUENCENUMBER/>\r\n\t\t" +
                        "                                            <ACTIVITY_INFORMATION Type='RELATION'>\r\n\t\t\t" +
                        "                                            <DURATION/>\r\n" +
                        "                                                        <GRAPHICSINFO/>\r\n\t\t" +
                        "                                            </ACTIVITY_INFORMATION>\r\n\t" +
                        "                                            </PROCESS_ACTIVITY>\r\n\t" +
                        "                                            <PROCESS_TRANSITION Type='RELATION'>\r\n" +
                        "                                                    <TRANSITIONID />\r\n\t\t" +
                        "                                            <FROMACTIVITY Type='RELATION'>\r\n\t\t\t" +
                        "                                            <ACTIVITYID/>\r\n\t\t" +
                        "                                            </FROMACTIVITY>\r\n\t\t" +
                        "                                            <TOACTIVITY Type='RELATION'>\r\n\t\t\t" +
                        "                                            <ACTIVITYID/>\r\n\t\t" +
                        "                                            </TOACTIVITY>\r\n\t" +
                        "                                            </PROCESS_TRANSITION>\r\n\t" +
                        "                                            <SUBFLOWACTIVITY Type='RELATION'>\r\n\t\t" +
                        "                                            <ACTIVITYID/>\r\n\t\t" +
                        "                                            <PROCESS_ACTIVITY Type='RELATION'>\r\n\t\t\t" +
                        "                                            <WORKFLOWPROCESSID/>\r\n" +
                        "                                                        <STARTDATE/>\r\n\t\t" +
                        "                                            </PROCESS_ACTIVITY>\r\n\t" +
                        "                                            </SUBFLOWACTIVITY>\r\n\t" +
                        "                                            <PROCESS_INFORMATION Type='RELATION'>\r\n\t\t" +
                        "                                            <DURATION/>\r\n\t" +
                        "                                            </PROCESS_INFORMATION>\r\n" +
                        "                                            </ASSOCIATION>");

                    ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                        "Process Manager (DeleteActivitiesFromProcess):- Before GetProcess() function.");

                    // Convert.ToUInt64 throws on a non-numeric or negative process ID, which is
                    // caught and reported as PROCESS_MODIFICATION_FAILED.
                    str_Error = GetProcess(Convert.ToUInt64(str_ProcessID),
                        oStrBuild_RowAssociation.ToString(), oStrBuild_BulkRowAssociation.ToString(),
                        out str_ProcessXML);

                    // An empty process XML is handled like an error and falls through to the
                    // PROCESS_MODIFICATION_FAILED branch.
                    if (String.IsNullOrEmpty(str_Error) && !String.IsNullOrEmpty(str_ProcessXML))
                    {
                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                        "Process Manager (DeleteActivitiesFromProcess):- After GetProcess() function.");
                        xpath_doc = new XPathDocument(new StringReader(str_ProcessXML));
                        // All later XPath queries are relative to this WORKFLOWPROCESS root.
                        xpath_nav_node = xpath_doc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");

                        // Starting total that each deleted activity's duration is subtracted from
                        // in the loop below.
                        str_ProcessDuration = xpath_nav_node.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                        // Needed to address the facet record in the duration update after
                        // UpdateProcess.
                        str_WorkflowProcessInfoID = xpath_nav_node.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;

                        // taking subflow node
                        xpath_SubFlowActivity = xpath_nav_node.SelectSingleNode("SUBFLOWACTIVITY");

                        // Check whether sub process associated
                        if (xpath_SubFlowActivity != null && xpath_SubFlowActivity.HasChildren)
                        {
                            // Kept for CalculateTimeLineForCompletedActivity, which runs instead
                            // of the full timeline when a subprocess exists.
                            str_SubflowActivityID = xpath_SubFlowActivity.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;

                            xpath_nav_SubflowWorkflow = xpath_SubFlowActivity.SelectSingleNode("ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");

                            if (xpath_nav_SubflowWorkflow != null && xpath_nav_SubflowWorkflow.HasChildren)
                            {
                                string str_SubWorkflowProcessID = xpath_nav_SubflowWorkflow.SelectSingleNode("WORKFLOWPROCESSID").Value;

                                bool_SubProcessExist = true;
                            }
                        }

                        // Container nodes that are searched for each deleted ID and passed to the
                        // reconnection helpers.
                        xpath_nav_AllActivities = xpath_nav_node.SelectSingleNode("PROCESS_ACTIVITY");
                        xpath_nav_AllTransitions = xpath_nav_node.SelectSingleNode("PROCESS_TRANSITION");

                        // load the activity list to delete
                        foreach (string strDeleteActivityIDs in arr_DeleteActivityIDs)
                        {
                            // Exact text match on ACTIVITYID. An ID not present in the process is
                            // neither added to the hash nor disassociated, but its transitions are
                            // still searched below.
                            xpath_nav_DeleteActivity = xpath_nav_AllActivities.SelectSingleNode(String.Format("ACTIVITY[ACTIVITYID/text()= '{0}']", strDeleteActivityIDs));
                            
                            // add to hash to get the activity name
                            if (xpath_nav_DeleteActivity != null)
                            {
                                // Only activities found here are recorded, so the predecessor and
                                // successor helpers can tell which neighbours are also being
                                // removed.
                                hsh_DeleteActivityIDs.Add(strDeleteActivityIDs, xpath_nav_DeleteActivity.SelectSingleNode("ACTIVITYNAME").Value);

                                // Get the duration
                                str_ActivityDuration = xpath_nav_DeleteActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;

                                // Use in delete for Activities to be delete
                                oStrBuild_Delete.Append(String.Format("<PROCESS_ACTIVITY TYPE='RELATION' DISASSOCIATE='TRUE'>" +
                                    "{0}</PROCESS_ACTIVITY>", strDeleteActivityIDs));
                            }

                            // deducting duration from total duration given
                            if (!String.IsNullOrEmpty(str_ActivityDuration) && !String.IsNullOrEmpty(str_ProcessDuration))
                            {
                                // Each removed activity's duration is subtracted from the running
                                // total, so the saved duration is the original minus the sum of
                                // the removed ones. For example, a process of 20 with removed
                                // activities of 5 and 3 ends at 12. The running value is written
                                // back to str_ProcessDuration so the next subtraction starts from
                                // the reduced total. A process made without a timeline has a total of 0,
                                // which stays 0.
                                long_NewDuration = Math.Max(0, Convert.ToInt64(str_ProcessDuration) - Convert.ToInt64(str_ActivityDuration));
                                str_ProcessDuration = long_NewDuration.ToString();
                            }

                            // load the transitions attached with deleted activities
                            oStrBuild_IterNext.Remove(0, oStrBuild_IterNext.Length);

                            // Selects every transition that starts or ends at this activity. For
                            // example, deleting 12 and 13 when transition 30 runs from 12 to 13
                            // matches 30 on both passes.
                            oStrBuild_IterNext.Append("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + strDeleteActivityIDs + "' or " +
                                                  "TOACTIVITY/ACTIVITY/ACTIVITYID = '" + strDeleteActivityIDs + "']");

                            // IterNext is cleared just above so each pass gets a fresh expression
                            // rather than one that keeps growing.
                            iterator_Next = xpath_nav_AllTransitions.Select(oStrBuild_IterNext.ToString());

                            foreach (XPathNavigator xpath_nav_TransitionID in iterator_Next)
                            {
                                // Compares against the whole document built so far, so the
                                // transition 30 in that example is disassociated only once.
                                if (!oStrBuild_Delete.ToString().Contains(String.Format("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</PROCESS_TRANSITION>", xpath_nav_TransitionID.SelectSingleNode("TRANSITIONID").Value)))
                                {
                                    oStrBuild_Delete.Append(String.Format("<PROCESS_TRANSITION TYPE='RELATION' DISASSOCIATE='TRUE'>" +
                                                "{0}</PROCESS_TRANSITION>", xpath_nav_TransitionID.SelectSingleNode("TRANSITIONID").Value));
                                }
                            }
                        }

                        // load predecessor and succssor activities
                        foreach (string strDeleteActivityIDs in arr_DeleteActivityIDs)
                        {
                            // Find Predecessor Activities
                            FindPredecessorsOfActivity(strDeleteActivityIDs, xpath_nav_AllTransitions, hsh_DeleteActivityIDs,
                                                        out str_PredecessorActivitiesXML);

                            // Find Successor Activities
                            FindSuccessorsOfActivity(strDeleteActivityIDs, xpath_nav_AllTransitions, hsh_DeleteActivityIDs,
                                                        bool_SubProcessExist, ref lstUpdateActivityInfo, out str_SuccessorActivitiesXML);

                            // Put Transition between Predecessor Activities and Successor Activities of deleted activity
                            PutTransitionBetween_Pred_Succ(str_PredecessorActivitiesXML, str_SuccessorActivitiesXML,
                                                        xpath_nav_AllActivities, xpath_nav_AllTransitions, oStrBuild_NextFinish.ToString(),
                                                        ref hsh_AddedTransitionIDs, out str_Next);

                            // New bridging transitions are accumulated. The accumulated text of
                            // earlier iterations is passed into the next
                            // PutTransitionBetween_Pred_Succ call.
                            if (!String.IsNullOrEmpty(str_Next))
                            {
                                oStrBuild_NextFinish.Append(str_Next);
                            }
                        }


                        // check if in new flow starting or ending activity removed and replace with ublink or downlink
                        if (hsh_AddedTransitionIDs.Count > 0)
                        {
                            // Runs only if bridging transitions were added. It receives the
                            // current delete document and can append further transition XML to
                            // NextFinish through ref.
                            CheckForStartEndLink(xpath_nav_AllActivities, xpath_nav_AllTransitions, oStrBuild_Delete.ToString(),
                                                hsh_AddedTransitionIDs, ref oStrBuild_NextFinish);
                        }

                        if (oStrBuild_NextFinish.Length > 0)
                        {
                            // Wrapped without DISASSOCIATE, so these transitions are added to the
                            // process rather than removed.
                            oStrBuild_Delete.Append(String.Format("<PROCESS_TRANSITION TYPE='RELATION'>{0}</PROCESS_TRANSITION>",
                                oStrBuild_NextFinish.ToString()));
                        }

                        //Update Sequence Number
                        GetUpdatedSequenceNumber(arr_DeleteActivityIDs, xpath_nav_AllActivities, out str_UpdatedActivitiesXML);
                        // Renumbered sequence values for the remaining activities go in a
                        // PROCESS_ACTIVITY relation without DISASSOCIATE, so they update rather
                        // than remove.
                        if (!String.IsNullOrEmpty(str_UpdatedActivitiesXML))
                        {
                            oStrBuild_Delete.Append(String.Format("<PROCESS_ACTIVITY TYPE='RELATION'>" +
                                "{0}</PROCESS_ACTIVITY>", str_UpdatedActivitiesXML));
                        }

                        // put workflowprocess end tag
                        oStrBuild_Delete.Append("</WORKFLOWPROCESS>");

                        // For process 7, deleting activity 12 with transition 30, this is
                        // WORKFLOWPROCESSID 7, a PROCESS_ACTIVITY DISASSOCIATE for 12 and a
                        // PROCESS_TRANSITION DISASSOCIATE for 30, followed by any additions and
                        // the closing tag.
                        str_Inputxml = oStrBuild_Delete.ToString();

                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                         "Process Manager (DeleteActivitiesFromProcess):- Before UpdateProcess() function.");

                        // Saves all disassociations, new transitions and sequence updates in one
                        // call; str_Inputxml is passed by ref.
                        str_Error = UpdateProcess(false, false, ref str_Inputxml);

                        // Only null counts as success at this point, while the later checks also
                        // treat an empty string as success.
                        if (str_Error != null)
                        {
                            oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                    "DeleteActivitiesFromProcess", null, str_Error);
                            str_RetException = oALEngineError.ErrorCollectionXML;
                        }

                        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                        "Process Manager (DeleteActivitiesFromProcess):- After UpdateProcess() function.");

                        // get new duration and update solution with that duration
                        if (String.IsNullOrEmpty(str_Error) && long_NewDuration != -1)
                        {
                            // The delete builder is cleared and reused for the facet request. This
                            // runs only if the save succeeded and at least one duration was
                            // subtracted.
                            oStrBuild_Delete.Remove(0, oStrBuild_Delete.Length);

                            // Single FACET UPDATE operation that marks the WORKFLOWPROCESSINFO
                            // record as modified and sets DURATION to the reduced total, run as a
                            // transaction.
                            oStrBuild_Delete.Append("<INPUTXML>\r\n" +
                                                    "                                                                <OPERATION>\r\n\t\t\t\t\t\t" +
                                                    "                                            <OBJECTNAME>FACET</OBJECTNAME>\r\n\t\t\t\t\t\t" +
                                                    "                                            <METHOD>UPDATE</METHOD>\r\n\t\t\t\t\t\t" +
                                                    "                                            <PARAM Name='INPUTXML'>\r\n" +
                                                    "                                                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>" +
                                                    "\r\n\t\t\t\t\t\t\t\t" +
                                                    "                                            <WORKFLOWPROCESSINFOID>" + str_WorkflowProcessInfoID + "</WORKFLOWPROCESSINFOID>" +
                                                    "\r\n\t\t\t\t\t\t\t\t" +
                                                    "                                            <DURATION>" + long_NewDuration + "</DURATION>" +
                                                    "\r\n\t\t\t\t\t\t\t\t" +
                                                    "                                        </WORKFLOWPROCESSINFO>\r\n" +
                                                    "                                                                    </PARAM>\r\n\t\t\t\t\t" +
                                                    "                                            </OPERATION>\r\n" +
                                                    "                                                                <TRANSACTION>TRUE</TRANSACTION>\r\n" +
                                                    "                                                            </INPUTXML>");

                            str_Inputxml = oStrBuild_Delete.ToString();

                            // This result replaces str_Error, so a failed duration update blocks
                            // the timeline and percent-done steps.
                            str_Error = oOM.Execute(ref str_Inputxml);
                        }


                        // Timeline recalculation is optional and skipped after any earlier error.
                        if (String.IsNullOrEmpty(str_Error) && bool_CalculateTimeLine == true)
                        {
                            // Sub-Process Occured and sub-process completed
                            if (bool_SubProcessExist)
                            {
                                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                   "Process Manager (DeleteActivitiesFromProcess):- Before CalculateTimeLineForCompletedActivity() function.");

                                // With a subprocess, the timeline is recalculated from the subflow
                                // activity instead of from the process start date.
                                str_Error = CalculateTimeLineForCompletedActivity(str_SubflowActivityID); 

                                if (!String.IsNullOrEmpty(str_Error))
                                {
                                    oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                        "DeleteActivitiesFromProcess", null, str_Error);
                                    str_RetException = oALEngineError.ErrorCollectionXML;
                                }

                                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                "Process Manager (DeleteActivitiesFromProcess):- After CalculateTimeLineForCompletedActivity() function.");
                            }
                            else
                            {
                                // New assumption if there is no start date for activities than 
                                // make start date as 1/1/0001
                                if (xpath_nav_node.SelectSingleNode("STARTDATE").HasChildren)
                                {
                                    // Builds the start date from the YEAR, MONTH and DAY nodes; an
                                    // out-of-range value makes the DateTime constructor throw into
                                    // the catch block.
                                    int year = Convert.ToInt32(xpath_nav_node.SelectSingleNode("STARTDATE/YEAR").Value);
                                    int month = Convert.ToInt32(xpath_nav_node.SelectSingleNode("STARTDATE/MONTH").Value);
                                    int day = Convert.ToInt32(xpath_nav_node.SelectSingleNode("STARTDATE/DAY").Value);
                                    dt_StartDate = new DateTime(year, month, day);
                                }
                                else
                                {
                                    // Equal to DateTime.MinValue.
                                    dt_StartDate = new DateTime(1, 1, 1);
                                }

                                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                "Process Manager (DeleteActivitiesFromProcess):- Before CalculateTimeLine_Ex() function.");

                                // Recalculates from the start date using the successor list
                                // gathered earlier. The recalculated duration overwrites
                                // str_ProcessDuration.
                                str_Error = CalculateTimeLine_Ex(str_ProcessID, dt_StartDate, lstUpdateActivityInfo, true, null,
                                                                  out str_None, out str_ProcessDuration,
                                                                  out dt_ProcessDueDate);

                                if (!String.IsNullOrEmpty(str_Error))
                                {
                                    oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                        "DeleteActivitiesFromProcess", null, str_Error);
                                    str_RetException = oALEngineError.ErrorCollectionXML;
                                }

                                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                "Process Manager (DeleteActivitiesFromProcess):- After CalculateTimeLine_Ex() function.");
                            }
                        }
                        else if (!String.IsNullOrEmpty(str_Error))
                        {
                            // Reached when the timeline was skipped because an earlier step
                            // returned a non-empty error string.
                            oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                    "DeleteActivitiesFromProcess", null, str_Error);
                            str_RetException = oALEngineError.ErrorCollectionXML;
                        }

                        // after completition of all activites update the parent "PercentDone"
                        if (String.IsNullOrEmpty(str_Error))
                        {
                            // Runs only if no step so far, including the timeline, returned an
                            // error.
                            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                      "Process Manager (DeleteActivitiesFromProcess):- Before CalculatePercentDoneForParent() function.");
                            str_Error = CalculatePercentDoneForParent(str_ProcessID, bool_SubProcessExist);
                            if (!String.IsNullOrEmpty(str_Error))
                            {
                                oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                "DeleteActivitiesFromProcess", null, str_Error);
                                str_RetException = oALEngineError.ErrorCollectionXML;
                            }
                            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                           "Process Manager (DeleteActivitiesFromProcess):- After CalculatePercentDoneForParent() function.");
                        }
                    }
                    else
                    {
                        // Covers both a GetProcess error and an empty process XML; in the empty
                        // case str_Error may be null.
                        oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                "DeleteActivitiesFromProcess", null, str_Error);
                        str_RetException = oALEngineError.ErrorCollectionXML;
                    }
                }

                // Also reached when an ID argument was empty, so every call that does not throw
                // logs both start and end.
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(),
                                    "Process Manager (DeleteActivitiesFromProcess):- End DeleteActivitiesFromProcess() function.");
            }
            catch (Exception ex)
            {
                // Any exception, including failed conversions and null navigators, is reported
                // under the same PROCESS_MODIFICATION_FAILED code.
                oALEngineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                "DeleteActivitiesFromProcess", null, str_Error);
                // The exception detail is logged first, then replaced by the error collection XML,
                // which is logged as well and returned.
                str_RetException = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(this.TenantName, str_RetException);
                str_RetException = oALEngineError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, str_RetException);
            }

            // Null unless one of the error branches or the catch block assigned it.
            return (str_RetException);
        }

        #endregion

        /// <summary>
        /// GetStartDateFollowingWeekend moves a StartDate that falls on a non-working weekend day to the following working day
        /// </summary>
        private DateTime GetStartDateFollowingWeekend(DateTime StartDate)
        {
            // A copy is shifted, so the caller's value is unchanged.
            DateTime dtStartDate = StartDate;
            string WeekDays = null;
            // Reads the tenant's working-day count, taken from the cache when present.
            GetWorkingDays(out WeekDays);
            // With a five-day week both weekend days move to Monday; a Saturday 6th becomes Monday
            // 8th.
            if (WeekDays == "5")
            {
                if (dtStartDate.DayOfWeek == System.DayOfWeek.Saturday)
                {
                    dtStartDate = dtStartDate.AddDays(2);
                }
                else if (dtStartDate.DayOfWeek == System.DayOfWeek.Sunday)
                {
                    dtStartDate = dtStartDate.AddDays(1);
                }
            }
            else if (WeekDays == "6" && dtStartDate.DayOfWeek == System.DayOfWeek.Sunday)
            {
                dtStartDate = dtStartDate.AddDays(1);
            }
            return dtStartDate;
        }

        private void GetWorkingDays(out string WeekDays)
        {
            ALCommon oALCommon_TenantSetting = null;
            // The key is already upper case, so the ToUpper in the cache check does not change it
            // and the same key is used for lookup and insert.
            string strTenantCacheKey = TenantName.ToUpper() + "_MWB_" + "WEEKDAYS";
            oALCommon_TenantSetting = new ALCommon(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage);
            
            // A cached value returns at once without reading the tenant configuration.
            if (CacheManager.IsCached(strTenantCacheKey.ToUpper()))
            {
                WeekDays = CacheManager.GetCacheItem(strTenantCacheKey).ToString();
                return;

            }

            // Reads the working-day count from the tenant configuration path.
            oALCommon_TenantSetting.GetTenantSetting(TenantName, "CONFIGURATION/DATECALCULATION/WORKINGDAYS", out WeekDays);

            // A missing or empty setting falls back to "5", so Saturday and Sunday are treated as
            // weekend days.
            if (String.IsNullOrEmpty(WeekDays))
                WeekDays = "5";


            // Caches the value, including the fallback, so later calls skip the tenant setting
            // lookup.
            CacheManager.AddCacheItem(strTenantCacheKey, WeekDays);
        }

        /// <summary>
        /// Create and Update XML Data
        /// </summary>
        private string CreateAndUpdateData(ref string EntityXML, string MethodName, ulong UserID, string CurrentLanguage, string TenantName)
        {
            // UserID, CurrentLanguage and TenantName here are parameters, which hide the class
            // members of the same names.
            Welbeza.Framework.OMInterface oOM = null;
            string str_Error = null;
            Welbeza.OperationQueue oOpQueue = null;
            Welbeza.Operation oOperation = null;
            string strInputXML = null;
            XmlDocument oXMLDocument = null;
            XmlNode oXMLNode = null;

            oOM = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);

            oOpQueue = new Welbeza.OperationQueue(true);
            // Wraps EntityXML as the INPUTXML parameter of one ENTITY operation named by
            // MethodName, then serialises the queue to its request XML.
            oOperation = new Welbeza.Operation("ENTITY", MethodName);
            oOperation.AddParameter("INPUTXML", EntityXML);
            oOpQueue.AddOperation(oOperation);

            strInputXML = oOpQueue.Xml;
            // Execute receives the request by ref and returns a null error on success.
            str_Error = oOM.Execute(ref strInputXML);

            if (str_Error == null)
            {
                oXMLDocument = new XmlDocument();
                // On success the returned document is parsed and the first child of PARAM replaces
                // EntityXML, giving the caller the entity as the engine returned it.
                oXMLDocument.LoadXml(strInputXML);

                oXMLNode = oXMLDocument.SelectSingleNode("INPUTXML/OPERATION/PARAM");
                if (oXMLNode != null)
                {
                    // If PARAM is missing, EntityXML keeps the value the caller passed in.
                    EntityXML = oXMLNode.ChildNodes[0].OuterXml;
                }
            }

            // On error EntityXML is not touched and only the error string is returned.
            return str_Error;
        }

        /// <summary>
        /// Get the ProcessSolutionName
        /// </summary>
        private string GetProcessSolutionName(string str_WorkflowProcessID)
        {
            Welbeza.Framework.OMInterface oOM = null;
            string strError = null;
            XPathDocument xPathDocSearchResult = null;
            XPathNavigator xPathNavSolutionNode = null;
            StringBuilder strBSearchXML = null;

            oOM = new Framework.OMInterface(UserID, CurrentLanguage, TenantName);

            strBSearchXML = new StringBuilder(100);
            // Search for WORKFLOWPROCESS entities whose WORKFLOWPROCESSID equals the argument. It
            // selects the ID and SOLUTIONNAME, does not search all facets and does not require
            // authorization.
            strBSearchXML.AppendFormat("<SEARCH>\r\n\t" +
                                        "                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t" +
                                        "                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t" +
                                        "                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t" +
                                        "                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t" +
                                        "                                            <TARGETENTITY>\r\n\t\t" +
                                            "                                            <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n\t\t" +
                                            "                                            <SELECTLIST>\r\n\t\t\t" +
                                                "                                            <EXPRESSION>\r\n\t\t\t\t" +
                                                    "                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t\t" +
                                                    "                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t\t" +
                                                "                                            </EXPRESSION>\t\t\t" +
                                                    "                                            \r\n" +
                                                    "                                                        <EXPRESSION>\r\n\t\t\t\t" +
                                                    "                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>\r\n\t\t\t\t" +
                                                    "                                            <ALIAS>SOLUTIONNAME</ALIAS>\r\n\t\t\t" +
                                                "                                            </EXPRESSION>\r\n\t\t" +
                                            "                                            </SELECTLIST>\r\n\t\t" +
                                            "                                            <FILTERLIST>\r\n\t\t\t" +
                                                "                                            <FILTER>\r\n\t\t\t\t" +
                                                    "                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t" +
                                                    "                                            <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t" +
                                                    "                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>\r\n\t\t\t\t" +
                                                    "                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t" +
                                                    "                                            <FILTERID>1</FILTERID>\r\n\t\t\t" +
                                                "                                            </FILTER>\r\n\t\t" +
                                            "                                            </FILTERLIST>\r\n\t" +
                                        "                                            </TARGETENTITY>\r\n" +
                                      "                                            </SEARCH>", str_WorkflowProcessID);

            // The parameter is reused as the ref output, so after this call it holds the search
            // result XML instead of the process ID.
            strError = oOM.GetHierarchialData(strBSearchXML.ToString(), ref str_WorkflowProcessID);

            if (strError == null)
            {
                xPathDocSearchResult = new XPathDocument(new StringReader(str_WorkflowProcessID));
                xPathNavSolutionNode = xPathDocSearchResult.CreateNavigator();
                // Takes the first WORKFLOWPROCESS under the result collection.
                xPathNavSolutionNode = xPathNavSolutionNode.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                if (xPathNavSolutionNode != null && xPathNavSolutionNode.SelectSingleNode("SOLUTIONNAME") != null)
                {
                    // Returns the solution name only when both the process node and its
                    // SOLUTIONNAME node exist.
                    return xPathNavSolutionNode.SelectSingleNode("SOLUTIONNAME").Value;
                }
            }

            // An error, no match or no SOLUTIONNAME all give an empty string, so callers cannot
            // tell these cases apart.
            return string.Empty;
        }
    }
}
