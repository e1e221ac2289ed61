/*
 * Computes and saves a workflow process's percent-done figure, converts a day count to working
 * minutes using the tenant configuration, and checks whether a process can be submitted by
 * following its subflow activities. CalculatePercentDone either trusts the durations passed in or
 * fetches the process with its activities through OMInterface.GetHierarchialData. It then edits a
 * copy of the caller's process node: it marks it MODIFIED, rewrites DURATION and COMPLETEDDURATION
 * where recalculated, and appends PERCENTDONE. The copy is then saved with an ENTITY UPDATEDATA
 * operation through Execute. Failures come back as an error string from CalculatePercentDone,
 * while the other two methods log the error and return 0 or false.
 */
using System;
using System.Xml;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using Welbeza.Diagnostic;

using System.Web.Services.Protocols;

namespace Welbeza.ProcessManager
{
	/// <summary>
	/// Reponsible for performing all process related operations.
	/// </summary>
	public partial class ProcessManagerClass : WelbezaBase
	{
		#region CalculatePercentDone
		/// <summary>
		/// Calculates the percent done information for Workflow Process.
		/// </summary>
		/// <param name="WFProcessNode">Workflow node contains activity node.</param>
		/// <param name="CompletedDuration">Completed Duration of the process.</param>
		/// <param name="ProcessDuration">Process duration of the process.</param>
		/// <param name="GetAllActivities">This parameter is to indicate consider all activities under this processs.</param>
		/// <param name="PercentDone">Percent Done.</param>
		/// <param name="Out_CompletedDuration">Output Completed Duration after calculation.</param>
		/// <param name="Out_Duration">Output Duration after calculation.</param>
		/// <returns>NULL on success, the ALError Object in XML format if an error occurs.</returns>
		/// <remarks>Here percant done will be in between 0% and 100% only, will be calculted by timeline.</remarks>
		public string CalculatePercentDone(XmlNode WFProcessNode,ulong ProcessDuration,ulong CompletedDuration ,bool GetAllActivities, out double PercentDone,out ulong Out_CompletedDuration,out ulong Out_Duration)
		{
			// Also the return value: null means success, otherwise it holds the framework's raw
			// error text or a serialized ALError.
			string strALError = null;
			ALError objALError = null;	
			XmlDocument objOutputXMLDoc = null;
			StringReader strOutputRead = null;
			XPathDocument objOutXMLPathDoc = null;
			XPathNavigator objNavigator = null;
			XmlNode objWorkFlowNode = null;
			XmlNode objDurationNode = null;
			XmlNode objTempNode = null;
			XmlNode objCompletedDurationNode = null ;
			ulong ulCompletedDuration = 0;
			ulong ulProcessDuration = 0;
			double dCalPercentDone = 0.00;
			// Decides whether the UPDATEDATA call at the end runs; it is set only on the branches
			// that append a PERCENTDONE element.
			bool blnModifed = false;
			string strProcessID = null;
			string strInputXML = null;
			Framework.OMInterface objOMInterface = null ;
			StringBuilder strBuilder = null;
			StringBuilder strBuilder1 = null;
			XPathNavigator objProcessNav =null;
			XPathNavigator objActivityDurationNav =null;
			XPathNavigator objActivity=null;
			XPathNavigator objProcessStatus =null;
			XPathNodeIterator objTargetIterator = null;
			XPathNavigator objActivityCompletedNav = null;
			string strStatus = null;

			try
			{
				// Receives a copy of the caller's process node, so every edit and the saved
				// payload come from this document and the node passed in is left unchanged.
				objOutputXMLDoc = new System.Xml.XmlDocument();
				objOMInterface = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
				// The outputs start as the inputs, so a branch that recalculates nothing still
				// returns the caller's durations.
				Out_CompletedDuration = CompletedDuration;
				Out_Duration = ProcessDuration;
				if( ProcessDuration != 0 )
				{					
					// Example: CompletedDuration 30 and ProcessDuration 120 give 25. The ratio is
					// not clamped here, so 150 of 120 gives 125.
					PercentDone = (Convert.ToDouble(CompletedDuration) / Convert.ToDouble(ProcessDuration))*100;
				}
				else
				{					
					// A zero total counts as 0% and avoids a division by zero.
					PercentDone = 0;
				}

				// Recalculation from the individual activities happens only when the timeline
				// ratio passes 100 or the caller asks for it. Otherwise the ratio from above is
				// written as it stands.
				if(PercentDone > 100 || GetAllActivities == true)
				{				
					strBuilder = new StringBuilder();
					// If the node has no WORKFLOWPROCESSID child this throws, and the catch block
					// returns an error with all outputs set to zero.
					strProcessID = WFProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
					// The search returns the process status, each PROCESS_ACTIVITY with its
					// start/end flags and status, each activity's DURATION and COMPLETEDDURATION,
					// and the PROCESS_INFORMATION record, filtered to the single process id placed
					// in {0}.
					strBuilder.AppendFormat(@"<SEARCH>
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
			                                                <EXPRESSION>
				                                                <FIELDNAME>STATUS</FIELDNAME>
				                                                <ALIAS>STATUS</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
		                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                                <ALIAS>ACTIVITYID</ALIAS>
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
					                                                <FIELDNAME>STATUS</FIELDNAME>
					                                                <ALIAS>STATUS</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
			                                                <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                                <SELECTLIST>
					                                                <EXPRESSION>
						                                                <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
						                                                <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
					                                                </EXPRESSION>
					                                                <EXPRESSION>
						                                                <FIELDNAME>DURATION</FIELDNAME>
						                                                <ALIAS>DURATION</ALIAS>
					                                                </EXPRESSION>
					                                                <EXPRESSION>
						                                                <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
						                                                <ALIAS>COMPLETEDDURATION</ALIAS>
					                                                </EXPRESSION>
				                                                </SELECTLIST>
			                                                </RELATIONSHIP>
		                                                </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='PROCESS_INFORMATION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
					                                                <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DURATION</FIELDNAME>
					                                                <ALIAS>DURATION</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
					                                                <ALIAS>COMPLETEDDURATION</ALIAS>
				                                                </EXPRESSION>
				                                                <EXPRESSION>
					                                                <FIELDNAME>PERCENTDONE</FIELDNAME>
					                                                <ALIAS>PERCENTDONE</ALIAS>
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
                                                </SEARCH>",strProcessID);

					// GetHierarchialData returns null on success and fills strInputXML by ref with
					// the result document.
					if((strALError = objOMInterface.GetHierarchialData(strBuilder.ToString(),ref strInputXML))== null)
					{
						strOutputRead = new StringReader(strInputXML);
						objOutXMLPathDoc = new XPathDocument(strOutputRead);
						objNavigator = objOutXMLPathDoc.CreateNavigator();
												
						// If the search finds no process, nothing is saved and the method returns
						// null with the outputs still holding the values set above, so PercentDone
						// can exceed 100 here.
						objProcessNav = objNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
						if(objProcessNav != null && objProcessNav.HasChildren)
						{
							objProcessStatus = objProcessNav.SelectSingleNode("STATUS");
							if(objProcessStatus != null)
							{
								strStatus = objProcessStatus.Value;
							}
							// The caller's node is copied into objOutputXMLDoc. The copy's root
							// must be named WORKFLOWPROCESS, and it then receives a
							// MODIFIED="TRUE" attribute before being saved.
							objOutputXMLDoc.LoadXml(WFProcessNode.OuterXml);
							WFProcessNode = objOutputXMLDoc.SelectSingleNode("WORKFLOWPROCESS");
							((XmlElement)WFProcessNode).SetAttribute("MODIFIED","TRUE");
							// The duration nodes are taken from the caller's node, not from the
							// search result. If they are missing, the later InnerText assignments
							// throw and the catch block handles it.
							objWorkFlowNode = WFProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
							objDurationNode = objWorkFlowNode.SelectSingleNode("DURATION");
							objCompletedDurationNode = objWorkFlowNode.SelectSingleNode("COMPLETEDDURATION");

							// Start and end activities are left out of the totals. In XPath, a !=
							// test against an empty node-set is false, so an activity with no text
							// in STARTACTIVITY or ENDACTIVITY is also left out.
							objTargetIterator = objProcessNav.Select("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text() != 'True' and ENDACTIVITY/text() != 'True']");
							if(objTargetIterator.Count > 0 )
							{
								while(objTargetIterator.MoveNext())
								{
									objActivity = objTargetIterator.Current;
									objActivityDurationNav = objActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
									// Missing or empty durations are skipped. A value that does
									// not parse as an unsigned integer throws and ends in the
									// catch block.
									if(objActivityDurationNav != null && objActivityDurationNav.Value != "")
									{
										// Sums the planned duration of every counted activity.
										// Example: activities of 60, 40 and 20 give a total of
										// 120.
										ulProcessDuration = ulProcessDuration + Convert.ToUInt64(objActivityDurationNav.Value);
									}

									objActivityCompletedNav = objActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
									if(objActivityCompletedNav != null && objActivityCompletedNav.Value != "")
									{
										ulCompletedDuration = ulCompletedDuration + Convert.ToUInt64(objActivityCompletedNav.Value);
									}
								}
								// Example: completed durations of 30, 40 and 0 against a total of
								// 120 give 70 / 120 * 100 = 58.33.
								if( ulProcessDuration != 0 )
								{					
									dCalPercentDone = (Convert.ToDouble(ulCompletedDuration) / Convert.ToDouble(ulProcessDuration))*100;
								}
								else
								{					
									dCalPercentDone = 0;
								}

								// Clamped so the stored and returned value never exceeds 100, even
								// when completed time passes the planned time.
								if(dCalPercentDone > 100)
								{
									PercentDone = 100;
								}
								else
								{
									PercentDone = dCalPercentDone;
								}
								// The process record is overwritten with the activity totals,
								// replacing whatever durations the caller's node carried.
								objDurationNode.InnerText = ulProcessDuration.ToString();
								objCompletedDurationNode.InnerText = ulCompletedDuration.ToString();
								objTempNode = objOutputXMLDoc.CreateElement("PERCENTDONE");
								// Convert.ToInt32 rounds to the nearest integer, with halves going
								// to the even neighbour. So 58.33 is stored as 58 and 62.5 as 62,
								// while the out parameter keeps the fraction.
								objTempNode.InnerText = System.Convert.ToInt32(PercentDone).ToString();
                                objWorkFlowNode.AppendChild(objTempNode);
                                blnModifed = true;
								// The caller receives the recalculated totals, not the values it
								// passed in.
								Out_CompletedDuration = ulCompletedDuration;
								Out_Duration = ulProcessDuration;
							}
							else
							{
								// With no countable activities, only a process whose status is
								// COMPLETED or CANCELLED (in any case) is set to 100%. Any other
								// status leaves nothing modified and nothing saved.
								if(!string.IsNullOrEmpty(strStatus) && (strStatus.ToUpper() =="COMPLETED" || strStatus.ToUpper() =="CANCELLED"))
								{
									// A completed or cancelled process counts its whole planned
									// DURATION as done. That text must parse as an unsigned
									// integer.
									ulCompletedDuration = Convert.ToUInt64(objDurationNode.InnerText);
							    objCompletedDurationNode.InnerText = ulCompletedDuration.ToString();
							    objTempNode = objOutputXMLDoc.CreateElement("PERCENTDONE");
							    PercentDone = 100;
							    // Writes "100", the same text the integer formatting in the other
							    // branches would produce.
							    objTempNode.InnerText = PercentDone.ToString();
							    objWorkFlowNode.AppendChild(objTempNode);
							    blnModifed = true;
									Out_CompletedDuration = ulCompletedDuration;
							    Out_Duration = Convert.ToUInt64(objDurationNode.InnerText);
								}
							}
						}
					}
					else
					{
						// The framework's error text is wrapped under PROCESS_WF_GETPROCESS.
						// blnModifed stays false, so no update is attempted.
						objALError = new ALError(ErrorCodes.PROCESS_WF_GETPROCESS,"Error while getting process",ErrorObjectType.ProcessObj,"Entity",ErrorType.FW_ERR,null,strALError);
						strALError = objALError.Serialize();						
					}
				}
				else
				{
					strProcessID = WFProcessNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
					// Fast path for a ratio from 0 to 100 with recalculation not requested. The
					// caller's durations are kept and only PERCENTDONE is added, e.g. 25 for 30 of
					// 120.
					objOutputXMLDoc.LoadXml(WFProcessNode.OuterXml);
					WFProcessNode = objOutputXMLDoc.SelectSingleNode("WORKFLOWPROCESS");					
					((XmlElement)WFProcessNode).SetAttribute("MODIFIED","TRUE");
					objWorkFlowNode = WFProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
					objTempNode = objOutputXMLDoc.CreateElement("PERCENTDONE");
					// Rounded the same way as the recalculated branch.
					objTempNode.InnerText = System.Convert.ToInt32(PercentDone).ToString();
                    objWorkFlowNode.AppendChild(objTempNode);
                    blnModifed = true;
				}

				
				// Reached with blnModifed true only after a branch appended PERCENTDONE to the
				// copy.
				if(blnModifed == true)
				{					
					strBuilder1 = new StringBuilder(100);				
					// The edited process XML is placed directly as the content of the INPUTXML
					// parameter, and the update is requested inside a transaction.
					strBuilder1.Append(@"<INPUTXML>
                                                <OPERATION>
                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
                                                    <METHOD>UPDATEDATA</METHOD>
                                                    <PARAM Name='INPUTXML'>" + objOutputXMLDoc.OuterXml +@"</PARAM>
                                                </OPERATION>
                                                <TRANSACTION>TRUE</TRANSACTION>
                                            </INPUTXML>");
					

					strInputXML = strBuilder1.ToString();
					// Execute takes the request by ref and returns null on success.
					strALError = objOMInterface.Execute(ref strInputXML);
					
					
					if(strALError != null)
					{
						// A failed update is wrapped under PROCESS_WF_CHKCALC_UPD_PERCENTDONE. By
						// this point the outputs already hold the recalculated values.
						strALError = PrepareErrorXML(strALError,ErrorCodes.PROCESS_WF_CHKCALC_UPD_PERCENTDONE,ErrorObjectType.ProcessObj);					
					}
				}
			}
			catch(System.Exception ExceptionObj)
            {            
				// Any exception ends here, including a parse failure, a missing node, or a failing
				// framework call. The context text comes from WFProcessNode, which may already
				// point at the copied node.
				objALError = new ALError(ErrorCodes.PROCESS_WF_CHKCALC_UPD_PERCENTDONE,"Exception while Calculating PercentDone for process .",ErrorObjectType.ProcessObj,"Entity",ErrorType.FW_ERR,ExceptionObj,WFProcessNode.ToString());
				strALError = objALError.Serialize();
				ExceptionTracing.LogError(TenantName, strALError); 
				// The outputs are set to zero so an error is never paired with partly computed
				// durations.
				PercentDone = 0;
				Out_CompletedDuration = 0;
				Out_Duration = 0;
			}
			return strALError;
		}	
		#endregion CalculatePercentDone

		#region ConvertDaysToMinutes
		/// <summary>
		/// Converts Days to Minutes.
		/// </summary>
		/// <param name="NoOfDays">No of days to be converted to minutes.</param>
		/// <returns>Minutes in ought.</returns>
		public Int64 ConvertDaysToMinutes( Int64 NoOfDays )
		{
			XPathDocument objOutXMLPathDoc = null;			
			StringBuilder strBuilder = null;
			XPathNavigator objNavigator = null;
			XPathNavigator objNavWorkCal = null;
			XPathNavigator objNavTime = null;
			string strWorkingHrs = null;
			int intTimeInMins = 0;
			Int64 ConvertedMinutes = 0;
			ALError objALError = null;
			StringBuilder sbNameValues = null;
			string strALError = null;


			try
			{
				strBuilder = new StringBuilder();			
				ALCommon.GetInstallationDir();
				// The tenant configuration file is located through ALCommon and read from disk on
				// every call.
				strBuilder.AppendFormat("{0}",ALCommon.GetTenantXMLPath(TenantName));

				objOutXMLPathDoc = new XPathDocument(strBuilder.ToString());
				objNavigator = objOutXMLPathDoc.CreateNavigator();
								
				// WORKINGHOURS under CONFIGURATION/DATECALCULATION gives the hours in one working
				// day. A missing section or an empty value falls back to 8.
				objNavWorkCal = objNavigator.SelectSingleNode("CONFIGURATION/DATECALCULATION");

				if(objNavWorkCal != null && objNavWorkCal.HasChildren)
				{
					objNavTime = objNavWorkCal.SelectSingleNode("WORKINGHOURS");						
					if(objNavTime != null && objNavTime.Value != "")
						strWorkingHrs = objNavTime.Value;
					else
						strWorkingHrs = "8"; //default to 8
				}
				else
					strWorkingHrs = "8"; //default to 8

				// Example: 8 working hours give 480 minutes per day. A value such as "7.5" cannot
				// be parsed by Convert.ToInt32, so it throws and the method returns 0.
				intTimeInMins = Convert.ToInt32(strWorkingHrs) * 60;
				
				// Zero or negative day counts give 0. A count outside the Int32 range makes
				// Convert.ToInt32 throw, and the catch block returns 0.
				if( Convert.ToInt32(NoOfDays) > 0 )
				{
					// Example: 3 days at 480 minutes per day give 1440.
					ConvertedMinutes = Convert.ToInt64(NoOfDays) * Convert.ToInt64(intTimeInMins);
				}
				else
				{
					ConvertedMinutes = 0;
				}
				return ConvertedMinutes;
			}
			catch(Exception ExceptionObj)
			{
				// The day count is logged with the error, and 0 is returned, so callers cannot
				// tell a failure from a zero-day result.
				sbNameValues = new StringBuilder(10);
				sbNameValues.Append("Number of Days = " + NoOfDays);
				objALError = new ALError(ErrorCodes.PROCESS_WF_CHANGEWFTIME,"Exception while converting Days to minutes.",ErrorObjectType.ActivityObj,"Entity",ErrorType.FW_ERR,ExceptionObj,sbNameValues.ToString());
				strALError = objALError.Serialize();
				ExceptionTracing.LogError(TenantName, strALError); 
				return 0;
			}
		}
		#endregion ConvertDaysToMinutes
		#region IsSubmitValid
		/// <summary>
		/// Checks if wf process can be submitted correctly.
		/// </summary>
		/// <param name="WFProcessID">Workflowprocess id.</param>
		/// <returns>return true if process can be submitted .</returns>
		public bool IsSubmitValid(string WFProcessID)
		{
			string strALError = null;
			string strWFProcessID = null;
			string strProcessStatus = null;
            // Starts as true, so a process with no subflow activity, or one whose search fails, is
            // reported as valid.
            bool blnValid = true;
			string strInputXML = null;
			StringBuilder strBuilder = null;
			StringReader strOutputRead = null;
			XPathDocument objOutXMLPathDoc = null;
			XPathNavigator objNavigator = null;
			XPathNavigator objNavPID = null ;
			XPathNavigator objActivityNav = null ;
			XPathNavigator objProcessNav  = null ;
			Framework.OMInterface objOMInterface = null;
			ALError objALError = null;
            StringBuilder sbNameValues = null;


			try
			{
				strBuilder = new StringBuilder();
				objOMInterface = new Welbeza.Framework.OMInterface(UserID,CurrentLanguage, TenantName); 
				// The search loads the process's SUBFLOWACTIVITY activities. For each it follows
				// PROCESS_ACTIVITY to the linked process, with that process's status, its
				// PROCESS_INFORMATION, its transitions with their from/to activities and
				// conditions, and the activity's transition restrictions, all for the id placed in
				// {0}.
				strBuilder.AppendFormat(@"<SEARCH>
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
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>STATUS</FIELDNAME>
						                                            <ALIAS>STATUS</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
				                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>RDFRELATIONSHIPNAME</FIELDNAME>
							                                            <ALIAS>RDFRELATIONSHIPNAME</ALIAS>
						                                            </EXPRESSION>
					                                            </SELECTLIST>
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
					                                            </RELATIONSHIP>
					                                            <RELATIONSHIP NAME='TRANSITION_CONDITION'/>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='TRANSITIONRESTRICTIONSFORACTIVITY'/>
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
                                            </SEARCH>",WFProcessID);

				// On a search error strIALError is set but not used further, and the method falls
				// through to return the initial true.
				if((strALError = objOMInterface.GetHierarchialData(strBuilder.ToString(),ref strInputXML))== null)
				{
					strOutputRead = new StringReader(strInputXML);
					objOutXMLPathDoc = new XPathDocument(strOutputRead);
					objNavigator = objOutXMLPathDoc.CreateNavigator();
												
					// The descendant axis returns only the first matching subflow activity in
					// document order, so only that one is checked on this level.
					objNavPID = objNavigator.SelectSingleNode("descendant::SUBFLOWACTIVITY/ACTIVITY");
					if(objNavPID != null && objNavPID.HasChildren)
					{
						objActivityNav = objNavPID.SelectSingleNode("descendant::PROCESS_ACTIVITY");
						if(objActivityNav != null && objActivityNav.HasChildren)
						{
							// The first WORKFLOWPROCESS below the subflow activity is the process
							// the checks below run against.
							objProcessNav = objActivityNav.SelectSingleNode("descendant::WORKFLOWPROCESS");
							if(objProcessNav != null && objProcessNav.HasChildren)
							{
								// If WORKFLOWPROCESSID or STATUS is missing, SelectSingleNode
								// returns null, the dereference throws, and the method returns
								// false.
								strWFProcessID = objProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
								strProcessStatus = objProcessNav.SelectSingleNode("STATUS").Value;

								// CheckTRCondition receives the subflow activity and its process,
								// and its result becomes the answer unless the recursion below
								// replaces it.
								blnValid = CheckTRCondition(objNavPID,objProcessNav);

								// Only a NEW or DRAFT process, and only one that passed the check,
								// is examined further. Example: A's subflow leads to DRAFT process
								// B, whose subflow leads to NEW process C; the call for A checks
								// B, then calls itself for B, which checks C.
								if(strProcessStatus.ToUpper() == "NEW" ||strProcessStatus.ToUpper() == "DRAFT")
								{
									if(blnValid == true)
									{
										blnValid = IsSubmitValid(strWFProcessID);
									}
								}
							}
						}
					}
				}
				// The result is true when no subflow was found, otherwise the last check or
				// recursive call along the chain.
				return blnValid;
			}
			catch (System.Exception objException)
			{
                  
                // The process id is logged with the error, and any exception, including one from
                // deeper recursive calls, makes the answer false.
                sbNameValues = new StringBuilder(10);
                sbNameValues.Append("ProcessID  = " + WFProcessID);
                objALError = new ALError(ErrorCodes.PROCESS_WF_ISSUBMIT_VALID, "Exception in IsSubmitValid().", ErrorObjectType.ProcessObj, "Entity", ErrorType.FW_ERR,objException,sbNameValues.ToString());
                strALError = objALError.Serialize();
                ExceptionTracing.LogError(TenantName, strALError); 
                return false;
			}
		
		}
		
		#endregion IsSubmitValid		
	}	
}	
