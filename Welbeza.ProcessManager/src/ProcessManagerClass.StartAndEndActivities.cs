/*
 * Creates activity instances for a running process from its process definition document and
 * records how each definition ID maps to a new instance ID. BFS_ForCreateProcess handles one
 * activity definition per call. Start and end activities are built by CreateStartOrEndActivity and
 * PrepareActivityXML and stored through an ENTITY CREATEDATA operation. Other activities go
 * through CreateActivity, using either an ACTIVITY element from an input document or default XML.
 * After each creation, ReplaceActivityIds rewrites the shared transition document with the
 * instance ID, adds the activity to the shared output document and records the ID pair.
 * CreateStartAndEndActivity instead builds a start activity, an end activity and the transition
 * between them, and stores all three in one transactional batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework;
using System.IO;
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass:WelbezaBase
    {
        #region PRIVATE METHODS

        /// <summary>
        /// Returns null, or the empty string after a successful start or end activity, when the
        /// activity was created or skipped; any other string is the error XML from the first
        /// failing step, returned at once. The passed object is both input and output: it supplies
        /// the definition document, IDs, sequence number and start date, and it receives
        /// ActivityInstanceID and ActivityInstanceXML. It must be a CreateActivityOnThread. Each
        /// activity that gets created is first added to TestActivitiesToCreate under its sequence
        /// number.
        /// </summary>
        private string BFS_ForCreateProcess(object passedData)
        {
            OMInterface omInterface = null;
            string InputXML = null;
            XmlDocument xdoc_Process = null;
            XPathDocument InstanceDoc = null;
            XPathNavigator XPDLProcessNavigator = null;
            StringBuilder sXMLInput = null;
            string TransactionReturnXML = null;
            XPathNavigator nav_Process_Node;
            XPathNavigator ActivityInstanceNode = null;
            XPathNodeIterator ActivityInstanceNodes = null;
            string StartActivity;
            string EndActivity;
            string sReturnXML;
            string ActivityDefinitionID;
            string sActivityInstanceID, sActivityInstanceXML;
            string Instantiation = null;
            // Starts true, so paths that never call ValidateActivityForTransitionRestrictions
            // create the activity without any check.
            bool ValidateCreateTransition = true;
            string sInstanceXML = null;
            string InstanceXML;
            XmlNode sStartDate, xActivityElement, xSequenceNumberElement;
            StringReader rdr_Stream = null;
            string strActivityDuration;
            // A running total kept only for this call; it adds the durations of ordinary
            // activities, not start or end ones.
            int ActivityDurationTotal = 0;

            // The same object is used as the lock for its shared collections, so every thread
            // working with this instance must lock on it too.
            CreateActivityOnThread TestActivityObj = passedData as CreateActivityOnThread;

            // The connection carries this instance's user, language and tenant; only the start/end
            // branch calls it directly.
            omInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            xdoc_Process = new XmlDocument();
            sXMLInput = new StringBuilder(5000);

            // In the definition document an activity is matched by its ACTIVITYID child element
            // under PROCESS_ACTIVITY.
            XPDLProcessNavigator = TestActivityObj.XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + TestActivityObj.ActivityDefinitionID + "']");

            // Both flags are read as text and later compared in upper case, so "True", "TRUE" and
            // "true" all count.
            StartActivity = XPDLProcessNavigator.SelectSingleNode("STARTACTIVITY").Value;
            EndActivity = XPDLProcessNavigator.SelectSingleNode("ENDACTIVITY").Value;
            // The whole definition is serialized once here because the transition-restriction
            // validator takes it as a string.
            string str_XPDl = TestActivityObj.XPDLProcessNavigator.OuterXml;

            // In the input document an activity is matched by its ActivityDefinitionID attribute,
            // at any depth below the root, unlike the child-element lookup in the definition.
            string xpath = "descendant::ACTIVITY[@ActivityDefinitionID='" + TestActivityObj.ActivityDefinitionID + "']";

            // INSTANTIATION is optional; when it is missing, Instantiation stays null and the
            // activity takes the path that handles every matching input element.
            XPathNavigator Instantiation_Nav = XPDLProcessNavigator.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/INSTANTIATION");
            if (Instantiation_Nav != null)
            {
                Instantiation = Instantiation_Nav.Value;
            }

            // Start and end activities skip the input document and transition validation; their
            // XML comes from the definition alone.
            if ((StartActivity.ToUpper() == "TRUE") || (EndActivity.ToUpper() == "TRUE"))
            {
                // Registration happens before creation, so an activity is listed in
                // TestActivitiesToCreate even if the later store fails.
                lock (TestActivityObj)
                {
                    TestActivityObj.TestActivitiesToCreate.Add(TestActivityObj.SequenceNumber, TestActivityObj.ActivityDefinitionID);
                }
                // A start activity always gets sequence number "1"; an end activity keeps the
                // sequence number the caller assigned.
                if (StartActivity.ToUpper() == "TRUE")
                {
                    TransactionReturnXML = CreateStartOrEndActivity(TestActivityObj.XPDLProcessNavigator, null, TestActivityObj.ProcessInstanceID,
                        TestActivityObj.ProcessDefinitionID, TestActivityObj.PackageDefinitionID, TestActivityObj.ProcessStartDate, "STARTACTIVITY",
                        "1", out ActivityDefinitionID, out sActivityInstanceID, out sActivityInstanceXML);

                }
                else
                {
                    TransactionReturnXML = CreateStartOrEndActivity(TestActivityObj.XPDLProcessNavigator, null, TestActivityObj.ProcessInstanceID,
                        TestActivityObj.ProcessDefinitionID, TestActivityObj.PackageDefinitionID, TestActivityObj.ProcessStartDate, "ENDACTIVITY",
                        TestActivityObj.SequenceNumber.ToString(), out ActivityDefinitionID, out sActivityInstanceID, out sActivityInstanceXML);

                }
                //Execute
                if (TransactionReturnXML == null)
                {
                    // Empties the builder before the request is assembled.
                    sXMLInput.Remove(0, sXMLInput.Length);
                    // The request is one transactional INPUTXML holding a single ENTITY CREATEDATA
                    // operation; the text has no format placeholders, so AppendFormat copies it as
                    // is.
                    sXMLInput.AppendFormat("<INPUTXML>\r\n\t\t\t\t\t\t                                    " +
                            "<TRANSACTION>TRUE</TRANSACTION>\r\n\t\t\t\t\t\t                                    <OPERATION>\r\n\t\t\t\t\t\t                                        <OBJECTNAME>ENTITY</OBJECTNAME>\r\n\t\t\t\t\t\t                                        <METHOD>CREATEDATA</METHOD>");
                    // The activity XML is inserted as raw markup, so it becomes a child element of
                    // PARAM rather than escaped text.
                    sXMLInput.AppendFormat("<PARAM Name='INPUTXML'>{0}</PARAM>", sActivityInstanceXML);
                    sXMLInput.AppendFormat("</OPERATION>\r\n\t\t\t\t\t\t                               </INPUTXML>");
                    sReturnXML = sXMLInput.ToString();
                    // Execute takes the request by ref; a null or empty result means success, and
                    // any other text is returned to the caller as the error.
                    TransactionReturnXML = omInterface.Execute(ref sReturnXML);
                    if (string.IsNullOrEmpty(TransactionReturnXML))
                    {
                        // Both fields must be set before ReplaceActivityIds, which reads them to
                        // rewrite transitions and add the activity to the output.
                        TestActivityObj.ActivityInstanceID = sActivityInstanceID;
                        TestActivityObj.ActivityInstanceXML = sActivityInstanceXML;
                        ReplaceActivityIds(ref TestActivityObj);
                    }
                    else
                    {
                        return TransactionReturnXML;
                    }
                }
                else
                {
                    return TransactionReturnXML;
                }

            }
            else
            {
                // With no input document the activity is built from defaults, the case for the
                // first creation of a process.
                if (TestActivityObj.InputDocument != null)
                {

                    XPathNavigator processnavigator = TestActivityObj.InputDocument.CreateNavigator();
                    // INSTANTIATION of "ONCE", in any case, creates at most one instance from the
                    // first matching input element; any other value, or none, creates one per
                    // match.
                    if (Instantiation != null && Instantiation.ToUpper() == "ONCE")
                    {
                        // Only the first ACTIVITY element in document order that carries the
                        // matching attribute is used.
                        ActivityInstanceNode = processnavigator.SelectSingleNode(xpath);
                        if (ActivityInstanceNode != null)
                        {
                            InputXML = ActivityInstanceNode.OuterXml;
                            // The result is kept and checked only after the XML has been enriched,
                            // so the enrichment runs even for an activity that will be rejected.
                            ValidateCreateTransition = ValidateActivityForTransitionRestrictions(InputXML, str_XPDl, TestActivityObj.ActivityDefinitionID);
                            xdoc_Process.LoadXml(InputXML);

                            xActivityElement = xdoc_Process.SelectSingleNode("ACTIVITY");
                            // An existing STARTDATE is kept; only a missing one is filled from the
                            // process start date.
                            sStartDate = xActivityElement.SelectSingleNode("STARTDATE");

                            if (sStartDate == null)
                            {
                                //added the start date element to the input xml
                                StringBuilder sStartDateXML = new StringBuilder(125);
                                // The date parts are written without padding: a start on day 5 of
                                // month 3 gives <DAY>5</DAY> and <MONTH>3</MONTH>.
                                sStartDateXML.AppendFormat("<DAY>{0}</DAY>\r\n\t\t\t\t\t\t\t\t\t" +
                                                           "                                <MONTH>{1}</MONTH>\r\n\t\t\t\t\t\t\t\t\t" +
                                                           "                                <YEAR>{2}</YEAR>",TestActivityObj.ProcessStartDate.Day.ToString(),
                                                               TestActivityObj.ProcessStartDate.Month.ToString(),
                                                               TestActivityObj.ProcessStartDate.Year.ToString());

                                sStartDate = xdoc_Process.CreateElement("STARTDATE");
                                // Setting InnerXml parses the DAY, MONTH and YEAR fragment into
                                // child elements of the new STARTDATE.
                                sStartDate.InnerXml = sStartDateXML.ToString();
                                xActivityElement.AppendChild(sStartDate);

                                // SEQUENCENUMBER is appended after the existing children, so the
                                // caller's sequence number goes into the activity sent to
                                // CreateActivity.
                                xSequenceNumberElement = xdoc_Process.CreateElement("SEQUENCENUMBER");
                                xSequenceNumberElement.InnerText = TestActivityObj.SequenceNumber.ToString();
                                xActivityElement.AppendChild(xSequenceNumberElement);
                                // sInstanceXML holds the whole enriched activity XML here.
                                // CreateActivity receives it by ref and may rewrite it.
                                sInstanceXML = xdoc_Process.OuterXml;
                            }
                            else
                            {
                                // Same as the branch above, minus the start date, which the input
                                // already carries.
                                xSequenceNumberElement = xdoc_Process.CreateElement("SEQUENCENUMBER");
                                xSequenceNumberElement.InnerText = TestActivityObj.SequenceNumber.ToString();
                                xActivityElement.AppendChild(xSequenceNumberElement);
                                sInstanceXML = xdoc_Process.OuterXml;
                            }

                        }
                        // A rejected activity is skipped without an error, and the method then
                        // returns null.
                        if (ValidateCreateTransition)
                        {
                            // When no matching input element exists, default input XML is built
                            // from the definition ID, start date and sequence number.
                            if (ActivityInstanceNode == null)
                            {
                                sInstanceXML = PrepareActivityInputXML(TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessStartDate, TestActivityObj.SequenceNumber);
                            }
                            lock (TestActivityObj)
                            {
                                TestActivityObj.TestActivitiesToCreate.Add(TestActivityObj.SequenceNumber, TestActivityObj.ActivityDefinitionID);
                            }
                            // CreateActivity receives the definition navigator for this one
                            // activity, not the whole process definition.
                            TransactionReturnXML = CreateActivity(TestActivityObj.PackageDefinitionID, TestActivityObj.ProcessDefinitionID,
                                TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessInstanceID, XPDLProcessNavigator, false, ref sInstanceXML);

                            // Here only null means success; any non-null result, including the
                            // empty string, is returned as an error.
                            if (TransactionReturnXML == null)
                            {
                                // The XML returned by CreateActivity is parsed again because the
                                // new instance ID is read from its ACTIVITY/ACTIVITYID element.
                                rdr_Stream = new StringReader(sInstanceXML);
                                InstanceDoc = new XPathDocument(rdr_Stream);
                                nav_Process_Node = InstanceDoc.CreateNavigator();
                                TestActivityObj.ActivityInstanceID = nav_Process_Node.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;

                                // The duration is counted only when both flags are exactly FALSE
                                // in any case; an empty or other value skips it.
                                if ((StartActivity.ToUpper() == "FALSE") && (EndActivity.ToUpper() == "FALSE"))
                                {
                                    // GetActivityDuration returns null when there is no DURATION
                                    // or it is empty; any other value must be an integer string,
                                    // or Convert.ToInt32 throws.
                                    strActivityDuration = GetActivityDuration(nav_Process_Node);
                                    if (strActivityDuration != null)
                                        ActivityDurationTotal += System.Convert.ToInt32(strActivityDuration);
                                }
                                // ActivityInstanceXML takes the XML as CreateActivity left it, so
                                // the output document gets that version.
                                TestActivityObj.ActivityInstanceXML = sInstanceXML;
                                ReplaceActivityIds(ref TestActivityObj);
                            }
                            else
                            {
                                return TransactionReturnXML;
                            }
                        }
                    }
                    else
                    {
                        // Every ACTIVITY element with the matching attribute is collected, and
                        // each one becomes a separate instance with the same sequence number.
                        ActivityInstanceNodes = processnavigator.Select(xpath);
                        if (ActivityInstanceNodes.Count > 0)
                        {
                            // The matches are handled in document order, one at a time.
                            while (ActivityInstanceNodes.MoveNext())
                            {
                                ActivityInstanceNode = ActivityInstanceNodes.Current;
                                {
                                    InputXML = ActivityInstanceNode.OuterXml;
                                    ValidateCreateTransition = ValidateActivityForTransitionRestrictions(InputXML, str_XPDl, TestActivityObj.ActivityDefinitionID);
                                    // LoadXml replaces the previous match's content, so the single
                                    // XmlDocument can be reused on each pass.
                                    xdoc_Process.LoadXml(InputXML);

                                    xActivityElement = xdoc_Process.SelectSingleNode("ACTIVITY");
                                    sStartDate = xActivityElement.SelectSingleNode("STARTDATE");

                                    if (sStartDate == null)
                                    {
                                        //added the start date element to the input xml
                                        StringBuilder sStartDateXML = new StringBuilder(125);
                                        sStartDateXML.AppendFormat("<DAY>{0}</DAY>\r\n\t\t\t\t\t\t\t\t\t" +
                                                                   "                                <MONTH>{1}</MONTH>\r\n\t\t\t\t\t\t\t\t\t" +
                                                                   "                                <YEAR>{2}</YEAR>", TestActivityObj.ProcessStartDate.Day.ToString(),
                                                                       TestActivityObj.ProcessStartDate.Month.ToString(),
                                                                       TestActivityObj.ProcessStartDate.Year.ToString());

                                        sStartDate = xdoc_Process.CreateElement("STARTDATE");
                                        sStartDate.InnerXml = sStartDateXML.ToString();
                                        xActivityElement.AppendChild(sStartDate);

                                        xSequenceNumberElement = xdoc_Process.CreateElement("SEQUENCENUMBER");
                                        xSequenceNumberElement.InnerText = TestActivityObj.SequenceNumber.ToString();
                                        xActivityElement.AppendChild(xSequenceNumberElement);

                                        sInstanceXML = xdoc_Process.OuterXml;
                                    }
                                    else
                                    {
                                        xSequenceNumberElement = xdoc_Process.CreateElement("SEQUENCENUMBER");
                                        xSequenceNumberElement.InnerText = TestActivityObj.SequenceNumber.ToString();
                                        xActivityElement.AppendChild(xSequenceNumberElement);
                                        sInstanceXML = xdoc_Process.OuterXml;
                                    }
                                    // A match that fails validation is skipped, and the loop goes
                                    // on to the next one.
                                    if (ValidateCreateTransition)
                                    {
                                        if (ActivityInstanceNode == null)
                                        {
                                            sInstanceXML = PrepareActivityInputXML(TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessStartDate, TestActivityObj.SequenceNumber);
                                        }
                                        lock (TestActivityObj)
                                        {
                                            TestActivityObj.TestActivitiesToCreate.Add(TestActivityObj.SequenceNumber, TestActivityObj.ActivityDefinitionID);
                                        }
                                        // Each match calls CreateActivity separately, and each
                                        // call gets a new instance ID.
                                        TransactionReturnXML = CreateActivity(TestActivityObj.PackageDefinitionID, TestActivityObj.ProcessDefinitionID,
                                            TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessInstanceID, XPDLProcessNavigator, false, ref sInstanceXML);

                                        if (TransactionReturnXML == null)
                                        {
                                            rdr_Stream = new StringReader(sInstanceXML);
                                            InstanceDoc = new XPathDocument(rdr_Stream);
                                            nav_Process_Node = InstanceDoc.CreateNavigator();
                                            // ActivityInstanceID is overwritten on each pass;
                                            // ReplaceActivityIds uses it right away, before the
                                            // next match.
                                            TestActivityObj.ActivityInstanceID = nav_Process_Node.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;
                                            if ((StartActivity.ToUpper() == "FALSE") && (EndActivity.ToUpper() == "FALSE"))
                                            {
                                                strActivityDuration = GetActivityDuration(nav_Process_Node);
                                                if (strActivityDuration != null)
                                                    ActivityDurationTotal += System.Convert.ToInt32(strActivityDuration);
                                            }
                                            TestActivityObj.ActivityInstanceXML = sInstanceXML;
                                            ReplaceActivityIds(ref TestActivityObj);
                                        }
                                        else
                                        {
                                            // An error stops the loop, so later matches are not
                                            // created; instances already created stay in the
                                            // output and the ID maps.
                                            return TransactionReturnXML;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no matches, ActivityInstanceNode is still null and the flag is
                            // still true, so one activity is always created from default XML.
                            if (ValidateCreateTransition)
                            {
                                if (ActivityInstanceNode == null)
                                {
                                    sInstanceXML = PrepareActivityInputXML(TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessStartDate, TestActivityObj.SequenceNumber);
                                }
                                lock (TestActivityObj)
                                {
                                    TestActivityObj.TestActivitiesToCreate.Add(TestActivityObj.SequenceNumber, TestActivityObj.ActivityDefinitionID);
                                }
                                TransactionReturnXML = CreateActivity(TestActivityObj.PackageDefinitionID, TestActivityObj.ProcessDefinitionID,
                                    TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessInstanceID, XPDLProcessNavigator, false, ref sInstanceXML);

                                if (TransactionReturnXML == null)
                                {
                                    rdr_Stream = new StringReader(sInstanceXML);
                                    InstanceDoc = new XPathDocument(rdr_Stream);
                                    nav_Process_Node = InstanceDoc.CreateNavigator();
                                    TestActivityObj.ActivityInstanceID = nav_Process_Node.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;
                                    if ((StartActivity.ToUpper() == "FALSE") && (EndActivity.ToUpper() == "FALSE"))
                                    {
                                        strActivityDuration = GetActivityDuration(nav_Process_Node);
                                        if (strActivityDuration != null)
                                            ActivityDurationTotal += System.Convert.ToInt32(strActivityDuration);
                                    }
                                    TestActivityObj.ActivityInstanceXML = sInstanceXML;
                                    ReplaceActivityIds(ref TestActivityObj);
                                }
                                else
                                {
                                    return TransactionReturnXML;
                                }
                            }
                        }
                    }
                }
                else //First Process activity creation
                {
                    // Nothing on this path sets the flag to false, so the activity is always
                    // created.
                    if (ValidateCreateTransition)
                    {
                        lock (TestActivityObj)
                        {
                            TestActivityObj.TestActivitiesToCreate.Add(TestActivityObj.SequenceNumber, TestActivityObj.ActivityDefinitionID);
                        }
                        // The input XML is built from the definition ID, the process start date
                        // and the sequence number alone.
                        InstanceXML = PrepareActivityInputXML(TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessStartDate, TestActivityObj.SequenceNumber);
                        TransactionReturnXML = CreateActivity(TestActivityObj.PackageDefinitionID, TestActivityObj.ProcessDefinitionID,
                            TestActivityObj.ActivityDefinitionID, TestActivityObj.ProcessInstanceID, XPDLProcessNavigator, false, ref InstanceXML);

                        if (TransactionReturnXML == null)
                        {
                            rdr_Stream = new StringReader(InstanceXML);
                            InstanceDoc = new XPathDocument(rdr_Stream);
                            nav_Process_Node = InstanceDoc.CreateNavigator();
                            TestActivityObj.ActivityInstanceID = nav_Process_Node.SelectSingleNode("ACTIVITY/ACTIVITYID").Value;
                            // When both flags are FALSE, the activity's duration is added to the
                            // call's running total.
                            if ((StartActivity.ToUpper() == "FALSE") && (EndActivity.ToUpper() == "FALSE"))
                            {
                                strActivityDuration = GetActivityDuration(nav_Process_Node);
                                if (strActivityDuration != null)
                                    ActivityDurationTotal += System.Convert.ToInt32(strActivityDuration);
                            }
                            else if (EndActivity.ToUpper() == "TRUE")
                            {
                                XPathNavigator duenav = nav_Process_Node.SelectSingleNode("ACTIVITY/DUEDATE");
                            }
                            // The XML stored in the output document is the version CreateActivity
                            // returned through its ref parameter.
                            TestActivityObj.ActivityInstanceXML = InstanceXML;
                            ReplaceActivityIds(ref TestActivityObj);
                        }
                        else
                        {
                            return TransactionReturnXML;
                        }


                    }
                }
            }
            // Reached after success or after a skipped activity; the value is null, or empty after
            // a start or end activity.
            return TransactionReturnXML;
        }

        /// <summary>
        /// Runs only after ActivityInstanceID and ActivityInstanceXML hold the just-created
        /// instance. With an empty instance ID it does nothing. Otherwise it changes the caller's
        /// shared transition document, output document and TestCreatedActivites map in place.
        /// </summary>
        private void ReplaceActivityIds(ref CreateActivityOnThread TestActivityObj)
        {

            string strTransitionXML;
            XmlNode nodeTransition;

            // Nothing is rewritten, appended or recorded unless an instance ID was set.
            if (!string.IsNullOrEmpty(TestActivityObj.ActivityInstanceID))
            {
                nodeTransition = TestActivityObj.XPDLTransitionDocument.SelectSingleNode("PROCESS_TRANSITION");
                if (nodeTransition != null)
                {
                    // All transitions are changed in one pass over the serialized
                    // PROCESS_TRANSITION content, so every FROMACTIVITY and TOACTIVITY reference
                    // to the definition is replaced.
                    strTransitionXML = nodeTransition.InnerXml;
                    // Only whole ACTIVITYID elements are rewritten, so a definition ID that is part
                    // of another ID or of some other value, such as a TRANSITIONNAME, is left as it is.
                    strTransitionXML = strTransitionXML.Replace("<ACTIVITYID>" + TestActivityObj.ActivityDefinitionID + "</ACTIVITYID>", "<ACTIVITYID>" + TestActivityObj.ActivityInstanceID + "</ACTIVITYID>");
                    // Writing InnerXml back re-parses the text and replaces the transition
                    // element's children with the rewritten ones.
                    nodeTransition.InnerXml = strTransitionXML;
                }
                XmlDocument xdoc_Activity = new XmlDocument();
                // ActivityInstanceXML must be well-formed XML with one root element, or LoadXml
                // throws.
                xdoc_Activity.LoadXml(TestActivityObj.ActivityInstanceXML);
                // ImportNode copies the activity into the output document first, because
                // XmlNode.AppendChild refuses a node that belongs to a different document.
                TestActivityObj.ProcessActivityNode.AppendChild(TestActivityObj.ReturnOutputXMLDoc.ImportNode(xdoc_Activity.DocumentElement, true));
                lock (TestActivityObj)
                {
                    // The map is keyed by definition ID, so a later instance of the same
                    // definition meets the key already in place.
                    TestActivityObj.TestCreatedActivites.Add(TestActivityObj.ActivityDefinitionID, TestActivityObj.ActivityInstanceID);
                }   
            }
        }

        /// <summary>
        /// Creates a start activity with sequence number "1", an end activity with sequence number
        /// "2" and the transition that joins them. All three go into one INPUTXML request with a
        /// single Execute call, so they are stored as one transaction. When Execute returns null,
        /// str_Start_End_Activity holds the concatenated ACTIVITY elements and str_Start_End_Tr
        /// holds the TRANSITION from the request. Any earlier non-null result is returned before
        /// anything is executed.
        /// </summary>
        private string CreateStartAndEndActivity(XPathNavigator XPDLProcessNavigator, XPathNavigator ProcessInstanceNavigator, string ProcessInstanceID,
            string PackgeDefinitionID, string ProcessDefinitionID, DateTime ProcessStartDate, out string str_Start_End_Activity,out string str_Start_End_Tr)
        {
            string returnXML = null;
            string str_Start_Activity_DefinitionID = null;
            string str_Start_Activity_InstanceID = null;
            string str_Start_Activity_InstanceXML = null;
            string str_End_Activity_DefinitionID = null;
            string str_End_Activity_InstanceID = null;
            string str_End_Activity_InstanceXML = null;
            string TransitionXML = null;
            StringBuilder sXMLInput = null;
            OMInterface omInterface = null;
            XPathDocument InstanceDoc = null;
            XPathNavigator nav_Input;
            XPathNodeIterator ActivityNodes;
            str_Start_End_Activity = null;
            str_Start_End_Tr = null;
            sXMLInput = new StringBuilder(1000);
            // The connection uses this instance's user, language and tenant.
            omInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

         
            string activityType = "StartActivity";
            // The root element opens now and closes only after every operation is appended, with
            // TRANSACTION placed last.
            sXMLInput.Append("<INPUTXML>");

            // Here the definition ID is passed before the package ID, in the order
            // CreateStartOrEndActivity declares them.
            returnXML = CreateStartOrEndActivity(XPDLProcessNavigator, ProcessInstanceNavigator, ProcessInstanceID, ProcessDefinitionID, PackgeDefinitionID,
                ProcessStartDate, activityType, "1", out str_Start_Activity_DefinitionID, out str_Start_Activity_InstanceID, out str_Start_Activity_InstanceXML);
            
            // A failure here returns before anything is sent, so nothing is stored.
            if (returnXML != null)
            {
                return returnXML;
            }

            if (str_Start_Activity_InstanceXML != null)
            {
                // Each operation is a separate ENTITY CREATEDATA call whose PARAM holds the
                // activity XML as raw child markup.
                sXMLInput.AppendFormat("<OPERATION>\r\n\t\t\t\t\t\t                                    " +
                    "<OBJECTNAME>ENTITY</OBJECTNAME>\r\n\t\t\t\t\t\t\t                                " +
                        "<METHOD>CREATEDATA</METHOD>\r\n\t\t\t\t\t\t\t                                <PARAM Name='INPUTXML'>");
                sXMLInput.Append(str_Start_Activity_InstanceXML);
                sXMLInput.AppendFormat("</PARAM>\r\n\t\t\t\t\t\t                                 </OPERATION>");
            }

            activityType = "EndActivity";

            // The end activity gets sequence number "2" unless its own XML builder receives an
            // empty one.
            returnXML = CreateStartOrEndActivity(XPDLProcessNavigator, ProcessInstanceNavigator, ProcessInstanceID, ProcessDefinitionID, PackgeDefinitionID,
                ProcessStartDate, activityType, "2", out str_End_Activity_DefinitionID, out str_End_Activity_InstanceID, out str_End_Activity_InstanceXML);
            if (returnXML != null)
            {
                return returnXML;
            }
            if (str_End_Activity_InstanceXML != null)
            {
                sXMLInput.AppendFormat("<OPERATION>\r\n\t\t\t\t\t\t                                    <OBJECTNAME>ENTITY</OBJECTNAME>\r\n\t\t\t\t\t\t\t" +
                    "                                <METHOD>CREATEDATA</METHOD>\r\n\t\t\t\t\t\t\t                                <PARAM Name='INPUTXML'>");
                sXMLInput.Append(str_End_Activity_InstanceXML);
                sXMLInput.AppendFormat("</PARAM>\r\n\t\t\t\t\t\t                                   </OPERATION>");

            }
            // The transition is looked up by the two definition IDs and built with the two new
            // instance IDs, so both activities must already have IDs.
            returnXML = CreateStartEndActivityTransition(XPDLProcessNavigator, ProcessInstanceNavigator, ProcessInstanceID, str_Start_Activity_DefinitionID,
                str_Start_Activity_InstanceID, str_End_Activity_DefinitionID, str_End_Activity_InstanceID, out TransitionXML);
            if (returnXML != null)
            {
                return returnXML;
            }
            sXMLInput.AppendFormat("<OPERATION>\r\n\t\t\t\t\t\t                                " +
                "<OBJECTNAME>ENTITY</OBJECTNAME>\r\n\t\t\t\t\t\t\t                            <METHOD>CREATEDATA</" +
                    "METHOD>\r\n\t\t\t\t\t\t\t                            <PARAM Name='INPUTXML'>");
            sXMLInput.Append(TransitionXML);
            sXMLInput.AppendFormat("</PARAM>\r\n\t\t\t\t\t                                </OPERATION>");
            // TRANSACTION TRUE makes the three operations succeed or fail together.
            sXMLInput.AppendFormat("<TRANSACTION>TRUE</TRANSACTION>\r\n\t\t\t\t                                </INPUTXML>");

            string inputXML = sXMLInput.ToString();

            // Unlike the single-activity path, only null counts as success here; an empty result
            // is returned as if it were an error.
            returnXML = omInterface.Execute(ref inputXML);

            // The out values are filled only on success; after an error both stay null.
            if (returnXML == null)
            {
                // The request string is parsed again after Execute, because Execute takes it by
                // ref and may change it.
                InstanceDoc = new XPathDocument(new StringReader(inputXML));
                nav_Input = InstanceDoc.CreateNavigator();

                // The path matches ACTIVITY elements directly under a PARAM, so the start and end
                // activities are found and the transition operation is not.
                ActivityNodes = nav_Input.Select("INPUTXML/OPERATION/PARAM/ACTIVITY");

                while (ActivityNodes.MoveNext())
                {
                    // The first concatenation starts from null, which C# treats as an empty
                    // string, so the result is the start activity followed by the end activity.
                    str_Start_End_Activity = str_Start_End_Activity + ActivityNodes.Current.OuterXml;
                }

                // Only the first TRANSITION is taken; the batch holds exactly one.
                nav_Input = nav_Input.SelectSingleNode("INPUTXML/OPERATION/PARAM/TRANSITION");
                str_Start_End_Tr = nav_Input.OuterXml;
            }

            return returnXML;
        }

       
        /// <summary>
        /// Builds the TRANSITION XML that links a start activity instance to an end activity
        /// instance and returns it through TransitionXML. It never assigns returnXML, so it always
        /// returns null. The definition is searched for a transition between the two definition
        /// IDs, and the name is taken from it when found.
        /// </summary>
        private string CreateStartEndActivityTransition(XPathNavigator XPDLProcessNavigator, XPathNavigator ProcessInstanceNavigator, string ProcessInstanceID,
            string SA_DefinitionID, string SA_InstanceID, string EA_DefinitionID, string EA_InstanceID, out string TransitionXML)
        {
            string returnXML = null;
            XPathNavigator nav_Activity_Node = null;
            string strXPath = null;
            StringBuilder sReturnXML = new StringBuilder(500);
            TransitionXML = null;
            string name;

            // Transitions in the definition refer to activities by ACTIVITYID text under
            // FROMACTIVITY and TOACTIVITY, so the match uses definition IDs, not instance IDs.
            strXPath = "PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID/text()='" + SA_DefinitionID + "' and TOACTIVITY/ACTIVITYID/text()='" + EA_DefinitionID + "']";
            nav_Activity_Node = XPDLProcessNavigator.SelectSingleNode(strXPath);

            sReturnXML.Append("<TRANSITION>");
            // A matching transition that has no child nodes is treated the same as no match.
            if (nav_Activity_Node != null && nav_Activity_Node.HasChildren == true)
            {
                // The stored name is passed through TrimAndReplaceSpecialChars before it goes into
                // the markup.
                name = ALCommon.TrimAndReplaceSpecialChars(nav_Activity_Node.SelectSingleNode("TRANSITIONNAME").Value);
            }
            else
            {
                // This default name is written without that cleanup.
                name = "From Start Activity To End Activity";
            }
            // FROMACTIVITY, TOACTIVITY and PROCESS_TRANSITION are relation fields holding instance
            // IDs; the graphic-info markup from the definition IDs is inserted raw as placeholder
            // {3}.
            sReturnXML.AppendFormat("<TRANSITIONNAME>{0}</TRANSITIONNAME>\r\n" +
                                                        "                                                        <FROMACTIVITY TYPE='RELATION'>{1}</FROMACTIVITY>\r\n" +
                                                        "                                                        <TOACTIVITY TYPE='RELATION'>{2}</TOACTIVITY>\r\n" +
                                                        "                                                        {3}\r\n" +
                                                        "                                                        <PROCESS_TRANSITION TYPE='RELATION'>{4}</PROCESS_TRANSITION> \r\n\t\t\t\t" +
                                                                                "                                    </TRANSITION>",
                                                        name,SA_InstanceID, EA_InstanceID,GenerateGraphicInfoNodeForTransition(XPDLProcessNavigator,SA_DefinitionID,EA_DefinitionID), ProcessInstanceID);

            TransitionXML = sReturnXML.ToString();

            return returnXML;
        }


        /// <summary>
        /// Picks the start or end activity from the process definition and has PrepareActivityXML
        /// build a new instance for it. ToCreate is compared in upper case, and any value other
        /// than STARTACTIVITY selects the end activity. The new instance ID and XML come back
        /// through the out parameters, and the method always returns null.
        /// </summary>
        private string CreateStartOrEndActivity(XPathNavigator XPDLProcessNavigator,
            XPathNavigator ProcessInstanceNavigator, string ProcessInstanceID, string ProcessDefinitionID, string PackageDefinitionID,
            DateTime ProcessStartDate, string ToCreate, string SequenceNumber, out string ActivityDefinitionID, out string InstanceID, out string InstanceXML)
        {
            string returnXML = null;
            XPathNavigator ActivityNavigator = null;

            // The out values get placeholders first because C# requires every out parameter to be
            // assigned before the method returns.
            ActivityDefinitionID = "0";
            InstanceID = "0";
            InstanceXML = null;

            ActivityDefinitionID = "0";
            InstanceID = "0";
            InstanceXML = null;
            
            //Get Start Activity
            if (ToCreate.ToUpper() == "STARTACTIVITY")
            {
                // The XPath text comparison is case-sensitive, so only a STARTACTIVITY value of
                // exactly "True" matches, and only the first such activity is used.
                ActivityNavigator = XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[STARTACTIVITY/text()='True']");
                ActivityDefinitionID = ActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
            }
            else
            {
                // The end activity is found the same way, by ENDACTIVITY text of exactly "True".
                ActivityNavigator = XPDLProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY/text()='True']");
                ActivityDefinitionID = ActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
            }

            // InstanceID and InstanceXML are passed through by ref, so they come back set by
            // PrepareActivityXML.
            PrepareActivityXML(ToCreate, ProcessStartDate, ActivityNavigator, PackageDefinitionID, ProcessDefinitionID, ActivityDefinitionID, ProcessInstanceID, SequenceNumber,
                ref InstanceID, ref InstanceXML);

            return returnXML;

        }
        #endregion

        //L: InputActivityNode is the Activtiy node from the XPDL file
        //L: This XPDLactivity(InputActivityNode) node needs to be transformed
        //L: The transformed XML is the OutputXML
        private void PrepareActivityXML(string ToCreate, DateTime InpProcessStartDate, XPathNavigator InputActivityNode, string PackageDefinitionID,
            string ProcessDefinitionID, string ActivityDefinitionID, string ProcessInstanceID, string SequenceNumber, ref string InstanceID, ref string InstanceXML)
        {
            // Writes the ACTIVITY XML for a new start or end activity instance in one
            // StringBuilder. A new ID from UniqueID.Read becomes both ACTIVITYID and the
            // InstanceID result. Names and descriptions come from the definition node when it has
            // children, otherwise from fixed defaults. The start date is the process start date.
            // DUEDATE comes from GetDueDate, applying the value ConvertDaysToMinutes gives for 1
            // to that start date, and that same value is also written as DURATION.
            ulong ID = 0;
            long lDuration = 0;
            DateTime dueDate;
            string ActivityName = null;
            string ActivityDescription = null;
            StringBuilder outputXML = null;
            string strStartMode = null;
            XPathNavigator nav_ActivityLatestStartDateLock = null;
            bool isStartActivity = false, isEndActivity = false;
            outputXML = new StringBuilder(1000);
            outputXML.Append("<ACTIVITY>");
            // Each call takes a new ID, so calling this twice for the same definition creates two
            // separate instances.
            UniqueID.Read(ref ID);
            outputXML.AppendFormat("<ACTIVITYID>{0}</ACTIVITYID>", ID.ToString());
            InstanceID = ID.ToString();
            // A definition node without children is treated like a missing one, and the default
            // name is used.
            if (InputActivityNode != null && InputActivityNode.HasChildren == true)
            {
                ActivityName = InputActivityNode.SelectSingleNode("ACTIVITYNAME").Value;
            }
            else if (ToCreate.ToUpper() == "STARTACTIVITY")
            {
                ActivityName = "Start Activity";
            }
            else
            {
                ActivityName = "End Activity";
            }
            // The name and description pass through TrimAndReplaceSpecialChars before they go into
            // the markup; the defaults do too.
            outputXML.AppendFormat("<ACTIVITYNAME>{0}</ACTIVITYNAME>", ALCommon.TrimAndReplaceSpecialChars(ActivityName));

            if (InputActivityNode != null && InputActivityNode.HasChildren == true)
            {
                ActivityDescription = InputActivityNode.SelectSingleNode("DESCRIPTION").Value;
            }
            else if (ToCreate.ToUpper() == "STARTACTIVITY")
            {
                ActivityDescription = "This is an Start Activity";
            }
            else
            {
                ActivityDescription = "This is an End Activity";
            }
            outputXML.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(ActivityDescription));
            //Start Date
            outputXML.AppendFormat("<STARTDATE>\r\n\t\t\t\t\t\t                            <DAY>{0}</DAY>\r\n\t\t\t\t\t\t                            " +
            "<MONTH>{1}</MONTH>\r\n\t\t\t\t\t\t                            <YEAR>{2}</YEAR>\r\n\t\t\t\t\t\t                             </STARTDATE>",
             InpProcessStartDate.Day.ToString(), InpProcessStartDate.Month.ToString(), InpProcessStartDate.Year.ToString());

            // The duration is fixed and not read from the definition, so every start or end
            // activity built here gets the same DURATION.
            lDuration = ConvertDaysToMinutes(Convert.ToInt64(1));
            GetDueDate(InpProcessStartDate, lDuration.ToString(), out dueDate);
            outputXML.AppendFormat("<DUEDATE>\r\n                                                    " +
                "<DAY>{0}</DAY>\r\n                                                    <MONTH>{1}</MONTH>\r\n                                                    " +
                    "<YEAR>{2}</YEAR>\r\n                                                  </DUEDATE>", dueDate.Day.ToString(), dueDate.Month.ToString(), dueDate.Year.ToString());
            // Any ToCreate other than STARTACTIVITY counts as the end activity, so exactly one of
            // the two flags is True.
            if (ToCreate.ToUpper() == "STARTACTIVITY")
            {
                outputXML.Append("<ENDACTIVITY>False</ENDACTIVITY>");
            }
            else
            {
                isEndActivity = true;
                outputXML.Append("<ENDACTIVITY>True</ENDACTIVITY>");
            }
            if (ToCreate.ToUpper() == "STARTACTIVITY")
            {
                isStartActivity = true;
                outputXML.Append("<STARTACTIVITY>True</STARTACTIVITY>");
            }
            else
            {
                outputXML.Append("<STARTACTIVITY>False</STARTACTIVITY>");

            }
            // The sequence number is used as given; only an empty or null one falls back to 1 for
            // a start activity and 2 for an end activity.
            if (ToCreate.ToUpper() == "STARTACTIVITY")
            {
                if (!string.IsNullOrEmpty(SequenceNumber))
                {
                    outputXML.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SequenceNumber);
                }
                else
                {
                    outputXML.Append("<SEQUENCENUMBER>1</SEQUENCENUMBER>");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(SequenceNumber))
                {
                    outputXML.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", SequenceNumber);
                }
                else
                {
                    outputXML.Append("<SEQUENCENUMBER>2</SEQUENCENUMBER>");
                }
            }
            outputXML.Append("<IMPLEMENTATIONTYPE>None</IMPLEMENTATIONTYPE>");

            // STARTMODE is taken from the definition only for an end activity; a start activity
            // always gets Automatic.
            if (ToCreate.ToUpper() == "ENDACTIVITY")
            {
                nav_ActivityLatestStartDateLock = InputActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
            }
            // A missing STARTMODE element falls back to Automatic.
            if (nav_ActivityLatestStartDateLock != null)
            {
                if (nav_ActivityLatestStartDateLock.Value != null)
                    strStartMode = nav_ActivityLatestStartDateLock.Value;
                else
                    strStartMode = "Automatic";
            }
            else
                strStartMode = "Automatic";
            // Seven placeholders fill the activity information and the relation to the process
            // instance; the graphic-information markup is inserted raw as {5}.
            outputXML.AppendFormat("<ACTIVITYTYPE>None</ACTIVITYTYPE>\r\n" +
                                                  "<STATUS>New</STATUS>\r\n" +
                                                  "<ACTIVITY_INFORMATION TYPE='RELATION'>\r\n" +
                                                  "<ACTIVITYINFORMATION>\r\n" +
                                                    "<PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>\r\n" +
                                                    "<PROCESSDEFINITIONID>{1}</PROCESSDEFINITIONID>\r\n" +
                                                    "<ACTIVITYDEFINITIONID>{2}</ACTIVITYDEFINITIONID>\r\n" +
                                                    "<STARTMODE>{3}</STARTMODE>\r\n" +
                                                    "<FINISHMODE>Automatic</FINISHMODE>\r\n" +
		                                            "<STARTDATELOCKED>0</STARTDATELOCKED>\r\n" +
                                                    "<DURATION>{4}</DURATION>\r\n" +
                                                    "<SLACKTIME>0</SLACKTIME>\r\n" +
                                                    "{5}\r\n" +
                                                    "</ACTIVITYINFORMATION>\r\n" +
                                                  "</ACTIVITY_INFORMATION>\r\n" +
		                                "<PROCESS_ACTIVITY TYPE='RELATION'>{6}</PROCESS_ACTIVITY>\r\n" +
                                            "</ACTIVITY>",
                PackageDefinitionID, ProcessDefinitionID, ActivityDefinitionID, strStartMode,
                Convert.ToString(lDuration), GetActivityGraphicInformationNode(InputActivityNode, isStartActivity, isEndActivity), ProcessInstanceID);
            // InstanceXML is the only place the built XML is returned.
            InstanceXML = outputXML.ToString();
        }

        /// <summary>
        /// Checks whether an activity definition's IMPLEMENTATIONTYPE is backed by the content it
        /// needs. A missing or empty IMPLEMENTATIONTYPE, or a type other than SUBFLOW or TASK,
        /// leaves the result true. For example, with ImplementaionType "task" and an
        /// IMPLEMENTATIONTYPE of "Task", the types match, and the result is false unless
        /// ACTIVITY_RESOURCE or ACTIVITY_WEBSERVICE has child nodes.
        /// </summary>
        private bool ValidateActivity( XPathNavigator Activity_Nav,  string ImplementaionType)
        {
            XPathNavigator Implementation_Nav=null,SubFlowActivity_Nav=null,Resource_Nav=null,WebServices_Nav=null;
            bool bReturnValue = true;
            // With a requested type, the activity must be of that type; without one, the
            // activity's own type decides which check runs.
            if (ImplementaionType != null)
            {
                Implementation_Nav=Activity_Nav.SelectSingleNode("IMPLEMENTATIONTYPE");
                // An activity with no IMPLEMENTATIONTYPE passes, even when a specific type was
                // requested.
                if(Implementation_Nav!=null && Implementation_Nav.Value!="")
                {
                    // The types are compared in upper case, so the case does not matter.
                    if(ImplementaionType.ToUpper()==Implementation_Nav.Value.ToUpper())
                    {
                        // In this mode a subflow needs a WORKFLOWPROCESS with child nodes inside
                        // SUBFLOWACTIVITY.
                        if(ImplementaionType.ToUpper()=="SUBFLOW")
                        {
                            SubFlowActivity_Nav=Activity_Nav.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                            if(SubFlowActivity_Nav!=null && SubFlowActivity_Nav.HasChildren)
                            {
                                bReturnValue=true;
                            }
                            else
                            {
                                bReturnValue=false;
                            }
                            
                        }
                        else if(ImplementaionType.ToUpper()=="TASK")
                        {
                            // A task passes if either its resource list or its web-service list
                            // has child nodes.
                            Resource_Nav=Activity_Nav.SelectSingleNode("ACTIVITY_RESOURCE");
                            if(Resource_Nav!=null && Resource_Nav.HasChildren)
                            {
                                bReturnValue=true;
                            }
                            else
                            {
                                WebServices_Nav=Activity_Nav.SelectSingleNode("ACTIVITY_WEBSERVICE");
                                if(WebServices_Nav!=null && WebServices_Nav.HasChildren)
                                {
                                    bReturnValue=true;
                                }
                                else
                                {
                                    bReturnValue=false;
                                }
                            }
                            
                        }
                    }
                    else
                    {
                        // A type mismatch is the only way this mode rejects an activity that has
                        // an IMPLEMENTATIONTYPE of a type other than SUBFLOW or TASK.
                        bReturnValue= false;
                    }
                }
            }
            else
            {
                Implementation_Nav=Activity_Nav.SelectSingleNode("IMPLEMENTATIONTYPE");
                if(Implementation_Nav!=null && Implementation_Nav.Value!="")
                {
                    if(Implementation_Nav.Value.ToUpper()=="SUBFLOW")
                    {
                        // In this mode a subflow only needs SUBFLOWACTIVITY to have some non-empty
                        // text anywhere inside it, which is a looser test than the WORKFLOWPROCESS
                        // check above.
                        SubFlowActivity_Nav=Activity_Nav.SelectSingleNode("SUBFLOWACTIVITY");
                        if(SubFlowActivity_Nav!=null && SubFlowActivity_Nav.Value!="")
                        {
                            bReturnValue=true;
                        }
                        else
                        {
                            bReturnValue=false;
                        }
                        
                    }
                    else if(Implementation_Nav.Value.ToUpper()=="TASK")
                    {
                        // The task check here is the same as in the typed mode.
                        Resource_Nav=Activity_Nav.SelectSingleNode("ACTIVITY_RESOURCE");
                        if(Resource_Nav!=null && Resource_Nav.HasChildren)
                        {
                            bReturnValue=true;
                        }
                        else
                        {
                            WebServices_Nav=Activity_Nav.SelectSingleNode("ACTIVITY_WEBSERVICE");
                            if(WebServices_Nav!=null && WebServices_Nav.HasChildren)
                            {
                                bReturnValue=true;
                            }
                            else
                            {
                                bReturnValue=false;
                            }
                        }
                        
                    }
                }
            }
            return bReturnValue;

        }


        //L: This method is used to get the Duration of an activity in minutes
        //L: Will be called to calculate the parent process runtime attribute
        private string GetActivityDuration(XPathNavigator InstanceNavigator)
        {
            XPathNavigator nav_Activity_Duration = null;
            string strDuration = null;
            // The path starts at ACTIVITY, so the navigator must sit above the ACTIVITY element,
            // such as at the root of a parsed activity document. The method returns null when the
            // navigator is null, when DURATION is missing or when it is empty; otherwise it
            // returns the text unconverted.
            if (InstanceNavigator != null)
            {
                nav_Activity_Duration = InstanceNavigator.SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                if (nav_Activity_Duration != null && nav_Activity_Duration.Value != "")
                {
                    strDuration = nav_Activity_Duration.Value;
                }
            }
            return strDuration;
        }
}


}
