/*
 * Sends a notification XML to the notification web service under the caller's session.
 * StampNotification builds a new service client on each call, points it at the URL that
 * ALCommon.GetWebServiceURL gives for the service name, and copies the four session values held by
 * the base class into the header before the call.
 */
using System;
using Welbeza.WebServices.ALNotificationWS;

namespace Welbeza.Solutions.Facade.NotificationFacade
{
    /// <summary>
    /// The notification facade: notifications stamped through the notification web service (ALNotificationWS).
    /// </summary>
    public class NotificationFacadeClass : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        public NotificationFacadeClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string StampNotification(string NotificationXML)
        {
            ALNotificationWS objNotificationWS = new ALNotificationWS();
            objNotificationWS.Url = ALCommon.GetWebServiceURL("ALNotificationWS");
            objNotificationWS.ALServiceHeaderValue = new ALServiceHeader();
            // Convert.ToUInt64 gives 0 for a null string, throws FormatException for non-numeric
            // text and OverflowException for values such as "-1".
            objNotificationWS.ALServiceHeaderValue.SessionID = Convert.ToUInt64(SessionID);
            objNotificationWS.ALServiceHeaderValue.UserID = Convert.ToUInt64(UserID);
            objNotificationWS.ALServiceHeaderValue.TenantName = TenantName;
            objNotificationWS.ALServiceHeaderValue.Language = CurrentLanguage;
            // The service's string comes back unchanged; nothing here reads it.
            return objNotificationWS.StampNotification(NotificationXML);
        }
    }
}
