using System;
using Welbeza.Services.Engines.MessageBoardEngine;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.MessageBoardFacade
{
    /// <summary>
    /// The posts of a topic (with their attached files) through the message board engine.
    /// </summary>
    public class Post : BaseFacade
    {
        public Post(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        public string SavePost(ref string PostXML)
        {
            return Engine().CreatePost(ref PostXML);
        }

        public string UpdatePost(ref string PostXML)
        {
            return Engine().UpdatePost(ref PostXML);
        }

        public string DeletePost(string PostXML, string FilterXML)
        {
            return Engine().DeletePost(PostXML, FilterXML);
        }

        /// <summary>
        /// The post with the fields of SelectXML (all when empty); FilterXML is not read.
        /// </summary>
        public string GetPost(UInt64 PostID, string SelectXML, string FilterXML, ref string PostXML)
        {
            return Engine().GetPost(PostID, SelectXML, ref PostXML);
        }

        private MessageBoard Engine()
        {
            return new MessageBoard(Convert.ToUInt64(UserID), CurrentLanguage, TenantName);
        }
    }
}
