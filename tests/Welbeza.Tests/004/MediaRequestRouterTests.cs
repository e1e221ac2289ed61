using System;
using System.Xml;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 004 MediaRequestRouter with Installation/Configuration/XML/MediaRequestRouter.xml, sending to RabbitMQ
    /// (Installation/start-rabbitmq.sh) through Mono's System.Messaging.
    /// </summary>
    public class MediaRequestRouterTests
    {
        [Fact]
        public void ARequestArrivesOnTheQueueOfItsSolutionsProcessor()
        {
            MSMQWrapper objQueue = new MSMQWrapper(@".\private$\copy_move", QueueAccessMode.ReadMessage);
            objQueue.EmptyQueue();
            MediaRequestRouter objRouter = new MediaRequestRouter("SampleTenant", "5", "7", "English", "Dam");

            Assert.Null(objRouter.SendRequestToMediaProcessor("<INPUT><CATALOGJOBID>11</CATALOGJOBID></INPUT>", "copy_move", "42", "<JOB>1</JOB>"));

            string strBody;
            objQueue.ReceiveMessage(new TimeSpan(0, 0, 10), out strBody);
            XmlDocument objRequest = new XmlDocument();
            objRequest.LoadXml(strBody);
            Assert.Equal("42", objRequest.SelectSingleNode("REQUEST/REQUESTHEADER/REQUESTID").InnerText);
            Assert.Equal("DAM", objRequest.SelectSingleNode("REQUEST/REQUESTHEADER/SOLUTIONNAME").InnerText);
            Assert.Equal("11", objRequest.SelectSingleNode("REQUEST/INPUTXML/INPUT/CATALOGJOBID").InnerText);
            Assert.Equal(@".\private$\mediaoutput", objRequest.SelectSingleNode("REQUEST/OUTPUTQPATH").InnerText);
            Assert.Equal("1", objRequest.SelectSingleNode("REQUEST/EXTRAINFORMATION/JOB").InnerText);
        }
    }
}
