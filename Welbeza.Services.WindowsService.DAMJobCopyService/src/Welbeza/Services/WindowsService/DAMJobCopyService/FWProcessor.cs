/*
 * Finds every tenant whose cataloger settings give both an external mount point and a mount point.
 * It watches each external mount point for new AssetInfo files and starts one
 * ProcessFileNotification thread per file. Start runs StartProcessingDAMJobCopy on its own thread,
 * which logs in with the system credentials, fills the shared service headers, and builds a mount
 * point list from each tenant's configuration. It also fetches the unprocessed jobs and restarts,
 * for its tenant, each one found under an Originals folder. Each watcher gets its own FWProcessor
 * whose TenantInfoObj carries that tenant's settings into HandleDirectoryChanges. A failed login
 * or lookup, an exception, or no tenant being set up stops the service through the service
 * controller.
 */
using System;

using System.Text;

using System.IO;

using System.ServiceProcess;

using System.Configuration;

using System.Xml;

using System.Xml.XPath;

using System.Threading;

using System.Diagnostics;



namespace Welbeza.Services.WindowsService.DAMJobCopyService
{
    /// <summary>
    /// This class processes the file watcher operations.
    /// 1) Logins to the Welbeza system with SysAdmin credentials.
    /// 2) Validate the each External mount point folders which is configured into Welbeza.
    /// 3) Attachs file watcher onto the External mount point folders.
    /// </summary>
    public class FWProcessor
    {
        #region Constants
        /// <summary>
        /// Sent as the UserID in both service headers once the system login succeeds.
        /// </summary>
        private const ulong SystemUserID = 111111122211111;
        /// <summary>
        /// The name and password are never sent as they stand: StartProcessingDAMJobCopy encrypts
        /// both with ALCommon.Encrypt before calling SystemConnect.
        /// </summary>
        private const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        private const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";
        #endregion
        #region Properties
        /// <summary>
        /// Handed in by DAMJobCopy. It must be set before Start, which builds the service
        /// controller from it.
        /// </summary>
        public string ServiceName;
        string EncryptedSystemUserName;
        string EncryptedSystemUserPwd;
        /// <summary>
        /// Holds the result of the last service call, where null means success. Each step of
        /// StartProcessingDAMJobCopy checks it before going on.
        /// </summary>
        string ErrorXML;
        /// <summary>
        /// Per-instance tenant settings. For an FWProcessor used as a watcher target,
        /// HandleDirectoryChanges reads the mount point and tenant from here, so each tenant's
        /// events are handled with its own values.
        /// </summary>
        TenantInfo TenantInfoObj;
        /// <summary>
        /// Raised by DAMJobCopy.OnStop.
        /// </summary>
        public bool IsStopped;
        ulong SessionID;
        /// <summary>
        /// Filled in by SystemConnect through its ref parameter.
        /// </summary>
        string ImpersonationToken;
        Welbeza.WebServices.ALDAMWS.ALDAMWS DAMWSObj;
        Welbeza.WebServices.ALInfrastructureWS.InfrastructureService InfraWSObj;

        /// <summary>
        /// Stops this same Windows service from the worker thread when startup processing fails.
        /// </summary>
        ServiceControllerStandIn.ServiceController ServiceControllerObj;
        /// <summary>
        /// Set by DAMJobCopy after construction. Every error path here writes through it, and its
        /// Source is copied into each tenant's ServiceName.
        /// </summary>
        public EventLog EventLogObj;
        /// <summary>
        /// The header objects are kept in fields so SetALServiceHeaderValue can fill them after the
        /// constructor has attached them to the proxies.
        /// </summary>
        Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader InfraWSRequestHeader;
        Welbeza.WebServices.ALDAMWS.ALServiceHeader DAMWSRequestHeader;
        #endregion

        #region Methods
        /// <summary>
        /// Construstor
        /// </summary>
        public FWProcessor()
        {
            // Every FWProcessor builds its own pair of proxies, including the per-tenant and
            // per-job ones made during startup. The URLs come from the appSettings keys DAMWSURL
            // and ALInfrastructureWS.
            DAMWSRequestHeader= new Welbeza.WebServices.ALDAMWS.ALServiceHeader();
            DAMWSObj = new Welbeza.WebServices.ALDAMWS.ALDAMWS();
            DAMWSObj.ALServiceHeaderValue = DAMWSRequestHeader;
            DAMWSObj.Url = ConfigurationManager.AppSettings["DAMWSURL"];
            InfraWSRequestHeader= new Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader();
            InfraWSObj = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();
            InfraWSObj.ALServiceHeaderValue = InfraWSRequestHeader;
            InfraWSObj.Url = ConfigurationManager.AppSettings["ALInfrastructureWS"];
        }

        /// <summary>
        /// File Watcher functionality start or satrting point
        /// </summary>
        public void Start()
        {
            // The startup work runs on a separate thread, so Start (and with it OnStart) returns
            // without waiting for the login, the web-service calls and the folder scan.
            Thread MainThread = new Thread(StartProcessingDAMJobCopy);
            MainThread.Name = "MainThread";
            // Created before the thread starts, because every failure path in
            // StartProcessingDAMJobCopy calls ServiceControllerObj.Stop.
            ServiceControllerObj = new ServiceControllerStandIn.ServiceController(ServiceName);
            MainThread.Start();
        }

        /// <summary>
        /// Logins to the system, validates the External mount point folders and attahcs the file watcher
        /// </summary>
        private void StartProcessingDAMJobCopy()
        {
            string ExternalMountPointXML= null;
            XPathDocument EmpXPathDoc = null;
            XPathNavigator EmpNode = null;
            XPathNodeIterator EmpIterator = null;

            string TenantName = null;
            string MountPoint = null;
            string ExternalMountPoint = null;

            FWProcessor FWProcessorObj = null;

            FileSystemWatcher FileSystemWatcherObj = null;

            StringBuilder ErrorMessage = null;

            // Set only when at least one tenant gets a watcher. If it is still false after the
            // loop, the service is stopped.
            bool ServiceCountCheck = false;
            
            

            XPathDocument PocessedJobsXPathDoc = null;
            string PocessedJobsXML = null;
            XPathNavigator PocessedJobsNode = null;
            XPathNodeIterator PocessedJobsIterator = null;
            StringBuilder OrigPathTemp = null;
            string OrigPath = null;
            StringBuilder TempBuilder = null;
            ProcessFileNotification JobCopyRecovery = null;
            string strNotificationID = null;
            Thread DamJobThread = null;
            
            try
            {
                ErrorMessage = new StringBuilder();
                TempBuilder = new StringBuilder(20);
                OrigPathTemp = new StringBuilder(50);

                //Encrypt system credentials
                EncryptedSystemUserName = Welbeza.ALCommon.Encrypt(SystemUserName);
                EncryptedSystemUserPwd = Welbeza.ALCommon.Encrypt(SystemUserPwd);

                //Login to the Welbeza system
                ErrorXML = Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);

                // SystemConnect returns null on success. Any other value skips all the work below
                // and stops the service.
                if (ErrorXML == null)
                {
                    //Set AL service header values
                    SetALServiceHeaderValue(SessionID, SystemUserID, "Welbeza", "English");

                    //Get all External mount points which is configured into the Welbeza
                    ErrorXML = GetAllExternalMoutPoints(out ExternalMountPointXML);

                    if (ErrorXML == null)
                    {
                        // Fetches the unprocessed jobs for the DAMJOBCOPY key. A failure here is
                        // only logged: watchers are still attached, but no job is restarted
                        // because PocessedJobsNode stays null.
                        ErrorXML = DAMWSObj.GetUnProcessedJobs("DAMJOBCOPY", out PocessedJobsXML);
                        if (ErrorXML == null)
                        {
                            PocessedJobsXPathDoc = new XPathDocument(new StringReader(PocessedJobsXML));
                            PocessedJobsNode = PocessedJobsXPathDoc.CreateNavigator();
                        }
                        else
                        {
                            ErrorMessage.Remove(0, ErrorMessage.Length);
                            ErrorMessage.Append("Failed to retrieve unprocessed jobs. ErrorXML: " + ErrorXML);
                            EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                        }
                        // The XML has the shape GetAllExternalMoutPoints builds: one
                        // EXTERNALMOUNTPOINT element per tenant under a single
                        // EXTERNALMOUNTPOINTCOLLECTION root.
                        EmpXPathDoc = new XPathDocument(new StringReader(ExternalMountPointXML));
                        EmpNode = EmpXPathDoc.CreateNavigator();
                        //Get collection of External mount point nodes
                        EmpIterator = EmpNode.Select("EXTERNALMOUNTPOINTCOLLECTION/EXTERNALMOUNTPOINT");

                        //Validate the External mount point folders which is configured into the Welbeza
                        //Create Mount point directories if not exists
                        while (EmpIterator.MoveNext())
                        {
                            // EmpNode now points at the current tenant's entry. TENANTNAME and
                            // APPLICATION must be present, or reading Value throws into the outer
                            // catch.
                            EmpNode = EmpIterator.Current;

                            if (EmpNode.SelectSingleNode("APPLICATION").Value.ToUpper()== "CATALOGER")
                            {
                                TenantName = EmpNode.SelectSingleNode("TENANTNAME").Value;

                                //Get External mount point
                                if (EmpNode.SelectSingleNode("EXTERNALCATALOGERMOUNTPOINT") != null)
                                {
                                    // A tenant with a missing or empty external mount point is
                                    // skipped without any log entry.
                                    ExternalMountPoint = EmpNode.SelectSingleNode("EXTERNALCATALOGERMOUNTPOINT").Value;
                                    if (!string.IsNullOrEmpty(ExternalMountPoint))
                                    {
                                        //Create Mount point directories if not exists
                                        ErrorXML = CreateExternalMountPoint(ExternalMountPoint);
                                        // CreateExternalMountPoint returns null or throws. A throw
                                        // leaves the loop through the outer catch, which stops the
                                        // service for all tenants.
                                        if (ErrorXML == null)
                                        {
                                            //Get Mount point
                                            if (EmpNode.SelectSingleNode("MOUNTPOINT") != null)
                                            {
                                                // An empty MOUNTPOINT skips the tenant silently. An
                                                // absent MOUNTPOINT node instead logs an error and
                                                // stops the whole service in the else branch below.
                                                MountPoint = EmpNode.SelectSingleNode("MOUNTPOINT").Value;
                                                if (!string.IsNullOrEmpty(MountPoint))
                                                {
                                                    ServiceCountCheck = true;
                                                    FileSystemWatcherObj = new FileSystemWatcher();
                                                    // Each tenant gets a new FWProcessor that serves
                                                    // only as the holder of that tenant's settings for
                                                    // its watcher.
                                                    FWProcessorObj = new FWProcessor();
                                                    FWProcessorObj.TenantInfoObj.ExternalMountPoint = ExternalMountPoint;
                                                    FWProcessorObj.TenantInfoObj.MountPoint = MountPoint;
                                                    FWProcessorObj.TenantInfoObj.TenantName = TenantName;
                                                    FWProcessorObj.TenantInfoObj.ServiceName = EventLogObj.Source;
                                                    // The retry count and interval are copied as
                                                    // strings, and only when their nodes exist.
                                                    if (EmpNode.SelectSingleNode("ASSETINFORETRYCOUNT") != null)
                                                    {
                                                        FWProcessorObj.TenantInfoObj.AssetInfoRetryCount = EmpNode.SelectSingleNode("ASSETINFORETRYCOUNT").Value;
                                                    }
                                                    if (EmpNode.SelectSingleNode("ASSETINFORETRYINTERVAL") != null)
                                                    {
                                                        FWProcessorObj.TenantInfoObj.AssetInfoRetryInterval = EmpNode.SelectSingleNode("ASSETINFORETRYINTERVAL").Value;
                                                    }
                                                    // The watcher is attached before the tenant's
                                                    // unprocessed jobs are restarted, so AssetInfo files
                                                    // that appear during recovery still raise events.
                                                    MonitorFileSystem(FileSystemWatcherObj, FWProcessorObj);

                                                    if (PocessedJobsNode != null)
                                                    {
                                                        TempBuilder.Remove(0, TempBuilder.Length);
                                                        // Matches @TenantName case-insensitively. translate
                                                        // maps A-Z to a-z and the result is compared with
                                                        // the lowercased tenant name, so tenant TenantA
                                                        // gives tenanta, which matches an attribute of
                                                        // TENANTA or TenantA.
                                                        TempBuilder.AppendFormat("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION[translate(@TenantName, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='{0}']", TenantName.ToLower());
                                                        PocessedJobsIterator = PocessedJobsNode.Select(TempBuilder.ToString());
                                                        while (PocessedJobsIterator.MoveNext())
                                                        {
                                                            OrigPathTemp.Remove(0, OrigPathTemp.Length);
                                                            // NOTIFICATIONID and ORIGINALPATH must be present on
                                                            // each notification, or Value throws and the outer
                                                            // catch stops the service.
                                                            strNotificationID = PocessedJobsIterator.Current.SelectSingleNode("NOTIFICATIONID").Value;
                                                            OrigPath = PocessedJobsIterator.Current.SelectSingleNode("ORIGINALPATH").Value;
                                                            // Only jobs whose original path contains Originals,
                                                            // in any case, are restarted.
                                                            if (!string.IsNullOrEmpty(OrigPath) && OrigPath.IndexOf("Originals", StringComparison.CurrentCultureIgnoreCase) >= 0)
                                                            {

                                                                // A fresh FWProcessor is made per job to hold the
                                                                // tenant settings. Reassigning the variable leaves
                                                                // the watcher above bound to the earlier instance.
                                                                FWProcessorObj = new FWProcessor();
                                                                // The AssetInfo path is the original path cut at its
                                                                // last Originals, with AssetInfo appended. For
                                                                // example, X:\Jobs\J1\Originals\a.tif gives
                                                                // X:\Jobs\J1\AssetInfo.
                                                                OrigPathTemp.AppendFormat("{0}AssetInfo", OrigPath.Substring(0, OrigPath.LastIndexOf("Originals", StringComparison.CurrentCultureIgnoreCase)));
                                                                FWProcessorObj.TenantInfoObj.ExternalMountPoint = ExternalMountPoint;
                                                                FWProcessorObj.TenantInfoObj.MountPoint = MountPoint;
                                                                FWProcessorObj.TenantInfoObj.TenantName = TenantName;
                                                                FWProcessorObj.TenantInfoObj.ServiceName = EventLogObj.Source;
                                                                if (EmpNode.SelectSingleNode("ASSETINFORETRYCOUNT") != null)
                                                                {
                                                                    FWProcessorObj.TenantInfoObj.AssetInfoRetryCount = EmpNode.SelectSingleNode("ASSETINFORETRYCOUNT").Value;
                                                                }
                                                                if (EmpNode.SelectSingleNode("ASSETINFORETRYINTERVAL") != null)
                                                                {
                                                                    FWProcessorObj.TenantInfoObj.AssetInfoRetryInterval = EmpNode.SelectSingleNode("ASSETINFORETRYINTERVAL").Value;
                                                                }

                                                                // Recovered jobs pass the notification id along,
                                                                // unlike files from the watcher. Each job runs on
                                                                // its own thread, and nothing here waits for it.
                                                                JobCopyRecovery = new ProcessFileNotification(FWProcessorObj.TenantInfoObj, OrigPathTemp.ToString(), strNotificationID);
                                                                DamJobThread = new Thread(JobCopyRecovery.ProcessNewJob);
                                                                DamJobThread.Start();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ErrorMessage.Remove(0, ErrorMessage.Length);
                                                ErrorMessage.AppendFormat("FileWatcher mount point not specified for {0}.", TenantName);
                                                EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                                                // Stopping through the service controller makes the
                                                // service manager run DAMJobCopy.OnStop. The return
                                                // skips any remaining tenants, while watchers and
                                                // threads already started for earlier tenants are
                                                // left running.
                                                ServiceControllerObj.Stop();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!ServiceCountCheck)
                        {
                            ErrorMessage.Remove(0, ErrorMessage.Length);
                            ErrorMessage.Append("None of the Tenant has External Mount Point or File Watcher Mount point configured. Hence stopping the service.");
                            EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                            ServiceControllerObj.Stop();
                            return;
                        }
                    }
                    else
                    {
                        ErrorMessage.Remove(0, ErrorMessage.Length);
                        ErrorMessage.Append("Failed to retrieve External mount points.");
                        EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                        ServiceControllerObj.Stop();
                        return;
                    }
                }
                else
                {
                    ErrorMessage.Remove(0, ErrorMessage.Length);
                    ErrorMessage.Append("System connect failed.");
                    EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                    ServiceControllerObj.Stop();
                    return;
                }
            }
            catch (Exception Error)
            {
                // Any exception from the steps above is logged with its message only, and the
                // service is stopped. This covers CreateExternalMountPoint, MonitorFileSystem and
                // XML parsing.
                ErrorMessage.Remove(0, ErrorMessage.Length);
                ErrorMessage.AppendFormat("Exception thrown by DAMJobCopy. Message : {0}.", Error.Message);
                EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                ServiceControllerObj.Stop();
            }
        }

        /// <summary>
        /// Creates the External mount point folders.
        /// </summary>
        private string CreateExternalMountPoint(string ExternalMountPoint)
        {
            try
            {
                // Directory.CreateDirectory also creates missing parent folders, so a nested path
                // is built in one call. Null is returned whether the folder existed or was
                // created; errors come out as exceptions.
                if (Directory.Exists(ExternalMountPoint))
                {
                    return null;
                }

                Directory.CreateDirectory(ExternalMountPoint);
            }
            catch (Exception Error)
            {
                throw Error;
            }
            return null;
        }

        /// <summary>
        /// Attaches the file waher on the External mount point folders.
        /// </summary>
        private void MonitorFileSystem(FileSystemWatcher FileSystemWatcherObj, FWProcessor FWProcessorObj)
        {
            try
            {
                // The watcher covers the whole tree under the external mount point. Filter passes
                // file names starting with AssetInfo, and HandleDirectoryChanges narrows that
                // further.
                FileSystemWatcherObj.Path = FWProcessorObj.TenantInfoObj.ExternalMountPoint;
                FileSystemWatcherObj.EnableRaisingEvents = true;
                FileSystemWatcherObj.IncludeSubdirectories = true;
                FileSystemWatcherObj.Filter = "AssetInfo*";
                // The handler belongs to FWProcessorObj, not to this instance, which is what gives
                // each watcher its own tenant settings.
                FileSystemWatcherObj.Created += new FileSystemEventHandler(FWProcessorObj.HandleDirectoryChanges);
            }
            catch (Exception Error)
            {
                throw Error;
            }
        }

        /// <summary>
        /// Starts processing of a newly created asset info file.
        /// </summary>
        protected void HandleDirectoryChanges(object sender, FileSystemEventArgs EventArgs)
        {
            ProcessFileNotification JobCopyRecovery = null;
            Thread DamJobThread = null;
            try
            {
                    // Name is the path relative to the watched folder, and only names ending in
                    // AssetInfo or AssetInfo.hqx pass, in any case. Job1\AssetInfo passes, while
                    // Job1\AssetInfo.txt gets through the watcher filter but is dropped here.
                    if (EventArgs.Name.EndsWith("AssetInfo", StringComparison.OrdinalIgnoreCase) || EventArgs.Name.EndsWith("AssetInfo.hqx", StringComparison.OrdinalIgnoreCase))
                    {
                        if (EventArgs.ChangeType == System.IO.WatcherChangeTypes.Created)
                        {
                            // The path below the mount point is taken apart at '\' (Mono's watcher gives '/'), after the mount point as ValidateJobPath ends it
                            JobCopyRecovery = new ProcessFileNotification(TenantInfoObj, TenantInfoObj.ExternalMountPoint + (TenantInfoObj.ExternalMountPoint.EndsWith("\\") ? "" : "\\") + EventArgs.Name.Replace('/', '\\'));
                            // Each new file gets its own thread so the watcher's event handler
                            // returns at once. These threads are not tracked or joined.
                            DamJobThread = new Thread(JobCopyRecovery.ProcessNewJob);
                            DamJobThread.Start();
                        }
                    }
                }
            catch (Exception Error)
            {
                throw Error;
            }
        }

        /// <summary>
        /// Set AL Service header names
        /// </summary>
        private string SetALServiceHeaderValue(ulong SessionID, ulong UserID, string TenantName, string Language)
        {
            try
            {

              
                   // Both headers get the same session, user, tenant and language, so the DAM and
                   // infrastructure calls run under one identity. The method returns null or
                   // throws.
                   DAMWSRequestHeader.SessionID = SessionID;
                    DAMWSRequestHeader.UserID = UserID;
                    DAMWSRequestHeader.TenantName = TenantName;
                    DAMWSRequestHeader.Language = Language;
                    InfraWSRequestHeader.SessionID = SessionID;
                    InfraWSRequestHeader.UserID = UserID;
                    InfraWSRequestHeader.TenantName = TenantName;
                    InfraWSRequestHeader.Language = Language;
                
                return null;
            }
            catch (Exception Error)
            {
                throw Error;
            }
        }

        /// <summary>
        /// Gets all configured External mount points into the system
        /// </summary>
        /// <param name="ExternalMountPointXML">External mount point collection XML</param>
        private string GetAllExternalMoutPoints(out string ExternalMountPointXML)
        {
            string Result = null;
            string TenantList = null;
            string TenantName = null;

            XmlDocument XmlDocumentObj = null;
            XmlNode ExternalMountPointCollectionNode = null;
            XmlNode ConfigurationNode = null;
            XmlNode ExternalMountPointNode = null;
            XmlNode TempNode = null;
            XPathDocument xPathDoc = null;
            XPathNavigator xNav = null;
            XPathNodeIterator xTntList = null;

            // The out value stays null unless GetAllTenants succeeds and lists at least one
            // tenant. The method itself returns null.
            ExternalMountPointXML = null;

            XmlDocumentObj = new XmlDocument();
            // GetAllTenants fills TenantList by ref and returns an error string, where null or
            // empty means success.
            Result = InfraWSObj.GetAllTenants(ref TenantList);

            if (string.IsNullOrEmpty(Result))
            {
                //Get all tenants
                xPathDoc = new XPathDocument(new StringReader(TenantList));
                xNav = xPathDoc.CreateNavigator();
                // Each tenant's name is read from the Name attribute of its TenantList/Tenant
                // element.
                xTntList = xNav.Select("TenantList/Tenant");
                // With no tenants, the collection element is never created and the out value stays
                // null.
                if (xTntList.Count > 0)
                {
                    ExternalMountPointCollectionNode = XmlDocumentObj.CreateElement("EXTERNALMOUNTPOINTCOLLECTION");
                }

                while (xTntList.MoveNext())
                {
                    TenantName = xTntList.Current.GetAttribute("Name", "");
                    // Load replaces the document's content with this tenant's configuration file.
                    // The collection and its entries were created by this document but never added
                    // to its tree, so they survive each Load.
                    XmlDocumentObj.Load(ALCommon.GetTenantXMLPath(TenantName));
                    ExternalMountPointNode = XmlDocumentObj.CreateElement("EXTERNALMOUNTPOINT");
                    TempNode = XmlDocumentObj.CreateElement("TENANTNAME");
                    TempNode.InnerText = TenantName;
                    ExternalMountPointNode.AppendChild(TempNode);


                    // Every entry is tagged CATALOGER, the only application
                    // StartProcessingDAMJobCopy handles.
                    TempNode = XmlDocumentObj.CreateElement("APPLICATION");
                    TempNode.InnerText = "CATALOGER";
                    ExternalMountPointNode.AppendChild(TempNode);




                    // A tenant with no CONFIGURATION/CATALOGER section gets only TENANTNAME and
                    // APPLICATION, so the caller skips it at the EXTERNALCATALOGERMOUNTPOINT
                    // check.
                    ConfigurationNode = XmlDocumentObj.SelectSingleNode("CONFIGURATION/CATALOGER");

                    //External mount point
                    if (ConfigurationNode != null)
                    {
                        TempNode = XmlDocumentObj.CreateElement("EXTERNALCATALOGERMOUNTPOINT");
                        if (ConfigurationNode.SelectSingleNode("EXTERNALCATALOGERMOUNTPOINT") != null)
                        {
                            TempNode.InnerText = ConfigurationNode.SelectSingleNode("EXTERNALCATALOGERMOUNTPOINT").InnerText;
                        }
                        else
                        {
                            // A missing setting becomes an empty element, which the caller treats
                            // the same as not configured.
                            TempNode.InnerText = "";
                        }
                        ExternalMountPointNode.AppendChild(TempNode);

                        //Mount point
                        TempNode = XmlDocumentObj.CreateElement("MOUNTPOINT");
                        if (ConfigurationNode.SelectSingleNode("MOUNTPOINT") != null)
                        {
                            TempNode.InnerText = ConfigurationNode.SelectSingleNode("MOUNTPOINT").InnerText;
                        }
                        else
                        {
                            TempNode.InnerText = "";
                        }
                        ExternalMountPointNode.AppendChild(TempNode);

                        //Asset info retry count
                        TempNode = XmlDocumentObj.CreateElement("ASSETINFORETRYCOUNT");
                        // ASSETINFORETRYCOUNT and ASSETINFORETRYINTERVAL must exist in the
                        // CATALOGER section, unlike the two mount points. Otherwise InnerText
                        // throws, and the exception reaches StartProcessingDAMJobCopy's catch.
                        TempNode.InnerText = ConfigurationNode.SelectSingleNode("ASSETINFORETRYCOUNT").InnerText;
                        ExternalMountPointNode.AppendChild(TempNode);

                        //Asset info retry interval
                        TempNode = XmlDocumentObj.CreateElement("ASSETINFORETRYINTERVAL");
                        TempNode.InnerText = ConfigurationNode.SelectSingleNode("ASSETINFORETRYINTERVAL").InnerText;
                        ExternalMountPointNode.AppendChild(TempNode);
                    }
                    if (ExternalMountPointNode != null)
                    {
                        ExternalMountPointCollectionNode.AppendChild(ExternalMountPointNode);
                    }
                }

                if (xTntList.Count > 0)
                {
                    // OuterXml serialises the collection element with all the tenant entries
                    // appended in the loop.
                    ExternalMountPointXML = ExternalMountPointCollectionNode.OuterXml;
                }
                else
                {
                    ExternalMountPointXML = null;
                }
            }

            return null;
        }
        #endregion
    }
}
