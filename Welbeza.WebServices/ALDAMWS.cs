/*
 * Wraps the digital asset management SOAP service as a typed client. Each method packs its inputs
 * into an object array in the web method's parameter order and hands it to the inherited Invoke.
 * It then unpacks the returned array: element 0 is the string result, and later elements are the
 * ref and out values in declaration order. Every method reads the session header from
 * ALServiceHeaderValue at call time, so a caller fills that field and Url before the first call.
 * Ref arguments travel both ways and are overwritten with the server's value, while out arguments
 * are not sent at all.
 */
namespace Welbeza.WebServices.ALDAMWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALDAMWS.asmx, the digital asset management service.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALDAMWS").
    /// </summary>
    [WebServiceBinding(Name = "ALDAMWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALDAMWS : SoapHttpClientProtocol
    {
        /// <summary>
        /// Kept const because attribute arguments must be compile-time constants. Each SOAPAction
        /// below is this value followed directly by the method name, with nothing inserted between
        /// them.
        /// </summary>
        private const string Ns = WebServiceNamespace.Value;

        /// <summary>
        /// The SoapHeader attributes below name this field by string, so renaming it without
        /// changing those strings breaks every call. Its SessionID, UserID, TenantName and Language
        /// become the header element of each request.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue;

        /// <summary>
        /// Invoke finds this method's SOAP description by the name passed to it, so that string
        /// must stay equal to the C# method name. With no ref or out arguments, the result is the
        /// only element read from the returned array.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateJob(string DAMJobXML)
        {
            return (string)this.Invoke("UpdateJob", new object[] { DAMJobXML })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateAndProcessJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateAndProcessJob(ref string DAMJobXML)
        {
            // The job XML goes out, and the server's version comes back as element 1 and is
            // assigned to the caller's variable, so a caller that needs the XML it sent must keep
            // it in another variable.
            object[] results = this.Invoke("CreateAndProcessJob", new object[] { DAMJobXML });
            DAMJobXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "LogError", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string LogError(ref string InputErrorXML)
        {
            // Same round trip as CreateAndProcessJob: element 0 is the result and element 1 the
            // returned error XML.
            object[] results = this.Invoke("LogError", new object[] { InputErrorXML });
            InputErrorXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateAssetRendition", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateAssetRendition(string RenditionXML)
        {
            return (string)this.Invoke("UpdateAssetRendition", new object[] { RenditionXML })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateAssetRendition", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateAssetRendition(ref string RenditionXML)
        {
            // The rendition XML is replaced by element 1; UpdateAssetRendition, by contrast, sends
            // its XML one way only.
            object[] results = this.Invoke("CreateAssetRendition", new object[] { RenditionXML });
            RenditionXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateCatalogJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateCatalogJob(string CatalogJobXML)
        {
            return (string)this.Invoke("UpdateCatalogJob", new object[] { CatalogJobXML })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllFileFormats", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllFileFormats(out string FileFormatXML)
        {
            // With no inputs, the request carries only the header. For a response array of
            // [result, formats], FileFormatXML receives formats from element 1.
            object[] results = this.Invoke("GetAllFileFormats", new object[0]);
            FileFormatXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetUserCatalogerPreferences", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetUserCatalogerPreferences(ref string UserCatalogerPreferences)
        {
            object[] results = this.Invoke("GetUserCatalogerPreferences", new object[] { UserCatalogerPreferences });
            UserCatalogerPreferences = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllFileWatcherMountPoints", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllFileWatcherMountPoints(out string FileWatcherMountPoints)
        {
            object[] results = this.Invoke("GetAllFileWatcherMountPoints", new object[0]);
            FileWatcherMountPoints = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTenantwiseXMPFacetConfigXML", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTenantwiseXMPFacetConfigXML(out string XMPFacetConfigXML)
        {
            object[] results = this.Invoke("GetTenantwiseXMPFacetConfigXML", new object[0]);
            XMPFacetConfigXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetNewCatalogerJobs", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetNewCatalogerJobs(string CatalogerMachineIP, bool IsPrimaryCataloger, out string CatalogJobXML)
        {
            // Both inputs are sent in this order, the bool as an XML boolean; the out XML is not
            // sent and arrives as element 1.
            object[] results = this.Invoke("GetNewCatalogerJobs", new object[] { CatalogerMachineIP, IsPrimaryCataloger });
            CatalogJobXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateSectionsOnPathEx", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateSectionsOnPathEx(string SectionPath, out ulong SectionID, out bool OnMediaServer)
        {
            // Two outs follow the result: element 1 is unboxed to ulong and element 2 to bool,
            // matching declaration order. Swapping the out parameters without swapping these
            // indexes would throw an InvalidCastException on unboxing.
            object[] results = this.Invoke("CreateSectionsOnPathEx", new object[] { SectionPath });
            SectionID = (ulong)results[1];
            OnMediaServer = (bool)results[2];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "IsAccessAllowed", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string IsAccessAllowed(ulong SectionID, string RequestedAccessRight, out bool RequestedAccessRightGranted)
        {
            // SectionID has the same ulong type as the id CreateSectionsOnPathEx returns. The
            // grant flag is element 1.
            object[] results = this.Invoke("IsAccessAllowed", new object[] { SectionID, RequestedAccessRight });
            RequestedAccessRightGranted = (bool)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "CreateDigitalAsset", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string CreateDigitalAsset(bool EnableVersoning, ref string DigitalAssetXML)
        {
            // The flag precedes the XML in the request, just as in the signature. Only the XML is
            // ref, so it alone comes back, as element 1.
            object[] results = this.Invoke("CreateDigitalAsset", new object[] { EnableVersoning, DigitalAssetXML });
            DigitalAssetXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetUnProcessedJobs", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetUnProcessedJobs(string ServiceName, out string FileNotificationCollectionXML)
        {
            // ServiceName is the only input, and the collection XML is element 1.
            object[] results = this.Invoke("GetUnProcessedJobs", new object[] { ServiceName });
            FileNotificationCollectionXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "AddFileNotification", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string AddFileNotification(ref string FileNotificationXML)
        {
            object[] results = this.Invoke("AddFileNotification", new object[] { FileNotificationXML });
            FileNotificationXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "UpdateFileNotification", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string UpdateFileNotification(string FileNotificationXML)
        {
            // One-way XML: the argument is sent and only the string result is read back.
            return (string)this.Invoke("UpdateFileNotification", new object[] { FileNotificationXML })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DeleteFileNotificationJobs", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DeleteFileNotificationJobs(string FileNotificationJobIDListXML)
        {
            return (string)this.Invoke("DeleteFileNotificationJobs", new object[] { FileNotificationJobIDListXML })[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "AssociateUserWithFileNotification", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string AssociateUserWithFileNotification(ulong NewUserID, ulong NotificationID)
        {
            // Both ids are ulong and sent in this order, new user first; swapping the arguments
            // still compiles because the types match.
            return (string)this.Invoke("AssociateUserWithFileNotification", new object[] { NewUserID, NotificationID })[0];
        }

        /// <summary>
        /// The operation name keeps the server's spelling in the action, the Invoke string and the
        /// C# name, and all three must match for the call to be found and routed.
        /// </summary>
        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "DynmaicRenderingWithProcessingRules", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string DynmaicRenderingWithProcessingRules(string FilePath, int TargetHeight, int TargetWidth, int TargetDPI, string TargetFormat, string ActionListXML, bool UseLongest, string AttributeXML, out string RenderedFilePath)
        {
            // Eight inputs go in signature order, the three ints and the bool as XML numbers and
            // booleans; the out path is element 1.
            object[] results = this.Invoke("DynmaicRenderingWithProcessingRules", new object[] { FilePath, TargetHeight, TargetWidth, TargetDPI, TargetFormat, ActionListXML, UseLongest, AttributeXML });
            RenderedFilePath = (string)results[1];
            return (string)results[0];
        }
    }

    /// <summary>
    /// The caller's session, sent with every call of the service.
    /// </summary>
    [XmlType(Namespace = WebServiceNamespace.Value)]
    [XmlRoot(Namespace = WebServiceNamespace.Value)]
    public class ALServiceHeader : SoapHeader
    {
        /// <summary>
        /// Ulong ids are serialized as XML unsignedLong, so values above long.MaxValue still
        /// round-trip.
        /// </summary>
        public ulong SessionID;
        public ulong UserID;
        public string TenantName;
        public string Language;
    }
}
