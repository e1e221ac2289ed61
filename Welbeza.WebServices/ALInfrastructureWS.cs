/*
 * Typed client of the infrastructure SOAP service, which connects a system user, impersonates a
 * user into a session, checks or ends that session, and reads or updates tenant data. Unlike most
 * clients here, its constructor fills Url itself, so an instance is ready once
 * ALServiceHeaderValue is set where a session is needed. SystemConnect hands back an impersonation
 * token through its ref argument, and ImpersonateUser takes such a token as input. ImpersonateUser
 * returns a session id and user XML through its refs. Results come from the Invoke array: element
 * 0 is the string result, then the refs in order.
 */
namespace Welbeza.WebServices.ALInfrastructureWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALInfrastructureWS.asmx, the infrastructure service: tenants, settings and sessions.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALInfrastructureWS"); it is also the default.
    /// </summary>
    [WebServiceBinding(Name = "InfrastructureServiceSoap", Namespace = WebServiceNamespace.Value)]
    public class InfrastructureService : SoapHttpClientProtocol
    {
        private const string Ns = WebServiceNamespace.Value;

        /// <summary>
        /// Holds this namespace's own ALServiceHeader, a distinct type from the one of the same
        /// shape in ALDAMWS, so an instance from one client can't be assigned to the other.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue;

        public InfrastructureService()
        {
            // Runs on every construction, so assigning Url afterwards overrides it.
            this.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "SystemConnect", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SystemConnect(string SystemUserName, string SystemUserPassword, ref string ImpersonationToken)
        {
            // All three go in signature order. The token is sent and then replaced by element 1,
            // ready to pass on to ImpersonateUser.
            object[] results = this.Invoke("SystemConnect", new object[] { SystemUserName, SystemUserPassword, ImpersonationToken });
            ImpersonationToken = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "ImpersonateUser", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string ImpersonateUser(string LoginName, string TenantName, string ImpersonationToken, string IPAddress, string LoginType, string CallerIdentity, ref ulong SessionID, ref string UserXML)
        {
            // Of eight inputs only the last two are ref. Element 1 is unboxed to ulong for
            // SessionID and element 2 is the user XML; that id has the type of
            // ALServiceHeaderValue.SessionID.
            object[] results = this.Invoke("ImpersonateUser", new object[] { LoginName, TenantName, ImpersonationToken, IPAddress, LoginType, CallerIdentity, SessionID, UserXML });
            SessionID = (ulong)results[1];
            UserXML = (string)results[2];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "SignOut", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SignOut()
        {
            // The request has no body parameters, so the only caller data it carries is the header
            // in ALServiceHeaderValue.
            return (string)this.Invoke("SignOut", new object[0])[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "IsSessionValid", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string IsSessionValid(ref bool IsValid)
        {
            // The caller's bool is sent as well, then overwritten with element 1.
            object[] results = this.Invoke("IsSessionValid", new object[] { IsValid });
            IsValid = (bool)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTenantXml", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTenantXml(string TenantName, ref string TenantXML)
        {
            object[] results = this.Invoke("GetTenantXml", new object[] { TenantName, TenantXML });
            TenantXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetAllTenants", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetAllTenants(ref string TenantNamesXML)
        {
            object[] results = this.Invoke("GetAllTenants", new object[] { TenantNamesXML });
            TenantNamesXML = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "GetTenantSetting", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetTenantSetting(string TenantName, string SettingXPath, ref string SettingValue)
        {
            // TenantName and SettingXPath go one way; the setting value is sent and replaced by
            // element 1.
            object[] results = this.Invoke("GetTenantSetting", new object[] { TenantName, SettingXPath, SettingValue });
            SettingValue = (string)results[1];
            return (string)results[0];
        }

        [SoapHeader("ALServiceHeaderValue")]
        [SoapDocumentMethod(Ns + "BatchUpdateEntityFacetInstances", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string BatchUpdateEntityFacetInstances(string EntityCollectionXML, string ObjectType, bool ForbidPartialUpdate)
        {
            // ForbidPartialUpdate is passed through as given, and only the string result comes
            // back.
            return (string)this.Invoke("BatchUpdateEntityFacetInstances", new object[] { EntityCollectionXML, ObjectType, ForbidPartialUpdate })[0];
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
