/*
 * Extends WelbezaBase with a Language property that reads and writes the inherited
 * CurrentLanguage, and with a SolutionName kept only here. Every constructor passes its identity
 * values to the base. The forms without a SolutionName leave it null until the setter is used.
 */
using System;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// Base of the engine classes: 019's WelbezaBase (UserID, CurrentLanguage, TenantName, SessionID) with the
    /// Language and SolutionName the engines read.
    /// </summary>
    public class ALBaseEngine : WelbezaBase
    {
        private string m_SolutionName;

        /// <summary>
        /// Language is an alias rather than a copy: setting it changes the base class's
        /// CurrentLanguage.
        /// </summary>
        public string Language
        {
            get { return CurrentLanguage; }
            set { CurrentLanguage = value; }
        }

        public string SolutionName
        {
            get { return m_SolutionName; }
            set { m_SolutionName = value; }
        }

        /// <summary>
        /// This constructor calls the base class's parameterless constructor, and SolutionName
        /// stays null.
        /// </summary>
        public ALBaseEngine()
        {
        }

        public ALBaseEngine(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        public ALBaseEngine(UInt64 UserID, string Language, string TenantName, string SolutionName) : base(UserID, Language, TenantName)
        {
            m_SolutionName = SolutionName;
        }

        public ALBaseEngine(UInt64 SessionID, UInt64 UserID, string Language, string TenantName) : base(SessionID, UserID, Language, TenantName)
        {
        }

        public ALBaseEngine(UInt64 SessionID, UInt64 UserID, string Language, string TenantName, string SolutionName) : base(SessionID, UserID, Language, TenantName)
        {
            m_SolutionName = SolutionName;
        }
    }
}
