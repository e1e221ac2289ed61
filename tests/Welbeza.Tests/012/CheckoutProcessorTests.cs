using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Welbeza.ALServices;
using Welbeza.MediaProcessors;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Welbeza.Services.WindowsService.QueueHost;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 012 CheckoutProcessor fed a DAM batch-download request, as 013's DAMJob routes it, through RabbitMQ by the queue
    /// host's dispatcher. The FTP job uploads to the server of Installation/start-ftp.sh (127.0.0.1, test account
    /// welbezaftp, FTP root /var/lib/welbeza/FTP). Run with MONO_IOMAP=all: the job path uses '\'. Each job ends by
    /// setting its DAMJOB's status through ALDAMWS (the ALServices host), so the tests make that DAMJOB first, as
    /// Admin, and name the job folder by its id, as DAMJob does.
    /// </summary>
    [Collection("ALServices")]
    public class CheckoutProcessorTests
    {
        private readonly ALServiceHeader m_Admin = DAMWorld.Login("Admin");

        /// <summary>
        /// A new DAMJOB; answers its id.
        /// </summary>
        private string NewJob()
        {
            string strJobXML = "<DAMJOB><JOBNAME>Checkout</JOBNAME><STATUS>In-Progress</STATUS></DAMJOB>";
            DAMWorld.Ok(new ALDAMWS { ALServiceHeaderValue = m_Admin }.CreateJob(ref strJobXML));
            return DAMWorld.Text(strJobXML, "DAMJOB/DAMJOBID");
        }

        /// <summary>
        /// The request DAMJob sends for the job JobID in JobPath, in Admin's session.
        /// </summary>
        private string Request(string Processor, string JobID, string JobPath, string AssetXML, string ConfigXML)
        {
            string strSession = "<USERID>" + m_Admin.UserID + "</USERID><SESSIONID>" + m_Admin.SessionID + "</SESSIONID>";
            return "<REQUEST><REQUESTHEADER>" + strSession + "<SOLUTIONNAME>DAM</SOLUTIONNAME><TENANTNAME>SampleTenant</TENANTNAME><LANGUAGE>English</LANGUAGE><REQUESTID>" +
                JobID + "</REQUESTID></REQUESTHEADER><INPUTXML><DAMJOBINFO><BATCHDOWNLOAD><SESSIONINFO>" + strSession + "<LANGUAGE>English</LANGUAGE><TENANTNAME>SampleTenant" +
                "</TENANTNAME></SESSIONINFO><JOBINFO><JOBNAME>J_" + JobID + "</JOBNAME><DAMJOBID>" + JobID + "</DAMJOBID></JOBINFO><ASSET><NAME>a.txt</NAME>" +
                "<DOWNLOADFILENAME>a.txt</DOWNLOADFILENAME>" + AssetXML + "</ASSET></BATCHDOWNLOAD><CONFIGURATION>" + ConfigXML + "</CONFIGURATION><JOBPATH>" + JobPath +
                "</JOBPATH><DOBLOCKINGCALL>False</DOBLOCKINGCALL><PROCESSORNAME>" + Processor + "</PROCESSORNAME></DAMJOBINFO></INPUTXML></REQUEST>";
        }

        private void AssertDone(string JobID)
        {
            Assert.Equal("Done", EngineData.Text(EngineData.Find("DAMJOB", "DAMJOBID", JobID), "*/DAMJOB/STATUS"));
        }

        [Fact]
        public void AnFTPJobUploadsTheJobsFilesIntoTheJobsFolder()
        {
            string strQueue = @".\private$\test_sequentialdownload";
            string strJobName = NewJob();
            string strJobPath = Path.Combine(Path.GetTempPath(), "ftp" + Guid.NewGuid().ToString("N")) + "\\" + strJobName;
            Directory.CreateDirectory(Path.Combine(strJobPath.Replace('\\', '/'), "INPUT"));
            File.WriteAllText(Path.Combine(strJobPath.Replace('\\', '/'), "INPUT", "a.txt"), "asset");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new CheckoutProcessor());

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("DAMFTP", Request("DAMFTP", strJobName, strJobPath, "",
                "<HOSTNAME>127.0.0.1</HOSTNAME><USERNAME>welbezaftp</USERNAME><PASSWORD>FTP_USER_PASSWORD_PLACEHOLDER</PASSWORD><DESTINATIONDIRECTORY>uploads</DESTINATIONDIRECTORY>" +
                "<NOTIFICATIONONERROR>FALSE</NOTIFICATIONONERROR><NOTIFICATIONONCOMPLETION>FALSE</NOTIFICATIONONCOMPLETION><NOTIFYUSERSLIST />")));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));

            Assert.Equal("asset", File.ReadAllText("/var/lib/welbeza/FTP/uploads/" + strJobName + "/a.txt"));
            AssertDone(strJobName);
            Directory.Delete("/var/lib/welbeza/FTP/uploads/" + strJobName, true);
        }

        [Fact]
        public void AZipJobZipsTheJobsFilesIntoItsOutputFolder()
        {
            string strQueue = @".\private$\test_sequentialdownload";
            string strJobID = NewJob();
            string strFolder = Path.Combine(Path.GetTempPath(), "zip" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strFolder, strJobID, "INPUT"));
            File.WriteAllText(Path.Combine(strFolder, strJobID, "INPUT", "a.txt"), "asset");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new CheckoutProcessor());

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("DAMCOMPRESSION", Request("DAMCOMPRESSION", strJobID, strFolder + "\\" + strJobID, "",
                "<ZIPFILENAME>batch</ZIPFILENAME><COMPRESSIONLEVEL>9</COMPRESSIONLEVEL><CREATESEA>FALSE</CREATESEA>")));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));

            using (ZipArchive objZip = ZipFile.OpenRead(Path.Combine(strFolder, strJobID, "OUTPUT", "batch.zip")))
            {
                Assert.Equal("asset", new StreamReader(objZip.GetEntry("a.txt").Open()).ReadToEnd());
            }
            AssertDone(strJobID);
            // The mail to the job's owner with the link to the job's status page, in the pickup folder
            Assert.Contains(Directory.GetFiles("/var/lib/welbeza/MailPickup").Select(File.ReadAllText),
                strMail => strMail.Contains("Subject: Zip file created successfully: batch") && strMail.Contains("CompressionJobStatusPage") && strMail.Contains(strJobID));
            Directory.Delete(strFolder, true);
        }

        [Fact]
        public void ACopyJobCopiesTheJobsFilesIntoEachUsersFolder()
        {
            string strQueue = @".\private$\test_simultaneousdownload";
            string strJobID = NewJob();
            string strFolder = Path.Combine(Path.GetTempPath(), "cpy" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strFolder, strJobID, "INPUT"));
            File.WriteAllText(Path.Combine(strFolder, strJobID, "INPUT", "a.txt"), "asset");
            QueueDispatcher objDispatcher = new QueueDispatcher(strQueue, new CheckoutProcessor());

            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("DAMCOPY", Request("DAMCOPY", strJobID, strFolder + "\\" + strJobID,
                "<SECTIONPATH>F1</SECTIONPATH>", "<DESTINATIONDIRECTORY>" + strFolder + "\\out</DESTINATIONDIRECTORY><USERNAME>user1</USERNAME><NOTIFYUSERSLIST />" +
                "<NOTIFYSENDER /><FOLDERNAME>batch</FOLDERNAME><USERLIST><USER><LOGINNAME>user1</LOGINNAME><FIRSTNAME>U</FIRSTNAME><LASTNAME>One</LASTNAME></USER></USERLIST>")));
            Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));

            Assert.Equal("asset", File.ReadAllText(Path.Combine(strFolder, "out", "user1", "batch", "a.txt")));
            AssertDone(strJobID);
            Directory.Delete(strFolder, true);
        }
    }
}
