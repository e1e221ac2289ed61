/*
 * Runs campaign and design lifecycles through their facades against the shared world. Each test
 * creates its own object, finds it in the facade's list XML and in its read XML, and renames it
 * through a Form whose value is changed before the update call. It then reads the object again in
 * READONLY mode to find the new name in the form input XML, and finally deletes it. The info list
 * answered by the EDIT read is handed back to the update by ref.
 */
using System.Collections.Generic;
using Welbeza.CustomControls;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// Same xUnit collection as the other artwork tests, so these run one at a time with them and
    /// share ArtworkWorld's objects.
    /// </summary>
    [Collection("ALServices")]
    public class CampaignTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// A campaign is created (with its DAM folder), listed, read, renamed and deleted.
        /// </summary>
        [Fact]
        public void ACampaignIsCreatedReadUpdatedAndDeleted()
        {
            CampaignFacade objFacade = m_World.Facade(new CampaignFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            Form objForm = new Form();
            string strCampaignID, strFormInputXML, strCampaignXML;
            List<ObjectInfo> objInfoList;

            objForm.Values["CAMPAIGNNAME"] = "Spring";
            // The campaign id comes back as a string; the read below parses it to ulong because
            // GetCampaign takes a number.
            ArtworkWorld.Ok(objFacade.CreateCampaign(ref objForm, out strCampaignID));
            string strListXML = null;
            // The list starts as null and is filled by ref; it can hold campaigns of other tests,
            // so the name is looked up by this campaign's id.
            ArtworkWorld.Ok(objFacade.GetAllCampaigns(ref strListXML));
            Assert.Equal("Spring", ArtworkWorld.Text(strListXML, "ARTWORKCAMPAIGNCOLLECTION/ARTWORKCAMPAIGN[CAMPAIGNID='" + strCampaignID + "']/CAMPAIGNNAME"));
            // The EDIT read fills objInfoList, which UpdateCampaign takes by ref next to the Form;
            // the Form still holds its creation values, so only CAMPAIGNNAME changes.
            ArtworkWorld.Ok(objFacade.GetCampaign(ulong.Parse(strCampaignID), "EDIT", out strFormInputXML, out objInfoList, out strCampaignXML));
            Assert.Equal("Spring", ArtworkWorld.Text(strCampaignXML, "ARTWORKCAMPAIGNCOLLECTION/ARTWORKCAMPAIGN/CAMPAIGNNAME"));
            objForm.Values["CAMPAIGNNAME"] = "Summer";
            ArtworkWorld.Ok(objFacade.UpdateCampaign(ref objForm, ref objInfoList, null));
            ArtworkWorld.Ok(objFacade.GetCampaign(ulong.Parse(strCampaignID), "READONLY", out strFormInputXML, out objInfoList, out strCampaignXML));
            // The new name is searched for between tags anywhere in the form input XML rather than
            // at a fixed path.
            Assert.Contains(">Summer<", strFormInputXML);
            ArtworkWorld.Ok(objFacade.DeleteCampaign(strCampaignID));
        }

        /// <summary>
        /// A design is created under a campaign (with its DAM folder), listed with the campaign's designs, read, renamed
        /// and deleted with its folder and the folder of its format.
        /// </summary>
        [Fact]
        public void ADesignIsCreatedReadUpdatedAndDeleted()
        {
            DesignFacade objFacade = m_World.Facade(new DesignFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            Form objForm = new Form();
            string strDesignID, strFormInputXML, strDesignXML;
            List<ObjectInfo> objInfoList;

            objForm.Values["DESIGNNAME"] = "Poster";
            // The design goes under the shared campaign, so the campaign's design list may hold
            // others and is searched by this design's id.
            ArtworkWorld.Ok(objFacade.CreateDesign(m_World.CampaignID, ref objForm, out strDesignID));
            string strListXML = null;
            ArtworkWorld.Ok(objFacade.GetAllDesigns(m_World.CampaignID, ref strListXML));
            Assert.Equal("Poster", ArtworkWorld.Text(strListXML, "DESIGNCOLLECTION/DESIGN[DESIGNID='" + strDesignID + "']/DESIGNNAME"));
            ArtworkWorld.Ok(objFacade.GetDesign(strDesignID, "EDIT", out strDesignXML, out strFormInputXML, out objInfoList));
            // The read XML nests the owning campaign under CAMPAIGN_DESIGN, which ties the design
            // to the shared campaign.
            Assert.Equal(m_World.CampaignID, ArtworkWorld.Text(strDesignXML, "DESIGNCOLLECTION/DESIGN/CAMPAIGN_DESIGN/ARTWORKCAMPAIGN/CAMPAIGNID"));
            objForm.Values["DESIGNNAME"] = "Flyer";
            // As with the campaign, the info list from the EDIT read is handed back by ref, and
            // the Form carries only the changed DESIGNNAME.
            ArtworkWorld.Ok(objFacade.UpdateDesign(null, ref objForm, ref objInfoList));
            ArtworkWorld.Ok(objFacade.GetDesign(strDesignID, "READONLY", out strDesignXML, out strFormInputXML, out objInfoList));
            Assert.Contains(">Flyer<", strFormInputXML);
            // A format is made in this design rather than the shared one, so deleting the design
            // has a format folder to remove with it.
            string strPageID, strGroupID, strFormatID = m_World.NewHTMLFormat("Leaflet", out strPageID, out strGroupID, strDesignID);
            ArtworkWorld.Ok(objFacade.DeleteDesigns(strDesignID));
            Assert.Null(EngineData.Find("SECTION", "NAME", "Leaflet_" + strFormatID).SelectSingleNode("*/SECTION"));
        }
    }
}
