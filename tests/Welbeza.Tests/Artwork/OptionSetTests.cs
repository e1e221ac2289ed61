/*
 * Exercises the option set facades in the order their data depends on: a collection must exist
 * before a set can point to it, and a set before a set element. Two empty collections are made
 * under an HTML format's element group, then renamed and reordered by update. Reading them back
 * checks that SETCOLLECTIONORDER, not creation order, decides the listing. A set and a set element
 * bound to a text element follow and are read back, and both collections are deleted in one call.
 */
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class OptionSetTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// Two option set collections are made for an element group and ordered (they come back in their order), a set
        /// in the first (which gets the next set order) and a set element for a text element; each is read back, and the
        /// collections are deleted.
        /// </summary>
        [Fact]
        public void AnOptionSetIsBuiltReadAndDeleted()
        {
            string strPageID, strGroupID, strFieldsXML = null, strTextElementsXML, strSetElementXML, strSetsXML;
            string strFormatID = m_World.NewHTMLFormat("Menu", out strPageID, out strGroupID);
            SetCollectionFacade objCollections = m_World.Facade(new SetCollectionFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            SetFacade objSets = m_World.Facade(new SetFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            SetElementFacade objSetElements = m_World.Facade(new SetElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));

            ArtworkWorld.Ok(m_World.Facade(new TextElementFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English")).GetAllTextElements(strGroupID, ref strFieldsXML, out strTextElementsXML));
            // An empty SETCOLLECTION is enough to create one; the new SETCOLLECTIONID comes back
            // through the ref argument.
            string strCollectionXML = "<SETCOLLECTION></SETCOLLECTION>";
            ArtworkWorld.Ok(objCollections.CreateSetCollection(strGroupID, "ELEMENTGROUP_SETCOLLECTION", ref strCollectionXML));
            string strCollectionID = ArtworkWorld.Text(strCollectionXML, "SETCOLLECTION/SETCOLLECTIONID");
            string strSecondXML = "<SETCOLLECTION></SETCOLLECTION>";
            ArtworkWorld.Ok(objCollections.CreateSetCollection(strGroupID, "ELEMENTGROUP_SETCOLLECTION", ref strSecondXML));
            string strSecondID = ArtworkWorld.Text(strSecondXML, "SETCOLLECTION/SETCOLLECTIONID");
            // The first-made collection gets order 2 and the second order 1, so a listing in
            // creation order would fail the asserts that follow.
            strCollectionXML = "<SETCOLLECTION><SETCOLLECTIONID>" + strCollectionID + "</SETCOLLECTIONID><SETCOLLECTIONNAME>Sizes</SETCOLLECTIONNAME><SETCOLLECTIONORDER>2</SETCOLLECTIONORDER></SETCOLLECTION>";
            ArtworkWorld.Ok(objCollections.UpdateSetCollection(ref strCollectionXML));
            strSecondXML = "<SETCOLLECTION><SETCOLLECTIONID>" + strSecondID + "</SETCOLLECTIONID><SETCOLLECTIONNAME>Colours</SETCOLLECTIONNAME><SETCOLLECTIONORDER>1</SETCOLLECTIONORDER></SETCOLLECTION>";
            ArtworkWorld.Ok(objCollections.UpdateSetCollection(ref strSecondXML));
            ArtworkWorld.Ok(objCollections.GetSetCollections("ELEMENTGROUPID", strGroupID, "ELEMENTGROUP_SETCOLLECTION", null, null, out strCollectionXML));
            // XPath positions start at 1, so SETCOLLECTION[1] is the collection with the lowest
            // order, here the second one made.
            Assert.Equal(strSecondID, ArtworkWorld.Text(strCollectionXML, "*/SETCOLLECTION[1]/SETCOLLECTIONID"));
            Assert.Equal(strCollectionID, ArtworkWorld.Text(strCollectionXML, "*/SETCOLLECTION[2]/SETCOLLECTIONID"));
            // The set names only its collection and gives no SETORDER, so the order read back
            // later is the one the facade assigns.
            string strSetXML = "<SET><SETCOLLECTION_SET TYPE='RELATION'>" + strCollectionID + "</SETCOLLECTION_SET></SET>";
            ArtworkWorld.Ok(objSets.CreateSet(null, null, ref strSetXML));
            string strSetID = ArtworkWorld.Text(strSetXML, "SET/SETID");
            // The // path takes the first TEXTELEMENTID anywhere in the group's text elements.
            strSetElementXML = "<SETELEMENT><SETELEMENTORDER>1</SETELEMENTORDER><SET_SETELEMENT TYPE='RELATION'>" + strSetID + "</SET_SETELEMENT><SETELEMENT_TEXTELEMENT TYPE='RELATION'>" +
                ArtworkWorld.Text(strTextElementsXML, "//TEXTELEMENTID") + "</SETELEMENT_TEXTELEMENT></SETELEMENT>";
            ArtworkWorld.Ok(objSetElements.CreateSetElement(ref strSetElementXML));
            string strSetElementID = ArtworkWorld.Text(strSetElementXML, "SETELEMENT/SETELEMENTID");

            ArtworkWorld.Ok(objSetElements.GetSetElement(strSetElementID, null, out strSetElementXML));
            Assert.Equal(strSetElementID, ArtworkWorld.Text(strSetElementXML, "SETELEMENTCOLLECTION/SETELEMENT/SETELEMENTID"));
            ArtworkWorld.Ok(objSets.GetSets("SETCOLLECTIONID", strCollectionID, "SETCOLLECTION_SET", null, null, out strSetsXML));
            // As the collection's first set, created without an order, it reads back with SETORDER
            // 1.
            Assert.Equal("1", ArtworkWorld.Text(strSetsXML, "SETCOLLECTION/SET/SETORDER"));
            // The ids are joined with a comma, so one call deletes both collections under the same
            // group relation.
            ArtworkWorld.Ok(objCollections.DeleteSetCollections(strCollectionID + "," + strSecondID, "ELEMENTGROUPID", strGroupID, "ELEMENTGROUP_SETCOLLECTION"));
        }
    }
}
