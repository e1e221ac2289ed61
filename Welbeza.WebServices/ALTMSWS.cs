namespace Welbeza.WebServices.ALTMSWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALTMSWS.asmx, the type management service.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALTMSWS").
    /// </summary>
    [WebServiceBinding(Name = "ALTMSWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALTMSWS : SoapHttpClientProtocol
    {
        private const string Ns = WebServiceNamespace.Value;

        public ALServiceHeader ALServiceHeaderValue;

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAssociatedObjectTypes", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAssociatedObjectTypes(string ObjectType, string TypeName, ref string AssociatedTypesXML)
        {
            object[] results = this.Invoke("GetAssociatedObjectTypes", new object[] { ObjectType, TypeName, AssociatedTypesXML });
            AssociatedTypesXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTypeInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTypeInfo(string ObjectType, string TypeID, ref string TypeXML)
        {
            object[] results = this.Invoke("GetTypeInfo", new object[] { ObjectType, TypeID, TypeXML });
            TypeXML = (string)results[1];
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
        public ulong SessionID;
        public ulong UserID;
        public string TenantName;
        public string Language;
    }
}
