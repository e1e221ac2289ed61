/*
 * Reads every tenant's configuration XML to report file-watcher settings, and creates, updates,
 * links, deletes and gathers FILENOTIFICATION entities. Entity changes are built as Operation
 * objects inside an OperationQueue, serialised through the queue's Xml property and passed to
 * OMInterface.Execute; a null result means success and anything else is wrapped through the shared
 * ALEngineError collector into the returned error XML. GetUnProcessedJobs opens a system
 * connection and then, for each tenant, impersonates an admin, searches pending notifications,
 * cancels those with an empty original path, tags the rest with their tenant and signs out. The
 * queue, operation, interface and error-string fields are reassigned inside each call.
 * GetUnProcessedJobs also rewrites the inherited TenantName and UserID, so later calls on the same
 * instance run with whatever it left there.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections.Specialized;
using System.IO;
using Welbeza.Framework;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.InfrastructureEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class provides properties and methods for FileWatcher service.
    /// </summary>
    public class FileWatcher : ALBaseEngine
    {
        #region Private members.
        /// <summary>
        /// The queue, operation and interface fields are rebuilt inside each method before use, so
        /// a value is only meaningful within the call that set it.
        /// </summary>
        OperationQueue QMQueueObj;
        Operation OperObj;
        OMInterface OMIObj;
        /// <summary>
        /// Holds the raw error XML from the most recent OMInterface, helper or infrastructure call;
        /// most methods test this field rather than a local to decide success.
        /// </summary>
        String ErrorXML;
        /// <summary>
        /// Receives the serialised queue and is passed to Execute by ref, so it keeps whatever
        /// Execute leaves in it after the call.
        /// </summary>
        String OperationXML;
        /// <summary>
        /// A single error collector serves the whole instance; each AppendError adds to it, and
        /// every error return reads its ErrorCollectionXML just after the append.
        /// </summary>
        ALEngineError ALEngineErrorObj;
        CommonFunctions CommonFunctionsObj;
        /// <summary>
        /// Replaced with a new SearchHelper for each tenant that GetUnProcessedJobs processes.
        /// </summary>
        SearchHelper SearchObj;
        #endregion

        #region Constructor
        /// <summary>
        /// The method used to create FileWatcher object.
        /// </summary>        
        public FileWatcher(UInt64 UserID, String Language, String TenantName)
            : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            // Built with the constructor's user, language and tenant; GetUnProcessedJobs uses its
            // own local of the same name instead.
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
        }
        #endregion

        /// <summary>
        /// The method used to get the all values of file watcher mount point.
        /// </summary>
        /// <param name="FileWatcherMountPoints">Contains the File Watcher Mount point.</param>
        /// <returns>Returns function run status.</returns>   
        public String GetAllFileWatcherMountPoints(out String FileWatcherMountPoints)
        {
            // Returns null as its status on every path that completes; the gathered XML comes back
            // through the out parameter, and a missing or malformed tenant file escapes as an
            // exception.
            StringBuilder XPath = null;
            StringBuilder CongigurationXMLPath = null;
            XmlDocument ConfigurationXMLDoc = null;
            XmlNode CatalogerNode = null;
            XmlNode FileWatcherCollectionNode = null;
            XmlNode FileWatcherNode = null;
            XmlNode ChildNode = null;
            StringCollection TenantCollection = null;
            XmlNode DAMSettingsNode = null;

            try
            {
                new XmlDocument();
                CongigurationXMLPath = new StringBuilder();
                ConfigurationXMLDoc = new XmlDocument();
                TenantCollection = new StringCollection();
                // The out parameter is set early, so it is assigned before any tenant file is
                // read.
                FileWatcherMountPoints = null;
                XPath = new StringBuilder();

                XPath.AppendFormat("{0}Configuration\\XML\\",ALCommon.GetInstallationDir());
                // The empty collection created above is replaced by the tenant list.
                TenantCollection = CommonFunctions.GetAllTenants();
                // The collection element is created only when tenants exist; with zero tenants the
                // loop does not run and the out value stays null.
                if (TenantCollection.Count > 0)
                {
                    FileWatcherCollectionNode = ConfigurationXMLDoc.CreateElement("FILEWATCHERCOLLECTION");
                }
                
                for (int i = 0; i < TenantCollection.Count; i++)
                {
                    FileWatcherNode = null;
                    // The buffer is cleared so each tenant's path replaces the previous one
                    // instead of being appended to it.
                    CongigurationXMLPath.Remove(0, CongigurationXMLPath.Length);
                    CongigurationXMLPath.AppendFormat("{0}", ALCommon.GetTenantXMLPath(TenantCollection[i]));
                    // Load replaces the document content each time, but FILEWATCHERCOLLECTION was
                    // never attached to the document, so FILEWATCHER elements appended to it for
                    // earlier tenants survive the reload.
                    ConfigurationXMLDoc.Load(CongigurationXMLPath.ToString());
                    // A tenant without a CATALOGER section gets no TENANTNAME, APPLICATION or
                    // cataloger settings here.
                    CatalogerNode = ConfigurationXMLDoc.SelectSingleNode("CONFIGURATION/CATALOGER");
                    if (CatalogerNode != null)
                    {
                        FileWatcherNode = ConfigurationXMLDoc.CreateElement("FILEWATCHER");

                        ChildNode = ConfigurationXMLDoc.CreateElement("TENANTNAME");
                        ChildNode.InnerText = TenantCollection[i];
                        FileWatcherNode.AppendChild(ChildNode);

                        ChildNode = ConfigurationXMLDoc.CreateElement("APPLICATION");
                        ChildNode.InnerText = "CATALOGER";
                        FileWatcherNode.AppendChild(ChildNode);

                        // Every child of CATALOGER is copied under its own element name into the
                        // FILEWATCHER element.
                        foreach (XmlNode XmlNodeObj in CatalogerNode.ChildNodes)
                        {
                            ChildNode = ConfigurationXMLDoc.CreateElement(XmlNodeObj.Name);
                            // Any child with content, whether text or nested elements, counts here
                            // and is copied through InnerXml, which keeps markup and escaped text;
                            // only empty children reach the InnerText branch.
                            if (XmlNodeObj.ChildNodes.Count > 0)
                            {
                                ChildNode.InnerXml = XmlNodeObj.InnerXml;
                            }
                            else
                            {
                                ChildNode.InnerText = XmlNodeObj.InnerText;
                            }
                            FileWatcherNode.AppendChild(ChildNode);
                        }
                        // Guarantees that each tenant with a CATALOGER section reports
                        // ENABLEVERSONING, defaulting to TRUE when the file leaves it out.
                        if (CatalogerNode.SelectSingleNode("ENABLEVERSONING") == null)
                        {
                            ChildNode = ConfigurationXMLDoc.CreateElement("ENABLEVERSONING");
                            ChildNode.InnerText = "TRUE";
                            FileWatcherNode.AppendChild(ChildNode);
                        }

                    }

                    DAMSettingsNode = ConfigurationXMLDoc.SelectSingleNode("CONFIGURATION/DAMSETTINGS");
                    // The string comparison is exact and case-sensitive, so only the text TRUE
                    // enables the network-folder values.
                    if ((DAMSettingsNode != null)
                        && (DAMSettingsNode.SelectSingleNode("SUPPORTNETWORKFOLDER") != null)
                        && (DAMSettingsNode.SelectSingleNode("SUPPORTNETWORKFOLDER").InnerText == "TRUE"))
                    {
                        // A tenant with network-folder support but no CATALOGER still produces a
                        // FILEWATCHER element, containing only the DAM settings.
                        if (FileWatcherNode == null)
                        {
                            FileWatcherNode = ConfigurationXMLDoc.CreateElement("FILEWATCHER");
                        }
                        ChildNode = ConfigurationXMLDoc.CreateElement("SUPPORTNETWORKFOLDER");
                        // Given the condition above, the copied value is always TRUE.
                        ChildNode.InnerText = DAMSettingsNode.SelectSingleNode("SUPPORTNETWORKFOLDER").InnerText;
                        FileWatcherNode.AppendChild(ChildNode);

                        ChildNode = ConfigurationXMLDoc.CreateElement("NETWORKFOLDERPATH");
                        // NETWORKFOLDERPATH is read directly, so it has to exist whenever
                        // SUPPORTNETWORKFOLDER is TRUE.
                        ChildNode.InnerText = DAMSettingsNode.SelectSingleNode("NETWORKFOLDERPATH").InnerText;
                        FileWatcherNode.AppendChild(ChildNode);
                    }

                    // XMP support is added only when one of the two previous sections already
                    // created a FILEWATCHER element for this tenant.
                    if ((FileWatcherNode != null) && (DAMSettingsNode != null) && (DAMSettingsNode.SelectSingleNode("XMPSUPPORTREQUIRED") != null))
                    {
                        ChildNode = ConfigurationXMLDoc.CreateElement("XMPSUPPORTREQUIRED");
                        ChildNode.InnerText = DAMSettingsNode.SelectSingleNode("XMPSUPPORTREQUIRED").InnerText;
                        FileWatcherNode.AppendChild(ChildNode);
                    }
                    
                    // Tenants that contribute nothing are left out of the collection.
                    if (FileWatcherNode != null)
                    {
                        FileWatcherCollectionNode.AppendChild(FileWatcherNode);
                    }

                }
                // For example, two tenants where only one has CATALOGER yield one FILEWATCHER
                // child; tenants that all contribute nothing yield an empty FILEWATCHERCOLLECTION
                // element rather than null.
                if (TenantCollection.Count > 0)
                {
                    FileWatcherMountPoints = FileWatcherCollectionNode.OuterXml;
                }
                else
                {
                    FileWatcherMountPoints = null;
                }
                return null;
            }
            catch (Exception ExceptionObj)
            {
                throw ExceptionObj;
            }
        }

        /// <summary>
        /// The method which used to create file Notification.
        /// </summary>
        /// <param name="FileNotificationXML">Contains Entity XML.</param>
        /// <returns>Returns the function run status.</returns>
        public String CreateFileNotification(ref String FileNotificationXML)
        {
            // The ref parameter is only read here; the queue carries a single ENTITY CREATEDATA
            // operation with the caller's XML as INPUTXML.
            String ErrorXml = null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", FileNotificationXML);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);
                // A non-null result from Execute means failure; that raw error is nested under a
                // file-watcher specific code.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED", this.GetType().ToString(), "CreateFileNotification", null, ErrorXML);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXml;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ExceptionObj)
            {
                // Exceptions are not rethrown but turned into error XML, so callers always get a
                // status string back.
                ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED", this.GetType().ToString(), "CreateFileNotification", ExceptionObj, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXml;
            }
        }

        /// <summary>
        /// The method used to associate the user with file notification.
        /// </summary>
        /// <param name="NewUserID">New user id</param>
        /// <param name="NotificationID">File notification id</param>
        /// <returns>Returns the function run status.</returns>
        public String AssociateUserWithFileNotification(UInt64 NewUserID, UInt64 NotificationID)
        {
            // Builds an ASSEMBLY element from the USER_FILENOTIFICATION relationship type and
            // submits it as a RELATION ASSOCIATEINSTANCE operation.
            XmlNode AssemblyInstanceNode = null;
            UInt64 AssemblyInstanceID = 0;
            XmlDocument XMLDoc = null;
            XmlNode RelationXML = null;
            XmlNode NodeObj = null;
            XmlNode ContainerTypeIDNode = null;
            XmlNode ContainsTypeIDNode = null;
            XmlNode RelationshipTypeIDNode = null;
            XmlNode RelationshipTypeNode = null;
            XmlNode TypeNode = null;
            XmlNode ContainsIDNode = null;
            XmlNode ContainerIDNode = null;
            String ErrorXml = null;
            String RelationshipTypeXML = null;

            try
            {
                // The relationship type is fetched by name; on failure the method reports its own
                // READFAILED code without passing along the underlying error.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("USER_FILENOTIFICATION", out RelationshipTypeXML);
                if (ErrorXML == null)
                {
                    XMLDoc = new XmlDocument();
                    // Malformed relationship XML throws here and ends in the catch block with the
                    // ASSOCIATIONFAILED code.
                    XMLDoc.LoadXml(RelationshipTypeXML);
                    RelationXML = XMLDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    if (RelationXML != null)
                    {
                        NodeObj = XMLDoc.CreateElement("ASSEMBLY");
                        AssemblyInstanceNode = XMLDoc.CreateElement("ASSEMBLYID");
                        // UniqueID.Read fills AssemblyInstanceID through its ref parameter, and
                        // that value becomes ASSEMBLYID.
                        UniqueID.Read(ref AssemblyInstanceID);
                        AssemblyInstanceNode.InnerText = AssemblyInstanceID.ToString();
                        NodeObj.AppendChild(AssemblyInstanceNode);


                        ContainerTypeIDNode = XMLDoc.CreateElement("CONTAINERTYPEID");
                        // The four type lookups from the relationship definition each require
                        // their element; a missing one gives null, and the InnerText access throws
                        // into the catch block.
                        ContainerTypeIDNode.InnerText = RelationXML.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        NodeObj.AppendChild(ContainerTypeIDNode);


                        ContainsTypeIDNode = XMLDoc.CreateElement("CONTAINSTYPEID");
                        ContainsTypeIDNode.InnerText = RelationXML.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        NodeObj.AppendChild(ContainsTypeIDNode);

                        RelationshipTypeIDNode = XMLDoc.CreateElement("RELATIONSHIPTYPEID");
                        RelationshipTypeIDNode.InnerText = RelationXML.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        NodeObj.AppendChild(RelationshipTypeIDNode);

                        RelationshipTypeNode = XMLDoc.CreateElement("RELATIONSHIPTYPE");
                        RelationshipTypeNode.InnerText = RelationXML.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        NodeObj.AppendChild(RelationshipTypeNode);

                        TypeNode = XMLDoc.CreateElement("TYPE");
                        // TYPE is fixed to ENTITY for this association.
                        TypeNode.InnerText = "ENTITY";
                        NodeObj.AppendChild(TypeNode);

                        // The user is the contained side and the notification the container:
                        // NewUserID 42 with NotificationID 7 gives CONTAINSID 42 and CONTAINERID
                        // 7.
                        ContainsIDNode = XMLDoc.CreateElement("CONTAINSID");
                        ContainsIDNode.InnerText = NewUserID.ToString();
                        NodeObj.AppendChild(ContainsIDNode);

                        ContainerIDNode = XMLDoc.CreateElement("CONTAINERID");
                        ContainerIDNode.InnerText = NotificationID.ToString();
                        NodeObj.AppendChild(ContainerIDNode);

                        QMQueueObj = new OperationQueue(false);
                        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                        // NodeObj is never attached to XMLDoc; OuterXml serialises the detached
                        // element on its own.
                        OperObj.AddParameter("INPUTXML", NodeObj.OuterXml);
                        QMQueueObj.AddOperation(OperObj);
                        OperationXML = QMQueueObj.Xml;
                        OMIObj = new OMInterface(UserID, Language, TenantName);
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED", this.GetType().ToString(), "AssociateUserWithFileNotification", null, ErrorXML);
                            ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXml;
                        }
                    }
                    else
                    {
                        // The relationship was read but lacks a RELATIONSHIPTYPE root element.
                        ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONNOTFOUND", this.GetType().ToString(), "AssociateUserWithFileNotification", null, null);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXml;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONRELATIONREADFAILED", this.GetType().ToString(), "AssociateUserWithFileNotification", null, null);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXml;
                }
                // Reached only when the association operation ran and Execute returned null.
                return null;
            }
            catch (Exception ExceptionObj)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_USERFILENOTIFICATIONASSOCIATIONFAILED", this.GetType().ToString(), "AssociateUserWithFileNotification", ExceptionObj, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXml;
            }
        }

        /// <summary>
        /// The method which used to update file Notification.
        /// </summary>
        /// <param name="FileNotificationXML">Contains Entity XML.</param>
        /// <returns>Returns the function run status.</returns>
        public String UpdateFileNotification(String FileNotificationXML)
        {
            // Mirrors CreateFileNotification with an ENTITY UPDATEDATA operation, taking the XML
            // by value.
            String ErrorXml = null;
            try
            {
                QMQueueObj = new OperationQueue(false);
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", FileNotificationXML);
                QMQueueObj.AddOperation(OperObj);
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILENOTIFICATIONUPDATIONFAILED", this.GetType().ToString(), "UpdateFileNotification", null, ErrorXML);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXml;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ExceptionObj)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILENOTIFICATIONCREATIONFAILED", this.GetType().ToString(), "UpdateFileNotification", ExceptionObj, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXml;
            }
        }

        /// <summary>
        /// The method which used to delete file Notification Jobs.
        /// </summary>
        /// <param name="FileNotificationJobIDListXML">Contains Entity XML.</param>
        /// <returns>Returns the function run status.</returns>
        public String DeleteFileNotificationJobs(String FileNotificationJobIDListXML)
        {
            String ErrorXml = null;
            XPathDocument NavDocObj = null;
            XPathNavigator NavigatorObj = null;
            XPathNodeIterator NavigatorIteratorObj = null;
            try
            {
                #region Setup job collection to be deleted

                QMQueueObj = new OperationQueue(false);
                // A null or malformed ID list throws here and is reported through the catch block.
                NavDocObj = new XPathDocument(new StringReader(FileNotificationJobIDListXML));
                NavigatorObj = NavDocObj.CreateNavigator();
                // The path is relative to the document root, so input must have
                // FILENOTIFICATIONCOLLECTION as its root element.
                NavigatorIteratorObj = NavigatorObj.Select("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION/NOTIFICATIONID");

                #endregion

                #region Setup and Execute Batch Delete Operation

                // One ENTITY DELETE operation is queued per NOTIFICATIONID, and a single Execute
                // submits them together; three IDs give three operations and one call, while an
                // empty list still executes an empty queue.
                foreach (XPathNavigator ChildNavigator in NavigatorIteratorObj)
                {
                    OperObj = new Operation("ENTITY", "DELETE");
                    OperObj.AddParameter("ENTITYID", ChildNavigator.Value);
                    OperObj.AddParameter("ENTITYTYPENAME", "FILENOTIFICATION");
                    QMQueueObj.AddOperation(OperObj);
                }
                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // Unlike the other methods, the result is kept in the local ErrorXml, so the
                // ErrorXML field is left untouched here.
                ErrorXml = OMIObj.Execute(ref OperationXML);
                if (ErrorXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILENOTIFICATIONJOBDELETEFAILED", this.GetType().ToString(), "DeleteFileNotificationJobs", null, ErrorXml);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                }
                else
                {
                    // On success the method returns null, whatever errors earlier calls recorded on
                    // the same object.
                    ErrorXml = null;
                }

                #endregion
            }
            catch (Exception ExceptionObj)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILENOTIFICATIONJOBDELETEFAILED", this.GetType().ToString(), "DeleteFileNotificationJobs", ExceptionObj, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
            }
            return ErrorXml;
        }

        /// <summary>
        /// The method to get the unprocessed job that are created by FileWatcher orJobCopy service for FileWatcher service to process.
        /// </summary>
        /// <param name="FileNotificationCollectionXML">Contains Entity collection XML as output</param>
        /// <param name="ServiceName">Contains the name of the service that catered the job</param>
        /// <returns>Returns the function run status.</returns>
        public String GetUnProcessedJobs(String ServiceName, out String FileNotificationCollectionXML)
        {
            // Collects pending notifications across all qualifying tenants into one
            // FILENOTIFICATIONCOLLECTION, cancelling those with an empty ORIGINALPATH on the way.
            String ErrorXml = null;
            XmlDocument FileNotificationCollectionXMLDoc = null;
            XmlDocument FileNotificationOutputXMLDoc = null;
            XmlNode FileNotificationCollectionNode = null;
            XmlNodeList FileNotificationXMLNodeList = null;
            
            InfrastructureEngine.InfrastructureEngineClass InfraEngineObj = null;
            InfrastructureEngine.InfrastructureEngineClass InfraEngineObjImp = null;
            String ISAUserName = null;
            String ISAUserPassword = null;
            String ImpersonationToken = null;

            XmlDocument UserResultsXMLDoc = new XmlDocument();
            UInt64 NewSessionID = 0;
            String UserResults = null;
            StringCollection TenantCollection = null;
            CommonFunctions CommonFunctionsObj = null;

            StringBuilder Log = new StringBuilder(50);
            StringDictionary EntityValuesDictionaryObj = new StringDictionary();
            StringBuilder NotificationIDList = new StringBuilder(30);

            StringBuilder EntityCollectionXML = null;
            String NotificationIDListSeparator = null;
            String NotificationID = null;

            StringBuilder TenantXMLPath = new StringBuilder(50);
            XPathDocument TenantXMLDoc = null;
            XPathNavigator TenantXMLNav = null;
            XPathNavigator MountPointNav = null;
            String MountPointOfArchiveFolder = null;
            String MountPoint = null;
            String NetworkFolderPath = null;

            try
            {
                FileNotificationCollectionXMLDoc = new XmlDocument();
                FileNotificationOutputXMLDoc = new XmlDocument();
                UserResultsXMLDoc = new XmlDocument();
                TenantCollection = new StringCollection();
                EntityValuesDictionaryObj = new StringDictionary();
                Log = new StringBuilder(50);
                NotificationIDList = new StringBuilder(30);
                
                // Assigned at the start so the out parameter has a value on every return path.
                FileNotificationCollectionXML = null;

                // A system-level infrastructure object with zero session and user performs the
                // connection whose ImpersonationToken is reused for every tenant's impersonation.
                InfraEngineObj = new InfrastructureEngine.InfrastructureEngineClass(0, 0, null, null);
                // Both credentials pass through ALCommon.Encrypt before being handed to
                // SystemConnect.
                ISAUserName = ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER");
                ISAUserPassword = ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER");
                ErrorXML = InfraEngineObj.SystemConnect(ISAUserName, ISAUserPassword, ref ImpersonationToken);

                // The output collection belongs to its own document, separate from the per-tenant
                // search document, which is why results are imported rather than moved.
                FileNotificationCollectionNode = FileNotificationOutputXMLDoc.CreateElement("FILENOTIFICATIONCOLLECTION");

                TenantCollection = CommonFunctions.GetAllTenants();
                for (int i = 0; i < TenantCollection.Count; i++)
                {
                    // Reset per tenant so one tenant's paths never leak into the next tenant's
                    // filters.
                    MountPointOfArchiveFolder = null;
                    MountPoint = null;
                    NetworkFolderPath = null;

                    // The inherited TenantName is overwritten here; every object constructed later
                    // in this iteration reads it, and after the loop it keeps the last tenant's
                    // name.
                    base.TenantName = TenantCollection[i];

                    
                    TenantXMLPath.Remove(0, TenantXMLPath.Length);
                    TenantXMLPath.AppendFormat("{0}", ALCommon.GetTenantXMLPath(base.TenantName));
                    TenantXMLDoc = new XPathDocument(TenantXMLPath.ToString());
                    TenantXMLNav = TenantXMLDoc.CreateNavigator();

                    // ToUpper makes the service-name match case-insensitive.
                    switch (ServiceName.ToUpper())
                    {
                        case "DAMJOBCOPY":
                            #region Validate if Archive folder exists for the tenant.
                            // DAMJOBCOPY skips a tenant entirely, with no impersonation or search,
                            // unless EXTERNALCATALOGERMOUNTPOINT exists and is non-empty.
                            MountPointNav = TenantXMLNav.SelectSingleNode("CONFIGURATION/CATALOGER/EXTERNALCATALOGERMOUNTPOINT");
                            if (MountPointNav != null)
                            {
                                MountPointOfArchiveFolder = MountPointNav.Value;
                                if (String.IsNullOrEmpty(MountPointOfArchiveFolder))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                            #endregion
                            break;
                        case "FILEWATCHER":
                            #region Validate if any mount point for the tenant.
                            // FILEWATCHER keeps a tenant if either MOUNTPOINT or NETWORKFOLDERPATH
                            // is non-empty; for example an empty MOUNTPOINT with a set network
                            // path keeps the tenant with only the network prefix filter.
                            MountPointNav = TenantXMLNav.SelectSingleNode("CONFIGURATION/CATALOGER/MOUNTPOINT");
                            if (MountPointNav != null)
                            {
                                MountPoint = MountPointNav.Value;
                            }

                            MountPointNav = TenantXMLNav.SelectSingleNode("CONFIGURATION/DAMSETTINGS/NETWORKFOLDERPATH");
                            if (MountPointNav != null)
                            {
                                NetworkFolderPath = MountPointNav.Value;
                            }
                            if (String.IsNullOrEmpty(MountPoint) && String.IsNullOrEmpty(NetworkFolderPath))
                            {
                                continue;
                            }
                            #endregion
                            break;
                        // Any other service name keeps every tenant and later adds no path-prefix
                        // filter.
                        default:
                            break;
                    }

                    // Impersonates Admin in the current tenant; the new session ID and the user
                    // results XML come back through ref parameters.
                    ErrorXML = InfraEngineObj.ImpersonateUser("Admin", TenantName, ImpersonationToken, ALCommon.GetLocalMachineIPAddress(), "INTERNAL", CommonFunctions.GetCallerIdentity(), ref NewSessionID, ref UserResults);
                    if (ErrorXML == null && UserResults != null)
                    {
                        UserResultsXMLDoc.LoadXml(UserResults);
                        // The inherited UserID becomes the impersonated admin's ID, so the helpers
                        // built below act as that user; USER/USERID must be present in the
                        // results.
                        UserID = Convert.ToUInt64(UserResultsXMLDoc.SelectSingleNode("USER/USERID").InnerText);
                    }
                    else
                    {
                        // A failure for any tenant ends the whole method; the out parameter then
                        // keeps whatever it last held instead of the gathered collection.
                        ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_USERIMPERSONATIONFAILED", this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXml;
                    }

                    // This local shadows the field and is bound to the impersonated user and
                    // current tenant, which LogError below relies on.
                    CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    // The search skips facets and authorisation checks and sorts FILENOTIFICATION
                    // entities by NOTIFICATIONID ascending.
                    SearchObj.SearchAllFacets = false;
                    SearchObj.AuthorizationRequired = false;
                    SearchObj.SortColumnName = "NOTIFICATIONID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.Init("FILENOTIFICATION", "ENTITY");
                    // Status filters for the two pending job states and an empty-path filter are
                    // added alongside the service-specific path-prefix filters.
                    SearchObj.AddFilter("STATUS", "EQUALTO", "New Job", false, "FILENOTIFICATION");
                    SearchObj.AddFilter("STATUS", "EQUALTO", "Job Arrived", false, "FILENOTIFICATION");
                    SearchObj.AddFilter("ORIGINALPATH", "EQUALTO", "", false, "FILENOTIFICATION");

                    if (ServiceName.ToUpper() == "DAMJOBCOPY")
                    {
                        // The trailing backslash makes the prefix end at a folder boundary:
                        // D:\Archive becomes D:\Archive\, so a path under D:\Archive2 does not
                        // match.
                        if (!MountPointOfArchiveFolder.EndsWith("\\"))
                        {
                            MountPointOfArchiveFolder = MountPointOfArchiveFolder + "\\";
                        }
                        SearchObj.AddFilter("ORIGINALPATH", "STARTSWITH", MountPointOfArchiveFolder, false, "FILENOTIFICATION");
                    }
                    else if (ServiceName.ToUpper() == "FILEWATCHER")
                    {
                        if (!String.IsNullOrEmpty(MountPoint))
                        {
                            if (!MountPoint.EndsWith("\\"))
                            {
                                MountPoint = MountPoint + "\\";
                            }
                            SearchObj.AddFilter("ORIGINALPATH", "STARTSWITH", MountPoint, false, "FILENOTIFICATION");
                        }
                        if (!String.IsNullOrEmpty(NetworkFolderPath))
                        {
                            if (!NetworkFolderPath.EndsWith("\\"))
                            {
                                NetworkFolderPath = NetworkFolderPath + "\\";
                            }
                            SearchObj.AddFilter("ORIGINALPATH", "STARTSWITH", NetworkFolderPath, false, "FILENOTIFICATION");
                        }
                    }
                    
                    // Only these five fields are returned; NOTIFICATIONID and JOBNAME are read
                    // below, and ORIGINALPATH decides which notifications are cancelled and which
                    // are returned.
                    SearchObj.AddFields("NOTIFICATIONID", "FILENOTIFICATION");
                    SearchObj.AddFields("STATUS", "FILENOTIFICATION");
                    SearchObj.AddFields("ORIGINALPATH", "FILENOTIFICATION");
                    SearchObj.AddFields("COMPLETIONDATE", "FILENOTIFICATION");
                    SearchObj.AddFields("JOBNAME", "FILENOTIFICATION");

                    FileNotificationCollectionXML = null;
                    // The out parameter doubles as the buffer for each tenant's raw results until
                    // the combined collection is written at the end.
                    ErrorXML = SearchObj.DoSearch(ref FileNotificationCollectionXML);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_FILEWATCHERJOBREADFAILED", this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXml;
                    }

                    // LoadXml discards the previous tenant's results held in this document.
                    FileNotificationCollectionXMLDoc.LoadXml(FileNotificationCollectionXML);
                    // Selects notifications whose ORIGINALPATH is empty; a notification lacking an
                    // ORIGINALPATH element matches neither this selection nor the non-empty one
                    // below.
                    FileNotificationXMLNodeList = FileNotificationCollectionXMLDoc.SelectNodes("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION[ORIGINALPATH='']");
                    NotificationIDList.Remove(0, NotificationIDList.Length);
                    NotificationIDListSeparator = null;

                    foreach (XmlNode FileNotificationXMLNode in FileNotificationXMLNodeList)
                    {
                        NotificationID = FileNotificationXMLNode.SelectSingleNode("NOTIFICATIONID").InnerText;
                        // The separator is null for the first ID and a comma afterwards, so IDs 5,
                        // 9 and 12 build the list 5,9,12.
                        NotificationIDList.Append(NotificationIDListSeparator + NotificationID);
                        if (NotificationIDListSeparator == null)
                        {
                            NotificationIDListSeparator = ",";
                        }

                        // Cleared per notification so the logged entry carries only this
                        // notification's JOBNAME, which must be present.
                        EntityValuesDictionaryObj.Clear();
                        EntityValuesDictionaryObj.Add("JOBNAME", FileNotificationXMLNode.SelectSingleNode("JOBNAME").InnerText);

                        Log.Remove(0, Log.Length);
                        Log.Append("The service was stopped before the job could be processed. Please catalog the job again.");
                        // Records an error against each affected notification before the whole set
                        // is cancelled below.
                        CommonFunctionsObj.LogError("DAMENGINE_FILEWATCHER_SERVICE_STOPPED_BEFORE_JOB_COULD_BE_PROCESSED", NotificationID, "FileWatcher", Log.ToString(), null, EntityValuesDictionaryObj, ErrorType.Error, "FILENOTIFICATION_JOBERROR");
                    }

                    // With IDs 5,9,12 this builds one BATCHUPDATE whose filter is NOTIFICATIONID
                    // IN (5,9,12) and whose new STATUS is Cancelled.
                    if (NotificationIDList.Length > 0)
                    {
                        EntityCollectionXML = new StringBuilder(50);
                        EntityCollectionXML.Append("<ENTITYCOLLECTION>");
                        EntityCollectionXML.Append("<FILENOTIFICATION>");
                        EntityCollectionXML.Append("<FILTERLIST>");
                        EntityCollectionXML.Append("<FILTER>");
                        EntityCollectionXML.Append("<EXPRESSION>NOTIFICATIONID</EXPRESSION>");
                        EntityCollectionXML.Append("<OPERATOR>IN</OPERATOR>");
                        // The IDs are inserted as raw text taken from the search results.
                        EntityCollectionXML.Append("<EXPRESSIONVALUE>(" + NotificationIDList + ")</EXPRESSIONVALUE>");
                        EntityCollectionXML.Append("<ISCASESENSITIVE>false</ISCASESENSITIVE>");
                        EntityCollectionXML.Append("</FILTER>");
                        EntityCollectionXML.Append("</FILTERLIST>");
                        EntityCollectionXML.Append("<STATUS>Cancelled</STATUS>");
                        EntityCollectionXML.Append("</FILENOTIFICATION>");
                        EntityCollectionXML.Append("</ENTITYCOLLECTION>");
                        OMIObj = new OMInterface(UserID, Language, TenantName);

                        // Both this queue and this operation take a true argument, unlike the
                        // queues in the other methods.
                        QMQueueObj = new OperationQueue(true);
                        OperObj = new Operation("ENTITY", "BATCHUPDATE", true);
                        OperObj.AddParameter("INPUTXML", EntityCollectionXML.ToString());
                        QMQueueObj.AddOperation(OperObj);
                        OperationXML = QMQueueObj.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_MARKJOBASCANCELLEDFAILED", this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                            ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXml;
                        }
                    }

                    // The remaining notifications, those with a non-empty ORIGINALPATH, are tagged
                    // with the current tenant so the caller can tell which tenant each job belongs
                    // to.
                    FileNotificationXMLNodeList = FileNotificationCollectionXMLDoc.SelectNodes("FILENOTIFICATIONCOLLECTION/FILENOTIFICATION[ORIGINALPATH!='']");
                    foreach (XmlNode FileNotificationXMLNode in FileNotificationXMLNodeList)
                    {
                        ((XmlElement)FileNotificationXMLNode).SetAttribute("TenantName", base.TenantName);
                    }

                    // Only the matched nodes are appended. The attribute set above changes those
                    // nodes inside the same document, so the tagged copies are what get appended.
                    if (FileNotificationXMLNodeList.Count > 0)
                    {
                        foreach (XmlNode FileNotificationXMLNode in FileNotificationXMLNodeList)
                        {
                            // ImportNode makes a deep copy owned by the output document; appending
                            // a node from the search document directly would throw, since a node
                            // cannot move between documents.
                            FileNotificationCollectionNode.AppendChild(FileNotificationOutputXMLDoc.ImportNode(FileNotificationXMLNode, true));
                        }
                    }

                    // Signs out the impersonated session using an infrastructure object bound to
                    // that session and user; a failure ends the method.
                    InfraEngineObjImp = new InfrastructureEngine.InfrastructureEngineClass(NewSessionID, UserID, Language, TenantName);
                    ErrorXML = InfraEngineObjImp.SignOut(NewSessionID);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_SIGNOUTFAILED", this.GetType().ToString(), "GetUnProcessedJobs", null, ErrorXML);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXml;
                    }
                }
                // For example, tenant A with two path-bearing notifications and tenant B with one
                // give three FILENOTIFICATION children, each with a TenantName attribute; no
                // qualifying tenants give an empty collection.
                FileNotificationCollectionXML = FileNotificationCollectionNode.OuterXml;
                return null;
            }
            catch (Exception ExceptionObj)
            {
                // On an exception the out parameter is cleared so no partial tenant results reach
                // the caller.
                FileNotificationCollectionXML = null;
                ALEngineErrorObj.AppendError("DAMENGINE_FILEWATCHER_EXCEPTION_OCCURED_WHILE_READING_UNPROCESSEDJOBS", this.GetType().ToString(), "GetUnProcessedJobs", ExceptionObj, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
            }
            return ErrorXml;
        }
    }
}
