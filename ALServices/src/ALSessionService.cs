using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// A web service whose methods work for the session, user, tenant, language and solution of the ALServiceHeader
    /// SOAP header, and refuse a session that is not valid.
    /// </summary>
    public abstract class ALSessionService : WebService
    {
        public ALServiceHeader ALServiceHeaderValue;

        protected UInt64 SessionID
        {
            get { return ALServiceHeaderValue.SessionID; }
        }

        protected UInt64 UserID
        {
            get { return ALServiceHeaderValue.UserID; }
        }

        protected string Language
        {
            get { return ALServiceHeaderValue.Language; }
        }

        protected string TenantName
        {
            get { return ALServiceHeaderValue.TenantName; }
        }

        protected string SolutionName
        {
            get { return ALServiceHeaderValue.SolutionName; }
        }

        /// <summary>
        /// Raises the SOAP fault WELBEZA_INVALID_SESSION unless the header's session is valid (InfrastructureEngine).
        /// </summary>
        protected void CheckSession()
        {
            bool bValid = false;
            string strErrorXML = new InfrastructureEngineClass(SessionID, UserID, Language, TenantName).IsSessionValid(ref bValid);
            if (strErrorXML != null || !bValid)
            {
                throw new SoapException("WELBEZA_INVALID_SESSION " + strErrorXML, SoapException.ClientFaultCode);
            }
        }
    }
}
