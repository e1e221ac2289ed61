using System;
using System.IO;

namespace Welbeza.Solutions
{
    /// <summary>
    /// The solutions' side of ALCommon (whose paths, URL encoding and other helpers it keeps): the folders of a
    /// session and a solution, and error XML from a message.
    /// </summary>
    public class ALSolutionCommon : ALCommon
    {
        /// <summary>
        /// The tenant's download folder: &lt;InstallDir&gt;&lt;Tenant&gt;\Download\.
        /// </summary>
        public static string GetDownloadFilePath(string TenantName)
        {
            return GetTenantPath(TenantName) + "Download\\";
        }

        /// <summary>
        /// The HTTP address of the session's download folder, ending with '/'.
        /// </summary>
        public static string GetHTTPDownloadFilePath(string TenantName, string SessionID)
        {
            return ReplaceFilePathWithSharedDriveHTTPPath(GetDownloadFilePath(TenantName, SessionID));
        }

        /// <summary>
        /// The HTTP address of the tenant's download folder, ending with '/'.
        /// </summary>
        public static string GetHTTPDownloadFilePath(string TenantName)
        {
            return ReplaceFilePathWithSharedDriveHTTPPath(GetDownloadFilePath(TenantName));
        }

        public static void EncodeSpecialCharacters(ref string str_InputString)
        {
            ALSpecialCharHandling.EncodeSpecialCharacters(ref str_InputString);
        }

        public static void DecodeSpecialCharacters(ref string str_InputString)
        {
            ALSpecialCharHandling.DecodeSpecialCharacters(ref str_InputString);
        }

        /// <summary>
        /// The session's temp folder, made when missing: &lt;Temp&gt;&lt;SessionID&gt; (no separator at the end).
        /// </summary>
        public static string GetTempPath(string SessionID)
        {
            string str_TempPath = GetTempPath() + SessionID;
            Directory.CreateDirectory(str_TempPath);
            return str_TempPath;
        }

        /// <summary>
        /// The solution's XSLT folder: &lt;InstallDir&gt;&lt;Tenant&gt;\&lt;Solution&gt;\XSLT\.
        /// </summary>
        public static string GetXSLTPath(string TenantName, string SolutionName)
        {
            return GetTenantPath(TenantName) + SolutionName + "\\XSLT\\";
        }

        /// <summary>
        /// A configuration XML of the solution (WidgetName null), or of one of its widgets:
        /// &lt;InstallDir&gt;&lt;Tenant&gt;\&lt;Solution&gt;[\&lt;Widget&gt;]\Configuration\XML\&lt;ConfigurationName&gt;.xml.
        /// </summary>
        public static string GetConfigurationXMLPath(string TenantName, string SolutionName, string WidgetName, string ConfigurationName)
        {
            if (string.IsNullOrEmpty(WidgetName))
            {
                return GetSolutionConfigurationXMLPath(TenantName, SolutionName, ConfigurationName);
            }
            return GetTenantPath(TenantName) + SolutionName + "\\" + WidgetName + "\\Configuration\\XML\\" + ConfigurationName + ".xml";
        }

        /// <summary>
        /// The user's data folder: &lt;InstallDir&gt;&lt;Tenant&gt;\Data\&lt;UserID&gt;\.
        /// </summary>
        public static string GetDataFolderPath(string TenantName, string UserID)
        {
            return GetTenantPath(TenantName) + "Data\\" + UserID + "\\";
        }

        /// <summary>
        /// A tenant web file's URL ("/&lt;Tenant&gt;/Common/JS/x.js", the tenant's folder &lt;InstallDir&gt;&lt;Tenant&gt;) with
        /// the file's last write time as a query, so that browsers fetch it again once it changes.
        /// </summary>
        public static string AppendLastModifiedOn(string URL)
        {
            string str_FilePath = GetInstallationDir() + URL.TrimStart('/').Replace('/', '\\');
            return URL + (URL.Contains("?") ? "&" : "?") + "LastModifiedOn=" + File.GetLastWriteTimeUtc(str_FilePath).Ticks;
        }

        /// <summary>
        /// The error collection XML of a message.
        /// </summary>
        public static string PrepareErrorXML(string ErrorMessage)
        {
            ALErrorCommon objErrorCommon = new ALErrorCommon();
            objErrorCommon.AppendError("ERROR", typeof(ALSolutionCommon).ToString(), "PrepareErrorXML", ErrorMessage);
            return objErrorCommon.ErrorCollectionXML;
        }

        /// <summary>
        /// The error collection XML of a message and its detail.
        /// </summary>
        public static string PrepareErrorXML(string ErrorMessage, string ErrorDetails)
        {
            return PrepareErrorXML(ErrorMessage + " " + ErrorDetails);
        }
    }
}
