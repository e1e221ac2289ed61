/*
 * Serves remote clients through a FluorineFx remoting endpoint. It stores each discussion's
 * comment set as a comments.xml attachment on a message-board post, and reads those attachments
 * back to build reviewer and comment XML for a discussion. It also cuts images into JPEG tiles and
 * stamps reviewer annotations into a downloadable PDF with iTextSharp. Public methods copy their
 * session, user, tenant and language arguments into instance properties, and every facade built
 * afterwards (Post, FileTransfer, FileFacade, SearchConfiguration, PMFacadeClass, UserFacade) is
 * constructed from those properties, so they must be set before any helper runs. Attachments flow
 * through two GetFile overloads: one finds a named FILE under a post's FILESYSTEM, the other
 * resolves its stored path through FileFacade and downloads it into the tenant download folder
 * with FileTransfer. Many methods report failure as a returned message string rather than an
 * exception.
 */
using System;
using System.Text;
using FluorineFx;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Solutions;
using Welbeza.Solutions.Facade.MessageBoardFacade;
using System.Drawing.Imaging;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Solutions.Facade.UGMFacade;
using Welbeza.Solutions.Facade.PMFacade;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.annotations;
using System.IO;
using Procurios.Public;
using FluorineFx.AMF3;
using System.Drawing;
using Rectangle = iTextSharp.text.Rectangle;
using IOProxy = Welbeza.IOProxy;

namespace QuavoVik
{
    /// <summary>
    /// The FluorineFx RemotingService attribute makes the public methods of this class callable by
    /// AMF remoting clients; private helpers are not exposed.
    /// </summary>
    [RemotingService]
    public class RemoteService
    {
        /// <summary>
        /// Field name of the post binder that holds comments.xml. AddComment writes it into BINDER
        /// and FILE nodes, finds the existing binder by matching FIELDNAME against it, and
        /// GetCommentBackground passes it to GetFile, so all of these must agree.
        /// </summary>
        private const string AttachmentFieldName = "POSTATTACHMENTS";
        /// <summary>
        /// Color code written on every NONREVIEWER element by GetNonReviewerDetailsXML; reviewers
        /// instead get colors from the topic description or from colorList.
        /// </summary>
        private const string DEFAULT_NONREVIEWER_COLOR = "0xFFFF00";

        /// <summary>
        /// Rebuilt by AddComment and GetComment on each call from the current session properties.
        /// </summary>
        private Post obj_PostFacade;
        /// <summary>
        /// Assigned by the id-based GetFile on every download that reaches the facade.
        /// </summary>
        private FileFacade obj_FileFacade;
        /// <summary>
        /// Built by the id-based GetFile; its GetFilePath is read back after the download to form
        /// the returned local path. PrepareFileNode works with a local of the same name instead.
        /// </summary>
        private FileTransfer obj_FileTransfer;

        #region Properties

        /// <summary>
        /// Session context shared by every helper. The public entry points overwrite these four
        /// properties from their arguments, while GetComment takes no such arguments and uses
        /// whatever an earlier call left on this instance.
        /// </summary>
        private string m_SessionID;
        public string SessionID
        {
            get { return m_SessionID; }
            set { m_SessionID = value; }
        }

        private string m_UserID;
        public string UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        private string m_TenantName;
        public string TenantName
        {
            get { return m_TenantName; }
            set { m_TenantName = value; }
        }

        private string m_Language;
        public string Language
        {
            get { return m_Language; }
            set { m_Language = value; }
        }

        /// <summary>
        /// Set by GetDiscussion from its argument and reused there for GetTopic and for the TOPICID
        /// of the description update.
        /// </summary>
        private string m_DiscussionID;
        /// <summary>
        /// Reviewer color palette loaded once by LoadColorList and kept for the life of the
        /// instance. GetDiscussion indexes it by colorCounter, so the configuration must hold more
        /// colors than the highest index reached, or the lookup throws.
        /// </summary>
        private string[] colorList;

        #endregion
        public void SaveThumbnail(string bitmapString)
        {
        }

        /// <summary>
        /// Stores a comment XML document as the comments.xml attachment of a post. With a PostID it
        /// replaces the attachment of that existing post; without one it creates a new post under
        /// DiscussionID and stamps the new post id on the comment root. Returns the post id on
        /// success, the facade error text when the save fails, or a localized exception message, so
        /// the caller receives one string that is either an id or a message.
        /// </summary>
        public string AddComment(ulong DiscussionID, string PostID, string obj_Comment, string sessionId, string language, string tenantName, string userId)
        {

            #region Declaration
            string str_Error = null;
            StringBuilder obj_Description = null;
            StringBuilder sb_Post = null;
            string str_AssetDownloadDirectoryPath = null;
            string str_Post = null;
            XmlDocument xmlDoc_Post = null;
            XmlElement xmlEle_Binder = null;
            string str_InnerXml = null;
            ulong ullongParentPostID = 0;
            XmlDocument xmlDoc_Comment = null;
            IOProxy.Context obj_Context = null;
            StringBuilder sbAdditionalInfo = new StringBuilder(100);
            #endregion

            try
            {
                // The properties must be set before the Post facade and PrepareFileNode's
                // FileTransfer are built, because both read them.
                SessionID = sessionId;
                Language = language;
                TenantName = tenantName;
                UserID = userId;
                
                #region Initialization
                obj_Description = new StringBuilder(100);
                sbAdditionalInfo = new StringBuilder(100);
                obj_PostFacade = new Post(SessionID, UserID, TenantName, Language);
                sb_Post = new StringBuilder();
                #endregion

                #region Generating NodeTree for Post
                // Update path: the post already exists and its attachment binder is edited in
                // place.
                if (!string.IsNullOrEmpty(PostID))
                {
                    // Requests the post together with its attachment binder; the returned XML is
                    // also embedded in the context information assembled below.
                    str_Error = obj_PostFacade.GetPost(ulong.Parse(PostID), "<POST><POSTATTACHMENTS/></POST>", null, ref str_Post);
                    // To populate variables required in Class IOProxy.Context
                    sbAdditionalInfo.Append("<ADDITIONALINFO>\r\n" +
                            "                                                        <APINAME>ALCC_QuavoVik.RemoteService.AddComment()</APINAME>\r\n" +
                            "                                                        <THREADID>" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + "</THREADID>" + str_Post +
                            "</ADDITIONALINFO>");
                    // userId and sessionId are parsed as unsigned numbers here, so non-numeric
                    // strings throw a FormatException that lands in the catch and comes back as
                    // the localized exception text.
                    obj_Context = new IOProxy.Context(System.Convert.ToUInt64(userId), System.Convert.ToUInt64(sessionId), tenantName, "QuavoVik", sbAdditionalInfo.ToString());


                    xmlDoc_Post = new XmlDocument();
                    xmlDoc_Post.LoadXml(str_Post);
                    // Finds the binder whose FIELDNAME equals the attachment field. A post without
                    // that binder yields null, the next line throws, and the catch returns the
                    // localized exception text.
                    xmlEle_Binder = (XmlElement)xmlDoc_Post.SelectSingleNode("POST/FILESYSTEM/BINDER[FIELDNAME='" + AttachmentFieldName + "']");
                    // The binder is marked UPDATE and only its first FILE child DELETE; the new
                    // FILE nodes from PrepareFileNode are then appended beside it, so the saved
                    // post carries both the removal and the replacement.
                    xmlEle_Binder.SetAttribute("Operation", "UPDATE");
                    ((XmlElement)xmlEle_Binder.SelectSingleNode("FILE")).SetAttribute("Operation", "DELETE"); //delete exsiting node

                    // PrepareFileNode writes the comment to a temp folder, uploads it and returns
                    // FILE markup; it also sets str_AssetDownloadDirectoryPath, which the finally
                    // block deletes.
                    str_InnerXml = PrepareFileNode(obj_Comment, ref str_AssetDownloadDirectoryPath);

                    // Appending to InnerXml parses the returned text into child elements of the
                    // binder, so it must be a well-formed XML fragment or an XmlException is
                    // raised.
                    xmlEle_Binder.InnerXml += str_InnerXml;
                    // The whole post document, not just the binder, becomes the UpdatePost input.
                    str_InnerXml = xmlDoc_Post.InnerXml;
                }
                else
                {
                    //Creating a unique id for parent-post element. To be reused to construct comment-post id.
                    ALCommon.GenerateUniqueID(ref ullongParentPostID);

                    // Builds a new POST owned by userId, related to the discussion, with one
                    // binder created in the attachment field. Values are inserted by string
                    // formatting without escaping, so they must not contain markup characters.
                    sb_Post.AppendFormat("<POST>");
                    sb_Post.AppendFormat("<POSTID>{0}</POSTID>", ullongParentPostID.ToString());
                    sb_Post.AppendFormat("<POSTOWNER TYPE='RELATION'>{0}</POSTOWNER>", userId);
                    sb_Post.AppendFormat("<TOPICPOST TYPE='RELATION'>{0}</TOPICPOST>", DiscussionID.ToString());
                    sb_Post.AppendFormat("<FILESYSTEM>");
                    sb_Post.AppendFormat("<BINDER Operation='Create'>");
                    sb_Post.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", AttachmentFieldName);
                    sb_Post.AppendFormat("<NAME>{0}</NAME>", "MESSAGEBOARD_POST_ATTACHMENTS");

                    xmlDoc_Comment = new XmlDocument();
                    // With XmlResolver cleared, loading the client's comment XML resolves no
                    // external entities or DTD references.
                    xmlDoc_Comment.XmlResolver = null;
                    xmlDoc_Comment.LoadXml(obj_Comment);
                    // Stamps the generated post id on the comment root, so the stored comments.xml
                    // carries the id of the post that holds it; for id 7001 the root gains
                    // id='7001'.
                    xmlDoc_Comment.DocumentElement.SetAttribute("id", ullongParentPostID.ToString());
                    obj_Comment = xmlDoc_Comment.InnerXml;
                    xmlDoc_Comment = null;

                    str_InnerXml = PrepareFileNode(obj_Comment, ref str_AssetDownloadDirectoryPath);

                    sb_Post.AppendFormat("{0}", str_InnerXml);

                    sb_Post.AppendFormat("</BINDER>");
                    sb_Post.AppendFormat("</FILESYSTEM>");
                    sb_Post.AppendFormat("</POST>");

                    str_InnerXml = sb_Post.ToString();
                }
                #endregion

                #region Saving the Comment
                // The save call is chosen by the same PostID test as above, so UpdatePost only
                // receives the edited existing post and SavePost only the freshly built one.
                if (!string.IsNullOrEmpty(PostID))
                {
                    str_Error = obj_PostFacade.UpdatePost(ref str_InnerXml);
                }
                else
                {
                    str_Error = obj_PostFacade.SavePost(ref str_InnerXml);
                }
                #endregion

                #region Error Handling/ OutPut Derivation

                // An empty error means success: a new post returns its generated id, an updated
                // post returns the id it was given.
                if (string.IsNullOrEmpty(str_Error))
                {
                    if (string.IsNullOrEmpty(PostID))
                    {
                        PostID = ullongParentPostID.ToString();
                    }
                    return PostID;
                }

                #endregion
            }

            catch (Exception ex)
            {
                // Any exception, including XML parse failures and a missing binder, becomes a
                // localized prefix, a colon and the exception message, returned to the client as
                // the result.
                obj_Description.AppendFormat("{0}: {1}", Localization.GetString("ALErrorResource", TenantName, "EXCEPTION_shared"), ex.Message);
                return obj_Description.ToString();
            }

            finally
            {
                try
                {
                    // Runs on every exit path, including the returns above, so the temp folder
                    // holding comments.xml is removed whether the save succeeded or failed; errors
                    // during removal are swallowed so they cannot replace the method's result.
                    if (Directory.Exists(str_AssetDownloadDirectoryPath))
                    {
                        IOProxy.SASMOMDirectory.DeleteFolder(str_AssetDownloadDirectoryPath, obj_Context);
                    }
                }
                catch { }
            }

            // Reached only when the save returned an error; the facade message is returned
            // unchanged.
            return str_Error;

        }
        /// <summary>
        /// Writes the comment text to comments.xml inside a new uniquely named folder under the
        /// session temp path, uploads it with FileTransfer.SaveFile, and returns FILE markup for
        /// the post binder. DirPath receives the folder so the caller can delete it. Example: temp
        /// path T and id 42 give folder T\42 and file T\42\comments.xml.
        /// </summary>
        private string PrepareFileNode(string obj_Comment, ref string DirPath)
        {

            StringBuilder obj_Path = new StringBuilder(150);
            StringBuilder assetDownloadDirectoryPath = new StringBuilder(150);
            StringBuilder obj_FileCollectionNode = null;
            FileTransfer obj_FileTransfer = null;
            StringBuilder obj_InputParam = null;
            string tempPath = null;

            ulong ullongAssetID = 0;
            int counter = 1;

            // A fresh unique id gives each call its own folder, so two comments saved in one
            // session do not share a comments.xml.
            ALCommon.GenerateUniqueID(ref ullongAssetID);

            tempPath = ALSolutionCommon.GetTempPath(SessionID);
            assetDownloadDirectoryPath.AppendFormat("{0}\\{1}", tempPath.ToString(),
                                                    ullongAssetID);
            // CreateDirectory does nothing if the folder already exists, and creates missing
            // parent folders as needed.
            Directory.CreateDirectory(assetDownloadDirectoryPath.ToString());

            obj_Path.AppendFormat("{0}\\comments.xml", assetDownloadDirectoryPath.ToString());

            // WriteAllText writes UTF-8 without a byte order mark and replaces any file already at
            // that path.
            System.IO.File.WriteAllText(obj_Path.ToString(), obj_Comment);

            obj_FileTransfer = new FileTransfer(SessionID, UserID, TenantName, Language);

            obj_FileCollectionNode = new StringBuilder();
            // Exactly one FILE with Order 1 is produced; PATH points at the local file just
            // written so the upload can read it from there.
            obj_FileCollectionNode.AppendFormat("<FILE Operation='CREATE' Order='{0}'>", counter.ToString());
            obj_FileCollectionNode.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", AttachmentFieldName);
            obj_FileCollectionNode.AppendFormat("<PATH>{0}</PATH>", obj_Path);
            obj_FileCollectionNode.AppendFormat("<NAME>{0}</NAME>", "comments.xml");
            obj_FileCollectionNode.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", "comments.xml");
            obj_FileCollectionNode.AppendFormat("</FILE>");
            
            obj_InputParam = new StringBuilder();
            obj_InputParam.AppendFormat("<FILECOLLECTION>{0}</FILECOLLECTION>",obj_FileCollectionNode.ToString());

            string FileCollectionInnerXML = obj_InputParam.ToString();
            // SaveFile takes the collection by ref; whatever text it leaves in
            // FileCollectionInnerXML is what this method returns once the wrapper is removed.
            obj_FileTransfer.SaveFile(ref FileCollectionInnerXML);

            // Reported to the caller for cleanup in AddComment's finally block.
            DirPath = assetDownloadDirectoryPath.ToString();

            // Stripping the FILECOLLECTION tags leaves bare FILE elements that can sit directly
            // inside a BINDER in either AddComment path.
            FileCollectionInnerXML = FileCollectionInnerXML.Replace("<FILECOLLECTION>", "");
            FileCollectionInnerXML = FileCollectionInnerXML.Replace("</FILECOLLECTION>", "");

            return FileCollectionInnerXML;
        }
        /// <summary>
        /// Returns the raw text of the comments.xml attached to post CommentID. Returns null when
        /// the post request, the attachment lookup or the download fails; exceptions are swallowed.
        /// </summary>
        public string GetComment(ulong DiscussionId, ulong CommentID)
        {
            string strXmlData = null;
            string ErrorMessage = null;
            string Response = null;
            XPathDocument obj_PostDS = null;
            XPathNavigator obj_PostXP = null;
            string strPath = null;
            try
            {
                obj_PostFacade = new Post(SessionID, UserID, TenantName, Language);
                // Empty strings serve as the request templates; the response is parsed below with
                // its POST element as the document's first child.
                ErrorMessage = obj_PostFacade.GetPost(CommentID, "", "", ref Response);
                if (string.IsNullOrEmpty(ErrorMessage))
                {
                    obj_PostDS = new XPathDocument(new StringReader(Response));
                    obj_PostXP = obj_PostDS.CreateNavigator();
                    obj_PostXP.MoveToFirstChild(); // onto POST: GetFile looks for the post's FILESYSTEM below it
                    ErrorMessage = GetFile(obj_PostXP, AttachementType.Comments, out strPath);
                    // GetFile can return null with a path that has no file behind it; File.Exists
                    // also returns false for the empty path left by a failure.
                    if (string.IsNullOrEmpty(ErrorMessage) && File.Exists(strPath))
                    {
                        strXmlData = File.ReadAllText(strPath);
                    }
                }

            }
            catch (Exception ex)
            {
                string issue = ex.Message;

            }

            return strXmlData;
        }

        /// <summary>
        /// Fetches the Background.png attachment of the given object and returns a three-item list:
        /// commentId, then either the HTTP download URL or an error message, then source unchanged.
        /// The first and last items let the client match the reply to its request. Passing false to
        /// GetFile lets an earlier download in the download folder be reused.
        /// </summary>
        public List<string> GetCommentBackground(string Background_SchemaID, string Background_ObjectID, string sessionId, string language, string tenantName, string userId, string source, ulong commentId)
        {
            string str_ErrorMessage = null;
            string str_FilePath = null;
            StringBuilder _Description = null;
            StringBuilder obj_FilePath = null;

            List<string> BackgroundResult = new List<string>();

            SessionID = sessionId;
            Language = language;
            TenantName = tenantName;
            UserID = userId;

            try
            {
                // commentId is added first so it heads the list on every return path, including
                // the error ones.
                BackgroundResult.Add(commentId.ToString());

                obj_FilePath = new StringBuilder(100);
                _Description = new StringBuilder(100);

                str_ErrorMessage = GetFile(Background_ObjectID, AttachmentFieldName,
                                           Background_SchemaID, "Background.png", false,
                                           out str_FilePath);

                // The URL is the tenant HTTP download path plus the part of the local path after
                // its last backslash; D:\dl\55_9_Background.png contributes 55_9_Background.png.
                obj_FilePath.AppendFormat("{0}{1}", ALSolutionCommon.GetHTTPDownloadFilePath(TenantName),
                                           str_FilePath.Substring(str_FilePath.LastIndexOf("\\") + 1));

                // An error from GetFile takes the URL's place in the second slot.
                if (!string.IsNullOrEmpty(str_ErrorMessage))
                {
                    BackgroundResult.Add(str_ErrorMessage.ToString());
                    BackgroundResult.Add(source);
                    return BackgroundResult;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are reported in the same second slot with a localized prefix, keeping
                // the three-item shape.
                _Description.AppendFormat("{0}: {1}", Localization.GetString("ALErrorResource", TenantName, "EXCEPTION_shared"), ex.Message);
                BackgroundResult.Add(_Description.ToString());
                BackgroundResult.Add(source);
                return BackgroundResult;
            }

            BackgroundResult.Add(obj_FilePath.ToString());
            BackgroundResult.Add(source);

            return BackgroundResult;
        }

        /// <summary>
        /// Deletes the posts whose ids are given comma-separated, all in a single DeletePost
        /// request. Returns null on success or when the list is blank, otherwise the facade message
        /// or the exception text.
        /// </summary>
        public string DeleteComment(string str_CommentIDList, string sessionId, string language, string tenantName, string userId)
        {
            #region Variable
            StringBuilder obj_InputParam = null;
            string str_Comment = null;
            string str_ErrorMessage = null;
            String[] arrComments = null;
            Post objPost = null;
            #endregion
            try
            {
                #region Bind Thread level data
                SessionID = sessionId;
                Language = language;
                TenantName = tenantName;
                UserID = userId;
                #endregion

                objPost = new Post(SessionID, UserID, TenantName, Language);
                obj_InputParam = new StringBuilder();
                // A blank or whitespace-only list sends no request and returns null.
                if (str_CommentIDList.Trim().Length > 0)
                {
                    // Ids are used exactly as split, without trimming: '11,12' gives
                    // <POST><POSTID>11</POSTID><POSTID>12</POSTID></POST>, while '11, 12' keeps
                    // the space before 12 inside the second POSTID.
                    arrComments = str_CommentIDList.Split(',');
                    obj_InputParam.AppendFormat("<POST>");
                    foreach (string postID in arrComments)
                    {
                        obj_InputParam.AppendFormat("<POSTID>{0}</POSTID>", postID);
                    }
                    obj_InputParam.AppendFormat("</POST>");
                    str_Comment = obj_InputParam.ToString();
                    str_ErrorMessage = objPost.DeletePost(str_Comment.ToString(), "");
                    if (!string.IsNullOrEmpty(str_ErrorMessage))
                    {
                        return str_ErrorMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                str_ErrorMessage = ex.Message;
            }
            return str_ErrorMessage;
        }
        /// <summary>
        /// Produces a PDF of the discussion's document with the client's annotations and comments
        /// stamped in, saves it under a new unique name in the session download folder, and returns
        /// a FileDownload.aspx URL for it. With IsImage set, an image attachment of the topic is
        /// first placed on a one-page PDF sized to the image. Otherwise the source is the topic's
        /// approval file, or failing that the process file of the workflow named in the topic
        /// title. printDisplayName only supplies the download name.
        /// </summary>
        public string CreatePrintDocument(string annotations, ulong DiscussionId, string sessionId, string language, string tenantName, string themeName, string userId, bool IsImage, string printDisplayName)
        {
            #region Variable
            string str_ErrorMessage = null;
            StringBuilder _InputParam = null;
            SearchConfiguration obj_Search = null;
            string str_Topic = null;
            XPathDocument obj_topicDS = null;
            XPathNavigator obj_topicXP = null;
            XPathNavigator obj_fileXP = null;
            string str_SourceFileName = null;
            string filedisplayname = null;
            string TopicId = null;
            PMFacadeClass obj_PMFacade = null;
            string workFlowProcess = null;
            string str_Process = null;
            string tempFileName = null;
            #endregion
            #region Bind Thread level data
            SessionID = sessionId;
            Language = language;
            TenantName = tenantName;
            UserID = userId;
            #endregion
            // The display name goes through DecodeSpecialCharacters and is then base64-decoded as
            // UTF-8, so it must be valid base64 after the first step; otherwise FromBase64String
            // throws out of this method.
            ALSolutionCommon.DecodeSpecialCharacters(ref printDisplayName);
            UTF8Encoding encoder1 = new UTF8Encoding();
            printDisplayName = encoder1.GetString(Convert.FromBase64String(printDisplayName));
            _InputParam = new StringBuilder();
            // Search request for the single topic whose TOPICID equals DiscussionId. It selects
            // the title, the topic attachments when IsImage is set, and FILEFORAPPROVAL through
            // the TOPIC_REVIEWDETAILS relationship.
            _InputParam.Append("<SEARCH>");
            _InputParam.AppendFormat("<SESSIONINFO TenantName=\"{0}\" Language=\"{1}\" UserID=\"{2}\" SessionID=\"{3}\"/>", TenantName, Language, UserID, SessionID);
            _InputParam.Append("<TARGETOBJECT>TOPIC</TARGETOBJECT>" +
                                    "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                    "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                                    "<TARGETENTITY>" +
                                    "<FILTERLIST>" +
                                    "<FILTER>" +
                                    "<FILTERID>1</FILTERID>" +
                                    "<EXPRESSION>TOPICID</EXPRESSION>" +
                                    "<OPERATOR>EQUALTO</OPERATOR>");
            _InputParam.AppendFormat("<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>", DiscussionId.ToString());
            _InputParam.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                   "</FILTER>" +
                                   "</FILTERLIST>" +
                                   "<SELECTLIST>" +
                                   "<EXPRESSION><FIELDNAME>TOPICTITLE</FIELDNAME><ALIAS>TOPICTITLE</ALIAS></EXPRESSION>");
            if (IsImage)
            {
                _InputParam.Append("<EXPRESSION><FIELDNAME>TOPICATTACHMENTS</FIELDNAME><ALIAS>TOPICATTACHMENTS</ALIAS></EXPRESSION>");
            }
            _InputParam.Append("</SELECTLIST>" +
                                   "<RELATIONSHIP NAME='TOPIC_REVIEWDETAILS'>" +
                                   "<SELECTLIST><EXPRESSION><FIELDNAME>FILEFORAPPROVAL</FIELDNAME><ALIAS>FILEFORAPPROVAL</ALIAS></EXPRESSION>" +
                                   "</SELECTLIST>" +
                                   "</RELATIONSHIP>" +
                                   "</TARGETENTITY>" +
                                   "</SEARCH>");

            obj_Search = new SearchConfiguration(SessionID, UserID, TenantName, Language);
            str_ErrorMessage = obj_Search.GetHierarchialData(_InputParam.ToString(), ref str_Topic);
            if (string.IsNullOrEmpty(str_ErrorMessage))
            {
                obj_topicDS = new XPathDocument(new StringReader(str_Topic));
                obj_topicXP = obj_topicDS.CreateNavigator();
                // Image mode takes the first FILE of any topic binder; document mode takes the
                // approval file of the review details.
                if (IsImage)
                {
                    obj_fileXP = obj_topicXP.SelectSingleNode("TOPICCOLLECTION/TOPIC/FILESYSTEM/BINDER/FILE");
                }
                else
                {
                    obj_fileXP = obj_topicXP.SelectSingleNode("TOPICCOLLECTION/TOPIC/TOPIC_REVIEWDETAILS/PROCESSREVIEWDETAILS/FILESYSTEM/FILE[FIELDNAME='FILEFORAPPROVAL']");
                    // Fallback when there is no approval file but there is a title: the title is
                    // split on underscores and its second part is the workflow process id, so
                    // 'Review_812' gives '812'. A title without an underscore makes arr[1] throw
                    // out of the method.
                    if (obj_fileXP == null && obj_topicXP.SelectSingleNode("TOPICCOLLECTION/TOPIC/TOPICTITLE") != null)
                    {
                        filedisplayname = obj_topicXP.SelectSingleNode("TOPICCOLLECTION/TOPIC/TOPICTITLE").Value;
                        if (!string.IsNullOrEmpty(filedisplayname))
                        {
                            System.String[] arr = filedisplayname.Split(new System.String[] { "_" }, StringSplitOptions.None);
                            TopicId = arr[1];
                            workFlowProcess = "<WORKFLOWPROCESS><PROCESSFILE/></WORKFLOWPROCESS>";
                            obj_PMFacade = new PMFacadeClass(SessionID, UserID, TenantName, Language);
                            // Only the PROCESSFILE field is requested, and that FILE becomes the
                            // source.
                            str_ErrorMessage = obj_PMFacade.GetProcess(TopicId, null, workFlowProcess, ref str_Process);
                            if (string.IsNullOrEmpty(str_ErrorMessage))
                            {
                                obj_topicDS = new XPathDocument(new StringReader(str_Process));
                                obj_topicXP = obj_topicDS.CreateNavigator();
                                obj_fileXP = obj_topicXP.SelectSingleNode("WORKFLOWPROCESS/FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");
                            }
                        }
                    }
                }
            }
            // Runs even if the search failed. With no file node, GetSourceFile returns with an
            // empty path, and opening that path below throws out of this method.
            str_ErrorMessage = GetSourceFile(obj_fileXP, out str_SourceFileName);
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            // annotations must contain an 'annotations' element and a 'comments' element, and in
            // image mode a root with numeric w and h attributes. The first element of each tag is
            // used and its children iterated; a document missing either element throws here.
            xmldoc.LoadXml(annotations);
            XmlNodeList astList = xmldoc.GetElementsByTagName("annotations")[0].ChildNodes;
            XmlNodeList commentList = xmldoc.GetElementsByTagName("comments")[0].ChildNodes;
            UTF8Encoding encoder = new UTF8Encoding();
            String tempString = "";
            // Maps each annotation id to a table of that annotation's comment records keyed by
            // integer order index.
            Hashtable commentHashTable = new Hashtable();
            string inFileName = str_SourceFileName;
            ulong fileId = 0;
            // One unique id names both the local file and its HTTP URL, so the returned link
            // points at the PDF written below.
            ALCommon.GenerateUniqueID(ref fileId);
            string outFileName = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + fileId.ToString() + ".pdf";
            string outhttpFileName = ALSolutionCommon.GetHTTPDownloadFilePath(TenantName, SessionID) + fileId.ToString() + ".pdf";
            if (IsImage)
            {
                float imageWidth = float.Parse(xmldoc.DocumentElement.Attributes["w"].Value);
                float imageHeight = float.Parse(xmldoc.DocumentElement.Attributes["h"].Value);
                // The page is the image size plus 5 points with 2.5-point margins on every side,
                // so the image fills the content area exactly: an 800x600 image gives an 805x605
                // page.
                iTextSharp.text.Document document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(imageWidth + 5, imageHeight + 5), 2.5f, 2.5f, 2.5f, 2.5f);
                // fileId is regenerated for the intermediate file; outFileName was already built
                // from the previous value and does not change.
                ALCommon.GenerateUniqueID(ref fileId);
                tempFileName = ALSolutionCommon.GetDownloadFilePath(TenantName, SessionID) + fileId.ToString() + "_temp.pdf";
                try
                {
                    iTextSharp.text.pdf.PdfWriter.GetInstance(document,
                      new FileStream(tempFileName, FileMode.Create)
                    );
                    document.Open();
                    using (FileStream imageStream = new FileStream(inFileName, FileMode.Open))
                    {
                        // The whole image file is read into memory and handed to iTextSharp, which
                        // detects the image format from the bytes.
                        iTextSharp.text.Image itsImage = iTextSharp.text.Image.GetInstance(new BinaryReader(imageStream).ReadBytes((int)imageStream.Length));
                        itsImage.BorderWidth = 0;
                        document.Add(itsImage);
                    }
                }
                catch (iTextSharp.text.DocumentException de)
                {
                    // Exceptions while building the image page are caught and discarded; the
                    // finally still closes the document and switches the input to the intermediate
                    // file.
                    de.ToString();
                }
                catch (System.IO.IOException ioe)
                {
                    ioe.ToString();
                }
                catch (Exception e)
                {
                    e.ToString();
                }
                finally
                {
                    document.Close();
                    // From here on the stamping input is the intermediate image PDF.
                    inFileName = tempFileName;
                }
            }
            else
            {
                // Document mode: the last seven bytes of the source decide whether its existing
                // annotations must be stripped first.
                FileStream fileStream = new FileStream(str_SourceFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                BinaryReader binaryReader = null;
                binaryReader = new BinaryReader(fileStream);
                bool isConsolidated;
                try
                {
                    isConsolidated = IsConsolidatedFile(binaryReader);
                }
                finally
                {
                    binaryReader.Close();
                }

                // A consolidated source is copied, with all existing annotations removed, to a
                // file beside it ending in _temp.pdf, which becomes the stamping input;
                // C:\dl\x.pdf gives C:\dl\x_temp.pdf. A source path without a dot makes the
                // Substring throw.
                if (isConsolidated)
                {
                    inFileName = str_SourceFileName.Substring(0, str_SourceFileName.LastIndexOf(".")) + "_temp.pdf";
                    using (FileStream fs = new FileStream(str_SourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (FileStream outFs = new FileStream(inFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            PdfReader reader = new PdfReader(fs);
                            reader.RemoveAnnotations();
                            PdfStamper stamper = new PdfStamper(reader, outFs);
                            stamper.Close();
                        }
                    }
                }
            }
            // Stamps the annotations onto a copy of inFileName written to outFileName; the stamper
            // is closed inside both using blocks, before the streams are disposed.
            using (FileStream in1Fs = new FileStream(inFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream outfsFs = new FileStream(outFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    PdfReader reader = new PdfReader(in1Fs);
                    PdfStamper stamper = new PdfStamper(reader, outfsFs);
                    
                    ///processing comments in advance
                    foreach (XmlNode comment in commentList)
                    {
                        // Each comment element carries base64 UTF-8 JSON in its data attribute and
                        // is filed under its annoId and then its orderIndex, so a later record
                        // with the same pair replaces an earlier one. Grouping every comment first
                        // lets each annotation find its whole thread regardless of element order.
                        Hashtable comments = null;
                        XmlAttribute attr = null;
                        string XmlString = null;
                        attr = comment.Attributes["data"];
                        XmlString = encoder.GetString(Convert.FromBase64String(attr.Value));
                        comments = (Procurios.Public.JSON.JsonDecode(XmlString)) as Hashtable;
                        // Keys are whatever the JSON decoder produced for annoId, and annotations
                        // look them up by their guid value, so both must decode to equal values of
                        // the same type.
                        if (commentHashTable[comments["annoId"]] == null)
                        {
                            commentHashTable[comments["annoId"]] = new Hashtable();
                        }
                        ((Hashtable)commentHashTable[comments["annoId"]])[Convert.ToInt32(comments["orderIndex"])] = comments;
                    }
                    //end comments processing
                    foreach (XmlNode annotation in astList)
                    {
                        // Only anchor, area, strikeout and highlight elements are handled; other
                        // names are skipped. Each passes its decoded JSON and the comment table
                        // whose annoId equals its guid; a missing table reaches the Add method as
                        // null.
                        Hashtable anchor = null;
                        if (annotation.Name == "anchor")
                        {
                            XmlAttribute attr = annotation.Attributes["data"];
                            tempString = encoder.GetString(Convert.FromBase64String(attr.Value));
                            anchor = (Procurios.Public.JSON.JsonDecode(tempString)) as Hashtable;
                            AddAnchorAnnotation(anchor, commentHashTable[anchor["guid"]] as Hashtable, stamper, reader);
                        }
                        if (annotation.Name == "area")
                        {
                            XmlAttribute attr = annotation.Attributes["data"];
                            tempString = encoder.GetString(Convert.FromBase64String(attr.Value));
                            anchor = (Procurios.Public.JSON.JsonDecode(tempString)) as Hashtable;
                            AddAreaAnnotation(anchor, commentHashTable[anchor["guid"]] as Hashtable, stamper, reader);
                        }
                        if (annotation.Name == "strikeout")
                        {
                            XmlAttribute attr = annotation.Attributes["data"];
                            tempString = encoder.GetString(Convert.FromBase64String(attr.Value));
                            anchor = (Procurios.Public.JSON.JsonDecode(tempString)) as Hashtable;
                            AddStrikeoutAnnotation(anchor, commentHashTable[anchor["guid"]] as Hashtable, stamper, reader);
                        }
                        if (annotation.Name == "highlight")
                        {
                            XmlAttribute attr = annotation.Attributes["data"];
                            tempString = encoder.GetString(Convert.FromBase64String(attr.Value));
                            anchor = (Procurios.Public.JSON.JsonDecode(tempString)) as Hashtable;
                            AddHighlightAnnotation(anchor, commentHashTable[anchor["guid"]] as Hashtable, stamper, reader);
                        }
                    }
                    // Closing the stamper writes the annotated PDF to outFileName.
                    stamper.Close();
                }
            }
            // Removes the intermediate image PDF from the image branch, the only place
            // tempFileName is set.
            if (!string.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
            {
                File.Delete(tempFileName);
            }

            // The download name keeps everything before the last dot and gets .pdf, so
            // 'plan.v2.docx' becomes 'plan.v2.pdf'; a name with no dot makes Substring throw.
            printDisplayName = printDisplayName.Substring(0, printDisplayName.LastIndexOf(".")) + ".pdf";
            return prepareFileDownloadUrl(outhttpFileName, printDisplayName);
        }
        /// <summary>
        /// Reports whether the file's last seven bytes, read as UTF-8, equal the marker string. It
        /// moves the stream position to the end, so the caller must not rely on the position
        /// afterwards. A file shorter than seven bytes makes the seek throw.
        /// </summary>
        private bool IsConsolidatedFile(BinaryReader binaryReader)
        {
            string text = "$ALSEP$";
            // Must equal the marker's length in bytes.
            int byteCount = 7;
            //set offset 7 bytes from end of file
            binaryReader.BaseStream.Position = binaryReader.BaseStream.Seek(-byteCount, SeekOrigin.End);
            //read last seven bytes
            byte[] trailingBytes = new byte[byteCount];
            trailingBytes = binaryReader.ReadBytes(byteCount);
            string trailingString = System.Text.Encoding.UTF8.GetString(trailingBytes);

            return trailingString == text;
        }

        /// <summary>
        /// Builds a tenant-relative FileDownload.aspx address carrying the session context, the
        /// file's HTTP path and its download name, then passes it through
        /// EncodeURLForResponseRedirects, whose output is returned. Values go into the query as
        /// given, so tenant t1 yields an address starting
        /// /t1/Common/ASPX/FileDownload.aspx?TenantName=t1.
        /// </summary>
        private string prepareFileDownloadUrl(string FilePath, string DownloadFileName)
        {
            #region Variables

            StringBuilder sbDownloadFileRedirectionPath = new StringBuilder(100);

            #endregion
            sbDownloadFileRedirectionPath.AppendFormat("/{0}/Common/ASPX/FileDownload.aspx?", TenantName);
            sbDownloadFileRedirectionPath.AppendFormat("TenantName={0}&Language={1}&UserID={2}&SessionID={3}&FilePresent=Yes&HTTPPath={4}&DownloadFileName={5}",
                                                       TenantName, Language, UserID, SessionID, FilePath, DownloadFileName);

            ALSolutionCommon obj_ALSolutionCommon = new ALSolutionCommon();
            return obj_ALSolutionCommon.EncodeURLForResponseRedirects(sbDownloadFileRedirectionPath.ToString());
        }

        /// <summary>
        /// Converts a client rectangle, whose y grows downward from the page top, into PDF user
        /// space, where y grows upward. It also shifts the result by the lower-left corner of the
        /// crop or media box, taking the larger value per axis. Callers pass Bottom as y plus
        /// height and Top as y. Example: x=100, y=50, width=20, height=10 on a 792-high page with
        /// both boxes at the origin gives left 100, bottom 732, right 120, top 742.
        /// </summary>
        private Rectangle getBounds(PdfStamper stamper, int pageno, float W, float H, Rectangle rect)
        {
            float x1 = rect.Left;
            float y1 = H - rect.Bottom;
            float x2 = rect.Right;
            float y2 = H - rect.Top;
            float cropBoxX = 0f;
            float mediaBoxX = 0f;
            float cropBoxY = 0f;
            float mediaBoxY = 0f;

            if (stamper.Reader.GetBoxSize(pageno, "crop") != null)
            {
                cropBoxX = stamper.Reader.GetBoxSize(pageno, "crop").GetLeft(0);
                cropBoxY = stamper.Reader.GetBoxSize(pageno, "crop").GetBottom(0);
            }

            if (stamper.Reader.GetBoxSize(pageno, "media") != null)
            {
                mediaBoxX = stamper.Reader.GetBoxSize(pageno, "media").GetLeft(0);
                mediaBoxY = stamper.Reader.GetBoxSize(pageno, "media").GetBottom(0);
            }

            // The larger origin per axis wins: a crop box whose left edge is 18 over a media box
            // at 0 adds 18 to both x values.
            float boxX = cropBoxX > mediaBoxX ? cropBoxX : mediaBoxX;
            float boxY = cropBoxY > mediaBoxY ? cropBoxY : mediaBoxY;

            Rectangle rectangle = new Rectangle(boxX + x1, boxY + y1, boxX + x2, boxY + y2);

            return rectangle;
        }

        /// <summary>
        /// Adds every reply of a thread as a Text annotation on the parent's rectangle. Key 0 is
        /// the parent's own comment and is skipped; replies are read at keys 1 to Count-1, so order
        /// indexes must run contiguously from 0. Indexes 0,1,2 add replies 1 and 2, while 0,2 would
        /// look up a missing key 1 and throw.
        /// </summary>
        private void AddComments(PdfAnnotation ann, Rectangle rect, Hashtable comments, PdfStamper stamper, int pageno)
        {
            for (int i = 1; i < comments.Count; i++)
            {
                // The JSON color integer is split into red, green and blue bytes, so 0x3366CC
                // gives 0x33, 0x66 and 0xCC.
                Color color = Color.FromArgb(System.Convert.ToInt32((comments[i] as Hashtable)["color"]));
                PdfAnnotation PCellAnn = new PdfAnnotation(stamper.Writer, rect);
                PCellAnn.Put(PdfName.Subtype, PdfName.Text);
                PCellAnn.Put(PdfName.TYPE, PdfName.Annot);
                PCellAnn.Color = new iTextSharp.text.BaseColor(color);
                PCellAnn.Put(PdfName.T, new PdfString(System.Convert.ToString((comments[i] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
                PCellAnn.Put(PdfName.Contents, new PdfString(System.Convert.ToString((comments[i] as Hashtable)["content"]), PdfObject.TEXT_UNICODE));

                // After 'GMT' is removed, the timestamp must match the fixed pattern: weekday and
                // month abbreviations, day, 24-hour time, offset, year. A null provider means the
                // current culture's names are expected, and any other shape throws.
                string lastModified = System.Convert.ToString((comments[i] as Hashtable)["lastModified"]).Replace("GMT", "");
                PCellAnn.Put(PdfName.M, new PdfDate(DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null)));

                // IRT (in reply to) points each reply at its parent annotation, so PDF viewers
                // show the reply inside the parent's thread.
                PCellAnn.Put(PdfName.Irt, ann.IndirectReference);
                stamper.AddAnnotation(PCellAnn, pageno);
            }
        }

        /// <summary>
        /// Adds an anchor annotation at the mapped rectangle, carrying the first comment's author,
        /// text and time. Its appearance is a shaded ring with a filled circle in the annotation
        /// color, and replies follow through AddComments. o must supply PageNo, x, y, width, height
        /// and color, and comments must hold an entry at key 0.
        /// </summary>
        private void AddAnchorAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            // PageNo is used as the 1-based page number iTextSharp expects; it passes through
            // Int16, so values above 32767 throw an OverflowException.
            int pageno = Convert.ToInt16(o["PageNo"]);
            // Page size from the page dictionary without rotation; its height drives the y flip in
            // getBounds.
            iTextSharp.text.Rectangle pageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));
            float pageWidth = pageSize.Width;
            float pageHeight = pageSize.Height;
            // Built with Bottom = y + height and Top = y, the order getBounds expects for its
            // top-down flip.
            Rectangle PCellRectangle = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle rect = getBounds(stamper, pageno, pageWidth, pageHeight, PCellRectangle);

            stamper.GetOverContent(pageno);

            Color color = Color.FromArgb(System.Convert.ToInt32(o["color"]));

            PdfAnchorAnnotation PCellAnn = new PdfAnchorAnnotation(stamper.Writer);
            PCellAnn.Rectangle = rect;
            PCellAnn.Color = new iTextSharp.text.BaseColor(color);
            PCellAnn.Put(PdfName.T, new PdfString(System.Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
            PCellAnn.Contents = System.Convert.ToString((comments[0] as Hashtable)["content"]);
            PCellAnn.Open = true;
            string lastModified = System.Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
            PCellAnn.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null);

            // Appearance geometry from the client size: width 20 and height 20 give a 22x22
            // template, center (11,11) and radius 10. The radius follows the width only, so a
            // non-square anchor still gets a round mark.
            float cx = float.Parse(o["width"].ToString()) / 2 + 1;
            float cy = float.Parse(o["height"].ToString()) / 2 + 1;
            float radius = float.Parse(o["width"].ToString()) / 2;

            PdfTemplate PCellTemplate = PdfTemplate.CreateTemplate(stamper.Writer, float.Parse(o["width"].ToString()) + 2, float.Parse(o["height"].ToString()) + 2);

            // The outer circle of radius 11 is filled with a radial light-gray-to-white shading
            // between radii 8 and 11; then a circle of radius 10 is filled in the annotation color
            // and stroked white.
            PdfShadingPattern p1 = new PdfShadingPattern(PdfShading.SimpleRadial(stamper.Writer, cx, cy, radius - 2, cx, cy, radius + 1, iTextSharp.text.BaseColor.LightGray, iTextSharp.text.BaseColor.White));
            PCellTemplate.SetShadingFill(p1);
            PCellTemplate.Circle(cx, cy, radius + 1);
            PCellTemplate.Fill();

            PCellTemplate.SetRgbColorStroke(Color.White.R, Color.White.G, Color.White.B);
            PCellTemplate.SetRgbColorFill(color.R, color.G, color.B);
            PCellTemplate.Circle(cx, cy, radius);
            PCellTemplate.FillStroke();

            // The template becomes the annotation's normal appearance, which viewers draw at its
            // rectangle.
            PCellAnn.SetAppearance(PdfAnnotation.AppearanceNormal, PCellTemplate);

            // The parent is added to the page before its replies are created.
            stamper.AddAnnotation(PCellAnn, pageno);
            AddComments(PCellAnn, rect, comments, stamper, pageno);
        }
        /// <summary>
        /// Marks a rectangular region in two ways. A 1-point border in the annotation color is
        /// stroked into the page content itself, so it shows even where annotations are not
        /// displayed. A rectangle annotation carries the first comment's author, text and time, and
        /// replies follow through AddComments.
        /// </summary>
        private void AddAreaAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            int pageno = Convert.ToInt16(o["PageNo"]);
            iTextSharp.text.Rectangle pageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));
            float pageWidth = pageSize.Width;
            float pageHeight = pageSize.Height;
            Rectangle PCellRectangle = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle rect = getBounds(stamper, pageno, pageWidth, pageHeight, PCellRectangle);

            PdfContentByte cb = stamper.GetOverContent(pageno);

            Color color = Color.FromArgb(System.Convert.ToInt32(o["color"]));

            cb.SetRgbColorStroke(color.R, color.G, color.B);
            // cb.Rectangle(rect) draws the borders flagged on rect with its width and color, so
            // all four sides are stroked at width 1.
            rect.Border = Rectangle.RIGHT_BORDER | Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            rect.BorderWidth = 1;
            rect.BorderColor = new iTextSharp.text.BaseColor(color);
            cb.Rectangle(rect);
            cb.Stroke();

            PdfRectAnnotation PCellAnn = new PdfRectAnnotation(stamper.Writer);
            PCellAnn.Rectangle = rect;
            PCellAnn.Color = new iTextSharp.text.BaseColor(color);
            PCellAnn.Put(PdfName.T, new PdfString(System.Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
            PCellAnn.Contents = System.Convert.ToString((comments[0] as Hashtable)["content"]);
            PCellAnn.Open = true;
            string lastModified = System.Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
            PCellAnn.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null);
            stamper.AddAnnotation(PCellAnn, pageno);
            AddComments(PCellAnn, rect, comments, stamper, pageno);
        }
        /// <summary>
        /// Adds one highlight annotation covering each line rectangle in o's 'rectangles' list,
        /// using a bounding rectangle from o's own x, y, width and height. Nothing is added, not
        /// even replies, when the list is missing or empty. The author goes into both Subject and
        /// T, and replies follow through AddComments.
        /// </summary>
        private void AddHighlightAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            int pageno = Convert.ToInt16(o["PageNo"]);
            iTextSharp.text.Rectangle pageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));
            float pageWidth = pageSize.Width;
            float pageHeight = pageSize.Height;
            Rectangle PCellRectangle = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle rect = getBounds(stamper, pageno, pageWidth, pageHeight, PCellRectangle);

            ArrayList rectangles = o["rectangles"] as ArrayList;
            PdfContentByte cb = stamper.GetOverContent(pageno);

            Color color = Color.FromArgb(System.Convert.ToInt32(o["color"]));

            PdfArray array = new PdfArray();
            if (rectangles != null && rectangles.Count > 0)
            {
                PdfHighlightAnnotation PCellAnn = new PdfHighlightAnnotation(stamper.Writer);
                PCellAnn.Rectangle = rect;
                PCellAnn.Subject = Convert.ToString((comments[0] as Hashtable)["authorName"]);
                PCellAnn.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
                PCellAnn.Contents = System.Convert.ToString((comments[0] as Hashtable)["content"]);
                PCellAnn.Open = true;
                PCellAnn.Color = new iTextSharp.text.BaseColor(color);

                // Each line rectangle becomes four corner points in this order: upper-left,
                // upper-right, lower-left, lower-right. With x=100, y=50, width=20, height=10 on a
                // 792-high page at the origin, that gives 100 742, 120 742, 100 732, 120 732.
                foreach (Hashtable rectangle in rectangles)
                {
                    Rectangle tempRect = new Rectangle(float.Parse(rectangle["x"].ToString()), float.Parse(rectangle["y"].ToString()) + float.Parse(rectangle["height"].ToString()), float.Parse(rectangle["x"].ToString()) + float.Parse(rectangle["width"].ToString()), float.Parse(rectangle["y"].ToString()));

                    Rectangle newRect = getBounds(stamper, pageno, pageWidth, pageHeight, tempRect);

                    array.Add(new PdfNumber(newRect.GetLeft(0)));
                    array.Add(new PdfNumber(newRect.GetTop(0)));
                    array.Add(new PdfNumber(newRect.GetRight(0)));
                    array.Add(new PdfNumber(newRect.GetTop(0)));
                    array.Add(new PdfNumber(newRect.GetLeft(0)));
                    array.Add(new PdfNumber(newRect.GetBottom(0)));
                    array.Add(new PdfNumber(newRect.GetRight(0)));
                    array.Add(new PdfNumber(newRect.GetBottom(0)));
                }

                string lastModified = System.Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
                PCellAnn.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null);

                // All line rectangles share one QuadPoints array, so a selection spanning several
                // lines is a single annotation.
                PCellAnn.Put(PdfName.Quadpoints, array);
                stamper.AddAnnotation(PCellAnn, pageno);
                AddComments(PCellAnn, rect, comments, stamper, pageno);
            }
        }
        /// <summary>
        /// Follows the same steps as AddHighlightAnnotation, but with a strikeout annotation. It
        /// emits four corner points per line rectangle, puts the first comment on the annotation
        /// itself and adds later comments as replies. Nothing is added when 'rectangles' is missing
        /// or empty.
        /// </summary>
        private void AddStrikeoutAnnotation(Hashtable o, Hashtable comments, PdfStamper stamper, PdfReader reader)
        {
            int pageno = Convert.ToInt16(o["PageNo"]);
            iTextSharp.text.Rectangle pageSize = PdfReader.GetPageSize(reader.GetPageNRelease(pageno));
            float pageWidth = pageSize.Width;
            float pageHeight = pageSize.Height;
            Rectangle PCellRectangle = new Rectangle(float.Parse(o["x"].ToString()), float.Parse(o["y"].ToString()) + float.Parse(o["height"].ToString()), float.Parse(o["x"].ToString()) + float.Parse(o["width"].ToString()), float.Parse(o["y"].ToString()));

            Rectangle rect = getBounds(stamper, pageno, pageWidth, pageHeight, PCellRectangle);

            ArrayList rectangles = o["rectangles"] as ArrayList;
            PdfContentByte cb = stamper.GetOverContent(pageno);

            Color color = Color.FromArgb(System.Convert.ToInt32(o["color"]));

            PdfArray array = new PdfArray();

            if (rectangles != null && rectangles.Count > 0)
            {
                PdfStrikeoutAnnotation PCellAnn = new PdfStrikeoutAnnotation(stamper.Writer);
                PCellAnn.Rectangle = rect;
                PCellAnn.Subject = Convert.ToString((comments[0] as Hashtable)["authorName"]);
                PCellAnn.Put(PdfName.T, new PdfString(Convert.ToString((comments[0] as Hashtable)["authorName"]), PdfObject.TEXT_UNICODE));
                PCellAnn.Contents = System.Convert.ToString((comments[0] as Hashtable)["content"]);
                PCellAnn.Open = true;
                PCellAnn.Color = new iTextSharp.text.BaseColor(color);

                // Corner order matches the highlight case, so both kinds cover the same area for
                // the same input.
                foreach (Hashtable rectangle in rectangles)
                {
                    Rectangle tempRect = new Rectangle(float.Parse(rectangle["x"].ToString()), float.Parse(rectangle["y"].ToString()) + float.Parse(rectangle["height"].ToString()), float.Parse(rectangle["x"].ToString()) + float.Parse(rectangle["width"].ToString()), float.Parse(rectangle["y"].ToString()));
                    Rectangle newRect = getBounds(stamper, pageno, pageWidth, pageHeight, tempRect);


                    array.Add(new PdfNumber(newRect.GetLeft(0)));
                    array.Add(new PdfNumber(newRect.GetTop(0)));
                    array.Add(new PdfNumber(newRect.GetRight(0)));
                    array.Add(new PdfNumber(newRect.GetTop(0)));
                    array.Add(new PdfNumber(newRect.GetLeft(0)));
                    array.Add(new PdfNumber(newRect.GetBottom(0)));
                    array.Add(new PdfNumber(newRect.GetRight(0)));
                    array.Add(new PdfNumber(newRect.GetBottom(0)));

                }

                string lastModified = System.Convert.ToString((comments[0] as Hashtable)["lastModified"]).Replace("GMT", "");
                PCellAnn.DateTime = DateTime.ParseExact(lastModified, "ddd MMM dd HH:mm:ss zzzz yyyy", null);

                PCellAnn.Put(PdfName.Quadpoints, array);
                stamper.AddAnnotation(PCellAnn, pageno);
                AddComments(PCellAnn, rect, comments, stamper, pageno);
            }
        }

        /// <summary>
        /// Builds the DISCUSSION XML for a topic: the source document's HTTP path and base64
        /// display name, then REVIEWERS with each active workflow contributor's color, then a
        /// POSTLIST of stored comments.xml documents, then, on the first call only, NONREVIEWERS
        /// for post owners outside the reviewer set. When reviewerList is empty on entry, it is
        /// filled with reviewer ids and every post is included. When it is already filled, only
        /// posts owned by listed ids are included. Exceptions are rethrown.
        /// </summary>
        public string GetDiscussion(ulong DiscussionId, string sessionId, string language, string themename, string tenantName, string userId,List<string> reviewerList)
        {
            #region Variable
            Welbeza.Solutions.Facade.MessageBoardFacade.Topic Discussion = null;
            string str_ErrorMessage = null;
            string str_Discussion = null;
            XPathDocument Discussionds = null;
            XPathNavigator Discussionxp = null;
            XPathNodeIterator xpNav_PostIterator = null;
            XPathDocument obj_fileDS = null;
            XPathNavigator xpNav_DocFile = null;
            string strPath = null;
            string tmpSourcePath = null;
            string workFlowProcess = null;
            string tmpProcess = null;
            StringBuilder obj_InputParam = null;
            StringBuilder obj_InputParam2 = null;
            string user = "";
            UserFacade objUserFacade = null;
            string workFlowTemplate = null;
            PMFacadeClass obj_PMFacade = null;
            string TopicId = null;
            string reviewers = null;
            XPathNodeIterator xpNav_UserIterator = null;
            XPathNavigator xpNav_User = null;
            string documentFullname = null;
            string result = null;
            string txtDescription = null;
            string[] txtDesarr = null;
            string userID = null;
            bool noStatusChange = false;
            bool firstTime = false;
            string str_wFile = null;
            UTF8Encoding encoder = null;
            #endregion
            #region Bind Thread level data
            SessionID = sessionId;
            Language = language;
            TenantName = tenantName;
            UserID = userId;
            #endregion
            // An empty reviewerList marks the first call; the list is filled below, and only a
            // filled list restricts which posts are read.
            if (reviewerList.Count == 0)
            {
                firstTime = true;
            }
            try
            {
                m_DiscussionID = DiscussionId.ToString();
                Discussion = new Welbeza.Solutions.Facade.MessageBoardFacade.Topic(SessionID, UserID, TenantName, Language);
                StringBuilder sb_GetDiscussions = new StringBuilder(100);
                // The topic XML supplies the document file, its display name, the title holding
                // the process id, and the description holding stored colors.
                str_ErrorMessage = Discussion.GetTopic(m_DiscussionID, null, null, ref tmpProcess);
                if (string.IsNullOrEmpty(str_ErrorMessage))
                {
                    obj_fileDS = new XPathDocument(new StringReader(tmpProcess));
                    xpNav_DocFile = obj_fileDS.CreateNavigator();
                    // The document is downloaded or a cached copy reused, only so that its local
                    // file name can form the URL.
                    str_ErrorMessage = GetSourceFile(xpNav_DocFile.SelectSingleNode("TOPIC/FILESYSTEM/BINDER/FILE"), out tmpSourcePath);
                    documentFullname = xpNav_DocFile.SelectSingleNode("TOPIC/FILESYSTEM/BINDER/FILE/DISPLAYNAME").Value;
                    ALSolutionCommon.EncodeSpecialCharacters(ref documentFullname);
                    // Encoding the document name from UTF-8 to Base64. We cannot use XML CDATA tag as well, as the Publisher DATA need to be XML compatible in LunchEvent.
                    encoder = new UTF8Encoding();
                    documentFullname = Convert.ToBase64String(encoder.GetBytes(documentFullname));
                    sb_GetDiscussions = new StringBuilder(100);
                    // URL = tenant HTTP download path + URL-encoded file name after the last
                    // backslash of the local path.
                    sb_GetDiscussions.AppendFormat("{0}{1}", ALSolutionCommon.GetHTTPDownloadFilePath(TenantName), System.Web.HttpUtility.UrlEncode(tmpSourcePath.Substring(tmpSourcePath.LastIndexOf("\\") + 1)));
                    txtDescription = xpNav_DocFile.SelectSingleNode("TOPIC/TOPICDESCRIPTION").Value;
                    // Description format: free text, then '$AL$', then entries ' userId:color'
                    // joined by ';'. 'Notes$AL$ 11:c1; 12:c2' splits into 'Notes' and ' 11:c1;
                    // 12:c2'.
                    txtDesarr = txtDescription.Split(new string[] { "$AL$" }, StringSplitOptions.None);
                }
                obj_InputParam = new StringBuilder();
                // Process request for each activity's contributors with id, login and names, plus
                // the process id.
                obj_InputParam.Append("<ASSOCIATION>                                        " +
"<PROCESS_ACTIVITY Type='RELATION'>" +
"<ACTIVITY_CONTRIBUTOR Type='RELATION'>" +
"<USERID/>" +
"<LOGINNAME/>" +
"<FIRSTNAME/>" +
"<LASTNAME/>" +
"</ACTIVITY_CONTRIBUTOR>" +
"</PROCESS_ACTIVITY>" +
"</ASSOCIATION>");
                obj_InputParam2 = new StringBuilder();
                obj_InputParam2.Append("<WORKFLOWPROCESS>" +
"<WORKFLOWPROCESSID/>" +
"</WORKFLOWPROCESS>");
                // As in CreatePrintDocument, the text after the first underscore of the topic
                // title is the process id; without an underscore arr[1] throws and the catch
                // rethrows it.
                workFlowTemplate = xpNav_DocFile.SelectSingleNode("TOPIC/TOPICTITLE").Value;
                if (!string.IsNullOrEmpty(workFlowTemplate))
                {
                    System.String[] arr = workFlowTemplate.Split(new System.String[] { "_" }, StringSplitOptions.None);

                    TopicId = arr[1];
                    obj_PMFacade = new PMFacadeClass(SessionID, UserID, TenantName, Language);
                    str_ErrorMessage = obj_PMFacade.GetProcess(TopicId, obj_InputParam.ToString(), obj_InputParam2.ToString(), ref workFlowProcess);
                }
                objUserFacade = GetUserFacadeObj(themename);
                if (string.IsNullOrEmpty(str_ErrorMessage))
                {
                    obj_fileDS = new XPathDocument(new System.IO.StringReader(workFlowProcess));
                    xpNav_DocFile = obj_fileDS.CreateNavigator();
                    // Selects the USER of each contributor of activities that are neither start
                    // nor end activities and not cancelled. translate upper-cases the text so
                    // 'false' and 'Cancelled' match too. One user under several activities appears
                    // several times and is deduplicated below.
                    xpNav_UserIterator = xpNav_DocFile.Select("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY" +
                                            "[(STARTACTIVITY[translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'FALSE']) " +
                                            "and (ENDACTIVITY[translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') = 'FALSE']) " +
                                            "and (STATUS[translate(text(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ') != 'CANCELLED'])]/ACTIVITY_CONTRIBUTOR/USER");
                    xpNav_User = null;
                    userID = null;
                    int colorCounter = 0;
                    str_wFile = sb_GetDiscussions.ToString();
                    ALSolutionCommon.EncodeSpecialCharacters(ref str_wFile);

                    // Attribute values are single-quoted; the path has been through
                    // EncodeSpecialCharacters and the name is base64.
                    reviewers = "<DISCUSSION path='" + str_wFile + "' displayname='" + documentFullname + "'>";

                    reviewers += "<REVIEWERS>";
                    if (xpNav_UserIterator != null)
                    {
                        string[] userColorArray = null;
                        string user_name = null;
                        Hashtable userColorHT = new Hashtable();

                        string[] activityColorArray = null;
                        bool ColorMissing = false;
                        // Stored colors are loaded with their leading space kept: ' 11:c1; 12:c2'
                        // gives keys ' 11' and ' 12' and user_name '  11,  12,'. colorCounter
                        // starts at the number of stored entries, so new reviewers take palette
                        // colors after them.
                        if (txtDesarr != null && txtDesarr.Length > 1 && !string.IsNullOrEmpty(txtDesarr[1]))
                        {

                            userColorArray = txtDesarr[1].Split(';');

                            colorCounter = userColorArray.Length;

                            foreach (string userColor in userColorArray)
                            {
                                activityColorArray = userColor.Split(':');
                            
                                // Only the first color stored for an id is kept; a repeated id
                                // later in the list is ignored.
                                if (userColorHT[activityColorArray[0]] == null)
                                {
                                    userColorHT.Add(activityColorArray[0], activityColorArray[1]);
                                }

                                user_name += " " + activityColorArray[0] + ",";
                            }
                            // If the stored entry count differs from the number of selected USER
                            // nodes, or a selected user is missing from the stored ids, the stored
                            // list is discarded. txtDesarr[1] restarts as '$AL$', every reviewer
                            // is re-appended below with their known color, and the description is
                            // saved. The node count includes repeats of one user across
                            // activities.
                            if (xpNav_UserIterator.Count != colorCounter)
                            {
                                ColorMissing = true;
                                noStatusChange = true;
                                txtDesarr[1] = "$AL$";
                            }
                            else
                            {
                                // A clone is walked, so the main iterator still starts from the
                                // beginning in the loop below.
                                XPathNodeIterator clone = xpNav_UserIterator.Clone();
                                while (clone.MoveNext())
                                {
                                    userID = clone.Current.SelectSingleNode("USERID").Value;
                                    if (!user_name.Contains(" " + userID))
                                    {
                                        ColorMissing = true;
                                        noStatusChange = true;
                                        txtDesarr[1] = "$AL$";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no stored colors, a fresh color section starts after the
                            // description text.
                            txtDesarr = new string[] { txtDesarr[0], "$AL$" };
                        }

                        while (xpNav_UserIterator.MoveNext())
                        {
                            xpNav_User = xpNav_UserIterator.Current; //getting activities one by one
                            if (xpNav_User != null)
                            {
                                userID = xpNav_User.SelectSingleNode("USERID").Value;
                                // user accumulates ' id,' entries so each reviewer is emitted
                                // once; the leading space and trailing comma keep id 1 from
                                // matching inside ' 12,'.
                                if (user.IndexOf(" " + userID + ",") < 0)
                                {
                                    user += " " + userID + ",";
                                    // A known color is reused, and is re-appended only when the
                                    // stored list is being rebuilt.
                                    if (userColorHT[" " + userID] != null)
                                    {
                                        result = userColorHT[" " + userID].ToString();
                                        if (ColorMissing)
                                        {
                                            txtDesarr[1] += " " + userID + ":" + result + ";"; //Array Concat
                                        }
                                    }
                                    else
                                    {
                                        // An unknown reviewer takes the next palette color and
                                        // records it, which forces the description update. With
                                        // two stored colors and one new reviewer, the new one gets
                                        // colorList[2].
                                        if (!noStatusChange)
                                        {
                                            noStatusChange = true;
                                        }
                                        if (colorList == null)
                                        {
                                            LoadColorList();
                                        }
                                        result = colorList[colorCounter];
                                        txtDesarr[1] += " " + userID + ":" + result + ";";
                                        colorCounter++;
                                    }
                                    // The reviewer's color goes into their REVIEWER element
                                    // together with a profile picture path.
                                    reviewers += GetUserDetailsXML(userID, xpNav_User, result, objUserFacade, "REVIEWER",true); 
                                    // Reviewer ids are recorded in the caller's list only on the
                                    // first call.
                                    if (firstTime)
                                    {
                                        reviewerList.Add(userID);
                                    }
                                }
                            }
                        }
                    }
                    reviewers += "</REVIEWERS>";
                }
                

                // Each post's comments.xml is downloaded afresh (this GetFile overload overwrites)
                // and inlined verbatim, so its content must be markup that is valid inside
                // POSTLIST.
                str_ErrorMessage = Discussion.GetPostList(DiscussionId, ref str_Discussion);
                if (string.IsNullOrEmpty(str_ErrorMessage))
                {
                    Discussionds = new XPathDocument(new StringReader(str_Discussion));
                    Discussionxp = Discussionds.CreateNavigator();
                    xpNav_PostIterator = Discussionxp.Select("TOPICCOLLECTION/TOPIC/TOPICPOST/POST");
                    reviewers += "<POSTLIST>";
                    List<string> nonReviewers = new List<string>();
                    string postUserId = null;
                    foreach (XPathNavigator xpNav_Post in xpNav_PostIterator)
                    {
                        postUserId = xpNav_Post.SelectSingleNode("POSTOWNER/USER/USERID").Value;
                        str_ErrorMessage = GetFile(xpNav_Post, AttachementType.Comments, out strPath);
                        if (string.IsNullOrEmpty(str_ErrorMessage) && File.Exists(strPath))
                        {
                            // First call: every post is included, and owners not in reviewerList
                            // are collected for NONREVIEWERS. Later calls include only posts whose
                            // owner id is in reviewerList.
                            if (firstTime)
                            {
                                reviewers += File.ReadAllText(strPath);
                                if (!reviewerList.Contains(postUserId))
                                {
                                    nonReviewers.Add(postUserId);
                                }
                            }
                            else if (reviewerList.Count > 0 && reviewerList.Contains(postUserId))
                            {
                                reviewers += File.ReadAllText(strPath);
                            }
                        }
                    }
                    reviewers += "</POSTLIST>";
                    // NONREVIEWERS appears only when the first call found posts by non-reviewers,
                    // and comes after POSTLIST.
                    if (nonReviewers.Count>0)
                    {
                        reviewers += GetNonReviewerDetailsXML(nonReviewers,themename,objUserFacade);  
                    }
                    reviewers += "</DISCUSSION>";
                }
                // The trailing ';' of the last entry is cut before saving, so '$AL$ 11:c1; 12:c2;'
                // becomes '$AL$ 11:c1; 12:c2', which the split on ';' reads back without an empty
                // entry. SecurityElement.Escape makes the description safe to embed as element
                // text in the update request.
                if (noStatusChange)
                {
                    txtDesarr[1] = txtDesarr[1].Substring(0, txtDesarr[1].Length - 1);
                    txtDescription = txtDesarr[0] + txtDesarr[1];
                    string txtdesupdate = "<TOPIC><TOPICID>" + m_DiscussionID + "</TOPICID><TOPICDESCRIPTION>" + System.Security.SecurityElement.Escape(txtDescription) + "</TOPICDESCRIPTION></TOPIC>";
                    
                    str_ErrorMessage = Discussion.UpdateTopic(ref txtdesupdate);
                }

            }
            catch (System.Exception ex)
            {
                // Unlike most methods here, failures reach the remoting caller as exceptions
                // rather than a returned message.
                throw ex;

            }

           // Holds the assembled DISCUSSION XML.
           return reviewers;
        }

        /// <summary>
        /// Cuts an image from the tenant download folder into 500x500 JPEG tiles. The result holds
        /// two collections: [width, height, 500, 500], and a list of rows, each a list of AMF3 byte
        /// arrays. Tiles in the last row and column are cropped to what remains, so 1200x700 gives
        /// 3 columns and 2 rows, with the last column 200 wide and the last row 200 high. The
        /// TenantName parameter, not the property, picks the folder.
        /// </summary>
        public ArrayCollection GetImageTiles(string filename, string TenantName)
        {
            string downloadFolder = ALSolutionCommon.GetDownloadFilePath(TenantName);
            string filePath = downloadFolder + filename;
            // filename is rejected when empty or when the combined path resolves outside the
            // download folder, as '..\x.png' does.
            if (string.IsNullOrEmpty(filename) || !IsPathInsideFolder(downloadFolder, filePath))
            {
                throw new ArgumentException("Invalid file name.", "filename");
            }
            ArrayCollection obsgActual = new ArrayCollection();
            ArrayCollection obsrectInfo = new ArrayCollection();
            ArrayCollection obsrectTile = new ArrayCollection();
            obsgActual.Add(obsrectInfo);
            obsgActual.Add(obsrectTile);
            int tileWidth = 500;
            int tileHeight = 500;
            // Backslashes become the platform separator before loading; FromFile keeps the file
            // open until img is disposed at the end of this block.
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(filePath.Replace('\\', Path.DirectorySeparatorChar)))
            {
                int width = img.Width;
                int height = img.Height;
                obsrectInfo.Add(width);
                obsrectInfo.Add(height);
                obsrectInfo.Add(tileWidth);
                obsrectInfo.Add(tileHeight);
                // Integer division plus one always adds a column: width 1000 gives 3 columns, and
                // the third is skipped below because 1000 - 2*500 = 0. Rows behave the same way.
                int cols = width / tileWidth + 1;
                int rows = height / tileHeight + 1;

                for (int i = 0; i < rows; i++)
                {
                    ArrayCollection obsImageTile = new ArrayCollection();
                    for (int j = 0; j < cols; j++)
                    {
                        // Reset for each tile, because the last column or row shrinks these
                        // values.
                        tileWidth = 500;
                        tileHeight = 500;
                        // Keeps the full 500 stride for the source offset after tileWidth has been
                        // shrunk.
                        int tempTileWidth = tileWidth;
                        if (j == cols - 1)
                        {
                            int x = width - (j * tileWidth);
                            if (x <= 0)
                            {
                                continue;
                            }
                            else
                            {
                                tileWidth = x;
                            }

                        }
                        // The same trimming for the last row: height 700 gives a second-row height
                        // of 700 - 500 = 200, and height 1000 skips the third row.
                        if (i == rows - 1)
                        {
                            int y = height - (i * tileHeight);
                            if (y <= 0)
                            {
                                continue;
                            }
                            else
                            {
                                tileHeight = y;
                            }
                        }
                        // Each tile gets a new bitmap of its cropped size.
                        Bitmap croppedRectangle = new Bitmap(tileWidth, tileHeight);
                        // An image without a dpi unit (a JPEG's default) reads 0 dpi: the tile keeps its own
                        if (img.HorizontalResolution > 0 && img.VerticalResolution > 0)
                        {
                            croppedRectangle.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                        }


                        using (Graphics graphics = Graphics.FromImage(croppedRectangle))
                        {
                            // Copies the source region at offset (j*500, i*500) into the tile's
                            // origin; tempTileWidth serves as the stride on both axes, which
                            // matches because tiles are square.
                            System.Drawing.Rectangle rects = new System.Drawing.Rectangle(j * tempTileWidth, i * tempTileWidth, tileWidth, tileHeight);
                            graphics.DrawImage(img, 0, 0, rects, GraphicsUnit.Pixel);
                        }

                        using (System.IO.MemoryStream str = new System.IO.MemoryStream())
                        {


                            // The tile is JPEG-encoded in memory and copied into an AMF3 ByteArray
                            // so FluorineFx sends it as binary data.
                            croppedRectangle.Save(str, ImageFormat.Jpeg);
                            {
                                byte[] b = str.ToArray();
                              FluorineFx.AMF3.ByteArray bytes = new  FluorineFx.AMF3.ByteArray();
                                bytes.WriteBytes(b, 0, b.Length);
                                obsImageTile.Add(bytes);
                            }
                        }
                        // The bitmap is not inside a using block, so it is disposed explicitly
                        // after encoding.
                        croppedRectangle.Dispose();
                    }
                    obsrectTile.Add(obsImageTile);
                }
            }
            return obsgActual;
        }

        /// <summary>
        /// True when path resolves strictly below folder; an empty folder stands for the current
        /// directory. Full paths are compared as a case-insensitive prefix, and the length check
        /// excludes the folder itself. With folder C:\dl\, the path C:\dl\a.png passes, while
        /// C:\dl\..\a.png resolves to C:\a.png and fails.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string root = string.IsNullOrEmpty(folder)
                ? Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar
                : Path.GetFullPath(folder);
            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > root.Length && fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The themed constructor is used only when a theme name is given; a null or empty theme
        /// falls back to the plain constructor.
        /// </summary>
        private UserFacade GetUserFacadeObj(string themename)
        {
            UserFacade objUserFacade = null;
            
            if (!string.IsNullOrEmpty(themename))
             {
                objUserFacade = new UserFacade(SessionID, UserID, TenantName, Language, "", themename);
            }
            else
            {
                objUserFacade = new UserFacade(SessionID, UserID, TenantName, Language);
            }
            return objUserFacade;
        }

        /// <summary>
        /// Joins items with commas and no spaces: ['11','12'] gives '11,12', and an empty list
        /// gives ''.
        /// </summary>
        private string ConvertListToCommaSeperatedString(List<string> lst)
        {
            string result = "";
            foreach (string item in lst)
            {
                result += item + ",";
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = result.Substring(0, result.Length - 1);
            }


            return result;
        }
        /// <summary>
        /// Looks up the names of the given user ids with one USER search whose filter is USERID IN
        /// (ids), so ['11','12'] gives (11,12). It returns a NONREVIEWERS element with one
        /// NONREVIEWER child per user found, all in the fixed non-reviewer color and without
        /// profile pictures. Ids with no matching user are simply absent.
        /// </summary>
        private string GetNonReviewerDetailsXML(List<string> NonReviewerList, string themename, UserFacade userFacadeObj)
        {
            XPathDocument usersDS = null;
            XPathNavigator usersXP = null;
            XPathNodeIterator userIterator;
            XPathNavigator userXp = null;
            string ContributorID = null;
            string strUSERDS = null;
            StringBuilder _DescriptionAPI = null;
            SearchConfiguration obj_Search = new SearchConfiguration(SessionID, UserID, TenantName, Language);

            string usersXML;
            string ErrMsgUSR = "";
            usersXML = "<NONREVIEWERS>";


            _DescriptionAPI = new StringBuilder(100);
            _DescriptionAPI.Append("<SEARCH>" +
                             "                                <SESSIONINFO UserID='" + UserID.ToString() + "' TenantName='" + TenantName + "' Language='" + Language + "' SessionID='" + SessionID + "'/>" +
                             "                                <TARGETOBJECT>USER</TARGETOBJECT>" +
                             "                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                             "                                <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>" +
                             "                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                             "                                <TARGETENTITY>" +
                             "                                    <PRIVILEGENAME>READ</PRIVILEGENAME>" +
                             "	                                                    <SELECTLIST>" +
                             "                                        <EXPRESSION>" +
                             "                                            <FIELDNAME>TOPICID</FIELDNAME>" +
                             "                                            <ALIAS>TOPICID</ALIAS>" +
                             "                                        </EXPRESSION>" +
                             "                                        <EXPRESSION>" +
                             "                                            <FIELDNAME>FIRSTNAME</FIELDNAME>" +
                             "                                            <ALIAS>FIRSTNAME</ALIAS>" +
                             "                                        </EXPRESSION>" +
                             "                                        <EXPRESSION>" +
                             "                                            <FIELDNAME>LASTNAME</FIELDNAME>" +
                             "                                            <ALIAS>LASTNAME</ALIAS>" +
                             "                                        </EXPRESSION>" +
                             "                                        <EXPRESSION>" +
                             "                                            <FIELDNAME>LOGINNAME</FIELDNAME>" +
                             "                                            <ALIAS>LOGINNAME</ALIAS>" +
                             "                                        </EXPRESSION>" +
                             "	                                                    	                                                    	" +
                             "	                                                    	                                                    " +
                             "	                                                    </SELECTLIST>" +
                             "	                                                    <FILTERLIST>" +
                             "		                                                    " +
                             "                                        <FILTER>" +
                             "                                            <FILTERID>1</FILTERID>" +
                             "                                            <EXPRESSION>USERID</EXPRESSION>" +
                             "                                            <OPERATOR>IN</OPERATOR>" +
                             "                                            <EXPRESSIONVALUE>(" + ConvertListToCommaSeperatedString(NonReviewerList) + ")</EXPRESSIONVALUE>" +
                             "                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                             "	                                                    </FILTER>" +
                             "	                                                " +
                             "	                                                    </FILTERLIST>" +
                             "                                </TARGETENTITY>" +
                             "                            </SEARCH>");
            ErrMsgUSR = obj_Search.GetHierarchialData(_DescriptionAPI.ToString(), ref strUSERDS);
            usersDS = new XPathDocument(new StringReader(strUSERDS));
            usersXP = usersDS.CreateNavigator();
            // Each returned USER row is rendered by GetUserDetailsXML without a profile picture.
            userIterator = usersXP.Select("USERCOLLECTION/USER");
            while (userIterator.MoveNext())
            {
                userXp = userIterator.Current;
                ContributorID = userXp.SelectSingleNode("USERID").Value;
                usersXML += GetUserDetailsXML(ContributorID, userXp, DEFAULT_NONREVIEWER_COLOR, userFacadeObj, "NONREVIEWER", false);
            }

            usersXML += "</NONREVIEWERS>";
            return usersXML;
        }
        /// <summary>
        /// Renders one user as a self-closing element named NodeName, with id, display name, an
        /// optional picture path and color, all in single quotes. The display name is first and
        /// last name joined, or whichever is present, else the login name: 'Ana' and '' gives
        /// 'Ana', '' and 'Ray' gives 'Ray'. The row must contain FIRSTNAME and LASTNAME; LOGINNAME
        /// is read only when both are empty.
        /// </summary>
        private string GetUserDetailsXML(string ContributorID, XPathNavigator xpNav_User, string ColorCode, UserFacade userFacadeObj, string NodeName, bool ProfilePictureRequired)
        {
            string userName = xpNav_User.SelectSingleNode("FIRSTNAME").Value;
            string contributorProfilePath;
            if (string.IsNullOrEmpty(userName))
                userName = xpNav_User.SelectSingleNode("LASTNAME").Value;
            else
            {
                string sLast = xpNav_User.SelectSingleNode("LASTNAME").Value;
                if (!string.IsNullOrEmpty(sLast))
                    userName = userName + " " + sLast;
            }
            if (string.IsNullOrEmpty(userName))
            {
                userName = xpNav_User.SelectSingleNode("LOGINNAME").Value;
            }
            if (ProfilePictureRequired)
            {
                // Only callers asking for a picture get a path; it is fetched per user and encoded
                // for the single-quoted attribute.
                contributorProfilePath = userFacadeObj.GetUserProfilePictureThumbnailPath(ContributorID);

                ALSolutionCommon.EncodeSpecialCharacters(ref contributorProfilePath);

                return "<" + NodeName + " id='" + ContributorID + "' name='" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(userName) + "' path='" + contributorProfilePath + "' color='" + ColorCode + "'/>";
            }
            return "<" + NodeName + " id='" + ContributorID + "' name='" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(userName) + "' color='" + ColorCode + "'/>";
        }
        /// <summary>
        /// Fills colorList with the value attribute of each Color under ColorList in the tenant's
        /// ReviewerColorListConfig file, in document order. The array is sized from the node count
        /// before filling. It always returns null; callers read the field instead.
        /// </summary>
        private string LoadColorList()
        {
            XPathDocument configDoc = null;
            XPathNavigator ConfigNavigator = null;
            XPathNavigator ConfigNavigator2 = null;
            XPathNodeIterator ConfigIterator = null;
            int colorcount = 0;
            string fileName = ALSolutionCommon.GetConfigurationXMLPath(TenantName, "Common", "", "ReviewerColorListConfig");
            configDoc = new XPathDocument(fileName);
            ConfigNavigator = configDoc.CreateNavigator();
            ConfigIterator = ConfigNavigator.Select("ColorList/Color");
            colorList = new string[ConfigIterator.Count];
            while (ConfigIterator.MoveNext())
            {
                ConfigNavigator2 = ConfigIterator.Current;
                colorList[colorcount] = ConfigNavigator2.GetAttribute("value", "");
                colorcount++;
            }
            return null;
        }
         /// <summary>
         /// Finds the attachment of the given kind among the FILESYSTEM/BINDER/FILE entries below
         /// the current node by exact NAME text, then downloads it through the id-based overload
         /// with overwrite set, so a fresh copy is fetched every time. The navigator must be on the
         /// owning element, because the path is relative. Returns null on success. A missing
         /// attachment and a download failure give the same localized message; exceptions return
         /// their message.
         /// </summary>
         private string GetFile(XPathNavigator xpNav_Post, AttachementType attachementType, out string str_FilePath)
        {
            #region Variables
            string str_Error = null;
            string str_ObjectID = null;
            string str_FieldName = null;
            string str_SchemaID = null;
            string str_FileName = null;
            XPathNavigator xpNav_Node = null;
            string str_Description = null;
            string str_XPathExpression = null;
            bool blnOverWriteExisitingFile = true;
            str_FilePath = string.Empty;
            StringBuilder obj_FilePath = new StringBuilder(100);
            #endregion

            try
            {
                // Each kind maps to one fixed attachment name: Comments to comments.xml,
                // Background to Background.png, Thumbnail to Thumbnail.png.
                switch (attachementType)
                {
                    case AttachementType.Comments: str_XPathExpression = "FILESYSTEM/BINDER/FILE/NAME[text()='comments.xml']";
                        break;
                    case AttachementType.Background: str_XPathExpression = "FILESYSTEM/BINDER/FILE/NAME[text()='Background.png']";
                        break;
                    case AttachementType.Thumbnail: str_XPathExpression = "FILESYSTEM/BINDER/FILE/NAME[text()='Thumbnail.png']";
                        break;
                }
                xpNav_Node = xpNav_Post.SelectSingleNode(str_XPathExpression);

                #region Parsing post and getting attachment details.
                if (xpNav_Node != null)
                {
                    // Moves from the NAME node up to its FILE, whose children hold the identifiers
                    // read next.
                    xpNav_Node.MoveToParent();
                    str_ObjectID = xpNav_Node.SelectSingleNode("OBJECTID").Value;
                    str_FieldName = xpNav_Node.SelectSingleNode("FIELDNAME").Value;
                    str_SchemaID = xpNav_Node.SelectSingleNode("SCHEMAID").Value;
                    str_FileName = xpNav_Node.SelectSingleNode("NAME").Value;
                }
                    //No Attachment found on Post
                else
                {
                    str_Description = Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");

                    return str_Description;
                }

                #endregion

                #region Executing method for getting the file information from DB.
                str_Error = GetFile(str_ObjectID, str_FieldName, str_SchemaID, str_FileName, blnOverWriteExisitingFile, out str_FilePath);

                // Any non-null error from the download collapses into the localized message.
                if (str_Error != null)
                {
                    str_Description = Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");

                    return str_Description;
                }
                #endregion
            }

            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Resolves an attachment's stored path with FileFacade.GetFile, then downloads it into the
        /// tenant download folder with FileTransfer. It returns the local path in str_FilePath and
        /// null on success. With OverWriteExisitingFile false, an existing copy named
        /// ObjectID_SessionID_FileName is returned without downloading. So is one under the older
        /// name ObjectID_FileName, which is first copied to the new name.
        /// </summary>
        private string GetFile(string str_ObjectID, string str_FieldName, string str_SchemaID, string str_FileName,
                               bool OverWriteExisitingFile, out string str_FilePath)
        {
            #region Variables
            string str_Error = null;
            StringBuilder obj_InputParam = null;
            StringBuilder obj_SourceFilePath = null;
            StringBuilder obj_PostFileDownloadLocation = null;
            StringBuilder obj_FileDownloadPath = null;
            string str_OutputXML = null;
            string str_TmpError = null;
            string str_SourceFilePath = null;
            StringBuilder obj_AssetFilePath = null;
            XPathDocument obj_fileDS = null;
            XPathNavigator obj_fileXP = null;
            str_FilePath = string.Empty;

            #endregion

            obj_InputParam = new StringBuilder(100);
            try
            {
                obj_FileTransfer = new FileTransfer(SessionID, UserID, TenantName, Language);
                obj_SourceFilePath = new StringBuilder(100);
                obj_AssetFilePath = new StringBuilder(100);


                #region Preparing Input Param

                //Called by Preview call in Asset Thumbnail on right pane, hence need to check if file already exists, 
                //before downloading it again from DB. To differentiate from other call to this method which calls 
                //to download the file every-time with different logic, (as the file name will always be Thumbnail.jpg
                obj_AssetFilePath.AppendFormat("{0}_{1}_{2}", str_ObjectID, SessionID, str_FileName);
                // For ObjectID 55, session 9 and Background.png, the cache check tries
                // 55_9_Background.png and then 55_Background.png. When neither exists,
                // obj_AssetFilePath still holds 55_Background.png, so the download below is saved
                // under that name. The next cached call then finds it and copies it to
                // 55_9_Background.png.
                if (OverWriteExisitingFile == false)
                {
                    obj_PostFileDownloadLocation = new StringBuilder(100);
                    obj_PostFileDownloadLocation.AppendFormat("{0}{1}", ALSolutionCommon.GetDownloadFilePath(TenantName), obj_AssetFilePath.ToString());

                    if(File.Exists(obj_PostFileDownloadLocation.ToString()))
                    {
                        str_FilePath = obj_PostFileDownloadLocation.ToString();
                        return null;
                    }

                    //check for old file naming convention i.e. without session-id
                    obj_AssetFilePath.Remove(0, obj_AssetFilePath.Length);
                    obj_PostFileDownloadLocation.Remove(0, obj_PostFileDownloadLocation.Length);

                    obj_AssetFilePath.AppendFormat("{0}_{1}", str_ObjectID, str_FileName);
                    obj_PostFileDownloadLocation.AppendFormat("{0}{1}", ALSolutionCommon.GetDownloadFilePath(TenantName), obj_AssetFilePath.ToString());
                    if (File.Exists(obj_PostFileDownloadLocation.ToString()))
                    {
                        obj_FileDownloadPath = new StringBuilder(100);
                        // copy file to new naming convention for faster response next time
                        obj_FileDownloadPath.AppendFormat("{0}{1}_{2}_{3}", ALSolutionCommon.GetDownloadFilePath(TenantName), str_ObjectID, SessionID, str_FileName);
                        File.Copy(obj_PostFileDownloadLocation.ToString(), obj_FileDownloadPath.ToString());
                        str_FilePath = obj_FileDownloadPath.ToString();
                        return null;
                    }
                }
                //prepare the file collection document
                obj_InputParam.AppendFormat("<FILESYSTEM ObjectID='{0}'>", str_ObjectID);
                obj_InputParam.AppendFormat("<FILE FileRequired='YES'>");
                obj_InputParam.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", str_FieldName);
                obj_InputParam.AppendFormat("<OBJECTID>{0}</OBJECTID>", str_ObjectID);
                obj_InputParam.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", str_SchemaID);


                //Converting "'" and "&" to their equivalent character values, for retrieving the file on file-path. Else filepath is wrong and file is not downloaded to local path.
                ALSolutionCommon.EncodeSpecialCharacters(ref str_FileName);

                obj_InputParam.AppendFormat("<NAME>{0}</NAME>", str_FileName);
                obj_InputParam.AppendFormat("</FILE>");
                obj_InputParam.AppendFormat("</FILESYSTEM>");
                #endregion

                #region Retrieving file
                str_OutputXML = obj_InputParam.ToString();
                obj_FileFacade = new FileFacade(SessionID, UserID, TenantName, Language);
                //getting atachment temp file path
                str_Error = obj_FileFacade.GetFile(ref str_OutputXML);

                // An error from resolving the path becomes the localized message, and no download
                // is attempted.
                if (str_Error != null)
                {
                    str_TmpError = Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");
                    return str_TmpError;
                }

                #region Getting the file source path
                obj_fileDS = new XPathDocument(new StringReader(str_OutputXML));
                obj_fileXP = obj_fileDS.CreateNavigator();
                // PATH in the facade response is the server-side source of the download below.
                str_SourceFilePath = obj_fileXP.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                #endregion

                //backslash need to be replaced with forwardslash to get gdn file path and dn file path
                str_SourceFilePath = ALSolutionCommon.TrimAndReplaceSpecialChars(str_SourceFilePath);
                #endregion
                
                #region Downloading the file from the specified server path
                obj_InputParam = new StringBuilder(100);
                obj_InputParam.AppendFormat("<FILESYSTEM><FILE FileRequired='YES'><SOURCEPATH>{0}</SOURCEPATH></FILE></FILESYSTEM>", str_SourceFilePath);
                // Doubled single quotes in the request are collapsed to one.
                obj_InputParam.Replace("''", "'");

                str_OutputXML = obj_InputParam.ToString();
                // Destination folder and name for the download; GetFilePath is read again below to
                // build the returned path.
                obj_FileTransfer.GetFilePath = ALSolutionCommon.GetDownloadFilePath(TenantName);
                obj_FileTransfer.DownloadFileName = obj_AssetFilePath.ToString();
                str_Error = obj_FileTransfer.GetFile(ref str_OutputXML);
                #endregion

                if (str_Error != null)
                {
                    str_TmpError = Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");
                    return str_TmpError;
                }
                // Set only after a successful download, so every error return leaves str_FilePath
                // empty.
                str_FilePath = obj_FileTransfer.GetFilePath + obj_AssetFilePath.ToString();
            }

            catch (Exception ex)
            {
                return ex.Message;
            }
            #region Returning response

            return str_Error;

            #endregion
        }
        /// <summary>
        /// Appends a FILE element marked Create with the given Order under the binder. It holds the
        /// attachment field name, str_FileName as both display and stored name, and the local PATH.
        /// InnerText escapes markup characters in these values.
        /// </summary>
        private void CreateFileNode(XmlDocument xmlDoc_Post, XmlElement xmlEle_Binder, string str_FileName, string str_FilePath, string str_Order)
        {
            XmlElement xmlEle_File = null;
            XmlElement xmlEle_Attachment = null;
            xmlEle_File = xmlDoc_Post.CreateElement("FILE");
            xmlEle_File.SetAttribute("Operation", "Create");
            xmlEle_File.SetAttribute("Order", str_Order);
            xmlEle_Binder.AppendChild(xmlEle_File);
            xmlEle_Attachment = xmlDoc_Post.CreateElement("FIELDNAME");
            xmlEle_Attachment.InnerText = AttachmentFieldName;
            xmlEle_File.AppendChild(xmlEle_Attachment);
            xmlEle_Attachment = xmlDoc_Post.CreateElement("DISPLAYNAME");
            xmlEle_Attachment.InnerText = str_FileName;
            xmlEle_File.AppendChild(xmlEle_Attachment);
            xmlEle_Attachment = xmlDoc_Post.CreateElement("NAME");
            xmlEle_Attachment.InnerText = str_FileName;
            xmlEle_File.AppendChild(xmlEle_Attachment);
            xmlEle_Attachment = xmlDoc_Post.CreateElement("PATH");
            xmlEle_Attachment.InnerText = str_FilePath;
            xmlEle_File.AppendChild(xmlEle_Attachment);
        }
        /// <summary>
        /// Copies OBJECTID, SCHEMAID and FILEID of the post's comments.xml attachment into the
        /// Background_* properties of obj_Comment. A post without comments.xml leaves obj_Comment
        /// unchanged.
        /// </summary>
        private void SetBackgroundParameters(XPathNavigator xpNav_Post, Comment obj_Comment)
        {
            XPathNavigator xpNav_File = null;
            xpNav_File = xpNav_Post.SelectSingleNode("FILESYSTEM/BINDER/FILE/NAME[text()='comments.xml']");

            if (xpNav_File != null)
            {
                xpNav_File.MoveToParent();
                obj_Comment.Background_ObjectID = xpNav_File.SelectSingleNode("OBJECTID").Value;
                obj_Comment.Background_SchemaID = xpNav_File.SelectSingleNode("SCHEMAID").Value;
                obj_Comment.Background_FileID = xpNav_File.SelectSingleNode("FILEID").Value;
            }
        }
        /// <summary>
        /// Downloads the first FILE of the first TOPIC binder, reusing a cached copy, and returns
        /// the download error or null. The navigator must sit above the TOPIC element. Exceptions
        /// such as a missing node are swallowed, giving a null result with an empty SourcePath.
        /// </summary>
        private string GetApprovalDocument(XPathNavigator xpNav_Topic, out string SourcePath)
        {
            XPathNavigator xpNav_DocFile = null;
            string str_ObjectID = null;
            string str_FieldName = null;
            string str_SchemaID = null;
            string documentName = null;
            string str_ErrorMessage = null;
            SourcePath = string.Empty;
            try
            {
                xpNav_DocFile = xpNav_Topic.SelectSingleNode("TOPIC/FILESYSTEM/BINDER/FILE");
                str_ObjectID = xpNav_DocFile.SelectSingleNode("OBJECTID").Value;
                str_FieldName = xpNav_DocFile.SelectSingleNode("FIELDNAME").Value;
                documentName = xpNav_DocFile.SelectSingleNode("NAME").Value;
                str_SchemaID = xpNav_DocFile.SelectSingleNode("SCHEMAID").Value;
                str_ErrorMessage = GetFile(str_ObjectID, str_FieldName, str_SchemaID, documentName, false, out SourcePath);
            }

            catch (Exception ex)
            {
                string issue = ex.Message;

            }
            return str_ErrorMessage;
        }
        /// <summary>
        /// Reads OBJECTID, FIELDNAME, NAME and SCHEMAID from a FILE node and downloads that file,
        /// reusing a cached copy. A null navigator or a missing child is swallowed, giving a null
        /// result with an empty SourcePath, so callers must check the path as well as the message.
        /// </summary>
        private string GetSourceFile(XPathNavigator xpNav_File, out string SourcePath)
        {
            string str_ObjectID = null;
            string str_FieldName = null;
            string str_SchemaID = null;
            string documentDisplayName = null;
            string str_ErrorMessage = null;
            SourcePath = string.Empty;
            try
            {
                str_ObjectID = xpNav_File.SelectSingleNode("OBJECTID").Value;
                str_FieldName = xpNav_File.SelectSingleNode("FIELDNAME").Value;
                documentDisplayName = xpNav_File.SelectSingleNode("NAME").Value;
                str_SchemaID = xpNav_File.SelectSingleNode("SCHEMAID").Value;
                str_ErrorMessage = GetFile(str_ObjectID, str_FieldName, str_SchemaID, documentDisplayName, false, out SourcePath);
            }
            catch (Exception ex)
            {
                string issue = ex.Message;
            }
            return str_ErrorMessage;
        }

        /// <summary>
        /// Attachment kinds understood by the navigator-based GetFile, each tied to one fixed file
        /// name.
        /// </summary>
        private enum AttachementType
        { 
            Comments =0,
            Thumbnail,
            Background
        };
    }
}
