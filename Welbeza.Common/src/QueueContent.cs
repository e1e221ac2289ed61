using System;

namespace Welbeza
{
    /// <summary>
    /// One business-object change as BusinessEvent.AppendChange and AppendChangeByRelationship
    /// send it to the MSMQ queue at QueuePath (BinaryMessageFormatter, so it must stay
    /// [Serializable]). The BusinessEvents service reads it from there.
    /// </summary>
    [Serializable]
    public class QueueContent
    {
        public string SessionID;
        public string UserID;
        public string TenantName;
        public string Language;
        public string SolutionName;
        public string InitiatedObjectName;
        public string InitiatedType;
        public string ChangeByID;
        public string ChangeByName;
        public string ChangeXMLType;
        public string ChangeXML;
        public string ConfigurationXMLType;
        public string ConfigXML;
        public DateTime ChangeDate;
        public int RetryCount;
        public bool TrackAllRelationships;
        public string RelationshipNames;

        public QueueContent(string sessionid, string userid, string tenantname, string language)
        {
            SessionID = sessionid;
            UserID = userid;
            TenantName = tenantname;
            Language = language;
        }
    }
}
