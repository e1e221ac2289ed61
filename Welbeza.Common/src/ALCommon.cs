namespace Welbeza
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Common helpers shared by every part: installation and configuration paths, settings from
    /// Welbeza.xml and the tenant XML, web service addresses, tracing, XML string helpers and
    /// forwards to Encryption, UniqueID, RegistrySettings and ALSpecialCharHandling.
    /// Paths end with a path separator and are joined with '\' like the rest of the code.
    /// </summary>
    public class ALCommon
    {
        #region Variables
        private const string REGISTRY_ROOT = "SOFTWARE\\WELBEZA";
        private const string REGISTRY_INSTALLEDPATH = "Installed Path";

        /// <summary>
        /// Read once from the registry by GetInstallationDir and kept for the other path methods.
        /// </summary>
        private static string m_InstallationDir = null;
        private static object m_LogLock = new object();

        private string m_TenantName;
        private string m_UserID;
        private string m_SessionID;
        private string m_Language;
        #endregion

        #region Constructors
        public ALCommon()
        {
        }

        public ALCommon(string TenantName, string UserID, string SessionID, string Language)
        {
            this.m_TenantName = TenantName;
            this.m_UserID = UserID;
            this.m_SessionID = SessionID;
            this.m_Language = Language;
        }
        #endregion

        #region Installation and configuration paths
        /// <summary>
        /// Installation folder from HKLM\SOFTWARE\WELBEZA "Installed Path", ending with a separator.
        /// </summary>
        public static string GetInstallationDir()
        {
            if (m_InstallationDir == null)
            {
                m_InstallationDir = RegistrySettings.ReadValue(REGISTRY_ROOT, REGISTRY_INSTALLEDPATH);
            }
            return m_InstallationDir;
        }

        /// <summary>
        /// Folder holding Welbeza.xml: &lt;InstallDir&gt;Configuration\XML\
        /// </summary>
        public static string GetConfigurationXMLPath()
        {
            return GetInstallationDir() + "Configuration\\XML\\";
        }

        /// <summary>
        /// Tenant folder: &lt;InstallDir&gt;&lt;Tenant&gt;\
        /// </summary>
        public static string GetTenantPath(string TenantName)
        {
            return GetInstallationDir() + TenantName + "\\";
        }

        /// <summary>
        /// Tenant configuration folder: &lt;InstallDir&gt;&lt;Tenant&gt;\Configuration\XML\
        /// </summary>
        public static string GetTenantConfigurationPath(string TenantName)
        {
            return GetTenantPath(TenantName) + "Configuration\\XML\\";
        }

        /// <summary>
        /// The tenant XML: &lt;InstallDir&gt;&lt;Tenant&gt;\Configuration\XML\&lt;Tenant&gt;.xml
        /// </summary>
        public static string GetTenantXMLPath(string TenantName)
        {
            return GetTenantConfigurationPath(TenantName) + TenantName + ".xml";
        }

        /// <summary>
        /// The tenant's number and date format file (root Formats) read by Localization.
        /// </summary>
        public static string GetFormatXMLPath(string TenantName)
        {
            return GetTenantConfigurationPath(TenantName) + "Formats.xml";
        }

        /// <summary>
        /// A solution's configuration file:
        /// &lt;InstallDir&gt;&lt;Tenant&gt;\&lt;Solution&gt;\Configuration\XML\&lt;ConfigurationName&gt;.xml
        /// </summary>
        public static string GetSolutionConfigurationXMLPath(string TenantName, string SolutionName, string ConfigurationName)
        {
            return GetTenantPath(TenantName) + SolutionName + "\\Configuration\\XML\\" + ConfigurationName + ".xml";
        }

        /// <summary>
        /// Folder the files of a session are downloaded to, made when missing: &lt;InstallDir&gt;&lt;Tenant&gt;\Download\&lt;SessionID&gt;\
        /// </summary>
        public static string GetDownloadFilePath(string TenantName, string SessionID)
        {
            string str_DownloadPath = GetTenantPath(TenantName) + "Download\\" + SessionID + "\\";
            Directory.CreateDirectory(str_DownloadPath);
            return str_DownloadPath;
        }

        /// <summary>
        /// The machine "Temp" folder, ending with a separator. Where the machine has no such
        /// variable (Mono), the process temp folder is used.
        /// </summary>
        public static string GetTempPath()
        {
            string str_TempPath = Environment.GetEnvironmentVariable("Temp", EnvironmentVariableTarget.Machine);
            if (string.IsNullOrEmpty(str_TempPath))
            {
                str_TempPath = Path.GetTempPath();
            }
            if (!str_TempPath.EndsWith("\\") && !str_TempPath.EndsWith("/"))
            {
                str_TempPath += "\\";
            }
            return str_TempPath;
        }
        #endregion

        #region Registry and installation details
        /// <summary>
        /// Reads a value under HKLM. Returns null when the key or the value is missing.
        /// </summary>
        public static string ReadRegistryValue(string Key, string ValueName)
        {
            try
            {
                return RegistrySettings.ReadValue(Key, ValueName);
            }
            catch (ALInvalidKeyException)
            {
                return null;
            }
        }

        /// <summary>
        /// Which Welbeza roles are installed on this machine, from the "...Installed" registry
        /// flags under SOFTWARE\WELBEZA ("1" means installed).
        /// </summary>
        public static ALInstallationInfo GetInstallationDetails()
        {
            // Arguments go by position: FLVGenerator, MediaGenerator, then MediaServer.
            return new ALInstallationInfo(
                IsInstalled("WebServicesInstalled"),
                IsInstalled("SolutionsInstalled"),
                IsInstalled("CatalogerInstalled"),
                IsInstalled("MediaProcessorIllustratorInstalled"),
                IsInstalled("MediaProcessorInDesignInstalled"),
                IsInstalled("MediaStreamingInstalled"),
                IsInstalled("FLVGeneratorInstalled"),
                IsInstalled("MediaGeneratorInstalled"),
                IsInstalled("MediaServer Installed"),
                IsInstalled("ImageProcessorInstalled"),
                IsInstalled("MSOfficeProcessorInstalled"));
        }

        private static bool IsInstalled(string ValueName)
        {
            return ReadRegistryValue(REGISTRY_ROOT, ValueName) == "1";
        }

        /// <summary>
        /// IPv4 address of this machine, as sent with ImpersonateUser.
        /// </summary>
        public static string GetLocalMachineIPAddress()
        {
            foreach (IPAddress objAddress in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (objAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return objAddress.ToString();
                }
            }
            return IPAddress.Loopback.ToString();
        }
        #endregion

        #region Welbeza.xml settings and web service addresses
        /// <summary>
        /// Value of Welbeza/Settings/add[@name=SettingName]/@value in Welbeza.xml, or null.
        /// </summary>
        public static string GetWelbezaSetting(string SettingName)
        {
            XPathDocument xpDoc_Config = null;
            XPathNavigator xpNav_Setting = null;

            xpDoc_Config = new XPathDocument(GetConfigurationXMLPath() + "Welbeza.xml");
            xpNav_Setting = xpDoc_Config.CreateNavigator().SelectSingleNode(
                "Welbeza/Settings/add[@name=" + ALXmlUtil.GetXpathValueString(SettingName) + "]/@value");
            if (xpNav_Setting == null)
            {
                return null;
            }
            return xpNav_Setting.Value;
        }

        /// <summary>
        /// Address of a web service: the WebServicesAddress setting of Welbeza.xml followed by
        /// ALServices/&lt;ServiceName&gt;.asmx. A caller that already holds a whole URL gets it back
        /// unchanged. The setting is read on every call.
        /// </summary>
        public static string GetWebServiceURL(string ServiceName)
        {
            if (ServiceName.Contains("://"))
            {
                return ServiceName;
            }
            return BuildWebServiceUrl(GetWelbezaSetting("WebServicesAddress"), "ALServices/" + ServiceName + ".asmx");
        }

        /// <summary>
        /// Joins a web services address and a relative path with one '/'. Returns null when there
        /// is no address.
        /// </summary>
        public static string BuildWebServiceUrl(string Address, string RelativePath)
        {
            if (string.IsNullOrEmpty(Address))
            {
                return null;
            }
            return Address.TrimEnd('/') + "/" + RelativePath.TrimStart('/');
        }

        /// <summary>
        /// Protocol part of the public site address, e.g. "http://" (setting CommunicationProtocol).
        /// </summary>
        public static string GetCommunicationProtocol()
        {
            return GetWelbezaSetting("CommunicationProtocol");
        }

        /// <summary>
        /// Host (and port) of the public site, e.g. "127.0.0.1:8080" (setting InternetAddress).
        /// </summary>
        public static string GetInternetAddress()
        {
            return GetWelbezaSetting("InternetAddress");
        }

        /// <summary>
        /// Turns a file path under the installation folder, which the site serves, into its HTTP
        /// address. Other paths come back unchanged.
        /// </summary>
        public static string ReplaceFilePathWithSharedDriveHTTPPath(string FilePath)
        {
            string str_InstallDir = GetInstallationDir();
            if (FilePath.StartsWith(str_InstallDir, StringComparison.OrdinalIgnoreCase))
            {
                return GetCommunicationProtocol() + GetInternetAddress() + "/" +
                    FilePath.Substring(str_InstallDir.Length).Replace('\\', '/');
            }
            return FilePath;
        }
        #endregion

        #region Tenant settings
        /// <summary>
        /// Reads the first element matching //SettingName in the tenant XML. Returns null on
        /// success, or an error XML when the setting is not found; SettingValue is then null.
        /// </summary>
        public string GetTenantSetting(string TenantName, string SettingName, out string SettingValue)
        {
            XmlDocument TenantXMLDoc = null;
            XmlNode SettingsNode = null;

            SettingValue = null;
            if (!string.IsNullOrEmpty(SettingName))
            {
                TenantXMLDoc = new XmlDocument();
                TenantXMLDoc.XmlResolver = null;
                TenantXMLDoc.Load(GetTenantXMLPath(TenantName));
                SettingsNode = TenantXMLDoc.SelectSingleNode("//" + SettingName);
                if (SettingsNode != null)
                {
                    SettingValue = SettingsNode.InnerXml;
                    return null;
                }
            }
            return "<ERROR><MESSAGE>Setting not found</MESSAGE></ERROR>";
        }

        /// <summary>
        /// The separator users type between the values of a multi-select field
        /// (CONFIGURATION/ALMULTISELECTSEPARATOR of the tenant XML), or null.
        /// </summary>
        public string MultiSelectSeparator(string TenantName)
        {
            string str_Separator = null;
            GetTenantSetting(TenantName, "CONFIGURATION/ALMULTISELECTSEPARATOR", out str_Separator);
            return str_Separator;
        }

        /// <summary>
        /// Replaces the tenant's multi-select separator in InputValue by Delimiter (e.g. "$AL$"),
        /// giving OutputValue; when SplitValues is set, SplittedValues gets OutputValue split on
        /// Delimiter (empty parts kept). Returns null on success, or an error XML.
        /// </summary>
        public string ConvertSeparatorToDelimiterSeparator(string InputValue, string Delimiter, ref string OutputValue,
            ref string[] SplittedValues, bool SplitValues, string TenantName)
        {
            string str_Separator = null;
            ALErrorCommon objError = null;
            try
            {
                OutputValue = InputValue;
                if (!string.IsNullOrEmpty(InputValue))
                {
                    str_Separator = MultiSelectSeparator(TenantName);
                    if (!string.IsNullOrEmpty(str_Separator))
                    {
                        OutputValue = InputValue.Replace(str_Separator, Delimiter);
                    }
                    if (SplitValues)
                    {
                        SplittedValues = OutputValue.Split(new string[] { Delimiter }, StringSplitOptions.None);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                objError = new ALErrorCommon();
                objError.AppendError("ALCOMMON_CONVERTSEPARATOR_FAILED", this.GetType().ToString(),
                    "ConvertSeparatorToDelimiterSeparator", ex, null);
                return objError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// True when the tenant XML configures a media server (CONFIGURATION/FILESYSTEM/MEDIASERVER).
        /// </summary>
        public static bool IsMediaServerActivated(string TenantName)
        {
            XPathDocument xpDoc_Tenant = new XPathDocument(GetTenantXMLPath(TenantName));
            return xpDoc_Tenant.CreateNavigator().SelectSingleNode("CONFIGURATION/FILESYSTEM/MEDIASERVER") != null;
        }

        /// <summary>
        /// Finds the media type (e.g. IMAGE, VIDEO) of a file from its extension, using the
        /// tenant's CONFIGURATION/MEDIAFILETYPES/MEDIATYPE[@Name] lists (comma separated
        /// extensions). A file counts as media only for the "WELBEZA PROPRIETARY" annotation
        /// method. MediaType is null when the extension is not listed.
        /// </summary>
        public static bool IsMediaFile(string TenantName, string FileName, string AnnotationMethod, ref string MediaType)
        {
            XPathDocument xpDoc_Tenant = null;
            XPathNodeIterator xpIter_MediaTypes = null;
            string str_Extension = null;

            MediaType = null;
            str_Extension = Path.GetExtension(FileName).TrimStart('.').ToUpper();
            xpDoc_Tenant = new XPathDocument(GetTenantXMLPath(TenantName));
            xpIter_MediaTypes = xpDoc_Tenant.CreateNavigator().Select("CONFIGURATION/MEDIAFILETYPES/MEDIATYPE");
            while (xpIter_MediaTypes.MoveNext())
            {
                foreach (string str_Listed in xpIter_MediaTypes.Current.Value.Split(','))
                {
                    if (str_Listed.Trim().ToUpper() == str_Extension)
                    {
                        MediaType = xpIter_MediaTypes.Current.GetAttribute("Name", "");
                    }
                }
            }
            return MediaType != null && string.Compare(AnnotationMethod, "WELBEZA PROPRIETARY", true) == 0;
        }

        /// <summary>
        /// The tenant's format file (Formats XML) as a string; Locale gets the current UI culture,
        /// or the culture of the default language when the current one is the invariant culture.
        /// </summary>
        public static string GetFormatDetails(string TenantName, ref string Locale)
        {
            XmlDocument FormatXMLDoc = new XmlDocument();
            XmlNode DefaultCultureNode = null;

            FormatXMLDoc.XmlResolver = null;
            FormatXMLDoc.Load(GetFormatXMLPath(TenantName));
            Locale = GetCurrentCulture();
            if (string.IsNullOrEmpty(Locale))
            {
                DefaultCultureNode = FormatXMLDoc.SelectSingleNode("Formats/LanguageList/Language[@IsDefault='Yes']/@CultureName");
                if (DefaultCultureNode != null)
                {
                    Locale = DefaultCultureNode.Value;
                }
            }
            return FormatXMLDoc.OuterXml;
        }
        #endregion

        #region Users
        /// <summary>
        /// Format for user display names (Welbeza.xml setting UserNameFormat), with the tokens
        /// $FIRSTNAME$, $MIDDLEINITIAL$, $LASTNAME$ and $LOGINNAME$.
        /// </summary>
        public static string GetUserNameFormat()
        {
            string str_Format = GetWelbezaSetting("UserNameFormat");
            if (string.IsNullOrEmpty(str_Format))
            {
                str_Format = "$FIRSTNAME$ $MIDDLEINITIAL$ $LASTNAME$";
            }
            return str_Format;
        }

        /// <summary>
        /// Fills the tokens of Format with the name parts; empty parts leave no double spaces.
        /// An all-empty result gives the login name.
        /// </summary>
        public static string FormatUserName(string FirstName, string LastName, string MiddleInitial, string LoginName, string Format)
        {
            StringBuilder sbName = new StringBuilder(Format);
            string str_Name = null;

            sbName.Replace("$FIRSTNAME$", FirstName);
            sbName.Replace("$MIDDLEINITIAL$", MiddleInitial);
            sbName.Replace("$LASTNAME$", LastName);
            sbName.Replace("$LOGINNAME$", LoginName);
            str_Name = string.Join(" ", sbName.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (str_Name.Length == 0)
            {
                return LoginName;
            }
            return str_Name;
        }

        /// <summary>
        /// Display name of a user from a USER XML (the navigator may be on USER or above it).
        /// </summary>
        public static string GetFormattedUserName(XPathNavigator UserXML)
        {
            XPathNavigator xpNav_User = UserXML.SelectSingleNode("descendant-or-self::USER");
            return FormatUserName(GetChildValue(xpNav_User, "FIRSTNAME"), GetChildValue(xpNav_User, "LASTNAME"),
                GetChildValue(xpNav_User, "MIDDLEINITIAL"), GetChildValue(xpNav_User, "LOGINNAME"), GetUserNameFormat());
        }

        private static string GetChildValue(XPathNavigator ParentNav, string ChildName)
        {
            XPathNavigator xpNav_Child = ParentNav.SelectSingleNode(ChildName);
            return xpNav_Child == null ? "" : xpNav_Child.Value;
        }
        #endregion

        #region XML string helpers
        /// <summary>
        /// Text between the first OpeningTag and the next ClosingTag, or null when either is absent.
        /// </summary>
        public static string GetInnerValue(ref string XML, string OpeningTag, string ClosingTag)
        {
            int Position = 0;
            return GetInnerValue(ref XML, OpeningTag, ClosingTag, ref Position);
        }

        /// <summary>
        /// Text between the first OpeningTag at or after Position and the next ClosingTag.
        /// Position moves past that ClosingTag, so repeated calls walk through every occurrence;
        /// null after the last.
        /// </summary>
        public static string GetInnerValue(ref string XML, string OpeningTag, string ClosingTag, ref int Position)
        {
            int StartIndex = 0;
            int EndIndex = 0;

            if (string.IsNullOrEmpty(XML) || Position >= XML.Length)
            {
                return null;
            }
            StartIndex = XML.IndexOf(OpeningTag, Position, StringComparison.Ordinal);
            if (StartIndex < 0)
            {
                return null;
            }
            StartIndex += OpeningTag.Length;
            EndIndex = XML.IndexOf(ClosingTag, StartIndex, StringComparison.Ordinal);
            if (EndIndex < 0)
            {
                return null;
            }
            Position = EndIndex + ClosingTag.Length;
            return XML.Substring(StartIndex, EndIndex - StartIndex);
        }

        /// <summary>
        /// Inserts Fragment just before the first ClosingTag of XML; XML is updated and returned.
        /// Without ClosingTag, XML is returned unchanged.
        /// </summary>
        public static string InsertBefore(ref string XML, string ClosingTag, ref string Fragment)
        {
            int Index = XML.IndexOf(ClosingTag, StringComparison.Ordinal);
            if (Index >= 0)
            {
                XML = XML.Insert(Index, Fragment);
            }
            return XML;
        }

        public static string InsertBefore(ref string XML, string ClosingTag, ref StringBuilder Fragment)
        {
            string str_Fragment = Fragment.ToString();
            return InsertBefore(ref XML, ClosingTag, ref str_Fragment);
        }

        /// <summary>
        /// Number of times Value occurs in XML.
        /// </summary>
        public static int GetTotalOccurrences(ref string XML, string Value)
        {
            int Count = 0;
            int Index = XML.IndexOf(Value, StringComparison.Ordinal);
            while (Index >= 0)
            {
                Count++;
                Index = XML.IndexOf(Value, Index + Value.Length, StringComparison.Ordinal);
            }
            return Count;
        }

        /// <summary>
        /// Current local time as &lt;DAY&gt;&lt;MONTH&gt;&lt;YEAR&gt;&lt;HOUR&gt;&lt;MINUTE&gt;&lt;SECOND&gt; elements.
        /// </summary>
        public static string CurrentDateTimeToXml()
        {
            return DateTimeToXml(DateTime.Now);
        }

        /// <summary>
        /// The date as &lt;DAY&gt;&lt;MONTH&gt;&lt;YEAR&gt;&lt;HOUR&gt;&lt;MINUTE&gt;&lt;SECOND&gt; elements, not zero-padded,
        /// the layout of LOGDATETIME in OMError.
        /// </summary>
        public static string DateTimeToXml(DateTime DateTimeValue)
        {
            StringBuilder sbDate = new StringBuilder(120);
            sbDate.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND>",
                DateTimeValue.Day, DateTimeValue.Month, DateTimeValue.Year, DateTimeValue.Hour, DateTimeValue.Minute, DateTimeValue.Second);
            return sbDate.ToString();
        }
        #endregion

        #region Values, culture, names
        /// <summary>
        /// Name of the current UI culture ("" for the invariant culture).
        /// </summary>
        public static string GetCurrentCulture()
        {
            return Thread.CurrentThread.CurrentUICulture.Name;
        }

        /// <summary>
        /// True when Value is valid for the field type. FLOAT: a number in the standard
        /// (invariant) notation.
        /// </summary>
        public static bool ValidateFieldValue(string FieldType, string Value)
        {
            double dbl_Value = 0;
            switch (FieldType.ToUpper())
            {
                case "FLOAT":
                    return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out dbl_Value);
            }
            return false;
        }

        /// <summary>
        /// Name under which an asset rendition is placed in a download job's INPUT folder:
        /// &lt;AssetName&gt;_&lt;Count&gt;_&lt;Rendition&gt;.&lt;FileFormat&gt;, the count telling apart assets with one name.
        /// </summary>
        public static string GetDigitalAssetDownloadFileName(string AssetName, string FileFormat, int AssetNameCount, string RenditionType)
        {
            StringBuilder sbFileName = new StringBuilder(50);
            sbFileName.AppendFormat("{0}_{1}_{2}.{3}", AssetName, AssetNameCount, RenditionType, FileFormat.TrimStart('.').ToLower());
            return sbFileName.ToString();
        }
        #endregion

        #region URLs
        /// <summary>
        /// Moves the query string of a redirect URL into one encrypted Param value:
        /// "page.aspx?A=1&amp;B=2" becomes "page.aspx?Param=&lt;Encrypt("A=1&amp;B=2")&gt;".
        /// </summary>
        public string EncodeURLForResponseRedirects(string URL)
        {
            int QueryIndex = URL.IndexOf('?');
            if (QueryIndex < 0)
            {
                return URL;
            }
            return URL.Substring(0, QueryIndex + 1) + "Param=" + HttpUtility.UrlEncode(Encrypt(URL.Substring(QueryIndex + 1)));
        }

        /// <summary>
        /// Decrypts a Param value made by EncodeURLForResponseRedirects; null when it cannot be
        /// decrypted.
        /// </summary>
        public string DecryptURL(string EncryptedParam)
        {
            try
            {
                return Decrypt(EncryptedParam);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Forwards
        public static string TrimAndReplaceSpecialChars(string str_InputString)
        {
            return ALSpecialCharHandling.TrimAndReplaceSpecialChars(str_InputString);
        }

        public static string Encrypt(string StringToEncrypt)
        {
            return Encryption.Encrypt(StringToEncrypt);
        }

        public static string Decrypt(string StringToDecrypt)
        {
            return Encryption.Decrypt(StringToDecrypt);
        }

        public static OMError GenerateUniqueID(ref ulong UniqueIDValue)
        {
            return UniqueID.Read(ref UniqueIDValue);
        }
        #endregion

        #region Logging
        /// <summary>
        /// Appends an entry to &lt;InstallDir&gt;&lt;Tenant&gt;\Logs\&lt;SolutionName&gt;\&lt;Page&gt;.txt. A page
        /// given as a path ("/x/My Page.aspx") is cut to its name ("My_Page").
        /// </summary>
        public static void WriteLog(string TenantName, string SolutionName, string PageName, string SessionID, string ContentToWrite)
        {
            lock (m_LogLock)
            {
                string DirPath;
                string FilePath;
                int PageStart, PageEnd;
                FileStream fileStreamObj = null;
                StreamWriter streamWriterObj = null;
                StringBuilder sbTimeTrace;

                PageStart = PageName.LastIndexOf('/');
                PageEnd = PageName.LastIndexOf('.');
                if ((PageStart > 0) && (PageEnd > 0))
                {
                    PageName = PageName.Substring((PageStart + 1), PageEnd - (PageStart + 1));
                    PageName = PageName.Replace(' ', '_');
                }

                DirPath = GetInstallationDir() + TenantName + "\\Logs\\" + SolutionName;
                FilePath = DirPath + "\\" + PageName + ".txt";

                try
                {
                    if (!Directory.Exists(DirPath))
                    {
                        Directory.CreateDirectory(DirPath);
                    }
                    fileStreamObj = new FileStream(FilePath, FileMode.Append);
                    streamWriterObj = new StreamWriter(fileStreamObj);
                    sbTimeTrace = new StringBuilder();
                    sbTimeTrace.AppendFormat(" Date: {0}/{1}/{2} Time: {3}:{4}:{5}:{6}", DateTime.Now.Day, DateTime.Now.Month,
                        DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);
                    streamWriterObj.WriteLine("=====================================================================");
                    streamWriterObj.WriteLine(ContentToWrite + sbTimeTrace.ToString());
                    streamWriterObj.WriteLine();
                }
                finally
                {
                    if (streamWriterObj != null)
                        streamWriterObj.Close();
                    if (fileStreamObj != null)
                        fileStreamObj.Close();
                }
            }
        }
        #endregion
    }
}
