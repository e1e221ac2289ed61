/*
 * Handles file staging and status tracking for format download, export and import jobs, and
 * imports a format from a zip file or a folder. Each job records its progress as an enum member
 * name in a status.txt file inside a per-request folder under the tenant's download path. The
 * Update methods overwrite that file, and the Get methods read it back, falling back to the first
 * stage when the file is missing or unrecognised. ProcessImportFormatRequest unpacks or copies the
 * source, reads Format_Import.xml, points its paths at the local folder, then creates the format
 * and its artwork pages, updating status along the way. CreateCampaign and CreateDesign search by
 * name and create the entity only when the search returns no id. GetFile fetches each matching
 * file through a retrieval service and falls back to file transfer when that returns nothing.
 */
#region NameSpaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using System.Xml.XPath;
using System.Security.Principal;
using System.Runtime.InteropServices;

using Excel=Microsoft.Office.Interop.Excel;

using Welbeza;
using Welbeza.WebServices;
using Welbeza.Services.Plugins;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.TMSFacade;
using Welbeza.Services.Plugins.ManagedPlugInsWrapper;
#endregion NameSpaces
namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public partial class FormatFacade : BaseFacade
    {
        #region GetFile
        /// <summary>
        /// This method Retrieves the file, if file is present in XML
        /// </summary>
        /// <param name="FileXML">XML Input</param>
        /// <param name="FieldName">Field on which the action should be performed</param>
        /// <param name="DownloadPath">Path to Download</param>
        private void GetFile(string FileXML, string FieldName, string DownloadPath)
        {
            FileRetrival objFileRetrival = null;
            FileTransferInfrastructure objFileTransfer = null;
            string ResultXML = null;
            string strSearchResultsXml = null;
            XPathDocument objXPathDoc = null;
            StringReader objStrReader = null;
            XPathNavigator xPathNavigator = null;
            XPathNavigator xPathRootNavigator = null;
            XPathNodeIterator objSearchIterator = null;
            string strobjID = null;

            // Both service objects are built from the same session, user, tenant and language
            // values, so the fetch and its fallback run under one session context.
            objFileRetrival = new FileRetrival(SessionID.ToString(), UserID.ToString(), TenantName, CurrentLanguage);
            objFileTransfer = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, CurrentLanguage);

            objStrReader = new StringReader(FileXML);
            objXPathDoc = new XPathDocument(objStrReader);
            xPathRootNavigator = objXPathDoc.CreateNavigator();
            // Selects every FIELDNAME element anywhere in the document whose text equals
            // FieldName. The value is concatenated into the XPath expression as it is, so a quote
            // inside FieldName changes the expression.
            objSearchIterator = xPathRootNavigator.Select("//FIELDNAME[text()='" + FieldName + "']");
            // Count evaluates the whole selection up front. With no match the method simply
            // returns, having fetched nothing.
            if (objSearchIterator.Count > 0)
            {
                while (objSearchIterator.MoveNext())
                {
                    xPathNavigator = objSearchIterator.Current;
                    // Moving to the parent makes OuterXml cover the whole enclosing element, so
                    // its OBJECTID and PATH children are included.
                    xPathNavigator.MoveToParent();
                    strSearchResultsXml = xPathNavigator.OuterXml;
                    // Only parents whose markup begins exactly with "<FILE>", with no attributes,
                    // are fetched. Every other parent of a matching FIELDNAME is skipped.
                    if (strSearchResultsXml.StartsWith("<FILE>"))
                    {
                        // Measures the length between the first opening and first closing OBJECTID
                        // tags. For "<FILE><OBJECTID>42</OBJECTID>…" the opening tag is at 6 and
                        // the closing tag at 18, so the substring is 12 characters,
                        // "<OBJECTID>42". The next line then strips the tag to leave "42".
                        strobjID = strSearchResultsXml.Substring(strSearchResultsXml.LastIndexOf("<OBJECTID>"), strSearchResultsXml.IndexOf("</OBJECTID>") - strSearchResultsXml.IndexOf("<OBJECTID>"));
                        strobjID = strobjID.Replace("<OBJECTID>", "");
                        // Every "<FILE>" occurrence in the fragment gains FileRequired="Yes". The
                        // fragment is then wrapped in a FILESYSTEM element that carries the object
                        // id, which is the shape passed to both fetch calls.
                        strSearchResultsXml = strSearchResultsXml.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");
                        strSearchResultsXml = "<FILESYSTEM ObjectID=\"" + strobjID + "\">" + strSearchResultsXml + "</FILESYSTEM>";
                        // The catch rethrows unchanged, so a failed retrieval ends the loop and
                        // reaches the caller. Later matches are not attempted.
                        try
                        {
                            ResultXML = objFileRetrival.GetFile(ref strSearchResultsXml);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        // A null result from retrieval triggers the file-transfer route. The
                        // fragment is passed by ref, so it holds whatever the first call left in
                        // it before PATH is renamed to SOURCEPATH.
                        if (ResultXML == null)
                        {
                            strSearchResultsXml = strSearchResultsXml.Replace("<PATH>", "<SOURCEPATH>");
                            strSearchResultsXml = strSearchResultsXml.Replace("</PATH>", "</SOURCEPATH>");
                            // The caller's DownloadPath is set as the target folder on the
                            // transfer object before each fallback fetch.
                            objFileTransfer.GetFilePath = DownloadPath;
                            ResultXML = objFileTransfer.GetFile(ref strSearchResultsXml);
                        }
                    }
                }
            }
        }
        #endregion GetFile

        #region "UpdateDownloadFormatStatus"
        /// <summary>
        /// This method Update the status of the Download Format process
        /// </summary>
        /// <param name="RequestID">Request ID for downloading the format</param>
        /// <param name="status">Status of the process</param>
        private void UpdateDownloadFormatStatus(string RequestID, string FormatID, FormatDownloadStatus status)
        {
            string StatusFile = null;
            // The folder path comes from PrepareDownloadFolder with false as its second argument.
            // The status text is then written into status.txt there.
            StatusFile = PrepareDownloadFolder(RequestID, false);
            // WriteAllText replaces the whole file, so it only ever holds the latest stage. The
            // text is the enum member name, which GetDownloadFormatStatus compares literally.
            System.IO.File.WriteAllText(StatusFile + "\\status.txt", status.ToString());
        }
        #endregion "UpdateDownloadFormatStatus"

        #region "GetDownloadFormatStatus"
        /// <summary>
        /// This method Retrieves the status of the DownloadFormat process
        /// </summary>
        /// <param name="RequestID">Request ID for Downloading the format</param>
        /// <returns>Status of the process</returns>
        private FormatDownloadStatus GetDownloadFormatStatus(string RequestID, string FormatID)
        {
            string StatusFile = null;
            StatusFile = PrepareDownloadFolder(RequestID, false);
            StatusFile = StatusFile + "\\status.txt";
            // A missing status file is reported as the first stage, RetrivingFormatFiles.
            if (System.IO.File.Exists(StatusFile))
            {
                // The entire file content must match a case label exactly. Text with different
                // case or extra whitespace falls through to the default return below.
                switch (System.IO.File.ReadAllText(StatusFile))
                {
                    case "RetrivingFormatFiles":
                        return FormatDownloadStatus.RetrivingFormatFiles;

                    case "RetrivingLinkedFiles":
                        return FormatDownloadStatus.RetrivingLinkedFiles;

                    case "PreparingZip":
                        return FormatDownloadStatus.PreparingZip;

                    case "Error":
                        return FormatDownloadStatus.Error;

                    case "Done":
                        return FormatDownloadStatus.Done;
                }
            }
            // This default serves both an absent file and unrecognised text, so callers cannot
            // tell a job that has not written status yet from one at its first stage.
            return FormatDownloadStatus.RetrivingFormatFiles;
        }
        #endregion "GetDownloadFormatStatus"

        #region "PrepareZip"
        /// <summary>
        /// This method helps us to create a Zip file on server
        /// </summary>
        /// <param name="SourceFilePath">Folder path on server</param>
        /// <param name="DestinationDirectory">Destination folder path for Create Zip</param>
        /// <param name="ZipFileName">Zip File Name</param>
        private string PrepareZip(string SourceFilePath, string DestinationDirectory, string ZipFileName)
        {
            ZipWrapper objZip = new ZipWrapper();
            // The pipe-separated names keep the job's own bookkeeping files out of the archive,
            // because they sit in the same staging folder as the content.
            objZip.FilesToExclude = "status.txt|ZipName.txt";
            string ResultStatus = objZip.ZipFiles(SourceFilePath, DestinationDirectory, ZipFileName);
            // Inverts the wrapper's convention: null means the zip was built, and any other
            // wrapper result string is returned to the caller as the error.
            if (ResultStatus == "SUCCESS")
                return null;
            else
                return ResultStatus;
        }
        #endregion "PrepareZip"

        #region "PrepareExportFolder"
        /// <summary>
        /// This method Prepares the Export folder 
        /// </summary>
        /// <param name="RequestID">Standard Request ID</param>
        /// <param name="CheckFolder">Is Folder exists</param>
        /// <returns>Returns the Export Folder path</returns>
        private string PrepareExportFolder(string RequestID, bool CheckFolder)
        {
            string StagingPath = null;
            StringBuilder strB = new StringBuilder(50);
            // The path is the tenant download path plus \ExportedFormats\ plus RequestID. A given
            // RequestID therefore always maps to the same folder, which is how the status methods
            // find a job's status.txt.
            strB.AppendFormat("{0}", ALSolutionCommon.GetDownloadFilePath(TenantName) + "\\ExportedFormats\\" + RequestID);
            StagingPath = strB.ToString();
            // With CheckFolder true, any existing folder for this request is deleted recursively,
            // including its status.txt. With false, nothing on disk is touched and only the path
            // is returned.
            if (CheckFolder)
            {
                if (System.IO.Directory.Exists(StagingPath))
                {
                    System.IO.Directory.Delete(StagingPath, true);
                }
                // CreateDirectory also creates missing parents, so building the three subfolders
                // creates the request folder itself as well.
                System.IO.Directory.CreateDirectory(StagingPath + @"\ADDITIONALFILES");
                System.IO.Directory.CreateDirectory(StagingPath + @"\FORMATPREVIEWFILES");
                System.IO.Directory.CreateDirectory(StagingPath + @"\FORMATTHUMBNAILFILES");
            }
            return StagingPath;
        }
        #endregion "PrepareExportFolder"

        #region "UpdateExportFormatStatus"
        /// <summary>
        /// This method Update the status of the Export Format process
        /// </summary>
        /// <param name="RequestID">Request ID for Exporting the format</param>
        /// <param name="status">Status of the process</param>
        private void UpdateExportFormatStatus(string RequestID, string FormatID, FormatExportStatus status)
        {
            string StatusFile = null;
            // Passes false so the call only builds the path. Passing true would delete the request
            // folder along with the job's files.
            StatusFile = PrepareExportFolder(RequestID, false);
            // WriteAllText throws DirectoryNotFoundException if the request folder does not exist
            // yet. The folder must first have been created with PrepareExportFolder(RequestID,
            // true).
            System.IO.File.WriteAllText(StatusFile + "\\status.txt", status.ToString());
        }
        #endregion "UpdateExportFormatStatus"

        #region "GetExportFormatStatus"
        /// <summary>
        /// This method Retrieves the status of the exportFormat process
        /// </summary>
        /// <param name="RequestID">Request ID for exporting the format</param>
        /// <returns>Status of the process</returns>
        private FormatExportStatus GetExportFormatStatus(string RequestID, string FormatID)
        {
            string StatusFile = null;
            StatusFile = PrepareExportFolder(RequestID, false);
            StatusFile = StatusFile + "\\status.txt";
            // A missing status file is reported as RetrivingFormatInfo, the first export stage.
            if (System.IO.File.Exists(StatusFile))
            {
                // The match is exact and case-sensitive against the enum names written by
                // UpdateExportFormatStatus. Any other content falls through to the default below.
                switch (System.IO.File.ReadAllText(StatusFile))
                {
                    case "RetrivingFormatInfo":
                        return FormatExportStatus.RetrivingFormatInfo;

                    case "RetrivingFormatFiles":
                        return FormatExportStatus.RetrivingFormatFiles;

                    case "RetrivingLinkedFiles":
                        return FormatExportStatus.RetrivingLinkedFiles;

                    case "RetrivingDAMItems":
                        return FormatExportStatus.RetrivingDAMItems;

                    case "PreparingZip":
                        return FormatExportStatus.PreparingZip;

                    case "Error":
                        return FormatExportStatus.Error;

                    case "Done":
                        return FormatExportStatus.Done;
                }
            }
            return FormatExportStatus.RetrivingFormatInfo;
        }
        #endregion "GetExportFormatStatus"

        #region "ProcessImportFormatRequest"
        ///<summary>
        /// This method processes the format Import Request raised by ImportFormatAync
        ///</summary>
        ///<param name="Params">Object that has list of all parameters</param>
        private void ProcessImportFormatRequest(Object Params)
        {
            string NextFormatId = null;
            // Wraps the two-argument form and discards the id of the created format.
            ProcessImportFormatRequest(Params, out NextFormatId);
        }
        ///<summary>
        /// This method processes the format Import Request raised by ImportFormatAync
        ///</summary>
        ///<param name="Params">Object that has list of all parameters</param>
        ///<param name="NextFormatId">NextFormatId for the process to proceed.Then only the Next format is started to process</param>

        private void ProcessImportFormatRequest(Object Params, out string NextFormatId)
        {
            String FormatFileName = null;
            string strFormatXML = null;
            string ExportPath = null;
            string FormatID = null;
            string strRes = null;
            string strError = null;
            string ErrorListXML = null;
            string CreateImportStatus = null;
            XPathDocument XPdoc = null;
            XPathNavigator XPNav = null;
            XPathNavigator xpRootNavigator = null;
            string CampaignID = null;
            string RequestID = null;
            string DesignID = null;
            string NewBaseFolder = null;
            string ImportPath = null;
            string FormatFileStatus = null;
            bool IsZippedContent = true;
            NextFormatId = null;
            WindowsImpersonationContext context = null;
            // Params must be an ArrayList laid out as [0] RequestID, [1] zip path or source
            // folder, [2] design id, [3] import path, [4] campaign id, [5] whether [1] is a zip. The
            // flag is read first because it decides impersonation before anything else runs. A
            // wrong type at any slot throws an InvalidCastException.
            IsZippedContent = (bool)((ArrayList)Params)[5];
            try
            {
                // Impersonation happens only for zip input. The context is kept so the finally
                // block can undo it.
                if (IsZippedContent)
                {
                    System.Threading.Thread.CurrentPrincipal = new WindowsPrincipal(OrgIdentity);
                    context = OrgIdentity.Impersonate();
                }
                RequestID = (string)((ArrayList)Params)[0];
                NewBaseFolder = (string)((ArrayList)Params)[1];
                DesignID = (string)((ArrayList)Params)[2];
                ImportPath = (string)((ArrayList)Params)[3];
                CampaignID = (string)((ArrayList)Params)[4];
                // The ImportFormatIDs field is replaced with an empty table at the start of every
                // request.
                ImportFormatIDs = new Hashtable();
                if (IsZippedContent)
                {
                    // Derives the format name from the zip file name. For example,
                    // "C:\in\Brochure_12.zip" becomes "Brochure_12.zip", then "Brochure_12", then
                    // "Brochure". A name without an underscore makes Substring throw, which the
                    // catch turns into an Error status.
                    FormatFileName = NewBaseFolder.Substring(NewBaseFolder.LastIndexOf("\\") + 1);
                    FormatFileName = FormatFileName.Replace(".zip", "");
                    FormatFileName = FormatFileName.Substring(0, FormatFileName.LastIndexOf("_"));
                    ZipWrapper Zip = new ZipWrapper();
                    // The archive is extracted into ImportPath. CreatingFormat is written only on
                    // this branch.
                    Zip.UncompressZipFile(NewBaseFolder, ImportPath);
                    UpdateImportFormatStatus(RequestID, FormatImportStatus.CreatingFormat);
                    // Later reads of Format_Import.xml and the files it points to come from the
                    // extracted copy.
                    NewBaseFolder = ImportPath;
                }
                else
                {
                    // Mirrors the source tree under ImportPath by replacing the source prefix in
                    // each path. On this branch FormatFileName stays null, and NewBaseFolder still
                    // points at the source folder, so later reads use the source rather than the
                    // copy.
                    string[] DiretoriesPath = System.IO.Directory.GetDirectories(NewBaseFolder, "*", System.IO.SearchOption.AllDirectories);
                    foreach (string DiretoryPath in DiretoriesPath)
                    {
                        System.IO.Directory.CreateDirectory(DiretoryPath.Replace(NewBaseFolder, ImportPath));
                    }
                    string[] FilesPath = System.IO.Directory.GetFiles(NewBaseFolder, "*.*", System.IO.SearchOption.AllDirectories);
                    foreach (string FilePath in FilesPath)
                    {
                        // Files already present in ImportPath are overwritten.
                        System.IO.File.Copy(FilePath, FilePath.Replace(NewBaseFolder, ImportPath), true);
                    }
                }
                FormatToImport = FormatFileName;
                // Uses a per-session folder under the common temp path. The status XML name is the
                // format name followed by "_Status.xml".
                string TempPath = Welbeza.ALCommon.GetTempPath() + SessionID;
                System.IO.Directory.CreateDirectory(TempPath);
                FormatFileStatus = TempPath + "\\" + FormatToImport + "_Status.xml";
                // A status XML left by an earlier run with the same name is removed, so this run
                // starts from nothing.
                if (System.IO.File.Exists(FormatFileStatus))
                {
                    System.IO.File.Delete(FormatFileStatus);
                }
                // Format_Import.xml must sit at the root of the base folder. Without it the job
                // ends as InvalidZip.
                if (System.IO.File.Exists(NewBaseFolder + "\\Format_Import.xml"))
                {
                    strFormatXML = System.IO.File.ReadAllText(NewBaseFolder + "\\Format_Import.xml");
                    ExportPath = Welbeza.ALCommon.GetInnerValue(ref strFormatXML, "<EXPORTPATH>", "</EXPORTPATH>");
                    if (ExportPath != null)
                    {
                        // Every occurrence of the recorded export path is replaced with the local
                        // folder plus a backslash. For example, with EXPORTPATH "D:\exp\R1\", a
                        // path "D:\exp\R1\img\a.png" becomes the base folder followed by
                        // "\img\a.png".
                        strFormatXML = strFormatXML.Replace(ExportPath, NewBaseFolder + "\\");
                    }
                    else
                    {
                        // Returning here still runs the finally block, so the end-of-import log
                        // line is written and impersonation is undone.
                        SaveStatusFile("ERROR", "Export path is not specified");
                        UpdateImportFormatStatus(RequestID, FormatImportStatus.Error);
                        return;
                    }
                    // The error list stays empty unless artwork page creation fails, and only that
                    // path logs it.
                    ErrorListXML = "<ERRORLIST></ERRORLIST>";
                    StringReader objStrReader = new StringReader(strFormatXML);
                    XPdoc = new XPathDocument(objStrReader);
                    xpRootNavigator = XPdoc.CreateNavigator();
                    // Takes the first FORMAT element anywhere in the document. Further FORMAT
                    // elements are ignored.
                    XPNav = xpRootNavigator.SelectSingleNode("//FORMAT");
                    if (XPNav != null)
                    {
                        // On success, FormatID holds the new format id. That id is both handed
                        // back as NextFormatId and used by the error paths to flag the format.
                        strError = CreateFormat(XPNav, DesignID, CampaignID, out FormatID);
                        if (strError == null)
                        {
                            NextFormatId = FormatID;
                        }
                        // No format id exists yet on this path, so there is no record to flag, and
                        // only the status files record the failure.
                        if (strError != null)
                        {
                            ArtworkProducerWSobj.LogError("FormatFacade", strError, ErrorType.Error, null, null);
                            SaveStatusFile("ERROR", strError);
                            UpdateImportFormatStatus(RequestID, FormatImportStatus.Error);
                            return;
                        }
                        CreateImportStatus = "Format Creation is over";
                        // The status moves to CreatingElements only after the format record
                        // exists.
                        UpdateImportFormatStatus(RequestID, FormatImportStatus.CreatingElements);
                        SaveStatusFile(CreateImportStatus, "");
                        // The search is relative to the FORMAT node and picks only its first
                        // FORMAT_ARTWORKPAGE child. Without one, page creation is skipped and the
                        // import ends as Done.
                        XPNav = XPNav.SelectSingleNode("FORMAT_ARTWORKPAGE");
                        if (XPNav != null)
                        {
                            strError = CreateArtworkPages(XPNav, FormatID, NewBaseFolder);
                            if (strError != null)
                            {
                                // Inserting before the closing tag places the page error inside
                                // the ERRORLIST element that is logged.
                                ErrorListXML = ErrorListXML.Insert(ErrorListXML.IndexOf("</ERRORLIST>"), strError);
                                ArtworkProducerWSobj.LogError("FormatFacade", ErrorListXML, ErrorType.Error, null, null);
                                SaveStatusFile("ERROR", strError);
                                UpdateImportFormatStatus(RequestID, FormatImportStatus.Error);
                                // The format was already created, so its record is updated with
                                // FORMATSTATUS Error rather than being left in place unmarked.
                                strRes = "<FORMAT><FORMATID>" + FormatID + "</FORMATID><FORMATSTATUS>Error</FORMATSTATUS></FORMAT>";
                                UpdateFormat(ref strRes);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // A missing FORMAT node ends the job as Error. A missing input file, by
                        // contrast, ends it as InvalidZip.
                        strError = ALSolutionCommon.PrepareErrorXML("Format Details are not specified in Format Input XML");
                        ArtworkProducerWSobj.LogError("FormatFacade", strError, ErrorType.Error, null, null);
                        SaveStatusFile("ERROR", strError);
                        UpdateImportFormatStatus(RequestID, FormatImportStatus.Error);
                        return;
                    }
                }
                else
                {
                    strError = ALSolutionCommon.PrepareErrorXML("Format input xml does not exist");
                    ArtworkProducerWSobj.LogError("FormatFacade", strError, ErrorType.Error, null, null);
                    SaveStatusFile("ERROR", strError);
                    UpdateImportFormatStatus(RequestID, FormatImportStatus.InvalidZip);
                    return;
                }
                // Reached only when every step succeeded. Done is written both to the per-session
                // status XML and to the request's status.txt.
                SaveStatusFile("Done", "");
                UpdateImportFormatStatus(RequestID, FormatImportStatus.Done);
            }
            catch (Exception ex)
            {
                // Any exception ends the import as Error. The format is flagged only if it was
                // already created, which is when FormatID holds its id.
                objError.AppendError("APFACADE_FORMAT_IMPORTFORMAT_FAILED", this.GetType().ToString(), "ImportFormat", ex, null);
                // The error collection, including the error just appended, becomes the message
                // saved to the status file.
                strError = objError.ErrorCollectionXML;
                SaveStatusFile("ERROR", strError);
                UpdateImportFormatStatus(RequestID, FormatImportStatus.Error);
                if (!string.IsNullOrEmpty(FormatID))
                {
                    strRes = "<FORMAT><FORMATID>" + FormatID + "</FORMATID><FORMATSTATUS>Error</FORMATSTATUS></FORMAT>";
                    UpdateFormat(ref strRes);
                }
            }
            finally
            {
                // The finally block runs on every path, including the early returns, so the end
                // log line always appears.
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "FormatFacade.cs", SessionID, "End ImportFormat");
                // context stays null when impersonation was not attempted or Impersonate threw,
                // and then there is nothing to undo.
                if (IsZippedContent && context != null)
                {
                    context.Undo();
                }
            }
        }
        #endregion "ProcessImportFormatRequest"

        #region "PrepareImportFolder"
        /// <summary>
        /// This methods prepares the import folder for importing the format
        /// </summary>
        /// <param name="RequestID">StandAlone Request ID</param>
        /// <param name="CheckFolder">Flag that specifies whether to check folder existence or not</param>
        /// <returns>Path</returns>
        private string PrepareImportFolder(string RequestID, bool CheckFolder)
        {
            string StagingPath = null;
            StringBuilder strB = new StringBuilder(50);
            // The path is the tenant download path plus \ImportFormats\ plus RequestID, so
            // UpdateImportFormatStatus finds the same folder for the same request.
            strB.AppendFormat("{0}", ALSolutionCommon.GetDownloadFilePath(TenantName) + "\\ImportFormats\\" + RequestID);
            StagingPath = strB.ToString();
            // With CheckFolder true, any previous content for the request is deleted and an empty
            // folder is created. Unlike the export folder, no subfolders are made.
            if (CheckFolder)
            {
                if (System.IO.Directory.Exists(StagingPath))
                {
                    System.IO.Directory.Delete(StagingPath, true);
                }
                System.IO.Directory.CreateDirectory(StagingPath);
            }
            return StagingPath;
        }
        #endregion "PrepareImportFolder"

        #region "UpdateImportFormatStatus"
        /// <summary>
        /// This method Update the status of the Import Format process
        /// </summary>
        /// <param name="RequestID">Standard Request ID</param>
        /// <param name="status">Status of the process</param>
        private void UpdateImportFormatStatus(string RequestID, FormatImportStatus status)
        {
            string StatusFile = null;
            // Passes false so only the path is built. The folder must already exist, or
            // WriteAllText throws.
            StatusFile = PrepareImportFolder(RequestID, false);
            // Overwrites status.txt with the enum member name of the current import stage.
            System.IO.File.WriteAllText(StatusFile + "\\status.txt", status.ToString());
        }
        #endregion "UpdateImportFormatStatus"

        #region "CreateCampaign"
        /// <summary>
        /// This method Creates the format Campaign on the server with the specified parameters
        /// </summary>
        /// <param name="xpNav">Navigator Object containing format information</param>
        /// <param name="CampaignID">Campaign ID of the campaign that we have created</param>
        /// <returns>Returns NULL if format Campaign is created else returns the error message</returns>
        private string CreateCampaign(XPathNavigator xpNav, out string CampaignID)
        {
            string CampaignName = null;
            string CampaignXml = null;
            StringBuilder strB = null;
            string InputXML = null;
            string ErrorXML = null;
            SearchConfiguration Srch = null;

            try
            {
                strB = new StringBuilder();
                // The navigator's markup is copied to a string so GetInnerValue can pull the name
                // out by tag text.
                CampaignXml = xpNav.OuterXml;
                // The out value is cleared first, so a missing name or failed search returns with
                // CampaignID null.
                CampaignID = null;
                // Without a CAMPAIGNNAME value the method returns the "Invalid Campaign Name"
                // error and does not search.
                CampaignName = Welbeza.ALCommon.GetInnerValue(ref CampaignXml, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>");
                // try to fetch campaign
                Srch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                if (CampaignName != null)
                {
                    strB.Remove(0, strB.Length);
                    // Builds a search on ARTWORKCAMPAIGN with an equality filter on the name,
                    // marked case-insensitive and without authorization. The name is inserted into
                    // the XML as it is.
                    strB.AppendFormat(@"<INPUTXML>
                                                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                                        <SEARCHCOLLECTION>
                                                             <SEARCH>
                                                                <TARGETOBJECT>ARTWORKCAMPAIGN</TARGETOBJECT>
                                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                                <FILTERLIST>
	                                                                <FILTER>
		                                                                <FIELDNAME>CAMPAIGNNAME</FIELDNAME>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <FIELDVALUE>{4}</FIELDVALUE>
		                                                                <NAVIGATIONPATH>ARTWORKCAMPAIGN</NAVIGATIONPATH>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                                </FILTER>
                                                                 </FILTERLIST>
                                                      </SEARCH></SEARCHCOLLECTION></INPUTXML>", SessionID, UserID, TenantName, CurrentLanguage, CampaignName);
                    // DoSearch returns error XML or null, and the search results come back through
                    // the ref InputXML.
                    ErrorXML = Srch.DoSearch(strB.ToString(), ref InputXML);
                    if (ErrorXML == null)
                    {
                        // The first CAMPAIGNID in the results is taken. If one is found, that
                        // existing campaign is reused and nothing is created.
                        CampaignID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<CAMPAIGNID>", "</CAMPAIGNID>");
                        if (CampaignID == null)
                        {
                            strB.Remove(0, strB.Length);
                            strB.Append("<ARTWORKCAMPAIGN>");
                            strB.AppendFormat("<CAMPAIGNNAME>{0}</CAMPAIGNNAME>", CampaignName);
                            // The optional child elements that are found are copied unchanged into
                            // the new campaign XML.
                            if (xpNav.SelectSingleNode("CAMPAIGNNUMBER") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("CAMPAIGNNUMBER").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("VALIDFROM ") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("VALIDFROM").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("VALIDTO") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("VALIDTO").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("CAMPAIGNDESCRIPTION ") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("CAMPAIGNDESCRIPTION ").OuterXml);
                            }
                            // Attached files are saved through SaveFiles, and their XML is added
                            // only when it reported no error and returned a result. The campaign
                            // is created either way, because ErrorXML is reassigned by the create
                            // call.
                            if (xpNav.SelectSingleNode("FILESYSTEM") != null)
                            {
                                string ResultXML = null;
                                ErrorXML = SaveFiles(xpNav, out ResultXML);
                                if (ErrorXML == null && ResultXML != null)
                                {
                                    strB.Append(ResultXML);
                                }
                            }
                            // The creation time comes from the server's local clock, split into
                            // separate elements.
                            strB.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>",
                                        DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                            // Every new campaign starts with CAMPAIGNSTATUS 0.
                            strB.AppendFormat("<CAMPAIGNSTATUS>0</CAMPAIGNSTATUS>", string.Empty);
                            strB.Append("</ARTWORKCAMPAIGN>");
                            InputXML = strB.ToString();
                            // The create call returns error XML or null and rewrites InputXML
                            // through ref. The new CAMPAIGNID is read from that rewritten XML.
                            ErrorXML = ArtworkProducerWSobj.CreateCampaign(ref InputXML);
                            if (ErrorXML == null)
                            {
                                CampaignID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<CAMPAIGNID>", "</CAMPAIGNID>");
                                SaveStatusFile("Campaign creation is over", "");
                                return null;
                            }
                            else
                            {
                                return ErrorXML;
                            }
                        }
                        else
                        {
                            SaveStatusFile("Campaign is already Exist, Campaign check is over", "");
                            return null;
                        }
                    }
                    else
                    {
                        return ErrorXML;
                    }
                }
                else
                {
                    return ALSolutionCommon.PrepareErrorXML("Invalid Campaign Name");
                }
            }
            catch (Exception ex)
            {
                // The out value is cleared, the exception is logged as Fatal, and it is thrown
                // again, so callers get an exception rather than an error string.
                CampaignID = null;
                ErrorXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + ex.Message + " Exception  Stack  Trace :" + ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", ErrorXML, ErrorType.Fatal, null, null);
                throw ex;
            }
        }
        #endregion "CreateCampaign"

        #region "CreateDesign"
        /// <summary>
        /// This method Creates the format Design on the server with the specified parameters
        /// </summary>
        /// <param name="xpNav">Navigator Object containing format information</param>
        /// <param name="DesignID">Design ID of the Design that we have created</param>
        /// <returns>Returns NULL if format Design is created else returns the error message</returns>
        private string CreateDesign(XPathNavigator xpNav, string CampaignID, out string DesignID)
        {
            string DesignName = null;
            string DesignXml = null;
            StringBuilder strB = null;
            string InputXML = null;
            string ErrorXML = null;
            SearchConfiguration Srch = null;

            try
            {
                strB = new StringBuilder();
                // Search and extraction follow the same pattern as CreateCampaign, except that the
                // lookup is scoped to one campaign.
                Srch = new SearchConfiguration(SessionID, UserID, TenantName, CurrentLanguage);
                DesignXml = xpNav.OuterXml;
                DesignID = null;
                // Without a DESIGNNAME value the method returns the "Invalid Design Name" error
                // and does not search.
                DesignName = Welbeza.ALCommon.GetInnerValue(ref DesignXml, "<DESIGNNAME>", "</DESIGNNAME>");
                if (DesignName != null)
                {
                    strB.Remove(0, strB.Length);
                    // Two filters must both match: the design name, and CAMPAIGNID reached through
                    // DESIGN.CAMPAIGN_DESIGN. A design with the same name under another campaign
                    // is therefore not found, and a new one is created.
                    strB.AppendFormat(@"<INPUTXML>
                                                        <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                                        <SEARCHCOLLECTION>
                                                            <SEARCH>
                                                            <TARGETOBJECT>DESIGN</TARGETOBJECT>
                                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                            <FILTERLIST>
	                                                                <FILTER>
		                                                                <FIELDNAME>DESIGNNAME</FIELDNAME>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <FIELDVALUE>{4}</FIELDVALUE>
		                                                                <NAVIGATIONPATH>DESIGN</NAVIGATIONPATH>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                                </FILTER>
                                                                    <FILTER>
		                                                               <FIELDNAME>CAMPAIGNID</FIELDNAME>
		                                                                <OPERATOR>EQUALTO</OPERATOR>
		                                                                <FIELDVALUE>{5}</FIELDVALUE>
		                                                                <NAVIGATIONPATH>DESIGN.CAMPAIGN_DESIGN</NAVIGATIONPATH>
		                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                                </FILTER>
                                                             </FILTERLIST>
                                                          </SEARCH></SEARCHCOLLECTION></INPUTXML>", SessionID, UserID, TenantName, CurrentLanguage, DesignName, CampaignID);
                    ErrorXML = Srch.DoSearch(strB.ToString(), ref InputXML);
                    if (ErrorXML == null)
                    {
                        // A DESIGNID in the results means the existing design is reused. A null
                        // one leads to creation.
                        DesignID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<DESIGNID>", "</DESIGNID>");
                        if (DesignID == null)
                        {
                            strB.Remove(0, strB.Length);
                            strB.Append("<DESIGN>");
                            strB.AppendFormat("<DESIGNNAME>{0}</DESIGNNAME>", DesignName);
                            // The optional child elements that are found are copied unchanged into
                            // the new design XML.
                            if (xpNav.SelectSingleNode("DESIGNSTATUS") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("DESIGNSTATUS").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("DESIGNTYPE ") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("DESIGNTYPE").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("VALIDFROM") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("VALIDFROM").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("VALIDTO") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("VALIDTO").OuterXml);
                            }
                            if (xpNav.SelectSingleNode("DESIGNDESCRIPTION ") != null)
                            {
                                strB.Append(xpNav.SelectSingleNode("DESIGNDESCRIPTION ").OuterXml);
                            }
                            // Attached files are handled as in CreateCampaign: included only when
                            // SaveFiles returns a result and no error.
                            if (xpNav.SelectSingleNode("FILESYSTEM") != null)
                            {
                                string ResultXML = null;
                                ErrorXML = SaveFiles(xpNav, out ResultXML);
                                if (ErrorXML == null && ResultXML != null)
                                {
                                    strB.Append(ResultXML);
                                }
                            }
                            strB.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>",
                                        DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                            // The relation element links the new design to the campaign whose id
                            // was passed in.
                            strB.AppendFormat("<CAMPAIGN_DESIGN TYPE='RELATION'>{0}</CAMPAIGN_DESIGN>", CampaignID);
                            strB.Append("</DESIGN>");
                            InputXML = strB.ToString();
                            // The create call rewrites InputXML through ref, and the new DESIGNID
                            // is read from it on success.
                            ErrorXML = ArtworkProducerWSobj.CreateDesign(ref InputXML);
                            if (ErrorXML == null)
                            {
                                DesignID = Welbeza.ALCommon.GetInnerValue(ref InputXML, "<DESIGNID>", "</DESIGNID>");
                                SaveStatusFile("Design Creation is over", "");
                                return null;
                            }
                            else
                            {
                                return ErrorXML;
                            }
                        }
                        else
                        {
                            SaveStatusFile("Design already exist, Design check is over", "");
                            return null;
                        }
                    }
                    else
                    {
                        return ErrorXML;
                    }
                }
                else
                {
                    return ALSolutionCommon.PrepareErrorXML("Invalid Design Name");
                }
            }
            catch (Exception ex)
            {
                // The out value is cleared and the exception is logged as Fatal, then thrown again
                // to the caller.
                DesignID = null;
                ErrorXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + ex.Message + " Exception  Stack  Trace :" + ex.StackTrace);
                ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", ErrorXML, ErrorType.Fatal, null, null);
                throw ex;
            }
        }
        #endregion "CreateDesign"
    }
}
