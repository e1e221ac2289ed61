/*
 * Computes a backward schedule for a workflow process held as XML. Starting from the end
 * activity's due date, it walks transitions back to each predecessor and writes STARTDATE and
 * DUEDATE on each activity it reaches, then the process STARTDATE and total DURATION.
 * CalculateReverseTimeLine_Create drives the walk with a queue and a Hashtable that maps activity
 * IDs to computed date strings. GetActivityIDWithMinimumStartDate_Create takes an activity's due
 * date from its dated successors; an activity whose successors are not all dated yet is deferred
 * to UpdateDependantActivities_Create. Subflow activities recurse on their nested WORKFLOWPROCESS
 * and splice the result back in. GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity stands
 * apart: it builds connector coordinates between two activity boxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using System.Linq;

namespace Welbeza.ProcessManager 
{
    public partial class ProcessManagerClass:WelbezaBase 
    {
        #region Get x,y coordinate, of Connecting point
        /// <summary>
        /// Builds a ConnectorGraphicsInfos fragment for a line from the middle of the source box's
        /// right edge to the middle of the destination box's left edge. Box position and size come
        /// from the first NodeGraphicsInfo under each node.
        /// </summary>
        public string GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(XPathNavigator SourceActivityGraphicsInfoNode , XPathNavigator DestActivityGraphicsInfoNode) 
        {
            StringBuilder sb_X_Y = null;
            XPathNavigator xmlnode_SrcCoordinates_XPathNavigator = null;
            XPathNavigator xmlnode_DestCoordinate_XPathNavigator = null;
            int i_XSrcCoordinates = 0, i_YSrcCoordinates= 0;
            int i_X_DestBoxCoordinates = 0, i_Y_DestBoxCoordinates =0;
            int i_XBoxWidth = 0, i_YBoxHeight = 0;
            XPathNavigator xmlnode_SrcBoxGraphicsInfo = null; 
            XPathNavigator xmlnode_DestBoxGraphicsInfo = null;
            int i_xSrcBoxWidth =0, i_ySrcBoxHeight =0;

            // The builder is created before the check, so if either navigator is null or has no
            // children the method returns an empty string rather than null.
            sb_X_Y = new StringBuilder(50);
            if ((SourceActivityGraphicsInfoNode != null && DestActivityGraphicsInfoNode != null) && (SourceActivityGraphicsInfoNode.HasChildren && DestActivityGraphicsInfoNode.HasChildren)) 
            {
                // SelectSingleNode takes only the first NodeGraphicsInfo, so when several exist
                // the others are ignored.
                xmlnode_SrcBoxGraphicsInfo = SourceActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");

                xmlnode_SrcCoordinates_XPathNavigator = SourceActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                xmlnode_DestCoordinate_XPathNavigator = DestActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo/Coordinates");
                
                xmlnode_DestBoxGraphicsInfo = DestActivityGraphicsInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo" );

                // XPathNavigator.GetAttribute returns an empty string for a missing attribute, and
                // Convert.ToInt32 throws FormatException on it. Every one of the eight coordinate
                // and size attributes must therefore be present and numeric.
                i_XSrcCoordinates = Convert.ToInt32(xmlnode_SrcCoordinates_XPathNavigator.GetAttribute("XCoordinate", ""));
                i_YSrcCoordinates = Convert.ToInt32(xmlnode_SrcCoordinates_XPathNavigator.GetAttribute("YCoordinate", ""));

                i_xSrcBoxWidth = Convert.ToInt32(xmlnode_SrcBoxGraphicsInfo.GetAttribute("Width", ""));
                i_ySrcBoxHeight = Convert.ToInt32(xmlnode_SrcBoxGraphicsInfo.GetAttribute("Height", ""));
                
                i_X_DestBoxCoordinates = Convert.ToInt32(xmlnode_DestCoordinate_XPathNavigator.GetAttribute("XCoordinate", ""));
                i_Y_DestBoxCoordinates = Convert.ToInt32(xmlnode_DestCoordinate_XPathNavigator.GetAttribute("YCoordinate", ""));

                i_XBoxWidth = Convert.ToInt32(xmlnode_DestBoxGraphicsInfo.GetAttribute("Width", ""));
                i_YBoxHeight = Convert.ToInt32(xmlnode_DestBoxGraphicsInfo.GetAttribute("Height", ""));

                // Worked example: a source box at X=100, Y=40 with Width=80 and Height=30 gives
                // the point (180, 55). A destination box at X=300, Y=60 with Height=40 gives (300,
                // 80). Integer division truncates, so a height of 31 adds 15, not 15.5.
                i_XSrcCoordinates += i_xSrcBoxWidth;
                i_YSrcCoordinates += (i_ySrcBoxHeight/2);             
                i_Y_DestBoxCoordinates += (i_YBoxHeight/2);
                

                // The first Coordinates element is the source point and the second is the
                // destination point. Attribute values use single quotes, and the CR, LF and tab
                // runs only indent the text.
                sb_X_Y.AppendFormat("<ConnectorGraphicsInfos>\r\n\t\t                                            <ConnectorGraphicsInfo>\r\n\t\t\t                                            <Coordinates XCoordinate='{0}' YCoordinate='{1}'/>\r\n\t\t\t                                            <Coordinates XCoordinate='{2}' YCoordinate='{3}'/>\r\n\t\t                                            </ConnectorGraphicsInfo>\r\n\t                                            </ConnectorGraphicsInfos>\r\n                                        ", i_XSrcCoordinates, i_YSrcCoordinates,i_X_DestBoxCoordinates,i_Y_DestBoxCoordinates);
            }
            return sb_X_Y.ToString();
        }
        #endregion

        #region CalculateReverseTimeLine_Create
        /// <summary>
        /// Recalculates dates on the process XML in InputXML, backward from ProcessDueDate, and
        /// writes the modified WORKFLOWPROCESS back into InputXML. It returns the summed activity
        /// duration in d_ProcessDuration and the process start in ProcessStartDate. The return
        /// value is an error code, null when nothing reported an error.
        /// </summary>
        private string CalculateReverseTimeLine_Create(ref string InputXML, DateTime ProcessDueDate, out double d_ProcessDuration, out DateTime ProcessStartDate) 
        {
            string strReturnValue_ErrorCode = null;
            string str_ErrorCode = null;
            System.Xml.XmlDocument xmldoc_InputXML = null;
            System.Xml.XmlNode xmlnode_TemplateProcess = null, xmlnode_DateNode = null, xmlnode_RootProcessDateNode = null;
            System.Xml.XmlNode xmlnode_RootActivityNode = null;
            System.Xml.XmlNode xmlnode_Activity = null, xmlnode_TargetActivity = null;
            System.Xml.XmlNode xmlnode_SubflowProcess = null;
            System.Xml.XmlNode xmlnode_ActivityInformation = null;
            System.Xml.XmlNode xmlnode_Duration = null,xmlnode_TemplateProcessInformation = null;
            XmlNode xmlnode_TemplateProcessActivity = null, xmlnode_TemplateProcessActivityTransition = null, xmlnode_ActivityDuration = null;
            XmlNodeList xmlNodeList_Temp = null;
            string str_TemplateProcessID = null, str_ActivityID = null, str_ProcessDuration = null, str_TargetActivityID = null;
            string str_TemplateProcessXML = null;
            System.Collections.Queue qu_TemplateProcessActivity = null;
            double dbl_TemplateSubflowActivityDuration = 0;
            Hashtable hash_TemplateActivity = null;
            bool bool_IsTargetActivityEndActivity = false;
            bool bool_IsActivityStartActivity = false;
            bool bool_IsActivityEndActivity = false;
            DateTime TargetActivityDate, CalculateDate;

            string[] strArr_Temp = null;
            int i_TemplateProcessActivityCount_Temp = 0;

            d_ProcessDuration = 0;
            xmldoc_InputXML = new System.Xml.XmlDocument();
            // LoadXml throws XmlException on malformed input, so nothing is changed and InputXML
            // keeps its value.
            xmldoc_InputXML.LoadXml(InputXML);
            xmlnode_TemplateProcess = xmldoc_InputXML.SelectSingleNode("WORKFLOWPROCESS");
            // The cast assumes WORKFLOWPROCESS is the document element. If it is not,
            // SelectSingleNode returns null and the cast yields null, so GetAttribute throws.
            str_TemplateProcessID = ((XmlElement)xmlnode_TemplateProcess).GetAttribute("ProcessDefinitionID");

            qu_TemplateProcessActivity = new Queue();
            hash_TemplateActivity = new Hashtable();

            // Starting date of whole process        
            ProcessStartDate = DateTime.Today;

            xmlnode_TemplateProcessInformation = xmlnode_TemplateProcess.SelectSingleNode("PROCESS_INFORMATION");
            if (xmlnode_TemplateProcessInformation == null) 
            {
                StringBuilder sb_InnerXML1 = new StringBuilder(100);
                // Provides PROCESS_INFORMATION with a zero DURATION so that the later lookups of
                // WORKFLOWPROCESSINFO and DURATION always find a node.
                sb_InnerXML1.Append("<PROCESS_INFORMATION TYPE='RELATION'>\r\n                                                <WORKFLOWPROCESSINFO>\r\n                                                    <DURATION>0</DURATION>\r\n                                                </WORKFLOWPROCESSINFO>\r\n                                             </PROCESS_INFORMATION>");
                // Appending through InnerXml re-parses every child of the process node. Any
                // XmlNode taken from its children earlier would be detached, which is why the
                // child lookups at 122–124 come only after this.
                xmlnode_TemplateProcess.InnerXml += sb_InnerXML1.ToString();
                xmlnode_TemplateProcessInformation = xmlnode_TemplateProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");

            }
            else 
            {
                xmlnode_TemplateProcessInformation = xmlnode_TemplateProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
            }

            xmlnode_Duration = xmlnode_TemplateProcessInformation.SelectSingleNode("DURATION");
            if (xmlnode_Duration == null) 
            {
                xmlnode_Duration = xmldoc_InputXML.CreateElement("DURATION");
                xmlnode_Duration.InnerText = "0"; 
                xmlnode_TemplateProcessInformation.AppendChild(xmlnode_Duration);
            }

            xmlnode_RootProcessDateNode = xmlnode_TemplateProcess.SelectSingleNode("DUEDATE");
            xmlnode_TemplateProcessActivity = xmlnode_TemplateProcess.SelectSingleNode("PROCESS_ACTIVITY");
            xmlnode_TemplateProcessActivityTransition = xmlnode_TemplateProcess.SelectSingleNode("PROCESS_TRANSITION");

            // With exactly two activities there is nothing between the start and the end to
            // schedule. The process's stored DURATION alone decides the dates, and no backward
            // walk runs.
            if (xmlnode_TemplateProcessActivity.SelectNodes("ACTIVITY").Count == 2) 
            {
                // Preparing Xml only for Process dates
                PrepareProcessDateXML_Create(ref xmlnode_TemplateProcess, ProcessDueDate, out ProcessStartDate, out str_ProcessDuration);

                d_ProcessDuration = Convert.ToDouble(str_ProcessDuration);

                // Resetting InputXML with the Modified Xml
                InputXML = xmlnode_TemplateProcess.OuterXml;

                // strReturnValue_ErrorCode has not been assigned yet on this path, so it returns
                // null, which means success.
                return strReturnValue_ErrorCode;
            }

            // Holds the IDs of activities deferred because some successor had no date yet. It is
            // sized to the activity count, and slots that are never filled stay null.
            strArr_Temp = new string[xmlnode_TemplateProcessActivity.SelectNodes("ACTIVITY").Count];
            // translate upper-cases ENDACTIVITY, so 'true', 'True' and 'TRUE' all match. The first
            // match is taken. If no activity is marked as the end, xmlnode_Activity is null and
            // the next statement throws.
            xmlnode_Activity = xmlnode_TemplateProcessActivity.SelectSingleNode("ACTIVITY[translate(ENDACTIVITY,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE']");
                
            //End Activity Xml.            
            str_ActivityID = ((XmlElement)xmlnode_Activity).GetAttribute("ActivityDefinitionID");

            // Calculate the workflow process based on the activities.     
            xmlnode_RootActivityNode = xmlnode_Activity.SelectSingleNode("STARTDATE");
            if (xmlnode_RootActivityNode == null) 
            {
                xmlnode_RootActivityNode = xmldoc_InputXML.CreateElement("STARTDATE");
                xmlnode_Activity.AppendChild(xmlnode_RootActivityNode);
            }
            // Despite its name, this variable only holds the date fragment written into STARTDATE
            // and DUEDATE. The fragment has no zero padding, so day 5 gives <DAY>5</DAY>, and the
            // time of day is dropped.
            strReturnValue_ErrorCode = "<DAY>" + ProcessDueDate.Day + "</DAY><MONTH>" + ProcessDueDate.Month + "</MONTH><YEAR>" + ProcessDueDate.Year + "</YEAR>";
            xmlnode_RootActivityNode.InnerXml = strReturnValue_ErrorCode;

            xmlnode_DateNode = xmlnode_Activity.SelectSingleNode("DUEDATE");
            if (xmlnode_DateNode == null) 
            {
                xmlnode_DateNode = xmldoc_InputXML.CreateElement("DUEDATE");
                xmlnode_Activity.AppendChild(xmlnode_DateNode);
            }
            xmlnode_DateNode.InnerXml = strReturnValue_ErrorCode;
            // Seeds the visited table with the end activity. Dates are stored with the current
            // culture's ToString and parsed back by Convert.ToDateTime in
            // GetActivityIDWithMinimumStartDate_Create.
            hash_TemplateActivity.Add(str_ActivityID, ProcessDueDate.ToString());
            // Selects the IDs of the activities that have a transition into the end activity.
            // These are its direct predecessors and start the breadth-first backward walk.
            xmlNodeList_Temp = xmlnode_TemplateProcessActivityTransition.SelectNodes("TRANSITION[TOACTIVITY/ACTIVITYID='" + str_ActivityID + "']/FROMACTIVITY/ACTIVITYID");

            foreach (XmlNode xNode_Transition in xmlNodeList_Temp) 
            {
                qu_TemplateProcessActivity.Enqueue(xNode_Transition.InnerText);
            }

            while (qu_TemplateProcessActivity.Count > 0) 
            {
                str_ActivityID = qu_TemplateProcessActivity.Dequeue().ToString();
                // An ID taken from a transition that matches no ACTIVITY is skipped, and the walk
                // does not continue past it.
                xmlnode_Activity = xmlnode_TemplateProcessActivity.SelectSingleNode("ACTIVITY[@ActivityDefinitionID='" + str_ActivityID + "']");
                if (xmlnode_Activity != null) 
                {
                    xmlnode_ActivityInformation = xmlnode_Activity.SelectSingleNode("ACTIVITY_INFORMATION");
                    if (xmlnode_ActivityInformation == null) 
                    {
                        StringBuilder sb_InnerXML1 = new System.Text.StringBuilder(100);
                        // Provides a zero DURATION structure, as at 104, for an activity that has
                        // none. Re-parsing the activity's children through InnerXml comes before
                        // any of its child nodes are looked up.
                        sb_InnerXML1.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n                                                        <ACTIVITYINFORMATION>\r\n                                                            <DURATION>0</DURATION>\r\n                                                        </ACTIVITYINFORMATION>\r\n                                                     </ACTIVITY_INFORMATION>");
                        xmlnode_Activity.InnerXml += sb_InnerXML1.ToString();
                        xmlnode_ActivityInformation = xmlnode_Activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");
                    }
                    else 
                    {
                        xmlnode_ActivityInformation = xmlnode_ActivityInformation.SelectSingleNode("ACTIVITYINFORMATION");
                    }

                    xmlnode_ActivityDuration = xmlnode_ActivityInformation.SelectSingleNode("DURATION");
                    if (xmlnode_ActivityDuration == null) 
                    {
                        xmlnode_ActivityDuration = xmldoc_InputXML.CreateElement("DURATION");
                        // A newly created DURATION is empty, and str_ProcessDuration is not set on
                        // this path. It keeps whatever value it already held, which may be from an
                        // earlier activity or null.
                        xmlnode_ActivityInformation.AppendChild(xmlnode_ActivityDuration);
                    }
                    else 
                    {
                        str_ProcessDuration = xmlnode_Activity.SelectSingleNode(@"ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText;
                    }
                                        
                    // Returns an empty ID unless every successor is already dated. If one is
                    // found, TargetActivityDate is the earliest of those successors' dates and
                    // becomes this activity's due date.
                    GetActivityIDWithMinimumStartDate_Create(hash_TemplateActivity, xmlnode_TemplateProcessActivityTransition, str_ActivityID, out str_TargetActivityID, out TargetActivityDate);
                    if (!String.IsNullOrEmpty(str_TargetActivityID)) 
                    {
                        xmlnode_TargetActivity = xmlnode_TemplateProcessActivity.SelectSingleNode("ACTIVITY[@ActivityDefinitionID='" + str_TargetActivityID + "']");
                        // Convert.ToBoolean accepts only "True" or "False" in any case. The target
                        // and the current activity must each have ENDACTIVITY and STARTACTIVITY
                        // children, or the call throws.
                        bool_IsTargetActivityEndActivity = Convert.ToBoolean(xmlnode_TargetActivity.SelectSingleNode("ENDACTIVITY").InnerText);
                        bool_IsActivityStartActivity = Convert.ToBoolean(xmlnode_Activity.SelectSingleNode("STARTACTIVITY").InnerText);
                        bool_IsActivityEndActivity = Convert.ToBoolean(xmlnode_Activity.SelectSingleNode("ENDACTIVITY").InnerText);

                        xmlnode_SubflowProcess = xmlnode_Activity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");

                        //if subflow activity                        
                        if (xmlnode_SubflowProcess != null) 
                        {
                            //if target activity is not end activity,then add 2 days 
                            if ((!bool_IsTargetActivityEndActivity) && (!bool_IsActivityStartActivity)) 
                            {   
                                // The two-day gap, in minutes from ConvertDaysToMinutes, is
                                // applied through GetStartDate only between two ordinary
                                // activities. A start activity, or one feeding straight into the
                                // end activity, uses the successor's date unchanged.
                                GetStartDate((ConvertDaysToMinutes(2)).ToString(), TargetActivityDate, out TargetActivityDate);
                            }
                            str_TemplateProcessXML = xmlnode_SubflowProcess.OuterXml;
                            CalculateReverseTimeLine_Create(ref str_TemplateProcessXML, TargetActivityDate, out dbl_TemplateSubflowActivityDuration, out ProcessStartDate);
                            CalculateDate = ProcessStartDate;
                            str_ProcessDuration = dbl_TemplateSubflowActivityDuration.ToString();
                        }
                        else 
                        {

                            //if target activity is not end activity,then add 2 days 
                            if ((!bool_IsTargetActivityEndActivity) && (!bool_IsActivityStartActivity)) 
                            {
                                GetStartDate((ConvertDaysToMinutes(2)).ToString(), TargetActivityDate, out TargetActivityDate);
                            }
                            // A plain activity's start date is computed by GetStartDate from its
                            // stored DURATION and its due date.
                            GetStartDate(str_ProcessDuration, TargetActivityDate, out CalculateDate);
                        }

                        //Adds activity duration to process duration.
                        //if activity is end or start activity duration cannot be added
                        if (!bool_IsActivityEndActivity && !bool_IsActivityStartActivity) 
                        {
                            d_ProcessDuration = d_ProcessDuration + Convert.ToDouble(str_ProcessDuration);
                        }   

                        // Dates are recorded only once per ID, so if an activity is dequeued
                        // again, the table keeps the date from its first visit. The XML nodes
                        // below are rewritten on every visit.
                        if (!hash_TemplateActivity.ContainsKey(str_ActivityID)) 
                        {
                            hash_TemplateActivity.Add(str_ActivityID, CalculateDate.ToString());
                        }

                        xmlnode_RootActivityNode = xmlnode_Activity.SelectSingleNode("STARTDATE");
                        if (xmlnode_RootActivityNode == null) 
                        {
                            xmlnode_RootActivityNode = xmldoc_InputXML.CreateElement("STARTDATE");
                            xmlnode_Activity.AppendChild(xmlnode_RootActivityNode);
                        }

                        xmlnode_DateNode = xmlnode_Activity.SelectSingleNode("DUEDATE");
                        if (xmlnode_DateNode == null) 
                        {
                            xmlnode_DateNode = xmldoc_InputXML.CreateElement("DUEDATE");
                            xmlnode_Activity.AppendChild(xmlnode_DateNode);
                        }
                        
                        // STARTDATE receives the computed start and DUEDATE receives the due date
                        // taken from the successor.
                        strReturnValue_ErrorCode = "<DAY>" + CalculateDate.Day + "</DAY><MONTH>" + CalculateDate.Month + "</MONTH><YEAR>" + CalculateDate.Year + "</YEAR>";
                        xmlnode_RootActivityNode.InnerXml = strReturnValue_ErrorCode;

                        strReturnValue_ErrorCode = "<DAY>" + TargetActivityDate.Day + "</DAY><MONTH>" + TargetActivityDate.Month + "</MONTH><YEAR>" + TargetActivityDate.Year + "</YEAR>";
                        xmlnode_DateNode.InnerXml = strReturnValue_ErrorCode;
                        // str_TemplateProcessXML keeps its value across iterations once any
                        // subflow has been seen. The splice is therefore decided by
                        // xmlnode_SubflowProcess, which is reassigned for each activity.
                        if (str_TemplateProcessXML != null && xmlnode_SubflowProcess != null) 
                        {
                            // The recalculated subflow replaces the whole content of the
                            // SUBFLOWACTIVITY element. The xmlnode_SubflowProcess reference is
                            // detached afterwards and is not used again in this iteration.
                            xmlnode_SubflowProcess.ParentNode.InnerXml = str_TemplateProcessXML;
                        }

                        // For a subflow this writes the subflow's summed duration into the
                        // activity's own DURATION.
                        xmlnode_ActivityDuration.InnerText = str_ProcessDuration;

                        xmlNodeList_Temp = xmlnode_TemplateProcessActivityTransition.SelectNodes("TRANSITION[TOACTIVITY/ACTIVITYID='" + str_ActivityID + "']/FROMACTIVITY/ACTIVITYID");

                        foreach (XmlNode xNode_Transition in xmlNodeList_Temp) 
                        {
                            if (!qu_TemplateProcessActivity.Contains(xNode_Transition.InnerText)) 
                            {
                                qu_TemplateProcessActivity.Enqueue(xNode_Transition.InnerText);
                            }
                        }
                    }
                    else 
                    {
                        // The activity is deferred because at least one successor had no date. Its
                        // predecessors are not enqueued from here.
                        strArr_Temp[i_TemplateProcessActivityCount_Temp++] = str_ActivityID;
                    }
                }
            }

            if ((strArr_Temp.Length > 0) && (i_TemplateProcessActivityCount_Temp > 0)) 
            {
                // Deferred activities get one more pass, now that the walk has filled the visited
                // table. A non-null code from that pass is returned before the process dates are
                // written.
                str_ErrorCode = UpdateDependantActivities_Create(strArr_Temp, ref xmlnode_TemplateProcessActivity, xmlnode_TemplateProcessActivityTransition, hash_TemplateActivity);
                if (str_ErrorCode != null) 
                {
                    return str_ErrorCode;
                }
            }
            // The process start is derived from every date recorded in the visited table.
            ProcessStartDate = GetProcessStartDate(hash_TemplateActivity);

            //Preparing Root process Date Nodes
            xmlnode_RootProcessDateNode =  xmlnode_TemplateProcess.SelectSingleNode("STARTDATE");
            if (xmlnode_RootProcessDateNode == null) 
            {
                xmlnode_RootProcessDateNode = xmldoc_InputXML.CreateElement("STARTDATE");
                xmlnode_TemplateProcess.AppendChild(xmlnode_RootProcessDateNode);
            }

            strReturnValue_ErrorCode = "<DAY>" + ProcessStartDate.Day + "</DAY><MONTH>" + ProcessStartDate.Month + "</MONTH><YEAR>" + ProcessStartDate.Year + "</YEAR>";
            xmlnode_RootProcessDateNode.InnerXml = strReturnValue_ErrorCode;

            // Writes the total of the middle activities only. Durations of activities handled in
            // the deferred pass are not included.
            xmlnode_Duration.InnerText = d_ProcessDuration.ToString();

            // Resetting InputXML with the Modified Xml
            InputXML = xmlnode_TemplateProcess.OuterXml;
            // On this path str_ErrorCode is either null or the null returned by the deferred pass,
            // so a non-null code never reaches this line.
            return str_ErrorCode;
        }

        //Gets Next Activity Id With Minumum Date.
        private void GetActivityIDWithMinimumStartDate_Create(Hashtable VisitedVertices,XmlNode ProcessTrNode, string str_ActivityID, out string str_MinActID, out DateTime MinDate) 
        {
            // Finds the successor of str_ActivityID with the earliest recorded date. It returns an
            // empty ID as soon as any successor is missing from VisitedVertices, and MinDate then
            // keeps whatever earliest date was found before that point.
            XmlNodeList tempNodeList = null;
            DateTime TmpDate = new DateTime();
            string str_TargetActivityID=null;

            tempNodeList = ProcessTrNode.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITYID='" + str_ActivityID + "']/TOACTIVITY/ACTIVITYID");
            
            // DateTime(1, 1, 1) marks "no date yet". An activity with no outgoing transitions
            // therefore returns an empty ID and this value.
            MinDate = new DateTime(1, 1, 1);
            str_MinActID = string.Empty;

            foreach (XmlNode xNode_Activity in tempNodeList) 
            {
                str_TargetActivityID = xNode_Activity.InnerText;
                if (VisitedVertices.ContainsKey(str_TargetActivityID)) 
                {                        
                    TmpDate = Convert.ToDateTime(VisitedVertices[str_TargetActivityID]);

                    // The first dated successor replaces the sentinel. Worked example: successors
                    // A dated on the 10th and B dated on the 7th give B and the 7th. A stored date
                    // that equals the sentinel is treated as unset.
                    if (MinDate.Equals(new DateTime(1, 1, 1))) 
                    {
                        MinDate = TmpDate;
                        str_MinActID = str_TargetActivityID;
                    }
                    else if (TmpDate < MinDate) 
                    {
                        MinDate = TmpDate;
                        str_MinActID = str_TargetActivityID;
                    }
                }
                else 
                {
                    // One undated successor is enough to abandon the search, because an earlier
                    // due date could still come from that successor.
                    str_MinActID = string.Empty;
                    return;
                }
            }
        }

        //Preparing Process Date Xml.
        private void PrepareProcessDateXML_Create(ref XmlNode ProcessNode, DateTime ProcessDueDate,out DateTime ProcessStartDate, out string str_Duration) 
        {
            // Gives the process and every activity one shared schedule: the due date is
            // ProcessDueDate, and the start date comes from the process DURATION through
            // GetStartDate. ProcessNode is passed by reference but is never reassigned.
            XmlNodeList xmlnodelist_ActivityNodes = null;
            XmlNode xmlnode_XmlProcess_Information = null;
            XmlNode xmlnode_ProcessDueDate = null;
            XmlNode xmlnode_Date = null;
            string str_ReturnValue_ErrorCode = null;

            xmlnode_XmlProcess_Information = ProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");            
            // The caller guarantees PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION exists. Any
            // other caller must guarantee it too, or InnerText throws on null.
            str_Duration = xmlnode_XmlProcess_Information.SelectSingleNode("DURATION").InnerText;

            //Preparing Root process Date Nodes
            xmlnode_Date = ProcessNode.SelectSingleNode("STARTDATE");
            if (xmlnode_Date == null) 
            {
                xmlnode_Date = ProcessNode.OwnerDocument.CreateElement("STARTDATE");
                ProcessNode.AppendChild(xmlnode_Date);
            }

            xmlnode_ProcessDueDate = ProcessNode.SelectSingleNode("DUEDATE");
            if (xmlnode_ProcessDueDate == null) 
            {
                xmlnode_ProcessDueDate = ProcessNode.OwnerDocument.CreateElement("DUEDATE");

                ProcessNode.AppendChild(xmlnode_ProcessDueDate);
            }

            // The duration string is passed to GetStartDate without conversion, and the caller
            // later parses that same string as a double for d_ProcessDuration.
            GetStartDate(str_Duration, ProcessDueDate, out ProcessStartDate);
            str_ReturnValue_ErrorCode = "<DAY>" + ProcessStartDate.Day + "</DAY><MONTH>" + ProcessStartDate.Month + "</MONTH><YEAR>" + ProcessStartDate.Year + "</YEAR>";
            xmlnode_Date.InnerXml = str_ReturnValue_ErrorCode;

            str_ReturnValue_ErrorCode = "<DAY>" + ProcessDueDate.Day + "</DAY><MONTH>" + ProcessDueDate.Month + "</MONTH><YEAR>" + ProcessDueDate.Year + "</YEAR>";
            xmlnode_ProcessDueDate.InnerXml = str_ReturnValue_ErrorCode;


            xmlnodelist_ActivityNodes = ProcessNode.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");
            // Start and end activities included, every activity gets the same start and due dates
            // as the process itself.
            foreach (XmlNode xmltemp in xmlnodelist_ActivityNodes) 
            {                
                xmlnode_Date = xmltemp.SelectSingleNode("STARTDATE");
                if (xmlnode_Date == null) 
                {
                    xmlnode_Date = ProcessNode.OwnerDocument.CreateElement("STARTDATE");
                    xmltemp.AppendChild(xmlnode_Date);
                }

                xmlnode_ProcessDueDate = xmltemp.SelectSingleNode("DUEDATE");
                if (xmlnode_ProcessDueDate == null) 
                {
                    xmlnode_ProcessDueDate = ProcessNode.OwnerDocument.CreateElement("DUEDATE");
                    xmltemp.AppendChild(xmlnode_ProcessDueDate);
                }

                str_ReturnValue_ErrorCode = "<DAY>" + ProcessStartDate.Day + "</DAY><MONTH>" + ProcessStartDate.Month + "</MONTH><YEAR>" + ProcessStartDate.Year + "</YEAR>";
                xmlnode_Date.InnerXml = str_ReturnValue_ErrorCode;

                str_ReturnValue_ErrorCode = "<DAY>" + ProcessDueDate.Day + "</DAY><MONTH>" + ProcessDueDate.Month + "</MONTH><YEAR>" + ProcessDueDate.Year + "</YEAR>";
                xmlnode_ProcessDueDate.InnerXml = str_ReturnValue_ErrorCode;
            }
        }

        /// <summary>
        /// Gives each deferred activity its dates from the visited table, using the same two-day
        /// and subflow rules as the main walk. Unlike the main loop, it does not add entries to
        /// VisitedVertices, update DURATION or add to a process total.
        /// </summary>
        private string UpdateDependantActivities_Create(string[] sArr_DependantAct, 
            ref XmlNode ProcessActNode, XmlNode PrTrNode, Hashtable VisitedVertices) 
        {

            string str_DAct                 = null,
            str_ActDueDate                  = null,
            str_ReturnValue_ErrorCode       = null,
            str_TargetActivityId            = null,
            str_TemplateProcessXML          = null,
            str_ErrorCode                   = null;

            XmlNode xmlNode_Act_TrgtAct     = null,
            xmlnode_RootActivityNode        = null,
            xmlnode_Act_DueDateNode         = null,
            xmlnode_SubflowProcess          = null;

            DateTime dt_TrgtActDueDate, dt_ActStartDate, dt_ActDueDate;

            XmlNode     xmlnode_BackupNode      = null;

            bool bool_IsTargetActivityEndActivity   = false, 
                 bool_IsActivityStartActivity       = false;

            double      dbl_TemplateSubflowActivityDuration     = 0;


            // Unfilled slots in the array are null. Concatenated into the XPath they become '',
            // which matches no activity, so those slots are skipped.
            for (int i_ArrayIndex = 0; i_ArrayIndex < sArr_DependantAct.Length; i_ArrayIndex++) 
            {
                str_DAct = sArr_DependantAct[i_ArrayIndex];
                xmlNode_Act_TrgtAct = ProcessActNode.SelectSingleNode("ACTIVITY[@ActivityDefinitionID='" + str_DAct + "']");
                if (xmlNode_Act_TrgtAct != null) 
                {
                    // STARTDATE and DUEDATE are created even if no target is found below. Such an
                    // activity can end up with empty date elements.
                    xmlnode_RootActivityNode = xmlNode_Act_TrgtAct.SelectSingleNode("STARTDATE");
                    if (xmlnode_RootActivityNode == null) 
                    {
                        xmlnode_RootActivityNode = ProcessActNode.OwnerDocument.CreateElement("STARTDATE");
                        xmlNode_Act_TrgtAct.AppendChild(xmlnode_RootActivityNode);
                    }


                    xmlnode_Act_DueDateNode = xmlNode_Act_TrgtAct.SelectSingleNode("DUEDATE");
                    if (xmlnode_Act_DueDateNode == null) 
                    {
                        xmlnode_Act_DueDateNode = ProcessActNode.OwnerDocument.CreateElement("DUEDATE");
                        xmlNode_Act_TrgtAct.AppendChild(xmlnode_Act_DueDateNode);
                    }

                    // An activity is still skipped if a successor is undated at this point. This
                    // can happen when that successor is itself deferred and later in the array.
                    GetActivityIDWithMinimumStartDate_Create(VisitedVertices, PrTrNode, str_DAct, out str_TargetActivityId, out dt_TrgtActDueDate);

                    if (!String.IsNullOrEmpty(str_TargetActivityId)) 
                    {
                        // The target is looked up first by an ACTIVITYID child element, then by
                        // the ActivityDefinitionID attribute that the main walk uses.
                        xmlnode_BackupNode = ProcessActNode.SelectSingleNode("ACTIVITY[ACTIVITYID='" + str_TargetActivityId + "']");
                        if (xmlnode_BackupNode == null) 
                        {
                            xmlnode_BackupNode = ProcessActNode.SelectSingleNode("ACTIVITY[@ActivityDefinitionID='" + str_TargetActivityId + "']");
                        }

                        bool_IsTargetActivityEndActivity = Convert.ToBoolean(xmlnode_BackupNode.SelectSingleNode("ENDACTIVITY").InnerText);
                        bool_IsActivityStartActivity = Convert.ToBoolean(xmlNode_Act_TrgtAct.SelectSingleNode("STARTACTIVITY").InnerText);
                        Convert.ToBoolean(xmlNode_Act_TrgtAct.SelectSingleNode("ENDACTIVITY").InnerText);

                        xmlnode_SubflowProcess = xmlNode_Act_TrgtAct.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                        // For a subflow, the nested process is recalculated recursively with the
                        // due date from the successor. Its start date becomes this activity's
                        // start date.
                        if (xmlnode_SubflowProcess != null) 
                        {
                            //if target activity is not end activity, then add 2 days
                            if ((!bool_IsTargetActivityEndActivity) && (!bool_IsActivityStartActivity)) 
                            {
                                GetStartDate((ConvertDaysToMinutes(2)).ToString(), dt_TrgtActDueDate, out dt_TrgtActDueDate);
                            }

                            str_TemplateProcessXML = xmlnode_SubflowProcess.OuterXml;
                            CalculateReverseTimeLine_Create(ref str_TemplateProcessXML,
                                dt_TrgtActDueDate, out dbl_TemplateSubflowActivityDuration,
                                out dt_ActStartDate);

                            dt_ActDueDate = dt_ActStartDate;
                            // From here on, str_ActDueDate holds a duration, not a date. The
                            // non-subflow branch does not read it.
                            str_ActDueDate = dbl_TemplateSubflowActivityDuration.ToString();
                        }
                        else 
                        {
                            //if target activity is not end activity,then add 2 days 
                            if ((!bool_IsTargetActivityEndActivity) && (!bool_IsActivityStartActivity)) 
                            {
                                GetStartDate((ConvertDaysToMinutes(2)).ToString(), dt_TrgtActDueDate, out dt_TrgtActDueDate);
                            }
                            // The activity's own stored DURATION is passed to GetStartDate as
                            // minutes.
                            GetStartDate(xmlNode_Act_TrgtAct.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION").InnerText, dt_TrgtActDueDate, out dt_ActDueDate);
                        }
                               
                        // STARTDATE gets the computed start and DUEDATE gets the successor-derived
                        // due date, in the same DAY/MONTH/YEAR form as the main walk.
                        str_ReturnValue_ErrorCode = "<DAY>" + dt_ActDueDate.Day + "</DAY><MONTH>" + dt_ActDueDate.Month + "</MONTH><YEAR>" + dt_ActDueDate.Year + "</YEAR>";
                        xmlnode_RootActivityNode.InnerXml = str_ReturnValue_ErrorCode;

                        str_ReturnValue_ErrorCode = "<DAY>" + dt_TrgtActDueDate.Day + "</DAY><MONTH>" + dt_TrgtActDueDate.Month + "</MONTH><YEAR>" + dt_TrgtActDueDate.Year + "</YEAR>";
                        xmlnode_Act_DueDateNode.InnerXml = str_ReturnValue_ErrorCode;

                        // Splices the recalculated subflow back in. The subflow check matters
                        // because str_TemplateProcessXML persists from earlier iterations.
                        if (str_TemplateProcessXML != null && xmlnode_SubflowProcess != null) 
                        {
                            xmlnode_SubflowProcess.ParentNode.InnerXml = str_TemplateProcessXML;
                        }
                    }
                }
            }
            // str_ErrorCode is not assigned anywhere in this method, so it returns null.
            return str_ErrorCode;
        }
        #endregion
    }
}
