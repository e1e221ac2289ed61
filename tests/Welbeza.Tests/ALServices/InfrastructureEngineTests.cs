/*
 * Tests two session rules in process against InfrastructureEngineClass. Impersonate connects the
 * system account and impersonates a given login. A user with 5 login failures recorded just now is
 * refused with USER_ACCOUNT_LOCKED and gets no session. An Admin session whose LASTACCESSEDON is
 * moved one second past the timeout through OMInterface is then reported as invalid by
 * IsSessionValid.
 */
using System;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.ALServices
{
    /// <summary>
    /// The session rules of InfrastructureEngineClass under the sample tenant's settings (SESSION Timeout 43200 s,
    /// an account locks after 5 failed logins for 1 hour), in process.
    /// </summary>
    public class InfrastructureEngineTests
    {
        private static string Impersonate(string LoginName, ref ulong SessionID, ref string UserXML)
        {
            // The engine used for the system connect is created with zero ids and a null language
            // and tenant.
            InfrastructureEngineClass objEngine = new InfrastructureEngineClass(0, 0, null, null);
            string strToken = null;
            // ImpersonateUser needs the token from SystemConnect, and the helper returns
            // ImpersonateUser's answer, which is null on success or error XML.
            Assert.Null(objEngine.SystemConnect(ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER"), ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER"), ref strToken));
            return objEngine.ImpersonateUser(LoginName, EngineData.Tenant, strToken, "127.0.0.1", "INTERNAL", "WELBEZATESTS", ref SessionID, ref UserXML);
        }

        [Fact]
        public void AUserWithTooManyRecentLoginFailuresIsNotImpersonated()
        {
            string strLogin = "locked-" + Guid.NewGuid().ToString("N");
            string strUserXML = null;
            ulong ulSessionID = 0;
            XmlDocument objErrorDoc = new XmlDocument();
            // Five failures stamped with the current time reach the lock count within the one-hour
            // lock window.
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><LOGINFAILURECOUNT>5</LOGINFAILURECOUNT><LASTLOGINFAILUREON>" +
                ALCommon.CurrentDateTimeToXml() + "</LASTLOGINFAILUREON></USER>");

            objErrorDoc.LoadXml(Impersonate(strLogin, ref ulSessionID, ref strUserXML));
            Assert.Equal("USER_ACCOUNT_LOCKED", objErrorDoc.SelectSingleNode("ERROR/ERRORCODE").InnerText);
            // A refused impersonation leaves the session id at its starting value of 0.
            Assert.Equal(0UL, ulSessionID);
        }

        [Fact]
        public void ASessionUnusedForLongerThanTheTimeoutIsNotValid()
        {
            string strUserXML = null;
            ulong ulSessionID = 0;
            bool bValid = true;
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "UPDATEDATA");
            Assert.Null(Impersonate("Admin", ref ulSessionID, ref strUserXML));
            XmlDocument objUserDoc = new XmlDocument();
            objUserDoc.LoadXml(strUserXML);
            ulong ulUserID = ulong.Parse(objUserDoc.SelectSingleNode("USER/USERID").InnerText);
            // 43201 is the 43200-second timeout plus one, so the session is just past the timeout.
            objOperation.AddParameter("INPUTXML", "<SESSION><SESSIONID>" + ulSessionID + "</SESSIONID><LASTACCESSEDON>" +
                ALCommon.DateTimeToXml(DateTime.Now.AddSeconds(-43201)) + "</LASTACCESSEDON></SESSION>");
            objQueue.AddOperation(objOperation);
            string strQueue = objQueue.Xml;
            // Runs the queued UPDATEDATA as the impersonated user to write the backdated
            // LASTACCESSEDON.
            Assert.Null(new OMInterface(ulUserID, "English", EngineData.Tenant).Execute(ref strQueue));

            // bValid starts as true, so a false result shows that this call set it.
            Assert.Null(new InfrastructureEngineClass(ulSessionID, ulUserID, "English", EngineData.Tenant).IsSessionValid(ref bValid));
            Assert.False(bValid);
        }
    }
}
