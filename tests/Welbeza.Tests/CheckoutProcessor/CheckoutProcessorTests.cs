using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Welbeza.MediaProcessors;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Welbeza.Services.WindowsService.QueueHost;
using Welbeza.WebServices.ALDAMWS;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// The DAM's download jobs, as a user starts them: a DAMJOB of the zip, FTP or copy process (the sample tenant's
    /// DAMASSETPROCESS) on two assets, made through the ALDAMWS proxy against the ALServices host, whose DAMJob moves
    /// the assets' files into its job folder and routes the request (Configuration/XML/MediaRequestRouter.xml); the
    /// queue host's dispatcher of that queue hands it to 012 CheckoutProcessor, which ends the job through ALDAMWS. The
    /// FTP job uploads to the server of Installation/start-ftp.sh (127.0.0.1, test account welbezaftp, FTP root
    /// /var/lib/welbeza/FTP). Run with MONO_IOMAP=all: the job path uses '\'.
    /// </summary>
    [Collection("ALServices")]
    public class CheckoutProcessorTests
    {
        private readonly DAMWorld m_World = DAMWorld.Get;
        private readonly ALDAMWS m_Service = new ALDAMWS { Url = ALCommon.GetWebServiceURL("ALDAMWS") };

        public CheckoutProcessorTests()
        {
            m_Service.ALServiceHeaderValue = new ALServiceHeader { SessionID = m_World.Admin.SessionID, UserID = m_World.Admin.UserID, TenantName = EngineData.Tenant, Language = "English" };
        }

        /// <summary>
        /// The ASSET of a job's BATCHDOWNLOAD for a new asset Name (a text file) of the folder Folder (FolderID), made
        /// through ALDAMWS.
        /// </summary>
        private string Asset(string Name, string FolderID, string Folder)
        {
            string strAssetXML = m_World.AssetXML(Name, FolderID);
            DAMWorld.Ok(m_Service.CreateDigitalAsset(false, ref strAssetXML));
            return "<ASSET><NAME>" + Name + "</NAME><DIGITALASSETID>" + DAMWorld.Text(strAssetXML, "DIGITALASSET/DIGITALASSETID") + "</DIGITALASSETID><ASSETRENDITIONID>" +
                DAMWorld.Text(strAssetXML, "//ASSETRENDITION/ASSETRENDITIONID") + "</ASSETRENDITIONID><RENDITIONTYPE>Original</RENDITIONTYPE><SECTIONPATH>" + m_World.Name + "\\" + Folder +
                "</SECTIONPATH></ASSET>";
        }

        /// <summary>
        /// Makes and starts the job of Process on the assets a and b of a new folder through ALDAMWS, and lets the
        /// dispatcher of Queue hand its request to 012; answers the job (named after its folder) with its errors.
        /// </summary>
        private XmlDocument RunJob(string Queue, string Process, string ConfigXML)
        {
            string strFolder = Process + Guid.NewGuid().ToString("N");
            string strFolderID = m_World.NewFolder(m_World.RootID, strFolder);
            string strProcessID = EngineData.Text(EngineData.Find("DAMASSETPROCESS", "PROCESSNAME", Process), "*/DAMASSETPROCESS/DAMASSETPROCESSID");
            string strJobXML = "<DAMJOB><JOBNAME>" + strFolder + "</JOBNAME><STATUS>Released</STATUS><SUBMISSIONTIME>" + ALCommon.CurrentDateTimeToXml() + "</SUBMISSIONTIME><INPUTXML>" +
                "<BATCHDOWNLOAD>" + Asset("a", strFolderID, strFolder) + Asset("b", strFolderID, strFolder) + "</BATCHDOWNLOAD></INPUTXML><CONFIGXML><CONFIGURATION>" + ConfigXML +
                "</CONFIGURATION></CONFIGXML><DAMJOB_DAMASSETPROCESS TYPE='RELATION'>" + strProcessID + "</DAMJOB_DAMASSETPROCESS></DAMJOB>";
            new MSMQWrapper(Queue, QueueAccessMode.ReadMessage).EmptyQueue();

            DAMWorld.Ok(m_Service.CreateAndProcessJob(ref strJobXML));
            Assert.True(new QueueDispatcher(Queue, new CheckoutProcessor()).ProcessNext(TimeSpan.FromSeconds(60)));

            return EngineData.Find("DAMJOB", "DAMJOBID", DAMWorld.Text(strJobXML, "DAMJOB/DAMJOBID"), "DAMJOB_JOBERROR");
        }

        private static string JobID(XmlDocument Job)
        {
            return EngineData.Text(Job, "*/DAMJOB/DAMJOBID");
        }

        private static void AssertDone(XmlDocument Job)
        {
            Assert.Null(Job.SelectSingleNode("//JOBERROR"));
            Assert.Equal("Done", EngineData.Text(Job, "*/DAMJOB/STATUS"));
        }

        [Fact]
        public void AZipJobZipsTheAssetsIntoTheJobsOutputFolder()
        {
            XmlDocument objJob = RunJob(@".\private$\sequentialdownload", "DAMCOMPRESSION", "<ZIPFILENAME>batch</ZIPFILENAME><COMPRESSIONLEVEL>9</COMPRESSIONLEVEL><CREATESEA>FALSE</CREATESEA>");

            AssertDone(objJob);
            using (ZipArchive objZip = ZipFile.OpenRead("/var/lib/welbeza/DAM/Plugins/" + JobID(objJob) + "/OUTPUT/batch.zip"))
            {
                Assert.Equal("The content of a", new StreamReader(objZip.GetEntry("a_1_Original.txt").Open()).ReadToEnd());
                Assert.Equal("The content of b", new StreamReader(objZip.GetEntry("b_1_Original.txt").Open()).ReadToEnd());
            }
            // The mail to the job's owner with the link to the job's status page, in the pickup folder
            Assert.Contains(Directory.GetFiles("/var/lib/welbeza/MailPickup").Select(File.ReadAllText),
                strMail => strMail.Contains("Subject: Zip file created successfully: batch") && strMail.Contains("CompressionJobStatusPage") && strMail.Contains(JobID(objJob)));
        }

        [Fact]
        public void AZipJobWithoutAZipFileNameEndsWithItsError()
        {
            XmlDocument objJob = RunJob(@".\private$\sequentialdownload", "DAMCOMPRESSION", "<COMPRESSIONLEVEL>9</COMPRESSIONLEVEL><CREATESEA>FALSE</CREATESEA>");

            Assert.Equal("DAMCOMPRESSION", EngineData.Text(objJob, "//JOBERROR/APPLICATIONNAME"));
            Assert.Contains("Failed to create the ZIP file", EngineData.Text(objJob, "//JOBERROR/ERRORMESSAGE"));
        }

        [Fact]
        public void AnFTPJobUploadsTheAssetsIntoAFolderNamedAfterTheJob()
        {
            XmlDocument objJob = RunJob(@".\private$\simultaneousdownload", "DAMFTP", "<HOSTNAME>127.0.0.1</HOSTNAME><USERNAME>welbezaftp</USERNAME><PASSWORD>FTP_USER_PASSWORD_PLACEHOLDER</PASSWORD>" +
                "<DESTINATIONDIRECTORY>uploads</DESTINATIONDIRECTORY><NOTIFICATIONONERROR>FALSE</NOTIFICATIONONERROR><NOTIFICATIONONCOMPLETION>FALSE</NOTIFICATIONONCOMPLETION><NOTIFYUSERSLIST />");
            string strFolder = "/var/lib/welbeza/FTP/uploads/" + EngineData.Text(objJob, "*/DAMJOB/JOBNAME");

            AssertDone(objJob);
            Assert.Equal("The content of a", File.ReadAllText(strFolder + "/a_1_Original.txt"));
            Assert.Equal("The content of b", File.ReadAllText(strFolder + "/b_1_Original.txt"));
            Directory.Delete(strFolder, true);
        }

        [Fact]
        public void ACopyJobCopiesTheAssetsIntoEachUsersFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "cpy" + Guid.NewGuid().ToString("N"));
            XmlDocument objJob = RunJob(@".\private$\simultaneousdownload", "DAMCOPY", "<DESTINATIONDIRECTORY>" + strFolder + "</DESTINATIONDIRECTORY><USERNAME>user1,user2</USERNAME>" +
                "<NOTIFYUSERSLIST /><NOTIFYSENDER /><FOLDERNAME>batch</FOLDERNAME><USERLIST><USER><LOGINNAME>user1</LOGINNAME><FIRSTNAME>U</FIRSTNAME>" +
                "<LASTNAME>One</LASTNAME></USER><USER><LOGINNAME>user2</LOGINNAME><FIRSTNAME>U</FIRSTNAME><LASTNAME>Two</LASTNAME></USER></USERLIST>");

            AssertDone(objJob);
            foreach (string strUser in new[] { "user1", "user2" })
            {
                Assert.Equal("The content of a", File.ReadAllText(Path.Combine(strFolder, strUser, "batch", "a_1_Original.txt")));
                Assert.Equal("The content of b", File.ReadAllText(Path.Combine(strFolder, strUser, "batch", "b_1_Original.txt")));
            }
            Directory.Delete(strFolder, true);
        }

        [Fact]
        public void ACopyJobWhoseDestinationCannotBeWrittenEndsWithItsError()
        {
            // A file where the destination folder should be
            string strFile = Path.GetTempFileName();
            XmlDocument objJob = RunJob(@".\private$\simultaneousdownload", "DAMCOPY", "<DESTINATIONDIRECTORY>" + strFile + "</DESTINATIONDIRECTORY><USERNAME>user1</USERNAME>" +
                "<NOTIFYUSERSLIST /><NOTIFYSENDER /><FOLDERNAME>batch</FOLDERNAME><USERLIST><USER><LOGINNAME>user1</LOGINNAME><FIRSTNAME>U</FIRSTNAME><LASTNAME>One</LASTNAME></USER></USERLIST>");

            Assert.Equal("Error", EngineData.Text(objJob, "*/DAMJOB/STATUS"));
            Assert.Equal("DAMCOPY", EngineData.Text(objJob, "//JOBERROR/APPLICATIONNAME"));
            Assert.Contains("Failed to Send Files to Folder", EngineData.Text(objJob, "//JOBERROR/ERRORMESSAGE"));
            File.Delete(strFile);
        }
    }
}
