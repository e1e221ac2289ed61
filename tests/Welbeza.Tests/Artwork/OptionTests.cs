/*
 * Two xUnit tests drive the artwork facades against the shared ArtworkWorld and check results by
 * reading XML back. The first marks a text element for auto-population, overwrites the artwork's
 * value by hand, then expects AutoPopulateOptions to restore the default text. The second makes,
 * for each of two seasons, a DAM asset and an artwork that share a fresh keyword, then checks the
 * form search, the form configuration and two option searches. Value reads a field of the
 * artwork's text element value through EngineData.
 */
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// xUnit runs classes of the same collection one after another, so these tests never overlap
    /// with others using the ALServices services.
    /// </summary>
    [Collection("ALServices")]
    public class OptionTests
    {
        /// <summary>
        /// Each test makes its own formats and artworks through the shared world, so no test
        /// depends on another's data.
        /// </summary>
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// A text tag marked for auto-population takes its default option (the template's text) when an artwork's
        /// options are populated in OPTIONS mode, over the value the artwork had.
        /// </summary>
        [Fact]
        public void AnAutoPopulatedTagTakesItsDefaultOption()
        {
            // strFieldsXML is passed by ref, so it must be assigned first.
            string strPageID, strGroupID, strFieldsXML = null, strTextElementsXML;
            // Only the out group id is used here, to find the format's text elements.
            string strFormatID = m_World.NewHTMLFormat("Options", out strPageID, out strGroupID);
            TextElementFacade objTextElements = m_World.Facade(new TextElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            bool bPopulated;

            ArtworkWorld.Ok(objTextElements.GetAllTextElements(strGroupID, ref strFieldsXML, out strTextElementsXML));
            // The headline tag's element is picked out of the group's elements by its tag name.
            string strTextElementID = ArtworkWorld.Text(strTextElementsXML, "//TEXTELEMENT[TEXTTAGNAME='ALTAG_TE_Headline']/TEXTELEMENTID");
            // Only the id and the auto-populate flag are sent in this update.
            string strTextElementXML = "<TEXTELEMENT><TEXTELEMENTID>" + strTextElementID + "</TEXTELEMENTID><AUTOPOPULATE>1</AUTOPOPULATE></TEXTELEMENT>";
            ArtworkWorld.Ok(objTextElements.UpdateTextElement(ref strTextElementXML));
            string strArtworkID = m_World.NewArtwork("Menu card", strFormatID);
            // The existing value's id is read so the hand-typed update below targets that value.
            string strValueID = Value(strArtworkID, "TEXTELEMENTVALUEID");
            string strValuesXML = "<ARTWORKVALUES><TEXTELEMENT><TEXTELEMENTID>" + strTextElementID + "</TEXTELEMENTID><TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'><TEXTELEMENTVALUE MODIFIED='TRUE'>" +
                "<TEXTELEMENTVALUEID>" + strValueID + "</TEXTELEMENTVALUEID><TEXTELEMENTACTUALVALUE>Typed by hand</TEXTELEMENTACTUALVALUE></TEXTELEMENTVALUE></TEXTELEMENT_TEXTELEMENTVALUE></TEXTELEMENT></ARTWORKVALUES>";
            ArtworkWorld.Ok(m_World.Artworks().UpdateArtwork(strArtworkID, ref strValuesXML));
            // With "Typed by hand" confirmed stored, a later "Hello" can only come from
            // auto-population.
            Assert.Equal("Typed by hand", Value(strArtworkID, "TEXTELEMENTACTUALVALUE"));

            // With the "OPTIONS" mode, bPopulated must come back true and the value must be the
            // default text.
            ArtworkWorld.Ok(m_World.Artworks().AutoPopulateOptions(strArtworkID, null, "OPTIONS", out bPopulated));
            Assert.True(bPopulated);
            Assert.Equal("Hello", Value(strArtworkID, "TEXTELEMENTACTUALVALUE"));
        }

        /// <summary>
        /// A graphic tag whose options are the DAM assets with the artwork's keywords (the tenant's taxonomy filter
        /// Keywords: XMP keywords holding the artwork's description), for two artworks: each one's taxonomy input and
        /// form search hold its description, the tag's form shows the filter, and its DAM search and options find the
        /// asset with those keywords alone.
        /// </summary>
        [Fact]
        public void ATagsTaxonomyComesBackForTwoArtworks()
        {
            Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade objFacade = m_World.Facade(new Welbeza.Solutions.Facade.ArtworkProducerFacade.ArtworkProducerFacade(
                m_World.SessionID, m_World.UserID, "SampleTenant", "English", ArtworkWorld.Solution));
            // Search and option calls use the Keywords filter as Hidden; the form call swaps in
            // Edit so the filter appears as a form field.
            string strHidden = "<TAGCONFIGURATION><SPECIFICFILTERS><FILTER Name='Keywords' DisplayMode='Hidden'/></SPECIFICFILTERS></TAGCONFIGURATION>", strFoundXML;
            foreach (string strSeason in new string[] { "spring", "autumn" })
            {
                // The keyword is the season plus eight hex characters of a new Guid, e.g.
                // "spring3f9a1c0b", so only this pass's asset carries it.
                string strKeyword = strSeason + System.Guid.NewGuid().ToString("N").Substring(0, 8), strArtworkID = m_World.NewArtwork(strSeason), strFormConfigurationXML;
                // An XMP keywords relation ("photo; " plus the keyword) is spliced in before the
                // asset's closing tag.
                string strAssetXML = DAMWorld.Get.AssetXML(strKeyword).Replace("</DIGITALASSET>", "<DIGITALASSET_XMPINFO TYPE='RELATION'><XMPINFO><KEYWORDS>photo; " + strKeyword +
                    "</KEYWORDS></XMPINFO></DIGITALASSET_XMPINFO></DIGITALASSET>");
                // The artwork's description is set to the same keyword the asset carries.
                string strArtworkXML = "<ARTWORK><ARTWORKID>" + strArtworkID + "</ARTWORKID><ARTWORKDESCRIPTION>" + strKeyword + "</ARTWORKDESCRIPTION></ARTWORK>";
                // The search starts with an empty FILTERLIST; GetDAMSearchXML rewrites it by ref
                // before GetOptions runs it.
                string strSearchXML = "<SEARCH><TARGETOBJECT>DIGITALASSET</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><TARGETENTITY><FILTERLIST></FILTERLIST></TARGETENTITY>" +
                    "<SESSIONINFO Language='English' TenantName='SampleTenant' UserID='" + m_World.UserID + "' SessionID='" + m_World.SessionID + "'/></SEARCH>";
                int iFilters = 1;
                // The asset must exist before the searches below can find it.
                DAMWorld.Ok(DAMWorld.Get.Service().CreateDigitalAsset(false, ref strAssetXML));
                ArtworkWorld.Ok(m_World.Artworks().UpdateArtwork(ref strArtworkXML, false));

                objFacade.PrepareTaxonomyInputXML(strArtworkID, "ARTWORK");
                ArtworkWorld.Ok(objFacade.GetFormRelatedSearchOutputXML(strArtworkID, "ARTWORK", out strFoundXML));
                // The form search must answer this pass's description, so the second artwork must
                // not see the first's.
                Assert.Equal(strKeyword, ArtworkWorld.Text(strFoundXML, "ARTWORKCOLLECTION/ARTWORK/ARTWORKDESCRIPTION"));
                ArtworkWorld.Ok(objFacade.PrepareFormConfiguration(null, strArtworkID, strHidden.Replace("Hidden", "Edit"), out strFormConfigurationXML));
                // The Keywords field must come through the DIGITALASSET_XMPINFO relationship with
                // field name KEYWORDS.
                Assert.Equal("KEYWORDS", ArtworkWorld.Text(strFormConfigurationXML, "Form/Section/Column/Field[@Name='Keywords'][@RELATIONSHIPNAME='DIGITALASSET_XMPINFO']/@FIELDNAME"));
                objFacade.GetDAMSearchXML(null, strArtworkID, "ALTAG_GE_Logo", strHidden, "", ref iFilters, ref strSearchXML);
                ArtworkWorld.Ok(objFacade.GetOptions(strSearchXML, out strFoundXML));
                // count(DIGITALASSET)=1 only matches when exactly one asset comes back, so an
                // asset from the other season or an earlier run fails the comparison.
                Assert.Equal(DAMWorld.Text(strAssetXML, "DIGITALASSET/DIGITALASSETID"), ArtworkWorld.Text(strFoundXML, "DIGITALASSETCOLLECTION[count(DIGITALASSET)=1]/DIGITALASSET/DIGITALASSETID"));
                // This overload takes the artwork and tag directly and must find the same single
                // asset.
                ArtworkWorld.Ok(objFacade.GetOptions(null, strArtworkID, "ALTAG_GE_Logo", strHidden, out strFoundXML));
                Assert.Equal(DAMWorld.Text(strAssetXML, "DIGITALASSET/DIGITALASSETID"), ArtworkWorld.Text(strFoundXML, "DIGITALASSETCOLLECTION[count(DIGITALASSET)=1]/DIGITALASSET/DIGITALASSETID"));
            }
        }

        /// <summary>
        /// The field of the artwork's (one) text element value.
        /// </summary>
        private static string Value(string ArtworkID, string Field)
        {
            // The path reads the artwork's one text element value through the
            // ARTWORK_TEXTELEMENTVALUE relation.
            return EngineData.Text(EngineData.Find("ARTWORK", "ARTWORKID", ArtworkID, "ARTWORK_TEXTELEMENTVALUE"), "ARTWORKCOLLECTION/ARTWORK/ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/" + Field);
        }
    }
}
