/*
 * Builds and reshapes the XML used to recalculate a workflow process's timeline. One part is a
 * search request for one process with its activities, transitions and info records. Another scans
 * transitions to find an activity's predecessors and the one due latest, and a third moves
 * dependent activities to start the day after their source is due. The last assembles an update
 * document with the process's new start and due dates and only the activities flagged as modified.
 * UpdateCreatedActivityXML writes a MODIFIED element, which PrepareXMLForUpdate turns into an
 * attribute to pick the activities it sends. CalculateTimeLineForParent climbs from a subflow
 * process to its topmost parent through repeated GetProcess calls, then hands that process, its
 * start date and the collected subflow activities to CalculateTimeLine_Ex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Policy;
using System.Web;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Diagnostics;
using System.Linq;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {

        /// <summary>
        /// Returns a SEARCH request for the WORKFLOWPROCESS whose WORKFLOWPROCESSID equals
        /// ProcessID. It asks for the process dates, status and name, and for each activity its
        /// dates, any subflow process ID and its ACTIVITY_INFORMATION duration and start-date lock.
        /// It also asks for each transition as a FROMACTIVITY/TOACTIVITY pair of activity IDs, and
        /// for the PROCESS_INFORMATION record with its duration and definition IDs.
        /// </summary>
        string PrepareXMLForGetProcess(string ProcessID)
        {
            StringBuilder GetWorkflowInputXML = null;

            GetWorkflowInputXML = new StringBuilder();

            // The ID goes into the single {0} placeholder of the filter. The template has no other
            // braces, so AppendFormat has nothing else to substitute and nothing to escape.
            GetWorkflowInputXML.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <SELECTLIST>
                                                      <EXPRESSION>
                                                        <FIELDNAME>STARTDATE</FIELDNAME>
                                                        <ALIAS>STARTDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>DUEDATE</FIELDNAME>
                                                        <ALIAS>DUEDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                                        <ALIAS>ACTUALSTARTDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                        <ALIAS>ACTUALENDDATE</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>STATUS</FIELDNAME>
                                                        <ALIAS>STATUS</ALIAS>
                                                      </EXPRESSION>
                                                      <EXPRESSION>
                                                        <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                        <ALIAS>PROCESSNAME</ALIAS>
                                                      </EXPRESSION>
                                                    </SELECTLIST>
		                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
					                                            <ALIAS>ACTIVITYNAME</ALIAS>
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
					                                            <FIELDNAME>STARTDATE</FIELDNAME>
					                                            <ALIAS>STARTDATE</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DUEDATE</FIELDNAME>
					                                            <ALIAS>DUEDATE</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
					                                            <ALIAS>ACTUALENDDATE</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
						                                            <ALIAS>WORKFLOWPROCESSID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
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
 							                                        <FIELDNAME>STARTDATELOCKED</FIELDNAME>
							                                        <ALIAS>STARTDATELOCKED</ALIAS>
						                                        </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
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
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='TOACTIVITY'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                            <ALIAS>ACTIVITYID</ALIAS>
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
					                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
					                                            <ALIAS>STARTDATELOCKED</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
					                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
				                                            </EXPRESSION>
				                                            <EXPRESSION>
					                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
					                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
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
                                            </SEARCH>", ProcessID);

            return GetWorkflowInputXML.ToString();
        }
        
        /// <summary>
        /// Finds the activities with a transition leading into ActivityID. PredecessorList gets
        /// their IDs joined by semicolons, in the order they appear under PROCESS_ACTIVITY, and
        /// ActivityIDOfMaxDueDate gets the one whose DUEDATE is latest. Only YEAR, MONTH and DAY
        /// are compared. Both outputs stay null when the process has no PROCESS_TRANSITION element
        /// or no transition ends at ActivityID.
        /// </summary>
        void GetMaxDurationFromPredecessorsAndActivityID(string ActivityID, string ProcessXML,
                                                         out string PredecessorList,
                                                         out string ActivityIDOfMaxDueDate)
        {
            XmlDocument xmlProcess = null;
            XmlNode nodeProcess = null;
            XmlNode nodeTrans = null;
            XmlNode nodeActivity = null;
            XmlNodeList nodeActivityOfPredeccesor = null;
            XmlNodeList nodefromActivityOfTrans = null;
            StringBuilder strXpath = null;
            StringBuilder sbPredecesorList = null;
            XmlNode nodeDueDate = null;
            XmlNode nodeNewDueDate = null;
            DateTime DuelDate, NewDueDate;
            int year = 0;
            int month = 0;
            int day = 0;

            // Both outputs are set first so that the early returns below still leave them
            // assigned, as out parameters require.
            ActivityIDOfMaxDueDate = null;
            PredecessorList = null;

            xmlProcess = new XmlDocument();
            strXpath = new StringBuilder();
            sbPredecesorList = new StringBuilder();
            xmlProcess.LoadXml(ProcessXML);
            // ProcessXML must have WORKFLOWPROCESS as its root element; the transitions and
            // activities are looked up as its direct children.
            nodeProcess = xmlProcess.SelectSingleNode("WORKFLOWPROCESS");
            nodeTrans = nodeProcess.SelectSingleNode("PROCESS_TRANSITION");
            nodeActivity = nodeProcess.SelectSingleNode("PROCESS_ACTIVITY");
            if (nodeTrans != null)
            {
                // Selects every TRANSITION whose target activity is ActivityID; the FROMACTIVITY
                // of each one is a predecessor.
                nodefromActivityOfTrans = nodeTrans.SelectNodes(string.Format("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID='{0}']", ActivityID));
                int iCount = 0;
                if (nodefromActivityOfTrans.Count > 0)
                {
                    for (int i = 0; i < nodefromActivityOfTrans.Count; i++)
                    {

                        // Builds one XPath predicate that matches all predecessors at once.
                        // Example: transitions from activities 11 and 12 give
                        // ACTIVITY[ACTIVITYID/text()='11' or ACTIVITYID/text()='12'].
                        if (iCount == 0)
                        {
                            strXpath.AppendFormat("ACTIVITY[ACTIVITYID/text()='{0}'", nodefromActivityOfTrans[i].SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
                        }
                        else
                        {
                            strXpath.AppendFormat(" or ACTIVITYID/text()='{0}'", nodefromActivityOfTrans[i].SelectSingleNode("FROMACTIVITY/ACTIVITY/ACTIVITYID").InnerText);
                        }
                        iCount++;
                    }
                    // iCount is above zero whenever the loop ran, so the bracket is closed exactly
                    // when the predicate was opened.
                    if (iCount > 0)
                    {
                        strXpath.Append("]");
                    }
                }
                // An empty builder means no transition ends at ActivityID, so there are no
                // predecessors and both outputs stay null.
                if (strXpath.Length == 0)
                {
                    return;
                }
                // SelectNodes returns matches in document order, so the list follows the order of
                // the ACTIVITY elements, not of the transitions. An activity reached by two
                // transitions is returned once.
                nodeActivityOfPredeccesor = nodeActivity.SelectNodes(strXpath.ToString());
                // The first ID gets a trailing semicolon only when more IDs follow, so the joined
                // list never ends with one. Example: predecessors 11, 12, 13 give 11;12;13, and a
                // lone predecessor 11 gives 11.
                if (nodeActivityOfPredeccesor.Count > 1)
                {
                    sbPredecesorList.AppendFormat("{0};", nodeActivityOfPredeccesor[0].SelectSingleNode("ACTIVITYID").InnerText);
                }
                else
                {
                    sbPredecesorList.AppendFormat("{0}", nodeActivityOfPredeccesor[0].SelectSingleNode("ACTIVITYID").InnerText);
                }
                // The first predecessor's due date seeds the running maximum that the loop below
                // compares against.
                nodeDueDate = nodeActivityOfPredeccesor[0].SelectSingleNode("DUEDATE");
                year = Convert.ToInt32(nodeDueDate.SelectSingleNode("YEAR").InnerText);
                month = Convert.ToInt32(nodeDueDate.SelectSingleNode("MONTH").InnerText);
                day = Convert.ToInt32(nodeDueDate.SelectSingleNode("DAY").InnerText);
                // The date is built at midnight from YEAR, MONTH and DAY; time elements inside
                // DUEDATE are not read.
                DuelDate = new DateTime(year, month, day);
                ActivityIDOfMaxDueDate = nodeActivityOfPredeccesor[0].SelectSingleNode("ACTIVITYID").InnerText;

                // Starts at index 1 because the first predecessor was already added and used as
                // the starting maximum.
                for (int index = 1; index < nodeActivityOfPredeccesor.Count; index++)
                {
                    // Every ID except the last is followed by a semicolon.
                    if (index < nodeActivityOfPredeccesor.Count - 1)
                        sbPredecesorList.AppendFormat("{0};", nodeActivityOfPredeccesor[index].SelectSingleNode("ACTIVITYID").InnerText);
                    else
                        sbPredecesorList.AppendFormat("{0}", nodeActivityOfPredeccesor[index].SelectSingleNode("ACTIVITYID").InnerText);

                    nodeNewDueDate = nodeActivityOfPredeccesor[index].SelectSingleNode("DUEDATE");
                    year = Convert.ToInt32(nodeNewDueDate.SelectSingleNode("YEAR").InnerText);
                    month = Convert.ToInt32(nodeNewDueDate.SelectSingleNode("MONTH").InnerText);
                    day = Convert.ToInt32(nodeNewDueDate.SelectSingleNode("DAY").InnerText);
                    NewDueDate = new DateTime(year, month, day);
                    // The comparison is strictly greater, so an equal due date does not replace
                    // the current holder. Example: due dates 5 May, 9 May, 9 May pick the second
                    // activity.
                    if (NewDueDate > DuelDate)
                    {
                        DuelDate = NewDueDate;
                        ActivityIDOfMaxDueDate = nodeActivityOfPredeccesor[index].SelectSingleNode("ACTIVITYID").InnerText;
                    }
                }
                // Assigned only after the loop, so it holds the complete list.
                PredecessorList = sbPredecesorList.ToString();
            }
        }

        /// <summary>
        /// Moves dependent activities after their sources. For each entry under ACTIVITYDEPENDENCY,
        /// the destination activity is set to start the day after the source activity's DUEDATE in
        /// ACTIVITYCOLLECTION, to last the entry's duration in whole days, and to carry a MODIFIED
        /// element. Entries whose source is not in the collection are skipped. Returns the whole
        /// collection, changed in place, as XML.
        /// </summary>
        string UpdateCreatedActivityXML(string CreatedActivityXML, string DependencyXML)
        {
            XmlDocument xmlCreated;
            XmlDocument xmlDependency;
            XmlNode nodeDependency = null;
            XmlNode nodeActivityExisting = null;
            XmlNode nodeCreatedActivityCollection = null;
            XmlNode nodeActivityToUpdate = null;
            XmlNode nodeAct = null;
            XmlNode nodeActInfo = null;
            XmlNode nodeExistingDueDate;
            XmlNode nodeNewStartDate = null;
            XmlNode nodeNewDueDate = null;
            XmlNode day = null;
            XmlNode month = null;
            XmlNode year = null;
            XmlNode hour = null;
            XmlNode minute = null;
            XmlNode second = null;
            XmlNode nMod = null;
            DateTime ExistingDueDate, NewStartDate, NewDueDate;
            int ExisDay = 0;
            int ExisMonth = 0;
            int ExisYear = 0;
            long DaysToAdd, Remainder=0;
            XmlNodeList nodeDependencyList;
            string SourceActivityID = null;
            string DestinationActivityID = null;

            xmlCreated = new XmlDocument();
            xmlDependency = new XmlDocument();
            xmlCreated.LoadXml(CreatedActivityXML);
            xmlDependency.LoadXml(DependencyXML);
            // CreatedActivityXML must have ACTIVITYCOLLECTION as its root and DependencyXML must
            // have ACTIVITYDEPENDENCY; each child of the latter is one dependency entry.
            nodeDependency = xmlDependency.SelectSingleNode("ACTIVITYDEPENDENCY");
            nodeCreatedActivityCollection = xmlCreated.SelectSingleNode("ACTIVITYCOLLECTION");
                // Getting all dependent activities
                nodeDependencyList=nodeDependency.ChildNodes;
                // Entries are applied in document order to the same collection. An entry whose
                // source was the destination of an earlier entry reads that activity's new
                // DUEDATE, and a destination created earlier can serve as a later source. When two
                // entries name the same destination, the later entry's dates are the ones kept.
                foreach( XmlNode nodeTemp in nodeDependencyList)
                {
                    // Each entry must carry ACTIVITYID for the activity to move and
                    // SOURCEACTIVITYID for the activity it follows.
                    DestinationActivityID = nodeTemp.SelectSingleNode("ACTIVITYID").InnerText;
                    SourceActivityID = nodeTemp.SelectSingleNode("SOURCEACTIVITYID").InnerText;
                    // Without the source activity there is no due date to chain from, so the entry
                    // is left out entirely.
                    nodeActivityExisting = nodeCreatedActivityCollection.SelectSingleNode(string.Format("ACTIVITY[ACTIVITYID='{0}']", SourceActivityID));
                    if (nodeActivityExisting != null)
                    {
                        // The duration comes from the dependency entry itself, not from the
                        // activity in the collection, and is read as a count of minutes.
                        nodeActInfo = nodeTemp.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                        nodeExistingDueDate = nodeActivityExisting.SelectSingleNode("DUEDATE");
                        ExisDay = Convert.ToInt32(nodeExistingDueDate.SelectSingleNode("DAY").InnerText);
                        ExisMonth = Convert.ToInt32(nodeExistingDueDate.SelectSingleNode("MONTH").InnerText);
                        ExisYear = Convert.ToInt32(nodeExistingDueDate.SelectSingleNode("YEAR").InnerText);
                        // Only the calendar day of the source's due date is used, so the result is
                        // at midnight.
                        ExistingDueDate = new DateTime(ExisYear, ExisMonth, ExisDay);

                        // ConvertMinutesToDays turns the minutes into whole days. The Remainder it
                        // returns is not used, so only DaysToAdd moves the dates.
                        DaysToAdd = ConvertMinutesToDays(Convert.ToInt64(nodeActInfo.InnerText),out Remainder);
                        //1 added to start activity from next day
                        NewStartDate = ExistingDueDate.AddDays(1);
                        // The start day counts as the first day, hence the minus one. Example: a
                        // source due on 10 March with DaysToAdd 3 gives a start of 11 March and a
                        // due date of 13 March.
                        NewDueDate = NewStartDate.AddDays(DaysToAdd-1);

                        // The destination is looked up by ID in the same collection that was just
                        // searched for the source.
                        nodeActivityToUpdate = nodeCreatedActivityCollection.SelectSingleNode(string.Format("ACTIVITY[ACTIVITYID='{0}']", DestinationActivityID));
                        // An activity already in the collection has its old STARTDATE, DUEDATE
                        // and MODIFIED elements taken out here, and a destination that was not
                        // present is created. Both then get the new elements.
                        if (nodeActivityToUpdate != null)
                        {
                            // Removing the old elements leaves a single STARTDATE, DUEDATE and
                            // MODIFIED per activity. Later SelectSingleNode lookups, including one
                            // from a dependency that uses this activity as its source, then find
                            // the new dates.
                            foreach (string childName in new string[] { "STARTDATE", "DUEDATE", "MODIFIED" })
                            {
                                XmlNode nodeOld = nodeActivityToUpdate.SelectSingleNode(childName);
                                if (nodeOld != null)
                                    nodeActivityToUpdate.RemoveChild(nodeOld);
                            }
                        }
                        else
                        {
                            // A new ACTIVITY holds only its ACTIVITYID before the dates and the
                            // flag are added below; it is placed at the end of the collection.
                            nodeActivityToUpdate = xmlCreated.CreateElement("ACTIVITY");
                            nodeCreatedActivityCollection.AppendChild(nodeActivityToUpdate);
                            XmlNode nodeActId = xmlCreated.CreateElement("ACTIVITYID");
                            nodeActId.InnerText = DestinationActivityID;
                            nodeActivityToUpdate.AppendChild(nodeActId);
                        }
                            // The new STARTDATE and DUEDATE are appended after any remaining
                            // children, so within an existing activity they move to the end.
                            nodeNewStartDate = xmlCreated.CreateElement("STARTDATE");
                            nodeNewDueDate = xmlCreated.CreateElement("DUEDATE");
                            nodeActivityToUpdate.AppendChild(nodeNewStartDate);
                            nodeActivityToUpdate.AppendChild(nodeNewDueDate);
                            day = xmlCreated.CreateElement("DAY");
                            month = xmlCreated.CreateElement("MONTH");
                            year = xmlCreated.CreateElement("YEAR");
                            hour = xmlCreated.CreateElement("HOUR");
                            minute = xmlCreated.CreateElement("MINUTE");
                            second = xmlCreated.CreateElement("SECOND");
                            // Both dates start at midnight and move by whole days, so HOUR, MINUTE
                            // and SECOND are always written as 0.
                            day.InnerText = NewStartDate.Day.ToString();
                            month.InnerText = NewStartDate.Month.ToString();
                            year.InnerText = NewStartDate.Year.ToString();
                            hour.InnerText = NewStartDate.Hour.ToString();
                            minute.InnerText = NewStartDate.Minute.ToString();
                            second.InnerText = NewStartDate.Second.ToString();
                            nodeNewStartDate.AppendChild(day);
                            nodeNewStartDate.AppendChild(month);
                            nodeNewStartDate.AppendChild(year);
                            nodeNewStartDate.AppendChild(hour);
                            nodeNewStartDate.AppendChild(minute);
                            nodeNewStartDate.AppendChild(second);

                            // New child elements are created because an XmlNode has only one
                            // parent; appending the start-date children again would move them out
                            // of STARTDATE.
                            day = xmlCreated.CreateElement("DAY");
                            month = xmlCreated.CreateElement("MONTH");
                            year = xmlCreated.CreateElement("YEAR");
                            hour = xmlCreated.CreateElement("HOUR");
                            minute = xmlCreated.CreateElement("MINUTE");
                            second = xmlCreated.CreateElement("SECOND");
                            day.InnerText = NewDueDate.Day.ToString();
                            month.InnerText = NewDueDate.Month.ToString();
                            year.InnerText = NewDueDate.Year.ToString();
                            hour.InnerText = NewDueDate.Hour.ToString();
                            minute.InnerText = NewDueDate.Minute.ToString();
                            second.InnerText = NewDueDate.Second.ToString();
                            nodeNewDueDate.AppendChild(day);
                            nodeNewDueDate.AppendChild(month);
                            nodeNewDueDate.AppendChild(year);
                            nodeNewDueDate.AppendChild(hour);
                            nodeNewDueDate.AppendChild(minute);
                            nodeNewDueDate.AppendChild(second);

                            // PrepareXMLForUpdate looks for this MODIFIED element to decide which
                            // activities go into the update.
                            nMod = xmlCreated.CreateElement("MODIFIED");
                            nMod.InnerText = "TRUE";
                            nodeActivityToUpdate.AppendChild(nMod);
                    }
                }

            // OuterXml serialises the whole changed collection, including activities that no entry
            // touched.
            return xmlCreated.OuterXml;
        }

        /// <summary>
        /// Builds the update document for one process: a WORKFLOWPROCESS flagged MODIFIED with the
        /// given ID and StartDate, plus its PROCESS_INFORMATION duration. Its DUEDATE is the latest
        /// of StartDate and every activity's date from GetActivityDueDate. Under PROCESS_ACTIVITY
        /// it holds only the activities whose MODIFIED child reads TRUE. Returns null when
        /// UpdatedDatesXML has no ACTIVITY under its ACTIVITYCOLLECTION root.
        /// </summary>
        string PrepareXMLForUpdate(string ProcessInstanceID, DateTime StartDate, string UpdatedDatesXML, string ProcessInfoID, long ProcessDuration)
        {
            XmlDocument xmlDocUpdatedDates = null;
            XmlDocument xmlDocOutput = null;
            XmlNode nodeUpdatedDates = null;
            XmlNode nodeModified = null;
            XmlNode nodeProcInst = null;
            XmlNode nodeStartDate = null;
            XmlNode nodeInfo = null;
            XmlNode nodeActInst = null;
            XmlNode nodeDueDate = null;
            XmlNode nodeModElem = null;
            XmlNode day = null;
            XmlNode month = null;
            XmlNode year = null;
            XmlNode hour = null;
            XmlNode minute = null;
            XmlNode second = null;
            XmlNodeList nodeUpdatedDateChilds = null;
            StringBuilder sbActivityInst = null;
            StringBuilder sbInfo = null;
            XmlNode nodeActInstAdded = null;
            DateTime DateByAddingDuration;
            // This value is replaced by StartDate before the loop, so the process due date never
            // falls before the start date.
            DateTime MaxDueDate = new DateTime(1, 1, 1);

            xmlDocUpdatedDates = new XmlDocument();
            xmlDocOutput = new XmlDocument();
            sbActivityInst = new StringBuilder();
            sbInfo = new StringBuilder();
            xmlDocUpdatedDates.LoadXml(UpdatedDatesXML);
            nodeUpdatedDates = xmlDocUpdatedDates.SelectSingleNode("ACTIVITYCOLLECTION");
            nodeUpdatedDateChilds = nodeUpdatedDates.SelectNodes("ACTIVITY");
            //finding max due date 

            MaxDueDate = StartDate;

            // Every activity counts toward the maximum due date, modified or not, but only
            // modified activities are copied into the output.
            foreach (XmlNode node in nodeUpdatedDateChilds)
            {
                nodeModified = node.SelectSingleNode("MODIFIED");
                nodeInfo = node.SelectSingleNode("DURATION");
                // Example: StartDate 1 June with activity due dates 20 May and 12 June gives
                // MaxDueDate 12 June. If every due date were before 1 June, it would stay 1 June.
                DateByAddingDuration = GetActivityDueDate(node);
                if (DateByAddingDuration > MaxDueDate)
                {
                    MaxDueDate = DateByAddingDuration;
                }

                // ToUpper makes the match case-insensitive, so true and True also count; any other
                // text leaves the activity out of the update.
                if (nodeModified != null && nodeModified.InnerText.ToUpper() == "TRUE")
                {
                    ((XmlElement)node).SetAttribute("MODIFIED", "TRUE");
                    // ParentNode is the ACTIVITY itself. Removing the child after setting the
                    // attribute means the copied XML carries the flag as MODIFIED='TRUE' on
                    // ACTIVITY rather than as a child element.
                    nodeActInstAdded = nodeModified.ParentNode;
                    nodeActInstAdded.RemoveChild(nodeModified);
                    

                    // The node is captured as text here and parsed into the output through
                    // InnerXml later, because a node that belongs to xmlDocUpdatedDates cannot be
                    // appended to xmlDocOutput directly.
                    sbActivityInst.AppendFormat("{0}", node.OuterXml);
                }
            }

            //Update ProceeInstance Due date.
            if (nodeUpdatedDateChilds.Count > 0)
            {
                // ProcessInfoID and ProcessDuration are written exactly as given; this fragment is
                // parsed back into nodes when it is assigned to InnerXml below.
                sbInfo.AppendFormat(@"<WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                    <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
                                                    <DURATION>{1}</DURATION>
                                                 </WORKFLOWPROCESSINFO>", ProcessInfoID, ProcessDuration);
                // WORKFLOWPROCESS becomes the document root and carries MODIFIED='TRUE', the same
                // attribute form the copied activities use.
                nodeProcInst = xmlDocOutput.CreateElement("WORKFLOWPROCESS");
                xmlDocOutput.AppendChild(nodeProcInst);
                ((XmlElement)nodeProcInst).SetAttribute("MODIFIED", "TRUE");
                XmlNode nodeProcInstId = xmlDocOutput.CreateElement("WORKFLOWPROCESSID");
                nodeProcInstId.InnerText = ProcessInstanceID;
                nodeProcInst.AppendChild(nodeProcInstId);
                // DUEDATE is appended before STARTDATE. Both use the DAY, MONTH, YEAR, HOUR,
                // MINUTE, SECOND layout, with the time parts taken from the DateTime values.
                nodeDueDate = xmlDocOutput.CreateElement("DUEDATE");
                nodeProcInst.AppendChild(nodeDueDate);
                day = xmlDocOutput.CreateElement("DAY");
                month = xmlDocOutput.CreateElement("MONTH");
                year = xmlDocOutput.CreateElement("YEAR");
                hour = xmlDocOutput.CreateElement("HOUR");
                minute = xmlDocOutput.CreateElement("MINUTE");
                second = xmlDocOutput.CreateElement("SECOND");
                day.InnerText = MaxDueDate.Day.ToString();
                month.InnerText = MaxDueDate.Month.ToString();
                year.InnerText = MaxDueDate.Year.ToString();
                hour.InnerText = MaxDueDate.Hour.ToString();
                minute.InnerText = MaxDueDate.Minute.ToString();
                second.InnerText = MaxDueDate.Second.ToString();
                nodeDueDate.AppendChild(day);
                nodeDueDate.AppendChild(month);
                nodeDueDate.AppendChild(year);
                nodeDueDate.AppendChild(hour);
                nodeDueDate.AppendChild(minute);
                nodeDueDate.AppendChild(second);
                // STARTDATE is the StartDate parameter unchanged, time of day included.
                nodeStartDate = xmlDocOutput.CreateElement("STARTDATE");
                nodeProcInst.AppendChild(nodeStartDate);

                day = xmlDocOutput.CreateElement("DAY");
                month = xmlDocOutput.CreateElement("MONTH");
                year = xmlDocOutput.CreateElement("YEAR");
                hour = xmlDocOutput.CreateElement("HOUR");
                minute = xmlDocOutput.CreateElement("MINUTE");
                second = xmlDocOutput.CreateElement("SECOND");
                day.InnerText = StartDate.Day.ToString();
                month.InnerText = StartDate.Month.ToString();
                year.InnerText = StartDate.Year.ToString();
                hour.InnerText = StartDate.Hour.ToString();
                minute.InnerText = StartDate.Minute.ToString();
                second.InnerText = StartDate.Second.ToString();
                nodeStartDate.AppendChild(day);
                nodeStartDate.AppendChild(month);
                nodeStartDate.AppendChild(year);
                nodeStartDate.AppendChild(hour);
                nodeStartDate.AppendChild(minute);
                nodeStartDate.AppendChild(second);

                // Relations are marked with TYPE='RELATION'; this one wraps the
                // WORKFLOWPROCESSINFO fragment built above.
                nodeInfo = xmlDocOutput.CreateElement("PROCESS_INFORMATION");
                ((XmlElement)nodeInfo).SetAttribute("TYPE", "RELATION");
                nodeInfo.InnerXml = sbInfo.ToString();
                nodeProcInst.AppendChild(nodeInfo);

                nodeModElem = xmlDocOutput.CreateElement("PROCESS_ACTIVITY");
                ((XmlElement)nodeModElem).SetAttribute("TYPE", "RELATION");
                nodeProcInst.AppendChild(nodeModElem);

                // If no activity was flagged, the content is empty and PROCESS_ACTIVITY stays
                // empty, while the process dates are still returned.
                nodeModElem.InnerXml = sbActivityInst.ToString();
                
                return xmlDocOutput.OuterXml;
            }
            else
            {
                // Null means UpdatedDatesXML held no activities at all, so no update document is
                // built.
                return null;
            }
        }

        /// <summary>
        /// This method is called recursively to calculate the timeline for a sub process and its parent. The hirerachy of parents is 
        /// calculated and then the timeline.
        /// </summary>
        /// <param name="ProcessID"> The process for which the parent is to be calculated and the timeline is to be calculated.</param>
        /// <param name="ListAInfo"> Stores the dynamic hierarchy of parent and its subprocesses so that timeline can be calculated.
        /// This parameter is passed by reference.</param>
        /// <returns>XML of the timeline</returns>
        string CalculateTimeLineForParent(string ProcessID, ref List<ActivityInfo> ListAInfo)
        {
            StringBuilder sbGetProcess = null;
            StringBuilder sbGetProcessOutputStructure = null;
            string Output = null;
            ALError myError = null;
            string errString = null;
            string strProcessXML = null;
            StringReader sr = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xPathNav = null;
            XPathNavigator subFlowWPNav = null;
            XPathNavigator procNav = null;
            XPathNavigator sDateNav = null;
            string subFlowID = null, ActivityID = null;
            string strProcessDuration = null;
            string strTimeLineXML = null;
            DateTime EndDate;
            ActivityInfo tmpAInfo = null;
            int Year = 0;
            int Month = 0;
            int Day = 0;
            // Each entry is first added with level 1; the real levels are assigned only once the
            // topmost process is reached.
            int LevelID = 1;
           
            sbGetProcess = new StringBuilder();
            DateTime StartDate = new DateTime(1, 1, 1);

            // Get WorkflowProcessID and Startdate
            sbGetProcess.Append(@"<ASSOCIATION>
	                                        <SUBFLOWACTIVITY Type='RELATION'>
		                                        <ACTIVITYID/>
		                                        <PROCESS_ACTIVITY Type='RELATION'>
			                                        <WORKFLOWPROCESSID/>
		                                        </PROCESS_ACTIVITY>
	                                        </SUBFLOWACTIVITY>
                                        </ASSOCIATION>");
            // The association asks GetProcess for the activity that runs this process as a subflow
            // and for the process holding that activity. The output structure limits the result to
            // the ID and the start date.
            sbGetProcessOutputStructure = new StringBuilder();
            sbGetProcessOutputStructure.Append(@"<WORKFLOWPROCESS>
	                                       <WORKFLOWPROCESSID/>
	                                       <STARTDATE/>
                                       </WORKFLOWPROCESS>");

            // Convert.ToUInt64 throws on a ProcessID that is not an unsigned whole number, before
            // GetProcess is reached.
            Output = GetProcess(Convert.ToUInt64(ProcessID), sbGetProcess.ToString(), sbGetProcessOutputStructure.ToString(), out strProcessXML);
            
            // A null return from GetProcess is the success path here, and the process XML is then
            // read from the strProcessXML out value. A non-null return is handled as the error branch
            // below.
            if (Output == null)
            {
                // The result is only queried, never changed, so a read-only XPathDocument
                // navigator is enough.
                sr = new StringReader(strProcessXML);
                xPathDoc = new XPathDocument(sr);
                xPathNav = xPathDoc.CreateNavigator();
                XPathNavigator tmpXpNav = null;
                tmpXpNav = xPathNav.SelectSingleNode("WORKFLOWPROCESS");
                // This path leads from the process to the subflow activity that runs it and on to
                // the process containing that activity, its parent.
                subFlowWPNav = tmpXpNav.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");

                // A missing or childless parent node means this process is the topmost one in the
                // chain.
                if (subFlowWPNav != null && subFlowWPNav.HasChildren)
                {
                    subFlowID = subFlowWPNav.SelectSingleNode("WORKFLOWPROCESSID").Value;
                    ActivityID = tmpXpNav.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/ACTIVITYID").Value;
                    // ListAInfo must already be a list here. The entry records the parent's
                    // activity that runs the current process as a subflow.
                    tmpAInfo = new ActivityInfo(ActivityID, LevelID.ToString());
                    ListAInfo.Add(tmpAInfo);

                    //Calling the same method to determine if the parent has another subflow
                    Output = CalculateTimeLineForParent(subFlowID, ref ListAInfo);
                }
                else
                {
                    //The highest parent reached hence get the Process start date
                    ListAInfo.Reverse();
                    // After the reverse, the list runs from the topmost parent downward and levels
                    // are numbered 1, 2, 3 in that order. Example: C is a subflow of activity b in
                    // B, and B a subflow of activity a in A. The call for C adds b, the call for B
                    // adds a, and the call for A turns [b, a] into [a, b], giving a level 1 and b
                    // level 2.
                    foreach (ActivityInfo AInfo in ListAInfo)
                    {
                        AInfo.LevelID = LevelID.ToString();
                        LevelID++;
                    }

                    sDateNav = tmpXpNav.SelectSingleNode("STARTDATE");

                    // Without a STARTDATE that has children, nothing is recalculated and the null
                    // Output from GetProcess is returned.
                    if (sDateNav != null && sDateNav.HasChildren)
                    {
                        Year = Convert.ToInt32(sDateNav.SelectSingleNode("YEAR").Value);
                        Month = Convert.ToInt32(sDateNav.SelectSingleNode("MONTH").Value);
                        Day = Convert.ToInt32(sDateNav.SelectSingleNode("DAY").Value);
                        // Only the date part is kept. At this depth ProcessID is the topmost
                        // process, so that ID and the ordered list are what CalculateTimeLine_Ex
                        // receives.
                        StartDate = new DateTime(Year, Month, Day);

                        //Now modify the timeline of ALL processes in the hierarchy
                        Output = CalculateTimeLine_Ex(ProcessID, StartDate, ListAInfo, true, null, out strTimeLineXML, out strProcessDuration,out EndDate);
                        // A non-null result from CalculateTimeLine_Ex is error text. It is wrapped
                        // as the inner detail of an ALError and returned serialised; the timeline,
                        // duration and end date out values are not used here.
                        if (Output != null)
                        {
                            myError = new ALError(ErrorCodes.ERROR_CALCULATING_TIMELINE, "Error while calculating time line for the given process.", 
                                ErrorObjectType.PROCESS_MANAGER, "ENTITY", ErrorType.Technical, null, Output);
                            Output = myError.Serialize();
                            return Output;
                        }
                    }
                }
            }
            else
            {
                // Error in getting process
                // But do not exit from function
                ListAInfo = null;
            }
            // Returns null on success, and an inner recursive call's Output is passed up unchanged
            // through each outer call. A GetProcess failure sets ListAInfo to null and returns
            // GetProcess's text. Each level passes the list by reference, so the first caller's
            // own variable ends up null too.
            return Output;
        }
    }
}
