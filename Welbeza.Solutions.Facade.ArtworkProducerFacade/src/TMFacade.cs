/*
 * Reads type information from the type management web service under the caller's session. Each
 * public method gets a fresh client from NewService, forwards its arguments, and returns the
 * service's status string. The ref XML argument is passed straight on, so whatever the service
 * call puts into it reaches the caller.
 */
using System;
using Welbeza.WebServices.ALTMSWS;

namespace Welbeza.Solutions.Facade.TMSFacade
{
    /// <summary>
    /// The type manager's facade: type descriptions through the type management web service (ALTMSWS).
    /// </summary>
    public class TMFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        public TMFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string GetAssociatedObjectTypes(string ObjectType, string TypeName, ref string AssociatedTypesXML)
        {
            return NewService().GetAssociatedObjectTypes(ObjectType, TypeName, ref AssociatedTypesXML);
        }

        public string GetTypeInfo(string ObjectType, string TypeID, ref string TypeXML)
        {
            return NewService().GetTypeInfo(ObjectType, TypeID, ref TypeXML);
        }

        /// <summary>
        /// A new client and header are built on every call, so nothing is shared between calls. The
        /// header values are read from the base properties at call time, so a SessionID or UserID
        /// changed after construction is used by the next call.
        /// </summary>
        private ALTMSWS NewService()
        {
            ALTMSWS objTMSWS = new ALTMSWS();
            objTMSWS.Url = ALCommon.GetWebServiceURL("ALTMSWS");
            objTMSWS.ALServiceHeaderValue = new ALServiceHeader();
            objTMSWS.ALServiceHeaderValue.SessionID = Convert.ToUInt64(SessionID);
            objTMSWS.ALServiceHeaderValue.UserID = Convert.ToUInt64(UserID);
            objTMSWS.ALServiceHeaderValue.TenantName = TenantName;
            objTMSWS.ALServiceHeaderValue.Language = CurrentLanguage;
            return objTMSWS;
        }
    }
}
