namespace Welbeza.WebServices.ALNotificationWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALNotificationWS.asmx, the notification service.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALNotificationWS").
    /// </summary>
    [WebServiceBinding(Name = "ALNotificationWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALNotificationWS : SoapHttpClientProtocol
    {
        private const string Ns = WebServiceNamespace.Value;

        public ALServiceHeader ALServiceHeaderValue;

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "StampNotification", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string StampNotification(string NotificationXML)
        {
            return (string)this.Invoke("StampNotification", new object[] { NotificationXML })[0];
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
