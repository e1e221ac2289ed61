using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class OptionTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// J11: a text tag marked for auto-population takes its default option (the template's text) when an artwork's
        /// options are populated in OPTIONS mode, over the value the artwork had.
        /// </summary>
        [Fact]
        public void AnAutoPopulatedTagTakesItsDefaultOption()
        {
            string strPageID, strGroupID, strFieldsXML = null, strTextElementsXML;
            string strFormatID = m_World.NewHTMLFormat("Options", out strPageID, out strGroupID);
            TextElementFacade objTextElements = m_World.Facade(new TextElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            bool bPopulated;

            ArtworkWorld.Ok(objTextElements.GetAllTextElements(strGroupID, ref strFieldsXML, out strTextElementsXML));
            string strTextElementID = ArtworkWorld.Text(strTextElementsXML, "//TEXTELEMENT[TEXTTAGNAME='ALTAG_TE_Headline']/TEXTELEMENTID");
            string strTextElementXML = "<TEXTELEMENT><TEXTELEMENTID>" + strTextElementID + "</TEXTELEMENTID><AUTOPOPULATE>1</AUTOPOPULATE></TEXTELEMENT>";
            ArtworkWorld.Ok(objTextElements.UpdateTextElement(ref strTextElementXML));
            string strArtworkID = m_World.NewArtwork("Menu card", strFormatID);
            string strValueID = Value(strArtworkID, "TEXTELEMENTVALUEID");
            string strValuesXML = "<ARTWORKVALUES><TEXTELEMENT><TEXTELEMENTID>" + strTextElementID + "</TEXTELEMENTID><TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'><TEXTELEMENTVALUE MODIFIED='TRUE'>" +
                "<TEXTELEMENTVALUEID>" + strValueID + "</TEXTELEMENTVALUEID><TEXTELEMENTACTUALVALUE>Typed by hand</TEXTELEMENTACTUALVALUE></TEXTELEMENTVALUE></TEXTELEMENT_TEXTELEMENTVALUE></TEXTELEMENT></ARTWORKVALUES>";
            ArtworkWorld.Ok(m_World.Artworks().UpdateArtwork(strArtworkID, ref strValuesXML));
            Assert.Equal("Typed by hand", Value(strArtworkID, "TEXTELEMENTACTUALVALUE"));

            ArtworkWorld.Ok(m_World.Artworks().AutoPopulateOptions(strArtworkID, null, "OPTIONS", out bPopulated));
            Assert.True(bPopulated);
            Assert.Equal("Hello", Value(strArtworkID, "TEXTELEMENTACTUALVALUE"));
        }

        /// <summary>
        /// The field of the artwork's (one) text element value.
        /// </summary>
        private static string Value(string ArtworkID, string Field)
        {
            return EngineData.Text(EngineData.Find("ARTWORK", "ARTWORKID", ArtworkID, "ARTWORK_TEXTELEMENTVALUE"), "ARTWORKCOLLECTION/ARTWORK/ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/" + Field);
        }
    }
}
