/*
 * Builds users and groups with EngineData.Create and checks two membership queries. IsUserAdmin is
 * asked about a member of Administrators and about a member of another group. GetHierarchyForUser
 * is asked about a user in a chain Team, Department, Company, linked through GROUP_SUBGROUP, to
 * see that it returns the parent groups as well.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines.UGMEngine;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class UGMEngineTests
    {
        [Fact]
        public void IsUserAdminIsTrueOnlyForAMemberOfTheAdministratorsGroup()
        {
            string strAdmin = EngineData.Text(EngineData.Create("<USER><LOGINNAME>ugm-admin</LOGINNAME></USER>"), "USERID");
            string strOther = EngineData.Text(EngineData.Create("<USER><LOGINNAME>ugm-other</LOGINNAME></USER>"), "USERID");
            // Membership is set by GROUP_USER holding the user id. Only the group name tells
            // Administrators apart from Editors on the next line.
            EngineData.Create("<GROUP><GROUPNAME>Administrators</GROUPNAME><GROUP_USER TYPE='RELATION'>" + strAdmin + "</GROUP_USER></GROUP>");
            EngineData.Create("<GROUP><GROUPNAME>Editors</GROUPNAME><GROUP_USER TYPE='RELATION'>" + strOther + "</GROUP_USER></GROUP>");
            // Each flag starts at the opposite of its expected value, so the asserts prove the
            // call wrote it rather than left it alone.
            bool bAdmin = false, bOther = true;

            Assert.Null(new UserGroup(1, "English", EngineData.Tenant).IsUserAdmin(ulong.Parse(strAdmin), ref bAdmin));
            Assert.Null(new UserGroup(1, "English", EngineData.Tenant).IsUserAdmin(ulong.Parse(strOther), ref bOther));
            Assert.True(bAdmin);
            Assert.False(bOther);
        }

        [Fact]
        public void GetHierarchyForUserClimbsFromTheUsersGroupsThroughEveryParentGroup()
        {
            string strUser = EngineData.Text(EngineData.Create("<USER><LOGINNAME>ugm-member</LOGINNAME></USER>"), "USERID");
            string strTeam = EngineData.Text(EngineData.Create("<GROUP><GROUPNAME>Team</GROUPNAME><GROUP_USER TYPE='RELATION'>" + strUser + "</GROUP_USER></GROUP>"), "GROUPID");
            // GROUP_SUBGROUP puts Team under Department, and the next line puts Department under
            // Company. The user therefore reaches Company only through two parent steps.
            string strDepartment = EngineData.Text(EngineData.Create("<GROUP><GROUPNAME>Department</GROUPNAME><GROUP_SUBGROUP TYPE='RELATION'>" + strTeam + "</GROUP_SUBGROUP></GROUP>"), "GROUPID");
            string strCompany = EngineData.Text(EngineData.Create("<GROUP><GROUPNAME>Company</GROUPNAME><GROUP_SUBGROUP TYPE='RELATION'>" + strDepartment + "</GROUP_SUBGROUP></GROUP>"), "GROUPID");
            string strHierarchy = null;
            XmlDocument objHierarchy = new XmlDocument();

            Assert.Null(new GroupEngine(1, "English", EngineData.Tenant).GetHierarchyForUser(strUser, ref strHierarchy));
            objHierarchy.LoadXml(strHierarchy);
            // Three groups are expected for the chain: Team plus its two parents.
            Assert.Equal(3, objHierarchy.SelectNodes("GROUPCOLLECTION/GROUP").Count);
            Assert.NotNull(objHierarchy.SelectSingleNode("GROUPCOLLECTION/GROUP[GROUPID='" + strCompany + "' and GROUPNAME='Company']"));
            Assert.NotNull(objHierarchy.SelectSingleNode("GROUPCOLLECTION/GROUP[GROUPID='" + strDepartment + "']"));
        }
    }
}
