/*
 * Each test makes fresh assets in m_World's folder, with Guid-based names where a name must be
 * unique, and calls ALDAMWS through m_World.Service(). It then reads the stored objects back with
 * EngineData.Find to check the relations the call wrote, instead of trusting the service's answer
 * alone. DAMWorld.Ok wraps each service result that is expected to succeed.
 */
using System;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// Collections, the cart, the recycle bin and the search of the DAM engine (013), through ALDAMWS in process.
    /// </summary>
    public class CollectionSearchTests
    {
        private readonly DAMWorld m_World = DAMWorld.Get;

        [Fact]
        public void ACollectionIsCreatedInTheFolderAndTakesAssets()
        {
            string strAssetID = m_World.NewAsset("collected.txt");
            // The collection is created already tied to the folder through SECTION_COLLECTION,
            // with PARENTID='TRUE' marking the folder as its parent.
            string strCollectionXML = "<COLLECTION><NAME>Collection" + Guid.NewGuid().ToString("N") + "</NAME><MARKEDASDELETED>0</MARKEDASDELETED><SECTION_COLLECTION TYPE='RELATION' PARENTID='TRUE'>" +
                m_World.FolderID + "</SECTION_COLLECTION></COLLECTION>";

            DAMWorld.Ok(m_World.Service().CreateCollection(ref strCollectionXML));
            string strCollectionID = DAMWorld.Text(strCollectionXML, "COLLECTION/COLLECTIONID");
            // CreateCollection writes the new COLLECTIONID back into the ref XML. That ID is
            // parsed to ulong for AddToCollection, whose asset list IDList builds.
            DAMWorld.Ok(m_World.Service().AddToCollection(ulong.Parse(strCollectionID), DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strAssetID)));

            // Both directions are checked: the collection lists the asset, and the folder lists
            // the collection. The second XPath climbs from the matching COLLECTION up to the
            // folder's SECTIONID.
            XmlDocument objCollectionDoc = EngineData.Find("COLLECTION", "COLLECTIONID", strCollectionID, "COLLECTION_DIGITALASSETS");
            Assert.Equal(strAssetID, EngineData.Text(objCollectionDoc, "*/COLLECTION/COLLECTION_DIGITALASSETS/DIGITALASSET/DIGITALASSETID"));
            Assert.Equal(m_World.FolderID, EngineData.Text(EngineData.Find("SECTION", "SECTIONID", m_World.FolderID, "SECTION_COLLECTION"),
                "*/SECTION/SECTION_COLLECTION/COLLECTION[COLLECTIONID='" + strCollectionID + "']/../../SECTIONID"));
        }

        [Fact]
        public void ExecuteSearchFindsTheAssetsOfTheFolderByName()
        {
            // A unique name makes the NAME filter match this asset alone, so exactly one result is
            // expected.
            string strName = "found-" + Guid.NewGuid().ToString("N") + ".txt";
            string strAssetID = m_World.NewAsset(strName);
            string strResultXML = null;

            DAMWorld.Ok(m_World.Service().ExecuteSearch("<SEARCH><TARGETOBJECT>SECTION</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><TARGETENTITY><FILTERLIST><FILTER>" +
                "<EXPRESSION>SECTIONID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + m_World.FolderID + "</EXPRESSIONVALUE></FILTER></FILTERLIST>" +
                "<RELATIONSHIP NAME='SECTION_DIGITALASSET'><FILTERLIST><FILTER><EXPRESSION>NAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + strName +
                "</EXPRESSIONVALUE></FILTER></FILTERLIST></RELATIONSHIP></TARGETENTITY></SEARCH>",
                "<SEARCHCONFIGURATION><QUERYTYPE>GETHIERARCHICALDATA</QUERYTYPE><REMOVEDUPLICATENODES>TRUE</REMOVEDUPLICATENODES></SEARCHCONFIGURATION>", ref strResultXML));

            XmlDocument objResultDoc = new XmlDocument();
            objResultDoc.LoadXml(strResultXML);
            Assert.Equal(1, objResultDoc.SelectNodes("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET").Count);
            Assert.Equal(strAssetID, EngineData.Text(objResultDoc, "SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID"));
        }

        [Fact]
        public void ASearchThatFailsAnswersItsErrorAndLogsItInTheTenantsExceptionLog()
        {
            string strResultXML = null;
            XmlDocument objErrorDoc = new XmlDocument();

            // The configuration is not well-formed XML, so the search fails, and the call's return
            // value is an error collection instead of a result.
            objErrorDoc.LoadXml(m_World.Service().ExecuteSearch("<SEARCH><TARGETOBJECT>SECTION</TARGETOBJECT></SEARCH>", "<SEARCHCONFIGURATION>", ref strResultXML));

            Assert.Equal("DAMENGINE_DAMSEARCH_DOSEARCH_EXCEPTION", EngineData.Text(objErrorDoc, "ERRORCOLLECTION/ERROR/ERRORCODE"));
            // The logged row is found by the exception's message, which shows the same error code
            // reached the tenant's EXCEPTIONLOG.
            Assert.Equal("DAMENGINE_DAMSEARCH_DOSEARCH_EXCEPTION", ALErrorCommonTests.ExceptionLogRow(EngineData.Text(objErrorDoc, "ERRORCOLLECTION/ERROR/EXCEPTION/MESSAGE"))[0]);
        }

        [Fact]
        public void ClearFromCartTakesTheAssetOutOfTheUsersCart()
        {
            string strAssetID = m_World.NewAsset("carted.txt");
            string strLogin = "cart-" + Guid.NewGuid().ToString("N");
            // A new user whose cart holds the asset both as content and as marked for link;
            // logging in as that user makes ClearFromCart act on this cart.
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><USER_CART TYPE='RELATION'><CART><MARKEDASDELETED>0</MARKEDASDELETED><CART_DIGITALASSET TYPE='RELATION'>" +
                strAssetID + "</CART_DIGITALASSET><CART_ASSETMARKEDFORLINK TYPE='RELATION'>" + strAssetID + "</CART_ASSETMARKEDFORLINK></CART></USER_CART></USER>");
            ALServiceHeader objUser = DAMWorld.Login(strLogin);

            DAMWorld.Ok(m_World.Service(objUser).ClearFromCart("<CARTCONTENT><CART_DIGITALASSET><DIGITALASSET><DIGITALASSETID>" + strAssetID + "</DIGITALASSETID></DIGITALASSET></CART_DIGITALASSET></CARTCONTENT>"));

            // The cart is reached through the user's USER_CART. After clearing, both relations are
            // empty, although the request named only CART_DIGITALASSET.
            XmlDocument objUserDoc = EngineData.Find("USER", "USERID", objUser.UserID.ToString(), "USER_CART");
            XmlDocument objCartDoc = EngineData.Find("CART", "CARTID", EngineData.Text(objUserDoc, "*/USER/USER_CART/CART/CARTID"), "CART_ASSETMARKEDFORLINK");
            Assert.Null(objCartDoc.SelectSingleNode("*/CART/CART_ASSETMARKEDFORLINK"));
            Assert.Null(EngineData.Find("CART", "CARTID", EngineData.Text(objUserDoc, "*/USER/USER_CART/CART/CARTID"), "CART_DIGITALASSET").SelectSingleNode("*/CART/CART_DIGITALASSET"));
        }

        [Fact]
        public void MarkForPermanentDeleteDeletesTheAssetsOfTheRecycleBinForGoodAndLeavesAnAssetNotInIt()
        {
            string strAssetID = m_World.NewAsset("purged.txt");
            // A stale selection: an asset that is not (or no longer) in the recycle bin
            string strLiveID = m_World.NewAsset("live.txt");
            // Only the first asset goes to the recycle bin.
            DAMWorld.Ok(m_World.Service().MarkDigitalAssetForDelete(DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strAssetID)));

            // Both IDs travel comma-separated in one DIGITALASSETID element.
            DAMWorld.Ok(m_World.Service().MarkForPermanentDelete("<RECYCLEBIN><DIGITALASSETIDCOLLECTION><DIGITALASSETID>" + strAssetID + "," + strLiveID +
                "</DIGITALASSETID></DIGITALASSETIDCOLLECTION></RECYCLEBIN>"));

            // The binned asset ends at MARKEDASDELETED 2, while the live asset keeps 0 and is left
            // as it was.
            Assert.Equal("2", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID), "*/DIGITALASSET/MARKEDASDELETED"));
            Assert.Equal("0", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strLiveID), "*/DIGITALASSET/MARKEDASDELETED"));
        }
    }
}
