using System.IO;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class BookTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// J15: a book of one spread with an InDesign artwork is generated (a media job per artwork goes to the InDesign
        /// renderer and the book is in progress) once its spread, excluded, is included again; copied, and deleted.
        /// </summary>
        [Fact]
        public void ABookIsGeneratedCopiedAndDeleted()
        {
            BookFacade objFacade = new BookFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution);
            string strFormatID = m_World.NewInDesignFormat("Catalogue page"), strBookXML = null;
            string strArtworkID = m_World.NewArtwork("Page one", strFormatID);
            string strBookID = EngineData.Text(EngineData.Create("<BOOK><NAME>Catalogue</NAME><STATUS>Draft</STATUS><MARKEDASDELETED>0</MARKEDASDELETED><BOOK_SPREAD><SPREAD><NAME>Catalogue</NAME><SPREADORDER>1</SPREADORDER>" +
                "<FORMAT_SPREAD TYPE='RELATION'>" + strFormatID + "</FORMAT_SPREAD><EXCLUDEWHILEGENERATION>0</EXCLUDEWHILEGENERATION><SPREAD_ARTWORK TYPE='RELATION'>" + strArtworkID + "</SPREAD_ARTWORK></SPREAD></BOOK_SPREAD></BOOK>"), "BOOKID");
            string strSpreadID = EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID, "BOOK_SPREAD"), "//SPREAD/SPREADID");
            ulong ulCopyID = 0;

            // An excluded spread is left out of the generation until it is included again
            ArtworkWorld.Ok(objFacade.ExcludeSpreads(strSpreadID));
            ArtworkWorld.Ok(objFacade.GenerateBook(ulong.Parse(strBookID), "BOOK GENERATION JOB", ""));
            Assert.Equal("Draft", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/STATUS"));
            ArtworkWorld.Ok(objFacade.IncludeSpreads(strSpreadID));
            ArtworkWorld.Ok(objFacade.GenerateBook(ulong.Parse(strBookID), "BOOK GENERATION JOB", ""));
            Assert.Equal("Book Generation In Progress", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/STATUS"));
            string strJobID = EngineData.Text(EngineData.Find("ARTWORK", "ARTWORKID", strArtworkID, "ARTWORK_MEDIAJOB"), "//ARTWORK_MEDIAJOB/MEDIAJOB/JOBID");
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "ArtworkRenderers", "InDesign", strJobID + ".xml")));
            ArtworkWorld.Ok(objFacade.CopyBook(ulong.Parse(strBookID), "Catalogue copy", ref ulCopyID, ref strBookXML));
            Assert.NotNull(EngineData.Find("BOOK", "BOOKID", ulCopyID.ToString(), "BOOK_SPREAD").SelectSingleNode("//BOOK_SPREAD/SPREAD/SPREADID"));
            ArtworkWorld.Ok(objFacade.DeleteBooks("<BOOKCOLLECTION><BOOK><BOOKID>" + strBookID + "</BOOKID></BOOK><BOOK><BOOKID>" + ulCopyID + "</BOOKID></BOOK></BOOKCOLLECTION>"));
            Assert.Equal("1", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/MARKEDASDELETED"));
        }
    }
}
