/*
 * Exposes system sign-in, user impersonation, session checks, tenant configuration reads and batch
 * entity updates as SOAP methods. Sign-in and impersonation use an engine built with zeros and
 * nulls, and the tenant reads call static engine methods. SignOut and IsSessionValid use Engine(),
 * which is built from the request header. The batch update goes to OMInterface as a queue holding
 * one operation. Nothing is kept between calls, since each call builds what it needs.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Framework;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALInfrastructureWS.asmx: the system account's connection, impersonation and sessions, and the tenants'
    /// configuration, through InfrastructureEngineClass. Each method returns null on success, the error XML otherwise.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "InfrastructureServiceSoap", Namespace = WebServiceNamespace.Value)]
    public class InfrastructureService : WebService
    {
        /// <summary>
        /// Set from the request's SOAP header. Only Engine() and BatchUpdateEntityFacetInstances
        /// read it, so only those calls need the header to be sent.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue;

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SystemConnect(string SystemUserName, string SystemUserPassword, ref string ImpersonationToken)
        {
            // Zeros and nulls fill the slots where Engine() puts the header's session, user,
            // language and tenant, so nothing from the header goes into this call.
            return new InfrastructureEngineClass(0, 0, null, null).SystemConnect(SystemUserName, SystemUserPassword, ref ImpersonationToken);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ImpersonateUser(string LoginName, string TenantName, string ImpersonationToken, string IPAddress, string LoginType, string CallerIdentity, ref UInt64 SessionID, ref string UserXML)
        {
            // Uses the same empty engine as SystemConnect; SessionID and UserXML come back through
            // the ref parameters.
            return new InfrastructureEngineClass(0, 0, null, null).ImpersonateUser(LoginName, TenantName, ImpersonationToken, IPAddress, LoginType, CallerIdentity, ref SessionID, ref UserXML);
        }

        /// <summary>
        /// Closes the header's session.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SignOut()
        {
            // The header's session id goes in twice: once into the engine through Engine() and
            // once as the argument.
            return Engine().SignOut(ALServiceHeaderValue.SessionID);
        }

        /// <summary>
        /// Whether the header's session is valid.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string IsSessionValid(ref bool IsValid)
        {
            return Engine().IsSessionValid(ref IsValid);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTenantXml(string TenantName, ref string TenantXML)
        {
            // A static engine call with no engine instance, so nothing from the header is used.
            return InfrastructureEngineClass.GetTenantXml(TenantName, ref TenantXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllTenants(ref string TenantNamesXML)
        {
            return InfrastructureEngineClass.GetAllTenants(ref TenantNamesXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTenantSetting(string TenantName, string SettingXPath, ref string SettingValue)
        {
            return InfrastructureEngineClass.GetTenantSetting(TenantName, SettingXPath, ref SettingValue);
        }

        /// <summary>
        /// Sets the fields of every ObjectType object ("ENTITY") that an entry of EntityCollectionXML selects
        /// (&lt;ENTITYCOLLECTION&gt;&lt;name&gt;&lt;FILTERLIST/&gt;fields&lt;/name&gt;&lt;/ENTITYCOLLECTION&gt;), for the header's
        /// user, in one transaction; a NUMBER field may be written as "FIELD+1".
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string BatchUpdateEntityFacetInstances(string EntityCollectionXML, string ObjectType, bool ForbidPartialUpdate)
        {
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation(ObjectType, "BATCHUPDATE", ForbidPartialUpdate);
            string strQueueXML = null;
            objOperation.AddParameter("INPUTXML", EntityCollectionXML);
            objQueue.AddOperation(objOperation);
            // Xml is read only after AddOperation, so the string holds the operation. Any text
            // Execute writes back into strQueueXML is dropped; only its returned error XML reaches
            // the caller.
            strQueueXML = objQueue.Xml;
            // Uses the header's user, language and tenant, but not its session id.
            return new OMInterface(ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language, ALServiceHeaderValue.TenantName).Execute(ref strQueueXML);
        }

        /// <summary>
        /// Builds a new engine on each call from the header's session, user, language and tenant.
        /// </summary>
        private InfrastructureEngineClass Engine()
        {
            return new InfrastructureEngineClass(ALServiceHeaderValue.SessionID, ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language, ALServiceHeaderValue.TenantName);
        }
    }
}
