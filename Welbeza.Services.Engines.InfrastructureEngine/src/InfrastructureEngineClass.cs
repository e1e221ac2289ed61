using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Welbeza.Framework;
using Welbeza.SessionManager;

namespace Welbeza.Services.Engines.InfrastructureEngine
{
    /// <summary>
    /// The system account's connection, impersonation of the tenants' users, and their sessions: SESSION objects of the
    /// object manager under the tenant's security settings (022 TenantSettings). A session lapses when it was not used
    /// for SESSION/@Timeout seconds; a user with LOGINFAILURECOUNT failed logins, the last one less than AUTOUNLOCKHOURS
    /// ago, is locked out (ACCOUNTPOLICIES). Also reads the tenants' configuration. The system account is named in
    /// Welbeza.xml (settings SystemUserName and SystemUserPassword, encrypted as the callers send them).
    /// Every method returns null on success and the ALError XML otherwise.
    /// </summary>
    public class InfrastructureEngineClass : ALBaseEngine
    {
        public const string ActiveSessionStatus = "ACTIVE";
        public const string SignedOutSessionStatus = "SIGNEDOUT";
        // The tenant's first objects, created on its first impersonation: an INPUTXML operation queue in the
        // tenant's configuration folder, holding the user Admin.
        public const string SeedDataFileName = "SeedData.xml";
        public const string SeedLoginName = "Admin";
        private const string TokenPrefix = "IMPERSONATIONTOKEN";

        public InfrastructureEngineClass(UInt64 SessionID, UInt64 UserID, string Language, string TenantName) : base(SessionID, UserID, Language, TenantName)
        {
        }

        #region System account and impersonation
        /// <summary>
        /// Checks the system account's name and password (both encrypted with ALCommon.Encrypt) against the
        /// installation's; on success ImpersonationToken is the token that ImpersonateUser takes.
        /// </summary>
        public string SystemConnect(string SystemUserName, string SystemUserPassword, ref string ImpersonationToken)
        {
            try
            {
                if (!IsSystemAccount(Plain(SystemUserName), Plain(SystemUserPassword)))
                {
                    return Error(ErrorCodes.INVALID_SYSTEM_USER_CREDENTIALS, "The system user name or password is wrong.", "SystemConnect", null);
                }
                ImpersonationToken = ALCommon.Encrypt(TokenPrefix + "\n" + Plain(SystemUserName) + "\n" + Plain(SystemUserPassword) + "\n" + DateTime.Now.Ticks);
                ALCommon.WriteLog(null, "InfrastructureEngine", "SystemConnect", "0", "System account connected.");
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.SYSTEM_CONNECT_FAILED, ex.Message, "SystemConnect", null, ex);
            }
        }

        /// <summary>
        /// With a token from SystemConnect, opens a session for the tenant's user LoginName: SessionID is the new
        /// session, UserXML the user (&lt;USER&gt;&lt;USERID/&gt;&lt;LOGINNAME/&gt;&lt;FIRSTNAME/&gt;&lt;LASTNAME/&gt;&lt;EMAILID/&gt;…&lt;/USER&gt;).
        /// This engine then stands for that session.
        /// </summary>
        public string ImpersonateUser(string LoginName, string TenantName, string ImpersonationToken, string IPAddress, string LoginType, string CallerIdentity, ref UInt64 SessionID, ref string UserXML)
        {
            string[] strToken = (Plain(ImpersonationToken) ?? "").Split('\n');
            XmlElement objUser = null;
            XmlDocument objSessionDoc = new XmlDocument();
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "CREATEDATA");
            TenantSettings objSettings = null;
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                if (strToken.Length != 4 || strToken[0] != TokenPrefix || !IsSystemAccount(strToken[1], strToken[2]))
                {
                    return Error(ErrorCodes.INVALID_IMPERSONATION_TOKEN, "The impersonation token is not one that SystemConnect gave.", "ImpersonateUser", null);
                }
                this.TenantName = TenantName;
                strErrorXML = ReadUser(LoginName, ref objUser);
                if (strErrorXML == null && objUser == null)
                {
                    strErrorXML = SeedTenant() ?? ReadUser(LoginName, ref objUser);
                }
                if (strErrorXML != null)
                {
                    return Error(ErrorCodes.USER_READ_FAILED, "The user " + LoginName + " could not be read.", "ImpersonateUser", strErrorXML);
                }
                if (objUser == null)
                {
                    return Error(ErrorCodes.USER_DOESNOT_EXIST, "Tenant " + TenantName + " has no user " + LoginName + ".", "ImpersonateUser", null);
                }
                objSettings = new TenantSettings(TenantName);
                if (IsLockedOut(objUser, objSettings.AccountPolicySettings))
                {
                    return Error(ErrorCodes.USER_ACCOUNT_LOCKED, "The account of " + LoginName + " is locked.", "ImpersonateUser", null);
                }

                objSessionDoc.LoadXml("<SESSION><USERID/><IPADDRESS/><LOGINTYPE/><CALLERIDENTITY/><STATUS/><LOGGEDINON/><LASTACCESSEDON/></SESSION>");
                objSessionDoc.DocumentElement.SelectSingleNode("USERID").InnerText = objUser.SelectSingleNode("USERID").InnerText;
                objSessionDoc.DocumentElement.SelectSingleNode("IPADDRESS").InnerText = IPAddress ?? "";
                objSessionDoc.DocumentElement.SelectSingleNode("LOGINTYPE").InnerText = LoginType ?? "";
                objSessionDoc.DocumentElement.SelectSingleNode("CALLERIDENTITY").InnerText = CallerIdentity ?? "";
                objSessionDoc.DocumentElement.SelectSingleNode("STATUS").InnerText = ActiveSessionStatus;
                objSessionDoc.DocumentElement.SelectSingleNode("LOGGEDINON").InnerXml = ALCommon.CurrentDateTimeToXml();
                objSessionDoc.DocumentElement.SelectSingleNode("LASTACCESSEDON").InnerXml = ALCommon.CurrentDateTimeToXml();
                objOperation.AddParameter("INPUTXML", objSessionDoc.OuterXml);
                objQueue.AddOperation(objOperation);
                strQueueXML = objQueue.Xml;
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    return Error(ErrorCodes.SESSION_CREATION_FAILED, "The session of " + LoginName + " could not be stored.", "ImpersonateUser", strErrorXML);
                }
                objSessionDoc.LoadXml(strQueueXML);
                SessionID = UInt64.Parse(objSessionDoc.SelectSingleNode("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/SESSION/SESSIONID").InnerText);
                UserXML = objUser.OuterXml;
                this.SessionID = SessionID;
                this.UserID = UInt64.Parse(objUser.SelectSingleNode("USERID").InnerText);
                ALCommon.WriteLog(TenantName, "InfrastructureEngine", "ImpersonateUser", SessionID.ToString(), LoginName + " impersonated for " + CallerIdentity + ".");
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.IMPERSONATE_USER_FAILED, ex.Message, "ImpersonateUser", null, ex);
            }
        }
        #endregion

        #region Sessions
        /// <summary>
        /// Whether this engine's session (SessionID of UserID) is open and was used within the tenant's session
        /// timeout; a valid session counts as used now.
        /// </summary>
        public string IsSessionValid(ref bool IsValid)
        {
            SearchHelper objSearch = new SearchHelper(UserID, Language, TenantName);
            XmlDocument objResultDoc = new XmlDocument();
            string strResultXML = null;
            string strErrorXML = null;

            try
            {
                objSearch.Init("SESSION", "ENTITY");
                objSearch.AuthorizationRequired = false;
                objSearch.AddFilter("SESSIONID", "EQUALTO", SessionID.ToString(), false, "SESSION");
                objSearch.AddFilter("USERID", "EQUALTO", UserID.ToString(), false, "SESSION");
                objSearch.AddFilter("STATUS", "EQUALTO", ActiveSessionStatus, false, "SESSION");
                objSearch.AddFilter("LASTACCESSEDON", "GREATERTHANEQUALTO",
                    DateTime.Now.AddSeconds(-new TenantSettings(TenantName).SessionSettings.Timeout).ToString("s"), false, "SESSION");
                objSearch.AddFields("STATUS", "SESSION");
                strErrorXML = objSearch.DoSearch(ref strResultXML);
                if (strErrorXML == null)
                {
                    objResultDoc.LoadXml(strResultXML);
                    IsValid = objResultDoc.SelectSingleNode("SESSIONCOLLECTION/SESSION") != null;
                    if (IsValid)
                    {
                        strErrorXML = UpdateSession("<LASTACCESSEDON>" + ALCommon.CurrentDateTimeToXml() + "</LASTACCESSEDON>");
                    }
                }
                if (strErrorXML != null)
                {
                    return Error(ErrorCodes.SESSION_VALIDATION_FAILED, "Session " + SessionID + " could not be checked.", "IsSessionValid", strErrorXML);
                }
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.SESSION_VALIDATION_FAILED, ex.Message, "IsSessionValid", null, ex);
            }
        }

        /// <summary>
        /// Closes the session; it is no longer valid.
        /// </summary>
        public string SignOut(UInt64 SessionID)
        {
            string strErrorXML = null;
            try
            {
                this.SessionID = SessionID;
                strErrorXML = UpdateSession("<STATUS>" + SignedOutSessionStatus + "</STATUS><LOGGEDOUTON>" + ALCommon.CurrentDateTimeToXml() + "</LOGGEDOUTON>");
                if (strErrorXML != null)
                {
                    return Error(ErrorCodes.USER_SIGNOUT_FAILED, "Session " + SessionID + " could not be closed.", "SignOut", strErrorXML);
                }
                ALCommon.WriteLog(TenantName, "InfrastructureEngine", "SignOut", SessionID.ToString(), "Signed out.");
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.USER_SIGNOUT_FAILED, ex.Message, "SignOut", null, ex);
            }
        }
        #endregion

        #region Tenants
        /// <summary>
        /// The tenant XML (its CONFIGURATION element).
        /// </summary>
        public static string GetTenantXml(string TenantName, ref string TenantXML)
        {
            XmlDocument objTenantDoc = new XmlDocument();
            try
            {
                objTenantDoc.XmlResolver = null;
                objTenantDoc.Load(ALCommon.GetTenantXMLPath(TenantName));
                TenantXML = objTenantDoc.DocumentElement.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.GET_TENANT_XML_FAILED, ex.Message, "GetTenantXml", null, ex);
            }
        }

        /// <summary>
        /// The installation's tenants: &lt;TenantList&gt;&lt;Tenant Name='…'/&gt;…&lt;/TenantList&gt; of Welbeza.xml.
        /// </summary>
        public static string GetAllTenants(ref string TenantNamesXML)
        {
            XmlDocument objConfigDoc = new XmlDocument();
            try
            {
                objConfigDoc.XmlResolver = null;
                objConfigDoc.Load(ALCommon.GetConfigurationXMLPath() + "Welbeza.xml");
                TenantNamesXML = objConfigDoc.SelectSingleNode("Welbeza/TenantList").OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.GET_ALL_TENANTS_FAILED, ex.Message, "GetAllTenants", null, ex);
            }
        }

        /// <summary>
        /// The text of the node that SettingXPath selects in the tenant XML (e.g. CONFIGURATION/FILESYSTEM/MOUNTPOINT);
        /// null when there is none.
        /// </summary>
        public static string GetTenantSetting(string TenantName, string SettingXPath, ref string SettingValue)
        {
            string strTenantXML = null;
            string strErrorXML = GetTenantXml(TenantName, ref strTenantXML);
            XmlDocument objTenantDoc = new XmlDocument();
            XmlNode objSetting = null;
            try
            {
                if (strErrorXML != null)
                {
                    return strErrorXML;
                }
                objTenantDoc.LoadXml(strTenantXML);
                objSetting = objTenantDoc.SelectSingleNode(SettingXPath);
                SettingValue = objSetting == null ? null : objSetting.InnerText;
                return null;
            }
            catch (Exception ex)
            {
                return Error(ErrorCodes.GET_TENANT_XML_FAILED, ex.Message, "GetTenantSetting", null, ex);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The tenant's user with this login (USERID, LOGINNAME, names, EMAILID and the failed logins), or null.
        /// </summary>
        private string ReadUser(string LoginName, ref XmlElement User)
        {
            SearchHelper objSearch = new SearchHelper(UserID, Language, TenantName);
            XmlDocument objResultDoc = new XmlDocument();
            string strResultXML = null;
            string strErrorXML = null;

            objSearch.Init("USER", "ENTITY");
            objSearch.AuthorizationRequired = false;
            objSearch.SortColumnName = "USERID";
            objSearch.AddFilter("LOGINNAME", "EQUALTO", LoginName, false, "USER");
            foreach (string strField in new string[] { "LOGINNAME", "FIRSTNAME", "LASTNAME", "EMAILID", "LOGINFAILURECOUNT", "LASTLOGINFAILUREON" })
            {
                objSearch.AddFields(strField, "USER");
            }
            strErrorXML = objSearch.DoSearch(ref strResultXML);
            if (strErrorXML == null)
            {
                objResultDoc.LoadXml(strResultXML);
                User = (XmlElement)objResultDoc.SelectSingleNode("USERCOLLECTION/USER");
            }
            return strErrorXML;
        }

        /// <summary>
        /// On the tenant's first use (it has no user Admin yet), stores the objects of its SeedData.xml. First logins at
        /// once (the web services and a Windows service) look for Admin one at a time, so the seed data is stored once.
        /// </summary>
        private string SeedTenant()
        {
            return new OMInterface(UserID, Language, TenantName).RunLocked("SEEDDATA", delegate
            {
                XmlElement objAdmin = null;
                string strSeedPath = ALCommon.GetTenantConfigurationPath(TenantName) + SeedDataFileName;
                string strQueueXML = null;
                string strErrorXML = ReadUser(SeedLoginName, ref objAdmin);

                if (strErrorXML != null || objAdmin != null || !File.Exists(strSeedPath))
                {
                    return strErrorXML;
                }
                strQueueXML = File.ReadAllText(strSeedPath);
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML == null)
                {
                    ALCommon.WriteLog(TenantName, "InfrastructureEngine", "SeedTenant", "0", "Seed data of " + TenantName + " stored.");
                }
                return strErrorXML;
            });
        }

        /// <summary>
        /// Whether account locking is on and the user's failed logins reached LOGINFAILURECOUNT, the last one less
        /// than AUTOUNLOCKHOURS ago.
        /// </summary>
        private static bool IsLockedOut(XmlElement User, TenantSettings.AccountPolicySetting Policy)
        {
            XmlNode objCount = User.SelectSingleNode("LOGINFAILURECOUNT");
            XmlNode objLast = User.SelectSingleNode("LASTLOGINFAILUREON");
            if (!Policy.EnableAccountLocking || objCount == null || objCount.InnerText == "" || objLast == null || objLast.SelectSingleNode("YEAR") == null)
            {
                return false;
            }
            if (decimal.Parse(objCount.InnerText, CultureInfo.InvariantCulture) < Policy.LoginFailureCount)
            {
                return false;
            }
            return new DateTime(Part(objLast, "YEAR"), Part(objLast, "MONTH"), Part(objLast, "DAY"), Part(objLast, "HOUR"), Part(objLast, "MINUTE"),
                Part(objLast, "SECOND")).AddHours(Policy.AutoUnlockHours) > DateTime.Now;
        }

        private static int Part(XmlNode DateNode, string PartName)
        {
            return int.Parse(DateNode.SelectSingleNode(PartName).InnerText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the given fields of this engine's SESSION.
        /// </summary>
        private string UpdateSession(string FieldsXML)
        {
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "UPDATEDATA");
            string strQueueXML = null;
            objOperation.AddParameter("INPUTXML", "<SESSION><SESSIONID>" + SessionID + "</SESSIONID>" + FieldsXML + "</SESSION>");
            objQueue.AddOperation(objOperation);
            strQueueXML = objQueue.Xml;
            return new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
        }

        /// <summary>
        /// Whether the name and password (in clear) are the system account's of Welbeza.xml.
        /// </summary>
        private static bool IsSystemAccount(string UserName, string Password)
        {
            return UserName != null && Password != null && UserName == Plain(ALCommon.GetWelbezaSetting("SystemUserName")) &&
                Password == Plain(ALCommon.GetWelbezaSetting("SystemUserPassword"));
        }

        /// <summary>
        /// The clear text of a value encrypted with ALCommon.Encrypt; null when it is not such a value.
        /// </summary>
        private static string Plain(string EncryptedText)
        {
            try
            {
                return EncryptedText == null ? null : ALCommon.Decrypt(EncryptedText);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Error(ErrorCodes ErrorCode, string Message, string MethodName, string InnerErrorXML, Exception ExceptionObj = null)
        {
            return new ALError(ErrorCode, Message, ErrorObjectType.AUTHENTICATION, "InfrastructureEngineClass." + MethodName,
                ExceptionObj == null ? ErrorType.ERROR : ErrorType.EXCEPTION, ExceptionObj, InnerErrorXML).Serialize();
        }
        #endregion
    }
}
