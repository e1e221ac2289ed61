/*
 * Exposes remote calls that store and load annotated comments as posts on a message-board topic.
 * Each comment becomes a post whose attachment binder holds a serialized comments.xml and a
 * Background.png decoded from base64. Reading finds the attachment in the post XML, downloads it
 * to the tenant download folder and deserializes it. The public methods copy the caller's session,
 * user, tenant and language into instance properties that the facades and private GetFile helpers
 * read, so these must be set first. Failures mostly come back as strings, with null or empty
 * meaning success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using FluorineFx;

using Welbeza.Solutions.Facade.MessageBoardFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Data;
using System.Xml.Serialization;
using System.Threading;

using Welbeza.IOProxy;

namespace QuavoVik
{
    /// <summary>
    /// Marks the class as a remoting service so its public methods can be called from remote
    /// clients.
    /// </summary>
    [RemotingService]
    public class Service
    {
        /// <summary>
        /// Every attachment is saved under this one field name, and GetCommentBackground requests
        /// the background under it as well.
        /// </summary>
        private const string AttachmentFieldName = "POSTATTACHMENTS";

        /// <summary>
        /// Each of these facade fields is given a new instance by every call that uses it, so
        /// nothing carries over between calls except the context properties.
        /// </summary>
        Welbeza.Solutions.Facade.MessageBoardFacade.Post obj_PostFacade;
        Welbeza.Solutions.Facade.CommonFacade.FileFacade obj_FileFacade;
        Welbeza.Solutions.Facade.CommonFacade.FileTransfer obj_FileTransfer;

        #region User Defined Enums

        /// <summary>
        /// Selects which attachment name the XPath overload of GetFile searches for: comments.xml,
        /// Thumbnail.png or Background.png.
        /// </summary>
        enum AttachementType
        {
            Comments,
            Thumbnail,
            Background
        }

        #endregion


        #region Private Members

        /// <summary>
        /// Context handed to every facade constructor. GetComment does not set these, so it runs
        /// with whatever values the last call on this instance left here.
        /// </summary>
        private string m_SessionID;
        private string m_UserID;
        private string m_TenantName;
        private string m_Language;

        #endregion


        #region Properties

        public string SessionID
        {
            get
            {
                return m_SessionID;
            }

            set
            {
                m_SessionID = value;
            }
        }

        public string UserID
        {
            get
            {
                return m_UserID;
            }

            set
            {
                m_UserID = value;
            }
        }

        public string TenantName
        {
            get
            {
                return m_TenantName;
            }

            set
            {
                m_TenantName = value;
            }
        }

        public string Language
        {
            get
            {
                return m_Language;
            }

            set
            {
                m_Language = value;
            }
        }

        #endregion


        #region Methods

        public void SaveThumbnail(String bitmapString)
        {

        }

        /// <summary>
        /// Saves a comment as a new post, or as an update to that post when CommentID is nonzero.
        /// The result list starts with tempid. On success the second entry is the post id, or the
        /// facade's message when its result is not empty. On an exception the localized error is
        /// appended instead, so a caller normally gets two entries.
        /// </summary>
        public List<string> AddComment(Comment obj_Comment, string sessionId, string language, string tenantName, string userId, int tempid)
        {
            string SavePostReturnVal = null;
            StringBuilder commentXMLPath = null;
            StringBuilder strBld_XMLPath = null;
            StringBuilder tempDir = null;
            string m_TempPath = null;
            UInt64 nParentDirectoryId = 0;
            int fileOrder = 1;

            StringBuilder strErrMessage = null;
            StringBuilder xmlForPost = null;
            FileTransfer filetransfer = null;

            StringBuilder strFileCollXml = null;
            StringBuilder strBld_File = null;

            List<string> lstReturnValue = new List<string>();
            // Echoing tempid first ties the reply to the request it answers.
            lstReturnValue.Add(tempid.ToString());

            Context myContext = null;
            StringBuilder sbAdditionalInfo = new StringBuilder(100);
            sbAdditionalInfo = new StringBuilder(100);

            try
            {
                this.SessionID = sessionId;
                this.Language = language;
                this.TenantName = tenantName;
                this.UserID = userId;

                // A generated id names this call's temporary folder under the session temp path,
                // keeping its two files apart from those of other calls.
                Welbeza.ALCommon.GenerateUniqueID(ref nParentDirectoryId);

                tempDir = new StringBuilder(150);
                strBld_XMLPath = new StringBuilder(150);
                strErrMessage = new StringBuilder(100);
                m_TempPath = Welbeza.Solutions.ALSolutionCommon.GetTempPath(this.SessionID);
                obj_PostFacade = new Welbeza.Solutions.Facade.MessageBoardFacade.Post(SessionID, UserID, TenantName, Language);

                xmlForPost = new StringBuilder();
                xmlForPost.AppendFormat("<POST>");

                // A nonzero CommentID targets the existing post through POSTID. Owner and topic
                // relations are added only in the zero case below.
                if (obj_Comment.CommentID > 0)
                {
                    xmlForPost.AppendFormat("<POSTID>{0}</POSTID>", obj_Comment.CommentID.ToString());
                }

                // For a new post the owner is AddedBy, or the current UserID when AddedBy is 0;
                // for example, AddedBy 0 with UserID "17" gives POSTOWNER 17. DiscussionID links
                // the post to its topic.
                if (obj_Comment.CommentID == 0)
                {
                    string CreatedBy = "0";

                    if (obj_Comment.AddedBy != 0)
                    {
                        CreatedBy = obj_Comment.AddedBy.ToString();
                    }
                    else
                    {
                        CreatedBy = this.UserID.ToString();
                    }
                    xmlForPost.AppendFormat("<POSTOWNER TYPE='RELATION'>{0}</POSTOWNER>", CreatedBy);
                    xmlForPost.AppendFormat("<TOPICPOST TYPE='RELATION'>{0}</TOPICPOST>", obj_Comment.DiscussionID.ToString());
                }

                // Both attachments go into one binder under AttachmentFieldName; the two FILE
                // entries are appended below before it is closed.
                xmlForPost.AppendFormat("<FILESYSTEM>");
                xmlForPost.AppendFormat("<BINDER Operation='Create'>");
                xmlForPost.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", AttachmentFieldName);
                xmlForPost.AppendFormat("<NAME>{0}</NAME>", "MESSAGEBOARD_POST_ATTACHMENTS");

                StringWriter swStrBld_Comment = new StringWriter();

                // Only the non-ignored members reach this XML: AddedBy, AddedAt, Thumbnail and the
                // annotations.
                XmlSerializer serializer = new XmlSerializer(typeof(Comment));
                serializer.Serialize(swStrBld_Comment, obj_Comment);

                tempDir.AppendFormat("{0}\\{1}", m_TempPath.ToString(), nParentDirectoryId);
                System.IO.Directory.CreateDirectory(tempDir.ToString());

                strBld_XMLPath.AppendFormat("{0}\\comments.xml", tempDir.ToString());
                // CreateNew throws if the file already exists; such an error lands in the catch
                // and is reported in the result list.
                FileStream fileStream = new FileStream(strBld_XMLPath.ToString(), FileMode.CreateNew);
                UTF8Encoding encoder = new UTF8Encoding();
                // The serialized text is written as UTF-8 bytes; GetBytes emits no byte-order
                // mark.
                byte[] buffer = encoder.GetBytes(swStrBld_Comment.ToString());
                fileStream.Write(buffer, 0, buffer.Length);
                fileStream.Close();

                filetransfer = new Welbeza.Solutions.Facade.CommonFacade.FileTransfer(SessionID, UserID, TenantName, Language);

                strBld_File = new StringBuilder();

                strBld_File.AppendFormat(@"<FILE Operation='CREATE' Order='{0}'>", fileOrder.ToString());
                strBld_File.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", AttachmentFieldName);
                strBld_File.AppendFormat("<PATH>{0}</PATH>", strBld_XMLPath);
                strBld_File.AppendFormat("<NAME>{0}</NAME>", "comments.xml");
                strBld_File.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", "comments.xml");
                strBld_File.AppendFormat("</FILE>");


                strFileCollXml = new StringBuilder();
                strFileCollXml.AppendFormat("<FILECOLLECTION>{0}</FILECOLLECTION>", strBld_File.ToString());

                string xmlForFile = strFileCollXml.ToString();
                // SaveFile receives the collection by ref. The XML it leaves behind, stripped of
                // the FILECOLLECTION wrapper, becomes the FILE entry inside the post's binder.
                filetransfer.SaveFile(ref xmlForFile);

                xmlForFile = xmlForFile.Replace("<FILECOLLECTION>", "");
                xmlForFile = xmlForFile.Replace("</FILECOLLECTION>", "");

                xmlForPost.AppendFormat("{0}", xmlForFile);
                // The background therefore gets Order 2, after the comments file at Order 1.
                fileOrder++;

                // The path builder is reused, so from here on it holds the Background.png path,
                // which is also what the cleanup in finally receives.
                strBld_XMLPath.Remove(0, strBld_XMLPath.Length);
                strBld_XMLPath.AppendFormat("{0}\\Background.png", tempDir.ToString());

                FileStream fileStream2 = new FileStream(strBld_XMLPath.ToString(), FileMode.CreateNew);
                // Background must be valid base64. Null or malformed text throws here, the error
                // goes to the result list and no post is saved, although comments.xml was already
                // passed to SaveFile.
                byte[] buffer2 = Convert.FromBase64String(obj_Comment.Background);
                fileStream2.Write(buffer2, 0, buffer2.Length);
                fileStream2.Close();

                filetransfer = new Welbeza.Solutions.Facade.CommonFacade.FileTransfer(SessionID, UserID, TenantName, Language);

                strBld_File = new StringBuilder();

                strBld_File.AppendFormat(@"<FILE Operation='CREATE' Order='{0}'>", fileOrder.ToString());
                strBld_File.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", AttachmentFieldName);
                strBld_File.AppendFormat("<PATH>{0}</PATH>", strBld_XMLPath);
                strBld_File.AppendFormat("<NAME>{0}</NAME>", "Background.png");
                strBld_File.AppendFormat("<DISPLAYNAME>{0}</DISPLAYNAME>", "Background.png");
                strBld_File.AppendFormat("</FILE>");


                strFileCollXml = new StringBuilder();
                strFileCollXml.AppendFormat("<FILECOLLECTION>{0}</FILECOLLECTION>", strBld_File.ToString());

                string xmlForFile2 = strFileCollXml.ToString();
                filetransfer.SaveFile(ref xmlForFile2);

                xmlForFile2 = xmlForFile2.Replace("<FILECOLLECTION>", "");
                xmlForFile2 = xmlForFile2.Replace("</FILECOLLECTION>", "");

                xmlForPost.AppendFormat("{0}", xmlForFile2);

                xmlForPost.AppendFormat("</BINDER>");
                xmlForPost.AppendFormat("</FILESYSTEM>");
                xmlForPost.AppendFormat("</POST>");

                string xmlForPost2 = xmlForPost.ToString();

                // A nonzero CommentID updates and zero creates. Either call gets the post XML by
                // ref, and an empty result is treated as success.
                SavePostReturnVal = obj_Comment.CommentID > 0 ? obj_PostFacade.UpdatePost(ref xmlForPost2) : obj_PostFacade.SavePost(ref xmlForPost2);

                if (string.IsNullOrEmpty(SavePostReturnVal))
                {

                    XPathDocument xPathDocument = null;
                    // On success POSTID is read from the post XML as the facade left it. If
                    // POST/POSTID is missing, SelectSingleNode returns null and the resulting
                    // exception is caught and reported.
                    xPathDocument = new XPathDocument(new StringReader(xmlForPost2));
                    XPathNavigator xPathNavPostID = xPathDocument.CreateNavigator();

                    lstReturnValue.Add(xPathNavPostID.SelectSingleNode("POST/POSTID").Value);
                }
                else
                {
                    // A non-empty facade result is passed back as the second entry unchanged.
                    lstReturnValue.Add(SavePostReturnVal);
                }

                // Records the API name, thread id and full post XML for the context that the
                // folder cleanup receives.
                sbAdditionalInfo.Append("<ADDITIONALINFO>\r\n" +
                           "                                                        <APINAME>ALCC_QuavoVik.Service.AddComment()</APINAME>\r\n" +
                           "                                                        <THREADID>" + Thread.CurrentThread.ManagedThreadId.ToString() + "</THREADID>" +
                           xmlForPost.ToString() + "</ADDITIONALINFO>");

                // The context exists only when the whole try block succeeded; after an earlier
                // failure the cleanup is given null.
                myContext = new Context(Convert.ToUInt64(userId), Convert.ToUInt64(sessionId), tenantName, "QuavoVik", sbAdditionalInfo.ToString());
            }
            catch (Exception ex)
            {
                strErrMessage.AppendFormat("{0}: {1}", Welbeza.Localization.GetString("ALErrorResource", TenantName, "EXCEPTION_shared"), ex.Message);
                lstReturnValue.Add(strErrMessage.ToString());
            }
            finally
            {

                // Cleanup failures are swallowed so they never replace the result. That includes
                // tempDir still being null when the try failed before it was created.
                try
                {
                    if (System.IO.Directory.Exists(tempDir.ToString()))
                    {
                        Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(strBld_XMLPath.ToString(), myContext);
                    }
                }
                catch { }
            }
            return lstReturnValue;
        }

        /// <summary>
        /// Loads one comment by its post id from the post's comments.xml. Returns null when the
        /// post or file cannot be read and swallows any exception, so null is the only failure
        /// signal.
        /// </summary>
        public Comment GetComment(UInt64 DiscussionId, UInt64 CommentID)
        {
            Comment comment = null;
            string strSavePostRetVal = null;
            string strBld_Post = null;
            string filePath;

            XPathDocument xPathDocPost = null;
            XPathNavigator xPathPost = null;

            try
            {
                obj_PostFacade = new Welbeza.Solutions.Facade.MessageBoardFacade.Post(SessionID, UserID, TenantName, Language);

                // An empty result from GetPost means the post XML in strBld_Post can be parsed.
                strSavePostRetVal = obj_PostFacade.GetPost(CommentID, "", "", ref strBld_Post);

                if (string.IsNullOrEmpty(strSavePostRetVal))
                {
                    xPathDocPost = new XPathDocument(new StringReader(strBld_Post));
                    xPathPost = xPathDocPost.CreateNavigator();
                    xPathPost.MoveToFirstChild(); // onto POST: GetFile looks for the post's FILESYSTEM below it

                    // Downloads comments.xml, overwriting any earlier copy, and yields its local
                    // path.
                    strSavePostRetVal = GetFile(xPathPost, AttachementType.Comments, out filePath);

                    if (string.IsNullOrEmpty(strSavePostRetVal))
                    {
                        if (System.IO.File.Exists(filePath))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Comment));
                            System.IO.TextReader reader = new System.IO.StreamReader(filePath);
                            // Only the serialized members are filled. The ids, names and
                            // background stay at their defaults, unlike comments built by
                            // GetDiscussion.
                            comment = (Comment)serializer.Deserialize(reader);
                            reader.Close();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                string error = err.Message;
            }

            return comment;
        }

        /// <summary>
        /// Fetches a comment's Background.png and returns three entries: commentId, then the
        /// download URL or an error message, then source echoed back unchanged.
        /// </summary>
        public List<string> GetCommentBackground(string Background_SchemaID, string Background_ObjectID,
                                    string sessionId, string language, string tenantName, string userId,
                                    string source, UInt64 commentId)
        {
            string CommentBack_FilePath = null;

            string GetFileRetVal = null;
            StringBuilder BackGroundPath = null;
            StringBuilder errLogs = null;

            List<string> lstBackground = new List<string>();

            this.SessionID = sessionId;
            this.Language = language;
            this.TenantName = tenantName;
            this.UserID = userId;

            try
            {
                lstBackground.Add(commentId.ToString());
                BackGroundPath = new StringBuilder(100);
                errLogs = new StringBuilder(100);
                // Passing false lets GetFile reuse a copy already in the download folder instead
                // of fetching it again.
                GetFileRetVal = GetFile(Background_ObjectID, AttachmentFieldName, Background_SchemaID, "Background.png", false, out CommentBack_FilePath);
                // The URL is the tenant's HTTP download base plus the local file name after the
                // last backslash; "...\\42_7_Background.png" gives the base plus
                // "42_7_Background.png". If GetFile failed, the path is empty, LastIndexOf returns
                // -1 and Substring(0) yields "", but the error branch below returns first.
                BackGroundPath.AppendFormat("{0}{1}", Welbeza.Solutions.ALSolutionCommon.GetHTTPDownloadFilePath(this.TenantName),
                   CommentBack_FilePath.Substring(CommentBack_FilePath.LastIndexOf(@"\") + 1));

                if (!string.IsNullOrEmpty(GetFileRetVal))
                {
                    lstBackground.Add(GetFileRetVal.ToString());
                    lstBackground.Add(source);
                    return lstBackground;
                }
            }
            catch (Exception ex)
            {

                errLogs.AppendFormat("{0}: {1}", Welbeza.Localization.GetString("ALErrorResource", TenantName, "EXCEPTION_shared"), ex.Message);
                lstBackground.Add(errLogs.ToString());
                lstBackground.Add(source);
                return lstBackground;
            }
            lstBackground.Add(BackGroundPath.ToString());
            lstBackground.Add(source);

            return lstBackground;

        }

        /// <summary>
        /// Deletes posts given as comma-separated ids; "12,15" becomes
        /// &lt;POST&gt;&lt;POSTID&gt;12&lt;/POSTID&gt;&lt;POSTID&gt;15&lt;/POSTID&gt;&lt;/POST&gt;.
        /// Items are not trimmed, and an empty item as in "12,,15" yields an empty POSTID. Returns
        /// null on success or for a blank list, otherwise the facade's message or the exception
        /// message.
        /// </summary>
        public string DeleteComment(string str_CommentIDList, string sessionId, string language, string tenantName, string userId)
        {

            StringBuilder strBld_PostDelete = null;
            string strPostDelete = null;
            string strErrMessage = null;
            string[] pstIDArray = null;

            Welbeza.Solutions.Facade.MessageBoardFacade.Post obj_Post = null;
            try
            {
                this.SessionID = sessionId;
                this.Language = language;
                this.TenantName = tenantName;
                this.UserID = userId;

                obj_Post = new Welbeza.Solutions.Facade.MessageBoardFacade.Post(SessionID, UserID, TenantName, Language);
                strBld_PostDelete = new StringBuilder();
                if (str_CommentIDList.Trim().Length > 0)
                {
                    pstIDArray = str_CommentIDList.Split(',');
                    strBld_PostDelete.AppendFormat("<POST>");


                    foreach (string id in pstIDArray)
                    {

                        strBld_PostDelete.AppendFormat("<POSTID>{0}</POSTID>", id);
                    }

                    strBld_PostDelete.AppendFormat("</POST>");

                    strPostDelete = strBld_PostDelete.ToString();
                    strErrMessage = obj_Post.DeletePost(strPostDelete.ToString(), "");

                    if (!string.IsNullOrEmpty(strErrMessage))
                    {

                        return strErrMessage;
                    }
                }
            }
            catch (Exception ex)
            {

                strErrMessage = ex.Message;

            }

            return strErrMessage;
        }

        /// <summary>
        /// Builds a discussion from a topic. Each post that passes the reviewer filter and has a
        /// readable comments.xml becomes a Comment, and the topic itself supplies the source file
        /// URL and size. Unlike the other public methods, this one rethrows exceptions to the
        /// caller.
        /// </summary>
        public Discussion GetDiscussion(UInt64 DiscussionId, string sessionId, string language, string tenantName, string userId, List<string> reviewerList)
        {
            Welbeza.Solutions.Facade.MessageBoardFacade.Topic obj_Topic = null;
            string TopicXML_Post = null;
            string GetPostReturnVal = null;
            XPathDocument xpDoc_TopicPost = null;

            string filePath = null;

            XPathNavigator xpNav_TopicPost = null;

            XPathNodeIterator xpNodeItr_Posts = null;

            XPathDocument xpDoc_Topic = null;
            XPathNavigator xpNav_Topic = null;
            string GetTopicReturnVal = null;
            string strBld_Topic = null;
            string SourceFilePath = null;

            UInt64 commentID = 0;

            Discussion Discussion = null;

            string[] strSplitDiscDesc = null;

            StringBuilder strBld_Path = null;

            int Width = 0;
            int Height = 0;

            this.SessionID = sessionId;
            this.Language = language;
            this.TenantName = tenantName;
            this.UserID = userId;

            try
            {
                Discussion = new Discussion();
                obj_Topic = new Welbeza.Solutions.Facade.MessageBoardFacade.Topic(SessionID, UserID, TenantName, Language);

                GetPostReturnVal = obj_Topic.GetPostList(DiscussionId, ref TopicXML_Post);

                StringBuilder errLogs = new StringBuilder(100);

                if (string.IsNullOrEmpty(GetPostReturnVal))
                {
                    xpDoc_TopicPost = new XPathDocument(new StringReader(TopicXML_Post));
                    xpNav_TopicPost = xpDoc_TopicPost.CreateNavigator();
                    // Posts are taken from the post-list XML under
                    // TOPICCOLLECTION/TOPIC/TOPICPOST.
                    xpNodeItr_Posts = xpNav_TopicPost.Select("TOPICCOLLECTION/TOPIC/TOPICPOST/POST");

                    foreach (XPathNavigator xPathPost in xpNodeItr_Posts)
                    {
                        // An empty reviewer list keeps every post; otherwise only posts whose
                        // owner USERID is in the list are kept. Posts whose comments.xml cannot be
                        // fetched or found on disk are skipped without a message.
                        if (reviewerList.Count == 0 || reviewerList.Contains(xPathPost.SelectSingleNode("POSTOWNER/USER/USERID").Value))
                        {
                            GetPostReturnVal = GetFile(xPathPost, AttachementType.Comments, out filePath);

                            if (string.IsNullOrEmpty(GetPostReturnVal))
                            {
                                if (System.IO.File.Exists(filePath))
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(Comment));
                                    System.IO.TextReader reader = new System.IO.StreamReader(filePath);
                                    Comment comment = (Comment)serializer.Deserialize(reader);
                                    // The serializer leaves the ignored members unset, so ids and
                                    // owner details are copied from the post XML. A non-numeric
                                    // POSTID leaves CommentID 0 through TryParse, while a
                                    // non-numeric owner USERID makes Parse throw and ends the
                                    // whole call.
                                    comment.DiscussionID = DiscussionId;
                                    UInt64.TryParse(xPathPost.SelectSingleNode("POSTID").Value, out commentID);
                                    comment.CommentID = commentID;
                                    comment.AddedBy = UInt64.Parse(xPathPost.SelectSingleNode("POSTOWNER/USER/USERID").Value);
                                    comment.AddedBy_LoginName = xPathPost.SelectSingleNode("POSTOWNER/USER/LOGINNAME").Value;
                                    comment.AddedBy_FirstName = xPathPost.SelectSingleNode("POSTOWNER/USER/FIRSTNAME").Value;
                                    comment.AddedBy_LastName = xPathPost.SelectSingleNode("POSTOWNER/USER/LASTNAME").Value;

                                    // Stores the comments.xml entry's object, schema and file ids
                                    // on the comment; GetCommentBackground takes the schema and
                                    // object ids as parameters.
                                    SetBackgroundParameters(xPathPost, comment);
                                    Discussion.CommentList.Add(comment);
                                    reader.Close();
                                }
                            }
                        }
                    }

                    // Creator and id are set only when the post list was read; otherwise they stay
                    // 0.
                    Discussion.CreatedBy = Convert.ToUInt64(xpNav_TopicPost.SelectSingleNode("TOPICCOLLECTION/TOPIC/TOPICOWNER/USER/USERID").Value);
                    Discussion.DiscussionId = Convert.ToUInt64(DiscussionId);
                }

                // The topic is read separately from its post list to get its source file and
                // description.
                GetTopicReturnVal = obj_Topic.GetTopic(DiscussionId.ToString(), null, null, ref strBld_Topic);

                if (string.IsNullOrEmpty(GetTopicReturnVal))
                {
                    xpDoc_Topic = new XPathDocument(new StringReader(strBld_Topic));
                    xpNav_Topic = xpDoc_Topic.CreateNavigator();

                    // If GetSourceFile fails, SourceFilePath stays empty, its Substring(0) is "",
                    // and Source becomes just the download base URL.
                    GetTopicReturnVal = GetSourceFile(xpNav_Topic, out SourceFilePath);
                    strBld_Path = new StringBuilder(100);
                    strBld_Path.AppendFormat("{0}{1}", Welbeza.Solutions.ALSolutionCommon.GetHTTPDownloadFilePath(TenantName), SourceFilePath.Substring(SourceFilePath.LastIndexOf(@"\") + 1));
                    Discussion.Source = strBld_Path.ToString();

                    // The description holds the source size as width, upper-case X, height;
                    // "800X600" gives width 800 and height 600. A part that does not parse leaves
                    // its value 0, but text with no X has no second part and the index throws.
                    if (!string.IsNullOrEmpty(xpNav_Topic.SelectSingleNode("TOPIC/TOPICDESCRIPTION").Value))
                    {
                        strSplitDiscDesc = xpNav_Topic.SelectSingleNode("TOPIC/TOPICDESCRIPTION").Value.Split('X');

                        if (int.TryParse(strSplitDiscDesc[0], out Width))
                        {
                            Discussion.SourceWidth = Width;
                        }
                        if (int.TryParse(strSplitDiscDesc[1], out Height))
                        {
                            Discussion.SourceHeight = Height;
                        }
                    }
                }

            }
            catch (Exception errMsg)
            {
                // Rethrown to the caller. GetFile and GetSourceFile catch their own errors, so
                // only failures outside them reach here.
                throw errMsg;
            }
            return Discussion;
        }

        /// <summary>
        /// Finds the FILE entry with the requested name in the binder under the given POST node and
        /// downloads it, overwriting any earlier copy. Returns null with the local path on success.
        /// A missing entry or failed download gives the localized GETFILE error, and an exception
        /// gives its message.
        /// </summary>
        private string GetFile(XPathNavigator xpNav_Post, AttachementType attachementType, out string str_FilePath)
        {
            string ErrLogs = null;

            string ObjectId = null;
            string FieldName = null;
            string SchemaId = null;
            string FileName = null;

            XPathNavigator XpNav_File = null;

            string XpNavCondition = null;

            string ErrMessage = null;
            bool OverWriteExisitingFile = true;

            str_FilePath = string.Empty;

            StringBuilder strBld_Attach = new StringBuilder(100);
            try
            {
                switch (attachementType)
                {
                    case AttachementType.Comments:
                        XpNavCondition = "FILESYSTEM/BINDER/FILE/NAME[text()='comments.xml']";
                        break;
                    case AttachementType.Background:
                        XpNavCondition = "FILESYSTEM/BINDER/FILE/NAME[text()='Background.png']";
                        break;
                    case AttachementType.Thumbnail:
                        XpNavCondition = "FILESYSTEM/BINDER/FILE/NAME[text()='Thumbnail.png']";
                        break;
                }


                // The path is relative, so the navigator must be positioned on the POST element
                // itself.
                XpNav_File = xpNav_Post.SelectSingleNode(XpNavCondition);
                if (XpNav_File != null)
                {
                    // Moves from the matched NAME up to its FILE so the sibling fields can be
                    // read.
                    XpNav_File.MoveToParent();
                    ObjectId = XpNav_File.SelectSingleNode("OBJECTID").Value;
                    FieldName = XpNav_File.SelectSingleNode("FIELDNAME").Value;
                    SchemaId = XpNav_File.SelectSingleNode("SCHEMAID").Value;
                    FileName = XpNav_File.SelectSingleNode("NAME").Value;
                }
                else
                {
                    ErrMessage = Welbeza.Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");
                    return ErrMessage;
                }

                ErrLogs = GetFile(ObjectId, FieldName, SchemaId, FileName, OverWriteExisitingFile, out str_FilePath);

                // Any failure text from the download is replaced by the one localized message.
                if (ErrLogs != null)
                {
                    ErrMessage = Welbeza.Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");
                    return ErrMessage;
                }

                return ErrLogs;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Gets an attachment into the tenant download folder and returns its local path in
        /// str_FilePath, with null meaning success. The local name is ObjectID_SessionID_FileName,
        /// such as "42_7_Background.png" for object 42 and session 7. Without overwrite, an
        /// existing session copy is returned as it is, or a shared ObjectID_FileName copy is copied
        /// to the session name. The file is fetched only when neither exists or when overwriting.
        /// </summary>
        private string GetFile(string str_ObjectID, string str_FieldName, string str_SchemaID,
            string str_FileName, bool OverWriteExisitingFile, out string str_FilePath)
        {
            string ErrMSG = null;

            StringBuilder strBld_Attach = null;

            StringBuilder TextPath = null;
            StringBuilder FilePath = null;
            StringBuilder strBld_Path = null;

            string xmlFileStr = null;
            string xmlFileParseTrimStr = null;
            string filePath = null;
            XPathDocument file = null;
            XPathNavigator navFile = null;

            str_FilePath = string.Empty;
            strBld_Attach = new StringBuilder(100);

            try
            {
                obj_FileTransfer = new Welbeza.Solutions.Facade.CommonFacade.FileTransfer(SessionID, UserID, TenantName, Language);

                TextPath = new StringBuilder(100);
                FilePath = new StringBuilder(100);
                strBld_Path = new StringBuilder(100);
                strBld_Path.AppendFormat("{0}_{1}_{2}", str_ObjectID, this.SessionID, str_FileName);

                if (!OverWriteExisitingFile)
                {
                    TextPath.AppendFormat("{0}{1}", Welbeza.Solutions.ALSolutionCommon.GetDownloadFilePath(this.TenantName), strBld_Path.ToString());

                    if (System.IO.File.Exists(TextPath.ToString()))
                    {
                        str_FilePath = TextPath.ToString();
                        return null;
                    }
                    // Switches to the shared name without the session id. If that is not found
                    // either, this shorter name is also the one the download below is saved under.
                    strBld_Path.Remove(0, strBld_Path.Length);
                    TextPath.Remove(0, TextPath.Length);
                    strBld_Path.AppendFormat("{0}_{1}", str_ObjectID, str_FileName);
                    TextPath.AppendFormat("{0}{1}", Welbeza.Solutions.ALSolutionCommon.GetDownloadFilePath(this.TenantName), strBld_Path.ToString());

                    if (System.IO.File.Exists(TextPath.ToString()))
                    {
                        FilePath = new StringBuilder(100);
                        FilePath.AppendFormat("{0}{1}_{2}_{3}", Welbeza.Solutions.ALSolutionCommon.GetDownloadFilePath(this.TenantName), str_ObjectID, this.SessionID, str_FileName);
                        // The destination was found missing by the first check, so File.Copy,
                        // which does not overwrite, can create it.
                        System.IO.File.Copy(TextPath.ToString(), FilePath.ToString());
                        str_FilePath = FilePath.ToString();
                        return null;
                    }
                }

                // Asks the file facade for the stored file's location by object, field, schema and
                // name.
                strBld_Attach.AppendFormat("<FILESYSTEM ObjectID='{0}'>", str_ObjectID);
                strBld_Attach.AppendFormat(@"<FILE FileRequired='YES'>");
                strBld_Attach.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", str_FieldName);
                strBld_Attach.AppendFormat("<OBJECTID>{0}</OBJECTID>", str_ObjectID);
                strBld_Attach.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", str_SchemaID);
                // Encoding applies only to the request XML; the local name in strBld_Path was
                // already built from the raw file name.
                Welbeza.Solutions.ALSolutionCommon.EncodeSpecialCharacters(ref str_FileName);
                strBld_Attach.AppendFormat("<NAME>{0}</NAME>", str_FileName);
                strBld_Attach.AppendFormat("</FILE>");
                strBld_Attach.AppendFormat("</FILESYSTEM>");

                xmlFileStr = strBld_Attach.ToString();
                obj_FileFacade = new Welbeza.Solutions.Facade.CommonFacade.FileFacade(SessionID, UserID, TenantName, Language);
                ErrMSG = obj_FileFacade.GetFile(ref xmlFileStr);

                if (ErrMSG != null)
                {
                    ErrMSG = Welbeza.Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");
                    return ErrMSG;
                }
                file = new XPathDocument(new StringReader(xmlFileStr));
                navFile = file.CreateNavigator();
                // The facade's reply supplies FILESYSTEM/FILE/PATH, the stored location that is
                // passed on as SOURCEPATH.
                filePath = navFile.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;

                filePath = Welbeza.Solutions.ALSolutionCommon.TrimAndReplaceSpecialChars(filePath);

                strBld_Attach = new StringBuilder(100);
                strBld_Attach.AppendFormat("<FILESYSTEM>{0}", "<FILE FileRequired='YES'>" +
                                            "<SOURCEPATH>" + filePath + "</SOURCEPATH>" +
                                            "</FILE>" + "</FILESYSTEM>");
                // Doubled apostrophes in the built request are collapsed into single ones before
                // it is sent.
                strBld_Attach.Replace("''", "'");
                xmlFileParseTrimStr = strBld_Attach.ToString();
                // The transfer facade saves into the download folder under strBld_Path, so the
                // path returned below is that folder plus that name.
                obj_FileTransfer.GetFilePath = Welbeza.Solutions.ALSolutionCommon.GetDownloadFilePath(this.TenantName);
                obj_FileTransfer.DownloadFileName = strBld_Path.ToString();
                ErrMSG = obj_FileTransfer.GetFile(ref xmlFileParseTrimStr);

                if (ErrMSG != null)
                {
                    ErrMSG = Welbeza.Localization.GetString("ALErrorResource", TenantName, "ERR_GETFILE_FAILED_shared");
                    return ErrMSG;
                }
                str_FilePath = obj_FileTransfer.GetFilePath + strBld_Path.ToString();
            }
            catch (Exception stackErr)
            {
                return stackErr.Message;
            }


            return ErrMSG;
        }

        /// <summary>
        /// Builds a FILE element with Operation Create and the given Order, adds FIELDNAME,
        /// DISPLAYNAME, NAME and PATH children, and appends it to the given binder.
        /// </summary>
        private void CreateFileNode(XmlDocument xmlDoc_Post, XmlElement xmlEle_Binder, string str_FileName, string str_FilePath, string str_Order)
        {
            XmlElement xmlEle_File = null;
            XmlElement xmlElem = null;

            xmlEle_File = xmlDoc_Post.CreateElement("FILE");
            xmlEle_File.SetAttribute("Operation", "Create");
            xmlEle_File.SetAttribute("Order", str_Order);
            xmlEle_Binder.AppendChild(xmlEle_File);

            xmlElem = xmlDoc_Post.CreateElement("FIELDNAME");
            xmlElem.InnerText = AttachmentFieldName;
            xmlEle_File.AppendChild(xmlElem);

            xmlElem = xmlDoc_Post.CreateElement("DISPLAYNAME");
            xmlElem.InnerText = str_FileName;
            xmlEle_File.AppendChild(xmlElem);

            xmlElem = xmlDoc_Post.CreateElement("NAME");
            xmlElem.InnerText = str_FileName;
            xmlEle_File.AppendChild(xmlElem);

            xmlElem = xmlDoc_Post.CreateElement("PATH");
            xmlElem.InnerText = str_FilePath;
            xmlEle_File.AppendChild(xmlElem);
        }

        /// <summary>
        /// Copies OBJECTID, SCHEMAID and FILEID of the post's comments.xml FILE entry into the
        /// comment's Background_ members; without that entry they stay null.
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
        /// Downloads the first FILE in the topic's binder, reusing a cached copy if one exists, and
        /// returns GetFile's result. An exception, such as a topic with no file, is caught and
        /// gives null with SourcePath left empty.
        /// </summary>
        private string GetSourceFile(XPathNavigator xpNav_Topic, out string SourcePath)
        {
            string ObjectId = null;
            string FieldName = null;
            string SchemaId = null;
            string FileName = null;

            string ErrMessage = null;

            XPathNavigator xpNav_File = null;

            SourcePath = string.Empty;
            try
            {
                xpNav_File = xpNav_Topic.SelectSingleNode("TOPIC/FILESYSTEM/BINDER/FILE");
                ObjectId = xpNav_File.SelectSingleNode("OBJECTID").Value;
                FieldName = xpNav_File.SelectSingleNode("FIELDNAME").Value;
                FileName = xpNav_File.SelectSingleNode("NAME").Value;
                SchemaId = xpNav_File.SelectSingleNode("SCHEMAID").Value;

                ErrMessage = GetFile(ObjectId, FieldName, SchemaId, FileName, false, out SourcePath);
            }
            catch (Exception ex)
            {
                string ErrrLogs = ex.Message;
            }

            return ErrMessage;
        }
        #endregion
    }
}
