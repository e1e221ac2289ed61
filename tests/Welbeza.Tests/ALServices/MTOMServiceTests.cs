using System;
using System.IO;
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
            byte[] objContent = new byte[2 * 1048576 + 12345];
            XmlDocument objList = new XmlDocument();
            new Random(5).NextBytes(objContent);
            Directory.CreateDirectory(strFolder);
            File.WriteAllBytes(strSource, objContent);

            // Up to the web service machine: it picks where the file goes and answers it in NEWPATH
            FileTransferInfrastructure objUpload = new FileTransferInfrastructure("0", "0", InfrastructureServiceTests.Tenant, "English");
            objUpload.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMTOMWS");
            string strFileList = "<FILECOLLECTION><FILE><PATH>" + strSource + "</PATH><NAME>a.bin</NAME></FILE></FILECOLLECTION>";
            Assert.Null(objUpload.SaveFile(ref strFileList));
            objList.LoadXml(strFileList);
            string strServerPath = objList.SelectSingleNode("FILECOLLECTION/FILE/NEWPATH").InnerText;
            Assert.NotEqual(strSource, strServerPath);

            // And back, as the media server's files are pulled
            FileTransferInfrastructure objDownload = new FileTransferInfrastructure("0", "0", InfrastructureServiceTests.Tenant, "English");
            objDownload.UseMediaServer = true;
            strFileList = "<FILECOLLECTION><FILE><SOURCEPATH>" + strServerPath + "</SOURCEPATH><DESTINATIONPATH>" + strFolder +
                "\\back\\a.bin</DESTINATIONPATH></FILE></FILECOLLECTION>";
            Assert.Null(objDownload.GetFile(ref strFileList));

            Assert.Equal(objContent, File.ReadAllBytes(Path.Combine(strFolder, "back", "a.bin")));
            Directory.Delete(strFolder, true);
            Directory.Delete(Path.GetDirectoryName(strServerPath), true);
        }
    }
}
