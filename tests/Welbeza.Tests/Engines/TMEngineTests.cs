/*
 * Reads type metadata through TMEngine and validates facet data against it. The first test follows
 * the ARTWORK entity to its ARTWORKINFO facet, then asks for that facet's fields by the
 * CONTAINSTYPEID it got back. The second runs the static ValidateFacetInformation over a
 * WORKFLOWPROCESS and checks both the returned fault text and the rewritten XML.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines.TMSEngine;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class TMEngineTests
    {
        [Fact]
        public void TheFacetTypesOfAnEntityLeadToTheirDescriptions()
        {
            TMEngine objTMEngine = new TMEngine(1, "English", EngineData.Tenant);
            string strAssociated = null, strType = null;
            XmlDocument objAssociated = new XmlDocument(), objType = new XmlDocument();

            Assert.Null(objTMEngine.GetAssociatedObjectTypes("ENTITY", "ARTWORK", ref strAssociated));
            objAssociated.LoadXml(strAssociated);
            // The facet is picked by relationship name, since the collection may hold other facet
            // types of ARTWORK.
            XmlNode objFacet = objAssociated.SelectSingleNode("FACETCOLLECTION/RELATIONSHIPTYPE[RELATIONSHIPNAME='ARTWORK_ARTWORKINFO']");
            Assert.Equal("ARTWORKINFO", EngineData.Text(objFacet, "CONTAINSTYPENAME"));
            Assert.Equal("ARTWORKINFOID", EngineData.Text(objFacet, "PRIMARYKEY"));

            // The id from the first call feeds the second, so the two results must agree on the
            // type name.
            Assert.Null(objTMEngine.GetTypeInfo("FACET", EngineData.Text(objFacet, "CONTAINSTYPEID"), ref strType));
            objType.LoadXml(strType);
            Assert.Equal("ARTWORKINFO", EngineData.Text(objType, "TYPE/TYPENAME"));
            Assert.NotNull(objType.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[FIELDNAME='CUSTOM_HEIGHT']"));
        }

        [Fact]
        public void ValidateFacetInformationDropsUnknownFieldsAndEmptiesBadNumbers()
        {
            // Three fields probe three cases. PRIORITY is kept as is, PERCENTDONE holds text, and
            // COLOUR is expected to be removed as unknown.
            string strProcess = "<WORKFLOWPROCESS><PROCESSNAME>P</PROCESSNAME><PROCESS_INFORMATION TYPE='RELATION'><WORKFLOWPROCESSINFO>" +
                "<PRIORITY>High</PRIORITY><PERCENTDONE>half</PERCENTDONE><COLOUR>red</COLOUR></WORKFLOWPROCESSINFO></PROCESS_INFORMATION></WORKFLOWPROCESS>";
            XmlDocument objProcess = new XmlDocument();

            // The faults come back as text, and strProcess is rewritten by ref.
            string strFaults = TMEngine.ValidateFacetInformation("WORKFLOWPROCESS", ref strProcess, 1, "English", EngineData.Tenant);
            objProcess.LoadXml(strProcess);

            Assert.Contains("COLOUR", strFaults);
            Assert.Contains("PERCENTDONE", strFaults);
            Assert.Null(objProcess.SelectSingleNode("//WORKFLOWPROCESSINFO/COLOUR"));
            // A bad value is emptied but its element stays, while an unknown field is removed
            // entirely.
            Assert.Equal("", EngineData.Text(objProcess, "//WORKFLOWPROCESSINFO/PERCENTDONE"));
            Assert.Equal("High", EngineData.Text(objProcess, "//WORKFLOWPROCESSINFO/PRIORITY"));
        }
    }
}
