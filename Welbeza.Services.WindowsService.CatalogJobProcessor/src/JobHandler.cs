/*
 * Runs catalog jobs, each given as an XML job node, and reports their outcome through a web
 * service. Released jobs, and in-progress jobs still under the retry limit, go to ProcessJob.
 * ProcessJob bumps the retry count, marks the job In-Progress, strips the creator node, saves the
 * job and calls the plugins. It then processes the asset-info file and the asset list. In-progress
 * jobs over the limit are marked Cancelled instead, with their uncataloged files reported. All web
 * service calls share one request header whose session Connect fills in, and per-job state (job
 * id, tenant, login, error document, additional info) lives in fields shared by every method.
 */
namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading; 
    using System.Timers;
    using System.Configuration;
    using System.Diagnostics;
    using System.Xml;
    using System.Xml.XPath; 

    partial class JobHandler
    {
        const int MAX_WT_ATTRIBUTE = 1024;
        const int MAX_HT_ATTRIBUTE = 768;
        const int MIN_WT_ATTRIBUTE = 0;
        const int MIN_HT_ATTRIBUTE = 0;        
        const string Language = "English";
        /// <summary>
        /// An in-progress job whose RETRYCOUNT is at most this value is processed again. A count of
        /// 5 is still retried, and a count of 6 cancels the job.
        /// </summary>
        const ulong MaxRetryCount = 5;        
        /// <summary>
        /// Passed to Infrastructure.ImpersonateUser as the caller identity when a session is opened
        /// for the job's creator.
        /// </summary>
        const string str_CallerIdentity = "CATALOGJOBPROCESSOR";
        

        #region " Private Variables "
        /// <summary>
        /// Maps a tenant name to a StringCollection. ProcessInprogressJob uses the first entry of
        /// that collection as the tenant's mount point.
        /// </summary>
        Hashtable TenantInfo;
        string ImpersonationToken;
        string LoggedERRORID;
        Welbeza.WebServices.ALDAMWS.ALDAMWS DAMWSObj;
        Welbeza.WebServices.ALDAMWS.ALServiceHeader RequestHeader;
        ulong UserID;
        string LoginName;
        /// <summary>
        /// Zero means no session is open yet, and UpdateCatalogJob then calls Connect before its
        /// web service call.
        /// </summary>
        ulong SessionID;
        string TenantName;        
        /// <summary>
        /// Built on the first LogError call and rewritten in place on later calls, so one JOBERROR
        /// document serves every error this instance reports.
        /// </summary>
        XmlDocument ErrorXMLDoc = null;
        string CatalogJobID = null;
        string JobPath = null;
        string AssetInfoPath = null;
        XmlNodeList DigitalAssetNodes = null;

        Hashtable SectionDetailsCache;
        XmlDocument FileFormatXMLDoc;
        bool EnableVersoning = true;
        bool IsBusinessInfoValid = true;

        public string SenderName;
        public string SenderEmail;
        string TenantCatalogingPreferencesXML;
        
        /// <summary>
        /// Shared by Connect, ProcessInprogressJob, ProcessJob and LogError. StringDictionary.Add
        /// throws if the key is already present, so the exception paths in ProcessJob clear it
        /// before adding.
        /// </summary>
        private StringDictionary strdict_AdditionalInfo;
        public string SenderID;
        private XPathNavigator XMPFacetConfigXMLDocNav;
        string XMPSupportRequired;
        string MountPoint;
        public string CatalogerMountPointUNCPath;
        string NetworkFolderPath;
        int ThreadTimeOut;
        bool Is_GenerateThb_From_Preview_Call = false;
        bool CatalogerAndOMTogether = false;
        Welbeza.Services.WindowsService.CatalogerHelper.CatalogerContext CatalogerContextObj;
        XPathDocument PluginsXMLDoc = null;
        private Welbeza.Services.WindowsService.CatalogerHelper.UserCATNotificationPreferences UserNotificationPref;
        
        /// <summary>
        /// Read from NOOFPROCESSEDASSETS when an in-progress job resumes. int.TryParse writes 0
        /// into it when the text is not a number, so "abc" resets the count to 0.
        /// </summary>
        int NoOfProcessedAssets = 0;
        int iTotalAssets = 0;
        /// <summary>
        /// Read only in ProcessJob's finally block. Cleanup, end-plugin and notification steps run
        /// only when this is true at that point.
        /// </summary>
        bool IsProcessingComplete = false;
        /// <summary>
        /// Picks the branch in ProcessJob's finally block: true runs JOBPROCESSINGEND and folder
        /// cleanup, while false treats the job as cancelled for the end plugin and the
        /// notification.
        /// </summary>
        bool isJobSuccessed = false;
        #endregion

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="ImpersonationToken">Generated At service Level using DAM Admin</param>
        /// <param name="TenantInfo">Mount Point Info</param>
        /// <param name="PluginsXMLDoc">Plugins configuration</param>
        /// <param name="FileFormatXML">File format configuration XML</param>
        /// <param name="XMPFacetConfigXMLDoc">XMP facet configuration (can be null)</param>
        public JobHandler(string ImpersonationToken, Hashtable TenantInfo, XPathDocument PluginsXMLDoc, string FileFormatXML, XPathDocument XMPFacetConfigXMLDoc)
        {
            // Subscribes to the process-wide unhandled-exception event. Each construction adds
            // another subscription.
            AppDomain.CurrentDomain.UnhandledException += 
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // The tenant table and plugin configuration are kept by reference, not copied, so
            // changes the caller makes to them later are seen here.
            this.TenantInfo = TenantInfo;
            this.PluginsXMLDoc = PluginsXMLDoc;

            this.ImpersonationToken = ImpersonationToken;
            // The XMP facet configuration is optional; when it is null the navigator field stays
            // null.
            if (XMPFacetConfigXMLDoc != null)
                this.XMPFacetConfigXMLDocNav = XMPFacetConfigXMLDoc.CreateNavigator();
            // This header object is given to DAMWSObj below. SetALServiceHeaderValue later changes
            // its fields, so every later web service call carries the current session without the
            // header being assigned again.
            RequestHeader = new Welbeza.WebServices.ALDAMWS.ALServiceHeader();
            SectionDetailsCache = new Hashtable();
            FileFormatXMLDoc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities. LoadXml
            // throws on malformed file-format XML, which makes the constructor fail.
            FileFormatXMLDoc.XmlResolver = null;
            FileFormatXMLDoc.LoadXml(FileFormatXML);

            DAMWSObj = new Welbeza.WebServices.ALDAMWS.ALDAMWS();
            DAMWSObj.ALServiceHeaderValue = RequestHeader;
            DAMWSObj.Timeout = GetWebServiceTimeout();
            // The endpoint comes from the DAMWSURL app setting; if the setting is missing the Url
            // is set to null.
            DAMWSObj.Url = ConfigurationManager.AppSettings["DAMWSURL"];
            CatalogerContextObj = new Welbeza.Services.WindowsService.CatalogerHelper.CatalogerContext();
            UserNotificationPref = new Welbeza.Services.WindowsService.CatalogerHelper.UserCATNotificationPreferences();

            strdict_AdditionalInfo = new StringDictionary();
        }

        /// <summary>
        /// Logs whether the runtime is terminating and the exception's full text, with a stack
        /// trace, to the NTFS log. It then writes a restart notice and asks CatalogerHelper.Restart
        /// to restart the named service.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string strExceptioninfo = "Is terminating: " + e.IsTerminating;
            strExceptioninfo += Environment.NewLine + "Stack Trace: " + e.ExceptionObject.ToString();

            Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(strExceptioninfo, new StackTrace(true));
            strExceptioninfo = "Restarting Cataloger Service... ";
            Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(strExceptioninfo, null);
            Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.Restart("GARRETRA MOM Cataloger Service");
        }

        /// <summary>
        /// Processes the InProgress jobs 
        /// </summary>
        /// <param name="InProgressJob"></param>
        /// <returns></returns>
        internal void ProcessInprogressJob(XmlNode InProgressJob)
        {
            ulong RetryCount = 0;
            XmlNode RetryCountElement = null;

            StringBuilder ErrorMessage = null;
            StringBuilder JobPath = null;
            string strseprator = null;
            string JobName = null;
            StringCollection MountPointCollection = null;
            StringBuilder strb_DigitalAssetNames = null;
            XmlNode NoOfProcessedAssetsNode = null;
            try
            {
                // A job node without RETRYCOUNT is ignored here. Only ProcessJob creates that
                // element, so a job that was never processed is not picked up by this method.
                if (InProgressJob.SelectSingleNode("RETRYCOUNT") != null)
                {
                    CatalogJobID = InProgressJob.SelectSingleNode("CATALOGJOBID").InnerText;
                    TenantName = InProgressJob.Attributes.GetNamedItem("TenantName").Value;
                    RetryCountElement = InProgressJob.SelectSingleNode("RETRYCOUNT");
                    RetryCount = Convert.ToUInt64(RetryCountElement.InnerText);
                    NoOfProcessedAssetsNode = InProgressJob.SelectSingleNode("NOOFPROCESSEDASSETS");
                    if (NoOfProcessedAssetsNode != null && !string.IsNullOrEmpty(NoOfProcessedAssetsNode.InnerText))
                        int.TryParse(NoOfProcessedAssetsNode.InnerText, out NoOfProcessedAssets);

                    // ProcessJob increments the count before work starts. A job first stored with
                    // "0" is therefore retried on passes that see 0 through 5, and is cancelled on
                    // the pass that sees 6.
                    if (RetryCount <= MaxRetryCount)
                    {
                        ProcessJob(InProgressJob);
                    }
                    else
                    {
                        ErrorMessage = new StringBuilder();
                        JobPath = new StringBuilder();
                        strseprator = null;
                        MountPointCollection = new StringCollection();
                        strb_DigitalAssetNames = new StringBuilder();

                        // The login and job name are needed only for the fallback AssetInfo path
                        // below. If the creator node is absent they stay null, and that path gets
                        // empty segments.
                        if (InProgressJob.SelectSingleNode("CATALOGJOB_CREATOR/USER/LOGINNAME") != null)
                        {
                            LoginName = InProgressJob.SelectSingleNode("CATALOGJOB_CREATOR/USER/LOGINNAME").InnerText;
                            JobName = InProgressJob.SelectSingleNode("JOBNAME").InnerText;
                        }

                        // The cast fails, and the catch below logs it, if the tenant is missing
                        // from TenantInfo or maps to something other than a StringCollection.
                        MountPointCollection = (StringCollection)TenantInfo[TenantName];
                        MountPoint = MountPointCollection[0];
                        // A local mount point is turned into a share path built from this
                        // machine's address and the last folder name. For example,
                        // D:\Shares\Catalog becomes \\<address>\Catalog. A path that already
                        // starts with a backslash is used as it is.
                        if (!this.MountPoint.StartsWith(@"\"))
                        {
                            // Generate Mount Point UNC Path for Sharing it through WebService
                            System.Text.StringBuilder sb_MountPointUNCPath = new StringBuilder(100);
                            sb_MountPointUNCPath.AppendFormat(@"\\{0}\{1}", GetCatlogerMachineIPAddress(), Path.GetFileName(MountPoint));
                            this.CatalogerMountPointUNCPath = sb_MountPointUNCPath.ToString();
                        }
                        else
                            this.CatalogerMountPointUNCPath = MountPoint;
                        
                        // An explicit JOBPATH wins. Otherwise the path is built as
                        // MountPoint\LoginName\JobName\AssetInfo, for example
                        // D:\M\jdoe\Batch1\AssetInfo.
                        if (InProgressJob.SelectSingleNode("JOBPATH") != null && !string.IsNullOrEmpty(InProgressJob.SelectSingleNode("JOBPATH").InnerText))
                        {
                            JobPath.AppendFormat("{0}\\AssetInfo", InProgressJob.SelectSingleNode("JOBPATH").InnerText);
                        }
                        else
                        {
                            JobPath.AppendFormat("{0}\\{1}\\{2}\\AssetInfo", MountPoint, LoginName, JobName);
                        }

                        // If the AssetInfo file is missing, nothing is logged about the files, but
                        // the job is still marked Cancelled below.
                        if (File.Exists(JobPath.ToString()))
                        {
                            CatalogerContextObj.JobInformationObj.AssetInfoDocument = new XmlDocument();
                            CatalogerContextObj.JobInformationObj.AssetInfoDocument.XmlResolver = null;
                            CatalogerContextObj.JobInformationObj.AssetInfoDocument.Load(JobPath.ToString());
                            // Selects every DIGITALASSET element at any depth that has no
                            // Cataloged attribute, meaning the assets that were never finished.
                            DigitalAssetNodes = CatalogerContextObj.JobInformationObj.AssetInfoDocument.SelectNodes("//DIGITALASSET[not(@Cataloged)]");
                            ErrorMessage.Append("Max retry count reached for the job,marking the job as Cancelled. Following files did not get Cataloged : ");
                            foreach (XmlNode digitalAssetNode in DigitalAssetNodes)
                            {
                                ErrorMessage.AppendFormat("{0}{1}", strseprator, digitalAssetNode.SelectSingleNode("NAME").InnerText);
                                strb_DigitalAssetNames.AppendFormat("{0}{1}", strseprator, digitalAssetNode.SelectSingleNode("NAME").InnerText);

                                // The separator is null for the first name and a comma afterwards,
                                // so the files a, b and c yield "a,b,c" with no leading comma.
                                if (strseprator == null)
                                    strseprator = ",";
                            }
                            // The same comma-joined list is sent as additional info so the logged
                            // error carries the file names apart from the message text.
                            strdict_AdditionalInfo.Add("DIGITALASSETFILENAMELIST", strb_DigitalAssetNames.ToString());
                            LogError("CATALOGJOBPROCESSOR_JOBHANDLER_MAXRETRYCOUNTREACHED", ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                        }

                        // The Cancelled status is set on the node before the save, so
                        // UpdateCatalogJob sends it to the server.
                        InProgressJob.SelectSingleNode("STATUS").InnerText = "Cancelled";

                        // UpdateCatalogJob may first open a session as LoginName. If the creator
                        // node was absent, LoginName keeps whatever an earlier job left in it.
                        if (!UpdateCatalogJob(InProgressJob))
                        {
                            ErrorMessage.Remove(0, ErrorMessage.Length);
                            ErrorMessage.Append("Marking job status as Cancelled failed.");
                            LogError("CATALOGJOBPROCESSOR_JOBHANDLER_MARKINGJOBSTATUSASCANCELEDFAILED", ErrorMessage.ToString(), null, null, ErrorType.ERROR);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this method, such as a missing CATALOGJOBID or TenantName
                // attribute, is written only to the NTFS log; the job node is left as it was.
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
            }
        }

        /// <summary>
        /// Processes the Released Jobs
        /// </summary>
        /// <param name="ReleasedJob"></param>
        internal void ProcessReleasedJob(XmlNode ReleasedJob)
        {
            try
            {
                // Job id and tenant are stored in fields before ProcessJob runs, because LogError,
                // Connect and NTFSJobCleanUp read them from there.
                CatalogJobID = ReleasedJob.SelectSingleNode("CATALOGJOBID").InnerText;
                TenantName = ReleasedJob.Attributes.GetNamedItem("TenantName").Value;
                // The bool returned by ProcessJob is not used here; failures are reported through
                // LogError inside ProcessJob.
                ProcessJob(ReleasedJob);
            }
            catch (Exception ex)
            {
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message,new StackTrace(true));
            }
        }

        /// <summary>
        /// Connects as the given user
        /// </summary>
        /// <param name="UserLoginName">Login name</param>
        /// <returns></returns>
        bool Connect(string UserLoginName)
        {
            string ErrorDetails = null;
            string ReturnMessage = null;
            bool ValidSession = false;
            XmlDocument LogonDoc = null;
            StringBuilder strb_ErrorMessage = null;

            try
            {
                strb_ErrorMessage = new StringBuilder();
                // On success ImpersonateUser returns null, sets SessionID through the ref argument
                // and puts an XML logon reply into ReturnMessage. Any other return value counts as
                // a failed connection.
                ErrorDetails = Infrastructure.ImpersonateUser(UserLoginName, TenantName, ImpersonationToken, str_CallerIdentity, ref SessionID, ref ReturnMessage);

                if (ErrorDetails == null)
                {
                    LogonDoc = new XmlDocument();
                    LogonDoc.XmlResolver = null;
                    LogonDoc.LoadXml(ReturnMessage);
                    // The user id is taken from the first USERID element anywhere in the reply.
                    // The header is updated only when that element exists, so a reply without it
                    // leaves the previous header in place.
                    if (LogonDoc.SelectSingleNode("//USERID") != null)
                    {
                        UserID = Convert.ToUInt64(LogonDoc.SelectSingleNode("//USERID").InnerText);
                        // Writing the new session into the shared header makes the following
                        // DAMWSObj calls run as the impersonated user.
                        SetALServiceHeaderValue(SessionID, UserID, TenantName, Language);
                    }
                    else
                    {
                        // Adds to the shared dictionary without clearing it. An earlier
                        // USERLOGINNAME entry makes Add throw, and the catch then returns false.
                        strdict_AdditionalInfo.Add("USERLOGINNAME", UserLoginName);
                        strb_ErrorMessage.AppendFormat("Failed to connect as : {0}", UserLoginName);
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FAILEDTOCONNECT", strb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                        return false;
                    }
                }
                else
                {
                    strdict_AdditionalInfo.Add("USERLOGINNAME", UserLoginName);
                    strb_ErrorMessage.AppendFormat("Failed to connect as : {0}", UserLoginName);
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FAILEDTOCONNECT", strb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions, including bad XML or a non-numeric USERID, are written to the NTFS
                // log and reported as a failed connection.
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Processees the given Cataloging Job
        /// </summary>
        /// <param name="JobNode">XML node for the catalog job</param>
        /// <returns></returns>
        bool ProcessJob(XmlNode JobNode)
        {
            string ErrorDetails = null;
            ulong RetryCount = 0;
            XmlNode RetryCountElement = null;
            StringBuilder strb_ErrorMessage = null;
            string TypeOfJob = null;
            string JobName = null;
            string strEmailAddress = null;
            string msg = null;
            string sSubject = null;
            bool isJobCancelled;
            string msgforProc = null;
            Welbeza.Services.WindowsService.CatalogerHelper.SendNotification sendNotificationObj;

            try
            {
                strb_ErrorMessage = new StringBuilder();
                JobName = JobNode.SelectSingleNode("JOBNAME").InnerText;
                IsProcessingComplete = false;

                // An existing count is incremented and written back, so a job that has run three
                // times goes from "3" to "4". The change is saved by UpdateCatalogJob below.
                if (JobNode.SelectSingleNode("RETRYCOUNT") != null && JobNode.SelectSingleNode("RETRYCOUNT").InnerText.Length > 0)
                {
                    RetryCountElement = JobNode.SelectSingleNode("RETRYCOUNT");
                    RetryCount = Convert.ToUInt64(RetryCountElement.InnerText);
                    RetryCount++;
                    RetryCountElement.InnerText = RetryCount.ToString();
                }
                else
                {
                    // On a job's first run (no RETRYCOUNT, or an empty one) the count starts at "0" and is
                    // not incremented. The in-progress check then sees the element on the next pass.
                    RetryCountElement = JobNode.SelectSingleNode("RETRYCOUNT") ?? JobNode.OwnerDocument.CreateElement("RETRYCOUNT");
                    RetryCountElement.InnerText = "0";
                    JobNode.AppendChild(RetryCountElement);
                }

                // The status change and the new retry count both reach the server in the same
                // UpdateCatalogJob call.
                JobNode.SelectSingleNode("STATUS").InnerText = "In-Progress";				
				// Both creator login and user id must be present. Otherwise the error is logged
				// and processing continues with whatever LoginName and UserID the fields already
				// hold.
				if (JobNode.SelectSingleNode("CATALOGJOB_CREATOR/USER/LOGINNAME") != null && JobNode.SelectSingleNode("CATALOGJOB_CREATOR/USER/USERID") != null)
                {
                    UserID = Convert.ToUInt64(JobNode.SelectSingleNode("CATALOGJOB_CREATOR/USER/USERID").InnerText);
                    LoginName = JobNode.SelectSingleNode("CATALOGJOB_CREATOR/USER/LOGINNAME").InnerText;

					// Remove the node post the Username is retrieved.
					// Assumptions: CATALOGJOB_CREATOR is the only node that will have Username/Password
					JobNode.RemoveChild(JobNode.SelectSingleNode("CATALOGJOB_CREATOR"));
                }
                else
                {
                    strb_ErrorMessage.Remove(0, strb_ErrorMessage.Length);
                    strb_ErrorMessage.Append("Job creator not found");
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_JOBCREATORNOTFOUND", strb_ErrorMessage.ToString(), null, null, ErrorType.ERROR);
                }

                // The job is saved before any plugin or asset work, and a failed save stops
                // processing here. The finally block still runs.
                if (!UpdateCatalogJob(JobNode))
                {
                    return false;
                }

                // Populate CatalogerContext object
                CatalogerContextObj.SessionInformationObj.LoginName = this.LoginName;
                CatalogerContextObj.SessionInformationObj.SessionID = this.SessionID;
                CatalogerContextObj.SessionInformationObj.UserID = this.UserID;
                CatalogerContextObj.SessionInformationObj.TenantName = this.TenantName;
                CatalogerContextObj.JobInformationObj.JobNode = JobNode;
    
                // TYPEOFJOB is read from the context's job node after this plugin call, so it
                // reflects whatever node the context holds at that point.
                InvokePlugin("JOBPROCESSINGSTART", CatalogerContextObj);

                if (CatalogerContextObj.JobInformationObj.JobNode.SelectSingleNode("TYPEOFJOB") != null)
                {
                    TypeOfJob = CatalogerContextObj.JobInformationObj.JobNode.SelectSingleNode("TYPEOFJOB").InnerText;
                }
                else
                {
                    // A job without TYPEOFJOB is treated as a cataloging job.
                    TypeOfJob = "CATALOGING";
                }

                TypeOfJob.ToUpper();

                // The asset list is processed only when ProcessAssetInfoFile succeeds. The method
                // returns true either way, because the result of the asset work is reported
                // through the completion flags and LogError.
                if (ProcessAssetInfoFile(CatalogerContextObj.JobInformationObj.JobNode))
                {
                    InvokePlugin("BEFOREASSETLISTPROCESSING", CatalogerContextObj);
                    ProcessDigitalAssetList(CatalogerContextObj.JobInformationObj.JobNode);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The shared dictionary is cleared first so that adding EXCEPTIONMESSAGE cannot
                // clash with a key left by an earlier call.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                strb_ErrorMessage.Remove(0, strb_ErrorMessage.Length);
                strb_ErrorMessage.AppendFormat("Exception thrown in ProcessJob : Message : {0}", ex.Message);

                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PROCESSJOBFAILED", strb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);
                
                // An exception counts as a finished, failed job, so the finally block runs the end
                // plugin and the on-error notification.
                IsProcessingComplete = true;
                isJobSuccessed = false;
                return false;
            }
            finally
            {
                try
                {
                    // COPY jobs, compared case-insensitively, skip the end plugins, cleanup and
                    // notification.
                    if (TypeOfJob.ToUpper() != "COPY")
                    {
                        sSubject = "";
                        msg = "";
                        isJobCancelled = false;
                        if (IsProcessingComplete)
                        {
                            if (isJobSuccessed)
                            {
                                InvokePlugin("JOBPROCESSINGEND", CatalogerContextObj);
                                try
                                {
                                    string strCleanUpRequired;

                                    // A job folder under the shared network folder
                                    // (case-insensitive prefix match) is deleted only when the
                                    // SharedNetworkFolder_Cleanup_Required setting is "YES" in any
                                    // case. Folders anywhere else are always deleted.
                                    if (!string.IsNullOrEmpty(NetworkFolderPath) && JobPath.StartsWith(NetworkFolderPath, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        strCleanUpRequired = ConfigurationManager.AppSettings["SharedNetworkFolder_Cleanup_Required"];
                                        
                                        // Perform the Job CleanUp operation only if cleanup field contains "YES", 
                                        if (!string.IsNullOrEmpty(strCleanUpRequired) && strCleanUpRequired.ToUpper() == "YES")
                                            NTFSJobCleanUp();
                                    }
                                    else
                                        NTFSJobCleanUp();
                                }
                                catch (Exception exp)
                                {
                                    // A cleanup failure is logged as an exception, but it does not
                                    // change the job's success flag or stop the notification
                                    // below.
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", exp.Message);

                                    strb_ErrorMessage.Remove(0, strb_ErrorMessage.Length);
                                    strb_ErrorMessage.AppendFormat("Exception thrown during Job clean up. Message : {0}", exp.Message);

                                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_JOBCLEANUPFAILED", strb_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);
                                }
                            }

                            if (!isJobSuccessed)
                            {
                                isJobCancelled = true;
                                InvokePlugin("JOBPROCESSINGEND", CatalogerContextObj);
                            }

                            // && binds tighter than ||, so mail goes out when the setting is
                            // ALWAYS, or when it is ONERROR and the job failed. With ONERROR and a
                            // successful job, no mail is sent.
                            if (this.UserNotificationPref.SendMailSettings.ToString().CompareTo("ALWAYS") == 0 ||
                                this.UserNotificationPref.SendMailSettings.ToString().CompareTo("ONERROR") == 0 &&
                                isJobCancelled != false)
                            {
                                if (!string.IsNullOrEmpty(this.UserNotificationPref.SendMailTo))
                                {
                                    sendNotificationObj = new Welbeza.Services.WindowsService.CatalogerHelper.SendNotification();
                                    sendNotificationObj.SenderName = this.SenderName;
                                    sendNotificationObj.SenderEmail = this.SenderEmail;
                                    sendNotificationObj.TenantName = this.TenantName;
                                    sSubject = JobName;
                                    msg = JobName;

                                    strEmailAddress = this.UserNotificationPref.SendMailTo.ToString();

                                    // StampNotification returns null or empty on success. Any
                                    // other string is treated as error XML and passed to LogError
                                    // as the inner error.
                                    msgforProc = sendNotificationObj.StampNotification(this.SenderID, sSubject, msg, strEmailAddress, JobName, isJobCancelled);

                                    if (!string.IsNullOrEmpty(msgforProc))
                                    {
                                        strb_ErrorMessage.Append("Error in stamping notification");
                                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_STAMPNOTIFICATIONFAILED", strb_ErrorMessage.ToString(), msgforProc, null, ErrorType.ERROR);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the finally block are only written to the NTFS log, so they
                    // never replace the method's return value.
                    Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                }
            }
        }

        /// <summary>
        /// Cleans up the job after the job has been completed
        /// </summary>
        void NTFSJobCleanUp()
        {
            string ErrorMessage = null;
            StringBuilder strb_AdditionalInfo = new StringBuilder(200);

            // The positional arguments fill the placeholders as follows: {0} is the managed thread
            // id, {1} through {4} are the session attributes, {5} is the job id and {6} is JobPath
            // after TrimAndReplaceSpecialChars.
            strb_AdditionalInfo.AppendFormat(
                @"<ADDITIONALINFO UserID='{1}' SessionID='{2}' Language='{3}' TenantName='{4}'>
                                                    <THREADID>{0}</THREADID>
                                                    <METHODNAME>Cataloger.CatalogJobProcessor.NTFSJobCleanUp()</METHODNAME>    
                                                    <CATALOGJOBID>{5}</CATALOGJOBID>                                           
                                                    <JOBPATH>{6}</JOBPATH>    
                                              </ADDITIONALINFO>",

                    Thread.CurrentThread.ManagedThreadId.ToString(), // for thread id
                    UserID, SessionID, Language, TenantName,
                    CatalogJobID, Welbeza.ALCommon.TrimAndReplaceSpecialChars(JobPath));

            // The job folder at JobPath is removed through Infrastructure.DeleteFolder under the
            // current session, with the XML built above passed along as additional info.
            Infrastructure.DeleteFolder(JobPath, true, UserID, SessionID, Language, TenantName, strb_AdditionalInfo.ToString());
        }

        /// <summary>
        /// Update the catalog job which is passed to the webservice
        /// </summary>
        /// <param name="JobNode"></param>
        /// <returns></returns>
        bool UpdateCatalogJob(XmlNode JobNode)
        {
            bool IsSessionValid = false;
            string strError = null;
            try
            {
                // Connect uses the LoginName field, so callers must set it before calling this
                // method. ProcessJob does so before its save.
                if (SessionID == 0)
                {
                    if (!Connect(LoginName))
                    {
                         return false;
                    }
                }
                else
                {
                    // An existing session is checked with the server first, and a new one is
                    // opened only when it is reported invalid.
                    strError = Infrastructure.IsSessionValid(UserID, SessionID, Language, TenantName, ref IsSessionValid);
                    if (!IsSessionValid)
                    {
                        if (!Connect(LoginName))
                        {
                             return false;                            
                        }
                    }
                }

                // The whole job node, including any changed status and retry count, is sent as
                // XML. A null return means the update succeeded.
                strError = DAMWSObj.UpdateCatalogJob(JobNode.OuterXml);
                if (strError != null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Logs the passed in Error description through the web service
        /// </summary>
        /// <param name="ErrorCode"></param>
        /// <param name="ErrorMessage"></param>
        /// <param name="InnerError"></param>
        /// <param name="strdict_AdditionalInfo">Collection of additional details (can be null)</param>
        /// <param name="ErrorTypeValue"></param>
        /// <returns></returns>
        string LogError(string ErrorCode, string ErrorMessage, string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue)
        {
            string strError = null;
            XmlNode RootNode = null;
            XmlNode ApplicationNode = null;
            XmlNode MessageNode = null;
            string errDescription = null;
            XmlNode ErrorDetailsNode = null;
            XmlNode ErrorNode = null;
            XmlDocument ErrorDetails = null;
            XmlNode AdditionalinfoNode = null;
            XmlNode dictNode = null;
            XmlNode n_ErroCodeNode = null;

            // Reset first so that a failed call does not leave the id of an earlier logged error
            // in place.
            LoggedERRORID = null;

            try
            {
                // Inner error text must be well-formed XML or LoadXml throws and the catch returns
                // its message. A document whose root is not ERRORCOLLECTION is wrapped, so
                // <ERROR>x</ERROR> becomes <ERRORCOLLECTION><ERROR>x</ERROR></ERRORCOLLECTION>.
                if (InnerError != null)
                {
                    ErrorDetails = new XmlDocument();
                    ErrorDetails.XmlResolver = null;
                    ErrorDetails.LoadXml(InnerError);
                    if (ErrorDetails.SelectSingleNode("ERRORCOLLECTION") == null)
                    {
                        XmlNode xn = ErrorDetails.CreateElement("ERRORCOLLECTION");
                        xn.InnerXml = InnerError;
                        InnerError = xn.OuterXml;
                    }
                }
                else
                {
                    InnerError = string.Empty;
                }

                // On the first call the full structure is built: JOBERROR holding APPLICATIONNAME,
                // ERRORTYPE, ERRORMESSAGE/ERROR (ERRORCODE, MESSAGE, ERRORDETAILS, ADDITIONALINFO)
                // and CATALOGJOB_JOBERROR. Later calls overwrite these nodes in place.
                if (ErrorXMLDoc == null)
                {
                    ErrorXMLDoc = new XmlDocument();

                    RootNode = ErrorXMLDoc.CreateElement("JOBERROR");
                    ApplicationNode = ErrorXMLDoc.CreateElement("APPLICATIONNAME");
                    ApplicationNode.InnerText = "Cataloger";
                    RootNode.AppendChild(ApplicationNode);

                    ApplicationNode = ErrorXMLDoc.CreateElement("ERRORTYPE");
                    if (ErrorTypeValue == ErrorType.ERROR)
                    {
                        ApplicationNode.InnerText = "ERROR";
                    }
                    else
                    {
                        ApplicationNode.InnerText = "EXCEPTION";
                    }
                    RootNode.AppendChild(ApplicationNode);

                    ApplicationNode = ErrorXMLDoc.CreateElement("ERRORMESSAGE");

                    ErrorNode = ErrorXMLDoc.CreateElement("ERROR");

                    MessageNode = ErrorXMLDoc.CreateElement("MESSAGE");

                    n_ErroCodeNode = ErrorXMLDoc.CreateElement("ERRORCODE");
                    // An empty or null code leaves ERRORCODE as an empty element on the first
                    // build.
                    if (!string.IsNullOrEmpty(ErrorCode))
                    {
                        n_ErroCodeNode.InnerText = ErrorCode;
                    }

                    ErrorNode.AppendChild(n_ErroCodeNode);

                    MessageNode.InnerText = ErrorMessage;
                    ErrorNode.AppendChild(MessageNode);

                    if (InnerError != null)
                    {
                        ErrorDetailsNode = ErrorXMLDoc.CreateElement("ERRORDETAILS");
                        // InnerError is at least an empty string by this point, so ERRORDETAILS is
                        // always created, and later calls can rely on finding it.
                        ErrorDetailsNode.InnerXml = InnerError;

                        ErrorNode.AppendChild(ErrorDetailsNode);
                    }
                    if (strdict_AdditionalInfo != null)
                    {
                        AdditionalinfoNode = ErrorXMLDoc.CreateElement("ADDITIONALINFO");

                        strdict_AdditionalInfo.GetEnumerator();

                        foreach (DictionaryEntry entry in strdict_AdditionalInfo)
                        {
                            // StringDictionary stores keys in lower case, so ToUpper restores
                            // names such as DIGITALASSETFILENAMELIST. Each key must be a valid XML
                            // element name, or CreateElement throws.
                            dictNode = ErrorXMLDoc.CreateElement(entry.Key.ToString().ToUpper());

                            if (entry.Value != null)
                            {
                                // Values are set through InnerXml, which parses them as markup, so
                                // the processed text must form a valid XML fragment.
                                dictNode.InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(entry.Value.ToString());
                            }
                            AdditionalinfoNode.AppendChild(dictNode);
                        }

                        ErrorNode.AppendChild(AdditionalinfoNode);
                    }

                    ApplicationNode.AppendChild(ErrorNode);

                    RootNode.AppendChild(ApplicationNode);


                    // Ties the error record to the current job: the element carries the job id and
                    // is marked as a relation to its parent.
                    ApplicationNode = ErrorXMLDoc.CreateElement("CATALOGJOB_JOBERROR");
                    ((XmlElement)ApplicationNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)ApplicationNode).SetAttribute("PARENTID", "TRUE");

                    ApplicationNode.InnerText = this.CatalogJobID;
                    RootNode.AppendChild(ApplicationNode);

                    ErrorXMLDoc.AppendChild(RootNode);
                }
                else
                {
                    if (ErrorTypeValue == ErrorType.ERROR)
                    {
                        ErrorXMLDoc.SelectSingleNode("//ERRORTYPE").InnerText = "ERROR";
                    }
                    else
                    {
                        ErrorXMLDoc.SelectSingleNode("//ERRORTYPE").InnerText = "EXCEPTION";
                    }

                    // Additional info is rebuilt from scratch on each call. The old children are
                    // removed, or the element is created if a previous call dropped it, so entries
                    // from an earlier error never carry over.
                    if (strdict_AdditionalInfo != null)
                    {
                        AdditionalinfoNode = ErrorXMLDoc.SelectSingleNode("//ADDITIONALINFO");

                        if (AdditionalinfoNode == null)
                        {
                            ErrorNode = ErrorXMLDoc.SelectSingleNode("//ERROR");
                            AdditionalinfoNode = ErrorXMLDoc.CreateElement("ADDITIONALINFO");
                            ErrorNode.AppendChild(AdditionalinfoNode);
                        }
                        else
                        {
                            AdditionalinfoNode.RemoveAll();
                        }

                        strdict_AdditionalInfo.GetEnumerator();

                        foreach (DictionaryEntry entry in strdict_AdditionalInfo)
                        {
                            dictNode = ErrorXMLDoc.CreateElement(entry.Key.ToString().ToUpper());

                            if (entry.Value != null)
                            {
                                dictNode.InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(entry.Value.ToString());
                            }
                            AdditionalinfoNode.AppendChild(dictNode);
                        }
                    }
                    else
                    {
                        // Without new additional info the old ADDITIONALINFO element is removed
                        // completely, not left holding the previous error's values.
                        AdditionalinfoNode = ErrorXMLDoc.SelectSingleNode("//ADDITIONALINFO");
                        if (AdditionalinfoNode != null)
                        {
                            ErrorNode = ErrorXMLDoc.SelectSingleNode("//ERROR");
                            ErrorNode.RemoveChild(AdditionalinfoNode);
                        }
                    }

                    // A null code keeps the previous error's code, while an empty string clears
                    // it. For example, LogError("A",…) followed by LogError(null,…) still sends
                    // code A.
                    if (ErrorCode != null)
                    {
                        ErrorXMLDoc.SelectSingleNode("//ERRORCODE").InnerText = ErrorCode;
                    }

                    ErrorXMLDoc.SelectSingleNode("//MESSAGE").InnerText = ErrorMessage;
                    ErrorXMLDoc.SelectSingleNode("//ERRORDETAILS").InnerXml = InnerError;

                    ErrorXMLDoc.SelectSingleNode("//CATALOGJOB_JOBERROR").InnerText = CatalogJobID;
                }

                errDescription = ErrorXMLDoc.InnerXml;
                // The document is sent by reference. On success the service returns null or empty
                // and puts its reply into errDescription, from which the ERRORID value is taken.
                strError = DAMWSObj.LogError(ref errDescription);

                if (string.IsNullOrEmpty(strError) && !string.IsNullOrEmpty(errDescription))
                {
                    LoggedERRORID = Welbeza.ALCommon.GetInnerValue(ref errDescription, "<ERRORID>", "</ERRORID>");
                }
                return strError;
            }
            catch (Exception exp)
            {
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(exp.Message, new StackTrace(true));
                // Failures here go only to the NTFS log. The exception message is returned in
                // place of the web service's error string, so callers see a non-null result.
                return exp.Message;
            }
        }

        /// <summary>
        /// Copies the session values into the shared header object that DAMWSObj sends with each
        /// call. It returns null on success and logs then rethrows on failure.
        /// </summary>
        private string SetALServiceHeaderValue(ulong SessionID, ulong UserID, string TenantName, string Language)
        {
            try
            {
                RequestHeader.SessionID = SessionID;
                RequestHeader.UserID = UserID;
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = Language;
                return null;
            }
            catch (Exception ex)
            {
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                throw ex;
            }
        }

    }
}
