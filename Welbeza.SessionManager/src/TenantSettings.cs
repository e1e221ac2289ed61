/*
 * Loads one tenant's configuration XML into four typed setting groups: concurrent logins, session,
 * account policy and password policy. The outer constructor resolves the tenant's file path,
 * parses the file, finds the CONFIGURATION root element and passes that same navigator to each
 * inner class's constructor. Each inner constructor looks up its own child section. It overrides
 * its built-in defaults only for the elements it finds, so a missing section or a null navigator
 * yields a fully defaulted object. All reading happens during construction, and the inner objects
 * then expose only getters over readonly fields.
 */
#region "Using Directives..."
using System;
using System.Xml.XPath;

#endregion

namespace Welbeza.SessionManager
{
    internal sealed class TenantSettings
    {
        #region "Variables..."
        /// <summary>
        /// Tenant name given to the constructor; it is used only to resolve the configuration file
        /// path in LoadTenantSettings.
        /// </summary>
        string strTenantName;
        /// <summary>
        /// These four fields are assigned only in LoadTenantSettings. After the constructor returns
        /// normally none of them is null, even when the file lacks their sections, because each
        /// inner constructor falls back to defaults.
        /// </summary>
        public ConcurrentLoginSetting ConcurrentLoginSettings;
        public SessionSetting SessionSettings;
        public AccountPolicySetting AccountPolicySettings;
        public PasswordPolicySetting PasswordPolicySettings;
        #endregion

        #region "Constructor..."
        public TenantSettings(string strTenantName)
        {
            this.strTenantName = strTenantName;
            // Loading runs synchronously inside the constructor. A failure to open or parse the
            // tenant's file therefore surfaces as an exception from the constructor, and no
            // half-filled instance is handed back.
            LoadTenantSettings();            
        }
        #endregion 

        #region "LoadTenantSettings()..."
        // <summary>
        // It will load tenant specific settings from the tenant's configuration file.
        // </summary>
        void LoadTenantSettings()
        {
            string strFilePath = null ;
            XPathDocument xpDoc_Configuration = null ;
            XPathNavigator xpNav_Configuration = null ;
            // The path comes from ALCommon for this tenant name. XPathDocument throws if the file
            // cannot be opened or is not well-formed XML, and nothing here catches that exception.
            strFilePath = ALCommon.GetTenantXMLPath(this.strTenantName);
            xpDoc_Configuration = new XPathDocument(strFilePath);
            // Selected from the document root, this matches only a document element named
            // CONFIGURATION. Otherwise the navigator is null, and every setting group below
            // receives null and keeps all of its defaults.
            xpNav_Configuration = xpDoc_Configuration.CreateNavigator().SelectSingleNode("CONFIGURATION");

            // Each group reads a different child section of the same navigator, so the order of
            // these four constructions does not change the result.
            this.ConcurrentLoginSettings = new ConcurrentLoginSetting(xpNav_Configuration);
            this.SessionSettings = new SessionSetting(xpNav_Configuration);
            this.AccountPolicySettings = new AccountPolicySetting(xpNav_Configuration);
            this.PasswordPolicySettings = new PasswordPolicySetting(xpNav_Configuration);
        }
        #endregion
        
        #region "Inner Classes..."

        #region "AccountPolicySetting class..."
        // <summary>
        // Account policy related settings
        // </summary>
        internal class AccountPolicySetting
        {
            #region "Constants & Members..."
            /// <summary>
            /// These defaults apply when CONFIGURATION or ACCOUNTPOLICIES is missing, or when the
            /// matching element is absent: locking on, a limit of 3 failures and 1 hour.
            /// </summary>
            readonly bool m_EnableAccountLocking = true;
            readonly int m_LoginFailureCount = 3;
            readonly int m_AutoUnlockHours = 1;
            /// <summary>
            /// Stays null when CONFIGURATION or ACCOUNTPOLICIES is absent. It becomes an empty
            /// string when the section exists but has no UNLOCKPASSWORD element, so callers can see
            /// either value.
            /// </summary>
            readonly string m_UnlockPassword;

            #endregion

            #region "Properties..."
            internal string UnlockPassword
            {
                get
                {
                    return m_UnlockPassword;
                }
            }
            internal bool EnableAccountLocking
            {
                get
                {
                    return this.m_EnableAccountLocking;
                }
            }
            internal int LoginFailureCount
            {
                get
                {
                    return this.m_LoginFailureCount;
                }
            }
            internal int AutoUnlockHours
            {
                get
                {
                    return this.m_AutoUnlockHours;
                }
            }
            #endregion

            #region "Constructor..."

            /// <summary>
            /// Every read is guarded by a null check, so a missing navigator, section or element
            /// never throws here. Only whether an element is present decides if its default is
            /// replaced.
            /// </summary>
            internal AccountPolicySetting(XPathNavigator xpNav_Configuration)
            {
                XPathNavigator xpNav_AccountPolicy = null;
                XPathNavigator xpNav_EnableAccountLocking = null;
                XPathNavigator xpNav_LoginFailureCount = null;
                XPathNavigator xpNav_AutoUnlockHours = null;
                XPathNavigator xpNav_UnlockPassword = null;

                if (xpNav_Configuration != null)
                {
                    // SelectSingleNode returns the first matching child in document order, so if a
                    // section or element appears twice only the first one is read.
                    xpNav_AccountPolicy = xpNav_Configuration.SelectSingleNode("ACCOUNTPOLICIES");

                    if (xpNav_AccountPolicy != null)
                    {
                        xpNav_EnableAccountLocking = xpNav_AccountPolicy.SelectSingleNode("ENABLEACCOUNTLOCKING");
                        if (xpNav_EnableAccountLocking != null)
                        {
                            // Boolean.TryParse accepts only true or false, ignoring case and
                            // surrounding white space. Any other text, including YES, makes
                            // TryParse write false, so the default of true is replaced rather than
                            // kept.
                            Boolean.TryParse(xpNav_EnableAccountLocking.Value, out this.m_EnableAccountLocking);
                        }

                        xpNav_LoginFailureCount = xpNav_AccountPolicy.SelectSingleNode("LOGINFAILURECOUNT");
                        if (xpNav_LoginFailureCount != null)
                        {
                            // Int32.TryParse writes 0 into its out argument on failure. A present
                            // but unparseable element such as
                            // <LOGINFAILURECOUNT>three</LOGINFAILURECOUNT> therefore sets the
                            // count to 0 instead of leaving 3. The value is not range-checked, so
                            // negative numbers pass through.
                            Int32.TryParse(xpNav_LoginFailureCount.Value, out this.m_LoginFailureCount);
                        }

                        xpNav_AutoUnlockHours = xpNav_AccountPolicy.SelectSingleNode("AUTOUNLOCKHOURS");
                        if (xpNav_AutoUnlockHours != null)
                        {
                            // The same out-parameter behaviour applies here: an unparseable
                            // AUTOUNLOCKHOURS yields 0, not 1.
                            Int32.TryParse(xpNav_AutoUnlockHours.Value, out this.m_AutoUnlockHours);
                        }

                        xpNav_UnlockPassword = xpNav_AccountPolicy.SelectSingleNode("UNLOCKPASSWORD");
                        // The element's text is taken verbatim, including any surrounding white
                        // space.
                        if (xpNav_UnlockPassword != null)
                            this.m_UnlockPassword = xpNav_UnlockPassword.Value;
                        else
                            this.m_UnlockPassword = "";
                    }
                }
            }
            #endregion
        }
        #endregion

        #region "PasswordPolicySetting class..."
        // <summary>
        // Password policy related settings
        // </summary>
        internal class PasswordPolicySetting
        {
            #region "Constants & Members..."
            /// <summary>
            /// Without a parseable MINIMUMLENGTH the minimum length is 0. The two Require flags
            /// default to false, while expiry and name exclusion default to true with 30 days.
            /// </summary>
            readonly int m_MinimumLength;
            readonly bool m_RequireSpecialCharacter;
            readonly bool m_EnablePasswordExpiry = true;
            readonly int m_ExpiryAfterDays = 30;
            readonly bool m_ExcludeNames = true;
            readonly bool m_RequireDigit;
            #endregion

            #region "Properties..."
            internal int MinimumLength
            {
                get
                {
                    return this.m_MinimumLength;
                }
            }
            internal bool RequireSpecialCharacter
            {
                get
                {
                    return this.m_RequireSpecialCharacter;
                }
            }
            internal bool EnablePasswordExpiry
            {
                get
                {
                    return this.m_EnablePasswordExpiry;
                }
            }
            internal int ExpiryAfterDays
            {
                get
                {
                    return this.m_ExpiryAfterDays; ;
                }
            }
            internal bool ExcludeNames
            {
                get
                {
                    return this.m_ExcludeNames;
                }
            }
            internal bool RequireDigit
            {
                get
                {
                    return this.m_RequireDigit;
                }
            }
            #endregion

            #region "Constructor..."
            /// <summary>
            /// Every flag in this section is true only when the element text, upper-cased, equals
            /// YES exactly. An absent element keeps the field's default.
            /// </summary>
            internal PasswordPolicySetting(XPathNavigator xpNav_Configuration)
            {
                XPathNavigator xpNav_PasswordPolicy = null ;
                XPathNavigator xpNav_MinimumLength = null ;
                XPathNavigator xpNav_RequireSpecialCharacter = null ;
                XPathNavigator xpNav_EnablePasswordExpiry = null ;
                XPathNavigator xpNav_ExpiryAfterDays = null ;
                XPathNavigator xpNav_ExcludeNames = null ;
                XPathNavigator xpNav_RequireDigit = null ;

                if (xpNav_Configuration != null)
                {
                    xpNav_PasswordPolicy = xpNav_Configuration.SelectSingleNode("PASSWORDPOLICIES");

                    if (xpNav_PasswordPolicy != null)
                    {
                        xpNav_MinimumLength = xpNav_PasswordPolicy.SelectSingleNode("MINIMUMLENGTH");
                        if (xpNav_MinimumLength != null)
                        {
                            // As in the account policy, an unparseable MINIMUMLENGTH writes 0,
                            // which matches this field's default anyway.
                            Int32.TryParse(xpNav_MinimumLength.Value, out this.m_MinimumLength);
                        }

                        xpNav_RequireSpecialCharacter = xpNav_PasswordPolicy.SelectSingleNode("REQUIRESPECIALCHARACTER");
                        if (xpNav_RequireSpecialCharacter != null)
                        {
                            // For example, yes or Yes upper-cases to YES and sets true. Y, TRUE,
                            // or YES with surrounding spaces all set false.
                            if (xpNav_RequireSpecialCharacter.Value.ToUpper() == "YES")
                                this.m_RequireSpecialCharacter = true;
                            else
                                this.m_RequireSpecialCharacter = false;
                        }

                        xpNav_EnablePasswordExpiry = xpNav_PasswordPolicy.SelectSingleNode("ENABLEPASSWORDEXPIRY");
                        if (xpNav_EnablePasswordExpiry != null)
                        {
                            if (xpNav_EnablePasswordExpiry.Value.ToUpper() == "YES")
                                this.m_EnablePasswordExpiry = true;
                            else
                                this.m_EnablePasswordExpiry = false;
                        }

                        // The element name read is EXPIREAFTERDAYS, which differs from the
                        // property's spelling, so an element named EXPIRYAFTERDAYS is not found
                        // and leaves 30. A present but unparseable value becomes 0.
                        xpNav_ExpiryAfterDays = xpNav_PasswordPolicy.SelectSingleNode("EXPIREAFTERDAYS");
                        if (xpNav_ExpiryAfterDays != null)
                        {
                            Int32.TryParse(xpNav_ExpiryAfterDays.Value, out this.m_ExpiryAfterDays);
                        }

                        xpNav_ExcludeNames = xpNav_PasswordPolicy.SelectSingleNode("EXCLUDENAMES");
                        if (xpNav_ExcludeNames != null)
                        {
                            if (xpNav_ExcludeNames.Value.ToUpper() == "YES")
                                this.m_ExcludeNames = true;
                            else
                                this.m_ExcludeNames = false;
                        }
                        // An empty element such as <REQUIREDIGIT/> gives an empty Value, which is
                        // not YES, so the flag becomes false.
                        xpNav_RequireDigit = xpNav_PasswordPolicy.SelectSingleNode("REQUIREDIGIT");
                        if (xpNav_RequireDigit != null)
                        {
                            if (xpNav_RequireDigit.Value.ToUpper() == "YES")
                                this.m_RequireDigit = true;
                            else
                                this.m_RequireDigit = false;
                        }
                    }
                }
            }
            #endregion
        }
        #endregion

        #region "SessionSetting class..."
        // <summary>
        // Session related settings
        // </summary>
        internal class SessionSetting
        {
            #region "Constants & Members..."
            /// <summary>
            /// 43200 also applies when CONFIGURATION or SESSION is missing, because the constructor
            /// then never assigns the field.
            /// </summary>
            readonly int m_Timeout = 43200;
            #endregion

            #region "Properties..."
            internal int Timeout
            {
                get
                {
                    return this.m_Timeout;
                }
            }
            #endregion

            #region "Constructor..."
            internal SessionSetting(XPathNavigator xpNav_Configuration)
            {
                XPathNavigator xpNav_Session = null ;
                if (xpNav_Configuration != null)
                {
                    xpNav_Session = xpNav_Configuration.SelectSingleNode("SESSION");
                    if (xpNav_Session != null)
                    {
                        // The value is read from an attribute, not an element. If SESSION exists
                        // without a parseable Timeout attribute, the timeout keeps 43200.
                        int iTimeout;
                        // GetAttribute with an empty namespace matches only an unqualified
                        // attribute named exactly Timeout, since the match is case-sensitive. It
                        // returns an empty string when the attribute is absent, which TryParse
                        // rejects. Zero and negative values parse and are stored as given.
                        if (Int32.TryParse(xpNav_Session.GetAttribute("Timeout", ""), out iTimeout))
                            this.m_Timeout = iTimeout;
                    }
                }
            }
            #endregion
        }
        #endregion

        #region "ConcurrentLoginSetting class..."
        // <summary>
        // Concurrent login related settings
        // </summary>
        internal class ConcurrentLoginSetting
        {
            #region "Constants & Members..."
            /// <summary>
            /// All three permissions default to true. A tenant file with no CONCURRENTLOGINSETTINGS
            /// section therefore allows concurrent logins, multiple sessions on one machine and
            /// impersonation by admins.
            /// </summary>
            readonly bool m_ConcurrentLoginsAllowed = true;
            readonly bool m_MultipleSessionsAllowdOnSameMachine = true;
            readonly bool m_ImpersonationByAdminAllowed = true;
            #endregion

            #region "Properties..."
            internal bool ConcurrentLoginsAllowed
            {
                get
                {
                    return m_ConcurrentLoginsAllowed;
                }
            }
            internal bool MultipleSessionsAllowdOnSameMachine
            {
                get
                {
                    return m_MultipleSessionsAllowdOnSameMachine;
                }
            }
            internal bool ImpersonationByAdminAllowed
            {
                get
                {
                    return m_ImpersonationByAdminAllowed;
                }
            }
            #endregion

            #region "Constructor..."
            /// <summary>
            /// Uses the same YES rule as the password policy flags: a present element with any
            /// other text, including an empty one, turns that permission off.
            /// </summary>
            internal ConcurrentLoginSetting(XPathNavigator xpNav_Configuration)
            {
                XPathNavigator xpNav_ConcurrentLoginSettings = null ;
                XPathNavigator xpNav_AllowConcurrentLogIns = null ;
                XPathNavigator xpNav_AllowMultipleSessionsOnSameMachine = null ;
                XPathNavigator xpNav_AllowImpersonationByAdmins = null;

                try
                {
                    if (xpNav_Configuration != null)
                    {
                        xpNav_ConcurrentLoginSettings = xpNav_Configuration.SelectSingleNode("CONCURRENTLOGINSETTINGS");
                        if (xpNav_ConcurrentLoginSettings != null)
                        {
                            xpNav_AllowConcurrentLogIns = xpNav_ConcurrentLoginSettings.SelectSingleNode("ALLOWCONCURRENTLOGINS");
                            if (xpNav_AllowConcurrentLogIns != null)
                            {
                                if (xpNav_AllowConcurrentLogIns.Value.ToUpper() == "YES")
                                    m_ConcurrentLoginsAllowed = true;
                                else
                                    m_ConcurrentLoginsAllowed = false;
                            }
                            xpNav_AllowMultipleSessionsOnSameMachine = xpNav_ConcurrentLoginSettings.SelectSingleNode("ALLOWMULTIPLESESSIONSONSAMEMACHINE");
                            if (xpNav_AllowMultipleSessionsOnSameMachine != null)
                            {
                                if (xpNav_AllowMultipleSessionsOnSameMachine.Value.ToUpper() == "YES")
                                    m_MultipleSessionsAllowdOnSameMachine = true;
                                else
                                    m_MultipleSessionsAllowdOnSameMachine = false;
                            }


                            // The element name read is singular, ALLOWIMPERSONATIONBYADMIN, while
                            // the local variable's name is plural.
                            xpNav_AllowImpersonationByAdmins = xpNav_ConcurrentLoginSettings.SelectSingleNode("ALLOWIMPERSONATIONBYADMIN");
                            if (xpNav_AllowImpersonationByAdmins != null)
                            {
                                if (xpNav_AllowImpersonationByAdmins.Value.ToUpper() == "YES")
                                    m_ImpersonationByAdminAllowed = true;
                                else
                                    m_ImpersonationByAdminAllowed = false;
                            }
                        }
                    }
                }
                finally
                {
                    // Clearing these locals does not affect the fields already set. The finally
                    // block runs whether or not a read throws, and any exception still propagates
                    // to LoadTenantSettings and on out of the TenantSettings constructor.
                    xpNav_ConcurrentLoginSettings = null;
                    xpNav_AllowConcurrentLogIns = null ;
                    xpNav_AllowMultipleSessionsOnSameMachine = null ;
                    xpNav_AllowImpersonationByAdmins = null;
                }
            }
            #endregion
        }
        #endregion

        #endregion
    }

}
