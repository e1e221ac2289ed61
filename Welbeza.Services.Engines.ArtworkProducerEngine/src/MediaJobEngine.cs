/*
 * Creates, starts and tracks media jobs. StampMediaJob stores a new job through the object-model
 * interface and, for batched artwork jobs, recalculates batch progress. It then loads a processing
 * component from a DLL named in the tenant configuration and calls its StartProcessing method by
 * reflection. InitiateMediaJobProcess does the same for an existing job, deriving the DLL and type
 * names from the job handler and marking the job Done or Error. The other public methods read or
 * write a job's status and retry count. Each returns null on success or an error collection XML
 * string on failure.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Xml.XPath;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Services;
using System.Configuration;
using Framework = Welbeza.Framework;
using Welbeza;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
	/// <summary>
	/// Every method works through the same instance fields, and most of them reassign
	/// objErrorCommon at entry. A method that calls another therefore finds the callee's collection
	/// in the field afterwards, unless it restores its own as UpdateMediaJobStatusKeepErrors does.
	/// </summary>
	public class MediaJobEngine: ALBaseEngine
	{
		/// <summary>
		/// Filled from ALCommon.GetInstallationDir at each StampMediaJob or InitiateMediaJobProcess
		/// call, then used as the prefix of the component DLL path.
		/// </summary>
		private string InstallationPath;
		/// <summary>
		/// Built once per instance in the constructor and used only to log failures; the error
		/// collection is what gets returned to callers.
		/// </summary>
		private ArtworkProducerCommon ObjArtworkProducerCommon;
		/// <summary>
		/// Replaced with a new collection at the start of most methods, so its contents belong to
		/// whichever method assigned it last.
		/// </summary>
		private ALErrorCommon objErrorCommon;
		/// <summary>
		/// Passed into AppendError in every catch block and then overwritten with the resulting
		/// collection, so an exception path carries forward whatever an earlier exception on this
		/// instance left here.
		/// </summary>
		private string ReturnErrorXML;

		// Constructor
		public MediaJobEngine() : base()
		{
			// Reads UserID, Language and TenantName from the base class after base() has run, so
			// it gets whatever defaults the parameterless base constructor leaves.
			this.ObjArtworkProducerCommon = new ArtworkProducerCommon(base.UserID, base.Language, base.TenantName);
		}
		public MediaJobEngine(ulong SessionID, ulong UserID, string Language, string TenantName) : base(SessionID, UserID, Language, TenantName)
		{
			this.ObjArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);

		}

		// Method calls to create a media job and start its processing component
		public string StampMediaJob(string FormatID, string ArtworkID, string SolutionName, ref string JobDetailsXML)
		{
			OperationQueue objOpQueue = null;
			Operation objOp = null;
			string inputXML = null;
			Framework.OMInterface omInterface = null;
			string result = null;
			string JobID = null;
			string JobType = null;
			string JobSubType = null;
			string JobHandler = null;
			string BatchID = null;
			ArtworkJobEngine batchObject = null;
			ArtworkJobEngine.BatchJobStatus currentBatchStatus;
			ArtworkJobEngine.BatchJobStatus newBatchStatus;
			string ComponentClassPath = null;
			XPathDocument objXPDocument = null;
			XPathNavigator xn = null;
			string AssemblyLocation;
			Assembly objAssembly;
			Type objMyLibraryType;
			Object objMyLibraryInstance;
			Object[] parameters;
			FormatEngine objFormatEngine;
			string FormatXML;
			ArtworkEngine objArtworkEngine;
			ArtworkProducerCommon objArtworkProducerCommon;
			string displayFormatstatus;
			string ArtworkXML;
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine StampMediaJob Starts");
				objErrorCommon = new ALErrorCommon();
				// Creation of media job with details
				objOpQueue = new OperationQueue(false);
				// CREATEDATA stores the caller's JobDetailsXML as a new entity; the queue is
				// serialized to XML and handed to OMInterface.Execute.
				objOp = new Operation("ENTITY", "CREATEDATA");
				objOp.AddParameter("INPUTXML", JobDetailsXML);
				objOpQueue.AddOperation(objOp);
				inputXML = objOpQueue.Xml;
				omInterface = new Framework.OMInterface(base.UserID, base.Language, base.TenantName);
				// Execute takes inputXML by reference, and on success the response replaces it;
				// that response is parsed a few lines below.
				result = omInterface.Execute(ref inputXML);
				//Check for the result
				if (result != null)
				{
					// The failure is both logged and returned as an error collection, and the job
					// has not been created, so nothing else needs to be undone.
					ObjArtworkProducerCommon.LogError("MediaJobWatcher", result, ErrorType.Error, null, null);
					objErrorCommon.AppendError("APENGINE_MEDIAJOB_STAMPMEDIAJOB_FAILED", this.GetType().ToString(), "StampMediaJob", null, result);
					result = objErrorCommon.ErrorCollectionXML;
					return result;
				}
				else
				{
					// The caller's JobDetailsXML is replaced with the created record, so it comes
					// back holding the values stored, including the new JOBID read just below.
					JobDetailsXML = ArtworkProducerEngine.ProcessReturnXML(ref inputXML, "CREATEDATA");
					//Retrieving values of job deails
					JobID = ALCommon.GetInnerValue(ref JobDetailsXML, "<JOBID>", "</JOBID>");
					JobType = ALCommon.GetInnerValue(ref JobDetailsXML, "<JOBTYPE>", "</JOBTYPE>");
					JobSubType = ALCommon.GetInnerValue(ref JobDetailsXML, "<JOBSUBTYPE>", "</JOBSUBTYPE>");
					JobHandler = ALCommon.GetInnerValue(ref JobDetailsXML, "<JOBHANDLER>", "</JOBHANDLER>");
					ComponentClassPath = null;
					InstallationPath = ALCommon.GetInstallationDir();
					// Check if the media job in product creation is part of batch
					if (String.Compare(JobType, "ARTWORK GENERATION JOB", true) == 0 && ArtworkEngine.IsArtworkPartOfBatch(UserID, Language, TenantName, ArtworkID, out BatchID))
					{
						
						batchObject = new ArtworkJobEngine(UserID, Language, TenantName);
						// If part of batch, calculate the batch job progress
						result = batchObject.CalculateJobProgress(BatchID, out newBatchStatus, out currentBatchStatus);
						// A progress failure returns before any component starts, but the job
						// created above stays stored.
						if (!string.IsNullOrEmpty(result))
						{
							objErrorCommon.AppendError("APENGINE_ARTWORK_CALCULATE_BATCHJOB_PROGRESS_FAILED", this.GetType().ToString(), "CreateBatchArtworks", null, result);
							return objErrorCommon.ErrorCollectionXML;
						}
					}
					objXPDocument = new XPathDocument(ALCommon.GetTenantXMLPath(base.TenantName));
					xn = objXPDocument.CreateNavigator();

					// translate upper-cases the TYPE attribute and JobHandler is upper-cased too,
					// so the match ignores case: a handler "Xyz" finds a FORMAT with TYPE="xYZ".
					// The navigator becomes null when no FORMAT matches.
					xn = xn.SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/FORMAT [translate(@TYPE, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') ='" + JobHandler.ToUpper() + "']");
					// JobHandler is reused to hold the COMPONENT value, the DLL file name, so from
					// here on it no longer holds the handler read from the job.
					if (xn != null && xn.SelectSingleNode("COMPONENT") != null)
					{
						JobHandler = xn.SelectSingleNode("COMPONENT").Value;
					}
					else
					{
						// With no configured FORMAT or COMPONENT the method returns null, the same
						// value as success, and no component is started for the job just created.
						return null;
					}
					// When COMPONENTCLASSPATH is absent ComponentClassPath stays null, and
					// Assembly.GetType(null) throws; the catch turns that into the exception error
					// XML.
					if (xn != null && xn.SelectSingleNode("COMPONENTCLASSPATH") != null)
					{
						ComponentClassPath = xn.SelectSingleNode("COMPONENTCLASSPATH").Value;
						xn = null;
						objXPDocument = null;
					}
					AssemblyLocation = InstallationPath + "ALServices\\Bin\\" + JobHandler;	
					// LoadFrom loads the DLL from the installation's ALServices\Bin folder into
					// the current domain; a missing file throws and ends in the catch block.
					objAssembly = Assembly.LoadFrom(AssemblyLocation);
					objMyLibraryType = objAssembly.GetType(ComponentClassPath);
					objMyLibraryInstance = Activator.CreateInstance(objMyLibraryType);

					// Each context property is set only if the component declares it, so a
					// component may take any subset of UserID, SessionID, TenantName, Language and
					// SolutionName.
					if (objMyLibraryType.GetProperty("UserID") != null)
					{
						objMyLibraryType.GetProperty("UserID").SetValue(objMyLibraryInstance, base.UserID, null);
					}
					if (objMyLibraryType.GetProperty("SessionID") != null)
					{
						objMyLibraryType.GetProperty("SessionID").SetValue(objMyLibraryInstance, base.SessionID,  null);
					}
					if (objMyLibraryType.GetProperty("TenantName") != null)
					{
						objMyLibraryType.GetProperty("TenantName").SetValue(objMyLibraryInstance, base.TenantName,  null);
					}
					if (objMyLibraryType.GetProperty("Language") != null)
					{						
						objMyLibraryType.GetProperty("Language").SetValue(objMyLibraryInstance, base.Language,  null);
					}
					if (objMyLibraryType.GetProperty("SolutionName") != null)
					{
						objMyLibraryType.GetProperty("SolutionName").SetValue(objMyLibraryInstance, SolutionName,  null);
					}
					// StartProcessing is found by name alone and called with exactly these five
					// arguments in this order, so the component's method must have a matching
					// signature or Invoke throws.
					parameters = new Object[5];
					parameters[0] = FormatID;
					parameters[1] = ArtworkID;
					parameters[2] = JobID;
					parameters[3] = JobType;
					parameters[4] = JobSubType;
					ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Before StartProcessing");
					result = (string)objMyLibraryType.GetMethod("StartProcessing").Invoke(objMyLibraryInstance, parameters);
					// A non-null string from the component means processing failed; the job is
					// marked Error, and then either the format or the artwork record, chosen by
					// job type, is marked Error as well.
					if (result != null)
					{
						result = ALEngineError.PrepareErrorXML(result);
						// UpdateMediaJobStatus replaces objErrorCommon, and its own return value
						// is not checked; the method still returns the prepared component error.
						UpdateMediaJobStatus(JobID, "Error");
						if (String.Compare(JobType, "TAG EXTRACTION JOB", true) == 0)
						{
							if (!string.IsNullOrEmpty(FormatID))
							{
								objFormatEngine = new FormatEngine(UserID, Language, TenantName);
								// Tag extraction jobs report failure on the format record;
								// update=false is passed through to UpdateFormat unchanged.
								FormatXML = "<FORMAT><FORMATID>" + FormatID + "</FORMATID><FORMATSTATUS>Error</FORMATSTATUS></FORMAT>";
								objFormatEngine.UpdateFormat(ref FormatXML, false);
							}
						}
						else if (String.Compare(JobType, "ARTWORK GENERATION JOB", true) == 0)
						{
							if (!string.IsNullOrEmpty(ArtworkID))
							{
								objArtworkEngine = new ArtworkEngine(UserID, Language, TenantName);
								objArtworkProducerCommon = null;
								displayFormatstatus = null;
								objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);
								// The artwork needs a display status alongside the raw Error
								// status, so it is looked up for the "Artwork" entity and this
								// solution before the update XML is built.
								objArtworkProducerCommon.GetDisplayStatus("Artwork", "Error", out displayFormatstatus);
								ArtworkXML = "<ARTWORK><ARTWORKID>" + ArtworkID + "</ARTWORKID><ARTWORKSTATUS>Error</ARTWORKSTATUS><DISPLAYSTATUS>" + displayFormatstatus + "</DISPLAYSTATUS></ARTWORK>";
								objArtworkEngine.UpdateArtwork(ref ArtworkXML, false);
							}
						}
					}
					ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "After StartProcessing");
				}
				// Returns null when the component reported success, otherwise the error XML
				// prepared above.
				return result;
			}
			catch (Exception e)
			{
				this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_STAMPMEDIAJOB_EXCEPTION", this.GetType().ToString(), "StampMediaJob", e, this.ReturnErrorXML);
				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return this.ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine StampMediaJob Ends");
			}
		}

	 
		// Method calls to Set a Media Job Status to Cancel
		public string CancelMediaJob(string MediaJobID)
		{
			string Result = null;
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine CancelMediaJob Starts");
				// Change the media job status to cancel
				Result = UpdateMediaJobStatus(MediaJobID, "Cancel");
				if (Result != null)
				{
					// objErrorCommon is not initialized in this method; this line relies on the
					// collection UpdateMediaJobStatus has just assigned.
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_CANCELMEDIAJOB_FAILED", this.GetType().ToString(), "CancelMediaJob", null, Result);
					Result = this.objErrorCommon.ErrorCollectionXML;
				}
				return Result;
			}
			catch (Exception e)
			{
				this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_CANCELMEDIAJOB_EXCEPTION", this.GetType().ToString(), "CancelMediaJob", e, this.ReturnErrorXML);
				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return this.ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine CancelMediaJob Ends");
			}
		}

		// Method calls to update a media job status
		public string UpdateMediaJobStatus(string JobID, string Status)
		{
			OperationQueue objOpQueue = null;
			Operation objOp = null;
			string inputXML = null;
			Framework.OMInterface omInterface = null;
			string result = null;
			StringBuilder JobDetailsXML = new StringBuilder();
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine UpdateMediaJobStatus Starts");
				objErrorCommon = new ALErrorCommon();
				// Framing job details XML
				JobDetailsXML.AppendFormat("<MEDIAJOB MODIFIED='TRUE'>");
				JobDetailsXML.AppendFormat("<JOBID>" + JobID + "</JOBID>");
				// The modification time is written as separate DAY, MONTH, YEAR, HOUR, MINUTE and
				// SECOND elements in local time, each read from DateTime.Now.
				JobDetailsXML.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>", System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
				JobDetailsXML.AppendFormat("<JOBSTATUS>" + Status + "</JOBSTATUS>");
				JobDetailsXML.AppendFormat("</MEDIAJOB>");

				objOpQueue = new OperationQueue(false);
				objOp = new Operation("ENTITY", "UPDATEDATA");
				objOp.AddParameter("INPUTXML", JobDetailsXML.ToString());
				objOpQueue.AddOperation(objOp);
				inputXML = objOpQueue.Xml;
				omInterface = new Framework.OMInterface(base.UserID, base.Language, base.TenantName);
				result = omInterface.Execute(ref inputXML);
				if (result != null)
				{
					// The job ID and the error code are passed so the failure is logged against
					// this job as a job error.
					ObjArtworkProducerCommon.LogError("MediaJob-UpdateMediaJobStatus", result, ErrorType.Error, JobID, "MEDIAJOBWATCHER_JOBERROR");
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_UPDATEMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "UpdateMediaJobStatus", null, result);
					result = this.objErrorCommon.ErrorCollectionXML;
					return result;
				}
				// Null is the success signal that CancelMediaJob, StampMediaJob and
				// InitiateMediaJobProcess test for.
				return null;
			}
			catch (Exception e)
			{
				this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_UPDATEMEDIAJOBSTATUS_EXCEPTION", this.GetType().ToString(), "UpdateMediaJobStatus", e, this.ReturnErrorXML);
				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return this.ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine UpdateMediaJobStatus Ends");
			}
		}

		// Method calls to update the status and retry count of an in-progress media job.
		// If the job has reached the configured retry count, mark it to error state,
		// otherwise increment the job retry count.
		// The maximum retry count is configured in AdDirect_Configuration.xml
		public string UpdateMediaJobStatusForInProgressJobs(string JobID, string ChangeStatusTo, System.DateTime SubmittedOn)
		{
			OperationQueue objOpQueue = null;
			Operation objOp = null;
			string inputXML = null;
			Framework.OMInterface omInterface = null;
			string result = null;
			int MediaJobRetryCount = 0;
			int ConfigRetryCount = 0;
			string Mediajobstatus = null;
			StringBuilder JobDetailsXML = new StringBuilder();
			string ADConfigXML = null;
			string RetryCount = null;
			string path = null;
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine UpdateMediaJobStatusForInProgressJobs Starts");
				objErrorCommon = new ALErrorCommon();
				// Read the retry count from AdDirect_Configuration.xml
				path=ALCommon.GetTenantPath(TenantName);
				// The tenant path is expected to end with a separator, since the relative path is
				// appended directly.
				ADConfigXML = System.IO.File.ReadAllText(path+"AdDirect\\Configuration\\xml\\AdDirect_Configuration.xml");
				RetryCount = ALCommon.GetInnerValue(ref ADConfigXML, "<RETRYCOUNT>", "</RETRYCOUNT>");
				// A missing RETRYCOUNT element or a non-numeric value reaches Convert.ToInt32; a
				// non-numeric one throws and the method returns the exception error XML.
				ConfigRetryCount = Convert.ToInt32(RetryCount);
				// Fetching media job status
				result = GetMediaJobStatus(JobID, ref Mediajobstatus);
				if (result == null)
				{
					Mediajobstatus = Mediajobstatus.ToUpper();
					// If media job is not cancelled
					if (!Mediajobstatus.Equals("CANCEL"))
					{
					// Get retry count of the job
					result = GetMediaJobRetryCount(JobID, ref MediaJobRetryCount);
					if (result == null)
					{
						// If retry of the job is greater than the configured retry count, mark the media job as error
						if (MediaJobRetryCount >= ConfigRetryCount)
						{
							ChangeStatusTo = "ERROR";
						}
						// Otherwise increase the retry count, by 2 if it is still 0
						else
						{
							if (MediaJobRetryCount == 0)
								MediaJobRetryCount = MediaJobRetryCount + 2;
							else
								MediaJobRetryCount = MediaJobRetryCount + 1;
						}
						// Update the status of job and retry count
						JobDetailsXML.AppendFormat("<MEDIAJOB MODIFIED='TRUE'>");
						JobDetailsXML.AppendFormat("<JOBID>" + JobID + "</JOBID>");
						JobDetailsXML.AppendFormat("<JOBSTATUS>" + ChangeStatusTo + "</JOBSTATUS>");
						// SUBMITTEDON is stamped with the current local date and time, not with
						// the SubmittedOn argument.
						JobDetailsXML.AppendFormat("<SUBMITTEDON><DAY>" + System.DateTime.Today.Day + "</DAY><MONTH>" + System.DateTime.Today.Month + "</MONTH><YEAR>" + System.DateTime.Today.Year + "</YEAR><HOUR>" + System.DateTime.Now.Hour + "</HOUR><MINUTE>" + System.DateTime.Now.Minute + "</MINUTE><SECOND>" + System.DateTime.Now.Second + "</SECOND></SUBMITTEDON>");
						// The count is written on every path, so at the limit the unchanged value
						// is stored together with the ERROR status.
						JobDetailsXML.AppendFormat("<JOBRETRYCOUNT>" + MediaJobRetryCount + "</JOBRETRYCOUNT>");
						JobDetailsXML.AppendFormat("</MEDIAJOB>");

						objOpQueue = new OperationQueue(false);
						objOp = new Operation("ENTITY", "UPDATEDATA");
						objOp.AddParameter("INPUTXML", JobDetailsXML.ToString());
						objOpQueue.AddOperation(objOp);
						inputXML = objOpQueue.Xml;
						omInterface = new Framework.OMInterface(base.UserID, base.Language, base.TenantName);
						result = omInterface.Execute(ref inputXML);
					}
					else
					{
						this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_UPDATEMEDIAJOBSTATUSFORINPROGRESSJOBS_GETMEDIAJOBRETRYCOUNT_FAILED", this.GetType().ToString(), "UpdateMediaJobStatusForInProgressJobs", null, result);
						result = this.objErrorCommon.ErrorCollectionXML;
						return result;
					}
					if (result != null)
					{
						ObjArtworkProducerCommon.LogError("MediaJob-UpdateMediaJobStatus", result, ErrorType.Error, JobID, "MEDIAJOBWATCHER_JOBERROR");
						this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_UPDATEMEDIAJOBSTATUSFORINPROGRESSJOBS_FAILED", this.GetType().ToString(), "UpdateMediaJobStatusForInProgressJobs", null, result);
						result = this.objErrorCommon.ErrorCollectionXML;
						return result;
					}
					return null;
					}
					// Reached only for a cancelled job; the paths for other jobs have returned
					// already.
					return null;
				}
				else
				{
					// Both a failed status lookup and a search that returned no XML end here.
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_UPDATEMEDIAJOBSTATUSFORINPROGRESSJOBS_GETMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "UpdateMediaJobStatusForInProgressJobs", null, result);
					result = this.objErrorCommon.ErrorCollectionXML;
					return result;
				}
			}
			catch (Exception e)
			{
				this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_UPDATEMEDIAJOBSTATUSFORINPROGRESSJOBS_EXCEPTION", this.GetType().ToString(), "UpdateMediaJobStatusForInProgressJobs", e, this.ReturnErrorXML);
				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return this.ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine UpdateMediaJobStatusForInProgressJobs Ends");
			}
		}

		// Method calls to get retry count of a media job
		public string GetMediaJobRetryCount(string MediaJobID, ref int JobRetryCount)
		{
			SearchHelper objSearchHelper = null;
			string searchOutputXML = null;
			string result = null;
			System.Xml.XPath.XPathDocument objXPathDocument;
			System.Xml.XPath.XPathNavigator objNavigator;
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine GetMediaJobRetryCount Starts");
				objErrorCommon = new ALErrorCommon();
				// Search for media job in the database
				objSearchHelper = new SearchHelper(UserID, Language, TenantName);

				// The search targets MEDIAJOB entities with a limit of 1, filtered on an exact
				// JOBID and returning only JOBRETRYCOUNT.
				objSearchHelper.Init("MEDIAJOB", Welbeza.OMErrorObjectType.Collection, "JOBID", Welbeza.OMSortOrder.Ascending, false, 1, true);
				objSearchHelper.AddFilter("JOBID", Welbeza.OMOperator.EqualTo, MediaJobID, false, "MEDIAJOB");
				objSearchHelper.AddFields("ENTITY", "JOBRETRYCOUNT", "MEDIAJOB");
				result = objSearchHelper.DoSearch(ref searchOutputXML);
				// A search that reports no error but returns no XML also takes the else branch,
				// where the null result is logged and wrapped.
				if (result == null && searchOutputXML != null)
				{
					objXPathDocument = new System.Xml.XPath.XPathDocument(new StringReader(searchOutputXML));
					objNavigator = objXPathDocument.CreateNavigator();
					// The [text()] test skips an empty JOBRETRYCOUNT element, leaving
					// JobRetryCount at the caller's value, which
					// UpdateMediaJobStatusForInProgressJobs starts at 0.
					if (objNavigator.SelectSingleNode("MEDIAJOBCOLLECTION/MEDIAJOB/JOBRETRYCOUNT[text()]") != null)
					{
						JobRetryCount = Convert.ToInt32(objNavigator.SelectSingleNode("MEDIAJOBCOLLECTION/MEDIAJOB/JOBRETRYCOUNT").Value);
					}
				}
				else
				{
					ObjArtworkProducerCommon.LogError("MediaJobWatcher", result, ErrorType.Error, MediaJobID, "MEDIAJOBWATCHER_JOBERROR"); 
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_GETMEDIAJOBRETRYCOUNT_FAILED", this.GetType().ToString(), "GetMediaJobRetryCount", null, result);
					result = this.objErrorCommon.ErrorCollectionXML;
				}
				return result;
			}
			catch (Exception e)
			{
				this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_GETMEDIAJOBRETRYCOUNT_EXCEPTION", this.GetType().ToString(), "GetMediaJobRetryCount", e, this.ReturnErrorXML);
				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return this.ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine GetMediaJobRetryCount Ends");
			}
		}
		// Method calls to invoke the component based on the Media job handler
		public string InitiateMediaJobProcess(string JobID)
		{
			string JobDetailsXML = null;
			string result = null;
			string JobType = null;
			string JobHandler = null;
			string AssemblyLocation = null;
			Assembly objAssembly;
			Type objMyLibraryType;
			Object objMyLibraryInstance;
			Object[] parameters;
			
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine InitiateMediaJobProcess Starts");
				objErrorCommon = new ALErrorCommon();
				// GetJobDetails rethrows exceptions instead of returning them, so a failed lookup
				// can land either in the else branch below or in the catch block.
				result = GetJobDetails(JobID, out JobDetailsXML);
				if (result == null)
				{
					// Get job details and set the property to the component considering the JobHandler
					JobType = ALCommon.GetInnerValue(ref JobDetailsXML, "<JOBTYPE>", "</JOBTYPE>");
					JobHandler = ALCommon.GetInnerValue(ref JobDetailsXML, "<JOBHANDLER>", "</JOBHANDLER>");

					InstallationPath = ALCommon.GetInstallationDir();
					// The assembly and type names come from the handler by convention: a handler X
					// loads XComponent.dll and the type
					// Welbeza.MediaProcessors.XProcessor.XComponent. Unlike StampMediaJob, the
					// tenant configuration is not read.
					AssemblyLocation = InstallationPath + "ALServices\\Bin\\" + JobHandler + "Component.dll";
					objAssembly = Assembly.LoadFrom(AssemblyLocation);
					objMyLibraryType = objAssembly.GetType("Welbeza.MediaProcessors." + JobHandler + "Processor." + JobHandler + "Component");
					objMyLibraryInstance = Activator.CreateInstance(objMyLibraryType);

					// As in StampMediaJob, only the context properties the component declares are
					// set; SolutionName is not passed on this path.
					if (objMyLibraryType.GetProperty("UserID") != null)
					{
						objMyLibraryType.GetProperty("UserID").SetValue(objMyLibraryInstance, base.UserID, null);
					}
					if (objMyLibraryType.GetProperty("SessionID") != null)
					{
						objMyLibraryType.GetProperty("SessionID").SetValue(objMyLibraryInstance, base.SessionID, null);
					}
					if (objMyLibraryType.GetProperty("TenantName") != null)
					{
						objMyLibraryType.GetProperty("TenantName").SetValue(objMyLibraryInstance, base.TenantName, null);
					}
					if (objMyLibraryType.GetProperty("Language") != null)
					{
						objMyLibraryType.GetProperty("Language").SetValue(objMyLibraryInstance, base.Language, null);
					}
					// The component's StartProcessing here must accept two arguments, the job ID
					// and job type, unlike the five-argument call in StampMediaJob.
					parameters = new Object[2];
					parameters[0] = JobID;
					parameters[1] = JobType;

					ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Before StartProcessing");
					result = (string)objMyLibraryType.GetMethod("StartProcessing").Invoke(objMyLibraryInstance, parameters);
					ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "After StartProcessing");
					if (result != null)
					{
						this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_STARTPROCESSING_FAILED", this.GetType().ToString(), "InitiateMediaJobProcess", null, result);
						// The wrapper keeps the STARTPROCESSING_FAILED entry just appended; a
						// plain UpdateMediaJobStatus call would replace the collection and lose
						// it.
						result = UpdateMediaJobStatusKeepErrors(JobID, "Error");
						if (result != null)
						{
							this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_UPDATEMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "InitiateMediaJobProcess", null, result);
						}
					}
					else 
					{
						// Processing succeeded, mark the media job as done
						result = UpdateMediaJobStatusKeepErrors(JobID, "Done");
						if (result != null)
						{
							this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_UPDATEMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "InitiateMediaJobProcess", null, result);
						}
					}
				}
				else
				{
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_GETJOBDETAILS_FAILED", this.GetType().ToString(), "InitiateMediaJobProcess", null, result);
					// A job whose details could not be read is still marked Error so it does not
					// stay in its previous state.
					result = UpdateMediaJobStatusKeepErrors(JobID, "Error");
					if (result != null)
					{
						this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_UPDATEMEDIAJOBSTATUSFAILED", this.GetType().ToString(), "InitiateMediaJobProcess", null, result);
					}
				}
				// The collection holds the errors appended in this method, including any from
				// the last status update. It is empty when no step failed.
				result = this.objErrorCommon.ErrorCollectionXML;
				// The collection XML can be empty when nothing failed; treating empty as no error
				// keeps null as the success value.
				if (!string.IsNullOrEmpty(result))
				{
					return result;
				}
				return null;
			}
			catch (Exception e)
			{
				// The nested try covers the status update inside the handler, which may itself
				// throw; a second failure is appended and returned instead of escaping the method.
				try
				{
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_EXCEPTION", this.GetType().ToString(), "InitiateMediaJobProcess", e, this.ReturnErrorXML);
					// Every exception path, including one from GetJobDetails or the reflection
					// calls, tries to mark the job Error before returning the collected errors.
					result = UpdateMediaJobStatusKeepErrors(JobID, "Error");
					if (result != null)
					{
						this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_UPDATEMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "InitiateMediaJobProcess", null, result);
					}
					result = this.objErrorCommon.ErrorCollectionXML;
					return result;

				}
				catch(Exception e1)
				{
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_UPDATEMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "InitiateMediaJobProcess", e1, this.ReturnErrorXML);
					this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
					return this.ReturnErrorXML;
				}
				
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine InitiateMediaJobProcess Ends");
			}
		}

		// Updates the media job status while keeping the caller's error collection
		private string UpdateMediaJobStatusKeepErrors(string JobID, string Status)
		{
			// UpdateMediaJobStatus assigns objErrorCommon a new collection at entry; restoring the
			// saved reference in finally brings back the caller's entries even if the update
			// throws. The returned value is still the update's own result.
			ALErrorCommon objSavedErrorCommon = this.objErrorCommon;
			try
			{
				return UpdateMediaJobStatus(JobID, Status);
			}
			finally
			{
				this.objErrorCommon = objSavedErrorCommon;
			}
		}

		// Method calls to get a media job status
		public string GetMediaJobStatus(string MediaJobID, ref string MediaJobStatus)
		{
			SearchHelper objSearchHelper = null;
			string searchOutputXML = null;
			string result = null;
			System.Xml.XPath.XPathDocument objXPathDocument;
			System.Xml.XPath.XPathNavigator objNavigator;
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine GetMediaJobStatus Starts");
				objErrorCommon = new ALErrorCommon();
				// Searching for media job details
				objSearchHelper = new SearchHelper(UserID, Language, TenantName);

				// Same search shape as GetMediaJobRetryCount, but it returns JOBSTATUS.
				objSearchHelper.Init("MEDIAJOB", Welbeza.OMErrorObjectType.Collection, "JOBID", Welbeza.OMSortOrder.Ascending, false, 1, true);
				objSearchHelper.AddFilter("JOBID", Welbeza.OMOperator.EqualTo, MediaJobID, false, "MEDIAJOB");
				objSearchHelper.AddFields("ENTITY", "JOBSTATUS", "MEDIAJOB");
				result = objSearchHelper.DoSearch(ref searchOutputXML);
				if (result == null && searchOutputXML != null)
				{
					objXPathDocument = new System.Xml.XPath.XPathDocument(new StringReader(searchOutputXML));
					objNavigator = objXPathDocument.CreateNavigator();
					// With no JOBSTATUS node MediaJobStatus keeps the caller's value and the
					// method still returns null.
					if (objNavigator.SelectSingleNode("MEDIAJOBCOLLECTION/MEDIAJOB/JOBSTATUS") != null)
					{
						MediaJobStatus = objNavigator.SelectSingleNode("MEDIAJOBCOLLECTION/MEDIAJOB/JOBSTATUS").Value;
					}
				}
				else
				{
					ObjArtworkProducerCommon.LogError("MediaJobWatcher", result, ErrorType.Error, MediaJobID, "MEDIAJOBWATCHER_JOBERROR");
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_GETMEDIAJOBSTATUS_FAILED", this.GetType().ToString(), "GetMediaJobStatus", null, result);
					result = this.objErrorCommon.ErrorCollectionXML;
				}
				return result;
			}
			catch (Exception e)
			{
				this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_GETMEDIAJOBSTATUS_EXCEPTION", this.GetType().ToString(), "GetMediaJobStatus", e, this.ReturnErrorXML);
				this.ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
				return this.ReturnErrorXML;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine GetMediaJobStatus Ends");
			}
		}

		// Method call to get job details
		private string GetJobDetails(string JobID, out string JobDetailsXML)
		{
			// The search and field lists are built by hand as XML for OMInterface.GetData, not
			// through SearchHelper, and request five MEDIAJOB fields for one exact JOBID.
			StringBuilder InputXML = null;
			StringBuilder OutputFieldXML = null;
			Framework.OMInterface omInterface = null;
			string DataOutXML = null;
			string result = null;
			try
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine GetJobDetails Starts");
				objErrorCommon = new ALErrorCommon();
				// Framing job details to get
				InputXML = new StringBuilder();
				InputXML.Append("<SEARCH>");
				InputXML.Append("<TARGETOBJECT>MEDIAJOB</TARGETOBJECT>");
				InputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
				InputXML.Append("<SORTCOLUMN>JOBID</SORTCOLUMN>");
				InputXML.Append("<SORTORDER>ASC</SORTORDER>");
				InputXML.Append("<FILTERLIST>");
				InputXML.Append("<FILTER>");
				InputXML.Append("<FIELDNAME>JOBID</FIELDNAME>");
				InputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
				InputXML.AppendFormat("<FIELDVALUE>{0}</FIELDVALUE>", JobID);
				InputXML.Append("<NAVIGATIONPATH>MEDIAJOB</NAVIGATIONPATH>");
				// ISCASESENSITIVE False asks for a JOBID match that ignores case.
				InputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
				InputXML.Append("</FILTER>");
				InputXML.Append("</FILTERLIST>");
				InputXML.Append("</SEARCH>");

				OutputFieldXML = new StringBuilder();
				OutputFieldXML.Append("<FIELDCOLLECTION>");
				OutputFieldXML.Append("<TARGETENTITYFIELDS OBJECTNAME='MEDIAJOB' OBJECTTYPE='ENTITY'>");
				OutputFieldXML.Append("<FIELD>JOBID</FIELD>");
				OutputFieldXML.Append("<FIELD>JOBNAME</FIELD>");
				OutputFieldXML.Append("<FIELD>JOBTYPE</FIELD>");
				OutputFieldXML.Append("<FIELD>JOBHANDLER</FIELD>");
				OutputFieldXML.Append("<FIELD>JOBSTATUS</FIELD>");
				OutputFieldXML.Append("</TARGETENTITYFIELDS>");
				OutputFieldXML.Append("</FIELDCOLLECTION>");
				omInterface = new Framework.OMInterface(base.UserID, base.Language, base.TenantName);
				// GetData fills DataOutXML by reference, and a non-null return means the lookup
				// failed.
				result = omInterface.GetData(InputXML.ToString(), OutputFieldXML.ToString(), ref DataOutXML);
				if (result != null)
				{
					// On failure JobDetailsXML is null, which the caller never reads because it
					// checks the returned error first.
					JobDetailsXML = null;
					ObjArtworkProducerCommon.LogError("MediaJobWatcher", result, ErrorType.Error, JobID, "MEDIAJOBWATCHER_JOBERROR"); 
					this.objErrorCommon.AppendError("APENGINE_MEDIAJOB_GETJOBDETAILS_FAILED", this.GetType().ToString(), "GetJobDetails", null, result);
					result = this.objErrorCommon.ErrorCollectionXML;
					return result;
				}
				// The raw GetData output is handed back unparsed; callers pull values out of it by
				// tag name.
				JobDetailsXML = DataOutXML;
				return null;
			}
			catch(Exception e)
			{
				// If exception, clear job details XML
				JobDetailsXML = "";
				throw e;
			}
			finally
			{
				ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "MediaJob.cs", base.SessionID.ToString(), "Engine GetJobDetails Ends");
			}
		}
	}
}
