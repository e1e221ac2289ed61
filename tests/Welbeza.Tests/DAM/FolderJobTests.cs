/*
 * Tests of the DAM folder services, run in process against ALDAMWS as the shared DAMWorld's Admin
 * or as a new user. They cover a vault's root folder and mount point, folders made along a path, a
 * folder refused without a policy, access rights narrowed on one folder, and copy requests. Most
 * tests read the stored records back through EngineData.Find to check what a call wrote. New
 * folders get a fresh Guid in their names, so tests that share one world don't collide. The copy
 * test also takes the job's request off a message queue with CopyMoveRequest.
 */
using System;
using System.IO;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// The folder jobs of the DAM engine (013), through ALDAMWS in process: vaults, folders, access rights and the
    /// copy catalog job.
    /// </summary>
    public class FolderJobTests
    {
        /// <summary>
        /// DAMWorld.Get builds the policy, vault and folders once through a Lazy, so every instance
        /// of this class shares them; a test that changed them would change them for the others.
        /// </summary>
        private readonly DAMWorld m_World = DAMWorld.Get;

        /// <summary>
        /// The COPY_MOVE request for the catalog job CatalogJobID, read from the media processor's queue
        /// (Installation/Configuration/XML/MediaRequestRouter.xml); other requests on the queue are read past.
        /// </summary>
        public static XmlDocument CopyMoveRequest(string CatalogJobID)
        {
            MSMQWrapper objQueue = new MSMQWrapper(@".\private$\copy_move", QueueAccessMode.ReadMessage);
            XmlDocument objRequestDoc = new XmlDocument();
            string strBody = null;
            do
            {
                // Each pass waits up to ten seconds for the next message and parses its body; the
                // loop stops at the first request whose CATALOGJOBID equals CatalogJobID.
                objQueue.ReceiveMessage(new TimeSpan(0, 0, 10), out strBody);
                objRequestDoc.LoadXml(strBody);
            }
            while (objRequestDoc.SelectSingleNode("REQUEST/INPUTXML/INPUT/CATALOGJOBID").InnerText != CatalogJobID);
            return objRequestDoc;
        }

        [Fact]
        public void CreateVaultMakesTheRootFolderAndTheFolderOnDiskAndRefusesATakenNameAndANestedMountPoint()
        {
            // It has the shared vault's name but a fresh mount point, so only the name clash can
            // cause the first refusal.
            string strVaultXML = "<VAULT><NAME>" + m_World.Name + "</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>/var/lib/welbeza/SampleTenant/Vaults/" + Guid.NewGuid().ToString("N") +
                "</MOUNTPOINT><VAULT_SECURITYPOLICY>" + m_World.PolicyID + "</VAULT_SECURITYPOLICY></VAULT>";
            XmlDocument objErrorDoc = new XmlDocument();

            // The vault's VAULT_ROOTSECTION relation must lead to the root folder that DAMWorld
            // found by path, and CreateVault must have made the mount point's directory.
            Assert.Equal(m_World.RootID, EngineData.Text(EngineData.Find("VAULT", "VAULTID", m_World.VaultID, "VAULT_ROOTSECTION"), "*/VAULT/VAULT_ROOTSECTION/SECTION/SECTIONID"));
            Assert.True(Directory.Exists("/var/lib/welbeza/SampleTenant/Vaults/" + m_World.Name));

            // A refused call answers its error XML instead of null, so the answer is parsed for
            // ERRORCODE.
            objErrorDoc.LoadXml(m_World.Service().CreateVault(ref strVaultXML));
            Assert.Equal("DAMENGINE_VAULT_VAULTWITHTHISNAMEEXISTS", EngineData.Text(objErrorDoc, "//ERRORCODE"));
            // Renames the vault to Name + "Nested" so the name no longer clashes, and moves the
            // mount point inside the shared vault's, as in .../Vaults/<Name>/<guid>; CreateVault
            // must refuse it as already used.
            strVaultXML = strVaultXML.Replace("<NAME>" + m_World.Name, "<NAME>" + m_World.Name + "Nested").Replace("/Vaults/", "/Vaults/" + m_World.Name + "/");
            objErrorDoc.LoadXml(m_World.Service().CreateVault(ref strVaultXML));
            Assert.Equal("DAMENGINE_VAULT_MOUNTPOINTALREADYUSED", EngineData.Text(objErrorDoc, "//ERRORCODE"));
        }

        [Fact]
        public void CreateSectionsOnPathExMakesTheMissingFoldersOfThePath()
        {
            // Name\Folder already exists from DAMWorld, but the Guid level and Leaf don't, so the
            // call must make two folders; backslashes separate the levels as in a section's PATH.
            string strPath = m_World.Name + "\\Folder\\" + Guid.NewGuid().ToString("N") + "\\Leaf";
            ulong ulSectionID;
            bool bOnMediaServer;

            DAMWorld.Ok(m_World.Service().CreateSectionsOnPathEx(strPath, out ulSectionID, out bOnMediaServer));

            // The id answered is Leaf's, whose stored PATH is the whole path; its parent, found by
            // the path cut at the last backslash, must list it as a subsection.
            Assert.Equal(strPath, EngineData.Text(EngineData.Find("SECTION", "SECTIONID", ulSectionID.ToString()), "*/SECTION/PATH"));
            Assert.Equal(ulSectionID.ToString(), EngineData.Text(EngineData.Find("SECTION", "PATH", strPath.Substring(0, strPath.LastIndexOf('\\')), "SECTION_SUBSECTION"),
                "*/SECTION/SECTION_SUBSECTION/SECTION/SECTIONID"));
            Assert.False(bOnMediaServer);
        }

        [Fact]
        public void CreateSectionWithoutASecurityPolicyAnswersAnErrorAndMakesNoFolder()
        {
            string strName = "NoPolicy" + Guid.NewGuid().ToString("N");
            // Unlike DAMWorld.NewFolder, there is no SECTION_SECURITYPOLICY.
            string strSectionXML = "<SECTION><NAME>" + strName + "</NAME><SECTION_SUBSECTION TYPE='RELATION' PARENTID='TRUE'>" + m_World.FolderID + "</SECTION_SUBSECTION>" +
                "<SECTION_VAULT TYPE='RELATION'>" + m_World.VaultID + "</SECTION_VAULT></SECTION>";
            XmlDocument objErrorDoc = new XmlDocument();

            objErrorDoc.LoadXml(m_World.Service().CreateSection(ref strSectionXML));

            Assert.Equal("DAMENGINE_SECTION_SECTIONCREATIONFAILED", EngineData.Text(objErrorDoc, "//ERRORCODE"));
            // The path the folder would have had must not exist.
            Assert.Null(EngineData.Find("SECTION", "PATH", m_World.Name + "\\Folder\\" + strName).SelectSingleNode("*/SECTION"));
        }

        [Fact]
        public void AccessRightsSetOnAFolderMakeIsAccessAllowedRefuseAUserWithoutThem()
        {
            // The folder starts with the shared policy, under which everyone may view (right value
            // 10).
            string strFolderID = m_World.NewFolder(m_World.FolderID, "Private" + Guid.NewGuid().ToString("N"));
            // Everyone gets 0, which Policy maps to NOACCESS, so only the owner and Admin keep
            // their rights.
            string strPolicyXML = DAMWorld.Policy("Private" + Guid.NewGuid().ToString("N"), 0);
            ALServiceHeader objUser = DAMWorld.NewUser();
            bool bAllowed = false;

            // The new user may view the folder before the policy changes.
            DAMWorld.Ok(m_World.Service(objUser).IsAccessAllowed(ulong.Parse(strFolderID), "DW_VIEW_ORIGINAL", out bAllowed));
            Assert.True(bAllowed);

            DAMWorld.Ok(m_World.Service().CreateSecurityPolicy(ref strPolicyXML));
            // The new policy's id is read from the XML that CreateSecurityPolicy wrote back
            // through ref.
            DAMWorld.Ok(m_World.Service().SetAccessRights(ulong.Parse(strFolderID), m_World.Admin.UserID.ToString(), ulong.Parse(DAMWorld.Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID")),
                DAM_SecurityPolicyLevel.SECTION));

            // The new user now lacks DW_VIEW_ORIGINAL, while Admin, whom the policy lets do
            // everything, keeps it.
            DAMWorld.Ok(m_World.Service(objUser).IsAccessAllowed(ulong.Parse(strFolderID), "DW_VIEW_ORIGINAL", out bAllowed));
            Assert.False(bAllowed);
            DAMWorld.Ok(m_World.Service().IsAccessAllowed(ulong.Parse(strFolderID), "DW_VIEW_ORIGINAL", out bAllowed));
            Assert.True(bAllowed);
        }

        [Fact]
        public void CopyWritesAReleasedCopyCatalogJobAndSendsItsRequestToTheMediaQueue()
        {
            // A fresh target lets this test pick out its own job by TARGETSECTIONID among other
            // tests' Released copy jobs.
            string strTargetID = m_World.NewFolder(m_World.FolderID, "CopyTarget" + Guid.NewGuid().ToString("N"));

            DAMWorld.Ok(m_World.Service().Copy(ulong.Parse(strTargetID), null, "<INPUTXML><SECTIONCOLLECTION><SECTION><SECTIONID>" + m_World.FolderID + "</SECTIONID></SECTION></SECTIONCOLLECTION></INPUTXML>"));

            XmlNode objJob = null;
            // Scans every Released COPY job; if more than one has this target, the last one is
            // kept.
            foreach (XmlNode objOne in EngineData.Find("CATALOGJOB", "STATUS", "Released").SelectNodes("*/CATALOGJOB[TYPEOFJOB='COPY']"))
            {
                if (objOne.SelectSingleNode("JOBXML/COPY/TARGETSECTIONID").InnerText == strTargetID)
                {
                    objJob = objOne;
                }
            }
            Assert.NotNull(objJob);
            // For a SECTIONCOLLECTION input, the job's XML lists the copied folders under
            // SECTIONLIST.
            Assert.Equal(m_World.FolderID, objJob.SelectSingleNode("JOBXML/COPY/SECTIONLIST/SECTION/SECTIONID").InnerText);
            // Reads the media queue up to this job's request, whose JOBTYPE must be COPY.
            Assert.Equal("COPY", CopyMoveRequest(objJob.SelectSingleNode("CATALOGJOBID").InnerText).SelectSingleNode("REQUEST/INPUTXML/INPUT/JOBTYPE").InnerText);
        }

        [Fact]
        public void CopyPassesAFacetOfNoKnownTypeThroughAsItStands()
        {
            string strTargetID = m_World.NewFolder(m_World.FolderID, "CopyTarget" + Guid.NewGuid().ToString("N"));

            // The asset carries a DIGITALASSET_XMPINFO facet with an XMP TITLE.
            DAMWorld.Ok(m_World.Service().Copy(ulong.Parse(strTargetID), null, "<INPUTXML><DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>" + m_World.NewAsset("copy.txt") +
                "</DIGITALASSETID><DIGITALASSET_XMPINFO><XMP><TITLE>Copied</TITLE></XMP></DIGITALASSET_XMPINFO></DIGITALASSET></DIGITALASSETCOLLECTION></INPUTXML>"));

            // The facet must reach the job's DIGITALASSETLIST unchanged, so its TITLE still reads
            // Copied there.
            Assert.Equal("Copied", EngineData.Find("CATALOGJOB", "STATUS", "Released").SelectSingleNode("*/CATALOGJOB[TYPEOFJOB='COPY'][JOBXML/COPY/TARGETSECTIONID='" + strTargetID +
                "']/JOBXML/COPY/DIGITALASSETLIST/DIGITALASSET/DIGITALASSET_XMPINFO/XMP/TITLE").InnerText);
        }
    }
}
