/*
 * Drives DAM copy and move jobs end to end. Each test builds folders and assets through DAMWorld,
 * then asks the DAM service (or a Section, for a cart) to write a catalog job. Run finds the
 * released CATALOGJOB aimed at the test's target folder and sends a COPY_MOVE request for it on a
 * private queue. A QueueDispatcher with a CopyMoveProcessor then handles the next message, and Run
 * reads the job's status back. The helpers SubFolders, SubFolder, AssetFiles and CartAsset read
 * the resulting tree, stored file contents and cart relations out of EngineData. Names carry GUID
 * suffixes so each test's folders stay apart in the shared world.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.WindowsService.QueueHost;
using Welbeza.Tests.DAM;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// The queue host's CopyMoveProcessor fed the COPY_MOVE request of a DAM copy or move job (ALDAMWS Copy, MoveSection
    /// or MoveDigitalAsset, in process) by the dispatcher: the request Section sends to the media queue (read there by
    /// FolderJobTests), sent on a queue of its own. The processor records the job's JOBDETAILS rows (the folder and what is
    /// below it) before it runs the job.
    /// </summary>
    [Collection("ALServices")]
    public class CopyMoveProcessorTests
    {
        /// <summary>
        /// Each test takes its admin login, root folder (FolderID) and service proxy from this
        /// world.
        /// </summary>
        private readonly DAMWorld m_World = DAMWorld.Get;

        /// <summary>
        /// Runs the released catalog job into TargetID (written by ALDAMWS Copy, MoveSection or MoveDigitalAsset) through
        /// the queue host, sent as its TYPEOFJOB; answers the job's status.
        /// </summary>
        private string Run(string TargetID)
        {
            // The job is chosen by an XPath over every released CATALOGJOB whose JOBXML names
            // TargetID as TARGETSECTIONID. Each test makes a fresh target folder, so the match is
            // the job the preceding service call wrote. If nothing matches, SelectSingleNode
            // returns null and the next line throws.
            XmlNode objJob = EngineData.Find("CATALOGJOB", "STATUS", "Released").SelectSingleNode("*/CATALOGJOB[JOBXML/*/TARGETSECTIONID='" + TargetID + "']");
            string strJobID = objJob.SelectSingleNode("CATALOGJOBID").InnerText;
            string strQueue = @".\private$\test_copymove";
            // Emptying the queue first means ProcessNext below takes this request and not one left
            // over from an earlier run.
            new MSMQWrapper(strQueue, QueueAccessMode.ReadMessage).EmptyQueue();
            // The test treats a null answer from SendMessage as a successful send. JOBTYPE is
            // copied from the job's own TYPEOFJOB, so the processor handles whichever copy or move
            // kind the service recorded.
            Assert.Null(new MSMQWrapper(strQueue, QueueAccessMode.SendMessage).SendMessage("COPY_MOVE", "<REQUEST><INPUTXML><INPUT><USERID>" + m_World.Admin.UserID + "</USERID><SESSIONID>" +
                m_World.Admin.SessionID + "</SESSIONID><TENANTNAME>SampleTenant</TENANTNAME><LANGUAGE>English</LANGUAGE><CATALOGJOBID>" + strJobID + "</CATALOGJOBID><JOBTYPE>" +
                objJob.SelectSingleNode("TYPEOFJOB").InnerText + "</JOBTYPE></INPUT></INPUTXML></REQUEST>"));
            // ProcessNext must answer true within 30 seconds. The job's status is read only after
            // this call returns.
            Assert.True(new QueueDispatcher(strQueue, new CopyMoveProcessor()).ProcessNext(TimeSpan.FromSeconds(30)));
            // The job row is read back by its id. The tests expect its STATUS to be "Done".
            return EngineData.Text(EngineData.Find("CATALOGJOB", "CATALOGJOBID", strJobID), "*/CATALOGJOB/STATUS");
        }

        /// <summary>
        /// Copies the folder FolderID (and what InputXML adds) into TargetID; answers the job's status.
        /// </summary>
        private string Copy(string FolderID, string TargetID, string InputXML = "")
        {
            // The folder id is wrapped as a SECTIONCOLLECTION inside INPUTXML. InputXML is
            // appended verbatim, so a caller can add DIGITALASSETCOLLECTION or COLLECTIONLIST
            // lists to the same request. DAMWorld.Ok checks the service's answer before the job is
            // run.
            DAMWorld.Ok(m_World.Service().Copy(ulong.Parse(TargetID), null, "<INPUTXML>" + DAMWorld.IDList("SECTIONCOLLECTION", "SECTION", FolderID) + InputXML + "</INPUTXML>"));
            return Run(TargetID);
        }

        private static XmlNodeList SubFolders(string FolderID)
        {
            // Follows the SECTION_SUBSECTION relation one level down and answers the NAME nodes of
            // the direct subfolders only. The list is empty when there are none.
            return EngineData.Find("SECTION", "SECTIONID", FolderID, "SECTION_SUBSECTION").SelectNodes("*/SECTION/SECTION_SUBSECTION/SECTION/NAME");
        }

        /// <summary>
        /// The id of the subfolder Name of FolderID.
        /// </summary>
        private static string SubFolder(string FolderID, string Name)
        {
            // The subfolder is matched by NAME under one parent, so calls can be nested to walk a
            // path. For example, SubFolder(SubFolder(target, name), "Inner") reaches
            // target/name/Inner.
            return EngineData.Text(EngineData.Find("SECTION", "SECTIONID", FolderID, "SECTION_SUBSECTION"), "*/SECTION/SECTION_SUBSECTION/SECTION[NAME='" + Name + "']/SECTIONID");
        }

        /// <summary>
        /// The name of each asset of FolderID with the text of its original rendition's stored file, which the object
        /// manager hands out as the store keeps it: the folder in PATH, the file's name in FILEID.
        /// </summary>
        private static string[] AssetFiles(string FolderID)
        {
            // For each asset related to the folder, the asset is fetched again with its current
            // original rendition. The text "NAME: content" is built from the file at PATH + "/" +
            // FILEID. Sorting the results makes comparisons independent of the order the store
            // lists assets. For example, a folder holding one.txt and two.txt answers those two
            // entries in that order.
            XmlDocument objFolder = EngineData.Find("SECTION", "SECTIONID", FolderID, "SECTION_DIGITALASSET");
            return objFolder.SelectNodes("*/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID").Cast<XmlNode>().Select(objID =>
            {
                XmlNode objAsset = EngineData.Find("DIGITALASSET", "DIGITALASSETID", objID.InnerText, "DIGITALASSET_CURRENTORIGINALRENDITION").SelectSingleNode("*/DIGITALASSET");
                XmlNode objFile = objAsset.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/FILESYSTEM/FILE");
                return objAsset.SelectSingleNode("NAME").InnerText + ": " + File.ReadAllText(objFile.SelectSingleNode("PATH").InnerText + "/" + objFile.SelectSingleNode("FILEID").InnerText);
            }).OrderBy(strFile => strFile).ToArray();
        }

        /// <summary>
        /// A new user whose cart holds the asset AssetID.
        /// </summary>
        private static ALServiceHeader CartOwner(string AssetID)
        {
            // The GUID in the login makes every call create a distinct user. The user row is
            // created with a cart that already relates to AssetID, and the login then yields a
            // header carrying that user's session.
            string strLogin = "cart-" + Guid.NewGuid().ToString("N");
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><USER_CART TYPE='RELATION'><CART><MARKEDASDELETED>0</MARKEDASDELETED><CART_DIGITALASSET TYPE='RELATION'>" +
                AssetID + "</CART_DIGITALASSET></CART></USER_CART></USER>");
            return DAMWorld.Login(strLogin);
        }

        private static XmlNode CartAsset(ALServiceHeader User)
        {
            // The cart id is found through USER_CART, then the cart's DIGITALASSETID node is read.
            // The answer is null when the cart holds no asset, which the cart test checks for the
            // mover.
            string strCartID = EngineData.Text(EngineData.Find("USER", "USERID", User.UserID.ToString(), "USER_CART"), "*/USER/USER_CART/CART/CARTID");
            return EngineData.Find("CART", "CARTID", strCartID, "CART_DIGITALASSET").SelectSingleNode("*/CART/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID");
        }

        /// <summary>
        /// Builds source/Inner/Innermost with two assets at the top and one in Inner, then copies
        /// source into a fresh target folder.
        /// </summary>
        [Fact]
        public void ACopyJobCopiesTheFolderIntoTheTarget()
        {
            string strName = "Copied" + Guid.NewGuid().ToString("N");
            string strFolderID = m_World.NewFolder(m_World.FolderID, strName);
            string strInnerID = m_World.NewFolder(strFolderID, "Inner");
            m_World.NewFolder(strInnerID, "Innermost");
            m_World.NewAsset("one.txt", strFolderID);
            m_World.NewAsset("two.txt", strFolderID);
            m_World.NewAsset("inner.txt", strInnerID);
            string strTargetID = m_World.NewFolder(m_World.FolderID, "CopyTo" + Guid.NewGuid().ToString("N"));

            Assert.Equal("Done", Copy(strFolderID, strTargetID));

            // The copy keeps the whole depth: target/name/Inner/Innermost exists.
            Assert.Equal("Innermost", SubFolders(SubFolder(SubFolder(strTargetID, strName), "Inner"))[0].InnerText);
            // The source folder is still under the root, which shows this was a copy and not a
            // move.
            Assert.Equal(strName, SubFolders(m_World.FolderID).Cast<XmlNode>().Single(objName => objName.InnerText == strName).InnerText);
            Assert.Equal(new[] { "one.txt: The content of one.txt", "two.txt: The content of two.txt" }, AssetFiles(SubFolder(strTargetID, strName)));
            Assert.Equal(new[] { "inner.txt: The content of inner.txt" }, AssetFiles(SubFolder(SubFolder(strTargetID, strName), "Inner")));
            // The copied assets' stored files hold the same text as the originals.
            Assert.Equal(AssetFiles(strFolderID), AssetFiles(SubFolder(strTargetID, strName)));
        }

        [Fact]
        public void ACopyJobOfAFolderALooseAssetAndACollectionCopiesEveryAsset()
        {
            string strName = "Mixed" + Guid.NewGuid().ToString("N");
            string strFolderID = m_World.NewFolder(m_World.FolderID, strName);
            m_World.NewAsset("outer.txt", strFolderID);
            m_World.NewAsset("inner.txt", m_World.NewFolder(strFolderID, "Inner"));
            // The collection takes the folder's name and is related to the root folder, not to the
            // folder being copied.
            string strCollectionXML = "<COLLECTION><NAME>" + strName + "</NAME><MARKEDASDELETED>0</MARKEDASDELETED><SECTION_COLLECTION TYPE='RELATION' PARENTID='TRUE'>" + m_World.FolderID +
                "</SECTION_COLLECTION></COLLECTION>";
            // CreateCollection fills the new COLLECTIONID into the XML passed by ref. That id is
            // read back when the copy request is built.
            DAMWorld.Ok(m_World.Service().CreateCollection(ref strCollectionXML));
            string strTargetID = m_World.NewFolder(m_World.FolderID, "CopyTo" + Guid.NewGuid().ToString("N"));

            Assert.Equal("Done", Copy(strFolderID, strTargetID, DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", m_World.NewAsset("loose.txt")) +
                DAMWorld.IDList("COLLECTIONLIST", "COLLECTION", DAMWorld.Text(strCollectionXML, "COLLECTION/COLLECTIONID"))));

            // The loose asset lands directly in the target, while the folder's assets stay inside
            // its copied subtree.
            Assert.Equal(new[] { "loose.txt: The content of loose.txt" }, AssetFiles(strTargetID));
            // The collection is related to the target and keeps its name.
            Assert.Equal(strName, EngineData.Text(EngineData.Find("SECTION", "SECTIONID", strTargetID, "SECTION_COLLECTION"), "*/SECTION/SECTION_COLLECTION/COLLECTION/NAME"));
            Assert.Equal(new[] { "outer.txt: The content of outer.txt" }, AssetFiles(SubFolder(strTargetID, strName)));
            Assert.Equal(new[] { "inner.txt: The content of inner.txt" }, AssetFiles(SubFolder(SubFolder(strTargetID, strName), "Inner")));
        }

        [Fact]
        public void MoveSectionMovesTheFolderIntoTheTargetAndRefusesAUserWithoutTheCreateRight()
        {
            string strName = "Moved" + Guid.NewGuid().ToString("N");
            string strFolderID = m_World.NewFolder(m_World.FolderID, strName);
            m_World.NewAsset("moved.txt", m_World.NewFolder(strFolderID, "Inner"));
            string strTargetID = m_World.NewFolder(m_World.FolderID, "MoveTo" + Guid.NewGuid().ToString("N"));
            XmlDocument objErrorDoc = new XmlDocument();

            // A fresh user without the create right is refused with
            // DAMENGINE_SECTION_ACCESSDENIED. The admin's call is the one that is then run.
            objErrorDoc.LoadXml(m_World.Service(DAMWorld.NewUser()).MoveSection(ulong.Parse(strTargetID), DAMWorld.IDList("SECTIONCOLLECTION", "SECTION", strFolderID)));
            Assert.Equal("DAMENGINE_SECTION_ACCESSDENIED", EngineData.Text(objErrorDoc, "//ERRORCODE"));

            DAMWorld.Ok(m_World.Service().MoveSection(ulong.Parse(strTargetID), DAMWorld.IDList("SECTIONCOLLECTION", "SECTION", strFolderID)));
            Assert.Equal("Done", Run(strTargetID));

            Assert.Equal("Inner", SubFolders(SubFolder(strTargetID, strName))[0].InnerText);
            Assert.Equal("moved.txt", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", SubFolder(SubFolder(strTargetID, strName), "Inner"), "SECTION_DIGITALASSET"), "*/SECTION/SECTION_DIGITALASSET/DIGITALASSET/NAME"));
            // After the move, no folder of that name is left under the root.
            Assert.DoesNotContain(SubFolders(m_World.FolderID).Cast<XmlNode>(), objName => objName.InnerText == strName);
        }

        [Fact]
        public void MoveDigitalAssetMovesTheAssetsIntoTheTarget()
        {
            string strFolderID = m_World.NewFolder(m_World.FolderID, "MoveFrom" + Guid.NewGuid().ToString("N"));
            string strTargetID = m_World.NewFolder(m_World.FolderID, "MoveTo" + Guid.NewGuid().ToString("N"));

            string strSecondID = m_World.NewAsset("second.txt", strFolderID);
            // Before the move, the second asset is put in another user's cart.
            ALServiceHeader objCartOwner = CartOwner(strSecondID);

            DAMWorld.Ok(m_World.Service().MoveDigitalAsset(ulong.Parse(strTargetID), DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", m_World.NewAsset("first.txt", strFolderID),
                strSecondID)));
            Assert.Equal("Done", Run(strTargetID));

            Assert.Equal(new[] { "first.txt: The content of first.txt", "second.txt: The content of second.txt" }, AssetFiles(strTargetID));
            Assert.Empty(AssetFiles(strFolderID));
            // Moving by MoveDigitalAsset leaves that other user's cart still holding the asset.
            Assert.Equal(strSecondID, CartAsset(objCartOwner).InnerText);
        }

        [Fact]
        public void MoveFromCartTakesTheMovedAssetOutOfTheMoversCartOnly()
        {
            string strPolicyXML = DAMWorld.Policy("Open" + Guid.NewGuid().ToString("N"), 100);
            string strFolderID = m_World.NewFolder(m_World.FolderID, "MoveFrom" + Guid.NewGuid().ToString("N"));
            string strTargetID = m_World.NewFolder(m_World.FolderID, "MoveTo" + Guid.NewGuid().ToString("N"));
            // The new policy is created and then applied at section level to both the source and
            // the target folder for the admin.
            DAMWorld.Ok(m_World.Service().CreateSecurityPolicy(ref strPolicyXML));
            foreach (string strID in new[] { strFolderID, strTargetID })
            {
                DAMWorld.Ok(m_World.Service().SetAccessRights(ulong.Parse(strID), m_World.Admin.UserID.ToString(), ulong.Parse(DAMWorld.Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID")),
                    DAM_SecurityPolicyLevel.SECTION));
            }
            string strAssetID = m_World.NewAsset("carted.txt", strFolderID);
            // Two users both hold the same asset in their carts. Only the first one moves it.
            ALServiceHeader objMover = CartOwner(strAssetID);
            ALServiceHeader objOther = CartOwner(strAssetID);
            string strContentsXML = "<CARTCONTENTS>" + DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strAssetID) + "</CARTCONTENTS>";
            bool bPartialMovePossible = false;

            // The Section is built directly for the mover, so MoveFromCart acts on the mover's
            // cart. strContentsXML and bPartialMovePossible are passed by ref.
            DAMWorld.Ok(new Section(objMover.SessionID, objMover.UserID, "English", EngineData.Tenant).MoveFromCart(ulong.Parse(strTargetID), ref strContentsXML, true, ref bPartialMovePossible));
            Assert.Equal("Done", Run(strTargetID));

            Assert.Equal(new[] { "carted.txt: The content of carted.txt" }, AssetFiles(strTargetID));
            // The mover's cart is now empty, while the other user's cart still holds the asset.
            Assert.Null(CartAsset(objMover));
            Assert.Equal(strAssetID, CartAsset(objOther).InnerText);
        }
    }
}
