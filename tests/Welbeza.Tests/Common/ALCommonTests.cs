/*
 * Exercises ALCommon's string helpers for XML fragments, its reads of SampleTenant settings,
 * separator conversion, file logging and web service URL building against the installed
 * configuration. Several of these members answer null on success and hand back their result
 * through ref or out arguments, so the tests check both.
 */
using System.IO;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// ALCommon against the installation folder (Installation/, registered as Installed Path)
    /// and its SampleTenant. Run with MONO_IOMAP=all: the paths use '\'.
    /// </summary>
    public class ALCommonTests
    {
        [Fact]
        public void GetInnerValueReadsFirstValueAndWalksAllWithPosition()
        {
            // Without a position, GetInnerValue returns the first match, and null for an absent
            // tag; with iPos it walks the matches in order, giving "1", then "2", then null once
            // none is left.
            string strXml = "<A><ID>1</ID><ID>2</ID></A>";
            int iPos = 0;
            Assert.Equal("1", ALCommon.GetInnerValue(ref strXml, "<ID>", "</ID>"));
            Assert.Null(ALCommon.GetInnerValue(ref strXml, "<NAME>", "</NAME>"));
            Assert.Equal("1", ALCommon.GetInnerValue(ref strXml, "<ID>", "</ID>", ref iPos));
            Assert.Equal("2", ALCommon.GetInnerValue(ref strXml, "<ID>", "</ID>", ref iPos));
            Assert.Null(ALCommon.GetInnerValue(ref strXml, "<ID>", "</ID>", ref iPos));
        }

        [Fact]
        public void InsertBeforePutsFragmentInsideTheElementAndLeavesXmlWithoutTheTag()
        {
            // InsertBefore puts the fragment just before the given closing tag in strXml itself
            // and also returns the result; for a tag that is absent, as </DESIGN> in the second
            // call, the XML comes back unchanged.
            string strXml = "<SEARCH><TARGETOBJECT>USER</TARGETOBJECT></SEARCH>";
            string strFragment = "<SESSIONINFO/>";
            ALCommon.InsertBefore(ref strXml, "</SEARCH>", ref strFragment);
            Assert.Equal("<SEARCH><TARGETOBJECT>USER</TARGETOBJECT><SESSIONINFO/></SEARCH>", strXml);
            Assert.Equal("<SEARCH><TARGETOBJECT>USER</TARGETOBJECT><SESSIONINFO/></SEARCH>",
                ALCommon.InsertBefore(ref strXml, "</DESIGN>", ref strFragment));
        }

        [Fact]
        public void GetTenantSettingReadsTheSampleTenantXml()
        {
            string strValue;
            // A null return means the setting was found and stored in strValue; a missing path
            // answers a non-null error and leaves strValue null.
            Assert.Null(new ALCommon().GetTenantSetting("SampleTenant", "CONFIGURATION/DATABASE/DATABASETYPE", out strValue));
            Assert.Equal("POSTGRESQL", strValue);
            Assert.NotNull(new ALCommon().GetTenantSetting("SampleTenant", "CONFIGURATION/NOSUCHSETTING", out strValue));
            Assert.Null(strValue);
        }

        [Fact]
        public void ConvertSeparatorToDelimiterSeparatorUsesTheTenantSeparator()
        {
            string strOut = null;
            string[] arrParts = null;
            // Null means success: "A,B" comes back joined by "$AL$" and also split into its two
            // parts.
            Assert.Null(new ALCommon().ConvertSeparatorToDelimiterSeparator("A,B", "$AL$", ref strOut, ref arrParts, true, "SampleTenant"));
            Assert.Equal("A$AL$B", strOut);
            Assert.Equal(new[] { "A", "B" }, arrParts);
        }

        [Fact]
        public void WriteLogAppendsToTheModulePageFile()
        {
            // Removing the folder first leaves only this test's two entries in the file read
            // below.
            string strDir = ALCommon.GetInstallationDir() + "SampleTenant\\Logs\\ALCommonTest";
            if (Directory.Exists(strDir))
                Directory.Delete(strDir, true);
            ALCommon.WriteLog("SampleTenant", "ALCommonTest", "Test.cs", "1", "first entry");
            ALCommon.WriteLog("SampleTenant", "ALCommonTest", "Test.cs", "1", "second entry");
            string strText = File.ReadAllText(strDir + "\\Test.cs.txt");
            // The folder is removed before the asserts, so a failing assert leaves nothing behind.
            Directory.Delete(strDir, true);
            Assert.Contains("first entry", strText);
            Assert.Contains("second entry", strText);
        }

        [Fact]
        public void GetWebServiceURLBuildsFromWelbezaXmlAndKeepsWholeUrls()
        {
            // A bare service name is expanded into a full ALServices URL, while a value that is
            // already a URL is returned as given.
            Assert.Equal("http://127.0.0.1:8080/ALServices/ALSearchWS.asmx", ALCommon.GetWebServiceURL("ALSearchWS"));
            Assert.Equal("http://host:1/ALServices/ALMTOMWS.asmx", ALCommon.GetWebServiceURL("http://host:1/ALServices/ALMTOMWS.asmx"));
        }

        [Fact]
        public void ReadRegistryValueGivesNullForAMissingValue()
        {
            Assert.Null(ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "NoSuchValue"));
        }
    }
}
