using System;
using System.IO;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// What the DAM tests share, made once through ALDAMWS in process as the sample tenant's Admin: a security policy
    /// (the owner and Admin may do everything, everyone may view), a vault with its root folder, and a folder under it.
    /// </summary>
    internal class DAMWorld
    {
        private static readonly Lazy<DAMWorld> m_World = new Lazy<DAMWorld>(() => new DAMWorld());
        public readonly string Name = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
        public readonly ALServiceHeader Admin;
        public readonly string PolicyID;
        public readonly string VaultID;
        public readonly string RootID;
        public readonly string FolderID;

        public static DAMWorld Get
        {
            get { return m_World.Value; }
        }

        private DAMWorld()
        {
            string strPolicyXML = Policy(Name, 10);
            string strVaultXML = "<VAULT><NAME>" + Name + "</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>/var/lib/welbeza/SampleTenant/Vaults/" + Name +
                "</MOUNTPOINT><VAULT_SECURITYPOLICY>{0}</VAULT_SECURITYPOLICY></VAULT>";

            Admin = Login("Admin");
            Ok(Service().CreateSecurityPolicy(ref strPolicyXML));
            PolicyID = Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID");
            strVaultXML = string.Format(strVaultXML, PolicyID);
            Ok(Service().CreateVault(ref strVaultXML));
            VaultID = Text(strVaultXML, "VAULT/VAULTID");
            RootID = EngineData.Text(EngineData.Find("SECTION", "PATH", Name), "SECTIONCOLLECTION/SECTION/SECTIONID");
            FolderID = NewFolder(RootID, "Folder");
            // The tenant's seed data (SeedData.xml) holds the recycle bin and the forum DAM_FORUM of the message board
            // DAM_MESSAGEBOARD, where each new asset gets its topic; a database seeded before they were in it gets them here.
            if (EngineData.Find("RECYCLEBIN", "NAME", "RECYCLEBIN").SelectSingleNode("*/RECYCLEBIN") == null)
            {
                EngineData.Create("<RECYCLEBIN><NAME>RECYCLEBIN</NAME></RECYCLEBIN>");
            }
            if (EngineData.Find("MESSAGEBOARD", "MESSAGEBOARDTITLE", "DAM_MESSAGEBOARD").SelectSingleNode("*/MESSAGEBOARD") == null)
            {
                EngineData.Create("<MESSAGEBOARD><MESSAGEBOARDTITLE>DAM_MESSAGEBOARD</MESSAGEBOARDTITLE><MESSAGEBOARDFORUM><FORUM><FORUMTITLE>DAM_FORUM</FORUMTITLE></FORUM></MESSAGEBOARDFORUM></MESSAGEBOARD>");
            }
        }

        /// <summary>
        /// A session of the tenant's user LoginName (impersonated by the system account, in process).
        /// </summary>
        public static ALServiceHeader Login(string LoginName)
        {
            InfrastructureEngineClass objEngine = new InfrastructureEngineClass(0, 0, null, null);
            string strToken = null;
            string strUserXML = null;
            ulong ulSessionID = 0;
            Assert.Null(objEngine.SystemConnect(ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER"), ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER"), ref strToken));
            Assert.Null(objEngine.ImpersonateUser(LoginName, EngineData.Tenant, strToken, "127.0.0.1", "INTERNAL", "WELBEZATESTS", ref ulSessionID, ref strUserXML));
            return new ALServiceHeader { SessionID = ulSessionID, UserID = ulong.Parse(Text(strUserXML, "USER/USERID")), TenantName = EngineData.Tenant, Language = "English" };
        }

        /// <summary>
        /// A new user of the tenant, logged in.
        /// </summary>
        public static ALServiceHeader NewUser()
        {
            string strLogin = "dam-" + Guid.NewGuid().ToString("N");
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME><FIRSTNAME>Dam</FIRSTNAME><LASTNAME>User</LASTNAME><EMAILID>dam@localhost</EMAILID></USER>");
            return Login(strLogin);
        }

        /// <summary>
        /// The DAM web service for Header's session (Admin's by default).
        /// </summary>
        public ALDAMWS Service(ALServiceHeader Header = null)
        {
            ALDAMWS objService = new ALDAMWS();
            objService.ALServiceHeaderValue = Header ?? Admin;
            return objService;
        }

        /// <summary>
        /// A security policy: the owner and Admin may do everything, everyone has the right of value Everyone (10
        /// view, 40 create, 50 modify, 60 delete, 100 complete access).
        /// </summary>
        public static string Policy(string Name, int Everyone)
        {
            return "<SECURITYPOLICY><NAME>" + Name + "</NAME><POLICYNAME>" + Name + "</POLICYNAME><POLICYDETAILS><SECURITYPOLICY>" +
                "<OWNER_PERMISSION BussinessAccessRightValue='100' OMAccessRightValue='DELETE'/>" +
                "<EVERYONE_PERMISSION BussinessAccessRightValue='" + Everyone + "' OMAccessRightValue='" + (Everyone >= 40 ? "WRITE" : Everyone >= 10 ? "READ" : "NOACCESS") + "'/>" +
                "<DW_VIEW_ORIGINAL BussinessAccessRightValue='10' OMAccessRightValue='READ'/><DW_CREATE_PERMISSION BussinessAccessRightValue='40' OMAccessRightValue='WRITE'/>" +
                "<DW_MODIFY_PERMISSION BussinessAccessRightValue='50' OMAccessRightValue='WRITE'/><DW_DELETE_PERMISSION BussinessAccessRightValue='60' OMAccessRightValue='DELETE'/>" +
                "<DW_COMPLETE_ACCESS BussinessAccessRightValue='100' OMAccessRightValue='DELETE'/></SECURITYPOLICY></POLICYDETAILS></SECURITYPOLICY>";
        }

        /// <summary>
        /// A new folder under ParentID (the shared policy), made by Admin; answers its id.
        /// </summary>
        public string NewFolder(string ParentID, string FolderName)
        {
            string strSectionXML = "<SECTION><NAME>" + FolderName + "</NAME><SECTION_SUBSECTION TYPE='RELATION' PARENTID='TRUE'>" + ParentID + "</SECTION_SUBSECTION>" +
                "<SECTION_VAULT TYPE='RELATION'>" + VaultID + "</SECTION_VAULT><SECTION_SECURITYPOLICY>" + PolicyID + "</SECTION_SECURITYPOLICY></SECTION>";
            Ok(Service().CreateSection(ref strSectionXML));
            return Text(strSectionXML, "SECTION/SECTIONID");
        }

        /// <summary>
        /// The XML of a new asset in FolderID (the shared folder by default): one revision with the original rendition
        /// of a text file made on the spot.
        /// </summary>
        public string AssetXML(string AssetName, string FolderID = null)
        {
            string strFile = Path.Combine(Path.GetTempPath(), Name + "-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(strFile, "The content of " + AssetName);
            return "<DIGITALASSET><NAME>" + AssetName + "</NAME><MARKEDASDELETED>0</MARKEDASDELETED><SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>" + (FolderID ?? this.FolderID) +
                "</SECTION_DIGITALASSET><DIGITALASSET_CONTENTREVISION TYPE='RELATION'><CONTENTREVISION><CONTENTREVISION_RENDITION TYPE='RELATION'>" + RenditionXML("Original", AssetName, strFile) +
                "</CONTENTREVISION_RENDITION></CONTENTREVISION></DIGITALASSET_CONTENTREVISION></DIGITALASSET>";
        }

        public static string RenditionXML(string RenditionType, string RenditionName, string FilePath)
        {
            return "<ASSETRENDITION><RENDITIONTYPE>" + RenditionType + "</RENDITIONTYPE><NAME>" + RenditionName + "</NAME><FILESYSTEM><FILE><FIELDNAME>ACTUALFILE</FIELDNAME><PATH>" +
                FilePath + "</PATH><NAME>" + RenditionName + "</NAME><FILEFORMAT>" + Path.GetExtension(FilePath) + "</FILEFORMAT></FILE></FILESYSTEM></ASSETRENDITION>";
        }

        /// <summary>
        /// A new asset (AssetXML) made by Admin; answers its id.
        /// </summary>
        public string NewAsset(string AssetName, string FolderID = null)
        {
            string strAssetXML = AssetXML(AssetName, FolderID);
            Ok(Service().CreateDigitalAsset(false, ref strAssetXML));
            return Text(strAssetXML, "DIGITALASSET/DIGITALASSETID");
        }

        public static string IDList(string Root, string Entity, params string[] IDs)
        {
            string strXML = "<" + Root + ">";
            foreach (string strID in IDs)
            {
                strXML += "<" + Entity + "><" + Entity + "ID>" + strID + "</" + Entity + "ID></" + Entity + ">";
            }
            return strXML + "</" + Root + ">";
        }

        /// <summary>
        /// Asserts that a call answered null (success), showing the error XML otherwise.
        /// </summary>
        public static void Ok(string Result)
        {
            Assert.True(Result == null, Result);
        }

        public static string Text(string XML, string Path)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(XML);
            return EngineData.Text(objDoc, Path);
        }
    }
}
