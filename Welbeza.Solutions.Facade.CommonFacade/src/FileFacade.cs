using System;
using Welbeza.WebServices.ALUtilityWS;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Reads the stored details (PATH among them) of the files in a FILESYSTEM XML through the utility web service.
    /// </summary>
    public class FileFacade : BaseFacade
    {
        public FileFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string GetFile(ref string FileXML)
        {
            Utility objUtilityWS = new Utility();
            objUtilityWS.Url = ALCommon.GetWebServiceURL("ALUtilityWS");
            objUtilityWS.ALServiceHeaderValue = new ALServiceHeader();
            objUtilityWS.ALServiceHeaderValue.SessionID = Convert.ToUInt64(SessionID);
            objUtilityWS.ALServiceHeaderValue.UserID = Convert.ToUInt64(UserID);
            objUtilityWS.ALServiceHeaderValue.TenantName = TenantName;
            objUtilityWS.ALServiceHeaderValue.Language = CurrentLanguage;
            return objUtilityWS.GetFile(ref FileXML);
        }
    }
}
