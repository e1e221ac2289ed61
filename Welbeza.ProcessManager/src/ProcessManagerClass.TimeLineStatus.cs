/*
 * Recomputes start and due dates across a workflow process and writes them back through
 * OMInterface as XML update operations. UpdateDependantActivities drives the work. It walks a list
 * of ActivityTLStatus entries as a growing work queue and takes each pending activity's start date
 * from its lock setting or from its latest-finishing predecessor. It then derives a due date from
 * the activity's duration, a nested sub-process or its end-activity role, and saves it with
 * UpdateActivityForTimeLine. Two Hashtables keyed by activity id, one of due dates and one of
 * durations, are shared with callers; entries already present are overwritten, so later activities
 * and UpdateProcessDurationAndDueDate see the new values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.Web.Services.Protocols;
using log4net;

using Welbeza.Framework;
using Welbeza.Services.Engines;
using System.Collections;







namespace Welbeza.ProcessManager

{
    public partial class ProcessManagerClass :Welbeza.WelbezaBase
    {
        #region "Time Line Creation and CHange"
        /// <summary>
        /// Builds and runs one update for an activity's due date and duration, and for NEW or DRAFT
        /// activities its start date too. Returns the message from OMInterface.Execute, which
        /// callers in this file treat as an error when it is not null. With UpdateLock false the
        /// activity XML is wrapped by Operation and OperationQueue. With UpdateLock true the whole
        /// INPUTXML is written by hand, so that a second FACET UPDATE operation can also clear
        /// STARTDATELOCKED on the process info named by ProcessInfoID.
        /// </summary>
        private string UpdateActivityForTimeLine(string ActivityID, DateTime StartDate, DateTime DueDate, string ActivityInfoID, string ProcessDuration, string ProcessInfoID,bool UpdateLock,string str_ActivityStatus)
        {
            OMInterface omint = null;
            Operation op = null;
            OperationQueue opq = null;
            string strOperationXML = null;
            StringBuilder sb = null;
            string strErrMsg = null;
            // op and opq are used only on the unlocked path; the locked path writes its own queue
            // text.
            op = new Operation("ENTITY", "UPDATEDATA");
            opq = new OperationQueue(false);
            omint = new OMInterface(UserID, CurrentLanguage, TenantName);
            sb = new StringBuilder(500);
            // ProcessInfoID is not used on this branch, which is why callers in this file pass
            // null together with UpdateLock false.
            if (!UpdateLock)
            {
                sb.Append(@"<ACTIVITY MODIFIED='TRUE'>
						                                <ACTIVITYID>" + ActivityID + "</ACTIVITYID>");


                if (!string.IsNullOrEmpty(str_ActivityStatus))
                {
                    // The status test is case-insensitive through ToUpper. For any other status,
                    // and for a null or empty one, the stored start date and baseline are left
                    // alone and only the due date and duration change.
                    if (str_ActivityStatus.ToUpper() == "NEW" || str_ActivityStatus.ToUpper() == "DRAFT")
                    {
                        // Date parts are written as plain integers without padding, so day 5
                        // becomes <DAY>5</DAY> rather than 05.
                        sb.Append(@"<STARTDATE>
				                                       <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + "</YEAR></STARTDATE>");

                        // When m_SetBaselineForCreateDeliverable is set, the baseline start and
                        // end are copied from the new start and due dates, so baseline and plan
                        // match at this point.
                        if (m_SetBaselineForCreateDeliverable)
                            sb.Append(@"<BASESTARTDATE>
				                                       <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + @"</YEAR></BASESTARTDATE>
                                                        <BASEENDDATE>
				                                           <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + "</YEAR></BASEENDDATE>");




                    }
                }
                // DURATION is written exactly as the caller passed it, as a string; ActivityInfoID
                // names the ACTIVITYINFORMATION element that holds it.
                sb.Append(@"<DUEDATE>
						                                <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + @"</YEAR></DUEDATE>
						                                <ACTIVITY_INFORMATION TYPE='RELATION'>
						                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
						                                <ACTIVITYINFORMATIONID>" + ActivityInfoID + "</ACTIVITYINFORMATIONID><DURATION>" + ProcessDuration + @"</DURATION></ACTIVITYINFORMATION>
						                                </ACTIVITY_INFORMATION>
                                </ACTIVITY>");

                op.AddParameter("INPUTXML", sb.ToString());
                opq.AddOperation(op);
                strOperationXML = opq.Xml;
            }
            else
            {
                // Repeats the unlocked activity element but also sets STARTDATELOCKED to 0 in the
                // activity information, so the stored activity reads as unlocked after this call.
                sb.Append(@"<INPUTXML>
                                <OPERATION>
                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                <METHOD>UPDATEDATA</METHOD>
                                <PARAM Name='INPUTXML'>
				                                <ACTIVITY MODIFIED='TRUE'>
						                                <ACTIVITYID>" + ActivityID + "</ACTIVITYID>");


                if (!string.IsNullOrEmpty(str_ActivityStatus))
                {
                    if (str_ActivityStatus.ToUpper() == "NEW" || str_ActivityStatus.ToUpper() == "DRAFT")
                    {
                        sb.Append(@"<STARTDATE>
							                           <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + "</YEAR></STARTDATE>");

                        if (m_SetBaselineForCreateDeliverable)
                            sb.Append(@"<BASESTARTDATE>
				                                       <DAY>" + StartDate.Day + "</DAY><MONTH>" + StartDate.Month + "</MONTH><YEAR>" + StartDate.Year + @"</YEAR></BASESTARTDATE>
                                                        <BASEENDDATE>
				                                           <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + "</YEAR></BASEENDDATE>");
                    }
                }
                sb.Append(@"<DUEDATE>
					                    <DAY>" + DueDate.Day + "</DAY><MONTH>" + DueDate.Month + "</MONTH><YEAR>" + DueDate.Year + @"</YEAR></DUEDATE>
                                                                <ACTIVITY_INFORMATION TYPE='RELATION'>
					                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
						                                <ACTIVITYINFORMATIONID>" + ActivityInfoID + "</ACTIVITYINFORMATIONID><DURATION>" + ProcessDuration + @"</DURATION><STARTDATELOCKED>0</STARTDATELOCKED>
					                                </ACTIVITYINFORMATION>
                                                                </ACTIVITY_INFORMATION>
				                                </ACTIVITY>
						                                </PARAM>
					                                </OPERATION>
					                                <OPERATION>
						                                <OBJECTNAME>FACET</OBJECTNAME>
						                                <METHOD>UPDATE</METHOD>
						                                <PARAM Name='INPUTXML'>
							                                <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
								                                <WORKFLOWPROCESSINFOID>" + ProcessInfoID + @"</WORKFLOWPROCESSINFOID><STARTDATELOCKED>0</STARTDATELOCKED>
							                                </WORKFLOWPROCESSINFO>
						                                </PARAM>
					                                </OPERATION>
					                                </INPUTXML>");

                // The hand-written INPUTXML is sent as is, in place of OperationQueue.Xml.
                strOperationXML = sb.ToString();
            }
            // Execute takes the XML by ref; its returned string goes straight back to the caller.
            strErrMsg = omint.Execute(ref strOperationXML);
            return strErrMsg;
        }

        /// <summary>
        /// Finds the start date for ActivityID from the predecessors reached by transitions into
        /// it, ignoring start and end activities, and picks the one whose due date in ActivityTable
        /// is latest. PredActivityIDOfMaxDueDate receives that predecessor's id. When no ordinary
        /// predecessor is found it is null, and NextStartDate is read from the activity's own
        /// STARTDATE in the XML instead. Example: predecessors due on days 10 and 14 of one month
        /// give the day-14 date and the second predecessor's id.
        /// </summary>
        private void GetMaxDueDateFromPredecessors(XPathNavigator ProcessNav, Hashtable ActivityTable, string ActivityID, out DateTime NextStartDate, out string PredActivityIDOfMaxDueDate)
        {
            XPathNavigator PredActivityIDNav = null;
            XPathNavigator activityNav = null;
            XPathNodeIterator PredActivityIDNIter = null;
            string strActiID = null;
            int iActCount = 1;
            int intSTDate = 0;
            int intSTMonth = 0;
            int intSTYear = 0;
            DateTime IterDt = DateTime.Today;
            NextStartDate = DateTime.Today;
            DateTime MaxDt = DateTime.Today;
            PredActivityIDOfMaxDueDate = null;
            // Each match is the ACTIVITYID of a FROMACTIVITY on a transition whose TOACTIVITY is
            // ActivityID, so there is one result per incoming transition.
            PredActivityIDNIter = ProcessNav.Select("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID + "']/FROMACTIVITY/ACTIVITY/ACTIVITYID");
            while (PredActivityIDNIter.MoveNext())
            {
                PredActivityIDNav = PredActivityIDNIter.Current;
                // The filter compares STARTACTIVITY and ENDACTIVITY with the exact text False, so
                // start and end activities give null here and take no part in the maximum.
                activityNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + PredActivityIDNav.Value + "' and STARTACTIVITY='False' and ENDACTIVITY='False']");
                // The first predecessor seeds both the maximum and the chosen id; later ones only
                // load IterDt, which is compared with the maximum below.
                if ((iActCount == 1) & activityNav != null)
                {
                    strActiID = activityNav.SelectSingleNode("ACTIVITYID").Value;
                    // ActivityTable maps an activity id to a boxed DateTime. Each ordinary
                    // predecessor needs an entry, since unboxing a missing one throws.
                    IterDt = (DateTime)ActivityTable[strActiID];
                    MaxDt = IterDt;
                    PredActivityIDOfMaxDueDate = strActiID;
                }
                else if (activityNav != null)
                {
                    strActiID = activityNav.SelectSingleNode("ACTIVITYID").Value;
                    IterDt = (DateTime)ActivityTable[strActiID];
                }
                iActCount++;
                if (IterDt > MaxDt)
                {
                    MaxDt = IterDt;
                    PredActivityIDOfMaxDueDate = strActiID;
                }
            }
            // A non-null id means the maximum came from ActivityTable, and the date is read again
            // from there for that id.
            if (PredActivityIDOfMaxDueDate != null)
            {
                NextStartDate = MaxDt;
                NextStartDate = (DateTime)ActivityTable[PredActivityIDOfMaxDueDate];
            }
            else
            {
                // Fallback for activities with no ordinary predecessor. The activity must carry
                // STARTDATE with DAY, MONTH and YEAR, or reading Value on the missing node throws.
                activityNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + ActivityID + "']");
                intSTDate = Convert.ToInt32(activityNav.SelectSingleNode("STARTDATE/DAY").Value);
                intSTMonth = Convert.ToInt32(activityNav.SelectSingleNode("STARTDATE/MONTH").Value);
                intSTYear = Convert.ToInt32(activityNav.SelectSingleNode("STARTDATE/YEAR").Value);
                NextStartDate = new DateTime(intSTYear, intSTMonth, intSTDate);
            }
        }

        /// <summary>
        /// Seeds the work queue for UpdateDependantActivities with a NO entry for each activity
        /// whose LevelID equals Level, in list order. An empty or unmatched list yields an empty
        /// queue.
        /// </summary>
        private List<ActivityTLStatus> SyncActivityTimeLineStatusList(List<ActivityInfo> AInfoList, string Level)
        {
            List<ActivityTLStatus> ActivityTLStatusTable = null;
            ActivityTLStatus objActivityStatus = null;
            string strActiID = null;
            ActivityTLStatusTable = new List<ActivityTLStatus>();
            foreach (ActivityInfo info in AInfoList)
            {
                if (info.LevelID == Level)
                {
                    strActiID = info.ActivityID;
                    objActivityStatus = new ActivityTLStatus(strActiID, TimeLineStatus.NO);
                    ActivityTLStatusTable.Add(objActivityStatus);
                }
            }
            return ActivityTLStatusTable;
        }

        /// <summary>
        /// Returns true when no predecessor of ActivityID is marked NO in ATLList. Predecessors
        /// absent from the list count as YES through GetTimeLineStatus, and an activity with no
        /// incoming transitions returns true.
        /// </summary>
        private bool CheckActivityTimeLineStatus(XPathNavigator ProcessNav, List<ActivityTLStatus> ATLList, string ActivityID)
        {
            XPathNodeIterator PredActivityIDNIter = null;
            XPathNavigator PredActivityIDNav = null;
            PredActivityIDNIter = ProcessNav.Select("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID + "']/FROMACTIVITY/ACTIVITY/ACTIVITYID");
            TimeLineStatus Status = TimeLineStatus.YES;
            while (PredActivityIDNIter.MoveNext())
            {
                PredActivityIDNav = PredActivityIDNIter.Current;
                ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + PredActivityIDNav.Value + "']");
                Status = GetTimeLineStatus(ATLList, PredActivityIDNav.Value);
                if (Status == TimeLineStatus.NO)
                    return false;
            }
            if (Status != TimeLineStatus.YES)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Linear scan that returns the status of the first entry with a matching id, so when an id
        /// was requeued later in the list, the earlier entry decides. Ids not in the list report
        /// YES, meaning not pending.
        /// </summary>
        private TimeLineStatus GetTimeLineStatus(List<ActivityTLStatus> ATList, string ActivityID)
        {
            for (int ActInfoCount = 0; ActInfoCount < ATList.Count; ActInfoCount++)
            {
                if (ATList[ActInfoCount].ActivityID == ActivityID)
                    return ATList[ActInfoCount].Status;
            }
            return TimeLineStatus.YES;
        }

        /// <summary>
        /// Same scan as GetTimeLineStatus, but it returns the entry itself so its Status can be
        /// changed in place; null when the id is absent.
        /// </summary>
        private ActivityTLStatus GetActivityStatusObject(List<ActivityTLStatus> ATList, string ActivityID)
        {
            foreach (ActivityTLStatus ATLStatus in ATList)
            {
                if (ATLStatus.ActivityID == ActivityID)
                    return ATLStatus;
            }
            return null;
        }

        /// <summary>
        /// Writes the process-level totals: the sum of all durations in DurationTable and the
        /// latest date in DueDateTable, both also returned through the out parameters. The
        /// OMInterface message is the result. Example: durations 480 and 960 sum to 1440 for
        /// DURATION. Hashtable order does not matter, because only a sum and a maximum are taken.
        /// </summary>
        private string UpdateProcessDurationAndDueDate(string ProcessID, string ProcessInfoID, Hashtable DurationTable, Hashtable DueDateTable, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            IDictionaryEnumerator Durations = null;
            IDictionaryEnumerator DueDates = null;
            StringBuilder sb = null;
            string strOperationXML = null;
            string strErrMsg = null;
            OMInterface omw = null;
            OperationQueue opq = null;
            Operation op = null;
            long TotalDur = 0;
            DateTime MaxComparedate = new DateTime(1, 1, 1);
            DateTime ComputedDate = new DateTime(1, 1, 1);
            omw = new OMInterface(UserID, CurrentLanguage, TenantName);
            //Get total of all durations
            Durations = DurationTable.GetEnumerator();
            while (Durations.MoveNext())
            {
                // Every value must convert to a long, whether it is stored as a string or a
                // number, or Convert.ToInt64 throws.
                TotalDur += Convert.ToInt64(Durations.Value);
            }
            DueDates = DueDateTable.GetEnumerator();
            int i = 1;
            // The first value seeds the maximum and later ones are compared with it. An empty
            // table leaves the year-1 default, which is then written as the due date.
            while (DueDates.MoveNext())
            {
                if (i == 1)
                    MaxComparedate = (DateTime)DueDates.Value;
                else
                    ComputedDate = (DateTime)DueDates.Value;
                if (ComputedDate > MaxComparedate)
                    MaxComparedate = ComputedDate;
                i++;
            }
            sb = new StringBuilder(250);
            sb.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
				                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
				                                        <DUEDATE>
					                                        <DAY>" + MaxComparedate.Day + "</DAY><MONTH>" + MaxComparedate.Month + "</MONTH><YEAR>" + MaxComparedate.Year + "</YEAR></DUEDATE>", ProcessID);

            // The baseline end follows the new process due date only when
            // m_SetBaselineForCreateDeliverable is set.
            if (m_SetBaselineForCreateDeliverable)
                sb.AppendFormat(@"<BASEENDDATE>
                                                            <DAY>" + MaxComparedate.Day + "</DAY><MONTH>" + MaxComparedate.Month + "</MONTH><YEAR>" + MaxComparedate.Year + "</YEAR></BASEENDDATE>");

            // {0} and {1} are filled with ProcessInfoID and the total duration; ProcessID was
            // placed by the first format call.
            sb.AppendFormat(@"<PROCESS_INFORMATION TYPE='RELATION'>
					                                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
						                                        <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
						                                        <DURATION>{1}</DURATION>
					                                        </WORKFLOWPROCESSINFO>
				                                        </PROCESS_INFORMATION>
			                                        </WORKFLOWPROCESS>", ProcessInfoID, TotalDur.ToString());
            // The single ENTITY UPDATEDATA operation is wrapped by OperationQueue, whose Xml is
            // what Execute receives.
            op = new Operation("ENTITY", "UPDATEDATA");
            opq = new OperationQueue(false);
            op.AddParameter("INPUTXML", sb.ToString());
            opq.AddOperation(op);
            strOperationXML = opq.Xml;
            strErrMsg = omw.Execute(ref strOperationXML);
            // The out values are set after Execute, whatever message it returned.
            TotalProcessDuration = TotalDur.ToString();
            UpdatedProcessDueDate = MaxComparedate;
            return strErrMsg;
        }

        /// <summary>
        /// Works through ActivityTLStatusTable as a queue. Each NO entry gets a new start date, a
        /// due date and a saved update, and is marked YES. Its successors are then appended as NO
        /// so they are recalculated in turn. The first non-null message from
        /// UpdateActivityForTimeLine stops the walk and is returned. ActivityDueDateTable and
        /// ActivityDurationTable are updated only for ids they already contain.
        /// </summary>
        private string UpdateDependantActivities(XPathNavigator ProcessNav, string str_FilePath, ref List<ActivityTLStatus> ActivityTLStatusTable, ref Hashtable ActivityDueDateTable, ref Hashtable ActivityDurationTable)
        {

            string strPredActivityID = null;
            string strSubProcID = null;
            string strSubProcInfoID = null;
            string strTimeLineXML = null;
            XPathNavigator ActNav = null;
            XPathNavigator tempNav = null;
            XPathNavigator SubProcNav = null;
            XPathNodeIterator ActNIter = null;
            string strSubProcQry = null;
            string strErr = null;
            string strDuration = null;
            DateTime NextActivityPDate;
            DateTime ProcStDate;
            DateTime ProcDueDate;
            bool Locked = false;
            bool hasPredActivityStatus = false;
            string Islocked = null;
            string currentActivityId = null;
            ActivityTLStatus objActSatus = null;
            ActivityTLStatus actStatus = null;
            TimeLineStatus status = TimeLineStatus.NO;
            int year = 0;
            int month = 0;
            int day = 0;
            List<string> requeuedActivityIds = new List<string>();
            NextActivityPDate = DateTime.Today;
            ProcStDate = DateTime.Today;
            ProcDueDate = DateTime.Today;
            // The bound reads Count on every pass, so entries appended during the walk are
            // processed in the same call. An activity is handled when it is reached in the list,
            // without first checking whether all its predecessors are YES.
            for (int iCount = 0; iCount < ActivityTLStatusTable.Count; iCount++)
            {
                actStatus = ActivityTLStatusTable[iCount];


                if (actStatus.Status == TimeLineStatus.NO)
                {
                    ActNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + actStatus.ActivityID + "']");
                    // Any STARTDATELOCKED value other than the text 0 counts as locked; a missing
                    // node throws when Value is read.
                    Islocked = ActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value;
                    Locked = (Islocked == "0" ? false : true);

                    if (!Locked)
                    {
                        // Unlocked: the start date comes from the predecessor with the latest due
                        // date, and strPredActivityID receives that predecessor's id.
                        GetMaxDueDateFromPredecessors(ProcessNav, ActivityDueDateTable, actStatus.ActivityID, out ProcStDate, out strPredActivityID);
                        if (strPredActivityID != null)
                        {
                            tempNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + strPredActivityID + "']");
                            // The two-day offset is applied only after an ordinary predecessor.
                            // When GetMaxDueDateFromPredecessors falls back to the activity's own
                            // start date, strPredActivityID is null and the date is used unchanged.
                            if (tempNav.SelectSingleNode("STARTACTIVITY").Value.ToUpper() == "FALSE" && tempNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "FALSE")
                            {
                                // Two days are converted to a duration string, and GetDueDate adds
                                // it to the predecessor's due date, so the activity starts that
                                // offset after the latest predecessor finishes.
                                long lMinutes = ConvertDaysToMinutes(2);
                                NextActivityPDate = ProcStDate;
                                GetDueDate(NextActivityPDate, lMinutes.ToString(), out ProcStDate);
                            }
                        }
                    }
                    else
                    {
                        // A locked activity keeps the start date stored in its own STARTDATE.
                        year = Convert.ToInt32(ActNav.SelectSingleNode("STARTDATE/YEAR").Value);
                        month = Convert.ToInt32(ActNav.SelectSingleNode("STARTDATE/MONTH").Value);
                        day = Convert.ToInt32(ActNav.SelectSingleNode("STARTDATE/DAY").Value);
                        ProcStDate = new DateTime(year, month, day);
                    }
                    // see if this activity has a subprocess now
                    strSubProcQry = "SUBFLOWACTIVITY/WORKFLOWPROCESS";
                    // An activity holding a SUBFLOWACTIVITY/WORKFLOWPROCESS takes its timeline
                    // from that sub-process instead of its own duration.
                    SubProcNav = ActNav.SelectSingleNode(strSubProcQry);
                    if (SubProcNav != null)
                    {
                        strSubProcID = SubProcNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        // CalculateTimeLine_Ex computes the sub-process from ProcStDate and
                        // returns its total duration and due date, which become this activity's
                        // duration and due date.
                        CalculateTimeLine_Ex(strSubProcID, ProcStDate, null, false, str_FilePath, out strTimeLineXML, out strDuration, out ProcDueDate);
                        if (strErr == null)
                        {

                            strSubProcQry = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION";
                            SubProcNav = ActNav.SelectSingleNode(strSubProcQry);

                            if (SubProcNav != null)
                            {
                                strSubProcInfoID = SubProcNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                            }
                            strErr=UpdateActivityForTimeLine(actStatus.ActivityID, ProcStDate, ProcDueDate, strSubProcInfoID, strDuration, null, false, ActNav.SelectSingleNode("STATUS").Value);
                            if (strErr != null)
                                return strErr;

                            // Only existing keys are overwritten, so neither table gains new ids
                            // here.
                            if (ActivityDurationTable.ContainsKey(actStatus.ActivityID))
                                ActivityDurationTable[actStatus.ActivityID] = strDuration;
                            if (ActivityDueDateTable.ContainsKey(actStatus.ActivityID))
                                ActivityDueDateTable[actStatus.ActivityID] = ProcDueDate;
                            actStatus.Status = TimeLineStatus.YES;
                        }
                    }
                    else
                    {
                        // Check if this is an end activity                   
                        if (((ActNav.SelectSingleNode("ENDACTIVITY") != null)) && ActNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                        {
                            // End activities are saved with duration 0 and a due date equal to
                            // their start date.
                            strSubProcQry = "ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID";
                            SubProcNav = ActNav.SelectSingleNode(strSubProcQry);
                            if (SubProcNav != null)
                            {
                                strSubProcInfoID = SubProcNav.Value;
                            }
                            strErr=UpdateActivityForTimeLine(actStatus.ActivityID, ProcStDate, ProcStDate, strSubProcInfoID, "0", null, false, ActNav.SelectSingleNode("STATUS").Value);
                            if (strErr != null)
                                return strErr;
                            if (ActivityDueDateTable.ContainsKey(actStatus.ActivityID))
                                ActivityDueDateTable[actStatus.ActivityID] = ProcStDate;
                            actStatus.Status = TimeLineStatus.YES;
                        }
                        else
                        {
                            SubProcNav = ActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                            if (SubProcNav != null)
                            {
                                strSubProcInfoID = SubProcNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                            }
                            // A duration already in ActivityDurationTable wins over the DURATION
                            // in the process XML, so values set earlier in the walk or by the
                            // caller take effect.
                            strDuration = ActivityDurationTable.ContainsKey(actStatus.ActivityID) ? Convert.ToString(ActivityDurationTable[actStatus.ActivityID]) : ActNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                            // GetDueDate adds the duration string to the start date to give the
                            // due date, the same call that applies the two-day offset above.
                            GetDueDate(ProcStDate, strDuration, out ProcDueDate);
                            strErr = UpdateActivityForTimeLine(actStatus.ActivityID, ProcStDate, ProcDueDate, strSubProcInfoID, strDuration, null, false, ActNav.SelectSingleNode("STATUS").Value);
                            if (strErr != null)
                                return strErr;
                            if (ActivityDueDateTable.ContainsKey(actStatus.ActivityID))
                                ActivityDueDateTable[actStatus.ActivityID] = ProcDueDate;
                            actStatus.Status = TimeLineStatus.YES;
                        }
                    }
                    // Successors are the TOACTIVITY elements of transitions leaving this activity.
                    strSubProcQry = "PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + actStatus.ActivityID + "']/TOACTIVITY/ACTIVITY";
                    ActNIter = ProcessNav.Select(strSubProcQry);
                    while (ActNIter.MoveNext())
                    {
                        SubProcNav = ActNIter.Current;
                        currentActivityId = SubProcNav.SelectSingleNode("ACTIVITYID").Value;

                        // When GetActivtiyInfo returns false, the successor has no entry yet and
                        // is appended as NO.
                        hasPredActivityStatus = GetActivtiyInfo(ActivityTLStatusTable, currentActivityId);
                        if (!hasPredActivityStatus)
                        {
                            objActSatus = new ActivityTLStatus(currentActivityId, TimeLineStatus.NO);
                            ActivityTLStatusTable.Add(objActSatus);
                        }
                        else
                        {
                            status = GetTimeLineStatus(ActivityTLStatusTable, currentActivityId);
                            // A successor already marked YES is added again as NO, at most once
                            // per call, so that it is recomputed from the new dates. The first
                            // entry stays, so one id can appear in the list more than once.
                            if (status == TimeLineStatus.YES && !requeuedActivityIds.Contains(currentActivityId))
                            {
                                requeuedActivityIds.Add(currentActivityId);
                                objActSatus = new ActivityTLStatus(currentActivityId, TimeLineStatus.NO);
                                ActivityTLStatusTable.Add(objActSatus);
                            }
                        }
                    }
                }
            }
            // Reaching this point means no update returned a message.
            return strErr;
        }


        #endregion
    }
}
