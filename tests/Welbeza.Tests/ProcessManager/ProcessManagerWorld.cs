/*
 * Builds, once per test process, the shared setup the process manager tests run against, and
 * offers helpers to create and read processes through ProcessManagerServiceClient. The first read
 * of Get runs the constructor. It logs in as the admin, registers the utility service's WSDL, and
 * creates a package whose NUMBER activity refers to that WSDL's id. The ids it sets are then read
 * by the tests. Service builds a fresh client carrying this session, while Ok and Text turn the
 * service's string results into assertions and values. Package, TwoStepPackage and their private
 * builders assemble the definition XML by plain string concatenation.
 */
using System;
using System.Net;
using System.Xml;
using Welbeza.Tests.ALServices;
using Xunit;

namespace Welbeza.Tests.ProcessManager
{
    /// <summary>
    /// What the process manager tests share, made once through ALProcessManagerWS: the Admin's session, the utility
    /// service's WSDL registered for the web-service activity, and the package "Publish": MAIN (Start, Prepare, Check
    /// = subflow CHILD, Number = GetNextID of ALUtilityWS into the process's WORKFLOWPROCESSUNIQUEID, End) and CHILD
    /// (Start, Read, End), whose formal parameter takes MAIN's DESCRIPTION.
    /// </summary>
    public class ProcessManagerWorld
    {
        /// <summary>
        /// The instance is held for the life of the test process, so the WSDL registration and
        /// package creation happen once rather than per test.
        /// </summary>
        private static ProcessManagerWorld s_World;
        /// <summary>
        /// The constructor sets these from the admin impersonation, and every header built by
        /// Service copies them.
        /// </summary>
        public ulong SessionID, UserID;
        /// <summary>
        /// PackageID serves as the package id, the suffix of the package name and the subflow's
        /// package reference; WSDLID is the id of the registered utility WSDL.
        /// </summary>
        public string PackageID, WSDLID;

        public static ProcessManagerWorld Get
        {
            // The instance is created on first read. If the constructor throws, s_World stays
            // null, so a later Get tries the whole setup again.
            get { return s_World ?? (s_World = new ProcessManagerWorld()); }
        }

        private ProcessManagerWorld()
        {
            string strWSDLXML = null;
            string strPackageXML = null;
            XmlDocument objWSDLDoc = new XmlDocument();

            // This has to come first: Service below sends SessionID and UserID in its header, so
            // both must be filled before the first call.
            InfrastructureServiceTests.ImpersonateAdmin(out SessionID, out UserID);
            using (WebClient objClient = new WebClient())
            {
                // The utility service's WSDL is fetched over HTTP and parsed, so that only its
                // root element's XML is placed inside the WSDL element below.
                objWSDLDoc.LoadXml(objClient.DownloadString(ALCommon.GetWebServiceURL("ALUtilityWS") + "?wsdl"));
            }
            strWSDLXML = "<REGISTEREDWSDL><WEBSERVICEPROTOCOL>SOAP</WEBSERVICEPROTOCOL><ANONYMOUSACCESS>1</ANONYMOUSACCESS><WSDL>" +
                objWSDLDoc.DocumentElement.OuterXml + "</WSDL></REGISTEREDWSDL>";
            // CreateWSDL writes the stored record back into strWSDLXML, and that is where the new
            // REGISTEREDWSDLID is read from.
            Ok(Service().CreateWSDL(ref strWSDLXML));
            WSDLID = Text(strWSDLXML, "REGISTEREDWSDL/REGISTEREDWSDLID");
            // The same new id names the package and is passed as the subflow package, so CHECK's
            // subflow points to CHILD inside this very package.
            PackageID = NewID();
            strPackageXML = Package(PackageID, WSDLID, PackageID);
            Ok(Service().CreatePackageDefinition(ref strPackageXML));
        }

        public ProcessManagerServiceClient Service()
        {
            ProcessManagerServiceClient objService = new ProcessManagerServiceClient();
            // Each call gets a new client whose header carries this session under the shared
            // tenant name, in English.
            objService.ALServiceHeaderValue = new PMServiceHeader { SessionID = SessionID, UserID = UserID, TenantName = InfrastructureServiceTests.Tenant, Language = "English" };
            return objService;
        }

        public static string NewID()
        {
            ulong ulID = 0;
            // GenerateUniqueID fills ulID and reports an error through its return value, which
            // must be null here.
            Assert.Null(ALCommon.GenerateUniqueID(ref ulID));
            return ulID.ToString();
        }

        public static void Ok(string ErrorXML)
        {
            // A null or empty string counts as success; otherwise the returned error XML becomes
            // the assertion's message.
            Assert.True(string.IsNullOrEmpty(ErrorXML), ErrorXML);
        }

        public static string Text(string XML, string XPath)
        {
            XmlDocument objDoc = new XmlDocument();
            XmlNode objNode = null;
            objDoc.LoadXml(XML);
            objNode = objDoc.SelectSingleNode(XPath);
            // The method returns null when the XPath matches nothing instead of throwing, so
            // callers can check for a missing element.
            return objNode == null ? null : objNode.InnerText;
        }

        /// <summary>
        /// A new process of MAIN (of the package PackageDefinitionID, the world's by default) with its activities,
        /// transitions and the CHILD subflow process; InputXML gives its own values (WORKFLOWPROCESS ProcessDefinitionID='MAIN').
        /// </summary>
        public XmlDocument CreateProcess(string InputXML = null, string PackageDefinitionID = null)
        {
            string strProcessXML = InputXML;
            XmlDocument objProcessDoc = new XmlDocument();
            // ChildInstantiation is true and the timeline is not calculated. A null InputXML is
            // sent as it is, and the reply holding the created process replaces it; ChildID later
            // reads CHILD's id from under SUBFLOWACTIVITY in that reply.
            Ok(Service().CreateProcess(PackageDefinitionID ?? PackageID, "MAIN", true, false, "PM", ref strProcessXML));
            objProcessDoc.LoadXml(strProcessXML);
            return objProcessDoc;
        }

        /// <summary>
        /// The id of the activity named Name in the created process (CHILD's activities under the subflow).
        /// </summary>
        public static ulong ActivityID(XmlDocument ProcessDoc, string Name)
        {
            // The // search also reaches CHILD's activities. Both processes have activities named
            // Start and End, so for those names the first match in document order is returned. An
            // unknown name throws, because SelectSingleNode yields null.
            return ulong.Parse(ProcessDoc.SelectSingleNode("//ACTIVITY[ACTIVITYNAME='" + Name + "']/ACTIVITYID").InnerText);
        }

        public static ulong ProcessID(XmlDocument ProcessDoc)
        {
            // The path starts at the root WORKFLOWPROCESS, so it reads MAIN's own id and not the
            // nested subflow process's id.
            return ulong.Parse(ProcessDoc.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
        }

        public static ulong ChildID(XmlDocument ProcessDoc)
        {
            // This reads the id of the process nested under the subflow activity, the instance of
            // CHILD.
            return ulong.Parse(ProcessDoc.SelectSingleNode("//SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").InnerText);
        }

        /// <summary>
        /// The process read back with its activities (name, status, dates) and process information.
        /// </summary>
        public XmlDocument GetProcess(ulong ProcessID)
        {
            string strProcessXML = null;
            XmlDocument objProcessDoc = new XmlDocument();
            // The association XML asks for each activity's id, name, status and dates, plus the
            // transitions and process information. The attributes XML picks the process fields,
            // including WORKFLOWPROCESSUNIQUEID, the field that NUMBERFIELD is stored in.
            Ok(Service().GetProcess(ProcessID, "<ASSOCIATION><PROCESS_ACTIVITY Type='RELATION'><ACTIVITYID/><ACTIVITYNAME/><STATUS/>" +
                "<STARTDATE/><DUEDATE/></PROCESS_ACTIVITY><PROCESS_TRANSITION Type='RELATION'/><PROCESS_INFORMATION Type='RELATION'/></ASSOCIATION>",
                "<WORKFLOWPROCESS><WORKFLOWPROCESSID/><PROCESSNAME/><STATUS/><DESCRIPTION/><WORKFLOWPROCESSUNIQUEID/></WORKFLOWPROCESS>", ref strProcessXML));
            objProcessDoc.LoadXml(strProcessXML);
            return objProcessDoc;
        }

        public string Status(ulong ProcessID, string ActivityName)
        {
            // The path is anchored at the top process's PROCESS_ACTIVITY rather than searching
            // with //, unlike ActivityID. An unknown name throws when InnerText is read from null.
            return GetProcess(ProcessID).SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY[ACTIVITYNAME='" + ActivityName + "']/STATUS").InnerText;
        }

        public static string Package(string PackageID, string WSDLID, string SubflowPackageID)
        {
            // This text is shared by PREPARE, CHECK, NUMBER and READ, and each of them adds its
            // own IMPLEMENTATIONTYPE right after it.
            string strTask = "<STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY><ACTIVITYTYPE>Implementation</ACTIVITYTYPE>";
            string strFacets = "<PROCESS_RELATEDFACETS><FACET><RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME>" +
                "<FACETTYPENAME>WORKFLOWINFORMATION</FACETTYPENAME></FACET></PROCESS_RELATEDFACETS>";
            // Places a data field in the database on the WORKFLOWPROCESS entity, with
            // PrimaryKeyValue left empty in the definition.
            string strOnProcess = "<STORAGE><INDATABASE>True</INDATABASE><NAVIGATIONPATH><WORKFLOWPROCESS PrimaryKeyName='WORKFLOWPROCESSID' PrimaryKeyValue='' Type='ENTITY'/></NAVIGATIONPATH></STORAGE>";
            // MAIN maps NUMBERFIELD to WORKFLOWPROCESSUNIQUEID and RESULTFIELD to DESCRIPTION.
            // CHECK passes RESULTFIELD as actual parameter 1 to CHILD, whose formal parameter 1 is
            // CDESC in mode IN, so MAIN's DESCRIPTION reaches CHILD's DESCRIPTION. NUMBER sends
            // NUMBERFIELD to GetNextID and maps output sequence numbers 1 and 2 to RESULTFIELD and
            // NUMBERFIELD. M1 to M4 chain START, PREPARE, CHECK, NUMBER, END, and C1, C2 chain
            // CSTART, READ, CEND.
            return "<PACKAGEDEFINITION><PACKAGEDEFINITIONID>" + PackageID + "</PACKAGEDEFINITIONID><PACKAGENAME>Publish " + PackageID + "</PACKAGENAME><XPDLFILE><PACKAGE><WORKFLOWPROCESSES>" +
                "<WORKFLOWPROCESS><WORKFLOWPROCESSID>MAIN</WORKFLOWPROCESSID><PROCESSNAME>Publish</PROCESSNAME><DESCRIPTION>Prepare, check, number and publish</DESCRIPTION>" +
                "<PROCESS_INFORMATION><WORKFLOWPROCESSINFO><FINISHMODE>Automatic</FINISHMODE><DURATION>0</DURATION></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>" +
                "<PROCESS_DATAFIELDS><DATAFIELD><DATAFIELDID>NUMBERFIELD</DATAFIELDID><DATAFIELDNAME>WORKFLOWPROCESSUNIQUEID</DATAFIELDNAME><DATATYPE><BASICTYPE>INTEGER</BASICTYPE></DATATYPE>" + strOnProcess + "</DATAFIELD>" +
                "<DATAFIELD><DATAFIELDID>RESULTFIELD</DATAFIELDID><DATAFIELDNAME>DESCRIPTION</DATAFIELDNAME><DATATYPE><BASICTYPE>STRING</BASICTYPE></DATATYPE>" + strOnProcess + "</DATAFIELD></PROCESS_DATAFIELDS>" +
                strFacets + "<PROCESS_PARTICIPANT><PARTICIPANT><PARTICIPANTID>Editor</PARTICIPANTID><PARTICIPANTTYPE>ROLE</PARTICIPANTTYPE></PARTICIPANT></PROCESS_PARTICIPANT><PROCESS_ACTIVITY>" +
                StartOrEnd("START", "True", "False") +
                "<ACTIVITY><ACTIVITYID>PREPARE</ACTIVITYID><ACTIVITYNAME>Prepare</ACTIVITYNAME><DESCRIPTION>Prepare the text</DESCRIPTION>" + strTask +
                "<IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE><TASKTYPE>TaskUser</TASKTYPE><ACTIVITY_PERFORMER><PERFORMER><PERFORMERID>Editor</PERFORMERID></PERFORMER></ACTIVITY_PERFORMER>" +
                Timing(960, "Manual") + "</ACTIVITY>" +
                "<ACTIVITY><ACTIVITYID>CHECK</ACTIVITYID><ACTIVITYNAME>Check</ACTIVITYNAME><DESCRIPTION>Check it in a subflow</DESCRIPTION>" + strTask +
                "<IMPLEMENTATIONTYPE>SubFlow</IMPLEMENTATIONTYPE><ACTIVITY_SUBFLOWINFORMATION><SUBFLOWINFORMATION><PACKAGEREFID>" + SubflowPackageID + "</PACKAGEREFID><PROCESSREFID>CHILD</PROCESSREFID>" +
                "<ACTUALPARAMETERS><ACTUALPARAMETER><ACTUALPARAMETERID>RESULTFIELD</ACTUALPARAMETERID><SEQUENCENUMBER>1</SEQUENCENUMBER></ACTUALPARAMETER></ACTUALPARAMETERS></SUBFLOWINFORMATION></ACTIVITY_SUBFLOWINFORMATION>" +
                Timing(480, "Automatic") + "</ACTIVITY>" +
                "<ACTIVITY><ACTIVITYID>NUMBER</ACTIVITYID><ACTIVITYNAME>Number</ACTIVITYNAME><DESCRIPTION>Get a number from the utility service</DESCRIPTION>" + strTask +
                "<IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE><TASKTYPE>TaskService</TASKTYPE><ACTIVITY_WEBSERVICE><WEBSERVICEOPERATION><OPERATIONNAME>GetNextID</OPERATIONNAME><WEBSERVICE>" +
                "<PORTNAME>UtilitySoap</PORTNAME><WSDLID>" + WSDLID + "</WSDLID><WEBSERVICENAME>Utility</WEBSERVICENAME><ENDPOINT><EXTERNALREFERENCE><LOCATION>" +
                ALCommon.GetWebServiceURL("ALUtilityWS") + "</LOCATION></EXTERNALREFERENCE></ENDPOINT></WEBSERVICE><TIMEOUT>30</TIMEOUT></WEBSERVICEOPERATION>" +
                "<MESSAGEIN><ACTUALPARAMETERS>" + Parameter("NUMBERFIELD", 1) + "</ACTUALPARAMETERS></MESSAGEIN>" +
                "<MESSAGEOUT><ACTUALPARAMETERS>" + Parameter("RESULTFIELD", 1) + Parameter("NUMBERFIELD", 2) + "</ACTUALPARAMETERS></MESSAGEOUT></ACTIVITY_WEBSERVICE>" +
                Timing(60, "Automatic") + "</ACTIVITY>" +
                StartOrEnd("END", "False", "True") + "</PROCESS_ACTIVITY><PROCESS_TRANSITION>" +
                Transition("M1", "START", "PREPARE") + Transition("M2", "PREPARE", "CHECK") + Transition("M3", "CHECK", "NUMBER") + Transition("M4", "NUMBER", "END") +
                "</PROCESS_TRANSITION></WORKFLOWPROCESS>" +
                "<WORKFLOWPROCESS><WORKFLOWPROCESSID>CHILD</WORKFLOWPROCESSID><PROCESSNAME>Check</PROCESSNAME><DESCRIPTION>Check the text</DESCRIPTION>" +
                "<PROCESS_INFORMATION><WORKFLOWPROCESSINFO><FINISHMODE>Automatic</FINISHMODE><DURATION>0</DURATION></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>" +
                "<PROCESS_DATAFIELDS><DATAFIELD><DATAFIELDID>CDESC</DATAFIELDID><DATAFIELDNAME>DESCRIPTION</DATAFIELDNAME><DATATYPE><BASICTYPE>STRING</BASICTYPE></DATATYPE>" + strOnProcess + "</DATAFIELD></PROCESS_DATAFIELDS>" +
                "<PROCESS_FORMALPARAMETERS><FORMALPARAMETER><FORMALPARAMETERID>CDESC</FORMALPARAMETERID><SEQUENCENUMBER>1</SEQUENCENUMBER><MODE>IN</MODE></FORMALPARAMETER></PROCESS_FORMALPARAMETERS>" +
                strFacets + "<PROCESS_PARTICIPANT><PARTICIPANT><PARTICIPANTID>Checker</PARTICIPANTID><PARTICIPANTTYPE>ROLE</PARTICIPANTTYPE></PARTICIPANT></PROCESS_PARTICIPANT><PROCESS_ACTIVITY>" +
                StartOrEnd("CSTART", "True", "False") +
                "<ACTIVITY><ACTIVITYID>READ</ACTIVITYID><ACTIVITYNAME>Read</ACTIVITYNAME><DESCRIPTION>Read the text</DESCRIPTION>" + strTask +
                "<IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE><TASKTYPE>TaskUser</TASKTYPE><ACTIVITY_PERFORMER><PERFORMER><PERFORMERID>Checker</PERFORMERID></PERFORMER></ACTIVITY_PERFORMER>" +
                Timing(480, "Manual") + "</ACTIVITY>" +
                StartOrEnd("CEND", "False", "True") + "</PROCESS_ACTIVITY><PROCESS_TRANSITION>" +
                Transition("C1", "CSTART", "READ") + Transition("C2", "READ", "CEND") + "</PROCESS_TRANSITION></WORKFLOWPROCESS>" +
                "</WORKFLOWPROCESSES></PACKAGE></XPDLFILE></PACKAGEDEFINITION>";
        }

        /// <summary>
        /// The package "Review" of one process MAIN: Start, First and Second (the Editor's tasks, finished by hand), End.
        /// </summary>
        public static string TwoStepPackage(string PackageID)
        {
            // This shared tail already closes the activity with </ACTIVITY> and carries
            // Timing(120, "Manual"), so each activity below only opens with its id, name and
            // description.
            string strTask = "<STARTACTIVITY>False</STARTACTIVITY><ENDACTIVITY>False</ENDACTIVITY><ACTIVITYTYPE>Implementation</ACTIVITYTYPE><IMPLEMENTATIONTYPE>Task</IMPLEMENTATIONTYPE>" +
                "<TASKTYPE>TaskUser</TASKTYPE><ACTIVITY_PERFORMER><PERFORMER><PERFORMERID>Editor</PERFORMERID></PERFORMER></ACTIVITY_PERFORMER>" + Timing(120, "Manual") + "</ACTIVITY>";
            // Only MAIN is defined here, with no data fields, subflow or web service; transitions
            // R1 to R3 chain START, FIRST, SECOND, END.
            return "<PACKAGEDEFINITION><PACKAGEDEFINITIONID>" + PackageID + "</PACKAGEDEFINITIONID><PACKAGENAME>Review " + PackageID + "</PACKAGENAME><XPDLFILE><PACKAGE><WORKFLOWPROCESSES>" +
                "<WORKFLOWPROCESS><WORKFLOWPROCESSID>MAIN</WORKFLOWPROCESSID><PROCESSNAME>Review</PROCESSNAME><DESCRIPTION>Two reviews</DESCRIPTION>" +
                "<PROCESS_INFORMATION><WORKFLOWPROCESSINFO><FINISHMODE>Automatic</FINISHMODE><DURATION>0</DURATION></WORKFLOWPROCESSINFO></PROCESS_INFORMATION>" +
                "<PROCESS_RELATEDFACETS><FACET><RELATIONSHIPNAME>WORKFLOWPROCESS_WORKFLOWINFORMATION</RELATIONSHIPNAME><FACETTYPENAME>WORKFLOWINFORMATION</FACETTYPENAME></FACET></PROCESS_RELATEDFACETS>" +
                "<PROCESS_PARTICIPANT><PARTICIPANT><PARTICIPANTID>Editor</PARTICIPANTID><PARTICIPANTTYPE>ROLE</PARTICIPANTTYPE></PARTICIPANT></PROCESS_PARTICIPANT><PROCESS_ACTIVITY>" +
                StartOrEnd("START", "True", "False") +
                "<ACTIVITY><ACTIVITYID>FIRST</ACTIVITYID><ACTIVITYNAME>First</ACTIVITYNAME><DESCRIPTION>First review</DESCRIPTION>" + strTask +
                "<ACTIVITY><ACTIVITYID>SECOND</ACTIVITYID><ACTIVITYNAME>Second</ACTIVITYNAME><DESCRIPTION>Second review</DESCRIPTION>" + strTask +
                StartOrEnd("END", "False", "True") + "</PROCESS_ACTIVITY><PROCESS_TRANSITION>" +
                Transition("R1", "START", "FIRST") + Transition("R2", "FIRST", "SECOND") + Transition("R3", "SECOND", "END") +
                "</PROCESS_TRANSITION></WORKFLOWPROCESS></WORKFLOWPROCESSES></PACKAGE></XPDLFILE></PACKAGEDEFINITION>";
        }

        private static string StartOrEnd(string ID, string Start, string End)
        {
            // The name is Start when Start is "True" and End otherwise, so START and CSTART are
            // both named Start, and StartOrEnd("CEND", "False", "True") gives an activity named
            // End described as CEND.
            return "<ACTIVITY><ACTIVITYID>" + ID + "</ACTIVITYID><ACTIVITYNAME>" + (Start == "True" ? "Start" : "End") + "</ACTIVITYNAME><DESCRIPTION>" + ID +
                "</DESCRIPTION><STARTACTIVITY>" + Start + "</STARTACTIVITY><ENDACTIVITY>" + End + "</ENDACTIVITY>" +
                "<ACTIVITY_INFORMATION><ACTIVITYINFORMATION><STARTMODE>Automatic</STARTMODE></ACTIVITYINFORMATION></ACTIVITY_INFORMATION></ACTIVITY>";
        }

        private static string Timing(int Minutes, string FinishMode)
        {
            // Minutes is written as it is into DURATION; for example, Timing(60, "Automatic")
            // gives DURATION 60 and FINISHMODE Automatic, with start mode Automatic and
            // instantiation ONCE in every case.
            return "<ACTIVITY_SIMULATIONINFORMATION><SIMULATIONINFORMATION><DURATION>" + Minutes + "</DURATION><INSTANTIATION>ONCE</INSTANTIATION></SIMULATIONINFORMATION></ACTIVITY_SIMULATIONINFORMATION>" +
                "<ACTIVITY_INFORMATION><ACTIVITYINFORMATION><STARTMODE>Automatic</STARTMODE><FINISHMODE>" + FinishMode + "</FINISHMODE></ACTIVITYINFORMATION></ACTIVITY_INFORMATION>";
        }

        private static string Parameter(string DataFieldID, int SequenceNumber)
        {
            // SequenceNumber sets the parameter's position; in NUMBER's MESSAGEOUT, RESULTFIELD is
            // 1 and NUMBERFIELD is 2.
            return "<ACTUALPARAMETER><ACTUALPARAMETERID>" + DataFieldID + "</ACTUALPARAMETERID><SEQUENCENUMBER>" + SequenceNumber + "</SEQUENCENUMBER><TYPE>Simple</TYPE></ACTUALPARAMETER>";
        }

        private static string Transition(string ID, string From, string To)
        {
            // The id is also used as the transition name, and From and To are activity ids, as in
            // Transition("M3", "CHECK", "NUMBER").
            return "<TRANSITION><TRANSITIONID>" + ID + "</TRANSITIONID><TRANSITIONNAME>" + ID + "</TRANSITIONNAME><FROMACTIVITY><ACTIVITYID>" + From +
                "</ACTIVITYID></FROMACTIVITY><TOACTIVITY><ACTIVITYID>" + To + "</ACTIVITYID></TOACTIVITY></TRANSITION>";
        }
    }
}
