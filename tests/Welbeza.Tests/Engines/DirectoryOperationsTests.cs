/*
 * Exercises DirectoryOperations on real folders under the system temp path. One test creates,
 * copies, moves, measures and recursively deletes; the other reads the error XML of a failed
 * CreateFolder. Each run uses a fresh GUID-named path so runs don't collide. Membership in the
 * ALServices collection keeps xUnit from running this class in parallel with other classes of that
 * collection.
 */
using System;
using System.IO;
using System.Xml;
using Welbeza.Services.Engines.DirectoryEngine;
using Xunit;

namespace Welbeza.Tests.Engines
{
    // Folders are deleted through 004's SASMOMDirectory, which asks ALInfrastructureWS for the mount points on this machine
    [Collection("ALServices")]
    public class DirectoryOperationsTests
    {
        private static DirectoryOperations Local()
        {
            return new DirectoryOperations(1, "English", EngineData.Tenant, false);
        }

        private static string NewFolderPath()
        {
            return Path.Combine(Path.GetTempPath(), "WelbezaDirectoryTest" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void FilesAreCopiedMovedAndMeasuredAndTheFolderDeletedWithThem()
        {
            DirectoryOperations objDirectory = Local();
            string strFolder = NewFolderPath();
            string strSub = Path.Combine(strFolder, "Sub");
            ulong ulFileSize = 0, ulFolderSize = 0;

            // Only Sub is named, yet strFolder is used below as an existing folder. CreateFolder
            // therefore builds the missing parent as well.
            Assert.Null(objDirectory.CreateFolder(strSub));
            File.WriteAllBytes(Path.Combine(strSub, "one.bin"), new byte[10]);
            Assert.Null(objDirectory.CopyFile(Path.Combine(strSub, "one.bin"), Path.Combine(strSub, "two.bin")));
            Assert.Null(objDirectory.MoveFile(Path.Combine(strSub, "two.bin"), Path.Combine(strFolder, "three.bin")));
            Assert.Null(objDirectory.GetFileSize(Path.Combine(strFolder, "three.bin"), ref ulFileSize));
            // One.bin in Sub plus three.bin at the top give 10 + 10 = 20 bytes, so GetFolderSize
            // counts subfolders too.
            Assert.Null(objDirectory.GetFolderSize(strFolder, ref ulFolderSize));

            // Two.bin was moved away, so it must be gone from its old place.
            Assert.False(objDirectory.IsFileExists(Path.Combine(strSub, "two.bin")));
            Assert.True(objDirectory.IsFolderExists(strSub));
            Assert.Equal(10ul, ulFileSize);
            Assert.Equal(20ul, ulFolderSize);
            // With true, the folder goes away together with its file and its non-empty subfolder.
            Assert.Null(objDirectory.DeleteFolder(strFolder, true));
            Assert.False(Directory.Exists(strFolder));
        }

        [Fact]
        public void AFailedCreateFolderNamesTheExceptionTypeWhereTheVaultLooksForIt()
        {
            string strFile = NewFolderPath();
            XmlDocument objError = new XmlDocument();
            // A file at the path blocks the folder, so CreateFolder must fail and return error XML
            // instead of null.
            File.WriteAllText(strFile, "in the way");
            try
            {
                // The exception type sits under INNERERROR, one ERROR level below the outer one.
                objError.LoadXml(Local().CreateFolder(strFile));
                Assert.Equal("IOException", objError.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR/ERROR/EXCEPTIONTYPE").InnerText);
            }
            finally
            {
                // Runs even when an assertion fails, so the blocking file never outlives the test.
                File.Delete(strFile);
            }
        }
    }
}
