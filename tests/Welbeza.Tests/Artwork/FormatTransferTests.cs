/*
 * Runs one round trip of an HTML format through FormatFacade: a format and an option set
 * collection are made, the format is exported and downloaded as zips, and the exported zip is
 * imported again. Each background step starts with a call that returns a request id, which is then
 * polled until the step reaches a final status. StoredTemplate reads the template file named in
 * the engine data, and ZippedTemplate reads the single .html entry of a zip. Together they let the
 * test compare the template before and after each step.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, never in parallel with each other.
    /// </summary>
    [Collection("ALServices")]
    public class FormatTransferTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// The text of the format's stored template (the file FILEID in the folder PATH of its ORIGINALFILE).
        /// </summary>
        private static string StoredTemplate(string FormatID)
        {
            // The XPath picks the FILE entry whose FIELDNAME is ORIGINALFILE under the FORMAT
            // record found by FORMATID; if none matches, SelectSingleNode returns null and the
            // next line throws NullReferenceException.
            XmlNode objFile = EngineData.Find("FORMAT", "FORMATID", FormatID).SelectSingleNode("*/FORMAT/FILESYSTEM/FILE[FIELDNAME='ORIGINALFILE']");
            // Checks that the file entry belongs to the requested format before its path is used.
            Assert.Equal(FormatID, objFile.SelectSingleNode("OBJECTID").InnerText);
            return File.ReadAllText(objFile.SelectSingleNode("PATH").InnerText + "/" + objFile.SelectSingleNode("FILEID").InnerText);
        }

        /// <summary>
        /// The text of the .html file in the zip.
        /// </summary>
        private static string ZippedTemplate(string ZipPath)
        {
            // Single throws unless exactly one entry name ends with .html, so a zip with no
            // template or with two fails the test here; the reader closes the entry stream before
            // the archive is disposed.
            using (ZipArchive objZip = ZipFile.OpenRead(ZipPath))
            using (StreamReader objReader = new StreamReader(objZip.Entries.Single(objEntry => objEntry.Name.EndsWith(".html")).Open()))
            {
                return objReader.ReadToEnd();
            }
        }

        /// <summary>
        /// A format with an option set is exported to a zip in the background, then downloaded to another, each holding
        /// its template, which the format keeps; the zip is imported again as a new format of the design with the same tags
        /// and option set, and the new format and the first each keep a template of their own. The export's and the import's
        /// status files are read back from the session's temp folder.
        /// </summary>
        [Fact]
        public void AFormatIsExportedAndImportedAgain()
        {
            FormatFacade objFacade = m_World.Facade(new FormatFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strPageID, strGroupID, strZipPath = null, strDownloadZip = null, strFormatXML;
            // An eight-character random suffix keeps the format name, and the option set
            // collection named after it, unique between runs, since both are later found by exact
            // name.
            string strFormatName = "Export " + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            string strFormatID = m_World.NewHTMLFormat(strFormatName, out strPageID, out strGroupID);
            // The template is read before any export, so the later reads can show that export,
            // download and import each left it unchanged.
            string strTemplate = StoredTemplate(strFormatID), strFieldsXML = null, strSetsXML;
            string strSessionTemp = Welbeza.Solutions.ALSolutionCommon.GetTempPath(m_World.SessionID);
            SetCollectionFacade objSets = m_World.Facade(new SetCollectionFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            int iMaxCount;

            // At this point strSetsXML receives the group's text elements; it is overwritten next
            // with the collection XML, which uses only the first TEXTELEMENTID found.
            ArtworkWorld.Ok(m_World.Facade(new TextElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetAllTextElements(strGroupID, ref strFieldsXML, out strSetsXML));
            // The one set element is hidden (ISHIDDEN 1) so that the imported copy can later be
            // checked for the same flag.
            strSetsXML = "<SETCOLLECTION><SETCOLLECTIONNAME>" + strFormatName + "</SETCOLLECTIONNAME><SETCOLLECTIONORDER>1</SETCOLLECTIONORDER><SETCOLLECTION_SET TYPE='RELATION'><SET>" +
                "<SETNAME>Sizes</SETNAME><SETORDER>1</SETORDER><SET_SETELEMENT TYPE='RELATION'><SETELEMENT><SETELEMENTNAME>Size</SETELEMENTNAME><ISHIDDEN>1</ISHIDDEN>" +
                "<SETELEMENT_TEXTELEMENT TYPE='RELATION'>" + ArtworkWorld.Text(strSetsXML, "//TEXTELEMENTID") + "</SETELEMENT_TEXTELEMENT></SETELEMENT></SET_SETELEMENT></SET></SETCOLLECTION_SET></SETCOLLECTION>";
            ArtworkWorld.Ok(objSets.CreateSetCollection(strGroupID, "ELEMENTGROUP_SETCOLLECTION", ref strSetsXML));

            string strRequestID = objFacade.ExportFormat(strFormatID);
            // The starting value only has to be neither Done nor Error, so that the loop runs at
            // least once.
            FormatFacade.FormatExportStatus eExport = FormatFacade.FormatExportStatus.RetrivingFormatInfo;
            // Polls at most 100 times, 200 ms apart (about 20 seconds), stopping early on Done or
            // Error; the assert below fails on Error or on a timeout.
            for (int i = 0; i < 100 && eExport != FormatFacade.FormatExportStatus.Done && eExport != FormatFacade.FormatExportStatus.Error; i++)
            {
                Thread.Sleep(200);
                eExport = objFacade.GetExportFormatStatus(strRequestID, strFormatID, out strZipPath);
            }
            Assert.Equal(FormatFacade.FormatExportStatus.Done, eExport);
            Assert.Contains("<EXPORTSTATUS>", File.ReadAllText(strSessionTemp + "/ExportStatus.xml"));
            // The download is a separate background request, polled the same way, and yields its
            // own zip path.
            strRequestID = objFacade.DownloadFormatFiles(strFormatID);
            FormatFacade.FormatDownloadStatus eDownload = FormatFacade.FormatDownloadStatus.RetrivingFormatFiles;
            for (int i = 0; i < 100 && eDownload != FormatFacade.FormatDownloadStatus.Done && eDownload != FormatFacade.FormatDownloadStatus.Error; i++)
            {
                Thread.Sleep(200);
                eDownload = objFacade.GetDownloadFormatStatus(strRequestID, strFormatID, out strDownloadZip);
            }
            Assert.Equal(FormatFacade.FormatDownloadStatus.Done, eDownload);
            // Both zips must hold the stored template unchanged, and the stored file itself must
            // still match after the export.
            Assert.Equal(strTemplate, ZippedTemplate(strZipPath));
            Assert.Equal(strTemplate, ZippedTemplate(strDownloadZip));
            Assert.Equal(strTemplate, StoredTemplate(strFormatID));

            // The exported zip, not the downloaded one, is imported into the world's design and
            // campaign.
            strRequestID = objFacade.ImportFormat(strZipPath, m_World.DesignID, m_World.CampaignID);
            FormatFacade.FormatImportStatus eImport = FormatFacade.FormatImportStatus.UnzippingFormatFile;
            // InvalidZip is a third final status, so a bad zip ends the polling at once.
            for (int i = 0; i < 100 && eImport != FormatFacade.FormatImportStatus.Done && eImport != FormatFacade.FormatImportStatus.Error &&
                eImport != FormatFacade.FormatImportStatus.InvalidZip; i++)
            {
                Thread.Sleep(200);
                eImport = objFacade.GetImportFormatStatus(strRequestID);
            }
            Assert.Equal(FormatFacade.FormatImportStatus.Done, eImport);
            // The import's status file is named after the format with spaces turned into
            // underscores: "Export 1a2b3c4d" gives Export_1a2b3c4d_Status.xml.
            Assert.Contains("<IMPORTSTATUS>Done</IMPORTSTATUS>", File.ReadAllText(strSessionTemp + "/" + strFormatName.Replace(' ', '_') + "_Status.xml"));
            ArtworkWorld.Ok(objFacade.GetAllFormats("<SEARCH><TARGETOBJECT>FORMAT</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><FILTERLIST><FILTER><FIELDNAME>FORMATNAME</FIELDNAME>" +
                "<OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>" + strFormatName + "</FIELDVALUE><NAVIGATIONPATH>FORMAT</NAVIGATIONPATH></FILTER></FILTERLIST></SEARCH>", null, out strFormatXML));
            // The search by name matches both the original and the imported format; the FORMAT
            // whose id differs from the original is the imported copy.
            string strImportedID = ArtworkWorld.Text(strFormatXML, "FORMATCOLLECTION/FORMAT[FORMATID!='" + strFormatID + "']/FORMATID");
            ArtworkWorld.Ok(objFacade.GetTextElements(strImportedID, "ALTAG_TE_", out iMaxCount, out strFormatXML));
            Assert.Contains("ALTAG_TE_Headline", strFormatXML);
            // Both the original collection and its imported copy carry the format's name, so this
            // filter is expected to return both.
            ArtworkWorld.Ok(objSets.GetSetCollections("<FILTER><FIELDNAME>SETCOLLECTIONNAME</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>" + strFormatName + "</FIELDVALUE>" +
                "<NAVIGATIONPATH>SETCOLLECTION</NAVIGATIONPATH></FILTER>", "<FIELDCOLLECTION><RELATEDENTITYFIELDS NavigationPath='SETCOLLECTION.SETCOLLECTION_SET.SET_SETELEMENT'/></FIELDCOLLECTION>", out strSetsXML));
            // The second collection is taken as the imported copy, whose set element must still be
            // hidden.
            Assert.Equal("1", ArtworkWorld.Text(strSetsXML, "*/SETCOLLECTION[2]/SETCOLLECTION_SET/SET/SET_SETELEMENT/SETELEMENT/ISHIDDEN"));
            Assert.Equal(strTemplate, StoredTemplate(strFormatID));
            Assert.Equal(strTemplate, StoredTemplate(strImportedID));
        }
    }
}
