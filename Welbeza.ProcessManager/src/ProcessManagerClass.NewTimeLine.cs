/*
 * Recalculates the start and due dates of the activities in a workflow process instance and writes
 * them back through the object-model interface. The process XML is read with GetCurrentProcess. If
 * that returns nothing, or its WORKFLOWPROCESS node has fewer than three children, the XML is
 * fetched again with GetHierarchialData. From the activity whose STARTACTIVITY is 'True', a
 * breadth-first walk over PROCESS_TRANSITION dates each reached activity from its latest
 * predecessor and calls itself for subflow processes. Activities whose predecessors are not yet
 * dated are queued for UpdateDependantActivities. The dated list is then sorted, its last due date
 * becomes the process due date, and UpdateProcessAndActivityDates builds the XML that Execute
 * saves.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Welbeza;
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns null when the dates were saved, or error XML otherwise. TotalProcessDuration and
        /// UpdatedProcessDueDate carry the summed duration and the new process due date. A
        /// StartDate of 1/1/1 means the caller has no start date, so the process's stored STARTDATE
        /// is used instead. The method calls itself for subflow activities, so one call can save
        /// several processes before it returns.
        /// </summary>
        public string NewCalculateTimeLine(string ProcessInstanceID, DateTime StartDate, string str_FilePath, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            XPathDocument XDoc_Process = null;
            XPathNavigator XNav_Process = null;
            XPathNavigator nv_ProcessActivity = null;
            XPathNavigator nv_ProcessTransition = null;
            XPathNavigator nv_Activity = null;
            XPathNavigator temp_nv_Activity = null;
            XPathNavigator temp_nv_ProcessActivityDueDate = null;
            XPathNavigator nv_Transition = null;
            XPathNavigator nv_SubProcess = null;
            XPathNavigator nv_ProcessActivityActualEndDate = null;
            XPathNavigator nv_ActivityStatus = null;
            XPathNodeIterator nv_TransitionList = null;
            string NVXMLString_Process = null;
            string str_SearchXML = null;
            string strErrorXML = null;
            string strProcessStatus = null;
            StringReader SR = null;
            String s_StartSuccessorIDs = null;
            String s_ActivityInfoID = null;
            String s_WorkFlowProcessInfoID = null;
            String s_IsEndActivity = null;
            String s_ActivityDuration = null;
            string s_ActivityID = null;
            string s_StartActivityID = null;
            string s_ToActivityID = null;
            string s_PredecessorList = null;
            string s_PredecessorActivityID = null;
            string s_ProcessStatus = null;
            string[] arr_Predecessors = null;
            // Activities that have been given dates, in the order they were dated until
            // SortDueDates reorders them. The process due date is read from the last element, so
            // that order matters.
            List<Activity> GenericList_Activities = null;
            Activity[] arr_Activities = null;
            Activity activity = null;
            Activity NewActivity = null;
            // Breadth-first queue of activity IDs still to visit. An ID can be enqueued once for
            // each transition that leads to it, and only its first dequeue is processed.
            Queue QueueList = null;
            // Visited set keyed by activity ID. An ID is added when the activity is first
            // dequeued, before its predecessors are checked, so being in this set does not mean
            // the activity has dates yet.
            Hashtable htProcessedActivities = null;
            bool bIsStartSuccessor = false;
            // Starts true so that the first direct successor of the start activity is dated. That
            // successor skips the predecessor check, which is the only place this flag is set.
            bool bIsPredecessor_Completed = true;
            bool bIsSubProcess = false;
            bool bModified = false;
            bool bStartDateLocked = false;
            bool bIsStartDateLockedAL = false;
            Welbeza.Framework.OMInterface omInterface = null;

            DateTime CompletionDate;;
            DateTime DueDate;;
            DateTime StartDate1,enddate;;
            DateTime DueDate1,dtNewStartDate;
            DateTime dtCompDate;
            DateTime dtMinDate;
            long lngTotalProcessDuration = 0;;
            long lngDefaultDelay = 0;
            int iProcessDueDate_day = 0;
            int iProcessDueDate_month = 0;
            int iProcessDueDate_year = 0;
            // Activities reached before every predecessor had dates. They are handed to
            // UpdateDependantActivities after the walk ends.
            Queue<ActivityDependancy> activityDependantList = null;
            ActivityDependancy activityDependancy = null;
            ALError oError = null;
            StringBuilder stringBuilderLogParameters = null;
            try
            {
                // The out parameters must be assigned before any return. new DateTime() is 1/1/1,
                // and UpdatedProcessDueDate keeps that value on the paths that never set it.
                UpdatedProcessDueDate = new DateTime();
                DueDate1 = new DateTime();
                // 1/1/1 stands for "no actual end date". Activities that are not Completed or
                // Cancelled are reset to this value before they are stored.
                CompletionDate = new DateTime(1, 1, 1);
                GenericList_Activities = new List<Activity>();
                activityDependantList = new Queue<ActivityDependancy>();
                // create an instance of OMInterface
                omInterface = new Welbeza.Framework.OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- Entered NewCalculateTimeLine() function.");
                //Read the current process.
                NVXMLString_Process = GetCurrentProcess(str_FilePath, ProcessInstanceID);

                // The XML read from the file is only trusted if it parses to a WORKFLOWPROCESS
                // node with at least three children. Otherwise it is cleared so that the fetch
                // below runs.
                if (!string.IsNullOrEmpty(NVXMLString_Process))
                {
                    SR = new StringReader(NVXMLString_Process);
                    XDoc_Process = new XPathDocument(SR);
                    XNav_Process = XDoc_Process.CreateNavigator();
                    XNav_Process = XNav_Process.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                    // Counts every child node type, not only elements, so text or comment nodes
                    // also count toward the three.
                    if (XNav_Process.SelectChildren(XPathNodeType.All).Count < 3)
                    {
                        NVXMLString_Process = null;
                    }
                }

                // Runs when GetCurrentProcess returned nothing or was rejected above.
                // GetHierarchialData fills NVXMLString_Process by reference and returns error XML,
                // which is null or empty when the fetch succeeded.
                if (string.IsNullOrEmpty(NVXMLString_Process))
                {
                    str_SearchXML = PrepareXMLForGetProcess(ProcessInstanceID);
                    ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- before GetHierarchialData() in NewCalculateTimeLine.");
                    strErrorXML = omInterface.GetHierarchialData(str_SearchXML, ref NVXMLString_Process);
                    ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- after GetHierarchialData() in NewCalculateTimeLine.");

                    // XNav_Process is only reparsed when the fetch gave no error and returned XML.
                    // Otherwise the error XML is returned by the outer branch.
                    if (string.IsNullOrEmpty(strErrorXML) && !string.IsNullOrEmpty(NVXMLString_Process))
                    {
                        SR = new StringReader(NVXMLString_Process);
                        XDoc_Process = new XPathDocument(SR);
                        XNav_Process = XDoc_Process.CreateNavigator();
                        XNav_Process = XNav_Process.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    }
                }


                //Check if GetProcessXML returns any error.
                if (strErrorXML == null)
                {
                    // strErrorXML is still null here when the file copy was used, because the
                    // fetch branch never ran. An empty-string error from GetHierarchialData goes
                    // to the else branch and is returned as an empty string.
                    lngTotalProcessDuration = 0;

                    // A process that is Completed or Cancelled (compared case-insensitively) is
                    // not recalculated. Its stored duration and actual end date are returned from
                    // the else branch instead.
                    s_ProcessStatus = XNav_Process.SelectSingleNode(@"STATUS").Value;

                    if (s_ProcessStatus.ToUpper() != "COMPLETED" &&
                        s_ProcessStatus.ToUpper() != "CANCELLED")
                    {
                        // The process status is kept in its own variable because s_ProcessStatus
                        // is reused below for each activity's status.
                        strProcessStatus = XNav_Process.SelectSingleNode(@"STATUS").Value;
                        s_WorkFlowProcessInfoID = XNav_Process.SelectSingleNode(@"PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
                        // Only the exact text "0" means unlocked. Any other value, including an
                        // empty node, counts as locked.
                        bStartDateLocked = XNav_Process.SelectSingleNode(@"PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").Value == "0" ? false : true;
                        nv_ProcessActivity = XNav_Process.SelectSingleNode(@"PROCESS_ACTIVITY");
                        iProcessDueDate_year = Convert.ToInt32(XNav_Process.SelectSingleNode(@"STARTDATE/YEAR").Value);
                        iProcessDueDate_month = Convert.ToInt32(XNav_Process.SelectSingleNode(@"STARTDATE/MONTH").Value);
                        iProcessDueDate_day = Convert.ToInt32(XNav_Process.SelectSingleNode(@"STARTDATE/DAY").Value);
                        dtCompDate = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                        // A 1/1/1 start means "not given", so the stored process start is used.
                        if (StartDate.Equals(new DateTime(1,1,1)))
                        {
                            StartDate = dtCompDate;
                        }
                        else if(bStartDateLocked && StartDate <= dtCompDate)
                        {
                            StartDate = dtCompDate;
                        }

                        // When the process has exactly two ACTIVITY nodes and a filled DUEDATE,
                        // its dates are worked out by UpdateProcessWithOnlyStartAndEndActivity and
                        // that result is returned. Without a filled DUEDATE, the general walk
                        // below runs instead.
                        if (nv_ProcessActivity.Select(@"ACTIVITY").Count == 2)
                        {
                            nv_ActivityStatus = XNav_Process.SelectSingleNode(@"DUEDATE");

                            if (nv_ActivityStatus != null && nv_ActivityStatus.HasChildren)
                            {
                                iProcessDueDate_year = Convert.ToInt32(nv_ActivityStatus.SelectSingleNode(@"YEAR").Value);
                                iProcessDueDate_month = Convert.ToInt32(nv_ActivityStatus.SelectSingleNode(@"MONTH").Value);
                                iProcessDueDate_day = Convert.ToInt32(nv_ActivityStatus.SelectSingleNode(@"DAY").Value);
                                DueDate = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- Before UpdateProcessWithOnlyStartAndEndActivity in NewCalculateTimeLine() function.");
                                strErrorXML = UpdateProcessWithOnlyStartAndEndActivity(XNav_Process, StartDate, out TotalProcessDuration, out UpdatedProcessDueDate);
                                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- After UpdateProcessWithOnlyStartAndEndActivity in NewCalculateTimeLine() function.");
                                return strErrorXML;
                            }
                        }

                        nv_ProcessTransition = XNav_Process.SelectSingleNode(@"PROCESS_TRANSITION");

                        // The start activity is matched on the exact text 'True'. If no activity
                        // matches, the list stays empty, reading its last element below throws,
                        // and the catch block returns error XML.
                        nv_Activity = nv_ProcessActivity.SelectSingleNode(@"ACTIVITY[STARTACTIVITY/text()='True']");
                        if (nv_Activity != null)
                        {
                            s_ActivityID = nv_Activity.SelectSingleNode(@"ACTIVITYID").Value;
                            s_StartActivityID = s_ActivityID;
                            temp_nv_Activity = nv_Activity.SelectSingleNode(@"STARTDATE");
                            temp_nv_ProcessActivityDueDate = nv_Activity.SelectSingleNode(@"DUEDATE");
                            nv_ActivityStatus = nv_Activity.SelectSingleNode(@"STATUS");

                            // This is the start activity's stored start date. It is only kept if
                            // it already equals the requested StartDate.
                            iProcessDueDate_day = Convert.ToInt32(temp_nv_Activity.SelectSingleNode(@"DAY").Value);
                            iProcessDueDate_month = Convert.ToInt32(temp_nv_Activity.SelectSingleNode(@"MONTH").Value);
                            iProcessDueDate_year = Convert.ToInt32(temp_nv_Activity.SelectSingleNode(@"YEAR").Value);
                            StartDate1 = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                            //StartDate changes in AECT-768 for multiple recalc.
                            if (StartDate != StartDate1)
                            {
                                StartDate1 = StartDate;
                            }

                            // The start activity ends on the same day it starts. Its successors
                            // take this date as their earliest start.
                            enddate = StartDate1;

                            s_ActivityInfoID = nv_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            s_ActivityDuration = nv_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                            bIsStartDateLockedAL = nv_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0" ? false : true;

                            s_ActivityDuration = "0"; //This is done to support the new recalculate logic where date should not be based on activity information but based on start date.
                            // The start activity is flagged as modified only when it is New or
                            // Draft and its own start date is not locked. Every other status
                            // leaves the flag false.
                            if (nv_ActivityStatus.Value.ToUpper() == "NEW" || nv_ActivityStatus.Value.ToUpper() == "DRAFT")
                            {
                                if (!bIsStartDateLockedAL)
                                {
                                    bModified = true;
                                }
                                else
                                {
                                    bModified = false;
                                }
                            }
                            else
                                bModified = false;

                            // A finished start activity records its ACTUALENDDATE as its
                            // completion date, so its successors start from when it really ended.
                            // If there is no ACTUALENDDATE, the 1/1/1 value is kept.
                            if (nv_ActivityStatus.Value.ToUpper() == "COMPLETED" || nv_ActivityStatus.Value.ToUpper() == "CANCELLED")
                            {
                                nv_ProcessActivityActualEndDate = nv_Activity.SelectSingleNode("ACTUALENDDATE");
                                if (nv_ProcessActivityActualEndDate != null && nv_ProcessActivityActualEndDate.HasChildren)
                                {
                                    iProcessDueDate_day = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"DAY").Value);
                                    iProcessDueDate_month = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"MONTH").Value);
                                    iProcessDueDate_year = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"YEAR").Value);
                                    CompletionDate = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                                }
                            }

                            // The constructor arguments are ID, start, due date, completion date,
                            // information ID, duration and status. Here start and due are the same
                            // day and the duration is zero.
                            activity = new Activity(s_ActivityID, StartDate1, enddate, CompletionDate, s_ActivityInfoID, s_ActivityDuration, nv_ActivityStatus.Value);
                            activity.Modified = bModified;
                            GenericList_Activities.Add(activity);

                            // The start ID is marked visited at once, so a transition that loops
                            // back to it is skipped.
                            htProcessedActivities = new Hashtable();
                            htProcessedActivities.Add(s_ActivityID, true);

                            // If there is no PROCESS_TRANSITION node, only the start activity is
                            // dated. The process due date then equals its start.
                            if (nv_ProcessTransition != null)
                            {
                                nv_TransitionList = nv_ProcessTransition.Select(@"TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + s_ActivityID + "']");
                                if (nv_TransitionList.Count > 0)
                                {
                                    QueueList = new Queue();

                                    stringBuilderLogParameters = new StringBuilder();

                                    // Each successor of the start activity is queued and also
                                    // appended as ";ID". For example, successors 4 and 7 give
                                    // ";4;7" here, and ";4;7;" once the closing semicolon is
                                    // added.
                                    while (nv_TransitionList.MoveNext())
                                    {
                                        temp_nv_Activity = nv_TransitionList.Current;

                                        s_ToActivityID = temp_nv_Activity.SelectSingleNode(@"TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                        QueueList.Enqueue(s_ToActivityID);
                                        stringBuilderLogParameters.AppendFormat(";{0}", s_ToActivityID);
                                    }

                                    stringBuilderLogParameters.Append(";");

                                    s_StartSuccessorIDs = stringBuilderLogParameters.ToString();

                                    if (QueueList.Count > 0)
                                    {
                                        // The queue grows while it is drained, as each processed
                                        // activity enqueues its own successors. The loop ends once
                                        // every reachable activity has been dequeued.
                                        while (QueueList.Count > 0)
                                        {
                                            s_ActivityID = (string)QueueList.Dequeue();
                                            // These flags are reset for each activity so that
                                            // values from the previous activity do not carry over.
                                            bIsSubProcess = false;
                                            bModified = false;
                                            if (htProcessedActivities.ContainsKey(s_ActivityID) == false)
                                            {
                                                htProcessedActivities.Add(s_ActivityID, true);
                                                // Finds the ACTIVITY node whose ACTIVITYID equals
                                                // the dequeued ID. The ID is placed straight into
                                                // the XPath string.
                                                nv_Activity = nv_ProcessActivity.SelectSingleNode(@"ACTIVITY[ACTIVITYID/text()='" + s_ActivityID + "']");
                                                temp_nv_ProcessActivityDueDate = nv_Activity.SelectSingleNode("DUEDATE");
                                                nv_ActivityStatus = nv_Activity.SelectSingleNode(@"STATUS");
                                                s_ProcessStatus = nv_ActivityStatus.Value;
                                                nv_ProcessActivityActualEndDate = nv_Activity.SelectSingleNode("ACTUALENDDATE");

                                                temp_nv_Activity = nv_Activity.SelectSingleNode(@"STARTDATE");
                                                // StartDate1 is only replaced when the activity has
                                                // a filled STARTDATE. The locked-start branch below
                                                // checks the same node before it uses StartDate1.
                                                if (temp_nv_Activity != null && temp_nv_Activity.HasChildren)
                                                {
                                                    iProcessDueDate_day = Convert.ToInt32(temp_nv_Activity.SelectSingleNode(@"DAY").Value);
                                                    iProcessDueDate_month = Convert.ToInt32(temp_nv_Activity.SelectSingleNode(@"MONTH").Value);
                                                    iProcessDueDate_year = Convert.ToInt32(temp_nv_Activity.SelectSingleNode(@"YEAR").Value);
                                                    StartDate1 = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                                                }

                                                // An activity that holds a SUBFLOWACTIVITY process
                                                // ID is dated by calling this method for that
                                                // subprocess.
                                                nv_SubProcess = nv_Activity.SelectSingleNode(@"SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");

                                                if (nv_SubProcess != null)
                                                {
                                                    bIsSubProcess = true;
                                                }

                                                // An activity is marked modified unless it is
                                                // already Completed or Cancelled. The check uses the
                                                // locked flag of this activity.
                                                bIsStartDateLockedAL = nv_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0" ? false : true;
                                                // For example, an In Progress activity with a locked
                                                // start and a filled DUEDATE is left unmodified,
                                                // while the same activity with an unlocked start is
                                                // marked modified.
                                                if (nv_ActivityStatus.Value.ToUpper() == "NEW"
                                                    || nv_ActivityStatus.Value.ToUpper() == "DRAFT"
                                                    || bIsSubProcess ||
                                                    !temp_nv_ProcessActivityDueDate.HasChildren
                                                    || !bIsStartDateLockedAL)
                                                {
                                                    if (nv_ActivityStatus.Value.ToUpper() != "COMPLETED" &&
                                                        nv_ActivityStatus.Value.ToUpper() != "CANCELLED")
                                                    {
                                                        bModified = true;
                                                    }
                                                }


                                                s_ActivityInfoID = nv_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                                                // ENDACTIVITY is compared case-insensitively with
                                                // "TRUE" and "FALSE". Any other value matches
                                                // neither comparison.
                                                s_IsEndActivity = nv_Activity.SelectSingleNode(@"ENDACTIVITY").Value;
                                                s_ActivityDuration = nv_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;

                                                // The process total adds up the DURATION of every
                                                // activity that is neither the end activity nor a
                                                // subflow. Subflows add their own calculated total
                                                // further down. A non-numeric DURATION throws and is
                                                // caught below.
                                                if (s_IsEndActivity.ToUpper() != "TRUE" & !bIsSubProcess)
                                                {
                                                    lngTotalProcessDuration = lngTotalProcessDuration + Convert.ToInt64(s_ActivityDuration);
                                                }

                                                // Outgoing transitions are queued before the
                                                // predecessor check, so the walk goes on past an
                                                // activity even when that activity's dating is
                                                // deferred.
                                                nv_TransitionList = nv_ProcessTransition.Select(@"TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + s_ActivityID + "']");

                                                while (nv_TransitionList.MoveNext())
                                                {
                                                    nv_Transition = nv_TransitionList.Current;

                                                    s_ToActivityID = nv_Transition.SelectSingleNode(@"TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                                    QueueList.Enqueue(s_ToActivityID);
                                                }


                                                // s_StartSuccessorIDs holds the start
                                                // activity's direct successors wrapped as ";A;B;".
                                                // Wrapping each ID in semicolons keeps "1" from
                                                // matching inside "12". A direct successor is dated
                                                // from the start activity alone and skips the
                                                // predecessor check.
                                                bIsStartSuccessor = s_StartSuccessorIDs.Contains(";" + s_ActivityID + ";");

                                                if (!bIsStartSuccessor)
                                                {
                                                    // For other activities this returns the predecessor
                                                    // IDs separated by semicolons (in
                                                    // s_PredecessorList) and the ID of the
                                                    // predecessor with the latest due date (in
                                                    // s_PredecessorActivityID).
                                                    GetPredecessorsAndActivityIDOfMaxDueDate(GenericList_Activities, s_ActivityID, XNav_Process, out s_PredecessorList, out s_PredecessorActivityID);


                                                    // An activity with no predecessors is deferred
                                                    // rather than dated here.
                                                    if (s_PredecessorList != null && s_PredecessorList != "")
                                                    {
                                                        // Splitting ";3;5;" gives empty items at both ends,
                                                        // and those are skipped. Every non-empty predecessor
                                                        // ID must already be visited, or the activity is
                                                        // deferred.
                                                        arr_Predecessors = s_PredecessorList.Split(';');
                                                        bIsPredecessor_Completed = true;
                                                        for (int iCount = 0; iCount < arr_Predecessors.Length; iCount++)
                                                        {
                                                            if (arr_Predecessors[iCount] != "" && htProcessedActivities.ContainsKey(arr_Predecessors[iCount]) == false)
                                                            {
                                                                bIsPredecessor_Completed = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        bIsPredecessor_Completed = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // A direct successor of the start activity takes the
                                                    // start activity as its only predecessor.
                                                    s_PredecessorActivityID = s_StartActivityID;
                                                }

                                                if (bIsPredecessor_Completed)
                                                {
                                                    // Finds the first dated Activity with the chosen
                                                    // predecessor's ID. A predecessor that was visited
                                                    // but deferred is not in the list, so the lookup
                                                    // then returns null.
                                                    ActivityFilter filter = new ActivityFilter(s_PredecessorActivityID);
                                                    Predicate<Activity> boundedDelegate = null;
                                                    boundedDelegate = new Predicate<Activity>(filter.FilterByActivityID);
                                                    activity = GenericList_Activities.Find(boundedDelegate);
                                                    if (activity != null)
                                                    {
                                                        // The predecessor's current status is read from the
                                                        // XML. A Completed or Cancelled predecessor hands on
                                                        // its actual end date, and any other predecessor
                                                        // hands on its due date.
                                                        s_ProcessStatus = nv_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID='" + activity.ActivityID + "']/STATUS").Value;
                                                        if (s_ProcessStatus.ToUpper() == "COMPLETED" ||
                                                            s_ProcessStatus.ToUpper() == "CANCELLED")
                                                        {
                                                            dtMinDate = activity.ActualEndDate;
                                                        }
                                                        else
                                                        {
                                                            dtMinDate = activity.DueDate;
                                                        }
                                                        // With a locked, filled start date, the activity
                                                        // starts on the later of that date and the
                                                        // predecessor date. For example, a predecessor date
                                                        // of 12 May and a stored start of 15 May give 15
                                                        // May, while a predecessor date of 20 May gives 20
                                                        // May.
                                                        if (bIsStartDateLockedAL && temp_nv_Activity != null && temp_nv_Activity.HasChildren)
                                                        {
                                                            if (dtMinDate > StartDate1)
                                                            {
                                                                dtNewStartDate = dtMinDate;
                                                            }
                                                            else
                                                            {
                                                                dtNewStartDate = StartDate1;
                                                            }
                                                        }
                                                        else if (!bIsStartSuccessor && s_IsEndActivity.ToUpper() == "FALSE")
                                                        {
                                                            lngDefaultDelay = ConvertDaysToMinutes(2); //2 Days is the default delay.
                                                            GetDueDate(dtMinDate, lngDefaultDelay.ToString(), out dtNewStartDate);
                                                        }
                                                        else
                                                        {
                                                            // A start successor or the end activity starts
                                                            // exactly on its predecessor's date, with no delay
                                                            // added.
                                                            dtNewStartDate = dtMinDate;
                                                        }



                                                        // These two branches compute the same thing. A
                                                        // non-end activity with a non-zero duration has its
                                                        // start moved past a weekend by
                                                        // GetStartDateFollowingWeekend, and then GetDueDate
                                                        // adds the duration. With a zero duration, the due
                                                        // date equals the start.
                                                        if (!bIsStartSuccessor && s_IsEndActivity.ToUpper() == "FALSE")
                                                        {
                                                            if (s_ActivityDuration != "" || s_ActivityDuration != null)
                                                            {
                                                                if (s_ActivityDuration != "0")
                                                                {
                                                                    dtCompDate = GetStartDateFollowingWeekend(dtNewStartDate);
                                                                    GetDueDate(dtCompDate, s_ActivityDuration, out DueDate1);
                                                                }
                                                                else
                                                                {
                                                                    DueDate1 = dtNewStartDate;
                                                                }
                                                            }
                                                        }
                                                        else if (s_IsEndActivity.ToUpper() == "FALSE")
                                                        {
                                                            if (s_ActivityDuration != "0")
                                                            {
                                                                dtCompDate = GetStartDateFollowingWeekend(dtNewStartDate);
                                                                GetDueDate(dtCompDate, s_ActivityDuration, out DueDate1);
                                                            }
                                                            else
                                                            {
                                                                DueDate1 = dtNewStartDate;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The end activity's due date is its start date, so
                                                            // it adds no time of its own.
                                                            DueDate1 = dtNewStartDate;
                                                        }


                                                        if (bIsSubProcess)
                                                        {

                                                            #region SubProcess

                                                            // The subprocess is recalculated and saved first,
                                                            // starting from this activity's start date. The call
                                                            // overwrites both out parameters, and they are
                                                            // assigned again before this method returns.
                                                            strErrorXML = NewCalculateTimeLine(nv_SubProcess.Value, dtNewStartDate, str_FilePath, out TotalProcessDuration, out UpdatedProcessDueDate);

                                                            // A subprocess error is returned as it is. No dates
                                                            // of this process have been saved at this point.
                                                            if (strErrorXML != null)
                                                            {
                                                                return strErrorXML;
                                                            }

                                                            // The subflow's own calculated total replaces its
                                                            // DURATION and is added to the parent total. Its
                                                            // process due date becomes this activity's due date.
                                                            s_ActivityDuration = TotalProcessDuration;
                                                            lngTotalProcessDuration = lngTotalProcessDuration + Convert.ToInt64(TotalProcessDuration);
                                                            DueDate1 = UpdatedProcessDueDate;

                                                            #endregion
                                                        }
                                                        // Only Completed or Cancelled activities keep an
                                                        // actual end date. Every other status resets it to
                                                        // 1/1/1, so the previous activity's date cannot leak
                                                        // into this one.
                                                        if (nv_ActivityStatus.Value.ToUpper() == "COMPLETED" ||
                                                            nv_ActivityStatus.Value.ToUpper() == "CANCELLED")
                                                        {
                                                            if (nv_ProcessActivityActualEndDate != null && nv_ProcessActivityActualEndDate.HasChildren)
                                                            {
                                                                iProcessDueDate_day = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"DAY").Value);
                                                                iProcessDueDate_month = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"MONTH").Value);
                                                                iProcessDueDate_year = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"YEAR").Value);
                                                                CompletionDate = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                                                            }
                                                        }
                                                        else
                                                            CompletionDate = new DateTime(1, 1, 1);

                                                        // Adding this Activity makes it available as a dated
                                                        // predecessor for the activities that are dequeued
                                                        // after it.
                                                        NewActivity = new Activity(s_ActivityID, dtNewStartDate, DueDate1, CompletionDate, s_ActivityInfoID, s_ActivityDuration, nv_ActivityStatus.Value);
                                                        NewActivity.Modified = bModified;
                                                        GenericList_Activities.Add(NewActivity);
                                                    }
                                                    else
                                                    {
                                                        // Every predecessor has been visited, but the chosen
                                                        // one has no dates yet, so this activity is
                                                        // deferred.
                                                        activityDependancy = new ActivityDependancy(s_ActivityID, s_PredecessorActivityID, s_ActivityInfoID, s_ActivityDuration, nv_ActivityStatus.Value);
                                                        activityDependantList.Enqueue(activityDependancy);
                                                    }
                                                }
                                                else
                                                {
                                                    // At least one predecessor has not been visited yet,
                                                    // or there are none, so this activity is deferred.
                                                    activityDependancy = new ActivityDependancy(s_ActivityID, s_PredecessorActivityID, s_ActivityInfoID, s_ActivityDuration, nv_ActivityStatus.Value);
                                                    activityDependantList.Enqueue(activityDependancy);
                                                }
                                            }
                                        }
                                        if (activityDependantList.Count > 0)
                                        {
                                            // The deferred activities are handed over together
                                            // with the dated list and the process XML once the
                                            // walk has finished.
                                            UpdateDependantActivities(XNav_Process, str_FilePath, GenericList_Activities, activityDependantList);
                                        }

                                        // strProcessStatus was already checked against
                                        // Completed and Cancelled above, so the sort always runs
                                        // here.
                                        if (strProcessStatus.ToUpper() != "COMPLETED" &&
                                            strProcessStatus.ToUpper() != "CANCELLED")
                                        {
                                            // The process due date below is taken from the last
                                            // element, so it depends on this ordering.
                                            SortDueDates(GenericList_Activities);
                                        }
                                    }
                                }
                            }
                        }


                        arr_Activities = GenericList_Activities.ToArray();

                        // The last element's due date becomes the new process due date.
                        UpdatedProcessDueDate = arr_Activities[arr_Activities.Length - 1].DueDate;

                        // The total is returned as a string. It is null only on the fetch-error
                        // and exception paths.
                        TotalProcessDuration = lngTotalProcessDuration.ToString();

                        ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- Before  UpdateProcessAndActivityDates() function.");
                        // Builds the update XML from the dated activities and the process totals.
                        // A null result means there is nothing to save.
                        NVXMLString_Process = UpdateProcessAndActivityDates(GenericList_Activities, ProcessInstanceID, s_WorkFlowProcessInfoID, TotalProcessDuration, StartDate, UpdatedProcessDueDate, strProcessStatus);

                        if (NVXMLString_Process != null)
                        {
                            omInterface = new Welbeza.Framework.OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                            // Execute saves the update XML, passed by reference. Any error it
                            // returns is wrapped as InvalidData error XML, and that XML is
                            // returned.
                            strErrorXML = omInterface.Execute(ref NVXMLString_Process);
                            if (strErrorXML != null)
                            {
                                strErrorXML = PrepareErrorXML(strErrorXML, ErrorCodes.InvalidData, ErrorObjectType.Entity);
                                return strErrorXML;
                            }
                        }
                        ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- After UpdateProcessAndActivityDates() function.");
                        // strErrorXML is null here when the save succeeded or was not needed.
                        return strErrorXML;
                    }
                    else
                    {

                        // For a finished process, the stored duration and its ACTUALENDDATE are
                        // returned. If it has no ACTUALENDDATE, the due date stays 1/1/1.
                        TotalProcessDuration = XNav_Process.SelectSingleNode(@"PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;

                        nv_ProcessActivityActualEndDate = XNav_Process.SelectSingleNode("ACTUALENDDATE");

                        if (nv_ProcessActivityActualEndDate != null && nv_ProcessActivityActualEndDate.HasChildren)
                        {
                            iProcessDueDate_day = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"DAY").Value);
                            iProcessDueDate_month = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"MONTH").Value);
                            iProcessDueDate_year = Convert.ToInt32(nv_ProcessActivityActualEndDate.SelectSingleNode(@"YEAR").Value);
                            UpdatedProcessDueDate = new DateTime(iProcessDueDate_year, iProcessDueDate_month, iProcessDueDate_day);
                        }
                    }
                    ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (NewCalculateTimeLine):- leaving NewCalculateTimeLine() function.");
                    return strErrorXML;
                }
                else
                {
                    // A fetch error leaves the due date at 1/1/1 and the duration null, and the
                    // error XML goes back to the caller.
                    TotalProcessDuration = null;
                    return strErrorXML;
                }
            }
            catch (Exception exc)
            {
                // Any exception, such as a failed number or date conversion, is logged and
                // returned as an ALError whose parameters hold the process ID. Both out parameters
                // are reset first.
                stringBuilderLogParameters = new StringBuilder(10);
                stringBuilderLogParameters.Append("ProcessID = " + ProcessInstanceID);
                oError = new ALError(ErrorCodes.InvalidData, "Exception in NewCalculateTimeLine().", ErrorObjectType.Entity, "Entity", ErrorType.Unknown, exc, stringBuilderLogParameters.ToString());
                strErrorXML = oError.Serialize();

                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, strErrorXML);
                UpdatedProcessDueDate = new DateTime();
                TotalProcessDuration = null;
                return strErrorXML;
            }
        }
    }
}
