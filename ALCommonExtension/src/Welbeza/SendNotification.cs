/*
 * Sends notification XML to the notification web service to be stamped, using session details
 * captured at construction. The constructor stores the session ID, user ID, tenant and language as
 * strings. StampNotification then turns the IDs into unsigned 64-bit numbers and places them in a
 * service header. It points a new proxy at the URL looked up for the service name and returns the
 * service's reply unchanged.
 */
using System;
using System.Messaging;
using System.Security.Cryptography;

namespace Welbeza
{
    //******************************************************************
    // This class stamps notifications through the notification service.
    //******************************************************************
    public class SendNotification
    {
        //--------------------------------
        //Private variables for storing common session information
        //--------------------------------	
        private string SessionID;
        private string UserID;
        private string Language;
        private string TenantName;

        //--------------------------------
        //Constructor for passing common session information
        //--------------------------------	
        public SendNotification(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            // The session and user IDs are kept as text and are only parsed when StampNotification
            // runs, so bad values surface there rather than here.
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.Language = CurrentLanguage;
            this.TenantName = TenantName;
        }

        //--------------------------------
        //Stamps notificaiton
        //--------------------------------	
        public string StampNotification(string NotificationXML)
        {
            Welbeza.WebServices.ALNotificationWS.ALServiceHeader objALServiceHeader = null;
            string URL = "";
            Welbeza.WebServices.ALNotificationWS.ALNotificationWS objNotification = null;
            try
            {
                objALServiceHeader = new Welbeza.WebServices.ALNotificationWS.ALServiceHeader();
                // Convert.ToUInt64 throws FormatException for non-numeric text and
                // OverflowException for text such as "-1"; a null string becomes 0.
                objALServiceHeader.SessionID = Convert.ToUInt64(SessionID);
                objALServiceHeader.UserID = Convert.ToUInt64(UserID);
                objALServiceHeader.Language = Language;
                objALServiceHeader.TenantName = TenantName;
                objNotification = new Welbeza.WebServices.ALNotificationWS.ALNotificationWS();
                // The endpoint is looked up by service name on every call rather than stored, and
                // a new proxy is built each time.
                URL = ALCommon.GetWebServiceURL("ALNotificationWS");
                objNotification.Url = URL;
                objNotification.ALServiceHeaderValue = objALServiceHeader;
                return objNotification.StampNotification(NotificationXML);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




    }
}
