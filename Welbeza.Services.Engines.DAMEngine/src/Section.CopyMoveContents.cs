/*
 * Moves or copies selected content (collections, digital assets and sections) into a target
 * section and records the outcome on a catalog job. MoveFromCart finds the current user's cart and
 * hands its ID to Stamp_Copy_Move_CatalogJob. Move and Copy both run CopyMoveContents, which works
 * through these steps in order: read the job details, read the target section, process
 * collections, then digital assets, then sections, send an optional email, and finally write the
 * job's status. checkTargetSectionAccessRights looks up a target section and checks the owner's
 * create permission. All methods share instance fields such as SearchObj, ErrorXML,
 * ALEngineErrorObj and OMIObj, and each call replaces them.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Collections.Generic;

using System.Text;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.UGMEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        #region PRIVATE METHODS

        /// <summary>
        /// Returns null when the checks pass and error-collection XML otherwise. The ref path and
        /// vault ID are filled as soon as the section is found, before the owner and policy checks,
        /// so they may already be set when access is denied.
        /// </summary>
        string checkTargetSectionAccessRights(ulong TargetSectionID, ref string TargetSectionPath, ref string TargetSectionVaultID)
        {
            String exceptionXML;
            XmlNode OwnerNode;
            XmlDocument TargetSectionDetailsXMLDOMObj;
            XmlNode SecurityPolicyNode;
            ALEngineError LocalALEngineErrorObj;
            XmlNode TargetSectionNode;

            // A local collector is used, so the returned XML holds only this check's errors and
            // nothing already queued in the shared ALEngineErrorObj.
            LocalALEngineErrorObj = new ALEngineError();

            // SearchObj is an instance field, so any earlier search setup on this object is
            // discarded here.
            SearchObj = new SearchHelper(UserID, Language, TenantName);
            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "SECTIONID";
            SearchObj.SortOrder = "ASC";
            // An exact SECTIONID filter with MaxResultSize 1 returns at most one row; the sort
            // only makes that choice deterministic.
            SearchObj.MaxResultSize = 1;
            SearchObj.Init("SECTION", "ENTITY");
            SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");
            SearchObj.AddFields("SECTIONID", "SECTION");
            // The second argument names a relationship path, and the result nests those fields,
            // for example SECTION_OWNER/USER/USERID, which the XPath below relies on.
            SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
            SearchObj.AddFields("PATH", "SECTION");
            SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
            SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");

            exceptionXML = null;
            // DoSearch returns error XML on failure and otherwise puts the result document into
            // the ref argument, which is loaded below.
            ErrorXML = SearchObj.DoSearch(ref exceptionXML);

            if (ErrorXML != null)
            {
                LocalALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                return LocalALEngineErrorObj.ErrorCollectionXML;
            }

            TargetSectionDetailsXMLDOMObj = new XmlDocument();
            TargetSectionDetailsXMLDOMObj.LoadXml(exceptionXML);

            // No SECTION node means no section with this ID was returned, which leads to the
            // TARGETSECTIONNOTFOUND branch.
            TargetSectionNode = TargetSectionDetailsXMLDOMObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");

            if (TargetSectionNode != null)
            {
                // PATH and VAULTID are read straight through InnerText, so a result that lacks
                // either node throws here instead of producing error XML.
                TargetSectionPath = TargetSectionNode.SelectSingleNode("PATH").InnerText;
                TargetSectionVaultID = TargetSectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;

                SecurityPolicyNode = TargetSectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                OwnerNode = TargetSectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");

                // The checks run in a fixed order: owner, then policy, then permission. Each
                // failure returns its own error code.
                if (OwnerNode != null)
                {
                    if (SecurityPolicyNode != null)
                    {
                        // The owner's ID, the inner XML of POLICYDETAILS and the
                        // DW_CREATE_PERMISSION name decide whether content may be created in the
                        // target.
                        if (!IsAccessAllowed(OwnerNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                        {
                            LocalALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "MoveSection");
                            return LocalALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        LocalALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "MoveSection");
                        return LocalALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    LocalALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "MoveSection");
                    return LocalALEngineErrorObj.ErrorCollectionXML;
                }
            }
            else
            {
                LocalALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", this.GetType().ToString(), "MoveSection");
                return LocalALEngineErrorObj.ErrorCollectionXML;
            }

            // Null is the success signal that callers test for.
            return null;
        }


        void moveCartContents(ulong TargetSectionID, string TargetSectionPath, string CartID, string TargetSectionVaultID, string CollectionIDListXML, string DigitalAssetIDListXML, string SectionIDListXML)
        {
            if (!string.IsNullOrEmpty(CollectionIDListXML))
            {
                Collection CollectionObj = new Collection(UserID, Language, TenantName);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                }
            }

            if (!string.IsNullOrEmpty(DigitalAssetIDListXML))
            {
                DigitalAsset DigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);

                
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DIGITALASSETMOVEAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                }
            }

            if (!string.IsNullOrEmpty(SectionIDListXML))
            {
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                }
            }
        }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Only the cart lookup happens here. SelectedContentsXML and PartialCopyMovePossible are
        /// passed by ref so that Stamp_Copy_Move_CatalogJob can rewrite them for the caller.
        /// </summary>
        public string MoveFromCart(ulong TargetSectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            String exceptionXML;
            XmlDocument XMLDOMObj;
            string CartID;

            SearchObj = null;
            SearchObj = new SearchHelper(UserID, Language, TenantName);

            SearchObj.Init("CART", "ENTITY");
            // The filter follows the CART.USER_CART relationship to the current UserID. With an
            // ascending CARTID sort and one result, a user with several carts gets the lowest cart
            // ID.
            SearchObj.AddFilter("USERID", "EQUALTO", UserID.ToString(), false, "CART.USER_CART");
            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "CARTID";
            SearchObj.SortOrder = "ASC";
            SearchObj.MaxResultSize = 1;

            SearchObj.AddFields("CARTID", "CART");

            exceptionXML = null;
            ErrorXML = SearchObj.DoSearch(ref exceptionXML);
            // The search error joins the shared collector, and ErrorXML is replaced by the whole
            // collection, so errors queued earlier on this object are returned as well.
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_CART_CARTREADFAILED", this.GetType().ToString(), "MoveFromCart", null, ErrorXML);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            XMLDOMObj = new XmlDocument();
            XMLDOMObj.LoadXml(exceptionXML);
            
            // A user with no cart yields no CART node, and the InnerText access then throws
            // instead of returning error XML.
            CartID = XMLDOMObj.DocumentElement.SelectSingleNode("CART/CARTID").InnerText;
            return Stamp_Copy_Move_CatalogJob(JobType.MOVE, CartID, TargetSectionID,ref  SelectedContentsXML, ValidationRequired,ref  PartialCopyMovePossible);

        }

        /// <summary>
        /// Move and Copy differ only in the JobType they pass. CopyMoveContents only reads the ref
        /// job XML and never reassigns it.
        /// </summary>
        public string Move(ref string MoveJobXML)
        {
            return CopyMoveContents(JobType.MOVE,ref MoveJobXML);
        }

        public string Copy(ref string CopyJobXML)
        {
            return CopyMoveContents(JobType.COPY,ref CopyJobXML);
        }

        /// <summary>
        /// this method is family method of Copy and Move.
        /// </summary>
        private string CopyMoveContents(JobType TypeOfJob, ref string CopyJobXML)
        {
            // targetSectionPath starts as null because it is assigned only when the target section
            // node is found; otherwise null is passed on to every step.
            string targetSectionID, targetSectionPath = null, targetSectionVautlID;
            String exceptionXML;
            XmlDocument SelectedContentsJobXMLDOMObj;

            XmlNodeList CollectionListToCopyMove, DigitalAssetListToCopyMove, SectionListToCopyMove;
            string CopyMoveJobID = null;

            XmlDocument CatalogJobXMLDOMObj = null;
            XmlNode JobDetailsXMLElement;
            string JobXML;
            Cataloger CatalogerObj = null;

            // FailureOccured alone decides whether the finally block writes Error or Done to the
            // catalog job.
            bool FailureOccured = false;
            StringBuilder builder_ErrorMessage = null;

            XmlDocument JobDetailsXMLDOMObj;

            Collection CollectionObj;
            DigitalAsset DigitalAssetObj;
            string JobDetailsXML;
            XmlNode VaultNode1 = null;
            string jobName;
            XmlNode emailIDList;
            NotificationHelper NotificationHelperObj;
            EmailChannel EmailChannelObj;
            StringBuilder SubjectBuilder, MessageBuilder;
            // jobStatus changes only inside the notification branch, where it becomes Error if an
            // earlier step failed.
            string jobStatus = "Success";

            XPathDocument xpathDoc = null;
            XPathNavigator path = null;
            string senderName = null;
            string xmlNotification = null;

            string senderID = null;
            Welbeza.Services.Engines.NotificationEngine.NotificationEngine NotificationEngineObj = null;
            try
            {
                // Holding Lock means calls that share that lock object run one at a time. The lock
                // is released only in the inner finally, after the job status has been written.
                System.Threading.Monitor.Enter(Lock);

                SelectedContentsJobXMLDOMObj = new XmlDocument();
                builder_ErrorMessage = new StringBuilder();
                CatalogJobXMLDOMObj = new XmlDocument();
                // OMIObj, strdict_AdditionalInfo, QMQueueObj and obj_DAMSearch are instance fields
                // rebuilt on every call, so state from a previous call does not carry over.
                OMIObj = new Framework.OMInterface(UserID, Language, TenantName);
                CatalogerObj = new Cataloger(UserID, Language, TenantName);

                JobDetailsXMLDOMObj = new XmlDocument();
                CollectionObj = new Collection(UserID, Language, TenantName);
                XmlDocument TargetSectionDetailsXMLDOMObj = new XmlDocument();

                strdict_AdditionalInfo = new StringDictionary();

                StringBuilder builder_Query = new StringBuilder(1000);

                DigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);
                QMQueueObj = new OperationQueue(true);

                obj_DAMSearch = new DAMSearch(UserID, Language, TenantName);

                // The catalog job XML must have a root element with CATALOGJOBID, JOBNAME, JOBXML
                // and STATUS children. Each is read with SelectSingleNode, and STATUS is rewritten
                // in the finally block.
                CatalogJobXMLDOMObj.LoadXml(CopyJobXML);

                CopyMoveJobID = CatalogJobXMLDOMObj.DocumentElement.SelectSingleNode("CATALOGJOBID").InnerText;
                jobName = CatalogJobXMLDOMObj.DocumentElement.SelectSingleNode("JOBNAME").InnerText;
                builder_Query.Remove(0, builder_Query.Length);
                // The job ID passes through SecurityElement.Escape before it enters the query
                // text, so "a&b" becomes "a&amp;b". Tenant, language and user values are inserted
                // as they are.
                builder_Query.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>JOBDETAILS</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
				                                                     <EXPRESSION>CATALOGJOBID</EXPRESSION>
				                                                     <OPERATOR>EQUALTO</OPERATOR>
				                                                     <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                            </FILTERLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), System.Security.SecurityElement.Escape(CopyMoveJobID));

                exceptionXML = null;
                // GetHierarchialData follows the same convention as DoSearch: error XML is
                // returned, and the result arrives through the ref argument.
                ErrorXML = OMIObj.GetHierarchialData(builder_Query.ToString(), ref exceptionXML);
                if (ErrorXML != null)
                {
                    FailureOccured = true;
                    // The failure is logged against the job ID as well as queued. FailureOccured
                    // is set so that the finally block marks the job Error even though the method
                    // returns here.
                    CommonFunctionsObj.LogError("DAMENGINE_SECTION_CATALOGJOBDETAILSREADFAILED", CopyMoveJobID, "Failed to read Job Details.", ErrorXML, null, ErrorType.Error);
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CATALOGJOBDETAILSREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // The job-details result holds one JOBDETAILS row per entity of the job, and the
                // three selections below filter these rows.
                JobDetailsXMLDOMObj.LoadXml(exceptionXML);

                // The inner XML of JOBXML is loaded as a separate document, so it must have
                // exactly one root element. That root carries TARGETSECTIONID and, optionally,
                // NOTIFICATIONDETAILS/EMAILID.
                JobDetailsXMLElement = CatalogJobXMLDOMObj.DocumentElement.SelectSingleNode("JOBXML");
                JobXML = JobDetailsXMLElement.InnerXml;
                
                SelectedContentsJobXMLDOMObj.LoadXml(JobXML);
                targetSectionID = SelectedContentsJobXMLDOMObj.DocumentElement.SelectSingleNode("TARGETSECTIONID").InnerText;

                builder_Query.Remove(0, builder_Query.Length);

                // The target section read returns the section ID and PATH plus the vault fields
                // VAULTID, MOUNTPOINT, ONMEDIASERVER and MEDIASERVERURL through SECTION_VAULT.
                // Unlike checkTargetSectionAccessRights, no permission check is made here.
                builder_Query.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
				                                                     <EXPRESSION>SECTIONID</EXPRESSION>
				                                                     <OPERATOR>EQUALTO</OPERATOR>
				                                                     <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                            </FILTERLIST>
                                                            <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='SECTION_VAULT'>
		                                                        <SELECTLIST>
		                                                            <EXPRESSION>
	                                                                    <FIELDNAME>VAULTID</FIELDNAME>
	                                                                    <ALIAS>VAULTID</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>MOUNTPOINT</FIELDNAME>
	                                                                    <ALIAS>MOUNTPOINT</ALIAS>
                                                                    </EXPRESSION>
                                                                     <EXPRESSION>
	                                                                    <FIELDNAME>ONMEDIASERVER</FIELDNAME>
	                                                                    <ALIAS>ONMEDIASERVER</ALIAS>
                                                                    </EXPRESSION>
                                                                    <EXPRESSION>
	                                                                    <FIELDNAME>MEDIASERVERURL</FIELDNAME>
	                                                                    <ALIAS>MEDIASERVERURL</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                           </RELATIONSHIP>
                                                        </TARGETENTITY>
                                                    </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), System.Security.SecurityElement.Escape(targetSectionID));

                exceptionXML = null;
                ErrorXML = OMIObj.GetHierarchialData(builder_Query.ToString(), ref exceptionXML);
                if (ErrorXML != null)
                {
                    FailureOccured = true;
                    CommonFunctionsObj.LogError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", CopyMoveJobID, "Target section read Failed.", ErrorXML, null, ErrorType.Error);
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                TargetSectionDetailsXMLDOMObj.LoadXml(exceptionXML);

                XmlNode TargetSectionNode = TargetSectionDetailsXMLDOMObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                // When no section node comes back, processing continues with a null path and a
                // null VaultNode1 instead of stopping.
                if (TargetSectionNode != null)
                {
                    targetSectionPath = TargetSectionNode.SelectSingleNode("PATH").InnerText;
                    // The whole VAULT element is handed to the asset and section steps, so they
                    // get the mount point and media-server fields along with the vault ID.
                    VaultNode1 = TargetSectionNode.SelectSingleNode("SECTION_VAULT/VAULT");
                    targetSectionVautlID = TargetSectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                }

                // Only rows with PARENTSECTIONID equal to 0 and STATUS 'New' are selected. Rows
                // with any other status, or with a non-zero parent, are not processed by this
                // step.
                CollectionListToCopyMove = JobDetailsXMLDOMObj.DocumentElement.SelectNodes("JOBDETAILS[ENTITYTYPENAME='COLLECTION' and PARENTSECTIONID=0 and STATUS='New']");
                if (CollectionListToCopyMove.Count > 0)
                {
                    // Copy uses this class's CopyCollections and passes the job-details document
                    // by ref. Move uses Collection.MoveCollection, which needs a numeric ID, so a
                    // non-numeric TARGETSECTIONID throws there and ends in the catch block.
                    if (TypeOfJob == JobType.COPY)
                        ErrorXML = CopyCollections(targetSectionID,targetSectionPath, CollectionListToCopyMove, false, null, ref JobDetailsXMLDOMObj);
                    else
                        ErrorXML = CollectionObj.MoveCollection(false, null, null, Convert.ToUInt64(targetSectionID), targetSectionPath, CollectionListToCopyMove);

                    // A failed step does not stop the later steps. Its error is queued before
                    // ErrorXML is overwritten by the next step.
                    if (ErrorXML != null)
                    {
                        FailureOccured = true;

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COPYMOVECONTENTFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // This selection runs on whatever JobDetailsXMLDOMObj refers to after the
                // collection step, because that step received it by ref.
                DigitalAssetListToCopyMove = JobDetailsXMLDOMObj.DocumentElement.SelectNodes("JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and PARENTSECTIONID=0 and STATUS='New']");
                if (DigitalAssetListToCopyMove.Count > 0)
                {
                    // Copy also receives the selected-contents document. Move instead receives
                    // JobDetailsXMLElement, the JOBXML node of the catalog job document, by ref.
                    if (TypeOfJob == JobType.COPY)
                        ErrorXML = CopyDigitalAssets(targetSectionID, targetSectionPath, VaultNode1, DigitalAssetListToCopyMove, false, null, ref SelectedContentsJobXMLDOMObj, ref JobDetailsXMLDOMObj);
                    else
                        ErrorXML = DigitalAssetObj.Move(targetSectionID, targetSectionPath, VaultNode1, DigitalAssetListToCopyMove, ref JobDetailsXMLElement, ref JobDetailsXMLDOMObj);

                    if (ErrorXML != null)
                    {
                        FailureOccured = true;

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COPYMOVECONTENTFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // Sections are handled last, after collections and assets, and are selected under
                // the same top-level and 'New' conditions.
                SectionListToCopyMove = JobDetailsXMLDOMObj.DocumentElement.SelectNodes("JOBDETAILS[ENTITYTYPENAME='SECTION' and PARENTSECTIONID=0 and STATUS='New']");
                if (SectionListToCopyMove.Count > 0)
                {
                    if (TypeOfJob == JobType.COPY)
                        ErrorXML = CopySections(targetSectionID, targetSectionPath,VaultNode1, SectionListToCopyMove, ref SelectedContentsJobXMLDOMObj, ref JobDetailsXMLDOMObj);
                    else
                        ErrorXML = MoveSection(Convert.ToUInt64(targetSectionID), targetSectionPath,VaultNode1, SectionListToCopyMove, ref JobDetailsXMLElement, ref JobDetailsXMLDOMObj);

                    if (ErrorXML != null)
                    {
                        FailureOccured = true;

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COPYMOVECONTENTFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                }

                // An email is sent only when the JOBXML root has NOTIFICATIONDETAILS/EMAILID, and
                // that node's whole text becomes one TO recipient.
                emailIDList = SelectedContentsJobXMLDOMObj.DocumentElement.SelectSingleNode("NOTIFICATIONDETAILS/EMAILID");
                if (emailIDList != null)
                {
                    NotificationHelperObj = new NotificationHelper(UserID, Language, TenantName);
                    EmailChannelObj = new EmailChannel(PriorityType.Normal, false);
        
                    NotificationEngineObj = new Services.Engines.NotificationEngine.NotificationEngine(UserID, Language, TenantName);
                    SubjectBuilder = new StringBuilder(50);
                    MessageBuilder = new StringBuilder(50);

                    builder_Query.Remove(0, builder_Query.Length);
                    // The sender is the user whose LOGINNAME matches Admin, compared without case,
                    // not the user running the job.
                    builder_Query.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>USER</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
				                                                     <EXPRESSION>LOGINNAME</EXPRESSION>
				                                                     <OPERATOR>EQUALTO</OPERATOR>
				                                                     <EXPRESSIONVALUE>Admin</EXPRESSIONVALUE>
                                                                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                            </FILTERLIST>
                                                        </TARGETENTITY>
                                                    </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString());

                    exceptionXML = null;
                    ErrorXML = OMIObj.GetHierarchialData(builder_Query.ToString(), ref exceptionXML);
                    if (ErrorXML != null)
                    {
                        // A failed sender lookup is logged and queued but does not set
                        // FailureOccured, so the job can still be marked Done; no email is sent in
                        // that case.
                        CommonFunctionsObj.LogError("DAMENGINE_SECTION_USERREADFAILED", CopyMoveJobID, "Email stamping failed. Error Message: User read failed.", null, null, ErrorType.Error);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                    }
                    else
                    {
                        // The user result is read through an XPathNavigator. GetUserName fills
                        // senderName and senderID from the first USER node.
                        xpathDoc = new XPathDocument(new System.IO.StringReader(exceptionXML));
                        UserGroup userGroup = new UserGroup(UserID, Language, TenantName);
                        path = xpathDoc.CreateNavigator();
                        path = path.SelectSingleNode("USERCOLLECTION/USER");
                        GetUserName(path, ref senderName, ref senderID);

                        // The status in the email reflects failures up to this point. A later
                        // failure to stamp the notification marks the job Error, but the email
                        // already says Success.
                        if (FailureOccured)
                            jobStatus = "Error";
                        // The subject is a small XML fragment holding the job name, the enum name
                        // of the job type (COPY or MOVE) and the status.
                        SubjectBuilder.AppendFormat(@"<SUBJECT>
                                                        <JOBNAME>{0}</JOBNAME>
                                                        <TYPEOFJOB>{1}</TYPEOFJOB>
                                                        <JOBSTATUS>{2}</JOBSTATUS>
                                                    </SUBJECT>", jobName, TypeOfJob.ToString(), jobStatus);

                        // Only the sender name passes through TrimAndReplaceSpecialChars. Job name
                        // and status are inserted as they are.
                        MessageBuilder.AppendFormat(@"<MESSAGE>
                                                        <JOBNAME>{0}</JOBNAME>
                                                        <TYPEOFJOB>{1}</TYPEOFJOB>
                                                        <JOBSTATUS>{2}</JOBSTATUS>
                                                        <SENDERNAME>{3}</SENDERNAME>
                                                    </MESSAGE>", jobName, TypeOfJob.ToString(), jobStatus,Welbeza.ALCommon.TrimAndReplaceSpecialChars(senderName));

                        // The helper is built in this order: Init with a fixed identifier and the
                        // sender ID, then the channel, subject and message, and only then is the
                        // notification XML read back.
                        NotificationHelperObj.Init("5610", senderID);
                        EmailChannelObj.AddRecipient("TO", emailIDList.InnerText, "", "");
                        NotificationHelperObj.AddChannel(EmailChannelObj);
                        NotificationHelperObj.AddSubject(SubjectBuilder.ToString());
                        NotificationHelperObj.AddMessage(MessageBuilder.ToString());

                        NotificationHelperObj.GetNotificationXML(ref xmlNotification);

                        ErrorXML = NotificationEngineObj.StampNotification(xmlNotification);

                        // IsNullOrEmpty is used here, so an empty string from StampNotification
                        // counts as success.
                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            FailureOccured = true;

                            builder_ErrorMessage.Remove(0, builder_ErrorMessage.Length);
                            builder_ErrorMessage.Append("Error occured while stamping job completion notification.");

                            CommonFunctionsObj.LogError("DAMENGINE_SECTION_STAMPINGNOTIFICATIONFAILED", CopyMoveJobID, builder_ErrorMessage.ToString(), ErrorXML, null, ErrorType.Error);
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_STAMPINGNOTIFICATIONFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The shared dictionary is cleared first, so only this exception's message goes to
                // the log as additional information.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", e.Message);

                builder_ErrorMessage.Remove(0, builder_ErrorMessage.Length);
                builder_ErrorMessage.AppendFormat("Exception thrown while Coping/Moving contents. Message : {0}", e.Message);

                FailureOccured = true;

                // The full exception XML goes to ExceptionTracing under the tenant, while
                // CommonFunctionsObj logs a short message tied to the job ID.
                exceptionXML = ALEngineError.PrepareExceptionXML(e);

                CommonFunctionsObj.LogError("DAMENGINE_SHARED_EXCEPTION", CopyMoveJobID, builder_ErrorMessage.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);
                ExceptionTracing.LogError(TenantName, exceptionXML);

                ALEngineErrorObj.AppendError("DAMENGINE_SHARED_EXCEPTION", this.GetType().ToString(), "CopyMoveContents", e);
                // The return value is computed before the finally block runs, so an
                // UpdateCatalogJob error queued there is not part of this string. The same holds
                // for the early returns after the two failed reads.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            finally
            {
                // The inner try/finally guarantees that Monitor.Exit runs even if the status write
                // or UpdateCatalogJob throws.
                try
                {
                // The job's final status depends only on FailureOccured. It is set by a failed
                // collection, asset or section step, a failed notification stamp, or any
                // exception. The early returns after a failed job-details read or a failed
                // target-section read also set it.
                if (FailureOccured)
                {
                    // The catalog job document must still contain a STATUS node here, because its
                    // text is set without a null check.
                    CatalogJobXMLDOMObj.DocumentElement.SelectSingleNode("STATUS").InnerText = "Error";
                }
                else
                {
                    CatalogJobXMLDOMObj.DocumentElement.SelectSingleNode("STATUS").InnerText = "Done";
                }

                // The whole catalog job document is sent back. This includes STATUS and any
                // changes made through JobDetailsXMLElement, which is a node of this same
                // document.
                JobDetailsXML = CatalogJobXMLDOMObj.InnerXml;

                // An update failure is logged and queued but does not change the status already
                // written.
                ErrorXML = CatalogerObj.UpdateCatalogJob(JobDetailsXML);
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    builder_ErrorMessage.Remove(0, builder_ErrorMessage.Length);
                    builder_ErrorMessage.Append("Error occured while updating Catalog Job status.");

                    CommonFunctionsObj.LogError("DAMENGINE_SECTION_CATALOGJOBUPDATIONFAILED", CopyMoveJobID, builder_ErrorMessage.ToString(), ErrorXML, null, ErrorType.Error);
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CATALOGJOBUPDATIONFAILED", this.GetType().ToString(), "CopyMoveContents", null, ErrorXML);
                }

                }
                finally
                {
                    // The lock is released last, after the status update, whichever path led here.
                    System.Threading.Monitor.Exit(Lock);
                }
            }

            // On normal completion the returned collection also includes any error queued by the
            // catalog job update.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
        #endregion
    }
}
