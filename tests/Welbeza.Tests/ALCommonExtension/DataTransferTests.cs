/*
 * Runs a data transfer end to end against the shared ALServices host. The test creates a user and
 * a DATATRANSFERCONFIG whose source is a search for users and whose destination layout builds one
 * digital asset from the user's login name and id. It then checks the XML laid out by both
 * GetTransferredDataXML and GetNLevelTransferredDataXML. The steps run in a fixed order: set the
 * configuration name, check the configuration exists, add the source filter, then run each
 * transfer.
 */
using System;
using System.Xml;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 004 DataTransfer against the ALServices host (ALInfrastructureWS, ALSearchWS), as 020's process manager calls it,
    /// with a DATATRANSFERCONFIG of the test's own prepared by Installation/SampleTenant/XSLT/PrepareDTConfiguration.xslt.
    /// </summary>
    [Collection("ALServices")]
    public class DataTransferTests
    {
        [Fact]
        public void TheDataOfTheSourceObjectIsLaidOutAsTheConfigurationSays()
        {
            // The name is unique to each run, so the user's login name and the configuration name
            // cannot clash with data left by earlier runs, and the filter below matches exactly
            // one user.
            string strName = "DT" + Guid.NewGuid().ToString("N");
            string strTransferredXML = null;
            // The new user's id is read back so that the expected DIGITALASSET_OWNER text can be
            // built from it.
            string strUserID = EngineData.Text(EngineData.Create("<USER><LOGINNAME>" + strName + "</LOGINNAME><FIRSTNAME>Data</FIRSTNAME></USER>"), "USERID");
            // As the expected output shows, the GETPATH with PREFIX yields "Copy of " plus the
            // login name, and the relation's GETPATH attribute is replaced by the user id as
            // element text.
            EngineData.Create("<DATATRANSFERCONFIG><DTCONFIGNAME>" + strName + "</DTCONFIGNAME><CONFIGXML><DATATRANSFERCONFIGURATION NAME='" + strName + "'>" +
                "<SOURCE><SEARCH><TARGETOBJECT>USER</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><ALSEARCHFILTER NAME='SRC_TARGET_FILTER'/></TARGETENTITY></SEARCH></SOURCE>" +
                "<DESTINATION><LAYOUT><DIGITALASSETCOLLECTION><DIGITALASSET><NAME><ALDATAPLACEHOLDER><GETPATH PREFIX='Copy of '>USERCOLLECTION/USER/LOGINNAME</GETPATH>" +
                "</ALDATAPLACEHOLDER></NAME><DIGITALASSET_OWNER TYPE='relation' GETPATH='USERCOLLECTION/USER/USERID'/></DIGITALASSET></DIGITALASSETCOLLECTION></LAYOUT></DESTINATION>" +
                "</DATATRANSFERCONFIGURATION></CONFIGXML></DATATRANSFERCONFIG>");
            DataTransfer objTransfer = new DataTransfer("0", "0", EngineData.Tenant, "English", "Workflow");
            objTransfer.ConfigurationName = strName;

            Assert.True(objTransfer.IsConfigurationExist());
            // The filter's name matches the ALSEARCHFILTER NAME in the configuration's source
            // search, and its list limits the search to the login name created above.
            objTransfer.AddSourceFilter("SRC_TARGET_FILTER", "<FILTERLIST><FILTER><EXPRESSION>LOGINNAME</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + strName + "</EXPRESSIONVALUE></FILTER></FILTERLIST>");
            // A null answer is the success case asserted here, and the laid-out XML comes back
            // through the out argument.
            Assert.Null(objTransfer.GetTransferredDataXML("CREATE", out strTransferredXML));
            Assert.Equal("<DIGITALASSETCOLLECTION><DIGITALASSET><NAME>Copy of " + strName + "</NAME><DIGITALASSET_OWNER TYPE=\"relation\">" + strUserID +
                "</DIGITALASSET_OWNER></DIGITALASSET></DIGITALASSETCOLLECTION>", strTransferredXML);
            // Each object of the source, laid out on its own
            Assert.Null(objTransfer.GetNLevelTransferredDataXML(out strTransferredXML));
            // With a single source user, the laid-out result is the same as the one from
            // GetTransferredDataXML.
            Assert.Equal("<DIGITALASSETCOLLECTION><DIGITALASSET><NAME>Copy of " + strName + "</NAME><DIGITALASSET_OWNER TYPE=\"relation\">" + strUserID +
                "</DIGITALASSET_OWNER></DIGITALASSET></DIGITALASSETCOLLECTION>", strTransferredXML);
        }
    }
}
