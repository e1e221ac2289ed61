/*
 * Recalculates the schedule of a workflow process held in an XML navigator: the start and due
 * dates of its activities, the process's total duration and its due date. Stored durations and due
 * dates are first read into two hashtables keyed by ACTIVITYID. The method then walks a worklist
 * of activity entries and recurses into each embedded sub-workflow, so that the sub-process's
 * total duration and due date become the owning activity's values in those hashtables. Successors
 * of a recalculated activity are appended to the worklist so they are revisited; afterwards
 * dependent activities are updated and the process totals are written from the hashtables in one
 * call. The return value is null on success or serialized error XML.
 */
namespace Welbeza.ProcessManager
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Web.Services;
    using System.Xml;
    using System.Xml.XPath;

    using Welbeza.Diagnostic;
    using Welbeza.Framework;



    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// ActivityInfoList is a worklist that is changed in place. Entries whose LevelID is "1"
        /// belong to this process, and entries at higher levels are moved out and handed to the
        /// recursive calls. A ProcessStartDate equal to DateTime(1,1,1) means no start date was
        /// supplied, so the STARTDATE stored in the process XML is used instead. Failures reported
        /// by helpers and caught exceptions both come back as serialized ALError XML.
        /// </summary>
        public string CalculateTimeLine_Ex_ForCreateDeliverable(string ProcessID, DateTime ProcessStartDate, List<ActivityInfo> ActivityInfoList, XPathNavigator ProcessNav, out string ReturnXML, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            string errorXml = null;
            System.Xml.XPath.XPathNavigator compareNav = null;
            System.Xml.XPath.XPathNavigator subActivityNav = null;
            System.Xml.XPath.XPathNavigator subWorkflowNav = null;
            System.Xml.XPath.XPathNavigator xmlNav = null;
            System.Xml.XPath.XPathNodeIterator xpathIterator = null;
            string subFlowIDXPath = null;
            string subFlowActivityIDXPath = null;
            // Only worklist entries carrying this level are treated as activities of the current
            // process; the recursive call gets the list returned by ChangeActivityLevel instead.
            string levelID = "1";
            string subWorkflowProcessID = null;
            string workflowProcessInfoID = null;
            string subWorkflowProcessInfoID = null;
            string activityInfoID = null;
            string predecessorActivityID = null;
            // Incremented once for every level-1 entry the loop meets, before its status check, so
            // the first such entry gathers level "2" entries, the second gathers "3", and so on,
            // even when an entry is then skipped.
            int subLevel = 1;
            int day = 0;
            int month = 0;
            int year = 0;
            ActivityInfo output = null;
            ActivityInfo objActivityInfo = null;
            List<ActivityInfo> subActivityInfoList = null;
            List<ActivityInfo> updatedSubActivityInfoList = null;
            // Maps ACTIVITYID to the duration string read from ACTIVITY_INFORMATION; a
            // sub-workflow activity's value is replaced by the sub-process total.
            Hashtable hashForUpdatedActivityTime = null;
            // Maps ACTIVITYID to a DateTime: the actual end date for finished activities,
            // otherwise the planned due date. Predecessor lookups read from it.
            Hashtable hashForActivityDueDate = null;
            DateTime dateinFormat;
            DateTime tempActivityDueDate = DateTime.Today;
            List<ActivityTLStatus> activityTLStatusList = null;
            ActivityTLStatus activityStatusObj = null;
            bool checkForActivityExecution = false;
            bool isNewSubWorkflow = false;
            bool isSubwkflActivityStartDateLocked = false;
            TimeLineStatus timeLineStatus;
            ALError err = null;
            StringBuilder stException;

            // Any exception raised here, such as a non-numeric DAY/MONTH/YEAR value, an impossible
            // date or a duplicate hashtable key, is turned into error XML by the catch block.
            try
            {
                // The out parameters must be assigned on every path; these defaults are
                // overwritten by the helpers and the recursive calls below.
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = DateTime.Today;

                OMInterface om = new OMInterface(
                    this.UserID,
                    this.CurrentLanguage,
                    this.TenantName);

                hashForUpdatedActivityTime = new Hashtable();
                hashForActivityDueDate = new Hashtable();
                // A null or empty worklist skips the incremental logic and goes to the full
                // calculation in the else branch.
                if (ActivityInfoList != null && ActivityInfoList.Count > 0)
                {
                    activityTLStatusList = new List<ActivityTLStatus>();
                    // A TimeLineStatus object is assigned to each ActivityID to keep track of its TimeLine Date Calculation status
                    // NO indicates the activity has not been processed so far and YES indicates that the activity has been processed
                    activityTLStatusList = this.SyncActivityTimeLineStatusList(ActivityInfoList, levelID);
                    // The matched WORKFLOWPROCESSID element is a child of the process element, so
                    // moving to its parent positions ProcessNav on the process itself. In a
                    // recursive call ProcessNav is the sub-workflow's WORKFLOWPROCESS node.
                    ProcessNav = ProcessNav.SelectSingleNode("descendant::WORKFLOWPROCESSID[text()= '" + ProcessID + "']");
                    ProcessNav.MoveToParent();
                    if (ProcessNav != null)
                    {
                        // DateTime(1,1,1) is DateTime.MinValue, the marker for "no start date
                        // given"; the recursive calls pass it deliberately.
                        if (ProcessStartDate.Equals (new DateTime (01, 01, 01)))
                        {
                            if (ProcessNav.SelectSingleNode("STARTDATE") != null && ProcessNav.SelectSingleNode("STARTDATE").HasChildren)
                            {
                                day = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/DAY").Value);
                                month = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/MONTH").Value);
                                year = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/YEAR").Value);
                                ProcessStartDate = new DateTime(year, month, day);
                            }
                        }
                        if (ProcessNav.SelectSingleNode("DUEDATE") != null && ProcessNav.SelectSingleNode("DUEDATE").HasChildren)
                        {
                            day = Convert.ToInt32(ProcessNav.SelectSingleNode("DUEDATE/DAY").Value);
                            month = Convert.ToInt32(ProcessNav.SelectSingleNode("DUEDATE/MONTH").Value);
                            year = Convert.ToInt32(ProcessNav.SelectSingleNode("DUEDATE/YEAR").Value);
                            dateinFormat = new DateTime(year, month, day);
                        }
                    }

                    // When the process has exactly two ACTIVITY nodes, a dedicated helper sets the
                    // totals and the method returns without building or using the worklist.
                    if (ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY").Count == 2)
                    {
                        errorXml = this.UpdateProcessWithOnlyStartAndEndActivity(ProcessNav, ProcessStartDate, out TotalProcessDuration, out UpdatedProcessDueDate);
                        return errorXml;
                    }

                    // For all activities except Start and End Activity, duration is fetched from Activity_Information and put in Hashtable
                    xpathIterator = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'False' and ENDACTIVITY/text() = 'False']");
                    while (xpathIterator.MoveNext())
                    {
                        compareNav = xpathIterator.Current;
                        // Hashtable.Add throws on a repeated ACTIVITYID, which ends in the catch
                        // block. The duration is stored as the raw string from the XML.
                        hashForUpdatedActivityTime.Add(compareNav.SelectSingleNode("ACTIVITYID").Value, compareNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value);
                    }

                    // This selection keeps the start activity but drops end activities, so end
                    // activities never become keys of hashForActivityDueDate.
                    xpathIterator = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='False']");
                    while (xpathIterator.MoveNext())
                    {
                        compareNav = xpathIterator.Current;
                        // Finished activities contribute the date they actually ended. For
                        // example, an activity COMPLETED with ACTUALENDDATE 5/3/2020 and DUEDATE
                        // 9/3/2020 is stored with 5 March 2020.
                        if (compareNav.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" || compareNav.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                        {
                            day = Convert.ToInt32(compareNav.SelectSingleNode("ACTUALENDDATE/DAY").Value);
                            month = Convert.ToInt32(compareNav.SelectSingleNode("ACTUALENDDATE/MONTH").Value);
                            year = Convert.ToInt32(compareNav.SelectSingleNode("ACTUALENDDATE/YEAR").Value);
                            tempActivityDueDate = new DateTime(year, month, day);
                        }
                        else
                        {
                            day = Convert.ToInt32(compareNav.SelectSingleNode("DUEDATE/DAY").Value);
                            month = Convert.ToInt32(compareNav.SelectSingleNode("DUEDATE/MONTH").Value);
                            year = Convert.ToInt32(compareNav.SelectSingleNode("DUEDATE/YEAR").Value);
                            tempActivityDueDate = new DateTime(year, month, day);
                        }

                        hashForActivityDueDate.Add(compareNav.SelectSingleNode("ACTIVITYID").Value, tempActivityDueDate);
                    }

                    // If the process has no WORKFLOWPROCESSINFO node, workflowProcessInfoID stays
                    // null when it is passed to UpdateProcessDurationAndDueDate.
                    xmlNav = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                    if (xmlNav != null)
                    {
                        workflowProcessInfoID = xmlNav.SelectSingleNode("WORKFLOWPROCESSINFOID").Value;
                    }

                    // Count is read on every pass, so entries appended to ActivityInfoList inside
                    // this loop are visited later in the same loop.
                    for (int i = 0; i < ActivityInfoList.Count; i++)
                    {
                        if (ActivityInfoList[i].LevelID == levelID)
                        {
                            subLevel++;

                            // Entries that CheckActivityTimeLineStatus rejects are skipped, but
                            // subLevel has already advanced for them.
                            checkForActivityExecution = this.CheckActivityTimeLineStatus(ProcessNav, activityTLStatusList, ActivityInfoList[i].ActivityID);
                            if (!checkForActivityExecution)
                            {
                                continue;
                            }

                            // Entries at the current subLevel form the worklist for the
                            // sub-workflow handled in this iteration.
                            subActivityInfoList = this.GetActivityInfoList(ActivityInfoList, subLevel.ToString());
                            if (subActivityInfoList.Count > 0)
                            {
                                updatedSubActivityInfoList = new List<ActivityInfo>();
                                updatedSubActivityInfoList = this.ChangeActivityLevel(subActivityInfoList);
                                for (int x = 0; x < updatedSubActivityInfoList.Count; x++)
                                {
                                    output = new ActivityInfo(updatedSubActivityInfoList[x].ActivityID, subLevel.ToString());
                                    // The entry is found by IndexOf with a newly built
                                    // ActivityInfo of the same ActivityID and level, so this
                                    // depends on how ActivityInfo defines Equals. An index of -1
                                    // would make RemoveAt throw.
                                    int index = ActivityInfoList.IndexOf(output);
                                    ActivityInfoList.RemoveAt(index);
                                }
                            }
                            else
                            {
                                // With a null list, the recursive call below takes its own else
                                // branch and does a full calculation of the sub-process.
                                updatedSubActivityInfoList = null;
                            }

                            subFlowActivityIDXPath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityInfoList[i].ActivityID + "']";
                            subActivityNav = ProcessNav.SelectSingleNode(subFlowActivityIDXPath);
                            bool isDurationNotChanged = false;
                            // Reset on every iteration because the flag is later passed to
                            // UpdateActivityForTimeLine.
                            isNewSubWorkflow = false;
                            if (subActivityNav != null)
                            {
                                activityStatusObj = this.GetActivityStatusObject(activityTLStatusList, ActivityInfoList[i].ActivityID);
                                string currActivityStatus = subActivityNav.SelectSingleNode("STATUS").Value;
                                subFlowActivityIDXPath = "SUBFLOWACTIVITY/WORKFLOWPROCESS";
                                subWorkflowNav = subActivityNav.SelectSingleNode(subFlowActivityIDXPath);
                                // A STARTDATELOCKED value of "0" means unlocked; any other value
                                // counts as locked.
                                isSubwkflActivityStartDateLocked = (subActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0") ? false : true;

                                
                                if (subWorkflowNav != null)
                                {
                                    // Means sub workflow added
                                    subWorkflowProcessID = subWorkflowNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                    // Takes the first WORKFLOWPROCESSINFOID found anywhere below
                                    // the sub-workflow node, in document order.
                                    subWorkflowProcessInfoID = subWorkflowNav.SelectSingleNode("descendant::WORKFLOWPROCESSINFOID").Value;

                                    // The start date comes from the entry's own StartDate when it
                                    // has one; otherwise it comes from the latest predecessor date
                                    // in hashForActivityDueDate.
                                    tempActivityDueDate = ProcessStartDate;
                                    if (ActivityInfoList[i].StartDate.Equals(new DateTime(1, 1, 1)))
                                    {
                                        // Also returns which predecessor supplied the date; it is
                                        // null when none was found.
                                        this.GetMaxDueDateFromPredecessors(ProcessNav, hashForActivityDueDate, ActivityInfoList[i].ActivityID, out tempActivityDueDate, out predecessorActivityID);
                                    }
                                    else
                                    {
                                        tempActivityDueDate = ActivityInfoList[i].StartDate;
                                        isDurationNotChanged = true;
                                        predecessorActivityID = null;
                                    }

                                    // predecessorActivityID is cleared when the explicit-start
                                    // branch above is taken.
                                    if (predecessorActivityID != null)
                                    {
                                        compareNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + predecessorActivityID + "']");
                                        // Only a regular predecessor, neither start nor end, adds
                                        // a two-day gap converted to minutes for GetDueDate; a
                                        // start-activity predecessor adds none.
                                        if (compareNav.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE" && compareNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                                        {
                                            long tempPrecActivityTime = this.ConvertDaysToMinutes(Convert.ToInt64(2));
                                            this.GetDueDate(tempActivityDueDate, tempPrecActivityTime.ToString(), out tempActivityDueDate);
                                        }
                                    }
                                    else if (!isDurationNotChanged)
                                    {
                                        // With neither a predecessor nor an explicit start date,
                                        // the sub-workflow activity starts on the process start
                                        // date.
                                        tempActivityDueDate = ProcessStartDate;
                                    }

                                    year = Convert.ToInt32(subActivityNav.SelectSingleNode("STARTDATE/YEAR").Value);
                                    month = Convert.ToInt32(subActivityNav.SelectSingleNode("STARTDATE/MONTH").Value);
                                    day = Convert.ToInt32(subActivityNav.SelectSingleNode("STARTDATE/DAY").Value);
                                    // The activity's currently stored start date, compared with
                                    // the computed one and kept in two of the three branches
                                    // below.
                                    dateinFormat = new DateTime(year, month, day);

                                    // Example: computed start 3 March, stored and locked start 10
                                    // March. The sub-process gets the DateTime(1,1,1) marker, so
                                    // it reads its own STARTDATE, and the activity keeps 10 March.
                                    // A computed 12 March would fall through to the status checks
                                    // instead.
                                    if (isSubwkflActivityStartDateLocked && tempActivityDueDate <= dateinFormat )
                                    {
                                        tempActivityDueDate = new DateTime(1, 1, 1);
                                        // Each recursive call overwrites ReturnXML,
                                        // TotalProcessDuration and UpdatedProcessDueDate. Until
                                        // the final call after the loop, they hold this
                                        // sub-process's total duration and due date.
                                        errorXml = this.CalculateTimeLine_Ex_ForCreateDeliverable(subWorkflowProcessID, tempActivityDueDate, updatedSubActivityInfoList, subWorkflowNav, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                        tempActivityDueDate = dateinFormat;

                                    }
                                    else if (currActivityStatus.ToUpper() == "NEW" || currActivityStatus.ToUpper() == "DRAFT")
                                    {
                                        // A NEW or DRAFT activity has its sub-process rescheduled
                                        // from the computed start date, and isNewSubWorkflow is
                                        // passed on to UpdateActivityForTimeLine.
                                        errorXml = this.CalculateTimeLine_Ex_ForCreateDeliverable(subWorkflowProcessID, tempActivityDueDate, updatedSubActivityInfoList, subWorkflowNav, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                        isNewSubWorkflow = true;
                                    }
                                    else
                                    {
                                        // Any other status keeps the sub-process on its own stored
                                        // start date, and the activity keeps its stored start, as
                                        // in the locked branch.
                                        tempActivityDueDate = new DateTime(1, 1, 1);
                                        errorXml = this.CalculateTimeLine_Ex_ForCreateDeliverable(subWorkflowProcessID, tempActivityDueDate, updatedSubActivityInfoList, subWorkflowNav, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                        tempActivityDueDate = dateinFormat;

                                    }

                                    // If the recursive call failed, this activity is neither
                                    // updated nor marked, no successors are queued, and the loop
                                    // moves on.
                                    if (errorXml == null)
                                    {
                                        subFlowActivityIDXPath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION";
                                        subWorkflowNav = subActivityNav.SelectSingleNode(subFlowActivityIDXPath);
                                        if (subWorkflowNav != null)
                                        {
                                            activityInfoID = subWorkflowNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                                        }
                                        // Finished activities are not rewritten, but the
                                        // hashtables below still take the sub-process totals.
                                        if (currActivityStatus.ToUpper() != "COMPLETED" && currActivityStatus.ToUpper() != "CANCELLED")
                                        {
                                            errorXml = this.UpdateActivityForTimeLine(ActivityInfoList[i].ActivityID, tempActivityDueDate, UpdatedProcessDueDate, activityInfoID, TotalProcessDuration, subWorkflowProcessInfoID, isNewSubWorkflow, currActivityStatus);
                                            if (errorXml != null)
                                            {
                                                return errorXml;
                                            }
                                        }

                                        // Only keys that already exist are updated, so the
                                        // sub-process total duration and due date replace the
                                        // values read from the XML for this activity.
                                        if (hashForUpdatedActivityTime.ContainsKey(ActivityInfoList[i].ActivityID))
                                        {
                                            hashForUpdatedActivityTime[ActivityInfoList[i].ActivityID] = TotalProcessDuration;
                                        }
                                        if (hashForActivityDueDate.ContainsKey(ActivityInfoList[i].ActivityID))
                                        {
                                            hashForActivityDueDate[ActivityInfoList[i].ActivityID] = UpdatedProcessDueDate;
                                        }

                                        // activityStatusObj was taken for this ActivityID before
                                        // the recursive call, so this marks the current entry as
                                        // processed.
                                        activityStatusObj.Status = TimeLineStatus.YES;

                                        //The Activities whose start date has not been modified are added to the ActivityInfoList to check if their predecessors have been updated
                                        subFlowIDXPath = "PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityInfoList[i].ActivityID + "']/TOACTIVITY/ACTIVITY";
                                        // Each successor reached by a transition from this
                                        // activity is considered for recalculation against the new
                                        // due date.
                                        xpathIterator = ProcessNav.Select(subFlowIDXPath);
                                        while (xpathIterator.MoveNext())
                                        {
                                            subActivityNav = xpathIterator.Current;
                                            activityInfoID = subActivityNav.SelectSingleNode("ACTIVITYID").Value;
                                            objActivityInfo = this.GetActivtiyInfoObj(ActivityInfoList, activityInfoID);
                                            if (objActivityInfo != null)
                                            {
                                                timeLineStatus = this.GetTimeLineStatus(activityTLStatusList, objActivityInfo.ActivityID);
                                                // A successor that is already in the list and
                                                // already processed gets a fresh level-1 entry and a
                                                // NO status appended, so it is recalculated later in
                                                // this loop. An unprocessed one is left alone
                                                // because the loop will reach it anyway.
                                                if (timeLineStatus == TimeLineStatus.YES)
                                                {
                                                    objActivityInfo = new ActivityInfo(activityInfoID, levelID);
                                                    ActivityInfoList.Add(objActivityInfo);
                                                    activityStatusObj = new ActivityTLStatus(activityInfoID, TimeLineStatus.NO);
                                                    activityTLStatusList.Add(activityStatusObj);
                                                }
                                            }
                                            else
                                            {
                                                // A successor not yet in the worklist is appended
                                                // with a NO status so this loop visits it.
                                                objActivityInfo = new ActivityInfo(activityInfoID, levelID);
                                                ActivityInfoList.Add(objActivityInfo);
                                                activityStatusObj = new ActivityTLStatus(activityInfoID, TimeLineStatus.NO);
                                                activityTLStatusList.Add(activityStatusObj);
                                            }
                                        }
                                    }
                                }
                                else if (subActivityNav.SelectSingleNode("ENDACTIVITY") != null && subActivityNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                                {
                                    currActivityStatus = subActivityNav.SelectSingleNode("STATUS").Value;
                                    if (currActivityStatus.ToUpper() != "COMPLETED" && currActivityStatus.ToUpper() != "CANCELLED")
                                    {
                                        
                                        activityStatusObj.Status = TimeLineStatus.YES;
                                        subFlowActivityIDXPath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID";
                                        subWorkflowNav = subActivityNav.SelectSingleNode(subFlowActivityIDXPath);
                                        if (subWorkflowNav != null)
                                        {
                                            activityInfoID = subWorkflowNav.Value;
                                        }
                                        this.GetMaxDueDateFromPredecessors(ProcessNav, hashForActivityDueDate, ActivityInfoList[i].ActivityID, out tempActivityDueDate, out predecessorActivityID);
                                       
                                        if (predecessorActivityID != null)
                                        {
                                            compareNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + predecessorActivityID + "']");
                                            // After a finished predecessor, its actual end date is
                                            // used here, matching the value stored in
                                            // hashForActivityDueDate.
                                            if (compareNav.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" || compareNav.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                                            {
                                                tempActivityDueDate = new DateTime(Convert.ToInt32(compareNav.SelectSingleNode("ACTUALENDDATE/YEAR").Value), Convert.ToInt32(compareNav.SelectSingleNode("ACTUALENDDATE/MONTH").Value), Convert.ToInt32(compareNav.SelectSingleNode("ACTUALENDDATE/DAY").Value));
                                            }
                                        }

                                        // The start and due dates are the same value, and there is
                                        // no sub-workflow info ID, so the activity is recorded as
                                        // a zero-length step.
                                        errorXml = this.UpdateActivityForTimeLine(ActivityInfoList[i].ActivityID, tempActivityDueDate, tempActivityDueDate, activityInfoID, "0", null, false, subActivityNav.SelectSingleNode("STATUS").Value);
                                        if (errorXml != null)
                                        {
                                            return errorXml;
                                        }

                                        if (hashForActivityDueDate.ContainsKey(ActivityInfoList[i].ActivityID))
                                        {
                                            hashForActivityDueDate[ActivityInfoList[i].ActivityID] = tempActivityDueDate;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs after the worklist is exhausted and receives the status list and both
                    // hashtables by reference, so the totals computed next use whatever it leaves
                    // in them.
                    this.UpdateDependantActivities(ProcessNav, null, ref activityTLStatusList, ref hashForActivityDueDate, ref hashForUpdatedActivityTime); 

                    // To update at once
                    errorXml = this.UpdateProcessDurationAndDueDate(
                        ProcessID, 
                        workflowProcessInfoID, 
                        hashForUpdatedActivityTime, 
                        hashForActivityDueDate, 
                        out TotalProcessDuration, 
                        out UpdatedProcessDueDate);

                    // On success, the out values from UpdateProcessDurationAndDueDate become the
                    // method's final TotalProcessDuration and UpdatedProcessDueDate, replacing
                    // those left by recursive calls.
                    if (errorXml != null)
                    {
                        return errorXml;
                    }
                }
                else
                {
                    // The full calculation handles a null or empty worklist, including the
                    // recursive calls made with a null sub-list.
                    errorXml = this.NewCalculateTimeLine_ForCreateDeliverable(ProcessID, ProcessStartDate, ProcessNav, out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (errorXml != null)
                    {
                        return errorXml;
                    }
                }

                // Null at this point means every step succeeded.
                return errorXml;
            }
            catch (Exception e)
            {
                // Records ProcessID as context so the logged error identifies which process or
                // sub-process failed during recursion.
                stException = new StringBuilder(10);
                stException.Append("ProcessID = " + ProcessID);
                err = new ALError(ErrorCodes.SystemException, "Exception in CalculateTimeLine_Ex_ForCreateDeliverable().", ErrorObjectType.EntityConstraint, "Entity", ErrorType.MethodEntry, e, stException.ToString());
                errorXml = err.Serialize();
                ExceptionTracing.LogError(this.TenantName, errorXml);
                // The out parameters are reset here because an exception may have left them
                // holding partial values from a recursive call.
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = DateTime.Today;
                return errorXml;
            }
        }
    }
}
