/*
 * Exercises the DAM engine's asset jobs through the service m_World supplies, then reads the
 * stored records back with EngineData.Find and checks their fields by XPath. Each test makes its
 * own assets, folders or temp files through DAMWorld, and each service result goes through
 * DAMWorld.Ok before the stored state is checked. The facet-reconciliation tests skip the service:
 * ReconcileAttachments calls DigitalAsset's non-public UpdateFacetHierarchy by reflection on a
 * fixed stored document and returns the input document it changed.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// The asset jobs of the DAM engine (013), through ALDAMWS in process: create, update, lock, recycle bin, expiry,
    /// links, move, revisions and renditions.
    /// </summary>
    public class AssetJobTests
    {
        /// <summary>
        /// The world every test of the class works in: its admin user, its folder and its service.
        /// </summary>
        private readonly DAMWorld m_World = DAMWorld.Get;

        /// <summary>
        /// The stored asset of the facet reconciliation (DigitalAsset.UpdateFacetHierarchy, as versioning with
        /// OVERWRITEFACETSDURINGVERSIONING runs it): the members 7 and 8 of the series ATTACHMENTINFO, each with its file
        /// of the field ATTACHMENT (FILEID 70 and 80).
        /// </summary>
        private const string StoredAttachmentsXML = "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSET_ATTACHMENTINFO>" +
            "<ATTACHMENTINFO><ATTACHMENTINFOID>7</ATTACHMENTINFOID><FILESYSTEM><FILE><FIELDNAME>ATTACHMENT</FIELDNAME><FILEID>70</FILEID></FILE></FILESYSTEM></ATTACHMENTINFO>" +
            "<ATTACHMENTINFO><ATTACHMENTINFOID>8</ATTACHMENTINFOID><FILESYSTEM><FILE><FIELDNAME>ATTACHMENT</FIELDNAME><FILEID>80</FILEID></FILE></FILESYSTEM></ATTACHMENTINFO>" +
            "</DIGITALASSET_ATTACHMENTINFO></DIGITALASSET></DIGITALASSETCOLLECTION>";

        /// <summary>
        /// The input asset XML (one ATTACHMENTINFO with a file of the field ATTACHMENT for each of MemberIDs) reconciled
        /// with StoredAttachmentsXML.
        /// </summary>
        private XmlDocument ReconcileAttachments(params string[] MemberIDs)
        {
            XmlDocument objInputDoc = new XmlDocument();
            XmlDocument objStoredDoc = new XmlDocument();
            // Member IDs are concatenated unescaped, so they must be plain IDs; each input file
            // has a FIELDNAME but no FILEID, which reconciliation fills.
            string strInputXML = "<DIGITALASSET><DIGITALASSET_ATTACHMENTINFO>";
            foreach (string strMemberID in MemberIDs)
            {
                strInputXML += "<ATTACHMENTINFO><ATTACHMENTINFOID>" + strMemberID + "</ATTACHMENTINFOID><FILESYSTEM><FILE><FIELDNAME>ATTACHMENT</FIELDNAME></FILE></FILESYSTEM></ATTACHMENTINFO>";
            }
            objInputDoc.LoadXml(strInputXML + "</DIGITALASSET_ATTACHMENTINFO></DIGITALASSET>");
            objStoredDoc.LoadXml(StoredAttachmentsXML);
            // Describes DIGITALASSET_ATTACHMENTINFO as a series of ATTACHMENTINFO;
            // SelectSingleNode from the document root returns the TYPE element.
            XPathNavigator objType = new XPathDocument(new StringReader("<TYPE RelationshipName='DIGITALASSET_ATTACHMENTINFO' IsSeries='true'><TYPENAME>ATTACHMENTINFO</TYPENAME></TYPE>"))
                .CreateNavigator().SelectSingleNode("TYPE");
            // For ATTACHMENTINFO the key field is ATTACHMENTINFOID, by which input members are
            // matched to stored ones.
            HybridDictionary objKeys = new HybridDictionary();
            objKeys.Add("ATTACHMENTINFO", "ATTACHMENTINFOID");

            // Reflection is needed because the method is a non-public instance method; a failure
            // inside it surfaces as a TargetInvocationException. The input document is changed in
            // place, which is why it is returned.
            typeof(DigitalAsset).GetMethod("UpdateFacetHierarchy", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new DigitalAsset(m_World.Admin.UserID, "English", EngineData.Tenant),
                new object[] { objInputDoc, objStoredDoc, objType, "DIGITALASSET", objKeys });
            return objInputDoc;
        }

        [Fact]
        public void CreateDigitalAssetStoresTheAssetWithItsRevisionAndRenditionAndCountsItInTheFolder()
        {
            // A fresh folder with a unique name, so its asset count starts at zero and the check
            // below can expect 1.
            string strFolderID = m_World.NewFolder(m_World.FolderID, "Create" + Guid.NewGuid().ToString("N"));
            string strAssetID = m_World.NewAsset("create.txt", strFolderID);

            XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_CURRENTORIGINALRENDITION");
            // The stored name must end in ".Original.<rendition id>.txt", compared without case;
            // for rendition 42 that is ".Original.42.txt".
            Assert.EndsWith(".Original." + EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/ASSETRENDITIONID") + ".txt",
                EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/NAME"),
                StringComparison.OrdinalIgnoreCase);
            Assert.Equal("1", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", strFolderID), "*/SECTION/ASSETCOUNTINSECTION"));
        }

        [Fact]
        public void CreateDigitalAssetWithVersioningAddsARevisionToTheAssetOfTheSameName()
        {
            // A unique name, so versioning finds exactly this asset by name.
            string strAssetID = m_World.NewAsset("versioned-" + Guid.NewGuid().ToString("N") + ".txt");
            // The new asset XML reuses the stored name of the first asset, read back from the
            // database.
            string strAssetXML = m_World.AssetXML(EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID), "*/DIGITALASSET/NAME"));

            // True asks for versioning; the ref XML comes back carrying the ID of the asset that
            // took the revision.
            DAMWorld.Ok(m_World.Service().CreateDigitalAsset(true, ref strAssetXML));

            Assert.Equal(strAssetID, DAMWorld.Text(strAssetXML, "DIGITALASSET/DIGITALASSETID"));
            // Two revisions: the one NewAsset made and the one just added.
            Assert.Equal(2, EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_CONTENTREVISION").SelectNodes("*/DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION").Count);
        }

        [Fact]
        public void UpdateDigitalAssetChangesItsFields()
        {
            string strAssetID = m_World.NewAsset("update.txt");

            // Only the ID and DESCRIPTION are sent; the check reads DESCRIPTION back.
            DAMWorld.Ok(m_World.Service().UpdateDigitalAsset("<DIGITALASSET><DIGITALASSETID>" + strAssetID + "</DIGITALASSETID><DESCRIPTION>Changed</DESCRIPTION></DIGITALASSET>"));

            Assert.Equal("Changed", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID), "*/DIGITALASSET/DESCRIPTION"));
        }

        [Fact]
        public void FacetReconciliationMarksTheFilesOfEveryMemberOfASeries()
        {
            XmlDocument objInputDoc = ReconcileAttachments("7", "8");

            Assert.Equal("UPDATE", ((XmlElement)objInputDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_ATTACHMENTINFO/ATTACHMENTINFO[2]/FILESYSTEM/FILE")).GetAttribute("Operation"));
        }

        [Fact]
        public void FacetReconciliationGivesAMemberOfASeriesTheFileOfTheStoredMemberOfItsKey()
        {
            XmlDocument objInputDoc = ReconcileAttachments("8");

            Assert.Equal("80", objInputDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_ATTACHMENTINFO/ATTACHMENTINFO/FILESYSTEM/FILE/FILEID").InnerText);
        }

        [Fact]
        public void FacetReconciliationLeavesAMemberOfASeriesWithoutAStoredMemberOfItsKeyUnmarked()
        {
            XmlDocument objInputDoc = ReconcileAttachments("9");

            Assert.Equal("", ((XmlElement)objInputDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_ATTACHMENTINFO/ATTACHMENTINFO")).GetAttribute("MODIFIED"));
        }

        [Fact]
        public void LockAndUnLockSetAndClearTheLockOfTheUser()
        {
            string strAssetID = m_World.NewAsset("lock.txt");
            // An ID list with the single asset, the shape Lock and UnLock take.
            string strList = DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strAssetID);

            DAMWorld.Ok(m_World.Service().Lock(strList));
            XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_LOCKEDBY");
            Assert.Equal("1", EngineData.Text(objAssetDoc, "*/DIGITALASSET/ISLOCKED"));
            Assert.Equal(m_World.Admin.UserID.ToString(), EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_LOCKEDBY/USER/USERID"));

            DAMWorld.Ok(m_World.Service().UnLock(strList));
            objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_LOCKEDBY");
            Assert.Equal("0", EngineData.Text(objAssetDoc, "*/DIGITALASSET/ISLOCKED"));
            // After unlocking, the LOCKEDBY relation is gone as well as the flag.
            Assert.Null(objAssetDoc.SelectSingleNode("*/DIGITALASSET/DIGITALASSET_LOCKEDBY"));
        }

        [Fact]
        public void AnAssetMarkedForDeleteGoesToTheRecycleBinAndIsRestored()
        {
            string strAssetID = m_World.NewAsset("recycle.txt");
            string strList = DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strAssetID);

            // The asset is only flagged as deleted, which is why the restore below can bring it
            // back.
            DAMWorld.Ok(m_World.Service().MarkDigitalAssetForDelete(strList));
            Assert.Equal("1", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID), "*/DIGITALASSET/MARKEDASDELETED"));

            DAMWorld.Ok(m_World.Service().RestoreDigitalAssets(strList));
            Assert.Equal("0", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID), "*/DIGITALASSET/MARKEDASDELETED"));
        }

        [Fact]
        public void DeletingTheLastChildOfAnAssetClearsItsParentsHasChildsAndRestoringItSetsItAgain()
        {
            string strParentXML = m_World.AssetXML("parent.txt");
            // The child is nested by cutting the parent XML's closing tag and closing it again
            // after PARENT_CHILDASSET, so AssetXML must end exactly with "</DIGITALASSET>".
            strParentXML = strParentXML.Substring(0, strParentXML.Length - "</DIGITALASSET>".Length) + "<PARENT_CHILDASSET>" + m_World.AssetXML("child.txt") + "</PARENT_CHILDASSET></DIGITALASSET>";
            DAMWorld.Ok(m_World.Service().CreateDigitalAsset(false, ref strParentXML));
            string strParentID = DAMWorld.Text(strParentXML, "DIGITALASSET/DIGITALASSETID");
            // The child's ID is read through the parent's current revision and its
            // CONTENTREVISION_CHILDASSET relation, since creation hands back only the parent's ID.
            string strChildID = EngineData.Text(EngineData.Find("CONTENTREVISION", "CONTENTREVISIONID", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strParentID, "DIGITALASSET_CURRENTREVISION"),
                "*/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID"), "CONTENTREVISION_CHILDASSET"), "*/CONTENTREVISION/CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");
            // A second revision of the parent, now its current one, that lists the child as well
            string strFile = Path.Combine(Path.GetTempPath(), m_World.Name + "-parent2.txt");
            File.WriteAllText(strFile, "The second parent");
            // PARENTID='TRUE' ties the revision to the parent asset; the revision lists the same
            // child, so the child is referenced by both revisions.
            string strRevisionXML = "<CONTENTREVISION><DIGITALASSET_CONTENTREVISION TYPE='RELATION' PARENTID='TRUE'>" + strParentID + "</DIGITALASSET_CONTENTREVISION><CONTENTREVISION_CHILDASSET TYPE='RELATION'>" +
                strChildID + "</CONTENTREVISION_CHILDASSET><CONTENTREVISION_RENDITION TYPE='RELATION'>" + DAMWorld.RenditionXML("Original", "parent.txt", strFile) + "</CONTENTREVISION_RENDITION></CONTENTREVISION>";
            DAMWorld.Ok(m_World.Service().CreateContentRevision(ref strRevisionXML));
            string strList = DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strChildID);

            // Although two revisions list it, deleting the only child sets the parent's HASCHILDS
            // to 0.
            DAMWorld.Ok(m_World.Service().MarkDigitalAssetForDelete(strList));
            Assert.Equal("0", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strParentID), "*/DIGITALASSET/HASCHILDS"));

            // Restoring the child sets HASCHILDS back to 1.
            DAMWorld.Ok(m_World.Service().RestoreDigitalAssets(strList));
            Assert.Equal("1", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strParentID), "*/DIGITALASSET/HASCHILDS"));
        }

        [Fact]
        public void MarkDigitalAssetAsExpiredMarksTheAssetExpiredByTheUser()
        {
            string strAssetID = m_World.NewAsset("expire.txt");

            // The asset's ID and the reason go in an ENTITYCOLLECTION.
            DAMWorld.Ok(m_World.Service().MarkDigitalAssetAsExpired("<ENTITYCOLLECTION><DIGITALASSET><DIGITALASSETID>" + strAssetID + "</DIGITALASSETID><REASONFORASSETEXPIRED>Old</REASONFORASSETEXPIRED></DIGITALASSET></ENTITYCOLLECTION>"));

            XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_EXPIREDBY");
            Assert.Equal("1", EngineData.Text(objAssetDoc, "*/DIGITALASSET/ASSETEXPIRED"));
            Assert.Equal(m_World.Admin.UserID.ToString(), EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_EXPIREDBY/USER/USERID"));
        }

        [Fact]
        public void LinkAssetsLinksTheAssetsAsPeers()
        {
            string strFirstID = m_World.NewAsset("link-a.txt");
            string strSecondID = m_World.NewAsset("link-b.txt");

            // The second asset is given as a one-ID list inside LINKASSET of type PEERTOPEER; only
            // the link from the first asset is checked.
            DAMWorld.Ok(m_World.Service().LinkAssets("<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>" + strFirstID + "</DIGITALASSETID><LINKASSET TYPE='PEERTOPEER'>" +
                DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strSecondID) + "</LINKASSET></DIGITALASSET></DIGITALASSETCOLLECTION>"));

            Assert.Equal(strSecondID, EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strFirstID, "DIGITALASSET_LINKASSET"), "*/DIGITALASSET/DIGITALASSET_LINKASSET/DIGITALASSET/DIGITALASSETID"));
        }

        [Fact]
        public void MoveDigitalAssetIsRefusedWithoutTheCreateRightOnTheTarget()
        {
            string strAssetID = m_World.NewAsset("move.txt");
            XmlDocument objErrorDoc = new XmlDocument();

            // A new user who lacks the create right on the world's folder; the service answers
            // with error XML instead of throwing.
            objErrorDoc.LoadXml(m_World.Service(DAMWorld.NewUser()).MoveDigitalAsset(ulong.Parse(m_World.FolderID), DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strAssetID)));

            // //ERRORCODE takes the first error code anywhere in the answer.
            Assert.Equal("DAMENGINE_DIGITALASSET_ACCESSDENIED", EngineData.Text(objErrorDoc, "//ERRORCODE"));
        }

        [Fact]
        public void CreateContentRevisionMakesTheNewRevisionTheCurrentOne()
        {
            string strAssetID = m_World.NewAsset("revision.txt");
            string strFile = Path.Combine(Path.GetTempPath(), m_World.Name + "-revision2.txt");
            File.WriteAllText(strFile, "The second version");
            // The second file becomes the Original rendition of a revision related to the asset
            // through PARENTID='TRUE'.
            string strRevisionXML = "<CONTENTREVISION><DIGITALASSET_CONTENTREVISION TYPE='RELATION' PARENTID='TRUE'>" + strAssetID + "</DIGITALASSET_CONTENTREVISION><CONTENTREVISION_RENDITION TYPE='RELATION'>" +
                DAMWorld.RenditionXML("Original", "revision.txt", strFile) + "</CONTENTREVISION_RENDITION></CONTENTREVISION>";

            // The ref XML comes back with the new revision's ID, compared below with the asset's
            // current revision.
            DAMWorld.Ok(m_World.Service().CreateContentRevision(ref strRevisionXML));

            XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_CURRENTREVISION");
            Assert.Equal(DAMWorld.Text(strRevisionXML, "CONTENTREVISION/CONTENTREVISIONID"), EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID"));
            // The new revision's version number is 2, after the one NewAsset made.
            Assert.Equal("2", EngineData.Text(objAssetDoc, "*/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/VERSIONNUMBER"));
        }

        [Fact]
        public void CreateAssetRenditionAddsAPreviewToTheRevision()
        {
            string strAssetID = m_World.NewAsset("rendition.txt");
            string strRevisionID = EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_CURRENTREVISION"), "*/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID");
            string strFile = Path.Combine(Path.GetTempPath(), m_World.Name + "-preview.txt");
            File.WriteAllText(strFile, "A preview");
            // The closing tag is replaced to add the relation to the current revision; Replace
            // changes every occurrence, so the rendition XML must contain it once.
            string strRenditionXML = DAMWorld.RenditionXML("Preview", "rendition.txt", strFile).Replace("</ASSETRENDITION>",
                "<CONTENTREVISION_RENDITION TYPE='RELATION' PARENTID='TRUE'>" + strRevisionID + "</CONTENTREVISION_RENDITION></ASSETRENDITION>");

            DAMWorld.Ok(m_World.Service().CreateAssetRendition(ref strRenditionXML));

            // The new rendition becomes the asset's current preview, matched by the ID the ref XML
            // came back with.
            Assert.Equal(DAMWorld.Text(strRenditionXML, "ASSETRENDITION/ASSETRENDITIONID"), EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_CURRENTPREVIEWRENDITION"),
                "*/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION/ASSETRENDITIONID"));
        }

        [Fact]
        public void UpdateAssetRenditionStoresTheAttributesTheAssetProcessorRead()
        {
            string strAssetID = m_World.NewAsset("attributes.txt");
            string strRenditionID = EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID, "DIGITALASSET_CURRENTORIGINALRENDITION"),
                "*/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/ASSETRENDITIONID");

            // ISFILEUPDATED='False' sends attribute values only; the check reads WIDTH back.
            DAMWorld.Ok(m_World.Service().UpdateAssetRendition("<ASSETRENDITION ISFILEUPDATED='False'><ASSETRENDITIONID>" + strRenditionID + "</ASSETRENDITIONID><NAME>attributes.txt</NAME>" +
                "<RENDITIONTYPE>Original</RENDITIONTYPE><FILEFORMAT>TXT</FILEFORMAT><FILESIZE>24</FILESIZE><DPI>72</DPI><WIDTH>40</WIDTH><HEIGHT>20</HEIGHT><DEPTH>24</DEPTH></ASSETRENDITION>"));

            Assert.Equal("40", EngineData.Text(EngineData.Find("ASSETRENDITION", "ASSETRENDITIONID", strRenditionID), "*/ASSETRENDITION/WIDTH"));
        }

        [Fact]
        public void DynmaicRenderingWithProcessingRulesRendersTheFileIntoTheDynamicPreviews()
        {
            // A blank 40 by 20 PNG in the temp folder serves as the source file.
            string strSource = Path.Combine(Path.GetTempPath(), m_World.Name + "-artwork.png");
            string strRendered = null;
            using (System.Drawing.Bitmap objSource = new System.Drawing.Bitmap(40, 20))
            {
                objSource.Save(strSource, System.Drawing.Imaging.ImageFormat.Png);
            }

            // The source is rendered to JPG through one crop action; the path of the rendered file
            // comes back in strRendered.
            DAMWorld.Ok(m_World.Service().DynmaicRenderingWithProcessingRules(strSource, 0, 0, 0, "JPG", "<ACTIONLIST><ACTION SEQUENCENUMBER='1' NAME='crop' ARGUMENT='10x5+0+0'/></ACTIONLIST>",
                false, "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>", out strRendered));

            // The path must start with the dynamic previews folder exactly as the engine composes
            // it, backslashes included, and the file must exist there.
            Assert.StartsWith("/var/lib/welbeza/DAM\\Dynamic Previews\\", strRendered);
            Assert.True(File.Exists(strRendered));
        }
    }
}
