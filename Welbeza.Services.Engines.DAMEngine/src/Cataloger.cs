/*
 * Manages catalog job records and gathers per-tenant cataloging data, turning each request into
 * entity operations or searches that run under the engine's user, language and tenant. Writes are
 * wrapped as operations in an OperationQueue, serialized to XML and executed through OMInterface.
 * Reads go through SearchHelper, whose result XML is loaded into an XmlDocument for checks.
 * GetNewCatalogerJobs and GetAllFileFormats connect once as a system user, then for each tenant
 * from CommonFunctions.GetAllTenants they impersonate that tenant's Admin, search, merge the
 * results under one collection element and sign out. Those two methods overwrite the inherited
 * UserID and TenantName while looping, so later calls on the same instance run as the last tenant
 * processed.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{	
	/// <summary>
	/// Engine object bound to one user, language and tenant through ALBaseEngine. Its fields are
	/// working state that each method reassigns, except the error collector and CommonFunctionsObj,
	/// which live as long as the instance.
	/// </summary>
	public class Cataloger: ALBaseEngine
	{
		#region Variables
		/// <summary>
		/// Queue of pending operations. Most methods create a fresh queue at the start, so
		/// operations added by an earlier call are not sent again.
		/// </summary>
		private OperationQueue	QMQueueObj;
		private Operation		OperObj;
		private OMInterface		OMIObj;
		/// <summary>
		/// Error XML from the last OMInterface, SearchHelper or infrastructure call. Null means
		/// that call succeeded, and every check in this class tests for exactly that.
		/// </summary>
		private string			ErrorXML;
		/// <summary>
		/// Serialized queue, passed by reference to OMInterface.Execute.
		/// </summary>
		private string			OperationXML;
		/// <summary>
		/// Rebuilt with a new SearchHelper for each search, so filters from one search never carry
		/// into the next.
		/// </summary>
		private SearchHelper	SearchObj;
		/// <summary>
		/// Created once in the constructor, so errors appended by any method land in the same
		/// collection for the life of the instance. This includes the nested UpdateCatalogJob call
		/// made from CancelCatalogJobs.
		/// </summary>
		private ALEngineError	ALEngineErrorObj;
        /// <summary>
        /// Used by CancelCatalogJobs to attach a job ID and a message to a reported error.
        /// </summary>
        private CommonFunctions CommonFunctionsObj;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Passes the identity to the base engine and builds the error collector and the helper
		/// with the same user, language and tenant.
		/// </summary>
		public Cataloger(ulong UserID, string Language, string TenantName):
			base(UserID, Language, TenantName)
		{
			ALEngineErrorObj	= new ALEngineError();
            CommonFunctionsObj  = new CommonFunctions(UserID, Language, TenantName);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates one catalog job by sending the caller's XML unchanged as the INPUTXML of a
		/// single ENTITY/CREATEDATA operation. Returns null on success, otherwise the error
		/// collection XML.
		/// </summary>
		public string CreateCatalogJob(ref string CatalogJobXML)
		{
			string ErrorCollectionXML	= null;
		
			try
			{
				QMQueueObj = new OperationQueue(false);
			
				OperObj = new Operation("ENTITY","CREATEDATA");
				OperObj.AddParameter("INPUTXML", CatalogJobXML);
				QMQueueObj.AddOperation(OperObj);
			
				// OMInterface executes the queue's XML, so every operation must be added before
				// this line reads it.
				OperationXML = QMQueueObj.Xml;
				OMIObj = new OMInterface(UserID, Language, TenantName);
				ErrorXML = OMIObj.Execute(ref OperationXML);
			
				// A non-null result from Execute counts as failure and is nested under the
				// creation-failed code.
				if(ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBCREATIONFAILED", this.GetType().ToString(), 
						"CreateCatalogJob", null, ErrorXML);
					ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
					return ErrorCollectionXML;
				}
			
				return null;
			}
			catch(System.Exception exp)
			{
				// Exceptions are reported with the same code but carry the exception instead of
				// the error XML.
				ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBCREATIONFAILED", this.GetType().ToString(), 
					"CreateCatalogJob", exp, null);
				ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
				return ErrorCollectionXML;
			}
		}

		/// <summary>
		/// Updates a catalog job unless it is already cancelled. The job ID is read from the input,
		/// and a search looks for a Cancelled record with that ID. Only if none is found is the
		/// input sent as an ENTITY/UPDATEDATA operation.
		/// </summary>
		public string UpdateCatalogJob(string CatalogJobXML)
		{
			string ErrorCollectionXML	= null;
			XmlDocument XMLDOMObj		= null;
			string CatalogJobID			= null;
            string CatalogJobsXML       = null;
		
			try
			{	
				QMQueueObj = new OperationQueue(false);
				
				XMLDOMObj = new XmlDocument();
				// External resolution is switched off before parsing caller-supplied XML.
				XMLDOMObj.XmlResolver = null;
				XMLDOMObj.LoadXml(CatalogJobXML);

				// The input must have root CATALOGJOB with a CATALOGJOBID child. Otherwise
				// SelectSingleNode returns null, the InnerText access throws, and the catch
				// reports an update failure.
				CatalogJobID = XMLDOMObj.SelectSingleNode("CATALOGJOB/CATALOGJOBID").InnerText;
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets   = false;
                SearchObj.SortColumnName    = "CATALOGJOBID";
                SearchObj.SortOrder         = "ASC";
                // One match is enough to decide, so the search is capped at a single result.
                SearchObj.MaxResultSize     = 1;
				SearchObj.Init("CATALOGJOB", "ENTITY");
				SearchObj.AddFilter("CATALOGJOBID", "EQUALTO", CatalogJobID, false, "CATALOGJOB");
				// Together with the ID filter, a hit means this exact job is in Cancelled status.
				SearchObj.AddFilter("STATUS", "EQUALTO", "Cancelled", false, "CATALOGJOB");
				SearchObj.AddFields("ENTITY", null, "CATALOGJOB");
                CatalogJobsXML = null;
				ErrorXML = SearchObj.DoSearch(ref CatalogJobsXML);
                
				if(ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), 
						"UpdateCatalogJob", null, ErrorXML);
					ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
					return ErrorCollectionXML;
				}

				// The same XmlDocument is reused for the search result. The job ID was already
				// read, and the input is still held as a string for the update below.
				XMLDOMObj.LoadXml(CatalogJobsXML);
				// For example, updating job 42 after it was cancelled finds one CATALOGJOB element
				// here and returns the is-marked-as-cancelled error without writing anything.
				if(XMLDOMObj.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB") != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBISMARKEDASCANCELED", GetType().ToString(),
						"UpdateCatalogJob", null, null);
					ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
					return ErrorCollectionXML;
				}
				
				// The caller's full XML, not just the ID, is passed as INPUTXML to the update.
				OperObj = new Operation("ENTITY","UPDATEDATA");
				OperObj.AddParameter("INPUTXML", CatalogJobXML);
				QMQueueObj.AddOperation(OperObj);
			
				OperationXML = QMQueueObj.Xml;
				OMIObj = new OMInterface(UserID, Language, TenantName);
				ErrorXML = OMIObj.Execute(ref OperationXML);
			
				if(ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), 
						"UpdateCatalogJob", null, ErrorXML);
					ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
					return ErrorCollectionXML;
				}
			
				return null;
			}
			catch(System.Exception exp)
			{
				ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), 
					"UpdateCatalogJob", exp, null);
				ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
				return ErrorCollectionXML;
			}
		}

        /// <summary>
        /// Collects the catalog jobs for a cataloging machine across all tenants and returns them
        /// in one CATALOGJOBCOLLECTION through CatalogJobXML, sorted by an XSLT when any exist.
        /// Each tenant is searched under an impersonated Admin session that is signed out before
        /// the next tenant. Any impersonation, search or sign-out failure stops the whole scan.
        /// </summary>
        public string GetNewCatalogerJobs(string CatalogerMachineIP, bool IsPrimaryCataloger, out string CatalogJobXML)
        {
            string ErrorCollectionXML                   = null;
            XmlDocument XmlObj                          = null;
            XmlDocument ReturnXMLDocumentObj            = null;
            XmlNode ParentNode                          = null;
            StringBuilder XslFilePath                   = null;
            XslCompiledTransform SortCatalogJobListXSLT = null;
            StringReader CatalogJobStrReaderObj         = null;
            XPathDocument CatalogJobXPathDocumentObj    = null;
            XPathNavigator CatalogJobXPathNavigatorObj  = null;
            MemoryStream MemStreamObj                   = null;
            StreamReader StreamReaderObj                = null;
            XmlNodeList JobNodesList                    = null;
            InfrastructureEngineClass AdminUserObj      = null;
            InfrastructureEngineClass LoginIdentityUserObj = null;
            string EncyptedUname                        = null;
            string EncyptedPwd                          = null;
            string ImpersonationToken                   = null;
            ulong LoginSequenceID                       = 0ul;
            string UserDetails                          = null;
		    StringCollection Tenants                    = null;
            XPathDocument UserXPathDocumentObj          = null;
            XPathNavigator UserXPathNavigatorObj        = null;
            string SenderEmailAddress                   = null;
            string SenderFormattedName                  = null;

            try
            {
                XmlObj = new XmlDocument();
                ReturnXMLDocumentObj = new XmlDocument();
                Tenants = new StringCollection();
                
                // The out parameter is assigned first so every early return below has it set.
                // After a failed search it holds whatever that search left in it.
                CatalogJobXML = null;                
                AdminUserObj = new InfrastructureEngineClass(0, 0, null, null); //not needed to pass any argument since "Admin" is just validating itslef against the password

                // The system credentials are encrypted before SystemConnect, which fills
                // ImpersonationToken by reference. Each tenant's ImpersonateUser call reuses that
                // token.
                EncyptedUname = ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER");
                EncyptedPwd = ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER");

                ErrorXML = AdminUserObj.SystemConnect(EncyptedUname, EncyptedPwd, ref ImpersonationToken);                

                // ParentNode collects jobs from every tenant. It is created by
                // ReturnXMLDocumentObj but never appended to it.
                ParentNode = ReturnXMLDocumentObj.CreateElement("CATALOGJOBCOLLECTION");

                Tenants = CommonFunctions.GetAllTenants();

				for(int i=0;i<Tenants.Count;i++)
				{
	                // The sender fields are reset at the top of each pass so a tenant never
	                // inherits the previous tenant's sender.
	                SenderEmailAddress = null;
                    SenderFormattedName = null;
                    // Writes the inherited TenantName, so the search helper, the sign-out object
                    // and later calls on this instance all use this tenant.
                    TenantName = Tenants[i];

                    // Opens an Admin session for the current tenant. It returns LoginSequenceID
                    // for the later sign-out and UserDetails as USER XML.
                    ErrorXML = AdminUserObj.ImpersonateUser("Admin", TenantName, 
                        ImpersonationToken, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", 
                        CommonFunctions.GetCallerIdentity(), ref LoginSequenceID, ref UserDetails);

                    // Both a null error and non-null details are required. If either fails, the
                    // whole scan stops with the read-failed code rather than skipping the tenant.
                    if(ErrorXML == null && UserDetails != null)
                    {
                        UserXPathDocumentObj = new XPathDocument(new StringReader(UserDetails));
                        UserXPathNavigatorObj = UserXPathDocumentObj.CreateNavigator();

                        // The Admin user's ID replaces UserID for this tenant and is later stamped
                        // on every job as SenderID. A missing USERID or EMAILID node makes Value
                        // throw and sends control to the catch.
                        UserID = Convert.ToUInt64(UserXPathNavigatorObj.SelectSingleNode("USER/USERID").Value);
                        SenderEmailAddress = UserXPathNavigatorObj.SelectSingleNode("USER/EMAILID").Value;
                        SenderFormattedName = ALCommon.GetFormattedUserName(UserXPathNavigatorObj);
                    }                    
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(),
                            "GetNewCatalogerJobs", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }
			 
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "CATALOGJOBID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("CATALOGJOB", "ENTITY");
                    // Two STATUS values, Released and In-Progress, plus this machine's IP are
                    // added as filters. How filters on one column combine is decided by
                    // SearchHelper.
                    SearchObj.AddFilter("STATUS", "EQUALTO", "Released", false, "CATALOGJOB");
                    SearchObj.AddFilter("STATUS", "EQUALTO", "In-Progress", false, "CATALOGJOB");
                    SearchObj.AddFilter("CATALOGERMACHINEIP", "EQUALTO", CatalogerMachineIP, false, "CATALOGJOB");

                    // Only a primary cataloger adds the empty CATALOGERMACHINEIP filter alongside
                    // its own IP.
                    if(IsPrimaryCataloger == true)
                    {
                        SearchObj.AddFilter("CATALOGERMACHINEIP", "EQUALTO", "", false, "CATALOGJOB");
                    }
                    SearchObj.AddFields("ENTITY", null, "CATALOGJOB");
                    // The creator's login name and user ID are pulled in through the
                    // CATALOGJOB_CREATOR relation, alongside the job's own fields.
                    SearchObj.AddFields("LOGINNAME", "CATALOGJOB.CATALOGJOB_CREATOR");
                    SearchObj.AddFields("USERID", "CATALOGJOB.CATALOGJOB_CREATOR");
                    CatalogJobXML = null;

                    ErrorXML = SearchObj.DoSearch(ref CatalogJobXML);

				    if(ErrorXML != null)
				    {
					    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), 
						    "GetNewCatalogerJobs", null, ErrorXML);
					    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
					    return ErrorCollectionXML;
				    }

                    // XmlObj is reused per tenant. LoadXml replaces its previous content, so each
                    // pass starts from this tenant's results only.
                    XmlObj.LoadXml(CatalogJobXML);

                    // The predicate tests the text of the child TYPEOFJOB element, so a job
                    // lacking that element is kept.
                    JobNodesList = XmlObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB[TYPEOFJOB='COPY' or TYPEOFJOB='MOVE']");

                    // Copy and move jobs are removed before the tenant and sender attributes are
                    // added, so a cataloging machine never receives them. The removal loop is safe
                    // because reading Count loads the whole list before any node is removed.
                    for(int j = JobNodesList.Count - 1; j >= 0; j--)
                    {
                        JobNodesList[j].ParentNode.RemoveChild(JobNodesList[j]);
                    }

                    // Jobs are selected again after the removal so only the remaining ones are
                    // tagged.
                    JobNodesList = XmlObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB");

                    foreach(XmlNode CatalogJobNode in JobNodesList)
                    {
                        //Update all the job nodes with tenant name and sender details
                        ((XmlElement)CatalogJobNode).SetAttribute("TenantName", TenantName);
                        ((XmlElement)CatalogJobNode).SetAttribute("SenderName", SenderFormattedName);
                        ((XmlElement)CatalogJobNode).SetAttribute("SenderEmail", SenderEmailAddress);
                        ((XmlElement)CatalogJobNode).SetAttribute("SenderID", UserID.ToString());
                    }
                    
                    // Appending to InnerXml serializes the jobs gathered so far, adds this
                    // tenant's jobs and reparses the result. For example, two jobs from tenant A
                    // and one from tenant B leave three CATALOGJOB children, each with its own
                    // TenantName attribute.
                    if(JobNodesList.Count > 0)
                    {
                        ParentNode.InnerXml += XmlObj.DocumentElement.InnerXml;
                    }

                    // Sign-out uses a new engine object built with this tenant's session and user.
                    // It ends the session opened by ImpersonateUser.
                    LoginIdentityUserObj = new InfrastructureEngineClass(LoginSequenceID, UserID, Language, TenantName);
                    ErrorXML = LoginIdentityUserObj.SignOut(LoginSequenceID);

                    if(ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_SIGNOUTFAILED", this.GetType().ToString(),
                            "GetNewCatalogerJobs", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }
                }

                //Now sort all the catalog jobs
                if(ParentNode.SelectSingleNode("CATALOGJOB") != null)
                {
                    XslFilePath                 = new StringBuilder();
                    SortCatalogJobListXSLT      = new XslCompiledTransform();
                    MemStreamObj            	= new MemoryStream();
                    CatalogJobStrReaderObj		= new StringReader(ParentNode.OuterXml);            
                    CatalogJobXPathDocumentObj  = new XPathDocument(CatalogJobStrReaderObj);

                    // The stylesheet is loaded from the installation directory on every call that
                    // has jobs to sort.
                    XslFilePath.AppendFormat(@"{0}\XSLT\DAM\SortCatalogJobList.xslt", ALCommon.GetInstallationDir());
                    SortCatalogJobListXSLT.Load(XslFilePath.ToString());

                    CatalogJobXPathNavigatorObj = CatalogJobXPathDocumentObj.CreateNavigator();
                    // The transform writes into MemStreamObj and leaves its position at the end.
                    SortCatalogJobListXSLT.Transform(CatalogJobXPathNavigatorObj, null, MemStreamObj);

                    // Rewinding to 0 is required; without it, ReadToEnd would read nothing.
                    MemStreamObj.Position       = 0;
                    StreamReaderObj             = new StreamReader(MemStreamObj);
                    CatalogJobXML               = StreamReaderObj.ReadToEnd();
                }
                else
                {
                    // With no jobs, the output is the OuterXml of ReturnXMLDocumentObj, to which
                    // ParentNode was never attached.
                    CatalogJobXML               = ReturnXMLDocumentObj.OuterXml;
                }

                return null;
            }
            catch(System.Exception exp)
            {
                // Any exception clears the out value so partial results are not returned, and it
                // is reported under the creation-failed code.
                CatalogJobXML = null;

                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBCREATIONFAILED", this.GetType().ToString(), 
                    "GetNewCatalogerJobs", exp, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Builds a TENANTCOLLECTION with one child element per tenant, named by the tenant name,
        /// holding that tenant's file format search results. It uses the same connect, impersonate,
        /// search and sign-out cycle as GetNewCatalogerJobs, without sender details.
        /// </summary>
        public string GetAllFileFormats(out string FileFormatXML)
        {
            string ErrorCollectionXML           = null;
            XmlDocument XmlObj                  = null;
            XmlDocument ReturnXMLDocumentObj    = null;
            XmlNode ParentNode                  = null;
            XmlNode TenantNode                  = null;
            InfrastructureEngineClass AdminUserObj = null;
            InfrastructureEngineClass LoginIdentityUserObj = null;
            string EncyptedUname                = null;
            string EncyptedPwd                  = null;
            string ImpersonationToken           = null;
            XmlDocument UserDetailsXMLDOM       = null;
            ulong LoginSequenceID               = 0ul;
            string UserDetails                  = null;
		    StringCollection Tenants            = null;

            try
            {
                FileFormatXML               = null;
                XmlObj                      = new XmlDocument();
                ReturnXMLDocumentObj        = new XmlDocument();
                UserDetailsXMLDOM           = new XmlDocument();
                Tenants = new StringCollection();

                AdminUserObj = new InfrastructureEngineClass(0, 0, null, null); //not needed to pass any argument since "Admin" is just validating itslef against the password

                EncyptedUname = ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER");
                EncyptedPwd = ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER");

                ErrorXML = AdminUserObj.SystemConnect(EncyptedUname, EncyptedPwd, ref ImpersonationToken);                                

                ParentNode = ReturnXMLDocumentObj.CreateElement("TENANTCOLLECTION");

                Tenants = CommonFunctions.GetAllTenants();

				for(int i=0;i<Tenants.Count;i++)
				{
					TenantName = Tenants[i];

                    ErrorXML = AdminUserObj.ImpersonateUser("Admin", TenantName, 
                        ImpersonationToken, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", 
                        CommonFunctions.GetCallerIdentity(), ref LoginSequenceID, ref UserDetails);

                    if(ErrorXML == null && UserDetails != null)
                    {
                        // UserDetailsXMLDOM is reused per tenant. Only USERID is read, and it
                        // becomes the UserID for the search and the sign-out.
                        UserDetailsXMLDOM.LoadXml(UserDetails);
                        UserID = Convert.ToUInt64(UserDetailsXMLDOM.SelectSingleNode("USER/USERID").InnerText);
                    }                    
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_FILEFORMATREADFAILED", this.GetType().ToString(),
                            "GetAllFileFormats", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }
			 
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "FILEFORMATID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("FILEFORMAT", "ENTITY");
                    // Excludes the record with FILEFORMATID 0 and returns all others, sorted by ID
                    // in ascending order.
                    SearchObj.AddFilter("FILEFORMATID", "NOTEQUALTO", "0", false, "FILEFORMAT");
                    SearchObj.AddFields("ENTITY", null, "FILEFORMAT");
                    FileFormatXML = null;

                    ErrorXML = SearchObj.DoSearch(ref FileFormatXML);

				    if(ErrorXML != null)
				    {
					    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_FILEFORMATREADFAILED", this.GetType().ToString(), 
						    "GetAllFileFormats", null, ErrorXML);
					    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
					    return ErrorCollectionXML;
				    }

                    XmlObj.LoadXml(FileFormatXML);
                    // Unlike the facet mapping method, the tenant name is used as the element name
                    // without uppercasing.
                    TenantNode = ReturnXMLDocumentObj.CreateElement(TenantName);
                    // InnerXml drops the search result's collection wrapper, so the tenant element
                    // holds the result's child elements directly.
                    TenantNode.InnerXml = XmlObj.DocumentElement.InnerXml;
                    ParentNode.AppendChild(TenantNode);

                    LoginIdentityUserObj = new InfrastructureEngineClass(LoginSequenceID, UserID, Language, TenantName);
                    ErrorXML = LoginIdentityUserObj.SignOut(LoginSequenceID);

                    if(ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_SIGNOUTFAILED", this.GetType().ToString(),
                            "GetAllFileFormats", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }
                }

                // Serialized from ParentNode itself, since it was never appended to
                // ReturnXMLDocumentObj.
                FileFormatXML = ParentNode.OuterXml;
                return null;
            }
            catch(System.Exception exp)
            {
                FileFormatXML = null;

                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_FILEFORMATREADFAILED", this.GetType().ToString(), 
                    "GetAllFileFormats", exp, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

		/// <summary>
		/// Cancels each listed job that is still Released by sending a minimal status update
		/// through UpdateCatalogJob. A job not found as Released gets an error entry but does not
		/// stop the loop. The collector's XML is returned whether or not any error was added.
		/// </summary>
		public string CancelCatalogJobs(string CatalogJobIDListXML) 
		{
			string ErrorCollectionXML					= null;
			XmlDocument XMLDOMObj						= null;
			XmlNodeList RequestedCatalogJobIDListNode	= null;
			StringBuilder CancelCatalogJobsXML			= null;
			XmlDocument SearchResultXMLDOMObj			= null;
			string SearchResultXML						= null;
            
			try
			{
				QMQueueObj = new OperationQueue(false);
				XMLDOMObj = new XmlDocument();
				XMLDOMObj.XmlResolver = null;
                CancelCatalogJobsXML = new StringBuilder();
                SearchResultXMLDOMObj = new XmlDocument();
                XMLDOMObj.LoadXml(CatalogJobIDListXML);				
				RequestedCatalogJobIDListNode = XMLDOMObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB/CATALOGJOBID");

				foreach(XmlNode CatalogJobIDNode in RequestedCatalogJobIDListNode)
				{
					// The builder is cleared for each job so each update carries exactly one
					// CATALOGJOB element.
					CancelCatalogJobsXML.Remove(0, CancelCatalogJobsXML.Length);
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets   = false;
                    SearchObj.SortColumnName    = "CATALOGJOBID";
                    SearchObj.SortOrder         = "ASC";
                    SearchObj.MaxResultSize     = 1;
					SearchObj.Init("CATALOGJOB", "ENTITY");
					SearchObj.AddFilter("CATALOGJOBID", "EQUALTO", CatalogJobIDNode.InnerText, false, "CATALOGJOB");
					SearchObj.AddFilter("STATUS", "EQUALTO", "Released", false, "CATALOGJOB");
					SearchObj.AddFields("ENTITY", null, "CATALOGJOB");
                    SearchResultXML = null;
					ErrorXML = SearchObj.DoSearch(ref SearchResultXML);
                
					// A failed search stops the loop, so jobs later in the list are not processed.
					if(ErrorXML != null)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBREADFAILED", this.GetType().ToString(), 
							"CancelCatalogJobs", null, ErrorXML);
						ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
						return ErrorCollectionXML;
					}

					SearchResultXMLDOMObj.LoadXml(SearchResultXML);
					if(SearchResultXMLDOMObj.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB") != null)
					{
						CancelCatalogJobsXML.Append("<CATALOGJOB>");
						// The ID is escaped because it is copied from caller XML into hand-built
						// markup. For job 17 the update becomes a CATALOGJOB holding CATALOGJOBID
						// 17 and STATUS Cancelled.
						CancelCatalogJobsXML.AppendFormat("<CATALOGJOBID>{0}</CATALOGJOBID>", SecurityElement.Escape(CatalogJobIDNode.InnerText));
						CancelCatalogJobsXML.Append("<STATUS>Cancelled</STATUS>");
						CancelCatalogJobsXML.Append("</CATALOGJOB>");
						// UpdateCatalogJob repeats the cancelled check and appends its own errors
						// to the same collector. It returns non-null only when it reports a
						// failure.
						ErrorXML = UpdateCatalogJob(CancelCatalogJobsXML.ToString());

						// An update failure is recorded, and the loop moves on to the next ID.
						if(ErrorXML != null)
						{
							ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), 
								"CancelCatalogJobs", null, ErrorXML);
						}
					}
                    else
                    {
                        // The job ID and message go to CommonFunctionsObj before the error is
                        // appended. This branch covers IDs that do not exist as well as jobs no
                        // longer in Released status.
                        CommonFunctionsObj.FormExtraInformationNode(CatalogJobIDNode.InnerText, "", "Only released jobs can be marked as canceled.");
                        ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBPROCESSINGHASALREADYSTARTED", this.GetType().ToString(), 
                            "CancelCatalogJobs", null, null);
                    }
				}
				ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
				return ErrorCollectionXML;
			}
			catch(System.Exception exp)
			{
				ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), 
					"CancelCatalogJobs", exp, null);
				ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
				return ErrorCollectionXML;
			}
		}

		/// <summary>
		/// Deletes the listed jobs in one OMInterface execution. The queue holds one ENTITY/DELETE
		/// per ID, followed by a BATCHUPDATE that marks the same IDs as deleted. As in
		/// CancelCatalogJobs, the collector's XML is returned on every non-exception path.
		/// </summary>
		public string DeleteCatalogJobs(string CatalogJobIDListXML) 
		{
			string ErrorCollectionXML					= null;
			XmlDocument XMLDOMObj						= null;
			XmlNodeList CatalogJobIDNodeList			= null;
            StringBuilder CatalogJobIDListXPathBuilder  = null;
            // Empty before the first ID and a comma after it, so the list has no leading or
            // trailing separator.
            string CatalogJobIDSeparator                = "";
            StringBuilder CatalogJobDeleteXMLBuilder	= null;

			try
			{
				QMQueueObj = new OperationQueue(false);
				XMLDOMObj = new XmlDocument();
				XMLDOMObj.XmlResolver = null;
                CatalogJobIDListXPathBuilder = new StringBuilder(50);
                CatalogJobDeleteXMLBuilder = new StringBuilder(100);
                
				XMLDOMObj.LoadXml(CatalogJobIDListXML);				
				CatalogJobIDNodeList = XMLDOMObj.SelectNodes("CATALOGJOBCOLLECTION/CATALOGJOB/CATALOGJOBID");

				foreach(XmlNode CatalogJobIDNode in CatalogJobIDNodeList)
				{
					OperObj = new Operation("ENTITY","DELETE");
					OperObj.AddParameter("ENTITYID", CatalogJobIDNode.InnerText);
					OperObj.AddParameter("ENTITYTYPENAME", "CATALOGJOB");
					QMQueueObj.AddOperation(OperObj);

                    // Each ID is converted to an unsigned 64-bit number before it goes into the
                    // filter. A non-numeric or negative ID throws, and the catch reports it before
                    // anything executes. For IDs 12 and 7 the text becomes 12,7.
                    CatalogJobIDListXPathBuilder.AppendFormat("{0}{1}", CatalogJobIDSeparator, Convert.ToUInt64(CatalogJobIDNode.InnerText));
                    if(CatalogJobIDSeparator == "")
                    {
                        CatalogJobIDSeparator = ",";
                    }
				}

                CatalogJobDeleteXMLBuilder.Append("<ENTITYCOLLECTION><JOBDETAILS AuthorizationRequired=\"FALSE\">");
				// The list is wrapped in parentheses for the IN operator, giving (12,7) in the
				// example above, and MARKASDELETED is set to 1.
				CatalogJobDeleteXMLBuilder.AppendFormat(@"
	                                <FILTERLIST>
		                                <FILTER>
			                                <EXPRESSION>CATALOGJOBID</EXPRESSION>
			                                <OPERATOR>IN</OPERATOR>
			                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
		                                </FILTER>
	                                </FILTERLIST><MARKASDELETED>1</MARKASDELETED></JOBDETAILS></ENTITYCOLLECTION>", CatalogJobIDListXPathBuilder);

                OperObj = new Operation("ENTITY", "BATCHUPDATE");
                OperObj.AddParameter("INPUTXML", CatalogJobDeleteXMLBuilder.ToString());
                QMQueueObj.AddOperation(OperObj);

                // All deletes and the batch update are serialized together and run in a single
                // Execute call.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBDELETEFAILED", this.GetType().ToString(),
                        "DeleteCatalogJobs", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }				
				
				ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
				return ErrorCollectionXML;
			}
			catch(System.Exception exp)
			{
				ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBDELETEFAILED", this.GetType().ToString(), 
					"DeleteCatalogJobs", exp, null);
				ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
				return ErrorCollectionXML;
			}
		}

		/// <summary>
		/// Reads each tenant's MetadataFacetMapping.xml from its configuration folder and nests it
		/// under a tenant element named with the uppercased tenant name, all inside
		/// TENANTCOLLECTION. Tenants without the file are skipped. This method opens no sessions
		/// and does not change UserID or TenantName.
		/// </summary>
		public string GetTenantwiseXMPFacetConfigXML(out string XMPFacetConfigXML)
		{
			StringBuilder FacetConfigFilePath           = null;
			XmlDocument XMLDOMObj                       = null;			
			XmlDocument ReturnXMLDocumentObj            = null;
			XmlNode XMPFacetConfigParentNode            = null;
			XmlNode TenantsNode                         = null;
            string ErrorCollectionXML                   = null;
            StringCollection Tenants                    = null;
            try
            {
				XMLDOMObj							= new XmlDocument();
                FacetConfigFilePath                 = new StringBuilder(20);           
                ReturnXMLDocumentObj                = new XmlDocument();
                Tenants                             = new StringCollection();
                Tenants                             = CommonFunctions.GetAllTenants();
                // The parent is created only when there is at least one tenant, and the output
                // stays null when there are none. With tenants but no mapping files, the result is
                // an empty TENANTCOLLECTION.
                if (Tenants.Count > 0)
                {
                    XMPFacetConfigParentNode = ReturnXMLDocumentObj.CreateElement("TENANTCOLLECTION");
                }

				for(int i=0;i<Tenants.Count;i++)
				{
					// The path builder is cleared on each pass so only the current tenant's path
					// is built.
					FacetConfigFilePath.Remove(0, FacetConfigFilePath.Length);
                    FacetConfigFilePath.AppendFormat(@"{0}\MetadataFacetMapping.xml", ALCommon.GetTenantConfigurationPath(Tenants[i]));

                    if(File.Exists(FacetConfigFilePath.ToString()) == true)
                    {
						// XMLDOMObj is reused; Load replaces its content with the file.
						XMLDOMObj.Load(FacetConfigFilePath.ToString());
                        TenantsNode = ReturnXMLDocumentObj.CreateElement(Tenants[i].ToUpper());
                        // OuterXml keeps the file's root element, so tenant t1 becomes a T1
                        // element wrapping that root. GetAllFileFormats, by contrast, drops the
                        // wrapper.
                        TenantsNode.InnerXml = XMLDOMObj.DocumentElement.OuterXml;

                        XMPFacetConfigParentNode.AppendChild(TenantsNode);
                    }
                }

                if (Tenants.Count > 0)
                {
                    XMPFacetConfigXML = XMPFacetConfigParentNode.OuterXml;
                }
                else
                {
                    XMPFacetConfigXML = null;
                }
                return null;
            }
            catch (System.Exception exp)
            {
                XMPFacetConfigXML   = null;

                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_XMP_FACET_MAPPING_READ_FAILED", this.GetType().ToString(),
                    "GetTenantwiseXMPFacetConfigXML", exp, null);
                ErrorCollectionXML  = ALEngineErrorObj.ErrorCollectionXML;

                return ErrorCollectionXML;
            }
		}

        /// <summary>
        /// Deletes one JOBDETAILS entity by ID through a single ENTITY/DELETE operation, and
        /// returns null on success.
        /// </summary>
        public string DeleteJobDetails(string JobDetailsID)
        {
            try
            {
                QMQueueObj = new OperationQueue(false);

                OperObj = new Operation("ENTITY", "DELETE");
                OperObj.AddParameter("ENTITYID", JobDetailsID);
                OperObj.AddParameter("ENTITYTYPENAME", "JOBDETAILS");
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_JOBDETAILSDELETEFAILED", this.GetType().ToString(),
                        "DeleteJobDetails", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (System.Exception exp)
            {
                // Exceptions are reported with the catalog-job delete code, while a returned error
                // uses the job-details code.
                ALEngineErrorObj.AppendError("DAMENGINE_CATALOGER_CATALOGJOBDELETEFAILED", this.GetType().ToString(),
                    "DeleteJobDetails", exp, null);

                return ALEngineErrorObj.ErrorCollectionXML;
            }

            return null;
        }

		#endregion
	}
}
