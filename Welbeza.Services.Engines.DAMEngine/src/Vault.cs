/*
 * Manages vault records for an asset store. Each vault pairs a vault record with a root section
 * record and with a folder, on disk or on a media server, at its mount point. CreateVault and
 * UpdateVault check the input vault XML, build ENTITY operations in an OperationQueue and create
 * the folder, then send the whole queue to OMInterface.Execute in one call; if that call fails,
 * they delete the new folder again. DeleteVault refuses a vault whose root section still has
 * subsections, assets or collections; otherwise it deletes the record first and the folder second.
 * Other members measure a vault's used space, enforce its size limit and share helpers for
 * searches, folder creation and logging. The queue, search helper and error collector are instance
 * fields that these calls reuse.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Text;
using Welbeza.Framework;
using Welbeza.Services;
using Welbeza.Services.Engines.DAMEngine;
using System.IO;
using System.Collections.Specialized;
using Welbeza.Services.Engines.DirectoryEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// The public methods return null on success and an error collection XML string on failure.
    /// Exceptions thrown inside their try blocks are caught and turned into that XML rather than
    /// reaching the caller.
    /// </summary>
    public class Vault : ALBaseEngine
    {
        #region Class Variables And Constructors

        /// <summary>
        /// Replaced with a new queue at the start of each create, update and delete. Section
        /// helpers receive it by ref and append their own operations, so everything queued during
        /// one call goes to the store in a single Execute.
        /// </summary>
        private OperationQueue QMQueueObj;
        /// <summary>
        /// Holds the operation most recently built before it is added to a queue.
        /// FormOperationNodesForUpdatingVaultTypeofSection also writes to it.
        /// </summary>
        private Operation OperObj;
        /// <summary>
        /// Created anew in each method that talks to the store, just before the read or the Execute
        /// call.
        /// </summary>
        private OMInterface OMIObj;
        /// <summary>
        /// Holds the error XML most recently produced; each method sets it just before returning
        /// it.
        /// </summary>
        private string ReturnErrorXML;
        /// <summary>
        /// Reassigned by every search, including the ones inside VaultAlreadyExists and
        /// CheckIfMountPointAlreadyUsed. A caller must therefore finish its own search before
        /// calling those helpers.
        /// </summary>
        private SearchHelper SearchObj;
        /// <summary>
        /// Created once in the constructor, and most failure paths append to it. Methods return its
        /// ErrorCollectionXML, so a code appended inside a helper, such as a failed search, also
        /// appears in the XML the calling method returns.
        /// </summary>
        private ALEngineError ALEngineErrorObj;
        private CommonFunctions CommonFunctionsObj;
        /// <summary>
        /// Key-value details attached to an error. UpdateVault fills it with SECTIONNAME before
        /// reporting an update failure.
        /// </summary>
        private System.Collections.Specialized.StringDictionary strdict_AdditionalInfo;
        /// <summary>
        /// The tenant-wide media server flag, read once in the constructor. CheckforUseMediaServer
        /// falls back to it when a vault node has no ONMEDIASERVER child.
        /// </summary>
        private bool isMediaServerActivated;
        /// <summary>
        /// Result of deleting a folder during cleanup. It is cleared at the start of CreateVault,
        /// DeleteVault and UpdateVault, and it is logged through LogErrorForDeleteFolder when not
        /// empty.
        /// </summary>
        private string DeleteFolder_ErrorXml = null;

        /// <summary>
        /// The media server flag is read only here, so an instance keeps the tenant setting it saw
        /// when it was built.
        /// </summary>
        public Vault(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            isMediaServerActivated = Welbeza.ALCommon.IsMediaServerActivated(TenantName);
        }
        #endregion

        /// <summary>
        /// Tells PrepareTotalUsedDiskSpaceXml whether EntityID is a section ID or a vault ID.
        /// Folder carries the same value as SECTION, so both select the section filter.
        /// </summary>
        public enum ObjectType
        {
            SECTION = 0,
            VAULT = 1,
            // The name 007 gives a section.
            Folder = SECTION
        }

        #region Public Methods

        /// <summary>
        /// Method to call all operation required to create a vault-section
        /// </summary>
        /// <param name="VaultXML">Vault XMl</param>
        /// <returns>Null on success, otherwise the error XML</returns>
        public string CreateVault(ref string VaultXML)
        {
            #region Variables

            string ErrorXml = null;
            XmlDocument VaultXMLDom = null;
            XmlDocument SecDom = null;
            XmlNode VaultNode = null;
            XmlNode SectionIdNode = null;
            XmlNode NameNode = null;
            XmlNode OwnerIDNode = null;
            XmlNode VaultIDNode = null;
            XmlNode VaultRootSectionNode = null;
            XmlNode IsRootSectionNode = null;
            XmlNode TotalStorageUsed = null;
            string SecPolicyID = null;
            string VaultName = null;
            ulong VaultID = 0;
            ulong ulngSectionID = 0;
            string NewSectionXML = null;
            string MountPoint = null;
            XmlNode MarkedAsDeleteNode = null;
            XmlNode IsSystemVaultNode = null;
            XmlNode DescriptionNode = null;
            string VaultType = null;
            StringBuilder NewMountPoint = null;
            string[] strMountPathData = null;
            Section objSection = null;
            bool isFolderCreated = false;
            XmlNode OnMediaServerNode = null;
            XmlNode AssetCountInPath = null;
            XmlNode AssetCountInSection = null;
            bool UseMediaServer = false;
            DirectoryOperations DAMIOObj = null;
            #endregion

            try
            {
                VaultXMLDom = new XmlDocument();
                SecDom = new XmlDocument();
                // A fresh queue for this call. The root section, its access rights and the vault
                // record are all added to it and run in one Execute call at the end.
                QMQueueObj = new OperationQueue(true);
                DeleteFolder_ErrorXml = null;

                // VaultXML must have NAME, VAULTTYPE, MOUNTPOINT and VAULT_SECURITYPOLICY
                // children. If one is missing, SelectSingleNode returns null, the following
                // InnerText read throws, and the catch reports
                // DAMENGINE_VAULT_VAULTCREATIONFAILED.
                VaultXMLDom.LoadXml(VaultXML);
                VaultNode = VaultXMLDom.DocumentElement;
                // Every new vault starts with a TOTALUSEDSPACE of 0. PrepareTotalUsedDiskSpaceXml
                // later replaces it with the measured folder size, and CheckIfDiskSpaceAvailable
                // adds file sizes to it.
                TotalStorageUsed = VaultXMLDom.CreateElement("TOTALUSEDSPACE");
                TotalStorageUsed.InnerText = "0";
                VaultNode.AppendChild(TotalStorageUsed);

                VaultName = VaultNode.SelectSingleNode("NAME").InnerText;

                VaultType = VaultNode.SelectSingleNode("VAULTTYPE").InnerText;

                // The vault whose NAME matches the tenant's artwork producer vault name never uses
                // the media server. Every other vault takes its own ONMEDIASERVER value or,
                // without one, the tenant default.
                if (isVaultForArtworkProducer(VaultNode) == true)
                    //For Artwork producer vault false always
                    UseMediaServer = false;
                else
                    UseMediaServer = CheckforUseMediaServer(VaultNode);

                // DAMIOObj does all folder work for this call: the existence check, the create and
                // the cleanup delete. It is therefore built only after UseMediaServer is settled.
                DAMIOObj = new DirectoryOperations(UserID, Language, TenantName, UseMediaServer);

                // ONMEDIASERVER is added when the caller did not send one, and overwritten
                // otherwise. Its value is the
                // same flag used to build DAMIOObj, so later reads through CheckforUseMediaServer
                // pick the same storage path.
                if (VaultNode.SelectSingleNode("ONMEDIASERVER") == null)
                {
                    OnMediaServerNode = VaultXMLDom.CreateElement("ONMEDIASERVER");
                    OnMediaServerNode.InnerText = UseMediaServer.ToString().ToUpper();
                    VaultNode.AppendChild(OnMediaServerNode);
                }
                else
                {
                    VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText = UseMediaServer.ToString().ToUpper();
                }

                // The caller's VaultXML is updated here, before any check, so even an early error
                // return hands back the XML with TOTALUSEDSPACE and ONMEDIASERVER added. The mount
                // point cleanup below is not yet in it.
                VaultXML = VaultNode.OuterXml;

                // The name is checked before the mount point. If the name search itself fails,
                // VaultAlreadyExists also answers true, so the caller gets the name-exists code
                // together with the read-failure code.
                if (VaultAlreadyExists(VaultName))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTWITHTHISNAMEEXISTS", this.GetType().ToString(), "CreateVault", null, null);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                MountPoint = VaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
                // Spaces beside a backslash are trimmed from every segment. For example "D:\
                // Vaults \New" splits into "D:", " Vaults " and "New" and is rebuilt as
                // "D:\Vaults\New". A path with no space beside a backslash is left as typed.
                if (MountPoint.Contains(" \\") || MountPoint.Contains("\\ "))
                {
                    NewMountPoint = new StringBuilder();
                    strMountPathData = MountPoint.Split('\\');
                    for (int i = 0; i < strMountPathData.Length; i++)
                    {
                        // The last segment gets no trailing backslash unless the original path
                        // ended with one.
                        if ((i + 1) == strMountPathData.Length && !MountPoint.EndsWith("\\"))
                            NewMountPoint.AppendFormat("{0}", strMountPathData[i].Trim());
                        else
                            NewMountPoint.AppendFormat("{0}\\", strMountPathData[i].Trim());
                    }
                    MountPoint = NewMountPoint.ToString();
                    // The cleaned path is written back into the vault node so the stored
                    // MOUNTPOINT matches the folder that will be created.
                    VaultNode.SelectSingleNode("MOUNTPOINT").InnerText = MountPoint;
                }
                #region Check Mount Point Already Used
                // Rejects a mount point that lies inside an existing vault's mount point. This
                // search reads the mount point of every vault record.
                if (CheckIfMountPointAlreadyUsed(MountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYUSED", this.GetType().ToString(), "CreateVault", null, null);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion
                #region Check Folder Exists
                // The folder must not already exist, so a cleanup DeleteFolder later on can only
                // remove a folder that this call created.
                if (DAMIOObj.IsFolderExists(MountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYEXSISTS", this.GetType().ToString(), "CreateVault", null, null);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion Check Folder Exists


                // The security policy is not stored with the vault: its ID is taken out and the
                // node removed, and the ID is applied to the root section through SetAccessRights.
                // A non-numeric ID makes Convert.ToUInt64 throw further down, before any folder
                // exists.
                SecPolicyID = VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY").InnerText;
                VaultNode.RemoveChild(VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY"));

                #region Create Unique VaultID
                // A VAULTID supplied by the caller is kept. Otherwise UniqueID.Read issues a new
                // one and adds it to the node, because the root section's relations below refer to
                // it.
                if (VaultNode.SelectSingleNode("VAULTID") == null)
                {
                    UniqueID.Read(ref VaultID);
                    VaultIDNode = VaultXMLDom.CreateElement("VAULTID");
                    VaultIDNode.InnerText = VaultID.ToString();
                    VaultNode.AppendChild(VaultIDNode);
                }
                else
                {
                    // A supplied VAULTID must parse as an unsigned 64-bit number, or
                    // Convert.ToUInt64 throws into the catch.
                    VaultID = Convert.ToUInt64(VaultNode.SelectSingleNode("VAULTID").InnerText);
                }
                #endregion

                #region Create unique SectionID

                // The root section is built as a separate SECTION document. Its NAME and PATH both
                // equal the vault name, so the vault name is the start of the PATH of every
                // section beneath it.
                SecDom.LoadXml("<SECTION/>");

                //preparing new attributes for new Section
                SectionIdNode = SecDom.CreateElement("SECTIONID");
                // The new section ID is kept in ulngSectionID because SetAccessRights below needs
                // it to target this section.
                UniqueID.Read(ref ulngSectionID);
                SectionIdNode.InnerText = ulngSectionID.ToString();
                SecDom.DocumentElement.AppendChild(SectionIdNode);

                NameNode = SecDom.CreateElement("NAME");
                NameNode.InnerText = VaultName;
                SecDom.DocumentElement.AppendChild(NameNode);

                //checking if USER ENTERED DESCRIPTION FOR THE VAULT
                if (VaultNode.SelectSingleNode("DESCRIPTION") != null)
                {
                    // DESCRIPTION is copied to the root section and also stays on the vault node,
                    // so both records carry it.
                    DescriptionNode = SecDom.CreateElement("DESCRIPTION");
                    DescriptionNode.InnerText = VaultNode.SelectSingleNode("DESCRIPTION").InnerText;
                    SecDom.DocumentElement.AppendChild(DescriptionNode);
                }
                #region Config Node of the Vault
                //checking if USER ENTERED Configuration NODE FOR THE VAULT
                if (VaultNode.SelectSingleNode("CONFIGURATIONXML") != null)
                {
                    // CONFIGURATIONXML moves from the vault to the root section. It is imported
                    // into SecDom, because a node from another document cannot be appended without
                    // ImportNode, and is then removed from the vault node.
                    SecDom.DocumentElement.AppendChild(SecDom.ImportNode(VaultNode.SelectSingleNode("CONFIGURATIONXML"), true));
                    VaultNode.RemoveChild(VaultNode.SelectSingleNode("CONFIGURATIONXML"));
                }
                #endregion Config Node

                // OwnerIDNode is reused here to hold PATH.
                // FormOperationNodesForUpdatingVaultTypeofSection later matches sections by this
                // path, followed by a backslash for sections below it.
                OwnerIDNode = SecDom.CreateElement("PATH");
                OwnerIDNode.InnerText = VaultName;
                SecDom.DocumentElement.AppendChild(OwnerIDNode);

                // The section starts as a live root: ISROOTSECTION is 1, MARKEDASDELETED is 0, and
                // both asset counts below are 0.
                IsRootSectionNode = SecDom.CreateElement("ISROOTSECTION");
                IsRootSectionNode.InnerText = "1";
                SecDom.DocumentElement.AppendChild(IsRootSectionNode);

                MarkedAsDeleteNode = SecDom.CreateElement("MARKEDASDELETED");
                MarkedAsDeleteNode.InnerText = "0";
                SecDom.DocumentElement.AppendChild(MarkedAsDeleteNode);

                IsSystemVaultNode = SecDom.CreateElement("ISSYSTEMVAULT");
                // ISSYSTEMVAULT holds the value GetVaultTypeEnum derives from VAULTTYPE.
                // UpdateVault rewrites it across the section tree when the type changes.
                IsSystemVaultNode.InnerText = CommonFunctionsObj.GetVaultTypeEnum(VaultType);
                SecDom.DocumentElement.AppendChild(IsSystemVaultNode);

                AssetCountInPath = SecDom.CreateElement("ASSETCOUNTINPATH");
                AssetCountInPath.InnerText = "0";
                SecDom.DocumentElement.AppendChild(AssetCountInPath);

                AssetCountInSection = SecDom.CreateElement("ASSETCOUNTINSECTION");
                AssetCountInSection.InnerText = "0";
                SecDom.DocumentElement.AppendChild(AssetCountInSection);

                // Form VAULT_ROOTSECTION
                VaultRootSectionNode = SecDom.CreateElement("VAULT_ROOTSECTION");
                ((XmlElement)VaultRootSectionNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)VaultRootSectionNode).SetAttribute("PARENTID", "TRUE");
                // VAULT_ROOTSECTION and SECTION_VAULT both link the section to VaultID as RELATION
                // elements. DeleteVault and UpdateVault find the root section by filtering on
                // VAULTID through VAULT_ROOTSECTION, and they read vault fields through
                // SECTION_VAULT.
                VaultRootSectionNode.InnerText = VaultID.ToString();
                SecDom.DocumentElement.AppendChild(VaultRootSectionNode);

                // Form SECTION_VAULT
                VaultRootSectionNode = SecDom.CreateElement("SECTION_VAULT");
                ((XmlElement)VaultRootSectionNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)VaultRootSectionNode).SetAttribute("PARENTID", "TRUE");
                VaultRootSectionNode.InnerText = VaultID.ToString();
                SecDom.DocumentElement.AppendChild(VaultRootSectionNode);

                // this is user which  will be owner of the vault
                OwnerIDNode = SecDom.CreateElement("SECTION_OWNER");
                ((XmlElement)OwnerIDNode).SetAttribute("TYPE", "RELATION");
                // SECTION_OWNER is the calling user. UpdateVault later requires this owner and
                // checks its permissions before making any change.
                OwnerIDNode.InnerText = UserID.ToString();
                SecDom.DocumentElement.AppendChild(OwnerIDNode);

                NewSectionXML = SecDom.DocumentElement.OuterXml;
                // The section is queued ahead of the vault record. SetAccessRights below appends
                // its own operations to the same queue after it.
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", NewSectionXML);
                QMQueueObj.AddOperation(OperObj);
                #endregion
                #region Set Security Policy to section
                objSection = new Section(UserID, Language, TenantName);
                // Grants UserID access to the new section under the supplied policy at
                // LEVEL1DISCOVER. It receives QMQueueObj by ref and adds its operations there
                // instead of running them on its own.
                ErrorXml = objSection.SetAccessRights(ulngSectionID, UserID.ToString(), Convert.ToUInt64(SecPolicyID), Welbeza.DAM_SecurityPolicyLevel.LEVEL1DISCOVER, ref QMQueueObj, false);

                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_SETTINGSECURITYPOLICYFAILED", this.GetType().ToString(), "CreateVault", null, ErrorXml);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion

                //Creating folder
                ErrorXml = CreateFolder(ref DAMIOObj, MountPoint, "CreateVault");
                // The folder is created only after every check has passed and the section and
                // access operations are queued. If creation fails, CreateFolder's error XML is
                // returned as is, and no folder exists to clean up.
                if (ErrorXml != null)
                {
                    return ErrorXml;
                }

                // From here on, the catch block deletes the folder if anything throws.
                isFolderCreated = true;

                // The vault XML sent to the store includes every edit: the cleaned MOUNTPOINT and
                // the VAULTID, without VAULT_SECURITYPOLICY and CONFIGURATIONXML. The caller's ref
                // string gets this same text.
                VaultXML = VaultNode.OuterXml;
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", VaultXML);
                QMQueueObj.AddOperation(OperObj);
                #region OMInterface Execute

                // ErrorXml briefly carries the queue XML because Execute takes it by ref.
                ErrorXml = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);


                ErrorXml = OMIObj.Execute(ref ErrorXml);

                // A failed batch would leave a folder with no record, so the folder is deleted. If
                // that delete fails, the failure is only logged, and the creation error is still
                // returned.
                if (ErrorXml != null)
                {
                    DeleteFolder_ErrorXml = DAMIOObj.DeleteFolder(MountPoint);
                    if (!string.IsNullOrEmpty(DeleteFolder_ErrorXml))
                    {
                        this.LogErrorForDeleteFolder("CreateVault", string.Empty, VaultName, MountPoint, UseMediaServer.ToString(), DeleteFolder_ErrorXml);
                    }                    
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTCREATIONFAILED", this.GetType().ToString(), "CreateVault", null, ErrorXml);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion OMInterface Execute

            }
            catch (Exception ex)
            {
                //Delete Folder Created
                if (isFolderCreated == true)
                {
                    // Only a folder created by this call is removed. Exceptions thrown before the
                    // folder was made leave the file system as it was.
                    DeleteFolder_ErrorXml = DAMIOObj.DeleteFolder(MountPoint);
                    if (!string.IsNullOrEmpty(DeleteFolder_ErrorXml))
                    {
                        this.LogErrorForDeleteFolder("CreateVault", string.Empty, VaultName, MountPoint, UseMediaServer.ToString(), DeleteFolder_ErrorXml);
                    }                    
                }
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTCREATIONFAILED", this.GetType().ToString(), "CreateVault", ex, null);

                // The full exception XML goes to the tenant's trace log, while the caller receives
                // the error collection, which now includes the exception.
                ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);               
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ReturnErrorXML);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }

            // null tells the caller that the vault, its root section and its folder were all
            // created.
            return null;
              
        }

        /// <summary>
        /// Compares the vault's NAME with the tenant setting
        /// CONFIGURATION/ARTWORKPRODUCER/VAULTNAME, ignoring case. Any exception, such as a missing
        /// NAME node or no setting value, gives false, which lets the normal media server choice
        /// apply.
        /// </summary>
        private bool isVaultForArtworkProducer(XmlNode VaultNode)
        {
            string VaultName;
            Welbeza.ALCommon objALCommon;
            string TenantArtworkVaultName = null;

            try
            {
                objALCommon = new Welbeza.ALCommon();
                VaultName = VaultNode.SelectSingleNode("NAME").InnerText;
                objALCommon.GetTenantSetting(TenantName, "CONFIGURATION/ARTWORKPRODUCER/VAULTNAME", out TenantArtworkVaultName);
                if (TenantArtworkVaultName.ToUpper() == VaultName.ToUpper())
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Method to call all operation required to delete a vault
        /// </summary>
        /// <param name="VaultID">VaultID</param>
        /// <returns></returns>
        public string DeleteVault(ulong VaultID)
        {
            #region Variables

            string ErrorXml = null;
            string InputXml = null;
            XmlDocument SectionCollectionDom = null;
            XmlNode SectionNode = null;
            string MountPoint = null;
            XmlNode VaultNode = null;
            StringBuilder XMLToRead = null;
            DirectoryOperations DAMIOObj = null;
            string UseMediaServer = null;

            #endregion

            try
            {

                // The same OMIObj serves both the hierarchical read and the delete Execute in this
                // method.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                DeleteFolder_ErrorXml = null;
                #region Get Vault+RootSection for VaultID on which delete operation is invokded

                XMLToRead = new StringBuilder(1000);
                // The search returns the root section of VaultID, found through the
                // VAULT_ROOTSECTION filter. It includes the vault's MOUNTPOINT and ONMEDIASERVER,
                // plus the ID and MARKEDASDELETED flag of each subsection, asset and collection
                // directly under the section.
                XMLToRead.AppendFormat(@"<SEARCH>
    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
    <TARGETOBJECT>SECTION</TARGETOBJECT>
    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
    <TARGETENTITY>
        <FILTERLIST>
            <FILTER>
                <FILTERID>1</FILTERID>
                <EXPRESSION>VAULTID</EXPRESSION>
                <OPERATOR>EQUALTO</OPERATOR>
                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                <RELATIONSHIPNAME>VAULT_ROOTSECTION</RELATIONSHIPNAME>
            </FILTER>
        </FILTERLIST>
        <RELATIONSHIP NAME='SECTION_VAULT'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>MOUNTPOINT</FIELDNAME>
                    <ALIAS>MOUNTPOINT</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>ONMEDIASERVER</FIELDNAME>
                    <ALIAS>ONMEDIASERVER</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='SECTION_SUBSECTION'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>SECTIONID</FIELDNAME>
                    <ALIAS>SECTIONID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
                    <ALIAS>MARKEDASDELETED</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
                    <ALIAS>DIGITALASSETID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
                    <ALIAS>MARKEDASDELETED</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='SECTION_COLLECTION'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>COLLECTIONID</FIELDNAME>
                    <ALIAS>COLLECTIONID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
                    <ALIAS>MARKEDASDELETED</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>", TenantName, Language, UserID.ToString(), SessionID.ToString(), VaultID.ToString());
                XMLToRead.Append(@"</TARGETENTITY>
</SEARCH>");

                // GetHierarchialData fills InputXml with a SECTIONCOLLECTION document. A read
                // error is wrapped with PrepareErrorXML rather than added to the error collection.
                ErrorXml = OMIObj.GetHierarchialData(XMLToRead.ToString(), ref InputXml);

                if (ErrorXml != null)
                {
                    ReturnErrorXML = ALEngineError.PrepareErrorXML(ErrorXml);
                    // TraceLog records only a fixed message with the tenant and the time; the
                    // error detail goes back to the caller.
                    Diagnostic.ExceptionTracing.TraceLog("Error in DeleteVault", "DAMEngine", TenantName, DateTime.Now);
                    return ReturnErrorXML;
                }

                SectionCollectionDom = new XmlDocument();
                SectionCollectionDom.LoadXml(InputXml);
                // Only the first SECTION is used. If the vault has no root section this is null,
                // and the next check throws into the catch.
                SectionNode = SectionCollectionDom.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                #endregion
                #region Check if Any Node other than SECTION_DIGITALSSET has any child node
                // Any child record at all blocks the delete. The flags checked below only choose
                // which error code explains why.
                if (SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION") != null ||
                    SectionNode.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET") != null ||
                    SectionNode.SelectSingleNode("SECTION_COLLECTION/COLLECTION") != null)
                {
                    #region Check if Any Node has Not deleted assets
                    // Flags are checked in the order 0, 1, 2, so one live child (0) reports
                    // DAMENGINE_VAULT_VAULTNOTEMPTY even when others are marked 1 or 2. If
                    // children exist but none carries 0, 1 or 2, no code is appended, yet the
                    // collection is still returned.
                    if (SectionNode.SelectNodes("SECTION_SUBSECTION/SECTION/MARKEDASDELETED[text()='0']").Count > 0 ||
                        SectionNode.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/MARKEDASDELETED[text()='0']").Count > 0 ||
                        SectionNode.SelectNodes("SECTION_COLLECTION/COLLECTION/MARKEDASDELETED[text()='0']").Count > 0)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTNOTEMPTY", this.GetType().ToString(), "DeleteVault", null, null);
                    }
                    else if (SectionNode.SelectNodes("SECTION_SUBSECTION/SECTION/MARKEDASDELETED[text()='1']").Count > 0 ||
                        SectionNode.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/MARKEDASDELETED[text()='1']").Count > 0 ||
                        SectionNode.SelectNodes("SECTION_COLLECTION/COLLECTION/MARKEDASDELETED[text()='1']").Count > 0)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CONTENTSMARKEDFORDELETE", this.GetType().ToString(), "DeleteVault", null, null);
                    }
                    else if (SectionNode.SelectNodes("SECTION_SUBSECTION/SECTION/MARKEDASDELETED[text()='2']").Count > 0 ||
                        SectionNode.SelectNodes("SECTION_DIGITALASSET/DIGITALASSET/MARKEDASDELETED[text()='2']").Count > 0 ||
                        SectionNode.SelectNodes("SECTION_COLLECTION/COLLECTION/MARKEDASDELETED[text()='2']").Count > 0)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CONTENTSMARKEDFORPERMANANTDELETE", this.GetType().ToString(), "DeleteVault", null, null);
                    }
                    // Every blocked case returns here, so the vault record and its folder stay in
                    // place.
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                    #endregion
                }
                else
                {//NOTE: still we need to delete the folder
                    // Reached only when the root section has no children. MOUNTPOINT and
                    // ONMEDIASERVER are read from the vault so the folder is deleted on the same
                    // storage the vault record names.
                    VaultNode = SectionNode.SelectSingleNode("SECTION_VAULT/VAULT");
                    if (VaultNode != null)
                    {
                        DAMIOObj = new DirectoryOperations(UserID, Language, TenantName, CheckforUseMediaServer(VaultNode));
                        MountPoint = VaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
                        // The stored ONMEDIASERVER text is kept only for the log entry written if
                        // the folder delete fails.
                        UseMediaServer = VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText;
                    }
                    QMQueueObj = new OperationQueue(true);
                    // The VAULT is deleted with its root section (VAULT_ROOTSECTION is a composition).
                    // This branch is reached only when the root section has no child records.
                    OperObj = new Operation("ENTITY", "DELETE");
                    OperObj.AddParameter("ENTITYID", VaultID.ToString());
                    OperObj.AddParameter("ENTITYTYPENAME", "VAULT");
                    QMQueueObj.AddOperation(OperObj);
                    InputXml = QMQueueObj.Xml;

                    ErrorXml = OMIObj.Execute(ref InputXml);

                    if (ErrorXml != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTDELETIONFAILED", this.GetType().ToString(), "DeleteVault", null, ErrorXml);
                        ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnErrorXML;
                    }
                    else
                    {
                        // The folder is removed only after the record delete succeeds. This call
                        // passes true as a second argument, which the cleanup calls elsewhere do
                        // not. If it fails, the record is already gone: the failure is logged with
                        // the vault's location, and the deletion-failed code is returned.
                        ErrorXml = DAMIOObj.DeleteFolder(MountPoint, true);
                        if (ErrorXml != null)
                        {
                            this.LogErrorForDeleteFolder("DeleteVault", VaultID.ToString(), "", MountPoint, UseMediaServer, ErrorXml);
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTDELETIONFAILED", this.GetType().ToString(), "DeleteVault", null, ErrorXml);
                            ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnErrorXML;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTDELETIONFAILED", this.GetType().ToString(), "DeleteVault", ex, null);
                ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);
                File.AppendAllText(Welbeza.ALCommon.GetInstallationDir() + @"\Logs\Vault.txt", ReturnErrorXML);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ReturnErrorXML);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            return null;
        }

        /// <summary>
        /// Method to call all operation required to update vault-section
        /// </summary>
        /// <param name="VaultXML">Vault XMl</param>
        /// <returns>Null on success, otherwise the error XML</returns>
        public string UpdateVault(string VaultXML)
        {
            #region Variables

            string InputXML = null;
            string strVaultId = null;
            string ErrorXml = null;
            XmlDocument VaultXMLDom = null;
            XmlNode VaultNode = null;
            XmlNode DescriptionNode = null;
            XmlNode OwnerIDNode = null;
            XmlNode SecurityPolicyNode = null;
            string strMountPoint = null;
            string RootSectionXMLToRead = null;
            string SecurityPolicyID = null;
            string SectionID = null;
            XmlDocument SectionCollectionDom = null;
            XmlNode SectionCollectionNode = null;
            XmlNode NameNode = null;
            Section ObjSection = null;
            string UpdateVaultType = null;
            string SectionPath = null;
            string sectionVaultType = null;
            DirectoryOperations DAMIOObj = null;
            bool UseMediaServer = false;

            #endregion

            try
            {
                VaultXMLDom = new XmlDocument();
                // A fresh queue and fresh error details for this update. Everything queued below
                // runs in the one Execute call.
                QMQueueObj = new OperationQueue(true);
                strdict_AdditionalInfo = new StringDictionary();
                DeleteFolder_ErrorXml = null;

                VaultXMLDom.LoadXml(VaultXML);
                VaultNode = VaultXMLDom.DocumentElement;

                // VAULTID is required. The other fields in VaultXML are acted on only when
                // present.
                strVaultId = VaultNode.SelectSingleNode("VAULTID").InnerText;

                // A new MOUNTPOINT must not fall inside another vault's mount point. This is
                // checked before the root section is read.
                if (VaultNode.SelectSingleNode("MOUNTPOINT") != null)
                {
                    strMountPoint = VaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
                    #region Check Mount Point Already Used
                    if (CheckIfMountPointAlreadyUsed(strMountPoint))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYUSED", this.GetType().ToString(), "UpdateVault", null, null);
                        ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnErrorXML;
                    }
                    #endregion
                }
                // VAULTTYPE is optional; when present, it is compared with the stored type further
                // down.
                if (VaultNode.SelectSingleNode("VAULTTYPE") != null)
                    UpdateVaultType = VaultNode.SelectSingleNode("VAULTTYPE").InnerText;

                #region Do Search for VAULT and VAULT_ROOTSECTION
                // Reads the vault's root section (VAULTID through VAULT_ROOTSECTION, at most one
                // result). The fields are the owner's USERID, the vault's VAULTTYPE and
                // ONMEDIASERVER, the section's PATH and NAME, and the full security policy entity.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("VAULTID", "EQUALTO", strVaultId, false, "SECTION.VAULT_ROOTSECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("VAULTTYPE", "SECTION.SECTION_VAULT");
                SearchObj.AddFields("ONMEDIASERVER", "SECTION.SECTION_VAULT");
                SearchObj.AddFields("PATH", "SECTION");
                SearchObj.AddFields("NAME", "SECTION");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");

                RootSectionXMLToRead = null;

                // DoSearch fills RootSectionXMLToRead. On failure, the read-failed code and a
                // trace entry are both recorded.
                ErrorXml = SearchObj.DoSearch(ref RootSectionXMLToRead);

                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_ROOTSECTIONREADFAILED", this.GetType().ToString(), "UpdateVault", null, ErrorXml);
                    ReturnErrorXML = ALEngineError.PrepareErrorXML(ErrorXml);
                    Diagnostic.ExceptionTracing.TraceLog("Error in UpdateVault", "DAMEngine", TenantName, DateTime.Now);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion Do Search for VAULT and VAULT_ROOTSECTION
                #region Update Root Section with new name and description
                //reading XMl to determine SectionID for update operation
                SectionCollectionDom = new XmlDocument();
                SectionCollectionDom.LoadXml(RootSectionXMLToRead);

                // The returned SECTION node is edited in place and later sent back as the update
                // input, so it carries both the values read here and the edits made below.
                SectionCollectionNode = SectionCollectionDom.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (SectionCollectionNode != null)
                {
                    // SECTIONID, VAULTTYPE and PATH must be present in the result, or the
                    // InnerText read throws into the catch. The owner and the policy are kept as
                    // nodes because their absence is reported with specific codes.
                    SectionID = SectionCollectionNode.SelectSingleNode("SECTIONID").InnerText;
                    OwnerIDNode = SectionCollectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    sectionVaultType = SectionCollectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTTYPE").InnerText;
                    SectionPath = SectionCollectionNode.SelectSingleNode("PATH").InnerText;

                    SecurityPolicyNode = SectionCollectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    //setting modified attributes for the Root Section Node
                    ((XmlElement)SectionCollectionNode).SetAttribute("MODIFIED", "TRUE");

                    ObjSection = new Section(UserID, Language, TenantName);
                    #region Check Owner Node
                    if (OwnerIDNode != null)
                    {
                        #region Check Security Policy
                        if (SecurityPolicyNode != null)
                        {                           
                            // The stored owner's user ID, not UserID, is checked against the
                            // policy's POLICYDETAILS for DW_CREATE_PERMISSION. A missing owner or
                            // a missing policy stops the update with its own code.
                            if (ObjSection.IsAccessAllowed(OwnerIDNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION") == false)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CREATEACCESSDENIED", this.GetType().ToString(), "UpdateVault", null, null);
                                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                                return ReturnErrorXML;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateVault", null, null);
                            ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnErrorXML;
                        }
                        #endregion End
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_ROOTSECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateVault", null, null);
                        ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnErrorXML;
                    }
                    #endregion End
                }
                else
                {
                    // With no root section for the VAULTID, nothing has been queued or created
                    // yet.
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_ROOTSECTIONNOTFOUND", this.GetType().ToString(), "UpdateVault", null, null);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #region Added to Create new Folder
                //exampl \\machinename\folder

                UseMediaServer = CheckforUseMediaServer(SectionCollectionNode.SelectSingleNode("SECTION_VAULT/VAULT"));
                // The storage choice comes from the stored vault's ONMEDIASERVER, not from the
                // input, so the update follows the storage already recorded for this vault.
                DAMIOObj = new DirectoryOperations(UserID, Language, TenantName, UseMediaServer);
                // A new mount point must not already exist as a folder, so a cleanup delete can
                // only remove a folder this update created.
                if (DAMIOObj.IsFolderExists(strMountPoint))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_MOUNTPOINTALREADYEXSISTS", this.GetType().ToString(), "UpdateVault", null, null);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion Added to Create new Folder
                #region Check if user has decided to change the name of the Vault, if yes,updates to methods are made accordingly
                // The name counts as changed only when it differs ignoring case.
                // FormOperationNodesForUpdatingPath then queues the PATH updates for the new name,
                // and PATH is dropped from the section node so this update does not write the old
                // path back. A change of case alone, such as "Photos" to "PHOTOS", is skipped.
                if (VaultNode.SelectSingleNode("NAME") != null && SectionCollectionNode.SelectSingleNode("NAME").InnerText.ToUpper() != VaultNode.SelectSingleNode("NAME").InnerText.ToUpper())
                {

                    //forming xml nodes for updation of PATH variable for new Name change
                    ObjSection.FormOperationNodesForUpdatingPath(SectionCollectionNode.SelectSingleNode("SECTIONID").InnerText, VaultNode.SelectSingleNode("NAME").InnerText, ref QMQueueObj);
                    //removing old path
                    if (SectionCollectionNode.SelectSingleNode("PATH") != null)
                    {
                        SectionCollectionNode.RemoveChild(SectionCollectionNode.SelectSingleNode("PATH"));
                    }
                    NameNode = SectionCollectionNode.SelectSingleNode("NAME");
                    NameNode.InnerText = VaultNode.SelectSingleNode("NAME").InnerText;
                }
                // DESCRIPTION is overwritten when the section already has one and added otherwise.
                // The new element is created from SectionCollectionDom because it is appended to a
                // node of that document.
                if (VaultNode.SelectSingleNode("DESCRIPTION") != null)
                {
                    DescriptionNode = SectionCollectionNode.SelectSingleNode("DESCRIPTION");
                    if (DescriptionNode != null)
                    {
                        DescriptionNode.InnerText = VaultNode.SelectSingleNode("DESCRIPTION").InnerText;
                    }
                    else
                    {
                        DescriptionNode = SectionCollectionDom.CreateElement("DESCRIPTION");
                        DescriptionNode.InnerText = VaultNode.SelectSingleNode("DESCRIPTION").InnerText;
                        SectionCollectionNode.AppendChild(DescriptionNode);
                    }
                }
                #endregion
                #region OperationUpdateXml
                // The edited root section is queued after any PATH operations from a name change.
                // It comes before the access rights, vault type and vault record operations added
                // below.
                InputXML = SectionCollectionNode.OuterXml;
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", InputXML);
                QMQueueObj.AddOperation(OperObj);
                #endregion

                #endregion

                #region Check if user has changed security policy for the vault, if yes, then grant rights to the old owner
                //Disassociation remove
                if (VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY[@DISASSOCIATE]") != null)
                {
                    // A VAULT_SECURITYPOLICY marked DISASSOCIATE is dropped from the vault node
                    // and is not sent to the store.
                    VaultNode.RemoveChild(VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY[@DISASSOCIATE]"));
                }
                //if changed
                if (VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY[@TYPE=\"RELATION\"]") != null)
                {
                    // A RELATION policy node carries the new policy ID. It is removed from the
                    // vault node and applied to the root section for the stored owner at
                    // LEVEL1DISCOVER, and SetAccessRights adds its operations to the same queue.
                    SecurityPolicyID = VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY[@TYPE=\"RELATION\"]").InnerText;
                    VaultNode.RemoveChild(VaultNode.SelectSingleNode("VAULT_SECURITYPOLICY[@TYPE=\"RELATION\"]"));

                    if (OwnerIDNode != null)
                    {
                        ErrorXml = ObjSection.SetAccessRights(Convert.ToUInt64(SectionID), OwnerIDNode.InnerText, Convert.ToUInt64(SecurityPolicyID), Welbeza.DAM_SecurityPolicyLevel.LEVEL1DISCOVER, ref QMQueueObj, false);
                        if (ErrorXml != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_COMPLETEACCESSDENIED", this.GetType().ToString(), "UpdateVault", null, ErrorXml);
                            ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ReturnErrorXML;
                        }
                    }
                    else
                    {
                        CommonFunctionsObj.FormExtraInformationNode(SectionID, NameNode.InnerText, "Section owner does not exists");
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", NameNode.InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTUPDATIONFAILED", this.GetType().ToString(), "UpdateVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXml);
                        ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnErrorXML;
                    }
                }

                // The new type is compared with the stored VAULTTYPE, ignoring case. When they
                // differ, one batch update rewrites ISSYSTEMVAULT on the root section's path and
                // on the paths beneath it.
                if (string.IsNullOrEmpty(UpdateVaultType) == false)
                {                  
                    if (string.Compare(sectionVaultType, UpdateVaultType, true) != 0)
                    {
                        FormOperationNodesForUpdatingVaultTypeofSection(SectionPath, UpdateVaultType, ref QMQueueObj);
                    }
                }
                #endregion End
                // The new folder is created just before the final vault operation is queued. If
                // creation fails, CreateFolder's error is returned, and Execute is never called.
                if (!string.IsNullOrEmpty(strMountPoint))
                {
                    //Creating folder
                    ErrorXml = CreateFolder(ref DAMIOObj, strMountPoint, "UpdateVault");
                    if (ErrorXml != null)
                    {
                        return ErrorXml;
                    }
                }
                // By now the vault node no longer has the security policy nodes handled above, so
                // only the remaining vault fields go into UPDATEDATA.
                VaultXML = VaultNode.OuterXml;
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", VaultXML);
                QMQueueObj.AddOperation(OperObj);
                #region OMInterface Execute

                // One Execute call runs the whole batch. Its result replaces the queue XML in
                // ErrorXml.
                ErrorXml = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXml = OMIObj.Execute(ref ErrorXml);

                if (ErrorXml != null)
                {
                    // On a failed batch, only the folder for a new mount point is removed; this
                    // method never deletes the vault's previous folder.
                    if (strMountPoint != null)
                    {
                       DeleteFolder_ErrorXml = DAMIOObj.DeleteFolder(strMountPoint);
                        if (!string.IsNullOrEmpty(DeleteFolder_ErrorXml))
                        {
                            this.LogErrorForDeleteFolder("DeleteVault", strVaultId, VaultNode.SelectSingleNode("NAME").InnerText, 
                                strMountPoint, UseMediaServer.ToString(), DeleteFolder_ErrorXml);
                        }
                    }
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTUPDATIONFAILED", this.GetType().ToString(), "UpdateVault", null, ErrorXml);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                #endregion OMInterface Execute
            }
            catch (Exception ex)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTUPDATIONFAILED", this.GetType().ToString(), "UpdateVault", ex, null);

                ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);               
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ReturnErrorXML);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            return null;

        }

        
        /// <summary>
        /// Prepares the vault xml with the total used disk space of the vault found for the entity.
        /// </summary>
        /// <param name="EntityID">Section or Vault ID</param>
        /// <param name="Type">Type of the entity</param>
        /// <param name="VaultXML">Prepared vault xml</param>
        /// <returns></returns>
        public string PrepareTotalUsedDiskSpaceXml(ulong EntityID, ObjectType Type, ref string VaultXML)
        {
            #region Variables

            string ErrorXml = null;
            string InputXml = null;
            XmlDocument SectionCollectionDom = null;
            XmlNode VaultNode = null;
            XmlNode MountPoint = null;
            string strMountPoint = null;
            XmlNode TotalStorageUsed = null;
            DirectoryOperations DAMIOObj = null;

            ulong DirectorySize = 0ul;

            #endregion

            try
            {
                SectionCollectionDom = new XmlDocument();
                #region Do Search to get Vault Node

                // Looks up one VAULT by section ID through VAULT.SECTION_VAULT when Type is
                // SECTION or Folder. For any other value, it looks up by VAULTID.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VAULTID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("VAULT", "ENTITY");
                if (Type == ObjectType.SECTION)
                {
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", EntityID.ToString(), false, "VAULT.SECTION_VAULT");
                }
                else
                {
                    SearchObj.AddFilter("VAULTID", "EQUALTO", EntityID.ToString(), false, "VAULT");
                }

                // Only MOUNTPOINT, TOTALUSEDSPACE and ONMEDIASERVER are read. ONMEDIASERVER picks
                // the storage used for the size query.
                SearchObj.AddFields("ENTITY", "MOUNTPOINT", "VAULT");
                SearchObj.AddFields("ENTITY", "TOTALUSEDSPACE", "VAULT");
                SearchObj.AddFields("ENTITY", "ONMEDIASERVER", "VAULT");

                InputXml = null;

                ErrorXml = SearchObj.DoSearch(ref InputXml);

                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTREADFAILED", this.GetType().ToString(), "PrepareUpdateVaultsTotalUsedDiskSpaceXml", null, ErrorXml);
                    ReturnErrorXML = ALEngineError.PrepareErrorXML(ErrorXml);
                    Diagnostic.ExceptionTracing.TraceLog("Error in PrepareUpdateVaultsTotalUsedDiskSpaceXml", "DAMEngine", TenantName, System.DateTime.Now);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                SectionCollectionDom = new XmlDocument();
                SectionCollectionDom.LoadXml(InputXml);

                #endregion Do Search to get Vault Node
                #region Prepare output xml for UpdateVault webmethod call from AssetProcessor.

                // If no vault matches, VaultNode is null, the cast below throws, and the catch
                // returns the exception XML.
                VaultNode = SectionCollectionDom.SelectSingleNode("VAULTCOLLECTION/VAULT");

                //setting modified attributes for the Vault Node
                ((XmlElement)VaultNode).SetAttribute("MODIFIED", "TRUE");

                MountPoint = VaultNode.SelectSingleNode("MOUNTPOINT");
                strMountPoint = MountPoint.InnerText;

                // The stored TOTALUSEDSPACE is overwritten with the measured size, not added to.
                TotalStorageUsed = VaultNode.SelectSingleNode("TOTALUSEDSPACE");                

                DAMIOObj = new DirectoryOperations(UserID, Language, TenantName, CheckforUseMediaServer(VaultNode));
                // GetFolderSize fills DirectorySize with the size DirectoryOperations measures for
                // the mount point folder; that number becomes the new total.
                ErrorXml = DAMIOObj.GetFolderSize(strMountPoint, ref DirectorySize);

                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTSIZEFAILED", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXml);
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
                
                // ToString gives plain digits, the form Convert.ToUInt64 reads back in
                // CheckIfDiskSpaceAvailable.
                TotalStorageUsed.InnerText = DirectorySize.ToString();

                // MOUNTPOINT is removed so that an update built from the returned XML does not
                // rewrite the mount point.
                MountPoint = VaultNode.SelectSingleNode("MOUNTPOINT");
                if (MountPoint != null)
                {
                    VaultNode.RemoveChild(MountPoint);
                }

                // VaultXML receives only the vault element, without the surrounding
                // VAULTCOLLECTION.
                VaultXML = VaultNode.OuterXml;

                #endregion Prepare output xml for UpdateVault webmethod call from AssetProcessor.
            }
            catch (Exception ex)
            {
                // Unlike the other public methods, this catch returns the bare exception XML
                // rather than the error collection.
                ReturnErrorXML = ALEngineError.PrepareExceptionXML(ex);               
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }

            return null;
        }

        /// <summary>
        /// Method to check if diskspace Available if not Exceeding Max Size
        /// </summary>
        /// <param name="FileSize">File Size of the Asset to be Ingested</param>
        /// <returns>True: if Disk Available else False</returns>
        internal static bool CheckIfDiskSpaceAvailable(ulong FileSize, ref XmlNode VaultNode)
        {
            ulong ulngMaxSize = 0ul;
            ulong TotalSpaceUsed = 0ul;
            XmlNode MaxAllowedDiskSpaceNode = null;
            XmlNode TotalSpaceUsedNode = null;

            try
            {

                // A missing or zero MAXALLOWEDDISKSPACE means no limit: the method returns true
                // and leaves TOTALUSEDSPACE as it was. A missing TOTALUSEDSPACE counts as 0.
                MaxAllowedDiskSpaceNode = VaultNode.SelectSingleNode("MAXALLOWEDDISKSPACE");
                if (MaxAllowedDiskSpaceNode != null)
                {
                     ulngMaxSize = Convert.ToUInt64(MaxAllowedDiskSpaceNode.InnerText);
                }
                TotalSpaceUsedNode = VaultNode.SelectSingleNode("TOTALUSEDSPACE");
                
                if (TotalSpaceUsedNode != null)
                {
                    TotalSpaceUsed = Convert.ToUInt64(TotalSpaceUsedNode.InnerText);
                }
                
                if (ulngMaxSize > 0)
                {
                    // Example: limit 1000, used 900. A 50-unit file gives 950, which fits, so the
                    // method returns true. A 150-unit file gives 1050, which exceeds the limit, so
                    // it returns false and the node is unchanged.
                    if ((TotalSpaceUsed + FileSize) > ulngMaxSize)
                    {
                        return false;
                    }
                    else
                    {//Update New Total Size Used
                        // The node is updated in place, so the caller's vault XML now counts the
                        // file. The sum builds on TOTALUSEDSPACE as read, not on a fresh folder
                        // size; in the example above it becomes 950.
                        TotalSpaceUsedNode.InnerText = Convert.ToString(TotalSpaceUsed + FileSize);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Non-numeric text in either node ends here and is reported as no space available.
                return false;
            }
        }

        /// <summary>
        /// Queues one BATCHUPDATE that sets ISSYSTEMVAULT, the value GetVaultTypeEnum derives from
        /// vaultType, on SECTION records chosen by two PATH filters: an exact match and a
        /// STARTSWITH on the path plus a backslash. For "Photos" the prefix is "Photos\", which
        /// matches "Photos\2020" but not "Photos2020". Both values pass through
        /// TrimAndReplaceSpecialChars. An empty path queues nothing; the method returns null and
        /// rethrows exceptions.
        /// </summary>
        internal string FormOperationNodesForUpdatingVaultTypeofSection(string SectionPath, string vaultType, ref OperationQueue QMQueueObj)
        {
            #region Variables
            StringBuilder extSBLikePath = null;
            string strVaultType = null;

            StringBuilder BatchUpdateInputXMLBuilder = null;

            #endregion
            try
            {
                if (!string.IsNullOrEmpty(SectionPath))
                {
                    BatchUpdateInputXMLBuilder = new StringBuilder(200);
                    extSBLikePath = new StringBuilder();
                    extSBLikePath.AppendFormat(@"{0}\", SectionPath);
                    strVaultType = CommonFunctionsObj.GetVaultTypeEnum(vaultType);
                    BatchUpdateInputXMLBuilder.Append("<ENTITYCOLLECTION AuthorizationRequired='FALSE'>");
                    BatchUpdateInputXMLBuilder.AppendFormat(@"<SECTION>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>PATH</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                            </FILTER>
                                                            <FILTER>
                                                                <EXPRESSION>PATH</EXPRESSION>
                                                                <OPERATOR>STARTSWITH</OPERATOR>
                                                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <ISSYSTEMVAULT>{2}</ISSYSTEMVAULT>
                                                    </SECTION>", ALCommon.TrimAndReplaceSpecialChars(SectionPath),
                        ALCommon.TrimAndReplaceSpecialChars(extSBLikePath.ToString()), strVaultType.ToString());
                    BatchUpdateInputXMLBuilder.Append("</ENTITYCOLLECTION>");
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", BatchUpdateInputXMLBuilder.ToString());
                    QMQueueObj.AddOperation(OperObj);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Writes a log entry through IOProxy.SASMOMDirectory.WriteLog for a folder delete that
        /// returned an error. An ADDITIONALINFO element holds the user, session, tenant, method,
        /// vault ID, name, location, media server flag, the error XML and the current managed
        /// thread ID. Callers pass an empty string for whichever of VaultID or VaultName they do
        /// not have.
        /// </summary>
        private void LogErrorForDeleteFolder(string MethodName, string VaultID, string VaultName, 
                                             string VaultLocation, string OnMediaServer, string ErrorXml)
        {
            StringBuilder AdditionalInfoSB = new StringBuilder(200);

            IOProxy.Context LongcontextObj = null;
            string LongUserMessage = null;
            AdditionalInfoSB.AppendFormat(@"<ADDITIONALINFO UserID='{0}' SessionID='{1}' Language='{2}' TenantName='{3}'>
                                        <METHODNAME>{4}</METHODNAME>
                                        <VAULTID>{5}</VAULTID>
                                        <VAULTNAME>{6}</VAULTNAME>
                                        <VAULTLOCATION>{7}</VAULTLOCATION>
                                        <ONMEDIASERVER>{8}</ONMEDIASERVER>
                                        <ERRORXML>{9}</ERRORXML>
                                        <THREADID>{10}</THREADID>
                                  </ADDITIONALINFO>", base.UserID, base.SessionID, 
                base.Language, base.TenantName, MethodName, VaultID, VaultName, 
                VaultLocation, OnMediaServer, ErrorXml, System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
            LongUserMessage = string.Format("Attempting to delete folder from path: {0} from Method: {1}",
                VaultLocation, MethodName);
            LongcontextObj = new IOProxy.Context(base.UserID, base.SessionID, base.TenantName, base.SolutionName, AdditionalInfoSB.ToString());
            IOProxy.SASMOMDirectory.WriteLog(LongUserMessage, LongcontextObj);

        }
        /// <summary>
        /// Method to check if vault with same name exists inquiring Vault table
        /// </summary>
        /// <param name="VaultName">Vault Name</param>
        /// <returns></returns>
        private bool VaultAlreadyExists(string VaultName)
        {
            #region Variables

            string ErrorXml = null;
            string InputXml = null;
            XmlDocument SectionCollectionDom = null;
            XmlNode SectionCollectionNode = null;

            #endregion
            try
            {
                #region Do Search
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VAULTID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("VAULT", "ENTITY");
                // Asks for at most one VAULT whose NAME equals VaultName; finding any means the
                // name is taken.
                SearchObj.AddFilter("NAME", "EQUALTO", VaultName, false, "VAULT");
                SearchObj.AddFields("VAULTID", "VAULT");

                InputXml = null;

                ErrorXml = SearchObj.DoSearch(ref InputXml);

                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTREADFAILED", this.GetType().ToString(), "VaultAlreadyExists", null, ErrorXml);
                    // A failed search answers true, which stops CreateVault. The read error is
                    // already in the error collection.
                    return true;
                }
                #endregion Do Search

                #region Read results and Return
                SectionCollectionDom = new XmlDocument();
                // A VAULTCOLLECTION with no VAULT child means the name is free.
                SectionCollectionDom.LoadXml(InputXml);

                SectionCollectionNode = SectionCollectionDom.SelectSingleNode("VAULTCOLLECTION/VAULT");

                if (SectionCollectionNode != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Method to check if the mount point lies inside the mount point of an existing vault
        /// </summary>
        /// <param name="MountPoint">Mount Point</param>
        /// <returns></returns>
        private bool CheckIfMountPointAlreadyUsed(string MountPoint)
        {
            #region Variables

            string ErrorXml = null;
            string InputXml = null;
            XmlDocument CollectonDom = null;
            XmlNodeList VaultNodes;
            StringBuilder sb_dirPath;
            #endregion
            try
            {
                sb_dirPath = new StringBuilder();
                #region Do Search
                // Reads the MOUNTPOINT of every vault, with no result limit, because each one must
                // be compared.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VAULTID";
                SearchObj.SortOrder = "ASC";
                SearchObj.Init("VAULT", "ENTITY");
                SearchObj.AddFields("VAULTID", "VAULT");
                SearchObj.AddFields("MOUNTPOINT", "VAULT");
                InputXml = null;

                ErrorXml = SearchObj.DoSearch(ref InputXml);

                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_VAULT_VAULTREADFAILED", this.GetType().ToString(), "CheckIfMountPointAlreadyUsed", null, ErrorXml);
                    // As in VaultAlreadyExists, a failed search counts as a mount point already in
                    // use.
                    return true;
                }
                #endregion Do Search
                #region Read results and Return
                CollectonDom = new XmlDocument();
                CollectonDom.LoadXml(InputXml);

                // Only the MOUNTPOINT elements are walked; the VAULTID that was read plays no part
                // in the comparison.
                VaultNodes = CollectonDom.SelectNodes("VAULTCOLLECTION/VAULT/MOUNTPOINT");

                foreach (XmlNode SectionNode in VaultNodes)
                {
                    // The builder is cleared for each stored mount point before the next prefix is
                    // formed.
                    sb_dirPath.Remove(0, sb_dirPath.Length);
                    // The trailing separator ("\" or "/") limits the match to whole folder names: "D:\Vault1\"
                    // is a prefix of "D:\Vault1\Sub" but not of "D:\Vault10". A new mount point
                    // that exactly equals an existing one has no trailing separator, so this
                    // prefix test does not match it.
                    sb_dirPath.AppendFormat(@"{0}\", SectionNode.InnerText);
                    // Both separator forms are tried, so a stored "D:/Vault1" blocks
                    // "D:/Vault1/Sub". The comparison uses the current culture and ignores case.
                    if (MountPoint.StartsWith(sb_dirPath.ToString(), StringComparison.CurrentCultureIgnoreCase) ||
                        MountPoint.StartsWith(SectionNode.InnerText + "/", StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;              

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the vault's ONMEDIASERVER setting, or the tenant's media server
        /// setting when the vault has none.
        /// </summary>
        /// <param name="VaultNode"></param>
        /// <returns>For media server should be use for the IO or not.</returns>
        private bool CheckforUseMediaServer(XmlNode VaultNode)
        {
            // bool.Parse ignores case, so the "TRUE" and "FALSE" that CreateVault writes are read
            // back correctly. Any other text throws FormatException into the calling method's
            // catch.
            if (VaultNode.SelectSingleNode("ONMEDIASERVER") == null)
                return isMediaServerActivated;
            else
                return bool.Parse(VaultNode.SelectSingleNode("ONMEDIASERVER").InnerText);
        }

        /// <summary>
        /// Creates FolderPath through the given DirectoryOperations and turns a failure into one
        /// vault error code. Only rooted paths are tried: "D:\Vaults\New" or "\\server\share\New"
        /// go ahead, while "Vaults\New" fails at once with DAMENGINE_VAULT_CREATEFOLDER. Returns
        /// null on success.
        /// </summary>
        private string CreateFolder(ref DirectoryOperations DirectoryOperationsObj, string FolderPath, string FunctionName)
        {
            string ErrorXml;
            XmlDocument xmldoc = null;
            XmlNode xn_ExceptionType = null;

            if (Path.IsPathRooted(FolderPath))
            {
                ErrorXml = DirectoryOperationsObj.CreateFolder(FolderPath);
                if (ErrorXml != null)
                {
                    xmldoc = new XmlDocument();
                    xmldoc.LoadXml(ErrorXml);
                    // The exception type is read from the first nested error of the returned XML,
                    // and ToUpper makes the match ignore case. Path too long, missing directory,
                    // access denied and a null path each get their own code, and an IOException
                    // maps to the read-only-path code. ArgumentException, NotSupportedException
                    // and a plain Exception all map to the invalid-path code, and any other type
                    // maps to DAMENGINE_VAULT_UNKNOWNERROR.
                    xn_ExceptionType = xmldoc.SelectSingleNode("ERRORCOLLECTION/ERROR/INNERERROR/ERROR/EXCEPTIONTYPE");
                    switch (xn_ExceptionType.InnerText.ToUpper())
                    {
                        case "PATHTOOLONGEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_TOOLONGPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "DIRECTORYNOTFOUNDEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "UNAUTHORIZEDACCESSEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_UNAUTHORIZEDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "ARGUMENTNULLEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_EMPTYPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "ARGUMENTEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "NOTSUPPORTEDEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "IOEXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_READONLYPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        case "EXCEPTION":
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_INVALIDPATHFORMOUNTPOINT", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                        default:
                            ALEngineErrorObj.AppendError("DAMENGINE_VAULT_UNKNOWNERROR", this.GetType().ToString(), FunctionName, null, ErrorXml);
                            break;
                    }
                    // The caller returns this XML unchanged, so it carries every code appended to
                    // the shared collection so far.
                    ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }
            }
            else
            {
                ALEngineErrorObj.AppendError("DAMENGINE_VAULT_CREATEFOLDER", this.GetType().ToString(), FunctionName, null, null);
                ReturnErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            return null;
        }
        #endregion

    }
}
