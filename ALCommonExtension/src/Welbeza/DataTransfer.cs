/*
 * Builds the XML that carries records from one search result into another entity's layout, driven
 * by a named data-transfer configuration that is fetched through the search web service and
 * reshaped by a per-tenant XSLT. A caller sets ConfigurationName and any filters, then calls
 * GetTransferredDataXML or GetNLevelTransferredDataXML. Those methods build a search request from
 * the configuration, run it, and hand the returned data to a Prepare method. That method either
 * fills placeholders in the destination layout or merges the data into existing destination data.
 * The configuration is loaded lazily into xpConfigDoc and cached until ConfigurationName changes;
 * loading checks the session and may impersonate a user, which rewrites UserID and SessionID for
 * every later request. Failures come back as non-null strings, except configuration loading, which
 * throws.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using Welbeza.WebServices.ALSearchWS;

namespace Welbeza {
    /// <summary>
    /// All state lives in instance fields that the methods read and write without locking, and
    /// ImpersonateUser can rewrite the identity fields in the middle of a call that loads the
    /// configuration.
    /// </summary>
    public class DataTransfer {

        #region Variable Declaration

        /// <summary>
        /// Login name and password for the system connection; ImpersonateUser passes each through
        /// ALCommon.Encrypt before calling SystemConnect.
        /// </summary>
        private const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        private const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Sent as the caller identity on both ImpersonateUser requests to the infrastructure
        /// service.
        /// </summary>
        private const string CallerIdentity = "DataTransferComponent";

        /// <summary>
        /// Identity strings that are written into every SESSIONINFO element. LoadConfigurationXML
        /// parses UserID and SessionID as unsigned 64-bit numbers, so both must hold decimal digits
        /// before the configuration is first loaded.
        /// </summary>
        private string m_SessionID;
        private string m_UserID;
        private string m_SolutionName;
        private string m_Language;
        private string m_TenantName;
        /// <summary>
        /// Matched against the NAME attribute of DATATRANSFERCONFIGURATION ignoring ASCII case. It
        /// must be non-null before any method reads the configuration, because those methods call
        /// ToUpper on it.
        /// </summary>
        private string m_ConfigurationName;
        /// <summary>
        /// Filter fragments keyed by ALSEARCHFILTER name. Source values replace filters in the
        /// SOURCE search, and destination values replace those in DESTINATION/SEARCH.
        /// </summary>
        private Hashtable SrcFilterValues;
        private Hashtable DestFilterValues;
        /// <summary>
        /// Result of LoadConfigurationXML after the XSLT step. Null means either not loaded yet or
        /// loaded with an empty CONFIGXML; in both cases every reader calls the loader again.
        /// </summary>
        private XPathDocument xpConfigDoc;
        /// <summary>
        /// When true, the CREATE-mode Prepare methods copy the referenced files through
        /// FileTransferInfrastructure and point the file paths at the copies.
        /// </summary>
        private bool m_GetFilesToSolutionMachine;

        /// <summary>
        /// Numeric copies of UserID and SessionID, set in LoadConfigurationXML and replaced by
        /// ImpersonateUser. If either is zero when the session check throws, impersonation is
        /// tried.
        /// </summary>
        private ulong ulUserID;
        private ulong ulSessionID;

        #endregion Variable Declaration

        #region Properties

        /// <summary>
        /// Plain accessors. ImpersonateUser writes through SessionID and UserID, so SESSIONINFO
        /// elements built after a load carry the new identity.
        /// </summary>
        public string SessionID {
            get {
                return m_SessionID;
            }
            set {
                m_SessionID = value;
            }
        }

        public string UserID {
            get {
                return m_UserID;
            }
            set {
                m_UserID = value;
            }
        }

        public string SolutionName {
            get {
                return m_SolutionName;
            }
            set {
                m_SolutionName = value;
            }
        }

        public string Language {
            get {
                return m_Language;
            }
            set {
                m_Language = value;
            }
        }

        public string TenantName {
            get {
                return m_TenantName;
            }
            set {
                m_TenantName = value;
            }
        }

        /// <summary>
        /// Setting a name discards the cached configuration and empties both filter tables, so
        /// filters must be added after the name is set; any added before are lost.
        /// </summary>
        public string ConfigurationName {
            get {
                return m_ConfigurationName;
            }
            set {
                m_ConfigurationName = value;

                // Forces the next reader to call LoadConfigurationXML for the new name.
                xpConfigDoc = null;

                if (SrcFilterValues != null) {
                    SrcFilterValues.Clear();
                } else {
                    SrcFilterValues = new Hashtable();
                }

                if (DestFilterValues != null) {
                    DestFilterValues.Clear();
                } else {
                    DestFilterValues = new Hashtable();
                }
            }
        }

        public bool GetFilesToSolutionMachine {
            get {
                return m_GetFilesToSolutionMachine;
            }
            set {
                m_GetFilesToSolutionMachine = value;
            }
        }

        // Web service object of infrastructure service (client object), initialize only if require
        private Welbeza.WebServices.ALInfrastructureWS.InfrastructureService InfrastructureWSObj;

        // RequestHeader object of infrastructure service (client object), initialize only if require
        private Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader Infra_RequestHeader;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Stores the identity and creates only the source filter table. The destination table is
        /// created later by the ConfigurationName setter or AddDestinationFilter, and
        /// ConfigurationName stays null until a caller sets it.
        /// </summary>
        public DataTransfer(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName) {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = CurrentLanguage;
            m_SolutionName = SolutionName;
            m_GetFilesToSolutionMachine = false;

            SrcFilterValues = new Hashtable();
        }

        /// <summary>
        /// Loads the configuration if needed and reports whether a DATATRANSFERCONFIGURATION
        /// element with the current name is present. Exceptions from LoadConfigurationXML propagate
        /// to the caller.
        /// </summary>
        public bool IsConfigurationExist() {
            XPathNavigator xnConfiguration = null;

            if (xpConfigDoc == null) {
                LoadConfigurationXML();
            }

            // An empty CONFIGXML leaves xpConfigDoc null, so the method returns false; each later
            // call then repeats the web-service load.
            if (xpConfigDoc != null) {
                xnConfiguration = xpConfigDoc.CreateNavigator();
                // translate upper-cases the ASCII letters of NAME, so the match ignores case:
                // NAME='orderCopy' matches ConfigurationName 'OrderCopy' or 'ORDERCOPY'.
                // Characters outside a to z in NAME are compared unchanged.
                xnConfiguration = xnConfiguration.SelectSingleNode("DATATRANSFERCONFIGURATION [translate(@NAME" +
                                ",'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ConfigurationName.ToUpper() + "']");
            }

            if (xnConfiguration != null) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// The pair is skipped when either argument is null or empty. Hashtable.Add throws
        /// ArgumentException for a name already present, so each name can be added once per
        /// configuration. Names that differ only in case are stored separately, and the lookup
        /// takes whichever one it meets first.
        /// </summary>
        public void AddSourceFilter(string FilterName, string FilterXML) {
            if (SrcFilterValues == null) {
                SrcFilterValues = new Hashtable();
            }

            if (!String.IsNullOrEmpty(FilterName) && !String.IsNullOrEmpty(FilterXML)) {
                SrcFilterValues.Add(FilterName, FilterXML);
            }
        }

        /// <summary>
        /// Same rules as AddSourceFilter, for the DESTINATION/SEARCH filters. The table is created
        /// here if the ConfigurationName setter has not run yet.
        /// </summary>
        public void AddDestinationFilter(string FilterName, string FilterXML) {
            if (DestFilterValues == null) {
                DestFilterValues = new Hashtable();
            }

            if (!String.IsNullOrEmpty(FilterName) && !String.IsNullOrEmpty(FilterXML)) {
                DestFilterValues.Add(FilterName, FilterXML);
            }
        }

        /// <summary>
        /// Builds the source search request. It takes the inner XML of the configuration's SOURCE
        /// element, replaces each ALSEARCHFILTER with the matching source filter fragment, and
        /// inserts a SESSIONINFO element before the closing SEARCH tag. The request leaves through
        /// the out parameter; the return value is null on every path, and callers read null as
        /// success.
        /// </summary>
        public string PrepareSourceSearchInputXML(out string SearchInputXML) {
            XPathNavigator xnConfiguration = null;
            XPathNodeIterator xpiFilter = null;
            string FilterName = null;
            string FilterXML = null;
            IDictionaryEnumerator ideFilters = null;
            StringBuilder sbSessionInfo = null;

            SearchInputXML = null;

            if (xpConfigDoc == null) {
                LoadConfigurationXML();
            }

            // Without a configuration nothing is built and SearchInputXML stays null;
            // GetTransferredDataXML then passes that null on to GetHierarchialData.
            if (xpConfigDoc != null) {
                xnConfiguration = xpConfigDoc.CreateNavigator();
                // The named configuration and its SOURCE child are expected to exist, because the
                // following calls are made on the selected navigator.
                xnConfiguration = xnConfiguration.SelectSingleNode("DATATRANSFERCONFIGURATION" +
                                " [translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ConfigurationName.ToUpper() + "']");
                xnConfiguration = xnConfiguration.SelectSingleNode("SOURCE");
                // InnerXml drops the SOURCE wrapper, so the request text begins with the SEARCH
                // element that SOURCE holds.
                SearchInputXML = xnConfiguration.InnerXml;
                // With matchSelf false, SelectDescendants visits every ALSEARCHFILTER below SOURCE
                // in document order.
                xpiFilter = xnConfiguration.SelectDescendants("ALSEARCHFILTER", "", false);

                while (xpiFilter.MoveNext()) {
                    FilterName = xpiFilter.Current.GetAttribute("NAME", "");
                    if (SrcFilterValues != null) {
                        ideFilters = SrcFilterValues.GetEnumerator();
                        // Reset for each filter element, so a filter with no matching value is
                        // replaced by an empty string and disappears from the request.
                        FilterXML = "";

                        while (ideFilters.MoveNext()) {
                            // Names compare ignoring case: a filter with NAME='Region' takes a
                            // value added under 'REGION'.
                            if (String.Compare(FilterName, (string)ideFilters.Key, true) == 0) {
                                FilterXML = (string)ideFilters.Value;
                                break;
                            }
                        }

                        // Text replacement on the serialized request, so every occurrence of the
                        // filter's exact outer XML is replaced; two identical filter elements both
                        // receive the same value.
                        SearchInputXML = SearchInputXML.Replace(xpiFilter.Current.OuterXml, FilterXML);
                    }
                }

                sbSessionInfo = new StringBuilder(16);
                // The four values are inserted as plain text. Because the configuration was loaded
                // above, they already reflect any identity change that ImpersonateUser made during
                // that load.
                sbSessionInfo.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>",
                                            Language, TenantName, UserID, SessionID);

                // ALCommon.InsertBefore receives the closing SEARCH tag as its anchor, and its
                // result becomes the request.
                SearchInputXML = ALCommon.InsertBefore(ref SearchInputXML, "</SEARCH>", ref sbSessionInfo);

                xpiFilter = null;
                xnConfiguration = null;
            }

            return null;
        }

        /// <summary>
        /// Same steps as PrepareSourceSearchInputXML, run against DESTINATION/SEARCH and the
        /// destination filter table. The path here already points at SEARCH, so OuterXml keeps that
        /// element itself.
        /// </summary>
        public string PrepareDestinationSearchInputXML(out string SearchInputXML) {
            XPathNavigator xnConfiguration = null;
            XPathNodeIterator xpiFilter = null;
            string FilterName = null;
            string FilterXML = null;
            IDictionaryEnumerator ideFilters = null;
            StringBuilder sbSessionInfo = null;

            SearchInputXML = null;

            if (xpConfigDoc == null) {
                LoadConfigurationXML();
            }

            if (xpConfigDoc != null) {
                xnConfiguration = xpConfigDoc.CreateNavigator();
                xnConfiguration = xnConfiguration.SelectSingleNode("DATATRANSFERCONFIGURATION" +
                                " [translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ConfigurationName.ToUpper() + "']");
                xnConfiguration = xnConfiguration.SelectSingleNode("DESTINATION/SEARCH");
                SearchInputXML = xnConfiguration.OuterXml;
                xpiFilter = xnConfiguration.SelectDescendants("ALSEARCHFILTER", "", false);

                while (xpiFilter.MoveNext()) {
                    FilterName = xpiFilter.Current.GetAttribute("NAME", "");
                    if (DestFilterValues != null) {
                        ideFilters = DestFilterValues.GetEnumerator();
                        FilterXML = "";

                        while (ideFilters.MoveNext()) {
                            if (String.Compare(FilterName, (string)ideFilters.Key, true) == 0) {
                                FilterXML = (string)ideFilters.Value;
                                break;
                            }
                        }

                        SearchInputXML = SearchInputXML.Replace(xpiFilter.Current.OuterXml, FilterXML);
                    }
                }

                sbSessionInfo = new StringBuilder(16);
                sbSessionInfo.AppendFormat("<SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>",
                                            Language, TenantName, UserID, SessionID);

                SearchInputXML = ALCommon.InsertBefore(ref SearchInputXML, "</SEARCH>", ref sbSessionInfo);

                xpiFilter = null;
                xnConfiguration = null;
            }

            return null;
        }

        /// <summary>
        /// Builds new destination records for CREATE mode. It first rewrites the FILESYSTEM file
        /// and binder nodes in the source data, optionally after copying the files. It then copies
        /// the configuration's DESTINATION/LAYOUT and fills its placeholders, file fields and
        /// relation elements from the source. The filled layout's inner XML goes out through
        /// TransferredXML. The return value is null on every path, and TransferredXML stays null
        /// when no configuration is loaded or it has no LAYOUT.
        /// </summary>
        private string PrepareTransferredDataXML(string SrcDataXML, out string TransferredXML) {
            XmlDocument xmlSrcDataDoc = null;
            XPathNavigator xnSrcData = null;
            XPathNavigator xnSrcValue = null;
            XPathNavigator xnSrcEntity = null;
            XPathNavigator xnXMLChild = null;
            XmlDocument xmlLayoutDoc = null;
            XmlNode xnLayout = null;
            XmlNodeList xListGetPaths = null;
            XmlNode xnGetPaths = null;
            XmlNode xnDataPH = null;
            string GetPath = null;
            string Suffix = null;
            string Prefix = null;
            string PrimaryKey = null;
            XmlNodeList xlMatchingNodes = null;
            XmlNode xnRefNode = null;
            XPathNodeIterator xpRefIterator;
            string NodeName = null;
            StringBuilder sbContent = null;
            int GetPathsCount = 1;
            XmlNodeList xlFiles = null;
            XmlNodeList xlFileSystem = null;
            string XMLData = null;
            string InnerXML = null;
            string FileOutput = null;
            string ObjectName = null;
            StringBuilder sbFile = null;
            FileTransferInfrastructure objFileTransfer = null;
            string FilterFiles = null;
            XmlNodeList xlFNodeList = null;
            XPathDocument FileDoc = null;
            XPathNavigator xnode = null;

            xmlSrcDataDoc = new XmlDocument();
            // With no resolver, DTD and external entity references in the source data are not
            // fetched.
            xmlSrcDataDoc.XmlResolver = null;
            xmlSrcDataDoc.LoadXml(SrcDataXML);
            // A navigator over an XmlDocument reads the live DOM, so the layout mapping further
            // down sees the file nodes as rewritten below.
            xnSrcData = xmlSrcDataDoc.CreateNavigator();

            // Get the files to the solution
            if (GetFilesToSolutionMachine == true) {
                // Collects every file to copy into one FILESYSTEMCOLLECTION request, which is sent
                // in a single GetFile call after the loop.
                sbFile = new StringBuilder(50);

                sbFile.Append("<FILESYSTEMCOLLECTION>");
                // '//FILE' matches FILE elements anywhere in the data, including those nested
                // inside BINDER elements.
                xlFNodeList = xmlSrcDataDoc.SelectNodes("//FILE");
                objFileTransfer = new FileTransferInfrastructure(SessionID, UserID, TenantName, Language);
                // Per-tenant, per-session download folder. It is reused as GetFilePath and as the
                // prefix of every DESTINATIONPATH.
                FileOutput = ALCommon.GetDownloadFilePath(TenantName, SessionID);

                for (int FileNodCnt = 0; FileNodCnt < xlFNodeList.Count; FileNodCnt++) {
                    XMLData = xlFNodeList[FileNodCnt].OuterXml;
                    // Only FILE elements written with no attributes match this prefix, so a file
                    // that already carries an attribute is not copied.
                    if (XMLData.StartsWith("<FILE>")) {
                        NodeName = xlFNodeList[FileNodCnt].SelectSingleNode("OBJECTID").InnerXml;
                        XMLData = XMLData.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                        ObjectName = xlFNodeList[FileNodCnt].SelectSingleNode("DISPLAYNAME").InnerXml;
                        if (String.IsNullOrEmpty(ObjectName) && xlFNodeList[FileNodCnt].SelectSingleNode("NAME") != null) {
                            ObjectName = xlFNodeList[FileNodCnt].SelectSingleNode("NAME").InnerXml;
                        }
                        // The target is the download folder joined with the display name, falling
                        // back to NAME when DISPLAYNAME is empty. With folder D and DISPLAYNAME
                        // 'plan.pdf', the element holds 'D\plan.pdf'. It is inserted just before
                        // the first '</FILE>' in the text.
                        FilterFiles = "<DESTINATIONPATH>" + FileOutput + "\\" + ObjectName + "</DESTINATIONPATH>";
                        XMLData = XMLData.Insert(XMLData.IndexOf("</FILE>"), FilterFiles);
                        // Each file is wrapped in FILESYSTEM with ObjectID taken from its
                        // OBJECTID, and PATH is renamed SOURCEPATH for the transfer request.
                        XMLData = "<FILESYSTEM ObjectID=\"" + NodeName + "\">" + XMLData + "</FILESYSTEM>";
                        XMLData = XMLData.Replace("<PATH>", "<SOURCEPATH>");
                        XMLData = XMLData.Replace("</PATH>", "</SOURCEPATH>");

                        // GetFilePath and UseMediaServer are single properties on the transfer
                        // object, so the values set for the last file packaged are the ones in
                        // effect when GetFile runs.
                        objFileTransfer.GetFilePath = FileOutput;
                        // ONMEDIASERVER is compared with TRUE ignoring case; any other value
                        // clears the flag.
                        InnerXML = ALCommon.GetInnerValue(ref XMLData, "<ONMEDIASERVER>", "</ONMEDIASERVER>");
                        if (String.Compare(InnerXML, "TRUE", true) == 0) {
                            objFileTransfer.UseMediaServer = true;
                        } else {
                            objFileTransfer.UseMediaServer = false;
                        }

                        if (!String.IsNullOrEmpty(XMLData)) {
                            sbFile.Append(XMLData);
                        }
                    }
                }

                sbFile.Append("</FILESYSTEMCOLLECTION>");
                XMLData = sbFile.ToString();

                // GetFile takes the collection by reference. A null result lets the rewrite below
                // parse XMLData as the transfer's answer and read each file's NEWPATH from it. A
                // non-null result skips the rewrite, but the layout mapping still runs.
                objFileTransfer.MaintainCopyOnWSMachine = true;
                FileOutput = objFileTransfer.GetFile(ref XMLData);
            }

            // Also reached when GetFilesToSolutionMachine is false, because FileOutput then stays
            // null. In that case the nodes are rebuilt from their own values and no HTTPPATH is
            // added.
            if (FileOutput == null) {
                if (GetFilesToSolutionMachine == true) {
                    // XMLData here is the text that GetFile handed back through its ref parameter.
                    FileDoc = new XPathDocument(XmlReader.Create(new StringReader(XMLData), new XmlReaderSettings { XmlResolver = null }));
                    xnode = FileDoc.CreateNavigator();
                    xnode = xnode.SelectSingleNode("FILESYSTEMCOLLECTION");
                }

                // Each BINDER is rebuilt with NAME, FIELDNAME and SCHEMAID and one FILE
                // Operation='Create' per child file. Every child read here must exist in the
                // source, because a missing one makes SelectSingleNode return null before InnerXml
                // is read.
                xlFiles = xmlSrcDataDoc.SelectNodes("//FILESYSTEM/BINDER");
                sbFile = null;
                sbFile = new StringBuilder(50);
                for (int i = 0; i < xlFiles.Count; i++) {
                    // Replace all files tags for BINDER
                    sbFile.Remove(0, sbFile.Length);
                    xlFNodeList = xlFiles[i].SelectNodes("FILE");
                    sbFile.AppendFormat("<NAME>{0}</NAME>", xlFiles[i].SelectSingleNode("NAME").InnerXml);
                    sbFile.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xlFiles[i].SelectSingleNode("FIELDNAME").InnerXml);
                    sbFile.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", xlFiles[i].SelectSingleNode("SCHEMAID").InnerXml);
                    for (int j = 0; j < xlFNodeList.Count; j++) {
                        sbFile.Append("<FILE Operation='Create'>");
                        sbFile.AppendFormat("<NAME>{0}</NAME>", xlFNodeList[j].SelectSingleNode("NAME").InnerXml);
                        sbFile.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xlFNodeList[j].SelectSingleNode("DISPLAYNAME").InnerXml);
                        sbFile.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xlFNodeList[j].SelectSingleNode("DESCRIPTION").InnerXml);
                        sbFile.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xlFNodeList[j].SelectSingleNode("FIELDNAME").InnerXml);
                        sbFile.AppendFormat("<PATH>{0}</PATH>", xlFNodeList[j].SelectSingleNode("PATH").InnerXml);
                        // NEWPATH starts equal to the original PATH; only the HTTPPATH below
                        // reflects the copied file.
                        sbFile.AppendFormat("<NEWPATH>{0}</NEWPATH>", xlFNodeList[j].SelectSingleNode("PATH").InnerXml);
                        sbFile.AppendFormat("<FILESIZE>{0}</FILESIZE>", xlFNodeList[j].SelectSingleNode("FILESIZE").InnerXml);
                        if (GetFilesToSolutionMachine == true) {
                            // The copied file is matched by FILEID text, and a binder file with no
                            // match gets no HTTPPATH.
                            xnXMLChild = xnode.SelectSingleNode("FILESYSTEM/FILE [FILEID/text() = '" + xlFNodeList[j].SelectSingleNode("FILEID").InnerXml + "']");
                            if (xnXMLChild != null) {
                                sbFile.AppendFormat("<HTTPPATH>{0}</HTTPPATH>", ALCommon.ReplaceFilePathWithSharedDriveHTTPPath(xnXMLChild.SelectSingleNode("NEWPATH").InnerXml));
                            }
                        }
                        sbFile.Append("</FILE>");
                    }
                    // Setting InnerXml replaces all of the binder's children, so any source child
                    // not rebuilt above, such as OBJECTID, is dropped.
                    xlFiles[i].InnerXml = sbFile.ToString();
                }
                // For direct FILESYSTEM/FILE nodes with copying on, values come from the copied
                // file found by FILEID, and both PATH and NEWPATH point at the copy. Every such
                // file is expected to appear in the transfer answer.
                xlFiles = xmlSrcDataDoc.SelectNodes("//FILESYSTEM/FILE");
                StringBuilder sb = null;
                sb = new StringBuilder(50);
                for (int i = 0; i < xlFiles.Count; i++) {
                    sb.Remove(0, sb.Length);
                    // Replace all files tags for FILES
                    if (GetFilesToSolutionMachine == true) {
                        xnXMLChild = xnode.SelectSingleNode("FILESYSTEM/FILE [FILEID/text() = '" + xlFiles[i].SelectSingleNode("FILEID").InnerXml + "']");
                        sb.AppendFormat("<NAME>{0}</NAME>", xnXMLChild.SelectSingleNode("NAME").InnerXml);
                        sb.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xnXMLChild.SelectSingleNode("DISPLAYNAME").InnerXml);
                        sb.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xnXMLChild.SelectSingleNode("DESCRIPTION").InnerXml);
                        sb.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xnXMLChild.SelectSingleNode("FIELDNAME").InnerXml);
                        sb.AppendFormat("<PATH>{0}</PATH>", xnXMLChild.SelectSingleNode("NEWPATH").InnerXml);
                        sb.AppendFormat("<NEWPATH>{0}</NEWPATH>", xnXMLChild.SelectSingleNode("NEWPATH").InnerXml);
                        sb.AppendFormat("<HTTPPATH>{0}</HTTPPATH>", ALCommon.ReplaceFilePathWithSharedDriveHTTPPath(xnXMLChild.SelectSingleNode("NEWPATH").InnerXml));
                    } else {
                        sb.AppendFormat("<NAME>{0}</NAME>", xlFiles[i].SelectSingleNode("NAME").InnerXml);
                        sb.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xlFiles[i].SelectSingleNode("DISPLAYNAME").InnerXml);
                        sb.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xlFiles[i].SelectSingleNode("DESCRIPTION").InnerXml);
                        sb.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xlFiles[i].SelectSingleNode("FIELDNAME").InnerXml);
                        sb.AppendFormat("<PATH>{0}</PATH>", xlFiles[i].SelectSingleNode("PATH").InnerXml);
                        sb.AppendFormat("<NEWPATH>{0}</NEWPATH>", xlFiles[i].SelectSingleNode("PATH").InnerXml);
                    }
                    // The children are replaced and the element is then marked Operation='Create',
                    // so each file reaches the destination as new.
                    xlFiles[i].InnerXml = sb.ToString();
                    ((XmlElement)xlFiles[i]).SetAttribute("Operation", "Create");
                }
            }

            // The configuration is loaded after the file step, so a configuration error surfaces
            // only after any files were already copied.
            if (xpConfigDoc == null) {
                LoadConfigurationXML();
            }

            TransferredXML = null;
            if (xpConfigDoc != null) {
                xnSrcEntity = xpConfigDoc.CreateNavigator();
                xnSrcEntity = xnSrcEntity.SelectSingleNode("DATATRANSFERCONFIGURATION" +
                                " [translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ConfigurationName.ToUpper() + "']");
                xnSrcEntity = xnSrcEntity.SelectSingleNode("DESTINATION/LAYOUT");
                // A configuration without DESTINATION/LAYOUT returns at once and leaves
                // TransferredXML null.
                if (xnSrcEntity == null) {
                    return null;
                }

                xmlLayoutDoc = new XmlDocument();
                // The layout is copied into its own XmlDocument, so filling it never touches the
                // cached configuration.
                xmlLayoutDoc.LoadXml(xnSrcEntity.OuterXml);
                xnSrcEntity = null;
                xnLayout = xmlLayoutDoc.SelectSingleNode("LAYOUT");

                // Start: Fill node values
                xListGetPaths = xnLayout.SelectNodes("descendant::ALDATAPLACEHOLDER [not(@TYPE) or (@TYPE != 'FILE' and @TYPE != 'BINDER')]");
                // Plain placeholders, selected above, are those with no TYPE or a TYPE other than
                // FILE and BINDER. For each one, GETPATH children are read in ORDER 1, 2, 3 and
                // reading stops at the first missing number, so ORDER values 1 and 3 read only 1.
                sbContent = new StringBuilder(16);

                for (int i = 0; i < xListGetPaths.Count; i++) {
                    sbContent.Remove(0, sbContent.Length);
                    // The counter restarts for each placeholder.
                    GetPathsCount = 1;
                    while (true) {
                        // A lone GETPATH without ORDER is used only when no ORDER='1' exists. It
                        // is read once, because the next pass looks for ORDER='2'.
                        xnGetPaths = xListGetPaths[i].SelectSingleNode("GETPATH [@ORDER='" + GetPathsCount.ToString() + "']");
                        if (xnGetPaths == null && GetPathsCount == 1) {
                            xnGetPaths = xListGetPaths[i].SelectSingleNode("GETPATH");
                        }
                        if (xnGetPaths == null) {
                            break;
                        }
                        GetPath = xnGetPaths.InnerText;

                        // An empty GETPATH adds nothing but still moves on to the next ORDER.
                        if (!String.IsNullOrEmpty(GetPath)) {
                            xnSrcValue = xnSrcData.SelectSingleNode(GetPath);
                        }
                        else {
                            xnSrcValue = null;
                        }
                        Suffix = ((XmlElement)xnGetPaths).GetAttribute("SUFFIX");
                        Prefix = ((XmlElement)xnGetPaths).GetAttribute("PREFIX");

                        // PREFIX and SUFFIX are added only around a non-empty value. With GETPATHs
                        // for FIRSTNAME 'Ann' and LASTNAME 'Lee', and PREFIX ' ' on the second,
                        // the result is 'Ann Lee'. If FIRSTNAME is empty, the result is ' Lee'.
                        if (xnSrcValue != null && !String.IsNullOrEmpty(xnSrcValue.InnerXml)) {
                            sbContent.Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(Prefix));
                            // InnerXml keeps the source value in its XML-escaped form; only PREFIX
                            // and SUFFIX pass through
                            // ALSpecialCharHandling.EncodeSpecialCharactersWOTrim.
                            sbContent.Append(xnSrcValue.InnerXml);
                            sbContent.Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(Suffix));
                        }

                        GetPathsCount++;
                    }

                    // The placeholder's parent, the layout field, takes the joined content as its
                    // whole inner XML, which removes the placeholder and its GETPATH children.
                    xnDataPH = xListGetPaths[i].ParentNode;
                    if (xnDataPH != null) {
                        xnDataPH.InnerXml = sbContent.ToString();
                    }
                }

                // FILE and BINDER placeholders copy the whole source node rather than its text,
                // and they run after all plain placeholders are filled.
                xListGetPaths = xnLayout.SelectNodes("descendant::ALDATAPLACEHOLDER [@TYPE = 'FILE' or @TYPE = 'BINDER']");
                for (int i = 0; i < xListGetPaths.Count; i++) {
                    sbContent.Remove(0, sbContent.Length);
                    xnGetPaths = xListGetPaths[i].SelectSingleNode("GETPATH");
                    if (xnGetPaths != null) {
                        GetPath = xnGetPaths.InnerText;
                        if (!String.IsNullOrEmpty(GetPath)) {
                            xnSrcValue = xnSrcData.SelectSingleNode(GetPath);
                        }
                        else {
                            xnSrcValue = null;
                        }

                        if (xnSrcValue != null) {
                            sbContent.Append(xnSrcValue.OuterXml);
                        }
                    }

                    xnDataPH = xListGetPaths[i].ParentNode;
                    if (xnDataPH != null) {
                        // The field element is replaced by a new FILESYSTEM element holding the
                        // copied node. BINDER/NAME and every FIELDNAME inside are set to the
                        // field's element name, so a field named ATTACHMENT yields FIELDNAME
                        // ATTACHMENT. The FILESYSTEM is appended at the end of the field's parent,
                        // not at the field's old position.
                        XmlNode xnLNode = xmlLayoutDoc.CreateElement("FILESYSTEM");
                        xnLNode.InnerXml = sbContent.ToString();

                        xlFileSystem = xnLNode.SelectNodes("descendant::BINDER/NAME");
                        for (int j = 0; j < xlFileSystem.Count; j++) {
                            xlFileSystem[j].InnerXml = xnDataPH.Name;
                        }

                        xlFileSystem = xnLNode.SelectNodes("descendant::FIELDNAME");
                        for (int j = 0; j < xlFileSystem.Count; j++) {
                            xlFileSystem[j].InnerXml = xnDataPH.Name;
                        }

                        xnDataPH.ParentNode.AppendChild(xnLNode);
                        xnDataPH.ParentNode.RemoveChild(xnDataPH);
                    }
                }

                // Relations with a non-empty GETPATH attribute. In XPath, '@GETPATH != ''' is
                // false when the attribute is absent, so those relations are skipped. TYPE is
                // compared ignoring ASCII case.
                xListGetPaths = xnLayout.SelectNodes("descendant::*[translate(@TYPE,'abcdefghijklmnopqrstuvwxyz'" +
                                ",'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RELATION' and @GETPATH != '']");
                for (int i = 0; i < xListGetPaths.Count; i++) {
                    GetPath = ((XmlElement)xListGetPaths[i]).GetAttribute("GETPATH");
                    xnSrcValue = xnSrcData.SelectSingleNode(GetPath);
                    if (xnSrcValue != null) {
                        // The source children are appended after any template content the relation
                        // already holds.
                        xListGetPaths[i].InnerXml += xnSrcValue.InnerXml;
                    }
                    ((XmlElement)xListGetPaths[i]).RemoveAttribute("GETPATH");
                    // Both control attributes are removed so they do not reach the output;
                    // PRIMARYKEY is kept in a variable for the strip below.
                    PrimaryKey = ((XmlElement)xListGetPaths[i]).GetAttribute("PRIMARYKEY");
                    ((XmlElement)xListGetPaths[i]).RemoveAttribute("PRIMARYKEY");

                    if (!String.IsNullOrEmpty(PrimaryKey)) {
                        xlMatchingNodes = xListGetPaths[i].SelectNodes(("*/") + PrimaryKey);

                        for (int j = 0; j < xlMatchingNodes.Count; j++) {
                            xnRefNode = xlMatchingNodes[j].ParentNode;
                            xnRefNode.RemoveChild(xlMatchingNodes[j]);
                        }
                    }

                    xnRefNode = xListGetPaths[i].ParentNode;
                    // xnRefNode ends as the parent of the last relation processed. A relation is
                    // marked when nothing was copied into it, and only that last parent's marked
                    // children are removed below.
                    if (xListGetPaths[i].InnerXml == "") {
                        ((XmlElement)xListGetPaths[i]).SetAttribute("MARKEDASDELETED", "YES");
                    }
                }
                // Null only when no relation with a GETPATH exists in the layout.
                if (xnRefNode != null) {
                    xListGetPaths = xnRefNode.SelectNodes("*[translate(@MARKEDASDELETED,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'YES']");
                    for (int j = 0; j < xListGetPaths.Count; j++) {
                        xnRefNode.RemoveChild(xListGetPaths[j]);
                    }
                }

                xListGetPaths = xnLayout.SelectNodes("descendant::*[translate(@TYPE,'abcdefghijklmnopqrstuvwxyz'" +
                                ",'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RELATION' and @ASSOCIATETO != '']");
                for (int i = 0; i < xListGetPaths.Count; i++) {
                    GetPath = ((XmlElement)xListGetPaths[i]).GetAttribute("ASSOCIATETO");
                    // ASSOCIATETO relations: the template element is removed, and one element of
                    // the same name with TYPE='RELATION' is appended for each source node the path
                    // selects, holding that node's string value. Matches with values 4, 7 and 9
                    // give three elements; no match removes the relation entirely.
                    xpRefIterator = xnSrcData.Select(GetPath);
                    NodeName = xListGetPaths[i].Name;
                    xnRefNode = xListGetPaths[i].ParentNode;
                    // The template is detached before its replacements are created, so the new
                    // elements land at the end of the parent.
                    xnRefNode.RemoveChild(xListGetPaths[i]);

                    while (xpRefIterator.MoveNext()) {
                        XmlElement xmlchild = xmlLayoutDoc.CreateElement(NodeName);
                        xmlchild.SetAttribute("TYPE", "RELATION");
                        // InnerText escapes the value, so any markup in the source value arrives
                        // as text.
                        xmlchild.InnerText = xpRefIterator.Current.Value;
                        xnRefNode.AppendChild(xmlchild);
                    }
                }
                // InnerXml drops the LAYOUT wrapper, so only the layout's content is returned.
                TransferredXML = xnLayout.InnerXml;

                xnSrcValue = null;
                xnSrcData = null;
                xmlSrcDataDoc = null;
                xnDataPH = null;
                xnGetPaths = null;
                xListGetPaths = null;
                xnLayout = null;
                xmlLayoutDoc = null;
            }

            return null;
        }

        /// <summary>
        /// Builds destination records for data that is several levels deep. After the same file
        /// handling as PrepareTransferredDataXML, it reads the source TARGETOBJECT name. For each
        /// child of the source document's root, it clones the layout's record template and lets
        /// ProcessObject fill that clone, recursing into child relations. The filled records are
        /// joined and wrapped in an element named after the layout's first child. Returns null on
        /// every path.
        /// </summary>
        private string PrepareNLevelTransferredDataXML(string SrcDataXML, out string TransferredXML) {
            XmlDocument SrcDataDoc = null;
            XPathNavigator sourceNav = null;
            XPathNavigator xnSrcEntity = null;
            XmlDocument destLayoutDoc = null;
            string rootNode = null;
            XmlNodeList xDataRootChildNodes = null;
            XmlNodeList xlFiles = null;
            string XMLData = null;
            string NodeName = null;
            string InnerXML = null;
            string FileOutput = null;
            string ObjectName = null;
            StringBuilder sbFile = null;
            FileTransferInfrastructure objFileTransfer = null;
            string FilterFiles = null;
            XmlNodeList xlFNodeList = null;
            XPathDocument FileDoc = null;
            XPathNavigator xnode = null;
            XPathNavigator xnXMLChild = null;
            string targetObject = null;
            string processedChildObjs = null;
            XmlNode destLayout = null;
            XmlNode processNodeObj = null;
            XmlNode targetNode = null;

            SrcDataDoc = new XmlDocument();
            SrcDataDoc.XmlResolver = null;
            SrcDataDoc.LoadXml(SrcDataXML);
            sourceNav = SrcDataDoc.CreateNavigator();

            // Get the files to the solution
            if (GetFilesToSolutionMachine == true) {
                // Same file copy and node rewrite as in PrepareTransferredDataXML, step for step,
                // on this method's own source document.
                sbFile = new StringBuilder(50);

                sbFile.Append("<FILESYSTEMCOLLECTION>");
                xlFNodeList = SrcDataDoc.SelectNodes("//FILE");
                objFileTransfer = new FileTransferInfrastructure(SessionID, UserID, TenantName, Language);
                FileOutput = ALCommon.GetDownloadFilePath(TenantName, SessionID);

                for (int FileNodCnt = 0; FileNodCnt < xlFNodeList.Count; FileNodCnt++) {
                    XMLData = xlFNodeList[FileNodCnt].OuterXml;
                    if (XMLData.StartsWith("<FILE>")) {
                        NodeName = xlFNodeList[FileNodCnt].SelectSingleNode("OBJECTID").InnerXml;
                        XMLData = XMLData.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                        ObjectName = xlFNodeList[FileNodCnt].SelectSingleNode("DISPLAYNAME").InnerXml;
                        if (String.IsNullOrEmpty(ObjectName) && xlFNodeList[FileNodCnt].SelectSingleNode("NAME") != null) {
                            ObjectName = xlFNodeList[FileNodCnt].SelectSingleNode("NAME").InnerXml;
                        }
                        FilterFiles = "<DESTINATIONPATH>" + FileOutput + "\\" + ObjectName + "</DESTINATIONPATH>";
                        XMLData = XMLData.Insert(XMLData.IndexOf("</FILE>"), FilterFiles);
                        XMLData = "<FILESYSTEM ObjectID=\"" + NodeName + "\">" + XMLData + "</FILESYSTEM>";
                        XMLData = XMLData.Replace("<PATH>", "<SOURCEPATH>");
                        XMLData = XMLData.Replace("</PATH>", "</SOURCEPATH>");

                        objFileTransfer.GetFilePath = FileOutput;
                        InnerXML = ALCommon.GetInnerValue(ref XMLData, "<ONMEDIASERVER>", "</ONMEDIASERVER>");
                        if (String.Compare(InnerXML, "TRUE", true) == 0) {
                            objFileTransfer.UseMediaServer = true;
                        } else {
                            objFileTransfer.UseMediaServer = false;
                        }

                        if (!String.IsNullOrEmpty(XMLData)) {
                            sbFile.Append(XMLData);
                        }
                    }
                }

                sbFile.Append("</FILESYSTEMCOLLECTION>");
                XMLData = sbFile.ToString();

                objFileTransfer.MaintainCopyOnWSMachine = true;
                FileOutput = objFileTransfer.GetFile(ref XMLData);
            }

            if (FileOutput == null) {
                if (GetFilesToSolutionMachine == true) {
                    FileDoc = new XPathDocument(XmlReader.Create(new StringReader(XMLData), new XmlReaderSettings { XmlResolver = null }));
                    xnode = FileDoc.CreateNavigator();
                    xnode = xnode.SelectSingleNode("FILESYSTEMCOLLECTION");
                }

                xlFiles = SrcDataDoc.SelectNodes("//FILESYSTEM/BINDER");
                sbFile = null;
                sbFile = new StringBuilder(50);
                for (int i = 0; i < xlFiles.Count; i++) {
                    // Replace all files tags for BINDER
                    sbFile.Remove(0, sbFile.Length);
                    xlFNodeList = xlFiles[i].SelectNodes("FILE");
                    sbFile.AppendFormat("<NAME>{0}</NAME>", xlFiles[i].SelectSingleNode("NAME").InnerXml);
                    sbFile.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xlFiles[i].SelectSingleNode("FIELDNAME").InnerXml);
                    sbFile.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", xlFiles[i].SelectSingleNode("SCHEMAID").InnerXml);
                    for (int j = 0; j < xlFNodeList.Count; j++) {
                        sbFile.Append("<FILE Operation='Create'>");
                        sbFile.AppendFormat("<NAME>{0}</NAME>", xlFNodeList[j].SelectSingleNode("NAME").InnerXml);
                        sbFile.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xlFNodeList[j].SelectSingleNode("DISPLAYNAME").InnerXml);
                        sbFile.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xlFNodeList[j].SelectSingleNode("DESCRIPTION").InnerXml);
                        sbFile.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xlFNodeList[j].SelectSingleNode("FIELDNAME").InnerXml);
                        sbFile.AppendFormat("<PATH>{0}</PATH>", xlFNodeList[j].SelectSingleNode("PATH").InnerXml);
                        sbFile.AppendFormat("<NEWPATH>{0}</NEWPATH>", xlFNodeList[j].SelectSingleNode("PATH").InnerXml);
                        sbFile.AppendFormat("<FILESIZE>{0}</FILESIZE>", xlFNodeList[j].SelectSingleNode("FILESIZE").InnerXml);
                        if (GetFilesToSolutionMachine == true) {
                            xnXMLChild = xnode.SelectSingleNode("FILESYSTEM/FILE [FILEID/text() = '" + xlFNodeList[j].SelectSingleNode("FILEID").InnerXml + "']");
                            if (xnXMLChild != null) {
                                sbFile.AppendFormat("<HTTPPATH>{0}</HTTPPATH>", ALCommon.ReplaceFilePathWithSharedDriveHTTPPath(xnXMLChild.SelectSingleNode("NEWPATH").InnerXml));
                            }
                        }
                        sbFile.Append("</FILE>");
                    }
                    xlFiles[i].InnerXml = sbFile.ToString();
                }
                xlFiles = SrcDataDoc.SelectNodes("//FILESYSTEM/FILE");
                StringBuilder sb = null;
                sb = new StringBuilder(50);
                for (int i = 0; i < xlFiles.Count; i++) {
                    sb.Remove(0, sb.Length);
                    // Replace all files tags for FILES
                    if (GetFilesToSolutionMachine == true) {
                        xnXMLChild = xnode.SelectSingleNode("FILESYSTEM/FILE [FILEID/text() = '" + xlFiles[i].SelectSingleNode("FILEID").InnerXml + "']");
                        sb.AppendFormat("<NAME>{0}</NAME>", xnXMLChild.SelectSingleNode("NAME").InnerXml);
                        sb.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xnXMLChild.SelectSingleNode("DISPLAYNAME").InnerXml);
                        sb.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xnXMLChild.SelectSingleNode("DESCRIPTION").InnerXml);
                        sb.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xnXMLChild.SelectSingleNode("FIELDNAME").InnerXml);
                        sb.AppendFormat("<PATH>{0}</PATH>", xnXMLChild.SelectSingleNode("NEWPATH").InnerXml);
                        sb.AppendFormat("<NEWPATH>{0}</NEWPATH>", xnXMLChild.SelectSingleNode("NEWPATH").InnerXml);
                        sb.AppendFormat("<HTTPPATH>{0}</HTTPPATH>", ALCommon.ReplaceFilePathWithSharedDriveHTTPPath(xnXMLChild.SelectSingleNode("NEWPATH").InnerXml));
                    } else {
                        sb.AppendFormat("<NAME>{0}</NAME>", xlFiles[i].SelectSingleNode("NAME").InnerXml);
                        sb.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xlFiles[i].SelectSingleNode("DISPLAYNAME").InnerXml);
                        sb.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xlFiles[i].SelectSingleNode("DESCRIPTION").InnerXml);
                        sb.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", xlFiles[i].SelectSingleNode("FIELDNAME").InnerXml);
                        sb.AppendFormat("<PATH>{0}</PATH>", xlFiles[i].SelectSingleNode("PATH").InnerXml);
                        sb.AppendFormat("<NEWPATH>{0}</NEWPATH>", xlFiles[i].SelectSingleNode("PATH").InnerXml);
                    }
                    xlFiles[i].InnerXml = sb.ToString();
                    ((XmlElement)xlFiles[i]).SetAttribute("Operation", "Create");
                }
            }

            if (xpConfigDoc == null) {
                LoadConfigurationXML();
            }

            TransferredXML = null;
            if (xpConfigDoc != null) {
                xnSrcEntity = xpConfigDoc.CreateNavigator();
                xnSrcEntity = xnSrcEntity.SelectSingleNode("DATATRANSFERCONFIGURATION" +
                                " [translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ConfigurationName.ToUpper() + "']");
                // TARGETOBJECT under SOURCE/SEARCH names the top-level entity, and ProcessObject
                // uses it to cut GETPATHs down to paths relative to each record. The element must
                // exist in the configuration.
                targetObject = xnSrcEntity.SelectSingleNode("SOURCE/SEARCH/TARGETOBJECT").Value;
                xnSrcEntity = xnSrcEntity.SelectSingleNode("DESTINATION/LAYOUT");

                if (xnSrcEntity == null) {
                    return null;
                }

                destLayoutDoc = new XmlDocument();
                destLayoutDoc.LoadXml(xnSrcEntity.OuterXml);
                xnSrcEntity = null;
                // Each child node of the source root is treated as one record.
                xDataRootChildNodes = SrcDataDoc.DocumentElement.ChildNodes;
                destLayout = destLayoutDoc.SelectSingleNode("LAYOUT");
                // The output root takes the name of LAYOUT's first child, for example
                // ORDERCOLLECTION, while each clone below supplies the record template inside it.
                rootNode = destLayout.FirstChild.Name;

                // Each pass starts from a fresh clone of the whole layout, so filling one record
                // never affects the next. The first element child of the clone's root is used as
                // the record template.
                foreach (XmlNode dataNode in xDataRootChildNodes) {
                    processNodeObj = destLayout.Clone();
                    processNodeObj = processNodeObj.SelectSingleNode("*");
                    targetNode = processNodeObj.SelectSingleNode("*");
                    // targetNode stays inside its clone, so its OuterXml after ProcessObject
                    // carries everything that was filled in place.
                    ProcessObject(targetNode, dataNode, targetObject, destLayoutDoc, sourceNav);
                    processedChildObjs += targetNode.OuterXml;
                }

                // Appending to the initially null string treats null as empty, so with no source
                // records the result is just the empty root, such as
                // '<ORDERCOLLECTION></ORDERCOLLECTION>'.
                TransferredXML = "<" + rootNode + ">" + processedChildObjs + "</" + rootNode + ">";
                sourceNav = null;
                SrcDataDoc = null;
                destLayout = null;
                destLayoutDoc = null;
            }

            return null;
        }

        /// <summary>
        /// Fills one record template TONodeObj from one source record dataNode. GETPATHs in the
        /// configuration are absolute, so each is cut back to the part after the last
        /// '/EntityName/' and evaluated against dataNode; a path without that marker leaves its
        /// placeholder untouched. Plain placeholders, FILE and BINDER fields, child relations
        /// without GETPATH, and relations with GETPATH are handled in that order. Child relations
        /// recurse one level per call, and new elements are created in DocObj.
        /// </summary>
        private void ProcessObject(XmlNode TONodeObj, XmlNode dataNode, string EntityName, XmlDocument DocObj, 
                        XPathNavigator xpDataNav) {
            XPathNavigator xnSrcData = null;
            XmlNodeList xListGetPaths = null;
            XmlNode xnGetPaths = null;
            XmlNode xnDataPH = null;
            string GetPath = null;
            string Suffix = null;
            string Prefix = null;
            string PrimaryKey = null;
            XmlNodeList xlMatchingNodes = null;
            XmlNodeList xlFileSystem = null;
            StringBuilder sbContent = null;
            int GetPathsCount = 1;
            XmlNodeList xListDestChildRlnNodes = null;
            XmlNodeList xListSrcChildRlnNodes = null;
            XmlNode xnSrcChildRlnNode = null;
            XmlNode xDataPH = null;
            XmlNode xDest = null;
            string ProcessedChildRlns = null;
            bool ValidPath = true;

            sbContent = new StringBuilder(16);

            xListGetPaths = TONodeObj.SelectNodes("//ALDATAPLACEHOLDER [not(@TYPE) or (@TYPE != 'FILE' " + 
                            "and @TYPE != 'BINDER')]");

            for (int i = 0; i < xListGetPaths.Count; i++) {
                sbContent.Remove(0, sbContent.Length);
                GetPathsCount = 1;

                while (true) {
                    xnGetPaths = xListGetPaths[i].SelectSingleNode("GETPATH [@ORDER='" + GetPathsCount.ToString() + "']");
                    if (xnGetPaths == null && GetPathsCount == 1) {
                        xnGetPaths = xListGetPaths[i].SelectSingleNode("GETPATH");
                    }
                    if (xnGetPaths == null) {
                        break;
                    }

                    GetPath = xnGetPaths.InnerText;

                    // With EntityName ORDER, 'ORDERCOLLECTION/ORDER/CUSTOMER/NAME' is cut at the
                    // last '/ORDER/' to '/ORDER/CUSTOMER/NAME', and the marker is then removed,
                    // leaving 'CUSTOMER/NAME' to run against dataNode. A path with no marker sets
                    // ValidPath false and stops reading this placeholder's GETPATHs.
                    if (GetPath.LastIndexOf(("/" + EntityName + "/")) < 0) {
                        ValidPath = false;
                        break;
                    }
                    else {
                        ValidPath = true;
                        GetPath = GetPath.Substring(GetPath.LastIndexOf(("/" + EntityName + "/")));
                        GetPath = GetPath.Replace(("/" + EntityName + "/"), "");
                    }

                    if (!String.IsNullOrEmpty(GetPath)) {
                        xnSrcData = dataNode.CreateNavigator().SelectSingleNode(GetPath);
                    }
                    else {
                        xnSrcData = null;
                    }

                    Suffix = ((XmlElement)xnGetPaths).GetAttribute("SUFFIX");
                    Prefix = ((XmlElement)xnGetPaths).GetAttribute("PREFIX");

                    if (xnSrcData != null && !String.IsNullOrEmpty(xnSrcData.InnerXml)) {
                        sbContent.Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(Prefix));
                        sbContent.Append(xnSrcData.InnerXml);
                        sbContent.Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(Suffix));
                    }

                    GetPathsCount++;
                }

                // A placeholder is replaced only when its paths carried the marker. Otherwise it
                // stays in the template, which the child-relation step below uses to drop
                // mismatched records.
                if (ValidPath == true) {
                    xnDataPH = xListGetPaths[i].ParentNode;
                    if (xnDataPH != null) {
                        xnDataPH.InnerXml = sbContent.ToString();
                    }
                }
            }

            // Only fields that are direct children of TONodeObj are searched here. A GETPATH
            // without the marker breaks out of the whole loop, so the remaining FILE and BINDER
            // fields of this record stay as they are.
            xListGetPaths = TONodeObj.SelectNodes("*/ALDATAPLACEHOLDER [@TYPE = 'FILE' or @TYPE = 'BINDER']");
            for (int i = 0; i < xListGetPaths.Count; i++) {
                sbContent.Remove(0, sbContent.Length);
                xnGetPaths = xListGetPaths[i].SelectSingleNode("GETPATH");
                if (xnGetPaths != null) {
                    GetPath = xnGetPaths.InnerText;
                    if (GetPath.LastIndexOf(("/" + EntityName + "/")) < 0) {
                        ValidPath = false;
                        break;
                    } else {
                        ValidPath = true;
                        GetPath = GetPath.Substring(GetPath.LastIndexOf(("/" + EntityName + "/")));
                        GetPath = GetPath.Replace(("/" + EntityName + "/"), "");
                    }
                    if (!String.IsNullOrEmpty(GetPath)) {
                        xnSrcData = dataNode.CreateNavigator().SelectSingleNode(GetPath);
                    } else {
                        xnSrcData = null;
                    }

                    if (xnSrcData != null) {
                        sbContent.Append(xnSrcData.OuterXml);
                    }
                }

                if (ValidPath == true) {
                    xnDataPH = xListGetPaths[i].ParentNode;
                    if (xnDataPH != null) {
                        // Same FILESYSTEM replacement as in PrepareTransferredDataXML, with the
                        // element created in DocObj so it can join the template's tree.
                        XmlNode xnLNode = DocObj.CreateElement("FILESYSTEM");
                        xnLNode.InnerXml = sbContent.ToString();

                        xlFileSystem = xnLNode.SelectNodes("descendant::BINDER/NAME");
                        for (int j = 0; j < xlFileSystem.Count; j++) {
                            xlFileSystem[j].InnerXml = xnDataPH.Name;
                        }

                        xlFileSystem = xnLNode.SelectNodes("descendant::FIELDNAME");
                        for (int j = 0; j < xlFileSystem.Count; j++) {
                            xlFileSystem[j].InnerXml = xnDataPH.Name;
                        }

                        xnDataPH.ParentNode.AppendChild(xnLNode);
                        xnDataPH.ParentNode.RemoveChild(xnDataPH);
                    }
                }
            }

            // Process the child relations when no getpath or getpaths are defined
            // This case will be exceuted only when there are no left over getpaths inside the child relation
            xListDestChildRlnNodes = null;
            xListSrcChildRlnNodes = null;
            xListDestChildRlnNodes = TONodeObj.SelectNodes("*[(translate(@TYPE,'abcdefghijklmnopqrstuvwxyz'" + 
                        ",'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RELATION') " +
                        "and (not(@GETPATH) or @GETPATH = '')]");
            for (int i = 0; i < xListDestChildRlnNodes.Count; i++) {
                ProcessedChildRlns = null;
                // Evaluated once per relation, so two relations under one record both see the same
                // source grandchildren.
                xListSrcChildRlnNodes = dataNode.SelectNodes("*/*");

                for (int j = 0; j < xListSrcChildRlnNodes.Count; j++) {
                    xnSrcChildRlnNode = xListDestChildRlnNodes[i].SelectSingleNode("*");
                    xDataPH = xnSrcChildRlnNode.Clone();

                    ProcessObject(xDataPH, xListSrcChildRlnNodes[j], xListSrcChildRlnNodes[j].Name, DocObj, xpDataNav);
                    // A filled clone is kept only when no '<ALDATAPLACEHOLDER>' text remains. A
                    // clone's paths fail for a grandchild of another entity, so this filters
                    // mismatched grandchildren. Only placeholders written without attributes match
                    // this text.
                    if (!xDataPH.OuterXml.Contains("<ALDATAPLACEHOLDER>")) {
                        ProcessedChildRlns += xDataPH.OuterXml;
                    }
                }
                // When no clone was kept, the relation keeps its template unchanged.
                if (ProcessedChildRlns != null) {
                    xListDestChildRlnNodes[i].InnerXml = ProcessedChildRlns;
                }
            }

            xListGetPaths = TONodeObj.SelectNodes("*[translate(@TYPE,'abcdefghijklmnopqrstuvwxyz'" +
                            ",'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'RELATION' and @GETPATH != '']");
            for (int i = 0; i < xListGetPaths.Count; i++) {
                GetPath = ((XmlElement)xListGetPaths[i]).GetAttribute("GETPATH");
                // Here the path is cut only when the marker appears after position 0. A GETPATH
                // that starts with '/EntityName/', or lacks the marker, runs against dataNode
                // unchanged.
                if (GetPath.LastIndexOf(("/" + EntityName + "/")) > 0) {
                    GetPath = GetPath.Substring(GetPath.LastIndexOf(("/" + EntityName + "/")));
                    GetPath = GetPath.Replace(("/" + EntityName + "/"), "");
                }
                xnSrcData = dataNode.CreateNavigator().SelectSingleNode(GetPath);
                if (xnSrcData != null) {
                    xListGetPaths[i].InnerXml += xnSrcData.InnerXml;
                }
                ((XmlElement)xListGetPaths[i]).RemoveAttribute("GETPATH");
                PrimaryKey = ((XmlElement)xListGetPaths[i]).GetAttribute("PRIMARYKEY");
                ((XmlElement)xListGetPaths[i]).RemoveAttribute("PRIMARYKEY");

                if (!String.IsNullOrEmpty(PrimaryKey)) {
                    xlMatchingNodes = xListGetPaths[i].SelectNodes(("*/") + PrimaryKey);

                    for (int j = 0; j < xlMatchingNodes.Count; j++) {
                        xDest = xlMatchingNodes[j].ParentNode;
                        xDest.RemoveChild(xlMatchingNodes[j]);
                    }
                }

                xDest = xListGetPaths[i].ParentNode;
                if (xListGetPaths[i].InnerXml == "") {
                    ((XmlElement)xListGetPaths[i]).SetAttribute("MARKEDASDELETED", "YES");
                }
            }
            // As in the single-level method, only the parent of the last relation processed is
            // swept for MARKEDASDELETED children.
            if (xDest != null) {
                xListGetPaths = xDest.SelectNodes("*[translate(@MARKEDASDELETED,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'YES']");
                for (int j = 0; j < xListGetPaths.Count; j++) {
                    xDest.RemoveChild(xListGetPaths[j]);
                }
            }
        }

        /// <summary>
        /// Merges source data into existing destination data for EDIT mode, driven by placeholders
        /// and RELATIONSHIP elements inside the configuration's DESTINATION/SEARCH. Plain
        /// placeholders overwrite the fields at their SETPATH. FILE and BINDER placeholders update
        /// or create file nodes in each destination record. Relationships tag relation nodes, queue
        /// disassociations for old references and append new ones. The result is the OuterXml of
        /// the TARGETOBJECT plus 'COLLECTION' element, and the return value is null on every path.
        /// </summary>
        public string PrepareTransferredDataXML(string SrcDataXML, string DestDataXML, out string TransferredXML) {
            XPathDocument SrcDataDoc = null;
            XPathNavigator sourceNav = null;
            XmlDocument destDataDoc = null;
            XPathNavigator xnSrcEntity = null;
            XPathNavigator xnDestEntity = null;
            XPathNavigator xFilterNode = null;
            XPathNavigator xnGetPaths = null;
            XmlNodeList xDataChildNodes = null;
            XmlNode xDataChildNode = null;
            XPathNodeIterator xSrcNodes = null;
            string srcSelQry = null;
            string desAssocQry = null;
            string pathQry = null;
            XmlNodeList xModifyNodes = null;
            XPathNavigator xAssociateNode = null;
            string relatedPkAttr = null;
            StringBuilder sbContent = null;
            int GetPathsCount = 1;
            XmlNodeList xReferenceNodes = null;
            XPathNodeIterator xpRelatedNodes = null;
            XmlNode xNode = null;
            XmlNodeList xlRefNodes = null;
            StringBuilder sbRef = null;
            XmlNodeList xlChildRef = null;
            XPathNodeIterator xpSubRelIter = null;
            string qName = null;
            XmlNodeList xListGetPaths = null;
            string FieldName = null;
            XmlNode xnParentNode = null;
            XPathNavigator xnNode = null;
            string TargetGroup = null;
            XmlNodeList xlFNodeList = null;
            XmlNode xnChildNode = null;
            XmlNodeList xlBinderNodeList = null;
            XmlNode xnFileSystem = null;
            TransferredXML = null;

            // The source is only read, so an XPathDocument suffices; the destination is edited in
            // place and therefore needs an XmlDocument.
            SrcDataDoc = new XPathDocument(XmlReader.Create(new StringReader(SrcDataXML), new XmlReaderSettings { XmlResolver = null }));
            sourceNav = SrcDataDoc.CreateNavigator();
            destDataDoc = new XmlDocument();
            destDataDoc.XmlResolver = null;
            destDataDoc.LoadXml(DestDataXML);

            if (xpConfigDoc == null) {
                LoadConfigurationXML();
            }

            if (xpConfigDoc != null) {
                xnSrcEntity = xpConfigDoc.CreateNavigator();
                xnSrcEntity = xnSrcEntity.SelectSingleNode("DATATRANSFERCONFIGURATION" +
                                " [translate(@NAME,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + ConfigurationName.ToUpper() + "']");
                // DESTINATION/SEARCH must exist for the configuration, because every placeholder
                // and RELATIONSHIP rule in this method comes from it rather than from LAYOUT.
                xnDestEntity = xnSrcEntity.SelectSingleNode("DESTINATION/SEARCH");

                // Updating the Links
                xSrcNodes = xnDestEntity.Select("descendant::ALDATAPLACEHOLDER [not(@TYPE) or (@TYPE != 'FILE' and @TYPE != 'BINDER')]");
                sbContent = new StringBuilder(16);

                while (xSrcNodes.MoveNext()) {
                    GetPathsCount = 1;
                    // Each plain placeholder needs a SETPATH child, whose text is an XPath into
                    // the destination data.
                    xnNode = xSrcNodes.Current.SelectSingleNode("SETPATH");
                    sbContent.Remove(0, sbContent.Length);

                    while (true) {
                        // Same ORDER rules as in CREATE mode: 1, 2, 3 until a number is missing,
                        // with a lone unordered GETPATH read once.
                        xnGetPaths = xSrcNodes.Current.SelectSingleNode("GETPATH [@ORDER='" + GetPathsCount.ToString() + "']");
                        if (xnGetPaths == null && GetPathsCount == 1) {
                            xnGetPaths = xSrcNodes.Current.SelectSingleNode("GETPATH");
                        }
                        if (xnGetPaths == null) {
                            break;
                        }

                        // The GETPATH text is evaluated against the whole source document.
                        xAssociateNode = sourceNav.SelectSingleNode(xnGetPaths.Value);
                        if (xAssociateNode != null && !String.IsNullOrEmpty(xAssociateNode.InnerXml)) {
                            sbContent.Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(xnGetPaths.GetAttribute("PREFIX", "")));
                            sbContent.Append(xAssociateNode.InnerXml);
                            sbContent.Append(ALSpecialCharHandling.EncodeSpecialCharactersWOTrim(xnGetPaths.GetAttribute("SUFFIX", "")));
                        }

                        GetPathsCount++;
                    }
                    // Every node the SETPATH selects gets the same joined content as its whole
                    // inner XML, so a SETPATH that covers all records writes one source value into
                    // each of them.
                    xModifyNodes = destDataDoc.SelectNodes((xnNode.Value));
                    if (xModifyNodes != null) {
                        for (int i = 0; i < xModifyNodes.Count; i++) {
                            xModifyNodes[i].InnerXml = sbContent.ToString();
                        }
                    }
                }

                // Updating the Files for First Level
                xSrcNodes = xnDestEntity.Select("descendant::ALDATAPLACEHOLDER [@TYPE = 'FILE']");
                sbContent = new StringBuilder(16);

                while (xSrcNodes.MoveNext()) {
                    xFilterNode = xSrcNodes.Current.Clone();
                    xFilterNode.MoveToParent();
                    // FieldName comes from the FIELDNAME sibling of the placeholder in the
                    // configuration and is written into the file record in place of the source's
                    // own FIELDNAME value.
                    FieldName = xFilterNode.SelectSingleNode("FIELDNAME").InnerXml;
                    xnNode = xSrcNodes.Current.SelectSingleNode("SETPATH");
                    sbContent.Remove(0, sbContent.Length);

                    xnGetPaths = xSrcNodes.Current.SelectSingleNode("GETPATH");
                    if (xnGetPaths != null) {
                        xAssociateNode = sourceNav.SelectSingleNode(xnGetPaths.Value);

                        if (xAssociateNode != null) {
                            xFilterNode = xAssociateNode.SelectSingleNode("NAME");
                            if (xFilterNode != null) {
                                sbContent.AppendFormat("<NAME>{0}</NAME>", xFilterNode.InnerXml);
                            }
                            xFilterNode = xAssociateNode.SelectSingleNode("DISPLAYNAME");
                            if (xFilterNode != null) {
                                sbContent.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xFilterNode.InnerXml);
                            }
                            xFilterNode = xAssociateNode.SelectSingleNode("DESCRIPTION");
                            if (xFilterNode != null) {
                                sbContent.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xFilterNode.InnerXml);
                            }
                            xFilterNode = xAssociateNode.SelectSingleNode("FIELDNAME");
                            // FIELDNAME is written only when the source file has one, but its
                            // value is always the configured field name.
                            if (xFilterNode != null) {
                                sbContent.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                            }
                            xFilterNode = xAssociateNode.SelectSingleNode("PATH");
                            if (xFilterNode != null) {
                                sbContent.AppendFormat("<PATH>{0}</PATH>", xFilterNode.InnerXml);
                                sbContent.AppendFormat("<NEWPATH>{0}</NEWPATH>", xFilterNode.InnerXml);
                            }
                        }
                    }

                    xListGetPaths = destDataDoc.SelectNodes("*/*");
                    desAssocQry = (xnNode.Value);
                    desAssocQry = desAssocQry.Substring(desAssocQry.IndexOf('/') + 1);
                    desAssocQry = desAssocQry.Substring(desAssocQry.IndexOf('/') + 1);

                    for (int i = 0; i < xListGetPaths.Count; i++) {
                        xnChildNode = xListGetPaths[i].SelectSingleNode(desAssocQry);
                        // An existing file is overwritten and marked UPDATE. sbContent is built
                        // once per placeholder, so every record receives the same file values, and
                        // an empty sbContent changes nothing.
                        if (xnChildNode != null && sbContent.ToString() != "") {
                            ((XmlElement)xnChildNode).SetAttribute("Operation", "UPDATE");
                            xnChildNode.InnerXml = sbContent.ToString();
                        } else {
                            // The fallback finds the file's container: '/ATTACH/FILESYSTEM/FILE'
                            // is cut before '/FILESYSTEM/FILE' to give './ATTACH', and a new
                            // FILESYSTEM with one FILE Operation='CREATE' is appended there.
                            // SETPATH must contain '/FILESYSTEM/FILE', otherwise IndexOf returns
                            // -1 and Substring throws.
                            xnChildNode = xListGetPaths[i].SelectSingleNode("." + ("/" + desAssocQry).Substring(0, ("/" + desAssocQry).IndexOf("/FILESYSTEM/FILE")));
                            if (xnChildNode != null && sbContent.ToString() != "") {
                                XmlNode xAppChild = destDataDoc.CreateElement("FILESYSTEM");
                                xnChildNode.AppendChild(xAppChild);
                                xAppChild.InnerXml = "<FILE Operation='CREATE'>" + sbContent.ToString() + "</FILE>";
                            }
                        }
                    }
                }

                // Updating the Files for Second Level
                xSrcNodes = xnDestEntity.Select("descendant::ALDATAPLACEHOLDER [@TYPE = 'BINDER']");
                sbContent = new StringBuilder(16);
                int j;
                // For BINDER placeholders, each record either has its existing binder reset and
                // given the source binder's files, or receives a newly created binder.
                while (xSrcNodes.MoveNext()) {
                    xFilterNode = xSrcNodes.Current.Clone();
                    xFilterNode.MoveToParent();
                    FieldName = xFilterNode.SelectSingleNode("FIELDNAME").InnerXml;
                    xnNode = xSrcNodes.Current.SelectSingleNode("SETPATH");

                    xnGetPaths = xSrcNodes.Current.SelectSingleNode("GETPATH");
                    if (xnGetPaths != null) {
                        xAssociateNode = sourceNav.SelectSingleNode(xnGetPaths.Value);
                    }

                    if (xAssociateNode != null) {
                        xListGetPaths = destDataDoc.SelectNodes("*/*");
                        desAssocQry = (xnNode.Value);
                        desAssocQry = desAssocQry.Substring(desAssocQry.IndexOf('/') + 1);
                        desAssocQry = desAssocQry.Substring(desAssocQry.IndexOf('/') + 1);

                        for (int i = 0; i < xListGetPaths.Count; i++) {
                            sbContent.Remove(0, sbContent.Length);
                            xnChildNode = xListGetPaths[i].SelectSingleNode(desAssocQry);
                            // The else branch below runs both when the record has no binder at
                            // this path and when the source binder's inner XML is empty.
                            if (xnChildNode != null && xAssociateNode.InnerXml != "") {
                                ((XmlElement)xnChildNode).SetAttribute("Operation", "UPDATE");

                                // Audit and identity children are removed, so the update carries
                                // only the binder's remaining content and its files.
                                xDataChildNode = xnChildNode.SelectSingleNode("CREATEDBY");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("CREATEDON");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("DESCRIPTION");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("MODIFIEDBY");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("MODIFIEDON");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("OBJECTID");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("OBJECTTYPE");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }
                                xDataChildNode = xnChildNode.SelectSingleNode("SCHEMAID");
                                if (xDataChildNode != null) {
                                    xnChildNode.RemoveChild(xDataChildNode);
                                }

                                xlBinderNodeList = xnChildNode.SelectNodes("FILE");
                                // Existing files are kept but marked Persisted TRUE and Operation
                                // DELETE, and their PATH element is cut out of the inner XML text,
                                // so each of them must have a PATH child.
                                for (j = 0; j < xlBinderNodeList.Count; j++) {
                                    ((XmlElement)xlBinderNodeList[j]).SetAttribute("Persisted", "TRUE");
                                    ((XmlElement)xlBinderNodeList[j]).SetAttribute("Operation", "DELETE");
                                    xlBinderNodeList[j].InnerXml = xlBinderNodeList[j].InnerXml.Replace(xlBinderNodeList[j].SelectSingleNode("PATH").OuterXml, "");
                                }

                                // Source files are added as FILE Operation='CREATE' entries with
                                // the configured field name and SEQUENCEORDER when present.
                                xpSubRelIter = xAssociateNode.Select("FILE");
                                while (xpSubRelIter.MoveNext()) {
                                    sbContent.Append("<FILE Operation='CREATE'>");
                                    xFilterNode = xpSubRelIter.Current.SelectSingleNode("NAME");
                                    if (xFilterNode != null) {
                                        sbContent.AppendFormat("<NAME>{0}</NAME>", xFilterNode.InnerXml);
                                    }
                                    xFilterNode = xpSubRelIter.Current.SelectSingleNode("DISPLAYNAME");
                                    if (xFilterNode != null) {
                                        sbContent.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xFilterNode.InnerXml);
                                    }
                                    xFilterNode = xpSubRelIter.Current.SelectSingleNode("DESCRIPTION");
                                    if (xFilterNode != null) {
                                        sbContent.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xFilterNode.InnerXml);
                                    }
                                    xFilterNode = xpSubRelIter.Current.SelectSingleNode("FIELDNAME");
                                    if (xFilterNode != null) {
                                        sbContent.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                                    }
                                    xFilterNode = xpSubRelIter.Current.SelectSingleNode("PATH");
                                    if (xFilterNode != null) {
                                        sbContent.AppendFormat("<PATH>{0}</PATH>", xFilterNode.InnerXml);
                                        sbContent.AppendFormat("<NEWPATH>{0}</NEWPATH>", xFilterNode.InnerXml);
                                    }
                                    xFilterNode = xpSubRelIter.Current.SelectSingleNode("SEQUENCEORDER");
                                    if (xFilterNode != null) {
                                        sbContent.AppendFormat("<SEQUENCEORDER>{0}</SEQUENCEORDER>", xFilterNode.InnerXml);
                                    }
                                    sbContent.Append("</FILE>");
                                }

                                // Appended as text, so the new files follow the files marked
                                // DELETE.
                                xnChildNode.InnerXml += sbContent.ToString();
                            } else {
                                // Creates a FILESYSTEM holding a BINDER named after the field,
                                // with one FILE per source file, under the element found at the
                                // part of SETPATH before '/FILESYSTEM/BINDER'. SETPATH must
                                // contain that text.
                                xnChildNode = destDataDoc.SelectSingleNode((xnNode.Value.Substring(0, xnNode.Value.IndexOf("/FILESYSTEM/BINDER"))));
                                if (xnChildNode != null) {
                                    xnFileSystem = destDataDoc.CreateElement("FILESYSTEM");
                                    xnChildNode.AppendChild(xnFileSystem);
                                    sbContent.Append("<BINDER Operation='CREATE'>");
                                    sbContent.AppendFormat("<NAME>{0}</NAME>", FieldName);
                                    sbContent.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);

                                    xpSubRelIter = xAssociateNode.Select("FILE");
                                    while (xpSubRelIter.MoveNext()) {
                                        sbContent.Append("<FILE Operation='CREATE'>");
                                        xFilterNode = xpSubRelIter.Current.SelectSingleNode("NAME");
                                        if (xFilterNode != null) {
                                            sbContent.AppendFormat("<NAME>{0}</NAME>", xFilterNode.InnerXml);
                                        }
                                        xFilterNode = xpSubRelIter.Current.SelectSingleNode("DISPLAYNAME");
                                        if (xFilterNode != null) {
                                            sbContent.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", xFilterNode.InnerXml);
                                        }
                                        xFilterNode = xpSubRelIter.Current.SelectSingleNode("DESCRIPTION");
                                        if (xFilterNode != null) {
                                            sbContent.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", xFilterNode.InnerXml);
                                        }
                                        xFilterNode = xpSubRelIter.Current.SelectSingleNode("FIELDNAME");
                                        if (xFilterNode != null) {
                                            sbContent.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                                        }
                                        xFilterNode = xpSubRelIter.Current.SelectSingleNode("PATH");
                                        if (xFilterNode != null) {
                                            sbContent.AppendFormat("<PATH>{0}</PATH>", xFilterNode.InnerXml);
                                            sbContent.AppendFormat("<NEWPATH>{0}</NEWPATH>", xFilterNode.InnerXml);
                                        }
                                        xFilterNode = xpSubRelIter.Current.SelectSingleNode("SEQUENCEORDER");
                                        if (xFilterNode != null) {
                                            sbContent.AppendFormat("<SEQUENCEORDER>{0}</SEQUENCEORDER>", xFilterNode.InnerXml);
                                        }
                                        sbContent.Append("</FILE>");
                                    }
                                    sbContent.Append("</BINDER>");
                                    xnFileSystem.InnerXml = sbContent.ToString();
                                }
                            }
                        }
                    }
                }

                // TARGETOBJECT names the record element, and the results live under that name plus
                // 'COLLECTION': ORDER gives ORDERCOLLECTION/ORDER.
                xnNode = xnDestEntity.SelectSingleNode("TARGETOBJECT");
                TargetGroup = xnNode.Value;

                // Each destination node at a selected RELATIONSHIP's SETPATH is tagged
                // TYPE='RELATION', and its OBJECTNAME children are tagged MODIFIED='TRUE'.
                xSrcNodes = xnDestEntity.Select("descendant::RELATIONSHIP [not(@CONFIGTYPE) or (@CONFIGTYPE != 'SERIES') or (@CONFIGTYPE != 'REFERENCES')]");
                while (xSrcNodes.MoveNext()) {
                    srcSelQry = xSrcNodes.Current.GetAttribute("SETPATH", "");
                    relatedPkAttr = xSrcNodes.Current.GetAttribute("OBJECTNAME", "");
                    xListGetPaths = destDataDoc.SelectNodes(srcSelQry);
                    for (int i = 0; i < xListGetPaths.Count; i++) {
                        ((XmlElement)xListGetPaths[i]).SetAttribute("TYPE", "RELATION");
                        // OBJECTNAME is an XPath relative to each relation node.
                        xlFNodeList = xListGetPaths[i].SelectNodes((relatedPkAttr));

                        for (j = 0; j < xlFNodeList.Count; j++) {
                            ((XmlElement)xlFNodeList[j]).SetAttribute("MODIFIED", "TRUE");
                        }
                    }
                }

                xnSrcEntity = xnSrcEntity.SelectSingleNode("DESTINATION/LAYOUT");

                // Now build the reference node list to be added to the COLLECTION tag
                xSrcNodes = xnDestEntity.Select("descendant::RELATIONSHIP [(@CONFIGTYPE = 'REFERENCE')]");

                // For REFERENCE relationships, SETPATH selects the current reference nodes in the
                // destination and GETPATH the source side. OBJECTNAME is the referenced object
                // element, PRIMARYKEY its key child, and NAME the element name used for the new
                // relation entries.
                string strDisAssoPKName = "";
                string strAssocNode = null;
                while (xSrcNodes.MoveNext()) {
                    srcSelQry = xSrcNodes.Current.GetAttribute("SETPATH", "");
                    desAssocQry = xSrcNodes.Current.GetAttribute("GETPATH", "");
                    relatedPkAttr = xSrcNodes.Current.GetAttribute("OBJECTNAME", "");
                    pathQry = xSrcNodes.Current.GetAttribute("PRIMARYKEY", "");
                    qName = xSrcNodes.Current.GetAttribute("NAME", "");

                    xlRefNodes = destDataDoc.SelectNodes((srcSelQry));
                    string strDis = "";
                    foreach (XmlNode xnReferenceSrcNode in xlRefNodes) {
                        strDis = "";
                        xDataChildNodes = xnReferenceSrcNode.SelectNodes((relatedPkAttr));
                        for (j = 0; j < xDataChildNodes.Count; j++) {
                            // Each current referenced object's key becomes a NAME element with
                            // DISASSOCIATE='TRUE', appended to the reference node's parent. Every
                            // OBJECTNAME child must have the PRIMARYKEY child.
                            strDisAssoPKName = xDataChildNodes[j].SelectSingleNode(pathQry).InnerXml;
                            strDis = strDis + "<" + qName + " TYPE=\"RELATION\" DISASSOCIATE=\"TRUE\">" + strDisAssoPKName + "</" + qName + ">";
                        }

                        XmlDocumentFragment xfDisassociate = destDataDoc.CreateDocumentFragment();
                        xfDisassociate.InnerXml = strDis;
                        // A fragment appends all entries in one call; an empty string appends
                        // nothing.
                        xnReferenceSrcNode.ParentNode.AppendChild(xfDisassociate);
                    }

                    // Removes the original reference nodes. The new entries carry DISASSOCIATE, so
                    // when NAME equals the last step of SETPATH they survive this query.
                    xlRefNodes = destDataDoc.SelectNodes((srcSelQry + "[not(@DISASSOCIATE)]"));
                    foreach (XmlNode xAssoNode in xlRefNodes) {
                        xAssoNode.ParentNode.RemoveChild(xAssoNode);
                    }

                    // For a record referencing keys 5 and 8, with source keys 8 and 9, the record
                    // ends with disassociate entries for 5 and 8 and associate entries for 8 and
                    // 9.
                    xpRelatedNodes = sourceNav.Select((desAssocQry + "/" + relatedPkAttr));
                    if (xpRelatedNodes.Count > 0) {
                        strAssocNode = "";
                        while (xpRelatedNodes.MoveNext()) {
                            strAssocNode = strAssocNode + "<" + qName + " TYPE=\"RELATION\">" + xpRelatedNodes.Current.SelectSingleNode(pathQry).InnerXml + "</" + qName + ">";
                        }

                        // The association list is built once and appended to every record in the
                        // collection.
                        xlRefNodes = destDataDoc.SelectNodes((TargetGroup + "COLLECTION/" + TargetGroup));
                        for (int i = 0; i < xlRefNodes.Count; i++) {
                            xlRefNodes[i].InnerXml = xlRefNodes[i].InnerXml + strAssocNode;
                        }
                    }
                }

                // For SERIES relationships, each parent of the SETPATH nodes has its existing NAME
                // child turned into DISASSOCIATE entries, and that child is then removed. A new
                // NAME element with TYPE='RELATION' then receives the inner XML of every source
                // node at GETPATH.
                sbRef = new StringBuilder(50);

                xSrcNodes = xnDestEntity.Select("descendant::RELATIONSHIP [@CONFIGTYPE = 'SERIES']");

                while (xSrcNodes.MoveNext()) {
                    srcSelQry = xSrcNodes.Current.GetAttribute("SETPATH", "");
                    relatedPkAttr = xSrcNodes.Current.GetAttribute("OBJECTNAME", "");
                    desAssocQry = xSrcNodes.Current.GetAttribute("GETPATH", "");
                    pathQry = xSrcNodes.Current.GetAttribute("PRIMARYKEY", "");
                    qName = xSrcNodes.Current.GetAttribute("NAME", "");

                    // The parent path is SETPATH up to its last '/': 'ORDERCOLLECTION/ORDER/STEPS'
                    // gives 'ORDERCOLLECTION/ORDER'.
                    xlRefNodes = destDataDoc.SelectNodes(srcSelQry.Substring(0, srcSelQry.LastIndexOf('/')));
                    int c;
                    for (c = 0; c < xlRefNodes.Count; c++) {
                        sbRef.Remove(0, sbRef.Length);
                        xNode = xlRefNodes[c].SelectSingleNode(qName);
                        if (xNode != null) {
                            xReferenceNodes = xNode.SelectNodes((relatedPkAttr));
                            for (j = 0; j < xReferenceNodes.Count; j++) {
                                sbRef.AppendFormat("<{0} TYPE='RELATION' DISASSOCIATE='TRUE'>{1}</{0}>", qName, xReferenceNodes[j].SelectSingleNode(pathQry).InnerXml);
                            }

                            xlRefNodes[c].RemoveChild(xNode);
                            // sbRef is cleared for each parent, so each parent gets only its own
                            // disassociations.
                            xlRefNodes[c].InnerXml += sbRef.ToString();
                        }

                        // The source nodes are selected again for each parent, so every parent
                        // receives its own copy of the same series.
                        xpRelatedNodes = sourceNav.Select((desAssocQry));

                        if (xpRelatedNodes.Count > 0) {
                            // Created only when the source has at least one node at GETPATH. Count
                            // does not move the iterator, so the loop below still starts at the
                            // first node.
                            xNode = destDataDoc.CreateElement(qName);
                            ((XmlElement)xNode).SetAttribute("TYPE", "RELATION");
                            xlRefNodes[c].AppendChild(xNode);

                            while (xpRelatedNodes.MoveNext()) {
                                xNode.InnerXml += xpRelatedNodes.Current.InnerXml;
                            }

                            xlChildRef = xNode.SelectNodes((relatedPkAttr));
                            for (j = 0; j < xlChildRef.Count; j++) {
                                // Key elements are stripped from the copied objects, leaving
                                // entries without a key value.
                                if (xlChildRef[j].SelectSingleNode(pathQry) != null) {
                                    xlChildRef[j].RemoveChild(xlChildRef[j].SelectSingleNode(pathQry));
                                }
                            }
                        }
                    }
                }

                // The collection element must exist in the destination data, because its outer XML
                // is the result.
                xnParentNode = destDataDoc.SelectSingleNode(TargetGroup + "COLLECTION");

                TransferredXML = xnParentNode.OuterXml;
            }

            return null;
        }
        /// <summary>
        /// Runs the full transfer for Mode CREATE or EDIT, compared ignoring case. CREATE searches
        /// the source and builds new records from the layout. EDIT also searches the destination
        /// and merges the source into it. Any other mode returns null with TransferredXML null. A
        /// non-null string from a search is returned as is and stops the chain, while configuration
        /// load errors arrive as exceptions.
        /// </summary>
        public string GetTransferredDataXML(string Mode, out string TransferredXML) {
            string SearchInput = null;
            string ReturnXml = null;
            string SrcDataXML = null;
            string DestDataXML = null;
            Welbeza.WebServices.ALSearchWS.Search searchObj = null;

            TransferredXML = null;

            if (String.Compare(Mode, "CREATE", true) == 0) {
                ReturnXml = PrepareSourceSearchInputXML(out SearchInput);
                // The Prepare methods return null on every path, so these checks pass and only
                // search results can stop the chain.
                if (ReturnXml == null) {
                    searchObj = new Welbeza.WebServices.ALSearchWS.Search();
                    searchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                    // A null result is treated as success, with the data delivered through
                    // SrcDataXML by reference.
                    ReturnXml = searchObj.GetHierarchialData(SearchInput, ref SrcDataXML);
                    if (ReturnXml == null) {
                        ReturnXml = PrepareTransferredDataXML(SrcDataXML, out TransferredXML);
                    }
                }
            } else if (String.Compare(Mode, "EDIT", true) == 0) {
                ReturnXml = PrepareSourceSearchInputXML(out SearchInput);
                if (ReturnXml == null) {
                    searchObj = new Welbeza.WebServices.ALSearchWS.Search();
                    searchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                    ReturnXml = searchObj.GetHierarchialData(SearchInput, ref SrcDataXML);
                    if (ReturnXml == null) {
                        // The destination request is built only after the source search succeeds.
                        ReturnXml = PrepareDestinationSearchInputXML(out SearchInput);
                        if (ReturnXml == null) {
                            // The same client fetches the destination data, which arrives in
                            // DestDataXML by reference.
                            ReturnXml = searchObj.GetHierarchialData(SearchInput, ref DestDataXML);
                            if (ReturnXml == null) {
                                ReturnXml = PrepareTransferredDataXML(SrcDataXML, DestDataXML, out TransferredXML);
                            }
                        }
                    }
                }
            }

            return ReturnXml;
        }

        /// <summary>
        /// Same sequence as CREATE mode, but the source data goes to
        /// PrepareNLevelTransferredDataXML, and no mode is checked.
        /// </summary>
        public string GetNLevelTransferredDataXML(out string TransferredXML) {
            string SearchInput = null;
            string ReturnXml = null;
            string SrcDataXML = null;
            Search searchObj = null;

            TransferredXML = null;

            ReturnXml = PrepareSourceSearchInputXML(out SearchInput);
            if (ReturnXml == null) {
                searchObj = new Search();
                searchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                ReturnXml = searchObj.GetHierarchialData(SearchInput, ref SrcDataXML);
                if (ReturnXml == null) {
                    ReturnXml = PrepareNLevelTransferredDataXML(SrcDataXML, out TransferredXML);
                }
            }

            return ReturnXml;
        }

        /// <summary>
        /// Fetches the named configuration and caches it in xpConfigDoc. It first makes sure a
        /// session is usable, impersonating a user when needed. It then searches the
        /// DATATRANSFERCONFIG entity by DTCONFIGNAME, takes the CONFIGXML value and runs it through
        /// the tenant's PrepareDTConfiguration.xslt. An empty CONFIGXML leaves xpConfigDoc null. A
        /// non-null search result is thrown as an exception, after any impersonated session has
        /// been signed out.
        /// </summary>
        private void LoadConfigurationXML() {
            StringBuilder sb = null;
            string ReturnXml = null;
            string SearchInput = null;
            Welbeza.WebServices.ALSearchWS.Search searchObj = null;
            string InnerXML = null;

            XPathDocument xdDoc = null;
            XPathNavigator xnNav = null;
            XslCompiledTransform xslTran = null;
            MemoryStream xslStream = null;
            string xlsFilePath = null;
            bool isValidSession = false;
            bool isImpersonated = false;

            // Parse throws FormatException for non-numeric identity strings and
            // ArgumentNullException for null ones, before any service call is made.
            ulUserID = ulong.Parse(UserID);
            ulSessionID = ulong.Parse(SessionID);

            // The infrastructure client and its header are recreated on every load and kept in
            // fields, because ImpersonateUser reads and updates them.
            InfrastructureWSObj = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();

            Infra_RequestHeader = new Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader();

            Infra_RequestHeader.SessionID = ulSessionID;
            Infra_RequestHeader.UserID = ulUserID;
            Infra_RequestHeader.TenantName = TenantName;
            Infra_RequestHeader.Language = Language;
            InfrastructureWSObj.ALServiceHeaderValue = Infra_RequestHeader;
            // The URL comes from ALCommon.GetWebServiceURL, as it does for the search clients.
            InfrastructureWSObj.Url = ALCommon.GetWebServiceURL("ALInfrastructureWS");

            try {
                // An invalid session leads to impersonation. The flag follows ImpersonateUser's
                // result and is set only when that string is non-empty.
                ReturnXml = InfrastructureWSObj.IsSessionValid(ref isValidSession);
                if (!isValidSession) {
                    ReturnXml = ImpersonateUser();
                    if (!String.IsNullOrEmpty(ReturnXml)) {
                        isImpersonated = true;
                    }
                }
            } catch (Exception eX) {
                // When the session check throws, impersonation is tried if the message contains
                // WELBEZA_INVALID_SESSION or either parsed ID is zero; any other exception
                // propagates.
                if (eX.Message.Contains("WELBEZA_INVALID_SESSION") || ulUserID == 0 || ulSessionID == 0) {
                    ReturnXml = ImpersonateUser();
                    if (!String.IsNullOrEmpty(ReturnXml)) {
                        isImpersonated = true;
                    }
                } else {
                    throw eX;
                }
            }

            // The configuration search filters DTCONFIGNAME case-insensitively with
            // AUTHORIZATIONREQUIRED FALSE, and ConfigurationName is inserted as plain text. The
            // SESSIONINFO uses the identity as it stands after any impersonation.
            sb = new StringBuilder(50);
            sb.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>DATATRANSFERCONFIG</TARGETOBJECT>					     
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>					     
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
	                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>DTCONFIGID</FIELDNAME>
			                                                <ALIAS>DTCONFIGID</ALIAS>
		                                                </EXPRESSION>
                                                        <EXPRESSION>
			                                                <FIELDNAME>CONFIGXML</FIELDNAME>
			                                                <ALIAS>CONFIGXML</ALIAS>
		                                                </EXPRESSION>
	                                                </SELECTLIST>
	                                                <FILTERLIST>
		                                                <FILTER>
			                                                <EXPRESSION>DTCONFIGNAME</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
	                                                </FILTERLIST>
                                                </TARGETENTITY>
                                                <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                            </SEARCH>", ConfigurationName, Language, TenantName, UserID, SessionID);

            searchObj = new Welbeza.WebServices.ALSearchWS.Search();
            searchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
            // ReturnXml is overwritten here, so only this search's result decides whether an
            // exception is thrown at the end.
            ReturnXml = searchObj.GetHierarchialData(sb.ToString(), ref InnerXML);
            if (ReturnXml == null) {
                SearchInput = ALCommon.GetInnerValue(ref InnerXML, "<CONFIGXML>", "</CONFIGXML>");

                if (!String.IsNullOrEmpty(SearchInput)) {
                    xdDoc = new XPathDocument(XmlReader.Create(new StringReader(SearchInput), new XmlReaderSettings { XmlResolver = null }));
                    xnNav = xdDoc.CreateNavigator();
                    xnNav = xnNav.SelectSingleNode("DATATRANSFERCONFIGURATION");
                    // Each tenant has its own stylesheet, found under the tenant's folder inside
                    // the installation directory.
                    xlsFilePath = ALCommon.GetInstallationDir() + TenantName + "\\XSLT\\" + "PrepareDTConfiguration.xslt";
                    xslTran = new XslCompiledTransform();
                    xslTran.Load(xlsFilePath);
                    xslStream = new MemoryStream();
                    // The transform writes into a memory stream, which is rewound to position 0 so
                    // the XPathDocument reads it from the start. The stylesheet file is loaded
                    // again on every configuration load.
                    xslTran.Transform(xnNav, null, xslStream);

                    xslTran = null;
                    xnNav = null;
                    xdDoc = null;

                    xslStream.Position = 0;
                    // The cache is built from the XSLT output, so every later XPath into the
                    // configuration sees the transformed shape rather than the stored CONFIGXML.
                    xpConfigDoc = new XPathDocument(xslStream);
                }
            }

            // Sign-out happens before the error check, so an impersonated session is closed even
            // when the search returned an error string.
            if (isImpersonated) {
                InfrastructureWSObj.SignOut();
            }

            if (ReturnXml != null) {
                throw new Exception(ReturnXml);
            }
        }

        /// <summary>
        /// Opens a system connection and impersonates Admin on the tenant. It then either adopts
        /// the Admin identity or, when a different non-zero user was in use, looks up that user's
        /// login name under the Admin session and impersonates that user instead. Results go into
        /// ulUserID, ulSessionID, the UserID and SessionID properties and the infrastructure
        /// header. Returns null when every call succeeds, otherwise the result of the call that
        /// failed.
        /// </summary>
        private string ImpersonateUser() {
            string UserLoginXML = null;
            string sessionID = null;
            string systemUserName = null;
            string systemUserPwd = null;
            ulong ulNewSessionID = 0;
            ulong ulNewUserID = 0;
            string exceptionString = null;
            string LoginName = null;
            Welbeza.WebServices.ALSearchWS.Search searchObj = null;

            // Get the session id
            systemUserName = ALCommon.Encrypt(SystemUserName);
            systemUserPwd = ALCommon.Encrypt(SystemUserPwd);

            // SystemConnect returns a system session ID by reference, and that ID is used for both
            // ImpersonateUser calls.
            UserLoginXML = InfrastructureWSObj.SystemConnect(systemUserName, systemUserPwd, ref sessionID);
            if (UserLoginXML == null) {
                // On success, exceptionString carries the Admin user's details as XML, from which
                // USERID is read, and ulNewSessionID receives the Admin session.
                UserLoginXML = InfrastructureWSObj.ImpersonateUser("Admin", TenantName, sessionID, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", CallerIdentity, ref ulNewSessionID, ref exceptionString);

                if (UserLoginXML == null) {
                    // A non-numeric USERID makes Convert.ToUInt64 throw FormatException.
                    ulNewUserID = System.Convert.ToUInt64((ALCommon.GetInnerValue(ref exceptionString, "<USERID>", "</USERID>")));

                    // If the original user is 0, or equals the Admin user ID, the Admin identity
                    // is adopted. If the original user is 42 and the Admin user is 1, user 42's
                    // login name is looked up and that user is impersonated, which keeps UserID 42
                    // and replaces only SessionID.
                    if (ulUserID != 0 && ulUserID != ulNewUserID) {
                        StringBuilder sbSearchInput = null;
                        sbSearchInput = new StringBuilder(20);
                        // The lookup runs under the Admin identity and filters USERID by the
                        // original UserID string.
                        sbSearchInput.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                           <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>USERID</FIELDNAME>
                                                                    <ALIAS>USERID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>LOGINNAME</FIELDNAME>
                                                                    <ALIAS>LOGINNAME</ALIAS>
                                                                </EXPRESSION>
                                                           </SELECTLIST>
                                                           <FILTERLIST>
                                                                <FILTER>
                                                                    <EXPRESSION>USERID</EXPRESSION>
                                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                                </FILTER>
                                                           </FILTERLIST>
                                                        </TARGETENTITY>
                                                     </SEARCH>", TenantName, Language, ulNewUserID, ulNewSessionID, UserID);

                        searchObj = new Welbeza.WebServices.ALSearchWS.Search();
                        searchObj.Url = ALCommon.GetWebServiceURL("ALSearchWS");
                        UserLoginXML = searchObj.GetHierarchialData(sbSearchInput.ToString(), ref exceptionString);
                        // The header switches to the Admin session, so the SignOut call below is
                        // made with the Admin session in the header.
                        InfrastructureWSObj.ALServiceHeaderValue.UserID = ulNewUserID;
                        InfrastructureWSObj.ALServiceHeaderValue.SessionID = ulNewSessionID;

                        if (UserLoginXML == null) {
                            LoginName = ALCommon.GetInnerValue(ref exceptionString, "<LOGINNAME>", "</LOGINNAME>");

                            // This impersonation writes the original user's new session straight
                            // into ulSessionID.
                            UserLoginXML = InfrastructureWSObj.ImpersonateUser(LoginName, TenantName, sessionID, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", CallerIdentity, ref ulSessionID, ref exceptionString);
                            // ulUserID still holds the original user, so UserID keeps its value
                            // while SessionID takes the new session.
                            UserID = ulUserID.ToString();
                            SessionID = ulSessionID.ToString();
                            InfrastructureWSObj.SignOut();
                        }
                    } else {
                        ulUserID = ulNewUserID;
                        UserID = ulUserID.ToString();
                        ulSessionID = ulNewSessionID;
                        SessionID = ulSessionID.ToString();
                    }

                    // The header ends on whatever identity the instance now holds, whichever
                    // branch ran.
                    InfrastructureWSObj.ALServiceHeaderValue.UserID = ulUserID;
                    InfrastructureWSObj.ALServiceHeaderValue.SessionID = ulSessionID;
                }
            }

            return UserLoginXML;
        }

        #endregion Methods

        /// <summary>
        /// Only clears the cached configuration reference; it closes no service connection or
        /// session.
        /// </summary>
        ~DataTransfer() {
            xpConfigDoc = null;
        }
    }
}
