/*
 * Declares the remote contract for fetching, paging, comparing, deleting and archiving logged
 * changes of business objects. The four string properties carry the caller's session, user, tenant
 * and language beside the method arguments. Each method's return value only reports the outcome,
 * and the requested XML comes back through its out parameters.
 */
namespace Welbeza
{
    /// <summary>
    /// The .NET Remoting interface of the BusinessEvents server, which BusinessEvent reaches at
    /// tcp://BusinessEventsServerIP:BusinessEventsTCPChannelPortNumber/BusinessEvents. Every
    /// method returns null on success or error XML.
    /// </summary>
    public interface IBusinessEventsServer
    {
        string SessionID { get; set; }
        string UserID { get; set; }
        string TenantName { get; set; }
        string Language { get; set; }

        /// <summary>
        /// Returns the single change that SequenceNumber picks for ObjectId, as XML in ChangeXML.
        /// </summary>
        string GetChange(ulong ObjectId, ulong SequenceNumber, string SolutionName, string InitiatedObjectName, string InitiatedType, out string ChangeXML);
        /// <summary>
        /// FilterXML narrows the list, and ChangeXMLRequired says whether each entry carries its
        /// change XML.
        /// </summary>
        string GetAllChanges(ulong ObjectId, string SolutionName, string InitiatedObjectName, string FilterXML, bool ChangeXMLRequired, out string ChangeListXML);
        /// <summary>
        /// Same as GetAllChanges, but returns only page PageNumber of PageSize entries.
        /// </summary>
        string GetChangesByPage(ulong ObjectId, string SolutionName, string InitiatedObjectName, string FilterXML, bool ChangeXMLRequired, ulong PageSize, ulong PageNumber, out string ChangeListXML);
        /// <summary>
        /// These three act on whatever FilterXML selects and return no data.
        /// </summary>
        string DeleteAllChanges(string FilterXML);
        string DeleteChangeLog(string FilterXML);
        string ArchiveChanges(string FilterXML);
        /// <summary>
        /// Compares the changes at the two sequence numbers, and returns the comparison and a
        /// configuration XML.
        /// </summary>
        string CompareXMLsInRange(ulong ObjectID, string SolutionName, string InitiatedObjectName, string InitiatedType, ulong RightHandSequenceNumber, ulong LeftHandSequenceNumber, out string ComparisionResultXML, out string ConfigXML);
        string GetFieldChangesInRange(ulong RSeqNum, ulong LSeqNum, string SelectedObjectID, string FieldName, string ObjectType, string ObjectTypeName, string RelationshipName, string ListConfigurationMXL,
            ulong ObjectID, string SolutionName, string FormWidgetName, string InitiatedObjectName, string InitiatedObjectType, out string FieldChangeXML);
        /// <summary>
        /// The ByRelationship variants add RelationshipNames to their counterparts above.
        /// </summary>
        string GetChangeByRelationship(ulong ObjectId, ulong SequenceNumber, string SolutionName, string InitiatedObjectName, string InitiatedType, string RelationshipNames, out string ChangeXML);
        string GetAllChangesByRelationship(ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType, string FilterXML, bool ChangeXMLRequired, string RelationshipNames, out string ChangeListXML);
        string GetChangesByPageByRelationship(ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType, string FilterXML, bool ChangeXMLRequired, ulong PageSize, ulong PageNumber, string RelationshipNames, out string ChangeListXML);
    }
}
