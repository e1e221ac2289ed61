/*
 * Exposes the asset, folder, collection, job and file-watcher operations of the DAM engine classes
 * as SOAP web methods. Each call reads the caller's context through the inherited SessionID,
 * UserID, Language and TenantName properties, which are filled from the SOAP header bound to the
 * method. It builds a new engine object for that one request and returns the engine's string
 * unchanged, so no state is kept between calls. Where CheckSession appears it is the first
 * statement, so a rejected session throws before any engine object exists. Parameters marked ref
 * or out are written by the engine and serialized back to the caller in the SOAP response.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.WebServices;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALDAMWS.asmx: the digital asset management engine (013) for the header's session, user, tenant and language.
    /// Each method returns what the engine returns: null on success, the error XML otherwise. A session that is not
    /// valid gets a SOAP fault WELBEZA_INVALID_SESSION, except for the methods whose engine signs in to every tenant
    /// itself (GetAllFileWatcherMountPoints, GetTenantwiseXMPFacetConfigXML, GetAllFileFormats, GetNewCatalogerJobs,
    /// GetUnProcessedJobs): the Windows services call them with the system account's header, before any session.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALDAMWSSoap", Namespace = WebServiceNamespace.Value)]
    public class ALDAMWS : ALSessionService
    {
        #region Assets, revisions and renditions
        /// <summary>
        /// Every web method here carries SoapHeader naming ALServiceHeaderValue, the public field
        /// inherited from ALSessionService. A method added without that attribute would leave the
        /// field unset, and the context properties would then dereference null.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateDigitalAsset(bool EnableVersoning, ref string DigitalAssetXML)
        {
            // This call must stay ahead of the engine call. CheckSession throws a SoapException
            // with the client fault code, so an invalid session ends the request here instead of
            // reaching DigitalAsset.
            CheckSession();
            // SessionID is assigned by the object initializer, which runs after the DigitalAsset
            // constructor, so the constructor itself sees only user, language and tenant.
            // EnableVersoning is passed through unchanged.
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.CreateDigitalAsset(EnableVersoning, ref DigitalAssetXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateDigitalAsset(string DigitalAssetXML)
        {
            CheckSession();
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.UpdateDigitalAsset(DigitalAssetXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string Lock(string DigitalAssetIDListXML)
        {
            CheckSession();
            // The ID-list XML is handed straight through; this layer neither parses nor checks it,
            // so malformed XML reaches the engine unchanged.
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.Lock(DigitalAssetIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UnLock(string DigitalAssetIDListXML)
        {
            CheckSession();
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.UnLock(DigitalAssetIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MarkDigitalAssetForDelete(string DigitalAssetIDListXML)
        {
            CheckSession();
            // Marking for delete and restoring use the DigitalAsset engine.
            // MarkForPermanentDelete, further down, is a separate call on the RecycleBin engine.
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.MarkDigitalAssetForDelete(DigitalAssetIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string RestoreDigitalAssets(string DigitalAssetIDListXML)
        {
            CheckSession();
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.RestoreDigitalAssets(DigitalAssetIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MarkDigitalAssetAsExpired(string IDListXML)
        {
            CheckSession();
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.MarkDigitalAssetAsExpired(IDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string LinkAssets(string LinkAssetXML)
        {
            CheckSession();
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.LinkAssets(LinkAssetXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MoveDigitalAsset(UInt64 TargetSectionID, string DigitalAssetIDListXML)
        {
            CheckSession();
            // The web method name differs from the engine's: MoveDigitalAsset forwards to
            // DigitalAsset.Move. The target folder ID comes first and the asset ID list second,
            // the same order MoveSection uses.
            return new DigitalAsset(UserID, Language, TenantName) { SessionID = SessionID }.Move(TargetSectionID, DigitalAssetIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateContentRevision(ref string ContentRevisionXML)
        {
            CheckSession();
            // ContentRevision is built the same way as DigitalAsset, with the session set after
            // construction.
            return new ContentRevision(UserID, Language, TenantName) { SessionID = SessionID }.CreateContentRevision(ref ContentRevisionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateAssetRendition(ref string RenditionXML)
        {
            CheckSession();
            // Only the create call passes RenditionXML by reference, so only it can send the
            // engine's changes back to the caller.
            return new AssetRendition(UserID, Language, TenantName) { SessionID = SessionID }.CreateAssetRendition(ref RenditionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateAssetRendition(string RenditionXML)
        {
            CheckSession();
            return new AssetRendition(UserID, Language, TenantName) { SessionID = SessionID }.UpdateAssetRendition(RenditionXML);
        }

        /// <summary>
        /// AssetRendition.DynamicRendering of a file, with the media processor's conditions AttributeXML.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DynmaicRenderingWithProcessingRules(string FilePath, int TargetHeight, int TargetWidth, int TargetDPI, string TargetFormat, string ActionListXML, bool UseLongest, string AttributeXML, out string RenderedFilePath)
        {
            CheckSession();
            // AttributeXML is not a DynamicRendering argument; it is set as ProcessingConditions
            // in the initializer, before the call runs. The engine's argument order puts
            // UseLongest before ActionListXML, the reverse of this method's signature, so any edit
            // to either list must keep that mapping.
            return new AssetRendition(UserID, Language, TenantName) { SessionID = SessionID, ProcessingConditions = AttributeXML }.DynamicRendering(FilePath, TargetHeight, TargetWidth, TargetDPI, TargetFormat, UseLongest, ActionListXML, out RenderedFilePath);
        }
        #endregion

        #region Collections, cart, recycle bin and search
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateCollection(ref string CollectionXML)
        {
            CheckSession();
            return new Collection(UserID, Language, TenantName) { SessionID = SessionID }.CreateCollection(ref CollectionXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string AddToCollection(UInt64 CollectionID, string DigitalAssetIDListXML)
        {
            CheckSession();
            // CollectionID is a UInt64, so a negative ID cannot be deserialized from the request.
            // The asset IDs arrive as XML and are not checked here.
            return new Collection(UserID, Language, TenantName) { SessionID = SessionID }.AddToCollection(CollectionID, DigitalAssetIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ClearFromCart(string CartContentXML)
        {
            CheckSession();
            return new Cart(UserID, Language, TenantName) { SessionID = SessionID }.ClearFromCart(CartContentXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MarkForPermanentDelete(string IDListXML)
        {
            CheckSession();
            return new RecycleBin(UserID, Language, TenantName) { SessionID = SessionID }.MarkForPermanentDelete(IDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string ExecuteSearch(string SearchInputXML, string SearchConfiguration, ref string SearchOutputXML)
        {
            CheckSession();
            // SearchOutputXML is passed by reference, so a caller may send an initial value and
            // receives whatever the engine leaves in it.
            return new DAMSearch(UserID, Language, TenantName) { SessionID = SessionID }.ExecuteSearch(SearchInputXML, SearchConfiguration, ref SearchOutputXML);
        }
        #endregion

        #region Vaults, folders and access rights
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateVault(ref string VaultXML)
        {
            CheckSession();
            return new Vault(UserID, Language, TenantName) { SessionID = SessionID }.CreateVault(ref VaultXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSection(ref string SectionXML)
        {
            CheckSession();
            // Section and DAMJob are the engines here whose constructors take the session
            // directly, as the first argument ahead of user, language and tenant.
            return new Section(SessionID, UserID, Language, TenantName).CreateSection(ref SectionXML);
        }

        /// <summary>
        /// Section.CreateSectionsOnPath: the folders of SectionPath, made where missing.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSectionsOnPathEx(string SectionPath, out UInt64 SectionID, out bool OnMediaServer)
        {
            CheckSession();
            // this.SessionID is the same inherited header property used elsewhere. SectionID and
            // OnMediaServer are out parameters, so both return to the caller with whatever values
            // the engine assigns. SectionPath is forwarded without being parsed.
            return new Section(this.SessionID, UserID, Language, TenantName).CreateSectionsOnPath(SectionPath, out SectionID, out OnMediaServer);
        }

        /// <summary>
        /// Writes a copy catalog job of InputXML's folders, assets and collections into the folder SectionID (path
        /// SectionPath) and sends its COPY_MOVE request to the media processor's queue.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string Copy(UInt64 SectionID, string SectionPath, string InputXML)
        {
            CheckSession();
            // SectionID and SectionPath both name the target folder. They are forwarded together,
            // with no check here that they refer to the same folder.
            return new Section(this.SessionID, UserID, Language, TenantName).Copy(SectionID, SectionPath, InputXML);
        }

        /// <summary>
        /// Writes a move catalog job of SectionIDListXML's folders (SECTIONCOLLECTION) into the folder TargetSectionID
        /// and sends its COPY_MOVE request to the media processor's queue.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string MoveSection(UInt64 TargetSectionID, string SectionIDListXML)
        {
            CheckSession();
            // Folder moves go through Section, while MoveDigitalAsset goes through DigitalAsset;
            // both take the target ID first and the ID list XML second.
            return new Section(this.SessionID, UserID, Language, TenantName).MoveSection(TargetSectionID, SectionIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string IsAccessAllowed(UInt64 SectionID, string RequestedAccessRight, out bool RequestedAccessRightGranted)
        {
            CheckSession();
            // Two results come back: the returned string reports errors and
            // RequestedAccessRightGranted carries the answer. A caller therefore checks the string
            // before relying on the flag.
            return new Section(this.SessionID, UserID, Language, TenantName).IsAccessAllowed(SectionID, RequestedAccessRight, out RequestedAccessRightGranted);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string SetAccessRights(UInt64 SectionID, string OwnerID, UInt64 SecurityPolicyID, DAM_SecurityPolicyLevel Level)
        {
            CheckSession();
            // Level is the DAM_SecurityPolicyLevel enum, which the XML serializer writes by member
            // name in the SOAP message. OwnerID is a string, while the other IDs are UInt64.
            return new Section(this.SessionID, UserID, Language, TenantName).SetAccessRights(SectionID, OwnerID, SecurityPolicyID, Level);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateSecurityPolicy(ref string SecurityPolicyXML)
        {
            CheckSession();
            return new SecurityPolicy(UserID, Language, TenantName) { SessionID = SessionID }.CreateSecurityPolicy(ref SecurityPolicyXML);
        }
        #endregion

        #region DAM jobs and catalog jobs
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateJob(ref string DAMJobXML)
        {
            CheckSession();
            // CreateJob and UpdateJob each build a new DAMJob, so nothing from a created job is
            // held in memory for a later update.
            return new DAMJob(SessionID, UserID, Language, TenantName).CreateJob(ref DAMJobXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateJob(string DAMJobXML)
        {
            CheckSession();
            return new DAMJob(SessionID, UserID, Language, TenantName).UpdateJob(DAMJobXML);
        }

        /// <summary>
        /// DAMJob.CreateAndProcessJob: stores the job and runs it (zip, FTP or copy, by its DAMJOB_DAMASSETPROCESS) on
        /// a thread of its own; DAMJobXML then holds the stored job.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateAndProcessJob(ref string DAMJobXML)
        {
            CheckSession();
            return new DAMJob(SessionID, UserID, Language, TenantName).CreateAndProcessJob(ref DAMJobXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string CreateCatalogJob(ref string CatalogJobXML)
        {
            CheckSession();
            // Here Cataloger is session-bound, with SessionID set after construction. The three
            // Cataloger calls below build it without any SessionID.
            return new Cataloger(UserID, Language, TenantName) { SessionID = SessionID }.CreateCatalogJob(ref CatalogJobXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateCatalogJob(string CatalogJobXML)
        {
            CheckSession();
            return new Cataloger(UserID, Language, TenantName) { SessionID = SessionID }.UpdateCatalogJob(CatalogJobXML);
        }

        /// <summary>
        /// The Released and In-Progress catalog jobs of every tenant for the cataloger machine.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetNewCatalogerJobs(string CatalogerMachineIP, bool IsPrimaryCataloger, out string CatalogJobXML)
        {
            // There is no CheckSession call and no SessionID on the engine, but the header's
            // UserID, Language and TenantName are still read, so the header must be sent.
            // CatalogerMachineIP and IsPrimaryCataloger reach the engine unchanged.
            return new Cataloger(UserID, Language, TenantName).GetNewCatalogerJobs(CatalogerMachineIP, IsPrimaryCataloger, out CatalogJobXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllFileFormats(out string FileFormatXML)
        {
            // Like GetNewCatalogerJobs, this method skips the session check; its whole result
            // arrives in the out string.
            return new Cataloger(UserID, Language, TenantName).GetAllFileFormats(out FileFormatXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetTenantwiseXMPFacetConfigXML(out string XMPFacetConfigXML)
        {
            return new Cataloger(UserID, Language, TenantName).GetTenantwiseXMPFacetConfigXML(out XMPFacetConfigXML);
        }
        #endregion

        #region File watcher
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetAllFileWatcherMountPoints(out string FileWatcherMountPoints)
        {
            // Both file-watcher reads skip CheckSession and build FileWatcher without a SessionID.
            // The notification methods after them check the session and set it.
            return new FileWatcher(UserID, Language, TenantName).GetAllFileWatcherMountPoints(out FileWatcherMountPoints);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetUnProcessedJobs(string ServiceName, out string FileNotificationCollectionXML)
        {
            return new FileWatcher(UserID, Language, TenantName).GetUnProcessedJobs(ServiceName, out FileNotificationCollectionXML);
        }

        /// <summary>
        /// FileWatcher.CreateFileNotification.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string AddFileNotification(ref string FileNotificationXML)
        {
            CheckSession();
            // FileNotificationXML is passed by reference, so the caller gets back what the engine
            // writes into it.
            return new FileWatcher(UserID, Language, TenantName) { SessionID = SessionID }.CreateFileNotification(ref FileNotificationXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateFileNotification(string FileNotificationXML)
        {
            CheckSession();
            return new FileWatcher(UserID, Language, TenantName) { SessionID = SessionID }.UpdateFileNotification(FileNotificationXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string DeleteFileNotificationJobs(string FileNotificationJobIDListXML)
        {
            CheckSession();
            return new FileWatcher(UserID, Language, TenantName) { SessionID = SessionID }.DeleteFileNotificationJobs(FileNotificationJobIDListXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string AssociateUserWithFileNotification(UInt64 NewUserID, UInt64 NotificationID)
        {
            CheckSession();
            // NewUserID is the user being linked and may differ from the header's UserID, which
            // only sets the context of the FileWatcher instance.
            return new FileWatcher(UserID, Language, TenantName) { SessionID = SessionID }.AssociateUserWithFileNotification(NewUserID, NotificationID);
        }
        #endregion

        #region Preferences and errors
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string UpdateUserDAMPesonalization(string UserDAMPesonalizationXML)
        {
            CheckSession();
            return new UserDAMPesonalization(UserID, Language, TenantName) { SessionID = SessionID }.UpdateUserDAMPesonalization(UserDAMPesonalizationXML);
        }

        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string GetUserCatalogerPreferences(ref string UserCatalogerPreferences)
        {
            CheckSession();
            // UserCatalogerPreferences is passed by reference: the caller's value goes in, and the
            // engine's result comes back in the same parameter.
            return new UserDAMPesonalization(UserID, Language, TenantName) { SessionID = SessionID }.GetUserCatalogerPreferences(ref UserCatalogerPreferences);
        }

        /// <summary>
        /// CommonFunctions.LogError: stores the error; InputErrorXML then holds its ERRORID.
        /// </summary>
        [WebMethod]
        [SoapHeader("ALServiceHeaderValue")]
        public string LogError(ref string InputErrorXML)
        {
            CheckSession();
            // Logging an error also needs a valid session. Without one, CheckSession throws before
            // the error reaches CommonFunctions.
            return new CommonFunctions(UserID, Language, TenantName) { SessionID = SessionID }.LogError(ref InputErrorXML);
        }
        #endregion
    }
}
