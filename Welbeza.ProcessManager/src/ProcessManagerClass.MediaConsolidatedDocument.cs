/*
 * Builds a consolidated review document for a media topic and stores it as the CONSOLIDATEDFILE of
 * a workflow process or a review-file record. CreateMediaConsolidatedDocument finds the topic id,
 * prepares a temp folder, and calls GetMediaConsolidatedDocument. That method loads the topic's
 * post files, merges their annotations and comments, and stamps them onto a PDF with iTextSharp.
 * It then appends the raw post XML as a trailer, which IsConsolidatedFile recognises on later
 * runs. On success one of the two Store methods sends an UPDATEDATA operation through OMInterface.
 * The last two methods build GRAPHICSINFO XML for workflow diagram transitions and activities from
 * defaults held in class fields.
 */
#region Using

using System;
using System.Xml;
using System.Xml.XPath;
using Procurios.Public;
using System.IO;
using System.Text;
using System.Collections;
using Welbeza.Services.Engines;
using System.Collections.Specialized;

using Welbeza.Framework;

#endregion
namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Methods

        /// <summary>
        /// Entry point that returns null on success, or an error collection XML string on any
        /// failure. The topic id comes from ObjectNavigator, and the source file's PATH and
        /// DISPLAYNAME come from xpNav_File. The temp destination is built first and passed by ref,
        /// so GetMediaConsolidatedDocument can change it. The file left at that path is what gets
        /// measured and stored. Only an empty or null result from that call leads to storing.
        /// </summary>
        public string CreateMediaConsolidatedDocument(string ObjectID, XPathNavigator ObjectNavigator, XPathNavigator xpNav_File, string tempFieldValue, string MediaType, bool isMultiFile)
        {
            string result = null;
            ALEngineError objALError = null;
            string str_OriginalFilePath = null;
            string tempStr_ConsolodatedFilePath = null;
            StringBuilder sbUpdateXml = null;
            string str_SolutionName;
            XPathNavigator temp_nav;
            string str_TopicID;
            StringDictionary objParams;
            bool PostAdded = false;
            try
            {
                // Single-file and multi-file approvals pass differently shaped XML, so the TOPICID
                // lookup path depends on isMultiFile. Without a TOPICID node the whole block is
                // skipped and null is returned, which callers cannot tell apart from success.
                if (!isMultiFile)
                    temp_nav = ObjectNavigator.SelectSingleNode("WORKFLOWPROCESS_MEDIATOPIC/TOPIC/TOPICID");
                else
                    temp_nav = ObjectNavigator.SelectSingleNode("TOPIC_REVIEWDETAILS/TOPIC/TOPICID");

                if (temp_nav != null)
                {
                    str_TopicID = temp_nav.Value;

                    // PATH is read here but not used later in this method;
                    // GetMediaConsolidatedDocument reads the path itself from xpNav_File.
                    str_OriginalFilePath = xpNav_File.SelectSingleNode("PATH").Value;

                    str_SolutionName = xpNav_File.SelectSingleNode("DISPLAYNAME").Value;

                    //New Media Vault Destination file path
                    sbUpdateXml = new StringBuilder();
                    // The folder is the temp path followed by ObjectID, and the file inside it
                    // takes the source DISPLAYNAME. With ObjectID "1024" and DISPLAYNAME
                    // "report.pdf" the destination becomes the temp path + "1024\report.pdf".
                    sbUpdateXml.Append(ALCommon.GetTempPath() + ObjectID);
                    DirectoryInfo objDirInfo = new DirectoryInfo(sbUpdateXml.ToString());
                    // The folder must exist before GetMediaConsolidatedDocument creates the
                    // stamped PDF at this path with FileMode.Create.
                    if (!objDirInfo.Exists)
                        objDirInfo.Create();
                    sbUpdateXml.AppendFormat("\\{0}", str_SolutionName);
                    tempStr_ConsolodatedFilePath = sbUpdateXml.ToString();

                    // After this call the path may differ from the one built above. For images
                    // with posts it ends in ".pdf", and with no posts it points to the original
                    // source file. PostAdded is set only when the topic has at least one post.
                    result = GetMediaConsolidatedDocument(str_TopicID, xpNav_File, MediaType, ref tempStr_ConsolodatedFilePath, ref PostAdded);

                    if (string.IsNullOrEmpty(result))
                    {

                        // The size is read after consolidation, so it reflects the file at the
                        // updated path, including the appended post trailer when posts were
                        // merged.
                        string str_FileSize = new FileInfo(tempStr_ConsolodatedFilePath).Length.ToString();

                        // For images with posts the stored file is a PDF, so the display name's
                        // extension is replaced to match. "scan.png" becomes "scan.pdf". The name
                        // must contain a dot, otherwise Substring throws and the catch below
                        // reports it.
                        if (!string.IsNullOrEmpty(MediaType) && MediaType.ToUpper() == "IMAGE")
                        {
                            if (PostAdded)
                                str_SolutionName = str_SolutionName.Substring(0, str_SolutionName.LastIndexOf(".")) + ".pdf";
                        }

                        // tempFieldValue goes to the second parameter of the Store methods. That
                        // value ends up in SOLUTIONNAME for single files or WEBDAVLOCATION for
                        // multi-file. The possibly renamed display name goes into NAME and
                        // DISPLAYNAME.
                        if (!isMultiFile)
                            result = StoreMediaConsolidatedDocument(ObjectID, tempFieldValue, str_SolutionName, tempStr_ConsolodatedFilePath, str_FileSize);
                        else
                        {
                            // In multi-file mode the record updated is the REVIEWFILEID from the
                            // navigator. ObjectID is overwritten, so a later exception logs this
                            // id rather than the one passed in.
                            ObjectID = ObjectNavigator.SelectSingleNode("REVIEWFILEID").InnerXml;
                            result = StoreMediaConsolidatedDocument_MultiFile(ObjectID, tempFieldValue, str_SolutionName, tempStr_ConsolodatedFilePath, str_FileSize);
                        }
                    }
                    // Runs whether or not storing succeeded and removes whatever file sits at the
                    // path the ref call left in the variable.
                    if (File.Exists(tempStr_ConsolodatedFilePath))
                        File.Delete(tempStr_ConsolodatedFilePath);
                }

            }
            catch (Exception objEx)
            {
                // Any exception is turned into an error collection XML string tagged with the
                // object id and the approval mode, so callers always receive a string and never an
                // exception.
                result = objEx.Message;
                objParams = new StringDictionary();
                objParams.Add("OBJECTID", ObjectID);
                objParams.Add("ISMULTIFILEAPPROVAL", isMultiFile.ToString());
                objParams.Add("MOREINFO", "Error while creating media consolidated file.");
                objALError = new ALEngineError();
                objALError.AppendError("CREATE_MEDIA_CONSOLIDATED_DOCUMENT_FAILED", this.GetType().ToString(),
                                        "CreateMediaConsolidatedDocument()", null, objParams,
                                        null, result);
                result = objALError.ErrorCollectionXML;
            }
            return result;
        }

        /// <summary>
        /// Updates a workflow process entity with a CREATE file operation on its CONSOLIDATEDFILE
        /// field. Returns null on success or an error collection XML string. ObjectID, the
        /// SOLUTIONNAME value and the size are inserted as-is. The file name and path go through
        /// ALCommon.TrimAndReplaceSpecialChars first, and the same cleaned name serves as both NAME
        /// and DISPLAYNAME.
        /// </summary>
        private string StoreMediaConsolidatedDocument(string ObjectID, string str_SolutionName, string DestFileName, string DestinationFilePath, string str_FileSize)
        {
            string result = null;
            ALEngineError objALError = null;
            OMInterface objOMInterface = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string str_Xml = null;
            StringBuilder sbUpdateXml = null;
            StringDictionary objParams;

      

            sbUpdateXml = new StringBuilder(50);
            sbUpdateXml.Append(@"<WORKFLOWPROCESS>
                                            <WORKFLOWPROCESSID>" + ObjectID + @"</WORKFLOWPROCESSID>
                                            <SOLUTIONNAME>" + str_SolutionName + @"</SOLUTIONNAME>
                                            <FILESYSTEM>
                                                <FILE Operation='CREATE'>
                                                    <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                                    <NAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) + @"</NAME>
                                                    <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) + @"</DISPLAYNAME>
                                                    <PATH>" + ALCommon.TrimAndReplaceSpecialChars(DestinationFilePath) + @"</PATH>
                                                    <FILESIZE>" + str_FileSize + @"</FILESIZE>
                                                </FILE>
                                            </FILESYSTEM>
                                        </WORKFLOWPROCESS>");


            // A one-operation queue is built and serialised. Execute takes that XML by ref, and
            // its return value is the only status checked.
            objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            objOperationQueue = new OperationQueue(false);
            objOperation = new Operation("ENTITY", "UPDATEDATA");
            objOperation.AddParameter("INPUTXML", sbUpdateXml.ToString());
            objOperationQueue.AddOperation(objOperation);

            str_Xml = objOperationQueue.Xml;

            result = objOMInterface.Execute(ref str_Xml);
            // Any non-null value from Execute counts as failure. It is wrapped together with the
            // exact input XML so the failed update can be inspected.
            if (result != null)
            {
                objParams = new StringDictionary();
                objParams.Add("WORKFLOWPROCESSID", ObjectID);
                objParams.Add("INPUTXML", sbUpdateXml.ToString());
                objParams.Add("MOREINFO", "Error while storing consolidated file in Database for Single File Approval.");
                objALError = new ALEngineError();
                objALError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(),
                                        "StoreMediaConsolidatedDocument()", null, objParams,
                                         null, result);
                result = objALError.ErrorCollectionXML;
            }
            return result;
        }

        /// <summary>
        /// Multi-file counterpart of StoreMediaConsolidatedDocument. It writes a
        /// PROCESSREVIEWDETAILS record marked MODIFIED='TRUE' and keyed by REVIEWFILEID, and the
        /// second argument goes into WEBDAVLOCATION. The file block and the null-means-success
        /// contract match the single-file version.
        /// </summary>
        private string StoreMediaConsolidatedDocument_MultiFile(string ObjectID, string tempStr_WDLocation, string DestFileName, string DestinationFilePath, string str_FileSize)
        {
            string result = null;
            ALEngineError objALError = null;
            OMInterface objOMInterface = null;
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string str_Xml = null;
            StringBuilder sbUpdateXml = null;
            StringDictionary objParams;

            sbUpdateXml = new StringBuilder(50);
            sbUpdateXml.Append(@"<PROCESSREVIEWDETAILS MODIFIED='TRUE'>
                        <REVIEWFILEID>" + ObjectID + @"</REVIEWFILEID>
                        <WEBDAVLOCATION>" + tempStr_WDLocation + @"</WEBDAVLOCATION>
                        <FILESYSTEM>
                            <FILE Operation='CREATE'>
                                <FIELDNAME>CONSOLIDATEDFILE</FIELDNAME>
                                <NAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) + @"</NAME>
                                <DISPLAYNAME>" + ALCommon.TrimAndReplaceSpecialChars(DestFileName) + @"</DISPLAYNAME>
                                <PATH>" + ALCommon.TrimAndReplaceSpecialChars(DestinationFilePath) + @"</PATH>
                                <FILESIZE>" + str_FileSize + @"</FILESIZE>
                            </FILE>
                        </FILESYSTEM>
                    </PROCESSREVIEWDETAILS>");

            objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
            objOperationQueue = new OperationQueue(false);
            // The review details are updated as a FACET, whereas the single-file path updates an
            // ENTITY. Both use UPDATEDATA with the same INPUTXML parameter.
            objOperation = new Operation("FACET", "UPDATEDATA");
            objOperation.AddParameter("INPUTXML", sbUpdateXml.ToString());
            objOperationQueue.AddOperation(objOperation);

            str_Xml = objOperationQueue.Xml;
            result = objOMInterface.Execute(ref str_Xml);

            // A non-null Execute result is wrapped with the review file id and input XML and
            // returned as error XML.
            if (result != null)
            {
                objParams = new StringDictionary();
                objParams.Add("REVIEWFILEID", ObjectID);
                objParams.Add("INPUTXML", sbUpdateXml.ToString());
                objParams.Add("MOREINFO", "Error while storing consolidated file in Database for Multi File Approval.");
                objALError = new ALEngineError();
                objALError.AppendError("PROCESSREVIEWDETAILS_MODIFICATION_FAILED", this.GetType().ToString(),
                                        "StoreMediaConsolidatedDocument_MultiFile()", null, objParams,
                                         null, result);
                result = objALError.ErrorCollectionXML;
            }
            return result;
        }

        /// <summary>
        /// Produces the consolidated PDF for a topic and reports through its ref parameters.
        /// DestinationFilePath is rewritten to the file to store, and PostAdded tells whether posts
        /// were merged. Steps: search the topic with its post attachments, merge every post file's
        /// annotations and comments, and pick a source PDF. The source is a PDF rendered from the
        /// image, an annotation-stripped copy of an already consolidated PDF, or the original.
        /// Stamp the annotations onto it at the destination, then append the post trailer. Returns
        /// null on success, or error collection XML.
        /// </summary>
        public string GetMediaConsolidatedDocument(string DiscussionId, XPathNavigator xpNav_File, string MediaType, ref string DestinationFilePath, ref bool PostAdded)
        {
            string result = null;
            string str_OutputXml = null;
            StringBuilder sbInputXml = null;
            OMInterface objOMInterface = null;
            XPathDocument xpd = null;
            XPathNavigator nav = null;
            string tempStr_OriginalFilePath = null;
            bool IsImage = false;
            string tempXML = null;
            XPathNodeIterator nodes = null;
            XPathNavigator navPost = null;
            XPathNavigator navTemp = null;
            string tempStr_PostPath = null;
            string tempStr_AllAnnotationsXML = null;
            string tempStr_AllCommentsXML = null;
            string tempStr_NewPDFPath = null;
            string tempStr_TempPDFPath = null;
            ALEngineError objALError = null;
            StringDictionary objParams;

            string tempStr_ConsolidateDocumentPath;

            try
            {
                // The IMAGE check ignores case, so "image" and "Image" both take the image path.
                if (!string.IsNullOrEmpty(MediaType) && MediaType.ToUpper() == "IMAGE")
                    IsImage = true;

                sbInputXml = new StringBuilder();
                sbInputXml.Append("<SEARCH>");
                // The search runs with the caller's session attributes. DiscussionId is inserted
                // below unescaped as the TOPICID filter value.
                sbInputXml.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", this.TenantName, this.CurrentLanguage, this.UserID, this.SessionID);
                sbInputXml.Append(@"<TARGETOBJECT>TOPIC</TARGETOBJECT>
                               <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                               <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                               <TARGETENTITY>
                               <FILTERLIST>
                               <FILTER>
                                <FILTERID>1</FILTERID>
                                <EXPRESSION>TOPICID</EXPRESSION>
                                <OPERATOR>EQUALTO</OPERATOR>");
                sbInputXml.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", DiscussionId.ToString());
                sbInputXml.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>
                               </FILTER>
                               </FILTERLIST>
                               <SELECTLIST>
                                <EXPRESSION><FIELDNAME>TOPICID</FIELDNAME><ALIAS>TOPICID</ALIAS></EXPRESSION>");
                // Topic attachments are requested only for images, because only then is the source
                // file taken from the topic itself instead of xpNav_File.
                if (IsImage)
                    sbInputXml.Append("<EXPRESSION><FIELDNAME FileRequired='YES'>TOPICATTACHMENTS</FIELDNAME><ALIAS>TOPICATTACHMENTS</ALIAS></EXPRESSION>");

                // Every post of the topic is pulled through the TOPICPOST relationship with
                // FileRequired='YES', so each POST node carries the FILESYSTEM path of its
                // attachment.
                sbInputXml.Append(@"</SELECTLIST>
                               <RELATIONSHIP NAME='TOPICPOST'>
                                <SELECTLIST><EXPRESSION><FIELDNAME FileRequired='YES'>POSTATTACHMENTS</FIELDNAME><ALIAS>POSTATTACHMENTS</ALIAS></EXPRESSION>
                                </SELECTLIST>
                               </RELATIONSHIP>
                               </TARGETENTITY>
                               </SEARCH>");

                objOMInterface = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                // The search status stays in result. Processing continues regardless, and any
                // non-null value is reported as an error at the end.
                result = objOMInterface.GetHierarchialData(sbInputXml.ToString(), ref str_OutputXml);
                xpd = new XPathDocument(new StringReader(str_OutputXml));
                nav = xpd.CreateNavigator();
                if (IsImage)
                {
                    // For images the passed-in file navigator is replaced by the topic's own
                    // attachment, so the caller's xpNav_File only matters for non-image media.
                    xpNav_File = nav.SelectSingleNode("TOPICCOLLECTION/TOPIC/FILESYSTEM/BINDER/FILE");
                }
                tempStr_OriginalFilePath = xpNav_File.SelectSingleNode("PATH").Value;
                // Each POST node here is a search row. The annotation data itself lives in the
                // file its PATH points to.
                nodes = nav.Select("TOPICCOLLECTION/TOPIC/TOPICPOST/POST");
                tempXML = null;
                string allPostsXml = "";
                string path = "";
                tempStr_AllAnnotationsXML = "<annotations>";
                tempStr_AllCommentsXML = "<comments>";
                string h = null, w = null;
                XPathDocument tempXpd = null;
                XPathNavigator tempNav = null;

                // With no posts, nothing is generated. The else branch at the end points
                // DestinationFilePath at the original file and PostAdded stays false.
                if (nodes != null && nodes.Count > 0)
                {
                    PostAdded = true;
                    while (nodes.MoveNext())
                    {
                        navPost = nodes.Current;
                        navTemp = navPost.SelectSingleNode("FILESYSTEM/BINDER/FILE/PATH");
                        tempStr_PostPath = null;
                        if (navTemp != null)
                            tempStr_PostPath = navTemp.Value;

                        if (!string.IsNullOrEmpty(tempStr_PostPath))
                        {
                            // Each post attachment is an XML file on disk whose root element is
                            // POST. A post row without a path is skipped entirely.
                            tempXpd = new XPathDocument(new StreamReader(tempStr_PostPath));
                            tempNav = tempXpd.CreateNavigator();
                            tempNav = tempNav.SelectSingleNode("POST");

                            // Width and height come from the first post file that has each
                            // attribute, and later posts cannot change them. They size the image
                            // page and go on the merged POST element.
                            if (string.IsNullOrEmpty(w))
                                w = tempNav.GetAttribute("w", "");
                            if (string.IsNullOrEmpty(h))
                                h = tempNav.GetAttribute("h", "");

                            // The full outer XML of every post is concatenated in order, which
                            // later forms the trailer appended to the PDF.
                            allPostsXml += tempNav.OuterXml;
                            path = tempNav.InnerXml;
                            // The text ALCommon.GetInnerValue returns for the annotations and
                            // comments tags of each post is appended into one combined annotations
                            // element and one combined comments element.
                            tempStr_AllAnnotationsXML += ALCommon.GetInnerValue(ref path, "<annotations>", "</annotations>");
                            tempStr_AllCommentsXML += ALCommon.GetInnerValue(ref path, "<comments>", "</comments>");
                        }
                    }
                    tempStr_AllAnnotationsXML += "</annotations>";
                    tempStr_AllCommentsXML += "</comments>";
                    // Two posts, each holding one area and one comment, merge into a single POST
                    // with w and h attributes, an annotations element holding both areas, and a
                    // comments element holding both comments.
                    tempXML = "<POST w='" + w + "' h='" + h + "'>" + tempStr_AllAnnotationsXML + tempStr_AllCommentsXML + "</POST>";
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(tempXML);

                    // Index 0 always exists because both wrapper elements were written above, even
                    // when every post contributed nothing.
                    XmlNodeList cNodes = xmldoc.GetElementsByTagName("annotations")[0].ChildNodes;
                    XmlNodeList cNodesComments = xmldoc.GetElementsByTagName("comments")[0].ChildNodes;
                    UTF8Encoding encoding = new UTF8Encoding();
                    String annotationText = "";
                    // curveList maps an annotation id to an inner Hashtable that maps an integer
                    // orderIndex to the decoded comment.
                    Hashtable curveList = new Hashtable();

                    tempStr_ConsolidateDocumentPath = tempStr_OriginalFilePath;

                    // Non-image media are stamped straight to the given destination. Images switch
                    // to a ".pdf" name, and the ref parameter is updated so the caller sizes and
                    // stores the PDF.
                    if (!IsImage)
                        tempStr_NewPDFPath = DestinationFilePath;
                    else
                    {
                        // For a destination of "...\1024\photo.png" this yields
                        // "...\1024\photo.pdf".
                        tempStr_NewPDFPath = DestinationFilePath.Substring(0, DestinationFilePath.LastIndexOf(".")) + ".pdf";
                        DestinationFilePath = tempStr_NewPDFPath;
                    }

                    if (IsImage)
                    {

                        // The merged w and h give the image size. With w=800 and h=600 the page is
                        // 805 by 605, and the 2.5 margins on every side leave exactly 800 by 600
                        // for the image.
                        float imageWidth = float.Parse(xmldoc.DocumentElement.Attributes["w"].Value);
                        float imageHeight = float.Parse(xmldoc.DocumentElement.Attributes["h"].Value);

                        iTextSharp.text.Document document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(imageWidth + 5, imageHeight + 5), 2.5f, 2.5f, 2.5f, 2.5f);
                        // The intermediate PDF is named from the session id and topic id in the
                        // temp folder. It is deleted after stamping.
                        tempStr_TempPDFPath = ALCommon.GetTempPath() + this.SessionID + "_" + DiscussionId + "_temp.pdf";
                        try
                        {
                            iTextSharp.text.pdf.PdfWriter.GetInstance(document, new FileStream(tempStr_TempPDFPath, FileMode.Create));

                            document.Open();
                            using (FileStream fsImage = new System.IO.FileStream(tempStr_ConsolidateDocumentPath, System.IO.FileMode.Open))
                            {
                                MemoryStream msJpeg = new MemoryStream();
                                // The image is re-encoded to JPEG in memory before iTextSharp
                                // loads it, so any format System.Drawing can read can be embedded.
                                System.Drawing.Image.FromStream(fsImage).Save(msJpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                                iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(msJpeg.ToArray());
                                gif.BorderWidth = 0.0f;
                                document.Add(gif);
                            }
                        }
                        catch (iTextSharp.text.DocumentException de)
                        {
                            result = de.Message;
                        }
                        catch (IOException ioe)
                        {
                            result = ioe.Message;
                        }
                        catch (Exception ex)
                        {
                            result = ex.Message;
                        }
                        finally
                        {
                            document.Close();
                            tempStr_ConsolidateDocumentPath = tempStr_TempPDFPath;
                        }
                    }
                    else
                    {
                        // For non-image media the original file is checked for the consolidation
                        // trailer. A file produced by an earlier run of this method is not stamped
                        // on top of its old annotations.
                        FileStream fsConsolidation = new System.IO.FileStream(tempStr_OriginalFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        BinaryReader br = null;
                        br = new System.IO.BinaryReader(fsConsolidation);
                        if (IsConsolidatedFile(br))
                        {
                            // An already consolidated source is copied to "<name>_temp.pdf" beside
                            // the original with all annotations removed. That copy becomes the
                            // stamping source, so earlier annotations are replaced rather than
                            // duplicated.
                            tempStr_ConsolidateDocumentPath = tempStr_OriginalFilePath.Substring(0, tempStr_OriginalFilePath.LastIndexOf(".")) + "_temp.pdf";
                            using (FileStream FSsrc = new System.IO.FileStream(tempStr_OriginalFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                            using (FileStream FSdest = new System.IO.FileStream(tempStr_ConsolidateDocumentPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                            {
                                iTextSharp.text.pdf.PdfReader pdfReaderSrc = new iTextSharp.text.pdf.PdfReader(FSsrc);
                                pdfReaderSrc.RemoveAnnotations();
                                iTextSharp.text.pdf.PdfStamper stamp = new iTextSharp.text.pdf.PdfStamper(pdfReaderSrc, FSdest);
                                stamp.Close();
                            }
                        }
                        br.Close();
                    }


                    #region Consolidate Post to PDF

                    // The source PDF is read and stamped into the destination. Closing the stamper
                    // inside the using block writes the finished PDF before the streams are
                    // disposed.
                    using (FileStream FSsrc = new System.IO.FileStream(tempStr_ConsolidateDocumentPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    using (FileStream FSdest = new System.IO.FileStream(tempStr_NewPDFPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                    {

                        iTextSharp.text.pdf.PdfReader pdfReaderSrc = new iTextSharp.text.pdf.PdfReader(FSsrc);
                        iTextSharp.text.pdf.PdfStamper stamp = new iTextSharp.text.pdf.PdfStamper(pdfReaderSrc, FSdest);

                        // Each comment's data attribute is Base64 of UTF-8 JSON. Comments are
                        // grouped by annoId and ordered by orderIndex. Comments with annoId "a1"
                        // and orderIndex 0 and 1 land in curveList["a1"][0] and [1]. A repeated
                        // pair overwrites the earlier comment.
                        foreach (XmlNode node in cNodesComments)
                        {
                            Hashtable comment = null;
                            XmlAttribute temp = node.Attributes["data"];
                            annotationText = encoding.GetString(Convert.FromBase64String(temp.Value));
                            comment = (Hashtable)JSON.JsonDecode(annotationText);
                            if (curveList[comment["annoId"]] == null)
                            {
                                curveList[comment["annoId"]] = new Hashtable();
                            }
                            (curveList[comment["annoId"]] as Hashtable)[Convert.ToInt32(comment["orderIndex"])] = comment;
                        }

                        // Annotations are decoded the same way, and their guid is matched against
                        // the annoId keys collected from the comments.
                        foreach (XmlNode node in cNodes)
                        {

                            Hashtable _anno = null;
                            XmlAttribute temp = node.Attributes["data"];
                            annotationText = encoding.GetString(Convert.FromBase64String(temp.Value));
                            _anno = (Hashtable)JSON.JsonDecode(annotationText);
                            // An annotation with no comments under its guid is not drawn at all.
                            if (curveList[_anno["guid"]] != null)
                            {
                                // The element name picks the drawing routine. Each receives the
                                // decoded annotation, its ordered comments, the stamper and the
                                // reader. Names other than these four are ignored.
                                switch (node.Name)
                                {
                                    case "anchor":
                                        AddAnchorAnnotation(_anno, curveList[_anno["guid"]] as Hashtable, stamp, pdfReaderSrc);
                                        break;
                                    case "area":
                                        AddAreaAnnotation(_anno, curveList[_anno["guid"]] as Hashtable, stamp, pdfReaderSrc);
                                        break;
                                    case "strikeout":
                                        AddStrikeoutAnnotation(_anno, curveList[_anno["guid"]] as Hashtable, stamp, pdfReaderSrc);
                                        break;
                                    case "highlight":
                                        AddHighlightAnnotation(_anno, curveList[_anno["guid"]] as Hashtable, stamp, pdfReaderSrc);
                                        break;
                                }
                            }
                        }
                        stamp.Close();

                    }


                    #endregion

                    //Delete the temp media consolidated file
                    if (!string.IsNullOrEmpty(tempStr_TempPDFPath) && File.Exists(tempStr_TempPDFPath))
                        File.Delete(tempStr_TempPDFPath);

                    // The trailer is appended after the PDF bytes. For allPostsXml "<POST/>" the
                    // text "$ALSEP$<POST/>$ALSEP$" has 21 characters, so
                    // "$ALSEP$<POST/>$ALSEP$21$ALSEP$" is written. The count is in characters of
                    // the text before it, not in bytes.
                    FileStream fs = new FileStream(tempStr_NewPDFPath, FileMode.Append, FileAccess.Write);
                    BinaryWriter postWriter = new BinaryWriter(fs);
                    tempStr_PostPath = "$ALSEP$" + allPostsXml + "$ALSEP$";
                    tempStr_PostPath = tempStr_PostPath + tempStr_PostPath.Length.ToString() + "$ALSEP$";
                    // BinaryWriter.Write(string) writes a length prefix and then UTF-8 bytes, so
                    // the file still ends with the marker IsConsolidatedFile looks for.
                    postWriter.Write(tempStr_PostPath);
                    if (postWriter != null)
                    {
                        postWriter.Close();
                        postWriter = null;
                    }
                }
                else
                    DestinationFilePath = tempStr_OriginalFilePath;
            }
            catch (Exception objEx)
            {
                result = objEx.Message;
            }
            // Any recorded failure, whether from the search, the image rendering or an exception,
            // is wrapped with the topic id into error collection XML. Otherwise null is returned.
            if (result != null)
            {
                objParams = new StringDictionary();
                objParams.Add("TOPICID", DiscussionId);
                objParams.Add("MOREINFO", "Error occurd while creating the consolidated document for Media file.");
                objALError = new ALEngineError();
                objALError.AppendError("CONSOLIDATION_DOCUMENT_GENERATION_FAILED", this.GetType().ToString(),
                                        "GetMediaConsolidatedDocument()", null, objParams,
                                        null, result);
                result = objALError.ErrorCollectionXML;
            }
            return result;
        }

        /// <summary>
        /// Reports whether the stream's last seven bytes, decoded as UTF-8, equal the marker that
        /// ends every trailer written by GetMediaConsolidatedDocument. It moves the stream position
        /// to the end and does not restore it. A stream shorter than seven bytes cannot be sought
        /// this far back, and Seek throws.
        /// </summary>
        private bool IsConsolidatedFile(BinaryReader binaryReader)
        {
            //Check if the file is consolidated - bool to be returned
            //Postfix all the consolidated media files with the text "$ALSEP$XML$ALSEP$500$ALSEP$," while storing consolidated media files. 7 bytes be read in the end of the file

            string expectedAppendText = "$ALSEP$";
            int inputByteLength = 7; //Number of bytes to read in the end of the file
            // Seek already moves the stream and returns the new position, so the assignment sets
            // the same value again.
            binaryReader.BaseStream.Position = binaryReader.BaseStream.Seek(-inputByteLength, SeekOrigin.End);
            byte[] bBuffer = new byte[inputByteLength];
            bBuffer = binaryReader.ReadBytes(inputByteLength);
            // A plain PDF ending in "%%EOF" with a newline decodes to a different string and
            // yields false.
            string str = System.Text.Encoding.UTF8.GetString(bBuffer);

            if (str == expectedAppendText)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns a GRAPHICSINFO fragment for the transition between two activity definitions.
        /// When the process XML has a matching transition with ConnectorGraphicsInfos, that element
        /// is wrapped as-is. Otherwise a two-point connector is built from one of four coordinate
        /// tables, chosen by whether the source is a start activity and whether the target is an
        /// end activity.
        /// </summary>
        public string GenerateGraphicInfoNodeForTransition(XPathNavigator XPDLProcessNavigator, string SA_DefinitionID, string EA_DefinitionID)
        {
            string sbSelectTransitionNode = null;
            XPathNavigator navTransition = null;
            XPathNavigator navGraphicInFo = null;
            XPathNavigator tempNav = null;
            bool IsStartActivity = false;
            bool IsEndActivity = false;
            string sbGraphicInfos = null;
            XPathNavigator navTransNode1;
            XPathNavigator navTransNode2;

            //Get SA--EA
            sbSelectTransitionNode = "//PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID=" + SA_DefinitionID + " and TOACTIVITY/ACTIVITYID=" + EA_DefinitionID + "]";

            navTransition = XPDLProcessNavigator.SelectSingleNode(sbSelectTransitionNode);
            if (navTransition != null)
            {
                //case when there are graph nodes for transition
                navGraphicInFo = navTransition.SelectSingleNode("ConnectorGraphicsInfos");
                if (navGraphicInFo != null)
                    sbGraphicInfos = "<GRAPHICSINFO>" + navGraphicInFo.OuterXml + "</GRAPHICSINFO>";
            }

            // The default path is also taken when the transition exists but has no
            // ConnectorGraphicsInfos child.
            if (navGraphicInFo == null)
            {
                //case when no transition exists with the given definition id's - we need to form the graphics info section
                sbSelectTransitionNode = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + SA_DefinitionID + "]";
                tempNav = XPDLProcessNavigator.SelectSingleNode(sbSelectTransitionNode);
                if (tempNav != null)
                {
                    // The start flag is read only from the source activity and the end flag only
                    // from the target. An activity that is not found leaves its flag false. A
                    // found activity must have the child element, or reading Value fails.
                    navTransNode1 = tempNav.SelectSingleNode("STARTACTIVITY");
                    if (navTransNode1.Value.ToUpper() == "TRUE")
                        IsStartActivity = true;
                }

                sbSelectTransitionNode = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + EA_DefinitionID + "]";
                tempNav = XPDLProcessNavigator.SelectSingleNode(sbSelectTransitionNode);
                if (tempNav != null)
                {
                    navTransNode2 = tempNav.SelectSingleNode("ENDACTIVITY");
                    if (navTransNode2.Value.ToUpper() == "TRUE")
                        IsEndActivity = true;
                }

                sbGraphicInfos = @"<GRAPHICSINFO>
                                                <ConnectorGraphicsInfos>
                                                    <ConnectorGraphicsInfo>";

                // The four branches cover every flag combination. Start to non-end uses
                // SA_IA_Tansition, start to end uses SA_EA_Transition, non-start to non-end uses
                // IA_IA_Tansition, and non-start to end uses IA_EA_Tansition. Each table supplies
                // [0,x] and [0,y] for the first point and [1,x] and [1,y] for the second.
                if (IsStartActivity && !IsEndActivity)
                    sbGraphicInfos += "<Coordinates XCoordinate='" + SA_IA_Tansition[0, 0] + "' YCoordinate='" + SA_IA_Tansition[0, 1] + "'/>\r\n                                           <Coordinates XCoordinate='" + SA_IA_Tansition[1, 0] + "' YCoordinate='" + SA_IA_Tansition[1, 1] + "'/>";
                else if (IsStartActivity && IsEndActivity != false)
                    sbGraphicInfos += "<Coordinates XCoordinate='" + SA_EA_Transition[0, 0] + "' YCoordinate='" + SA_EA_Transition[0, 1] + "'/>\r\n                                           <Coordinates XCoordinate='" + SA_EA_Transition[1, 0] + "' YCoordinate='" + SA_EA_Transition[1, 1] + "'/>";
                else if (!IsStartActivity && !IsEndActivity)
                    sbGraphicInfos += "<Coordinates XCoordinate='" + IA_IA_Tansition[0, 0] + "' YCoordinate='" + IA_IA_Tansition[0, 1] + "'/>\r\n                                           <Coordinates XCoordinate='" + IA_IA_Tansition[1, 0] + "' YCoordinate='" + IA_IA_Tansition[1, 1] + "'/>";
                else if (!IsStartActivity)
                    if (IsEndActivity)
                        sbGraphicInfos += "<Coordinates XCoordinate='" + IA_EA_Tansition[0, 0] + "' YCoordinate='" + IA_EA_Tansition[0, 1] + "'/>\r\n                                           <Coordinates XCoordinate='" + IA_EA_Tansition[1, 0] + "' YCoordinate='" + IA_EA_Tansition[1, 1] + "'/>";

                sbGraphicInfos += @"        </ConnectorGraphicsInfo>
                                            </ConnectorGraphicsInfos>
                                        </GRAPHICSINFO>";
            }
            return sbGraphicInfos;
        }

        /// <summary>
        /// Returns a GRAPHICSINFO fragment for one activity. Existing NodeGraphicsInfos are kept,
        /// and only their missing attributes are filled from the class defaults. Without existing
        /// info, a fixed fragment is built entirely from the defaults. The default width and height
        /// depend on whether the activity is a start, an end or a regular activity.
        /// </summary>
        public string GetActivityGraphicInformationNode(XPathNavigator InputActivityNode, bool IsStartActivity, bool IsEndActivity)
        {
            XPathNavigator graphicInfoNav = null;
            StringBuilder sbGraphicInfos = null;
            string width = null;
            string height = null;
            XmlDocument xmlDoc = null;
            XmlNode graphicInfoNode = null;
            XmlNode nodeInfoNode = null;
            XmlNode coordNode = null;


            sbGraphicInfos = new StringBuilder(30);
            // A start flag wins over an end flag, so an activity passed as both gets the start
            // dimensions.
            if (IsStartActivity)
            {
                width = SA_Width;
                height = SA_Height;
            }
            else
                if (IsEndActivity)
                {
                    width = EA_Width;
                    height = EA_Height;
                }
                else
                {
                    width = ActivityWidth;
                    height = ActivityHeight;
                }

            if (InputActivityNode != null)
                graphicInfoNav = InputActivityNode.SelectSingleNode("NodeGraphicsInfos");
            // A null input node, or a NodeGraphicsInfos element with no children, falls through to
            // the template built from defaults.
            if (graphicInfoNav != null && graphicInfoNav.HasChildren)
            {
                xmlDoc = new XmlDocument();
                graphicInfoNode = xmlDoc.CreateElement("GRAPHICSINFO");
                // The copied XML is parsed under a detached GRAPHICSINFO element, so it can be
                // edited without touching the input navigator's document.
                graphicInfoNode.InnerXml = graphicInfoNav.OuterXml;
                nodeInfoNode = graphicInfoNode.SelectSingleNode("NodeGraphicsInfos/NodeGraphicsInfo");
                // Attributes already present are kept, and only absent ones are added. A
                // NodeGraphicsInfo with Width but no Height gets just the default height. The
                // element and its Coordinates child must exist, or the casts fail.
                if (nodeInfoNode.Attributes.GetNamedItem("Width", "") == null)
                    ((XmlElement)nodeInfoNode).SetAttribute("Width", width.ToString());
                if (nodeInfoNode.Attributes.GetNamedItem("Height", "") == null)
                    ((XmlElement)nodeInfoNode).SetAttribute("Height", height.ToString());
                coordNode = nodeInfoNode.SelectSingleNode("Coordinates");
                if (coordNode.Attributes.GetNamedItem("XCoordinate", "") == null)
                    ((XmlElement)coordNode).SetAttribute("XCoordinate", Activity_XCoord.ToString());
                if (coordNode.Attributes.GetNamedItem("YCoordinate", "") == null)
                    ((XmlElement)coordNode).SetAttribute("YCoordinate", Activity_YCoord.ToString());
                sbGraphicInfos.Append(graphicInfoNode.OuterXml);
            }
            else
            {
                // Same structure as the copied branch, filled entirely from the chosen width and
                // height and the default activity coordinates.
                sbGraphicInfos.AppendFormat("<GRAPHICSINFO>\r\n                                                    <NodeGraphicsInfos>\r\n\t                                                    <NodeGraphicsInfo Width='{0}' Height='{1}'>\r\n\t\t                                                    <Coordinates XCoordinate='{2}' YCoordinate='{3}'/>\r\n\t                                                    </NodeGraphicsInfo>\r\n                                                    </NodeGraphicsInfos>\r\n                                                 </GRAPHICSINFO>"
                                                             , width, height, Activity_XCoord, Activity_YCoord);
            }

            return sbGraphicInfos.ToString();
        }

        #endregion
    }
}
