using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Linq;

using Welbeza.Framework ;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// This new function is used to update only StartDate/EndDate and Duration 
        /// of a Process on the basis of list of Activities passed
        /// </summary>
        /// <param name="ProcessID">Name: Process ID, Type: String, Purpose: ProcessID for which Timeline has to be calculated</param>
        /// <param name="ProcessStartDate">Name: Process Start Date, Type: DateTime, Purpose: Start date of the process for which timeline has to be calculated</param>
        /// <param name="ActivityInfoList">Name:Activity Info List, Type: Generoc List of ActivityInfo class, Purpose: Activities for which duration has to be updated as a part of Timeline engine.</param>
        /// <param name="IsFirstTime">Name:IsFirstTime, Type: Bool, Purpose : bool varible to tell if it is first time for the recursive call</param>
        /// <param name="str_FilePath">Name:Activity Info List, Type: String, Purpose: This variable stores the temp file path</param>
        /// <param name="ReturnXML">Name: ReturnXML, Type: string(out), Purpose: This string variable keeps the return xml</param>
        /// <param name="TotalProcessDuration">Name: totalprocessDuration, Type: string(out), Purpose: This variable keeps the updated durations(out value)</param>
        /// <param name="UpdatedProcessDueDate">Name: updateProcessduedate, Type: DateTime(out), Purpose: This variable keeps the updated dates(out value)</param>
        /// <returns>Name: str_errorXML, Type: string, Purpose: XML strign</returns>
        public string CalculateTimeLine_Ex(String ProcessID, DateTime ProcessStartDate,
                                           List<ActivityInfo> ActivityInfoList, bool IsFirstTime, string str_FilePath,
                                           out string ReturnXML,
                                           out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {

            String str_errorXML = null;
            String requestXML;
            XPathDocument XPATHDocumentObj = null;
            XPathNavigator processXPathNav = null;
            XPathNavigator outputNode = null;
            XPathNavigator predecessorNode = null;
            XPathNavigator workFlowProcessInfoXPathNav = null;
            XPathNavigator subFlowWfpId = null;
            XPathNodeIterator outputNodeIterator = null;
            StringReader strReader = null;
            string processXpath = null;
            string predecessorActivityId = null;
            string actInfoId = null;
            string subFlowProcessId = null;
            string workFlowProcessInfoId = null;
            string list = "1";
            string subFlowWfpInfoId = null;
            int listCount = 1;
            int updateDay = 0;
            int updateMonth = 0;
            int updateYear = 0;
            ActivityInfo childObj = null;
            List<ActivityInfo> assignedActivityInfo = null;
            List<ActivityInfo> assignedChildActivityInfo = null;
            Hashtable durationHashTable = null;
            Hashtable dueDateHashTable = null;
            DateTime fromTime, tranTime;
            List<ActivityTLStatus> ActivityTLList = null;
            List<string> requeuedActivityIds = new List<string>();
            ActivityTLStatus ActivityTLObj = null;
            bool isLocked = false;
            bool bIsSubProcessLocked = false;
            bool bLocked = false;

            OMInterface objOMInterface = null;

            ALError alErr = null;
            StringBuilder InputParams = null;
            string str_ProcessXML = null;

            int int_iterator;
            int int_iterator2;
            int remIndex;
            long int_ProcDueMins;


            try
            {
                #region Step 1: Read list from Argument and assign the values to local collections
                // Read list from Argument and assign the values to local collections
                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- " + "Entered in CalculateTimeLine_Ex.");
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = DateTime.Today;
                DateTime newDate = DateTime.Today;
                DateTime ProcessDueDate = DateTime.Today;
                DateTime totalFromTime = DateTime.Today;
                DateTime dt_from = new DateTime(1, 1, 1);

                StringBuilder input = new StringBuilder(300);
                objOMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

                durationHashTable = new Hashtable();
                dueDateHashTable = new Hashtable();
                #endregion

                #region Step 2: Arguement has list but file does not exist - Prepare the hierarchial Process XML based on the List passed. This would happend only for first time.
                // Get the process data from DB on first iteration
                if (IsFirstTime)
                {
                    // The cache file name is built only on the outermost call. Recursive calls
                    // receive this same path, so every sub-process is read from one shared file.
                    str_FilePath = ALCommon.GetTempPath() + ProcessID + "_CalculateTimeLine_Ex.xml";
                    ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- " + "before Get3LevelProcessXML() in CalculateTimeLine_Ex.");
                    // Get the process info from DB into xml file
                    str_errorXML = Get3LevelProcessXML(ProcessID, ActivityInfoList, out str_ProcessXML);
                    ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- " + "after Get3LevelProcessXML() in CalculateTimeLine_Ex.");
                    if (str_errorXML != null)
                    {
                        // This check is always true inside the IsFirstTime block. Deleting the
                        // cache file is left to the outermost call, because recursive calls share
                        // the file.
                        if (IsFirstTime)
                        {
                            // In case of any error occurs, File should be deleted in a call
                            if (File.Exists(str_FilePath))
                            {
                                File.Delete(str_FilePath);
                            }
                        }
                        return str_errorXML;
                    }
                    // Save the file to local
                    if (!string.IsNullOrEmpty(str_ProcessXML))
                    {
                        // If the response is empty, no file is written. GetCurrentProcess then
                        // returns null, and the process is fetched from the database in Step 3.
                        File.WriteAllText(str_FilePath, str_ProcessXML);
                    }
                }
                #endregion Step 2

                #region Step 3: List is passed - Read hierarchical Process XML from file or make call to TCM
                // A non-empty list starts the incremental recalculation over the listed
                // activities. A null or empty list falls through to NewCalculateTimeLine, which
                // recalculates the whole process from its start date.
                if (ActivityInfoList != null && ActivityInfoList.Count > 0)
                {
                    // try to get process from file
                    str_ProcessXML = GetCurrentProcess(str_FilePath, ProcessID);
                    // Check that file is empty then go for GetHierarcialData
                    if (!string.IsNullOrEmpty(str_ProcessXML))
                    {
                        // to find out any activity added to the process 
                        strReader = new StringReader(str_ProcessXML);
                        XPATHDocumentObj = new XPathDocument(strReader);
                        processXPathNav = XPATHDocumentObj.CreateNavigator();
                        processXPathNav = processXPathNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                        // A process element with fewer than three children is treated as
                        // incomplete. The cached copy is dropped, and the process is fetched from
                        // the database below.
                        if (processXPathNav.SelectChildren(XPathNodeType.All).Count < 3)
                        {
                            str_ProcessXML = null;
                        }
                    }
                    // if process is null then get from DB (get data if str_ProcessXML is null or processXPathNav.SelectChildren(XPathNodeType.All).Count < 3)
                    if (string.IsNullOrEmpty(str_ProcessXML))
                    {
                        // Prepare the XML for hierarchial Process based on the argument list                
                        ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- " + "before GetHierarchialData() in CalculateTimeLine_Ex.");
                        // Pass the XML and get the data
                        requestXML = PrepareXMLForGetProcess(ProcessID);
                        // The fallback query uses PrepareXMLForGetProcess, not the timeline
                        // request used in Get3LevelProcessXML. Its result is not written back to
                        // the cache file.
                        str_errorXML = objOMInterface.GetHierarchialData(requestXML, ref str_ProcessXML);
                        ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- " + "after GetHierarchialData() in CalculateTimeLine_Ex.");
                        if (str_errorXML != null)
                        {
                            if (IsFirstTime)
                            {
                                // In case of any error occurs, File should be deleted in a call
                                if (File.Exists(str_FilePath))
                                {
                                    File.Delete(str_FilePath);
                                }
                            }
                            return str_errorXML;
                        }
                        // Load that XML into XDocument
                        strReader = new StringReader(str_ProcessXML);
                        XPATHDocumentObj = new XPathDocument(strReader);
                        processXPathNav = XPATHDocumentObj.CreateNavigator();
                        processXPathNav = processXPathNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    }
                    #endregion Step 3: Call TCM to get hierarcical process XML

                    // Create a new timeline status list for the activities passed
                    ActivityTLList = new List<ActivityTLStatus>();
                    // Each listed activity gets a timeline status entry. Later steps mark entries
                    // YES once their activity has been recalculated.
                    ActivityTLList = SyncActivityTimeLineStatusList(ActivityInfoList, list);

                    #region Step 4: Set the Start Date and Due Date if not passed.
                    // Set start and due date if the date passed is different
                    if (processXPathNav != null)
                    {
                        // DateTime(1, 1, 1) is the marker for "no start date given". In that case
                        // the stored process start date is used. Recursive calls pass this marker
                        // when a child should keep its own start date.
                        if (ProcessStartDate.Equals(new DateTime(1, 1, 1)) && processXPathNav.SelectSingleNode("STARTDATE") != null
                            && processXPathNav.SelectSingleNode("STARTDATE").HasChildren)
                        {
                            updateDay = Convert.ToInt32(processXPathNav.SelectSingleNode("STARTDATE/DAY").Value);
                            updateMonth = Convert.ToInt32(processXPathNav.SelectSingleNode("STARTDATE/MONTH").Value);
                            updateYear = Convert.ToInt32(processXPathNav.SelectSingleNode("STARTDATE/YEAR").Value);

                            ProcessStartDate = new DateTime(updateYear, updateMonth, updateDay);
                        }

                        // The stored process due date is always read when present, whatever date
                        // was passed in.
                        if (processXPathNav.SelectSingleNode("DUEDATE") != null && processXPathNav.SelectSingleNode("DUEDATE").HasChildren)
                        {
                            updateDay = Convert.ToInt32(processXPathNav.SelectSingleNode("DUEDATE/DAY").Value);
                            updateMonth = Convert.ToInt32(processXPathNav.SelectSingleNode("DUEDATE/MONTH").Value);
                            updateYear = Convert.ToInt32(processXPathNav.SelectSingleNode("DUEDATE/YEAR").Value);

                            ProcessDueDate = new DateTime(updateYear, updateMonth, updateDay);
                        }
                    }
                    #endregion
                    
                    #region Step 5: Update Process with only Start and End activity
                    // Exactly two activities means only the start and end activities exist.
                    // Nothing needs to be chained, so the totals are set directly and the method
                    // returns.
                    if (processXPathNav.Select("PROCESS_ACTIVITY/ACTIVITY").Count == 2)
                    {
                        str_errorXML = UpdateProcessWithOnlyStartAndEndActivity(processXPathNav, ProcessStartDate,
                                       out TotalProcessDuration, out UpdatedProcessDueDate);
                        if (IsFirstTime)
                        {
                            // In case of any error occurs, File should be deleted in a call
                            if (File.Exists(str_FilePath))
                            {
                                File.Delete(str_FilePath);
                            }
                        }
                        return str_errorXML;
                    }
                    #endregion
                    
                    #region Step 6: Iterate all activities and prepare Duration & Dates hashtables
                    // Iterate each activity for preparing hash tables for the duration and dates
                    outputNodeIterator = processXPathNav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'False' and ENDACTIVITY/text() = 'False']");
                    while (outputNodeIterator.MoveNext())
                    {
                        outputNode = outputNodeIterator.Current;
                        // Hashtable.Add throws on a duplicate ACTIVITYID. The exception ends up in
                        // the catch block and is returned as error XML.
                        durationHashTable.Add(outputNode.SelectSingleNode("ACTIVITYID").Value,
                            outputNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value);
                    }
                    // The due-date table skips only the end activity. The start activity's date
                    // can therefore act as a predecessor date in GetMaxDueDateFromPredecessors.
                    outputNodeIterator = processXPathNav.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='False']");
                    while (outputNodeIterator.MoveNext())
                    {
                        outputNode = outputNodeIterator.Current;
                        // Finished activities contribute their actual end date, and open
                        // activities their planned due date. Successors of a finished activity are
                        // therefore chained from when it really ended.
                        if (outputNode.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" ||
                           outputNode.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                        {
                            updateDay = Convert.ToInt32(outputNode.SelectSingleNode("ACTUALENDDATE/DAY").Value);
                            updateMonth = Convert.ToInt32(outputNode.SelectSingleNode("ACTUALENDDATE/MONTH").Value);
                            updateYear = Convert.ToInt32(outputNode.SelectSingleNode("ACTUALENDDATE/YEAR").Value);
                            dt_from = new DateTime(updateYear, updateMonth, updateDay);
                        }
                        else
                        {
                            updateDay = Convert.ToInt32(outputNode.SelectSingleNode("DUEDATE/DAY").Value);
                            updateMonth = Convert.ToInt32(outputNode.SelectSingleNode("DUEDATE/MONTH").Value);
                            updateYear = Convert.ToInt32(outputNode.SelectSingleNode("DUEDATE/YEAR").Value);
                            dt_from = new DateTime(updateYear, updateMonth, updateDay);
                        }
                        dueDateHashTable.Add(outputNode.SelectSingleNode("ACTIVITYID").Value, dt_from);
                    }
                    #endregion

                    #region Step 7: Get workflow process info id and islocked data
                    workFlowProcessInfoXPathNav = processXPathNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                    if (workFlowProcessInfoXPathNav != null)
                    {
                        workFlowProcessInfoId = workFlowProcessInfoXPathNav.SelectSingleNode("WORKFLOWPROCESSINFOID").Value;
                        // Any STARTDATELOCKED value other than "0" counts as locked.
                        isLocked= (workFlowProcessInfoXPathNav.SelectSingleNode("STARTDATELOCKED").Value == "0" ? false : true);
                    }
                    #endregion

                    #region Step 8: Iterate through all the activities recursively
                    // Count is read on every pass, and successors are appended to ActivityInfoList
                    // inside the loop. Those successors are therefore processed in this same loop,
                    // so one change ripples forward through the chain.
                    for (int_iterator = 0; int_iterator < ActivityInfoList.Count; int_iterator++)
                    {
                        // start Activity Iteration with assigned level = "1"
                        if (ActivityInfoList[int_iterator].LevelID == list)
                        {
                            // listCount is raised for every level "1" entry, whether or not it is
                            // processed. The children of the first entry must therefore carry
                            // level "2", the second's level "3", and so on.
                            listCount++;
                            // Entries whose timeline status says they are already done are skipped
                            // here.
                            bool blncheck = CheckActivityTimeLineStatus(processXPathNav, ActivityTLList, ActivityInfoList[int_iterator].ActivityID);
                            if (blncheck)
                            {
                                assignedActivityInfo = GetActivityInfoList(ActivityInfoList, listCount.ToString());
                                if (assignedActivityInfo.Count > 0)
                                {
                                    //We have child and needto change the list Id
                                    assignedChildActivityInfo = new List<ActivityInfo>();
                                    // The children are relabelled with ChangeActivityLevel before
                                    // the recursive call, since the child call only drives its own
                                    // level "1" entries.
                                    assignedChildActivityInfo = ChangeActivityLevel(assignedActivityInfo);
                                    for (int_iterator2 = 0; int_iterator2 < assignedChildActivityInfo.Count; int_iterator2++)
                                    {
                                        childObj = new ActivityInfo(assignedChildActivityInfo[int_iterator2].ActivityID, listCount.ToString());
                                        // IndexOf returns -1 when no match is found. RemoveAt(-1)
                                        // then throws ArgumentOutOfRangeException, which is
                                        // reported through the catch block. Removing the children
                                        // keeps the parent loop from meeting them as its own
                                        // entries.
                                        remIndex = ActivityInfoList.IndexOf(childObj);
                                        ActivityInfoList.RemoveAt(remIndex);
                                    }
                                }
                                else
                                {
                                    assignedChildActivityInfo = null;
                                }
                                // Assign local process xml for each ActivityID and keep in a temporary variable
                                processXpath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityInfoList[int_iterator].ActivityID + "']";
                                outputNode = processXPathNav.SelectSingleNode(processXpath);
                                // Check if the Activity is SubFlow Activity
                                bIsSubProcessLocked = false;
                                if (outputNode != null)
                                {
                                    ActivityTLObj = GetActivityStatusObject(ActivityTLList, ActivityInfoList[int_iterator].ActivityID);
                                    
                                    string activityStatus = outputNode.SelectSingleNode("STATUS").Value;
                                    processXpath = "SUBFLOWACTIVITY/WORKFLOWPROCESS";
                                    subFlowWfpId = outputNode.SelectSingleNode(processXpath);
                                    // This is the sub-flow activity's own lock flag, separate from
                                    // the process lock flag read in Step 7.
                                    bLocked = (outputNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0" ? false : true);
                                    if (subFlowWfpId != null)
                                    {
                                        //Assigning the process id to call.
                                        subFlowProcessId = subFlowWfpId.SelectSingleNode("WORKFLOWPROCESSID").Value;
                                        // Updation code should go here before making recursive call
                                        subFlowWfpInfoId = subFlowWfpId.SelectSingleNode("descendant::WORKFLOWPROCESSINFOID").Value;
                                        // This value is a fallback. Every branch below replaces
                                        // it, either with the given start date or with the date
                                        // taken from predecessors.
                                        fromTime = ProcessStartDate;
                                        bool processList = false;
                                        predecessorActivityId = null;
                                        // An activity start date of DateTime(1, 1, 1) means "not
                                        // given". The start is then taken from the latest due date
                                        // among the activity's predecessors.
                                        if (ActivityInfoList[int_iterator].StartDate.Equals(new DateTime(1, 1, 1)))
                                        {
                                            GetMaxDueDateFromPredecessors(processXPathNav, dueDateHashTable, ActivityInfoList[int_iterator].ActivityID,
                                                                          out fromTime, out predecessorActivityId);
                                        }
                                        else
                                        {

                                            fromTime = ActivityInfoList[int_iterator].StartDate;
                                            // processList records that the caller gave an explicit
                                            // start, so that start is kept even when no
                                            // predecessor is found.
                                            processList = true;
                                        }
                                        if (predecessorActivityId != null)
                                        {
                                            processXpath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + predecessorActivityId + "']";
                                            predecessorNode = processXPathNav.SelectSingleNode(processXpath);
                                            // The two-day gap is added only after a real
                                            // predecessor. A start or end activity as predecessor
                                            // adds no gap.
                                            if (predecessorNode.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE" &&
                                                predecessorNode.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                                            {
                                                // Add 2 days
                                                int_ProcDueMins = ConvertDaysToMinutes(2);
                                                totalFromTime = fromTime;
                                                GetDueDate(totalFromTime, int_ProcDueMins.ToString(), out fromTime);
                                            }
                                        }
                                        else
                                        {
                                            //To handle the preceded activities of a child process activity which is being modified.
                                            //Now all the preceded activities will get the process start date.
                                            if (!processList)
                                            {
                                                // With no predecessor and no explicit start, the
                                                // activity begins on the process start date.
                                                fromTime = ProcessStartDate;
                                            }
                                        }
                                        // Retrieve start date from outputNode variable and convert it to datetime
                                        updateYear = Convert.ToInt32(outputNode.SelectSingleNode("STARTDATE/YEAR").Value);
                                        updateMonth = Convert.ToInt32(outputNode.SelectSingleNode("STARTDATE/MONTH").Value);
                                        updateDay = Convert.ToInt32(outputNode.SelectSingleNode("STARTDATE/DAY").Value);
                                        // This is the start date currently stored for the sub-flow
                                        // activity, and it is compared against the newly derived
                                        // start.
                                        totalFromTime = new DateTime(updateYear, updateMonth, updateDay);
                                        // If activity is LOCKED && fromDate is not less than current Activity StartDate or 
                                        // Current activity status is NEW or DRAFT then make recursive call with zero initial date
                                        if (bLocked && (fromTime <= totalFromTime))
                                        {
                                            fromTime = new DateTime(1, 1, 1);
                                            str_errorXML = CalculateTimeLine_Ex(subFlowProcessId, fromTime,assignedChildActivityInfo, false,
                                                          str_FilePath, out ReturnXML, out TotalProcessDuration,out UpdatedProcessDueDate);
                                            fromTime = totalFromTime;
                                        }
                                        else if (activityStatus.ToUpper() == "NEW" || activityStatus.ToUpper() == "DRAFT")
                                        {
                                            str_errorXML = CalculateTimeLine_Ex(subFlowProcessId, fromTime, assignedChildActivityInfo, false,
                                                          str_FilePath, out ReturnXML, out TotalProcessDuration,out UpdatedProcessDueDate);
                                            bIsSubProcessLocked = true;
                                        }
                                        else
                                        {
                                            // For any other status, such as in progress, the child
                                            // keeps its own start date and the activity keeps its
                                            // stored start.
                                            fromTime = new DateTime(1, 1, 1);
                                            str_errorXML = CalculateTimeLine_Ex(subFlowProcessId, fromTime, assignedChildActivityInfo, false,
                                                          str_FilePath, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
                                            fromTime = totalFromTime;
                                        }

                                        if (str_errorXML != null)
                                        {
                                            if (IsFirstTime)
                                            {
                                                // In case of any error occurs, File should be deleted in a call
                                                if (File.Exists(str_FilePath))
                                                {
                                                    File.Delete(str_FilePath);
                                                }
                                            }
                                            return str_errorXML;
                                        }

                                        // The recursive call sets TotalProcessDuration and
                                        // UpdatedProcessDueDate to the child's totals. These
                                        // totals become the duration and due date of this sub-flow
                                        // activity.
                                        if (str_errorXML == null)
                                        {
                                            // Get the activity information id
                                            processXpath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION";
                                            subFlowWfpId = outputNode.SelectSingleNode(processXpath);
                                            if (subFlowWfpId != null)
                                            {
                                                actInfoId = subFlowWfpId.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                                            }
                                            // Completed or cancelled activities are not rewritten,
                                            // but their successors are still queued below.
                                            if (activityStatus.ToUpper() != "COMPLETED" && activityStatus.ToUpper() != "CANCELLED")
                                            {
                                                str_errorXML = UpdateActivityForTimeLine(ActivityInfoList[int_iterator].ActivityID, fromTime, UpdatedProcessDueDate,
                                                                                         actInfoId, TotalProcessDuration, subFlowWfpInfoId,
                                                                                         bIsSubProcessLocked, activityStatus);
                                                if (str_errorXML != null)
                                                {
                                                    if (IsFirstTime)
                                                    {
                                                        // In case of any error occurs, File should be deleted in a call
                                                        if (File.Exists(str_FilePath))
                                                        {
                                                            File.Delete(str_FilePath);
                                                        }
                                                    }
                                                    return str_errorXML;
                                                }
                                            }
                                            // Change initial Dates to new dates on updation of due date
                                            if (durationHashTable.ContainsKey(ActivityInfoList[int_iterator].ActivityID))
                                            {
                                                // Storing the child totals here means the process
                                                // totals and later successors see the recalculated
                                                // values instead of the values read in Step 6.
                                                durationHashTable[ActivityInfoList[int_iterator].ActivityID] = TotalProcessDuration;
                                            }
                                            if (dueDateHashTable.ContainsKey(ActivityInfoList[int_iterator].ActivityID))
                                            {
                                                tranTime = (DateTime)dueDateHashTable[ActivityInfoList[int_iterator].ActivityID];
                                                // Successors chained later in this loop take their
                                                // start from this updated due date.
                                                dueDateHashTable[ActivityInfoList[int_iterator].ActivityID] = UpdatedProcessDueDate;
                                            }

                                            // Mark the activity which is just updated in the timeline status list
                                            ActivityTLObj.Status = TimeLineStatus.YES;

                                            //Add successor activities to ActivityInfoList
                                            processXpath = "PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityInfoList[int_iterator].ActivityID + "']/TOACTIVITY/ACTIVITY";
                                            outputNodeIterator = processXPathNav.Select(processXpath);
                                            while (outputNodeIterator.MoveNext())
                                            {
                                                outputNode = outputNodeIterator.Current;
                                                predecessorActivityId = outputNode.SelectSingleNode("ACTIVITYID").Value;

                                                //Check if the successor activities are in list if Not then need to add.
                                                childObj = GetActivtiyInfoObj(ActivityInfoList, predecessorActivityId);
                                                if (childObj != null)
                                                {
                                                   TimeLineStatus tlStatus= GetTimeLineStatus(ActivityTLList, childObj.ActivityID);
                                                   // A successor that was already recalculated is
                                                   // appended again, at most once per call, with a
                                                   // fresh NO status so it picks up the new date. A
                                                   // successor still pending is not added twice.
                                                   if (tlStatus == TimeLineStatus.YES && !requeuedActivityIds.Contains(predecessorActivityId))
                                                   {
                                                       requeuedActivityIds.Add(predecessorActivityId);
                                                       childObj = new ActivityInfo(predecessorActivityId, list);
                                                       ActivityInfoList.Add(childObj);
                                                       ActivityTLObj = new ActivityTLStatus(predecessorActivityId, TimeLineStatus.NO);
                                                       ActivityTLList.Add(ActivityTLObj);
                                                   }

                                                }
                                                else
                                                {
                                                    // A successor not yet in the list is appended so the
                                                    // change reaches it.
                                                    childObj = new ActivityInfo(predecessorActivityId, list);
                                                    ActivityInfoList.Add(childObj);
                                                    ActivityTLObj = new ActivityTLStatus(predecessorActivityId, TimeLineStatus.NO);
                                                    ActivityTLList.Add(ActivityTLObj);
                                                }
                                            }
                                        }
                                    }
                                    else if (outputNode.SelectSingleNode("ENDACTIVITY") != null && outputNode.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                                    {
                                        // Page scenario : When end activity is deleted and a new node is added, the new nodes need to get the due date from their predecessors.
                                        activityStatus = outputNode.SelectSingleNode("STATUS").Value;
                                        if (activityStatus.ToUpper() != "COMPLETED" && activityStatus.ToUpper() != "CANCELLED")
                                        {
                                            ActivityTLObj.Status = TimeLineStatus.YES;
                                            processXpath = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID";
                                            subFlowWfpId = outputNode.SelectSingleNode(processXpath);
                                            if (subFlowWfpId != null)
                                            {
                                                actInfoId = subFlowWfpId.Value;
                                            }
                                            GetMaxDueDateFromPredecessors(processXPathNav, dueDateHashTable, ActivityInfoList[int_iterator].ActivityID,
                                                                          out fromTime, out predecessorActivityId);
                                            if (predecessorActivityId != null)
                                            {
                                                processXpath = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + predecessorActivityId + "']";
                                                predecessorNode = processXPathNav.SelectSingleNode(processXpath);
                                                // For a finished predecessor, its actual end date is
                                                // used here, as in Step 6.
                                                if (predecessorNode.SelectSingleNode("STATUS").Value.ToUpper() == "COMPLETED" ||
                                                    predecessorNode.SelectSingleNode("STATUS").Value.ToUpper() == "CANCELLED")
                                                {
                                                    updateYear = Convert.ToInt32(predecessorNode.SelectSingleNode("ACTUALENDDATE/YEAR").Value);
                                                    updateMonth = Convert.ToInt32(predecessorNode.SelectSingleNode("ACTUALENDDATE/MONTH").Value);
                                                    updateDay = Convert.ToInt32(predecessorNode.SelectSingleNode("ACTUALENDDATE/DAY").Value);
                                                    fromTime = new DateTime(updateYear, updateMonth, updateDay);
                                                }
                                            }
                                            // The same date is passed as both start and due date,
                                            // which gives the end activity zero length.
                                            str_errorXML = UpdateActivityForTimeLine(ActivityInfoList[int_iterator].ActivityID, fromTime, fromTime, actInfoId, "0",
                                                                          null, false, outputNode.SelectSingleNode("STATUS").Value);
                                            if (str_errorXML != null)
                                            {
                                                if (IsFirstTime)
                                                {
                                                    // In case of any error occurs, File should be deleted in a call
                                                    if (File.Exists(str_FilePath))
                                                    {
                                                        File.Delete(str_FilePath);
                                                    }
                                                }
                                                return str_errorXML;
                                            }
                                            // Change initial Dates to new dates on updation of due date
                                            if (dueDateHashTable.ContainsKey(ActivityInfoList[int_iterator].ActivityID))
                                            {
                                                // This key is normally missing, because end
                                                // activities are left out of the due-date table in
                                                // Step 6.
                                                dueDateHashTable[ActivityInfoList[int_iterator].ActivityID] = fromTime;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // This passes on the dates in the hash tables to activities not reached by the
                    // loop. The tables are passed by reference, and the process totals below are
                    // taken from them.
                    UpdateDependantActivities(processXPathNav, str_FilePath, ref ActivityTLList, ref dueDateHashTable, ref durationHashTable);
                    str_errorXML = null;
                    #region Update_Prcoess
                    // The process duration and due date are derived from the final contents of
                    // both tables. The out values set here replace any values left by recursive
                    // calls.
                    str_errorXML = UpdateProcessDurationAndDueDate(ProcessID, workFlowProcessInfoId,
                                                                   durationHashTable, dueDateHashTable, out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (str_errorXML != null)
                    {
                        if (IsFirstTime)
                        {
                            // In case of any error occurs, File should be deleted in a call
                            if (File.Exists(str_FilePath))
                            {
                                File.Delete(str_FilePath);
                            }
                        }
                        return str_errorXML;
                    }
                    #endregion
                }
                #region Normal Call
                // List is empty then assign the Start Date and Due Date and Duration of a process
                else // To set the time from the actual start date
                {
                    // With no list, the whole process is recalculated from the given start date,
                    // still using the shared file path.
                    str_errorXML = NewCalculateTimeLine(ProcessID, ProcessStartDate, str_FilePath, 
                                                        out TotalProcessDuration, out UpdatedProcessDueDate);
                    if (str_errorXML != null)
                    {
                        if (IsFirstTime)
                        {
                            // In case of any error occurs, File should be deleted in a call
                            if (File.Exists(str_FilePath))
                            {
                                File.Delete(str_FilePath);
                            }
                        }
                        return str_errorXML;
                    }
                }
                #endregion Normal Call

                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (CalculateTimeLine_Ex):- " + "Leaving in CalculateTimeLine_Ex.");
                // Only the outermost call deletes the cache file. Recursive calls return while
                // their caller still needs the file.
                if (IsFirstTime)
                {
                    // Temporary file is deleted at the end of the first call
                    if (File.Exists(str_FilePath))
                    {
                        File.Delete(str_FilePath);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is turned into error XML, and all out values are reset, so callers
                // always receive defined results.
                InputParams = new StringBuilder(10);
                InputParams.Append("ProcessID = " + ProcessID);
                alErr = new ALError(ErrorCodes.BL_APPLICATION_ERROR, "Exception in CalculateTimeLine_Ex().", ErrorObjectType.ApplicationService,
                    "Entity", ErrorType.Other, e, InputParams.ToString());
                str_errorXML = alErr.Serialize();
                ExceptionTracing.LogError(base.TenantName, str_errorXML);
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = DateTime.Today;
                // The outermost call removes the cache file even after a failure, so a later run
                // does not read stale data.
                if (IsFirstTime)
                {
                    // In case of any error occurs, File should be deleted in a call
                    if (File.Exists(str_FilePath))
                    {
                        File.Delete(str_FilePath);
                    }
                }
            }
            return str_errorXML;
        }

        /// <summary>
        /// Get Process details based on the Process ID value passed and return them as XML
        /// In order to get the XML in required format only 3 levels are considered
        /// 1 -> Process Level -> WORKFLOWPROCESS -> WORKFLOWPROCESSID
        /// 2 -> Activity Level (Belongs to 1st Level) -> WORKFLOWPROCESS -> PROCESS_ACTIVITY -> ACTIVITY -> ACTIVITYID
        /// 3 -> Child Process level (Belongs to 2nd Level) -> WORKFLOWPROCESS -> PROCESS_ACTIVITY -> ACTIVITY 
        ///                                                          -> SUBFLOWACTIVITY -> WORKFLOWPROCESS -> WORKFLOWPROCESSID
        ///  In case of are 3rd level activity is there, normal process xml read from DB need to be modified as per above requirement
        /// </summary>
        /// <param name="str_ProcessID"> String variable to keep the Process ID</param>
        /// <param name="str_ProcessXML">  String, To send the Process Data</param>
        /// <returns>Error XML is returned in case of any error</returns>
        private string Get3LevelProcessXML(string str_ProcessID, List<ActivityInfo> ActivityInfoList, out string str_ProcessXML)
        {
            String str_errorXML = null;
            OMInterface objOMInterface = null;
            string requestXML = null;
            string responseXML = null;
            string responseXML2 = null;
            XElement ProcessXMLObj = null;
            XElement ProcessXMLObj2 = null;
            XElement childProcessXMLObj;
            XElement childProcessXMLObj2 = null;
            string str_ProcessIDCond = null;
            string str_ProcessID2 = null;

            objOMInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            str_ProcessXML = null;
            // Prepare the XML for retrieval of Process details from OM
            requestXML = PrepareXMLForTimeLineGetProcess(str_ProcessID);
            // The first query returns the top process with its activities. The sub-processes are
            // filled in from a second query.
            str_errorXML = objOMInterface.GetHierarchialData(requestXML, ref responseXML);
            if (string.IsNullOrEmpty(str_errorXML))
            {
                if (!string.IsNullOrEmpty(responseXML))
                {
                    // Read the Response XML into XElement object
                    ProcessXMLObj = XElement.Load(XmlReader.Create(new StringReader(responseXML)));
                    if (ActivityInfoList != null && ActivityInfoList.Count > 0)
                    {
                        for (int i = 0; i < ActivityInfoList.Count; i++)
                        {
                            // With a list, only the sub-processes of level "1" entries are
                            // expanded. With no list, every sub-process is expanded.
                            if (ActivityInfoList[i].LevelID == "1")
                            { // if list is passed then we need to get only this activity (all other activities are ignored.)
                                childProcessXMLObj = ProcessXMLObj.Element("WORKFLOWPROCESS").Element("PROCESS_ACTIVITY").XPathSelectElement
                                                    ("ACTIVITY[ACTIVITYID=" + ActivityInfoList[i].ActivityID + "]");
                                if (childProcessXMLObj != null)
                                {
                                    XElement childSubProc = childProcessXMLObj.Element("SUBFLOWACTIVITY");
                                    if (childSubProc != null)
                                    {
                                        childProcessXMLObj2 = childSubProc.Element("WORKFLOWPROCESS").Element("WORKFLOWPROCESSID");
                                    }
                                }

                                if (childProcessXMLObj2 != null)
                                {
                                    // IDs are gathered with a trailing comma. For example, IDs 12
                                    // and 15 give "12,15,".
                                    str_ProcessIDCond = str_ProcessIDCond + childProcessXMLObj2.Value + ",";
                                }
                            }

                        }
                    }
                    else 
                    {
                        foreach (XElement child in ProcessXMLObj.XPathSelectElements("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID"))
                        {
                            str_ProcessIDCond = str_ProcessIDCond + child.Value + ",";
                        }
                       
                    }
                    if (!string.IsNullOrEmpty(str_ProcessIDCond))
                    {
                        // This example becomes "(12,15)" for the second query. If no sub-process
                        // was found, the second query is skipped.
                        str_ProcessIDCond = "(" + str_ProcessIDCond.Remove(str_ProcessIDCond.Length - 1) + ")";
                        requestXML = PrepareXMLForTimeLineGetProcess2Level(str_ProcessIDCond);
                        str_errorXML = objOMInterface.GetHierarchialData(requestXML, ref responseXML2);
                        if (string.IsNullOrEmpty(str_errorXML))
                        {
                            if (!string.IsNullOrEmpty(responseXML2))
                            {
                                ProcessXMLObj2 = XElement.Load(XmlReader.Create(new StringReader(responseXML2)));
                                // Each returned process replaces the shallow WORKFLOWPROCESS under
                                // its matching SUBFLOWACTIVITY.
                                foreach (XElement ele in ProcessXMLObj2.XPathSelectElements("WORKFLOWPROCESS"))
                                {
                                    str_ProcessID2 = ele.Element("WORKFLOWPROCESSID").Value;
                                    childProcessXMLObj = ProcessXMLObj.Element
                                        ("WORKFLOWPROCESS").Element("PROCESS_ACTIVITY").XPathSelectElement
                                        ("ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS[WORKFLOWPROCESSID=" + str_ProcessID2 + "]");
                                    if (childProcessXMLObj != null)
                                    {
                                        // This moves up to SUBFLOWACTIVITY, whose children are
                                        // cleared and replaced by the full child process.
                                        childProcessXMLObj = childProcessXMLObj.Parent;
                                        childProcessXMLObj.RemoveNodes();
                                        childProcessXMLObj.Add(ele);
                                    }
                                }
                            }
                        }
                    }
                    // On an error from the second query, this line is not reached and
                    // str_ProcessXML stays null.
                    str_ProcessXML = ProcessXMLObj.ToString();
                }
            }
            return str_errorXML;
        }// Ending Get3LevelProcessXML()

        #region Calculate Timeline - Get Current Process in file
        /// <summary>
        /// This method gets a Process XML from File. If the XML does not contain the Process, returns null
        /// </summary>
        /// <param name="str_FilePath">Name: str_FilePath, Type: String , Purpose: File Path from which process has to be read </param>
        /// <param name="str_ProcessID">Name: str_ProcessID, Type: String , Purpose: Process ID to be read from File </param>
        /// <returns>Name: Current Process Data XML, Type: String, Purpose: Returns Process Details reads from Process</returns>
        private string GetCurrentProcess(string str_FilePath, string str_ProcessID)
        {
            XDocument ProcessXMLObj = null;
            XElement ele1 = null;
            string str_FileContent = null;

            // A missing file or empty path gives null, which makes the caller fetch the process
            // from the database.
            if (!string.IsNullOrEmpty(str_FilePath) && File.Exists(str_FilePath))
            {
                // Load file into a XDocument
                ProcessXMLObj = XDocument.Load(str_FilePath);
                
                // Retrieve XML belongs to Process
                ele1 = ProcessXMLObj.XPathSelectElement("descendant::WORKFLOWPROCESS[WORKFLOWPROCESSID= '" + str_ProcessID + "']");
                if (ele1 != null) // then return just the process data
                {
                    // Wrapping the element in a collection root matches the
                    // WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS path that the caller selects.
                    str_FileContent = "<WORKFLOWPROCESSCOLLECTION>" + ele1.ToString() + "</WORKFLOWPROCESSCOLLECTION>";
                    return str_FileContent;
                }
            }
            return null;
        }
        #endregion

    }// Ending Class Library
}
