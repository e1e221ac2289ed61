/*
 * Moves the activities of a workflow process between statuses and writes process status changes,
 * working on an XML process document read through XPath. The string-returning helpers return null
 * on success, and otherwise an error collection XML that wraps the inner error. Each loop stops at
 * the first failure, and changes made earlier in the same loop are left as they are. The boolean
 * helpers read single flags: finish mode, start mode, start activity, end activity, and whether
 * any activity is Active. ModifyProcessState builds an ENTITY/UPDATEDATA request for the process,
 * and optionally for its subflow activity, then runs it through OMInterface.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Xml.XPath;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Class ProcessManagerClass.
    /// Contains all methods for Process Manager.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Check whether the finish mode of the process is automatic
        /// </summary>
        /// <param name="Root_InputProcessDoc"></param>
        /// <returns></returns>
        private bool CheckProcessFinishMode(XPathNavigator Root_InputProcessDoc)
        {
            // Returns true only when the first PROCESS_INFORMATION/WORKFLOWPROCESSINFO found
            // anywhere below the root has a FINISHMODE whose upper-cased text is AUTOMATIC. For
            // example, "Automatic" and "AUTOMATIC" both give true, while "Manual", a missing or
            // empty FINISHMODE, or a childless WORKFLOWPROCESSINFO all give false.
            XPathNavigator WorkflowProcessInfo_Node, Finishmode_Node;
            WorkflowProcessInfo_Node = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
            // The HasChildren test sends an empty WORKFLOWPROCESSINFO element straight to false,
            // without looking for FINISHMODE.
            if ((WorkflowProcessInfo_Node != null) && (WorkflowProcessInfo_Node.HasChildren))
            {
                Finishmode_Node = WorkflowProcessInfo_Node.SelectSingleNode("FINISHMODE");
                if ((Finishmode_Node != null) && (!string.IsNullOrEmpty(Finishmode_Node.Value)))
                {
                    if (Finishmode_Node.Value.ToUpper() == "AUTOMATIC")
                        return true;
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// ActivateOnHoldActivities
        /// </summary>
        /// <param name="WFProcessNode"></param>
        private string ActivateOnHoldActivities(XPathNavigator WFProcessNode)
        {
            // Null here is the success result, and it is what the method returns when no activity
            // is OnHold.
            string lstrOutputXML = null;
            string lstrActivityId;
            bool bSubFlowNode = false;
            string lstrSubProcessID = null;
            string lstrSubProcessStatus = null;
            XPathNodeIterator OnHoldActivitiesNodeiterator;
            XPathNavigator OnHoldActivityNode;
            

            //Get Activities in OnHold Status
           OnHoldActivitiesNodeiterator = WFProcessNode.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'OnHold']");
           if (OnHoldActivitiesNodeiterator.Count > 0)
           {
               while (OnHoldActivitiesNodeiterator.MoveNext())
               {
                   OnHoldActivityNode = OnHoldActivitiesNodeiterator.Current;
                   // The id is read before the state change so that either error branch below can
                   // report which activity failed. A missing ACTIVITYID child throws here.
                   lstrActivityId = OnHoldActivityNode.SelectSingleNode("ACTIVITYID").Value;
                   // The activity node goes from OnHold to Active. The code comments treat a null
                   // result as success and any other value as error XML.
                   lstrOutputXML = ModifyAcvityState(OnHoldActivityNode, "Active", "OnHold", false, false);
                   if (lstrOutputXML == null) //Success
                   {
                       // A subflow activity also carries a linked subprocess id and status,
                       // returned through the out parameters.
                       bSubFlowNode = CheckWhetherSubflowActivity(OnHoldActivityNode, out lstrSubProcessID, out lstrSubProcessStatus);
                       if (bSubFlowNode)
                       {
                           // The subprocess is reactivated only if an id was found and its status,
                           // upper-cased, is not already ACTIVE. This stops an already active
                           // subprocess from being changed again.
                           if ((lstrSubProcessID != null) && (lstrSubProcessStatus.ToUpper() != "ACTIVE"))
                           {
                               // The subprocess id string must parse as an unsigned 64-bit number.
                               // Otherwise Convert.ToUInt64 throws before ChangeProcessState is
                               // reached.
                               lstrOutputXML = ChangeProcessState(Convert.ToUInt64(lstrSubProcessID), "Active", false, false);
                               if (lstrOutputXML != null)
                               {
                                   // The error context records the activity, the subprocess and
                                   // the attempted transition. AppendError also receives the inner
                                   // error XML, so the returned collection carries both.
                                   StringDictionary stDict = new StringDictionary();
                                   stDict.Add("ACTIVITYID", lstrActivityId);
                                   stDict.Add("SUBFLOWPROCESSID", lstrSubProcessID);
                                   stDict.Add("PREVIOUS_STATUS", "OnHold");
                                   stDict.Add("NEW_STATUS", "Active");
                                   stDict.Add("MOREINFO", "Error while updating SubProcess status to active.");
                                   ALEngineError objCommonErrXML = new ALEngineError();
                                   objCommonErrXML.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                             "ActivateOnHoldActivities()", null, stDict, null, lstrOutputXML);
                                   lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                                   // Returning here leaves this activity Active in the document
                                   // even though its subprocess change failed. Activities handled
                                   // earlier in the loop also stay Active.
                                   return lstrOutputXML;
                               }
                           }
                       }
                   }
                   else //Failure
                   {
                       // This branch runs when the activity's own state change fails. Its inner
                       // error is wrapped the same way, under ACTIVITY_MODIFICATION_FAILED.
                       StringDictionary stDict = new StringDictionary();
                       stDict.Add("ACTIVITYID", lstrActivityId);
                       stDict.Add("PREVIOUS_STATUS", "OnHold");
                       stDict.Add("NEW_STATUS", "Active");
                       stDict.Add("MOREINFO", "Error while modifying activity status to active.");
                       ALEngineError objCommonErrXML = new ALEngineError();
                       objCommonErrXML.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                 "ActivateOnHoldActivities()", null, stDict, null, lstrOutputXML);
                       lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                       return lstrOutputXML;
                   }
               }
            }
            // Reached with null after every OnHold activity, and every subprocess that needed it,
            // was reactivated.
            return lstrOutputXML;
        }
        /// <summary>
        /// OnHold Active Activities
        /// </summary>
        /// <param name="WFProcessNode"></param>
        private string OnHoldActiveActivities(XPathNavigator WFProcessNode)
        {
            string lstrOutputXML = null;
            XPathNodeIterator ActiveActivitiesNodeiterator;
            XPathNavigator ActiveActivityNode;
            string lstrActivityId;

            // Only activities whose STATUS is exactly 'Active' are put on hold. Unlike
            // ActivateOnHoldActivities, this method does not touch subflow subprocesses, and it
            // changes state by activity id rather than by node.
            ActiveActivitiesNodeiterator = WFProcessNode.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'Active']");
            while (ActiveActivitiesNodeiterator.MoveNext())
            {
                ActiveActivityNode = ActiveActivitiesNodeiterator.Current;
                // A missing ACTIVITYID child throws here. A non-numeric id throws at the
                // Convert.ToUInt64 call on the next line.
                lstrActivityId = ActiveActivityNode.SelectSingleNode("ACTIVITYID").Value;
                // The activity is changed by its parsed id. As elsewhere in the file, a null
                // result means success.
                lstrOutputXML = ChangeActivityState(Convert.ToUInt64(lstrActivityId), "OnHold", false, false);
                if (lstrOutputXML != null)
                {
                    StringDictionary stDict = new StringDictionary();
                    stDict.Add("ACTIVITYID", lstrActivityId);
                    stDict.Add("PREVIOUS_STATUS", "Active");
                    stDict.Add("NEW_STATUS", "OnHold");
                    stDict.Add("MOREINFO", "Error while updating activity status to OnHold.");
                    ALEngineError objCommonErrXML = new ALEngineError();
                    objCommonErrXML.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                              "OnHoldActiveActivities()", null, stDict, null, lstrOutputXML);
                    lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                    // The first failure ends the loop. Activities already put OnHold stay that
                    // way.
                    return lstrOutputXML;
                }
            }
            // Null when the process had no Active activity, or when all of them were put OnHold.
            return lstrOutputXML;
        }
        /// <summary>
        /// Complete the end activities and cancel the other New, Draft, OnHold, and Active Activities
        /// </summary>
        /// <param name="WFProcessNode"></param>
        /// <returns></returns>
        private string CompleteActivies(XPathNavigator WFProcessNode)
        {
            string lstrOutputXML = null;
            XPathNodeIterator NewStatusActivitiesNodeiterator;
            XPathNavigator NewStatusActivityNode;
            XPathNavigator EndActivityNode;
            string lstrPrevStatus = null;

            // Every still-open activity (New, Draft, OnHold or Active) is selected. Closed ones
            // such as Completed or Cancelled are left as they are.
            NewStatusActivitiesNodeiterator = WFProcessNode.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'New' or STATUS/text()='Draft' or STATUS/text()='OnHold' or STATUS/text()='Active']");
            while (NewStatusActivitiesNodeiterator.MoveNext())
            {
                NewStatusActivityNode = NewStatusActivitiesNodeiterator.Current;
                EndActivityNode = NewStatusActivityNode.SelectSingleNode("ENDACTIVITY");
                // This is the same end-activity test as CheckEndActivity, done inline. ENDACTIVITY
                // text "True" or "true" marks an end activity. A missing or empty ENDACTIVITY
                // sends the activity to the cancel branch.
                if ((EndActivityNode != null) && (!string.IsNullOrEmpty(EndActivityNode.Value)) && (EndActivityNode.Value.ToUpper() == "TRUE"))
                {
                    // The activity's current STATUS is passed as the previous state, so an end
                    // activity that was Draft goes Draft to Completed.
                    lstrPrevStatus = NewStatusActivityNode.SelectSingleNode("STATUS").Value;
                    // End activities are completed directly and never go through CancellActivity,
                    // so any subflow they have is not cancelled here.
                    lstrOutputXML = ModifyAcvityState(NewStatusActivityNode, "Completed", lstrPrevStatus, false, false);
                    if (lstrOutputXML != null)
                    {
                        StringDictionary stDict = new StringDictionary();
                        stDict.Add("ACTIVITYID", NewStatusActivityNode.SelectSingleNode("ACTIVITYID").Value);
                        stDict.Add("PREVIOUS_STATUS", lstrPrevStatus);
                        stDict.Add("NEW_STATUS", "Completed");
                        stDict.Add("MOREINFO", "Error while modifying end activity status to completed.");
                        ALEngineError objCommonErrXML = new ALEngineError();
                        objCommonErrXML.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                  "CompleteActivies()", null, stDict, null, lstrOutputXML);
                        lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                        return lstrOutputXML;
                    }
                }
                else
                {
                    // Every non-end open activity is cancelled through CancellActivity, which also
                    // cancels a linked subprocess when there is one.
                    lstrOutputXML = CancellActivity(NewStatusActivityNode, "Cancelled", WFProcessNode);
                    if (lstrOutputXML != null)
                    {
                        StringDictionary stDict = new StringDictionary();
                        stDict.Add("ACTIVITYID", NewStatusActivityNode.SelectSingleNode("ACTIVITYID").Value);
                        stDict.Add("PREVIOUS_STATUS", lstrPrevStatus);
                        stDict.Add("NEW_STATUS", "Cancelled");
                        stDict.Add("MOREINFO", "Error while cancelling activity.");
                        ALEngineError objCommonErrXML = new ALEngineError();
                        objCommonErrXML.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                  "CompleteActivies()", null, stDict, null, lstrOutputXML);
                        lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                        return lstrOutputXML;
                    }
                }
            }
            // Null when nothing was open, or when every open activity was completed or cancelled.
            return lstrOutputXML;
        }
        /// <summary>
        /// CancellActivity
        /// </summary>
        /// <param name="Activity"></param>
        /// <param name="ActivityStatus"></param>
        /// <param name="WFProcessNode"></param>
        /// <returns></returns>
        private string CancellActivity(XPathNavigator Activity, string ActivityStatus, XPathNavigator WFProcessNode)
        {
            string lstrOutputXML = null;
            string lstrActivityId;
            string lstrPrevStatus;
            bool bSubFlowNode = false;
            string lstrSubProcessID = null;
            string lstrSubProcessStatus = null;
            // The id and prior status are captured up front so that the error context, and the
            // plain cancellation below, can use them.
            lstrActivityId = Activity.SelectSingleNode("ACTIVITYID").Value;
            lstrPrevStatus = Activity.SelectSingleNode("STATUS").Value;
            //Check for SubFlowActivity
            bSubFlowNode = CheckWhetherSubflowActivity(Activity, out lstrSubProcessID, out lstrSubProcessStatus);
            // The subprocess branch is taken only for a subflow activity with a known subprocess
            // id whose status, upper-cased, is not already CANCELLED. In that branch this method
            // changes only the subprocess and does not call ModifyAcvityState for the activity.
            if (bSubFlowNode && (lstrSubProcessID != null) && (lstrSubProcessStatus.ToUpper() != "CANCELLED"))
            {
                // The subprocess is cancelled by its parsed id. The third argument is true here,
                // whereas the reactivation path passes false.
                lstrOutputXML = ChangeProcessState(Convert.ToUInt64(lstrSubProcessID), "Cancelled", true, false);
                if (lstrOutputXML != null)
                {
                    // The error context keeps both the activity id and the subprocess id, so the
                    // failing subprocess can be traced back to its parent activity.
                    StringDictionary stDict = new StringDictionary();
                    stDict.Add("ACTIVITYID", lstrActivityId);
                    stDict.Add("SUBFLOWPROCESSID", lstrSubProcessID);
                    stDict.Add("PREVIOUS_STATUS", lstrPrevStatus);
                    stDict.Add("NEW_STATUS", "Cancelled");
                    stDict.Add("MOREINFO", "Error while updating SubProcess status to cancelled.");
                    ALEngineError objCommonErrXML = new ALEngineError();
                    objCommonErrXML.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                              "CancellActivity()", null, stDict, null, lstrOutputXML);
                    lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                    return lstrOutputXML;
                }
            }
            else
                lstrOutputXML = ModifyAcvityState(Activity, "Cancelled", lstrPrevStatus, false, false);
            return lstrOutputXML;
        }
        /// <summary>
        /// Check whether there are any active activities
        /// </summary>
        /// <param name="WorkflowProcessNode"></param>
        /// <returns></returns>
        private bool CheckActivieActivities(XPathNavigator WorkflowProcessNode)
        {
            XPathNodeIterator ActiveActivitiesNodeiterator;

            // The result is true as soon as at least one ACTIVITY has STATUS exactly 'Active'.
            // OnHold, New or Draft activities do not count.
            ActiveActivitiesNodeiterator = WorkflowProcessNode.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'Active']");
            if (ActiveActivitiesNodeiterator.Count > 0) return true;
            return false;
        }
        /// <summary>
        /// CancellActivities
        /// </summary>
        /// <param name="WFProcessNode"></param>
        private string CancellActivities(XPathNavigator WFProcessNode)

        {
            XPathNodeIterator NewActivitiesNodeiterator;
            XPathNavigator NewActivityNode;
            string lstrOutputXML = null;

            //Get Activities in New, Draft, OnHold, and Active Status
            NewActivitiesNodeiterator = WFProcessNode.Select("PROCESS_ACTIVITY/ACTIVITY[STATUS/text() = 'New' or STATUS/text()='Draft' or STATUS/text()='Active' or STATUS/text()='OnHold']");
            if (NewActivitiesNodeiterator.Count > 0)
            {
                while (NewActivitiesNodeiterator.MoveNext())
                {
                    NewActivityNode = NewActivitiesNodeiterator.Current;
                    lstrOutputXML = CancellActivity(NewActivityNode, "Cancelled", WFProcessNode);
                    // The wrapped error carries only MOREINFO. The activity id and statuses are
                    // already inside the inner error that CancellActivity built.
                    if (lstrOutputXML != null)
                    {
                        StringDictionary stDict = new StringDictionary();
                        stDict.Add("MOREINFO", "Error while cancelling activity.");
                        ALEngineError objCommonErrXML = new ALEngineError();
                        objCommonErrXML.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                  "CancellActivities()", null, stDict, null, lstrOutputXML);
                        lstrOutputXML = objCommonErrXML.ErrorCollectionXML;
                        return lstrOutputXML;
                    }
                }
            }
            // Null when no activity was open, or when all of them were cancelled.
            return lstrOutputXML;
        }
        /// <summary>
        /// Check Actvity Start Mode
        /// </summary>
        /// <param name="ActivityNode"></param>
        /// <returns></returns>
        private bool CheckActivityStartMode(XPathNavigator ActivityNode, out string ModeValue)
        {
            XPathNavigator ActivityInfo_Node, Startmode_Node;

            // ModeValue is set first so the out parameter is assigned on every path. When
            // STARTMODE has text, ModeValue gets that raw text with its original casing, whatever
            // the boolean result.
            ModeValue = string.Empty;
            ActivityInfo_Node = ActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
            if ((ActivityInfo_Node != null) && (ActivityInfo_Node.HasChildren))
            {
                Startmode_Node = ActivityInfo_Node.SelectSingleNode("STARTMODE");
                if ((Startmode_Node != null) && (!string.IsNullOrEmpty(Startmode_Node.Value)))
                {
                    ModeValue = Startmode_Node.Value;
                    // Both AUTOMATIC and AUTOMANUAL count as automatic. For example, "AutoManual"
                    // returns true with ModeValue "AutoManual", and "Manual" returns false with
                    // ModeValue "Manual". A missing node returns false with an empty ModeValue.
                    if ((Startmode_Node.Value.ToUpper() == "AUTOMATIC") || (Startmode_Node.Value.ToUpper() == "AUTOMANUAL"))
                        return true;
                    return false;
                }
                return false;
            }
            return false;

        }
        /// <summary>
        /// Get StartActivity Node
        /// </summary>
        /// <param name="WFProcessNode"></param>
        /// <param name="StartActivityNode"></param>
        /// <returns></returns>
        private bool GetStartActivity(XPathNavigator WFProcessNode, ref XPathNavigator StartActivityNode)
        {
            // The first activity in document order whose STARTACTIVITY text is exactly 'True' is
            // taken. This test is case-sensitive, unlike the upper-cased ENDACTIVITY check, so
            // 'true' does not match. The ref argument is overwritten, with null when nothing
            // matches.
            StartActivityNode = WFProcessNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() = 'True']");
            if (StartActivityNode != null) return true;

            return false;
        }
        /// <summary>
        /// Modify Process State
        /// </summary>
        /// <param name="WorkflowProcessID"></param>
        /// <param name="ProcessStatus"></param>
        /// <param name="SubFlowActivityNavigator"></param>
        private string ModifyProcessState(ulong WorkflowProcessID, string ProcessStatus, string PrevStatus, XPathNavigator SubFlowActivityNavigator)
        {
            string lstrInputOutputXML = null;
            string lstrTemp = null;
            OMInterface lobjOMInterface;
            // Two builders are used: lstrUpdateNode holds the WORKFLOWPROCESS fragment, and
            // lstrInputXML wraps it in the request envelope sent to OMInterface.
            StringBuilder lstrInputXML = new StringBuilder(100);
            StringBuilder lstrUpdateNode = new StringBuilder(100);

            DateTime lobjActualStartDate, lobjActualEndDate;
            int lintDay = 0;
            int lintMonth = 0;
            int lintYear = 0;
            int lintHour = 0;
            int lintMinute = 0;
            int lintSecond = 0;
            XPathNavigator StartDateNode = null;
            XPathNavigator EndDateNode = null;

            XPathNavigator ncomingActivityInformation;
            string lstrActivityInformationId = string.Empty;
            string lstrStartMode = string.Empty;


            // ProcessStatus is written into STATUS exactly as passed, keeping its casing. The
            // branch tests below compare its upper-cased form, so "Active" and "ACTIVE" choose the
            // same branch.
            lstrUpdateNode.Append(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                            <WORKFLOWPROCESSID>" + WorkflowProcessID + @"</WORKFLOWPROCESSID>
                                            <STATUS>" + ProcessStatus + @"</STATUS>");

            // With a subflow activity, its stored ACTUALSTARTDATE and ACTUALENDDATE are reused
            // when they have children, and each falls back to DateTime.Now when absent or empty.
            // Without a subflow activity, both dates are the current local time.
            if (SubFlowActivityNavigator != null)
            {
                StartDateNode = SubFlowActivityNavigator.SelectSingleNode(@"ACTUALSTARTDATE");
                if (StartDateNode != null && StartDateNode.HasChildren)
                {
                    // All six DAY..SECOND children must be present and numeric. A missing child
                    // throws when .Value is read, and non-numeric text makes int.Parse throw. The
                    // DateTime constructor then throws for out-of-range parts, such as MONTH 13.
                    lintDay = int.Parse(StartDateNode.SelectSingleNode("DAY").Value);
                    lintMonth = int.Parse(StartDateNode.SelectSingleNode("MONTH").Value);
                    lintYear = int.Parse(StartDateNode.SelectSingleNode("YEAR").Value);
                    lintHour = int.Parse(StartDateNode.SelectSingleNode("HOUR").Value);
                    lintMinute = int.Parse(StartDateNode.SelectSingleNode("MINUTE").Value);
                    lintSecond = int.Parse(StartDateNode.SelectSingleNode("SECOND").Value);
                    lobjActualStartDate = new DateTime(lintYear, lintMonth, lintDay, lintHour, lintMinute, lintSecond);
                }
                else
                {
                    lobjActualStartDate = System.DateTime.Now;
                }
                EndDateNode = SubFlowActivityNavigator.SelectSingleNode(@"ACTUALENDDATE");
                if (EndDateNode != null && EndDateNode.HasChildren)
                {
                    lintDay = int.Parse(EndDateNode.SelectSingleNode("DAY").Value);
                    lintMonth = int.Parse(EndDateNode.SelectSingleNode("MONTH").Value);
                    lintYear = int.Parse(EndDateNode.SelectSingleNode("YEAR").Value);
                    lintHour = int.Parse(EndDateNode.SelectSingleNode("HOUR").Value);
                    lintMinute = int.Parse(EndDateNode.SelectSingleNode("MINUTE").Value);
                    lintSecond = int.Parse(EndDateNode.SelectSingleNode("SECOND").Value);
                    lobjActualEndDate = new DateTime(lintYear, lintMonth, lintDay, lintHour, lintMinute, lintSecond);
                }
                else
                {
                    lobjActualEndDate = System.DateTime.Now;
                }
            }
            else
            {
                lobjActualStartDate = System.DateTime.Now;
                lobjActualEndDate = System.DateTime.Now;

            }
            // Active and Submission In Progress write a start date, while Completed and Cancelled
            // write an end date. Any other status, such as OnHold, writes only the status with no
            // date.
            if (ProcessStatus.ToUpper() == "ACTIVE" || ProcessStatus.ToUpper() == "SUBMISSION IN PROGRESS")
            {

                // A resume from OnHold writes no ACTUALSTARTDATE, so the stored start date is not
                // overwritten. PrevStatus is dereferenced only in this branch and must be non-null
                // here.
                if (PrevStatus.ToUpper() != "ONHOLD")
                {
                    // Date parts are written as plain integers without padding. For example,
                    // minute 7 becomes <MINUTE>7</MINUTE>, and the hour uses the 0–23 range of
                    // DateTime.Hour.
                    lstrUpdateNode.Append(@"<ACTUALSTARTDATE>
                                                    <DAY>" + lobjActualStartDate.Day + @"</DAY>
                                                    <MONTH>" + lobjActualStartDate.Month + @"</MONTH>
                                                    <YEAR>" + lobjActualStartDate.Year + @"</YEAR>
                                                    <HOUR>" + lobjActualStartDate.Hour + @"</HOUR>
                                                    <MINUTE>" + lobjActualStartDate.Minute + @"</MINUTE>
                                                    <SECOND>" + lobjActualStartDate.Second + @"</SECOND>
                                                </ACTUALSTARTDATE>");
                }
            }
            else if (ProcessStatus.ToUpper() == "COMPLETED")
            {
                // Completed and Cancelled produce the same ACTUALENDDATE element. Only the STATUS
                // text already written tells them apart.
                lstrUpdateNode.Append(@"<ACTUALENDDATE>
                                                <DAY>" + lobjActualEndDate.Day + @"</DAY>
                                                <MONTH>" + lobjActualEndDate.Month + @"</MONTH>
                                                <YEAR>" + lobjActualEndDate.Year + @"</YEAR>
                                                <HOUR>" + lobjActualEndDate.Hour + @"</HOUR>
                                                <MINUTE>" + lobjActualEndDate.Minute + @"</MINUTE>
                                                <SECOND>" + lobjActualEndDate.Second + @"</SECOND>
                                            </ACTUALENDDATE>");
            }
            else if (ProcessStatus.ToUpper() == "CANCELLED")
            {
                lstrUpdateNode.Append(@"<ACTUALENDDATE>
                                                <DAY>" + lobjActualEndDate.Day + @"</DAY>
                                                <MONTH>" + lobjActualEndDate.Month + @"</MONTH>
                                                <YEAR>" + lobjActualEndDate.Year + @"</YEAR>
                                                <HOUR>" + lobjActualEndDate.Hour + @"</HOUR>
                                                <MINUTE>" + lobjActualEndDate.Minute + @"</MINUTE>
                                                <SECOND>" + lobjActualEndDate.Second + @"</SECOND>
                                            </ACTUALENDDATE>");
            }
            // The subflow activity is nested as a SUBFLOWACTIVITY relation with the same STATUS as
            // the process, so the activity and its process change together in one update.
            if (SubFlowActivityNavigator != null)
            {
                lstrUpdateNode.Append(@"<SUBFLOWACTIVITY TYPE='RELATION'>
                                                    <ACTIVITY MODIFIED='TRUE'>
                                                        <ACTIVITYID>" + SubFlowActivityNavigator.SelectSingleNode("ACTIVITYID").Value + @"</ACTIVITYID>
                                                        <STATUS>" + ProcessStatus + "</STATUS>");

                if (ProcessStatus.ToUpper() == "ACTIVE" || ProcessStatus.ToUpper() == "SUBMISSION IN PROGRESS")
                {
                    // Start-mode data is read only when activating. If ACTIVITYINFORMATION exists
                    // but lacks ACTIVITYINFORMATIONID or STARTMODE, reading .Value throws.
                    ncomingActivityInformation = SubFlowActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                    if (ncomingActivityInformation != null)
                    {
                        lstrActivityInformationId = ncomingActivityInformation.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
                        lstrStartMode = ncomingActivityInformation.SelectSingleNode("STARTMODE").Value;
                    }

                    // This applies the same OnHold rule as the process: resuming from OnHold keeps
                    // the activity's existing start date.
                    if (PrevStatus.ToUpper() != "ONHOLD")
                    {
                        lstrUpdateNode.Append(@"<ACTUALSTARTDATE>
                                                    <DAY>" + lobjActualStartDate.Day + @"</DAY>
                                                    <MONTH>" + lobjActualStartDate.Month + @"</MONTH>
                                                    <YEAR>" + lobjActualStartDate.Year + @"</YEAR>
                                                    <HOUR>" + lobjActualStartDate.Hour + @"</HOUR>
                                                    <MINUTE>" + lobjActualStartDate.Minute + @"</MINUTE>
                                                    <SECOND>" + lobjActualStartDate.Second + @"</SECOND>
                                                </ACTUALSTARTDATE>");
                    }
                }
                else if (ProcessStatus.ToUpper() == "COMPLETED")
                {
                    lstrUpdateNode.Append(@"<ACTUALENDDATE>
                                                <DAY>" + lobjActualEndDate.Day + @"</DAY>
                                                <MONTH>" + lobjActualEndDate.Month + @"</MONTH>
                                                <YEAR>" + lobjActualEndDate.Year + @"</YEAR>
                                                <HOUR>" + lobjActualEndDate.Hour + @"</HOUR>
                                                <MINUTE>" + lobjActualEndDate.Minute + @"</MINUTE>
                                                <SECOND>" + lobjActualEndDate.Second + @"</SECOND>
                                            </ACTUALENDDATE>");
                }
                else if (ProcessStatus.ToUpper() == "CANCELLED")
                {
                    lstrUpdateNode.Append(@"<ACTUALENDDATE>
                                                <DAY>" + lobjActualEndDate.Day + @"</DAY>
                                                <MONTH>" + lobjActualEndDate.Month + @"</MONTH>
                                                <YEAR>" + lobjActualEndDate.Year + @"</YEAR>
                                                <HOUR>" + lobjActualEndDate.Hour + @"</HOUR>
                                                <MINUTE>" + lobjActualEndDate.Minute + @"</MINUTE>
                                                <SECOND>" + lobjActualEndDate.Second + @"</SECOND>
                                            </ACTUALENDDATE>");
                }

                // An AutoManual start mode is rewritten to Manual as part of this update, and
                // CheckActivityStartMode reports Manual as not automatic. Because lstrStartMode is
                // filled only in the activation branch, completion and cancellation never rewrite
                // it.
                if (!string.IsNullOrEmpty(lstrStartMode) && lstrStartMode.ToUpper() == "AUTOMANUAL")
                {
                    lstrUpdateNode.Append(@"<ACTIVITY_INFORMATION TYPE='RELATION'>
                                                <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                    <ACTIVITYINFORMATIONID>" + lstrActivityInformationId + @"</ACTIVITYINFORMATIONID>
                                                    <STARTMODE>Manual</STARTMODE>
                                                </ACTIVITYINFORMATION>
                                               </ACTIVITY_INFORMATION>");
                }

                // These closing tags must follow every optional child appended above, or the
                // fragment would not be well-formed XML.
                lstrUpdateNode.Append(@"</ACTIVITY></SUBFLOWACTIVITY>");
            }

            lstrUpdateNode.Append("</WORKFLOWPROCESS>");



            // The fragment is placed as markup inside PARAM, not as escaped text. TRANSACTION TRUE
            // asks for the whole update to be applied as one transaction.
            lstrInputXML.Append(@"<INPUTXML>
                                            <OPERATION>
                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                <METHOD>UPDATEDATA</METHOD>
                                                <PARAM Name='INPUTXML'>" + lstrUpdateNode.ToString() + @"</PARAM>
                                            </OPERATION>
                                            <TRANSACTION>TRUE</TRANSACTION>
                                        </INPUTXML>");
            lstrInputOutputXML = lstrInputXML.ToString();

            // A new OMInterface is created for each call, using this instance's UserID,
            // CurrentLanguage and TenantName.
            lobjOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
            // The request is passed by ref, so after the call the variable holds whatever Execute
            // left in it, and that is what INPUTXML records on error. A non-null return is treated
            // as error XML.
            lstrTemp = lobjOMInterface.Execute(ref lstrInputOutputXML);

            if (lstrTemp != null)
            {
                // The error context keeps the process id, the attempted transition and the
                // request, then wraps the inner error under PROCESS_MODIFICATION_FAILED.
                StringDictionary stDict = new StringDictionary();
                stDict.Add("WORKFLOWPROCESSID", WorkflowProcessID.ToString());
                stDict.Add("PREVIOUS_STATUS", PrevStatus);
                stDict.Add("NEW_STATUS", ProcessStatus);
                stDict.Add("INPUTXML", lstrInputOutputXML);
                stDict.Add("MOREINFO", "Error in OM Execute, while modifying process state");
                ALEngineError objCommonErrXML = new ALEngineError();
                objCommonErrXML.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                          "ModifyProcessState()", null, stDict, null, lstrTemp);
                lstrTemp = objCommonErrXML.ErrorCollectionXML;
                return lstrTemp;
            }
            // Reached only when Execute returned null, so the method returns null for success.
            return lstrTemp;
        }

        /// <summary>
        /// Check for end activity
        /// </summary>
        /// <param name="ActivityNode"></param>
        /// <returns></returns>
        private bool CheckEndActivity(XPathNavigator ActivityNode)
        {
            XPathNavigator TempNav;
            // The result is true only when ENDACTIVITY text, upper-cased, is TRUE. A missing or
            // empty node, or any other text, gives false.
            TempNav = ActivityNode.SelectSingleNode("ENDACTIVITY");
            if ((TempNav != null) && (!string.IsNullOrEmpty(TempNav.Value)))
            {
                if (TempNav.Value.ToUpper() == "TRUE")
                    return true;
                return false;
            }
            return false;
        }
    }
}
