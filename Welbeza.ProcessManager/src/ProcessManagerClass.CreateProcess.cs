/*
 * Creates a workflow process instance from a process definition, and creates a stored transition
 * between two activities. CreateProcess first calls another CreateProcess overload to create the
 * instance and fetch the definition. It then builds either every activity and transition of the
 * definition or only a start and end activity, and adds the result to the instance XML, which it
 * passes back through InputXML. Depending on CalculateTimeLineFlag, it either copies computed
 * activity start and due dates into that XML, or sends one UPDATEDATA request with the process due
 * date, duration and relevant data fields. CreateTransition maps a TRANSITION input into the
 * entity layout and sends it as a CREATEDATA request. CreateProcess returns null on success and a
 * serialized ALError string otherwise, while CreateTransition returns the result of its CREATEDATA
 * call.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Security;
using Welbeza.Services.Engines;
using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// ProcessManagerClass
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// CreateProcess
        /// </summary>
        /// <param name="PackageDefinitionID"></param>
        /// <param name="ProcessDefinitionID"></param>
        /// <param name="ChildInstantiation"></param>
        /// <param name="CalculateTimeLineFlag"></param>
        /// <param name="str_SolutionName"></param>
        /// <param name="InputXML"></param>
        /// <returns></returns>
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, bool CalculateTimeLineFlag, string str_SolutionName, ref string InputXML)
        {
            XmlDocument processDefDoc = null;
            XmlDocument processInstDoc = null;
            XmlDocument xmldoc = null;
            XPathDocument processDefXPathDoc = null;
            XPathDocument processInstXPathDoc = null;
            XPathNavigator navigator = null;
            XPathNavigator processDefNav = null;
            XPathNavigator processInstNav = null;
            XPathNavigator processInfoRelationProcessInstNav = null;
            XmlNode processInstNode = null;
            XmlNode processActivityNode = null;
            XmlNode processTransitionNode = null;
            XmlNode processStartDateNode = null;
            XmlNode tempNode = null;
            string processNavXPath = null;
            string Message = null;
            string errorobj = null;
            string creationError = null;
            StringReader stringReader = null;
            StringReader stringReaderForInstance = null;
            string processInstXPath = null;
            string strInputXML = null;
            string strTransitionInfoXML = null;
            string strProcessInfoRelationProcessInstanceID = null;
            string strProcessInstanceID = null;
            StringBuilder sb = null;
            OperationQueue queue = null;
            Operation operation = null;
            OMInterface omifce = null;
            ALError error = null;
            // startDate defaults to today and is replaced only when the new instance XML has a
            // STARTDATE with child elements; it feeds activity creation, the timeline and the due
            // date sent in the update.
            DateTime startDate = DateTime.Today;
            // duration is the value finally written as DURATION; it can come from the definition,
            // from the one-day default, or from CreateActivitiesAndTransitionsForProcess through
            // its out parameter.
            int duration = 0;
            string strDuration = null;
            XmlNodeList nodeList = null;
            XmlDocument xmlDoc = null;
            XmlNode activityNode = null;
            XmlNode activityStartDateNode = null;
            XmlNode activityDueDateNode = null;
            StringBuilder sbUpdate = null;
            string strTimeLineXML = null;
            DateTime completionDate;
            XPathNodeIterator activityIterator = null;
            string processInfoRelevantDataFieldsXML = null;
            string process_RDF_XML = null;
            int processStartYear = 0;
            int processStartMonth = 0;
            int processStartDay = 0;

            // Failures come back as serialized ALError strings rather than exceptions; any
            // exception is caught below and turned into one as well.
            try
            {
                // Create process
                errorobj = CreateProcess(PackageDefinitionID, ProcessDefinitionID, false, str_SolutionName, out processDefDoc, ref InputXML, out Message);

                // A null errorobj means the overload succeeded, filling processDefDoc with the
                // definition XML and Message with the new instance XML.
                if (errorobj == null)
                {
                    processInstDoc = new XmlDocument();
                    xmldoc = new XmlDocument();

                    startDate = System.DateTime.Today;

                    // Opject Manager Interface
                    omifce = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                    // THE STRUCTURE OF THE PROCESS INSTANCE XML IS AS FOLLOWS:
                    // 1. WORKFLOWPROCESSID - PRIMARY KEY FOR THE ENTITY "WORKFLOWPROCESS"
                    // 2. PROCESS_INFORMATION TYPE=RELATION -> WORKFLOWPROCESSINFO MODIFIED=TRUE -> WORKFLOWPROCESSINFOID (PHANTOM ID USED TO CREATE RELATION BETWEEN WORKFLOW PROCESS & WORKFLOW PROCESS INFORMATION)
                    // 3. RELEVANT DATAFILEDS - PHANTOM ID'S CORRESPONDING TO RELEVANT DATAFIELDS AND ALL THE ATTRIBUTES.
                    //                              ADDED IN CASE OF THE PROCESS DEFINITION BEING THE ROOT PROCESS.

                    // Output Process Instance Defintion XML
                    stringReader = new StringReader(Message);
                    // Message is parsed twice: once into a read-only XPathDocument to pick out the
                    // two IDs, and once below into xmldoc, the editable copy every later step
                    // appends to and that becomes InputXML.
                    processInstXPathDoc = new XPathDocument(stringReader);
                    processInfoRelationProcessInstNav = processInstXPathDoc.CreateNavigator();

                    // GET THE WORKFLOWPROCESSID AND PROCESS INFORMATION WORKFLOWPROCESSINFOID.
                    processInstXPath = "WORKFLOWPROCESS/WORKFLOWPROCESSID";
                    // SelectSingleNode returns null when the path is missing, so .Value then
                    // throws and the catch block reports CreateWorkflowProcessFailed; both IDs are
                    // therefore required in the instance XML.
                    strProcessInstanceID = processInfoRelationProcessInstNav.SelectSingleNode(processInstXPath).Value;

                    processInstXPath = "WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID";
                    // This WORKFLOWPROCESSINFOID keys the process information row whose DURATION
                    // and relevant data fields the update request sets.
                    strProcessInfoRelationProcessInstanceID = processInfoRelationProcessInstNav.SelectSingleNode(processInstXPath).Value;

                    // processInstXPathDoc is cleared so that it stays null unless the caller's
                    // InputXML is parsed below; that value is what
                    // CreateActivitiesAndTransitionsForProcess receives.
                    stringReader = null;
                    processInstXPathDoc = null;

                    xmldoc.LoadXml(Message);
                    processInstNode = xmldoc.SelectSingleNode("WORKFLOWPROCESS");

                    processStartDateNode = processInstNode.SelectSingleNode("STARTDATE");
                    // When STARTDATE has children, YEAR, MONTH and DAY must all exist and form a
                    // valid date; a missing child, a non-numeric value or, for example, a MONTH of
                    // 13 throws into the catch block.
                    if (processStartDateNode != null && processStartDateNode.HasChildNodes)
                    {
                       processStartYear= Convert.ToInt32(processStartDateNode.SelectSingleNode("YEAR").InnerText);
                       processStartMonth= Convert.ToInt32(processStartDateNode.SelectSingleNode("MONTH").InnerText);
                       processStartDay= Convert.ToInt32(processStartDateNode.SelectSingleNode("DAY").InnerText);

                        startDate = new DateTime(processStartYear,processStartMonth,processStartDay);
                    }

                    // Process Definition XML
                    navigator = processDefDoc.CreateNavigator();
                    // Example: a ProcessDefinitionID of P1 gives
                    // WORKFLOWPROCESS[WORKFLOWPROCESSID='P1'], matched at the root of the
                    // definition document.
                    processNavXPath = "WORKFLOWPROCESS[WORKFLOWPROCESSID='"+ ProcessDefinitionID +"']";
                    
                    processDefNav = navigator.SelectSingleNode(processNavXPath);

                    // The caller's InputXML, when given, is searched for the WORKFLOWPROCESS whose
                    // ProcessDefinitionID attribute matches; processInstNav is null if none
                    // matches, and only the start-and-end path uses it.
                    if (InputXML != null)
                    {
                        stringReaderForInstance = new StringReader(InputXML);
                        processInstXPathDoc = new XPathDocument(stringReaderForInstance);
                        processInstNav = processInstXPathDoc.CreateNavigator();

                        processNavXPath = "WORKFLOWPROCESS[@ProcessDefinitionID='" + ProcessDefinitionID + "']";
                        processInstNav = processInstNav.SelectSingleNode(processNavXPath);
                    }

                    
                    if (processDefNav != null)
                    {
                        //For Linkage of Process
                        activityIterator = processDefNav.Select(@"PROCESS_ACTIVITY/ACTIVITY");
                        // A definition with exactly two activities skips full activity creation:
                        // its DURATION, if present, is read, and ChildInstantiation is forced off
                        // so the start-and-end path below runs.
                        if (activityIterator.Count == 2)
                        {

                            if (processDefNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
                            {
                                //read 2 nodes of start and end with 0 duration.
                                strDuration = processDefNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                                // A non-numeric DURATION makes Convert.ToInt32 throw, which ends
                                // in the catch block.
                                duration = Convert.ToInt32(strDuration);
                                if (duration == 0)
                                {
                                    duration = Convert.ToInt32(ConvertDaysToMinutes(1));
                                }
                            }

                            // Changing the parameter affects only this call; it also turns off the
                            // timeline step further down, which runs only with ChildInstantiation
                            // set.
                            ChildInstantiation = false;
                        }
                    }
                    else
                    {
                        // No definition node matches the ID, so a NoDataFound error naming the ID
                        // is returned before any activity is built.
                        sb = new StringBuilder();
                        sb.AppendFormat("ProcessId {0}", ProcessDefinitionID);
                        error = new ALError(ErrorCodes.NoDataFound, "Process Definition does not exist", ErrorObjectType.Activity, "", ErrorType.Value, null, sb.ToString());
                        Message = error.Serialize();
                        return Message;
                    }

                    // CreateActivitiesAndTransitionsForProcess gets the navigator over the whole
                    // definition document rather than the filtered node, plus the parsed caller
                    // InputXML or null, and overwrites duration through its out parameter.
                    if (ChildInstantiation == true)
                    {
                        // Create all the Activities and transitions of the Process Definition in Process Instance
                        errorobj = CreateActivitiesAndTransitionsForProcess(ProcessDefinitionID, PackageDefinitionID, strProcessInstanceID, startDate
                                                                     , navigator, processInstXPathDoc, out duration, out strInputXML);
                        creationError = errorobj;

                        // A failure from CreateActivitiesAndTransitionsForProcess does not return
                        // at once; creationError keeps the error, the steps below still run, and
                        // that error is what the method finally returns.
                        if (errorobj == null)
                        {
                            // Load Process Definition XML from DB
                            processInstDoc = new XmlDocument();
                            // strInputXML holds a WORKFLOWPROCESS document with the created
                            // activities and transitions; only its PROCESS_ACTIVITY and
                            // PROCESS_TRANSITION children are copied, through ImportNode, because
                            // a node of another XmlDocument cannot be appended directly.
                            processInstDoc.LoadXml(strInputXML);

                            // Copy child nodes in Process Instance XML
                            processActivityNode = processInstDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY");
                            if (processActivityNode != null)
                            {
                                processInstNode.AppendChild(xmldoc.ImportNode(processActivityNode, true));
                            }

                            processTransitionNode = processInstDoc.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION");
                            if (processTransitionNode != null)
                            {
                                processInstNode.AppendChild(xmldoc.ImportNode(processTransitionNode, true));
                            }
                        }

                    }
                    else
                    {
                        // For linkages
                        processNavXPath = "WORKFLOWPROCESS";
                        // This path takes the first root WORKFLOWPROCESS of the definition without
                        // filtering by ID; CreateStartAndEndActivity returns the start and end
                        // activities in strInputXML and their transition in strTransitionInfoXML.
                        processDefNav = navigator.SelectSingleNode(processNavXPath);
                        if (processDefNav != null)
                        {
                            errorobj = CreateStartAndEndActivity(processDefNav, processInstNav, strProcessInstanceID, PackageDefinitionID,
                                                           ProcessDefinitionID, startDate, out strInputXML, out strTransitionInfoXML);
                            if (errorobj != null)
                            {
                                // A failure here returns at once with
                                // ActivityTransitionCreationFailed, carrying the current InputXML
                                // as detail.
                                error = new ALError(ErrorCodes.ActivityTransitionCreationFailed, "Start and End Activity creation failed", ErrorObjectType.Entity,
                                    "ENTITY", ErrorType.Value, null, InputXML);
                                Message = error.Serialize();
                                return Message;
                            }
                            // The start and end elements are appended only inside this DURATION
                            // check, so with no DURATION node they are not added to the instance
                            // XML and duration keeps any value set earlier.
                            if (processDefNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION") != null)
                            {
                                strDuration = processDefNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION").Value;
                                duration = Convert.ToInt32(strDuration);
                                // To cater for the DB flag, so we gen. 1 min 
                                if ((activityIterator.Count == 2) && (duration == 0))
                                {
                                    duration = Convert.ToInt32(ConvertDaysToMinutes(1));
                                }

                                // Append the start and end activities and their transition
                                processActivityNode = xmldoc.CreateElement("PROCESS_ACTIVITY");
                                // InnerXml parses the returned strings into the new wrapper
                                // elements, so both must be well-formed XML fragments or an
                                // XmlException reaches the catch block.
                                processActivityNode.InnerXml = strInputXML;
                                processTransitionNode = xmldoc.CreateElement("PROCESS_TRANSITION");
                                processTransitionNode.InnerXml = strTransitionInfoXML;
                                processInstNode.AppendChild(processActivityNode);
                                processInstNode.AppendChild(processTransitionNode);
                            }
                        }
                    }

                    // The timeline step runs only when full activity creation was done and
                    // CalculateTimeLineFlag is set; an error from CalculateTimeLine becomes the
                    // method's result through errorobj, yet InputXML is still rewritten.
                    if (ChildInstantiation == true)
                    {
                       if (CalculateTimeLineFlag == true)
                        {
                            //Setting time line to activities
                            errorobj = CalculateTimeLine(strProcessInstanceID, startDate, out strTimeLineXML, out strDuration, out completionDate);
                            if (errorobj == null && strTimeLineXML!=null)
                            {
                                xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(strTimeLineXML);

                                // descendant:: finds ACTIVITY elements under PROCESS_ACTIVITY at
                                // any depth of the timeline XML.
                                nodeList = xmlDoc.SelectNodes(@"descendant::PROCESS_ACTIVITY/ACTIVITY");
                                foreach (XmlNode node in nodeList)
                                {
                                    // strProcessInstanceID is reused here to hold each activity
                                    // ID; the UPDATEDATA step needs the process ID, but it runs
                                    // only when CalculateTimeLineFlag is false, so it never sees
                                    // this value.
                                    strProcessInstanceID = node.SelectSingleNode("ACTIVITYID").InnerText;
                                    activityNode = processInstNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID='" + strProcessInstanceID + "']");
                                    // A matching activity has its old STARTDATE and DUEDATE
                                    // removed before the timeline's copies are appended, so each
                                    // activity keeps a single copy of each.
                                    if (activityNode != null)
                                    {
                                        activityStartDateNode = activityNode.SelectSingleNode("STARTDATE");
                                        if (activityStartDateNode != null)
                                        {
                                            activityNode.RemoveChild(activityStartDateNode);
                                        }
                                        activityDueDateNode = activityNode.SelectSingleNode("DUEDATE");
                                        if (activityDueDateNode != null)
                                        {
                                            activityNode.RemoveChild(activityDueDateNode);
                                        }
                                        activityNode.AppendChild(xmldoc.ImportNode(node.SelectSingleNode("STARTDATE"), true));
                                        activityNode.AppendChild(xmldoc.ImportNode(node.SelectSingleNode("DUEDATE"), true));
                                       
                                    }
                                    else
                                    {
                                        // A timeline activity missing from the instance is
                                        // imported whole into PROCESS_ACTIVITY, and skipped if the
                                        // instance has no PROCESS_ACTIVITY element.
                                        tempNode = processInstNode.SelectSingleNode("PROCESS_ACTIVITY");
                                        if (tempNode != null)
                                        {
                                            tempNode.AppendChild(xmldoc.ImportNode(node, true));
                                        }
                                    }
                                }
                            }
                            InputXML = processInstNode.OuterXml;
                        }
                    }

                    if (CalculateTimeLineFlag == false)
                    {
                        // now update the EstimatedProcessDuration OF Start - End and UI Data fields of process in process level
                        process_RDF_XML = GetRDFXMLWithUpdatedPrimaryKeyValues(processInstNode);

                        // Update process with the duration from start to end activity and bdf's corresponding to phantoms set above.
                        sb = new StringBuilder(200);
                        // The update document uses MODIFIED='TRUE' elements keyed by the process
                        // ID and the process information ID read at the start; DUEDATE is the
                        // completionDate that GetDueDate derives from startDate and duration,
                        // split into DAY, MONTH and YEAR.
                        sb.AppendFormat(@"<WORKFLOWPROCESS MODIFIED='TRUE'>
                                         <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", strProcessInstanceID);

                        GetDueDate(startDate, duration.ToString(), out completionDate);
                        sb.Append("<DUEDATE><DAY>" + completionDate.Day.ToString() + "</DAY><MONTH>" + completionDate.Month.ToString()
                                  + "</MONTH><YEAR>" + completionDate.Year.ToString() + "</YEAR></DUEDATE>");

                        sb.AppendFormat(@"<PROCESS_INFORMATION TYPE='RELATION'>
					                        <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
					                        <WORKFLOWPROCESSINFOID>{0}</WORKFLOWPROCESSINFOID>
					                        <DURATION>{1}</DURATION>", strProcessInfoRelationProcessInstanceID, duration.ToString());

                        // need to insert data of bdfs on process instance for root process
                        if (!String.IsNullOrEmpty(process_RDF_XML))
                        {
                            // process_RDF_XML is inserted as raw markup, so it must already be
                            // well-formed; a null or empty value leaves RELEVANTDATAFIELDS out.
                            sb.AppendFormat(@"<RELEVANTDATAFIELDS>{0}</RELEVANTDATAFIELDS>", process_RDF_XML);
                        }

                        sb.Append(@"</WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS>");

                        //now calling the Updata data method for the process and 
                        omifce = null;
                        queue = null;
                        operation = null;

                        // A fresh OMInterface runs a queue holding the single ENTITY UPDATEDATA
                        // operation; any non-null result from Execute is treated as failure.
                        omifce = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                        queue = new OperationQueue(false);
                        operation = new Operation("ENTITY", "UPDATEDATA");
                        operation.AddParameter("INPUTXML", sb.ToString());
                        queue.AddOperation(operation);
                        strInputXML = queue.Xml;
                        errorobj = omifce.Execute(ref strInputXML);
                        if (errorobj != null)
                        {
                            sb = new StringBuilder();
                            sb.AppendFormat("ProcessId {0}", strProcessInstanceID);
                            // A failed update returns UpdateWorkflowProcessDurationFailed naming
                            // the process instance, and InputXML is not replaced by the built
                            // instance XML on this path.
                            error = new ALError(ErrorCodes.UpdateWorkflowProcessDurationFailed, "Error updating process duration.", ErrorObjectType.Activity, "", ErrorType.Value, null, sb.ToString());
                            Message = error.Serialize();
                            return Message;
                        }

                        // The in-memory instance is kept in step with the stored DURATION, so the
                        // InputXML passed back shows the duration just written.
                        tempNode = processInstNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION");
                        if (tempNode != null)
                        {
                            tempNode.InnerText = duration.ToString();
                        }
                    }
                    // InputXML is the ref output: the instance WORKFLOWPROCESS with any added
                    // activities, transitions and dates.
                    InputXML = processInstNode.OuterXml;
                }
                else
                {
                    // The overload's own error string is discarded and replaced by a NoDataFound
                    // error for the definition ID.
                    sb = new StringBuilder();
                    sb.AppendFormat("ProcessId {0}", ProcessDefinitionID);
                    error = new ALError(ErrorCodes.NoDataFound, "Process Definition not found.", ErrorObjectType.Activity, "", ErrorType.Value, null, sb.ToString());
                    Message = error.Serialize();
                    return Message;
                }

                // Reaching this line, if the creation of the activities and transitions failed,
                // that error is returned after the process has been partly built.
                return creationError ?? errorobj;
            }
            catch (Exception ex)
            {
                // The detail records InputXML as it stands when the exception occurs, which may
                // already be the rebuilt instance XML rather than the caller's input; the error is
                // logged for the tenant and returned, not thrown.
                string xml = "InputXML = " + InputXML;
                error = new ALError(ErrorCodes.CreateWorkflowProcessFailed, "Exception while creating Process.", ErrorObjectType.Activity,
                    "Entity", ErrorType.Error, ex, xml);

                Message = error.Serialize();
                ExceptionTracing.LogError(this.TenantName, Message);
                return Message;
            }
        }

        /// <summary>
        /// CreateTransition
        /// </summary>
        /// <param name="ProcessInstanceID"></param>
        /// <param name="InputXML"></param>
        /// <param name="TransitionInfoXML"></param>
        /// <returns></returns>
        public string CreateTransition(string ProcessInstanceID, ref string InputXML, out string TransitionInfoXML)
        {
            //Variable declaration
            XPathDocument xpathDocument = null;
            XPathNavigator navigator = null;
            XmlDocument transitionInfoXmlDoc = null;
            XPathNavigator transitionNav = null;
            XPathNavigator expressionNav = null;
            XPathNodeIterator iterator = null;
            XmlNode tempdocNode = null;
            XmlNode descNode = null;
            XmlNode qtyNode = null;
            XmlNode fromActNode = null;
            XmlNode toActNode = null;
            XmlNode expressionNode = null;
            XmlNode condNode = null;
            XmlNode tempNode = null;
            XmlNode operatorNode = null;
            XmlNode valueNode = null;
            XmlNode seqNumNode = null;
            XmlNode exprTypeNode = null;
            XmlNode procTransitionNode = null;
            XmlAttribute transitionTypeAttribute = null;
            StringReader stringReader = null;
            OperationQueue operationQueue = null;
            Operation operation = null;
            OMInterface omifce = null;
            string transitionXml = null;
            string strInputXML = null;
            int conditionCounter = 1;
            ALError error = null;
            
            // Unlike CreateProcess, an exception here is logged and then rethrown, so callers get
            // an error string for null input but an exception for malformed input.
            try
            {
                //Checking if Input XML is not Null
                if (InputXML != null)
                {
                    stringReader = new StringReader(InputXML);
                    xpathDocument = new XPathDocument(stringReader);
                    navigator = xpathDocument.CreateNavigator();
                }
                else
                {
                    // TransitionInfoXML must be assigned before returning because it is an out
                    // parameter; it is null on this path.
                    TransitionInfoXML = null;
                    error = new ALError(ErrorCodes.InputXMLCannotBeNull, "Input Xml Cannot be null", ErrorObjectType.Process, "ENTITY", 
                        ErrorType.Value, null,InputXML );
                    strInputXML = error.Serialize();
                    return strInputXML;
                }

                transitionInfoXmlDoc = new XmlDocument();
                // The output document is rooted at TRANSITION, the element sent to CREATEDATA.
                XmlNode transitionNode = transitionInfoXmlDoc.CreateElement("TRANSITION");
                transitionInfoXmlDoc.AppendChild(transitionNode);

                //Condition to check Whether Transition Name, Description Or Quantity is to be inserted
                if(navigator != null)
                {
                    // TRANSITIONNAME, QUANTITY and DESCRIPTION are optional and are copied as text
                    // only when present, in that order.
                    if (navigator.SelectSingleNode("TRANSITION/TRANSITIONNAME")!= null)
                    {
                        descNode =transitionInfoXmlDoc.CreateElement("TRANSITIONNAME");
                        descNode.InnerText = navigator.SelectSingleNode("TRANSITION/TRANSITIONNAME").Value;
                        transitionNode.AppendChild(descNode);
                    } 
                    if (navigator.SelectSingleNode("TRANSITION/QUANTITY") != null)
                    {
                        qtyNode = transitionInfoXmlDoc.CreateElement("QUANTITY");
                        qtyNode.InnerText = navigator.SelectSingleNode("TRANSITION/QUANTITY").Value;
                        transitionNode.AppendChild(qtyNode);
                    }
                    if (navigator.SelectSingleNode("TRANSITION/DESCRIPTION") != null)
                    {
                        descNode = transitionInfoXmlDoc.CreateElement("DESCRIPTION");
                        descNode.InnerText = navigator.SelectSingleNode("TRANSITION/DESCRIPTION").Value;
                        transitionNode.AppendChild(descNode);
                    }
                }
                  
                //Setting The From Activity tag in Activity Transition Info Xml Doc
                 fromActNode = transitionInfoXmlDoc.CreateElement("FROMACTIVITY");
                transitionTypeAttribute = transitionInfoXmlDoc.CreateAttribute("TYPE");
                transitionTypeAttribute.InnerText = "RELATION";
                fromActNode.Attributes.Append(transitionTypeAttribute);
                // FROMACTIVITY and TOACTIVITY are required: a missing ACTIVITYID makes .Value
                // throw on null, and the exception is logged and rethrown. Each is marked
                // TYPE='RELATION' and holds the activity ID as its text.
                fromActNode.InnerText = navigator.SelectSingleNode("TRANSITION/FROMACTIVITY/ACTIVITYID").Value;
                transitionNode.AppendChild(fromActNode);

                //Setting TO Activity Tag in Activity Transition Info Xml Doc
                toActNode = transitionInfoXmlDoc.CreateElement("TOACTIVITY");
                transitionTypeAttribute = transitionInfoXmlDoc.CreateAttribute("TYPE");
                transitionTypeAttribute.InnerText = "RELATION";
                toActNode.Attributes.Append(transitionTypeAttribute);
                toActNode.InnerText = navigator.SelectSingleNode("TRANSITION/TOACTIVITY/ACTIVITYID").Value;
                transitionNode.AppendChild(toActNode);

                //Setting the TransitionCondition Tag in the Transition Info Xml doc
                transitionNav =  navigator.SelectSingleNode("TRANSITION/TRANSITION_CONDITION");
                // TRANSITION_CONDITION is written only when the input has one; with no CONDITION
                // children it is written empty.
                if (transitionNav != null)
                {
                    expressionNode = transitionInfoXmlDoc.CreateElement("TRANSITION_CONDITION");
                    transitionTypeAttribute = transitionInfoXmlDoc.CreateAttribute("TYPE");
                    transitionTypeAttribute.InnerText = "RELATION";
                    expressionNode.Attributes.Append(transitionTypeAttribute);
                    transitionNode.AppendChild(expressionNode);
                    
                    // Each input CONDITION becomes one output CONDITION, with DATAFIELDID written
                    // as SCHEMAID and VALUE as CONDITIONVALUE; all four source children are
                    // required, or .Value throws on null.
                    iterator = transitionNav.Select("CONDITION");

                    //Condition to Check Transition Condition Is Available (Which is an Optional Tag)
                    while (iterator.MoveNext())
                    {
                       expressionNav = iterator.Current;
                        condNode = transitionInfoXmlDoc.CreateElement("CONDITION");
                       expressionNode.AppendChild(condNode);
                       
                       tempNode = transitionInfoXmlDoc.CreateElement("SCHEMAID");
                       tempNode.InnerText = expressionNav.SelectSingleNode("DATAFIELDID").Value;
                       condNode.AppendChild(tempNode);

                       operatorNode = transitionInfoXmlDoc.CreateElement("OPERATOR");
                       operatorNode.InnerText = expressionNav.SelectSingleNode("OPERATOR").Value;
                       condNode.AppendChild(operatorNode);

                       valueNode = transitionInfoXmlDoc.CreateElement("CONDITIONVALUE");
                       valueNode.InnerText = expressionNav.SelectSingleNode("VALUE").Value;
                       condNode.AppendChild(valueNode);

                       exprTypeNode = transitionInfoXmlDoc.CreateElement("EXPRESSIONTYPE");
                       exprTypeNode.InnerText = expressionNav.SelectSingleNode("EXPRESSIONTYPE").Value;
                       condNode.AppendChild(exprTypeNode);

                       seqNumNode = transitionInfoXmlDoc.CreateElement("SEQUENCENUMBER");
                       // Sequence numbers follow document order from 1: three CONDITION elements
                       // get 1, 2 and 3.
                       seqNumNode.InnerText = conditionCounter.ToString();
                       conditionCounter++;
                       condNode.AppendChild(seqNumNode);

                       // Appending condNode a second time does not duplicate it: AppendChild first
                       // removes a node that is already in the tree, and it is already the last
                       // child.
                       expressionNode.AppendChild(condNode);
                    }
                }

                //Setting The Process Instance ID in The Transition Info Xml Doc
                procTransitionNode = transitionInfoXmlDoc.CreateElement("PROCESS_TRANSITION");
                transitionTypeAttribute = transitionInfoXmlDoc.CreateAttribute("TYPE");
                transitionTypeAttribute.InnerText = "RELATION";
                procTransitionNode.Attributes.Append(transitionTypeAttribute);
                // PROCESS_TRANSITION ties the transition to the process instance by holding its ID
                // as text.
                procTransitionNode.InnerText =ProcessInstanceID;
                transitionNode.AppendChild(procTransitionNode);
                 
                omifce = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                operationQueue = new OperationQueue(false);
                operation = new Operation("ENTITY", "CREATEDATA");
                operation.AddParameter("INPUTXML", transitionInfoXmlDoc.OuterXml);
                operationQueue.AddOperation(operation);
                transitionXml = operationQueue.Xml;

                //Executing Create Data 
                strInputXML = omifce.Execute(ref transitionXml);

                TransitionInfoXML = transitionXml;
                return strInputXML;
            }
            catch (Exception ex)
            {
                error = new ALError(ErrorCodes.InputXMLCannotBeNull, "An Exception has occured in Create Transition Method.", ErrorObjectType.Process, "TRANSITION",
                    ErrorType.Error, ex, strInputXML);
                strInputXML = error.Serialize();
                ExceptionTracing.LogError(this.TenantName, strInputXML);
                throw ex;

            }   
        }
    }
}
