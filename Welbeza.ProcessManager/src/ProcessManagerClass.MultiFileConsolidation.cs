/*
 * Computes a reverse timeline by dispatching on a mode, and consolidates the reviewers' commented
 * copies of a workflow process's review files into one recorded consolidated file. The timeline
 * method only picks the create or edit helper and turns any exception into logged error XML with
 * reset out values. The consolidation method reads the process, its review files, its non-start
 * activities with their responses, and the workflow's route and annotation settings in one
 * hierarchical search. It then walks each review file: qualifying media go to the media
 * consolidation helper, and files without a WEBDAV location are staged in a fresh GUID folder. For
 * simultaneous routing the Office processor web service merges the staged copies; for sequential
 * routing the latest uploaded version is taken. A FACET UPDATEDATA operation then records the
 * result, and across review files the first error found is the one returned.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Security.Cryptography; 
using System.Web;
using System.Web.Services;
using System.Security.Principal;
using System.Diagnostics;
using System.Xml.Xsl;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{    
	public partial class ProcessManagerClass : WelbezaBase
	{
		/// <summary>
		/// Returns whatever the chosen helper returns. On any exception it returns serialized
		/// ALError XML instead, after logging it and resetting every out value.
		/// </summary>
		public string CalculateReverseTimeLine(ref string InputXML,string Mode, DateTime ProcessDueDate, out double d_ProcessDuration, out DateTime ProcessStartDate, out string UpdatedDateXML)
        {
            
            string retXML = null;
            ALError objALError = null;            
			StringBuilder strExceptionDetails=null;
            
            try
            {
                //To initialize UpdatedDateXML
                UpdatedDateXML = string.Empty;
                
                // The comparison ignores case, so "create" and "Create" both take the create path.
                // Any other value, including an empty string, takes the edit path. A null Mode
                // throws here and ends in the catch block.
                if (Mode.ToUpper() == "CREATE")
                {
                    // InputXML is passed on by ref, so the caller sees any change the create
                    // helper makes. UpdatedDateXML keeps the empty string set above, because only
                    // the edit helper produces it.
                    retXML = CalculateReverseTimeLine_Create(ref InputXML,ProcessDueDate, out d_ProcessDuration, out ProcessStartDate);
                }
                else
                {
                    // The edit helper gets InputXML by value and is the only path that fills
                    // UpdatedDateXML with a result.
                    retXML = CalculateReverseTimeLine_Edit(InputXML, ProcessDueDate, out UpdatedDateXML, out d_ProcessDuration, out ProcessStartDate);
                }               

                return retXML;
                
            }
            catch (Exception Exp)
            {
                // The detail text carries the full input and mode. Because InputXML is a ref
                // parameter, it shows whatever the create helper had assigned to it before
                // throwing.
                strExceptionDetails = new StringBuilder(10);
                strExceptionDetails.Append("InputXML = " + InputXML + " Mode = " + Mode);

                // The exception and detail text are wrapped as an UnexpectedError system error,
                // and its serialized form becomes the return value.
                objALError = new ALError(ErrorCodes.UnexpectedError, "Exception in Calculate Reverse TimeLine.", ErrorObjectType.SystemError, "Entity", ErrorType.Error, Exp, strExceptionDetails.ToString());
                retXML = objALError.Serialize();

                //Log an Error in Error log file.
                ExceptionTracing.LogError(TenantName, retXML);
                // C# requires every out parameter to be assigned on this path too. The duration
                // becomes 0 and the start date becomes DateTime.MinValue.
                d_ProcessDuration = 0;
                ProcessStartDate = new DateTime();
                // Null here, against the empty string set on the normal path, lets a caller tell a
                // failed call from a create call.
                UpdatedDateXML = null;
                return retXML;
            }
        }

        /// <summary>
        /// Returns null when every handled review file is consolidated and recorded, and an error
        /// collection XML otherwise. A null or empty ReviewFileID handles every review file of
        /// process TaskID; any other value handles just that one.
        /// </summary>
        public string ConsolidateDocument_MultiFile(string TaskID, string ReviewFileID)
        {
            string retXML = null, strFileName = null;
            string[] strPathSplit = null;

            string strOrigFilePath = null, strPath = null, strFilePath = null;
            string strEXTN = null, strSourcePath = null;
            string strInputXML_File = null;
            string strUpdatedFileSize = null, strFileForApp = null;
            string strInputXML = null;
            string strFirstErrorXML = null;
            StringReader theReader = null;
            XPathDocument xpathDoc = null;
            XPathNavigator xpathNav = null, xpathNavFromFS = null, xpathNavResponse = null;
            XPathNodeIterator xpathNodeIterator = null, xpathResNodeIterator = null, xpathProcessNodeIterator = null;
            XPathNavigator xpathNavReview = null, xpathNavReview_FS = null, xpathNavResponseFile = null;
            StringBuilder strAPQuery = null;
            string strAnnotationMethod = null, strRouteMethod = null;
            string strSolutionName = null;
            bool bIsMedia = true;
            string strMediaType = null;
            string strKey = null, strReviewFileID = null, strPathForSourceFile = null;
            string strAnnotatedFileName = null, strConsolidatedFileName = null;
            string strNetworkRootPath = null, strNetworkMSOfficeProcessorFolder = null, strRootPath=null, strMSOfficeProcessorFolder = null;            
            string strPluginFolder = null,strSourceFolder=null;
            string strTenantMSOfficeProcessorFolder = null;            
            string strEndActivitySeqNo = null; 
            string strOriginalFileName = null;
            MediaRequestRouter objMedia = null;
            Welbeza.IOProxy.Context objContext = null;
            StringBuilder strContext = null;
            Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS objALMSOfficeProcessorWS = null;
            DirectoryInfo Directory;
            FileInfo Fileinfo;

            try
            {
                //Read the Process Details.
                strAPQuery = new StringBuilder(100);
                // The search reads process TaskID with authorization checks off. It pulls the
                // review files with their approval file, the activities whose STARTACTIVITY is
                // False with their responses and commented files, and the workflow's annotation
                // and route methods. TaskID is XML-escaped before it goes into the filter value.
                strAPQuery.Append(@"<SEARCH>
                                        <SESSIONINFO UserID='" + UserID + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"' SessionID='" + SessionID.ToString() + @"'/>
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
		                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
		                                            <ALIAS>SOLUTIONNAME</ALIAS>
	                                            </EXPRESSION>
                                            </SELECTLIST>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <FILTERID>1</FILTERID>
                                                    <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                                    <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(TaskID) + @"</EXPRESSIONVALUE>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                                </FILTER>
                                            </FILTERLIST>
                                            <RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                                        <ALIAS>REVIEWFILEID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>WEBDAVLOCATION</FIELDNAME>
                                                        <ALIAS>WEBDAVLOCATION</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
			                                            <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
			                                            <ALIAS>ANNOTATIONMETHOD</ALIAS>
		                                            </EXPRESSION> 
                                                    <EXPRESSION>
                                                        <FIELDNAME FileRequired='YES'>FILEFORAPPROVAL</FIELDNAME>
                                                        <ALIAS>FILEFORAPPROVAL</ALIAS>
                                                    </EXPRESSION>                                                    
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='TOPIC_REVIEWDETAILS'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>TOPICID</FIELDNAME>
                                                            <ALIAS>TOPICID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                 </RELATIONSHIP>");
                // This filter is placed inside the WORKFLOWPROCESS_PROCESSREVIEWDETAILS
                // relationship, after the nested topic relationship is closed, so it narrows the
                // review files to the one asked for.
                if (!string.IsNullOrEmpty(ReviewFileID))
                {
                    strAPQuery.Append(@"<FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>REVIEWFILEID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ReviewFileID) + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
                                            </FILTER>
                                        </FILTERLIST>");   
                }
                // Closes the review-details relationship opened above. The order of these appends
                // matters, because the optional filters must land inside the right relationship
                // element.
                strAPQuery.Append(@"</RELATIONSHIP>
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
                                                <RELATIONSHIP NAME='ACTIVITY_RESPONSE'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>RESPONSEID</FIELDNAME>
                                                            <ALIAS>RESPONSEID</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='RESPONSE_ACTIVITYREVIEWDETAILS'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>REVIEWDETAILSID</FIELDNAME>
                                                                <ALIAS>REVIEWDETAILSID</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME FileRequired='YES'>FILEWITHCOMMENTS</FIELDNAME>
                                                                <ALIAS>FILEWITHCOMMENTS</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                    <RELATIONSHIP NAME='RESPONSE_PROCESSREVIEWDETAILS'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>REVIEWFILEID</FIELDNAME>
                                                                <ALIAS>REVIEWFILEID</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>                                                            
                                                    </RELATIONSHIP>");   
                // This second filter sits inside ACTIVITY_RESPONSE and names
                // RESPONSE_PROCESSREVIEWDETAILS. It narrows responses to those linked to the
                // requested review file, so the response list matches the review list.
                if (!string.IsNullOrEmpty(ReviewFileID))
                {
                    strAPQuery.Append(@"<FILTERLIST>
                                            <FILTER>
                                                <FILTERID>1</FILTERID>
                                                <EXPRESSION>REVIEWFILEID</EXPRESSION>
                                                <OPERATOR>EQUALTO</OPERATOR>
                                                <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ReviewFileID) + @"</EXPRESSIONVALUE>
                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                
						                        <RELATIONSHIPNAME>RESPONSE_PROCESSREVIEWDETAILS</RELATIONSHIPNAME>                            
                                            </FILTER>
                                        </FILTERLIST>");
                }
                // Closes ACTIVITY_RESPONSE and PROCESS_ACTIVITY before adding the workflow
                // information relationship. That relationship supplies the process-level
                // annotation and route methods read later.
                strAPQuery.Append(@"</RELATIONSHIP>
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
				                                            <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
				                                            <ALIAS>ANNOTATIONMETHOD</ALIAS>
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
                                        </SEARCH>");

                // A non-null return is error XML; the data comes back through strInputXML. When
                // both are null, neither branch runs and the method returns null.
                retXML = new OMInterface(UserID, CurrentLanguage, TenantName).GetHierarchialData(strAPQuery.ToString(), ref strInputXML);
                // A read failure is wrapped as WORKFLOWPROCESS_READ_FAILED together with the query
                // text, and no review file is processed.
                if (retXML != null)
                {
                    StringDictionary oStrDict = new StringDictionary();
                    oStrDict.Add("WORKFLOWPROCESSID", TaskID);
                    oStrDict.Add("INPUTXML", strAPQuery.ToString());
                    oStrDict.Add("MOREINFO", "Error while reading process details for multifile consolidation.");
                    ALEngineError oError = new ALEngineError();
                    oError.AppendError("WORKFLOWPROCESS_READ_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, oStrDict, null, retXML);
                    retXML = oError.ErrorCollectionXML;
                }
                else if (strInputXML != null)
                {
                    //Create the context object
                    strContext = new StringBuilder(100);
                    // The context carries the API name, the current thread id and the whole
                    // fetched data XML. Its only use below is the folder deletion at the end of
                    // the simultaneous path.
                    strContext.Append(@"<ADDITIONALINFO>
                                                        <APINAME>ProcessManagerClass.ConsolidateDocument_MultiFile()</APINAME>
                                                        <THREADID>" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + @"</THREADID>"
                                                                                        + strInputXML
                                        + "</ADDITIONALINFO>");

                    objContext = new Welbeza.IOProxy.Context(UserID, SessionID, TenantName, "ProcessManager", strContext.ToString());

                    //Get the data from DB.                    
                    theReader = new StringReader(strInputXML);
                    xpathDoc = new XPathDocument(theReader);
                    xpathNav = xpathDoc.CreateNavigator();
                    // The navigator is moved to the single WORKFLOWPROCESS node, and later XPath
                    // is relative to it. If that node is missing, the next line throws on a null
                    // navigator and ends in the catch block.
                    xpathNav = xpathNav.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                    strSolutionName = xpathNav.SelectSingleNode("SOLUTIONNAME").Value;
                    // There is one iteration per review file returned by the search; with a
                    // ReviewFileID filter this is at most that file.
                    xpathProcessNodeIterator = xpathNav.Select(@"WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS");
                    // get the annotation method from process
                    strKey = "WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD";
                    // Both values are read from the workflow information. If either node is
                    // missing, .Value throws before any file is touched.
                    strAnnotationMethod = xpathNav.SelectSingleNode(strKey).Value;
                    strKey = "WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ROUTEMETHOD";
                    strRouteMethod = xpathNav.SelectSingleNode(strKey).Value;
                    // for each process review detal
                    foreach (XPathNavigator xnReview in xpathProcessNodeIterator)
                    {
                        // This runs at the start of each review, so it captures an error left by
                        // the previous one. For example, if review A fails and review B succeeds,
                        // B starts with A's error in retXML, stores it here, and A's error is
                        // returned. An error from the last review is not stored here, but it stays
                        // in retXML.
                        if (strFirstErrorXML == null && !string.IsNullOrEmpty(retXML))
                        {
                            strFirstErrorXML = retXML;
                        }
                        // The WEBDAV location decides below whether a non-media review takes the
                        // Office path.
                        strOrigFilePath = xnReview.SelectSingleNode("WEBDAVLOCATION").Value;
                        // for this process review audit, get the fileforapp path to traverse                        
                        xpathNavFromFS = xnReview.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']");
                        // The approval file's name is only used for the media check.
                        strFileName = xpathNavFromFS.SelectSingleNode("NAME").Value;
                        // A non-empty annotation method on the review replaces the process-level
                        // value. Because the same variable is reused, the replacement also stays
                        // in effect for later reviews that have no method of their own.
                        if (xnReview.SelectSingleNode("ANNOTATIONMETHOD") != null && !string.IsNullOrEmpty(xnReview.SelectSingleNode("ANNOTATIONMETHOD").Value))
                        {
                            strAnnotationMethod = xnReview.SelectSingleNode("ANNOTATIONMETHOD").Value;
                        }

                        // The media check also fills strMediaType through ref. A review that is
                        // neither sent to the media processor nor free of a WEBDAV location takes
                        // no branch and leaves retXML unchanged.
                        bIsMedia = ALCommon.IsMediaFile(TenantName, strFileName, strAnnotationMethod, ref strMediaType);
                        // Only non-video media under the "WELBEZA PROPRIETARY" method goes to the
                        // media processor, with burn-in annotation. Video and other media fall
                        // through to the Office path when they have no WEBDAV location.
                        if (bIsMedia && strMediaType != null && strMediaType.ToUpper() != "VIDEO" && strAnnotationMethod.ToUpper() == "WELBEZA PROPRIETARY")                        
                        {
                            //To invoke Media Processor for consolidating the document with new burn in annotation.
                            retXML = CreateMediaConsolidatedDocument(TaskID, xnReview, xpathNavFromFS, strOrigFilePath, strMediaType, true);
                            // Any non-empty result from the media helper counts as an error and is
                            // wrapped as ERROR_CREATING_CONSOLIDATED_MEDIA_FILE.
                            if (!string.IsNullOrEmpty(retXML))
                            {
                                StringDictionary oStrDict = new StringDictionary();
                                oStrDict.Add("WORKFLOWPROCESSID", TaskID);
                                oStrDict.Add("INPUTXML", strInputXML_File);
                                oStrDict.Add("APPROVALMODE", strRouteMethod);
                                oStrDict.Add("MOREINFO", "Error while creating consolidated media file.");
                                ALEngineError oError = new ALEngineError();
                                oError.AppendError("ERROR_CREATING_CONSOLIDATED_MEDIA_FILE", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, oStrDict, null, retXML);
                                retXML = oError.ErrorCollectionXML;
                            }
                        }
                        else if (string.IsNullOrEmpty(strOrigFilePath))
                        {
                            // The review file id is used both in the XPath that matches responses
                            // and in the record written back.
                            strReviewFileID = xnReview.SelectSingleNode("REVIEWFILEID").InnerXml;
                            // get the filepath from the FileForApp element
                            strFilePath = xpathNavFromFS.SelectSingleNode("PATH").Value;
                            // get the Extention for checking of Excel WB file name 
                            strEXTN = Path.GetExtension(strFilePath);
                            // get the original file name
                            strPathSplit = strFilePath.Split('\\', '/');
                            // The original file name is the last segment after a backslash or a
                            // slash. For example, "D:\Store\Plan.docx" gives "Plan.docx".
                            strOriginalFileName = strPathSplit[strPathSplit.Length - 1];
                            // The router supplies the two roots for the MSOFFICEPROCESSOR location
                            // through its out parameters.
                            objMedia = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage, "WELBEZASYSTEM");
                            // Paths built on the second out value are used here for creating
                            // folders and copying files. The same relative folder built on the
                            // first out value is what is handed to the web service.
                            objMedia.GetNetworkPath("MSOFFICEPROCESSOR", out strRootPath, out strNetworkRootPath);

                            // A new GUID per review gives every consolidation its own folder. For
                            // example, tenant "T1" under root "R" gives
                            // "R\MSOfficeProcessor\T1\<guid>", with the reviewers' copies in
                            // "R\MSOfficeProcessor\T1\<guid>\SourceFiles".
                            strTenantMSOfficeProcessorFolder = @"MSOfficeProcessor\" + TenantName + @"\" + System.Guid.NewGuid();

                            // This is the folder this method writes to; SourceFiles beneath it
                            // holds one copy per response.
                            strMSOfficeProcessorFolder = strNetworkRootPath + @"\" + strTenantMSOfficeProcessorFolder;
                            strPluginFolder = strMSOfficeProcessorFolder + @"\" + "SourceFiles";

                            // This mirrors the folder above on the other root, and the service
                            // receives these paths.
                            strNetworkMSOfficeProcessorFolder = strRootPath + @"\" + strTenantMSOfficeProcessorFolder;
                            strSourceFolder = strNetworkMSOfficeProcessorFolder + @"\" + "SourceFiles";

                            // DirectoryInfo.Create does nothing when the folder already exists, so
                            // these calls are harmless on repeats.
                            Directory = new DirectoryInfo(strMSOfficeProcessorFolder);
                            if (!Directory.Exists)
                            {
                                Directory.Create();
                            }

                            Directory = new DirectoryInfo(strPluginFolder);
                            if (!Directory.Exists)
                            {
                                Directory.Create();
                            }
                            //To place the original file in the processor folder
                            StringBuilder sbfile = new StringBuilder();
                            // sbfile starts as the processor folder path. Each route branch
                            // appends a file name to it, and the sequential branch relies on that
                            // starting value.
                            sbfile.Append(strMSOfficeProcessorFolder);
                            // A route method other than SIMULTANEOUS or SEQUENTIAL leaves the
                            // folders created above and does nothing else for this review.
                            if (strRouteMethod.ToUpper() == "SIMULTANEOUS")
                            {
                                sbfile.AppendFormat(@"\{0}", strOriginalFileName);
                                strPath = sbfile.ToString();
                                // The service receives the same copied original through the other
                                // root.
                                strSourcePath = strNetworkMSOfficeProcessorFolder + @"\" + strOriginalFileName;
                                // The original is copied into the processor folder.
                                // The service writes the merged result at this same path, which is
                                // later recorded as the consolidated file.
                                File.Copy(strFilePath, sbfile.ToString(), true);
                                // Only responses from activities that are neither start activities
                                // (filtered in the query) nor the end activity are merged, and
                                // only those linked to this review file.
                                xpathResNodeIterator = xpathNav.Select("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='False']/ACTIVITY_RESPONSE/RESPONSE[RESPONSE_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS/REVIEWFILEID='" + strReviewFileID + @"']");
                                // With no matching responses, nothing is sent to the service and
                                // nothing is recorded. The copy and the GUID
                                // folder are not deleted.
                                if (xpathResNodeIterator.Count > 0)
                                {
                                    // Reading Count does not advance the iterator, so this loop
                                    // still starts at the first matching response.
                                    while (xpathResNodeIterator.MoveNext())
                                    {
                                        xpathNavResponse = xpathResNodeIterator.Current;
                                        xpathNavResponseFile = xpathNavResponse.SelectSingleNode("RESPONSE_ACTIVITYREVIEWDETAILS/ACTIVITYREVIEWDETAILS/FILESYSTEM/FILE[FIELDNAME='FILEWITHCOMMENTS']");
                                        if (xpathNavResponseFile != null)
                                        {
                                            // A response without a FILEWITHCOMMENTS file is
                                            // skipped, so it adds nothing to the merge.
                                            strPathForSourceFile = xpathNavResponseFile.SelectSingleNode("PATH").Value;

                                            // File object
                                            Fileinfo = new FileInfo(strPathForSourceFile);

                                            // The naming rule follows the original file's
                                            // extension, not the response file's. For any other
                                            // original extension, no response copies are made.
                                            if (strEXTN.ToUpper() == ".PDF" || strEXTN.ToUpper() == ".DOC" || strEXTN.ToUpper() == ".DOCX")
                                            {
                                                // The response id is appended straight after the
                                                // base name, with no separator. For example,
                                                // "Notes.docx" from response 42 becomes
                                                // "Notes42.docx". Replace removes every occurrence
                                                // of the extension text in the name, not only the
                                                // last one.
                                                File.Copy(strPathForSourceFile, strPluginFolder + @"\" + Fileinfo.Name.Replace(Fileinfo.Extension, "") + xpathNavResponse.SelectSingleNode("RESPONSEID").Value + Fileinfo.Extension, true);
                                            }
                                            else if (strEXTN.ToUpper() == ".XLS" || strEXTN.ToUpper() == ".XLSX")
                                            {
                                                //To add responseid to the excel wb file name
                                                StringBuilder sbExcelfile = new StringBuilder();
                                                strPathSplit = strPathForSourceFile.Split('\\', '/');
                                                strAnnotatedFileName = strPathSplit[strPathSplit.Length - 1];
                                                // Cuts the extension.
                                                // For example, "Book.xls" from response 42 becomes
                                                // "Book" and then "Book_42.XLS".
                                                strAnnotatedFileName = Path.GetFileNameWithoutExtension(strAnnotatedFileName);
                                                if (strEXTN.ToUpper() == ".XLSX")
                                                {
                                                    // The upper-case extension comes from the original
                                                    // file, even if the response file's own extension is
                                                    // written differently.
                                                    sbExcelfile.AppendFormat(@"{0}\{1}_{2}.XLSX", strPluginFolder, strAnnotatedFileName, xpathNavResponse.SelectSingleNode("RESPONSEID").Value);
                                                }
                                                else
                                                {
                                                    sbExcelfile.AppendFormat(@"{0}\{1}_{2}.XLS", strPluginFolder, strAnnotatedFileName, xpathNavResponse.SelectSingleNode("RESPONSEID").Value);
                                                }
                                                // Copies overwrite, so two responses whose files
                                                // give the same target name leave only the last one.
                                                File.Copy(strPathForSourceFile, sbExcelfile.ToString(), true);
                                            }

                                        }
                                        xpathNavResponseFile = null;

                                    }
                                    // The wait runs once, after all response copies exist and
                                    // before the service is called.
                                    if (strEXTN.ToUpper() == ".PDF")
                                    {
                                        //explicit wait for pdfcreator to rename the file name
                                        // if installed solutions version is '1'
                                        if (ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "SolutionsInstalled") == "1")
                                        {
                                            System.Threading.Thread.Sleep(10000);
                                        }
                                    }

                                    objALMSOfficeProcessorWS = new Welbeza.WebServices.ALMSOfficeProcessorWS.ALMSOfficeProcessorWS();
                                    // The service address is looked up by name on every
                                    // consolidation.
                                    objALMSOfficeProcessorWS.Url = ALCommon.GetWebServiceURL("ALMSOfficeProcessorWS");

                                    // For an extension with no case here, no service call is made
                                    // and retXML keeps its earlier value. When that value is
                                    // empty, the unchanged copy of the original is recorded as the
                                    // consolidated file.
                                    switch (strEXTN.ToUpper())
                                    {
                                        case ".PDF":
                                            // Each call gets the SourceFiles folder and the copied
                                            // original's path. An empty result means the merge
                                            // succeeded.
                                            retXML = objALMSOfficeProcessorWS.ConsolidatePDFDocument(strSourceFolder, strSourcePath);
                                            break;
                                        case ".DOC":
                                        case ".DOCX":
                                            retXML = objALMSOfficeProcessorWS.ConsolidateWordDocument(strSourceFolder, strSourcePath);
                                            break;
                                        case ".XLS":
                                        case ".XLSX":
                                            retXML = objALMSOfficeProcessorWS.ConsolidateExcelSpreadSheet(strSourceFolder, strSourcePath);
                                            break;
                                    }

                                    //Add the file path to the db.
                                    if (string.IsNullOrEmpty(retXML))
                                    {
                                        // The size is read after the service returns, so it is the
                                        // size of whatever file is at the copied original's path
                                        // at that time.
                                        strUpdatedFileSize = new FileInfo(strPath).Length.ToString();

                                        // The record adds a CONSOLIDATEDFILE to this review file.
                                        // Its name and display name come from the original file
                                        // and its path is the merged copy, all passed through
                                        // TrimAndReplaceSpecialChars.
                                        strInputXML_File = new StringBuilder(50).Append(@"<PROCESSREVIEWDETAILS MODIFIED='TRUE'>
                                                                <REVIEWFILEID>" + strReviewFileID + @"</REVIEWFILEID>
                                                                <FILESYSTEM>
                                                                    <FILE Operation='CREATE'>
                                                                        <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                                        <NAME>" + ALCommon.TrimAndReplaceSpecialChars(strOriginalFileName) + @"</NAME>
                                                                        <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strOriginalFileName) + @"</DISPLAYNAME>
                                                                        <PATH>" + ALCommon.TrimAndReplaceSpecialChars(strPath) + @"</PATH>
                                                                        <FILESIZE>" + strUpdatedFileSize + @"</FILESIZE>
                                                                    </FILE>
                                                                </FILESYSTEM>
                                                            </PROCESSREVIEWDETAILS>").ToString();

                                        OMInterface objOMInterface = null;
                                        OperationQueue objOperationQueue = null;
                                        Operation objOperation = null;

                                        objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
                                        // The update is sent as a single-operation queue, so it is
                                        // one FACET UPDATEDATA call.
                                        objOperationQueue = new OperationQueue(false);
                                        objOperation = new Operation("FACET", "UPDATEDATA");
                                        objOperation.AddParameter("INPUTXML", strInputXML_File);

                                        objOperationQueue.AddOperation(objOperation);

                                        string xml = objOperationQueue.Xml;

                                        retXML = objOMInterface.Execute(ref xml);

                                        // A non-null result is not always a failure. Only a
                                        // non-empty ERRORTYPE other than WARNING is wrapped as
                                        // PROCESS_MODIFICATION_FAILED.
                                        if (retXML != null)
                                        {                                            
                                            string strErrCode = ALCommon.GetInnerValue(ref retXML, "<ERRORTYPE>", "</ERRORTYPE>");

                                            if (!string.IsNullOrEmpty(strErrCode) && !strErrCode.ToUpper().Equals("WARNING"))
                                            {
                                                StringDictionary oStrDictInner = new StringDictionary();
                                                oStrDictInner.Add("WORKFLOWPROCESSID", TaskID);
                                                oStrDictInner.Add("INPUTXML", xml);
                                                oStrDictInner.Add("APPROVALMODE", strRouteMethod);
                                                oStrDictInner.Add("MOREINFO", "Error while updating Mulit-File Route Process for consolidation.");
                                                ALEngineError oErrorInner = new ALEngineError();
                                                oErrorInner.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, oStrDictInner, null, retXML);
                                                retXML = oErrorInner.ErrorCollectionXML;
                                            }
                                            else
                                            {
                                                // A warning, or a result with no ERRORTYPE, is
                                                // cleared to null so this review counts as a
                                                // success.
                                                retXML = null;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The service's error XML is kept inside a
                                        // PROCESS_MODIFICATION_FAILED entry, and no record is
                                        // written.
                                        StringDictionary oStrDict = new StringDictionary();
                                        oStrDict.Add("WORKFLOWPROCESSID", TaskID);
                                        oStrDict.Add("INPUTXML", strInputXML_File);
                                        oStrDict.Add("APPROVALMODE", strRouteMethod);
                                        oStrDict.Add("MOREINFO", "Error while invoking consolidation plugin.");
                                        ALEngineError oError = new ALEngineError();
                                        oError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, oStrDict, null, retXML);
                                        retXML = oError.ErrorCollectionXML;
                                    }

                                    // The whole GUID folder, with the copied original, the
                                    // response copies and any merged result, is deleted after both
                                    // success and failure. This happens only when there were
                                    // matching responses.
                                    Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(strMSOfficeProcessorFolder, true, objContext);
                                }
                            }
                            else if (strRouteMethod.ToUpper() == "SEQUENTIAL")
                            {
                                // The process must have at least one non-start activity, or this
                                // review is skipped.
                                xpathNodeIterator = xpathNav.Select("PROCESS_ACTIVITY/ACTIVITY");
                                if (xpathNodeIterator.Count > 0)
                                {
                                    // A missing end activity makes .Value throw, and the whole
                                    // call ends in the catch block.
                                    strEndActivitySeqNo = xpathNav.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ENDACTIVITY='True']/SEQUENCENUMBER").Value;
                                    // get latest uploaded file details
                                    GetLastFileUploadedForApprovals_MultiFile(xpathNav, strReviewFileID, strEndActivitySeqNo, out xpathNavReview, out strFileForApp);

                                    // The helper returns the latest review node and the field name
                                    // of its file. If either is missing, the review's own approval
                                    // file is used instead.
                                    if (xpathNavReview != null && !string.IsNullOrEmpty(strFileForApp))
                                    {
                                        xpathNavReview_FS = xpathNavReview.SelectSingleNode("FILE[FIELDNAME='" + strFileForApp + @"']");
                                    }
                                    else
                                    {
                                        xpathNavReview_FS = xpathNavFromFS;
                                        strFileForApp = "FILEFORAPPROVAL";
                                    }
                                    // For example, if the latest upload is
                                    // "D:\Store\Plan_v3.docx", the copy below is made at "<guid
                                    // folder>\Plan_v3.docx".
                                    strFilePath = xpathNavReview_FS.SelectSingleNode("PATH").Value;
                                    // get the latest file name
                                    strPathSplit = strFilePath.Split('\\', '/');
                                    strConsolidatedFileName = strPathSplit[strPathSplit.Length - 1];
                                    // sbfile still holds the processor folder path set before the
                                    // route branch, so this yields the folder plus the latest file
                                    // name.
                                    sbfile.AppendFormat(@"\{0}", strConsolidatedFileName);
                                    strPath = sbfile.ToString();
                                    // The copy overwrites any file of the same name already in the
                                    // folder.
                                    File.Copy(strFilePath, sbfile.ToString(), true);
                                    // Unlike the simultaneous record, this one has no FILESIZE.
                                    // Its name stays the original file's name while its path
                                    // points to the latest version. For example, NAME "Plan.docx"
                                    // can go with PATH "...\Plan_v3.docx".
                                    strInputXML_File = new StringBuilder(50).Append(@"<PROCESSREVIEWDETAILS MODIFIED='TRUE'>
                                                            <REVIEWFILEID>" + strReviewFileID + @"</REVIEWFILEID>
                                                            <FILESYSTEM>
                                                                <FILE Operation='CREATE'>
                                                                    <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                                    <NAME>" + ALCommon.TrimAndReplaceSpecialChars(strOriginalFileName) + @"</NAME>
                                                                    <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(strOriginalFileName) + @"</DISPLAYNAME>
                                                                    <PATH>" + ALCommon.TrimAndReplaceSpecialChars(strPath) + @"</PATH>
                                                                </FILE>
                                                            </FILESYSTEM>
                                                        </PROCESSREVIEWDETAILS>").ToString();

                                    OMInterface objOMInterface = null;
                                    OperationQueue objOperationQueue = null;
                                    Operation objOperation = null;
                                    objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
                                    objOperationQueue = new OperationQueue(false);
                                    objOperation = new Operation("FACET", "UPDATEDATA");
                                    objOperation.AddParameter("INPUTXML", strInputXML_File);

                                    objOperationQueue.AddOperation(objOperation);

                                    string xml = objOperationQueue.Xml;

                                    // The update result is judged the same way as on the
                                    // simultaneous path: a warning or no ERRORTYPE counts as
                                    // success.
                                    retXML = objOMInterface.Execute(ref xml);
                                    if (retXML != null)
                                    {
                                        string strErrCode = ALCommon.GetInnerValue(ref retXML, "<ERRORTYPE>", "</ERRORTYPE>");

                                            if (!string.IsNullOrEmpty(strErrCode) && !strErrCode.ToUpper().Equals("WARNING"))
                                        {
                                            StringDictionary oStrDictInner = new StringDictionary();
                                            oStrDictInner.Add("WORKFLOWPROCESSID", TaskID);
                                            oStrDictInner.Add("INPUTXML", xml);
                                            oStrDictInner.Add("APPROVALMODE", strRouteMethod);
                                            oStrDictInner.Add("MOREINFO", "Error while updating Mulit-File Route Process for consolidation.");
                                            ALEngineError oErrorInner = new ALEngineError();
                                            oErrorInner.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, oStrDictInner, null, retXML);
                                            retXML = oErrorInner.ErrorCollectionXML;
                                        }
                                        else
                                        {
                                            retXML = null;
                                        }
                                    }
                                    // After the record is written, only the copied file is removed
                                    // if it is still there; the folders created above stay.
                                    if (File.Exists(sbfile.ToString()))
                                    {
                                        File.Delete(sbfile.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
                // When more than one review file is handled, the first error found is
                // returned even if later files succeed.
                if (strFirstErrorXML != null)
                {
                    retXML = strFirstErrorXML;
                }
                return retXML;
            }
            catch (Exception Exp)
            {
                // Every exception, including missing nodes and file move or copy failures, is
                // reported as PROCESS_MODIFICATION_FAILED and logged. Files already copied stay
                // where they are.
                StringDictionary oStrDict = new StringDictionary();
                oStrDict.Add("WORKFLOWPROCESSID", TaskID);
                oStrDict.Add("MOREINFO", "Exception while consolidating document");                
                ALEngineError oError = new ALEngineError();
                // The exception itself is passed to the error entry with no service XML, so the
                // returned collection describes the exception.
                oError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "ConsolidateDocument_MultiFile()", null, oStrDict, Exp, null);
                retXML = oError.ErrorCollectionXML;
                // The error is logged under the tenant before it is returned; only the catch path
                // logs here.
                ExceptionTracing.LogError(TenantName, retXML);
                return retXML;
            }          
        }
    }
}
