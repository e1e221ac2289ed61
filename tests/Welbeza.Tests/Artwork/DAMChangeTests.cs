/*
 * Marks the shared format's logo element as deleted in two artworks, one standalone and one placed
 * in a book that is stored directly through EngineData. It then pushes DAM changes through
 * ArtworkFacade for the first artwork and through BookFacade for the book. Both artworks get the
 * same REGENERATIONXML, holding a PREPROCESS entry with job type DELETEASSETS for that element.
 * Afterwards each stored artwork must have ERRORPRESENT set to 1 and a POSTPROCESS entry for the
 * element that carries IMAGE_REMOVED.
 */
using System.Xml;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class DAMChangeTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// The DAM assets of the graphic tag of an artwork, and of an artwork in a book, were deleted (their
        /// regeneration lists say so); pushing the DAM changes into the artwork, and into the book, removes the image,
        /// and each list then tells of the removed image as an error.
        /// </summary>
        [Fact]
        public void ADeletedAssetIsPushedIntoTheArtworkAndTheBook()
        {
            // The two update strings start empty and are filled by ref by the two pushes.
            string strGraphicsXML, strUpdated = "", strBookUpdated = "";
            string strArtworkID = m_World.NewArtwork("Flyer"), strBookArtworkID = m_World.NewArtwork("Flyer in a book");
            ArtworkWorld.Ok(m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetGraphicElements(m_World.FormatID, "ALTAG_GE_", out strGraphicsXML));
            // The logo's element id comes from the template's ALTAG_GE_Logo tag, found among the
            // shared format's graphic elements.
            string strLogoID = ArtworkWorld.Text(strGraphicsXML, "//GRAPHICELEMENT[GRAPHICTAGNAME='ALTAG_GE_Logo']/GRAPHICELEMENTID");
            // The book is created in the store rather than through a facade, with one spread whose
            // SPREAD_ARTWORK relation holds the second artwork; its id is read from the created
            // record's BOOKID.
            string strBookID = EngineData.Text(EngineData.Create("<BOOK><NAME>Brochure</NAME><STATUS>Draft</STATUS><BOOK_SPREAD><SPREAD><NAME>Brochure</NAME><SPREADORDER>1</SPREADORDER>" +
                "<EXCLUDEWHILEGENERATION>0</EXCLUDEWHILEGENERATION><SPREAD_ARTWORK TYPE='RELATION'>" + strBookArtworkID + "</SPREAD_ARTWORK></SPREAD></BOOK_SPREAD></BOOK>"), "BOOKID");
            foreach (string strID in new string[] { strArtworkID, strBookArtworkID })
            {
                string strArtworkXML = "<ARTWORK><ARTWORKID>" + strID + "</ARTWORKID><REGENERATE>1</REGENERATE><REGENERATIONXML><MODIFIED_ELEMENTS><PREPROCESS>" +
                    "<ELEMENT ELEMENTID='" + strLogoID + "' JOBTYPE='DELETEASSETS'/></PREPROCESS></MODIFIED_ELEMENTS></REGENERATIONXML></ARTWORK>";
                // The regeneration lists must be stored before the pushes below, which act on the
                // elements these lists mark.
                ArtworkWorld.Ok(m_World.Artworks().UpdateArtwork(ref strArtworkXML, false));
            }

            ArtworkWorld.Ok(m_World.Artworks().UpdateArtworkForDAMChanges(strArtworkID, ref strUpdated));
            ArtworkWorld.Ok(new BookFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution).UpdateBookWithDAMChanges(strBookID, ref strBookUpdated));
            // Only the standalone push's answer is checked for NEW_UPDATES; the book's effect is
            // checked through its artwork's stored record in the loop below.
            Assert.Contains("NEW_UPDATES", strUpdated);
            foreach (string strID in new string[] { strArtworkID, strBookArtworkID })
            {
                XmlDocument objArtwork = EngineData.Find("ARTWORK", "ARTWORKID", strID);
                Assert.Equal("1", EngineData.Text(objArtwork, "ARTWORKCOLLECTION/ARTWORK/ERRORPRESENT"));
                // The element is matched by its ELEMENTID attribute, so the IMAGE_REMOVED string
                // must sit on the POSTPROCESS entry for the same logo id that PREPROCESS named.
                Assert.Equal("IMAGE_REMOVED", EngineData.Text(objArtwork, "//REGENERATIONXML/MODIFIED_ELEMENTS/POSTPROCESS/ELEMENT[@ELEMENTID='" + strLogoID + "']/@ERRORSTRING"));
            }
        }
    }
}
