/*
 * Manages artwork batch jobs by turning each request into XML for Framework.OMInterface and
 * reading the XML that comes back. Create and update wrap the caller's job XML in a one-operation
 * queue, and the read builds a JOBID search. CalculateJobProgress reads a job and the statuses of
 * its linked artworks, derives the job's new status and counts, and writes them back.
 * HandlePostProcessing reads the job's stored status and configuration and, when e-mail on
 * completion is asked for, gathers recipient user IDs and stamps a notification, so it sees
 * whatever status was last written, for example by CalculateJobProgress. Results travel through
 * ref or out parameters, while the return value carries error XML, or null when the step succeeds.
 */
using System;
using System.Collections.Specialized;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine // Namespace declaration
{
	/// <summary>
	/// Summary description for ArtworkJobEngine
	/// </summary>
	public class ArtworkJobEngine : ALBaseEngine
	{
		#region Variables
		/// <summary>
		/// Error collector. CreateArtworkJob, GetArtworkJob and UpdateArtworkJob each replace it on
		/// entry, so errors from one call are not carried into the next.
		/// </summary>
		ALErrorCommon objErrorCommon;		// Error Common object
		/// <summary>
		/// Holds the error collection XML from the most recent caught exception. It stays set
		/// between calls and is passed back into AppendError as its last argument.
		/// </summary>
		string ReturnErrorXML;				// Return Error code
		#endregion Variables
		
		#region Constructors
		
		/// <summary>
		/// Empty Constructor
		/// </summary>
		public ArtworkJobEngine()
		{
		}
		
		
		/// <summary>
		/// Overloaded Constructor
		/// </summary>
		/// <param name="UserID">User ID</param>
		/// <param name="Language">Language</param>
		/// <param name="TenantName">Tenant Name</param>
		public ArtworkJobEngine(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
		{
		}
		/// <summary>
		/// Constructor with SessionID 
		/// </summary>
		/// <param name="SessionID">User Session ID</param>
		/// <param name="UserID">User ID</param>
		/// <param name="Language">Language</param>
		/// <param name="TenantName">Tenant Name</param>
		public ArtworkJobEngine(ulong SessionID, ulong UserID, string Language, string TenantName, string SolutionName) : base(SessionID, UserID, Language, TenantName, SolutionName)
		{
			// Only this constructor sets the collector here. The methods that use it create their
			// own before any error can be appended.
			objErrorCommon = new ALErrorCommon();
		}
		#endregion Constructors

		#region ArtworkJob Public Methods

		/// <summary>
		/// Function		: CreateArtworkJob
		/// </summary>
		/// <param name="JobDetailsXML">Details of Job to be inserted in batch xml format</param>
		/// <returns>
		/// null on success or xml error in case of failure
		/// </returns>
		public string CreateArtworkJob(ref string JobDetailsXML)
		{
			OperationQueue objOPQueueInsert = null;
			Operation objOperation = null;
			string InputXML = null;
			Framework.OMInterface objOMInterface = null;
			string str_resultXML= null;
			
			try
			{
				// Paired with the "Ends" entry in the finally block, so a start and end entry are
				// logged even when the method returns early or throws.
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJob.cs", SessionID.ToString(), "Engine CreateArtworkJob Starts");
				objErrorCommon = new ALErrorCommon();
				// The queue holds a single CREATEDATA operation whose INPUTXML parameter is the
				// caller's job XML unchanged.
				objOPQueueInsert = new OperationQueue(false);
				objOperation = new Operation("ENTITY", "CREATEDATA");
				objOperation.AddParameter("INPUTXML", JobDetailsXML);
				objOPQueueInsert.AddOperation(objOperation);
				// The whole queue is serialized to XML, and that string is what OMInterface
				// executes.
				InputXML = objOPQueueInsert.Xml;
				objOMInterface = new Framework.OMInterface(UserID, Language, TenantName);
				// A non-null return from Execute means failure. InputXML is passed by ref, and on
				// success it holds the reply that is read below.
				str_resultXML = objOMInterface.Execute(ref InputXML);
				if(str_resultXML!=null)
				{
					// The framework's error XML becomes the inner detail of a new failure entry,
					// and the caller receives the full collection rather than the raw framework
					// text.
					objErrorCommon.AppendError("APENGINE_ARTWORKJOB_CREATEARTWORKJOB_FAILED", this.GetType().ToString(), "CreateArtworkJob", null, str_resultXML);
					return(objErrorCommon.ErrorCollectionXML);
				}

				// On success the caller's JobDetailsXML is overwritten with the processed
				// CREATEDATA reply, which is how the caller gets back what the create returned.
				JobDetailsXML = ArtworkProducerEngine.ProcessReturnXML(ref InputXML,"CREATEDATA");
				return null;
			}
			catch(Exception Ex)
			{
				// Any exception, including one from ProcessReturnXML, ends up here, so the caller
				// always receives a string and never an exception from this method.
				objErrorCommon.AppendError("APENGINE_ARTWORKJOB_CREATEARTWORKJOB_EXCEPTION", this.GetType().ToString(), "CreateArtworkJob", Ex, ReturnErrorXML);
				ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
				return(ReturnErrorXML);
			}
			finally
			{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJob.cs", SessionID.ToString(), "Engine CreateArtworkJob Ends");
			}
		}

		/// <summary>
		/// Function		: GetArtworkJob
		/// Description		: This function gets details of a Job by passing the JobID as parameters
		/// </summary>
		/// <param name="JobID">JobID of the job required</param>
		/// <param name="FieldCollectionXML">Collection of Fields to be retrieved</param>
		/// <param name="ReturnJobDetailXML">Output XML will be put in this</param>
		public string GetArtworkJob(ulong JobID, string FieldCollectionXML, out string ReturnJobDetailXML)
		{
			StringBuilder strBuilderSearchXML = null;
			Framework.OMInterface obj_OM = null;
			string str_resultXML = null;
			string ret_XML = null;
			try
			{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJob.cs", SessionID.ToString(), "Engine GetArtworkJob Starts");
				objErrorCommon = new ALErrorCommon();
				strBuilderSearchXML = new StringBuilder();

				//Create query xml
				strBuilderSearchXML.Append("<SEARCH>");
				// Searches the ARTWORKJOB entity for the single row whose JOBID equals the given
				// value.
				strBuilderSearchXML.Append("<TARGETOBJECT>ARTWORKJOB</TARGETOBJECT>");
				strBuilderSearchXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
				
				strBuilderSearchXML.Append("<FILTERLIST><FILTER>");
				strBuilderSearchXML.Append("<FIELDNAME>JOBID</FIELDNAME>");
				strBuilderSearchXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
				// JobID is a ulong, so its text form contains only digits and is placed in the XML
				// without escaping.
				strBuilderSearchXML.Append("<FIELDVALUE>" + JobID.ToString() + "</FIELDVALUE>");
				strBuilderSearchXML.Append("<NAVIGATIONPATH>ARTWORKJOB</NAVIGATIONPATH>");
				strBuilderSearchXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
				strBuilderSearchXML.Append("</FILTER></FILTERLIST>");
				//End search

				strBuilderSearchXML.Append("</SEARCH>");

				obj_OM = new Framework.OMInterface(UserID,Language,TenantName);
				
				//Execute query
				if(FieldCollectionXML!=null && FieldCollectionXML!="")
				{
					// A field collection limits which fields come back. A null or empty string is
					// passed on as null, which leaves the field choice to GetData.
					str_resultXML = obj_OM.GetData(strBuilderSearchXML.ToString(),FieldCollectionXML,ref ret_XML);
				}
				else
				{
					str_resultXML = obj_OM.GetData(strBuilderSearchXML.ToString(),null,ref ret_XML);
				}
				
				// As with Execute, a non-null return from GetData means the search failed, and
				// ret_XML is then not used.
				if(str_resultXML != null)
				{
					// The out parameter is set to an empty string on every failure path, so
					// callers never see it unassigned or holding partial data.
					ReturnJobDetailXML = "";
					objErrorCommon.AppendError("APENGINE_ARTWORKJOB_GETARTWORKJOB_FAILED",this.GetType().ToString(),"GetArtworkJob",null, str_resultXML );
					return objErrorCommon.ErrorCollectionXML;
				}

				// On success the search result XML written by GetData through ret_XML goes
				// straight to the caller.
				ReturnJobDetailXML = ret_XML;
				return null;
			}
			catch(Exception Ex)
			{
				ReturnJobDetailXML = "";
				objErrorCommon.AppendError("APENGINE_ARTWORKJOB_GETARTWORKJOB_EXCEPTION",this.GetType().ToString(),"GetArtworkJob",Ex, ReturnErrorXML );
				ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJob.cs", SessionID.ToString(), "Engine GetArtworkJob Ends");
			}
		}

		/// <summary>
		/// Function		: UpdateArtworkJob
		/// </summary>
		/// <param name="JobDetailsXML">Details of Job to be updated in batch xml format</param>
		public string UpdateArtworkJob(ref string JobDetailsXML)
		{
			OperationQueue objOPQueueInsert = null;
			Operation objOperation = null;
			string InputXML = null;
			Framework.OMInterface objOMInterface = null;
			string str_resultXML= null;
			
			try
			{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJob.cs", SessionID.ToString(), "Engine UpdateArtworkJob Starts");
				objErrorCommon = new ALErrorCommon();
				objOPQueueInsert = new OperationQueue(false);
				// Same flow as CreateArtworkJob, but with UPDATEDATA. The caller's XML is not
				// rewritten afterwards even though it is passed by ref.
				objOperation = new Operation("ENTITY", "UPDATEDATA");
				objOperation.AddParameter("INPUTXML", JobDetailsXML);
				objOPQueueInsert.AddOperation(objOperation);
				InputXML = objOPQueueInsert.Xml;
				objOMInterface = new Framework.OMInterface(UserID, Language, TenantName);
				// Only the return value is checked. The reply left in InputXML is discarded.
				str_resultXML = objOMInterface.Execute(ref InputXML);
				if(str_resultXML!=null)
				{
					objErrorCommon.AppendError("APENGINE_ARTWORKJOB_UPDATEARTWORKJOB_FAILED", this.GetType().ToString(), "UpdateArtworkJob", null, str_resultXML);
					return(objErrorCommon.ErrorCollectionXML);
				}

				return null;
			}
			catch(Exception Ex)
			{
				objErrorCommon.AppendError("APENGINE_ARTWORKJOB_UPDATEARTWORKJOB_EXCEPTION", this.GetType().ToString(), "UpdateArtworkJob", Ex, ReturnErrorXML);
				ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
				return(ReturnErrorXML);
			}
			finally
			{
				ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJob.cs", SessionID.ToString(), "Engine UpdateArtworkJob Ends");
			}
		}

		/// <summary>
		/// Function		: CalculateJobProgress
		/// </summary>
		/// <param name="BatchJobID">Batch Job ID</param>
		/// <param name="OldJobStatus">Job Status before recalculation</param>
		/// <param name="NewJobStatus">Job Status after recalculation</param>
		public string CalculateJobProgress(string BatchJobID, out BatchJobStatus OldJobStatus, out BatchJobStatus NewJobStatus)
		{
			// These defaults are what the caller receives if the search fails below. OldJobStatus
			// stays InProgress unless the stored status reads DONE or ERROR.
			NewJobStatus = BatchJobStatus.Error;
			OldJobStatus = BatchJobStatus.InProgress;
			string str_resultXML=null;
			string RetrievedJobsXML=null;
			StringBuilder strBuilderSearch = new StringBuilder();
			// Uses the hierarchical search form. It reads the job's ID and status plus the ID and
			// status of each artwork reached through ARTWORKJOB_ARTWORK. BatchJobID is escaped
			// because it is a free string placed inside XML.
			strBuilderSearch.AppendFormat(
				@"<SEARCH>
                                        <TARGETOBJECT>ARTWORKJOB</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>JOBID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                    <FILTERID>1</FILTERID>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>JOBID</FIELDNAME>
                                                    <ALIAS>JOBID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>JOBSTATUS</FIELDNAME>
                                                    <ALIAS>JOBSTATUS</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='ARTWORKJOB_ARTWORK'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ARTWORKID</FIELDNAME>
                                                        <ALIAS>ARTWORKID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ARTWORKSTATUS</FIELDNAME>
                                                        <ALIAS>ARTWORKSTATUS</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                      </SEARCH>"
				, SecurityElement.Escape(BatchJobID) );
			Welbeza.Framework.OMInterface obj_OM = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
			// There is no try block in this method, so exceptions from the search, parsing or
			// XPath calls reach the caller. A failure string returned by the framework is passed
			// back as is.
			str_resultXML = obj_OM.GetHierarchialData(strBuilderSearch.ToString(),ref RetrievedJobsXML);
			if(str_resultXML != null)
			{
				return str_resultXML;
			}

			XPathDocument objXPathDoc_SearchResults = new XPathDocument(new System.IO.StringReader(RetrievedJobsXML));
			XPathNavigator objXPathNav_SearchResults = objXPathDoc_SearchResults.CreateNavigator();
			

			// The job's stored status decides OldJobStatus. The comparison ignores case, and any
			// text other than DONE or ERROR keeps the InProgress default.
			string JobStatus = objXPathNav_SearchResults.SelectSingleNode("ARTWORKJOBCOLLECTION/ARTWORKJOB/JOBSTATUS").InnerXml;
			switch(JobStatus.ToUpper())
			{
				case "DONE":
					OldJobStatus = BatchJobStatus.Done;
					break;

				case "ERROR":
					OldJobStatus = BatchJobStatus.Error;
					break;
			}

			// Total number of artworks linked to the job. The three selects below count the
			// subsets by status.
			XPathNodeIterator ObjXPathNodeIterator_ArtworkJobNodes = objXPathNav_SearchResults.Select("ARTWORKJOBCOLLECTION/ARTWORKJOB/ARTWORKJOB_ARTWORK/ARTWORK");
			int ArtworkCount = ObjXPathNodeIterator_ArtworkJobNodes.Count;

			// XPath 1.0 has no upper-case function, so translate() maps a–z to A–Z to compare
			// statuses without regard to case. Values with leading or trailing spaces will not
			// match.
			ObjXPathNodeIterator_ArtworkJobNodes = objXPathNav_SearchResults.Select("ARTWORKJOBCOLLECTION/ARTWORKJOB/ARTWORKJOB_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ARTWORK GENERATED']]");
			int ArtworkDone = ObjXPathNodeIterator_ArtworkJobNodes.Count;

			ObjXPathNodeIterator_ArtworkJobNodes = objXPathNav_SearchResults.Select("ARTWORKJOBCOLLECTION/ARTWORKJOB/ARTWORKJOB_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ERROR']]");
			int ArtworkError = ObjXPathNodeIterator_ArtworkJobNodes.Count;

			ObjXPathNodeIterator_ArtworkJobNodes = objXPathNav_SearchResults.Select("ARTWORKJOBCOLLECTION/ARTWORKJOB/ARTWORKJOB_ARTWORK/ARTWORK [ARTWORKSTATUS[ translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'ARTWORK GENERATION IN PROGRESS']]");
			int ArtworkInProgress = ObjXPathNodeIterator_ArtworkJobNodes.Count;

			// Any artwork whose status is none of the three known values counts as in progress.
			// For example, with 10 artworks, 5 generated, 1 error and 2 in progress, the 2
			// unmatched artworks are added, giving 4 in progress.
			ArtworkInProgress = ArtworkInProgress + (ArtworkCount- (ArtworkDone+ArtworkError+ArtworkInProgress));


			// Priority is any in progress first, then any error, then all done. So 4 in progress
			// and 1 error gives InProgress, and the job only becomes Error once nothing is still
			// running.
			if(ArtworkInProgress >0)
			{
				NewJobStatus = BatchJobStatus.InProgress;
			}
			else if(ArtworkError >0)
			{
				NewJobStatus = BatchJobStatus.Error;
			}
			else if(ArtworkDone == ArtworkCount)
			{
				// With zero artworks every count is 0, so this branch is taken and an empty job is
				// marked Done.
				NewJobStatus = BatchJobStatus.Done;
			}
			else
			{
				NewJobStatus = BatchJobStatus.InProgress;
			}

			StringBuilder strBuilder_CurrentDateTime = new StringBuilder();
			// Builds the current local time as separate DAY/MONTH/YEAR/HOUR/MINUTE/SECOND elements
			// without zero padding. DateTime.Now is read once per part, so the parts may come from
			// slightly different moments.
			strBuilder_CurrentDateTime.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND>",
				DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), 
				DateTime.Now.Hour.ToString(),DateTime.Now.Minute.ToString(),DateTime.Now.Second.ToString() );
			
			StringBuilder strBuilder_JobCounts = new StringBuilder();
			// Counts are joined with '$' in the order done, in progress, error, total. The earlier
			// example gives "5$4$1$10", with in progress already including unmatched artworks.
			strBuilder_JobCounts.AppendFormat("{0}${1}${2}${3}",
				ArtworkDone, ArtworkInProgress, ArtworkError, ArtworkCount);

			StringBuilder strBuilderUpdate = new StringBuilder();
			// The format arguments are passed in the order counts, ID, time, so the placeholders
			// are numbered out of sequence on purpose: {1} is the job ID, {2} the time and {0} the
			// counts.
			strBuilderUpdate.AppendFormat(
				@"<ARTWORKJOB MODIFIED='TRUE'>
                                                    <JOBID>{1}</JOBID>
                                                    <MODIFIEDON>{2}</MODIFIEDON>
                                                    <ARTWORKCOUNTS>{0}</ARTWORKCOUNTS>
                                            ",
				strBuilder_JobCounts.ToString() , SecurityElement.Escape(BatchJobID), strBuilder_CurrentDateTime.ToString());
			// InProgress is written as the spaced text "In Progress". Done and Error are written
			// as their enum names through AppendFormat.
			if(NewJobStatus == BatchJobStatus.InProgress)
			{
				strBuilderUpdate.Append("<JOBSTATUS>In Progress</JOBSTATUS>" );
			}
			else
			{
				strBuilderUpdate.AppendFormat("<JOBSTATUS>{0}</JOBSTATUS>" , NewJobStatus);
			}
			// A completion time is recorded only for the end states Done and Error.
			if(NewJobStatus== BatchJobStatus.Done || NewJobStatus == BatchJobStatus.Error)
			{
				strBuilderUpdate.AppendFormat("<COMPLETEDON>{0}</COMPLETEDON>" , strBuilder_CurrentDateTime.ToString());
			}
			strBuilderUpdate.Append("</ARTWORKJOB>");

			string str_UpdateJobCounts = strBuilderUpdate.ToString();

			// Writes the modified ARTWORKJOB element through the shared UPDATEDATA helper with
			// this engine's user, language and tenant.
			str_resultXML = ArtworkProducerEngine.CreateAndUpdateData(ref str_UpdateJobCounts, "UPDATEDATA"
				, UserID, Language, TenantName );
			if(str_resultXML != null)
			{
				// If saving a Done result fails, the job is then marked Error with a second update
				// whose own result is ignored. In both cases the first update's failure XML is
				// what gets returned.
				if(NewJobStatus == BatchJobStatus.Done)
				{
					UpdateBatchJobStatus(BatchJobID, BatchJobStatus.Error);
				}
				else
				{
					return str_resultXML;
				}
			}
			// Reached with null when the update succeeded, or with the first update's error after
			// the Done fallback.
			return str_resultXML;
		}
		/// <summary>
		/// Sets only JOBSTATUS on the job. The value is written as the enum name, so InProgress is
		/// stored as "InProgress", without the space CalculateJobProgress uses.
		/// </summary>
		public string UpdateBatchJobStatus(string BatchJobID, BatchJobStatus BatchJobStatus)
		{
			string str_resultXML=null;
			StringBuilder strBuilderUpdate = new StringBuilder();
			strBuilderUpdate.AppendFormat(
				@"<ARTWORKJOB MODIFIED='TRUE'><JOBID>{0}</JOBID><JOBSTATUS>{1}</JOBSTATUS></ARTWORKJOB>" 
				, SecurityElement.Escape(BatchJobID), BatchJobStatus );

			string str_UpdateJobCounts = strBuilderUpdate.ToString();

			str_resultXML = ArtworkProducerEngine.CreateAndUpdateData(ref str_UpdateJobCounts, "UPDATEDATA"
				, UserID, Language, TenantName );
			
			return str_resultXML;
		}

		/// <summary>
		/// Sends the completion e-mail for a batch job if the job's configuration asks for one.
		/// Every early exit for a disabled or unconfigured notification returns null, the same as
		/// success.
		/// </summary>
		public string HandlePostProcessing(string BatchJobID)
		{
			string str_resultXML=null;
			string RetrievedJobsXML=null;
			StringBuilder strBuilderSearch = new StringBuilder();
			strBuilderSearch.AppendFormat(
				@"<SEARCH>
                                        <TARGETOBJECT>ARTWORKJOB</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>JOBID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                    <FILTERID>1</FILTERID>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                </FILTER>
                                            </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>JOBID</FIELDNAME>
                                                    <ALIAS>JOBID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>JOBSTATUS</FIELDNAME>
                                                    <ALIAS>JOBSTATUS</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>CONFIGURATIONXML</FIELDNAME>
                                                    <ALIAS>CONFIGURATIONXML</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                        </TARGETENTITY>
                                    </SEARCH>"
				, SecurityElement.Escape(BatchJobID) );
			Welbeza.Framework.OMInterface obj_OM = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
			str_resultXML = obj_OM.GetHierarchialData(strBuilderSearch.ToString(),ref RetrievedJobsXML);
			if(str_resultXML != null)
			{
				return str_resultXML;
			}

			XPathDocument objXPathDoc_SearchResults = new XPathDocument(new System.IO.StringReader(RetrievedJobsXML));
			XPathNavigator objXPathNav_SearchResults = objXPathDoc_SearchResults.CreateNavigator();

			// Read before the notification checks so it can later choose between the error and the
			// completion notification.
			string str_JobStatus = objXPathNav_SearchResults.SelectSingleNode("ARTWORKJOBCOLLECTION/ARTWORKJOB/JOBSTATUS").InnerXml;

			
			// A missing NOTIFY_ME_ON_COMPLETION element means no notification is wanted, and the
			// method returns null.
			XPathNavigator objXPathNavigator_NotifyOnCompletion = objXPathNav_SearchResults.SelectSingleNode("ARTWORKJOBCOLLECTION/ARTWORKJOB/CONFIGURATIONXML/CONFIGURATION/EMAIL/NOTIFY_ME_ON_COMPLETION");
			if(objXPathNavigator_NotifyOnCompletion==null)
			{
				return null;
			}
			// The flag must equal YES, ignoring case. Any other value ends the method quietly with
			// null.
			if(String.Compare(objXPathNavigator_NotifyOnCompletion.InnerXml,"YES",true)!=0)
			{
				return null;
			}


			// Recipients come from a per-tenant, per-solution configuration file. If that file
			// does not exist, the method returns null without sending anything.
			string AppConfigurationFilePath = Welbeza.ALCommon.GetSolutionConfigurationXMLPath(this.TenantName, this.SolutionName, "NotificationConfiguration");
			if(!System.IO.File.Exists(AppConfigurationFilePath))
				return null;
			XPathDocument objXPathDoc_NotificationConfig = new XPathDocument(AppConfigurationFilePath);
			XPathNavigator objXPathNav_NotificationConfig = objXPathDoc_NotificationConfig.CreateNavigator();
			// Each RELATION element names a relationship from the job to users. For each one, a
			// relationship block selecting USERID is added to the search below.
			XPathNodeIterator objXPathNodeIterator_Users = objXPathNav_NotificationConfig.Select("CONFIGURATION/BATCHARTWORK/SYSTEMUSERS/RELATION");
			if(objXPathNodeIterator_Users.Count >0)
			{
				StringBuilder ObjStringBuilderSearchXML = new StringBuilder();
				// The opening of the second search is left unclosed: TARGETENTITY and SEARCH are
				// closed only after the relationship blocks are appended. It also lists only the
				// artworks whose status is Error, ignoring case.
				ObjStringBuilderSearchXML.AppendFormat(
					@"<SEARCH>
                                                <TARGETOBJECT>ARTWORKJOB</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>JOBID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>JOBID</FIELDNAME>
                                                            <ALIAS>JOBID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>JOBNAME</FIELDNAME>
                                                            <ALIAS>JOBNAME</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>JOBDESCRIPTION</FIELDNAME>
                                                            <ALIAS>JOBDESCRIPTION</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SUBMITTEDON</FIELDNAME>
                                                            <ALIAS>SUBMITTEDON</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>COMPLETEDON</FIELDNAME>
                                                            <ALIAS>COMPLETEDON</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='ARTWORKJOB_ARTWORK'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ARTWORKID</FIELDNAME>
                                                                <ALIAS>ARTWORKID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ARTWORKNAME</FIELDNAME>
                                                                <ALIAS>ARTWORKNAME</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>ARTWORKSTATUS</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>Error</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                    </RELATIONSHIP>"
					, SecurityElement.Escape(BatchJobID));
				// The relationship names are taken from the configuration file as raw inner XML
				// and inserted without escaping.
				while(objXPathNodeIterator_Users.MoveNext())
				{
					string RelName = objXPathNodeIterator_Users.Current.InnerXml;
					ObjStringBuilderSearchXML.AppendFormat(
						@"<RELATIONSHIP NAME='{0}'><SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>USERID</FIELDNAME>
                                                        <ALIAS>USERID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST></RELATIONSHIP>"
						, RelName);
				}

				// Closes the elements left open by the opening part of the search.
				ObjStringBuilderSearchXML.AppendFormat(@"</TARGETENTITY></SEARCH>");
				string SearchResultsXML = null;
				// The framework object created for the first search is reused for this one.
				str_resultXML = obj_OM.GetHierarchialData(ObjStringBuilderSearchXML.ToString(),ref SearchResultsXML);
				if(str_resultXML != null)
				{
					return str_resultXML;
				}

				XPathDocument objXPathDoc_QuerySearchResults = new XPathDocument(new System.IO.StringReader(SearchResultsXML));
				XPathNavigator objXPathNav_QuerySearchResults = objXPathDoc_QuerySearchResults.CreateNavigator();

				// Selects every USERID under any USER element anywhere in the result, whichever
				// relationship it came from.
				objXPathNodeIterator_Users = objXPathNav_QuerySearchResults.Select("//USER/USERID");
				// The job name goes into the subject as raw inner XML.
				string JobName = objXPathNav_QuerySearchResults.SelectSingleNode("ARTWORKJOBCOLLECTION/ARTWORKJOB/JOBNAME").InnerXml;

				// If no user IDs are found, nothing is sent and the method ends with null from the
				// successful search.
				if(objXPathNodeIterator_Users.Count>0)
				{
					NotificationHelper objNotificationHelper = new NotificationHelper(this.UserID,this.SessionID,this.Language,this.TenantName);
					// The stored job status picks the notification template: one ID is used when
					// it reads ERROR (ignoring case) and the other in every other case.
					if(String.Compare(str_JobStatus, "ERROR",true)==0)
					{
						str_resultXML = objNotificationHelper.Init("5417", this.UserID.ToString());
					}
					else
					{
						str_resultXML = objNotificationHelper.Init("5418", this.UserID.ToString());
					}
					if(str_resultXML != null)
					{
						return str_resultXML;
					}
					
					// A single e-mail channel collects all recipients, so one notification goes
					// out for the job.
					Welbeza.EmailChannel EmailChannel1 = new Welbeza.EmailChannel(PriorityType.NORMAL, false);
					while(objXPathNodeIterator_Users.MoveNext())
					{
						string RecipientUserID = objXPathNodeIterator_Users.Current.InnerXml;
						// Each user ID found is added as a TO recipient. The same ID may be added
						// more than once if it appears under several relationships.
						EmailChannel1.AddRecipient("TO", RecipientUserID, false);
					}

					str_resultXML = objNotificationHelper.AddChannel(EmailChannel1);
					if(str_resultXML != null)
					{
						return str_resultXML;
					}

					// The message body is the entire second search result wrapped in MESSAGE. That
					// result holds the job fields and any artworks in error.
					str_resultXML = objNotificationHelper.AddMessage("<MESSAGE>" + objXPathNav_QuerySearchResults.InnerXml + "</MESSAGE>");
					if(str_resultXML != null)
					{
						return str_resultXML;
					}

					str_resultXML = objNotificationHelper.AddSubject("<SUBJECT><JOBNAME>" + JobName + "</JOBNAME></SUBJECT>");
					if(str_resultXML != null)
					{
						return str_resultXML;
					}

					string NotificationXML = null;
					// The helper steps run in order: Init, channel, message, subject, then build.
					// Each one stops the method and returns its error XML if it fails.
					str_resultXML = objNotificationHelper.GetNotificationXML(ref NotificationXML);
					if(str_resultXML != null)
					{
						return str_resultXML;
					}

					
					Welbeza.Services.Engines.NotificationEngine.NotificationEngine objNotificationEngine =new Welbeza.Services.Engines.NotificationEngine.NotificationEngine(UserID,Language,TenantName);
					// The assembled notification XML is handed to the notification engine, and its
					// result becomes this method's return value.
					return objNotificationEngine.StampNotification(NotificationXML);
				
				}
			}
			// Reached when the configuration lists no relationships, returning null from the
			// successful first search.
			return str_resultXML;
		}

		/// <summary>
		/// The numeric values are not written out. Status text is produced from the names, or from
		/// "In Progress" in CalculateJobProgress.
		/// </summary>
		public enum BatchJobStatus
		{
			InProgress = 0,
			Done = 1,
			Error = 2
		}

		#endregion ArtworkJob Public Methods

		#region ArtworkJobError Public Methods

		/// <summary>
		/// For logging the errors while processing the artwork
		/// </summary>
		public string LogBatchJobError(string BatchJobID, string ErrorCode, string ErrorDetails, string InnerError, 
			ErrorType ErrorTypeValue, StringDictionary strdict_AdditionalInfo)
		{
			// Records an error against the batch job through ArtworkProducerCommon, tagging it
			// with the ArtworkProducer module and the ARTWORKJOB_ERROR type together with the job
			// ID.
			ArtworkProducerCommon objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
			return objArtworkProducerCommon.LogError(ErrorCode, "ArtworkProducer", ErrorDetails, 
				InnerError, ErrorTypeValue, strdict_AdditionalInfo,BatchJobID, "ARTWORKJOB_ERROR");
		}
		
		#endregion ArtworkJobError Public Methods
	}
}
