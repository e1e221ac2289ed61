using System;
using System.IO;
using System.Xml;
using Welbeza.CustomControls;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Tests.ALServices;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// What the artwork tests share: a session of the sample tenant's Admin (over ALInfrastructureWS); the DAM vault the
    /// tenant XML names as the artwork producer's (CONFIGURATION/ARTWORKPRODUCER/VAULTNAME) and the DAM's forum, made once
    /// when missing (in process, as the DAM's tests make them); a campaign, a design and an HTML format made through the
    /// facades. The facades (008) call ALArtworkProducerWS on the host of the "ALServices" collection.
    /// </summary>
    internal class ArtworkWorld
    {
        public const string Solution = "ArtworkProducer";
        public const string Vault = "ArtworkProducer";
        private static readonly Lazy<ArtworkWorld> m_World = new Lazy<ArtworkWorld>(() => new ArtworkWorld());
        public readonly string SessionID;
        public readonly string UserID;
        /// <summary>
        /// A campaign and a design in it, which the formats of the tests belong to.
        /// </summary>
        public readonly string CampaignID;
        public readonly string DesignID;
        /// <summary>
        /// An HTML format of the design (NewHTMLFormat), which the artworks of the tests are made from.
        /// </summary>
        public readonly string FormatID;
        public readonly string FormatGroupID;

        public static ArtworkWorld Get
        {
            get { return m_World.Value; }
        }

        private ArtworkWorld()
        {
            ulong ulSessionID, ulUserID;
            InfrastructureServiceTests.ImpersonateAdmin(out ulSessionID, out ulUserID);
            SessionID = ulSessionID.ToString();
            UserID = ulUserID.ToString();
            if (EngineData.Find("VAULT", "NAME", Vault).SelectSingleNode("*/VAULT") == null)
            {
                Welbeza.ALServices.ALDAMWS objDAM = new Welbeza.ALServices.ALDAMWS();
                string strPolicyXML = "<SECURITYPOLICY><NAME>" + Vault + "</NAME><POLICYNAME>" + Vault + "</POLICYNAME><POLICYDETAILS><SECURITYPOLICY>" +
                    "<OWNER_PERMISSION BussinessAccessRightValue='100' OMAccessRightValue='DELETE'/><EVERYONE_PERMISSION BussinessAccessRightValue='100' OMAccessRightValue='DELETE'/>" +
                    "<DW_VIEW_ORIGINAL BussinessAccessRightValue='10' OMAccessRightValue='READ'/><DW_CREATE_PERMISSION BussinessAccessRightValue='40' OMAccessRightValue='WRITE'/>" +
                    "<DW_MODIFY_PERMISSION BussinessAccessRightValue='50' OMAccessRightValue='WRITE'/><DW_DELETE_PERMISSION BussinessAccessRightValue='60' OMAccessRightValue='DELETE'/>" +
                    "<DW_COMPLETE_ACCESS BussinessAccessRightValue='100' OMAccessRightValue='DELETE'/>" +
                    "</SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY>";
                objDAM.ALServiceHeaderValue = new Welbeza.ALServices.ALServiceHeader { SessionID = ulSessionID, UserID = ulUserID, TenantName = EngineData.Tenant, Language = "English" };
                Ok(objDAM.CreateSecurityPolicy(ref strPolicyXML));
                string strVaultXML = "<VAULT><NAME>" + Vault + "</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>/var/lib/welbeza/SampleTenant/Vaults/" + Vault + "</MOUNTPOINT>" +
                    "<VAULT_SECURITYPOLICY>" + Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID") + "</VAULT_SECURITYPOLICY></VAULT>";
                Ok(objDAM.CreateVault(ref strVaultXML));
            }
            // The forum the topic of every new DAM asset goes to (as the DAM's tests make it)
            if (EngineData.Find("MESSAGEBOARD", "MESSAGEBOARDTITLE", "DAM_MESSAGEBOARD").SelectSingleNode("*/MESSAGEBOARD") == null)
            {
                EngineData.Create("<MESSAGEBOARD><MESSAGEBOARDTITLE>DAM_MESSAGEBOARD</MESSAGEBOARDTITLE><MESSAGEBOARDFORUM><FORUM><FORUMTITLE>DAM_FORUM</FORUMTITLE></FORUM></MESSAGEBOARDFORUM></MESSAGEBOARD>");
            }
            Form objForm = new Form();
            objForm.Values["CAMPAIGNNAME"] = "Campaign";
            Ok(Facade(new CampaignFacade(SessionID, UserID, EngineData.Tenant, "English")).CreateCampaign(ref objForm, out CampaignID));
            objForm.Values["DESIGNNAME"] = "Design";
            Ok(Facade(new DesignFacade(SessionID, UserID, EngineData.Tenant, "English")).CreateDesign(CampaignID, ref objForm, out DesignID));
            string strPageID;
            FormatID = NewHTMLFormat("Format", out strPageID, out FormatGroupID);
        }

        /// <summary>
        /// A new HTML format of the design (the shared one by default), made through FormatFacade.CreateFormat_HTML from a
        /// template with the text tag ALTAG_TE_Headline and the graphic tag ALTAG_GE_Logo; answers its id, default page and
        /// default group.
        /// </summary>
        public string NewHTMLFormat(string FormatName, out string PageID, out string GroupID, string OfDesignID = null)
        {
            string strTemplate = Path.Combine(Path.GetTempPath(), "Format-" + Guid.NewGuid().ToString("N") + ".html");
            string strRelationships = "DESIGN_FORMAT$AL$CAMPAIGN_FORMAT";
            string strRelatedIDs = (OfDesignID ?? DesignID) + "$AL$" + CampaignID;
            string strFormatID = null, strStatus;
            File.WriteAllText(strTemplate, "<html><head><title>" + FormatName + "</title></head><body><h1 id='ALTAG_TE_Headline'>Hello</h1>" +
                "<img id='ALTAG_GE_Logo' src='logo.png'/></body></html>");
            string strFormatXML = "<FORMAT><FORMATNAME>" + FormatName + "</FORMATNAME><FORMATTYPE>HTML</FORMATTYPE><FORMATDESCRIPTION>" + FormatName + "</FORMATDESCRIPTION>" +
                "<FORMAT_FORMATINFO TYPE='RELATION'><FORMATINFO><ALLOWRESIZING>0</ALLOWRESIZING></FORMATINFO></FORMAT_FORMATINFO><FILESYSTEM><FILE><FIELDNAME>ORIGINALFILE</FIELDNAME><PATH>" +
                strTemplate + "</PATH><DISPLAYNAME>" + Path.GetFileName(strTemplate) + "</DISPLAYNAME><NAME>" + Path.GetFileName(strTemplate) + "</NAME><FILEFORMAT>.html</FILEFORMAT></FILE></FILESYSTEM></FORMAT>";
            PageID = GroupID = null;
            Ok(Facade(new FormatFacade(SessionID, UserID, EngineData.Tenant, "English")).CreateFormat_HTML(ref strRelationships, ref strRelatedIDs, ref strFormatXML,
                ref strFormatID, ref PageID, ref GroupID, out strStatus));
            return strFormatID;
        }

        /// <summary>
        /// A new InDesign format of the design, made through FormatFacade.CreateFormat from a template file (which only
        /// the renderer reads); answers its id.
        /// </summary>
        public string NewInDesignFormat(string FormatName)
        {
            string strTemplate = Path.Combine(Path.GetTempPath(), "Format-" + Guid.NewGuid().ToString("N") + ".indd");
            string strRelationships = "DESIGN_FORMAT$AL$CAMPAIGN_FORMAT";
            string strRelatedIDs = DesignID + "$AL$" + CampaignID;
            string strFormatID = null, strPageID = null, strGroupID = null;
            File.WriteAllText(strTemplate, FormatName);
            string strFormatXML = "<FORMAT><FORMATNAME>" + FormatName + "</FORMATNAME><FORMATTYPE>INDESIGN</FORMATTYPE><FILESYSTEM><FILE><FIELDNAME>ORIGINALFILE</FIELDNAME><PATH>" +
                strTemplate + "</PATH><DISPLAYNAME>" + Path.GetFileName(strTemplate) + "</DISPLAYNAME><NAME>" + Path.GetFileName(strTemplate) + "</NAME><FILEFORMAT>.indd</FILEFORMAT></FILE></FILESYSTEM></FORMAT>";
            Ok(Facade(new FormatFacade(SessionID, UserID, EngineData.Tenant, "English")).CreateFormat(ref strRelationships, ref strRelatedIDs, ref strFormatXML,
                ref strFormatID, ref strPageID, ref strGroupID));
            return strFormatID;
        }

        /// <summary>
        /// A new artwork of the format (the shared one by default), made through ArtworkFacade.CreateArtwork; answers its
        /// id.
        /// </summary>
        public string NewArtwork(string ArtworkName, string OfFormatID = null)
        {
            string strRelationships = "FORMAT_ARTWORK", strRelatedIDs = OfFormatID ?? FormatID, strArtworkID = null, strJobID = null;
            string strArtworkXML = "<ARTWORK><ARTWORKNAME>" + ArtworkName + "</ARTWORKNAME></ARTWORK>";
            Ok(Artworks().CreateArtwork(ref strRelationships, ref strRelatedIDs, ref strArtworkXML, ref strArtworkID, ref strJobID));
            return strArtworkID;
        }

        /// <summary>
        /// Sets the text of the shared format's tag ALTAG_TE_Headline in the artwork (ArtworkFacade.UpdateArtwork).
        /// </summary>
        public void SetHeadline(string ArtworkID, string Headline)
        {
            string strFieldsXML = null, strTextElementsXML;
            Ok(Facade(new TextElementFacade(SessionID, UserID, EngineData.Tenant, "English")).GetAllTextElements(FormatGroupID, ref strFieldsXML, out strTextElementsXML));
            string strValuesXML = "<ARTWORKVALUES><TEXTELEMENT><TEXTELEMENTID>" + Text(strTextElementsXML, "//TEXTELEMENT[TEXTTAGNAME='ALTAG_TE_Headline']/TEXTELEMENTID") +
                "</TEXTELEMENTID><TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'><TEXTELEMENTVALUE><TEXTELEMENTACTUALVALUE>" + Headline +
                "</TEXTELEMENTACTUALVALUE></TEXTELEMENTVALUE></TEXTELEMENT_TEXTELEMENTVALUE></TEXTELEMENT></ARTWORKVALUES>";
            Ok(Artworks().UpdateArtwork(ArtworkID, ref strValuesXML));
        }

        public ArtworkFacade Artworks()
        {
            return new ArtworkFacade(SessionID, UserID, EngineData.Tenant, "English", Solution);
        }

        /// <summary>
        /// The facade, for the artwork producer solution.
        /// </summary>
        public T Facade<T>(T objFacade) where T : BaseFacade
        {
            objFacade.SolutionName = Solution;
            return objFacade;
        }

        /// <summary>
        /// Asserts that a call answered null (success), showing the error XML otherwise.
        /// </summary>
        public static void Ok(string Result)
        {
            Assert.True(Result == null, Result);
        }

        /// <summary>
        /// The text at Path in XML, which must be there (the XML is shown otherwise).
        /// </summary>
        public static string Text(string XML, string Path)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(XML);
            XmlNode objNode = objDoc.SelectSingleNode(Path);
            Assert.True(objNode != null, Path + " is not in " + XML);
            return objNode.InnerText;
        }
    }
}
