/*
 * Wraps two web-service calls in the same way. Each method builds a generated service proxy and
 * fills its ALServiceHeader with session, user, tenant and language. It points the proxy at the
 * URL that ALCommon.GetWebServiceURL returns for the service name, calls one web method, and
 * returns that method's message string. The actual result comes back through the ref parameter.
 */
using System;
using Welbeza.WebServices.ALInfrastructureWS;
using Welbeza.WebServices.ALUtilityWS;


namespace Welbeza
{
    public class ALHelper
    {
        /// <summary>
        /// SessionID and UserID arrive as strings and are parsed with Convert.ToUInt64. A null
        /// string gives 0, while non-numeric or negative text throws before any request is made.
        /// The catch block only rethrows, so every failure reaches the caller.
        /// </summary>
        public static string GetNextID(string SessionID, string UserID, string TenantName, string Language, ref ulong NextID)
        {
            Utility         UtilityWSObj = null;

            try
            {
                UtilityWSObj = new Utility();

                UtilityWSObj.ALServiceHeaderValue = new WebServices.ALUtilityWS.ALServiceHeader();
                UtilityWSObj.ALServiceHeaderValue.UserID = Convert.ToUInt64(UserID);
                UtilityWSObj.ALServiceHeaderValue.TenantName = TenantName;
                UtilityWSObj.ALServiceHeaderValue.Language = Language;
                UtilityWSObj.ALServiceHeaderValue.SessionID = Convert.ToUInt64(SessionID);

                UtilityWSObj.Url = ALCommon.GetWebServiceURL("ALUtilityWS");

                return (UtilityWSObj.GetNextID(ref NextID));
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// This is an instance method that takes the IDs as ulong and has no catch block.
        /// TenantName goes both into the header and into the web method as the tenant whose XML is
        /// fetched.
        /// </summary>
        public  string GetTenantXML(ulong SessionID, ulong UserID, string TenantName, string Language, ref string TenantXML)
        {
            InfrastructureService       MyInfrastructureService = null;
            string                      Message                 = null;

            MyInfrastructureService = new InfrastructureService();
            
            MyInfrastructureService.ALServiceHeaderValue = new WebServices.ALInfrastructureWS.ALServiceHeader();
            MyInfrastructureService.ALServiceHeaderValue.SessionID = SessionID;
            MyInfrastructureService.ALServiceHeaderValue.UserID = UserID;
            MyInfrastructureService.ALServiceHeaderValue.TenantName = TenantName;
            MyInfrastructureService.ALServiceHeaderValue.Language = Language;

            MyInfrastructureService.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");

            //Now Call Web Method.
            Message = MyInfrastructureService.GetTenantXml(TenantName, ref TenantXML);

            return (Message);
        }
    }
}
