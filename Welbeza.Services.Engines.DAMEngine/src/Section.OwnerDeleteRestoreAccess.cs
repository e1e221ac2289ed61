/*
 * Changes a section's owner, moves sections to the recycle bin, restores them from it, and decides
 * whether the current user holds a given right on a section. Each public method reads sections
 * through the shared SearchHelper field. It then queues relation or entity operations on the
 * shared OperationQueue field and runs them through a fresh OMInterface. Failures are gathered
 * into an ALEngineError collection, whose XML is returned in place of throwing; a null return
 * means no error was raised. Permission decisions all go through the four-argument
 * IsAccessAllowed. That overload compares numeric BussinessAccessRightValue attributes in a
 * section's security policy against the caller's ownership, group memberships and the everyone
 * entry, in that order.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Diagnostic;
using InfrastructureEngine = Welbeza.Services.Engines.InfrastructureEngine;
using System.Resources;
using System.Text;
using System.Linq;
using Welbeza.Services.Engines.AuditsEngine;


namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// Method to change owner of a section
        /// </summary>
        /// <param name="OwnerID"></param>
        /// <param name="SectionID"></param>
        /// <returns></returns>
        public string ChangeSectionOwner(ulong SectionID, ulong OwnerID)
        {
            // Holds the error collection XML returned on every failure path; success returns null
            // at the end instead.
            string ErrorXMLVariable = null;
            // Receives the raw search result XML for the section, even though the name suggests an
            // access right.
            string maxAccessRight = null;
            XmlDocument maxAccessDoc = null;

            // Captured before any change so the existing SECTION_OWNER association can be removed
            // by its exact CONTAINSID.
            string currentOwnerID = null;
            XmlNode currentOwner = null;

            string relationshipXML = null;

            XmlDocument relationshipDoc = null;
            XmlNode relationshipNode = null;
            string containerTypeID = null;

            XmlDocument associationXMLDoc = null;
            XmlNode assemblyNode = null;
            XmlNode relationshipNode1 = null;
            XmlNode securityPolicyNode = null;
            string securityPolicyXML = null;

            XmlNode assemblyIDnode = null;
            ulong associationID = 0;
            XmlNode ownerNode = null;
            try
            {
                //Initialization
                ALEngineErrorObj = new ALEngineError();

                // First read the section and its owner
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                // At most one row is wanted because the filter is on a single SECTIONID.
                SearchObj.SearchAllFacets = false;
                SearchObj.MaxResultSize = 1;
                // The search asks for the section's security policy entity and its owner's USERID,
                // the two inputs the modify-permission check below needs.
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                // DoSearch fills maxAccessRight by reference and returns error XML, or null on
                // success.
                ErrorXML = SearchObj.DoSearch(ref maxAccessRight);
                if (ErrorXML != null)
                {
                    maxAccessRight = null;
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                maxAccessDoc = new XmlDocument();
                // The result is parsed here so that both the policy node and the owner node can be
                // picked out by path.
                maxAccessDoc.LoadXml(maxAccessRight);
                securityPolicyNode = maxAccessDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                // If the section or its owner is absent, ownerNode is null and its InnerText below
                // throws; the catch block turns that into CHANGESECTIONOWNERFAILED.
                ownerNode = maxAccessDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                // A missing policy is reported as a read failure; without a policy neither the
                // permission check nor SetAccessRights could run.
                if (securityPolicyNode == null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSSECURITYPOLICYREADFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, null);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                // Check for modify access of the logged in user
                securityPolicyXML = securityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml;
                // The current owner's ID is passed so that, when the caller is that owner, the
                // OWNER_PERMISSION level can grant modify access before group and everyone entries
                // are tried.
                if (!IsAccessAllowed(ownerNode.InnerText, securityPolicyXML, "DW_MODIFY_PERMISSION"))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "ChangeSectionOwner", null, null);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                // The owner ID is taken before any write, so the removal below targets the
                // association that existed at read time.
                currentOwner = ownerNode;
                currentOwnerID = currentOwner.InnerText;

                //Read the relationship type
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_OWNER");
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                // relationshipXML receives the RELATIONSHIPTYPE definition whose type IDs are
                // copied into the new association below.
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref relationshipXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETTYPEDATAFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                //Parse the XML and create assembly XML
                relationshipDoc = new XmlDocument();
                relationshipDoc.LoadXml(relationshipXML);
                associationXMLDoc = new XmlDocument();
                // The ASSEMBLY element describes the new link, with CONTAINERID set to the
                // section, CONTAINSID to the new owner, and the type IDs taken from the
                // SECTION_OWNER definition.
                assemblyNode = associationXMLDoc.CreateElement("ASSEMBLY");
                associationXMLDoc.AppendChild(assemblyNode);
                assemblyIDnode = associationXMLDoc.CreateElement("ASSEMBLYID");
                // UniqueID.Read supplies a fresh ID for the association, written as ASSEMBLYID.
                UniqueID.Read(ref associationID);
                assemblyIDnode.InnerText = associationID.ToString();
                assemblyNode.AppendChild(assemblyIDnode);

                relationshipNode1 = associationXMLDoc.CreateElement("CONTAINERID");
                relationshipNode1.InnerText = SectionID.ToString();
                assemblyNode.AppendChild(relationshipNode1);

                relationshipNode1 = associationXMLDoc.CreateElement("CONTAINSID");
                relationshipNode1.InnerText = OwnerID.ToString();
                assemblyNode.AppendChild(relationshipNode1);

                relationshipNode1 = associationXMLDoc.CreateElement("TYPE");
                relationshipNode1.InnerText = "ENTITY";
                assemblyNode.AppendChild(relationshipNode1);

                // containerTypeID is reused as scratch for four different values copied from the
                // relationship definition: container type, contains type, type name and type ID.
                // If any of those elements is missing, the null node throws and ends in the catch
                // block.
                relationshipNode = relationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                containerTypeID = relationshipNode.InnerText;
                relationshipNode1 = associationXMLDoc.CreateElement("CONTAINERTYPEID");
                relationshipNode1.InnerText = containerTypeID;
                assemblyNode.AppendChild(relationshipNode1);

                relationshipNode = relationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                containerTypeID = relationshipNode.InnerText;
                relationshipNode1 = associationXMLDoc.CreateElement("CONTAINSTYPEID");
                relationshipNode1.InnerText = containerTypeID;
                assemblyNode.AppendChild(relationshipNode1);

                relationshipNode = relationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");
                containerTypeID = relationshipNode.InnerText;
                relationshipNode1 = associationXMLDoc.CreateElement("RELATIONSHIPTYPE");
                relationshipNode1.InnerText = containerTypeID;
                assemblyNode.AppendChild(relationshipNode1);

                relationshipNode = relationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                containerTypeID = relationshipNode.InnerText;
                relationshipNode1 = associationXMLDoc.CreateElement("RELATIONSHIPTYPEID");
                relationshipNode1.InnerText = containerTypeID;
                assemblyNode.AppendChild(relationshipNode1);
                // The read-only queue is dropped before the executing queue for the actual change
                // is built.
                QMQueueObj = null;

                // Remove current association and add a new one
                QMQueueObj = new OperationQueue(true);
                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID", SectionID.ToString());
                // Removal is scoped by section, old owner and relationship name, so only the
                // SECTION_OWNER link to the previous owner is affected.
                OperObj.AddParameter("CONTAINSID", currentOwnerID);
                OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_OWNER");
                QMQueueObj.AddOperation(OperObj);
                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                // The association is passed as the ASSEMBLY element's outer XML, not the whole
                // document.
                OperObj.AddParameter("INPUTXML", assemblyNode.OuterXml);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                // Execute takes OperationXML by reference; only the returned error string is
                // checked here.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                // If the relation change fails, no access rights are granted to the new owner.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CHANGESECTIONOWNERFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                // The new owner gets the rights the section's security policy gives its owner
                QMQueueObj = new OperationQueue(true);
                // Convert.ToUInt64 throws on a missing or non-numeric SECURITYPOLICYID, which
                // lands in the catch block after the owner link has already been changed.
                ErrorXML = SetAccessRights(SectionID, OwnerID.ToString(), Convert.ToUInt64(securityPolicyNode.SelectSingleNode("SECURITYPOLICYID").InnerText), DAM_SecurityPolicyLevel.Section, ref QMQueueObj, true);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CHANGESECTIONOWNERFAILED", this.GetType().ToString(), "ChangeSectionOwner", null, ErrorXML);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }
            }
            catch (System.Exception exceptionObj)
            {
                // The exception is logged as XML for the tenant and then also recorded as a
                // CHANGESECTIONOWNERFAILED entry, whose collection is what the caller receives.
                ErrorXMLVariable = ALEngineError.PrepareExceptionXML(exceptionObj);
                ExceptionTracing.LogError(base.TenantName, ErrorXMLVariable);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CHANGESECTIONOWNERFAILED", this.GetType().ToString(), "ChangeSectionOwner", exceptionObj, null);
                ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXMLVariable;
            }
            // Null signals that every step succeeded.
            return null;
        }

        #region MarkSectionForDelete
        /// <summary>
        /// method to mark sections as deleted.
        /// </summary>
        /// <param name="SectionIDListXML">XML containing the secton Ids to be deleted</param>
        /// <returns></returns>
        public string MarkSectionForDelete(string SectionIDListXML)
        {
            // Holds errors from the two searches and the relationship lookup; any of those ends
            // the method at once.
            string ErrorXMLVariable = null;
            // Holds the per-section result from CheckAccessControlAndMarkSectionAsDeleted, so that
            // one failing section does not stop the others.
            string ErrorXMLVariable1 = null;

            string idList = null;
            XmlDocument sectionListDoc = null;
            XmlNodeList sectionList = null;
            string sectionListXML = null;

            string operationQueueXML = null;
            XmlDocument manualQueueDoc = null;
            string recyclebinID = null;

            XmlDocument relationshipDoc = null;
            XmlNode nodeRelationship = null;
            XmlNode nodeassemblyID = null;
            XmlNode containerTypeIDNode = null;
            XmlNode containsTypeIDNode = null;
            XmlNode relationshipTypeIDNode = null;
            XmlNode relationshipNameNode = null;
            XmlNode typeNode = null;
            XmlNode containsIDNode = null;
            XmlNode containerIDNode = null;
            XmlNode rootSectionNode = null;
            StringBuilder sbErrorMessage = null;
            // This local error collection shadows the class field of the same name; it gathers
            // per-section errors and is returned at the end.
            ALEngineError ALEngineErrorObj = null;


            try
            {
                //Initialization
                sbErrorMessage = new StringBuilder();
                ALEngineErrorObj = new ALEngineError();
                // Reused for each reported section: it is cleared and refilled with the name and
                // path before each AppendError.
                strdict_AdditionalInfo = new StringDictionary();
                // One dictionary is passed by reference to every
                // CheckAccessControlAndMarkSectionAsDeleted call, so whatever it accumulates is
                // shared across all sections in this request.
                StringDictionary sdict_RecyleBinSectionOMAttributes = new StringDictionary();

                // Read the list of sections
                idList = GetCommaSeparatedIDList(SectionIDListXML);
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "PATH";
                // Descending path order puts a longer path ahead of any path that is its prefix,
                // for example "A/B" before "A", so nested sections in the same request come before
                // their ancestors.
                SearchObj.SortOrder = "DESC";
                // Authorization is switched off for this read; access is checked per section
                // inside CheckAccessControlAndMarkSectionAsDeleted.
                SearchObj.AuthorizationRequired = false;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "IN", idList, false, "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                // The subsection relation fields are requested in addition to the section entity
                // and its vault.
                SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);
                SearchObj.AddFields("PATH", "SECTION.SECTION_SUBSECTION", false, false);

                sectionListXML = null;
                ErrorXMLVariable = SearchObj.DoSearch(ref sectionListXML);
                if (ErrorXMLVariable != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "MarkSectionForDelete", null, ErrorXMLVariable);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                // Search and read the Recyclebin node and form the XML for relating sections marked for deletion 
                // to the RECYCLEBIN
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                // Ascending by RECYCLEBINID with one result means the lowest-ID recycle bin named
                // RECYCLEBIN is used if several exist.
                SearchObj.SortColumnName = "RECYCLEBINID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("RECYCLEBIN", "ENTITY");
                SearchObj.AddFilter("NAME", "EQUALTO", "RECYCLEBIN", false, "RECYCLEBIN");
                SearchObj.AddFields("ENTITY", null, "RECYCLEBIN");

                operationQueueXML = null;
                ErrorXMLVariable = SearchObj.DoSearch(ref operationQueueXML);
                if (ErrorXMLVariable != null)
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RECYCLEBINREADFAILED", this.GetType().ToString(), "MarkSectionForDelete", null, ErrorXMLVariable);
                    ErrorXMLVariable = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                // The recycle bin result is reused in operationQueueXML and later overwritten by
                // the relationship XML.
                manualQueueDoc = new XmlDocument();
                manualQueueDoc.LoadXml(operationQueueXML);

                // Without a recycle bin there is no container to link sections to, so the whole
                // request fails before any section is touched.
                if (manualQueueDoc.DocumentElement.SelectSingleNode("RECYCLEBIN/RECYCLEBINID") != null)
                {
                    recyclebinID = manualQueueDoc.DocumentElement.SelectSingleNode("RECYCLEBIN/RECYCLEBINID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RECYCLEBINNOTFOUND", this.GetType().ToString(), "MarkSectionForDelete", null, null);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }
                // call generic api to  get section - Recyclebin relationship by name

                ErrorXMLVariable = CommonFunctionsObj.getRelationshipByName("RECYCLEBIN_SECTION", out operationQueueXML);

                // If getRelationshipByName returns an error, it is reported and no section is
                // processed.
                if (ErrorXMLVariable == null)
                {

                    relationshipDoc = new XmlDocument();
                    relationshipDoc.LoadXml(operationQueueXML);

                    // prepare XML for assembly for SECTION - RECYCLEBIN relationship
                    nodeRelationship = relationshipDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    // A missing RELATIONSHIPTYPE root is reported with the same code as a failed
                    // lookup.
                    if (nodeRelationship != null)
                    {
                        // One ASSEMBLY template is built for all sections. ASSEMBLYID and
                        // CONTAINSID are left empty, and CONTAINERID is the recycle bin, so the
                        // section itself is the contained side.
                        nodeassemblyID = relationshipDoc.CreateElement("ASSEMBLY");
                        relationshipNameNode = relationshipDoc.CreateElement("ASSEMBLYID");
                        nodeassemblyID.AppendChild(relationshipNameNode);

                        containerTypeIDNode = relationshipDoc.CreateElement("CONTAINERTYPEID");
                        // A missing CONTAINERTYPEID, CONTAINSTYPEID, RELATIONSHIPTYPEID or
                        // RELATIONSHIPTYPE child throws on InnerText and ends in the catch block.
                        containerTypeIDNode.InnerText = nodeRelationship.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        nodeassemblyID.AppendChild(containerTypeIDNode);

                        containsTypeIDNode = relationshipDoc.CreateElement("CONTAINSTYPEID");
                        containsTypeIDNode.InnerText = nodeRelationship.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        nodeassemblyID.AppendChild(containsTypeIDNode);

                        relationshipTypeIDNode = relationshipDoc.CreateElement("RELATIONSHIPTYPEID");
                        relationshipTypeIDNode.InnerText = nodeRelationship.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        nodeassemblyID.AppendChild(relationshipTypeIDNode);

                        relationshipNameNode = relationshipDoc.CreateElement("RELATIONSHIPTYPE");
                        relationshipNameNode.InnerText = nodeRelationship.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        nodeassemblyID.AppendChild(relationshipNameNode);

                        typeNode = relationshipDoc.CreateElement("TYPE");
                        typeNode.InnerText = "ENTITY";
                        nodeassemblyID.AppendChild(typeNode);

                        containsIDNode = relationshipDoc.CreateElement("CONTAINSID");
                        nodeassemblyID.AppendChild(containsIDNode);

                        containerIDNode = relationshipDoc.CreateElement("CONTAINERID");
                        containerIDNode.InnerText = recyclebinID;
                        nodeassemblyID.AppendChild(containerIDNode);

                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONRECYCLEBINRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkSectionForDelete", null, null);
                        ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXMLVariable;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONRECYCLEBINRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkSectionForDelete", null, ErrorXMLVariable);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                //Parse the queryresult xml for sections and find root nodes. Mark only eligible sections for deletion
                sectionListDoc = new XmlDocument();
                // The section list is parsed only now, after the recycle bin and relationship
                // checks have passed.
                sectionListDoc.LoadXml(sectionListXML);
                sectionList = sectionListDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
                foreach (XmlNode section in sectionList)
                {
                    rootSectionNode = section.SelectSingleNode("ISROOTSECTION");
                    // Only a value of exactly "1" counts as a root section; a missing
                    // ISROOTSECTION element lets the section through to the deletion path.
                    if (rootSectionNode != null && rootSectionNode.InnerText == "1")    // root section 
                    {
                        // The message builder is emptied first because it is reused for every root
                        // section in the loop.
                        sbErrorMessage.Remove(0, sbErrorMessage.Length);
                        sbErrorMessage.AppendFormat("Root Section deletion not allowed. Section : {0}", section.SelectSingleNode("NAME").InnerText);
                        // FormExtraInformationNode fills CommonFunctionsObj.ExtraInformationNode,
                        // which the following AppendError attaches to the root-section error.
                        CommonFunctionsObj.FormExtraInformationNode(section.SelectSingleNode("SECTIONID").InnerText, section.SelectSingleNode("NAME").InnerText, sbErrorMessage.ToString());
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", section.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", section.SelectSingleNode("PATH").InnerText);
                        // A root section is recorded as an error and skipped; the loop goes on
                        // with the remaining sections.
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CANNOTDELETEROOTSECTION", this.GetType().ToString(), "MarkSectionsForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                    else
                    {
                        // The shared ASSEMBLY template is passed to every call, along with the
                        // shared attribute dictionary by reference.
                        ErrorXMLVariable1 = CheckAccessControlAndMarkSectionAsDeleted(section, nodeassemblyID, ref sdict_RecyleBinSectionOMAttributes); // if not a root section

                        if (ErrorXMLVariable1 != null)
                        {
                            // For a failed section, the path is passed as the third argument,
                            // where the root-section branch passes its message text.
                            CommonFunctionsObj.FormExtraInformationNode(section.SelectSingleNode("SECTIONID").InnerText, section.SelectSingleNode("NAME").InnerText, section.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", section.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", section.SelectSingleNode("PATH").InnerText);
                            // The section's own error XML is nested inside the
                            // SECTIONMARKASDELETEDFAILED entry, and processing continues with the
                            // next section.
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKASDELETEDFAILED", this.GetType().ToString(), "MarkSectionsForDelete", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXMLVariable1);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception aborts the remaining sections; errors already appended for earlier
                // sections stay in the returned collection.
                ErrorXMLVariable = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(base.TenantName, ErrorXMLVariable);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKASDELETEDFAILED", this.GetType().ToString(), "MarkSectionsForDelete", e, null);
                ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXMLVariable;
            }

            // The accumulated collection is returned, holding one entry per root or failed
            // section, so a partly successful call still reports the sections it skipped.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        #endregion

        #region RestoreSections

        /// <summary>
        /// marks a section as "Available" if it was previously in "Recycle Bin" or "Deleted State"
        /// </summary>
        /// <param name="SectionIDListXML">contains the sections to be marked as available</param>
        /// <returns></returns>

        public string RestoreSections(string SectionIDListXML)
        {
            string ErrorXMLVariable = null;
            string ErrorXMLVariable1 = null;

            // Collects attributes across sections; the same instance is passed to every
            // GetOperationXMLForSectionRestore call.
            StringDictionary sdictSubSectionOMAttributes = null;
            // Passed to GetOperationXMLForSectionRestore on each pass; a section whose parent ID
            // is in this list is allowed through even when that parent is still marked deleted.
            System.Collections.Generic.List<string> restoredSectionList = null;

            string idList = null;
            XmlDocument sectionListDoc = null;
            XmlNodeList sectionList = null;
            string sectionListXML = null;

            string parentSectionPath = null;
            // Stays 0 when the parent's MARKEDASDELETED text fails to parse, which lets the
            // section be restored.
            short markedAsDeleted = 0;
            bool blnIsAdministrator = false;
            string nodeSubSectionOMAttributes = null;
            Operation restoreOperObj = null;
            string SectionPathListInRestoreOrder = null;
            StringBuilder sbOperationManagerXmlString = null;

            ALEngineError ALEngineErrorObj = null;

            try
            {
                //Errror
                ALEngineErrorObj = new ALEngineError();

                //Additional Info
                strdict_AdditionalInfo = new StringDictionary();

                sdictSubSectionOMAttributes = new StringDictionary();
                restoredSectionList = new System.Collections.Generic.List<string>();

                // One queue collects every section's DISASSOCIATEINSTANCEEX operation plus the
                // final BATCHUPDATE, and it is executed once after the loop.
                QMQueueObj = new OperationQueue(true);
                // Gathers the entity XML from all restorable sections; the ENTITYCOLLECTION
                // wrappers are stripped per section and added back once around the whole set.
                sbOperationManagerXmlString = new StringBuilder(1200);

                OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);

                //Check Whether the user is administrator or belongs to an administrators group
                if ((ErrorXMLVariable1 = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref blnIsAdministrator)) == null)
                {
                    if (!blnIsAdministrator)
                    {
                        // The early exits here use the class field error collection rather than
                        // the local one created above.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORESECTIONS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", this.GetType().ToString(), "RestoreSections", null, null);
                        return this.ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORESECTIONS_CHECK_WHETHER_USER_IS_ADMIN_FAILED", this.GetType().ToString(), "RestoreSections", null, ErrorXMLVariable1);
                    return this.ALEngineErrorObj.ErrorCollectionXML;
                }

                idList = GetCommaSeparatedIDList(SectionIDListXML);


                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "PATH";
                // Ascending path order puts a parent such as "A" ahead of "A/B", so a parent
                // restored earlier in the same request can already be listed when its child is
                // checked.
                SearchObj.SortOrder = "ASC";
                // No authorization filter is applied to the read, since the administrator check
                // above has already gated the call.
                SearchObj.AuthorizationRequired = false;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "IN", idList, false, "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false);
                SearchObj.AddFields("PATH", "SECTION.SECTION_SUBSECTION", false, false);
                // The MARKEDASDELETED flag of the related section under SECTION_SUBSECTION is
                // fetched so the parent's state can be checked per row.
                SearchObj.AddFields("MARKEDASDELETED", "SECTION.SECTION_SUBSECTION", false, false);

                sectionListXML = null;
                ErrorXMLVariable1 = SearchObj.DoSearch(ref sectionListXML);
                if (ErrorXMLVariable1 != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "RestoreSections", null, ErrorXMLVariable1);
                    ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXMLVariable;
                }

                sectionListDoc = new XmlDocument();
                sectionListDoc.LoadXml(sectionListXML);
                sectionList = sectionListDoc.SelectNodes("SECTIONCOLLECTION/SECTION");
                foreach (XmlNode section in sectionList)
                {
                    // Check for the parent section
                    parentSectionPath = section.SelectSingleNode("SECTION_SUBSECTION/SECTION/SECTIONID").InnerText;
                    // A missing SECTION_SUBSECTION/SECTION element makes InnerText throw, which
                    // aborts the whole batch through the catch block.
                    Int16.TryParse(section.SelectSingleNode("SECTION_SUBSECTION/SECTION/MARKEDASDELETED").InnerText, out markedAsDeleted);
                    // For example, a request for "A/B" alone, where parent A has MARKEDASDELETED
                    // 1, is refused. The error carries the section paths in the order they should
                    // be restored.
                    if (markedAsDeleted > 0 && !restoredSectionList.Contains(parentSectionPath))
                    {
                        CommonFunctionsObj.FormExtraInformationNode(section.SelectSingleNode("SECTIONID").InnerText, section.SelectSingleNode("NAME").InnerText, section.SelectSingleNode("PATH").InnerText);
                        // GetSectionPathsInRestoreOrder computes that order from the section's
                        // path, and the result is added to the error's additional info.
                        GetSectionPathsInRestoreOrder(section.SelectSingleNode("PATH").InnerText, out SectionPathListInRestoreOrder);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", section.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", section.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATHLISTINRESTOREORDER", SectionPathListInRestoreOrder);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTORE_SECTIONMARKEDASDELETED", this.GetType().ToString(), "RestoreSections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                    else
                    {
                        // A fresh DISASSOCIATEINSTANCEEX operation is created for each section and
                        // filled by GetOperationXMLForSectionRestore.
                        restoreOperObj = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");
                        // nodeSubSectionOMAttributes is passed by reference and is read only when
                        // no error comes back.
                        ErrorXMLVariable1 = GetOperationXMLForSectionRestore(section, sdictSubSectionOMAttributes, restoredSectionList, ref nodeSubSectionOMAttributes, restoreOperObj);

                        if (ErrorXMLVariable1 != null)
                        {
                            CommonFunctionsObj.FormExtraInformationNode(section.SelectSingleNode("SECTIONID").InnerText, section.SelectSingleNode("NAME").InnerText, section.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", section.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", section.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreSections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXMLVariable1);
                        }
                        else
                        {
                            // The ENTITYCOLLECTION tags are removed so that each section's
                            // entities can be concatenated into one collection for a single
                            // BATCHUPDATE.
                            nodeSubSectionOMAttributes = nodeSubSectionOMAttributes.Replace("<ENTITYCOLLECTION>", "");
                            nodeSubSectionOMAttributes = nodeSubSectionOMAttributes.Replace("</ENTITYCOLLECTION>", "");
                            sbOperationManagerXmlString.Append(nodeSubSectionOMAttributes);
                            // Reset after use so the next section's call starts from null.
                            nodeSubSectionOMAttributes = null;
                            // The section's operation is queued only on success, so failed
                            // sections contribute neither a disassociation nor entity updates.
                            QMQueueObj.AddOperation(restoreOperObj);
                        }
                    }
                }

                // If no section was restorable, nothing is executed and only the collected errors
                // are returned.
                if (!string.IsNullOrEmpty(sbOperationManagerXmlString.ToString()))
                {
                    sbOperationManagerXmlString.Insert(0, "<ENTITYCOLLECTION>");
                    sbOperationManagerXmlString.Append("</ENTITYCOLLECTION>");
                    // The batch update is queued after all the disassociations, so it runs last in
                    // the single Execute call.
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", sbOperationManagerXmlString.ToString());
                    QMQueueObj.AddOperation(OperObj);

                    OperationXML = QMQueueObj.Xml;
                    OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                    ErrorXMLVariable1 = OMIObj.Execute(ref OperationXML);

                    if (ErrorXMLVariable1 != null)
                    {
                        // The error is recorded on the class field collection, under a method name
                        // other than RestoreSections.
                        this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, ErrorXMLVariable1);
                        ErrorXMLVariable = this.ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXMLVariable;
                    }
                }


            }
            catch (System.Exception e)
            {
                ErrorXMLVariable = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(base.TenantName, ErrorXMLVariable);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreSections", e, null);
                ErrorXMLVariable = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXMLVariable;
            }
            // Per-section refusals and failures gathered in the local collection are returned even
            // when the batch itself succeeded.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        #endregion

        #region Section Access Commands
        /// <summary>
        /// Gets the maximum access on the section
        /// </summary>
        /// <param name="SectionID"></param>
        /// <param name="AccessRight"> returns the maximum accesslevel</param>
        /// <returns></returns>
        public string GetMaxAccessRight(ulong SectionID, out string AccessRight)
        {
            string ErrorXML = null;
            string errorXMLString = null;
            try
            {
                // The out parameter is set first so that it is assigned on every path, including
                // when the overload throws.
                AccessRight = null;

                StringBuilder sbSectionXml = new StringBuilder();

                // The single ID is wrapped in a one-section SECTIONCOLLECTION so that the
                // XML-based overload can be reused; for example, ID 42 becomes a collection with
                // one SECTIONID of 42.
                sbSectionXml.AppendFormat(@"<SECTIONCOLLECTION> 
                                                    <SECTION>
                                                        <SECTIONID>{0}</SECTIONID>
                                                    </SECTION>
                                                </SECTIONCOLLECTION>", SectionID.ToString());
                // The overload's returned error XML is passed back as is; errorXMLString is filled
                // but not returned.
                ErrorXML = GetMaxAccessRight(sbSectionXml.ToString(), out AccessRight, ref errorXMLString);
            }
            catch (System.Exception e)
            {
                ErrorXML = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(base.TenantName, ErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETMAXACCESSDFAILED", this.GetType().ToString(), "GetMaxAccessRight", e, null);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                AccessRight = null;
                return ErrorXML;
            }
            return ErrorXML;
        }

        /// <summary>
        /// List of access the requesteruser has on the section
        /// </summary>
        /// <param name="SectionID"></param>
        /// <param name="RequestedAccessRight"></param>
        /// <param name="RequestedAccessRightGranted"></param>
        /// <returns></returns>
        public string IsAccessAllowed(ulong SectionID, string RequestedAccessRight, out bool RequestedAccessRightGranted)
        {
            string errorXMLString = null;
            string sectionXML = null;
            XmlDocument xmldoc = null;
            XmlNode nodeOwnerID = null;
            XmlNode securityPolicyNode = null;

            try
            {
                // Defaults to denied, so any early error return also reports the right as not
                // granted.
                RequestedAccessRightGranted = false;
                // Section Object Details                
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                // The section is read without authorization, because the decision is made
                // afterwards from its policy and owner.
                SearchObj.AuthorizationRequired = false;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("SECTIONID", "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");


                sectionXML = null;
                ErrorXML = SearchObj.DoSearch(ref sectionXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "IsAccessAllowed", null, ErrorXML);
                    errorXMLString = ALEngineErrorObj.ErrorCollectionXML;
                    return errorXMLString;
                }
                xmldoc = new XmlDocument();
                xmldoc.LoadXml(sectionXML);
                XmlNode node = xmldoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                // Three distinct codes tell apart a missing section, a missing owner and a missing
                // policy, each with the flag left false.
                if (node != null)
                {
                    securityPolicyNode = node.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    nodeOwnerID = node.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    if (nodeOwnerID != null)
                    {
                        if (securityPolicyNode != null)
                        {
                            // The policy's POLICYDETAILS inner XML and the owner ID go to the
                            // four-argument check, which also treats administrators as always
                            // allowed.
                            if (!IsAccessAllowed(nodeOwnerID.InnerText, securityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, RequestedAccessRight))
                            {
                                RequestedAccessRightGranted = false;
                            }
                            else
                            {
                                RequestedAccessRightGranted = true;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "IsAccessAllowed", null, null);
                            errorXMLString = ALEngineErrorObj.ErrorCollectionXML;
                            return errorXMLString;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "IsAccessAllowed", null, null);
                        errorXMLString = ALEngineErrorObj.ErrorCollectionXML;
                        return errorXMLString;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", this.GetType().ToString(), "IsAccessAllowed", null, null);
                    errorXMLString = ALEngineErrorObj.ErrorCollectionXML;
                    return errorXMLString;
                }
            }
            catch (System.Exception Ex)
            {
                RequestedAccessRightGranted = false;
                errorXMLString = ALEngineError.PrepareExceptionXML(Ex);
                ExceptionTracing.LogError(base.TenantName, errorXMLString);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ISACCESSALLOWEDFAILED", this.GetType().ToString(), "IsAccessAllowed", Ex, null);
                errorXMLString = ALEngineErrorObj.ErrorCollectionXML;
                return errorXMLString;
            }
            // If the inner check failed to read the user's groups, it appended an error to this
            // same collection, so a denied result can come back together with that error.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        //method to check whether the user has a particular access
        // true...if the user is having the access else false
        internal bool IsAccessAllowed(string OwnerID, string SecurityPolicyXML, string RequestedAccessRight)
        {
            bool blnAccessAllowedBecOfOwnerRight = false;
            try
            {
                return IsAccessAllowed(OwnerID, SecurityPolicyXML, RequestedAccessRight, ref blnAccessAllowedBecOfOwnerRight);
            }
            catch (System.Exception e)
            {
                // Exceptions from the check are rethrown to the caller rather than turned into
                // error XML.
                throw e;
            }
        }

        /// <summary>
        /// Administrators are always allowed; for everyone else, each check compares the requested
        /// right's BussinessAccessRightValue against levels in the policy. The first source present
        /// decides: ownership, then the user's groups, then EVERYONE_PERMISSION. Once an owner or
        /// group entry exists, the everyone entry is never consulted.
        /// </summary>
        internal bool IsAccessAllowed(string OwnerID, string SecurityPolicyXML, string RequestedAccessRight, ref bool AccessAllowedBecOfOwnerRight)
        {
            XmlDocument doc = null;
            string strGroupXml = null;
            StringBuilder xPath1 = null;
            string orVal = null;

            Welbeza.Services.Engines.UGMEngine.GroupEngine OGroupEngineObj = null;

            XmlDocument docLevel = null;
            XmlNodeList nodeLevelList = null;
            XmlNode node = null;
            string LevelBussVal = null;
            bool blnOwnerIdAccessLvlExists = false;
            StringBuilder addXml2 = null;

            try
            {
                doc = new XmlDocument();
                AccessAllowedBecOfOwnerRight = false;
                //Check to see whether IsUserAdministrator
                if (!IsUserAdministrator)
                {
                    xPath1 = new StringBuilder();
                    addXml2 = new StringBuilder();
                    // The requested right name is upper-cased to match the element names under
                    // SECURITYPOLICY.
                    xPath1.AppendFormat("SECURITYPOLICY/{0}", RequestedAccessRight.ToUpper());

                    doc.LoadXml(SecurityPolicyXML);
                    node = doc.SelectSingleNode(xPath1.ToString());
                    // A right not defined in the policy is always denied.
                    if (node == null)
                        return false;

                    // The requested right's numeric level is the threshold for every comparison
                    // below; a missing attribute throws.
                    LevelBussVal = node.Attributes.GetNamedItem("BussinessAccessRightValue").Value;

                    // The policy owner is compared with the current user as strings.
                    if (OwnerID == base.UserID.ToString())
                    {
                        // Being the owner counts as having an explicit entry, so an owner refused
                        // at the owner level is also refused the everyone fallback unless a group
                        // grants the right.
                        blnOwnerIdAccessLvlExists = true;
                        xPath1.Remove(0, xPath1.Length);
                        xPath1.Append("SECURITYPOLICY/OWNER_PERMISSION");
                        node = doc.SelectSingleNode(xPath1.ToString());

                        // For example, a requested level of 30 with OWNER_PERMISSION at 50 passes,
                        // since 30 <= 50. A missing OWNER_PERMISSION element falls through to the
                        // group checks.
                        if (node != null && System.Convert.ToInt64(LevelBussVal) <= System.Convert.ToInt64(node.Attributes.GetNamedItem("BussinessAccessRightValue").Value))
                        {
                            AccessAllowedBecOfOwnerRight = true;
                            return true;
                        }
                    }

                    OGroupEngineObj = new Welbeza.Services.Engines.UGMEngine.GroupEngine(base.UserID, base.Language, base.TenantName);
                    // GetHierarchyForUser returns the user's groups as a GROUPCOLLECTION; a
                    // failure is recorded on the class error collection, and access is denied.
                    ErrorXML = OGroupEngineObj.GetHierarchyForUser(base.UserID.ToString(), ref strGroupXml);

                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(), "IsAccessAllowed", null, ErrorXML);
                        return false;
                    }

                    docLevel = new XmlDocument();
                    docLevel.LoadXml(strGroupXml);
                    nodeLevelList = docLevel.SelectNodes("GROUPCOLLECTION/GROUP/GROUPID");


                    if (nodeLevelList.Count > 0)
                    {
                        xPath1.Remove(0, xPath1.Length);
                        xPath1.AppendFormat("SECURITYPOLICY/*[@BussinessAccessRightValue>={0}]/GROUPID[", LevelBussVal);
                        addXml2.Remove(0, addXml2.Length);
                        // This second path drops the level test, so it detects whether any of the
                        // user's groups is named anywhere in the policy.
                        addXml2.Append("SECURITYPOLICY/*/GROUPID[");
                        foreach (XmlNode nodeLevel in nodeLevelList)
                        {
                            // orVal is null on the first pass, so no " or " precedes the first
                            // condition; it is set after that so every later condition is joined
                            // with " or ".
                            xPath1.AppendFormat("{0}text()={1}", orVal, nodeLevel.InnerText);
                            addXml2.AppendFormat("{0}text()={1}", orVal, nodeLevel.InnerText);
                            if (orVal == null)
                            {
                                orVal = " or ";
                            }

                        }
                        xPath1.Append("]");
                        addXml2.Append("]");

                        // A group that is named in the policy, even at too low a level, counts as
                        // an explicit entry and blocks the everyone fallback.
                        if (!blnOwnerIdAccessLvlExists && doc.SelectSingleNode(addXml2.ToString()) != null)
                        {
                            blnOwnerIdAccessLvlExists = true;
                        }

                        if (doc.SelectSingleNode(xPath1.ToString()) != null)
                        {
                            return true;
                        }
                    }


                    // An explicit owner or group entry that did not grant the right means denial,
                    // even if EVERYONE_PERMISSION would have allowed it.
                    if (blnOwnerIdAccessLvlExists)
                    {
                        return false;
                    }

                    xPath1.Remove(0, xPath1.Length);
                    xPath1.Append("SECURITYPOLICY/EVERYONE_PERMISSION");
                    node = doc.SelectSingleNode(xPath1.ToString());

                    // Access falls back to EVERYONE_PERMISSION only when neither owner nor group
                    // entries apply; a missing entry, or a level below the requested one, denies.
                    if (node == null || (System.Convert.ToInt64(LevelBussVal) > System.Convert.ToInt64(node.Attributes.GetNamedItem("BussinessAccessRightValue").Value)))
                        return false;

                    return true;
                }
                // if IsUserAdministrator just return true
                return true;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region CreateSectionsOnPath
        /// <summary>
        /// Method to create all the sections that do not exist in the given section path.
        /// If a path already exists, only create the relationship with section type.
        /// </summary>
        /// <param name="SectionPath">Section path, should not contain root section name</param>
        /// <param name="SectionID">Returns the sectionID of the section specified in the section path</param>
        /// <returns></returns>

        public string CreateSectionsOnPath(string SectionPath, out ulong SectionID)
        {
            // The flag from the full overload is discarded; callers of this form get only the
            // error XML and the resulting section ID.
            bool isActualError;
            return CreateSectionsOnPath(SectionPath, out SectionID, out isActualError);
        }
        #endregion CreateSectionsOnPath
    }
}
