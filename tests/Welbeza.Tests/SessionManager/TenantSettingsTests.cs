/*
 * Checks that TenantSettings exposes account, session and password policy values for a tenant, and
 * that an empty SESSION element leaves Timeout at 43200.
 */
using System.IO;
using Welbeza.SessionManager;
using Xunit;

namespace Welbeza.Tests
{
    public class TenantSettingsTests
    {
        [Fact]
        public void SettingsAreReadFromTheTenantXml()
        {
            TenantSettings objSettings = new TenantSettings("SampleTenant");

            Assert.Equal(5, objSettings.AccountPolicySettings.LoginFailureCount);
            Assert.True(objSettings.AccountPolicySettings.EnableAccountLocking);
            Assert.Equal(43200, objSettings.SessionSettings.Timeout);
            Assert.True(objSettings.PasswordPolicySettings.EnablePasswordExpiry);
        }

        [Fact]
        public void ASessionWithoutATimeoutKeepsTheDefault()
        {
            // WriteAllText does not create missing folders, so the configuration directory must
            // exist first.
            Directory.CreateDirectory(ALCommon.GetTenantConfigurationPath("SessionTenant"));
            try
            {
                File.WriteAllText(ALCommon.GetTenantXMLPath("SessionTenant"), "<CONFIGURATION><SESSION/></CONFIGURATION>");

                // The XML has no timeout, so 43200 here can only come from the default.
                Assert.Equal(43200, new TenantSettings("SessionTenant").SessionSettings.Timeout);
            }
            finally
            {
                // This recursive delete runs even when the assertion throws, so no tenant files
                // are left behind.
                Directory.Delete(ALCommon.GetTenantPath("SessionTenant"), true);
            }
        }
    }
}
