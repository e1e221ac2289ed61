/*
 * Calls SASMOMDirectory.DeleteFolder. A temp folder holding a subfolder and a file is deleted
 * outright. A folder under the tenant's mount point, a path that climbs back to that folder with
 * "..", and the mount point itself are refused, and the test then removes its own folder.
 */
using System;
using System.IO;
using System.Xml;
using Welbeza.IOProxy;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 004 IOProxy folder deletion, checked against Installation/Binaries/AvoidFolderDeletion.xml and, this machine running
    /// the web services (WebServicesInstalled), against the tenants' mount points that ALInfrastructureWS names.
    /// </summary>
    [Collection("ALServices")]
    public class SASMOMDirectoryTests
    {
        [Fact]
        public void DeletesAFolderWithItsFilesWhereItsPathHasLowerCaseLetters()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "Del" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strFolder, "sub"));
            File.WriteAllText(Path.Combine(strFolder, "sub", "a.txt"), "a");

            // The guid's "N" form is lowercase hex, so the path has the lowercase letters the test
            // name refers to.
            Assert.True(SASMOMDirectory.DeleteFolder(strFolder, true, new Context(5, 7, "SampleTenant", "DAM")));
            Assert.False(Directory.Exists(strFolder));
        }

        [Fact]
        public void TheTenantsMountPointAndWhatIsBelowItAreNotDeleted()
        {
            XmlDocument objTenantDoc = new XmlDocument();
            objTenantDoc.Load(ALCommon.GetTenantXMLPath("SampleTenant"));
            string strMountPoint = objTenantDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/MOUNTPOINT").InnerText;
            // This folder is built under the tenant's mount point, which is read from the tenant's
            // XML.
            string strFolder = strMountPoint + "/Del" + Guid.NewGuid().ToString("N");
            Context objContext = new Context(5, 7, "SampleTenant", "DAM");
            Directory.CreateDirectory(strFolder + "/sub");

            Assert.False(SASMOMDirectory.DeleteFolder(strFolder, true, objContext));
            // "sub/../" resolves back to strFolder, and this form of the path throws instead of
            // returning false.
            Assert.ThrowsAny<Exception>(() => SASMOMDirectory.DeleteFolder(strFolder + "/sub/../", true, objContext));
            Assert.False(SASMOMDirectory.DeleteFolder(strMountPoint, true, objContext));
            // Checks that none of the calls above removed anything.
            Assert.True(Directory.Exists(strFolder + "/sub"));
            Directory.Delete(strFolder, true);
        }
    }
}
