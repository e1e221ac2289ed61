using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.ALServices;
using Welbeza.MediaProcessors;
using Welbeza.Services.WindowsService.CatalogJobProcessor;
using Welbeza.Services.WindowsService.QueueHost;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Cataloger
{
    /// <summary>
    /// Runs of 011's JobProcessor as 010's service starts them (the tenant settings it reads from the tenant XML, here
    /// with XMP support on, the file formats and the XMP facet mappings from ALDAMWS): a released catalog job of this
    /// machine, of images whose file format names a metadata processor and .NET preview and thumbnail generators
    /// (TOTALASSETS as its submitter records it), is catalogued into the DAM folder its AssetInfo names with the facets
    /// their XMP maps to; the media processor's answers, taken by 009's AssetProcessor as the queue host hands them on
    /// (one component for all jobs), finish the assets' renditions and the job.
    /// </summary>
    [Collection("ALServices")]
    public class CatalogerTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "cat" + Guid.NewGuid().ToString("N"));
        private readonly string m_Extension = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly DAMWorld m_World = DAMWorld.Get;
        private readonly QueueDispatcher m_Dispatcher = new QueueDispatcher(@".\private$\test_updateassetprocess", new AssetProcessor());

        public CatalogerTests()
        {
            string strJpegID = EngineData.Create("<FILEFORMAT><FILEEXTENSION>jpg" + m_Extension + "</FILEEXTENSION><FILEFORMAT>JPEG</FILEFORMAT></FILEFORMAT>").SelectSingleNode("FILEFORMATID").InnerText;
            EngineData.Create("<FILEFORMAT><FILEEXTENSION>" + m_Extension + "</FILEEXTENSION><FILEFORMAT>PNG</FILEFORMAT><METADATAPROCESSOR>XMP</METADATAPROCESSOR><PREVIEWGENERATOR>CatalogerGenericQWrapper.dll</PREVIEWGENERATOR>" +
                "<THUMBNAILGENERATOR>CatalogerGenericQWrapper.dll</THUMBNAILGENERATOR><GENERATORTYPE>.NET</GENERATORTYPE><APPLICATIONTYPE>DEFAULT</APPLICATIONTYPE><PREVIEWFORMATID>" + strJpegID +
                "</PREVIEWFORMATID></FILEFORMAT>");
            new MSMQWrapper(@".\private$\test_updateassetprocess", QueueAccessMode.ReadMessage).EmptyQueue();
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// The job folder of JobName by UserID (LoginName) with the images (Width x Height) for FolderPath, and its released
        /// catalog job; answers the job's id.
        /// </summary>
        private string Submit(ulong UserID, string LoginName, string JobName, string FolderPath, int Width, int Height, params string[] Names)
        {
            string strJobPath = Path.Combine(m_Folder, LoginName, JobName);
            string strAssets = "";
            Directory.CreateDirectory(Path.Combine(strJobPath, "Originals"));
            foreach (string strName in Names)
            {
                using (Bitmap objImage = new Bitmap(Width, Height))
                {
                    objImage.Save(Path.Combine(strJobPath, "Originals", strName + "." + m_Extension), ImageFormat.Png);
                }
                strAssets += "<DIGITALASSET><NAME>" + strName + "." + m_Extension + "</NAME></DIGITALASSET>";
            }
            File.WriteAllText(Path.Combine(strJobPath, "AssetInfo"), "<ASSETINFO><DIGITALASSETCOUNT>" + Names.Length + "</DIGITALASSETCOUNT><SECTION Path='" + FolderPath + "'>" +
                strAssets + "</SECTION></ASSETINFO>");
            return EngineData.Create("<CATALOGJOB><JOBNAME>" + JobName + "</JOBNAME><STATUS>Released</STATUS><TYPEOFJOB>CATALOGING</TYPEOFJOB><TOTALASSETS>" + Names.Length +
                "</TOTALASSETS><CATALOGERMACHINEIP>" + ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "CatalogerMachineIP") + "</CATALOGERMACHINEIP><CATALOGJOB_CREATOR TYPE='RELATION'>" +
                UserID + "</CATALOGJOB_CREATOR></CATALOGJOB>").SelectSingleNode("CATALOGJOBID").InnerText;
        }

        /// <summary>
        /// One run of the cataloguer.
        /// </summary>
        private void Catalog()
        {
            XmlDocument objTenantXML = new XmlDocument();
            objTenantXML.Load(ALCommon.GetTenantXMLPath(EngineData.Tenant));
            Hashtable objTenants = new Hashtable();
            objTenants.Add(EngineData.Tenant, new StringCollection { m_Folder, "TRUE", objTenantXML.SelectSingleNode("CONFIGURATION/CATALOGER/THREADTIMEOUT").InnerText, "1", "", "YES", "" });
            string strFileFormats = null;
            DAMWorld.Ok(m_World.Service().GetAllFileFormats(out strFileFormats));
            XmlDocument objFileFormats = new XmlDocument();
            objFileFormats.LoadXml(strFileFormats);
            string strXMPFacets = null;
            DAMWorld.Ok(m_World.Service().GetTenantwiseXMPFacetConfigXML(out strXMPFacets));

            new JobProcessor(objTenants, objFileFormats, null, new XPathDocument(new StringReader(strXMPFacets))).ProcessReadyJobs();
        }

        /// <summary>
        /// The media processor's Answers (each asset's original attributes, preview, thumbnail) through the queue host's component.
        /// </summary>
        private void Answer(int Answers)
        {
            for (int i = 0; i < Answers; i++)
            {
                Assert.True(m_Dispatcher.ProcessNext(TimeSpan.FromSeconds(30)));
            }
        }

        /// <summary>
        /// A new user with the cataloguer preferences Preferences (CATALOGERPREFERENCES' elements), saved as the user
        /// saves them, with complete access to a folder; answers the user's session and (FolderPath) the folder.
        /// </summary>
        private ALServiceHeader User(string LoginName, string Preferences, out string FolderPath)
        {
            string strPolicyXML = DAMWorld.Policy("Catalog" + LoginName, 100);
            string strFolderName = "Catalog" + LoginName;
            EngineData.Create("<USER><LOGINNAME>" + LoginName + "</LOGINNAME><FIRSTNAME>Cat</FIRSTNAME><LASTNAME>User</LASTNAME><EMAILID>cat@localhost</EMAILID></USER>");
            ALServiceHeader objUser = DAMWorld.Login(LoginName);
            DAMWorld.Ok(m_World.Service(objUser).UpdateUserDAMPesonalization("<USERDAMPERSONALIZATION><CONFIGURATIONXML><APPLICATIONSETTINGS><CATALOGERPREFERENCES>" + Preferences +
                "</CATALOGERPREFERENCES></APPLICATIONSETTINGS></CONFIGURATIONXML><USER_DAMPERSONALISATION TYPE='RELATION' PARENTID='TRUE'>" + objUser.UserID +
                "</USER_DAMPERSONALISATION></USERDAMPERSONALIZATION>"));
            DAMWorld.Ok(m_World.Service().CreateSecurityPolicy(ref strPolicyXML));
            DAMWorld.Ok(m_World.Service().SetAccessRights(ulong.Parse(m_World.NewFolder(m_World.RootID, strFolderName)), m_World.Admin.UserID.ToString(),
                ulong.Parse(DAMWorld.Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID")), DAM_SecurityPolicyLevel.SECTION));
            FolderPath = m_World.Name + "\\" + strFolderName;
            return objUser;
        }

        [Fact]
        public void AReleasedCatalogJobIsCataloguedIntoItsFolderWithItsXMPFacetPreviewAndThumbnail()
        {
            string strJobName = "Job" + m_Extension;
            string strJobID = Submit(m_World.Admin.UserID, "Admin", strJobName, m_World.Name + "\\Folder", 40, 30, "photo");
            XmlDocument objAssetInfo = new XmlDocument();
            using (Bitmap objImage = new Bitmap(40, 30))
            using (MemoryStream objJpeg = new MemoryStream())
            using (FileStream objFile = File.Create(Path.Combine(m_Folder, "Admin", strJobName, "Originals", "photo." + m_Extension)))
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

            Catalog();
            objAssetInfo.Load(Path.Combine(m_Folder, "Admin", strJobName, "AssetInfo"));
            Answer(3);

            XmlElement objInfo = (XmlElement)objAssetInfo.SelectSingleNode("ASSETINFO/SECTION/DIGITALASSET");
            Assert.Equal("True", objInfo.GetAttribute("GeneratePrvRequestSent"));
            Assert.Equal("True", objInfo.GetAttribute("GenerateThbRequestSent"));

            XmlDocument objAsset = EngineData.Find("DIGITALASSET", "NAME", "photo." + m_Extension, "SECTION_DIGITALASSET");
            Assert.Equal(m_World.FolderID, EngineData.Text(objAsset, "//SECTION/SECTIONID"));
            XmlDocument objRevision = EngineData.Find("CONTENTREVISION", "CONTENTREVISIONID", EngineData.Text(EngineData.Find("DIGITALASSET", "NAME",
                "photo." + m_Extension, "DIGITALASSET_CONTENTREVISION"), "//CONTENTREVISION/CONTENTREVISIONID"), "CONTENTREVISION_RENDITION");
            Assert.NotNull(objRevision.SelectSingleNode("//ASSETRENDITION[WIDTH='40' and HEIGHT='30']"));
            Assert.NotNull(objRevision.SelectSingleNode("//ASSETRENDITION[RENDITIONTYPE='Preview']"));
            Assert.NotNull(objRevision.SelectSingleNode("//ASSETRENDITION[RENDITIONTYPE='Thumbnail']"));
            Assert.Equal("Done", EngineData.Text(EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID), "CATALOGJOBCOLLECTION/CATALOGJOB/STATUS"));
            XmlDocument objFacet = EngineData.Find("DIGITALASSET", "NAME", "photo." + m_Extension, "DIGITALASSET_XMPINFO");
            Assert.Equal("Harbour at dawn", EngineData.Text(objFacet, "//XMPINFO/TITLE"));
            Assert.Equal("boats; sea", EngineData.Text(objFacet, "//XMPINFO/KEYWORDS"));
        }

        /// <summary>
        /// The user's preferences: thumbnails of at most 60 pixels, the end-of-job mail always, to the address given there.
        /// The job of two images counts both as processed and its folder goes once it is done.
        /// </summary>
        [Fact]
        public void AUsersJobGetsThumbnailsAndTheMailOfTheUsersPreferencesItsCountAndLosesItsFolder()
        {
            string strLogin = "cat-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string strFolderPath = null;
            string strJobName = "Job" + m_Extension;
            ALServiceHeader objUser = User(strLogin, "<THUMBNAILHEIGHT>60</THUMBNAILHEIGHT><THUMBNAILWIDTH>60</THUMBNAILWIDTH><EMAILNOTIFICATION>ALWAYS</EMAILNOTIFICATION>" +
                "<EMAILADDRESS>" + strLogin + "@localhost</EMAILADDRESS>", out strFolderPath);
            string strJobID = Submit(objUser.UserID, strLogin, strJobName, strFolderPath, 200, 100, "one", "two");

            Catalog();
            Answer(6);

            foreach (string strName in new string[] { "one", "two" })
            {
                XmlDocument objRevision = EngineData.Find("CONTENTREVISION", "CONTENTREVISIONID", EngineData.Text(EngineData.Find("DIGITALASSET", "NAME",
                    strName + "." + m_Extension, "DIGITALASSET_CONTENTREVISION"), "//CONTENTREVISION/CONTENTREVISIONID"), "CONTENTREVISION_RENDITION");
                Assert.Equal("60", EngineData.Text(objRevision, "//ASSETRENDITION[RENDITIONTYPE='Thumbnail']/WIDTH"));
            }
            XmlDocument objJob = EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID);
            Assert.Equal("Done", EngineData.Text(objJob, "CATALOGJOBCOLLECTION/CATALOGJOB/STATUS"));
            Assert.Equal("2", EngineData.Text(objJob, "CATALOGJOBCOLLECTION/CATALOGJOB/NOOFPROCESSEDASSETS"));
            Assert.False(Directory.Exists(Path.Combine(m_Folder, strLogin, strJobName)));
            Assert.Contains(Directory.GetFiles("/var/lib/welbeza/MailPickup").Select(File.ReadAllText),
                strMail => strMail.Contains("To: " + strLogin + "@localhost") && strMail.Contains(strJobName));
        }

        /// <summary>
        /// A user's job of two images into a folder the user may not add to: each image is recorded as failed.
        /// </summary>
        [Fact]
        public void EachAssetOfAJobIntoAFolderTheUserMayNotAddToIsRecordedAsFailed()
        {
            string strLogin = "cat-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><FIRSTNAME>Cat</FIRSTNAME><LASTNAME>User</LASTNAME><EMAILID>cat@localhost</EMAILID></USER>");
            ALServiceHeader objUser = DAMWorld.Login(strLogin);
            DAMWorld.Ok(m_World.Service(objUser).UpdateUserDAMPesonalization("<USERDAMPERSONALIZATION><CONFIGURATIONXML><APPLICATIONSETTINGS><CATALOGERPREFERENCES>" +
                "</CATALOGERPREFERENCES></APPLICATIONSETTINGS></CONFIGURATIONXML><USER_DAMPERSONALISATION TYPE='RELATION' PARENTID='TRUE'>" + objUser.UserID +
                "</USER_DAMPERSONALISATION></USERDAMPERSONALIZATION>"));
            string strJobID = Submit(objUser.UserID, strLogin, "Denied" + m_Extension, m_World.Name + "\\Folder", 40, 30, "one", "two");

            Catalog();

            XmlDocument objJob = EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID, "CATALOGJOB_PROCESSINGDETAILS");
            foreach (string strName in new string[] { "one", "two" })
            {
                Assert.NotNull(objJob.SelectSingleNode("//CATALOGJOBDETAILS[ASSETNAME='" + strName + "." + m_Extension + "' and PROCESSINGSTATUS='Error']"));
            }
        }

        /// <summary>
        /// An image with a child image (catalogued with its parent): the parent is recorded as created, and neither as failed.
        /// </summary>
        [Fact]
        public void TheChildOfACataloguedAssetIsNotRecordedAsFailed()
        {
            string strJobName = "Child" + m_Extension;
            string strJobID = Submit(m_World.Admin.UserID, "Admin", strJobName, m_World.Name + "\\Folder", 40, 30, "parent", "child");
            XmlDocument objAssetInfo = new XmlDocument();
            objAssetInfo.Load(Path.Combine(m_Folder, "Admin", strJobName, "AssetInfo"));
            XmlNode objChild = objAssetInfo.SelectSingleNode("//DIGITALASSET[2]");
            objAssetInfo.SelectSingleNode("//DIGITALASSET").AppendChild(objAssetInfo.CreateElement("PARENT_CHILDASSET")).AppendChild(objChild);
            objAssetInfo.Save(Path.Combine(m_Folder, "Admin", strJobName, "AssetInfo"));

            Catalog();

            XmlDocument objJob = EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID, "CATALOGJOB_PROCESSINGDETAILS");
            Assert.NotNull(objJob.SelectSingleNode("//CATALOGJOBDETAILS[ASSETNAME='parent." + m_Extension + "' and ASSETCREATED='1']"));
            Assert.Null(objJob.SelectSingleNode("//CATALOGJOBDETAILS[PROCESSINGSTATUS='Error']"));
        }

        /// <summary>
        /// A job whose end-of-job mail cannot go out (the user's address is no address) has that error; the next job the
        /// queue host's component finishes lists none of it.
        /// </summary>
        [Fact]
        public void TheErrorOfAJobsEndIsNotListedByTheNextJob()
        {
            string strLogin = "cat-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string strFolderPath = null;
            ALServiceHeader objUser = User(strLogin, "<EMAILNOTIFICATION>ALWAYS</EMAILNOTIFICATION><EMAILADDRESS>nobody</EMAILADDRESS>", out strFolderPath);
            string strFailedID = Submit(objUser.UserID, strLogin, "Mail" + m_Extension, strFolderPath, 40, 30, "mail");
            Catalog();
            Answer(3);
            Assert.NotNull(EngineData.Find("CATALOGJOB", "CATALOGJOBID", strFailedID, "CATALOGJOB_JOBERROR").SelectSingleNode("//JOBERROR[ERRORMESSAGE//ERRORCODE='CATALOGJOBPROCESSOR_JOBHANDLER_STAMPNOTIFICATIONFAILED']"));

            string strJobID = Submit(m_World.Admin.UserID, "Admin", "Next" + m_Extension, m_World.Name + "\\Folder", 40, 30, "next");
            Catalog();
            Answer(3);

            XmlDocument objJob = EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID, "CATALOGJOB_PROCESSINGDETAILS");
            Assert.Equal("Done", EngineData.Text(objJob, "CATALOGJOBCOLLECTION/CATALOGJOB/STATUS"));
            Assert.Equal("", EngineData.Text(objJob, "//CATALOGJOBDETAILS/ERRORIDLIST").Trim(','));
        }
    }
}
