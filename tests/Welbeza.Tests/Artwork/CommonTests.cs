using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class CommonTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// A DAM folder path is made under the artwork producer's vault, and a page of a format is moved to another
        /// place in the order.
        /// </summary>
        [Fact]
        public void AFolderPathIsMadeAndAPageIsReordered()
        {
            Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade objFacade = m_World.Facade(
                new Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution));
            string strFolder = "Logos" + System.Guid.NewGuid().ToString("N").Substring(0, 8), strPageID, strGroupID;
            ulong ulSectionID;

            ArtworkWorld.Ok(objFacade.CreateSectionOnPath(ArtworkWorld.Vault + "\\Shared\\" + strFolder, out ulSectionID));
            Assert.Equal(strFolder, EngineData.Text(EngineData.Find("SECTION", "SECTIONID", ulSectionID.ToString()), "SECTIONCOLLECTION/SECTION/NAME"));
            m_World.NewHTMLFormat("Reordered", out strPageID, out strGroupID);
            string strReorderXML = "<ARTWORKPAGE><ARTWORKPAGEID>" + strPageID + "</ARTWORKPAGEID><ARTWORKPAGEORDER>3</ARTWORKPAGEORDER></ARTWORKPAGE>";
            ArtworkWorld.Ok(objFacade.ObjectReordering(ref strReorderXML));
            Assert.Equal("3", EngineData.Text(EngineData.Find("ARTWORKPAGE", "ARTWORKPAGEID", strPageID), "ARTWORKPAGECOLLECTION/ARTWORKPAGE/ARTWORKPAGEORDER"));
        }

        /// <summary>
        /// An image is flipped, turned and resized in the designer's image editor (processFile, through ALDAMWS's
        /// rendering): the edited image comes back.
        /// </summary>
        [Fact]
        public void AnImageIsFlippedRotatedAndResized()
        {
            string strPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap objImage = new Bitmap(40, 20))
            using (Graphics objGraphics = Graphics.FromImage(objImage))
            {
                objGraphics.Clear(Color.Blue);
                objGraphics.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                objImage.Save(strPath, ImageFormat.Png);
            }
            XPathNavigator objActions = new XPathDocument(new StringReader("<ImageActionList><FlipAction Direction='0'/><RotateAction Angle='90'/><ResizeAction width='10' height='20'/>" +
                "</ImageActionList>")).CreateNavigator().SelectSingleNode("ImageActionList");

            ArtworkWorld.Ok(m_World.Facade(new Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English",
                ArtworkWorld.Solution)).processFile(ref strPath, objActions, "PNG", "LOCAL"));
            // The left half was red: flipped to the right, then turned down to the bottom
            using (FileStream objStream = new FileStream(strPath, FileMode.Open))
            using (Bitmap objResult = new Bitmap(objStream))
            {
                Assert.Equal(new Size(10, 20), objResult.Size);
                Assert.Equal(Color.Blue.ToArgb(), objResult.GetPixel(5, 3).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), objResult.GetPixel(5, 16).ToArgb());
            }
        }

        /// <summary>
        /// A facade's error (an import zip without the format's XML) is logged in the store through the service, as a
        /// JOBERROR of the application FormatFacade.
        /// </summary>
        [Fact]
        public void AFacadesErrorIsLoggedInTheStore()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            // The uploaded zip, in a folder of its own, its path joined with '\\' as the pages join it
            string strZip = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"))).FullName + "\\Empty_1.zip";
            int iLogged = Logged();
            using (ZipArchive objZip = ZipFile.Open(strZip, ZipArchiveMode.Create))
            {
                objZip.CreateEntry("readme.txt");
            }

            string strRequestID = objFacade.ImportFormat(strZip, m_World.DesignID, m_World.CampaignID);
            for (int i = 0; i < 50 && objFacade.GetImportFormatStatus(strRequestID) != FormatFacade.FormatImportStatus.InvalidZip; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(FormatFacade.FormatImportStatus.InvalidZip, objFacade.GetImportFormatStatus(strRequestID));
            Assert.Equal(iLogged + 1, Logged());
        }

        /// <summary>
        /// The JOBERRORs of FormatFacade that tell of a missing format XML.
        /// </summary>
        private static int Logged()
        {
            int iCount = 0;
            foreach (XmlNode objError in EngineData.Find("JOBERROR", "APPLICATIONNAME", "FormatFacade").SelectNodes("JOBERRORCOLLECTION/JOBERROR/ERRORMESSAGE"))
            {
                iCount += objError.InnerXml.Contains("Format input xml does not exist") ? 1 : 0;
            }
            return iCount;
        }
    }
}
