/*
 * Builds the XML for one new activity instance. Each field is taken from the apply-transition
 * input XML first, then from the activity definition node, and otherwise from a fixed default.
 * PrepareActivityInstanceXML first validates the input, then appends fields to a StringBuilder in
 * a fixed order. It asks GetProcess for the parent process's start date and solution name when the
 * input gives no start date, computes the start and due dates, and appends relation elements built
 * by helpers such as GetActivityInformation and GetTransitionRestriction. A subflow activity
 * creates its child process. A performer that has actual resources makes the method create the
 * activity itself through an ENTITY CREATEDATA operation, after which a second builder collects
 * the rest of the output. The method returns null or an error XML, and the assembled activity XML
 * comes back through OutPutXML.
 */
#region USING DIRECTIVES

using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using Welbeza.Framework;
using Welbeza.Services.Engines;

// Welbeza Security

#endregion

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Provides Process/Activity Instance related Facilities.
    /// </summary>

    public partial class ProcessManagerClass : WelbezaBase
    {

        #region PROTECTED/PRIVATE METHODS
        #region CreateActivity SubFunctions

        #region "PrepareActivityInstanceXML"
        /// <summary>
        /// This function creates the input XML for create activity.
        /// </summary>
        /// <param name="PackageDefID">Package ID</param>
        /// <param name="ProcessDefID">Process Definition ID</param>
        /// <param name="ActivityDefID">Activity Definition ID</param>
        /// <param name="ActivityDefNode">Activity Definition Node from Process Definition XML</param>
        /// <param name="InputXMLRootNode">Input XML of Apply Transition</param>
        /// <param name="OutPutXML">output xml of the activity instance</param>
        /// <param name="ParentID">Process Instance ID</param>
        /// <param name="IsActivityCreated">To Know whether resource relation is created or not</param>
        /// <param name="IsStartOrEndActivity">To know whether this is Start Or End Activity</param>
        /// <returns>null on successful creation of activity; else error XML.</returns>
        private string PrepareActivityInstanceXML( String PackageDefID, String ProcessDefID, String ActivityDefID, XPathNavigator ActivityDefNode,	XPathNavigator InputXMLRootNode, out String OutPutXML, String ParentID , 
                                           ref Boolean IsActivityCreated, ref Boolean IsStartOrEndActivity ) 
        {
            // NodeValue is a scratch navigator that every field section below reuses. Most
            // sections reset it to null after reading a value, so no value is carried from one
            // section into the next.
            XPathNavigator NodeValue = null;
            XPathNavigator XNode = null;
            XPathNavigator ActivityNode = null, ActivityNode1 = null;
            XPathNodeIterator crsActivityChildNodes = null;
            DateTime ServerActivityStartDate, ServerActivityEndDate;

            // strStartOrEndActivity and EndOrEndActivity_XML keep the raw text of the
            // STARTACTIVITY and ENDACTIVITY flags. The due-date step and GetActivityInformation
            // read them later. ActivityID stays null until this method itself creates the activity
            // and reads the new ID back.
            string ActivityType = null, ImplementationType = null, TaskType = null,
                ActivityID = null, WorkFlowProcessXML = null,
                strStartOrEndActivity = null, EndOrEndActivity_XML = null,
                strErrorXML = null, ActivityInformation_XML = null,
                TransitionRestriction_XML = null, WebServiceXML_XML = null, WebServiceWSDL_XML = null,
                PerformerInformation_XML = null, ProcessXML = null, X = null, XML1 = null;

            ALError AlertError = null;
            XPathDocument doc_InputXML = null ; 
            StringReader sr_InputXML = null ;
            // objOM, queue and op are used only on the path where the activity is created here,
            // because the performer information holds at least one ACTUAL_RESOURCE.
            OMInterface objOM;
            OperationQueue queue;
            Operation op;
            // InputXMLInvalidFacetsSent is passed by ref to both GetActivityInformation and
            // GetTransitionRestriction, so whatever the first call sets is visible to the second.
            Boolean InputXMLInvalidFacetsSent = false;
            Boolean IsInputXMLActivityPresent = false;
            // IsInputXMLCorrect starts as true and is set only by ValidateActivity. A false result
            // returns at once, so from that point on the flag is true at every later check.
            Boolean IsInputXMLCorrect = true;

            // InputXMLForDuration receives a DAY/MONTH/YEAR fragment of the computed start date.
            // Its only use is as input to GetSubFlowInformation for subflow activities.
            StringBuilder InputXMLForDuration = new StringBuilder();
            // There are two output builders. ActivityXML_SB holds the activity XML while the
            // activity is not yet created. ActivityXML_SB1 is allocated only after this method has
            // created the activity, and later sections write to it whenever IsActivityCreated is
            // true. The final step picks one of the two by that flag.
            StringBuilder ActivityXML_SB;
            StringBuilder ActivityXML_SB1 = null;
            StringBuilder WorkFlowProcessXML_SB = new StringBuilder();

            StringReader sr_WFProcessXML;
            XPathDocument doc_WFProcessXML;
            String strSolutionName = null;

            XPathNavigator NodeValue1 = null;
            XPathNavigator RelatedFacetsNode, FacetSeriesNode ;
            XPathNodeIterator RelatedFacetsChildNodes = null;
            String sRelationshipName;
            String sFacetName;
            String sXMLRelatedFacets;
         
            // bFacetsAdded records that at least one non-series related facet was added to the
            // update XML. UpdateActivity is called for the default facets only when it is set.
            Boolean bFacetsAdded = false;

            ActivityXML_SB = new StringBuilder();

            // Input activity XML counts as present only when the root node exists and has
            // children. An empty root element is treated the same as no input.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren) 
            {
                IsInputXMLActivityPresent = true; ;
                // Before validation, the activity type and implementation type come from the
                // definition only. ValidateActivity is then given the implementation type declared
                // in the definition, not any type named in the input.
                NodeValue = (ActivityDefNode.SelectSingleNode("ACTIVITYTYPE"));
                if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value)))
                {
                    ActivityType = NodeValue.Value;
                    NodeValue = null;
                }
                else
                    ActivityType = "NONE";

                // The comparisons upper-case the value, so "None", "none" and "NONE" all count as
                // no activity type. With no activity type, ImplementationType is forced to "None".
                if (ActivityType.ToUpper() != "NONE")
                {
                    NodeValue = (ActivityDefNode.SelectSingleNode("IMPLEMENTATIONTYPE"));
                    if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value)))
                    {
                        ImplementationType = NodeValue.Value;
                        NodeValue = null;
                    }
                    else
                    {
                        ImplementationType = "None";
                    }
                }
                else
                {
                    ImplementationType = "None";
                }

                // ValidateActivity decides whether the input activity XML is acceptable for the
                // given implementation type. Its outcome controls whether any input value is used
                // below.
                IsInputXMLCorrect = ValidateActivity(InputXMLRootNode, ImplementationType);

                if (!IsInputXMLCorrect) 
                {
                    // The error carries the whole input activity XML as its detail. OutPutXML is
                    // set to null on this and every other error return.
                    AlertError = new ALError(ErrorCodes.ApplyTransitionInputActivityError,
                                        "Activity details from InputXML are not valid.",
                                        ErrorObjectType.ActivityInstance,
                                        "Entity",
                                        ErrorType.Error,
                                        null,
                                        InputXMLRootNode.OuterXml);
                    strErrorXML = AlertError.Serialize();
                    OutPutXML = null;
                    return strErrorXML;
                }
            }
            else 
                IsInputXMLActivityPresent = false;

            // From here the ACTIVITY children are appended in a fixed order: ID, name,
            // description, status, start and end flags, sequence number, dates, type fields,
            // instructions, then relations.
            ActivityXML_SB.AppendFormat("<ACTIVITY>");
            
            #region Prepare ACTIVITYID

            // ACTIVITYID is taken only from the input XML, never from the definition. If the input
            // gives none, the element is left out entirely.
            if (IsInputXMLActivityPresent) 
            {
                if (IsInputXMLCorrect) 
                {
                    NodeValue = InputXMLRootNode.SelectSingleNode("ACTIVITYID");
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                    {
                        ActivityXML_SB.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", NodeValue.Value);
                        NodeValue = null;
                    }
                }
            }
            #endregion
            
            #region Prepare ACTIVITYNAME
            // The name comes from the input, then from the definition, and falls back to the
            // literal "None". Text from either source goes through
            // ALCommon.TrimAndReplaceSpecialChars before it is formatted into the element. Since
            // invalid input has already returned, this and later sections split only on whether
            // input activity XML was given.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false)
            {
                NodeValue = InputXMLRootNode.SelectSingleNode("ACTIVITYNAME");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat( "<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value));
                    NodeValue = null;
                }
                else 
                {
                    NodeValue = (ActivityDefNode.SelectSingleNode("ACTIVITYNAME"));
                    if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value)))
                    {
                        ActivityXML_SB.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value));
                        NodeValue = null;
                    }
                    else
                        ActivityXML_SB.AppendFormat("<ACTIVITYNAME>None</ACTIVITYNAME>");                       
                }
            }
            else
            {
                // With no input activity XML, only the definition's ACTIVITYNAME is consulted,
                // with the same "None" default.
                NodeValue = (ActivityDefNode.SelectSingleNode("ACTIVITYNAME"));
                if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value)))
                {
                    ActivityXML_SB.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value));
                    NodeValue = null;
                }
                else
                    ActivityXML_SB.AppendFormat("<ACTIVITYNAME>None</ACTIVITYNAME>");                          
            }
            #endregion

            #region Prepare DESCRIPTION
            // The description follows the same order as the name: input, then definition, then
            // "None", all passed through ALCommon.TrimAndReplaceSpecialChars.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                NodeValue = InputXMLRootNode.SelectSingleNode("DESCRIPTION");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                        ActivityXML_SB.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value)); ;
                        NodeValue = null;
                }
                else 
                {
                    NodeValue = ActivityDefNode.SelectSingleNode("DESCRIPTION");
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value))
                    {
                        ActivityXML_SB.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value)); ;
                        NodeValue = null;
                    }
                    else
                        ActivityXML_SB.AppendFormat("<DESCRIPTION>None</DESCRIPTION>");
                }
            }
            else
            {
                NodeValue = ActivityDefNode.SelectSingleNode("DESCRIPTION");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value))
                {
                    ActivityXML_SB.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value)); ;
                    NodeValue = null;
                }
                else
                    ActivityXML_SB.AppendFormat("<DESCRIPTION>None</DESCRIPTION>");
            }
            #endregion

            #region Prepare STATUS
            //No need to check in activity definition XML or ACTIVITY Status

            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                // STATUS comes from the input when present and non-empty. Otherwise it is "New",
                // whether or not input XML was given.
                NodeValue = InputXMLRootNode.SelectSingleNode("STATUS");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat("<STATUS>{0}</STATUS>", NodeValue.Value);
                    NodeValue = null;
                }
                else
                {
                    ActivityXML_SB.AppendFormat("<STATUS>New</STATUS>");
                }
            }
            else 
            {
                ActivityXML_SB.AppendFormat("<STATUS>New</STATUS>");
            }
            #endregion

            #region Prepare STARTACTIVITY
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                // A STARTACTIVITY value of "true" in any letter case sets IsStartOrEndActivity.
                // The method only ever sets that ref flag to true and never clears it, so a caller
                // that passes true keeps true.
                NodeValue = InputXMLRootNode.SelectSingleNode("STARTACTIVITY");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", NodeValue.Value);
                    strStartOrEndActivity = NodeValue.Value;
                    if (strStartOrEndActivity.ToUpper() == "TRUE")
                        IsStartOrEndActivity = true;
                    NodeValue = null;
                }
                else 
                {
                    NodeValue = ActivityDefNode.SelectSingleNode("STARTACTIVITY");
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                    {
                        ActivityXML_SB.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", NodeValue.Value);
                        strStartOrEndActivity = NodeValue.Value;
                        if (strStartOrEndActivity.ToUpper() == "TRUE")
                            IsStartOrEndActivity = true;
                        NodeValue = null;
                    }
                    else 
                    {
                        // Defaulting to "False" means strStartOrEndActivity is never null after
                        // this section. The ToUpper call in the due-date step depends on that.
                        ActivityXML_SB.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", "False");
                        strStartOrEndActivity = "False";
                    }
                }
            }
            else 
            {
                NodeValue = ActivityDefNode.SelectSingleNode("STARTACTIVITY");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value))
                {
                    ActivityXML_SB.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", NodeValue.Value);
                    strStartOrEndActivity = NodeValue.Value;
                    if (strStartOrEndActivity.ToUpper() == "TRUE")
                        IsStartOrEndActivity = true;
                    NodeValue = null;
                }
                else
                {
                    ActivityXML_SB.AppendFormat("<STARTACTIVITY>{0}</STARTACTIVITY>", "False");
                    strStartOrEndActivity = "False";
                }
            }
            #endregion

            #region Prepare ENDACTIVITY
            // ENDACTIVITY is resolved like STARTACTIVITY and sets the same shared flag. A node
            // with either flag true is treated as a start-or-end activity by the subflow/task
            // section below.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                NodeValue = InputXMLRootNode.SelectSingleNode("ENDACTIVITY");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", NodeValue.Value);
                    EndOrEndActivity_XML = NodeValue.Value;
                    if (EndOrEndActivity_XML.ToUpper() == "TRUE")
                        IsStartOrEndActivity = true;
                    NodeValue = null;
                }
                else 
                {
                    NodeValue = ActivityDefNode.SelectSingleNode("ENDACTIVITY");
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                    {
                        ActivityXML_SB.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", NodeValue.Value);
                        EndOrEndActivity_XML = NodeValue.Value;
                        if (EndOrEndActivity_XML.ToUpper() == "TRUE")
                            IsStartOrEndActivity = true;
                        NodeValue = null;
                    }
                    else 
                    {
                        ActivityXML_SB.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", "False"); 
                        EndOrEndActivity_XML = "False";
                    }
                }
            }
            else 
            {
                NodeValue = ActivityDefNode.SelectSingleNode("ENDACTIVITY");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value))
                {
                    ActivityXML_SB.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", NodeValue.Value);
                    EndOrEndActivity_XML = NodeValue.Value;
                    if (EndOrEndActivity_XML.ToUpper() == "TRUE")
                        IsStartOrEndActivity = true;
                    NodeValue = null;
                } 
                else 
                {
                    ActivityXML_SB.AppendFormat("<ENDACTIVITY>{0}</ENDACTIVITY>", "False");
                    EndOrEndActivity_XML = "False";
                }
            }
            #endregion

            #region Prepare SEQUENCENUMBER
            // SEQUENCENUMBER has no default. When neither the input nor the definition gives one,
            // the element is omitted.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                NodeValue = InputXMLRootNode.SelectSingleNode("SEQUENCENUMBER");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", NodeValue.Value);
                    NodeValue = null;
                }
                else 
                {
                    NodeValue = ActivityDefNode.SelectSingleNode("SEQUENCENUMBER");
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                    {
                        ActivityXML_SB.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", NodeValue.Value);
                        NodeValue = null;
                    }
                }
            }
            else 
            {
                NodeValue = ActivityDefNode.SelectSingleNode("SEQUENCENUMBER");
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", NodeValue.Value);
                    NodeValue = null;
                }
            }
            #endregion

            #region Prepare DATE NODES
            // The start date comes from the input's STARTDATE when that node has children.
            // Otherwise the parent process is fetched and its start date is used, or today's date
            // when the process has none.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                NodeValue = InputXMLRootNode.SelectSingleNode("STARTDATE");
                if (NodeValue != null && NodeValue.HasChildren) 
                {
                    // STARTDATE must contain YEAR, MONTH and DAY children with integer text. A
                    // missing child fails on .Value. An impossible date, such as month 13, makes
                    // the DateTime constructor throw.
                    Int32 InputStartDate_YEAR = Convert.ToInt32((NodeValue.SelectSingleNode("YEAR")).Value);
                    Int32 InputStartDate_MONTH = Convert.ToInt32((NodeValue.SelectSingleNode("MONTH")).Value);
                    Int32 InputStartDate_DAY = Convert.ToInt32((NodeValue.SelectSingleNode("DAY")).Value);
                    DateTime InputStartDate = new DateTime(InputStartDate_YEAR, InputStartDate_MONTH, InputStartDate_DAY);
                    // GetStartDate turns the requested date into ServerActivityStartDate. Every
                    // branch of this region assigns it, which the DateTime usages after the region
                    // need.
                    GetStartDate( InputStartDate, out ServerActivityStartDate);
                }
                else 
                {
                    // The builder is emptied before the template is appended, so only this request
                    // XML is sent. The template names the fields wanted back: process ID, start
                    // date and solution name.
                    WorkFlowProcessXML_SB.Remove(0,WorkFlowProcessXML_SB.Length);
                    WorkFlowProcessXML_SB.Append("<WORKFLOWPROCESS>\r\n\t                                            <WORKFLOWPROCESSID/>\r\n\t                                            <STARTDATE/>\r\n                                                <SOLUTIONNAME/>\r\n                                            </WORKFLOWPROCESS>");
                    //This XML will fetch the Start Date and the Solution Name of the process which is got from the ParentID(the process instance ID)
                    
                    strErrorXML = GetProcess(Convert.ToUInt64(ParentID), null, WorkFlowProcessXML_SB.ToString(), out XML1 );
                    // ParentID must parse as an unsigned 64-bit number for Convert.ToUInt64,
                    // otherwise it throws. When GetProcess succeeds, XML1 holds the
                    // WORKFLOWPROCESS response, which is parsed here.
                    if (strErrorXML == null)
                    {
                        sr_WFProcessXML = new StringReader(XML1);
                        doc_WFProcessXML = new XPathDocument(sr_WFProcessXML);
                        ActivityNode = doc_WFProcessXML.CreateNavigator();

                		NodeValue = ActivityNode.SelectSingleNode("WORKFLOWPROCESS/STARTDATE");
                        // When the process has no structured STARTDATE, DateTime.Today is passed
                        // to GetStartDate instead.
                        if ( NodeValue != null && NodeValue.HasChildren)
                        {
                            Int32 InputStartDate_YEAR = Convert.ToInt32((NodeValue.SelectSingleNode("YEAR")).Value);
                            Int32 InputStartDate_MONTH = Convert.ToInt32((NodeValue.SelectSingleNode("MONTH")).Value);
                            Int32 InputStartDate_DAY = Convert.ToInt32((NodeValue.SelectSingleNode("DAY")).Value);
                            DateTime InputStartDate = new DateTime(InputStartDate_YEAR, InputStartDate_MONTH, InputStartDate_DAY);
                            GetStartDate( InputStartDate, out ServerActivityStartDate);
                        }
                        else
                            GetStartDate( DateTime.Today, out ServerActivityStartDate);
                       
                        // The solution name is kept for a later subflow CreateProcess call. On the
                        // path where the input supplies STARTDATE, the process is not fetched and
                        // strSolutionName stays null.
                        if ( ActivityNode.SelectSingleNode("WORKFLOWPROCESS/SOLUTIONNAME") != null)
                        {
                            strSolutionName = ActivityNode.SelectSingleNode("WORKFLOWPROCESS/SOLUTIONNAME").Value;
                        }
                    }
                    else
                    {
                        // A GetProcess failure is returned unchanged, with no output XML.
                        OutPutXML = null;
                        return strErrorXML;
                    }
                }
            }
            else 
            {
                // Without input activity XML, the parent process is always fetched. Its start
                // date, or today's date, and its solution name are used exactly as in the branch
                // above.
                WorkFlowProcessXML_SB.Remove(0, WorkFlowProcessXML_SB.Length);
                WorkFlowProcessXML_SB.Append("<WORKFLOWPROCESS>\r\n                                            <WORKFLOWPROCESSID/>\r\n                                            <STARTDATE/>\r\n                                            <SOLUTIONNAME/>\r\n                                        </WORKFLOWPROCESS>");
                //This XML will fetch the Start Date and the Solution Name of the process which is got from the ParentID(the process instance ID)
                strErrorXML = GetProcess(Convert.ToUInt64(ParentID), null,
                                        WorkFlowProcessXML_SB.ToString(), out XML1);

                // The process XML is parsed here only when GetProcess returned no error.
                if (strErrorXML == null) 
                {
                    sr_WFProcessXML = new StringReader(XML1); 
                    doc_WFProcessXML = new XPathDocument(sr_WFProcessXML);   
                    ActivityNode = doc_WFProcessXML.CreateNavigator();        

                    NodeValue = ActivityNode.SelectSingleNode("WORKFLOWPROCESS/STARTDATE");
                    if (NodeValue != null && NodeValue.HasChildren)
                    {
                        Int32 InputStartDate_YEAR = Convert.ToInt32((NodeValue.SelectSingleNode("YEAR")).Value);
                        Int32 InputStartDate_MONTH = Convert.ToInt32((NodeValue.SelectSingleNode("MONTH")).Value);
                        Int32 InputStartDate_DAY = Convert.ToInt32((NodeValue.SelectSingleNode("DAY")).Value);
                        DateTime InputStartDate = new DateTime(InputStartDate_YEAR, InputStartDate_MONTH, InputStartDate_DAY);
                        GetStartDate( InputStartDate , out ServerActivityStartDate);
                    }
                    else
                        GetStartDate( DateTime.Today, out ServerActivityStartDate);

                    if (ActivityNode.SelectSingleNode("WORKFLOWPROCESS/SOLUTIONNAME") != null)
                    {
                        strSolutionName = ActivityNode.SelectSingleNode("WORKFLOWPROCESS/SOLUTIONNAME").Value;
                    }
                }
                else
                {
                    OutPutXML = null;
                    return strErrorXML;
                }
            }

            // The format string has placeholders for day, month and year only. The extra hour,
            // minute and second arguments do not appear, so STARTDATE carries no time of day. For
            // example, 5 March 2024 gives DAY 5, MONTH 3, YEAR 2024.
            ActivityXML_SB.AppendFormat("<STARTDATE>\r\n                                                    <DAY>{0}</DAY>\r\n                                                    <MONTH>{1}</MONTH>\r\n                                                    <YEAR>{2}</YEAR>                                                   \r\n                                                </STARTDATE>",    
                                                ServerActivityStartDate.Day.ToString(),
                                                ServerActivityStartDate.Month.ToString(),
                                                ServerActivityStartDate.Year.ToString(), 
                                                ServerActivityStartDate.Hour.ToString(), 
                                                ServerActivityStartDate.Minute.ToString(), 
                                                ServerActivityStartDate.Second.ToString());

            // The same date-only fragment, without a STARTDATE wrapper, is kept for
            // GetSubFlowInformation.
            InputXMLForDuration.AppendFormat("<DAY>{0}</DAY>\r\n                                                <MONTH>{1}</MONTH>\r\n                                                <YEAR>{2}</YEAR>", 
                                                ServerActivityStartDate.Day.ToString(),
                                                ServerActivityStartDate.Month.ToString(),
                                                ServerActivityStartDate.Year.ToString(), 
                                                ServerActivityStartDate.Hour.ToString(), 
                                                ServerActivityStartDate.Minute.ToString(), 
                                                ServerActivityStartDate.Second.ToString());

            #endregion

            #region due date changes
            // overAllDuration holds the fallback duration string handed to GetDueDate when no
            // usable DURATION value is found.
            Int64 overAllDuration = 0;
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                // With input XML, the duration comes from the input's ACTIVITY_INFORMATION. An
                // empty value or the exact text "0" counts as missing, and then the two-day
                // fallback from ConvertDaysToMinutes(2) is used. On this path start and end
                // activities get that fallback too.
                NodeValue = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION"); 
                if ((NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) && NodeValue.Value != "0")
                    GetDueDate(ServerActivityStartDate, NodeValue.Value, out ServerActivityEndDate); 
                else 
                {    
                    overAllDuration = ConvertDaysToMinutes(2);

                    GetDueDate(ServerActivityStartDate, overAllDuration.ToString(), out ServerActivityEndDate);
                }                
            }
            else 
            {
                // Without input XML, the duration comes from the definition's simulation
                // information, again treating empty or "0" as missing.
                NodeValue = (ActivityDefNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION"));
   
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value) && NodeValue.Value != "0") 
                { 
                    GetDueDate(ServerActivityStartDate, NodeValue.Value, out ServerActivityEndDate);
                    NodeValue = null;
                }
                else     
                {
                    // Start and end activities get a zero duration, so their due date equals their
                    // start date. The flags prepared above default to "False" when missing.
                    if (strStartOrEndActivity.ToUpper() == "TRUE" || EndOrEndActivity_XML.ToUpper() == "TRUE")
                        overAllDuration = 0;
                    else
                        overAllDuration = ConvertDaysToMinutes(2);
                    
                    GetDueDate(ServerActivityStartDate, overAllDuration.ToString(), out ServerActivityEndDate); 
                }
            }
            #endregion

            // DUEDATE is written the same way as STARTDATE, with day, month and year only, from
            // the ServerActivityEndDate that GetDueDate produced.
            ActivityXML_SB.AppendFormat("<DUEDATE>\r\n                                                    <DAY>{0}</DAY>\r\n                                                    <MONTH>{1}</MONTH>\r\n                                                    <YEAR>{2}</YEAR>                                                    \r\n                                                </DUEDATE>",
                                                ServerActivityEndDate.Day.ToString(),
                                                ServerActivityEndDate.Month.ToString(),
                                                ServerActivityEndDate.Year.ToString(),
                                                ServerActivityEndDate.Hour.ToString(),
                                                ServerActivityEndDate.Minute.ToString(),
                                                ServerActivityEndDate.Second.ToString());

            #region Prepare ACTIVITYTYPE
            // The activity type is resolved again, this time preferring the input over the
            // definition. The result replaces the definition-only value used for validation and
            // decides whether the implementation-type fields are written.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                NodeValue = (InputXMLRootNode.SelectSingleNode("ACTIVITYTYPE"));
                if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value))) 
                {
                    ActivityType = NodeValue.Value;
                    ActivityXML_SB.AppendFormat("<ACTIVITYTYPE>{0}</ACTIVITYTYPE>", ActivityType);
                    NodeValue = null;
                }
                else 
                {
                    NodeValue = ActivityDefNode.SelectSingleNode("ACTIVITYTYPE");
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                    {
                        ActivityType = NodeValue.Value;
                        ActivityXML_SB.AppendFormat("<ACTIVITYTYPE>{0}</ACTIVITYTYPE>", ActivityType);
                        NodeValue = null;
                    }
                    else 
                    {
                        ActivityType = "None";
                        ActivityXML_SB.Append("<ACTIVITYTYPE>None</ACTIVITYTYPE>");
                    }
                }
            }
            else 
            {
                NodeValue = ActivityDefNode.SelectSingleNode("ACTIVITYTYPE");
                if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value))) 
                {
                    ActivityType = NodeValue.Value;
                    ActivityXML_SB.AppendFormat("<ACTIVITYTYPE>{0}</ACTIVITYTYPE>", ActivityType);
                    NodeValue = null;
                }
                else 
                {
                    ActivityType = "None";
                    ActivityXML_SB.Append("<ACTIVITYTYPE>None</ACTIVITYTYPE>");
                }
            }
            #endregion

            #region Prepare others
            // When the resolved type is "NONE" in any case, no IMPLEMENTATIONTYPE or TASKTYPE
            // element is written. ImplementationType then keeps the value set before validation,
            // which is null when no input XML was given.
            if (ActivityType.ToUpper() != "NONE") 
            {
                #region Prepare IMPLEMENTATIONTYPE
                // IMPLEMENTATIONTYPE is resolved in the usual order: input, then definition, then
                // "None". It replaces ImplementationType for the subflow/task decision below.
                if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
                {
                    NodeValue = InputXMLRootNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                    if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value))) 
                    {
                        ImplementationType = NodeValue.Value;
                        ActivityXML_SB.AppendFormat("<IMPLEMENTATIONTYPE>{0}</IMPLEMENTATIONTYPE>", ImplementationType);
                        NodeValue = null;
                    }
                    else 
                    {
                        NodeValue = ActivityDefNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                        if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                        {
                            ImplementationType = NodeValue.Value;
                            ActivityXML_SB.AppendFormat("<IMPLEMENTATIONTYPE>{0}</IMPLEMENTATIONTYPE>", ImplementationType);
                            NodeValue = null;
                        }
                        else 
                        {
                            ImplementationType = "None";
                            ActivityXML_SB.Append("<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>");
                        }
                    }
                }
                else 
                {
                    NodeValue = ActivityDefNode.SelectSingleNode("IMPLEMENTATIONTYPE");
                    if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value))) 
                    {
                        ImplementationType = NodeValue.Value;
                        ActivityXML_SB.AppendFormat("<IMPLEMENTATIONTYPE>{0}</IMPLEMENTATIONTYPE>", ImplementationType);
                        NodeValue = null;
                    }
                    else 
                    {
                        ImplementationType = "None";
                        ActivityXML_SB.Append("<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>");
                    }
                }
                #endregion																									 

                #region Prepare TASK TYPE
                // TASKTYPE is written only for the TASK implementation type, matched in any letter
                // case, and defaults to "None".
                if (ImplementationType.ToUpper() == "TASK") 
                {
                    if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
                    {
                        NodeValue = InputXMLRootNode.SelectSingleNode("TASKTYPE");
                        if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                        {
                            ActivityXML_SB.AppendFormat("<TASKTYPE>{0}</TASKTYPE>", NodeValue.Value);
                            NodeValue = null;
                        }
                        else 
                        {
                            NodeValue = ActivityDefNode.SelectSingleNode("TASKTYPE");
                            if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                            {
                                ActivityXML_SB.AppendFormat("<TASKTYPE>{0}</TASKTYPE>", NodeValue.Value);
                                NodeValue = null;
                            }
                            else 
                            {
                                ActivityXML_SB.Append("<TASKTYPE>None</TASKTYPE>");
                            }
                        }
                    }
                    else 
                    {
                        NodeValue = ActivityDefNode.SelectSingleNode("TASKTYPE");
                        if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                        {
                            ActivityXML_SB.AppendFormat("<TASKTYPE>{0}</TASKTYPE>", NodeValue.Value);
                            NodeValue = null;
                        }
                        else 
                        {
                            ActivityXML_SB.Append("<TASKTYPE>None</TASKTYPE>");
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Prepare INSTRUCTIONS
            // INSTRUCTIONS come from the input's INSTRUCTIONS node when it is non-empty. Otherwise
            // they come from the definition's extended attribute named "Instructions". If neither
            // exists, the element is omitted.
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                NodeValue = (InputXMLRootNode.SelectSingleNode("INSTRUCTIONS"));
                if (NodeValue != null && !(String.IsNullOrEmpty(NodeValue.Value))) 
                {
                    ActivityXML_SB.AppendFormat("<INSTRUCTIONS>{0}</INSTRUCTIONS>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.Value));
                    NodeValue = null;
                }
                else 
                {
                    // The EXTENDEDATTRIBUTE element's Value is the text of all its descendants, so
                    // the non-empty test passes when any child has text. The written value is then
                    // read from its VALUE child specifically.
                    NodeValue = (ActivityDefNode.SelectSingleNode("ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='Instructions']"));
                    if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                    {
                        ActivityXML_SB.AppendFormat("<INSTRUCTIONS>{0}</INSTRUCTIONS>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.SelectSingleNode("VALUE").Value));
                        NodeValue = null;
                    }
                }
            }
            else 
            {
                // On this path the instruction text is also passed through TrimAndReplaceSpecialChars,
                // as on the input path above.
                NodeValue = (ActivityDefNode.SelectSingleNode("ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='Instructions']"));
                if (NodeValue != null && !string.IsNullOrEmpty(NodeValue.Value)) 
                {
                    ActivityXML_SB.AppendFormat("<INSTRUCTIONS>{0}</INSTRUCTIONS>", ALCommon.TrimAndReplaceSpecialChars(NodeValue.SelectSingleNode("VALUE").Value));
                    NodeValue = null;
                }
            }
            #endregion

            #region Activity_ACTIVITYINFORMATION Relation
            // GetActivityInformation gets the package, process and activity IDs, both nodes and
            // the raw start/end flag text, and returns the inner fragment or an error.
            // InputXMLInvalidFacetsSent is shared with GetTransitionRestriction through ref.
            strErrorXML = GetActivityInformation(PackageDefID, ProcessDefID,
                                ActivityDefID, ActivityDefNode, InputXMLRootNode,
                                strStartOrEndActivity, EndOrEndActivity_XML,
                                out ActivityInformation_XML, ref InputXMLInvalidFacetsSent);
            if (strErrorXML == null) 
            {
                if (!(String.IsNullOrEmpty(ActivityInformation_XML))) 
                {
                    // A non-empty fragment is wrapped in an ACTIVITY_INFORMATION element marked
                    // TYPE='RELATION'. An empty result adds nothing.
                    ActivityXML_SB.Append("<ACTIVITY_INFORMATION TYPE='RELATION'>");
                    ActivityXML_SB.Append(ActivityInformation_XML);
                    ActivityXML_SB.Append("</ACTIVITY_INFORMATION>");
                }
            }
            else 
            {
                OutPutXML = null;
                return strErrorXML;
            }
            #endregion

            #region TransitionRestrictions
            // Transition restrictions follow the same pattern: any error returns at once, and a
            // non-empty fragment gets a TRANSITIONRESTRICTIONSFORACTIVITY relation wrapper.
            strErrorXML = GetTransitionRestriction(ActivityDefNode, InputXMLRootNode, out TransitionRestriction_XML,
                                                ref InputXMLInvalidFacetsSent);
            if (strErrorXML == null) 
            {
                if (!(String.IsNullOrEmpty(TransitionRestriction_XML))) 
                {
                    ActivityXML_SB.Append("<TRANSITIONRESTRICTIONSFORACTIVITY TYPE='RELATION'>");
                    ActivityXML_SB.Append(TransitionRestriction_XML);
                    ActivityXML_SB.Append("</TRANSITIONRESTRICTIONSFORACTIVITY>");
                }
            }
            else 
            {
                OutPutXML = null;
                return strErrorXML; 
            }
            #endregion

            #region Relation with PROCESS
            // The parent process instance ID is written as the PROCESS_ACTIVITY relation. A null
            // ParentID is reported as an error that carries the definition node text.
            if (ParentID != null) 
            {
                ActivityXML_SB.AppendFormat("<PROCESS_ACTIVITY TYPE='RELATION'>{0}</PROCESS_ACTIVITY>", ParentID);
            }
            else 
            {
                AlertError = new ALError(ErrorCodes.ApplyTransitionInputActivityError,
                                        "Parent Process Instance ID not given.",
                                        ErrorObjectType.ActivityInstance,
                                        "Entity",
                                        ErrorType.Error,
                                        null,
                                        ActivityDefNode.ToString());
                strErrorXML = AlertError.Serialize();
                OutPutXML = null;
                return strErrorXML;
            }
            #endregion

            #region SubFlowTaskXMLCreation
            // This section runs only when ImplementationType is non-empty. A subflow creates a
            // child process. Any other activity that is not a start or end activity gets
            // web-service information or performer resources.
            if (!string.IsNullOrEmpty(ImplementationType))
            {
                if (ImplementationType.ToUpper() == "SUBFLOW") 
                {
                    // GetSubFlowInformation writes new values into PackageDefID and ProcessDefID.
                    // After this call, those parameters name the subflow's package and process
                    // definition, not the current process's.
                    strErrorXML = GetSubFlowInformation(ActivityDefNode, InputXMLRootNode, InputXMLForDuration.ToString(),
                                                        out PackageDefID, out ProcessDefID, out ProcessXML);
                    if (strErrorXML == null) 
                    {
                        // When no subflow process definition ID comes back, no child process is
                        // created and no SUBFLOWACTIVITY relation is added. This is not treated as
                        // an error.
                        if (ProcessDefID != null) 
                        {
                            // If the solution name was not obtained from the earlier GetProcess
                            // call, it is looked up from ParentID here, before the child process
                            // is created.
                            if (string.IsNullOrEmpty(strSolutionName))
                                strSolutionName = GetProcessSolutionName(ParentID);
                            // CreateProcess gets ProcessXML by ref, and that string is parsed
                            // afterwards as the created child process.
                            strErrorXML = CreateProcess(PackageDefID, ProcessDefID, true, false, strSolutionName, ref ProcessXML);
                            if (strErrorXML == null) 
                            {
                                sr_InputXML = new StringReader(ProcessXML);
                                doc_InputXML = new XPathDocument(sr_InputXML);
                                XNode = doc_InputXML.CreateNavigator();
                                // The created WORKFLOWPROCESS element is embedded whole, only when
                                // it has children, inside a SUBFLOWACTIVITY relation.
                                ActivityNode1 = XNode.SelectSingleNode("WORKFLOWPROCESS");
                                if (ActivityNode1 != null && ActivityNode1.HasChildren) 
                                {
                                    ActivityXML_SB.Append("<SUBFLOWACTIVITY TYPE='RELATION'>");
                                    ActivityXML_SB.Append(ActivityNode1.OuterXml);
                                    ActivityXML_SB.Append("</SUBFLOWACTIVITY>");
                                }
                            }
                            else 
                            {
                                OutPutXML = null;
                                return strErrorXML; 
                            }
                        }
                    }
                    else 
                    {
                        OutPutXML = null;
                        return strErrorXML; 
                    }
                }
                else if (!IsStartOrEndActivity)
                {
                    // TASKTYPE is read here from the definition only, even when the input supplied
                    // a different TASKTYPE for the TASKTYPE element above.
                    NodeValue = ActivityDefNode.SelectSingleNode("TASKTYPE");
                    if (NodeValue != null)
                        TaskType = NodeValue.Value;

                    // TASKSERVICE is matched in any letter case. Such a task gets web-service and
                    // WSDL XML and no performer resources.
                    if (!string.IsNullOrEmpty(TaskType) && TaskType.ToUpper() == "TASKSERVICE") 
                    {
                        // We need to create the webservice XML & Create WSDL XML
                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                                        "Process Manager (PrepareWebServiceInfoXML):- Before PrepareWebServiceInfoXML In Create Activity() function.");

                        // PrepareWebServiceInfoXML produces two fragments. The calls on both sides
                        // of it only write log lines that bracket the call.
                        strErrorXML = PrepareWebServiceInfoXML(ActivityDefNode, InputXMLRootNode, out WebServiceXML_XML, out WebServiceWSDL_XML);

                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                                        "Process Manager (PrepareWebServiceInfoXML):- After PrepareWebServiceInfoXML In Create Activity() function.");
                        // Success requires an empty error together with two non-empty fragments.
                        // Otherwise the method returns with OutPutXML null, returning whatever
                        // strErrorXML holds.
                        if (string.IsNullOrEmpty(strErrorXML) && !string.IsNullOrEmpty(WebServiceXML_XML) && !string.IsNullOrEmpty(WebServiceWSDL_XML))
                        {
                            // The web service XML is ready before creating the process instance
                            ActivityXML_SB.Append("<ACTIVITY_WEBSERVICE TYPE='RELATION'>" + WebServiceXML_XML + "</ACTIVITY_WEBSERVICE>");
                            ActivityXML_SB.Append("<ACTIVITY_WSDL TYPE='RELATION'>" + WebServiceWSDL_XML + "</ACTIVITY_WSDL>");
                        }
                        else
                        {
                            OutPutXML = null;
                            return strErrorXML;
                        }
                    }
                    else 
                    {
                        // Since at the time of Create Process we may not have the Activity Id available with us
                        // Therefore , we need to send the Activity Start Date & End Date information separately
                        strErrorXML = GetPerformerInformation(ActivityDefNode, InputXMLRootNode, out PerformerInformation_XML,
                                                            ServerActivityStartDate, ServerActivityEndDate);
                        // Performer information is built using the computed start and due dates.
                        // Any error returns at once. Empty or null performer XML adds no resource
                        // relation.
                        if (strErrorXML == null)
                        {
                            if (PerformerInformation_XML != null && PerformerInformation_XML != "") 
                            {
                                // The performer fragment is wrapped as an ACTIVITY_RESOURCE
                                // relation and parsed, so it can be searched for ACTUAL_RESOURCE
                                // entries.
                                StringBuilder XML2 = new StringBuilder();
                                XML2.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>");
                                XML2.Append(PerformerInformation_XML);
                                XML2.Append("</ACTIVITY_RESOURCE>");

                                StringReader StringReader1 = new StringReader(XML2.ToString());
                                XPathDocument ActivityInformationNav = new XPathDocument(StringReader1);
                                XPathNavigator ActivityInformationNodes1 = ActivityInformationNav.CreateNavigator();

                                // When any ACTUAL_RESOURCE exists, the activity is created here so
                                // that resources can be linked to a real ActivityID. With none,
                                // the wrapped fragment is simply appended to the uncreated
                                // activity XML.
                                XPathNodeIterator xpathNodeItForOverallOutPutXML = ActivityInformationNodes1.Select("descendant::ACTUAL_RESOURCE");                                
                                if (xpathNodeItForOverallOutPutXML.Count > 0)
                                {
                                    // The activity XML is closed at this point and sent as the
                                    // INPUTXML parameter of an ENTITY CREATEDATA operation.
                                    // Everything appended so far is what gets created.
                                    ActivityXML_SB.Append("</ACTIVITY>");
                                    queue = new OperationQueue(true);
                                    op = new Operation("ENTITY", "CREATEDATA");
                                    op.AddParameter("INPUTXML", ActivityXML_SB.ToString());
                                    queue.AddOperation(op);
                                    X = queue.Xml;
                                    objOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                                    // X is passed by ref. After Execute it is read as the response
                                    // holding the created activity. A non-null result is turned
                                    // into an error XML through PrepareErrorXML.
                                    strErrorXML = objOM.Execute(ref X);
                                    if (strErrorXML != null)
                                    {
                                        strErrorXML = PrepareErrorXML(strErrorXML, ErrorCodes.ApplyTransitionInputActivityError, ErrorObjectType.ActivityInstance);
                                        OutPutXML = null;
                                        return strErrorXML;
                                    }
                                    // From here IsActivityCreated is true. The later sections send
                                    // their relations as updates to ActivityID and copy the
                                    // results into ActivityXML_SB1, not ActivityXML_SB.
                                    OutPutXML = X;
                                    IsActivityCreated = true;

                                    StringReader1 = new StringReader(X);
                                    XPathDocument CreatedActivityDoc = new XPathDocument(StringReader1);
                                    XPathNavigator CreatedActivityNode = CreatedActivityDoc.CreateNavigator();
                                    // The new activity's ID is the first ACTIVITYID found anywhere
                                    // in the response. ActivityXML_SB1 is allocated only inside
                                    // this branch.
                                    XPathNavigator ActivityIDNode = CreatedActivityNode.SelectSingleNode("descendant::ACTIVITYID");
                                    if (ActivityIDNode != null) 
                                    {
                                        ActivityID = ActivityIDNode.Value;
                                        // CreateResources receives the wrapped performer XML and
                                        // the new ActivityID, and replaces
                                        // PerformerInformation_XML with its own result.
                                        strErrorXML = CreateResources(XML2.ToString(), ActivityID, out PerformerInformation_XML);
                                        if (strErrorXML == null)
                                        {
                                            // The output restarts from the created activity's
                                            // inner XML, followed by the resource relation that
                                            // CreateResources returned. The closing tag is
                                            // appended at the end of the method.
                                            ActivityXML_SB1 = new StringBuilder();
                                            sr_InputXML = new StringReader(OutPutXML);
                                            doc_InputXML = new XPathDocument(sr_InputXML);
                                            ActivityNode = doc_InputXML.CreateNavigator();
                                            ActivityNode1 = ActivityNode.SelectSingleNode("descendant::ACTIVITY");
                                            ActivityXML_SB1.Append("<ACTIVITY>");
                                            ActivityXML_SB1.Append(ActivityNode1.InnerXml);
                                            ActivityXML_SB1.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>");
                                            ActivityXML_SB1.Append(PerformerInformation_XML);
                                            ActivityXML_SB1.Append("</ACTIVITY_RESOURCE>");
                                        }
                                        else
                                        {
                                            OutPutXML = null;
                                            return strErrorXML;
                                        }
                                    }
                                }
                                else
                                    ActivityXML_SB.Append(XML2.ToString());
                            }
                        } 
                        else
                        {
                            OutPutXML = null;
                            return strErrorXML;
                        }
                    }
                }
            }
            #endregion

            #region ACTIVITY_ACTIVITYCONTRIBUTORS Relation

            // Contributors are processed only when input XML was given. For a created activity
            // they are saved through UpdateActivityContributor. Otherwise they are copied into the
            // activity XML as they stand.
            if (IsInputXMLActivityPresent)
            {
                if (IsInputXMLCorrect && InputXMLRootNode.HasChildren)
                {
                    NodeValue1 = InputXMLRootNode.SelectSingleNode("ACTIVITY_CONTRIBUTOR");
                    if (NodeValue1 != null)
                    {
                        if (IsActivityCreated)
                        {
                            // A failure here does not return at once. strErrorXML holds it and is
                            // returned at the end of the method unless a later step assigns it
                            // again. The contributor XML is copied only on success.
                            strErrorXML = UpdateActivityContributor(ActivityID, NodeValue1);
                            if (string.IsNullOrEmpty(strErrorXML))
                            {
                                ActivityXML_SB1.Append(NodeValue1.OuterXml);
                            }
                        }
                        else
                            ActivityXML_SB.Append(NodeValue1.OuterXml);

                        // DeleteSelf removes the node from the caller's input tree, so the
                        // relation scan below cannot copy it a second time. This requires the
                        // input navigator to be editable. A read-only navigator, such as one from
                        // XPathDocument, throws NotSupportedException.
                        NodeValue1.DeleteSelf();
                    }
                }
            }

            #endregion
            #region ACTIVITY_ACTIVITYRESPONSE Relation
            // Responses follow the contributor pattern: UpdateActivityResponse for a created
            // activity, a direct copy otherwise, then removal from the input tree.
            if (IsInputXMLActivityPresent) 
            {
                if (IsInputXMLCorrect && InputXMLRootNode.HasChildren) 
                {
                    NodeValue1 = InputXMLRootNode.SelectSingleNode("ACTIVITY_RESPONSE");
                    if (NodeValue1 != null) 
                    {
                        if (IsActivityCreated) 
                        {
                            strErrorXML = UpdateActivityResponse(ActivityID, NodeValue1);
                            if (string.IsNullOrEmpty(strErrorXML)) 
                            {
                                ActivityXML_SB1.Append(NodeValue1.OuterXml);
                            }
                        }
                        else
                            ActivityXML_SB.Append(NodeValue1.OuterXml);
                        
                        NodeValue1.DeleteSelf();
                    }
                }
            }
            #endregion
            #region ADDITIONAL RELATION
            if (IsInputXMLActivityPresent && IsInputXMLCorrect != false) 
            {
                if (InputXMLRootNode.HasChildren) 
                {
                    // The query selects every direct child of the input activity whose TYPE
                    // attribute is exactly "RELATION". Text nodes have no attributes, so only
                    // elements match.
                    crsActivityChildNodes = InputXMLRootNode.Select("child::node()[@TYPE='RELATION']");
                    if (crsActivityChildNodes.Count > 0)
                    {
                        if (IsActivityCreated)
                        {
                            // For a created activity, all input relations are sent in one
                            // UpdateAdditionalFacets call. The ACTIVITY that comes back is parsed,
                            // and its relation children are copied into the output. A success with
                            // an empty result adds nothing.
                            strErrorXML = UpdateAdditionalFacets(ActivityID, InputXMLRootNode, out WorkFlowProcessXML);
                            if (string.IsNullOrEmpty(strErrorXML) && !string.IsNullOrEmpty(WorkFlowProcessXML))
                            {
                                sr_InputXML = null;
                                doc_InputXML = null;
                                sr_InputXML = new StringReader(WorkFlowProcessXML);
                                doc_InputXML = new XPathDocument( sr_InputXML );

                                ActivityNode = doc_InputXML.CreateNavigator();
                                ActivityNode = ActivityNode.SelectSingleNode("ACTIVITY");
                                // Each relation is written again with only TYPE='RELATION' as its
                                // attribute, so any other attributes on the relation element are
                                // not kept.
                                crsActivityChildNodes = ActivityNode.Select("child::node()[@TYPE='RELATION']");
                                while (crsActivityChildNodes.MoveNext()) 
                                {
                                    NodeValue = crsActivityChildNodes.Current;
                                    ActivityXML_SB1.AppendFormat("<{0} TYPE='RELATION'>", NodeValue.Name);
                                    ActivityXML_SB1.AppendFormat("{0}", NodeValue.InnerXml);
                                    ActivityXML_SB1.AppendFormat("</{0}>", NodeValue.Name);
                                }
                            }
                            else if (!string.IsNullOrEmpty(strErrorXML))
                            {
                                OutPutXML = null;
                                return strErrorXML;
                            }
                        }
                        else 
                        {
                            // When the activity is not created, the input relations are copied
                            // directly into the pending activity XML with the same rewrite.
                            while (crsActivityChildNodes.MoveNext()) 
                            {
                                NodeValue = crsActivityChildNodes.Current;
                                ActivityXML_SB.AppendFormat("<{0} TYPE='RELATION'>", NodeValue.Name);
                                ActivityXML_SB.AppendFormat("{0}", NodeValue.InnerXml);
                                ActivityXML_SB.AppendFormat("</{0}>", NodeValue.Name);
                            }
                        }
                    }
                    else if (IsInputXMLCorrect) 
                    {
                        //If Process is overriden with out the related facets
                        //related facets are defined at the activity level
                        if (IsActivityCreated)
                        {
                            //================For resolving the Hardcoding of RelatedFacets ==============================
                            RelatedFacetsNode = ActivityDefNode.SelectSingleNode("ACTIVITY_RELATEDFACETS");
                            // Input XML that has no relations falls back to the related facets
                            // defined on the activity definition. A created activity gets them
                            // through an UpdateActivity call addressed by its ActivityID.
                            if (RelatedFacetsNode != null && RelatedFacetsNode.HasChildren)
                            {
                                sXMLRelatedFacets = "<ACTIVITY><ACTIVITYID>" + ActivityID + "</ACTIVITYID>";
                                RelatedFacetsChildNodes = RelatedFacetsNode.Select("FACET");
                                while (RelatedFacetsChildNodes.MoveNext())
                                {
                                    sRelationshipName = RelatedFacetsChildNodes.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                                    sFacetName = RelatedFacetsChildNodes.Current.SelectSingleNode("FACETTYPENAME").Value;
                                    FacetSeriesNode = RelatedFacetsChildNodes.Current.SelectSingleNode("ISFACETSERIES");
                                    // A facet is skipped only when ISFACETSERIES is present and
                                    // says "true" in any case. A missing flag counts as not a
                                    // series. Each FACET must contain RELATIONSHIPNAME and
                                    // FACETTYPENAME, or .Value fails.
                                    if (FacetSeriesNode != null && FacetSeriesNode.Value.ToUpper() != "TRUE" ||
                                        FacetSeriesNode == null)
                                    {
                                        // For example, RELATIONSHIPNAME "A_B" with FACETTYPENAME
                                        // "B" adds <A_B TYPE='RELATION'><B/></A_B>, an empty facet
                                        // of that type under the relation.
                                        sXMLRelatedFacets = sXMLRelatedFacets + "<" + sRelationshipName + " TYPE='RELATION'>" + "<" + sFacetName + "/>" + "</" + sRelationshipName + ">";
                                        bFacetsAdded = true;
                                    }
                                }
                                sXMLRelatedFacets = sXMLRelatedFacets + "</ACTIVITY>";
                                if (bFacetsAdded == true)
                                {
                                    // After UpdateActivity, the ref string is parsed as the
                                    // updated activity. A failure is kept in strErrorXML and not
                                    // returned at once.
                                    strErrorXML = UpdateActivity(ref sXMLRelatedFacets, true, false, false, false);
                                    if (strErrorXML == null)
                                    {
                                        sr_InputXML = null;
                                        doc_InputXML = null;
                                        sr_InputXML = new StringReader(sXMLRelatedFacets);
                                        doc_InputXML = new XPathDocument(sr_InputXML);

                                        ActivityNode = doc_InputXML.CreateNavigator();
                                        ActivityNode = ActivityNode.SelectSingleNode("descendant::ACTIVITY");
                                        // The result is matched with TYPE written either
                                        // "RELATION" or "Relation", and every copy is written back
                                        // with "RELATION".
                                        crsActivityChildNodes = ActivityNode.Select("child::node()[@TYPE='RELATION'or @TYPE='Relation']");
                                        while (crsActivityChildNodes.MoveNext())
                                        {
                                            NodeValue = crsActivityChildNodes.Current;
                                            ActivityXML_SB1.AppendFormat("<{0} TYPE='RELATION'>", NodeValue.Name);
                                            ActivityXML_SB1.AppendFormat("{0}", NodeValue.InnerXml);
                                            ActivityXML_SB1.AppendFormat("</{0}>", NodeValue.Name);
                                        }
                                    }
                                }
                            }
                            //==============================================================================================
                        }
                        else 
                        {
                            // When the activity is not created, the default facet relations are
                            // appended directly to the pending activity XML, with the same series
                            // filter.
                            RelatedFacetsNode = ActivityDefNode.SelectSingleNode("ACTIVITY_RELATEDFACETS");
                            if (RelatedFacetsNode != null && RelatedFacetsNode.HasChildren)
                            {
                                
                                RelatedFacetsChildNodes = RelatedFacetsNode.Select("FACET");
                                while (RelatedFacetsChildNodes.MoveNext())
                                {
                                    sRelationshipName = RelatedFacetsChildNodes.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                                    sFacetName = RelatedFacetsChildNodes.Current.SelectSingleNode("FACETTYPENAME").Value;
                                    FacetSeriesNode = RelatedFacetsChildNodes.Current.SelectSingleNode("ISFACETSERIES");
                                    if (FacetSeriesNode != null && FacetSeriesNode.Value.ToUpper() != "TRUE" ||
                                        FacetSeriesNode == null)
                                    {
                                        // Only names from the definition are inserted, and the
                                        // facet element is left empty, as on the created path.
                                        ActivityXML_SB.AppendFormat("<{0} TYPE='RELATION'><{1}/></{0}>", sRelationshipName, sFacetName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (IsInputXMLCorrect) 
            {
                //================For resolving the Hardcoding of RelatedFacets ==============================
                RelatedFacetsNode = ActivityDefNode.SelectSingleNode("ACTIVITY_RELATEDFACETS");
                // This branch runs when no input activity XML was given. It merges both cases:
                // facets go into an update XML when the activity was created, and into the pending
                // activity XML otherwise.
                if (RelatedFacetsNode != null && RelatedFacetsNode.HasChildren)
                {
                    sXMLRelatedFacets = "<ACTIVITY><ACTIVITYID>" + ActivityID + "</ACTIVITYID>";
                    RelatedFacetsChildNodes = RelatedFacetsNode.Select("FACET");
                    while (RelatedFacetsChildNodes.MoveNext())
                    {
                        sRelationshipName = RelatedFacetsChildNodes.Current.SelectSingleNode("RELATIONSHIPNAME").Value;
                        sFacetName = RelatedFacetsChildNodes.Current.SelectSingleNode("FACETTYPENAME").Value;
                        FacetSeriesNode = RelatedFacetsChildNodes.Current.SelectSingleNode("ISFACETSERIES");
                        // The test is written in the opposite order from the sections above, but
                        // it keeps the same rule: a facet is used unless ISFACETSERIES is "true".
                        if (FacetSeriesNode == null || FacetSeriesNode != null && FacetSeriesNode.Value.ToUpper() != "TRUE")
                        {
                            if (IsActivityCreated)
                            {
                                sXMLRelatedFacets = sXMLRelatedFacets + "<" + sRelationshipName + " TYPE='RELATION'>" + "<" + sFacetName + "/>" + "</" + sRelationshipName + ">";
                                bFacetsAdded = true;
                            }
                            else
                                ActivityXML_SB.AppendFormat("<{0} TYPE='RELATION'><{1}/></{0}>", sRelationshipName, sFacetName);
                        }
                    }
                    // UpdateActivity is called only for a created activity and only when at least
                    // one non-series facet was collected. The returned relations are then copied
                    // into ActivityXML_SB1.
                    if (IsActivityCreated && bFacetsAdded)
                    {
                        sXMLRelatedFacets = sXMLRelatedFacets + "</ACTIVITY>";
                        strErrorXML = UpdateActivity(ref sXMLRelatedFacets, true, false, false, false);
                        if (strErrorXML == null)
                        {
                            sr_InputXML = new StringReader(sXMLRelatedFacets);
                            doc_InputXML = new XPathDocument(sr_InputXML);
                            ActivityNode = doc_InputXML.CreateNavigator();
                            ActivityNode = ActivityNode.SelectSingleNode("descendant::ACTIVITY");
                            crsActivityChildNodes = ActivityNode.Select("child::node()[@TYPE='RELATION'or @TYPE='Relation']");
                            while (crsActivityChildNodes.MoveNext())
                            {
                                NodeValue = crsActivityChildNodes.Current;
                                ActivityXML_SB1.AppendFormat("<{0} TYPE='RELATION'>", NodeValue.Name);
                                ActivityXML_SB1.AppendFormat("{0}", NodeValue.InnerXml);
                                ActivityXML_SB1.AppendFormat("</{0}>", NodeValue.Name);
                            }
                        }
                    }
                }
            }
            #endregion

            // The builder that is closed and returned depends on IsActivityCreated. For a created
            // activity, the output is the activity as stored plus the updates applied above.
            // Otherwise it is the complete XML built for creation.
            if (IsActivityCreated == true) 
            {
                ActivityXML_SB1.Append("</ACTIVITY>");
                OutPutXML = ActivityXML_SB1.ToString();
            }
            else 
            {
                ActivityXML_SB.Append("</ACTIVITY>");
                OutPutXML = ActivityXML_SB.ToString();
            }

            // strErrorXML is null when every step succeeded. It can also hold a failure from a
            // contributor, response or facet update that did not stop the method, so a non-null
            // result can come back together with a non-null OutPutXML.
            return strErrorXML;
        }
        #endregion
        #endregion
        #endregion
    }
}
