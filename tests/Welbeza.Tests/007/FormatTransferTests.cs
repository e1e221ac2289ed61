using System.Threading;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class FormatTransferTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// J6: a format is exported to a zip in the background, and the zip is imported again as a new format of the
        /// design with the same tags.
        /// </summary>
        [Fact]
        public void AFormatIsExportedAndImportedAgain()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strPageID, strGroupID, strZipPath = null, strFormatXML;
            string strFormatName = "Export " + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            string strFormatID = m_World.NewHTMLFormat(strFormatName, out strPageID, out strGroupID);
            int iMaxCount;

            string strRequestID = objFacade.ExportFormat(strFormatID);
            FormatFacade.FormatExportStatus eExport = FormatFacade.FormatExportStatus.RetrivingFormatInfo;
            for (int i = 0; i < 100 && eExport != FormatFacade.FormatExportStatus.Done && eExport != FormatFacade.FormatExportStatus.Error; i++)
            {
                Thread.Sleep(200);
                eExport = objFacade.GetExportFormatStatus(strRequestID, strFormatID, out strZipPath);
            }
            Assert.Equal(FormatFacade.FormatExportStatus.Done, eExport);

            strRequestID = objFacade.ImportFormat(strZipPath, m_World.DesignID, m_World.CampaignID);
            FormatFacade.FormatImportStatus eImport = FormatFacade.FormatImportStatus.UnzippingFormatFile;
            for (int i = 0; i < 100 && eImport != FormatFacade.FormatImportStatus.Done && eImport != FormatFacade.FormatImportStatus.Error &&
                eImport != FormatFacade.FormatImportStatus.InvalidZip; i++)
            {
                Thread.Sleep(200);
                eImport = objFacade.GetImportFormatStatus(strRequestID);
            }
            Assert.Equal(FormatFacade.FormatImportStatus.Done, eImport);
            ArtworkWorld.Ok(objFacade.GetAllFormats("<SEARCH><TARGETOBJECT>FORMAT</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST><FILTER><FIELDNAME>FORMATNAME</FIELDNAME>" +
                "<OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>" + strFormatName + "</FIELDVALUE><NAVIGATIONPATH>FORMAT</NAVIGATIONPATH></FILTER></FILTERLIST></SEARCH>", null, out strFormatXML));
            string strImportedID = ArtworkWorld.Text(strFormatXML, "FORMATCOLLECTION/FORMAT[FORMATID!='" + strFormatID + "']/FORMATID");
            ArtworkWorld.Ok(objFacade.GetTextElements(strImportedID, "ALTAG_TE_", out iMaxCount, out strFormatXML));
            Assert.Contains("ALTAG_TE_Headline", strFormatXML);
        }
    }
}
