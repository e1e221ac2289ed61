using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Welbeza.Framework;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using System.IO;
using System.Data.OleDb;
using System.Data;
using System.Security;
using Welbeza.ProcessManager;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// This method loops through all the process details.  
        /// Which includes, all activities and their durations and the completed durations as well.  
        /// Given to a process, the method computes the percent done for all its activities and in turn for the process. 
        /// </summary>
        /// <param name="ProcessID"></param>
        /// <param name="GetAllActivities"></param>
        /// <returns></returns>
        public string CalculatePercentDoneForParent(string ProcessID, bool GetAllActivities)
        {
            var SearchXML = new StringBuilder(250);
            var UpdateXML = new StringBuilder(100);
            var ProcessXML = new StringBuilder(100);
            XmlDocument ProcessDoc;
            XmlNode ProcessNode;
            string Method;
            ALError CommonInputVasError;
            string ActivityID;
            string ActInfoID;
            string ProcID;
            string ProcInfoID;
            StringReader oXmlStringReader = null;
            XPathDocument oXPathDocument = null;
            XPathNavigator oXPathNavigator = null;
            XPathNavigator ProcessNavigator = null;
            XPathNavigator ProcessInfoNavigator = null;
            XPathNavigator ActivityNavigator = null;
            XPathNavigator ParentProcessNavigator = null;
            string OutputXML = null;
            ulong ProcessDuration = 0;
            ulong ProcessCompletedDuration = 0;
            ulong actCompletedDuration = 0;
            ulong actDuration = 0;
            double percentageDone = 0;
            OMInterface oOMInterface = null;
            string Output;
            ALError oError = null;
            StringBuilder strbTemp = null;
            string strTemp;
            Output = null;

            try
            {
                oOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);

                // The ProcessID is escaped so that it cannot break the search XML. The search
                // pulls the process's info record, its subflow activity, and that activity's
                // owning process in a single call.
                SearchXML.AppendFormat(@"<SEARCH>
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
			                                            </SELECTLIST>
		                                            </RELATIONSHIP>
		                                            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
					                                            <ALIAS>ACTIVITYID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
						                                            <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
					                                            </EXPRESSION>
				                                            </SELECTLIST>
			                                            </RELATIONSHIP>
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
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>", SecurityElement.Escape(ProcessID));

                // Get the entire process'(AS IS THE ARGUMENT) activities and the workflowprocessinfo's related to the process
                // get the concerned process
                // GetValues OR GetHirarchialData
                Output = oOMInterface.GetHierarchialData(SearchXML.ToString(), ref OutputXML);

                // if the method returns NULL
                if (Output == null)
                {
                    // A null result from GetHierarchialData means success, with the data held in
                    // OutputXML. Any other value is an error string and is returned as it stands.
                    oXmlStringReader = new StringReader(OutputXML);
                    oXPathDocument = new XPathDocument(oXmlStringReader);
                    oXPathNavigator = oXPathDocument.CreateNavigator();
                    // The search filters on a single WORKFLOWPROCESSID, so only the first
                    // WORKFLOWPROCESS is read. If nothing matches, the next line throws and the
                    // catch reports it.
                    ProcessNavigator = oXPathNavigator.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                    // Retrieving all the process information details of the current process
                    ProcessInfoNavigator = ProcessNavigator.SelectSingleNode("PROCESS_INFORMATION");
                    // if the process has a process information details, we will update the percent complete value in the workflowprocessinfo only
                    if ((ProcessInfoNavigator != null) && ProcessInfoNavigator.HasChildren)
                    {
                        ProcInfoID = ProcessInfoNavigator.SelectSingleNode("WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").Value;
                        // Convert.ToUInt64 throws on negative, empty or non-numeric durations. Any
                        // of these is caught below and returned as a serialized exception error.
                        ProcessDuration = Convert.ToUInt64(ProcessInfoNavigator.SelectSingleNode("WORKFLOWPROCESSINFO/DURATION").Value);
                        ProcessCompletedDuration = Convert.ToUInt64(ProcessInfoNavigator.SelectSingleNode("WORKFLOWPROCESSINFO/COMPLETEDDURATION").Value);

                        ProcessXML.AppendFormat(@"<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>
                                                                <PROCESS_INFORMATION TYPE='RELATION'>
                                                                    <WORKFLOWPROCESSINFO MODIFIED='TRUE'>
                                                                        <WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>
                                                                        <DURATION>{2}</DURATION>
                                                                        <COMPLETEDDURATION>{3}</COMPLETEDDURATION>
                                                                    </WORKFLOWPROCESSINFO>
                                                                </PROCESS_INFORMATION>", ProcessID, ProcInfoID, ProcessDuration.ToString(), ProcessCompletedDuration.ToString());
                        
                        ProcessDoc = new XmlDocument();
                        ProcessNode = ProcessDoc.CreateElement("WORKFLOWPROCESS");
                        ProcessNode.InnerXml = ProcessXML.ToString();
                        // The process node built above carries only the ID and the duration pair.
                        // CalculatePercentDone returns its figures through out parameters, which
                        // are then written to the subflow activity.
                        Output = CalculatePercentDone(ProcessNode, ProcessDuration, ProcessCompletedDuration, GetAllActivities, out percentageDone, out actCompletedDuration, out actDuration);
                        if (Output != null)
                        {
                            oError = new ALError(ErrorCodes.ErrorWhileCalculatingPercentDone, "Error while calculating percent done for the given process.", ErrorObjectType.Process, "ENTITY", ErrorType.Warning, null, Output);
                            Output = oError.Serialize();
                            return Output;
                        }
                        

                        // if the Process has a parent process, first update the percent done for all the activities and then 
                        // call this function to update the percentage done for all its parent process
                        // this also includes, getting all the sub process for the parent activity and updating the percentage as well
                        
                        // GO to this activity to find the parent process, if any
                        ActivityNavigator = ProcessNavigator.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                        // The subflow activity that owns this process is updated before moving to
                        // the parent. This gives the parent's own percent-done calculation the
                        // activity's new figures to work from.
                        if ((ActivityNavigator != null) && ActivityNavigator.HasChildren)
                        {
                            strbTemp = new StringBuilder(100);
                            ActivityID = ActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
                            ActInfoID = ActivityNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").Value;
                            // The values are placed by position: {2} fills DURATION and {3} fills
                            // COMPLETEDDURATION, so reordering the arguments changes which stored
                            // field each figure lands in. PERCENTDONE is rounded with
                            // Convert.ToInt32, which uses banker's rounding: 42.5 becomes 42 and
                            // 43.5 becomes 44.
                            strbTemp.AppendFormat(@"<INPUTXML>
                                                                        <OPERATION>
                                                                            <OBJECTNAME>ENTITY</OBJECTNAME>
                                                                            <METHOD>UPDATEDATA</METHOD>
                                                                            <PARAM Name='INPUTXML'>
                                                                                <ACTIVITY MODIFIED='TRUE'>
                                                                                <ACTIVITYID>{0}</ACTIVITYID>
                                                                                <ACTIVITY_INFORMATION TYPE='RELATION'>
                                                                                        <ACTIVITYINFORMATION MODIFIED='TRUE'>
                                                                                            <ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>
                                                                                            <DURATION>{2}</DURATION>
                                                                                            <COMPLETEDDURATION>{3}</COMPLETEDDURATION>
                                                                                            <PERCENTDONE>{4}</PERCENTDONE>
                                                                                        </ACTIVITYINFORMATION>
                                                                                    </ACTIVITY_INFORMATION>
                                                                                </ACTIVITY>
                                                                            </PARAM>
                                                                        </OPERATION>
                                                                        <TRANSACTION>TRUE</TRANSACTION>
                                                                    </INPUTXML>", ActivityID, ActInfoID, actDuration.ToString(), actCompletedDuration.ToString(), Convert.ToInt32(percentageDone).ToString());
                            
                            strTemp = strbTemp.ToString();
                            Method = strTemp;
                            Output = oOMInterface.Execute(ref Method);
                            if (Output != null)
                            {
                                Output = PrepareErrorXML(Output, ErrorCodes.ActivityErrorInCalculatingParentProcessPercentDone, ErrorObjectType.Activity);
                                return Output;
                            }
                            
                        }
                        // Go to this node, to find our if the current process has a parent process
                        ParentProcessNavigator = ProcessNavigator.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");
                        // The parent process is reached through the subflow activity's
                        // PROCESS_ACTIVITY relation. A process with no subflow activity is a
                        // top-level process, and the walk stops there.
                        if ((ParentProcessNavigator != null) && ParentProcessNavigator.HasChildren)
                        {
                            ProcID = ParentProcessNavigator.SelectSingleNode("WORKFLOWPROCESSID").Value;
                            // this recursive function call will repeat all of the above steps with the parent process and its activities
                            // and thus all the way upto the top parent process
                            Output = CalculatePercentDoneForParent(ProcID, GetAllActivities);
                        }
                    }
                }

                return Output;
            }
            catch (Exception ex)
            {

                strbTemp = new StringBuilder(10);
                strbTemp.Append("ProcessID = " + ProcessID);

                // Exceptions are logged and then returned as serialized ALError XML, never
                // rethrown. Callers must therefore treat any non-null string as failure.
                oError = new ALError(ErrorCodes.ErrorWhileCalculatingPercentDone, 
                    "Exception while calculating percent done for parent.", 
                    ErrorObjectType.Process, "Entity", ErrorType.Exception,
                    ex, strbTemp.ToString());
                Output = oError.Serialize();
                ExceptionTracing.LogError(TenantName, Output);
            }
            return Output;
        }


        ////////

        //*************************************Method Header*************************************
        //Method Name	 : CreateActivitiesAndTransitionsForProcess
        //Input Type:	 : string,string,string,datetime,XPathNavigator,XPathDocument
        //Output Type	 : string
        //ByRef	      	: int,string
        //Function calls : GetActivitySequence, BFS_ForCreateProcess, CreateTransitionInputXML, DeleteCreatedActivitiesAndProcess
        //Purpose	 : takes in the process defintion ID, package definition ID, instance ID of the process, process start date, xpath navigator
        //                        to the xpdl document and the input document used for default values. Creates the activities of the process
        //                        and then its transitions. The outputXML will contain the created process with its activities and transitions.
        //                        It will return null on success and will return a string with the error message in the error xml format
        //                        if the activities or the transitions are not created. 
        //Algorithm	 :
        //'**************************************************************************************
        public string CreateActivitiesAndTransitionsForProcess(string ProcessDefinitionID, string PackageDefinitionID, string ProcessInstanceID, DateTime ProcessStartDate, XPathNavigator XPDLNavigator, XPathDocument InputDocument, out int ProcessDuration, out string OutputXML)
        {
            XPathDocument oXPathDocument = null;
            XmlDocument oXMLXPDLDocument = null;
            XmlDocument oInputXMLDocument = null;
            XmlDocument oReturnOutputXMLDoc = null;
            Array strActivitySequence = null;
            XPathNavigator XPathNavigator = null;
            XPathNavigator InputXPathNavigator = null;
            XPathNavigator InputNode = null;
            XPathNodeIterator oXPathNodeIterator = null;
            XPathNavigator oXPathNavigator = null;
            XmlNode oXMLXPDLNode = null;
            XmlNode oReturnXMLNode = null;
            XmlNode oXMLInputNode = null;
            XmlNode oSequenceNode = null;
            XmlNode oTransitionIDNode = null;
            XmlNodeList oXMLXPDLNodeList = null;
            string strInput;
            string returnString = null;
            string XPath;
            string XPDLTransitionXML;
            string strTransitionID;
            string strXML;
            StringReader oXmlReader = null;
            string Output;
            string strOutputXML;
            StringBuilder ObjStrBuilder = null;
            string Method;
            OMInterface oOMInterface = null;
            int ActDefCounter = 0;
            Hashtable ActivityTable = new Hashtable();
            Hashtable ActivityHashTable = new Hashtable();

            ALError oError = null;
            StringBuilder strbTemp = null;
            string strTemp;

            try
            {
                Output = null;
                OutputXML = null;
                oXMLXPDLDocument = new XmlDocument();
                oReturnOutputXMLDoc = new XmlDocument();
                oInputXMLDocument = new XmlDocument();
                ProcessDuration = 0;
                oOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);

                // ---- Creating the XML to be retured as outputXML ----
                // Here we create the XML and prepare it, so that it contains all the details which the calling file requires
                // This helps us to do a BFS creation of the activities and also help us in updating the transition as we go along
                // so once the activities are prepared by this BFS, this OutputXML will return them in a XML format, thus helping the calling 
                // file to provide all the required interfaces for all the activities for the defined workflow.

                // XPDL related infromation
                XPath = "WORKFLOWPROCESS/PROCESS_TRANSITION";
                XPathNavigator = XPDLNavigator.SelectSingleNode(XPath);

                if (XPathNavigator != null)
                {
                    oXMLXPDLDocument.LoadXml(XPathNavigator.OuterXml);
                    // If the definition has no PROCESS_TRANSITION, oXMLXPDLNode stays null and no
                    // input transitions are merged. The XPDL document then stays empty, so no
                    // transitions are created later.
                    oXMLXPDLNode = oXMLXPDLDocument.SelectSingleNode("PROCESS_TRANSITION");
                }

                // Input validations related information
                if (InputDocument != null)
                {
                    InputXPathNavigator = InputDocument.CreateNavigator();
                    InputNode = InputXPathNavigator.SelectSingleNode(XPath);
                    if (InputNode != null)
                    {
                        oInputXMLDocument.LoadXml(InputNode.OuterXml);
                        // Input transitions without a TransitionDefinitionID are extra transitions
                        // not present in the definition. They are copied into the XPDL transition
                        // list so they are created along with the defined ones. Those that carry
                        // the attribute are instead matched to a definition below.
                        if (oXMLXPDLNode != null)
                        {
                            XmlNodeList oProcessTransitionNodeList = oInputXMLDocument.SelectNodes("PROCESS_TRANSITION/TRANSITION");
                            foreach(XmlNode oProcessTransitionNode in oProcessTransitionNodeList) 
                            {
                                XmlNode objAttribute = oProcessTransitionNode.Attributes.GetNamedItem("TransitionDefinitionID");
                                if(objAttribute == null) {
                                    oXMLXPDLNode.AppendChild(oXMLXPDLDocument.ImportNode(oProcessTransitionNode, true));
                                }
                                
                            }
                        }
                    }
                }

                // creating XML that will be returned with the element and the subelment to all the activity elements which will be added to the element
                oReturnXMLNode = oReturnOutputXMLDoc.CreateElement("WORKFLOWPROCESS");
                oReturnOutputXMLDoc.AppendChild(oReturnXMLNode);

                // creating the workflowprocess id element under the WORKFLOWPROCESS pq 
                oSequenceNode = oReturnOutputXMLDoc.CreateElement("WORKFLOWPROCESSID");
                oSequenceNode.InnerText = ProcessInstanceID;
                oReturnXMLNode.AppendChild(oSequenceNode);

                // creating the PROCESS_ACTIVITY element which will contain all the activity constructor element added as child element
                oSequenceNode = oReturnOutputXMLDoc.CreateElement("PROCESS_ACTIVITY");
                ((XmlElement)oSequenceNode).SetAttribute("TYPE", "RELATION");
                oReturnXMLNode.AppendChild(oSequenceNode);

                // creating the PROCESS_TRANSITION element which will contain all the transition constructor element added as child element
                oXMLXPDLNode = oReturnOutputXMLDoc.CreateElement("PROCESS_TRANSITION");
                oReturnXMLNode.AppendChild(oXMLXPDLNode);

                XPath = "WORKFLOWPROCESS";
                XPathNavigator = XPDLNavigator.SelectSingleNode(XPath);
                
                // Without a WORKFLOWPROCESS node in the definition, nothing is created and the
                // method returns null with OutputXML null.
                if (XPathNavigator != null)
                {
                    strActivitySequence = GetActivitySequence(XPathNavigator);
                    
                    if (strActivitySequence != null)
                    {
                        // Get the leangth of the Strin array (sequence of activities
                        ActDefCounter = strActivitySequence.Length;
                    }
                
                    // Create the activities for all the different root activity definitions
                    // in the XPDL for the process instance
                    for (int intCount = 0; intCount < ActDefCounter; intCount++) 
                    {
                        strTemp = (string)strActivitySequence.GetValue(intCount);
                        #region AddedThreadTOCreateActivity
                        CreateActivityOnThread oThread = new CreateActivityOnThread(ProcessDefinitionID, PackageDefinitionID, strTemp, ProcessStartDate);
                        XPath = "WORKFLOWPROCESS";
                        XPathNavigator = XPDLNavigator.SelectSingleNode(XPath);
                        oThread.XPDLProcessNavigator = XPathNavigator;
                        oThread.SequenceNumber = intCount + 1;
                        oThread.ProcessInstanceID = ProcessInstanceID;
                        if (InputDocument != null)
                        {
                            oThread.InputDocument = InputDocument;
                        }
                        oThread.TestCreatedActivites = ActivityTable;
                        oThread.TestActivitiesToCreate = ActivityHashTable;
                        oThread.ReturnOutputXMLDoc = oReturnOutputXMLDoc;
                        oThread.XPDLTransitionDocument = oXMLXPDLDocument;
                        oThread.ProcessActivityNode = oSequenceNode;

                        // Activities are created one root definition at a time, in the order given
                        // by GetActivitySequence. The same ActivityTable, ActivityHashTable and
                        // output document are shared across iterations, so later roots can see
                        // what earlier ones created.
                        returnString = BFS_ForCreateProcess(oThread);
                        // The first failure stops the loop. Roots later in the sequence are never
                        // attempted.
                        if (!string.IsNullOrEmpty(returnString))
                        {
                            break;
                        }
                        #endregion
                    }

                    if (!string.IsNullOrEmpty(returnString))
                    {
                        // On failure the whole process instance is deleted. The creation error is
                        // returned unless the delete itself fails, in which case the delete error
                        // is returned instead.
                        returnString = DeleteCreatedActivitiesAndProcess(ProcessInstanceID) ?? returnString;
                    }
                    else
                    {
                        #region Updation of NextActivity
                        if (oXMLXPDLDocument != null)
                        {
                            ObjStrBuilder = new StringBuilder(1000);
                            oXMLXPDLNodeList = oXMLXPDLDocument.SelectNodes("PROCESS_TRANSITION/TRANSITION");
                            // With no transitions the builder stays empty, so the check below
                            // skips the Execute call.
                            if (oXMLXPDLNodeList.Count > 0)
                            {
                                ObjStrBuilder.Append("<INPUTXML>");

                                foreach (XmlNode oXMLTransitionNode in oXMLXPDLNodeList) // For each of the transition nodes
                                {
                                    XPDLTransitionXML = oXMLTransitionNode.OuterXml;
                                    oTransitionIDNode = oXMLTransitionNode.SelectSingleNode("TRANSITIONID");
                                    if (oTransitionIDNode != null)
                                    {
                                        strTransitionID = oTransitionIDNode.InnerText;
                                        // xpath for getting the value from input 
                                        XPath = "descendant::TRANSITION[@TransitionDefinitionID='" + strTransitionID + "']";
                                        // get the xpath navigator pointing to the transition node of the current input refrence taken for the activity
                                        if (InputDocument != null)
                                        {
                                            InputXPathNavigator = InputDocument.CreateNavigator();
                                            InputNode = InputXPathNavigator.SelectSingleNode(XPath);
                                        }
                                    }
                                    // ActivityTable holds the activities created by the loop
                                    // above. It lets each transition be tied to the created
                                    // activity instances.
                                    CreateTransitionInputXML(XPDLNavigator, ActivityTable, XPDLTransitionXML, InputNode, ProcessInstanceID, out strInput);
                                    ObjStrBuilder.Append(strInput);
                                }
                                ObjStrBuilder.AppendFormat(@"<TRANSACTION>TRUE</TRANSACTION>
                                                            </INPUTXML>");
                            }

                            // Create the transitions
                            // However, this should not be called if the Transition xml is empty
                            if (!string.IsNullOrEmpty(ObjStrBuilder.ToString()))
                            {
                                Method = ObjStrBuilder.ToString();
                                OMInterface oOM = new OMInterface(UserID, CurrentLanguage, TenantName);
                                // A transition failure returns straight away. The process and the
                                // activities already created are not deleted on this path.
                                returnString = oOM.Execute(ref Method);
                                if (returnString != null)
                                {
                                    returnString = PrepareErrorXML(returnString, ErrorCodes.ProcessErrorToSetDefaultValueWhileCreatingProcess, ErrorObjectType.Process);
                                    return returnString;
                                }

                                ObjStrBuilder.Remove(0, ObjStrBuilder.Length);
                                // The XML held in Method after Execute is read back. Its
                                // TRANSITION nodes become the PROCESS_TRANSITION content of the
                                // returned OutputXML.
                                oXmlReader = new StringReader(Method);
                                 oXPathDocument = new XPathDocument(oXmlReader);
                                XPathNavigator = oXPathDocument.CreateNavigator();
                                oXPathNodeIterator = XPathNavigator.Select("INPUTXML/OPERATION/PARAM/TRANSITION");
                                while (oXPathNodeIterator.MoveNext())
                                {
                                    ObjStrBuilder.Append(oXPathNodeIterator.Current.OuterXml);
                                }
                                oXMLXPDLNode.InnerXml = ObjStrBuilder.ToString();
                            }
                        }
                        #endregion
                    }
                    // OutputXML is set even on the failure path after the delete, and it then
                    // describes activities that were removed. It is only left null when the
                    // WORKFLOWPROCESS node is absent.
                    OutputXML = oReturnOutputXMLDoc.OuterXml;
                }
                return returnString;
            }
            catch (Exception ex)
            {
                strbTemp = new StringBuilder(10);
                strbTemp.Append("ProcessID = " + ProcessInstanceID);

                oError = new ALError(ErrorCodes.CreateActivitiesAndTransitionsForProcessFailed, "Exception while creating activities and transitions for process.", ErrorObjectType.Process, "Entity", ErrorType.Exception, ex, strbTemp.ToString());
                Output = oError.Serialize();
                ExceptionTracing.LogError(TenantName, Output);
                // ProcessDuration is never set above zero in this method. The reset only keeps the
                // out parameter defined on the exception path.
                ProcessDuration = 0;
                OutputXML = null;
            }

            return Output;
        }

        private string DeleteCreatedActivitiesAndProcess(string ProcessInstanceID) {
            string returnString;
            OMInterface oOM;
            StringBuilder ObjStrBuilder;
            string Method;

            ObjStrBuilder = new StringBuilder(250);
            oOM = new OMInterface(UserID, CurrentLanguage, TenantName);
            ObjStrBuilder.Remove(0, ObjStrBuilder.Length);
            // TRANSACTION is False for this single delete. The instance ID is escaped before being
            // placed in the ENTITYID parameter.
            ObjStrBuilder.AppendFormat(@"<INPUTXML>
	                                                    <TRANSACTION>False</TRANSACTION>
	                                                    <OPERATION>
		                                                    <OBJECTNAME>ENTITY</OBJECTNAME>
		                                                    <METHOD>DELETE</METHOD>
		                                                    <PARAM Name='ENTITYID'>{0}</PARAM>
		                                                    <PARAM Name='ENTITYTYPENAME'>WORKFLOWPROCESS</PARAM>
	                                                    </OPERATION>
                                                    </INPUTXML>", SecurityElement.Escape(ProcessInstanceID));

            Method = ObjStrBuilder.ToString();
            returnString = oOM.Execute(ref Method);
            // A null result from Execute means the delete succeeded. Any other value is wrapped as
            // a process-delete error.
            if (returnString != null)
            {
                returnString = PrepareErrorXML(returnString, ErrorCodes.ProcessDeleteProcessErrorWhileCreatingProcess, ErrorObjectType.Process);
                return returnString;
            }

            return returnString;
        }
    }
}
