/*
 * Creates, updates, deletes and switches the content revisions of a digital asset by turning each
 * request into queued operations for the tenant's object-management layer. Before any change is
 * queued, each method finds the asset's section with SearchHelper and asks Section.IsAccessAllowed
 * for DW_MODIFY_PERMISSION, using the section owner and the section's security policy. The update,
 * delete and set-current paths also stop when CommonFunctions reports the asset deleted, or, when
 * the tenant's ENABLEASSETEXPIRY setting is true, when ASSETEXPIRED is "1". Changes are collected
 * as Operation objects in an OperationQueue, and the queue's XML is handed to OMInterface.Execute.
 * Creation fills two queues: one built with true for the revision, its relation changes and
 * original renditions, and one built with false for the other renditions, which runs only after
 * the first succeeds. The public methods catch exceptions, log them and return the instance's
 * collected error XML instead of throwing.
 */
#region Using Directives
using System;
using System.Xml;
using System.IO;
using System.Text;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;

using Welbeza.Services.Engines.DirectoryEngine;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Derives from ALBaseEngine, whose UserID, Language, TenantName and SessionID are passed to
    /// every helper created here, so all searches, checks and executions run as the user and tenant
    /// given to the constructor.
    /// </summary>
    public class ContentRevision : ALBaseEngine
    {
        #region Variable Declaration
        /// <summary>
        /// Queue shared by UpdateContentRevision, DeleteContentRevision and
        /// SetAsCurrentContentRevision. Each of them assigns a fresh OperationQueue to it at the
        /// start, so nothing queued by an earlier call is carried into the next. Update builds it
        /// with false; Delete and SetAsCurrent build it with true. CreateContentRevision uses its
        /// own local queues instead.
        /// </summary>
        private OperationQueue QMQueueObj;

        /// <summary>
        /// Scratch operation reused by every method. It is reassigned before each AddOperation, so
        /// it holds only the most recently built operation and must be fully populated before it is
        /// queued.
        /// </summary>
        private Operation OperObj;

        /// <summary>
        /// Object-management gateway. Each public method that executes a queue creates a new one
        /// for the current user, language and tenant just before calling Execute. The public
        /// CreateContentRevision reuses the same instance for its second, non-transactional queue.
        /// </summary>
        private Welbeza.Framework.OMInterface OMIObj;

        /// <summary>
        /// Every method in the class declares a local ErrorXML that hides this field, so the
        /// methods never read or write it.
        /// </summary>
        private string ErrorXML;

        /// <summary>
        /// Each lookup replaces this with a new SearchHelper and then sets the sort column, the
        /// sort order and usually MaxResultSize 1, so only the first row in that order is read. A
        /// search that is not reinitialised would otherwise keep the previous lookup's filters and
        /// fields.
        /// </summary>
        private SearchHelper SearchObj;

        /// <summary>
        /// Collects error entries for the instance. It is created once in the constructor and never
        /// replaced. Every method appends to it and returns its ErrorCollectionXML, so entries from
        /// non-fatal paths travel back with the result. Examples are a rejected id in
        /// DeleteContentRevision and a disk-full note for a skipped rendition.
        /// </summary>
        private ALEngineError ALEngineErrorObj;

        /// <summary>
        /// Evaluates section security policies. It is built once per instance from the
        /// constructor's user, language and tenant, and it is the only access check these methods
        /// use before queuing changes.
        /// </summary>
        private Section SectionObj;

        /// <summary>
        /// variable to indicate whether asset expiry is enabled or not
        /// </summary>
        private bool IsAssetExpiryEnabled;

        /// <summary>
        /// tenant setting value that indicates whether asset expiry is enabled or not
        /// </summary>
        private string str_IsAssetExpiryEnabled;

        /// <summary>
        /// Instance-wide helper. The constructor uses it to read the ENABLEASSETEXPIRY tenant
        /// setting, and Update and Delete use it to run CheckIfAssetDeleted. CreateContentRevision
        /// and SetAsCurrentContentRevision build their own local CommonFunctions objects instead.
        /// </summary>
        private CommonFunctions CommonFunctionsObj;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor is used to instantiate ContentRevision object
        /// </summary>
        /// <param name="UserID" Type="System.UInt64">
        /// <para>
        /// Represents the UserID
        /// </para>
        /// </param>
        /// <param name="Language" Type="System.String">
        /// <para>
        /// Represents the current language
        /// </para>
        /// </param>
        /// <param name="TenantName" Type="System.String">
        /// <para>
        /// Represents the TenantName
        /// </para>
        /// </param>
        /// <returns>
        /// Nothing
        /// </returns>
        /// <exception cref="System.Exception">
        /// <para>
        /// This is a regular constructor. 
        /// </para>
        /// <list type="number">
        ///     <listheader>
        ///     <description>This constructor will throw exceptions in the following conditions</description>
        ///     </listheader> 
        /// 	<item>
        /// 		<description>If initialization fails</description>
        /// 	</item>
        /// </list>
        /// </exception>

        //-------------------------------------------------------------------------------------------------------------------------// 
        public ContentRevision(
            UInt64 UserID,
            string Language,
            string TenantName
            )
        //-------------------------------------------------------------------------------------------------------------------------//
            : base(UserID, Language, TenantName)
        {
            // The error collector and the section evaluator are created here, once, and are shared
            // by every call made on this instance afterwards.
            ALEngineErrorObj = new ALEngineError();
            SectionObj = new Section(UserID, Language, TenantName);
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            // Reads the tenant's ENABLEASSETEXPIRY setting into the string field. The constructor
            // has no try block, so a failure in this read propagates to the caller and no object
            // is produced.
            CommonFunctionsObj.GetTenantSetting(TenantName, "ENABLEASSETEXPIRY", ref str_IsAssetExpiryEnabled);
            // string.Compare with ignoreCase true returns 0 for "true", "TRUE" or "True", which
            // enables the expiry checks. A null value, "yes" or "1" leaves the flag at its default
            // of false, so expired assets are then not blocked.
            if (string.Compare(str_IsAssetExpiryEnabled, "true", true) == 0)
            {
                IsAssetExpiryEnabled = true;
            }
        }
        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// 
        /// This method is used to create ContentRevision and renditions of the ContentRevision
        /// </summary>
        /// <param name="ContentRevisionXML" Type="System.String">
        /// <para>
        ///  Represents xml containing the details of the ContentRevision and renditions of the ContentRevision must have a rendition 
        /// </para>
        /// </param>
        /// 
        /// <returns>
        /// Result in the form of a XML
        /// </returns>
        /// 
        /// <exception cref="System.Exception">
        /// This method will throw exceptions in the following conditions 
        /// <list type="number">
        ///     <listheader>
        ///     <description>This constructor will throw exceptions in the following conditions</description>
        ///     </listheader>         
        /// 	<item>
        /// 		<description>If creation of ContentRevision fails</description>
        /// 	</item>
        /// 	<item>
        /// 		<description>If creation of renditions fails</description>
        /// 	</item>
        /// </list>
        /// </exception>

        /// 
        /// <example>
        /// Calling CreateContentRevision on the same instance of ContentRevision multiple times.
        /// <code>
        /// 
        /// string ContentRevisionXML;
        /// string ErrorXML;
        /// ContentRevision ContentRevisionObj = new ContentRevision(UserID, Language, TenantName);
        /// ErrorXML=ContentRevisionObj.CreateContentRevision(ref ContentRevisionXML);
        /// 
        /// </code>
        /// </example>
        
        //-------------------------------------------------------------------------------------------------------------------------// 
        public string CreateContentRevision(
        ref string ContentRevisionXML
        )
        //-------------------------------------------------------------------------------------------------------------------------//
        {
            // A null result from the internal build and from each Execute call counts as success
            // at every check below. Any non-null string is treated as failure XML.
            string ErrorXML = null;
            string ALEngineErrorXML = null;
            OperationQueue QMQueueObjWithTransaction = null;
            OperationQueue QMQueueObjWithOutTransaction = null;
            XmlDocument InputXMLDocumentObj = null;
            string InputXML = null;

            try
            {
                // Two queues serve one request. The one built with true receives the revision, the
                // relation removals, the asset version update and original renditions. The one
                // built with false receives thumbnail, preview and other non-original renditions.
                QMQueueObjWithTransaction = new Welbeza.OperationQueue(true);
                QMQueueObjWithOutTransaction = new Welbeza.OperationQueue(false);
                // The internal overload only fills both queues and rewrites ContentRevisionXML.
                // Nothing reaches the object-management layer until the Execute calls below, so a
                // failure during the build leaves stored data untouched.
                ErrorXML = CreateContentRevision(ref ContentRevisionXML, ref QMQueueObjWithTransaction, ref QMQueueObjWithOutTransaction);
                if (ErrorXML == null)
                {
                    // The transactional queue runs first. If it fails, the method returns before
                    // the second queue is submitted, so renditions meant for the new revision are
                    // never sent when the revision itself was not created.
                    string InputXMLExecute = QMQueueObjWithTransaction.Xml;

                    OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                    ErrorXML = OMIObj.Execute(ref InputXMLExecute);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                        ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ALEngineErrorXML;
                    }

                    // The second queue's XML is parsed and submitted only when it contains an
                    // INPUTXML/OPERATION element. This guards against a second Execute call when
                    // only originals were queued or when every other rendition was skipped.
                    InputXML = QMQueueObjWithOutTransaction.Xml;
                    if (InputXML != null)
                    {
                        InputXMLDocumentObj = new XmlDocument();
                        InputXMLDocumentObj.LoadXml(InputXML);
                        if (InputXMLDocumentObj.SelectSingleNode("INPUTXML/OPERATION") != null)
                        {
                            // Reuses the OMInterface created for the first queue. By now the
                            // revision and its original renditions have already been executed, so
                            // a failure here is reported only as a rendition creation failure.
                            ErrorXML = OMIObj.Execute(ref InputXML);
                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RENDITIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                                ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                return ALEngineErrorXML;
                            }
                        }
                    }
                }
                else
                {
                    return ErrorXML;
                }
            }
            catch (Exception ex)
            {
                // The exception is added to the collection, converted to exception XML for the
                // tenant's error log, and then replaced by the collection XML. The caller
                // therefore receives the collected entries, not the raw exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", ex, null);
                ALEngineErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, ALEngineErrorXML);
                ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ALEngineErrorXML;
            }
            // Reached after both executions succeed. The collection returned here may still carry
            // non-fatal entries appended by the internal overload, such as DIGITALASSET_DISKISFULL
            // for renditions that were skipped.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// 
        /// This method is an internal method internally used to create ContentRevision and renditions of the ContentRevision
        /// </summary>
        /// <param name="ContentRevisionXML" Type="System.String">
        /// <para>
        ///  Represents xml containing the details of the ContentRevision and renditions of the ContentRevision must have a rendition 
        /// </para>
        /// </param>
        /// <param name="QMQueueObjWithTransaction" Type="Welbeza.OperationQueue">
        /// <para>
        ///  input is an operation queue to which the operations to be executed within a transaction will be appended 
        /// </para>
        /// </param> 
        /// <param name="QMQueueObjWithOutTransaction" Type="Welbeza.OperationQueue">
        /// <para>
        ///  input is an operation queue to which the operations to be executed without a transaction will be appended 
        /// </para>
        /// </param> 
        /// <returns>
        /// 
        /// Result in the form of a XML
        /// </returns>
        /// 
        /// <exception cref="System.Exception">
        /// This method will throw exceptions in the following conditions 
        /// <list type="number">
        ///     <listheader>
        ///     <description>This constructor will throw exceptions in the following conditions</description>
        ///     </listheader> 
        /// 	<item>
        /// 		<description>If creation of ContentRevision failed</description>
        /// 	</item>
        /// 	<item>
        /// 		<description>If creation of renditions failed</description>
        /// 	</item>
        /// </list>
        /// </exception>

        /// 
        /// <example>
        /// Calling CreateContentRevision on the same instance of ContentRevision multiple times.
        /// <code>
        /// 
        /// string ContentRevisionXML;
        /// string ErrorXML;
        /// Welbeza.OperationQueue QMQueueObjWithTransaction;
        /// Welbeza.OperationQueue QMQueueObjWithOutTransaction;
        /// 
        /// ContentRevision ContentRevisionObj = new ContentRevision(UserID, Language, TenantName);
        /// ErrorXML=ContentRevisionObj.CreateContentRevision(ref ContentRevisionXML, ref QMQueueObjWithTransaction, ref QMQueueObjWithOutTransaction);
        /// 
        /// </code>
        /// </example>
        
        //-------------------------------------------------------------------------------------------------------------------------// 
        internal string CreateContentRevision(
        ref string ContentRevisionXML,
        ref OperationQueue QMQueueObjWithTransaction,
        ref OperationQueue QMQueueObjWithOutTransaction
        )
        //-------------------------------------------------------------------------------------------------------------------------//
        {
            XmlDocument InputXMLDocumentObj = null;
            XmlNode ContentRevisionNodeObj = null;
            XmlNode DigitalAssetNodeObj = null;
            string DigitalAssetID = null;
            string ErrorXML = null;
            XmlNode IDNodeObj = null;

            UInt64 ItemID = 0;
            UInt64 ContentRevisionID = 0;

            XmlNodeList AssetRenditionNodeObjList = null;
            XmlNode AssetRenditionNodeObj = null;
            XmlNode ContentRevision_RenditionNodeObj = null;

            #region Variable Declaration For SectionDetails
            string SectionDetailsXML = null;
            XmlDocument SectionDetailsDocumentObj = null;
            XmlNode SectionNodeObj = null;
            XmlNode DigitalAssetNode = null;
            string SectionID = null;
            XmlNode SecurityPolicyNodeObj = null;
            XmlNode VaultNodeObj = null;
            string VaultMountPoint = null;
            XmlNode SectionOwnerNodeObj = null;
            #endregion

            #region Variable Declaration For Revision
            XmlDocument ContentRevisionDocumentObj = null;
            XmlNode ContentRevisionNode = null;
            XmlNode DigitalAsset_CurrentRevisionNode = null;
            string CurrentContentRevisionID = null;
            XmlNode VersionNumberNode = null;

            #endregion

            #region Variable Declaration For DigitalAsset Renditions
            XmlDocument RetrievedDocObj = null;
            XmlNode AssetRendition_ContentRevisionNode = null;
            XmlNode DigitalAsset_CurrentThumbnailRenditionNode = null;
            string CurrentThumbnailRenditionID = null;
            XmlNode DigitalAsset_CurrentOriginalRenditionNode = null;
            string CurrentOriginalRenditionID = null;
            XmlNode DigitalAsset_CurrentPreviewRenditionNode = null;
            string CurrentPreviewRenditionID = null;
            #endregion

            #region Variable Declaration for Vault Space
            // Used only to derive each rendition's file format from its node and file path while
            // the rendition is renamed.
            AssetRendition AssetRenditionObj;
            // Set for each rendition by DirectoryOperations.GetFileSize. The same value is then
            // used for the vault quota check, the default FILESIZE node and the ADD amount in the
            // vault usage update.
            ulong filesize = 0;
            // One builder reused for every rendition. It is emptied at the start of each rename so
            // that names from earlier renditions do not accumulate.
            StringBuilder NewNameSB = null;
            string FileFormat = null;
            string NameWithoutExtn = null;
            string Extension = null;
            XmlNode FilePathNodeObj = null;
            XmlNode NameNodeObj = null;
            string RenditionType = null;
            XmlNode FileSizeNodeObj = null;
            // This local hides the instance field of the same name within this method. It is used
            // here for media-server detection, file moves and vault usage XML.
            CommonFunctions CommonFunctionsObj = null;
            string TotalUsedDiskSpaceOperationXmlVault = null;
            Operation UsedDiskSpaceOperObj = null;
            bool IsMediaServerRecord = false;
            // Latches to true on the first rendition that does not fit in the vault. Every later
            // rendition in the same request is then skipped: it gets a DIGITALASSET_DISKISFULL
            // entry and is neither sized nor queued.
            bool IsDiskFull = false;
            XmlNode FileDetailsNodeObj = null;
            string OperationXmlVault = null;
            DirectoryOperations DirectoryOperationsObj;
            #endregion

            #region Variable Declaration For File Operation
            XmlNode NodeIdentifier = null;
            #endregion

            #region Formation of the Operation XML for the ContentRevision creation
            /// <remarks>
            ///     Input XML Schema
            ///     
            ///     <CONTENTREVISION>
            ///		    <CONTENTREVISIONID/>
            ///		    <DIGITALASSET_CONTENTREVISION TYPE="RELATION" PARENTID="TRUE">10100018797</DIGITALASSET_CONTENTREVISION>
            ///		    <MODIFIEDON>
            ///			    <DATETYPE VALUE="SQLDATE" ZONE="TO BE FURNISHED">2009-03-24 21:24:19.000</DATETYPE>
            ///			    <DATE>2009-03-24 21:24:19.000</DATE>
            ///		    </MODIFIEDON>
            ///		    <DATECREATED>
            ///			    <DATETYPE VALUE="SQLDATE" ZONE="TO BE FURNISHED">2009-03-24 21:24:19.000</DATETYPE>
            ///			    <DATE>2009-03-24 21:24:19.000</DATE>
            ///		    </DATECREATED>
            ///         <CONTENTREVISION_CREATOR TYPE="RELATION">USERID</CONTENTREVISION_CREATOR>
            ///		    <CONTENTREVISION_RENDITION TYPE="RELATION">CONTENTREVISIONID</CONTENTREVISION_RENDITION>
            ///		    <ASSETRENDITION>
            ///			    <ASSETRENDITIONID/>
            ///			    <RENDITIONTYPE>Preview</RENDITIONTYPE>
            ///			    <MIMETYPE>application/octet-stream</MIMETYPE>
            ///			    <NAME>OMA_PPT_file1.ppt</NAME>
            ///			    <DESCRIPTION>OMA_PPT_file1.ppt preview</DESCRIPTION>
            ///			    <FILESIZE>XYZ Kb</FILESIZE> - **Should be calculated and added
            ///			    <MODIFIEDON>
            ///				    <DATETYPE VALUE="SQLDATE" ZONE="TO BE FURNISHED">2009-03-24 21:24:19.000</DATETYPE>
            ///				    <DATE>2009-03-24 21:24:19.000</DATE>
            ///			    </MODIFIEDON>
            ///			    <DATECREATED>
            ///				    <DATETYPE VALUE="SQLDATE" ZONE="TO BE FURNISHED">2009-03-24 21:24:19.000</DATETYPE>
            ///				    <DATE>2009-03-24 21:24:19.000</DATE>
            ///			    </DATECREATED>
            ///			    <ASSETRENDITION_CREATOR TYPE="RELATION">USERID</ASSETRENDITION_CREATOR>
            ///			    <FILESYSTEM>
            ///				    <FIELDTYPES>
            ///					    <FIELDTYPE>
            ///						    <FILEID />
            ///						    <FIELDNAME>ACTUALFILE</FIELDNAME>
            ///						    <PATH>SourceFile</PATH>
            ///						    <NAME>DOCF_2009_3_26_3_46_34_37_1_OMA_PPT_file1_pptx</NAME>
            ///						    <FILEFORMAT>.pptx</FILEFORMAT>
            ///						    <MOUNTPOINT>VAULT1</MOUNTPOINT>
            ///						    <LASTMODIFIEDON>
            ///							    <DATETYPE VALUE="SQLDATE" ZONE="TO BE FURNISHED">2009-03-26
            ///								    16:26:54.330</DATETYPE>
            ///							    <DATE>2009-03-26 16:26:54.330</DATE>
            ///						    </LASTMODIFIEDON>
            ///					    </FIELDTYPE>
            ///				    </FIELDTYPES>
            ///			    </FILESYSTEM>
            ///		    </ASSETRENDITION>
            ///	    </CONTENTREVISION>
            /// </remarks>        
            #endregion
            try
            {
                // The helpers are built inside the try block, so a failure while constructing them
                // is logged and returned like any other creation failure.
                AssetRenditionObj = new AssetRendition(base.UserID, base.Language, base.TenantName);
                InputXMLDocumentObj = new XmlDocument();
                NewNameSB = new StringBuilder();
                CommonFunctionsObj = new CommonFunctions(base.UserID, base.Language, base.TenantName);

                // The input needs a CONTENTREVISION root with a DIGITALASSET_CONTENTREVISION
                // child. Every asset lookup and relation below uses the text of that child as
                // DigitalAssetID.
                InputXMLDocumentObj.LoadXml(ContentRevisionXML);
                ContentRevisionNodeObj = InputXMLDocumentObj.SelectSingleNode("CONTENTREVISION");
                DigitalAssetNodeObj = ContentRevisionNodeObj.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
                DigitalAssetID = DigitalAssetNodeObj.InnerText;

                #region Checking for DigitalAsset Security Policy

                // Finds the section that holds the asset. With MaxResultSize 1 and ascending
                // SECTIONID, an asset linked to several sections is checked against the
                // lowest-sorted one only.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                // Besides the section itself, the search pulls the linked security policy and
                // vault entities and the owner's USERID. The policy and the owner feed the access
                // check, and the vault feeds quota and file placement.
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SectionDetailsXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionDetailsXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // Parse the Search result and do Access Policy Evaluation
                SectionDetailsDocumentObj = new XmlDocument();
                SectionDetailsDocumentObj.LoadXml(SectionDetailsXML);

                SectionNodeObj = SectionDetailsDocumentObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                SectionID = SectionNodeObj.SelectSingleNode("SECTIONID").InnerText;
                SecurityPolicyNodeObj = SectionNodeObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                VaultNodeObj = SectionNodeObj.SelectSingleNode("SECTION_VAULT/VAULT");

                // The vault is required. Its MOUNTPOINT is stamped on each rendition's file node,
                // and the node itself goes to the media-server, disk-space, file-move and usage
                // helpers. Without it the method stops with VAULTNOTFOUND before any operation is
                // queued.
                if (VaultNodeObj != null)
                    VaultMountPoint = VaultNodeObj.SelectSingleNode("MOUNTPOINT").InnerText;
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_VAULTNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                SectionOwnerNodeObj = SectionNodeObj.SelectSingleNode("SECTION_OWNER/USER/USERID");
                // Access needs both an owner id and a security policy. A missing owner gives
                // SECTIONOWNERNOTFOUND, a missing policy gives SECURITYPOLICYNOTFOUND, and a
                // policy that refuses DW_MODIFY_PERMISSION for that owner gives ACCESSDENIED. All
                // three return before anything is queued.
                if (SectionOwnerNodeObj != null)
                {
                    if (SecurityPolicyNodeObj != null)
                    {
                        if (SectionObj.IsAccessAllowed(SectionOwnerNodeObj.InnerText, SecurityPolicyNodeObj.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION") == false)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "CreateContentRevision", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                #endregion

                #region Retrieve DigitalAsset Details

                // Reads the revision currently linked to the asset through
                // DIGITALASSET_CURRENTREVISION, together with the asset's NEXTVERSIONNUMBER and
                // DATECATALOGED, so the asset's version counter can be advanced below.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("CONTENTREVISION", "ENTITY");

                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.DIGITALASSET_CURRENTREVISION", true, true);
                SearchObj.AddFields("NEXTVERSIONNUMBER", "CONTENTREVISION.DIGITALASSET_CURRENTREVISION", true, true);
                SearchObj.AddFields("DATECATALOGED", "CONTENTREVISION.DIGITALASSET_CURRENTREVISION", true, true);

                // The caller's input has already been parsed into InputXMLDocumentObj, so the ref
                // string can serve as the output buffer for this search. It is overwritten again
                // with the enriched revision further down.
                ContentRevisionXML = null;
                ErrorXML = SearchObj.DoSearch(ref ContentRevisionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                ContentRevisionDocumentObj = new XmlDocument();
                ContentRevisionDocumentObj.LoadXml(ContentRevisionXML);

                // The current revision and its DIGITALASSET child come from the first row of the
                // result. The DIGITALASSET node is edited in place later and sent back as the
                // asset update.
                ContentRevisionNode = ContentRevisionDocumentObj.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                DigitalAsset_CurrentRevisionNode = ContentRevisionNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/DIGITALASSET");
                #endregion

                #region Creation of Content Revision

                if (ContentRevisionNodeObj != null)
                {
                    // Queues removal of the asset's existing current-revision link on the
                    // transactional queue first. When the new revision, which carries its own
                    // DIGITALASSET_CURRENTREVISION relation, is created at the end of the same
                    // queue, the old link has already been queued for removal.
                    CurrentContentRevisionID = ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", CurrentContentRevisionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTREVISION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "CreateContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // Remove the Current Thumbnail, Original and Preview Renditions

                #region Retrieve DigitalAsset Details

                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                // Reads the asset's three current rendition links (thumbnail, original and
                // preview) in one search, so that each existing link can be removed. The new
                // revision's renditions receive replacement links further down.
                SearchObj.Init("DIGITALASSET", "ENTITY");

                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "DIGITALASSET");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTORIGINALRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTPREVIEWRENDITION");
                string SearchData = null;

                ErrorXML = SearchObj.DoSearch(ref SearchData);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTORIGINAL_PREVIEW_THUMBNAIL_RENDITIONREADFAILED", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                RetrievedDocObj = new XmlDocument();
                RetrievedDocObj.LoadXml(SearchData);

                #region For Thumbnail
                DigitalAsset_CurrentThumbnailRenditionNode = RetrievedDocObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION");
                // The three rendition kinds are handled alike: an existing link of that kind gets
                // a REMOVEASSOCIATIONS on the transactional queue, and a missing kind is skipped.
                // For example, an asset with an original and a preview but no thumbnail produces
                // two removals here.
                if (DigitalAsset_CurrentThumbnailRenditionNode != null)
                {
                    CurrentThumbnailRenditionID = DigitalAsset_CurrentThumbnailRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", CurrentThumbnailRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                #endregion
                #region For Original
                DigitalAsset_CurrentOriginalRenditionNode = RetrievedDocObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
                if (DigitalAsset_CurrentOriginalRenditionNode != null)
                {
                    CurrentOriginalRenditionID = DigitalAsset_CurrentOriginalRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", CurrentOriginalRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTORIGINALRENDITION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                #endregion
                #region For Preview
                DigitalAsset_CurrentPreviewRenditionNode = RetrievedDocObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION");
                if (DigitalAsset_CurrentPreviewRenditionNode != null)
                {
                    CurrentPreviewRenditionID = DigitalAsset_CurrentPreviewRenditionNode.SelectSingleNode("ASSETRENDITIONID").InnerText;
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                    OperObj.AddParameter("CONTAINSID", CurrentPreviewRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTPREVIEWRENDITION");
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                #endregion
                #endregion

                #region ContentRevisionID

                // A CONTENTREVISIONID supplied by the caller is kept and parsed as UInt64; a
                // non-numeric value throws and is reported through the catch. Otherwise a new id
                // is drawn from UniqueID and written into the XML, so the rendition relations
                // below can reference it.
                if (ContentRevisionNodeObj.SelectSingleNode("CONTENTREVISIONID") == null)
                {
                    IDNodeObj = InputXMLDocumentObj.CreateElement("CONTENTREVISIONID");
                    UniqueID.Read(ref ContentRevisionID);
                    IDNodeObj.InnerText = ContentRevisionID.ToString();
                    ContentRevisionNodeObj.AppendChild(IDNodeObj);
                }
                else
                {
                    ContentRevisionID = Convert.ToUInt64(ContentRevisionNodeObj.SelectSingleNode("CONTENTREVISIONID").InnerText);
                }
                #endregion

                #region DigitalAsset_CurrentRevision

                // The PARENTID="TRUE" relation back to the asset is added only when the caller did
                // not supply one. It is what makes the new revision the asset's current revision
                // once the revision is created.
                if (ContentRevisionNodeObj.SelectSingleNode("DIGITALASSET_CURRENTREVISION") == null)
                {
                    DigitalAssetNode = InputXMLDocumentObj.CreateElement("DIGITALASSET_CURRENTREVISION");
                    ((XmlElement)DigitalAssetNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)DigitalAssetNode).SetAttribute("PARENTID", "TRUE");
                    DigitalAssetNode.InnerText = DigitalAssetID;
                    ContentRevisionNodeObj.AppendChild(DigitalAssetNode);
                }


                #endregion

                #region ContentRevisionCreation Date

                // The creation and modification dates default to the current-date node from
                // CommonFunctions. Dates supplied by the caller are left unchanged.
                if (ContentRevisionNodeObj.SelectSingleNode("DATECREATED") == null)
                {
                    NodeIdentifier = InputXMLDocumentObj.CreateElement("DATECREATED");
                    ((XmlElement)NodeIdentifier).InnerXml = CommonFunctions.GetCurrentDateNode();
                    ContentRevisionNodeObj.AppendChild(NodeIdentifier);
                }

                #endregion

                #region ContentRevisionModified Date

                if (ContentRevisionNodeObj.SelectSingleNode("MODIFIEDON") == null)
                {
                    NodeIdentifier = InputXMLDocumentObj.CreateElement("MODIFIEDON");
                    NodeIdentifier.InnerXml = CommonFunctions.GetCurrentDateNode();
                    ContentRevisionNodeObj.AppendChild(NodeIdentifier);
                }

                #endregion

                #region ContentRevision_Creator

                // The creator relation defaults to the calling user's id from the base engine when
                // the input does not name one.
                if (ContentRevisionNodeObj.SelectSingleNode("CONTENTREVISION_CREATOR") == null)
                {
                    NodeIdentifier = InputXMLDocumentObj.CreateElement("CONTENTREVISION_CREATOR");
                    ((XmlElement)NodeIdentifier).SetAttribute("TYPE", "RELATION");
                    NodeIdentifier.InnerText = UserID.ToString();
                    ContentRevisionNodeObj.AppendChild(NodeIdentifier);
                }

                #endregion

                #region VersionNumber

                // The version is taken from the asset's counter only when the caller gives none.
                // For example, with NEXTVERSIONNUMBER 3 the new revision gets VERSIONNUMBER 3 and
                // the asset's counter becomes 4. A missing or non-numeric NEXTVERSIONNUMBER throws
                // and is reported through the catch.
                if (ContentRevisionNodeObj.SelectSingleNode("VERSIONNUMBER") == null)
                {
                    // Take the Version Number from the NextVersionNumber of the DigitalAsset
                    VersionNumberNode = InputXMLDocumentObj.CreateElement("VERSIONNUMBER");

                    UInt64 VersionNumber = Convert.ToUInt64(DigitalAsset_CurrentRevisionNode.SelectSingleNode("NEXTVERSIONNUMBER").InnerText);
                    VersionNumberNode.InnerText = VersionNumber.ToString();
                    ContentRevisionNodeObj.AppendChild(VersionNumberNode);

                    //Incrementing the NextVersionNumber for the DigitalAsset & then update
                    VersionNumber++;
                    // The asset node from the search is changed in place: the counter is advanced,
                    // DATECATALOGED is reset to now and MODIFIED="TRUE" is set. Its whole OuterXml
                    // is then queued as an ENTITY UPDATE on the transactional queue. When the
                    // caller supplies VERSIONNUMBER, none of this runs and the asset's counter
                    // stays as it was.
                    DigitalAsset_CurrentRevisionNode.SelectSingleNode("NEXTVERSIONNUMBER").InnerText = VersionNumber.ToString();
                    DigitalAsset_CurrentRevisionNode.SelectSingleNode("DATECATALOGED").InnerXml = CommonFunctions.GetCurrentDateNode();
                    ((XmlElement)DigitalAsset_CurrentRevisionNode).SetAttribute("MODIFIED", "TRUE");
                    OperObj = new Operation("ENTITY", "UPDATE");
                    OperObj.AddParameter("INPUTXML", DigitalAsset_CurrentRevisionNode.OuterXml);
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }
                #endregion

                #region AssetRenditionID

                AssetRenditionNodeObjList = ContentRevisionNodeObj.SelectNodes("*/ASSETRENDITION");
                foreach (XmlNode AssetRenditionNodeObj1 in AssetRenditionNodeObjList)
                {
                    // Each rendition without an id gets one from UniqueID. The id has to exist
                    // before renaming, because the new file name embeds ASSETRENDITIONID.
                    if (AssetRenditionNodeObj1.SelectSingleNode("ASSETRENDITIONID") == null)
                    {
                        IDNodeObj = InputXMLDocumentObj.CreateElement("ASSETRENDITIONID");
                        UniqueID.Read(ref ItemID);
                        IDNodeObj.InnerText = ItemID.ToString();
                        AssetRenditionNodeObj1.AppendChild(IDNodeObj);
                    }

                    // For Thumbnail

                    if (AssetRenditionNodeObj1.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "THUMBNAIL")
                    {
                        DigitalAsset_CurrentThumbnailRenditionNode = InputXMLDocumentObj.CreateElement("DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                        ((XmlElement)DigitalAsset_CurrentThumbnailRenditionNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)DigitalAsset_CurrentThumbnailRenditionNode).SetAttribute("PARENTID", "TRUE");
                        DigitalAsset_CurrentThumbnailRenditionNode.InnerText = DigitalAssetID;
                        AssetRenditionNodeObj1.AppendChild(DigitalAsset_CurrentThumbnailRenditionNode);
                    }

                    // For Original
                    if (AssetRenditionNodeObj1.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                    {
                        DigitalAsset_CurrentOriginalRenditionNode = InputXMLDocumentObj.CreateElement("DIGITALASSET_CURRENTORIGINALRENDITION");
                        ((XmlElement)DigitalAsset_CurrentOriginalRenditionNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)DigitalAsset_CurrentOriginalRenditionNode).SetAttribute("PARENTID", "TRUE");
                        DigitalAsset_CurrentOriginalRenditionNode.InnerText = DigitalAssetID;
                        AssetRenditionNodeObj1.AppendChild(DigitalAsset_CurrentOriginalRenditionNode);
                    }

                    // For Preview
                    if (AssetRenditionNodeObj1.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "PREVIEW")
                    {
                        DigitalAsset_CurrentPreviewRenditionNode = InputXMLDocumentObj.CreateElement("DIGITALASSET_CURRENTPREVIEWRENDITION");
                        ((XmlElement)DigitalAsset_CurrentPreviewRenditionNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)DigitalAsset_CurrentPreviewRenditionNode).SetAttribute("PARENTID", "TRUE");
                        DigitalAsset_CurrentPreviewRenditionNode.InnerText = DigitalAssetID;
                        AssetRenditionNodeObj1.AppendChild(DigitalAsset_CurrentPreviewRenditionNode);
                    }
                }
                #endregion

                // Writes the enriched revision back to the caller's ref string. At this point it
                // holds the generated ids, relations, dates, version and rendition links, but the
                // renditions still have their original names and have not been removed.
                ContentRevisionXML = ContentRevisionNodeObj.OuterXml;

                if (ContentRevisionNodeObj != null)
                {
                    // Only the first CONTENTREVISION_RENDITION element is processed. The loop
                    // never reassigns it; each pass takes that element's first ASSETRENDITION and
                    // removes it at the end, so the loop ends through the break once no
                    // ASSETRENDITION is left, or through an early return.
                    ContentRevision_RenditionNodeObj = ContentRevisionNodeObj.SelectSingleNode("CONTENTREVISION_RENDITION");

                    while (ContentRevision_RenditionNodeObj != null)
                    {
                        if (ContentRevision_RenditionNodeObj.SelectSingleNode("ASSETRENDITION") != null)
                        {
                            AssetRenditionNodeObj = ContentRevision_RenditionNodeObj.SelectSingleNode("ASSETRENDITION");
                            if (IsDiskFull == false)
                            {
                                #region Quota Enforcement

                                //File Size
                                FileDetailsNodeObj = AssetRenditionNodeObj.SelectSingleNode("FILESYSTEM/FILE");
                                // The vault and the rendition's FILESYSTEM/FILE node are handed to
                                // CheckforUsingMediaServer, the node by reference. Its result
                                // selects which DirectoryOperations mode reads the file size from
                                // the node's PATH.
                                IsMediaServerRecord = CommonFunctionsObj.CheckforUsingMediaServer(VaultNodeObj, ref FileDetailsNodeObj);
                                FilePathNodeObj = FileDetailsNodeObj.SelectSingleNode("PATH");

                                DirectoryOperationsObj = new DirectoryOperations(base.UserID, base.Language, base.TenantName, IsMediaServerRecord);
                                // The file size is read before the quota check. A failure stops
                                // the whole build and returns the GETFILESIZE error, whatever the
                                // rendition's type.
                                ErrorXML = DirectoryOperationsObj.GetFileSize(FilePathNodeObj.InnerText, ref filesize);
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_GETFILESIZE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                    return ALEngineErrorObj.ErrorCollectionXML;
                                }
                                // When the vault lacks room for this file, IsDiskFull is set and
                                // DISKISFULL is recorded. An original rendition then also records
                                // ORIGINALRENDITIONCREATIONFAILED and ends the build. Any other
                                // type is dropped from the revision, and the loop continues with
                                // later renditions skipped.
                                if (Vault.CheckIfDiskSpaceAvailable(filesize, ref VaultNodeObj) == false)
                                {
                                    IsDiskFull = true;
                                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DISKISFULL", this.GetType().ToString(), "CreateContentRevision", null, null);
                                    if (AssetRenditionNodeObj.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ORIGINALRENDITIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", null, null);

                                        return ALEngineErrorObj.ErrorCollectionXML;
                                    }
                                }
                                else
                                {
                                    //ContentRevision_RenditionNode
                                    AssetRendition_ContentRevisionNode = InputXMLDocumentObj.CreateElement("CONTENTREVISION_RENDITION");
                                    ((XmlElement)AssetRendition_ContentRevisionNode).SetAttribute("TYPE", "RELATION");
                                    AssetRendition_ContentRevisionNode.InnerText = ContentRevisionID.ToString();
                                    AssetRenditionNodeObj.AppendChild(AssetRendition_ContentRevisionNode);
                                    // FILESIZE defaults to the measured byte count. A
                                    // caller-supplied FILESIZE is kept even if it differs from the
                                    // measured size.
                                    if (AssetRenditionNodeObj.SelectSingleNode("FILESIZE") == null)
                                    {
                                        FileSizeNodeObj = InputXMLDocumentObj.CreateElement("FILESIZE");
                                        FileSizeNodeObj.InnerText = filesize.ToString();
                                        AssetRenditionNodeObj.AppendChild(FileSizeNodeObj);
                                    }

                                    // The new name keeps the full NAME, including any extension,
                                    // and appends the type and id. For example, "report.pdf" as
                                    // Preview with id 1001 and an empty file format becomes
                                    // "report.pdf.Preview.1001.pdf", and with format "PDF" it
                                    // becomes "report.pdf.Preview.1001.PDF".
                                    NewNameSB.Remove(0, NewNameSB.Length);
                                    NameWithoutExtn = AssetRenditionNodeObj.SelectSingleNode("NAME").InnerText;

                                    RenditionType = AssetRenditionNodeObj.SelectSingleNode("RENDITIONTYPE").InnerText;
                                    FileFormat = AssetRenditionObj.GetFileFormat(ref AssetRenditionNodeObj, FilePathNodeObj.InnerText);
                                    // Thumbnails are always named with JPEG, whatever
                                    // GetFileFormat returned. For example, "photo.png" as
                                    // Thumbnail with id 7 becomes "photo.png.Thumbnail.7.JPEG".
                                    if (RenditionType.ToUpper() == "THUMBNAIL")
                                    {
                                        FileFormat = "JPEG";
                                    }

                                    Extension = string.Empty;

                                    // Only when no file format is known does the extension come
                                    // from the name itself. Path.GetExtension yields ".pdf" for
                                    // "report.pdf", and the substring after the last dot gives
                                    // "pdf". A name without a dot, such as "scan", gives the
                                    // three-part form "scan.Preview.1001".
                                    if (FileFormat == "")
                                    {
                                        if (NameWithoutExtn.Contains("."))
                                        {
                                            Extension = System.IO.Path.GetExtension(NameWithoutExtn);
                                            Extension = Extension.Substring(Extension.LastIndexOf('.') + 1);
                                        }

                                        if (Extension == "")
                                        {

                                            NewNameSB.AppendFormat("{0}.{1}.{2}", NameWithoutExtn, RenditionType, AssetRenditionNodeObj.SelectSingleNode("ASSETRENDITIONID").InnerText);
                                        }
                                        else
                                        {
                                            NewNameSB.AppendFormat("{0}.{1}.{2}.{3}", NameWithoutExtn, RenditionType, AssetRenditionNodeObj.SelectSingleNode("ASSETRENDITIONID").InnerText, Extension);
                                        }
                                    }
                                    else
                                    {
                                        NewNameSB.AppendFormat("{0}.{1}.{2}.{3}", NameWithoutExtn, RenditionType, AssetRenditionNodeObj.SelectSingleNode("ASSETRENDITIONID").InnerText, FileFormat);
                                    }
                                    AssetRenditionNodeObj.SelectSingleNode("NAME").InnerText = NewNameSB.ToString();
                                    // For the ACTUALFILE field the vault's mount point is set as
                                    // an attribute before CommonFunctions.UpdateFileNode is given
                                    // the node and the vault. A failure ends the build with
                                    // FILEMOVE, and on success the file node's NAME is set to the
                                    // new name.
                                    NameNodeObj = AssetRenditionNodeObj.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");
                                    if (NameNodeObj != null)
                                    {
                                        ((XmlElement)NameNodeObj).SetAttribute("MountPoint", VaultMountPoint);
                                        ErrorXML = CommonFunctionsObj.UpdateFileNode(ref NameNodeObj, VaultNodeObj);
                                        if (ErrorXML != null)
                                        {
                                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_FILEMOVE", this.GetType().ToString(), "CreateContentRevision", null, ErrorXML);
                                            return ALEngineErrorObj.ErrorCollectionXML;
                                        }
                                        NameNodeObj.SelectSingleNode("NAME").InnerText = NewNameSB.ToString();
                                    }
                                    // The rendition's XML, with its new name, size and relations,
                                    // becomes a CREATEDATA operation. It is queued below together
                                    // with the vault usage update.
                                    OperObj = new Operation("ENTITY", "CREATEDATA");
                                    OperObj.AddParameter("INPUTXML", AssetRenditionNodeObj.OuterXml);

                                    // Requests XML that adds filesize to the vault's used space;
                                    // for example, a 2048-byte file yields an ADD of 2048 for that
                                    // VAULTID. An update operation is built only when the call
                                    // returns an empty result and supplies non-empty
                                    // OperationXmlVault.
                                    TotalUsedDiskSpaceOperationXmlVault = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(VaultNodeObj.SelectSingleNode("VAULTID").InnerText, filesize, "ADD", ref OperationXmlVault);
                                    if (string.IsNullOrEmpty(TotalUsedDiskSpaceOperationXmlVault))
                                    {
                                        if (!string.IsNullOrEmpty(OperationXmlVault))
                                        {
                                            UsedDiskSpaceOperObj = new Operation("ENTITY", "UPDATE");
                                            UsedDiskSpaceOperObj.AddParameter("INPUTXML", OperationXmlVault);
                                        }
                                    }

                                    // Original renditions go to the transactional queue with the
                                    // revision. Every other type goes to the queue built with
                                    // false, which the public method executes only after the first
                                    // queue succeeds.
                                    if (AssetRenditionNodeObj.SelectSingleNode("RENDITIONTYPE").InnerText.ToUpper() == "ORIGINAL")
                                    {
                                        QMQueueObjWithTransaction.AddOperation(OperObj);
                                        QMQueueObjWithTransaction.AddOperation(UsedDiskSpaceOperObj);
                                    }
                                    else
                                    {
                                        QMQueueObjWithOutTransaction.AddOperation(OperObj);
                                        QMQueueObjWithOutTransaction.AddOperation(UsedDiskSpaceOperObj);
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DISKISFULL", this.GetType().ToString(), "CreateContentRevision", null, null);
                            }
                            // The rendition is detached whether it was queued or skipped. This
                            // keeps it out of the revision's own CREATEDATA and also advances the
                            // loop to the next ASSETRENDITION.
                            ContentRevision_RenditionNodeObj.RemoveChild(AssetRenditionNodeObj);
                        }
                        else
                        {
                            string LocationXML = QMQueueObjWithOutTransaction.Xml;
                            break;
                        }

                        // Clears the vault XML so that the next rendition's usage update is built
                        // only from its own GetTotalUsedDiskSpaceXml result.
                        OperationXmlVault = null;
                    }

                    if (ContentRevision_RenditionNodeObj != null)
                    {
                        // Removes the now-empty CONTENTREVISION_RENDITION wrapper, because
                        // rendition links are carried by the renditions themselves and not by the
                        // revision.
                        ContentRevisionNodeObj.RemoveChild(ContentRevision_RenditionNodeObj);
                    }
                }

                #region SetContentRevisionasAdded
                // The revision itself is queued last on the transactional queue. It comes after
                // the relation removals, the asset version update and any original renditions, and
                // it carries only the revision fields and relations left after the renditions were
                // removed.
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", ContentRevisionNodeObj.OuterXml);
                QMQueueObjWithTransaction.AddOperation(OperObj);

                #endregion SetContentRevisionasAdded
                #endregion
            }

            catch (Exception ex)
            {
                // The exception is recorded and logged, and the collection XML is returned to the
                // public method. There it is non-null, so neither queue is executed.
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONCREATIONFAILED", this.GetType().ToString(), "CreateContentRevision", ex, null);
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, ErrorXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            // The collection may hold non-fatal entries here, such as disk-full notes. The public
            // method executes the queues only when this value is null.
            return ALEngineErrorObj.ErrorCollectionXML;
        }


        /// <summary>
        /// 
        /// This method is used to update metadata of a ContentRevision
        /// </summary>
        /// <param name="ContentRevisionXML" Type="System.String">
        /// <para>
        ///  Represents xml containing the details of the ContentRevision to be updated
        /// </para>
        /// </param>
        /// <returns>
        /// Result in the form of a XML
        /// </returns>
        /// <exception cref="System.Exception">
        /// This method will throw exceptions in the following conditions 
        /// <list type="number">
        ///     <listheader>
        ///     <description>This constructor will throw exceptions in the following conditions</description>
        ///     </listheader> 
        /// 	<item>
        /// 		<description>If updation of ContentRevision failed</description>
        /// 	</item>
        /// 	<item>
        /// 		<description>If the current user has no rights to update the ContentRevision</description>
        /// 	</item>
        /// </list>
        /// </exception>

        /// 
        /// <example>
        /// Calling UpdateContentRevision on the same instance of ContentRevision multiple times.
        /// <code>
        /// 
        /// string Errorxml;
        /// ContentRevision ContentRevisionObj = new ContentRevision(UserID, Language, TenantName);
        /// ErrorXML=ContentRevisionObj.UpdateContentRevision("<CONTENTREVISION>
        ///		<CONTENTREVISIONID>0002008-04-01 17:35:47.847</CONTENTREVISIONID>
        ///		<CONTENTREVISION_METADATA>CON08-RHFSPRO-REGULARPLUS</CONTENTREVISION_METADATA>
        ///	</CONTENTREVISION>");
        /// </code>
        /// </example>
        
        //-------------------------------------------------------------------------------------------------------------------------//
        public string
        UpdateContentRevision(
        string ContentRevisionXML
        )
        //-------------------------------------------------------------------------------------------------------------------------//
        {
            string InputXML;

            XmlDocument InputXMLDocumentObj = null;
            XmlNode ContentRevisionNodeObj = null;
            string ContentRevisionID = null;
            XmlNode NodeIdentifier = null;
            string ErrorXML = null;

            string DigitalAssetID = null;
            string ALEngineErrorXML = null;

            XmlDocument SearchDocumentObj = null;
            XmlDocument SectionDocumentObj = null;

            XmlNode DigitalAssetNodeObj = null;
            XmlNode SectionNodeObj = null;

            string SectionDetailsXML = null;

            #region Variable Declaration For Permissions
            XmlNode SecurityPolicyNodeObj = null;
            XmlNode SectionOwnerNodeObj = null;
            #endregion

            #region Variable Declaration For Checking DigitalAsset MarkedAsDeleted
            XmlNode AssetExpiredNodeObj = null;
            #endregion

            #region Formation of the Operation XML for the ContentRevision updation
            /// <remarks>
            ///     Input XML Schema
            ///     
            ///     <CONTENTREVISION>
            ///	            <CONTENTREVISIONID>VALUE</CONTENTREVISIONID>
            ///         <DIGITALASSET_CONTENTREVISION TYPE="RELATION" PARENTID="TRUE">
            ///             DIGITALASSETID
            ///         </DIGITALASSET_CONTENTREVISION>
            ///		    <MODIFIEDON>
            ///			    <DATETYPE VALUE="SQLDATE" ZONE="TO BE FURNISHED">2009-03-24 21:19:19.000</DATETYPE>
            ///			    <DATE>2009-03-24 21:19:19.000</DATE>
            ///		    </MODIFIEDON>
            ///	    </CONTENTREVISION>
            /// </remarks>        
            #endregion
            try
            {
                // A single-operation queue built with false. Only the one UPDATEDATA below is
                // submitted.
                QMQueueObj = new Welbeza.OperationQueue(false);
                InputXMLDocumentObj = new XmlDocument();
                InputXMLDocumentObj.LoadXml(ContentRevisionXML);
                ContentRevisionNodeObj = InputXMLDocumentObj.SelectSingleNode("CONTENTREVISION");

                // The input must carry CONTENTREVISIONID. It is used only to find the owning
                // asset; the update itself sends the whole CONTENTREVISION node.
                ContentRevisionID = ContentRevisionNodeObj.SelectSingleNode("CONTENTREVISIONID").InnerText;

                #region Retrieve DigitalAssetID Based on ContentRevision

                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                // Finds the asset that owns the revision through the DIGITALASSET_CONTENTREVISION
                // relation. The search also reads ASSETEXPIRED and MARKEDASDELETED for the
                // blocking checks below.
                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                SearchObj.AddFields("ASSETEXPIRED", "DIGITALASSET");
                SearchObj.AddFields("MARKEDASDELETED", "DIGITALASSET");
                string DigitalAssetXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "UpdateContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                SearchDocumentObj = new XmlDocument();
                SearchDocumentObj.LoadXml(DigitalAssetXML);

                DigitalAssetNodeObj = SearchDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
                if (DigitalAssetNodeObj != null)
                {
                    DigitalAssetID = DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText;
                    // For checking that the Digital Asset has been marked for deletion or not
                    ErrorXML = CommonFunctionsObj.CheckIfAssetDeleted(DigitalAssetNodeObj, "UpdateContentRevision", ALEngineErrorObj);
                    if (!String.IsNullOrEmpty(ErrorXML))
                    {
                        return ErrorXML;
                    }
                    // Expiry blocks the update only when the tenant enabled it and ASSETEXPIRED is
                    // exactly "1". A missing node or any other value lets the update continue.
                    if (IsAssetExpiryEnabled)
                    {
                        AssetExpiredNodeObj = DigitalAssetNodeObj.SelectSingleNode("ASSETEXPIRED");
                        if (AssetExpiredNodeObj != null && AssetExpiredNodeObj.InnerText == "1")
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "UpdateContentRevision", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                #endregion

                #region Checking for DigitalAsset Security Policy

                // Repeats the section lookup for the asset found above. Unlike the creation path,
                // this lookup reports SECTIONNOTFOUND when no section row comes back.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                SectionDetailsXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionDetailsXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "UpdateContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // Parse the Search result and do Access Policy Evaluation
                SectionDocumentObj = new XmlDocument();
                SectionDocumentObj.LoadXml(SectionDetailsXML);

                SectionNodeObj = SectionDocumentObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (SectionNodeObj != null)
                {
                    SecurityPolicyNodeObj = SectionNodeObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    SectionOwnerNodeObj = SectionNodeObj.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (SectionOwnerNodeObj != null)
                    {
                        if (SecurityPolicyNodeObj != null)
                        {
                            if (SectionObj.IsAccessAllowed(SectionOwnerNodeObj.InnerText, SecurityPolicyNodeObj.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION") == false)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "UpdateContentRevision", null, null);
                                return ALEngineErrorObj.ErrorCollectionXML;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONNOTFOUND", this.GetType().ToString(), "UpdateContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                #endregion
                #region UpdationDate

                // MODIFIEDON is added with the current date only when the caller did not send one.
                // All other fields in the input pass through unchanged.
                if (ContentRevisionNodeObj.SelectSingleNode("MODIFIEDON") == null)
                {
                    NodeIdentifier = InputXMLDocumentObj.CreateElement("MODIFIEDON");
                    NodeIdentifier.InnerXml = CommonFunctions.GetCurrentDateNode();
                    ContentRevisionNodeObj.AppendChild(NodeIdentifier);
                }

                #endregion

                // The whole input node, including any fields the caller put in it, is sent as a
                // single UPDATEDATA.
                OperObj = new Welbeza.Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", ContentRevisionNodeObj.OuterXml);
                QMQueueObj.AddOperation(OperObj);
                InputXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                ErrorXML = OMIObj.Execute(ref InputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONUPDATIONFAILED", this.GetType().ToString(), "UpdateContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONUPDATIONFAILED", this.GetType().ToString(), "UpdateContentRevision", ex, null);
                ALEngineErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, ALEngineErrorXML);
                ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ALEngineErrorXML;
            }

            // Success returns null, whereas the other public methods return the error collection
            // at the end.
            return null;
        }

        /// <summary>
        /// This method is used to delete the ContentRevision
        /// </summary>
        /// <param name="ContentRevisionIDListXML" Type="System.String">
        /// <para>
        ///  Represents xml containing the details of the ContentRevision to be deleted
        /// </para>
        /// </param>
        /// <returns>
        ///  Result in the form of a XML
        /// </returns>
        /// <exception cref="System.Exception">
        /// This method will throw exceptions in the following conditions
        /// <list type="number">
        ///     <listheader>
        ///     <description>This constructor will throw exceptions in the following conditions</description>
        ///     </listheader>  
        /// 	<item>
        /// 		<description>If deletion of ContentRevision failed</description>
        /// 	</item>
        /// 	<item>
        /// 		<description>If the current user has no rights to delete the ContentRevision</description>
        /// 	</item>
        /// </list>
        /// </exception>

        /// 
        /// <example>
        /// Calling DeleteContentRevision on the same instance of ContentRevision multiple times, passing ContentRevisionIDListXML
        /// <code>
        /// 
        /// string InputXML;
        /// string Errorxml;
        /// ContentRevision ContentRevisionObj = new ContentRevision(UserID, Language, TenantName);
        /// ErrorXML=ContentRevisionObj.DeleteContentRevision(InputXML);
        /// 
        /// </code>
        /// </example>
        
        //-------------------------------------------------------------------------------------------------------------------------//
        public string
        DeleteContentRevision(string ContentRevisionIDListXML)
        //-------------------------------------------------------------------------------------------------------------------------//
        {
            string InputXML;
            XmlDocument InputXMLDocumentObj = null;
            XmlNode ContentRevisionNodeObj = null;
            string ContentRevisionID = null;
            string ErrorXML = null;

            string DigitalAssetID = null;
            string ALEngineErrorXML = null;

            XmlDocument SearchDocumentObj = null;
            XmlDocument SectionDocumentObj = null;

            XmlNode DigitalAssetNodeObj = null;
            XmlNode SectionNodeObj = null;

            string SectionDetailsXML = null;

            string CurrentContentRevisionID = null;

            XmlNodeList ContentRevisionIDNodeList = null;

            #region Variable Declaration For Permissions
            XmlNode SecurityPolicyNodeObj = null;
            XmlNode SectionOwnerNodeObj = null;
            #endregion

            #region Variable Declaration For Checking DigitalAsset MarkedAsDeleted
            XmlNode AssetExpiredNodeObj = null;
            #endregion

            #region Formation of the Operation XML for the ContentRevision deletion
            /// <remarks>
            ///     Input XML Schema
            ///     
            ///     <CONTENTREVISIONCOLLECTION> 
            ///         <CONTENTREVISION>
            ///	                <CONTENTREVISIONID>VALUE</CONTENTREVISIONID>
            ///         </CONTENTREVISION>
            ///         . . . 
            ///     </CONTENTREVISIONCOLLECTION>
            /// </remarks>        
            #endregion
            try
            {
                // Deletions are collected into a queue built with true and submitted in one
                // Execute call.
                QMQueueObj = new Welbeza.OperationQueue(true);

                InputXMLDocumentObj = new XmlDocument();
                InputXMLDocumentObj.LoadXml(ContentRevisionIDListXML);

                // Only the first listed revision is used to find the asset, and its section policy
                // is the one evaluated. Each listed id is then checked against that asset before
                // it may be deleted.
                ContentRevisionNodeObj = InputXMLDocumentObj.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                ContentRevisionID = ContentRevisionNodeObj.SelectSingleNode("CONTENTREVISIONID").InnerText;

                #region Retrieve DigitalAsset Details

                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                SearchObj.AddFields("ASSETEXPIRED", "DIGITALASSET");
                SearchObj.AddFields("MARKEDASDELETED", "DIGITALASSET");
                // The asset's current revision id is also fetched so that the loop can refuse to
                // delete it. The lookup of that id assumes the asset has a current revision.
                SearchObj.AddFields("CONTENTREVISIONID", "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
                string DigitalAssetXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                SearchDocumentObj = new XmlDocument();
                SearchDocumentObj.LoadXml(DigitalAssetXML);

                DigitalAssetNodeObj = SearchDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
                if (DigitalAssetNodeObj != null)
                {
                    DigitalAssetID = DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText;
                    CurrentContentRevisionID = DigitalAssetNodeObj.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                    // For checking that the Digital Asset has been marked for deletion or not
                    ErrorXML = CommonFunctionsObj.CheckIfAssetDeleted(DigitalAssetNodeObj, "DeleteContentRevision", ALEngineErrorObj);

                    if (!String.IsNullOrEmpty(ErrorXML))
                    {
                        return ErrorXML;
                    }
                    if (IsAssetExpiryEnabled)
                    {
                        AssetExpiredNodeObj = DigitalAssetNodeObj.SelectSingleNode("ASSETEXPIRED");
                        if (AssetExpiredNodeObj != null && AssetExpiredNodeObj.InnerText == "1")
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "DeleteContentRevision", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETNOTFOUND", this.GetType().ToString(), "DeleteContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                #endregion

                #region Checking for DigitalAsset Security Policy

                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECTION", "ENTITY");

                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                SectionDetailsXML = null;
                ErrorXML = SearchObj.DoSearch(ref SectionDetailsXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // Parse the Search result and do Access Policy Evaluation
                SectionDocumentObj = new XmlDocument();
                SectionDocumentObj.LoadXml(SectionDetailsXML);

                SectionNodeObj = SectionDocumentObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                string SectionID = SectionNodeObj.SelectSingleNode("SECTIONID").InnerText;
                SecurityPolicyNodeObj = SectionNodeObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                SectionOwnerNodeObj = SectionNodeObj.SelectSingleNode("SECTION_OWNER/USER/USERID");
                if (SectionOwnerNodeObj != null)
                {
                    if (SecurityPolicyNodeObj != null)
                    {
                        if (SectionObj.IsAccessAllowed(SectionOwnerNodeObj.InnerText, SecurityPolicyNodeObj.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION") == false)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "DeleteContentRevision", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "DeleteContentRevision", null, null);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "DeleteContentRevision", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                #endregion

                #region Deletion of Content Revision
                // For example, with current revision 50 and input ids 50, 51 and 77, where 77
                // belongs to another asset: 50 records CANNOTDELETECURRENTCONTENTREVISION, 77
                // records ACCESSDENIED and is skipped, and only 51 is queued. The loop never stops
                // early for these rejections.
                ContentRevisionIDNodeList = InputXMLDocumentObj.SelectNodes("CONTENTREVISIONCOLLECTION/CONTENTREVISION/CONTENTREVISIONID");
                foreach (XmlNode ContentRevisionIDNode in ContentRevisionIDNodeList)
                {
                    if (ContentRevisionIDNode.InnerText != CurrentContentRevisionID)
                    {
                        // Each listed revision must belong to the digital asset whose policy was evaluated above
                        SearchObj = new SearchHelper(UserID, Language, TenantName);

                        SearchObj.SearchAllFacets = false;

                        SearchObj.SortColumnName = "DIGITALASSETID";
                        SearchObj.SortOrder = "ASC";
                        SearchObj.MaxResultSize = 1;

                        SearchObj.Init("DIGITALASSET", "ENTITY");
                        // Looks up each id's owning asset separately, because the access check
                        // above covered only the asset of the first listed revision.
                        SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionIDNode.InnerText, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                        SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                        string OwnerAssetXML = null;
                        ErrorXML = SearchObj.DoSearch(ref OwnerAssetXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_DIGITALASSETREADFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                        XmlDocument OwnerAssetDocumentObj = new XmlDocument();
                        OwnerAssetDocumentObj.LoadXml(OwnerAssetXML);
                        XmlNode OwnerAssetIDNode = OwnerAssetDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                        if (OwnerAssetIDNode == null || OwnerAssetIDNode.InnerText != DigitalAssetID)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "DeleteContentRevision", null, null);
                            continue;
                        }

                        // Deletion is queued by entity id and the CONTENTREVISION type name.
                        // Whatever the framework does with relations or renditions of that
                        // revision is outside this method.
                        OperObj = new Operation("ENTITY", "DELETE");
                        OperObj.AddParameter("ENTITYID", ContentRevisionIDNode.InnerText);
                        OperObj.AddParameter("ENTITYTYPENAME", "CONTENTREVISION");
                        QMQueueObj.AddOperation(OperObj);
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CANNOTDELETECURRENTCONTENTREVISION", this.GetType().ToString(), "DeleteContentRevision", null, null);
                    }
                }
                #endregion

                // The queue is submitted whatever the loop queued, including when every listed id
                // was rejected. The entries recorded by the loop are returned through the
                // collection.
                InputXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                ErrorXML = OMIObj.Execute(ref InputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONDELETIONFAILED", this.GetType().ToString(), "DeleteContentRevision", null, ErrorXML);
                    ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ALEngineErrorXML;
                }
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONDELETIONFAILED", this.GetType().ToString(), "DeleteContentRevision", ex, null);
                ALEngineErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, ALEngineErrorXML);
                ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ALEngineErrorXML;
            }

            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// This method is used to set a ContentRevision as current under a DigitalAsset
        /// </summary>
        /// <param name="DigitalAssetID" Type="System.UInt64">
        /// <para>
        /// Represents uniqueid of the digitalasset whose current contentrevision will be set
        /// </para>
        /// </param>
        /// <param name="ContentRevisionID" Type="System.UInt64">
        /// <para>
        /// Represents uniqueid of the contentrevision to be set as current
        /// </para>
        /// </param>
        /// <returns>
        ///  Result in the form of a XML
        /// </returns>
        /// <exception cref="System.Exception">
        /// This method will throw exceptions in the following conditions
        /// <list type="number">
		///     <listheader>
		///     <description>This constructor will throw exceptions in the following conditions</description>
		///     </listheader>
        /// 	<item>
        /// 		<description>If setting ContentRevision as current under a DigitalAsset failed</description>
        /// 	</item>
        /// 	<item>
        /// 		<description>If the current user has no rights to set a ContentRevision as current under a DigitalAsset</description>
        /// 	</item>
        /// </list>
        /// </exception>

        /// 
        /// <example>
        /// Calling SetAsCurrentContentRevision on the same instance of ContentRevision multiple times, passing DigitalAssetID and ContentRevisionID.
        /// <code>
        /// 
        /// ulong DigitalAssetID;
        /// ulong ContentRevisionID;
        /// string Errorxml;
        /// ContentRevision ContentRevisionObj = new ContentRevision(UserID, Language, TenantName);
        /// ErrorXML=ContentRevisionObj.SetAsCurrentContentRevision(DigitalAssetID,ContentRevisionID);
        /// 
        /// </code>
        /// </example>
        
        //-------------------------------------------------------------------------------------------------------------------------//
        public string
       SetAsCurrentContentRevision(UInt64 DigitalAssetID, UInt64 ContentRevisionID)
        //-------------------------------------------------------------------------------------------------------------------------//
        {
            string DigitalAssetXML;
            XmlNode DigitalAssetNodeObj = null;
            string CurrentContentRevisionID = null;
            string ErrorXML = null;
            string ALEngineErrorXML = null;
            string InputXML = null;

            #region Variable Declaration For Permissions
            XmlDocument SectionDocumentObj = null;
            XmlNode SectionNodeObj;
            XmlNode SecurityPolicyNodeObj = null;
            XmlNode SectionOwnerNodeObj = null;
            #endregion

            CommonFunctions CommonFunctionALObj = null;

            #region Variable Declaration For Relationship Operations
            XmlDocument RelationshipDocumentObj = null;
            XmlNode RelationshipTypesNodeObj = null;
            XmlNode AssemblyNodeObj = null;
            XmlNode NewNodeObj;
            UInt64 AssemblyID = 0;
            string RelationshipXML = null;
            #endregion

            #region Variable Declaration For SetRenditions As HasChilds
            string AuditXML = null;
            string DigitalAssetRetrieveXML = null;
            XmlDocument CurrentDigitalAssetDocumentObj = null;
            XmlNode DigitalAsset_CurrentRevision_ContentRevisionNode = null;
            XmlNode DigitalAsset_CurrentThumbnailRenditionNode = null;
            string CurrentThumbnailRenditionID = null;
            XmlNode DigitalAsset_CurrentRenditionNode = null;
            string CurrentOriginalRenditionID = null;
            XmlNode DigitalAsset_CurrentPreviewRenditionNode = null;
            string CurrentPreviewRenditionID = null;
            string NewThumbnailRenditionID = null;
            string NewOriginalRenditionID = null;
            string NewPreviewRenditionID = null;
            XmlNode HasChildsNode = null;
            #endregion

            #region Variable Declaration For SethasRendition
            string RenditionRetrieveXML = null;
            XmlDocument RenditionDocumentObj = null;
            XmlNode RenditionNodeObj = null;
            #endregion

            #region Variable Declaration For FileMediaServer
            XmlNode FileNodeObj;
            bool IsFileOnMediaServer = false;
            XmlNode ActualFilePathNode = null;
            string ActualFilePath = null;
            #endregion

            #region XMP
            MediaRequestRouter XMPMediaRequestObj;
            StringBuilder MediaRequestXMLSB = null;
            string XMPProcessor = null;
            #endregion
            #region Formation of the Operation XML for the relationship operations
            /// <remarks>
            ///     Input XML Schema
            ///     
            ///     <RELATIONSHIP>
            ///         <ASSEMBLY>
            ///             <CONTAINERTYPEID>VALUE</CONTAINERTYPEID>
            ///             <CONTAINSTYPEID>VALUE</CONTAINSTYPEID>  
            ///             <RELATIONSHIPTYPEID>VALUE</RELATIONSHIPTYPEID>
            ///             <RELATIONSHIPTYPE>VALUE</RELATIONSHIPTYPE>
            ///             <TYPE>ENTITY</TYPE>
            ///             <CONTAINSID>VALUE</CONTAINSID>
            ///             <CONTAINERID>VALUE</CONTAINERID>
            ///         </ASSEMBLY>
            ///     </RELATIONSHIP>
            /// </remarks>        
            #endregion
            try
            {
                // All relation changes and the HASCHILDS update go into one queue built with true
                // and are submitted in a single Execute call.
                QMQueueObj = new Welbeza.OperationQueue(true);
                CommonFunctionALObj = new CommonFunctions(base.UserID, base.Language, base.TenantName);

                #region Retrieve Info For DigitalAsset
                RelationshipDocumentObj = new XmlDocument();
                SectionDocumentObj = new XmlDocument();
                DigitalAssetRetrieveXML = null;
                StringBuilder NewOutputXMLSB = new StringBuilder();
                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                NewOutputXMLSB = new StringBuilder(1000);
                // The hand-built search XML takes tenant, language, user id, session id and asset
                // id as {0} to {4}. {4} is used twice: once to pick the section and once to limit
                // the SECTION_DIGITALASSET branch to this asset. The owner, the policy and the
                // asset's expiry and deletion flags all come back in one result.
                NewOutputXMLSB.AppendFormat("<SEARCH>" +
                                                "<SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>" +
                                                "<TARGETOBJECT>SECTION</TARGETOBJECT>" +
                                                "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                                                "<TARGETENTITY>" +
                                                    "<FILTERLIST>" +
                                                        "<FILTER>" +
                                                            "<FILTERID>1</FILTERID>" +
                                                            "<EXPRESSION>DIGITALASSETID</EXPRESSION>" +
                                                            "<OPERATOR>EQUALTO</OPERATOR>" +
                                                            "<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>" +
                                                            "<ISCASESENSITIVE>False</ISCASESENSITIVE>      " +
                                                            "<RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>       " +
                                                         "</FILTER>" +
                                                    "</FILTERLIST>		" +
                                                    "<RELATIONSHIP NAME='SECTION_OWNER'>" +
	                                                    "<SELECTLIST>" +
		                                                    "<EXPRESSION>" +
			                                                    "<FIELDNAME>USERID</FIELDNAME>" +
			                                                    "<ALIAS>USERID</ALIAS>" +
		                                                    "</EXPRESSION>" +
	                                                    "</SELECTLIST>" +
                                                    "</RELATIONSHIP>" +
                                                    "<RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>" +
	                                                    "<SELECTLIST>" +
		                                                    "<EXPRESSION>" +
			                                                    "<FIELDNAME>SECURITYPOLICYID</FIELDNAME>" +
			                                                    "<ALIAS>SECURITYPOLICYID</ALIAS>" +
		                                                    "</EXPRESSION>" +
		                                                    "<EXPRESSION>" +
			                                                    "<FIELDNAME>POLICYDETAILS</FIELDNAME>" +
			                                                    "<ALIAS>POLICYDETAILS</ALIAS>" +
		                                                    "</EXPRESSION>" +
	                                                    "</SELECTLIST>" +
                                                    "</RELATIONSHIP>" +
                                                    "<RELATIONSHIP NAME='SECTION_DIGITALASSET'>" +
	                                                    "<SELECTLIST>" +
		                                                    "<EXPRESSION>" +
			                                                    "<FIELDNAME>DIGITALASSETID</FIELDNAME>" +
			                                                    "<ALIAS>DIGITALASSETID</ALIAS>" +
		                                                    "</EXPRESSION>" +
                                                             "<EXPRESSION>" +
			                                                    "<FIELDNAME>ASSETEXPIRED</FIELDNAME>" +
			                                                    "<ALIAS>ASSETEXPIRED</ALIAS>" +
		                                                    "</EXPRESSION> " +
                                                            "<EXPRESSION>" +
			                                                    "<FIELDNAME>MARKEDASDELETED</FIELDNAME>" +
			                                                    "<ALIAS>MARKEDASDELETED</ALIAS>" +
		                                                    "</EXPRESSION>                                                           " +
	                                                    "</SELECTLIST>" +
                                                        "<FILTERLIST>" +
		                                                    "<FILTER>" +
		                                                        "<FILTERID>2</FILTERID>" +
		                                                        "<EXPRESSION>DIGITALASSETID</EXPRESSION>" +
		                                                        "<OPERATOR>EQUALTO</OPERATOR>" +
		                                                        "<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>" +
		                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    " +
	                                                        "</FILTER>" +
                                                        "</FILTERLIST>" +
                                                    "</RELATIONSHIP>                                                   " +
                                                "</TARGETENTITY>" +
                                            "</SEARCH>", base.TenantName, base.Language, base.UserID.ToString(), base.SessionID.ToString(), DigitalAssetID.ToString());
                // GetHierarchialData returns nested XML, which the code reads as
                // SECTIONCOLLECTION/SECTION, with owner, policy and asset beneath it.
                ErrorXML = OMIObj.GetHierarchialData(NewOutputXMLSB.ToString(), ref AuditXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ALEngineErrorXML;
                }
                // Parse the Search result and do Access Policy Evaluation
                SectionDocumentObj = new System.Xml.XmlDocument();
                SectionDocumentObj.LoadXml(AuditXML);

                SectionNodeObj = SectionDocumentObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                string SectionID = SectionNodeObj.SelectSingleNode("SECTIONID").InnerText;
                SecurityPolicyNodeObj = SectionNodeObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                SectionOwnerNodeObj = SectionNodeObj.SelectSingleNode("SECTION_OWNER/USER/USERID");

                // Deletion and expiry are checked before the owner and policy here, the reverse of
                // Update and Delete. The same blocked asset still gets a single refusal.
                ErrorXML = CommonFunctionALObj.CheckIfAssetDeleted(SectionNodeObj.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET"), "SetAsCurrentContentRevision", ALEngineErrorObj);
                if (!String.IsNullOrEmpty(ErrorXML))
                {
                    return ErrorXML;
                }
                #region Block Asset Expired Node
                if (IsAssetExpiryEnabled)
                {
                    XmlNode AssetExpiredNode = SectionNodeObj.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET/ASSETEXPIRED");
                    if (AssetExpiredNode != null && AssetExpiredNode.InnerText == "1")
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                }
                #endregion

                // The same owner and policy rules as the other methods: each missing piece, or a
                // refusal of DW_MODIFY_PERMISSION, returns before anything is queued.
                if (SectionOwnerNodeObj != null)
                {
                    if (SecurityPolicyNodeObj != null)
                    {
                        if (SectionObj.IsAccessAllowed(SectionOwnerNodeObj.InnerText, SecurityPolicyNodeObj.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION") == false)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                            ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                // Reads the asset's current revision, its three current rendition links and
                // HASCHILDS. These are needed to remove the old links and to decide whether
                // HASCHILDS changes.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID.ToString(), false, "DIGITALASSET");
                SearchObj.AddFields("CONTENTREVISIONID", "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTORIGINALRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "DIGITALASSET.DIGITALASSET_CURRENTPREVIEWRENDITION");
                SearchObj.AddFields("HASCHILDS", "DIGITALASSET");
                DigitalAssetXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ALEngineErrorXML;
                }
                CurrentDigitalAssetDocumentObj = new XmlDocument();
                CurrentDigitalAssetDocumentObj.LoadXml(DigitalAssetXML);

                DigitalAssetNodeObj = CurrentDigitalAssetDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID");
                HasChildsNode = CurrentDigitalAssetDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/HASCHILDS");

                // An asset without a current revision is refused. The queued REMOVEASSOCIATIONS
                // below always needs an existing revision id to detach.
                if (DigitalAssetNodeObj != null)
                {
                    CurrentContentRevisionID = DigitalAssetNodeObj.InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                // The thumbnail, original and preview links are optional. A missing one leaves its
                // id null, and no removal is queued for it.
                DigitalAsset_CurrentThumbnailRenditionNode = CurrentDigitalAssetDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION/ASSETRENDITIONID");
                if (DigitalAsset_CurrentThumbnailRenditionNode != null)
                    CurrentThumbnailRenditionID = DigitalAsset_CurrentThumbnailRenditionNode.InnerText;

                DigitalAsset_CurrentRenditionNode = CurrentDigitalAssetDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION/ASSETRENDITIONID");
                if (DigitalAsset_CurrentRenditionNode != null)
                    CurrentOriginalRenditionID = DigitalAsset_CurrentRenditionNode.InnerText;

                DigitalAsset_CurrentPreviewRenditionNode = CurrentDigitalAssetDocumentObj.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION/ASSETRENDITIONID");
                if (DigitalAsset_CurrentPreviewRenditionNode != null)
                    CurrentPreviewRenditionID = DigitalAsset_CurrentPreviewRenditionNode.InnerText;
                #endregion

                #region Retrieve Info For ContentRevison

                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                // Reads the requested revision with its child-asset and owning-asset relations.
                // The child relation decides HASCHILDS, and the owner relation proves that the
                // revision belongs to this asset.
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "CONTENTREVISION");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");

                DigitalAssetRetrieveXML = null;
                ErrorXML = SearchObj.DoSearch(ref DigitalAssetRetrieveXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ALEngineErrorXML;
                }

                // The document is reloaded with the revision result. Nodes read from the asset
                // result earlier keep their values, but new selections now see only the revision.
                CurrentDigitalAssetDocumentObj.LoadXml(DigitalAssetRetrieveXML);
                // The revision must belong to the digital asset whose policy was evaluated above
                XmlNode OwnerAssetIDNode = CurrentDigitalAssetDocumentObj.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION/DIGITALASSET_CONTENTREVISION/DIGITALASSET/DIGITALASSETID");
                // The owner id is compared as text with the UInt64 argument. Asset 1001 passes
                // only if the relation holds "1001", so a revision from another asset, or one with
                // no owner, is refused with ACCESSDENIED.
                if (OwnerAssetIDNode == null || OwnerAssetIDNode.InnerText != DigitalAssetID.ToString())
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ACCESSDENIED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                // A minimal DIGITALASSET node with only the id and HASCHILDS is built for a
                // possible UPDATEDATA. It is never appended to the document, and only its OuterXml
                // is queued.
                DigitalAsset_CurrentRevision_ContentRevisionNode = CurrentDigitalAssetDocumentObj.CreateElement("DIGITALASSET");
                XmlNode DigitalAssetIDNode = CurrentDigitalAssetDocumentObj.CreateElement("DIGITALASSETID");
                DigitalAssetIDNode.InnerText = DigitalAssetID.ToString();
                DigitalAsset_CurrentRevision_ContentRevisionNode.AppendChild(DigitalAssetIDNode);
                XmlNode DigitalAssetHasChildsNode = CurrentDigitalAssetDocumentObj.CreateElement("HASCHILDS");
                DigitalAsset_CurrentRevision_ContentRevisionNode.AppendChild(DigitalAssetHasChildsNode);
                // HASCHILDS follows the new revision: a revision with a child asset turns "0" into
                // "1", and one without turns "1" into "0". When the flag already matches, or holds
                // any other value, no update is queued.
                if (CurrentDigitalAssetDocumentObj.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION/CONTENTREVISION_CHILDASSET/DIGITALASSET") != null)
                {
                    if (HasChildsNode.InnerText == "0")
                    {
                        DigitalAssetHasChildsNode.InnerText = "1";
                        OperObj = new Welbeza.Operation("ENTITY", "UPDATEDATA");
                        OperObj.AddParameter("INPUTXML", DigitalAsset_CurrentRevision_ContentRevisionNode.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                    }
                }
                else if (HasChildsNode.InnerText == "1")
                {
                    DigitalAssetHasChildsNode.InnerText = "0";
                    OperObj = new Welbeza.Operation("ENTITY", "UPDATEDATA");
                    OperObj.AddParameter("INPUTXML", DigitalAsset_CurrentRevision_ContentRevisionNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }
                #endregion

                // Lists every rendition of the requested revision with its type. No MaxResultSize
                // is set, so all of them are returned for the type lookups below.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "ASSETRENDITIONID";
                SearchObj.SortOrder = "ASC";

                SearchObj.Init("ASSETRENDITION", "ENTITY");

                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "ASSETRENDITION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "ASSETRENDITION");
                SearchObj.AddFields("RENDITIONTYPE", "ASSETRENDITION");

                RenditionRetrieveXML = null;
                ErrorXML = SearchObj.DoSearch(ref RenditionRetrieveXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTTHUMBNAILRENDITIONREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ALEngineErrorXML;
                }

                RenditionDocumentObj = new XmlDocument();
                RenditionDocumentObj.LoadXml(RenditionRetrieveXML);

                // GetThumbnail
                RenditionNodeObj = RenditionDocumentObj.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='THUMBNAIL']]");
                if (RenditionNodeObj != null)
                    NewThumbnailRenditionID = RenditionNodeObj.SelectSingleNode("ASSETRENDITIONID").InnerText;

                // GetOriginal
                RenditionNodeObj = RenditionDocumentObj.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='ORIGINAL']]");
                // An original rendition is mandatory: without one the method stops with
                // ORIGINALRENDITIONNOTFOUND before anything is executed. Thumbnail and preview may
                // be absent.
                if (RenditionNodeObj != null)
                    NewOriginalRenditionID = RenditionNodeObj.SelectSingleNode("ASSETRENDITIONID").InnerText;
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ORIGINALRENDITIONNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                // GetPreview
                RenditionNodeObj = RenditionDocumentObj.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='PREVIEW']]");
                if (RenditionNodeObj != null)
                    NewPreviewRenditionID = RenditionNodeObj.SelectSingleNode("ASSETRENDITIONID").InnerText;

                #region For CreateContentRevision&assetrendition relationship & SetMediaServer if any

                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;

                SearchObj.SortColumnName = "ASSETRENDITIONID";
                SearchObj.SortOrder = "ASC";

                SearchObj.Init("ASSETRENDITION", "ENTITY");

                // A second search fetches the original rendition's ACTUALFILE file details in FTP
                // mode. The XMP step after execution needs the file path and its media-server
                // flag.
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID.ToString(), false, "ASSETRENDITION.CONTENTREVISION_RENDITION");
                SearchObj.AddFilter("RENDITIONTYPE", "EQUALTO", "Original", false, "ASSETRENDITION");
                SearchObj.AddFields("ASSETRENDITIONID", "ASSETRENDITION");
                SearchObj.AddFields("ENTITY", "ACTUALFILE", "ASSETRENDITION", true, false, true, OMFileTransferMode.FTP);

                RenditionRetrieveXML = null;
                ErrorXML = SearchObj.DoSearch(ref RenditionRetrieveXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_ASSETRENDITIONNOTFOUND", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ALEngineErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ALEngineErrorXML;
                }

                RenditionDocumentObj.LoadXml(RenditionRetrieveXML);

                RenditionNodeObj = RenditionDocumentObj.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION");
                if (RenditionNodeObj != null)
                {
                    #region SetMediaServer
                    // ActualFilePath stays null when the ACTUALFILE PATH is missing, and the XMP
                    // step is then skipped by its empty-path test. ONMEDIASERVER counts as true
                    // for any casing of "TRUE".
                    ActualFilePathNode = RenditionNodeObj.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']/PATH");
                    if (ActualFilePathNode != null)
                    {
                        ActualFilePath = ActualFilePathNode.InnerText;
                    }

                    FileNodeObj = ActualFilePathNode.ParentNode.SelectSingleNode("ONMEDIASERVER");
                    if (FileNodeObj != null)
                    {
                        if (FileNodeObj.InnerText.ToUpper() == "TRUE")
                        {
                            IsFileOnMediaServer = true;
                        }
                    }
                    #endregion
                }
                #endregion
                #region Form XML To Delete Relationship Between DigitalAsset&ContentRevion If Exists
                // getRelationshipByName returns the relationship type XML. From it an ASSEMBLY is
                // built with a new ASSEMBLYID, the type ids copied across, TYPE ENTITY, the
                // revision as CONTAINSID and the asset as CONTAINERID.
                ErrorXML = CommonFunctionALObj.getRelationshipByName("DIGITALASSET_CURRENTREVISION", out RelationshipXML);
                if (ErrorXML == null)
                {
                    RelationshipDocumentObj.LoadXml(RelationshipXML);

                    RelationshipTypesNodeObj = RelationshipDocumentObj.SelectSingleNode("RELATIONSHIPTYPE");

                    if (RelationshipTypesNodeObj != null)
                    {
                        AssemblyNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLY");

                        NewNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLYID");
                        UniqueID.Read(ref AssemblyID);
                        NewNodeObj.InnerText = AssemblyID.ToString();
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERTYPEID");
                        NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSTYPEID");
                        NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPEID");
                        NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPE");
                        NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("TYPE");
                        NewNodeObj.InnerText = "ENTITY";
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSID");
                        NewNodeObj.InnerText = ContentRevisionID.ToString();
                        AssemblyNodeObj.AppendChild(NewNodeObj);

                        NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERID");
                        NewNodeObj.InnerText = DigitalAssetID.ToString();
                        AssemblyNodeObj.AppendChild(NewNodeObj);
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                // The old current-revision link is removed first. If the requested revision is
                // already current, the same link is removed and then associated again within the
                // same queue.
                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                OperObj.AddParameter("CONTAINSID", CurrentContentRevisionID);
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTREVISION");
                QMQueueObj.AddOperation(OperObj);
                #endregion

                #region Form XML To Delete Relationship Between DigitalAsset&Thumbnail If Exists
                // Each existing current rendition link is detached before the new revision's
                // renditions are linked, so each kind ends up with only the link queued below.
                if (CurrentThumbnailRenditionID != null)
                {
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                    OperObj.AddParameter("CONTAINSID", CurrentThumbnailRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                    QMQueueObj.AddOperation(OperObj);
                }

                if (CurrentOriginalRenditionID != null)
                {
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                    OperObj.AddParameter("CONTAINSID", CurrentOriginalRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTORIGINALRENDITION");
                    QMQueueObj.AddOperation(OperObj);
                }

                if (CurrentPreviewRenditionID != null)
                {
                    OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                    OperObj.AddParameter("CONTAINERID", DigitalAssetID.ToString());
                    OperObj.AddParameter("CONTAINSID", CurrentPreviewRenditionID);
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_CURRENTPREVIEWRENDITION");
                    QMQueueObj.AddOperation(OperObj);
                }
                #endregion

                // The revision's ASSEMBLY, built above, is queued after all removals. Its OuterXml
                // is captured here, before the relationship document is replaced.
                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                OperObj.AddParameter("INPUTXML", AssemblyNodeObj.OuterXml);
                QMQueueObj.AddOperation(OperObj);

                // A fresh document holds the rendition ASSEMBLY nodes. Each later LoadXml replaces
                // that document's content, but every assembly has been serialised into its
                // operation before the next one is built.
                RelationshipDocumentObj = new XmlDocument();

                #region SetASCurrentThumbnailRendition
                // The thumbnail, original and preview links are built alike, each with its own
                // relationship type and a new ASSEMBLYID. A relationship lookup failure returns
                // before Execute, so nothing in the queue is submitted.
                if (NewThumbnailRenditionID != null)
                {
                    ErrorXML = CommonFunctionALObj.getRelationshipByName("DIGITALASSET_CURRENTTHUMBNAILRENDITION", out RelationshipXML);
                    if (ErrorXML == null)
                    {
                        RelationshipDocumentObj.LoadXml(RelationshipXML);
                        RelationshipTypesNodeObj = RelationshipDocumentObj.SelectSingleNode("RELATIONSHIPTYPE");

                        if (RelationshipTypesNodeObj != null)
                        {
                            AssemblyNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLY");

                            NewNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLYID");
                            UniqueID.Read(ref AssemblyID);
                            NewNodeObj.InnerText = AssemblyID.ToString();
                            AssemblyNodeObj.AppendChild(NewNodeObj);


                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPE");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("TYPE");
                            NewNodeObj.InnerText = "ENTITY";
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSID");
                            NewNodeObj.InnerText = NewThumbnailRenditionID;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERID");
                            NewNodeObj.InnerText = DigitalAssetID.ToString();
                            AssemblyNodeObj.AppendChild(NewNodeObj);
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                    OperObj.AddParameter("INPUTXML", AssemblyNodeObj.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }
                #endregion

                #region SetASCurrentOriginalRendition
                // The original link is always built here, because a missing original rendition
                // already ended the method above.
                if (NewOriginalRenditionID != null)
                {
                    ErrorXML = CommonFunctionALObj.getRelationshipByName("DIGITALASSET_CURRENTORIGINALRENDITION", out RelationshipXML);
                    if (ErrorXML == null)
                    {
                        RelationshipDocumentObj.LoadXml(RelationshipXML);

                        RelationshipTypesNodeObj = RelationshipDocumentObj.SelectSingleNode("RELATIONSHIPTYPE");

                        if (RelationshipTypesNodeObj != null)
                        {
                            AssemblyNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLY");

                            NewNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLYID");
                            UniqueID.Read(ref AssemblyID);
                            NewNodeObj.InnerText = AssemblyID.ToString();
                            AssemblyNodeObj.AppendChild(NewNodeObj);


                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPE");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("TYPE");
                            NewNodeObj.InnerText = "ENTITY";
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSID");
                            NewNodeObj.InnerText = NewOriginalRenditionID;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERID");
                            NewNodeObj.InnerText = DigitalAssetID.ToString();
                            AssemblyNodeObj.AppendChild(NewNodeObj);
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }

                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                    OperObj.AddParameter("INPUTXML", AssemblyNodeObj.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }
                #endregion

                #region SetASCurrentPreviewRendition
                // The preview link is optional, like the thumbnail link, and is skipped when the
                // revision has no preview rendition.
                if (NewPreviewRenditionID != null)
                {

                    ErrorXML = CommonFunctionALObj.getRelationshipByName("DIGITALASSET_CURRENTPREVIEWRENDITION", out RelationshipXML);
                    if (ErrorXML == null)
                    {
                        RelationshipDocumentObj.LoadXml(RelationshipXML);

                        RelationshipTypesNodeObj = RelationshipDocumentObj.SelectSingleNode("RELATIONSHIPTYPE");

                        if (RelationshipTypesNodeObj != null)
                        {
                            AssemblyNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLY");

                            NewNodeObj = RelationshipDocumentObj.CreateElement("ASSEMBLYID");
                            UniqueID.Read(ref AssemblyID);
                            NewNodeObj.InnerText = AssemblyID.ToString();
                            AssemblyNodeObj.AppendChild(NewNodeObj);


                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINERTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("CONTAINSTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPEID");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("RELATIONSHIPTYPE");
                            NewNodeObj.InnerText = RelationshipTypesNodeObj.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("TYPE");
                            NewNodeObj.InnerText = "ENTITY";
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINSID");
                            NewNodeObj.InnerText = NewPreviewRenditionID;
                            AssemblyNodeObj.AppendChild(NewNodeObj);

                            NewNodeObj = RelationshipDocumentObj.CreateElement("CONTAINERID");
                            NewNodeObj.InnerText = DigitalAssetID.ToString();
                            AssemblyNodeObj.AppendChild(NewNodeObj);
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_RELATIONSHIPREADFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                    OperObj.AddParameter("INPUTXML", AssemblyNodeObj.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }
                #endregion
                #region XMPJobAlthoughStampJobTailored

                // The whole queue is submitted in one call. It holds, in order, the HASCHILDS
                // update if any, the removals, the revision association and the rendition
                // associations.
                InputXML = QMQueueObj.Xml;

                ErrorXML = OMIObj.Execute(ref InputXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SETASCURRENTFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                #region StampingPDF
                /*If Tenant requires our new XMPProcessing framework. 
                 * Primarily for sending files like PDF files for updation of embedded XMP*/
                if (CommonFunctions.IsXMPSupportRequired(base.TenantName))
                {
                    // This step runs only after the relation changes have been executed, so a
                    // failure here returns an error while those changes stay in place. It needs an
                    // original file path and a processor chosen for that path.
                    if (!String.IsNullOrEmpty(ActualFilePath))
                    {
                        // An error from GetXMPProcessor is returned directly, without an entry
                        // from this method. An empty processor name skips the request without any
                        // error.
                        ErrorXML = CommonFunctionALObj.GetXMPProcessor(ActualFilePath, ref XMPProcessor);
                        if (ErrorXML != null)
                        {
                            return ErrorXML;
                        }

                        if (!String.IsNullOrEmpty(XMPProcessor))
                        {
                            MediaRequestXMLSB = new StringBuilder(256);

                            // The request asks the media processor to refresh the asset's facet
                            // information from the file's embedded metadata. It names the chosen
                            // processor and whether the file sits on a media server, and the path
                            // passes through ALCommon.TrimAndReplaceSpecialChars.
                            XMPMediaRequestObj = new MediaRequestRouter(base.TenantName, base.UserID.ToString(), base.SessionID.ToString(), base.Language, "DAM");
                            MediaRequestXMLSB.Append("<INPUT>");
                            MediaRequestXMLSB.Append("<USERID>" + base.UserID + "</USERID>");
                            MediaRequestXMLSB.Append("<SESSIONID>" + base.SessionID + "</SESSIONID>");
                            MediaRequestXMLSB.Append("<TENANTNAME>" + base.TenantName + "</TENANTNAME>");
                            MediaRequestXMLSB.Append("<LANGUAGE>" + base.Language + "</LANGUAGE>");
                            MediaRequestXMLSB.Append("<OPERATION>UPDATE_FACETINFO_FROM_FILEINFO</OPERATION>");
                            MediaRequestXMLSB.Append("<DIGITALASSETID>" + DigitalAssetID + "</DIGITALASSETID>");
                            MediaRequestXMLSB.Append("<FILEPATH>" + ALCommon.TrimAndReplaceSpecialChars(ActualFilePath) + "</FILEPATH>");
                            MediaRequestXMLSB.Append("<METADATAPROCESSOR>" + XMPProcessor + "</METADATAPROCESSOR>");
                            MediaRequestXMLSB.Append("<ISFILEONMEDIASERVER>" + (IsFileOnMediaServer == true ? "TRUE" : "FALSE") + "</ISFILEONMEDIASERVER>");
                            MediaRequestXMLSB.Append("</INPUT>");

                            // The request is sent to the XMPProcessor queue with the fixed
                            // argument "1". Any non-empty reply is recorded as
                            // STAMPING_XMPUPDATEREQUEST_FAILED and returned.
                            ErrorXML = XMPMediaRequestObj.SendRequestToMediaProcessor(MediaRequestXMLSB.ToString(), "XMPProcessor", "1", null);
                            if (!String.IsNullOrEmpty(ErrorXML))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_XMPUPDATEREQUEST_FAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", null, ErrorXML);
                                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                return ErrorXML;
                            }
                        }
                    }
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is recorded, logged as exception XML for the tenant, and the
                // collection XML is returned. If the throw happens after Execute, the executed
                // changes are not reversed by this method.
                ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_SETASCURRENTFAILED", this.GetType().ToString(), "SetAsCurrentContentRevision", ex, null);
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(base.TenantName, ErrorXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            // Reached after execution and the optional XMP request. The collection is returned as
            // is, with any entries appended earlier on this instance.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion

        #endregion
    }
}
