/*
 * Computes start and due dates for the activities of a workflow process and builds the UPDATEDATA
 * request XML that writes those dates, durations and, optionally, baseline dates back through the
 * object manager. UpdateDependantActivities drains a queue of dependencies. For each dependant it
 * looks up the predecessors in the PROCESS_TRANSITION part of the process XML. It requeues the
 * entry until every predecessor is in the activity list, then dates the dependant from the
 * predecessor with the latest due date and appends it with Modified set.
 * UpdateProcessAndActivityDates serialises the process and every activity carrying that flag into
 * one transactional request. The m_SetBaselineForCreateDeliverable field decides, in every builder
 * here, whether BASESTARTDATE and BASEENDDATE are emitted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Xsl;
using System.Data;
using System.Xml.XPath;
using System.Resources;
using Welbeza.Framework;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Builds the update XML for the process dates and for the dates of all modified activities
        /// </summary>
        /// <param name="ActList">The activities of the process.</param>
        /// <param name="ProcessInstanceID">The workflow process id.</param>
        /// <param name="ProcessInfoID">The workflow process information id.</param>
        /// <param name="TotalProcessDuration">The total duration of the process.</param>
        /// <param name="ProcessStartDate">The start date of the process.</param>
        /// <param name="UpdatedProcessDueDate">The due date of the process.</param>
        /// <param name="str_ProcessStatus">The status of the process.</param>
        /// <returns>Returns the update XML string.</returns>
        private String UpdateProcessAndActivityDates(List<Activity> ActList, String ProcessInstanceID, String ProcessInfoID,
            String TotalProcessDuration, DateTime ProcessStartDate, DateTime UpdatedProcessDueDate,string str_ProcessStatus)
        {
            StringBuilder sbuilderUpdateXML = null;


            // The capacity of 500 is only an initial size; the builder grows as one OPERATION is
            // appended per modified activity.
            sbuilderUpdateXML = new StringBuilder(500);
            //Process information upddate for only maximum end date
            sbuilderUpdateXML.Append("<INPUTXML>\r\n" +
				                        "\t\t\t\t                        <OPERATION>\r\n" +
				                        "\t\t\t\t                        <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
				                        "\t\t\t\t                        <METHOD>UPDATEDATA</METHOD>\r\n" +
				                        "\t\t\t\t                        <PARAM Name='INPUTXML'>\r\n" +
					                        "\t\t\t\t\t                        <WORKFLOWPROCESS MODIFIED='TRUE'>\r\n" +
						                        "\t\t\t\t\t\t                        <WORKFLOWPROCESSID>" + ProcessInstanceID + "</WORKFLOWPROCESSID>");

            // The process start date is written only for a process whose status is NEW or DRAFT,
            // so a process already under way keeps its stored start date; a null or empty status
            // also skips it.
            if (!String.IsNullOrEmpty(str_ProcessStatus))
            {
                    // ToUpper makes the comparison case-insensitive, so "draft" and "Draft" both
                    // match.
                    if (str_ProcessStatus.ToUpper() == "NEW" || str_ProcessStatus.ToUpper() == "DRAFT")
                    {
                        sbuilderUpdateXML.Append("<STARTDATE>\r\n" +
								               "\t\t\t\t\t\t\t\t               <DAY>" + ProcessStartDate.Day + "</DAY><MONTH>" + ProcessStartDate.Month + "</MONTH><YEAR>" + ProcessStartDate.Year + "</YEAR></STARTDATE>");
                        // The baseline pair reuses the start date and the updated due date, so a
                        // fresh baseline always equals the current plan at the moment it is set.
                        if (m_SetBaselineForCreateDeliverable)
                            sbuilderUpdateXML.Append("<BASESTARTDATE>\r\n" +
								               "\t\t\t\t\t\t\t\t               <DAY>" + ProcessStartDate.Day + "</DAY><MONTH>" + ProcessStartDate.Month + "</MONTH><YEAR>" + ProcessStartDate.Year + "</YEAR></BASESTARTDATE>\r\n                                             <BASEENDDATE>\r\n" +
								               "\t\t\t\t\t\t\t\t               <DAY>" + UpdatedProcessDueDate.Day + "</DAY><MONTH>" + UpdatedProcessDueDate.Month + "</MONTH><YEAR>" + UpdatedProcessDueDate.Year + "</YEAR></BASEENDDATE>");
                    }
            }

            // DUEDATE is written for every process regardless of status. Dates are emitted as
            // unpadded integers from the DateTime parts, so day 5 of month 3 becomes
            // <DAY>5</DAY><MONTH>3</MONTH>. The process duration goes into the related
            // WORKFLOWPROCESSINFO record as the string it was passed in.
            sbuilderUpdateXML.Append("<DUEDATE>\r\n" +
						                       "\t\t\t\t\t\t\t\t\t       <DAY>" + UpdatedProcessDueDate.Day + "</DAY><MONTH>" + UpdatedProcessDueDate.Month + "</MONTH><YEAR>" + UpdatedProcessDueDate.Year + "</YEAR></DUEDATE>\r\n" +
				                        "\t\t\t\t                        <PROCESS_INFORMATION TYPE='RELATION'>\r\n" +
					                        "\t\t\t\t\t                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'><WORKFLOWPROCESSINFOID>" + ProcessInfoID + "</WORKFLOWPROCESSINFOID><DURATION>" + TotalProcessDuration + "</DURATION></WORKFLOWPROCESSINFO>\r\n" +
				                        "\t\t\t\t                        </PROCESS_INFORMATION>\r\n" +
			                        "\t\t\t                        </WORKFLOWPROCESS>\r\n" +
		                        "\t\t                        </PARAM>\r\n" +
		                        "\t\t                        </OPERATION>");


            // Each activity with Modified set adds one more OPERATION element after the process
            // OPERATION, so all updates share a single INPUTXML envelope.
            foreach (Activity AObj in ActList)
            {
                // Activities that were not touched by the date calculation produce no OPERATION,
                // which keeps their stored dates unchanged.
                if (AObj.Modified == true)
                {
                    sbuilderUpdateXML.Append("<OPERATION>\r\n" +
							                            "\t\t\t\t\t\t\t\t                            <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
							                            "\t\t\t\t\t\t\t\t                            <METHOD>UPDATEDATA</METHOD>\r\n" +
							                            "\t\t\t\t\t\t\t\t                            <PARAM Name='INPUTXML'>\r\n" +
								                            "\t\t\t\t\t\t\t\t\t                            <ACTIVITY MODIFIED='TRUE'>\r\n" +
									                            "\t\t\t\t\t\t\t\t\t\t                            <ACTIVITYID>" + AObj.ActivityID + "</ACTIVITYID>");
                    // The same NEW/DRAFT rule as for the process applies per activity, using the
                    // activity's own status rather than the process status.
                    if (!string.IsNullOrEmpty(AObj.Status))
                    {
                            if (AObj.Status.ToUpper() == "NEW" || AObj.Status.ToUpper() == "DRAFT")
                            {
                                sbuilderUpdateXML.Append("<STARTDATE>\r\n" +
									               "\t\t\t\t\t\t\t\t                               <DAY>" + AObj.StartDate.Day + "</DAY><MONTH>" + AObj.StartDate.Month + "</MONTH><YEAR>" + AObj.StartDate.Year + "</YEAR></STARTDATE>");
                                // For activities the baseline end is the activity's DueDate, and
                                // the baseline start is its StartDate.
                                if (m_SetBaselineForCreateDeliverable)
                                    sbuilderUpdateXML.Append("<BASESTARTDATE>\r\n" +
									               "\t\t\t\t\t\t\t\t                               <DAY>" + AObj.StartDate.Day + "</DAY><MONTH>" + AObj.StartDate.Month + "</MONTH><YEAR>" + AObj.StartDate.Year + "</YEAR></BASESTARTDATE>\r\n                                                        <BASEENDDATE>\r\n" +
					                                    "\t\t\t\t\t\t                                    <DAY>" + AObj.DueDate.Day + "</DAY><MONTH>" + AObj.DueDate.Month + "</MONTH><YEAR>" + AObj.DueDate.Year + "</YEAR></BASEENDDATE>");
                            }
                    }

                    // DUEDATE and the duration in the related ACTIVITYINFORMATION record are
                    // written for every modified activity, whatever its status.
                    sbuilderUpdateXML.Append("<DUEDATE>\r\n" +
							               "\t\t\t\t\t\t\t\t\t\t\t\t               <DAY>" + AObj.DueDate.Day + "</DAY><MONTH>" + AObj.DueDate.Month + "</MONTH><YEAR>" + AObj.DueDate.Year + "</YEAR></DUEDATE>\r\n" +
						                            "\t\t\t\t\t\t\t\t                            <ACTIVITY_INFORMATION TYPE='RELATION'>\r\n" +
						                            "\t\t\t\t\t\t\t\t                            <ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>" + AObj.ActivityInfoID + "</ACTIVITYINFORMATIONID><DURATION>" + AObj.Duration + "</DURATION></ACTIVITYINFORMATION>\r\n" +
						                            "\t\t\t\t\t\t\t\t                            </ACTIVITY_INFORMATION>\r\n" +
						                            "\t\t\t\t\t\t\t\t                            </ACTIVITY>\r\n" +
								                "\t\t\t\t\t\t                                </PARAM>\r\n" +
							                "\t\t\t\t\t\t                            </OPERATION>");
                }
            }

            // TRANSACTION TRUE closes the envelope after all operations, so the process update and
            // every activity update are submitted as one transaction. The string is only built
            // here; executing it is left to the caller.
            sbuilderUpdateXML.Append("<TRANSACTION>TRUE</TRANSACTION>\r\n" +
					                        "\t\t\t\t\t                        </INPUTXML>");

            return sbuilderUpdateXML.ToString();
        }


        /// <summary>
        /// Comparison delegate used by SortDueDates; it orders activities by ascending DueDate
        /// through DateTime.CompareTo, so equal dates compare as 0.
        /// </summary>
        private int CompareActivityDueDates(Activity AObj1, Activity AObj2)
        {
            return AObj1.DueDate.CompareTo(AObj2.DueDate);
        }

        private int CompareActivityEndDates(Activity AObj1, Activity AObj2)
        {
            return AObj1.DueDate.CompareTo(AObj2.ActualEndDate);
        }

        /// <summary>
        /// Collects the IDs of every activity with a transition into ActivityID as a
        /// semicolon-separated string. It also reports which of those predecessors has the latest
        /// due date. Both outputs stay null when the process has no PROCESS_TRANSITION node, when
        /// there is no incoming transition, or when any predecessor is not yet in ActivityList.
        /// </summary>
        private void GetPredecessorsAndActivityIDOfMaxDueDate(List<Activity> ActivityList, String ActivityID, XPathNavigator ProcessNav,
            out String PredecessorList, out String ActivityIDOfMaxDueDate)
        {

            XPathNavigator transitionNav = null;
            XPathNavigator predecessorActivityNav = null;
            XPathNavigator nav = null;
            XPathNodeIterator iter = null;
            StringBuilder sbPredecessorList = null;
            string xpath;
            Activity PredecessorActivity = null;
            Activity TempActivity = null;
            Activity[] ActivitiesArr = null;
            int TransitionCount;
            List<Activity> KeyList = null;

            // Out parameters must be assigned before any return, and the early return inside the
            // loop relies on these null defaults.
            PredecessorList = null;
            ActivityIDOfMaxDueDate = null;

            sbPredecessorList = new StringBuilder();            

            KeyList = new List<Activity>();
            // ProcessNav must be positioned on the process element, since the transitions are
            // selected relative to it.
            transitionNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

            if (transitionNav != null)
            {
                // XPath to find activities which transitions to curr Activity Instance
                xpath = "TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + ActivityID + "']/FROMACTIVITY/ACTIVITY";
                int k = 0;
                iter = transitionNav.Select(xpath);
                // The count is taken up front so the loop can tell which predecessor is the last
                // one and omit the separator after it.
                TransitionCount = iter.Count;
                k = 0;
                while (iter.MoveNext())
                {
                    nav = iter.Current;
                    // With three predecessors A, B and C, k runs 0, 1, 2; only k = 2 takes the
                    // else branch, producing "A;B;C" with no trailing semicolon.
                    if (k < TransitionCount - 1)
                    {
                        sbPredecessorList.AppendFormat("{0};", nav.SelectSingleNode("ACTIVITYID").Value);
                    }
                    else
                    {
                        sbPredecessorList.AppendFormat("{0}", nav.SelectSingleNode("ACTIVITYID").Value);
                    }
                    k++;

                    predecessorActivityNav = iter.Current;
                    String str_ActivityID = predecessorActivityNav.SelectSingleNode("ACTIVITYID").Value;

                    ActivityFilter oActFilter = new ActivityFilter(iter.Current.Value);
                    Predicate<Activity> fActivity = new Predicate<Activity>(oActFilter.FilterByActivityID);
                    PredecessorActivity = ActivityList.Find(fActivity);
                    // A predecessor found in the list is one whose dates are already known; the
                    // found object is the list's own instance, since a null check is used on it.
                    if (PredecessorActivity != null)
                    {
                        TempActivity = PredecessorActivity;                        
                        // new DateTime(1, 1, 1) is DateTime.MinValue, the default of an unset
                        // date. When the predecessor has a real actual end date, that date
                        // replaces its DueDate. The assignment changes the activity object held in
                        // ActivityList itself, so later sorting and serialisation see the actual
                        // end date.
                        if (TempActivity.ActualEndDate != new DateTime(1, 1, 1))
                        {
                            TempActivity.DueDate = TempActivity.ActualEndDate;
                        }
                        KeyList.Add(TempActivity);
                    }
                    else
                    {
                        // One missing predecessor abandons the whole lookup: both outputs stay
                        // null even if other predecessors were found, and the partial predecessor
                        // string is discarded.
                        return;
                    }

                }
                // KeyList is empty when no transition leads into ActivityID, and in that case
                // neither output is set.
                if (KeyList.Count > 0)
                {
                    // After the ascending sort the last element has the latest due date; for due
                    // dates on days 10, 12 and 11, the order becomes 10, 11, 12 and the activity
                    // due on day 12 is chosen.
                    SortDueDates(KeyList);
                    ActivitiesArr = KeyList.ToArray();
                    TempActivity = ActivitiesArr[ActivitiesArr.Length - 1];
                    ActivityIDOfMaxDueDate = TempActivity.ActivityID;
                    // The predecessor string is published only together with the max-due-date ID,
                    // so callers get both values or neither.
                    PredecessorList = sbPredecessorList.ToString();
                }

            }
        }

        /// <summary>
        /// Finds the activity with the ActivityID passed as parameter
        /// </summary>
        /// <param name="AObj">Activity to check</param>
        /// <param name="ActivityID">Activity id</param>
        /// <returns>Activity Found</returns>
        private static Activity FindActivityIDInList(Activity AObj, String ActivityID)
        {
            // The comparison is ordinal string equality, so IDs differing only in case or
            // whitespace do not match, and the method returns null instead of the activity.
            if (AObj.ActivityID == ActivityID)
            {
                return AObj;
            }

            return null;
        }

        /// <summary>
        /// Sorts the caller's list in place by ascending DueDate, so the caller's order changes.
        /// List.Sort is not stable, and activities with equal due dates may end up in any order.
        /// </summary>
        private void SortDueDates(List<Activity> ActList)
        {
            Comparison<Activity> cmp = null;

            cmp = new Comparison<Activity>(this.CompareActivityDueDates);
            ActList.Sort(cmp);
        }

        private void SortEndDates(List<Activity> ActList)
        {
            Comparison<Activity> cmp = null;

            cmp = new Comparison<Activity>(this.CompareActivityDueDates);
            ActList.Sort(cmp);
        }
        /// <summary>
        /// Handles a process in which every activity is placed on the process start date with zero
        /// duration. It derives the process due date from the process start and its stored
        /// duration, and writes process and activity dates in one request. The request is executed
        /// immediately through OMInterface rather than returned as XML.
        /// </summary>
        private String UpdateProcessWithOnlyStartAndEndActivity(XPathNavigator ProcessNav, DateTime ProcessStartDate,
                    out string Duration, out DateTime ProcessDueDate)
        {
            StringBuilder sbuilderUpdateXML = null;
            XPathNavigator transitionActivityNav = null;
            XPathNodeIterator iter;
            string ProcessInfoID;
            string outputXml = null;
            string inputXml;
            OMInterface objOm = null;

            sbuilderUpdateXML = new StringBuilder(400);
            // The out parameters get defaults first: the due date equals the start date and the
            // duration is "0" until the stored values are read.
            ProcessDueDate = ProcessStartDate;
            Duration = "0";
            // A WORKFLOWPROCESSINFOID node is required here, because .Value is read without a null
            // check.
            ProcessInfoID = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
            // A process without a stored DURATION keeps the "0" default, so its due date is
            // computed from a zero duration.
            if (ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
            {
                Duration = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
            }
            // The due date computed here feeds both the process DUEDATE and the BASEENDDATE of the
            // process and of every activity below.
            GetDueDate(ProcessStartDate, Duration, out ProcessDueDate);


            //Process information upddate 
            sbuilderUpdateXML.Append("<INPUTXML>\r\n" +
					                    "\t\t\t\t\t                    <OPERATION>\r\n" +
					                    "\t\t\t\t\t                    <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
					                    "\t\t\t\t\t                    <METHOD>UPDATEDATA</METHOD>\r\n" +
					                    "\t\t\t\t\t                    <PARAM Name='INPUTXML'>\r\n" +
						                    "\t\t\t\t\t\t                    <WORKFLOWPROCESS MODIFIED='TRUE'>\r\n" +
							                    "\t\t\t\t\t\t\t                    <WORKFLOWPROCESSID>" + ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value + "</WORKFLOWPROCESSID>\r\n" +
							                    "\t\t\t\t\t\t\t                    <STARTDATE>\r\n" +
								                    "\t\t\t\t\t\t\t\t                    <DAY>" + ProcessStartDate.Day + "</DAY>\r\n" +
								                    "\t\t\t\t\t\t\t\t                    <MONTH>" + ProcessStartDate.Month + "</MONTH>\r\n" +
								                    "\t\t\t\t\t\t\t\t                    <YEAR>" + ProcessStartDate.Year + "</YEAR>\r\n" +
							                    "\t\t\t\t\t\t\t                    </STARTDATE>\r\n" +
							                    "\t\t\t\t\t\t\t                    <DUEDATE>\r\n" +
								                    "\t\t\t\t\t\t\t\t                    <DAY>" + ProcessDueDate.Day + "</DAY>\r\n" +
								                    "\t\t\t\t\t\t\t\t                    <MONTH>" + ProcessDueDate.Month + "</MONTH>\r\n" +
								                    "\t\t\t\t\t\t\t\t                    <YEAR>" + ProcessDueDate.Year + "</YEAR>\t\t\t\t\t\r\n" +
							                    "\t\t\t\t\t\t\t                    </DUEDATE>");
            // Unlike UpdateProcessAndActivityDates, STARTDATE is written here with no NEW/DRAFT
            // status check, and the baseline depends only on m_SetBaselineForCreateDeliverable.
            if (m_SetBaselineForCreateDeliverable)
                sbuilderUpdateXML.Append("<BASESTARTDATE>\r\n" +
                                            "\t\t\t\t\t\t                    <DAY>" + ProcessStartDate.Day + "</DAY>\r\n" +
                                            "\t\t\t\t\t\t                    <MONTH>" + ProcessStartDate.Month + "</MONTH>\r\n" +
                                            "\t\t\t\t\t\t                    <YEAR>" + ProcessStartDate.Year + "</YEAR>\r\n" +
                                        "\t\t\t\t\t                    </BASESTARTDATE>\r\n" +
                                        "\t\t\t\t\t                    <BASEENDDATE>\r\n" +
                                            "\t\t\t\t\t\t                    <DAY>" + ProcessDueDate.Day + "</DAY>\r\n" +
                                            "\t\t\t\t\t\t                    <MONTH>" + ProcessDueDate.Month + "</MONTH>\r\n" +
                                            "\t\t\t\t\t\t                    <YEAR>" + ProcessDueDate.Year + "</YEAR>\r\n" +
                                        "\t\t\t\t\t                    </BASEENDDATE>");
            sbuilderUpdateXML.Append("<PROCESS_INFORMATION TYPE='RELATION'>\r\n" +
									                    "\t\t\t\t\t\t\t\t\t                    <WORKFLOWPROCESSINFO MODIFIED='TRUE'>\r\n" +
                                                            "                                                            <WORKFLOWPROCESSINFOID>" + ProcessInfoID + "</WORKFLOWPROCESSINFOID>\r\n" +
										                    "\t\t\t\t\t\t\t\t\t                        <DURATION>" + Duration + "</DURATION>\r\n" +
									                    "\t\t\t\t\t\t\t\t                    </WORKFLOWPROCESSINFO>\r\n" +
							                    "\t\t\t\t\t\t\t                    </PROCESS_INFORMATION>\r\n" +
						                    "\t\t\t\t\t\t                    </WORKFLOWPROCESS>\r\n" +
					                    "\t\t\t\t\t                    </PARAM>\r\n" +
				                    "\t\t\t\t                    </OPERATION>");



            // Every activity under PROCESS_ACTIVITY is updated, with no Modified flag or status
            // filter applied.
            iter = ProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY");
            while (iter.MoveNext())
            {
                transitionActivityNav = iter.Current;

                // Each activity gets the process start date as both its start and due date, which
                // is consistent with the zero DURATION written for it below.
                sbuilderUpdateXML.Append("<OPERATION>\r\n" +
							                            "\t\t\t\t\t\t\t                            <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
							                            "\t\t\t\t\t\t\t                            <METHOD>UPDATEDATA</METHOD>\r\n" +
							                            "\t\t\t\t\t\t\t                            <PARAM Name='INPUTXML'>\r\n" +
								                            "\t\t\t\t\t\t\t\t                            <ACTIVITY MODIFIED='TRUE'>\r\n" +
									                            "\t\t\t\t\t\t\t\t\t                            <ACTIVITYID>" + transitionActivityNav.SelectSingleNode("ACTIVITYID").Value + "</ACTIVITYID>\r\n" +
									                            "\t\t\t\t\t\t\t\t\t                            <STARTDATE>\r\n" +
										                            "\t\t\t\t\t\t\t\t\t\t                            <DAY>" + ProcessStartDate.Day + "</DAY>\r\n" +
										                            "\t\t\t\t\t\t\t\t\t\t                            <MONTH>" + ProcessStartDate.Month + "</MONTH>\r\n" +
										                            "\t\t\t\t\t\t\t\t\t\t                            <YEAR>" + ProcessStartDate.Year + "</YEAR>\r\n" +
									                            "\t\t\t\t\t\t\t\t\t                            </STARTDATE>\r\n" +
									                            "\t\t\t\t\t\t\t\t\t                            <DUEDATE>\r\n" +
										                            "\t\t\t\t\t\t\t\t\t\t                            <DAY>" + ProcessStartDate.Day + "</DAY>\r\n" +
										                            "\t\t\t\t\t\t\t\t\t\t                            <MONTH>" + ProcessStartDate.Month + "</MONTH>\r\n" +
										                            "\t\t\t\t\t\t\t\t\t\t                            <YEAR>" + ProcessStartDate.Year + "</YEAR>\r\n" +
									                            "\t\t\t\t\t\t\t\t\t                            </DUEDATE>");
                // The activity baseline ends on the process due date, not on the activity's own
                // due date, so the baseline spans the whole process.
                if (m_SetBaselineForCreateDeliverable)
                    sbuilderUpdateXML.Append("<BASESTARTDATE>\r\n" +
                                                        "\t\t\t\t\t\t                                        <DAY>" + ProcessStartDate.Day + "</DAY>\r\n" +
                                                        "\t\t\t\t\t\t                                        <MONTH>" + ProcessStartDate.Month + "</MONTH>\r\n" +
                                                        "\t\t\t\t\t\t                                        <YEAR>" + ProcessStartDate.Year + "</YEAR>\r\n" +
                                            "\t\t\t\t\t                                        </BASESTARTDATE>\r\n" +
                                            "\t\t\t\t\t                                        <BASEENDDATE>\r\n" +
                                                        "\t\t\t\t\t\t                                        <DAY>" + ProcessDueDate.Day + "</DAY>\r\n" +
                                                        "\t\t\t\t\t\t                                        <MONTH>" + ProcessDueDate.Month + "</MONTH>\r\n" +
                                                        "\t\t\t\t\t\t                                        <YEAR>" + ProcessDueDate.Year + "</YEAR>\r\n" +
                                            "\t\t\t\t\t                                        </BASEENDDATE>");
                // Each activity must have an ACTIVITYINFORMATIONID node, because .Value is read
                // without a null check.
                sbuilderUpdateXML.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n" +
						                            "\t\t\t\t\t\t\t\t\t\t                            <ACTIVITYINFORMATION MODIFIED='TRUE'>\r\n" +
                                                        "                                                                        <ACTIVITYINFORMATIONID>" + transitionActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value + "</ACTIVITYINFORMATIONID>\r\n" +
							                            "\t\t\t\t\t\t\t\t\t\t\t                            <DURATION>0</DURATION>\r\n" +
						                            "\t\t\t\t\t\t\t\t\t\t                            </ACTIVITYINFORMATION>\r\n" +
						                            "\t\t\t\t\t\t\t\t\t                            </ACTIVITY_INFORMATION>\r\n" +
						                            "\t\t\t\t\t\t\t\t                            </ACTIVITY>\r\n" +
						                            "\t\t\t\t\t\t\t\t                            </PARAM>\r\n" +
                                                 "\t\t\t\t\t\t\t\t                         </OPERATION>");
            }

            sbuilderUpdateXML.Append("<TRANSACTION>TRUE</TRANSACTION>\r\n" +
					                        "\t\t\t\t                        </INPUTXML>");
            inputXml = sbuilderUpdateXML.ToString();
            // outputXml is still null at this point and inputXml comes from ToString, so this
            // branch is taken whenever execution reaches it.
            if ((inputXml != null) && (outputXml == null))
            {
                // The object manager is created per call from the current user, language and
                // tenant of the base class.
                objOm = new OMInterface(UserID, CurrentLanguage, TenantName);
                outputXml = objOm.Execute(ref inputXml);
                if (outputXml != null)
                {
                    // Any non-null result from Execute is passed through PrepareErrorXML with
                    // Invalid_Xml and returned. A null result falls through and is returned as
                    // null.
                    outputXml = PrepareErrorXML(outputXml, ErrorCodes.Invalid_Xml, ErrorObjectType.None);
                    return outputXml;
                }
            }
            return outputXml;
        }


        /// <summary>
        /// Computes dates for dependant activities in dependency order. Each queue entry names an
        /// activity whose predecessors, read from the process transitions, must all already be in
        /// ActivityList. If one is missing, the entry goes to the back of the queue. Once all
        /// predecessors are present, the dependant is dated from the latest predecessor and
        /// appended to ActivityList with Modified set, so it can serve as a predecessor for later
        /// entries.
        /// </summary>
        private void UpdateDependantActivities(XPathNavigator ProcessNav, string str_FilePath, List<Activity> ActivityList, Queue<ActivityDependancy> ActivityDepQ)
        {
            String DependantActivityID;
            String xPath;
            XPathNavigator activityNav = null;
            XPathNavigator childActivityNav = null;
            XPathNavigator transitionNav = null;
            XPathNavigator dependantActivityNav;

            XPathNodeIterator depActIter = null;
            List<Activity> KeyList = null;
            Activity depacitivty = null;
            Activity OneActivity;
            Activity ActivityWithMaxEndDate;
            Activity[] ActivitiesArr;
            bool b_AddtoQueue = true;
            DateTime ActivityStartTime;
            DateTime ActivityEndTime;

            ActivityDependancy curActivityDependancyObj = null;

            // Activities and transitions are located once, before the loop; ProcessNav must
            // contain PROCESS_TRANSITION because Select is called on it without a null check.
            activityNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY");
            transitionNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");
            // The loop ends only when every dequeued entry has found all its predecessors in
            // ActivityList; requeued entries keep the loop running.
            while (ActivityDepQ.Count > 0)
            {
                // The flag is reset for each entry, because a previous entry may have cleared it
                // when it was requeued.
                b_AddtoQueue = true;
                curActivityDependancyObj = ActivityDepQ.Dequeue();
                KeyList = new List<Activity>();
                DependantActivityID = curActivityDependancyObj.DependantActivityID;

                // XPath to find activities which transitions to curr Activity Instance
                xPath = "TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='" + DependantActivityID + "']/FROMACTIVITY/ACTIVITY";

                // Each FROMACTIVITY/ACTIVITY node reached here is one direct predecessor of the
                // dependant activity.
                depActIter = transitionNav.Select(xPath);
                while (depActIter.MoveNext())
                {
                    childActivityNav = depActIter.Current;
                    String actID = childActivityNav.SelectSingleNode("ACTIVITYID").Value;

                    ActivityFilter oActFilter = new ActivityFilter(depActIter.Current.Value);
                    Predicate<Activity> fActivity = new Predicate<Activity>(oActFilter.FilterByActivityID);
                    // Lookup uses the ActivityFilter predicate built from the current node's
                    // string value.
                    depacitivty = ActivityList.Find(fActivity);

                    if (depacitivty != null)
                    {
                        OneActivity = depacitivty;                        

                        KeyList.Add(OneActivity);
                    }
                    else
                    {
                        //Predecessor not calculated yet. Hence adding the activity back to the Queue
                        ActivityDepQ.Enqueue(curActivityDependancyObj);
                        // The break stops scanning further predecessors; the entry has already
                        // been requeued, so it is reprocessed once others have been dated.
                        b_AddtoQueue = false;
                        break;
                    }
                }
                // Reached only when all predecessors were found; KeyList must then be non-empty,
                // so the dependant needs at least one incoming transition for the last-element
                // index below.
                if (b_AddtoQueue == true)
                {
                    // Ascending sort by DueDate puts the latest-finishing predecessor last.
                    SortDueDates(KeyList);
                    ActivitiesArr = KeyList.ToArray();
                    ActivityWithMaxEndDate = ActivitiesArr[ActivitiesArr.Length - 1];
                    // The dependant's own XML node supplies ENDACTIVITY, STATUS, DURATION and any
                    // subflow reference.
                    dependantActivityNav = activityNav.SelectSingleNode("ACTIVITY[ACTIVITYID='" + DependantActivityID + "']");

                    // An end activity takes the latest predecessor's start and due dates with
                    // duration "0", so the process finishes when that predecessor does.
                    if (dependantActivityNav != null && dependantActivityNav.SelectSingleNode("ENDACTIVITY").Value.ToUpper() == "TRUE")
                    {
                        depacitivty = new Activity(DependantActivityID, ActivityWithMaxEndDate.StartDate, ActivityWithMaxEndDate.DueDate, ActivityWithMaxEndDate.ActivityInfoID,
                                                     "0", dependantActivityNav.SelectSingleNode("STATUS").Value);
                    }
                    else if (dependantActivityNav != null)
                    {
                        // Two days are converted to minutes and used as an increment added to the
                        // latest predecessor's due date to give the dependant's start time.
                        long lDuration = ConvertDaysToMinutes(2); //Duration should be passed in minutes as it is a incremental duration

                        GetDueDate(ActivityWithMaxEndDate.DueDate, lDuration.ToString(),  out ActivityStartTime);

                        XPathNavigator subProcessIDNav;
                        string subProcessDuration;

                        // A SUBFLOWACTIVITY node marks an activity that runs a sub-process; its
                        // duration and end come from that process's own timeline.
                        subProcessIDNav = dependantActivityNav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");

                        if (subProcessIDNav != null)
                        {
                            // NewCalculateTimeLine is given the sub-process ID, the start time
                            // just derived and the file path, and returns the sub-process duration
                            // and end time used for this activity.
                            NewCalculateTimeLine(subProcessIDNav.Value, ActivityStartTime, str_FilePath, out subProcessDuration, out ActivityEndTime);
                            depacitivty = new Activity(DependantActivityID,
                            ActivityStartTime, ActivityEndTime,
                            ActivityWithMaxEndDate.ActivityInfoID, subProcessDuration, dependantActivityNav.SelectSingleNode("STATUS").Value);
                        }
                        else
                        {
                            // A plain activity ends at GetDueDate applied to its start time and
                            // its own stored DURATION string, and that same string is kept as its
                            // duration.
                            GetDueDate(ActivityStartTime, dependantActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value,
                           out ActivityEndTime);
                            depacitivty = new Activity(DependantActivityID,
                           ActivityStartTime, ActivityEndTime,
                           ActivityWithMaxEndDate.ActivityInfoID,
                           dependantActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value, dependantActivityNav.SelectSingleNode("STATUS").Value);
                        }
                    }

                    // Setting Modified marks the new entry for serialisation by
                    // UpdateProcessAndActivityDates, which writes only flagged activities.
                    depacitivty.Modified = true;                 

                    // Appending makes this activity visible to the ActivityList.Find lookups of
                    // queue entries that depend on it.
                    ActivityList.Add(depacitivty);
                }
            }

        }

        /// <summary>
        /// Predicate for FindAll that selects activities with Modified set.
        /// </summary>
        private bool GetActivity_ModifiedFlagValue(Activity AObj)
        {
            return AObj.Modified;
        }
        
        private void GetModifiedActivities(List<Activity> ActList)
        {
            Predicate<Activity> selectByModified = null;

            selectByModified = new Predicate<Activity>(GetActivity_ModifiedFlagValue);
            ActList.FindAll(selectByModified);
        }

        /// <summary>
        /// Linear scan that returns true as soon as any entry's ActivityID equals
        /// SuccessorActivityID, and false for an empty list or no match.
        /// </summary>
        private bool GetActivtiyInfo(List<ActivityTLStatus> ActivityStatusList,  String SuccessorActivityID)
        {
            for (int ctr = 0; ctr < ActivityStatusList.Count; ctr++)
            {
                if (ActivityStatusList[ctr].ActivityID== SuccessorActivityID)
                    return true;               
            }
            return false;
        }
    }
}
