/*
 * Creates a digital asset through the DAM web service for the facade's user. A new proxy is
 * pointed at the configured ALDAMWS URL and given a service header with the session, user, tenant
 * and language, then the call's result is returned.
 */
using System;
using Welbeza.WebServices.ALDAMWS;

namespace Welbeza.Solutions.Facade.DAMFacade
{
    /// <summary>
    /// The DAM asset widget's facade: digital assets created through the DAM web service (ALDAMWS).
    /// </summary>
    public class AssetWidget : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        public AssetWidget(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string CreateDigitalAsset(bool EnableVersoning, ref string DigitalAssetXML)
        {
            ALDAMWS objDAMWS = new ALDAMWS();
            objDAMWS.Url = ALCommon.GetWebServiceURL("ALDAMWS");
            objDAMWS.ALServiceHeaderValue = new ALServiceHeader();
            // SessionID and UserID must hold unsigned 64-bit integer text, or Convert throws
            // before the service is called.
            objDAMWS.ALServiceHeaderValue.SessionID = Convert.ToUInt64(SessionID);
            objDAMWS.ALServiceHeaderValue.UserID = Convert.ToUInt64(UserID);
            objDAMWS.ALServiceHeaderValue.TenantName = TenantName;
            objDAMWS.ALServiceHeaderValue.Language = CurrentLanguage;
            return objDAMWS.CreateDigitalAsset(EnableVersoning, ref DigitalAssetXML);
        }
    }
}
