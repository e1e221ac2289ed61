/*
 * Tests file transfer through the service host. One test uploads a file of just over 2 MiB,
 * downloads it again and compares the bytes. Two tests submit file-converter jobs: in one the test
 * thread acts as the converter and answers, and in the other nothing answers. Each test works in
 * its own temporary folder named with a fresh GUID and deletes it once its asserts pass. The
 * converter submissions run on a pool thread because they wait for an answer, while the test
 * thread watches the job folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace Welbeza.Tests.ALServices
{
    /// <summary>
    /// ALMTOMWS / ALMEDIASERVERMTOMWS through the host, as 004's MTOMFileTransfer calls them when 003's
    /// FileTransferInfrastructure loads it (appSetting UploadAssemblyName) on more than one machine.
    /// </summary>
    [Collection("ALServices")]
    public class MTOMServiceTests
    {
        [Fact]
        public void AFileSentInChunksToTheServiceComesBackByteForByte()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "MTOM" + Guid.NewGuid().ToString("N"));
            string strSource = Path.Combine(strFolder, "a.bin");
            // 2 * 1048576 + 12345 = 2109497 bytes, which is not a whole number of MiB.
            byte[] objContent = new byte[2 * 1048576 + 12345];
            XmlDocument objList = new XmlDocument();
            // The fixed seed 5 gives the same content on every run.
            new Random(5).NextBytes(objContent);
            Directory.CreateDirectory(strFolder);
            File.WriteAllBytes(strSource, objContent);

            // Up to the web service machine: it picks where the file goes and answers it in NEWPATH
            FileTransferInfrastructure objUpload = new FileTransferInfrastructure("0", "0", InfrastructureServiceTests.Tenant, "English");
            objUpload.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMTOMWS");
            string strFileList = "<FILECOLLECTION><FILE><PATH>" + strSource + "</PATH><NAME>a.bin</NAME></FILE></FILECOLLECTION>";
            // SaveFile rewrites strFileList through ref and adds NEWPATH to it; a null answer
            // means no error.
            Assert.Null(objUpload.SaveFile(ref strFileList));
            objList.LoadXml(strFileList);
            string strServerPath = objList.SelectSingleNode("FILECOLLECTION/FILE/NEWPATH").InnerText;
            // The server copy must sit elsewhere, or the compare at the end could pass by reading
            // the source file itself.
            Assert.NotEqual(strSource, strServerPath);

            // And back, as the media server's files are pulled
            FileTransferInfrastructure objDownload = new FileTransferInfrastructure("0", "0", InfrastructureServiceTests.Tenant, "English");
            objDownload.UseMediaServer = true;
            // The test never creates the "back" folder, so the read below passes only if GetFile
            // made the destination.
            strFileList = "<FILECOLLECTION><FILE><SOURCEPATH>" + strServerPath + "</SOURCEPATH><DESTINATIONPATH>" + strFolder +
                "\\back\\a.bin</DESTINATIONPATH></FILE></FILECOLLECTION>";
            Assert.Null(objDownload.GetFile(ref strFileList));

            Assert.Equal(objContent, File.ReadAllBytes(Path.Combine(strFolder, "back", "a.bin")));
            Directory.Delete(strFolder, true);
            // Removes the server-side folder that holds the upload, which is the parent of
            // NEWPATH.
            Directory.Delete(Path.GetDirectoryName(strServerPath), true);
        }

        [Fact]
        public void AFileConverterJobIsSubmittedToTheWebServiceMachineAndItsOutputComesBack()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "Convert" + Guid.NewGuid().ToString("N"));
            string strJobs = Path.Combine(strFolder, "Jobs");
            string strInputXML = "<FILECONVERTERINPUT><INPUTFILE FILENAME='" + Path.Combine(strFolder, "a.txt") + "'/><OUTPUTFILE FILENAME='" +
                Path.Combine(strFolder, "converted.pdf") + "'/></FILECONVERTERINPUT>";
            string strJobFile = null;
            XmlDocument objJobDoc = new XmlDocument();
            Directory.CreateDirectory(strFolder);
            File.WriteAllText(Path.Combine(strFolder, "a.txt"), "artwork");
            // An earlier conversion's output, which this one replaces
            File.WriteAllText(Path.Combine(strFolder, "a.pdf"), "older");

            FileTransferInfrastructure objTransfer = new FileTransferInfrastructure("0", "0", InfrastructureServiceTests.Tenant, "English");
            // The lambda captures strInputXML, so the rewrite through ref can be read after the
            // task ends.
            Task<string> objSubmit = Task.Run(() => objTransfer.SubmitJobToFileConverter(ref strInputXML, strJobs, Path.Combine(strFolder, "a.pdf")));

            // The file converter (none ships here) takes the job from its folder, converts the uploaded file and answers
            for (int i = 0; i < 120 && strJobFile == null && !objSubmit.IsCompleted; i++)
            {
                // There are at most 120 polls of 500 ms, about 60 s; the loop stops early once the
                // job file appears or the submission ends.
                Thread.Sleep(500);
                strJobFile = Directory.Exists(strJobs) ? Directory.GetFiles(strJobs, "FILECONVERTERINPUT.XML", SearchOption.AllDirectories).FirstOrDefault() : null;
            }
            // If the submission ended first, its answer becomes the failure message.
            Assert.True(strJobFile != null, objSubmit.IsCompleted ? objSubmit.Result : "no job");
            objJobDoc.Load(strJobFile);
            // Acts as the converter: it upper-cases the input text into the output file that the
            // job file names.
            File.WriteAllText(objJobDoc.SelectSingleNode("*/OUTPUTFILE/@FILENAME").Value, File.ReadAllText(objJobDoc.SelectSingleNode("*/INPUTFILE/@FILENAME").Value).ToUpper());
            // The answer goes beside the job file, with success and a width of 595.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(strJobFile), "FILECONVERTEROUTPUT.XML"), "<FILECONVERTEROUTPUT><OUTPUT ErrorMessage='Success' WIDTH='595'/></FILECONVERTEROUTPUT>");

            Assert.True(objSubmit.Wait(TimeSpan.FromMinutes(1)));
            Assert.Null(objSubmit.Result);
            Assert.Equal("ARTWORK", File.ReadAllText(Path.Combine(strFolder, "a.pdf")));
            // The width from the answer is merged into the input XML, which is written back with
            // double-quoted attributes.
            Assert.Contains("WIDTH=\"595\"", strInputXML);
            Directory.Delete(strFolder, true);
        }

        [Fact]
        public void AFileConverterJobThatIsNeverAnsweredEndsWithAnError()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "Convert" + Guid.NewGuid().ToString("N"));
            string strInputXML = "<FILECONVERTERINPUT><INPUTFILE FILENAME='" + Path.Combine(strFolder, "a.txt") + "'/><OUTPUTFILE FILENAME='" +
                Path.Combine(strFolder, "converted.pdf") + "'/></FILECONVERTERINPUT>";
            Directory.CreateDirectory(strFolder);
            File.WriteAllText(Path.Combine(strFolder, "a.txt"), "artwork");

            // No file converter answers here
            MTOMFileTransfer objTransfer = new MTOMFileTransfer("0", "0", InfrastructureServiceTests.Tenant, "English");
            // Two polls keep the unanswered job well inside the one-minute wait below.
            objTransfer.MaxPolls = 2;
            Task<string> objSubmit = Task.Run(() => objTransfer.SubmitJobToFileConverter(ref strInputXML, Path.Combine(strFolder, "Jobs"), Path.Combine(strFolder, "a.pdf")));

            Assert.True(objSubmit.Wait(TimeSpan.FromMinutes(1)));
            // The exact timeout text is expected, not just any non-null error.
            Assert.Equal("File generation timed out", objSubmit.Result);
            Directory.Delete(strFolder, true);
        }
    }
}
