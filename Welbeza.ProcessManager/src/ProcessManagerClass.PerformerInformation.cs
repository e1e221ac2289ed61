/*
 * Builds and sends XML fragments for a workflow activity: its response, contributor, extra
 * relations, performer resources and sub-flow description. The four Update/Create helpers wrap the
 * caller's markup in an ACTIVITY element that starts with an escaped ACTIVITYID and pass it by
 * reference to UpdateActivity; CreateResources and UpdateAdditionalFacets then parse the text
 * UpdateActivity left behind to return part of it. GetPerformerInformation merges the PERFORMER
 * entries of an activity definition with the RESOURCE entries of an input activity node, and calls
 * GetActualResources for each resource that lists actual resources. Input nodes are deleted from
 * the caller's document as they are consumed, so the navigators passed in must be editable. Errors
 * travel as returned strings, and null means success.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Security;

namespace Welbeza.ProcessManager
{
	/// <summary>
	/// MODULE:        Workflow 
	/// PURPOSE:       This class provides an interface to the Client and the Workflow Server
	/// DESCRIPTION:   Provides methods for Process Invocation, Completion of Activities by the assginee 
	///                Corrective and Preventive actions on Activities by the proj.manager, 
	///                effort and resource tracking,
	/// EXCEPTIONS:    ALException         
	/// </summary>
	public partial class ProcessManagerClass : WelbezaBase
	{
		#region Get Perfomer Information
		/// <summary>
		/// Sends the response node's full markup, its own element included, as the only content
		/// after ACTIVITYID. Returns whatever error string UpdateActivity gives, or null on
		/// success.
		/// </summary>
		private string UpdateActivityResponse(string ActivityID,
			XPathNavigator nav_ActivityResponse)
		{
			string strException = null;
			StringBuilder actResponseXmlDoc = null;

			string strActResponseXmlDoc = null;

			actResponseXmlDoc = new StringBuilder(100);
			// Only the ID is escaped here; OuterXml is already markup and is spliced in unchanged,
			// so it must be well-formed XML on its own.
			actResponseXmlDoc.Append(@"<ACTIVITY>  
                                        <ACTIVITYID>" + SecurityElement.Escape(ActivityID) + @"</ACTIVITYID>" +
				nav_ActivityResponse.OuterXml +
				@"
                                    </ACTIVITY>");

			strActResponseXmlDoc = actResponseXmlDoc.ToString();

			// The text is passed by reference and UpdateActivity may rewrite it, but this method
			// keeps only the returned error. CreateResources and UpdateAdditionalFacets are the
			// helpers here that read the rewritten text.
			strException = this.UpdateActivity(ref strActResponseXmlDoc, true, false, false, false);
			return strException;
		}

		/// <summary>
		/// This function updates  activity's Activity Contributor.
		/// </summary>
		private string UpdateActivityContributor(string ActivityID,
			XPathNavigator nav_ActivityContributor)
		{
			string strException = null;
			StringBuilder actContributorXmlDoc = null;

			string strActContributorXmlDoc = null;

			actContributorXmlDoc = new StringBuilder(100);
			// MoveToChild succeeds only when a USERID child exists, and then nothing is sent and
			// the caller's navigator is left sitting on that child. When it fails, the navigator
			// stays on the contributor, so its OuterXml is the whole contributor element.
			if (!nav_ActivityContributor.MoveToChild("USERID", ""))
			{
				actContributorXmlDoc.Append(@"<ACTIVITY>  
                                            <ACTIVITYID>" + SecurityElement.Escape(ActivityID) + @"</ACTIVITYID>" +
					nav_ActivityContributor.OuterXml +
					@"
                                        </ACTIVITY>");

				strActContributorXmlDoc = actContributorXmlDoc.ToString();
				strException = this.UpdateActivity(ref strActContributorXmlDoc, true, false, false, false);
			}
			// Null comes back both after a successful update and when the contributor was skipped
			// because it has a USERID child.
			return strException;
		}

		/// <summary>
		/// This function updates  activity's other relations like Activity Resource, Information, WSDL, topic etc.
		/// </summary>
		/// <param name="ActivityID">The activity ID.</param>
		/// <param name="AdditionalFacetsNav">The activity node holding the relations.</param>
		/// <param name="OutPutXML">The updated relations.</param>
		private string UpdateAdditionalFacets(string ActivityID,
			XPathNavigator AdditionalFacetsNav, out string OutPutXML)
		{
			string strException = null;
			string strAdditionalFacetsContributorXmlDoc = null;
			XmlDocument AdditionalFacetsContributorXmlDoc = null;
			XPathDocument NavDoc = null;
			StringReader SReader = null;
			XPathNavigator _root = null;
			XPathNavigator _currentNav = null;
			XPathNodeIterator AdditionalFacetsNavIterator = null;
			XPathNodeIterator AdditionalFacetsCollaboration = null;
			XmlNode xn_Root = null;
			XmlNode xn_Activity = null;
			XmlNode xn_ActivityRelation = null;
			XmlAttribute xa_Activity = null;

			XPathNavigator OutputNode = null;
			bool IfActivityPresentFlag = false;

			// The ACTIVITYID text is set through InnerText, so XmlDocument escapes it, unlike the
			// string-built helpers above.
			AdditionalFacetsContributorXmlDoc = new XmlDocument();
			xn_Root = AdditionalFacetsContributorXmlDoc.CreateElement("ACTIVITY");
			AdditionalFacetsContributorXmlDoc.AppendChild(xn_Root);
			xn_Activity = AdditionalFacetsContributorXmlDoc.CreateElement("ACTIVITYID");
			xn_Activity.InnerText = ActivityID;
			xn_Root.AppendChild(xn_Activity);

			// Only the two spellings RELATION and Relation of the TYPE attribute are matched; any
			// other casing is ignored.
			AdditionalFacetsCollaboration = AdditionalFacetsNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");

			while (AdditionalFacetsCollaboration.MoveNext())
			{
				_currentNav = AdditionalFacetsCollaboration.Current;
				// Relations named in this list stay in the caller's node. Any other relation child
				// is moved into the new ACTIVITY document. For example, a child ACTIVITY_NOTE with
				// TYPE='Relation' is moved, but ACTIVITY_TOPIC is left alone.
				if (_currentNav.Name.ToUpper() != "ACTIVITY_INFORMATION" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_RESOURCE" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_CONTRIBUTOR" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_RESPONSE" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_ITEM" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_TOPIC" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_WSDL" &&
					_currentNav.Name.ToUpper() != "SUBFLOWACTIVITY" &&
					_currentNav.Name.ToUpper() != "FROMACTIVITY" &&
					_currentNav.Name.ToUpper() != "PROCESS_ACTIVITY" &&
					_currentNav.Name.ToUpper() != "TOACTIVITY" &&
					_currentNav.Name.ToUpper() != "ACTIVITY_WEBSERVICE" &&
					_currentNav.Name.ToUpper() != "TRANSITIONRESTRICTIONSFORACTIVITY")
				{
					// The flag only records that at least one relation was moved, which decides
					// below whether UpdateActivity is called at all.
					if (!IfActivityPresentFlag)
					{
						IfActivityPresentFlag = true;
					}
					// The copy always gets TYPE="RELATION" in upper case and no other attributes
					// of the source element. Only its inner markup is carried over.
					xn_ActivityRelation = AdditionalFacetsContributorXmlDoc.CreateElement(_currentNav.Name);

					xa_Activity = AdditionalFacetsContributorXmlDoc.CreateAttribute("TYPE");
					xa_Activity.InnerText = "RELATION";

					xn_ActivityRelation.Attributes.Append(xa_Activity);
					xn_ActivityRelation.InnerXml = _currentNav.InnerXml;
					xn_Root.AppendChild(xn_ActivityRelation);
					// Deleting through the navigator needs an editable, XmlDocument-backed
					// navigator. Read-only XPathDocument navigators throw NotSupportedException.
					_currentNav.DeleteSelf();
					// The selection is run again from the start after each deletion. Kept
					// relations seen earlier are passed over again, and the loop ends because
					// every pass either advances the iterator or removes one node.
					AdditionalFacetsCollaboration = AdditionalFacetsNav.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");
				}
			}

			// When nothing was moved, UpdateActivity is not called, OutPutXML is null and null is
			// returned.
			if (IfActivityPresentFlag)
			{
				strAdditionalFacetsContributorXmlDoc = AdditionalFacetsContributorXmlDoc.OuterXml;

				// On success the string now holds the document as UpdateActivity left it, and that
				// text, not the one sent, is parsed below.
				strException = this.UpdateActivity(ref strAdditionalFacetsContributorXmlDoc, true, false, false, false);

				if (strException == null)
				{
					// RemoveAll clears the ACTIVITY element, ACTIVITYID included, so the output
					// carries only the relations read back from the update.
					xn_Root.RemoveAll();
					SReader = new StringReader(strAdditionalFacetsContributorXmlDoc);
					NavDoc = new XPathDocument(SReader);
					_root = NavDoc.CreateNavigator();
					// Searching descendants from the document root also matches the root element
					// itself, so a returned document whose root is ACTIVITY is found.
					OutputNode = _root.SelectSingleNode("descendant::ACTIVITY");
					if(OutputNode != null)
					{
						AdditionalFacetsNavIterator = OutputNode.Select(@"child::node()[@TYPE='RELATION' or @TYPE='Relation']");
						// A successful update whose result holds no relation children still yields
						// a null OutPutXML.
						if (AdditionalFacetsNavIterator.Count > 0)
						{
							while (AdditionalFacetsNavIterator.MoveNext())
							{
								_currentNav = AdditionalFacetsNavIterator.Current;
								xn_ActivityRelation = AdditionalFacetsContributorXmlDoc.CreateElement(_currentNav.Name);

								xa_Activity = AdditionalFacetsContributorXmlDoc.CreateAttribute("TYPE");
								xa_Activity.InnerText = "RELATION";

								xn_ActivityRelation.Attributes.Append(xa_Activity);
								xn_ActivityRelation.InnerXml = _currentNav.InnerXml;
								xn_Root.AppendChild(xn_ActivityRelation);
							}
							// Gives the wrapper as well, for example <ACTIVITY><ACTIVITY_NOTE
							// TYPE="RELATION">...</ACTIVITY_NOTE></ACTIVITY>.
							OutPutXML = xn_Root.OuterXml;
						}
						else
						{
							OutPutXML = null;
						}
					}
					else
					{
						OutPutXML = null;
					}
				}
				else
				{
					OutPutXML = null;
				}
			}
			else
			{
				OutPutXML = null;
			}

			return strException;
		}

		/// <summary>
		/// Sends the performer markup for the activity and returns, through OutPutXML, the children
		/// of the first ACTIVITY_RESOURCE element in the text UpdateActivity left behind. OutPutXML
		/// is null on failure or when no such element is found.
		/// </summary>
		private string CreateResources(string ActivityPerformer, string ActivityID, out string OutPutXML)
		{
			string strException = null;
			StringBuilder ActPerXmlDoc = null;

			string strActPerXmlDoc = null;

			XPathDocument actRespathDoc = null;
			StringReader actResPathReader = null;
			XPathNavigator navRes = null;
			XPathNavigator resXmlDoc = null;

			ActPerXmlDoc = new StringBuilder();
			// ActivityPerformer is raw markup and is inserted unescaped; only the ID is escaped.
			ActPerXmlDoc.Append(@"<ACTIVITY>
                                        <ACTIVITYID>" + SecurityElement.Escape(ActivityID) + @"</ACTIVITYID>" +
				ActivityPerformer +
				@"
                                    </ACTIVITY>");

			strActPerXmlDoc = ActPerXmlDoc.ToString();
			strException = this.UpdateActivity(ref strActPerXmlDoc, true, false, false, false);
			if (strException == null)
			{
				actResPathReader = new StringReader(strActPerXmlDoc);
				actRespathDoc = new XPathDocument(actResPathReader);
				navRes = actRespathDoc.CreateNavigator();
				// InnerXml drops the ACTIVITY_RESOURCE wrapper itself and returns only its
				// content.
				resXmlDoc = navRes.SelectSingleNode(@"descendant::ACTIVITY_RESOURCE");
				if (resXmlDoc != null)
				{
					OutPutXML = resXmlDoc.InnerXml;
				}
				else
				{
					OutPutXML = null;
				}
			}
			else
			{
				OutPutXML = null;
			}

			return strException;
		}

		/// <summary>
		/// Fills the performer node.
		/// </summary>
		/// <param name="ActivityDefNode">The activity definition node.</param>
		/// <param name="InputXMLRootNode">The input activity node holding the resources already set.</param>
		/// <param name="TaskInformation">The task information.</param>
		/// <param name="ActStartDate">The planned start of the activity.</param>
		/// <param name="ActEndDate">The planned end of the activity.</param>
		private string GetPerformerInformation(XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, out string TaskInformation, DateTime ActStartDate, DateTime ActEndDate)
		{
			// Produces TaskInformation as a run of RESOURCE elements with no wrapper: first one
			// per definition PERFORMER, then one per input RESOURCE that no performer matched.
			// Matched and leftover input resources, and finally the input ACTIVITY_RESOURCE
			// element itself, are deleted from InputXMLRootNode.
			XmlDocument xdoc_TaskInformation = null;
			XmlNode xn_Performer = null;

			XmlNode xn_PlannedFrom = null;
			XmlNode xn_PlannedTo = null;
			XmlNode xn_ResourceType = null;
			XmlNode xn_ResourceID = null;
			XmlNode xn_PlanEffort = null;
			XmlNode xn_Cost = null;
			XmlNode xn_EffortUnit = null;
			XmlNode xn_UserAssigned = null;
			XmlNode xn_ResourceCount = null;
			XmlNode xn_Notes = null;
			XmlNode xn_Root = null;
			XmlNode xn_Copy = null;
			XmlNode xn_Relation = null;
			XmlElement xn_ActualResourceElement = null;

			XPathNavigator xn_ActualResource = null;
			XmlNode xn_CostCurrency = null;
			XmlAttribute xa_Relation = null;
			XmlAttribute xa_ParentID = null;
			XmlNode xn_ActualEffort = null;

			string str_ResourceType = null;

			string str_UserAssigned = null;

			string str_ActualResources = null;

			XPathDocument doc_ResourceType = null;
			StringReader srd_ResourceType = null;
			XPathNavigator Root_ResourceType = null;
			XPathNavigator node_ResourceType = null;

			XPathNavigator node_Nav = null;
			XPathNavigator _currentNav = null;
			XPathNavigator tempNav = null;
			XPathNavigator nav_Process;
			XPathNavigator nav_ActPerformerRole;

			XPathNodeIterator iterator_Res = null;
			XPathNodeIterator AdditionalFacetsProcess = null;

			string strException = null;

			string strResourceType = null;
			string str_ResourceTypeXML = null;

			DateTime _DateTime;

			ulong ulong_UniqueNumber = 0;
			int PerformerCount = 0;

			// Root is only a container; its InnerXml is what is returned, so the result is an
			// empty string when there are no performers and no input resources.
			xdoc_TaskInformation = new XmlDocument();
			xn_Root = xdoc_TaskInformation.CreateElement("Root");
			xdoc_TaskInformation.AppendChild(xn_Root);

			// The RESOURCETYPE hierarchy is fetched once for all performers. If that fails,
			// nothing is built, TaskInformation is null and the error is returned.
			strException = this.GetNamedHierarchyByName("RESOURCETYPE", out str_ResourceTypeXML);
			if (strException == null)
			{
				srd_ResourceType = new StringReader(str_ResourceTypeXML);
				doc_ResourceType = new XPathDocument(srd_ResourceType);
				Root_ResourceType = doc_ResourceType.CreateNavigator();
			}
			else
			{
				TaskInformation = null;
				return strException;
			}

			// Two steps up from the activity definition is the process node, whose
			// PROCESS_PARTICIPANT list resolves performer IDs. The lookup chain below reads
			// results directly, so a performer with a PERFORMERID needs a matching PARTICIPANT
			// with a PARTICIPANTTYPE.
			nav_Process = ActivityDefNode.SelectSingleNode("../..");
			nav_ActPerformerRole = nav_Process.SelectSingleNode(@"PROCESS_PARTICIPANT");
			// Each definition performer produces exactly one RESOURCE element, in definition
			// order.
			iterator_Res = ActivityDefNode.Select(@"ACTIVITY_PERFORMER/PERFORMER");
			while (iterator_Res.MoveNext())
			{
				node_Nav = iterator_Res.Current;
				// This block is called when the pick list of resources are loaded
				xn_Performer = xdoc_TaskInformation.CreateElement("RESOURCE");
				xn_Root.AppendChild(xn_Performer);

				//Settin the System Unique id for the Performer
				UniqueID.Read(ref ulong_UniqueNumber);
				// The number read from UniqueID becomes the RESOURCEID. It is replaced later when
				// the input holds a resource matched to this performer.
				xn_ResourceID = xdoc_TaskInformation.CreateElement("RESOURCEID");
				xn_ResourceID.InnerText = ulong_UniqueNumber.ToString();
				xn_Performer.AppendChild(xn_ResourceID);

				//Settin the ResourceType
				// It stays null for a performer without PERFORMERID or without a matching
				// RESOURCETYPE entry, so the previous performer's element is never reused.
				xn_ResourceType = null;
				xn_ActualResource = node_Nav.SelectSingleNode("PERFORMERID");
				if (xn_ActualResource != null)
				{
					// In case of ticket tracking workflow's begin activity procedure, the performer has been BIND
					strResourceType = xn_ActualResource.Value;
					//resource is not required , performer role is sufficient
					str_UserAssigned = nav_ActPerformerRole.SelectSingleNode(@"PARTICIPANT[PARTICIPANTID/text()=" + ALXmlUtil.GetXpathValueString(strResourceType) + @"]/PARTICIPANTTYPE").Value;
					// The participant's PARTICIPANTTYPE must appear as a NAME in the RESOURCETYPE
					// hierarchy before a RESOURCETYPE element is added. For example, PERFORMERID
					// P1 maps to PARTICIPANT P1 with type Analyst, and RESOURCETYPE becomes
					// Analyst only if that NAME is listed.
					if (Root_ResourceType != null)
					{
						node_ResourceType = Root_ResourceType.SelectSingleNode(@"ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE[NAME = " + ALXmlUtil.GetXpathValueString(str_UserAssigned) + "]");

						if (node_ResourceType != null)
						{
							// The NAME is read back from the hierarchy entry rather than reused
							// from the participant type; the predicate has already required the
							// two to be equal.
							str_ResourceType = node_ResourceType.SelectSingleNode("NAME").Value;
							xn_ResourceType = xdoc_TaskInformation.CreateElement("RESOURCETYPE");
							xn_ResourceType.InnerText = str_ResourceType;
							xn_Performer.AppendChild(xn_ResourceType);
							node_ResourceType = null;
							xn_ActualResource = null;
						}
					}
				}

				// Planned From
				// This planned effort is same as the strPlannedFrom in Assign Resource method
				// If this method needs to be reused for other methods, then this input parameter will need
				// to be externalised.
				_DateTime = ActStartDate;
				// Date parts are written as plain numbers without padding, so day 5 is written as
				// 5, not 05, and the hour uses the 24-hour Hour property.
				xn_PlanEffort = xdoc_TaskInformation.CreateElement("DAY");
				xn_PlanEffort.InnerText = Convert.ToString(_DateTime.Day);
				xn_EffortUnit = xdoc_TaskInformation.CreateElement("MONTH");
				xn_EffortUnit.InnerText = Convert.ToString(_DateTime.Month);
				xn_UserAssigned = xdoc_TaskInformation.CreateElement("YEAR");
				xn_UserAssigned.InnerText = Convert.ToString(_DateTime.Year);
				xn_ResourceCount = xdoc_TaskInformation.CreateElement("HOUR");
				xn_ResourceCount.InnerText = Convert.ToString(_DateTime.Hour);
				xn_Cost = xdoc_TaskInformation.CreateElement("MINUTE");
				xn_Cost.InnerText = Convert.ToString(_DateTime.Minute);
				xn_Notes = xdoc_TaskInformation.CreateElement("SECOND");
				xn_Notes.InnerText = Convert.ToString(_DateTime.Second);
				xn_PlannedFrom = xdoc_TaskInformation.CreateElement("PLANNEDFROM");
				xn_PlannedFrom.AppendChild(xn_PlanEffort);
				xn_PlannedFrom.AppendChild(xn_EffortUnit);
				xn_PlannedFrom.AppendChild(xn_UserAssigned);
				xn_PlannedFrom.AppendChild(xn_ResourceCount);
				xn_PlannedFrom.AppendChild(xn_Cost);
				xn_PlannedFrom.AppendChild(xn_Notes);
				// The date-part variables are reset to null before they are reused. The later
				// checks on xn_Cost and xn_ResourceCount therefore see null exactly when the
				// definition itself gave no COST or RESOURCECOUNT.
				xn_PlanEffort = null;
				xn_EffortUnit = null;
				xn_UserAssigned = null;
				xn_ResourceCount = null;
				xn_Cost = null;
				xn_Notes = null;
				xn_Performer.AppendChild(xn_PlannedFrom);
				// Planned To
				// This planned effort is same as the strPlannedFrom in Assign Resource method
				// If this method needs to be reused for other methods, then this input parameter will need
				// to be externalised.
				_DateTime = ActEndDate;
				xn_PlanEffort = xdoc_TaskInformation.CreateElement("DAY");
				xn_PlanEffort.InnerText = Convert.ToString(_DateTime.Day);
				xn_EffortUnit = xdoc_TaskInformation.CreateElement("MONTH");
				xn_EffortUnit.InnerText = Convert.ToString(_DateTime.Month);
				xn_UserAssigned = xdoc_TaskInformation.CreateElement("YEAR");
				xn_UserAssigned.InnerText = Convert.ToString(_DateTime.Year);
				xn_ResourceCount = xdoc_TaskInformation.CreateElement("HOUR");
				xn_ResourceCount.InnerText = Convert.ToString(_DateTime.Hour);
				xn_Cost = xdoc_TaskInformation.CreateElement("MINUTE");
				xn_Cost.InnerText = Convert.ToString(_DateTime.Minute);
				xn_Notes = xdoc_TaskInformation.CreateElement("SECOND");
				xn_Notes.InnerText = Convert.ToString(_DateTime.Second);
				xn_PlannedTo = xdoc_TaskInformation.CreateElement("PLANNEDTO");
				xn_PlannedTo.AppendChild(xn_PlanEffort);
				xn_PlannedTo.AppendChild(xn_EffortUnit);
				xn_PlannedTo.AppendChild(xn_UserAssigned);
				xn_PlannedTo.AppendChild(xn_ResourceCount);
				xn_PlannedTo.AppendChild(xn_Cost);
				xn_PlannedTo.AppendChild(xn_Notes);
				// These resets are what make the null tests on xn_Cost and xn_ResourceCount in the
				// input block reliable for this performer.
				xn_PlanEffort = null;
				xn_EffortUnit = null;
				xn_UserAssigned = null;
				xn_ResourceCount = null;
				xn_Cost = null;
				xn_Notes = null;
				xn_Performer.AppendChild(xn_PlannedTo);

				//Settin the Cost Amount
				xn_ActualResource = node_Nav.SelectSingleNode("COST");
				if (xn_ActualResource != null)
				{
					// The definition's COST value goes into AMOUNT, and COSTUNIT, when present,
					// into CURRENCY. Without COSTUNIT the CURRENCY element stays empty.
					xn_Cost = xdoc_TaskInformation.CreateElement("COST");
					xn_CostCurrency = xdoc_TaskInformation.CreateElement("CURRENCY");
					xn_ActualEffort = xdoc_TaskInformation.CreateElement("AMOUNT");
					xn_Cost.AppendChild(xn_CostCurrency);
					xn_Cost.AppendChild(xn_ActualEffort);
					xn_ActualEffort.InnerText = xn_ActualResource.Value;
					xn_Performer.AppendChild(xn_Cost);
					xn_ActualResource = null;

					xn_ActualResource = node_Nav.SelectSingleNode("COSTUNIT");
					if (xn_ActualResource != null)
					{
						xn_CostCurrency.InnerText = xn_ActualResource.Value;
						xn_ActualResource = null;
					}
				}

				//Settin the UserAssigned
				xn_UserAssigned = xdoc_TaskInformation.CreateElement("USERASSIGNED");
				// Every definition performer starts with USERASSIGNED False; only a matching input
				// resource can change it.
				xn_UserAssigned.InnerText = "False";
				xn_Performer.AppendChild(xn_UserAssigned);

				//Settin the ResourceCount
				xn_ActualResource = node_Nav.SelectSingleNode("RESOURCECOUNT");
				if (xn_ActualResource != null)
				{
					xn_ResourceCount = xdoc_TaskInformation.CreateElement("RESOURCECOUNT");
					xn_ResourceCount.InnerText = xn_ActualResource.Value;
					// Convert.ToInt32 throws FormatException for non-numeric text. The count is
					// later the upper limit checked by GetActualResources.
					PerformerCount = Convert.ToInt32(xn_ActualResource.Value);
					xn_Performer.AppendChild(xn_ResourceCount);
					xn_ActualResource = null;
				}


				// Without input, each performer keeps only the generated ID, the definition values
				// and the planned dates.
				if (InputXMLRootNode != null)
				{
					#region Resource Details
					//Check if we have ActResources on the Resource
					tempNav = InputXMLRootNode.SelectSingleNode(@"ACTIVITY_RESOURCE/RESOURCE[@ResourceDefinitionID = " + ALXmlUtil.GetXpathValueString(strResourceType) + @"]");
					if (tempNav != null)
					{
						xn_ActualResource = tempNav.SelectSingleNode("RESOURCEID");
						if (xn_ActualResource != null)
						{
							// Taking the input RESOURCEID keeps the ID stable across calls instead
							// of using the freshly generated number.
							xn_ResourceID.InnerText = xn_ActualResource.Value;
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("RESOURCETYPE");
						if (xn_ActualResource != null)
						{
							// A performer of the definition without RESOURCETYPE gets it from the input.
							if (xn_ResourceType == null)
							{
								// A new RESOURCETYPE is appended after the other elements only
								// when the definition did not already produce one. Otherwise the
								// existing element's text is overwritten.
								xn_ResourceType = xdoc_TaskInformation.CreateElement("RESOURCETYPE");
								xn_Performer.AppendChild(xn_ResourceType);
							}
							xn_ResourceType.InnerText = xn_ActualResource.Value;
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("PLANNEDEFFORT");
						if (xn_ActualResource != null)
						{
							xn_PlanEffort = xdoc_TaskInformation.CreateElement("PLANNEDEFFORT");
							xn_PlanEffort.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_PlanEffort);
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("ACTUALEFFORT");
						if (xn_ActualResource != null)
						{
							// xn_PlanEffort is reused for ACTUALEFFORT, so both effort elements
							// are appended when both exist in the input.
							xn_PlanEffort = xdoc_TaskInformation.CreateElement("ACTUALEFFORT");
							xn_PlanEffort.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_PlanEffort);
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("EFFORTUNITS");
						if (xn_ActualResource != null)
						{
							xn_EffortUnit = xdoc_TaskInformation.CreateElement("EFFORTUNITS");
							xn_EffortUnit.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_EffortUnit);
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("COST");
						if (xn_ActualResource != null)
						{
							// A performer of the definition without COST gets it from the input.
							if (xn_Cost == null)
							{
								xn_Cost = xdoc_TaskInformation.CreateElement("COST");
								xn_CostCurrency = xdoc_TaskInformation.CreateElement("CURRENCY");
								xn_ActualEffort = xdoc_TaskInformation.CreateElement("AMOUNT");
								xn_Cost.AppendChild(xn_CostCurrency);
								xn_Cost.AppendChild(xn_ActualEffort);
								xn_Performer.AppendChild(xn_Cost);
							}
							// An input COST must have both CURRENCY and AMOUNT children, because
							// their Value is read without a null check.
							xn_CostCurrency.InnerText = xn_ActualResource.SelectSingleNode("CURRENCY").Value;
							xn_ActualEffort.InnerText = xn_ActualResource.SelectSingleNode("AMOUNT").Value;
						}
						xn_ActualResource = tempNav.SelectSingleNode("USERASSIGNED");
						if (xn_ActualResource != null)
						{
							//this should use the ActualResources count to set the flag
							if (tempNav.SelectSingleNode("ACTUAL_RESOURCE") != null && tempNav.SelectSingleNode("ACTUAL_RESOURCE").HasChildren)
							{
								// A non-empty ACTUAL_RESOURCE forces True whatever the input
								// USERASSIGNED says. This check only runs when the input has a
								// USERASSIGNED element.
								xn_UserAssigned.InnerText = "True";
								xn_ActualResource = null;
							}
							else
							{
								xn_UserAssigned.InnerText = xn_ActualResource.Value;
								xn_ActualResource = null;
							}
						}
						xn_ActualResource = tempNav.SelectSingleNode("RESOURCECOUNT");
						if (xn_ActualResource != null)
						{
							// A performer of the definition without RESOURCECOUNT gets it from the input.
							if (xn_ResourceCount == null)
							{
								xn_ResourceCount = xdoc_TaskInformation.CreateElement("RESOURCECOUNT");
								xn_Performer.AppendChild(xn_ResourceCount);
							}
							xn_ResourceCount.InnerText = xn_ActualResource.Value;
							// The input count overrides the definition's count, and this value is
							// the limit passed to GetActualResources below.
							PerformerCount = Convert.ToInt32(xn_ActualResource.Value);
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("NOTES");
						if (xn_ActualResource != null)
						{
							xn_Notes = xdoc_TaskInformation.CreateElement("NOTES");
							xn_Notes.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_Notes);
							xn_ActualResource = null;
						}
						xn_ActualResource = tempNav.SelectSingleNode("ACTUAL_RESOURCE");
						if (xn_ActualResource != null)
						{
							// If the limit is exceeded, the ACTUAL_RESOURCE element is left out
							// and the message is kept in strException.
							strException = this.GetActualResources(tempNav, PerformerCount, ActStartDate, ActEndDate, out str_ActualResources);
							if (strException == null)
							{
								xn_ActualResourceElement = xdoc_TaskInformation.CreateElement("ACTUAL_RESOURCE");
								xn_ActualResourceElement.SetAttribute("TYPE", "RELATION");
								xn_ActualResourceElement.InnerXml = str_ActualResources;
								xn_Performer.AppendChild(xn_ActualResourceElement);
							}
						}
						// Deleting the matched input resource keeps the second loop from adding it
						// again as an extra resource.
						tempNav.DeleteSelf();
					}
					#endregion
				}
			}

			// If the input XML already have some more resources added , manually 
			// They will be added here
			if (InputXMLRootNode != null)
			{
				// Whatever is still under ACTIVITY_RESOURCE matched no definition performer and is
				// added as a resource of its own.
				iterator_Res = InputXMLRootNode.Select("ACTIVITY_RESOURCE/RESOURCE");
				if (iterator_Res.Count > 0)
				{
					while (iterator_Res.MoveNext())
					{
						node_Nav = iterator_Res.Current;
						xn_Performer = xdoc_TaskInformation.CreateElement("RESOURCE");
						xn_Root.AppendChild(xn_Performer);

						// No ID is generated here; a leftover resource without RESOURCEID gets no
						// RESOURCEID element.
						xn_ActualResource = node_Nav.SelectSingleNode("RESOURCEID");

						// This will not be null , because the code which manually adds Resource
						// to the XMLDoc , will be having a resorce ID
						if (xn_ActualResource != null)
						{
							xn_ResourceID = xdoc_TaskInformation.CreateElement("RESOURCEID");
							xn_ResourceID.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_ResourceID);
							xn_ActualResource = null;
						}


						xn_ActualResource = node_Nav.SelectSingleNode("RESOURCETYPE");
						if (xn_ActualResource != null)
						{
							xn_ResourceType = xdoc_TaskInformation.CreateElement("RESOURCETYPE");
							xn_ResourceType.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_ResourceType);
							xn_ActualResource = null;
						}
						// Planned From
						_DateTime = ActStartDate;
						// Leftover resources get the same planned dates as the activity, built the
						// same way as in the first loop.
						xn_PlanEffort = xdoc_TaskInformation.CreateElement("DAY");
						xn_PlanEffort.InnerText = Convert.ToString(_DateTime.Day);
						xn_EffortUnit = xdoc_TaskInformation.CreateElement("MONTH");
						xn_EffortUnit.InnerText = Convert.ToString(_DateTime.Month);
						xn_UserAssigned = xdoc_TaskInformation.CreateElement("YEAR");
						xn_UserAssigned.InnerText = Convert.ToString(_DateTime.Year);
						xn_ResourceCount = xdoc_TaskInformation.CreateElement("HOUR");
						xn_ResourceCount.InnerText = Convert.ToString(_DateTime.Hour);
						xn_Cost = xdoc_TaskInformation.CreateElement("MINUTE");
						xn_Cost.InnerText = Convert.ToString(_DateTime.Minute);
						xn_Notes = xdoc_TaskInformation.CreateElement("SECOND");
						xn_Notes.InnerText = Convert.ToString(_DateTime.Second);
						xn_PlannedFrom = xdoc_TaskInformation.CreateElement("PLANNEDFROM");
						xn_PlannedFrom.AppendChild(xn_PlanEffort);
						xn_PlannedFrom.AppendChild(xn_EffortUnit);
						xn_PlannedFrom.AppendChild(xn_UserAssigned);
						xn_PlannedFrom.AppendChild(xn_ResourceCount);
						xn_PlannedFrom.AppendChild(xn_Cost);
						xn_PlannedFrom.AppendChild(xn_Notes);
						xn_PlanEffort = null;
						xn_EffortUnit = null;
						xn_UserAssigned = null;
						xn_ResourceCount = null;
						xn_Cost = null;
						xn_Notes = null;
						xn_Performer.AppendChild(xn_PlannedFrom);
						// Planned To
						_DateTime = ActEndDate;
						xn_PlanEffort = xdoc_TaskInformation.CreateElement("DAY");
						xn_PlanEffort.InnerText = Convert.ToString(_DateTime.Day);
						xn_EffortUnit = xdoc_TaskInformation.CreateElement("MONTH");
						xn_EffortUnit.InnerText = Convert.ToString(_DateTime.Month);
						xn_UserAssigned = xdoc_TaskInformation.CreateElement("YEAR");
						xn_UserAssigned.InnerText = Convert.ToString(_DateTime.Year);
						xn_ResourceCount = xdoc_TaskInformation.CreateElement("HOUR");
						xn_ResourceCount.InnerText = Convert.ToString(_DateTime.Hour);
						xn_Cost = xdoc_TaskInformation.CreateElement("MINUTE");
						xn_Cost.InnerText = Convert.ToString(_DateTime.Minute);
						xn_Notes = xdoc_TaskInformation.CreateElement("SECOND");
						xn_Notes.InnerText = Convert.ToString(_DateTime.Second);
						xn_PlannedTo = xdoc_TaskInformation.CreateElement("PLANNEDTO");
						xn_PlannedTo.AppendChild(xn_PlanEffort);
						xn_PlannedTo.AppendChild(xn_EffortUnit);
						xn_PlannedTo.AppendChild(xn_UserAssigned);
						xn_PlannedTo.AppendChild(xn_ResourceCount);
						xn_PlannedTo.AppendChild(xn_Cost);
						xn_PlannedTo.AppendChild(xn_Notes);
						xn_PlanEffort = null;
						xn_EffortUnit = null;
						xn_UserAssigned = null;
						xn_ResourceCount = null;
						xn_Cost = null;
						xn_Notes = null;
						xn_Performer.AppendChild(xn_PlannedTo);

						//Settin the PlannedEffort
						xn_ActualResource = node_Nav.SelectSingleNode("PLANNEDEFFORT");
						// Each effort, cost, count and notes element is copied only when the input
						// has it, so the element order follows this code rather than the input.
						if (xn_ActualResource != null)
						{
							xn_PlanEffort = xdoc_TaskInformation.CreateElement("PLANNEDEFFORT");
							xn_PlanEffort.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_PlanEffort);
							xn_ActualResource = null;
						}

						xn_ActualResource = node_Nav.SelectSingleNode("ACTUALEFFORT");
						if (xn_ActualResource != null)
						{
							xn_PlanEffort = xdoc_TaskInformation.CreateElement("ACTUALEFFORT");
							xn_PlanEffort.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_PlanEffort);
							xn_ActualResource = null;
						}

						xn_ActualResource = node_Nav.SelectSingleNode("EFFORTUNITS");
						if (xn_ActualResource != null)
						{
							xn_EffortUnit = xdoc_TaskInformation.CreateElement("EFFORTUNITS");
							xn_EffortUnit.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_EffortUnit);
							xn_ActualResource = null;
						}

						//Settin the Cost Amount
						xn_ActualResource = node_Nav.SelectSingleNode("COST");
						if (xn_ActualResource != null)
						{
							// Unlike the first loop, a partial COST is filled with defaults, so a
							// cost with only AMOUNT 10 is written as CURRENCY None and AMOUNT 10.
							xn_Cost = xdoc_TaskInformation.CreateElement("COST");
							xn_CostCurrency = xdoc_TaskInformation.CreateElement("CURRENCY");
							if (xn_ActualResource.SelectSingleNode("CURRENCY") != null)
							{
								xn_CostCurrency.InnerText = xn_ActualResource.SelectSingleNode("CURRENCY").Value;
							}
							else
							{
								xn_CostCurrency.InnerText = "None";
							}
							xn_ActualEffort = xdoc_TaskInformation.CreateElement("AMOUNT");
							if (xn_ActualResource.SelectSingleNode("AMOUNT") != null)
							{
								xn_ActualEffort.InnerText = xn_ActualResource.SelectSingleNode("AMOUNT").Value;
							}
							else
							{
								xn_ActualEffort.InnerText = "0";
							}
							xn_Cost.AppendChild(xn_CostCurrency);
							xn_Cost.AppendChild(xn_ActualEffort);
							xn_Performer.AppendChild(xn_Cost);
							xn_ActualResource = null;
						}

						//Settin the UserAssigned - this need not wait here , it can come after the user
						// has already started the activity
						//In that case we needt o load the xml based on Actual_Resources and get the value
						xn_UserAssigned = xdoc_TaskInformation.CreateElement("USERASSIGNED");
						xn_Performer.AppendChild(xn_UserAssigned);
						xn_ActualResource = node_Nav.SelectSingleNode("USERASSIGNED");
						if (xn_ActualResource != null)
						{
							xn_UserAssigned.InnerText = xn_ActualResource.Value;
							xn_ActualResource = null;
						}
						else
						{
							xn_UserAssigned.InnerText = "False";
						}

						//Settin the ResourceCount
						xn_ActualResource = node_Nav.SelectSingleNode("RESOURCECOUNT");
						if (xn_ActualResource != null)
						{
							xn_ResourceCount = xdoc_TaskInformation.CreateElement("RESOURCECOUNT");
							xn_ResourceCount.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_ResourceCount);
							// The count read here is the limit applied to this resource's actual
							// resources just below.
							PerformerCount = Convert.ToInt32(xn_ActualResource.Value);
							xn_ActualResource = null;
						}

						xn_ActualResource = node_Nav.SelectSingleNode("NOTES");
						if (xn_ActualResource != null)
						{
							xn_Notes = xdoc_TaskInformation.CreateElement("NOTES");
							xn_Notes.InnerText = xn_ActualResource.Value;
							xn_Performer.AppendChild(xn_Notes);
							xn_ActualResource = null;
						}

						xn_ActualResource = node_Nav.SelectSingleNode("ACTUAL_RESOURCE");
						if (xn_ActualResource != null)
						{
							// The navigator for the resource itself is passed, since
							// GetActualResources selects ACTUAL_RESOURCE/RESOURCE beneath it.
							strException = this.GetActualResources(node_Nav, PerformerCount, ActStartDate, ActEndDate, out str_ActualResources);
							if (strException == null)
							{
								xn_ActualResourceElement = xdoc_TaskInformation.CreateElement("ACTUAL_RESOURCE");
								xn_ActualResourceElement.SetAttribute("TYPE", "RELATION");
								xn_ActualResourceElement.InnerXml = str_ActualResources;
								xn_Performer.AppendChild(xn_ActualResourceElement);
							}
						}

						// Each processed resource is removed from the input so the
						// ACTIVITY_RESOURCE clean-up below only finds what is left over. DeleteSelf
						// leaves the iterator unusable, so the selection is run again and returns
						// the resources not yet processed.
						node_Nav.DeleteSelf();
						iterator_Res = InputXMLRootNode.Select("ACTIVITY_RESOURCE/RESOURCE");
					}
				}
			}
			// This saga tasks part of xml doc , is deleted when the activity is told to start ,
			// Because these are saga tasks , which will be loaded according to business operation rules
			// Interim Fix
			if (InputXMLRootNode != null)
			{
				xn_ActualResource = InputXMLRootNode.SelectSingleNode("ACTIVITY_RESOURCE");
				// Whether or not relation children remain, the whole ACTIVITY_RESOURCE element is
				// removed from the input once processing is done, so the caller's activity node no
				// longer carries it.
				if (xn_ActualResource != null)
				{
					AdditionalFacetsProcess = xn_ActualResource.Select(@"child::node()[@TYPE='RELATION']");
					if (AdditionalFacetsProcess.Count > 0)
					{
						while (AdditionalFacetsProcess.MoveNext())
						{
							_currentNav = AdditionalFacetsProcess.Current;
							xn_Relation = xdoc_TaskInformation.CreateElement(_currentNav.Name);
							xa_Relation = xdoc_TaskInformation.CreateAttribute("TYPE");
							xa_Relation.InnerText = "RELATION";
							xn_Relation.Attributes.Append(xa_Relation);
							if (_currentNav.GetAttribute("ParentID", _currentNav.NamespaceURI) != null)
							{
								xa_ParentID = xdoc_TaskInformation.CreateAttribute("ParentID");
								xa_ParentID.InnerText = _currentNav.GetAttribute("ParentID", _currentNav.NamespaceURI);
								xn_Relation.Attributes.Append(xa_ParentID);
							}
							xn_Relation.InnerXml = _currentNav.InnerXml;
						}
						xn_ActualResource.DeleteSelf();
					}
					else
					{
						xn_ActualResource.DeleteSelf();
					}
				}
			}


			// InnerXml gives the RESOURCE elements side by side without the Root wrapper.
			xn_Copy = xdoc_TaskInformation.SelectSingleNode("Root");
			TaskInformation = xn_Copy.InnerXml;
			return strException;
		}

		/// <summary>
		/// This function builds the actual resources of the Task.
		/// </summary>
		/// <param name="InputPerformerNode">The performer node holding the actual resources.</param>
		/// <param name="PerformerCount">The number of resources required.</param>
		/// <param name="StartDate">The planned start.</param>
		/// <param name="EndDate">The planned end.</param>
		/// <param name="ActualResourceXML">The actual resources.</param>
		private string GetActualResources(XPathNavigator InputPerformerNode,
			int PerformerCount,
			DateTime StartDate,
			DateTime EndDate, out string ActualResourceXML)
		{
			// Builds the RESOURCE list for one performer's ACTUAL_RESOURCE by string
			// concatenation, giving each entry the activity's planned dates. It fails when there
			// are more entries than PerformerCount allows.
			XPathNavigator tempNavact_res = null;
			string strException = null;
			XPathNavigator tempNav_act = null;
			XPathNodeIterator res_iterator = null;
			DateTime _DateTime;
			StringBuilder actres_string = null;
			actres_string = new StringBuilder();
			res_iterator = InputPerformerNode.Select(@"ACTUAL_RESOURCE/RESOURCE");

			// At or under the limit passes. With a count of 2, three entries fail, while zero
			// entries with a count of 0 pass and give an empty string.
			if (res_iterator.Count <= PerformerCount)
			{
				while (res_iterator.MoveNext())
				{
					tempNav_act = res_iterator.Current;
					actres_string.Append(@"<RESOURCE>");
					tempNavact_res = tempNav_act.SelectSingleNode("RESOURCEID");
					if (tempNavact_res != null)
					{
						actres_string.Append(@"<RESOURCEID>" + SecurityElement.Escape(tempNavact_res.Value) + "</RESOURCEID>");
						tempNavact_res = null;
					}
					tempNavact_res = tempNav_act.SelectSingleNode("RESOURCETYPE");
					if (tempNavact_res != null)
					{
						// RESOURCETYPE goes through
						// ALSpecialCharHandling.TrimAndReplaceSpecialChars instead of
						// SecurityElement.Escape, which is used for the other copied values.
						actres_string.Append(@"<RESOURCETYPE>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(tempNavact_res.Value) + "</RESOURCETYPE>");
						tempNavact_res = null;
					}
					// Planned From
					_DateTime = StartDate;
					// The stored dates of the actual resource are not read; every entry gets
					// StartDate and EndDate, as unpadded numbers.
					actres_string.Append(
						@"<PLANNEDFROM>
                                                <DAY>" + _DateTime.Day.ToString() +
							@"</DAY>
                                                <MONTH>" + _DateTime.Month.ToString() +
							@"</MONTH>
                                                <YEAR>" + _DateTime.Year.ToString() +
							@"</YEAR>
                                                <HOUR>" + _DateTime.Hour.ToString() +
							@"</HOUR>
                                                <MINUTE>" + _DateTime.Minute.ToString() +
							@"</MINUTE>
                                                <SECOND>" + _DateTime.Second.ToString() +
							@"</SECOND>
                                            </PLANNEDFROM>"
						);
					// Planned To
					_DateTime = EndDate;
					actres_string.Append(
						@"<PLANNEDTO>
                                                <DAY>" + _DateTime.Day.ToString() +
							@"</DAY>
                                                <MONTH>" + _DateTime.Month.ToString() +
							@"</MONTH>
                                                <YEAR>" + _DateTime.Year.ToString() +
							@"</YEAR>
                                                <HOUR>" + _DateTime.Hour.ToString() +
							@"</HOUR>
                                                <MINUTE>" + _DateTime.Minute.ToString() +
							@"</MINUTE>
                                                <SECOND>" + _DateTime.Second.ToString() +
							@"</SECOND>
                                            </PLANNEDTO>"
						);
					//Settin the PlannedEffort
					tempNavact_res = tempNav_act.SelectSingleNode("EFFORT");
					if (tempNavact_res != null)
					{
						actres_string.Append(@"<EFFORT>" + SecurityElement.Escape(tempNavact_res.Value) + "</EFFORT>");
						tempNavact_res = null;
					}
					tempNavact_res = tempNav_act.SelectSingleNode("EFFORTUNITS");
					if (tempNavact_res != null)
					{
						actres_string.Append(@"<EFFORTUNITS>" + SecurityElement.Escape(tempNavact_res.Value) + "</EFFORTUNITS>");
						tempNavact_res = null;
					}

					tempNavact_res = tempNav_act.SelectSingleNode("COST");
					// COST is written only when it has children, and then both CURRENCY and AMOUNT
					// must exist, because their Value is read directly.
					if (tempNavact_res != null && tempNavact_res.HasChildren)
					{
						actres_string.Append(
							@"<COST>
                                                    <CURRENCY>" + SecurityElement.Escape(tempNavact_res.SelectSingleNode("CURRENCY").Value) +
								@"</CURRENCY>
                                                    <AMOUNT>" + SecurityElement.Escape(tempNavact_res.SelectSingleNode("AMOUNT").Value) +
								@"</AMOUNT>
                                                </COST>"
							);
						tempNavact_res = null;
					}
					//Settin the UserAssigned
					tempNavact_res = tempNav_act.SelectSingleNode("USERASSIGNED");
					if (tempNavact_res != null)
					{
						actres_string.Append(@"<USERASSIGNED>" + SecurityElement.Escape(tempNavact_res.Value) + "</USERASSIGNED>");
						tempNavact_res = null;
					}
					else
					{
						// Here a missing USERASSIGNED defaults to True, the opposite of the False
						// default used in GetPerformerInformation.
						actres_string.Append(@"<USERASSIGNED>True</USERASSIGNED>");
					}

					tempNavact_res = tempNav_act.SelectSingleNode("RESOURCECOUNT");
					if (tempNavact_res != null)
					{
						actres_string.Append(@"<RESOURCECOUNT>" + SecurityElement.Escape(tempNavact_res.Value) + "</RESOURCECOUNT>");
						tempNavact_res = null;
					}

					tempNavact_res = tempNav_act.SelectSingleNode("NOTES");
					if (tempNavact_res != null)
					{
						actres_string.Append(@"<NOTES>" + SecurityElement.Escape(tempNavact_res.Value) + "</NOTES>");
						tempNavact_res = null;
					}

					tempNavact_res = tempNav_act.SelectSingleNode("RESOURCE_USER");
					if (tempNavact_res != null)
					{
						// Value is the concatenated text of the whole RESOURCE_USER element, so
						// any child structure is flattened into one escaped text.
						actres_string.Append(@"<RESOURCE_USER TYPE='RELATION'>" + SecurityElement.Escape(tempNavact_res.Value) + "</RESOURCE_USER>");
						tempNavact_res = null;
					}

					actres_string.Append(@"</RESOURCE>");
				}
			}
			else
			{
				// On failure the output is null and nothing built so far is returned.
				strException = "Actual resources are more than required.";
				ActualResourceXML = null;
				return strException;
			}

			ActualResourceXML = actres_string.ToString();
			return strException;
		}
		#endregion

		#region " Sub Flow "
		/// <summary>
		/// Produces the WORKFLOWPROCESS description used to start a sub-flow, with the package and
		/// process reference IDs taken from the activity definition. The returned string is always
		/// null, because nothing here assigns an error.
		/// </summary>
		private string GetSubFlowInformation(XPathNavigator ActivityDefNode,
			XPathNavigator InputXMLRootNode, string ActStartDate, out string SubFlowPackageDefID,
			out string SubFlowProcessDefID, out string SubFlowProcess)
		{
			string strSubFlowPackageReferenceID = null;
			string strSubFlowProcessReferenceID = null;
			string strProcessName = null;

			XPathNavigator navSubFlowInfo;

			string strException = null;
			string strTempSubFlow = null;

			XmlDocument xdoc_subFlowInformation = null;
			XmlNode xn_RootElemet;
			XmlNode xn_Sub;
			XmlNode xn_ProcessName;
			XmlAttribute xa_PDefID;

			xdoc_subFlowInformation = new XmlDocument();

			// Each reference ID stays null when its element is missing from the definition, and
			// that null is passed straight to the out parameters.
			navSubFlowInfo = ActivityDefNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PACKAGEREFID");

			if (navSubFlowInfo != null)
			{
				strSubFlowPackageReferenceID = navSubFlowInfo.Value;
			}

			navSubFlowInfo = ActivityDefNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/PROCESSREFID");

			if (navSubFlowInfo != null)
			{
				strSubFlowProcessReferenceID = navSubFlowInfo.Value;
			}

			navSubFlowInfo = ActivityDefNode.SelectSingleNode("ACTIVITYNAME");

			if (navSubFlowInfo != null)
			{
				strProcessName = navSubFlowInfo.Value;
				navSubFlowInfo = null;
			}

			// A SUBFLOWACTIVITY node in the input is taken over as the base. Otherwise a fresh
			// element is built whose ProcessDefinitionID is the PROCESSREFID.
			if (InputXMLRootNode != null)
			{
				navSubFlowInfo = InputXMLRootNode.SelectSingleNode("SUBFLOWACTIVITY");
				if (navSubFlowInfo != null)
				{
					// The inner markup is read before DeleteSelf, since the node is removed from
					// the caller's document right after.
					strTempSubFlow = navSubFlowInfo.InnerXml;
					navSubFlowInfo.DeleteSelf();

					// The inner markup must be a single WORKFLOWPROCESS root element. LoadXml
					// throws XmlException for anything else, and the STARTDATE lookup reads the
					// selected root directly.
					xdoc_subFlowInformation.LoadXml(strTempSubFlow);

					xn_RootElemet = xdoc_subFlowInformation.SelectSingleNode("WORKFLOWPROCESS");
					xn_Sub = xn_RootElemet.SelectSingleNode("STARTDATE");
					if (xn_Sub != null)
					{
						// ActStartDate is set as InnerXml, so it is parsed as markup and may carry
						// child elements; an existing STARTDATE is overwritten.
						xn_Sub.InnerXml = ActStartDate;

					}
					else
					{
						xn_Sub = xn_RootElemet.AppendChild(xdoc_subFlowInformation.CreateElement("STARTDATE"));
						xn_Sub.InnerXml = ActStartDate;
					}
				}
				else
				{
					// In both fresh-build branches the only content is STARTDATE; the loaded
					// branch keeps its own ProcessDefinitionID instead.
					xn_RootElemet = xdoc_subFlowInformation.CreateElement("WORKFLOWPROCESS");
					xa_PDefID = xdoc_subFlowInformation.CreateAttribute("ProcessDefinitionID");
					xa_PDefID.InnerText = strSubFlowProcessReferenceID;
					xn_RootElemet.Attributes.Append(xa_PDefID);
					xdoc_subFlowInformation.AppendChild(xn_RootElemet);
					xn_Sub = xn_RootElemet.AppendChild(xdoc_subFlowInformation.CreateElement("STARTDATE"));
					xn_Sub.InnerXml = ActStartDate;
				}
			}
			else
			{
				xn_RootElemet = xdoc_subFlowInformation.CreateElement("WORKFLOWPROCESS");
				xa_PDefID = xdoc_subFlowInformation.CreateAttribute("ProcessDefinitionID");
				xa_PDefID.InnerText = strSubFlowProcessReferenceID;
				xn_RootElemet.Attributes.Append(xa_PDefID);
				xdoc_subFlowInformation.AppendChild(xn_RootElemet);
				xn_Sub = xn_RootElemet.AppendChild(xdoc_subFlowInformation.CreateElement("STARTDATE"));
				xn_Sub.InnerXml = ActStartDate;
			}
			// Selecting again gives the root for all three branches, and PROCESSNAME from
			// ACTIVITYNAME is added only when the base does not already have one.
			xn_RootElemet = xdoc_subFlowInformation.SelectSingleNode("WORKFLOWPROCESS");
			xn_ProcessName = xn_RootElemet.SelectSingleNode("PROCESSNAME");
			if (xn_ProcessName == null)
			{
				xn_ProcessName = xdoc_subFlowInformation.CreateElement("PROCESSNAME");
				xn_ProcessName.InnerText = strProcessName;
				xn_RootElemet.AppendChild(xn_ProcessName);
			}
			SubFlowPackageDefID = strSubFlowPackageReferenceID;
			SubFlowProcessDefID = strSubFlowProcessReferenceID;
			// OuterXml serializes the whole document, so SubFlowProcess is the WORKFLOWPROCESS
			// element itself.
			SubFlowProcess = xdoc_subFlowInformation.OuterXml;
			return strException;
		}
		#endregion
	}
}
