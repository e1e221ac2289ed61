using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.MediaProcessors;
using Welbeza.Services.WindowsService.CatalogJobProcessor;
using Welbeza.Services.WindowsService.QueueHost;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Cataloger
{
    /// <summary>
    /// One run of 011's JobProcessor as 010's service starts it (the tenant settings it reads from the tenant XML, here
    /// with XMP support on, the file formats and the XMP facet mappings from ALDAMWS): a released catalog job of this
    /// machine, by Admin, of one image with XMP metadata whose file format names a metadata processor and .NET preview
    /// and thumbnail generators (TOTALASSETS 1, as its submitter records it), is catalogued into the DAM folder its
    /// AssetInfo names with the facet its XMP maps to; the media processor's answers, taken by 009's AssetProcessor as
    /// the queue host hands them on, finish the asset's renditions and the job.
    /// </summary>
    [Collection("ALServices")]
    public class CatalogerTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "cat" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void AReleasedCatalogJobIsCataloguedIntoItsFolderWithItsXMPFacetPreviewAndThumbnail()
        {
            DAMWorld objWorld = DAMWorld.Get;
            string strExtension = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string strJobName = "Job" + strExtension;
            string strJobPath = Path.Combine(m_Folder, "Admin", strJobName);
            string strFolderPath = objWorld.Name + "\\Folder";
            Directory.CreateDirectory(Path.Combine(strJobPath, "Originals"));
            using (Bitmap objImage = new Bitmap(40, 30))
            using (MemoryStream objJpeg = new MemoryStream())
            using (FileStream objFile = File.Create(Path.Combine(strJobPath, "Originals", "photo." + strExtension)))
            {
                // A JPEG with its XMP packet in an APP1 segment after the start of image
                byte[] bytXMP = Encoding.UTF8.GetBytes("http://ns.adobe.com/xap/1.0/\0<x:xmpmeta xmlns:x='adobe:ns:meta/'><rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#'>" +
                    "<rdf:Description rdf:about='' xmlns:dc='http://purl.org/dc/elements/1.1/'><dc:title><rdf:Alt><rdf:li xml:lang='x-default'>Harbour at dawn</rdf:li></rdf:Alt></dc:title>" +
                    "<dc:subject><rdf:Bag><rdf:li>boats</rdf:li><rdf:li>sea</rdf:li></rdf:Bag></dc:subject></rdf:Description></rdf:RDF></x:xmpmeta>");
                objImage.Save(objJpeg, ImageFormat.Jpeg);
                objFile.Write(objJpeg.ToArray(), 0, 2);
                objFile.Write(new byte[] { 0xFF, 0xE1, (byte)((bytXMP.Length + 2) >> 8), (byte)(bytXMP.Length + 2) }, 0, 4);
                objFile.Write(bytXMP, 0, bytXMP.Length);
                objFile.Write(objJpeg.ToArray(), 2, (int)objJpeg.Length - 2);
            }
            File.WriteAllText(Path.Combine(strJobPath, "AssetInfo"), "<ASSETINFO><DIGITALASSETCOUNT>1</DIGITALASSETCOUNT><SECTION Path='" + strFolderPath +
                "'><DIGITALASSET><NAME>photo." + strExtension + "</NAME></DIGITALASSET></SECTION></ASSETINFO>");
            string strJpegID = EngineData.Create("<FILEFORMAT><FILEEXTENSION>jpg" + strExtension + "</FILEEXTENSION><FILEFORMAT>JPEG</FILEFORMAT></FILEFORMAT>").SelectSingleNode("FILEFORMATID").InnerText;
            EngineData.Create("<FILEFORMAT><FILEEXTENSION>" + strExtension + "</FILEEXTENSION><FILEFORMAT>JPEG</FILEFORMAT><METADATAPROCESSOR>XMP</METADATAPROCESSOR><PREVIEWGENERATOR>CatalogerGenericQWrapper.dll</PREVIEWGENERATOR>" +
                "<THUMBNAILGENERATOR>CatalogerGenericQWrapper.dll</THUMBNAILGENERATOR><GENERATORTYPE>.NET</GENERATORTYPE><APPLICATIONTYPE>DEFAULT</APPLICATIONTYPE><PREVIEWFORMATID>" + strJpegID +
                "</PREVIEWFORMATID></FILEFORMAT>");
            string strJobID = EngineData.Create("<CATALOGJOB><JOBNAME>" + strJobName + "</JOBNAME><STATUS>Released</STATUS><TYPEOFJOB>CATALOGING</TYPEOFJOB><TOTALASSETS>1</TOTALASSETS><CATALOGERMACHINEIP>" +
                ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "CatalogerMachineIP") + "</CATALOGERMACHINEIP><CATALOGJOB_CREATOR TYPE='RELATION'>" + objWorld.Admin.UserID +
                "</CATALOGJOB_CREATOR></CATALOGJOB>").SelectSingleNode("CATALOGJOBID").InnerText;
            XmlDocument objTenantXML = new XmlDocument();
            objTenantXML.Load(ALCommon.GetTenantXMLPath(EngineData.Tenant));
            Hashtable objTenants = new Hashtable();
            objTenants.Add(EngineData.Tenant, new StringCollection { m_Folder, "TRUE", objTenantXML.SelectSingleNode("CONFIGURATION/CATALOGER/THREADTIMEOUT").InnerText, "1", "", "YES", "" });
            string strFileFormats = null;
            DAMWorld.Ok(objWorld.Service().GetAllFileFormats(out strFileFormats));
            XmlDocument objFileFormats = new XmlDocument();
            objFileFormats.LoadXml(strFileFormats);
            string strXMPFacets = null;
            DAMWorld.Ok(objWorld.Service().GetTenantwiseXMPFacetConfigXML(out strXMPFacets));

            MSMQWrapper objAnswers = new MSMQWrapper(@".\private$\test_updateassetprocess", QueueAccessMode.ReadMessage);
            objAnswers.EmptyQueue();

            new JobProcessor(objTenants, objFileFormats, null, new XPathDocument(new StringReader(strXMPFacets))).ProcessReadyJobs();
            // The media processor's answers (the original's attributes, the preview, the thumbnail) reach 009 through the queue host
            QueueDispatcher objDispatcher = new QueueDispatcher(@".\private$\test_updateassetprocess", new AssetProcessor());
            for (int i = 0; i < 3; i++)
            {
                Assert.True(objDispatcher.ProcessNext(TimeSpan.FromSeconds(30)));
            }

            XmlDocument objAsset = EngineData.Find("DIGITALASSET", "NAME", "photo." + strExtension, "SECTION_DIGITALASSET");
            Assert.Equal(objWorld.FolderID, EngineData.Text(objAsset, "//SECTION/SECTIONID"));
            XmlDocument objFacet = EngineData.Find("DIGITALASSET", "NAME", "photo." + strExtension, "DIGITALASSET_XMPINFO");
            Assert.Equal("Harbour at dawn", EngineData.Text(objFacet, "//XMPINFO/TITLE"));
            Assert.Equal("boats; sea", EngineData.Text(objFacet, "//XMPINFO/KEYWORDS"));
            XmlDocument objAssetInfo = new XmlDocument();
            objAssetInfo.Load(Path.Combine(strJobPath, "AssetInfo"));
            XmlElement objInfo = (XmlElement)objAssetInfo.SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET");
            Assert.Equal("True", objInfo.GetAttribute("GeneratePrvRequestSent"));
            Assert.Equal("True", objInfo.GetAttribute("GenerateThbRequestSent"));
            XmlDocument objRevision = EngineData.Find("CONTENTREVISION", "CONTENTREVISIONID", EngineData.Text(EngineData.Find("DIGITALASSET", "NAME",
                "photo." + strExtension, "DIGITALASSET_CONTENTREVISION"), "//CONTENTREVISION/CONTENTREVISIONID"), "CONTENTREVISION_RENDITION");
            Assert.NotNull(objRevision.SelectSingleNode("//ASSETRENDITION[WIDTH='40' and HEIGHT='30']"));
            Assert.NotNull(objRevision.SelectSingleNode("//ASSETRENDITION[RENDITIONTYPE='Preview']"));
            Assert.NotNull(objRevision.SelectSingleNode("//ASSETRENDITION[RENDITIONTYPE='Thumbnail']"));
            Assert.Equal("Done", EngineData.Text(EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID), "CATALOGJOBCOLLECTION/CATALOGJOB/STATUS"));
        }
    }
}
