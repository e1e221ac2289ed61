using System;
using Welbeza.Services.Engines.MessageBoardEngine;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.MessageBoardFacade
{
    /// <summary>
    /// The topics of the message board (a review discussion is one) through the message board engine.
    /// </summary>
    public class Topic : BaseFacade
    {
        public Topic(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// The topic with all its fields and files; SelectXML and FilterXML are not read.
        /// </summary>
        public string GetTopic(string TopicID, string SelectXML, string FilterXML, ref string TopicXML)
        {
            return Engine().GetTopic(Convert.ToUInt64(TopicID), ref TopicXML);
        }

        public string GetPostList(UInt64 TopicID, ref string PostListXML)
        {
            return Engine().GetPostList(TopicID, ref PostListXML);
        }

        public string UpdateTopic(ref string TopicXML)
        {
            return Engine().UpdateTopic(ref TopicXML);
        }

        private MessageBoard Engine()
        {
            return new MessageBoard(Convert.ToUInt64(UserID), CurrentLanguage, TenantName);
        }
    }
}
