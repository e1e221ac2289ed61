/*
 * Fetches a file from the ALUtilityWS web service for one session: the constructor stores the
 * session details, and each GetFile call builds a service header from them and forwards the
 * request.
 */
using System;
using System.Messaging;
using Welbeza.WebServices.ALUtilityWS;
namespace Welbeza
{
    public class FileRetrival
    {
        private string SessionID;
        private string UserID;
        private string Language;
        private string TenantName;

        public FileRetrival(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.Language = CurrentLanguage;
            this.TenantName = TenantName;

        }

        public string GetFile(ref string FileXML)
        {
            ALServiceHeader oALServiceHeader = null;
            Utility oWorkflow = null;
            string strWebServiceURL = null;
            try
            {
                oALServiceHeader = new ALServiceHeader();
                // Session and user IDs must be numeric strings: non-numeric text throws
                // FormatException, negative or too-large values throw OverflowException, and null
                // becomes 0.
                oALServiceHeader.SessionID = Convert.ToUInt64(this.SessionID);
                oALServiceHeader.UserID = Convert.ToUInt64(this.UserID);
                oALServiceHeader.Language = this.Language;
                oALServiceHeader.TenantName = this.TenantName;
                oWorkflow = new Utility();
                // The service address is looked up again on every call rather than cached.
                strWebServiceURL = ALCommon.GetWebServiceURL("ALUtilityWS");
                oWorkflow.Url = strWebServiceURL;
                oWorkflow.ALServiceHeaderValue = oALServiceHeader;
                // FileXML is passed by reference, so the service's reply can replace the caller's
                // string.
                return oWorkflow.GetFile(ref FileXML);
            }
            catch (Exception e)
            { throw e; }


        }
    }
}
