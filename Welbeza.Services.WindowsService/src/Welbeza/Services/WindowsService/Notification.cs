/*
 * Sends notification XML to the ALNotificationWS service under an impersonated session for one
 * tenant. The constructor encrypts the system credentials with ALCommon.Encrypt and calls
 * Infrastructure.SystemConnect once, keeping the impersonation token in a field. StampNotification
 * first calls Connect, which impersonates a login through Infrastructure.ImpersonateUser, reads
 * the user ID from the returned XML and writes session, user, tenant and language into the shared
 * RequestHeader. The service is called only after Connect succeeds; otherwise StampNotification
 * returns null.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Welbeza.WebServices.ALNotificationWS;
using System.Xml;
using System.Text;
using Welbeza.WebServices.ALInfrastructureWS;
using System.Xml.XPath;

namespace Welbeza.Services.WindowsService
{
    public class Notification
    {
        #region Variables
        /// <summary>
        /// Created once in the constructor and overwritten by each successful Connect. Every stamp
        /// request sends whatever this header holds at that moment.
        /// </summary>
        private Welbeza.WebServices.ALNotificationWS.ALServiceHeader RequestHeader = null;
        private const ulong SystemUserID = 111111122211111;
        private const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        private const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";
        private string TenantName = null;
        private const string Language = "English";
        private UInt64 SessionID = 0;
        private UInt64 UserID = 0;
        private string EncryptedSystemUserName = null;
        private string EncryptedSystemUserPwd = null;
        /// <summary>
        /// Set by SystemConnect through ref in the constructor, then reused unchanged for every
        /// ImpersonateUser call made by this instance.
        /// </summary>
        private string ImpersonationToken = null;

        private const string str_CallerIdentity = "WINDOWSSERVICECOMMON";
        #endregion

        /// <summary>
        /// Connects to the system as soon as the object is built, so a failure in SystemConnect
        /// makes construction throw.
        /// </summary>
        public Notification(string strTenantName)
        {
            TenantName = strTenantName;
            RequestHeader = new Welbeza.WebServices.ALNotificationWS.ALServiceHeader();
            string ReturnValue = null;
            try
            {
                EncryptedSystemUserName = ALCommon.Encrypt(SystemUserName);
                EncryptedSystemUserPwd = ALCommon.Encrypt(SystemUserPwd);
                ReturnValue = Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Methods

        #region Stamp Notification
        public string StampNotification(string NotificationXML)
        {
            string ReturnValue = null;
            try
            {
                // Impersonation runs again on every call, always as "Admin". When Connect returns
                // false the service is never called, so a null result means either that or a null
                // reply from the service.
                if (Connect("Admin"))
                {
                    Welbeza.WebServices.ALNotificationWS.ALNotificationWS objService = new Welbeza.WebServices.ALNotificationWS.ALNotificationWS();
                    objService.ALServiceHeaderValue = RequestHeader;
                    objService.Url = ALCommon.GetWebServiceURL("ALNotificationWS");
                    ReturnValue = objService.StampNotification(NotificationXML);
                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnValue;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Returns true only when ImpersonateUser returns null and the user XML has a USERID node.
        /// For example, UserXML "&lt;USER&gt;&lt;USERID&gt;42&lt;/USERID&gt;&lt;/USER&gt;" sets
        /// UserID to 42 and fills the header.
        /// </summary>
        private bool Connect(string UserLoginName)
        {
            string ReturnValue = null;
            string UserXML = null;
            XmlDocument UserDocument = null;
            StringBuilder Errors = null;
            try
            {
                Errors = new System.Text.StringBuilder();

                ReturnValue = Infrastructure.ImpersonateUser(UserLoginName, TenantName, ImpersonationToken, str_CallerIdentity, ref SessionID, ref UserXML);

                if (ReturnValue == null)
                {
                    UserDocument = new XmlDocument();
                    // LoadXml throws on null or malformed XML, and that exception goes out through
                    // StampNotification.
                    UserDocument.LoadXml(UserXML);
                    if (UserDocument.SelectSingleNode("//USERID") != null)
                    {
                        // Convert.ToUInt64 throws on text that is not a non-negative integer
                        // within ulong range.
                        UserID = Convert.ToUInt64(UserDocument.SelectSingleNode("//USERID").InnerText);
                        SetALServiceHeaderValue(SessionID, UserID, TenantName, Language);
                    }
                    else
                        return false;
                }
                else
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The parameters hide the fields of the same names, so only RequestHeader changes. The
        /// method always returns null.
        /// </summary>
        private string SetALServiceHeaderValue(UInt64 SessionID, UInt64 UserID, string TenantName, string Language)
        {
            try
            {
                RequestHeader.SessionID = SessionID;
                RequestHeader.UserID = UserID;
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = Language;
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #endregion
    }
}
