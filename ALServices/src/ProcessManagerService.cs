/*
 * Passes each SOAP call on to a ProcessManagerClass engine that Engine() builds per call from the
 * request header's session, user, language and tenant, so no state survives between calls and
 * every method needs the header. Most methods return the engine's error XML unchanged, but
 * IsSubmitValid returns the engine's bool instead. A parameter that is ref on the SOAP side
 * reaches the engine either as ref, where the client's value is read and the engine's value
 * returned, or as out, where only the engine's value matters. GetActivityGraphicInformationNode
 * alone parses its input here before the call.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using Welbeza.ProcessManager;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALProcessManagerWS.asmx: the process manager (020 ProcessManagerClass) for the header's session, user, tenant
    /// and language: package definitions, processes, activities and transitions, their states, timelines, registered
    /// WSDLs, data transfer, review documents, media jobs, sections, diagram geometry and type information. XML goes
    /// in and out as strings; each method returns null on success, the error XML otherwise.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALProcessManagerWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ProcessManagerService : WebService
    {
        /// <summary>
        /// Set by ASP.NET for each request from the SOAP header. Engine() reads all four of its
        /// values, so a call sent without the header leaves nothing to build the engine from.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue;

        #region Package definitions
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreatePackageDefinition(ref string InputXML)
        {
            // InputXML is ref on both sides: the engine reads the client's definition, and
            // anything it writes back into the string returns in the response.
            return Engine().CreatePackageDefinition(ref InputXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdatePackageDefinition(ref string InputXML)
        {
            return Engine().UpdatePackageDefinition(ref InputXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetPackageDefinitionByID(UInt64 PackageDefinitionID, ref string PackageDefinitionXML)
        {
            // The engine takes an out parameter, so the XML a client sends in PackageDefinitionXML
            // is never read; the value the engine assigns comes back through the ref.
            return Engine().GetPackageDefinitionByID(PackageDefinitionID, out PackageDefinitionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetPackageDefinitionByName(string PackageDefinitionName, ref string PackageDefinitionXML)
        {
            // Uses the same out passing as GetPackageDefinitionByID, but keyed by name instead of
            // ID.
            return Engine().GetPackageDefinitionByName(PackageDefinitionName, out PackageDefinitionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetPackageDefinitionList(bool XPDLRequired, ref string PackageDefinitionListXML)
        {
            // XPDLRequired goes to the engine unchanged, and what the list includes is decided
            // there.
            return Engine().GetPackageDefinitionList(XPDLRequired, out PackageDefinitionListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetProcessDefinitionByID(UInt64 PackageDefinitionID, string ProcessDefinitionID, ref string ProcessDefinitionXML)
        {
            // A process definition is looked up within a package: the package ID is numeric and
            // the process definition ID is a string.
            return Engine().GetProcessDefinitionByID(PackageDefinitionID, ProcessDefinitionID, out ProcessDefinitionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetProcessDefinitionList(UInt64 PackageDefinitionID, ref string ProcessDefinitionListXML)
        {
            return Engine().GetProcessDefinitionList(PackageDefinitionID, out ProcessDefinitionListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeletePackageDefinitionByID(UInt64 PackageDefinitionID)
        {
            return Engine().DeletePackageDefinitionByID(PackageDefinitionID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string IsObjectReferenced(string ObjectID, string ObjectType, ref bool IsReferenced)
        {
            // IsReferenced is out in the engine, so the client's value is ignored and the engine's
            // answer is returned.
            return Engine().IsObjectReferenced(ObjectID, ObjectType, out IsReferenced);
        }
        #endregion

        #region Processes
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, bool CalculateTimeLineFlag, string SolutionName, ref string InputXML)
        {
            // Here the package definition ID travels as a string, unlike the numeric IDs of the
            // package methods. The two flags and SolutionName pass through unchanged, and InputXML
            // is ref, so the engine's changes come back.
            return Engine().CreateProcess(PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, CalculateTimeLineFlag, SolutionName, ref InputXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetProcess(UInt64 ProcessID, string AssociationXML, string AttributesXML, ref string ReturnProcessXML)
        {
            // AssociationXML and AttributesXML go to the engine as given, and the process XML
            // comes back through out.
            return Engine().GetProcess(ProcessID, AssociationXML, AttributesXML, out ReturnProcessXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateProcess(bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, ref string InputXML)
        {
            // Both flags are passed straight to the engine; InputXML returns whatever the engine
            // leaves in it.
            return Engine().UpdateProcess(CalculateTimeLineFlag, Check_IsSubmissionValid, ref InputXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CopyProcess(string ProcessID, string AssociationXML, string InputXML, bool CopyAttachments, ref string NewProcessID)
        {
            // ProcessID is a string here, although GetProcess takes a UInt64. The new ID comes
            // back through out as a string.
            return Engine().CopyProcess(ProcessID, AssociationXML, InputXML, CopyAttachments, out NewProcessID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteProcess(UInt64 WorkflowProcessID)
        {
            return Engine().DeleteProcess(WorkflowProcessID);
        }
        #endregion

        #region Activities and transitions
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetActivity(UInt64 ActivityID, string AssociationXML, string AttributesXML, ref string ReturnActivityXML)
        {
            // Follows the same shape as GetProcess, for an activity.
            return Engine().GetActivity(ActivityID, AssociationXML, AttributesXML, out ReturnActivityXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateActivity(ref string InputXML, bool UpdateAll, bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, bool CalculatePercentDone)
        {
            // InputXML is the first parameter here, unlike in UpdateProcess, and is ref on both
            // sides.
            return Engine().UpdateActivity(ref InputXML, UpdateAll, CalculateTimeLineFlag, Check_IsSubmissionValid, CalculatePercentDone);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteActivitiesFromProcess(string ProcessID, string ActivityIDs, bool CalculateTimeLine)
        {
            // ActivityIDs is one string holding all the IDs to delete; its format is parsed by the
            // engine, not here.
            return Engine().DeleteActivitiesFromProcess(ProcessID, ActivityIDs, CalculateTimeLine);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateTransition(string ProcessInstanceID, ref string InputXML, ref string TransitionInfoXML)
        {
            // InputXML is ref and TransitionInfoXML is out, so the client's TransitionInfoXML is
            // not read.
            return Engine().CreateTransition(ProcessInstanceID, ref InputXML, out TransitionInfoXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteTransition(Int64 TransitionID)
        {
            // TransitionID is signed, unlike the other numeric IDs of this service.
            return Engine().DeleteTransition(TransitionID);
        }
        #endregion

        #region States
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ChangeProcessState(UInt64 WorkflowProcessID, string ProcessStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            // Check_IsSubmissionValid and TransferData pass straight through, and the new status
            // is given as a string.
            return Engine().ChangeProcessState(WorkflowProcessID, ProcessStatus, Check_IsSubmissionValid, TransferData);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ChangeActivityState(UInt64 ActivityID, string ActivityStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            return Engine().ChangeActivityState(ActivityID, ActivityStatus, Check_IsSubmissionValid, TransferData);
        }

        /// <summary>
        /// The reaction to a process's StatusModified message (queue PROCESSMANAGER): starts its start activity.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ProcessStatusChanged(string ProcessID, string PrevStatus, string NewStatus)
        {
            return Engine().ProcessStatusChanged(ProcessID, PrevStatus, NewStatus);
        }

        /// <summary>
        /// The reaction to an activity's StatusModified message (queue PROCESSMANAGER): starts the next activities.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ActivityStatusChanged(string ActivityID, string PrevStatus, string NewStatus, bool TransferData)
        {
            return Engine().ActivityStatusChanged(ActivityID, PrevStatus, NewStatus, TransferData);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public bool IsSubmitValid(string WFProcessID)
        {
            // Unlike the other methods, this returns the engine's bool as the SOAP result, so
            // there is no error XML channel. An exception inside the engine can only reach the
            // client as a SOAP fault.
            return Engine().IsSubmitValid(WFProcessID);
        }
        #endregion

        #region Timeline and percent done
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CalculateTimeLine(string ProcessInstanceID, DateTime StartDate, ref string ReturnXML, ref string TotalProcessDuration, ref DateTime UpdatedProcessDueDate)
        {
            // The timeline XML, total duration and updated due date are all out in the engine, so
            // any values the client sends for them are discarded. StartDate is the only date that
            // is read.
            return Engine().CalculateTimeLine(ProcessInstanceID, StartDate, out ReturnXML, out TotalProcessDuration, out UpdatedProcessDueDate);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CalculatePercentDoneForParent(string ProcessID, bool GetAllActivities)
        {
            return Engine().CalculatePercentDoneForParent(ProcessID, GetAllActivities);
        }
        #endregion

        #region Registered WSDLs
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateWSDL(ref string InputXML)
        {
            return Engine().CreateWSDL(ref InputXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteWSDL(UInt64 WSDLID)
        {
            return Engine().DeleteWSDL(WSDLID);
        }
        #endregion

        #region Data transfer, review documents, media jobs, sections
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string TransferDataOnProcessInitialisation(string SubflowActivityID, string Status)
        {
            return Engine().TransferDataOnProcessInitialisation(SubflowActivityID, Status);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ConsolidateDocument(string TaskID)
        {
            return Engine().ConsolidateDocument(TaskID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateMediaProcessorJob(string ProcessID)
        {
            return Engine().CreateMediaProcessorJob(ProcessID);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetPredefinedSectionForProcess(string ProcessID, string PackageDefID, string ProcessDefID, ref string FixedSectionPath, ref string FixedSectionID,
            ref string FinalSectionPath, ref string FinalSectionID)
        {
            // The four section values are out in the engine, so only the engine's values return.
            // The IDs here are strings.
            return Engine().GetPredefinedSectionForProcess(ProcessID, PackageDefID, ProcessDefID, out FixedSectionPath, out FixedSectionID, out FinalSectionPath, out FinalSectionID);
        }
        #endregion

        #region Diagram geometry and type information
        /// <summary>
        /// The GRAPHICSINFO of an activity given as XML (ACTIVITY with its GRAPHICSINFO).
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetActivityGraphicInformationNode(string ActivityXML, bool IsStartActivity, bool IsEndActivity)
        {
            // ActivityXML is parsed here: SelectSingleNode("*") on the root gives the document
            // element, and that navigator is what the engine reads. An empty or malformed string
            // makes XPathDocument throw, which ASP.NET turns into a SOAP fault rather than error
            // XML.
            return Engine().GetActivityGraphicInformationNode(new XPathDocument(new StringReader(ActivityXML)).CreateNavigator().SelectSingleNode("*"), IsStartActivity, IsEndActivity);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTypeInfobyName(string EntityTypeXML, string FacetTypeXML, string RelationshipTypeXML, ref string SchemaInfoDetails)
        {
            // The three type XMLs go in as given. SchemaInfoDetails is ref on both sides, so the
            // client's value reaches the engine.
            return Engine().GetTypeInfobyName(EntityTypeXML, FacetTypeXML, RelationshipTypeXML, ref SchemaInfoDetails);
        }
        #endregion

        /// <summary>
        /// Builds a new engine on each call from the header's session, user, language and tenant,
        /// in that order. Nothing is cached, so each call sees the header of its own request.
        /// </summary>
        private ProcessManagerClass Engine()
        {
            return new ProcessManagerClass(ALServiceHeaderValue.SessionID, ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language, ALServiceHeaderValue.TenantName);
        }
    }
}
