/*
 * Applies a partial update to one workflow activity given as an ACTIVITY XML fragment, keeping its
 * due date, completed duration and percent done consistent and passing changes on to a linked
 * sub-process. UpdateActivity first strips or classifies the input fields. When dates, durations,
 * names or the timeline are involved, it reads the stored activity through a hierarchical search
 * and derives the schedule values from it. Edits meant for a sub-process are either cut out and
 * sent to UpdateProcess, or wrapped as a SUBFLOWACTIVITY relation inside the activity save. The
 * save runs through OMInterface, followed in order by the state change, the sub-process update and
 * the parent recalculations.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security;
using System.Text;
using System.Web.Services;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Diagnostic;
using Welbeza.Framework;


namespace Welbeza.ProcessManager
{
   public partial class ProcessManagerClass:WelbezaBase
   {
		/// <summary>
		/// Returns null when every step succeeds, and serialized error XML as soon as any step
		/// fails, so later steps never run after a failure. InputXML is replaced by the rewritten
		/// ACTIVITY node before the save and set to null if Execute fails; earlier returns leave
		/// the caller's text as it was. UpdateAll keeps a client DUEDATE and skips the stored
		/// sub-process lookup. CalculatePercentDone and CalculateTimeLineFlag enable the parent
		/// refreshes, and Check_IsSubmissionValid is handed to ChangeActivityState.
		/// </summary>
		public string UpdateActivity(ref string InputXML,bool UpdateAll, bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, bool CalculatePercentDone)
		{
			string ret=null;
			ALError errobj=null;
			XmlDocument objXMLDoc = null;
			XmlDocument objData = null;
			XmlNode actNode = null;
			XmlNode durNode = null;
			XmlNode datNode = null;
			XmlNode subActNode = null;
			XmlNode defDueDateNode = null;
			XmlNode dayNode = null;
			XmlNode monthNode = null;
			XmlNode yearNode = null;
			XmlNode actNameNode = null;
			XmlNode perDoneNode = null;
			XmlNode compDurNode = null;
			XmlNode descNode = null;
			XmlNode defdescNode = null;
			XmlNode defnode = null;
			XmlNode defNode = null;
			XmlNode defNode1 = null;
			XmlNode actInfoNode = null;
			XmlNode wfpKeyNodeNew = null;
			XmlNode processIdText = null;
			XmlNode defprocessname = null;		
			string id = null;
			string durationText = null;
			string complDurText = null;
			// Set when the input itself carries a nested WORKFLOWPROCESS marked MODIFIED; that
			// sub-process is later detached from the activity and sent to UpdateProcess.
			bool isSubFlowPresent = false;
			// Set only when UpdateAll is false and the stored activity already links a
			// sub-process. Input duration, percent done and completed duration are then dropped,
			// and the other edits are forwarded as a relation.
			bool isSubProcessPresent = false;
			// Requests the parent percent-done refresh; it is only set when CalculatePercentDone
			// is true and the activity is neither the start nor the end activity.
			bool CheckSubmit = false;
			bool isState = false;
			bool isActName = false;
			bool isDateOrDur = false;
			// Marks name, description, start-date or lock edits that must be forwarded to a stored
			// sub-process; it has no effect when none is linked.
			bool anyThingChanged = false;
			bool isPerdoneChanged = false;
			bool isStartActivity = false;
			bool isEndActivity = false;
			bool isStartDateLocked = false;
			// Cleared when the activity node is left with a single child, which skips the save but
			// not the later steps.
			bool updateRequired = true;
			string activityIdKey = null;
			string subProcKey = null;
			string state = null;
			string modifiedacivitityname = null;
			string modifiedactdesc = null;
			StringBuilder strSearchXML = null;
			// Base for due-date math: the input STARTDATE when given, otherwise the stored
			// STARTDATE, otherwise the current time.
			System.DateTime convertedStartDate;
			ulong compDurValue = 0;
			// Holds a percentage derived from completed duration, not a duration.
			double durValue = 0;
			System.DateTime dueDate;

			XmlNode processInfoNode;
			XmlNode StartDateLocked;
			String startDateLockedInfo = null;

			XmlNode tempNode;
			String outputString = null;
			String workflowprocessinfoid = null;

			StringBuilder strTempOut;
            OMInterface objOMInterface=null;
			#region "Getting Activity Information"
			try
			{
				objXMLDoc = new XmlDocument();
				objData = new XmlDocument();
				strTempOut = new StringBuilder();
                strSearchXML = new StringBuilder();
				// Placeholder dates give both variables a value on every path; they are
				// overwritten before use whenever the search runs.
				convertedStartDate = new System.DateTime(1, 1, 1);
                dueDate = new System.DateTime(1, 1, 1);
                List<ActivityInfo> returnList = new System.Collections.Generic.List<ActivityInfo>();

				#region "input data error checking"
				// A null InputXML gets the error at the bottom; an empty string reaches LoadXml,
				// and the resulting exception is reported by the catch block.
				if(InputXML!=null)
				{
					objXMLDoc.LoadXml(InputXML);
					// ACTIVITY must be the document element; any other root gives the "Activity
					// node not provided" error.
					actNode = objXMLDoc.SelectSingleNode("ACTIVITY");
					if(actNode!=null)
					{
						((XmlElement)actNode).SetAttribute("MODIFIED", "TRUE");

						// An absent and an empty ACTIVITYID give the same error. The id later
						// filters the search and is converted to UInt64 for the state change.
						subActNode = actNode.SelectSingleNode("ACTIVITYID");
						if(subActNode!=null)
						{
							if(subActNode.InnerText!=null && subActNode.InnerText!="")
							{
								activityIdKey = subActNode.InnerText;
                                // A nested sub-process with content is accepted only when its
                                // WORKFLOWPROCESS has MODIFIED set to TRUE in any letter case;
                                // without it, the call fails before anything is saved. An empty
                                // WORKFLOWPROCESS element is ignored.
                                defnode =  actNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                                if (defnode != null)
								{
									if(defnode.HasChildNodes)
									{
										wfpKeyNodeNew= defnode.Attributes.GetNamedItem("MODIFIED");
                                        if (wfpKeyNodeNew != null && wfpKeyNodeNew.InnerText.ToUpper() == "TRUE")
                                        {
                                            isSubFlowPresent = true;
                                        }
                                        else
                                        {
                                            errobj = new ALError(ErrorCodes.PartialError, "SubProcess can not be created while updating Activity.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
                                            ret = errobj.Serialize();
                                            return (ret);
                                        }
									}
								}
								
								// A status is never saved as a plain field. It is removed here,
								// together with the nested sub-process's own STATUS and each
								// STATUS of its nested ACTIVITY elements, and applied afterwards
								// through ChangeActivityState once the field save has succeeded.
								defNode =  actNode.SelectSingleNode("STATUS");
                                if (defNode != null && !(string.IsNullOrEmpty(defNode.InnerText)))
								{
									state = defNode.InnerText;
									isState = true;
									actNode.RemoveChild(defNode);
                                    if (isSubFlowPresent)
									{							
										XmlNode defStateNode1 =  defnode.SelectSingleNode("STATUS");
										if(defStateNode1 != null)
											defnode.RemoveChild(defStateNode1);

                                        System.Xml.XmlNodeList subStatusNodes = defnode.SelectNodes("descendant::ACTIVITY/STATUS");
										if (subStatusNodes.Count>0)
                                        {
											foreach (XmlNode node in subStatusNodes)
                                            {
												tempNode = node.ParentNode;
												tempNode.RemoveChild(node);
											}
										}
									}
								}
								// Unless UpdateAll is set, a client due date with content is
								// dropped, so a due date is only saved when it is recomputed from
								// a start date or duration below.
								defNode =  actNode.SelectSingleNode("DUEDATE");
                                if (defNode != null)
                                {
                                    if (defNode.HasChildNodes)
                                    {
                                        if (UpdateAll == false)
                                        {
                                            tempNode = defNode.ParentNode;
                                            tempNode.RemoveChild(defNode);
                                        }
                                    }
                                }

                                // Only the first field found decides which relations the search
                                // fetches. For example, an input with both ACTIVITYNAME and
                                // DURATION is classed by its name. ACTIVITYNAME and DESCRIPTION
                                // count even when empty, whereas the later fields need content.
                                defNode1 = actNode.SelectSingleNode("ACTIVITYNAME");
                                if (defNode1 != null)
                                {
                                    isDateOrDur = true;
                                    isActName = true;
                                }
                                if (!isDateOrDur)
                                {
                                    defNode1 = actNode.SelectSingleNode("DESCRIPTION");
                                    if (defNode1 != null)
                                    {
                                        isDateOrDur = true;
                                        isActName = true;
                                    }
                                }
								// if statrdate node is present and modified
								if(!isDateOrDur)
								{
									defNode1 =  actNode.SelectSingleNode("STARTDATE");
									if(defNode1!=null && defNode1.HasChildNodes)
									{
										isDateOrDur = true;
                                        isActName = true;
									}
								}
								// if duratio node is present and modified
								if(!isDateOrDur)
								{
									// Schedule figures set isPerdoneChanged, which limits the
									// search to ACTIVITY_INFORMATION. With only such a field
									// present, the stored sub-process link is not read, so
									// isSubProcessPresent stays false for this call.
									defNode1 =  actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
									if(defNode1!=null && defNode1.HasChildNodes)
									{
										isDateOrDur=true;
                                        isPerdoneChanged = true;
									}
								}
								if(!isDateOrDur)
								{
									defNode1 =  actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
									if(defNode1!=null && defNode1.HasChildNodes)
									{
										isDateOrDur=true;
                                        isPerdoneChanged = true;
									}
								}

								if(!isDateOrDur)
								{
									defNode1 =  actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE");
									if(defNode1!=null && defNode1.HasChildNodes)
									{
										isDateOrDur=true;
                                        isPerdoneChanged = true;
                                    }
                                }

                                if (!isDateOrDur)
                                {
                                    // The lock flag is classed like a name change, so the search
                                    // also returns the stored sub-process and its
                                    // WORKFLOWPROCESSINFOID, which the lock forwarding below
                                    // needs.
                                    defNode1 = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED");
                                    if (defNode1 != null && defNode1.HasChildNodes)
                                    {
                                        isDateOrDur = true;
                                        isActName = true;
                                    }
                                }

                                // if either statr date or duratio node is present and modified, or the timeline needs the parent id
                                if (isDateOrDur || CalculateTimeLineFlag)
                                {
                                    // The base query reads the activity's id, start and end flags
                                    // and stored start date. The relation blocks are appended
                                    // next, and the filter closes TARGETENTITY and SEARCH. When
                                    // the search is skipped, id stays null and none of the
                                    // schedule derivations below run.
                                    strSearchXML.Append(@"<SEARCH>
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
			                                                                <FIELDNAME>STARTACTIVITY</FIELDNAME>
			                                                                <ALIAS>STARTACTIVITY</ALIAS>
		                                                                </EXPRESSION>
		                                                                <EXPRESSION>
			                                                                <FIELDNAME>ENDACTIVITY</FIELDNAME>
			                                                                <ALIAS>ENDACTIVITY</ALIAS>
		                                                                </EXPRESSION>
                                                                        <EXPRESSION>
			                                                                <FIELDNAME>STARTDATE</FIELDNAME>
			                                                                <ALIAS>STARTDATE</ALIAS>
		                                                                </EXPRESSION>
	                                                                </SELECTLIST>");
                                    // The search shape depends on the flags. PROCESS_ACTIVITY is
                                    // fetched on every path, after those relations, so the parent
                                    // id is known for the percent-done and timeline refresh. When
                                    // name, description or dates are driven, SUBFLOWACTIVITY with
                                    // its PROCESS_INFORMATION is fetched, so changes can be
                                    // forwarded to a linked sub-process.
                                    if (isPerdoneChanged == true && isActName != false)
                                    {
                                        strSearchXML.Append(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                                            </EXPRESSION>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
				                                                            <ALIAS>COMPLETEDDURATION</ALIAS>
			                                                            </EXPRESSION>
                                                                        <EXPRESSION>
				                                                            <FIELDNAME>DURATION</FIELDNAME>
				                                                            <ALIAS>DURATION</ALIAS>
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
		                                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
			                                                            </EXPRESSION>							                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
	                                                            </RELATIONSHIP>");
                                    }
                                    else if (isPerdoneChanged == true && isActName == false)
                                    {
                                        strSearchXML.Append(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                                            </EXPRESSION>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
				                                                            <ALIAS>COMPLETEDDURATION</ALIAS>
			                                                            </EXPRESSION>
                                                                        <EXPRESSION>
				                                                            <FIELDNAME>DURATION</FIELDNAME>
				                                                            <ALIAS>DURATION</ALIAS>
			                                                            </EXPRESSION>
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>");
                                    }
                                    else if (isPerdoneChanged == false)
                                    {
                                        // With CalculateTimeLineFlag alone and no classified
                                        // field, neither flag is set, so only PROCESS_ACTIVITY is
                                        // appended and the stored duration and sub-process are not
                                        // read.
                                        if (isActName == true)
                                        {
                                            strSearchXML.Append(@"<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                                            </EXPRESSION>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>COMPLETEDDURATION</FIELDNAME>
				                                                            <ALIAS>COMPLETEDDURATION</ALIAS>
			                                                            </EXPRESSION>
                                                                        <EXPRESSION>
				                                                            <FIELDNAME>DURATION</FIELDNAME>
				                                                            <ALIAS>DURATION</ALIAS>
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
		                                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
			                                                            </EXPRESSION>							                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>
	                                                            </RELATIONSHIP>");
                                        }
                                    }
                                    strSearchXML.Append(@"<RELATIONSHIP NAME='PROCESS_ACTIVITY'>
		                                                            <SELECTLIST>
			                                                            <EXPRESSION>
				                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
				                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
			                                                            </EXPRESSION>							                                                            
		                                                            </SELECTLIST>
	                                                            </RELATIONSHIP>");
                                    // The activity id is XML-escaped before being placed in the
                                    // filter, so characters such as < or & in it cannot alter the
                                    // query markup.
                                    strSearchXML.AppendFormat(@"<FILTERLIST>
	                                                                <FILTER>
		                                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                                <FILTERID>1</FILTERID>
	                                                                </FILTER>
                                                                </FILTERLIST>
                                                            </TARGETENTITY>
                                                        </SEARCH>", SecurityElement.Escape(activityIdKey));

                                    // The interface is bound to the current user, language and
                                    // tenant. A null return means success, and the result XML
                                    // arrives in outputString.
                                    objOMInterface = new  OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                                    ret = objOMInterface.GetHierarchialData(strSearchXML.ToString(), ref outputString);

                                    
                                    if (ret == null)
									{
										objData = null;
										objData = new XmlDocument();
										objData.LoadXml(outputString);
										// If the result lacks ACTIVITYCOLLECTION/ACTIVITY,
										// resultNode is null and the following call throws into
										// the catch block.
										XmlNode resultNode = objData.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
										XmlNode parentNode = resultNode.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
										if (parentNode != null)
										{
											if (parentNode.HasChildNodes)
                                            {
												// This id is the parent process id used by the
												// percent-done and timeline refreshes; it stays null
												// when no parent process is returned.
												id = parentNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
											}
										}
										// getting duration information
										durNode = resultNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                        // An absent or empty stored duration counts as "0", which
                                        // is what GetDueDate receives for a start-date edit
                                        // without a duration.
                                        if (durNode != null && !(string.IsNullOrEmpty(durNode.InnerText)))
                                        {
                                            durationText = durNode.InnerText;

                                        }
                                        else
                                        {
                                            durationText = "0";
                                        }
                                        // getting complateddurations   
										compDurNode = resultNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
                                        if (compDurNode != null && !(string.IsNullOrEmpty(compDurNode.InnerText)))
                                        {
                                            complDurText = compDurNode.InnerText;

                                        }
										// getting date infomration
										datNode = resultNode.SelectSingleNode("STARTDATE");
										// Stored dates carry a time of day. int.Parse throws on an
										// absent or non-numeric part, which ends in the catch
										// block.
										if(datNode != null && datNode.HasChildNodes)
										{
											int year = int.Parse(datNode.SelectSingleNode("YEAR").InnerText);
											int month = int.Parse(datNode.SelectSingleNode("MONTH").InnerText);
											int day  = int.Parse(datNode.SelectSingleNode("DAY").InnerText);
											int hour = int.Parse(datNode.SelectSingleNode("HOUR").InnerText);
											int minute = int.Parse(datNode.SelectSingleNode("MINUTE").InnerText);
											int second = int.Parse(datNode.SelectSingleNode("SECOND").InnerText);
											convertedStartDate = new DateTime(year, month, day, hour, minute, second);
										}
										else
										{
											convertedStartDate = System.DateTime.Now;
										}
										// STARTACTIVITY and ENDACTIVITY must be present in the
										// result, or the call throws into the catch block. Both
										// flags exclude the activity from the parent percent-done
										// refresh.
										if(resultNode.SelectSingleNode("STARTACTIVITY").InnerText.ToUpper() == "TRUE")
                                        {
											isStartActivity = true;
										}
										if(resultNode.SelectSingleNode("ENDACTIVITY").InnerText.ToUpper() == "TRUE")
                                        {
											isEndActivity = true;
										}
										// The stored sub-process appears only when the search
										// fetched SUBFLOWACTIVITY. Its WORKFLOWPROCESSINFOID is
										// read unconditionally, so a linked sub-process without
										// PROCESS_INFORMATION throws here.
										if(UpdateAll==false)
										{
											XmlNode storedSubNode = resultNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
											if(storedSubNode!=null)
											{
												if(storedSubNode.HasChildNodes)
												{
													subProcKey = storedSubNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
													isSubProcessPresent = true;
												    workflowprocessinfoid = storedSubNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;
												}
											}
										}
										// modified activity name
										actNameNode = actNode.SelectSingleNode("ACTIVITYNAME");
										// if modified activity name is present updating                                            
										if(actNameNode!=null && !(string.IsNullOrEmpty(actNameNode.InnerText)))
										{
											// With a nested sub-process in the input, the new name
											// becomes its PROCESSNAME, which is created if absent.
											// Otherwise the name is kept for forwarding to a
											// stored sub-process. ACTIVITYNAME itself stays on the
											// activity in both cases.
											if(isSubFlowPresent)
											{					
												defprocessname =  defnode.SelectSingleNode("PROCESSNAME");
												if(defprocessname != null)
												{
													defprocessname.InnerText = actNameNode.InnerText;
												}
												else
												{
													defprocessname = objXMLDoc.CreateElement("PROCESSNAME");
													defprocessname.InnerText = actNameNode.InnerText;
													defnode.AppendChild(defprocessname);
												}
											}
											else
											{	
												modifiedacivitityname = actNameNode.InnerText;
												anyThingChanged = true;
											}
										}
										// modified activity description
										descNode = actNode.SelectSingleNode("DESCRIPTION");
										// if modified activity description is present updating
										if(descNode!=null && !(string.IsNullOrEmpty(descNode.InnerText)))
										{
											// The description follows the same routing: it goes
											// into the nested sub-process's DESCRIPTION, or is
											// kept in modifiedactdesc for a stored one.
											if(isSubFlowPresent)
											{
												defdescNode =  defnode.SelectSingleNode("DESCRIPTION");
												if(defdescNode != null)
												{
													defdescNode.InnerText = descNode.InnerText;
												}
												else
												{
													defdescNode = objXMLDoc.CreateElement("DESCRIPTION");
													defdescNode.InnerText = descNode.InnerText;
													defnode.AppendChild(defdescNode);
												}
											}
											else
											{
												modifiedactdesc = descNode.InnerText;
												anyThingChanged = true;
											}
										}
										// getting modified date from Input XML
										datNode = actNode.SelectSingleNode("STARTDATE");
										// Only YEAR, MONTH and DAY are read, so the new start is
										// taken at midnight and becomes the base for the duration
										// step. The due date is computed from the stored duration;
										// if the input also has a DURATION, the next step
										// recomputes it. Existing DUEDATE parts are overwritten,
										// otherwise a new DUEDATE is appended.
										if(datNode != null && datNode.HasChildNodes)
										{
											convertedStartDate =  new System.DateTime(System.Convert.ToInt32(datNode.SelectSingleNode("YEAR").InnerText),System.Convert.ToInt32(datNode.SelectSingleNode("MONTH").InnerText),System.Convert.ToInt32(datNode.SelectSingleNode("DAY").InnerText));
											GetDueDate(convertedStartDate,durationText,out dueDate);
											defDueDateNode = actNode.SelectSingleNode("DUEDATE");
											if(defDueDateNode != null && defDueDateNode.HasChildNodes)
											{
												defDueDateNode.SelectSingleNode("DAY").InnerText = dueDate.Day.ToString();
												defDueDateNode.SelectSingleNode("MONTH").InnerText = dueDate.Month.ToString();
												defDueDateNode.SelectSingleNode("YEAR").InnerText = dueDate.Year.ToString();
											}
											else
											{										
												dayNode =  objXMLDoc.CreateElement("DAY");
												dayNode.InnerText = dueDate.Day.ToString();	
												monthNode =  objXMLDoc.CreateElement("MONTH");
												monthNode.InnerText = dueDate.Month.ToString();
												yearNode =  objXMLDoc.CreateElement("YEAR");
												yearNode.InnerText = dueDate.Year.ToString();
												defDueDateNode = objXMLDoc.CreateElement("DUEDATE");
												defDueDateNode.AppendChild(dayNode);
												defDueDateNode.AppendChild(monthNode);
												defDueDateNode.AppendChild(yearNode);
												actNode.AppendChild(defDueDateNode);
											}
											// Whichever sub-process path runs after the search
											// copies the new start date when this is set.
											isStartDateLocked = true;
											anyThingChanged = true;
										}
										// getting modified duration from Input Xml
										durNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
										if(durNode!=null && !(string.IsNullOrEmpty(durNode.InnerText)))
										{
											//updating Duration
											if(isSubProcessPresent)
											{
												tempNode = durNode.ParentNode;
												tempNode.RemoveChild(durNode);
											}
											else
											{
												// The new duration and the start chosen above (input
												// start, stored start or current time) give the due
												// date.
												durationText = durNode.InnerText;
												GetDueDate(convertedStartDate, durationText, out dueDate);
												defDueDateNode = actNode.SelectSingleNode("DUEDATE");
												if(defDueDateNode != null && defDueDateNode.HasChildNodes)
												{
													defDueDateNode.SelectSingleNode("DAY").InnerText = dueDate.Day.ToString();
													defDueDateNode.SelectSingleNode("MONTH").InnerText = dueDate.Month.ToString();
													defDueDateNode.SelectSingleNode("YEAR").InnerText = dueDate.Year.ToString();
												}
												else
												{
													
													dayNode =  objXMLDoc.CreateElement("DAY");
													dayNode.InnerText = dueDate.Day.ToString();
													monthNode =  objXMLDoc.CreateElement("MONTH");
													monthNode.InnerText = dueDate.Month.ToString();
													yearNode =  objXMLDoc.CreateElement("YEAR");
													yearNode.InnerText = dueDate.Year.ToString();
													defDueDateNode =  objXMLDoc.CreateElement("DUEDATE");
													defDueDateNode.AppendChild(dayNode);
													defDueDateNode.AppendChild(monthNode);
													defDueDateNode.AppendChild(yearNode);
													actNode.AppendChild(defDueDateNode);
												}
												// Only a duration that was actually applied to the
												// activity can request the parent percent-done
												// refresh.
												if(!isStartActivity && !isEndActivity)
												{
													if (CalculatePercentDone == true)
													{
														CheckSubmit = true;
													}
												}
											}	
										}
										// getting modified percent done from Input XM
										perDoneNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE");
										if(perDoneNode!=null && !(string.IsNullOrEmpty(perDoneNode.InnerText)))
										{
											// While a stored sub-process is linked, the input
											// percentage is removed without any derivation.
											if(isSubProcessPresent)
											{
												tempNode = perDoneNode.ParentNode;
												tempNode.RemoveChild(perDoneNode);
											}
											else
											{
												string donePercent = perDoneNode.InnerText;
												// updating the completed duration nod based on the modified percent done nod
												durNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
												// A duration from the input is preferred over the
												// stored one; with neither, the percentage applies
												// to zero and no completed duration is written.
												if(durNode == null)
												{
													durNode = resultNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
												}
												if(durNode != null && !(string.IsNullOrEmpty(durNode.InnerText)))
												{
													durationText = durNode.InnerText;
												}
												else
												{
                                                    durationText = "0";
                                                }
												// Completed duration is duration × percent / 100,
												// rounded by Convert.ToUInt64 to the nearest integer
												// with ties to even. For example, duration 10 at 25%
												// gives 2.5, which is stored as 2, and duration 8 at
												// 50% gives 4. A negative product or non-numeric
												// text throws into the catch block.
												compDurValue = System.Convert.ToUInt64((System.Convert.ToDouble(durationText) * System.Convert.ToDouble(donePercent))/ 100.0);
												if(compDurValue>0)
                                                {
													compDurNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
													if(compDurNode != null)
													{
														compDurNode.InnerText = compDurValue.ToString();
													}
													else
													{
														compDurNode =  objXMLDoc.CreateElement("COMPLETEDDURATION");
														compDurNode.InnerText = compDurValue.ToString();
														actInfoNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
														// ACTIVITYINFORMATION is present here because
														// PERCENTDONE was found under it.
														actInfoNode.AppendChild(compDurNode);
													}
												}
												if(!isStartActivity && !isEndActivity)
												{
													if (CalculatePercentDone== true)
													{
														CheckSubmit = true;
													}
												}
											}
										}
										// getting modified completed duration
										compDurNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
										// This step also runs on a COMPLETEDDURATION just written
										// by the percent-done step and turns it back into a
										// percentage. For example, 25% of 10 stored 2 above, so
										// PERCENTDONE is rewritten as 20.
										if(compDurNode != null && !(string.IsNullOrEmpty(compDurNode.InnerText)))
										{
											if(isSubProcessPresent)
											{
												tempNode = compDurNode.ParentNode;
												tempNode.RemoveChild(compDurNode);
											}
											else
											{
												// Convert.ToUInt64 throws on negative, fractional or
												// non-numeric text, which ends in the catch block.
												compDurValue = System.Convert.ToUInt64(compDurNode.InnerText);
												// getting duration
												durNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
												if(durNode == null)
												{
													durNode = resultNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
												}
												if(durNode != null && !(string.IsNullOrEmpty(durNode.InnerText)))
												{
													durationText = durNode.InnerText;
												}
												else
												{
                                                    durationText = "0";
                                                }

                                                // A completed duration above the duration is refused
                                                // before anything is saved. With a zero or absent
                                                // duration, any positive value is refused too, and
                                                // zero yields 0%.
                                                if (compDurValue > System.Convert.ToDouble(durationText))
                                                {
                                                    errobj = new ALError(ErrorCodes.PartialError, "Completed Duration is grater than Activity Duration.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
                                                    ret = errobj.Serialize();
                                                    return (ret);
                                                }
                                                else if (durationText != "0" && compDurValue <= System.Convert.ToDouble(durationText))
                                                {
                                                    // For example, completed 3 of duration 12 gives 25.
                                                    durValue = (compDurValue * 100) / (System.Convert.ToDouble(durationText));
                                                }
                                                else
                                                {
                                                    durValue = 0;
                                                }
                                                // A zero result leaves PERCENTDONE untouched. An
                                                // existing node receives the double as text, with a
                                                // fractional part for 1 of 3, while a newly created
                                                // one is rounded with Convert.ToInt32.
                                                if (durValue > 0)
												{
													perDoneNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PERCENTDONE");
													if(perDoneNode != null)
													{
														perDoneNode.InnerText = durValue.ToString();
													}
													else
													{
														perDoneNode =  objXMLDoc.CreateElement("PERCENTDONE");
														perDoneNode.InnerText = System.Convert.ToInt32(durValue).ToString();
														actInfoNode = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
														actInfoNode.AppendChild(perDoneNode);
													}
												}
												if(!isStartActivity && !isEndActivity)
												{
													if (CalculatePercentDone == true)
													{
														CheckSubmit = true;
													}
												}
											}
										}

                                        StartDateLocked = actNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED");
                                        // The lock text stays on the activity for its own save and
                                        // is also kept for forwarding to a stored sub-process.
                                        if ((StartDateLocked != null) && !string.IsNullOrEmpty(StartDateLocked.InnerText))
                                        {
                                            startDateLockedInfo = StartDateLocked.InnerText;
                                            anyThingChanged = true;
                                        }
									}
									else
									{
										// error in getting node
										errobj = new ALError(ErrorCodes.PartialError, "Error while getting Activity.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
										// The text returned by GetHierarchialData is not passed
										// on; a generic error replaces it.
										ret = errobj.Serialize();
										return (ret);
									}
								}
							
								// modified node is subprocess then insert the modified date in the subprocess node
								// since modified date was for activity insert in sub process because sub process date 
								// affect original process
								if(isSubFlowPresent)
								{
									// Only DAY, MONTH and YEAR are written. An existing STARTDATE
									// lacking one of them makes the assignment throw into the
									// catch block.
									if(isStartDateLocked)
                                    {
										tempNode =  defnode.SelectSingleNode("STARTDATE");
										if(tempNode != null && tempNode.HasChildNodes)
										{
                                            tempNode.SelectSingleNode("DAY").InnerText = convertedStartDate.Day.ToString();
											tempNode.SelectSingleNode("MONTH").InnerText = convertedStartDate.Month.ToString();
											tempNode.SelectSingleNode("YEAR").InnerText = convertedStartDate.Year.ToString();
										}
										else
										{
											dayNode =  objXMLDoc.CreateElement("DAY");
											dayNode.InnerText = convertedStartDate.Day.ToString();
											monthNode =  objXMLDoc.CreateElement("MONTH");
											monthNode.InnerText = convertedStartDate.Month.ToString();
											yearNode =  objXMLDoc.CreateElement("YEAR");
											yearNode.InnerText = convertedStartDate.Year.ToString();
											tempNode =  objXMLDoc.CreateElement("STARTDATE");
											tempNode.AppendChild(dayNode);
											tempNode.AppendChild(monthNode);
											tempNode.AppendChild(yearNode);
                                            defnode.AppendChild(tempNode);
										}
									}
									// The nested sub-process is serialized into outputString,
									// replacing the search result held there, for the later
									// UpdateProcess call. It is then detached along with its
									// SUBFLOWACTIVITY wrapper, so the activity save carries only
									// activity fields.
									outputString = defnode.OuterXml;
									tempNode = defnode.ParentNode;
									tempNode.RemoveChild(defnode);
									actNode.RemoveChild(tempNode);
								}
								else if (isSubProcessPresent)
								{
									// A stored sub-process receives the name, description, start
									// date and lock through a new SUBFLOWACTIVITY relation inside
									// the activity itself, so one save updates both. A
									// duration-only edit adds nothing here.
									if(anyThingChanged == true)
                                    {
										// Since subprocess node was null thsi means it is first entry in subprocess
										subActNode  =  objXMLDoc.CreateElement("SUBFLOWACTIVITY");
										((XmlElement)subActNode).SetAttribute("TYPE", "RELATION");

										wfpKeyNodeNew =  objXMLDoc.CreateElement("WORKFLOWPROCESS");
										((XmlElement)wfpKeyNodeNew).SetAttribute("MODIFIED", "TRUE");

										actNode.AppendChild(subActNode);
										subActNode.AppendChild(wfpKeyNodeNew);

										processIdText=  objXMLDoc.CreateElement("WORKFLOWPROCESSID");
										processIdText.InnerText = subProcKey;
										wfpKeyNodeNew.AppendChild(processIdText);
										if(isStartDateLocked)
										{
											dayNode =  objXMLDoc.CreateElement("DAY");
											dayNode.InnerText = convertedStartDate.Day.ToString();
											monthNode =  objXMLDoc.CreateElement("MONTH");
											monthNode.InnerText = convertedStartDate.Month.ToString();
											yearNode =  objXMLDoc.CreateElement("YEAR");
											yearNode.InnerText = convertedStartDate.Year.ToString();
											datNode =  objXMLDoc.CreateElement("STARTDATE");
											datNode.AppendChild(dayNode);
											datNode.AppendChild(monthNode);
											datNode.AppendChild(yearNode);
											wfpKeyNodeNew.AppendChild(datNode);
										}
										if(!string.IsNullOrEmpty(modifiedacivitityname))
										{
											actNameNode =  objXMLDoc.CreateElement("PROCESSNAME");
											actNameNode.InnerText = modifiedacivitityname;
											wfpKeyNodeNew.AppendChild(actNameNode);
										}
										if(!string.IsNullOrEmpty(modifiedactdesc))
										{
											descNode =  objXMLDoc.CreateElement("DESCRIPTION");
											descNode.InnerText = modifiedactdesc;
											wfpKeyNodeNew.AppendChild(descNode);
										}

									    // The lock is placed in a WORKFLOWPROCESSINFO keyed by the
									    // stored info id; both values are XML-escaped before being
									    // inserted as markup.
									    if(startDateLockedInfo!= null)
                                        {
                                            processInfoNode = objXMLDoc.CreateElement("PROCESS_INFORMATION");
                                            ((XmlElement)processInfoNode).SetAttribute("TYPE", "RELATION");
                                            wfpKeyNodeNew.AppendChild(processInfoNode);

                                            strTempOut.AppendFormat(@"<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
							                                    <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
							                                    <STARTDATELOCKED>{1}</STARTDATELOCKED>
							                                 </WORKFLOWPROCESSINFO>", SecurityElement.Escape(workflowprocessinfoid), SecurityElement.Escape(startDateLockedInfo));
                                            processInfoNode.InnerXml = strTempOut.ToString();
                                        }
                                    }
                                }

                                // An ACTIVITY left with one child has nothing to save; for
                                // example, an input of only ACTIVITYID and STATUS keeps just
                                // ACTIVITYID once STATUS is removed. The state change and
                                // refreshes below still run.
                                if (actNode.HasChildNodes && actNode.ChildNodes.Count == 1)
                                {
                                    updateRequired = false;
                                }
                                

                                // Update the XML
                                if (updateRequired)
                                {
                                    // The rewritten ACTIVITY replaces the caller's text before
                                    // GetOperationXML receives it by reference; a null return is
                                    // taken as success.
                                    InputXML = actNode.OuterXml;
                                    ret = GetOperationXML(ref InputXML, true, "ENTITY", null);
                                    if (ret != null)
                                    {
                                        errobj = new ALError(ErrorCodes.PartialError, "Error while updating Activity.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
                                        ret = errobj.Serialize();
                                        return (ret);
                                    }
                                    objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                                    // Execute receives the XML as processed by GetOperationXML. On
                                    // failure, its error text is reformatted by PrepareErrorXML
                                    // and InputXML is set to null before returning.
                                    ret = objOMInterface.Execute(ref InputXML);
                                    if (ret != null)
                                    {
                                        ret = PrepareErrorXML(ret, ErrorCodes.PartialError, ErrorObjectType.ClientParameter);
                                        InputXML = null;
                                        return ret;
                                    }
                                }

                                if (isState == true)
                                {
                                    // The state is applied only after the field save. The activity
                                    // id must parse as UInt64, or the exception is reported by the
                                    // catch block. A failure is wrapped as
                                    // PROCESS_MODIFICATION_FAILED in an engine error collection.
                                    ret = ChangeActivityState(System.Convert.ToUInt64(activityIdKey), state, Check_IsSubmissionValid, false);
                                    if (ret != null)
                                    {
                                        ALEngineError engineError = new ALEngineError();
                                        engineError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ChangeActivityState()", null, ret);
                                        ret = engineError.ErrorCollectionXML;
                                        return (ret);
                                    }
                                }

                                if (isSubFlowPresent == true)
                                {
                                    // The nested sub-process held in outputString is updated after
                                    // the activity save and its state change.
                                    ret = UpdateProcess(false, true, ref outputString);
                                    if (ret != null)
                                    {
                                        errobj = new ALError(ErrorCodes.PartialError, "Error while updating Activity SubProcess.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
                                        ret = errobj.Serialize();
                                        return (ret);

                                    }
                                }
                                // CheckSubmit is only ever set with CalculatePercentDone true. id
                                // may be null when the search returned no parent process.
                                if (CheckSubmit == true)
                                {                                        
                                    if (CalculatePercentDone == true)
                                    {
                                        ret = CalculatePercentDoneForParent(id, true);
                                        if (ret != null)
                                        {
                                            errobj = new ALError(ErrorCodes.UpdateFailedForProcess, "Error while updating Process PercentDone.", ErrorObjectType.ProcessInstance, "Entity", ErrorType.ProcessEngine, null, ret);
                                            ret = errobj.Serialize();
                                            return (ret);

                                        }
                                    }
                                }
                                // The timeline refresh depends only on the caller's flag, not on
                                // what changed. It also uses the parent id read from
                                // PROCESS_ACTIVITY.
                                if (CalculateTimeLineFlag == true)
                                {
                                    // A failure here is reported as UpdateFailedForProcess with
                                    // the underlying error text attached.
                                    ret = CalculateTimeLineForParent(id, ref returnList);
                                    if (ret != null)
                                    {
                                        errobj = new ALError(ErrorCodes.UpdateFailedForProcess, "Error while calculating time line for the process.", ErrorObjectType.ProcessInstance, "Entity", ErrorType.System, null, ret);
                                        ret = errobj.Serialize();
                                        return (ret);
                                    }
                                }
							}
							else
							{
								// The ACTIVITYID element exists but its text is empty.
								errobj = new ALError(ErrorCodes.PartialError, "Activity id not provided.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
								ret = errobj.Serialize();
								return (ret);
							}
						}
						else
						{
							// The ACTIVITY element has no ACTIVITYID child.
							errobj = new ALError(ErrorCodes.PartialError, "Activity id not provided.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
							ret = errobj.Serialize();
							return (ret);
						}
					}
					else
					{
						// activity node not provided
						errobj = new ALError(ErrorCodes.PartialError, "Activity node not provided.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
						ret = errobj.Serialize();
						return (ret);
					}
				}
				else
				{
					// no input xml provided
					errobj = new ALError(ErrorCodes.PartialError, "InputXML is empty.", ErrorObjectType.ClientParameter, "Entity", ErrorType.System, null, InputXML);
					ret = errobj.Serialize();
					return (ret);
				}
				#endregion
				// Reaching this point means every step succeeded, so ret is null.
				return (ret);
			}
			catch(Exception objAppException)
			{
				// Any exception, including XML parse errors and failed number conversions, becomes
				// a serialized error carrying the exception. It is logged for the tenant and
				// returned instead of thrown.
				errobj = new ALError(ErrorCodes.PartialError, "Exception while modifing activity",ErrorObjectType.ClientParameter,"Entity", ErrorType.ProcessEngine, objAppException, InputXML);
				ret = errobj.Serialize();
                ExceptionTracing.LogError(this.TenantName, ret);
				return (ret);
			}
			#endregion "Getting Activity Information"
		}		
   }
}
