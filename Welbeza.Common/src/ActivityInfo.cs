/*
 * Holds an activity ID, a level ID and a start date, with equality decided by the two IDs alone.
 */
using System;

namespace Welbeza
{
    /// <summary>
    /// Generic lookups such as List&lt;ActivityInfo&gt;.Contains use the Equals below, because the
    /// class implements IEquatable&lt;ActivityInfo&gt;.
    /// </summary>
    public class ActivityInfo : IEquatable<ActivityInfo>
    {
        private string m_ActivityID;
        private string m_LevelID;
        private DateTime m_StartDate;
        public string ActivityID
        {
            get
            {
                return this.m_ActivityID;
            }

            set
            {
                this.m_ActivityID = value;
            }
        }

        public string LevelID
        {
            get
            {
                return this.m_LevelID;
            }

            set
            {
                this.m_LevelID = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return this.m_StartDate;
            }

            set
            {
                this.m_StartDate = value;
            }
        }
        /// <summary>
        /// Leaves both IDs null and StartDate at DateTime.MinValue.
        /// </summary>
        public ActivityInfo()
        {

        }
        public ActivityInfo(string ActivityID, string LevelID)
        {
            this.m_ActivityID = ActivityID;
            this.m_LevelID = LevelID;
            // new DateTime(1, 1, 1) equals DateTime.MinValue, the same value the parameterless
            // constructor leaves.
            this.m_StartDate = new DateTime(1, 1, 1);
        }
        public ActivityInfo(string ActivityID, string LevelID, DateTime StartDate)
        {
            this.m_ActivityID = ActivityID;
            this.m_LevelID = LevelID;
            this.m_StartDate = StartDate;
        }
        /// <summary>
        /// Copies the three values; a null AInfo throws NullReferenceException.
        /// </summary>
        public ActivityInfo(ActivityInfo AInfo)
        {
            this.m_ActivityID = AInfo.ActivityID;
            this.m_LevelID = AInfo.LevelID;
            this.m_StartDate = AInfo.StartDate;
        }
        /// <summary>
        /// Compares ActivityID and LevelID with case-sensitive ordinal string equality and ignores
        /// StartDate, so two entries differing only by date are equal; two null IDs also count as
        /// equal, and a null argument gives false.
        /// </summary>
        public bool Equals(ActivityInfo obj)
        {
            if (obj != null)
            {
                if ((this.m_ActivityID == obj.ActivityID) && (this.m_LevelID == obj.LevelID))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }
}
