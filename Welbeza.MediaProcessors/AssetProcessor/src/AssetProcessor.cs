using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Threading;
using Welbeza;
using Welbeza.Services.WindowsService;
using Welbeza.IOProxy;
using System.Xml.XPath;
using System.Configuration;
using System.Collections;
using System.Reflection;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using Welbeza.Services.WindowsService.CatalogerHelper;
using Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper;




namespace Welbeza.MediaProcessors
{
    /// <summary>
    /// Description of AssetProcessorComponent
    /// </summary>
    public class AssetProcessor : ALQueueComponent
    {   
        #region Constant Variables

        private const ulong SystemUserID = 111111122211111;
        /// <summary>
        /// Connect and GetSenderDetails encrypt SystemUserName and SystemUserPwd with
        /// ALCommon.Encrypt and pass them to SystemConnect; the impersonation token that call
        /// returns is then used to open a session as another user.
        /// </summary>
        private const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        private const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";

        #endregion

        #region Common Variables

        /// <summary>
        /// RequestHeader and InfrastructureRequestHeader are created in InitializeVariables and
        /// attached by reference to DAMWSObj and InfrastructureWSObj, so when Connect calls
        /// SetALServiceHeaderValue after a reconnect, later web service calls carry the new session
        /// and user.
        /// </summary>
        WebServices.ALDAMWS.ALServiceHeader RequestHeader;
        WebServices.ALInfrastructureWS.ALServiceHeader InfrastructureRequestHeader;
        WebServices.ALInfrastructureWS.InfrastructureService InfrastructureWSObj;
        /// <summary>
        /// ObjSearch runs the CATALOGJOB search in GetCatalogJobProcessingDetails; it gets no
        /// header object, and the session values travel instead inside the SESSIONINFO element of
        /// the search XML.
        /// </summary>
        WebServices.ALSearchWS.Search ObjSearch;
        WebServices.ALDAMWS.ALDAMWS DAMWSObj;
        /// <summary>
        /// Scratch dictionary shared by the error paths: most callers Clear it, add keys such as
        /// DIGITALASSETNAME or EXCEPTIONMESSAGE, and pass it to LogError, which writes each key,
        /// upper-cased, as a child element of ADDITIONALINFO. InitializeVariables recreates it for
        /// each message.
        /// </summary>
        StringDictionary strdict_AdditionalInfo;
        /// <summary>
        /// Starts as DAM because the MediaRequestRouter in ProcessMessage is built with it before
        /// the request header is parsed; SOLUTIONNAME from the header then replaces it, and
        /// NTFSJobCleanUp passes it to the IOProxy Context.
        /// </summary>
        string str_SolutionName = "DAM";
        /// <summary>
        /// Collects &lt;ERROR&gt; fragments for the current message. ProcessMessage replaces it
        /// with a new builder for each message and, when IsErrorOccured is set, copies its text
        /// into ThreadObj.ErrorXML so that UpdateRequestXML writes it as the request's ERRORXML
        /// content.
        /// </summary>
        StringBuilder sb_ErrorCollection = new StringBuilder(200);
        /// <summary>
        /// Caller identity passed to ImpersonateUser by both Connect and GetSenderDetails.
        /// </summary>
        string str_CallerIdentity = "ASSETPROCESSOR";

        public string ServiceName;
        /// <summary>
        /// InitializeVariables sets it to the message text as it arrived, that is, before
        /// TransformResponseXML rewrote the copy that ProcessMessage parses.
        /// </summary>
        public string RequestXML;
        public string ErrorFolderName;
        /// <summary>
        /// ul_UserID and ul_SessionID come from REQUESTHEADER. Connect may replace both after a
        /// failed session check, while the string forms str_UserID and str_SessionID keep the
        /// header values and are the ones used in the search XML and for
        /// FileTransferInfrastructure.
        /// </summary>
        private ulong ul_UserID;
        private ulong ul_SessionID;
        private string str_TenantName;
        private string str_UserID;
        private string str_Language;
        private string str_SessionID;
        /// <summary>
        /// JOBTYPE from JOBDETAILS selects the branch in ProcessMessage (GETINFO,
        /// GENERATETHUMBNAILFILE or GENERATEPREVIEWFILE, compared upper-cased);
        /// GenerateAssetRenditionNode never adds a FILESYSTEM block to the node of a GETINFO job.
        /// </summary>
        private string JobType;
        private string RequestToken;
        private string RequestID;
        /// <summary>
        /// JOBID of the request. The search filter, every UpdateCatalogJob call, the
        /// NOOFPROCESSEDASSETS update and the CATALOGJOB_JOBERROR relation written by LogError are
        /// all keyed by it.
        /// </summary>
        private string CatalogJobID;
        /// <summary>
        /// String ASSETID used to pick this asset's CATALOGJOBDETAILS out of JobNode by text
        /// equality; ThreadContext.DigitalAssetID is a separate ulong read from JOBDATA.
        /// </summary>
        private string DigitalAssetID;
        /// <summary>
        /// Parsed with TryParse from CATALOGERANDOMTOGETHER, so any text other than true or false
        /// (any case) gives false. When true, GeneratePreviewFile and GenerateThumbnailFile skip
        /// TransferFileAndUpdatePath. It is written only when the element is present, so a message
        /// without it keeps the previous message's value.
        /// </summary>
        private bool CatalogerAndOMTogether;
        /// <summary>
        /// Built by the first LogError call on this instance and reused by every later call, which
        /// only rewrites its values in place; ProcessMessage does not reset it between messages.
        /// </summary>
        private XmlDocument ErrorXMLDoc;
        private XmlDocument JobProcessingDetails;
        /// <summary>
        /// CATALOGJOB element of the last successful search, whose CATALOGJOB_PROCESSINGDETAILS
        /// relation holds one CATALOGJOBDETAILS per asset. GetCatalogJobProcessingDetails reassigns
        /// it on every successful search, and UpdateCatalogJobStatus runs that search again. A
        /// result without CATALOGJOB sets it to null, while a failed search leaves the earlier
        /// value.
        /// </summary>
        private XmlNode JobNode;
        /// <summary>
        /// Per-rendition working values. ProcessMessage creates one, and every
        /// SetThreadContextObject call replaces it with a fresh instance filled from the request,
        /// so nothing set on it before that call survives.
        /// </summary>
        private ThreadContext ThreadContextObj;
        /// <summary>
        /// InitializeVariables recreates it for each message, and the error paths append to it
        /// without clearing, so a later LogError message also carries the text of earlier failures
        /// in the same message; only the job clean-up path empties it first.
        /// </summary>
        private StringBuilder ErrorMessage;
        /// <summary>
        /// Per-message CommonVariables holding the request ID, the client log path and its
        /// accessibility flag, sb_Error for service failures, ErrorXML, and the output XML that
        /// UpdateRequestXML writes into the request.
        /// </summary>
        private CommonVariables ThreadObj;
        /// <summary>
        /// Set by every step that appends to sb_ErrorCollection; ProcessMessage uses it to choose
        /// between the ERROR and DONE request status.
        /// </summary>
        private bool IsErrorOccured;
        /// <summary>
        /// SetThreadContextObject sets it to the original's path for ORIGINAL and to the
        /// converter's DESTINATIONFILENAME for PREVIEW and THUMBNAIL; UpdateRequestXML writes it as
        /// INPUTFILEPATH.
        /// </summary>
        private string CurrentProcessingFileName;
        /// <summary>
        /// Text of GEN_THB_FRM_PRV_CALL, compared with TRUE ignoring case in GenerateThumbnailFile.
        /// It is only overwritten when the element is present, so the value can carry over from an
        /// earlier message.
        /// </summary>
        private string Is_GenerateThb_From_Preview_Call;
        /// <summary>
        /// MOUNTPOINT of the request, written only when present. GetUNCPath replaces it inside file
        /// paths, GetDestinationFileName and GenerateExtraInformationForMediaProcessor use its Temp
        /// subfolder, and it is sent to the media processor as MOUNTPOINT.
        /// </summary>
        private string MountPoint;
        /// <summary>
        /// For a MountPoint such as D:\Share, ProcessMessage builds two backslashes, the
        /// CatalogerMachineIP registry value, a backslash and Share; GetUNCPath puts this string in
        /// place of MountPoint inside file paths.
        /// </summary>
        private string CatalogerMountPointUNCPath;
        /// <summary>
        /// Folder of the job: first JOBPATH from the request (reset to null on each message), then
        /// replaced by a non-empty JOBPATH from the job record. AssetInfo is loaded from it, the
        /// Temp output folder sits under it, and NTFSJobCleanUp deletes it.
        /// </summary>
        private string JobPath;
        /// <summary>
        /// JOBNAME from the job record; UpdateCatalogJobStatus passes it to StampNotification as
        /// the job's name and subject values.
        /// </summary>
        private string JobName;
        /// <summary>
        /// Seeded from NOOFPROCESSEDASSETS of the job record and raised by one here for each asset
        /// that becomes complete; the stored count is raised separately by the
        /// NOOFPROCESSEDASSETS+1 batch update.
        /// </summary>
        private int NumberOfProcessedAssets;
        /// <summary>
        /// New for each message. GetUserPreferences fills SendMailSettings and SendMailTo from the
        /// user's cataloger preferences, and UpdateCatalogJobStatus reads them once the whole job
        /// is complete.
        /// </summary>
        private UserCATNotificationPreferences UserNotificationPref;
        /// <summary>
        /// OuterXml of the request's TENANTCATALOGINGPREFERENCESXML element, used by
        /// GetUserPreferences when the user has no cataloger preferences. It is only overwritten
        /// when the request carries non-empty content.
        /// </summary>
        private string TenantCatalogingPreferencesXML;
        /// <summary>
        /// Passed to every plugin. GetCatalogJobProcessingDetails sets JobInformationObj,
        /// SetCatalogerContextObject sets the asset, user preference and session parts, and
        /// SetThreadContextObject copies the rendition file names into AssetInformationObj.
        /// </summary>
        private CatalogerContext CatalogerContextObj;
        /// <summary>
        /// Loaded from Binaries\CatalogerPlugins.xml under the installation directory whenever that
        /// file exists; while it stays null, InvokePlugin does nothing and returns true.
        /// </summary>
        private XPathDocument PluginsXMLDoc;
        /// <summary>
        /// A JobPath that starts with this prefix, ignoring case, is deleted after the job only
        /// when the SharedNetworkFolder_Cleanup_Required setting is YES; any other job folder is
        /// always deleted.
        /// </summary>
        private string NetworkFolderPath;


        #endregion

        #region User notification specific variables

        /// <summary>
        /// SenderName, SenderEmail and SenderID are filled by GetSenderDetails from the tenant's
        /// Admin user and used as the sender of the job-completion mail; they keep their earlier
        /// values when that method returns early.
        /// </summary>
        private string SenderName;
        private string SenderEmail;
        private string SenderID;

        #endregion

        #region Connection Specific Variables

        /// <summary>
        /// Login that Connect impersonates when IsSessionValid finds the header session no longer
        /// valid.
        /// </summary>
        private string LoginName;
        /// <summary>
        /// Token returned by SystemConnect and handed to ImpersonateUser in both Connect and
        /// GetSenderDetails.
        /// </summary>
        private string ImpersonationToken;
        private string EncryptedSystemUserName;
        private string EncryptedSystemUserPwd;

        #endregion

        #region FileFormat Specific Variables

        /// <summary>
        /// The tenant's file format list, loaded by GetFileFormatDetails from the cache or the DAM
        /// service; GetAttributes looks up FILEFORMAT rows by file extension in it.
        /// </summary>
        private XmlDocument FileFormatXMLDoc;

        #endregion

        /// <summary>
        /// Thumbnail values filled by SetThreadContextObject from JOBDATA/THUMBNAILATTROBJ and from
        /// the OUTPUT attributes of the converter response, then read by GenerateAssetRenditionNode
        /// to build the thumbnail rendition XML and by the thumbnail-from-original path for size
        /// and quality.
        /// </summary>
        internal class ThumbnailAttributes
        {
            public string ThumbnailFileName;
            public string ThumbnailFilePath;
            public string ThumbnailFileExtension;
            public string ThumbnailFileFormat;
            public string ThumbnailGenerator;
            public long ThumbnailSize;
            public int ThumbnailHeight;
            public int ThumbnailWidth;
            public int ThumbnailDepth;
            public int ThumbnailDPI;
            public string IntermidiateThumFilePath;
            public int ThumbnailQuality;
            public string TempThumbFilePath;
            public string ThumbMacType;
            public string ThumbMacCreator;
            public bool ManagedGenerator;
            /// <summary>
            /// Defaults to true; UpdateCatalogJobProcessingDetails deletes the intermediate
            /// thumbnail file only while this is true and the asset is complete.
            /// </summary>
            public bool IsFileCopiedToTempLocation = true;
        }

        /// <summary>
        /// Preview values filled by SetThreadContextObject from JOBDATA/PREVIEWATTROBJ and the
        /// converter OUTPUT, or copied from the original's measurements when the original is used
        /// as preview; GenerateAssetRenditionNode turns them into the preview rendition XML.
        /// </summary>
        internal class PreviewAttributes
        {
            public string PreviewFileName;
            public string PreviewFilePath;
            public string PreviewFileExtension;
            public string PreviewFileFormat;
            public string PreviewGenerator;
            public long PreviewSize;
            public int PreviewHeight;
            public int PreviewWidth;
            public int PreviewDepth;
            public int PreviewDPI;
            public string IntermidiatePrvFilePath;
            public string TempPrvFilePath;
            public string PrvMacType;
            public string PrvMacCreator;
            public bool ManagedGenerator;
            public bool IsFileCopiedToTempLocation = true;
        }

        /// <summary>
        /// Original file values read from JOBDATA/ORIGINALATTROBJ plus the measured OUTPUT
        /// attributes; GenerateAssetRenditionNode builds the original rendition update from them,
        /// and the thumbnail-from-original path reads its paths and ManagedGenerator flag.
        /// </summary>
        internal class OriginalAttributes
        {
            public string OriginalFileName;
            public string OriginalFilePath;
            public string OriginalFileExtension;
            public string OriginalFileFormat;
            public long OriginalSize;
            public int OriginalHeight;
            public int OriginalWidth;
            public int OriginalDepth;
            public int OriginalDPI;
            /// <summary>
            /// Read from INTERMIDIATEORGFILEPATH. It is the source file handed to converters by
            /// GetDestinationFileName and the thumbnail-from-original path, and it is deleted once
            /// the asset is complete.
            /// </summary>
            public string IntermidiateOrgFilePath;
            public string TempOrgFilePath;
            public string OrgMacType;
            public string OrgMacCreator;
            public string OriginalGenerator;
            public bool ManagedGenerator;
            public string MetadataProcessor;
            /// <summary>
            /// Defaults to true; for the original copy UpdateCatalogJobProcessingDetails calls
            /// Delete without checking File.Exists first, and FileInfo.Delete does not throw for a
            /// missing file.
            /// </summary>
            public bool IsFileCopiedToTempLocation = true;
        }

        /// <summary>
        /// Per-rendition context for the asset being handled. SetThreadContextObject creates a new
        /// one from the request and the converter output on every call, and the handlers,
        /// GenerateAssetRenditionNode, MarkAssetProcessingStatusAsError and
        /// UpdateCatalogJobProcessingDetails read it.
        /// </summary>
        internal class ThreadContext
        {

            public bool IsSuccess = true;

            public XmlNode ClonedDigitalAssetNode;
            /// <summary>
            /// When true, UpdateOriginalAttributes also writes the original's measurements to the
            /// preview rendition, SetThreadContextObject copies them into PreviewAttrObj, and
            /// GenerateAssetRenditionNode leaves the FILESYSTEM block out of a preview node.
            /// </summary>
            public bool UseOriginalAsPreview;
            /// <summary>
            /// PreviewExists and ThumbnailExists keep the FILESYSTEM block out of the rendition
            /// node, so TransferFileAndUpdatePath finds nothing to move. PreviewExists is also one
            /// of the three conditions for the thumbnail-from-original path.
            /// </summary>
            public bool PreviewExists;
            public bool ThumbnailExists;
            /// <summary>
            /// When true, the thumbnail-from-original path passes TempOrgFilePath to the wrapper as
            /// its second file argument; otherwise that argument stays null.
            /// </summary>
            public bool IsBinHex;
            public bool IsThumbBinHex;
            public bool IsPrvBinHex;
            /// <summary>
            /// Together with PreviewExists and a TRUE GEN_THB_FRM_PRV_CALL, makes a failed
            /// thumbnail conversion retry from the original instead of recording an error.
            /// </summary>
            public bool GenThumbFromPreview;
            /// <summary>
            /// Generator DLL name used for the thumbnail-from-original retry; an empty value means
            /// no generator is run there.
            /// </summary>
            public string ThbFromOrgGenerator;
            public XmlNode FormatDetails;
            public PreviewAttributes PreviewAttrObj;
            public ThumbnailAttributes ThumbnailAttrObj;
            public OriginalAttributes OriginalAttrObj;
            public ulong DigitalAssetID;
            public string ContentRevisionID;
            public StringBuilder ErrorMessage;
            public ulong SectionID;
            public bool OnMediaServer;
            public XmlNode JobNode;
            public string TempFolderPath;
            public string ParentDigitalAssetName;
            public string str_SectionPath;
            public string MediaProcessor;

            /// <summary>
            /// Creates empty attribute holders and an error builder so that reads before
            /// SetThreadContextObject find objects rather than null references;
            /// SetThreadContextObject replaces all three holders anyway.
            /// </summary>
            public ThreadContext()
            {

                PreviewAttrObj = new PreviewAttributes();
                ThumbnailAttrObj = new ThumbnailAttributes();
                OriginalAttrObj = new OriginalAttributes();
                ErrorMessage = new StringBuilder();

            }
        }

        /// <summary>
        /// Status codes stored as text in the asset's CATALOGJOBDETAILS flags. ATTRIBUTESUPDATED
        /// and NOTGENERATED share 0, which IsAssetProcessingComplete reads as pending; 1 and 2
        /// count toward Done, and 3 makes the asset's status Error. FAILED_TO_GENERATE, for
        /// example, is written as "3" through Convert.ToInt32(...).ToString().
        /// </summary>
        private enum AssetStatus
        {           
            ATTRIBUTESUPDATED = 0,
            NOTGENERATED = 0,
            GENERATED = 1,
            GENERATOR_NOT_PRESENT = 2,
            FAILED_TO_GENERATE = 3,            
            
        }
        
        /// <summary>
        /// COmponent Mode - RENDITIONTYPE
        /// </summary>
        internal enum RenditionType
        {
            /// <summary>
            /// GenerateAssetRenditionNode maps these values to the RENDITIONTYPE texts Original,
            /// Preview and Thumbnail, while GenerateExtraInformationForMediaProcessor sends the
            /// enum name itself, such as PREVIEW.
            /// </summary>
            ORIGINAL,
            PREVIEW,
            THUMBNAIL
        }

        /// <summary>
        /// Chooses the ERRORTYPE text LogError sends: ERROR for failed service results and missing
        /// output, EXCEPTION for caught exceptions.
        /// </summary>
        private enum ErrorType
        {
            ERROR,
            EXCEPTION
        }

        /// <summary>
        /// ERRORID returned by the last successful LogError. LogError clears it at its start, and
        /// UpdateCatalogJobProcessingDetails appends it to the asset's ERRORIDLIST and clears it,
        /// so LogError has to run before the details update for the ID to be attached.
        /// </summary>
        private string LoggedERRORID;
        /// <summary>
        /// Set together with IsJobProcessingComplete in UpdateCatalogJobStatus, so its value from
        /// an earlier message never decides the clean-up test in ProcessMessage; the clean-up
        /// failure path sets it back to false.
        /// </summary>
        private bool IsJobSuccesseded;
        /// <summary>
        /// Set by SetThreadContextObject when the converter reported no usable size (preview:
        /// height or width not positive; thumbnail: both not positive). The generate methods then
        /// leave the attribute flag pending and call GetAttributes to measure the new rendition.
        /// </summary>
        private bool GetPreviewAttributesExplicitly;
        private bool GetThumbnailAttributesExplicitly;
        /// <summary>
        /// Reset for each message and set when UpdateCatalogJobStatus finds every asset of the job
        /// complete; it gates both the job folder clean-up and the sign-out in ProcessMessage.
        /// </summary>
        private bool IsJobProcessingComplete;
        #region Xpath Navigator Variables
        /// <summary>
        /// Scratch navigators used where a converter error's ERRORCODE replaces the default error
        /// code of a failed rendition.
        /// </summary>
        private XPathNavigator xpNav_ErrorXml;
        private XPathNavigator xpNav_Error;
        #endregion

        #region Xml Error Specific Variables

        /// <summary>
        /// Error code chosen for the latest failed-output case; it holds a default code until a
        /// non-empty ERRORCODE from the request replaces it.
        /// </summary>
        private string ErrorCode;

        #endregion

        #region Public Methods

        public override bool InitializeComponent()
        {
            bool b_IsInitialised = false;
            return b_IsInitialised = base.InitializeComponent();
        }

        /// <summary>
        /// Entry point for each queued message. The order matters: header fields are parsed before
        /// InitializeVariables builds the service proxies with them, the session is checked before
        /// any service call, the job record is loaded before the branch reads JobNode, and
        /// UpdateCatalogJobStatus runs after the branch so it sees this asset's posted flags. An
        /// exception escaping these steps marks the request ERROR, is logged to the media log and
        /// reported to the event log.
        /// </summary>
        public override void ProcessMessage(string MediaRequestXML)
        {
            XPathNavigator xpNav_MediaResponseXML = null;
            string str_Generator = null;
            MediaRequestRouter MediaRequestRouterObj = null;
            string MediaRequestXML2 = null;
            string ExtraInfoValue = null;
            bool IsClientLogUpdated = false;
            string ProcessingDetailsError = null;
            string JobStatus = null;
            StringBuilder sb_JobStatus = null;
            XmlDocument XmlDoc_Request = null;
            try
            {
                // Per-message state is recreated here; fields not reset in this block, such as
                // MountPoint, RequestToken, TenantCatalogingPreferencesXML and ErrorXMLDoc, keep
                // values from the previous message until the new request overwrites them.
                ThreadObj = new CommonVariables();
                IsClientLogUpdated = false;
                IsErrorOccured = false;
                sb_ErrorCollection = new StringBuilder(200);
                CatalogerContextObj = new CatalogerContext();
                UserNotificationPref = new UserCATNotificationPreferences();
                sb_JobStatus = new StringBuilder(100);
                ThreadContextObj = new ThreadContext();
                IsJobProcessingComplete = false;
                // An error id logged for the message before (after its asset's details were written) is not this asset's
                LoggedERRORID = null;

                // TransformResponseXML rewrites a copy of the message in place, and the original
                // text is kept for InitializeVariables and the event log. The router is built
                // before the header is parsed, so it receives the tenant, user, session and
                // language of the previous message, and null values on the first one.
                MediaRequestXML2 = MediaRequestXML;
                MediaRequestRouterObj = new MediaRequestRouter(str_TenantName, str_UserID, str_SessionID, str_Language, str_SolutionName);
                MediaRequestRouterObj.TransformResponseXML(ref MediaRequestXML2);

                XmlDoc_Request = new XmlDocument();
                // A null XmlResolver keeps LoadXml from resolving external resources such as DTDs
                // or entities referenced by the message.
                XmlDoc_Request.XmlResolver = null;
                XmlDoc_Request.LoadXml(MediaRequestXML2);
                xpNav_MediaResponseXML = XmlDoc_Request.CreateNavigator();


                // From here on the navigator points at /REQUEST, so every later relative path such
                // as EXTRAINFORMATION/... is read below it. A message without REQUEST leaves it
                // null, the next line throws into the general catch, and UpdateRequestXML then
                // does nothing there.
                xpNav_MediaResponseXML = xpNav_MediaResponseXML.SelectSingleNode("/REQUEST");

                // These header and JOBDETAILS elements are required: a missing one makes .Value
                // throw a NullReferenceException, and a non-numeric USERID or SESSIONID makes
                // UInt64.Parse throw, both ending in the general catch.
                this.str_TenantName = xpNav_MediaResponseXML.SelectSingleNode("REQUESTHEADER/TENANTNAME").Value;
                str_UserID = xpNav_MediaResponseXML.SelectSingleNode("REQUESTHEADER/USERID").Value;
                ul_UserID = System.UInt64.Parse(str_UserID);
                str_SessionID = xpNav_MediaResponseXML.SelectSingleNode("REQUESTHEADER/SESSIONID").Value;
                ul_SessionID = System.UInt64.Parse(str_SessionID);
                str_Language = xpNav_MediaResponseXML.SelectSingleNode("REQUESTHEADER/LANGUAGE").Value;
                str_SolutionName = xpNav_MediaResponseXML.SelectSingleNode("REQUESTHEADER/SOLUTIONNAME").Value;


                string str_JobHandler = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBHANDLER").Value;
                str_Generator = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/REQUESTGENERATOR").Value;
                str_Generator = str_Generator.ToUpper();

                 JobType = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBTYPE").Value;


                 // The optional elements from here on are read only when present; otherwise their
                 // fields keep whatever they already held.
                 if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/REQUESTTOKEN") != null)
                    RequestToken = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/REQUESTTOKEN").Value;

                // RequestID is stored both in the field and in ThreadObj, where
                // UpdateMediaProcessorLog uses it to find the media log entry.
                ThreadObj.RequestID = RequestID = xpNav_MediaResponseXML.SelectSingleNode("REQUESTHEADER/REQUESTID").Value;

                LoginName = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/LOGINNAME").Value;
                NetworkFolderPath = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/NETWORKFOLDERPATH").Value;
                CatalogJobID = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBID").Value;
                DigitalAssetID = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/DIGITALASSETID").Value;

                // Boolean.TryParse accepts true or false in any case and sets
                // CatalogerAndOMTogether to false for any other text.
                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/CATALOGERANDOMTOGETHER") != null)
                {
                    ExtraInfoValue = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/CATALOGERANDOMTOGETHER").Value;
                    Boolean.TryParse(ExtraInfoValue, out CatalogerAndOMTogether);
                }

                // RENDITIONTYPE is stored in JobStatus and picks ORIGINAL, PREVIEW or THUMBNAIL
                // for a GETINFO job; a GETINFO message without it makes JobStatus.ToUpper() throw
                // into the general catch.
                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/RENDITIONTYPE") != null)
                {
                    JobStatus = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/RENDITIONTYPE").Value;
                }

                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/GEN_THB_FRM_PRV_CALL") != null)
                {
                    Is_GenerateThb_From_Preview_Call = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/GEN_THB_FRM_PRV_CALL").Value;
                }

                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/MOUNTPOINT") != null)
                {
                    MountPoint = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/MOUNTPOINT").Value;
                }

                // The job's folder as 011 names it; a JOBPATH of the job record (GetCatalogJobProcessingDetails) comes first
                JobPath = null;
                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPATH") != null)
                {
                    JobPath = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPATH").Value;
                }

                StringBuilder sb_CatalogerMountPoint  ;
                // Only a MountPoint that does not start with a backslash becomes a UNC path: for
                // D:\Share, Path.GetFileName keeps Share, giving two backslashes, the
                // CatalogerMachineIP registry value, a backslash and Share. A null MountPoint, or
                // one already starting with a backslash, is used as it is.
                if (MountPoint != null && !MountPoint.StartsWith("\\"))
                {
                    sb_CatalogerMountPoint = new StringBuilder(100);
                    sb_CatalogerMountPoint.AppendFormat("\\\\{0}\\{1}",GetCatlogerMachineIPAddress(),Path.GetFileName(MountPoint));
                    CatalogerMountPointUNCPath = sb_CatalogerMountPoint.ToString();
                }
                else
                {
                    CatalogerMountPointUNCPath = MountPoint;
                }

               	// Must run after the header fields above, because it copies ul_SessionID,
               	// ul_UserID, tenant and language into the service headers, and before
               	// IsSessionValid, whose reconnect updates those same header objects.
               	InitializeVariables(MediaRequestXML); 
                
                // The client log is the converter's LOGFILE when one is given; otherwise
                // AssetProcessor_Log.txt is placed beside the OUTPUT FILENAME (C:\Out\a.jpg gives
                // C:\Out\AssetProcessor_Log.txt), or in the directory part of
                // ALCommon.GetTempPath() when there is no OUTPUT.
                XPathNavigator xpNav_FileConverterOutput = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT/LOGFILE");
                if (xpNav_FileConverterOutput == null)
                {
                    string AppFileName = null;
                    if(xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT") != null)
                        AppFileName = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT").GetAttribute("FILENAME", "");
                    else
                        AppFileName = ALCommon.GetTempPath();
                    
                    StringBuilder sb_LogFileName = new StringBuilder(100);
                    sb_LogFileName.AppendFormat("{0}\\AssetProcessor_Log.txt", Path.GetDirectoryName(AppFileName));

                    ThreadObj.ClientLogPath = sb_LogFileName.ToString();
                }
                else
                {
                    ThreadObj.ClientLogPath = xpNav_FileConverterOutput.GetAttribute("FILENAME", "");
                }

                // When the log's folder does not exist, client logging is switched off for this
                // message rather than creating the folder; AppendToClientLog then returns at once.
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(ThreadObj.ClientLogPath)))
                    ThreadObj.ISClientLogAccessible = false;


                // The plugin list is reloaded for every message when the file exists, so edits to
                // it take effect on the next message.
                StringBuilder sb_CatalogerPluginFilePath = new StringBuilder(100);
                sb_CatalogerPluginFilePath.AppendFormat(@"{0}\Binaries\CatalogerPlugins.xml", ALCommon.GetInstallationDir());

                if(File.Exists(sb_CatalogerPluginFilePath.ToString()))
                    PluginsXMLDoc = new XPathDocument(sb_CatalogerPluginFilePath.ToString());

                // IsSessionValid may reconnect as LoginName. When that fails, the job branch, the
                // job status update and the media log entry are all skipped, and only the final
                // client log line is written.
                if (IsSessionValid())
                {
                    AppendToClientLog("Start Processing RequestID:" + ThreadObj.RequestID, ThreadObj);

                    // A non-empty result is error text: the job branch is then skipped and the
                    // failure is collected, but UpdateCatalogJobStatus below still runs.
                    ProcessingDetailsError = GetCatalogJobProcessingDetails();
                    if(string.IsNullOrEmpty(ProcessingDetailsError))
                    {  
                        // Runs before the branch so that AssetInformationObj exists when
                        // SetThreadContextObject copies file names into it, and so the user
                        // preferences and mail settings are loaded.
                        SetCatalogerContextObject(xpNav_MediaResponseXML);
                        // A JobType other than the three cases does no work; a GETINFO job whose
                        // RENDITIONTYPE is not ORIGINAL, PREVIEW or THUMBNAIL does none either,
                        // and both still reach the job status update.
                        switch (JobType.ToUpper())
                        {                            
                            case "GETINFO":
                                switch (JobStatus.ToUpper())
                                {
                                    case "ORIGINAL":                     
                                        AppendToClientLog("Updating Original Attributes for RequestID:" + ThreadObj.RequestID, ThreadObj);
                                        UpdateOriginalAttributes(xpNav_MediaResponseXML);
                                        AppendToClientLog("Updating Original Attributes for RequestID is Complete:" + ThreadObj.RequestID, ThreadObj);
                                        break;
                                    case "PREVIEW":
                                    case "THUMBNAIL":                                    
                                        AppendToClientLog("Updating Attributes for " + JobStatus + " RequestID:" + ThreadObj.RequestID, ThreadObj);
                                        UpdateAttributes(xpNav_MediaResponseXML, JobStatus.ToUpper());
                                        AppendToClientLog("Updating Attributes for " + JobStatus + " is Complete RequestID:" + ThreadObj.RequestID, ThreadObj);
                                        break;                              
                                }
                                break;

                            case "GENERATETHUMBNAILFILE":                                                                    
                                AppendToClientLog("Generating Thumbnail for RequestID:" + ThreadObj.RequestID, ThreadObj);
                                GenerateThumbnailFile(xpNav_MediaResponseXML);
                                AppendToClientLog("Generating Thumbnail for RequestID is Complete:" + ThreadObj.RequestID, ThreadObj);
                                break;
                            case "GENERATEPREVIEWFILE":                               
                                AppendToClientLog("Generating Preview for RequestID:" + ThreadObj.RequestID, ThreadObj);
                                GeneratePreviewFile(xpNav_MediaResponseXML);
                                AppendToClientLog("Generating Preview for RequestID is Complete:" + ThreadObj.RequestID, ThreadObj);
                                break;
                        }
                        AppendToClientLog("End Processing RequestID:" + ThreadObj.RequestID, ThreadObj);
                    }
                    else
                    {
                        IsErrorOccured = true;
                        sb_ErrorCollection.AppendFormat("<ERROR>" +
                                                            "<ERRORMESSAGE>Error while GetCatalogJobProcessingDetail </ERRORMESSAGE>" +
                                                             "{0}</ERROR>"
                                                            , ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
                    }

                    // Runs whether or not the branch succeeded. It re-reads the job, so the flags
                    // this message just posted decide whether the whole job is now complete.
                    if (!UpdateCatalogJobStatus())
                    {
                        IsErrorOccured = true;
                        sb_ErrorCollection.AppendFormat("<ERROR>" +
                                                            "<ERRORMESSAGE>Error while UpdateCatalogJobStatus</ERRORMESSAGE>" +
                                                             "{0}</ERROR>"
                                                            , ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
                    }
               
                    // ERROR is written when any step set IsErrorOccured; DONE only when no error
                    // was flagged and ThreadObj.ErrorXML is still empty. The navigator's OuterXml,
                    // now carrying the status and the appended elements, is what
                    // AddMediaProcessorLog stores.
                    if (IsErrorOccured)
                    {
                        ThreadObj.ErrorXML = sb_ErrorCollection.ToString();
                        UpdateRequestXML("ERROR", xpNav_MediaResponseXML, ThreadObj, CurrentProcessingFileName);
                     }

                    if (string.IsNullOrEmpty(ThreadObj.ErrorXML) && !IsErrorOccured)
                    {
                        UpdateRequestXML("DONE", xpNav_MediaResponseXML, ThreadObj, CurrentProcessingFileName);                       
                    }
                    AddMediaProcessorLog(xpNav_MediaResponseXML.OuterXml, ThreadObj);
                    // Marks that a media log entry now exists, so the exception handlers update
                    // its status instead of adding a second entry.
                    IsClientLogUpdated = true;
                    
                }
                AppendToClientLog("Processing completed for RequestID:" + ThreadObj.RequestID, ThreadObj);
                // The job folder is deleted only when this message completed the whole job and no
                // asset ended in Error.
                if (IsJobProcessingComplete && IsJobSuccesseded)
                {
                    try
                    {
                        // A job folder under NetworkFolderPath, compared ignoring case, is deleted
                        // only when SharedNetworkFolder_Cleanup_Required is YES in any case; every
                        // other job folder is deleted unconditionally. An empty NetworkFolderPath
                        // sends every job to the else branch, while a null JobPath with a
                        // non-empty prefix throws into the clean-up catch.
                        if (!string.IsNullOrEmpty(NetworkFolderPath) && JobPath.StartsWith(NetworkFolderPath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string str_IsNetworkFolderCleanupRequired = ConfigurationManager.AppSettings["SharedNetworkFolder_Cleanup_Required"];
                            if (!string.IsNullOrEmpty(str_IsNetworkFolderCleanupRequired) && str_IsNetworkFolderCleanupRequired.ToUpper() == "YES")
                            {
                                NTFSJobCleanUp();
                            }
                        }
                        else
                        {
                            NTFSJobCleanUp();
                        }   
                    }
                    catch (Exception ex)
                    {
                        // A failed delete marks the job as not succeeded for this message and is
                        // logged as EXCEPTION; ErrorMessage is emptied first so the logged text
                        // holds only this failure.
                        IsJobSuccesseded = false;

                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);
                        ErrorMessage.Remove(0, ErrorMessage.Length);
                        ErrorMessage.AppendFormat("Exception thrown during Job clean up. Message : {0}", ex.Message);

                        // Set error code
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_JOBCLEANUPFAILED"
                            , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);
                    }
                   
                }
                }
            catch (ThreadAbortException threadAbortException)
            {
                // ThreadAbortException is caught before the general handler; the runtime raises it
                // again at the end of this block, so only the work done here and in finally runs.
                AppendToClientLog("Start of thread abort exception in ProcessMessage - " + threadAbortException.Message, ThreadObj);
                // ErrorXML is built from MESSAGE, ERRORTYPE and ERRORDETAILS elements, the form
                // UpdateRequestXML then places inside the request's ERRORXML.
                ThreadObj.ErrorXML = "<MESSAGE>" + threadAbortException.Message.ToString() + "</MESSAGE>";
                ThreadObj.ErrorXML += "<ERRORTYPE>EXCEPTION</ERRORTYPE>";
                ThreadObj.ErrorXML += "<ERRORDETAILS>" + threadAbortException.StackTrace + "</ERRORDETAILS>";

                UpdateRequestXML("ERROR", xpNav_MediaResponseXML, ThreadObj, CurrentProcessingFileName);
                AppendToClientLog("After UpdateRequestXML of Thread abort exception in ProcessMessage - " + threadAbortException.Message, ThreadObj);
                ThreadObj.IsExceptionOccured = true;

                //if a message is under processing when an exception occurs, reuse the same message rather than adding a new message 
                if (IsClientLogUpdated)
                {
                    UpdateMediaProcessorLog("Thread abort Exception in ProcessFile", ThreadObj);
                }
                else if (xpNav_MediaResponseXML != null)
                {
                    // When the failure came before any media log entry was added, a new entry is
                    // created from the request navigator; if the request never parsed, no entry is
                    // written.
                    AddMediaProcessorLog(xpNav_MediaResponseXML.OuterXml, ThreadObj);
                    IsClientLogUpdated = true;
                }
                AppendToClientLog("After AddMediaProcessorLog/UpdateMediaProcessorLog of Thread abort exception in ProcessMessage - " + threadAbortException.Message, ThreadObj);
                // The untransformed message text goes to the event log as additional detail, next
                // to the exception's message and stack trace.
                ReportErrorInEventViewer(threadAbortException, MediaRequestXML);
                AppendToClientLog("After ReportErrorInEventViewer of Thread abort exception in ProcessMessage - " + threadAbortException.Message, ThreadObj);
            }
            catch (Exception ExceObj)
            {
                // The general handler first stores the raw exception message as ErrorXML and marks
                // the request ERROR, then updates or adds the media log entry and writes the event
                // log before rebuilding ErrorXML below.
                AppendToClientLog("Start of exception in ProcessMessage - " + ExceObj.Message, ThreadObj);
                ThreadObj.ErrorXML = ExceObj.Message;
                UpdateRequestXML("ERROR", xpNav_MediaResponseXML, ThreadObj, CurrentProcessingFileName);
                AppendToClientLog("After UpdateRequestXML of exception in ProcessMessage - " + ExceObj.Message, ThreadObj);
                ThreadObj.IsExceptionOccured = true;

                //if a message is under processing when an exception occurs, reuse the same message rather than adding a new message 
                if (IsClientLogUpdated)
                {
                    UpdateMediaProcessorLog("Exception in ProcessFile", ThreadObj);
                }
                else if (xpNav_MediaResponseXML != null)
                {
                    AddMediaProcessorLog(xpNav_MediaResponseXML.OuterXml, ThreadObj);
                    IsClientLogUpdated = true;
                }
                AppendToClientLog("After AddMediaProcessorLog/UpdateMediaProcessorLog of exception in ProcessMessage - " + ExceObj.Message, ThreadObj);
                ReportErrorInEventViewer(ExceObj, MediaRequestXML);
                AppendToClientLog("After ReportErrorInEventViewer of exception in ProcessMessage - " + ExceObj.Message, ThreadObj);
                // ErrorXML is rebuilt with SecurityElement.Escape so characters such as < and & in
                // the message or stack trace become entities; because UpdateRequestXML appends
                // elements and /REQUEST/ERRORXML selects the first one, this second call rewrites
                // the content of the ERRORXML added earlier.
                ThreadObj.ErrorXML = "<MESSAGE>" + System.Security.SecurityElement.Escape(ExceObj.Message.ToString()) + "</MESSAGE>";
                ThreadObj.ErrorXML += "<ERRORTYPE>EXCEPTION</ERRORTYPE>";
                ThreadObj.ErrorXML += "<ERRORDETAILS>" + System.Security.SecurityElement.Escape(ExceObj.StackTrace) + "</ERRORDETAILS>";
                UpdateRequestXML("ERROR", xpNav_MediaResponseXML, ThreadObj, CurrentProcessingFileName);
            }
            finally
            {
                // Sign-out happens only once the whole job is complete, so while assets are still
                // pending the session stays open. The ul_UserID and ul_SessionID signed out may be
                // the ones Connect set.
                if (IsJobProcessingComplete)
                {
                    Services.WindowsService.Infrastructure.SignOut(ul_UserID, ul_SessionID, str_Language, str_TenantName);
                }
            }
        }

        #endregion

        #region Private Methods
 
        /// <summary>
        /// Builds the per-message service proxies and working objects. The header objects are
        /// created and filled by SetALServiceHeaderValue before being attached to the proxies by
        /// reference, and the endpoint URLs are taken from the ALDAMWS, ALInfrastructureWS and
        /// ALSearchWS appSettings.
        /// </summary>
        private void InitializeVariables(string str_RequestXML)
        {
            RequestHeader = new WebServices.ALDAMWS.ALServiceHeader();
            InfrastructureRequestHeader = new WebServices.ALInfrastructureWS.ALServiceHeader();
            SetALServiceHeaderValue(ul_SessionID, ul_UserID, str_TenantName, str_Language);
            DAMWSObj = new WebServices.ALDAMWS.ALDAMWS();
            InfrastructureWSObj = new WebServices.ALInfrastructureWS.InfrastructureService();
            DAMWSObj.ALServiceHeaderValue = RequestHeader;
            InfrastructureWSObj.ALServiceHeaderValue = InfrastructureRequestHeader;
            DAMWSObj.Url = ConfigurationManager.AppSettings["ALDAMWS"];
            InfrastructureWSObj.Url = ConfigurationManager.AppSettings["ALInfrastructureWS"];
            strdict_AdditionalInfo = new StringDictionary();
            // The untransformed message text is kept here, not the copy ProcessMessage parsed.
            RequestXML = str_RequestXML;

            JobProcessingDetails = new XmlDocument();
            ObjSearch = new WebServices.ALSearchWS.Search();
            ObjSearch.Url = ConfigurationManager.AppSettings["ALSearchWS"];
            ErrorMessage = new StringBuilder();
            FileFormatXMLDoc = new XmlDocument();
        }

        /// <summary>
        /// Writes the same session, user, tenant and language into both header objects so DAM and
        /// infrastructure calls carry identical identity. It always returns null, and the catch
        /// only rethrows.
        /// </summary>
        private string SetALServiceHeaderValue(ulong SessionID, ulong UserID, string TenantName, string Language)
        {
            try
            {
                RequestHeader.SessionID = SessionID;
                RequestHeader.UserID = UserID;
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = Language;

                InfrastructureRequestHeader.SessionID = SessionID;
                InfrastructureRequestHeader.UserID = UserID;
                InfrastructureRequestHeader.TenantName = TenantName;
                InfrastructureRequestHeader.Language = Language;
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Handles a GETINFO message for the ORIGINAL rendition. It finds this asset's
        /// CATALOGJOBDETAILS in JobNode and rebuilds ThreadContextObj from the request and the
        /// OUTPUT element. On a SUCCESS output it sends the measured attributes to the existing
        /// original rendition, and to the preview rendition when the original doubles as preview,
        /// sets ORGATTRIBUTEUPDATED and PRVATTRIBUTEUPDATED to 1 or 3, and posts the details. An
        /// ERROR or missing OUTPUT marks ORGATTRIBUTEUPDATED failed instead.
        /// </summary>
        private void UpdateOriginalAttributes(XPathNavigator xpNav_MediaResponseXML)
        {
            XmlNode CatalogJobDetails_Node = null;
            XPathNavigator CatalogJobDetails_Nav = null;
            XPathNavigator OriginalAttrObj = null;
            string AssetRenditionID = null;
            XmlNode AssetRenditionNode = null;
            string AssetRenditionXML = null;
            string str_Error = null;
            XmlNode JobProcessingDetails_Node = null;
            XmlNode JobDetailsNode = null;
            XPathNavigator Output_Nav = null;
            XmlNode PreviewAttributesUpdatedNode = null;
            XPathNavigator PreviewAttrObj = null;
            string AssetRenditionID_Preview = null;
         
            try
            {
                // Get Catalog Job processing details node for the current Digital Asset
                if (JobNode != null)
                {
                    // ASSETID is matched by text equality against the request's DIGITALASSETID;
                    // with no match, or with no JobNode, the method ends without recording
                    // anything for the asset.
                    CatalogJobDetails_Node =
                        JobNode.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS[ASSETID='" + this.DigitalAssetID + "']");

                    if (CatalogJobDetails_Node != null)
                    {
                        // Get Job processing details node from media response xml
                        CatalogJobDetails_Nav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA");

                        if (CatalogJobDetails_Nav != null)
                        {
                            Output_Nav = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");
                            // Runs before the status test so that the error path below can still
                            // use the file names it copies into ThreadContextObj.
                            SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.ORIGINAL, Output_Nav, xpNav_MediaResponseXML);

                            // STATUS is compared ignoring case. A value other than SUCCESS or
                            // ERROR (for example WARNING) with an OUTPUT present takes neither
                            // branch, so nothing is recorded for this asset.
                            if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "SUCCESS", true) == 0)
                            {
                               //Update Original AssetRendition Attribute Information
                                OriginalAttrObj = CatalogJobDetails_Nav.SelectSingleNode("ORIGINALATTROBJ");
                                // Without ORIGINALATTROBJ, or when GenerateAssetRenditionNode
                                // fails, no flag is changed and the details are not posted.
                                if (OriginalAttrObj != null)
                                {
                                    // Passing the existing rendition's ID makes
                                    // GenerateAssetRenditionNode include ASSETRENDITIONID, which
                                    // UpdateAssetRendition needs to find the rendition; .Value
                                    // throws into the catch when ORIGINALATTROBJ has no
                                    // ASSETRENDITIONID child.
                                    AssetRenditionID = OriginalAttrObj.SelectSingleNode("ASSETRENDITIONID").Value;
                                    if (GenerateAssetRenditionNode(ThreadContextObj, AssetRenditionID, RenditionType.ORIGINAL, ref AssetRenditionNode))
                                    {
                                        ((XmlElement)AssetRenditionNode).SetAttribute("ISFILEUPDATED", "False");

                                        // With ISFILEUPDATED set to False only attribute values
                                        // are sent, not a file. UpdateAssetRendition returns error
                                        // text, empty on success.
                                        AssetRenditionXML = AssetRenditionNode.OuterXml;
                                        str_Error = DAMWSObj.UpdateAssetRendition(AssetRenditionXML);

                                        if (!string.IsNullOrEmpty(str_Error))
                                        {
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                                            ErrorMessage.AppendFormat("Original attribute update failed for {0}", ThreadContextObj.ParentDigitalAssetName);

                                            // Set error code
                                            LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORIGINALATTRIBUTEUPDATEFAILED"
                                                , ErrorMessage.ToString(), str_Error, strdict_AdditionalInfo, ErrorType.ERROR);

                                            //Update Job Processing Details
                                            IsErrorOccured = true;
                                            sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'>" +
                                                                             "<ERRORMESSAGE>{1}</ERRORMESSAGE>" +
                                                                             "{2}" +
                                                                             "</ERROR>"
                                                                          , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                                                            ErrorMessage.ToString(),
                                                                            str_Error);

                                            JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("ORGATTRIBUTEUPDATED");                                            
                                            if (JobProcessingDetails_Node != null)
                                            {
                                                // 3 is FAILED_TO_GENERATE. A missing flag element
                                                // stays missing, which IsAssetProcessingComplete
                                                // treats as still in progress.
                                                JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                            }
                                        }
                                        else
                                        {
                                            JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("ORGATTRIBUTEUPDATED");
                                            if (JobProcessingDetails_Node != null)
                                            {
                                                JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                            }
                                        }

                                        //Use original image as preview
                                        if (ThreadContextObj.UseOriginalAsPreview)
                                        {
                                            // The original's node is dropped before the preview
                                            // node is built, so the preview update cannot reuse
                                            // it.
                                            AssetRenditionNode = null;
                                            PreviewAttrObj = CatalogJobDetails_Nav.SelectSingleNode("PREVIEWATTROBJ");
                                            if (PreviewAttrObj != null)
                                            {
                                                AssetRenditionID_Preview = PreviewAttrObj.SelectSingleNode("ASSETRENDITIONID").Value;
                                                if (GenerateAssetRenditionNode(ThreadContextObj, AssetRenditionID_Preview, RenditionType.PREVIEW, ref AssetRenditionNode))
                                                {
                                                    ((XmlElement)AssetRenditionNode).SetAttribute("ISFILEUPDATED", "False");
                                                    AssetRenditionXML = AssetRenditionNode.OuterXml;

                                                    str_Error = DAMWSObj.UpdateAssetRendition(AssetRenditionXML);
                                                    if (!string.IsNullOrEmpty(str_Error))
                                                    {
                                                        strdict_AdditionalInfo.Clear();
                                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                                                        ErrorMessage.AppendFormat("Preview attribute update failed for {0}", ThreadContextObj.ParentDigitalAssetName);

                                                        // Set error code
                                                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWATTRIBUTEUPDATEFAILED"
                                                            , ErrorMessage.ToString(), str_Error, strdict_AdditionalInfo, ErrorType.ERROR);

                                                        //Update Job Processing Details
                                                        IsErrorOccured = true;
                                                        sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'>" +
                                                                                         "<ERRORMESSAGE>{1}</ERRORMESSAGE>" +
                                                                                         "{2}" +
                                                                                         "</ERROR>"
                                                                                      , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                                                                        ErrorMessage.ToString(),
                                                                                        str_Error);

                                                        PreviewAttributesUpdatedNode = CatalogJobDetails_Node.SelectSingleNode("PRVATTRIBUTEUPDATED");
                                                        if (PreviewAttributesUpdatedNode != null)
                                                        {
                                                            PreviewAttributesUpdatedNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        PreviewAttributesUpdatedNode = CatalogJobDetails_Node.SelectSingleNode("PRVATTRIBUTEUPDATED");
                                                        if (PreviewAttributesUpdatedNode != null)
                                                        {
                                                            PreviewAttributesUpdatedNode.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // The asset's details are wrapped in a
                                        // CATALOGJOB_PROCESSINGDETAILS relation element of a
                                        // scratch document. MODIFIED=TRUE is set on the JobNode
                                        // element first, and setting InnerXml from its OuterXml
                                        // makes a copy, so the edits
                                        // UpdateCatalogJobProcessingDetails makes to the copy do
                                        // not reach JobNode.
                                        XmlDocument TempDoc = new XmlDocument();
                                        JobDetailsNode = TempDoc.CreateElement("CATALOGJOB_PROCESSINGDETAILS");                                      

                                        ((XmlElement)JobDetailsNode).SetAttribute("TYPE", "RELATION");
                                        ((XmlElement)CatalogJobDetails_Node).SetAttribute("MODIFIED", "TRUE"); 
                                        JobDetailsNode.InnerXml = CatalogJobDetails_Node.OuterXml;

                                        // A failed post is collected with the service error text
                                        // taken from ThreadObj.sb_Error, where
                                        // UpdateCatalogJobProcessingDetails appended it.
                                        if (!UpdateCatalogJobProcessingDetails(ref JobDetailsNode))
                                        {
                                            // Error occured while updating catalog job details                                          
                                            IsErrorOccured = true;
                                            sb_ErrorCollection.AppendFormat(@"<ERROR FileName='{0}'>
                                                                                <ERRORMESSAGE>Error while UpdateCatalogJobProcessingDetails</ERRORMESSAGE>
                                                                                {1}
                                                                            </ERROR>"
                                            , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                            ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
                                        }
                                    }
                                }

                            }
                            else if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "ERROR", true) == 0 || Output_Nav == null)
                            {
                                // Default code for a failed attribute read; it is replaced by the
                                // first non-empty ERRORCODE found, and because //ERRORCODE starts
                                // from the document root, that may be any ERRORCODE in the
                                // request, not only one inside ERRORXML.
                                ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_ORGATTRIBUTESREADFAILED";
                                xpNav_ErrorXml = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/ERRORXML");
                                if (xpNav_ErrorXml != null)
                                {
                                    xpNav_Error = xpNav_ErrorXml.SelectSingleNode("//ERRORCODE");
                                    if (xpNav_Error != null && !string.IsNullOrEmpty(xpNav_Error.Value))
                                    {
                                        ErrorCode = xpNav_Error.Value;
                                    }                           
                                }

                                // Handle the case where output is not generated
                                strdict_AdditionalInfo.Clear();
                                // OriginalFileName comes from the context rebuilt by
                                // SetThreadContextObject above, so it is available even though the
                                // converter failed.
                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                                ErrorMessage.AppendFormat("Original Attributes read failed for {0}", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                                LogError(ErrorCode
                                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);

                                // true means only the attribute read failed: ORGATTRIBUTEUPDATED
                                // becomes 3 and the details are posted, so the asset can still be
                                // counted as complete with status Error.
                                MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.ORIGINAL, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions anywhere above end here: the failure is logged as EXCEPTION, its
                // message and stack trace go into ThreadObj.sb_Error, and, once the asset's
                // details node was found, ORGATTRIBUTEUPDATED is marked failed. IsErrorOccured is
                // not set on this path.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                ErrorMessage.AppendFormat("Exception thrown in Update Original Attributes : Message : {0}", ex.Message);

                // Set error code
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORIGINALATTRIBUTEUPDATEFAILED"
                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);

                ThreadObj.sb_Error.AppendFormat(ex.Message, new object[0]);
                ThreadObj.sb_Error.AppendFormat(ex.StackTrace, new object[0]);
                AppendToClientLog("Exception in Updating Original File attributes. Exception: " + ex.Message,
                                  ThreadObj);

                if (CatalogJobDetails_Node != null)
                    MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.ORIGINAL, true);
            }
        }
        /// <summary>
        /// GETINFO handler for PREVIEW and THUMBNAIL, matched ignoring case. On a SUCCESS output it
        /// updates the existing rendition, whose ID comes from PREVIEWATTROBJ or THUMBNAILATTROBJ,
        /// sets PRVATTRIBUTEUPDATED or THBATTRIBUTEUPDATED to 1 or 3, and posts the details. On
        /// ERROR or without output it only marks the attribute flag failed.
        /// </summary>
        private void UpdateAttributes(XPathNavigator xpNav_MediaResponseXML,string str_Renditiontype)
        {
            XmlNode CatalogJobDetails_Node = null;
            XPathNavigator CatalogJobDetails_Nav = null;
            XPathNavigator ThumbnailAttrObj = null;
            string AssetRenditionID = null;
            XmlNode AssetRenditionNode = null;
            string AssetRenditionXML = null;
            string str_Error = null;
            XmlNode JobDetailsNode = null;
            XmlNode OriginalAttributesUpdatedNode = null;
            XPathNavigator Output_Nav = null;
            XmlNode PreviewAttributesUpdatedNode = null;
            XPathNavigator PreviewAttrObj = null;
            string AssetRenditionID_Preview = null;

            try
            {
                // Get Catalog Job processing details node for the current Digital Asset
                if (JobNode != null)
                {
                    CatalogJobDetails_Node =
                        JobNode.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS[ASSETID='" + this.DigitalAssetID + "']");

                    if (CatalogJobDetails_Node != null)
                    {
                        Output_Nav = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");
                        // Unlike UpdateOriginalAttributes, the STATUS test comes first here, so
                        // SetThreadContextObject runs inside each branch for the matching
                        // rendition type.
                        if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "SUCCESS", true) == 0)
                        {
                            // Get Job processing details node from media response xml
                            CatalogJobDetails_Nav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA");

                            // Without JOBDATA nothing is recorded. For a rendition type other than
                            // PREVIEW or THUMBNAIL the details are still posted, unchanged apart
                            // from MODIFIED.
                            if (CatalogJobDetails_Nav != null)
                            {
                                if (string.Compare(str_Renditiontype, "THUMBNAIL", true) == 0)
                                {
                                    //Update Thumbnail AssetRendition Attribute Information
                                    SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.THUMBNAIL, Output_Nav, xpNav_MediaResponseXML);
                                    ThumbnailAttrObj = CatalogJobDetails_Nav.SelectSingleNode("THUMBNAILATTROBJ");
                                    if (ThumbnailAttrObj != null)
                                    {
                                        // .Value throws when THUMBNAILATTROBJ has no
                                        // ASSETRENDITIONID child; the catch then marks
                                        // THBATTRIBUTEUPDATED failed.
                                        AssetRenditionID = ThumbnailAttrObj.SelectSingleNode("ASSETRENDITIONID").Value;
                                        if (GenerateAssetRenditionNode(ThreadContextObj, AssetRenditionID, RenditionType.THUMBNAIL, ref AssetRenditionNode))
                                        {
                                            ((XmlElement)AssetRenditionNode).SetAttribute("ISFILEUPDATED", "False");
                                            AssetRenditionXML = AssetRenditionNode.OuterXml;
                                            str_Error = DAMWSObj.UpdateAssetRendition(AssetRenditionXML);

                                            if (!string.IsNullOrEmpty(str_Error))
                                            {
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                                                ErrorMessage.AppendFormat("Original attribute update failed for {0}", ThreadContextObj.ParentDigitalAssetName);

                                                // Set error code
                                                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORIGINALATTRIBUTEUPDATEFAILED"
                                                    , ErrorMessage.ToString(), str_Error, strdict_AdditionalInfo, ErrorType.ERROR);

                                                //Update Job Processing Details
                                                IsErrorOccured = true;
                                                sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'>" +
                                                                                 "<ERRORMESSAGE>{1}</ERRORMESSAGE>" +
                                                                                 "{2}" +
                                                                                 "</ERROR>"
                                                                              , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                                                                ErrorMessage.ToString(),
                                                                                str_Error);

                                                OriginalAttributesUpdatedNode = CatalogJobDetails_Node.SelectSingleNode("THBATTRIBUTEUPDATED");
                                                if (OriginalAttributesUpdatedNode != null)
                                                {
                                                    OriginalAttributesUpdatedNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString(); ;
                                                }
                                            }
                                            else
                                            {
                                                OriginalAttributesUpdatedNode = CatalogJobDetails_Node.SelectSingleNode("THBATTRIBUTEUPDATED");
                                                if (OriginalAttributesUpdatedNode != null)
                                                {
                                                    OriginalAttributesUpdatedNode.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                                }
                                            }
                                        }
                                    }
                                }                                
                                else if (string.Compare(str_Renditiontype, "PREVIEW", true) == 0)
                                {
                                    // Rebuilds the context for the preview; this also moves the
                                    // converter's file to PreviewFilePath when the paths differ
                                    // and nothing is there yet.
                                    SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.PREVIEW, Output_Nav, xpNav_MediaResponseXML);
                                    AssetRenditionNode = null;
                                    PreviewAttrObj = CatalogJobDetails_Nav.SelectSingleNode("PREVIEWATTROBJ");
                                    if (PreviewAttrObj != null)
                                    {
                                        AssetRenditionID_Preview = PreviewAttrObj.SelectSingleNode("ASSETRENDITIONID").Value;
                                        if (GenerateAssetRenditionNode(ThreadContextObj, AssetRenditionID_Preview, RenditionType.PREVIEW, ref AssetRenditionNode))
                                        {
                                            ((XmlElement)AssetRenditionNode).SetAttribute("ISFILEUPDATED", "False");
                                            AssetRenditionXML = AssetRenditionNode.OuterXml;

                                            str_Error=DAMWSObj.UpdateAssetRendition(AssetRenditionXML);
                                            if (!string.IsNullOrEmpty(str_Error))
                                            {
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                                                ErrorMessage.AppendFormat("Preview attribute update failed for {0}", ThreadContextObj.ParentDigitalAssetName);

                                                // Set error code
                                                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWATTRIBUTEUPDATEFAILED"
                                                    , ErrorMessage.ToString(), str_Error, strdict_AdditionalInfo, ErrorType.ERROR);

                                                //Update Job Processing Details
                                                IsErrorOccured = true;
                                                sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'>" +
                                                                                 "<ERRORMESSAGE>{1}</ERRORMESSAGE>" +
                                                                                 "{2}" +
                                                                                 "</ERROR>"
                                                                              , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                                                                ErrorMessage.ToString(),
                                                                                str_Error);

                                                PreviewAttributesUpdatedNode = CatalogJobDetails_Node.SelectSingleNode("PRVATTRIBUTEUPDATED");
                                                if (PreviewAttributesUpdatedNode != null)
                                                {
                                                    PreviewAttributesUpdatedNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                                }
                                            }
                                            else
                                            {
                                                PreviewAttributesUpdatedNode = CatalogJobDetails_Node.SelectSingleNode("PRVATTRIBUTEUPDATED");
                                                if (PreviewAttributesUpdatedNode != null)
                                                {
                                                    PreviewAttributesUpdatedNode.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                                }
                                            }
                                        }
                                    }
                                }

                                // The same copy-and-post step as in UpdateOriginalAttributes, run
                                // once for whichever rendition was handled.
                                XmlDocument TempDoc = new XmlDocument();
                                JobDetailsNode = TempDoc.CreateElement("CATALOGJOB_PROCESSINGDETAILS");                                

                                ((XmlElement)JobDetailsNode).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)CatalogJobDetails_Node).SetAttribute("MODIFIED", "TRUE");
                                JobDetailsNode.InnerXml = CatalogJobDetails_Node.OuterXml;

                                if (!UpdateCatalogJobProcessingDetails(ref JobDetailsNode))
                                {
                                    // Error occured while updating catalog job details                                          
                                    IsErrorOccured = true;
                                    sb_ErrorCollection.AppendFormat(@"<ERROR FileName='{0}'>
                                                                <ERRORMESSAGE>Error while UpdateCatalogJobProcessingDetails</ERRORMESSAGE>
                                                                {1}
                                                            </ERROR>"
                                    , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                    ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
                                }                                 
                            }
                        }
                        else if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "ERROR", true) == 0 || Output_Nav == null)
                        {
                            // CatalogJobDetails_Nav is still null in this branch;
                            // SetThreadContextObject reads its values through
                            // xpNav_MediaResponseXML, so the file names used in the log message
                            // are still loaded.
                            if (string.Compare(str_Renditiontype, "THUMBNAIL", true) == 0)
                            {
                                ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_THBATTRIBUTESREADFAILED";
                                SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.THUMBNAIL, Output_Nav, xpNav_MediaResponseXML);
                            }
                            else if (string.Compare(str_Renditiontype, "PREVIEW", true) == 0)
                            {
                                ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_PRVATTRIBUTESREADFAILED";
                                SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.PREVIEW, Output_Nav, xpNav_MediaResponseXML);
                            }

                            // The first non-empty ERRORCODE in the request, searched from the
                            // document root, replaces the rendition-specific default code.
                            xpNav_ErrorXml = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/ERRORXML");
                            if (xpNav_ErrorXml != null)
                            {
                                xpNav_Error = xpNav_ErrorXml.SelectSingleNode("//ERRORCODE");
                                if (xpNav_Error != null && !string.IsNullOrEmpty(xpNav_Error.Value))
                                {
                                    ErrorCode = xpNav_Error.Value;
                                }                         
                            }

                            // Handle the case where output is not generated
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            // PREVIEW marks PRVATTRIBUTEUPDATED as 3; any other type, here
                            // THUMBNAIL, marks THBATTRIBUTEUPDATED. Only the attribute flags
                            // change, not the generated flags.
                            if (string.Compare(str_Renditiontype, "PREVIEW", true) == 0)
                            {
                                ErrorMessage.AppendFormat("Preview Attributes read failed for {0}", ThreadContextObj.OriginalAttrObj.OriginalFileName);
                                LogError(ErrorCode
                                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                                MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.PREVIEW, true);
                            }
                            else
                            {
                                ErrorMessage.AppendFormat("Thumbnail Attributes read failed for {0}", ThreadContextObj.OriginalAttrObj.OriginalFileName);
                                LogError(ErrorCode
                                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                                MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.THUMBNAIL, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and added to ThreadObj.sb_Error, and the attribute flag of
                // the rendition named by str_Renditiontype is marked failed once the details node
                // was found.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                ErrorMessage.AppendFormat("Exception thrown in Update Original Attributes : Message : {0}", ex.Message);

                // Set error code
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORIGINALATTRIBUTEUPDATEFAILED"
                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);

                ThreadObj.sb_Error.AppendFormat(ex.Message, new object[0]);
                ThreadObj.sb_Error.AppendFormat(ex.StackTrace, new object[0]);
                AppendToClientLog("Exception in Updating Original File attributes. Exception: " + ex.Message,
                                  ThreadObj);
                if (CatalogJobDetails_Node != null)
                {
                    if (string.Compare(str_Renditiontype, "PREVIEW", true) == 0)
                    {
                        MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.PREVIEW, true);
                    }
                    else
                    {
                        MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.THUMBNAIL, true);
                    }
                }   
            }
        }
        /// <summary>
        /// GENERATEPREVIEWFILE handler. On SUCCESS it creates a new preview rendition: it builds
        /// the node without an ID, moves the file to the media server unless cataloger and OM run
        /// together, links the node to the content revision, calls CreateAssetRendition, sets
        /// PREVIEWGENERATED and PRVATTRIBUTEUPDATED, posts the details and, when the converter gave
        /// no usable size, starts GetAttributes for the new file. Failures mark both preview flags
        /// 3.
        /// </summary>
        private void GeneratePreviewFile(XPathNavigator xpNav_MediaResponseXML)
        {
            XmlNode CatalogJobDetails_Node = null;
            XPathNavigator CatalogJobDetails_Nav = null;
            XPathNavigator PreviewAttrObj = null;
            XmlNode AssetRenditionNode = null;
            string AssetRenditionXML = null;
            string RetVal = null;
            string AssetRenditionID = null;
            XPathNavigator Output_Nav = null;
            XmlNode ErrorHandlerNode = null;
            XmlNode JobProcessingDetails_Node = null;            
            XmlNode JobDetailsNode = null;
            try
            {
                // Cleared before SetThreadContextObject, which sets it again when the converter's
                // preview height or width is not positive.
                GetPreviewAttributesExplicitly = false;
                if (JobNode != null)
                {
                    CatalogJobDetails_Node =
                        JobNode.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS[ASSETID='" + DigitalAssetID + "']");

                    if (CatalogJobDetails_Node != null)
                    {
                        CatalogJobDetails_Nav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA");

                        if (CatalogJobDetails_Nav != null)
                        {
                            Output_Nav = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");
                            
                            //If Output generated properly and if Output is not original, set DestinationFilePath for Preview
                            SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.PREVIEW, Output_Nav, xpNav_MediaResponseXML);

                            // Only an OUTPUT whose STATUS is SUCCESS, in any case, creates a
                            // rendition; ERROR or no OUTPUT goes to the failure branch, and any
                            // other status records nothing.
                            if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "SUCCESS", true) == 0)
                            {
                                // The null ID means a new rendition. The node gets a
                                // FILESYSTEM/FILE block unless a preview already exists or the
                                // original is used as preview.
                                if (GenerateAssetRenditionNode(ThreadContextObj, null, RenditionType.PREVIEW, ref AssetRenditionNode))
                                {
                                    // Transfer file to MediaServer and update file path.
                                    if(!CatalogerAndOMTogether && !TransferFileAndUpdatePath(AssetRenditionNode))
                                    {
                                        // On a failed transfer, PRVATTRIBUTEUPDATED and
                                        // PREVIEWGENERATED become 3 and
                                        // MarkAssetProcessingStatusAsError posts the details
                                        // before the method returns; no rendition is created.
                                        MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.PREVIEW, false);
                                        return;
                                    }
                                    
                                    // CONTENTREVISION_RENDITION with TYPE RELATION and PARENTID
                                    // TRUE carries ThreadContextObj.ContentRevisionID as text,
                                    // tying the new rendition to that content revision.
                                    ErrorHandlerNode = AssetRenditionNode.OwnerDocument.CreateElement("CONTENTREVISION_RENDITION");
                                    ((XmlElement)ErrorHandlerNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)ErrorHandlerNode).SetAttribute("PARENTID", "TRUE");
                                    ErrorHandlerNode.InnerText = ThreadContextObj.ContentRevisionID;

                                    AssetRenditionNode.AppendChild(ErrorHandlerNode);

                                    AssetRenditionXML = AssetRenditionNode.OuterXml;
                                    // CreateAssetRendition returns error text, empty on success,
                                    // and rewrites AssetRenditionXML; on success that XML carries
                                    // the new ASSETRENDITIONID read further down.
                                    RetVal = DAMWSObj.CreateAssetRendition(ref AssetRenditionXML);

                                    if (!string.IsNullOrEmpty(RetVal))
                                    {
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                                        ErrorMessage.AppendFormat("Preview Rendition creation failed for  {0}", ThreadContextObj.ParentDigitalAssetName);

                                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWCREATIONEFAILED"
                                            , ErrorMessage.ToString(), RetVal, strdict_AdditionalInfo, ErrorType.ERROR);

                                        // Both preview flags become 3, so
                                        // IsAssetProcessingComplete gives the asset status Error
                                        // once its other flags are set.
                                        JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("PRVATTRIBUTEUPDATED");
                                        if (JobProcessingDetails_Node != null)
                                        {
                                            JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                        }

                                        JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("PREVIEWGENERATED");
                                        if (JobProcessingDetails_Node !=null)
                                        {
                                            JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                        }

                                        IsErrorOccured = true;
                                        sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'><ERRORMESSAGE>{1}</ERRORMESSAGE>{2}</ERROR>",
                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),
                                            ErrorMessage.ToString(), RetVal);
                                    }
                                    else
                                    {
                                        // While the attributes still have to be read,
                                        // PRVATTRIBUTEUPDATED is not set to 1 here, so the asset
                                        // stays In-Progress until a later attribute update sets
                                        // it.
                                        if (!GetPreviewAttributesExplicitly)
                                        {
                                            JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("PRVATTRIBUTEUPDATED");
                                            if (JobProcessingDetails_Node != null)
                                            {
                                                JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                            }
                                        }

                                        JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("PREVIEWGENERATED");                                        
                                        if (JobProcessingDetails_Node != null)
                                        {
                                            JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                        }

                                    }

                                    // Update Catalog job processing details xml

                                    XmlDocument TempDoc = new XmlDocument();
                                    JobDetailsNode = TempDoc.CreateElement("CATALOGJOB_PROCESSINGDETAILS");

                                    ((XmlElement)JobDetailsNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)CatalogJobDetails_Node).SetAttribute("MODIFIED", "TRUE");
                                    JobDetailsNode.InnerXml = CatalogJobDetails_Node.OuterXml;

                                    // Posted even after a failed CreateAssetRendition, so the
                                    // failure flags reach the job record.
                                    if (!UpdateCatalogJobProcessingDetails(ref JobDetailsNode))
                                    {                                                                                
                                        IsErrorOccured = true;
                                        sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'><ERRORMESSAGE>Error while UpdateCatalogJobProcessingDetails</ERRORMESSAGE>{1}</ERROR>"
                                       ,ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.PreviewFilePath),
                                           ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
                                    }

                                    // str_Error here holds the ASSETRENDITIONID text cut from the
                                    // created rendition's XML. It is appended under PREVIEWATTROBJ
                                    // in the request, so the JOBPROCESSINGDETAILS copied by
                                    // GenerateExtraInformationForMediaProcessor contains it, and
                                    // GetAttributes then asks the preview's generator to measure
                                    // the file.
                                    if (GetPreviewAttributesExplicitly)
                                    {
                                      string str_Error=  ALCommon.GetInnerValue(ref AssetRenditionXML, "<ASSETRENDITIONID>","</ASSETRENDITIONID>");

                                      if (xpNav_MediaResponseXML.SelectSingleNode("/REQUEST/EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ") != null)
                                      {
                                          xpNav_MediaResponseXML.SelectSingleNode("/REQUEST/EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ").AppendChildElement("",
                                                                                                                                                                  "ASSETRENDITIONID", "",
                                                                                                                                                                  str_Error);
                                      }
                                      GetAttributes(ThreadContextObj.PreviewAttrObj.PreviewFilePath,ThreadContextObj, RenditionType.PREVIEW, xpNav_MediaResponseXML);
                                    }                                    
                                }
                                else
                                {
                                    // The rendition node could not be built: the failure is
                                    // collected and logged, and both preview flags become 3
                                    // through MarkAssetProcessingStatusAsError.
                                    IsErrorOccured = true;
                                    sb_ErrorCollection.AppendFormat("<ERROR FileName='{0}'><ERRORMESSAGE>Error while GenerateAssetRenditionNode</ERRORMESSAGE>{1}</ERROR>"
                                  , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.PreviewFilePath),
                                           ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));

                                      strdict_AdditionalInfo.Clear();
                                      strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);
                                      strdict_AdditionalInfo.Add("MESSAGE", ThreadObj.sb_Error.ToString());

                                      ErrorMessage.AppendFormat("Preview generation failed for {0}", ThreadContextObj.ParentDigitalAssetName);

                                      LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED"
                                          , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                                      MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.PREVIEW, false);
                                }
                            }
                            else if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "ERROR", true) == 0 || Output_Nav == null)
                            {
                                // The converter failed or returned no output. The default code may
                                // be replaced by the first ERRORCODE in the document, and MESSAGE
                                // in the additional info is the text content of the first ERRORXML
                                // element.
                                ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED";
                                xpNav_ErrorXml = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/ERRORXML");
                                if (xpNav_ErrorXml != null)
                                {
                                    xpNav_Error = xpNav_ErrorXml.SelectSingleNode("//ERRORCODE");
                                    if (xpNav_Error != null && !string.IsNullOrEmpty(xpNav_Error.Value))
                                    {
                                        ErrorCode = xpNav_Error.Value;
                                    }                                     
                                }

                                // Handle the case where output is not generated
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);
                                strdict_AdditionalInfo.Add("MESSAGE", GetErrorMessage(xpNav_MediaResponseXML));

                                ErrorMessage.AppendFormat("Preview generation failed for {0} : Message : {1}", ThreadContextObj.ParentDigitalAssetName, "");

                                LogError(ErrorCode
                                         , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                                MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.PREVIEW, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception marks both preview flags 3 once the details node was found; unlike
                // the GETINFO handlers, nothing is added to ThreadObj.sb_Error.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                ErrorMessage.AppendFormat("Exception thrown in Updating Preview Attributes : Message : {0}", ex.Message);

                // Set error code
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED"
                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);

                if(CatalogJobDetails_Node != null)
                    MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.PREVIEW, false);
            }
        }

        /// <summary>
        /// GENERATETHUMBNAILFILE handler. On SUCCESS it creates a new thumbnail rendition in the
        /// same steps as GeneratePreviewFile, with THUMBNAILGENERATED and THBATTRIBUTEUPDATED as
        /// flags. On a failed conversion it either retries the thumbnail from the original through
        /// the managed wrapper, when a preview exists and the request allows it, or marks both
        /// thumbnail flags 3.
        /// </summary>
        private void GenerateThumbnailFile(XPathNavigator xpNav_MediaResponseXML)
        {
            XmlNode CatalogJobDetails_Node = null;
            XPathNavigator CatalogJobDetails_Nav = null;
            XPathNavigator ThumbnailAttrObj = null;
            XmlNode AssetRenditionNode = null;
            string AssetRenditionXML = null;
            string RetVal = null;
            string AssetRenditionID = null;
            XPathNavigator Output_Nav = null;
            XmlNode ErrorHandlerNode = null;
            XmlNode JobProcessingDetails_Node = null;
            XmlNode JobDetailsNode = null;
            MediaProcessorWrapper ObjManagedMediaProcessorWrapper = null;
            string CurrentFileName = null;
            string BinHexFileName = null;
            string DestinationFileName = null;
            string GeneratorName = null;
            string thb_src_file = null;
            string ExtraInfo = null;
            XmlDocument XmlDoc_AssetDetails = null;
            
            try
            {
                GetThumbnailAttributesExplicitly = false;
                if (JobNode != null)
                {
                    CatalogJobDetails_Node =
                        JobNode.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS[ASSETID='" + this.DigitalAssetID + "']");

                    if (CatalogJobDetails_Node != null)
                    {
                        CatalogJobDetails_Nav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA");

                        if (CatalogJobDetails_Nav != null)
                        {
                            Output_Nav = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/FILECONVERTEROUTPUT/OUTPUTLIST/OUTPUT");                            
                            SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.THUMBNAIL, Output_Nav,xpNav_MediaResponseXML);
                            if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "SUCCESS", true) == 0)
                            {
                                // The null ID creates a new rendition; the FILESYSTEM/FILE block
                                // is added only when no thumbnail exists yet.
                                if (GenerateAssetRenditionNode(ThreadContextObj, null, RenditionType.THUMBNAIL, ref AssetRenditionNode))
                                {
                                    // Transfer file to MediaServer and update file path.
                                    if(!CatalogerAndOMTogether && !TransferFileAndUpdatePath(AssetRenditionNode))
                                    {
                                        // On a failed transfer both thumbnail flags become 3 and
                                        // the details are posted before returning, without
                                        // creating a rendition.
                                        MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.THUMBNAIL, false);
                                        return;
                                    }

                                    ErrorHandlerNode = AssetRenditionNode.OwnerDocument.CreateElement("CONTENTREVISION_RENDITION");
                                    ((XmlElement)ErrorHandlerNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)ErrorHandlerNode).SetAttribute("PARENTID", "TRUE");
                                    ErrorHandlerNode.InnerText = ThreadContextObj.ContentRevisionID;

                                    AssetRenditionNode.AppendChild(ErrorHandlerNode);

                                    AssetRenditionXML = AssetRenditionNode.OuterXml;
                                    RetVal = DAMWSObj.CreateAssetRendition(ref AssetRenditionXML);

                                    if (!string.IsNullOrEmpty(RetVal))
                                    {
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                                        ErrorMessage.AppendFormat("Preview Rendition creation failed for  {0}", ThreadContextObj.ParentDigitalAssetName);

                                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWCREATIONEFAILED"
                                            , ErrorMessage.ToString(), RetVal, strdict_AdditionalInfo, ErrorType.ERROR);

                                        JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("THBATTRIBUTEUPDATED");
                                        if (JobProcessingDetails_Node != null)
                                        {
                                            JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                        }

                                        JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("THUMBNAILGENERATED");
                                        if (JobProcessingDetails_Node != null)
                                        {
                                            JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                                        }
                                
                                    }
                                    else
                                    {
                                        // While the thumbnail still has to be measured,
                                        // THBATTRIBUTEUPDATED stays pending so the asset is not
                                        // counted complete yet.
                                        if (!GetThumbnailAttributesExplicitly)
                                        {
                                            JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("THBATTRIBUTEUPDATED");
                                            if (JobProcessingDetails_Node != null)
                                            {
                                                JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                            }
                                        }

                                        JobProcessingDetails_Node = CatalogJobDetails_Node.SelectSingleNode("THUMBNAILGENERATED");     
                                        if (JobProcessingDetails_Node != null)
                                        {
                                            JobProcessingDetails_Node.InnerText = Convert.ToInt32(AssetStatus.GENERATED).ToString();
                                        }
                               
                                    }

                                    // Update Catalog job processing details xml
                                    XmlDocument TempDoc = new XmlDocument();
                                    JobDetailsNode = TempDoc.CreateElement("CATALOGJOB_PROCESSINGDETAILS");                                    
                                    ((XmlElement)JobDetailsNode).SetAttribute("TYPE", "RELATION");
                                    ((XmlElement)CatalogJobDetails_Node).SetAttribute("MODIFIED", "TRUE");                                    
                                    JobDetailsNode.InnerXml = CatalogJobDetails_Node.OuterXml;

                                    if (!UpdateCatalogJobProcessingDetails(ref JobDetailsNode))
                                    {
                                        // Error occured while updating catalog job details                                          
                                        IsErrorOccured = true;
                                        sb_ErrorCollection.AppendFormat(@"<ERROR FileName='{0}'>
                                                                            <ERRORMESSAGE>Error while UpdateCatalogJobProcessingDetails</ERRORMESSAGE>
                                                                            {1}
                                                                        </ERROR>"
                                    , ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath),
                                    ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
                                    }

                                    // The new rendition's ASSETRENDITIONID is appended under
                                    // THUMBNAILATTROBJ in the request before GetAttributes asks
                                    // the thumbnail's generator to measure the file.
                                    if (GetThumbnailAttributesExplicitly)
                                    {
                                        string str_Error = ALCommon.GetInnerValue(ref AssetRenditionXML, "<ASSETRENDITIONID>", "</ASSETRENDITIONID>");

                                        if (xpNav_MediaResponseXML.SelectSingleNode("/REQUEST/EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ") != null)
                                        {
                                            xpNav_MediaResponseXML.SelectSingleNode("/REQUEST/EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ").AppendChildElement("",
                                                                                                                                                                    "ASSETRENDITIONID", "",
                                                                                                                                                                    str_Error);
                                        }
                                        GetAttributes(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath, ThreadContextObj, RenditionType.THUMBNAIL, xpNav_MediaResponseXML);
                                    }
                                 
                                }
                                else
                                {
                                    // The rendition node could not be built: the failure is logged
                                    // and both thumbnail flags become 3; unlike the preview path,
                                    // nothing is added to sb_ErrorCollection.
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                                    ErrorMessage.AppendFormat("Thumbnail generation failed for {0}", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_THUMBNAILGENERATIONFAILED"
                                        , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                                    MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.THUMBNAIL, false);
                                }
                            }
                            else if (Output_Nav != null && string.Compare(Output_Nav.GetAttribute("STATUS", ""), "ERROR", true) == 0 || Output_Nav == null)
                            {
                                // Handling for preview based thumbnail 

                                if (ThreadContextObj.PreviewExists && ThreadContextObj.GenThumbFromPreview && (string.Compare(Is_GenerateThb_From_Preview_Call, "TRUE", true) == 0))
                                {
                                    // Retry path for a failed conversion: it needs PreviewExists,
                                    // GENTHUMBFROMPREVIEW and GEN_THB_FRM_PRV_CALL equal to TRUE,
                                    // and it records no flag and posts no details itself. The
                                    // context is reloaded from the request with the same values as
                                    // before.
                                    SetThreadContextObject(CatalogJobDetails_Nav, RenditionType.THUMBNAIL, Output_Nav, xpNav_MediaResponseXML);

                                    // For a BinHex original, the temporary original path is handed
                                    // to the wrapper as its second file argument.
                                    if (ThreadContextObj.IsBinHex)
                                    {
                                         BinHexFileName = ThreadContextObj.OriginalAttrObj.TempOrgFilePath;
                                    }

                                     // CurrentFileName starts as the intermediate original,
                                     // DestinationFileName as the original's path and thb_src_file
                                     // as the thumbnail path; GetDestinationFileName may replace
                                     // CurrentFileName and thb_src_file, the latter through its
                                     // DestinationFileName parameter, depending on
                                     // ThbFromOrgGenerator.
                                     CurrentFileName = ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath;
                                     DestinationFileName = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
                                     thb_src_file = ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath;

                                    GetDestinationFileName(ThreadContextObj, "JPEG", RenditionType.ORIGINAL, ThreadContextObj.ThbFromOrgGenerator,ref CurrentFileName, ref thb_src_file);                                    

                                    // ORIGINAL is passed as rendition type, so the extra
                                    // information sent to the wrapper reads RENDITIONTYPE ORIGINAL
                                    // and GEN_THB_FRM_PRV_CALL FALSE.
                                    ExtraInfo=GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.ORIGINAL, ThreadContextObj.ThbFromOrgGenerator, xpNav_MediaResponseXML);
                                                                       
                                    // Only a managed original generator gets a wrapper, filled
                                    // with the thumbnail's height, width, depth, DPI and quality
                                    // and a JPEG target; without it, or when ThbFromOrgGenerator
                                    // is empty, nothing runs and nothing is recorded.
                                    if (ThreadContextObj.OriginalAttrObj.ManagedGenerator)
                                    {
                                        ObjManagedMediaProcessorWrapper = new MediaProcessorWrapper(ul_SessionID, ul_UserID, str_TenantName, str_Language);
                                        ObjManagedMediaProcessorWrapper.SetFileAttributes(CurrentFileName, BinHexFileName, thb_src_file, "JPEG", "THUMBNAIL",
                                                                                          ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight,
                                                                                          ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth,
                                                                                          ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth,
                                                                                          ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI,
                                                                                          ThreadContextObj.ThumbnailAttrObj.ThumbnailQuality,
                                                                                          DestinationFileName, ExtraInfo);
                                    }
                                    
                                    if ((ThreadContextObj.ThbFromOrgGenerator != null) &&
                                        (ThreadContextObj.ThbFromOrgGenerator.Length > 0) &&
                                        (ObjManagedMediaProcessorWrapper != null))
                                    {
                                        ObjManagedMediaProcessorWrapper.GeneratorName = ThreadContextObj.ThbFromOrgGenerator;
                                        ObjManagedMediaProcessorWrapper.ThreadTimeout = 3600000;
                                        ObjManagedMediaProcessorWrapper.GenerateThumbnailFile();
                                    }
                                }
                                else
                                {
                                    // No retry is possible: the default code may be replaced by
                                    // the first ERRORCODE in the document, and both thumbnail
                                    // flags become 3.
                                    ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_THUMBNAILGENERATIONFAILED";
                                    xpNav_ErrorXml = xpNav_MediaResponseXML.SelectSingleNode("INPUTXML/ERRORXML");
                                    if (xpNav_ErrorXml != null)
                                    {
                                        xpNav_Error = xpNav_ErrorXml.SelectSingleNode("//ERRORCODE");
                                        if (xpNav_Error != null && !string.IsNullOrEmpty(xpNav_Error.Value))
                                        {
                                            ErrorCode = xpNav_Error.Value;
                                        }                                   
                                    }

                                    // Handle the case where output is not generated
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                                    ErrorMessage.AppendFormat("Thumbnail generation failed for {0}", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                                    LogError(ErrorCode
                                        , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                                    MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.THUMBNAIL, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception marks both thumbnail flags 3 once the details node was found.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                ErrorMessage.AppendFormat("Exception thrown in Updating Preview Attributes : Message : {0}", ex.Message);

                // Set error code
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED"
                    , ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);

                if (CatalogJobDetails_Node != null)
                    MarkAssetProcessingStatusAsError(CatalogJobDetails_Node, RenditionType.THUMBNAIL, false);
            }
        }
       
        /// <summary>
        /// Builds a standalone ASSETRENDITION element in a fresh XmlDocument from ThreadContextObj
        /// for the given rendition type and returns it through RenditionNode. ASSETRENDITIONID is
        /// included only when an ID is given, which the update callers pass and the create callers
        /// leave null. It returns false after logging when building throws, and RenditionNode may
        /// then hold a partly built node.
        /// </summary>
        private bool GenerateAssetRenditionNode(ThreadContext ThreadContextObj,string AssetRenditionID, RenditionType RenditionTypeValue,ref XmlNode RenditionNode)
        {
            XmlDocument XmlDoc_AssetRendtion = null;
            XmlNode TempNode = null;
            XmlNode TempNode1 = null;
            StringBuilder sb_ErrorMessage = null;
            string ErrorCode = null;

            try
            {
               
               sb_ErrorMessage = new StringBuilder();

                XmlDoc_AssetRendtion = new XmlDocument();

                RenditionNode = XmlDoc_AssetRendtion.CreateElement("ASSETRENDITION");
                XmlDoc_AssetRendtion.AppendChild(RenditionNode);


                if (!string.IsNullOrEmpty(AssetRenditionID))
                {
                    TempNode = XmlDoc_AssetRendtion.CreateElement("ASSETRENDITIONID");
                    TempNode.InnerText = AssetRenditionID;
                    RenditionNode.AppendChild(TempNode);
                }

                // Null string fields become empty elements, and numeric fields are written with
                // ToString(): a thumbnail width of 125 gives <WIDTH>125</WIDTH>, and an unset size
                // gives 0.
                TempNode = XmlDoc_AssetRendtion.CreateElement("NAME");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFileName;                    
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFileName;                   
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName;                 
                }       
                RenditionNode.AppendChild(TempNode);
                 

                // RENDITIONTYPE uses the mixed-case texts Original, Preview and Thumbnail, not the
                // enum names.
                TempNode = XmlDoc_AssetRendtion.CreateElement("RENDITIONTYPE");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = "Original";
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = "Preview";
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = "Thumbnail";
                }
                RenditionNode.AppendChild(TempNode);
                

                TempNode = XmlDoc_AssetRendtion.CreateElement("FILEFORMAT");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFileFormat;                    
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFileFormat;                  
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat;                
                }                
                RenditionNode.AppendChild(TempNode);
                

                TempNode = XmlDoc_AssetRendtion.CreateElement("FILESIZE");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalSize.ToString();                    
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewSize.ToString();                   
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailSize.ToString();                    
                }                
                RenditionNode.AppendChild(TempNode);
                

                TempNode = XmlDoc_AssetRendtion.CreateElement("DPI");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalDPI.ToString();                
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewDPI.ToString();                    
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI.ToString();                   
                }
                RenditionNode.AppendChild(TempNode);
                

                TempNode = XmlDoc_AssetRendtion.CreateElement("WIDTH");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalWidth.ToString();                 
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewWidth.ToString();                    
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth.ToString();                     
                }
                RenditionNode.AppendChild(TempNode);
                

                TempNode = XmlDoc_AssetRendtion.CreateElement("HEIGHT");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalHeight.ToString(); 
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewHeight.ToString();                  
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight.ToString();              
                }               
                RenditionNode.AppendChild(TempNode);
               

                TempNode = XmlDoc_AssetRendtion.CreateElement("DEPTH");
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalDepth.ToString();                  
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewDepth.ToString();                   
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth.ToString();                  
                }
                RenditionNode.AppendChild(TempNode);
                

                // && binds tighter than ||, so the test reads: a thumbnail with no existing
                // thumbnail, or a preview that neither reuses the original nor already exists. A
                // PREVIEW with UseOriginalAsPreview false and PreviewExists false gets the block;
                // ORIGINAL never satisfies the test.
                if (((RenditionTypeValue == RenditionType.THUMBNAIL) && !ThreadContextObj.ThumbnailExists) ||
                    ((RenditionTypeValue == RenditionType.PREVIEW) && !ThreadContextObj.UseOriginalAsPreview) && !ThreadContextObj.PreviewExists)
                {
                    // GETINFO jobs pass this node to UpdateAssetRendition and never get a file
                    // block, even for a new rendition type.
                    if (string.Compare(JobType, "GETINFO", true) != 0)
                    {
                        // The FILESYSTEM/FILE block carries NAME, PATH, FIELDNAME ACTUALFILE and
                        // ONMEDIASERVER as TRUE or FALSE; TransferFileAndUpdatePath reads exactly
                        // this shape and rewrites it after moving the file.
                        TempNode1 = XmlDoc_AssetRendtion.CreateElement("FILESYSTEM");
                        XmlNode TempNode2 = XmlDoc_AssetRendtion.CreateElement("FILE");

                        TempNode = XmlDoc_AssetRendtion.CreateElement("NAME");
                        if (RenditionTypeValue == RenditionType.ORIGINAL)
                        {
                            TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFileName;                          
                        }
                        else if (RenditionTypeValue == RenditionType.PREVIEW)
                        {
                            TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFileName;                             
                        }
                        else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                        {
                            TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName;                      
                        }
                        TempNode2.AppendChild(TempNode);                        

                        TempNode = XmlDoc_AssetRendtion.CreateElement("PATH");
                        if (RenditionTypeValue == RenditionType.ORIGINAL)
                        {
                            TempNode.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFilePath;                        
                        }
                        else if (RenditionTypeValue == RenditionType.PREVIEW)
                        {
                            TempNode.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFilePath;                            
                        }
                        else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                        {
                            TempNode.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath;                          
                        }
                        TempNode2.AppendChild(TempNode);                        

                        TempNode = XmlDoc_AssetRendtion.CreateElement("FIELDNAME");
                        TempNode.InnerText = "ACTUALFILE";                        
                        TempNode2.AppendChild(TempNode);                                             

                        TempNode = XmlDoc_AssetRendtion.CreateElement("ONMEDIASERVER");
                        TempNode.InnerText = ThreadContextObj.OnMediaServer.ToString().ToUpper();                       
                        TempNode2.AppendChild(TempNode);
                      

                        TempNode1.AppendChild(TempNode2);
                        RenditionNode.AppendChild(TempNode1);                                        

                    }
                }               

                return true;
            }
            catch (Exception ex)
            {
                // Each rendition type logs its own error code and message; the node built so far
                // is left in RenditionNode.
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    sb_ErrorMessage.AppendFormat("Exception thrown in GenerateAssetRenditionNode for ORIGINAL : Message : {0}", ex.Message);

                    ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETRENDITIONNODEFORORGFAILED";
                }

                if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    sb_ErrorMessage.AppendFormat("Exception thrown in GenerateAssetRenditionNode for PREVIEW : Message : {0}", ex.Message);

                    ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETRENDITIONNODEFORPREVFAILED";
                }

                if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    sb_ErrorMessage.AppendFormat("Exception thrown in GenerateAssetRenditionNode for THUMBNAIL : Message : {0}", ex.Message);

                    ErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETRENDITIONNODEFORTHUMBFAILED";
                }
                
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                // Set error code                
                LogError(ErrorCode
                    , sb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);

                return false;
            }
        }

        /// <summary>
        /// Searches the CATALOGJOB entity by CatalogJobID, together with its
        /// CATALOGJOB_PROCESSINGDETAILS relation, and stores the result in JobProcessingDetails and
        /// JobNode. A non-empty JOBPATH or JOBNAME in the record replaces the earlier values, and
        /// CatalogerContextObj gets a new JobInformationObj. It returns the search's error text,
        /// null or empty on success, or after an exception the whole accumulated
        /// ThreadObj.sb_Error.
        /// </summary>
        private string GetCatalogJobProcessingDetails()
        {
            string Input_Search = null;
            string Output_Search = null;
            string Status = null;
            XmlNode TempNode = null;

            try
            {
                // string.Format fills {0} to {4} with session, user, tenant, language and job ID;
                // the template contains no other braces, and any literal brace added to it would
                // have to be doubled.
                Input_Search =
                    @"<SEARCH>
                            <SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
		                    <TARGETOBJECT>CATALOGJOB</TARGETOBJECT>
		                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
		                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
		                    <TARGETENTITY>
			                    <PRIVILEGENAME>READ</PRIVILEGENAME>				                    
			                    <FILTERLIST>
				                    <FILTER>
					                    <FILTERID>1</FILTERID>
					                    <EXPRESSION>CATALOGJOBID</EXPRESSION>
					                    <OPERATOR>EQUALTO</OPERATOR>
					                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
					                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                    </FILTER>
			                    </FILTERLIST>
			                    <SELECTLIST>
				                    <EXPRESSION>
					                    <FIELDNAME>CATALOGJOBID</FIELDNAME>
					                    <ALIAS>CATALOGJOBID</ALIAS>
				                    </EXPRESSION>
				                    <EXPRESSION>
					                    <FIELDNAME>JOBNAME</FIELDNAME>
					                    <ALIAS>JOBNAME</ALIAS>
				                    </EXPRESSION>
                                    <EXPRESSION>
					                    <FIELDNAME>STATUS</FIELDNAME>
					                    <ALIAS>STATUS</ALIAS>
				                    </EXPRESSION>
                                    <EXPRESSION>
					                    <FIELDNAME>JOBPATH</FIELDNAME>
					                    <ALIAS>JOBPATH</ALIAS>
				                    </EXPRESSION>	
                                    <EXPRESSION>
					                    <FIELDNAME>TOTALASSETS</FIELDNAME>
					                    <ALIAS>TOTALASSETS</ALIAS>
				                    </EXPRESSION>	
                                    <EXPRESSION>
					                    <FIELDNAME>NOOFPROCESSEDASSETS</FIELDNAME>
					                    <ALIAS>NOOFPROCESSEDASSETS</ALIAS>
				                    </EXPRESSION>					                   
			                    </SELECTLIST>
                                <RELATIONSHIP NAME='CATALOGJOB_PROCESSINGDETAILS'/>					
		                    </TARGETENTITY>
	                    </SEARCH>";

                Input_Search = string.Format(Input_Search, str_SessionID, str_UserID, str_TenantName, str_Language, CatalogJobID);

                // GetHierarchialData returns error text, empty on success, and the result XML
                // through Output_Search.
                Status = ObjSearch.GetHierarchialData(Input_Search, ref Output_Search);

                if (string.IsNullOrEmpty(Status))
                {
                    JobProcessingDetails = new XmlDocument();
                    JobProcessingDetails.LoadXml(Output_Search);

                    // A result without CATALOGJOB sets JobNode to null, after which the handlers
                    // find no details and UpdateCatalogJobStatus does nothing.
                    JobNode = JobProcessingDetails.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB");

                    if (JobNode != null)
                    {
                        TempNode = JobNode.SelectSingleNode("JOBPATH");

                        if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
                        {
                            JobPath = TempNode.InnerText;
                        }

                        TempNode = JobNode.SelectSingleNode("JOBNAME");

                        if (TempNode != null && !string.IsNullOrEmpty(TempNode.InnerText))
                        {
                            JobName = TempNode.InnerText;
                        }

                        // Seeds the local processed-asset counter from the record before any
                        // update in this message raises it.
                        SetNumberOfProcessedAsset(JobNode);

                        CatalogerContextObj.JobInformationObj = new CatalogerContext.JobInformation();
                        CatalogerContextObj.JobInformationObj.JobNode = JobNode;
                        CatalogerContextObj.JobInformationObj.JobPath = JobPath;
                    }
                }
                return Status;
            }
            catch (Exception ex)
            {
                ThreadObj.sb_Error.Append(ex.Message);
                ThreadObj.sb_Error.Append(ex.StackTrace);
                return ThreadObj.sb_Error.ToString();
            }
        }
     
        /// <summary>
        /// Replaces ThreadContextObj with a new instance and fills it from JOBDATA in the request
        /// and from the converter's OUTPUT element. Each value is set only when its element exists
        /// and is non-empty, and unparsable booleans and numbers end as false or 0. For PREVIEW and
        /// THUMBNAIL it also moves the converter's output file to the rendition path. Exceptions
        /// are swallowed, leaving the context filled up to the failing step.
        /// </summary>
        private void SetThreadContextObject(XPathNavigator JobDetailsNode, RenditionType RenditionTypeValue,XPathNavigator xpNav_Output,XPathNavigator xpNav_MediaResponseXML)
        {
            bool IsExists = false;
            bool IsBoolValue = false;
            ulong DigitalAssetID = 0;
            long ActualFileSize = 0;

            int Height = 0;
            int Width = 0;
            int Depth = 0;
            int DPI = 0;

            string FilePath = null;
            XPathNavigator TempNav = null;
            
            try
            {
                
                // Every call starts from a fresh context, so no value from an earlier rendition or
                // message carries over.
                ThreadContextObj = new ThreadContext();

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWEXISTS");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        // TryParse writes false on failure, so reusing the IsExists and
                        // IsBoolValue locals cannot leak an earlier true.
                        bool.TryParse(TempNav.Value, out IsExists);
                        ThreadContextObj.PreviewExists= IsExists;                    
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILEXISTS");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsExists);
                        ThreadContextObj.ThumbnailExists = IsExists;                    
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ISBINHEX");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.IsBinHex = IsBoolValue;                
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ISTHUMBBINHEX");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.IsThumbBinHex = IsBoolValue;                    
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ISPRVBINHEX");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.IsPrvBinHex = IsBoolValue;                    
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/GENTHUMBFROMPREVIEW");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.GenThumbFromPreview = IsBoolValue;                    
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THBFROMORGGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThbFromOrgGenerator = TempNav.Value;
                    }                  
                }

                // FORMATDETAILS children are copied into a FORMATDETAILS element of a new
                // XmlDocument, so the context does not hold nodes of the request document.
                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/FORMATDETAILS");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.InnerXml))
                    {                      
                        XmlDocument XmlDoc_FormatDetails = new XmlDocument();
                        XmlNode TempNode1 = XmlDoc_FormatDetails.CreateElement("FORMATDETAILS");
                        TempNode1.InnerXml = TempNav.InnerXml;
                        ThreadContextObj.FormatDetails = TempNode1;                       
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/DIGITALASSETID");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ulong.TryParse(TempNav.Value, out DigitalAssetID);
                        ThreadContextObj.DigitalAssetID = DigitalAssetID;                    
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/CONTENTREVISIONID");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ContentRevisionID = TempNav.Value;
                    }                    
                }

                TempNav=  xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/SECTIONID");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        // SECTIONID is parsed through the DigitalAssetID local; TryParse resets it
                        // to 0 on failure, so a non-numeric value gives SectionID 0.
                        ulong.TryParse(TempNav.Value,out DigitalAssetID);
                        ThreadContextObj.SectionID = DigitalAssetID;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ONMEDIASERVER");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.OnMediaServer = IsBoolValue;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/TEMPFOLDERPATH");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.TempFolderPath = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PARENTDIGITALASSETNAME");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ParentDigitalAssetName = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/SECTIONPATH");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.str_SectionPath = TempNav.Value;
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/MEDIAPROCESSOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.MediaProcessor = TempNav.Value;
                    }
                }

                TempNav =xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/USEORIGINALASPREVIEW");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.UseOriginalAsPreview = IsBoolValue;
                    }
                }              
                

                // The attribute holders are replaced again here, dropping the objects the
                // constructor made; the same happens for preview and thumbnail below.
                ThreadContextObj.OriginalAttrObj = new OriginalAttributes();

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORIGINALFILENAME");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OriginalFileName = TempNav.Value;
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORIGINALFILEPATH");
                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OriginalFilePath = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORIGINALFILEEXTENSION");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OriginalFileExtension = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORIGINALFILEFORMAT");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OriginalFileFormat = TempNav.Value;
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORIGINALSIZE");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        long.TryParse(TempNav.Value, out ActualFileSize);
                        ThreadContextObj.OriginalAttrObj.OriginalSize = ActualFileSize;
                    }
                }

                //Added for Macforamt to windows conversion
                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORGMACTYPE");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OrgMacType = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORGMACCREATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OrgMacCreator = TempNav.Value;
                    }
                }
                
                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/ORIGINALGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.OriginalGenerator = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/MANAGEDGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.OriginalAttrObj.ManagedGenerator = IsBoolValue;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/ORIGINALATTROBJ/INTERMIDIATEORGFILEPATH");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath = TempNav.Value;
                    }
                }               
                

                ThreadContextObj.PreviewAttrObj=new PreviewAttributes();

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PREVIEWFILENAME");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PreviewFileName = TempNav.Value;
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PREVIEWFILEPATH");
                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PreviewFilePath = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PREVIEWFILEEXTENSION");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PreviewFileExtension = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PREVIEWFILEFORMAT");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PreviewFileFormat = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PREVIEWGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PreviewGenerator = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PRVMACTYPE");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PrvMacType = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/PRVMACCREATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.PreviewAttrObj.PrvMacCreator = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/PREVIEWATTROBJ/MANAGEDGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.PreviewAttrObj.ManagedGenerator = IsBoolValue;
                    }
                }
                

                ThreadContextObj.ThumbnailAttrObj=new ThumbnailAttributes();

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBNAILFILENAME");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName = TempNav.Value;
                    }
                }

                TempNav = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBNAILFILEPATH");
                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBNAILFILEEXTENSION");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBNAILFILEFORMAT");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBNAILGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBMACTYPE");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbMacType = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/THUMBMACCREATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        ThreadContextObj.ThumbnailAttrObj.ThumbMacCreator = TempNav.Value;
                    }
                }

                TempNav=xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/THUMBNAILATTROBJ/MANAGEDGENERATOR");

                if (TempNav != null)
                {
                    if (!string.IsNullOrEmpty(TempNav.Value))
                    {
                        bool.TryParse(TempNav.Value, out IsBoolValue);
                        ThreadContextObj.ThumbnailAttrObj.ManagedGenerator = IsBoolValue;
                    }
                }
             
                // Without an OUTPUT element no measurements are set, sizes stay 0, and
                // CurrentProcessingFileName keeps its previous value.
                if (xpNav_Output != null)
                {                
                    // Missing or non-numeric HEIGHT, WIDTH, DEPTH and DPI attributes parse to 0.
                    int.TryParse(xpNav_Output.GetAttribute("HEIGHT", ""), out Height);
                    int.TryParse(xpNav_Output.GetAttribute("WIDTH", ""), out Width);
                    int.TryParse(xpNav_Output.GetAttribute("DEPTH", ""), out Depth);
                    int.TryParse(xpNav_Output.GetAttribute("DPI", ""), out DPI);

                    // GetAttribute returns an empty string for a missing DESTINATIONFILENAME; the
                    // FileInfo constructor throws on it, the catch swallows that, and the
                    // rendition switch is skipped.
                    FilePath = xpNav_Output.GetAttribute("DESTINATIONFILENAME", "");
                    FileInfo FileObj = new FileInfo(FilePath);
                

                    switch (RenditionTypeValue)
                    {
                        case RenditionType.ORIGINAL:
                            ThreadContextObj.OriginalAttrObj.OriginalHeight = Height;
                            ThreadContextObj.OriginalAttrObj.OriginalWidth = Width;
                            ThreadContextObj.OriginalAttrObj.OriginalDepth = Depth;
                            ThreadContextObj.OriginalAttrObj.OriginalDPI = DPI;

                            CurrentProcessingFileName = ThreadContextObj.OriginalAttrObj.OriginalFilePath;

                            // With the original used as preview, the preview gets the same height,
                            // width, depth and DPI as the original.
                            if (ThreadContextObj.UseOriginalAsPreview)
                            {
                                ThreadContextObj.PreviewAttrObj.PreviewHeight = Height;
                                ThreadContextObj.PreviewAttrObj.PreviewWidth = Width;
                                ThreadContextObj.PreviewAttrObj.PreviewDepth = Depth;
                                ThreadContextObj.PreviewAttrObj.PreviewDPI = DPI;
                            }
                            break;

                        case RenditionType.PREVIEW:
                            ThreadContextObj.PreviewAttrObj.PreviewHeight = Height;
                            ThreadContextObj.PreviewAttrObj.PreviewWidth = Width;
                            ThreadContextObj.PreviewAttrObj.PreviewDepth = Depth;
                            ThreadContextObj.PreviewAttrObj.PreviewDPI = DPI;

                            // PreviewSize comes from the converter's file, which is moved to
                            // PreviewFilePath only when the two paths differ (ignoring case) and
                            // nothing exists there yet; otherwise it stays where the converter
                            // left it.
                            if (FileObj.Exists)
                            {
                                ThreadContextObj.PreviewAttrObj.PreviewSize = FileObj.Length;

                                if (string.Compare(FilePath, ThreadContextObj.PreviewAttrObj.PreviewFilePath, true) != 0)
                                {
                                    if (!File.Exists(ThreadContextObj.PreviewAttrObj.PreviewFilePath))
                                        FileObj.MoveTo(ThreadContextObj.PreviewAttrObj.PreviewFilePath);

                                }
                            }

                            // Either dimension not positive means the preview must be measured
                            // again: HEIGHT 0 with WIDTH 1024 sets GetPreviewAttributesExplicitly.
                            if (ThreadContextObj.PreviewAttrObj.PreviewHeight <= 0 || ThreadContextObj.PreviewAttrObj.PreviewWidth <= 0)
                            {
                                GetPreviewAttributesExplicitly = true;
                            }
                            CurrentProcessingFileName = FilePath;
                            break;

                        case RenditionType.THUMBNAIL:
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight = Height;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth = Width;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth = Depth;
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI = DPI;

                            if (FileObj.Exists)
                            {
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailSize = FileObj.Length;

                                // The thumbnail is moved without checking the target first; MoveTo
                                // throws when a file already exists there, and the catch swallows
                                // it, skipping the remaining assignments.
                                if (string.Compare(FilePath, ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath, true) != 0)
                                    FileObj.MoveTo(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath);
                            }

                            // Only both dimensions not positive trigger re-measuring: HEIGHT 0
                            // with WIDTH 125 leaves GetThumbnailAttributesExplicitly false, HEIGHT
                            // 0 with WIDTH 0 sets it.
                            if (ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight <= 0 && ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth<=0)
                            {
                                GetThumbnailAttributesExplicitly = true;
                            }
                            CurrentProcessingFileName = FilePath;

                            break;
                    }
                }              
                

                // The file names are copied into the cataloger context so plugins invoked later
                // for this asset see them.
                if (CatalogerContextObj.AssetInformationObj != null)
                {
                    CatalogerContextObj.AssetInformationObj.OriginalFileName = ThreadContextObj.OriginalAttrObj.OriginalFileName;
                    CatalogerContextObj.AssetInformationObj.OriginalFilePath = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
                    CatalogerContextObj.AssetInformationObj.PreviewFileName = ThreadContextObj.PreviewAttrObj.PreviewFileName;
                    CatalogerContextObj.AssetInformationObj.ThumbnailFileName = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName;
                }                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method transfers a file to the media server
        /// </summary>
        /// <remarks>This is the one of the most importanat method. the file is transferred and the path is changed to the path on media server</remarks>
        /// <param name="AssetRenditionNode"></param>
        private bool TransferFileAndUpdatePath(XmlNode AssetRenditionNode)
        {
            FileTransferInfrastructure FileTransferInfrastructureObj = null;
            string FileNode = null;
            XmlNode FileNode2 = null;
            XmlDocument XmlDoc2 = null;
            string SaveFileError = null;
            StringBuilder sb_ErrorMessage = null;

            XmlNode TempNode;

            try
            {
                // Only the first FILESYSTEM/FILE is handled. A node without one (existing
                // rendition or GETINFO job) returns true without a transfer, as does a file marked
                // ONMEDIASERVER TRUE. bool.Parse accepts TRUE or FALSE in any case and throws on
                // other text, which the catch turns into false.
                TempNode = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE");                

                if (TempNode != null)
                {
                    if (TempNode.SelectSingleNode("ONMEDIASERVER")!=null&&bool.Parse(TempNode.SelectSingleNode("ONMEDIASERVER").InnerText))
                    {
                        return true;
                    }

                    XmlDoc2 = new XmlDocument();
                    sb_ErrorMessage = new StringBuilder();
                    FileTransferInfrastructureObj = new FileTransferInfrastructure(this.str_SessionID, str_UserID, str_TenantName, str_Language);
                    
                    // The FILE is wrapped in a FILECOLLECTION element for SaveFile, which returns
                    // null on success and rewrites FileNode. Loading that result into FileNode2's
                    // InnerXml nests the returned FILECOLLECTION inside FileNode2, so
                    // SelectSingleNode("FILECOLLECTION") picks the returned one, and its children
                    // replace the FILESYSTEM contents.
                    FileNode2 = XmlDoc2.CreateElement("FILECOLLECTION");

                    FileTransferInfrastructureObj = new FileTransferInfrastructure(this.str_SessionID, str_UserID, str_TenantName, str_Language);

                    FileNode2.InnerXml = TempNode.OuterXml;

                    FileNode = FileNode2.OuterXml;
                    if ((SaveFileError = FileTransferInfrastructureObj.SaveFile(ref FileNode)) == null)
                    {
                        FileNode2.InnerXml = FileNode;
                        AssetRenditionNode.SelectSingleNode("FILESYSTEM").InnerXml = FileNode2.SelectSingleNode("FILECOLLECTION").InnerXml;
                    }
                    else
                    {
                        // On a failed transfer the file name and the SaveFile error are logged
                        // under FAILEDTOTRANSFERFILE and false is returned, so the caller marks
                        // the rendition's flags 3.
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("FILENAME", TempNode.SelectSingleNode("NAME").InnerText);

                        sb_ErrorMessage.Remove(0, sb_ErrorMessage.Length);
                        sb_ErrorMessage.AppendFormat("Failed to transfer file {0}"                          
                            , AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE/NAME").InnerText);

                        // Set error code
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FAILEDTOTRANSFERFILE"
                            , sb_ErrorMessage.ToString(), SaveFileError, strdict_AdditionalInfo, ErrorType.ERROR);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // An exception returns false without logging.
                return false;
            }
        }

        /// <summary>
        /// Logs an error of the catalog job through the DAM web service and keeps the ID of the logged error.
        /// </summary>
        /// <param name="ErrorCode"></param>
        /// <param name="ErrorMessage"></param>
        /// <param name="InnerError"></param>
        /// <param name="strdict_AdditionalInfo"></param>
        /// <param name="ErrorTypeValue"></param>
        /// <returns></returns>
        private string LogError(string ErrorCode,string ErrorMessage, string InnerError,StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue)
        {
            string str_Errors = null;

            XmlNode TempNode = null;
            XmlNode TempNode1 = null;

            string strLogXMLRequest = null;

            XmlNode TempNode2 = null;
            XmlNode TempNode3 = null;
            XmlDocument XmlDoc1 = null;

            XmlNode TempNode4 = null;

            // Cleared first, so after a failed call no stale ID is attached to the next details
            // update.
            LoggedERRORID = null;
      
            try
            {
                // InnerError must be well-formed XML: plain text makes LoadXml throw, and the
                // method returns the exception message without logging anything. XML whose root is
                // not ERRORCOLLECTION is wrapped in one, so <ERROR/> becomes
                // <ERRORCOLLECTION><ERROR/></ERRORCOLLECTION>; null becomes an empty string.
                if (InnerError != null)
                {
                    XmlDoc1 = new XmlDocument();

                    XmlDoc1.LoadXml(InnerError);
                    if (XmlDoc1.SelectSingleNode("ERRORCOLLECTION") == null)
                    {
                        TempNode4 = XmlDoc1.CreateElement("ERRORCOLLECTION");
                        TempNode4.InnerXml = InnerError;
                        InnerError = TempNode4.OuterXml;
                    }
                }
                else
                    InnerError = string.Empty;

                // The JOBERROR document is built once per component instance; later calls take the
                // else branch and overwrite ERRORTYPE, ERRORCODE, MESSAGE, ERRORDETAILS,
                // ADDITIONALINFO and the job ID in place.
                if (ErrorXMLDoc == null)
                {
                    ErrorXMLDoc = new XmlDocument();

                    TempNode = ErrorXMLDoc.CreateElement("JOBERROR");                    

                    TempNode1 = ErrorXMLDoc.CreateElement("APPLICATIONNAME");
                    TempNode1.InnerText = "Cataloger";
                    TempNode.AppendChild(TempNode1);

                    // Error Type
                    TempNode1 = ErrorXMLDoc.CreateElement("ERRORTYPE");

                    if(ErrorTypeValue == ErrorType.ERROR)
                        TempNode1.InnerText = "ERROR";
                    else
                        TempNode1.InnerText = "EXCEPTION";

                    TempNode.AppendChild(TempNode1);

                    TempNode1 = ErrorXMLDoc.CreateElement("ERRORMESSAGE");
                    TempNode3 = ErrorXMLDoc.CreateElement("ERROR");

                    TempNode2 = ErrorXMLDoc.CreateElement("MESSAGE");
                    TempNode4 = ErrorXMLDoc.CreateElement("ERRORCODE");

                    if (!string.IsNullOrEmpty(ErrorCode))
                    {
                        TempNode4.InnerText = ErrorCode;                                               
                    }
                    TempNode3.AppendChild(TempNode4);

                    TempNode2.InnerText = ErrorMessage;
                    TempNode3.AppendChild(TempNode2);

                    if (InnerError != null)
                    {
                        TempNode2 = ErrorXMLDoc.CreateElement("ERRORDETAILS");
                        TempNode2.InnerXml = InnerError;
                        TempNode3.AppendChild(TempNode2);
                    }

                    // Each key becomes an upper-cased element name, for example DIGITALASSETNAME,
                    // and its value goes through TrimAndReplaceSpecialChars before being set as
                    // InnerXml.
                    if (strdict_AdditionalInfo != null)
                    {
                        TempNode2 = ErrorXMLDoc.CreateElement("ADDITIONALINFO");
                    
                        strdict_AdditionalInfo.GetEnumerator();
                        foreach (DictionaryEntry de in strdict_AdditionalInfo)
                        {
                            TempNode4 = ErrorXMLDoc.CreateElement(de.Key.ToString().ToUpper());

                            if (de.Value != null)
                                TempNode4.InnerXml = ALCommon.TrimAndReplaceSpecialChars(de.Value.ToString());

                            TempNode2.AppendChild(TempNode4);
                        }
                        TempNode3.AppendChild(TempNode2);
                    }

                    TempNode1.AppendChild(TempNode3);

                    TempNode.AppendChild(TempNode1);                


                    // CATALOGJOB_JOBERROR with TYPE RELATION and PARENTID TRUE links the logged
                    // error to the job by CatalogJobID.
                    TempNode2 = ErrorXMLDoc.CreateElement("CATALOGJOB_JOBERROR");
                    ((XmlElement)TempNode2).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)TempNode2).SetAttribute("PARENTID", "TRUE");
                    TempNode2.InnerText = CatalogJobID;
                    TempNode.AppendChild(TempNode2);
                    ErrorXMLDoc.AppendChild(TempNode);                                        
                }
                else
                {
                    // Reuse path: ADDITIONALINFO is emptied and refilled from the dictionary, or
                    // removed entirely when none is passed.
                    if (ErrorTypeValue == ErrorType.ERROR)
                        ErrorXMLDoc.SelectSingleNode("//ERRORTYPE").InnerText = "ERROR";
                    else
                        ErrorXMLDoc.SelectSingleNode("//ERRORTYPE").InnerText = "EXCEPTION";

                    if (strdict_AdditionalInfo != null)
                    {
                        TempNode4 = ErrorXMLDoc.SelectSingleNode("//ADDITIONALINFO");                     
                       
                        if (TempNode4==null)
                        {
                            TempNode3 = ErrorXMLDoc.SelectSingleNode("//ERROR");
                            TempNode4 = ErrorXMLDoc.CreateElement("ADDITIONALINFO");
                            TempNode3.AppendChild(TempNode4);
                        }
                        else
                            TempNode4.RemoveAll();                      

                        strdict_AdditionalInfo.GetEnumerator();
                        foreach (DictionaryEntry de in strdict_AdditionalInfo)
                        {
                            TempNode2 = ErrorXMLDoc.CreateElement(de.Key.ToString().ToUpper());
                            if (de.Value != null)
                                TempNode2.InnerXml = de.Value.ToString();

                            TempNode4.AppendChild(TempNode2);
                        }
                    }
                    else
                    {
                        TempNode4 = ErrorXMLDoc.SelectSingleNode("//ADDITIONALINFO");
                        //Remove ADDITIONALINFO
                        if (TempNode4 != null)
                        {
                            TempNode3 = ErrorXMLDoc.SelectSingleNode("//ERROR");
                            TempNode3.RemoveChild(TempNode4);
                        }
                    }

                    ErrorXMLDoc.SelectSingleNode("//ERRORCODE").InnerText = ErrorCode;                  
                    ErrorXMLDoc.SelectSingleNode("//MESSAGE").InnerText = ErrorMessage;                   
                    ErrorXMLDoc.SelectSingleNode("//ERRORDETAILS").InnerXml = InnerError;                  
                    ErrorXMLDoc.SelectSingleNode("//CATALOGJOB_JOBERROR").InnerText = this.CatalogJobID;
                }

                // InnerXml of the document is the JOBERROR element's XML. DAMWSObj.LogError
                // returns error text and, on success, gives back XML from which the ERRORID value
                // is cut with GetInnerValue.
                strLogXMLRequest = ErrorXMLDoc.InnerXml;
                str_Errors = DAMWSObj.LogError(ref strLogXMLRequest);

                if (string.IsNullOrEmpty(str_Errors)&&!string.IsNullOrEmpty(strLogXMLRequest))
                {                   
                    LoggedERRORID = ALCommon.GetInnerValue(ref strLogXMLRequest, "<ERRORID>", "</ERRORID>");
                }
                return str_Errors;
            }
            catch (Exception ex)
            {                
                // Exceptions are returned as the result rather than thrown, so callers are not
                // interrupted by a logging failure.
                return ex.Message;
            }
        }
       
        /// <summary>
        /// Updates Catalog Job Processing details with the current asset processing details
        /// </summary>
        /// <param name="JobDetailsNode">Job Processing details</param>
        /// <returns>true if the details are updated else false</returns>
        private bool UpdateCatalogJobProcessingDetails(ref XmlNode JobDetailsNode)
        {           
            string str_Error = null;           
            string XML = null;
            XmlNode TempNode = null;
            bool IsAssetProcessingComplte = false;
            FileInfo FileInfoObj = null;
            XmlNode JobErrorNode = null;
            try
            {

                // JobDetailsNode is the wrapper callers build from a copy of the asset's details,
                // so the edits below change only what is sent. When every flag is set,
                // PROCESSINGSTATUS becomes Done or Error and NumberOfProcessedAssets grows by one.
                TempNode = JobDetailsNode.SelectSingleNode("CATALOGJOBDETAILS");
                string JobStatus = null;
                if (IsAssetProcessingComplete(ref TempNode, ref JobStatus))
                {
                    XmlNode ProcessingStatus = TempNode.SelectSingleNode("PROCESSINGSTATUS");
                    if (ProcessingStatus != null)
                    {
                        ProcessingStatus.InnerText = JobStatus;
                    }
                    IsAssetProcessingComplte = true;
                    NumberOfProcessedAssets++;
                }

                // The last logged error ID is added to ERRORIDLIST as comma-separated text: an
                // empty list with ID 57 becomes ",57", and a later ID 58 gives ",57,58".
                if (!string.IsNullOrEmpty(LoggedERRORID))
                {
                    JobErrorNode = JobDetailsNode.SelectSingleNode("CATALOGJOBDETAILS/ERRORIDLIST");
                    if (JobErrorNode == null)
                    {
                        JobErrorNode = JobDetailsNode.OwnerDocument.CreateElement("ERRORIDLIST");
                        (JobDetailsNode.SelectSingleNode("CATALOGJOBDETAILS")).AppendChild(JobErrorNode);
                    }

                    JobErrorNode.InnerText = string.Format("{0},{1}", JobErrorNode.InnerText, LoggedERRORID);
                    LoggedERRORID = null;
                }

                // The cloned asset node is removed from the copy before it is sent, so it is not
                // stored with the processing details.
                XmlNode ClonedDigitalAssetNodeToRemove = JobDetailsNode.SelectSingleNode("CATALOGJOBDETAILS/JOBDETAILSXML/JOBDATA/CLONEDDIGITALASSETNODE");
                if (ClonedDigitalAssetNodeToRemove != null)
                {
                    ClonedDigitalAssetNodeToRemove.ParentNode.RemoveChild(ClonedDigitalAssetNodeToRemove);
                }

                // Every asset update is sent with STATUS In-Progress; only UpdateCatalogJobStatus
                // writes the final Done or Error. {0} and {1} are the only format items in the
                // template.
                XML =
                    @"<CATALOGJOB>
                            <CATALOGJOBID>{0}</CATALOGJOBID>  
                            <STATUS>In-Progress</STATUS>                                                 
                            {1}  
                        </CATALOGJOB>";

                XML = string.Format(XML, this.CatalogJobID, JobDetailsNode.OuterXml);
                str_Error = DAMWSObj.UpdateCatalogJob(XML);

                if (!string.IsNullOrEmpty(str_Error))
                {
                    ThreadObj.sb_Error.Append(str_Error);
                    return false;
                }
               
                // The literal expression NOOFPROCESSEDASSETS+1 is sent as the value, so the stored
                // count is raised by the service; this code does not compute the new number.
                if (IsAssetProcessingComplte)
                {
                    XML =
                       @"<ENTITYCOLLECTION>
                            <CATALOGJOB AuthorizationRequired='FALSE'>
                              <FILTERLIST>
                                 <FILTER>
                                     <EXPRESSION>CATALOGJOBID</EXPRESSION>
                                     <OPERATOR>EQUALTO</OPERATOR>
                                     <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                     <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                 </FILTER>
                              </FILTERLIST>                                                                                                  
                              <NOOFPROCESSEDASSETS>NOOFPROCESSEDASSETS+1</NOOFPROCESSEDASSETS>                                                          
                           </CATALOGJOB>                                                                                      
                           </ENTITYCOLLECTION>";

                    XML = string.Format(XML, this.CatalogJobID);
                    str_Error = InfrastructureWSObj.BatchUpdateEntityFacetInstances(XML, "ENTITY", true);

                    if (!string.IsNullOrEmpty(str_Error))
                    {
                        ThreadObj.sb_Error.Append(str_Error);
                        return false;
                    }
                }


                //InvokePlugin the assets are processed
                if (IsAssetProcessingComplte)
                {
                    // InvokePlugin rethrows plugin exceptions, which land in the catch below: the
                    // method returns false and the intermediate files are not deleted.
                    InvokePlugin("AFTERASSETPROCESSING", CatalogerContextObj);
                }


                // Intermediate copies are deleted only after the asset is complete and only while
                // IsFileCopiedToTempLocation is true; delete failures are ignored.
                if (IsAssetProcessingComplte)
                {
                    if (ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath != null && File.Exists(ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath) && ThreadContextObj.PreviewAttrObj.IsFileCopiedToTempLocation)
                    {
                        try
                        {
                            FileInfoObj = new FileInfo(ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath);
                            FileInfoObj.Delete();
                        }
                        catch(Exception)
                        {
                        }
                    }

                    if (ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath != null && File.Exists(ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath) && ThreadContextObj.ThumbnailAttrObj.IsFileCopiedToTempLocation)
                    {
                        try
                        {
                            FileInfoObj = new FileInfo(ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath);
                            FileInfoObj.Delete();
                        }
                        catch(Exception)
                        {
                        }
                    }

                    if (ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath != null && ThreadContextObj.OriginalAttrObj.IsFileCopiedToTempLocation)
                    {
                        try
                        {
                            FileInfoObj = new FileInfo(ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath);
                            FileInfoObj.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ThreadObj.sb_Error.Append(ex.Message);
                ThreadObj.sb_Error.Append(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Re-reads the job and counts assets whose six flags are all set. When the count equals
        /// TOTALASSETS, the job is complete: STATUS becomes Error if any asset's PROCESSINGSTATUS
        /// is Error and Done otherwise, the job row is updated without its details relation, the
        /// JOBPROCESSINGEND plugins run, and the notification step in finally may mail the user. It
        /// returns false only on a failed update or an exception.
        /// </summary>
        private bool UpdateCatalogJobStatus()
        {
            string XMLRequest = null;
            XmlNodeList CatalogJobProcessingDetails_List = null;
            XmlNode TempNode = null;
            XmlNode ProcessingStatusNode = null;
            int AssetCount = 0;
            string ProcessingStatus = null;

            string str_Error = null;
            bool AllAssetsProcessed = false;
            bool Issuccess = false;
            string AssetCountString = "";
            int ToTalAssetCount = 0;
            
            Services.WindowsService.CatalogerHelper.SendNotification SendNotificationObj = null;

            try
            {
                // After a failed search, JobNode keeps the value loaded at the start of the
                // message, so the count uses the statuses from before this asset's update.
                GetCatalogJobProcessingDetails();               

                if (JobNode != null)
                {
                    CatalogJobProcessingDetails_List = JobNode.SelectNodes("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS");

                    // A missing or non-numeric TOTALASSETS counts as 0, so a job with no detail
                    // rows counts as complete.
                    if (JobNode.SelectSingleNode("TOTALASSETS") != null)
                    {
                        AssetCountString = JobNode.SelectSingleNode("TOTALASSETS").InnerText;
                        Int32.TryParse(AssetCountString, out ToTalAssetCount);
                    }               

                    for (int i = 0; i < CatalogJobProcessingDetails_List.Count; i++)
                    {
                        TempNode = CatalogJobProcessingDetails_List[i];
                        // PROCESSINGSTATUS is written into JobNode itself, so the Error filter
                        // below sees the statuses just computed. With TOTALASSETS 3 and three
                        // complete assets, one of them Error, the job gets STATUS Error; with only
                        // two complete, nothing is written.
                        if (IsAssetProcessingComplete(ref TempNode,ref ProcessingStatus))
                        {
                            ProcessingStatusNode = TempNode.SelectSingleNode("PROCESSINGSTATUS");
                            if (ProcessingStatusNode != null)
                            {
                                ProcessingStatusNode.InnerText = ProcessingStatus;
                            }
                            AssetCount++;
                        }
                    }

                    // IsJobProcessingComplete and IsJobSuccesseded are set here together, before
                    // the job update, so ProcessMessage's clean-up and sign-out follow even when
                    // the update below fails.
                    if (AssetCount == ToTalAssetCount)
                    {
                        AllAssetsProcessed = true;
                        IsJobProcessingComplete = true;

                        CatalogJobProcessingDetails_List = JobNode.SelectNodes("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS[PROCESSINGSTATUS='Error']");

                        if (CatalogJobProcessingDetails_List.Count > 0)
                        {
                            JobNode.SelectSingleNode("STATUS").InnerText = "Error";
                            Issuccess = false;
                            IsJobSuccesseded = false;

                        }
                        else
                        {
                            JobNode.SelectSingleNode("STATUS").InnerText = "Done";
                            Issuccess = true;
                            IsJobSuccesseded = true;
                        }
                        // Update Catalog Job
                        XmlNode Node1 = JobNode.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS");
                        // The per-asset relation is removed so UpdateCatalogJob receives only the
                        // job-level fields with the new STATUS.
                        if (Node1 != null)
                        {
                            Node1.ParentNode.RemoveChild(Node1);
                        }

                        // XMLRequest holds error text here; returning false still runs finally, so
                        // a notification can go out even when the job update failed.
                        XMLRequest = DAMWSObj.UpdateCatalogJob(JobNode.OuterXml);
                        if (!string.IsNullOrEmpty(XMLRequest))
                        {
                            ThreadObj.sb_Error.Append(XMLRequest);
                            return false;
                        }
                        //Invoke plugin  on Job is over .This plug-in is called on Processing End i.e. both after job is success or failure has occured
                        if (AllAssetsProcessed)
                        {
                            InvokePlugin("JOBPROCESSINGEND", CatalogerContextObj);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                ThreadObj.sb_Error.Append(ex.Message);
                ThreadObj.sb_Error.Append(ex.StackTrace);
                return false;
            }
            finally
            {
                try
                {
                    // Mails only for a completed job: ALWAYS mails every one, ONERROR only one
                    // that failed, and NEVER or an empty SendMailTo sends nothing.
                    // GetSenderDetails opens an Admin session for the sender fields first, and a
                    // stamping failure is logged rather than returned.
                    if (AllAssetsProcessed)
                    {
                        bool JobFailed = false;
                        if (Issuccess == false)
                        {
                            JobFailed = true;
                        }

                        if (!string.IsNullOrEmpty(UserNotificationPref.SendMailTo))
                        {

                            // && binds before ||, so the test reads: ALWAYS, or ONERROR together
                            // with a failed job.
                            if ((UserNotificationPref.SendMailSettings).ToString().CompareTo("ALWAYS") == 0 || ((UserNotificationPref.SendMailSettings).ToString().CompareTo("ONERROR") == 0) && (JobFailed != false))
                            {
                                GetSenderDetails();
                                SendNotificationObj = new Services.WindowsService.CatalogerHelper.SendNotification();
                                SendNotificationObj.SenderName = this.SenderName;
                                SendNotificationObj.SenderEmail = this.SenderEmail;

                                SendNotificationObj.TenantName = this.str_TenantName;
                                str_Error = SendNotificationObj.StampNotification(SenderID, JobName, JobName, UserNotificationPref.SendMailTo, JobName, JobFailed);

                                if (!string.IsNullOrEmpty(str_Error))
                                {
                                    ErrorMessage.Append("Error in stamping notification");
                                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_STAMPNOTIFICATIONFAILED", ErrorMessage.ToString(), str_Error, null, ErrorType.ERROR);
                                }
                               
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ThreadObj.sb_Error.Append("Exception Occured while stamping Notification after Job Processing Over: " + ex.Message);
                    ThreadObj.sb_Error.Append(ex.StackTrace);
                }
            }
            return true;
        }
      
        /// <summary>
        /// Decides whether one asset is finished and what its PROCESSINGSTATUS should be by reading
        /// its six flags in order, stopping at the first one still pending.
        /// </summary>
        private bool IsAssetProcessingComplete(ref XmlNode JobDetailsNode,ref string ProcessingStatus)
        {
            XmlNode TempNode = null;

            // The loop stops at the first flag that is missing, empty or "0", returning false with
            // In-Progress.
            string[] CompletionStatus={"ORGATTRIBUTEUPDATED","PREVIEWGENERATED",
                    "PRVATTRIBUTEUPDATED","THUMBNAILGENERATED","THBATTRIBUTEUPDATED","ISVALIDBUSINESSINFO"};

            bool IsComplete = true;

            ProcessingStatus = "";

            foreach (string Status in CompletionStatus)
            {
                TempNode = JobDetailsNode.SelectSingleNode(Status);

                // Flags 1,3,1,2,1,1 give Done, then Error, and Error stays for the rest, returning
                // true with Error; flags 1,0,... stop at PREVIEWGENERATED with In-Progress and
                // false. Any other non-zero text such as "4" leaves the status as it was.
                if ((TempNode != null) && (!string.IsNullOrEmpty(TempNode.InnerText)) && (TempNode.InnerText != "0"))
                {
                    if (TempNode.InnerText == "1" || TempNode.InnerText == "2")
                    {
                        if (string.Compare(ProcessingStatus, "Error", true) != 0)
                        {
                            ProcessingStatus = "Done";
                        }
                        else
                        {
                            ProcessingStatus = "Error";
                        }
                    }
                    else if (TempNode.InnerText == "3")
                    {
                        ProcessingStatus = "Error";
                    }
                }
                else
                {
                    ProcessingStatus = "In-Progress";                    
                    IsComplete = false;
                    break;
                }
            }
            return IsComplete;
        }

        /// <summary>
        /// Fills the asset, preference and session parts of CatalogerContextObj before the job
        /// branch runs, and loads the job folder's AssetInfo file. Exceptions are swallowed: a
        /// missing AssetInfo file, or a null JobInformationObj when no job record was found, stops
        /// here and leaves AssetNode unset, while AssetInformationObj and UserPreferencesObj
        /// already exist.
        /// </summary>
        private void SetCatalogerContextObject(XPathNavigator xpNav_MediaResponseXML)
        {
        string jobPath = null;
        XmlNode TempNode = null;
        XmlDocument TempDoc = null;

            try
            {
                CatalogerContextObj.AssetInformationObj = new CatalogerContext.AssetInformation();

                CatalogerContextObj.UserPreferencesObj = new UserPreferences();
                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/TENANTCATALOGINGPREFERENCESXML") != null
                    && !string.IsNullOrEmpty(xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/TENANTCATALOGINGPREFERENCESXML").InnerXml))
                {
                    // The element's OuterXml, wrapper included, is kept, and it is only replaced
                    // when the request carries non-empty content.
                    TenantCatalogingPreferencesXML = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/TENANTCATALOGINGPREFERENCESXML").OuterXml;
                }

                GetUserPreferences(CatalogerContextObj);

                CatalogerContextObj.SessionInformationObj = new CatalogerContext.SessionInformation();
                CatalogerContextObj.SessionInformationObj.SessionID = this.ul_SessionID;
                CatalogerContextObj.SessionInformationObj.UserID = this.ul_UserID;
                CatalogerContextObj.SessionInformationObj.TenantName = this.str_TenantName;
                CatalogerContextObj.SessionInformationObj.LoginName = "";

                CatalogerContextObj.JobInformationObj.JobPath = this.JobPath;
                // The AssetInfo file sits directly in the job folder: JobPath C:\Jobs\J1 gives
                // C:\Jobs\J1\AssetInfo, loaded with XmlDocument.Load.
                string assetInfo = string.Format(@"{0}\AssetInfo", this.JobPath);
                CatalogerContextObj.JobInformationObj.AssetInfoDocument = new XmlDocument();
                CatalogerContextObj.JobInformationObj.AssetInfoDocument.Load(assetInfo);
                CatalogerContextObj.JobInformationObj.JobNode = JobNode;

                TempDoc = new XmlDocument();
                // AssetNode is a DIGITALASSET element holding the children of
                // CLONEDDIGITALASSETNODE, or an empty DIGITALASSET when the request has none.
                TempNode = TempDoc.CreateElement("DIGITALASSET");

                if (xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/CLONEDDIGITALASSETNODE") != null
                    && !string.IsNullOrEmpty(xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/CLONEDDIGITALASSETNODE").InnerXml))
                {
                    TempNode.InnerXml = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION/JOBDETAILS/JOBPROCESSINGDETAILS/JOBDATA/CLONEDDIGITALASSETNODE").InnerXml;
                }
                CatalogerContextObj.AssetInformationObj.AssetNode = TempNode;
            }
            catch(Exception)
            {}
       }

        /// <summary>
        /// A non-numeric value makes TryParse set the counter to 0, while a missing or empty one
        /// leaves it unchanged.
        /// </summary>
        private void SetNumberOfProcessedAsset(XmlNode JobNode)
        {

            XmlNode TempNode = null;

            TempNode = JobNode.SelectSingleNode("NOOFPROCESSEDASSETS");
            if (TempNode != null)
            {
                if (!string.IsNullOrEmpty(TempNode.InnerText))
                {
                    int.TryParse(TempNode.InnerText, out NumberOfProcessedAssets);
                }
            }
        }

        /// <summary>
        /// Asks the infrastructure whether the header session is valid; if not, Connect
        /// impersonates LoginName, replacing ul_SessionID and ul_UserID and refreshing the service
        /// headers. It returns false only when that reconnect fails.
        /// </summary>
        private bool IsSessionValid()
        {
            bool bretval = false;

            Services.WindowsService.Infrastructure.IsSessionValid(ul_UserID, ul_SessionID, str_Language, str_TenantName, ref bretval);

            if (!bretval)
            {
                if (!Connect(LoginName))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a system connection and impersonates the tenant's Admin user to read USERID,
        /// EMAILID and the formatted name used as mail sender. Either call returning error text
        /// ends it early and leaves the sender fields unchanged; the new session ID is not kept.
        /// </summary>
        private void GetSenderDetails()
        {
            string RetVal = null;
            ulong NewSessionID = 0;
            string GetSystemPermissionXML = null;
            XPathDocument Xpdoc_UserDetails = null;
            XPathNavigator Xpnav_UserDetails = null;

            EncryptedSystemUserName = ALCommon.Encrypt(SystemUserName);
            EncryptedSystemUserPwd = ALCommon.Encrypt(SystemUserPwd);
            RetVal = Services.WindowsService.Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);

            if (!string.IsNullOrEmpty(RetVal))
                return;

            RetVal = Services.WindowsService.Infrastructure.ImpersonateUser("Admin", str_TenantName, ImpersonationToken, str_CallerIdentity, ref NewSessionID, ref GetSystemPermissionXML);

            if (!string.IsNullOrEmpty(RetVal))
                return;

            Xpdoc_UserDetails = new XPathDocument(new StringReader(GetSystemPermissionXML));
            Xpnav_UserDetails = Xpdoc_UserDetails.CreateNavigator();

            SenderID = Xpnav_UserDetails.SelectSingleNode("USER/USERID").Value;
            SenderEmail = Xpnav_UserDetails.SelectSingleNode("USER/EMAILID").Value;
            SenderName = ALCommon.GetFormattedUserName(Xpnav_UserDetails);
        }

        /// <summary>
        /// Sets the rendition's attribute flag to 3 and, unless only the attribute read failed, its
        /// generated flag too; ORIGINAL has only the attribute flag. The node is then posted like
        /// any other update, so IsAssetProcessingComplete can count the asset once all its flags
        /// are set. Exceptions are swallowed.
        /// </summary>
        private void MarkAssetProcessingStatusAsError(XmlNode JobProcessingDetailsNode, RenditionType RenditionTypeValue, bool OnlyAttributeReadFailed)
        {
            XmlNode TempNode = null;
            XmlDocument TempDoc = null;
            XmlNode TempNode1 = null;

            string relationTypeValue = null;

            try
            {
                switch (RenditionTypeValue)
                { 
                    case RenditionType.THUMBNAIL:

                        TempNode = JobProcessingDetailsNode.SelectSingleNode("THBATTRIBUTEUPDATED");
                
                        if (TempNode != null)
                        {
                            TempNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString(); 
                        }
                        if (!OnlyAttributeReadFailed)
                        {
                            TempNode = JobProcessingDetailsNode.SelectSingleNode("THUMBNAILGENERATED");
                            if (TempNode != null)
                            {
                                TempNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                            }
                        }
                        relationTypeValue = ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath;
                       break;
                   
                    case RenditionType.PREVIEW:

                        TempNode = JobProcessingDetailsNode.SelectSingleNode("PRVATTRIBUTEUPDATED");

                        if (TempNode !=null)
                        {
                            TempNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                        }
                        if (!OnlyAttributeReadFailed)
                        {
                            TempNode = JobProcessingDetailsNode.SelectSingleNode("PREVIEWGENERATED");
                            if (TempNode != null)
                            {
                                TempNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString();
                            }
                        }
                        relationTypeValue = ThreadContextObj.PreviewAttrObj.PreviewFilePath;                        
                       break;

                    case RenditionType.ORIGINAL:

                        TempNode = JobProcessingDetailsNode.SelectSingleNode("ORGATTRIBUTEUPDATED");

                        if (TempNode != null)
                        {
                            TempNode.InnerText = Convert.ToInt32(AssetStatus.FAILED_TO_GENERATE).ToString(); ;
                        }
                        relationTypeValue = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
                       break;
                }

                // The same wrap-and-copy as in the handlers: MODIFIED=TRUE is set on the JobNode
                // element and a copy is posted.
                TempDoc = new XmlDocument();
                TempNode1 = TempDoc.CreateElement("CATALOGJOB_PROCESSINGDETAILS");

                ((XmlElement)(TempNode1)).SetAttribute("TYPE", "RELATION");                
                ((XmlElement)(JobProcessingDetailsNode)).SetAttribute("MODIFIED", "TRUE");
                TempNode1.InnerXml = JobProcessingDetailsNode.OuterXml;
                 
                 
               //Update Catalog Job_Processing_Details
                if (!UpdateCatalogJobProcessingDetails(ref TempNode1))
                {
                    // Error occured while updating catalog job details                       
                    IsErrorOccured = true;
                    sb_ErrorCollection.AppendFormat(@"<ERROR FileName='{0}'>
                                                        <ERRORMESSAGE>Error while UpdateCatalogJobProcessingDetails</ERRORMESSAGE>
                                                        {1}
                                                    </ERROR>"
                ,ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath)
                ,ALCommon.TrimAndReplaceSpecialChars(ThreadObj.sb_Error.ToString()));
               
                }
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the tenant's file format list into a new FileFormatXMLDoc, from the cache when
        /// present and otherwise from the DAM service. Exceptions are swallowed, leaving an empty
        /// document that GetAttributes reports as FILEFORMATSNOTFOUND.
        /// </summary>
        private void GetFileFormatDetails()
        {
            string RequestXML = null;
            string ErrMsg = null;
            string CachedKeyName = null;
            
            try
            {
                FileFormatXMLDoc = new XmlDocument();
                // The cache key is per tenant: tenant T1 uses T1_FileFormatXML.
                CachedKeyName = string.Format("{0}_FileFormatXML", str_TenantName);

                if (CacheManager.IsCached(CachedKeyName))
                {
                    RequestXML = (string)CacheManager.GetCacheItem(CachedKeyName);
                    FileFormatXMLDoc.LoadXml(RequestXML);
                }
                else
                {
                    string ErrorMessage;

                    // The format list comes back through the out parameter named ErrorMessage,
                    // while the return value is error text. Only a successful, non-empty result is
                    // cached, so a failure is retried on the next call.
                    ErrMsg = DAMWSObj.GetAllFileFormats(out ErrorMessage);             
                    if (string.IsNullOrEmpty(ErrMsg) && !string.IsNullOrEmpty(ErrorMessage))
                    {
                        FileFormatXMLDoc.LoadXml(ErrorMessage);
                        CacheManager.AddCacheItem(CachedKeyName, ErrorMessage);
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the concatenated text content of the first ERRORXML element anywhere in the
        /// document, or null when there is none.
        /// </summary>
        private string GetErrorMessage( XPathNavigator xpNav_MediaResponseXMLl)
        {
            string message = null;

            if (xpNav_MediaResponseXMLl.SelectSingleNode("//ERRORXML") != null)
            {
                message = xpNav_MediaResponseXMLl.SelectSingleNode("//ERRORXML").Value;
            }

            return message;
        }

        /// <summary>
        /// Chooses the source file and output path for a conversion by generator name. For the
        /// three wrapper generators listed, paths keep their names but may move into
        /// MountPoint\Temp and are mapped to UNC; every other non-empty generator writes into
        /// TempFolderPath under a new unique name. An empty generator name changes nothing, and
        /// exceptions leave both ref values as they were.
        /// </summary>
        internal void GetDestinationFileName(ThreadContext ThreadContextObj, string DestinationFormat, RenditionType enum_RenditionType, string GeneratorName, ref string CurrentFileName, ref string DestinationFileName)
        {
            ulong TempUniqueID = 0;
            StringBuilder TempSourceFilePath = null;
            
            TempSourceFilePath = new StringBuilder(100);
            StringBuilder TempDestinationPath = new StringBuilder();

            try
            {
                // The unique ID names the output file when the destination has to be replaced.
                ALCommon.GenerateUniqueID(ref TempUniqueID);

                if (!string.IsNullOrEmpty(GeneratorName))
                {

                    switch (GeneratorName)
                    {
                        case "IllustratorCS3Wrapper.dll":
                        case "MSOfficeProcessorWrapper.dll":
                        case "CatalogerGenericQWrapper.dll":

                            // A destination path matching the FileNameValidatorRegexString pattern
                            // is replaced with MountPoint\Temp\<id>.<format>:
                            // D:\Share\Temp\123.JPEG for ID 123 and JPEG.
                            if (IsFilePathContainsSpecialCharacters(DestinationFileName))
                            {
                                TempDestinationPath.AppendFormat("{0}\\Temp\\{1}.{2}", MountPoint, TempUniqueID, DestinationFormat);                                
                                
                                DestinationFileName = TempDestinationPath.ToString();
                            }

                            // Mapped to the cataloger's UNC path only when the rendition's media
                            // processor is not installed locally but is configured as on the same
                            // network.
                            DestinationFileName = GetUNCPath(DestinationFileName, ThreadContextObj.MediaProcessor);

                            switch (enum_RenditionType)
                            {
                                case RenditionType.ORIGINAL:
                                    // A matching original path is swapped for its intermediate
                                    // copy. A THUMBNAIL rendition type sets no CurrentFileName, so
                                    // the caller's value stays.
                                    if (IsFilePathContainsSpecialCharacters(ThreadContextObj.OriginalAttrObj.OriginalFilePath))
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath, ThreadContextObj.MediaProcessor);
                                    }
                                    else
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.OriginalAttrObj.OriginalFilePath, ThreadContextObj.MediaProcessor);
                                    }
                                    break;

                                case RenditionType.PREVIEW:
                                    if (IsFilePathContainsSpecialCharacters(ThreadContextObj.PreviewAttrObj.PreviewFilePath))
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath, ThreadContextObj.MediaProcessor);
                                    }
                                    else
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.PreviewAttrObj.PreviewFilePath, ThreadContextObj.MediaProcessor);
                                    }
                                    break;
                            }
                            break;
                        default :

                            // A fresh ID is drawn here: TempFolderPath C:\Tmp, ID 124 and format
                            // JPEG give C:\Tmp\124.JPEG; PREVIEW reads from the intermediate
                            // preview, every other type from the intermediate original.
                            ALCommon.GenerateUniqueID(ref TempUniqueID);
                            TempDestinationPath.AppendFormat("{0}\\{1}.{2}", ThreadContextObj.TempFolderPath, TempUniqueID, DestinationFormat);
                            DestinationFileName = TempDestinationPath.ToString();
                            switch (enum_RenditionType)
                            {
                                case RenditionType.PREVIEW:
                                    CurrentFileName = ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath;
                                    break;
                                default:
                                    CurrentFileName = ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath;
                                    break;
                            }
                            break;
                    }
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// True when the FileNameValidatorRegexString appSetting pattern finds a non-empty match
        /// anywhere in the full path passed in; no match, or only an empty match, gives false.
        /// </summary>
        private bool IsFilePathContainsSpecialCharacters(string SourceFilePath)
        {
            string TempFileName= Path.GetFileName(SourceFilePath);
            string RegularExpressionForFileName = ConfigurationManager.AppSettings["FileNameValidatorRegexString"];
            Match ValidationResult = Regex.Match(SourceFilePath, RegularExpressionForFileName);

            if (!string.IsNullOrEmpty(ValidationResult.Value))
            {
                return true;
            }
           
            return false;
        }

        /// <summary>
        /// Replaces each occurrence of MountPoint in the path, case-sensitively, with the
        /// cataloger's UNC path, but only when the media processor named ApplicationType is not
        /// installed locally and is configured as on the same network; D:\Share\a.psd then starts
        /// with the UNC share instead of D:\Share. Otherwise the path comes back unchanged.
        /// </summary>
        private string GetUNCPath(string FilePath,string ApplicationType)
        {         
            if(!IsMediaProcessorInstalled(ApplicationType) && IsMediaProcessorOnSameNetwork(ApplicationType))
            {
                FilePath=FilePath.Replace(MountPoint,CatalogerMountPointUNCPath);
            }
            return FilePath;
        }

        /// <summary>
        /// Reads the value named "&lt;ApplicationName&gt; MediaProcessor Installed" under
        /// SOFTWARE\WELBEZA, for example "IMAGEPROCESSOR MediaProcessor Installed"; only the exact
        /// text 1 means installed, and a missing or empty value means not installed.
        /// </summary>
        private bool IsMediaProcessorInstalled(string ApplicationName)
        {
            string str_RegKeyValue = null;
            StringBuilder sb_RegKeyName = new StringBuilder(100);

            sb_RegKeyName.AppendFormat("{0} MediaProcessor Installed", ApplicationName);

            str_RegKeyValue = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", sb_RegKeyName.ToString());

            if (!string.IsNullOrEmpty(str_RegKeyValue))
            {
                if (str_RegKeyValue == "1")
                {
                    return true;
                }
                return false;
            }           
            return false;
        }

        /// <summary>
        /// Reads the appSetting "&lt;ApplicationName&gt;_ISONSAMENETWORK", for example
        /// IMAGEPROCESSOR_ISONSAMENETWORK; only TRUE, in any case, counts, and a missing setting
        /// means false.
        /// </summary>
        private bool IsMediaProcessorOnSameNetwork(string ApplicationName)
        {
            string str_RegKeyValue = null;
            StringBuilder sb_RegKeyName = new StringBuilder(100);

            sb_RegKeyName.AppendFormat("{0}_ISONSAMENETWORK", ApplicationName);

            str_RegKeyValue = ConfigurationManager.AppSettings[sb_RegKeyName.ToString()];

            if (!string.IsNullOrEmpty(str_RegKeyValue))
            {
                if (string.Compare(str_RegKeyValue, "TRUE", true) == 0)
                {
                    return true;
                }
                 return false;
            }            
            return false;
        }

        /// <summary>
        /// Returns the CatalogerMachineIP registry value unchanged; ProcessMessage places it after
        /// the two leading backslashes of the UNC mount point.
        /// </summary>
        private string GetCatlogerMachineIPAddress()
        {
            string str_RegKeyValue = null;

            str_RegKeyValue = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "CatalogerMachineIP");

            return str_RegKeyValue;
        }

        /// <summary>
        /// Builds the EXTRAINFORMATION XML handed to the managed wrapper for one of three generator
        /// names; any other name, or an empty one, gives an empty string. It also creates the Temp
        /// output folder when missing. Exceptions are swallowed, and whatever was appended so far
        /// is returned.
        /// </summary>
        private string GenerateExtraInformationForMediaProcessor(ThreadContext ThreadContextObj, RenditionType enum_RenditionType,string GeneratorName,XPathNavigator xpNav_MediaResponseXML)
        {
            StringBuilder sb_MediaProcessorExtraInfo=null;
            string FilepathToDirectory = null;
            string ApplicationName = null;
            string UpdateProcessQPath=null;
            string ExtraInfo = null;
            XPathNavigator xpNav_CatalogerExtraInformation = null;
             
            sb_MediaProcessorExtraInfo = new StringBuilder(500);
            
            try
            {
                xpNav_CatalogerExtraInformation = xpNav_MediaResponseXML.SelectSingleNode("EXTRAINFORMATION");
                UpdateProcessQPath = ConfigurationManager.AppSettings["UpdateAssetProcessJobQueue"];

                if (xpNav_CatalogerExtraInformation != null)
                {
                    // JOBPROCESSINGDETAILS' inner XML is copied as it is, including any
                    // ASSETRENDITIONID the generate methods appended; without that element this
                    // line throws and the result is empty.
                    ExtraInfo = xpNav_CatalogerExtraInformation.SelectSingleNode("JOBDETAILS/JOBPROCESSINGDETAILS").InnerXml;
                }

                if (!string.IsNullOrEmpty(GeneratorName))
                {
                    switch (GeneratorName)
                    {
                        case "IllustratorCS3Wrapper.dll":                            
                            // The output folder is MountPoint\Temp when JobPath matches the file
                            // name pattern and JobPath\Temp otherwise: JobPath C:\Jobs\J1 gives
                            // C:\Jobs\J1\Temp.
                            if (IsFilePathContainsSpecialCharacters(JobPath))
                            {
                                FilepathToDirectory = MountPoint + @"\Temp";
                            }
                            else
                            {
                                FilepathToDirectory = JobPath + @"\Temp";
                            }

                            if (!Directory.Exists(FilepathToDirectory))
                            {
                                Directory.CreateDirectory(FilepathToDirectory);
                            }

                            sb_MediaProcessorExtraInfo.Append(@"<EXTRAINFORMATION>");
                            sb_MediaProcessorExtraInfo.Append("<REQUESTGENERATOR>CATALOGER</REQUESTGENERATOR>");
                            sb_MediaProcessorExtraInfo.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(FilepathToDirectory));
                            sb_MediaProcessorExtraInfo.AppendFormat("<CATALOGERINSTALLED>{0}</CATALOGERINSTALLED>", ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "CatalogerInstalled"));
                            sb_MediaProcessorExtraInfo.AppendFormat("<WEBSERVICESINSTALLED>{0}</WEBSERVICESINSTALLED>", ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "WebServicesInstalled"));
                            // This case reads one shared ISMEDIAPROCESSORONSAMENETWORK appSetting,
                            // while the other two cases ask IsMediaProcessorOnSameNetwork per
                            // application and write True or False.
                            sb_MediaProcessorExtraInfo.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>{0}</ISMEDIAPROCESSORONSAMENETWORK>", ConfigurationManager.AppSettings["ISMEDIAPROCESSORONSAMENETWORK"]);
                            sb_MediaProcessorExtraInfo.AppendFormat("<THUMBNAILEXISTS>{0}</THUMBNAILEXISTS>", ThreadContextObj.ThumbnailExists.ToString().ToLower());
                            sb_MediaProcessorExtraInfo.AppendFormat("<MOUNTPOINT>{0}</MOUNTPOINT>", ALCommon.TrimAndReplaceSpecialChars(MountPoint));
                            sb_MediaProcessorExtraInfo.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", ThreadContextObj.DigitalAssetID.ToString());
                            sb_MediaProcessorExtraInfo.AppendFormat("<CATALOGERANDOMTOGETHER>{0}</CATALOGERANDOMTOGETHER>", CatalogerAndOMTogether.ToString());
                            sb_MediaProcessorExtraInfo.AppendFormat("<UPDATEPROCESSQPATH>{0}</UPDATEPROCESSQPATH>", UpdateProcessQPath);
                            sb_MediaProcessorExtraInfo.AppendFormat("<RENDITIONTYPE>{0}</RENDITIONTYPE>", enum_RenditionType.ToString());
                            // GEN_THB_FRM_PRV_CALL is always FALSE in the extra information built
                            // here, for every generator.
                            sb_MediaProcessorExtraInfo.Append("<GEN_THB_FRM_PRV_CALL>FALSE</GEN_THB_FRM_PRV_CALL>");
                            sb_MediaProcessorExtraInfo.AppendFormat("<MOUNTPOINT>{0}</MOUNTPOINT>", ALCommon.TrimAndReplaceSpecialChars(MountPoint));
                            sb_MediaProcessorExtraInfo.AppendFormat("<JOBPROCESSINGDETAILS>{0}</JOBPROCESSINGDETAILS>", ExtraInfo);
                            sb_MediaProcessorExtraInfo.AppendFormat("<LOGINNAME>{0}</LOGINNAME>", LoginName);
                            sb_MediaProcessorExtraInfo.AppendFormat("<NETWORKFOLDERPATH>{0}</NETWORKFOLDERPATH>", NetworkFolderPath);
                            sb_MediaProcessorExtraInfo.Append(@"</EXTRAINFORMATION>");
                            break;

                        case "MSOfficeProcessorWrapper.dll":
                        // ApplicationName selects the per-application network setting and is sent
                        // as APPLICATIONTYPE.
                        ApplicationName = "MSOFFICEPROCESSOR";

                        if (IsFilePathContainsSpecialCharacters(JobPath))
                        {
                            FilepathToDirectory = MountPoint + @"\Temp";
                        }
                        else
                        {
                            FilepathToDirectory = JobPath + @"\Temp";
                        }

                            if (!Directory.Exists(FilepathToDirectory))
                            {
                                Directory.CreateDirectory(FilepathToDirectory);
                            }

                        sb_MediaProcessorExtraInfo.Append(@"<EXTRAINFORMATION>");
                        sb_MediaProcessorExtraInfo.Append("<REQUESTGENERATOR>CATALOGER</REQUESTGENERATOR>");
                        sb_MediaProcessorExtraInfo.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(FilepathToDirectory));
                        sb_MediaProcessorExtraInfo.AppendFormat("<APPLICATIONTYPE>{0}</APPLICATIONTYPE>", ALCommon.TrimAndReplaceSpecialChars(ApplicationName));
                        sb_MediaProcessorExtraInfo.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>{0}</ISMEDIAPROCESSORONSAMENETWORK>", IsMediaProcessorOnSameNetwork(ApplicationName));
                        sb_MediaProcessorExtraInfo.AppendFormat("<JOBID>{0}</JOBID>", this.CatalogJobID);
                        sb_MediaProcessorExtraInfo.AppendFormat("<CATALOGERUNCPATH>{0}</CATALOGERUNCPATH>", ALCommon.TrimAndReplaceSpecialChars(CatalogerMountPointUNCPath));
                    sb_MediaProcessorExtraInfo.AppendFormat("<JOBPATH>{0}</JOBPATH>", ALCommon.TrimAndReplaceSpecialChars(JobPath));
                    sb_MediaProcessorExtraInfo.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", ThreadContextObj.DigitalAssetID.ToString());
                    sb_MediaProcessorExtraInfo.AppendFormat("<CATALOGERANDOMTOGETHER>{0}</CATALOGERANDOMTOGETHER>", CatalogerAndOMTogether.ToString());
                    sb_MediaProcessorExtraInfo.AppendFormat("<UPDATEPROCESSQPATH>{0}</UPDATEPROCESSQPATH>", UpdateProcessQPath);                    
                        sb_MediaProcessorExtraInfo.AppendFormat("<RENDITIONTYPE>{0}</RENDITIONTYPE>",enum_RenditionType.ToString());
                        sb_MediaProcessorExtraInfo.Append("<GEN_THB_FRM_PRV_CALL>FALSE</GEN_THB_FRM_PRV_CALL>");
                        sb_MediaProcessorExtraInfo.AppendFormat("<MOUNTPOINT>{0}</MOUNTPOINT>", ALCommon.TrimAndReplaceSpecialChars(MountPoint));
                        sb_MediaProcessorExtraInfo.AppendFormat("<JOBPROCESSINGDETAILS>{0}</JOBPROCESSINGDETAILS>", ExtraInfo);
                        sb_MediaProcessorExtraInfo.AppendFormat("<LOGINNAME>{0}</LOGINNAME>", LoginName);
                        sb_MediaProcessorExtraInfo.AppendFormat("<NETWORKFOLDERPATH>{0}</NETWORKFOLDERPATH>", NetworkFolderPath);
                        sb_MediaProcessorExtraInfo.Append(@"</EXTRAINFORMATION>");
                            break;
                        case "CatalogerGenericQWrapper.dll":
                        ApplicationName = "IMAGEPROCESSOR";

                        if (IsFilePathContainsSpecialCharacters(JobPath))
                        {
                            FilepathToDirectory = MountPoint + @"\Temp";
                        }
                        else
                        {
                            FilepathToDirectory = JobPath + @"\Temp";
                        }

                            if (!Directory.Exists(FilepathToDirectory))
                            {
                                Directory.CreateDirectory(FilepathToDirectory);
                            }

                        sb_MediaProcessorExtraInfo.Append(@"<EXTRAINFORMATION>");
                        sb_MediaProcessorExtraInfo.Append("<REQUESTGENERATOR>CATALOGER</REQUESTGENERATOR>");
                        sb_MediaProcessorExtraInfo.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(FilepathToDirectory));
                        sb_MediaProcessorExtraInfo.AppendFormat("<APPLICATIONTYPE>{0}</APPLICATIONTYPE>", ALCommon.TrimAndReplaceSpecialChars(ApplicationName));
                        sb_MediaProcessorExtraInfo.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>{0}</ISMEDIAPROCESSORONSAMENETWORK>", IsMediaProcessorOnSameNetwork(ApplicationName));
                        sb_MediaProcessorExtraInfo.AppendFormat("<JOBID>{0}</JOBID>", this.CatalogJobID);
                        sb_MediaProcessorExtraInfo.AppendFormat("<CATALOGERUNCPATH>{0}</CATALOGERUNCPATH>", ALCommon.TrimAndReplaceSpecialChars(CatalogerMountPointUNCPath));
                    sb_MediaProcessorExtraInfo.AppendFormat("<JOBPATH>{0}</JOBPATH>", ALCommon.TrimAndReplaceSpecialChars(JobPath));
                    sb_MediaProcessorExtraInfo.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", ThreadContextObj.DigitalAssetID.ToString());
                    sb_MediaProcessorExtraInfo.AppendFormat("<CATALOGERANDOMTOGETHER>{0}</CATALOGERANDOMTOGETHER>", CatalogerAndOMTogether.ToString());
                    sb_MediaProcessorExtraInfo.AppendFormat("<UPDATEPROCESSQPATH>{0}</UPDATEPROCESSQPATH>", UpdateProcessQPath);    
                        sb_MediaProcessorExtraInfo.AppendFormat("<RENDITIONTYPE>{0}</RENDITIONTYPE>", enum_RenditionType.ToString());
                        sb_MediaProcessorExtraInfo.Append("<GEN_THB_FRM_PRV_CALL>FALSE</GEN_THB_FRM_PRV_CALL>");
                        sb_MediaProcessorExtraInfo.AppendFormat("<MOUNTPOINT>{0}</MOUNTPOINT>", ALCommon.TrimAndReplaceSpecialChars(MountPoint));
                        sb_MediaProcessorExtraInfo.AppendFormat("<JOBPROCESSINGDETAILS>{0}</JOBPROCESSINGDETAILS>", ExtraInfo);
                        sb_MediaProcessorExtraInfo.AppendFormat("<LOGINNAME>{0}</LOGINNAME>", LoginName);
                        sb_MediaProcessorExtraInfo.AppendFormat("<NETWORKFOLDERPATH>{0}</NETWORKFOLDERPATH>", NetworkFolderPath);
                        sb_MediaProcessorExtraInfo.Append(@"</EXTRAINFORMATION>");
                           break;
                    }
                    
                }
            }
            catch(Exception)
            {

            }
            return sb_MediaProcessorExtraInfo.ToString();
        }

        /// <summary>
        /// Fills the preview and thumbnail sizes in UserPreferencesObj from the user's cataloger
        /// preferences, else from the tenant preferences in the request, else from fixed values:
        /// preview 1024 wide, 768 high, depth 24, 72 DPI; thumbnail 125 by 125, depth 24, 72 DPI,
        /// quality 75. Only the user preferences set the mail settings. A service error is logged
        /// and returns false, and a non-numeric value throws into the catch, leaving later fields
        /// unset.
        /// </summary>
        private bool GetUserPreferences(CatalogerContext CatalogerContextObj)
        {
            string outData = null;
            XmlDocument xDoc = null;
            XmlNode UserCATPreferencesNode = null;
            
            string ErrorString = null;
            StringBuilder ErrorMessage = null;

            System.Xml.XPath.XPathDocument Xpdoc = null;
            XPathNavigator TempNav = null;
            XPathNavigator TempNav1 = null;

    
            try
            {
                ErrorMessage = new StringBuilder();
                ErrorString = DAMWSObj.GetUserCatalogerPreferences(ref outData);

                // Only a null error with non-empty data counts as success; an empty-string error
                // or empty data is logged as a failure, and null data throws into the catch.
                if (ErrorString == null && outData.Length > 0)
                {
                    xDoc = new XmlDocument();
                    xDoc.LoadXml(outData);
                    UserCATPreferencesNode = xDoc.SelectSingleNode("//USER_DAMPERSONALISATION/USERDAMPERSONALIZATION/CONFIGURATIONXML/APPLICATIONSETTINGS/CATALOGERPREFERENCES");

                    if (UserCATPreferencesNode != null)
                    {
                        if (UserCATPreferencesNode.SelectSingleNode("PREVIEWHEIGHT") != null)
                            CatalogerContextObj.UserPreferencesObj.PreviewHeight = System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWHEIGHT").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.PreviewHeight = 768;

                        if (UserCATPreferencesNode.SelectSingleNode("PREVIEWWIDTH") != null)
                            CatalogerContextObj.UserPreferencesObj.PreviewWidth = System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWWIDTH").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.PreviewWidth = 1024;

                        if (UserCATPreferencesNode.SelectSingleNode("PREVIEWDEPTH") != null)
                            CatalogerContextObj.UserPreferencesObj.PreviewDepth = System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWDEPTH").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;

                        if (UserCATPreferencesNode.SelectSingleNode("PREVIEWDPI") != null)
                            CatalogerContextObj.UserPreferencesObj.PreviewDPI = System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWDPI").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;
                        
                        if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILHEIGHT") != null)
                            CatalogerContextObj.UserPreferencesObj.ThumbnailHeight= System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILHEIGHT").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;

                        if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILWIDTH") != null)
                            CatalogerContextObj.UserPreferencesObj.ThumbnailWidth= System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILWIDTH").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;

                        if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILDEPTH") != null)
                            CatalogerContextObj.UserPreferencesObj.ThumbnailDepth= System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILDEPTH").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;


                        if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILQUALITY") != null)
                            CatalogerContextObj.UserPreferencesObj.ThumbnailQuality= System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILQUALITY").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;

                        if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILDPI") != null)
                            CatalogerContextObj.UserPreferencesObj.ThumbnailDPI= System.Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILDPI").InnerText);
                        else
                            CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;

                        if (UserCATPreferencesNode.SelectSingleNode("EMAILNOTIFICATION") != null)
                        {
                            // Unknown EMAILNOTIFICATION text maps to NEVER; without the element,
                            // SendMailSettings keeps the value the new UserNotificationPref
                            // started with.
                            switch (UserCATPreferencesNode.SelectSingleNode("EMAILNOTIFICATION").InnerText)
                            {
                                case "NEVER":
                                    UserNotificationPref.SendMailSettings = MailSettings.NEVER;
                                    break;

                                case "ALWAYS":
                                    UserNotificationPref.SendMailSettings = MailSettings.ALWAYS;
                                    break;

                                case "ONERROR":
                                    UserNotificationPref.SendMailSettings = MailSettings.ONERROR;
                                    break;

                                default:
                                    UserNotificationPref.SendMailSettings = MailSettings.NEVER;
                                    break;
                            }
                        }

                        if (UserCATPreferencesNode.SelectSingleNode("EMAILADDRESS") != null)
                        {
                            UserNotificationPref.SendMailTo = UserCATPreferencesNode.SelectSingleNode("EMAILADDRESS").InnerText;
                        }

                    }                    
                    else if (!string.IsNullOrEmpty(TenantCatalogingPreferencesXML))
                    {
                        
                        // Tenant fallback: each missing or empty element gets the same default as
                        // in the user branch.
                        Xpdoc = new XPathDocument(new StringReader(TenantCatalogingPreferencesXML));
                        TempNav = Xpdoc.CreateNavigator();
                        if(TempNav != null)
                        {
                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWHEIGHT");
                            if(TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewHeight = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewHeight = 768;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.PreviewHeight = 768;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWWIDTH");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewWidth = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewWidth = 1024;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.PreviewWidth = 1024;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWDEPTH");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewDepth = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWDPI");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewDPI = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILHEIGHT");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILWIDTH");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILDEPTH");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
                            }


                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILQUALITY");
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
                            }

                            TempNav1 = TempNav.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILDPI");
                         
                            if (TempNav1 != null)
                            {
                                if (!string.IsNullOrEmpty(TempNav1.Value))
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = System.Convert.ToInt32(TempNav1.Value);
                                }
                                else
                                {
                                    CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
                                }
                            }
                            else
                            {
                                CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
                            }
                        }
                        
                    }                 
                    else
                    {
                        // Neither user nor tenant preferences: all nine values take the fixed
                        // defaults, and no mail settings are set.
                        CatalogerContextObj.UserPreferencesObj.PreviewHeight = 768;
                        CatalogerContextObj.UserPreferencesObj.PreviewWidth = 1024;
                        CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
                        CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;
                        CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
                        CatalogerContextObj.UserPreferencesObj.ThumbnailWidth =125;
                        CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
                        CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
                        CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
                    }
                }
                else
                {
                    ErrorMessage.Append("Getting user preferences failed.");

                    // Set error code
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_USERPREFERENCESREADFAILED"
                        , ErrorMessage.ToString(), ErrorString, null, ErrorType.ERROR);
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                ErrorMessage.AppendFormat("Exception thrown in GetUserPreferences : Message : {0}", ex.Message);

                // Set error code
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_GETUSERPREFERENCESFAILED"
                    , ErrorMessage.ToString(), null,strdict_AdditionalInfo, ErrorType.EXCEPTION);
                return false;
            }
        }

        /// <summary>
        /// Runs every PLUGIN listed under the first CODEPOINT whose Name matches CodePoint ignoring
        /// case: it loads the DLLPATH assembly, finds the first type whose simple name equals
        /// TYPENAME ignoring case, creates it with its parameterless constructor, and calls
        /// METHODTOINVOKE with the code point and context. Any exception is rethrown; without a
        /// plugin file it returns true at once.
        /// </summary>
        private bool InvokePlugin(string CodePoint, CatalogerContext CatalogerContextObj)
        {
            Assembly AssemblyObj = null;
            Type[] TypeArray = null;
            Type PluginType = null;
            object PluginObj = null;

            XPathNavigator CatalogerPluginsXpNav = null;
            XPathNodeIterator CodePointNodes = null;
            XPathNodeIterator PluginFileNodes = null;
            XPathNavigator TempNav = null;
            XPathNavigator TempNav1 = null;

            StringBuilder XpathBuilder = null;
            XPathExpression XPathExpr = null;
            string MethodToInvoke = null;
            string TypeName = null;

            try
            {
                XpathBuilder = new StringBuilder();
                if (this.PluginsXMLDoc != null)
                {
                    CatalogerPluginsXpNav = PluginsXMLDoc.CreateNavigator();

                    // translate upper-cases the Name attribute for the comparison, so
                    // Name='AfterAssetProcessing' matches the code point AFTERASSETPROCESSING.
                    XpathBuilder.AppendFormat("CODEPOINTCOLLECTION/CODEPOINT[(translate(@Name, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='{0}')]", CodePoint.ToUpper());

                    XPathExpr = XPathExpression.Compile(XpathBuilder.ToString());
                    CodePointNodes = CatalogerPluginsXpNav.Select(XPathExpr);
                    if (CodePointNodes.Count > 0)
                    {
                        CodePointNodes.MoveNext();
                        TempNav1 = CodePointNodes.Current;

                        PluginFileNodes = TempNav1.Select("PLUGIN");

                        while (PluginFileNodes.MoveNext())
                        {
                            TempNav = PluginFileNodes.Current;

                            // DLLPATH, METHODTOINVOKE and TYPENAME are required: a PLUGIN missing
                            // one of them throws, and the exception goes up to the caller.
                            AssemblyObj = Assembly.LoadFrom(TempNav.SelectSingleNode("DLLPATH").Value);
                            MethodToInvoke = TempNav.SelectSingleNode("METHODTOINVOKE").Value;
                            TypeArray = AssemblyObj.GetTypes();
                            TypeName = TempNav.SelectSingleNode("TYPENAME").Value;
                            foreach (Type T in TypeArray)
                            {
                                if (T.Name.ToUpper() == TypeName.ToUpper())
                                {
                                    PluginType = T;
                                    break;
                                }
                            }

                            if (PluginType != null)
                            {
                                PluginObj = Activator.CreateInstance(PluginType);
                                PluginObj.GetType().InvokeMember(MethodToInvoke, BindingFlags.InvokeMethod,
                                                    null, PluginObj, new object[] { CodePoint, CatalogerContextObj });                                                
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the job folder through the IOProxy directory helper, passing a Context whose
        /// ADDITIONALINFO names this method, the thread, the job ID and the path. Exceptions reach
        /// the clean-up catch in ProcessMessage.
        /// </summary>
        private void NTFSJobCleanUp()
        {
            StringBuilder sb_AdditionalInfo = new StringBuilder(200);

            // Format items: {0} thread ID, {1} to {4} user, session, language (always English
            // here) and tenant, {5} job ID, {6} the escaped job path.
            sb_AdditionalInfo.AppendFormat(@"<ADDITIONALINFO UserID='{1}' SessionID='{2}' Language='{3}' TenantName='{4}'>
                                                    <THREADID>{0}</THREADID>
                                                    <METHODNAME>AssetProcessor.AssetProcessor.NTFSJobCleanUp()</METHODNAME>    
                                                    <CATALOGJOBID>{5}</CATALOGJOBID>                                           
                                                    <JOBPATH>{6}</JOBPATH>    
                                              </ADDITIONALINFO>"
                                                            , Thread.CurrentThread.ManagedThreadId.ToString()
                                                            , this.ul_UserID.ToString()
                                                            , this.ul_SessionID.ToString()
                                                            , "English"
                                                            , this.str_TenantName
                                                            , this.CatalogJobID
                                                            , ALCommon.TrimAndReplaceSpecialChars(JobPath));

            Welbeza.IOProxy.Context TempContext = new Context(ul_UserID, ul_SessionID, str_TenantName, str_SolutionName, sb_AdditionalInfo.ToString());
            SASMOMDirectory.DeleteFolder(JobPath, true, TempContext);
        }

        /// <summary>
        /// Opens a system connection with the encrypted system credentials and impersonates
        /// UserLoginName in the tenant. The session ID arrives in ul_SessionID by ref, USERID is
        /// read from the returned XML, and both service headers are then refreshed. Any failure
        /// logs FAILEDTOCONNECT and returns false; an exception returns false without logging.
        /// </summary>
        private bool Connect(string UserLoginName)
        {
            string RetVal = null;
            string SessionInfo = null;
            XmlDocument XmlDoc1 = null;
            StringBuilder sb_ErrorMessage = null;
            try
            {
                EncryptedSystemUserName = ALCommon.Encrypt(SystemUserName);
                EncryptedSystemUserPwd = ALCommon.Encrypt(SystemUserPwd);
                RetVal = Services.WindowsService.Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);
                sb_ErrorMessage = new StringBuilder();

                // ul_SessionID is passed by ref, so on success the field already holds the
                // impersonated session before USERID is parsed.
                RetVal = Services.WindowsService.Infrastructure.ImpersonateUser(UserLoginName, str_TenantName, ImpersonationToken, str_CallerIdentity, ref ul_SessionID, ref SessionInfo);

                if (RetVal == null)
                {
                    XmlDoc1 = new XmlDocument();
                    XmlDoc1.LoadXml(SessionInfo);
                    if (XmlDoc1.SelectSingleNode("//USERID") != null)
                    {
                        ul_UserID = Convert.ToUInt64(XmlDoc1.SelectSingleNode("//USERID").InnerText);
                        SetALServiceHeaderValue(ul_SessionID, ul_UserID, str_TenantName, str_Language);
                    }
                    else
                    {
                        strdict_AdditionalInfo.Add("USERLOGINNAME", UserLoginName);

                        sb_ErrorMessage.AppendFormat("Failed to connect as : {0}", UserLoginName);

                        // Set error code
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FAILEDTOCONNECT"
                            , sb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                        return false;
                    }
                }
                else
                {
                    strdict_AdditionalInfo.Add("USERLOGINNAME", UserLoginName);

                    sb_ErrorMessage.AppendFormat("Failed to connect as : {0}", UserLoginName);

                    // Set error code
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FAILEDTOCONNECT"
                        , sb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Asks the managed media processor to measure a newly created preview or thumbnail. The
        /// file's extension selects a FILEFORMAT row from the tenant's format list, which gives the
        /// generator DLL name and whether it is .NET; only a .NET generator is called, with
        /// GetInfo. It returns false when the format list is empty or on an exception, and true
        /// otherwise, including when no row matched.
        /// </summary>
        private bool GetAttributes(string DestinationName, ThreadContext ThreadContextObj, RenditionType RenditionTypeValue, XPathNavigator xpNav_MediaResponseXML)
        {
            StringBuilder sb_FileExtension = null;
            XmlNode TempNode = null;
             
            StringBuilder ErrorMessage = null;
            
            string XPathFieldExtension = null;
            MediaProcessorWrapper ObjManagedMediaProcessorWrapper = null;
            bool IsmanagedApp = false;
            string ExtraInfo = null;
            string TempFileName = null;
            string GeneratorName = null;
            
            string Extension = null;
                
            try
            {
                sb_FileExtension = new StringBuilder();
                ErrorMessage = new StringBuilder();


                TempFileName = DestinationName;
                // The extension is everything after the last dot: a.b.JPG gives JPG; a name
                // without a dot gives the whole name, since LastIndexOf returns -1.
                Extension = TempFileName.Substring(TempFileName.LastIndexOf(".") + 1);
                
                GetFileFormatDetails();

                    if(FileFormatXMLDoc.SelectSingleNode("//FILEFORMAT")==null)
                    {
                        ErrorMessage.Append("FileFormats not found.");

                        // Set error code
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FILEFORMATSNOTFOUND"
                            , ErrorMessage.ToString(), null, null, ErrorType.ERROR);

                        return false;
                    }

                 // The row is found by lower-casing FILEEXTENSION with translate and comparing it
                 // with the lower-cased extension, so JPG and jpg find the same row.
                 XPathFieldExtension = "//FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
                sb_FileExtension.AppendFormat("{0}'{1}']]", XPathFieldExtension, Extension.ToLower());
                TempNode = FileFormatXMLDoc.SelectSingleNode(sb_FileExtension.ToString());

                if (TempNode!=null)
                {
                    switch(RenditionTypeValue)
                    { 
                        case RenditionType.PREVIEW:
                          GeneratorName = TempNode.SelectSingleNode("PREVIEWGENERATOR").InnerText;
                            break;
                        case RenditionType.THUMBNAIL:
                          GeneratorName = TempNode.SelectSingleNode("THUMBNAILGENERATOR").InnerText;
                            break;
                    }

                    // GENERATORTYPE .NET, in any case, marks a managed generator; no GENERATORTYPE
                    // or no matching row leaves IsmanagedApp false and nothing is called.
                    if (TempNode != null && TempNode.SelectSingleNode("GENERATORTYPE") != null)
                    {
                        if (TempNode.SelectSingleNode("GENERATORTYPE").InnerText.ToUpper() == ".NET")
                        {
                            IsmanagedApp = true;
                        }
                        else
                        {
                            IsmanagedApp = false;
                        }
                    }                        
                }	
                		

                // FLVWrapper.dll is listed here too, but GenerateExtraInformationForMediaProcessor
                // has no case for it and returns an empty string.
                if (IsmanagedApp)
                {
                    switch (GeneratorName)
                    {
                        case "IllustratorCS3Wrapper.dll":
                        case "MSOfficeProcessorWrapper.dll":
                        case "CatalogerGenericQWrapper.dll":
                        case "FLVWrapper.dll":
                            ExtraInfo = GenerateExtraInformationForMediaProcessor(ThreadContextObj,RenditionTypeValue, GeneratorName, xpNav_MediaResponseXML);
                            break;
                    }

                    ObjManagedMediaProcessorWrapper = new MediaProcessorWrapper(ul_SessionID, ul_UserID, str_TenantName, str_Language);
                    // Only the file name and extra information are passed; the other attribute
                    // arguments are null or 0 because the wrapper is asked to read them.
                    ObjManagedMediaProcessorWrapper.SetFileAttributes(DestinationName, null, null, null, null, 0, 0, 0, 0, 0, null, ExtraInfo);
                    ObjManagedMediaProcessorWrapper.GeneratorName = GeneratorName;
                    ObjManagedMediaProcessorWrapper.ThreadTimeout = 3600000;
                    ObjManagedMediaProcessorWrapper.GetInfo();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }                                     
        }
        #endregion
  
        #region Public Methods

        public override void StopApplication()
        {
            base.StopApplication();
        }

        /// <summary>
        /// This method logs client log messages
        /// </summary>
        /// <param name="LogContent">log context</param>
        /// <param name="ThreadObj">Common Variables object</param>
        private void AppendToClientLog(string LogContent, CommonVariables ThreadObj)
        {
            // Once a write fails, ISClientLogAccessible is turned off and no further lines are
            // attempted for this message, since ThreadObj is created per message.
            if (!ThreadObj.ISClientLogAccessible)
                return;

            StringBuilder sb1 = new StringBuilder(200);

            // Date fields are day, month and year, and time fields hour, minute, second and
            // millisecond, all without zero padding, so 09:05:03.007 prints as 9:5:3:7; each entry
            // ends with CR LF.
            sb1.AppendFormat("Date: {0}/{1}/{2} Time: {3}:{4}:{5}:{6} :-  {7} \r\n"
, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, LogContent);

            try
            {
                File.AppendAllText(ThreadObj.ClientLogPath, sb1.ToString());
            }
            catch
            {
                ThreadObj.ISClientLogAccessible = false;
            }
        }

        /// <summary>
        /// Updates the request XML with the status, the errors and the output of the processing
        /// </summary>
        /// <param name="Status">Status of the Response </param>
        /// <param name="xpNav_MediaRequest">Request XML to update</param>
        /// <param name="ThreadObj">Common Variables object</param>
        /// <param name="InputFileName">Path of the processed file</param>
        private void UpdateRequestXML(string Status,XPathNavigator xpNav_MediaRequest,CommonVariables ThreadObj,string InputFileName)
        {
            XPathNavigator TempNav = null;

            // A null navigator (request never parsed) makes this a no-op. Each call appends new
            // ERRORXML, APPLICATION, INPUTFILEPATH and OUTPUTXML elements rather than replacing
            // them, while /REQUEST/ERRORXML and /REQUEST/OUTPUTXML select the first of each.
            if (xpNav_MediaRequest != null)
            {
                // The OUTPUT entries collected in the builder are wrapped in FILECONVERTEROUTPUT
                // and OUTPUTLIST in place, so the builder itself holds the wrapped text
                // afterwards.
                if (ThreadObj.sb_OutputXML != null && ThreadObj.sb_OutputXML.Length > 0)
                {
                    ThreadObj.sb_OutputXML.Insert(0, "<FILECONVERTEROUTPUT><OUTPUTLIST>");
                    ThreadObj.sb_OutputXML.Append("</OUTPUTLIST></FILECONVERTEROUTPUT>");
                }

                TempNav = xpNav_MediaRequest.SelectSingleNode("/REQUEST/REQUESTHEADER/REQUESTSTATUS");

                if (TempNav != null)
                    TempNav.InnerXml = Status;

                if (string.Compare(Status, "ERROR", true) == 0)                
                {
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST").AppendChildElement("", "ERRORXML", "", null);
                    // ThreadObj.ErrorXML is parsed as XML here, so it must be a well-formed
                    // fragment; plain text without < or & also passes.
                    xpNav_MediaRequest.SelectSingleNode("/REQUEST/ERRORXML").InnerXml = ThreadObj.ErrorXML;
                }

                // EXTRAINFORMATION is created when missing, so APPLICATION and INPUTFILEPATH are
                // always recorded.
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
        /// Adds a media log entry for ASSETPROCESSOR with the request XML, the message's arrival
        /// time from the base component and the current time; an empty request adds nothing.
        /// </summary>
        private void AddMediaProcessorLog(string RequestXML, CommonVariables ThreadObj)
        {            
            if (!string.IsNullOrEmpty(RequestXML))
            {
                LogInfrastructure ObjLogInfra = new LogInfrastructure();
                ObjLogInfra.TenantName = str_TenantName;
                ObjLogInfra.Application =  "ASSETPROCESSOR";
                ObjLogInfra.AddMediaLog(RequestXML, this.MessageArrivalTime, DateTime.Now);
            }            
        }

        /// <summary>
        /// Changes only the status of the entry keyed by ThreadObj.RequestID; both a request ID and
        /// a status are needed.
        /// </summary>
        private void UpdateMediaProcessorLog(string RequestStatus, CommonVariables ThreadObj)
        {
            if (!string.IsNullOrEmpty(ThreadObj.RequestID) && !string.IsNullOrEmpty(RequestStatus))
            {
                LogInfrastructure ObjLogInfra = new LogInfrastructure();
                ObjLogInfra.TenantName = str_TenantName;
                ObjLogInfra.Application = "ASSETPROCESSOR";
                ObjLogInfra.UpdateMediaLogStatus(ThreadObj.RequestID, RequestStatus);
            }
        }        

        /// <summary>
        /// Sends the response to ThreadObj.OutputQueuePath, with undelivered messages routed to
        /// UndeliveredQueuePath. The send result replaces ThreadObj.ErrorXML, and a non-null result
        /// is written to the client log and recorded as the media log status.
        /// </summary>
        private void SendResponseToSolution(string str_ResponseMessage, CommonVariables ThreadObj)
        {
            if (!string.IsNullOrEmpty(ThreadObj.OutputQueuePath))
            {
                MSMQWrapper ObjMSMQWrapper = new MSMQWrapper(ThreadObj.OutputQueuePath, QueueAccessMode.Send);
                ObjMSMQWrapper.AdministrationQueuePath = this.UndeliveredQueuePath; 
                // TimeToReachQueue is ResponseTimeout seconds, for example 60 gives one minute, or
                // 24 hours when ResponseTimeout is 0.
                if (ResponseTimeout!= 0)
                {
                    ObjMSMQWrapper.TimeToReachQueue = TimeSpan.FromSeconds(ResponseTimeout);
                }
                else
                {
                    ObjMSMQWrapper.TimeToReachQueue = new TimeSpan(24, 0, 0);
                }
                ThreadObj.ErrorXML = ObjMSMQWrapper.SendMessage("Asset Processor Response", str_ResponseMessage);

                if (ThreadObj.ErrorXML != null)
                {
                    if (!string.IsNullOrEmpty(ThreadObj.ClientLogPath))
                    {
                        AppendToClientLog("ERROR WHILE RESPONDING : " + ThreadObj.ErrorXML, ThreadObj);
                    }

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
        }

        /// <summary>
        /// EventLogObj is created on first use for the AssetProcessor source on the local machine
        /// and kept for later entries; the entry holds the message, the stack trace and the given
        /// details.
        /// </summary>
        private void ReportErrorInEventViewer(Exception ExceObj, string AdditionalInfo)
        {
            if (EventLogObj == null)
            {
                EventLogObj = new System.Diagnostics.EventLog("SAS MOM", ".", "AssetProcessor");
            }

            StringBuilder sb_ErrorText = new StringBuilder(500);
            sb_ErrorText.AppendFormat("Asset Processor Component Exception:  {0}", ExceObj.Message);
            sb_ErrorText.AppendLine(" Stack Trace: " + ExceObj.StackTrace);
            sb_ErrorText.AppendLine(" AdditionalDetails: " + AdditionalInfo);
            EventLogObj.WriteEntry(sb_ErrorText.ToString(), System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// Same as the exception overload, for an error given as text without a stack trace.
        /// </summary>
        private void ReportErrorInEventViewer(string str_Error, string AdditionalInfo)
        {
            if (EventLogObj == null)
            {
                EventLogObj = new System.Diagnostics.EventLog("SAS MOM", ".", "AssetProcessor");
            }

            StringBuilder sb_ErrorText = new StringBuilder(500);
            sb_ErrorText.AppendFormat("Asset Processor Component Error:  {0}", str_Error);
            sb_ErrorText.AppendLine(" AdditionalDetails: " + AdditionalInfo);
            EventLogObj.WriteEntry(sb_ErrorText.ToString(), System.Diagnostics.EventLogEntryType.Error);
        }
        #endregion
    }
}
