using System;
using System.IO;
using System.Linq;
using System.Xml;
using Welbeza.Services.WindowsService.DAMJobCopyService;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAMJobCopy
{
    /// <summary>
    /// 014's job copy, as its watcher (FWProcessor.HandleDirectoryChanges) runs it for an AssetInfo created under the
    /// watched mount point: the job is recorded as a file notification and moved under the cataloguer's mount point.
    /// The job's name is taken there already, so it is renamed and the rename's mail is written.
    /// </summary>
    [Collection("ALServices")]
    public class DAMJobCopyTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "dj" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void AJobDroppedUnderTheWatchedMountPointIsMovedToTheCatalogerMountPointRenamedAndMailed()
        {
            string strLogin = "vendor-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string strJob = Path.Combine(m_Folder, "drop", strLogin, "Job1");
            DateTime dtStart = DateTime.Now.AddSeconds(-1);
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><FIRSTNAME>Job</FIRSTNAME><LASTNAME>Vendor</LASTNAME><EMAILID>vendor@localhost</EMAILID></USER>");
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
            Assert.Contains(new DirectoryInfo("/var/lib/welbeza/MailPickup").GetFiles("*.eml"), objFile => objFile.LastWriteTime >= dtStart && File.ReadAllText(objFile.FullName).Contains("admin@localhost"));
        }
    }
}
