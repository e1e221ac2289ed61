/*
 * Holds the session values that the derived facades send with their service calls. The
 * constructors chain: the six-argument one calls the five-argument one, which calls the
 * four-argument one. Each longer form sets the shorter form's values first and then its own, and a
 * value no constructor sets stays null.
 */
using System;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The base of the facades: the session of the page that calls them.
    /// </summary>
    public class BaseFacade
    {
        /// <summary>
        /// The IDs are kept as strings. The facades convert them to ulong only when they build a
        /// header, so a non-numeric value fails at that call rather than here.
        /// </summary>
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string TenantName { get; set; }
        public string CurrentLanguage { get; set; }
        public string SolutionName { get; set; }
        public string ThemeName { get; set; }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.CurrentLanguage = CurrentLanguage;
        }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : this(SessionID, UserID, TenantName, CurrentLanguage)
        {
            this.SolutionName = SolutionName;
        }

        public BaseFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName, string ThemeName)
            : this(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
            this.ThemeName = ThemeName;
        }
    }
}
