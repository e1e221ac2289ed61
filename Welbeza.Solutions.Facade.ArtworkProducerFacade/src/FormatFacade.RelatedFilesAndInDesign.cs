/*
 * Exports a format to a local download folder, and separately starts background jobs that create
 * InDesign formats, reporting progress of both through small files on disk. The export runs in
 * three stages, each with its own catch, and any failure sets Error and stops the later stages.
 * First it downloads each file named in the format XML. Then it searches for and downloads the DAM
 * assets of each graphic element through GetDamItems. Last it saves the edited XML and can zip the
 * folder. CreateInDesignFormat sets up a job folder named after a new GUID and queues
 * SubmitJobToFormatWatcher on the thread pool. Callers then poll the job's status.txt and
 * FormatID.txt through the static status methods.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALArtworkProducerWS;
using System.Web.Services;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Plugins.ManagedPlugInsWrapper;
using System.Data;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public partial class FormatFacade : BaseFacade
    {
        #region Methods
        /// <summary>
        /// Get all relate files in a format
        /// </summary>
        /// <param name="FormatID">Format ID</param>
        /// <param name="FileXML">XML containg all file details of a format</param>
        /// <returns>None</returns>
        public void GetAllFormatRelatedFiles(string RequestID, string FormatID, string FileXML,string DownloadPath,bool ZipRequired)
        {
            XPathDocument oXPathDocument = null;
            XmlDocument oFileXMLDoc = null;
            StringReader oStrReader = null;
            XmlNodeList oXMLNodeList = null;
            FileFacade objFileFacade = null;
            FileTransfer objFileTransfer = null;
            string sGetXML = null;
            StringBuilder oStrFinalXML = null;
            string sErrorMsg = null;
            string sFileID = null;
            string sFileTag = null;
            string sPath = null;
            string TargetFolderPath = null;
            string FormatName = null;
            try
            {
                
                // Both services are built from this facade's session values. FileFacade does the
                // first fetch of each file and FileTransfer copies it on to the local folder.
                objFileFacade = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFileTransfer = new FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);
                oStrReader = new StringReader(FileXML);
                oXPathDocument = new XPathDocument(oStrReader);
                oFileXMLDoc = new XmlDocument();
                oStrFinalXML = new StringBuilder();
                // The XmlDocument is the copy that gets edited and saved later as
                // Format_Import.xml. Malformed FileXML throws here and the first catch marks the
                // export as Error.
                oFileXMLDoc.LoadXml(FileXML);
                oXPathDocument.CreateNavigator();
                //Do not destroy below code
                oFileXMLDoc.SelectSingleNode("FORMATCOLLECTION/FORMAT/FILESYSTEM");
                // FORMATNAME must be present; if it is missing, InnerText is read on null and the
                // exception is caught as an export Error. The name is kept for the zip name built
                // in the last stage.
                FormatName = oFileXMLDoc.SelectSingleNode("FORMATCOLLECTION/FORMAT/FORMATNAME").InnerText;
                // EXPORTPATH is added under the root with a trailing backslash, so a DownloadPath
                // of "C:\Exp" is stored as "C:\Exp\" in the saved Format_Import.xml.
                XmlNode FormatCollection = oFileXMLDoc.SelectSingleNode("FORMATCOLLECTION");
                if (FormatCollection != null)
                {
                    XmlNode ExportPath = oFileXMLDoc.CreateElement("EXPORTPATH");
                    ExportPath.InnerText = DownloadPath + "\\";
                    FormatCollection.AppendChild(ExportPath);
                }
                //Fetch all file tags
                oXMLNodeList = oFileXMLDoc.SelectNodes("//FILE");
                // Counts every FILE node visited, including skipped ones. The status becomes
                // RetrivingLinkedFiles only when the count reaches exactly 3, so with fewer than
                // three FILE nodes that status is never reported.
                int i = 0;
                foreach (XmlNode FileNode in oXMLNodeList)
                {
                    sGetXML = FileNode.OuterXml;
                    // Only FILE elements that serialize with a bare "<FILE>" start tag are
                    // fetched; a FILE carrying any attribute starts with "<FILE " and is passed
                    // over.
                    if (sGetXML.StartsWith("<FILE>") == true)
                    {
                        // The tag is reset for each node so that one file's name cannot carry over
                        // to the next. DISPLAYNAME is preferred and NAME is used when it is absent
                        // or empty; the tag becomes the file name in the rewritten PATH.
                        sFileTag = null;
                        if (FileNode.SelectSingleNode("DISPLAYNAME") != null)
                        {
                            sFileTag = FileNode.SelectSingleNode("DISPLAYNAME").InnerXml;
                        }
                        if (String.IsNullOrEmpty(sFileTag) && FileNode.SelectSingleNode("NAME") != null)
                        {
                            sFileTag = FileNode.SelectSingleNode("NAME").InnerXml;
                        }

                        // Pulls the ObjectID out by string position. For
                        // "<FILE><OBJECTID>42</OBJECTID></FILE>", the open tag is at index 6 and
                        // the close tag at 18, which gives Substring(6, 12) = "<OBJECTID>42"; the
                        // Replace then leaves "42". If there is no OBJECTID, the index is -1,
                        // Substring throws, and the catch reports Error.
                        sFileID = sGetXML.Substring(sGetXML.LastIndexOf("<OBJECTID>"), sGetXML.IndexOf("</OBJECTID>") - sGetXML.IndexOf("<OBJECTID>"));
                        sFileID = sFileID.Replace("<OBJECTID>", "");

                        //Add FileRequired = Yes
                        sGetXML = sGetXML.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                        // Builds the request envelope, a FILESYSTEM element with the ObjectID
                        // attribute wrapping the FILE marked FileRequired="Yes". It is passed by
                        // ref, and the following steps read the service's reply from the same
                        // variable.
                        sGetXML = "<FILESYSTEM ObjectID=\"" + sFileID + "\">" + sGetXML + "</FILESYSTEM>";
                        oStrFinalXML.Append(sGetXML);
                        // A non-null return means failure. The raw message goes to the status
                        // file, the export is marked Error, and the method returns, so no later
                        // file, DAM item or zip is processed.
                        sErrorMsg = objFileFacade.GetFile(ref sGetXML);
                        if (sErrorMsg != null)
                        {
                            UpdateExportStatusXML(sErrorMsg);
                            UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                            sErrorMsg = ALSolutionCommon.PrepareErrorXML("Error while Format Files From OM to WebService");
                            ArtworkProducerWSobj.LogError("FormatFacade", sErrorMsg, ErrorType.FileOpsError, null, null);
                            return;
                        }
                        UpdateExportStatusXML("Successful In Getting Files From OM to WebService");

                        if (sErrorMsg == null)
                        {
                            UpdateExportStatusXML("Getting Files From WebService");
                            // The reply's PATH tags become SOURCEPATH so that FileTransfer.GetFile
                            // is given the fetched location as the source of its copy.
                            sGetXML = sGetXML.Replace("<PATH>", "<SOURCEPATH>");
                            sGetXML = sGetXML.Replace("</PATH>", "</SOURCEPATH>");
                            // Chooses the local folder. A FILE under a BINDER parent (the name is
                            // compared case-insensitively) goes to DownloadPath\FIELDNAME, or to
                            // DownloadPath\ADDITIONALFILES when FIELDNAME is missing or empty. Any
                            // other FILE goes straight into DownloadPath. For example, "C:\Exp"
                            // with FIELDNAME "Logos" gives "C:\Exp\Logos".
                            if (FileNode.ParentNode.Name.ToUpper() == "BINDER")
                            {
                                if (FileNode.SelectSingleNode("FIELDNAME") != null)
                                {
                                    if (!String.IsNullOrEmpty(FileNode.SelectSingleNode("FIELDNAME").InnerText))
                                    {
                                        string sFieldFolder = DownloadPath + "\\" + FileNode.SelectSingleNode("FIELDNAME").InnerText;
                                        // The field name comes from the XML, so the resolved
                                        // folder must stay under DownloadPath. For example,
                                        // FIELDNAME "..\Other" resolves to "C:\Other" and aborts
                                        // the export with Error.
                                        if (!IsWithinFolder(DownloadPath, sFieldFolder))
                                        {
                                            UpdateExportStatusXML("Invalid field name for binder file");
                                            UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                                            sErrorMsg = ALSolutionCommon.PrepareErrorXML("Invalid field name for binder file");
                                            ArtworkProducerWSobj.LogError("FormatFacade", sErrorMsg, ErrorType.FileOpsError, null, null);
                                            return;
                                        }
                                        objFileTransfer.GetFilePath = sFieldFolder;
                                    }
                                    else
                                    {
                                        objFileTransfer.GetFilePath = DownloadPath + "\\ADDITIONALFILES";
                                    }
                                }
                                else
                                {
                                    objFileTransfer.GetFilePath = DownloadPath + "\\ADDITIONALFILES";
                                }
                            }
                            else
                            {
                                objFileTransfer.GetFilePath = DownloadPath;
                            }
                            // The second stage copies the file into GetFilePath. On success the
                            // reply in sGetXML is read for DESTINATIONPATH.
                            sErrorMsg = objFileTransfer.GetFile(ref sGetXML);
                            if (sErrorMsg != null)
                            {
                                UpdateExportStatusXML(sErrorMsg);
                                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                                sErrorMsg = ALSolutionCommon.PrepareErrorXML("Error while Format Files From WebService to LocalMachine");
                                ArtworkProducerWSobj.LogError("FormatFacade", sErrorMsg, ErrorType.FileOpsError, null, null);
                                return;
                            }
                            UpdateExportStatusXML("Successful In Getting Files From WebService to Local Machine");
                            // The PATH of the in-memory FILE node is rewritten to the local copy,
                            // so Format_Import.xml points at downloaded files. For example,
                            // DESTINATIONPATH "C:\Exp\Logos" with tag "logo.png" gives
                            // "C:\Exp\Logos\logo.png".
                            sPath = ALCommon.GetInnerValue(ref sGetXML, "<DESTINATIONPATH>", "</DESTINATIONPATH>");
                            if (FileNode.SelectSingleNode("PATH") != null)
                            {
                                FileNode.SelectSingleNode("PATH").InnerText = sPath + "\\" + sFileTag;
                            }

                        }
                    }

                    i++;
                    if (i == 3)
                    {
                        UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.RetrivingLinkedFiles);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception in the file stage is written to the status file, logged and marked
                // Error, and the method returns before the DAM stage.
                string sMessage = null;
                sMessage = Ex.Message;
                UpdateExportStatusXML(sMessage);
                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, ErrorType.UnManagedCodeError, null, null);
                return;
            }
            // This point is reached only when every FILE was handled without an early return.
            UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.RetrivingDAMItems);
            try
            {
                // The trailing "//" selects GRAPHICELEMENT nodes at any depth below
                // ELEMENTGROUP_GRAPHICELEMENT, not only its direct children.
                sGetXML = "FORMATCOLLECTION/FORMAT/FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_GRAPHICELEMENT//GRAPHICELEMENT";
                oXMLNodeList = oFileXMLDoc.SelectNodes(sGetXML);
                UpdateExportStatusXML("Searching For DAM ITEMS ...");
                foreach (XmlNode ElementNode in oXMLNodeList)
                {
                    // Reset for each element so that values from the previous graphic element are
                    // not reused when a tag is missing.
                    TargetFolderPath = null;
                    string GraphicTagName = null;
                    string GraphicElementID = null;
                    string VirtualElementID = null;
                    StringBuilder SearchXML = null;
                    string SearchResult = null;

                    SearchXML = new StringBuilder();
                    if (ElementNode.SelectSingleNode("GRAPHICTAGNAME") != null)
                    {
                        // The tag is read twice. InnerXml keeps entity escapes for the search
                        // value, while InnerText is unescaped for the folder name. For example, a
                        // tag stored as "A&amp;B" yields "A&amp;B" and "A&B".
                        GraphicTagName = ElementNode.SelectSingleNode("GRAPHICTAGNAME").InnerXml;
                        TargetFolderPath = ElementNode.SelectSingleNode("GRAPHICTAGNAME").InnerText;
                    }
                    if (ElementNode.SelectSingleNode("GRAPHICELEMENTID") != null)
                    {
                        GraphicElementID = ElementNode.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                        // The section name searched for is tag + "_" + ID, with backslashes turned
                        // into underscores. For example, tag "Logos\Main" and ID "17" give
                        // "Logos_Main_17". Without GRAPHICELEMENTID the value stays null and the
                        // filter value is formatted empty.
                        VirtualElementID = GraphicTagName + "_" + GraphicElementID;
                        VirtualElementID = VirtualElementID.Replace('\\', '_');
                    }
                    // Asks for the SECTION whose NAME equals the virtual ID, ignoring case, along
                    // with its assets not marked deleted, their current revision and that
                    // revision's renditions. GetDamItems walks the result along these same
                    // relationship names, so the two must change together. Placeholder {3} is the
                    // virtual ID and {4} is the session.
                    SearchXML.AppendFormat(@"
                                      <SEARCH>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'></SESSIONINFO>
                                            <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
			                                                <EXPRESSION>NAME</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
			                                                <FILTERID>1</FILTERID>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
		                                                </FILTER>
	                                                </FILTERLIST>
                                                 <RELATIONSHIP NAME='SECTION_DIGITALASSET'> 
                                                     <FILTERLIST>
                                                        <FILTER>
			                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
			                                                <FILTERID>1</FILTERID>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
		                                                </FILTER>
	                                                </FILTERLIST>                                                                                                               
                                                     <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>
                                                    <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                              </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>                                               
                                       ", CurrentLanguage, TenantName, UserID, VirtualElementID, SessionID);
                    SearchResult = null;
                    // A new search object is made for each element. A non-null return is a failure
                    // and ends the whole export with Error before any files for this element are
                    // downloaded.
                    var objSearch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                    sErrorMsg = objSearch.GetHierarchialData(SearchXML.ToString(), ref SearchResult);
                    if (sErrorMsg != null)
                    {
                        UpdateExportStatusXML(sErrorMsg);
                        UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                        sErrorMsg = ALSolutionCommon.PrepareErrorXML("Searching for DAM items with GetHierarchicalData returned ERROR");
                        ArtworkProducerWSobj.LogError("FormatFacade", sErrorMsg, ErrorType.FileOpsError, null, null);
                        return;
                    }
                    UpdateExportStatusXML("Searching For DAM Items Complete.");
                    objSearch = null;

                    // Each graphic element gets its own folder, DownloadPath\cleaned tag name.
                    // CreateDirectory does nothing if the folder already exists, so elements
                    // sharing a tag share a folder.
                    StringBuilder ExportPath = new StringBuilder();
                    TargetFolderPath = ReplaceSpecialChars_InvalidOnFileSystem(TargetFolderPath);
                    ExportPath.AppendFormat(@"{0}\{1}", DownloadPath, TargetFolderPath);
                    Directory.CreateDirectory(ExportPath.ToString());
                    UpdateExportStatusXML("Getting DAM Items");
                    // The raw search result is kept beside the downloaded renditions as
                    // AssetDetails.xml. It is written before GetDamItems runs, so it is present
                    // even if a download fails.
                    File.WriteAllText(ExportPath + @"\AssetDetails.xml", SearchResult);

                    // GetDamItems has already written the status, logged and set Error on failure,
                    // so here the method only sets Error again and returns, skipping the zip
                    // stage.
                    sErrorMsg = GetDamItems(RequestID, FormatID, SearchResult, ExportPath.ToString());
                    
                    if (sErrorMsg != null)
                    {
                        UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                        return;
                    }
                }
                
              
              
            }
             catch (Exception Ex)
            {
                // Exceptions in the DAM stage, including malformed search results thrown from
                // GetDamItems before its own try, end the export here with Error.
                string sMessage = null;
                sMessage = Ex.Message;
                UpdateExportStatusXML(sMessage);
                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, ErrorType.UnManagedCodeError, null, null);
                return;
            }
            try
            {

                // The Replace calls turn spaces, '#', ';' and '+' into '_' for use in the zip
                // name. For example, "Spring Sale #2" becomes "Spring_Sale__2".
                FormatName = ReplaceSpecialChars_InvalidOnFileSystem(FormatName);
                FormatName = FormatName.Replace(" ", "_");
                FormatName = FormatName.Replace("#", "_");
                FormatName = FormatName.Replace(";", "_");
                FormatName = FormatName.Replace("+", "_"); 
                // The edited format XML, with EXPORTPATH and local PATHs, is written into
                // DownloadPath before PrepareZip runs over that folder.
                oFileXMLDoc.Save(DownloadPath + "\\" + "Format_Import.xml");
                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.PreparingZip);
                if (ZipRequired == true)
                {
                    // The zip is named cleanedName_FormatID. For example, "Spring_Sale__2" and
                    // FormatID "12" give "Spring_Sale__2_12.zip", which is recorded in
                    // ZipName.txt.
                    TargetFolderPath = FormatName + "_" + FormatID;
                    File.WriteAllText(DownloadPath + "\\ZipName.txt", TargetFolderPath + ".zip");
                    sErrorMsg = PrepareZip(DownloadPath, DownloadPath, TargetFolderPath);
                    if (sErrorMsg != null)
                    {
                        UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                        return;
                    }
                }
                // Done is set only when no zip was requested or PrepareZip returned null.
                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Done);

            }
            catch (Exception Ex)
            {
                // Exceptions while saving or zipping are reported as Error. There is no return
                // here because the method ends next.
                string sMessage = null;
                sMessage = Ex.Message;
                UpdateExportStatusXML(sMessage);
                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, ErrorType.UnManagedCodeError, null, null);

            }
            
        }


        /// <summary>
        /// Downloads every FILE of every asset rendition in a DAM search result into Path, using
        /// the same two-stage fetch as the format files. It returns null on success, including when
        /// there are no renditions. It returns the PrepareErrorXML text when a stage fails and
        /// "ERROR" on an exception, having already updated status and log in each case.
        /// </summary>
        public string GetDamItems(string RequestID, string FormatID, string DamXml, string Path)
        {
            XPathDocument oXPathDocument = null;
            XmlDocument oFileXMLDoc = null;
            StringReader oStrReader = null;
            XPathNavigator Navigator = null;
            XPathNodeIterator Datanodes = null;
            XPathNodeIterator FileNode = null;
            FileFacade objFileFacade = null;
            FileTransfer objFileTransfer = null;
            string sGetXML = null;
            StringBuilder oStrFinalXML = null;
            string sFileID = null;
            string sErrorMsg = null;

            objFileFacade = new FileFacade(SessionID, UserID, TenantName, CurrentLanguage);
            objFileTransfer = new FileTransfer(SessionID, UserID, TenantName, CurrentLanguage);
            oStrReader = new StringReader(DamXml);
            // XPathDocument parses DamXml here, outside the try, so a malformed result throws to
            // the caller rather than returning "ERROR".
            oXPathDocument = new XPathDocument(oStrReader);
            oFileXMLDoc = new XmlDocument();
            oStrFinalXML = new StringBuilder();

            try
            {
                oFileXMLDoc.LoadXml(DamXml);
                oXPathDocument.CreateNavigator();

                Navigator = oXPathDocument.CreateNavigator();

                // The path mirrors the relationships requested in the search XML built by
                // GetAllFormatRelatedFiles.
                Datanodes = Navigator.Select("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION");
                if (Datanodes.Count > 0)
                {
                    while (Datanodes.MoveNext()) // Asset Rendition Nodes
                    {
                        
                        // Only FILE elements directly under each rendition's FILESYSTEM are
                        // fetched.
                        FileNode = Datanodes.Current.Select("FILESYSTEM/FILE");
                        

                        while (FileNode.MoveNext()) // File Nodes
                        {
                            
                            sGetXML = FileNode.Current.OuterXml;
                            // As with format files, a FILE written with attributes is skipped, and
                            // the ObjectID is cut out by string position.
                            if (sGetXML.StartsWith("<FILE>") == true)
                            {

                                sFileID = sGetXML.Substring(sGetXML.LastIndexOf("<OBJECTID>"), sGetXML.IndexOf("</OBJECTID>") - sGetXML.IndexOf("<OBJECTID>"));
                                sFileID = sFileID.Replace("<OBJECTID>", "");

                                //Add FileRequired = Yes
                                sGetXML = sGetXML.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                                sGetXML = "<FILESYSTEM ObjectID=\"" + sFileID + "\">" + sGetXML + "</FILESYSTEM>";
                                oStrFinalXML.Append(sGetXML);
                                sErrorMsg = objFileFacade.GetFile(ref sGetXML);
                                if (sErrorMsg != null)
                                {
                                    UpdateExportStatusXML(sErrorMsg);
                                    UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                                    sErrorMsg = ALSolutionCommon.PrepareErrorXML("Error while Format Files From OM to WebService");
                                    ArtworkProducerWSobj.LogError("FormatFacade", sErrorMsg, ErrorType.FileOpsError, null, null);
                                    return sErrorMsg;
                                }
                                string strSuccessMessage = null;
                                strSuccessMessage = "Successful In Getting DAM Items From OM to WebService";
                                UpdateExportStatusXML(strSuccessMessage);
                                if (sErrorMsg == null)
                                {
                                    sGetXML = sGetXML.Replace("<PATH>", "<SOURCEPATH>");
                                    sGetXML = sGetXML.Replace("</PATH>", "</SOURCEPATH>");
                                    
                                    // Every rendition file goes into the single folder passed in;
                                    // there are no per-binder subfolders here.
                                    objFileTransfer.GetFilePath = Path;
                                    
                                    sErrorMsg = objFileTransfer.GetFile(ref sGetXML);
                                    if (sErrorMsg != null)
                                    {
                                        UpdateExportStatusXML(sErrorMsg);
                                        UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                                        sErrorMsg = ALSolutionCommon.PrepareErrorXML("Error while Format Files From WebService to LocalMachine");
                                        ArtworkProducerWSobj.LogError("FormatFacade", sErrorMsg, ErrorType.FileOpsError, null, null);
                                        return sErrorMsg;
                                    }
                                    UpdateExportStatusXML("Successful In Getting DAM Items From WebService to Local Machine");
                                    // "DONE" is written after each file and is overwritten by the
                                    // next status message.
                                    UpdateExportStatusXML("DONE");
                                }
                            }

                        } // File Nodes End
                    } // Data Nodes End
                }
                return null;
            }
            catch (Exception Ex)
            {
                string sMessage = null;
                sMessage = Ex.Message;
                UpdateExportStatusXML(sMessage);
                UpdateExportFormatStatus(RequestID, FormatID, FormatExportStatus.Error);
                ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, ErrorType.UnManagedCodeError, null, null);
                return "ERROR";
            }


        }
        /// <summary>
        /// Replaces ExportStatus.xml in the session temp folder with a single EXPORTSTATUS element
        /// holding FStatus, so the file only ever holds the latest message. Write failures are
        /// logged and not thrown, so progress reporting cannot abort an export.
        /// </summary>
        public void UpdateExportStatusXML(string FStatus)
        {
            StringBuilder oStatus = null;

            try
            {
                oStatus = new StringBuilder();
                oStatus.AppendFormat(@"<FORMATEXPORTSTATUS>
                                    <EXPORTSTATUS>{0}</EXPORTSTATUS>
                                    </FORMATEXPORTSTATUS>", FStatus);
                File.WriteAllText(ALSolutionCommon.GetTempPath(SessionID) + @"\ExportStatus.xml", oStatus.ToString());

            }
            catch (Exception Ex)
            {
                ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, ErrorType.UnManagedCodeError, null, null);
            }
        }

        /// <summary>
        /// Both paths are made absolute and given exactly one trailing backslash before a
        /// case-insensitive prefix test. The trailing separator stops "C:\Exp2\" from matching base
        /// "C:\Exp\". A candidate equal to the base returns true, and "C:\Exp\..\Other" resolves to
        /// "C:\Other\" and returns false.
        /// </summary>
        private static bool IsWithinFolder(string BaseFolder, string CandidatePath)
        {
            string sBase = Path.GetFullPath(BaseFolder + "\\").TrimEnd('\\') + "\\";
            string sCandidate = Path.GetFullPath(CandidatePath).TrimEnd('\\') + "\\";
            return sCandidate.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks up to the root first, then creates each missing folder on the way back down, so
        /// ancestors exist before their children.
        /// </summary>
        private void CreateDirectory(DirectoryInfo oDirInfo)
        {
            if (oDirInfo.Parent != null)
            {
                CreateDirectory(oDirInfo.Parent);
            }
            if (!oDirInfo.Exists)
            {
                oDirInfo.Create();
            }
        }


        #region Creating Indesign Format
        // Helper Function : Prepare NTFS Hierarchy and Directory
        // Params[0] : NTFS Hierarchy String
        // Params[1] : Zip Path
        // Params[2] : Format Details XML ( Fetched,Modified in IndesignExtension CSharp Code )
        // Params[3] : RequestID
        // Params[4] : Job Path

        // Format Watcher will do the following :
        // Open Zip
        // Unzip it to a temporary folder
        // Move all files to the Spec XMl Path
        // Create FormatDetails.XML with Format Details XML given
        #region Common Properties
        public enum CreateIndesignFormatStatus
        {
            /// <summary>
            /// Members start at 1. status.txt stores the member name via ToString and
            /// Get_CreateInDesignFormatJobStatus matches those exact names, so renaming a member
            /// breaks status reading.
            /// </summary>
            UnzippingFormatFile =1,
            ValidatingJob,
            CreatingFormat,
            Done,
            Error
        }
        #endregion
        #region Common Methods
        /// <summary>
        /// Returns a new GUID at once and leaves the unzip and move to a thread-pool worker.
        /// Callers poll Get_CreateInDesignFormatJobStatus and GetFormatID with that GUID. The
        /// format name is decoded and reduced to letters, digits and '_' before the destination
        /// folder is made. The order of oParams must match the indexes 0–4 read by
        /// SubmitJobToFormatWatcher.
        /// </summary>
        public string CreateInDesignFormat(string ZipFilePath,string CampaignID,String DesignID,string FormatDetailsXML)
        {
            string FormatName = ALCommon.GetInnerValue(ref FormatDetailsXML, "<FORMATNAME>", "</FORMATNAME>");
            FormatName = ALSpecialCharHandling.DecodeSpecialCharacters(FormatName);
            ReplaceSpecialCharacters(ref FormatName);
            string strNTFSHierarchy = CreateNTFSHierarchy(CampaignID, DesignID, FormatName);
            ArrayList oParams = new ArrayList(5);
            string strRequestID = Guid.NewGuid().ToString();
            oParams.Add(strNTFSHierarchy);
            oParams.Add(ZipFilePath);
            oParams.Add(FormatDetailsXML);
            oParams.Add(strRequestID);
            string strJobPath = PrepareJobPath_CreateInDesignFormat(strRequestID);
            oParams.Add(strJobPath);
            // The job folder must exist before status.txt and RequestID.txt are written, because
            // WriteAllText does not create folders.
            Directory.CreateDirectory(strJobPath);
            Update_CreateInDesignFormatJobStatus(strRequestID, CreateIndesignFormatStatus.UnzippingFormatFile,null);
            // The job path already ends in a backslash, so this writes
            // <temp>\<GUID>\RequestID.txt. Files without the _INFO.XML suffix are moved out by the
            // worker's first pass, so this file goes to the destination.
            File.WriteAllText(strJobPath + "RequestID.txt", strRequestID);
            // The identity is captured on the calling thread so that the worker can impersonate it
            // while touching the job and destination folders.
            OrgIdentity = WindowsIdentity.GetCurrent();
            ThreadPool.QueueUserWorkItem(new WaitCallback(SubmitJobToFormatWatcher),oParams);
            return strRequestID;
        }

        private string CreateNTFSHierarchy(string CampaignID,string DesignID,string FormatName)
        {
            XPathDocument oXPathDoc = new XPathDocument(ALCommon.GetTenantXMLPath(TenantName));
            XPathNavigator oMountPointNode = oXPathDoc.CreateNavigator().SelectSingleNode("/CONFIGURATION/ARTWORKPRODUCER/FORMATWATCHERCONFIGURATION/FORMATWATCHERMOUNTPOINT");
            string sMountPoint = oMountPointNode.Value;
            StringBuilder oNTFSHierarchy = new StringBuilder(80);
            oNTFSHierarchy.Append(sMountPoint);
            Directory.Exists(oNTFSHierarchy.ToString());
            oNTFSHierarchy.AppendFormat(@"\ThroughUI\{3}\{0}\{1}\{2}",CampaignID,DesignID,FormatName,UserID);
            string strFinalNTFS = oNTFSHierarchy.ToString();
            // If the folder already exists, "_" plus a generated unique number is appended, so
            // each job gets a folder of its own.
            if (Directory.Exists(strFinalNTFS) == true)
            {
                UInt64 iUniqueID = 0;
                ALCommon.GenerateUniqueID(ref iUniqueID);
                strFinalNTFS = strFinalNTFS + "_" + iUniqueID;
            }
            Directory.CreateDirectory(strFinalNTFS);
            return strFinalNTFS;
        }

        /// <summary>
        /// Runs on a pool thread under the captured identity and moves the unzipped files in two
        /// passes, with FormatDetails.xml written between them. An exception is only logged and
        /// status.txt is not changed here. The finally always undoes the impersonation.
        /// </summary>
        private void SubmitJobToFormatWatcher(Object Params)
        {
            WindowsImpersonationContext oImpersonatedUser = null;
            try
            {
                Thread.CurrentPrincipal = new WindowsPrincipal(OrgIdentity);
                oImpersonatedUser = OrgIdentity.Impersonate();
                ArrayList p = (ArrayList)Params;
                string strDestDirPath = (string)p[0];
                string strZipPath = (string)p[1];
                string strFormatInfo = (string)p[2];
                string strRequestID = (string)p[3];
                string strOriginalJobPath = (string)p[4];
                ZipWrapper objZip = new ZipWrapper();
                string sStatus = objZip.UncompressZipFile(strZipPath, strOriginalJobPath);
                //Move files to Destination
                DirectoryInfo oZipTempFolder = new DirectoryInfo(strOriginalJobPath);
                // GetFiles lists only top-level files, so folders unpacked from the zip stay in
                // the job folder.
                FileInfo[] oFiles = oZipTempFolder.GetFiles();
                foreach (FileInfo oFile in oFiles)
                {
                    // The first pass holds back *_INFO.XML files (case-insensitive) and
                    // status.txt. For a zip with a.indd and A_INFO.xml, it moves a.indd and
                    // RequestID.txt.
                    if (oFile.Name.EndsWith("_INFO.XML", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    if (oFile.Name == "status.txt")
                    {
                        continue;
                    }
                    File.Move(oFile.FullName, strDestDirPath + "\\" + oFile.Name);
                }
                File.WriteAllText(strDestDirPath + "\\" + "FormatDetails.xml", strFormatInfo);
                oFiles = oZipTempFolder.GetFiles();
                // What remains is status.txt plus the held-back INFO files, so fewer than two
                // means the zip had no INFO file and the job is marked Error.
                if (oFiles.Length < 2)
                {
                    Update_CreateInDesignFormatJobStatus(strRequestID, CreateIndesignFormatStatus.Error,null);
                    return;    
                }
                // INFO files are moved last, so the destination already holds FormatDetails.xml
                // when they arrive. status.txt stays behind so polling keeps working.
                foreach (FileInfo oFile in oFiles)
                {
                    if (oFile.Name == "status.txt")
                    {
                        continue;
                    }
                    File.Move(oFile.FullName, strDestDirPath + "\\" + oFile.Name);
                }
            }
            catch (Exception Ex)
            {
                ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, ErrorType.UnManagedCodeError, null, null);
            }
            finally
            {
                if (oImpersonatedUser != null)
                {
                    oImpersonatedUser.Undo();
                }
            }
        
        }

        /// <summary>
        /// Reads LOGINNAME from the cached user file DataFolder\UserID.xml when it exists.
        /// Otherwise it searches the USER entity by USERID through the search web service and
        /// stores that call's return in ErrorXML.
        /// </summary>
        private string GetUserName(string UserID)
        {
            string strUserInfo = null;
            StringBuilder strUserFilePath = new StringBuilder(30);
            strUserFilePath.AppendFormat("{0}{1}.xml", ALSolutionCommon.GetDataFolderPath(TenantName, UserID), UserID);
            string sUserFile = strUserFilePath.ToString();
            if (File.Exists(sUserFile) == true)
            {
                strUserInfo = File.ReadAllText(sUserFile);
                return ALCommon.GetInnerValue(ref strUserInfo, "<LOGINNAME>", "</LOGINNAME>");
            }
            else
            {
                StringBuilder strSearchXML = new StringBuilder(80);
                strSearchXML.AppendFormat(@" <SEARCH>
                                        <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{3}'></SESSIONINFO>
                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
	                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
	                                                <EXPRESSION>USERID</EXPRESSION>
	                                                <OPERATOR>EQUALTO</OPERATOR>
	                                                <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
	                                                <FILTERID>1</FILTERID>
	                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>LOGINNAME</FIELDNAME>
                                                    <ALIAS>LOGINNAME</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                        </TARGETENTITY>
                                    </SEARCH>", CurrentLanguage, TenantName, UserID, SessionID);
                var objSearch = new WebServices.ALSearchWS.Search() { Url = ALCommon.GetWebServiceURL("ALSearchWS") };
                ErrorXML = objSearch.GetHierarchialData(strSearchXML.ToString(), ref strUserInfo);
                return ALCommon.GetInnerValue(ref strUserInfo, "<LOGINNAME>", "</LOGINNAME>");
            }
        }

        /// <summary>
        /// Both the writers and the readers build paths through this method, so they always agree.
        /// The trailing backslash lets callers append a file name directly, as in "status.txt".
        /// </summary>
        private static string PrepareJobPath_CreateInDesignFormat(string RequestID)
        {
            return ALCommon.GetTempPath() + "\\" + RequestID + "\\";
        }
       #endregion
        
        #endregion
        #region Get Create InDesign Job Status Methods
        
        /// <summary>
        /// Overwrites status.txt with the enum member name. FormatID.txt is written only when
        /// FormatID is non-null, which is what GetFormatID looks for.
        /// </summary>
        public static void Update_CreateInDesignFormatJobStatus(string RequestID, CreateIndesignFormatStatus oStatus,string FormatID)
        {
            string strJobPath = PrepareJobPath_CreateInDesignFormat(RequestID);
            File.WriteAllText(strJobPath + "status.txt", oStatus.ToString());
            if (FormatID != null)
            {
                File.WriteAllText(strJobPath + "FormatID.txt", FormatID);
            }
        }
        /// <summary>
        /// A missing status.txt, or any text that is not exactly one of the five names
        /// (case-sensitive, with no extra whitespace), reads as Error.
        /// </summary>
        public static CreateIndesignFormatStatus Get_CreateInDesignFormatJobStatus(string RequestID)
        {
            string sStatusValue = PrepareJobPath_CreateInDesignFormat(RequestID) + "status.txt";
            if (File.Exists(sStatusValue) == false)
            {
                return CreateIndesignFormatStatus.Error;
            }
            string status = File.ReadAllText(sStatusValue);
            switch(status)
{
                case "UnzippingFormatFile":
		            return CreateIndesignFormatStatus.UnzippingFormatFile;
                case "CreatingFormat":
                    return CreateIndesignFormatStatus.CreatingFormat;
                case "Done":
                    return CreateIndesignFormatStatus.Done;
                case "Error":
                    return CreateIndesignFormatStatus.Error;
                case "ValidatingJob":
                    return CreateIndesignFormatStatus.ValidatingJob;
}
            return CreateIndesignFormatStatus.Error;
        }

        /// <summary>
        /// Returns null until a status update has supplied a FormatID for this request.
        /// </summary>
        public static string GetFormatID(string RequestID)
        {
            string strFormatID = PrepareJobPath_CreateInDesignFormat(RequestID) + "FormatID.txt";
            if(File.Exists(strFormatID) == true)
            {
                return File.ReadAllText(strFormatID);
            }
            return null;
        }

        #endregion
        #region Helper Methods
        /// <summary>
        /// Keeps only the ASCII letters and digits and replaces every other character, including
        /// spaces and accented letters, with '_', so the length stays the same. For example, "Box
        /// A-1é" becomes "Box_A_1_". An empty string stays empty, and null throws on Length.
        /// </summary>
        public static void ReplaceSpecialCharacters(ref string InputString)
        {
            string strProcessedFormatName = "";
            for (int i = 0; i < InputString.Length; ++i)
            {
                if ((InputString[i] >= 'a' && InputString[i] <= 'z') || (InputString[i] >= 'A' && InputString[i] <= 'Z') || (InputString[i] >= '0' && InputString[i] <= '9'))
                { 
                    strProcessedFormatName += InputString[i];
                }
                else
                {
                    strProcessedFormatName += "_";
                }
            }
            InputString = strProcessedFormatName.ToString();
        }
        #endregion

        #region Download Format
        #region Common Properties
        /// <summary>
        /// Values run 1 to 7 in export order. GetAllFormatRelatedFiles sets RetrivingLinkedFiles,
        /// RetrivingDAMItems, PreparingZip and then Done, or Error at any stage.
        /// </summary>
        public enum FormatExportStatus { RetrivingFormatInfo=1, RetrivingFormatFiles, RetrivingLinkedFiles,RetrivingDAMItems, PreparingZip,Done, Error };

        
        #endregion
        #endregion Download Format
        #region Import Format
        #region Common Properties
        /// <summary>
        /// Values run from 1 (UnzippingFormatFile) to 6 (InvalidZip).
        /// </summary>
        public enum FormatImportStatus { UnzippingFormatFile=1, CreatingFormat, CreatingElements, Done, Error, InvalidZip }
        #endregion
        #endregion Import Format
        #region Download Text Format

        #region Common Properties
        /// <summary>
        /// The explicit numbers give each member the same value as its namesake in
        /// FormatExportStatus: RetrivingFormatFiles=2, RetrivingLinkedFiles=3, PreparingZip=5,
        /// Done=6 and Error=7.
        /// </summary>
        public enum FormatDownloadStatus { RetrivingFormatFiles = 2, RetrivingLinkedFiles, PreparingZip = 5, Done, Error };
        #endregion
        #endregion Download Text Format  
        #endregion Methods
    }
}
