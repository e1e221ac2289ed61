using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALTMSWS.asmx: the type manager (TMEngine) for the header's session, user, tenant and language. Each method returns
    /// null on success, the error XML otherwise. The associated types come back in the service's collection,
    /// RELATIONSHIPTYPECOLLECTION around the engine's FACETCOLLECTION. A session that is not valid gets a SOAP fault
    /// WELBEZA_INVALID_SESSION.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALTMSWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALTMSWS : ALSessionService
    {
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAssociatedObjectTypes(string ObjectType, string TypeName, ref string AssociatedTypesXML)
        {
            CheckSession();
            string strErrorXML = Engine().GetAssociatedObjectTypes(ObjectType, TypeName, ref AssociatedTypesXML);
            if (strErrorXML == null)
            {
                AssociatedTypesXML = "<RELATIONSHIPTYPECOLLECTION>" + AssociatedTypesXML + "</RELATIONSHIPTYPECOLLECTION>";
            }
            return strErrorXML;
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTypeInfo(string ObjectType, string TypeID, ref string TypeXML)
        {
            CheckSession();
            return Engine().GetTypeInfo(ObjectType, TypeID, ref TypeXML);
        }

        private TMEngine Engine()
        {
            return new TMEngine(UserID, Language, TenantName) { SessionID = SessionID };
        }
    }
}
