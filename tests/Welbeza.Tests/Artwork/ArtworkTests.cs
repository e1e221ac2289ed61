using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Welbeza.Services.Engines.ArtworkProducerEngine;
using System.Net;
using System.Web.UI;
using System.Xml;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class ArtworkTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// An artwork is created from a format, copied, listed with the format's artworks and deleted with its copy.
        /// </summary>
        [Fact]
        public void AnArtworkIsCreatedCopiedListedAndDeleted()
        {
            ArtworkFacade objFacade = m_World.Artworks();
            string strArtworkID = m_World.NewArtwork("Leaflet A"), strListXML;
            ulong ulCopyID;

            ArtworkWorld.Ok(objFacade.CopyArtwork(strArtworkID, "Leaflet B", m_World.FormatID, out ulCopyID));
            ArtworkWorld.Ok(objFacade.GetAllArtwork("<SEARCH><TARGETOBJECT>ARTWORK</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST><FILTER><FIELDNAME>FORMATID</FIELDNAME>" +
                "<OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>" + m_World.FormatID + "</FIELDVALUE><NAVIGATIONPATH>ARTWORK.FORMAT_ARTWORK</NAVIGATIONPATH></FILTER></FILTERLIST></SEARCH>",
                "<FIELDCOLLECTION><TARGETENTITYFIELDS><FIELD>ARTWORKNAME</FIELD></TARGETENTITYFIELDS></FIELDCOLLECTION>", out strListXML));
            Assert.Equal("Leaflet A", ArtworkWorld.Text(strListXML, "ARTWORKCOLLECTION/ARTWORK[ARTWORKID='" + strArtworkID + "']/ARTWORKNAME"));
            Assert.Equal("Leaflet B", ArtworkWorld.Text(strListXML, "ARTWORKCOLLECTION/ARTWORK[ARTWORKID='" + ulCopyID + "']/ARTWORKNAME"));
            ArtworkWorld.Ok(objFacade.DeleteArtworks(strArtworkID + ";" + ulCopyID));
        }
    
        /// <summary>
        /// A tag value of an artwork is set; the artwork's cache holds it, and it is there again after the cache is made
        /// anew; a live Illustrator session of the artwork is asked of the media processor.
        /// </summary>
        [Fact]
        public void AnArtworksTagValueIsSetAndKeptInItsCache()
        {
            string strArtworkID = m_World.NewArtwork("Poster"), strTagValuesXML;

            m_World.SetHeadline(strArtworkID, "Spring sale");
            ArtworkWorld.Ok(m_World.Artworks().GetTagValuesForArtwork(strArtworkID, out strTagValuesXML));
            Assert.Equal("Spring sale", ArtworkWorld.Text(strTagValuesXML, "ARTWORK/TEXTTAGS/TAG[@NAME='ALTAG_TE_Headline']/VALUE"));
            ArtworkWorld.Ok(m_World.Artworks().PrepareArtworkCache(strArtworkID));
            ArtworkWorld.Ok(m_World.Artworks().GetTagValuesForArtwork(strArtworkID, out strTagValuesXML));
            Assert.Equal("Spring sale", ArtworkWorld.Text(strTagValuesXML, "ARTWORK/TEXTTAGS/TAG[@NAME='ALTAG_TE_Headline']/VALUE"));
            ArtworkWorld.Ok(m_World.Artworks().OpenIllustratorSession(strArtworkID, ArtworkWorld.Solution));
        }
    
        /// <summary>
        /// The artwork caches of another engine machine (the tests' process, with caches of its own) are cleaned up:
        /// the cache of an artwork deleted (on the ALServices host) goes, the cache of a live artwork stays; a clean-up for
        /// a tenant that is not there answers error XML.
        /// </summary>
        [Fact]
        public void TheCacheCleanUpDeletesTheCachesOfDeletedArtworksOnly()
        {
            string strDeletedID = m_World.NewArtwork("Flyer A"), strKeptID = m_World.NewArtwork("Flyer B");
            ArtworkEngine objEngine = new ArtworkEngine(ulong.Parse(m_World.SessionID), ulong.Parse(m_World.UserID), "English", "SampleTenant", ArtworkWorld.Solution);
            ArtworkProducerCache objCache = new ArtworkProducerCache(ulong.Parse(m_World.UserID), "English", "SampleTenant");

            ArtworkWorld.Ok(objEngine.PrepareArtworkCache(strDeletedID));
            ArtworkWorld.Ok(objEngine.PrepareArtworkCache(strKeptID));
            ArtworkWorld.Ok(m_World.Artworks().DeleteArtworks(strDeletedID));
            ArtworkWorld.Ok(objCache.CleanUpArtwokCache());
            Assert.False(Directory.Exists(Path.Combine(ConfigurationManager.AppSettings["AP_ArtworkCachePath"], "SampleTenant", strDeletedID)));
            Assert.True(Directory.Exists(Path.Combine(ConfigurationManager.AppSettings["AP_ArtworkCachePath"], "SampleTenant", strKeptID)));
            Assert.NotNull(new ArtworkProducerCache(ulong.Parse(m_World.UserID), "English", "NoSuchTenant").CleanUpArtwokCache());
        }

        /// <summary>
        /// Two artworks open in the designer: in preview mode the page fetched from its URL holds each one's text; in
        /// edit mode the HTML holds it, the text tag with its edit handlers (the popup sized by the tenant's artwork
        /// producer configuration).
        /// </summary>
        [Fact]
        public void TwoArtworksOpenInTheDesignerInBothModes()
        {
            foreach (string strHeadline in new string[] { "Spring sale", "Autumn sale" })
            {
                string strArtworkID = m_World.NewArtwork(strHeadline);
                m_World.SetHeadline(strArtworkID, strHeadline);

                using (WebClient objClient = new WebClient())
                {
                    Assert.Contains(">" + strHeadline + "<", objClient.DownloadString(m_World.Artworks().setupFormatImage(strArtworkID, m_World.FormatID, "PREVIEWMODE", null)));
                }
                XmlElement objTag = (XmlElement)new XmlDocument { InnerXml = m_World.Artworks().setupFormatImage(strArtworkID, m_World.FormatID, "EDITMODE", new Page()) }.SelectSingleNode("//*[@id='ALTAG_TE_Headline']");
                Assert.Equal(strHeadline, objTag.InnerText);
                Assert.Equal("javascript:HandleMouseOverTag(this);", objTag.GetAttribute("onmouseover"));
                Assert.Matches(@"^javascript:TagClk\(this,'\d+', 'TEXT', 'false','600','400'\);$", objTag.GetAttribute("onclick"));
            }
        }

        /// <summary>
        /// The tag values of an artwork id that is not a number come back from the service as error XML.
        /// </summary>
        [Fact]
        public void ABadArtworkIDComesBackAsErrorXML()
        {
            string strTagValuesXML;

            Assert.Contains("<ERRORCODE>APENGINE_APCACHE_GETALLTAGVALUE_EXCEPTION</ERRORCODE>", m_World.Artworks().GetTagValuesForArtwork("not-a-number", out strTagValuesXML));
        }

        /// <summary>
        /// An artwork's update naming a text element that is not there (gone from the format) answers error XML.
        /// </summary>
        [Fact]
        public void AFailedArtworkUpdateComesBackAsErrorXML()
        {
            string strArtworkID = m_World.NewArtwork("Coupon");
            string strValuesXML = "<ARTWORKVALUES><TEXTELEMENT><TEXTELEMENTID>999999999</TEXTELEMENTID><TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'><TEXTELEMENTVALUE>" +
                "<TEXTELEMENTACTUALVALUE>Free coffee</TEXTELEMENTACTUALVALUE></TEXTELEMENTVALUE></TEXTELEMENT_TEXTELEMENTVALUE></TEXTELEMENT></ARTWORKVALUES>";

            Assert.Contains("<ERRORCODE>APENGINE_ARTWORK_UPDATEARTWORK_UPDATETEXTELEMENT_FAILED</ERRORCODE>", m_World.Artworks().UpdateArtwork(strArtworkID, ref strValuesXML));
        }

        /// <summary>
        /// An artwork is generated as HTML with its tag values; the output is zipped and stored as a DAM asset of the
        /// artwork.
        /// </summary>
        [Fact]
        public void AnArtworkIsGeneratedAsHTMLAndStoredAsADAMAsset()
        {
            string strArtworkID = m_World.NewArtwork("Banner"), strZipPath;

            m_World.SetHeadline(strArtworkID, "Summer offer");
            ArtworkWorld.Ok(m_World.Artworks().CreateArtwork_HTML(strArtworkID, "Banner", m_World.FormatID, ArtworkWorld.Solution, "ARTWORK GENERATION JOB", out strZipPath));
            using (ZipArchive objZip = ZipFile.OpenRead(strZipPath))
            {
                ZipArchiveEntry objPage = objZip.Entries.First(e => e.Name.EndsWith(".html"));
                using (StreamReader objReader = new StreamReader(objPage.Open()))
                {
                    Assert.Contains("Summer offer", objReader.ReadToEnd());
                }
            }
            Assert.NotNull(EngineData.Find("ARTWORK", "ARTWORKID", strArtworkID, "ARTWORK_DIGITALASSET").SelectSingleNode("//ARTWORK_DIGITALASSET/DIGITALASSET/DIGITALASSETID"));
        }

        /// <summary>
        /// An artwork's preview asset described in words is copied with the artwork; the copy's asset keeps the
        /// description.
        /// </summary>
        [Fact]
        public void ACopiedArtworksPreviewAssetKeepsItsDescription()
        {
            DAMWorld objDAM = DAMWorld.Get;
            string strArtworkID = m_World.NewArtwork("Postcard A");
            string strAssetXML = objDAM.AssetXML("Postcard").Replace("<MARKEDASDELETED>", "<DESCRIPTION>Spring postcard</DESCRIPTION><MARKEDASDELETED>")
                .Replace("</DIGITALASSET>", "<ARTWORK_PREVIEWASSET TYPE='RELATION'>" + strArtworkID + "</ARTWORK_PREVIEWASSET></DIGITALASSET>");
            ulong ulCopyID;
            DAMWorld.Ok(objDAM.Service().CreateDigitalAsset(false, ref strAssetXML));

            ArtworkWorld.Ok(m_World.Artworks().CopyArtwork(strArtworkID, "Postcard B", m_World.FormatID, out ulCopyID));
            Assert.Equal("Spring postcard", EngineData.Text(EngineData.Find("ARTWORK", "ARTWORKID", ulCopyID.ToString(), "ARTWORK_PREVIEWASSET"), "//ARTWORK_PREVIEWASSET/DIGITALASSET/DESCRIPTION"));
        }
    }
}
