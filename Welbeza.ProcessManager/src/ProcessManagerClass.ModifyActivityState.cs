/*
 * Changes the stored state of one workflow activity and then announces the change to the process
 * queues. The method reads task type, solution name and activity information from the activity
 * fragment, then builds an ACTIVITY update message whose contents depend on the requested status.
 * It looks up the activity in the object store when it needs more detail. It sends the message as
 * an UPDATEDATA operation through OMInterface. For web service tasks that become Active, it calls
 * the service and then calls itself again to move the activity to Completed or Cancelled. Every
 * failure is wrapped in an ALEngineError collection and returned at once; a null return means
 * every step succeeded.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text ;
using System.Xml.Linq;
using Welbeza.Framework;
using Welbeza.Services.Engines;
namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{
		/// <summary>
		/// This Function Modifies the State of the Activity Depending Upon the Activity Status being Passed 
		/// </summary>
		/// <param name="ActivityNavigator"> XPathNavigator for the Activity XML fragment </param>
		/// <param name="ActivityStatus"> Activity Status to be modified </param>
		/// <param name="PrevActivtyStatus"> Previous Activity Status </param>
		/// <param name="MarkActivityComplete"> For marking Activity as complete irrespective of Input Activity State</param>
		/// <param name="TransferData"> For Data transfer</param>
		/// <returns> null if everything goes ok else the error collection XML </returns>
		private string ModifyAcvityState(XPathNavigator ActivityNavigator,string ActivityStatus,string PrevActivtyStatus,
			bool MarkActivityComplete, bool TransferData)
		{
			// Envelope that is passed by ref to OMInterface.Execute; it is also copied into the
			// error parameters when a write fails.
			string sInputXML = null;
			string sOutputXML = null;
			string sErrorXML = null;
			string sWebServiceError = null;
			// Set when an ordinary activity is being completed, meaning both start and end checks
			// returned false; it triggers the duration lookup and the full completion write
			// further down.
			bool bResult = false;
			// Set only on the Cancelled path; it triggers a store lookup so the cancelled activity
			// can be closed with its duration and 100 percent done.
			bool bSubflowActivity = false;
			long llActivityDuration = 0;
			long llCompletedDuration = 0;
			string sActivityInformationID = null;
			string sSubFlowProcessID = null;
			string sSubFlowProcessStatus = null;
			OMInterface objOMInterface=null;
			StringBuilder sbGetHierachialData = null;
			StringReader objStringReader = null;
			XPathDocument objXPathDocument = null;
			XPathNavigator objOutputNavigator = null;
			XPathNavigator objActInfoIDNavigator = null;
			XPathNavigator objDurationNavigator = null;
			string sActivityID = null;
			bool bBeginActivityFound = false;
			bool bEndActivityFound = false;
			// Set when either the start or the end check returns true; such activities get zero
			// duration and percent, and no ProcessInfrastructureQ message is sent for them.
			bool bCheckWhetherShouldBeMarkedComplete = false;
			string sTaskType = null;
			string sHumanTaskPackageDefID = null;
			string sHumanTaskProcessDefID = null;
			string sHumanTaskActivityDefID = null;
			string sStartMode = null;
			string sFinishMode = null;
			StringBuilder sbMsgAttributes = null;
			// Reused buffer for each OMInterface envelope; it is emptied before every use so that
			// no earlier envelope leaks into the next call.
			StringBuilder sbExeOutput = null;
			string sSolutionName = null;
			string sWorkflowProcessID = null;
			XPathNavigator NavSolutionName = null;
			XPathNavigator NavParent = null;

			sbExeOutput = new StringBuilder(250);
			
			#region "Getting the Task Type from the Activity XML"
			XPathNavigator NavTaskType = null;
			// The task type decides two things: whether a web service is invoked after the update,
			// and which queue messages are sent at the end.
			NavTaskType = ActivityNavigator.SelectSingleNode("TASKTYPE"); 
			if ((NavTaskType != null) && (!string.IsNullOrEmpty(NavTaskType.Value)))
			{
				sTaskType = NavTaskType.Value;
				if ((!string.IsNullOrEmpty(sTaskType)) && (sTaskType.ToUpper() == "TASKSERVICE") 
					&& (ActivityStatus.ToUpper() == "ACTIVE"))
				{
					// A TaskService activity going Active is not written as Completed here; it is
					// completed or cancelled later through the recursive call made after the
					// service invocation. Because of this, the forced completion block near the
					// end never runs for TaskService.
					MarkActivityComplete = false;
				}
			}
			#endregion

			#region "Get SolutionName using Navigator."
			// The solution name comes either from the WORKFLOWPROCESS under the activity's
			// PROCESS_ACTIVITY relation or, failing that, from the WORKFLOWPROCESSCOLLECTION at
			// the document root.
			NavParent = ActivityNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
			if (NavParent != null)
			{
				sSolutionName = NavParent.SelectSingleNode("SOLUTIONNAME").Value;
				sWorkflowProcessID = NavParent.SelectSingleNode("WORKFLOWPROCESSID").Value;
			}

			if (NavParent == null)
			{
				// A clone is moved to the root so that the caller's ActivityNavigator keeps its
				// position on the activity node.
				XPathNavigator NavigatorCopy = ActivityNavigator.Clone();
				NavigatorCopy.MoveToRoot();
				NavParent = NavigatorCopy.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
				if (NavParent != null)
				{
					sSolutionName = NavParent.SelectSingleNode("SOLUTIONNAME").Value;
				}
			}
			#endregion

            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ModifyAcvityState):- Entered in ModifyAcvityState() function.");
			
			sbGetHierachialData = new StringBuilder(250);
			sbMsgAttributes = new StringBuilder(500);
			// One OMInterface serves every store read (GetHierarchialData) and write (Execute) in
			// this call, all made under the current user, language and tenant.
			objOMInterface = new OMInterface(UserID,CurrentLanguage,TenantName);
			sActivityID = ActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
			// These IDs and modes are captured once here and reused by the message building and
			// the ProcessQ calls below. FINISHMODE is optional, so sFinishMode stays null when it
			// is absent.
			XPathNavigator objActinfoNav = ActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
			if (objActinfoNav != null)
			{
				sActivityInformationID=objActinfoNav.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
				sHumanTaskPackageDefID=objActinfoNav.SelectSingleNode("PACKAGEDEFINITIONID").Value;
				sHumanTaskProcessDefID=objActinfoNav.SelectSingleNode("PROCESSDEFINITIONID").Value;
				sHumanTaskActivityDefID=objActinfoNav.SelectSingleNode("ACTIVITYDEFINITIONID").Value;
				sStartMode=objActinfoNav.SelectSingleNode("STARTMODE").Value;
				if (objActinfoNav.SelectSingleNode("FINISHMODE") != null)
				{
					sFinishMode = objActinfoNav.SelectSingleNode("FINISHMODE").Value;
				}
			}
			// The ACTIVITY element is left open on purpose; each later branch appends its child
			// elements, and whichever branch sends the update closes the element.
			sbMsgAttributes.Append("<ACTIVITY MODIFIED=\'TRUE\'>\r\n" +
				"                                            <ACTIVITYID>" + sActivityID + "</ACTIVITYID>");
			// With MarkActivityComplete the status is written as Completed even when the requested
			// status is Active. For example, Active with MarkActivityComplete true stores
			// Completed.
			if (!MarkActivityComplete)
			{
				sbMsgAttributes.Append("<STATUS>"+ActivityStatus+"</STATUS>");
			}
			else
			{
				sbMsgAttributes.Append("<STATUS>Completed</STATUS>");
			}
			
			// Submission In Progress is handled exactly like Active. The comparison is
			// case-insensitive through ToUpper.
			if ((ActivityStatus.ToUpper() == "ACTIVE") || (ActivityStatus.ToUpper() == "SUBMISSION IN PROGRESS"))
			{
				// Reads sStartMode, which is only filled when the fragment carries
				// ACTIVITY_INFORMATION/ACTIVITYINFORMATION. An AutoManual start mode is turned
				// into Manual once the activity starts.
				if (sStartMode.ToUpper() == "AUTOMANUAL")
				{
					sbMsgAttributes.Append("<ACTIVITY_INFORMATION TYPE=\'RELATION\'>\r\n" +
						"                                                    <ACTIVITYINFORMATION MODIFIED=\'TRUE\'>\r\n" +
						"                                                        <ACTIVITYINFORMATIONID>" + sActivityInformationID +
						"</ACTIVITYINFORMATIONID>\r\n" +
						"                                                        <STARTMODE>Manual</STARTMODE>\r\n" +
						"                                                    </ACTIVITYINFORMATION>\r\n" +
						"                                                   </ACTIVITY_INFORMATION>"); 
				}
				// When resuming from OnHold, no new start date is written, so the first start date
				// is kept. In that case no end date or completion check follows either, even when
				// completion is forced.
				if (PrevActivtyStatus.ToUpper() != "ONHOLD")
				{
					// Dates are written as separate DAY, MONTH, YEAR, HOUR, MINUTE and SECOND
					// elements taken from the server's local clock.
					sbMsgAttributes.Append("<ACTUALSTARTDATE>" +
						"<DAY>" + DateTime.Now.Day.ToString() + "</DAY>" +
						"<MONTH>" + DateTime.Now.Month.ToString() + "</MONTH>" +
						"<YEAR>" + DateTime.Now.Year.ToString() + "</YEAR>" +
						"<HOUR>" + DateTime.Now.Hour.ToString() + "</HOUR>" +
						"<MINUTE>" + DateTime.Now.Minute.ToString() + "</MINUTE>" +
						"<SECOND>" + DateTime.Now.Second.ToString() + "</SECOND>" + "</ACTUALSTARTDATE>");
					if (MarkActivityComplete)
					{
						sbMsgAttributes.Append("<ACTUALENDDATE>" +
							"<DAY>" + DateTime.Now.Day.ToString() + "</DAY>" +
							"<MONTH>" + DateTime.Now.Month.ToString() + "</MONTH>" +
							"<YEAR>" + DateTime.Now.Year.ToString() + "</YEAR>" +
							"<HOUR>" + DateTime.Now.Hour.ToString() + "</HOUR>" +
							"<MINUTE>" + DateTime.Now.Minute.ToString() + "</MINUTE>" +
							"<SECOND>" + DateTime.Now.Second.ToString() + "</SECOND>" +
							"</ACTUALENDDATE>");
						// With forced completion, an Active activity is also given an end date. It
						// is then classified just as an explicit Completed status would be.
						bBeginActivityFound = CheckStarActivity(ActivityNavigator);
						if (!bBeginActivityFound)
						{
							bEndActivityFound = CheckEndActivity(ActivityNavigator);
							if (!bEndActivityFound)
							{
								bResult = true;
							}
							else
							{
								bCheckWhetherShouldBeMarkedComplete = true;
							}
						}
						else 
						{
							bCheckWhetherShouldBeMarkedComplete = true;
						}
					}
				}
			}
			else if (ActivityStatus.ToUpper() == "COMPLETED")
			{
				// Completed status gets an end date. The start and end checks then decide between
				// the zeroed update, set by bCheckWhetherShouldBeMarkedComplete, and the duration
				// lookup, set by bResult.
				sbMsgAttributes.Append("<ACTUALENDDATE>" +
					"<DAY>" + DateTime.Now.Day.ToString() + "</DAY>" +
					"<MONTH>" + DateTime.Now.Month.ToString() + "</MONTH>" +
					"<YEAR>" + DateTime.Now.Year.ToString() + "</YEAR>" +
					"<HOUR>" + DateTime.Now.Hour.ToString() + "</HOUR>" +
					"<MINUTE>" + DateTime.Now.Minute.ToString() + "</MINUTE>" +
					"<SECOND>" + DateTime.Now.Second.ToString() + "</SECOND>" +
					"</ACTUALENDDATE>");
				bBeginActivityFound = CheckStarActivity(ActivityNavigator);
				if (!bBeginActivityFound)
				{
					bEndActivityFound = CheckEndActivity(ActivityNavigator);
					if (!bEndActivityFound)
					{
						bResult = true;
					}
					else 
					{
						bCheckWhetherShouldBeMarkedComplete = true;
					}
				}
				else 
				{
					bCheckWhetherShouldBeMarkedComplete = true;
				}
			}
			else if (ActivityStatus.ToUpper() == "CANCELLED")
			{
				// Cancelled status only stamps the end date here; the duration lookup below
				// decides whether to add activity information.
				sbMsgAttributes.Append("<ACTUALENDDATE>" +
					"<DAY>" + DateTime.Now.Day.ToString() + "</DAY>" +
					"<MONTH>" + DateTime.Now.Month.ToString() + "</MONTH>" +
					"<YEAR>" + DateTime.Now.Year.ToString() + "</YEAR>" +
					"<HOUR>" + DateTime.Now.Hour.ToString() + "</HOUR>" +
					"<MINUTE>" + DateTime.Now.Minute.ToString() + "</MINUTE>" +
					"<SECOND>" + DateTime.Now.Second.ToString() + "</SECOND>" +
					"</ACTUALENDDATE>");
				bSubflowActivity = true;
			}
			if (bCheckWhetherShouldBeMarkedComplete)
			{
				// For start or end activities, the ACTIVITYINFORMATIONID is taken from the
				// fragment when it is present there with children. Otherwise the store is searched
				// by ACTIVITYID.
				objActInfoIDNavigator = ActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
				if ((objActInfoIDNavigator != null) && (objActInfoIDNavigator.HasChildren))
				{
					sActivityInformationID = objActInfoIDNavigator.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
				}
				else
				{
					// The search selects ACTIVITYID plus the related ACTIVITYINFORMATIONID and
					// filters on ACTIVITYID equal to this activity, without case sensitivity.
					sbGetHierachialData.Append("<SEARCH>\r\n" +
						"\t                                                    <TARGETOBJECT>ACTIVITY</TARGETOBJECT>\r\n" +
						"\t                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
						"\t                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
						"\t                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
						"\t                                                    <TARGETENTITY>\r\n" +
						"\t\t                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
						"\t\t                                                    <SELECTLIST>\r\n" +
						"\t\t\t                                                    <EXPRESSION>\r\n" +
						"\t\t\t\t                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n" +
						"\t\t\t\t                                                    <ALIAS>ACTIVITYID</ALIAS>\r\n" +
						"\t\t\t                                                    </EXPRESSION>\r\n" +
						"\t\t                                                    </SELECTLIST>\r\n" +
						"\t\t                                                    <RELATIONSHIP NAME=\'ACTIVITY_INFORMATION\'>\r\n" +
						"\t\t\t                                                    <SELECTLIST>\r\n" +
						"\t\t\t\t                                                    <EXPRESSION>\r\n" +
						"\t\t\t\t\t                                                    <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>\r\n" +
						"\t\t\t\t\t                                                    <ALIAS>ACTIVITYINFORMATIONID</ALIAS>\r\n" +
						"\t\t\t\t                                                    </EXPRESSION>\r\n" +
						"\t\t\t                                                    </SELECTLIST>\r\n" +
						"\t\t                                                    </RELATIONSHIP>\r\n" +
						"\t\t                                                    <FILTERLIST>\r\n" +
						"\t\t\t                                                    <FILTER>\r\n" +
						"\t\t\t\t                                                    <EXPRESSION>ACTIVITYID</EXPRESSION>\r\n" +
						"\t\t\t\t                                                    <OPERATOR>EQUALTO</OPERATOR>\r\n" +
						"\t\t\t\t\t\t                                            <EXPRESSIONVALUE>" + sActivityID + "</EXPRESSIONVALUE>\r\n" +
						"\t\t\t\t\t\t                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
						"\t\t\t\t                                                    <FILTERID>1</FILTERID>\r\n" +
						"\t\t\t                                                    </FILTER>\r\n" +
						"\t\t                                                    </FILTERLIST>\r\n" +
						"\t                                                    </TARGETENTITY>\r\n" +
						"                                                    </SEARCH>");
					// A null return means success, and the result XML arrives in sOutputXML
					// through ref. Any other value is the store's error XML.
					sErrorXML = objOMInterface.GetHierarchialData(sbGetHierachialData.ToString(),ref sOutputXML);
					if (sErrorXML == null)
					{
						objStringReader = new StringReader(sOutputXML);
						objXPathDocument = new XPathDocument(objStringReader);
						objOutputNavigator = objXPathDocument.CreateNavigator();
						XPathNavigator objActivityNav = objOutputNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
						// Expects the search result to contain ACTIVITYCOLLECTION/ACTIVITY. If no
						// information node with children is found, sActivityInformationID keeps
						// the value read earlier from the fragment.
						objActInfoIDNavigator = objActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
						if ((objActInfoIDNavigator != null) && (objActInfoIDNavigator.HasChildren))
						{
							sActivityInformationID = objActInfoIDNavigator.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
						}
					}
					else
					{
						// A failed read returns before anything is written. The store's error XML
						// is nested inside an ACTIVITY_READ_FAILED entry, together with the
						// activity ID and both statuses.
						StringDictionary sbErrParams = new StringDictionary();
						sbErrParams.Add("ACTIVITYID",sActivityID.ToString());
						sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
						sbErrParams.Add("NEW_STATUS",ActivityStatus);
						sbErrParams.Add("MOREINFO", "GetHierarchicalData for getting Activity Details failed");
						ALEngineError objEngineError = new ALEngineError();
						objEngineError.AppendError("ACTIVITY_READ_FAILED",this.GetType().ToString(),"ModifyActivityState()",null,sbErrParams,null,sErrorXML);
						sErrorXML = objEngineError.ErrorCollectionXML;
						return sErrorXML;
					}
				}
				// Start and end activities are recorded with COMPLETEDDURATION and PERCENTDONE
				// both set to 0.
				sbMsgAttributes.Append("<ACTIVITY_INFORMATION TYPE=\'RELATION\'>\r\n" +
					"                                                <ACTIVITYINFORMATION MODIFIED=\'TRUE\'>\r\n" +
					"                                                    <ACTIVITYINFORMATIONID>" + sActivityInformationID + "</ACTIVITYINFORMATIONID>\r\n" +
					"                                                    <COMPLETEDDURATION>0</COMPLETEDDURATION>\r\n" +
					"                                                    <PERCENTDONE>0</PERCENTDONE>\r\n" +
					"                                                </ACTIVITYINFORMATION>\r\n"	+
					"                                            </ACTIVITY_INFORMATION>");
			}
			if (bSubflowActivity)
			{
				// Besides the activity information, this search asks for ACTUALSTARTDATE,
				// IMPLEMENTATIONTYPE, DURATION and the SUBFLOWACTIVITY relation's
				// WORKFLOWPROCESSID and STATUS. CheckWhetherSubflowActivity uses the subflow
				// relation.
				sbGetHierachialData.Append("<SEARCH>\r\n" +
					"\t                                                <TARGETOBJECT>ACTIVITY</TARGETOBJECT>\r\n" +
					"\t                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
					"\t                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
					"\t                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
					"\t                                                <TARGETENTITY>\r\n" +
					"\t\t                                                <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
					"\t\t                                                <SELECTLIST>\r\n" +
					"\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t                                                <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n" +
					"\t\t\t\t                                                <ALIAS>ACTIVITYID</ALIAS>\r\n" +
					"\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t                                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>\r\n" +
					"\t\t\t\t                                                <ALIAS>ACTUALSTARTDATE</ALIAS>\r\n" +
					"\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t                                                <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>\r\n" +
					"\t\t\t\t                                                <ALIAS>IMPLEMENTATIONTYPE</ALIAS>\r\n" +
					"\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t                                                </SELECTLIST>\r\n" +
					"\t\t                                                <RELATIONSHIP NAME=\'ACTIVITY_INFORMATION\'>\r\n" +
					"\t\t\t                                                <SELECTLIST>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>ACTIVITYINFORMATIONID</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>DURATION</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>DURATION</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                </SELECTLIST>\r\n" +
					"\t\t                                                </RELATIONSHIP>\r\n" +
					"\t\t                                                <RELATIONSHIP NAME=\'SUBFLOWACTIVITY\'>\r\n" +
					"\t\t\t                                                <SELECTLIST>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>STATUS</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>STATUS</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                </SELECTLIST>\r\n" +
					"\t\t                                                </RELATIONSHIP>\r\n" +
					"\t\t                                                <FILTERLIST>\r\n" +
					"\t\t\t                                                <FILTER>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>ACTIVITYID</EXPRESSION>\r\n" +
					"\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
					"\t\t\t\t\t                                            <EXPRESSIONVALUE>"+sActivityID+"</EXPRESSIONVALUE>\r\n" +
					"\t\t\t\t\t                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
					"\t\t\t\t                                                <FILTERID>1</FILTERID>\r\n" +
					"\t\t\t                                                </FILTER>\r\n" +
					"\t\t                                                </FILTERLIST>\r\n" +
					"\t                                                </TARGETENTITY>\r\n" +
					"                                                </SEARCH>");
				sErrorXML = objOMInterface.GetHierarchialData(sbGetHierachialData.ToString(),ref sOutputXML);
				if (sErrorXML == null)
				{
					objStringReader = new StringReader(sOutputXML);
					objXPathDocument = new XPathDocument(objStringReader);
					objOutputNavigator = objXPathDocument.CreateNavigator();
					XPathNavigator objActivityNav = objOutputNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
					// The flag variable is reused for the subflow result. When the subflow check
					// returns true, no activity information is added, and only status and end date
					// are written.
					bBeginActivityFound = CheckWhetherSubflowActivity(objActivityNav,out sSubFlowProcessID,out sSubFlowProcessStatus);
					if (!bBeginActivityFound)
					{
						objActInfoIDNavigator = objActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
						if ((objActInfoIDNavigator != null) && (objActInfoIDNavigator.HasChildren))
						{
							sActivityInformationID = objActInfoIDNavigator.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
							objDurationNavigator = objActInfoIDNavigator.SelectSingleNode("DURATION");
							if ((objDurationNavigator != null) && (objDurationNavigator.Value != ""))
							{
								// An empty DURATION is skipped and a missing DURATION leaves 0. A
								// non-numeric value makes Convert.ToInt64 throw a FormatException.
								llActivityDuration = Convert.ToInt64(objDurationNavigator.Value);
							}
						}
						// The completed duration equals the planned duration. For example,
						// DURATION 8 is written as COMPLETEDDURATION 8 with PERCENTDONE 100.
						llCompletedDuration = llActivityDuration;
						string sPercentDone = "100";
						sbMsgAttributes.Append("<ACTIVITY_INFORMATION TYPE=\'RELATION\'>\r\n" +
							"                                                        <ACTIVITYINFORMATION MODIFIED=\'TRUE\'>\r\n" +
							"                                                            <ACTIVITYINFORMATIONID>" + sActivityInformationID + "</ACTIVITYINFORMATIONID>\r\n" +
							"                                                            <COMPLETEDDURATION>" + llCompletedDuration.ToString() + "</COMPLETEDDURATION>\r\n" +
							"                                                            <PERCENTDONE>" + sPercentDone + "</PERCENTDONE>\r\n" +
							"                                                        </ACTIVITYINFORMATION>\r\n" +
							"                                                    </ACTIVITY_INFORMATION>");
					}
				}
				else
				{
					StringDictionary sbErrParams = new StringDictionary();
					sbErrParams.Add("ACTIVITYID",sActivityID.ToString());
					sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
					sbErrParams.Add("NEW_STATUS",ActivityStatus);
					sbErrParams.Add("MOREINFO", "GetHierarchicalData for getting Activity Duration failed");
					ALEngineError objEngineError = new ALEngineError();
					objEngineError.AppendError("ACTIVITY_READ_FAILED",this.GetType().ToString(),"ModifyActivityState()",null,sbErrParams,null,sErrorXML);
					sErrorXML = objEngineError.ErrorCollectionXML;
					return sErrorXML;
				}
			}
			if (bResult)
			{
				// This is the same lookup as on the Cancelled path, but here the result drives the
				// complete write, which includes the optional FINISHMODE.
				sbGetHierachialData.Append("<SEARCH>\r\n" +
					"\t                                                <TARGETOBJECT>ACTIVITY</TARGETOBJECT>\r\n" +
					"\t                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
					"\t                                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
					"\t                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
					"\t                                                <TARGETENTITY>\r\n" +
					"\t\t                                                <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n" +
					"\t\t                                                <SELECTLIST>\r\n" +
					"\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t                                                <FIELDNAME>ACTIVITYID</FIELDNAME>'\r\n" +
					"\t\t\t\t                                                <ALIAS>ACTIVITYID</ALIAS>\r\n" +
					"\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t                                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>\r\n" +
					"\t\t\t\t                                                <ALIAS>ACTUALSTARTDATE</ALIAS>\r\n" +
					"\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t                                                <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>\r\n" +
					"\t\t\t\t                                                <ALIAS>IMPLEMENTATIONTYPE</ALIAS>\r\n" +
					"\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t                                                </SELECTLIST>\r\n" +
					"\t\t                                                <RELATIONSHIP NAME=\'ACTIVITY_INFORMATION\'>\r\n" +
					"\t\t\t                                                <SELECTLIST>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>ACTIVITYINFORMATIONID</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>DURATION</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>DURATION</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                </SELECTLIST>\r\n" +
					"\t\t                                                </RELATIONSHIP>\r\n" +
					"\t\t                                                <RELATIONSHIP NAME=\'SUBFLOWACTIVITY\'>\r\n" +
					"\t\t\t                                                <SELECTLIST>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>\r\n" +
					"\t\t\t\t\t                                                <FIELDNAME>STATUS</FIELDNAME>\r\n" +
					"\t\t\t\t\t                                                <ALIAS>STATUS</ALIAS>\r\n" +
					"\t\t\t\t                                                </EXPRESSION>\r\n" +
					"\t\t\t                                                </SELECTLIST>\r\n" +
					"\t\t                                                </RELATIONSHIP>\r\n" +
					"\t\t                                                <FILTERLIST>\r\n" +
					"\t\t\t                                                <FILTER>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>ACTIVITYID</EXPRESSION>\r\n" +
					"\t\t\t\t                                                <OPERATOR>EQUALTO</OPERATOR>\r\n" +
					"\t\t\t\t\t                                            <EXPRESSIONVALUE>" + sActivityID + "</EXPRESSIONVALUE>\r\n" +
					"\t\t\t\t\t                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
					"\t\t\t\t                                                <FILTERID>1</FILTERID>\r\n" +
					"\t\t\t                                                </FILTER>\r\n" +
					"\t\t                                                </FILTERLIST>\r\n" +
					"\t                                                </TARGETENTITY>\r\n" +
					"                                                </SEARCH>");
				sErrorXML = objOMInterface.GetHierarchialData(sbGetHierachialData.ToString(),ref sOutputXML);
				if (sErrorXML == null)
				{
					objStringReader = new StringReader(sOutputXML);
					objXPathDocument = new XPathDocument(objStringReader);
					objOutputNavigator = objXPathDocument.CreateNavigator();
					XPathNavigator objActivityNav = objOutputNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
					// When the subflow check returns true, the else branch below writes only
					// status and dates, without activity information.
					bBeginActivityFound = CheckWhetherSubflowActivity(objActivityNav,out sSubFlowProcessID,out sSubFlowProcessStatus);
					if (!bBeginActivityFound)
					{
						objActInfoIDNavigator = objActivityNav.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
						if ((objActInfoIDNavigator != null) && (objActInfoIDNavigator.HasChildren))
						{
							sActivityInformationID = objActInfoIDNavigator.SelectSingleNode("ACTIVITYINFORMATIONID").Value;
							objDurationNavigator = objActInfoIDNavigator.SelectSingleNode("DURATION");
							if ((objDurationNavigator != null) && (objDurationNavigator.Value != ""))
							{
								llActivityDuration = Convert.ToInt64(objDurationNavigator.Value);
							}
						}
						llCompletedDuration = llActivityDuration;
						// The ACTIVITYINFORMATION element is left open here so that FINISHMODE can
						// be inserted before it is closed.
						sbMsgAttributes.Append("<ACTIVITY_INFORMATION TYPE=\'RELATION\'>\r\n" +
							"                                                            <ACTIVITYINFORMATION MODIFIED=\'TRUE\'>\r\n" +
							"                                                                <ACTIVITYINFORMATIONID>" + sActivityInformationID + "</ACTIVITYINFORMATIONID>\r\n" +
							"                                                                <COMPLETEDDURATION>" + llCompletedDuration.ToString() + "</COMPLETEDDURATION>\r\n" +
							"                                                                <PERCENTDONE>100</PERCENTDONE>");
						if (!string.IsNullOrEmpty(sFinishMode))
						{
							// An AutoManual finish mode becomes Manual only when the completion
							// was forced by MarkActivityComplete. A plain Completed request leaves
							// it unchanged.
							if ((MarkActivityComplete) && (sFinishMode.ToUpper()=="AUTOMANUAL"))
							{
								sbMsgAttributes.Append("<FINISHMODE>Manual</FINISHMODE>");
							}
						}
						sbMsgAttributes.Append("</ACTIVITYINFORMATION>\r\n" +
							"                                                               </ACTIVITY_INFORMATION>\r\n" +
							"                                                          </ACTIVITY>");
						// Wraps the activity message as an ENTITY/UPDATEDATA operation with
						// TRANSACTION TRUE and sends it through OMInterface.Execute.
						sbExeOutput.Remove(0,sbExeOutput.Length);
						sbExeOutput.Append("<INPUTXML>\r\n" +
							"                                                        <OPERATION>\r\n" +
							"                                                            <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
							"                                                            <METHOD>UPDATEDATA</METHOD>\r\n" +
							"                                                            <PARAM Name=\'INPUTXML\'>" + sbMsgAttributes.ToString() + "</PARAM>\r\n" +
							"                                                        </OPERATION>\r\n" +
							"                                                        <TRANSACTION>TRUE</TRANSACTION>\r\n" +
							"                                                    </INPUTXML>");
						sInputXML = sbExeOutput.ToString();
						sErrorXML = objOMInterface.Execute(ref sInputXML);
						// A non-null result from Execute is the store's error. It is wrapped as
						// ACTIVITY_MODIFICATION_FAILED together with the sent envelope, so no
						// queue message is sent for an update that failed.
						if (sErrorXML != null)
						{
							StringDictionary sbErrParams = new StringDictionary();
							sbErrParams.Add("ACTIVITYID",sActivityID);
							sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
							sbErrParams.Add("NEW_STATUS",ActivityStatus);
							sbErrParams.Add("INPUTXML",sInputXML);
							sbErrParams.Add("MOREINFO", "Error while updating Actual Duration and PercentDone.");
							ALEngineError objEngineError = new ALEngineError();
							objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
							sErrorXML = objEngineError.ErrorCollectionXML;
							return sErrorXML;
						}							
					}
					else
					{
						// For a subflow activity, the ACTIVITY element is closed directly, so only
						// status and dates are updated.
						sbMsgAttributes.Append("</ACTIVITY>");
						sbExeOutput.Remove(0,sbExeOutput.Length);
						sbExeOutput.Append("<INPUTXML>\r\n" +
							"                                                        <OPERATION>\r\n" +
							"                                                            <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
							"                                                            <METHOD>UPDATEDATA</METHOD>\r\n" +
							"                                                            <PARAM Name=\'INPUTXML\'>" + sbMsgAttributes.ToString() + "</PARAM>\r\n" +
							"                                                        </OPERATION>\r\n" +
							"                                                        <TRANSACTION>TRUE</TRANSACTION>\r\n" +
							"                                                    </INPUTXML>");
						sInputXML = sbExeOutput.ToString();
						sErrorXML = objOMInterface.Execute(ref sInputXML);
						if (sErrorXML != null)
						{
							StringDictionary sbErrParams = new StringDictionary();
							sbErrParams.Add("ACTIVITYID",sActivityID);
							sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
							sbErrParams.Add("NEW_STATUS",ActivityStatus);
							sbErrParams.Add("INPUTXML",sInputXML);
							sbErrParams.Add("MOREINFO", "Error while updating Activity Status.");
							ALEngineError objEngineError = new ALEngineError();
							objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
							sErrorXML = objEngineError.ErrorCollectionXML;
							return sErrorXML;
						}
					}
				}
				else
				{
					// A failed duration lookup returns before any update is written.
					StringDictionary sbErrParams = new StringDictionary();
					sbErrParams.Add("ACTIVITYID",sActivityID.ToString());
					sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
					sbErrParams.Add("NEW_STATUS",ActivityStatus);
					sbErrParams.Add("MOREINFO", "GetHierarchicalData for getting Activity Duration and Actual Start Date failed");
					ALEngineError objEngineError = new ALEngineError();
					objEngineError.AppendError("ACTIVITY_READ_FAILED",this.GetType().ToString(),"ModifyActivityState()",null,sbErrParams,null,sErrorXML);
					sErrorXML = objEngineError.ErrorCollectionXML;
					return sErrorXML;
				}
			}
			else
			{
				// This path covers every case where bResult is false: Draft, OnHold, Cancelled,
				// start or end activities, Active without forced completion, and resumption from
				// OnHold. Any activity information appended above goes out in this one write.
				sbMsgAttributes.Append("</ACTIVITY>");
				sbExeOutput.Remove(0,sbExeOutput.Length);
				sbExeOutput.Append("<INPUTXML>\r\n" +
					"                                                <OPERATION>\r\n" +
					"                                                    <OBJECTNAME>ENTITY</OBJECTNAME>\r\n" +
					"                                                    <METHOD>UPDATEDATA</METHOD>\r\n" +
					"                                                    <PARAM Name=\'INPUTXML\'>" + sbMsgAttributes.ToString() + "</PARAM>\r\n" +
					"                                                </OPERATION>\r\n" +
					"                                                <TRANSACTION>TRUE</TRANSACTION>\r\n" +
					"                                            </INPUTXML>");
				sInputXML = sbExeOutput.ToString();
				sErrorXML = objOMInterface.Execute(ref sInputXML);
				if (sErrorXML != null)
				{
					StringDictionary sbErrParams = new StringDictionary();
					sbErrParams.Add("ACTIVITYID",sActivityID);
					sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
					sbErrParams.Add("NEW_STATUS",ActivityStatus);
					sbErrParams.Add("MOREINFO", "Error while updating Activity Status.");
					ALEngineError objEngineError = new ALEngineError();
					objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
					sErrorXML = objEngineError.ErrorCollectionXML;
					return sErrorXML;
				}
			}
			// The web service is called only after the Active status has been stored without
			// error. The result of the call decides the follow-up state.
			if ((!string.IsNullOrEmpty(sTaskType)) && (sTaskType.ToUpper() == "TASKSERVICE") && (ActivityStatus.ToUpper() == "ACTIVE") && 
				(string.IsNullOrEmpty(sErrorXML)))
			{
				// An empty result means the call succeeded. The activity is then moved to
				// Completed by a recursive call with MarkActivityComplete false. Because that
				// inner call's status is no longer Active, this block does not run again there.
				sWebServiceError = invoke_WebServiceActivity(ActivityNavigator);
				if (string.IsNullOrEmpty(sWebServiceError))
				{

					// The recursive call performs its own store update and sends its own queue
					// messages for the Active to Completed transition.
					sErrorXML = ModifyAcvityState(ActivityNavigator,"Completed","Active",false,TransferData);
					if (sErrorXML != null)
					{
						StringDictionary sbErrParams = new StringDictionary();
						sbErrParams.Add("ACTIVITYID",sActivityID);
						sbErrParams.Add("PREVIOUS_STATUS","Active");
						sbErrParams.Add("NEW_STATUS","Completed");
						sbErrParams.Add("MOREINFO", "Error while updating Activity Status for WebService Activity.");
						ALEngineError objEngineError = new ALEngineError();
						objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
						sErrorXML = objEngineError.ErrorCollectionXML;
						return sErrorXML;
					}
				}
				else 
				{
					// When the call fails, the activity is cancelled in the same recursive way
					// before the failure text is stored.
					sErrorXML = ModifyAcvityState(ActivityNavigator,"Cancelled","Active",false,TransferData);
					if (sErrorXML != null)
					{
						StringDictionary sbErrParams = new StringDictionary();
						sbErrParams.Add("ACTIVITYID",sActivityID);
						sbErrParams.Add("PREVIOUS_STATUS","Active");
						sbErrParams.Add("NEW_STATUS","Cancelled");
						sbErrParams.Add("MOREINFO", "Error while updating Activity Status for WebService Activity.");
						ALEngineError objEngineError = new ALEngineError();
						objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
						sErrorXML = objEngineError.ErrorCollectionXML;
						return sErrorXML;
					}
					// The service's error text is stored only when the fragment carries a
					// non-empty WEBSERVICEINFOID. Without one, the cancellation alone is recorded.
					XPathNavigator WebSrvInfoIDNav = ActivityNavigator.SelectSingleNode("ACTIVITY_WEBSERVICE/WEBSERVICEINFO/WEBSERVICEINFOID");
					if ((WebSrvInfoIDNav != null) && (!string.IsNullOrEmpty(WebSrvInfoIDNav.Value)))
					{
						string sWebServiceInfoID = WebSrvInfoIDNav.Value;
						sbExeOutput.Remove(0,sbExeOutput.Length);
						// Updates the WEBSERVICEINFO facet, not the activity entity, so the
						// invocation error is kept next to the service definition.
						sbExeOutput.Append("<INPUTXML>\r\n" +
							"                                                        <OPERATION>\r\n" +
							"                                                            <OBJECTNAME>FACET</OBJECTNAME>\r\n" +
							"                                                            <METHOD>UPDATE</METHOD>\r\n" +
							"                                                            <PARAM Name=\'INPUTXML\'>\r\n" +
							"                                                                <WEBSERVICEINFO MODIFIED=\'TRUE\'>\r\n" +
							"                                                                    <WEBSERVICEINFOID>" + sWebServiceInfoID + "</WEBSERVICEINFOID>" +
							"<INVOCATIONERROR>" + sWebServiceError + "</INVOCATIONERROR>" +
							"</WEBSERVICEINFO>\r\n" +
							"                                                            </PARAM>\r\n" +
							"                                                        </OPERATION>\r\n" +
							"                                                        <TRANSACTION>TRUE</TRANSACTION>\r\n" +
							"                                                      </INPUTXML>");
						sInputXML = sbExeOutput.ToString();
						sErrorXML = objOMInterface.Execute(ref sInputXML);
						if (sErrorXML != null)
						{
							StringDictionary sbErrParams = new StringDictionary();
							sbErrParams.Add("ACTIVITYID",sActivityID);
							sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
							sbErrParams.Add("NEW_STATUS",ActivityStatus);
							sbErrParams.Add("INPUTXML",sInputXML);
							sbErrParams.Add("MOREINFO", "Error while updating the WebService Error for WebService Activity.");
							ALEngineError objEngineError = new ALEngineError();
							objEngineError.AppendError("ACTIVITY_MODIFICATION_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
							sErrorXML = objEngineError.ErrorCollectionXML;
							return sErrorXML;
						}
					}
				}
			}
			// Only forced completions of an Active activity reach here, and because of the reset
			// at the top, TaskService never does. For TaskManual, a ProcessQ message for the
			// transition into Active is sent first.
			if ((MarkActivityComplete) && (ActivityStatus.ToUpper() == "ACTIVE"))
			{
				if (!string.IsNullOrEmpty(sTaskType) && (sTaskType.ToUpper() == "TASKMANUAL"))
				{
					sErrorXML = AddMessageToProcessQ(sActivityID, "ACTIVITY",PrevActivtyStatus, ActivityStatus, 
						sHumanTaskPackageDefID,sHumanTaskProcessDefID,sHumanTaskActivityDefID, sSolutionName);
					if (sErrorXML != null)
					{
						StringDictionary sbErrParams = new StringDictionary();
						sbErrParams.Add("ACTIVITYID",sActivityID);
						sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
						sbErrParams.Add("NEW_STATUS",ActivityStatus);
						sbErrParams.Add("SOLUTIONNAME",sSolutionName);
						sbErrParams.Add("MOREINFO", "Error while adding message to ProcessQ");
						ALEngineError objEngineError = new ALEngineError();
						objEngineError.AppendError("ACTIVITY_ADDMSGTOPROCQ_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
						sErrorXML = objEngineError.ErrorCollectionXML;
						return sErrorXML;
					}
				}
				// The statuses are then rewritten to ACTIVE and COMPLETED, so the infrastructure
				// and ProcessQ messages below report the completion. For example, Draft to Active
				// with forced completion sends Draft to Active to ProcessQ first, then ACTIVE to
				// COMPLETED.
				if (sErrorXML == null)
				{
					PrevActivtyStatus = "ACTIVE";
					ActivityStatus = "COMPLETED";
				}
			}
			if (sErrorXML == null)
			{
				// No infrastructure message is sent for start or end activities, or for the DRAFT
				// and ONHOLD statuses. Every other successful transition is announced as
				// ACTIVITY_STATUS_CHANGED.
				if ((!bCheckWhetherShouldBeMarkedComplete)
					&& (ActivityStatus.ToUpper() != "DRAFT") && (ActivityStatus.ToUpper() != "ONHOLD"))
				{
                    // TransferData is used only here. It is passed through to the infrastructure
                    // queue message, and to the recursive calls above.
                    sErrorXML = AddMessageToProcessInfrastructureQ(sActivityID, "ACTIVITY", PrevActivtyStatus, ActivityStatus, sSolutionName,
                        "ACTIVITY_STATUS_CHANGED", TransferData);
					if (sErrorXML != null)
					{
						StringDictionary sbErrParams = new StringDictionary();
						sbErrParams.Add("ACTIVITYID",sActivityID);
						sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
						sbErrParams.Add("NEW_STATUS",ActivityStatus);
						sbErrParams.Add("SOLUTIONNAME",sSolutionName);
						sbErrParams.Add("MOREINFO", "Error while adding message to ProcessInfrastructureQ");
						ALEngineError objEngineError = new ALEngineError();
						objEngineError.AppendError("ACTIVITY_ADDMSGTOPROCINFQ_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
						sErrorXML = objEngineError.ErrorCollectionXML;
						return sErrorXML;
					}
					// TaskService and TaskManual activities also get a ProcessQ message carrying
					// the human task package, process and activity definition IDs and the solution
					// name. Other task types, or a missing TASKTYPE, skip it.
					if (!string.IsNullOrEmpty(sTaskType)) 
					{
						if ((sTaskType.ToUpper() == "TASKSERVICE") || (sTaskType.ToUpper() == "TASKMANUAL"))
						{
							if (sErrorXML == null)
							{
								sErrorXML = AddMessageToProcessQ(sActivityID, "ACTIVITY",PrevActivtyStatus, ActivityStatus, 
									sHumanTaskPackageDefID,sHumanTaskProcessDefID,sHumanTaskActivityDefID,sSolutionName);
								if (sErrorXML != null)
								{
									StringDictionary sbErrParams = new StringDictionary();
									sbErrParams.Add("ACTIVITYID",sActivityID);
									sbErrParams.Add("PREVIOUS_STATUS",PrevActivtyStatus);
									sbErrParams.Add("NEW_STATUS",ActivityStatus);
									sbErrParams.Add("SOLUTIONNAME",sSolutionName);
									sbErrParams.Add("MOREINFO", "Error while adding message to ProcessQ");
									ALEngineError objEngineError = new ALEngineError();
									objEngineError.AppendError("ACTIVITY_ADDMSGTOPROCQ_FAILED",this.GetType().ToString(),"ModifyAcvityState()",null,sbErrParams,null,sErrorXML);
									sErrorXML = objEngineError.ErrorCollectionXML;
									return sErrorXML;
								}
							}
						}
					}
				}
			}

            // This point is reached only when no step returned an error, so sErrorXML is null
            // here.
            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ModifyAcvityState):- Leaving ModifyAcvityState() function.");
			return sErrorXML;
		}

    }
}
