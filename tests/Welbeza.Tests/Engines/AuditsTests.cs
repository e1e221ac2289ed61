/*
 * Stores audit logs through the Audits engine and reads them back with a hierarchical search, to
 * check which values reach which stored fields. Each test passes its XML by ref and expects a null
 * return for success. It then reloads the rewritten string to pick up the new AUDITLOGID, and
 * fetches the stored row with EngineData.Find.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines.AuditsEngine;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class AuditsTests
    {
        [Fact]
        public void StampAuditStoresTheAuditLogWithItsDetailsForASearchToReadBack()
        {
            // The detail ITEM sits inside ADDITIONAL_INFORMATION. The last check of the test
            // proves that XML nested in that field survives storage and comes back as nodes an
            // XPath can reach.
            string strAudit = "<AUDITLOG><AUDITLOG_USER TYPE=\"RELATION\">7</AUDITLOG_USER><SESSIONID>9</SESSIONID><LOGDESCRIPTION>Empty Recyclebin</LOGDESCRIPTION>" +
                "<AUDITLOG_DAM TYPE=\"RELATION\"><AUDITLOG_DAM><ENTITY_ID>42</ENTITY_ID><ENTITY_NAME>RECYCLEBIN</ENTITY_NAME><ADDITIONAL_INFORMATION><AUDITDETAILS>" +
                "<ITEM Type=\"SECTION\" ID=\"5\" Name=\"Photos\"/></AUDITDETAILS></ADDITIONAL_INFORMATION></AUDITLOG_DAM></AUDITLOG_DAM></AUDITLOG>";
            XmlDocument objStored = new XmlDocument();

            // StampAudit rewrites strAudit through the ref parameter. That is why the string, not
            // the original literal, is loaded next to read the new id.
            Assert.Null(new Audits(7, 9, "English", EngineData.Tenant).StampAudit(ref strAudit, true, "DIGITAL LIBRARY", "EMPTY RECYCLEBIN"));
            objStored.LoadXml(strAudit);
            // Naming the AUDITLOG_DAM relationship makes the search return the related DAM rows
            // too. The ENTITY_ID and ITEM checks below depend on those rows.
            XmlDocument objFound = EngineData.Find("AUDITLOG", "AUDITLOGID", EngineData.Text(objStored, "AUDITLOG/AUDITLOGID"), "AUDITLOG_DAM");

            // ACTIONNAME and APPLICATIONNAME are not in the XML; they come from the last two
            // arguments of the StampAudit call.
            Assert.Equal("EMPTY RECYCLEBIN", EngineData.Text(objFound, "AUDITLOGCOLLECTION/AUDITLOG/ACTIONNAME"));
            Assert.Equal("DIGITAL LIBRARY", EngineData.Text(objFound, "AUDITLOGCOLLECTION/AUDITLOG/APPLICATIONNAME"));
            Assert.Equal("Empty Recyclebin", EngineData.Text(objFound, "AUDITLOGCOLLECTION/AUDITLOG/LOGDESCRIPTION"));
            Assert.Equal("42", EngineData.Text(objFound, "AUDITLOGCOLLECTION/AUDITLOG/AUDITLOG_DAM/AUDITLOG_DAM/ENTITY_ID"));
            Assert.Equal("Photos", objFound.SelectSingleNode("//ADDITIONAL_INFORMATION/AUDITDETAILS/ITEM/@Name").Value);
        }

        [Fact]
        public void StampAuditExGivesEveryEntryTheCommonConfiguration()
        {
            // Only the second AUDITLOG carries its own LOGDESCRIPTION. The first must take its
            // description and session from CONFIGURATION. Together the two entries show that
            // common values fill gaps without overwriting what an entry already holds.
            string strAudits = "<AUDITLOGCOLLECTION><CONFIGURATION><AUDITLOG_USER TYPE=\"RELATION\">7</AUDITLOG_USER><SESSIONID>9</SESSIONID>" +
                "<LOGDESCRIPTION>Asset Expired</LOGDESCRIPTION></CONFIGURATION>" +
                "<AUDITLOG><AUDITLOG_DAM TYPE=\"RELATION\"><AUDITLOG_DAM><ENTITY_ID>1</ENTITY_ID></AUDITLOG_DAM></AUDITLOG_DAM></AUDITLOG>" +
                "<AUDITLOG><LOGDESCRIPTION>Own text</LOGDESCRIPTION></AUDITLOG></AUDITLOGCOLLECTION>";
            XmlDocument objStored = new XmlDocument();

            Assert.Null(new Audits(7, 9, "English", EngineData.Tenant).StampAuditEx(ref strAudits, true, "DIGITAL LIBRARY", "ASSET EXPIRED"));
            objStored.LoadXml(strAudits);
            XmlNodeList objIDs = objStored.SelectNodes("AUDITLOGCOLLECTION/AUDITLOG/AUDITLOGID");

            // One id per AUDITLOG element, read in document order, so objIDs[0] is the entry
            // without its own description.
            Assert.Equal(2, objIDs.Count);
            Assert.Equal("Asset Expired", EngineData.Text(EngineData.Find("AUDITLOG", "AUDITLOGID", objIDs[0].InnerText), "AUDITLOGCOLLECTION/AUDITLOG/LOGDESCRIPTION"));
            Assert.Equal("9", EngineData.Text(EngineData.Find("AUDITLOG", "AUDITLOGID", objIDs[0].InnerText), "AUDITLOGCOLLECTION/AUDITLOG/SESSIONID"));
            Assert.Equal("Own text", EngineData.Text(EngineData.Find("AUDITLOG", "AUDITLOGID", objIDs[1].InnerText), "AUDITLOGCOLLECTION/AUDITLOG/LOGDESCRIPTION"));
        }
    }
}
