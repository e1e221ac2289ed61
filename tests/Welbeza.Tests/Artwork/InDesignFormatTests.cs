/*
 * Checks that FormatFacade.CreateInDesignFormat unpacks an InDesign zip into the Format Watcher's
 * folder in the background. The test builds a two-entry zip in the system temp folder and starts
 * the request. It then polls for the unpacked info file and checks the folder's files and the
 * job's status.
 */
using System.IO;
using System.IO.Compression;
using System.Threading;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class InDesignFormatTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// The zip of an InDesign format is handed to the Format Watcher: unpacked in the background into the
        /// watcher's folder of the user, campaign, design and format, with the format's details and the request id, the
        /// request waiting for the watcher.
        /// </summary>
        [Fact]
        public void AnInDesignFormatZipIsHandedToTheFormatWatcher()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strName = "Card" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            string strZip = Path.Combine(Path.GetTempPath(), strName + ".zip");
            // The expected folder is the tenant's watcher root followed by user, campaign, design
            // and format name, and the asserts depend on the facade writing to exactly this path.
            string strFolder = Path.Combine("/var/lib/welbeza/SampleTenant/ArtworkProducer/FormatWatcher/ThroughUI", m_World.UserID, m_World.CampaignID, m_World.DesignID, strName);
            // The archive is disposed before the facade call, because a ZipArchive writes its
            // central directory only on dispose.
            using (ZipArchive objZip = ZipFile.Open(strZip, ZipArchiveMode.Create))
            {
                using (StreamWriter objWriter = new StreamWriter(objZip.CreateEntry(strName + ".indd").Open()))
                {
                    objWriter.Write("InDesign document");
                }
                using (StreamWriter objWriter = new StreamWriter(objZip.CreateEntry(strName + "_INFO.XML").Open()))
                {
                    objWriter.Write("<FORMATINFO><PAGES>1</PAGES></FORMATINFO>");
                }
            }

            string strRequestID = objFacade.CreateInDesignFormat(strZip, m_World.CampaignID, m_World.DesignID, "<FORMAT><FORMATNAME>" + strName + "</FORMATNAME><FORMATTYPE>INDESIGN</FORMATTYPE></FORMAT>");
            // Polls up to 50 times, 100 ms apart (about 5 seconds), for the info file; the asserts
            // run whether or not it appeared.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(strFolder, strName + "_INFO.XML")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(strRequestID, File.ReadAllText(Path.Combine(strFolder, "RequestID.txt")));
            Assert.True(File.Exists(Path.Combine(strFolder, strName + ".indd")) && File.Exists(Path.Combine(strFolder, strName + "_INFO.XML")));
            Assert.Equal(strName, ArtworkWorld.Text(File.ReadAllText(Path.Combine(strFolder, "FormatDetails.xml")), "FORMAT/FORMATNAME"));
            // After unpacking, the request is still expected to report UnzippingFormatFile.
            Assert.Equal(FormatFacade.CreateIndesignFormatStatus.UnzippingFormatFile, FormatFacade.Get_CreateInDesignFormatJobStatus(strRequestID));
        }
    }
}
