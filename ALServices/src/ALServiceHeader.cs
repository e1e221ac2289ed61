using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// The caller's session, sent with the calls of the services (SOAP header ALServiceHeader, as the client proxies
    /// of Welbeza.WebServices write it): the engines work for this user, session, tenant and language.
    /// </summary>
    [XmlType(Namespace = WebServiceNamespace.Value)]
    [XmlRoot(Namespace = WebServiceNamespace.Value)]
    public class ALServiceHeader : SoapHeader
    {
        public UInt64 SessionID;
        public UInt64 UserID;
        public string TenantName;
        public string Language;
        public string SolutionName;
    }
}
