/*
 * Creates, deletes and updates sections, which are nodes placed by a backslash-separated PATH. The
 * code turns input XML into entity operations on an OperationQueue, and
 * Welbeza.Framework.OMInterface executes them as one batch. Create and update first read the
 * affected section through SearchHelper and check the caller's permission against the owner and
 * security policy found there. Only after that check passes do they queue any work. Renaming a
 * section also rewrites the stored paths of its subsections through
 * FormOperationNodesForUpdatingPath, and those rewrites are queued before the section's own
 * update. Failures are collected in an ALEngineError and returned as its error collection XML,
 * while create and update return null on success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections.Specialized;
using System.Collections;

using Welbeza;
using Welbeza.Services.Engines.UGMEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        private const ulong EveryOneID = 500;
        private const int NodeCountForOperation = 100;
        /// <summary>
        /// Queue shared by CreateSection and the public SetAccessRights; each of them replaces it
        /// with a new OperationQueue at the start, so it only holds operations of the call in
        /// progress.
        /// </summary>
        private OperationQueue QMQueueObj = null;
        private Operation OperObj = null;
        private Welbeza.Framework.OMInterface OMIObj = null;
        /// <summary>
        /// CreateSection, FormOperationNodesForUpdatingPath and SetAccessRights write this field;
        /// DeleteSection and UpdateSection declare locals of the same name instead.
        /// </summary>
        private string ErrorXML = null;
        private string OperationXML = null;
        private SearchHelper SearchObj = null;
        /// <summary>
        /// Built once per instance, so errors appended by DeleteSection and UpdateSection go into
        /// the same collection for the instance's lifetime; CreateSection uses its own local.
        /// </summary>
        private ALEngineError ALEngineErrorObj = null;
        private CommonFunctions CommonFunctionsObj = null;
        private ALErrorCommon ALErrorLocalObj = null;
        /// <summary>
        /// Name/value details attached to an error; it is cleared before each use so entries from
        /// an earlier error do not carry over.
        /// </summary>
        private StringDictionary strdict_AdditionalInfo = null;
        private WelbezaSearch obj_WelbezaSearch = null;
        private bool IsUserAdministrator = false;
        DAMSearch obj_DAMSearch = null;
        UserGroup ObjUserGroup = null;

        public Section(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            // Both constructors set up the same helpers, then ask UserGroup once whether UserID is
            // an administrator; the answer lands in IsUserAdministrator through the ref argument.
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            ObjUserGroup = new UserGroup(UserID, Language, TenantName);
            ObjUserGroup.IsUserAdmin(UserID, ref IsUserAdministrator);
        }

        public Section(ulong SessionID, ulong UserID, string Language, string TenantName)
            : base(SessionID, UserID, Language, TenantName)
        {
            // Same setup as the other constructor, with the session ID passed on to the base
            // engine.
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            ObjUserGroup = new UserGroup(UserID, Language, TenantName);
            ObjUserGroup.IsUserAdmin(UserID, ref IsUserAdministrator);
        }

        /// <summary>
        /// Creates A Section.
        /// </summary>
        public string CreateSection(ref string SectionXML)
        {
            string OperationXML = null;
            string ErrorResponse = null;
            XmlDocument SectionDocObj = null;
            XmlNode DocElement = null;
            XmlNode PathNode = null;
            XmlNode NewPathNode = null;
            XmlNode SectionIDNode = null;
            StringBuilder PathSB = null;
            XmlNode PathNodeDocElementNode = null;
            XmlNode SubSectionNode = null;
            string SubSection = null;
            string SecurityPolicyID = null;
            UInt64 SectionID = 0;
            XmlNode TypeNode = null;
            XmlNode SectionOwnerNode = null;
            XmlNode BooleanField = null;
            string SectionOwnerID = null;
            XmlDocument ERxmlDocObj = null;
            XmlNode SecurityPolicyNode = null;
            // This local shadows the field, so each CreateSection call reports only its own
            // errors.
            ALEngineError ALEngineErrorObj = null;
            string VaultType = null;

            XmlNode IsSystemVaultNode = null;
            XmlNode AssetCountInPath = null;
            XmlNode AssetCountInSection = null;
            try
            {
                // The create operation and the access-right operations added later sit in this one
                // queue and run in a single Execute call.
                QMQueueObj = new OperationQueue(true);
                PathSB = new StringBuilder();
                SectionDocObj = new XmlDocument();
                ALEngineErrorObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();
                SectionDocObj.LoadXml(SectionXML);
                DocElement = SectionDocObj.DocumentElement;


                //When Sub Section Id is supplied, need to validate for the existance of that sub Section(by qerying AL SectionList)

                SubSectionNode = DocElement.SelectSingleNode("SECTION_SUBSECTION");
                // SECTION_SUBSECTION must be present; its text is the parent section ID, and "0"
                // means no parent is read.
                SubSection = SubSectionNode.InnerText;

                if (SubSection != "0")
                {
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    // The ID filter matches at most one parent, so one result is enough to get its
                    // path, owner, security policy and vault type.
                    SearchObj.MaxResultSize = 1;
                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", SubSection, false, "SECTION");//SectionID Condition
                    SearchObj.AddFields("PATH", "SECTION");
                    SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                    SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                    SearchObj.AddFields("VAULTTYPE", "SECTION.SECTION_VAULT");

                    string Information = null;
                    ErrorXML = SearchObj.DoSearch(ref Information);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONREADFAILED", this.GetType().ToString(), "CreateSection", null, ErrorXML);
                        ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorResponse;
                    }

                    ERxmlDocObj = new System.Xml.XmlDocument();
                    ERxmlDocObj.LoadXml(Information);

                    SecurityPolicyNode = ERxmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    SectionOwnerNode = ERxmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                    // VaultType comes from the parent and later decides ISSYSTEMVAULT; when no
                    // parent is read it stays null.
                    VaultType = ERxmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT/VAULTTYPE").InnerText;

                    // Checks run in order: the owner must exist, then the parent's policy must
                    // exist, then the policy must grant DW_CREATE_PERMISSION; any miss returns an
                    // error before anything is queued.
                    if (SectionOwnerNode != null)
                    {
                        if (SecurityPolicyNode != null)
                        {
                            //Checking Permissions for Creating a Subsection
                            if (!IsAccessAllowed(SectionOwnerNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "CreateSection", null, null);
                                ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                                return ErrorResponse;

                            }

                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONSECURITYPOLICYDOESNOTEXISTS", this.GetType().ToString(), "CreateSection", null, null);
                            ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorResponse;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONOWNERDNOTFOUND", this.GetType().ToString(), "CreateSection", null, null);
                        ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorResponse;
                    }

                    PathNodeDocElementNode = ERxmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                    // The parent path is kept so the new section's PATH can be built from it
                    // below.
                    PathNode = PathNodeDocElementNode.SelectSingleNode("PATH");



                }

                // A missing flag defaults to "0", so the stored entity carries ISROOTSECTION and
                // MARKEDASDELETED even when the caller left them out.
                if (DocElement.SelectSingleNode("ISROOTSECTION") == null)
                {
                    BooleanField = SectionDocObj.CreateElement("ISROOTSECTION");
                    BooleanField.InnerText = "0";
                    DocElement.AppendChild(BooleanField);
                }
                if (DocElement.SelectSingleNode("MARKEDASDELETED") == null)
                {
                    BooleanField = SectionDocObj.CreateElement("MARKEDASDELETED");
                    BooleanField.InnerText = "0";
                    DocElement.AppendChild(BooleanField);
                }

                if (DocElement.SelectSingleNode("SECTION_OWNER") == null)
                {
                    // Without a supplied owner the caller becomes owner, written as a
                    // RELATION-typed element; the owner ID is also kept for SetAccessRights.
                    TypeNode = SectionDocObj.CreateElement("SECTION_OWNER");
                    ((XmlElement)TypeNode).SetAttribute("TYPE", "RELATION");
                    TypeNode.InnerText = UserID.ToString();
                    SectionOwnerID = UserID.ToString();
                    DocElement.AppendChild(TypeNode);
                }
                else
                {
                    SectionOwnerID = DocElement.SelectSingleNode("SECTION_OWNER").InnerText;
                }

                //Constructing New Section Path
                if (DocElement.SelectSingleNode("PATH") == null)
                {
                    // Example: parent PATH "\Root\Images" and NAME "Logos" give
                    // "\Root\Images\Logos". When SECTION_SUBSECTION is "0" no parent path was
                    // read, so the caller has to supply PATH.
                    NewPathNode = SectionDocObj.CreateElement("PATH");
                    PathSB.AppendFormat("{0}\\{1}", PathNode.InnerText, DocElement.SelectSingleNode("NAME").InnerText);
                    NewPathNode.InnerText = PathSB.ToString();
                    DocElement.AppendChild(NewPathNode);
                }
                else
                {
                    // A caller-supplied PATH is used as given and is not compared with the
                    // parent's path.
                    PathSB.Append(DocElement.SelectSingleNode("PATH").InnerText);
                }

                // Duplicate paths are refused. TARGETSECTIONPATH drops the last segment, so
                // "\Root\Images\Logos" is reported as "\Root\Images".
                if (SectionAlreadyExists(PathSB.ToString()))
                {
                    CommonFunctionsObj.FormExtraInformationNode(null, DocElement.SelectSingleNode("NAME").InnerText, null);
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("NAME", DocElement.SelectSingleNode("NAME").InnerText);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", PathSB.ToString().Substring(0, PathSB.ToString().LastIndexOf("\\")));
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", this.GetType().ToString(), "CreateSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }

                if (DocElement.SelectSingleNode("ISSYSTEMVAULT") == null)
                {
                    IsSystemVaultNode = SectionDocObj.CreateElement("ISSYSTEMVAULT");
                    IsSystemVaultNode.InnerText = CommonFunctionsObj.GetVaultTypeEnum(VaultType);
                    DocElement.AppendChild(IsSystemVaultNode);
                }
                // Each counter defaults to "0", both when the node is absent and when it is
                // present but empty.
                AssetCountInPath = DocElement.SelectSingleNode("ASSETCOUNTINPATH");
                if (AssetCountInPath == null)
                {
                    AssetCountInPath = SectionDocObj.CreateElement("ASSETCOUNTINPATH");
                    AssetCountInPath.InnerText = "0";
                    DocElement.AppendChild(AssetCountInPath);
                }
                else if (string.IsNullOrEmpty(AssetCountInPath.InnerText))
                {
                    AssetCountInPath.InnerText = "0";
                }
                AssetCountInSection = DocElement.SelectSingleNode("ASSETCOUNTINSECTION");
                if (AssetCountInSection == null)
                {
                    AssetCountInSection = SectionDocObj.CreateElement("ASSETCOUNTINSECTION");
                    AssetCountInSection.InnerText = "0";
                    DocElement.AppendChild(AssetCountInSection);
                }
                else if (string.IsNullOrEmpty(AssetCountInSection.InnerText))
                {
                    AssetCountInSection.InnerText = "0";
                }

                // A security policy is required; without SECTION_SECURITYPOLICY creation fails and
                // nothing is executed.
                if (DocElement.SelectSingleNode("SECTION_SECURITYPOLICY") != null)
                {
                    SecurityPolicyID = DocElement.SelectSingleNode("SECTION_SECURITYPOLICY").InnerText;

                    if (DocElement.SelectSingleNode("SECTIONID") == null)
                    {
                        // A new ID is drawn only when the caller gave none; a supplied SECTIONID
                        // must parse as UInt64, or the catch block reports a creation failure.
                        UniqueID.Read(ref SectionID);
                        SectionIDNode = SectionDocObj.CreateElement("SECTIONID");
                        SectionIDNode.InnerText = SectionID.ToString();
                        DocElement.AppendChild(SectionIDNode);
                    }
                    else
                    {
                        SectionID = Convert.ToUInt64(DocElement.SelectSingleNode("SECTIONID").InnerText);
                    }

                    // The policy reference is removed so it is not stored as section data; it is
                    // applied instead through SetAccessRights on the same queue.
                    DocElement.RemoveChild(DocElement.SelectSingleNode("SECTION_SECURITYPOLICY"));

                    // This is queued ahead of the access-right operations that SetAccessRights
                    // adds next.
                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    OperObj.AddParameter("INPUTXML", DocElement.OuterXml);
                    QMQueueObj.AddOperation(OperObj);

                    // The final false differs from the public SetAccessRights, which passes true;
                    // here this method executes the queue itself just below.
                    ErrorXML = this.SetAccessRights(SectionID, SectionOwnerID, Convert.ToUInt64(SecurityPolicyID), DAM_SecurityPolicyLevel.Section, ref QMQueueObj, false);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", null, ErrorXML);
                        ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorResponse;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", null, null);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }

                // The batch runs under the caller's own UserID, whereas UpdateSection impersonates
                // Admin.
                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", null, ErrorXML);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }




                // On success the ref argument gets the enriched XML back: generated SECTIONID,
                // defaults and PATH, but without SECTION_SECURITYPOLICY.
                SectionXML = DocElement.OuterXml;


            }
            catch (Exception e)
            {
                // Any exception, including a required node that is missing, is logged as exception
                // XML and reported as a creation failure.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONCREATIONFAILED", this.GetType().ToString(), "CreateSection", e, null);
                ErrorResponse = ALEngineError.PrepareExceptionXML(e);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ErrorResponse);
                ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;

                return ErrorResponse;
            }
            return null;
        }

        /// <summary>
        /// Deletes Section/s.
        /// </summary>
        public string DeleteSection(string SectionIDListXML)
        {

            string ErrorResponse = null;
            
            string ErrorXML = null;
            string SectionIDList = null;
            XmlDocument Document = null;
            XmlNodeList ItemNodeList = null;
            Hashtable VS_ID_HashTable = null;
            string VaultID = null;
            XmlNode ISRootSectionNode = null;
            try
            {
                strdict_AdditionalInfo = new StringDictionary();
                // The input is flattened into a comma-separated ID list for one IN filter, so all
                // requested sections are read with a single search.
                SectionIDList = GetCommaSeparatedIDList(SectionIDListXML);
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                // Descending PATH order puts descendants before their ancestors. "\A" sorts before
                // "\A\B" ascending, so with DESC "\A\B" is handled first.
                SearchObj.SortColumnName = "PATH";
                SearchObj.SortOrder = "DESC";
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "IN", SectionIDList, false, "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                string Information = null;
                ErrorXML = SearchObj.DoSearch(ref Information);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "DeleteSection", null, ErrorXML);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }

                //Construct Hash table to hold VaultID as key and sectionID as value
                Document = new XmlDocument();
                Document.LoadXml(Information);
                ItemNodeList = Document.SelectNodes("SECTIONCOLLECTION/SECTION");
                VS_ID_HashTable = new Hashtable();
                foreach (XmlNode ItemNode in ItemNodeList)
                {
                    // Root sections are never deleted; each one is reported and skipped, and the
                    // rest of the list goes on.
                    ISRootSectionNode = ItemNode.SelectSingleNode("ISROOTSECTION");

                    if (ISRootSectionNode != null && ISRootSectionNode.InnerText == "1")
                    {
                        CommonFunctionsObj.FormExtraInformationNode(ItemNode.SelectSingleNode("SECTIONID").InnerText, ItemNode.SelectSingleNode("NAME").InnerText, ItemNode.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", ItemNode.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", ItemNode.SelectSingleNode("PATH").InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CANNOTDELETEROOTSECTION", this.GetType().ToString(), "DeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                        continue;
                    }

                    // The permission check and the deletion happen per section in
                    // CheckAccessControlAndDeleteSection; a failure is recorded and the loop moves
                    // on, so one bad section does not stop the others.
                    ErrorXML = CheckAccessControlAndDeleteSection(ItemNode);

                    if (ErrorXML != null)
                    {
                        //error accumulate and continue
                        CommonFunctionsObj.FormExtraInformationNode(ItemNode.SelectSingleNode("SECTIONID").InnerText, ItemNode.SelectSingleNode("NAME").InnerText, ItemNode.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", ItemNode.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", ItemNode.SelectSingleNode("PATH").InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(), "DeleteSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                        continue;
                    }

                    // Only the first successfully handled section per vault is kept, because an
                    // existing key is never overwritten.
                    VaultID = ItemNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    if (!VS_ID_HashTable.ContainsKey(VaultID))
                    {
                        VS_ID_HashTable.Add(VaultID, ItemNode.SelectSingleNode("SECTIONID").InnerText);
                    }
                }
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONDELETEFAILED", this.GetType().ToString(), "DeleteSection", e, null);
                ErrorResponse = ALEngineError.PrepareExceptionXML(e);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ErrorResponse);
                ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorResponse;

            }
            // The accumulated collection is returned, including every per-section failure gathered
            // in the loop.
            ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;

            return ErrorResponse; 

        }


        /// <summary>
        /// Updates Section.
        /// </summary>
        public string UpdateSection(string SectionXML)
        {
            // These locals shadow the fields of the same names, so UpdateSection leaves the queue
            // and error text used by CreateSection untouched.
            OperationQueue QMQueueObj = null;
            Operation OperObj = null;
            Welbeza.Framework.OMInterface OMIObj = null;
            string OperationXML = null;
            string ErrorXML = null;
            string ErrorResponse = null;

            XmlDocument UpdateSectionDocObj = null;
            XmlNode SectionIDNode = null;
            string SectionID = null;
            XmlNode SectionNameNode = null;
            string ModifiedName = null;

            XmlDocument ERxmlDocObj = null;
            XmlNode SecurityPolicyNode = null;
            XmlNode SectionOwnerNode = null;
            string SectionOwnerID = null;

            UInt64 ImpersonatedUserID = 0;
            UInt64 OriginalUserID = 0;
            try
            {
                QMQueueObj = new OperationQueue(true);
                UpdateSectionDocObj = new XmlDocument();
                UpdateSectionDocObj.LoadXml(SectionXML);
                XmlNode SectionNode = UpdateSectionDocObj.DocumentElement;
                SectionIDNode = SectionNode.SelectSingleNode("SECTIONID");
                // SECTIONID is required; NAME is optional, and a rename is handled only when NAME
                // is present.
                SectionID = SectionIDNode.InnerText;
                
                if (SectionNode.SelectSingleNode("NAME") != null)
                {
                    SectionNameNode = SectionNode.SelectSingleNode("NAME");
                    ModifiedName = SectionNameNode.InnerText;
                }

                //Reading the path for the section whose name has to be changed
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID, false, "SECTION");//SectionID Condition
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                string Information = null;
                ErrorXML = SearchObj.DoSearch(ref Information);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "UpdateSection", null, ErrorXML);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }


                ERxmlDocObj = new System.Xml.XmlDocument();
                ERxmlDocObj.LoadXml(Information);

                SecurityPolicyNode = ERxmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                SectionOwnerNode = ERxmlDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                // This is the same owner, policy and permission chain as creation, but checked on
                // the section itself with DW_MODIFY_PERMISSION.
                if (SectionOwnerNode != null)
                {
                    if (SecurityPolicyNode != null)
                    {
                        //Checking Permissions for Updating a Subsection
                        if (!IsAccessAllowed(SectionOwnerNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION"))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "CreateSection", null, null);
                            ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorResponse;

                        }

                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYDOESNOTEXISTS", this.GetType().ToString(), "CreateSection", null, null);
                        ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorResponse;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERDNOTFOUND", this.GetType().ToString(), "CreateSection", null, null);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }

                if (ModifiedName != null)
                {
                    //Update path.This method updates all the sub sections also
                    ErrorXML = FormOperationNodesForUpdatingPath(SectionID, ModifiedName, ref QMQueueObj);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPDATEFAILED", this.GetType().ToString(), "UpdateSection", null, ErrorXML);
                        ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorResponse;
                    }

                    if (SectionNode.SelectSingleNode("PATH") != null)
                    {
                        // After a rename the caller's PATH is dropped, so the UPDATEDATA below
                        // cannot overwrite the path computed from the new name.
                        SectionNode.RemoveChild(SectionNode.SelectSingleNode("PATH"));
                    }
                }
                SectionXML = SectionNode.OuterXml;

                // Added last, so in the batch it follows any queued path updates.
                Operation OperObj1 = new Operation("ENTITY", "UPDATEDATA");
                OperObj1.AddParameter("INPUTXML", SectionXML);
                QMQueueObj.AddOperation(OperObj1);

                #region Updating Section Path

                OperationXML = QMQueueObj.Xml;
                // The whole batch runs as the impersonated Admin user, after the permission check
                // above was made for the real caller; if impersonation fails, nothing is executed.
                if (!CommonFunctionsObj.ImpersonateUser("Admin", ref OriginalUserID, ref ImpersonatedUserID))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_IMPERSONATINGUSERFAILED", this.GetType().ToString(), "UpdateSection", null, null);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }

                Welbeza.Framework.OMInterface ObjOMClientService = new Welbeza.Framework.OMInterface(ImpersonatedUserID, Language, TenantName);


                ErrorXML = ObjOMClientService.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPDATEFAILED", this.GetType().ToString(), "UpdateSection", null, ErrorXML);
                    ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorResponse;
                }

                #endregion //Updating Section Path
            }
            catch (Exception e)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPDATEFAILED", this.GetType().ToString(), "CreateSection", e, null);
                ErrorResponse = ALEngineError.PrepareExceptionXML(e);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ErrorResponse);
                ErrorResponse = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorResponse;
            }
            return null;
        }


        /// <summary>
        /// Changes Section Hierarchy.
        /// </summary>
        internal string FormOperationNodesForUpdatingPath(string SectionID, string ModifiedName, ref OperationQueue QMQueueObj)
        {
            XmlDocument NomodifiedSectionDocObj = null;
            XmlNode ActualSectionNode = null;
            string OperationXML = null;
            StringBuilder pathSB = null;
            string oldSectionPath = null;
            string path = null;
            string InformationNode = null;

            string SubSectionInformation = null;
            XmlDocument docObj = null;
            XmlNodeList SubSectionNodeList = null;
            string subSectionNodePath = null;
            StringBuilder NewSectionPathBuilder = null;
            StringBuilder SubSectionNewPath = null;

            try
            {

                // With a null name nothing is read or queued and the method returns null.
                if (ModifiedName != null)
                {
                    //Getting the information for the section which has to be updated
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID, false, "SECTION");//SectionID Condition
                    SearchObj.AddFields("NAME", "SECTION");
                    SearchObj.AddFields("PATH", "SECTION");

                    // Writes the shared ErrorXML field rather than a local.
                    ErrorXML = SearchObj.DoSearch(ref InformationNode);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "FormOperationNodesForUpdatingPath", null, ErrorXML);
                        OperationXML = ALEngineErrorObj.ErrorCollectionXML;
                        return OperationXML;
                    }

                    NomodifiedSectionDocObj = new XmlDocument();
                    NomodifiedSectionDocObj.LoadXml(InformationNode);
                    ActualSectionNode = NomodifiedSectionDocObj.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                    // Names are compared ignoring case, so a change only in letter case queues no
                    // path updates and the method returns null.
                    if (ActualSectionNode.SelectSingleNode("NAME").InnerText.ToUpper() != ModifiedName.ToUpper())
                    {
                        pathSB = new StringBuilder();
                        oldSectionPath = ActualSectionNode.SelectSingleNode("PATH").InnerText;
                        path = ActualSectionNode.SelectSingleNode("NAME").InnerText;
                        pathSB.AppendFormat("{0}\\", oldSectionPath);
                        //Getting the subsection paths which has to be updated

                        SearchObj = new SearchHelper(UserID, Language, TenantName);
                        SearchObj.SearchAllFacets = false;
                        SearchObj.SortColumnName = "SECTIONID";
                        SearchObj.SortOrder = "ASC";
                        // Authorization is switched off so that every subsection is found,
                        // whatever the caller's own rights.
                        SearchObj.AuthorizationRequired = false;
                        SearchObj.Init("SECTION", "ENTITY");
                        // One filter takes paths starting with the old path plus a backslash, the
                        // other the section's own path. The backslash keeps siblings out: with old
                        // path "\Root\Logos", "\Root\Logos2" does not match.
                        SearchObj.AddFilter("PATH", "STARTSWITH", pathSB.ToString(), false, "SECTION");//not equalto condition
                        SearchObj.AddFilter("PATH", "EQUALTO", oldSectionPath, false, "SECTION");//equalto condition
                        SearchObj.AddFields("SECTIONID", "SECTION");
                        SearchObj.AddFields("PATH", "SECTION");

                        ErrorXML = SearchObj.DoSearch(ref SubSectionInformation);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SUBSECTIONREADFAILED", this.GetType().ToString(), "FormOperationNodesForUpdatingPath", null, ErrorXML);
                            OperationXML = ALEngineErrorObj.ErrorCollectionXML;
                            return OperationXML;
                        }


                        NewSectionPathBuilder = new StringBuilder();

                        // The old path is cut at the last occurrence of the old name and the new
                        // name is appended. "\Root\Images\Logos" renamed from "Logos" to "Brand"
                        // gives "\Root\Images\Brand".
                        NewSectionPathBuilder.AppendFormat("{0}{1}", oldSectionPath.Remove(oldSectionPath.LastIndexOf(path)), ModifiedName); //\administration\drag\test

                        // The rename is refused if another section already has the new path;
                        // nothing has been queued at that point.
                        if (SectionAlreadyExists(NewSectionPathBuilder.ToString()))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", this.GetType().ToString(), "FormOperationNodesForUpdatingPath", null, null);
                            OperationXML = ALEngineErrorObj.ErrorCollectionXML;
                            return OperationXML;
                        }


                        //Updating Section Path for all the branch nodes
                        SubSectionNewPath = new StringBuilder();

                        docObj = new XmlDocument();
                        docObj.LoadXml(SubSectionInformation);
                        SubSectionNodeList = docObj.SelectNodes("SECTIONCOLLECTION/SECTION");

                        foreach (XmlNode SubSectionNode in SubSectionNodeList)
                        {
                            // The builder is emptied on each pass so that paths from earlier nodes
                            // do not run together.
                            SubSectionNewPath.Remove(0, SubSectionNewPath.Length);
                            subSectionNodePath = SubSectionNode.SelectSingleNode("PATH").InnerText;
                            // The first occurrence of the old path is removed and the new path put
                            // in front. "\Root\Images\Logos\2020" becomes
                            // "\Root\Images\Brand\2020", and the section's own path becomes just
                            // the new path.
                            SubSectionNewPath.AppendFormat("{0}{1}", NewSectionPathBuilder.ToString(), subSectionNodePath.Remove(subSectionNodePath.IndexOf(oldSectionPath), oldSectionPath.Length));
                            SubSectionNode.SelectSingleNode("PATH").InnerText = SubSectionNewPath.ToString();

                            // Operations only go into the caller's queue; executing them is left
                            // to the caller.
                            OperObj = new Operation("ENTITY", "UPDATE");
                            OperObj.AddParameter("INPUTXML", SubSectionNode.OuterXml);
                            QMQueueObj.AddOperation(OperObj);
                        }

                    }
                }

                return null;
            }
            catch (Exception e)
            {
                // Exceptions pass up to the caller, whose catch block reports them.
                throw e;
            }
        }

        /// <summary>
        /// Sets Access Rights For A Collection
        /// </summary>
        public string SetAccessRights(ulong SectionID, string OwnerID, ulong SecurityPolicyID, DAM_SecurityPolicyLevel Level)
        {
            string ErrorResponse = null;
            ALEngineError WelbeZaErrorObj = null;

            try
            {
                // A fresh queue goes into the shared field, replacing whatever CreateSection left
                // there.
                QMQueueObj = new OperationQueue(true);
                WelbeZaErrorObj = new ALEngineError();
                // True is passed as the final argument, where CreateSection passes false and runs
                // the queue itself; this method never executes the queue directly.
                ErrorXML = this.SetAccessRights(SectionID, OwnerID, SecurityPolicyID, Level, ref QMQueueObj, true);
                if (ErrorXML != null)
                {
                    WelbeZaErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED", this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    return WelbeZaErrorObj.ErrorCollectionXML;
                }
            }
            catch (Exception e)
            {
                // Logs the exception XML and returns the collection with the failure appended.
                WelbeZaErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED", this.GetType().ToString(), "SetAccessRights", e, null);
                ErrorResponse = ALEngineError.PrepareExceptionXML(e);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ErrorResponse);
                ErrorResponse = WelbeZaErrorObj.ErrorCollectionXML;
                return ErrorResponse;
            }
            // On success this returns the collection XML of an error object with nothing appended,
            // not null.
            return WelbeZaErrorObj.ErrorCollectionXML;
        }

    }
}
