/*
 * Works out where a workflow process's files belong and starts media conversion jobs for them;
 * every method returns null or an empty string when it succeeds and an error collection XML string
 * when it fails, rather than throwing. GetPredefinedSectionForProcess reads the target vault
 * settings from the process definition XML. It joins the fixed section path with segments taken
 * from the process data, then creates the missing sections on that path. CreateMediaProcessorJob
 * reads a single process file, decides whether it needs processing, and either deletes the
 * process's media topic or copies the file into a new job folder and sends a request to the media
 * processor. GenerateFLVs uses GetMediaFiles to collect the process's media review details, saves
 * them to a temp file, and calls CreateMediaProcessorJob_MultiFile once for each review detail
 * node.
 */
namespace Welbeza.ProcessManager
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using System.Linq;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    using Welbeza.Services.Engines;
    using Welbeza.Services.Engines.DAMEngine;
    using DAMEngine = Welbeza.Services.Engines.DAMEngine;
    using Welbeza.Services.Engines.MessageBoardEngine;

    using Welbeza.Framework;
    using Welbeza.Diagnostic;

    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns null when no section could be resolved or when it succeeds, and error collection
        /// XML otherwise; the four out values carry the fixed section path and ID and the final
        /// section path and ID. The final values start out as the fixed ones and are replaced only
        /// when variable path segments resolve and CreateSectionsOnPath succeeds.
        /// </summary>
        public string GetPredefinedSectionForProcess(string str_ProcessID, string str_PackageDefID, string str_ProcessDefID,
                                                        out string str_FixedSectionPath,
                                                            out string str_FixedSectionID,
                                                                out string str_FinalSectionPath,
                                                                    out string str_FinalSectionID)
        {
            // Holds the result of each engine call in turn; the value it has at the end is what
            // the method returns.
            string xmlErrors = null;
            
            string predefinedSectionPath = null;
            string predefinedSectionPathForProcessData = null;
            string sectionToBeEvaluated = null;
            // Filled by CreateSectionsOnPath with the ID of the last section on the created path.
            ulong finalSectionID = 0;
            string strOutput = null;
            string strProcessDataXml = null;

            XPathDocument xpathDoc = null;
            XPathNodeIterator xpathIterator = null;
            XPathDocument finalXPathDocument = null;
            XPathNavigator finalNavigator = null;
            XPathNavigator displayNameNode = null;

            bool blnTargetVaultExists = false;
            
            DAMEngine.Section objWelbeZaSection = null;
            ALEngineError alError = null;
            string str_SolutionName = null;
            StringDictionary sdErrorInformation = null;

            try
            {
                // Out parameters must be assigned before any return, so they start as null and
                // stay null on every early exit that does not set them.
                str_FixedSectionPath = null;
                str_FixedSectionID = null;
                str_FinalSectionPath = null;
                str_FinalSectionID = null;

                // Create a StringBuilder object
                var outputString = new StringBuilder(500);

                // Create a object manager object
                OMInterface objObjectManager = new OMInterface(this.UserID, this.CurrentLanguage,
                                                                this.TenantName);

                // Create an instance of asset link file system engine class
                DAMEngine.DigitalAsset objWelbeZa = new DAMEngine.DigitalAsset(this.UserID,
                                                                                    this.CurrentLanguage,
                                                                                        this.TenantName);

                // Create an instance of asset link section class
                objWelbeZaSection = new DAMEngine.Section(this.UserID, this.CurrentLanguage,
                                                                this.TenantName);

                // The IDs are looked up from the process only when both are missing; if just one
                // is supplied, no lookup happens and the check below skips all the work, so the
                // method returns null.
                if (string.IsNullOrEmpty(str_PackageDefID) && string.IsNullOrEmpty(str_ProcessDefID))
                {
                    // Get process definition id for the current process
                    xmlErrors = this.GetProcessInformation(str_ProcessID, out str_PackageDefID, out str_ProcessDefID,
                                                                                                    out str_SolutionName);
                }
                
                // Convert.ToUInt64 throws on a non-numeric package ID, and the catch block at the
                // end handles that exception.
                if (!string.IsNullOrEmpty(str_PackageDefID) && !string.IsNullOrEmpty(str_ProcessDefID))
                {
                    // Check whether the targetvault has any predefined section.
                    xmlErrors = this.GetProcessDefinitionByID(Convert.ToUInt64(str_PackageDefID), str_ProcessDefID, out sectionToBeEvaluated);
                    // Here sectionToBeEvaluated holds the whole process definition XML; the loop
                    // further down reuses the same variable for each NAVIGATIONPATH value.
                    if (string.IsNullOrEmpty(xmlErrors) && !string.IsNullOrEmpty(sectionToBeEvaluated))
                    {
                        // Create XPathDocument from XML string.
                        xpathDoc = new XPathDocument(new StringReader(sectionToBeEvaluated));

                        // When the definition has no FIXEDPATH/SECTIONPATH node, no vault is
                        // targeted and the method returns null with all outputs null.
                        if ((xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONPATH")) != null)
                        {
                            str_FixedSectionPath = xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONPATH").Value;
                            if (!string.IsNullOrEmpty(str_FixedSectionPath))
                            {
                                // Fixed section path is having a value.
                                // Overriding this value to remove ' > ' if exists
                                if (str_FixedSectionPath.IndexOf(" > ") > 0)
                                {
                                    predefinedSectionPath = str_FixedSectionPath.Substring(0, str_FixedSectionPath.IndexOf(" > "));
                                }
                                else
                                {
                                    // Only a path with no separator is trimmed here;
                                    // TrimAndReplaceSpecialChars below handles both branches
                                    // before the vault lookup.
                                    predefinedSectionPath = str_FixedSectionPath.Trim();
                                }

                                // Replacing invalid characters with valid characters.
                                predefinedSectionPath = ALCommon.TrimAndReplaceSpecialChars(predefinedSectionPath);

                                // Check whether the first part of section path is existing or not
                                blnTargetVaultExists = this.IsVaultExists(predefinedSectionPath);
                                // If the vault does not exist, str_FixedSectionPath keeps the raw
                                // definition value with " > " separators, the other outputs stay
                                // null, and null is returned.
                                if (blnTargetVaultExists)
                                {
                                    // Without a SECTIONID node, both ID outputs stay null even
                                    // though the path outputs are set below.
                                    if ((xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONID")) != null)
                                    {
                                        str_FixedSectionID = xpathDoc.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS/TARGETVAULT/FIXEDPATH/SECTIONID").Value;
                                        str_FinalSectionID = str_FixedSectionID;
                                    }

                                    // Form a predefined section path with section seperator
                                    str_FixedSectionPath = str_FixedSectionPath.Replace(" > ", "\\");
                                    str_FinalSectionPath = str_FixedSectionPath;

                                    // Each SECTION node describes one extra path segment below the
                                    // fixed path; with no such nodes the final path and ID stay
                                    // equal to the fixed ones.
                                    xpathIterator = xpathDoc.CreateNavigator().Select("WORKFLOWPROCESS/TARGETVAULT/VARIABLEPATH/SECTIONPATH/SECTION");
                                    if (xpathIterator.Count > 0)
                                    {
                                        // Starts the variable path with the fixed path and a
                                        // trailing backslash so that each resolved segment can
                                        // simply be appended.
                                        predefinedSectionPathForProcessData = null;
                                        if (!string.IsNullOrEmpty(str_FixedSectionPath))
                                            predefinedSectionPathForProcessData = str_FixedSectionPath + "\\";

                                        // Get process data
                                        xmlErrors = this.GetProcessData(str_ProcessID, str_PackageDefID, str_ProcessDefID,
                                                                        sectionToBeEvaluated, out strProcessDataXml);

                                        // If GetProcessData reports no error but returns no XML,
                                        // nothing happens here and the final values stay equal to
                                        // the fixed ones.
                                        if (string.IsNullOrEmpty(xmlErrors) && !string.IsNullOrEmpty(strProcessDataXml))
                                        {
                                            // Form a section name for process using process data.
                                            finalXPathDocument = new XPathDocument(new StringReader(strProcessDataXml));
                                            // Segment XPaths are evaluated relative to this
                                            // WORKFLOWPROCESS node of the process data, not
                                            // relative to the definition.
                                            finalNavigator = finalXPathDocument.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");

                                            // We're having process data in form of section names/section ids.
                                            // Need to get display name of section for forming final section path.
                                            while (xpathIterator.MoveNext())
                                            {
                                                // NAVIGATIONPATH holds an XPath into the process
                                                // data; the text of the node it selects becomes the
                                                // section name for this segment.
                                                sectionToBeEvaluated = xpathIterator.Current.SelectSingleNode("NAVIGATIONPATH").Value;
                                                if (!string.IsNullOrEmpty(sectionToBeEvaluated))
                                                {
                                                    displayNameNode = finalNavigator.SelectSingleNode(sectionToBeEvaluated);
                                                    // A segment whose XPath matches nothing or an empty
                                                    // value is skipped, so the final path has fewer
                                                    // levels instead of an empty one.
                                                    if (displayNameNode != null && !string.IsNullOrEmpty(displayNameNode.Value))
                                                    {
                                                        strOutput = displayNameNode.Value;
                                                        // Each name is followed by a backslash, e.g. base
                                                        // "Vault\Folder\" with names "Region" and "Client"
                                                        // becomes "Vault\Folder\Region\Client\".
                                                        predefinedSectionPathForProcessData = predefinedSectionPathForProcessData + strOutput + "\\";
                                                    }
                                                }
                                            }

                                            // To remove "\\" from last of section name.
                                            predefinedSectionPathForProcessData = predefinedSectionPathForProcessData.Remove(predefinedSectionPathForProcessData.LastIndexOf("\\"));

                                            // Creates whatever sections are missing along the
                                            // backslash path and returns the ID of the deepest
                                            // one, which becomes the final section ID.
                                            xmlErrors = objWelbeZaSection.CreateSectionsOnPath(predefinedSectionPathForProcessData, out finalSectionID);
                                            if (string.IsNullOrEmpty(xmlErrors))
                                            {
                                                str_FinalSectionID = finalSectionID.ToString();
                                                str_FinalSectionPath = predefinedSectionPathForProcessData;
                                            }
                                            else if (!string.IsNullOrEmpty(xmlErrors))
                                            {
                                                sdErrorInformation = new StringDictionary();
                                                sdErrorInformation.Add("VARIABLESECTIONPATH", predefinedSectionPathForProcessData);
                                                sdErrorInformation.Add("MOREINFO", "Error while creating section on given path.");

                                                // The section engine's own error XML is nested under
                                                // CREATE_SECTIONS_ON_PATH_FAILED, and that
                                                // collection is returned in place of the bare error.
                                                alError = new ALEngineError();
                                                alError.AppendError("CREATE_SECTIONS_ON_PATH_FAILED",
                                                                        this.GetType().ToString(),
                                                                            "GetPredefinedSectionForProcess()",
                                                                                null, xmlErrors);

                                                xmlErrors = alError.ErrorCollectionXML;
                                                return xmlErrors;
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(xmlErrors))
                                        {
                                            sdErrorInformation = new StringDictionary();
                                            sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                                            sdErrorInformation.Add("MOREINFO", "Error while getting process data.");

                                            // Wraps a GetProcessData failure in a
                                            // GET_PROCESSDATA_FAILED collection; the fixed outputs
                                            // set above are still returned along with the error.
                                            alError = new ALEngineError();
                                            alError.AppendError("GET_PROCESSDATA_FAILED",
                                                                    this.GetType().ToString(),
                                                                        "GetPredefinedSectionForProcess()",
                                                                            null, xmlErrors);

                                            xmlErrors = alError.ErrorCollectionXML;
                                            return xmlErrors;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(xmlErrors))
                    {
                        sdErrorInformation = new StringDictionary();
                        sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                        sdErrorInformation.Add("PROCESSDEFINITIONID", str_ProcessDefID);
                        sdErrorInformation.Add("PACKAGEDEFINITIONID", str_PackageDefID);
                        sdErrorInformation.Add("MOREINFO", "Error while getting process definition by id.");

                        // Wraps the error from GetProcessDefinitionByID; no output has been set
                        // yet at this point, so all four are null.
                        alError = new ALEngineError();
                        alError.AppendError("GET_PROCESSDEFINITIONBYID_FAILED", 
                                                this.GetType().ToString(),
                                                    "GetPredefinedSectionForProcess()",
                                                        null, xmlErrors);

                        xmlErrors = alError.ErrorCollectionXML;
                        return xmlErrors;
                    }
                }
                // Reached on success or when nothing applied. It can also carry an unwrapped error
                // from GetProcessInformation when that lookup left the IDs empty.
                return xmlErrors;
            }
            catch (System.Exception exp)
            {
                sdErrorInformation = new StringDictionary();
                sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                sdErrorInformation.Add("PROCESSDEFINITIONID", str_ProcessDefID);
                sdErrorInformation.Add("PACKAGEDEFINITIONID", str_PackageDefID);
                sdErrorInformation.Add("MOREINFO", "Exception while getting predefined section for process.");

                // Any exception is reported under the GET_PROCESSDEFINITIONBYID_FAILED code and
                // logged through ExceptionTracing, unlike the returned engine errors above, which
                // are not logged.
                alError = new ALEngineError();
                alError.AppendError("GET_PROCESSDEFINITIONBYID_FAILED",
                                                        this.GetType().ToString(),
                                                            "GetPredefinedSectionForProcess()",
                                                                exp, null);
                xmlErrors = alError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, xmlErrors);

                // Clears outputs that may have been partly assigned before the exception, so
                // callers never get a mix of fixed and final values together with an error.
                str_FixedSectionPath = null;
                str_FixedSectionID = null;
                str_FinalSectionPath = null;
                str_FinalSectionID = null;                
                
                return xmlErrors;
            }
        }

        /// <summary>
        /// Returns null both on success and when no conversion is needed; otherwise it returns
        /// error collection XML, or the router's own result string when sending the request fails.
        /// </summary>
        public string CreateMediaProcessorJob(string str_ProcessID)
        {
            ulong jobID = 0, lJobID = 0;
            string strFileName = null, strOutputFileName = null, str = null;
            string str_FileName = null;
            string fileExtension = null;
            string strJobPath = null;
            // Set by IsMediaProcessorRequired, or forced to pdf2swf for PDFs; its value picks the
            // request template and the job path below.
            string processerType = string.Empty;
            string strMimeType = null;
            string strXML = null;
            StringBuilder sbPath = null;
            StringBuilder sbOutputPath = null;
            StringBuilder sbAttributes = null;
            StringBuilder sbAssociation = null;
            StringBuilder sbInputXML = null;
            StringBuilder sbJobDefinitionXML = null;

            MediaRequestRouter objMediaRequestRouter = null;

            XPathDocument xmlDoc = null;
            XPathNavigator processFileNode = null;
            XPathNavigator topicIDNode = null;
            StringDictionary sdErrorInformation = null;
            ALEngineError alError = null;

            try
            {
                sbOutputPath = new StringBuilder(100);
                sbPath = new StringBuilder(100);
                // The router is built with the caller's tenant, user, session and language; the
                // fixed "Approvals" argument is passed along as given.
                objMediaRequestRouter = new MediaRequestRouter(this.TenantName, this.UserID.ToString(),
                                                                    this.SessionID.ToString(),
                                                                        this.CurrentLanguage, "Approvals");

                sbAttributes = new StringBuilder(210);
                // Attribute template for GetProcess asking for the process ID and its PROCESSFILE;
                // the file's NAME and DISPLAYNAME are read from the returned XML.
                sbAttributes.Append("<WORKFLOWPROCESS>\r\n\t                                        <WORKFLOWPROCESSID/>\r\n                                                <PROCESSFILE/>\r\n                                            </WORKFLOWPROCESS>");

                sbAssociation = new StringBuilder(320);
                // Association template that pulls the topic linked through
                // WORKFLOWPROCESS_MEDIATOPIC, whose TOPICID is read when the topic must be
                // deleted.
                sbAssociation.Append("<ASSOCIATION>\r\n                                                    <WORKFLOWPROCESS_MEDIATOPIC Type='RELATION'>\r\n                                                        <TOPICID/>\r\n                                                    </WORKFLOWPROCESS_MEDIATOPIC>\r\n                                                </ASSOCIATION>");

                // Get process based on process based on id.
                str = this.GetProcess(Convert.ToUInt64(str_ProcessID), sbAssociation.ToString(),
                                                                            sbAttributes.ToString(), out strXML);
                
                // GetProcess reports failure through a non-empty string; the request templates go
                // into the error information to help diagnosis.
                if (!string.IsNullOrEmpty(str))
                {
                    sdErrorInformation = new StringDictionary();
                    sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                    sdErrorInformation.Add("ASSOCIATIONXML", sbAssociation.ToString());
                    sdErrorInformation.Add("ATTRIBUTESXML", sbAttributes.ToString());
                    sdErrorInformation.Add("MOREINFO", "Error while getting process to create media processor job.");

                    alError = new ALEngineError();
                    alError.AppendError("PROCESS_READ_FAILED",
                                            this.GetType().ToString(),
                                                "CreateMediaProcessorJob()",
                                                    null, sdErrorInformation, null, str);

                    str = alError.ErrorCollectionXML;
                    return str;
                }

                // Create an XPathDocument from XML
                xmlDoc = new XPathDocument(new StringReader(strXML));
                XPathNavigator objNav = xmlDoc.CreateNavigator();
                // A process with no file NAME node has nothing to convert, so the method returns
                // null without touching the topic.
                processFileNode = objNav.SelectSingleNode("WORKFLOWPROCESS/FILESYSTEM/FILE/NAME");
                if (processFileNode != null)
                {
                    strFileName = processFileNode.Value;
                    // Takes the text after the last dot, e.g. "photo.jpg" gives "jpg" and then
                    // "JPEG", and "scan.tif" gives "TIFF"; a name without a dot yields the whole
                    // name, because LastIndexOf returns -1.
                    fileExtension = strFileName.Substring(strFileName.LastIndexOf(".") + 1);
                    if (fileExtension.ToUpper() == "JPE" || fileExtension.ToUpper() == "JPG")
                        fileExtension = "JPEG";
                    if (fileExtension.ToUpper() == "TIF")
                        fileExtension = "TIFF";

                    // The display name is used only as the INPUTFILDISPLAYENAME of the PDF
                    // request.
                    strOutputFileName = objNav.SelectSingleNode("WORKFLOWPROCESS/FILESYSTEM/FILE/DISPLAYNAME").Value;
                }
                else
                {
                    return null;
                }

                try
                {
                    // PDFs skip the router check; for any other extension, the router reports
                    // whether conversion is needed and fills in the processor type, MIME type and
                    // job path. When no conversion is needed, the process's media topic is
                    // deleted.
                    if (fileExtension.ToUpper() != "PDF" && !objMediaRequestRouter.IsMediaProcessorRequired(fileExtension, out processerType, out strMimeType, out strJobPath))
                    {
                        // Delete topic and return
                        topicIDNode = objNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID");
                        if (topicIDNode != null)
                        {
                            string strInputXML = null;
                            MessageBoard objMessageBoard = new MessageBoard(this.UserID, this.CurrentLanguage, this.TenantName);
                            StringBuilder sb = new StringBuilder(50);
                            // The message board expects a TOPIC element that wraps the single
                            // TOPICID to delete.
                            sb.AppendFormat("<TOPIC><TOPICID>{0}</TOPICID></TOPIC>", topicIDNode.Value);
                            strInputXML = sb.ToString();
                            str = objMessageBoard.DeleteTopic(strInputXML, null);
                            if (!string.IsNullOrEmpty(str))
                            {
                                sdErrorInformation = new StringDictionary();
                                sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                                sdErrorInformation.Add("TOPICID", topicIDNode.Value);
                                sdErrorInformation.Add("INPUTXML", strInputXML);
                                sdErrorInformation.Add("MOREINFO", "Error while deleting topic.");

                                alError = new ALEngineError();
                                alError.AppendError("TOPIC_DELETE_FAILED",
                                                        this.GetType().ToString(),
                                                            "CreateMediaProcessorJob()",
                                                                null, sdErrorInformation, null, str);

                                str = alError.ErrorCollectionXML;
                                return str;
                            }
                        }
                        // A file that needs no conversion is not an error, so null is returned
                        // once the topic is gone or if there was no topic.
                        return null;
                    }

                    // The router call is skipped for PDFs, so the processor type has to be set
                    // here; the job path for it is looked up further down.
                    if (fileExtension.ToUpper() == "PDF")
                        processerType = "pdf2swf";
                }
                catch (System.ApplicationException appexp)
                {
                    appexp.ToString();
                    // Delete topic and return
                    topicIDNode = objNav.SelectSingleNode("WORKFLOWPROCESS/WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID");
                    if (topicIDNode != null)
                    {
                        string strInputXML = null;
                        MessageBoard objMessageBoard = new MessageBoard(this.UserID, this.CurrentLanguage, this.TenantName);
                        StringBuilder sb = new StringBuilder(50);
                        sb.AppendFormat("<TOPIC><TOPICID>{0}</TOPICID></TOPIC>", topicIDNode.Value);
                        strInputXML = sb.ToString();
                        str = objMessageBoard.DeleteTopic(strInputXML, null);
                        if (!string.IsNullOrEmpty(str))
                        {
                            sdErrorInformation = new StringDictionary();
                            sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                            sdErrorInformation.Add("TOPICID", topicIDNode.Value);
                            sdErrorInformation.Add("INPUTXML", strInputXML);
                            sdErrorInformation.Add("MOREINFO", "Error while deleting topic.");

                            alError = new ALEngineError();
                            alError.AppendError("TOPIC_DELETE_FAILED",
                                                    this.GetType().ToString(),
                                                        "CreateMediaProcessorJob()",
                                                            null, sdErrorInformation, null, str);

                            str = alError.ErrorCollectionXML;
                            return str;
                        }
                    }
                    return null;
                }
                
                // Looks up the job root again for the final processor type; this is the only
                // lookup for PDFs, and for other files it overwrites the value the router
                // returned.
                objMediaRequestRouter.GetJobPath(processerType, out strJobPath);

                // Generate Unique Id
                ALCommon.GenerateUniqueID(ref jobID);

                // Gives root\session_user\jobID, e.g. root "Jobs", session 5, user 7 and job 42
                // give "Jobs\5_7\42".
                sbPath.AppendFormat(@"{0}\{1}_{2}\{3}", strJobPath, this.SessionID.ToString(),
                                                                    this.UserID.ToString(),
                                                                        jobID);

                // Create folder in the given path
                Directory.CreateDirectory(sbPath.ToString());
                // From here strJobPath is the job folder itself, which the video request uses as
                // both JOBPATH and LOGPATH.
                strJobPath = sbPath.ToString();

                // Form file path
                sbOutputPath.AppendFormat(@"{0}\{1}.{2}", sbPath, str_ProcessID, fileExtension);

                // Moves from the NAME node up through FILE to FILESYSTEM, whose outer XML is what
                // GetFile gets to locate the stored file.
                processFileNode.MoveToParent();
                processFileNode.MoveToParent();

                // Get file from VDK and copy to the path
                str = GetFile(processFileNode.OuterXml, "PROCESSFILE", sbOutputPath.ToString(), "");
                if (str != null)
                {
                    sdErrorInformation = new StringDictionary();
                    sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                    sdErrorInformation.Add("FILEXML", processFileNode.OuterXml);
                    sdErrorInformation.Add("DOWNLOADFILEPATH", sbOutputPath.ToString());
                    sdErrorInformation.Add("MOREINFO", "Error while getting process file.");

                    alError = new ALEngineError();
                    alError.AppendError("GET_FILE_FAILED",
                                            this.GetType().ToString(),
                                                "CreateMediaProcessorJob()",
                                                    null, sdErrorInformation, null, str);

                    str = alError.ErrorCollectionXML;
                    return str;
                }

                // Create input xml to pass to flv generator
                sbInputXML = new StringBuilder();

                // Output files also take the process ID as their name, so the source and the
                // result differ only by extension.
                str_FileName = str_ProcessID;

                // IMAGEPROCESSOR produces a JPG preview, PDF2SWF produces an SWF, and every other
                // processor type gets the FLV video request built with MEncoder.
                if (processerType.ToUpper() != "IMAGEPROCESSOR")
                {
                    if (processerType.ToUpper() == "PDF2SWF")
                    {
                        // sbPath now points to the output file, e.g. "Jobs\5_7\42\1001.swf"; the
                        // path values are passed through TrimAndReplaceSpecialChars before they go
                        // into the XML.
                        sbPath.AppendFormat(@"\{0}.swf", str_FileName);
                        sbInputXML.AppendFormat("<FILECONVERTER>\r\n\t                                            <INPUT FILENAME='{0}' MEDIAGENERATOR='pdf2swf.exe'  EVENT='CONVERTPDFTOSWF'/>\r\n                                                <INPUTFILENAME>{3}</INPUTFILENAME>\r\n                                                <INPUTFILDISPLAYENAME>{4}</INPUTFILDISPLAYENAME>\r\n\t                                            <OUTPUTLIST><OUTPUT>\r\n\t                                            <FILEFORMAT FILENAME='{2}' DESTINATIONFILENAME='{2}' MEDIAGENERATORPARAM='-T9 -f -t' MEDIAGENERATOR='pdf2swf.exe' EVENT='CONVERTPDFTOSWF'>SWF</FILEFORMAT>\r\n                                                </OUTPUT></OUTPUTLIST>\r\n                                          </FILECONVERTER>",
                                                ALCommon.TrimAndReplaceSpecialChars(sbOutputPath.ToString()),
                                                    this.TenantName,
                                                        ALCommon.TrimAndReplaceSpecialChars(sbPath.ToString()),
                                                            ALCommon.TrimAndReplaceSpecialChars(strFileName),
                                                                ALCommon.TrimAndReplaceSpecialChars(strOutputFileName));
                    }
                    else
                    {
                        // Video output goes to "<job folder>\<process ID>.flv"; the width and
                        // height of 0 and the encoder parameters are fixed in the template.
                        sbPath.AppendFormat(@"\{0}.flv", str_FileName);
                        sbInputXML.AppendFormat("<REQUEST>\r\n\t\t                                            <SOURCEFILE>{0}</SOURCEFILE>\r\n\t\t                                            <TENANTNAME>{1}</TENANTNAME>\r\n\t\t                                            <OUTPUTFILE>{2}</OUTPUTFILE>\r\n\t\t                                            <JOBPATH>{3}</JOBPATH>\r\n\t\t                                            <VIDEOWIDTH>0</VIDEOWIDTH>\r\n\t\t                                            <VIDEOHEIGHT>0</VIDEOHEIGHT>\r\n\t\t                                            <FLVGENERATOR>MEncoder.exe</FLVGENERATOR>\r\n\t\t                                            <LOGPATH>{4}</LOGPATH>\r\n\t\t                                            <FLVGENERATORPARAM>-mc 0 -af volnorm -ofps 25 -srate 44100 -oac mp3lame -lameopts abr:br=64 -ovc lavc -of lavf -lavfopts format=flv -lavcopts vcodec=flv:vbitrate=512:mbd=2:mv0:trell:v4mv:cbp:last_pred=3 -vf harddup</FLVGENERATORPARAM>\r\n\t                                          </REQUEST>",
                                                ALCommon.TrimAndReplaceSpecialChars(sbOutputPath.ToString()),
                                                    this.TenantName,
                                                        ALCommon.TrimAndReplaceSpecialChars(sbPath.ToString()),
                                                            ALCommon.TrimAndReplaceSpecialChars(strJobPath),
                                                                ALCommon.TrimAndReplaceSpecialChars(strJobPath));
                    }
                }
                else
                {
                    // Image output is a JPG preview at "<job folder>\<process ID>.jpg", with the
                    // quality, DPI and depth fixed in the template.
                    sbPath.AppendFormat(@"\{0}.jpg", str_FileName);
                    sbInputXML.AppendFormat("<FILECONVERTER>\r\n\t                                            <INPUT FILENAME='{0}' EVENT='GENERATEPREVIEWFILE'/>\r\n\t                                            <OUTPUTLIST><OUTPUT>\r\n\t                                            <FILEFORMAT FILENAME='{2}' FILEFORMAT='JPG' QUALITY='0' DPI='72' DEPTH='24' DESTINATIONFILENAME='{2}' EVENT='GeneratePreviewFile'>JPG</FILEFORMAT>\r\n                                                </OUTPUT></OUTPUTLIST>\r\n                                          </FILECONVERTER>",
                                                ALCommon.TrimAndReplaceSpecialChars(sbOutputPath.ToString()),
                                                    this.TenantName,
                                                        ALCommon.TrimAndReplaceSpecialChars(sbPath.ToString()));
                }

                // The job details tie the request back to the process, the initiating user and the
                // folder's jobID.
                sbJobDefinitionXML = new StringBuilder();
                sbJobDefinitionXML.AppendFormat("<JOBDETAILS TYPE=\"MEDIA TOPIC CREATION\">\r\n\t\t                                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>\r\n\t\t                                                        <JOBINITATORID>{1}</JOBINITATORID>\r\n                                                                <JOBID>{2}</JOBID>\r\n\t\t                                                        <JOBTYPE>MEDIA TOPIC CREATION</JOBTYPE>                                                                \r\n\t                                                        </JOBDETAILS>",
                                                    str_ProcessID, this.UserID.ToString(), jobID.ToString());

                // A second unique ID is generated and sent as the request's own job ID, separate
                // from the folder's jobID.
                ALCommon.GenerateUniqueID(ref lJobID);

                // A non-null result from the router is returned as it is, without being wrapped in
                // an error collection.
                str = objMediaRequestRouter.SendRequestToMediaProcessor(sbInputXML.ToString(), processerType, lJobID.ToString(), sbJobDefinitionXML.ToString());
                if (str != null)
                    return str;
            }
            catch (System.Exception excp)
            {
                sdErrorInformation = new StringDictionary();
                sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                sdErrorInformation.Add("MOREINFO", "Exception while creating media processor job.");

                // Every exception not caught above is reported as PROCESS_MODIFICATION_FAILED and
                // logged before it is returned.
                alError = new ALEngineError();
                alError.AppendError("PROCESS_MODIFICATION_FAILED",
                                        this.GetType().ToString(),
                                            "CreateMediaProcessorJob()",
                                                null, sdErrorInformation, excp, null);

                str = alError.ErrorCollectionXML;
                ExceptionTracing.LogError(this.TenantName, str);

                return str;
            }

            // Null means the request was sent.
            return null;
        }

        /// <summary>
        /// Starts one conversion job for each media review detail of the process; pass
        /// str_ProcessReviewDetails to reuse details fetched earlier, or null or empty to fetch
        /// them. Returns null on success and error XML otherwise.
        /// </summary>
        public string GenerateFLVs(string str_ProcessID, string str_ProcessReviewDetails)
        {
            string strXML = null;
            XElement objXDoc = null;
            ALError alError = null;
            StringBuilder sbInputParams = null;
            StringBuilder sbFile = null;
            ALEngineError alEngineError = null;
            StringDictionary sdErrorInformation = null;

            try
            {
                // Get all media type files for media generation.
                // Check whether we're having media type files or not
                if (string.IsNullOrEmpty(str_ProcessReviewDetails))
                {
                    // strXML gets GetMediaFiles' error, if any; when details are passed in it
                    // stays null, so processing goes straight on.
                    strXML = this.GetMediaFiles(str_ProcessID, out str_ProcessReviewDetails);
                }

                // Empty details with no error, such as a search that found nothing, end the method
                // with a null result.
                if (string.IsNullOrEmpty(strXML) && !string.IsNullOrEmpty(str_ProcessReviewDetails))
                {
                    sbFile = new StringBuilder(50);
                    // Path of the temp copy, e.g. "<temp>\1001\MF_MediaFiles_1001.xml" for process
                    // 1001; each per-file job gets this path.
                    sbFile.Append(ALCommon.GetTempPath() + @"\" + str_ProcessID + @"\MF_MediaFiles_" + str_ProcessID + ".xml");

                    // If file exists, delete that file
                    if (File.Exists(sbFile.ToString()))
                    {
                        // Removes the copy left by an earlier run for the same process before the
                        // new details are written.
                        File.Delete(sbFile.ToString());
                    }

                    // Create directory if not exists
                    Directory.CreateDirectory(ALCommon.GetTempPath() + @"\" + str_ProcessID);

                    // Create a file in that folder for future requirement purpose.
                    File.WriteAllText(sbFile.ToString(), str_ProcessReviewDetails);

                    // The root is the WORKFLOWPROCESS_PROCESSREVIEWDETAILS element built by
                    // GetMediaFiles, so its direct PROCESSREVIEWDETAILS children are the media
                    // files.
                    objXDoc = XElement.Load(XmlReader.Create(new StringReader(str_ProcessReviewDetails)));
                    foreach (XElement objNode in objXDoc.XPathSelectElements("PROCESSREVIEWDETAILS"))
                    {
                        // For each node, create media processor job.
                        string strJobError = this.CreateMediaProcessorJob_MultiFile(str_ProcessID, objNode, sbFile.ToString());
                        // A failed job does not stop the loop; each failure overwrites strXML, so
                        // only the last failure's error is returned.
                        if (!string.IsNullOrEmpty(strJobError))
                        {
                            sdErrorInformation = new StringDictionary();
                            sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                            sdErrorInformation.Add("MOREINFO", "Error while creating media processor job for multi-file.");

                            alEngineError = new ALEngineError();
                            alEngineError.AppendError("GET_MEDIAFILES_FAILED",
                                                        this.GetType().ToString(),
                                                            "GenerateFLVs()",
                                                                null, strJobError);

                            strXML = alEngineError.ErrorCollectionXML;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(strXML))
                {
                    // Wraps GetMediaFiles' search error in a GET_MEDIAFILES_FAILED collection.
                    sdErrorInformation = new StringDictionary();
                    sdErrorInformation.Add("WORKFLOWPROCESSID", str_ProcessID);
                    sdErrorInformation.Add("MOREINFO", "Error while getting media files.");

                    alEngineError = new ALEngineError();
                    alEngineError.AppendError("GET_MEDIAFILES_FAILED",
                                                this.GetType().ToString(),
                                                    "GenerateFLVs()",
                                                        null, strXML);

                    strXML = alEngineError.ErrorCollectionXML;
                }
            }
            catch (System.Exception exp)
            {
                sbInputParams = new StringBuilder(10);
                sbInputParams.Append("ProcessID = " + str_ProcessID);
                // Exceptions are reported as a serialized ALError with the process ID as input
                // parameter, a different format from the ALEngineError collections returned above,
                // and logged before returning.
                alError = new ALError(ErrorCodes.ApplicationError,
                                            "Exception while generating FLVs.",
                                                ErrorObjectType.DAMEngine,
                                                    "Entity",
                                                        ErrorType.Exception,
                                                            exp, 
                                                                sbInputParams.ToString());
                strXML = alError.Serialize();
                ExceptionTracing.LogError(this.TenantName, strXML);
                return strXML;
            }
            return strXML;
        }

        /// <summary>
        /// Searches the object manager for the process's review details and returns the search
        /// error, or null. The out value is set only when the search succeeds with output: it is an
        /// XML element holding only the media review details.
        /// </summary>
        private string GetMediaFiles(string str_ProcessID, out string str_ProcessReviewDetails)
        {
            string str = null;
            StringBuilder sb = null;
            string strOutput = null;

            OMInterface objOMInterface = null;

            XElement objXDoc = null;
            XElement objFile = null;
            XElement objNode = null;
            string str_FilePath = null, str_FileType = null;

            // Stays null on every path where the search fails or returns nothing.
            str_ProcessReviewDetails = null;

            sb = new StringBuilder(200);
            // Asks for the process ID plus FILEFORAPPROVAL, STATUS and ANNOTATIONMETHOD of each
            // related review detail; authorization is not required, and the process ID is
            // XML-escaped before it goes into the filter.
            sb.Append("<SEARCH>\r\n\t                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                            <TARGETENTITY>\r\n\t\t                                            <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n                                                    <SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <EXPRESSION>\r\n\t\t\t                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t                                                </EXPRESSION>\r\n\t                                                </SELECTLIST>                                                    \t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t<RELATIONSHIP NAME='WORKFLOWPROCESS_PROCESSREVIEWDETAILS'>\r\n\t                                                    <SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t                                                    <FIELDNAME>FILEFORAPPROVAL</FIELDNAME>\r\n\t\t\t                                                    <ALIAS>FILEFORAPPROVAL</ALIAS>\r\n\t\t                                                    </EXPRESSION>\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <EXPRESSION>\r\n\t\t\t                                                    <FIELDNAME>STATUS</FIELDNAME>\r\n\t\t\t                                                    <ALIAS>STATUS</ALIAS>\r\n\t\t                                                    </EXPRESSION>\r\n                                                            <EXPRESSION>\r\n\t\t\t                                                    <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>\r\n\t\t\t                                                    <ALIAS>ANNOTATIONMETHOD</ALIAS>\r\n\t\t                                                    </EXPRESSION>                                                            \r\n\t                                                    </SELECTLIST>\r\n\t\t                                            </RELATIONSHIP>\t\t\t\t\t\t\t\t\t\t\t\t\t\r\n\t\t                                            <FILTERLIST>\r\n\t\t\t                                            <FILTER>\r\n\t\t\t\t                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t                                            <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(str_ProcessID) + "</EXPRESSIONVALUE>\r\n\t\t\t\t                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                            <FILTERID>1</FILTERID>\r\n\t\t\t                                            </FILTER>\r\n\t\t                                            </FILTERLIST>\r\n\t                                            </TARGETENTITY>\r\n                                            </SEARCH>");

                    // Create an instance of OMInterface
                    objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

                    // Calling method to search using object manager engine
                    str = objOMInterface.GetHierarchialData(sb.ToString(), ref strOutput);
                    // Review details are built only when the search reports no error and returns
                    // data.
                    if (string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(strOutput))
                    {
                        objXDoc = XElement.Load(XmlReader.Create(new StringReader(strOutput)));
                        // TotalFileCount counts every review detail, not only the media ones added
                        // below, e.g. three details with two media files give TotalFileCount 3 and
                        // two children.
                        objNode = new XElement("WORKFLOWPROCESS_PROCESSREVIEWDETAILS",
                                        new XAttribute("TotalFileCount",
                                            objXDoc.XPathSelectElements("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS").Count()));

                        foreach (XElement objNode2 in objXDoc.XPathSelectElements("WORKFLOWPROCESS/WORKFLOWPROCESS_PROCESSREVIEWDETAILS/PROCESSREVIEWDETAILS"))
                        {
                            // Picks the file attached under the FILEFORAPPROVAL field; its name
                            // and the annotation method decide whether the detail counts as media.
                            objFile = objNode2.XPathSelectElement("FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']/NAME");
                            str_FileType = objNode2.XPathSelectElement("ANNOTATIONMETHOD").Value;
                            // ALCommon.IsMediaFile decides per tenant; details that fail the check
                            // are left out of the result.
                            if (ALCommon.IsMediaFile(this.TenantName, objFile.Value, str_FileType, ref str_FilePath))
                                objNode.Add(objNode2);
                        }

                        // Always set to a non-empty element once the search succeeds, even with no
                        // media children, so GenerateFLVs still writes the temp file and then
                        // starts no jobs.
                        str_ProcessReviewDetails = objNode.ToString();
                    }

                    // Null or empty here means the search itself succeeded, whatever number of
                    // media files was found.
                    return str;
        }
    }
}
