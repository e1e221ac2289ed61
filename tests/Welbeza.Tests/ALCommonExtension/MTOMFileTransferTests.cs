/*
 * Calls MTOMFileTransfer.SaveFile with a FILECOLLECTION that names a source file and a destination
 * path. One test expects the file to be copied into a folder that does not exist yet, and the list
 * passed by ref to gain a NEWPATH. The other puts a file at the destination first and expects an
 * answer that starts with ERRORCOLLECTION. Each test works in a fresh temp folder and deletes it
 * at the end.
 */
using System;
using System.IO;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 004 MTOMFileTransfer on a single machine (no DeploymentMode MULTI): files are copied locally. Run with
    /// MONO_IOMAP=all: the destination path uses '\' as the callers build it.
    /// </summary>
    public class MTOMFileTransferTests
    {
        [Fact]
        public void SaveFileCopiesTheFileToItsDestinationAndReportsTheNewPath()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "Save" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            string strSource = Path.Combine(strFolder, "a.txt");
            File.WriteAllText(strSource, "content");
            // The "out" folder does not exist yet, so the copy succeeds only if SaveFile creates
            // it, and the backslashes rely on MONO_IOMAP to map to real separators.
            string strDestination = strFolder + "\\out\\b.txt";
            string strFileList = "<FILECOLLECTION><FILE><PATH>" + strSource + "</PATH><NAME>a.txt</NAME><DESTINATIONPATH>" +
                strDestination + "</DESTINATIONPATH></FILE></FILECOLLECTION>";

            // SaveFile rewrites strFileList in place, which is why it is passed by ref, and a null
            // answer means success.
            Assert.Null(new MTOMFileTransfer("7", "5", "SampleTenant", "English").SaveFile(ref strFileList));

            // The copy is read back through Path.Combine so the check does not depend on how the
            // backslashed path was mapped.
            Assert.Equal("content", File.ReadAllText(Path.Combine(strFolder, "out", "b.txt")));
            Assert.Contains("<NEWPATH>" + strDestination + "</NEWPATH>", strFileList);
            Directory.Delete(strFolder, true);
        }

        [Fact]
        public void SaveFileReportsACopyThatFails()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "Save" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            string strSource = Path.Combine(strFolder, "a.txt");
            File.WriteAllText(strSource, "content");
            // A file already sits at the destination, so the copy is expected to fail instead of
            // overwriting it.
            File.WriteAllText(Path.Combine(strFolder, "b.txt"), "older");
            string strFileList = "<FILECOLLECTION><FILE><PATH>" + strSource + "</PATH><NAME>a.txt</NAME><DESTINATIONPATH>" +
                strFolder + "\\b.txt</DESTINATIONPATH></FILE></FILECOLLECTION>";

            Assert.StartsWith("<ERRORCOLLECTION>", new MTOMFileTransfer("7", "5", "SampleTenant", "English").SaveFile(ref strFileList));
            Directory.Delete(strFolder, true);
        }
    }
}
