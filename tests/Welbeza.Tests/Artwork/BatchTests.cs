/*
 * Drives one batch from format template to job. The facade writes an Excel workbook for the shared
 * format, the test fills one row through NPOI and writes the file back, and the facade validates
 * it and reads it into artwork collection XML. The job facade then turns that XML into the
 * artworks of a new job. The collection XML is passed by ref into CreateBatchArtworks and comes
 * back with the new artwork id, which the last assertions look for in the stored job and in the
 * job folder's BatchArtworkGeneration.xml.
 */
using System.Collections.Specialized;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// Tests of one xUnit collection run one after another, never in parallel with each other, so
    /// the shared world's objects are not used by two tests at once.
    /// </summary>
    [Collection("ALServices")]
    public class BatchTests
    {
        /// <summary>
        /// ArtworkWorld.Get is a Lazy value built once, so every test class here works on the same
        /// session, campaign, design and format.
        /// </summary>
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// The Excel template of a format is made, an artwork row is filled in, the workbook is read into an
        /// artwork collection (the grid's rows hold it), and a batch job makes its artworks (its progress stored: one in
        /// progress of one) and hands BatchArtworkGeneration.xml to the media processor.
        /// </summary>
        [Fact]
        public void ABatchOfArtworksIsMadeFromAnExcelFile()
        {
            Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade objFacade = m_World.Facade(new Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution));
            ArtworkJobFacade objJobs = m_World.Facade(new ArtworkJobFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution));
            StringCollection objFormats = new StringCollection { m_World.FormatID };
            string strExcelPath, strJobXML = "<ARTWORKJOB><JOBNAME>Batch</JOBNAME><JOBSTATUS>New</JOBSTATUS></ARTWORKJOB>";

            // The format list holds only the shared format, so the workbook has the one sheet
            // named Format_ plus its id that is read below.
            ArtworkWorld.Ok(objFacade.GenerateFormatTemplateExcel(objFormats, out strExcelPath));
            HSSFWorkbook objBook;
            using (FileStream objStream = File.OpenRead(strExcelPath))
            {
                objBook = new HSSFWorkbook(objStream);
            }
            ISheet objSheet = objBook.GetSheet("Format_" + m_World.FormatID);
            // Zero-based row 3 is taken as the header row of field names and row 4 is created for
            // the new artwork, so the test depends on the template placing its headers exactly
            // there.
            IRow objHeader = objSheet.GetRow(3), objRow = objSheet.CreateRow(4);
            for (int i = 0; i < objHeader.LastCellNum; i++)
            {
                string strField = objHeader.GetCell(i).StringCellValue;
                // Each cell is filled by its column's header: ARTWORKNAME gets "Batch leaflet",
                // every column starting with ALTE_ gets "Autumn", and any other column gets an
                // empty string.
                objRow.CreateCell(i).SetCellValue(strField == "ARTWORKNAME" ? "Batch leaflet" : strField.StartsWith("ALTE_") ? "Autumn" : "");
            }
            // File.Create truncates the file, so the path the facade answered now holds the
            // workbook with the filled row.
            using (FileStream objStream = File.Create(strExcelPath))
            {
                objBook.Write(objStream);
            }
            Assert.True(objFacade.ValidateFormatExcel(objFormats, strExcelPath));
            string strArtworksXML = objFacade.GenerateArtworkCollectionXMLFromExcel(strExcelPath);
            Assert.Equal("Autumn", ArtworkWorld.Text(strArtworksXML, "ARTWORKCOLLECTION/ARTWORK[ARTWORKNAME='Batch leaflet']/*[starts-with(name(), 'ALTE_')]"));
            Assert.Equal("Autumn", ArtworkWorld.Text(objFacade.GenerateGridXMLFromArtworkCollectionXML(strArtworksXML), "ARTWORKCOLLECTION/ARTWORK[ARTWORKNAME='Batch leaflet']/*[starts-with(name(), 'ALTE_')]"));

            ArtworkWorld.Ok(objJobs.CreateArtworkJob(ref strJobXML));
            string strJobID = ArtworkWorld.Text(strJobXML, "ARTWORKJOB/JOBID");
            // strArtworksXML is passed by ref and comes back with an ARTWORKID in its artwork,
            // which the next line reads.
            ArtworkWorld.Ok(objJobs.CreateBatchArtworks(strJobID, ref strArtworksXML));
            string strArtworkID = ArtworkWorld.Text(strArtworksXML, "ARTWORKCOLLECTION/ARTWORK/ARTWORKID");
            Assert.Equal(strArtworkID, EngineData.Text(EngineData.Find("ARTWORKJOB", "JOBID", strJobID, "ARTWORKJOB_ARTWORK"), "//ARTWORKJOB_ARTWORK/ARTWORK/ARTWORKID"));
            Assert.Equal("0$1$0$1", EngineData.Text(EngineData.Find("ARTWORKJOB", "JOBID", strJobID), "*/ARTWORKJOB/ARTWORKCOUNTS"));
            Assert.Contains("Autumn", File.ReadAllText(Path.Combine(objFacade.GetArtworkJobPath(strJobID), "BatchArtworkGeneration.xml")));
        }
    }
}
