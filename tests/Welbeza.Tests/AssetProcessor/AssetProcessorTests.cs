/*
 * These tests drive AssetProcessor end to end through a private message queue. Each test first
 * calls NewJob to build an asset and an in-progress catalog job on it, then calls Reply to build a
 * media-processor reply that carries the job, asset, revision and original-rendition ids. The
 * reply is sent to m_Queue, and a QueueDispatcher hands exactly one message to a new
 * AssetProcessor. The tests then read the revision's renditions or the job's details back and
 * check what the processor wrote.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.MediaProcessors;
using Welbeza.Services.WindowsService.QueueHost;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 009 AssetProcessor fed the media processor's replies for an asset of a catalog job (as 011's cataloger records the
    /// job: one CATALOGJOBDETAILS per asset) through RabbitMQ by the queue host's dispatcher. It writes the renditions
    /// through ALDAMWS (the ALServices host) and the job's progress through ALSearchWS and ALDAMWS.
    /// </summary>
    [Collection("ALServices")]
    public class AssetProcessorTests
    {
        private readonly DAMWorld m_World = DAMWorld.Get;

        /// <summary>
        /// The sender and the dispatcher must name the same private queue. Because it is a const,
        /// the static Process can use it.
        /// </summary>
        private const string m_Queue = @".\private$\test_assetprocessor";

        /// <summary>
        /// A new asset a.txt with its content revision and original rendition, and a catalog job in progress on it.
        /// </summary>
        private void NewJob(out string JobID, out string AssetID, out string RevisionID, out string OriginalID)
        {
            AssetID = m_World.NewAsset("a.txt");
            XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", AssetID, "DIGITALASSET_CONTENTREVISION");
            // Reads the asset's content revision id. Later lookups of the revision's renditions,
            // in Process and in the first test, key on this id.
            RevisionID = EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID");
            OriginalID = EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", AssetID, "DIGITALASSET_CURRENTORIGINALRENDITION"),
                "*/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/ASSETRENDITIONID");
            // Builds a job with TOTALASSETS 1 and a single CATALOGJOBDETAILS for this asset, with
            // every generated and updated flag at 0. The first test relies on this when it expects
            // the detail to reach Done after three replies. The new job's CATALOGJOBID is
            // returned.
            JobID = EngineData.Create("<CATALOGJOB><JOBNAME>Catalog</JOBNAME><STATUS>In-Progress</STATUS><TOTALASSETS>1</TOTALASSETS><NOOFPROCESSEDASSETS>0</NOOFPROCESSEDASSETS>" +
                "<CATALOGJOB_PROCESSINGDETAILS TYPE='RELATION'><CATALOGJOBDETAILS><ASSETID>" + AssetID + "</ASSETID><ASSETNAME>a.txt</ASSETNAME><ORGATTRIBUTEUPDATED>0</ORGATTRIBUTEUPDATED>" +
                "<PREVIEWGENERATED>0</PREVIEWGENERATED><PRVATTRIBUTEUPDATED>0</PRVATTRIBUTEUPDATED><THUMBNAILGENERATED>0</THUMBNAILGENERATED><THBATTRIBUTEUPDATED>0</THBATTRIBUTEUPDATED>" +
                "<ISVALIDBUSINESSINFO>1</ISVALIDBUSINESSINFO><PROCESSINGSTATUS>In-Progress</PROCESSINGSTATUS></CATALOGJOBDETAILS></CATALOGJOB_PROCESSINGDETAILS></CATALOGJOB>")
                .SelectSingleNode("CATALOGJOBID").InnerText;
        }

        /// <summary>
        /// The reply of JobType for the rendition RenditionType of the asset, with the file the media processor made where the cataloger asked for it,
        /// in an Admin session of its own (the processor signs it out when the job is done).
        /// </summary>
        private static string Reply(string JobType, string RenditionType, string JobID, string AssetID, string RevisionID, string OriginalID, string FilePath)
        {
            // Each call logs Admin in again. The new session's UserID and SessionID go into
            // REQUESTHEADER.
            ALServiceHeader objAdmin = DAMWorld.Login("Admin");
            // FilePath is placed in the OUTPUT FILENAME and DESTINATIONFILENAME attributes and in
            // both the preview and thumbnail paths. WIDTH='10' is the value the tests later look
            // for on the original. REPLACEABLEPATH and NETWORKPATH are equal here; the last test
            // makes them differ. A fresh REQUESTID GUID keeps each reply distinct.
            return "<REQUEST><REQUESTHEADER><TENANTNAME>SampleTenant</TENANTNAME><USERID>" + objAdmin.UserID + "</USERID><SESSIONID>" + objAdmin.SessionID + "</SESSIONID>" +
                "<LANGUAGE>English</LANGUAGE><SOLUTIONNAME>DAM</SOLUTIONNAME><REQUESTID>" + Guid.NewGuid().ToString("N") + "</REQUESTID></REQUESTHEADER><INPUTXML><FILECONVERTEROUTPUT>" +
                "<OUTPUTLIST><OUTPUT STATUS='SUCCESS' FILENAME='" + FilePath + "' DESTINATIONFILENAME='" + FilePath + "' WIDTH='10' HEIGHT='20' DPI='72' DEPTH='8'/></OUTPUTLIST>" +
                "</FILECONVERTEROUTPUT></INPUTXML><EXTRAINFORMATION><FILEPATH><REPLACEABLEPATH>/var/lib/welbeza</REPLACEABLEPATH><NETWORKPATH>/var/lib/welbeza</NETWORKPATH></FILEPATH><JOBDETAILS><JOBHANDLER>AssetProcessor</JOBHANDLER><REQUESTGENERATOR>CatalogerGenericQWrapper.dll</REQUESTGENERATOR>" +
                "<JOBTYPE>" + JobType + "</JOBTYPE><RENDITIONTYPE>" + RenditionType + "</RENDITIONTYPE><LOGINNAME>Admin</LOGINNAME><NETWORKFOLDERPATH></NETWORKFOLDERPATH><JOBID>" + JobID +
                "</JOBID><DIGITALASSETID>" + AssetID + "</DIGITALASSETID><CATALOGERANDOMTOGETHER>true</CATALOGERANDOMTOGETHER><MOUNTPOINT>/var/lib/welbeza/SampleTenant/Vaults/" +
                DAMWorld.Get.Name + "</MOUNTPOINT><JOBPROCESSINGDETAILS><JOBDATA><DIGITALASSETID>" + AssetID + "</DIGITALASSETID><CONTENTREVISIONID>" + RevisionID +
                "</CONTENTREVISIONID><PARENTDIGITALASSETNAME>a.txt</PARENTDIGITALASSETNAME><ORIGINALATTROBJ><ASSETRENDITIONID>" + OriginalID + "</ASSETRENDITIONID>" +
                "<ORIGINALFILENAME>a.txt</ORIGINALFILENAME><ORIGINALFILEFORMAT>.txt</ORIGINALFILEFORMAT></ORIGINALATTROBJ><PREVIEWATTROBJ><PREVIEWFILENAME>a.Preview.jpg</PREVIEWFILENAME><PREVIEWFILEPATH>" + FilePath + "</PREVIEWFILEPATH>" +
                "<PREVIEWFILEFORMAT>.jpg</PREVIEWFILEFORMAT></PREVIEWATTROBJ><THUMBNAILATTROBJ><THUMBNAILFILENAME>a.Thumbnail.jpg</THUMBNAILFILENAME><THUMBNAILFILEPATH>" + FilePath + "</THUMBNAILFILEPATH><THUMBNAILFILEFORMAT>.jpg" +
                "</THUMBNAILFILEFORMAT></THUMBNAILATTROBJ></JOBDATA></JOBPROCESSINGDETAILS></JOBDETAILS></EXTRAINFORMATION></REQUEST>";
        }

        /// <summary>
        /// Hands ReplyXML to a new AssetProcessor through the queue; answers the revision's renditions afterwards.
        /// </summary>
        private static XmlDocument Process(string ReplyXML, string RevisionID)
        {
            // A null result from SendMessage is taken as a successful send.
            Assert.Null(new MSMQWrapper(m_Queue, QueueAccessMode.SendMessage).SendMessage("REPLY", ReplyXML));
            // ProcessNext returns true only when a message was handed to the processor within 30
            // seconds. If it returns false, the reply was never processed.
            Assert.True(new QueueDispatcher(m_Queue, new AssetProcessor()).ProcessNext(TimeSpan.FromSeconds(30)));
            return EngineData.Find("CONTENTREVISION", "CONTENTREVISIONID", RevisionID, "CONTENTREVISION_RENDITION");
        }

        [Fact]
        public void GetInfoPreviewAndThumbnailRepliesFinishTheAssetsRenditionsAndItsJob()
        {
            string strJobID, strAssetID, strRevisionID, strOriginalID;
            NewJob(out strJobID, out strAssetID, out strRevisionID, out strOriginalID);
            QueueDispatcher objDispatcher = new QueueDispatcher(m_Queue, new AssetProcessor());
            MSMQWrapper objSender = new MSMQWrapper(m_Queue, QueueAccessMode.SendMessage);

            // Each pair is a JOBTYPE and its RENDITIONTYPE. They are sent in order: original
            // attributes first, then the preview, then the thumbnail.
            foreach (string[] strReply in new string[][] { new string[] { "GETINFO", "ORIGINAL" }, new string[] { "GENERATEPREVIEWFILE", "PREVIEW" }, new string[] { "GENERATETHUMBNAILFILE", "THUMBNAIL" } })
            {
                // Each reply gets its own temporary file, so the preview and thumbnail never share
                // a path.
                string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
                File.WriteAllText(strFile, "rendition");
                Assert.Null(objSender.SendMessage(strReply[0], Reply(strReply[0], strReply[1], strJobID, strAssetID, strRevisionID, strOriginalID, strFile)));
                // One message is sent and then one is processed. This drains the queue in step
                // with the sends, and the same dispatcher is reused across all three.
                Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));
            }

            XmlDocument objRevisionDoc = EngineData.Find("CONTENTREVISION", "CONTENTREVISIONID", strRevisionID, "CONTENTREVISION_RENDITION");
            // The GETINFO reply's WIDTH='10' must land on the existing original rendition, which
            // is found by OriginalID. No new rendition should be created for it.
            Assert.Equal("10", EngineData.Text(objRevisionDoc, "*/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[ASSETRENDITIONID=" + strOriginalID + "]/WIDTH"));
            Assert.NotNull(objRevisionDoc.SelectSingleNode("*/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Preview']"));
            Assert.NotNull(objRevisionDoc.SelectSingleNode("*/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Thumbnail']"));
            XmlDocument objJobDoc = EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID, "CATALOGJOB_PROCESSINGDETAILS");
            // The job's detail reaches Done only after all three replies have been processed.
            Assert.Equal("Done", EngineData.Text(objJobDoc, "*/CATALOGJOB/CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS/PROCESSINGSTATUS"));
        }

        [Fact]
        public void AGetInfoReplyWithoutAMountPointUpdatesTheOriginal()
        {
            string strJobID, strAssetID, strRevisionID, strOriginalID;
            NewJob(out strJobID, out strAssetID, out strRevisionID, out strOriginalID);
            // The regex removes the whole MOUNTPOINT element. The reply contains only one, so the
            // greedy match cannot span other elements. The test checks that the original is still
            // updated with width 10 without a mount point.
            string strReply = Regex.Replace(Reply("GETINFO", "ORIGINAL", strJobID, strAssetID, strRevisionID, strOriginalID, "/tmp/a.jpg"), "<MOUNTPOINT>.*</MOUNTPOINT>", "");

            Assert.Equal("10", EngineData.Text(Process(strReply, strRevisionID), "*/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[ASSETRENDITIONID=" + strOriginalID + "]/WIDTH"));
        }

        [Fact]
        public void APreviewReplyNamingItsFileByTheNetworkPathMeasuresTheFileAtTheCatalogersPath()
        {
            // The media processor names its output by the network path (/net/welbeza) of the cataloger's /var/lib/welbeza
            string strJobID, strAssetID, strRevisionID, strOriginalID;
            NewJob(out strJobID, out strAssetID, out strRevisionID, out strOriginalID);
            // The file is written under /var/lib/welbeza, the reply's REPLACEABLEPATH, so that it
            // exists at the cataloger's path.
            string strFile = "/var/lib/welbeza/" + Guid.NewGuid().ToString("N") + ".jpg";
            File.WriteAllText(strFile, "rendition");
            // The first Replace matches both FILENAME=' and DESTINATIONFILENAME=', but not the
            // PREVIEWFILEPATH element. NETWORKPATH becomes /net/welbeza, so the processor has to
            // map /net/welbeza/x.jpg back to /var/lib/welbeza/x.jpg to find the file.
            string strReply = Reply("GENERATEPREVIEWFILE", "PREVIEW", strJobID, strAssetID, strRevisionID, strOriginalID, strFile)
                .Replace("NAME='/var/lib/welbeza", "NAME='/net/welbeza").Replace("<NETWORKPATH>/var/lib/welbeza", "<NETWORKPATH>/net/welbeza");

            // The file holds the nine characters of "rendition". File.WriteAllText writes UTF-8
            // without a byte order mark, so the file is 9 bytes and FILESIZE must be 9.
            Assert.Equal("9", EngineData.Text(Process(strReply, strRevisionID), "*/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE='Preview']/FILESIZE"));
        }
    }
}
