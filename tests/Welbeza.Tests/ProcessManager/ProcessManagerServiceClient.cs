/*
 * Calls the process manager's SOAP web service from tests, with one typed wrapper per web method.
 * Each wrapper passes its arguments to Call in declaration order, and Call hands them to
 * SoapHttpClientProtocol.Invoke. The reply array holds the return value at index 0, followed by
 * the values of the ref parameters in declaration order, which the wrapper copies back into its
 * arguments. Every method declares ALServiceHeaderValue as its SOAP header, so that field is set
 * before calls are made. PMServiceHeader gives the header the element name and namespace the
 * service expects.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Welbeza.WebServices;

namespace Welbeza.Tests.ProcessManager
{
    /// <summary>
    /// Client of ALServices/ALProcessManagerWS.asmx (the process manager's web service), with the web methods the tests
    /// call. Its URL comes from ALCommon.GetWebServiceURL.
    /// </summary>
    [WebServiceBinding(Name = "ALProcessManagerWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ProcessManagerServiceClient : SoapHttpClientProtocol
    {
        /// <summary>
        /// Each SOAP action is this namespace followed by the method name, and requests and
        /// responses are qualified with the same namespace.
        /// </summary>
        private const string Ns = WebServiceNamespace.Value;

        /// <summary>
        /// Every SoapHeader attribute below names this public field, and the framework reads the
        /// outgoing header from it, so renaming it would break each of those attributes.
        /// </summary>
        public PMServiceHeader ALServiceHeaderValue;

        public ProcessManagerServiceClient()
        {
            // The endpoint is resolved once per instance, and setting Url afterwards sends later
            // calls from the same client elsewhere.
            this.Url = ALCommon.GetWebServiceURL("ALProcessManagerWS");
        }

        /// <summary>
        /// Invoke finds the web method by this name among the class's SoapDocumentMethod methods
        /// and serializes Parameters by position. So the name must equal the calling wrapper's own
        /// name, and the arguments must follow its parameter order, ref ones included.
        /// </summary>
        private object[] Call(string MethodName, params object[] Parameters)
        {
            return this.Invoke(MethodName, Parameters);
        }

        /// <summary>
        /// The attribute names the field that holds the header rather than holding a value itself,
        /// and the header is sent with the request.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreatePackageDefinition", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreatePackageDefinition(ref string InputXML)
        {
            // The current InputXML is sent as the request value, and the reply's copy replaces it
            // from r[1], behind the return value at r[0].
            object[] r = Call("CreatePackageDefinition", InputXML);
            InputXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetPackageDefinitionByID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetPackageDefinitionByID(ulong PackageDefinitionID, ref string PackageDefinitionXML)
        {
            // Only ref parameters come back, so PackageDefinitionXML is r[1] even though
            // PackageDefinitionID comes before it in the request.
            object[] r = Call("GetPackageDefinitionByID", PackageDefinitionID, PackageDefinitionXML);
            PackageDefinitionXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetPackageDefinitionList", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetPackageDefinitionList(bool XPDLRequired, ref string PackageDefinitionListXML)
        {
            object[] r = Call("GetPackageDefinitionList", XPDLRequired, PackageDefinitionListXML);
            PackageDefinitionListXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetProcessDefinitionByID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetProcessDefinitionByID(ulong PackageDefinitionID, string ProcessDefinitionID, ref string ProcessDefinitionXML)
        {
            // There are two plain inputs ahead of it, but ProcessDefinitionXML is still the first
            // ref value and so r[1].
            object[] r = Call("GetProcessDefinitionByID", PackageDefinitionID, ProcessDefinitionID, ProcessDefinitionXML);
            ProcessDefinitionXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeletePackageDefinitionByID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeletePackageDefinitionByID(ulong PackageDefinitionID)
        {
            // The method has no ref parameters, so the reply carries only the return value.
            return (string)Call("DeletePackageDefinitionByID", PackageDefinitionID)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateProcess(string PackageDefinitionID, string ProcessDefinitionID, bool ChildInstantiation, bool CalculateTimeLineFlag, string SolutionName, ref string InputXML)
        {
            // Six values are sent, but only InputXML comes back, as r[1].
            object[] r = Call("CreateProcess", PackageDefinitionID, ProcessDefinitionID, ChildInstantiation, CalculateTimeLineFlag, SolutionName, InputXML);
            InputXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetProcess(ulong ProcessID, string AssociationXML, string AttributesXML, ref string ReturnProcessXML)
        {
            // AssociationXML and AttributesXML go only one way, and ReturnProcessXML is read back
            // as r[1].
            object[] r = Call("GetProcess", ProcessID, AssociationXML, AttributesXML, ReturnProcessXML);
            ReturnProcessXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CopyProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CopyProcess(string ProcessID, string AssociationXML, string InputXML, bool CopyAttachments, ref string NewProcessID)
        {
            // NewProcessID is sent with its incoming value and replaced by the service's reply.
            object[] r = Call("CopyProcess", ProcessID, AssociationXML, InputXML, CopyAttachments, NewProcessID);
            NewProcessID = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateProcess(bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, ref string InputXML)
        {
            object[] r = Call("UpdateProcess", CalculateTimeLineFlag, Check_IsSubmissionValid, InputXML);
            InputXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteProcess(ulong WorkflowProcessID)
        {
            return (string)Call("DeleteProcess", WorkflowProcessID)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetActivity", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetActivity(ulong ActivityID, string AssociationXML, string AttributesXML, ref string ReturnActivityXML)
        {
            object[] r = Call("GetActivity", ActivityID, AssociationXML, AttributesXML, ReturnActivityXML);
            ReturnActivityXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateActivity", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateActivity(ref string InputXML, bool UpdateAll, bool CalculateTimeLineFlag, bool Check_IsSubmissionValid, bool CalculatePercentDone)
        {
            // InputXML is first in the request, yet the reply still puts it at r[1], behind the
            // return value, because reply positions count only ref parameters.
            object[] r = Call("UpdateActivity", InputXML, UpdateAll, CalculateTimeLineFlag, Check_IsSubmissionValid, CalculatePercentDone);
            InputXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteActivitiesFromProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteActivitiesFromProcess(string ProcessID, string ActivityIDs, bool CalculateTimeLine)
        {
            return (string)Call("DeleteActivitiesFromProcess", ProcessID, ActivityIDs, CalculateTimeLine)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ChangeProcessState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ChangeProcessState(ulong WorkflowProcessID, string ProcessStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            // Invoke maps values by position, so the four arguments must stay in the wrapper's
            // parameter order.
            return (string)Call("ChangeProcessState", WorkflowProcessID, ProcessStatus, Check_IsSubmissionValid, TransferData)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ChangeActivityState", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ChangeActivityState(ulong ActivityID, string ActivityStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            return (string)Call("ChangeActivityState", ActivityID, ActivityStatus, Check_IsSubmissionValid, TransferData)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ProcessStatusChanged", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ProcessStatusChanged(string ProcessID, string PrevStatus, string NewStatus)
        {
            return (string)Call("ProcessStatusChanged", ProcessID, PrevStatus, NewStatus)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ActivityStatusChanged", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ActivityStatusChanged(string ActivityID, string PrevStatus, string NewStatus, bool TransferData)
        {
            return (string)Call("ActivityStatusChanged", ActivityID, PrevStatus, NewStatus, TransferData)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "IsSubmitValid", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool IsSubmitValid(string WFProcessID)
        {
            // This is the one wrapper whose return value is a bool rather than a string, so r[0]
            // is unboxed to bool.
            return (bool)Call("IsSubmitValid", WFProcessID)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CalculateTimeLine", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CalculateTimeLine(string ProcessInstanceID, DateTime StartDate, ref string ReturnXML, ref string TotalProcessDuration, ref DateTime UpdatedProcessDueDate)
        {
            // Three ref values come back in declaration order: ReturnXML at r[1],
            // TotalProcessDuration at r[2] and UpdatedProcessDueDate at r[3], which is unboxed to
            // DateTime.
            object[] r = Call("CalculateTimeLine", ProcessInstanceID, StartDate, ReturnXML, TotalProcessDuration, UpdatedProcessDueDate);
            ReturnXML = (string)r[1];
            TotalProcessDuration = (string)r[2];
            UpdatedProcessDueDate = (DateTime)r[3];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CalculatePercentDoneForParent", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CalculatePercentDoneForParent(string ProcessID, bool GetAllActivities)
        {
            return (string)Call("CalculatePercentDoneForParent", ProcessID, GetAllActivities)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateWSDL", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateWSDL(ref string InputXML)
        {
            // ProcessManagerWorld sends a REGISTEREDWSDL document here and reads the new
            // REGISTEREDWSDLID from the InputXML written back.
            object[] r = Call("CreateWSDL", InputXML);
            InputXML = (string)r[1];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "TransferDataOnProcessInitialisation", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string TransferDataOnProcessInitialisation(string SubflowActivityID, string Status)
        {
            return (string)Call("TransferDataOnProcessInitialisation", SubflowActivityID, Status)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ConsolidateDocument", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ConsolidateDocument(string TaskID)
        {
            return (string)Call("ConsolidateDocument", TaskID)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateMediaProcessorJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateMediaProcessorJob(string ProcessID)
        {
            return (string)Call("CreateMediaProcessorJob", ProcessID)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetPredefinedSectionForProcess", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetPredefinedSectionForProcess(string ProcessID, string PackageDefID, string ProcessDefID, ref string FixedSectionPath, ref string FixedSectionID,
            ref string FinalSectionPath, ref string FinalSectionID)
        {
            // Four ref values follow the return value, r[1] to r[4], in the order
            // FixedSectionPath, FixedSectionID, FinalSectionPath, FinalSectionID.
            object[] r = Call("GetPredefinedSectionForProcess", ProcessID, PackageDefID, ProcessDefID, FixedSectionPath, FixedSectionID, FinalSectionPath, FinalSectionID);
            FixedSectionPath = (string)r[1];
            FixedSectionID = (string)r[2];
            FinalSectionPath = (string)r[3];
            FinalSectionID = (string)r[4];
            return (string)r[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetActivityGraphicInformationNode", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetActivityGraphicInformationNode(string ActivityXML, bool IsStartActivity, bool IsEndActivity)
        {
            return (string)Call("GetActivityGraphicInformationNode", ActivityXML, IsStartActivity, IsEndActivity)[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTypeInfobyName", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTypeInfobyName(string EntityTypeXML, string FacetTypeXML, string RelationshipTypeXML, ref string SchemaInfoDetails)
        {
            // SchemaInfoDetails is the only ref parameter, so it comes back as r[1].
            object[] r = Call("GetTypeInfobyName", EntityTypeXML, FacetTypeXML, RelationshipTypeXML, SchemaInfoDetails);
            SchemaInfoDetails = (string)r[1];
            return (string)r[0];
        }
    }

    /// <summary>
    /// The caller's session, sent with every call (the service's ALServiceHeader).
    /// </summary>
    [XmlType(TypeName = "ALServiceHeader", Namespace = WebServiceNamespace.Value)]
    [XmlRoot("ALServiceHeader", Namespace = WebServiceNamespace.Value)]
    public class PMServiceHeader : SoapHeader
    {
        /// <summary>
        /// The four public fields are serialized as child elements of the ALServiceHeader element,
        /// and ProcessManagerWorld.Service fills all four from the admin session.
        /// </summary>
        public ulong SessionID;
        public ulong UserID;
        public string TenantName;
        public string Language;
    }
}
