/*
 * Creates, updates, deletes and runs DAM job records. Each request is wrapped as ENTITY operations
 * in an OperationQueue, serialized to XML and executed through OMInterface, and failures are
 * gathered in an ALEngineError collector whose XML is returned, with null meaning success. A job
 * is run by ProcessJobHelper, either on the calling thread through ProcessJob or on a new thread
 * that CreateAndProcessJob starts under the caller's Windows identity. ProcessJobHelper reads the
 * job and its asset process, marks it In-Progress, moves the listed rendition files into an INPUT
 * folder under the job's working folder, adds session and job details to the job's input XML, and
 * sends it to a MediaRequestRouter; when errors were collected it sets the job status to Error.
 * The fields ErrorXML, ALEngineErrorObj, SearchObj and the queue objects are reassigned by each
 * call, so the background run gets its own DAMJob instance. WriteLog appends trace entries for
 * each stage to a per-tenant log file.
 */
#region USING DIRECTIVES

using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Configuration;
using System.IO;
using System.Diagnostics;

using Welbeza.Services;
using Welbeza.Framework;
using Welbeza.Services.Engines.DirectoryEngine;
using System.Xml.Xsl;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Engine whose inherited SessionID, UserID, Language and TenantName identify the caller in
    /// every lower-layer call made below: OMInterface, SearchHelper, CommonFunctions,
    /// DirectoryOperations and MediaRequestRouter.
    /// </summary>
    public class DAMJob : ALBaseEngine
    {
        #region PRIVATE VARIABLE DECLARATIONS

        /// <summary>
        /// Holds the operations for one lower-layer call; each public method replaces it before
        /// building its request.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        /// <summary>
        /// Executor rebuilt on every call from the inherited user, language and tenant.
        /// </summary>
        private OMInterface OMIObj = null;
        /// <summary>
        /// Shared slot for the last lower-layer error; every method overwrites it, so its value
        /// only means something right after the call that set it.
        /// </summary>
        private string ErrorXML;
        /// <summary>
        /// Passed by reference to OMInterface.Execute; after a successful CreateJob it holds the
        /// execution result that processReturnXML parses.
        /// </summary>
        private String OperationXML = null;
        /// <summary>
        /// Error collector. ProcessJob and CreateAndProcessJob do not create one themselves; they
        /// append to the one that CreateJob or ProcessJobHelper created earlier in the same call
        /// chain.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        /// <summary>
        /// Reassigned for each search ProcessJobHelper makes: first the job lookup, then the
        /// rendition lookup.
        /// </summary>
        private SearchHelper SearchObj = null;

        /// <summary>
        /// Extra key/value pairs handed to LogError; ProcessJobHelper recreates it at the start of
        /// each run and fills it with the exception message in its catch block.
        /// </summary>
        StringDictionary strdict_AdditionalInfo;

        #endregion

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Only passes the caller identity to the base class; all fields stay null until a method
        /// runs.
        /// </summary>
        public DAMJob(UInt64 SessionID, UInt64 UserID, String Language, string TenantName)
            : base(SessionID, UserID, Language, TenantName)
        {

        }

        /// <summary>
        /// Function to insert a Job into the DAM Data Model.
        /// </summary>
        /// <param name="DAMJobxml">XML containing the job definition</param>
        /// <returns>null if Successful, else error from the lower layer</returns>
        public String CreateJob(ref String DAMJobXML)
        {
            // Stays null on success; set only on an error path.
            String strErrorXml = null;

            try
            {
                // A new collector for each call, so errors recorded by an earlier call on this
                // instance are not returned again.
                ALEngineErrorObj = new ALEngineError();
                // Constructed with false here, while UpdateJob and DeleteJob pass true.
                QMQueueObj = new OperationQueue(false);
                // One ENTITY/CREATEDATA operation carries the entire job definition as its
                // INPUTXML parameter.
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", DAMJobXML);
                QMQueueObj.AddOperation(OperObj);

                // The queue is serialized once all operations are added; later changes to OperObj
                // would not be included.
                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                // Execute reads the queue XML by reference and may rewrite it; a non-null return
                // is treated as failure.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    // The lower layer's error XML is nested under the job-creation error code, so
                    // the caller receives both.
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONFAILED", this.GetType().ToString(), "CreateJob", null, ErrorXML);

                    strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXml;
                }
                // On success the caller's ref string is replaced with the CREATEDATA result;
                // CreateAndProcessJob reads the new DAMJOBID from this.
                DAMJobXML = CommonFunctions.processReturnXML(OperationXML, "CREATEDATA");
            }
            catch (Exception exception)
            {
                // The exception is formatted and written to the tenant's trace, then also added to
                // the collector, so it reaches both the log and the caller.
                strErrorXml = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strErrorXml);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONFAILED", this.GetType().ToString(), "CreateJob", exception, null);

                strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXml;
            }

            // Null tells callers that the job was created and DAMJobXML now holds the stored
            // record.
            return null;
        }

        /// <summary>
        /// Function to insert a Job into the DAM Data Model and process it.
        /// </summary>
        /// <param name="DAMJobxml">XML containing the job definition</param>
        /// <returns>null if Successful, else error from the lower layer</returns>
        public String CreateAndProcessJob(ref String DAMJobXML)
        {
            // Only filled on the exception path; the normal return at the end comes from the
            // collector.
            String str_ErrorXml = null;

            XPathDocument xpathdoc = null;
            XPathNavigator xpathnav = null;
            String str_DAMJobID = null;

            ParameterizedThreadStart processJobThread;
            Thread threadProcessJob;

            try
            {
                // CreateJob both inserts the job and rewrites DAMJobXML with the stored record,
                // which is why the ID can be read from the same string next.
                ErrorXML = CreateJob(ref DAMJobXML);

                if (ErrorXML == null)
                {
                    // The XPath DAMJOB/DAMJOBID is relative to the document root, so the
                    // CreateDATA result must have DAMJOB as its root element; a missing node makes
                    // .Value throw and the catch block handles it.
                    xpathdoc = new XPathDocument(new StringReader(DAMJobXML));
                    xpathnav = xpathdoc.CreateNavigator();
                    str_DAMJobID = xpathnav.SelectSingleNode("DAMJOB/DAMJOBID").Value;

                    // The identity is captured on the calling thread, so the worker thread can
                    // impersonate the same Windows account.
                    ProcessJobInput ProcessJob = new ProcessJobInput();
                    ProcessJob.JobID = str_DAMJobID;
                    ProcessJob.User = WindowsIdentity.GetCurrent();

                    // A separate DAMJob instance runs the job, so the worker's writes to ErrorXML,
                    // ALEngineErrorObj and SearchObj never touch the fields of this instance while
                    // it returns.
                    DAMJob jobProcessor = new DAMJob(SessionID, UserID, Language, TenantName);
                    processJobThread = new ParameterizedThreadStart(jobProcessor.ProcessJob_Thread);
                    threadProcessJob = new Thread(processJobThread);
                    // Start returns at once; the job's outcome is not reported to this caller,
                    // only logged by the worker and stored as the job's status.
                    threadProcessJob.Start(ProcessJob);
                }

                // Reached only when CreateJob failed, in which case ALEngineErrorObj is the
                // collector CreateJob left behind and already holds the creation error.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONANDPROCESSINGFAILED", this.GetType().ToString(), "CreateAndProcessJob", null, ErrorXML);
                }
            }
            catch (Exception exception)
            {
                str_ErrorXml = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, str_ErrorXml);
                // The exception is logged to the trace and appended under the creation error code.
                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBCREATIONFAILED", this.GetType().ToString(), "CreateAndProcessJob", exception, null);

                str_ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return str_ErrorXml;
            }

            // Returns the collector's XML instead of null; ProcessJobHelper's finally block treats
            // a non-null ErrorCollectionXML as meaning errors were recorded, the same convention
            // used here.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Function to update a Job which is already in the DAM Data Model.
        /// </summary>
        /// <param name="DAMJobxml">XML containing the job definition</param>
        /// <returns>null if Successful, else error from the lower layer.</returns>
        public String UpdateJob(String DAMJobXML)
        {
            // Stays null on success.
            String strErrorXml = null;

            try
            {
                // New collector for each update; ProcessJobHelper depends on this, because calling
                // UpdateJob swaps its collector for this one.
                ALEngineErrorObj = new ALEngineError();
                // Constructed with true, unlike CreateJob which passes false.
                QMQueueObj = new OperationQueue(true);
                // UPDATEDATA sends the whole job XML; ProcessJobHelper uses this to commit the
                // STATUS and JOBPATH changes it makes to the loaded record.
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", DAMJobXML);
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    // The lower-layer error is nested under the update error code.
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_UPDATEJOBFAILED", this.GetType().ToString(), "UpdateJob", null, ErrorXML);

                    strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXml;
                }
            }
            catch (Exception exception)
            {
                strErrorXml = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strErrorXml);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_UPDATEJOBFAILED", this.GetType().ToString(), "UpdateJob", exception, null);

                strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXml;
            }

            // Null means the update went through.
            return null;
        }

        /// <summary>
        /// Function to delete a List of Jobs from the DAM Data Model.
        /// </summary>
        /// <param name="DAMJobIDListXML">XML containing the list job id(s) to be deleted</param>
        /// <returns>null if Successful, else error from the lower layer.</returns>
        public String DeleteJob(String DAMJobIDListXML)
        {
            // Stays null on success.
            String strErrorXml = null;
            XmlDocument DAMJobXDocObj = null;
            XmlNodeList DAMJobXNL = null;
            String DAMJobID = null;

            try
            {
                // New collector for this call.
                ALEngineErrorObj = new ALEngineError();
                QMQueueObj = new OperationQueue(true);

                DAMJobXDocObj = new XmlDocument();
                // The input must be well-formed XML with a DAMJOBCOLLECTION root; otherwise
                // LoadXml throws and the catch block returns the error.
                DAMJobXDocObj.LoadXml(DAMJobIDListXML);
                // Example: a collection with two DAMJOB entries whose DAMJOBID values are 5 and 9
                // produces two DELETE operations, with ENTITYID 5 and 9, in one queue sent by one
                // Execute call.
                DAMJobXNL = DAMJobXDocObj.SelectNodes("DAMJOBCOLLECTION/DAMJOB/DAMJOBID");

                foreach (XmlNode DAMJobXN in DAMJobXNL)
                {
                    // A new Operation for each ID, each carrying its own ENTITYID and the fixed
                    // ENTITYTYPENAME DAMJOB.
                    OperObj = new Operation("ENTITY", "DELETE");
                    DAMJobID = DAMJobXN.InnerText;
                    OperObj.AddParameter("ENTITYID", DAMJobID);
                    OperObj.AddParameter("ENTITYTYPENAME", "DAMJOB");
                    QMQueueObj.AddOperation(OperObj);
                }

                // With an empty ID list the queue holds no operations but is still serialized and
                // executed.
                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    // One error covers the whole batch; no per-ID result is returned.
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_DELETEJOBFAILED", this.GetType().ToString(), "DeleteJob", null, ErrorXML);

                    strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorXml;
                }
            }
            catch (Exception exception)
            {
                strErrorXml = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strErrorXml);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_DELETEJOBFAILED", this.GetType().ToString(), "DeleteJob", exception, null);

                strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXml;
            }

            return null;
        }

        /// <summary>
        /// Function to Process a Job based on the DamJobID.
        /// </summary>
        /// <param name="JobID">The DAM Job ID of the job to be processed.</param>
        /// <returns>null if Successful, else error from the lower layer.</returns>
        public String ProcessJob(UInt64 JobID)
        {
            // Null unless processing reported an error or threw.
            String strErrorXml = null;

            try
            {
                // Runs on the calling thread. ProcessJobHelper creates its own ALEngineErrorObj
                // and returns that collector's XML, so the wrapper error below is appended to a
                // collector that already holds the detailed errors and also carries them as inner
                // XML.
                ErrorXML = ProcessJobHelper(JobID);

                if (ErrorXML != null)
                {
                    // The job-level code PROCESSJOBFAILED is added on top of whatever the helper
                    // recorded.
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSJOBFAILED", this.GetType().ToString(), "ProcessJob", null, ErrorXML);

                    strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }

            }
            catch (Exception exception)
            {
                // Exceptions thrown by the helper itself are caught inside it, so this path covers
                // failures outside the helper's own try block.
                strErrorXml = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strErrorXml);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSJOBFAILED", this.GetType().ToString(), "ProcessJob", exception, null);

                strErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorXml;
            }

            // Null when the helper returned null.
            return strErrorXml;
        }

        /// <summary>
        /// Entry point for the worker thread started by CreateAndProcessJob; the argument must be a
        /// ProcessJobInput carrying the job ID as a string and the Windows identity to run under.
        /// </summary>
        private void ProcessJob_Thread(Object ProcessJob)
        {
            String strJobId = null;
            String strErrorXml = null;
            WindowsIdentity user = null;
            WindowsImpersonationContext impersonatedUser = null;

            try
            {
                //Retrieve Job id from ProcessJob object.
                ProcessJobInput pji = (ProcessJobInput)ProcessJob;
                // The ID is kept as a string here and converted only when it is passed to the
                // helper.
                strJobId = pji.JobID;
                user = pji.User;

                //Impersonate User
                impersonatedUser = user.Impersonate();

                // The helper's result is stored only in ErrorXML; failures are recorded through
                // the helper's LogError calls and the job's Error status, since no caller waits on
                // this thread.
                ErrorXML = ProcessJobHelper(Convert.ToUInt64(strJobId));
            }
            catch (Exception exception)
            {
                strErrorXml = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strErrorXml);
                // Failures outside the helper, such as a wrong argument type or a job ID that
                // Convert.ToUInt64 cannot parse, are stored as a job error record against the ID.
                LogError("DAMENGINE_DAMJOB_PROCESSJOB_THREADFAILED", strJobId.ToString(), strErrorXml, null, null, ErrorType.ERROR);
            }
            finally
            {
                // Restores the thread's own identity whether processing succeeded or threw.
                impersonatedUser.Undo();
            }
        }

        /// <summary>
        /// Runs one job end to end and returns the error-collection XML. The stages are: read the
        /// job and its asset process, mark it In-Progress, gather rendition files into the job's
        /// INPUT folder, build the input envelope, and send it to the media processor. Early
        /// returns stop at the first failing stage, and the finally block marks the job Error
        /// whenever the collector holds errors and the job record was loaded.
        /// </summary>
        private String ProcessJobHelper(UInt64 JobID)
        {
            XmlDocument xdocDAMJobWithAssetProcess = null;
            XmlNode xnDAMJob = null;
            String DAMJob = null;

            XmlDocument xInPutDAMJob = null;
            XmlNodeList xNLInPutDAMJob = null;
            StringBuilder sbAssetRenditionID = null;
            string seperator = null;
            String InPutDAMJob = null;

            String AssetRenditionXML = null;
            XmlDocument AssetRenditionXDoc = null;
            XmlNodeList AssetRenditionXNL = null;
            StringBuilder sbFilePath = null;
            StringBuilder sbSourceFilePath = null;
            string str_PluginDir = null;

            StringBuilder sbPluginDllName = new StringBuilder();
            StringBuilder sbPluginDllPath = new StringBuilder();

            string strAssetRenditionID = null;
            string strAssetRendition = null;
            string strDAMAssetRendition = null;
            string strTempFileLocation = null;
            string str_ProcessName = null;
            string strAssetType = null;
            string strFileFormat = null;
            string str_Blocking = null;
            string InPutXml = null;
            string strDownLoadFileName = null;

            XmlNode xnAssetRenditionID = null;
            XmlNode domAttrib = null;

            XmlNode xnDigitalAssetId = null;
            XmlNode xnAsset = null;
            XmlNode xnDownLoadFileName = null;
            XmlNode xnAssetRenditionNode = null;
            XmlNode xGenericElement = null;
            XmlNode xRootElement = null;
            XmlNode xGenericDAMJobElement = null;

            int iCountAssetName = 0;
            Hashtable htAssetName_Count = null;

            CommonFunctions cfObj = null;

            DirectoryOperations DOObj = null;

            string DAMJobConfigureXML = null;
            ArrayList alDigitalAssetId = null;
            XmlNodeList xNLDigitalAssetId;

            StringBuilder sbParameterName = null;

            bool DoBlockingCall;
            bool UseMediaServer = false;
            string XMPDataRequired = null;
            string MediaProcessorConfigFile = null;

            try
            {
                // Fresh collector for this run; ProcessJob appends to it after the helper returns.
                ALEngineErrorObj = new ALEngineError();

                //******************************************    ADD COMPONENT TO DAMJOB                    ******************************************
                WriteLog(TenantName, "DAMEngine", JobID.ToString(),
                        SessionID.ToString(), "ProcessJobHelper Method Start. JobID: " + JobID.ToString()); 

                // sbFilePath is reused later for the INPUT folder and then for each destination
                // file path.
                sbAssetRenditionID = new StringBuilder();
                sbFilePath = new StringBuilder();
                sbSourceFilePath = new StringBuilder();
                sbPluginDllName = new StringBuilder();

                // Recreated on every run so the catch block has an empty dictionary to fill.
                strdict_AdditionalInfo = new StringDictionary();

                sbParameterName = new StringBuilder();
                Process p = new Process();

                //Preparing the DAMJob Directory
                htAssetName_Count = new Hashtable();

                // The working folder is DefaultPath from app settings plus Plugins and the job ID:
                // DefaultPath D:\Data and job 42 give D:\Data\Plugins\42. If the setting is
                // absent, ToString throws and the catch block handles it.
                str_PluginDir = ConfigurationManager.AppSettings["DefaultPath"].ToString();
                sbFilePath.AppendFormat("{0}\\Plugins\\{1}", str_PluginDir, JobID);
                strTempFileLocation = sbFilePath.ToString();

                // The tenant's media-server setting is passed to DirectoryOperations and the
                // plugin manager so that both are set up the same way.
                UseMediaServer = ALCommon.IsMediaServerActivated(base.TenantName);

                cfObj = new CommonFunctions(UserID, Language, TenantName);
                DOObj = new DirectoryOperations(UserID, Language, TenantName, UseMediaServer);

                MangerPlugns pmObj = new MangerPlugns(UserID, SessionID, Language, TenantName, UseMediaServer);

                //******************************************    ADD COMPONENT TO SEARCH HELPER              ******************************************
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // The search returns at most one DAMJOB, the one whose DAMJOBID equals JobID, with
                // its own fields and its related DAMASSETPROCESS records through the
                // DAMJOB_DAMASSETPROCESS relation.
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "DAMJOBID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("DAMJOB", "ENTITY");
                SearchObj.AddFilter("DAMJOBID", "EQUALTO", JobID.ToString(), false, "DAMJOB");
                SearchObj.AddFields("ENTITY", null, "DAMJOB");
                SearchObj.AddFields("ENTITY", null, "DAMJOB.DAMJOB_DAMASSETPROCESS");

                DAMJob = null;

                WriteLog(TenantName, "DAMEngine", JobID.ToString(),
                        SessionID.ToString(), "ProcessJobHelper Start Get Job and its associated Processor"); 
                // DoSearch fills DAMJob by reference with a DAMJOBCOLLECTION document.
                ErrorXML = SearchObj.DoSearch(ref DAMJob);
                WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(), 
                        "ProcessJobHelper End Get Job and its associated Processor ErrorXML: " + ErrorXML); 

                if (ErrorXML != null)
                {
                    // A failed read returns here while xnDAMJob is still null, so the finally
                    // block does not try to set an Error status.
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_JOBREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);

                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                xdocDAMJobWithAssetProcess = new XmlDocument();
                xdocDAMJobWithAssetProcess.LoadXml(DAMJob);
                // If the search found no job this node is null, and the check on the next line
                // throws into the catch block.
                xnDAMJob = xdocDAMJobWithAssetProcess.SelectSingleNode("DAMJOBCOLLECTION/DAMJOB");

                //CASE - - > NO DAMASSETPROCESS FOR DAMJOB
                if (xnDAMJob.SelectSingleNode("DAMJOB_DAMASSETPROCESS/DAMASSETPROCESS") == null)
                {
                    LogError("DAMENGINE_DAMJOB_PROCESSORDOESNOTEXISTS", JobID.ToString(), "DamJob processor doesnot exists.", null, null, ErrorType.ERROR);

                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSORDOESNOTEXISTS", this.GetType().ToString(), "ProcessJob", null, null);
                }//CASE - - > DAMASSETPROCESS FOR DAMJOB     
                else
                {

                    //******************************************    UPDATE THE STATUS FIELD OF DAMJOB           ******************************************
                    xnDAMJob.SelectSingleNode("STATUS").InnerText = "In-Progress";

                    // JOBPATH is created when absent or overwritten when present, so the stored
                    // job always points at this run's working folder.
                    if (xnDAMJob.SelectSingleNode("JOBPATH") == null)
                    {
                        xGenericElement = xdocDAMJobWithAssetProcess.CreateElement("JOBPATH");
                        xGenericElement.InnerText = strTempFileLocation;
                        xnDAMJob.AppendChild(xGenericElement);
                    }
                    else
                    {
                        xnDAMJob.SelectSingleNode("JOBPATH").InnerText = strTempFileLocation;
                    }

                    // Only the DAMJOB element is sent, without the surrounding DAMJOBCOLLECTION.
                    DAMJob = xnDAMJob.OuterXml;

                    //******************************************    COMMIT THE STATUS FIELD OF DAMJOB           ******************************************
                    ErrorXML = UpdateJob(DAMJob);

                    if (ErrorXML == null)
                    {
                        // The process name is upper-cased before matching, so damftp selects
                        // FTPPlugin.dll; any name not listed leaves strDAMAssetRendition null.
                        str_ProcessName = xnDAMJob.SelectSingleNode("DAMJOB_DAMASSETPROCESS/DAMASSETPROCESS/PROCESSNAME").InnerText.ToUpper();
                        switch (str_ProcessName)
                        {
                            case "DAMCOMPRESSION":
                                strDAMAssetRendition = "CompressionPlugin.dll";
                                break;

                            case "DAMFTP":
                                strDAMAssetRendition = "FTPPlugin.dll";
                                break;

                            case "DAMCOPY":
                                strDAMAssetRendition = "CopyPlugin.dll";
                                break;
                        }

                        //******************************************    GENERATE PLUGIN DLL PATH                    ******************************************
                        sbPluginDllName.AppendFormat("{0}", strDAMAssetRendition);
                        // The plugin folder is the installation directory followed by Binaries.
                        sbPluginDllPath.AppendFormat("{0}\\Binaries", ALCommon.GetInstallationDir());

                        // BLOCKING is read as text here and turned into a boolean just before the
                        // request is sent.
                        str_Blocking = xnDAMJob.SelectSingleNode("DAMJOB_DAMASSETPROCESS/DAMASSETPROCESS/BLOCKING").InnerText;

                        //******************************************    PREPARE XML FOR THE INVOCATION OF PLUGIN    ******************************************

                        InPutXml = xnDAMJob.SelectSingleNode("INPUTXML").InnerXml;
                        // Both values are taken as inner XML, so their child markup is later
                        // inserted into the request unchanged; an absent INPUTXML or CONFIGXML
                        // element makes these lines throw into the catch block.
                        DAMJobConfigureXML = xnDAMJob.SelectSingleNode("CONFIGXML").InnerXml;

                        if (InPutXml != null)
                        {
                            xInPutDAMJob = new XmlDocument();

                            xInPutDAMJob.LoadXml(InPutXml);
                            // Rendition IDs are read from each
                            // BATCHDOWNLOAD/ASSET/ASSETRENDITIONID to build a parenthesised list
                            // for an IN filter.
                            xNLInPutDAMJob = xInPutDAMJob.SelectNodes("BATCHDOWNLOAD/ASSET/ASSETRENDITIONID");

                            // With no IDs the builder stays empty and no parentheses are added.
                            if (xNLInPutDAMJob.Count > 0)
                            {
                                sbAssetRenditionID.Append("(");
                            }

                            // IDs 11, 12 and 15 produce (11,12,15): seperator starts null, which
                            // formats as nothing, so the first ID gets no comma and each later one
                            // does.
                            foreach (XmlNode xNInPutDAMJob in xNLInPutDAMJob)
                            {
                                sbAssetRenditionID.AppendFormat("{0}{1}", seperator, xNInPutDAMJob.InnerText);

                                if (seperator == null)
                                {
                                    seperator = ",";
                                }
                            }

                            if (xNLInPutDAMJob.Count > 0)
                            {
                                sbAssetRenditionID.Append(")");
                            }

                            //******************************************    ADD COMPONENT TO SEARCH HELPER              ******************************************
                            SearchObj = new SearchHelper(UserID, Language, TenantName);
                            // Second search: every ASSETRENDITION in the ID list, sorted by ID,
                            // with its ID, name, rendition type, file format and ACTUALFILE entity
                            // fields, fetched with the FROMVIRTUALTOCLIENT transfer mode.
                            SearchObj.SearchAllFacets = false;
                            SearchObj.SortColumnName = "ASSETRENDITIONID";
                            SearchObj.SortOrder = "ASC";
                            SearchObj.Init("ASSETRENDITION", "ENTITY");
                            SearchObj.AddFilter("ASSETRENDITIONID", "IN", sbAssetRenditionID.ToString(), false, "ASSETRENDITION");
                            SearchObj.AddFields("ASSETRENDITIONID", "ASSETRENDITION");
                            SearchObj.AddFields("ENTITY", "ACTUALFILE", "ASSETRENDITION", true, false, true, OMFileTransferMode.FROMVIRTUALTOCLIENT);                            
                            SearchObj.AddFields("NAME", "ASSETRENDITION");
                            SearchObj.AddFields("RENDITIONTYPE", "ASSETRENDITION");
                            SearchObj.AddFields("FILEFORMAT", "ASSETRENDITION");

                            AssetRenditionXML = null;

                            WriteLog(TenantName, "DAMEngine", JobID.ToString(),
                                    SessionID.ToString(), "ProcessJobHelper Start Get AssetRenditions "); 
                            // DoSearch fills AssetRenditionXML by reference with an
                            // ASSETRENDITIONCOLLECTION document.
                            ErrorXML = SearchObj.DoSearch(ref AssetRenditionXML);
                            WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(),
                                    "ProcessJobHelper End Get AssetRenditions ErrorXML: " + ErrorXML); 

                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_ASSETRENDITIONREADFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);

                                return ALEngineErrorObj.ErrorCollectionXML;
                            }

                            AssetRenditionXDoc = new XmlDocument();
                            AssetRenditionXDoc.LoadXml(AssetRenditionXML);


                            // Renditions missing from this result are skipped later without an
                            // error.
                            AssetRenditionXNL = AssetRenditionXDoc.SelectNodes("ASSETRENDITIONCOLLECTION/ASSETRENDITION");

                            // The INPUT folder is prepared and the plugin called only when the
                            // search returned at least one rendition; otherwise the method ends
                            // with whatever is in the collector.
                            if (AssetRenditionXNL.Count > 0)
                            {
                                // sbFilePath is cleared and reused for the job's INPUT folder
                                // path.
                                sbFilePath.Remove(0, sbFilePath.Length);
                                sbFilePath.AppendFormat("{0}\\INPUT", strTempFileLocation);

                                // The folder is created only when it does not yet exist, so
                                // rerunning a job reuses its INPUT folder.
                                if (!DOObj.IsFolderExists(sbFilePath.ToString()))
                                {
                                    ErrorXML = DOObj.CreateFolder(sbFilePath.ToString());

                                    if (ErrorXML != null)
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_CREATEFOLDER", this.GetType().ToString(), "PROCESSJOB", null, ErrorXML);

                                        return ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }

                                //******************************************    MOVE THE ASSET UNDER THE DAMJOB FOLDER    ******************************************
                                StringBuilder sbAssetIDXpath = new StringBuilder();

                                // Records digital asset IDs already handled, so an asset listed on
                                // several ASSET entries (one for each rendition) is counted and
                                // processed once.
                                alDigitalAssetId = new ArrayList();

                                // Asset IDs are read from the parsed job input, not from the
                                // rendition search result.
                                xNLDigitalAssetId = xInPutDAMJob.SelectNodes("BATCHDOWNLOAD/ASSET/DIGITALASSETID");

                                foreach (XmlNode XNDigitalAssetId in xNLDigitalAssetId)
                                {
                                    
                                    // The XPath builder is cleared before each asset so the
                                    // previous query does not carry over.
                                    sbAssetIDXpath.Remove(0, sbAssetIDXpath.Length);

                                    if (!alDigitalAssetId.Contains(XNDigitalAssetId.InnerText))
                                    {
                                        alDigitalAssetId.Add(XNDigitalAssetId.InnerText);
                                        xnAsset = XNDigitalAssetId.ParentNode;
                                        strAssetType = xnAsset.SelectSingleNode("NAME").InnerText;

                                        // htAssetName_Count counts distinct assets for each NAME:
                                        // two different assets both named Logo take Logo to 1,
                                        // then to 2. iCountAssetName carries the value read on the
                                        // next lines into the increment.
                                        if (htAssetName_Count.Contains(strAssetType))
                                        {
                                            if (htAssetName_Count[strAssetType] != null)
                                            {
                                                Int32.TryParse(htAssetName_Count[strAssetType].ToString(), out iCountAssetName);
                                            }

                                            htAssetName_Count[strAssetType] = (iCountAssetName + 1);
                                        }
                                        else
                                        {
                                            htAssetName_Count.Add(strAssetType, 1);
                                        }

                                        // Every DIGITALASSETID element with this asset's ID is
                                        // selected; the parent ASSET of each gives one rendition
                                        // ID to process.
                                        sbAssetIDXpath.AppendFormat("BATCHDOWNLOAD/ASSET/DIGITALASSETID[text()='{0}']", XNDigitalAssetId.InnerText);

                                        AssetRenditionXNL = xInPutDAMJob.SelectNodes(sbAssetIDXpath.ToString());

                                       // AssetRenditionXNL is reused here, so from this point it
                                       // holds the input's DIGITALASSETID matches and no longer
                                       // the search result.
                                       foreach (XmlNode XNAssetRenditionNode in AssetRenditionXNL)
                                        {
                                            sbAssetIDXpath.Remove(0, sbAssetIDXpath.Length);

                                            xnAssetRenditionID = XNAssetRenditionNode.ParentNode;
                                            // The rendition ID comes from the ASSET entry in the
                                            // input that holds this DIGITALASSETID.
                                            strAssetRenditionID = xnAssetRenditionID.SelectSingleNode("ASSETRENDITIONID").InnerText;

                                            sbAssetIDXpath.AppendFormat("ASSETRENDITIONCOLLECTION/ASSETRENDITION/ASSETRENDITIONID[text()='{0}']", strAssetRenditionID);
                                            // The matching ID node in the search result is looked
                                            // up; if the search did not return this rendition the
                                            // node is null and the rendition is skipped.
                                            xnAssetRenditionNode = AssetRenditionXDoc.SelectSingleNode(sbAssetIDXpath.ToString());

                                            if (xnAssetRenditionNode != null)
                                            {
                                                sbSourceFilePath.Remove(0, sbSourceFilePath.Length);
                                                sbFilePath.Remove(0, sbFilePath.Length);

                                                // Moves up from the ID node to its ASSETRENDITION so
                                                // the sibling fields can be read.
                                                xnAssetRenditionNode = xnAssetRenditionNode.ParentNode;

                                                strAssetRendition = xnAssetRenditionNode.SelectSingleNode("RENDITIONTYPE").InnerText;
                                                strAssetRenditionID = xnAssetRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                                                strFileFormat = xnAssetRenditionNode.SelectSingleNode("FILEFORMAT").InnerText;

                                                // The first FILE element below the rendition's
                                                // FILESYSTEM describes the stored file; it is passed
                                                // by reference to CopyFileToMediaServer and its PATH
                                                // child is read afterwards as the source file.
                                                xGenericDAMJobElement = xnAssetRenditionNode.SelectSingleNode("FILESYSTEM/descendant::FILE");

                                                WriteLog(TenantName, "DAMEngine", JobID.ToString(),
SessionID.ToString(), "ProcessJobHelper Start CopyFileToMediaServer "); 
                                                ErrorXML = cfObj.CopyFileToMediaServer(ref xGenericDAMJobElement);
WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(),
        "ProcessJobHelper End CopyFileToMediaServer ErrorXML: " + ErrorXML); 

                                                if (ErrorXML != null)
                                                {
                                                    // Any copy failure ends the run; files already moved
                                                    // into INPUT stay there.
                                                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_MOVEFILE", this.GetType().ToString(), "PROCESSJOB", null, ErrorXML);

                                                    return ALEngineErrorObj.ErrorCollectionXML;
                                                }

                                                // If the file at PATH does not exist, the whole job
                                                // stops with ASSETRENDITIONNOTFOUND instead of
                                                // skipping this one rendition.
                                                if (DOObj.IsFileExists(xGenericDAMJobElement.SelectSingleNode("PATH").InnerText))
                                                {
                                                    sbSourceFilePath.Append(xGenericDAMJobElement.SelectSingleNode("PATH").InnerText);

                                                    strDownLoadFileName = string.Empty;

                                                    sbAssetIDXpath.Remove(0, sbAssetIDXpath.Length);
                                                    // Finds the first element anywhere in the input
                                                    // whose text is this rendition ID; its parent ASSET
                                                    // receives the download file name.
                                                    sbAssetIDXpath.AppendFormat("descendant::ASSETRENDITIONID[text()='{0}']", strAssetRenditionID);

                                                    xnDigitalAssetId = xInPutDAMJob.SelectSingleNode(sbAssetIDXpath.ToString());
                                                    xnAsset = xnDigitalAssetId.ParentNode;

                                                    strAssetType = xnAsset.SelectSingleNode("NAME").InnerText;

                                                    if (xGenericDAMJobElement.SelectSingleNode("NAME") != null)
                                                    {
                                                        strDownLoadFileName = xGenericDAMJobElement.SelectSingleNode("NAME").InnerText;
                                                    }

                                                    // If this NAME has no entry, iCountAssetName keeps
                                                    // the value it last held.
                                                    if (htAssetName_Count[strAssetType] != null)
                                                    {
                                                        Int32.TryParse(htAssetName_Count[strAssetType].ToString(), out iCountAssetName);
                                                        
                                                    }

                                                    // The file name comes from ALCommon, built from the
                                                    // asset NAME, the file format, the count for that
                                                    // name and the rendition type; any name read from
                                                    // the FILE element above is replaced.
                                                    strDownLoadFileName = ALCommon.GetDigitalAssetDownloadFileName(strAssetType, strFileFormat, iCountAssetName, strAssetRendition);

                                                    // DOWNLOADFILENAME is appended to the ASSET in the
                                                    // input XML, so the envelope sent to the processor
                                                    // names each file as it sits in INPUT.
                                                    xnDownLoadFileName = xInPutDAMJob.CreateElement("DOWNLOADFILENAME");
                                                    xnDownLoadFileName.InnerText = strDownLoadFileName;
                                                    xnAsset.AppendChild(xnDownLoadFileName);
                                                    // The destination is the job's INPUT folder plus the
                                                    // generated name, e.g.
                                                    // D:\Data\Plugins\42\INPUT\<name>.
                                                    sbFilePath.AppendFormat("{0}\\INPUT\\{1}", strTempFileLocation,strDownLoadFileName);

                                                    WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(),
        "ProcessJobHelper Start MoveFile SourceFile: " + sbSourceFilePath.ToString() + " Destination Path: " + sbFilePath.ToString()); 
                                                    // The source file is moved, not copied, into the
                                                    // INPUT folder.
                                                    ErrorXML = DOObj.MoveFile(sbSourceFilePath.ToString(), sbFilePath.ToString());
                                                    WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(),
        "ProcessJobHelper End MoveFile ErrorXML: " + ErrorXML); 

                                                    if (ErrorXML != null)
                                                    {
                                                        // A failed move ends the run and the finally block
                                                        // marks the job Error.
                                                        ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_MOVEFILE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);

                                                        return ALEngineErrorObj.ErrorCollectionXML;
                                                    }
                                                }
                                                else
                                                {
                                                    LogError("DAMENGINE_DAMJOB_ASSETRENDITIONNOTFOUND", JobID.ToString(), "AssetRendition file not found.", null, null, ErrorType.ERROR);

                                                    ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_ASSETRENDITIONNOTFOUND", this.GetType().ToString(), "ProcessJob", null, null);

                                                    return ALEngineErrorObj.ErrorCollectionXML;
                                                }
                                            }
                                        }
                                    }
                                }

                                //******************************************    PREPARE DAMJOB ENVELOPE      ******************************************
                                xRootElement = xInPutDAMJob.DocumentElement;

                                //------------------------------     SESSION INFO -------------------------------
                                xGenericElement = xInPutDAMJob.CreateElement("SESSIONINFO");

                                // SESSIONINFO repeats the caller's user, language, tenant and
                                // session, so the processor receives them with the job.
                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("USERID");
                                xGenericDAMJobElement.InnerText = UserID.ToString();
                                xGenericElement.AppendChild(xGenericDAMJobElement);

                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("LANGUAGE");
                                xGenericDAMJobElement.InnerText = Language;
                                xGenericElement.AppendChild(xGenericDAMJobElement);

                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("TENANTNAME");
                                xGenericDAMJobElement.InnerText = TenantName;
                                xGenericElement.AppendChild(xGenericDAMJobElement);

                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("SESSIONID");
                                xGenericDAMJobElement.InnerText = SessionID.ToString();
                                xGenericElement.AppendChild(xGenericDAMJobElement);

                                xRootElement.AppendChild(xGenericElement);

                                //------------------------------     DAMJOB INFO -------------------------------
                                xGenericElement = xInPutDAMJob.CreateElement("JOBINFO");

                                // JOBINFO copies DAMJOBID and JOBNAME as text from the loaded job
                                // record.
                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("DAMJOBID");
                                xGenericDAMJobElement.InnerText = xnDAMJob.SelectSingleNode("DAMJOBID").InnerText;
                                xGenericElement.AppendChild(xGenericDAMJobElement);

                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("JOBNAME");
                                xGenericDAMJobElement.InnerText = xnDAMJob.SelectSingleNode("JOBNAME").InnerText;
                                xGenericElement.AppendChild(xGenericDAMJobElement);
                                
                                xGenericDAMJobElement = xInPutDAMJob.CreateElement("SUBMISSIONTIME");
                                // SUBMISSIONTIME is copied as inner XML, so any child markup it
                                // holds is kept.
                                xGenericDAMJobElement.InnerXml = xnDAMJob.SelectSingleNode("SUBMISSIONTIME").InnerXml;
                                xGenericElement.AppendChild(xGenericDAMJobElement);

                                xRootElement.AppendChild(xGenericElement);

                                // METADATAREQUIRED is an attribute on the input root; both sides
                                // are upper-cased, and Convert.ToString(true) is True, so true,
                                // TRUE and True all match.
                                if ((domAttrib = xRootElement.Attributes.GetNamedItem("METADATAREQUIRED")) != null)
                                {
                                    XMPDataRequired = domAttrib.InnerText.ToUpper();

                                    if (XMPDataRequired == Convert.ToString(true).ToUpper()) //XMPDataRequired == true
                                    {
                                        //------------------------------     METADATA MAPPING XML -------------------------------
                                       MediaProcessorConfigFile = ALCommon.GetInstallationDir() + base.TenantName + "\\Configuration\\XML\\MetadataFacetMapping.xml";
                                        
                                        // When the mapping file exists and has a Solution named
                                        // DAM, that Solution element is copied in under a new
                                        // MetadataFacetMapping element; otherwise the envelope
                                        // goes out without it and no error is recorded.
                                        if (File.Exists(MediaProcessorConfigFile))
                                        {
                                            XPathDocument xpathdoc = new XPathDocument(MediaProcessorConfigFile);
                                            XPathNavigator xpathnav = xpathdoc.CreateNavigator();
                                            xpathnav = xpathnav.SelectSingleNode("MetadataFacetMapping/Solution[@Name='DAM']");
                                            if (xpathnav != null)
                                            {
                                                xGenericElement = xInPutDAMJob.CreateElement("MetadataFacetMapping");
                                                xGenericElement.InnerXml = xpathnav.OuterXml;
                                                xRootElement.AppendChild(xGenericElement);
                                            }
                                        }
                                    }
                                } 
                                //******************************************    PROCESS THE DAMJOB          ******************************************
                                InPutDAMJob = xInPutDAMJob.OuterXml;
                                
                                    //******************************************    INVOKE THE PLUGIN           ******************************************
                                    if (str_Blocking == "1")
                                    {
                                        // Only the exact text 1 in BLOCKING requests a blocking
                                        // call; any other value, including true, is sent as
                                        // non-blocking.
                                        DoBlockingCall = true;
                                    }
                                    else
                                    {
                                        DoBlockingCall = false;
                                    }
                                    
                                    WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(),
                                            "ProcessJobHelper Start SendRequestForJobProcessing: ProcessName " + str_ProcessName ); 
                                    // The envelope and configuration are passed by reference,
                                    // together with the working folder and the raw metadata flag,
                                    // which is compared again when the processing type is chosen.
                                    ErrorXML = SendRequestForJobProcessing(JobID.ToString(), str_ProcessName, strTempFileLocation.ToString(), ref InPutDAMJob,
                                        ref DAMJobConfigureXML, DoBlockingCall, XMPDataRequired);

                                    WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(),
                                            "ProcessJobHelper End SendRequestForJobProcessing ErrorXML: " + ErrorXML); 

                                    // An empty string counts as success here, as well as null.
                                    if (!string.IsNullOrEmpty(ErrorXML))
                                    {
                                        // The router's reply is stored as the inner error of the
                                        // job's error record and also added to the collector.
                                        LogError("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED", JobID.ToString(), "Error in Plugin Manger: InvokePlugin()", ErrorXML, null, ErrorType.ERROR);

                                        ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED", this.GetType().ToString(), "ProcessJob", null, ErrorXML);
                                    }
                               
                            }
                        }
                        else
                        {
                            // Reached when INPUTXML yielded null; the job is logged as having no
                            // input and later marked Error.
                            LogError("DAMENGINE_DAMJOB_INPUTXMLDOESNOTEXISTS", JobID.ToString(), "DamJob InputXml doesnot exists.", null, null, ErrorType.ERROR);

                            ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_INPUTXMLDOESNOTEXISTS", this.GetType().ToString(), "ProcessJob", null, null);
                        }
                    }
                    else
                    {
                        // If the In-Progress update failed, nothing is processed and the error
                        // from UpdateJob is logged against the job.
                        LogError("DAMENGINE_DAMJOB_DAMJOBUPDATIONFAILED", JobID.ToString(), "DamJob status updation failed.", ErrorXML, null, ErrorType.ERROR);

                        ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_DAMJOBUPDATIONFAILED", this.GetType().ToString(), "ProcessJob", null, ErrorXML);
                    }
                }

                // The return value is taken here before the finally block runs, so the status
                // update there cannot change what is returned.
                return ALEngineErrorObj.ErrorCollectionXML; ;
            }
            catch (Exception exception)
            {
                // The exception message goes into the job's error record as
                // ADDITIONALINFO/EXCEPTIONMESSAGE with type EXCEPTION, and the full exception goes
                // to the tenant trace.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", exception.Message);

                sbParameterName.Remove(0, sbParameterName.Length);
                sbParameterName.AppendFormat("DamJob processing failed. Message : {0}", exception.Message);
                LogError("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED", JobID.ToString(), sbParameterName.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);

                ErrorXML = ALEngineError.PrepareExceptionXML(exception);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ErrorXML);
                // The exception is also added to the collector, which makes the finally block set
                // the job status to Error.
                ALEngineErrorObj.AppendError("DAMENGINE_DAMJOB_PROCESSINGDAMJOBFAILED", this.GetType().ToString(), "ProcessJob", exception, null);

                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;

                // Message and stack trace are written to the job's own log file as two entries.
                WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Exception: " + exception.Message ); 
                WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Exception: " + exception.StackTrace ); 
                return ErrorXML;
            }
            finally
            {
                    // Runs after every return, including the early ones for a failed folder
                    // creation, copy or move, so any collected error leaves the stored job marked
                    // Error.
                    if (ALEngineErrorObj.ErrorCollectionXML != null && xnDAMJob != null)
                    {
                        xnDAMJob.SelectSingleNode("STATUS").InnerText = "Error";
                        DAMJob = xnDAMJob.OuterXml;

                        // UpdateJob replaces ALEngineErrorObj; the return value was already fixed,
                        // but a caller that reads ALEngineErrorObj afterwards, as ProcessJob does,
                        // sees the collector from this update.
                        ErrorXML = UpdateJob(DAMJob);
                    }


                // Marks the end in the job's log file whatever the outcome.
                WriteLog(TenantName, "DAMEngine", JobID.ToString(), SessionID.ToString(), "ProcessJobHelper Method End. JobID: " + JobID.ToString()); 
            }
        }

        /// <summary>
        /// Builds a JOBERROR record linked to the job by a DAMJOB_JOBERROR relation and stores it
        /// through CommonFunctions.LogError, returning that call's result.
        /// </summary>
        private string LogError(string ErrorCode, string DAMJobID, string ErrorMessage, string InnerError, StringDictionary strdict_AdditionalInfo, ErrorType ErrorTypeValue)
        {
            XmlDocument errorDoc = null;
            String errorMessage = null;
            XmlNode logErrorInputNode = null;
            XmlNode logErrorInMemChildNode = null;
            XmlNode errorDetailsNode = null;
            String strInnerError = null;

            CommonFunctions cfObj = null;

            XmlDocument xDoc = null;
            XmlNode errNode = null;
            XmlNode chileNode = null;
            XmlNode childNodeErrorCode = null;
            XmlNode additionalInfoNode = null;
            XmlNode childNode2 = null;

            // InnerError must be well-formed XML. If its root is not ERRORCOLLECTION it is wrapped
            // in one, so ERRORDETAILS always holds a collection: an ERROR root becomes
            // ERRORCOLLECTION containing that ERROR.
            if (InnerError != null)
            {
                xDoc = new XmlDocument();
                xDoc.LoadXml(InnerError);

                if (xDoc.SelectSingleNode("ERRORCOLLECTION") == null)
                {
                    errNode = xDoc.CreateElement("ERRORCOLLECTION");
                    errNode.InnerXml = InnerError;
                    InnerError = errNode.OuterXml;
                }
            }

            errorDoc = new XmlDocument();
            logErrorInputNode = errorDoc.CreateElement("JOBERROR");

            logErrorInMemChildNode = errorDoc.CreateElement("APPLICATIONNAME");
            logErrorInMemChildNode.InnerText = "DAMEngine";
            logErrorInputNode.AppendChild(logErrorInMemChildNode);

            // Any value other than ErrorType.ERROR is written as EXCEPTION.
            logErrorInMemChildNode = errorDoc.CreateElement("ERRORTYPE");
            if (ErrorTypeValue == ErrorType.ERROR)
                logErrorInMemChildNode.InnerText = "ERROR";
            else
                logErrorInMemChildNode.InnerText = "EXCEPTION";

            logErrorInputNode.AppendChild(logErrorInMemChildNode);

            logErrorInMemChildNode = errorDoc.CreateElement("ERRORMESSAGE");

            //Append error element and message element so that error messages created will have the similar structure.
            errNode = errorDoc.CreateElement("ERROR");
            chileNode = errorDoc.CreateElement("MESSAGE");
            childNodeErrorCode = errorDoc.CreateElement("ERRORCODE");
            // A null or empty code leaves ERRORCODE empty, but the element is still added, so each
            // ERROR has the same children.
            if (!string.IsNullOrEmpty(ErrorCode))
                childNodeErrorCode.InnerText = ErrorCode;
            errNode.AppendChild(childNodeErrorCode);

            chileNode.InnerText = ErrorMessage;
            errNode.AppendChild(chileNode);

            if (InnerError != null)
            {
                errorDetailsNode = errorDoc.CreateElement("ERRORDETAILS");
                errorDetailsNode.InnerXml = InnerError;
                errNode.AppendChild(errorDetailsNode);
            }

            // StringDictionary keeps its keys in lower case, so the key is upper-cased again as
            // the element name (EXCEPTIONMESSAGE). Each value is set as InnerXml, so it must parse
            // as XML fragment text.
            if (strdict_AdditionalInfo != null)
            {
                additionalInfoNode = errorDoc.CreateElement("ADDITIONALINFO");

                strdict_AdditionalInfo.GetEnumerator();
                foreach (DictionaryEntry deEntry in strdict_AdditionalInfo)
                {
                    childNode2 = errorDoc.CreateElement(deEntry.Key.ToString().ToUpper());
                    if (deEntry.Value != null)
                    {
                        childNode2.InnerXml = deEntry.Value.ToString();
                    }
                    additionalInfoNode.AppendChild(childNode2);
                }

                errNode.AppendChild(additionalInfoNode);
            }



            // The ERROR element sits inside ERRORMESSAGE, which is then added to JOBERROR.
            logErrorInMemChildNode.AppendChild(errNode);
            logErrorInputNode.AppendChild(logErrorInMemChildNode);


            // The relation element carries TYPE=RELATION and PARENTID=TRUE attributes and the job
            // ID as its text.
            logErrorInMemChildNode = errorDoc.CreateElement("DAMJOB_JOBERROR");
            ((XmlElement)logErrorInMemChildNode).SetAttribute("TYPE", "RELATION");
            ((XmlElement)logErrorInMemChildNode).SetAttribute("PARENTID", "TRUE");
            logErrorInMemChildNode.InnerText = DAMJobID;
            logErrorInputNode.AppendChild(logErrorInMemChildNode);


            errorDoc.AppendChild(logErrorInputNode);

            // Resulting shape: JOBERROR holding APPLICATIONNAME DAMEngine, ERRORTYPE,
            // ERRORMESSAGE/ERROR with ERRORCODE, MESSAGE and optional ERRORDETAILS and
            // ADDITIONALINFO, then DAMJOB_JOBERROR with the job ID.
            strInnerError = errorDoc.InnerXml;

            cfObj = new CommonFunctions(UserID, Language, TenantName);
            // The record is passed by reference; the returned string is what this method returns.
            errorMessage = cfObj.LogError(ref strInnerError);


            return errorMessage;
        }

        /// <summary>
        /// Appends the file format as an extension to the asset name unless the name already ends
        /// in that extension or its match (jpg/jpeg, htm/html, txt/text), compared ignoring case.
        /// Examples: photo.jpg with JPEG stays photo.jpg; photo.png with JPG becomes photo.png.JPG;
        /// readme with TXT becomes readme.TXT.
        /// </summary>
        private string GetOriginalFileName(string str_AssetName, string str_FileFomat)
        {
            string str_OriginalFileExtension = null;
            StringBuilder sb_FileName = null;

            sb_FileName = new StringBuilder();

            //To fetch the original extension
            if (str_AssetName.LastIndexOf(".") > 0)
            {
                str_OriginalFileExtension = str_AssetName.Substring(str_AssetName.LastIndexOf(".") + 1);
            }
            else
            {
                str_OriginalFileExtension = "";
            }



            sb_FileName.Append(str_AssetName);

            if (!string.IsNullOrEmpty(str_FileFomat) && str_OriginalFileExtension != null)
            {
                // The case labels are case-sensitive: only upper-case formats such as JPG reach
                // the matching pairs; jpg goes to default, where only the same extension counts as
                // a match.
                switch (str_FileFomat)
                {
                    case "JPG":
                    case "JPEG":
                        if ((string.Compare(str_OriginalFileExtension, "jpg", true) == 0) && (string.Compare(str_FileFomat, "jpeg", true) == 0))
                        {
                            //No need to append rendition type do not alter the file name as both extensions are same.
                        }
                        else if ((string.Compare(str_OriginalFileExtension, "jpeg", true) == 0) && (string.Compare(str_FileFomat, "jpg", true) == 0))
                        {
                            //No need to append rendition type do not alter the file name as both extensions are same.
                        }
                        else if (string.Compare(str_OriginalFileExtension, str_FileFomat, true) == 0)
                        {
                            //No need to append rendition type as both extensions are same.
                        }
                        else
                        {
                            sb_FileName.AppendFormat(".{0}", str_FileFomat);
                        }
                        break;

                    case "HTM":
                    case "HTML":
                        if ((string.Compare(str_OriginalFileExtension, "htm", true) == 0) && (string.Compare(str_FileFomat, "html", true) == 0))
                        {
                            //No need to append rendition type do not alter the file name as both extensions are same.
                        }
                        else if ((string.Compare(str_OriginalFileExtension, "html", true) == 0) && (string.Compare(str_FileFomat, "htm", true) == 0))
                        {
                            //No need to append rendition type do not alter the file name as both extensions are same.
                        }
                        else if (string.Compare(str_OriginalFileExtension, str_FileFomat, true) == 0)
                        {
                            //No need to append rendition type as both extensions are same.
                        }
                        else
                        {
                            sb_FileName.AppendFormat(".{0}", str_FileFomat);
                        }
                        break;

                    case "TXT":
                    case "TEXT":
                        if ((string.Compare(str_OriginalFileExtension, "txt", true) == 0) && (string.Compare(str_FileFomat, "text", true) == 0))
                        {
                            //No need to append rendition type do not alter the file name as both extensions are same.
                        }
                        else if ((string.Compare(str_OriginalFileExtension, "text", true) == 0) && (string.Compare(str_FileFomat, "txt", true) == 0))
                        {
                            //No need to append rendition type do not alter the file name as both extensions are same.
                        }
                        else if (string.Compare(str_OriginalFileExtension, str_FileFomat, true) == 0)
                        {
                            //No need to append rendition type as both extensions are same.
                        }
                        else
                        {
                            sb_FileName.AppendFormat(".{0}", str_FileFomat);
                        }
                        break;

                    default:
                        // For any other format the extension is appended unless it matches the
                        // existing one ignoring case, so report.pdf with PDF stays report.pdf.
                        if (string.Compare(str_OriginalFileExtension, str_FileFomat, true) != 0)
                        {
                            sb_FileName.AppendFormat(".{0}", str_FileFomat);
                        }
                        break;
                }


            }
            else if (!string.IsNullOrEmpty(str_FileFomat))
            {
                // Reached only when str_OriginalFileExtension is null and a format is given; an
                // empty format leaves the name unchanged.
                sb_FileName.AppendFormat(".{0}", str_FileFomat);
            }

            return sb_FileName.ToString();
        }

        /// <summary>
        /// Wraps the job envelope and its configuration in a DAMJOBINFO document and sends it
        /// through a MediaRequestRouter for the DAM solution; it returns the router's reply when
        /// that is non-empty, otherwise null.
        /// </summary>
        private String SendRequestForJobProcessing(string DAMJobID, string ProcessorName, string JobPath, ref string InputXml, ref string ConfigurationXML,
            bool DoBlockingCall, string XMPDataRequired)
        {
            MediaRequestRouter mediaRequestRouterObj = null;
            string strRequestPlugInReturn = null;
            string InputParameterXML = null;
            string ProcessingType1 = null;
            string DAMProcessorProcessName = null;

            try
            {
                mediaRequestRouterObj = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");

                // Compression always uses SEQUENTIALDOWNLOAD. FTP and copy use it only when
                // XMPDataRequired equals True ignoring case, and SIMULTENEOUSDOWNLOAD otherwise.
                // Any other processor name leaves the type null.
                switch (ProcessorName.ToUpper())
                {
                    case "DAMCOMPRESSION":
                        ProcessingType1 = "SEQUENTIALDOWNLOAD";
                        break;

                    case "DAMFTP":
                    case "DAMCOPY":
                        if (string.Compare(XMPDataRequired, Convert.ToString(true), true) == 0) //(XMPDataRequired == true) 
                        {
                            ProcessingType1 = "SEQUENTIALDOWNLOAD";
                        }
                        else
                        {
                            ProcessingType1 = "SIMULTENEOUSDOWNLOAD"; //simultaneous
                        }
                        break;
                }

                // InputXml and ConfigurationXML are inserted side by side as raw markup; only the
                // job path is passed through TrimAndReplaceSpecialChars first.
                InputParameterXML = @"<DAMJOBINFO>
                                                {0}{1}
                                                <JOBPATH>{2}</JOBPATH>
                                                <DOBLOCKINGCALL>{3}</DOBLOCKINGCALL>
                                                <PROCESSORNAME>{4}</PROCESSORNAME>
                                             </DAMJOBINFO>";

                // DoBlockingCall.ToString() gives True or False inside DOBLOCKINGCALL.
                InputParameterXML = string.Format(
                   InputParameterXML,
                   InputXml,
                   ConfigurationXML,
                   ALCommon.TrimAndReplaceSpecialChars(JobPath),
                   DoBlockingCall.ToString(),
                   ProcessorName
                );

                // The last argument is always null here, since DAMProcessorProcessName is never
                // assigned.
                strRequestPlugInReturn = mediaRequestRouterObj.SendRequestToMediaProcessor(InputParameterXML, ProcessingType1, DAMJobID, DAMProcessorProcessName);

                // A null or empty reply is treated as success and falls through to return null.
                if (!string.IsNullOrEmpty(strRequestPlugInReturn))
                {
                    return strRequestPlugInReturn;
                }

            }
            catch (Exception exception)
            {
                // The exception is passed on to ProcessJobHelper, whose catch block records it
                // against the job.
                throw exception;
            }


            return null;
        }

        /// <summary>
        /// Appends one entry to &lt;installation
        /// dir&gt;\&lt;tenant&gt;\Logs\&lt;solution&gt;\&lt;page&gt;.txt, creating the folder and
        /// file when needed; ProcessJobHelper passes the job ID as the page name, so each job gets
        /// its own log file.
        /// </summary>
        public void WriteLog(String TenantName, String SolutionName, String PageName, String SessionID, string ContentToWrite )
        {
            // Locking this instance keeps writes from threads sharing it one at a time; separate
            // DAMJob instances, such as the one run on a new thread, each lock their own object.
            lock (this)
            {
                String strBasePath;
                Int32 PageStart, PageEnd;

                String DirPath;
                String FilePath;
                FileStream fileStreamObj = null;
                StreamWriter streamWriterObj = null;
                DirectoryInfo dirInfoObj;

                StringBuilder sbTimeTrace;

                strBasePath = ALCommon.GetInstallationDir();

                // A page name with a slash after the first character and a dot is cut to the part
                // between the last slash and the last dot, with spaces turned into underscores:
                // /pages/Job List.aspx gives Job_List. A numeric job ID has neither and is used
                // unchanged.
                PageStart = PageName.LastIndexOf('/');
                PageEnd = PageName.LastIndexOf('.');

                if ((PageStart > 0) && (PageEnd > 0))
                {
                    PageName = PageName.Substring((PageStart + 1), PageEnd - (PageStart+1));
                    PageName = PageName.Replace(' ', '_');
                }

                DirPath = strBasePath + "\\" + TenantName + "\\Logs\\" + SolutionName;

                FilePath = strBasePath + "\\" + TenantName + "\\Logs\\" + SolutionName + "\\" + PageName + ".txt";

                fileStreamObj = null;
                streamWriterObj = null;

                try
                {
                    dirInfoObj = new DirectoryInfo(DirPath);
                    if (!dirInfoObj.Exists)
                    {
                        dirInfoObj.Create();
                    }

                    // Existing logs are appended to; a new file is created only on the first
                    // write.
                    if (File.Exists(FilePath))
                    {
                        fileStreamObj = new FileStream(FilePath, FileMode.Append);
                    }
                    else
                    {
                        fileStreamObj = new FileStream(FilePath, FileMode.Create);
                    }

                    streamWriterObj = new StreamWriter(fileStreamObj);
                    sbTimeTrace = new StringBuilder();
                    // The timestamp fields are unpadded, day before month, and end with
                    // milliseconds.
                    sbTimeTrace.AppendFormat(" Date: {0}/{1}/{2} Time: {3}:{4}:{5}:{6}", DateTime.Now.Day, DateTime.Now.Month,
                        DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);
                    // Each entry is a separator line, the content followed by the timestamp, and a
                    // blank line.
                    streamWriterObj.WriteLine("=====================================================================");
                    streamWriterObj.WriteLine(ContentToWrite + sbTimeTrace.ToString());
                    streamWriterObj.WriteLine();
                }

                finally
                {
                    // Closing the writer also closes the stream it wraps; the stream's own Close
                    // matters when the writer was never created.
                    if (streamWriterObj != null)
                        streamWriterObj.Close();

                    if (fileStreamObj != null)
                        fileStreamObj.Close();
                    streamWriterObj = null;
                    fileStreamObj = null;
                }
            }
        }

        #endregion

    }
}
