/*
 * Gathers the data for exporting an artwork format and saves related files through
 * FileTransferInfrastructure. ProcessExportFormatRequest runs a hierarchical search for the format
 * and then a second one for its set collections. It merges the two results with
 * ConsolidateSearchResults and reports progress through the export status XML and the format
 * status before handing the merged XML on to file retrieval. GetAssetRenditionXML and SaveFiles
 * give file XML a FILECOLLECTION root for SaveFile, then rename or strip that root in the XML they
 * return. Several methods write the shared ErrorXML field, and most failures are logged rather
 * than thrown.
 */
namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using System.Security.Principal;
    using System.Web;

    using Welbeza.WebServices.ALArtworkProducerWS;
    using Welbeza.Solutions.Facade.CommonFacade;
    using Welbeza.Solutions.Facade.DAMFacade;
    #endregion

    public partial class FormatFacade : BaseFacade
    {

        #region Private Methods

        /// <summary>
        /// This function builds the asset rendition xml and saves its file
        /// </summary>
        private string GetAssetRenditionXML(string GeDamFileName
        , string FilePath
        , XPathNavigator xpNav_OldAssetDetails)
        {

            StringBuilder objTemp = null;
            string FileFormat = null;
            StringBuilder sbFileXMLPath;
            FileTransferInfrastructure objFileInfra;
            string FileXML;

            objFileInfra = new FileTransferInfrastructure(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);

            // The format comes from the name before it is encoded and is the text after the last
            // dot, e.g. "box.Preview.jpg" gives "jpg". A name without a dot gives the whole name,
            // since LastIndexOf returns -1 and Substring then starts at 0.
            FileFormat = GeDamFileName.Substring(GeDamFileName.LastIndexOf(".") + 1);

            objTemp = new StringBuilder();
            // The name is encoded in place here, so every later use sees the encoded form: the
            // rendition-type checks, NAME, FILENAME and the file block.
            ALSpecialCharHandling.EncodeSpecialCharacters(ref GeDamFileName);
            objTemp.Append("<ASSETRENDITION>");
            objTemp.AppendFormat("<NAME>{0}</NAME>", GeDamFileName);

            // Details of a previous asset take precedence: its HEIGHT, WIDTH and RENDITIONTYPE are
            // copied and the name is not inspected. Otherwise the type comes from the first marker
            // found in the upper-cased name, checked in the order Original, Preview, Thumbnail.
            // With no marker, no RENDITIONTYPE element is written.
            if (xpNav_OldAssetDetails != null)
            {
                objTemp.AppendFormat("<HEIGHT>{0}</HEIGHT>", xpNav_OldAssetDetails.SelectSingleNode("HEIGHT").Value);
                objTemp.AppendFormat("<WIDTH>{0}</WIDTH>", xpNav_OldAssetDetails.SelectSingleNode("WIDTH").Value);
                objTemp.AppendFormat("<RENDITIONTYPE>{0}</RENDITIONTYPE>", xpNav_OldAssetDetails.SelectSingleNode("RENDITIONTYPE").Value);
            }
            else if (GeDamFileName.ToUpper().Contains(".ORIGINAL."))
            {
                objTemp.Append("<RENDITIONTYPE>Original</RENDITIONTYPE>");
            }
            else if (GeDamFileName.ToUpper().Contains(".PREVIEW."))
            {
                objTemp.AppendFormat("<RENDITIONTYPE>Preview</RENDITIONTYPE>");
            }
            else if (GeDamFileName.ToUpper().Contains(".THUMBNAIL."))
            {
                objTemp.AppendFormat("<RENDITIONTYPE>Thumbnail</RENDITIONTYPE>");
            }


            objTemp.AppendFormat("<FILENAME>{0}</FILENAME>", GeDamFileName);
            if (FileFormat != null)
            {
                objTemp.AppendFormat("<FILEFORMAT>{0}</FILEFORMAT>", FileFormat);
            }
            // Every rendition built here is marked as created in Printer.
            objTemp.Append("<MEDIACREATEDIN>Printer</MEDIACREATEDIN>");


            // The file block is first built with a FILESYSTEM root, the form in which it is
            // embedded in the rendition. FilePath is encoded in place before it is joined to the
            // name in PATH, e.g. "D:\Out" and "a.jpg" give "D:\Out\a.jpg".
            sbFileXMLPath = new StringBuilder();
            sbFileXMLPath.Append("<FILESYSTEM>" +
                                        "<FILE>" +
                                        "<FIELDNAME>ACTUALFILE</FIELDNAME>" +
                                        "<DESCRIPTION>File For " + GeDamFileName + "</DESCRIPTION>" +
                                        "<NAME>" + GeDamFileName + "</NAME>" +
                                        "<DISPLAYNAME>" + GeDamFileName + "</DISPLAYNAME>");
            ALSpecialCharHandling.EncodeSpecialCharacters(ref FilePath);
            sbFileXMLPath.Append("<PATH>" + FilePath + "\\" + GeDamFileName + "</PATH>");

            sbFileXMLPath.Append("</FILE>" +
                                        "</FILESYSTEM>");

            // SaveFile receives the block with a FILECOLLECTION root, the same root SaveFiles uses
            // for binders and loose files. Whatever FileXML holds after the ref call is what gets
            // embedded.
            FileXML = sbFileXMLPath.ToString();
            FileXML = FileXML.Replace("<FILESYSTEM>", "<FILECOLLECTION>");
            FileXML = FileXML.Replace("</FILESYSTEM>", "</FILECOLLECTION>");
            ErrorXML = objFileInfra.SaveFile(ref FileXML);

            // On success the root is switched back to FILESYSTEM before embedding. On failure the
            // error is logged and the rendition closes without a file block, yet the caller still
            // receives rendition XML. In that case the failure shows only in the log and in
            // ErrorXML.
            if (ErrorXML == null)
            {
                FileXML = FileXML.Replace("<FILECOLLECTION>", "<FILESYSTEM>");
                FileXML = FileXML.Replace("</FILECOLLECTION>", "</FILESYSTEM>");
                objTemp.Append(FileXML);
            }
            else
            {
                this.ArtworkProducerWSobj.LogError("FormatFacade", ErrorXML, Welbeza.ErrorType.Technical, null, null);
            }
            objTemp.Append("</ASSETRENDITION>");
            return objTemp.ToString();
        }

        /// <summary>
        /// This function saves the binders and files of a file system and builds the file system xml
        /// </summary>
        private string SaveFiles(XPathNavigator xpNavFileSystem, out string FileSystemXML)
        {
            string strFileCollectionXML = null;
            FileTransferInfrastructure objFileInfra = null;
            try
            {
                // Each BINDER directly under FILESYSTEM is saved separately, in document order,
                // with BINDER renamed to FILECOLLECTION for the save. The first failing save
                // returns its error XML at once, with FileSystemXML null and no later binder or
                // loose file saved.
                XPathNodeIterator objFileSytemIterator = xpNavFileSystem.SelectSingleNode("FILESYSTEM").Select("BINDER");
                objFileInfra = new FileTransferInfrastructure(this.SessionID, this.UserID, this.TenantName, this.CurrentLanguage);
                FileSystemXML = null;
                StringBuilder sbFileSystem = new StringBuilder(20);
                sbFileSystem.Append("<FILESYSTEM>");
                while (objFileSytemIterator.MoveNext())
                {
                    strFileCollectionXML = objFileSytemIterator.Current.OuterXml;
                    strFileCollectionXML = strFileCollectionXML.Replace("<BINDER>", "<FILECOLLECTION>");
                    strFileCollectionXML = strFileCollectionXML.Replace("</BINDER>", "</FILECOLLECTION>");
                    ErrorXML = objFileInfra.SaveFile(ref strFileCollectionXML);
                    if (ErrorXML != null)
                    {
                        return ErrorXML;
                    }
                    // Renaming back replaces every occurrence of the text FILECOLLECTION in the
                    // saved XML, not only the root tags.
                    strFileCollectionXML = strFileCollectionXML.Replace("FILECOLLECTION", "BINDER");
                    sbFileSystem.Append(strFileCollectionXML);

                }

                // All FILE nodes directly under FILESYSTEM are gathered into one FILECOLLECTION
                // and saved in a single call. If there are no such files, an empty collection is
                // still passed to SaveFile.
                XPathNodeIterator objFile = xpNavFileSystem.SelectSingleNode("FILESYSTEM").Select("FILE");
                StringBuilder sbFiles = new StringBuilder(20);
                sbFiles.Append("<FILECOLLECTION>");

                while (objFile.MoveNext())
                {
                    sbFiles.Append(objFile.Current.OuterXml);
                }

                sbFiles.Append("</FILECOLLECTION>");
                strFileCollectionXML = sbFiles.ToString();
                ErrorXML = objFileInfra.SaveFile(ref strFileCollectionXML);
                if (ErrorXML != null)
                {
                    return ErrorXML;
                }
                // The wrapper tags are stripped so that the saved files sit directly inside
                // FILESYSTEM after the binders. For example, two binders and one file give
                // FILESYSTEM holding BINDER, BINDER, FILE. A null return means success, and
                // FileSystemXML then holds the result.
                strFileCollectionXML = strFileCollectionXML.Replace("<FILECOLLECTION>", "");
                strFileCollectionXML = strFileCollectionXML.Replace("</FILECOLLECTION>", "");
                sbFileSystem.Append(strFileCollectionXML);
                sbFileSystem.Append("</FILESYSTEM>");
                FileSystemXML = sbFileSystem.ToString();
                return null;
            }
            catch (Exception Ex)
            {
                // Exceptions are logged with message and stack trace and then rethrown, so unlike
                // a failed save they reach the caller rather than becoming the return value.
                ErrorXML = ALSolutionCommon.PrepareErrorXML("Exception Message :" + Ex.Message + " Exception  Stack  Trace :" + Ex.StackTrace);
                this.ArtworkProducerWSobj.LogError("FormatFacade:ImportFormat", ErrorXML, Welbeza.ErrorType.Business, null, null);
                FileSystemXML = null;
                throw Ex;

            }

        }

        /// <summary>
        /// This function Saves the status in a temporary xml file
        /// </summary>
        /// <param name="Status"></param>
        private void SaveStatusFile(string Status, string Error)
        {
            StringBuilder sbStatuXML = null;
            try
            {
                sbStatuXML = new StringBuilder();
                // AppendFormat writes a null Status or Error as empty text.
                sbStatuXML.AppendFormat(@"<FORMATIMPORTSTATUS>
                                                <IMPORTSTATUS>{0}</IMPORTSTATUS>
                                                <IMPORTERROR>{1}</IMPORTERROR>
                                        </FORMATIMPORTSTATUS>", Status, Error);
                // The status file is overwritten on each call for the same format.
                string strTempPath = ALSolutionCommon.GetTempPath(this.SessionID);
                // FormatToImport is joined onto the session's temp folder as it stands. A name holding "..\"
                // or a rooted path could therefore resolve outside the session's temp folder,
                // which the check below rejects.
                string strStatusFile = strTempPath + "\\" + FormatToImport + "_Status.xml";
                if (!IsPathInsideFolder(strTempPath, strStatusFile))
                {
                    throw new ArgumentException("The format name does not form a valid status file name.");
                }
                File.WriteAllText(strStatusFile, sbStatuXML.ToString());
            }
            catch (Exception Ex)
            {
                // Any failure, including a rejected format name, is only logged; the caller is not
                // told.
                this.ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, Welbeza.ErrorType.Business, null, null);
            }
        }

        private static bool IsPathInsideFolder(string BasePath, string FilePath)
        {
            // Appending "_" and taking the directory name turns BasePath into a folder path:
            // "C:\Temp\S1\" becomes "C:\Temp\S1\_" and then "C:\Temp\S1". A null BasePath is
            // treated as empty.
            string strFolder = Path.GetDirectoryName(Path.GetFullPath((BasePath ?? string.Empty) + "_"));
            // A root such as "C:\" already ends with a separator, so one is added only in other
            // cases. The trailing separator keeps "C:\Temp\S1" from matching a sibling such as
            // "C:\Temp\S10".
            if (!strFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strFolder += Path.DirectorySeparatorChar;
            }
            // FilePath is also normalized to a full path, so ".." segments are resolved before the
            // case-insensitive prefix test.
            return Path.GetFullPath(FilePath).StartsWith(strFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Params must be an ArrayList holding the request id (string), the format id (string),
        /// the export folder path (string) and whether to zip (bool), in that order. The
        /// method returns nothing, so outcomes are reported only through the status XML, the format
        /// status and the log.
        /// </summary>
        private void ProcessExportFormatRequest(object Params)
        {
            string strPrcoessError = null;
            WindowsImpersonationContext objNewUserImpersonation = null;
            string strRequestID = null;
            string strFormatID = null;
            string strExportDirPath = null;
            bool blnZipRequired = true;
            StringBuilder sbLinkOption = null;
            StringBuilder sbSetCollectionSearchInput = null;
            StringBuilder sbSetCollectionIds = null;
            XmlDocument xdOutputSearchResult = null;
            XmlNodeList xNodeListSetCollection = null;
            string strSeperator = "";
            string strSetCollectionOutPutXML = null;
            // The zip flag is read before the try block, so a malformed Params fails here and is
            // not caught by the handler below.
            blnZipRequired = (bool)((ArrayList)Params)[3];
            try
            {
                // When zipping is requested, the thread principal is set from OrgIdentity and the
                // thread runs impersonated. The impersonation is undone in finally, which also
                // runs on the early return in the error branch.
                if (blnZipRequired)
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(this.OrgIdentity);
                    objNewUserImpersonation = this.OrgIdentity.Impersonate();
                }

                strRequestID = (string)((ArrayList)Params)[0];
                strFormatID = (string)((ArrayList)Params)[1];
                strExportDirPath = (string)((ArrayList)Params)[2];

                StringBuilder sbSearchInput = new StringBuilder();
                // The status is set to processing first, and then any existing ExportStatus.xml in
                // the session's temp folder is deleted.
                UpdateExportStatusXML("Processing....");
                if (File.Exists(ALSolutionCommon.GetTempPath(this.SessionID) + "\\ExportStatus.xml")) 
                    File.Delete(ALSolutionCommon.GetTempPath(this.SessionID) + "\\ExportStatus.xml");

                // This first search asks for the format whose FORMATID equals the requested id,
                // without authorization and across all facets. It includes pages, element groups,
                // text elements and options, the DIGITALASSETID of graphic elements' linked
                // options, and the SETCOLLECTIONID of each set collection. The placeholders are
                // {0} language, {1} tenant, {2} user, {3} format id and {4} session.
                sbSearchInput.AppendFormat(@"
                                                <SEARCH>
                                                    <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'></SESSIONINFO>
                                                    <TARGETOBJECT>FORMAT</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <FILTERLIST>
                                                            <FILTER>
	                                                            <EXPRESSION>FORMATID</EXPRESSION>
	                                                            <OPERATOR>EQUALTO</OPERATOR>
	                                                            <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
	                                                            <FILTERID>1</FILTERID>
	                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                        
                                                            </FILTER>
                                                        </FILTERLIST>                                                    
                                                        <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
                                                            <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>
                                                                <RELATIONSHIP NAME='ELEMENTGROUP_TEXTELEMENT'>
                                                                    <RELATIONSHIP NAME='TEXTELEMENT_OPTION' />
                                                                </RELATIONSHIP> 
                                                                <RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>
                                                                   <RELATIONSHIP NAME='GRAPHICELEMENT_LINKEDOPTIONS'>
                                                                    <SELECTLIST>
									                                    <EXPRESSION>
										                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
										                                    <ALIAS>DIGITALASSETID</ALIAS>
									                                    </EXPRESSION>
								                                    </SELECTLIST>
                                                                   </RELATIONSHIP>
                                                                </RELATIONSHIP>
                                                                <RELATIONSHIP NAME='ELEMENTGROUP_SETCOLLECTION' >
                                                                    <SELECTLIST>
									                                    <EXPRESSION>
										                                    <FIELDNAME>SETCOLLECTIONID</FIELDNAME>
										                                    <ALIAS>SETCOLLECTIONID</ALIAS>
									                                    </EXPRESSION>
								                                    </SELECTLIST>
                                                                </RELATIONSHIP>
                                                            </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                    </TARGETENTITY>
                                                </SEARCH>
                                       ", this.CurrentLanguage, this.TenantName, this.UserID, strFormatID, this.SessionID);

                string OutputResult = null;                
                SearchConfiguration objSearchConfiguration = new SearchConfiguration(SessionID, this.UserID, this.TenantName, CurrentLanguage);
                // GetHierarchialData delivers its result through OutputResult; a null or empty
                // error string is treated as success.
                strPrcoessError = objSearchConfiguration.GetHierarchialData(sbSearchInput.ToString(), ref OutputResult);

                if (string.IsNullOrEmpty(strPrcoessError))
                {                    
                    xdOutputSearchResult = new XmlDocument();                    
                    sbSetCollectionIds = new StringBuilder();
                    xdOutputSearchResult.LoadXml(OutputResult);
                    xNodeListSetCollection = xdOutputSearchResult.SelectNodes("FORMATCOLLECTION/FORMAT/FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_SETCOLLECTION/SETCOLLECTION/SETCOLLECTIONID");
                    if (xNodeListSetCollection.Count != 0)
                    {                       
                        sbLinkOption = new StringBuilder();                        
                        // The set collection ids become a bracketed list for the IN filter, e.g.
                        // ids 12 and 40 give "(12,40)"; duplicates are kept. When the format has
                        // no set collections, the second search is skipped and OutputResult goes
                        // on unchanged.
                        sbSetCollectionIds.Append("(");
                        foreach (XmlNode objNodes in xNodeListSetCollection)
                        {
                            sbSetCollectionIds.AppendFormat("{0}{1}", strSeperator, objNodes.InnerText);
                            strSeperator = ",";
                        }
                        sbSetCollectionIds.Append(")");
                        // sbSetCollectionSearchInput and sbLinkOption refer to the same builder
                        // instance.
                        sbSetCollectionSearchInput = sbLinkOption;
                        // This second search asks for the listed set collections with their sets
                        // and set elements. It includes the current-revision renditions (name,
                        // file name, type, width, height) of digital assets, graphic element ids,
                        // tag names and names, and text elements and text element options.
                        sbSetCollectionSearchInput.AppendFormat(@"
                                      <SEARCH>
                                            <SESSIONINFO Language='{0}' TenantName='{1}' UserID='{2}' SessionID='{4}'></SESSIONINFO>
                                            <TARGETOBJECT>SETCOLLECTION</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
	                                        <TARGETENTITY>
		                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <FILTERLIST>
                                                    <FILTER>
	                                                    <EXPRESSION>SETCOLLECTIONID</EXPRESSION>
	                                                    <OPERATOR>IN</OPERATOR>
	                                                    <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
	                                                    <FILTERID>1</FILTERID>
	                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>                                                    
                                                <RELATIONSHIP NAME='SETCOLLECTION_SET' >
                                                    <RELATIONSHIP NAME='SET_SETELEMENT' >
                                                        <RELATIONSHIP NAME='SETELEMENT_DIGITALASSET' >
                                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION' >
                                                                    <RELATIONSHIP NAME='CONTENTREVISION_RENDITION' >
                                                                        <SELECTLIST>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>NAME</FIELDNAME>
                                                                                <ALIAS>NAME</ALIAS>
                                                                            </EXPRESSION>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>FILENAME</FIELDNAME>
                                                                                <ALIAS>FILENAME</ALIAS>
                                                                            </EXPRESSION>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>RENDITIONTYPE</FIELDNAME>
                                                                                <ALIAS>RENDITIONTYPE</ALIAS>
                                                                            </EXPRESSION>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>WIDTH</FIELDNAME>
                                                                                <ALIAS>WIDTH</ALIAS>
                                                                            </EXPRESSION>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>HEIGHT</FIELDNAME>
                                                                                <ALIAS>HEIGHT</ALIAS>
                                                                            </EXPRESSION>
                                                                        </SELECTLIST>
                                                                    </RELATIONSHIP>
                                                                </RELATIONSHIP>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SETELEMENT_GRAPHICELEMENT' >
                                                            <SELECTLIST>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                                                    <ALIAS>GRAPHICELEMENTID</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
                                                                    <ALIAS>GRAPHICTAGNAME</ALIAS>
                                                                </EXPRESSION>
                                                                <EXPRESSION>
                                                                    <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>
                                                                    <ALIAS>GRAPHICELEMENTNAME</ALIAS>
                                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SETELEMENT_TEXTELEMENT' />
                                                        <RELATIONSHIP NAME='SETELEMENT_TEXTELEMENTOPTION' />
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                        </SEARCH>
                                       ", this.CurrentLanguage, this.TenantName, this.UserID, sbSetCollectionIds, this.SessionID);                        

                        strPrcoessError = objSearchConfiguration.GetHierarchialData(sbSetCollectionSearchInput.ToString(), ref strSetCollectionOutPutXML);
                        if (string.IsNullOrEmpty(strPrcoessError))
                        {                            
                            // Set collection detail is merged into OutputResult only when both
                            // searches succeed. A merge failure comes back as error text and takes
                            // the error path below.
                            strPrcoessError = ConsolidateSearchResults(ref OutputResult, strSetCollectionOutPutXML);
                        }
                    }
                }

                #region Exception Or Update XML
                // On any search or merge error, the status XML gets the error text, the request is
                // marked Error and a generic message is logged. The return still runs the finally
                // block.
                if (!string.IsNullOrEmpty(strPrcoessError))
                {
                    UpdateExportStatusXML(strPrcoessError);
                    UpdateExportFormatStatus(strRequestID, strFormatID, FormatExportStatus.Error);
                    ErrorXML = ALSolutionCommon.PrepareErrorXML("Get HierarchialData returned Error");
                    this.ArtworkProducerWSobj.LogError("FormatFacade", ErrorXML, Welbeza.ErrorType.Technical, null, null);
                    return;
                }
                else
                {
                    string strStatus = null;
                    strStatus = "Searching is Complete";
                    // On success the status moves to file retrieval, and GetAllFormatRelatedFiles
                    // receives the merged XML, the export path and the zip flag.
                    UpdateExportStatusXML(strStatus);
                    UpdateExportFormatStatus(strRequestID, strFormatID, FormatExportStatus.RetrivingFormatFiles);
                    GetAllFormatRelatedFiles(strRequestID, strFormatID, OutputResult, strExportDirPath, blnZipRequired);
                    objSearchConfiguration = null;
                }
                #endregion
            }
            catch (Exception Ex)
            {                
                // Exceptions, including those from GetAllFormatRelatedFiles, are logged and
                // reported as Error. If the failure came before the ids were read, the request and
                // format ids are passed as null.
                string Message = Ex.Message;
                this.ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, Welbeza.ErrorType.Business, null, null);
                UpdateExportStatusXML(Message);
                UpdateExportFormatStatus(strRequestID, strFormatID, FormatExportStatus.Error);
            }
            finally
            {
                if (blnZipRequired && objNewUserImpersonation != null)
                {
                    objNewUserImpersonation.Undo();
                }
            }

            return;
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Replaces each SETCOLLECTION in the format result with a new SETCOLLECTION element whose
        /// content is copied from the matching entry of the set collection result. It returns null
        /// on success. On failure it returns error XML, also stored in ErrorXML, and leaves
        /// Outputsearchresult unchanged, because that value is assigned only after the loop.
        /// </summary>
        public string ConsolidateSearchResults(ref string Outputsearchresult, string Outputsearchresult_SetCollection)
        {
            XmlDocument objOutputSearchResult = null;
            XPathDocument DOM_OutputSearchResult_SetCollection = null;
            XPathNavigator navOS_OutputSearchResult_SetCollection = null;            
            XmlNodeList objXMLNodeList = null;
            XmlNode objSetCollectionID = null;
            XmlNode objSetCollection = null;
            string strConsolidateResult;
            try
            {                
                objOutputSearchResult = new XmlDocument();
                DOM_OutputSearchResult_SetCollection = new XPathDocument(new StringReader(Outputsearchresult_SetCollection));
                navOS_OutputSearchResult_SetCollection = DOM_OutputSearchResult_SetCollection.CreateNavigator();
                objOutputSearchResult.LoadXml(Outputsearchresult);
                objXMLNodeList = objOutputSearchResult.SelectNodes("FORMATCOLLECTION/FORMAT/FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_SETCOLLECTION/SETCOLLECTION");
                foreach (XmlNode objNode in objXMLNodeList)
                {
                    objSetCollectionID = objNode.SelectSingleNode("SETCOLLECTIONID");
                    objSetCollection = objOutputSearchResult.CreateElement("SETCOLLECTION");
                    // The id is inserted unquoted into the predicate, so XPath compares it as a
                    // number, e.g. "[SETCOLLECTIONID=12]". A set collection missing from the
                    // second result yields a null node here, and the resulting exception becomes
                    // the error return.
                    objSetCollection.InnerXml = navOS_OutputSearchResult_SetCollection.SelectSingleNode("SETCOLLECTIONCOLLECTION/SETCOLLECTION [SETCOLLECTIONID=" + objSetCollectionID.InnerText + "]").InnerXml;
                    // The new element is swapped in at the same position under its parent, so the
                    // document order of set collections is kept.
                    objNode.ParentNode.ReplaceChild(objSetCollection, objNode);
                }
                Outputsearchresult = objOutputSearchResult.OuterXml;            
                strConsolidateResult = null;
            }
            catch (Exception ex)
            {
                ErrorXML = ALSolutionCommon.PrepareErrorXML("Error in ConsolidateSearchResults of GetHierarchicalData ", ex.Message);
                strConsolidateResult = ErrorXML;
            }
            return strConsolidateResult;
        }

        /// <summary>
        /// This function reads the export path from the tenant configuration and creates the folder structure
        /// </summary>
        public void GetFormatDetailsAndFiles(string RequestID
                                    , string FormatID
                                    , string FormatInputXML)
        {
            try
            {
                string strFormatName = ALCommon.GetInnerValue(ref FormatInputXML, "<FORMATNAME>", "</FORMATNAME>");
                #region Get Export Path After Download From Config
                StringBuilder xmlPath = new System.Text.StringBuilder(60);
                // The tenant configuration file is read on every call. A missing EXPORTPATH node
                // makes Value throw, which ends in the catch block.
                xmlPath.Append(ALCommon.GetTenantXMLPath(this.TenantName));
                XPathDocument xDomAppPath = new XPathDocument(xmlPath.ToString());
                string strExportPath = xDomAppPath.CreateNavigator().SelectSingleNode("/CONFIGURATION/ARTWORKPRODUCER/IMPORTEXPORT/EXPORTPATH").Value;
                #endregion
                System.IO.DirectoryInfo objDI = new DirectoryInfo(strExportPath);
                CreateDirectory(objDI);
                // Both zip fields receive the export path, and only after the folder is created,
                // so on any failure they keep their earlier values.
                this.FormatPathForZip = strExportPath;
                this.FormatNameForZip = strExportPath;

            }
            catch (Exception Ex)
            {
                // Failures are logged and not rethrown, so the caller gets no signal that the
                // export path was not set up.
                this.ArtworkProducerWSobj.LogError("FormatFacade", Ex.Message, Welbeza.ErrorType.Business, null, null);
            }

        }

        #endregion

    }
}
