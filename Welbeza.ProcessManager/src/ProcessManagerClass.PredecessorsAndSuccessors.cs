/*
 * Works on a workflow process tree held as XML: it finds the activities linked before and after a
 * given activity, links them around activities being deleted, renumbers sequence numbers, moves
 * activity start dates to today and sets or clears their lock flags, and starts a timeline
 * calculation for activities that follow an automatic step. Reads go through
 * OMInterface.GetHierarchialData, which returns XML that is walked with XPath. Writes are built as
 * one INPUTXML of OPERATION elements ending in TRANSACTION TRUE and sent through
 * OMInterface.Execute. The public methods return null on success and an error string otherwise.
 * FindPredecessorsOfActivity and FindSuccessorsOfActivity yield comma-separated ID lists of the
 * form that PutTransitionBetween_Pred_Succ splits, and TransitionExists reads back transition
 * fragments in the shape PutTransitionBetween_Pred_Succ writes.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Data;
using System.Text;
using Welbeza.Framework;
using Welbeza.Services.Engines;


#endregion


namespace Welbeza.ProcessManager
{

    #region Class Declaration

    /// <summary>
    /// Implements all the functions that are needed to do Process Manager related operations: e.g: Check Dependencies, SetLockFields, UpdateProcessTree 
    /// </summary>
    public partial class ProcessManagerClass:WelbezaBase
    {

        #region Private Methods

        /// <summary>
        /// Walks up the chain of subflow parents by recursion. If the activity's process is the
        /// subflow of another activity, it recurses on that activity first and then appends it, so
        /// the list runs from the outermost ancestor to the innermost. For A inside P3, where P3 is
        /// the subflow of C in P2 and P2 is the subflow of B in top-level P1, the result is [B, C]
        /// and str_ProcessID is P1. A failed search yields an empty list and a null str_ProcessID.
        /// </summary>
        private List<ActivityInfo> getActivityInfoListforProcess(string str_ActivityID, out string str_ProcessID)
        {
            string str_SearchXML = null;
            string str_OutputXML = null;
            string str_Result = null;
            XPathDocument xPathDoc_Activities = null;
            XPathNavigator xPathNav_Activities = null;
            string str_ActivityID_SubFlow = null;
            List<ActivityInfo> List_ActivityInfo = null;
            ActivityInfo ActivityInfoObj = null;
            // This is a local that each recursive call resets, so every appended entry carries
            // sequence "1".
            int ActivitySequenceNo = 1; //Taken Activity Sequence No as 1 by default 

            str_ProcessID = null;
            // The search XML comes from getSearchXMLForActivity_ForTimeline; the paths read below
            // must match the relationships that search asks for.
            str_SearchXML = getSearchXMLForActivity_ForTimeline(str_ActivityID);
            OMInterface omInterfaceObj = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            str_Result = omInterfaceObj.GetHierarchialData(str_SearchXML, ref str_OutputXML);
            List_ActivityInfo = new List<ActivityInfo>();

            // A null result means the read succeeded; otherwise the empty list is returned and
            // str_ProcessID stays null.
            if (str_Result == null)
            {
                xPathDoc_Activities = new XPathDocument(new System.IO.StringReader(str_OutputXML));
                xPathNav_Activities = xPathDoc_Activities.CreateNavigator();
                xPathNav_Activities = xPathNav_Activities.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                // A SUBFLOWACTIVITY under the activity's process means that process is itself a
                // subflow, so the walk must continue upward.
                if (xPathNav_Activities.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY") != null)
                {
                    str_ActivityID_SubFlow = xPathNav_Activities.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
                    // str_ProcessID is passed straight through, so the deepest call, which reaches
                    // a top-level process, sets it for the whole chain.
                    List_ActivityInfo = getActivityInfoListforProcess(str_ActivityID_SubFlow, out str_ProcessID);
                    // Added after the recursion returns, so ancestors found deeper in the
                    // recursion come first in the list.
                    ActivityInfoObj = new ActivityInfo(str_ActivityID_SubFlow, ActivitySequenceNo.ToString());
                    List_ActivityInfo.Add(ActivityInfoObj);
                    ActivitySequenceNo++;
                }
                else
                {
                    // Base case: the process is not a subflow, so its ID is the top-level process
                    // and no parent entries are added.
                    str_ProcessID = xPathNav_Activities.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                    return List_ActivityInfo;
                }
            }
            return List_ActivityInfo;
        }

        /// <summary>
        /// Sets the Start Date of the successor activities of an activity, which are not end activities, to today and locks it.
        /// </summary>
        /// <param name="str_ActivityID">ID of the Activity whose successors are to be updated.</param>
        /// <param name="xpNav_ParentProcess">Process Tree.</param>
        /// <returns>return null if it is successfull or a string containing error if fails</returns>
        private string UpdateSuccessors(string str_ActivityID, XPathNavigator xpNav_ParentProcess)
        {
            XPathNodeIterator xpNavItr;
            XPathNavigator xpNavigator_Transitions;
            XPathNavigator xpNavigator_ToActivity;
            XPathNavigator xpNavigator_SuccessorActivity;
            StringBuilder InputXML = null;
            string str_Result = null;
            string str_OutputXML = null;
            OMInterface omInterfaceObj;

            // The activity ID is spliced in without quotes, so XPath compares the ACTIVITYID text
            // as a number and the ID must be a numeric string to match.
            xpNavItr = xpNav_ParentProcess.Select("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = " + str_ActivityID + "]");
            InputXML = new StringBuilder(100);
            omInterfaceObj = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            // Execute is called only when at least one outgoing transition exists; with none the
            // method returns null without writing anything.
            if (xpNavItr.Count > 0)
            {
                InputXML.Append("<INPUTXML>");
                while (xpNavItr.MoveNext())
                {
                    xpNavigator_Transitions = xpNavItr.Current;
                    xpNavigator_ToActivity = xpNavigator_Transitions.SelectSingleNode("TOACTIVITY/ACTIVITY");

                    xpNavigator_SuccessorActivity = xpNavigator_ToActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                    // Successors flagged as end activities are skipped. ToUpper makes the check
                    // accept any casing of "false".
                    if (xpNavigator_ToActivity.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                    {
                        // Each operation sets the successor's start date to today's day, month and
                        // year and sets STARTDATELOCKED to 1 on its ACTIVITYINFORMATION record,
                        // which is why the ACTIVITYINFORMATIONID is read.
                        InputXML.AppendFormat(@"<OPERATION>
                                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                                <METHOD>UPDATEDATA</METHOD>
                                                                <PARAM Name='INPUTXML'>
                                                                    <ACTIVITY MODIFIED='TRUE'><ACTIVITYID>{0}</ACTIVITYID><STARTDATE><DAY>{1}</DAY><MONTH>{2}</MONTH><YEAR>{3}</YEAR></STARTDATE><ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{4}</ACTIVITYINFORMATIONID><STARTDATELOCKED>1</STARTDATELOCKED></ACTIVITYINFORMATION></ACTIVITY_INFORMATION></ACTIVITY></PARAM></OPERATION>"
                                                                , xpNavigator_ToActivity.SelectSingleNode("ACTIVITYID").Value, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, xpNavigator_SuccessorActivity.SelectSingleNode("ACTIVITYINFORMATIONID").Value);
                    }

                }
                // If every successor is an end activity, the INPUTXML still goes out, holding only
                // the TRANSACTION flag.
                InputXML.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>");
                str_OutputXML = InputXML.ToString();
                // Every update runs as one transaction. The returned status, null on success, is
                // passed back unchanged.
                str_Result = omInterfaceObj.Execute(ref str_OutputXML);
            }
            return str_Result;
        }

        #endregion


        #region	Public Methods

        /// <summary>
        /// Sets the Start Date of the activities flagged in the hashtable to today and unlocks it.
        /// </summary>
        /// <param name="ht_ActivityID">Hashtable containing Activity IDs; those with the value true are updated.</param>
        /// <returns>return null if it is successfull or a string containing error if fails</returns>
        public string UpdateActivityStartDates(Hashtable ht_ActivityID)
        {
            IDictionaryEnumerator IEnum_Act = null;
            StringBuilder InputXML = null;
            string str_Result = null;
            string str_OutputXML = null;
            string str_SearchXML = null;
            XPathDocument xPathDoc_Activities = null;
            XPathNavigator xNav_Activities = null;
            XPathNavigator xPathNav_ProcessInfo = null;
            XPathNodeIterator iter_Activities = null;
            OMInterface omInterfaceObj = null;
            ALEngineError objALEngineError = null;
            StringDictionary ErrorDictionary = null;

            InputXML = new StringBuilder(100);
            omInterfaceObj = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            // The enumerator is consumed by getActivityLockFields, which keeps only the keys whose
            // value converts to true.
            IEnum_Act = ht_ActivityID.GetEnumerator();
            str_SearchXML = getActivityLockFields(IEnum_Act); //Get the XML to fetch the lock fields of the activity           
            str_Result = omInterfaceObj.GetHierarchialData(str_SearchXML, ref str_OutputXML);
            if (str_Result == null)
            {
                xPathDoc_Activities = new XPathDocument(new System.IO.StringReader(str_OutputXML));
                xNav_Activities = xPathDoc_Activities.CreateNavigator();
                // One ACTIVITY element comes back per matching ID, carrying the subflow and
                // ACTIVITYINFORMATION relations the search requested.
                iter_Activities = xNav_Activities.Select("ACTIVITYCOLLECTION/ACTIVITY");
                InputXML.Append(@"<INPUTXML>");

                while (iter_Activities.MoveNext())
                {
                    /*Modify start date of the Activity*/
                    xNav_Activities = iter_Activities.Current;
                    // Sets the activity's start date to today and clears STARTDATELOCKED on its
                    // ACTIVITYINFORMATION record.
                    InputXML.AppendFormat(@"<OPERATION>
                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                <METHOD>UPDATEDATA</METHOD>
                                                <PARAM Name='INPUTXML'>
                                                    <ACTIVITY MODIFIED='TRUE'><ACTIVITYID>{0}</ACTIVITYID><STARTDATE><DAY>{1}</DAY><MONTH>{2}</MONTH><YEAR>{3}</YEAR></STARTDATE><ACTIVITY_INFORMATION TYPE='RELATION'>
                                                            <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                <ACTIVITYINFORMATIONID>{4}</ACTIVITYINFORMATIONID>
                                                                <STARTDATELOCKED>0</STARTDATELOCKED>
                                                            </ACTIVITYINFORMATION>
                                                         </ACTIVITY_INFORMATION>
                                                        </ACTIVITY>
                                                     </PARAM></OPERATION>"
                                                , xNav_Activities.SelectSingleNode("ACTIVITYID").Value, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, xNav_Activities.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value);

                    // The second operation clears STARTDATELOCKED on the WORKFLOWPROCESSINFO of
                    // the subflow process the activity starts. It reads the path
                    // SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION that
                    // getActivityLockFields asks for.
                    xPathNav_ProcessInfo = xNav_Activities.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                    /*Unlock the Start Date of the subflow process of the Activity*/
                    InputXML.AppendFormat(@"<OPERATION>
                                                <OBJECTNAME>FACET</OBJECTNAME>
                                                <METHOD>UPDATE</METHOD>
                                                <PARAM Name='INPUTXML'>
                                                <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                    <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                                    <STARTDATELOCKED>0</STARTDATELOCKED>
                                                </WORKFLOWPROCESSINFO>
                                                </PARAM></OPERATION>", xPathNav_ProcessInfo.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value);
                }
                // All activity and subflow updates share one transaction.
                InputXML.Append("<TRANSACTION>TRUE</TRANSACTION></INPUTXML>");
                str_OutputXML = InputXML.ToString();
                // str_OutputXML is passed by ref, so the INPUTXML recorded in the error below is
                // its value after Execute returns.
                str_Result = omInterfaceObj.Execute(ref str_OutputXML);
                // On failure the raw result is wrapped in an ALEngineError collection under
                // ACTIVITY_MODIFICATION_FAILED, and that collection's XML is returned instead.
                if (str_Result != null)
                {
                    ErrorDictionary = new StringDictionary();
                    ErrorDictionary.Add("INPUTXML", str_OutputXML);
                    ErrorDictionary.Add("MOREINFO", "Error while updating Activity Start Date.");
                    objALEngineError = new ALEngineError();
                    objALEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateActivityStartDates()", null, ErrorDictionary, null, str_Result);
                    str_Result = objALEngineError.ErrorCollectionXML;
                    return str_Result;
                }
            }
            else
            {
                // A failed read is reported under ACTIVITY_READ_FAILED, with the search XML
                // attached so the query can be reproduced.
                ErrorDictionary = new StringDictionary();
                ErrorDictionary.Add("SEARCHXML", str_SearchXML);
                ErrorDictionary.Add("MOREINFO", "Error while reading Activity details.");
                objALEngineError = new ALEngineError();
                objALEngineError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "UpdateActivityStartDates()", null, ErrorDictionary, null, str_Result);
                str_Result = objALEngineError.ErrorCollectionXML;
                return str_Result;
            }
            return str_Result;
        }

        /// <summary>
        /// Builds the list of activities to seed the timeline and calls CalculateTimeLine_Ex for
        /// the process. If GetParentProcessDetails reports both a parent activity and a process ID,
        /// that parent goes first with sequence "1" and each flagged next activity gets sequence
        /// "2". Otherwise the process's own WORKFLOWPROCESSID is used and the next activities get
        /// "1". The next activities also carry DateTime.Now. The method returns the status from
        /// CalculateTimeLine_Ex.
        /// </summary>
        public string CalculateTimeLineForAutomaticActivity(Hashtable ht_NextActivityID, XPathNavigator ProcessNav)
        {
            List<ActivityInfo> activityInformation = null;
            ActivityInfo activityInfo = null;
            string result = null;
            string timeLineXML = null;            
            string totalProcessDuration = null;
            DateTime DBMinStartDate;
            string parentActivityID = null;
            string strWorkFlowPrcesssID = null;
            bool boolFlag = false;
            IDictionaryEnumerator enum_ActivityID = null;
            // The minimum start date starts at 1/1/0001 and is passed in, and the same variable
            // also receives CalculateTimeLine_Ex's out value.
            DBMinStartDate = new DateTime(1, 1, 1);
            activityInformation = new List<ActivityInfo>();
            result = GetParentProcessDetails(ProcessNav, out parentActivityID, out strWorkFlowPrcesssID);

            // Both outputs must be non-empty to use the parent; one without the other falls back
            // to the process's own ID.
            if (!string.IsNullOrEmpty(parentActivityID) && !string.IsNullOrEmpty(strWorkFlowPrcesssID))
            {                
                boolFlag = true;
                activityInfo = new ActivityInfo(parentActivityID, "1");
                activityInformation.Add(activityInfo);
            }
            else
            {                
                // No parent activity was found, so the timeline is calculated for this
                // process by its own ID.
                strWorkFlowPrcesssID = ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
            }

            enum_ActivityID = ht_NextActivityID.GetEnumerator();
            while (enum_ActivityID.MoveNext())
            {
                // Only hashtable entries whose value converts to true are seeded.
                // Convert.ToBoolean on the string form accepts "True" or "False" in any case and
                // throws on other text.
                if (Convert.ToBoolean(enum_ActivityID.Value.ToString()))
                {
                    if (boolFlag)
                    {
                        /* A temporary start activity will be added in the beginning of the Timeline Calculation.
                         * As a result therefore we have taken the activityInformation List count as 1 */
                        activityInfo = new ActivityInfo(enum_ActivityID.Key.ToString(), "2", DateTime.Now);
                        activityInformation.Add(activityInfo);
                    }
                    else
                    {
                        activityInfo = new ActivityInfo(enum_ActivityID.Key.ToString(), "1", DateTime.Now);
                        activityInformation.Add(activityInfo);
                    }
                }
            }
            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (StartNextActivities):- Before CalculateTimeLineForAutomaticActivity() function.ProcessID:  " + strWorkFlowPrcesssID);
            // The true argument and the null argument are passed as fixed values. timeLineXML and
            // totalProcessDuration are received here but not returned.
            result = CalculateTimeLine_Ex(strWorkFlowPrcesssID, DBMinStartDate, activityInformation, true, null, out timeLineXML, out totalProcessDuration, out DBMinStartDate);
            return result;
        }

        /// <summary>
        /// Builds the search XML used by UpdateActivityStartDates. It turns the flagged keys into
        /// an IN list such as "(12,20)" and asks for each activity's ID, its ACTIVITYINFORMATIONID,
        /// and the WORKFLOWPROCESSINFOID of the subflow process it starts. The enumerator is
        /// advanced to its end, so the caller must not reuse it.
        /// </summary>
        private string getActivityLockFields(IDictionaryEnumerator IEnum_Act)
        {
            StringBuilder str_IDs = null;
            StringBuilder sb = null;

            sb = new StringBuilder(100);
            str_IDs = new StringBuilder(10);
            str_IDs.Append("(");
            while (IEnum_Act.MoveNext())
            {
                // Hashtable enumeration order is unspecified, so IDs appear in the list in no
                // fixed order.
                if (Convert.ToBoolean(IEnum_Act.Value.ToString()))
                {
                    str_IDs.Append(IEnum_Act.Key.ToString() + ",");
                }
            }
            // Replaces only the final character. Keys 12 (true), 15 (false) and 20 (true) give
            // "(12,20," and then "(12,20)". With no true entries the text stays "(", because its
            // last character is not a comma.
            str_IDs.Replace(",", ")", str_IDs.Length - 1, 1);

            // Placeholder order is {0} ID list, {1} UserID, {2} SessionID, {3} TenantName and {4}
            // CurrentLanguage; the SESSIONINFO attributes use them out of index order.
            // AUTHORIZATIONREQUIRED is FALSE and the privilege requested is READ.
            sb.AppendFormat(@"<SEARCH>
	                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='{2}' UserID='{1}' TenantName='{3}' Language='{4}'/>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                    <SELECTLIST>
			                                    <EXPRESSION>
				                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                    <ALIAS>ACTIVITYID</ALIAS>
			                                    </EXPRESSION>
			                                    
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                    <OPERATOR>IN</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                    
			                                    </FILTER>
		                                    </FILTERLIST>		                                   			                                 
                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
		                                        <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                        </EXPRESSION>                                                    
		                                        </SELECTLIST>
                                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
				                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
			                                            </EXPRESSION>
		                                         </SELECTLIST>
	                                            </RELATIONSHIP>
	                                        </RELATIONSHIP>
                                             <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                            </EXPRESSION>
		                                         </SELECTLIST>
	                                            </RELATIONSHIP>
	                                    </TARGETENTITY>
                                    </SEARCH>", str_IDs.ToString(), base.UserID, base.SessionID, base.TenantName, base.CurrentLanguage);
            return sb.ToString();
        }

        /// <summary>
        /// Returns, as a comma-separated list, the activities that lead into str_ActivityID and are
        /// not in HT_DeletedActivityIDs, or null if there are none. It skips back past deleted
        /// activities only when every direct predecessor is deleted. With X fed by deleted A and
        /// kept B, the result is "B" and A's own predecessors are ignored. With X fed only by
        /// deleted A, and A fed by kept C, it recurses on A and returns "C".
        /// </summary>
        private void FindPredecessorsOfActivity(string str_ActivityID, XPathNavigator nav_ProcessTransition, Hashtable HT_DeletedActivityIDs, out string str_PredecessorActivityIDList)
        {
            string str_TempActivityIDList = null;
            StringBuilder sb_ActivityIDList = null;
            XPathNodeIterator iter_ActivityIDNodes = null;
            bool flag = false;

            str_PredecessorActivityIDList = null;
            sb_ActivityIDList = new StringBuilder(100);

            // The ID is quoted here, so the match is a string comparison on ACTIVITYID.
            iter_ActivityIDNodes = nav_ProcessTransition.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + str_ActivityID + "']/FROMACTIVITY/ACTIVITY/ACTIVITYID");
            // The Count check matters because CheckForActivities returns true for an empty set,
            // which would otherwise mark "all deleted" when there are no predecessors.
            if (iter_ActivityIDNodes.Count > 0)
            {
                flag = CheckForActivities(iter_ActivityIDNodes, HT_DeletedActivityIDs);
            }
            foreach (XPathNavigator nav_Temp in iter_ActivityIDNodes)
            {
                // Contains checks the hashtable's keys, so deleted IDs must be stored as keys in
                // the same string form as the XML values.
                if (!HT_DeletedActivityIDs.Contains(nav_Temp.Value))
                {
                    sb_ActivityIDList.Append(nav_Temp.Value + ",");
                }
                else if (flag)
                {
                    // Recursion walks further back only through deleted predecessors; its result
                    // may itself hold several comma-separated IDs.
                    FindPredecessorsOfActivity(nav_Temp.Value, nav_ProcessTransition, HT_DeletedActivityIDs, out str_TempActivityIDList);
                    // If a recursion finds nothing, no entry is appended.
                    if (!string.IsNullOrEmpty(str_TempActivityIDList))
                    {
                        sb_ActivityIDList.Append(str_TempActivityIDList + ",");
                    }
                }
            }

            if (sb_ActivityIDList.Length > 0)
            {
                str_PredecessorActivityIDList = sb_ActivityIDList.ToString();
                // Cuts at the last comma to drop the trailing separator, so "4,9," becomes "4,9".
                str_PredecessorActivityIDList = str_PredecessorActivityIDList.Substring(0, str_PredecessorActivityIDList.LastIndexOf(','));
            }
        }


        /// <summary>
        /// Returns true only when every ID in the iterator is a key in the deleted set, and also
        /// when the iterator is empty; any ID not in the set returns false at once.
        /// </summary>
        private bool CheckForActivities(XPathNodeIterator iter_ActivityIDNodes, Hashtable HT_DeletedActivityIDs)
        {
            foreach (XPathNavigator nav_First_ActivityID in iter_ActivityIDNodes)
            {
                if (!HT_DeletedActivityIDs.Contains(nav_First_ActivityID.Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This function finds all the successor activities of the activity, which is to be deleted.
        /// </summary>
        /// <param name="str_ActivityID">Activity ID of the activity to find successors.</param>
        /// <param name="nav_ProcessTransition">Transition List of process tree.</param>
        private void FindSuccessorsOfActivity(string str_ActivityID, XPathNavigator nav_ProcessTransition, Hashtable HT_DeletedActivityIDs, bool IsParentHasSubFlow, ref List<ActivityInfo> SuccessorActivityInfo, out string str_SuccActivitiesIDList)
        {
            string str_TempActivityIDList = null;
            StringBuilder sb_ActivityIDList = null;
            XPathNodeIterator iter_ActivityIDNodes = null;
            bool flag = false;
            ActivityInfo ActivityInfoObj = null;

            str_SuccActivitiesIDList = null;
            sb_ActivityIDList = new StringBuilder(100);

            // Mirrors the predecessor query but follows transitions out of str_ActivityID, reading
            // their TOACTIVITY IDs.
            iter_ActivityIDNodes = nav_ProcessTransition.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_ActivityID + "']/TOACTIVITY/ACTIVITY/ACTIVITYID");
            if (iter_ActivityIDNodes.Count > 0)
            {
                // flag is true only when the activity has successors and all of them are deleted;
                // only then does the search continue past deleted successors.
                flag = CheckForActivities(iter_ActivityIDNodes, HT_DeletedActivityIDs);
            }
            foreach (XPathNavigator nav_Activity_Child in iter_ActivityIDNodes)
            {

                if (!HT_DeletedActivityIDs.Contains(nav_Activity_Child.Value))
                {
                    sb_ActivityIDList.Append(nav_Activity_Child.Value + ",");
                    // Kept successors are also collected into SuccessorActivityInfo with sequence
                    // "1". This is skipped when IsParentHasSubFlow is set, and List.Contains
                    // relies on how ActivityInfo compares instances.
                    ActivityInfoObj = new ActivityInfo(nav_Activity_Child.Value, "1");
                    if (!IsParentHasSubFlow && !SuccessorActivityInfo.Contains(ActivityInfoObj))
                    {
                        SuccessorActivityInfo.Add(ActivityInfoObj);
                    }
                }
                else if (flag)
                {
                    // The same SuccessorActivityInfo list is passed by ref, so entries found at
                    // any depth build up in the caller's list.
                    FindSuccessorsOfActivity(nav_Activity_Child.Value, nav_ProcessTransition, HT_DeletedActivityIDs, IsParentHasSubFlow, ref SuccessorActivityInfo, out str_TempActivityIDList);
                    sb_ActivityIDList.Append(str_TempActivityIDList + ",");
                }
            }
            if (sb_ActivityIDList.Length > 0)
            {
                str_SuccActivitiesIDList = sb_ActivityIDList.ToString();
                // The trailing comma is removed as in the predecessor search; null means no kept
                // successor was found.
                str_SuccActivitiesIDList = str_SuccActivitiesIDList.Substring(0, str_SuccActivitiesIDList.LastIndexOf(','));
            }
        }

        /// <summary>
        /// This function puts a transition between the predecessor activity and the successor activity.
        /// </summary>
        /// <param name="str_PredActivitiesIDList">IDs of predecessor activities comma separated.</param>
        /// <param name="str_SuccActivitiesIDList">IDs of successor activities comma separated.</param>
        /// <param name="nav_ProcessActivity">Activity List of process tree.</param>
        /// <param name="nav_ProcessTransition">Transition List of process tree.</param>
        /// <param name="str_NewTransition">XML of the transitions to add.</param>
        private void PutTransitionBetween_Pred_Succ(string str_PredActivitiesIDList, string str_SuccActivitiesIDList, XPathNavigator nav_ProcessActivity, XPathNavigator nav_ProcessTransition, string str_NewlyAddedTransitions, ref Hashtable HT_StartActivitySuccessors, out string str_NewTransition)
        {
            int int_PredCount = 0, int_SuccCount = 0;
            string str_PredActivityID = null;
            string str_PredActivityName = null;
            string str_SuccActivityID = null;
            string str_SuccActivityName = null;
            string str_StartActivityID = null;
            string str_SourceActivityID = null;
            string[] strA_PredActivitiesIDs = null;
            string[] strA_SuccActivitiesIDs = null;
            StringBuilder sb_PredXMLTransition = null;
            XPathNavigator nav_SrcActivityNode = null;
            XPathNavigator nav_DestActivityNode = null;
            XPathNavigator nav_GraphicsNode_PredActivity = null;
            XPathNavigator nav_GraphicsNode_SuccActivity = null;

            str_NewTransition = null;
            sb_PredXMLTransition = new StringBuilder(250);
            // It returns when either list is empty, since no pair can then be linked.
            if (string.IsNullOrEmpty(str_PredActivitiesIDList) || string.IsNullOrEmpty(str_SuccActivitiesIDList))
                return;

            //Put transition between predecessors and successors
            strA_PredActivitiesIDs = str_PredActivitiesIDList.Split(',');
            // Both lists are split on commas, so each ID must be free of commas; every predecessor
            // is then paired with every successor.
            strA_SuccActivitiesIDs = str_SuccActivitiesIDList.Split(',');
            int_PredCount = strA_PredActivitiesIDs.Length;
            int_SuccCount = strA_SuccActivitiesIDs.Length;

            // The start activity is looked up once; pairs whose predecessor is the start activity
            // get no transition XML and are recorded in HT_StartActivitySuccessors instead.
            nav_SrcActivityNode = nav_ProcessActivity.SelectSingleNode("ACTIVITY[STARTACTIVITY='True']");
            if (nav_SrcActivityNode != null)
            {
                str_StartActivityID = nav_SrcActivityNode.SelectSingleNode("ACTIVITYID").Value;
            }

            // The end activity's ID is read into str_SourceActivityID, and nothing later in this
            // method reads it.
            nav_DestActivityNode = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ENDACTIVITY='True']");
            if (nav_DestActivityNode != null)
            {
                str_SourceActivityID = nav_DestActivityNode.SelectSingleNode("ACTIVITYID").Value;
            }

            for (int int_Count = 0; int_Count < int_PredCount; int_Count++)
            {
                str_PredActivityID = strA_PredActivitiesIDs[int_Count];
                str_PredActivityName = GetActivityName(str_PredActivityID, nav_ProcessActivity);

                for (int int_Count2 = 0; int_Count2 < int_SuccCount; int_Count2++)
                {
                    str_SuccActivityID = strA_SuccActivitiesIDs[int_Count2];
                    str_SuccActivityName = GetActivityName(str_SuccActivityID, nav_ProcessActivity);

                    // With no start activity in the tree, str_StartActivityID stays null and never
                    // equals a split ID, so every pair takes this branch.
                    if (str_PredActivityID != str_StartActivityID)
                    {
                        // Checks both the existing tree and the transitions built in earlier
                        // calls, passed as str_NewlyAddedTransitions, so the same link is not
                        // added twice.
                        if (!TransitionExists(str_PredActivityID, str_SuccActivityID, nav_ProcessTransition, str_NewlyAddedTransitions))
                        {
                            // Graphics nodes are found by an unquoted, numeric ID comparison and
                            // passed to GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity to
                            // build the new transition's GRAPHICSINFO.
                            nav_GraphicsNode_PredActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + str_PredActivityID + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                            nav_GraphicsNode_SuccActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + str_SuccActivityID + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");

                            // FROMACTIVITY and TOACTIVITY hold bare IDs here, which is the shape
                            // TransitionExists queries when it parses str_NewlyAddedTransitions.
                            // For preds "3,5", succs "8" and start activity 3, only 5 to 8 is
                            // written here.
                            sb_PredXMLTransition.AppendFormat(@"<TRANSITION>
                                                    <TRANSITIONNAME>From {0} To {1}</TRANSITIONNAME>
                                                    <FROMACTIVITY TYPE='RELATION'>{2}</FROMACTIVITY>
                                                    <TOACTIVITY TYPE='RELATION'>{3}</TOACTIVITY><GRAPHICSINFO>{4}</GRAPHICSINFO>
                                                 </TRANSITION>", str_PredActivityName, str_SuccActivityName, str_PredActivityID, str_SuccActivityID, GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(nav_GraphicsNode_PredActivity, nav_GraphicsNode_SuccActivity));
                        }
                    }
                    else
                    {
                        // The first start activity recorded for a successor is kept; later pairs
                        // with the same successor leave the entry unchanged.
                        if (!HT_StartActivitySuccessors.Contains(str_SuccActivityID))
                        {
                            HT_StartActivitySuccessors.Add(str_SuccActivityID, str_StartActivityID);
                        }
                    }
                }
            }
            // str_NewTransition stays null when no new transition was needed.
            if (sb_PredXMLTransition.Length > 0)
            {
                str_NewTransition = sb_PredXMLTransition.ToString();
            }
        }


        /// <summary>
        /// This function returns the Activity name corresponding to an ActivityID.
        /// </summary>
        /// <param name="ActivityID">ID of the Activity.</param>
        /// <param name="nav_Process_ActivityNode">XpathNavigator object to browse the Process_activity node of process tree.</param>
        /// <returns></returns>
        private string GetActivityName(string ActivityID, XPathNavigator nav_Process_ActivityNode)
        {
            String str_ActivityName = null;
            XPathNavigator nav_NodeActivity = null;

            // The ID is quoted, so the match is on the exact ACTIVITYID text.
            nav_NodeActivity = nav_Process_ActivityNode.SelectSingleNode("ACTIVITY[ACTIVITYID/text() = '" + ActivityID + "']");
            if (nav_NodeActivity != null)
            {
                str_ActivityName = nav_NodeActivity.SelectSingleNode("ACTIVITYNAME").Value;
            }

            // When no activity matches, null is passed to the special-character routine instead of
            // a name.
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_ActivityName);
        }

        /// <summary>
        /// This function returns a boolean if a transition exists between PredecessorActivityID and SuccessorActivityID.
        /// </summary>
        /// <param name="PredecessorActivityID">The PredecessorActivityID of the Activity being deleted.</param>
        /// <param name="SuccessorActivityID">The SuccessorActivityID of the Activity being deleted.</param>
        /// <param name="nav_Process_TransitionNode">XpathNavigator object to browse the Transition node of process tree.</param>
        /// <returns></returns>
        private bool TransitionExists(string PredecessorActivityID, string SuccessorActivityID, XPathNavigator nav_Process_TransitionNode, string str_NewlyAddedTransitions)
        {
            XPathNavigator nav_TransitionNode = null;
            XPathDocument xPathDoc_NewlyAddedTransitions = null;

            // First looks in the process tree, where transition endpoints are nested
            // ACTIVITY/ACTIVITYID elements. HasChildren requires the matched TRANSITION to have
            // content.
            nav_TransitionNode = nav_Process_TransitionNode.SelectSingleNode("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + PredecessorActivityID + "' and TOACTIVITY/ACTIVITY/ACTIVITYID = '" + SuccessorActivityID + "']");
            if (nav_TransitionNode != null && nav_TransitionNode.HasChildren)
            {
                return true;
            }
            else
            {
                if (!string.IsNullOrEmpty(str_NewlyAddedTransitions))
                {
                    // The fragments are a run of TRANSITION elements with no single root, so they
                    // are wrapped before parsing; XPathDocument needs one document element.
                    str_NewlyAddedTransitions = "<PROCESS_TRANSITION>" + str_NewlyAddedTransitions + "</PROCESS_TRANSITION>";
                    xPathDoc_NewlyAddedTransitions = new XPathDocument(new System.IO.StringReader(str_NewlyAddedTransitions));
                    XPathNavigator nav_TransitionNode_Temp = xPathDoc_NewlyAddedTransitions.CreateNavigator();
                    // Newly built transitions hold the IDs directly in FROMACTIVITY and
                    // TOACTIVITY, so the path differs from the tree query above. The string is
                    // parsed again on every call.
                    nav_TransitionNode = nav_TransitionNode_Temp.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[FROMACTIVITY = '" + PredecessorActivityID + "' and TOACTIVITY = '" + SuccessorActivityID + "']");
                    if (nav_TransitionNode != null && nav_TransitionNode.HasChildren)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns update XML that closes the gaps in SEQUENCENUMBER left after removing the
        /// selected activities. It copies the activity list, drops the selected IDs, sorts the rest
        /// by sequence number as numbers, and numbers them 1, 2, 3 and so on. Only activities whose
        /// number changes appear in the output. For sequences 1,2,3,4 with the activity at 2
        /// removed, the activities at 3 and 4 come out as 2 and 3. With nothing changed the output
        /// is null.
        /// </summary>
        private void GetUpdatedSequenceNumber(string[] strA_SelectedActivityIDs, XPathNavigator nav_ProcessActivity, out string XML_Updated_Activities)
        {
            XmlDocument xmlDoc_Process_Activity = null;
            XmlDocument xmlDoc_Temp = null;
            XmlNode xmlNode_Activity = null;
            XmlNode xmlNode_Temp = null;
            XmlNodeList xmlNodeList_Activity = null;
            XPathExpression XPathExp_Activity = null;
            XPathNodeIterator iter_Temp = null;
            string str_Process_Activity = null;
            string str_InitialSequenceNumber = null;
            string str_ActivityID = null;
            StringBuilder sb_ModifiedActivitities = null;
            int int_SequenceNumber = 0;

            XML_Updated_Activities = null;
            sb_ModifiedActivitities = new StringBuilder(200);
            xmlDoc_Process_Activity = new XmlDocument();
            // Works on an XmlDocument copy loaded from the navigator's outer XML, so the removals
            // below do not touch the caller's tree.
            xmlDoc_Process_Activity.LoadXml(nav_ProcessActivity.OuterXml);

            xmlNode_Temp = xmlDoc_Process_Activity.DocumentElement;

            // IDs that do not match an activity are ignored.
            foreach (string ID in strA_SelectedActivityIDs)
            {
                xmlNode_Activity = xmlNode_Temp.SelectSingleNode("ACTIVITY[ACTIVITYID = '" + ID + "']");
                if (xmlNode_Activity != null)
                    xmlNode_Temp.RemoveChild(xmlNode_Activity);
            }

            XPathExp_Activity = XPathExpression.Compile("ACTIVITY");
            // Sorting as Number makes "10" follow "9"; a text sort would put it after "1".
            XPathExp_Activity.AddSort("SEQUENCENUMBER", XmlSortOrder.Ascending, XmlCaseOrder.None, "", XmlDataType.Number);
            iter_Temp = xmlNode_Temp.CreateNavigator().Select(XPathExp_Activity);
            while (iter_Temp.MoveNext())
            {
                str_Process_Activity += iter_Temp.Current.OuterXml;
            }
            // The sorted fragments are re-rooted and reparsed so the renumbering loop walks them
            // in sorted order. If no activities remain, the loop below does nothing.
            str_Process_Activity = "<PROCESS_ACTIVITY>" + str_Process_Activity + "</PROCESS_ACTIVITY>";

            xmlDoc_Temp = new XmlDocument();
            xmlDoc_Temp.LoadXml(str_Process_Activity);
            xmlNodeList_Activity = xmlDoc_Temp.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");
            // Numbering starts at 1 and goes up by one per remaining activity, including those
            // whose number is unchanged.
            int_SequenceNumber = 1;

            foreach (XmlNode nav_Temp in xmlNodeList_Activity)
            {
                /*Modify the sequence Number of the Activities whose sequence number has got changed*/
                str_ActivityID = nav_Temp.SelectSingleNode("ACTIVITYID").InnerText;
                str_InitialSequenceNumber = nav_Temp.SelectSingleNode("SEQUENCENUMBER").InnerText;
                // The comparison is on text, so a stored value like "01" counts as changed even
                // when its number is 1.
                if (str_InitialSequenceNumber != int_SequenceNumber.ToString())
                {
                    sb_ModifiedActivitities.AppendFormat(@"<ACTIVITY MODIFIED='TRUE'>
                                                    <ACTIVITYID>{0}</ACTIVITYID><SEQUENCENUMBER>{1}</SEQUENCENUMBER></ACTIVITY>"
                                                    , str_ActivityID, int_SequenceNumber);
                    xmlDoc_Temp.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID ='" + str_ActivityID + "']/SEQUENCENUMBER").InnerText = int_SequenceNumber.ToString();
                }
                int_SequenceNumber++;
            }
            // Output is a bare run of ACTIVITY elements with MODIFIED='TRUE' and no enclosing
            // root.
            if (sb_ModifiedActivitities.Length > 0)
            {
                XML_Updated_Activities = sb_ModifiedActivitities.ToString();
            }
        }

        #endregion
    }
    #endregion
}
