/*
 * Keeps packages, their XPDL and activity instances in step with the entity store, returning null
 * on success or serialized error XML on any failure. UpdatePackageDefinition validates the package
 * input, drops the tenant's cached XPDL entries for that package, rewrites the XPDLFILE content
 * through an XSLT file and sends an ENTITY UPDATEDATA operation through OMInterface. GetXPDL
 * serves package XML from the cache when it can, or else searches for it and adds three cache
 * entries that link the package id, the package name and the XPDL contents. CreateActivity finds
 * an activity definition, prepares the instance XML and, for client-given activities, creates the
 * record itself. When asked, it then adds the child activity's duration to the parent process and
 * recomputes percent done.
 */
namespace Welbeza.ProcessManager
{
	#region Using directives.
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Xsl;
	using System.Xml.XPath;
	using System.IO;
	using System.Text;
	using System.Configuration;
	using Welbeza.Diagnostic;
	using Welbeza.Framework;
	using Welbeza.Services.Engines;

	#endregion Using directives.

	#region Class ProcessManagerClass
	public partial class ProcessManagerClass : WelbezaBase
	{	
		#region Used To Update the package into the database 

		#region public string UpdatePackageDefinition(ref string InputXML)
		/// <summary>
		/// InputXML is passed by ref but is only read here; the result is null when the update
		/// succeeded, otherwise serialized error XML.
		/// </summary>
		public string UpdatePackageDefinition(ref string InputXML)
		{
			string OutputXML = null;
			XmlDocument oReturnDoc = null;
			XmlDocument oInputDoc = null;
			XmlNode PackageIdentifierNode = null;
			XmlNode XPDLNode = null;
			XmlNode XPDLFileNode = null;
			string PackgeIdentifierValue = null;
			OMInterface oOMInterface = null;
			OperationQueue operationQueue = null;
			Operation oOperation = null;
			string OutInputXML = null;
			string PackageXML = null;
			ALError oALError = null;
			XslCompiledTransform xslt = null;
			StringBuilder strInstallationDir = null;
			Stream objPackageStream = null;
			StreamReader srPackageReader = null;
			string strPackgaeXML = null;
			string strBeforeKey = null;
			string strTempCacheKey = null;

			try
			{
				oReturnDoc = new XmlDocument();
				oInputDoc = new XmlDocument();
				strInstallationDir = new StringBuilder();
				xslt = new XslCompiledTransform();
				objPackageStream = new MemoryStream();
				// ValidatePackageInputXML gives a null or empty result when the input is
				// acceptable; any other text is returned unchanged as the error.
				OutputXML = ValidatePackageInputXML(InputXML);
				if (String.IsNullOrEmpty(OutputXML)) // If validation is successful then proceed.
				{
					oInputDoc.LoadXml(InputXML);
					// The package id must sit at PACKAGEDEFINITION/PACKAGEDEFINITIONID; a missing
					// node or empty text becomes an error and stops the later transform step.
					PackageIdentifierNode = oInputDoc.SelectSingleNode("PACKAGEDEFINITION/PACKAGEDEFINITIONID");
					if (PackageIdentifierNode != null)
					{
						PackgeIdentifierValue = PackageIdentifierNode.InnerText;
						// Whenever xpdl file is modified we remove all the caches related to earlier xpdl file.
						if (PackgeIdentifierValue.Length > 0)
						{
							// GetXPDL fills three entries per package, for example T1_42_XPDL
							// holding the XML, T1_42 holding the name LEAVE and T1_LEAVE holding
							// 42; all three are removed here so the next GetXPDL reloads the
							// changed package.
							strTempCacheKey = this.TenantName.ToUpper() + "_" + PackgeIdentifierValue + "_XPDL";
							// The id-to-name and name-to-id entries are looked at only when the
							// XPDL entry was found, so an evicted XPDL entry leaves them in place.
							if (CacheManager.IsCached(strTempCacheKey.ToUpper()))
							{
								CacheManager.RemoveCacheItem(strTempCacheKey);
								// Get the package definition name from the PackageDefinitionID through the key-value relationship.
								strTempCacheKey = this.TenantName.ToUpper() + "_" + PackgeIdentifierValue;
								if (CacheManager.IsCached(strTempCacheKey))
								{
									// Get the oldValue i.e. package definition name from the cache
									strBeforeKey = CacheManager.GetCacheItem(strTempCacheKey).ToString();
									// Remove key-value relationship also.
									CacheManager.RemoveCacheItem(strTempCacheKey);

									//do the same thing for other tenant_packageName key-value 
									strTempCacheKey = strTempCacheKey = this.TenantName.ToUpper() + "_" + strBeforeKey.ToUpper();
									// The name key is upper-cased to match the way GetXPDL stores
									// it.
									if (CacheManager.IsCached(strTempCacheKey))
									{
										// Remove key-value relationship also. 
										CacheManager.RemoveCacheItem(strTempCacheKey);
									}
								}
							}
						}
						else
						{
							// An empty package id element is reported as an error and does not
							// reach the database.
							oALError = new ALError(ErrorCodes.PackageUpdationFailed, "Package definition id not given.", ErrorObjectType.XPDLPackage,
							"Entity", ErrorType.Error, null, InputXML);
							OutputXML = oALError.Serialize();
						}
					}
					else
					{
						oALError = new ALError(ErrorCodes.PackageUpdationFailed, "Package definition id node not present in given InputXML.", ErrorObjectType.XPDLPackage,
						"Entity", ErrorType.Error, null, InputXML);
						OutputXML = oALError.Serialize();
					}
				}
				// Transform the XPDLFile node with this XSLT and get the xml document out of it.
				if (OutputXML == null)
				{
					// The stylesheet path is built from the installation folder, for example
					// C:\App\ gives C:\App\XSLT\ProcessDesigner\Set_PackageXSLT.xslt; a missing
					// file throws and ends in the catch block.
					strInstallationDir.AppendFormat("{0}XSLT\\ProcessDesigner\\Set_PackageXSLT.xslt", ALCommon.GetInstallationDir());
					xslt.Load(strInstallationDir.ToString());

					XPDLNode = oInputDoc.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE/PACKAGE");

					if (XPDLNode != null)
					{
						// The transform writes into the memory stream, so its position must go
						// back to 0 before the reader can see the output.
						xslt.Transform(XPDLNode, null, objPackageStream);
						objPackageStream.Position = 0;
						srPackageReader = new StreamReader(objPackageStream);

						PackageXML = srPackageReader.ReadToEnd();
						objPackageStream.Flush();
						objPackageStream = null;
						oReturnDoc.LoadXml(PackageXML);
						// Only the root Package element of the transform output is kept, and its
						// markup replaces the old content of the input's XPDLFILE node.
						XPDLNode = oReturnDoc.SelectSingleNode("Package");
						PackageXML = XPDLNode.OuterXml;
						XPDLFileNode = oInputDoc.SelectSingleNode("PACKAGEDEFINITION/XPDLFILE");
						XPDLFileNode.InnerXml = PackageXML;

						// Object of type OperationQueue that have collection of operations
						operationQueue = new OperationQueue(false);
						// The entire input document, now holding the transformed XPDL, is the
						// INPUTXML parameter of a single UPDATEDATA operation.
						oOperation = new Operation("ENTITY", "UPDATEDATA");
						oOperation.AddParameter("INPUTXML", oInputDoc.OuterXml);
						operationQueue.AddOperation(oOperation);
						// Object of type OperationQueue get converted to XML object type by getting its properties
						OutInputXML = operationQueue.Xml;

						// OMInterface runs in the current user, language and tenant context, so
						// the update is scoped to this tenant.
						oOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

						// Updating package in the database
						OutputXML = oOMInterface.Execute(ref OutInputXML);
						// A non-null result from Execute is an error, and it is wrapped with the
						// package-update error code before being returned.
						if (OutputXML != null) OutputXML = PrepareErrorXML(OutputXML, ErrorCodes.PackageUpdationFailed, ErrorObjectType.XPDLPackage);
						
					}
					else
					{
						// The input passed the id checks but has no XPDLFILE/PACKAGE node, so
						// there is nothing to transform.
						oALError = new ALError(ErrorCodes.PackageUpdationFailed, "In given InputXML XPDLFile node does not contian PackageDefinition node.", ErrorObjectType.XPDLPackage,
						"Entity", ErrorType.Error, null, InputXML);
						OutputXML = oALError.Serialize();
					}

				}
				// Null here means the package was updated.
				return OutputXML;
			}
			catch (Exception ex)
			{
				// Any exception, for example malformed input XML or a failed XSLT load, is turned
				// into error XML and logged for the tenant instead of being thrown.
				oALError = new ALError(ErrorCodes.PackageUpdationFailed, "Exception while creating package", ErrorObjectType.XPDLPackage,
				"Entity", ErrorType.Exception, ex, InputXML);
				OutputXML = oALError.Serialize();
				ExceptionTracing.LogError(this.TenantName, OutputXML);
				return OutputXML;
			}
		}
		#endregion public string UpdatePackageDefinition(ref string InputXML)
		
		#endregion Used To Update the package into the database
		
		#region Get xpdl For executing the child activities

		#region public string GetXPDL(string PackageIdentifier,string IdentifierType,out XmlNode XPDLDetails)
		/// <summary>
		/// IdentifierType "ID" means PackageIdentifier is a package definition id; any other value
		/// searches by package name. XPDLDetails gets the XPDLFILE node on success and null on
		/// error.
		/// </summary>
		public string GetXPDL(string PackageIdentifier, string IdentifierType, out XmlNode XPDLDetails)
		{
			string OutputXML = null;
			XmlDocument oOutputDoc = null;
			XmlDocument oInputDoc = null;
			XmlElement targetEntityElement = null;
			XmlAttribute operationAttribute = null;
			XmlAttribute targetEntityTypeAttribute = null;
			string searchXML = null;
			string xmlDocumentContents = null;
			ALError oALError = null;
			string tenantID = null;
			string xpdlKey = null;
			string packageName = null;
			bool IsCacheEnabledValue = false;
			string tempCacheKey = null;

			try
			{
				oOutputDoc = new XmlDocument();
				tenantID = this.TenantName.ToUpper();
				// The lookup key is tenant and identifier in upper case, for example tenant t1 and
				// name Leave give T1_LEAVE, which is the name-to-id entry; for an id such as 42 it
				// is T1_42, the id-to-name entry.
				tempCacheKey = tenantID + "_" + PackageIdentifier.ToUpper();
				// A missing OMCacheEnabled setting converts to false, so the store is searched on
				// every call even though the results are still added to the cache below.
				IsCacheEnabledValue = System.Convert.ToBoolean(ConfigurationManager.AppSettings["OMCacheEnabled"]);

				if (!IsCacheEnabledValue || !CacheManager.IsCached(tempCacheKey.ToUpper()))
				{
					oInputDoc = new XmlDocument();
					StringBuilder strfilterXML = new StringBuilder();


					// Builds the result template <PACKAGEDEFINITION TargetEntityType="ENTITY"
					// Type="TARGETENTITY"/> that NSearch uses as the entity to return.
					targetEntityElement = oInputDoc.CreateElement("PACKAGEDEFINITION");
					operationAttribute = oInputDoc.CreateAttribute("Type");
					operationAttribute.Value = "TARGETENTITY";

					targetEntityTypeAttribute = oInputDoc.CreateAttribute("TargetEntityType");
					targetEntityTypeAttribute.Value = "ENTITY";

					targetEntityElement.Attributes.Append(targetEntityTypeAttribute);
					targetEntityElement.Attributes.Append(operationAttribute);
					oInputDoc.AppendChild(targetEntityElement);

					// This comparison is case-sensitive, while the cached branch below upper-cases
					// IdentifierType first.
					if (IdentifierType == "ID")
					{
						searchXML = CreateFilterXML("PACKAGEDEFINITIONID", PackageIdentifier, "PACKAGEDEFINITION");
					}
					else
					{
						searchXML = CreateFilterXML("PACKAGENAME", PackageIdentifier, "PACKAGEDEFINITION");
					}

					// NSearch returns null on success and puts the found collection into
					// xmlDocumentContents through the ref argument.
					OutputXML = NSearch(searchXML, oInputDoc.OuterXml, ref xmlDocumentContents);
					if (OutputXML != null)
					{
						OutputXML = PrepareErrorXML(OutputXML, ErrorCodes.PackageDefNotExists, ErrorObjectType.XPDLPackage);
						// The out parameter must be assigned on every path, so error paths set it
						// to null.
						XPDLDetails = null;
					}
					else
					{
						// Load the xpdl contents in oOutputDoc
						oOutputDoc.LoadXml(xmlDocumentContents);

						// beacuse whenever we get call from process scheduler, it passes PackageDefintionID, so we required to do the below calucaltion
						XPDLDetails = oOutputDoc.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/XPDLFILE");
						// Other wise caching will be for wrong package
						packageName = oOutputDoc.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/PACKAGEDEFINITIONID").InnerText;
						// packageName holds the PACKAGEDEFINITIONID text and xpdlKey the
						// PACKAGENAME text, and the cache keys below are built from them in that
						// sense.
						xpdlKey = oOutputDoc.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/PACKAGENAME").InnerText;

						// Keyed by id, for example T1_42_XPDL, so a later lookup by either id or
						// name can reach the same XML.
						tempCacheKey = tenantID + "_" + packageName + "_XPDL";
						// Caching by CachedKey-->Package defn ID,CachedValue-->Package Defn XML
						CacheManager.AddCacheItem(tempCacheKey, xmlDocumentContents);

						// Then for the first search operation if client giving the Package definition Name as a search condition, we dont have any
						// record in the Key-Value pairs relationship, so by rendom execution we will add a key-value pair relationship
						// Caching by CachedKey-->Package defn Name, CachedValue-->Package defn ID. 
						tempCacheKey = tenantID + "_" + xpdlKey.ToUpper();
						// Name-to-id entry, for example T1_LEAVE holding 42, which the name branch
						// below reads to find the XPDL key.
						CacheManager.AddCacheItem(tempCacheKey, packageName);

						tempCacheKey = tenantID + "_" + packageName;
						// Id-to-name entry, for example T1_42 holding LEAVE;
						// UpdatePackageDefinition reads it to find the name entry it must remove.
						CacheManager.AddCacheItem(tempCacheKey, xpdlKey.ToUpper());

					}
				}
				else
				{
					// A cache hit on T1_42 or T1_LEAVE means both mappings and the XPDL entry were
					// added together, so the XPDL entry is read directly.
					if (IdentifierType.ToUpper() == "ID")
					{
						// The identifier itself is the package id, so the XPDL key is
						// tenant_id_XPDL.
						tempCacheKey = tenantID + "_" + PackageIdentifier + "_XPDL";
					}
					else
					{
						// Get the PackageDefintionID from the package name key
						xpdlKey = CacheManager.GetCacheItem(tempCacheKey).ToString();
						// And then cancatinate "_XPDL" to it
						tempCacheKey = tenantID + "_" + xpdlKey + "_XPDL";
					}
					// When we get call from the Process Designer then xpdl details required to return.
					xmlDocumentContents = CacheManager.GetCacheItem(tempCacheKey).ToString();
					// Cached contents have the same PACKAGEDEFINITIONCOLLECTION shape as the
					// search result, so the same XPath serves both branches.
					oOutputDoc.LoadXml(xmlDocumentContents);
					// beacuse whenever we get call from process scheduler, it passes PackageDefintionID, so we required to do the below calucaltion
					XPDLDetails = oOutputDoc.SelectSingleNode("PACKAGEDEFINITIONCOLLECTION/PACKAGEDEFINITION/XPDLFILE");
				}
				// Null means success; the package XML is returned only through XPDLDetails.
				return OutputXML;
			}
			catch (Exception ex)
			{
				// The identifier, not an input document, is attached to the error, and XPDLDetails
				// is cleared before returning.
				oALError = new ALError(ErrorCodes.PackageDefNotExists, "Exception while getting package", ErrorObjectType.XPDLPackage,
				"Entity", ErrorType.Exception, ex, PackageIdentifier);
				OutputXML = oALError.Serialize();
				ExceptionTracing.LogError(this.TenantName, OutputXML);
				XPDLDetails = null;
				return OutputXML;
			}
		}
		#endregion public string GetXPDL(string PackageIdentifier,string IdentifierType,out XmlNode XPDLDetails)

		#endregion Get xpdl For executing the child activities

		#region  Create Activity

		#region public string CreateActivity(string PackageDefinitionID,string ProcessDefinitionID, string ActivityDefinitionID,string ProcessInstanceID,XPathNavigator ActivityDefNav, bool CalculatePercentDoneFlag,ref string InputXML)
		/// <summary>
		/// ActivityDefNav may be null, in which case the definition is looked up from the package.
		/// InputXML is optional client data on entry; on success it comes back as the created
		/// ACTIVITY XML, and on any failure it is set to null.
		/// </summary>
		public string CreateActivity(string PackageDefinitionID, string ProcessDefinitionID, string ActivityDefinitionID,
				string ProcessInstanceID, XPathNavigator ActivityDefNav, bool CalculatePercentDoneFlag, ref string InputXML)
		{
			string OutputXML = null;
			ALError oALError = null;
			string ProcessDefinitionContent = null;
			string OutInputXML = null;
			string OpQueueXML = null;
			string GetProcessOutputXML = null;
			XPathDocument oXPDLTempDoc = null;
			XmlDocument oActivityInputDoc = null;
			StringReader oSR = null;
			XmlDocument oProcessInfoDoc = null;
			XmlDocument oUpdateProcessDurationDoc = null;
			XmlNode SubFlowActivityNode = null;
			XmlNode ChildWorkFlowProcessNode = null;
			XmlNode ChildWorkFlowProcessIDNode = null;
			XmlNode ProcessDurationNode = null;
			XmlNode DurationNode = null;
			XmlNode ActivityDurationNode = null;
			XmlNode CompletedDurationNode = null;
			XmlNode WorkflowProcessInfoIDNode = null;
			XmlNode WorkflowProcessElementNode = null;
			XmlNode UpdateProcessNode = null;
			XmlNode ACTIVITIDNode = null;
			XmlNode ActivityStartDateNode = null;
			XmlNode ActivityDueDateNode = null;
			XPathNavigator TempXPDLDocNav = null;
			XPathNavigator InputActivityNav = null;
			XPathNavigator ActivityInputNav = null;
			XPathNavigator SubFlowInputNav = null;
			OMInterface oOMInterface = null;
			OperationQueue oQueue = null;
			Operation oOperation = null;
			bool ActivityFromXPDL = false;
			bool SubFlowActivity = false;
			bool IsDynamicActivity = false;
			string ActivityInfoID = null;
			string ActivityDurtation = null;
			string ChildActivityDuration = null;
			string ParCompletedDuration = null;

			// PercentDone is filled by CalculatePercentDone and then passed to
			// UpdateSubFlowActivity.
			double PercentDone = 0.00;
			DateTime StartDateTime;
			DateTime DueDateTime;
			StringBuilder actInfoInputXML = null;
            StringBuilder actFilterXML = null;
            StringBuilder actProcessInfoInputXML = null;
			object cacheValue = null;
			int DueDateYear = 0;
			int DueDateMonth = 0;
			int DueDateDate = 0;
			ulong CompletedDuration = 0;
			ulong ParTotalDuration = 0;
			ulong ParOutDuration = 0;
			// Year 1, January 1 is DateTime.MinValue; it is passed to UpdateSubFlowActivity in the
			// date parameter.
			DateTime NullDateTime = new DateTime(1, 1, 1);


			try
			{
				oActivityInputDoc = new XmlDocument();
				oProcessInfoDoc = new XmlDocument();
				oUpdateProcessDurationDoc = new XmlDocument();
				actInfoInputXML = new StringBuilder();
                actFilterXML = new StringBuilder();
                actProcessInfoInputXML = new StringBuilder(100);
				if (ActivityDefNav == null) // If activity definition is not given then get it from the process definition of the package
				{
					// If this lookup fails, ActivityDefNav stays null and the method reports a
					// missing activity definition, replacing the lookup error.
					OutputXML = GetProcessDefinitionByID(Convert.ToUInt64(PackageDefinitionID), ProcessDefinitionID, out ProcessDefinitionContent);
					if (OutputXML == null)
					{
						// LOAD XPDL as navigator to do all searches
						oSR = new StringReader(ProcessDefinitionContent);
						oXPDLTempDoc = new XPathDocument(oSR);
						TempXPDLDocNav = oXPDLTempDoc.CreateNavigator();

						// Selects the process whose WORKFLOWPROCESSID matches, then its ACTIVITY
						// whose ACTIVITYID text matches; both ids are inserted into the XPath as
						// quoted literals.
						InputActivityNav = TempXPDLDocNav.SelectSingleNode("WORKFLOWPROCESS" + "[WORKFLOWPROCESSID='" + ProcessDefinitionID + "']");
						ActivityDefNav = InputActivityNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY" + "[ACTIVITYID/text()= '" + ActivityDefinitionID + "']");

					}
				}
				if (ActivityDefNav != null)
				{
					if (InputXML != null)
					{
						oActivityInputDoc.LoadXml(InputXML);
						ActivityInputNav = oActivityInputDoc.CreateNavigator();
						// Only the ACTIVITY element whose ActivityDefinitionID attribute matches
						// this definition is taken from the client data; when there is none,
						// SubFlowInputNav stays null.
						SubFlowInputNav = ActivityInputNav.SelectSingleNode("ACTIVITY" + "[@ActivityDefinitionID = '" + ActivityDefinitionID + "']");
					}
					// Prepare master data from XPDL or user given data for activity creation.
					OutputXML = PrepareActivityInstanceXML(PackageDefinitionID, ProcessDefinitionID, ActivityDefinitionID, ActivityDefNav, SubFlowInputNav, out InputXML, ProcessInstanceID, ref ActivityFromXPDL, ref IsDynamicActivity);
					if (OutputXML == null)
					{
						// If activity information is not comming from XPDL i.e. it is specified by client in InputXML, user can still specify SUBFLOW activity information. Those activity info cannot be for an empty activity.
						if (!ActivityFromXPDL)
						{
							oActivityInputDoc.LoadXml(InputXML);
							SubFlowActivityNode = oActivityInputDoc.SelectSingleNode("ACTIVITY/SUBFLOWACTIVITY");
							if (SubFlowActivityNode != null && SubFlowActivityNode.HasChildNodes == true)
							{
								// The full subflow XML is saved so it can be put back after
								// creation, because the entity create gets only the child process
								// id.
								OpQueueXML = SubFlowActivityNode.InnerXml;

								ChildWorkFlowProcessNode = SubFlowActivityNode.SelectSingleNode("WORKFLOWPROCESS");
								ChildWorkFlowProcessIDNode = ChildWorkFlowProcessNode.SelectSingleNode("WORKFLOWPROCESSID");
								cacheValue = ChildWorkFlowProcessIDNode.InnerText;
								SubFlowActivityNode.RemoveChild(ChildWorkFlowProcessNode);
								// After the child WORKFLOWPROCESS is removed, SUBFLOWACTIVITY
								// holds just that process's WORKFLOWPROCESSID text.
								SubFlowActivityNode.InnerText = ((string)(cacheValue));
								// The detached child node can still be queried, so its
								// PROCESS_INFORMATION duration is read after removal.
								ProcessDurationNode = ChildWorkFlowProcessNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
								if (ProcessDurationNode != null && ProcessDurationNode.HasChildNodes == true)
								{
									DurationNode = ProcessDurationNode.SelectSingleNode("DURATION");
									if (DurationNode != null && DurationNode.InnerText != "")
									{
										ActivityDurationNode = oActivityInputDoc.SelectSingleNode("ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
										// The child process duration becomes the activity's own
										// duration, which also drives the due date and the
										// percent-done totals below.
										ActivityDurationNode.InnerText = DurationNode.InnerText;
										ActivityDurtation = DurationNode.InnerText;
										SubFlowActivity = true;
									}
								}
							}

							// A due date is set only for a subflow whose child process has a
							// non-empty duration.
							if (SubFlowActivity)
							{
								ActivityStartDateNode = oActivityInputDoc.SelectSingleNode("ACTIVITY/STARTDATE");
								if (ActivityStartDateNode != null && ActivityStartDateNode.HasChildNodes == true)
								{
									DueDateYear = Convert.ToInt32(ActivityStartDateNode.SelectSingleNode("YEAR").InnerText);
									DueDateMonth = Convert.ToInt32(ActivityStartDateNode.SelectSingleNode("MONTH").InnerText);
									DueDateDate = Convert.ToInt32(ActivityStartDateNode.SelectSingleNode("DAY").InnerText);
									// A start date given as YEAR, MONTH and DAY, for example 2, 3
									// and 1 for the year, month and day, must form a valid date or
									// the constructor throws into the catch block.
									StartDateTime = new DateTime(DueDateYear, DueDateMonth, DueDateDate);
								}
								else
								{
									StartDateTime = System.DateTime.Today;
								}

								// GetDueDate adds the subflow duration to the start date; the
								// result is written only when a DUEDATE node with children already
								// exists.
								GetDueDate(StartDateTime, ActivityDurtation, out DueDateTime);

								ActivityDueDateNode = oActivityInputDoc.SelectSingleNode("ACTIVITY/DUEDATE");
								if (ActivityDueDateNode != null && ActivityDueDateNode.HasChildNodes == true)
								{
									ActivityDueDateNode.SelectSingleNode("DAY").InnerText = Convert.ToString(DueDateTime.Day);
									ActivityDueDateNode.SelectSingleNode("MONTH").InnerText = Convert.ToString(DueDateTime.Month);
									ActivityDueDateNode.SelectSingleNode("YEAR").InnerText = Convert.ToString(DueDateTime.Year);
								}
							}
							oQueue = new OperationQueue(true);
							// Creates the activity record from the edited input through a single
							// CREATEDATA operation.
							oOperation = new Operation("ENTITY", "CREATEDATA");
							oOperation.AddParameter("INPUTXML", oActivityInputDoc.OuterXml);
							oQueue.AddOperation(oOperation);
							OutInputXML = oQueue.Xml;
							oOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
							// Execute returns null on success and updates OutInputXML through the
							// ref argument; that updated XML is what gets reloaded below.
							OutputXML = oOMInterface.Execute(ref OutInputXML);
							// if validation fails the creation of activity fails.
							if (OutputXML != null)
							{
								// A failed create wraps the error with the activity-creation code,
								// clears InputXML and returns at once.
								OutputXML = PrepareErrorXML(OutputXML, ErrorCodes.ActivityCreationFailed, ErrorObjectType.Activity);
								InputXML = null;
								return OutputXML;
							}
							oActivityInputDoc.LoadXml(OutInputXML);

							SubFlowActivityNode = oActivityInputDoc.SelectSingleNode("descendant::ACTIVITY/SUBFLOWACTIVITY");
							if (SubFlowActivityNode != null)
							{
								SubFlowActivityNode.InnerText = "";
								// Puts back the saved subflow markup, so the returned activity
								// carries the child WORKFLOWPROCESS again instead of the bare id.
								SubFlowActivityNode.InnerXml = OpQueueXML;
							}
							ActivityInputNav = oActivityInputDoc.CreateNavigator();
							InputActivityNav = ActivityInputNav.SelectSingleNode("descendant::ACTIVITY");
							if (InputActivityNav != null)
							{
								// InputXML becomes the first ACTIVITY found in the queue result,
								// or null if there is none.
								InputXML = InputActivityNav.OuterXml;
							}
							else
							{
								InputXML = null;
							}

						}
						// Dynamic activities never change the parent process duration or percent
						// done.
						if (CalculatePercentDoneFlag && !IsDynamicActivity)
						{
							// Association asking GetProcess for the process info id, duration and
							// completed duration, plus the activity and information ids of the
							// SUBFLOWACTIVITY relation.
							actInfoInputXML.Append("<ASSOCIATION>" + "\r\n" +
													"<WORKFLOWPROCESS_WORKFLOWINFORMATION Type='RELATION'>" + "\r\n" +
													"<WORKFLOWPROCESSINFOID/>" + "\r\n" +
													"<DURATION/>" + "\r\n" +
													"<COMPLETEDDURATION/>" + "\r\n" +
													"</WORKFLOWPROCESS_WORKFLOWINFORMATION>" + "\r\n" +
													"<SUBFLOWACTIVITY Type='RELATION'>" + "\r\n" +
													"<ACTIVITYID/>" + "\r\n" +
													"<ACTIVITY_INFORMATION Type='RELATION'>" + "\r\n" +
													"<ACTIVITYINFORMATIONID/>" + "\r\n" +
													"</ACTIVITY_INFORMATION>" + "\r\n" +
													"</SUBFLOWACTIVITY>" + "\r\n" +
													"</ASSOCIATION>");

							actFilterXML.Append("<WORKFLOWPROCESS>" + "\r\n" +
										"<WORKFLOWPROCESSID/>" + "\r\n" +
										"</WORKFLOWPROCESS>");

							// Reads the running process instance, not its definition; the filter
							// returns only the WORKFLOWPROCESSID of the process itself.
							OutputXML = GetProcess(Convert.ToUInt64(ProcessInstanceID), actInfoInputXML.ToString(), actFilterXML.ToString(), out GetProcessOutputXML);
							if (OutputXML == null)
							{
								oUpdateProcessDurationDoc = new XmlDocument();
								oUpdateProcessDurationDoc.LoadXml(GetProcessOutputXML);


								// These reads are taken only when GetProcess succeeded. Otherwise
								// ActivityInfoID, ParCompletedDuration and WorkflowProcessElementNode stay
								// null, and the later use of WorkflowProcessElementNode throws
								// into the catch.
								WorkflowProcessInfoIDNode = oUpdateProcessDurationDoc.SelectSingleNode("descendant::WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID");
								if (WorkflowProcessInfoIDNode != null && WorkflowProcessInfoIDNode.InnerText != "")
								{
									ActivityInfoID = WorkflowProcessInfoIDNode.InnerText;
								}
								// get the parent WorkFlow Process Duration
								DurationNode = oUpdateProcessDurationDoc.SelectSingleNode("descendant::WORKFLOWPROCESSINFO/DURATION");
								if (DurationNode != null && DurationNode.InnerText != "")
								{
									// The parent's stored total duration is the starting point;
									// for example, a stored duration of 10 plus a child duration
									// of 5 gives a new total of 15.
									ParTotalDuration = Convert.ToUInt64(DurationNode.InnerText);
								}
								// get the parent WorkFlow Process CompletedDuration
								CompletedDurationNode = oUpdateProcessDurationDoc.SelectSingleNode("descendant::WORKFLOWPROCESSINFO/COMPLETEDDURATION");
								if (CompletedDurationNode != null && CompletedDurationNode.InnerText != "")
								{
									ParCompletedDuration = CompletedDurationNode.InnerText;
								}

								WorkflowProcessElementNode = oUpdateProcessDurationDoc.SelectSingleNode("WORKFLOWPROCESS");
							}
							// Get the started child activity information and calculate the percent done.

							oActivityInputDoc.LoadXml(InputXML);
							// Start and end activities add no duration, so the parent is left
							// unchanged for them.
							if (oActivityInputDoc.SelectSingleNode("descendant::ACTIVITY/STARTACTIVITY").InnerText.ToUpper() != "TRUE" &&
								oActivityInputDoc.SelectSingleNode("descendant::ACTIVITY/ENDACTIVITY").InnerText.ToUpper() != "TRUE")
							{
								ActivityDurationNode = oActivityInputDoc.SelectSingleNode("descendant::ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
								if (ActivityDurationNode != null && ActivityDurationNode.InnerText != "")
								{
									ChildActivityDuration = ActivityDurationNode.InnerText;
									// A child duration that is not numeric throws here and ends in
									// the catch block.
									ParTotalDuration += Convert.ToUInt64(ChildActivityDuration);
									UpdateProcessNode = oProcessInfoDoc.CreateElement("WORKFLOWPROCESS");
									oProcessInfoDoc.AppendChild(UpdateProcessNode);
									// Builds an update that marks WORKFLOWPROCESSINFO as MODIFIED
									// with the new total and the unchanged completed duration; a
									// null info id or completed duration gives empty elements.
									actProcessInfoInputXML.AppendFormat("<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>" + "\r\n" +
														"<PROCESS_INFORMATION TYPE='RELATION'>" + "\r\n" +
														"<WORKFLOWPROCESSINFO MODIFIED='TRUE'>" + "\r\n" +
														"<WORKFLOWPROCESSINFOID>{1}</WORKFLOWPROCESSINFOID>" + "\r\n" +
														"<DURATION>{2}</DURATION>" + "\r\n" +
														"<COMPLETEDDURATION>{3}</COMPLETEDDURATION>" + "\r\n" +
														"</WORKFLOWPROCESSINFO>" + "\r\n" +
														"</PROCESS_INFORMATION>",
														ProcessInstanceID, ActivityInfoID, ParTotalDuration.ToString(), ParCompletedDuration);
									UpdateProcessNode.InnerXml = actProcessInfoInputXML.ToString();
									CompletedDuration = 0;
									ParOutDuration = 0;
									// Convert.ToUInt64 of a null ParCompletedDuration gives 0, so a parent
									// with no completed duration is treated as 0% done.
									OutputXML = CalculatePercentDone(UpdateProcessNode, ParTotalDuration, Convert.ToUInt64(ParCompletedDuration), false, out PercentDone, out CompletedDuration, out ParOutDuration);
									// The error set here does not end the method; the subflow
									// update below still runs, and its result replaces OutputXML.
									if (OutputXML != null)
									{
										oALError = new ALError(ErrorCodes.ProcessUpdationFailed, "Error while updating Process duration.", ErrorObjectType.WorkflowProcess,
										"Entity", ErrorType.Error, null, OutputXML);
										OutputXML = oALError.Serialize();
										InputXML = null;
									}

									// WorkflowProcessElementNode comes from the GetProcess result,
									// and its SUBFLOWACTIVITY relation, when present, is the
									// activity that is updated next.
									SubFlowActivityNode = WorkflowProcessElementNode.SelectSingleNode("SUBFLOWACTIVITY");
									if (SubFlowActivityNode != null && SubFlowActivityNode.HasChildNodes == true)
									{
										ACTIVITIDNode = SubFlowActivityNode.SelectSingleNode("ACTIVITY");
										// That activity gets the parent's completed duration, the
										// new total and the new percent, with NullDateTime as the
										// date argument.
										OutputXML = UpdateSubFlowActivity(ACTIVITIDNode, Convert.ToUInt64(ParCompletedDuration), ParTotalDuration, PercentDone, NullDateTime);
										if (OutputXML != null)
										{
											oALError = new ALError(ErrorCodes.ActivityUpdationFailed, "Error while updating SubFlow Activity.", ErrorObjectType.Activity,
											"Entity", ErrorType.Error, null, OutputXML);
											OutputXML = oALError.Serialize();
											return OutputXML;
										}
									}
								}
							}
						}
					}
					else
					{
						// The preparation error is attached as data to a generic activity-creation
						// error, and InputXML is cleared.
						oALError = new ALError(ErrorCodes.ActivityCreationFailed, "Activity Creation Fail.", ErrorObjectType.Activity,
						 "Entity", ErrorType.Error, null, OutputXML);

						OutputXML = oALError.Serialize();
						InputXML = null;
					}
				}
				else // Activity definition not found.
				{
					// Reached when neither the caller nor the package lookup produced an activity
					// definition.
					oALError = new ALError(ErrorCodes.ActivityCreationFailed, "Activity definition for the given ActivityDefinitionID does not exists in the Package.",
									ErrorObjectType.Activity, "Entity", ErrorType.Error, null, ActivityDefinitionID);

					OutputXML = oALError.Serialize();
					InputXML = null;
				}

				// Null means the activity was created and, where needed, the parent durations were
				// updated; InputXML then holds the activity XML.
				return OutputXML;
			}
			catch (Exception ex)
			{
				// Exceptions are logged for the tenant and returned as error XML, with InputXML
				// cleared as on the other failure paths.
				oALError = new ALError(ErrorCodes.ActivityCreationFailed, "Exception while creating activity", ErrorObjectType.Activity,
				"Entity", ErrorType.Exception, ex, InputXML);
				OutputXML = oALError.Serialize();
				ExceptionTracing.LogError(this.TenantName, OutputXML);
				InputXML = null;
				return OutputXML;
			}
		}
		#endregion public string CreateActivity(string PackageDefinitionID,string ProcessDefinitionID, string ActivityDefinitionID,string ProcessInstanceID,XPathNavigator ActivityDefNav, bool CalculatePercentDoneFlag,ref string InputXML)

		#endregion  Create Activity
	}
	#endregion Class ProcessManagerClass
}
