using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Services.WindowsService.DAMJobCopyService;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAMJobCopy
{
    /// <summary>
    /// 014's job copy, as its watcher (FWProcessor.HandleDirectoryChanges) runs it for an AssetInfo created under the
    /// watched mount point: the job is recorded as a file notification and moved under the cataloguer's mount point.
    /// The job's name is taken there already, so it is renamed and the rename's mail is written to the address of the
    /// vendor's cataloguer preferences. The service itself, started with mono-service as the README does, recovers a job
    /// it was waiting for when it stopped.
    /// </summary>
    [Collection("ALServices")]
    public class DAMJobCopyTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "dj" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        [Fact]
        public void AJobDroppedUnderTheWatchedMountPointIsMovedToTheCatalogerMountPointRenamedAndMailed()
        {
            string strLogin = "vendor-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string strJob = Path.Combine(m_Folder, "drop", strLogin, "Job1");
            DateTime dtStart = DateTime.Now.AddSeconds(-1);
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><FIRSTNAME>Job</FIRSTNAME><LASTNAME>Vendor</LASTNAME><EMAILID>vendor@localhost</EMAILID></USER>");
            ALServiceHeader objVendor = DAMWorld.Login(strLogin);
            DAMWorld.Ok(DAMWorld.Get.Service(objVendor).UpdateUserDAMPesonalization("<USERDAMPERSONALIZATION><CONFIGURATIONXML><APPLICATIONSETTINGS><CATALOGERPREFERENCES>" +
                "<EMAILNOTIFICATION>ALWAYS</EMAILNOTIFICATION><EMAILADDRESS>" + strLogin + "@localhost</EMAILADDRESS></CATALOGERPREFERENCES></APPLICATIONSETTINGS></CONFIGURATIONXML>" +
                "<USER_DAMPERSONALISATION TYPE='RELATION' PARENTID='TRUE'>" + objVendor.UserID + "</USER_DAMPERSONALISATION></USERDAMPERSONALIZATION>"));
            Directory.CreateDirectory(Path.Combine(strJob, "Originals"));
            Directory.CreateDirectory(Path.Combine(m_Folder, "cataloger", strLogin, "Job1"));
            File.WriteAllText(Path.Combine(strJob, "Originals", "photo.txt"), "the original");
            File.WriteAllText(Path.Combine(strJob, "AssetInfo"), "<ASSETINFO><DIGITALASSETCOUNT>1</DIGITALASSETCOUNT><SECTION><DIGITALASSET><NAME>photo.txt</NAME></DIGITALASSET></SECTION></ASSETINFO>");
            TenantInfo objTenant = new TenantInfo { ExternalMountPoint = Path.Combine(m_Folder, "drop"), MountPoint = Path.Combine(m_Folder, "cataloger"), TenantName = EngineData.Tenant, ServiceName = "DAMJobCopyTests" };

            new ProcessFileNotification(objTenant, objTenant.ExternalMountPoint + "\\" + strLogin + "\\Job1\\AssetInfo").ProcessNewJob();

            string strMoved = Directory.GetDirectories(Path.Combine(m_Folder, "cataloger", strLogin), "Job1_*").Single();
            Assert.Equal("the original", File.ReadAllText(Path.Combine(strMoved, "Originals", "photo.txt")));
            Assert.True(File.Exists(Path.Combine(strMoved, "AssetInfo")));
            Assert.False(Directory.Exists(strJob));
            XmlNode objMail = EngineData.Find("NOTIFICATION", "NOTIFICATIONTYPEID", "5652").SelectNodes("NOTIFICATIONCOLLECTION/NOTIFICATION").Cast<XmlNode>()
                .Single(objNode => objNode.OuterXml.Contains("RenamedJobName=\"" + Path.GetFileName(strMoved) + "\""));
            Assert.Equal("SENT", EngineData.Text(objMail, "STATUS"));
            // The mail, from Admin to the vendor's address, names the job and its new name
            Assert.Contains(new DirectoryInfo("/var/lib/welbeza/MailPickup").GetFiles("*.eml").Where(objFile => objFile.LastWriteTime >= dtStart).Select(objFile => File.ReadAllText(objFile.FullName)),
                strMail => strMail.Contains("From: admin@localhost") && strMail.Contains("To: " + strLogin + "@localhost") && strMail.Contains("JobName: Job1") &&
                    strMail.Contains("RenamedJobName: " + Path.GetFileName(strMoved)));
        }

        /// <summary>
        /// Originals whose names hold an ampersand, as file names often do, are moved with the job.
        /// </summary>
        [Fact]
        public void AJobWithAnAmpersandInAFileNameIsMoved()
        {
            string strLogin = "vendor-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string strJob = Path.Combine(m_Folder, "drop", strLogin, "Job1");
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><FIRSTNAME>Job</FIRSTNAME><LASTNAME>Vendor</LASTNAME><EMAILID>vendor@localhost</EMAILID></USER>");
            Directory.CreateDirectory(Path.Combine(strJob, "Originals"));
            File.WriteAllText(Path.Combine(strJob, "Originals", "R&D.txt"), "the original");
            File.WriteAllText(Path.Combine(strJob, "AssetInfo"), "<ASSETINFO><DIGITALASSETCOUNT>1</DIGITALASSETCOUNT><SECTION><DIGITALASSET><NAME>R&amp;D.txt</NAME></DIGITALASSET></SECTION></ASSETINFO>");
            TenantInfo objTenant = new TenantInfo { ExternalMountPoint = Path.Combine(m_Folder, "drop"), MountPoint = Path.Combine(m_Folder, "cataloger"), TenantName = EngineData.Tenant, ServiceName = "DAMJobCopyTests" };

            new ProcessFileNotification(objTenant, objTenant.ExternalMountPoint + "\\" + strLogin + "\\Job1\\AssetInfo").ProcessNewJob();

            Assert.Equal("the original", File.ReadAllText(Path.Combine(m_Folder, "cataloger", strLogin, "Job1", "Originals", "R&D.txt")));
            Assert.False(Directory.Exists(strJob));
        }

        /// <summary>
        /// DAMJobCopy.exe under mono-service (a child process, stopped by a kill as a machine stops it).
        /// </summary>
        private static Process StartService(string LockFile)
        {
            string strRoot = Path.GetDirectoryName(ALCommon.GetInstallationDir().TrimEnd('/', '\\'));
            ProcessStartInfo objStart = new ProcessStartInfo("mono-service", "--no-daemon -l:" + LockFile + " -d:" + Path.Combine(strRoot, "Welbeza.Services.WindowsService.DAMJobCopyService", "bin", "Debug") + " DAMJobCopy.exe");
            objStart.UseShellExecute = false;
            objStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(objStart);
        }

        private static void Stop(Process Service, string LockFile)
        {
            if (!Service.HasExited)
            {
                Service.Kill();
                Service.WaitForExit();
            }
            File.Delete(LockFile);
        }

        /// <summary>
        /// The vendor drops a job whose AssetInfo names two originals, one of them not there yet: the service records it
        /// and waits for it. It stops; the second original arrives; after its restart the service moves the whole job.
        /// </summary>
        [Fact]
        public void AJobLeftWaitingWhenTheServiceStopsIsMovedWholeAfterItsRestart()
        {
            XmlDocument objTenantXML = new XmlDocument();
            objTenantXML.Load(ALCommon.GetTenantXMLPath(EngineData.Tenant));
            string strLogin = "vendor-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string strJob = Path.Combine(objTenantXML.SelectSingleNode("CONFIGURATION/CATALOGER/EXTERNALCATALOGERMOUNTPOINT").InnerText, strLogin, "Late");
            string strMoved = Path.Combine(objTenantXML.SelectSingleNode("CONFIGURATION/CATALOGER/MOUNTPOINT").InnerText, strLogin, "Late");
            string strLock = Path.Combine(m_Folder, "DAMJobCopy1.lock");
            Directory.CreateDirectory(m_Folder);
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><FIRSTNAME>Job</FIRSTNAME><LASTNAME>Vendor</LASTNAME><EMAILID>vendor@localhost</EMAILID></USER>");
            Directory.CreateDirectory(Path.Combine(strJob, "Originals"));
            File.WriteAllText(Path.Combine(strJob, "Originals", "one.txt"), "one");
            Process objService = StartService(strLock);
            try
            {
                // The job's AssetInfo comes last; until the watcher has caught it (Mono's starts a moment after the service), it comes again
                for (int i = 0; i < 120 && EngineData.Find("FILENOTIFICATION", "JOBNAME", "Late").SelectSingleNode("//FILENOTIFICATION[STATUS='New Job' and contains(ORIGINALPATH, '" + strLogin + "')]") == null; i++)
                {
                    if (i % 20 == 0)
                    {
                        File.Delete(Path.Combine(strJob, "AssetInfo"));
                        File.WriteAllText(Path.Combine(strJob, "AssetInfo"), "<ASSETINFO><DIGITALASSETCOUNT>2</DIGITALASSETCOUNT><SECTION><DIGITALASSET><NAME>one.txt</NAME></DIGITALASSET>" +
                            "<DIGITALASSET><NAME>two.txt</NAME></DIGITALASSET></SECTION></ASSETINFO>");
                    }
                    Thread.Sleep(500);
                }
                Stop(objService, strLock);
                File.WriteAllText(Path.Combine(strJob, "Originals", "two.txt"), "two");

                strLock = Path.Combine(m_Folder, "DAMJobCopy2.lock");
                objService = StartService(strLock);
                for (int i = 0; i < 120 && Directory.Exists(strJob); i++)
                {
                    Thread.Sleep(500);
                }
            }
            finally
            {
                Stop(objService, strLock);
            }

            Assert.True(File.Exists(Path.Combine(strMoved, "AssetInfo")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(strMoved, "Originals", "two.txt")));
            Assert.False(Directory.Exists(strJob));
            Directory.Delete(Path.GetDirectoryName(strMoved), true);
        }
    }
}
