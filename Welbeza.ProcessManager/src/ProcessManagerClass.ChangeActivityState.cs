/*
 * Moves one workflow activity from its stored status to a requested status. It also carries the
 * change to its parent process, to the process a subflow activity points at, and to the activities
 * that follow it. ChangeActivityState reads the activity and its surroundings in one hierarchical
 * search, then checks the requested status against the parent process status. When that check
 * passes and the status differs, a loop dispatches on the old and new status pair and calls
 * ModifyAcvityState, CheckTRCondition, StartNextActivities and ChangeProcessState as each pair
 * requires. Every failure comes back as error-collection XML from ALEngineError, and null means
 * the request ended without an error.
 */
using System;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Web;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

#region Welbeza Namespaces
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;
using iTextSharp.text.pdf;
using iTextSharp.text;
using log4net;
using System.Web.Services;
#endregion

namespace Welbeza.ProcessManager
{
  public partial class ProcessManagerClass : WelbezaBase
  {

    /// <summary>
    /// This function is used to change the status of an Activity.
    /// </summary>
    /// <param name="ActivityID">ID of the Activity whose status was changed.</param>
    /// <param name="ActivityStatus">New status of the Activity</param>
    ///<param name="Check_IsSubmissionValid">This flag, if TRUE, checks if the Submission is Valid, if Activity-State = Submission-In-Progress.If False, doesn't check for Submission Validity </param>
    /// <returns>Error</returns>
    public String ChangeActivityState(UInt64 ActivityID, String ActivityStatus, Boolean Check_IsSubmissionValid, Boolean TransferData)
    {
      // Carries error-collection XML between steps and is the method's return value. It is null
      // after a successful read, and every branch that does not fail leaves it null. So a null
      // result covers three cases: a status that was written, a request equal to the stored
      // status, and a transition restriction that did not pass.
      String ErrorReturned = null;
      XPathNavigator ParentProcessNode = null;
      XPathNavigator ActivityNode = null;
      XPathNavigator WorkFlowProcessIDNode = null;
      XPathNavigator WorkFlowProcessNode = null;
      XPathNavigator ProcessStatusNode = null;
      // Starts as the id of the process that owns the activity. On several paths it is later
      // overwritten through the out parameter of CheckWhetherSubflowActivity, so after that call
      // it holds whatever process id that method reports, not the owner's.
      String ParentProcessID = null;
      String Result = null;
      // The activity's stored status, uppercased, or "NEW" when none is stored; the main dispatch
      // switches on it. The OnHold-to-Active path rewrites it to "Active" so that the loop can run
      // a second pass as Active-to-Completed.
      String OldActivityStatus = null;
      // First holds the owning process status read from the search result, or "None" when that
      // status is empty. CheckWhetherSubflowActivity later replaces it through its out parameter.
      // The cascade checks then compare it with the target status so that a process already in
      // that status is not changed again.
      String ProcessState = null;
      Boolean SubflowActivity = false;
      // Controls the dispatch loop and starts true so that the first pass always runs. Every
      // branch sets it to false before leaving, except the OnHold-to-Active branch when the
      // activity's finish mode check passes; there it stays true and forces one more pass.
      Boolean isDecisionTaken = true;
      bool startActivity = false;
      bool endActivity = false;
      bool TR_Condition = false;
      bool isFinishModeCompleted = false;
      // Reused for two meanings. In the NEW-to-DRAFT and ACTIVE-to-ONHOLD branches it receives the
      // subflow check result. Elsewhere it records that an activity status write succeeded, and
      // the OnHold branches use it to decide whether follow-up work (the completion pass or
      // starting successors) happens.
      bool isCompletedByDefault = false;
      // Set only when the owning process has a non-empty status; the process/activity status
      // matrix is consulted only then.
      bool isValidStatusRef = false;
      // Result of the status matrix. It stays false when the process status is empty or unknown,
      // or when the pair is not listed, and a false value ends the method with the "Parent process
      // status is different" error.
      bool isProperStatus = false;
      System.Text.StringBuilder GetWorkflowProcessXML = null;
      System.IO.StringReader strreader = null;
      XPathDocument xmlDoc = null;
      XPathDocument ProcessDoc = null;
      XPathNavigator ContextNodeNav = null;
      OMInterface omInterface = null;
      ALEngineError objALChangeActivityStateError = null;
        // The owning process's SOLUTIONNAME, read from the search result. It is passed to
        // IsSubflowMediaProcess to decide whether a subflow activity moves to "Submission In
        // Progress" instead of "Active".
        String MediaSolution = null;
        // Key/value details attached to each error. A new dictionary is built for every failure,
        // so keys from an earlier failure never leak into a later one.
        StringDictionary alstrErrorInfo = null;
      try
      {
        // Trace entry tagged with tenant and session. The matching "Leaving" entry is written only
        // when the method reaches its normal end. Early error returns and the catch block skip it.
        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeActivityState):- Entered in ChangeActivityState() function.");

          // Accumulates the hierarchical search request. The request is sent once, and on a read
          // failure it is attached to the error as INPUTXML.
          StringBuilder GetActivityXML = new StringBuilder();
          GetWorkflowProcessXML = new System.Text.StringBuilder();

        // A new data-access interface is built for each call from the instance's UserID,
        // CurrentLanguage and TenantName. All data in this method is read through it with one
        // GetHierarchialData call; writes go through the helper methods.
        omInterface = new OMInterface(UserID, CurrentLanguage, TenantName);

        // A. Read ENTITY and Relationship
        #region [ A. Read ENTITY and Relationship ]
        GetActivityXML.Append(@"<SEARCH>
	                                            <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                            <ALIAS>ACTIVITYID</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>STATUS</FIELDNAME>
				                                            <ALIAS>STATUS</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
				                                            <ALIAS>STARTACTIVITY</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
				                                            <ALIAS>ENDACTIVITY</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                                            <ALIAS>ACTIVITYTYPE</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
				                                            <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
			                                            </EXPRESSION>
														<EXPRESSION>
															<FIELDNAME>TASKTYPE</FIELDNAME>
															<ALIAS>TASKTYPE</ALIAS>
														</EXPRESSION>
					                                    <EXPRESSION>
				                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
				                                            <ALIAS>SEQUENCENUMBER</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>");
        // Only a request for ACTIVE adds the ACTIVITY_WEBSERVICE relationship. So the ACTIVITY
        // node returned for an "Active" request also carries WEBSERVICEINFOID, and requests for
        // any other status get a node without it. The comparison is on the uppercased value, so
        // "active" and "Active" both qualify.
        if (ActivityStatus.ToUpper() == "ACTIVE")
        {
          // Selects the web-service info id related to the activity. It is appended between the
          // activity's own select list and its PROCESS_ACTIVITY relationship.
          GetActivityXML.Append(@"<RELATIONSHIP NAME='ACTIVITY_WEBSERVICE'>
																					<SELECTLIST>
				                                                        <EXPRESSION>
					                                                        <FIELDNAME>WEBSERVICEINFOID</FIELDNAME>
					                                                        <ALIAS>WEBSERVICEINFOID</ALIAS>
                                                                        </EXPRESSION>   
                                                                    </SELECTLIST>
																</RELATIONSHIP>");
        }
        // Rest of the request: the owning WORKFLOWPROCESS with id, status, solution name and
        // finish mode. It also returns every activity in that process with start date and
        // transition restrictions, and every transition with both end activities' status and
        // start/end flags plus the target's start mode and subflow process id. Then come the
        // activity's own subflow link, its restrictions and its activity information. The filter
        // is ACTIVITYID equal to the numeric ActivityID, so at most the matching activity is
        // returned.
        GetActivityXML.Append(@"<RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
					                                            <ALIAS>SOLUTIONNAME</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>FINISHMODE</FIELDNAME>
						                                            <ALIAS>FINISHMODE</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                            <SELECTLIST>
	                                                            <EXPRESSION>
		                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
		                                                            <ALIAS>ACTIVITYID</ALIAS>
	                                                            </EXPRESSION>	
	                                                            <EXPRESSION>
		                                                            <FIELDNAME>STARTDATE</FIELDNAME>
		                                                            <ALIAS>STARTDATE</ALIAS>
	                                                            </EXPRESSION>                                                            
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='TRANSITIONRESTRICTIONSFORACTIVITY'/>
                                                        </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='PROCESS_TRANSITION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>TRANSITIONID</FIELDNAME>
						                                            <ALIAS>TRANSITIONID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
				                                            <RELATIONSHIP NAME='FROMACTIVITY'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
							                                            <ALIAS>ACTIVITYID</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>STATUS</FIELDNAME>
							                                            <ALIAS>STATUS</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
							                                            <ALIAS>STARTACTIVITY</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
							                                            <ALIAS>ENDACTIVITY</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
				                                            </RELATIONSHIP>
				                                            <RELATIONSHIP NAME='TOACTIVITY'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
							                                            <ALIAS>ACTIVITYID</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>STATUS</FIELDNAME>
							                                            <ALIAS>STATUS</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>STARTACTIVITY</FIELDNAME>
							                                            <ALIAS>STARTACTIVITY</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
							                                            <ALIAS>ENDACTIVITY</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
					                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>STARTMODE</FIELDNAME>
								                                            <ALIAS>STARTMODE</ALIAS>
							                                            </EXPRESSION>
						                                            </SELECTLIST>
					                                            </RELATIONSHIP>
					                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
								                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
							                                            </EXPRESSION>
						                                            </SELECTLIST>
					                                            </RELATIONSHIP>
				                                            </RELATIONSHIP>				                                            
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>STATUS</FIELDNAME>
					                                            <ALIAS>STATUS</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='TRANSITIONRESTRICTIONSFORACTIVITY'/>
		                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>STARTMODE</FIELDNAME>
				                                            <ALIAS>STARTMODE</ALIAS>
			                                            </EXPRESSION>
			                                            <EXPRESSION>
				                                            <FIELDNAME>FINISHMODE</FIELDNAME>
				                                            <ALIAS>FINISHMODE</ALIAS>
			                                            </EXPRESSION>
                                                            <EXPRESSION>
				                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
				                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
			                                            </EXPRESSION>
                                                            <EXPRESSION>
				                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
				                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
			                                            </EXPRESSION>
                                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
				                                            <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
										                        <EXPRESSIONVALUE>" + ActivityID + "</EXPRESSIONVALUE>" +
										                          @"<ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");
        #endregion
        // Trace entries on both sides of the only search call, so the log shows the time spent in
        // GetHierarchialData.
        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeActivityState):- Before GetHierarchialData().");
        // Returns null on success and fills Result with the hierarchical XML through the ref
        // parameter. A non-null return is error XML; the else branch at the end wraps it as
        // ACTIVITY_READ_FAILED.
        ErrorReturned = omInterface.GetHierarchialData(GetActivityXML.ToString(), ref Result);
        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeActivityState):- After GetHierarchialData().");
        // - Check for Error
        #region [ - Check for Error ]
        if (ErrorReturned == null)
        {
          // 1. Create XML document
          #region [ 1. Create XML document ]
          strreader = new System.IO.StringReader(Result);
          // Parses the search result. Malformed XML throws here, and the catch block turns that
          // into an ACTIVITY_MODIFICATION_FAILED error.
          xmlDoc = new XPathDocument(strreader);
          // Root navigator over the result. Everything later works from the ACTIVITY node it
          // yields, and helpers receive either that node or a CreateNavigator copy of it.
          XPathNavigator nav = xmlDoc.CreateNavigator();
          #endregion

          //B. Check Status
          #region [ B. Check Status ]
          // 1.Get ACTIVITY node
          ActivityNode = nav.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");

          // 2.Get Status node
          ProcessStatusNode = ActivityNode.SelectSingleNode("STATUS");

          // 3.Compare Activity status
          if (ProcessStatusNode != null && !string.IsNullOrEmpty(ProcessStatusNode.Value))
          {
            // Uppercasing makes the dispatch and the equality test case-insensitive; for example a
            // stored "Active" becomes "ACTIVE" and matches the ACTIVE case. If the ACTIVITY node
            // itself is absent, the SelectSingleNode call just above throws and the catch block
            // answers.
            OldActivityStatus = ProcessStatusNode.Value.ToUpper();
          }
          else
          {
            // An activity with no stored status is handled as NEW, so it follows the NEW
            // transitions and can go to DRAFT, ACTIVE or CANCELLED.
            OldActivityStatus = "NEW";
          }

          // 5.Get WORKFLOWPROCESSID node
          WorkFlowProcessNode = ActivityNode.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
          // The owning process must be present and have child nodes; otherwise the method returns
          // ACTIVITY_READ_FAILED. Because of this guard, the later HasChildren tests on the same
          // node in the dispatch see true.
          if (WorkFlowProcessNode != null && WorkFlowProcessNode.HasChildren)
          {
            strreader = new System.IO.StringReader(WorkFlowProcessNode.OuterXml.ToString());
            ProcessDoc = new XPathDocument(strreader);
            XPathNavigator WorkFlowProcessDocNav = ProcessDoc.CreateNavigator();

               // Reading .Value on a missing SOLUTIONNAME node throws a null reference exception.
               // The catch block then returns an ACTIVITY_MODIFICATION_FAILED error instead of a
               // read error.
               MediaSolution= WorkFlowProcessNode.SelectSingleNode("SOLUTIONNAME").Value;

            WorkFlowProcessIDNode = WorkFlowProcessNode.SelectSingleNode("WORKFLOWPROCESSID");

            // String form of the owning process id. Convert.ToUInt64 turns it back into a number
            // wherever ChangeProcessState is called for the process, and a non-numeric value would
            // throw into the catch block.
            ParentProcessID = WorkFlowProcessIDNode.Value;

            // Only a present id lets the status checks run. Otherwise the else branch returns
            // ACTIVITY_READ_FAILED naming the parent process id.
            if (ParentProcessID != null)
            {
              // The same variable that held the activity's STATUS node now receives the owning
              // process's STATUS node. The activity's status has already been copied into
              // OldActivityStatus, so nothing is lost.
              ProcessStatusNode = WorkFlowProcessNode.SelectSingleNode("STATUS");
              if (ProcessStatusNode != null && !string.IsNullOrEmpty(ProcessStatusNode.Value))
              {
                ProcessState = ProcessStatusNode.Value;
                // Marks that a real process status exists, so the matrix below is evaluated.
                isValidStatusRef = true;
              }
              else
              {
                // "None" matches no case in the matrix. Together with isProperStatus staying
                // false, this sends an activity whose process has no status to the "Parent process
                // status is different" error.
                ProcessState = "None";
                isProperStatus = false;
              }

              if (isValidStatusRef)
              {
                // Status matrix: the requested activity status must be allowed under the owning
                // process's current status, and any pair not listed leaves isProperStatus false.
                // For example, with the process ACTIVE a request for COMPLETED passes. With the
                // process CANCELLED a request for ACTIVE fails and is rejected below without
                // touching the activity.
                switch (ProcessState.ToUpper())
                {
                  // A process in NEW accepts only activity statuses from before activation: NEW,
                  // DRAFT and SUBMISSION IN PROGRESS.
                  case "NEW":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "NEW":
                      case "DRAFT":
                      case "SUBMISSION IN PROGRESS":
                        isProperStatus = true;
                        break;
                    }
                    break;
                  // A process in DRAFT accepts the same three statuses as NEW.
                  case "DRAFT":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "NEW":
                      case "DRAFT":
                      case "SUBMISSION IN PROGRESS":
                        isProperStatus = true;
                        break;
                    }
                    break;
                  // An ACTIVE process accepts every status except SUBMISSION IN PROGRESS. It is
                  // the only process status under which an activity may become ACTIVE, so an
                  // OnHold activity can be resumed only while its process is ACTIVE.
                  case "ACTIVE":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "NEW":
                      case "DRAFT":
                      case "ONHOLD":
                      case "CANCELLED":
                      case "COMPLETED":
                      case "ACTIVE":
                        isProperStatus = true;
                        break;
                    }
                    break;
                  // An ONHOLD process does not accept ACTIVE. Activities of a held process can be
                  // reset, held, cancelled or completed, but not started.
                  case "ONHOLD":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "NEW":
                      case "DRAFT":
                      case "CANCELLED":
                      case "COMPLETED":
                      case "ONHOLD":
                        isProperStatus = true;
                        break;
                    }
                    break;
                  // CANCELLED and COMPLETED processes accept only the two closing statuses for
                  // their activities.
                  case "CANCELLED":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "CANCELLED":
                      case "COMPLETED":
                        isProperStatus = true;
                        break;
                    }
                    break;
                  case "COMPLETED":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "CANCELLED":
                      case "COMPLETED":
                        isProperStatus = true;
                        break;
                    }
                    break;
                }
              }
            }
            else
            {
              // Reached when the owning process node exists but yields no id. The error names the
              // activity and reports ACTIVITY_READ_FAILED, and nothing has been written at this
              // point.
              alstrErrorInfo = new StringDictionary();
              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
              alstrErrorInfo.Add("MOREINFO", "Error while reading Parent ProcessID for the Activity.");
              objALChangeActivityStateError = new ALEngineError();
              objALChangeActivityStateError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(),
                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
              return ErrorReturned;
            }
          }
          else
          {
            // Reached when the search found no owning process, or one without child nodes. The
            // result is ACTIVITY_READ_FAILED before any write.
            alstrErrorInfo = new StringDictionary();
            alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
            alstrErrorInfo.Add("MOREINFO", "Error while reading Parent Process for the Activity.");
            objALChangeActivityStateError = new ALEngineError();
            objALChangeActivityStateError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(),
                             "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
            ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
            return ErrorReturned;
          }

          #endregion

          // Transitions run only when the matrix allowed the requested status; otherwise the else
          // branch at the end returns the mismatch error.
          if (isProperStatus)
          {
            // A request equal to the stored status, ignoring case, does nothing and falls through
            // to the normal exit with a null result. For example, stored "Draft" and requested
            // "draft" both become "DRAFT".
            if (!OldActivityStatus.ToUpper().ToString().Equals(ActivityStatus.ToUpper().ToString()))
            {
              // Normally a single pass. The OnHold-to-Active branch may leave isDecisionTaken true
              // after moving the statuses forward, and the next pass then applies
              // Active-to-Completed without rechecking the status matrix.
              while (isDecisionTaken)
              {
                // Outer dispatch on the stored status and inner dispatch on the requested one. Any
                // pair a branch does not list falls to that branch's default, which builds an
                // error, stops the loop and reaches the normal exit.
                switch (OldActivityStatus.ToUpper())
                {
                  case "NEW":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "DRAFT":
                        // Modify Activity Status to Draft
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Draft", "New", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          // Failure pattern used throughout this method: collect the activity id,
                          // both statuses and a message, then call AppendError with an error code,
                          // this class, the method name and the helper's error XML as the inner
                          // error. The resulting ErrorCollectionXML is returned at once, so later
                          // steps such as cascades or successors are not attempted.
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }

                        //Make Status of the Process which is referred by Subflow Activity to Drafted
                        isCompletedByDefault = CheckWhetherSubflowActivity(ActivityNode.CreateNavigator(), out ParentProcessID, out ProcessState);
                        // Cascades DRAFT only for a subflow activity whose referred process is not
                        // already in DRAFT, so a repeated request does not write the process
                        // again.
                        if (isCompletedByDefault && ParentProcessID != null && !ProcessState.ToUpper().ToString().Equals("DRAFT"))
                        {
                          // Sets the referred process to Draft with true as the third argument. A
                          // failure is wrapped as PROCESS_MODIFICATION_FAILED. By then the
                          // activity itself is already in DRAFT, because that write happened
                          // first.
                          ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Draft", true, TransferData);
                          if (ErrorReturned != null)
                          {
                            alstrErrorInfo = new StringDictionary();
                            alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                            alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                            alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                            alstrErrorInfo.Add("MOREINFO", "Error while Updating SubProcess for Activity.");
                            objALChangeActivityStateError = new ALEngineError();
                            objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                             "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                            ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;

                            isDecisionTaken = false;
                            return ErrorReturned;
                          }
                        }

                        isDecisionTaken = false;
                        break;
                      // NEW-to-ACTIVE takes one of two routes. A start activity activates
                      // directly. Any other activity must pass the transition restriction check
                      // and then goes through the end-activity and subflow cases.
                      case "ACTIVE":
                        // Modify Activity Status to Active
                        startActivity = CheckStarActivity(ActivityNode);

                        if (startActivity)
                        {
                          // The activity's finish mode decides two things: whether the boolean
                          // passed to ModifyAcvityState is true, and whether the following
                          // activities are started right away.
                          isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                          if (isFinishModeCompleted)
                          {
                            // Start activity with the finish mode check passed: write Active with
                            // true as the boolean. Across this method that boolean is true only
                            // where CheckActivityFinishMode has just returned true.
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", true, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of Start Activity.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }
                            //Get Next Activities to Starts: - ONLY IN CASE OF START ACTIVITY, invoke StartNextActivities
                            if (WorkFlowProcessNode.HasChildren)
                            {
                              ErrorReturned = StartNextActivities(ActivityID, WorkFlowProcessNode);
                              if (ErrorReturned != null)
                              {
                                alstrErrorInfo = new StringDictionary();
                                alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                alstrErrorInfo.Add("MOREINFO", "Error while Starting Next Activities.");
                                objALChangeActivityStateError = new ALEngineError();
                                objALChangeActivityStateError.AppendError("ACTIVITY_STARTNEXTACTIVITIES_FAILED", this.GetType().ToString(),
                                                 "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                isDecisionTaken = false;
                                return ErrorReturned;
                              }
                            }

                            isDecisionTaken = false;
                          }
                          else
                          {
                            // Start activity whose finish mode check fails: written as Active with
                            // false, and no successors are started.
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of Start Activity.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }

                            isDecisionTaken = false;
                          }

                        }
                        else
                        {
                          // Non-start activities need the process's child nodes for the transition
                          // check. The guard after reading the process has already required them,
                          // so execution continues to the check.
                          if (!(WorkFlowProcessNode.HasChildren))
                            continue;

                          // With Check_IsSubmissionValid false, the transition restrictions are
                          // skipped and the activation goes ahead as if they passed.
                          if (Check_IsSubmissionValid == true)
                            TR_Condition = CheckTRCondition(ActivityNode, WorkFlowProcessNode);
                          else
                            TR_Condition = true;

                          if (TR_Condition == true)
                          {
                            // End activities can complete the whole process. Other activities
                            // instead go through the subflow and media-process handling.
                            endActivity = CheckEndActivity(ActivityNode);
                            if (endActivity)
                            {
                              isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                              if (isFinishModeCompleted)
                              {
                                // End activity with the finish mode check passed: activate with
                                // true, then consider completing the owning process.
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", true, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of End Activity.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }

                                //Get FinishMode of the Process if the Activity is an End Activity
                                isFinishModeCompleted = CheckProcessFinishMode(WorkFlowProcessNode);
                                // At this point ParentProcessID still holds the owning process id,
                                // because CheckWhetherSubflowActivity has not run on this path. A
                                // passing process finish mode therefore completes the process that
                                // owns this end activity.
                                if (isFinishModeCompleted)
                                {
                                  // Completes the owning process with true as the third argument.
                                  // A failure is reported as PROCESS_MODIFICATION_FAILED with the
                                  // process id added to the details.
                                  ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Completed", true, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of Parent Process.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                }

                                isDecisionTaken = false;
                              }
                              else
                              {
                                // End activity whose finish mode check fails: written as Active
                                // with false, and the owning process is left unchanged.
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of End Activity.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }

                                isDecisionTaken = false;

                              }
                            }
                            else
                            {
                              // For a middle activity, finds out whether it is a subflow. The out
                              // parameters replace ParentProcessID with the referred process,
                              // which is what IsSubflowMediaProcess receives below.
                              SubflowActivity = CheckWhetherSubflowActivity(ActivityNode, out ParentProcessID, out ProcessState);
                              isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                              // The boolean is true only for a non-subflow activity with a passing
                              // finish mode. The else branch covers both subflow activities and
                              // non-subflow activities whose finish mode check fails.
                              if (isFinishModeCompleted && !SubflowActivity)
                              {
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", true, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }
                                isDecisionTaken = false;
                              }
                              else
                              {
                                // A subflow activity whose referred process IsSubflowMediaProcess
                                // accepts, given the owning process's solution name, is put into
                                // "Submission In Progress" instead of Active. The error details
                                // then name that status, not the requested one.
                                if (SubflowActivity && IsSubflowMediaProcess(ParentProcessID,MediaSolution))
                                {
                                  ErrorReturned = ModifyAcvityState(ActivityNode, "Submission In Progress", "New", false, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", "Submission In Progress".ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                  isCompletedByDefault = true;
                                  isDecisionTaken = false;
                                }
                                else
                                {
                                  // Remaining cases, which are subflow activities outside the
                                  // media case and non-subflow activities without a passing finish
                                  // mode, become Active with false.
                                  ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                  isCompletedByDefault = true;
                                  isDecisionTaken = false;
                                }

                              }
                            }
                          }
                          else
                          {
                            // The transition restrictions did not pass: nothing is written and the
                            // loop ends. ErrorReturned is still null, so the caller receives the
                            // same null as after a successful change.
                            isCompletedByDefault = false;
                            isDecisionTaken = false;
                          }
                        }
                        break;
                      case "CANCELLED":
                        // NEW-to-CANCELLED writes Cancelled with "New" as the second string.
                        // Neither a subflow process nor any successor is touched.
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Cancelled", "New", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }

                        isDecisionTaken = false;
                        break;
                      default:
                        // Any other target from NEW that passed the matrix ends here, for example
                        // NEW to COMPLETED or ONHOLD under an ACTIVE process. The error is built
                        // but not returned at once. The loop stops and the normal exit returns it
                        // after the "Leaving" log entry.
                        alstrErrorInfo = new StringDictionary();
                        alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                        alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                        alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                        alstrErrorInfo.Add("MOREINFO", "Activity is in New state.");
                        objALChangeActivityStateError = new ALEngineError();
                        objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                         "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                        ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                        isDecisionTaken = false;
                        break;
                    }
                    break;
                  // DRAFT mirrors NEW for ACTIVE and CANCELLED but has no DRAFT target. The
                  // non-end writes pass "Draft" as the second string, while the start and end
                  // writes still pass "New".
                  case "DRAFT":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "ACTIVE":
                        // Start activity out of DRAFT: same decision as from NEW, activating with
                        // successors when the finish mode check passes and without them otherwise.
                        startActivity = CheckStarActivity(ActivityNode);

                        if (startActivity)
                        {
                          isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                          if (isFinishModeCompleted)
                          {
                            // Modify Activity Status to Active
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", true, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }

                            if (WorkFlowProcessNode.HasChildren)
                            {
                              // Successors are started only after the activity write has
                              // succeeded, so a failure here leaves the activity Active with its
                              // successors not started.
                              ErrorReturned = StartNextActivities(ActivityID, WorkFlowProcessNode);
                              if (ErrorReturned != null)
                              {
                                alstrErrorInfo = new StringDictionary();
                                alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                alstrErrorInfo.Add("MOREINFO", "Error while Starting Next Activities.");
                                objALChangeActivityStateError = new ALEngineError();
                                objALChangeActivityStateError.AppendError("ACTIVITY_STARTNEXTACTIVITIES_FAILED", this.GetType().ToString(),
                                                 "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                isDecisionTaken = false;
                                return ErrorReturned;
                              }
                            }
                            isDecisionTaken = false;
                          }
                          else
                          {
                            // Modify Activity Status to Active
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }

                            isDecisionTaken = false;
                          }
                        }
                        else
                        {
                          // Same guard as in the NEW branch; the process node is already known to
                          // have child nodes.
                          if (!(WorkFlowProcessNode.HasChildren))
                            continue;

                          // Check Transition restriction 
                          if (Check_IsSubmissionValid == true)
                            TR_Condition = CheckTRCondition(ActivityNode, WorkFlowProcessNode);
                          else
                            TR_Condition = true;

                          if (TR_Condition == true)
                          {
                            endActivity = CheckEndActivity(ActivityNode);
                            if (endActivity)
                            {
                              // End activity out of DRAFT: activation and a possible process
                              // completion follow the same rules as from NEW.
                              isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                              if (isFinishModeCompleted)
                              {
                                // Modify Activity Status to Active
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", true, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }

                                //Get FinishMode of the Process if the Activity is an End Activity
                                isFinishModeCompleted = CheckProcessFinishMode(WorkFlowProcessNode);
                                if (isFinishModeCompleted)
                                {
                                  // ParentProcessID is still the owning process here, because no
                                  // subflow check has replaced it on this path.
                                  ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Completed", true, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of Parent Process.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                }

                                isDecisionTaken = false;
                              }
                              else
                              {
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }
                                isDecisionTaken = false;
                              }
                            }
                            else
                            {
                              // The subflow check replaces ParentProcessID and ProcessState before
                              // the media-process test, exactly as in the NEW branch.
                              SubflowActivity = CheckWhetherSubflowActivity(ActivityNode, out ParentProcessID, out ProcessState);
                              isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                              if (isFinishModeCompleted && !SubflowActivity)
                              {
                                // Differs from the NEW branch only in passing "Draft" as the
                                // second string. The boolean is true because the finish mode check
                                // passed and the activity is not a subflow.
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Draft", true, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }
                                isDecisionTaken = false;
                              }
                              else
                              {
                                if (SubflowActivity && IsSubflowMediaProcess(ParentProcessID,MediaSolution))
                                {
                                  // Media subflow out of DRAFT: "Submission In Progress" with
                                  // "Draft" as the second string.
                                  ErrorReturned = ModifyAcvityState(ActivityNode, "Submission In Progress", "Draft", false, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", "Submission In Progress".ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                  isCompletedByDefault = true;
                                  isDecisionTaken = false;
                                }
                                else
                                {
                                  // Remaining middle activities out of DRAFT become Active with
                                  // false and "Draft" as the second string.
                                  ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Draft", false, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                  isCompletedByDefault = true;
                                  isDecisionTaken = false;
                                }
                              }
                            }
                          }
                          else
                          {
                            // A failed restriction check again ends without a write and without an
                            // error.
                            isCompletedByDefault = false;
                            isDecisionTaken = false;
                          }
                        }
                        break;
                      case "CANCELLED":

                        // DRAFT-to-CANCELLED passes "New" as the second string, not "Draft",
                        // unlike the non-end DRAFT activation paths.
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Cancelled", "New", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }


                        isDecisionTaken = false;
                        break;
                      default:
                        // Other targets from DRAFT, such as COMPLETED under an ACTIVE process, end
                        // here. These details carry only the activity id and a message, without
                        // the status keys.
                        alstrErrorInfo = new StringDictionary();
                        alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                        alstrErrorInfo.Add("MOREINFO", "Activity is in Draft state.");
                        objALChangeActivityStateError = new ALEngineError();
                        objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                         "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                        ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                        isDecisionTaken = false;
                        break;
                    }
                    break;
                  // SUBMISSION IN PROGRESS accepts ACTIVE and CANCELLED; every write from here
                  // passes "Submission In Progress" as the second string. The matrix allows this
                  // old status only while the process is NEW or DRAFT, and under those the only
                  // target it lists here is CANCELLED, since ACTIVE is not allowed.
                  case "SUBMISSION IN PROGRESS":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "ACTIVE":
                        // Start activity handling matches the NEW and DRAFT branches, including
                        // starting successors only when the finish mode check passes.
                        startActivity = CheckStarActivity(ActivityNode);

                        if (startActivity)
                        {
                          isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                          if (isFinishModeCompleted)
                          {
                            // Modify Activity Status to Active
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Submission In Progress", true, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }

                            if (WorkFlowProcessNode.HasChildren)
                            {
                              ErrorReturned = StartNextActivities(ActivityID, WorkFlowProcessNode);
                              if (ErrorReturned != null)
                              {
                                alstrErrorInfo = new StringDictionary();
                                alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                alstrErrorInfo.Add("MOREINFO", "Error while Starting Next Activities.");
                                objALChangeActivityStateError = new ALEngineError();
                                objALChangeActivityStateError.AppendError("ACTIVITY_STARTNEXTACTIVITIES_FAILED", this.GetType().ToString(),
                                                 "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                isDecisionTaken = false;
                                return ErrorReturned;
                              }
                            }

                            isDecisionTaken = false;
                          }
                          else
                          {
                            // Modify Activity Status to Active
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Submission In Progress", false, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }

                            isDecisionTaken = false;
                          }
                        }
                        else
                        {
                          // Same guard on the process's child nodes as in the earlier branches.
                          if (!(WorkFlowProcessNode.HasChildren))
                            continue;

                          if (Check_IsSubmissionValid == true)
                          {
                            // Check Transition restriction 
                            TR_Condition = CheckTRCondition(ActivityNode, WorkFlowProcessNode);
                          }
                          else
                          {
                            TR_Condition = true;
                          }

                          if (TR_Condition == true)
                          {
                            // End activities may complete the owning process after their own
                            // activation, as in the earlier branches.
                            endActivity = CheckEndActivity(ActivityNode);
                            if (endActivity)
                            {
                              isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                              if (isFinishModeCompleted)
                              {
                                // Modify Activity Status to Active
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Submission In Progress", true, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }

                                //Get FinishMode of the Process if the Activity is an End Activity
                                isFinishModeCompleted = CheckProcessFinishMode(WorkFlowProcessNode);
                                if (isFinishModeCompleted)
                                {
                                  // ParentProcessID has not been replaced on this path, so the
                                  // owning process is completed.
                                  ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Completed", true, TransferData);
                                  if (ErrorReturned != null)
                                  {
                                    alstrErrorInfo = new StringDictionary();
                                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                    alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                                    alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                    alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                    alstrErrorInfo.Add("MOREINFO", "Error while Updating the status of Parent Process.");
                                    objALChangeActivityStateError = new ALEngineError();
                                    objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                    isDecisionTaken = false;
                                    return ErrorReturned;
                                  }
                                }

                                isDecisionTaken = false;
                              }
                              else
                              {
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Submission In Progress", false, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }

                                isDecisionTaken = false;

                              }
                            }
                            else
                            {
                              // From this status there is no media-process branch: a subflow
                              // activity is always activated as Active with false. A non-subflow
                              // activity gets true when its finish mode check passes.
                              SubflowActivity = CheckWhetherSubflowActivity(ActivityNode, out ParentProcessID, out ProcessState);
                              isFinishModeCompleted = CheckActivityFinishMode(ActivityNode);
                              if (isFinishModeCompleted && !SubflowActivity)
                              {
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Submission In Progress", true, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }
                                isDecisionTaken = false;
                              }
                              else
                              {
                                ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "Submission In Progress", false, TransferData);
                                if (ErrorReturned != null)
                                {
                                  alstrErrorInfo = new StringDictionary();
                                  alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                  alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                  alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                  alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                                  objALChangeActivityStateError = new ALEngineError();
                                  objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                                   "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                  ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                  isDecisionTaken = false;
                                  return ErrorReturned;
                                }
                                // Records that the activity write succeeded. The loop still ends
                                // after this pass because isDecisionTaken is set to false.
                                isCompletedByDefault = true;
                                isDecisionTaken = false;
                              }
                            }
                          }
                          else
                          {
                            // A failed restriction check leaves the activity in Submission In
                            // Progress and returns null.
                            isCompletedByDefault = false;
                            isDecisionTaken = false;
                          }
                        }
                        break;
                      case "CANCELLED":
                        // Cancelling a submission passes "Submission In Progress" as the second
                        // string and cascades nothing.
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Cancelled", "Submission In Progress", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }

                        isDecisionTaken = false;
                        break;
                      default:
                        // Other targets, such as COMPLETED, end here with a message saying the
                        // activity is already in Submission In Progress.
                        alstrErrorInfo = new StringDictionary();
                        alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                        alstrErrorInfo.Add("MOREINFO", "Activity is already in Submission In Progress state.");
                        objALChangeActivityStateError = new ALEngineError();
                        objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                         "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                        ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                        isDecisionTaken = false;
                        break;
                    }
                    break;
                  // An active activity may be held, cancelled or completed; any other allowed
                  // target falls to the default error.
                  case "ACTIVE":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "ONHOLD":
                        // Modify Activity Status to On-Hold
                        ErrorReturned = ModifyAcvityState(ActivityNode, "OnHold", "Active", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }

                        //Make Status of the Process which is referred by Subflow Activity to OnHold
                        isCompletedByDefault = CheckWhetherSubflowActivity(ActivityNode.CreateNavigator(), out ParentProcessID, out ProcessState);
                        // Skips the cascade when the referred process is already ONHOLD, so a
                        // repeated hold does not write the process again.
                        if (isCompletedByDefault && ParentProcessID != null && !ProcessState.ToUpper().ToString().Equals("ONHOLD"))
                        {
                          ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "OnHold", true, TransferData);
                          if (ErrorReturned != null)
                          {
                            alstrErrorInfo = new StringDictionary();
                            alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                            alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                            alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                            alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                            alstrErrorInfo.Add("MOREINFO", "Error while Updating SubProcess for Activity.");
                            objALChangeActivityStateError = new ALEngineError();
                            objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                             "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                            ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                            isDecisionTaken = false;
                            return ErrorReturned;
                          }
                        }

                        isDecisionTaken = false;
                        break;
                      case "CANCELLED":
                        // Cancelling an active activity writes only the activity. No subflow
                        // process or successor is changed on this path.
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Cancelled", "Active", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }
                        isCompletedByDefault = true;
                        isDecisionTaken = false;
                        break;
                      case "COMPLETED":
                        // Completing writes Completed with "Active" as the second string. This is
                        // also the write that the OnHold-to-Active branch reaches on its second
                        // loop pass.
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Completed", "Active", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }
                        isCompletedByDefault = true;
                        isDecisionTaken = false;
                        break;
                      default:
                        // For example, ACTIVE to DRAFT passes the matrix under an ACTIVE process
                        // but is rejected here, and the details name the requested status.
                        alstrErrorInfo = new StringDictionary();
                        alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                        alstrErrorInfo.Add("ACTIVITYSTATUS", ActivityStatus.ToString());
                        alstrErrorInfo.Add("MOREINFO", "Activity in Active state.");
                        objALChangeActivityStateError = new ALEngineError();
                        objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                         "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                        ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                        isDecisionTaken = false;
                        break;
                    }
                    break;
                  // Resuming a held activity reactivates it and any referred subflow process. If
                  // its finish mode check passes, it runs a second pass that completes it.
                  case "ONHOLD":
                    switch (ActivityStatus.ToUpper())
                    {
                      case "ACTIVE":

                        // A start activity resumes without a transition restriction check. Other
                        // activities go through the check in the else-if branch.
                        startActivity = CheckStarActivity(ActivityNode.CreateNavigator());
                        if (startActivity)
                        {
                          // Modify Activity Status to Active
                          ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                          if (ErrorReturned != null)
                          {
                            alstrErrorInfo = new StringDictionary();
                            alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                            alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                            alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                            alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                            objALChangeActivityStateError = new ALEngineError();
                            objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                             "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                            ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                            isDecisionTaken = false;
                            return ErrorReturned;
                          }
                          // Marks the write as done, so the finish mode step below may turn the
                          // resume into a completion.
                          isCompletedByDefault = true;

                          //Make the status of referred Process by subflow Activity to Active - but not completed as end activity is not yet executed.
                          SubflowActivity = CheckWhetherSubflowActivity(ActivityNode.CreateNavigator(), out ParentProcessID, out ProcessState);
                          if (SubflowActivity && ParentProcessID != null && !ProcessState.ToUpper().Equals("ACTIVE"))
                          {
                            ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Active", true, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating SubProcess for Activity.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }
                          }
                        }
                        else if (WorkFlowProcessNode.HasChildren)
                        {
                          // The transition restriction check applies only to non-start activities
                          // and only when the caller asked for validation.
                          if (Check_IsSubmissionValid == true)
                          {
                            // Check Transition restriction 
                            TR_Condition = CheckTRCondition(ActivityNode, WorkFlowProcessNode);
                          }
                          else
                          {
                            TR_Condition = true;
                          }

                          if (TR_Condition == true)
                          {
                            // Modify Activity Status to Active
                            ErrorReturned = ModifyAcvityState(ActivityNode, "Active", "New", false, TransferData);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }
                            isCompletedByDefault = true;

                            //Make the status of referred Process by subflow Activity to Active - but not completed as end activity is not yet executed.
                            SubflowActivity = CheckWhetherSubflowActivity(ActivityNode.CreateNavigator(), out ParentProcessID, out ProcessState);
                            // The same reactivation of a referred subflow process as on the
                            // start-activity path.
                            if (SubflowActivity && ParentProcessID != null && !ProcessState.ToUpper().Equals("ACTIVE"))
                            {
                              ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Active", true, TransferData);
                              if (ErrorReturned != null)
                              {
                                alstrErrorInfo = new StringDictionary();
                                alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                                alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                                alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                                alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                                alstrErrorInfo.Add("MOREINFO", "Error while Updating SubProcess for Activity.");
                                objALChangeActivityStateError = new ALEngineError();
                                objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                                 "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                                ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                                isDecisionTaken = false;
                                return ErrorReturned;
                              }
                            }

                          }
                          else
                          {
                            // A failed restriction check leaves the activity OnHold. Both flags
                            // stay false, so the finish mode step below does nothing and null is
                            // returned.
                            isCompletedByDefault = false;
                            isDecisionTaken = false;
                          }
                        }

                        // Completion on resume: if the activity was activated and its finish mode
                        // check passes, the statuses become Active and Completed and the loop runs
                        // again. For example, an activity stored as ONHOLD with "Active" requested
                        // ends up Completed through a second write with "Completed" and "Active".
                        // The matrix is not checked again on that pass.
                        if (isCompletedByDefault)
                        {
                          isFinishModeCompleted = CheckActivityFinishMode(ActivityNode.CreateNavigator());
                          if (isFinishModeCompleted)
                          {
                            OldActivityStatus = "Active";
                            // Changing the argument also changes what later error details report
                            // as NEW_STATUS. A failure on the second pass therefore reports
                            // "Completed" even though the caller asked for "Active".
                            ActivityStatus = "Completed";
                            isDecisionTaken = true;
                          }
                          else
                          {
                            isDecisionTaken = false;
                          }
                        }
                        else
                        {
                          isDecisionTaken = false;
                        }
                        break;
                      case "CANCELLED":
                        // Cancelling a held activity passes "New" as the second string. It then
                        // cancels a referred subflow process and may start successors.
                        ErrorReturned = ModifyAcvityState(ActivityNode, "Cancelled", "New", false, TransferData);
                        if (ErrorReturned != null)
                        {
                          alstrErrorInfo = new StringDictionary();
                          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                          alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                          alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                          alstrErrorInfo.Add("MOREINFO", "Error while Updating Activity Status.");
                          objALChangeActivityStateError = new ALEngineError();
                          objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                          isDecisionTaken = false;
                          return ErrorReturned;
                        }
                        isCompletedByDefault = true;

                        //Make the status of referred Process by subflow Activity to Cancel
                        SubflowActivity = CheckWhetherSubflowActivity(ActivityNode.CreateNavigator(), out ParentProcessID, out ProcessState);
                        if (SubflowActivity && ParentProcessID != null && !ProcessState.ToUpper().Equals("CANCELLED"))
                        {
                          ErrorReturned = ChangeProcessState(Convert.ToUInt64(ParentProcessID), "Cancelled", true, TransferData);
                          if (ErrorReturned != null)
                          {
                            alstrErrorInfo = new StringDictionary();
                            alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                            alstrErrorInfo.Add("WORKFLOWPROCESSID", ParentProcessID);
                            alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                            alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                            alstrErrorInfo.Add("MOREINFO", "Error while Updating SubProcess for Activity.");
                            objALChangeActivityStateError = new ALEngineError();
                            objALChangeActivityStateError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                             "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                            ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                            isDecisionTaken = false;
                            return ErrorReturned;
                          }
                        }

                        if (isCompletedByDefault)
                        {
                          // After a cancellation, an activity that is not an end activity starts
                          // its successors, so the process can move past the cancelled step. An
                          // end activity starts nothing.
                          endActivity = CheckEndActivity(ActivityNode.CreateNavigator());
                          if (!endActivity && WorkFlowProcessNode.HasChildren)
                          {
                            ErrorReturned = StartNextActivities(ActivityID, WorkFlowProcessNode);
                            if (ErrorReturned != null)
                            {
                              alstrErrorInfo = new StringDictionary();
                              alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                              alstrErrorInfo.Add("PREVIOUS_STATUS", OldActivityStatus.ToString());
                              alstrErrorInfo.Add("NEW_STATUS", ActivityStatus.ToString());
                              alstrErrorInfo.Add("MOREINFO", "Error while Starting Next Activities.");
                              objALChangeActivityStateError = new ALEngineError();
                              objALChangeActivityStateError.AppendError("ACTIVITY_STARTNEXTACTIVITIES_FAILED", this.GetType().ToString(),
                                               "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                              ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                              isDecisionTaken = false;
                              return ErrorReturned;
                            }
                          }

                          isDecisionTaken = false;
                        }
                        else
                        {
                          isDecisionTaken = false;
                        }
                        break;
                      default:
                        // Other targets from ONHOLD, such as COMPLETED, end here with the
                        // requested status in the details.
                        alstrErrorInfo = new StringDictionary();
                        alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                        alstrErrorInfo.Add("ACTIVITYSTATUS", ActivityStatus.ToString());
                        alstrErrorInfo.Add("MOREINFO", "Activity is in OnHold state.");
                        objALChangeActivityStateError = new ALEngineError();
                        objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                         "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                        ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                        isDecisionTaken = false;
                        break;
                    }
                    break;
                  // CANCELLED and COMPLETED are final for an activity: any different status that
                  // passed the matrix is refused with an error naming the stored state.
                  case "CANCELLED":
                    alstrErrorInfo = new StringDictionary();
                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                    alstrErrorInfo.Add("ACTIVITYSTATUS", ActivityStatus.ToString());
                    alstrErrorInfo.Add("MOREINFO", "Activity is in Cancelled state.");
                    objALChangeActivityStateError = new ALEngineError();
                    objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                    isDecisionTaken = false;
                    break;
                  case "COMPLETED":
                    alstrErrorInfo = new StringDictionary();
                    alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
                    alstrErrorInfo.Add("ACTIVITYSTATUS", ActivityStatus.ToString());
                    alstrErrorInfo.Add("MOREINFO", "Activity is in Completed state.");
                    objALChangeActivityStateError = new ALEngineError();
                    objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                                     "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
                    ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
                    isDecisionTaken = false;
                    break;
                }
              }
            }
          }
          else
          {
            // The requested status is not allowed under the owning process's status, or that
            // status is missing. No write has happened.
            alstrErrorInfo = new StringDictionary();
            alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
            alstrErrorInfo.Add("ACTIVITYSTATUS", ActivityStatus.ToString());
            alstrErrorInfo.Add("MOREINFO", "Parent process status is different than new Activity status given.");
            objALChangeActivityStateError = new ALEngineError();
            objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                             "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
            ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
            return ErrorReturned;
          }
        }
        else
        {
          // The search itself failed. The request XML and the error from GetHierarchialData are
          // both attached, so the error shows what was asked for.
          alstrErrorInfo = new StringDictionary();
          alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
          alstrErrorInfo.Add("INPUTXML", GetActivityXML.ToString());
          alstrErrorInfo.Add("MOREINFO", "Error while reading Activity details.");
          objALChangeActivityStateError = new ALEngineError();
          objALChangeActivityStateError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(),
                           "ChangeActivityState()", null, alstrErrorInfo, null, ErrorReturned);
          ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
          return ErrorReturned;
        }
        #endregion
        // Reached after a write, after a no-op, after a failed restriction check, and after a
        // default-branch error. The return value tells these apart only as null versus error XML.
        ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeActivityState):- Leaving ChangeActivityState() function.");

        return ErrorReturned;
      }
      catch (Exception e)
      {
        // Any exception from parsing, a missing node, Convert.ToUInt64 or a helper lands here and
        // is wrapped with the exception itself as the cause. Only this path also sends the error
        // XML to ExceptionTracing.LogError.
        alstrErrorInfo = new StringDictionary();
        alstrErrorInfo.Add("ACTIVITYID", ActivityID.ToString());
        alstrErrorInfo.Add("ACTIVITYSTATUS", ActivityStatus);
        alstrErrorInfo.Add("MOREINFO", "Exception while changing Activity status.");
        objALChangeActivityStateError = new ALEngineError();
        objALChangeActivityStateError.AppendError("ACTIVITY_MODIFICATION_FAILED", this.GetType().ToString(),
                         "ChangeActivityState()", null, alstrErrorInfo, e, null);
        ErrorReturned = objALChangeActivityStateError.ErrorCollectionXML;
        // Logs the wrapped error for the tenant before returning it. Errors built in the branches
        // above are returned without this call.
        ExceptionTracing.LogError(TenantName, ErrorReturned);
        return ErrorReturned;
      }
    }
  }
}
