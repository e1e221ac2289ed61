/*
 * Checks that MessageBoard creates a topic under a forum and deletes a topic together with its
 * posts. Forums, topics and posts are set up through EngineData.Create and found again with
 * EngineData.Find. A null from each engine call means success.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines.MessageBoardEngine;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class MessageBoardTests
    {
        [Fact]
        public void CreateTopicPutsTheTopicIntoItsForum()
        {
            string strForum = EngineData.Text(EngineData.Create("<FORUM><FORUMTITLE>DAM_FORUM</FORUMTITLE></FORUM>"), "FORUMID");
            // FORUMTOPIC, as a RELATION holding the forum id, links the new topic to that forum.
            string strTopic = "<TOPIC><TOPICTITLE>photo.jpg_1</TOPICTITLE><TOPICSTATUS>Active</TOPICSTATUS><FORUMTOPIC TYPE=\"RELATION\">" + strForum + "</FORUMTOPIC></TOPIC>";
            XmlDocument objTopic = new XmlDocument();

            Assert.Null(new MessageBoard(7, "English", EngineData.Tenant).CreateTopic(ref strTopic));
            objTopic.LoadXml(strTopic);
            // Searching from the forum over FORUMTOPIC proves the link from the forum's side, not
            // only that the topic exists.
            XmlDocument objForum = EngineData.Find("FORUM", "FORUMID", strForum, "FORUMTOPIC");

            Assert.Equal(EngineData.Text(objTopic, "TOPIC/TOPICID"), EngineData.Text(objForum, "FORUMCOLLECTION/FORUM/FORUMTOPIC/TOPIC/TOPICID"));
            Assert.Equal("photo.jpg_1", EngineData.Text(objForum, "FORUMCOLLECTION/FORUM/FORUMTOPIC/TOPIC/TOPICTITLE"));
        }

        [Fact]
        public void DeleteTopicDeletesTheTopicWithItsPosts()
        {
            XmlElement objCreated = EngineData.Create("<TOPIC><TOPICTITLE>to go</TOPICTITLE><TOPICPOST TYPE=\"RELATION\"><POST/></TOPICPOST></TOPIC>");
            string strTopic = EngineData.Text(objCreated, "TOPICID");
            string strPost = EngineData.Text(objCreated, "TOPICPOST/POST/POSTID");

            // Only TOPICID is passed, so the post has to be reached and deleted through the
            // topic's TOPICPOST relation.
            Assert.Null(new MessageBoard(7, "English", EngineData.Tenant).DeleteTopic("<TOPIC><TOPICID>" + strTopic + "</TOPICID></TOPIC>", null));
            // Find still returns a document; an empty collection means the row is gone.
            Assert.Null(EngineData.Find("TOPIC", "TOPICID", strTopic).SelectSingleNode("TOPICCOLLECTION/TOPIC"));
            Assert.Null(EngineData.Find("POST", "POSTID", strPost).SelectSingleNode("POSTCOLLECTION/POST"));
        }
    }
}
