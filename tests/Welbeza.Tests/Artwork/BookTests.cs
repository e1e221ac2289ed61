/*
 * Tests of books, built straight in the store through EngineData and then driven through
 * BookFacade or, for calls no service serves, the Book engine class in process. Both tests use
 * ArtworkWorld's shared session, campaign and design. The first test makes its own InDesign format
 * and artwork, so that generating the book sends a media job to the InDesign renderer. Its steps
 * must keep their order: exclude and generate, include and generate, copy, compute progress, mark
 * deleted, then delete for good.
 */
using System.IO;
using Welbeza.Services.Engines.ArtworkProducerEngine;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, never in parallel with each other.
    /// </summary>
    [Collection("ALServices")]
    public class BookTests
    {
        /// <summary>
        /// ArtworkWorld.Get is lazy, so the session, campaign, design and format are made once, by
        /// the first test that reads it, and every test instance gets that same world.
        /// </summary>
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// A book of one spread with an InDesign artwork is generated (a media job per artwork goes to the InDesign
        /// renderer and the book is in progress) once its spread, excluded, is included again; copied; the generation
        /// progress of the book and its copy is stored; both are deleted, then deleted for good with their spreads.
        /// </summary>
        [Fact]
        public void ABookIsGeneratedCopiedAndDeleted()
        {
            BookFacade objFacade = new BookFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution);
            string strFormatID = m_World.NewInDesignFormat("Catalogue page"), strBookXML = null;
            string strArtworkID = m_World.NewArtwork("Page one", strFormatID);
            // The book goes straight into the store with one spread, ordered 1 and related to the
            // new format and artwork; EngineData.Text takes BOOKID from the XML that Create
            // answers.
            string strBookID = EngineData.Text(EngineData.Create("<BOOK><NAME>Catalogue</NAME><STATUS>Draft</STATUS><MARKEDASDELETED>0</MARKEDASDELETED><BOOK_SPREAD><SPREAD><NAME>Catalogue</NAME><SPREADORDER>1</SPREADORDER>" +
                "<FORMAT_SPREAD TYPE='RELATION'>" + strFormatID + "</FORMAT_SPREAD><EXCLUDEWHILEGENERATION>0</EXCLUDEWHILEGENERATION><SPREAD_ARTWORK TYPE='RELATION'>" + strArtworkID + "</SPREAD_ARTWORK></SPREAD></BOOK_SPREAD></BOOK>"), "BOOKID");
            // Create answers only the book, so the spread's id is read back through the book's
            // BOOK_SPREAD relation.
            string strSpreadID = EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID, "BOOK_SPREAD"), "//SPREAD/SPREADID");
            ulong ulCopyID = 0;

            // An excluded spread is left out of the generation until it is included again
            ArtworkWorld.Ok(objFacade.ExcludeSpreads(strSpreadID));
            // The book's only spread is excluded, so this generation starts nothing and the status
            // stays Draft.
            ArtworkWorld.Ok(objFacade.GenerateBook(ulong.Parse(strBookID), "BOOK GENERATION JOB", ""));
            Assert.Equal("Draft", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/STATUS"));
            ArtworkWorld.Ok(objFacade.IncludeSpreads(strSpreadID));
            ArtworkWorld.Ok(objFacade.GenerateBook(ulong.Parse(strBookID), "BOOK GENERATION JOB", ""));
            Assert.Equal("Book Generation In Progress", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/STATUS"));
            // The artwork's media job is found through ARTWORK_MEDIAJOB; its JOBID names the XML
            // file the renderer receives under the temp folder.
            string strJobID = EngineData.Text(EngineData.Find("ARTWORK", "ARTWORKID", strArtworkID, "ARTWORK_MEDIAJOB"), "//ARTWORK_MEDIAJOB/MEDIAJOB/JOBID");
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "ArtworkRenderers", "InDesign", strJobID + ".xml")));
            // CopyBook fills ulCopyID with the copy's id, which the later finds and deletes use.
            ArtworkWorld.Ok(objFacade.CopyBook(ulong.Parse(strBookID), "Catalogue copy", ref ulCopyID, ref strBookXML));
            string strCopySpreadID = EngineData.Text(EngineData.Find("BOOK", "BOOKID", ulCopyID.ToString(), "BOOK_SPREAD"), "//BOOK_SPREAD/SPREAD/SPREADID");

            // The engine's calls that no service serves, as a library caller makes them
            Book objBook = new Book(ulong.Parse(m_World.SessionID), ulong.Parse(m_World.UserID), "English", "SampleTenant", ArtworkWorld.Solution);
            // The old and new statuses are only outputs here; the test checks ARTWORKCOUNTS
            // instead.
            Book.BookStatus eOld, eNew;
            ArtworkWorld.Ok(objBook.CalculateBookGenerationProgress(strBookID, out eOld, out eNew));
            ArtworkWorld.Ok(objBook.CalculateBookGenerationProgress(ulCopyID.ToString(), out eOld, out eNew));
            // The two books' counts differ only in the second of the four $-separated values: 1
            // for the generated book, 0 for the copy, which was never generated.
            Assert.Equal("0$1$0$1", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/ARTWORKCOUNTS"));
            Assert.Equal("0$0$0$1", EngineData.Text(EngineData.Find("BOOK", "BOOKID", ulCopyID.ToString()), "BOOKCOLLECTION/BOOK/ARTWORKCOUNTS"));
            string strBooksXML = "<BOOKCOLLECTION><BOOK><BOOKID>" + strBookID + "</BOOKID></BOOK><BOOK><BOOKID>" + ulCopyID + "</BOOKID></BOOK></BOOKCOLLECTION>";
            // DeleteBooks only marks both books (MARKEDASDELETED becomes 1);
            // DeleteBooksPermanently then removes them, and their spreads can no longer be found.
            ArtworkWorld.Ok(objFacade.DeleteBooks(strBooksXML));
            Assert.Equal("1", EngineData.Text(EngineData.Find("BOOK", "BOOKID", strBookID), "BOOKCOLLECTION/BOOK/MARKEDASDELETED"));
            ArtworkWorld.Ok(objBook.DeleteBooksPermanently(strBooksXML));
            Assert.Null(EngineData.Find("SPREAD", "SPREADID", strSpreadID).SelectSingleNode("*/SPREAD"));
            Assert.Null(EngineData.Find("SPREAD", "SPREADID", strCopySpreadID).SelectSingleNode("*/SPREAD"));
        }

        /// <summary>
        /// A book whose spread holds no artwork is copied with its spread.
        /// </summary>
        [Fact]
        public void ABookWithoutArtworksIsCopied()
        {
            BookFacade objFacade = new BookFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution);
            string strBookXML = null;
            // This spread has no SPREAD_ARTWORK relation, so the copy has no artwork to carry
            // over.
            string strBookID = EngineData.Text(EngineData.Create("<BOOK><NAME>Blank</NAME><STATUS>Draft</STATUS><MARKEDASDELETED>0</MARKEDASDELETED><BOOK_SPREAD><SPREAD><NAME>Blank</NAME><SPREADORDER>1</SPREADORDER>" +
                "<FORMAT_SPREAD TYPE='RELATION'>" + m_World.FormatID + "</FORMAT_SPREAD><EXCLUDEWHILEGENERATION>0</EXCLUDEWHILEGENERATION></SPREAD></BOOK_SPREAD></BOOK>"), "BOOKID");
            ulong ulCopyID = 0;

            ArtworkWorld.Ok(objFacade.CopyBook(ulong.Parse(strBookID), "Blank copy", ref ulCopyID, ref strBookXML));
            // The copy's spread takes the name given to the copy ("Blank copy"), not the original
            // spread's name "Blank".
            Assert.Equal("Blank copy", EngineData.Text(EngineData.Find("BOOK", "BOOKID", ulCopyID.ToString(), "BOOK_SPREAD"), "//BOOK_SPREAD/SPREAD/NAME"));
        }
    }
}
