/*
 * Runs two MediaRequestRouter tests. The first clears the xmpprocessor queue, sends a request
 * through the router, and reads the message back. It checks the REQUEST envelope's header, its
 * input, the output queue path and the extra information, then passes the reply through
 * TransformResponseXML. The second creates two file formats that differ only in
 * MEDIAPROCESSORREQUIRED, and expects IsMediaProcessorRequired to be true, with the application
 * type and job path filled in, only for the format marked 1.
 */
using System;
using System.Xml;
using Welbeza.Tests.Engines;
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
            // The queue is opened for reading and emptied first, so the message received below is
            // the one this test sends and not one left over.
            MSMQWrapper objQueue = new MSMQWrapper(@".\private$\xmpprocessor", QueueAccessMode.ReadMessage);
            objQueue.EmptyQueue();
            MediaRequestRouter objRouter = new MediaRequestRouter("SampleTenant", "5", "7", "English", "Dam");

            // The arguments are the input XML, the processor name, request id "42" and the extra
            // information, and the accented file name checks that non-ASCII text survives the trip
            // through the queue.
            Assert.Null(objRouter.SendRequestToMediaProcessor("<INPUT><CATALOGJOBID>11</CATALOGJOBID><FILENAME>Café Noël.jpg</FILENAME></INPUT>", "xmpprocessor", "42", "<JOB>1</JOB>"));

            string strBody;
            // Waits up to 10 seconds for the message to arrive.
            objQueue.ReceiveMessage(new TimeSpan(0, 0, 10), out strBody);
            XmlDocument objRequest = new XmlDocument();
            objRequest.LoadXml(strBody);
            Assert.Equal("42", objRequest.SelectSingleNode("REQUEST/REQUESTHEADER/REQUESTID").InnerText);
            // The solution is passed as "Dam" but arrives as "DAM".
            Assert.Equal("DAM", objRequest.SelectSingleNode("REQUEST/REQUESTHEADER/SOLUTIONNAME").InnerText);
            Assert.Equal("11", objRequest.SelectSingleNode("REQUEST/INPUTXML/INPUT/CATALOGJOBID").InnerText);
            Assert.Equal("Café Noël.jpg", objRequest.SelectSingleNode("REQUEST/INPUTXML/INPUT/FILENAME").InnerText);
            // The test passes no output queue path, so this value comes from the router's
            // configuration.
            Assert.Equal(@".\private$\mediaoutput", objRequest.SelectSingleNode("REQUEST/OUTPUTQPATH").InnerText);
            Assert.Equal("1", objRequest.SelectSingleNode("REQUEST/EXTRAINFORMATION/JOB").InnerText);
            // The processor's configuration has no FILEPATH: its reply is taken back as it is
            Assert.Null(objRouter.TransformResponseXML(ref strBody));
        }

        /// <summary>
        /// On this machine (WebServicesInstalled) the router searches the file formats through the object manager of
        /// &lt;Installed Path&gt;ALServices\bin\ObjectManagerInterface.dll.
        /// </summary>
        [Fact]
        public void AFormatNeedsTheMediaProcessorOfItsApplicationOnlyWhenItSaysSo()
        {
            // The unique prefix keeps these formats apart from earlier runs, and the trailing "1"
            // or "0" mirrors each format's MEDIAPROCESSORREQUIRED value.
            string strFormat = "F" + Guid.NewGuid().ToString("N");
            string strApplicationType, strDetails, strJobPath;
            EngineData.Create("<FILEFORMAT><FILEFORMAT>" + strFormat + "1</FILEFORMAT><MEDIAPROCESSORREQUIRED>1</MEDIAPROCESSORREQUIRED><APPLICATIONTYPE>INDESIGN</APPLICATIONTYPE></FILEFORMAT>");
            EngineData.Create("<FILEFORMAT><FILEFORMAT>" + strFormat + "0</FILEFORMAT><MEDIAPROCESSORREQUIRED>0</MEDIAPROCESSORREQUIRED><APPLICATIONTYPE>INDESIGN</APPLICATIONTYPE></FILEFORMAT>");
            MediaRequestRouter objRouter = new MediaRequestRouter("SampleTenant", "1", "7", "English", "ArtworkProducer");

            Assert.True(objRouter.IsMediaProcessorRequired(strFormat + "1", out strApplicationType, out strDetails, out strJobPath));
            Assert.Equal("INDESIGN", strApplicationType);
            Assert.Equal("/var/lib/welbeza/Jobs/InDesign", strJobPath);
            // The out values of this call are not checked.
            Assert.False(objRouter.IsMediaProcessorRequired(strFormat + "0", out strApplicationType, out strDetails, out strJobPath));
        }
    }
}
