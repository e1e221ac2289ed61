/*
 * Hosts a Windows service whose constructor registers an event-log source and builds a Cataloger.
 * OnStart launches the Cataloger's worker thread, and OnStop only raises its IsStopped flag. The
 * worker signs in with fixed system credentials, then fetches per-tenant file-watcher settings and
 * all file formats through the web service proxy. It keeps each cataloging tenant's settings in a
 * hashtable. It then loops on an MSMQ queue, and both a received message and a read timeout lead
 * to a JobProcessor run on a joined thread that shares those settings. Every failure is written to
 * the event log, after which the service is asked to stop.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.ServiceProcess;
using System.Configuration;
using System.Threading;
using Welbeza;
using Welbeza.WebServices.ALDAMWS;
using Welbeza.Services.WindowsService.CatalogerHelper;
using Welbeza.Services.WindowsService.CatalogJobProcessor;
using System.Reflection;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Welbeza.Services.WindowsService.CatalogerService
{
    using CatalogerHelper = Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper;

    public class CatalogerService : ServiceBase
    {
        private Cataloger CatalogerObj;
        private EventLog EventLogObj;
        private StringBuilder ErrorMessage;
        /// <summary>
        /// Name of the event log the source must belong to; the constructor moves the source here
        /// if it is registered under a different log.
        /// </summary>
        private string strLogType;
        /// <summary>
        /// "." is the EventLog notation for the local machine.
        /// </summary>
        private string strMachine;
        private string strSource;
        private string LogName;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because it sets ServiceName, which becomes the event
        /// source name and is also handed to the Cataloger.
        /// </summary>
        public CatalogerService()
        {
            try
            {
                ErrorMessage = new StringBuilder();
                InitializeComponent();

                strLogType = "SAS MOM";
                strMachine = ".";
                strSource = this.ServiceName;
                // An existing source bound to a different log (compared case-insensitively) is
                // deleted and recreated under strLogType, because a source can belong to only one
                // log at a time.
                if (EventLog.SourceExists(strSource) == true)
                {
                    LogName = EventLog.LogNameFromSourceName(strSource, strMachine);
                    if (String.Compare(LogName, strLogType, true) != 0)
                    {
                        EventLog.DeleteEventSource(strSource);
                        EventLog.CreateEventSource(strSource, strLogType);
                    }
                }
                else
                {
                    EventLog.CreateEventSource(strSource, strLogType);
                }

                EventLogObj = new EventLog(strLogType, strMachine, strSource);
                CatalogerObj = new Cataloger();
                // Cataloger needs ServiceName (for its ServiceControllerObj) and EventLogObj set
                // before OnStart calls Start.
                CatalogerObj.ServiceName = this.ServiceName;
                CatalogerObj.EventLogObj = EventLogObj;
            }
            catch (Exception Ex)
            {
                ErrorMessage.Remove(0, ErrorMessage.Length);
                ErrorMessage.AppendFormat("Exception thrown by Cataloger service. Message : {0}.", Ex.Message);
                // If the failure happened before EventLogObj was created, the message goes to
                // Trace instead; in both cases the service then asks to stop.
                if (EventLogObj != null)
                    EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                else
                    Trace.TraceError(ErrorMessage.ToString());
                this.Stop();
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Start returns once the worker thread is launched, so OnStart does not block on
                // the queue loop; only failures in creating or starting that thread reach this
                // catch.
                CatalogerObj.Start();
            }
            catch (Exception Ex)
            {
                ErrorMessage.Remove(0, ErrorMessage.Length);
                ErrorMessage.AppendFormat("Exception thrown by cataloger service. Message : {0}.", Ex.Message);
                EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                this.Stop();
            }
        }

        protected override void OnStop()
        {
            // The worker loop tests this flag only at the top of each pass, so it exits after the
            // current queue wait and any running job have finished.
            CatalogerObj.IsStopped = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// CanShutdown lets the service receive system shutdown notifications; ServiceName matches
        /// the name the installer registers and the name passed to CatalogerHelper.Restart.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "SAS MOM Cataloger Service";
        }
    }

    /// <summary>
    /// Owns the web service proxy and its request header and runs the queue loop on its own thread;
    /// the host must set the public ServiceName and EventLogObj fields before calling Start.
    /// </summary>
    public class Cataloger
    {
        #region ~ Private Members ~

        /// <summary>
        /// User ID placed in the request header for the system session.
        /// </summary>
        private const ulong SystemUserID = 111111122211111;
        /// <summary>
        /// These two values are encrypted with ALCommon.Encrypt each time the worker starts, before
        /// being passed to SystemConnect.
        /// </summary>
        private const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        private const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";

        private ulong SessionID;

        public string ServiceName;

        /// <summary>
        /// Encrypted system user name
        /// </summary>
        private string EncryptedSystemUserName;

        /// <summary>
        /// encrypted system user password
        /// </summary>
        private string EncryptedSystemUserPwd;

        /// <summary>
        /// Variable to hold internal impersonation token
        /// </summary>
        private string ImpersonationToken;

        /// <summary>
        /// Web service proxy whose URL and header are set in the constructor;
        /// SetALServiceHeaderValue later rewrites the header.
        /// </summary>
        private ALDAMWS DAMWSObj;

        /// <summary>
        /// The one header object sent with proxy calls; changing its fields changes what every
        /// later call sends.
        /// </summary>
        private ALServiceHeader RequestHeader;

        /// <summary>
        /// Written by CatalogerService.OnStop on the service thread and read by the worker loop as
        /// its exit condition.
        /// </summary>
        public bool IsStopped;

        /// <summary>
        /// Settings for one tenant in fixed positions; a new collection is built per tenant so each
        /// hashtable entry keeps its own, and the check after tenant parsing reuses this field as a
        /// cursor.
        /// </summary>
        StringCollection TenantSettings;

        /// <summary>
        /// Created in Start from ServiceName; each failure path in ProcessReadyJobs calls its Stop.
        /// </summary>
        ServiceControllerStandIn.ServiceController ServiceControllerObj;

        public EventLog EventLogObj;
        /// <summary>
        /// Filled from the EnableTraceLogs app setting when the worker begins.
        /// </summary>
        public string EnableTraceLog;


        #endregion ~ Private Members ~

        #region ~ Public Methods

        /// <summary>
        /// Starts a thread named MainThread that runs ProcessReadyJobs until stop or failure;
        /// exceptions raised while setting it up are rethrown to OnStart, which logs them.
        /// </summary>
        public void Start()
        {
            try
            {
                Thread ThreadStart;
                ServiceControllerObj = new ServiceControllerStandIn.ServiceController(ServiceName);
                ThreadStart = new Thread(new ThreadStart(ProcessReadyJobs));
                ThreadStart.Name = "MainThread";          
                ThreadStart.Start();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        #endregion ~ Public Methods

        #region ~ Private Methods ~

        /// <summary>
        /// The unhandled-exception handler is attached for the whole AppDomain, so it also sees
        /// exceptions on the worker and job processor threads; the proxy URL is read from the
        /// DAMWSURL app setting.
        /// </summary>
        public Cataloger()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            RequestHeader = new ALServiceHeader();

            DAMWSObj = new ALDAMWS();     // Tenant Specific Web services
            DAMWSObj.ALServiceHeaderValue = RequestHeader;

            // Access Configuration file to get the DAM web service URL
            DAMWSObj.Url = ConfigurationManager.AppSettings["DAMWSURL"];
        }

        // Logging for exceptions of UnHandled types and Restart Service
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs whether the runtime is terminating and the full exception text with a stack
            // trace, then asks CatalogerHelper to restart the service under its registered name.
            string sLogContent = "Is terminating: " + e.IsTerminating;
            sLogContent += Environment.NewLine + "Stack Trace: " + e.ExceptionObject.ToString();
            CatalogerHelper.WriteLogToNTFS(sLogContent, new StackTrace(true));
            sLogContent = "Restarting Cataloger Service... ";
            CatalogerHelper.WriteLogToNTFS(sLogContent, null);
            CatalogerHelper.Restart("SAS MOM Cataloger Service");
        }

        /// <summary>
        /// Web service calls here return null on success and an error string on failure; apart from
        /// queue read timeouts, each failure or exception ends with an event log error,
        /// ServiceControllerObj.Stop and a return, with no retry.
        /// </summary>
        private void ProcessReadyJobs()
        {
            Hashtable TenantHash;

            //Variables for populating all the tenants
            string ReturnValue;
            XmlDocument TenantsDOM;
            string TenantNamesXml;
            XmlNodeList TenantNodeList;
            string strCatalogMountPoint;
            string strTenantName;

            //Variables for creating job processor and thread
            JobProcessor JobProcessorObj;
            Thread ProcessorThread;

            //Variable to hold the file formats xml from the DAM web service
            XmlDocument PluginDOM;

            //Variable to retrieve ThreadTimeOut value of the tenant
            string strThreadTimeOut;

            //Variable to create reader object for the plugin run file
            XPathDocument Reader = null;

            //Variable for populating all the files from dam web service
            string strAllFiles;

            //Variables for the tenant wise XMP facet configuration
            bool bIsXMPSupportedForAnyTenant = false;
            string TenantwiseXMPFacetConfigXML;
            XPathDocument TenantwiseXMPFacetConfigXmlDOM = null;

            //Variable to hold the lookup id of the message received from the queue
            string LookupId = null;

            //Wait period in minutes, used after the first read timeout on the queue
            int WaitOnQueueInMinutes = 60;

            //Initialize TimeSpan variables with default values, which wait on the queue for a job for 10 seconds
            int intHours = 0;
            // These feed the receive timeout: 0 h 0 min 10 s for the first wait, then 0 h
            // WaitOnQueueInMinutes min 0 s after the first read timeout, and they are not reset
            // afterwards.
            int intMinutes = 0;
            int intSeconds = 10;

            //Variable to hold the web services installation directory
            string strMachineName;

            //Variable to build the error messages
            StringBuilder ErrorMessage = null;
            try
            {
                EnableTraceLog = ConfigurationManager.AppSettings["EnableTraceLogs"];
                CatalogerHelper.WriteTraceLogs("Service Started...", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                TenantHash = new Hashtable();
                PluginDOM = new XmlDocument();
                ErrorMessage = new StringBuilder();
                // SystemConnect fills ImpersonationToken through its ref parameter.
                EncryptedSystemUserName = ALCommon.Encrypt(SystemUserName);
                EncryptedSystemUserPwd = ALCommon.Encrypt(SystemUserPwd);

                //System Connect
                ReturnValue = Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);

                // A null return from SystemConnect means the sign-in succeeded.
                if (ReturnValue == null)
                {
                    //Get tenant information
                    SetALServiceHeaderValue(SessionID, SystemUserID, "Welbeza", "English");
                    // The header is first set to the system user, a fixed tenant name and English,
                    // so this call runs under the system session.
                    ReturnValue = DAMWSObj.GetAllFileWatcherMountPoints(out TenantNamesXml);
                    if (ReturnValue != null)
                    {
                        ErrorMessage.Remove(0, ErrorMessage.Length);
                        ErrorMessage.Append("Failed to retrive FileWatcher mount points.");
                        EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                        ServiceControllerObj.Stop();
                        return;
                    }
                    CatalogerHelper.WriteTraceLogs("FileWatcher Mountpoints for all the tenants were obtained.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                    TenantsDOM = new XmlDocument();
                    TenantsDOM.LoadXml(TenantNamesXml);
                    // The // path picks FILEWATCHER elements at any depth of the returned XML.
                    TenantNodeList = TenantsDOM.SelectNodes("//FILEWATCHER");  // Get the FILEWATCHER for all the tenants.
                    foreach (XmlNode Tenant in TenantNodeList)
                    {
                        // Only CATALOGER entries are used, compared case-insensitively through
                        // ToUpper. An entry without APPLICATION (a tenant with a network folder but
                        // no CATALOGER section) is skipped.
                        if (Tenant.SelectSingleNode("APPLICATION") != null && Tenant.SelectSingleNode("APPLICATION").InnerText.ToUpper() == "CATALOGER")  // Get the FILEWATCHER for CATALOGER APLICATION only.
                        {
                            TenantSettings = new StringCollection();
                            // A CATALOGER entry without TENANTNAME makes SelectSingleNode return
                            // null, so InnerText throws and the outer catch stops the service.
                            strTenantName = Tenant.SelectSingleNode("TENANTNAME").InnerText;
                            CatalogerHelper.WriteTraceLogs("Start: Retriving Tenant settings for Tenant(" + strTenantName + ").", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                            // The registry value is read once per tenant: a null or empty value,
                            // or "1", selects MOUNTPOINT, and any other value selects
                            // SECONDARYCATALOGERMOUNTPOINT; a tenant lacking the chosen element is
                            // skipped.
                            string PrimaryCataloger = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "IsPrimaryCataloger");
                            if (string.IsNullOrEmpty(PrimaryCataloger) || PrimaryCataloger == "1")
                            {
                                if (Tenant.SelectSingleNode("MOUNTPOINT") == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    strCatalogMountPoint = Tenant.SelectSingleNode("MOUNTPOINT").InnerText;
                                }
                            }
                            else
                            {
                                if (Tenant.SelectSingleNode("SECONDARYCATALOGERMOUNTPOINT") == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    strCatalogMountPoint = Tenant.SelectSingleNode("SECONDARYCATALOGERMOUNTPOINT").InnerText;
                                }
                            }

                            // A mount point element that is present but empty leaves the tenant
                            // out of TenantHash, so every stored entry has a non-empty index 0.
                            if (!String.IsNullOrEmpty(strCatalogMountPoint))
                            {
                                #region Populate TenantSettings
                                // Index 0 is the mount point, and the Adds below put versioning,
                                // thread timeout, web services machine, cataloging preferences,
                                // XMP support and network folder path at indexes 1 to 6; code
                                // reading by index depends on this order.
                                TenantSettings.Add(strCatalogMountPoint);

                                string strEnableVersioning;
                                // A missing element defaults to "TRUE"; the text is stored as
                                // given, without validation.
                                if (Tenant.SelectSingleNode("ENABLEVERSONING") != null)
                                {
                                    strEnableVersioning = Tenant.SelectSingleNode("ENABLEVERSONING").InnerText;
                                }
                                else
                                {
                                    strEnableVersioning = "TRUE";
                                }
                                string strXMPSupport;
                                if (Tenant.SelectSingleNode("XMPSUPPORTREQUIRED") != null)
                                {
                                    strXMPSupport = Tenant.SelectSingleNode("XMPSUPPORTREQUIRED").InnerText;
                                    //if the File Watcher setting of XMPSUPPORTREQUIRED is "YES" then the XMP facet configuration is needed
                                    if (strXMPSupport.ToUpper() == "YES")
                                    {
                                        // Only tenants with a usable mount point reach this, and
                                        // one "yes" in any casing is enough to fetch the XMP facet
                                        // configuration once for all tenants.
                                        bIsXMPSupportedForAnyTenant = true;
                                    }
                                }
                                else
                                {
                                    strXMPSupport = "NO";
                                }


                                if (Tenant.SelectSingleNode("THREADTIMEOUT") != null)
                                {
                                    strThreadTimeOut = Tenant.SelectSingleNode("THREADTIMEOUT").InnerText;
                                }
                                else
                                {
                                    // Default used when the tenant has no THREADTIMEOUT element;
                                    // it is stored as text, the same way configured values are.
                                    strThreadTimeOut = "10000";
                                }

                                //Retrieve the WebServicesInstalled attribute
                                strMachineName = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "WebServicesInstalled");

                                string strCatalogingPreferences;
                                if (Tenant.SelectSingleNode("CATALOGINGPREFERENCES") != null)
                                {
                                    // OuterXml keeps the CATALOGINGPREFERENCES element itself with
                                    // its children, not just its text; an empty string means the
                                    // tenant has none.
                                    strCatalogingPreferences = Tenant.SelectSingleNode("CATALOGINGPREFERENCES").OuterXml;
                                }
                                else
                                {
                                    strCatalogingPreferences = "";
                                }

                                string strNetworkFolderPath = "";
                                if (Tenant.SelectSingleNode("NETWORKFOLDERPATH") != null)
                                {
                                    strNetworkFolderPath = Tenant.SelectSingleNode("NETWORKFOLDERPATH").InnerText;
                                }

                                TenantSettings.Add(strEnableVersioning);
                                TenantSettings.Add(strThreadTimeOut);
                                TenantSettings.Add(strMachineName);
                                TenantSettings.Add(strCatalogingPreferences);
                                TenantSettings.Add(strXMPSupport);
                                TenantSettings.Add(strNetworkFolderPath);

                                // Hashtable.Add throws ArgumentException on a duplicate tenant
                                // name, which reaches the outer catch and stops the service.
                                TenantHash.Add(strTenantName, TenantSettings);
                                #endregion Populate TenantSettings
                                CatalogerHelper.WriteTraceLogs("Completed: Retriving Tenant settings for Tenant(" + strTenantName + ").", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                            }
                        }
                    }  // Completing the Loop with all the Tenants

                    //For checking whether mount point is configured or not for any of the tenant.
                    bool bIsFileWatcherMountPointConfigured = false;

                    //Logic to check whether mount point is configured or not for any of the tenant.
                    foreach (DictionaryEntry TenantHashEntry in TenantHash)
                    {
                        // Because only tenants with a non-empty mount point were added, this finds
                        // a match whenever TenantHash holds any entry.
                        TenantSettings = (StringCollection)TenantHashEntry.Value;

                        if (!String.IsNullOrEmpty(TenantSettings[0]))
                        {
                            bIsFileWatcherMountPointConfigured = true;
                            break;
                        }
                    }

                    //Stop the service if the mount point is not configured for any of the tenant
                    if (!bIsFileWatcherMountPointConfigured)
                    {
                        ErrorMessage.Remove(0, ErrorMessage.Length);
                        ErrorMessage.Append("FileWatcher mount point is not configured for any of the Tenants. Hence the service is stopped.");
                        EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);

                        ServiceControllerObj.Stop();

                        //For end the method
                        return;
                    }

                    if (bIsXMPSupportedForAnyTenant)
                    {
                        // Fetched only when some tenant requires XMP; otherwise
                        // TenantwiseXMPFacetConfigXmlDOM stays null and every JobProcessor
                        // receives null for it.
                        ReturnValue = DAMWSObj.GetTenantwiseXMPFacetConfigXML(out TenantwiseXMPFacetConfigXML);

                        if (ReturnValue != null)
                        {
                            ErrorMessage.Remove(0, ErrorMessage.Length);
                            ErrorMessage.Append("System failed to retrive XMP-Facet mapping XML.");
                            EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                            ServiceControllerObj.Stop();
                            return;
                        }


                        // Parsed once into a read-only XPathDocument that is handed to every later
                        // JobProcessor instance.
                        TenantwiseXMPFacetConfigXmlDOM = new XPathDocument(new StringReader(TenantwiseXMPFacetConfigXML));
                        CatalogerHelper.WriteTraceLogs("Get Tenant wise XML facet configuration completed.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                    }

                    //Load all the file formats in an xml content.
                    ReturnValue = DAMWSObj.GetAllFileFormats(out strAllFiles);

                    //if any of the tenants have specified mount points then only continue the cataloging job
                    if (ReturnValue == null && TenantHash.Count > 0)
                    {
                        // The plugin run file is optional: if it is not found in the Binaries
                        // folder under the installation directory, Reader stays null and
                        // JobProcessor gets null.
                        String PluginRunFileName = (String.Concat(ALCommon.GetInstallationDir(), @"\Binaries\", "CatalogerPlugins.xml"));
                        if (File.Exists(PluginRunFileName))
                        {
                            Reader = new XPathDocument(PluginRunFileName);
                        }

                        // LoadXml throws on malformed format XML, and the outer catch then logs
                        // the error and stops the service.
                        PluginDOM.LoadXml(strAllFiles);

                        #region Wait for MSMQ configurations
                        //Read the queue from the configuration file 
                        string strPath;
                        // A missing or empty CatalogerJobQueue setting stops the service before
                        // any queue is opened.
                        strPath = ConfigurationManager.AppSettings["CatalogerJobQueue"];
                        if (String.IsNullOrEmpty(strPath))
                        {
                            // System cannot retrieve the queue Path from the cataloger service configuration file.
                            ErrorMessage.Remove(0, ErrorMessage.Length);
                            ErrorMessage.Append("Queue path cannot be empty.");
                            EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                            ServiceControllerObj.Stop();
                            return;
                        }

                        // Message Queuing object and Open the queue specified in the path
                        MSMQWrapper MSMQObj = new MSMQWrapper(strPath, QueueAccessMode.Receive);

                        #region Compute WaitOnQueueInMinutes
                        if (ConfigurationManager.AppSettings["WaitOnQueue"] != null)
                        {
                            // Convert.ToInt16 throws on non-numeric text or on values above 32767,
                            // and the outer catch then stops the service; for example, "30" makes
                            // every wait after the first timeout last 30 minutes.
                            WaitOnQueueInMinutes = Convert.ToInt16(ConfigurationManager.AppSettings["WaitOnQueue"]);
                        }
                        #endregion

                        #region Loop: wait for job forever
                        // Each pass makes one receive and at most one JobProcessor run, so job
                        // runs never overlap.
                        while (!IsStopped)  // Service is not stopped
                        {
                            try
                            {
                                CatalogerHelper.WriteTraceLogs("START: Waiting on queue(" + strPath + ").", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);

                                // A wait that ends with no message is handled by the
                                // MSMQReadTimeoutException branch of the catch below; a non-null
                                // return is an error string.
                                ReturnValue = MSMQObj.ReceiveMessage(new System.TimeSpan(intHours, intMinutes, intSeconds), out LookupId);
                                CatalogerHelper.WriteTraceLogs("Completed: Waiting on queue(" + strPath + ") completed as job occured in queue.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                                if (ReturnValue != null)  // Unsuccessful receive
                                {
                                    ErrorMessage.Remove(0, ErrorMessage.Length);
                                    ErrorMessage.Append(ReturnValue);
                                    EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                                    ServiceControllerObj.Stop();
                                    return;
                                }
                                else
                                {
                                    CatalogerHelper.WriteTraceLogs("Start: Deleting all the jobs from the queue.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                                    // The remaining messages are deleted after the first one is
                                    // received, so a single JobProcessor run covers every job
                                    // queued so far.
                                    ReturnValue = MSMQObj.EmptyQueue();

                                    if (ReturnValue != null)  // Unsuccessful delete
                                    {
                                        ErrorMessage.Remove(0, ErrorMessage.Length);
                                        ErrorMessage.Append(ReturnValue);
                                        EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                                        ServiceControllerObj.Stop();
                                        return;
                                    }
                                    CatalogerHelper.WriteTraceLogs("Completed: Deleting all the jobs from the queue.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);

                                    //Process the jobs
                                    JobProcessorObj = new JobProcessor(TenantHash, PluginDOM, Reader, TenantwiseXMPFacetConfigXmlDOM);
                                    // Each JobProcessor gets the same TenantHash, PluginDOM,
                                    // Reader and XMP document, and Join blocks this loop until its
                                    // ProcessReadyJobs returns.
                                    ProcessorThread = new Thread(new ThreadStart(JobProcessorObj.ProcessReadyJobs));
                                    ProcessorThread.Start();
                                    //Just wait till  the thread spawning  is  completed
                                    ProcessorThread.Join();
                                    CatalogerHelper.WriteTraceLogs("Thread invoked for processing job completed.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                                }
                            }
                            catch (Exception ex)
                            {
                                // When there is no job in queue in the given timespan a read timeout occures and you just 
                                // need to respawn another thread because the catalog job refreshing and JobCounter resetting
                                // need to happen
                                if (ex.GetType() == typeof(MSMQReadTimeoutException))
                                {
                                    // The type check is exact, so a subclass of
                                    // MSMQReadTimeoutException goes to the error branch instead; a
                                    // timeout still triggers a full JobProcessor run.
                                    CatalogerHelper.WriteTraceLogs("\"MSMQReadTimeoutException\" exception occured as no job occured in queue in the given timespan.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);
                                    JobProcessorObj = new JobProcessor(TenantHash, PluginDOM, Reader, TenantwiseXMPFacetConfigXmlDOM);
                                    ProcessorThread = new Thread(new ThreadStart(JobProcessorObj.ProcessReadyJobs));

                                    ProcessorThread.Start();
                                    //Just wait till  the thread spawning  is  completed
                                    ProcessorThread.Join();

                                    CatalogerHelper.WriteTraceLogs("Thread invoked for processing job after \"MSMQReadTimeoutException\" was thrown is completed.", null, MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name);

                                    //Subsequently after the first read timeout exception, we wait on the queue for
                                    //the configured number of minutes.
                                    intHours = 0;
                                    // Worked example: with the default of 60, the next receive
                                    // uses TimeSpan(0, 60, 0), which TimeSpan normalizes to one
                                    // hour, whereas the first wait was 10 seconds.
                                    intMinutes = WaitOnQueueInMinutes;
                                    intSeconds = 0;
                                }
                                else
                                {
                                    // Any other exception inside the loop is logged and ends the
                                    // worker.
                                    ErrorMessage.Remove(0, ErrorMessage.Length);
                                    ErrorMessage.AppendFormat("Exception thrown by Cataloger service. Message : {0}.", ex.Message);
                                    EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                                    ServiceControllerObj.Stop();
                                    return;
                                }
                            }
                        }
                        #endregion Loop: wait for job forever
                        #endregion
                    }
                    else
                    {
                        // Reached only when GetAllFileFormats fails, because an empty TenantHash
                        // already stopped the service above.
                        ErrorMessage.Remove(0, ErrorMessage.Length);
                        ErrorMessage.Append("System failed to retrive FileFormats.");
                        EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                        ServiceControllerObj.Stop();
                        return;
                    }
                }
                else
                {
                    // SystemConnect returned an error string, before any tenant data was
                    // requested.
                    ErrorMessage.Remove(0, ErrorMessage.Length);
                    ErrorMessage.Append("System connect failed.");
                    EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                    ServiceControllerObj.Stop();
                    return;
                }
            }
            catch (Exception Ex)
            {
                // Catches exceptions from every setup step, such as malformed tenant or format
                // XML, a missing TENANTNAME, or an unreadable WaitOnQueue value.
                ErrorMessage.Remove(0, ErrorMessage.Length);
                ErrorMessage.AppendFormat("Exception thrown by Cataloger service. Message : {0}.", Ex.Message);
                EventLogObj.WriteEntry(ErrorMessage.ToString(), EventLogEntryType.Error);
                ServiceControllerObj.Stop();
                return;
            }
        }

        /// <summary>
        /// Set the ALServiceHeader 
        /// </summary>
        /// <param name="SessionID">SessionID to be set</param>
        /// <param name="UserID">UserID to be set</param>
        /// <param name="TenantName">TenantName to be set</param>
        /// <param name="Language">Language to be set</param>
        /// <returns>errorstring</returns>
        private string SetALServiceHeaderValue(ulong SessionID, ulong UserID, string TenantName, string Language)
        {
            // The fields are overwritten in place on the shared header, so the new values apply to
            // every later proxy call until they are set again.
            RequestHeader.SessionID = SessionID;
            RequestHeader.UserID = UserID;
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = Language;
            DAMWSObj.ALServiceHeaderValue = RequestHeader;
            // Always null; the one caller ignores the result.
            return null;
        }
        #endregion //Private Methods

    }   // Class
} // Namespace
