/*
 * Builds media-processor conversion jobs for workflow review files and, when a subflow completes,
 * gathers and writes back the process's output data fields. CreateMediaProcessorJob_MultiFile
 * picks a generator from the file extension, makes a per-job directory, places the input file
 * there, then sends a converter input XML plus a job-details XML through MediaRequestRouter.
 * TransferDataOnProcessCompletion gets one search result from
 * GetFormalParametersAndActualParametersForProcess, groups the OUT and INOUT parameters by target
 * entity, then calls GetDataFieldValues before UpdateProcessDataFieldsOnCompletion. The methods
 * share the instance's tenant, user and session values, and hand the errors they detect back as
 * returned strings.
 */
using System;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.Text;
using System.IO;
using System.Security;
using System.Collections.Generic;
using System.Xml.Linq;

using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Gets the quck preview file from the arguments from the Workflow Process
        /// And stores it in the approvals file server
        /// </summary>
        /// <param name="str_ProcessID">ProcessID to be processed</param>
        /// <param name="xEle_ProcessDetails">Arguements to fetch the Quick File Preview</param>
        /// <param name="str_TempFilePath">Destination Temp File Path</param>
        /// <returns>Returns null for sucess else the concatenated errors in case of any errors</returns>
        public string CreateMediaProcessorJob_MultiFile(string str_ProcessID, XElement xEle_ProcessDetails, string str_TempFilePath)
        {
            // Filled by GenerateUniqueID just before the request is sent and passed as the output
            // file version, so it is separate from the job id.
            UInt64 uint_OutputFileVersionID = 0;
            // Unique id that names this job's own directory and is sent as JOBID in the
            // job-details XML.
            UInt64 uint_MediaProcessorJobId = 0;
            string str_FileName = null;
            string str_DisplayName = null;
            string str_Extension = null;
            string str_SendOutputFilePath = null;
            string str_JobPath = null;
            // Set by IsMediaProcessorRequired and forced to pdf2swf for PDF files; its upper-cased
            // value chooses which of three input XML layouts is built.
            string str_MediaGenerator = null;
            string str_ResultStatus = null;
            string str_OutputXML = String.Empty;
            string str_OutputFilePath = null;
            // Starts as the job directory and later gets the output file name appended, so after
            // the generator branch it holds the full output file path.
            StringBuilder strbldr_JobPath = null;
            StringBuilder strbldr_MediaProcessorInputXML = null;
            StringBuilder strbldr_MediaProcessorRequestXML = null;
            StringBuilder strbldr_IpputFileActualPath = null;
            MediaRequestRouter objMRR = null;
            ALError objALError = null;
            StringBuilder strBldrErrorArguments = null;
            XElement xEle_FileSystem = null;

            try
            {
                // The router is created with the session identity and the fixed module name
                // Approvals; the generator lookup, the job root lookup and the final send all go
                // through it.
                objMRR = new MediaRequestRouter(
                                                        TenantName,
                                                        UserID.ToString(),
                                                        SessionID.ToString(),
                                                        CurrentLanguage,
                                                        "Approvals"
                                                   );
                // XPathSelectElement returns the first match, so one file is handled per call.
                xEle_FileSystem = xEle_ProcessDetails.XPathSelectElement("FILESYSTEM/FILE/NAME");
                if (xEle_FileSystem != null)
                {
                    str_FileName = xEle_FileSystem.Value;
                    // The text after the last dot is the extension: "scan.v2.jpg" gives "jpg".
                    // With no dot LastIndexOf returns -1, the start index becomes 0, and the whole
                    // name is taken.
                    str_Extension = str_FileName.Substring(str_FileName.LastIndexOf(".") + 1);
                    // JPE and JPG become JPEG and TIF becomes TIFF, compared case-insensitively;
                    // every other extension keeps its original case, which is why later tests call
                    // ToUpper again.
                    if (str_Extension.ToUpper() == "JPE" || str_Extension.ToUpper() == "JPG")
                    {
                        str_Extension = "JPEG";
                    }
                    if (str_Extension.ToUpper() == "TIF")
                    {
                        str_Extension = "TIFF";
                    }
                    // The display name is used only in the PDF branch of the input XML.
                    str_DisplayName = xEle_ProcessDetails.XPathSelectElement("FILESYSTEM/FILE/DISPLAYNAME").Value;
                }
                else
                {
                    // Without a file name there is nothing to convert; null is returned, the same
                    // value the caller gets on success.
                    return null;
                }

                // The router supplies the generator name for the extension; the job path it
                // returns is overwritten by GetJobPath below.
                objMRR.IsMediaProcessorRequired(str_Extension, out str_MediaGenerator, out str_OutputXML, out str_JobPath);

                // PDF always uses pdf2swf, whatever the router returned, which sends it down the
                // SWF branch later.
                if (str_Extension.ToUpper() == "PDF")
                {
                    str_MediaGenerator = "pdf2swf";
                }

                // The job root is looked up for the chosen generator, replacing the path from the
                // lookup above.
                objMRR.GetJobPath(str_MediaGenerator, out str_JobPath);

                // The unique id keeps the job directory distinct across calls made by the same
                // session and user.
                ALCommon.GenerateUniqueID(ref uint_MediaProcessorJobId);

                strbldr_JobPath = new StringBuilder(50);
                // Layout is job root, then a session_user folder, then a folder named by the job
                // id.
                strbldr_JobPath.AppendFormat
                (
                                                                "{0}\\{1}_{2}\\{3}",
                                                                str_JobPath, SessionID.ToString(),
                                                                UserID.ToString(), uint_MediaProcessorJobId
                );//Format Sample -->  C:\ALAgents\MediaProcessor\Jobs\287650334_48\290854312384

                // CreateDirectory also makes any missing parent folders and does nothing if the
                // folder exists; it must run before GetFile places the input file inside it.
                Directory.CreateDirectory(strbldr_JobPath.ToString());  //Directory to store Ouput File produced by the Media Processor

                // A plain copy of the directory is kept because strbldr_JobPath gets the output
                // file name appended later, and the video branch needs the bare directory for
                // JOBPATH and LOGPATH.
                str_JobPath = strbldr_JobPath.ToString();


                // The input file goes in the job directory, named by REVIEWFILEID plus the
                // normalized extension: a .jpg with REVIEWFILEID 77 becomes jobdir\77.JPEG.
                strbldr_IpputFileActualPath = new StringBuilder(50);
                strbldr_IpputFileActualPath.AppendFormat
                (
                                                                "{0}\\{1}.{2}",
                                                                strbldr_JobPath,
                                                                xEle_ProcessDetails.Element("REVIEWFILEID").Value, str_Extension
                );

                // GetFile is asked to place the file described by the FILESYSTEM element at the
                // input path; a non-null result is returned at once as this method's result and no
                // request is sent.
                str_SendOutputFilePath = GetFile(xEle_ProcessDetails.Element("FILESYSTEM").ToString(), "PROCESSFILE", strbldr_IpputFileActualPath.ToString(), "");

                if (str_SendOutputFilePath != null)
                {
                    return str_SendOutputFilePath;
                }

                strbldr_MediaProcessorInputXML = new StringBuilder();

                // The output file reuses the REVIEWFILEID base name of the input; only the
                // extension differs.
                str_OutputFilePath = xEle_ProcessDetails.Element("REVIEWFILEID").Value;

                // Three layouts, compared upper-cased: IMAGEPROCESSOR makes a JPG preview, PDF2SWF
                // makes an SWF, and any other generator gets a video request producing FLV.
                if (str_MediaGenerator.ToUpper() != "IMAGEPROCESSOR")
                {
                    if (str_MediaGenerator.ToUpper() == "PDF2SWF")
                    {
                        // After this append strbldr_JobPath is the full .swf path, used as both
                        // FILENAME and DESTINATIONFILENAME; every path and name passes through
                        // TrimAndReplaceSpecialChars before it is placed in the XML.
                        strbldr_JobPath.AppendFormat("\\{0}.swf", str_OutputFilePath);//This is the filename of the file on the server. We dont need to have unique File Name for the output file.Why , Beacuse the filename has the uniqueID for the Media Processor Job id and its located in a unique directory on the server
                        //Input XML Generation
                        strbldr_MediaProcessorInputXML.AppendFormat("<FILECONVERTER>\r\n\t                                            <INPUT FILENAME='{0}' MEDIAGENERATOR='pdf2swf.exe' EVENT='CONVERTPDFTOSWF'/>\r\n                                                <INPUTFILENAME>{3}</INPUTFILENAME>\r\n                                                <INPUTFILDISPLAYENAME>{4}</INPUTFILDISPLAYENAME>                                                \r\n\t                                            <OUTPUTLIST><OUTPUT>\r\n\t                                            <FILEFORMAT FILENAME='{2}' DESTINATIONFILENAME='{2}' MEDIAGENERATORPARAM='-T9 -f -t' MEDIAGENERATOR='pdf2swf.exe' EVENT='CONVERTPDFTOSWF'>SWF</FILEFORMAT>\r\n                                                </OUTPUT></OUTPUTLIST>\r\n                                          </FILECONVERTER>",
                        ALCommon.TrimAndReplaceSpecialChars(strbldr_IpputFileActualPath.ToString()), TenantName, ALCommon.TrimAndReplaceSpecialChars(strbldr_JobPath.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_FileName), ALCommon.TrimAndReplaceSpecialChars(str_DisplayName));
                    }
                    else
                    {
                        // For video, OUTPUTFILE is the full .flv path while JOBPATH and LOGPATH
                        // both get the bare job directory kept in str_JobPath.
                        strbldr_JobPath.AppendFormat("\\{0}.flv", str_OutputFilePath);//This is the filename of the file on the server. We dont need to have unique File Name for the output file.Why , Beacuse the filename has the uniqueID for the Media Processor Job id and its located in a unique directory on the server
                        //Input XML Generation
                        strbldr_MediaProcessorInputXML.AppendFormat("<REQUEST>\r\n\t\t                                            <SOURCEFILE>{0}</SOURCEFILE>\r\n\t\t                                            <TENANTNAME>{1}</TENANTNAME>\r\n\t\t                                            <OUTPUTFILE>{2}</OUTPUTFILE>\r\n\t\t                                            <JOBPATH>{3}</JOBPATH>\r\n\t\t                                            <VIDEOWIDTH>0</VIDEOWIDTH>\r\n\t\t                                            <VIDEOHEIGHT>0</VIDEOHEIGHT>\r\n\t\t                                            <FLVGENERATOR>MEncoder.exe</FLVGENERATOR>\r\n\t\t                                            <LOGPATH>{4}</LOGPATH>\r\n\t\t                                            <FLVGENERATORPARAM>-mc 0 -af volnorm -ofps 25 -srate 44100 -oac mp3lame -lameopts abr:br=64 -ovc lavc -of lavf -lavfopts format=flv -lavcopts vcodec=flv:vbitrate=512:mbd=2:mv0:trell:v4mv:cbp:last_pred=3 -vf harddup</FLVGENERATORPARAM>\r\n\t                                          </REQUEST>",
                        ALCommon.TrimAndReplaceSpecialChars(strbldr_IpputFileActualPath.ToString()), TenantName, ALCommon.TrimAndReplaceSpecialChars(strbldr_JobPath.ToString()), ALCommon.TrimAndReplaceSpecialChars(str_JobPath), ALCommon.TrimAndReplaceSpecialChars(str_JobPath));
                    }
                }
                else
                {
                    // The preview request asks for a 72 DPI, 24-bit JPG written to the full output
                    // path built here.
                    strbldr_JobPath.AppendFormat("\\{0}.jpg", str_OutputFilePath); //This is the filename of the file on the server. We dont need to have unique File Name for the output file.Why , Beacuse the filename has the uniqueID for the Media Processor Job id and its located in a unique directory on the server           
                    //Input XML Generation
                    strbldr_MediaProcessorInputXML.AppendFormat("<FILECONVERTER>\r\n\t                                            <INPUT FILENAME='{0}' EVENT='GENERATEPREVIEWFILE'/>\r\n\t                                            <OUTPUTLIST><OUTPUT>\r\n\t                                            <FILEFORMAT FILENAME='{2}' FILEFORMAT='JPG' QUALITY='0' DPI='72' DEPTH='24' DESTINATIONFILENAME='{2}' EVENT='GeneratePreviewFile'>JPG</FILEFORMAT>\r\n                                                </OUTPUT></OUTPUTLIST>\r\n                                          </FILECONVERTER>",
                                                 ALCommon.TrimAndReplaceSpecialChars(strbldr_IpputFileActualPath.ToString()), TenantName, ALCommon.TrimAndReplaceSpecialChars(strbldr_JobPath.ToString()));
                }
                // The job-details XML is sent alongside the input XML and ties the job back to the
                // workflow process, the review file, the initiating user, the job id and the
                // caller's temp file path.
                strbldr_MediaProcessorRequestXML = new StringBuilder();
                strbldr_MediaProcessorRequestXML.AppendFormat("<JOBDETAILS TYPE=\"MEDIA TOPIC CREATION MULTIFILE\">\r\n\t\t                                                        <WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>\r\n\t\t                                                        <REVIEWFILEID>{1}</REVIEWFILEID>\r\n\t\t                                                        <JOBINITATORID>{2}</JOBINITATORID>\r\n                                                                <JOBID>{3}</JOBID>\r\n\t\t                                                        <JOBTYPE>MEDIA TOPIC CREATION MULTIFILE</JOBTYPE>\r\n                                                                <FILEPATH>{4}</FILEPATH>\r\n\t                                                        </JOBDETAILS>",
                                                                        str_ProcessID,
                                                                        xEle_ProcessDetails.Element("REVIEWFILEID").Value,
                                                                        UserID.ToString(),
                                                                        uint_MediaProcessorJobId.ToString(),
                                                                        str_TempFilePath
                                                             );

                // A second unique id is drawn here, so the output file version differs from the
                // job id used in the directory name.
                ALCommon.GenerateUniqueID(ref uint_OutputFileVersionID);
                // A null status from the router is taken as success and the method falls through
                // to return null; any other status is returned unchanged.
                str_ResultStatus = objMRR.SendRequestToMediaProcessor(strbldr_MediaProcessorInputXML.ToString(), str_MediaGenerator, uint_OutputFileVersionID.ToString(), strbldr_MediaProcessorRequestXML.ToString());
                if (str_ResultStatus != null)
                {
                    return str_ResultStatus;
                }
            }

            catch (Exception Ex)
            {
                strBldrErrorArguments = new StringBuilder(10);
                strBldrErrorArguments.Append("ProcessID = " + xEle_ProcessDetails.Element("REVIEWFILEID").Value);
                // Any exception thrown in the steps above, such as a missing XML element, becomes
                // a serialized ALError with the job-creation code, is logged under the tenant, and
                // is returned instead of rethrown.
                objALError = new ALError(ErrorCodes.MEDIA_PROCESSOR_JOB_CREATION_FAILED, "Exception while creating Media Processor Job.", ErrorObjectType.ENTITY, "Entity", ErrorType.FUNCTIONALITYFAILED, Ex, strBldrErrorArguments.ToString());
                str_ResultStatus = objALError.Serialize();
                ExceptionTracing.LogError(TenantName, str_ResultStatus);

                return str_ResultStatus;
            }

            // Reached only when the request was sent and the router returned null.
            return null;
        }

        /// <summary>
        /// Call Stored Procedure to transfer data for process.
        /// </summary>
        /// <param name="ProcessID">Process ID</param>
        /// <param name="SubflowActivityID">Subflow Id</param>
        /// <returns></returns>
        private string TransferDataOnProcessCompletion(string ProcessID, string SubflowActivityID)
        {
            // Check if formal parameters defined for the process.
            // If defined get data and call DataTransfer procedure.
            string ResultXml = null;
            // Holds the error string of the current step; after a clean run it is still null and
            // is what the method returns.
            string ReturnXml = null;
            XPathDocument xDoc_ProcessData = null;
            XPathNavigator xPathNavigator_ProcessData = null;
            // The navigators are reused across steps; xPathNavigator_Processinfo points first at
            // the subflow activity, then at a matched data field, then at that field's
            // NAVIGATIONPATH.
            XPathNavigator xPathNavigator_FormalParameter = null;
            XPathNavigator xPathNavigator_ActualParameter = null;
            XPathNavigator xPathNavigator_Processinfo = null;
            XPathNavigator xPathNavigator_ActivityInfo = null;
            XPathNavigator xPathNavigator_Datafield = null;
            XPathNavigator xPathNavigator_FormalParams = null;
            XPathNavigator xPathNavigator_NavigationNode = null;
            XPathNodeIterator formalParameterIterator = null;
            string SequenceNumber = null;
            ParameterMap objParameterInfo = null;
            string FormalParameterId = null;
            string ActualParameterId = null;
            string DataFieldName = null;
            EntityFacetCollection EntityFacet = null;
            // Each entry is one entity facet collecting the parameter maps that target it; this
            // list is the only data passed on to GetDataFieldValues and the update.
            List<EntityFacetCollection> EntityPath = null;
            string relPrimaryKeyName = null;
            string relPrimaryKeyValue = null;
            string relType = null;
            string relName = null;
            string relationshipName = null;
            string DataType = null;
            string TransferType = null;
            // Index of an equal facet already in EntityPath, looked up when another parameter
            // resolves to the same entity.
            int entityExists = -1;
            ALEngineError objALError = null;
            StringDictionary parameterDictionary = null;

            // Start and end log lines bracket the work; the end line is written only when no error
            // is returned early.
            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Start TransferDataOnProcessCompletion() function.");

            //initialize the entity parameters to be passed as entityPath to _TransferData().
            EntityPath = new List<EntityFacetCollection>();

            //Get formal and actual parameters.
            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Before GetFormalParametersAndActualParametersForProcess() function.");
            // One search fetches both the process definition and the subflow activity; ReturnXml
            // carries an error and ResultXml the data.
            ReturnXml = GetFormalParametersAndActualParametersForProcess(ProcessID, SubflowActivityID, out ResultXml);
            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "After GetFormalParametersAndActualParametersForProcess() function.");

            // Three outcomes: data with no error is parsed; an error is wrapped and returned; no
            // error and no data skips all the work and returns null as success.
            if (ReturnXml == null && ResultXml != null)
            {
                // The string is parsed into a read-only XPathDocument; malformed XML throws here
                // and is not caught in this method.
                xDoc_ProcessData = new XPathDocument(new StringReader(ResultXml));
                xPathNavigator_ProcessData = xDoc_ProcessData.CreateNavigator();
                // The navigator moves to the WORKFLOWPROCESS node, so every later path is relative
                // to it.
                xPathNavigator_ProcessData = xPathNavigator_ProcessData.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                xPathNavigator_FormalParams = xPathNavigator_ProcessData.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FORMALPARAMETERS");
                xPathNavigator_Datafield = xPathNavigator_ProcessData.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                xPathNavigator_Processinfo = xPathNavigator_ProcessData.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                // Actual parameters come from the subflow activity's information, while formal
                // parameters and data fields come from the process definition.
                xPathNavigator_ActivityInfo = xPathNavigator_Processinfo.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS");

                //If there are any formal parameters
                if (xPathNavigator_FormalParams != null && !string.IsNullOrEmpty(xPathNavigator_FormalParams.InnerXml))
                {
                    // Only OUT and INOUT formal parameters are selected; IN parameters produce
                    // nothing in this loop.
                    formalParameterIterator = xPathNavigator_FormalParams.Select("PROCESS_FORMALPARAMETERS/FORMALPARAMETER[MODE='OUT' or MODE='INOUT']");
                    while (formalParameterIterator.MoveNext())
                    {
                        // relationshipName is cleared on each pass because only the RESPONSE
                        // branch sets it.
                        relationshipName = null;
                        xPathNavigator_FormalParameter = formalParameterIterator.Current;
                        FormalParameterId = xPathNavigator_FormalParameter.SelectSingleNode("FORMALPARAMETERID").Value;
                        // The sequence number is the link between a formal parameter and its
                        // actual parameter on the activity.
                        SequenceNumber = xPathNavigator_FormalParameter.SelectSingleNode("SEQUENCENUMBER").Value;

                        // For the sequence number get ActualParameter
                        xPathNavigator_ActualParameter = xPathNavigator_ActivityInfo.SelectSingleNode("ACTUALPARAMETERS/ACTUALPARAMETER[SEQUENCENUMBER='" + SequenceNumber + "']");
                        // A formal parameter with no actual parameter at the same sequence number
                        // is skipped; the search above is relative to the ACTUALPARAMETERS node,
                        // so it looks for a nested ACTUALPARAMETERS element inside it.
                        if (xPathNavigator_ActualParameter != null)
                        {
                            ActualParameterId = xPathNavigator_ActualParameter.SelectSingleNode("ACTUALPARAMETERID").Value;

                            //Match Data field Id.
                            xPathNavigator_Processinfo = xPathNavigator_Datafield.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + FormalParameterId + "']");
                            // The data field is the one whose DATAFIELDID equals the formal
                            // parameter id; a parameter with no such field is skipped.
                            if (xPathNavigator_Processinfo != null)
                            {
                                DataFieldName = xPathNavigator_Processinfo.SelectSingleNode("DATAFIELDNAME").Value;
                                //Get DeclaredType if BasicType is not available
                                if (xPathNavigator_Processinfo.SelectSingleNode("DATATYPE/BASICTYPE") != null)
                                {
                                    // BASICTYPE wins when both exist; DECLAREDTYPE is read only
                                    // when BASICTYPE is absent.
                                    DataType = xPathNavigator_Processinfo.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                                }
                                else if (xPathNavigator_Processinfo.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
                                {
                                    DataType = xPathNavigator_Processinfo.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                                }
                                if (xPathNavigator_Processinfo.SelectSingleNode("TRANSFERTYPE") != null)
                                {
                                    // TRANSFERTYPE is optional and is copied onto the map only in
                                    // the non-list relation case further down.
                                    TransferType = xPathNavigator_Processinfo.SelectSingleNode("TRANSFERTYPE").Value;
                                }

                                // The map ties the activity-side actual id, the process-side
                                // formal id and the data field name together.
                                objParameterInfo = new ParameterMap(ActualParameterId, FormalParameterId, DataFieldName);
                                //Add datatype to the collection
                                objParameterInfo.DataType = DataType;
                                //Get data to be transferedd.
                                xPathNavigator_Processinfo = xPathNavigator_Processinfo.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                                // Without a NAVIGATIONPATH under STORAGE there is no entity to
                                // attach to, so the map is built but never added to EntityPath.
                                if (xPathNavigator_Processinfo != null)
                                {
                                    //Navigationpath with list
                                    xPathNavigator_NavigationNode = xPathNavigator_Processinfo.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                    // A match means a three-level path over a list: an element
                                    // under NAVIGATIONPATH, its child typed RELATION, and below
                                    // that a child with any Type attribute, as in
                                    // NAVIGATIONPATH/A/B[@Type='RELATION']/C[@Type='X'].
                                    if (xPathNavigator_NavigationNode != null)
                                    {
                                        // If the typed list node has its own RELATION child, the
                                        // type name and key name come from that inner relation and
                                        // the list node becomes the facet.
                                        xPathNavigator_NavigationNode = xPathNavigator_NavigationNode.SelectSingleNode("child::node()[@Type='RELATION']");
                                        if (xPathNavigator_NavigationNode != null)
                                        {
                                            //Handle relationship type over a List
                                            objParameterInfo.TypeName = xPathNavigator_NavigationNode.GetAttribute("TypeName", "");
                                            objParameterInfo.TypePrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                            // MoveToParent returns from the inner relation to the
                                            // typed list node, so the facet is built from the list
                                            // node.
                                            xPathNavigator_NavigationNode.MoveToParent();
                                            // GetAttribute returns an empty string for a missing
                                            // attribute, so a facet can carry empty key names or
                                            // values rather than null.
                                            relPrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                            relPrimaryKeyValue = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyValue", "");
                                            relType = xPathNavigator_NavigationNode.GetAttribute("Type", "");
                                            relName = xPathNavigator_NavigationNode.Name;
                                            EntityFacet = new EntityFacetCollection(relName, relPrimaryKeyName, relPrimaryKeyValue, relType);
                                        }
                                        else
                                        {
                                            //Handle the response relationship type
                                            xPathNavigator_NavigationNode = xPathNavigator_Processinfo.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                            // With no inner relation the typed node is fetched
                                            // again, and a node named RESPONSE in any case is
                                            // handled apart from other typed nodes.
                                            if (xPathNavigator_NavigationNode.Name.ToUpper() == "RESPONSE")
                                            {
                                                // For RESPONSE the facet is the top element under
                                                // NAVIGATIONPATH, and the relation element's
                                                // upper-cased name is stored on the map as
                                                // RelationshipName.
                                                xPathNavigator_NavigationNode = xPathNavigator_Processinfo.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                                relationshipName = xPathNavigator_NavigationNode.Name.ToUpper();
                                                // MoveToParent goes from the relation element up to
                                                // the top element of the path.
                                                xPathNavigator_NavigationNode.MoveToParent();
                                                relPrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                                relPrimaryKeyValue = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyValue", "");
                                                relType = xPathNavigator_NavigationNode.GetAttribute("Type", "");
                                                relName = xPathNavigator_NavigationNode.Name;
                                                EntityFacet = new EntityFacetCollection(relName, relPrimaryKeyName, relPrimaryKeyValue, relType);
                                                objParameterInfo.RelationshipName = relationshipName;
                                            }
                                            else
                                            {
                                                // Any other typed node becomes the facet itself,
                                                // with no type name or relationship recorded on the
                                                // map.
                                                relPrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                                relPrimaryKeyValue = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyValue", "");
                                                relType = xPathNavigator_NavigationNode.GetAttribute("Type", "");
                                                relName = xPathNavigator_NavigationNode.Name;
                                                EntityFacet = new EntityFacetCollection(relName, relPrimaryKeyName, relPrimaryKeyValue, relType);

                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Navigationpath without list.
                                        xPathNavigator_NavigationNode = xPathNavigator_Processinfo.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                        // Without a list, a RELATION child of the top element
                                        // supplies the type name and key name, and the top element
                                        // becomes the facet.
                                        if (xPathNavigator_NavigationNode != null)
                                        {
                                            objParameterInfo.TypeName = xPathNavigator_NavigationNode.GetAttribute("TypeName", "");
                                            objParameterInfo.TypePrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                            // The transfer type is set on the map only here, and
                                            // only when the data field had a TRANSFERTYPE element.
                                            if (TransferType != null)
                                            {
                                                objParameterInfo.TransferType = TransferType;
                                            }
                                            // child::node() returns the first child of
                                            // NAVIGATIONPATH, which is the top element of the
                                            // path.
                                            xPathNavigator_NavigationNode = xPathNavigator_Processinfo.SelectSingleNode("child::node()");
                                            relPrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                            relPrimaryKeyValue = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyValue", "");
                                            relType = xPathNavigator_NavigationNode.GetAttribute("Type", "");
                                            relName = xPathNavigator_NavigationNode.Name;
                                            EntityFacet = new EntityFacetCollection(relName, relPrimaryKeyName, relPrimaryKeyValue, relType);
                                        }
                                        else
                                        {
                                            //EntityPath will include only entity facet with zero indexing
                                            xPathNavigator_NavigationNode = xPathNavigator_Processinfo.SelectSingleNode("child::node()");
                                            // A plain path with no relation makes the top element
                                            // alone the facet; an empty NAVIGATIONPATH builds no
                                            // new facet on this pass.
                                            if (xPathNavigator_NavigationNode != null)
                                            {
                                                relPrimaryKeyName = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyName", "");
                                                relPrimaryKeyValue = xPathNavigator_NavigationNode.GetAttribute("PrimaryKeyValue", "");
                                                relType = xPathNavigator_NavigationNode.GetAttribute("Type", "");
                                                relName = xPathNavigator_NavigationNode.Name;
                                                EntityFacet = new EntityFacetCollection(relName, relPrimaryKeyName, relPrimaryKeyValue, relType);
                                            }
                                        }
                                    }

                                    //Add Parameter map to EntityFaset
                                    if (EntityFacet != null)
                                    {
                                        // Contains and IndexOf use EntityFacetCollection's
                                        // equality, so when two parameters resolve to facets that
                                        // compare equal, both maps go into the first facet and the
                                        // newer object is dropped; fields A and B on the same
                                        // entity end up in one entry.
                                        if (EntityPath.Contains(EntityFacet) == false)
                                        {
                                            EntityFacet.AddDataField(objParameterInfo);
                                            EntityPath.Add(EntityFacet);
                                        }
                                        else
                                        {
                                            entityExists = EntityPath.IndexOf(EntityFacet);
                                            EntityPath[entityExists].AddDataField(objParameterInfo);
                                        }
                                    }
                                }//End if (xPathNavigator_Processinfo != null) - Check if storage attribute present 
                            }
                        }// End IF xPathNavigator_ActualParameter
                    }// End while



                    //Get Data field values for process from EntityPath
                    ReturnXml = GetDataFieldValues(ref EntityPath);

                    // GetDataFieldValues receives the list by ref and fills in values before the
                    // update; its error is wrapped under GET_DATAFIELDS_FAILED with the original
                    // text as inner detail and returned, so the update never runs.
                    if (ReturnXml != null)
                    {
                        parameterDictionary = new StringDictionary();
                        parameterDictionary.Add("MOREINFO", "Error while getting data field values.");
                        objALError = new ALEngineError();
                        objALError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "TransferDataOnProcessCompletion()", null, ReturnXml);
                        ReturnXml = objALError.ErrorCollectionXML;
                        return ReturnXml;
                    }

                    //Call stored procedure to Transfer Data

                    ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Before UpdateProcessDataFieldsOnCompletion() function.");

                    // The update runs only after the values were fetched without error, and
                    // receives the subflow activity id along with the facets.
                    ReturnXml = UpdateProcessDataFieldsOnCompletion(EntityPath, SubflowActivityID);

                    // An update error is wrapped under UPDATE_DATAFIELDS_FOR_PROCESS_FAILED in the
                    // same way and returned.
                    if (ReturnXml != null)
                    {
                        parameterDictionary = new StringDictionary();
                        parameterDictionary.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                        parameterDictionary.Add("MOREINFO", "Error while updating data fields on process completion.");
                        objALError = new ALEngineError();
                        objALError.AppendError("UPDATE_DATAFIELDS_FOR_PROCESS_FAILED", this.GetType().ToString(), "TransferDataOnProcessCompletion()", null, ReturnXml);
                        ReturnXml = objALError.ErrorCollectionXML;
                        return ReturnXml;
                    }

                    ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "After UpdateProcessDataFieldsOnCompletion() function.");
                }
            }
            else if (ReturnXml != null)
            {
                // A search failure is wrapped once more, so the caller gets an ALEngineError
                // collection whose inner detail is the PROCESS_READ_FAILED collection from the
                // search method.
                parameterDictionary = new StringDictionary();
                parameterDictionary.Add("WORKFLOWPROCESSID", ProcessID);
                parameterDictionary.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                parameterDictionary.Add("MOREINFO", "Error while getting formal and actual parameters for process.");
                objALError = new ALEngineError();
                objALError.AppendError("GET_FORMAL_ACTUAL_PARAMETERS_FOR_PROCESS_FAILED", this.GetType().ToString(), "TransferDataOnProcessCompletion()", null, ReturnXml);
                ReturnXml = objALError.ErrorCollectionXML;
                return ReturnXml;

            }
            //Succes
            ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "End TransferDataOnProcessCompletion() function.");
            // Null here means success: either every step returned null, or the process had no
            // formal parameters to transfer.
            return ReturnXml;
        }

        /// <summary>
        /// Function to Get Formal and Actual parameters for a Process
        /// </summary>
        /// <param name="ProcessID">The Process ID of the process whose Files are to be updated</param>
        /// <param name="SubflowActivityID">The Sub Workflow Activity ID</param>
        /// <param name="OutputXML">Out parameter containing the resultant XML</param>
        /// <returns>The error XML if an error occurs</returns>
        private string GetFormalParametersAndActualParametersForProcess(string ProcessID, string SubflowActivityID, out string OutputXML)
        {
            StringBuilder inputXML = null;
            Welbeza.Framework.OMInterface objOMInterface = null;
            string returnXml = null;
            StringDictionary parameterDictionary = null;
            ALEngineError objALError = null;

            // The out parameter is cleared first so the caller sees null if the search fails.
            OutputXML = null;
            // The search targets the WORKFLOWPROCESS entity with READ privilege and authorization
            // off, selecting the process id, the formal parameters and relevant data fields under
            // PROCESS_INFORMATION, and the actual parameters under SUBFLOWACTIVITY's
            // ACTIVITY_INFORMATION.
            inputXML = new StringBuilder(1000);
            inputXML.Append("<SEARCH>\r\n\t                                            <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>\r\n\t                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n\t                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                            <TARGETENTITY>\r\n\t\t                                            <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n                                                    <SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <EXPRESSION>\r\n\t\t\t                                                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n\t\t\t                                                <ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n\t\t                                                </EXPRESSION>\r\n\t                                                </SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t<RELATIONSHIP NAME='PROCESS_INFORMATION'>\r\n\t\t                                                    <SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t\t                                                    <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>\r\n\t\t\t\t                                                    <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>\r\n\t\t\t                                                    </EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FIELDNAME>FORMALPARAMETERS</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ALIAS>FORMALPARAMETERS</ALIAS>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ALIAS>RELEVANTDATAFIELDS</ALIAS>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</EXPRESSION>\t\r\n\t\t                                                    </SELECTLIST>\r\n\t\t                                            </RELATIONSHIP>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t<RELATIONSHIP NAME='SUBFLOWACTIVITY'>\r\n\t                                                    <SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>\r\n\t\t\t                                                    <ALIAS>ACTIVITYID</ALIAS>\r\n\t\t                                                    </EXPRESSION>\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t</SELECTLIST>\t\t\t\t\t\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FIELDNAME>ACTIVITYINFOID</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ALIAS>ACTIVITYINFOID</ALIAS>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FIELDNAME>ACTUALPARAMETERS</FIELDNAME>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ALIAS>ACTUALPARAMETERS</ALIAS>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</EXPRESSION>\t\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</SELECTLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t</RELATIONSHIP>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FILTERLIST>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FILTER>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSION>ACTIVITYID</EXPRESSION>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<EXPRESSIONVALUE>");
            // SecurityElement.Escape turns <, >, &, and quote characters into entity references
            // before the id goes into the XML; this value filters SUBFLOWACTIVITY to the given
            // ACTIVITYID.
            inputXML.Append(SecurityElement.Escape(SubflowActivityID));
            inputXML.Append("</EXPRESSIONVALUE>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<FILTERID>1</FILTERID>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</FILTER>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t</FILTERLIST>\r\n\t\t                                            </RELATIONSHIP>\r\n\t\t                                            <FILTERLIST>\r\n\t\t\t                                            <FILTER>\r\n\t\t\t\t                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>\r\n\t\t\t\t                                            <OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t                                            <EXPRESSIONVALUE>");
            // This second filter limits the top-level entity to the given WORKFLOWPROCESSID,
            // matched case-insensitively like the first.
            inputXML.Append(SecurityElement.Escape(ProcessID));
            inputXML.Append("</EXPRESSIONVALUE>\r\n\t\t\t\t                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t\t                                            <FILTERID>1</FILTERID>\r\n\t\t\t                                            </FILTER>\r\n\t\t                                            </FILTERLIST>\r\n\t                                            </TARGETENTITY>\r\n                                            </SEARCH>");
            // OMInterface runs with the current user, language and tenant; GetHierarchialData
            // fills OutputXML by ref, and a non-empty return is treated as an error.
            objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
            returnXml = objOMInterface.GetHierarchialData(inputXML.ToString(), ref OutputXML);

            // On error the wrapped collection carries both ids and the full input XML in its
            // parameter dictionary for diagnosis.
            if (!string.IsNullOrEmpty(returnXml))
            {
                parameterDictionary = new StringDictionary();
                parameterDictionary.Add("WORKFLOWPROCESSID", ProcessID);
                parameterDictionary.Add("ACTIVITYID", SubflowActivityID);
                parameterDictionary.Add("INPUTXML", inputXML.ToString());
                parameterDictionary.Add("MOREINFO", "Error in GetHierarchialData().");
                objALError = new ALEngineError();
                objALError.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), "GetFormalParametersAndActualParametersForProcess()", null, parameterDictionary, null, returnXml);
                returnXml = objALError.ErrorCollectionXML;
            }

            // Null or empty on success, in which case OutputXML holds the search result that the
            // caller parses.
            return returnXml;
        }

    }
}
