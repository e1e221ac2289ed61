/*
 * One test builds a page under a new HTML format, an element group on it, and a text and a graphic
 * element in the group. It then deletes the page and checks that the group moves to the format's
 * default page rather than being deleted.
 */
using Welbeza.CustomControls;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// Shares the ALServices collection, so it runs one after another with the other artwork tests.
    /// </summary>
    [Collection("ALServices")]
    public class TemplateTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// A page is added to a format, an element group to the page, a text and a graphic element to the group; the
        /// page is deleted and its group moves to the format's default page.
        /// </summary>
        [Fact]
        public void PagesGroupsAndElementsAreBuiltAndADeletedPagesGroupsMoveToTheDefaultPage()
        {
            string strDefaultPageID, strDefaultGroupID, strPageID, strGroupID, strGraphicElementID, strMovedToPageID, strGroupsXML;
            // The default page id is kept as the page the deletion must report.
            string strFormatID = m_World.NewHTMLFormat("Card", out strDefaultPageID, out strDefaultGroupID);
            ElementGroupFacade objGroups = m_World.Facade(new ElementGroupFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            ArtworkPageFacade objPages = m_World.Facade(new ArtworkPageFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            // Form values keyed by field name become the new page's name and title.
            Form objForm = new Form();

            objForm.Values["ARTWORKPAGENAME"] = "Back";
            objForm.Values["ARTWORKPAGETITLE"] = "Back";
            // The page is tied to the format through FORMAT_ARTWORKPAGE by FORMATID.
            ArtworkWorld.Ok(objPages.CreateArtworkPage(ref objForm, strFormatID, "FORMATID", "FORMAT_ARTWORKPAGE", out strPageID));
            string strGroupXML = "<ELEMENTGROUP><ELEMENTGROUPNAME>Contact</ELEMENTGROUPNAME><CONTENTTYPE>$TEXT$GRAPHIC$</CONTENTTYPE></ELEMENTGROUP>";
            ArtworkWorld.Ok(objGroups.CreateElementGroup(strPageID, ref strGroupXML, out strGroupID));
            // The text element names its group and format as relations in its XML, while the
            // graphic element takes its group as an argument.
            string strTextXML = "<TEXTELEMENT><TEXTELEMENTNAME>Phone</TEXTELEMENTNAME><TEXTTAGNAME>ALTAG_TE_Phone</TEXTTAGNAME><TEXTELEMENTTYPE>1</TEXTELEMENTTYPE>" +
                "<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>" + strGroupID + "</ELEMENTGROUP_TEXTELEMENT><FORMAT_TEXTELEMENT TYPE='RELATION'>" + strFormatID + "</FORMAT_TEXTELEMENT></TEXTELEMENT>";
            ArtworkWorld.Ok(m_World.Facade(new TextElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).CreateTextElement(ref strTextXML));
            string strGraphicXML = "<GRAPHICELEMENT><GRAPHICELEMENTNAME>Photo</GRAPHICELEMENTNAME><GRAPHICTAGNAME>ALTAG_GE_Photo</GRAPHICTAGNAME>" +
                "<FORMAT_GRAPHICELEMENT TYPE='RELATION'>" + strFormatID + "</FORMAT_GRAPHICELEMENT></GRAPHICELEMENT>";
            ArtworkWorld.Ok(m_World.Facade(new GraphicElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).CreateGraphicElement(strGroupID, null, null, null,
                ref strGraphicXML, out strGraphicElementID));
            string strFieldsXML = null;
            // Listing the group's text elements confirms the phone tag landed in that group.
            ArtworkWorld.Ok(m_World.Facade(new TextElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetAllTextElements(strGroupID, ref strFieldsXML, out strGroupsXML));
            Assert.Contains("ALTAG_TE_Phone", strGroupsXML);
            Assert.NotNull(strGraphicElementID);

            // The out parameter reports where the page's groups went; it must be the default page.
            ArtworkWorld.Ok(objPages.DeleteArtworkPage(strPageID, strFormatID, "FORMAT", "FORMATID", "FORMAT_ARTWORKPAGE", out strMovedToPageID));
            Assert.Equal(strDefaultPageID, strMovedToPageID);
            ArtworkWorld.Ok(objGroups.GetAllElementGroups(strDefaultPageID, null, out strGroupsXML));
            // The moved group's id must now appear among the default page's groups.
            Assert.Contains(strGroupID, strGroupsXML);
        }
    }
}
