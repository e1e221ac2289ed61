/*
 * Reads and writes message-board topics and posts through the object manager. Writes put ENTITY
 * operations in an OperationQueue, pass its XML to OMInterface.Execute, and read the stored entity
 * back from the queue XML that Execute rewrites. Reads build a SEARCH document and pass it to
 * GetHierarchialData. CreatePost, UpdatePost and UpdateTopic share Store, and GetPost, GetTopic
 * and GetPostList share Read. Each public method returns null on success or an error collection
 * XML, and its exceptions are reported and logged through ExceptionError.
 */
using System;
using System.Text;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.MessageBoardEngine
{
    /// <summary>
    /// The message board: forums (FORUM, under a MESSAGEBOARD through MESSAGEBOARDFORUM) hold topics (TOPIC, through
    /// FORUMTOPIC), which hold posts (TOPICPOST) with their files (the review comments of 006 QuavoVik).
    /// </summary>
    public class MessageBoard : ALBaseEngine
    {
        // The fields of a topic's or post's owner that GetPostList answers
        private const string UserFields = "<SELECTLIST><EXPRESSION><FIELDNAME>LOGINNAME</FIELDNAME></EXPRESSION><EXPRESSION><FIELDNAME>FIRSTNAME</FIELDNAME></EXPRESSION>" +
            "<EXPRESSION><FIELDNAME>LASTNAME</FIELDNAME></EXPRESSION></SELECTLIST>";

        /// <summary>
        /// The UserID, Language and TenantName given to the base engine are what every OMInterface
        /// and SearchHelper below is built with.
        /// </summary>
        public MessageBoard(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Creates a topic from &lt;TOPIC&gt;&lt;TOPICTITLE/&gt;&lt;TOPICSTATUS/&gt;&lt;TOPICOWNER TYPE="RELATION"&gt;user&lt;/TOPICOWNER&gt;
        /// &lt;FORUMTOPIC TYPE="RELATION"&gt;forum&lt;/FORUMTOPIC&gt;…&lt;/TOPIC&gt;. TopicXML comes back
        /// with the new TOPICID.
        /// </summary>
        public string CreateTopic(ref string TopicXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objTopicDoc = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "CREATEDATA");
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                // LoadXml throws on malformed input, and that lands in the catch; serialising
                // again through OuterXml means only well-formed XML reaches the INPUTXML
                // parameter.
                objTopicDoc.LoadXml(TopicXML);
                objOperation.AddParameter("INPUTXML", objTopicDoc.OuterXml);
                objQueue.AddOperation(objOperation);
                strQueueXML = objQueue.Xml;
                // Execute takes the queue XML by reference and rewrites it; a non-null return is
                // the object manager's error XML, which is nested under this engine's own error
                // code.
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("MESSAGEBOARDENGINE_TOPIC_TOPICCREATIONFAILED", GetType().ToString(), "CreateTopic", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objTopicDoc.LoadXml(strQueueXML);
                // The new TOPICID appears in the TOPIC under the INPUTXML parameter of the
                // rewritten queue; on any failure above, TopicXML keeps the caller's text.
                TopicXML = objTopicDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/TOPIC").OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "CreateTopic", ex);
            }
        }

        /// <summary>
        /// Deletes the topic &lt;TOPIC&gt;&lt;TOPICID&gt;id&lt;/TOPICID&gt;&lt;/TOPIC&gt; with its posts. FilterXML is not read.
        /// </summary>
        public string DeleteTopic(string TopicXML, string FilterXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objTopicDoc = new XmlDocument();
            XmlDocument objResultDoc = new XmlDocument();
            SearchHelper objSearch = null;
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = null;
            string strTopicID = null;
            string strResultXML = null;
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                objTopicDoc.LoadXml(TopicXML);
                // A missing TOPICID gives a null node and so a NullReferenceException, which the
                // catch reports as a DeleteTopic failure.
                strTopicID = objTopicDoc.SelectSingleNode("TOPIC/TOPICID").InnerText.Trim();

                objSearch = new SearchHelper(UserID, Language, TenantName);
                objSearch.Init("POST", "ENTITY");
                objSearch.AuthorizationRequired = false;
                // Posts are found through their TOPICPOST relation to the topic, and only POSTID
                // is asked for because nothing else is needed to delete them.
                objSearch.AddFilter("TOPICID", "EQUALTO", strTopicID, false, "POST.TOPICPOST");
                objSearch.AddFields("POSTID", "POST");
                strErrorXML = objSearch.DoSearch(ref strResultXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("MESSAGEBOARDENGINE_TOPIC_POSTREADFAILED", GetType().ToString(), "DeleteTopic", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objResultDoc.LoadXml(strResultXML);
                // Each post found queues one DELETE; a topic without posts queues none here, and
                // only the topic itself is deleted.
                foreach (XmlNode objPostID in objResultDoc.SelectNodes("POSTCOLLECTION/POST/POSTID"))
                {
                    objOperation = new Operation("ENTITY", "DELETE");
                    objOperation.AddParameter("ENTITYID", objPostID.InnerText);
                    objOperation.AddParameter("ENTITYTYPENAME", "POST");
                    objQueue.AddOperation(objOperation);
                }
                // The topic's DELETE is queued after all of its posts' DELETEs, so the whole
                // removal goes to the object manager in one Execute call.
                objOperation = new Operation("ENTITY", "DELETE");
                objOperation.AddParameter("ENTITYID", strTopicID);
                objOperation.AddParameter("ENTITYTYPENAME", "TOPIC");
                objQueue.AddOperation(objOperation);
                strQueueXML = objQueue.Xml;
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("MESSAGEBOARDENGINE_TOPIC_TOPICDELETIONFAILED", GetType().ToString(), "DeleteTopic", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "DeleteTopic", ex);
            }
        }

        /// <summary>
        /// Creates a post from &lt;POST&gt;[&lt;POSTID/&gt;]&lt;POSTOWNER TYPE="RELATION"&gt;user&lt;/POSTOWNER&gt;&lt;TOPICPOST
        /// TYPE="RELATION"&gt;topic&lt;/TOPICPOST&gt;&lt;FILESYSTEM&gt;…&lt;/FILESYSTEM&gt;&lt;/POST&gt;. PostXML comes back with the ids.
        /// </summary>
        public string CreatePost(ref string PostXML)
        {
            return Store("CREATEDATA", ref PostXML, "MESSAGEBOARDENGINE_POST_POSTCREATIONFAILED", "CreatePost");
        }

        /// <summary>
        /// Updates the post &lt;POST&gt;&lt;POSTID&gt;id&lt;/POSTID&gt;…&lt;/POST&gt; (its fields and files).
        /// </summary>
        public string UpdatePost(ref string PostXML)
        {
            return Store("UPDATEDATA", ref PostXML, "MESSAGEBOARDENGINE_POST_POSTUPDATIONFAILED", "UpdatePost");
        }

        /// <summary>
        /// Updates the topic &lt;TOPIC&gt;&lt;TOPICID&gt;id&lt;/TOPICID&gt;…&lt;/TOPIC&gt;.
        /// </summary>
        public string UpdateTopic(ref string TopicXML)
        {
            return Store("UPDATEDATA", ref TopicXML, "MESSAGEBOARDENGINE_TOPIC_TOPICUPDATIONFAILED", "UpdateTopic");
        }

        /// <summary>
        /// Deletes the posts &lt;POST&gt;&lt;POSTID&gt;id&lt;/POSTID&gt;…&lt;/POST&gt; with their files. FilterXML is not read.
        /// </summary>
        public string DeletePost(string PostXML, string FilterXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objPostDoc = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = null;
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                objPostDoc.LoadXml(PostXML);
                // Each POSTID child of the root POST queues its own DELETE, so one call can remove
                // several posts; with no POSTID the queue is sent empty.
                foreach (XmlNode objPostID in objPostDoc.SelectNodes("POST/POSTID"))
                {
                    objOperation = new Operation("ENTITY", "DELETE");
                    objOperation.AddParameter("ENTITYID", objPostID.InnerText.Trim());
                    objOperation.AddParameter("ENTITYTYPENAME", "POST");
                    objQueue.AddOperation(objOperation);
                }
                strQueueXML = objQueue.Xml;
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("MESSAGEBOARDENGINE_POST_POSTDELETIONFAILED", GetType().ToString(), "DeletePost", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "DeletePost", ex);
            }
        }

        /// <summary>
        /// The post &lt;POST&gt;…&lt;/POST&gt; with the fields named in SelectXML (&lt;POST&gt;&lt;POSTATTACHMENTS/&gt;&lt;/POST&gt;; all
        /// when empty), its files under FILESYSTEM.
        /// </summary>
        public string GetPost(UInt64 PostID, string SelectXML, ref string PostXML)
        {
            // No relationships are passed, and only the POST node is returned; for example, PostID
            // 42 with a SelectXML whose root holds an empty POSTATTACHMENTS element searches POST
            // with POSTID EQUALTO 42 and selects POSTATTACHMENTS alone.
            return Read("POST", PostID, SelectXML, "", "POSTCOLLECTION/POST", ref PostXML, "GetPost");
        }

        /// <summary>
        /// The topic &lt;TOPIC&gt;…&lt;/TOPIC&gt; with all its fields and files.
        /// </summary>
        public string GetTopic(UInt64 TopicID, ref string TopicXML)
        {
            // A null SelectXML leaves out the SELECTLIST, so every field of the topic comes back.
            return Read("TOPIC", TopicID, null, "", "TOPICCOLLECTION/TOPIC", ref TopicXML, "GetTopic");
        }

        /// <summary>
        /// The topic with its owner (TOPICOWNER/USER) and its posts with their files and owners: TOPICCOLLECTION/TOPIC/TOPICPOST/POST/POSTOWNER/USER.
        /// </summary>
        public string GetPostList(UInt64 TopicID, ref string PostListXML)
        {
            // POSTOWNER is nested inside TOPICPOST so that each post carries its owner. UserFields
            // limits both owners to login name, first name and last name, and ResultPath
            // TOPICCOLLECTION returns the whole collection element rather than the TOPIC node.
            return Read("TOPIC", TopicID, null, "<RELATIONSHIP NAME='TOPICOWNER'>" + UserFields + "</RELATIONSHIP><RELATIONSHIP NAME='TOPICPOST'><RELATIONSHIP NAME='POSTOWNER'>" + UserFields + "</RELATIONSHIP></RELATIONSHIP>", "TOPICCOLLECTION", ref PostListXML, "GetPostList");
        }

        /// <summary>
        /// Method is the ENTITY operation, either CREATEDATA or UPDATEDATA; ErrorCode and
        /// FunctionName only label the errors this returns.
        /// </summary>
        private string Store(string Method, ref string EntityXML, string ErrorCode, string FunctionName)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objEntityDoc = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", Method);
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                objEntityDoc.LoadXml(EntityXML);
                objOperation.AddParameter("INPUTXML", objEntityDoc.OuterXml);
                objQueue.AddOperation(objOperation);
                strQueueXML = objQueue.Xml;
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError(ErrorCode, GetType().ToString(), FunctionName, null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objEntityDoc.LoadXml(strQueueXML);
                // The wildcard takes the first element under the INPUTXML parameter whatever its
                // name, so a POST root and a TOPIC root are both read back, ids included.
                EntityXML = objEntityDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/*").OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, FunctionName, ex);
            }
        }

        /// <summary>
        /// Searches the object of Entity with the id (the fields of SelectXML's children, all when there are none, and the
        /// Relationships) and answers the node at ResultPath as the output's root; an error when there is no such object.
        /// </summary>
        private string Read(string Entity, UInt64 ID, string SelectXML, string Relationships, string ResultPath, ref string OutputXML, string FunctionName)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objDoc = new XmlDocument();
            StringBuilder sbSearch = new StringBuilder();
            string strResultXML = null;
            string strErrorXML = null;

            try
            {
                // {0} fills both TARGETOBJECT and the id field name, so Entity TOPIC with ID 7
                // filters on TOPICID EQUALTO 7; TARGETENTITY is left open for the optional
                // SELECTLIST and the relationships.
                sbSearch.AppendFormat("<SEARCH><TARGETOBJECT>{0}</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY><FILTERLIST><FILTER>" +
                    "<EXPRESSION>{0}ID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>{1}</EXPRESSIONVALUE></FILTER></FILTERLIST>", Entity, ID);
                // A null or empty SelectXML adds no SELECTLIST, which is how GetTopic and
                // GetPostList get all fields.
                if (!string.IsNullOrEmpty(SelectXML))
                {
                    objDoc.LoadXml(SelectXML);
                    sbSearch.Append("<SELECTLIST>");
                    // Only the names of the root's child elements are used; their text and
                    // attributes are ignored.
                    foreach (XmlNode objField in objDoc.DocumentElement.SelectNodes("*"))
                    {
                        sbSearch.AppendFormat("<EXPRESSION><FIELDNAME>{0}</FIELDNAME></EXPRESSION>", objField.Name);
                    }
                    sbSearch.Append("</SELECTLIST>");
                }
                // Relationships go after the SELECTLIST, inside TARGETENTITY; GetPost and GetTopic
                // pass an empty string here.
                sbSearch.Append(Relationships + "</TARGETENTITY></SEARCH>");
                strErrorXML = new OMInterface(UserID, Language, TenantName).GetHierarchialData(sbSearch.ToString(), ref strResultXML);
                if (strErrorXML == null)
                {
                    // objDoc is reused: LoadXml replaces the SelectXML it held with the search
                    // result.
                    objDoc.LoadXml(strResultXML);
                    // Existence is checked on the entity's collection path whatever ResultPath
                    // asks for, so an id with no object falls through to the error below.
                    if (objDoc.SelectSingleNode(Entity + "COLLECTION/" + Entity) != null)
                    {
                        OutputXML = objDoc.SelectSingleNode(ResultPath).OuterXml;
                        return null;
                    }
                }
                // This is reached both when the search fails and when it finds nothing; in the
                // second case the inner error XML is null. The code is built from Entity, so POST
                // gives MESSAGEBOARDENGINE_POST_POSTREADFAILED.
                objError.AppendError("MESSAGEBOARDENGINE_" + Entity + "_" + Entity + "READFAILED", GetType().ToString(), FunctionName, null, strErrorXML);
                return objError.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, FunctionName, ex);
            }
        }

        /// <summary>
        /// Every catch in this class ends here: the exception goes into the error collection, and
        /// its exception XML goes to the tenant's exception log.
        /// </summary>
        private string ExceptionError(ALEngineError Error, string FunctionName, Exception ex)
        {
            // The code contains the function name in upper case, so DeletePost gives
            // MESSAGEBOARDENGINE_TOPIC_DELETEPOSTFAILED.
            Error.AppendError("MESSAGEBOARDENGINE_TOPIC_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, ex, null);
            ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
            return Error.ErrorCollectionXML;
        }
    }
}
