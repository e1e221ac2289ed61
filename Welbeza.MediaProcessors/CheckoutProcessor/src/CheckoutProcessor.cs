/*
 * Processes one queued media request for a batch-download job. It writes the job's Input.xml and
 * Configuration.xml into the job folder, then, depending on the processor name, zips the job's
 * INPUT folder, sends its files by FTP, or copies them into per-user network folders. Each branch
 * can first embed XMP metadata into the original files. It then stores a job status through the
 * job web service, logs each error there and stamps e-mail notifications. ProcessMessage must run
 * first: it resets the per-message ThreadObj, the error flag, the error collection and the header
 * fields that the plugin methods and helpers read. At the end, the request XML is marked DONE or
 * ERROR and written to the media log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Configuration;
using System.IO;
using Welbeza;
using System.Collections;
using System.Threading;
using System.Xml.XPath;
using System.Security.Cryptography;
using Welbeza.WebServices.ALDAMWS;
using Welbeza.WebServices.ALSearchWS;
using Welbeza.Services.Plugins.ManagedPlugInsWrapper;
using System.Diagnostics;
using Welbeza.IOProxy;

namespace Welbeza.MediaProcessors
{
    /// <summary>
    /// Queue component whose ProcessMessage override is the entry point. The fields below hold the
    /// state of the message being processed, and the next message overwrites them, so helpers read
    /// values set earlier in the same call.
    /// </summary>
    public class CheckoutProcessor : ALQueueComponent
    {
        /// <summary>
        /// Job folder path of the current plugin run. Each Invoke*Plugin method sets it first, and
        /// NTFSCleanup reads it when it builds its context XML.
        /// </summary>
        private string JobPath;
        /// <summary>
        /// Job name read from Input.xml JOBINFO/JOBNAME by the ZIP and FTP branches. It is used in
        /// the subjects of their notification e-mails.
        /// </summary>
        private string JobName;
        /// <summary>
        /// Only the ZIP branch reads this, from BATCHDOWNLOAD/JOBINFO/DAMJOBID.
        /// GetZipJobStatusEmailPageUrl puts it into the encrypted link parameters, so it must be
        /// set before StampNotification runs.
        /// </summary>
        private string DAMJobID;
        /// <summary>
        /// Zip name without extension, taken from CONFIGURATION/ZIPFILENAME. It is passed to the
        /// zip wrapper and combined with the OUTPUT folder and ".zip" into ZipFilePath.
        /// </summary>
        private string ZipFileName;
        /// <summary>
        /// Full path of the produced archive, set just before StampNotification, because
        /// GetFileSize reads this field to measure the file.
        /// </summary>
        private string ZipFilePath;

        /// <summary>
        /// Per-message holder for request ID, application name, log path, error XML and output XML.
        /// ProcessMessage recreates it, and the logging helpers receive it as a parameter.
        /// </summary>
        private CommonVariables ThreadObj;

        /// <summary>
        /// Set by any failing plugin step. ProcessMessage ignores the plugin return values and
        /// checks this flag afterwards to choose ERROR over DONE.
        /// </summary>
        private bool IsErrorOccured = false;
        /// <summary>
        /// Numeric copies of the header user and session IDs, parsed in ProcessMessage. XMPHelper
        /// and the NTFSCleanup IO context use them.
        /// </summary>
        private ulong ul_UserID;
        private ulong ul_SessionID;
        /// <summary>
        /// Tenant, user, language and session as strings from the request header.
        /// EmbeddXMPInToOriginalFiles writes them into its search SESSIONINFO, and GetFileSize uses
        /// tenant and language for localisation.
        /// </summary>
        private string str_TenantName;
        private string str_UserID;
        private string str_Language;
        private string str_SessionID;
        /// <summary>
        /// Plain-text error messages from every failing step, appended without separators.
        /// ProcessMessage copies it into ThreadObj.ErrorXML when IsErrorOccured is set.
        /// </summary>
        private StringBuilder sb_ErrorCollection = new StringBuilder(200);
        /// <summary>
        /// Stays "DAM" until a request header supplies SOLUTIONNAME. It is passed to
        /// MediaRequestRouter and to the IO proxy context in NTFSCleanup.
        /// </summary>
        private string str_SolutionName = "DAM";
        /// <summary>
        /// Search web-service client that SetUpSearchObj recreates before each metadata lookup.
        /// </summary>
        private Search SearchObj;
        /// <summary>
        /// Culture for the localised size suffixes. StampNotification sets it from the
        /// configuration (default "en-US"), and GetFileSize blanks an "en-US" value before the
        /// lookup. Because it is a field, that blanking persists.
        /// </summary>
        string strCulture;
        /// <summary>
        /// FormDamJobXML sets this to DateTime.Now each time it builds job XML, and
        /// GetZipFileValidityDate counts the link validity days from it. That is why the ZIP branch
        /// builds the job XML before it stamps the notification.
        /// </summary>
        DateTime JobSubmissionTime;
        /// <summary>
        /// Job folder name, set only in the ZIP branch and read by NTFSCleanup for its context XML.
        /// </summary>
        string m_JobID = null;

        #region ALQueueComponent Members

        #region InitializeComponent
        /// <summary>
        /// Adds nothing to the base initialisation and returns its result unchanged.
        /// </summary>
        public override bool InitializeComponent()
        {
            return base.InitializeComponent();
        }
        #endregion

        #region ProcessMessage

        /// <summary>
        /// Handles one request end to end: it parses REQUESTHEADER, writes the job files,
        /// dispatches on PROCESSORNAME, then marks the request XML and adds it to the media log.
        /// Both catch blocks still mark the request ERROR, record it in the media log and write the
        /// event log, so a failure is never silent to the queue infrastructure.
        /// </summary>
        public override void ProcessMessage(string MediaRequestXML)
        {
            XPathNavigator xpNav_MediaRequest = null;
            MediaRequestRouter oMediaRequestRouter = null;
            string str_MediaRequestXML = null;
            bool bMediaRequestNodeInserted = false;

            XPathNavigator xpNav_RequestNode = null, xpNav_InputXMLNode = null;
            XmlDocument xDoc_RequestXML = null;
            string str_DAMJobId = null, str_Status = null;
            try
            {
                // Fresh per-message state. Without this reset, an error flag or messages left by
                // the previous request would make this one report ERROR.
                ThreadObj = new CommonVariables();
                bMediaRequestNodeInserted = false;
                IsErrorOccured = false;
                sb_ErrorCollection = new StringBuilder(200);

                //Step 1: Get the request Node, Instantiate thread local varaibles used for media log (RequestID, ProcessName)
                str_MediaRequestXML = MediaRequestXML;
                // The router is built from the header fields as an earlier call left them (null on
                // the first call, solution name "DAM"), because they are refreshed from this
                // request only further down. The transformation works on the copy in
                // str_MediaRequestXML.
                oMediaRequestRouter = new MediaRequestRouter(str_TenantName, str_UserID, str_SessionID, str_Language, str_SolutionName);
                oMediaRequestRouter.TransformResponseXML(ref str_MediaRequestXML);

                xDoc_RequestXML = new XmlDocument();
                xDoc_RequestXML.LoadXml(MediaRequestXML);
                xpNav_MediaRequest = xDoc_RequestXML.CreateNavigator();
                // All later XPaths are relative to the /REQUEST root. If any header element is
                // missing, .Value on the null result throws, and the general catch marks the
                // request ERROR.
                xpNav_MediaRequest = xpNav_MediaRequest.SelectSingleNode("/REQUEST");
                ThreadObj.RequestID = xpNav_MediaRequest.SelectSingleNode("REQUESTHEADER/REQUESTID").Value;
                str_TenantName = xpNav_MediaRequest.SelectSingleNode("REQUESTHEADER/TENANTNAME").Value;
                str_UserID = xpNav_MediaRequest.SelectSingleNode("REQUESTHEADER/USERID").Value;
                // UInt64.Parse throws on an empty, non-numeric or negative ID. That also ends in
                // the general catch with an ERROR status.
                ul_UserID = UInt64.Parse(str_UserID);
                str_SessionID = xpNav_MediaRequest.SelectSingleNode("REQUESTHEADER/SESSIONID").Value;
                ul_SessionID = UInt64.Parse(str_SessionID);
                str_Language = xpNav_MediaRequest.SelectSingleNode("REQUESTHEADER/LANGUAGE").Value;
                str_SolutionName = xpNav_MediaRequest.SelectSingleNode("REQUESTHEADER/SOLUTIONNAME").Value;

                // Despite its name, this variable holds the job folder path (JOBPATH). Input.xml,
                // Configuration.xml and the default log file are placed under it, and each plugin
                // takes the job ID from its last path segment.
                str_DAMJobId = xpNav_MediaRequest.SelectSingleNode("INPUTXML/DAMJOBINFO/JOBPATH").Value;

                // The processor name is both the switch key below and the ApplicationName recorded
                // in logs, JOBERROR entries and EXTRAINFORMATION.
                string str_MPType = xpNav_MediaRequest.SelectSingleNode("INPUTXML/DAMJOBINFO/PROCESSORNAME").Value;
                ThreadObj.ApplicationName = str_MPType;


                // Paths are joined with a literal backslash, so a JOBPATH of Jobs\J_1 gives
                // Jobs\J_1\Input.xml and Jobs\J_1\Configuration.xml.
                string strInputFile = str_DAMJobId + @"\Input.xml";
                string strConfigFile = str_DAMJobId + @"\Configuration.xml";
                #region Create 'Input.xml'

                // The whole BATCHDOWNLOAD element, tags included, is saved as Input.xml. The ZIP
                // and COPY branches address it as BATCHDOWNLOAD/..., so that element must be the
                // root of the written file.
                xpNav_RequestNode = xpNav_MediaRequest.SelectSingleNode("INPUTXML/DAMJOBINFO/BATCHDOWNLOAD");
                if (xpNav_RequestNode != null && !String.IsNullOrEmpty(xpNav_RequestNode.InnerXml))
                {
                    // WriteAllText creates the file or replaces an existing one. The job folder
                    // itself must already exist, otherwise the write throws into the general
                    // catch.
                    File.WriteAllText(strInputFile, xpNav_RequestNode.OuterXml);
                }
                else
                {
                    // Without a non-empty BATCHDOWNLOAD node the method returns at once: no plugin
                    // runs, no status is stamped and no media log row is added. Only the finally
                    // block runs.
                    return;
                }

                #endregion
                #region Create 'Configuration.xml'

                // The same rule applies to CONFIGURATION. When this return happens, Input.xml has
                // already been written.
                xpNav_RequestNode = xpNav_MediaRequest.SelectSingleNode("INPUTXML/DAMJOBINFO/CONFIGURATION");
                if (xpNav_RequestNode != null && !String.IsNullOrEmpty(xpNav_RequestNode.InnerXml))
                {
                    File.WriteAllText(strConfigFile, xpNav_RequestNode.OuterXml);
                }
                else
                {
                    return;
                }

                #endregion

                // An explicit LOGFILE path overrides the default CheckoutProcessor_Log.txt in the
                // job folder.
                xpNav_InputXMLNode = xpNav_MediaRequest.SelectSingleNode("INPUTXML/DAMJOBINFO/LOGFILE");
                if (xpNav_InputXMLNode == null)
                {
                    StringBuilder sb_Temp = new StringBuilder(100);
                    sb_Temp.AppendFormat(@"{0}\CheckoutProcessor_Log.txt", str_DAMJobId);
                    ThreadObj.ClientLogPath = sb_Temp.ToString();
                }
                else
                {
                    ThreadObj.ClientLogPath = xpNav_InputXMLNode.Value;
                }

                // If the log folder is missing, client logging is switched off for this message
                // rather than the folder being created. AppendToClientLog then returns
                // immediately.
                if (!Directory.Exists(Path.GetDirectoryName(ThreadObj.ClientLogPath)))
                {
                    ThreadObj.ISClientLogAccessible = false;
                }

                AppendToClientLog("Start Processing " + ThreadObj.ApplicationName + " RequestID:" + ThreadObj.RequestID, ThreadObj);


                // Names are matched exactly and case-sensitively. An unknown name runs no plugin
                // and sets no error flag, so the request ends as DONE.
                switch (str_MPType)
                {

                    case "DAMCOMPRESSION":
                        // The returned error string and the out parameter are discarded here.
                        // Failures reach this method only through IsErrorOccured and
                        // sb_ErrorCollection.
                        InvokeZIPPlugin(str_DAMJobId, out str_Status, str_SessionID,
                        str_UserID, str_TenantName, str_Language);
                        break;

                    case "DAMFTP":
                        InvokeFTPPlugin(str_DAMJobId, out str_Status, str_SessionID,
                        str_UserID, str_TenantName, str_Language);
                        break;

                    case "DAMCOPY":
                        InvokeCOPYPlugin(str_DAMJobId, out str_Status, str_SessionID,
                        str_UserID, str_TenantName, str_Language);
                        break;
                }

                AppendToClientLog("End Processing " + ThreadObj.ApplicationName + " RequestID:" + ThreadObj.RequestID, ThreadObj);

                // The plain-text error collection becomes the ERRORXML content, and the request is
                // marked ERROR with the job folder as its input path.
                if (IsErrorOccured)
                {
                    ThreadObj.ErrorXML = sb_ErrorCollection.ToString();
                    UpdateRequestXML("ERROR", xpNav_MediaRequest, ThreadObj, str_DAMJobId);
                }

                // Because the branch above fills ErrorXML whenever the flag is set, exactly one of
                // ERROR or DONE is stamped on a normal run.
                if (String.IsNullOrEmpty(ThreadObj.ErrorXML) && !IsErrorOccured)
                {
                    UpdateRequestXML("DONE", xpNav_MediaRequest, ThreadObj, str_DAMJobId);
                }
                // The media log row is added after stamping, so it stores the final request XML.
                // The flag then tells the catch blocks to update that row instead of adding a
                // second one.
                AddMediaProcessorLog(xpNav_MediaRequest.OuterXml, ThreadObj);
                bMediaRequestNodeInserted = true;

            }
            catch (System.Threading.ThreadAbortException ThreadAbortEx)
            {
                // In .NET Framework the runtime raises a ThreadAbortException again when this
                // handler ends. This block therefore records the abort in the request XML, the
                // media log and the event log before the thread unwinds.
                AppendToClientLog("Start of thread abort exception in ProcessMessage - " + ThreadAbortEx.Message, ThreadObj);

                // The abort message, a fixed EXCEPTION type and the stack trace form the fragment
                // that UpdateRequestXML places under ERRORXML.
                ThreadObj.ErrorXML = "<MESSAGE>" + ThreadAbortEx.Message.ToString() + "</MESSAGE>";
                ThreadObj.ErrorXML += "<ERRORTYPE>EXCEPTION</ERRORTYPE>";
                ThreadObj.ErrorXML += "<ERRORDETAILS>" + ThreadAbortEx.StackTrace + "</ERRORDETAILS>";

                UpdateRequestXML("ERROR", xpNav_MediaRequest, ThreadObj, str_DAMJobId);

                AppendToClientLog("After UpdateRequestXML of Thread abort exception in ProcessMessage - " + ThreadAbortEx.Message, ThreadObj);

                ThreadObj.IsExceptionOccured = true;

                // If a row already exists, only its status text changes. Otherwise the row is
                // added with the request XML now marked ERROR. If the failure came before the
                // navigator existed, no row is written.
                if (bMediaRequestNodeInserted)
                    UpdateMediaProcessorLog("Thread abort Exception in ProcessFile", ThreadObj);
                else if (xpNav_MediaRequest != null)
                {
                    AddMediaProcessorLog(xpNav_MediaRequest.OuterXml, ThreadObj);
                    bMediaRequestNodeInserted = true;
                }

                AppendToClientLog("After AddMediaProcessorLog/UpdateMediaProcessorLog of Thread abort exception in ProcessMessage - " + ThreadAbortEx.Message, ThreadObj);

                // The event-log entry carries the exception plus the complete original request XML
                // as additional details.
                ReportErrorInEventViewer(ThreadAbortEx, MediaRequestXML);

                AppendToClientLog("After ReportErrorInEventViewer of Thread abort exception in ProcessMessage - " + ThreadAbortEx.Message, ThreadObj);
            }
            catch (Exception e)
            {
                AppendToClientLog("Start of exception in ProcessMessage - " + e.Message, ThreadObj);

                // SecurityElement.Escape replaces <, >, &, quotes and apostrophes with entities,
                // so the message can be set as InnerXml in UpdateRequestXML without breaking the
                // document.
                ThreadObj.ErrorXML = System.Security.SecurityElement.Escape(e.Message);

                UpdateRequestXML("ERROR", xpNav_MediaRequest, ThreadObj, str_DAMJobId);

                AppendToClientLog("After UpdateRequestXML of exception in ProcessMessage - " + e.Message, ThreadObj);

                ThreadObj.IsExceptionOccured = true;

                // Same add-or-update choice as in the abort handler, keyed on whether the normal
                // path had already inserted the row.
                if (bMediaRequestNodeInserted)
                    UpdateMediaProcessorLog("Exception in ProcessFile", ThreadObj);
                else if (xpNav_MediaRequest != null)
                {
                    AddMediaProcessorLog(xpNav_MediaRequest.OuterXml, ThreadObj);
                    bMediaRequestNodeInserted = true;
                }

                AppendToClientLog("After AddMediaProcessorLog/UpdateMediaProcessorLog of exception in ProcessMessage - " + e.Message, ThreadObj);

                ReportErrorInEventViewer(e, MediaRequestXML);

                AppendToClientLog("After ReportErrorInEventViewer of exception in ProcessMessage - " + e.Message, ThreadObj);

                // After logging, ErrorXML is rebuilt as an escaped MESSAGE/ERRORTYPE/ERRORDETAILS
                // fragment and stamped again. The media log row was written earlier, with the
                // message-only ErrorXML.
                ThreadObj.ErrorXML = "<MESSAGE>" + System.Security.SecurityElement.Escape(e.Message.ToString()) + "</MESSAGE>";
                ThreadObj.ErrorXML += "<ERRORTYPE>EXCEPTION</ERRORTYPE>";
                ThreadObj.ErrorXML += "<ERRORDETAILS>" + System.Security.SecurityElement.Escape(e.StackTrace) + "</ERRORDETAILS>";

                UpdateRequestXML("ERROR", xpNav_MediaRequest, ThreadObj, str_DAMJobId);
            }
            finally
            {
                // Runs on every exit, including the two early returns above.
                AppendToClientLog("Processing completed for RequestID:" + ThreadObj.RequestID, ThreadObj);
            }
        }
        #endregion
        #endregion



        #region Compress Service Wrapper for Zip
        /// <summary>
        /// ZIP branch. It reads the two job files, optionally embeds XMP, zips job\INPUT into
        /// job\OUTPUT\&lt;ZipFileName&gt;.zip, stores the job status through the job web service
        /// and e-mails the requesting user. Returns null on success or a short error text;
        /// OutPutXml is set to null and left so.
        /// </summary>
        public string InvokeZIPPlugin(string JobLocation, out string OutPutXml, string SessionID, string UserID, string TenantName, string Language)
        {
            string JobID = null;
            ZipWrapper Zip = null;
            StringBuilder sbZipFilePath = null;
            StringBuilder sbOutputFilePath = null;
            StringBuilder sbmessageString = null;
            XmlDocument ConfigXMLDoc = null;
            string CompressionLevel = null;
            string CreateSEA = null;
            StringBuilder sbError = null;
            XmlDocument InputXMLDoc = null;
            string NotificationXML = null;
            string DAMJobXML = null;
            bool IsZipError = false;
            string strMetaDataRequired = null;
            string LogRequestID = null;

            XPathDocument xpDoc_Temp = null;
            XPathNavigator xpNav_ErrorTree = null;
            XPathNodeIterator xpNodeIter_Error = null;
            XPathNavigator xPathNavigator = null;
            ALDAMWS DAMWSObj = null;
            ALServiceHeader Header = null;

            OutPutXml = null;
            bool bIsSendNotification = false;
            string NotifyUser = null;
            XmlNode NotifyNode = null;
            try
            {
                string MethodName = "PluginServer_";
                // The job ID is the text after the last backslash of the job folder, so a folder
                // ending in \J_ZIP_42 gives J_ZIP_42. With a new GUID it forms the log request ID
                // PluginServer_J_ZIP_42_<guid>.
                string strJobID = JobLocation.Substring(JobLocation.LastIndexOf("\\") + 1);
                string Seperator = "_";
                Guid g = Guid.NewGuid();
                LogRequestID = MethodName + strJobID + Seperator + g.ToString();
                ALCommon.WriteLog(TenantName, "PluginService", LogRequestID, SessionID,
                "InvokePlugin Method Start. JobLocation: " + JobLocation);

                sbOutputFilePath = new StringBuilder();
                sbZipFilePath = new StringBuilder();
                sbmessageString = new StringBuilder();
                ConfigXMLDoc = new XmlDocument();
                InputXMLDoc = new XmlDocument();
                sbError = new StringBuilder();
                Zip = new ZipWrapper();

                JobPath = JobLocation;
                JobID = JobPath.Substring(JobPath.LastIndexOf("\\") + 1);

                // m_JobID is set only here, so NTFSCleanup sees the job ID of this ZIP run.
                m_JobID = JobID;
                #region Step 1: Read Configuration file and Input File.
                sbmessageString.Remove(0, sbmessageString.Length);
                sbmessageString.AppendFormat(@"{0}\Configuration.xml", JobPath);
                // Load throws if Configuration.xml is missing or malformed, which lands in the
                // catch below as "Failed to create the ZIP file".
                ConfigXMLDoc.Load(sbmessageString.ToString());

                sbmessageString.Remove(0, sbmessageString.Length);
                sbmessageString.AppendFormat(@"{0}\Input.xml", JobPath);
                InputXMLDoc.Load(sbmessageString.ToString());

                // The session values passed in are overwritten by Input.xml SESSIONINFO. The
                // web-service header and the notifications use these, not the request header
                // values.
                UserID = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/USERID").InnerText;
                Language = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/LANGUAGE").InnerText;
                TenantName = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/TENANTNAME").InnerText;
                SessionID = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/SESSIONID").InnerText;
                // These two paths are evaluated from the document node, so Input.xml's root must
                // be BATCHDOWNLOAD. The SESSIONINFO lookups above are relative to whatever the
                // root element is.
                JobName = InputXMLDoc.SelectSingleNode("BATCHDOWNLOAD/JOBINFO/JOBNAME").InnerText;
                DAMJobID = InputXMLDoc.SelectSingleNode("BATCHDOWNLOAD/JOBINFO/DAMJOBID").InnerText;

                //Setting up the DAM WS
                Header = new ALServiceHeader();
                // Convert.ToUInt64 throws on non-numeric user or session IDs, ending this method
                // in its catch block.
                Header.UserID = Convert.ToUInt64(UserID);
                Header.Language = Language;
                Header.TenantName = TenantName;
                Header.SessionID = Convert.ToUInt64(SessionID);

                DAMWSObj = new ALDAMWS();
                DAMWSObj.ALServiceHeaderValue = Header;
                // The job web-service endpoint comes from the application setting "ALDAMWS".
                DAMWSObj.Url = ConfigurationManager.AppSettings["ALDAMWS"];

                ZipFileName = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/ZIPFILENAME").InnerText;
                CompressionLevel = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/COMPRESSIONLEVEL").InnerText;
                CreateSEA = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/CREATESEA").InnerText;
                // The comparison ignores case, so "true", "True" and "TRUE" enable a
                // self-extracting archive. Any other text, including an empty element, disables
                // it.
                if (CreateSEA.ToUpper() == "TRUE")
                {
                    Zip.CreateSEA = true;
                }
                else
                {
                    Zip.CreateSEA = false;
                }

                NotifyNode = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/NOTIFYUSER");
                if (NotifyNode != null)
                    NotifyUser = NotifyNode.InnerText;

                // Only the texts "0", "1", "6" and "9" map to distinct levels. Anything else, such
                // as "3", "best" or an empty value, falls to Best, the same as "9".
                switch (CompressionLevel)
                {
                    case "0":
                        Zip.CompressionLevel = ZipWrapper.CompressionLevelEnum.Store;
                        break;

                    case "1":
                        Zip.CompressionLevel = ZipWrapper.CompressionLevelEnum.Fastest;
                        break;

                    case "6":
                        Zip.CompressionLevel = ZipWrapper.CompressionLevelEnum.Typical;
                        break;

                    case "9":
                        Zip.CompressionLevel = ZipWrapper.CompressionLevelEnum.Best;
                        break;

                    default:
                        Zip.CompressionLevel = ZipWrapper.CompressionLevelEnum.Best;
                        break;
                }
                #endregion

                #region Embedding XMP into original files
                // METADATAREQUIRED is an attribute on the Input.xml root. GetAttribute returns ""
                // when it is absent, so embedding is skipped unless the value is TRUE in any case.
                strMetaDataRequired = InputXMLDoc.DocumentElement.GetAttribute("METADATAREQUIRED");
                if (!String.IsNullOrEmpty(strMetaDataRequired) && (strMetaDataRequired.ToUpper() == "TRUE"))
                {
                    AppendToClientLog("Start Processing EmbeddXMPInToOriginalFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);
                    NotificationXML = EmbeddXMPInToOriginalFiles(InputXMLDoc, JobPath);
                    // A non-empty result is an ERRORCOLLECTION meaning at least one file failed.
                    // The job still zips, but it ends as "Done with Warnings" unless the zip step
                    // fails too.
                    if (!String.IsNullOrEmpty(NotificationXML))
                    {
                        IsErrorOccured = true;
                        bIsSendNotification = true;
                        xpDoc_Temp = new XPathDocument(new StringReader(NotificationXML));
                        xpNav_ErrorTree = xpDoc_Temp.CreateNavigator();

                        // Each ERROR element becomes one plain message in sb_ErrorCollection and
                        // one JOBERROR entry. The entry uses the asset name as message and the
                        // ERRORMESSAGE text as details.
                        xpNodeIter_Error = xpNav_ErrorTree.Select("ERRORCOLLECTION/ERROR");
                        while (xpNodeIter_Error.MoveNext())
                        {
                            sbError.Remove(0, sbError.Length);
                            xPathNavigator = xpNodeIter_Error.Current.SelectSingleNode("DIGITALASSETNAME");
                            if (xPathNavigator != null)
                            {

                                sbError.AppendFormat("Failed to Embedd XMP into {0}.", xPathNavigator.Value);
                            }
                            else
                            {

                                sbError.Append("Failed to Embedd XMP.");
                            }
                            sb_ErrorCollection.Append(sbError.ToString());
                            xPathNavigator = xpNodeIter_Error.Current.SelectSingleNode("ERRORMESSAGE");
                            LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), xPathNavigator.Value, null, ""), ErrorType.Error);
                            AppendToClientLog("EmbeddXMPInToOriginalFiles Error:" + sbError.ToString(), ThreadObj);
                        }
                    }
                    AppendToClientLog("End Processing EmbeddXMPInToOriginalFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);
                }
                #endregion

                #region Step 2: Call Zip.

                AppendToClientLog("Start Processing ZipFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);

                // Despite the names, sbOutputFilePath is the source folder job\INPUT, and
                // sbZipFilePath is the destination job\OUTPUT, created here if missing.
                sbOutputFilePath.AppendFormat(@"{0}\INPUT", JobPath);
                sbZipFilePath.AppendFormat(@"{0}\OUTPUT", JobPath);

                if (!Directory.Exists(sbZipFilePath.ToString()))
                {
                    Directory.CreateDirectory(sbZipFilePath.ToString());
                }

                NotificationXML = Zip.ZipFiles(sbOutputFilePath.ToString(), sbZipFilePath.ToString(), ZipFileName);
                // An empty result or "SUCCESS" in any case counts as success. Any other text is
                // the error itself: it is appended to the collection and logged as both message
                // and details.
                if (!String.IsNullOrEmpty(NotificationXML) && (String.Compare(NotificationXML, "SUCCESS", true) != 0))
                {
                    IsZipError = true;
                    IsErrorOccured = true;
                    sb_ErrorCollection.Append(NotificationXML);
                    LogError(DAMWSObj, JobID, PrepareErrorMessageXml(NotificationXML, NotificationXML, null, ""), ErrorType.Error);

                }
                AppendToClientLog("End Processing ZipFiles for RequestID:" + ThreadObj.RequestID + " ErrorXML:" + NotificationXML, ThreadObj);
                #endregion

                #region Step 3: Update Job and notify user
                // Status precedence: a zip failure gives "Error", else XMP failures give "Done
                // with Warnings", else "Done". Only the clean case deletes the INPUT folder
                // through NTFSCleanup.
                if (IsZipError)
                {
                    DAMJobXML = FormDamJobXML(JobID, "Error", InputXMLDoc.InnerXml);
                }
                else if (bIsSendNotification)
                {
                    DAMJobXML = FormDamJobXML(JobID, "Done with Warnings", InputXMLDoc.InnerXml);
                }
                else
                {
                    NTFSCleanup(sbOutputFilePath.ToString());
                    DAMJobXML = FormDamJobXML(JobID, "Done", InputXMLDoc.InnerXml);
                }

                // UpdateJob returns null on success. Any other value stops the method before the
                // notification and returns "Failed to update DamJob entry".
                NotificationXML = DAMWSObj.UpdateJob(DAMJobXML);

                if (NotificationXML != null)
                {
                    IsErrorOccured = true;

                    sbError.Remove(0, sbError.Length);
                    sbError.Append("Failed to update DamJob entry");
                    sb_ErrorCollection.AppendFormat("{0}", sbError.ToString());
                    LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), sbError.ToString(), "ZIP_EXE_JOBUPDATIONFAILED", ""), ErrorType.Error);
                    return sbError.ToString();
                }

                NotifyUser = "TRUE";
                if (String.Compare(NotifyUser, "TRUE", true) == 0)
                {
                    AppendToClientLog("Start Processing StampNotification for RequestID:" + ThreadObj.RequestID, ThreadObj);

                    // ZipFilePath must be set before StampNotification, whose GetFileSize call
                    // measures this file. With ZipFileName Photos the path is
                    // job\OUTPUT\Photos.zip.
                    ZipFilePath = string.Format(@"{0}\{1}.zip", sbZipFilePath, ZipFileName);

                    // The negated zip flag selects the success or error wording of the mail. A
                    // non-null result only adds an error; the job status already stored is not
                    // changed.
                    NotificationXML = StampNotification(!IsZipError, NotificationXML, InputXMLDoc, ConfigXMLDoc,
                    SessionID, UserID, TenantName, Language, ZipFileName);
                    if (NotificationXML != null)
                    {
                        sbError.Remove(0, sbError.Length);
                        sbError.Append("Failed to stamp notification");
                        IsErrorOccured = true;

                        sb_ErrorCollection.Append(sbError.ToString());
                        LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", "ZIP_EXE_STAMPNOTIFICATIONFAILED", ""), ErrorType.Error);
                    }
                    AppendToClientLog("End Processing StampNotification for RequestID:" + ThreadObj.RequestID + " ErrorXML:" + NotificationXML, ThreadObj);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in the steps above becomes "Failed to create the ZIP file :
                // <message>" and is logged with the Warning type, which LogError writes as
                // EXCEPTION. The end-of-method log line is skipped.
                sbError.Remove(0, sbError.Length);
                sbError.AppendFormat("Failed to create the ZIP file : {0}", ex.Message);
                IsErrorOccured = true;

                sb_ErrorCollection.Append(sbError.ToString());
                LogError(DAMWSObj, JobID, PrepareErrorMessageXml(ex.Message, sbError.ToString(), null, ""), ErrorType.Warning);
                return sbError.ToString();
            }
            // Reached only when no step threw and UpdateJob succeeded. Notification failures are
            // reported through IsErrorOccured, not through the return value.
            ALCommon.WriteLog(TenantName, "PluginService", LogRequestID, SessionID,
            "InvokePlugin Method End. JobLocation: " + JobLocation);
            #region Return statement
            return null;
            #endregion
        }
        #endregion

        #region Compress Service Wrapper for FTP
        /// <summary>
        /// FTP branch. It reads the job files, optionally embeds XMP, uploads the files of
        /// job\INPUT with FTPClient, marks failed assets in Input.xml, optionally mails a list of
        /// addresses, then stores the job status. Returns null or an error text; OutPutXml is set
        /// to null and left so.
        /// </summary>
        public string InvokeFTPPlugin(string JobLocation, out string OutPutXml, string SessionID, string UserID, string TenantName, string Language)
        {
            string JobID = null;
            FTPClient FtpObj = null;
            StringBuilder sbFTPPath = null;
            StringBuilder sbOutputFilePath = null;
            StringBuilder sbmessageString = null;
            XmlDocument ConfigXMLDoc = null;
            string HostName = null;
            string UserName = null;
            string Password = null;
            string DestinationFolderName = null;
            string NotificationOnError = null;
            string NotificationOnCompletion = null;

            StringBuilder sbError = null;
            XmlDocument InputXMLDoc = null;
            string NotificationXML = null;
            string str_FailedTransferList = null;
            string[] arr_FilesList = null;
            XmlNode xmlNode_Temp = null;
            XmlNode xmlNode_ErrorAssetNode = null;
            StringBuilder sbNodePath = null;
            bool blTransferFailed = false;
            bool bIsTransferSuccess = false;

            string DAMJobXML = null, ErrorXML = null, NotifyUserList = null;

            string strMetaDataRequired = null;
            XPathDocument xpDoc_Temp = null;
            XPathNavigator xpNav_ErrorTree = null;
            XPathNodeIterator xpNodeIter_Error = null;
            XPathNavigator xPathNavigator = null;
            bool  bIsSendNotification = false;
            ALDAMWS DAMWSObj = null;
            ALServiceHeader Header = null;

            StringBuilder sbJobDetails = null;

            OutPutXml = null;

            try
            {
                sbOutputFilePath = new StringBuilder();
                sbFTPPath = new StringBuilder();
                sbmessageString = new StringBuilder();
                sbNodePath = new StringBuilder();
                ConfigXMLDoc = new XmlDocument();
                InputXMLDoc = new XmlDocument();
                sbError = new StringBuilder();
                FtpObj = new FTPClient();
                sbJobDetails = new StringBuilder();

                JobPath = JobLocation;
                JobID = JobPath.Substring(JobPath.LastIndexOf("\\") + 1);

                #region Step 1: Read Configuration file and Input File.
                sbmessageString.Remove(0, sbmessageString.Length);
                sbmessageString.AppendFormat(@"{0}\Configuration.xml", JobPath);
                ConfigXMLDoc.Load(sbmessageString.ToString());

                sbmessageString.Remove(0, sbmessageString.Length);
                sbmessageString.AppendFormat(@"{0}\Input.xml", JobPath);
                InputXMLDoc.Load(sbmessageString.ToString());


                UserID = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/USERID").InnerText;
                Language = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/LANGUAGE").InnerText;
                TenantName = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/TENANTNAME").InnerText;
                // JOBINFO is looked up relative to the root element here, whereas the ZIP branch
                // uses an absolute BATCHDOWNLOAD path. Both resolve to the same node when
                // BATCHDOWNLOAD is the root.
                JobName = InputXMLDoc.DocumentElement.SelectSingleNode("JOBINFO/JOBNAME").InnerText;
                SessionID = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/SESSIONID").InnerText;

                //Setting up the DAM WS
                Header = new ALServiceHeader();
                Header.UserID = Convert.ToUInt64(UserID);
                Header.Language = Language;
                Header.TenantName = TenantName;
                Header.SessionID = Convert.ToUInt64(SessionID);

                DAMWSObj = new ALDAMWS();
                DAMWSObj.ALServiceHeaderValue = Header;
                DAMWSObj.Url = ConfigurationManager.AppSettings["ALDAMWS"];

                // "//" finds the first element of each name anywhere in Configuration.xml. Each of
                // these seven must exist, otherwise InnerText on null throws and the catch reports
                // "Failed to transfer files".
                HostName = ConfigXMLDoc.SelectSingleNode("//HOSTNAME").InnerText;
                UserName = ConfigXMLDoc.SelectSingleNode("//USERNAME").InnerText;
                Password = ConfigXMLDoc.SelectSingleNode("//PASSWORD").InnerText;
                DestinationFolderName = ConfigXMLDoc.SelectSingleNode("//DESTINATIONDIRECTORY").InnerText;
                NotificationOnError = ConfigXMLDoc.SelectSingleNode("//NOTIFICATIONONERROR").InnerText;
                NotificationOnCompletion = ConfigXMLDoc.SelectSingleNode("//NOTIFICATIONONCOMPLETION").InnerText;
                NotifyUserList = ConfigXMLDoc.SelectSingleNode("//NOTIFYUSERSLIST").InnerText;

                FtpObj.HostName = HostName;
                FtpObj.UserName = UserName;
                FtpObj.Password = Password;
                FtpObj.DestinationFolderName = DestinationFolderName;

                // The job ID is the folder name. The next statement passes only the text after the
                // last underscore of JobName, so a name with no underscore is passed whole.
                FtpObj.JobID = JobID;
                //Remove prefix "J_FTP_"
                FtpObj.JobName = JobName.Substring(JobName.LastIndexOf("_") + 1);
                #endregion

                #region Embedding XMP into original files
                // Same METADATAREQUIRED check and error handling as in the ZIP branch, with the
                // error collection held in ErrorXML.
                strMetaDataRequired = InputXMLDoc.DocumentElement.GetAttribute("METADATAREQUIRED");
                if (!String.IsNullOrEmpty(strMetaDataRequired) && (strMetaDataRequired.ToUpper() == "TRUE"))
                {
                    AppendToClientLog("Start Processing EmbeddXMPInToOriginalFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);
                    ErrorXML = EmbeddXMPInToOriginalFiles(InputXMLDoc, JobPath);
                    if (!String.IsNullOrEmpty(ErrorXML))
                    {
                        IsErrorOccured = true;
                        bIsSendNotification = true;
                        xpDoc_Temp = new XPathDocument(new StringReader(ErrorXML));
                        xpNav_ErrorTree = xpDoc_Temp.CreateNavigator();

                        xpNodeIter_Error = xpNav_ErrorTree.Select("ERRORCOLLECTION/ERROR");
                        while (xpNodeIter_Error.MoveNext())
                        {
                            sbError.Remove(0, sbError.Length);
                            xPathNavigator = xpNodeIter_Error.Current.SelectSingleNode("DIGITALASSETNAME");
                            if (xPathNavigator != null)
                            {

                                sbError.AppendFormat("Failed to Embedd XMP into {0}.", xPathNavigator.Value);
                            }
                            else
                            {

                                sbError.Append("Failed to Embedd XMP.");
                            }
                            sb_ErrorCollection.Append(sbError.ToString());
                            xPathNavigator = xpNodeIter_Error.Current.SelectSingleNode("ERRORMESSAGE");
                            LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), xPathNavigator.Value, null, ""), ErrorType.Error);
                            AppendToClientLog("EmbeddXMPInToOriginalFiles Error:" + sbError.ToString(), ThreadObj);
                        }
                    }
                    AppendToClientLog("End Processing EmbeddXMPInToOriginalFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);
                }
                #endregion

                #region Step 2: Call Transfer.

                AppendToClientLog("Start Processing FTP Transfer for RequestID:" + ThreadObj.RequestID, ThreadObj);

                sbOutputFilePath.AppendFormat(@"{0}\INPUT", JobPath);

                // Transfer returns an empty value on success. On failure, FailedFileList can hold
                // a comma-separated list of the file names that were not sent.
                ErrorXML = FtpObj.Transfer(sbOutputFilePath.ToString());
                if (!String.IsNullOrEmpty(ErrorXML))
                {
                    blTransferFailed = true;
                    if (!String.IsNullOrEmpty(FtpObj.FailedFileList))
                    {
                        blTransferFailed = true;
                        str_FailedTransferList = FtpObj.FailedFileList;

                        // Each trimmed name is matched against a DOWNLOADFILENAME, and that
                        // element's parent gets Status="Error". For a list of "a.jpg, b.png", two
                        // parents are marked.
                        arr_FilesList = str_FailedTransferList.Split(',');
                        for (int Index = 0; Index < arr_FilesList.Length; Index++)
                        {
                            sbNodePath.Remove(0, sbNodePath.Length);
                            sbNodePath.AppendFormat("//DOWNLOADFILENAME[text()={0}]", ALXmlUtil.GetXpathValueString(arr_FilesList[Index].Trim()));
                            xmlNode_ErrorAssetNode = InputXMLDoc.SelectSingleNode(sbNodePath.ToString());
                            xmlNode_Temp = xmlNode_ErrorAssetNode.ParentNode;
                            ((XmlElement)xmlNode_Temp).SetAttribute("Status", "Error");
                        }
                        sbError.Remove(0, sbError.Length);
                        sbError.AppendFormat("Failed to transfer following files : {0}", ALCommon.TrimAndReplaceSpecialChars(FtpObj.FailedFileList));
                    }

                    // The transfer's own error text is logged as the details. The message is the
                    // failed-file sentence when a list was returned.
                    LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), ErrorXML, null, ""), ErrorType.Error);
                }

                AppendToClientLog("End Processing FTP Transfer for RequestID:" + ThreadObj.RequestID, ThreadObj);
                #endregion

                #region Step 3: Update Job and notify user
                // Same status precedence as the ZIP branch, but no INPUT cleanup follows the
                // "Done" case here. InputXMLDoc now carries the Status attributes set above.
                if (blTransferFailed)
                {
                    DAMJobXML = FormDamJobXML(JobID, "Error", InputXMLDoc.InnerXml);
                }
                else if (bIsSendNotification)
                {
                    DAMJobXML = FormDamJobXML(JobID, "Done with Warnings", InputXMLDoc.InnerXml);
                }
                else
                {
                    DAMJobXML = FormDamJobXML(JobID, "Done", InputXMLDoc.InnerXml);
                }

                // The details are built after the failed assets are marked, so the FAILEDFILELIST
                // in the mail reflects this transfer.
                sbJobDetails = PrepareJobDetailsXML(ConfigXMLDoc, InputXMLDoc);


                // Each flag must equal "TRUE" exactly, case-sensitive. Either one enables the same
                // mail for both outcomes, and an empty NOTIFYUSERSLIST disables it.
                if ((!String.IsNullOrEmpty(NotificationOnError) && (NotificationOnError.Equals("TRUE"))) ||
                    (!String.IsNullOrEmpty(NotificationOnCompletion) && NotificationOnCompletion.Equals("TRUE")))
                {
                    if (!String.IsNullOrEmpty(NotifyUserList))
                    {
                        AppendToClientLog("Start Processing StampFTPNotification for RequestID:" + ThreadObj.RequestID, ThreadObj);

                        bIsTransferSuccess = !blTransferFailed;
                        // The error text is whatever sbError holds at this point: the failed-file
                        // sentence after a transfer failure, otherwise empty.
                        NotificationXML = StampFTPNotification(bIsTransferSuccess, sbError.ToString(), NotifyUserList, sbJobDetails,
                        SessionID, UserID, TenantName, Language);
                        if (NotificationXML != null)
                        {
                            sbError.Remove(0, sbError.Length);
                            sbError.Append("Failed to stamp notification");
                            IsErrorOccured = true;
                            sb_ErrorCollection.Append(sbError.ToString());
                            LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", "FTP_EXE_STAMPNOTIFICATIONFAILED", ""), ErrorType.Error);
                        }
                        AppendToClientLog("End Processing StampFTPNotification for RequestID:" + ThreadObj.RequestID + " ErrorXML: " + NotificationXML, ThreadObj);
                    }
                }


                // Unlike the ZIP branch, the mail is sent before the job status is stored, and an
                // UpdateJob failure does not return early. Both paths end in the final return
                // null.
                NotificationXML = DAMWSObj.UpdateJob(DAMJobXML);

                if (NotificationXML != null)
                {
                    sbError.Remove(0, sbError.Length);
                    sbError.Append("Failed to update DamJob entry");
                    IsErrorOccured = true;

                    sb_ErrorCollection.Append(sbError.ToString());
                    LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", "FTP_EXE_JOBUPDATIONFAILED", ""), ErrorType.Error);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception becomes "Failed to transfer files : <message>". It is logged with
                // the Warning type, written as EXCEPTION, and only the raw exception message goes
                // into the entry.
                sbError.Remove(0, sbError.Length);
                sbError.AppendFormat("Failed to transfer files : {0}", ex.Message);
                IsErrorOccured = true;

                sb_ErrorCollection.Append(sbError.ToString());
                LogError(DAMWSObj, JobID, PrepareErrorMessageXml(ex.Message, "", null, ""), ErrorType.Warning);
                return sbError.ToString();
            }
            return null;
        }
        #endregion

        #region Compress Service Wrapper for Copy Service

        /// <summary>
        /// COPY branch. For each configured user it copies the files of job\INPUT into
        /// DESTINATIONDIRECTORY\&lt;user&gt;\&lt;FOLDERNAME&gt; and mails that user's paired
        /// address. If every user succeeded, it mails the sender; then it stores the job status.
        /// Returns null or an error text; OutPutXml is set to null and left so.
        /// </summary>
        public string InvokeCOPYPlugin(string JobLocation, out string OutPutXml, string SessionID, string UserID, string TenantName, string Language)
        {
            string JobID = null;
            StringBuilder sbOutputFilePath = null;
            StringBuilder sbmessageString = null;
            XmlDocument ConfigXMLDoc = null;
            StringBuilder sbError = null;
            XmlDocument InputXMLDoc = null;
            string NotificationXML = null;
            string DestPath = null;
            string UserName = null;
            string NotifyUserList = null;
            string NotifySender = null;
            string DownloadFolderName = null;
            bool bIsCopyError = false;
            bool bIsSendNotification = false;
            ALDAMWS DAMWSObj = null;
            ALServiceHeader Header = null;
            XPathDocument UserListDoc = null;
            XPathNavigator UserListNavigator = null;
            XPathNavigator UserNameNavigator = null;
            bool OverwriteFiles = false;
            StringBuilder sb_UserList = null;
            // A single comma separator, used with RemoveEmptyEntries below, so "anna,,ben," splits
            // into anna and ben.
            string[] ARR_STR_UserNames = { "," };
            string[] arrUsers = null;
            string[] arrNotifyUser = null;
            string NotificationDetailsXML = null;
            string UserFolderPath = null;
            string DisplayDownloadFolderName = null;
            int intCount = 0;
            string str_DAMWSFolderName = null;

            OutPutXml = null;

            try
            {
                sbmessageString = new StringBuilder(50);
                sbOutputFilePath = new StringBuilder(50);
                ConfigXMLDoc = new XmlDocument();
                InputXMLDoc = new XmlDocument();
                sbError = new StringBuilder(100);
                sb_UserList = new StringBuilder(100);
                JobPath = JobLocation;
                JobID = JobPath.Substring(JobPath.LastIndexOf("\\") + 1);

                #region Step 1: Read Configuration file and Input File.
                sbmessageString.Remove(0, sbmessageString.Length);
                sbmessageString.AppendFormat(@"{0}\Configuration.xml", JobPath);
                ConfigXMLDoc.Load(sbmessageString.ToString());


                sbmessageString.Remove(0, sbmessageString.Length);
                sbmessageString.AppendFormat(@"{0}\Input.xml", JobPath);
                InputXMLDoc.Load(sbmessageString.ToString());

                UserID = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/USERID").InnerText;
                Language = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/LANGUAGE").InnerText;
                TenantName = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/TENANTNAME").InnerText;
                SessionID = InputXMLDoc.DocumentElement.SelectSingleNode("SESSIONINFO/SESSIONID").InnerText;

                //Setting up the DAM WS
                Header = new ALServiceHeader();
                Header.UserID = Convert.ToUInt64(UserID);
                Header.Language = Language;
                Header.TenantName = TenantName;
                Header.SessionID = Convert.ToUInt64(SessionID);

                DAMWSObj = new ALDAMWS();
                DAMWSObj.ALServiceHeaderValue = Header;
                DAMWSObj.Url = ConfigurationManager.AppSettings["ALDAMWS"];

                // USERNAME holds the comma-separated target user folders, and NOTIFYUSERSLIST the
                // addresses paired with them by position. These and NOTIFYSENDER and FOLDERNAME
                // must exist in Configuration.xml.
                DestPath = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/DESTINATIONDIRECTORY").InnerText;
                UserName = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/USERNAME").InnerText;
                NotifyUserList = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/NOTIFYUSERSLIST").InnerText;
                NotifySender = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/NOTIFYSENDER").InnerText;
                DownloadFolderName = ConfigXMLDoc.SelectSingleNode("CONFIGURATION/FOLDERNAME").InnerText;

                // The configured USERLIST element is copied into its own XPath document, which is
                // later searched by LOGINNAME to format each user's display name.
                UserListDoc = new XPathDocument(new StringReader(ConfigXMLDoc.SelectSingleNode("CONFIGURATION/USERLIST").OuterXml));
                if (UserListDoc != null)
                {
                    UserListNavigator = UserListDoc.CreateNavigator();
                }
                // OVERWRITEFILES is optional and must be exactly "TRUE". Otherwise existing files
                // are kept, and new copies get a numbered name from getUniqueFileName.
                if (ConfigXMLDoc.SelectSingleNode("CONFIGURATION/OVERWRITEFILES") != null)
                {
                    if (ConfigXMLDoc.SelectSingleNode("CONFIGURATION/OVERWRITEFILES").InnerText == "TRUE")
                    {
                        OverwriteFiles = true;
                    }
                }

                sbOutputFilePath.AppendFormat(@"{0}\INPUT", JobPath);
                #endregion

                #region Embedding XMP into original files
                string strMetaDataRequired = InputXMLDoc.DocumentElement.GetAttribute("METADATAREQUIRED");
                if (!String.IsNullOrEmpty(strMetaDataRequired) && (strMetaDataRequired.ToUpper() == "TRUE"))
                {
                    AppendToClientLog("Start Processing EmbeddXMPInToOriginalFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);
                    NotificationXML = EmbeddXMPInToOriginalFiles(InputXMLDoc, JobPath);
                    if (!String.IsNullOrEmpty(NotificationXML))
                    {
                        IsErrorOccured = true;
                        bIsSendNotification = true;
                        XPathDocument xpDoc_Temp = new XPathDocument(new StringReader(NotificationXML));
                        XPathNavigator xpNav_Error = xpDoc_Temp.CreateNavigator();
                        XPathNodeIterator xpNodeIter_Error = xpNav_Error.Select("ERRORCOLLECTION/ERROR");
                        XPathNavigator xPathNavigator;
                        XPathNavigator xpNav_ErrorMessage;
                        while (xpNodeIter_Error.MoveNext())
                        {
                            sbError.Remove(0, sbError.Length);
                            // Here the embedding error text goes into the message itself, whereas
                            // the ZIP and FTP branches pass it to PrepareErrorMessageXml as the
                            // separate details.
                            xpNav_ErrorMessage = xpNodeIter_Error.Current.SelectSingleNode("ERRORMESSAGE");
                            if ((xPathNavigator = xpNodeIter_Error.Current.SelectSingleNode("DIGITALASSETNAME")) != null)
                            {

                                sbError.AppendFormat("Failed to Embedd XMP into {0}. Error: {1}", xPathNavigator.Value, xpNav_ErrorMessage.Value);
                            }
                            else
                            {
                                sbError.Append("Failed to Embedd XMP.");
                            }
                            sb_ErrorCollection.Append(sbError.ToString());
                            LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", null, ""), ErrorType.Error);
                        }
                    }
                    AppendToClientLog("End Processing EmbeddXMPInToOriginalFiles for RequestID:" + ThreadObj.RequestID, ThreadObj);
                }
                #endregion

                #region Step 2: Call Transfer.

                AppendToClientLog("Start Processing copy files to Network folder for RequestID:" + ThreadObj.RequestID, ThreadObj);

                // Users and notify addresses are paired by index: the nth user folder is announced
                // to the nth address through intCount.
                arrUsers = UserName.Split(ARR_STR_UserNames, StringSplitOptions.RemoveEmptyEntries);
                arrNotifyUser = NotifyUserList.Split(ARR_STR_UserNames, StringSplitOptions.RemoveEmptyEntries);

                sb_UserList.Append("<USERLIST>");

                foreach (string str_UserName in arrUsers)
                {
                    // Each user starts from a fresh copy of JOBINFO, which CopyFiles extends with
                    // the destination folder and per-file entries.
                    NotificationDetailsXML = InputXMLDoc.SelectSingleNode("BATCHDOWNLOAD/JOBINFO").OuterXml;
                    NotificationXML = CopyFiles(str_UserName, sbOutputFilePath.ToString(),
                    DestPath, DownloadFolderName, ref InputXMLDoc, ref NotificationDetailsXML,
                    out UserFolderPath, OverwriteFiles);
                    // Keeps the last segment of the folder name: "Batch\Week1" gives "Week1". A
                    // name without a backslash is kept whole, because LastIndexOf returns -1 and
                    // the substring starts at 0.
                    DisplayDownloadFolderName = DownloadFolderName.Substring(DownloadFolderName.LastIndexOf(@"\") + @"\".Length);
                    if (!String.IsNullOrEmpty(NotificationXML))
                    {
                        bIsCopyError = true;
                        // sbError is not cleared between users, so messages from every failing
                        // user accumulate. Any content makes the whole job report an error below.
                        sbError.AppendFormat("Failed to Send Files to Folder : {0}", NotificationXML);
                    }
                    else
                    {
                        // A user gets a mail only after a successful copy and only if USERLIST has
                        // a USER whose LOGINNAME equals the folder user. The formatted name is
                        // then inserted just before </JOBINFO>.
                        UserNameNavigator = UserListNavigator.SelectSingleNode("USERLIST/USER[LOGINNAME=" + ALXmlUtil.GetXpathValueString(str_UserName) + "]");
                        if (UserNameNavigator != null)
                        {
                            NotificationDetailsXML = NotificationDetailsXML.Replace("</JOBINFO>", "<USERNAME>" + ALCommon.GetFormattedUserName(UserNameNavigator) + "</USERNAME></JOBINFO>");

                            // With fewer addresses than users, later users get no mail.
                            // NotificationXML then still holds CopyFiles' null result, so no error
                            // is recorded.
                            if (arrNotifyUser.Length > intCount)
                            {
                                NotificationXML = StampCOPYNotification("5607", DisplayDownloadFolderName, arrNotifyUser[intCount].ToString(), NotificationDetailsXML,
                                 SessionID, UserID, TenantName, Language);
                            }
                            if (NotificationXML != null)
                            {
                                bIsCopyError = true;
                                sbError.AppendFormat("Failed to stamp notification: {0}", NotificationXML);
                            }
                        }
                    }
                    // The counter advances for failed users too, which keeps the positional
                    // pairing of users and addresses intact.
                    intCount++;
                    // The sender's summary lists "user : folder" for each user. A failed copy
                    // shows an empty folder, because CopyFiles sets UserFolderPath to "" on error.
                    sb_UserList.AppendFormat("<USER>{0} : {1}</USER>", str_UserName, UserFolderPath);
                }
                sb_UserList.Append("</USERLIST>");
                sb_UserList.AppendFormat("<DOWNLOADFOLDER>{0}</DOWNLOADFOLDER>", DownloadFolderName.Substring(DownloadFolderName.LastIndexOf(@"\") + @"\".Length));

                // Any accumulated error marks the job and suppresses the sender mail. The sender
                // is notified only when every user's copy and mail succeeded.
                if (sbError.Length > 0)
                {
                    IsErrorOccured = true;
                    sb_ErrorCollection.Append(sbError.ToString());
                    LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", null, ""), ErrorType.Error);
                    AppendToClientLog("End Processing copy files to Network folder for RequestID:" + ThreadObj.RequestID + "Error: " + sbError.ToString(), ThreadObj);
                }
                else
                {
                    if (!String.IsNullOrEmpty(NotifySender))
                    {
                        AppendToClientLog("Start Processing StampCOPYNotificationfor RequestID:" + ThreadObj.RequestID, ThreadObj);

                        str_DAMWSFolderName = InputXMLDoc.SelectSingleNode("BATCHDOWNLOAD/JOBINFO/JOBNAME").InnerText;
                        // The sender mail carries the whole Input.xml plus the USERLIST and
                        // DOWNLOADFOLDER fragment built above, with the job name as subject.
                        NotificationXML = StampCOPYNotification("5608", str_DAMWSFolderName, NotifySender, InputXMLDoc.OuterXml + sb_UserList,
                        SessionID, UserID, TenantName, Language);
                        if (NotificationXML != null)
                        {
                            bIsCopyError = true;
                            sbError.AppendFormat("Failed to stamp notification for Sender: {0}", NotificationXML);
                            IsErrorOccured = true;
                            sb_ErrorCollection.Append(sbError.ToString());
                        }

                        AppendToClientLog("Start Processing StampCOPYNotification for RequestID:" + ThreadObj.RequestID + " ErrorXML: " + NotificationXML, ThreadObj);
                    }
                }
                #endregion

                #region Step 3: Update Job and notify user
                // Status precedence: a copy or mail error gives "Error", else XMP failures give
                // "Done with Warnings", else "Done". InputXMLDoc includes the ACTUALFILENAME
                // entries CopyFiles added.
                if (bIsCopyError)
                {
                    NotificationXML = FormDamJobXML(JobID, "Error", InputXMLDoc.InnerXml);
                }
                else if (bIsSendNotification)
                {
                    NotificationXML = FormDamJobXML(JobID, "Done with Warnings", InputXMLDoc.InnerXml);
                }
                else
                {
                    NotificationXML = FormDamJobXML(JobID, "Done", InputXMLDoc.InnerXml);
                }

                // The same variable first holds the job XML and then the UpdateJob result, where
                // null means success.
                NotificationXML = DAMWSObj.UpdateJob(NotificationXML);

                if (NotificationXML != null)
                {
                    sbError.Remove(0, sbError.Length);
                    sbError.Append("Failed to update DamJob entry");
                    IsErrorOccured = true;
                    sb_ErrorCollection.Append(sbError.ToString());
                    LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", null, ""), ErrorType.Error);
                    return sbError.ToString();
                }


                #endregion
            }
            catch (Exception ex)
            {
                // Any exception becomes "Failed to Send Files to Folder : <message>" and is logged
                // with the Warning type, which LogError writes as EXCEPTION.
                sbError.Remove(0, sbError.Length);
                sbError.AppendFormat("Failed to Send Files to Folder : {0}", ex.Message);
                IsErrorOccured = true;
                sb_ErrorCollection.Append(sbError.ToString());
                LogError(DAMWSObj, JobID, PrepareErrorMessageXml(sbError.ToString(), "", null, ""), ErrorType.Warning);
                return sbError.ToString();
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Wraps one error in a JOBERROR document that names the application, the error type, the
        /// message and the owning job, and sends it through the web service's LogError. The return
        /// value is null in every case, since nothing assigns it.
        /// </summary>
        private string LogError(ALDAMWS DAMWSObj, string DAMJobID, string ErrorMessage, ErrorType ErrorTypeValue)
        {
            string strErrorXML = null;
            XmlDocument xDoc_ErrorXML = null;
            XmlNode xNode_Error = null;
            XmlNode xNode_ErrorChild = null;
            XmlNode xNode_ErrorChild1 = null;
            string NotificationXML = null;

            xDoc_ErrorXML = new XmlDocument();
            xNode_Error = xDoc_ErrorXML.CreateElement("JOBERROR");

            xNode_ErrorChild = xDoc_ErrorXML.CreateElement("APPLICATIONNAME");
            xNode_ErrorChild.InnerText = ThreadObj.ApplicationName;
            xNode_Error.AppendChild(xNode_ErrorChild);

            xNode_ErrorChild = xDoc_ErrorXML.CreateElement("ERRORTYPE");
            // ErrorType.Error maps to "ERROR". Every other value, such as the Warning used in the
            // plugin catch blocks, is written as "EXCEPTION".
            if (ErrorTypeValue == ErrorType.Error)
                xNode_ErrorChild.InnerText = "ERROR";
            else
                xNode_ErrorChild.InnerText = "EXCEPTION";
            xNode_Error.AppendChild(xNode_ErrorChild);

            xNode_ErrorChild = xDoc_ErrorXML.CreateElement("ERRORMESSAGE");
            xNode_ErrorChild1 = xDoc_ErrorXML.CreateElement("ERROR");
            // The helper is given the message built by PrepareErrorMessageXml with the ERROR tags,
            // and its result is set as InnerXml, so it must be well-formed markup.
            xNode_ErrorChild1.InnerXml = ALCommon.GetInnerValue(ref ErrorMessage, "<ERROR>", "</ERROR>");
            xNode_ErrorChild.AppendChild(xNode_ErrorChild1);
            xNode_Error.AppendChild(xNode_ErrorChild);

            // A relation element links the error to its job: TYPE="RELATION", PARENTID="TRUE" and
            // the job ID as text.
            xNode_ErrorChild = xDoc_ErrorXML.CreateElement("DAMJOB_JOBERROR");
            ((XmlElement)xNode_ErrorChild).SetAttribute("TYPE", "RELATION");
            ((XmlElement)xNode_ErrorChild).SetAttribute("PARENTID", "TRUE");
            xNode_ErrorChild.InnerText = DAMJobID;
            xNode_Error.AppendChild(xNode_ErrorChild);


            xDoc_ErrorXML.AppendChild(xNode_Error);
            strErrorXML = xDoc_ErrorXML.InnerXml;

            // strErrorXML is passed by reference, so the service call may replace it. Only the
            // document built above is sent.
            DAMWSObj.LogError(ref strErrorXML);
            return NotificationXML;
        }


        /// <summary>
        /// Builds the DAMJOB element sent to UpdateJob: the job ID, the status text, the whole
        /// Input.xml as nested markup and a COMPLETEDON time.
        /// </summary>
        private string FormDamJobXML(string JobID, string Status, string InputXML)
        {
            XmlDocument xDoc_DamJobXml = null;
            XmlNode xNode_XmlChild1 = null;
            XmlNode xNode_XmlChild2 = null;
            try
            {
                xDoc_DamJobXml = new XmlDocument();
                xNode_XmlChild1 = xDoc_DamJobXml.CreateElement("DAMJOB");

                xNode_XmlChild2 = xDoc_DamJobXml.CreateElement("DAMJOBID");
                xNode_XmlChild2.InnerText = JobID;
                xNode_XmlChild1.AppendChild(xNode_XmlChild2);

                xNode_XmlChild2 = xDoc_DamJobXml.CreateElement("STATUS");
                xNode_XmlChild2.InnerText = Status;
                xNode_XmlChild1.AppendChild(xNode_XmlChild2);

                xNode_XmlChild2 = xDoc_DamJobXml.CreateElement("INPUTXML");
                // InputXML is inserted as markup, so the job record carries Input.xml including
                // any Status or ACTUALFILENAME changes made during the run.
                xNode_XmlChild2.InnerXml = InputXML;
                xNode_XmlChild1.AppendChild(xNode_XmlChild2);

                xNode_XmlChild2 = xDoc_DamJobXml.CreateElement("COMPLETEDON");
                xNode_XmlChild2.InnerXml = ALCommon.CurrentDateTimeToXml();
                xNode_XmlChild1.AppendChild(xNode_XmlChild2);
                // This side effect is what GetZipFileValidityDate counts from, so the link expiry
                // in the ZIP mail starts when this XML is built.
                JobSubmissionTime = DateTime.Now;
                return xNode_XmlChild1.OuterXml;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Xml for error

        /// <summary>
        /// Prepares an Error XML
        /// </summary>
        /// <param name="str_ErrorMessage">
        /// string : A string containing the message to be displayed
        /// </param>
        /// <returns>
        /// string :The Error  in XML format
        /// </returns>
        private string PrepareErrorMessageXml(string str_ErrorMessage, string ErrorDetails,string str_ErrorCode, string str_AdditionalInformation)
        {
            XmlDocument xDoc_Error = null;
            XmlNode XmlChild1 = null;
            XmlNode XmlChild2 = null;

            xDoc_Error = new XmlDocument();
            // MESSAGE and ERRORDETAILS are always written, with their text escaped by InnerText.
            // ERRORCODE and ADDITIONALINFO appear only when non-empty. For ("Failed", "a<b", "E1",
            // "") this gives
            // <ERROR><ERRORCODE>E1</ERRORCODE><MESSAGE>Failed</MESSAGE><ERRORDETAILS>a&lt;b</ERRORDETAILS></ERROR>.
            XmlChild1 = xDoc_Error.CreateElement("ERROR");

            if (!String.IsNullOrEmpty(str_ErrorCode))
            {
                XmlChild2 = xDoc_Error.CreateElement("ERRORCODE");
                XmlChild2.InnerText = str_ErrorCode;
                XmlChild1.AppendChild(XmlChild2);
            }
            XmlChild2 = xDoc_Error.CreateElement("MESSAGE");
            XmlChild2.InnerText = str_ErrorMessage;
            XmlChild1.AppendChild(XmlChild2);

            XmlChild2 = xDoc_Error.CreateElement("ERRORDETAILS");
            XmlChild2.InnerText = ErrorDetails;
            XmlChild1.AppendChild(XmlChild2);


            if (!String.IsNullOrEmpty(str_AdditionalInformation))
            {
                XmlChild2 = xDoc_Error.CreateElement("ADDITIONALINFO");
                // Unlike the other children, ADDITIONALINFO is set as InnerXml, so the caller must
                // pass well-formed markup.
                XmlChild2.InnerXml = str_AdditionalInformation;
                XmlChild1.AppendChild(XmlChild2);
            }
            return XmlChild1.OuterXml;
        }
        #endregion

        #region EmbeddXMPInToOriginalFiles
        /// <summary>
        /// Embeds XMP metadata into the original renditions in job\INPUT. It queries the search
        /// service for the fields named in the facet mapping, then embeds the result into each
        /// matching file. Returns null when nothing failed or no facets are mapped, else an
        /// ERRORCOLLECTION of per-asset failures; the callers test for a non-empty result.
        /// </summary>
        public string EmbeddXMPInToOriginalFiles(XmlDocument BatchDownloadXMLDoc, string str_JobPath)
        {
            StringBuilder sbSearchTenant = null;
            XmlNodeList FacetNodeList = null;
            XmlNodeList XMPPropertyList = null;
            XmlNodeList assetIDList = null;
            StringBuilder sb_Temp = null;
            string DigitalAssetIds = null;
            string strXPath = null;
            string filePath = null;
            string strDigitalAssetsXml = null;
            XPathDocument Doc = null;
            XPathNavigator xpNavigator1 = null;
            XPathNavigator xpNavDocument = null;
            XMPHelper objXMP = null;
            string strXMP = null;
            XmlDocument xDoc_ErrorXml = null;
            XmlNode xNode_ErrorCollection = null;
            XmlNode xNode_Error = null;
            XmlNode xNode_OriginalFileName = null;
            XmlNode xNode_ErrorMessage = null;
            string NotificationXML = null;
            string strErrorMessageXml = null;
            XmlNode RelationshipNode = null;
            XmlNode XmlChild1 = null;
            XmlNode TempXmlNode = null;

            //Retrieve ids for all the original files from the 'BatchDownloadXMLDoc' and concatenate them to get the 'DigitalAssetIds'
            try
            {
                sb_Temp = new StringBuilder(100);
                // Only ASSET elements whose RENDITIONTYPE is 'Original' supply IDs for the search
                // and for the embedding loop below.
                assetIDList = BatchDownloadXMLDoc.SelectNodes("BATCHDOWNLOAD/ASSET[RENDITIONTYPE='Original']/DIGITALASSETID");
                foreach (XmlNode AssetIDNode in assetIDList)
                {
                    // DigitalAssetIds starts null, so the first ID is appended alone and the
                    // variable then becomes ",". IDs 10, 20 and 30 therefore build "10,20,30" for
                    // the IN filter.
                    sb_Temp.Append(DigitalAssetIds + AssetIDNode.InnerText);
                    if (DigitalAssetIds == null)
                        DigitalAssetIds = ",";
                }

                // The mapping node must exist. If it is absent, SelectNodes on null throws, and
                // the catch returns an ERRORCOLLECTION with that exception message.
                TempXmlNode = BatchDownloadXMLDoc.SelectSingleNode("BATCHDOWNLOAD/MetadataFacetMapping");

                FacetNodeList = TempXmlNode.SelectNodes("Solution/FacetToXMP/Facet");

                if (FacetNodeList.Count > 0)
                {
                    SetUpSearchObj();
                    sbSearchTenant = new StringBuilder(256);
                    // The session attributes come from the instance fields filled from the request
                    // header in ProcessMessage, not from Input.xml. Authorization is switched off,
                    // and the IDs go into an IN (...) filter.
                    sbSearchTenant.AppendFormat(@"<SEARCH>
                                                    <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}' SessionID='{3}'/>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
                                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
	                                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
	                                                            <ALIAS>DIGITALASSETID</ALIAS>
                                                            </EXPRESSION>
                                                         </SELECTLIST>
                                		                 <FILTERLIST>
                                                            <FILTER>
                                				                <EXPRESSION>DIGITALASSETID</EXPRESSION>
	                            				                <OPERATOR>IN</OPERATOR>
	                            				                <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
	                            				                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                            				                </FILTER>
                        				                 </FILTERLIST>", str_Language, str_UserID, str_TenantName, str_SessionID, sb_Temp.ToString());

                    // Each facet adds a RELATIONSHIP named by its RelationshipName, selecting
                    // every XMPProperty FieldName under the same alias. A facet without properties
                    // adds an empty RELATIONSHIP.
                    foreach (XmlNode FacetNode in FacetNodeList)
                    {
                        RelationshipNode = FacetNode.Attributes.GetNamedItem("RelationshipName");
                        sbSearchTenant.AppendFormat("<RELATIONSHIP NAME='{0}'>", RelationshipNode.InnerText);
                        //Select fileds that need to be retrieved for XMP
                        XMPPropertyList = FacetNode.SelectNodes("XMP/XMPProperty");
                        if (XMPPropertyList.Count > 0)
                        {
                            sbSearchTenant.Append("<SELECTLIST>");
                            foreach (XmlNode XMPNode in XMPPropertyList)
                            {
                                XmlChild1 = XMPNode.Attributes.GetNamedItem("FieldName");

                                sbSearchTenant.AppendFormat(@"<EXPRESSION>
                                                                        <FIELDNAME>{0}</FIELDNAME>
	                                                                    <ALIAS>{0}</ALIAS>
                                                                  </EXPRESSION>", XmlChild1.InnerText);
                            }
                            sbSearchTenant.Append("</SELECTLIST>");
                        }
                        sbSearchTenant.Append("</RELATIONSHIP>");

                    }


                    sbSearchTenant.Append(@"        </TARGETENTITY>
                					                    </SEARCH>");

                    // The response XML arrives through the ref parameter and is parsed right
                    // after, so an empty response makes XPathDocument throw into the catch.
                    SearchObj.GetHierarchialData(sbSearchTenant.ToString(), ref strDigitalAssetsXml);

                }

                // With no facets there is nothing to embed, and the null result tells the caller
                // the step succeeded.
                if (FacetNodeList.Count == 0)
                    return NotificationXML;
                Doc = new XPathDocument(new StringReader(strDigitalAssetsXml));
                xpNavigator1 = Doc.CreateNavigator();

                foreach (XmlNode node in assetIDList)
                {
                    // The ID is placed unquoted into the predicate. Assets missing from the search
                    // result are skipped without an error.
                    strXPath = "DIGITALASSETCOLLECTION/DIGITALASSET[DIGITALASSETID=" + node.InnerText + "]";
                    //Navigator for the Assets Meta data
                    xpNavDocument = xpNavigator1.SelectSingleNode(strXPath);
                    if (xpNavDocument != null)
                    {
                        objXMP = new XMPHelper(ul_SessionID, ul_UserID, str_Language, str_TenantName);
                        // The file is the ASSET's DOWNLOADFILENAME in job\INPUT, the same folder
                        // the plugins zip, upload or copy afterwards.
                        filePath = str_JobPath + @"\INPUT\" + node.ParentNode.SelectSingleNode("DOWNLOADFILENAME").InnerText;
                        objXMP.GetXMPProcessor(filePath, ref strXMP);

                        // A non-empty result means embedding failed for this file. It is recorded
                        // with the asset's NAME so the caller can report which asset failed.
                        strErrorMessageXml = Welbeza.Metadata.MetadataHandler.EmbedXMPIntoFile(strXMP, filePath, xpNavDocument.OuterXml, TempXmlNode.OuterXml);
                        if(!String.IsNullOrEmpty(strErrorMessageXml))
                        {
                            // The collection is created on the first failure only, so it stays
                            // null, and the method returns null, when every file succeeds.
                            if(xDoc_ErrorXml==null)
                            {
                                xDoc_ErrorXml = new XmlDocument();
                                xNode_ErrorCollection = xDoc_ErrorXml.CreateElement("ERRORCOLLECTION");
                            }
                            xNode_Error = xDoc_ErrorXml.CreateElement("ERROR");
                            xNode_ErrorCollection.AppendChild(xNode_Error);

                            xNode_OriginalFileName = xDoc_ErrorXml.CreateElement("DIGITALASSETNAME");
                            xNode_OriginalFileName.InnerText = node.ParentNode.SelectSingleNode("NAME").InnerText;
                            xNode_Error.AppendChild(xNode_OriginalFileName);

                            xNode_ErrorMessage = xDoc_ErrorXml.CreateElement("ERRORMESSAGE");
                            xNode_ErrorMessage.InnerText = strErrorMessageXml;
                            xNode_Error.AppendChild(xNode_ErrorMessage);
                        }
                    }
                }
                if (xNode_ErrorCollection != null)
                {
                    NotificationXML = xNode_ErrorCollection.OuterXml;
                }
            }
            catch (Exception e)
            {
                // Any exception replaces the errors gathered so far with one ERROR holding the
                // exception message.
                NotificationXML = "<ERRORCOLLECTION><ERROR><ERRORMESSAGE>" + e.Message + "</ERRORMESSAGE></ERROR></ERRORCOLLECTION>";
            }
            return NotificationXML;
        }
        #region SetUp SearchObj
        /// <summary>
        /// A new client is created for each call, with its endpoint taken from the application
        /// setting "ALSearchWS".
        /// </summary>
        private void SetUpSearchObj()
        {
            SearchObj = new Search();
            SearchObj.Url = ConfigurationManager.AppSettings.Get("ALSearchWS");
        }



        #endregion


        #endregion
        #region StampNotification
        /// <summary>
        /// Builds and stamps the ZIP result e-mail to the requesting user. It looks up the user's
        /// address, composes a subject and a MESSAGE with the job details, file size and link
        /// expiry, and adds a status-page link. Returns null on success, otherwise an error XML or
        /// the stamping service's result.
        /// </summary>
        private string StampNotification(bool IsSuccess, string ErrorMessage, XmlDocument InputXML, XmlDocument ConfigXML,
        string SessionID, string UserID, string TenantName, string Language, string ZipFileName)
        {
            StringBuilder sbMessage = null;
            string NotificationXML = "";
            StringBuilder NotifySubject = null;
            string NotificationDetailsXml = "";
            SendNotification NotifyObj = null;
            NotificationHelper NotifyHelperObj = null;
            EmailChannel NotifyByEmailObj = null;
            string NotificationID = "5611";
            string ReceipentEmailID = null;
            string LinkValidity = null;
            string LoginName = null;
            string FileSize = null;
            double TimeReqrdToDownload = 0d;
            XmlNode ChildXmlNode = null;
            XmlNode TempXmlNode = null;
            string NumberSeperator = null;

            NotifySubject = new StringBuilder();
            sbMessage = new StringBuilder();
            NotifyHelperObj = new NotificationHelper();
            string sJobXML = InputXML.OuterXml;
            // Optional settings with defaults: link validity "5" days, decimal separator "." and
            // culture "en-US".
            if (ConfigXML.SelectSingleNode("CONFIGURATION/LINKVALIDITYDURATION") != null)
            {
                LinkValidity = ConfigXML.SelectSingleNode("CONFIGURATION/LINKVALIDITYDURATION").InnerText;
            }
            else
            {
                LinkValidity = "5";
            }
            if (ConfigXML.SelectSingleNode("CONFIGURATION/NUMBERDECIMALSEPERATOR") != null)
            {
                NumberSeperator = ConfigXML.SelectSingleNode("CONFIGURATION/NUMBERDECIMALSEPERATOR").InnerText;
            }
            else
            {
                NumberSeperator = ".";
            }

            if (ConfigXML.SelectSingleNode("CONFIGURATION/CULTURE") != null)
            {
                // strCulture is a field, so this value carries into GetFileSize below, which may
                // blank it.
                strCulture = ConfigXML.SelectSingleNode("CONFIGURATION/CULTURE").InnerText;
            }
            else
            {
                strCulture = "en-US";
            }
            NotifyHelperObj.Init(NotificationID, UserID);

            NotifyByEmailObj = new EmailChannel(PriorityType.Normal, false);

            // The recipient is the job's own user. LoginName is filled by reference for the link,
            // and an empty address returns an error XML without sending anything.
            ReceipentEmailID = GetRecipient(SessionID, UserID, TenantName, Language, ref LoginName);
            if (String.IsNullOrEmpty(ReceipentEmailID))
            {
                return PrepareErrorMessageXml("Error while sending email, receipent email ID is null.",null, null, null);
            }


            NotifyByEmailObj.AddRecipient("TO", ReceipentEmailID.Trim(), "", "");
            NotifyHelperObj.AddChannel(NotifyByEmailObj);

            #region tags to pass in Message xml of Notification
            // The flag is written lowercase, as IsSuccess='true' or IsSuccess='false'.
            sbMessage.AppendFormat(@"<MESSAGE IsSuccess='{0}'>", IsSuccess.ToString().ToLower());

            if (IsSuccess)
            {
                sbMessage.AppendFormat(@"{0}", "The files have been compressed successfully.");
                NotifySubject.AppendFormat(@"Zip file created successfully: {0}", ZipFileName);
            }
            else
            {
                sbMessage.AppendFormat(@"{0}", "There are errors in compressing files.");
                NotifySubject.AppendFormat(@"Compression Job {0}: Error", JobName);
                if (!String.IsNullOrEmpty(ErrorMessage))
                {
                    sbMessage.Append("<ERRORMESSAGE>" + ErrorMessage + "</ERRORMESSAGE>");
                }
            }
            // FileSize stays null when the zip is missing or empty, so the FILESIZE element added
            // below is empty.
            GetFileSize(ZipFilePath, NumberSeperator, ref FileSize, ref TimeReqrdToDownload);
            #region To Append FileSize in Message Xml
            TempXmlNode = InputXML.SelectSingleNode(@"BATCHDOWNLOAD/JOBINFO");
            if (TempXmlNode != null)
            {
                // The element is added to the caller's Input.xml document, so it remains in that
                // XmlDocument after this method returns.
                ChildXmlNode = InputXML.CreateElement("FILESIZE");
                ChildXmlNode.InnerText = FileSize;
                TempXmlNode.AppendChild(ChildXmlNode);
            }
            #endregion

            // The details embed the full Input.xml and Configuration.xml, plus the expiry date
            // counted from JobSubmissionTime.
            sbMessage.AppendFormat(@"<JOBDETAILS>
                                            {0}
                                            {1}
                                            <LINKVALIDITYDURATION>{2}</LINKVALIDITYDURATION>                                
                                           </JOBDETAILS>", InputXML.OuterXml, ConfigXML.OuterXml, GetZipFileValidityDate(LinkValidity));

            sbMessage.Append("</MESSAGE>");


            #endregion
            // Each helper call overwrites NotificationXML. The method returns the
            // StampNotification result, or GetNotificationXML's result when it produced no
            // details, and the caller treats any non-null value as failure.
            NotificationXML = NotifyHelperObj.AddLink("CompressionJobStatusPage", GetZipJobStatusEmailPageUrl(SessionID, UserID, TenantName, Language, LoginName));
            NotificationXML = NotifyHelperObj.AddSubject("<SUBJECT>" + NotifySubject.ToString() + "</SUBJECT>");
            NotificationXML = NotifyHelperObj.AddMessage(sbMessage.ToString());
            NotificationXML = NotifyHelperObj.GetNotificationXML(ref NotificationDetailsXml);

            if (!String.IsNullOrEmpty(NotificationDetailsXml))
            {
                NotifyObj = new SendNotification(SessionID, UserID, TenantName, Language);
                NotificationXML = NotifyObj.StampNotification(NotificationDetailsXml);
            }
            return NotificationXML;
        }

        #region GetZipJobStatusEmailPageUrl
        /// <summary>
        /// Builds the link to the compression-output page opened from the mail. The page parameters
        /// are encrypted into Param, and every ampersand in the finished URL is encoded.
        /// </summary>
        private string GetZipJobStatusEmailPageUrl(string SessionID, string UserID, string TenantName, string Language, string LoginName)
        {
            StringBuilder sbWholeUrl = null;
            string DisplayMode = "EMAIL";
            string HttpProtocol = null;
            string UrlRewritingModule = null;
            StringBuilder Params = new StringBuilder();
            StringBuilder sbPageName = null;
            new ALCommon();
            HttpProtocol = ALCommon.GetCommunicationProtocol();
            UrlRewritingModule = ALCommon.GetInternetAddress();
            sbWholeUrl = new StringBuilder();
            sbPageName = new StringBuilder();

            // The solution page path is fixed apart from the tenant, for example
            // /acme/Widgets/DAM_AssetListWidget/Aspx/CompressionOutput.aspx.
            sbPageName.AppendFormat("/{0}/Widgets/{1}/Aspx/CompressionOutput.aspx", TenantName, "DAM_AssetListWidget");


            // Sender, job ID and fixed flags form the secret parameter string. DAMJobID is the
            // field read in the ZIP branch, so that branch must have run first.
            Params.AppendFormat(@"SenderID={0}&DAMJobID={1}&SolutionName=DAM&FromEmail=TRUE", UserID, DAMJobID);


            // The base is protocol + address + /tenant/default.aspx?, followed by Language,
            // Mode=EMAIL, Imp=N, UserName, SolutionPage, ThemeName and the encrypted Param.
            sbWholeUrl.AppendFormat("{0}{1}/{2}/default.aspx?", HttpProtocol, UrlRewritingModule, TenantName);
            sbWholeUrl.AppendFormat("Language={0}", Language);
            sbWholeUrl.AppendFormat("&Mode={0}", DisplayMode);
            sbWholeUrl.AppendFormat("&Imp=N");
            sbWholeUrl.AppendFormat("&UserName={0}", LoginName);
            sbWholeUrl.AppendFormat("&SolutionPage={0}", sbPageName.ToString());
            sbWholeUrl.AppendFormat("&ThemeName=Default");

            sbWholeUrl.AppendFormat("&Param={0}", ALCommon.Encrypt(Params.ToString()));

            // Every '&' becomes %26, including the separators between query parameters and any
            // inside the encrypted value, so the whole URL travels as one value.
            sbWholeUrl = sbWholeUrl.Replace("&", "%26");
            return sbWholeUrl.ToString();
        }
        #endregion
        #region GetEmailID

        /// <summary>
        /// Looks up the given user through the search service and returns the EMAILID, setting
        /// LoginName as a side result. Returns null when the search fails, finds nothing or throws.
        /// </summary>
        private string GetRecipient(string SessionID, string UserID, string TenantName, string Language, ref string LoginName)
        {
            Search SearchObj;
            String SearchRequest;
            string SearchResponse = null;
            string ErrorXml;
            string strEmailID = null;
            XPathDocument xPathDoc_SearchResponse = null;
            XPathNavigator xpNav_Temp = null;
            XPathNavigator xpNav_SearchResponse = null;

            try
            {
                SearchObj = new Search();
                // The filter matches the user's own ID and is limited to one result with
                // authorization on. USERID, LOGINNAME and EMAILID are selected.
                SearchRequest = string.Format(@"<SEARCH>
                                                    <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                                    <TARGETOBJECT>USER</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
                                                    <MAXRESULTSIZE>1</MAXRESULTSIZE>
                                                    <TARGETENTITY>
                                                      <FILTERLIST>
                                                        <FILTER>
                                                          <EXPRESSION>USERID</EXPRESSION>
                                                          <OPERATOR>EQUALTO</OPERATOR>
                                                          <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                        </FILTER>                                                        
                                                      </FILTERLIST>
                                                      <SELECTLIST>
                                                        <EXPRESSION>
                                                          <FIELDNAME>USERID</FIELDNAME>
                                                          <ALIAS>USERID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                          <FIELDNAME>LOGINNAME</FIELDNAME>
                                                          <ALIAS>LOGINNAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                          <FIELDNAME>EMAILID</FIELDNAME>
                                                          <ALIAS>EMAILID</ALIAS>
                                                        </EXPRESSION>
                                                      </SELECTLIST>                                                      
                                                    </TARGETENTITY>
                                                  </SEARCH>",
                    SessionID, UserID, TenantName, Language);
                SearchObj.Url = ConfigurationManager.AppSettings["ALSearchWS"];
                ErrorXml = SearchObj.GetHierarchialData(SearchRequest, ref SearchResponse);
                // The response is read only if the service returned no error and a non-empty body.
                // Otherwise null is returned and LoginName is left unchanged.
                if (String.IsNullOrEmpty(ErrorXml) && !String.IsNullOrEmpty(SearchResponse))
                {
                    xPathDoc_SearchResponse = new XPathDocument(new StringReader(SearchResponse));
                    xpNav_SearchResponse = xPathDoc_SearchResponse.CreateNavigator();

                    xpNav_Temp = xpNav_SearchResponse.SelectSingleNode("USERCOLLECTION/USER/EMAILID");
                    if (xpNav_Temp != null)
                    {
                        strEmailID = xpNav_Temp.Value;
                    }
                    xpNav_Temp = xpNav_SearchResponse.SelectSingleNode("USERCOLLECTION/USER/LOGINNAME");
                    if (xpNav_Temp != null)
                    {
                        LoginName = xpNav_Temp.Value;
                    }
                }
                return strEmailID;

            }
            catch (Exception)
            {
                // Any exception, including a malformed response, yields null, which
                // StampNotification reports as a missing recipient.
                return null;
            }
        }
        #endregion
        #region GetFileSize
        /// <summary>
        /// Fills the formatted size and a download estimate for an existing, non-empty file. A
        /// missing or zero-length file leaves both ref values unchanged.
        /// </summary>
        private void GetFileSize(string FilePath,string str_NumberDecimalSeparator,ref string FileSize,ref double TimeReqrdToDownload)
        {
            double dFileSize = 0d;
            FileInfo objFileInfo = new FileInfo(FilePath);
            if (objFileInfo.Exists)
            {
                dFileSize = objFileInfo.Length;
                if (dFileSize != 0)
                {
                    FileSize = GetFileSize(dFileSize.ToString(), str_NumberDecimalSeparator);
                    dFileSize = dFileSize /1024d;
                    // The estimate is kilobytes divided by 7, rounded up. A 71,680-byte file is 70
                    // KB, so TimeReqrdToDownload becomes 10.
                    TimeReqrdToDownload = Math.Ceiling(dFileSize / 7d);
                }
            }
        }
        #endregion
        #region ArrangingFileSizeInFormat
        /// <summary>
        /// Formats a byte count with 1024-based units and a localised suffix, cutting the number to
        /// two decimals. For example, 1536 gives "1.5" plus the KB text, and 1,234,567 gives "1.17"
        /// plus the MB text.
        /// </summary>
        public string GetFileSize(string FileSizeInBytes,string str_NumberDecimalSeparator)
        {
            ulong lValue;
            string sReturn = "";
            string strSuffix = string.Empty;
            string str_SolutionNameSpace = "";

            try
            {
                // A registry value of "1" selects the shared resource namespace. Any other value,
                // or none, uses the tenant's namespace.
                string str_Value = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA\", "MediaServer Installed");
                if (str_Value == "1")
                {
                    str_SolutionNameSpace = "ALMediaServices";
                }
                else
                {
                    str_SolutionNameSpace = str_TenantName;
                }

                // Blanking strCulture changes the field, so every later call in this run looks up
                // resources with an empty culture.
                if (string.Compare(strCulture, "en-US", true) == 0)
                {
                    strCulture = "";
                }

                // Convert.ToUInt64 throws on non-numeric or negative text, which returns "-" from
                // the catch.
                lValue = Convert.ToUInt64(FileSizeInBytes);
                double dValue = 0;
                if (lValue < 1024)
                {
                    // Values under 1024 return immediately as a whole number with the bytes suffix
                    // appended directly, with no space added.
                    return lValue.ToString() + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_Bytes_Shared");
                }

                else if (lValue < 1048576)
                {
                    dValue = lValue / 1024d;
                    strSuffix = " " + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_KB_Shared");
                }
                else if (lValue < 1073741824)
                {
                    dValue = lValue / 1048576d;
                    strSuffix = " " + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_MB_Shared");// "MB";
                }
                else if (lValue < 1099511627776)
                {
                    dValue = lValue / 1073741824d;
                    strSuffix = " " + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_GB_Shared");// "GB";
                }
                else if (lValue < 1125899906842624)
                {
                    dValue = lValue / 1099511627776d;
                    strSuffix = " " + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_TB_Shared");// "TB";
                }
                else if (lValue < 1152921504606846976)
                {
                    dValue = lValue / 1125899906842624d;
                    strSuffix = " " + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_PB_Shared");// "PB";
                }
                else
                {
                    dValue = lValue / 1152921504606846976d;
                    strSuffix = " " + Localization.GetStringByPath("ALResource", str_SolutionNameSpace, str_Language, strCulture, "FileSize_EB_Shared");// "EB";
                }

                sReturn = dValue.ToString();
                // The text is cut, not rounded, to two digits after the separator. "1.1773"
                // becomes "1.17", while "1.5" stays, because fewer than two digits follow.
                if (sReturn.IndexOf(str_NumberDecimalSeparator) != -1 && (sReturn.Length - sReturn.IndexOf(str_NumberDecimalSeparator)) >= 3)
                {
                    sReturn = sReturn.Substring(0, sReturn.IndexOf(str_NumberDecimalSeparator) + 3);
                }
            }
            catch (Exception)
            {
                // Any failure, whether parsing, registry access or a resource lookup, yields "-"
                // instead of a size.
                return "-";
            }
            return sReturn + strSuffix;
        }
        #endregion



        #region ConvertingFileSize
        /// <summary>
        /// Returns an empty string for any input.
        /// </summary>
        public string GetFormattedDownloadedTime(long DownloadTime, string TenantName)
        {
            StringBuilder strb_DownloadTime = null;
            TimeSpan ts = new TimeSpan(TimeSpan.TicksPerSecond * DownloadTime);
            strb_DownloadTime = new StringBuilder(100);
            return strb_DownloadTime.ToString();
        }
        #endregion

        #region GetProjDownValidityDate
        /// <summary>
        /// Gets the zip file download validity date.
        /// </summary>
        /// <param name="str_LinkValidity">Download LinkValidity in days</param>
        /// <returns>Download Validity Date as XML date string</returns>
        public string GetZipFileValidityDate( string str_LinkValidity)
        {

            // An unparsable value leaves 0, so the date equals JobSubmissionTime. "5" gives five
            // days later, and an empty value returns null.
            int Link_Validity = 0;
            if (!String.IsNullOrEmpty(str_LinkValidity))
            {
                Int32.TryParse(str_LinkValidity, out Link_Validity);
                DateTime dt = JobSubmissionTime.AddDays(Link_Validity);
                return ALCommon.DateTimeToXml(dt);
            }
            else
                return null;
        }
        #endregion

        #endregion
        #region NTFSCleanup
        /// <summary>
        /// Deletes the given folder and its contents through the IO proxy, passing a context that
        /// describes the thread and the job. Exceptions are swallowed, so a failed cleanup still
        /// lets the ZIP branch store "Done".
        /// </summary>
        private void NTFSCleanup(string FolderPath)
        {
            try
            {
                StringBuilder sb_InputXml = new StringBuilder(200);
                // Placeholders {0} to {6} receive the thread ID, user, session, a fixed "English",
                // tenant, m_JobID and the cleaned job path, in that order.
                sb_InputXml.AppendFormat(@"<ADDITIONALINFO UserID='{1}' SessionID='{2}' Language='{3}' TenantName='{4}'>
                                                    <THREADID>{0}</THREADID>
                                                    <METHODNAME>AssetProcessor.AssetProcessor.NTFSJobCleanUp()</METHODNAME>    
                                                    <JOBID>{5}</JOBID>                                           
                                                    <JOBPATH>{6}</JOBPATH>    
                                              </ADDITIONALINFO>", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), ul_UserID.ToString(), ul_SessionID.ToString(), "English",str_TenantName,m_JobID,ALCommon.TrimAndReplaceSpecialChars(JobPath));
                Context ioProxyContext = new Context(ul_UserID, ul_SessionID, str_TenantName, str_SolutionName, sb_InputXml.ToString());
                SASMOMDirectory.DeleteFolder(FolderPath, true, ioProxyContext);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region PrepareJobDetailsXML
        /// <summary>
        /// Builds the JOBDETAILS fragment for the FTP mail: the configuration's children, every
        /// ASSET, a FAILEDFILELIST of the ASSETs marked Status='Error', and the first JOBINFO. With
        /// two assets, one of them failed, both appear in the main list, and the failed one appears
        /// again inside the failure list.
        /// </summary>
        private StringBuilder PrepareJobDetailsXML(XmlDocument ConfigDocument, XmlDocument InputDocument)
        {
            StringBuilder sbJobDetails = null;
            XmlNodeList assetsList = null;
            XmlNodeList failedFileList = null;
            XmlNode jobtInfo = null;
            sbJobDetails = new StringBuilder();
            sbJobDetails.AppendFormat("{0}", "<JOBDETAILS>");
            sbJobDetails.AppendFormat("{0}", ConfigDocument.DocumentElement.InnerXml);

            assetsList = InputDocument.SelectNodes("descendant::ASSET");

            foreach (XmlNode node in assetsList)
            {
                sbJobDetails.AppendFormat("{0}", node.OuterXml);
            }

            // TransferFailed is 'true' when at least one ASSET carries the Status='Error'
            // attribute set in the FTP branch.
            failedFileList = InputDocument.SelectNodes("descendant::ASSET[@Status='Error']");
            if (failedFileList.Count > 0)
            {
                sbJobDetails.AppendFormat("{0}", "<FAILEDFILELIST TransferFailed='true'>");
            }
            else
            {
                sbJobDetails.AppendFormat("{0}", "<FAILEDFILELIST TransferFailed='false'>");
            }
            foreach (XmlNode FailedNode in failedFileList)
            {
                sbJobDetails.AppendFormat("{0}", FailedNode.OuterXml);
            }
            sbJobDetails.AppendFormat("{0}", "</FAILEDFILELIST>");

            // descendant:: takes the first JOBINFO in document order. It is omitted when none
            // exists.
            jobtInfo = InputDocument.SelectSingleNode("descendant::JOBINFO");
            if (jobtInfo != null)
            {
                sbJobDetails.Append(jobtInfo.OuterXml);
            }
            sbJobDetails.AppendFormat("{0}", "</JOBDETAILS>");
            return sbJobDetails;
        }

        #endregion

        #region StampFTPNotification
        /// <summary>
        /// Stamps the FTP result mail to every address in the comma-separated list. The subject and
        /// text follow IsSuccess, and the prepared job details form the body. Returns null on
        /// success, otherwise the notification service's result.
        /// </summary>
        private string StampFTPNotification(bool IsSuccess, string ErrorMessage, string NotifyUserlist, StringBuilder JobDetailsXML,
        string SessionID, string UserID, string TenantName, string Language)
        {
            StringBuilder sbMessage = null;
            string NotifyMessage = "";
            StringBuilder NotifySubject = null;
            string NotifySubjectNotificationXML = "";
            SendNotification NotifyObj = null;
            NotificationHelper NotifyHelperObj = null;
            EmailChannel NotifyByEmailObj = null;
            string NotificationID = "5603";
            string[] delimArr = null;
            char[] ARR_CHAR_UserNames = null;
            string strMessage = null;

            NotifySubject = new StringBuilder();
            sbMessage = new StringBuilder();
            NotifyHelperObj = new NotificationHelper();
            NotifyHelperObj.Init(NotificationID, UserID);

            NotifyByEmailObj = new EmailChannel(PriorityType.Normal, false);

            #region Receipent

            strMessage = ",";
            ARR_CHAR_UserNames = strMessage.ToCharArray();
            // Each comma-separated entry is trimmed and added as a TO recipient.
            delimArr = NotifyUserlist.Split(ARR_CHAR_UserNames);
            foreach (string UserName in delimArr)
            {
                NotifyByEmailObj.AddRecipient("TO", UserName.Trim(), "", "");
            }
            #endregion


            NotifyHelperObj.AddChannel(NotifyByEmailObj);

            // The extra argument has no placeholder to fill, so this appends "<MESSAGE>" as
            // written.
            sbMessage.AppendFormat("<MESSAGE>", "");
            //set the status based on the generation
            if (IsSuccess)
            {
                sbMessage.AppendFormat("{0}", "The files have been transferred successfully.");
                NotifySubject.AppendFormat("FTP Job {0}: Successful", JobName);
            }
            else
            {
                sbMessage.AppendFormat("{0}", "There are errors in transfering files.");
                NotifySubject.AppendFormat("FTP Job {0}: Error", JobName);
                // The error text is added as raw markup inside ERRORMESSAGE, only for a failed
                // transfer and only when it is non-empty.
                if (!String.IsNullOrEmpty(ErrorMessage))
                {
                    sbMessage.Append("<ERRORMESSAGE>" + ErrorMessage + "</ERRORMESSAGE>");
                }
            }

            // The job details follow the status sentence inside the same MESSAGE element.
            sbMessage.AppendFormat("{0}", JobDetailsXML.ToString());

            sbMessage.Append("</MESSAGE>");


            NotifySubjectNotificationXML = NotifyHelperObj.AddSubject("<SUBJECT>" + NotifySubject.ToString() + "</SUBJECT>");
            NotifySubjectNotificationXML = NotifyHelperObj.AddMessage(sbMessage.ToString());
            NotifySubjectNotificationXML = NotifyHelperObj.GetNotificationXML(ref NotifyMessage);

            if (!String.IsNullOrEmpty(NotifyMessage))
            {
                NotifyObj = new SendNotification(SessionID, UserID, TenantName, Language);
                NotifySubjectNotificationXML = NotifyObj.StampNotification(NotifyMessage);
            }
            return NotifySubjectNotificationXML;
        }
        #endregion


        #region CopyFromSourceToDestination
        /// <summary>
        /// Copies every file of the source folder into DestPath\UserName\DownloadFolderName for one
        /// user. It records renamed and actual file names in Input.xml and appends download details
        /// into the caller's JOBINFO string. Returns null on success, otherwise the exception
        /// message with UserFolderPath set to "".
        /// </summary>
        private string CopyFiles(string UserName, string SourcePath, string DestPath, string DownloadFolderName, ref XmlDocument InputXMLDoc,
        ref string NotificationXML, out string UserFolderPath, bool OverwriteFiles)
        {
            StringBuilder sbDestPath = null;
            string FileName = null;
            DirectoryInfo sourceDir = null;
            XmlNode xNode_DownloadFile = null;
            StringBuilder sb_DownloadInfo = null;
            string strRenamedFileName = null;
            string RenameAction = "FALSE";
            sbDestPath = new StringBuilder(50);
            sb_DownloadInfo = new StringBuilder(100);
            string strErrorXml;
            try
            {
                sbDestPath.AppendFormat(@"{0}\{1}\{2}", DestPath, UserName, DownloadFolderName);
                string strUserBasePath = String.Format(@"{0}\{1}", DestPath, UserName);
                // The target is rejected unless the user folder lies strictly inside DestPath and
                // the download folder strictly inside the user folder. A user of "..\x" or a
                // folder of "..\..\y" throws here and is returned as the error.
                if (!IsWithinFolder(DestPath, strUserBasePath) || !IsWithinFolder(strUserBasePath, sbDestPath.ToString()))
                {
                    throw new ArgumentException("Destination folder is not within the user's base folder: " + sbDestPath.ToString());
                }
                if (!Directory.Exists(sbDestPath.ToString()))
                {
                    Directory.CreateDirectory(sbDestPath.ToString());
                }
                UserFolderPath = sbDestPath.ToString();
                sb_DownloadInfo.AppendFormat("<DESTINATIONFOLDER>{0}</DESTINATIONFOLDER>", sbDestPath);
                sourceDir = new DirectoryInfo(SourcePath);
                foreach (FileInfo fileArtifact in sourceDir.GetFiles())
                {
                    FileName = fileArtifact.Name;
                    sb_DownloadInfo.AppendFormat("<ORIGINALFILENAME>{0}</ORIGINALFILENAME>", ALCommon.TrimAndReplaceSpecialChars(FileName));

                    // Looks up the ASSET whose DOWNLOADFILENAME equals the file name, to record
                    // which name the file received in this user's folder.
                    xNode_DownloadFile = InputXMLDoc.SelectSingleNode("BATCHDOWNLOAD/ASSET/DOWNLOADFILENAME[text()=" + ALXmlUtil.GetXpathValueString(FileName) + "]").ParentNode;
                    // If the name is taken and overwriting is off, the file gets a numbered name.
                    // That name is stored as ACTUALFILENAME with a USERNAME attribute, a
                    // RENAMEDFILE pair is reported, and RenameAction becomes TRUE.
                    if (File.Exists(Path.Combine(sbDestPath.ToString(), fileArtifact.Name)) && !OverwriteFiles)
                    {
                        strRenamedFileName = FileName;
                        FileName = getUniqueFileName(sbDestPath.ToString(), fileArtifact.Name);
                        if (xNode_DownloadFile != null)
                        {
                            xNode_DownloadFile.InnerXml = xNode_DownloadFile.InnerXml
                                + "<ACTUALFILENAME USERNAME=\"" + UserName + "\">" + ALCommon.TrimAndReplaceSpecialChars(FileName)
                                + "</ACTUALFILENAME>";
                            string SectionPath = xNode_DownloadFile.SelectSingleNode("SECTIONPATH").InnerText;
                            RenameAction = "TRUE";
                        }
                        sb_DownloadInfo.AppendFormat("<RENAMEDFILE><SOURCE>{0}</SOURCE><DESTINATION>{1}</DESTINATION></RENAMEDFILE>",
                                ALCommon.TrimAndReplaceSpecialChars(strRenamedFileName), ALCommon.TrimAndReplaceSpecialChars(FileName));
                    }
                    else if (xNode_DownloadFile != null)
                    {
                        //If there is no ACTUALFILENAME node then added And appended with name of file downloaded
                        if (xNode_DownloadFile.SelectSingleNode("ACTUALFILENAME") == null ||
                            xNode_DownloadFile.SelectSingleNode("ACTUALFILENAME").Attributes.Count == 0)
                        {
                            // An attribute-less ACTUALFILENAME is added only once per asset and
                            // shared by all users whose copy kept the original name. Entries with
                            // attributes from renames do not count as that entry.
                            xNode_DownloadFile.InnerXml = xNode_DownloadFile.InnerXml + "<ACTUALFILENAME>" +
                                ALCommon.TrimAndReplaceSpecialChars(FileName) + "</ACTUALFILENAME>";
                        }
                        string SectionPath = xNode_DownloadFile.SelectSingleNode("SECTIONPATH").InnerText;
                    }

                    // With OverwriteFiles false, CopyTo throws if the target exists, which the
                    // unique name above avoids. With true, it replaces the existing file.
                    fileArtifact.CopyTo(Path.Combine(sbDestPath.ToString(), FileName), OverwriteFiles);
                    sb_DownloadInfo.AppendFormat("<DOWNLOADFILENAME>{0}</DOWNLOADFILENAME>", ALCommon.TrimAndReplaceSpecialChars(FileName));
                    sb_DownloadInfo.AppendFormat("<DOWNLOADFOLDER>{0}</DOWNLOADFOLDER>", DownloadFolderName.Substring(DownloadFolderName.LastIndexOf(@"\") + @"\".Length));
                }
                // FILERENAMED is TRUE if any file was renamed for this user, otherwise FALSE.
                sb_DownloadInfo.AppendFormat("<FILERENAMED>{0}</FILERENAMED>", RenameAction);
                sb_DownloadInfo.Append("</JOBINFO>");
                // The first </JOBINFO> in the caller's string is replaced by the collected details
                // plus a new closing tag, so the details end up inside JOBINFO.
                NotificationXML = NotificationXML.Replace("</JOBINFO>", sb_DownloadInfo.ToString());
            }
            catch (Exception e)
            {
                // Files copied before the failure stay in place. Only the message is returned to
                // the COPY branch.
                UserFolderPath = "";
                strErrorXml = e.Message;
                return strErrorXml;
            }
            return null;
        }

        /// <summary>
        /// True only when TargetPath is strictly below BasePath, compared case-insensitively on
        /// full paths with a trailing separator. With base Share, Share\bob is inside, while Share
        /// and ShareX are not; an empty base means the root of the current directory.
        /// </summary>
        private static bool IsWithinFolder(string BasePath, string TargetPath)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string strBase = String.IsNullOrEmpty(BasePath)
                ? Path.GetPathRoot(Directory.GetCurrentDirectory())
                : Path.GetFullPath(BasePath);
            strBase = strBase.TrimEnd(separators) + Path.DirectorySeparatorChar;
            string strTarget = Path.GetFullPath(TargetPath).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return strTarget.Length > strBase.Length && strTarget.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds the first free name of the form name(n).ext in DestPath, starting at 1. With
        /// report.pdf and report(1).pdf present, it returns report(2).pdf.
        /// </summary>
        private string getUniqueFileName(string DestPath, string FileName)
        {
            bool bNotUnique = true;
            int i = 1;
            string name;
            string extn;
            string candidateName = "";
            // The split happens at the last dot, so a.b.txt gives a.b(1).txt, and .cfg gives
            // (1).cfg.
            if (FileName.Contains("."))
            {
                name = FileName.Substring(0, FileName.LastIndexOf('.'));
                extn = FileName.Substring(FileName.LastIndexOf('.'));
            }
            else
            {
                name = FileName;
                extn = "";
            }

            while (bNotUnique)
            {
                candidateName = name + '(' + i + ')' + extn;
                if (!File.Exists(Path.Combine(DestPath, candidateName)))
                    bNotUnique = false;
                i++;
            }
            return candidateName;
        }

        #endregion


        #region StampCOPYNotification
        /// <summary>
        /// Stamps one mail with the given notification ID and subject to every address in the
        /// comma-separated list, with the details XML as the MESSAGE body. Returns null on success,
        /// otherwise the notification service's result.
        /// </summary>
        private string StampCOPYNotification(string NotificationID, string Subject, string NotifyUserlist, 
        string NotificationDetailsXML, string SessionID, string UserID, string TenantName, string Language)
        {
            StringBuilder sbMessage = null;
            string SubjectNotificationXML = "";
            string NotifyMessage = "";
            SendNotification NotifyObj = null;
            NotificationHelper NotifyHelperObj = null;
            EmailChannel NotifyByEmailObj = null;
            char[] ARR_CHAR_UserNames = null;
            string[] delimArr = null;
            string strMessage = null;

            sbMessage = new StringBuilder();
            NotifyHelperObj = new NotificationHelper();
            NotifyHelperObj.Init(NotificationID, UserID);

            NotifyByEmailObj = new EmailChannel(PriorityType.Normal, false);

            strMessage = ",";
            ARR_CHAR_UserNames = strMessage.ToCharArray();
            delimArr = NotifyUserlist.Split(ARR_CHAR_UserNames);

            foreach (string UserName in delimArr)
            {
                NotifyByEmailObj.AddRecipient("TO", UserName.Trim(), "", "");

            }

            NotifyHelperObj.AddChannel(NotifyByEmailObj);
            // The extra argument has no placeholder, so this appends "<MESSAGE>" unchanged before
            // the raw details.
            sbMessage.AppendFormat("<MESSAGE>", "");
            sbMessage.Append(NotificationDetailsXML);
            sbMessage.Append("</MESSAGE>");

            SubjectNotificationXML = NotifyHelperObj.AddSubject("<SUBJECT>" + Subject + "</SUBJECT>");
            SubjectNotificationXML = NotifyHelperObj.AddMessage(sbMessage.ToString());
            SubjectNotificationXML = NotifyHelperObj.GetNotificationXML(ref NotifyMessage);

            if (!String.IsNullOrEmpty(NotifyMessage))
            {
                NotifyObj = new SendNotification(SessionID, UserID, TenantName, Language);
                SubjectNotificationXML = NotifyObj.StampNotification(NotifyMessage);
            }
            return SubjectNotificationXML;
        }
        #endregion
        #region StopApplication
        /// <summary>
        /// Adds nothing to the base shutdown.
        /// </summary>
        public override void StopApplication()
        {
            base.StopApplication();
        }
        #endregion


        /// <summary>
        /// Appends one timestamped line to the client log file, with the time as day/month/year
        /// hour:minute:second:millisecond without padding. The first write failure turns logging
        /// off for the rest of the message.
        /// </summary>
        private void AppendToClientLog(string LogContent, CommonVariables ThreadObj)
        {
            if (!ThreadObj.ISClientLogAccessible)
                return;
            StringBuilder LogStr = new StringBuilder(200);

            LogStr.AppendFormat("Date: {0}/{1}/{2} Time: {3}:{4}:{5}:{6} :-  {7} \r\n",
                DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, LogContent);

            try
            {
                // AppendAllText creates the file if it is missing. Any exception, such as a locked
                // file, is swallowed and only disables further writes.
                System.IO.File.AppendAllText(ThreadObj.ClientLogPath, LogStr.ToString());
            }
            catch
            {
                ThreadObj.ISClientLogAccessible = false;
            }
        }


        /// <summary>
        /// Writes the outcome into the request XML in place: it sets REQUESTSTATUS, adds ERRORXML
        /// for errors, adds APPLICATION and INPUTFILEPATH under EXTRAINFORMATION, and adds
        /// OUTPUTXML. A null navigator, from a failure before parsing, makes it do nothing.
        /// </summary>
        private void UpdateRequestXML(string Status, XPathNavigator xpNav_MediaRequest, CommonVariables ThreadObj, string InputFileName)
        {
            XPathNavigator xpNav_Temp;

            if (xpNav_MediaRequest != null)
            {
                // Non-empty output is wrapped in FILECONVERTEROUTPUT/OUTPUTLIST. Each call wraps
                // the builder's contents again.
                if (ThreadObj.sb_OutputXML != null && ThreadObj.sb_OutputXML.Length > 0)
                {
                    ThreadObj.sb_OutputXML.Insert(0, "<FILECONVERTEROUTPUT><OUTPUTLIST>");
                    ThreadObj.sb_OutputXML.Append("</OUTPUTLIST></FILECONVERTEROUTPUT>");
                }
                xpNav_Temp = xpNav_MediaRequest.SelectSingleNode("/REQUEST/REQUESTHEADER/REQUESTSTATUS");
                if (xpNav_Temp != null)
                {
                    xpNav_Temp.InnerXml = Status;
                }

                // Case-insensitive, so "error" also adds the ERRORXML element filled from
                // ThreadObj.ErrorXML.
                if (String.Compare(Status, "ERROR", true) == 0)
                {
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST").AppendChildElement("", "ERRORXML", "", null);
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/ERRORXML").InnerXml = ThreadObj.ErrorXML;
                }


                // INPUTFILEPATH receives the job folder path that ProcessMessage passes, not a
                // single file.
                if (xpNav_MediaRequest.SelectSingleNode("/REQUEST/EXTRAINFORMATION") != null)
                {
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/EXTRAINFORMATION").AppendChildElement("", "APPLICATION", "", ThreadObj.ApplicationName);
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/EXTRAINFORMATION").AppendChildElement("", "INPUTFILEPATH", "", InputFileName);
                }
                else
                {
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST").AppendChildElement("", "EXTRAINFORMATION", "", null);
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/EXTRAINFORMATION").AppendChildElement("", "APPLICATION", "", ThreadObj.ApplicationName);
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/EXTRAINFORMATION").AppendChildElement("", "INPUTFILEPATH", "", InputFileName);
                }

                xpNav_MediaRequest.SelectSingleNode("/REQUEST").AppendChildElement("", "OUTPUTXML", "", null);
                if (ThreadObj.sb_OutputXML != null)
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/OUTPUTXML").InnerXml = ThreadObj.sb_OutputXML.ToString();

            }
        }


        /// <summary>
        /// Adds one media log row with the request XML, the inherited MessageArrivalTime and now as
        /// the end time. An empty request XML writes nothing.
        /// </summary>
        private void AddMediaProcessorLog(string RequestXML, CommonVariables ThreadObj)
        {
            if (!String.IsNullOrEmpty(RequestXML))
            {
                LogInfrastructure LogInfrastructureObj = new LogInfrastructure();
                LogInfrastructureObj.TenantName = str_TenantName;
                LogInfrastructureObj.Application = ThreadObj.ApplicationName;
                LogInfrastructureObj.AddMediaLog(RequestXML, MessageArrivalTime, DateTime.Now);
            }
        }

        /// <summary>
        /// Changes only the status text of the row keyed by RequestID. It is skipped when the ID or
        /// the status is empty.
        /// </summary>
        private void UpdateMediaProcessorLog(string RequestStatus, CommonVariables ThreadObj)
        {
            if ((!String.IsNullOrEmpty(ThreadObj.RequestID)) && (!String.IsNullOrEmpty(RequestStatus)))
            {
                LogInfrastructure LogInfrastructureObj = new LogInfrastructure();
                LogInfrastructureObj.TenantName = str_TenantName;
                LogInfrastructureObj.Application = ThreadObj.ApplicationName;
                LogInfrastructureObj.UpdateMediaLogStatus(ThreadObj.RequestID, RequestStatus);
            }
        }



        /// <summary>
        /// Sends a response to ThreadObj.OutputQueuePath through MSMQ, with the undelivered queue
        /// as the administration queue. An empty path sends nothing.
        /// </summary>
        private void SendResponseToSolution(string str_ResponseMessage, CommonVariables ThreadObj)
        {
            if (String.IsNullOrEmpty(ThreadObj.OutputQueuePath))
                return;

            MSMQWrapper MSMQWrapObj = new MSMQWrapper(ThreadObj.OutputQueuePath, QueueAccessMode.QueueSend);
            MSMQWrapObj.AdministrationQueuePath = UndeliveredQueuePath;
            // ResponseTimeout is taken as seconds. Zero means 24 hours for the message to reach
            // the queue.
            if (ResponseTimeout != 0)
            {
                MSMQWrapObj.TimeToReachQueue = TimeSpan.FromSeconds(ResponseTimeout);
            }
            else
            {
                MSMQWrapObj.TimeToReachQueue = new TimeSpan(24, 0, 0);
            }
            // A non-null result is a send failure. It replaces ErrorXML, is written to the client
            // log and updates the media log status, worded according to whether an exception
            // occurred earlier.
            ThreadObj.ErrorXML = MSMQWrapObj.SendMessage("Asset Processor Response", str_ResponseMessage);
            if (ThreadObj.ErrorXML != null)
            {
                if (!String.IsNullOrEmpty(ThreadObj.ClientLogPath))
                    AppendToClientLog("ERROR WHILE RESPONDING : " + ThreadObj.ErrorXML, ThreadObj);

                if (ThreadObj.IsExceptionOccured)
                {
                    UpdateMediaProcessorLog("Error while Responding after exception", ThreadObj);
                }
                else
                {
                    UpdateMediaProcessorLog("Error while Responding", ThreadObj);
                }
            }
        }

        /// <summary>
        /// The event log object is created on first use and then reused, with fixed log name,
        /// machine "." and source CheckoutProcessor. The entry holds the message, the stack trace
        /// and the given details.
        /// </summary>
        private void ReportErrorInEventViewer(Exception ExceObj, string AdditionalInfo)
        {
            if (EventLogObj == null)
            {
                EventLogObj = new EventLog("SAS MOM", ".", "CheckoutProcessor");
            }
            StringBuilder str_ErrorMessage;

            str_ErrorMessage = new StringBuilder(500);
            str_ErrorMessage.AppendFormat("Asset Processor Component Exception:  {0}", ExceObj.Message);
            str_ErrorMessage.AppendLine(" Stack Trace: " + ExceObj.StackTrace);
            str_ErrorMessage.AppendLine(" AdditionalDetails: " + AdditionalInfo);
            EventLogObj.WriteEntry(str_ErrorMessage.ToString(), EventLogEntryType.Error);
        }

        /// <summary>
        /// Same as the overload above, for an error text without an exception or stack trace.
        /// </summary>
        private void ReportErrorInEventViewer(string str_Error, string AdditionalInfo)
        {
            if (EventLogObj == null)
            {
                EventLogObj = new EventLog("SAS MOM", ".", "CheckoutProcessor");
            }
            StringBuilder str_ErrorMessage;

            str_ErrorMessage = new StringBuilder(500);
            str_ErrorMessage.AppendFormat("Asset Processor Component Error:  {0}", str_Error);
            str_ErrorMessage.AppendLine(" AdditionalDetails: " + AdditionalInfo);
            EventLogObj.WriteEntry(str_ErrorMessage.ToString(), EventLogEntryType.Error);
        }
    }
}
