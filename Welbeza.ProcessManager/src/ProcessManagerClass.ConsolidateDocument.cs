/*
 * Looks up type metadata and merges reviewer copies of a workflow process document.
 * GetTypeInfobyName reads entity, facet and relationship types by name, one engine call per name,
 * and wraps the results in a TYPEINFOCOLLECTION element returned through its ref parameter.
 * ConsolidateDocument searches one workflow process with its activities and route method. For
 * simultaneous routing it stages the process file and each reviewer's file in a per-call folder
 * and has an office-processor web service merge them. For sequential routing it takes the last
 * uploaded file, found by GetLastFileUploadedForApprovals. Both methods return null on success and
 * error-collection XML on failure.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using Welbeza.Services.Engines;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.IOProxy;
using Welbeza.WebServices.ALMSOfficeProcessorWS;

namespace Welbeza.ProcessManager
{
   
    /// <summary>
    /// Summary description for ProcessManagerClass
    /// </summary>
    public partial class ProcessManagerClass:WelbezaBase
    {	
		/// <summary>
		/// Get Entity/Facet/Relation Typeinfo data based on Name
		/// </summary>
		public string GetTypeInfobyName(string EntityTypeXML,string FacetTypeXML,string RelationshipTypeXML,ref string SchemaInfoDetails)
		{
			OperationQueue oqueue						=	null;
			Operation opr								=	null;
			OMInterface omManager						=	null;
			string strEngineInput						=	null;
			string strEngineOutput						=	null;
			string [] arrOutput							=	null;
			string [] arrCriteriaFieldValues			=	null;
			string [] policyEntities					=   null;
			string EntityName							=	null;
			string FacetName							=	null;
			string RelationName							=	null;
			StringBuilder sbSchemaInfoBuf				=	null;
			// One error builder serves all three loops; each failure branch returns at once, so it
			// never holds more than one error.
			ALEngineError objErrorBuilder				=	new ALEngineError();

			oqueue				=	new OperationQueue(false);
			// The buffer opens the wrapper element here; the closing tag is appended only after
			// every name has been read without error.
			sbSchemaInfoBuf		=	new StringBuilder(400);
			sbSchemaInfoBuf.Append("<TYPEINFOCOLLECTION>");
			
			// A null or empty list skips that kind of type entirely. Splitting on ',' does no
			// trimming, so "A, B" asks for "A" and " B", and "A,,B" sends an empty name as its own
			// request.
			if(!string.IsNullOrEmpty(EntityTypeXML))
			{
				policyEntities = EntityTypeXML.Split(',');
				IEnumerator entities = policyEntities.GetEnumerator();
				
				while(entities.MoveNext())
			    {
					EntityName					=	entities.Current.ToString();
					//Add operation for EntityType Read by Name.
					oqueue						=	new OperationQueue(false);
					// Each name gets its own queue holding a single READBYNAME operation,
					// serialized through the queue's Xml property.
					opr							=	new Operation("ENTITYTYPE","READBYNAME");
					opr.AddParameter("ENTITYTYPENAME",EntityName);
					oqueue.AddOperation(opr);
					strEngineInput				=	oqueue.Xml;
					// A fresh interface is built per name with the current user, language and
					// tenant.
					omManager					=	new OMInterface(UserID,CurrentLanguage,TenantName);
					// GetTypeData signals success with a null return and writes the type info into
					// SchemaInfoDetails. Any value the caller passed in is overwritten by the
					// first call, and each later call reuses it as scratch output.
					strEngineOutput				=	omManager.GetTypeData(strEngineInput,ref SchemaInfoDetails); 
					if(strEngineOutput != null)
					{
						// Returns at the first failing name. Later names and kinds are not read
						// and the partial buffer is dropped, so SchemaInfoDetails holds only what
						// the failing call left in it.
						objErrorBuilder.AppendError("GET_ENTITYTYPEINFO_FAILED",this.GetType().ToString(),"GetTypeInfobyName()",null,strEngineOutput);
						strEngineOutput			=	objErrorBuilder.ErrorCollectionXML;
						return strEngineOutput;
					}
				
					//Append EntityTypeInfo to StringBuilder
					sbSchemaInfoBuf.Append(SchemaInfoDetails);
				}
			}

			// Facet names follow the same per-name pattern, with their own error code.
			if(!string.IsNullOrEmpty(FacetTypeXML))
			{
				policyEntities = FacetTypeXML.Split(',');
				IEnumerator entities = policyEntities.GetEnumerator();
				
				while(entities.MoveNext())
			    {
					FacetName					=	entities.Current.ToString();
					//Add operation for FacetType Read by Name.
					oqueue						=	new OperationQueue(false);
					opr							=	new Operation("FACETTYPE","READBYNAME");
					opr.AddParameter("FACETTYPENAME",FacetName);
					oqueue.AddOperation(opr);
					strEngineInput				=	oqueue.Xml;
					omManager					=	new OMInterface(UserID,CurrentLanguage,TenantName);
					strEngineOutput				=	omManager.GetTypeData(strEngineInput,ref SchemaInfoDetails); 
					if(strEngineOutput != null)
					{
						objErrorBuilder.AppendError("GET_FACETTYPEINFO_FAILED",this.GetType().ToString(),"GetTypeInfobyName()",null,strEngineOutput);
						strEngineOutput			=	objErrorBuilder.ErrorCollectionXML;
						return strEngineOutput;
					}
				
					//Append FacetTypeInfo to StringBuilder
					sbSchemaInfoBuf.Append(SchemaInfoDetails);
				}
			}

			// Relationships use a different operation pair, RELATION and READRELATIONSHIPBYNAME,
			// with the name passed as RELATIONSHIPNAME.
			if(!string.IsNullOrEmpty(RelationshipTypeXML))
			{
				policyEntities = RelationshipTypeXML.Split(',');
				IEnumerator entities = policyEntities.GetEnumerator();
				
				while(entities.MoveNext())
			    {
					RelationName				=	entities.Current.ToString();
					oqueue						=	new OperationQueue(false);
					//Add operation for Relationship Read by Name.
					opr							=	new Operation("RELATION","READRELATIONSHIPBYNAME");
					opr.AddParameter("RELATIONSHIPNAME",RelationName);
					oqueue.AddOperation(opr);
					strEngineInput				=	oqueue.Xml;
					omManager					=	new OMInterface(UserID,CurrentLanguage,TenantName);
					strEngineOutput				=	omManager.GetTypeData(strEngineInput,ref SchemaInfoDetails); 
					if(strEngineOutput != null)
					{
						objErrorBuilder.AppendError("GET_RELATIONSHIPTYPEINFO_FAILED",this.GetType().ToString(),"GetTypeInfobyName()",null,strEngineOutput);
						strEngineOutput			=	objErrorBuilder.ErrorCollectionXML;
						return strEngineOutput;
					}
				
					//Append RelationshipTypeInfo to StringBuilder
					sbSchemaInfoBuf.Append(SchemaInfoDetails);
				}
			}
			//Close stringbuilder operation
			sbSchemaInfoBuf.Append("</TYPEINFOCOLLECTION>");
			// For example, EntityTypeXML "A,B" with empty facet and relationship lists makes two
			// calls and yields "<TYPEINFOCOLLECTION>" + infoA + infoB + "</TYPEINFOCOLLECTION>".
			// If all three lists are empty, the result is just the empty wrapper.
			SchemaInfoDetails	= sbSchemaInfoBuf.ToString();
			// A null return is the success signal; the data travels only through
			// SchemaInfoDetails.
			return null;
		}

        /// <summary>
        /// This method is to consolidate the process document from all the reviewers.        
        /// </summary>
        public string ConsolidateDocument(string TaskID)
        {
            string strEngineOutput = null;
            string strPath = null;
            string strFileName = null;
            string strRouteMethod = null;
            string strLastActivitySeqNumber = null;
            string strTransformInput_XML = null;

            string LastFileField = null;
            XPathNavigator WorkflowProcess_FileSystemNav = null;
            XPathNavigator WorkflowProcess_ProcessFileNav = null;

            StringBuilder BldrProcessSearchXML = null;
            OMInterface omInterfaceObj = null;

            string strProcessInputXML = null;
            string strProcessOutputXML = null;

            StringBuilder strNewDestinationFile = null;
            string[] arrFileName = null;
            StringDictionary arrParams = null;

            ALEngineError m_ErrorHandler = null;

            System.IO.DirectoryInfo objDirectoryInfo;
            System.IO.FileInfo objFileInfo;

            MediaRequestRouter objMediaRequestRouter = null;
            Context objContext = null;
            string strSASNetworkPath = null;
            string strLocalNetworkPath = null;
            string strUniqueID=null;
            string strDestinationPath = null;
            string strSourceFilePath = null;
            string strSASSourceFilePath = null;
            string strWFInfoFilePath = null;

            ALMSOfficeProcessorWS objALMSOfficeProcessorWS = null;
            string strProcessOutput = null;

            string newFilePath = null;
            StringBuilder BldrTracingContext = null;
            try
            {
                BldrProcessSearchXML = new StringBuilder(100);

                BldrTracingContext = new StringBuilder(100);

                // The search reads the process file and, through PROCESS_ACTIVITY, every activity
                // whose STARTACTIVITY is False, with its id, sequence number, end flag and file.
                // Through WORKFLOWINFORMATION it reads the route method. TaskID goes through
                // SecurityElement.Escape so characters such as < or & stay literal inside the
                // filter value.
                BldrProcessSearchXML.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>	                                                    
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME FileRequired='YES'>PROCESSFILE</FIELDNAME>
                                                        <ALIAS>PROCESSFILE</ALIAS>
                                                    </EXPRESSION>		                                                    
                                                </SELECTLIST>	                                                    		                                                    
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                    </FILTER>
                                                </FILTERLIST>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                            <ALIAS>ACTIVITYID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>SEQUENCENUMBER</FIELDNAME>
                                                            <ALIAS>SEQUENCENUMBER</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ENDACTIVITY</FIELDNAME>
                                                            <ALIAS>ENDACTIVITY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='YES'>ACTIVITYFILE</FIELDNAME>
                                                            <ALIAS>ACTIVITYFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>2</FILTERID>
                                                            <EXPRESSION>STARTACTIVITY</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>False</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                        </FILTER>                                                        
                                                    </FILTERLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWINFORMATIONID</FIELDNAME>
                                                            <ALIAS>WORKFLOWINFORMATIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
                                                            <ALIAS>WORKFLOWCATEGORY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
                                                            <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ROUTEMETHOD</FIELDNAME>
                                                            <ALIAS>ROUTEMETHOD</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>", this.UserID.ToString(), this.TenantName, this.CurrentLanguage, this.SessionID.ToString(), System.Security.SecurityElement.Escape(TaskID));

                omInterfaceObj = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                // GetHierarchialData returns null on success and puts the result XML in
                // strProcessOutputXML.
                strEngineOutput = omInterfaceObj.GetHierarchialData(BldrProcessSearchXML.ToString(), ref strProcessOutputXML);

                // A failed read is reported with the process id and returned before any file work
                // starts.
                if (strEngineOutput != null)
                {
                    arrParams = new StringDictionary();
                    arrParams.Add("WORKFLOWPROCESSID", TaskID);
                    arrParams.Add("MOREINFO", "Error while reading process details for consolidation.");
                    m_ErrorHandler = new ALEngineError();
                    m_ErrorHandler.AppendError("WORKFLOWPROCESS_READ_FAILED", this.GetType().ToString(), "ConsolidateDocument()", null, arrParams, null, strEngineOutput);
                    strEngineOutput = m_ErrorHandler.ErrorCollectionXML;
                    return strEngineOutput;
                }


                // If the search produced no XML, every step below is skipped and the method
                // returns null, the success value.
                if (strProcessOutputXML != null)
                {
                    // The tracing context embeds the thread id and the full search result. Its
                    // Context object is used only for the folder deletion at the end of the
                    // simultaneous branch.
                    BldrTracingContext.Append(@"<ADDITIONALINFO>
                                                        <APINAME>ProcessManagerClass.ConsolidateDocument()</APINAME>
                                                        <THREADID>" + System.Threading.Thread.CurrentThread.ManagedThreadId + @"</THREADID>" + strProcessOutputXML + @"</ADDITIONALINFO>");

                    objContext = new Context(this.UserID, this.SessionID, this.TenantName, "ProcessManager", BldrTracingContext.ToString());

                    #region Getting ActivityFile and Process File

                    StringReader objReader = new System.IO.StringReader(strProcessOutputXML);

                    XPathDocument objDoc = new XPathDocument(objReader);
                    XPathNavigator objNav = objDoc.CreateNavigator();

                    XPathNavigator WFProcessActNav = null;
                    XPathNavigator WFProcessFileNav = null;
                    XPathNodeIterator WFProcessActNodeItr = null;
                    XPathNavigator WFProcessNav = null;
                    XPathNavigator ActivityFileSystemNav = null;

                    // These lookups expect a WORKFLOWPROCESS with a PROCESSFILE entry. If either
                    // is missing, SelectSingleNode returns null, the .Value access throws, and the
                    // catch block reports it.
                    WFProcessNav = objNav.SelectSingleNode(@"WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    WFProcessFileNav = WFProcessNav.SelectSingleNode(@"FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");
                    strPath = WFProcessFileNav.SelectSingleNode("PATH").Value;

                    // The process file's extension decides how reviewer files are named and which
                    // web service method runs. "Plan.docx" gives ".docx", which is compared after
                    // ToUpper.
                    string strSourceFileExtension = System.IO.Path.GetExtension(strPath);

                    // The file name is the last segment of the stored path (separated by '\\' or '/').
                    arrFileName = strPath.Split('\\', '/');
                    // For example, "\\srv\share/Plan.docx" splits into "", "", "srv", "share",
                    // "Plan.docx", and the last element is kept.
                    strFileName = arrFileName[arrFileName.Length - 1];

                    objMediaRequestRouter = new MediaRequestRouter(this.TenantName, this.UserID.ToString(), this.SessionID.ToString(), this.CurrentLanguage, "WELBEZASYSTEM");
                    // The router returns two roots for the processor folder. Files are written
                    // below the local root, and the web service is handed the matching paths below
                    // the SAS root.
                    objMediaRequestRouter.GetNetworkPath("MSOFFICEPROCESSOR", out strSASNetworkPath, out strLocalNetworkPath);

                    Object[] objContextUniqueValue = new Object[4];
                    objContextUniqueValue[0] = "MSOfficeProcessor\\";
                    objContextUniqueValue[1] = this.TenantName;
                    objContextUniqueValue[2] = "\\";
                    objContextUniqueValue[3] = Guid.NewGuid();
                    // The unique part is "MSOfficeProcessor\" + tenant + "\" + a new GUID, so each
                    // call stages its files in its own folder and parallel calls do not collide.
                    strUniqueID = String.Concat(objContextUniqueValue);

                    // Both roots get the same unique suffix and a SourceFiles subfolder, so a
                    // local path and its SAS path differ only in the root.
                    strSASNetworkPath = strSASNetworkPath + "\\" + strUniqueID;
                    strSASSourceFilePath = strSASNetworkPath + "\\" + "SourceFiles";

                    strDestinationPath = strLocalNetworkPath + "\\" + strUniqueID;
                    strSourceFilePath = strDestinationPath + "\\" + "SourceFiles";

                    // The folder and its SourceFiles subfolder are created before any copy,
                    // because File.Copy does not create missing directories.
                    objDirectoryInfo = new System.IO.DirectoryInfo(strDestinationPath);
                    if (!objDirectoryInfo.Exists)
                    {
                        objDirectoryInfo.Create();
                    }
                    objDirectoryInfo = new System.IO.DirectoryInfo(strSourceFilePath);
                    if (!objDirectoryInfo.Exists)
                    {
                        objDirectoryInfo.Create();
                    }

                    // The destination builder starts as the unique local folder; each routing
                    // branch appends a file name to it.
                    strNewDestinationFile = new StringBuilder();
                    strNewDestinationFile.Append(strDestinationPath);
                    // The route method is compared case-insensitively. A value other than
                    // SIMULTANEOUS or SEQUENTIAL does nothing further, and null is returned.
                    strRouteMethod = WFProcessNav.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD").Value;

                    if (strRouteMethod.ToUpper() == "SIMULTANEOUS")
                    {
                        // The copy of the process file keeps its original name in the unique
                        // folder. Its local path becomes the PATH recorded for the consolidated
                        // file.
                        strNewDestinationFile.AppendFormat("\\{0}", strFileName);
                        strTransformInput_XML = strNewDestinationFile.ToString();

                        strWFInfoFilePath = strSASNetworkPath + "\\" + strFileName;
                        // Copies the process file; it stays at its stored path.
                        // strWFInfoFilePath names this copy as the web service sees it.
                        System.IO.File.Copy(strPath, strNewDestinationFile.ToString(), true);

                        // The search already excluded start activities, so this selects the
                        // reviewer activities: neither start nor end.
                        WFProcessActNodeItr = WFProcessNav.Select(@"PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='False']");

                        // With no reviewer activities, nothing is copied, merged or recorded, and
                        // null is returned.
                        if (WFProcessActNodeItr.Count > 0)
                        {
                            while (WFProcessActNodeItr.MoveNext())
                            {
                                WFProcessActNav = WFProcessActNodeItr.Current;
                                ActivityFileSystemNav = WFProcessActNav.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTIVITYFILE']");

                                // Activities without an ACTIVITYFILE entry contribute nothing to
                                // the merge.
                                if (ActivityFileSystemNav != null)
                                {
                                    strPath = ActivityFileSystemNav.SelectSingleNode("PATH").Value;
                                    objFileInfo = new System.IO.FileInfo(strPath);

                                    // The branch depends on the process file's extension, not the
                                    // activity file's. For Word and PDF the activity id is
                                    // appended to the base name with no separator: "Plan.docx"
                                    // from activity 42 becomes "Plan42.docx" in SourceFiles.
                                    if (strSourceFileExtension.ToUpper() == ".PDF" || strSourceFileExtension.ToUpper() == ".DOC" || strSourceFileExtension.ToUpper() == ".DOCX")
                                    {
                                        System.IO.File.Copy(strPath, strSourceFilePath + @"\" + objFileInfo.Name.Replace(objFileInfo.Extension, "") + WFProcessActNav.SelectSingleNode("ACTIVITYID").Value + objFileInfo.Extension, true);
                                    }
                                    else if (strSourceFileExtension.ToUpper() == ".XLS" || strSourceFileExtension.ToUpper() == ".XLSX")
                                    {
                                        strNewDestinationFile = new StringBuilder();
                                        string[] strPath_Array = strPath.Split('\\', '/');
                                        newFilePath = strPath_Array[strPath_Array.Length - 1];

                                        //Strip the extension from the FileName.
                                        newFilePath = System.IO.Path.GetFileNameWithoutExtension(newFilePath);


                                        if (strSourceFileExtension.ToUpper() == ".XLSX")
                                        {

                                            strNewDestinationFile.AppendFormat("{0}\\{1}_{2}.XLSX", strSourceFilePath, newFilePath, WFProcessActNav.SelectSingleNode("ACTIVITYID").Value);
                                        }
                                        else
                                        {
                                            strNewDestinationFile.AppendFormat("{0}\\{1}_{2}.XLS", strSourceFilePath, newFilePath, WFProcessActNav.SelectSingleNode("ACTIVITYID").Value);

                                        }

                                        System.IO.File.Copy(strPath, strNewDestinationFile.ToString(), true);
                                    }
                                }

                                ActivityFileSystemNav = null;
                            }

                            // The service URL is read by name at each call rather than taken from
                            // the proxy default.
                            objALMSOfficeProcessorWS = new ALMSOfficeProcessorWS();
                            objALMSOfficeProcessorWS.Url = ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");

                            // Each merge method receives the SAS SourceFiles folder and the SAS
                            // path of the process copy. An unsupported extension produces error
                            // XML here, which sends control to the error branch below.
                            switch (strSourceFileExtension.ToUpper())
                            {
                                case ".DOC":
                                case ".DOCX":
                                    strProcessOutput = objALMSOfficeProcessorWS.ConsolidateWordDocument(strSASSourceFilePath, strWFInfoFilePath);
                                    break;
                                case ".PDF":
                                    strProcessOutput = objALMSOfficeProcessorWS.ConsolidatePDFDocument(strSASSourceFilePath, strWFInfoFilePath);
                                    break;
                                case ".XLS":
                                case ".XLSX":
                                    strProcessOutput = objALMSOfficeProcessorWS.ConsolidateExcelSpreadSheet(strSASSourceFilePath, strWFInfoFilePath);
                                    break;
                                default:
                                    strProcessOutput = ALEngineError.PrepareErrorXML("No consolidation for a document of type '" + strSourceFileExtension + "'.");
                                    break;
                            }

                            // An empty or null reply from the service means the merge succeeded.
                            if (String.IsNullOrEmpty(strProcessOutput))
                            {
                                StringBuilder sbBaseActivityInputXML = new StringBuilder(50);
                                sbBaseActivityInputXML.Append(@"<WORKFLOWPROCESS>
                                                            <WORKFLOWPROCESSID>" + TaskID + @"</WORKFLOWPROCESSID><FILESYSTEM>
                                                                " + "\u003C" + @"FILE Operation='CREATE'>
                                                                <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                                <NAME>" + ALCommon.TrimAndReplaceSpecialChars(strFileName) + @"</NAME><DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strFileName) + @"</DISPLAYNAME><PATH>" + ALCommon.TrimAndReplaceSpecialChars(strTransformInput_XML) + @"</PATH>" + "\u003C" + @"/FILE></FILESYSTEM></WORKFLOWPROCESS>");

                                strProcessInputXML = sbBaseActivityInputXML.ToString();

                                // UpdateProcess returns null on success; a non-null value is
                                // wrapped with the route method and the input XML for diagnosis.
                                strEngineOutput = UpdateProcess(false, false, ref strProcessInputXML);

                                if (strEngineOutput != null)
                                {
                                    arrParams = new StringDictionary();
                                    arrParams.Add("WORKFLOWPROCESSID", TaskID);
                                    arrParams.Add("APPROVALMODE", strRouteMethod);
                                    arrParams.Add("INPUTXML", strProcessInputXML);
                                    arrParams.Add("MOREINFO", "Error while updating Route Process for consolidation.");
                                    m_ErrorHandler = new ALEngineError();
                                    m_ErrorHandler.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", null, arrParams, null, strEngineOutput);
                                    strEngineOutput = m_ErrorHandler.ErrorCollectionXML;
                                }
                            }
                            else
                            {
                                // A merge failure is reported with the service's reply.
                                // strProcessInputXML has not been built on this path, so the
                                // INPUTXML entry carries no value.
                                arrParams = new StringDictionary();
                                arrParams.Add("WORKFLOWPROCESSID", TaskID);
                                arrParams.Add("APPROVALMODE", strRouteMethod);
                                arrParams.Add("INPUTXML", strProcessInputXML);
                                arrParams.Add("MOREINFO", "Error while invoking consolidation plugin.");
                                m_ErrorHandler = new ALEngineError();
                                m_ErrorHandler.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", null, arrParams, null, strProcessOutput);
                                strEngineOutput = m_ErrorHandler.ErrorCollectionXML;
                            }



                            // Removes the whole unique folder, including the copied source files,
                            // after either outcome of the merge.
                            SASMOMDirectory.DeleteFolder(strDestinationPath, true, objContext);
                        }
                    }
                    else if (strRouteMethod.ToUpper() == "SEQUENTIAL")
                    {
                        // Sequential routing only needs at least one non-start activity; which
                        // file to use is decided from sequence numbers.
                        WFProcessActNodeItr = WFProcessNav.Select(@"PROCESS_ACTIVITY/ACTIVITY");
                        if (WFProcessActNodeItr.Count > 0)
                        {
                            // The end activity's sequence number bounds the backward search. If no
                            // activity has ENDACTIVITY True, this access throws and the catch
                            // block handles it.
                            strLastActivitySeqNumber = WFProcessNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']/SEQUENCENUMBER").Value;

                            // The helper picks either the process FILESYSTEM with PROCESSFILE, or
                            // the latest earlier activity's FILESYSTEM with ACTIVITYFILE.
                            GetLastFileUploadedForApprovals(WFProcessNav, strLastActivitySeqNumber, out WorkflowProcess_FileSystemNav, out LastFileField);

                            WorkflowProcess_ProcessFileNav = WorkflowProcess_FileSystemNav.SelectSingleNode("FILE[FIELDNAME='" + LastFileField + "']");
                            strPath = WorkflowProcess_ProcessFileNav.SelectSingleNode("PATH").Value;

                            string[] strPath_Array = strPath.Split('\\', '/');

                            string OnlyFileName = strPath_Array[strPath_Array.Length - 1];
                            // The destination is the unique folder plus the chosen file's own
                            // name. The record below still uses the process file's name for NAME
                            // and DISPLAYNAME.
                            strNewDestinationFile.AppendFormat("\\{0}", OnlyFileName);
                            strTransformInput_XML = strNewDestinationFile.ToString();

                            // Copies the file with overwrite, so the uploaded file stays in place,
                            // as in the simultaneous branch, which also copies files.
                            System.IO.File.Copy(strPath, strNewDestinationFile.ToString(), true);

                            StringBuilder WFProcNodeInputXML = new StringBuilder(50);
                            WFProcNodeInputXML.Append(@"<WORKFLOWPROCESS>
                                                    <WORKFLOWPROCESSID>" + TaskID + @"</WORKFLOWPROCESSID><FILESYSTEM>
                                                        " + "\u003C" + @"FILE Operation='CREATE'>
                                                        <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                        <NAME>" + ALCommon.TrimAndReplaceSpecialChars(strFileName) + @"</NAME><DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strFileName) + @"</DISPLAYNAME><PATH>" + ALCommon.TrimAndReplaceSpecialChars(strTransformInput_XML) + @"</PATH>" + "\u003C" + @"/FILE></FILESYSTEM></WORKFLOWPROCESS>");

                            strProcessInputXML = WFProcNodeInputXML.ToString();

                            // The CREATE record is written while the copy still exists; the copy
                            // is deleted only afterwards.
                            strEngineOutput = UpdateProcess(false, false, ref strProcessInputXML);

                            if (strEngineOutput != null)
                            {
                                arrParams = new StringDictionary();
                                arrParams.Add("WORKFLOWPROCESSID", TaskID);
                                arrParams.Add("APPROVALMODE", strRouteMethod);
                                arrParams.Add("INPUTXML", strProcessInputXML);
                                arrParams.Add("MOREINFO", "Error while updating Route Process for consolidation.");
                                m_ErrorHandler = new ALEngineError();
                                m_ErrorHandler.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", null, arrParams, null, strEngineOutput);
                                strEngineOutput = m_ErrorHandler.ErrorCollectionXML;
                            }
                            #region Remove TempFile
                            // The copy is removed whether or not the update succeeded.
                            if (System.IO.File.Exists(strNewDestinationFile.ToString()))
                            {
                                System.IO.File.Delete(strNewDestinationFile.ToString());
                            }
                            #endregion
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception, including missing nodes, file IO or web service errors, is turned
                // into error XML. It is also logged, which no other failure path in this method
                // does.
                arrParams = new StringDictionary();
                arrParams.Add("WORKFLOWPROCESSID", TaskID);
                arrParams.Add("MOREINFO", "Exception while consolidating document");
                m_ErrorHandler = new ALEngineError();
                m_ErrorHandler.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument()", null, arrParams, ex, null);
                strEngineOutput = m_ErrorHandler.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, strEngineOutput);
            }
            // Null here means the process was read and, where a branch applied, consolidated and
            // recorded; otherwise this holds error-collection XML.
            return strEngineOutput;
        }

        /// <summary>
        /// Starts from the process FILESYSTEM and PROCESSFILE, then walks sequence numbers from
        /// ActivitySeqNo - 1 down to 2. The first activity whose FILESYSTEM has children wins. With
        /// end sequence 5, it checks 4, 3, then 2; if 4 has no files but 3 does, it returns
        /// activity 3's FILESYSTEM and ACTIVITYFILE. Sequence 1 is never examined, and an end
        /// sequence of 2 or less leaves the process file chosen. Convert.ToInt16 throws on a
        /// non-numeric value or on anything above 32767.
        /// </summary>
        private void GetLastFileUploadedForApprovals(XPathNavigator WorkflowProcessNav, string ActivitySeqNo, out XPathNavigator FileSystemNav, out string FieldName)
        {
            XPathNavigator WorkflowProcess_Activities_Nav = null;
            XPathNavigator WorkflowProcess_Activity_Nav = null;
            XPathNavigator ProcessActivityFilesystemNav = null;
            StringBuilder sbXP = null;

            FileSystemNav = WorkflowProcessNav.SelectSingleNode(@"FILESYSTEM");
            FieldName = "PROCESSFILE";

            WorkflowProcess_Activities_Nav = WorkflowProcessNav.SelectSingleNode(@"PROCESS_ACTIVITY");
            sbXP = new StringBuilder();

            // The loop variable is inserted into the XPath as a quoted string, so it matches
            // SEQUENCENUMBER text exactly. "04" would not match 4.
            for (int i = Convert.ToInt16(ActivitySeqNo) - 1; i > 1; i--)
            {
                sbXP.AppendFormat("ACTIVITY[SEQUENCENUMBER='{0}']", i);
                WorkflowProcess_Activity_Nav = WorkflowProcess_Activities_Nav.SelectSingleNode(sbXP.ToString());

                if (WorkflowProcess_Activity_Nav != null)
                {
                    ProcessActivityFilesystemNav = WorkflowProcess_Activity_Nav.SelectSingleNode(@"FILESYSTEM");

                    if (ProcessActivityFilesystemNav != null)
                    {
                        if (ProcessActivityFilesystemNav.HasChildren)
                        {
                            FileSystemNav = ProcessActivityFilesystemNav;
                            FieldName = "ACTIVITYFILE";
                            break;
                        }
                    }
                }

                // The builder is cleared each pass so the next XPath is not appended to the
                // previous one; the break skips this, which is harmless because the loop ends.
                sbXP.Remove(0, sbXP.Length);
            }
        }

        /// <summary>
        /// A single static logger named "ProcessManager" is shared by all instances of this class.
        /// </summary>
        private static readonly log4net.ILog ProcessManager_LogObj = log4net.LogManager.GetLogger("ProcessManager");
		/// <summary>
		/// Holds the identifiers, dates, documents and result containers for creating one activity,
		/// including a wait handle for a worker thread. Its fields and properties carry no logic
		/// beyond storage.
		/// </summary>
		public class CreateActivityOnThread
		{
			//Used for creating threads 
			public	  System.Threading.WaitHandle eventHandle;	
			public   Hashtable TestCreatedActivites = null;
			
			public   Hashtable TestActivitiesToCreate = null;
			
			private	  string m_ProcessDefinitionID;
			private	  string m_PackageDefinitionID;
			private   string m_ProcessInstanceID;
			private	  string m_ActivityDefinitionID;
			private	  DateTime m_ProcessStartDate;
			private   XPathDocument m_InputDocument;
			private   XPathNavigator m_XPDLProcessNavigator;
			public	  XmlNode	ProcessActivityNode;
			private   int m_SequenceNumber;

			private   string m_ActivityInstanceID=null;
			private   string m_ActivityInstanceXML=null;

			public  XmlDocument ReturnOutputXMLDoc;
			public  XmlDocument XPDLTransitionDocument;
				
			/// <summary>
			/// The default constructor sets the four definition and instance ids to "0" and the
			/// sequence to 0. ProcessStartDate keeps DateTime.MinValue, and the activity instance
			/// values stay null.
			/// </summary>
			public CreateActivityOnThread()
			{
				m_ProcessDefinitionID = "0";
				m_PackageDefinitionID = "0";
				m_ProcessInstanceID = "0";
				m_ActivityDefinitionID = "0";
				m_SequenceNumber = 0;
			}
			/// <summary>
			/// This constructor does not set ProcessInstanceID, so it stays null rather than "0".
			/// SequenceNumber keeps the int default of 0.
			/// </summary>
			public CreateActivityOnThread(string ProcessDefID, string PackageDefID, string ActDefID, System.DateTime ProcStDate)
			{
				m_ProcessDefinitionID = ProcessDefID;
				m_PackageDefinitionID = PackageDefID;
				m_ActivityDefinitionID = ActDefID;
				m_ProcessStartDate  = ProcStDate;
			}
			
			/// <summary>
			/// ProcessDefinitionID, PackageDefinitionID and ProcessStartDate have no setters, so
			/// only a constructor can give them values.
			/// </summary>
			public string ProcessDefinitionID
			{
				get
				{
					return m_ProcessDefinitionID;
				}
			}
			public string PackageDefinitionID
			{
				get
				{
					return m_PackageDefinitionID;
				}
			}
			public string ActivityDefinitionID
			{
				get
				{
					return m_ActivityDefinitionID;
				}
				set
				{
					m_ActivityDefinitionID = value;
				}
			}
			public System.DateTime ProcessStartDate
			{
				get
				{
					return m_ProcessStartDate;
				}
			}

			public XPathDocument InputDocument
			{
				get
				{
					return m_InputDocument;
				}
				set
				{
					m_InputDocument = value;
				}
			}
			public XPathNavigator XPDLProcessNavigator
			{
				get
				{
					return m_XPDLProcessNavigator;
				}
				set
				{
					m_XPDLProcessNavigator = value;
				}
			}
			public int SequenceNumber
			{
				get
				{
					return m_SequenceNumber;
				}
				set
				{
					m_SequenceNumber = value;
				}
			}

			public string ProcessInstanceID
			{
				get
				{
					return m_ProcessInstanceID;
				}
				set
				{
					m_ProcessInstanceID = value;
				}
			}
			public string ActivityInstanceID
			{
				get
				{
					return m_ActivityInstanceID;
				}
				set
				{
					m_ActivityInstanceID = value;
				}
			}
			public string ActivityInstanceXML
			{
				get
				{
					return m_ActivityInstanceXML;
				}
				set
				{
					m_ActivityInstanceXML = value;
				}
			}
		}
    }
}
