/*
 * Calls ALInfrastructureWS through the shared host. ImpersonateAdmin, which the notification tests
 * also use, connects the system account and impersonates Admin to get a session. One test uses
 * that session to read the tenant XML and a single tenant setting, then checks that the session is
 * valid, signs out, and checks that it no longer is. Another test checks that a wrong system
 * password is refused and leaves no token.
 */
using System;
using System.Xml;
using Welbeza.Services.WindowsService;
using Welbeza.WebServices.ALInfrastructureWS;
using Xunit;

namespace Welbeza.Tests.ALServices
{
    /// <summary>
    /// ALInfrastructureWS through the host, as 021's Infrastructure helpers and 004's ALHelper call it.
    /// </summary>
    [Collection("ALServices")]
    public class InfrastructureServiceTests
    {
        /// <summary>
        /// This constant is public so that NotificationServiceTests can impersonate in the same
        /// tenant.
        /// </summary>
        public const string Tenant = "SampleTenant";

        /// <summary>
        /// Connects the system account and impersonates the sample tenant's Admin; answers the session and user ids.
        /// </summary>
        public static void ImpersonateAdmin(out ulong SessionID, out ulong UserID)
        {
            string strToken = null;
            string strUserXML = null;
            XmlDocument objUserDoc = new XmlDocument();
            // The out parameter has to be assigned before it can be passed on by ref.
            SessionID = 0;
            Assert.Null(Infrastructure.SystemConnect(ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER"), ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER"), ref strToken));
            Assert.Null(Infrastructure.ImpersonateUser("Admin", Tenant, strToken, "WELBEZATESTS", ref SessionID, ref strUserXML));
            objUserDoc.LoadXml(strUserXML);
            // The user id is taken from the USER XML that the impersonation returns.
            UserID = ulong.Parse(objUserDoc.SelectSingleNode("USER/USERID").InnerText);
        }

        [Fact]
        public void TheSystemAccountImpersonatesAdminReadsTheTenantAndSignsOut()
        {
            ulong ulSessionID, ulUserID;
            string strTenantXML = null;
            string strSetting = null;
            bool bValid = false;
            XmlDocument objTenantDoc = new XmlDocument();
            InfrastructureService objService = new InfrastructureService();

            ImpersonateAdmin(out ulSessionID, out ulUserID);
            Assert.Null(new ALHelper().GetTenantXML(ulSessionID, ulUserID, Tenant, "English", ref strTenantXML));
            objTenantDoc.LoadXml(strTenantXML);
            Assert.Equal("POSTGRESQL", objTenantDoc.SelectSingleNode("CONFIGURATION/DATABASE/DATABASETYPE").InnerText);
            // The header carries the session, user, tenant and language for the service's calls,
            // so it has to be set before GetTenantSetting.
            objService.ALServiceHeaderValue = new ALServiceHeader { SessionID = ulSessionID, UserID = ulUserID, TenantName = Tenant, Language = "English" };
            // The second argument is an XPath into the tenant's configuration, and the sample
            // tenant's value is 1000.
            Assert.Null(objService.GetTenantSetting(Tenant, "CONFIGURATION/FILESYSTEM/MAXFILECOUNT", ref strSetting));
            Assert.Equal("1000", strSetting);

            Assert.Null(Infrastructure.IsSessionValid(ulUserID, ulSessionID, "English", Tenant, ref bValid));
            Assert.True(bValid);
            // The session is valid before sign-out and, as checked next, invalid after it.
            Assert.Null(Infrastructure.SignOut(ulUserID, ulSessionID, "English", Tenant));
            // bValid is reused while it holds true, so false shows that this call changed it.
            Assert.Null(Infrastructure.IsSessionValid(ulUserID, ulSessionID, "English", Tenant, ref bValid));
            Assert.False(bValid);
        }

        [Fact]
        public void AWrongSystemPasswordIsRefused()
        {
            string strToken = null;
            XmlDocument objErrorDoc = new XmlDocument();

            objErrorDoc.LoadXml(Infrastructure.SystemConnect(ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER"), ALCommon.Encrypt("not-the-password"), ref strToken));
            Assert.Equal("INVALID_SYSTEM_USER_CREDENTIALS", objErrorDoc.SelectSingleNode("ERROR/ERRORCODE").InnerText);
            // A refused connect leaves the token null.
            Assert.Null(strToken);
        }
    }
}
