using System;
using System.IO;
using Welbeza.IOProxy;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 004 IOProxy folder deletion, checked against Installation/Binaries/AvoidFolderDeletion.xml.
    /// </summary>
    public class SASMOMDirectoryTests
    {
        [Fact]
        public void DeletesAFolderWithItsFilesWhereItsPathHasLowerCaseLetters()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "Del" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(strFolder, "sub"));
            File.WriteAllText(Path.Combine(strFolder, "sub", "a.txt"), "a");

            Assert.True(SASMOMDirectory.DeleteFolder(strFolder, true, new Context(5, 7, "SampleTenant", "DAM")));
            Assert.False(Directory.Exists(strFolder));
        }
    }
}
