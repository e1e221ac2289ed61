/*
 * Calculates planned start and due dates for every activity of a workflow process held in XML,
 * creates process instances from a process definition, and updates a stored process duration. The
 * timeline pass starts at the start activity and visits successors breadth-first through the
 * PROCESS_TRANSITION records, anchoring each activity on the dates of an already placed
 * predecessor. It recurses into subflow processes and writes the resulting dates back through
 * OMInterface. All three public methods build OMInterface from the base class's UserID,
 * CurrentLanguage and TenantName and return an error string, null meaning success. Exceptions are
 * serialized as ALError XML, logged and returned. XPathStringLiteral quotes every id that is
 * spliced into an XPath query.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security;
using Welbeza.Diagnostic;
using Welbeza.Framework;

using Welbeza.Services.Engines;
using Welbeza.Services.Engines.NotificationEngine;
#region Namespace Description
/// WhatsInIt:
/// This dll contains method to manage processes and related events.
/// Methods:
/// 1. NewCalculateTimeLine_ForCreateDeliverable.
/// </summary>
#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// <Description> Has various functionality related to process management. </Description>
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// <Description> Calculates timeline for all the activities within a process depending on the process input field. </Description>
        /// </summary>
        public string NewCalculateTimeLine_ForCreateDeliverable(string ProcessInstanceID, DateTime StartDate, XPathNavigator ProcessNav
                                                               , out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            #region Variables Declaration
            // The navigator fields below are reused for each activity visited; none keeps a
            // meaning across loop iterations except where noted.
            XPathNavigator processActNav = null;
            XPathNavigator actNav = null;
            XPathNavigator startDateNav = null;
            XPathNavigator dueDateNav = null;
            XPathNavigator transNav = null;
            XPathNavigator transItemNav = null;
            XPathNavigator actEndDateNav = null;
            XPathNavigator actStateNav = null;
            XPathNavigator subflowNav = null;
            XPathNodeIterator transNodeIter = null;
            string newXML = null;
            string err = null;
            StringBuilder stBuilder = null;
            string processInfoId = null;
            string actinformationid = null;
            string startActivityId = null;
            string activityId = null;
            string actDuration = null;
            string actState = null;
            string depActState = null;
            string endActivity = null;
            string predecessorIdList = null;
            string transId = null;
            string processState = null;
            string maxDueDateActID = null;

            // Holds the split predecessor list of the activity being visited; empty parts, such as
            // those from a trailing separator, are skipped when checked.
            string[] aryDepId = null;

            // Activities whose dates are fully computed, in the order they were placed; after
            // SortDueDates the last element supplies the process due date.
            List<Activity> lstAct = null;
            Activity[] actDetail = null;
            Activity ActEntity = null;
            Activity ActUpdated = null;
            // Non-generic queue of activity ids still to visit in the breadth-first walk; the same
            // id can be queued several times when several transitions lead to it.
            Queue queue = null;
            // Ids already visited, used both to visit each activity once and as the set of
            // predecessors that count as reached.
            Hashtable ht = null;
            bool isStartSuccessor = false;
            bool availDepStatus = true;
            bool isSubflow = false;
            bool flgModified = false;
            bool isStartDateLocked = false;
            OMInterface om = null;

            DateTime actStartDate;
            // 1/1/1 is used throughout as the "no actual end date" value stored on an Activity.
            DateTime actActualEndDate = new DateTime(1, 1, 1);
            DateTime actPlannedEndDate;
            DateTime depActDueDate;
            DateTime depPlannedStartDate;
            DateTime depPlannedEndDate;
            DateTime xmlStartDate;

            // Sum of the durations of visited activities other than end activities and subflows,
            // plus the totals returned by each subflow's recursive call.
            long totalprocessDur = 0;
            int day; int month; int year;

            // Activities that could not be dated during the walk, because a predecessor was not
            // yet reached or the anchoring predecessor was itself deferred; they are handed to
            // UpdateDependantActivities after the walk.
            Queue<ActivityDependancy> qActDependency = null;
            ActivityDependancy actDependency = null;

            ALError objError = null;
            #endregion  
            try
            {
                // UpdatedProcessDueDate must be assigned before any return, including the early
                // return for a start-and-end-only process.
                UpdatedProcessDueDate = new DateTime();
                depPlannedEndDate = new DateTime();
                actActualEndDate = new DateTime(1, 1, 1);
                lstAct = new List<Activity>();

                qActDependency = new Queue<ActivityDependancy>();
                // This instance is replaced before the final write below, so the write always uses
                // a freshly built OMInterface.
                om = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                totalprocessDur = 0;
                // ProcessNav is repointed from whatever navigator the caller passed to the
                // WORKFLOWPROCESSID element below it whose text equals the instance id, then moved
                // up to its WORKFLOWPROCESS element. The descendant axis lets a subflow call pass
                // the SUBFLOWACTIVITY's WORKFLOWPROCESS node. With no match the navigator is null
                // and the next call throws, ending in the catch block.
                ProcessNav = ProcessNav.SelectSingleNode("descendant::WORKFLOWPROCESSID[text()= " + XPathStringLiteral(ProcessInstanceID) + "]");
                ProcessNav.MoveToParent();
                // The process status picks between recomputing the timeline and just reporting the
                // stored duration and actual end date.
                processState = ProcessNav.SelectSingleNode("STATUS").Value;

                //If process is already completed ignore the updation.
                if (processState.ToUpper() != "COMPLETED" && processState.ToUpper() != "CANCELLED")
                {
                    #region Process Updation
                    processState = ProcessNav.SelectSingleNode("STATUS").Value;

                    // The WORKFLOWPROCESSINFO id is needed later to address the process
                    // information record in the update XML.
                    processInfoId = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
                    //Added to consider locked start date.
                    isStartDateLocked = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED").Value == "0" ? false : true;

                    processActNav = ProcessNav.SelectSingleNode("PROCESS_ACTIVITY");

                    #region Start Date
                    // Convert.ToInt32 throws on empty or non-numeric parts, and the DateTime
                    // constructor throws on impossible dates such as month 13; both end in the
                    // catch block.
                    year = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/YEAR").Value);
                    month = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/MONTH").Value);
                    day = Convert.ToInt32(ProcessNav.SelectSingleNode("STARTDATE/DAY").Value);
                    xmlStartDate = new DateTime(year, month, day);

                    //Will be true when a new process is being created or when the start date is locked.
                    if (StartDate.Equals(new DateTime(1, 1, 1)) || isStartDateLocked)
                        StartDate = xmlStartDate;
                    #endregion

                    // With exactly two ACTIVITY children the early return happens only when the
                    // process has a non-empty DUEDATE; otherwise the general walk below still
                    // runs.
                    if (processActNav.Select("ACTIVITY").Count == 2)//Process has only start and end activity, hence no need for performing any calculation.
                    {
                        #region Process has only start and end activities

                        dueDateNav = ProcessNav.SelectSingleNode("DUEDATE");
                        if (dueDateNav != null && dueDateNav.HasChildren)
                        {
                            year = Convert.ToInt32(dueDateNav.SelectSingleNode("YEAR").Value);
                            month = Convert.ToInt32(dueDateNav.SelectSingleNode("MONTH").Value);
                            day = Convert.ToInt32(dueDateNav.SelectSingleNode("DAY").Value);
                            DateTime plannedDueDate = new DateTime(year, month, day);
                            //We need to update start and end date of process in case of change in duration of process, as start and end activities of process have duration 0. Hence passing due date as plannedenddate for end activity and start date as plannedstartdate for start activity.
                            err = UpdateProcessWithOnlyStartAndEndActivity(ProcessNav, StartDate, out TotalProcessDuration, out UpdatedProcessDueDate);
                            return err;
                        }
                        #endregion
                    }

                    //Get Process Transitions.
                    transNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

                    #region Gets Start Activity Node
                    //Get start activity for process.
                    actNav = processActNav.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']");

                    if (actNav != null)
                    {
                        startActivityId = actNav.SelectSingleNode("ACTIVITYID").Value;
                        startDateNav = actNav.SelectSingleNode("STARTDATE");
                        dueDateNav = actNav.SelectSingleNode("DUEDATE");

                        //Get Details of Activity
                        actStateNav = actNav.SelectSingleNode("STATUS");
                        // The start activity's STARTDATE parts are read without a HasChildren
                        // check, unlike other activities, so a start activity without them throws.
                        day = Convert.ToInt32(startDateNav.SelectSingleNode("DAY").Value);
                        month = Convert.ToInt32(startDateNav.SelectSingleNode("MONTH").Value);
                        year = Convert.ToInt32(startDateNav.SelectSingleNode("YEAR").Value);
                        actStartDate = new DateTime(year, month, day);
                        // The caller's (or the locked stored) start date always overrides the
                        // start activity's own stored date.
                        if (StartDate != actStartDate)
                        {
                            actStartDate = StartDate;
                        }

                        // The start activity is treated as having zero duration, so its planned
                        // end equals its start whatever its stored DURATION holds.
                        actPlannedEndDate = actStartDate;

                        actinformationid = actNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                        actDuration = actNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;
                        // From here on isStartDateLocked holds the activity's own flag; the
                        // process-level flag only affected the choice of StartDate above.
                        isStartDateLocked = actNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0" ? false : true;
                        actDuration = "0";

                        //New activities are marked as modified unless their start date is locked.
                        if ((actStateNav.Value.ToUpper() == "NEW" || actStateNav.Value.ToUpper() == "DRAFT") && !isStartDateLocked)
                        {
                            flgModified = true;
                        }
                        else
                        {
                            flgModified = false;
                        }

                        // Only completed or cancelled activities with a non-empty ACTUALENDDATE
                        // get a real actual end date; otherwise the 1/1/1 value stays.
                        if (actStateNav.Value.ToUpper() == "COMPLETED" || actStateNav.Value.ToUpper() == "CANCELLED")
                        {
                            actEndDateNav = actNav.SelectSingleNode("ACTUALENDDATE");
                            if (actEndDateNav != null && actEndDateNav.HasChildren)
                            {
                                day = Convert.ToInt32(actEndDateNav.SelectSingleNode("DAY").Value);
                                month = Convert.ToInt32(actEndDateNav.SelectSingleNode("MONTH").Value);
                                year = Convert.ToInt32(actEndDateNav.SelectSingleNode("YEAR").Value);
                                actActualEndDate = new DateTime(year, month, day);
                            }
                        }


                        //Create activity Object.
                        ActEntity = new Activity(startActivityId, actStartDate, actPlannedEndDate, actActualEndDate, actinformationid, actDuration, actStateNav.Value);
                        ActEntity.Modified = flgModified;

                        lstAct.Add(ActEntity);
                        ht = new Hashtable();
                        // Seeding the visited set with the start activity stops it being revisited
                        // and lets it count as a reached predecessor.
                        ht.Add(startActivityId, true);

                        if (transNav != null)
                        {
                            //Get first-level descendants of the start activity
                            transNodeIter = transNav.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID=" + XPathStringLiteral(startActivityId) + "]");
                            if (transNodeIter.Count > 0)
                            {
                                queue = new Queue();
                                // Collects the ids of the start activity's direct successors so
                                // that each one can later skip the predecessor lookup.
                                StringBuilder sbTransIds = new StringBuilder();
                                //Loop through descendants
                                while (transNodeIter.MoveNext())
                                {
                                    transItemNav = transNodeIter.Current;
                                    transId = transItemNav.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                    queue.Enqueue(transId);
                                    sbTransIds.AppendFormat(";{0}", transId);
                                }
                                // The separators wrap every id, so successors A and AB give
                                // ";A;AB;" and testing for ";A;" cannot match inside ";AB;".
                                sbTransIds.Append(";");
                                string totalTransIds = sbTransIds.ToString();
                                if (queue.Count > 0)
                                {
                                    // Successors are enqueued as each activity is visited, so the
                                    // loop ends once every activity reachable from the start has
                                    // been dequeued.
                                    while (queue.Count > 0)
                                    {
                                        activityId = (string)queue.Dequeue();
                                        isSubflow = false;
                                        // Per-activity flags are reset here so one activity's
                                        // subflow or modified state does not carry into the next.
                                        flgModified = false;
                                        // An activity is processed only the first time it is
                                        // dequeued; it is marked visited even if it is deferred
                                        // below, so it is not retried in this loop.
                                        if (!ht.ContainsKey(activityId))
                                        {
                                            ht.Add(activityId, true);
                                            #region Start--To Activity
                                            // A transition that points at an activity id absent
                                            // from PROCESS_ACTIVITY leaves actNav null and throws
                                            // into the catch block.
                                            actNav = processActNav.SelectSingleNode("ACTIVITY[ACTIVITYID/text()=" + XPathStringLiteral(activityId) + "]");
                                            dueDateNav = actNav.SelectSingleNode("DUEDATE");
                                            actState = actNav.SelectSingleNode("STATUS").Value;
                                            actEndDateNav = actNav.SelectSingleNode("ACTUALENDDATE");

                                            startDateNav = actNav.SelectSingleNode("STARTDATE");
                                            // When STARTDATE is empty actStartDate keeps the
                                            // previous activity's value, but it is only read later
                                            // under this same HasChildren condition.
                                            if (startDateNav != null && startDateNav.HasChildren)
                                            {
                                                day = Convert.ToInt32(startDateNav.SelectSingleNode("DAY").Value);
                                                month = Convert.ToInt32(startDateNav.SelectSingleNode("MONTH").Value);
                                                year = Convert.ToInt32(startDateNav.SelectSingleNode("YEAR").Value);
                                                actStartDate = new DateTime(year, month, day);
                                            }

                                            // A nested WORKFLOWPROCESSID marks the activity as a
                                            // subflow; subflowNav is kept because the recursive
                                            // call starts from it.
                                            subflowNav = actNav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                            if (subflowNav != null)
                                                isSubflow = true;
                                            isStartDateLocked = actNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED").Value == "0" ? false : true;
                                            //Condition added to traverse subprocess.
                                            if (actState.ToUpper() == "NEW" || actState.ToUpper() == "DRAFT" || isSubflow || !dueDateNav.HasChildren || !isStartDateLocked)
                                            {
                                                if (actState.ToUpper() != "COMPLETED" && actState.ToUpper() != "CANCELLED")
                                                    flgModified = true;
                                            }

                                            actinformationid = actNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                                            // ENDACTIVITY is compared case-insensitively against
                                            // TRUE and FALSE below, so other values match neither
                                            // test.
                                            endActivity = actNav.SelectSingleNode("ENDACTIVITY").Value;//endactivity.
                                            actDuration = actNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").Value;

                                            //Calculate Total PreDuration. - This will be the summation of all the activities durations on which the current activity depends.
                                            if (endActivity.ToUpper() != "TRUE" & !isSubflow)
                                                totalprocessDur += Convert.ToInt64(actDuration);

                                            //Get links to dependant activities
                                            transNodeIter = transNav.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID=" + XPathStringLiteral(activityId) + "]");
                                            while (transNodeIter.MoveNext())
                                            {
                                                transItemNav = transNodeIter.Current;
                                                transId = transItemNav.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;
                                                queue.Enqueue(transId);
                                            }
                                            #endregion

                                            //Start--Dependant Activity
                                            //Check whether current activity is a direct successor of the start activity by searching
                                            //current activity in all the transitions stored(transId) from the start activity.
                                            //if so no need to query for predecessors.
                                            isStartSuccessor = totalTransIds.Contains(";" + activityId + ";");
                                            // Direct successors of the start activity anchor on
                                            // the start activity and skip the predecessor lookup.
                                            if (!isStartSuccessor)
                                            {
                                                //GetPredecessorsAndActivityIDOfMaxDueDate querys xpath and finds is any predecessors avaialble in the process
                                                GetPredecessorsAndActivityIDOfMaxDueDate(lstAct, activityId, ProcessNav, out predecessorIdList, out maxDueDateActID);

                                                // predecessorIdList is a ";"-separated list of predecessor
                                                // IDs; empty parts are ignored. Every predecessor
                                                // must already be in ht. A missing one, or no list
                                                // at all, defers this activity.
                                                if (predecessorIdList != null && predecessorIdList != "")
                                                {
                                                    //Check whether all dependancies of current activity are submitted
                                                    aryDepId = predecessorIdList.Split(';');
                                                    availDepStatus = true;

                                                    for (int i = 0; i < aryDepId.Length; i++)
                                                    {
                                                        if (aryDepId[i] != "" && !ht.ContainsKey(aryDepId[i]))
                                                        {
                                                            availDepStatus = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    availDepStatus = false;
                                                }
                                            }
                                            else
                                            {
                                                // The start activity is the anchor for its direct
                                                // successors.
                                                maxDueDateActID = startActivityId;
                                            }

                                            //If all dependancies are submitted
                                            if (availDepStatus)
                                            {
                                                // Finds the anchor among the placed activities; it
                                                // is absent when the anchor was visited but
                                                // deferred, which defers this activity too.
                                                ActivityFilter actfilter = new ActivityFilter(maxDueDateActID);
                                                Predicate<Activity> activityFinder = null;

                                                activityFinder = actfilter.FilterByActivityID;
                                                ActEntity = lstAct.Find(activityFinder);

                                                if (ActEntity != null)
                                                {
                                                    // The anchor's status is read from the XML rather
                                                    // than from the Activity object, and decides which
                                                    // of its dates to build on.
                                                    depActState = processActNav.SelectSingleNode("ACTIVITY[ACTIVITYID=" + XPathStringLiteral(ActEntity.ActivityID) + "]/STATUS").Value;
                                                    if (depActState.ToUpper() == "COMPLETED" || depActState.ToUpper() == "CANCELLED")
                                                    {
                                                        // A finished anchor contributes its actual end date;
                                                        // an unfinished one contributes its planned due
                                                        // date.
                                                        depActDueDate = ActEntity.ActualEndDate;
                                                    }
                                                    else
                                                    {
                                                        depActDueDate = ActEntity.DueDate;
                                                    }

                                                    //if the startdate is locked then the activity duration, lead time and
                                                    //lag time will be applied to the starting date.
                                                    //Hence the check is made on the start date lock flag

                                                    if (isStartDateLocked && startDateNav != null && startDateNav.HasChildren)
                                                    {
                                                        depPlannedStartDate = actStartDate;
                                                    }
                                                    else if (!isStartSuccessor && endActivity.ToUpper() == "FALSE")
                                                    {
                                                        // The gap is the value of ConvertDaysToMinutes(2),
                                                        // passed to GetDueDate as a duration string in the
                                                        // same slot that activity durations use.
                                                        long timeDiff = ConvertDaysToMinutes(2);
                                                        GetDueDate(depActDueDate, timeDiff.ToString(), out depPlannedStartDate);
                                                    }
                                                    else
                                                    {
                                                        depPlannedStartDate = depActDueDate;
                                                    }

                                                    // Both non-end branches compute the end the same
                                                    // way: start plus the stored duration through
                                                    // GetDueDate, or the start itself when the duration
                                                    // is "0"; end activities fall through to the last
                                                    // branch and end on their start date.
                                                    if (!isStartSuccessor && endActivity.ToUpper() == "FALSE")
                                                    {
                                                        if (actDuration != "" || actDuration != null)
                                                        {
                                                            if (actDuration != "0")
                                                            {
                                                                GetDueDate(depPlannedStartDate, actDuration, out depPlannedEndDate);
                                                            }
                                                            else
                                                            {
                                                                depPlannedEndDate = depPlannedStartDate;
                                                            }
                                                        }
                                                    }
                                                    //If the activity is end activity then plannedduedate will be equal to plannedstartdate.
                                                    else if (endActivity.ToUpper() == "FALSE")
                                                    {
                                                        if (actDuration != "0")
                                                        {
                                                            GetDueDate(depPlannedStartDate, actDuration, out depPlannedEndDate);
                                                        }
                                                        else
                                                        {
                                                            depPlannedEndDate = depPlannedStartDate;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        depPlannedEndDate = depPlannedStartDate;
                                                    }

                                                    // The subflow's timeline is computed from this
                                                    // activity's planned start; the recursive call
                                                    // writes the subflow's own dates before returning
                                                    // and fills the two out parameters, which are only
                                                    // temporaries here and are overwritten before this
                                                    // method returns.
                                                    if (isSubflow)//Condition added to traverse subprocess.
                                                    {
                                                        string subProcessInstanceId = null;
                                                        subProcessInstanceId = subflowNav.Value;
                                                        // Moving up to the subflow's WORKFLOWPROCESS element
                                                        // makes its WORKFLOWPROCESSID a descendant, which is
                                                        // what the recursive call searches for.
                                                        subflowNav.MoveToParent();
                                                        err = NewCalculateTimeLine_ForCreateDeliverable(subProcessInstanceId, depPlannedStartDate, subflowNav, out TotalProcessDuration, out UpdatedProcessDueDate);
                                                        if (err != null)
                                                        {
                                                            // A subflow error stops the walk at once, and
                                                            // nothing of the parent process is written.
                                                            return err;
                                                        }
                                                        // The subflow's total duration replaces the
                                                        // activity's own duration and its due date becomes
                                                        // the activity's planned end.
                                                        actDuration = TotalProcessDuration;
                                                        totalprocessDur += Convert.ToInt64(TotalProcessDuration);//subflowprocessdurartion
                                                        depPlannedEndDate = UpdatedProcessDueDate;
                                                    }

                                                    //Consider only submitted activites to calculate time line.
                                                    if (actState.ToUpper() == "COMPLETED" || actState.ToUpper() == "CANCELLED")
                                                    {
                                                        if (actEndDateNav != null && actEndDateNav.HasChildren)
                                                        {
                                                            day = Convert.ToInt32(actEndDateNav.SelectSingleNode("DAY").Value);
                                                            month = Convert.ToInt32(actEndDateNav.SelectSingleNode("MONTH").Value);
                                                            year = Convert.ToInt32(actEndDateNav.SelectSingleNode("YEAR").Value);
                                                            actActualEndDate = new DateTime(year, month, day);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Resetting to 1/1/1 stops an actual end date read
                                                        // for an earlier activity from being stored on this
                                                        // one.
                                                        actActualEndDate = new DateTime(1, 1, 1);
                                                    }

                                                    //Create activity Object.
                                                    ActUpdated = new Activity(activityId, depPlannedStartDate, depPlannedEndDate, actActualEndDate, actinformationid, actDuration, actState);
                                                    ActUpdated.Modified = flgModified;

                                                    //Add Activity detail to structure
                                                    lstAct.Add(ActUpdated);
                                                }
                                                else
                                                {
                                                    // The deferred record keeps the anchor id so
                                                    // UpdateDependantActivities can date the activity
                                                    // once the anchor has been placed.
                                                    actDependency = new ActivityDependancy(activityId, maxDueDateActID, actinformationid, actDuration, actState);
                                                    qActDependency.Enqueue(actDependency);
                                                }
                                            }
                                            else
                                            {
                                                actDependency = new ActivityDependancy(activityId, maxDueDateActID, actinformationid, actDuration, actState);
                                                qActDependency.Enqueue(actDependency);
                                            }
                                        }
                                    }

                                    // Deferred activities are resolved only after the walk, when
                                    // every reachable activity has either been placed in lstAct or
                                    // queued here.
                                    if (qActDependency.Count > 0)
                                        UpdateDependantActivities(ProcessNav, null, lstAct, qActDependency);

                                    //To sort Activitys incase of change in Duration.
                                    if (processState.ToUpper() != "COMPLETED" && processState.ToUpper() != "CANCELLED")
                                        SortDueDates(lstAct);
                                }
                            }
                        }
                    }
                    #endregion

                    //Update end date and process XMLs
                    //Get due date of the last activity from lstAct.
                    actDetail = lstAct.ToArray();
                    UpdatedProcessDueDate = actDetail[actDetail.Length - 1].DueDate;

                    TotalProcessDuration = null;
                    TotalProcessDuration = totalprocessDur.ToString();

                    // Builds the update request from the placed activities, the duration total,
                    // the start date and the new due date; a null result means there is nothing to
                    // write and err stays null.
                    newXML = UpdateProcessAndActivityDates(lstAct, ProcessInstanceID, processInfoId, TotalProcessDuration, StartDate, UpdatedProcessDueDate, processState);
                    if (newXML != null)
                    {
                        om = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                        // newXML is passed by ref, and an error from this write is wrapped as an
                        // UnableUpdateProcessDuration error.
                        err = om.Execute(ref newXML);

                        if (err != null)
                        {
                            err = PrepareErrorXML(err, ErrorCodes.UnableUpdateProcessDuration, ErrorObjectType.EntityObject);
                            return err;
                        }
                    }

                    return err;
                    #endregion
                }
                //Returns total process duration and process end date.
                else
                {
                    // A completed or cancelled process is not recomputed; the stored duration is
                    // returned, and the due date is the actual end date when one is present,
                    // otherwise a default DateTime.
                    TotalProcessDuration = ProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                    actEndDateNav = ProcessNav.SelectSingleNode("ACTUALENDDATE");
                    if (actEndDateNav != null && actEndDateNav.HasChildren)
                    {
                        day = Convert.ToInt32(actEndDateNav.SelectSingleNode("DAY").Value);
                        month = Convert.ToInt32(actEndDateNav.SelectSingleNode("MONTH").Value);
                        year = Convert.ToInt32(actEndDateNav.SelectSingleNode("YEAR").Value);
                        UpdatedProcessDueDate = new DateTime(year, month, day);
                    }
                }
                return err;
            }
            catch (Exception ex)
            {
                // The error records the process id, is logged per tenant and returned; the out
                // values are reset so callers, including a parent's recursive call, receive a null
                // duration and a default date along with the error text.
                stBuilder = new StringBuilder(10);
                stBuilder.Append("ProcessID = " + ProcessInstanceID);
                objError = new ALError(ErrorCodes.UnableUpdateProcessDuration,
                    "Exception in NewCalculateTimeLine_ForCreateDeliverable().",
                    ErrorObjectType.EntityObject,
                    "Entity",
                    ErrorType.SystemError,
                    ex,
                    stBuilder.ToString());
                newXML = objError.Serialize();

                ExceptionTracing.LogError(base.TenantName, newXML);
                UpdatedProcessDueDate = new DateTime();
                TotalProcessDuration = null;

                return newXML;
            }
        }

        /// <summary>
        /// Loads the process definition, builds and sends a transactional create request for the
        /// new process instance, optionally stamps a notification event, and when InstantiateRDF is
        /// set writes back the relevant data fields with the generated keys. ProcessInstanceXML
        /// receives the created process XML, and XpdlDoc the loaded definition document.
        /// </summary>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID
            , bool InstantiateRDF, string str_SolutionName, out XmlDocument XpdlDoc
            , ref string InputXML, out string ProcessInstanceXML)
        {
            #region Variables
            XmlDocument InputXMlDoc = null;
            XPathDocument sourceDoc = null;
            string XpdlXml = null;
            string availRelDataFields = null;
            string newXML = null;
            string RDFXml = null;
            string call_Error = null;
            XPathNavigator xpdlNav = null;
            XPathNavigator xpdlDomNav = null;
            XPathNavigator inputProcessNav = null;
            XPathNavigator inputxmlProcessNav = null;
            XmlNode ProcessNode = null;
            string xPath = null;

            StringBuilder stbuilder = null;
            OMInterface om = null;
            StringReader sr = null;
            string ProcessInstanceID = null;
            DateTime xmlStartDate;
            bool b_AddPCAUGNotificationEvent = false;
            EventMessageEngine objEventMessageEngine = null;

            string output = null;
            ALError objError = null;
            StringBuilder stBuilder = null;
            string tempXml; int ind; int lastInd;
            #endregion

            try
            {
                stbuilder = new StringBuilder(1000);
                // Cleared first so that every return path other than success leaves it null.
                ProcessInstanceXML = null;

                #region Create the Process
                //Create Process Instance according to process defnition and input xml

                if (InputXML != null)
                {
                    // InputXML is optional; when given, its WORKFLOWPROCESS element whose
                    // ProcessDefinitionID attribute matches is passed on as the input for the
                    // process information, and a missing match leaves inputProcessNav null.
                    sr = new StringReader(InputXML);
                    sourceDoc = new XPathDocument(sr);
                    inputxmlProcessNav = sourceDoc.CreateNavigator();
                    xPath = "WORKFLOWPROCESS[@ProcessDefinitionID=" + XPathStringLiteral(ProcessDefinitionID) + "]";
                    inputProcessNav = inputxmlProcessNav.SelectSingleNode(xPath);
                }
                om = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

                //Get Process Defnition from XPDL
                call_Error = GetProcessDefinitionByID(Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out XpdlXml);

                if (call_Error == null)
                {
                    XpdlDoc = new XmlDocument();
                    XpdlDoc.LoadXml(XpdlXml);

                    xpdlDomNav = XpdlDoc.CreateNavigator();

                    //Get process navigator from xpdl doucment navigator
                    xPath = "WORKFLOWPROCESS[WORKFLOWPROCESSID=" + XPathStringLiteral(ProcessDefinitionID) + "]";
                    // Selects the definition's WORKFLOWPROCESS element whose WORKFLOWPROCESSID
                    // equals the requested definition id.
                    xpdlNav = xpdlDomNav.SelectSingleNode(xPath);

                    // This step supplies the relevant data fields inserted into the create
                    // request, along with b_AddPCAUGNotificationEvent, which controls the notification below.
                    call_Error = CreateProcess_ProcessInfoXML(PackageDefinitionID, ProcessDefinitionID, xpdlNav,
                                                                inputProcessNav, str_SolutionName, out xmlStartDate,
                                                                out availRelDataFields, out b_AddPCAUGNotificationEvent);

                    if (call_Error == null)
                    {
                        //Call Ces_ProcessIntance object via object model to create process instance
                        stbuilder.AppendFormat(@"<INPUTXML>
							                                <TRANSACTION>TRUE</TRANSACTION>
							                                <OPERATION>
								                                <OBJECTNAME>ENTITY</OBJECTNAME>
								                                <METHOD>CREATEDATA</METHOD>
								                                <PARAM Name='INPUTXML'>{0}</PARAM>
							                                </OPERATION>
						                                </INPUTXML>", availRelDataFields);
                        RDFXml = stbuilder.ToString();
                        // RDFXml is passed by ref and read again afterwards, so later steps parse
                        // the XML that comes back from this call rather than the request text.
                        call_Error = om.Execute(ref RDFXml);

                        if (string.IsNullOrEmpty(call_Error))
                        {
                            if (b_AddPCAUGNotificationEvent)
                            {
                                // The builder is cleared and reused for the event body.
                                stbuilder.Remove(0, stbuilder.Length);
                                stbuilder.Append(@"<EVENT TYPE='SENDNOTIFICATION'>
                                                            <ACTION>PCAUG</ACTION>
                                                          </EVENT>");
                                tempXml = RDFXml;
                                // Cuts the span from the first opening WORKFLOWPROCESSID tag to
                                // the end of the last closing one; for
                                // "<A><WORKFLOWPROCESSID>X</WORKFLOWPROCESSID></A>" that is the
                                // whole WORKFLOWPROCESSID element. If either tag is missing the
                                // Substring call throws into the catch block.
                                ind = tempXml.IndexOf("<WORKFLOWPROCESSID>");
                                lastInd = tempXml.LastIndexOf("</WORKFLOWPROCESSID>") + "</WORKFLOWPROCESSID>".Length;
                                tempXml = tempXml.Substring(ind, (lastInd - ind));
                                // Definition ids are escaped because they are placed as element
                                // text in the event data.
                                tempXml += "<PROCESSDEFID>" + SecurityElement.Escape(ProcessDefinitionID) + "</PROCESSDEFID>";
                                tempXml += "<PACKAGEDEFID>" + SecurityElement.Escape(PackageDefinitionID) + "</PACKAGEDEFID>";
                                //SolutionName to SolutionCode
                                if (string.Compare(str_SolutionName, "Marketing Workbench", true) == 0)
                                    str_SolutionName = "MarketingWorkbench";
                                objEventMessageEngine = new EventMessageEngine(base.SessionID, base.UserID, base.CurrentLanguage, base.TenantName);
                                // The event result replaces call_Error, so a failed notification
                                // becomes this method's return value and also skips the non-RDF
                                // branch below.
                                call_Error = objEventMessageEngine.StampEvent(str_SolutionName, "SENDNOTIFICATION", stbuilder.ToString(), tempXml, ref output);
                            }
                        }
                        // Unlike the non-RDF branch below, this branch is chosen by InstantiateRDF
                        // alone and does not test call_Error first.
                        if (InstantiateRDF)
                        {
                            InputXMlDoc = new XmlDocument();
                            InputXMlDoc.LoadXml(RDFXml);

                            //Update Process XML with new Ids
                            ProcessNode = InputXMlDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM/WORKFLOWPROCESS");
                            // The generated WORKFLOWPROCESSINFOID is read from the XML returned by
                            // the create call and used to address the facet update.
                            ProcessInstanceID = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;

                            newXML = GetRDFXMLWithUpdatedPrimaryKeyValues(ProcessNode);
                            // The facet update is sent only when both the regenerated relevant
                            // data and the original relevant data fields are non-empty.
                            if (!string.IsNullOrEmpty(newXML) && !string.IsNullOrEmpty(availRelDataFields))
                            {
                                availRelDataFields = "<WORKFLOWPROCESSINFO MODIFIED='TRUE'><WORKFLOWPROCESSINFOID>"
                                                                    + ProcessInstanceID + "</WORKFLOWPROCESSINFOID><RELEVANTDATAFIELDS>"
                                                                    + newXML + "</RELEVANTDATAFIELDS></WORKFLOWPROCESSINFO>";

                                stbuilder.Remove(0, stbuilder.Length);
                                stbuilder.Append(@"<INPUTXML>
							                                <TRANSACTION>TRUE</TRANSACTION>
							                                <OPERATION>
								                                <OBJECTNAME>FACET</OBJECTNAME>
								                                <METHOD>UPDATE</METHOD>
								                                <PARAM Name='INPUTXML'>" + availRelDataFields + @"</PARAM>
							                                </OPERATION>
						                                </INPUTXML>");
                                RDFXml = stbuilder.ToString();

                                // The UseCache setting must be missing or parse as a boolean; any
                                // other text makes Convert.ToBoolean throw into the catch block.
                                if (System.Configuration.ConfigurationSettings.AppSettings["UseCache"] != null && Convert.ToBoolean(System.Configuration.ConfigurationSettings.AppSettings["UseCache"]))
                                    call_Error = executeFacetCache(om, RDFXml, base.UserID.ToString());
                                else
                                    call_Error = om.Execute(ref RDFXml);

                                if (call_Error == null)
                                {
                                    // On success the in-memory process node gets the same relevant
                                    // data, so the returned ProcessInstanceXML matches what was
                                    // stored.
                                    ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS").InnerXml = newXML;
                                }
                            }
                            ProcessInstanceXML = ProcessNode.OuterXml;
                        }
                        else if (call_Error == null)
                        {
                            // Without RDF instantiation the process XML is cut from the returned
                            // request text, from the first plain WORKFLOWPROCESS opening tag up to
                            // the first closing PARAM tag.
                            int Ind = 0; int ind1 = 0;
                            Ind = RDFXml.IndexOf("<WORKFLOWPROCESS>");
                            ind1 = RDFXml.IndexOf("</PARAM>");
                            ProcessInstanceXML = RDFXml.Substring(Ind, (ind1 - Ind));
                        }
                        #endregion
                    }
                }

                else
                {
                    // A definition lookup failure returns its error with no document and no
                    // instance XML.
                    XpdlDoc = null;
                    ProcessInstanceXML = null;
                }
                return call_Error;
            }
            catch (Exception ex)
            {
                // The logged context includes the full InputXML text along with both definition
                // ids.
                stBuilder = new StringBuilder(10);
                stBuilder.Append("PackageDefinitionID = " + PackageDefinitionID + " ProcessDefinitionID = " + ProcessDefinitionID + " InputXML = " + InputXML);
                objError = new ALError(ErrorCodes.UnableCreateProcess,
                    "Exception while creating Process.",
                    ErrorObjectType.EntityObject,
                    "Entity",
                    ErrorType.SystemError,
                    ex,
                    stBuilder.ToString());
                output = objError.Serialize();
                ExceptionTracing.LogError(base.TenantName, output);
                // On an exception XpdlDoc is an empty document rather than null, unlike the
                // lookup-failure path.
                XpdlDoc = new XmlDocument();
                ProcessInstanceXML = null;
                return output;
            }
        }

        /// <summary>
        /// Writes a new DURATION value to a process's information record through an ENTITY
        /// UPDATEDATA operation, looking up the record id first when the caller does not supply it.
        /// </summary>
        public string UpdateProcessDuration(string ProcessID, string ProcessInfoID, string ProcessDuration)
        {
            #region Variables
            StringBuilder InputXML = null;
            OMInterface om = null;
            OperationQueue oprQueue = null;
            Operation opr = null;
            string strInputXml = null;
            string err = null;
            StringBuilder stbProcessSearch = null;
            string strProcessXML = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            ALError objError = null;
            StringBuilder stBuilder = null;
            #endregion

            try
            {
                InputXML = new StringBuilder(250);
                opr = new Operation("ENTITY", "UPDATEDATA");
                oprQueue = new OperationQueue(false);
                om = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

                // Without the information record id, a search for the process by its id fetches
                // it; a search error is returned as is.
                if (ProcessInfoID == null)
                {
                    #region Get ProcessInfoID
                    stbProcessSearch = new StringBuilder(250);
                    stbProcessSearch.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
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
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>", SecurityElement.Escape(ProcessID));
                    err = om.GetHierarchialData(stbProcessSearch.ToString(), ref strProcessXML);
                    if (err != null)
                    {
                        return err;
                    }
                    else
                    {
                        xpDoc = new XPathDocument(new StringReader(strProcessXML));
                        xpNav = xpDoc.CreateNavigator();
                        // Reading Value on a missing node throws, so a process id that matches
                        // nothing ends in the catch block.
                        ProcessInfoID = xpNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
                    }
                    #endregion
                }

                // All three values are escaped because they are placed as element text in the
                // update XML.
                InputXML.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
											<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
											<PROCESS_INFORMATION TYPE='RELATION'>
												<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
													<WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>
													<DURATION>{2}</DURATION>
												</WORKFLOWPROCESSINFO>
											</PROCESS_INFORMATION>
										</WORKFLOWPROCESS>", SecurityElement.Escape(ProcessID), SecurityElement.Escape(ProcessInfoID), SecurityElement.Escape(ProcessDuration));

                opr.AddParameter("INPUTXML", InputXML.ToString());
                oprQueue.AddOperation(opr);

                // The operation queue serializes the single update into the request text that
                // Execute consumes.
                strInputXml = oprQueue.Xml;
                err = om.Execute(ref strInputXml);

                return err;

            }
            catch (Exception ex)
            {
                stBuilder = new StringBuilder(10);
                stBuilder.Append("ProcessID = " + ProcessID);
                objError = new ALError(ErrorCodes.UnableUpdateProcessDuration,
                    "Exception while updating process duration.",
                    ErrorObjectType.EntityObject,
                    "Entity",
                    ErrorType.SystemError,
                    ex,
                    stBuilder.ToString());
                err = objError.Serialize();

                ExceptionTracing.LogError(base.TenantName, err);
                return err;
            }
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape sequence, so the value is wrapped in whichever
        /// quote it lacks, and a value holding both kinds is split into a concat() call. Null is
        /// treated as empty and gives ''.
        /// </summary>
        private static string XPathStringLiteral(string value)
        {
            if (value == null)
                value = string.Empty;
            // With no single quote, ab gives 'ab'.
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            // With a single quote but no double quote, ab'cd gives "ab'cd".
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            // Each single quote becomes a separate double-quoted argument: a'b"c gives
            // concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
