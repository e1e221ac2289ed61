using System;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.MessageBoardEngine
{
    /// <summary>
    /// The message board: forums (FORUM, under a MESSAGEBOARD through MESSAGEBOARDFORUM) hold topics (TOPIC, through
    /// FORUMTOPIC), which hold posts (TOPICPOST).
    /// </summary>
    public class MessageBoard : ALBaseEngine
    {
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
                objTopicDoc.LoadXml(TopicXML);
                objOperation.AddParameter("INPUTXML", objTopicDoc.OuterXml);
                objQueue.AddOperation(objOperation);
                strQueueXML = objQueue.Xml;
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("MESSAGEBOARDENGINE_TOPIC_TOPICCREATIONFAILED", GetType().ToString(), "CreateTopic", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objTopicDoc.LoadXml(strQueueXML);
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
                strTopicID = objTopicDoc.SelectSingleNode("TOPIC/TOPICID").InnerText.Trim();

                objSearch = new SearchHelper(UserID, Language, TenantName);
                objSearch.Init("POST", "ENTITY");
                objSearch.AuthorizationRequired = false;
                objSearch.AddFilter("TOPICID", "EQUALTO", strTopicID, false, "POST.TOPICPOST");
                objSearch.AddFields("POSTID", "POST");
                strErrorXML = objSearch.DoSearch(ref strResultXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("MESSAGEBOARDENGINE_TOPIC_POSTREADFAILED", GetType().ToString(), "DeleteTopic", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objResultDoc.LoadXml(strResultXML);
                foreach (XmlNode objPostID in objResultDoc.SelectNodes("POSTCOLLECTION/POST/POSTID"))
                {
                    objOperation = new Operation("ENTITY", "DELETE");
                    objOperation.AddParameter("ENTITYID", objPostID.InnerText);
                    objOperation.AddParameter("ENTITYTYPENAME", "POST");
                    objQueue.AddOperation(objOperation);
                }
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

        private string ExceptionError(ALEngineError Error, string FunctionName, Exception ex)
        {
            Error.AppendError("MESSAGEBOARDENGINE_TOPIC_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, ex, null);
            ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
            return Error.ErrorCollectionXML;
        }
    }
}
