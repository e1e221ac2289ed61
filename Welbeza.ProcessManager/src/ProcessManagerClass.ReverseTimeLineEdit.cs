/*
 * Schedules a workflow backwards from a due date and returns the new dates as a WORKFLOWPROCESS
 * XML fragment in which every written element is marked MODIFIED. The end activity gets the
 * process due date. The code then walks transitions breadth-first against their direction. Each
 * activity's due date is the earliest start date among its successors, and its start date comes
 * from counting back working days for its duration. Subflows are scheduled by recursion, and an
 * activity whose successors are not all dated yet is deferred to a second pass. Working-day and
 * working-hour settings are read per tenant and cached. The remaining helpers find an earlier
 * review file, start a following process, build error XML and add reply text annotations to PDF
 * pages with iTextSharp.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Function to calculate the reverse time line. Calculates the Start date for each activity from its Due date.
        /// </summary>
        /// <param name="InputXML">Input XML</param>
        /// <param name="ProcessDueDate">Input Process Due date</param>
        /// <param name="UpdatedDateXML">Output XML string, contains the changed dates</param>
        /// <param name="d_ProcessDuration">Duration of the process as calculated by summing duration of each activity in the process.</param>
        /// <param name="ProcessStartDate">Start date of the process</param>
        /// <returns>Null if success, else error information.</returns>
        private string CalculateReverseTimeLine_Edit(string InputXML, DateTime ProcessDueDate, out string UpdatedDateXML, out double d_ProcessDuration, out DateTime ProcessStartDate)
        {
            // Builds the reply XML in document order: process id and due date, then one ACTIVITY
            // per scheduled activity, then the deferred ones, then the process start date and
            // duration.
            StringBuilder OutputXMLBuilder = null;
            string str_Duration = null;
            XPathDocument WorkflowDocument = null;
            XPathNavigator WorkflowProcessNav = null;
            XPathNavigator ProcessAct = null;
            XPathNavigator ProcessTr = null;
            XPathNavigator xpNav_Activity = null;
            XPathNavigator xpNav_Subflow = null;
            XPathNavigator xpNav_MinAct = null;
            XPathNodeIterator itr = null;
            string str_WFID = null;
            string str_CurActivityID = null;
            string str_MinActivityID = null;
            string str_ActUID = null;
            string str_SubflowUpdatedDateXML = null;
            string str_ActDurationXML = null;
            string ret = null;
            // Holds activity IDs, as strings, that still wait to be scheduled; they are filled
            // from transitions read backwards from the end activity.
            Queue ActQueue = null;
            double d_SubflowDuration = 0;
            //For storing the Start date of each activity.
            Hashtable htVisitedVertices = null;
            // To check if task is end task or start task.
            bool bEndVisited = false;
            // Despite the names, bEndVisited takes the current activity's STARTACTIVITY value and
            // bStartVisited takes its ENDACTIVITY value.
            bool bStartVisited = false;
            bool bIfEnd = false; // Temp variable
            // Holds the current activity's due date, which is the earliest start date among its
            // successors, possibly moved back by the gap applied below.
            DateTime dtDummy;
            DateTime actStartDate;
            // Collects activities whose successors were not all scheduled when they were dequeued;
            // unused slots stay null.
            string[] sArr_DependantActivities = null;
            int iDependantActCount = 0;
            OutputXMLBuilder = new StringBuilder(500);
            d_ProcessDuration = 0;
            // DTDs are ignored and no resolver is set, so parsing the input loads no external
            // resources.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            WorkflowDocument = new XPathDocument(XmlReader.Create(new StringReader(InputXML), readerSettings));
            ProcessTr = WorkflowDocument.CreateNavigator();
            // The input must have a WORKFLOWPROCESS root with WORKFLOWPROCESSID and a
            // process-information id; a missing node makes the chained .Value call throw.
            WorkflowProcessNav = ProcessTr.SelectSingleNode("WORKFLOWPROCESS");
            str_WFID = WorkflowProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
            ActQueue = new Queue();
            htVisitedVertices = new Hashtable();
            //For storing the latest start date of the process.  Stores the each activity start date in hashtable this will be equal
            //to the process start date.
            ProcessStartDate = System.DateTime.Today;
            UpdatedDateXML = string.Empty;
            string str_ProcessInfoID = WorkflowProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
            // Only the identifiers and the recalculated dates and durations are written; the rest
            // of the input is not copied.
            OutputXMLBuilder.Append("<WORKFLOWPROCESS MODIFIED='TRUE'>");
            OutputXMLBuilder.AppendFormat("<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", str_WFID);
            OutputXMLBuilder.AppendFormat(@"<DUEDATE>
                                            <DAY>{0}</DAY>
                                            <MONTH>{1}</MONTH>
                                            <YEAR>{2}</YEAR>
                                        </DUEDATE>", ProcessDueDate.Day.ToString(),ProcessDueDate.Month.ToString(),ProcessDueDate.Year.ToString());
            OutputXMLBuilder.Append(@"<PROCESS_ACTIVITY TYPE='RELATION'>");
            //Get the process start and end activities.
            ProcessAct = WorkflowProcessNav.SelectSingleNode("PROCESS_ACTIVITY");
            ProcessTr = WorkflowProcessNav.SelectSingleNode("PROCESS_TRANSITION");
            //If there are only 2 activities along with the start and end events, then we need to update the process duration.
            if(ProcessAct.Select("ACTIVITY").Count ==2)
            {
                // With exactly two activities, the process-level DURATION is used for both and the
                // graph walk is skipped; its value is also returned as the process duration.
                UpdatedDateXML = PrepareProcessDateXML_Edit(WorkflowProcessNav, ProcessDueDate, out ProcessStartDate,out str_Duration);
                d_ProcessDuration = Convert.ToDouble(str_Duration);
                return ret;
            }

            // The array has one slot per activity, and the IndexOf check below stops an activity
            // from being added twice, so it cannot overflow.
            sArr_DependantActivities = new string[ProcessAct.Select("ACTIVITY").Count];

            //Get the process End activity.
            xpNav_Activity = ProcessAct.SelectSingleNode("ACTIVITY[translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']");
            // translate() upper-cases ENDACTIVITY, so 'true', 'True' and 'TRUE' all match; the
            // first match is taken, and if there is none the .Value call throws.
            str_CurActivityID = xpNav_Activity.SelectSingleNode("ACTIVITYID").Value;
            // The end activity gets zero length: its start and due dates are both the process due
            // date.
            OutputXMLBuilder.Append("<ACTIVITY MODIFIED='TRUE'>");
            OutputXMLBuilder.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", str_CurActivityID);
            OutputXMLBuilder.AppendFormat(@"<STARTDATE>
                                                <DAY>{0}</DAY>
                                                <MONTH>{1}</MONTH>
                                                <YEAR>{2}</YEAR>
                                               </STARTDATE>", ProcessDueDate.Day.ToString(), ProcessDueDate.Month.ToString(), ProcessDueDate.Year.ToString());
            OutputXMLBuilder.AppendFormat(@"<DUEDATE>
                                                <DAY>{0}</DAY>
                                                <MONTH>{1}</MONTH>
                                                <YEAR>{2}</YEAR>
                                            </DUEDATE>", ProcessDueDate.Day.ToString(), ProcessDueDate.Month.ToString(), ProcessDueDate.Year.ToString());
            OutputXMLBuilder.Append("</ACTIVITY>");
            // Dates are stored as strings from ToString() and read back with Convert.ToDateTime,
            // so both steps depend on the current culture's date format.
            htVisitedVertices.Add(str_CurActivityID, ProcessDueDate.ToString());
            //Get the transitions entering the end node.
            itr = ProcessTr.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + str_CurActivityID + "']/FROMACTIVITY/ACTIVITY");
            //Enqueue these activity IDs.
            while (itr.MoveNext())
            {
                // Seeds the queue with the direct predecessors of the end activity.
                ActQueue.Enqueue(itr.Current.SelectSingleNode("ACTIVITYID").Value);
            }
            //Repeat the same steps till Queue is empty..
            while (ActQueue.Count > 0)
            {
                // Queue is non-generic, so the stored object is turned back into a string.
                str_CurActivityID = ActQueue.Dequeue().ToString();
                xpNav_Activity = ProcessAct.SelectSingleNode("ACTIVITY[ACTIVITYID='" + str_CurActivityID + "']");
                // An ID from a transition that has no matching ACTIVITY under PROCESS_ACTIVITY is
                // dropped without output.
                if (xpNav_Activity != null)
                {
                    str_Duration = xpNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                    str_ActUID = xpNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                    // Optimized function to get the lates start date of the activity as end date for the current activity.
                    GetActivityIDWithMinimumStartDate_Edit(htVisitedVertices, ProcessTr, str_CurActivityID, out str_MinActivityID, out dtDummy);

                    // An empty ID means that at least one successor has no date yet, or that there
                    // are no outgoing transitions; such an activity goes to the deferred list
                    // instead.
                    if (!string.IsNullOrEmpty(str_MinActivityID))
                    {
                        //Get the necessary info about each activity.                            
                        xpNav_MinAct = ProcessAct.SelectSingleNode("ACTIVITY[ACTIVITYID='" + str_MinActivityID + "']");
                        // bIfEnd is true when the successor that sets the due date is the end
                        // activity; Convert.ToBoolean accepts "true" or "false" in any case and
                        // throws on other text.
                        bIfEnd = Convert.ToBoolean(xpNav_MinAct.SelectSingleNode("ENDACTIVITY").Value);
                        bEndVisited = Convert.ToBoolean(xpNav_Activity.SelectSingleNode("STARTACTIVITY").Value);
                        bStartVisited = Convert.ToBoolean(xpNav_Activity.SelectSingleNode("ENDACTIVITY").Value);

                        //If the activity is a sub-flow activity, then process again reverse.
                        xpNav_Subflow = xpNav_Activity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                        // A subflow is an activity whose SUBFLOWACTIVITY contains a whole
                        // WORKFLOWPROCESS, which is scheduled by the same method.
                        if (xpNav_Subflow != null)
                        {
                            // Unless the successor is the end activity or this is the start
                            // activity, the due date is first moved back by the working days
                            // GetStartDate derives from ConvertDaysToMinutes(2) read as a
                            // duration.
                            if (!bIfEnd && !bEndVisited)
                            {
                                long minutesToAdd = ConvertDaysToMinutes(2);
                                GetStartDate(minutesToAdd.ToString(), dtDummy, out dtDummy);
                            }
                            // The subflow's own end activity gets dtDummy as its due date; its
                            // summed duration replaces this activity's duration, and its earliest
                            // start becomes this activity's start. Its returned error text is not
                            // checked.
                            CalculateReverseTimeLine_Edit(xpNav_Subflow.OuterXml, dtDummy, out str_SubflowUpdatedDateXML, out d_SubflowDuration, out actStartDate);
                            str_Duration = d_SubflowDuration.ToString();
                        }
                        else
                        {
                            if (!bIfEnd && !bEndVisited)
                            {
                                long minutesToAdd = ConvertDaysToMinutes(2);
                                GetStartDate(minutesToAdd.ToString(), dtDummy, out dtDummy);
                            }
                            // Counts back working days for the activity's duration from its due
                            // date; see GetStartDate for the rounding.
                            GetStartDate(str_Duration, dtDummy, out actStartDate);
                        }
                        //Sum up the activity durations to get the process duration.
                        if (!bStartVisited && !bEndVisited)
                        {
                            // Start and end activities add nothing, and every other scheduled
                            // activity is added, so parallel branches are summed rather than
                            // measured as a path: branches of 480 and 960 give 1440.
                            d_ProcessDuration += Convert.ToDouble(str_Duration);
                        }
                        // Queue.Contains only checks entries still waiting, so an activity can be
                        // dequeued again later; this guard keeps Hashtable.Add from throwing on
                        // that second visit, and the first date stays.
                        if (!htVisitedVertices.ContainsKey(str_CurActivityID))
                        {
                            htVisitedVertices.Add(str_CurActivityID, actStartDate.ToString());
                        }
                        // An activity that was deferred earlier but is now scheduled has its slot
                        // set to null, which makes the second pass skip it; iDependantActCount is
                        // not lowered.
                        int iDeferredIndex = Array.IndexOf(sArr_DependantActivities, str_CurActivityID);
                        if (iDeferredIndex >= 0)
                        {
                            sArr_DependantActivities[iDeferredIndex] = null;
                        }
                        // The activity ID is concatenated into the format string, so braces in an
                        // ID would break AppendFormat.
                        OutputXMLBuilder.AppendFormat(@"<ACTIVITY MODIFIED='TRUE'>
                                                        <ACTIVITYID>" + str_CurActivityID + @"</ACTIVITYID><STARTDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </STARTDATE>", actStartDate.Day,
                            actStartDate.Month,
                            actStartDate.Year);
                        OutputXMLBuilder.AppendFormat(@"<DUEDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </DUEDATE>", dtDummy.Day,
                            dtDummy.Month,
                            dtDummy.Year);

                        // str_SubflowUpdatedDateXML keeps its value from an earlier subflow, so the
                        // xpNav_Subflow check is what limits this to the current activity.
                        if (str_SubflowUpdatedDateXML != null && xpNav_Subflow != null)
                        {
                            // Nests the subflow's own reply XML inside this activity so that its
                            // dates are returned too.
                            OutputXMLBuilder.Append("<SUBFLOWACTIVITY TYPE='RELATION'>" + str_SubflowUpdatedDateXML + "</SUBFLOWACTIVITY>");
                        }
                        // For a subflow this writes back the duration computed from its
                        // activities, not the stored one.
                        OutputXMLBuilder.AppendFormat(@"<ACTIVITY_INFORMATION TYPE='RELATION'><ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                        <ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>
                                                        <DURATION>{1}</DURATION>
                                                    </ACTIVITYINFORMATION></ACTIVITY_INFORMATION>",
                                                            str_ActUID, str_Duration);
                        OutputXMLBuilder.Append(@"</ACTIVITY>");

                        //Get the transitions entering this activity and enqueue the activities from which
                        //the transitions come.
                        itr = ProcessTr.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + str_CurActivityID + "']/FROMACTIVITY/ACTIVITY");
                        while (itr.MoveNext())
                        {
                            //Any activity could be reached by different routes, hence there could be multiple enqueuings.
                            if (!ActQueue.Contains(itr.Current.SelectSingleNode("ACTIVITYID").Value))
                            {
                                // Skips IDs that are already waiting, so an activity reached by
                                // two routes is queued once at a time.
                                ActQueue.Enqueue(itr.Current.SelectSingleNode("ACTIVITYID").Value);
                            }
                        }
                    }
                    else
                    {
                        // A deferred activity is kept only once, however often it is dequeued
                        // while some successor has no date yet.
                        if (Array.IndexOf(sArr_DependantActivities, str_CurActivityID) < 0)
                        {
                            sArr_DependantActivities[iDependantActCount++] = str_CurActivityID;
                        }
                    }
                }
            }

            // iDependantActCount counts every activity ever deferred, so this pass runs even when
            // all of them were later cleared to null.
            if (sArr_DependantActivities.Length > 0 && iDependantActCount > 0)
            {
                // The second pass uses the dates gathered so far; an error text from it ends the
                // method before the closing tags are written.
                ret = UpdateDependantActivities_Edit(sArr_DependantActivities, ProcessAct, ProcessTr, htVisitedVertices, out str_ActDurationXML);
                if (ret != null)
                {
                    return ret;
                }
                // Deferred activities are added after the main ones, inside PROCESS_ACTIVITY.
                OutputXMLBuilder.Append(str_ActDurationXML);
            }
            // The process start is the earliest date in htVisitedVertices; the second pass adds
            // nothing to that table, so its start dates are not counted here.
            ProcessStartDate = GetProcessStartDate(htVisitedVertices);
            OutputXMLBuilder.Append("</PROCESS_ACTIVITY>");
            OutputXMLBuilder.Append(@"<STARTDATE>
                                        <DAY>" + ProcessStartDate.Day +
                                        @"</DAY><MONTH>" + ProcessStartDate.Month +
                                        @"</MONTH><YEAR>" + ProcessStartDate.Year +
                                        @"</YEAR></STARTDATE>");
            // Writes the summed duration of the scheduled non-start, non-end activities as the
            // process duration.
            OutputXMLBuilder.AppendFormat(@"<PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                                <DURATION>{1}</DURATION>
                                            </WORKFLOWPROCESSINFO></PROCESS_INFORMATION>", str_ProcessInfoID,d_ProcessDuration);
            OutputXMLBuilder.Append(@"</WORKFLOWPROCESS>");
            // The same string is returned to a parent call as the subflow XML when this method
            // runs for a subflow.
            UpdatedDateXML = OutputXMLBuilder.ToString();
            return ret;
        }

        /// <summary>
        /// Function to get the activity id with minimum start date from the hashtable.
        /// </summary>
        /// <param name="VisitedVertices">Hashtable containing information of Vertices and Date</param>
        /// <param name="xpNav_ProcessTr">Process Transitions</param>
        /// <param name="str_ActivityID">Current activity ID</param>
        /// <param name="str_MinActID">Next activity ID</param>
        /// <param name="MinDate">Greatest date of the predecesors </param>
        private void GetActivityIDWithMinimumStartDate_Edit(Hashtable VisitedVertices,
            XPathNavigator xpNav_ProcessTr, string str_ActivityID, out string str_MinActID, out DateTime MinDate)
        {
            // Looks at the successors of str_ActivityID and returns the one with the earliest
            // recorded start date, provided that every successor already has one.
            XPathNodeIterator itrTr = null;
            DateTime DummyDate;
            string str_ActID = null;

            // Outgoing transitions: the TOACTIVITY side holds the successors.
            itrTr = xpNav_ProcessTr.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + str_ActivityID + "']/TOACTIVITY/ACTIVITY");
            // DateTime(1,1,1) marks "no successor seen yet".
            DummyDate = new DateTime(1, 1, 1);
            MinDate = new DateTime(1, 1, 1);
            // Stays empty when there are no outgoing transitions, so the caller defers such an
            // activity.
            str_MinActID = string.Empty;
            //iterate step 2 until the transition stack is empty..
            while (itrTr.MoveNext())
            {
                str_ActID = itrTr.Current.SelectSingleNode("ACTIVITYID").Value;
                if (VisitedVertices.ContainsKey(str_ActID))
                {
                    // Example: successor A is dated the 10th and B the 8th; A is taken first, then
                    // B replaces it because it is earlier, giving B and the 8th. On a tie the
                    // first successor is kept.
                    MinDate = Convert.ToDateTime(VisitedVertices[str_ActID]);
                    if (DummyDate.Equals(new DateTime(1, 1, 1)))
                    {
                        DummyDate = MinDate;
                        str_MinActID = str_ActID;
                    }
                    else if (DummyDate > MinDate)
                    {
                        DummyDate = MinDate;
                        str_MinActID = str_ActID;
                    }
                    // MinDate always ends up as the earliest date found so far, not as the date
                    // just read.
                    MinDate = DummyDate;
                }
                else
                {
                    //Empty the minimum activity ID.
                    str_MinActID = string.Empty;
                    // One undated successor makes the result empty at once; MinDate may still hold
                    // a partial value, and the callers ignore it in that case.
                    break;
                }
            }
        }


        /// <summary>
        /// For calculate dates, if there are only 2 activities in the process, update 
        /// the due dates of the activities as the Input Due date and return the 
        /// Dates XML.
        /// </summary>
        /// <param name="xpNav_Process">Process Navigator</param>
        /// <param name="ProcessDueDate">Process Due date</param>
        /// <param name="ProcessStartDate">Process Start date</param>
        /// <param name="str_Duration">Process Duration</param>
        /// <returns></returns>
        private string PrepareProcessDateXML_Edit(XPathNavigator xpNav_Process, DateTime ProcessDueDate,
            out DateTime ProcessStartDate, out string str_Duration)
        {
            // Handles a process with two activities: both get the same start and due dates, taken
            // from the process-level duration.
            StringBuilder ReturnXML = null;
            XPathNodeIterator itr = null;
            string str_WFInfoID = null;

            ReturnXML = new StringBuilder(100);
            // The process-level DURATION in PROCESS_INFORMATION is used; the activities' own
            // durations are not read.
            str_Duration = xpNav_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
            str_WFInfoID = xpNav_Process.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
            // The process start is counted back from the due date, using the same working-day
            // rules as for a single activity.
            GetStartDate(str_Duration, ProcessDueDate, out ProcessStartDate);
            ReturnXML.Append("<WORKFLOWPROCESS MODIFIED='TRUE'>");
            ReturnXML.AppendFormat("<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", xpNav_Process.SelectSingleNode("WORKFLOWPROCESSID").Value);
            // Unlike the general path, this XML also includes the process STARTDATE next to its
            // DUEDATE.
            ReturnXML.Append(@"<STARTDATE>
                                        <DAY>" + ProcessStartDate.Day +
                @"</DAY><MONTH>" + ProcessStartDate.Month +
                @"</MONTH><YEAR>" + ProcessStartDate.Year +
                @"</YEAR></STARTDATE>
                                    <DUEDATE>
                                        <DAY>" + ProcessDueDate.Day +
                @"</DAY><MONTH>" + ProcessDueDate.Month +
                @"</MONTH><YEAR>" + ProcessDueDate.Year +
                @"</YEAR></DUEDATE>");
            //Get the activity nodes
            itr = xpNav_Process.Select("PROCESS_ACTIVITY/ACTIVITY");
            // Every ACTIVITY gets a start and due date, including the start and end activities.
            ReturnXML.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");
            while (itr.MoveNext())
            {
                // Activities are written without ACTIVITY_INFORMATION, so their durations are not
                // written back.
                ReturnXML.Append(@"<ACTIVITY MODIFIED='TRUE'>
                                            <ACTIVITYID>" + itr.Current.SelectSingleNode("ACTIVITYID").Value +
                    @"</ACTIVITYID><STARTDATE>
                                               <DAY>" + ProcessStartDate.Day +
                    @"</DAY><MONTH>" + ProcessStartDate.Month +
                    @"</MONTH><YEAR>" + ProcessStartDate.Year +
                    @"</YEAR></STARTDATE><DUEDATE>
                                                   <DAY>" + ProcessDueDate.Day +
                    @"</DAY><MONTH>" + ProcessDueDate.Month +
                    @"</MONTH><YEAR>" + ProcessDueDate.Year +
                    @"</YEAR></DUEDATE></ACTIVITY>");
            }
            // The duration written back is the stored process duration, unchanged.
            ReturnXML.AppendFormat(@"</PROCESS_ACTIVITY>
                                    <PROCESS_INFORMATION TYPE='RELATION'>
                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                            <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                            <DURATION>{1}</DURATION>
                                        </WORKFLOWPROCESSINFO>
                                    </PROCESS_INFORMATION>
                                </WORKFLOWPROCESS>", str_WFInfoID, str_Duration);
            return ReturnXML.ToString();
        }

        /// <summary>
        /// Update dependent activities, whose end dates are based on the end dates of already calculated
        /// activities.
        /// </summary>
        /// <param name="sArr_DependantAct">A string array containing dependent activities</param>
        /// <param name="xpNav_ProcessAct">Process Activities</param>
        /// <param name="xpNav_ProcTr">Process Transitions</param>
        /// <param name="VisitedVertices">Table containing CalculateReverseTimeLine_Edit information</param>
        /// <param name="DependantActXML">Output of the updated Activities</param>
        /// <returns>Null if success, else error linformaiton</returns>
        private string UpdateDependantActivities_Edit(string[] sArr_DependantAct, XPathNavigator xpNav_ProcessAct,
            XPathNavigator xpNav_ProcTr, Hashtable VisitedVertices, out string DependantActXML)
        {
            // Second pass over the activities deferred by CalculateReverseTimeLine_Edit, applying
            // the same due-date, gap and duration rules a single time each.
            string str_CurActivityID = null;
            string str_Duration = null;
            StringBuilder OutputXML = null;
            XPathNavigator xpNav_Activity = null;
            XPathNavigator xpNav_MinAct = null;
            XPathNavigator xpNav_Subflow = null;
            DateTime dtStartDate;
            DateTime dtDummy;
            DateTime actStartDate;
            string str_MinActivity = null;
            bool bEndVisited = false;
            bool bStartVisited = false;
            bool bIfEnd = false;// Temp variable
            string str_SubflowUpdatedDateXML = null;
            double d_SubflowDuration = 0;

            OutputXML = new StringBuilder(100);
            // Walks every slot, including the nulls from unused or cleared entries.
            for (int iCount = 0; iCount < sArr_DependantAct.Length; iCount++)
            {
                str_CurActivityID = sArr_DependantAct[iCount];
                // A null or missing ID selects no activity, so that slot is skipped.
                xpNav_Activity = xpNav_ProcessAct.SelectSingleNode("ACTIVITY[ACTIVITYID='" + str_CurActivityID + "']");
                if (xpNav_Activity != null)
                {
                    str_Duration = xpNav_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                    // Optimized function to get the lates start date of the activity as end date for the current activity.
                    GetActivityIDWithMinimumStartDate_Edit(VisitedVertices, xpNav_ProcTr, str_CurActivityID, out str_MinActivity, out dtStartDate);

                    // An activity whose successors are still not all dated gets no output here,
                    // since this pass is not repeated.
                    if (!string.IsNullOrEmpty(str_MinActivity))
                    {
                        xpNav_MinAct = xpNav_ProcessAct.SelectSingleNode("ACTIVITY[ACTIVITYID='" + str_MinActivity + "']");
                        bIfEnd = Convert.ToBoolean(xpNav_MinAct.SelectSingleNode("ENDACTIVITY").Value);
                        bEndVisited = Convert.ToBoolean(xpNav_Activity.SelectSingleNode("STARTACTIVITY").Value);
                        bStartVisited = Convert.ToBoolean(xpNav_Activity.SelectSingleNode("ENDACTIVITY").Value);
                        // The flags carry the same swapped meaning as in
                        // CalculateReverseTimeLine_Edit.
                        xpNav_Subflow = xpNav_Activity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                        //If the activity is a subflow activity, then process the activity to get the time line.
                        if (xpNav_Subflow != null)
                        {
                            // Applies the same gap before a subflow as in the main pass.
                            if (!bIfEnd && !bEndVisited)
                            {
                                long minutesToAdd = ConvertDaysToMinutes(2);
                                GetStartDate(minutesToAdd.ToString(), dtStartDate, out dtStartDate);
                            }
                            // The subflow's earliest start becomes this activity's start, and its
                            // summed duration replaces str_Duration, which this pass does not
                            // write back.
                            CalculateReverseTimeLine_Edit(xpNav_Subflow.OuterXml, dtStartDate, out str_SubflowUpdatedDateXML, out d_SubflowDuration, out actStartDate);
                            dtDummy = actStartDate;
                            str_Duration = d_SubflowDuration.ToString();
                        }
                        else
                        {
                            if (!bIfEnd && !bEndVisited)
                            {
                                long minutesToAdd = ConvertDaysToMinutes(2);
                                GetStartDate(minutesToAdd.ToString(), dtStartDate, out dtStartDate);
                            }
                            // Here dtDummy is the start date and dtStartDate is the due date, the
                            // reverse of what the names suggest.
                            GetStartDate(str_Duration, dtStartDate, out dtDummy);
                        }

                        // Nothing is added to VisitedVertices, so one deferred activity's start
                        // never sets another deferred activity's due date.
                        OutputXML.AppendFormat(@"<ACTIVITY MODIFIED='TRUE'>
                                                        <ACTIVITYID>" + str_CurActivityID + @"</ACTIVITYID><STARTDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </STARTDATE>",
                            dtDummy.Day.ToString(), dtDummy.Month.ToString(), dtDummy.Year.ToString());

                        OutputXML.AppendFormat(@"<DUEDATE>
                                                            <DAY>{0}</DAY>
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                        </DUEDATE>",
                            dtStartDate.Day.ToString(), dtStartDate.Month.ToString(), dtStartDate.Year.ToString());

                        // str_SubflowUpdatedDateXML keeps a value from an earlier subflow, so the
                        // xpNav_Subflow check limits it to the current activity.
                        if (str_SubflowUpdatedDateXML != null && xpNav_Subflow != null)
                        {
                            OutputXML.Append("<SUBFLOWACTIVITY TYPE='RELATION'>" + str_SubflowUpdatedDateXML + "</SUBFLOWACTIVITY>");
                        }
                        // Deferred activities are written without ACTIVITY_INFORMATION, unlike
                        // those in the main pass.
                        OutputXML.Append("</ACTIVITY>");
                    }
                }
            }
            // The returned error value is always null.
            DependantActXML = OutputXML.ToString();
            string ret = null;
            return ret;

        }

        /// <summary>
        /// Get Due Dates depending on the duration.
        /// </summary>
        /// <param name="str_Duration">Activity duration</param>
        /// <param name="DueDate">Activity task end date</param>
        /// <param name="Startdate">Activity task start date</param>
        private void GetStartDate(string str_Duration, DateTime DueDate, out DateTime Startdate)
        {
            // Counts back from DueDate the working days that a duration in minutes needs; the due
            // date itself counts as the first day.
            StringBuilder PathFormation = null;
            XPathNavigator objNav = null;
            XPathNavigator objNav_WorkingDay = null;
            XPathNavigator objNav_WorkingHours = null;
            string workingDays = null;
            string workingHours = null;
            int minutesADay = 0;
            double numDays = 0;
            double numDays_Normalized = 0;
            DateTime dummyDate;
            XPathDocument xpDoc = null;
            XPathNavigator objNavigator = null;
            string strWorkingDaysKey = null;
            string strWorkHrsKey = null;

            // Cache keys are per tenant, so each tenant keeps its own calendar settings.
            strWorkingDaysKey = this.TenantName.ToUpper() + "_MWB_WEEKDAYS";
            strWorkHrsKey = this.TenantName.ToUpper() + "_MWB_WORKINGHOURS";
            // Both values must be cached; if either one is missing, both are read again from the
            // file.
            if (CacheManager.IsCached(strWorkingDaysKey.ToUpper()) && CacheManager.IsCached(strWorkHrsKey.ToUpper()))
            {
                workingDays = CacheManager.GetCacheItem(strWorkingDaysKey).ToString();
                workingHours = CacheManager.GetCacheItem(strWorkHrsKey).ToString();
            }
            else
            {
                PathFormation = new System.Text.StringBuilder();
                //Configuration file for the date calculation functionality.
                ALCommon.GetInstallationDir(); //retains installation dir variable within alcommon, and is used by GetTenantXMLPath
                // GetInstallationDir is called first because GetTenantXMLPath relies on the
                // directory it stores.
                PathFormation.AppendFormat("{0}", ALCommon.GetTenantXMLPath(this.TenantName));
                xpDoc = new XPathDocument(PathFormation.ToString());
                objNavigator = xpDoc.CreateNavigator();
                objNav = objNavigator.SelectSingleNode("CONFIGURATION/DATECALCULATION");
                // With no DATECALCULATION section, or an empty one, the defaults of a 5-day week
                // and 8-hour day are used.
                if (objNav != null && objNav.HasChildren)
                {
                    objNav_WorkingDay = objNav.SelectSingleNode("WORKINGDAYS");
                    if (objNav_WorkingDay != null && !string.IsNullOrEmpty(objNav_WorkingDay.Value))
                    {
                        workingDays = objNav_WorkingDay.Value;
                    }
                    else
                    {
                        // A missing or empty WORKINGDAYS value defaults to a 5-day week.
                        workingDays = "5";
                    }
                    objNav_WorkingHours = objNav.SelectSingleNode("WORKINGHOURS");
                    if (objNav_WorkingHours != null && !string.IsNullOrEmpty(objNav_WorkingHours.Value))
                    {
                        workingHours = objNav_WorkingHours.Value;
                    }
                    else
                    {
                        // A missing or empty WORKINGHOURS value defaults to 8 hours.
                        workingHours = "8";
                    }
                }
                else
                {
                    workingDays = "5";
                    workingHours = "8";
                }
                //Caching the Values
                CacheManager.AddCacheItem(strWorkingDaysKey, workingDays, PathFormation.ToString());
                CacheManager.AddCacheItem(strWorkHrsKey, workingHours, PathFormation.ToString());
            }
            // Example: 8 working hours give 480 minutes per day.
            minutesADay = Convert.ToInt32(workingHours) * 60;
            // The duration must be an integer string; zero or negative durations move nothing.
            if (Convert.ToInt32(str_Duration) > 0)
            {
                // Round then bump makes this a ceiling: 1000 / 480 = 2.08, rounds to 2, is
                // greater, becomes 3; 2.5 rounds to 2 (to even) and becomes 3; 3.5 rounds to 4 and
                // stays 4.
                numDays = Convert.ToDouble(str_Duration) / Convert.ToDouble(minutesADay);
                numDays_Normalized = Math.Round(numDays);
                if (numDays > numDays_Normalized)
                {
                    numDays = numDays_Normalized + 1;
                }
                else
                {
                    numDays = numDays_Normalized;
                }
                // The due day is itself a working day of the activity, so one fewer day is counted
                // back: 3 days means stepping back 2.
                numDays--;
            }
            else
            {
                // A duration that fits into one day gives 0, so the start date equals the due
                // date.
                numDays = 0;
            }
            dummyDate = DueDate;
            // Only "5" and "6" move the date; for any other value no loop runs, and the start date
            // equals the due date.
            if (workingDays == "5")
            {
                while (numDays > 0)
                {
                    dummyDate = dummyDate.AddDays(-1);
                    // Weekends are skipped, not counted. Example: stepping back 2 days from a
                    // Monday passes Sunday and Saturday, counts Friday, then Thursday, and gives
                    // Thursday.
                    if (dummyDate.DayOfWeek != DayOfWeek.Sunday && dummyDate.DayOfWeek != DayOfWeek.Saturday)
                    {
                        numDays--;
                    }
                }
            }
            else if (workingDays == "6")
            {
                // A 6-day week skips only Sundays.
                while (numDays > 0)
                {
                    dummyDate = dummyDate.AddDays(-1);
                    if (dummyDate.DayOfWeek != DayOfWeek.Sunday)
                    {
                        numDays--;
                    }
                }
            }
            // The due date is not checked for being a weekend day itself.
            Startdate = dummyDate;
        }

        /// <summary>
        /// Gives the latest start date fromamong all activity.
        /// </summary>
        /// <param name="ht_StartDates"></param>
        /// <returns></returns>
        private DateTime GetProcessStartDate(Hashtable ht_StartDates)
        {
            // Returns the earliest date stored in the table; an empty table gives DateTime(1,1,1).
            IDictionaryEnumerator iDicEnu = null;
            // DateTime(1,1,1) marks "nothing read yet", as in
            // GetActivityIDWithMinimumStartDate_Edit.
            DateTime dtDate = new System.DateTime(1, 1, 1);

            iDicEnu = ht_StartDates.GetEnumerator();
            while (iDicEnu.MoveNext())
            {
                // The first entry read becomes the current earliest date.
                if (dtDate.Equals(new System.DateTime(1, 1, 1)))
                {
                    dtDate = Convert.ToDateTime(iDicEnu.Value);
                }
                else
                {
                    // Values are date strings, parsed with the current culture as they were
                    // written.
                    DateTime dtDate1 = Convert.ToDateTime(iDicEnu.Value);
                    if (dtDate1 < dtDate)
                    {
                        dtDate = dtDate1;
                    }
                }
            }
            // Example: entries dated the 5th, 3rd and 9th give the 3rd, whatever the table's
            // order.
            return dtDate;
        }

        /// <summary>
        /// Get last file uploaded for approvals for previous active activity
        /// </summary>
        /// <param name="WorkflowProcessNav">XPath of PROCESS</param>
        /// <param name="str_ReviewFileID">Review file id</param>
        /// <param name="ActivitySeqNo">Sequence number of the current activity</param>
        /// <param name="FileSystemNav">Output of the File System</param>
        /// <param name="FieldName">Name of the field holding the file</param>
        private void GetLastFileUploadedForApprovals_MultiFile(XPathNavigator WorkflowProcessNav, 
            string str_ReviewFileID,string ActivitySeqNo, out XPathNavigator FileSystemNav,out string FieldName)
        {
            // Searches the activities before ActivitySeqNo, nearest first, for a response whose
            // review details name str_ReviewFileID and that holds a non-empty FILESYSTEM.
            XPathNavigator ProcessAct = null;
            XPathNavigator p = null;
            XPathNavigator q = null;
            StringBuilder strBuilder = null;

            FileSystemNav = null;
            FieldName = null;
           
            // Both outputs stay null when no earlier activity matches.
            ProcessAct = WorkflowProcessNav.SelectSingleNode("PROCESS_ACTIVITY");
          
            strBuilder = new StringBuilder();
            // Counts down from the previous sequence number to 2; sequence 1 is never checked, and
            // the loop does not run at all when ActivitySeqNo is 2 or less.
            for (int index = Convert.ToInt16(ActivitySeqNo) - 1; index > 1; index--)
            {
                strBuilder.AppendFormat("ACTIVITY[SEQUENCENUMBER='{0}']",index);
                // Selects the activity whose SEQUENCENUMBER equals the index, compared as text.
                p = ProcessAct.SelectSingleNode(strBuilder.ToString());
                if (p != null)
                {
                    // Only a response whose process review details carry this review file ID is
                    // used.
                    q = p.SelectSingleNode("ACTIVITY_RESPONSE/RESPONSE[RESPONSE_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS/REVIEWFILEID='" + str_ReviewFileID + "']/RESPONSE_ACTIVITYREVIEWDETAILS/ACTIVITYREVIEWDETAILS/FILESYSTEM");
                    // A FILESYSTEM with no children counts as no upload, and the search goes on.
                    if (q != null && q.HasChildren)
                    {
                        FileSystemNav = q;
                        FieldName = "FILEWITHCOMMENTS";
                        break;
                    }
                }
                // The builder is cleared each time so that only the current index is in the XPath.
                strBuilder.Remove(0,strBuilder.Length);
            }
         }
           
        /// <summary>
        /// Function to start the next members of the process chain.
        /// </summary>
        /// <param name="str_ActivityID">Activity UID</param>
        /// <returns>Null if success, else error information</returns>
        private string StartNextProcess(string str_ActivityID)
        {
            // Loads the hierarchy for one activity and, when it holds a workflow, starts the
            // activities that follow it.
            Welbeza.Framework.OMInterface omObj = null;
            string OutputXML = null;
            string SearchXML = null;
            string ret = null;
            XPathDocument DataXML = null;
            XPathNavigator xpNav_DataXML = null;
            XPathNavigator xpNav_Workflow = null;

            // The search XML comes from getSearchXMLForActivity and is passed to OMInterface for
            // the current user, language and tenant.
            SearchXML = getSearchXMLForActivity(str_ActivityID);
            omObj = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, this.TenantName);
            // A non-null return is an error text and skips the rest; OutputXML is filled through
            // ref.
            ret = omObj.GetHierarchialData(SearchXML, ref OutputXML);
            if (ret == null)
            {
                // DTDs are ignored and no resolver is set, as in CalculateReverseTimeLine_Edit.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                DataXML = new XPathDocument(XmlReader.Create(new StringReader(OutputXML), readerSettings));
                xpNav_DataXML = DataXML.CreateNavigator();
                // Only the first ACTIVITY of the collection is used.
                xpNav_DataXML = xpNav_DataXML.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                if (xpNav_DataXML != null)
                {
                    xpNav_Workflow = xpNav_DataXML.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                    if (xpNav_Workflow != null)
                    {
                        string str_ProcessUID = xpNav_Workflow.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        //Start the next activities in the workflow.
                        if (xpNav_Workflow.HasChildren)
                        {
                            // The activity ID must parse as an unsigned 64-bit number; the result
                            // of StartNextActivities becomes this method's return value.
                            ret = StartNextActivities(Convert.ToUInt64(str_ActivityID), xpNav_Workflow);
                        }
                    }
                }
            }
            // Null when the lookup succeeds but has no workflow to start.
            return ret;
        }
        private void AppendLog(string LogXML)
        {
            // Writes the given text at Info level through ProcessManager_LogObj.
            ProcessManager_LogObj.Info(LogXML);
        }
        /// <summary>
        /// Appends the error xml and log it in the error file.
        /// </summary>
        /// <param name="InstanceID">View/Activity/Process ID</param>
        /// <param name="InstanceType">View/Activity/Process</param>
        /// <param name="ExcepObj">Exception Object</param>
        /// <param name="ErrorXML">In case of error, error object</param>
        /// <returns>Error XML.</returns>
        private string PrepareErrorXML(string InstanceID, string InstanceType, Exception ExcepObj, string ErrorXML)
        {
            // Builds the error XML and returns it; this method does not write it to a log itself.
            StringBuilder sLog = new StringBuilder(200);
            String ErrorInfo = string.Empty;
            // A null exception marks a plain error; otherwise the stack trace goes into
            // STACKTRACE.
            String ExceptionType = ExcepObj == null ? "ERROR" : "EXCEPTION";
            if (ExcepObj != null)
            {
                ErrorInfo = ExcepObj.StackTrace;
            }
            // Values are inserted without escaping; ErrorXML is meant to be embedded as markup
            // under ADDITIONALINFO.
            sLog.AppendFormat(@"<ERRORINFO>
                                        <TENANTNAME>{0}</TENANTNAME>
                                        <ERRORTYPE>{1}</ERRORTYPE>
                                        <INSTANCETYPE>{2}</INSTANCETYPE>
                                        <INSTANCEID>{3}</INSTANCEID>
                                        <ADDITIONALINFO>{4}</ADDITIONALINFO>                                        
                                        <STACKTRACE>{5}</STACKTRACE>
                                    </ERRORINFO>", TenantName, ExceptionType, InstanceType, InstanceID, ErrorXML, ErrorInfo);
            return sLog.ToString();
        }

        /// <summary>
        ///  Gets the boundaries of annotations
        /// </summary>
        private iTextSharp.text.Rectangle getBounds(PdfStamper stamper, int pageno, float W, float H, iTextSharp.text.Rectangle rect)
        {
            // The y values are flipped against the page height H; rect.Bottom gives the lower y
            // and rect.Top gives the upper y.
            float annleftPointTop = rect.Left;
            float annleftPointBottom = H - rect.Bottom;
            float annrightPointTop = rect.Right;
            float annrightPointBottom = H - rect.Top;

            // A missing crop or media box counts as starting at 0.
            float crop_left = 0;
            float crop_bottom = 0;
            if (stamper.Reader.GetBoxSize(pageno, "crop") != null)
            {
                crop_left = stamper.Reader.GetBoxSize(pageno, "crop").GetLeft(0);
                crop_bottom = stamper.Reader.GetBoxSize(pageno, "crop").GetBottom(0);
            }

            // Only the left and bottom edges of the boxes are used.
            float media_left = 0;
            float media_bottom = 0;
            if (stamper.Reader.GetBoxSize(pageno, "media") != null)
            {
                media_left = stamper.Reader.GetBoxSize(pageno, "media").GetLeft(0);
                media_bottom = stamper.Reader.GetBoxSize(pageno, "media").GetBottom(0);
            }

            // The origin is the larger of the crop and media offsets on each axis, which is where
            // the visible page starts.
            float originX = (crop_left > media_left ? crop_left : media_left);
            float originY = (crop_bottom > media_bottom ? crop_bottom : media_bottom);

            // Example: H = 792, rect bottom 100 and top 150, crop box at (20, 30), media box at
            // (0, 0) give y values of 722 and 672, and x shifted by 20.
            return new iTextSharp.text.Rectangle(
                originX + annleftPointTop,
                originY + annleftPointBottom,
                originX + annrightPointTop,
                originY + annrightPointBottom);
        }

        /// <summary>
        /// Adds one text annotation per entry in comments, each placed at rect and attached as a
        /// reply to ann.
        /// </summary>
        private void AddComments(PdfAnnotation ann, iTextSharp.text.Rectangle rect, Hashtable comments, PdfStamper stamper, int pageno)
        {
            // Reads integer keys 1 through Count - 1; each value must be a Hashtable with color,
            // authorName, content and lastModified.
            for (int i = 1; i < comments.Count; i++)
            {
                // color is one ARGB integer; its top byte is the alpha.
                System.Drawing.Color Color = System.Drawing.Color.FromArgb(Convert.ToInt32((comments[i] as Hashtable)["color"]));
                PdfAnnotation AnnCom = new PdfAnnotation(stamper.Writer, rect);
                AnnCom.Put(PdfName.Subtype, PdfName.Text);
                AnnCom.Put(PdfName.TYPE, PdfName.Annot);
                AnnCom.Color = new BaseColor(Color);
                // Author and text are written as Unicode PDF strings in the /T and /Contents
                // entries.
                AnnCom.Put(PdfName.T, new PdfString(Convert.ToString((comments[i] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
                AnnCom.Put(PdfName.Contents, new PdfString(Convert.ToString((comments[i] as Hashtable)["content"]), PdfObject.TEXT_UNICODE));
                // The text "GMT" is removed so that the remaining offset can match the zzzz part
                // of the exact format.
                string ModifiedDate = Convert.ToString((comments[i] as Hashtable)["lastModified"]).Replace("GMT", "");
                // A null format provider means the current culture's day and month names; text
                // that does not match makes ParseExact throw.
                AnnCom.Put(PdfName.M, new PdfDate(DateTime.ParseExact(ModifiedDate, "ddd MMM dd HH:mm:ss zzzz yyyy", null)));
                // /IRT points at ann's indirect reference, which makes this annotation a reply to
                // it.
                AnnCom.Put(PdfName.Irt, ann.IndirectReference);
                // Each reply is added to the same page as the annotation it answers.
                stamper.AddAnnotation(AnnCom, pageno);
            }
        }
    }
}
