/*
 * Prepares resource XML for an activity, seeds the timeline calculation for automatic activities,
 * decides whether a next activity may start, and queries workflow processes through search XML.
 * CopyActualResource merges an actual resource with the view data of an input activity and
 * rebuilds it as a RESOURCE element followed by relation wrappers.
 * CalculateTimeLineForAutomaticActivity calls GetParentProcessDetails, which sends the request
 * built by GetSearchXMLForParentProcess, to find a parent subflow activity before handing its seed
 * list to CalculateTimeLine_Ex. AddMessageToProcessQ, CheckSolutionSpecificConditions and
 * IsSubflowMediaProcess handle status messages and media checks. Where a string status is checked
 * here, null or empty means success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Resources;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Other Functions

        /// <summary>
        /// Builds str_ResXML as a RESOURCE element: plain properties first, then one wrapper
        /// element per child of each leaf relation. The return value is null on success. When a
        /// leaf relation lacks its PrimaryKey or Operation attribute, it is a serialized ALError
        /// and str_ResXML stays null. Relation children are read from Actual_ResourceNode itself.
        /// In the non-association case, their primary key and FILESYSTEM elements are therefore
        /// removed from the caller's node, not from a copy.
        /// </summary>
        private string CopyActualResource(XmlNode Actual_ResourceNode, XmlNode Input_ActivityNode, XmlNode Root_AssociationXML, out string str_ResXML)
        {
            XmlDocument Actual_ResourceDoc = null;
            string loc_xPath = null;
            string str_PrimaryKeyName = null;
            string str_Operation = null;
            bool b_ActiveTransition = false;
            XmlNode act_Root = null;
            XmlNode act_P_Root = null;
            XmlNode act_C_Root = null;
            XmlNode act_T_Root = null;
            XmlNodeList lst_ResPropertyNodes = null;
            XmlNodeList xmlNodeList = null;
            XmlNode xmlNode = null;
            XmlNodeList lst_NestedChildren = null;
            XmlNodeList lst_ChildNodes = null;
            StringBuilder strXPath = null;
            ALError loc_status = null;
            XmlNode tempNode = null;
            StringBuilder sb_UpdatedXML = null;
            string str_ErrStatus = null;

            // This is the working copy: property edits and removals on act_Root touch only this
            // document, not Actual_ResourceNode.
            Actual_ResourceDoc = new XmlDocument();
            sb_UpdatedXML = new StringBuilder(100);
            strXPath = new StringBuilder(10);
            str_ResXML = null;

            // LoadXml throws unless the inner XML has a single root element; act_Root is that
            // element.
            Actual_ResourceDoc.LoadXml(Actual_ResourceNode.InnerXml);
            act_Root = Actual_ResourceDoc.DocumentElement;

            // Activity which is fetching the CompleteEntity
            if (Input_ActivityNode != null)
            {
                // act_C_Root is the resource carried by the input activity. Finding it switches on
                // b_ActiveTransition, which makes both the property copy and the relation copy
                // below take values from it.
                act_C_Root = Input_ActivityNode.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE");
                if (act_C_Root != null)
                {
                    b_ActiveTransition = true;
                }
            }

            loc_xPath = null;
            // Relations in Root_AssociationXML are marked with @Type, capital T only, on the
            // direct children of ACTUAL_RESOURCE.
            loc_xPath = "PROCESS_ACTIVITY/ACTIVITY_RESOURCE/ACTUAL_RESOURCE/child::node()[(@Type='RELATION')]";
            xmlNodeList = Root_AssociationXML.SelectNodes(loc_xPath);

            if (xmlNodeList.Count > 0)
            {
                foreach (XmlNode childNode in xmlNodeList)
                {
                    // Each relation, matched by its upper-cased name, is taken out of the copy, so
                    // only plain properties remain when act_Root.InnerXml is appended later. Only
                    // the first matching element per relation is removed. Relations are rebuilt
                    // separately from the original node.
                    xmlNode = act_Root.SelectSingleNode(childNode.Name.ToUpper());
                    if (xmlNode != null)
                    {
                        act_Root.RemoveChild(xmlNode);
                    }
                }
            }

            // Without an input resource, the actual resource's own property values are kept
            // unchanged.
            if (b_ActiveTransition)
            {
                // The path here reads ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE, where
                // act_C_Root was found. The input activity marks its relations with @TYPE.
                loc_xPath = "ACTIVITY_RESOURCE/RESOURCE/ACTUAL_RESOURCE/RESOURCE/child::node()[not(@TYPE='RELATION')]";
                lst_ResPropertyNodes = Input_ActivityNode.SelectNodes(loc_xPath);
                if (lst_ResPropertyNodes.Count > 0)
                {
                    foreach (XmlNode resPropertyNode in lst_ResPropertyNodes)
                    {
                        // RESOURCEID and FILESYSTEM are never copied from the view; both are
                        // stripped from the output right after this loop.
                        if ((resPropertyNode.Name.ToUpper() != "RESOURCEID") && (resPropertyNode.Name.ToUpper() != "FILESYSTEM"))
                        {
                            // strXPath is cleared before each use because the same builder is
                            // shared by every lookup in this method.
                            strXPath.Remove(0, strXPath.Length);
                            strXPath.AppendFormat("{0}", resPropertyNode.Name.ToUpper());
                            tempNode = act_Root.SelectSingleNode(strXPath.ToString());
                            // A property name that the actual resource lacks is skipped.
                            if (tempNode == null)
                                continue;
                            // An element holding text has a text child node, so it takes the
                            // InnerXml branch; only an empty source element reaches InnerText,
                            // which clears the target. Example: <NAME>Acme</NAME> sets the
                            // target's content to Acme, while <NAME/> empties it.
                            if (resPropertyNode.HasChildNodes)
                            {
                                tempNode.InnerXml = resPropertyNode.InnerXml;
                            }
                            else
                            {
                                tempNode.InnerText = resPropertyNode.InnerText;
                            }
                        }
                    }
                }
            }

            // Removing RESOURCEID and FILESYSTEM after the merge keeps them out of the emitted
            // RESOURCE whether or not the view supplied them.
            xmlNode = act_Root.SelectSingleNode("RESOURCEID");
            if (xmlNode != null)
            {
                act_Root.RemoveChild(xmlNode);
            }
            xmlNode = act_Root.SelectSingleNode("FILESYSTEM");
            if (xmlNode != null)
            {
                act_Root.RemoveChild(xmlNode);
            }
            // The output opens with the remaining plain properties; relation wrappers follow them,
            // and the element is closed at the end.
            sb_UpdatedXML.Append("<RESOURCE>");
            sb_UpdatedXML.Append(act_Root.InnerXml);

            loc_xPath = null;
            // This xpath will be get the parent causal relationship
            loc_xPath = "PROCESS_ACTIVITY/ACTIVITY_RESOURCE/ACTUAL_RESOURCE/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";
            xmlNodeList = Root_AssociationXML.SelectNodes(loc_xPath);
            if (xmlNodeList.Count > 0)
            {
                foreach (XmlNode parentNode in xmlNodeList)
                {
                    // Both attributes are required for every leaf relation. The first missing one
                    // aborts the whole build and returns the error, even after earlier relations
                    // were already appended.
                    if (((XmlElement)parentNode).HasAttribute("PrimaryKey"))
                    {
                        str_PrimaryKeyName = ((XmlElement)parentNode).GetAttribute("PrimaryKey");
                    }
                    else
                    {
                        loc_status = new ALError(ErrorCodes.AttributeNotFound, "Primary key not found.", ErrorObjectType.Entity, "Entity", ErrorType.None, null, Actual_ResourceNode.OuterXml);
                        str_ErrStatus = loc_status.Serialize();
                        return str_ErrStatus;
                    }
                    if (((XmlElement)parentNode).HasAttribute("Operation"))
                    {
                        str_Operation = ((XmlElement)parentNode).GetAttribute("Operation");
                    }
                    else
                    {
                        loc_status = new ALError(ErrorCodes.AttributeNotFound, "Operation not found for the current relationship.", ErrorObjectType.Entity, "Entity", ErrorType.None, null, Actual_ResourceNode.OuterXml);
                        str_ErrStatus = loc_status.Serialize();
                        return str_ErrStatus;
                    }

                    loc_xPath = null;
                    strXPath.Remove(0, strXPath.Length);
                    // The relation is looked up under the RESOURCE child of the original
                    // Actual_ResourceNode, because the copy no longer holds it. A relation absent
                    // there contributes nothing to the output.
                    strXPath.AppendFormat("RESOURCE/{0}", parentNode.Name.ToUpper());
                    // Ex. "RESOURCE/ACTUAL_SUPPLIER"
                    loc_xPath = strXPath.ToString();
                    act_P_Root = Actual_ResourceNode.SelectSingleNode(loc_xPath);
                    if (act_P_Root != null)
                    {
                        // Each child node of the relation element gets its own wrapper, so two
                        // records under ACTUAL_SUPPLIER produce two separate ACTUAL_SUPPLIER
                        // elements. An empty relation writes no wrapper at all.
                        lst_NestedChildren = act_P_Root.ChildNodes;
                        if (lst_NestedChildren.Count > 0)
                        {
                            foreach (XmlNode childNode in lst_NestedChildren)
                            {
                                // The operation is compared case-insensitively. Any value other
                                // than ASSOCIATION writes the full child record; ASSOCIATION
                                // writes only its primary key value.
                                if (str_Operation.ToUpper() != "ASSOCIATION")
                                {
                                    if (b_ActiveTransition) // update the elements with new the view data
                                    {
                                        // loc_xPath holds the relation path; the inner loop below
                                        // overwrites strXPath, so the path is kept separately.
                                        act_T_Root = act_C_Root.SelectSingleNode(loc_xPath);
                                        if (act_T_Root != null)
                                        {
                                            // Only the first child of the matching relation in the
                                            // view is read, and its values are written into every
                                            // child of the original relation. The primary key and
                                            // FILESYSTEM are skipped, so a record keeps its own
                                            // key, and names missing in the record are ignored.
                                            lst_ChildNodes = act_T_Root.FirstChild.ChildNodes;
                                            foreach (XmlNode childNode1 in lst_ChildNodes)
                                            {
                                                if ((childNode1.Name.ToUpper() != str_PrimaryKeyName.ToUpper()) && (childNode1.Name.ToUpper() != "FILESYSTEM"))
                                                {
                                                    strXPath.Remove(0, strXPath.Length);
                                                    strXPath.AppendFormat("{0}", childNode1.Name.ToUpper());
                                                    tempNode = childNode.SelectSingleNode(strXPath.ToString());
                                                    if (tempNode == null)
                                                        continue;
                                                    if (childNode1.HasChildNodes)
                                                    {
                                                        tempNode.InnerXml = childNode1.InnerXml;
                                                    }
                                                    else
                                                    {
                                                        tempNode.InnerText = childNode1.InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Removing the key and FILESYSTEM here changes childNode
                                    // inside the caller's Actual_ResourceNode. The OuterXml
                                    // written below then carries the record without them.
                                    xmlNode = childNode.SelectSingleNode(str_PrimaryKeyName);
                                    if (xmlNode != null)
                                    {
                                        childNode.RemoveChild(xmlNode);
                                    }

                                    xmlNode = childNode.SelectSingleNode("FILESYSTEM");
                                    if (xmlNode != null)
                                    {
                                        childNode.RemoveChild(xmlNode);
                                    }

                                    // Example: an Update relation ACTUAL_SUPPLIER holding
                                    // <SUPPLIER> gives <ACTUAL_SUPPLIER
                                    // TYPE='RELATION'><SUPPLIER>...</SUPPLIER></ACTUAL_SUPPLIER>.
                                    // The output marks relations with an upper-case TYPE
                                    // attribute.
                                    sb_UpdatedXML.AppendFormat("<{0} TYPE='RELATION'>", act_P_Root.Name.ToUpper());
                                    sb_UpdatedXML.Append(childNode.OuterXml);
                                }
                                else
                                {
                                    //<Actual_Supplier_Reference TYPE="RELATION">
                                    sb_UpdatedXML.AppendFormat("<{0} TYPE='RELATION'>", act_P_Root.Name.ToUpper());
                                    // Example: with key element SUPPLIERID holding 42, this writes
                                    // <ACTUAL_SUPPLIER TYPE='RELATION'>42</ACTUAL_SUPPLIER>. The
                                    // key element has to be present in each child record.
                                    sb_UpdatedXML.Append(childNode.SelectSingleNode(str_PrimaryKeyName).InnerText);
                                }
                                // The closing tag is shared by both branches, so every opened
                                // wrapper is closed once per child.
                                sb_UpdatedXML.AppendFormat("</{0}>", act_P_Root.Name.ToUpper());
                            }
                        }
                    }
                }
            }
            sb_UpdatedXML.Append("</RESOURCE>");
            str_ResXML = sb_UpdatedXML.ToString();
            // Reaching this point means no attribute error occurred, so the status is still null
            // and the finished XML is in str_ResXML.
            return str_ErrStatus;
        }
        

        /// <summary>
        /// Builds a seed list of ActivityInfo entries and has CalculateTimeLine_Ex compute the
        /// timeline from it. The list holds the current activity, preceded by its parent subflow
        /// activity when there is one. Only the status string is returned; the calculated XML,
        /// process duration and end time from that call are not passed back. An empty ActivityID
        /// returns null without doing any work.
        /// </summary>
        private string CalculateTimeLineForAutomaticActivity(string ActivityID, string str_CurrentStatus, XPathNavigator ProcessNav)
        {
            List<ActivityInfo> ActivityXMLList = null;
            ActivityInfo activityInfo = null;
            string str_ErrStatus = null;
            string str_BeginDate = null;
            string str_EndDate = null;
            string str_CalculatedTimeLineXML = null;
            DateTime EndTime;
            string str_WoringProcessID = null;
            string str_ParentActivityID = null;
            string str_ParentActivityProcessID = null;
            string str_ProcessDuration = null;
            bool b_ProvidedStartDate = false;

            // DateTime(1, 1, 1) equals DateTime.MinValue and is passed as the initial end time.
            // The timeline call also writes its result back into EndTime.
            EndTime = new DateTime(1, 1, 1);
            ActivityXMLList = new List<ActivityInfo>();

            XPathNavigator TransitionNav = ProcessNav.SelectSingleNode("PROCESS_TRANSITION");

            if (!string.IsNullOrEmpty(ActivityID))
            {
                // If this process runs as a subflow, the timeline is computed on the parent's
                // process and the parent activity goes first in the list. Otherwise the current
                // process ID is used. The status of this call is later replaced by the timeline
                // call's status.
                str_ErrStatus = GetParentProcessDetails(ProcessNav, out str_ParentActivityID, out str_ParentActivityProcessID);
                if (!string.IsNullOrEmpty(str_ParentActivityID) && !string.IsNullOrEmpty(str_ParentActivityProcessID))
                {
                    str_WoringProcessID = str_ParentActivityProcessID;
                    // b_ProvidedStartDate only records that a parent was found. From here on, the
                    // current activity is always seeded second, with today's date.
                    b_ProvidedStartDate = true;
                    activityInfo = new ActivityInfo(str_ParentActivityID, "1");
                    ActivityXMLList.Add(activityInfo);
                }
                else
                {
                    str_WoringProcessID = ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                }

                // Without a parent, today's date is attached only when the status is set and is
                // not COMPLETED, CANCELLED or ACTIVE. Example: no parent with status PENDING gives
                // (ActivityID, "1", today), while status ACTIVE gives (ActivityID, "1") with no
                // date. With a parent, both give (ActivityID, "2", today).
                if (!string.IsNullOrEmpty(str_CurrentStatus) && ((str_CurrentStatus.ToUpper() != "COMPLETED") && (str_CurrentStatus.ToUpper() != "CANCELLED") && (str_CurrentStatus.ToUpper() != "ACTIVE")))
                {
                    if (b_ProvidedStartDate)
                    {
                        activityInfo = new ActivityInfo(ActivityID, "2", DateTime.Today);
                        ActivityXMLList.Add(activityInfo);
                    }
                    else
                    {
                        activityInfo = new ActivityInfo(ActivityID, "1", DateTime.Today);
                        ActivityXMLList.Add(activityInfo);
                    }
                }
                else
                {
                    if (!b_ProvidedStartDate)
                    {
                        activityInfo = new ActivityInfo(ActivityID, "1");
                        ActivityXMLList.Add(activityInfo);
                    }
                    else
                    {
                        activityInfo = new ActivityInfo(ActivityID, "2", DateTime.Today);
                        ActivityXMLList.Add(activityInfo);
                    } 
                }

                // Call recursive function to calcualte the startend date of all the remaining activities
                str_ErrStatus = CalculateTimeLine_Ex(str_WoringProcessID, EndTime, ActivityXMLList, true, null, out str_CalculatedTimeLineXML, out str_ProcessDuration, out EndTime);
            }
            return str_ErrStatus;
        }

            
        /// <summary>
        /// This function gets the parent subflow activity of the current process and the process holding it
        /// </summary>
        /// <param name="ProcessNav">Navigator on the current process</param>
        /// <param name="str_ParentActivityID">Parent ActivityID</param>
        /// <param name="str_ParentActivityProcessID">Process ID of the parent activity</param>
        /// <returns></returns> 
        private string GetParentProcessDetails(XPathNavigator ProcessNav, out string str_ParentActivityID, out string str_ParentActivityProcessID)
        {
            string str_ErrStatus = null;
            string str_ProcessID = null;
            string str_SearchXML = null;
            string str_ProcessXML = null;
            XPathDocument ParentProcessDoc = null;
            XPathNavigator xpNav_WorkflowProcessCollectionNav = null;
            XPathNavigator ActivityNav = null;
            XPathNavigator ParentActivityProcessNav = null;
            Framework.OMInterface objInterface = null;
            str_ParentActivityID = null;
            str_ParentActivityProcessID = null;

            // The interface is created with the current user, language and tenant, so the search
            // runs in that context.
            objInterface = new Framework.OMInterface(UserID, CurrentLanguage,TenantName);
            
            // The process has to carry a WORKFLOWPROCESSID element; its value becomes the filter
            // of the search request.
            str_ProcessID = ProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
            str_SearchXML = GetSearchXMLForParentProcess(str_ProcessID);
            str_ErrStatus = objInterface.GetHierarchialData(str_SearchXML, ref str_ProcessXML);

            // A non-empty status means the search failed. It is returned unchanged, and both out
            // values stay null.
            if (string.IsNullOrEmpty(str_ErrStatus))
            {
                if (!string.IsNullOrEmpty(str_ProcessXML))
                {
                    ParentProcessDoc = new XPathDocument(new StringReader(str_ProcessXML));
                    xpNav_WorkflowProcessCollectionNav = ParentProcessDoc.CreateNavigator();
                    // The path mirrors the relationships in the search XML: the process, its
                    // SUBFLOWACTIVITY relation, and that activity's PROCESS_ACTIVITY process. Only
                    // the first matching activity is used, and a process with no such activity
                    // leaves both out values null.
                    ActivityNav = xpNav_WorkflowProcessCollectionNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS/SUBFLOWACTIVITY/ACTIVITY");
                    if (ActivityNav != null)
                    {
                        str_ParentActivityID = ActivityNav.SelectSingleNode("ACTIVITYID").Value;
                        ParentActivityProcessNav = ActivityNav.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS");
                        if (ParentActivityProcessNav != null)
                        {
                            // If the parent activity has no owning process in the result,
                            // str_ParentActivityID is set while str_ParentActivityProcessID stays
                            // null. The caller then treats the process as having no parent.
                            str_ParentActivityProcessID = ParentActivityProcessNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        }
                    }
                }
            }
            return str_ErrStatus;
        }

        /// <summary>
        /// Returns a SEARCH request for the WORKFLOWPROCESS whose WORKFLOWPROCESSID equals
        /// str_ProcessID, using a case-insensitive filter. It selects ACTIVITYID through the
        /// SUBFLOWACTIVITY relationship and the owning process ID through PROCESS_ACTIVITY. These
        /// relationship names must match the path that GetParentProcessDetails reads from the
        /// result.
        /// </summary>
        private string GetSearchXMLForParentProcess(string str_ProcessID)
        {
            StringBuilder strSearchXML = null;
            strSearchXML = new StringBuilder(250);
            // Authorization is turned off in the request and all facets are not searched. The
            // process ID is concatenated directly into EXPRESSIONVALUE.
            strSearchXML.Append(@"<SEARCH>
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
	                                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
	                                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                            </EXPRESSION>				                                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                                <FILTERLIST>
		                                            <FILTER>
			                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>" + str_ProcessID +
			                                            "</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE>" +
			                                            @"
			                                            <FILTERID>1</FILTERID>
		                                            </FILTER>
	                                            </FILTERLIST>
                                            </TARGETENTITY>
                                        </SEARCH>");
            return strSearchXML.ToString();
        }

        /// <summary>
        /// Sends a StatusModified request for one instance to the media processor through
        /// MediaRequestRouter, tagged PROCESSMANAGER. The payload is a run of sibling elements with
        /// no enclosing root, in a fixed order: instance, type, old and new status, solution, the
        /// three definition IDs and the method name. The router's status string is returned
        /// unchanged.
        /// </summary>
        private string AddMessageToProcessQ(string str_InstanceID, string str_InstanceType, string str_PrevStatus, string str_NewStatus, string str_PackageDefID, string str_ProcessDefID, string str_ActivityDefID, string str_SolutionName)
        {
            MediaRequestRouter objRouter = null;
            StringBuilder strXMLInput = null;
            string str_ErrStatus = null;
            ulong UIQueueUniqueID = 0;

            strXMLInput = new StringBuilder(100);
            strXMLInput.AppendFormat("<INSTANCEID>" + str_InstanceID + "</INSTANCEID>" +
                                    "<INSTANCETYPE>" + str_InstanceType + "</INSTANCETYPE>" +
                                    "<PREVSTATUS>" + str_PrevStatus + "</PREVSTATUS>" +
                                    "<NEWSTATUS>" + str_NewStatus + "</NEWSTATUS>" +
                                    "<SOLUTIONNAME>" + str_SolutionName + "</SOLUTIONNAME>" +
                                    "<PACKAGEDEFINITIONID>" + str_PackageDefID + "</PACKAGEDEFINITIONID>" +
                                    "<PROCESSDEFINITIONID>" + str_ProcessDefID + "</PROCESSDEFINITIONID>" +
                                    "<ACTIVITYDEFINITIONID>" + str_ActivityDefID + "</ACTIVITYDEFINITIONID>" +
                                    "<METHODNAME>StatusModified</METHODNAME>");

            // The router is created with the tenant, user, session and language of this manager,
            // and its requests are tagged PROCESSMANAGER.
            objRouter = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage, "PROCESSMANAGER");
            // UniqueID.Read fills UIQueueUniqueID through its ref parameter. Its decimal text
            // becomes the request identifier passed to the router.
            UniqueID.Read(ref UIQueueUniqueID);
            str_ErrStatus = objRouter.SendRequestToMediaProcessor(strXMLInput.ToString(), "PROCESSMANAGER", UIQueueUniqueID.ToString(), "");
            return str_ErrStatus;
        }

        /// <summary>
        /// Returns false in only one case: the target activity starts a subflow process, the
        /// transition leaves the start activity, the target's start mode is AUTOMATIC, and its
        /// start date is neither today nor yesterday. Every other combination returns true,
        /// including a missing start mode or start date.
        /// </summary>
        private bool CheckForActivityStartConditions(XPathNavigator Root_InputProcessDoc, string NextActivityID)
        {
            string activityStartMode = null;
            bool b_ActivityStart = true;
            bool b_IsSubFlowProcess = false;
            bool b_IsStartActivity = false;
            XPathNavigator tempNav = null;
            XPathNavigator xpNav_ToActivity = null;
            XPathNavigator xpNav_Transition = null;
            XPathNavigator xpNav_ActivityStart = null;
            // Today is the default start date, so an activity without a given date never falls
            // into the blocking case.
            DateTime dt_StartDate = System.DateTime.Today;

            // NextActivityID goes into the XPath without quotes, so text() is compared as a
            // number. A transition into NextActivityID has to exist, because the next line reads
            // from it.
            xpNav_Transition = Root_InputProcessDoc.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID/text() = " + NextActivityID + "]");
            tempNav = xpNav_Transition.SelectSingleNode("FROMACTIVITY/ACTIVITY/STARTACTIVITY");
            if (tempNav != null)
            {
                // The comparison is case-insensitive: TRUE, true and True all mark the source as
                // the start activity.
                if (tempNav.Value.ToUpper().Equals("TRUE"))
                {
                    b_IsStartActivity = true;
                }
            }
            xpNav_ToActivity = xpNav_Transition.SelectSingleNode("TOACTIVITY/ACTIVITY");
            if (xpNav_ToActivity != null)
            {
                tempNav = xpNav_ToActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                if (tempNav != null)
                {
                    activityStartMode = tempNav.Value.ToUpper();
                }
                else
                {
                    // A missing STARTMODE becomes EMPTY, which never equals AUTOMATIC and so never
                    // blocks the start.
                    activityStartMode = "EMPTY";
                }

                // The target counts as a subflow when it has a SUBFLOWACTIVITY/WORKFLOWPROCESS
                // child.
                tempNav = xpNav_ToActivity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                if (tempNav != null)
                {
                    b_IsSubFlowProcess = true;
                }
            }

            // This gives the startdate which is specified by the consumer like DMCService
            xpNav_ActivityStart = Root_InputProcessDoc.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + NextActivityID + "]/STARTDATE");
            if (xpNav_ActivityStart != null)
            {
                // YEAR, MONTH and DAY are all required; if any of them is missing, the default of
                // today is kept.
                if ((xpNav_ActivityStart.SelectSingleNode("YEAR") != null) && (xpNav_ActivityStart.SelectSingleNode("MONTH") != null) && (xpNav_ActivityStart.SelectSingleNode("DAY") != null))
                {
                    // The three values must parse as integers forming a valid date; otherwise
                    // Convert or the DateTime constructor throws.
                    dt_StartDate = new DateTime(Convert.ToInt32(xpNav_ActivityStart.SelectSingleNode("YEAR").Value), Convert.ToInt32(xpNav_ActivityStart.SelectSingleNode("MONTH").Value), Convert.ToInt32(xpNav_ActivityStart.SelectSingleNode("DAY").Value));
                }
            }

            if (b_IsSubFlowProcess)
            {
                if (b_IsStartActivity)
                {
                    // Worked example with today as the 10th: a start date of the 10th or the 9th
                    // lets the activity start, while the 8th or the 12th returns false. Both sides
                    // are midnight values, since Today and the built date carry no time.
                    if ((activityStartMode == "AUTOMATIC") && (dt_StartDate != System.DateTime.Today))
                    {
                        if (dt_StartDate != System.DateTime.Today.AddDays(-1))
                        {
                            b_ActivityStart = false;
                        }
                    }
                }
            }

            return b_ActivityStart;
        }

        /// <summary>
        /// Reads SOLUTIONNAME from the root, upper-cases it, and runs any step specific to that
        /// solution. Only MARKETING WORKBENCH has such a step: it queues an AUTO_ACTIVE status
        /// message for the activity. This method sets b_InitiateActivity to true and does not
        /// change it afterwards. The queue call's status is returned, or null for any other
        /// solution.
        /// </summary>
        private string CheckSolutionSpecificConditions(XPathNavigator xpNav_RootNav, string str_ActivityID, string str_CurrentToActivityStatus, ref bool b_InitiateActivity, ref string str_SolutionName)
        {
            XPathNavigator tempNavigator = null;
            string str_ErrStatus = null;

            // The out values are reset first, so a missing or empty SOLUTIONNAME leaves an empty
            // name and matches no case below.
            str_SolutionName = "";
            b_InitiateActivity = true;
            tempNavigator = xpNav_RootNav.SelectSingleNode("SOLUTIONNAME");
            if (tempNavigator != null)
            {
                str_SolutionName = tempNavigator.Value;
                if (!string.IsNullOrEmpty(str_SolutionName))
                {
                    str_SolutionName = str_SolutionName.ToUpper();
                }
            }

            // The match is exact on the upper-cased name, so Marketing Workbench in any letter
            // case selects the case below.
            switch (str_SolutionName)
            {
                case "MARKETING WORKBENCH":
                    // The current to-activity status is sent as the previous status. The
                    // definition IDs are left empty for this message.
                    str_ErrStatus = AddMessageToProcessQ(str_ActivityID, "ACTIVITY", str_CurrentToActivityStatus, "AUTO_ACTIVE", "", "", "", str_SolutionName);
                    break;
            }

            return str_ErrStatus;
        }

        /// <summary>
        /// This method gets the approved and rejected files for the process based on reviews
        /// </summary>
        /// <param name="str_ProcessID"></param>
        /// <returns></returns>
        private string GetMFApprovalFiles(string str_ProcessID, out string str_ProcessXML)
        {
            StringBuilder strSearchXML = null;
            Services.Engines.WelbezaSearch objInterface = null;
            string str_ErrStatus = null;
            // str_ProcessXML is set first so it has a value on every path, as an out parameter
            // requires.
            str_ProcessXML = null;
            
            strSearchXML = new StringBuilder(50);
            // The request carries session details in SESSIONINFO and selects the process's
            // APPROVEDFILES, REJECTEDFILES and FILESFORAPPROVAL with FileRequired='YES'. It also
            // selects the related review details, using two REVIEWSTATUS filters: one for Approved
            // and one for Rejected.
            strSearchXML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID.ToString() + " ' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME FileRequired='YES'>APPROVEDFILES</FIELDNAME>
                                                <ALIAS>APPROVEDFILES</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME FileRequired='YES'>REJECTEDFILES</FIELDNAME>
                                                <ALIAS>REJECTEDFILES</ALIAS>
                                            </EXPRESSION>   
                                            <EXPRESSION>
                                                <FIELDNAME FileRequired='YES'>FILESFORAPPROVAL</FIELDNAME>
                                                <ALIAS>FILESFORAPPROVAL</ALIAS>
                                            </EXPRESSION>                                                
                                        </SELECTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>                                     
                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                                    <ALIAS>REVIEWFILEID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>REVIEWSTATUS</FIELDNAME>
                                                    <ALIAS>REVIEWSTATUS</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME FileRequired='YES'>FILEFORAPPROVAL</FIELDNAME>
                                                    <ALIAS>FILEFORAPPROVAL</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME FileRequired='YES'>CONSOLIDATEDFILE</FIELDNAME>
                                                    <ALIAS>CONSOLIDATEDFILE</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>                                     
                                                    <EXPRESSION>REVIEWSTATUS</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>Approved</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                                <FILTER>
                                                    <FILTERID>2</FILTERID>                                     
                                                    <EXPRESSION>REVIEWSTATUS</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>Rejected</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");
            // This search goes through WelbezaSearch rather than OMInterface. Its status is
            // returned, and the result XML is left in str_ProcessXML for the caller to parse.
            objInterface = new Services.Engines.WelbezaSearch(UserID, CurrentLanguage,TenantName);
            str_ErrStatus = objInterface.GetHierarchialData(strSearchXML.ToString(), ref str_ProcessXML);
            return str_ErrStatus;
        }

        /// <summary>
        /// Decides whether a subflow process carries a media file, using one search that fetches
        /// its PROCESSFILE, workflow sub-category, annotation method and review details. A Route
        /// process is checked on its single PROCESSFILE. A Multi-FileRoute process is checked on
        /// each review detail's FILEFORAPPROVAL until the first media file is found. Any other
        /// sub-category, a failed search or an empty result gives false.
        /// </summary>
        private bool IsSubflowMediaProcess(string str_SubFlowProcessID, string str_SolutionName)
        {
            bool b_IsMediaProcess = false;
            StringBuilder strSearchXML = null;
            Services.Engines.WelbezaSearch objInterface = null;
            string str_ErrStatus = null;
            string str_SubFlowProcessXML = null;
            string str_WFSubCategory = null;
            string str_FileName = null;
            string fullProcessFilename = null;
            bool bMediaStatus = false;
            XPathDocument xpSubFlowProcessDoc = null;
            XPathNavigator xpNav_SubFlowProcessNav = null;
            XPathNavigator tempNav = null;
            XPathNavigator tempNav1 = null;
            string str_AnnotationMethod = null;

            strSearchXML = new StringBuilder(50);
            // Besides the process file, the request asks for ANNOTATIONMETHOD both on the workflow
            // information and on each review detail. The Route branch reads the first, and the
            // Multi-FileRoute branch reads the second.
            strSearchXML.Append(@"<SEARCH>
                                    <SESSIONINFO SessionID='" + SessionID.ToString() + " ' UserID='" + UserID + "' TenantName='" + TenantName + "' Language='" + CurrentLanguage + @"'/>
                                    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                    <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                            <EXPRESSION>
                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                                <FIELDNAME>PROCESSFILE</FIELDNAME>
                                                <ALIAS>PROCESSFILE</ALIAS>
                                            </EXPRESSION>                                                                                            
                                        </SELECTLIST>
                                        <FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>                                     
                                                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + str_SubFlowProcessID + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            </FILTER>
                                        </FILTERLIST>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                            <SELECTLIST>					                                                                                               		                                                                                                                                                                
                                                 <EXPRESSION>
		                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
		                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
	                                            </EXPRESSION>
                                                <EXPRESSION>
			                                         <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
			                                         <ALIAS>ANNOTATIONMETHOD</ALIAS>
		                                        </EXPRESSION>                                                                  
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                                    <ALIAS>REVIEWFILEID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>FILEFORAPPROVAL</FIELDNAME>
                                                    <ALIAS>FILEFORAPPROVAL</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
			                                         <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
			                                         <ALIAS>ANNOTATIONMETHOD</ALIAS>
		                                        </EXPRESSION>
                                            </SELECTLIST>
                                        </RELATIONSHIP>
                                    </TARGETENTITY>
                                </SEARCH>");
            objInterface = new Services.Engines.WelbezaSearch(UserID, CurrentLanguage,TenantName);
            str_ErrStatus = objInterface.GetHierarchialData(strSearchXML.ToString(), ref str_SubFlowProcessXML);

            // A failed search is not reported to the caller; it only leads to a false result.
            if (string.IsNullOrEmpty(str_ErrStatus))
            {
                if (!string.IsNullOrEmpty(str_SubFlowProcessXML))
                {
                    xpSubFlowProcessDoc = new XPathDocument(new StringReader(str_SubFlowProcessXML));
                    xpNav_SubFlowProcessNav = xpSubFlowProcessDoc.CreateNavigator();
                    // The result is expected to hold a WORKFLOWPROCESS under
                    // WORKFLOWPROCESSCOLLECTION. All later lookups are relative to that node.
                    xpNav_SubFlowProcessNav = xpNav_SubFlowProcessNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    tempNav = xpNav_SubFlowProcessNav.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
                    if (tempNav != null)
                    {
                        str_WFSubCategory = tempNav.Value;
                    }
                    // A process without a sub-category is never treated as media.
                    if (!string.IsNullOrEmpty(str_WFSubCategory))
                    {
                        // Sub-category names compare case-insensitively, so ROUTE and route both
                        // take this branch.
                        if (string.Compare(str_WFSubCategory, "Route", true) == 0)
                        {
                            // The process file is identified by the FIELDNAME inside the
                            // FILESYSTEM entries, not by element position.
                            tempNav = xpNav_SubFlowProcessNav.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");

                            if (tempNav != null)
                            {
                                str_FileName = tempNav.SelectSingleNode("NAME").Value;

                                // The workflow information's annotation method is passed with the
                                // file name to ALCommon.IsMediaFile, which decides whether the
                                // file counts as media.
                                str_AnnotationMethod = xpNav_SubFlowProcessNav.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
                                bMediaStatus = ALCommon.IsMediaFile(TenantName, str_FileName, str_AnnotationMethod, ref fullProcessFilename);
                                if (bMediaStatus)
                                {
                                    b_IsMediaProcess = true;
                                }
                            }
                        }
                        else if (string.Compare(str_WFSubCategory, "Multi-FileRoute", true) == 0)
                        {
                            // Each review detail is checked with its own annotation method, and
                            // the loop stops at the first media file. Example: three review
                            // details that each have a file, where the second is media, give true
                            // after two IsMediaFile calls.
                            foreach (XPathNavigator xpNav_ProcessReviewDetails in xpNav_SubFlowProcessNav.Select("WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS"))
                            {
                                tempNav = xpNav_ProcessReviewDetails.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']");
                                str_AnnotationMethod = xpNav_ProcessReviewDetails.SelectSingleNode("ANNOTATIONMETHOD").Value;
                                // A review detail without a FILEFORAPPROVAL file is skipped
                                // without affecting the result.
                                if (tempNav != null)
                                {
                                    str_FileName = tempNav.SelectSingleNode("NAME").Value;
                                    bMediaStatus = ALCommon.IsMediaFile(TenantName, str_FileName, str_AnnotationMethod, ref fullProcessFilename);
                                    if (bMediaStatus)
                                    {
                                        b_IsMediaProcess = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return b_IsMediaProcess;
        }
        #endregion
    }
}
