/*
 * Checks that prepareErrorXML builds an error collection that keeps the given message at its root
 * and marks its ERROR as EXCEPTION when an exception is passed.
 */
using System;
using System.Xml;
using Xunit;

namespace Welbeza.Tests
{
    public class BusinessEventTests
    {
        [Fact]
        public void PrepareErrorXMLAddsTheMessageToTheErrorCollection()
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(BusinessEvent.prepareErrorXML(new InvalidOperationException("queue down"), "change not queued", "AppendChange"));

            Assert.Equal("change not queued", objDoc.DocumentElement.SelectSingleNode("MESSAGE").InnerText);
            Assert.Equal("EXCEPTION", objDoc.SelectSingleNode("//ERROR/ERRORTYPE").InnerText);
        }
    }
}
