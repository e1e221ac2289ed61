/*
 * These tests drive the DAM engine classes (Vault, DigitalAsset, DAMProcess, Section and
 * SecurityPolicy) directly in process, each made for a session taken from DAMWorld, and then read
 * the stored objects back through EngineData.Find and EngineData.Text to check the fields a call
 * wrote. Each engine call's result passes through DAMWorld.Ok before the store is read. Each test
 * makes its own assets, folders, users and policies, with Guid suffixes or the world's Name, so
 * runs on the one SampleTenant database don't meet each other's data. Being in the "ALServices"
 * xUnit collection, the class never runs in parallel with the other classes of that collection.
 */
using System;
using System.IO;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// The DAM engine's (013) calls that ALDAMWS does not serve (vaults, folders, owners, freeze, processors, policies,
    /// work areas), in process on the engine classes built as ALDAMWS builds them; in the "ALServices" collection, whose
    /// host guards the deletion of a vault's folder on disk.
    /// </summary>
    [Collection("ALServices")]
    public class VaultFolderTests
    {
        /// <summary>
        /// The world every test here takes its admin session, vault, root and folder ids, policy id
        /// and name prefix from.
        /// </summary>
        private readonly DAMWorld m_World = DAMWorld.Get;

        /// <summary>
        /// Builds a Section engine bound to the header's session, user, language and tenant, so a
        /// folder call runs as that user; the owner, paste and work-area tests need calls made as a
        /// user other than the admin.
        /// </summary>
        private static Section Folders(ALServiceHeader Header)
        {
            return new Section(Header.SessionID, Header.UserID, Header.Language, Header.TenantName);
        }

        [Fact]
        public void UpdateVaultFreezeAndCreateProcessesStoreTheirFields()
        {
            ALServiceHeader objAdmin = m_World.Admin;
            // Both assets are frozen in one Freeze call, so the loop below checks that the whole
            // list was handled.
            string strFirstID = m_World.NewAsset("freeze-1.txt"), strSecondID = m_World.NewAsset("freeze-2.txt");
            // Two processors whose names carry the world's Name, so the lookups by PROCESSNAME
            // find only these; one has BLOCKING 1 and the other 0, so both values are checked as
            // stored.
            string strProcessXML = "<DAMPROCESSCOLLECTION><DAMASSETPROCESSORS><PROCESSNAME>" + m_World.Name + "-zip</PROCESSNAME><BLOCKING>1</BLOCKING></DAMASSETPROCESSORS>" +
                "<DAMASSETPROCESSORS><PROCESSNAME>" + m_World.Name + "-ftp</PROCESSNAME><BLOCKING>0</BLOCKING></DAMASSETPROCESSORS></DAMPROCESSCOLLECTION>";

            // Only VAULTID and DESCRIPTION are sent; the checks below find the description on the
            // vault and also on its root folder.
            DAMWorld.Ok(new Vault(objAdmin.UserID, "English", EngineData.Tenant) { SessionID = objAdmin.SessionID }.UpdateVault("<VAULT><VAULTID>" + m_World.VaultID +
                "</VAULTID><DESCRIPTION>Photos</DESCRIPTION></VAULT>"));
            // IDList wraps the ids in the given collection and item elements, the shape Freeze
            // takes.
            DAMWorld.Ok(new DigitalAsset(objAdmin.UserID, "English", EngineData.Tenant) { SessionID = objAdmin.SessionID }.Freeze(DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strFirstID, strSecondID)));
            DAMWorld.Ok(new DAMProcess(objAdmin.UserID, "English", EngineData.Tenant).CreateProcesses(ref strProcessXML));

            Assert.Equal("Photos", EngineData.Text(EngineData.Find("VAULT", "VAULTID", m_World.VaultID), "*/VAULT/DESCRIPTION"));
            Assert.Equal("Photos", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", m_World.RootID), "*/SECTION/DESCRIPTION"));
            foreach (string strAssetID in new[] { strFirstID, strSecondID })
            {
                XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strAssetID);
                Assert.Equal("1", EngineData.Text(objAssetDoc, "*/DIGITALASSET/ISFROZEN"));
                // FROZENON is stored as a structured date with a YEAR child, compared here against
                // the current year.
                Assert.Equal(DateTime.Now.Year.ToString(), EngineData.Text(objAssetDoc, "*/DIGITALASSET/FROZENON/YEAR"));
            }
            Assert.Equal("1", EngineData.Text(EngineData.Find("DAMASSETPROCESSORS", "PROCESSNAME", m_World.Name + "-zip"), "*/DAMASSETPROCESSORS/BLOCKING"));
            Assert.Equal("0", EngineData.Text(EngineData.Find("DAMASSETPROCESSORS", "PROCESSNAME", m_World.Name + "-ftp"), "*/DAMASSETPROCESSORS/BLOCKING"));
        }

        [Fact]
        public void DeleteVaultDeletesTheVaultWithItsRootFolder()
        {
            string strName = m_World.Name + "Deleted";
            // The mount point sits under the tenant's Vaults directory and ends in the vault's
            // name; the same path is checked as gone from disk at the end.
            string strVaultXML = "<VAULT><NAME>" + strName + "</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>/var/lib/welbeza/SampleTenant/Vaults/" + strName +
                "</MOUNTPOINT><VAULT_SECURITYPOLICY>" + m_World.PolicyID + "</VAULT_SECURITYPOLICY></VAULT>";
            DAMWorld.Ok(m_World.Service().CreateVault(ref strVaultXML));
            // CreateVault fills the new VAULTID into the XML it was given by ref.
            string strVaultID = DAMWorld.Text(strVaultXML, "VAULT/VAULTID");

            DAMWorld.Ok(new Vault(m_World.Admin.UserID, "English", EngineData.Tenant) { SessionID = m_World.Admin.SessionID }.DeleteVault(ulong.Parse(strVaultID)));

            // Find only asserts that the search ran, so a deleted vault shows as a collection with
            // no VAULT child.
            Assert.Null(EngineData.Find("VAULT", "VAULTID", strVaultID).SelectSingleNode("*/VAULT"));
            // The vault's root folder is looked up by a PATH equal to the vault's name.
            Assert.Null(EngineData.Find("SECTION", "PATH", strName).SelectSingleNode("*/SECTION"));
            Assert.False(Directory.Exists("/var/lib/welbeza/SampleTenant/Vaults/" + strName));
        }

        [Fact]
        public void TheAdminsFolderGoesToTheRecycleBinWithItsSubfolderAndIsRestored()
        {
            string strFolderID = m_World.NewFolder(m_World.FolderID, "Recycled" + Guid.NewGuid().ToString("N"));
            string strSubfolderID = m_World.NewFolder(strFolderID, "Sub");
            // The list names only the parent folder; the subfolder is reached through it.
            string strList = DAMWorld.IDList("SECTIONCOLLECTION", "SECTION", strFolderID);

            DAMWorld.Ok(Folders(m_World.Admin).MarkSectionForDelete(strList));
            // The subfolder is marked even though it was not in the list, so marking carries down
            // to subfolders.
            Assert.Equal("1", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", strSubfolderID), "*/SECTION/MARKEDASDELETED"));

            // Restoring is checked on the parent, which goes back from "1" to "0".
            DAMWorld.Ok(Folders(m_World.Admin).RestoreSections(strList));
            Assert.Equal("0", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", strFolderID), "*/SECTION/MARKEDASDELETED"));
        }

        [Fact]
        public void TheNewOwnerOfAFolderWritesItsConfiguration()
        {
            string strFolderID = m_World.NewFolder(m_World.FolderID, "Owned" + Guid.NewGuid().ToString("N"));
            ALServiceHeader objUser = DAMWorld.NewUser();

            // The admin hands the folder to the new user; the configuration is then written by
            // that user, not by the admin.
            DAMWorld.Ok(Folders(m_World.Admin).ChangeSectionOwner(ulong.Parse(strFolderID), objUser.UserID));
            DAMWorld.Ok(Folders(objUser).SetSectionConfiguration(ulong.Parse(strFolderID), "<SORTCOLUMN>NAME</SORTCOLUMN>", DAM_AssetDescriptorLevel.CURRENTSECTION));

            // The configuration fragment is stored as XML under CONFIGURATIONXML, so its
            // SORTCOLUMN can be read as a node.
            Assert.Equal("NAME", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", strFolderID), "*/SECTION/CONFIGURATIONXML/SORTCOLUMN"));
        }

        [Fact]
        public void PasteFromCartWritesAReleasedCopyJobOfTheCartsAssetsForTheTarget()
        {
            string strAssetID = m_World.NewAsset("pasted.txt");
            string strLogin = "paste-" + Guid.NewGuid().ToString("N");
            // The user is stored with a cart, not marked deleted, that relates to the new asset;
            // PasteFromCart reads the assets from this cart.
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><USER_CART TYPE='RELATION'><CART><MARKEDASDELETED>0</MARKEDASDELETED><CART_DIGITALASSET TYPE='RELATION'>" +
                strAssetID + "</CART_DIGITALASSET></CART></USER_CART></USER>");
            ALServiceHeader objUser = DAMWorld.Login(strLogin);
            string strTargetID = m_World.NewFolder(m_World.FolderID, "PasteTarget" + Guid.NewGuid().ToString("N"));
            // The target folder is given to the cart's user before that user pastes into it.
            DAMWorld.Ok(Folders(m_World.Admin).ChangeSectionOwner(ulong.Parse(strTargetID), objUser.UserID));

            DAMWorld.Ok(Folders(objUser).PasteFromCart(ulong.Parse(strTargetID)));

            // Other released jobs may exist, so the XPath keeps only the COPY job whose JOBXML
            // names this target folder.
            XmlNode objJob = EngineData.Find("CATALOGJOB", "STATUS", "Released").SelectSingleNode("*/CATALOGJOB[TYPEOFJOB='COPY'][JOBXML/COPY/TARGETSECTIONID='" + strTargetID + "']");
            Assert.NotNull(objJob);
            Assert.Equal(strAssetID, objJob.SelectSingleNode("JOBXML/COPY/DIGITALASSETLIST/DIGITALASSET/DIGITALASSETID").InnerText);
        }

        [Fact]
        public void DeleteSecurityPolicyMovesItsFoldersToDefaultSP()
        {
            string strFolderID = m_World.NewFolder(m_World.FolderID, "Policy" + Guid.NewGuid().ToString("N"));
            string strPolicyXML = DAMWorld.Policy("Deleted" + Guid.NewGuid().ToString("N"), 10);
            DAMWorld.Ok(m_World.Service().CreateSecurityPolicy(ref strPolicyXML));
            string strPolicyID = DAMWorld.Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID");
            // The new policy is set on the folder at SECTION level, so deleting the policy has a
            // folder to move.
            DAMWorld.Ok(m_World.Service().SetAccessRights(ulong.Parse(strFolderID), m_World.Admin.UserID.ToString(), ulong.Parse(strPolicyID), DAM_SecurityPolicyLevel.SECTION));

            DAMWorld.Ok(new SecurityPolicy(m_World.Admin.UserID, "English", EngineData.Tenant) { SessionID = m_World.Admin.SessionID }.DeleteSecurityPolicy(
                DAMWorld.IDList("SECURITYPOLICYCOLLECTION", "SECURITYPOLICY", strPolicyID)));

            Assert.Null(EngineData.Find("SECURITYPOLICY", "SECURITYPOLICYID", strPolicyID).SelectSingleNode("*/SECURITYPOLICY"));
            // The SECTION_SECURITYPOLICY relationship brings the folder's policy object into the
            // result, so its POLICYNAME can be read.
            Assert.Equal("DefaultSP", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", strFolderID, "SECTION_SECURITYPOLICY"), "*/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/POLICYNAME"));
        }

        /// <summary>
        /// The tenant's seed data holds the folder "My Files" and the policy SP_USERWORKAREA of the work areas.
        /// </summary>
        [Fact]
        public void CreateUserWorkAreaMakesEachUsersFolderInMyFiles()
        {
            // Two users are checked, so each one gets a work area of their own under My Files.
            foreach (ALServiceHeader objUser in new[] { DAMWorld.NewUser(), DAMWorld.NewUser() })
            {
                DAMWorld.Ok(Folders(objUser).CreateUserWorkArea());

                // Reading the user with the USER_WORKAREA relationship brings back the work-area
                // folder's PATH and SECTIONID.
                XmlDocument objUserDoc = EngineData.Find("USER", "USERID", objUser.UserID.ToString(), "USER_WORKAREA");
                Assert.Equal("My Files\\" + EngineData.Text(objUserDoc, "*/USER/LOGINNAME"), EngineData.Text(objUserDoc, "*/USER/USER_WORKAREA/SECTION/PATH"));
                Assert.Equal("SP_USERWORKAREA", EngineData.Text(EngineData.Find("SECTION", "SECTIONID", EngineData.Text(objUserDoc, "*/USER/USER_WORKAREA/SECTION/SECTIONID"),
                    "SECTION_SECURITYPOLICY"), "*/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/POLICYNAME"));
            }
        }
    }
}
