/*
 * Tests formats and their parts through the facades and, in one case, through FormatEngine called
 * in process. The tests cover HTML formats made by ArtworkWorld.NewHTMLFormat with their template
 * tags read back as elements, and renames of formats, pages and element groups. They also cover
 * element display order within groups, text replacement, the facades' input checks, and the task
 * pane XML that FormatFacade builds for a format's pages and for an artwork. Tests that change
 * things make a fresh format so the shared one keeps its state. Results are read back either from
 * a facade's answer XML or from the store through EngineData.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Welbeza.CustomControls;
using Welbeza.Services.Engines.ArtworkProducerEngine;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// Runs in the ALServices collection with the other artwork tests, so the shared world is used
    /// by one test at a time.
    /// </summary>
    [Collection("ALServices")]
    public class FormatTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// An HTML format is created from its template (default page and group, the template's tags extracted into
        /// text and graphic elements, the format cache written), read, renamed and deleted.
        /// </summary>
        [Fact]
        public void AnHTMLFormatIsCreatedWithItsTagsReadUpdatedAndDeleted()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strPageID, strGroupID, strFormatXML, strFieldsXML = null;
            // A fresh format is made so that renaming and deleting it leave the shared format
            // alone.
            string strFormatID = m_World.NewHTMLFormat("Leaflet", out strPageID, out strGroupID);
            int iMaxCount;

            // Elements are asked for by tag prefix; the template from NewHTMLFormat has ids
            // ALTAG_TE_Headline and ALTAG_GE_Logo, so each prefix query must list its tag.
            ArtworkWorld.Ok(objFacade.GetTextElements(strFormatID, "ALTAG_TE_", out iMaxCount, out strFormatXML));
            Assert.Contains("ALTAG_TE_Headline", strFormatXML);
            ArtworkWorld.Ok(objFacade.GetGraphicElements(strFormatID, "ALTAG_GE_", out strFormatXML));
            Assert.Contains("ALTAG_GE_Logo", strFormatXML);
            // The update XML carries only FORMATID and the new FORMATNAME.
            strFormatXML = "<FORMAT><FORMATID>" + strFormatID + "</FORMATID><FORMATNAME>Brochure</FORMATNAME></FORMAT>";
            ArtworkWorld.Ok(objFacade.UpdateFormat(ref strFormatXML, false));
            // strFieldsXML is passed by ref as null, and the read XML answers the stored name
            // under FORMATCOLLECTION.
            ArtworkWorld.Ok(objFacade.GetFormat(strFormatID, ref strFieldsXML, out strFormatXML));
            Assert.Equal("Brochure", ArtworkWorld.Text(strFormatXML, "FORMATCOLLECTION/FORMAT/FORMATNAME"));
            ArtworkWorld.Ok(objFacade.DeleteFormat(strFormatID));
        }

        /// <summary>
        /// As a library caller makes it (FormatEngine.CreateFormatWithElements, which no service serves): an InDesign
        /// format is made with a text and a graphic element and an additional file, which the format's cache holds.
        /// </summary>
        [Fact]
        public void AFormatIsMadeWithItsElementsAndAnAdditionalFile()
        {
            // The font file takes the template's temporary name with .otf, and the assertion looks
            // it up in the cache under that temporary name, not under the NAME Flyer.otf that the
            // XML gives.
            string strTemplate = Path.Combine(Path.GetTempPath(), "Format-" + Guid.NewGuid().ToString("N") + ".indd"), strFont = Path.ChangeExtension(strTemplate, ".otf");
            // The engine is built in process with the world's session and user ids parsed back to
            // numbers, and its solution is set as ArtworkWorld.Facade sets it on facades.
            FormatEngine objEngine = new FormatEngine(ulong.Parse(m_World.UserID), "English", "SampleTenant") { SessionID = ulong.Parse(m_World.SessionID), SolutionName = ArtworkWorld.Solution };
            int iMaxCount;
            File.WriteAllText(strTemplate, "Flyer");
            File.WriteAllText(strFont, "Font");
            // The XML relates the format to the shared design and campaign itself and lists the
            // text and graphic elements to make, instead of taking them from the template's tags;
            // the template file holds only the word "Flyer".
            string strFormatXML = "<FORMATINFORMATION><FORMAT><FORMATNAME>Flyer</FORMATNAME><FORMATTYPE>INDESIGN</FORMATTYPE><DESIGN_FORMAT TYPE='RELATION'>" + m_World.DesignID +
                "</DESIGN_FORMAT><CAMPAIGN_FORMAT TYPE='RELATION'>" + m_World.CampaignID + "</CAMPAIGN_FORMAT><FILESYSTEM><FILE><FIELDNAME>ORIGINALFILE</FIELDNAME><PATH>" + strTemplate +
                "</PATH><DISPLAYNAME>Flyer.indd</DISPLAYNAME><NAME>Flyer.indd</NAME></FILE><BINDER><FIELDNAME>ADDITIONALFILES</FIELDNAME><NAME>ADDITIONALFILES</NAME><FILE>" +
                "<FIELDNAME>ADDITIONALFILES</FIELDNAME><PATH>" + strFont + "</PATH><DISPLAYNAME>Flyer.otf</DISPLAYNAME><NAME>Flyer.otf</NAME></FILE></BINDER></FILESYSTEM></FORMAT>" +
                "<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'><TEXTELEMENT><TEXTELEMENTNAME>Headline</TEXTELEMENTNAME><TEXTTAGNAME>ALTAG_TE_Headline</TEXTTAGNAME></TEXTELEMENT>" +
                "</ELEMENTGROUP_TEXTELEMENT><ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'><GRAPHICELEMENT><GRAPHICELEMENTNAME>Logo</GRAPHICELEMENTNAME><GRAPHICTAGNAME>ALTAG_GE_Logo" +
                "</GRAPHICTAGNAME></GRAPHICELEMENT></ELEMENTGROUP_GRAPHICELEMENT></FORMATINFORMATION>";

            ArtworkWorld.Ok(objEngine.CreateFormatWithElements(ref strFormatXML));
            // The engine answers through the same ref XML, now rooted at FORMAT and carrying the
            // new FORMATID.
            string strFormatID = ArtworkWorld.Text(strFormatXML, "FORMAT/FORMATID");
            ArtworkWorld.Ok(m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetTextElements(strFormatID, "ALTAG_TE_", out iMaxCount, out strFormatXML));
            Assert.Contains("ALTAG_TE_Headline", strFormatXML);
            // The cache root comes from the AP_FormatCachePath app setting; below it come the
            // tenant, the format id and AdditionalFiles.
            Assert.Equal("Font", File.ReadAllText(Path.Combine(ConfigurationManager.AppSettings["AP_FormatCachePath"], "SampleTenant", strFormatID, "AdditionalFiles", Path.GetFileName(strFont))));
        }

        /// <summary>
        /// A format id that is not a number comes back from the service as error XML.
        /// </summary>
        [Fact]
        public void ABadFormatIDComesBackAsErrorXML()
        {
            string strFieldsXML = null, strFormatXML;
            XmlDocument objErrorDoc = new XmlDocument();

            // The call's return value is loaded as XML directly, so a null success answer would
            // fail the test here.
            objErrorDoc.LoadXml(m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetFormat("not-a-number", ref strFieldsXML, out strFormatXML));
            Assert.Equal("APENGINE_FORMAT_GETFORMAT_FAILED", objErrorDoc.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE").InnerText);
            // On this failure the out format XML is left null.
            Assert.Null(strFormatXML);
        }
    
        /// <summary>
        /// A format's page (through its form) and group are renamed, the facades stamping MODIFIEDON, and read back with
        /// their new names.
        /// </summary>
        [Fact]
        public void AFormatsPageAndGroupAreUpdated()
        {
            // Both facades get the artwork producer solution through ArtworkWorld.Facade before
            // any call.
            ArtworkPageFacade objPages = m_World.Facade(new ArtworkPageFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            ElementGroupFacade objGroups = m_World.Facade(new ElementGroupFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strPageID, strGroupID, strDataXML, strFormInputXML;
            List<ObjectInfo> objInfoList;
            Form objForm = new Form();
            m_World.NewHTMLFormat("Renamed parts", out strPageID, out strGroupID);

            // The EDIT read fills objInfoList, which UpdateArtworkPage takes by ref; the Form
            // carries only the new page name.
            ArtworkWorld.Ok(objPages.GetArtworkPage(strPageID, "EDIT", null, out strDataXML, out strFormInputXML, out objInfoList));
            objForm.Values["ARTWORKPAGENAME"] = "Cover";
            ArtworkWorld.Ok(objPages.UpdateArtworkPage(null, ref objForm, ref objInfoList));
            ArtworkWorld.Ok(objPages.GetArtworkPage(strPageID, "EDIT", null, out strDataXML, out strFormInputXML, out objInfoList));
            // The stored name is read from the data XML, not from the form input XML.
            Assert.Equal("Cover", ArtworkWorld.Text(strDataXML, "//ARTWORKPAGE/ARTWORKPAGENAME"));
            // The group is renamed through plain XML that carries its id, not through a form.
            strDataXML = "<ELEMENTGROUP><ELEMENTGROUPID>" + strGroupID + "</ELEMENTGROUPID><ELEMENTGROUPNAME>Masthead</ELEMENTGROUPNAME></ELEMENTGROUP>";
            ArtworkWorld.Ok(objGroups.UpdateElementGroup(ref strDataXML));
            // The field collection asks for ELEMENTGROUPNAME only.
            ArtworkWorld.Ok(objGroups.GetElementGroup(strGroupID, null, "<FIELDCOLLECTION><TARGETENTITYFIELDS><FIELD>ELEMENTGROUPNAME</FIELD></TARGETENTITYFIELDS></FIELDCOLLECTION>", out strDataXML));
            Assert.Equal("Masthead", ArtworkWorld.Text(strDataXML, "//ELEMENTGROUP/ELEMENTGROUPNAME"));
        }

        /// <summary>
        /// The element group widget's form: an empty group's form in CREATE mode, and a format's default group with its
        /// name in EDIT mode.
        /// </summary>
        [Fact]
        public void TheElementGroupFormAnswersCreateAndEdit()
        {
            ElementGroupFacade objGroups = m_World.Facade(new ElementGroupFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strPageID, strGroupID, strDataXML, strFormInputXML;
            List<ObjectInfo> objInfoList;
            m_World.NewHTMLFormat("Grouped", out strPageID, out strGroupID);

            // A null id in CREATE mode asks for a blank form, so the name field's text is empty.
            ArtworkWorld.Ok(objGroups.GetElementGroup(null, "CREATE", out strDataXML, out strFormInputXML, out objInfoList));
            Assert.Equal("", ArtworkWorld.Text(strFormInputXML, "FORM[@NAME='ElementGroup_Details'][@MODE='CREATE']/FIELD[@DATAFIELD='ELEMENTGROUPNAME']"));
            ArtworkWorld.Ok(objGroups.GetElementGroup(strGroupID, "EDIT", out strDataXML, out strFormInputXML, out objInfoList));
            // A format made as "Grouped" gets a default group named "Grouped Group", and the first
            // info list entry is that group.
            Assert.Equal("Grouped Group", ArtworkWorld.Text(strFormInputXML, "FORM[@MODE='EDIT']/FIELD[@DATAFIELD='ELEMENTGROUPNAME']"));
            Assert.Equal(strGroupID, objInfoList[0].ObjectID);
        }

        /// <summary>
        /// A graphic element made in a named group comes after the group's elements; a graphic element moved into another
        /// group comes after that group's elements, and the one left behind moves up.
        /// </summary>
        [Fact]
        public void GraphicElementsTakeTheNextOrderOfTheirGroup()
        {
            GraphicElementFacade objGraphics = m_World.Facade(new GraphicElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            ElementGroupFacade objGroups = m_World.Facade(new ElementGroupFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strPageID, strGroupID, strPhotoID, strBadgeID, strNewGroupID;
            m_World.NewHTMLFormat("Ordered", out strPageID, out strGroupID);
            // Logo comes from the template's ALTAG_GE_Logo tag and is the default group's only
            // graphic element at this point, so Photo, created next, takes order 2.
            string strLogoID = EngineData.Text(EngineData.Find("ELEMENTGROUP", "ELEMENTGROUPID", strGroupID, "ELEMENTGROUP_GRAPHICELEMENT"), "//GRAPHICELEMENT[GRAPHICTAGNAME='ALTAG_GE_Logo']/GRAPHICELEMENTID");
            string strGraphicXML = "<GRAPHICELEMENT><GRAPHICELEMENTNAME>Photo</GRAPHICELEMENTNAME><GRAPHICTAGNAME>ALTAG_GE_Photo</GRAPHICTAGNAME></GRAPHICELEMENT>";
            ArtworkWorld.Ok(objGraphics.CreateGraphicElement(strGroupID, null, null, null, ref strGraphicXML, out strPhotoID));
            Assert.Equal("2", Order(strPhotoID));

            string strGroupXML = "<ELEMENTGROUP><ELEMENTGROUPNAME>Footer</ELEMENTGROUPNAME><CONTENTTYPE>$TEXT$GRAPHIC$</CONTENTTYPE></ELEMENTGROUP>";
            // Footer takes text and graphic content ($TEXT$GRAPHIC$) and is created on the
            // format's default page.
            ArtworkWorld.Ok(objGroups.CreateElementGroup(strPageID, ref strGroupXML, out strNewGroupID));
            strGraphicXML = "<GRAPHICELEMENT><GRAPHICELEMENTNAME>Badge</GRAPHICELEMENTNAME><GRAPHICTAGNAME>ALTAG_GE_Badge</GRAPHICTAGNAME></GRAPHICELEMENT>";
            ArtworkWorld.Ok(objGraphics.CreateGraphicElement(strNewGroupID, null, null, null, ref strGraphicXML, out strBadgeID));
            // Trace: the default group holds Logo 1 and Photo 2, and Footer holds Badge 1. Moving
            // Logo into Footer gives it 2, after Badge, and Photo moves up to 1 in the group it
            // stays in.
            ArtworkWorld.Ok(objGroups.MoveElements(null, strLogoID, strGroupID, strNewGroupID));
            Assert.Equal("2", Order(strLogoID));
            Assert.Equal("1", Order(strPhotoID));
        }

        /// <summary>
        /// Reads an element's ELEMENTDISPLAYORDER as text from its stored record.
        /// </summary>
        private static string Order(string GraphicElementID)
        {
            return EngineData.Text(EngineData.Find("GRAPHICELEMENT", "GRAPHICELEMENTID", GraphicElementID), "*/GRAPHICELEMENT/ELEMENTDISPLAYORDER");
        }

        /// <summary>
        /// A replaceable text of a text value matched without case (no ISCASESENSETIVE TRUE) is replaced as it is written.
        /// </summary>
        [Fact]
        public void AReplaceableTextIsReplacedWithoutCase()
        {
            string strReplaced = null;
            XPathNavigator objTexts = new XPathDocument(new System.IO.StringReader("<ReplacableStrings><ReplacableString><ACTUALTEXT>world</ACTUALTEXT>" +
                "<REPLACABLETEXT>Earth</REPLACABLETEXT></ReplacableString></ReplacableStrings>")).CreateNavigator();

            // Trace: with CONTAINS matching and case ignored, both "WORLD" and "world" match the
            // rule, so "Hello WORLD, hello world" becomes "Hello Earth, hello Earth".
            ArtworkWorld.Ok(new TextElementValueFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English").GetReplacableText(objTexts, "Hello WORLD, hello world", "CONTAINS", ref strReplaced));
            Assert.Equal("Hello Earth, hello Earth", strReplaced);
        }

        /// <summary>
        /// Empty input to the element facades is refused with their error XML before any service call.
        /// </summary>
        [Fact]
        public void EmptyInputToTheElementFacadesAnswersTheirErrorXML()
        {
            GraphicElementFacade objGraphics = m_World.Facade(new GraphicElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            ElementGroupFacade objGroups = m_World.Facade(new ElementGroupFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            // The group and format ids are valid, so in each call below only the empty XML or id
            // argument can raise the error code.
            string strEmpty = "", strOut, strFieldsXML = null, strGroupID = m_World.FormatGroupID;
            List<ObjectInfo> objInfoList;

            Assert.Contains("GRAPHICELEMENT_CREATEGRAPHICELEMENT_INVALIDINPUT", objGraphics.CreateGraphicElement(strGroupID, "ELEMENTGROUPID", strGroupID, "ELEMENTGROUP_GRAPHICELEMENT", ref strEmpty, out strOut));
            // The same code comes back from a facade whose SolutionName was never set, as the
            // refusal happens before any service call.
            Assert.Contains("GRAPHICELEMENT_CREATEGRAPHICELEMENT_INVALIDINPUT", new GraphicElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English").CreateGraphicElement(ref strEmpty, out strOut));
            Assert.Contains("GRAPHICELEMENT_UPDATEGRAPHICELEMENT_INVALIDINPUT", objGraphics.UpdateGraphicElement(null, ref strEmpty));
            Assert.Contains("GRAPHICELEMENT_GETGRAPHICELEMENT_INVALIDID", objGraphics.GetGraphicElement("", ref strFieldsXML, out strOut));
            Assert.Contains("GRAPHICELEMENT_DELETEGRAPHICELEMENTS_INVALIDINPUT", objGraphics.DeleteGraphicElements(""));
            // The form overload of GetElementGroup answers a GETDEFAULTGROUP code for an empty id,
            // while the data overload on the next line answers a GETELEMENTGROUP code.
            Assert.Contains("ELEMENTGROUP_GETDEFAULTGROUP_INVALIDID", objGroups.GetElementGroup("", "EDIT", out strOut, out strOut, out objInfoList));
            Assert.Contains("ELEMENTGROUP_GETELEMENTGROUP_INVALIDID", objGroups.GetElementGroup("", null, null, out strOut));
            // Only the last argument is empty here; the entity, field, id and relation name are
            // all valid.
            Assert.Contains("ELEMENTGROUP_GETALLELEMENTS_INVALIDINPUT", objGroups.GetAllElements("GRAPHICELEMENT", "ELEMENTGROUPID", strGroupID, "ELEMENTGROUP_GRAPHICELEMENT", "", out strOut));
            Assert.Contains("ELEMENTGROUP_DELETEELEMENTGROUP_INVALIDINPUT", objGroups.DeleteElementGroup("", "FORMAT", "FORMATID", m_World.FormatID, "FORMAT_ELEMENTGROUP"));
            Assert.Contains("TEXTELEMENT_DELETETEXTELEMENTVALUES_INVALIDINPUT", new TextElementValueFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English").DeleteTextElementValues(""));
        }

        /// <summary>
        /// The task pane of a format's pages, for the pages to show: a section per page linking to the page's
        /// customization, the first one selected.
        /// </summary>
        [Fact]
        public void TheTaskPaneOfAFormatsPagesLinksEachPage()
        {
            // strTaskPane is passed by ref and names the pane, and the query below finds the pane
            // by that name.
            string strTaskPane = "Pages", strTaskPaneXML = null, strPageID, strGroupID;
            string strFormatID = m_World.NewHTMLFormat("Pages", out strPageID, out strGroupID);

            // strTaskPaneXML starts null and is filled by ref; each page section's URL attribute
            // links to Customize.aspx.
            ArtworkWorld.Ok(m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetPageListTaskPaneXML(ref strTaskPane, "Customize.aspx",
                "URL", null, strFormatID, "FORMATID", "FORMAT_ARTWORKPAGE", "DEFAULT", ArtworkWorld.Solution, "EDIT", null, ref strTaskPaneXML));
            XmlElement objSection = (XmlElement)new XmlDocument { InnerXml = strTaskPaneXML }.SelectSingleNode("TaskPanes/TaskPane[@TaskPaneName='Pages']/TaskPaneDetails/Section");
            Assert.Equal("true", objSection.GetAttribute("Selected"));
            // The URL is rooted at the tenant and the solution,
            // /SampleTenant/ArtworkProducer/ASPX/.
            Assert.StartsWith("/SampleTenant/ArtworkProducer/ASPX/Customize.aspx?", objSection.GetAttribute("URL"));
            // A host is put in front only so that Uri can parse the relative URL; the Param value
            // is encrypted, and ALCommon.DecryptURL recovers the query that holds the page id.
            string strParam = System.Web.HttpUtility.ParseQueryString(new System.Uri("http://host" + objSection.GetAttribute("URL")).Query)["Param"];
            Assert.Contains("PageId=" + strPageID, new ALCommon().DecryptURL(strParam));
        }

        /// <summary>
        /// The task pane of an artwork from each form of CreateTaskPaneXML: the artwork's own section first, selected,
        /// with its title (the tenant's text "Name your artwork", or the caller's), then the format's pages.
        /// </summary>
        [Fact]
        public void TheTaskPaneOverloadsPutTheArtworkBeforeItsPages()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strArtworkID = m_World.NewArtwork("Task pane"), strFormatID = m_World.FormatID;
            // There is one slot for each of the four CreateTaskPaneXML overloads, and each call
            // fills its slot by ref.
            string[] strTaskPanes = new string[4];

            ArtworkWorld.Ok(objFacade.CreateTaskPaneXML("Pages", "EDITAD", null, strFormatID, strArtworkID, "EDIT", "Customize.aspx", "URL", null, ref strTaskPanes[0]));
            ArtworkWorld.Ok(objFacade.CreateTaskPaneXML("Pages", "EDITAD", strFormatID, strArtworkID, "EDIT", "URL", null, "PARTNER_NAME", "1", "0", "Your artwork", "Choices", "Partner",
                "Photo", "Customize.aspx", "", ref strTaskPanes[1]));
            ArtworkWorld.Ok(objFacade.CreateTaskPaneXML("Pages", "EDITAD", ArtworkWorld.Solution, strFormatID, strArtworkID, "EDIT", "1", null, null, "Customize.aspx", ref strTaskPanes[2]));
            ArtworkWorld.Ok(objFacade.CreateTaskPaneXML("Pages", "EDITAD", null, ArtworkWorld.Solution, strFormatID, strArtworkID, "EDIT", "1", null, null, "Customize.aspx", "URL", null,
                "FALSE", "", ref strTaskPanes[3]));
            // These are the expected first-section titles by slot: the tenant's text for the first
            // overload, the caller's "Your artwork" for the second, and "Name Your Ad" and "Name
            // Your Artwork" for the last two.
            string[] strTitles = { "Name your artwork", "Your artwork", "Name Your Ad", "Name Your Artwork" };
            for (int i = 0; i < 4; i++)
            {
                XPathNavigator objSections = new XPathDocument(new System.IO.StringReader(strTaskPanes[i])).CreateNavigator().SelectSingleNode("TaskPanes/TaskPane/TaskPaneDetails");
                // Section[1] must be both first and selected, and the last section must link to
                // Customize.aspx, which places the artwork before its pages.
                Assert.Equal(strTitles[i], objSections.SelectSingleNode("Section[1][@Selected='true']/Text/@Title").Value);
                Assert.Contains("Customize.aspx", objSections.SelectSingleNode("Section[last()]/@URL").Value);
            }
        }

        /// <summary>
        /// The task pane of an artwork whose own title holds an apostrophe and braces keeps that title; with one
        /// advisor and no user information choice, the advisor's section links to the advisor's own page.
        /// </summary>
        [Fact]
        public void TheTaskPaneTakesAQuotedTitleAndAnAdvisorWithoutAUserChoice()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strTaskPaneXML = null;

            // No artwork id is passed here, and the title holds an apostrophe and braces that must
            // come back unchanged.
            ArtworkWorld.Ok(objFacade.CreateTaskPaneXML("Pages", "EDITAD", m_World.FormatID, null, "EDIT", "URL", null, null, "1", "0", "Partner's {artwork}", "Choices", "Partner",
                "Photo", "Customize.aspx", "", ref strTaskPaneXML));
            Assert.Equal("Partner's {artwork}", ArtworkWorld.Text(strTaskPaneXML, "TaskPanes/TaskPane/TaskPaneDetails/Section[1]/Text/@Title"));
            // With SINGLEADVISOR passed and no user information choice, the PARTNER_INFO section
            // must link to UserInformation_SingleAdv_Self.aspx.
            ArtworkWorld.Ok(objFacade.CreateTaskPaneXML("Pages", "EDITAD", null, ArtworkWorld.Solution, m_World.FormatID, null, "EDIT", "1", null, "SINGLEADVISOR", "Customize.aspx", "URL",
                null, "FALSE", "", ref strTaskPaneXML));
            Assert.StartsWith("UserInformation_SingleAdv_Self.aspx?", ArtworkWorld.Text(strTaskPaneXML, "TaskPanes/TaskPane/TaskPaneDetails/Section[@SectionName='PARTNER_INFO']/@URL"));
        }
    }
}
