using System;
using System.IO;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.UGMFacade
{
    /// <summary>
    /// A user's details for the pages: the profile picture.
    /// </summary>
    public class UserFacade : BaseFacade
    {
        public UserFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public UserFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName, ThemeName)
        {
        }

        /// <summary>
        /// The HTTP address of the user's profile picture thumbnail, ProfilePictureThumbnail.jpg in the user's data folder;
        /// without one, the theme's default picture (/&lt;Tenant&gt;/App_Themes/&lt;Theme&gt;/images/DefaultProfilePicture.png),
        /// or "" when no theme is set.
        /// </summary>
        public string GetUserProfilePictureThumbnailPath(string ProfileUserID)
        {
            string str_FilePath = ALSolutionCommon.GetDataFolderPath(TenantName, ProfileUserID) + "ProfilePictureThumbnail.jpg";
            if (File.Exists(str_FilePath))
            {
                return ALSolutionCommon.ReplaceFilePathWithSharedDriveHTTPPath(str_FilePath);
            }
            if (string.IsNullOrEmpty(ThemeName))
            {
                return "";
            }
            return "/" + TenantName + "/App_Themes/" + ThemeName + "/images/DefaultProfilePicture.png";
        }
    }
}
