/*
 * Takes one job folder announced by an asset info file on a tenant's external mount point and
 * moves it to the cataloger. It signs in as the system, impersonates the tenant Admin, and creates
 * a file notification record through the DAM web service. It then takes the uploading user's login
 * and the job name from the file path and switches to that user's session. It polls until every
 * original named in the asset info file is in the Originals folder, renaming the job if its name
 * is already taken on the cataloger mount point, and hands the folder structure to the file
 * transfer infrastructure. Success deletes the record and the local folder; failure sets the
 * record's STATUS to Error and may stamp email notifications, with errors sent as JOBERROR XML and
 * the event log or a daily text file as fallbacks.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Collections;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Security;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

using Welbeza.WebServices.ALDAMWS;

namespace Welbeza.Services.WindowsService.DAMJobCopyService
{
    /// <summary>
    /// Per-job state such as ErrorXMLDoc, OriginalsPath, SessionID, UserID and OriginalsFileNames
    /// lives in fields filled during one ProcessNewJob run, and ProcessNewJob resets none of them
    /// on entry.
    /// </summary>
    public class ProcessFileNotification
    {
        //Variable for system user
        const ulong SystemUserID = 111111122211111;
        /// <summary>
        /// Together with SystemUserPwd, encrypted with ALCommon.Encrypt at the start of
        /// ProcessNewJob and passed to Infrastructure.SystemConnect, which yields the
        /// ImpersonationToken that both later ImpersonateUser calls reuse.
        /// </summary>
        const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";
        private string EncryptedSystemUserName;
        private string EncryptedSystemUserPwd;

        /// <summary>
        /// Sent in every service header and sign-out and written into the NTFS cleanup context;
        /// nothing here changes it after construction.
        /// </summary>
        String Language = "English";
        /// <summary>
        /// Identifies this caller to Infrastructure.ImpersonateUser, both for the Admin
        /// impersonation and for the user impersonation in ValidateJobPath.
        /// </summary>
        const string str_CallerIdentity = "DAMJOBCOPYSERVICE";
        /// <summary>
        /// Receives error strings from web service calls in AddFileNotificationInfo and
        /// ValidateJobPath. ProcessNewJob declares a local with the same name, so the calls made
        /// directly in ProcessNewJob do not touch this field.
        /// </summary>
        private string ErrorXML;
        /// <summary>
        /// Full path of the asset info file, whose folder is the job folder; GetFileCount reads it
        /// as XML, and MoveJobToCatalogerMachine rewrites it when the job folder is renamed.
        /// </summary>
        private string FilePath;
        private XmlDocument FileNotificationXmlDoc;
        /// <summary>
        /// The FILENOTIFICATION element built by AddFileNotificationInfo. It is never appended to
        /// FileNotificationXmlDoc; later steps edit its children in place and resend its OuterXml,
        /// so it must exist before ValidateJobPath, UpdateFileNotification or
        /// DeleteFileNotification run.
        /// </summary>
        private XmlNode FileNotificationNode;
        /// <summary>
        /// Web service proxy for notification, user-association, preference and error calls; its
        /// URL comes from the DAMWSURL app setting.
        /// </summary>
        private ALDAMWS DAMWSObj;

        enum ErrorType
        {
            ERROR,
            EXCEPTION
        }
        /// <summary>
        /// Read from UniqueID in AddFileNotificationInfo and zero until then. It keys the
        /// notification record, the user association and the FILENOTIFICATION_JOBERROR link written
        /// by LogError.
        /// </summary>
        private UInt64 NotificationID;
        /// <summary>
        /// The impersonated user's ID, passed to AssociateUserWithFileNotification.
        /// </summary>
        private UInt64 CurrentUserID;

        private TenantInfo TenantInfoObj;

        /// <summary>
        /// Set by ValidateJobPath to the job folder's Originals subfolder; CheckAllOriginals polls
        /// this path.
        /// </summary>
        StringBuilder OriginalsPath;
        StringBuilder CatalogerJobPath;
        int FileCount;
        /// <summary>
        /// Set when the record is created; CheckForTimeOut measures its one-day window from this
        /// moment.
        /// </summary>
        DateTime StartTime;

        /// <summary>
        /// Holds the Admin session first and, once ValidateJobPath's impersonation succeeds, the
        /// user's session; the header and the final sign-out use whichever one is current.
        /// </summary>
        private UInt64 SessionID;
        private string UserXML;
        private XPathDocument xp_UserXMLDoc;
        /// <summary>
        /// The Admin's ID until ValidateJobPath replaces it with the impersonated user's ID.
        /// </summary>
        private UInt64 UserID;
        /// <summary>
        /// Built by the first LogError call and reused, with its contents overwritten, by every
        /// later call on this instance.
        /// </summary>
        private XmlDocument ErrorXMLDoc = null;
        /// <summary>
        /// Filled by SystemConnect and passed to both impersonations.
        /// </summary>
        private string ImpersonationToken;
        /// <summary>
        /// Upper-cased, trimmed asset names from the asset info file. CheckAllOriginals removes a
        /// name as its file appears, so an empty collection means every listed original has
        /// arrived.
        /// </summary>
        private StringCollection OriginalsFileNames;

        private XPathNavigator xpNav_UserRoot;

        /// <summary>
        /// Shared scratch dictionary: callers clear it, add one key and pass it to LogError.
        /// GetUserCatalogerEmailPreferences replaces it with a new, empty instance.
        /// </summary>
        private StringDictionary strdict_AdditionalInfo;

        /// <summary>
        /// Recipient used by StampNotification. It is null until GetUserCatalogerEmailPreferences
        /// sets it, and ProcessNewJob swaps it to VendorEmail before the vendor notification.
        /// </summary>
        String SendMailTo;
        String SenderName;
        /// <summary>
        /// The Admin's address from SetNotificationSettings; VendorEmail below is the impersonated
        /// user's USER/EMAILID.
        /// </summary>
        String SenderEmail;
        String VendorEmail;

        /// <summary>
        /// Job folder name, derived in ValidateJobPath from the path and replaced by the
        /// timestamped name if the job is renamed.
        /// </summary>
        String JobName;
        /// <summary>
        /// First folder under the external mount point; used as the login to impersonate and as the
        /// user folder on the cataloger mount point.
        /// </summary>
        String LoginName;
        /// <summary>
        /// Only the value NEVER, compared case-insensitively, stops StampNotification from sending;
        /// it stays ALWAYS unless the user's preferences change it.
        /// </summary>
        string SendMailSettings = "ALWAYS";

        /// <summary>
        /// Fallback used by ProcessNewJob when an exception occurs before the notification record
        /// exists.
        /// </summary>
        public EventLog EventLogObj;
       
        /// <summary>
        /// Admin user ID as text; it is the SENDERID of every stamped notification, even after
        /// UserID switches to the impersonated user.
        /// </summary>
        string str_AdminID;
        /// <summary>
        /// Holds the full cataloger path when no rename happens, but only the bare renamed folder
        /// name after a rename; StampNotification sends it as RenamedJobName.
        /// </summary>
        string str_NewJobName;
        /// <summary>
        /// Local job folder; set by MoveJobToCatalogerMachine, including any rename, and deleted by
        /// NTFSJobCleanUp.
        /// </summary>
        String JobPath;

        /// <summary>
        /// Optional ID of an earlier notification that ValidateJobPath deletes; null when the
        /// two-argument constructor is used.
        /// </summary>
        string JobID;

        /// <summary>
        /// Session, user, tenant and language header; created once and updated in place by
        /// SetALServiceHeaderValue.
        /// </summary>
        private ALServiceHeader RequestHeader;
        #region Constructor
        public ProcessFileNotification(TenantInfo TenantInfoObj, string FilePath)
        {
            InitializeDataMembers(TenantInfoObj, FilePath, null);

        }
        /// <summary>
        /// Passes JobID through so that ValidateJobPath deletes the notification with that ID once
        /// the job path checks out.
        /// </summary>
        public ProcessFileNotification(TenantInfo TenantInfoObj, string FilePath, string JobID)
        {
            InitializeDataMembers(TenantInfoObj, FilePath, JobID);  
        }
        /// <summary>
        /// Shared setup for both constructors. CreateEventLog reads TenantInfoObj.ServiceName, so
        /// it has to run after TenantInfoObj is assigned.
        /// </summary>
        private void InitializeDataMembers(TenantInfo TenantInfoObj, string FilePath, string JobID)
        {
            this.TenantInfoObj = new TenantInfo();
            this.TenantInfoObj = TenantInfoObj;
            this.FilePath = FilePath;
            this.JobID = JobID;
            FileNotificationXmlDoc = new XmlDocument();
            RequestHeader = new ALServiceHeader();
            DAMWSObj = new ALDAMWS();
            // The header object is handed to the proxy only here; SetALServiceHeaderValue later
            // changes its members instead of assigning a new header.
            DAMWSObj.ALServiceHeaderValue = RequestHeader;
            DAMWSObj.Url = ConfigurationManager.AppSettings["DAMWSURL"];
            strdict_AdditionalInfo = new StringDictionary();  
            EventLogObj = CreateEventLog();
        }
        #endregion

        /// <summary>
        /// Drives one job end to end. Each step runs only when the previous one reported success.
        /// Failures before the notification record exists reach only the event log; later ones mark
        /// the record Error. Exceptions from the steps are caught here instead of being passed to
        /// the caller.
        /// </summary>
        public void ProcessNewJob()
        {
            DAMJobCopyErrorCodes Obj_DAMJobCopyErrorCodes;
            StringBuilder sbLogMessage = null;
            // Shadows the ErrorXML field: error strings returned to calls made in this method stay
            // in this local, while errors inside ValidateJobPath and AddFileNotificationInfo go to
            // the field.
            String ErrorXML = null;
            //boolean variable used to log errors thrown by ProcessNewJob.
            Boolean isErrorPage = false;
            try
            {
                EncryptedSystemUserName = ALCommon.Encrypt(SystemUserName);
                EncryptedSystemUserPwd = ALCommon.Encrypt(SystemUserPwd);

                sbLogMessage = new StringBuilder(100);
                // Throughout this method a null return means success and a non-null string is
                // error XML; on such an error the nested ifs simply end without further steps.
                ErrorXML = Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);


                if (ErrorXML == null)
                {
                    // Impersonates the tenant's Admin login with the system token; SessionID and
                    // UserXML come back by reference.
                    ErrorXML = Infrastructure.ImpersonateUser("Admin", TenantInfoObj.TenantName, ImpersonationToken, str_CallerIdentity, ref SessionID, ref UserXML);
                    if (ErrorXML == null)
                    {
                        if (UserXML != null)
                        {

                            xp_UserXMLDoc = new XPathDocument(new StringReader(UserXML));
                            xpNav_UserRoot = xp_UserXMLDoc.CreateNavigator();
                            // USER/USERID must be present in UserXML; otherwise Value is read on a
                            // null node, which throws, and the catch writes to the event log
                            // because isErrorPage is still false.
                            UserID = Convert.ToUInt64(xpNav_UserRoot.SelectSingleNode("USER/USERID").Value);
                            str_AdminID = UserID.ToString();

                            // The Admin's name and email become the sender details for every
                            // notification mail.
                            SetNotificationSettings(xpNav_UserRoot);

                            // From here web service calls carry the Admin session, until
                            // ValidateJobPath switches to the user's.
                            SetALServiceHeaderValue(this.SessionID, this.UserID, TenantInfoObj.TenantName, Language);

                            if (AddFileNotificationInfo() == DAMJobCopyErrorCodes.OK)
                            {

                                isErrorPage = true;
                                // ValidateJobPath also resolves the login, job name, originals
                                // list and email preferences that MoveJobToCatalogerMachine and
                                // StampNotification depend on, so it must run first.
                                Obj_DAMJobCopyErrorCodes = ValidateJobPath();
                                if (Obj_DAMJobCopyErrorCodes == DAMJobCopyErrorCodes.OK)
                                {
                                    //Moving Job to cataloger mount point
                                    Obj_DAMJobCopyErrorCodes = MoveJobToCatalogerMachine(ref ErrorXML);
                                    // A failed move leaves the local job folder in place, because
                                    // NTFSJobCleanUp runs only on the success path.
                                    if (Obj_DAMJobCopyErrorCodes != DAMJobCopyErrorCodes.OK)
                                    {
                                        sbLogMessage.Remove(0, sbLogMessage.Length);
                                        sbLogMessage.Append("Error while moving job to cataloger mount point.");
                                        // ErrorXML holds MoveJob's error text here, or is still
                                        // null when the failure came from CheckAllOriginals;
                                        // LogError treats null as no details.
                                        LogError("DAMJOBCOPY_FWPROCESSOR_PROCESSNEWJOB_MOVEJOBFAILED", sbLogMessage.ToString(), ErrorXML, ErrorType.ERROR, strdict_AdditionalInfo);
                                        FileNotificationNode.SelectSingleNode("STATUS").InnerText = "Error";
                                        UpdateFileNotification(ref ErrorXML);
                                        // The Admin notification goes to SendMailTo, which at this
                                        // point is the address chosen from the user's cataloger
                                        // preferences or the Admin's own email.
                                        StampNotification(Obj_DAMJobCopyErrorCodes, "Admin");
                                        // Send an error notification to the vendor if vendor's mailID is differnet from admin's mail ID.
                                        if (!SenderEmail.Equals(VendorEmail))
                                        {
                                            // SendMailTo is overwritten for this second stamp, so
                                            // anything after it sees the vendor address.
                                            SendMailTo = VendorEmail;
                                            StampNotification(Obj_DAMJobCopyErrorCodes, "vendor");
                                        }
                                    }
                                    //Delete file notification and clean up the temp folder.
                                    else if (DeleteFileNotification(ref ErrorXML) != DAMJobCopyErrorCodes.OK)
                                    {
                                        // Reached when the move succeeded but the record could not
                                        // be deleted; the record stays with status Error and the
                                        // local folder is not cleaned up.
                                        FileNotificationNode.SelectSingleNode("STATUS").InnerText = "Error";
                                        UpdateFileNotification(ref ErrorXML);
                                        sbLogMessage.Remove(0, sbLogMessage.Length);
                                        sbLogMessage.Append("Error while deleting FileNotification.");
                                        LogError("DAMJOBCOPY_FWPROCESSOR_PROCESSNEWJOBFAILED", sbLogMessage.ToString(), ErrorXML, ErrorType.EXCEPTION, strdict_AdditionalInfo);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The local job folder is deleted only after the
                                            // record delete succeeded; a failure here goes to the
                                            // daily text log only, with the record already gone.
                                            NTFSJobCleanUp();
                                        }
                                        //Handles the exception thrown while clean up of NTFS.
                                        catch (Exception ex)
                                        {
                                            sbLogMessage.Remove(0, sbLogMessage.Length);
                                            sbLogMessage.AppendFormat("Exception thrown during NTFS job cleanup. Message : {0}", ex.Message);
                                            LogErrorDetails(TenantInfoObj.TenantName, sbLogMessage.ToString());

                                        }

                                    }
                                }
                                else
                                {
                                    // ValidateJobPath failed and has already logged its reason, so
                                    // only the status update and the Admin notification follow; no
                                    // vendor notification is sent on this path.
                                    FileNotificationNode.SelectSingleNode("STATUS").InnerText = "Error";
                                    UpdateFileNotification(ref ErrorXML);
                                    StampNotification(Obj_DAMJobCopyErrorCodes, "Admin");
                                }
                                // Signs out whichever session is current: the user's if
                                // ValidateJobPath switched sessions, otherwise the Admin's. The
                                // call is skipped when an exception jumps to the catch.
                                Infrastructure.SignOut(UserID, SessionID, Language, TenantInfoObj.TenantName);
                            }
                        }
                    }
                }

            }
            catch (Exception excep)
            {
                if (isErrorPage)
                {
                    // FileNotificationNode exists here because isErrorPage is set only after
                    // AddFileNotificationInfo succeeded.
                    FileNotificationNode.SelectSingleNode("STATUS").InnerText = "Error";
                    UpdateFileNotification(ref ErrorXML);
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.AppendFormat("Exception thrown by ProcessNewJob. Message: {0}", excep.Message);
                    LogError("DAMJOBCOPY_FWPROCESSOR_PROCESSNEWJOBFAILED", sbLogMessage.ToString(), ErrorXML,
                                ErrorType.EXCEPTION, strdict_AdditionalInfo);
                }
                else
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.AppendFormat("Exception thrown by ProcessNewJob. Message: {0}", excep.Message);
                    // Before a record exists, the exception goes to the Windows Application log
                    // under the tenant's service name.
                    EventLogObj.WriteEntry(sbLogMessage.ToString(), EventLogEntryType.Error);
                }

            }
        }

        /// <summary>
        /// Deletes JobPath recursively through Infrastructure.DeleteFolder under the current user
        /// and session; JobPath must already be set by MoveJobToCatalogerMachine, including any
        /// rename.
        /// </summary>
        private void NTFSJobCleanUp()
        {
            StringBuilder sbAdditionalInfo = new StringBuilder(200);
            // The context XML puts the thread ID in placeholder 0, the user, session, language and
            // tenant in 1 to 4, and the job path, passed through TrimAndReplaceSpecialChars, in 5.
            sbAdditionalInfo.AppendFormat(@"<ADDITIONALINFO UserID='{1}' SessionID='{2}' Language='{3}' TenantName='{4}'>
                                                    <THREADID>{0}</THREADID>
                                                    <METHODNAME>DAMJobCopyService.ProcessFileNotification.NTFSJobCleanUp()</METHODNAME>                                                 
                                                    <JOBPATH>{5}</JOBPATH>    
                                              </ADDITIONALINFO>", Thread.CurrentThread.ManagedThreadId.ToString(), UserID, SessionID, Language,
                                                                TenantInfoObj.TenantName, ALCommon.TrimAndReplaceSpecialChars(JobPath));
            Infrastructure.DeleteFolder(JobPath, true, UserID, SessionID, Language, TenantInfoObj.TenantName, sbAdditionalInfo.ToString());


        }
        /// <summary>
        /// Appends one entry to a per-day text file for the tenant, creating the folder and file on
        /// first use. Any failure while writing is discarded, so the caller never sees an exception
        /// from logging.
        /// </summary>
        private void LogErrorDetails(string TenantName, string Message)
        {
            StringBuilder sbLogFile = null;
            StringBuilder sbLogErrorMessage = null;
            FileStream LogFileStream = null;
            StreamWriter LogErrorStream = null;
            try
            {
                sbLogFile = new StringBuilder(50);
                sbLogErrorMessage = new StringBuilder(100);

                // The install directory and the tenant name are joined with no separator, so the
                // path is right only when the install directory value ends with a backslash:
                // C:\App\ and T1 give C:\App\T1\Logs\DAM Job Copy.
                sbLogFile.AppendFormat("{0}{1}\\Logs\\DAM Job Copy", ALCommon.GetInstallationDir(), TenantName);
                if (!Directory.Exists(sbLogFile.ToString()))
                {
                    Directory.CreateDirectory(sbLogFile.ToString());
                }
                // The file name comes from the current culture's long date string, so one file
                // collects a day's entries and the name depends on the machine's culture settings.
                sbLogFile.AppendFormat("\\{0}_ErrorLog.txt", System.DateTime.Now.ToLongDateString());

                if (File.Exists(sbLogFile.ToString()))
                {
                    LogFileStream = new FileStream(sbLogFile.ToString(), FileMode.Append);
                }
                else
                {
                    LogFileStream = new FileStream(sbLogFile.ToString(), FileMode.Create);
                }
                LogErrorStream = new StreamWriter(LogFileStream);
                // Each entry is the message, five dots and the local timestamp, followed by a
                // dashed separator line.
                sbLogErrorMessage.AppendFormat("{0} .....{1}", Message, System.DateTime.Now.ToString());
                LogErrorStream.WriteLine(sbLogErrorMessage.ToString());
                LogErrorStream.WriteLine("-----------------------------------------------------------------------------------------------------------------");

                // Closing the writer flushes the entry to the file.
                LogErrorStream.Close();
                LogFileStream.Close();

            }
            //Should not create an error log if log error details has error. No Alert Mails also.
            catch (Exception)
            {
            }
        }
        //Moving job from job catcher to cataloger mount point
        private DAMJobCopyErrorCodes MoveJobToCatalogerMachine(ref string ErrorXML)
        {
            // Waits for the originals, derives JobPath, picks a free job name on the cataloger
            // mount point, builds the folder-structure XML and hands it to
            // FileTransferInfrastructure.MoveJob. It returns OK, ERROR_IN_MOVEJOB,
            // ORG_FOLDER_NOT_FOUND, FILECOUNT_DOES_NOT_MATCH or ERROR, and writes ErrorXML only
            // when MoveJob itself is called.
            DAMJobCopyErrorCodes Obj_DAMJobCopyErrorCodes;
            StringBuilder sbLogMessage = null;
            Boolean isPresent = false;
            Boolean counterFlag = false;
            StringBuilder InputXML = null;
            StringBuilder sbJobPath = null;
            StringBuilder TempNewJobName = null;
            FileTransferInfrastructure FileTransInfraObj = null;

            string JobFolderStructure = null;
            string CatalogerMTOMWS = null;
            char[] charStoreJobName = null;
            string[] strArray_FilePaths;


            try
            {
                sbLogMessage = new StringBuilder(300);
                sbJobPath = new StringBuilder(300);
                TempNewJobName = new StringBuilder(300);
                // Bound to the current session, which after ValidateJobPath is the impersonated
                // user's.
                FileTransInfraObj = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantInfoObj.TenantName, Language);

                // Blocks, polling every ten seconds, for up to one day counted from StartTime.
                Obj_DAMJobCopyErrorCodes = CheckAllOriginals();
                if (Obj_DAMJobCopyErrorCodes == DAMJobCopyErrorCodes.OK)
                {
                    InputXML = new StringBuilder(200);

                    charStoreJobName = new char[FilePath.LastIndexOf("\\")];
                    FilePath.CopyTo(0, charStoreJobName, 0, charStoreJobName.Length);
                    JobPath = new string(charStoreJobName);


                    // The cataloger-side target is MountPoint\LoginName\JobName, while the local
                    // folder lives under ExternalMountPoint; the existence check uses the
                    // cataloger-side path.
                    TempNewJobName.AppendFormat("{0}\\{1}\\{2}", TenantInfoObj.MountPoint, LoginName, JobName);
                    str_NewJobName = TempNewJobName.ToString();

                    // Fills CatalogerMTOMWS from the registry; IsFolderExists is asked through
                    // that service URL.
                    GetCatalogerMTOMWS(ref CatalogerMTOMWS);
                    isPresent = FileTransInfraObj.IsFolderExists(str_NewJobName, CatalogerMTOMWS);
                    // Each pass builds JobName_ followed by year, month, day, hour, minute and
                    // second without zero padding, so 9:05:07 ends the suffix with 957. The suffix
                    // changes only once a second, so a taken name is checked again until the clock
                    // moves on.
                    while (isPresent)
                    {
                        sbJobPath.Remove(0, sbJobPath.Length);
                        sbJobPath.AppendFormat("{0}_{1}{2}{3}{4}{5}{6}", JobName, System.DateTime.Now.Year,
                                                System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
                        TempNewJobName.Remove(0, TempNewJobName.Length);
                        TempNewJobName.AppendFormat("{0}\\{1}\\{2}", TenantInfoObj.MountPoint, LoginName, sbJobPath.ToString());
                        // str_NewJobName now holds the bare folder name, not the full path built
                        // before the loop.
                        str_NewJobName = sbJobPath.ToString();
                        isPresent = FileTransInfraObj.IsFolderExists(TempNewJobName.ToString(), CatalogerMTOMWS);
                        counterFlag = true;
                    }
                    // counterFlag records that the first name was taken; only then is the local
                    // folder renamed.
                    if (counterFlag)
                    {
                        TempNewJobName.Remove(0, TempNewJobName.Length);
                        TempNewJobName.AppendFormat("{0}\\{1}\\{2}", TenantInfoObj.ExternalMountPoint, LoginName, str_NewJobName);
                        DirectoryInfo JobDirectoryInfo = new DirectoryInfo(JobPath);
                        // Renames the local folder under ExternalMountPoint so that the job is
                        // moved under its new name.
                        JobDirectoryInfo.MoveTo(TempNewJobName.ToString());
                        // Stamped before JobName changes, so the warning carries the original
                        // JobName and the new name in RenamedJobName.
                        StampNotification(DAMJobCopyErrorCodes.JOB_RENAMED, "JobWarnings");
                        JobName = str_NewJobName;
                        // Keeps FilePath and JobPath pointing into the renamed folder.
                        // OriginalsPath is not changed, and CheckAllOriginals has already finished
                        // by this point.
                        FilePath = FilePath.Replace(JobPath, TempNewJobName.ToString());
                        JobPath = TempNewJobName.ToString();
                    }

                    this.JobPath = JobPath;
                    charStoreJobName = null;

                    // Resulting shape: FOLDERCOLLECTION, then FOLDER with Name set to JobName,
                    // then SUBFOLDER elements listing full file paths, with the asset info file as
                    // a FILE directly under FOLDER.
                    InputXML.AppendFormat("<FOLDERCOLLECTION><FOLDER Name='{0}'>", JobName);

                    // Originals is required again here, even though CheckAllOriginals saw it
                    // earlier; if it is missing now, ORG_FOLDER_NOT_FOUND is returned without a
                    // log entry.
                    if (Directory.Exists(JobPath + "\\Originals"))
                    {
                        InputXML.Append("<SUBFOLDER Name='Originals'>");
                        strArray_FilePaths = Directory.GetFiles(JobPath + "\\Originals");
                        // File paths are escaped before they are written into the XML, so a name
                        // containing XML special characters keeps the document structure intact.
                        foreach (string FilePath in strArray_FilePaths)
                        {
                            InputXML.AppendFormat("<FILE>{0}</FILE>", SecurityElement.Escape(FilePath));
                        }
                        InputXML.Append("</SUBFOLDER>");
                    }
                    else
                    {
                        return DAMJobCopyErrorCodes.ORG_FOLDER_NOT_FOUND;
                    }

                    // Add check for previews folder in 'JobPath'
                    if (Directory.Exists(JobPath + "\\Previews"))
                    {
                        // Previews and Thumbnails are optional; a missing folder just leaves its
                        // SUBFOLDER out.
                        strArray_FilePaths = null;
                        InputXML.Append("<SUBFOLDER Name='Previews'>");
                        strArray_FilePaths = Directory.GetFiles(JobPath + "\\Previews");
                        foreach (string FilePath in strArray_FilePaths)
                        {
                            InputXML.AppendFormat("<FILE>{0}</FILE>", SecurityElement.Escape(FilePath));
                        }
                        InputXML.Append("</SUBFOLDER>");
                    }

                    // Add check for thumbnails folder in 'JobPath'
                    if (Directory.Exists(JobPath + "\\Thumbnails"))
                    {
                        strArray_FilePaths = null;
                        InputXML.Append("<SUBFOLDER Name='Thumbnails'>");
                        strArray_FilePaths = Directory.GetFiles(JobPath + "\\Thumbnails");
                        foreach (string FilePath in strArray_FilePaths)
                        {
                            InputXML.AppendFormat("<FILE>{0}</FILE>", SecurityElement.Escape(FilePath));
                        }
                        InputXML.Append("</SUBFOLDER>");
                    }

                    InputXML.AppendFormat("<FILE>{0}</FILE>", FilePath);
                    InputXML.Append("</FOLDER></FOLDERCOLLECTION>");
                    JobFolderStructure = InputXML.ToString();
                    // MoveJob takes the structure by reference plus the cataloger mount point and
                    // login; a null or empty return counts as success.
                    ErrorXML = FileTransInfraObj.MoveJob(ref JobFolderStructure, TenantInfoObj.MountPoint, LoginName);
                    if (string.IsNullOrEmpty(ErrorXML))
                    {
                        return DAMJobCopyErrorCodes.OK;
                    }
                    else
                    {
                        return DAMJobCopyErrorCodes.ERROR_IN_MOVEJOB;
                    }
                }

                // CheckAllOriginals has already logged its ERROR result, so only the two timeout
                // outcomes are logged here.
                if (Obj_DAMJobCopyErrorCodes == DAMJobCopyErrorCodes.FILECOUNT_DOES_NOT_MATCH)
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.Append("Number of Files specified by the FileCount in AssetInfo not Arrive in time");
                    LogError("DAMJOBCOPY_FWPROCESSOR_FILECOUNT_DOES_NOT_MATCH", sbLogMessage.ToString(), null, ErrorType.ERROR, null);
                }
                if (Obj_DAMJobCopyErrorCodes == DAMJobCopyErrorCodes.ORG_FOLDER_NOT_FOUND)
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.Append("Originals Folder Not Arrived in time");
                    LogError("DAMJOBCOPY_FWPROCESSOR_ORG_FOLDER_NOT_FOUND", sbLogMessage.ToString(), null, ErrorType.ERROR, null);
                }

                return Obj_DAMJobCopyErrorCodes;
            }
            catch (Exception excep)
            {
                // Any exception is logged once and turned into ERROR, so ProcessNewJob gets a
                // status code instead of an exception.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown in MoveJobToCatalogerMachine. Message: {0}", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_MOVEJOBTOCATALOGERMACHINE", sbLogMessage.ToString(), null,
                                ErrorType.EXCEPTION, strdict_AdditionalInfo);
                return DAMJobCopyErrorCodes.ERROR;
            }
        }
        /// <summary>
        /// Builds a JOBERROR document and sends it through DAMWSObj.LogError, returning that call's
        /// result. The document is cached in ErrorXMLDoc: the first call builds the tree, and later
        /// calls overwrite type, code, message, details, notification ID and additional info in
        /// that same tree.
        /// </summary>
        private string LogError(string ErrorCode, string ErrorMessage, string InnerError, ErrorType ErrorTypeValue, StringDictionary strdict_AdditionalInfo)
        {
            XmlNode Node_JobError = null;
            XmlElement Node_ApplicationName = null;
            XmlNode Node_ErrorDetails = null;
            string FormattedErrorMessage = null;
            XmlNode Node_Message = null;
            XmlNode Node_Error = null;
            XmlDocument ErrorXmlDoc = null;
            XmlNode Node_ErrorCode = null;
            XmlNode Node_AdditionalInfoInnerNode = null;
            XmlNode Node_AdditionalInfo = null;

            // InnerError must be well-formed XML; LoadXml throws otherwise, and the exception
            // reaches the caller of LogError.
            if (InnerError != null)
            {
                ErrorXmlDoc = new XmlDocument();
                ErrorXmlDoc.LoadXml(InnerError);
                // A root other than ERRORCOLLECTION is wrapped: an ERROR element becomes
                // ERRORCOLLECTION containing that ERROR element.
                if (ErrorXmlDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    Node_ErrorDetails = ErrorXmlDoc.CreateElement("ERRORCOLLECTION");
                    Node_ErrorDetails.InnerXml = InnerError;
                    // Assiging the normalised XML to this variable may avoid double normalisation when this error string is formatted below in this method.
                    InnerError = Node_ErrorDetails.OuterXml;
                }
            }
            else
                InnerError = String.Empty;

            // First call: create the full tree. Node_ApplicationName is reused below for
            // APPLICATIONNAME, ERRORTYPE, ERRORMESSAGE and FILENOTIFICATION_JOBERROR in turn.
            if (ErrorXMLDoc == null)
            {
                ErrorXMLDoc = new XmlDocument();
                Node_JobError = ErrorXMLDoc.CreateElement("JOBERROR");

                Node_ApplicationName = ErrorXMLDoc.CreateElement("APPLICATIONNAME");
                Node_ApplicationName.InnerText = "DAMJobCopy";
                Node_JobError.AppendChild(Node_ApplicationName);
                Node_ApplicationName = ErrorXMLDoc.CreateElement("ERRORTYPE");
                if (ErrorTypeValue == ErrorType.ERROR)
                {
                    Node_ApplicationName.InnerText = "ERROR";
                }
                else
                {
                    Node_ApplicationName.InnerText = "EXCEPTION";
                }
                Node_JobError.AppendChild(Node_ApplicationName);

                Node_ApplicationName = ErrorXMLDoc.CreateElement("ERRORMESSAGE");
                Node_Error = ErrorXMLDoc.CreateElement("ERROR");
                Node_Message = ErrorXMLDoc.CreateElement("MESSAGE");
                Node_ErrorCode = ErrorXMLDoc.CreateElement("ERRORCODE");
                if (!string.IsNullOrEmpty(ErrorCode))
                {
                    Node_ErrorCode.InnerText = ErrorCode;
                }
                Node_Error.AppendChild(Node_ErrorCode);
                
                Node_Message.InnerText = ErrorMessage;
                Node_Error.AppendChild(Node_Message);
                
                // An empty InnerError still produces an ERRORDETAILS element, which the reuse
                // branch depends on when it selects //ERRORDETAILS.
                if (InnerError != null)
                {
                    Node_ErrorDetails = ErrorXMLDoc.CreateElement("ERRORDETAILS");
                    Node_ErrorDetails.InnerXml = InnerError;
                    Node_Error.AppendChild(Node_ErrorDetails);
                }
                if (strdict_AdditionalInfo != null)
                {
                    Node_AdditionalInfo = ErrorXMLDoc.CreateElement("ADDITIONALINFO");
                    IDictionaryEnumerator AdditionalMessageEnumerator = (IDictionaryEnumerator)strdict_AdditionalInfo.GetEnumerator();
                    while (AdditionalMessageEnumerator.MoveNext())
                    {
                        // StringDictionary stores keys in lower case, so ToUpper turns a key added
                        // as EXCEPTIONMESSAGE back into the element name EXCEPTIONMESSAGE.
                        Node_AdditionalInfoInnerNode = ErrorXMLDoc.CreateElement(AdditionalMessageEnumerator.Key.ToString().ToUpper());
                        if (AdditionalMessageEnumerator.Value != null)
                        {
                            // The value is set as InnerXml after it passes through
                            // TrimAndReplaceSpecialChars.
                            Node_AdditionalInfoInnerNode.InnerXml = ALCommon.TrimAndReplaceSpecialChars(AdditionalMessageEnumerator.Value.ToString());
                        }
                        Node_AdditionalInfo.AppendChild(Node_AdditionalInfoInnerNode);
                    }
                    Node_Error.AppendChild(Node_AdditionalInfo);
                }
                Node_ApplicationName.AppendChild(Node_Error);
                Node_JobError.AppendChild(Node_ApplicationName);
                Node_ApplicationName = ErrorXMLDoc.CreateElement("FILENOTIFICATION_JOBERROR");
                // The TYPE and PARENTID attributes mark this element as the link from the error to
                // the notification record holding NotificationID.
                Node_ApplicationName.SetAttribute("TYPE", "RELATION");
                Node_ApplicationName.SetAttribute("PARENTID", "TRUE");
                Node_ApplicationName.InnerText = NotificationID.ToString();
                Node_JobError.AppendChild(Node_ApplicationName);
                ErrorXMLDoc.AppendChild(Node_JobError);
            }
            else
            {
                // Reuse: the structure from the first call stays, and only its contents are
                // replaced.
                if (ErrorTypeValue == ErrorType.ERROR)
                {
                    ErrorXMLDoc.SelectSingleNode("//ERRORTYPE").InnerText = "ERROR";
                }
                else
                {
                    ErrorXMLDoc.SelectSingleNode("//ERRORTYPE").InnerText = "EXCEPTION";
                }

                if (strdict_AdditionalInfo != null)
                {
                    Node_AdditionalInfo = ErrorXMLDoc.SelectSingleNode("//ADDITIONALINFO");
                    if (Node_AdditionalInfo == null)
                    {
                        Node_Error = ErrorXMLDoc.SelectSingleNode("//ERROR");
                        Node_AdditionalInfo = ErrorXMLDoc.CreateElement("ADDITIONALINFO");
                        Node_Error.AppendChild(Node_AdditionalInfo);
                    }
                    else
                    {
                        // Old entries are removed so additional info from an earlier error does
                        // not mix with the new entries.
                        Node_AdditionalInfo.RemoveAll();
                    }
                    IDictionaryEnumerator AdditionalMessageEnumerator = (IDictionaryEnumerator)strdict_AdditionalInfo.GetEnumerator();
                    while (AdditionalMessageEnumerator.MoveNext())
                    {
                        Node_AdditionalInfoInnerNode = ErrorXMLDoc.CreateElement(AdditionalMessageEnumerator.Key.ToString().ToUpper());
                        if (AdditionalMessageEnumerator.Value != null)
                        {
                            Node_AdditionalInfoInnerNode.InnerXml = ALCommon.TrimAndReplaceSpecialChars(AdditionalMessageEnumerator.Value.ToString());
                        }
                        Node_AdditionalInfo.AppendChild(Node_AdditionalInfoInnerNode);
                    }
                }
                else
                {
                    // With no additional info this time, an ADDITIONALINFO element left over from
                    // an earlier call is dropped entirely.
                    Node_AdditionalInfo = ErrorXMLDoc.SelectSingleNode("//ADDITIONALINFO");
                    if (Node_AdditionalInfo != null)
                    {
                        Node_Error = ErrorXMLDoc.SelectSingleNode("//ERROR");
                        Node_Error.RemoveChild(Node_AdditionalInfo);
                    }
                }
                // Assigned directly, so a null ErrorCode empties the element here, whereas the
                // first-call branch skips a null or empty code.
                ErrorXMLDoc.SelectSingleNode("//ERRORCODE").InnerText = ErrorCode;
                ErrorXMLDoc.SelectSingleNode("//MESSAGE").InnerText = ErrorMessage;
                ErrorXMLDoc.SelectSingleNode("//ERRORDETAILS").InnerXml = InnerError;
                ErrorXMLDoc.SelectSingleNode("//FILENOTIFICATION_JOBERROR").InnerText = NotificationID.ToString();
            }
            // The document's InnerXml is the whole JOBERROR element as one string.
            FormattedErrorMessage = ErrorXMLDoc.InnerXml;
            // Call the Web.Services.AL_DAM.LogError()
            return DAMWSObj.LogError(ref FormattedErrorMessage);
        }
        /// <summary>
        /// Polls OriginalsPath every ten seconds until every name in OriginalsFileNames has a
        /// matching file or a day has passed since StartTime. It returns OK, ORG_FOLDER_NOT_FOUND,
        /// FILECOUNT_DOES_NOT_MATCH or ERROR, and itself logs only the ERROR case and any extra
        /// subfolders.
        /// </summary>
        private DAMJobCopyErrorCodes CheckAllOriginals()
        {
            DAMJobCopyErrorCodes retval;
            DirectoryInfo DirectoryInfoObj = null;
            FileInfo[] FilesColl = null;
            DirectoryInfo[] DirectoriesColl = null;
            StringBuilder sbLogMessage = null;

            try
            {
                sbLogMessage = new StringBuilder();
                retval = DAMJobCopyErrorCodes.OK;
                while (true)
                {
                    // Missing folder: keep waiting; a timeout on this branch means the folder
                    // itself never appeared.
                    if (!Directory.Exists(OriginalsPath.ToString()))
                    {
                        retval = CheckForTimeOut();
                        if (retval == DAMJobCopyErrorCodes.TIME_OUT)
                        {
                            retval = DAMJobCopyErrorCodes.ORG_FOLDER_NOT_FOUND;
                            break;
                        }
                        Thread.Sleep(10000);
                    }
                    else
                    {
                        DirectoryInfoObj = new DirectoryInfo(OriginalsPath.ToString());
                        FilesColl = DirectoryInfoObj.GetFiles();
                        // Matching compares upper-cased file names with the upper-cased asset
                        // names, so differences in case are ignored, and files not named in the
                        // asset info are ignored too.
                        foreach (FileInfo File in FilesColl)
                        {
                            // Stops scanning once nothing is left to match.
                            if (OriginalsFileNames.Count <= 0)
                            {
                                break;
                            }
                            //Search for filesname given in Asset Info. If found, remove the file name from collection.
                            if (OriginalsFileNames.Contains(File.Name.ToUpper()))
                            {
                                // Names are removed, not just found, so later polls look only for
                                // files still missing. Remove takes one occurrence, so a name
                                // listed twice in the asset info clears only after two polls.
                                OriginalsFileNames.Remove(File.Name.ToUpper());
                            }
                        }
                        //If at least one file is left out, it is possible that it might arive any time. 
                        if (OriginalsFileNames.Count <= 0)
                        {
                            break;
                        }

                        //Check for time out.
                        retval = CheckForTimeOut();
                        if (retval == DAMJobCopyErrorCodes.TIME_OUT)
                        {
                            retval = DAMJobCopyErrorCodes.FILECOUNT_DOES_NOT_MATCH;
                            break;
                        }
                        Thread.Sleep((10000));

                    }
                }
                // The two timeout results are returned without logging; MoveJobToCatalogerMachine
                // logs them.
                if ((retval == DAMJobCopyErrorCodes.FILECOUNT_DOES_NOT_MATCH) || (retval == DAMJobCopyErrorCodes.ORG_FOLDER_NOT_FOUND))
                {
                    return retval;
                }

                // DirectoryInfoObj is the folder from the last successful poll; each subfolder is
                // logged as an error but does not fail the check.
                DirectoriesColl = DirectoryInfoObj.GetDirectories();
                foreach (DirectoryInfo Directory in DirectoriesColl)
                {
                    if ((Directory.Name != ".") && (Directory.Name != ".."))
                    {
                        sbLogMessage.Remove(0, sbLogMessage.Length);
                        sbLogMessage.AppendFormat("Extra Folder Named {0} Present in Originals Folder", Directory.Name);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("EXTRAFOLDERNAME", Directory.Name);
                        LogError("DAMJOBCOPY_FWPROCESSOR_EXTRAFOLDERINORIGINALSFOLDER", sbLogMessage.ToString(), null,
                                    ErrorType.ERROR, strdict_AdditionalInfo);
                    }
                }
                retval = DAMJobCopyErrorCodes.OK;
                return retval;
            }
            catch (Exception excep)
            {
                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown in CheckAllOriginals. Message: {0}", excep.Message);

                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_EXCEPTION_CHECKALLORIGINALSFAILED", sbLogMessage.ToString(), null, ErrorType.EXCEPTION, strdict_AdditionalInfo);
                retval = DAMJobCopyErrorCodes.ERROR;
                return retval;
            }
        }
        /// <summary>
        /// TimeSpan(1, 0, 0, 0, 0) is one day, so TIME_OUT comes back only when more than 24 hours
        /// have passed since StartTime; because callers sleep ten seconds between checks, a timeout
        /// can be noticed up to about ten seconds late.
        /// </summary>
        private DAMJobCopyErrorCodes CheckForTimeOut()
        {
            TimeSpan ts = new TimeSpan(1, 0, 0, 0, 0);
            if (StartTime + ts < DateTime.Now)
            {
                return DAMJobCopyErrorCodes.TIME_OUT;
            }
            else
            {
                return DAMJobCopyErrorCodes.OK;
            }
        }
        /// <summary>
        /// Creates the notification record through AddFileNotification with a new NotificationID,
        /// status Job Arrived, a zero file count, an empty path and job name, and the start time
        /// split into parts. The node is kept in FileNotificationNode for later updates.
        /// </summary>
        private DAMJobCopyErrorCodes AddFileNotificationInfo()
        {
            XmlNode Node_FileNotification = null;
            XmlNode Node_Date = null;
            DAMJobCopyErrorCodes retval;

            string ReqXml = null;
            StringBuilder sbLogMessage = null;
            try
            {
                sbLogMessage = new StringBuilder();
                FileNotificationNode = FileNotificationXmlDoc.CreateElement("FILENOTIFICATION");

                Node_FileNotification = FileNotificationXmlDoc.CreateElement("NOTIFICATIONID");
                // NotificationID has to be read before any LogError call that should link to this
                // record.
                UniqueID.Read(ref NotificationID);
                Node_FileNotification.InnerText = NotificationID.ToString();
                FileNotificationNode.AppendChild(Node_FileNotification);

                Node_FileNotification = FileNotificationXmlDoc.CreateElement("ORIGINALSFILECOUNT");
                Node_FileNotification.InnerText = "0";
                FileNotificationNode.AppendChild(Node_FileNotification);

                Node_FileNotification = FileNotificationXmlDoc.CreateElement("STATUS");
                Node_FileNotification.InnerText = "Job Arrived";
                FileNotificationNode.AppendChild(Node_FileNotification);

                Node_FileNotification = FileNotificationXmlDoc.CreateElement("ORIGINALPATH");
                Node_FileNotification.InnerText = "";
                FileNotificationNode.AppendChild(Node_FileNotification);

                Node_FileNotification = FileNotificationXmlDoc.CreateElement("STARTDATE");
                // StartTime opens the one-day window used by CheckForTimeOut.
                StartTime = System.DateTime.Now;

                // Date parts are local time, stored as unpadded numbers, so month 3 is stored as
                // 3.
                Node_Date = FileNotificationXmlDoc.CreateElement("DAY");
                Node_Date.InnerText = System.DateTime.Now.Day.ToString();
                Node_FileNotification.AppendChild(Node_Date);

                Node_Date = FileNotificationXmlDoc.CreateElement("MONTH");

                Node_Date.InnerText = System.DateTime.Now.Month.ToString();
                Node_FileNotification.AppendChild(Node_Date);

                Node_Date = FileNotificationXmlDoc.CreateElement("YEAR");
                Node_Date.InnerText = System.DateTime.Now.Year.ToString();
                Node_FileNotification.AppendChild(Node_Date);

                Node_Date = FileNotificationXmlDoc.CreateElement("HOUR");
                Node_Date.InnerText = System.DateTime.Now.Hour.ToString();
                Node_FileNotification.AppendChild(Node_Date);

                Node_Date = FileNotificationXmlDoc.CreateElement("MINUTE");
                Node_Date.InnerText = System.DateTime.Now.Minute.ToString();
                Node_FileNotification.AppendChild(Node_Date);

                Node_Date = FileNotificationXmlDoc.CreateElement("SECOND");
                Node_Date.InnerText = System.DateTime.Now.Second.ToString();
                Node_FileNotification.AppendChild(Node_Date);


                FileNotificationNode.AppendChild(Node_FileNotification);

                Node_FileNotification = FileNotificationXmlDoc.CreateElement("JOBNAME");
                Node_FileNotification.InnerText = "";
                FileNotificationNode.AppendChild(Node_FileNotification);
                ReqXml = FileNotificationNode.OuterXml;
                ErrorXML = DAMWSObj.AddFileNotification(ref ReqXml);
                // Writes the ErrorXML field, which LogError then receives as the error details.
                if (ErrorXML != null)
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.Append("Failed to add FileNotification entry");
                    LogError("DAMJOBCOPY_FWPROCESSOR_ADDFILENOTIFICATIONFAILED", sbLogMessage.ToString(), ErrorXML, ErrorType.ERROR, null);
                    retval = DAMJobCopyErrorCodes.ERROR;
                }
                else
                {
                    retval = DAMJobCopyErrorCodes.OK;
                }
            }
            catch (Exception excep)
            {
                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown in AddFileNotificationInfo : Message : {0}", excep.Message);
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_ADDFILENOTIFICATIONFAILED", sbLogMessage.ToString(), null, ErrorType.EXCEPTION, strdict_AdditionalInfo);
                retval = DAMJobCopyErrorCodes.ERROR;
            }
            return retval;
        }

        /// <summary>
        /// Resends the whole current FILENOTIFICATION node, so every change made to its children so
        /// far travels with each update. Error XML from the service is returned through ErrorXml
        /// without being logged here, so callers log it; exceptions are logged and turned into
        /// ERROR.
        /// </summary>
        private DAMJobCopyErrorCodes UpdateFileNotification(ref string ErrorXml)
        {
            string ReqXml = null;
            StringBuilder sbLogMessage = null;
            try
            {
                sbLogMessage = new StringBuilder();
                ReqXml = FileNotificationNode.OuterXml;
                ErrorXml = DAMWSObj.UpdateFileNotification(ReqXml);
                if (ErrorXml != null)
                {
                    return DAMJobCopyErrorCodes.ERROR;
                }
                else
                {
                    return DAMJobCopyErrorCodes.OK;
                }
            }
            catch (Exception excep)
            {
                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown in UpdateFileNotification : Message : {0}", excep.Message);
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_UPDATEFILENOTIFICATIONFAILED", sbLogMessage.ToString(), null, ErrorType.EXCEPTION, strdict_AdditionalInfo);

                return DAMJobCopyErrorCodes.ERROR;
            }
        }
        /// <summary>
        /// Deletes the record by sending a collection that holds only its NOTIFICATIONID, read back
        /// from the node's XML. Here sbLogMessage carries the request and sb_DeleteXML the
        /// exception message.
        /// </summary>
        private DAMJobCopyErrorCodes DeleteFileNotification(ref string ErrorXml)
        {
            string ReqXml = null;
            StringBuilder sbLogMessage = null;
            StringBuilder sb_DeleteXML = null;
            XPathDocument FileNotificationXmlObj = null;
            XPathNavigator FileNotificationNav = null;
            try
            {
                sb_DeleteXML = new StringBuilder(200);
                sbLogMessage = new StringBuilder(100);
                ReqXml = FileNotificationNode.OuterXml;
                FileNotificationXmlObj = new XPathDocument(new StringReader(ReqXml));
                FileNotificationNav = FileNotificationXmlObj.CreateNavigator();
                sbLogMessage.Append("<FILENOTIFICATIONCOLLECTION><FILENOTIFICATION>");
                sbLogMessage.AppendFormat("<NOTIFICATIONID>{0}</NOTIFICATIONID>", FileNotificationNav.SelectSingleNode("FILENOTIFICATION/NOTIFICATIONID").Value);
                sbLogMessage.Append("</FILENOTIFICATION></FILENOTIFICATIONCOLLECTION>");
                ErrorXml = DAMWSObj.DeleteFileNotificationJobs(sbLogMessage.ToString());
                if (ErrorXml != null)
                {
                    return DAMJobCopyErrorCodes.ERROR;
                }
                else
                {
                    return DAMJobCopyErrorCodes.OK;
                }
            }
            catch (Exception excep)
            {
                sb_DeleteXML.Remove(0, sb_DeleteXML.Length);
                sb_DeleteXML.AppendFormat("Exception thrown in DeleteFileNotification : Message : {0}", excep.Message);
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_DELETEFILENOTIFICATIONFAILED", sb_DeleteXML.ToString(), null, ErrorType.EXCEPTION, strdict_AdditionalInfo);

                return DAMJobCopyErrorCodes.ERROR;
            }
        }

        /// <summary>
        /// Reads the asset info file at FilePath: DIGITALASSETCOUNT into FileCount, and every
        /// SECTION/DIGITALASSET/NAME into a fresh OriginalsFileNames. Open failures return
        /// COULDNOTOPENASSETINFO without logging so ValidateJobPath can retry; any other failure,
        /// such as malformed XML or a missing count element, is logged and returns ERROR.
        /// </summary>
        private DAMJobCopyErrorCodes GetFileCount()
        {
            XPathDocument AssetInfoXmlObj = null;
            XPathNavigator AssetInfoNav = null;
            XPathNavigator TempNav = null;
            StringBuilder sbLogMessage = null;
            XPathNodeIterator nodeIterator = null;
            DAMJobCopyErrorCodes Obj_DAMJobCopyErrorCodes;

            try
            {
                sbLogMessage = new StringBuilder();

                OriginalsFileNames = new StringCollection();
                XmlReaderSettings AssetInfoReaderSettings = new XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so external entities and references in
                // the file are not fetched.
                AssetInfoReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                AssetInfoReaderSettings.XmlResolver = null;
                using (XmlReader AssetInfoReader = XmlReader.Create(FilePath, AssetInfoReaderSettings))
                {
                    AssetInfoXmlObj = new XPathDocument(AssetInfoReader);
                }
                AssetInfoNav = AssetInfoXmlObj.CreateNavigator();
                TempNav = AssetInfoNav.SelectSingleNode("ASSETINFO/DIGITALASSETCOUNT");
                // The element text goes through Convert.ToInt32, so 12 gives 12; ValidateJobPath
                // later writes FileCount to ORIGINALSFILECOUNT.
                FileCount = Convert.ToInt32(TempNav.Value);
                nodeIterator = AssetInfoNav.Select("ASSETINFO/SECTION/DIGITALASSET/NAME");
                foreach (XPathNavigator nav in nodeIterator)
                {
                    // Trimmed and upper-cased to match CheckAllOriginals, which upper-cases the
                    // file names it finds.
                    OriginalsFileNames.Add(nav.Value.ToUpper().Trim());
                }
                Obj_DAMJobCopyErrorCodes = DAMJobCopyErrorCodes.OK;

            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so both map to the retryable
                // code, which also covers a file another process still holds open.
                Obj_DAMJobCopyErrorCodes = DAMJobCopyErrorCodes.COULDNOTOPENASSETINFO;
            }
            catch (IOException)
            {
                Obj_DAMJobCopyErrorCodes = DAMJobCopyErrorCodes.COULDNOTOPENASSETINFO;
            }
            catch (Exception excep)
            {
                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown in GetFileCount : Message : {0}", excep.Message);
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_EXCEPTION_GETFILECOUNTFAILED", sbLogMessage.ToString(), null,
                                ErrorType.EXCEPTION, strdict_AdditionalInfo);
                Obj_DAMJobCopyErrorCodes = DAMJobCopyErrorCodes.ERROR;
            }
            return Obj_DAMJobCopyErrorCodes;
        }
        /// <summary>
        /// Derives login and job name from FilePath, switches from the Admin session to that user's
        /// session, links the user to the record, sets the originals path, optionally deletes the
        /// notification given by JobID, and loads the asset info with retries. Each step updates
        /// the record; any failure is logged here and returns ERROR or COULDNOTOPENASSETINFO.
        /// </summary>
        private DAMJobCopyErrorCodes ValidateJobPath()
        {
            string[] strArray;
            string[] strArray_MountPoint;
            string JobFolderPath;
            int retryCount = 0;
            int retryTimeinterval = 0;
            StringBuilder sbMountPoint = null;
            StringBuilder sbLogMessage = null;
            String XML = null;
            XPathNavigator Nav_UserRoot;
            StringBuilder NotificationIDToDelete;

            DAMJobCopyErrorCodes retVal = DAMJobCopyErrorCodes.OK;
            try
            {
                sbLogMessage = new StringBuilder();
                OriginalsPath = new StringBuilder();
                sbMountPoint = new StringBuilder();
                CatalogerJobPath = new StringBuilder();
                // JobFolderPath is the job folder, i.e. FilePath up to its last backslash.
                JobFolderPath = FilePath.Substring(0, FilePath.LastIndexOf("\\"));

                sbMountPoint = new StringBuilder();
                // Normalises the external mount point to end in one backslash so that it can serve
                // as the split separator.
                if (TenantInfoObj.ExternalMountPoint.LastIndexOf("\\") == (TenantInfoObj.ExternalMountPoint.Length - 1))
                {
                    sbMountPoint.AppendFormat(@"{0}", TenantInfoObj.ExternalMountPoint);
                }
                else
                {
                    sbMountPoint.AppendFormat(@"{0}\", TenantInfoObj.ExternalMountPoint);
                }
                strArray_MountPoint = new string[1];   
                strArray_MountPoint[0] = sbMountPoint.ToString();

                strArray = FilePath.Split(strArray_MountPoint, StringSplitOptions.RemoveEmptyEntries);

                String PathUnderMountPoint = strArray[0];

                // LoginName is the text before the first backslash, user1 in the example. A path
                // with no backslash makes Substring throw, which the catch reports, and a leading
                // backslash gives an empty login.
                LoginName = PathUnderMountPoint.Substring(0, PathUnderMountPoint.IndexOf("\\"));

                // UserFolderStructure drops the login, leaving Spring\info.xml.
                string UserFolderStructure = PathUnderMountPoint.Remove(0, PathUnderMountPoint.IndexOf("\\") + 1);
                if (String.IsNullOrEmpty(LoginName))
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.AppendFormat("User folder found under the Mount Point Named {0}", PathUnderMountPoint);
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("MOUNTPOINT", PathUnderMountPoint);
                    LogError("DAMJOBCOPY_FWPROCESSOR_INVALIDUSER", sbLogMessage.ToString(), null,
                                ErrorType.ERROR, strdict_AdditionalInfo);
                    return DAMJobCopyErrorCodes.ERROR;
                }
                if (UserFolderStructure.Contains("\\"))
                {
                    // Cuts off the file name, then takes the last remaining folder:
                    // Spring\info.xml gives Spring, and a\b\info.xml gives b. A file sitting
                    // directly in the user folder leaves no backslash and fails as job name not
                    // found.
                    UserFolderStructure = UserFolderStructure.Substring(0, UserFolderStructure.LastIndexOf("\\"));
                    JobName = UserFolderStructure.Substring(UserFolderStructure.LastIndexOf("\\") + 1);
                    if (!string.IsNullOrEmpty(JobName))
                    {
                        // The job name is written to the record right away, before the user is
                        // checked.
                        FileNotificationNode.SelectSingleNode("JOBNAME").InnerText = JobName;
                        if (UpdateFileNotification(ref ErrorXML) != DAMJobCopyErrorCodes.OK)
                        {
                            sbLogMessage.Remove(0, sbLogMessage.Length);
                            sbLogMessage.Append("Failed to update jobname for the FileNotification");
                            LogError("DAMJOBCOPY_FWPROCESSOR_UPDATEFILENOTIFICATIONFAILED", sbLogMessage.ToString(), ErrorXML, ErrorType.ERROR, null);
                            return DAMJobCopyErrorCodes.ERROR;
                        }
                    }
                    else
                    {
                        sbLogMessage.Remove(0, sbLogMessage.Length);
                        sbLogMessage.Append("Job Name not found under the User Folder");
                        LogError("DAMJOBCOPY_FWPROCESSOR_JOBNAMENOTFOUNDERUNDERUSERFOLDER", sbLogMessage.ToString(), null,
                                        ErrorType.ERROR, null);
                        return DAMJobCopyErrorCodes.ERROR;
                    }
                }
                else
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.Append("Job Name not found under the User Folder");
                    LogError("DAMJOBCOPY_FWPROCESSOR_JOBNAMENOTFOUNDERUNDERUSERFOLDER", sbLogMessage.ToString(), null,
                                    ErrorType.ERROR, null);
                    return DAMJobCopyErrorCodes.ERROR;
                }


                //Swap out the Admin signin with the user's signin
                UInt64 SwapSessionID = SessionID;
                // ImpersonateUser overwrites SessionID by reference; SwapSessionID keeps the Admin
                // session so it can be signed out or restored.
                ErrorXML = Infrastructure.ImpersonateUser(LoginName, TenantInfoObj.TenantName, ImpersonationToken, str_CallerIdentity, ref SessionID, ref XML);

                if (ErrorXML == null)
                {
                    if (XML != null)
                    {
                        // Signs out the Admin session while UserID still holds the Admin's ID,
                        // which is why this call comes before the UserID update below.
                        Infrastructure.SignOut(UserID, SwapSessionID, Language, TenantInfoObj.TenantName);

                        xp_UserXMLDoc = new XPathDocument(new StringReader(XML));
                        Nav_UserRoot = xp_UserXMLDoc.CreateNavigator();                        
                        //Set the User ID as from this Cabinet/User
                        if (Nav_UserRoot.SelectSingleNode("USER") != null)
                        {
                            // From here UserID, the header and all web service calls belong to the
                            // impersonated user, and VendorEmail is that user's address.
                            UserID = Convert.ToUInt64(Nav_UserRoot.SelectSingleNode("USER/USERID").Value);
                            VendorEmail = Nav_UserRoot.SelectSingleNode("USER/EMAILID").Value;

                            CurrentUserID = UserID;
                            SetALServiceHeaderValue(this.SessionID, this.UserID, TenantInfoObj.TenantName, Language);
                            // Runs under the user's header, so the preferences read are that
                            // user's; it sets SendMailTo and SendMailSettings.
                            GetUserCatalogerEmailPreferences();

                            // Links the user to the record identified by NotificationID.
                            ErrorXML = DAMWSObj.AssociateUserWithFileNotification(CurrentUserID, NotificationID);
                            if (ErrorXML != null)
                            {
                                sbLogMessage.Remove(0, sbLogMessage.Length);
                                sbLogMessage.AppendFormat("User-FileNotification association failed for user {0}.", LoginName);
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("LOGINNAME", LoginName);
                                LogError("DAMJOBCOPY_FWPROCESSOR_ASSOCIATEUSERWITHFILENOTIFICATIONFAILED", sbLogMessage.ToString(), null, ErrorType.ERROR, strdict_AdditionalInfo);
                                return DAMJobCopyErrorCodes.ERROR;
                            }
                        }
                        else
                        {
                            sbLogMessage.Remove(0, sbLogMessage.Length);
                            sbLogMessage.AppendFormat("Invalid User found under the Mount Point Named {0}", LoginName);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("MOUNTPOINT", LoginName);
                            LogError("DAMJOBCOPY_FWPROCESSOR_INVALIDUSER", sbLogMessage.ToString(), null,
                                            ErrorType.ERROR, strdict_AdditionalInfo);
                            return DAMJobCopyErrorCodes.ERROR;
                        }
                    }
                    else
                    {
                        // No user XML came back, so the Admin session becomes current again and
                        // later calls and the final sign-out use it.
                        this.SessionID = SwapSessionID;
                        sbLogMessage.Remove(0, sbLogMessage.Length);
                        sbLogMessage.AppendFormat("Invalid User found under the Mount Point Named {0}", LoginName);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("MOUNTPOINT", LoginName);
                        LogError("DAMJOBCOPY_FWPROCESSOR_INVALIDUSER", sbLogMessage.ToString(), null,
                                        ErrorType.ERROR, strdict_AdditionalInfo);
                        return DAMJobCopyErrorCodes.ERROR;
                    }
                }
                else
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.AppendFormat("User Impersonation failed for user {0}.", LoginName);
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("LOGINNAME", LoginName);
                    LogError("DAMJOBCOPY_FWPROCESSOR_IMPERSONATEUSERFAILED", sbLogMessage.ToString(), ErrorXML,
                                    ErrorType.ERROR, strdict_AdditionalInfo);
                    return DAMJobCopyErrorCodes.ERROR;
                }

                this.OriginalsPath.AppendFormat(@"{0}\{1}", JobFolderPath, "Originals");
                this.FileNotificationNode.SelectSingleNode("ORIGINALPATH").InnerText = this.OriginalsPath.ToString();
                if (this.UpdateFileNotification(ref this.ErrorXML) != DAMJobCopyErrorCodes.OK)
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.Append("Failed to update original path for the FileNotification");
                    LogError("DAMJOBCOPY_FWPROCESSOR_UPDATEFILENOTIFICATIONFAILED", sbLogMessage.ToString(), ErrorXML, ErrorType.ERROR, null);
                    return DAMJobCopyErrorCodes.ERROR;
                }

                //Deleting the file notifiction which was used to refill the permissions.
                if (!String.IsNullOrEmpty(JobID))
                {
                    // Deletes the earlier notification whose ID was passed as JobID, using the
                    // same collection shape as DeleteFileNotification; a service error returns
                    // ERROR without a log entry.
                    NotificationIDToDelete = new StringBuilder(30);
                    NotificationIDToDelete.Append("<FILENOTIFICATIONCOLLECTION>");
                    NotificationIDToDelete.Append("<FILENOTIFICATION>");
                    NotificationIDToDelete.Append("<NOTIFICATIONID>" + JobID + "</NOTIFICATIONID>");
                    NotificationIDToDelete.Append("</FILENOTIFICATION>");
                    NotificationIDToDelete.Append("</FILENOTIFICATIONCOLLECTION>");
                    this.ErrorXML = DAMWSObj.DeleteFileNotificationJobs(NotificationIDToDelete.ToString());
                    if (this.ErrorXML != null)
                    {
                        return DAMJobCopyErrorCodes.ERROR;
                    }
                }
                this.CatalogerJobPath.Append(JobFolderPath);
                // First attempt. Only COULDNOTOPENASSETINFO leads to retries; ERROR ends the
                // method at once.
                if ((retVal = this.GetFileCount()) == DAMJobCopyErrorCodes.COULDNOTOPENASSETINFO)
                {
                    // Tenant settings give the retry interval in milliseconds and the retry count;
                    // a null or negative value falls back to 5000 and 1.
                    if (this.TenantInfoObj.AssetInfoRetryInterval == null)
                        retryTimeinterval = 5000;
                    else
                    {
                        retryTimeinterval = Convert.ToInt32(this.TenantInfoObj.AssetInfoRetryInterval);
                        if (retryTimeinterval < 0)
                            retryTimeinterval = 5000;
                    }
                    if (this.TenantInfoObj.AssetInfoRetryCount == null)
                        retryCount = 1;
                    else
                    {
                        retryCount = Convert.ToInt32(this.TenantInfoObj.AssetInfoRetryCount);
                        if (retryCount < 0)
                            retryCount = 1;
                    }
                    // With count 2 and interval 5000, each failed attempt sleeps 5 s before and 5
                    // s after and then decrements; after two failures count is 0, and about 20 s
                    // later the method logs and returns COULDNOTOPENASSETINFO. A count of 0 skips
                    // the loop and fails at once, and a success breaks out with count still
                    // positive.
                    while (retryCount >= 1)
                    {
                        Thread.Sleep(retryTimeinterval);
                        if ((retVal = this.GetFileCount()) == DAMJobCopyErrorCodes.COULDNOTOPENASSETINFO)
                        {
                            Thread.Sleep(retryTimeinterval);
                            retryCount--;
                            continue;
                        }
                        else if (retVal == DAMJobCopyErrorCodes.ERROR)
                        {
                            return retVal;
                        }
                        break;
                    }
                    if (retryCount == 0)
                    {
                        sbLogMessage.Remove(0, sbLogMessage.Length);
                        sbLogMessage.Append("Failed to load AssetInfo File");
                        LogError("DAMJOBCOPY_FWPROCESSOR_LOADING_ASSETINFO_FAILED", sbLogMessage.ToString(), null, ErrorType.ERROR, null);

                        return DAMJobCopyErrorCodes.COULDNOTOPENASSETINFO;
                    }

                }
                else if (retVal == DAMJobCopyErrorCodes.ERROR)
                {
                    return retVal;
                }
                // The record moves to New Job with the asset count read from the file.
                this.FileNotificationNode.SelectSingleNode("ORIGINALSFILECOUNT").InnerText = FileCount.ToString();
                this.FileNotificationNode.SelectSingleNode("STATUS").InnerText = "New Job";
                if (this.UpdateFileNotification(ref this.ErrorXML) != DAMJobCopyErrorCodes.OK)
                {
                    sbLogMessage.Remove(0, sbLogMessage.Length);
                    sbLogMessage.Append("Failed to update FileNotification.");
                    LogError("DAMJOBCOPY_FWPROCESSOR_VALIDATEJOBPATH_UPDATEFILENOTIFICATIONFAILED", sbLogMessage.ToString(), ErrorXML, ErrorType.ERROR, null);
                    return DAMJobCopyErrorCodes.ERROR;
                }

                return retVal;
            }
            catch (Exception excep)
            {
                sbLogMessage.Remove(0, sbLogMessage.Length);
                sbLogMessage.AppendFormat("Exception thrown in ValidateJobPath. Message: {0}", excep.Message);
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", excep.Message);
                LogError("DAMJOBCOPY_FWPROCESSOR_EXCEPTION_VALIDATEJOBPATHFAILED", sbLogMessage.ToString(), null, ErrorType.EXCEPTION, strdict_AdditionalInfo);

                return DAMJobCopyErrorCodes.ERROR;
            }
        }
        /// <summary>
        /// Copies the four values onto RequestHeader, the object handed to DAMWSObj in
        /// InitializeDataMembers; it returns null in every case.
        /// </summary>
        private string SetALServiceHeaderValue(UInt64 SessionID, UInt64 UserID, string TenantName, string Language)
        {
            try
            {
                RequestHeader.SessionID = SessionID;
                RequestHeader.UserID = UserID;
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = Language;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Sends an email notification through Notification.StampNotification for the error and
        /// rename codes listed below; any other code returns null without sending. usertype picks
        /// the notification type: Admin, JobWarnings, or any other string such as vendor. The
        /// recipient is whatever SendMailTo holds at the time of the call.
        /// </summary>
        public string StampNotification(DAMJobCopyErrorCodes Obj_DAMJobCopyErrorCodes, string usertype)
        {
            string retXml = null;

            string NotificationTypeId = null;
            XmlDocument XmlDocObj = null;
            XmlNode XmlNodeObj = null;
            XmlElement XmlSubNodeObj = null;
            XmlNode XmlSubSubNodeObj = null;

            XmlElement XmlSubNodeObj_Channel = null;
            XmlNode XmlSubNodeObj_ChannelCollection = null;
            XmlNode XmlSubNodeObj_RecipientCollection = null;
            XmlNode XmlSubNodeObj_Recipient = null;


            string ReqXml = null;
            Notification NotificationObj = null;

            try
            {
                // The comparison is case-sensitive, so admin in lower case would fall through to
                // the vendor type.
                if (usertype.Equals("Admin"))
                {
                    NotificationTypeId = "5650";
                }
                else if (usertype.Equals("JobWarnings"))
                {
                    NotificationTypeId = "5652";
                }
                else
                {
                    NotificationTypeId = "5651";

                }


                switch (Obj_DAMJobCopyErrorCodes)
                {
                    case DAMJobCopyErrorCodes.COULDNOTOPENASSETINFO:
                    case DAMJobCopyErrorCodes.FILECOUNT_DOES_NOT_MATCH:
                    case DAMJobCopyErrorCodes.ORG_FOLDER_NOT_FOUND:
                    case DAMJobCopyErrorCodes.ERROR_IN_MOVEJOB:
                    case DAMJobCopyErrorCodes.JOB_RENAMED:
                        // Only NEVER, in any case, suppresses mail; ONERROR still sends, because
                        // every code handled here is an error or the rename warning. An empty
                        // SendMailTo also suppresses mail, which is what happens when the user's
                        // preferences were never read.
                        if (((string.Compare(SendMailSettings, "NEVER", true)) != 0) && !(String.IsNullOrEmpty(SendMailTo)))
                        {
                            XmlDocObj = new XmlDocument();
                            XmlNodeObj = XmlDocObj.CreateElement("NOTIFICATION");

                            XmlSubNodeObj = XmlDocObj.CreateElement("NOTIFICATIONTYPEID");
                            XmlSubNodeObj.InnerText = NotificationTypeId;
                            XmlNodeObj.AppendChild(XmlSubNodeObj);

                            XmlSubNodeObj = XmlDocObj.CreateElement("DESCRIMINANT");
                            XmlSubNodeObj.InnerText = "0";
                            XmlNodeObj.AppendChild(XmlSubNodeObj);

                            XmlSubNodeObj = XmlDocObj.CreateElement("SENDERID");
                            // The sender is the Admin, through str_AdminID, whichever user is
                            // current.
                            XmlSubNodeObj.InnerText = str_AdminID;
                            XmlNodeObj.AppendChild(XmlSubNodeObj);

                            XmlSubNodeObj = XmlDocObj.CreateElement("MESSAGE_XML");
                            XmlNodeObj.AppendChild(XmlSubNodeObj);

                            // NOTIFICATION_MESSAGE is appended to NOTIFICATION beside MESSAGE_XML,
                            // which stays empty; SUBJECT and MESSAGE go under
                            // NOTIFICATION_MESSAGE.
                            XmlSubSubNodeObj = XmlDocObj.CreateElement("NOTIFICATION_MESSAGE");
                            XmlNodeObj.AppendChild(XmlSubSubNodeObj);

                            XmlSubNodeObj = XmlDocObj.CreateElement("SUBJECT");
                            XmlSubNodeObj.InnerText = "";
                            XmlSubNodeObj.SetAttribute("JobName", JobName);
                            XmlSubSubNodeObj.AppendChild(XmlSubNodeObj);


                            XmlSubNodeObj = XmlDocObj.CreateElement("MESSAGE");
                            XmlSubNodeObj.SetAttribute("JOBHASERROR", "true");
                            XmlSubNodeObj.SetAttribute("JobName", JobName);
                            XmlSubNodeObj.SetAttribute("SenderName", SenderName);
                            XmlSubNodeObj.SetAttribute("SenderEmailID", SenderEmail);
                            // ERRORCODE carries the enum member's name, such as JOB_RENAMED.
                            XmlSubNodeObj.SetAttribute("ERRORCODE", Obj_DAMJobCopyErrorCodes.ToString());
                            XmlSubNodeObj.SetAttribute("RenamedJobName", str_NewJobName);
                            XmlSubSubNodeObj.AppendChild(XmlSubNodeObj);

                            XmlSubNodeObj_ChannelCollection = XmlDocObj.CreateElement("CHANNELCOLLECTION");
                            XmlNodeObj.AppendChild(XmlSubNodeObj_ChannelCollection);

                            XmlSubNodeObj_Channel = XmlDocObj.CreateElement("CHANNEL");
                            XmlSubNodeObj_Channel.SetAttribute("CHANNELTYPE", "EMAIL");
                            XmlSubNodeObj_ChannelCollection.AppendChild(XmlSubNodeObj_Channel);

                            XmlSubNodeObj_RecipientCollection = XmlDocObj.CreateElement("RECIPIENTCOLLECTION");
                            XmlSubNodeObj_Channel.AppendChild(XmlSubNodeObj_RecipientCollection);

                            XmlSubNodeObj_Recipient = XmlDocObj.CreateElement("RECIPIENT");
                            XmlSubNodeObj_RecipientCollection.AppendChild(XmlSubNodeObj_Recipient);

                            XmlSubNodeObj = XmlDocObj.CreateElement("EMAILID");
                            XmlSubNodeObj.InnerText = SendMailTo;
                            XmlSubNodeObj_Recipient.AppendChild(XmlSubNodeObj);


                            XmlSubNodeObj = XmlDocObj.CreateElement("RECIPIENTTYPE");
                            XmlSubNodeObj.InnerText = "TO";
                            XmlSubNodeObj_Recipient.AppendChild(XmlSubNodeObj);


                            ReqXml = XmlNodeObj.OuterXml;
                            NotificationObj = new Notification(TenantInfoObj.TenantName);
                            retXml = NotificationObj.StampNotification(ReqXml);
                        }
                        break;

                }

            }
            catch (Exception excep)
            {
                // Rethrows, so the caller's try block handles any failure.
                throw excep;
            }
            return retXml;



        }

        /// <summary>
        /// Reads the current user's cataloger preferences to choose the notification recipient and
        /// mail setting. Any failure is swallowed, leaving SendMailTo and SendMailSettings as they
        /// were.
        /// </summary>
        private void GetUserCatalogerEmailPreferences()
        {
            string CatalogerPrefXml = null;
            XPathDocument xpd_CatalogerPref = null;
            XPathNavigator xpnav_CatalogerPref = null;
            String ret_WSerror;
            XPathNavigator xpNav_UserRoot;
            StringBuilder sbLogMessage;
            try
            {
                sbLogMessage = new StringBuilder();
                // Replaces the shared additional-info dictionary with an empty one.
                strdict_AdditionalInfo = new StringDictionary();
                ret_WSerror = DAMWSObj.GetUserCatalogerPreferences(ref CatalogerPrefXml);
                // A service error or empty XML leaves SendMailTo unchanged, which is null if
                // nothing set it before.
                if (String.IsNullOrEmpty(ret_WSerror) && (CatalogerPrefXml.Length > 0))
                {
                    xpd_CatalogerPref = new XPathDocument(new StringReader(CatalogerPrefXml));
                    xpNav_UserRoot = xpd_CatalogerPref.CreateNavigator();
                    xpnav_CatalogerPref = xpNav_UserRoot.SelectSingleNode("USERCOLLECTION/USER/USER_DAMPERSONALISATION/USERDAMPERSONALIZATION/CONFIGURATIONXML/APPLICATIONSETTINGS/CATALOGERPREFERENCES");
                    if (xpnav_CatalogerPref != null)
                    {
                        if ((xpnav_CatalogerPref.SelectSingleNode("EMAILADDRESS") != null) && !String.IsNullOrEmpty(xpnav_CatalogerPref.SelectSingleNode("EMAILADDRESS").Value))
                        {
                            // A non-empty EMAILADDRESS preference wins; otherwise the Admin's
                            // SenderEmail is used.
                            SendMailTo = xpnav_CatalogerPref.SelectSingleNode("EMAILADDRESS").Value;
                        }
                        else
                        {
                            SendMailTo = SenderEmail;
                        }

                        if (xpnav_CatalogerPref.SelectSingleNode("EMAILNOTIFICATION") != null)
                        {
                            // Exact, case-sensitive match; an unknown value resets to ALWAYS, and
                            // a missing EMAILNOTIFICATION element keeps the current setting.
                            switch (xpnav_CatalogerPref.SelectSingleNode("EMAILNOTIFICATION").Value)
                            {
                                case "ALWAYS":
                                    {
                                        SendMailSettings = "ALWAYS";
                                        break;
                                    }
                                case "NEVER":
                                    {
                                        SendMailSettings = "NEVER";
                                        break;
                                    }
                                case "ONERROR":
                                    {
                                        SendMailSettings = "ONERROR";
                                        break;
                                    }
                                default:
                                    {
                                        SendMailSettings = "ALWAYS";
                                        break;
                                    }
                            }
                        }
                    }
                    else
                    {
                        // Without a CATALOGERPREFERENCES node, mail goes to the Admin's address.
                        SendMailTo = SenderEmail;
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Called with the Admin's user XML, so SenderName and SenderEmail describe the Admin;
        /// SenderEmail stays null when USER/EMAILID is missing.
        /// </summary>
        private void SetNotificationSettings(XPathNavigator xpNav_UserXML)
        {
            SenderName = ALCommon.GetFormattedUserName(xpNav_UserXML);
            if (xpNav_UserXML.SelectSingleNode("USER/EMAILID") != null)
                SenderEmail = xpNav_UserXML.SelectSingleNode("USER/EMAILID").Value;
        }


        /// <summary>
        /// Makes sure an event source named after the tenant's ServiceName writes to the
        /// Application log on the local machine, written as a dot, re-registering it if it belongs
        /// to another log. Creating or deleting event sources needs administrative rights.
        /// </summary>
        private EventLog CreateEventLog()
        {
            String LogSource;
            String LogName;
            String SourceMachineName;
            String CurrentLogSourceName;

            LogSource = "Application";
            SourceMachineName = ".";
            CurrentLogSourceName = TenantInfoObj.ServiceName;

            if (EventLog.SourceExists(CurrentLogSourceName))
            {
                LogName = EventLog.LogNameFromSourceName(CurrentLogSourceName, SourceMachineName);
                // Upper-casing makes the log name check case-insensitive.
                if (LogName.ToUpper() != "APPLICATION")
                {
                    EventLog.DeleteEventSource(CurrentLogSourceName);
                    EventLog.CreateEventSource(CurrentLogSourceName, LogSource);
                }
            }
            else
            {
                EventLog.CreateEventSource(CurrentLogSourceName, LogSource);
            }

            return new EventLog(LogSource, SourceMachineName, CurrentLogSourceName);
        }

        /// <summary>
        /// Builds the cataloger MTOM service URL from registry values and writes it to
        /// CatalogerMTOMWS. It returns null on success or ERROR/MESSAGE XML if reading throws; when
        /// either value is empty, the ref argument is left unchanged.
        /// </summary>
        public string GetCatalogerMTOMWS(ref string CatalogerMTOMWS)
        {
            String CommunicationProtocol = null;
            String CatalogerMachineName = null;
            String ErrorMessage = null;
            String CatalogerInstalled = "1";
            StringBuilder sb_Temp = null;
            StringBuilder sb_errTemp = new StringBuilder();
            try
            {
                
                CatalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerInstalled");

                // A CatalogerInstalled value of 0 takes the protocol and server address from the
                // CATALOGER subkey; any other value takes the protocol from the main key and uses
                // localhost. A null value makes Trim throw, and the catch returns the error XML.
                if (CatalogerInstalled.Trim().Equals("0"))
                {
                    CommunicationProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol");
                    CatalogerMachineName = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address");
                }
                else
                {
                    CommunicationProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "Communication Protocol");
                    CatalogerMachineName = "localhost";
                }


                if (!String.IsNullOrEmpty(CommunicationProtocol) && !String.IsNullOrEmpty(CatalogerMachineName))
                {
                    sb_Temp = new StringBuilder();
                    // Protocol and host are joined with no separator before
                    // /alservices/ALMTOMWS.asmx, so the protocol value has to carry its scheme
                    // separator itself.
                    sb_Temp.AppendFormat("{0}{1}/alservices/ALMTOMWS.asmx", CommunicationProtocol, CatalogerMachineName);
                    CatalogerMTOMWS = sb_Temp.ToString();
                }
            }
            catch (Exception excep)
            {
                sb_errTemp = new StringBuilder();
                sb_errTemp.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", excep.Message);
                return sb_errTemp.ToString();
            }

            return ErrorMessage;


        }

      


    }


}
