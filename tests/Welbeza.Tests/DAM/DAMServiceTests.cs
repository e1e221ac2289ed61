/*
 * Drives the DAM web service over SOAP as the sample tenant's Admin, through a proxy subclass that
 * adds the web methods it needs. Login gets a session by impersonating a user under a system
 * token. NewAsset creates an asset from a temporary text file. The main test builds a policy,
 * vault, folder and two assets, then runs search, collection, lock, recycle bin, access rights, a
 * copy job and a catalog job in order. Each step feeds it ids read back from the XML of earlier
 * calls. The second test checks that an unknown session is refused with a SOAP fault.
 */
using System;
using System.IO;
using System.Web.Services.Protocols;
using System.Xml;
using Welbeza.Services.WindowsService;
using Welbeza.Tests.ALServices;
using Welbeza.Tests.Engines;
using Welbeza.WebServices;
using Xunit;
using ServiceHeader = Welbeza.WebServices.ALDAMWS.ALServiceHeader;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// ALDAMWS over SOAP through the host, as the sample tenant's Admin: folders, assets, search, collections, lock,
    /// recycle bin, access rights, the copy job on the media queue and the cataloger's jobs.
    /// </summary>
    [Collection("ALServices")]
    public class DAMServiceTests
    {
        /// <summary>
        /// The proxy of Welbeza.WebServices with the web methods the DAM's user interface calls (not in the files).
        /// </summary>
        private class DAMClient : Welbeza.WebServices.ALDAMWS.ALDAMWS
        {
            /// <summary>
            /// Prefixes each SOAP action (namespace plus method name) and is the namespace of every
            /// request and response element.
            /// </summary>
            private const string Ns = WebServiceNamespace.Value;

            /// <summary>
            /// Every method below marked SoapHeader("ALServiceHeaderValue") sends this header, so
            /// each call runs in this session and user for the test tenant.
            /// </summary>
            public DAMClient(ulong SessionID, ulong UserID)
            {
                Url = ALCommon.GetWebServiceURL("ALDAMWS");
                ALServiceHeaderValue = new ServiceHeader { SessionID = SessionID, UserID = UserID, TenantName = EngineData.Tenant, Language = "English" };
            }

            /// <summary>
            /// Invoke answers the return value at index 0 and the ref parameter's new value at
            /// index 1. The caller's XML is both sent in Arguments and replaced here, so ids the
            /// service assigns become visible to the caller.
            /// </summary>
            private string Call(string Method, object[] Arguments, ref string Xml)
            {
                object[] objResults = Invoke(Method, Arguments);
                Xml = (string)objResults[1];
                return (string)objResults[0];
            }

            /// <summary>
            /// The SoapHeader attribute names the field whose value is sent as the header.
            /// SoapDocumentMethod fixes the action and the request and response namespaces.
            /// </summary>
            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "CreateSecurityPolicy", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string CreateSecurityPolicy(ref string SecurityPolicyXML)
            {
                return Call("CreateSecurityPolicy", new object[] { SecurityPolicyXML }, ref SecurityPolicyXML);
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "CreateVault", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string CreateVault(ref string VaultXML)
            {
                return Call("CreateVault", new object[] { VaultXML }, ref VaultXML);
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "CreateSection", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string CreateSection(ref string SectionXML)
            {
                return Call("CreateSection", new object[] { SectionXML }, ref SectionXML);
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "ExecuteSearch", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string ExecuteSearch(string SearchInputXML, string SearchConfiguration, ref string SearchOutputXML)
            {
                return Call("ExecuteSearch", new object[] { SearchInputXML, SearchConfiguration, SearchOutputXML }, ref SearchOutputXML);
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "CreateCollection", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string CreateCollection(ref string CollectionXML)
            {
                return Call("CreateCollection", new object[] { CollectionXML }, ref CollectionXML);
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "AddToCollection", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string AddToCollection(ulong CollectionID, string DigitalAssetIDListXML)
            {
                // With no ref parameter only index 0, the result string, is read; the tests treat
                // null as success.
                return (string)Invoke("AddToCollection", new object[] { CollectionID, DigitalAssetIDListXML })[0];
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "Lock", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string Lock(string DigitalAssetIDListXML)
            {
                return (string)Invoke("Lock", new object[] { DigitalAssetIDListXML })[0];
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "MarkDigitalAssetForDelete", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string MarkDigitalAssetForDelete(string DigitalAssetIDListXML)
            {
                return (string)Invoke("MarkDigitalAssetForDelete", new object[] { DigitalAssetIDListXML })[0];
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "RestoreDigitalAssets", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string RestoreDigitalAssets(string DigitalAssetIDListXML)
            {
                return (string)Invoke("RestoreDigitalAssets", new object[] { DigitalAssetIDListXML })[0];
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "SetAccessRights", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string SetAccessRights(ulong SectionID, string OwnerID, ulong SecurityPolicyID, DAM_SecurityPolicyLevel Level)
            {
                // Level is passed as the enum value; the tests use SECTION to set rights on a
                // folder.
                return (string)Invoke("SetAccessRights", new object[] { SectionID, OwnerID, SecurityPolicyID, Level })[0];
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "Copy", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string Copy(ulong SectionID, string SectionPath, string InputXML)
            {
                return (string)Invoke("Copy", new object[] { SectionID, SectionPath, InputXML })[0];
            }

            [SoapHeader("ALServiceHeaderValue")]
            [SoapDocumentMethod(Ns + "CreateCatalogJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
            public string CreateCatalogJob(ref string CatalogJobXML)
            {
                return Call("CreateCatalogJob", new object[] { CatalogJobXML }, ref CatalogJobXML);
            }
        }

        /// <summary>
        /// Two steps: the system credentials, encrypted with ALCommon.Encrypt, yield a token, and
        /// the token impersonates LoginName in the tenant. Each step must answer null or Ok fails
        /// the test.
        /// </summary>
        private static DAMClient Login(string LoginName)
        {
            string strToken = null;
            string strUserXML = null;
            ulong ulSessionID = 0;
            DAMWorld.Ok(Infrastructure.SystemConnect(ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER"), ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER"), ref strToken));
            DAMWorld.Ok(Infrastructure.ImpersonateUser(LoginName, EngineData.Tenant, strToken, "WELBEZATESTS", ref ulSessionID, ref strUserXML));
            // The user id is read from USER/USERID of the user XML returned by the impersonation.
            return new DAMClient(ulSessionID, ulong.Parse(DAMWorld.Text(strUserXML, "USER/USERID")));
        }

        private static string NewAsset(DAMClient Client, string Name, string FolderID)
        {
            // The temporary file is named after the asset, so the same name writes to the same
            // file.
            string strFile = Path.Combine(Path.GetTempPath(), Name + ".txt");
            File.WriteAllText(strFile, "The content of " + Name);
            // SECTION_DIGITALASSET with PARENTID='TRUE' places the asset in FolderID; it has one
            // revision holding an Original rendition that points at the file.
            string strAssetXML = "<DIGITALASSET><NAME>" + Name + "</NAME><MARKEDASDELETED>0</MARKEDASDELETED><SECTION_DIGITALASSET TYPE='RELATION' PARENTID='TRUE'>" + FolderID +
                "</SECTION_DIGITALASSET><DIGITALASSET_CONTENTREVISION TYPE='RELATION'><CONTENTREVISION><CONTENTREVISION_RENDITION TYPE='RELATION'>" +
                DAMWorld.RenditionXML("Original", Name, strFile) + "</CONTENTREVISION_RENDITION></CONTENTREVISION></DIGITALASSET_CONTENTREVISION></DIGITALASSET>";
            DAMWorld.Ok(Client.CreateDigitalAsset(false, ref strAssetXML));
            // The id exists only in the XML the service sent back through the ref parameter.
            return DAMWorld.Text(strAssetXML, "DIGITALASSET/DIGITALASSETID");
        }

        [Fact]
        public void AdminKeepsAFolderOfAssetsOverSOAP()
        {
            // "S" plus ten hex digits of a GUID, such as "S3f9a1c0b2d", keeps policy, vault and
            // asset names unique per run. Later steps find the vault's root folder and filter
            // assets by this name.
            string strName = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            DAMClient objAdmin = Login("Admin");
            // Everyone 10 gives READ, so everyone may view; the private policy's 0 gives NOACCESS.
            string strPolicyXML = DAMWorld.Policy(strName, 10);
            string strPrivateXML = DAMWorld.Policy(strName + "Private", 0);
            string strResultXML = null;
            bool bAllowed = true;

            // A vault and a folder
            DAMWorld.Ok(objAdmin.CreateSecurityPolicy(ref strPolicyXML));
            // The vault and every folder reference this policy id, so the policy must be created
            // first.
            string strPolicyID = DAMWorld.Text(strPolicyXML, "SECURITYPOLICY/SECURITYPOLICYID");
            string strVaultXML = "<VAULT><NAME>" + strName + "</NAME><VAULTTYPE>USER</VAULTTYPE><MOUNTPOINT>/var/lib/welbeza/SampleTenant/Vaults/" + strName +
                "</MOUNTPOINT><VAULT_SECURITYPOLICY>" + strPolicyID + "</VAULT_SECURITYPOLICY></VAULT>";
            DAMWorld.Ok(objAdmin.CreateVault(ref strVaultXML));
            // Looks up the vault's root folder by its PATH, the vault name, and creates the new
            // folder under it in the same vault with the same policy.
            Func<string, string> NewFolder = FolderName =>
            {
                string strSectionXML = "<SECTION><NAME>" + FolderName + "</NAME><SECTION_SUBSECTION TYPE='RELATION' PARENTID='TRUE'>" +
                    EngineData.Text(EngineData.Find("SECTION", "PATH", strName), "*/SECTION/SECTIONID") + "</SECTION_SUBSECTION><SECTION_VAULT TYPE='RELATION'>" +
                    DAMWorld.Text(strVaultXML, "VAULT/VAULTID") + "</SECTION_VAULT><SECTION_SECURITYPOLICY>" + strPolicyID + "</SECTION_SECURITYPOLICY></SECTION>";
                DAMWorld.Ok(objAdmin.CreateSection(ref strSectionXML));
                return DAMWorld.Text(strSectionXML, "SECTION/SECTIONID");
            };
            string strFolderID = NewFolder("Folder");

            // Two assets, found by a search and put into a collection
            string strFirstID = NewAsset(objAdmin, strName + "-1", strFolderID);
            string strSecondID = NewAsset(objAdmin, strName + "-2", strFolderID);
            // Filters sections to the one folder, then its related assets whose names start with
            // the run name. GETHIERARCHICALDATA with duplicate nodes removed returns the assets
            // under SEARCHOUTPUTXML/DIGITALASSETCOLLECTION.
            DAMWorld.Ok(objAdmin.ExecuteSearch("<SEARCH><TARGETOBJECT>SECTION</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>SECTIONID</EXPRESSION>" +
                "<OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + strFolderID + "</EXPRESSIONVALUE></FILTER></FILTERLIST><RELATIONSHIP NAME='SECTION_DIGITALASSET'><FILTERLIST><FILTER>" +
                "<EXPRESSION>NAME</EXPRESSION><OPERATOR>STARTSWITH</OPERATOR><EXPRESSIONVALUE>" + strName + "</EXPRESSIONVALUE></FILTER></FILTERLIST></RELATIONSHIP></TARGETENTITY></SEARCH>",
                "<SEARCHCONFIGURATION><QUERYTYPE>GETHIERARCHICALDATA</QUERYTYPE><REMOVEDUPLICATENODES>TRUE</REMOVEDUPLICATENODES></SEARCHCONFIGURATION>", ref strResultXML));
            // Each asset is picked out by name, so the order of the results does not matter.
            Assert.Equal(strFirstID, DAMWorld.Text(strResultXML, "SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET[NAME='" + strName + "-1']/DIGITALASSETID"));
            Assert.Equal(strSecondID, DAMWorld.Text(strResultXML, "SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET[NAME='" + strName + "-2']/DIGITALASSETID"));
            string strCollectionXML = "<COLLECTION><NAME>" + strName + "</NAME><MARKEDASDELETED>0</MARKEDASDELETED><SECTION_COLLECTION TYPE='RELATION' PARENTID='TRUE'>" + strFolderID +
                "</SECTION_COLLECTION></COLLECTION>";
            DAMWorld.Ok(objAdmin.CreateCollection(ref strCollectionXML));
            string strCollectionID = DAMWorld.Text(strCollectionXML, "COLLECTION/COLLECTIONID");
            // IDList builds, for example,
            // <DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>id</DIGITALASSETID></DIGITALASSET>…</DIGITALASSETCOLLECTION>,
            // one entry per id.
            DAMWorld.Ok(objAdmin.AddToCollection(ulong.Parse(strCollectionID), DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strFirstID, strSecondID)));
            // Reads the collection with its COLLECTION_DIGITALASSETS relation and expects both
            // assets in it.
            Assert.Equal(2, EngineData.Find("COLLECTION", "COLLECTIONID", strCollectionID, "COLLECTION_DIGITALASSETS").SelectNodes("*/COLLECTION/COLLECTION_DIGITALASSETS/DIGITALASSET").Count);

            // One is locked, moved to the recycle bin and restored
            string strFirstList = DAMWorld.IDList("DIGITALASSETCOLLECTION", "DIGITALASSET", strFirstID);
            // Locking comes before the delete, so the asserts below show that a locked asset can
            // go to the recycle bin and keeps its lock after the restore.
            DAMWorld.Ok(objAdmin.Lock(strFirstList));
            DAMWorld.Ok(objAdmin.MarkDigitalAssetForDelete(strFirstList));
            Assert.Equal("1", EngineData.Text(EngineData.Find("DIGITALASSET", "DIGITALASSETID", strFirstID), "*/DIGITALASSET/MARKEDASDELETED"));
            DAMWorld.Ok(objAdmin.RestoreDigitalAssets(strFirstList));
            // Read afresh after the restore; the document read before the restore would still show
            // MARKEDASDELETED 1.
            XmlDocument objAssetDoc = EngineData.Find("DIGITALASSET", "DIGITALASSETID", strFirstID);
            Assert.Equal("0", EngineData.Text(objAssetDoc, "*/DIGITALASSET/MARKEDASDELETED"));
            Assert.Equal("1", EngineData.Text(objAssetDoc, "*/DIGITALASSET/ISLOCKED"));

            // Access rights on the folder refuse a user without them
            string strLogin = "dam-" + Guid.NewGuid().ToString("N");
            EngineData.Create("<USER><LOGINNAME>" + strLogin + "</LOGINNAME></USER>");
            DAMWorld.Ok(objAdmin.CreateSecurityPolicy(ref strPrivateXML));
            // Puts the private policy, in which everyone has NOACCESS, on the folder at SECTION
            // level with Admin's id as owner.
            DAMWorld.Ok(objAdmin.SetAccessRights(ulong.Parse(strFolderID), objAdmin.ALServiceHeaderValue.UserID.ToString(),
                ulong.Parse(DAMWorld.Text(strPrivateXML, "SECURITYPOLICY/SECURITYPOLICYID")), DAM_SecurityPolicyLevel.SECTION));
            // The new user asks for DW_VIEW_ORIGINAL, the right needing value 10, which NOACCESS
            // does not grant.
            DAMWorld.Ok(Login(strLogin).IsAccessAllowed(ulong.Parse(strFolderID), "DW_VIEW_ORIGINAL", out bAllowed));
            Assert.False(bAllowed);

            // A copy job for the folder reaches the media queue
            string strTargetID = NewFolder("Target");
            // A null SectionPath leaves the target to be given by id; the input lists the source
            // folder to copy.
            DAMWorld.Ok(objAdmin.Copy(ulong.Parse(strTargetID), null, "<INPUTXML><SECTIONCOLLECTION><SECTION><SECTIONID>" + strFolderID + "</SECTIONID></SECTION></SECTIONCOLLECTION></INPUTXML>"));
            // Among Released catalog jobs, the COPY job whose JOBXML names this target folder is
            // the one this call queued.
            XmlNode objCopyJob = EngineData.Find("CATALOGJOB", "STATUS", "Released").SelectSingleNode("*/CATALOGJOB[TYPEOFJOB='COPY'][JOBXML/COPY/TARGETSECTIONID='" + strTargetID + "']");
            Assert.NotNull(objCopyJob);
            // The request stored for that job must carry Admin's session id, the session the copy
            // ran under.
            Assert.Equal(objAdmin.ALServiceHeaderValue.SessionID.ToString(), FolderJobTests.CopyMoveRequest(objCopyJob.SelectSingleNode("CATALOGJOBID").InnerText).SelectSingleNode("REQUEST/INPUTXML/INPUT/SESSIONID").InnerText);

            // The cataloger back end hands out a released catalog job
            ulong ulJobID = 0;
            // The id is made up front and written into the job XML.
            ALCommon.GenerateUniqueID(ref ulJobID);
            // The run name doubles as the cataloger machine, so GetNewCatalogerJobs below can ask
            // for jobs of this run only.
            string strJobXML = "<CATALOGJOB><CATALOGJOBID>" + ulJobID + "</CATALOGJOBID><JOBNAME>" + strName + "</JOBNAME><STATUS>Released</STATUS><TYPEOFJOB>CATALOG</TYPEOFJOB>" +
                "<CATALOGERMACHINEIP>" + strName + "</CATALOGERMACHINEIP></CATALOGJOB>";
            DAMWorld.Ok(objAdmin.CreateCatalogJob(ref strJobXML));
            DAMWorld.Ok(objAdmin.GetNewCatalogerJobs(strName, false, out strResultXML));
            // Jobs come back tagged with a TenantName attribute; the job of this tenant must be
            // the one just created.
            Assert.Equal(strName, DAMWorld.Text(strResultXML, "CATALOGJOBCOLLECTION/CATALOGJOB[@TenantName='" + EngineData.Tenant + "']/JOBNAME"));
        }

        [Fact]
        public void ACallWithoutAValidSessionIsRefused()
        {
            bool bAllowed;
            // Session 1 and user 1 were never issued by a login, so the service answers with a
            // SOAP fault rather than a result.
            SoapException objFault = Assert.Throws<SoapException>(() => new DAMClient(1, 1).IsAccessAllowed(1, "DW_VIEW_ORIGINAL", out bAllowed));

            Assert.Contains("WELBEZA_INVALID_SESSION", objFault.Message);
        }
    }
}
