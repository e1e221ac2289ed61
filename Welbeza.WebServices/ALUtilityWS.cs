namespace Welbeza.WebServices.ALUtilityWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALUtilityWS.asmx, the utility service: unique ids and file retrieval.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALUtilityWS").
    /// </summary>
    [WebServiceBinding(Name = "UtilitySoap", Namespace = WebServiceNamespace.Value)]
    public class Utility : SoapHttpClientProtocol
    {
        private const string Ns = WebServiceNamespace.Value;

        public ALServiceHeader ALServiceHeaderValue;

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetNextID", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetNextID(ref ulong NextID)
        {
            object[] results = this.Invoke("GetNextID", new object[] { NextID });
            NextID = (ulong)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetFile", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetFile(ref string FileXML)
        {
            object[] results = this.Invoke("GetFile", new object[] { FileXML });
            FileXML = (string)results[1];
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
