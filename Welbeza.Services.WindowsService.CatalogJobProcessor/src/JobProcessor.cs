/*
 * Polls a job web service for catalog jobs assigned to this machine and hands each one to a
 * JobHandler. The constructor stores the tenant table and three shared XML configuration
 * documents, builds the service proxy with its URL from app settings, and subscribes a
 * process-wide handler that logs any unhandled exception and restarts the service.
 * ProcessReadyJobs signs in as the system user, stamps the request header, picks the cataloger IP
 * from the registry and fetches the job XML. It runs the In-Progress jobs before the Released
 * ones, each with its tenant's file format settings, and logs failures instead of throwing them.
 */
using System;
using System.Diagnostics;
using System.Reflection;

#region NameSpace
using System.Collections;
using System.Runtime;
using Welbeza.WebServices.ALDAMWS;
using Welbeza.Services.WindowsService.CatalogerHelper;
using System.Configuration;
using System.Xml;
using System.Xml.XPath;
#endregion
namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    /// <summary>
    /// One instance holds the proxy, header and token reused across runs of ProcessReadyJobs; each
    /// run refreshes the token and header before any job call.
    /// </summary>
    public class JobProcessor
    {
        /// <summary>
        /// Runs for an unhandled exception on any thread of the process, because it is attached to
        /// the AppDomain rather than to a single call.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender,System.UnhandledExceptionEventArgs e)
        {
            
            // IsTerminating tells whether the runtime will end the process after this handler
            // returns.
            string ErrorMsg="Is terminating: " + e.IsTerminating;
            // ExceptionObject.ToString carries the exception type, message and stack, so the log
            // keeps the full failure.
            ErrorMsg= ErrorMsg + System.Environment.NewLine + "Stack Trace: " + e.ExceptionObject.ToString() ;
            CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ErrorMsg,new StackTrace(true));

            ErrorMsg= "Restarting Cataloger Service... "; 
            CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ErrorMsg,null); 
            // The restart is requested by service name, so the name must match the installed
            // service.
            CatalogerHelper.CatalogerHelper.Restart("SAS MOM Cataloger Service");
        }
        #region Local Constants
        // System user details
        const UInt64 SystemUserID = 111111122211111;
        /// <summary>
        /// Encrypted with ALCommon.Encrypt before being sent to SystemConnect, never sent as plain
        /// text.
        /// </summary>
        const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Sent as the Language value of the request header.
        /// </summary>
        const string Language = "English";
        #endregion

        #region Local Private variables

        /// <summary>
        /// Copied into the request header by SetALServiceHeaderValue.
        /// </summary>
        private UInt64 SessionID ;
        /// <summary>
        /// Recomputed from the constants at the start of every run.
        /// </summary>
        private string EncryptedSystemUserName;
        private string EncryptedSystemUserPwd;
        /// <summary>
        /// Filled through ref by SystemConnect and handed to every JobHandler created in the same
        /// run.
        /// </summary>
        private string ImpersonationToken;
        /// <summary>
        /// The URL is set once in the constructor and the header on each run, so later calls on
        /// this proxy carry both.
        /// </summary>
        private ALDAMWS DAMWSObj;
        /// <summary>
        /// A single header object, overwritten field by field on each run instead of being
        /// replaced.
        /// </summary>
        private ALServiceHeader RequestHeader;
        
        /// <summary>
        /// hash table which contains the IP details of all online tenants
        /// </summary>
        private Hashtable TenantInfo;
        /// <summary>
        /// The root holds one child element per tenant name; ProcessReadyJobs passes that child's
        /// OuterXml to the handler.
        /// </summary>
        private XmlDocument FileFormatXMLDoc;
        /// <summary>
        /// Passed unchanged to each JobHandler.
        /// </summary>
        private XPathDocument PluginsXMLDoc;
        private XPathDocument XMPFacetConfigXMLDoc;

        #endregion

        /// <summary>
        /// The constructor sets the problem domain  URL
        /// </summary>
        /// <param name="TenantInfo">Hastable containing the tenant IP details</param>
        public JobProcessor(Hashtable TenantInfo, XmlDocument FileFormatXMLDoc, XPathDocument PluginsXMLDoc, XPathDocument XMPFacetConfigXMLDoc)
        {
            // Subscribing here means the restart logic is in place before any job work starts.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            this.TenantInfo = TenantInfo;
            this.PluginsXMLDoc = PluginsXMLDoc;
            
            DAMWSObj = new ALDAMWS();
            RequestHeader = new ALServiceHeader();
            this.FileFormatXMLDoc = FileFormatXMLDoc;
            this.XMPFacetConfigXMLDoc = XMPFacetConfigXMLDoc;
            // Read from the DAMWSURL key of appSettings.
            DAMWSObj.Url = ConfigurationManager.AppSettings["DAMWSURL"];
        }
        

        /// <summary>
        /// This method gets all the jobs which are in 
        /// "READY" status.
        /// Once the details are retrieved.. Status of those jobs
        /// would be updated as "In-Progress"
        /// </summary>
        public void ProcessReadyJobs()
        {
            string ErrorMsg=null ;
            XmlDocument AllJobsToBeProcessedDoc=null;
            string stringAllJobsToBeProcessedXml=null;
            XmlNodeList ProcessInprogressJobXmlNodes=null;
            XmlNodeList ProcessReleasedJobXmlNodes=null;
            JobHandler Job=null;
            string tenantName = null;
            string enableLocalCataloger = null;
            string catalogerMachineIP = null;
            bool IsPrimaryCataloger = false;
			            
            // Everything below runs inside one try, so any exception ends the run at that point.
            try
            {
            EncryptedSystemUserName = ALCommon.Encrypt(SystemUserName);
            EncryptedSystemUserPwd = ALCommon.Encrypt(SystemUserPwd);
            // Only a null return lets the run continue; on success ImpersonationToken holds the
            // new token.
            ErrorMsg = Infrastructure.SystemConnect(EncryptedSystemUserName, EncryptedSystemUserPwd, ref ImpersonationToken);
            if (ErrorMsg == null)
            {
                

            //Set ALServiceHeader
            SetALServiceHeaderValue(SessionID,SystemUserID,
                                                  "Welbeza",Language);
                    // Call to get all jobs which are in "READY" status

                    CatalogerHelper.CatalogerHelper.WriteTraceLogs("Query to get all jobs started.", null,
                                        MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name);
                    // The header is set before this point, so the job query below already carries
                    // it.
                    enableLocalCataloger = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA",
                                                                    "IsPrimaryCataloger");
                   // A missing value or "1" makes this machine primary; for example "0" takes the
                   // else branch and uses the secondary IP key.
                   if (string.IsNullOrEmpty(enableLocalCataloger) || enableLocalCataloger == "1")
                    {
                        catalogerMachineIP = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA",
                        @"CatalogerMachineIP");
                        IsPrimaryCataloger = true;
                    }
                    else
                    {
                        // Falls back to the primary IP key when no secondary IP is stored.
                        catalogerMachineIP = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", @"SecondaryCatalogerMachineIP");
                        if(string.IsNullOrEmpty(catalogerMachineIP))
                        {
                            catalogerMachineIP = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA",
                                        @"CatalogerMachineIP");
                        }
                    }

                                
                    // The service reports failure as a non-null message and returns the jobs as an
                    // XML string through the out parameter.
                    ErrorMsg = DAMWSObj.GetNewCatalogerJobs(catalogerMachineIP, IsPrimaryCataloger, out stringAllJobsToBeProcessedXml);
                        // Three outcomes follow: jobs to run, an error to log, or no error and no
                        // XML, which is only traced.
                        if (ErrorMsg == null && !string.IsNullOrEmpty(stringAllJobsToBeProcessedXml))
                        {

                            CatalogerHelper.CatalogerHelper.WriteTraceLogs("Job processing started.", null,
                                            MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name);
                            AllJobsToBeProcessedDoc = new XmlDocument();
                            // LoadXml throws on malformed text, which the outer catch turns into a
                            // log entry.
                            AllJobsToBeProcessedDoc.LoadXml(stringAllJobsToBeProcessedXml);
                   
                    //Query to Get all the inprogress Jobs 
                            ProcessInprogressJobXmlNodes = AllJobsToBeProcessedDoc.SelectNodes(@"//CATALOGJOB[STATUS='In-Progress']");

                    //Loop through all the Jobs
                    foreach (XmlNode ProcessInprogressJobXmlNode in ProcessInprogressJobXmlNodes)
                    {
                       //Get tenant name
                        tenantName = ProcessInprogressJobXmlNode.Attributes.GetNamedItem("TenantName").Value;

                        //Get the tenant specific file format settings
                        XmlElement inprogressFileFormat = FileFormatXMLDoc.DocumentElement[tenantName];
                        // DocumentElement[name] returns the first child element with that name, or
                        // null when the tenant has none.
                        if (inprogressFileFormat == null)
                        {
                            CatalogerHelper.CatalogerHelper.WriteLogToNTFS("No file format settings found for tenant: " + tenantName, new StackTrace(true));
                            continue;
                        }
                        // A fresh handler is built per job, so sender fields never carry over from
                        // the previous job.
                        Job =new JobHandler(ImpersonationToken, TenantInfo, PluginsXMLDoc, inprogressFileFormat.OuterXml,
                                                                    XMPFacetConfigXMLDoc);

                        //Get sender name
                        Job.SenderName = ProcessInprogressJobXmlNode.Attributes.GetNamedItem("SenderName").Value;
                        //Get sender email
                        Job.SenderEmail = ProcessInprogressJobXmlNode.Attributes.GetNamedItem("SenderEmail").Value;
                        //Get sender ID
                        Job.SenderID = ProcessInprogressJobXmlNode.Attributes.GetNamedItem("SenderID").Value;
                        // The sender fields must be set before this call because they are only
                        // assigned here and not passed in the constructor.
                        Job.ProcessInprogressJob(ProcessInprogressJobXmlNode);
                    }

                            //Query to Get all the released Jobs 
                            ProcessReleasedJobXmlNodes = AllJobsToBeProcessedDoc.SelectNodes(@"//CATALOGJOB[STATUS='Released']");

                    //Loop through all the Jobs
                    foreach (XmlNode ProcessReleasedJobXmlNode in ProcessReleasedJobXmlNodes)
                    {
                        //Get tenant name
                        tenantName = ProcessReleasedJobXmlNode.Attributes.GetNamedItem("TenantName").Value;

                        //Get the tenant specific file format settings
                        XmlElement releasedFileFormat = FileFormatXMLDoc.DocumentElement[tenantName];
                        // Same tenant lookup and skip as in the In-Progress loop.
                        if (releasedFileFormat == null)
                        {
                            CatalogerHelper.CatalogerHelper.WriteLogToNTFS("No file format settings found for tenant: " + tenantName, new StackTrace(true));
                            continue;
                        }
                        // Built the same way as for In-Progress jobs; only the processing method
                        // differs.
                        Job = new JobHandler(ImpersonationToken, TenantInfo, PluginsXMLDoc, releasedFileFormat.OuterXml,
                                                                    XMPFacetConfigXMLDoc);

                        //Get sender name
                        Job.SenderName = ProcessReleasedJobXmlNode.Attributes.GetNamedItem("SenderName").Value;
                        //Get sender email
                        Job.SenderEmail = ProcessReleasedJobXmlNode.Attributes.GetNamedItem("SenderEmail").Value;
                        //Get sender ID
                        Job.SenderID = ProcessReleasedJobXmlNode.Attributes.GetNamedItem("SenderID").Value;
                        // Released jobs run only after every In-Progress job in this batch has
                        // been handled.
                        Job.ProcessReleasedJob(ProcessReleasedJobXmlNode);
                    }

                    // Reached only when both loops finish without throwing.
                    CatalogerHelper.CatalogerHelper.WriteTraceLogs("Job processing completed.", null,
                                        MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name);
                        }
                        else if (!string.IsNullOrEmpty(ErrorMsg))
                        {
                            // The service's own message is logged together with the local stack.
                            CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ErrorMsg,new StackTrace(true));
                        }
                        else
                        {
                            // No error and an empty result mean no jobs are waiting for this
                            // machine.
                            CatalogerHelper.CatalogerHelper.WriteTraceLogs("No jobs found for processing.", null,
                                                MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name);
                        }
            }//end of ErrorMsg==null
            }
            catch (Exception Ex)
            {
                // Malformed job XML ends the run here. So do a missing sender attribute or a
                // handler exception; a job whose tenant has no file format element is skipped. Jobs after
                // the failing one wait for the next run.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new StackTrace(true));
            }
        }

        /// <summary>
        /// This sets the ALServiceHeaderValue section of the webservice 
        /// This informs which tenant/conversion is being called
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        private string SetALServiceHeaderValue(UInt64 SessionID, UInt64 UserID, 
                                string TenantName, string Language)
        {
            // Always returns null; the caller does not read the return value.
            try
            {
                RequestHeader.SessionID = SessionID;
                RequestHeader.UserID = UserID;
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = Language;
                // Assigning the header to the proxy makes every later call on DAMWSObj send these
                // values.
                DAMWSObj.ALServiceHeaderValue = RequestHeader;
                return null;
                              
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
    }
}
