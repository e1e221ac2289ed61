/*
 * Permanently removes trashed folders (SECTION rows), digital assets and collections from the
 * recycle bin, and only for a user who is an administrator or in the administrator group.
 * MarkAllForPermanentDelete changes every trashed row from MARKEDASDELETED 1 to 2.
 * MarkForPermanentDelete does the same for caller-chosen IDs and, when folders are chosen, for
 * every trashed item found beneath those folders. Each method checks rights, reads names and paths
 * through OMInterface.GetHierarchialData when it needs them, sends a single ENTITY BATCHUPDATE
 * through an OperationQueue, and stamps an audit only after that update succeeds. The shared
 * fields OMIObj, ErrorXML and ALEngineErrorObj carry the interface, the last step's error text and
 * the collected errors between those steps. FormatIDList reduces the caller's comma lists to
 * digit-only IDs before they are placed into IN and NOTIN filters.
 */
#region USING DIRECTIVES

using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;

using Welbeza.Services.Engines.AuditsEngine;

//Custom References

//ALLibrary References
using Welbeza.Framework;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
 /// <summary>
 /// This engine permanently removes items from the recycle bin and writes audit entries when the
 /// tenant has auditing enabled. Both public methods return null on success and error collection
 /// XML otherwise.
 /// </summary>
 public class RecycleBin : ALBaseEngine
    {
        #region Member variables

        const ulong EveryOneID = 500;
        /// <summary>
        /// Each public method replaces this with a new queue just before its update; the queue
        /// holds a single BATCHUPDATE operation.
        /// </summary>
        OperationQueue QMQueueObj;
        /// <summary>
        /// Rebuilt in each public method; it carries the ENTITYCOLLECTION document as its INPUTXML
        /// parameter.
        /// </summary>
        Operation OperObj;
        /// <summary>
        /// Each public method recreates this at its start with the engine's user, language and
        /// tenant, then uses it for every read and for the update in that call.
        /// </summary>
        Welbeza.Framework.OMInterface OMIObj;
        /// <summary>
        /// Holds the error text returned by the most recent helper call; null means that call
        /// succeeded. Each step overwrites it, so it must be tested right after the call that set
        /// it and before the next call.
        /// </summary>
        private string ErrorXML;
        /// <summary>
        /// Filled from the queue and passed by reference to Execute; it is not read again after
        /// that call in either method.
        /// </summary>
        private string OperationXML;
        /// <summary>
        /// Created once per engine instance, so both public methods append their error codes to the
        /// same object and return its ErrorCollectionXML on every failure path.
        /// </summary>
        private ALEngineError ALEngineErrorObj;
        /// <summary>
        /// Supplies the administrator check and the tenant setting lookup, and is built with the
        /// same user, language and tenant as the base engine.
        /// </summary>
        private CommonFunctions CommonFunctionsObj;
        #endregion
        #region Constructor

         /// <summary>
        /// Constructor
        /// </summary>
        ///<param name="UserID"></param>
        ///<param name="Language"></param>
        ///<param name="TenantName"></param>
        public RecycleBin(UInt64 UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // Only the error collector and the helper are created here; the OMInterface is built
            // per call inside each public method instead.
            this.ALEngineErrorObj = new ALEngineError();
            this.CommonFunctionsObj = new CommonFunctions(UserID,Language ,TenantName);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Deletes all recycle bin mark as deleted items from database 
        /// </summary>
        /// <returns></returns>
        public string MarkAllForPermanentDelete()
        {
            // Filled by reference from the administrator check; it stays false unless that check
            // sets it.
            bool isAdmin = false;
            string returnXML = null;
            StringBuilder strBuilderDelete = null;
            // Receives the hierarchical search result by reference from GetHierarchialData and
            // stays null unless the audit read runs.
            string filter = null;
            XPathDocument xPathDocSection = null;
            // Stays null unless auditing is enabled and the read succeeds; the update step later
            // uses that null to choose between a targeted and an unconditional batch.
            XPathNavigator naviSection = null;
            XPathNodeIterator nodeIterator = null;
            // Holds the search query text first and then the audit log document. It is non-null at
            // the end only when there is an audit entry to stamp.
            StringBuilder strBuilderAuditLogData = null;
            XPathNavigator navi = null;
            string itemID = null;
            string itemPath = null;
            string itemName = null;
            Audits auditObj = null;
            string auditLogData = null;
            string isAuditsEnabled = null;
            try
            {
                // Built before the rights check, so even a rejected call constructs an interface.
                // It uses the engine's own user, language and tenant.
                this.OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                // A failed lookup is reported separately from a confirmed non-administrator. Both
                // stop before anything is read or changed.
                if ((this.ErrorXML = this.CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref isAdmin)) == null)
                {
                    if (!isAdmin)
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", this.GetType().ToString(), "MarkAllForPermanentDelete");
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    // The check's own error XML is passed along, so the returned collection
                    // carries both this method's code and the underlying cause.
                    this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CHECK_WHETHER_USER_IS_ADMIN_FAILED", this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }
                // 1024 is only the initial capacity; the builder grows as entity blocks are
                // appended.
                strBuilderDelete = new StringBuilder(1024);
                // AuthorizationRequired='FALSE' skips per-item checks. The administrator check
                // above is the only gate.
                strBuilderDelete.Append("<ENTITYCOLLECTION ForbidPartialBatchUpdate='TRUE' AuthorizationRequired='FALSE'>");
                // The setting comes back through the ref argument and the call's return value is
                // not inspected, so whatever lands in isAuditsEnabled decides the branch below.
                CommonFunctionsObj.GetTenantSetting(this.TenantName, "AUDITSSETTINGS/AUDITSENABLED", ref isAuditsEnabled);
                // The tenant setting counts as on only when it equals "TRUE", ignoring case. A
                // missing or empty value means auditing is off.
                if (!String.IsNullOrEmpty(isAuditsEnabled) && isAuditsEnabled.ToUpper() == "TRUE")
                {
                    // The read uses the framework's SEARCH dialect: the top level selects the bin
                    // row itself, and nested RELATIONSHIP blocks select that row's trashed
                    // children.
                    strBuilderAuditLogData = new StringBuilder(512);
                    // RECYCLEBINID NOTEQUALTO 0 selects the bin row. The three format arguments
                    // fill the SESSIONINFO attributes in the order UserID, TenantName, Language.
                    strBuilderAuditLogData.AppendFormat(@"<SEARCH>
	                                                    <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                    <TARGETENTITY>
                                                            <FILTERLIST>
	                                                        <FILTER>
		                                                        <EXPRESSION>RECYCLEBINID</EXPRESSION>
		                                                        <OPERATOR>NOTEQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>RECYCLEBINID</FIELDNAME>
				                                                    <ALIAS>RECYCLEBINID</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>"
                            , UserID, TenantName, Language);

                    // Folders are read with ID, NAME and PATH. MARKEDASDELETED EQUALTO 1 limits
                    // them to items still in the bin, the same condition the update below uses, so
                    // the audit lists exactly the rows that the update targets.
                    strBuilderAuditLogData.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                                <FILTERLIST>
				                                                <FILTER>
					                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                                <OPERATOR>EQUALTO</OPERATOR>
					                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                    </RELATIONSHIP>
                                                                ");

                    // Assets carry no PATH here, so the nested SECTION_DIGITALASSET relationship
                    // fetches the owning folder, and that folder's PATH labels the asset in the
                    // audit.
                    strBuilderAuditLogData.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
			                                                <FILTERLIST>
				                                                <FILTER>
					                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                                <OPERATOR>EQUALTO</OPERATOR>
					                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                                <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>SECTIONID</FIELDNAME>
					                                                    <ALIAS>SECTIONID</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>NAME</FIELDNAME>
					                                                    <ALIAS>NAME</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>PATH</FIELDNAME>
					                                                    <ALIAS>PATH</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
                                                            </RELATIONSHIP>
                                                    </RELATIONSHIP>");

                    // Collections follow the asset layout, with SECTION_COLLECTION supplying the
                    // owning folder's PATH.
                    strBuilderAuditLogData.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
			                                                <FILTERLIST>
				                                                <FILTER>
					                                                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                                <OPERATOR>EQUALTO</OPERATOR>
					                                                <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                                <ALIAS>COLLECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                            </SELECTLIST>
                                                            <RELATIONSHIP NAME='SECTION_COLLECTION'>
                                                                <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>SECTIONID</FIELDNAME>
					                                                    <ALIAS>SECTIONID</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>NAME</FIELDNAME>
					                                                    <ALIAS>NAME</ALIAS>
				                                                    </EXPRESSION>
                                                                    <EXPRESSION>
					                                                    <FIELDNAME>PATH</FIELDNAME>
					                                                    <ALIAS>PATH</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
                                                            </RELATIONSHIP>
                                                    </RELATIONSHIP>");

                    // This closes TARGETENTITY and SEARCH. The XPaths below expect the result
                    // nested as RECYCLEBINCOLLECTION/RECYCLEBIN with each relationship's rows
                    // beneath it.
                    strBuilderAuditLogData.Append(@"    </TARGETENTITY>
                                            </SEARCH>");

                    // On success filter holds the result XML, which is parsed straight away. On
                    // failure the method returns before any update is sent.
                    this.ErrorXML = OMIObj.GetHierarchialData(strBuilderAuditLogData.ToString(), ref filter);
                    if (this.ErrorXML != null)
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_RECYCLEBIN_READ_FAILED", this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                        returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return returnXML;
                    }
                    // The result is loaded into a read-only XPathDocument because it is queried
                    // many times: three existence checks, three item loops and three more checks
                    // when the update is built.
                    xPathDocSection = new XPathDocument(new StringReader(filter));
                    naviSection = xPathDocSection.CreateNavigator();

                    // When auditing is on and the bin holds no trashed folder, asset or
                    // collection, the method returns null as success. It sends no update and
                    // writes no audit.
                    if (naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION") == null &&
                        naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET") == null &&
                        naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION") == null)
                        return null;


                    // A new builder replaces the query text, which is no longer needed once the
                    // result is parsed. From here on it holds the audit document.
                    strBuilderAuditLogData = new StringBuilder();
                    strBuilderAuditLogData.Append("<AUDITLOG>");
                    // UserID and SessionID are concatenated directly into the element text, with
                    // no escaping.
                    strBuilderAuditLogData.Append("<AUDITLOG_USER TYPE=\"RELATION\">" + this.UserID + "</AUDITLOG_USER>");
                    strBuilderAuditLogData.Append("<SESSIONID>" + this.SessionID + "</SESSIONID>");
                    strBuilderAuditLogData.Append("<LOGDESCRIPTION>Empty Recyclebin</LOGDESCRIPTION>");
                    // The root bin row's ID becomes the audited entity. A missing node throws
                    // inside the try block.
                    navi = naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID");
                    // AUDITLOG_DAM is opened twice, first as an element marked as a relation and
                    // then as the record inside it. The closing tags at the end mirror this
                    // pairing.
                    strBuilderAuditLogData.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                    strBuilderAuditLogData.Append("<AUDITLOG_DAM>");
                    // navi.Value is the bin row's ID as text. It goes in unescaped, like the user
                    // and session IDs.
                    strBuilderAuditLogData.Append("<ENTITY_ID>" + navi.Value + "</ENTITY_ID>");
                    strBuilderAuditLogData.Append("<LOGDESCRIPTION>Empty Recyclebin</LOGDESCRIPTION>");
                    strBuilderAuditLogData.Append("<ENTITY_NAME>RECYCLEBIN</ENTITY_NAME>");
                    // Each trashed item becomes one ITEM element inside AUDITDETAILS.
                    strBuilderAuditLogData.Append("<ADDITIONAL_INFORMATION>");
                    strBuilderAuditLogData.Append("<AUDITDETAILS>");

                    // One ITEM is written per trashed folder, in document order, before any asset
                    // or collection.
                    nodeIterator = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION");
                    while (nodeIterator.MoveNext())
                    {
                        // SelectSingleNode returns null for a missing child and reading Value on
                        // null throws. That exception happens before the update is sent, so
                        // nothing is changed.
                        itemID = nodeIterator.Current.SelectSingleNode("SECTIONID").Value;
                        itemName = nodeIterator.Current.SelectSingleNode("NAME").Value;
                        itemPath = nodeIterator.Current.SelectSingleNode("PATH").Value;
                        // Names and paths are passed through TrimAndReplaceSpecialChars before
                        // going into the XML attributes.
                        strBuilderAuditLogData.AppendFormat("<ITEM Type=\"SECTION\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                    }

                    // The same ITEM layout is used for assets, typed DIGITALASSET.
                    nodeIterator = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET");
                    while (nodeIterator.MoveNext())
                    {
                        itemID = nodeIterator.Current.SelectSingleNode("DIGITALASSETID").Value;
                        itemName = nodeIterator.Current.SelectSingleNode("NAME").Value;
                        // The asset's path is its owning folder's path, reached through the
                        // SECTION_DIGITALASSET relationship.
                        itemPath = nodeIterator.Current.SelectSingleNode("SECTION_DIGITALASSET/SECTION/PATH").Value;
                        strBuilderAuditLogData.AppendFormat("<ITEM Type=\"DIGITALASSET\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                    }

                    // Collections are listed last, typed COLLECTION.
                    nodeIterator = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION");
                    while (nodeIterator.MoveNext())
                    {
                        itemID = nodeIterator.Current.SelectSingleNode("COLLECTIONID").Value;
                        itemName = nodeIterator.Current.SelectSingleNode("NAME").Value;
                        // As with assets, the path shown is the owning folder's PATH, taken
                        // through SECTION_COLLECTION.
                        itemPath = nodeIterator.Current.SelectSingleNode("SECTION_COLLECTION/SECTION/PATH").Value;
                        strBuilderAuditLogData.AppendFormat("<ITEM Type=\"COLLECTION\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                    }

                    // These tags close the elements in reverse order of opening. The two
                    // AUDITLOG_DAM closes match the outer relation element and the inner record.
                    strBuilderAuditLogData.Append("</AUDITDETAILS>");
                    strBuilderAuditLogData.Append("</ADDITIONAL_INFORMATION>");
                    strBuilderAuditLogData.Append("</AUDITLOG_DAM>");
                    strBuilderAuditLogData.Append("</AUDITLOG_DAM>");
                    strBuilderAuditLogData.Append("</AUDITLOG>");

                }
                // naviSection is set only when the audit read above ran. Its results are then used
                // to leave out empty entity kinds.
                if (naviSection != null)
                { 
                    // For example, with two trashed assets and no trashed folders or collections,
                    // only the DIGITALASSET block is emitted and the batch touches one entity
                    // type.
                    if (naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION") != null)
                    {
                        // The element name selects the entity type, its FILTERLIST selects the
                        // rows, and the sibling MARKEDASDELETED element is the value written to
                        // those rows.
                        strBuilderDelete.Append("<SECTION>");
                        strBuilderDelete.Append("<FILTERLIST>");
                        strBuilderDelete.Append("<FILTER>");
                        strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                        strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                        strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                        strBuilderDelete.Append("</FILTER>");
                        strBuilderDelete.Append("</FILTERLIST>");
                        // The value 2 marks the item as permanently deleted. Only rows still in
                        // the bin, with the value 1, are changed.
                        strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                        strBuilderDelete.Append("</SECTION>");
                    }

                    // This asset block is added only when the audit read returned at least one
                    // DIGITALASSET row.
                    if (naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET") != null)
                    {
                        strBuilderDelete.Append("<DIGITALASSET>");
                        strBuilderDelete.Append("<FILTERLIST>");
                        strBuilderDelete.Append("<FILTER>");
                        strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                        strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                        strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                        strBuilderDelete.Append("</FILTER>");
                        strBuilderDelete.Append("</FILTERLIST>");
                        strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                        strBuilderDelete.Append("</DIGITALASSET>");
                    }

                    // This collection block is added only when the audit read returned at least
                    // one COLLECTION row.
                    if (naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION") != null)
                    {
                        strBuilderDelete.Append("<COLLECTION>");
                        strBuilderDelete.Append("<FILTERLIST>");
                        strBuilderDelete.Append("<FILTER>");
                        strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                        strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                        strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                        strBuilderDelete.Append("</FILTER>");
                        strBuilderDelete.Append("</FILTERLIST>");
                        strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                        strBuilderDelete.Append("</COLLECTION>");
                    }
                }
                else
                {
                    // With auditing off there was no read, so all three blocks are sent. The
                    // MARKEDASDELETED EQUALTO 1 filter in each block decides which rows change.
                    strBuilderDelete.Append("<SECTION>");
                    strBuilderDelete.Append("<FILTERLIST>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("</FILTERLIST>");
                    strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    strBuilderDelete.Append("</SECTION>");
                    strBuilderDelete.Append("<DIGITALASSET>");
                    strBuilderDelete.Append("<FILTERLIST>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("</FILTERLIST>");
                    strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    strBuilderDelete.Append("</DIGITALASSET>");
                    strBuilderDelete.Append("<COLLECTION>");
                    strBuilderDelete.Append("<FILTERLIST>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("</FILTERLIST>");
                    strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    strBuilderDelete.Append("</COLLECTION>");
                }
                // Without this closing tag the INPUTXML would not be well-formed; it must come
                // after every entity block.
                strBuilderDelete.Append("</ENTITYCOLLECTION>");

                // The queue holds this single operation, and Execute runs the queue's XML.
                QMQueueObj = new OperationQueue(true);
                // ENTITY and BATCHUPDATE name the target and the operation, and INPUTXML carries
                // the whole ENTITYCOLLECTION document.
                OperObj = new Operation("ENTITY", "BATCHUPDATE", true);
                OperObj.AddParameter("INPUTXML", strBuilderDelete.ToString());
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                // Execute returns null on success. Any returned text counts as failure and is
                // wrapped under this method's deletion error code.
                this.ErrorXML = this.OMIObj.Execute(ref OperationXML);
                if (this.ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CONTENT_DELETION_FAILED", this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                    returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return returnXML;
                }

                // The audit builder is non-null only when auditing is enabled and something was
                // found. It is stamped only after the update succeeds.
                if (strBuilderAuditLogData != null)
                {
                    // Audits receives the session ID as well as the user, language and tenant,
                    // matching the SESSIONID written into the log.
                    auditObj = new Welbeza.Services.Engines.AuditsEngine.Audits(UserID, SessionID, this.Language, this.TenantName);
                    auditLogData = strBuilderAuditLogData.ToString();
                    // The category and action strings identify this operation in the audit store.
                    // MarkForPermanentDelete passes a different action string.
                    this.ErrorXML = auditObj.StampAudit(ref auditLogData, true, "DIGITAL LIBRARY", "EMPTY RECYCLEBIN");
                    if (this.ErrorXML != null)
                    {
                        // The update has already been applied at this point, so this error means
                        // only that the audit entry was not stamped.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_STAMPING_AUDIT_ENTRY_FAILED", this.GetType().ToString(), "MarkAllForPermanentDelete", null, ErrorXML);
                        returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return returnXML;
                    }
                }
               
                // ErrorXML is null here, so success returns null.
                return this.ErrorXML;
            }
            catch (Exception ex)
            {
                // Exceptions are logged for the tenant and turned into an error collection. They
                // are never rethrown to the caller.
                returnXML = Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ex);
                // The prepared exception XML is logged under the tenant before returnXML is
                // replaced by the error collection.
                Diagnostic.ExceptionTracing.LogError(TenantName, returnXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_EXCEPTION_CONTENT_DELETION_FAILED", this.GetType().ToString(), "MarkAllForPermanentDelete", ex);
                returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
            }
            // Reached only from the catch block, because every path in the try block returns.
            return returnXML;
        }
        /// <summary>
        /// Empty the recyclebin for selected recyclebin items from the database (permanently)
        /// </summary>
        /// <param name="IDListXML">ID list of items to be deleted from DB</param>
        /// <returns></returns>
        public string MarkForPermanentDelete(string IDListXML)
        {
            // Filled by reference from the administrator check, exactly as in
            // MarkAllForPermanentDelete.
            bool isAdmin = false;
            string returnXML = null;

            // Each ID builder is null when the caller supplied no IDs of that kind. Null or
            // non-null decides which relationships are searched and which update blocks are sent.
            StringBuilder strBuilderSectionID = null;
            StringBuilder strBuilderDigitalAssetID = null;
            StringBuilder strBuilderCollectionID = null;
            // Holds the first search text, then the descendant search text, and finally, as a new
            // builder, the update document.
            StringBuilder strBuilderDelete = null;
            string filter = null;
            // Parses the caller's ID list. tempNavi first walks that list and is later reused for
            // the bin row's RECYCLEBINID node.
            XPathDocument xPathTempDoc = null;
            XPathNavigator tempNavi = null;

            StringBuilder strBuilderAuditLogData = null;

            XPathDocument xPathDocSection = null;
            // Holds the first read's result and is then replaced by the descendant read's result
            // when folders were chosen.
            XPathNavigator naviSection = null;

            XPathNodeIterator nodeIterator = null;
            // Holds the prefix written before each appended ID: null before the first ID of an
            // empty list, otherwise a comma.
            string strComma = null;
            string itemID = null;
            string itemPath = null;
            string itemName = null;
            Welbeza.Services.Engines.AuditsEngine.Audits auditObj = null;
            string auditLogData = null;

            // These three iterators walk the descendant result when folders were chosen.
            // nodeIteratorSection first walks the chosen folders' PATH nodes.
            XPathNodeIterator nodeIteratorSection = null;
            XPathNodeIterator nodeIteratorDigitalAsset = null;
            XPathNodeIterator nodeIteratorCollection = null;
            string isAuditsEnabled = null;
            try
            {
                // Built before the rights check, as in MarkAllForPermanentDelete.
                OMIObj = new Welbeza.Framework.OMInterface(UserID, this.Language, this.TenantName);
                strBuilderDelete = new StringBuilder(1024);
                // A failed lookup and a confirmed non-administrator are reported with different
                // codes, and both return before the ID list is parsed.
                if ((ErrorXML = this.CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref isAdmin)) == null)
                {
                    if (!isAdmin)
                    {
                        this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", this.GetType().ToString(), "MarkForPermanentDelete");
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CHECK_WHETHER_USER_IS_ADMIN_FAILED", this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }

                // IDListXML must be well-formed XML. A null or malformed input throws and is
                // reported through the catch block.
                xPathTempDoc = new XPathDocument(new StringReader(IDListXML));
                // tempNavi is rooted at the document node, so the '*' step in the XPaths below
                // matches whatever the caller's root element is named.
                tempNavi = xPathTempDoc.CreateNavigator();

                // Only the first ID node of each kind is read. Its text is taken as the whole
                // comma-separated list for that kind.
                if (tempNavi.SelectSingleNode("*/SECTIONIDCOLLECTION/SECTIONID") != null)
                {
                    // For example, a SECTIONID element holding ' 4, 7' becomes '4,7' after
                    // FormatIDList.
                    strBuilderSectionID = new StringBuilder(512);
                    strBuilderSectionID.Append(FormatIDList(tempNavi.SelectSingleNode("*/SECTIONIDCOLLECTION/SECTIONID").Value));
                }

                // Asset IDs are handled like folder IDs. An absent element leaves the builder
                // null, so no asset relationship is searched.
                if (tempNavi.SelectSingleNode("*/DIGITALASSETIDCOLLECTION/DIGITALASSETID") != null)
                {
                    strBuilderDigitalAssetID = new StringBuilder(512);
                    strBuilderDigitalAssetID.Append(FormatIDList(tempNavi.SelectSingleNode("*/DIGITALASSETIDCOLLECTION/DIGITALASSETID").Value));
                }

                // Collection IDs follow the same rule; a null builder means no collection
                // relationship and no COLLECTION update block.
                if (tempNavi.SelectSingleNode("*/COLLECTIONIDCOLLECTION/COLLECTIONID") != null)
                {
                    strBuilderCollectionID = new StringBuilder(512);
                    strBuilderCollectionID.Append(FormatIDList(tempNavi.SelectSingleNode("*/COLLECTIONIDCOLLECTION/COLLECTIONID").Value));
                }

                // The first read fetches only the chosen items that exist in the bin, with the
                // names and paths used for the audit and for the descendant search. No
                // MARKEDASDELETED filter is applied here, unlike in the descendant query.
                strBuilderDelete.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                <TARGETENTITY>
                                                        <FILTERLIST>
	                                                        <FILTER>
		                                                        <EXPRESSION>RECYCLEBINID</EXPRESSION>
		                                                        <OPERATOR>NOTEQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
				                                                <ALIAS>RECYCLEBINID</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>", this.UserID, this.TenantName, this.Language);

                // A relationship is queried only when IDs of that kind were supplied. This keeps
                // an empty IN () list out of the search.
                if (strBuilderSectionID != null)
                {
                    // The list is placed inside parentheses, so '4,7' becomes the filter value
                    // '(4,7)'.
                    strBuilderDelete.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>SECTIONID</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>SECTIONID</FIELDNAME>
					                                            <ALIAS>SECTIONID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>PATH</FIELDNAME>
					                                            <ALIAS>PATH</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                        </RELATIONSHIP>
                                                            ", strBuilderSectionID.ToString());
                }

                if (strBuilderDigitalAssetID != null)
                {
                    // Assets chosen by ID are read together with their owning folder, whose PATH
                    // is used only for the audit entry.
                    strBuilderDelete.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                            <ALIAS>DIGITALASSETID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        </RELATIONSHIP>", strBuilderDigitalAssetID.ToString());
                }

                if (strBuilderCollectionID != null)
                {
                    // Chosen collections are read with their owning folder through
                    // SECTION_COLLECTION, just as assets are.
                    strBuilderDelete.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>COLLECTIONID</EXPRESSION>
					                                            <OPERATOR>IN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                            <ALIAS>COLLECTIONID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SECTION_COLLECTION'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                        </RELATIONSHIP>
                                                        </RELATIONSHIP>", strBuilderCollectionID.ToString());
                }

                // Both relationship-free and relationship-bearing queries close here, so a call
                // that supplies no IDs still sends a well-formed search for the bin row alone.
                strBuilderDelete.Append(@"    </TARGETENTITY>
                                        </SEARCH>");

                // This read runs even when auditing is off. Its folder paths drive the descendant
                // search.
                this.ErrorXML = OMIObj.GetHierarchialData(strBuilderDelete.ToString(), ref filter);
                if (this.ErrorXML != null)
                {
                    // Nothing has been updated yet, so a failed read changes no rows.
                    this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_RECYCLEBIN_READ_FAILED", this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                    returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return returnXML;
                }
                // filter now holds the first read's result, which serves both the audit rows and
                // the chosen folders' paths.
                xPathDocSection = new XPathDocument(new StringReader(filter));
                naviSection = xPathDocSection.CreateNavigator();

                // The flag is read once here and tested again at each later audit step, so all
                // those steps agree on whether auditing is on.
                CommonFunctionsObj.GetTenantSetting(this.TenantName, "AUDITSSETTINGS/AUDITSENABLED", ref isAuditsEnabled);
                if (!String.IsNullOrEmpty(isAuditsEnabled) && isAuditsEnabled.ToUpper() == "TRUE")
                {
                    // The audit document is opened here and AUDITDETAILS is left open, because
                    // descendant items may be added after the second read.
                    strBuilderAuditLogData = new StringBuilder();
                    strBuilderAuditLogData.Append("<AUDITLOG>");
                    strBuilderAuditLogData.Append("<AUDITLOG_USER TYPE=\"RELATION\">" + this.UserID + "</AUDITLOG_USER>");
                    strBuilderAuditLogData.Append("<SESSIONID>" + this.SessionID + "</SESSIONID>");
                    strBuilderAuditLogData.Append("<LOGDESCRIPTION>Delete content permanently</LOGDESCRIPTION>");
                    // This assumes the bin row exists. If RECYCLEBINID is missing, tempNavi is
                    // null and the exception goes to the catch block.
                    tempNavi = naviSection.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID");
                    strBuilderAuditLogData.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                    strBuilderAuditLogData.Append("<AUDITLOG_DAM>");
                    // tempNavi.Value is the bin row's ID and becomes the audited entity, as in
                    // MarkAllForPermanentDelete.
                    strBuilderAuditLogData.Append("<ENTITY_ID>" + tempNavi.Value + "</ENTITY_ID>");
                    strBuilderAuditLogData.Append("<LOGDESCRIPTION>Delete content permanently</LOGDESCRIPTION>");
                    strBuilderAuditLogData.Append("<ENTITY_NAME>RECYCLEBIN</ENTITY_NAME>");
                    strBuilderAuditLogData.Append("<ADDITIONAL_INFORMATION>");
                    strBuilderAuditLogData.Append("<AUDITDETAILS>");

                    // These ITEM rows are the items that were chosen by ID and found in the bin.
                    nodeIterator = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION");
                    while (nodeIterator.MoveNext())
                    {
                        itemID = nodeIterator.Current.SelectSingleNode("SECTIONID").Value;
                        itemName = nodeIterator.Current.SelectSingleNode("NAME").Value; ;
                        itemPath = nodeIterator.Current.SelectSingleNode("PATH").Value;
                        strBuilderAuditLogData.AppendFormat("<ITEM Type=\"SECTION\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                    }

                    // Chosen assets are listed with their owning folder's path, reached through
                    // SECTION_DIGITALASSET.
                    nodeIterator = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET");
                    while (nodeIterator.MoveNext())
                    {
                        itemID = nodeIterator.Current.SelectSingleNode("DIGITALASSETID").Value;
                        itemName = nodeIterator.Current.SelectSingleNode("NAME").Value; ;
                        itemPath = nodeIterator.Current.SelectSingleNode("SECTION_DIGITALASSET/SECTION/PATH").Value;
                        strBuilderAuditLogData.AppendFormat("<ITEM Type=\"DIGITALASSET\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                    }

                    // Chosen collections are listed the same way, with the owning folder's path
                    // from SECTION_COLLECTION.
                    nodeIterator = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION");
                    while (nodeIterator.MoveNext())
                    {
                        itemID = nodeIterator.Current.SelectSingleNode("COLLECTIONID").Value;
                        itemName = nodeIterator.Current.SelectSingleNode("NAME").Value; ;
                        itemPath = nodeIterator.Current.SelectSingleNode("SECTION_COLLECTION/SECTION/PATH").Value;
                        strBuilderAuditLogData.AppendFormat("<ITEM Type=\"COLLECTION\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                    }
                }

                // This second read runs only when folders were chosen. It finds everything trashed
                // that lives beneath each chosen folder's PATH. It must use the paths returned by
                // the first read, so it cannot move before that read.
                if (strBuilderSectionID != null)
                {
                    // The chosen folders' paths are read from the first result before
                    // strBuilderDelete is cleared and naviSection is replaced further down.
                    nodeIteratorSection = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION/PATH");
                    // The builder is cleared and reused. The first query text is no longer needed,
                    // because its result is already parsed into naviSection.
                    strBuilderDelete.Remove(0, strBuilderDelete.Length);
                    // The descendant search has the same root as the first one: the bin row
                    // selected by RECYCLEBINID NOTEQUALTO 0.
                    strBuilderDelete.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
	                                                <TARGETENTITY>
                                                        <FILTERLIST>
	                                                        <FILTER>
		                                                        <EXPRESSION>RECYCLEBINID</EXPRESSION>
		                                                        <OPERATOR>NOTEQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
				                                                <ALIAS>RECYCLEBINID</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>", this.UserID, this.TenantName, this.Language);

                    // NOTIN on the chosen IDs keeps the chosen folders themselves out of the
                    // result, so they are not listed or audited twice. MARKEDASDELETED = 1 limits
                    // the result to items still in the bin.
                    strBuilderDelete.AppendFormat(@"      <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                            <FILTERLIST>
				                                            <FILTER>
					                                            <EXPRESSION>SECTIONID</EXPRESSION>
					                                            <OPERATOR>NOTIN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                            <FILTER>
					                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>", strBuilderSectionID.ToString());

                    while (nodeIteratorSection.MoveNext())
                    {
                        // The trailing backslash makes the prefix match only true subfolders. For
                        // example, with "Root\Pics", the pattern "Root\Pics\" matches
                        // "Root\Pics\2020" but not "Root\Pics2". For folders, the folder itself is
                        // left out by the NOTIN filter above, so no EQUALTO filter is needed. This
                        // PATH filter is added once per chosen folder.
                        strBuilderDelete.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>STARTSWITH</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}\</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        ", ALCommon.TrimAndReplaceSpecialChars(nodeIteratorSection.Current.Value));
                    }

                    // This closes the folder FILTERLIST and selects the SECTIONID, NAME and PATH
                    // fields that the merge loop reads later.
                    strBuilderDelete.Append(@"            </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>SECTIONID</FIELDNAME>
					                                            <ALIAS>SECTIONID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>PATH</FIELDNAME>
					                                            <ALIAS>PATH</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
                                                    </RELATIONSHIP>");

                    // The asset FILTERLIST starts with MARKEDASDELETED EQUALTO 1, like the folder
                    // filter. The NOTIN and path filters are appended after it.
                    strBuilderDelete.Append(@"      <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
			                                            <FILTERLIST>
                                                            <FILTER>
					                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>");

                    // IDs the caller already chose are left out, so they are not added to the ID
                    // list or audited a second time.
                    if (strBuilderDigitalAssetID != null)
                    {
                        // For example, if the caller chose asset 5 and it sits under a chosen
                        // folder, NOTIN (5) keeps it out of this result.
                        strBuilderDelete.AppendFormat(@"      <FILTER>
				                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                <OPERATOR>NOTIN</OPERATOR>
				                                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>", strBuilderDigitalAssetID.ToString());
                    }

                    // The iterator is fetched again because the folder loop above has already used
                    // it up.
                    nodeIteratorSection = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION/PATH");
                    while (nodeIteratorSection.MoveNext())
                    {
                        // Assets are matched on the PATH of their owning folder, reached through
                        // SECTION_DIGITALASSET. STARTSWITH with a backslash catches assets in
                        // subfolders. EQUALTO catches assets stored directly in the chosen folder.
                        strBuilderDelete.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>STARTSWITH</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}\</EXPRESSIONVALUE>
                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                            <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        ", ALCommon.TrimAndReplaceSpecialChars(nodeIteratorSection.Current.Value));
                    }

                    // The selected fields match those read later: DIGITALASSETID and NAME, plus
                    // the owning folder's PATH for the audit.
                    strBuilderDelete.Append(@"            </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                            <ALIAS>DIGITALASSETID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>");

                    // The collection relationship starts with the same MARKEDASDELETED EQUALTO 1
                    // filter as the asset relationship.
                    strBuilderDelete.Append(@"        <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
			                                            <FILTERLIST>
                                                            <FILTER>
					                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>");

                    // Chosen collection IDs are left out, so the list and the audit do not repeat
                    // them.
                    if (strBuilderCollectionID != null)
                    {
                        // The NOTIN value uses the same canonical list that was used for the IN
                        // filter of the first read.
                        strBuilderDelete.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>COLLECTIONID</EXPRESSION>
					                                            <OPERATOR>NOTIN</OPERATOR>
					                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>", strBuilderCollectionID.ToString());
                    }

                    // The iterator is fetched again for the same reason, so each collection filter
                    // sees every chosen folder path.
                    nodeIteratorSection = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION/PATH");
                    while (nodeIteratorSection.MoveNext())
                    {
                        // Collections are matched the same way as assets, through
                        // SECTION_COLLECTION, covering both subfolders and the chosen folder
                        // itself.
                        strBuilderDelete.AppendFormat(@"      <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>STARTSWITH</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}\</EXPRESSIONVALUE>
                                                                <RELATIONSHIPNAME>SECTION_COLLECTION</RELATIONSHIPNAME>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                            <FILTER>
					                                            <EXPRESSION>PATH</EXPRESSION>
					                                            <OPERATOR>EQUALTO</OPERATOR>
					                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <RELATIONSHIPNAME>SECTION_COLLECTION</RELATIONSHIPNAME>
					                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            </FILTER>
                                                        ", ALCommon.TrimAndReplaceSpecialChars(nodeIteratorSection.Current.Value));

                    }

                    // The selected fields match the ones the collection merge loop reads:
                    // COLLECTIONID, NAME and the owning folder's PATH.
                    strBuilderDelete.Append(@"            </FILTERLIST>
                                                        <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                            <ALIAS>COLLECTIONID</ALIAS>
				                                            </EXPRESSION>
                                                            <EXPRESSION>
					                                            <FIELDNAME>NAME</FIELDNAME>
					                                            <ALIAS>NAME</ALIAS>
				                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                        <RELATIONSHIP NAME='SECTION_COLLECTION'>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                        </RELATIONSHIP>
                                                </RELATIONSHIP>");

                    // This closes the descendant search. Its result has the same
                    // RECYCLEBINCOLLECTION/RECYCLEBIN shape as the first read.
                    strBuilderDelete.Append(@"    </TARGETENTITY>
                                        </SEARCH>");

                    // filter is overwritten with the descendant result. The first result is not
                    // needed again, because its paths and audit rows have already been taken.
                    this.ErrorXML = OMIObj.GetHierarchialData(strBuilderDelete.ToString(), ref filter);
                    if (this.ErrorXML != null)
                    {
                        // The update has not been sent yet, so this failure also leaves every row
                        // unchanged.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_RECYCLEBIN_READ_FAILED", this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                        returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return returnXML;
                    }
                    xPathDocSection = new XPathDocument(new StringReader(filter));
                    // From here on every XPath on naviSection reads the descendant result.
                    naviSection = xPathDocSection.CreateNavigator();
                }
                // After the second read, naviSection holds the descendant query and no longer the
                // lookup of the chosen items. Its SECTION nodes are the trashed folders under the
                // chosen ones. Its assets and collections are items inside those folders, or
                // directly in them, that were not picked by ID. Their IDs are appended to the
                // chosen lists, so one batch update removes the whole subtree.
                if (strBuilderSectionID != null)
                {
                    // This merge runs only after the descendant read. Without chosen folders, the
                    // ID lists stay exactly as parsed from the caller.
                    nodeIteratorSection = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_SECTION/SECTION");
                    // The section builder already holds at least one chosen ID, so every appended
                    // ID is prefixed with a comma. For example, "4" followed by children 9 and 11
                    // becomes "4,9,11".
                    if (nodeIteratorSection.Count > 0)
                    {
                        strComma = ",";
                        while (nodeIteratorSection.MoveNext())
                        {
                            // The descendant folder's ID is taken from its SECTIONID child, which
                            // the descendant search selected.
                            strBuilderSectionID.AppendFormat("{0}{1}", strComma, nodeIteratorSection.Current.SelectSingleNode("SECTIONID").Value);
                            // Descendants are audited here, inside the same AUDITDETAILS element.
                            // The closing tags are only appended after the batch update succeeds.
                            if (!String.IsNullOrEmpty(isAuditsEnabled) && isAuditsEnabled.ToUpper() == "TRUE")
                            {
                                // The audit builder used here was created in the earlier audit
                                // block under the same flag test, so it is non-null whenever this
                                // branch runs.
                                itemID = nodeIteratorSection.Current.SelectSingleNode("SECTIONID").Value;
                                itemName = nodeIteratorSection.Current.SelectSingleNode("NAME").Value;
                                itemPath = nodeIteratorSection.Current.SelectSingleNode("PATH").Value;
                                strBuilderAuditLogData.AppendFormat("<ITEM Type=\"SECTION\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                            }
                        }
                    }

                    // These are trashed assets under or directly in a chosen folder, apart from
                    // any the caller had already chosen.
                    nodeIteratorDigitalAsset = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_DIGITALASSET/DIGITALASSET");
                    if (nodeIteratorDigitalAsset.Count > 0)
                    {
                        // The caller may have chosen folders but no assets. In that case the list
                        // starts empty, and the first appended ID must not get a leading comma.
                        // strComma starts as null here and switches to "," after the first append.
                        if (strBuilderDigitalAssetID == null)
                        {
                            // A new builder is created so that an asset block is sent even though
                            // the caller chose no assets.
                            strBuilderDigitalAssetID = new StringBuilder(512);
                            strComma = null;
                        }
                        else
                        {
                            // A caller-chosen list is about to be extended, so every appended ID
                            // is prefixed with a comma.
                            strComma = ",";
                        }

                        while (nodeIteratorDigitalAsset.MoveNext())
                        {
                            // For example, chosen '5' plus descendants 8 and 9 becomes '5,8,9'.
                            strBuilderDigitalAssetID.AppendFormat("{0}{1}", strComma, nodeIteratorDigitalAsset.Current.SelectSingleNode("DIGITALASSETID").Value);
                            // This switches to a comma after the first ID only when the list
                            // started empty. For example, with no chosen assets and found IDs 5
                            // and 6, the list becomes "5,6", not ",5,6".
                            if (strComma == null)
                                strComma = ",";
                            // The flag gives the same answer on every pass, so either every merged
                            // asset is audited or none is.
                            if (!String.IsNullOrEmpty(isAuditsEnabled) && isAuditsEnabled.ToUpper() == "TRUE")
                            {
                                itemID = nodeIteratorDigitalAsset.Current.SelectSingleNode("DIGITALASSETID").Value;
                                itemName = nodeIteratorDigitalAsset.Current.SelectSingleNode("NAME").Value;
                                // The path comes from the owning folder's PATH in the descendant
                                // result.
                                itemPath = nodeIteratorDigitalAsset.Current.SelectSingleNode("SECTION_DIGITALASSET/SECTION/PATH").Value;
                                strBuilderAuditLogData.AppendFormat("<ITEM Type=\"DIGITALASSET\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                            }
                        }
                    }

                    // These are trashed collections under or directly in a chosen folder, apart
                    // from any chosen by ID.
                    nodeIteratorCollection = naviSection.Select("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBIN_COLLECTION/COLLECTION");
                    if (nodeIteratorCollection.Count > 0)
                    {
                        // This follows the same empty-list rule as for assets. strComma is reset
                        // here because the asset loop may have left it set to ",".
                        if (strBuilderCollectionID == null)
                        {
                            // A new builder lets collections found only through folders still get
                            // a COLLECTION update block.
                            strBuilderCollectionID = new StringBuilder(512);
                            strComma = null;
                        }
                        else
                        {
                            strComma = ",";
                        }

                        while (nodeIteratorCollection.MoveNext())
                        {
                            // For example, with no chosen collections and found IDs 3 and 8, this
                            // writes '3' and then ',8', giving '3,8'.
                            strBuilderCollectionID.AppendFormat("{0}{1}", strComma, nodeIteratorCollection.Current.SelectSingleNode("COLLECTIONID").Value);
                            if (strComma == null)
                                strComma = ",";
                            if (!String.IsNullOrEmpty(isAuditsEnabled) && isAuditsEnabled.ToUpper() == "TRUE")
                            {
                                // Merged collections are audited in the same AUDITDETAILS element
                                // as the chosen items.
                                itemID = nodeIteratorCollection.Current.SelectSingleNode("COLLECTIONID").Value;
                                itemName = nodeIteratorCollection.Current.SelectSingleNode("NAME").Value;
                                itemPath = nodeIteratorCollection.Current.SelectSingleNode("SECTION_COLLECTION/SECTION/PATH").Value;
                                strBuilderAuditLogData.AppendFormat("<ITEM Type=\"COLLECTION\" ID=\"{0}\" Name=\"{1}\" Path=\"{2}\"/>", itemID, ALCommon.TrimAndReplaceSpecialChars(itemName), ALCommon.TrimAndReplaceSpecialChars(itemPath));
                            }
                        }
                    }
                }


                // A new builder is used, so no search text is carried into the update document.
                strBuilderDelete = new StringBuilder(1024);
                // ForbidPartialBatchUpdate asks for all listed entities to be updated together or
                // not at all.
                strBuilderDelete.Append("<ENTITYCOLLECTION ForbidPartialBatchUpdate='TRUE' AuthorizationRequired='FALSE'>");
                // Each entity block is emitted only when it has IDs. If nothing was chosen, the
                // ENTITYCOLLECTION is sent empty.
                if (strBuilderSectionID != null)
                {
                    strBuilderDelete.Append("<SECTION>");
                    strBuilderDelete.Append("<FILTERLIST>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>SECTIONID</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>IN</OPERATOR>");
                    // For example, chosen folder 4 with descendants 9 and 11 produces the filter
                    // value (4,9,11).
                    strBuilderDelete.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", strBuilderSectionID.ToString());
                    strBuilderDelete.Append("</FILTER>");
                    // The second filter limits the update to rows still in the bin. An ID already
                    // at 2, or never trashed, is not changed.
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("</FILTERLIST>");
                    // Setting MARKEDASDELETED to 2 is the permanent removal. A value of 1 means
                    // the item is only in the bin.
                    strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    strBuilderDelete.Append("</SECTION>");
                }

                if (strBuilderDigitalAssetID != null)
                {
                    strBuilderDelete.Append("<DIGITALASSET>");
                    strBuilderDelete.Append("<FILTERLIST>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>DIGITALASSETID</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>IN</OPERATOR>");
                    // This list includes any assets merged from the descendant read, not only
                    // those the caller chose.
                    strBuilderDelete.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", strBuilderDigitalAssetID.ToString());
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("</FILTERLIST>");
                    strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    strBuilderDelete.Append("</DIGITALASSET>");
                }

                if (strBuilderCollectionID != null)
                {
                    strBuilderDelete.Append("<COLLECTION>");
                    strBuilderDelete.Append("<FILTERLIST>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>COLLECTIONID</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>IN</OPERATOR>");
                    // This list likewise includes any collections found beneath chosen folders.
                    strBuilderDelete.AppendFormat("<EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>", strBuilderCollectionID.ToString());
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("<FILTER>");
                    strBuilderDelete.Append("<EXPRESSION>MARKEDASDELETED</EXPRESSION>");
                    strBuilderDelete.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strBuilderDelete.Append("<EXPRESSIONVALUE>1</EXPRESSIONVALUE>");
                    strBuilderDelete.Append("</FILTER>");
                    strBuilderDelete.Append("</FILTERLIST>");
                    strBuilderDelete.Append("<MARKEDASDELETED>2</MARKEDASDELETED>");
                    strBuilderDelete.Append("</COLLECTION>");
                }
                // The closing tag comes after the optional blocks, so the document is well-formed
                // even when no block was added.
                strBuilderDelete.Append("</ENTITYCOLLECTION>");

                // The queue and operation are built as in MarkAllForPermanentDelete: one
                // BATCHUPDATE carrying the ENTITYCOLLECTION as INPUTXML.
                QMQueueObj = new OperationQueue(true);
                OperObj = new Operation("ENTITY", "BATCHUPDATE", true);
                OperObj.AddParameter("INPUTXML", strBuilderDelete.ToString());
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                // A null return means success. Any text is wrapped under the deletion error code
                // and returned before any audit step.
                this.ErrorXML = this.OMIObj.Execute(ref OperationXML);
                if (this.ErrorXML != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_CONTENT_DELETION_FAILED", this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                    returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                    return returnXML;
                }

                // The audit is stamped only after the update succeeds, so a failed deletion leaves
                // no audit entry.
                if (!String.IsNullOrEmpty(isAuditsEnabled) && isAuditsEnabled.ToUpper() == "TRUE")
                {
                    // The closing tags come here, after every ITEM from both the chosen-item loops
                    // and the descendant loops has been written.
                    strBuilderAuditLogData.Append("</AUDITDETAILS>");
                    strBuilderAuditLogData.Append("</ADDITIONAL_INFORMATION>");
                    strBuilderAuditLogData.Append("</AUDITLOG_DAM>");
                    strBuilderAuditLogData.Append("</AUDITLOG_DAM>");
                    strBuilderAuditLogData.Append("</AUDITLOG>");

                    auditObj = new Welbeza.Services.Engines.AuditsEngine.Audits(UserID, SessionID, this.Language, this.TenantName);
                    auditLogData = strBuilderAuditLogData.ToString();
                    // The action string differs from the one used when the whole bin is emptied,
                    // so the two operations can be told apart in the audit.
                    this.ErrorXML = auditObj.StampAudit(ref auditLogData, true, "DIGITAL LIBRARY", "DELETE CONTENT PERMANENTLY");
                    if (this.ErrorXML != null)
                    {
                        // The rows are already permanently marked at this point, so this error
                        // reports only the missing audit entry.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_STAMPING_AUDIT_ENTRY_FAILED", this.GetType().ToString(), "MarkForPermanentDelete", null, ErrorXML);
                        returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
                        return returnXML;
                    }
                }
                // ErrorXML is null here, so success returns null.
                return this.ErrorXML;
            }
            catch (Exception ex)
            {
                returnXML = Welbeza.Services.Engines.ALEngineError.PrepareExceptionXML(ex);
                // Exceptions from parsing, FormatIDList or a missing node are logged under the
                // tenant and returned as this method's exception error, never rethrown.
                Diagnostic.ExceptionTracing.LogError(TenantName, returnXML);
                this.ALEngineErrorObj.AppendError("DAMENGINE_RECYCLEBIN_EXCEPTION_CONTENT_DELETION_FAILED", this.GetType().ToString(), "MarkForPermanentDelete", ex);
                returnXML = this.ALEngineErrorObj.ErrorCollectionXML;
            }
            return returnXML;
        }
        #endregion

        /// <summary>
        /// Parses a comma separated list of numeric IDs and returns it in canonical form
        /// </summary>
        /// <param name="idList">Comma separated ID list</param>
        /// <returns></returns>
        private static string FormatIDList(string idList)
        {
            // The output can never be longer than the input, so its length is a safe starting
            // capacity.
            StringBuilder builder = new StringBuilder(idList.Length);
            // Split keeps empty pieces between adjacent commas, and the loop below drops them.
            foreach (string id in idList.Split(','))
            {
                // Trim removes only surrounding whitespace, so ' 12 ' is accepted as 12.
                string trimmedID = id.Trim();
                // Empty pieces are skipped, so a leading, trailing or doubled comma adds nothing.
                // An input that is only commas or blanks gives an empty string, not null.
                if (trimmedID.Length == 0)
                    continue;
                // The separator goes in only after the first kept ID, so the result never starts
                // or ends with a comma.
                if (builder.Length > 0)
                    builder.Append(',');
                // NumberStyles.None accepts only the digits 0-9: a sign, a decimal point, inner
                // spaces or a thousands separator throw FormatException, and a value above
                // UInt64.MaxValue throws OverflowException. Either exception lands in the caller's
                // catch block. Re-rendering with the invariant culture normalises the digits, so "
                // 007, 12 ,,3" becomes "7,12,3". Only plain digit runs ever reach the IN and NOTIN
                // filter values built from this list.
                builder.Append(UInt64.Parse(trimmedID, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            // For example, '5,,6' splits into '5', '' and '6'; the empty piece is skipped and the
            // result is '5,6'.
            return builder.ToString();
        }

    //End of class
    }
//End of namespace
}
