/*
 * Wraps calls to the ALInfrastructureWS web service, plus one IOProxy directory call, as static
 * methods that keep no state between calls. Each web service method builds a new proxy, points its
 * Url at the address ALCommon.GetWebServiceURL gives for "ALInfrastructureWS", forwards its
 * arguments and returns the service's string result, and any exception is rethrown. SystemConnect
 * yields an impersonation token through its ref parameter, and ImpersonateUser takes that token to
 * get a session ID and user XML. SignOut and IsSessionValid then name that session only through an
 * ALServiceHeader carrying user, session, tenant and language.
 */
using System;
using Welbeza.WebServices.ALInfrastructureWS;
using Welbeza.IOProxy;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Welbeza.Services.WindowsService
{
    public class Infrastructure
    {
        /// <summary>
        /// The token comes back through the ref ImpersonationToken, not the return value, and
        /// Notification later passes it unchanged into ImpersonateUser.
        /// </summary>
        public static string SystemConnect(string SystemUserName, string SystemUserPassword, ref string ImpersonationToken)
        {
            string ReturnValue = null;
            Welbeza.WebServices.ALInfrastructureWS.InfrastructureService ALInfrastructureWS = null;
            try
            {
                ALInfrastructureWS = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
                ALInfrastructureWS.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");
                ReturnValue = ALInfrastructureWS.SystemConnect(SystemUserName, SystemUserPassword, ref ImpersonationToken);
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds the local machine IP address and the fixed value "INTERNAL" to the caller's
        /// arguments. SessionID and UserXML come back by ref, and Notification.Connect takes a null
        /// return as success before reading USERID from UserXML.
        /// </summary>
        public static string ImpersonateUser(string LoginName, string TenantName, string ImpersonationToken, string CallerIdentity, ref ulong SessionID, ref string UserXML)
        {
            string ReturnValue = null;
            Welbeza.WebServices.ALInfrastructureWS.InfrastructureService ALInfrastructureWS = null;
            try
            {
                ALInfrastructureWS = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
                ALInfrastructureWS.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");
                ReturnValue = ALInfrastructureWS.ImpersonateUser(LoginName, TenantName, ImpersonationToken, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", CallerIdentity, ref SessionID, ref UserXML);
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ends the session named by the header. The SignOut call itself takes no arguments, so an
        /// incorrect UserID or SessionID here targets a different session.
        /// </summary>
        public static string SignOut(UInt64 UserID, UInt64 SessionID, string Language, string TenantName)
        {
            string ReturnValue = null;
            Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader objServiceHeader = null;
            Welbeza.WebServices.ALInfrastructureWS.InfrastructureService objService = null;
            try
            {
                objService = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
                objServiceHeader = new Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader();
                objServiceHeader.UserID = UserID;
                objServiceHeader.SessionID = SessionID;
                objServiceHeader.TenantName = TenantName;
                objServiceHeader.Language = Language;
                // The header has to be attached before the call, because the proxy method has no
                // parameters that name the user, session or tenant.
                objService.ALServiceHeaderValue = objServiceHeader;
                objService.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");
                ReturnValue = objService.SignOut();
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Checks the session named by the header. The answer is written to IsValid, while the
        /// string returned is whatever the service sends back.
        /// </summary>
        public static string IsSessionValid(UInt64 UserID, UInt64 SessionID, string Language, string TenantName, ref bool IsValid)
        {
            string ReturnValue = null;
            Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader objServiceHeader = null;
            Welbeza.WebServices.ALInfrastructureWS.InfrastructureService objService = null;
            try
            {
                objService = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
                objServiceHeader = new Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader();
                objServiceHeader.UserID = UserID;
                objServiceHeader.SessionID = SessionID;
                objServiceHeader.TenantName = TenantName;
                objServiceHeader.Language = Language;
                objService.ALServiceHeaderValue = objServiceHeader;
                objService.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");
                // IsValid is passed straight through by ref, so the caller sees the value the
                // service reports.
                ReturnValue = objService.IsSessionValid(ref IsValid);
                return ReturnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }        


        /// <summary>
        /// Goes to the file system proxy instead of the web service. It builds an IOProxy Context
        /// from user, session, tenant and extra info, passes it with the path and the recursion
        /// flag to SASMOMDirectory.DeleteFolder, and returns that call's bool unchanged.
        /// </summary>
        public static bool DeleteFolder(string FolderPath, bool Recurrisive, ulong UserID, ulong SessionID, string Language, string TenantName, string AdditionalInfo)
        {
            Welbeza.IOProxy.Context Obj_Request = new Welbeza.IOProxy.Context(UserID, SessionID, TenantName, "", AdditionalInfo);
            return Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(FolderPath, Recurrisive, Obj_Request);
        }
    }
}
