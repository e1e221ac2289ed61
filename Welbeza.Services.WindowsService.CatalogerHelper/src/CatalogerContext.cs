using System;
using System.Xml;

namespace Welbeza.Services.WindowsService.CatalogerHelper
{
    /// <summary>
    /// What the cataloguer knows of the job, the asset and the session while it works; the cataloguer plug-ins get it.
    /// </summary>
    public class CatalogerContext
    {
        public class JobInformation
        {
            public XmlDocument AssetInfoDocument;
            public XmlNode JobNode;
            public string JobPath;
        }

        public class SessionInformation
        {
            public string LoginName;
            public ulong SessionID;
            public ulong UserID;
            public string TenantName;
        }

        public class AssetInformation
        {
            public XmlNode AssetNode;
            public string OriginalFileName;
            public string OriginalFilePath;
            public string PreviewFileName;
            public string ThumbnailFileName;
        }

        public JobInformation JobInformationObj = new JobInformation();
        public SessionInformation SessionInformationObj = new SessionInformation();
        public AssetInformation AssetInformationObj = new AssetInformation();
        public UserPreferences UserPreferencesObj = new UserPreferences();
    }

    /// <summary>
    /// The user's cataloguing preferences: the size, depth and resolution of previews and thumbnails.
    /// </summary>
    public class UserPreferences
    {
        public int PreviewHeight;
        public int PreviewWidth;
        public int PreviewDepth;
        public int PreviewDPI;
        public int ThumbnailHeight;
        public int ThumbnailWidth;
        public int ThumbnailDepth;
        public int ThumbnailDPI;
        public int ThumbnailQuality;
    }

    /// <summary>
    /// When the job's mail goes out: never, always, or when the job fails.
    /// </summary>
    public enum MailSettings
    {
        NEVER,
        ALWAYS,
        ONERROR
    }

    public class UserCATNotificationPreferences
    {
        public MailSettings SendMailSettings;
        public string SendMailTo;
    }
}
