/*
 * Forwards a notification XML to the notification engine, using the user, language and tenant from
 * the SOAP header. The session is not checked, and SessionID is never read.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALNotificationWS.asmx: notifications, stamped by the notification engine for the header's user and tenant.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALNotificationWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALNotificationWS : WebService
    {
        /// <summary>
        /// ASMX fills this public field from the SOAP header, because StampNotification's
        /// SoapHeader attribute names it.
        /// </summary>
        public ALServiceHeader ALServiceHeaderValue;

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string StampNotification(string NotificationXML)
        {
            return new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(ALServiceHeaderValue.UserID, ALServiceHeaderValue.Language,
                ALServiceHeaderValue.TenantName).StampNotification(NotificationXML);
        }
    }
}
