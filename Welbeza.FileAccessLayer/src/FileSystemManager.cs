using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Transactions;
using System.Xml;
using System.Xml.XPath;
using Welbeza.DataAccessLayer;
using static Welbeza.FileTransferDelegate;
using Welbeza.IOProxy;

namespace Welbeza.FileAccessLayer
{
    /// <summary>
    /// As an IEnlistmentNotification, System.Transactions calls Prepare, Commit, Rollback and
    /// InDoubt when an instance is enlisted. One instance holds one TransactionID, the local and
    /// remote store interfaces and the tenant's file-system settings. The commit, rollback and
    /// recovery paths act only on log rows that carry that id and ISXMLOPERATION 0.
    /// </summary>
    public class FileSystemManager : IEnlistmentNotification
    {
        private readonly Guid Gid = Guid.NewGuid();


        #region Variables
        /// <summary>
        /// Callback FileCopyThread invokes after each background copy: true with the destination
        /// path on success, or false with a serialized OMError. When it is left null, the outcome
        /// of background copies is not reported anywhere.
        /// </summary>
        private OnFileTransfer m_delFileTransfer;
        /// <summary>
        /// Data manager passed in by the caller, used for every row read and write on the file,
        /// binder, association, folder, schema and alert tables, and also for reading the durable
        /// log. When the caller built it on its own open connection, these row changes belong to
        /// the caller's transaction.
        /// </summary>
        private DataManager FILEDMObj;
        /// <summary>
        /// Data manager for inserting durable-log rows and updating their status. The constructor
        /// builds it with the tenant name only, so it works on a connection of its own where each
        /// statement commits by itself. The log rows therefore stay even when the caller's
        /// transaction is undone. LogDataManager can replace it.
        /// </summary>
        private DataManager LOGDMObj;
        /// <summary>
        /// Ties together every log row and shadow subfolder this instance writes. The constructor
        /// draws it from UniqueID, and TranscationId can overwrite it, so that another
        /// transaction's log can be committed, rolled back or recovered.
        /// </summary>
        private ulong TransactionID;
        /// <summary>
        /// Root of the local store, read from the tenant XML. GetFolderPath allocates under it when
        /// no other mount point is given, and the SYSYTEM_MOUNT_POINT and SHADOW_FOLDER fallbacks
        /// are built from it.
        /// </summary>
        private string MountPoint;
        /// <summary>
        /// One-shot mount point for the next GetFolderPath call. It is filled from a file's
        /// MountPoint attribute, or else from UserMountPointForFileSystem, and GetFolderPath sets
        /// it back to null once it has used it.
        /// </summary>
        private string UserProvidedMountPoint;
        /// <summary>
        /// Store type from the tenant XML; WINDOWS when neither spelling of the element is present.
        /// </summary>
        private string FileSystemType;
        /// <summary>
        /// Number of files allowed per allocated ALFS_FOLDER folder. Zero, the value used when the
        /// tenant XML has none, turns allocation off: GetFolderPath then returns no path and
        /// callers fall back to a SYSYTEM_MOUNT_POINT folder.
        /// </summary>
        private ulong MaxFileCount;
        private ulong UserID;
        /// <summary>
        /// Root under which RetriveFileSystem creates one numbered folder for each FILESYSTEM
        /// element it hands out copies for.
        /// </summary>
        private string OutBox;
        /// <summary>
        /// Tenant whose XML configures this instance; also passed to the media-server store, to
        /// FileTransferInfrastructure and into logging contexts.
        /// </summary>
        private string m_TenantName = null;
        private bool m_CopyFiles;
        private bool m_MoveFiles;
        private string m_UserMountPointForFileSystem = null;
        /// <summary>
        /// Store interface built from the tenant's ASSEMBLYNAME, with UseMediaServer false. Being
        /// readonly, it is assigned only through the out parameter of InitializeConfigInfo, which
        /// the constructor calls.
        /// </summary>
        private readonly FileSystemInterface LocalFileSystemInterfaceObj;
        /// <summary>
        /// Store interface for the media server, with UseMediaServer true. It is always created,
        /// but its instance is null when the tenant XML has no MEDIASERVER node. It is a single
        /// shared object whose MediaServerUrl every GetFileSystemInterface call can retarget, so
        /// the URL in force is whichever one was set last.
        /// </summary>
        private readonly FileSystemInterface RemoteFileSystemInterfaceObj;
        /// <summary>
        /// MEDIASERVERURL from the tenant XML; used whenever a file node or log row names no URL of
        /// its own.
        /// </summary>
        private readonly string DefaultMediaServerUrl;
        /// <summary>
        /// Folder name placed beside a file's store folder to hold the copies kept until commit,
        /// with one subfolder per TransactionID; see GetShadowFolderPath.
        /// </summary>
        private readonly string SHADOW_FOLDER = "SHADOW_FOLDER";
        /// <summary>
        /// Folder name appended to the installation directory, or to MountPoint, when no counted
        /// folder is allocated. It also serves as the shadow root for media-server files that have
        /// no store folder.
        /// </summary>
        private readonly string SYSYTEM_MOUNT_POINT = "SYSYTEM_MOUNT_POINT";
        #endregion
        #region Constructor

        /// <summary>
        /// Write-only: sets the callback that reports background copies started by
        /// RetriveFileSystem.
        /// </summary>
        public OnFileTransfer FileTransfer
        {
            set
            {
                m_delFileTransfer = value;
            }
        }

        /// <summary>
        /// Mount point for files whose node has no MountPoint attribute. It is copied into the
        /// one-shot UserProvidedMountPoint before each folder allocation, so, unlike the attribute,
        /// it stays in force for every later file.
        /// </summary>
        public string UserMountPointForFileSystem
        {
            get
            {
                return m_UserMountPointForFileSystem;
            }
            set
            {
                m_UserMountPointForFileSystem = value;
            }
        }

        /// <summary>
        /// When set, a FILE node that has a FILEID but no Operation attribute is treated as COPY by
        /// GetFileOperation, unless MoveFiles is also set. ProcessFileSystem refuses to run with
        /// both set.
        /// </summary>
        public bool CopyFiles
        {
            get
            {
                return m_CopyFiles;
            }
            set
            {
                m_CopyFiles = value;
            }
        }

        /// <summary>
        /// When set, a FILE node that has a FILEID but no Operation attribute is treated as MOVE,
        /// and this wins over CopyFiles in GetFileOperation.
        /// </summary>
        public bool MoveFiles
        {
            get
            {
                return m_MoveFiles;
            }
            set
            {
                m_MoveFiles = value;
            }
        }

        /// <summary>
        /// Exposes TransactionID. Setting it changes which log rows ReadDurableLog returns, which
        /// shadow subfolder GetShadowFolderPath uses, and the id stamped on every error and new log
        /// row.
        /// </summary>
        public ulong TranscationId
        {
            get
            {
                return TransactionID;
            }
            set
            {
                TransactionID = value;
            }
        }

        /// <summary>
        /// Replaces the data manager used for log inserts and status updates, for example to put
        /// them on a particular connection.
        /// </summary>
        public DataManager LogDataManager
        {
            get
            {
                return LOGDMObj;
            }
            set
            {
                LOGDMObj = value;
            }
        }

        /// <summary>
        /// User written as CREATEDBY or MODIFIEDBY, put into logging contexts and passed to the
        /// media-server store's constructor.
        /// </summary>
        public ulong UserId
        {
            get
            {
                return UserID;
            }
        }

        /// <summary>
        /// Draws a fresh TransactionID, gives the log its own tenant data manager and loads the
        /// tenant's store settings and store assemblies. Any failure of the tenant XML, the
        /// registry value or an assembly load ends in an exception from InitializeConfigInfo, so no
        /// instance is created. DMObj is kept as is and used by almost every method, so a null one
        /// fails at first use.
        /// </summary>
        public FileSystemManager(ulong UserID, string TenantName, bool EnlistInTransaction, DataManager DMObj)
        {
            FILEDMObj = DMObj;
            m_TenantName = TenantName;
            LOGDMObj = new DataManager(TenantName);
            // UniqueID.Read fills the id through its ref argument; the same source numbers files,
            // folders, binders and associations further down.
            UniqueID.Read(ref TransactionID);
            this.UserID = UserID;
            Transaction Tx = Transaction.Current;

            // Open Resource and read Local file system config information
            InitializeConfigInfo(out LocalFileSystemInterfaceObj, out RemoteFileSystemInterfaceObj, out DefaultMediaServerUrl);

        }
        #endregion
        #region IEnlistmentNotification Members

        // Function called by the System.Transactions API to notify the Commit during distributed transaction
        public void Commit(Enlistment enlistment)
        {
            // Called by System.Transactions when the transaction commits. It reads every log row
            // of this TransactionID and lets CommitOperations discard the parked copies. OMError
            // results from the read and the commit are not inspected, so enlistment.Done runs
            // whenever no exception escapes.
            string DurableLogXML = null;
            XmlDocument xmlDoc_DurableLogXML = null;
            XmlNodeList xmlNodeList_Logs = null;
            try
            {
                xmlDoc_DurableLogXML = new XmlDocument();
                // DurableLogXML stays null when nothing was read, and then there is nothing to
                // commit.
                ReadDurableLog(TransactionID, ref DurableLogXML);
                if (DurableLogXML != null)
                {
                    xmlDoc_DurableLogXML.LoadXml(DurableLogXML);
                    // Each LOG element is one ALFS_DURABLELOG row with the OPERATION,
                    // ONMEDIASERVER, MEDIASERVERURL, LOGID and PARAMETERINFO/PARAMETERS/PARAM
                    // children that the loops below read.
                    xmlNodeList_Logs = xmlDoc_DurableLogXML.SelectNodes("//LOG");
                    CommitOperations(xmlNodeList_Logs);
                }
                enlistment.Done();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Performs the commit for callers not using System.Transactions, returning the first
        /// OMError from the log read or from CommitOperations instead of signalling an enlistment.
        /// Set TranscationId first to commit a transaction other than this instance's own.
        /// </summary>
        public OMError CommitFileSystemOperations()
        {
            OMError ErrorObj = null;
            string DurableLogXML = null;
            XmlDocument xmlDoc_DurableLogXML = null;
            XmlNodeList xmlNodeList_Logs = null;
            try
            {
                xmlDoc_DurableLogXML = new XmlDocument();
                // An error from the read skips the commit and is returned as it is.
                ErrorObj = ReadDurableLog(TransactionID, ref DurableLogXML);
                if (DurableLogXML != null && ErrorObj == null)
                {
                    xmlDoc_DurableLogXML.LoadXml(DurableLogXML);
                    xmlNodeList_Logs = xmlDoc_DurableLogXML.SelectNodes("//LOG");
                    ErrorObj = CommitOperations(xmlNodeList_Logs);
                }
                return ErrorObj;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Performs the rollback for callers not using System.Transactions: reads this
        /// TransactionID's log rows and returns the first OMError from the read or from
        /// RollBackOperations.
        /// </summary>
        public OMError RollbackFileSystemOperations()
        {
            OMError ErrorObj = null;
            string DurableLogXML = null;
            XmlDocument xmlDoc_DurableLogXML = null;
            XmlNodeList xmlNodeList_Logs = null;
            try
            {
                xmlDoc_DurableLogXML = new XmlDocument();
                ErrorObj = ReadDurableLog(TransactionID, ref DurableLogXML);
                if (DurableLogXML != null && ErrorObj == null)
                {
                    xmlDoc_DurableLogXML.LoadXml(DurableLogXML);
                    xmlNodeList_Logs = xmlDoc_DurableLogXML.SelectNodes("//LOG");
                    if (xmlNodeList_Logs != null)
                    {
                        ErrorObj = RollBackOperations(xmlNodeList_Logs);
                    }
                }
                return ErrorObj;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Recovery entry point: brings every logged step of this TransactionID to a consistent end
        /// and records strInfo as MOREINFO in each row it marks. Set TranscationId first so that it
        /// aims at the transaction being recovered rather than at this instance's fresh id.
        /// </summary>
        public OMError HandleInDoubtTransactions(string strInfo)
        {
            OMError ErrorObj = null;
            string DurableLogXML = null;
            XmlDocument xmlDoc_DurableLogXML = null;
            XmlNodeList xmlNodeList_Logs = null;
            try
            {
                xmlDoc_DurableLogXML = new XmlDocument();
                ErrorObj = ReadDurableLog(TransactionID, ref DurableLogXML);
                if (DurableLogXML != null && ErrorObj == null)
                {
                    xmlDoc_DurableLogXML.LoadXml(DurableLogXML);
                    xmlNodeList_Logs = xmlDoc_DurableLogXML.SelectNodes("//LOG");
                    ErrorObj = ExecuteInDoubtTransactions(xmlNodeList_Logs, strInfo);
                }
                return ErrorObj;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Acknowledges the in-doubt notification without touching files or log rows;
        /// HandleInDoubtTransactions is the method that repairs such a transaction.
        /// </summary>
        public void InDoubt(Enlistment enlistment)
        {
            enlistment.Done();
        }

        /// <summary>
        /// Votes prepared without any check. The processing methods already made the file changes
        /// and wrote their PREPARED log rows, and Commit or Rollback works from those rows
        /// afterwards.
        /// </summary>
        public void Prepare(PreparingEnlistment preparingEnlistment)
        {
            preparingEnlistment.Prepared();
        }

        /// <summary>
        /// Called by System.Transactions when the transaction aborts: reads this TransactionID's
        /// log rows and lets RollBackOperations restore the files. As in Commit, OMError results
        /// are dropped, and Done runs unless an exception escapes.
        /// </summary>
        public void Rollback(Enlistment enlistment)
        {
            string DurableLogXML = null;
            XmlDocument xmlDoc_DurableLogXML = null;
            XmlNodeList xmlNodeList_Logs = null;
            try
            {
                xmlDoc_DurableLogXML = new XmlDocument();
                ReadDurableLog(TransactionID, ref DurableLogXML);
                if (DurableLogXML != null)
                {
                    xmlDoc_DurableLogXML.LoadXml(DurableLogXML);
                    xmlNodeList_Logs = xmlDoc_DurableLogXML.SelectNodes("//LOG");
                    RollBackOperations(xmlNodeList_Logs);
                }
                enlistment.Done();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
        #region Transacton Methods

        /// <summary>
        /// Closes the connection of the log data manager, which that manager opens at its first
        /// statement. The file data manager belongs to the caller and is not closed here.
        /// </summary>
        public void  CloseDatabaseConnection()
                {
            try
            {
                if (LOGDMObj != null)
                {
                    LOGDMObj.DataProvider.Close();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads all ALFS_DURABLELOG rows with this TRANSACTIONID and ISXMLOPERATION 0, each
        /// wrapped in a LOG element, through the file data manager. As everywhere in this class,
        /// earlier clauses are linked with And and the last one is given Or before the read call.
        /// The parameter carries the field's value under the same name.
        /// </summary>
        private OMError ReadDurableLog(ulong TransactionID, ref string DurableLogXML)
        {
            OMError ErrorObj = null;
            try
            {
                // Every row FormDurableLogXML writes has ISXMLOPERATION 0, so this filter keeps
                // this class's own rows and leaves out rows with any other value.
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("TRANSACTIONID", OMFieldDataType.IntegerType, OMOperator.Equalto, TransactionID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("ISXMLOPERATION", OMFieldDataType.IntegerType, OMOperator.Equalto, "0", OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadAllRecordEx("LOG", "ALFS_DURABLELOG", null, ref DurableLogXML)) == null)
                        {
                            return ErrorObj;
                        }
                    }
                }
                return ErrorObj;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Undoes each logged step from its two recorded paths, in the order the rows arrive, marks
        /// each handled row ROLLEDBACK and then removes the shadow folders it emptied. A branch
        /// that returns an error stops everything: later rows stay unprocessed and no folder is
        /// removed. Exceptions are rethrown.
        /// </summary>
        private OMError RollBackOperations(XmlNodeList LogNodes)
        {
            OMError ErrorObj = null;
            string strOperation = null;
            StringCollection Parameters = null;
            XmlNodeList xmlNodeList_MediaServerFilePaths = null;
            bool needFolderDeletion = false;
            string strMediaServer = null;
            string MediaServerUrl = null;
            bool UseLocalFileSystem = false;
            bool UseMediaServerFileSystem = false;
            IFileSystem RollbackRemoteFileSystemInstance = null;
            FileSystemInterface RollbackRemoteFileSystemInterfaceObj = null;
            IFileSystem LocalFileSystemInstance = null;
            FileSystemInterface RollbackLocalFileSystemInterfaceObj = null;

            // use  to store the wrking copies of Local  & Remote  file system
            StringCollection LocalFolderPaths = new StringCollection();
            StringCollection RemoteFilePaths = new StringCollection();
            string strFolderPath = null;

            try
            {
                Parameters = new StringCollection();
                // Parameters is reused for every row and cleared first, so each operation starts
                // with an empty argument list.
                foreach (XmlNode Log in LogNodes)
                {
                    needFolderDeletion = false;
                    Parameters.Clear();
                    // OPERATION holds the name passed to FormDurableLogXML (CreateFile, CopyFile,
                    // MoveFile, UpdateFile, DeleteFile or CreateFolder); it is compared
                    // upper-cased below. ONMEDIASERVER is TRUE or FALSE.
                    strOperation = Log.SelectSingleNode("OPERATION").InnerText;
                    strMediaServer = Log.SelectSingleNode("ONMEDIASERVER").InnerText;
                    MediaServerUrl = Log.SelectSingleNode("MEDIASERVERURL").InnerText;

                    // Decide whether the File System interface should be opened to point the shared file system location or media server location 

                    if (strMediaServer.ToUpper() == "FALSE")
                    {
                        // The first local row fixes LocalFileSystemInstance, the instance used for
                        // the folder clean-up after the loop.
                        if (LocalFileSystemInstance == null)
                        {
                            RollbackLocalFileSystemInterfaceObj = LocalFileSystemInterfaceObj;
                            LocalFileSystemInstance = RollbackLocalFileSystemInterfaceObj.IFileSystemInstance;
                        }
                        UseLocalFileSystem = true;
                    }
                    else if (strMediaServer.ToUpper() == "TRUE")
                    {
                        // The first remote row sets the shared remote interface to its own
                        // MEDIASERVERURL, or to DefaultMediaServerUrl when that is empty, and
                        // keeps its instance for the clean-up. Because the instance is shared, the
                        // GetFileSystemInterface calls in the cases below retarget it again for
                        // each row.
                        if (RollbackRemoteFileSystemInstance == null)
                        {
                            if (string.IsNullOrEmpty(MediaServerUrl))
                            {
                                RemoteFileSystemInterfaceObj.MediaServerUrl = DefaultMediaServerUrl;
                            }
                            else
                            {
                                RemoteFileSystemInterfaceObj.MediaServerUrl = MediaServerUrl;
                            }
                            RollbackRemoteFileSystemInterfaceObj = RemoteFileSystemInterfaceObj;
                            RollbackRemoteFileSystemInstance = RollbackRemoteFileSystemInterfaceObj.IFileSystemInstance;
                        }
                        UseMediaServerFileSystem = true;
                    }
                    switch (strOperation.ToUpper())
                    {
                        // Undoes a create or copy by deleting PARAM[1], the stored FilePath\FileID
                        // that CreateFile wrote; PARAM[0], the caller's source, stays. The
                        // delete's result is not looked at. No folder is queued, since the stored
                        // file lives in a counted folder, not in a shadow folder.
                        case "CREATEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                            PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance);
                            needFolderDeletion = true;
                            break;

                        // Moves the file from PARAM[1], where the move put it, back to PARAM[0].
                        // On "already exists", PARAM[0] is taken to be back in place, so a
                        // remaining copy at PARAM[1] is deleted. On "file not found" with PARAM[1]
                        // still present, the file is copied back and PARAM[1] deleted. Any other
                        // failure, or a missing PARAM[1], is returned.
                        case "MOVEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                            ErrorObj = PerformOperation("MoveFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance);
                            if (ErrorObj != null)
                            {
                                // The failure kind is recognised only by text inside the
                                // serialized OMError, so these branches depend on the exact
                                // English .NET exception message that the store passes on.
                                if (ErrorObj.Serialize().Contains("System.IO.IOException: Cannot create a file when that file already exists."))
                                {
                                    IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(Log).IFileSystemInstance;
                                    if (tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                                    {
                                        Parameters.Clear();
                                        Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                        PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance);
                                    }
                                    else
                                    {
                                        return ErrorObj;
                                    }
                                }
                                else if (ErrorObj.Serialize().Contains("System.IO.FileNotFoundException: Could not find file"))
                                {
                                    IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(Log).IFileSystemInstance;
                                    if (tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                                    {
                                        if ((ErrorObj = tmpFilsSystemInstance.CopyFile(xmlNodeList_MediaServerFilePaths[1].InnerText, xmlNodeList_MediaServerFilePaths[0].InnerText)) == null)
                                        {
                                            if ((ErrorObj = tmpFilsSystemInstance.DeleteFile(xmlNodeList_MediaServerFilePaths[1].InnerText)) != null)
                                            {
                                                return ErrorObj;
                                            }
                                        }
                                        else
                                        {
                                            return ErrorObj;
                                        }
                                    }
                                    else
                                    {
                                        return ErrorObj;
                                    }
                                }
                                else
                                {
                                    return ErrorObj;
                                }
                            }

                            needFolderDeletion = true;
                            break;
                        // PARAM[0] is the shadow copy of the content before the update and
                        // PARAM[1] the stored file. The old content is copied back over the stored
                        // file, the shadow copy is deleted, and the shadow folder is queued for
                        // removal.
                        case "UPDATEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                            PerformOperation("CopyFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance);

                            Parameters.Clear();
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                            if ((ErrorObj = PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance)) != null)
                            {
                                return ErrorObj;
                            }
                            needFolderDeletion = true;
                            strFolderPath = xmlNodeList_MediaServerFilePaths[0].InnerText;
                            // Cuts the path at its last backslash to get the folder, e.g.
                            // X:\Store\SHADOW_FOLDER\7\9001 gives X:\Store\SHADOW_FOLDER\7. A path
                            // with no backslash makes Substring throw ArgumentOutOfRangeException.
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            // Folders are queued in a local or a remote list so that each store
                            // removes only its own; the Contains checks keep each folder once,
                            // even when many rows share it.
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFilePaths.Contains(strFolderPath))
                                {
                                    RemoteFilePaths.Add(strFolderPath);
                                }
                            }
                            break;
                        // Undoes a delete: the parked copy PARAM[1] in the shadow folder is moved
                        // back to the stored path PARAM[0], with the same message-based fallbacks
                        // as MOVEFILE. The shadow folder is then queued for removal.
                        case "DELETEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                            if ((ErrorObj = PerformOperation("MoveFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance)) != null)
                            {
                                if (ErrorObj.Serialize().Contains("System.IO.IOException: Cannot create a file when that file already exists."))
                                {
                                    IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(Log).IFileSystemInstance;
                                    if (tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                                    {
                                        Parameters.Clear();
                                        Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                        PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance);
                                    }
                                    else
                                    {
                                        return ErrorObj;
                                    }
                                }
                                else if (ErrorObj.Serialize().Contains("System.IO.FileNotFoundException: Could not find file"))
                                {
                                    IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(Log).IFileSystemInstance;
                                    if (tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                                    {
                                        if ((ErrorObj = tmpFilsSystemInstance.CopyFile(xmlNodeList_MediaServerFilePaths[1].InnerText, xmlNodeList_MediaServerFilePaths[0].InnerText)) == null)
                                        {
                                            if ((ErrorObj = tmpFilsSystemInstance.DeleteFile(xmlNodeList_MediaServerFilePaths[1].InnerText)) != null)
                                            {
                                                return ErrorObj;
                                            }
                                        }
                                        else
                                        {
                                            return ErrorObj;
                                        }
                                    }
                                    else
                                    {
                                        return ErrorObj;
                                    }
                                }
                                else
                                {
                                    return ErrorObj;
                                }
                            }
                            needFolderDeletion = true;
                            // The folder queued is the one of PARAM[1], i.e.
                            // SHADOW_FOLDER\TransactionID.
                            strFolderPath = xmlNodeList_MediaServerFilePaths[1].InnerText;
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFilePaths.Contains(strFolderPath))
                                {
                                    RemoteFilePaths.Add(strFolderPath);
                                }
                            }
                            break;
                        // Other operations, such as CopyFile and CreateFolder rows, are neither
                        // undone nor marked.
                        default:
                            break;
                    }

                    // needFolderDeletion, set by each handled case, gates only the ROLLEDBACK
                    // status update; the folder lists are filled inside the cases.
                    if (needFolderDeletion)
                    {
                        // The status is written on the log data manager, so it holds even when the
                        // surrounding database work is undone.
                        if ((ErrorObj = UpdateDurableLogStatus(Log.SelectSingleNode("LOGID").InnerText, "ROLLEDBACK", string.Empty)) != null)
                        {
                            return ErrorObj;
                        }
                    }
                }

                // Queued folders are removed only after every row has been processed. A failure is
                // written to the directory log with the LOGIDs of all rows and does not change the
                // null result.
                if (UseLocalFileSystem)
                {
                    // Delete empty folders from outbox
                    foreach (string strFolderPathToBeDeleted in LocalFolderPaths)
                    {
                        ErrorObj = LocalFileSystemInstance.DeleteFolder(strFolderPathToBeDeleted);
                        if (ErrorObj != null)
                        {
                            Context ContextInfoObj = PopulateContextObjectForLogging("Welbeza.FileAccessLayer.FileSystemManager.RollBackOperations()", ErrorObj, LogNodes);
                            SASMOMDirectory.WriteLog(strFolderPathToBeDeleted, ContextInfoObj);
                        }
                    }
                }

                if (UseMediaServerFileSystem)
                {
                    // Uses the instance kept from the first remote row; being the shared instance,
                    // it points at whichever URL the last call set.
                    foreach (string strFolderPathToBeDeleted in RemoteFilePaths)
                    {
                        ErrorObj = RollbackRemoteFileSystemInstance.DeleteFolder(strFolderPathToBeDeleted);
                        if (ErrorObj != null)
                        {
                            Context ContextInfoObj = PopulateContextObjectForLogging("Welbeza.FileAccessLayer.FileSystemManager.RollBackOperations()", ErrorObj, LogNodes);
                            SASMOMDirectory.WriteLog(strFolderPathToBeDeleted, ContextInfoObj);
                        }
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the logging Context: an ADDITIONALINFO document with the thread id,
        /// TransactionID, API name, every row's LOGID joined with commas (rows 11, 12 and 13 give
        /// 11, 12, 13) and, when given, the serialized error. The Context itself carries UserID and
        /// the tenant name.
        /// </summary>
        private Context PopulateContextObjectForLogging(string MethodName, OMError ErrObj, XmlNodeList LogNodes)
        {
            StringBuilder AdditionalInfoXML = new StringBuilder(100);
            StringBuilder LogId = new StringBuilder(50);
            AdditionalInfoXML.AppendFormat(@"<ADDITIONALINFO>
                                                    <THREADID>{0}</THREADID>
                                                    <TRANSACTIONID>{1}</TRANSACTIONID>
                                                    <APINAME>{2}</APINAME>", Thread.CurrentThread.ManagedThreadId.ToString(), TransactionID, MethodName);
            foreach (XmlNode LogNode in LogNodes)
            {
                // The first id goes in bare, and each later one is prefixed with a comma and a
                // space.
                if (LogId.Length == 0)
                {
                    LogId.Append(LogNode.SelectSingleNode("LOGID").InnerText);
                }
                else
                {
                    LogId.Append(", " + LogNode.SelectSingleNode("LOGID").InnerText);
                }
            }
            AdditionalInfoXML.Append("<LOGID>" + LogId.ToString() + "</LOGID>");
            if (ErrObj != null)
            {
                // The serialized error is appended as it is inside ERRORDETAILS.
                AdditionalInfoXML.Append("<ERRORDETAILS>" + ErrObj.Serialize() + "</ERRORDETAILS>");
            }
            AdditionalInfoXML.Append("</ADDITIONALINFO>");
            return new Context(UserID, 0, m_TenantName, string.Empty, AdditionalInfoXML.ToString());
        }


        /// <summary>
        /// Lowers by one the NOOFFILES of the ALFS_FOLDER row for the folder that holds FilePath,
        /// and marks the folder AVAILABLE again when it drops below MaxFileCount. A folder with no
        /// ALFS_FOLDER row, such as a SYSYTEM_MOUNT_POINT folder, is left alone and null is
        /// returned.
        /// </summary>
        private OMError DecrementFolderCount(string FilePath)
        {
            OMError ErrorObj = null;
            string FolderPath = null;
            string strFolderDetail = null;
            XmlDocument xmlDoc_Folder = null;
            ulong NoOfFiles = 0;
            StringBuilder UpdateFolderQuery = null;

            try
            {
                xmlDoc_Folder = new XmlDocument();
                UpdateFolderQuery = new StringBuilder();
                // The folder is the text before the last backslash, e.g. X:\Store\42\9001 gives
                // X:\Store\42, which is the PATH stored in ALFS_FOLDER.
                FolderPath = FilePath.Substring(0, FilePath.LastIndexOf('\\'));
                // Takes the static Lock, which every instance in the process shares and which
                // GetFolderPath also holds, so that reading a count and rewriting it cannot
                // interleave with another allocation in this process. Other processes are not
                // covered. The finally releases it.
                Monitor.Enter(Lock);
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("PATH", OMFieldDataType.StringType, OMOperator.Equalto, FolderPath, OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("FOLDER", "ALFS_FOLDER", null, ref strFolderDetail)) == null)
                    {
                        if (strFolderDetail != null)
                        {
                            xmlDoc_Folder.LoadXml(strFolderDetail);
                            NoOfFiles = Convert.ToUInt64(xmlDoc_Folder.SelectSingleNode("//NOOFFILES").InnerText);
                            // A count that is already zero is not changed.
                            if (NoOfFiles > 0)
                            {
                                NoOfFiles--;
                                // With MaxFileCount 100, a FULL folder at 100 drops to 99 and is
                                // set AVAILABLE again. With MaxFileCount 0, the condition is never
                                // true and only the count changes.
                                if (NoOfFiles < MaxFileCount)
                                {
                                    // The folder path is embedded as a quoted SQL literal with its
                                    // quotes doubled by ReplaceSingleQuote.
                                    UpdateFolderQuery.AppendFormat(@"Update ALFS_FOLDER set NOOFFILES = {0}, STATUS = 'AVAILABLE' where PATH = '{1}'", NoOfFiles, ReplaceSingleQuote(FolderPath));
                                }
                                else
                                {
                                    UpdateFolderQuery.AppendFormat(@"Update ALFS_FOLDER set NOOFFILES = {0} where PATH = '{1}'", NoOfFiles, ReplaceSingleQuote(FolderPath));
                                }
                                if ((ErrorObj = FILEDMObj.DataProvider.Execute(UpdateFolderQuery.ToString())) != null)
                                {
                                    // A failed update is returned with TransactionID stamped on
                                    // it.
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Monitor.Exit(Lock);
            }
        }

        /// <summary>
        /// Makes the logged steps final. Delete and update rows remove the parked shadow copy;
        /// create, move and copy rows need no file work; and each handled row is marked COMMITED.
        /// The emptied shadow folders are removed afterwards. As in rollback, a returned error
        /// stops the loop before later rows and before any folder clean-up.
        /// </summary>
        private OMError CommitOperations(XmlNodeList LogNodes)
        {
            OMError ErrorObj = null;
            string strOperation = null;
            StringCollection Parameters = null;
            XmlNodeList xmlNodeList_MediaServerFilePaths = null;
            bool needFolderDeletion = false;
            string strMediaServer = null;
            string MediaServerUrl = null;
            bool UseLocalFileSystem = false;
            bool UseMediaServerFileSystem = false;
            IFileSystem RollbackRemoteFileSystemInstance = null;
            FileSystemInterface RollbackRemoteFileSystemInterfaceObj = null;
            IFileSystem LocalFileSystemInstance = null;
            FileSystemInterface RollbackLocalFileSystemInterfaceObj = null;

            // use  to store the wrking copies of Local  & Remote  file system
            StringCollection LocalFolderPaths = new StringCollection();
            StringCollection RemoteFolderPaths = new StringCollection();
            string strFolderPath = null;

            try
            {
                Parameters = new StringCollection();
                foreach (XmlNode Log in LogNodes)
                {
                    needFolderDeletion = false;
                    Parameters.Clear();
                    strOperation = Log.SelectSingleNode("OPERATION").InnerText;
                    strMediaServer = Log.SelectSingleNode("ONMEDIASERVER").InnerText;
                    MediaServerUrl = Log.SelectSingleNode("MEDIASERVERURL").InnerText;
                    // Same store bookkeeping as in RollBackOperations: the first local and the
                    // first remote row fix the instances used for the final folder removal.
                    if (strMediaServer.ToUpper() == "FALSE")
                    {
                        if (LocalFileSystemInstance == null)
                        {
                            RollbackLocalFileSystemInterfaceObj = LocalFileSystemInterfaceObj;
                            LocalFileSystemInstance = RollbackLocalFileSystemInterfaceObj.IFileSystemInstance;
                        }
                        UseLocalFileSystem = true;
                    }
                    else if (strMediaServer.ToUpper() == "TRUE")
                    {
                        if (RollbackRemoteFileSystemInstance == null)
                        {
                            if (string.IsNullOrEmpty(MediaServerUrl))
                            {
                                RemoteFileSystemInterfaceObj.MediaServerUrl = DefaultMediaServerUrl;
                            }
                            else
                            {
                                RemoteFileSystemInterfaceObj.MediaServerUrl = MediaServerUrl;
                            }
                            RollbackRemoteFileSystemInterfaceObj = RemoteFileSystemInterfaceObj;
                            RollbackRemoteFileSystemInstance = RollbackRemoteFileSystemInterfaceObj.IFileSystemInstance;
                        }
                        UseMediaServerFileSystem = true;
                    }


                    switch (strOperation.ToUpper())
                    {
                        // Makes a delete final by removing the parked copy PARAM[1] from the
                        // shadow folder, and queues that folder. A failure is returned before the
                        // row is marked.
                        case "DELETEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                            if ((ErrorObj = PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance)) != null)
                            {
                                return ErrorObj;
                            }

                            needFolderDeletion = true;
                            strFolderPath = xmlNodeList_MediaServerFilePaths[1].InnerText;
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFolderPaths.Contains(strFolderPath))
                                {
                                    RemoteFolderPaths.Add(strFolderPath);
                                }
                            }
                            break;
                        // Removes the shadow copy of the old content, PARAM[0]; the updated file
                        // at PARAM[1] stays.
                        case "UPDATEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                            if ((ErrorObj = PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(Log).IFileSystemInstance)) != null)
                            {
                                return ErrorObj;
                            }

                            needFolderDeletion = true;
                            strFolderPath = xmlNodeList_MediaServerFilePaths[0].InnerText;
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFolderPaths.Contains(strFolderPath))
                                {
                                    RemoteFolderPaths.Add(strFolderPath);
                                }
                            }
                            break;
                        // Created, moved and copied files are already where they belong, so these
                        // rows are only marked.
                        case "CREATEFILE":
                        case "MOVEFILE":
                            needFolderDeletion = true;
                            break;
                        case "COPYFILE":
                            needFolderDeletion = true;
                            break;
                        // CreateFolder rows and any other operation stay unmarked.
                        default:
                            break;
                    }

                    if (needFolderDeletion)
                    {
                        // The status text is COMMITED, spelled this way in every status this class
                        // writes.
                        if ((ErrorObj = UpdateDurableLogStatus(Log.SelectSingleNode("LOGID").InnerText, "COMMITED", string.Empty)) != null)
                        {
                            return ErrorObj;
                        }
                    }
                }

                // Each queued shadow folder is removed through its own store. A failure is logged
                // with all LOGIDs and does not change the null result.
                if (UseLocalFileSystem)
                {
                    // Delete empty folders from outbox
                    foreach (string strFolderPathToBeDeleted in LocalFolderPaths)
                    {
                        ErrorObj = LocalFileSystemInstance.DeleteFolder(strFolderPathToBeDeleted);
                        if (ErrorObj != null)
                        {
                            Context ContextInfoObj = PopulateContextObjectForLogging("Welbeza.FileAccessLayer.FileSystemManager.CommitOperations()", ErrorObj, LogNodes);
                            SASMOMDirectory.WriteLog(strFolderPathToBeDeleted, ContextInfoObj);
                        }
                    }
                }

                if (UseMediaServerFileSystem)
                {
                    foreach (string strFolderPathToBeDeleted in RemoteFolderPaths)
                    {
                        ErrorObj = RollbackRemoteFileSystemInstance.DeleteFolder(strFolderPathToBeDeleted);
                        if (ErrorObj != null)
                        {
                            Context ContextInfoObj = PopulateContextObjectForLogging("Welbeza.FileAccessLayer.FileSystemManager.CommitOperations()", ErrorObj, LogNodes);
                            SASMOMDirectory.WriteLog(strFolderPathToBeDeleted, ContextInfoObj);
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Repairs each logged step by checking which of its two paths exists, without knowing
        /// whether the transaction ended, and writes the end state it settles on together with
        /// strInfo. DELETEFILE is rolled back; CREATEFILE, UPDATEFILE and COPYFILE count as
        /// committed; and MOVEFILE ends as COPIED, with a copy at both paths. The first returned
        /// error stops everything.
        /// </summary>
        private OMError ExecuteInDoubtTransactions(XmlNodeList LogNodes, string strInfo)
        {
            OMError ErrorObj = null;
            string strOperation = null;
            StringCollection Parameters = null;
            XmlNodeList xmlNodeList_MediaServerFilePaths = null;
            bool needFolderDeletion = false;
            string strMediaServer = null;
            string MediaServerUrl = null;
            bool UseLocalFileSystem = false;
            bool UseMediaServerFileSystem = false;
            IFileSystem RollbackRemoteFileSystemInstance = null;
            FileSystemInterface RollbackRemoteFileSystemInterfaceObj = null;
            IFileSystem LocalFileSystemInstance = null;
            FileSystemInterface RollbackLocalFileSystemInterfaceObj = null;

            // use to store the wrking copies of Local  & Remote  file system
            StringCollection LocalFolderPaths = new StringCollection();
            StringCollection RemoteFolderPaths = new StringCollection();
            string strFolderPath = null;
            string strStatus = string.Empty;
            IFileSystem tmpFilsSystemInstance;
            try
            {
                Parameters = new StringCollection();

                foreach (XmlNode Log in LogNodes)
                {
                    // The store used for the existence checks and repairs is chosen from the row's
                    // own ONMEDIASERVER and MEDIASERVERURL elements.
                    tmpFilsSystemInstance = GetFileSystemInterface(Log).IFileSystemInstance;

                    needFolderDeletion = false;
                    Parameters.Clear();
                    strOperation = Log.SelectSingleNode("OPERATION").InnerText;
                    strMediaServer = Log.SelectSingleNode("ONMEDIASERVER").InnerText;
                    MediaServerUrl = Log.SelectSingleNode("MEDIASERVERURL").InnerText;

                    // Decide whether the File System interface should be opened on local host or remote media server 
                    if (strMediaServer.ToUpper() == "FALSE")
                    {
                        if (LocalFileSystemInstance == null)
                        {
                            RollbackLocalFileSystemInterfaceObj = LocalFileSystemInterfaceObj;
                            LocalFileSystemInstance = RollbackLocalFileSystemInterfaceObj.IFileSystemInstance;
                        }
                        UseLocalFileSystem = true;
                    }
                    else if (strMediaServer.ToUpper() == "TRUE")
                    {
                        if (RollbackRemoteFileSystemInstance == null)
                        {
                            if (string.IsNullOrEmpty(MediaServerUrl))
                            {
                                RemoteFileSystemInterfaceObj.MediaServerUrl = DefaultMediaServerUrl;
                            }
                            else
                            {
                                RemoteFileSystemInterfaceObj.MediaServerUrl = MediaServerUrl;
                            }
                            RollbackRemoteFileSystemInterfaceObj = RemoteFileSystemInterfaceObj;
                            RollbackRemoteFileSystemInstance = RollbackRemoteFileSystemInterfaceObj.IFileSystemInstance;
                        }
                        UseMediaServerFileSystem = true;
                    }


                    switch (strOperation.ToUpper())
                    {
                        // If the stored path PARAM[0] is gone but the parked copy PARAM[1] exists,
                        // the file is moved back. If both exist, or neither, nothing moves. Either
                        // way the row becomes ROLLEDBACK and the shadow folder is queued.
                        case "DELETEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            strStatus = "ROLLEDBACK";
                            if (!tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[0].InnerText) && tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                            {
                                Parameters.Clear();
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                                if ((ErrorObj = PerformOperation("MoveFile", Parameters, tmpFilsSystemInstance)) != null)
                                {
                                    return ErrorObj;
                                }
                            }
                            needFolderDeletion = true;
                            strFolderPath = xmlNodeList_MediaServerFilePaths[1].InnerText;
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFolderPaths.Contains(strFolderPath))
                                {
                                    RemoteFolderPaths.Add(strFolderPath);
                                }
                            }
                            break;
                        // The new content stays and the shadow copy is left in place; the row is
                        // only marked COMMITED and no folder is queued.
                        case "UPDATEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            strStatus = "COMMITED";
                            needFolderDeletion = true;
                            break;
                        // If the stored copy PARAM[1] is missing but the source PARAM[0] still
                        // exists, CreateFile is run again through the store. The row becomes
                        // COMMITED.
                        case "CREATEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            strStatus = "COMMITED";
                            if (!tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText) && tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[0].InnerText))
                            {
                                Parameters.Clear();
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                if ((ErrorObj = PerformOperation("CreateFile", Parameters, tmpFilsSystemInstance)) != null)
                                {
                                    return ErrorObj;
                                }
                            }
                            needFolderDeletion = true;
                            break;
                        // Whichever path is missing is filled by copying from the other, so both
                        // end up present. For example, a move that never ran gets its destination
                        // copied from the source, and one that finished gets its source copied
                        // back. The row becomes COPIED, and the folder of PARAM[0] is queued.
                        case "MOVEFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            strStatus = "COPIED";
                            if (!tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText) && tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[0].InnerText))
                            {
                                Parameters.Clear();
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                if ((ErrorObj = PerformOperation("CopyFile", Parameters, tmpFilsSystemInstance)) != null)
                                {
                                    return ErrorObj;
                                }
                            }
                            else if (!tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[0].InnerText) && tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                            {
                                Parameters.Clear();
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                                if ((ErrorObj = PerformOperation("CopyFile", Parameters, tmpFilsSystemInstance)) != null)
                                {
                                    return ErrorObj;
                                }
                            }
                            needFolderDeletion = true;
                            strFolderPath = xmlNodeList_MediaServerFilePaths[0].InnerText;
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFolderPaths.Contains(strFolderPath))
                                {
                                    RemoteFolderPaths.Add(strFolderPath);
                                }
                            }

                            break;
                        // Same repair as MOVEFILE, filling whichever path is missing from the
                        // other, but the row becomes COMMITED.
                        case "COPYFILE":
                            xmlNodeList_MediaServerFilePaths = Log.SelectNodes("PARAMETERINFO/PARAMETERS/PARAM");
                            strStatus = "COMMITED";
                            if (!tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText) && tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[0].InnerText))
                            {
                                Parameters.Clear();
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                if ((ErrorObj = PerformOperation("CopyFile", Parameters, tmpFilsSystemInstance)) != null)
                                {
                                    return ErrorObj;
                                }
                            }
                            else if (!tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[0].InnerText) && tmpFilsSystemInstance.IsFileExists(xmlNodeList_MediaServerFilePaths[1].InnerText))
                            {
                                Parameters.Clear();
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[1].InnerText);
                                Parameters.Add(xmlNodeList_MediaServerFilePaths[0].InnerText);
                                if ((ErrorObj = PerformOperation("CopyFile", Parameters, tmpFilsSystemInstance)) != null)
                                {
                                    return ErrorObj;
                                }
                            }
                            needFolderDeletion = true;
                            // The folder queued is the one of PARAM[0], the source side.
                            strFolderPath = xmlNodeList_MediaServerFilePaths[0].InnerText;
                            strFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\"));
                            if (strMediaServer.ToUpper() == "FALSE")
                            {
                                if (!LocalFolderPaths.Contains(strFolderPath))
                                {
                                    LocalFolderPaths.Add(strFolderPath);
                                }
                            }
                            else if (strMediaServer.ToUpper() == "TRUE")
                            {
                                if (!RemoteFolderPaths.Contains(strFolderPath))
                                {
                                    RemoteFolderPaths.Add(strFolderPath);
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // strStatus carries the value set by the case that just ran; rows of other
                    // operations skip the update because needFolderDeletion stays false.
                    if (needFolderDeletion)
                    {
                        if ((ErrorObj = UpdateDurableLogStatus(Log.SelectSingleNode("LOGID").InnerText, strStatus, strInfo)) != null)
                        {
                            return ErrorObj;
                        }
                    }
                }

                // Folder removal failures are only logged, as in the commit and rollback loops.
                if (UseLocalFileSystem)
                {
                    // Delete empty folders from outbox
                    foreach (string strFolderPathToBeDeleted in LocalFolderPaths)
                    {
                        ErrorObj = LocalFileSystemInstance.DeleteFolder(strFolderPathToBeDeleted);
                        if (ErrorObj != null)
                        {
                            Context ContextInfoObj = PopulateContextObjectForLogging("Welbeza.FileAccessLayer.FileSystemManager.ExecuteInDoubtTransactions()", ErrorObj, LogNodes);
                            SASMOMDirectory.WriteLog(strFolderPathToBeDeleted, ContextInfoObj);
                        }
                    }
                }

                if (UseMediaServerFileSystem)
                {
                    foreach (string strFolderPathToBeDeleted in RemoteFolderPaths)
                    {
                        ErrorObj = RollbackRemoteFileSystemInstance.DeleteFolder(strFolderPathToBeDeleted);
                        if (ErrorObj != null)
                        {
                            Context ContextInfoObj = PopulateContextObjectForLogging("Welbeza.FileAccessLayer.FileSystemManager.ExecuteInDoubtTransactions()", ErrorObj, LogNodes);
                            SASMOMDirectory.WriteLog(strFolderPathToBeDeleted, ContextInfoObj);
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region File System methods

        /// <summary>
        /// Calls the named method on the store's runtime type by reflection, with the collected
        /// strings as arguments. Operation therefore has to name a method whose parameters fit:
        /// DeleteFile and CreateFolder take one path, while MoveFile, CopyFile and CreateFile take
        /// a source and a destination. The result is cast to OMError and, when not null, stamped
        /// with TransactionID. An exception inside the called method arrives wrapped in
        /// TargetInvocationException and is rethrown.
        /// </summary>
        private OMError PerformOperation(string Operation, StringCollection Parameters, IFileSystem IFileSystemObj)
        {
            OMError ErrorObj = null;
            string[] Params = new string[Parameters.Count];
            try
            {
                // StringCollection is copied into a string array because InvokeMember takes its
                // arguments as an object array.
                for (int i = 0; i < Parameters.Count; i++)
                {
                    Params[i] = Parameters[i];
                }
                if ((ErrorObj = (OMError)IFileSystemObj.GetType().InvokeMember(Operation, BindingFlags.InvokeMethod, null, IFileSystemObj, Params)) != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Entry point for writing an object's files. AssetNode is a FILESYSTEM element whose
        /// BINDER children are handled before its FILE children, and the first error stops the
        /// work. ObjectID, ObjectType and ObjectTypeID name the owner and its type, and are used
        /// for schema lookups and for the rows written. Steps already done stay on disk and in the
        /// log, for commit or rollback to settle. Exceptions come back as an InvalidData OMError.
        /// </summary>
        public OMError ProcessFileSystem(ulong ObjectID, string ObjectType, ulong ObjectTypeID, string AssetNode)
        {
            OMError ErrorObj = null;
            XmlDocument xmlDoc_Asset = null;
            XmlNodeList xmlNodeList_Binders = null;
            XmlNodeList xmlNodeList_Files = null;
            OMError tmpErrorObj = null;

            try
            {

                // CopyFiles and MoveFiles both change how FILE nodes without an Operation
                // attribute are read, so the two together are refused before any work starts.
                if (CopyFiles && MoveFiles)
                {
                    ErrorObj = new OMError(OMErrorCodes.InvalidData, "Both COPYFILES and MOVEFILES cannot be set to true.", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                xmlDoc_Asset = new XmlDocument();
                xmlDoc_Asset.LoadXml(AssetNode);
                // The XPath is relative to the document, so the root element has to be FILESYSTEM,
                // with BINDER and FILE as its direct children.
                xmlNodeList_Binders = xmlDoc_Asset.SelectNodes("FILESYSTEM/BINDER");
                xmlNodeList_Files = xmlDoc_Asset.SelectNodes("FILESYSTEM/FILE");
                if ((tmpErrorObj = ProcessBinders(ObjectID, ObjectType, ObjectTypeID, xmlNodeList_Binders)) != null)
                {
                    tmpErrorObj.TransactionId = TransactionID.ToString();
                    return tmpErrorObj;
                }

                if ((tmpErrorObj = ProcessFiles(ObjectID, ObjectType, ObjectTypeID, xmlNodeList_Files)) != null)
                {
                    tmpErrorObj.TransactionId = TransactionID.ToString();
                    return tmpErrorObj;
                }
                return null;
            }
            catch (Exception Ex)
            {
                ErrorObj = new OMError(OMErrorCodes.InvalidData, @"Exception Thrown in ProcessFileSystem API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                ErrorObj.TransactionId = TransactionID.ToString();
                return ErrorObj;
            }
        }

        /// <summary>
        /// Copies stored files out to the outbox, so that callers get them at a path of their own,
        /// and rewrites the request to point at those copies. FileSystemXML is both input and
        /// output: on success it becomes the same document with each handled file's PATH set to its
        /// outbox copy. Files and binders whose field is in AvoidFileTransferFieldList are not
        /// copied. Files whose field is in ASyncronousFieldList are copied on background threads.
        /// </summary>
        public OMError RetriveFileSystem(StringCollection ASyncronousFieldList, StringCollection AvoidFileTransferFieldList, ref string FileSystemXML)
        {
            XmlDocument xmlDoc_FileCollXML = null;
            ulong FolderID = 0;
            StringBuilder sbFolderPath = null;
            StringBuilder sbTempPath = null;
            ulong FileId = 0;
            XmlNode xmlNode_Path = null;
            string strSourcePath = null;
            XmlNode xmlNode_AssetID = null;
            StringBuilder sbURLFolderPath = null;
            string AssetID = null;
            XmlNode xmlNode_Temp = null;
            XmlNodeList xmlNodeList_Files = null;
            XmlNodeList xmlNodeList_FileIDCollection = null;
            XmlNodeList xmlNodeList_FileIDs = null;
            XmlNodeList xmlNodeList_Binders = null;
            XmlNodeList xmlNodeList_BinderFiles = null;
            string FileName = null;
            string FieldName = null;
            XmlAttribute xmlAttrib_ObjectID = null;
            ulong ObjectID = 0;
            StringBuilder sbFileToBeCopied = null;
            ulong SchemaID = 0;
            ulong BinderID = 0;
            ulong SequenceOrder = 0;
            bool IsUpdated = false;
            XmlNode xmlNode_Parent = null;
            OMError ErrorObj = null;
            FileSystemInterface FileSystemInterfaceObj = null;

            try
            {
                sbURLFolderPath = new StringBuilder();
                sbFolderPath = new StringBuilder();
                sbFileToBeCopied = new StringBuilder();
                sbTempPath = new StringBuilder();

                /*
                * Step1:  Load FileSystem to the XMLDocument
                */
                xmlDoc_FileCollXML = new XmlDocument();
                // The document is edited in place and written back to FileSystemXML at the end; an
                // early error return leaves the caller's string unchanged.
                xmlDoc_FileCollXML.LoadXml(FileSystemXML);

                /*
                * Step2:  Get reference node for File & Binders
                */
                xmlNodeList_FileIDCollection = xmlDoc_FileCollXML.SelectNodes("//FILESYSTEM");

                // Every FILESYSTEM element anywhere in the document gets its own folder
                // OutBox\FolderID, with a fresh FolderID. For example, OutBox D:\Out and id 501
                // give D:\Out\501.
                foreach (XmlNode FileCollNode in xmlNodeList_FileIDCollection)
                {
                    xmlAttrib_ObjectID = null;

                    UniqueID.Read(ref FolderID);
                    sbFolderPath.Remove(0, sbFolderPath.Length);
                    sbFolderPath.AppendFormat("{0}\\{1}", OutBox, FolderID);

                    /*
                    * Step3:  Get ObjectID 
                    */
                    xmlNodeList_BinderFiles = FileCollNode.SelectNodes("FILE");
                    xmlNodeList_Binders = FileCollNode.SelectNodes("BINDER");

                    // The owner comes from an ObjectID attribute or an OBJECTID child. ObjectID is
                    // not reset between FILESYSTEM elements, so one that has neither keeps the
                    // value from the element before it.
                    xmlAttrib_ObjectID = (XmlAttribute)FileCollNode.Attributes.GetNamedItem("ObjectID");
                    if (xmlAttrib_ObjectID != null)
                    {
                        ObjectID = Convert.ToUInt64(xmlAttrib_ObjectID.InnerText);
                    }
                    else if (FileCollNode.SelectSingleNode("OBJECTID") != null)
                    {
                        ObjectID = Convert.ToUInt64(FileCollNode.SelectSingleNode("OBJECTID").InnerText);
                    }

                    /*
                    * Step4:  Retrive FILE files
                    */
                    foreach (XmlNode FileNode in xmlNodeList_BinderFiles)
                    {
                        // if the <FILEID> tag has been provided in the input the same file is used,
                        // otherwise the <SCHEMAID> & <OBJECTID> are used to look the file up

                        FileSystemInterfaceObj = GetFileSystemInterface(FileNode);
                        IsUpdated = false;

                        sbFileToBeCopied.Remove(0, sbFileToBeCopied.Length);
                        sbURLFolderPath.Remove(0, sbURLFolderPath.Length);
                        sbTempPath.Remove(0, sbTempPath.Length);

                        // A FILE's own OBJECTID replaces the current ObjectID, and the new value
                        // also applies to the FILE and BINDER nodes that follow.
                        xmlNode_Temp = FileNode.SelectSingleNode("OBJECTID");
                        if (xmlNode_Temp != null)
                        {
                            ObjectID = Convert.ToUInt64(xmlNode_Temp.InnerText);
                        }

                        FileName = FileNode.SelectSingleNode("NAME").InnerText;
                        AssetID = null;

                        if ((xmlNode_AssetID = FileNode.SelectSingleNode("SCHEMAID")) != null)
                        {
                            AssetID = xmlNode_AssetID.InnerText;
                        }

                        FieldName = FileNode.SelectSingleNode("FIELDNAME").InnerText;

                        // A file is skipped, with its node left as it was, when its SCHEMAID, or
                        // its FIELDNAME if it has no SCHEMAID, is in AvoidFileTransferFieldList.
                        if (!string.IsNullOrEmpty(AssetID))
                        {
                            if (AvoidFileTransferFieldList.Contains(AssetID))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (AvoidFileTransferFieldList.Contains(FieldName))
                            {
                                continue;
                            }
                        }

                        // With an owner, the stored file is found by NAME, SCHEMAID and ObjectID
                        // through GetFileInfo, and a PATH element is added when the node lacks
                        // one.
                        if (ObjectID != 0)
                        {
                            SchemaID = Convert.ToUInt64(AssetID);
                            if ((ErrorObj = GetFileInfo(FileName, SchemaID, ObjectID, ref FileId, ref strSourcePath)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            if (FileNode.SelectNodes("PATH").Count > 0)
                            {
                                xmlNode_Path = FileNode.SelectSingleNode("PATH");
                            }
                            else
                            {
                                xmlNode_Path = xmlDoc_FileCollXML.CreateElement("PATH");
                                FileNode.AppendChild(xmlNode_Path);
                            }
                        }
                        else
                        {
                            // Without an owner, a FILEID in the node names the stored file
                            // directly, and the node's PATH is taken as that file's store folder.
                            xmlNode_Parent = FileNode.SelectSingleNode("FILEID");
                            if (xmlNode_Parent != null)
                            {
                                FileId = Convert.ToUInt64(xmlNode_Parent.InnerText);
                                xmlNode_Path = FileNode.SelectSingleNode("PATH");
                                strSourcePath = xmlNode_Path.InnerText;
                            }
                            else
                            {
                                if (FileNode.SelectSingleNode("OBJECTID") != null)
                                {
                                    ObjectID = Convert.ToUInt64(FileNode.SelectSingleNode("OBJECTID").InnerText);
                                }

                                if (ObjectID != 0)
                                {
                                    SchemaID = Convert.ToUInt64(FileNode.SelectSingleNode("SCHEMAID").InnerText);

                                    if ((ErrorObj = GetFileInfo(FileName, SchemaID, ObjectID, ref FileId, ref strSourcePath)) != null)
                                    {
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                        return ErrorObj;
                                    }

                                    if (FileNode.SelectNodes("PATH").Count > 0)
                                    {
                                        xmlNode_Path = FileNode.SelectSingleNode("PATH");
                                    }
                                    else
                                    {
                                        xmlNode_Path = xmlDoc_FileCollXML.CreateElement("PATH");
                                        FileNode.AppendChild(xmlNode_Path);
                                    }
                                }
                            }

                            // In this branch the FILEID elements are removed from the node handed
                            // back, so the returned document refers to the file only by its outbox
                            // PATH.
                            if ((xmlNodeList_FileIDs = FileNode.SelectNodes("FILEID")) != null)
                            {
                                foreach (XmlNode FileID in xmlNodeList_FileIDs)
                                {
                                    FileNode.RemoveChild(FileID);
                                }
                            }
                        }

                        // The source is the store folder plus the file id, and the destination is
                        // OutBox\FolderID\FIELDNAME\NAME. For example, folder X:\Store\42, id
                        // 9001, outbox folder D:\Out\501, field Photo and name a.jpg copy
                        // X:\Store\42\9001 to D:\Out\501\Photo\a.jpg, which also becomes the
                        // node's PATH.
                        sbURLFolderPath.AppendFormat("{0}\\{1}", strSourcePath, FileId);
                        sbTempPath.AppendFormat("{0}\\{1}", sbFolderPath.ToString(), FieldName);
                        sbFileToBeCopied.AppendFormat("{0}\\{1}", sbTempPath.ToString(), FileName);
                        xmlNode_Path.InnerText = sbFileToBeCopied.ToString();

                        if (!IsUpdated)
                        {
                            // The field folder is created through the file's store before each
                            // copy.
                            FileSystemInterfaceObj.IFileSystemInstance.CreateFolder(sbTempPath.ToString());
                            IsUpdated = true;
                        }

                        // Files listed in ASyncronousFieldList, by SCHEMAID or else by FIELDNAME,
                        // are copied on a new thread and reported through FileTransfer. The rest
                        // are copied before the loop goes on, and a failed copy ends the method
                        // with that error.
                        if (!string.IsNullOrEmpty(AssetID))
                        {
                            if (ASyncronousFieldList.Contains(AssetID))
                            {
                                if ((ErrorObj = ASyncronousFileTransfer(sbURLFolderPath.ToString(), sbFileToBeCopied.ToString(), FileSystemInterfaceObj.IFileSystemInstance)) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                            else
                            {
                                if ((ErrorObj = FileSystemInterfaceObj.IFileSystemInstance.CopyFile(sbURLFolderPath.ToString(), sbFileToBeCopied.ToString())) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                        }
                        else
                        {
                            if (ASyncronousFieldList.Contains(FieldName))
                            {
                                if ((ErrorObj = ASyncronousFileTransfer(sbURLFolderPath.ToString(), sbFileToBeCopied.ToString(), FileSystemInterfaceObj.IFileSystemInstance)) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                            else
                            {
                                if ((ErrorObj = FileSystemInterfaceObj.IFileSystemInstance.CopyFile(sbURLFolderPath.ToString(), sbFileToBeCopied.ToString())) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                        }
                    }
                    /*
                    * Step5:  Retrive BINDER files
                    */
                    foreach (XmlNode BinderNode in xmlNodeList_Binders)
                    {
                        AssetID = null;
                        string BinderName = BinderNode.SelectSingleNode("NAME").InnerText;
                        FieldName = BinderNode.SelectSingleNode("FIELDNAME").InnerText;
                        // Binder files go under OutBox\FolderID\FIELDNAME\SEQUENCEORDER\NAME.
                        // Because this overwrites sbFolderPath with the binder's field folder, the
                        // binder loop runs after the plain FILE loop of the same element.
                        sbFolderPath.Remove(0, sbFolderPath.Length);
                        sbFolderPath.AppendFormat("{0}\\{1}\\{2}", OutBox, FolderID, FieldName);
                        xmlNode_Temp = BinderNode.SelectSingleNode("OBJECTID");
                        if (xmlNode_Temp != null)
                        {
                            ObjectID = Convert.ToUInt64(xmlNode_Temp.InnerText);
                        }

                        // With an owner, the binder is found by ObjectID and SCHEMAID through
                        // GetBinderID, or taken from a BINDERID element. Without either, BinderID
                        // keeps its earlier value.
                        if (ObjectID != 0)
                        {
                            if (BinderNode.SelectSingleNode("SCHEMAID") != null)
                            {
                                SchemaID = Convert.ToUInt64(BinderNode.SelectSingleNode("SCHEMAID").InnerText);
                                AssetID = BinderNode.SelectSingleNode("SCHEMAID").InnerText;
                                GetBinderID(ObjectID, SchemaID, ref BinderID);
                            }
                            else if (BinderNode.SelectSingleNode("BINDERID") != null)
                            {
                                BinderID = Convert.ToUInt64(BinderNode.SelectSingleNode("BINDERID").InnerText);
                            }
                        }

                        xmlNodeList_Files = BinderNode.SelectNodes("FILE");
                        foreach (XmlNode FileNode in xmlNodeList_Files)
                        {
                            // The store is chosen per binder file from its OnMediaServer attribute
                            // or ONMEDIASERVER element.
                            FileSystemInterfaceObj = GetFileSystemInterface(FileNode);

                            sbFileToBeCopied.Remove(0, sbFileToBeCopied.Length);
                            sbURLFolderPath.Remove(0, sbURLFolderPath.Length);
                            sbTempPath.Remove(0, sbTempPath.Length);

                            FileName = FileNode.SelectSingleNode("NAME").InnerText;
                            // Every binder FILE needs a SEQUENCEORDER. It selects the association
                            // row and names a subfolder of its own, so two files with the same
                            // name in one binder do not land on the same outbox path.
                            SequenceOrder = Convert.ToUInt64(FileNode.SelectSingleNode("SEQUENCEORDER").InnerText);

                            if (ObjectID != 0)
                            {
                                SchemaID = Convert.ToUInt64(FileNode.SelectSingleNode("SCHEMAID").InnerText);
                                AssetID = FileNode.SelectSingleNode("SCHEMAID").InnerText;

                                // The join on binder and sequence order finds the stored file; its
                                // id and folder go into FileId and strSourcePath.
                                GetBinderFileInfo(FileName, SchemaID, ObjectID, BinderID, SequenceOrder, ref FileId, ref strSourcePath);

                                if (FileNode.SelectNodes("PATH").Count > 0)
                                {
                                    xmlNode_Path = FileNode.SelectSingleNode("PATH");
                                }
                                else
                                {
                                    xmlNode_Path = xmlDoc_FileCollXML.CreateElement("PATH");
                                    FileNode.AppendChild(xmlNode_Path);
                                }
                            }
                            else
                            {
                                xmlNode_Parent = FileNode.SelectSingleNode("FILEID");
                                if (xmlNode_Parent != null)
                                {
                                    FileId = Convert.ToUInt64(xmlNode_Parent.InnerText);
                                    xmlNode_Path = FileNode.SelectSingleNode("PATH");
                                    strSourcePath = xmlNode_Path.InnerText;
                                }
                                else
                                {
                                    if (FileNode.SelectSingleNode("OBJECTID") != null)
                                    {
                                        ObjectID = Convert.ToUInt64(FileNode.SelectSingleNode("OBJECTID").InnerText);
                                    }

                                    if (ObjectID != 0)
                                    {
                                        SchemaID = Convert.ToUInt64(FileNode.SelectSingleNode("SCHEMAID").InnerText);
                                        AssetID = FileNode.SelectSingleNode("SCHEMAID").InnerText;

                                        GetBinderFileInfo(FileName, SchemaID, ObjectID, BinderID, SequenceOrder, ref FileId, ref strSourcePath);

                                        if (FileNode.SelectNodes("PATH").Count > 0)
                                        {
                                            xmlNode_Path = FileNode.SelectSingleNode("PATH");
                                        }
                                        else
                                        {
                                            xmlNode_Path = xmlDoc_FileCollXML.CreateElement("PATH");
                                            FileNode.AppendChild(xmlNode_Path);
                                        }
                                    }
                                }

                                if ((xmlNodeList_FileIDs = FileNode.SelectNodes("FILEID")) != null)
                                {
                                    foreach (XmlNode FileID in xmlNodeList_FileIDs)
                                    {
                                        FileNode.RemoveChild(FileID);
                                    }
                                }
                            }

                            // For example, store folder X:\Store\42, id 9001, binder field Docs,
                            // order 3 and name a.pdf copy X:\Store\42\9001 to
                            // D:\Out\501\Docs\3\a.pdf.
                            sbURLFolderPath.AppendFormat("{0}\\{1}", strSourcePath, FileId);
                            sbTempPath.AppendFormat("{0}\\{1}", sbFolderPath.ToString(), SequenceOrder);

                            sbFileToBeCopied.AppendFormat("{0}\\{1}", sbTempPath.ToString(), FileName);
                            xmlNode_Path.InnerText = sbFileToBeCopied.ToString();

                            // Here the skip test comes after PATH was set, so a skipped binder
                            // file loses its PATH element instead of keeping its node as it was.
                            if (!string.IsNullOrEmpty(AssetID))
                            {
                                if (AvoidFileTransferFieldList.Contains(AssetID))
                                {
                                    FileNode.RemoveChild(xmlNode_Path);
                                    continue;
                                }
                            }
                            else
                            {
                                if (AvoidFileTransferFieldList.Contains(FieldName))
                                {
                                    FileNode.RemoveChild(xmlNode_Path);
                                    continue;
                                }
                            }

                            FileSystemInterfaceObj.IFileSystemInstance.CreateFolder(sbTempPath.ToString());

                            // Unlike plain files, binder files are matched against
                            // ASyncronousFieldList by FIELDNAME only.
                            if (ASyncronousFieldList.Contains(FieldName))
                            {
                                if ((ErrorObj = ASyncronousFileTransfer(sbURLFolderPath.ToString(), sbFileToBeCopied.ToString(), FileSystemInterfaceObj.IFileSystemInstance)) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                            else
                            {
                                if ((ErrorObj = FileSystemInterfaceObj.IFileSystemInstance.CopyFile(sbURLFolderPath.ToString(), sbFileToBeCopied.ToString())) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                        }
                    }
                }

                // Only a run that reaches this point writes the edited document back.
                FileSystemXML = xmlDoc_FileCollXML.OuterXml;
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the ALFS_FILE row of a named file that belongs to one object and schema field, and
        /// returns its FILEID and PATH (the store folder, without the file id). An empty result
        /// becomes a ResultSetEmpty "File not found" error stamped with TransactionID.
        /// </summary>
        private OMError GetFileInfo(string FileName, ulong SchemaID, ulong ObjectID, ref ulong FileID, ref string SourcePath)
        {
            OMError ErrorObj = null;
            string strFileDetails = null;
            XmlDocument xmlDoc_File = null;
            XmlNode xmlNode_FileId = null;
            XmlNode xmlNode_Path = null;
            if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.And)) == null)
            {
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("NAME", OMFieldDataType.StringType, OMOperator.Equalto, FileName, OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("FILE", "ALFS_FILE", null, ref strFileDetails)) == null)
                        {
                            if (string.IsNullOrEmpty(strFileDetails))
                            {
                                ErrorObj = new OMError(OMErrorCodes.ResultSetEmpty, "File not found", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            xmlDoc_File = new XmlDocument();
                            xmlDoc_File.LoadXml(strFileDetails);
                            xmlNode_FileId = xmlDoc_File.SelectSingleNode("//FILEID");
                            xmlNode_Path = xmlDoc_File.SelectSingleNode("//PATH");
                            FileID = Convert.ToUInt64(xmlNode_FileId.InnerText);
                            SourcePath = xmlNode_Path.InnerText;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads one ALFS_FILE row by FILEID, restricted to the fields listed in strFieldCollection
        /// when one is given. strFileDetails stays null or empty when no row matches, which callers
        /// turn into an Invalid File Id error.
        /// </summary>
        private OMError GetFileInfo(ulong ulFileID, string strFieldCollection, ref string strFileDetails)
        {
            OMError ErrObj = null;
            if ((ErrObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, ulFileID.ToString(), OMConjunction.Or)) == null)
            {
                ErrObj = FILEDMObj.DataProvider.ReadRecord("FILE", "ALFS_FILE", strFieldCollection, ref strFileDetails);
            }
            if (ErrObj != null)
            {
                ErrObj.TransactionId = TransactionID.ToString();
            }
            return ErrObj;
        }

        /// <summary>
        /// This function will allow client to create a record in ALFS_File table for COPY file
        /// </summary>
        /// <param name="ulObjectId"></param>
        /// <param name="strObjectType"></param>
        /// <param name="ulObjectTypeId"></param>
        /// <param name="xmlNode_File"></param>
        /// <param name="bIsCopyFileOperation"></param>
        /// <returns></returns>
        private OMError GetExistingFileInfoForCopy(ulong ulObjectId, string strObjectType, ulong ulObjectTypeId, ref XmlNode xmlNode_File, ref bool bIsCopyFileOperation)
        {
            // COPY is resolved here. The node's children are replaced by the source row's name,
            // texts, store folder, media-server flags and size, plus OBJECTID and OBJECTTYPE set
            // to the target object, the caller's FIELDNAME and that field's SCHEMAID on
            // ulObjectTypeId. bIsCopyFileOperation is then set. CREATE returns at once, and other
            // operations come back unchanged with the flag still false.
            ulong ulFileId = 0;
            ulong ulSchemaId = 0;
            OMError ErrObj = null;
            bool bIsParsed = false;
            string strFileDetails = null;
            string strFieldCollection = null;
            XmlDocument xmlDoc_FileCollXML = null;
            XmlNode xmlNode_File_Root = null;
            XmlNode xmlNode_OBJECTID = null;
            XmlNode xmlNode_FIELDNAME = null;
            XmlNode xmlNode_NewFIELDNAME = null;
            XmlNode xmlNode_OBJECTTYPE = null;
            XmlNode xmlNode_SCHEMAID = null;
            bool bIsCopyOperation = false;
            string strOperation = null;

            try
            {
                if ((ErrObj = GetFileOperation(xmlNode_File, out strOperation)) != null)
                {
                    ErrObj.TransactionId = TransactionID.ToString();
                    return ErrObj;
                }

                // UPDATE, DELETE and MOVE reach the end with the node untouched and no error.
                switch (strOperation.ToUpper())
                {
                    case "COPY":
                        bIsCopyOperation = true;
                        break;

                    case "CREATE":
                        return null;
                }

                if (bIsCopyOperation)
                {
                    // The source file has to be named by a FILEID element; without one the result
                    // is an Invalid File Id error.
                    xmlNode_OBJECTID = xmlNode_File.SelectSingleNode("FILEID");
                    if (xmlNode_OBJECTID == null)
                    {
                        ErrObj = new OMError(OMErrorCodes.AttributeParsingFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }
                    bIsParsed = ulong.TryParse(xmlNode_OBJECTID.InnerText, out ulFileId);
                    if (bIsParsed == false && ulFileId <= 0)
                    {
                        ErrObj = new OMError(OMErrorCodes.AttributeParsingFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }

                    // Only these columns of the source row are read, so its owner, type and schema
                    // do not carry over and are set below for the target.
                    strFieldCollection = @"<FIELDCOLLECTION>
                                                <FIELD><FIELDNAME>FILEID</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>NAME</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>DISPLAYNAME</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>DESCRIPTION</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>PATH</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>ONMEDIASERVER</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>MEDIASERVERURL</FIELDNAME></FIELD>
                                                <FIELD><FIELDNAME>FILESIZE</FIELDNAME></FIELD>
                                          </FIELDCOLLECTION>";

                    if ((ErrObj = GetFileInfo(ulFileId, strFieldCollection, ref strFileDetails)) != null)
                    {
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }

                    if (string.IsNullOrEmpty(strFileDetails))
                    {
                        ErrObj = new OMError(OMErrorCodes.AttributeParsingFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }

                    //XML doc of X (as specified for copy)
                    xmlDoc_FileCollXML = new XmlDocument();
                    xmlDoc_FileCollXML.LoadXml(strFileDetails);

                    // The row's root element is FILE; the new children are assembled under it
                    // before being copied into the caller's node.
                    xmlNode_File_Root = xmlDoc_FileCollXML.SelectSingleNode("FILE");

                    //ObjectId
                    xmlNode_OBJECTID = xmlNode_File_Root.SelectSingleNode("OBJECTID");
                    if (xmlNode_OBJECTID == null)
                    {
                        xmlNode_OBJECTID = xmlDoc_FileCollXML.CreateElement("OBJECTID");
                        xmlNode_File_Root.AppendChild(xmlNode_OBJECTID);
                    }
                    // The copy is given to the target object: OBJECTID is created if the row lacks
                    // it and set to ulObjectId, and OBJECTTYPE likewise.
                    xmlNode_OBJECTID.InnerText = ulObjectId.ToString();

                    //ObjectType
                    xmlNode_OBJECTTYPE = xmlNode_File_Root.SelectSingleNode("OBJECTTYPE");
                    if (xmlNode_OBJECTTYPE == null)
                    {
                        xmlNode_OBJECTTYPE = xmlDoc_FileCollXML.CreateElement("OBJECTTYPE");
                        xmlNode_File_Root.AppendChild(xmlNode_OBJECTTYPE);
                    }
                    xmlNode_OBJECTTYPE.InnerText = strObjectType;

                    //FieldName
                    xmlNode_FIELDNAME = xmlNode_File.SelectSingleNode("FIELDNAME");
                    // FIELDNAME comes from the caller's node, which still has its original
                    // children at this point, and it is required.
                    if (xmlNode_FIELDNAME != null)
                    {
                        xmlNode_NewFIELDNAME = xmlDoc_FileCollXML.CreateElement("FIELDNAME");
                        xmlNode_NewFIELDNAME.InnerText = xmlNode_FIELDNAME.InnerText;
                        xmlNode_File_Root.AppendChild(xmlNode_NewFIELDNAME);
                    }
                    else
                    {
                        ErrObj = new OMError(OMErrorCodes.AttributeParsingFailed, "Invalid Field Name", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }

                    //SchemaID
                    if ((ErrObj = GetSchemaID(ulObjectTypeId, xmlNode_File.SelectSingleNode("FIELDNAME").InnerText, ref ulSchemaId)) != null)
                    {
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }
                    // A field that is unknown on ulObjectTypeId leaves ulSchemaId at 0 and is
                    // refused as an Invalid Field Name.
                    if (ulSchemaId == 0)
                    {
                        ErrObj = new OMError(OMErrorCodes.AttributeParsingFailed, "Invalid Field Name", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                        ErrObj.TransactionId = TransactionID.ToString();
                        return ErrObj;
                    }
                    xmlNode_SCHEMAID = xmlNode_File_Root.SelectSingleNode("SCHEMAID");
                    if (xmlNode_SCHEMAID == null)
                    {
                        xmlNode_SCHEMAID = xmlDoc_FileCollXML.CreateElement("SCHEMAID");
                        xmlNode_File_Root.AppendChild(xmlNode_SCHEMAID);
                    }
                    xmlNode_SCHEMAID.InnerText = ulSchemaId.ToString();

                    // Setting InnerXml replaces only the caller's children; attributes such as
                    // Operation, OnMediaServer and MountPoint stay, and later steps still read
                    // them.
                    xmlNode_File.InnerXml = xmlNode_File_Root.InnerXml;

                    bIsCopyFileOperation = true;
                }

                if (ErrObj != null)
                {
                    ErrObj.TransactionId = TransactionID.ToString();
                }

                return ErrObj;
            }
            finally
            {
                xmlNode_OBJECTID = null;
                xmlNode_File_Root = null;
                xmlNode_FIELDNAME = null;
                xmlNode_NewFIELDNAME = null;
                xmlNode_SCHEMAID = null;
                xmlNode_OBJECTTYPE = null;
                strFileDetails = null;
                xmlDoc_FileCollXML = null;
            }
        }

        /// <summary>
        /// MOVE is resolved here: the FILE node's children are replaced with the full ALFS_FILE row
        /// named by its FILEID, and that id is returned. Every error is a FileOperationFailed
        /// OMError, and ulFileId stays 0 on each of them because it is only set after all checks
        /// pass.
        /// </summary>
        private OMError GetExistingFileInfoForMove(ref XmlNode xmlNode_File, out ulong ulFileId)
        {
            ulong ulFileIdFromXml = 0;
            OMError ErrObj = null;
            OMError TempErrObj = null;
            bool bIsParsed = false;
            string strFileDetails = null;
            XPathDocument xml_FileDocument = null;
            XPathNavigator Node_File = null;
            XmlNode xmlNode_OBJECTID = null;

            try
            {
                ulFileId = 0;
                xmlNode_OBJECTID = xmlNode_File.SelectSingleNode("FILEID");
                if (xmlNode_OBJECTID == null)
                {
                    ErrObj = new OMError(OMErrorCodes.FileOperationFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ErrObj.TransactionId = TransactionID.ToString();
                    return ErrObj;
                }

                bIsParsed = ulong.TryParse(xmlNode_OBJECTID.InnerText, out ulFileIdFromXml);
                if (bIsParsed == false && ulFileIdFromXml <= 0)
                {
                    ErrObj = new OMError(OMErrorCodes.FileOperationFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ErrObj.TransactionId = TransactionID.ToString();
                    return ErrObj;
                }

                // A read error is wrapped as "Failed to get file details", keeping the original
                // exception and error XML.
                ErrObj = GetFileInfo(ulFileIdFromXml, null, ref strFileDetails);
                if (ErrObj != null)
                {
                    TempErrObj = new OMError(OMErrorCodes.FileOperationFailed, "Failed to get file details", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, ErrObj.ExceptionObject, ErrObj.ErrorXML);
                    TempErrObj.TransactionId = TransactionID.ToString();
                    return TempErrObj;
                }

                if (string.IsNullOrEmpty(strFileDetails))
                {
                    ErrObj = new OMError(OMErrorCodes.FileOperationFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ErrObj.TransactionId = TransactionID.ToString();
                    return ErrObj;
                }


                ulFileId = ulFileIdFromXml;

                // The row is parsed with XPathDocument; its root is FILE, and its inner XML
                // becomes the node's children, with the node's attributes kept.
                xml_FileDocument = new XPathDocument(new StringReader(strFileDetails));
                Node_File = xml_FileDocument.CreateNavigator().SelectSingleNode("FILE");

                xmlNode_File.InnerXml = Node_File.InnerXml;

                if (ErrObj != null)
                {
                    ErrObj.TransactionId = TransactionID.ToString();
                }
                return ErrObj;
            }
            finally
            {
                xmlNode_OBJECTID = null;
                strFileDetails = null;
                Node_File = null;
                xml_FileDocument = null;
            }
        }

        /// <summary>
        /// Finds the FILEID and PATH of a binder's file by joining ALFS_FILE with
        /// ALFS_ASSOFILEBINDER on object, schema, name, binder and sequence order. The name goes
        /// into an N'' literal with its quotes doubled, and the numbers are formatted into the
        /// text. FileID and SourcePath are written only when the query reports no error.
        /// </summary>
        private OMError GetBinderFileInfo(string FileName, ulong SchemaID, ulong ObjectID, ulong BinderID, ulong SequenceOrder, ref ulong FileID, ref string SourcePath)
        {
            string BinderFileDetails = null;
            XmlDocument xmlDoc_File = null;
            XmlNode xmlNode_FileId = null;
            XmlNode xmlNode_Path = null;

            StringBuilder sbQuery = new StringBuilder();
            FileName = ReplaceSingleQuote(FileName);
            sbQuery.AppendFormat(@"  SELECT ALFS_FILE_ALIAS.FILEID,ALFS_FILE_ALIAS.PATH 
                                        FROM ALFS_FILE ALFS_FILE_ALIAS INNER JOIN ALFS_ASSOFILEBINDER ALFS_ASSOFILEBINDER_ALIAS 
                                        ON ALFS_FILE_ALIAS.FILEID = ALFS_ASSOFILEBINDER_ALIAS.FILEID 
                                        WHERE ALFS_FILE_ALIAS.OBJECTID = {0} AND  ALFS_FILE_ALIAS.SCHEMAID ={1}
                                        AND ALFS_FILE_ALIAS.NAME =N'{2}' AND ALFS_ASSOFILEBINDER_ALIAS.BINDERID = {3}
                                        AND ALFS_ASSOFILEBINDER_ALIAS.SEQUENCEORDER = {4}", ObjectID, SchemaID, FileName,
                                                                                            BinderID, SequenceOrder);

            if (FILEDMObj.DataProvider.ExecuteQuery(sbQuery.ToString(), "FILE", ref BinderFileDetails) == null)
            {
                xmlDoc_File = new XmlDocument();
                xmlDoc_File.LoadXml(BinderFileDetails);
                xmlNode_FileId = xmlDoc_File.SelectSingleNode("//FILEID");
                xmlNode_Path = xmlDoc_File.SelectSingleNode("//PATH");
                FileID = Convert.ToUInt64(xmlNode_FileId.InnerText);
                SourcePath = xmlNode_Path.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Doubles every single quote so that the value can sit inside a quoted SQL literal, e.g.
        /// it's becomes it''s. A null value makes Replace throw NullReferenceException.
        /// </summary>
        public string ReplaceSingleQuote(string FieldValue)
        {
            FieldValue = FieldValue.Replace("'", "''");
            return FieldValue;
        }

        /// <summary>
        /// Reads the ALFS_BINDER row of an object and schema field and returns its BINDERID.
        /// BinderID keeps its old value when any of the three calls reports an error; the method
        /// itself always returns null.
        /// </summary>
        private OMError GetBinderID(ulong ObjectID, ulong SchemaID, ref ulong BinderID)
        {
            string strBinderDetails = null;
            XmlDocument xmlDoc_Binder = null;
            XmlNode xmlNode_BinderId = null;
            if (FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.And) == null
                && FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.Or) == null
                && FILEDMObj.DataProvider.ReadRecord("BINDER", "ALFS_BINDER", null, ref strBinderDetails) == null)
            {
                xmlDoc_Binder = new XmlDocument();
                xmlDoc_Binder.LoadXml(strBinderDetails);
                xmlNode_BinderId = xmlDoc_Binder.SelectSingleNode("//BINDERID");
                BinderID = Convert.ToUInt64(xmlNode_BinderId.InnerText);
            }
            return null;
        }

        /// <summary>
        /// Starts a new thread that copies SourcePath to DestinationPath through the given store,
        /// then returns null at once, so success here means only that the copy was started.
        /// FileCopyThread reports the outcome through FileTransfer. A thread created this way is a
        /// foreground thread, and the process stays alive until the copy ends.
        /// </summary>
        private OMError ASyncronousFileTransfer(string SourcePath, string DestinationPath, IFileSystem IFileSystemObj)
        {
            StringCollection Parameters = null;
            Hashtable FileProperties = null;
            object ObjParam = null;
            try
            {
                FileProperties = new Hashtable();
                Parameters = new StringCollection();
                Parameters.Add(SourcePath);
                Parameters.Add(DestinationPath);
                ObjParam = Parameters;
                Thread FileCopyThreadInstance = new Thread(FileCopyThread);
                // The store and the two paths travel to the thread in a Hashtable under fixed keys
                // that FileCopyThread reads back.
                FileProperties.Add("IFileSystemObj", IFileSystemObj);
                FileProperties.Add("FileOperationParameters", ObjParam);
                FileCopyThreadInstance.Start(FileProperties);
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on the copy thread: copies through PerformOperation, then reports true with the
        /// destination path, or false with the serialized error. Exceptions, including one wrapped
        /// by reflection, are reported the same way, because an unhandled exception on this thread
        /// would end the process.
        /// </summary>
        private void FileCopyThread(object ParameterObj)
        {
            OMError ErrObj = null;
            Hashtable Parameter = null;
            StringCollection FileParameters = null;
            IFileSystem IFileSystemObj = null;
            FileParameters = new StringCollection();
            try
            {
                Parameter = (Hashtable)ParameterObj;
                FileParameters = (StringCollection)Parameter["FileOperationParameters"];
                IFileSystemObj = (IFileSystem)Parameter["IFileSystemObj"];
                if ((ErrObj = PerformOperation("CopyFile", FileParameters, IFileSystemObj)) == null)
                {
                    m_delFileTransfer?.Invoke(true, FileParameters[1]);
                }
                else
                {
                    m_delFileTransfer?.Invoke(false, ErrObj.Serialize());
                }
            }
            catch (Exception Ex)
            {
                m_delFileTransfer?.Invoke(false, new OMError(OMErrorCodes.FileOperationFailed, @"Exception thrown in FileCopyThread", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null).Serialize());
            }
        }

        /// <summary>
        /// Removes all files and binders of an object. Each ALFS_FILE row's file at PATH\FILEID is
        /// moved into this transaction's shadow folder, and a DeleteFile log insert is prepared for
        /// it. The inserts run as one batch, then the ALFS_FILE, ALFS_ASSOFILEBINDER and
        /// ALFS_BINDER rows are deleted in one batch. If a move fails, the method returns at once:
        /// earlier files are already moved, but none of their log rows are written.
        /// </summary>
        public OMError DeleteFileSystem(ulong ObjectID)
        {
            OMError ErrorObj = null;
            string FOLDERDetails = null;
            XmlDocument xmlDoc_FOLDER = null;
            XmlNodeList xmlNodeList_Files = null;
            string FileID = null;
            string strPath = null;
            StringBuilder sbPath = null;
            StringCollection Parameters = null;
            string FileTxnXml = null;
            string ParameterXml = null;
            StringBuilder FileIDs = null;
            string strSeperator = null;
            StringBuilder strLogQuery = null;
            string StrQuery = null;
            string strSeperator1 = null;
            string FileDetails = null;
            try
            {
                xmlDoc_FOLDER = new XmlDocument();
                sbPath = new StringBuilder();
                Parameters = new StringCollection();
                strLogQuery = new StringBuilder();
                FileIDs = new StringBuilder();
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.ReadAllRecord("FILE", "ALFS_FILE", null, ref FOLDERDetails)) == null)
                    {
                        if (FOLDERDetails != null)
                        {
                            xmlDoc_FOLDER.LoadXml(FOLDERDetails);
                            xmlNodeList_Files = xmlDoc_FOLDER.SelectNodes("//FILE");

                            // The ids are collected as {31,32}. strSeperator is null before the
                            // first id, and a null argument formats as nothing, so no comma
                            // precedes it.
                            FileIDs.Append("{");
                            foreach (XmlNode FileNode in xmlNodeList_Files)
                            {
                                Parameters.Clear();
                                ParameterXml = null;
                                sbPath.Remove(0, sbPath.Length);
                                FileDetails = null;

                                // The file PATH\FILEID goes to the shadow folder; the commit deletes it there, a rollback brings it back.
                                FileID = FileNode.SelectSingleNode("FILEID").InnerText;
                                strPath = FileNode.SelectSingleNode("PATH").InnerText;

                                FileIDs.AppendFormat("{0}{1}", strSeperator, FileID);
                                sbPath.AppendFormat("{0}\\{1}", strPath, FileID);
                                Parameters.Add(sbPath.ToString());
                                // The destination is the shadow folder beside the file's folder
                                // plus the id; for TransactionID 7, X:\Store\42\9001 goes to
                                // X:\Store\SHADOW_FOLDER\7\9001. This becomes PARAM[1] of the log
                                // row, which commit deletes and rollback moves back.
                                Parameters.Add(GetShadowFolderPath(strPath, FileNode) + "\\" + FileID);
                                if ((ErrorObj = PerformOperation("MoveFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                                FormPamareterXML(Parameters, ref ParameterXml);
                                // The row is built with a null status, so its STATUS element is
                                // empty instead of PREPARED.
                                FormDurableLogXML(TransactionID, "DeleteFile", GetFileSystemInterface(FileNode), ParameterXml, null, ref FileTxnXml);
                                // PrepareInsertQuery only builds the INSERT text; the statements
                                // are joined with semicolons and sent together on the log data
                                // manager after the loop.
                                if ((ErrorObj = LOGDMObj.DataProvider.PrepareInsertQuery("ALFS_DURABLELOG", FileTxnXml, ref StrQuery)) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                                strLogQuery.AppendFormat("{0}{1}", strSeperator1, StrQuery);
                                strSeperator1 = ";";
                                strSeperator = ",";
                            }
                            FileIDs.Append("}");

                            if (strLogQuery.Length > 0)
                            {
                                if ((ErrorObj = LOGDMObj.DataProvider.Execute(strLogQuery.ToString())) != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                    return ErrorObj;
                                }
                            }
                        }
                    }
                }
                if (ErrorObj != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                // table delete query
                strLogQuery.Remove(0, strLogQuery.Length);
                strSeperator1 = null;

                // A length above 2 means there is at least one id between the braces; {} alone
                // skips the file and association deletes.
                if (FileIDs.Length > 2)
                {

                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.PrepareDeleteQuery("ALFS_FILE", ref StrQuery)) == null)
                        {
                            strLogQuery.AppendFormat("{0}{1}", strSeperator1, StrQuery);
                            StrQuery = null;
                            strSeperator1 = ";";
                        }
                    }

                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.ContainedIn, FileIDs.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.PrepareDeleteQuery("ALFS_ASSOFILEBINDER", ref StrQuery)) == null)
                        {
                            strLogQuery.AppendFormat("{0}{1}", strSeperator1, StrQuery);
                            StrQuery = null;
                            strSeperator1 = ";";
                        }
                    }
                }

                // The object's binder rows are deleted whether or not it had any files.
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.PrepareDeleteQuery("ALFS_BINDER", ref StrQuery)) == null)
                    {
                        strLogQuery.AppendFormat("{0}{1}", strSeperator1, StrQuery);
                        StrQuery = null;
                        strSeperator1 = ";";
                    }
                }

                // All deletes run as one statement batch on the file data manager, after the files
                // were moved and their log rows inserted.
                if (strLogQuery.Length > 0)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.Execute(strLogQuery.ToString())) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }
                }
                return null;
            }
            catch (Exception ErrObj)
            {
                throw ErrObj;
            }
        }
        #endregion
        #region Process Binders and Files

        /// <summary>
        /// Dispatches each BINDER by its Operation attribute. UPDATE and DELETE are matched by
        /// name, and anything else, including a missing or empty attribute, goes to CreateBinder.
        /// Unlike files, binders do not consult CopyFiles or MoveFiles. The first error stops the
        /// loop, and binders already handled stay handled.
        /// </summary>
        private OMError ProcessBinders(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNodeList BinderNodes)
        {
            string strOperation = null;
            OMError ErrorObj = null;
            try
            {
                foreach (XmlNode BinderNode in BinderNodes)
                {
                    strOperation = null;
                    if (BinderNode.Attributes.GetNamedItem("Operation") != null)
                    {
                        strOperation = BinderNode.Attributes.GetNamedItem("Operation").Value;
                    }
                    if (string.IsNullOrEmpty(strOperation))
                    {
                        strOperation = "CREATE";
                    }

                    switch (strOperation.ToUpper())
                    {
                        case "UPDATE":
                            if ((ErrorObj = UpdateBinder(ObjectID, ObjectType, ObjectTypeID, BinderNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        case "DELETE":
                            if ((ErrorObj = DeleteBinder(ObjectID, ObjectType, ObjectTypeID, BinderNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        default:
                            if ((ErrorObj = CreateBinder(ObjectID, ObjectType, ObjectTypeID, BinderNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Dispatches each FILE by the operation GetFileOperation settles on. CREATE, COPY and any
        /// unknown value go to CreateFile with a fresh FileID from UniqueID, and CreateFile tells a
        /// COPY apart by itself. The first error stops the loop, and files already processed stay
        /// processed.
        /// </summary>
        private OMError ProcessFiles(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNodeList FileNodes)
        {
            OMError ErrorObj = null;
            string strOperation;
            ulong FileID = 0;

            try
            {
                foreach (XmlNode FileNode in FileNodes)
                {
                    strOperation = null;
                    if ((ErrorObj = GetFileOperation(FileNode, out strOperation)) != null)
                    {
                        return ErrorObj;
                    }

                    switch (strOperation.ToUpper())
                    {
                        case "UPDATE":
                            if ((ErrorObj = UpdateFile(ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        case "DELETE":
                            if ((ErrorObj = DeleteFile(ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        case "MOVE":
                            if ((ErrorObj = MoveFile(ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        case "CREATE":
                        case "COPY":
                        default:
                            UniqueID.Read(ref FileID);
                            if ((ErrorObj = CreateFile(FileID, ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region File Collection Methods 
        /// <summary>
        /// Stores a file for an object, either as a new file from the caller's PATH or as a copy of
        /// a stored file, and logs it. Order: resolve COPY; choose the store and folder; write the
        /// ALFS_FILE row and the search alert; create the file at FilePath\FileID; then write a
        /// PREPARED log row with the source as PARAM[0] and the stored path as PARAM[1]. Any
        /// exception becomes a DBWriteFailed error.
        /// </summary>
        private OMError CreateFile(ulong FileID, ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode)
        {
            OMError ErrorObj = null;
            OMError AssetOperationErrorObj = null;
            string OriginalFilePath = null;
            StringBuilder sbOriginalFilePath = null;
            StringBuilder sbFileCopyPath = null;
            string ParameterXmlContent = null;
            StringCollection Parameters = null;
            string DLogXmlContent = null;
            string FieldName = null;
            string FileName = null;
            string FilePath = null;
            string FileXml = null;
            string DisplayName = null;
            string Description = null;
            ulong lSchemaID = 0;
            string MaxFileSize = null;
            bool onMediaServer = false;
            bool useMediaServerAttribute = false;
            bool bIsCopyOperation = false;
            FileSystemInterface FileSystemInterfaceObj = null;

            try
            {
                Parameters = new StringCollection();
                sbOriginalFilePath = new StringBuilder();
                sbFileCopyPath = new StringBuilder();

                // For a COPY this rewrites FileNode into the source file's description re-owned by
                // this object; for CREATE it leaves the node alone.
                if ((ErrorObj = GetExistingFileInfoForCopy(ObjectID, ObjectType, ObjectTypeID, ref FileNode, ref bIsCopyOperation)) != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }
                // Source and target stores are compared here. When they differ,
                // PerformMediaServerOperation does the whole copy as a push to or a pull from the
                // media server, and this method returns its result without going further.
                if (bIsCopyOperation)
                {
                    //If there is any inconsistency in the "OnMediaServer" attribute and the database value,
                    //the Media Server activity needs to be performed.

                    onMediaServer = CheckForMediaServer(FileNode);
                    // An OnMediaServer attribute says where the copy should live, and an
                    // unparseable value reads as false. Without the attribute, the source's own
                    // flag is used, so the stores match and no transfer happens.
                    if (FileNode.Attributes.GetNamedItem("OnMediaServer") != null)
                    {
                        bool.TryParse(FileNode.Attributes.GetNamedItem("OnMediaServer").Value, out useMediaServerAttribute);
                    }
                    else
                    {
                        useMediaServerAttribute = onMediaServer;
                    }

                    if (onMediaServer != useMediaServerAttribute)
                    {
                        if (useMediaServerAttribute)
                        {
                            AssetOperationErrorObj = PerformMediaServerOperation(MediaServerOperationType.PUSHFILETOMEDIASERVER, FileOperations.COPY, FileID, ObjectID, ObjectTypeID, ref FileNode);
                        }
                        else
                        {
                            AssetOperationErrorObj = PerformMediaServerOperation(MediaServerOperationType.PULLFILEFROMMEDIASERVER, FileOperations.COPY, FileID, ObjectID, ObjectTypeID, ref FileNode);
                        }
                        if (AssetOperationErrorObj != null)
                        {
                            AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                        }
                        return AssetOperationErrorObj;
                    }

                    OriginalFilePath = FileNode.SelectSingleNode("PATH").InnerText;
                    // For a copy within one store, the source becomes the stored file itself: PATH
                    // X:\Store\42 with FILEID 9001 gives X:\Store\42\9001.
                    FileNode.SelectSingleNode("PATH").InnerText = FileNode.SelectSingleNode("PATH").InnerText + @"\" + FileNode.SelectSingleNode("FILEID").InnerText;
                }

                // The store is chosen from the node; for a copy, the source row's ONMEDIASERVER
                // decides unless an OnMediaServer attribute is present.
                FileSystemInterfaceObj = GetFileSystemInterface(FileNode);

                sbOriginalFilePath.AppendFormat(@"{0}", FileNode.SelectSingleNode("PATH").InnerText);

                // A MountPoint attribute applies to this file only, because GetFolderPath clears
                // UserProvidedMountPoint after using it; otherwise the property's mount point is
                // used.
                if (FileNode.Attributes.GetNamedItem("MountPoint") != null)
                {
                    UserProvidedMountPoint = FileNode.Attributes.GetNamedItem("MountPoint").Value;
                }
                if (string.IsNullOrEmpty(UserProvidedMountPoint))
                {
                    UserProvidedMountPoint = m_UserMountPointForFileSystem;
                }
                // GetFolderPath allocates, and counts, a folder with room under the mount point.
                // With MaxFileCount 0 it leaves FilePath null, which the fallback below handles.
                if ((ErrorObj = GetFolderPath(ref FilePath, FileSystemInterfaceObj)) != null)
                {
                    AssetOperationErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Getting destination folder path Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                    return AssetOperationErrorObj;
                }

                /*
                 * The files would be stored  in the MountPoint provided while configuring a new Volume, in case the
                 * MountPoint is not part of the actual folder structure.
                */
                if (string.IsNullOrEmpty(FilePath))
                {
                    // When the OnMediaServer attribute is true, the file goes into the
                    // installation directory plus SYSYTEM_MOUNT_POINT, and that folder is created
                    // when missing.
                    if (FileNode.Attributes.GetNamedItem("OnMediaServer") != null)
                    {
                        bool useMediaServerAttributeValue = false;
                        bool.TryParse(FileNode.Attributes.GetNamedItem("OnMediaServer").Value, out useMediaServerAttributeValue);
                        if (useMediaServerAttributeValue)
                        {
                            FilePath = Welbeza.ALCommon.GetInstallationDir() + this.SYSYTEM_MOUNT_POINT;
                            if (!FileSystemInterfaceObj.IFileSystemInstance.IsFolderExists(FilePath))
                            {
                                FileSystemInterfaceObj.IFileSystemInstance.CreateFolder(FilePath);
                            }
                        }
                    }
                    else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && FileNode.SelectSingleNode("ONMEDIASERVER").InnerText.ToUpper() == "TRUE")
                    {
                        FilePath = Welbeza.ALCommon.GetInstallationDir() + this.SYSYTEM_MOUNT_POINT;
                        if (!FileSystemInterfaceObj.IFileSystemInstance.IsFolderExists(FilePath))
                        {
                            FileSystemInterfaceObj.IFileSystemInstance.CreateFolder(FilePath);
                        }
                    }
                    else
                    {
                        // A local file uses MountPoint\SYSYTEM_MOUNT_POINT, e.g. X:\Store gives
                        // X:\Store\SYSYTEM_MOUNT_POINT.
                        if (!string.IsNullOrEmpty(MountPoint))
                        {
                            FilePath = MountPoint;
                            // A backslash is inserted only when MountPoint lacks a trailing one,
                            // so X:\Store\ and X:\Store give the same folder.
                            if (!FilePath.EndsWith(@"\"))
                            {
                                FilePath = FilePath + @"\" + this.SYSYTEM_MOUNT_POINT;
                            }
                            else
                            {
                                FilePath += this.SYSYTEM_MOUNT_POINT;
                            }
                            if (!FileSystemInterfaceObj.IFileSystemInstance.IsFolderExists(FilePath))
                            {
                                FileSystemInterfaceObj.IFileSystemInstance.CreateFolder(FilePath);
                            }
                        }
                    }

                }

                // Stored files are named by FileID alone, e.g. folder X:\Store\42 and id 9001 give
                // X:\Store\42\9001; the user-facing name lives in the NAME column.
                sbFileCopyPath.AppendFormat("{0}\\{1}", FilePath, FileID);

                FieldName = FileNode.SelectSingleNode("FIELDNAME").InnerText;
                FileName = FileNode.SelectSingleNode("NAME").InnerText;
                // A field that is unknown on ObjectTypeID leaves lSchemaID at 0, and the row is
                // written with SCHEMAID 0.
                GetSchemaID(ObjectTypeID, FieldName, ref lSchemaID);

                // DISPLAYNAME, DESCRIPTION and FILESIZE are optional and are written empty when
                // absent.
                if (FileNode.SelectNodes("DISPLAYNAME").Count > 0)
                {
                    DisplayName = FileNode.SelectSingleNode("DISPLAYNAME").InnerText;
                }

                if (FileNode.SelectNodes("DESCRIPTION").Count > 0)
                {
                    Description = FileNode.SelectSingleNode("DESCRIPTION").InnerText;
                }

                if (FileNode.SelectNodes("FILESIZE").Count > 0)
                {
                    MaxFileSize = FileNode.SelectSingleNode("FILESIZE").InnerText;
                }

                // The row records the folder, not the full path; readers rebuild the path as
                // PATH\FILEID.
                FormFileXMLForCreate(FileID, ObjectID, ObjectType, lSchemaID.ToString(), FileName, DisplayName, Description, FilePath, UserID, FileSystemInterfaceObj, MaxFileSize, ref FileXml);

                if ((ErrorObj = FILEDMObj.DataProvider.CreateRecord("ALFS_FILE", FileXml)) != null)
                {
                    AssetOperationErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Writing into ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                    return AssetOperationErrorObj;
                }

                // The search alert row is written before the file exists in the store.
                ErrorObj = AddSearchableTextForFile(FileID, ObjectID, ObjectType, ObjectTypeID, FileName, lSchemaID, FieldName, FileSystemInterfaceObj);
                if (ErrorObj != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                // The store's CreateFile takes the source path and the stored path
                // FilePath\FileID.
                if ((ErrorObj = FileSystemInterfaceObj.IFileSystemInstance.CreateFile(sbOriginalFilePath.ToString(), sbFileCopyPath.ToString())) != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                Parameters.Add(sbOriginalFilePath.ToString());
                Parameters.Add(sbFileCopyPath.ToString());
                FormPamareterXML(Parameters, ref ParameterXmlContent);
                // The log operation is CopyFile for a copy and CreateFile otherwise; rollback
                // undoes only the CreateFile kind by name.
                FormDurableLogXML(TransactionID, bIsCopyOperation ? "CopyFile" : "CreateFile", FileSystemInterfaceObj, ParameterXmlContent, "PREPARED", ref DLogXmlContent);
                // The log row goes through the log data manager, so it persists even if the file
                // rows above are undone with the caller's transaction.
                if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DLogXmlContent)) != null)
                {
                    AssetOperationErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                    return AssetOperationErrorObj;
                }

                return null;
            }
            catch (Exception Ex)
            {
                AssetOperationErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Exception thrown in CreateFile", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                return AssetOperationErrorObj;
            }
        }

        /// <summary>
        /// Queues a text-cataloguing alert for a new file when its extension is listed in the
        /// configuration and its schema field is marked searchable. The alert row holds status NEW
        /// with the file's owner, object type name and store. Any exception becomes a DBWriteFailed
        /// error.
        /// </summary>
        private OMError AddSearchableTextForFile(ulong FileID, ulong ObjectID, string ObjectType, ulong ObjectTypeID, string FileName, ulong SchemaID, string FieldName, FileSystemInterface FileSystemInterfaceObj)
        {
            OMError ErrorObj = null;
            bool IsFileSearchable = false;
            string ExtForFile = null;
            XmlDocument FileWelbeZaXMLDoc = null;
            XmlNodeList FileTextProcNodeList = null;
            bool IsSearchableFile = false;
            string[] FileTextProcesorsStrArr;
            ErrorObj = null;
            int i = 0;
            string SearchableFileAlertXML = null;
            string ObjName = null;
            string WelbeZaXMLPath = null;
            try
            {
                WelbeZaXMLPath = Welbeza.ALCommon.GetConfigurationXMLPath() + "Welbeza.xml";
                // The extension is the text after the last dot, upper-cased: report.pdf gives PDF.
                // A name without a dot yields the whole name, because LastIndexOf returns -1 and
                // the substring starts at 0.
                ExtForFile = FileName.Substring((FileName.LastIndexOf(".")) + 1).ToUpper();
                FileWelbeZaXMLDoc = new XmlDocument();
                FileWelbeZaXMLDoc.Load(WelbeZaXMLPath);
                // Welbeza.xml in the configuration folder lists comma-separated EXTENSION values
                // under each TEXTPROCESSOR; it is loaded anew for every file.
                FileTextProcNodeList = FileWelbeZaXMLDoc.SelectNodes("Welbeza/TEXTCATALOGER/TEXTPROCESSORS/TEXTPROCESSOR/EXTENSION");
                if (FileTextProcNodeList.Count != 0)
                {
                    foreach (XmlNode FileTextProc in FileTextProcNodeList)
                    {
                        FileTextProcesorsStrArr = FileTextProc.InnerText.Split(',');
                        for (i = 0; i < FileTextProcesorsStrArr.Length; i++)
                        {
                            // The comparison is exact, case-sensitive and against the upper-cased
                            // extension, and the Split entries are not trimmed. The list therefore
                            // has to hold upper-case extensions without spaces, such as PDF,DOC.
                            if (string.Compare(ExtForFile, FileTextProcesorsStrArr[i]) == 0)
                            {
                                IsSearchableFile = true;
                                break;
                            }
                        }
                        if (IsSearchableFile == true)
                        {
                            break;
                        }
                    }
                }
                if (IsSearchableFile == true)
                {
                    // Only files of a searchable extension cost the two database lookups for the
                    // schema flag and the object name.
                    if ((ErrorObj = GetFileSearchability(ObjectTypeID, FieldName, ref IsFileSearchable)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }

                    if (IsFileSearchable == true)
                    {
                        // The object name is the type name of the ENTITY or FACET type; for other
                        // object types it stays null.
                        if ((ErrorObj = GetObjectName(ObjectTypeID, ObjectType, ref ObjName)) != null)
                        {
                            ErrorObj.TransactionId = TransactionID.ToString();
                            return ErrorObj;
                        }
                        if ((ErrorObj = FormSearchableFileAlert(FileID, ObjectID, ObjectType, ObjName, "NEW", SchemaID.ToString(), FieldName, FileName, FileSystemInterfaceObj, ref SearchableFileAlertXML)) != null)
                        {
                            ErrorObj.TransactionId = TransactionID.ToString();
                            return ErrorObj;
                        }

                        // The alert is written through the file data manager, alongside the
                        // ALFS_FILE row.
                        if ((ErrorObj = FILEDMObj.DataProvider.CreateRecord("ALENT_SEARCHABLE_FILE_ALERT", SearchableFileAlertXML)) != null)
                        {
                            OMError AssetOperationErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Writing into ALENT_SEARCHABLE_FILE_ALERT Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                            return AssetOperationErrorObj;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                OMError AssetOperationErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Writing into ALENT_SEARCHABLE_FILE_ALERT Failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetOperationErrorObj.TransactionId = TransactionID.ToString();
                return AssetOperationErrorObj;
            }
            return null;
        }

        /// <summary>
        /// After a file changes store, sets the ONMEDIASERVER and MEDIASERVERURL of its
        /// ALENT_SEARCHABLE_FILE_ALERT row to the given store. A file with no alert row is left
        /// alone, and null is returned.
        /// </summary>
        private OMError UpdateSearchableTextForFile(ulong FileID, FileSystemInterface FileSystemInterfaceObj)
        {
            string SearchableFileAlerXML = null;
            OMError ErrorObj = null;
            OMError AssetProErrorObj = null;
            XPathDocument xml_Document = null;
            XPathNavigator Node = null;
            try
            {
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, FileID.ToString(), OMConjunction.Or)) == null)
                {
                    ErrorObj = FILEDMObj.DataProvider.ReadRecord("SEARCHABLE_FILE_ALERT", "ALENT_SEARCHABLE_FILE_ALERT", null, ref SearchableFileAlerXML);
                }
                if (ErrorObj != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                if (string.IsNullOrEmpty(SearchableFileAlerXML))
                {
                    return null;
                }

                xml_Document = new XPathDocument(new StringReader(SearchableFileAlerXML));
                Node = xml_Document.CreateNavigator().SelectSingleNode("SEARCHABLE_FILE_ALERT");
                if (Node == null)
                {
                    return null;
                }
                SearchableFileAlerXML = null;
                // FormSearchableFileAlertForUpdate writes an empty MEDIASERVERURL for the local
                // store, so a pull from the media server clears the URL.
                ErrorObj = FormSearchableFileAlertForUpdate(FileID, FileSystemInterfaceObj, ref SearchableFileAlerXML);
                if (ErrorObj != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, FileID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALENT_SEARCHABLE_FILE_ALERT", SearchableFileAlerXML)) != null)
                    {
                        AssetProErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Updating searchable alert into ALENT_SEARCHABLE_FILE_ALERT Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProErrorObj;
                    }
                }
            }
            catch (Exception Ex)
            {
                AssetProErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Updating searchable alert into ALENT_SEARCHABLE_FILE_ALERT Failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProErrorObj.TransactionId = TransactionID.ToString();
                return AssetProErrorObj;
            }
            if (ErrorObj != null)
            {
                ErrorObj.TransactionId = TransactionID.ToString();
            }
            return ErrorObj;
        }

        /// <summary>
        /// Moves a stored file of this object into a newly allocated folder, or across stores when
        /// the OnMediaServer attribute differs from the file's own flag. For a move within one
        /// store, the order is: PREPARED log row with the old path as PARAM[0] and the new one as
        /// PARAM[1], ALFS_FILE PATH update, folder count decrement, then the physical move. Any
        /// step's error is wrapped as FileOperationFailed and stops the rest.
        /// </summary>
        private OMError MoveFile(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode)
        {
            OMError ConnErrorObj = null;
            OMError ErrorObj = null;
            FileSystemInterface FileSystemInterfaceObj = null;
            string strNewPath = null;
            string ParameterXml = null;
            string DurableLogXMLForfile = null;
            StringBuilder strSourcePath = null;
            StringBuilder strDestinationPath = null;
            StringBuilder strFileData = null;
            StringCollection Parameters = null;
            bool bIsOnMediaServer = false;
            bool useMediaServerAttribute = false;
            ulong FileId = 0;
            ulong ulObjectId = 0;
            bool bIsparsed = false;

            try
            {
                Parameters = new StringCollection();
                strDestinationPath = new StringBuilder(100);
                strSourcePath = new StringBuilder(100);

                // After this call the node holds the whole stored row, so PATH is the file's
                // current store folder and OBJECTID its current owner.
                if ((ErrorObj = GetExistingFileInfoForMove(ref FileNode, out FileId)) != null)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, "Failed to get file details", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                // A file owned by another object is refused. An unparsable OBJECTID reads as 0 and
                // is refused as well, unless ObjectID itself is 0.
                bIsparsed = ulong.TryParse(FileNode.SelectSingleNode("OBJECTID").InnerText, out ulObjectId);
                if (ObjectID != ulObjectId)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, "File belonging to another instance cannot be moved.", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                // The stored flag and the requested attribute are compared; when they differ,
                // PerformMediaServerOperation does the move as a push or a pull and its result is
                // returned.
                bIsOnMediaServer = CheckForMediaServer(FileNode);
                if (FileNode.Attributes.GetNamedItem("OnMediaServer") != null)
                {
                    bool.TryParse(FileNode.Attributes.GetNamedItem("OnMediaServer").Value, out useMediaServerAttribute);
                }
                else
                {
                    useMediaServerAttribute = bIsOnMediaServer;
                }

                if (bIsOnMediaServer != useMediaServerAttribute)
                {
                    if (useMediaServerAttribute)
                    {
                        ErrorObj = PerformMediaServerOperation(MediaServerOperationType.PUSHFILETOMEDIASERVER, FileOperations.MOVE, 0, ObjectID, ObjectTypeID, ref FileNode);
                    }
                    else
                    {
                        ErrorObj = PerformMediaServerOperation(MediaServerOperationType.PULLFILEFROMMEDIASERVER, FileOperations.MOVE, 0, ObjectID, ObjectTypeID, ref FileNode);
                    }
                    if (ErrorObj != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                    }
                    return ErrorObj;
                }

                if (FileNode.Attributes.GetNamedItem("MountPoint") != null)
                {
                    UserProvidedMountPoint = FileNode.Attributes.GetNamedItem("MountPoint").Value;
                }
                if (string.IsNullOrEmpty(UserProvidedMountPoint))
                {
                    UserProvidedMountPoint = m_UserMountPointForFileSystem;
                }
                // The store is chosen from the node, where the OnMediaServer attribute wins over
                // the row's ONMEDIASERVER.
                FileSystemInterfaceObj = GetFileSystemInterface(FileNode);
                if ((ErrorObj = GetFolderPath(ref strNewPath, FileSystemInterfaceObj)) != null)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to get destination folder path", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                // Without a MaxFileCount there are no counted folders: the file goes where CreateFile stores it then.
                if (string.IsNullOrEmpty(strNewPath))
                {
                    // MountPoint X:\Store\ loses its trailing backslash before one is added back,
                    // so it gives X:\Store\SYSYTEM_MOUNT_POINT either way. Media-server files use
                    // the installation directory directly.
                    strNewPath = (bIsOnMediaServer ? Welbeza.ALCommon.GetInstallationDir() : MountPoint.TrimEnd('\\') + @"\") + this.SYSYTEM_MOUNT_POINT;
                    if (!FileSystemInterfaceObj.IFileSystemInstance.IsFolderExists(strNewPath))
                    {
                        FileSystemInterfaceObj.IFileSystemInstance.CreateFolder(strNewPath);
                    }
                }

                // The paths are compared upper-cased, so x:\store\42 and X:\Store\42 count as the
                // same folder and the move is refused.
                if (strNewPath.ToUpper().CompareTo(FileNode.SelectSingleNode("PATH").InnerText.ToUpper()) == 0)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Destination path must be different from source path for move file operation.", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                // Both paths end in the file id, which does not change: X:\Store\42\9001 moves to
                // X:\Store\57\9001.
                strDestinationPath.AppendFormat(@"{0}\{1}", strNewPath, FileId);
                strSourcePath.AppendFormat(@"{0}\{1}", FileNode.SelectSingleNode("PATH").InnerText, FileId);
                Parameters.Add(strSourcePath.ToString());
                Parameters.Add(strDestinationPath.ToString());
                FormPamareterXML(Parameters, ref ParameterXml);
                FormDurableLogXML(TransactionID, "MoveFile", FileSystemInterfaceObj, ParameterXml, "PREPARED", ref DurableLogXMLForfile);
                // The log row is written before any row or file changes, so that a failure
                // afterwards leaves a row for rollback or recovery.
                if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXMLForfile)) != null)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                strFileData = new StringBuilder(200);
                // Only PATH is updated; the file keeps its id, name and other columns. The path
                // goes through TrimAndReplaceSpecialChars before being embedded in the XML.
                strFileData.Append(@"<FILE>
                                                        <PATH>" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(strNewPath) + @"</PATH>
                                                    </FILE>");
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, FileId.ToString(), OMConjunction.Or)) == null)
                {
                    ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALFS_FILE", strFileData.ToString());
                }
                if (ErrorObj != null)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to update file details", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                // The source folder's count goes down by one, balancing the increment that
                // GetFolderPath made for the destination.
                if ((ErrorObj = DecrementFolderCount(strSourcePath.ToString())) != null)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to update folder details", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                if ((ErrorObj = FileSystemInterfaceObj.IFileSystemInstance.MoveFile(strSourcePath.ToString(), strDestinationPath.ToString())) != null)
                {
                    ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"File move failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    ConnErrorObj.TransactionId = TransactionID.ToString();
                    return ConnErrorObj;
                }

                return null;
            }
            catch (Exception ErrObj)
            {
                ConnErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Exception thrown in MoveFile", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, ErrObj, null);
                ConnErrorObj.TransactionId = TransactionID.ToString();
                return ConnErrorObj;
            }
            finally
            {
                FileSystemInterfaceObj = null;
                strNewPath = null;
                ParameterXml = null;
                DurableLogXMLForfile = null;
                if (Parameters != null)
                {
                    Parameters.Clear();
                    Parameters = null;
                }
                if (strSourcePath != null)
                {
                    strSourcePath = strSourcePath.Remove(0, strSourcePath.Length);
                    strSourcePath = null;
                }
                if (strDestinationPath != null)
                {
                    strDestinationPath = strDestinationPath.Remove(0, strDestinationPath.Length);
                    strDestinationPath = null;
                }
                if (strFileData != null)
                {
                    strFileData = strFileData.Remove(0, strFileData.Length);
                    strFileData = null;
                }
            }
        }

        /// <summary>
        /// Moves or copies a file between the local store and the media server through
        /// FileTransferInfrastructure, then updates the rows to match. A COPY creates a new
        /// ALFS_FILE row and search alert under ulNewFileId. A MOVE updates the row's store columns
        /// and alert, deletes the old copy and lowers the old folder's count. A PREPARED log row is
        /// written before the transfer.
        /// </summary>
        private OMError PerformMediaServerOperation(MediaServerOperationType enumMoveFileOperations, FileOperations enumFileOperations,
            ulong ulNewFileId, ulong ulObjectId, ulong ulObjectTypeId, ref XmlNode FileNode)
        {
            XmlNode xmlNode_File_DestinationInfo = null;
            string strFileXml = null;
            string strNewFileXml = null;
            string strNewPath = null;
            string strParameterXML = null;
            string strDurableFileLogs = null;
            StringBuilder sbFileXML = null;
            StringCollection Parameters = null;
            FileTransferInfrastructure objTransferInfrastructure = null;
            FileSystemInterface FileSystemInterfaceObj = null;
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            ulong ulFileId = 0;
            string strTempPath = null;
            string strFileSize = null;
            try
            {
                // The node must carry the source file's nonzero FILEID, which MoveFile and
                // CreateFile ensure by rebuilding the node from the stored row.
                ulong.TryParse(FileNode.SelectSingleNode("FILEID").InnerText, out ulFileId);
                if (ulFileId == 0)
                {
                    ErrorObj = new OMError(OMErrorCodes.FileOperationFailed, "Invalid File Id", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                // The OnMediaServer attribute picks the destination store, both for the folder
                // allocation and for the row written afterwards.
                FileSystemInterfaceObj = GetFileSystemInterface(FileNode);
                if (FileNode.Attributes.GetNamedItem("MountPoint") != null)
                {
                    UserProvidedMountPoint = FileNode.Attributes.GetNamedItem("MountPoint").Value;
                }
                if (string.IsNullOrEmpty(UserProvidedMountPoint))
                {
                    UserProvidedMountPoint = m_UserMountPointForFileSystem;
                }
                // A destination folder is allocated, and counted, on the destination store's mount
                // point.
                if ((ErrorObj = GetFolderPath(ref strNewPath, FileSystemInterfaceObj)) != null)
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to get destination folder path", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }

                // DESTINATIONPATH gets the new id for a COPY and keeps the old one for a MOVE.
                // With folder X:\Store\57, new id 9100 and old id 9001, a copy goes to
                // X:\Store\57\9100 and a move to X:\Store\57\9001.
                xmlNode_File_DestinationInfo = FileNode.OwnerDocument.CreateElement(@"DESTINATIONPATH");
                if (enumFileOperations == FileOperations.COPY)
                {
                    xmlNode_File_DestinationInfo.InnerText = strNewPath + @"\" + ulNewFileId;
                }
                else
                {
                    xmlNode_File_DestinationInfo.InnerText = strNewPath + @"\" + ulFileId;
                }
                FileNode.AppendChild(xmlNode_File_DestinationInfo);
                // PATH becomes the full source path, so the node now carries both ends of the
                // transfer, and the log's PARAM[0] and PARAM[1] match them.
                FileNode.SelectSingleNode("PATH").InnerText = FileNode.SelectSingleNode("PATH").InnerText + @"\" + ulFileId;

                Parameters = new StringCollection();
                Parameters.Add(FileNode.SelectSingleNode("PATH").InnerText);
                Parameters.Add(FileNode.SelectSingleNode("DESTINATIONPATH").InnerText);
                FormPamareterXML(Parameters, ref strParameterXML);
                // The operation is logged as CopyFile or MoveFile; rollback reverses only MoveFile
                // rows by name.
                FormDurableLogXML(TransactionID, enumFileOperations == FileOperations.COPY ? "CopyFile" : "MoveFile", FileSystemInterfaceObj, strParameterXML, "PREPARED", ref strDurableFileLogs);
                if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", strDurableFileLogs)) != null)
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }
                // The node wrapped in FILECOLLECTION is the input to FileTransferInfrastructure:
                // SaveFile is called for a push and GetFile for a pull.
                strFileXml = "<FILECOLLECTION>" + FileNode.OuterXml + "</FILECOLLECTION>";
                // A transfer needs the tenant's media server to be activated; otherwise the step
                // fails, with the log row already written.
                if (ALCommon.IsMediaServerActivated(m_TenantName))
                {
                    objTransferInfrastructure = new FileTransferInfrastructure(null, UserID.ToString(), m_TenantName, null);
                    objTransferInfrastructure.UseMediaServer = true;
                    if (enumMoveFileOperations == MediaServerOperationType.PUSHFILETOMEDIASERVER)
                    {
                        strTempPath = objTransferInfrastructure.SaveFile(ref strFileXml);
                    }
                    else
                    {
                        strTempPath = objTransferInfrastructure.GetFile(ref strFileXml);
                    }
                }
                else
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Media Server is not activated", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, strTempPath);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }

                // An empty string from the transfer means success; any other text is returned as
                // the ErrorXML of a failed-operation error.
                if (string.IsNullOrEmpty(strTempPath))
                {
                    if (enumFileOperations == FileOperations.COPY)
                    {
                        // A COPY adds an ALFS_FILE row for the new id in the destination folder.
                        // OBJECTTYPE, SCHEMAID, NAME, DISPLAYNAME and DESCRIPTION must be present
                        // in the node, and GetExistingFileInfoForCopy puts them there.
                        if (FileNode.SelectSingleNode("FILESIZE") != null)
                        {
                            strFileSize = FileNode.SelectSingleNode("FILESIZE").InnerText;
                        }
                        //Insert a row into ALFS_File
                        FormFileXMLForCreate(ulNewFileId, ulObjectId, FileNode.SelectSingleNode("OBJECTTYPE").InnerText, FileNode.SelectSingleNode("SCHEMAID").InnerText, FileNode.SelectSingleNode("NAME").InnerText,
                                            FileNode.SelectSingleNode("DISPLAYNAME").InnerText, FileNode.SelectSingleNode("DESCRIPTION").InnerText,
                                            strNewPath, UserID, FileSystemInterfaceObj, strFileSize, ref strNewFileXml);
                        if ((ErrorObj = FILEDMObj.DataProvider.CreateRecord("ALFS_FILE", strNewFileXml)) != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"Writing into ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }

                        ErrorObj = AddSearchableTextForFile(ulNewFileId, ulObjectId, FileNode.SelectSingleNode("OBJECTTYPE").InnerText, ulObjectTypeId, FileNode.SelectSingleNode("NAME").InnerText, Convert.ToUInt64(FileNode.SelectSingleNode("SCHEMAID").InnerText), FileNode.SelectSingleNode("FIELDNAME").InnerText, FileSystemInterfaceObj);
                        if (ErrorObj != null)
                        {
                            ErrorObj.TransactionId = TransactionID.ToString();
                            return ErrorObj;
                        }
                    }
                    else if (enumFileOperations == FileOperations.MOVE)
                    {
                        sbFileXML = new StringBuilder(200);
                        // A MOVE writes the new folder and store into the row: TRUE with the
                        // store's URL for a push, FALSE with an empty URL for a pull.
                        if (enumMoveFileOperations == MediaServerOperationType.PUSHFILETOMEDIASERVER)
                        {
                            sbFileXML.Append(@"<FILE>
                                                        <PATH>" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(strNewPath) + @"</PATH>
                                                        <ONMEDIASERVER>TRUE</ONMEDIASERVER>
                                                        <MEDIASERVERURL>" + FileSystemInterfaceObj.MediaServerUrl + @"</MEDIASERVERURL>
                                                    </FILE>");
                        }
                        else
                        {
                            sbFileXML.Append(@"<FILE>
                                                        <PATH>" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(strNewPath) + @"</PATH>
                                                        <ONMEDIASERVER>FALSE</ONMEDIASERVER>
                                                        <MEDIASERVERURL></MEDIASERVERURL>
                                                    </FILE>");
                        }
                        if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, ulFileId.ToString(), OMConjunction.Or)) == null)
                        {
                            ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALFS_FILE", sbFileXML.ToString());
                        }
                        if (ErrorObj != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to update file details", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }

                        ErrorObj = UpdateSearchableTextForFile(ulFileId, FileSystemInterfaceObj);
                        if (ErrorObj != null)
                        {
                            return ErrorObj;
                        }

                        // The old copy is deleted through the store named by the node's
                        // ONMEDIASERVER element, ignoring the OnMediaServer attribute that chose
                        // the destination.
                        FileSystemInterfaceObj = GetFileSystemInterface(true, FileNode);

                        ErrorObj = FileSystemInterfaceObj.IFileSystemInstance.DeleteFile(FileNode.SelectSingleNode("PATH").InnerText);
                        if (ErrorObj != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to delete file", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }

                        // PATH now ends in the file id, so DecrementFolderCount cuts it back to
                        // the old folder and lowers that folder's count.
                        ErrorObj = DecrementFolderCount(FileNode.SelectSingleNode("PATH").InnerText);
                        if (ErrorObj != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"Failed to update folder details", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }

                    }
                }
                else
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"File move operation failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, strTempPath);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }
            }
            finally
            {
                xmlNode_File_DestinationInfo = null;
                strFileXml = null;
                strTempPath = null;
                strNewPath = null;
                strParameterXML = null;
                strDurableFileLogs = null;
                Parameters = null;
                objTransferInfrastructure = null;
                AssetProcessErrorObj = null;
                ErrorObj = null;
                FileSystemInterfaceObj = null;
                if (sbFileXML != null)
                {
                    sbFileXML = sbFileXML.Remove(0, sbFileXML.Length);
                    sbFileXML = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Works out what to do with a FILE node. A non-empty Operation attribute is used as given,
        /// in its own case, and callers upper-case it. Otherwise the result is CREATE, except when
        /// CopyFiles or MoveFiles is set and the node has a FILEID; then MOVE wins over COPY. The
        /// method always returns null.
        /// </summary>
        private OMError GetFileOperation(XmlNode xmlNode_File, out string strOperation)
        {
            strOperation = null;
            if (xmlNode_File.Attributes.GetNamedItem("Operation") != null)
            {
                strOperation = xmlNode_File.Attributes.GetNamedItem("Operation").Value;
            }
            if (string.IsNullOrEmpty(strOperation))
            {
                if (MoveFiles || CopyFiles)
                {
                    if (xmlNode_File.SelectSingleNode("FILEID") == null)
                    {
                        strOperation = "CREATE";
                    }
                    else if (MoveFiles)
                    {
                        strOperation = "MOVE";
                    }
                    else if (CopyFiles)
                    {
                        strOperation = "COPY";
                    }
                }
                else
                {
                    strOperation = "CREATE";
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up in ALOM_SCHEMA the SCHEMAID of FieldName on ObjectTypeID. SchemaID is left as
        /// it was when no row is found or a call reports an error, which is why callers start it at
        /// 0. Exceptions are rethrown.
        /// </summary>
        private OMError GetSchemaID(ulong ObjectTypeID, string FieldName, ref ulong SchemaID)
        {
            string strSchemaDetails = null;
            XmlDocument xmlDoc_Schema = null;
            try
            {
                xmlDoc_Schema = new XmlDocument();
                if (FILEDMObj.DataProvider.AddClause("OBJECTTYPEID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectTypeID.ToString(), OMConjunction.And) == null
                                && FILEDMObj.DataProvider.AddClause("FIELDNAME", OMFieldDataType.StringType, OMOperator.Equalto, FieldName, OMConjunction.Or) == null
                                && FILEDMObj.DataProvider.ReadRecord("SCHEMA", "ALOM_SCHEMA", null, ref strSchemaDetails) == null && strSchemaDetails != null)
                {
                    xmlDoc_Schema.LoadXml(strSchemaDetails);
                    SchemaID = Convert.ToUInt64(xmlDoc_Schema.SelectSingleNode("//SCHEMAID").InnerText);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the type name of an ENTITY or FACET type by its id, matching ObjectType
        /// case-insensitively. Any other ObjectType leaves ObjectName unchanged. An exception
        /// becomes a DBReadFailed error.
        /// </summary>
        private OMError GetObjectName(ulong ObjectTypeID, string ObjectType, ref string ObjectName)
        {
            OMError ErrorObj = null;
            string ObjDetails = null;
            XmlDocument xmlDoc_TypeData = null;

            try
            {
                xmlDoc_TypeData = new XmlDocument();
                if (string.Equals(ObjectType.ToUpper(), "ENTITY"))
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("ENTITYTYPEID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectTypeID.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("ENTITYTYPEDATA", "ALOM_ENTITYTYPE", null, ref ObjDetails)) == null && ObjDetails != null)
                        {
                            xmlDoc_TypeData.LoadXml(ObjDetails);
                            ObjectName = xmlDoc_TypeData.SelectSingleNode(@"ENTITYTYPEDATA/ENTITYTYPENAME").InnerText;
                        }
                    }
                }
                else if (string.Equals(ObjectType.ToUpper(), "FACET"))
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FACETTYPEID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectTypeID.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("FACETTYPEDATA", "ALOM_FACETTYPE", null, ref ObjDetails)) == null && ObjDetails != null)
                        {
                            xmlDoc_TypeData.LoadXml(ObjDetails);
                            ObjectName = xmlDoc_TypeData.SelectSingleNode(@"FACETTYPEDATA/FACETTYPENAME").InnerText;
                        }
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                ErrorObj = new OMError(OMErrorCodes.DBReadFailed, @"Read Record For Type Data Failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                ErrorObj.TransactionId = TransactionID.ToString();
                return ErrorObj;
            }
        }

        /// <summary>
        /// Reads the ISSEARCHFIELD flag of a field on an object type. Convert.ToBoolean accepts
        /// only the texts True and False in any case, so any other stored value throws and comes
        /// back as a DBReadFailed error. No row leaves IsFileSearchable unchanged.
        /// </summary>
        private OMError GetFileSearchability(ulong ObjectTypeID, string FieldName, ref bool IsFileSearchable)
        {
            OMError ErrorObj = null;
            string strSchemaInfo = null;
            XmlDocument xmlDoc_Schema = null;
            try
            {
                xmlDoc_Schema = new XmlDocument();
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTTYPEID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectTypeID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FIELDNAME", OMFieldDataType.StringType, OMOperator.Equalto, FieldName, OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("SCHEMA", "ALOM_SCHEMA", null, ref strSchemaInfo)) == null && strSchemaInfo != null)
                        {
                            xmlDoc_Schema.LoadXml(strSchemaInfo);
                            IsFileSearchable = Convert.ToBoolean(xmlDoc_Schema.SelectSingleNode("SCHEMA/ISSEARCHFIELD").InnerText);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorObj = new OMError(OMErrorCodes.DBReadFailed, @"Reading Searchability Details From Schema Table Failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, ex, @"");
                ErrorObj.TransactionId = TransactionID.ToString();
                return ErrorObj;
            }
        }

        /// <summary>
        /// Updates the file an object holds in a schema field, found by OBJECTID and the field's
        /// SCHEMAID. New content replaces the stored file after its old content is parked in the
        /// shadow folder. NAME, DISPLAYNAME and DESCRIPTION are written when non-empty, together
        /// with MODIFIEDBY and MODIFIEDON. Any exception becomes a DBUpdateFailed error.
        /// </summary>
        private OMError UpdateFile(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            StringBuilder sbOriginalFilePath = null;
            StringBuilder sbFileCopyPath = null;
            string ParameterXmlContent = null;
            StringCollection Parameters = null;
            string DLogXmlContent = null;
            string FileXmlContent = null;
            string FileName = null;
            string FilePath = null;
            string DisplayName = null;
            string Description = null;
            ulong SchemaID = 0;
            string AssetID = null;
            ulong RepositoryFileID = 0;
            string strRespositoryFilesInfo = null;
            XmlDocument xmlDoc_Files = null;

            try
            {
                Parameters = new StringCollection();
                sbOriginalFilePath = new StringBuilder();
                sbFileCopyPath = new StringBuilder();
                xmlDoc_Files = new XmlDocument();
                FileName = FileNode.SelectSingleNode("NAME").InnerText;
                AssetID = FileNode.SelectSingleNode("FIELDNAME").InnerText;
                // FIELDNAME is resolved to the SCHEMAID that identifies the file together with
                // ObjectID.
                GetSchemaID(ObjectTypeID, AssetID, ref SchemaID);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("FILE", "ALFS_FILE", null, ref strRespositoryFilesInfo)) == null)
                        {
                            if (strRespositoryFilesInfo != null)
                            {
                                xmlDoc_Files.LoadXml(strRespositoryFilesInfo);
                                RepositoryFileID = Convert.ToUInt64(xmlDoc_Files.SelectSingleNode("//FILEID").InnerText);
                                FilePath = xmlDoc_Files.SelectSingleNode("//PATH").InnerText;
                                // The stored file's full path is its folder plus its id, e.g.
                                // X:\Store\42\9001.
                                sbFileCopyPath.AppendFormat("{0}\\{1}", FilePath, RepositoryFileID);
                            }
                        }
                        else
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Reading ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                }

                if (FileNode.SelectNodes("DISPLAYNAME").Count > 0)
                {
                    DisplayName = FileNode.SelectSingleNode("DISPLAYNAME").InnerText;
                }

                if (FileNode.SelectNodes("DESCRIPTION").Count > 0)
                {
                    Description = FileNode.SelectSingleNode("DESCRIPTION").InnerText;
                }

                // New content is given by PATH. The current content is first copied to
                // SHADOW_FOLDER\TransactionID\FileID beside the store folder, then the new content
                // is copied over the stored file. The log row records the shadow copy as PARAM[0]
                // and the stored file as PARAM[1], so commit deletes the copy and rollback
                // restores it.
                if (FileNode.SelectNodes("PATH").Count > 0)
                {
                    sbOriginalFilePath.AppendFormat(@"{0}", FileNode.SelectSingleNode("PATH").InnerText);

                    StringBuilder sbTempFileCopyPath = new StringBuilder();
                    // The stored row's document element decides the store for the shadow folder,
                    // through its ONMEDIASERVER element.
                    string strShadowFolderPath = GetShadowFolderPath(FilePath, xmlDoc_Files.DocumentElement);
                    sbTempFileCopyPath.AppendFormat("{0}\\{1}", strShadowFolderPath, RepositoryFileID);

                    Parameters.Clear();
                    Parameters.Add(sbFileCopyPath.ToString());
                    Parameters.Add(sbTempFileCopyPath.ToString());
                    if ((ErrorObj = PerformOperation("CopyFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }

                    Parameters.Clear();
                    Parameters.Add(sbOriginalFilePath.ToString());
                    Parameters.Add(sbFileCopyPath.ToString());
                    if ((ErrorObj = PerformOperation("CopyFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }

                    Parameters.Clear();
                    Parameters.Add(sbTempFileCopyPath.ToString());
                    Parameters.Add(sbFileCopyPath.ToString());
                    FormPamareterXML(Parameters, ref ParameterXmlContent);
                    FormDurableLogXML(TransactionID, "UpdateFile", GetFileSystemInterface(FileNode), ParameterXmlContent, "PREPARED", ref DLogXmlContent);
                    if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DLogXmlContent)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }

                // FormFileXMLForUpdate leaves out empty values, so columns that were not given
                // keep what they hold.
                FormFileXMLForUpdate(FileName, DisplayName, Description, UserID, ref FileXmlContent);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, RepositoryFileID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALFS_FILE", FileXmlContent)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Updating ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Exception thrown in UpdateFile API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Same as the overload above, but the file is named directly by FileID instead of by
        /// object and field.
        /// </summary>
        private OMError UpdateFile(ulong FileID, ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            StringBuilder sbOriginalFilePath = null;
            StringBuilder sbFileCopyPath = null;
            string ParameterXmlContent = null;
            StringCollection Parameters = null;
            string DLogXmlContent = null;
            string FileXmlContent = null;
            string FileName = null;
            string FilePath = null;
            string DisplayName = null;
            string Description = null;
            ulong SchemaID = 0;
            string AssetID = null;
            string strRespositoryFilesInfo = null;
            XmlDocument xmlDoc_Files = null;

            try
            {
                Parameters = new StringCollection();
                sbOriginalFilePath = new StringBuilder();
                sbFileCopyPath = new StringBuilder();
                xmlDoc_Files = new XmlDocument();
                FileName = FileNode.SelectSingleNode("NAME").InnerText;
                AssetID = FileNode.SelectSingleNode("FIELDNAME").InnerText;
                GetSchemaID(ObjectTypeID, AssetID, ref SchemaID);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, FileID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("FILE", "ALFS_FILE", null, ref strRespositoryFilesInfo)) == null)
                    {
                        if (strRespositoryFilesInfo != null)
                        {
                            xmlDoc_Files.LoadXml(strRespositoryFilesInfo);
                            FilePath = xmlDoc_Files.SelectSingleNode("PATH").InnerText;
                            sbFileCopyPath.AppendFormat("{0}\\{1}", FilePath, FileID);
                        }
                        else
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Reading ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                }

                if (FileNode.SelectNodes("DISPLAYNAME").Count > 0)
                {
                    DisplayName = FileNode.SelectSingleNode("DISPLAYNAME").InnerText;
                }

                if (FileNode.SelectNodes("DESCRIPTION").Count > 0)
                {
                    Description = FileNode.SelectSingleNode("DESCRIPTION").InnerText;
                }

                if (FileNode.SelectNodes("PATH").Count > 0)
                {
                    sbOriginalFilePath.AppendFormat(@"{0}", FileNode.SelectSingleNode("PATH").InnerText);

                    StringBuilder sbTempFileCopyPath = new StringBuilder();
                    string strShadowFolderPath = GetShadowFolderPath(FilePath, xmlDoc_Files.DocumentElement);
                    sbTempFileCopyPath.AppendFormat("{0}\\{1}", strShadowFolderPath, FileID);

                    Parameters.Clear();
                    Parameters.Add(sbFileCopyPath.ToString());
                    Parameters.Add(sbTempFileCopyPath.ToString());
                    if ((ErrorObj = PerformOperation("CopyFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }

                    Parameters.Clear();
                    Parameters.Add(sbOriginalFilePath.ToString());
                    Parameters.Add(sbFileCopyPath.ToString());
                    if ((ErrorObj = PerformOperation("CopyFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }

                    Parameters.Clear();
                    Parameters.Add(sbTempFileCopyPath.ToString());
                    Parameters.Add(sbFileCopyPath.ToString());
                    FormPamareterXML(Parameters, ref ParameterXmlContent);
                    FormDurableLogXML(TransactionID, "UpdateFile", GetFileSystemInterface(FileNode), ParameterXmlContent, "PREPARED", ref DLogXmlContent);
                    if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DLogXmlContent)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }

                FormFileXMLForUpdate(FileName, DisplayName, Description, UserID, ref FileXmlContent);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, FileID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALFS_FILE", FileXmlContent)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Updating ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.DBUpdateFailed, @"Exception thrown in UpdateFile API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Deletes the file an object holds in a schema field. The stored file is moved into the
        /// shadow folder, a PREPARED DeleteFile log row is written with the stored path as PARAM[0]
        /// and the shadow path as PARAM[1], and the ALFS_FILE row is deleted and the folder count
        /// lowered. Commit later removes the parked copy, and rollback moves it back. No matching
        /// row gives a ResultSetEmpty error.
        /// </summary>
        private OMError DeleteFile(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            string RepositoryFilePath = null;
            StringBuilder sbFilePath = null;
            string FileName = null;
            StringCollection Parameters = null;
            string ParameterXmlContent = null;
            string DLogXmlContent = null;
            ulong SchemaID = 0;
            string AssetID = null;
            ulong RepositoryFileID = 0;
            string ExistingFileInfo = null;
            XmlDocument xmlDoc_ObjInfo = null;

            try
            {
                sbFilePath = new StringBuilder();
                xmlDoc_ObjInfo = new XmlDocument();
                Parameters = new StringCollection();

                if (FileNode.SelectSingleNode("NAME") != null)
                {
                    FileName = FileNode.SelectSingleNode("NAME").InnerText;
                }
                // The field is given by FIELDNAME, which is resolved to a SCHEMAID, or else
                // directly by a SCHEMAID element.
                if (FileNode.SelectSingleNode("FIELDNAME") != null)
                {
                    AssetID = FileNode.SelectSingleNode("FIELDNAME").InnerText;
                    GetSchemaID(ObjectTypeID, AssetID, ref SchemaID);
                }
                else
                {
                    SchemaID = Convert.ToUInt64(FileNode.SelectSingleNode("SCHEMAID").InnerText);
                }

                // With a NAME the file is matched by object, schema and name; without one, by
                // object and schema alone.
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.And)) == null)
                {
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.And)) == null)
                        {
                            ErrorObj = FILEDMObj.DataProvider.AddClause("NAME", OMFieldDataType.StringType, OMOperator.Equalto, FileName, OMConjunction.Or);
                        }
                    }
                    else
                    {
                        ErrorObj = FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.Or);
                    }
                    if (ErrorObj == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("ROOT", "ALFS_FILE", null, ref ExistingFileInfo)) == null)
                        {
                            if (ExistingFileInfo != null)
                            {
                                xmlDoc_ObjInfo.LoadXml(ExistingFileInfo);
                                RepositoryFileID = Convert.ToUInt64(xmlDoc_ObjInfo.SelectSingleNode("//FILEID").InnerText);
                                RepositoryFilePath = xmlDoc_ObjInfo.SelectSingleNode("//PATH").InnerText;
                                sbFilePath.AppendFormat(@"{0}\{1}", RepositoryFilePath, RepositoryFileID);
                            }
                        }
                        else
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Reading ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                }
                if (sbFilePath.Length > 0)
                {
                    StringBuilder sbTempFilePath = new StringBuilder();
                    string strShadowFolderPath = GetShadowFolderPath(RepositoryFilePath, xmlDoc_ObjInfo.DocumentElement);
                    sbTempFilePath.AppendFormat("{0}\\{1}", strShadowFolderPath, RepositoryFileID);

                    Parameters.Clear();
                    Parameters.Add(sbFilePath.ToString());
                    Parameters.Add(sbTempFilePath.ToString());
                    // The stored file is moved into this transaction's shadow folder, e.g.
                    // X:\Store\42\9001 to X:\Store\SHADOW_FOLDER\7\9001.
                    if ((ErrorObj = PerformOperation("MoveFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                    {
                        // The shadow path can already be taken, for example when an UpdateFile
                        // earlier in the same transaction parked this file's previous content
                        // there. The stored file is then simply deleted, and the earlier shadow
                        // copy stays.
                        if (ErrorObj.Serialize().Contains("System.IO.IOException: Cannot create a file when that file already exists."))
                        {
                            IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(FileNode).IFileSystemInstance;
                            if (tmpFilsSystemInstance.IsFileExists(sbFilePath.ToString()))
                            {
                                Parameters.Clear();
                                Parameters.Add(sbFilePath.ToString());
                                PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance);
                            }
                            else
                            {
                                if (ErrorObj != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                }
                                return ErrorObj;
                            }
                        }
                        else if (ErrorObj.Serialize().Contains("System.IO.FileNotFoundException: Could not find file"))
                        {
                            // A file-not-found failure while the stored file is still present is
                            // retried as a copy into the shadow folder followed by a delete of the
                            // stored file.
                            IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(FileNode).IFileSystemInstance;
                            if (tmpFilsSystemInstance.IsFileExists(sbFilePath.ToString()))
                            {
                                if ((ErrorObj = tmpFilsSystemInstance.CopyFile(sbFilePath.ToString(), sbTempFilePath.ToString())) == null)
                                {
                                    if ((ErrorObj = tmpFilsSystemInstance.DeleteFile(sbFilePath.ToString())) != null)
                                    {
                                        if (ErrorObj != null)
                                        {
                                            ErrorObj.TransactionId = TransactionID.ToString();
                                        }
                                        return ErrorObj;
                                    }
                                }
                                else
                                {
                                    if (ErrorObj != null)
                                    {
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                    }
                                    return ErrorObj;
                                }
                            }
                            else
                            {
                                if (ErrorObj != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                }
                                return ErrorObj;
                            }
                        }
                        else
                        {
                            if (ErrorObj != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                            }
                            return ErrorObj;
                        }
                    }

                    Parameters.Clear();
                    Parameters.Add(sbFilePath.ToString());
                    Parameters.Add(sbTempFilePath.ToString());
                    FormPamareterXML(Parameters, ref ParameterXmlContent);
                    // The log row is written after the file has been parked.
                    FormDurableLogXML(TransactionID, "DeleteFile", GetFileSystemInterface(FileNode), ParameterXmlContent, "PREPARED", ref DLogXmlContent);
                    if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DLogXmlContent)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }

                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, RepositoryFileID.ToString(), OMConjunction.Or)) == null)
                    {
                        // The row is deleted through the file data manager, so it is restored with
                        // the caller's transaction if that is undone.
                        if ((ErrorObj = FILEDMObj.DataProvider.DeleteRecord("ALFS_FILE")) != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Delete on ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }

                    // The folder's count is lowered, which can turn a FULL folder AVAILABLE again.
                    DecrementFolderCount(sbFilePath.ToString());
                }
                else
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.ResultSetEmpty, @"File not found", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Exception thrown in DeleteFile API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }
        #endregion
        #region Binder methods
        /// <summary>
        /// Creates a binder for an object's field with a fresh BinderID and its files. When no file
        /// carries a SEQUENCEORDER, the files are numbered 1, 2, 3 in document order.
        /// FileBinderOperations then creates each file and its association.
        /// </summary>
        private OMError CreateBinder(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode BinderNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            ulong SchemaID = 0;
            ulong BinderID = 0;
            string BinderName = null;
            string FieldName = null;
            string BinderXmlContent = null;
            string Description = null;
            XmlNodeList xmlNodeList_Files = null;
            XmlNode xmlNode_Bind = null;
            XmlNode xmlNode_SequenceOrderNo = null;
            try
            {
                UniqueID.Read(ref BinderID);
                BinderName = BinderNode.SelectSingleNode("NAME").InnerText;
                FieldName = BinderNode.SelectSingleNode("FIELDNAME").InnerText;
                GetSchemaID(ObjectTypeID, FieldName, ref SchemaID);

                if (BinderNode.SelectNodes("DESCRIPTION").Count > 0)
                {
                    Description = BinderNode.SelectSingleNode("DESCRIPTION").InnerText;
                }

                // The binder row gets CREATEDBY and CREATEDON, because ModifiedBy 0 leaves out the
                // modified fields.
                FormBinderXML(BinderID, BinderName, ObjectID, ObjectType, Description, SchemaID, UserID, 0, ref BinderXmlContent);

                if ((ErrorObj = FILEDMObj.DataProvider.CreateRecord("ALFS_BINDER", BinderXmlContent)) != null)
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.BinderCreationFailed, @"Writing into ALFS_BINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }

                xmlNodeList_Files = BinderNode.SelectNodes("FILE");

                // Numbering happens only when no file has a SEQUENCEORDER. If some files have one,
                // the others are not numbered, and FileBinderOperations refuses them as invalid.
                if (BinderNode.SelectNodes("FILE/SEQUENCEORDER").Count == 0)
                {
                    // The counter starts at 1 and matches the files' positions, so three files get
                    // 1, 2 and 3.
                    for (int iCtr = 1; iCtr <= xmlNodeList_Files.Count; iCtr++)
                    {
                        xmlNode_Bind = xmlNodeList_Files[iCtr - 1];
                        xmlNode_SequenceOrderNo = xmlNode_Bind.OwnerDocument.CreateElement("SEQUENCEORDER");
                        xmlNode_SequenceOrderNo.InnerText = iCtr.ToString();
                        xmlNode_Bind.AppendChild(xmlNode_SequenceOrderNo);
                    }
                }

                if ((ErrorObj = FileBinderOperations(BinderID, ObjectID, ObjectType, ObjectTypeID, xmlNodeList_Files)) != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }

                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderCreationFailed, @"Exception thrown in CreateBinder API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Updates the binder an object holds in a field, found by OBJECTID and SCHEMAID: its name
        /// and description are rewritten with MODIFIEDBY and MODIFIEDON. New files without a
        /// SEQUENCEORDER are numbered after the highest order already stored, and
        /// FileBinderOperations then processes every file.
        /// </summary>
        private OMError UpdateBinder(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode BinderNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            ulong SchemaID = 0;
            ulong BinderID = 0;
            string BinderName = null;
            string FieldName = null;
            string Description = null;
            XmlNodeList xmlNodeList_BinderFiles = null;
            string strBinderDetails = null;
            XmlDocument xmlDoc_BinderInfo = null;
            ulong MaxSequenceOrder = 0;
            string strOperation;
            XmlNode xmlNode_SequenceOrderNo = null;

            try
            {
                xmlDoc_BinderInfo = new XmlDocument();
                FieldName = BinderNode.SelectSingleNode("FIELDNAME").InnerText;
                GetSchemaID(ObjectTypeID, FieldName, ref SchemaID);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("BINDER", "ALFS_BINDER", null, ref strBinderDetails)) == null)
                        {
                            if (strBinderDetails != null)
                            {
                                xmlDoc_BinderInfo.LoadXml(strBinderDetails);
                                BinderID = Convert.ToUInt64(xmlDoc_BinderInfo.SelectSingleNode("//BINDERID").InnerText);
                            }
                            else
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderUpdateFailed, @"Reading ALFS_BINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }
                        }
                    }
                }

                BinderName = BinderNode.SelectSingleNode("NAME").InnerText;

                if (BinderNode.SelectNodes("DESCRIPTION").Count > 0)
                {
                    Description = BinderNode.SelectSingleNode("DESCRIPTION").InnerText;
                }

                // CreatedBy is passed as 0 and ModifiedBy as UserID, so only the modified fields
                // are written.
                FormBinderXML(BinderID, BinderName, ObjectID, ObjectType, Description, SchemaID, 0, UserID, ref strBinderDetails);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, BinderID.ToString(), OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALFS_BINDER", strBinderDetails)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.BinderUpdateFailed, @"Updating ALFS_BINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }
                xmlNodeList_BinderFiles = BinderNode.SelectNodes("FILE");

                // The highest stored order is read once, before any file is processed.
                if ((ErrorObj = GetMaxSequenceOrder(BinderID, ref MaxSequenceOrder)) != null)
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.BinderUpdateFailed, @"Updating ALFS_BINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }

                foreach (XmlNode FileNode in xmlNodeList_BinderFiles)
                {
                    strOperation = null;
                    if (FileNode.Attributes.GetNamedItem("Operation") != null)
                    {
                        strOperation = FileNode.Attributes.GetNamedItem("Operation").Value;
                    }
                    // Files with no Operation attribute, or with CREATE, that lack a SEQUENCEORDER
                    // are numbered from the stored maximum: with a maximum of 5, two new files get
                    // 6 and 7.
                    if (strOperation == null || strOperation.ToUpper() == "CREATE")
                    {
                        if (FileNode.SelectNodes("SEQUENCEORDER").Count == 0)
                        {
                            MaxSequenceOrder++;
                            xmlNode_SequenceOrderNo = FileNode.OwnerDocument.CreateElement("SEQUENCEORDER");
                            xmlNode_SequenceOrderNo.InnerText = MaxSequenceOrder.ToString();
                            FileNode.AppendChild(xmlNode_SequenceOrderNo);
                        }
                    }
                }

                if ((ErrorObj = FileBinderOperations(BinderID, ObjectID, ObjectType, ObjectTypeID, xmlNodeList_BinderFiles)) != null)
                {
                    ErrorObj.TransactionId = TransactionID.ToString();
                    return ErrorObj;
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderCreationFailed, @"Exception thrown in UpdateBinder API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Deletes the binder an object holds in a field and named by NAME, together with each of
        /// its files through DeleteFile, and then its association rows and its binder row.
        /// </summary>
        private OMError DeleteBinder(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode BinderNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            ulong SchemaID = 0;
            string FieldName = null;
            XmlNodeList xmlNodeList_Files = null;
            string BinderFileNodes = null;
            string BinderName = null;
            string strBinderID = null;
            XmlDocument xmlDoc_Binder = null;
            XmlDocument xmlDoc_Files = null;
            string strBinderDetails = null;

            try
            {
                XmlDocument xmlDoc_MediaServerFileInfo = new XmlDocument();
                XmlDocument xmlDoc_BinderInfo = new XmlDocument();
                xmlDoc_Files = new XmlDocument();
                xmlDoc_Binder = new XmlDocument();

                BinderName = BinderNode.SelectSingleNode("NAME").InnerText;
                FieldName = BinderNode.SelectSingleNode("FIELDNAME").InnerText;
                GetSchemaID(ObjectTypeID, FieldName, ref SchemaID);

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("OBJECTID", OMFieldDataType.IntegerType, OMOperator.Equalto, ObjectID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SCHEMAID", OMFieldDataType.IntegerType, OMOperator.Equalto, SchemaID.ToString(), OMConjunction.And)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.AddClause("NAME", OMFieldDataType.StringType, OMOperator.Equalto, BinderName, OMConjunction.Or)) == null)
                        {
                            if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("ROOT", "ALFS_BINDER", null, ref strBinderDetails)) == null)
                            {
                                if (strBinderDetails != null)
                                {
                                    xmlDoc_BinderInfo.LoadXml(strBinderDetails);
                                    strBinderID = xmlDoc_BinderInfo.SelectSingleNode("//BINDERID").InnerText;
                                }
                                else
                                {
                                    AssetProcessErrorObj = new OMError(OMErrorCodes.BinderDeletionFailed, @"Reading ALFS_BINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                    return AssetProcessErrorObj;
                                }
                            }
                        }
                    }
                }

                // The binder's file ids come back as (31,32), or as an empty string when it has
                // none.
                GetBinderFileIDs(Convert.ToUInt64(strBinderID), ref BinderFileNodes);

                if (BinderFileNodes.Length > 0)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.ContainedIn, BinderFileNodes.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadAllRecord("FILE", "ALFS_FILE", null, ref strBinderDetails)) == null)
                        {
                            if (strBinderDetails != null)
                            {
                                xmlDoc_Files.LoadXml(strBinderDetails);
                                xmlNodeList_Files = xmlDoc_Files.SelectNodes("//FILE");

                                if (xmlNodeList_Files.Count > 0)
                                {
                                    foreach (XmlNode FileNode in xmlNodeList_Files)
                                    {
                                        // Each ALFS_FILE row node is passed as the FILE node.
                                        // DeleteFile takes the schema from its FIELDNAME, when the
                                        // row has one, or else from its SCHEMAID, and takes the
                                        // store from its ONMEDIASERVER element.
                                        if ((ErrorObj = DeleteFile(ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                                        {
                                            ErrorObj.TransactionId = TransactionID.ToString();
                                            return ErrorObj;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.BinderDeletionFailed, @"Reading ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                }

                // The association rows are deleted before the binder row.
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, strBinderID, OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.DeleteRecord("ALFS_ASSOFILEBINDER")) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.BinderDeletionFailed, @"Delete on ALFS_ASSOFILEBINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, strBinderID, OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.DeleteRecord("ALFS_BINDER")) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.BinderDeletionFailed, @"Delete on ALFS_BINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderDeletionFailed, @"Exception thrown in DeleteBinder API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Returns the highest SEQUENCEORDER of a binder's associations, e.g. orders 1, 2 and 5
        /// give 5. With no rows, MAX yields an empty value, which becomes 0. A query error is
        /// returned stamped with TransactionID.
        /// </summary>
        private OMError GetMaxSequenceOrder(ulong BinderID, ref ulong MaxSequenceOrder)
        {
            OMError ErrObj = null;
            StringBuilder strSearchQuery = null;
            string FileDetails = null;
            XmlDocument xmlDoc_FileDetail = null;
            try
            {
                strSearchQuery = new StringBuilder();
                strSearchQuery.AppendFormat(@"Select MAX(SEQUENCEORDER) as MAXSEQUENCEORDER from ALFS_ASSOFILEBINDER where BINDERID = {0}", BinderID);
                if ((ErrObj = FILEDMObj.DataProvider.ExecuteQuery(strSearchQuery.ToString(), "ASSOFILEBINDER", ref FileDetails)) == null)
                {
                    if (FileDetails != null)
                    {
                        xmlDoc_FileDetail = new XmlDocument();
                        xmlDoc_FileDetail.LoadXml(FileDetails);
                        if (xmlDoc_FileDetail.SelectSingleNode("//MAXSEQUENCEORDER").InnerText != null && xmlDoc_FileDetail.SelectSingleNode("//MAXSEQUENCEORDER").InnerText != "")
                        {
                            MaxSequenceOrder = Convert.ToUInt64(xmlDoc_FileDetail.SelectSingleNode("//MAXSEQUENCEORDER").InnerText);
                        }
                        else
                        {
                            MaxSequenceOrder = 0;
                        }
                    }
                    else
                    {
                        MaxSequenceOrder = 0;
                    }
                }
                else
                {
                    ErrObj.TransactionId = TransactionID.ToString();
                    return ErrObj;
                }
                return null;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Builds a list of a binder's association file ids in parentheses for a ContainedIn
        /// clause, e.g. (31,32). It is an empty string when the read fails or the binder has no
        /// files, and callers test its length.
        /// </summary>
        private OMError GetBinderFileIDs(ulong BinderID, ref string FileIDs)
        {
            StringBuilder strBinderFiles = null;
            string AssetDetails = null;
            XmlNodeList xmlNodeList_BinderDetails = null;
            string Seperator = null;
            XmlDocument xmlDoc_BinderDetails = null;
            try
            {
                strBinderFiles = new StringBuilder();
                xmlDoc_BinderDetails = new XmlDocument();

                if (FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, BinderID.ToString(), OMConjunction.Or) == null
                                && FILEDMObj.DataProvider.ReadAllRecord("ROOT", "ALFS_ASSOFILEBINDER", null, ref AssetDetails) == null && AssetDetails != null)
                {
                    xmlDoc_BinderDetails.LoadXml(AssetDetails);
                    xmlNodeList_BinderDetails = xmlDoc_BinderDetails.SelectNodes("//FILEID");
                    if (xmlNodeList_BinderDetails.Count > 0)
                    {
                        strBinderFiles.Append(@"(");
                        foreach (XmlNode FileNode in xmlNodeList_BinderDetails)
                        {
                            strBinderFiles.AppendFormat("{0}{1}", Seperator, FileNode.InnerText);
                            Seperator = ",";
                        }
                        strBinderFiles.Append(@")");
                    }
                }
                FileIDs = strBinderFiles.ToString();
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Applies each binder FILE by operation. Create and copy need a positive SEQUENCEORDER,
        /// create the file with a fresh id and associate it at that order. Delete needs the order,
        /// deletes the file at that position and its association. Move goes to MoveFile. The first
        /// error stops the loop, and any exception becomes a BatchFailedPartially error.
        /// </summary>
        private OMError FileBinderOperations(ulong BinderID, ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNodeList FileNodes)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            string strOperation;
            ulong NewFileID = 0;
            XmlNode xmlNode_SequenceOrderNo = null;
            ulong sequenceOrder = 0;
            try
            {
                foreach (XmlNode FileNode in FileNodes)
                {
                    sequenceOrder = 0;
                    // SEQUENCEORDER is read and then removed from the node before the node reaches
                    // CreateFile, MoveFile or DeleteBinderFile. An unparsable value reads as 0 and
                    // is refused for create and delete.
                    xmlNode_SequenceOrderNo = FileNode.SelectSingleNode("SEQUENCEORDER");
                    if (xmlNode_SequenceOrderNo != null)
                    {
                        ulong.TryParse(xmlNode_SequenceOrderNo.InnerText, out sequenceOrder);
                        FileNode.RemoveChild(xmlNode_SequenceOrderNo);
                    }

                    strOperation = null;

                    if ((ErrorObj = GetFileOperation(FileNode, out strOperation)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }
                    // Any operation other than DELETE and MOVE, including UPDATE, takes the create
                    // branch.
                    switch (strOperation.ToUpper())
                    {
                        case "CREATE":
                        case "COPY":
                        default:
                            if (sequenceOrder <= 0)
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"File creation within Binder Failed - Sequence Order is invalid", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }
                            UniqueID.Read(ref NewFileID);
                            if ((ErrorObj = CreateFile(NewFileID, ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.DBWriteFailed, @"File creation within Binder Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }

                            // The association row ties the new file to the binder at its order.
                            if ((ErrorObj = AssociateFileWithBinder(BinderID, NewFileID, sequenceOrder)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        case "DELETE":
                            if (sequenceOrder <= 0)
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Deleting file from Binder Failed - Sequence Order is invalid", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }

                            if ((ErrorObj = DeleteBinderFile(ObjectID, ObjectType, ObjectTypeID, FileNode, BinderID, sequenceOrder)) != null)
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Deleting file from Binder Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }

                            // The association row goes only after the file itself was deleted.
                            if ((ErrorObj = DeleteFileBinderAssociation(BinderID, sequenceOrder)) != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                                return ErrorObj;
                            }
                            break;

                        case "MOVE":
                            if ((ErrorObj = MoveFile(ObjectID, ObjectType, ObjectTypeID, FileNode)) != null)
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.FileOperationFailed, @"File move within Binder failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }
                            break;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BatchFailedPartially, @"Exception thrown in FileBinderOperations API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Deletes the file at one position of a binder. The association row for the binder and
        /// order gives the FILEID, and the ALFS_FILE row gives its folder. The file is then parked,
        /// logged and its row deleted exactly as in DeleteFile; the association row is left for the
        /// caller. A position without a file gives a ResultSetEmpty error.
        /// </summary>
        private OMError DeleteBinderFile(ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode, ulong BinderID, ulong SequenceOrder)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            string RepositoryFilePath = null;
            string RepositoryFileID = null;
            string ParameterXmlContent = null;
            string DLogXmlContent = null;
            string DynamicSQL = null;
            XmlDocument xmlDoc_File = null;
            StringBuilder sbFilePath = null;
            StringCollection Parameters = null;
            try
            {
                sbFilePath = new StringBuilder();
                Parameters = new StringCollection();

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, BinderID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SEQUENCEORDER", OMFieldDataType.IntegerType, OMOperator.Equalto, SequenceOrder.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("ROOT", "ALFS_ASSOFILEBINDER", null, ref DynamicSQL)) == null && DynamicSQL != null)
                        {
                            xmlDoc_File = new XmlDocument();
                            xmlDoc_File.LoadXml(DynamicSQL);
                            RepositoryFileID = xmlDoc_File.SelectSingleNode("//FILEID").InnerText;
                            DynamicSQL = null;
                            if (RepositoryFileID != null)
                            {
                                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, RepositoryFileID, OMConjunction.Or)) == null)
                                {
                                    if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("ROOT", "ALFS_FILE", null, ref DynamicSQL)) == null)
                                    {
                                        xmlDoc_File.LoadXml(DynamicSQL);
                                        RepositoryFilePath = xmlDoc_File.SelectSingleNode("//PATH").InnerText;
                                        sbFilePath.AppendFormat("{0}\\{1}", RepositoryFilePath, RepositoryFileID);
                                    }
                                }
                            }
                        }
                    }
                }
                if (sbFilePath.Length > 0)
                {
                    StringBuilder sbTempFilePath = new StringBuilder();
                    // The shadow folder is chosen from the stored row's folder and ONMEDIASERVER
                    // element.
                    string strShadowFolderPath = GetShadowFolderPath(RepositoryFilePath, xmlDoc_File.DocumentElement);
                    sbTempFilePath.AppendFormat("{0}\\{1}", strShadowFolderPath, RepositoryFileID);

                    Parameters.Clear();
                    Parameters.Add(sbFilePath.ToString());
                    Parameters.Add(sbTempFilePath.ToString());
                    // The move into the shadow folder falls back by exception text exactly as in
                    // DeleteFile.
                    if ((ErrorObj = PerformOperation("MoveFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance)) != null)
                    {
                        if (ErrorObj.Serialize().Contains("System.IO.IOException: Cannot create a file when that file already exists."))
                        {
                            IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(FileNode).IFileSystemInstance;
                            if (tmpFilsSystemInstance.IsFileExists(sbFilePath.ToString()))
                            {
                                Parameters.Clear();
                                Parameters.Add(sbFilePath.ToString());
                                PerformOperation("DeleteFile", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance);
                            }
                            else
                            {
                                if (ErrorObj != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                }
                                return ErrorObj;
                            }
                        }
                        else if (ErrorObj.Serialize().Contains("System.IO.FileNotFoundException: Could not find file"))
                        {
                            IFileSystem tmpFilsSystemInstance = GetFileSystemInterface(FileNode).IFileSystemInstance;
                            if (tmpFilsSystemInstance.IsFileExists(sbFilePath.ToString()))
                            {
                                if ((ErrorObj = tmpFilsSystemInstance.CopyFile(sbFilePath.ToString(), sbTempFilePath.ToString())) == null)
                                {
                                    if ((ErrorObj = tmpFilsSystemInstance.DeleteFile(sbFilePath.ToString())) != null)
                                    {
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                        return ErrorObj;
                                    }
                                }
                                else
                                {
                                    if (ErrorObj != null)
                                    {
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                    }
                                    return ErrorObj;
                                }
                            }
                            else
                            {
                                if (ErrorObj != null)
                                {
                                    ErrorObj.TransactionId = TransactionID.ToString();
                                }
                                return ErrorObj;
                            }
                        }
                        else
                        {
                            if (ErrorObj != null)
                            {
                                ErrorObj.TransactionId = TransactionID.ToString();
                            }
                            return ErrorObj;
                        }

                    }

                    Parameters.Clear();
                    Parameters.Add(sbFilePath.ToString());
                    Parameters.Add(sbTempFilePath.ToString());
                    FormPamareterXML(Parameters, ref ParameterXmlContent);
                    FormDurableLogXML(TransactionID, "DeleteFile", GetFileSystemInterface(FileNode), ParameterXmlContent, "PREPARED", ref DLogXmlContent);
                    if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DLogXmlContent)) != null)
                    {
                        AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Writing into ALFS_DURABLELOG Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                        AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                        return AssetProcessErrorObj;
                    }

                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, RepositoryFileID, OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.DeleteRecord("ALFS_FILE")) != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Delete on ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                    // The folder count is lowered as in DeleteFile.
                    DecrementFolderCount(sbFilePath.ToString());
                }
                else
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.ResultSetEmpty, @"File not found", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.Error, null, null);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.DBDeleteFailed, @"Exception thrown in DeleteBinderFile API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Locates a binder's file by NAME among the binder's FILEIDs and updates it through the
        /// FILEID overload of UpdateFile.
        /// </summary>
        private OMError UpdateBinderFile(ulong BinderID, ulong ObjectID, string ObjectType, ulong ObjectTypeID, XmlNode FileNode)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            string BinderFileID = null;
            string FileName = null;
            string FileDetails = null;
            ulong FileID = 0;
            XmlDocument xmlDoc_FileInfo = null;
            try
            {
                xmlDoc_FileInfo = new XmlDocument();

                GetBinderFileIDs(BinderID, ref BinderFileID);
                FileName = FileNode.SelectSingleNode("//NAME").InnerText;
                if (BinderFileID.Length > 0)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.ContainedIn, BinderFileID, OMConjunction.And)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.AddClause("NAME", OMFieldDataType.StringType, OMOperator.Equalto, FileName, OMConjunction.Or)) == null)
                        {
                            if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("FILE", "ALFS_FILE", null, ref FileDetails)) == null)
                            {
                                if (FileDetails != null)
                                {
                                    xmlDoc_FileInfo.LoadXml(FileDetails);
                                    FileID = Convert.ToUInt64(xmlDoc_FileInfo.SelectSingleNode("//FILEID").InnerText);
                                    UpdateFile(FileID, ObjectID, ObjectType, ObjectTypeID, FileNode);
                                }
                                else
                                {
                                    AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileUpdateFailed, @"Reading ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                    return AssetProcessErrorObj;
                                }
                            }
                            else
                            {
                                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileUpdateFailed, @"Reading ALFS_FILE Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                                return AssetProcessErrorObj;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileUpdateFailed, @"Exception Thrown in UpdateBinderFile", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Writes the ALFS_ASSOFILEBINDER row that places a file in a binder at a given order,
        /// under a fresh ASSOCIATIONID.
        /// </summary>
        private OMError AssociateFileWithBinder(ulong BinderID, ulong FileID, ulong SequenceOrder)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            StringBuilder xmlFileAssociationContent = null;
            ulong AssociationID = 0;
            try
            {
                UniqueID.Read(ref AssociationID);
                xmlFileAssociationContent = new StringBuilder();
                xmlFileAssociationContent.Append("<ASSOFILEBINDER>");
                xmlFileAssociationContent.AppendFormat("<ASSOCIATIONID>{0}</ASSOCIATIONID>", AssociationID);
                xmlFileAssociationContent.AppendFormat("<BINDERID>{0}</BINDERID>", BinderID);
                xmlFileAssociationContent.AppendFormat("<FILEID>{0}</FILEID>", FileID);
                xmlFileAssociationContent.AppendFormat("<SEQUENCEORDER>{0}</SEQUENCEORDER>", SequenceOrder);
                xmlFileAssociationContent.Append("</ASSOFILEBINDER>");
                if ((ErrorObj = FILEDMObj.DataProvider.CreateRecord("ALFS_ASSOFILEBINDER", xmlFileAssociationContent.ToString())) != null)
                {
                    AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileAssociationFailed, @"Writing into ALFS_ASSOFILEBINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                    AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                    return AssetProcessErrorObj;
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileAssociationFailed, @"Exception thrown in AssociateFileWithBinder API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Deletes the association row at one order of a binder.
        /// </summary>
        private OMError DeleteFileBinderAssociation(ulong BinderID, ulong SequenceOrder)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            try
            {

                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, BinderID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("SEQUENCEORDER", OMFieldDataType.IntegerType, OMOperator.Equalto, SequenceOrder.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.DeleteRecord("ALFS_ASSOFILEBINDER")) != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileAssociationDeletionFailed, @"Deliting FileBinder Association from ALFS_ASSOFILEBINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.BinderFileAssociationDeletionFailed, @"Exception thrown in DeleteFileBinderAssociation API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Sets the SEQUENCEORDER of the association between one binder and one file.
        /// </summary>
        private OMError UpdateSequenceOrder(ulong BinderID, ulong FileID, ulong SequenceOrder)
        {
            OMError ErrorObj = null;
            OMError AssetProcessErrorObj = null;
            StringBuilder SequenceOrderDetails = null;
            try
            {
                SequenceOrderDetails = new StringBuilder();

                SequenceOrderDetails.Append(@"<ASSOFILEBINDER>");
                SequenceOrderDetails.AppendFormat(@"<SEQUENCEORDER>{0}</SEQUENCEORDER>", SequenceOrder);
                SequenceOrderDetails.Append(@"</ASSOFILEBINDER>");
                if ((ErrorObj = FILEDMObj.DataProvider.AddClause("BINDERID", OMFieldDataType.IntegerType, OMOperator.Equalto, BinderID.ToString(), OMConjunction.And)) == null)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("FILEID", OMFieldDataType.IntegerType, OMOperator.Equalto, FileID.ToString(), OMConjunction.Or)) == null)
                    {
                        if ((ErrorObj = FILEDMObj.DataProvider.UpdateRecord("ALFS_ASSOFILEBINDER", SequenceOrderDetails.ToString())) != null)
                        {
                            AssetProcessErrorObj = new OMError(OMErrorCodes.SequenceOrderUpdateFailed, @"Updating ALFS_ASSOFILEBINDER Failed", OMErrorObjectType.Framework, "FileSystemManager", ErrorObj.ErrorType, ErrorObj.ExceptionObject, ErrorObj.ErrorXML);
                            AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                            return AssetProcessErrorObj;
                        }
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                AssetProcessErrorObj = new OMError(OMErrorCodes.SequenceOrderUpdateFailed, @"Exception thrown in UpdateSequenceOrder API", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                AssetProcessErrorObj.TransactionId = TransactionID.ToString();
                return AssetProcessErrorObj;
            }
        }

        /// <summary>
        /// Builds the ALFS_BINDER record XML. Name and description pass through
        /// TrimAndReplaceSpecialChars when non-empty. CREATEDBY/CREATEDON are written only for a
        /// nonzero CreatedBy, and MODIFIEDBY/MODIFIEDON only for a nonzero ModifiedBy, from the
        /// local clock split into day, month, year, hour, minute and second.
        /// </summary>
        private OMError FormBinderXML(ulong BinderID, string BinderName, ulong ObjectID, string ObjectType, string Description, ulong SchemaID, ulong CreatedBy, ulong ModifiedBy, ref string BinderXML)
        {
            StringBuilder strBinderXML = null;
            try
            {
                strBinderXML = new StringBuilder();

                strBinderXML.Append(@"<BINDER>");
                strBinderXML.AppendFormat(@"<BINDERID>{0}</BINDERID>", BinderID);
                if (BinderName != null && BinderName != "")
                {
                    BinderName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(BinderName);
                }
                strBinderXML.AppendFormat(@"<NAME>{0}</NAME>", BinderName);
                strBinderXML.AppendFormat(@"<OBJECTID>{0}</OBJECTID>", ObjectID);
                strBinderXML.AppendFormat(@"<OBJECTTYPE>{0}</OBJECTTYPE>", ObjectType);
                if (Description != null && Description != "")
                {
                    Description = Welbeza.ALCommon.TrimAndReplaceSpecialChars(Description);
                }
                strBinderXML.AppendFormat(@"<DESCRIPTION>{0}</DESCRIPTION>", Description);
                strBinderXML.AppendFormat(@"<SCHEMAID>{0}</SCHEMAID>", SchemaID);

                if (CreatedBy != 0)
                {
                    strBinderXML.AppendFormat(@"<CREATEDBY>{0}</CREATEDBY>", CreatedBy);
                    strBinderXML.AppendFormat(@"<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }

                if (ModifiedBy != 0)
                {
                    strBinderXML.AppendFormat(@"<MODIFIEDBY>{0}</MODIFIEDBY>", ModifiedBy);
                    strBinderXML.AppendFormat(@"<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }


                strBinderXML.Append(@"</BINDER>");
                BinderXML = strBinderXML.ToString();
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the ALFS_FILE record XML for a new file. Path is the folder only; the file inside
        /// it is named by FileID. Name, display name, description and path pass through
        /// TrimAndReplaceSpecialChars when non-empty.
        /// </summary>
        private OMError FormFileXMLForCreate(ulong FileID, ulong ObjectID, string ObjectType, string SchemaID, string FileName, string FileDisplayName,
                string Desc, string Path, ulong CreatedBy, FileSystemInterface FileSystemInterfaceObj, string FileSize, ref string FileXML)
        {
            StringBuilder sbFileXML = null;
            try
            {
                sbFileXML = new StringBuilder();

                sbFileXML.Append(@"<FILE>");
                sbFileXML.AppendFormat(@"<FILEID>{0}</FILEID>", FileID);
                sbFileXML.AppendFormat(@"<OBJECTID>{0}</OBJECTID>", ObjectID);
                sbFileXML.AppendFormat(@"<OBJECTTYPE>{0}</OBJECTTYPE>", ObjectType);
                sbFileXML.AppendFormat(@"<SCHEMAID>{0}</SCHEMAID>", SchemaID);
                if (FileName != null && FileName != "")
                {
                    FileName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(FileName);
                }
                sbFileXML.AppendFormat(@"<NAME>{0}</NAME>", FileName);
                if (FileDisplayName != null && FileDisplayName != "")
                {
                    FileDisplayName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(FileDisplayName);
                }
                sbFileXML.AppendFormat(@"<DISPLAYNAME>{0}</DISPLAYNAME>", FileDisplayName);
                if (Desc != null && Desc != "")
                {
                    Desc = Welbeza.ALCommon.TrimAndReplaceSpecialChars(Desc);
                }
                sbFileXML.AppendFormat(@"<DESCRIPTION>{0}</DESCRIPTION>", Desc);
                if (Path != null && Path != "")
                {
                    Path = Welbeza.ALCommon.TrimAndReplaceSpecialChars(Path);
                }
                sbFileXML.AppendFormat(@"<PATH>{0}</PATH>", Path);
                if (CreatedBy != 0)
                {
                    sbFileXML.AppendFormat(@"<CREATEDBY>{0}</CREATEDBY>", CreatedBy);
                    sbFileXML.AppendFormat(@"<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }
                // bool.ToString gives True or False, upper-cased here to the TRUE and FALSE texts
                // that GetFileSystemInterface, CheckForMediaServer and the log loops compare
                // against.
                sbFileXML.AppendFormat(@"<ONMEDIASERVER>{0}</ONMEDIASERVER>", FileSystemInterfaceObj.UseMediaServer.ToString().ToUpper());
                if (FileSystemInterfaceObj.UseMediaServer)
                {
                    sbFileXML.AppendFormat(@"<MEDIASERVERURL>{0}</MEDIASERVERURL>", FileSystemInterfaceObj.MediaServerUrl);
                }
                // FILESIZE is appended as given, and a null size yields an empty element.
                sbFileXML.Append(@"<FILESIZE>" + FileSize + "</FILESIZE>");
                sbFileXML.Append(@"</FILE>");
                FileXML = sbFileXML.ToString();

                return null;
            }
            catch (Exception)
            {
                throw;
            }
           
        }

        /// <summary>
        /// Builds the alert record XML with root FILE, the given status and the store the file sits
        /// on. Only the file name passes through TrimAndReplaceSpecialChars.
        /// </summary>
        private OMError FormSearchableFileAlert(ulong FileID, ulong ObjectID, string ObjectType, string ObjectName,
            string Status, string SchemaID, string FieldName, string FileName, FileSystemInterface FileSystemInterfaceObj, ref string AlertXML)
        {
            OMError ErrorObj = null;
            StringBuilder sbTempXml = null;
            try
            {
                sbTempXml = new StringBuilder();
                sbTempXml.Append(@"<FILE>");
                sbTempXml.AppendFormat("<FILEID>{0}</FILEID>", FileID);
                sbTempXml.AppendFormat("<OBJECTID>{0}</OBJECTID>", ObjectID);
                sbTempXml.AppendFormat("<OBJECTTYPE>{0}</OBJECTTYPE>", ObjectType);
                sbTempXml.AppendFormat("<OBJECTNAME>{0}</OBJECTNAME>", ObjectName);
                sbTempXml.AppendFormat("<STATUS>{0}</STATUS>", Status);
                sbTempXml.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", SchemaID);
                sbTempXml.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                if (FileName != null && FileName != "")
                {
                    FileName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(FileName);
                }
                sbTempXml.AppendFormat("<FILENAME>{0}</FILENAME>", FileName);
                sbTempXml.AppendFormat(@"<ONMEDIASERVER>{0}</ONMEDIASERVER>", FileSystemInterfaceObj.UseMediaServer.ToString().ToUpper());
                if (FileSystemInterfaceObj.UseMediaServer)
                {
                    sbTempXml.AppendFormat(@"<MEDIASERVERURL>{0}</MEDIASERVERURL>", FileSystemInterfaceObj.MediaServerUrl);
                }
                sbTempXml.Append("</FILE>");
                AlertXML = sbTempXml.ToString();
                return null;
            }
            catch (Exception Ex)
            {
                ErrorObj = new OMError(OMErrorCodes.DBReadFailed, @"Creating Input XML for ALENT_SEARCHABLE_FILE_ALERT Failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, @"");
                ErrorObj.TransactionId = TransactionID.ToString();
                return ErrorObj;
            }
        }

        /// <summary>
        /// Builds the partial alert XML holding only ONMEDIASERVER and MEDIASERVERURL, which is
        /// empty for the local store.
        /// </summary>
        private OMError FormSearchableFileAlertForUpdate(ulong ulFileId, FileSystemInterface FileSystemInterfaceObj, ref string strAlert)
        {
            OMError obj = null;
            StringBuilder sbTempXml = null;
            try
            {
                sbTempXml = new StringBuilder(200);
                sbTempXml.Append(@"<FILE>");
                sbTempXml.AppendFormat(@"<ONMEDIASERVER>{0}</ONMEDIASERVER>", FileSystemInterfaceObj.UseMediaServer.ToString().ToUpper());
                if (FileSystemInterfaceObj.UseMediaServer)
                {
                    sbTempXml.AppendFormat(@"<MEDIASERVERURL>{0}</MEDIASERVERURL>", FileSystemInterfaceObj.MediaServerUrl);
                }
                else
                {
                    sbTempXml.Append(@"<MEDIASERVERURL></MEDIASERVERURL>");
                }
                sbTempXml.Append("</FILE>");

                strAlert = sbTempXml.ToString();

                return null;
            }
            catch (Exception Ex)
            {
                obj = new OMError(OMErrorCodes.FileOperationFailed, @"Creating Input XML for update ALENT_SEARCHABLE_FILE_ALERT table failed", OMErrorObjectType.Framework, "FileSystemManager", OMErrorType.BackEnd_Exception, Ex, null);
                obj.TransactionId = TransactionID.ToString();
                return obj;
            }
        }

        /// <summary>
        /// Builds the partial ALFS_FILE update. Empty values are left out so their columns keep
        /// their values, and MODIFIEDBY/MODIFIEDON are written only for a nonzero user.
        /// </summary>
        private OMError FormFileXMLForUpdate(string FileName, string FileDisplayName, string Desc, ulong ModifiedBy, ref string FileXML)
        {
            StringBuilder sbTempXml = null;
            try
            {
                sbTempXml = new StringBuilder();
                sbTempXml.Append(@"<FILE>");
                if (!string.IsNullOrEmpty(FileName))
                {
                    FileName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(FileName);
                    sbTempXml.AppendFormat(@"<NAME>{0}</NAME>", FileName);
                }
                if (!string.IsNullOrEmpty(FileDisplayName))
                {
                    FileDisplayName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(FileDisplayName);
                    sbTempXml.AppendFormat(@"<DISPLAYNAME>{0}</DISPLAYNAME>", FileDisplayName);
                }
                if (!string.IsNullOrEmpty(Desc))
                {
                    Desc = Welbeza.ALCommon.TrimAndReplaceSpecialChars(Desc);
                    sbTempXml.AppendFormat(@"<DESCRIPTION>{0}</DESCRIPTION>", Desc);
                }

                if (ModifiedBy != 0)
                {
                    sbTempXml.AppendFormat(@"<MODIFIEDBY>{0}</MODIFIEDBY>", ModifiedBy);
                    sbTempXml.AppendFormat(@"<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                }

                sbTempXml.Append(@"</FILE>");

                FileXML = sbTempXml.ToString();
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds an ALFS_DURABLELOG insert. OPERATION is the store method name that the commit,
        /// rollback and recovery loops switch on; PARAMETERINFO holds the paths in PARAM order;
        /// STATUS is PREPARED, or empty for CreateFolder and DeleteFileSystem rows.
        /// </summary>
        private OMError FormDurableLogXML(ulong TransactionID, string Operation, FileSystemInterface FileSystemInterfaceObj, string ParameterXML, string Status, ref string DurableLogXML)
        {
            StringBuilder strTempXml = null;
            try
            {
                strTempXml = new StringBuilder();
                strTempXml.Append(@"<INPUTXML>");
                strTempXml.AppendFormat(@"<TRANSACTIONID>{0}</TRANSACTIONID>", TransactionID);
                strTempXml.AppendFormat(@"<OPERATION>{0}</OPERATION>", Operation);
                strTempXml.AppendFormat(@"<PARAMETERINFO>{0}</PARAMETERINFO>", ParameterXML);
                strTempXml.AppendFormat(@"<ONMEDIASERVER>{0}</ONMEDIASERVER>", FileSystemInterfaceObj.UseMediaServer.ToString().ToUpper());
                if (FileSystemInterfaceObj.UseMediaServer)
                {
                    strTempXml.AppendFormat(@"<MEDIASERVERURL>{0}</MEDIASERVERURL>", FileSystemInterfaceObj.MediaServerUrl);
                }
                strTempXml.AppendFormat(@"<STATUS>{0}</STATUS>", Status);
                // Always 0 here, which is the value ReadDurableLog filters on.
                strTempXml.AppendFormat(@"<ISXMLOPERATION>0</ISXMLOPERATION>");
                strTempXml.AppendFormat(@"<CREATEDON> 
                                                <YEAR>{0}</YEAR> 
                                                <MONTH>{1}</MONTH> 
                                                <DAY>{2}</DAY> 
                                                <HOUR>{3}</HOUR> 
                                                <MINUTE>{4}</MINUTE> 
                                                <SECOND>{5}</SECOND> 
                                                </CREATEDON>", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                strTempXml.Append(@"</INPUTXML>");
                DurableLogXML = strTempXml.ToString();
                return null;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Builds the log status update with the new STATUS, strInfo as MOREINFO and the local time
        /// as MODIFIEDON.
        /// </summary>
        private OMError FormDurableLogXMLForUpdate(string Status, string strInfo, ref string DurableLogXML)
        {
            StringBuilder strTempXml = null;
            try
            {
                strTempXml = new StringBuilder();
                strTempXml.Append(@"<INPUTXML>");
                strTempXml.AppendFormat(@"<STATUS>{0}</STATUS>", Status);
                strTempXml.AppendFormat(@"<MOREINFO>{0}</MOREINFO>", strInfo);
                strTempXml.AppendFormat(@"<MODIFIEDON> 
                                                <YEAR>{0}</YEAR> 
                                                <MONTH>{1}</MONTH> 
                                                <DAY>{2}</DAY> 
                                                <HOUR>{3}</HOUR> 
                                                <MINUTE>{4}</MINUTE> 
                                                <SECOND>{5}</SECOND> 
                                                </MODIFIEDON>", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                strTempXml.Append(@"</INPUTXML>");
                DurableLogXML = strTempXml.ToString();
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps the paths in PARAMETERS/PARAM in the given order, which defines PARAM[0] and
        /// PARAM[1] for every later reader; each path first passes through
        /// TrimAndReplaceSpecialChars.
        /// </summary>
        private OMError FormPamareterXML(StringCollection Parameters, ref string ParameterXML)
        {
            StringBuilder sbTempXML = null;
            string FilePath = null;
            try
            {
                sbTempXML = new StringBuilder();
                sbTempXML.Append(@"<PARAMETERS>");
                foreach (string Param in Parameters)
                {
                    FilePath = Welbeza.ALCommon.TrimAndReplaceSpecialChars(Param);
                    sbTempXML.AppendFormat(@"<PARAM>{0}</PARAM>", FilePath);
                }
                sbTempXML.Append(@"</PARAMETERS>");
                ParameterXML = sbTempXML.ToString();
                return null;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Builds an ALFS_FOLDER record with its path, file count, status, mount point, creation
        /// time and store.
        /// </summary>
        private OMError FormFolderXML(ulong FolderID, string Path, int NoOfFiles, string Status, DateTime CreationDate, string MountPoint, FileSystemInterface FileSystemInterfaceObj, ref string FolderXML)
        {
            StringBuilder sbTempXML = null;
            sbTempXML = new StringBuilder();
            sbTempXML.Append(@"<ALFS_FOLDER>");
            sbTempXML.AppendFormat(@"<FOLDERID>{0}</FOLDERID>", FolderID);
            sbTempXML.AppendFormat(@"<PATH>{0}</PATH>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(Path));
            sbTempXML.AppendFormat(@"<NOOFFILES>{0}</NOOFFILES>", NoOfFiles);
            sbTempXML.AppendFormat(@"<STATUS>{0}</STATUS>", Status);
            sbTempXML.AppendFormat(@"<MOUNTPOINT>{0}</MOUNTPOINT>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(MountPoint));
            sbTempXML.Append(@"<CREATIONDATE>");
            sbTempXML.AppendFormat(@"<DAY>{0}</DAY>", CreationDate.Day);
            sbTempXML.AppendFormat(@"<MONTH>{0}</MONTH>", CreationDate.Month);
            sbTempXML.AppendFormat(@"<YEAR>{0}</YEAR>", CreationDate.Year);
            sbTempXML.AppendFormat(@"<HOUR>{0}</HOUR>", CreationDate.Hour);
            sbTempXML.AppendFormat(@"<MINUTE>{0}</MINUTE>", CreationDate.Minute);
            sbTempXML.AppendFormat(@"<SECOND>{0}</SECOND>", CreationDate.Second);
            sbTempXML.Append("</CREATIONDATE>");
            sbTempXML.AppendFormat(@"<ONMEDIASERVER>{0}</ONMEDIASERVER>", FileSystemInterfaceObj.UseMediaServer.ToString().ToUpper());
            if (FileSystemInterfaceObj.UseMediaServer)
            {
                sbTempXML.AppendFormat(@"<MEDIASERVERURL>{0}</MEDIASERVERURL>", FileSystemInterfaceObj.MediaServerUrl);
            }
            sbTempXML.Append(@"</ALFS_FOLDER>");
            FolderXML = sbTempXML.ToString();
            return null;
        }

        /// <summary>
        /// Allocates a store folder with room for one more file and counts that file in it. With
        /// MaxFileCount 0 it returns null and leaves FolderPath as the caller set it. Otherwise it
        /// takes the first folder under the mount point with NOOFFILES below the limit, or creates
        /// a new numbered one, and logs any folder it creates.
        /// </summary>
        private OMError GetFolderPath(ref string FolderPath, FileSystemInterface FileSystemInterfaceObj)
        {

            string FolderDetails = null;
            XmlDocument xmlDoc_FolderInfo = null;
            ulong FolderID = 0;
            ulong NoOfFiles = 0;

            StringBuilder sbFolderUpdateQuery = null;
            StringBuilder sbFolderXml = null;
            OMError ErrorObj = null;
            StringCollection Parameters = null;
            string ParameterXML = null;
            string DurableLogXML = null;
            string ActualMountPoint = null;
            IFileSystem IFileSystemObj = null;
            try
            {
                IFileSystemObj = FileSystemInterfaceObj.IFileSystemInstance;
                xmlDoc_FolderInfo = new XmlDocument();
                sbFolderUpdateQuery = new StringBuilder();
                sbFolderXml = new StringBuilder();
                Parameters = new StringCollection();
                // A provided mount point is used once and then cleared, so the next allocation
                // falls back to MountPoint unless the caller provides one again.
                if (UserProvidedMountPoint != null && UserProvidedMountPoint.Length > 0)
                {
                    ActualMountPoint = UserProvidedMountPoint;
                    UserProvidedMountPoint = null;
                }
                else
                {
                    ActualMountPoint = MountPoint;
                }
                // Holds the static Lock across the whole read-and-update, so two allocations in
                // this process cannot both fill the last place of a folder.
                Monitor.Enter(Lock);
                if (MaxFileCount > 0)
                {
                    if ((ErrorObj = FILEDMObj.DataProvider.AddClause("MOUNTPOINT", OMFieldDataType.StringType, OMOperator.Equalto, ActualMountPoint, OMConjunction.And)) == null)
                    {
                        // Only folders on the chosen mount point with fewer than MaxFileCount
                        // files qualify.
                        if ((ErrorObj = FILEDMObj.DataProvider.AddClause("NOOFFILES", OMFieldDataType.IntegerType, OMOperator.LessThan, MaxFileCount.ToString(), OMConjunction.Or)) == null)
                        {
                            if ((ErrorObj = FILEDMObj.DataProvider.ReadRecord("ROOT", "ALFS_FOLDER", null, ref FolderDetails)) == null)
                            {
                                if (FolderDetails != null)
                                {
                                    xmlDoc_FolderInfo.LoadXml(FolderDetails);
                                    FolderID = Convert.ToUInt64(xmlDoc_FolderInfo.SelectSingleNode("//FOLDERID").InnerText);
                                    FolderPath = xmlDoc_FolderInfo.SelectSingleNode("//PATH").InnerText;
                                    // A folder whose row exists but whose directory is missing is
                                    // created again, and that creation is logged.
                                    if (!IFileSystemObj.IsFolderExists(FolderPath))
                                    {
                                        IFileSystemObj.CreateFolder(FolderPath);
                                        Parameters.Add(FolderPath.ToString());
                                        FormPamareterXML(Parameters, ref ParameterXML);
                                        FormDurableLogXML(TransactionID, "CreateFolder", FileSystemInterfaceObj, ParameterXML, "", ref DurableLogXML);
                                        if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
                                        {
                                            return ErrorObj;
                                        }
                                    }
                                    NoOfFiles = Convert.ToUInt64(xmlDoc_FolderInfo.SelectSingleNode("//NOOFFILES").InnerText);
                                    NoOfFiles++;
                                    // With MaxFileCount 100, a folder at 98 goes to 99 and stays
                                    // AVAILABLE, while one at 99 goes to 100 and is marked FULL.
                                    if (NoOfFiles < MaxFileCount)
                                    {
                                        sbFolderUpdateQuery.AppendFormat(@"Update ALFS_FOLDER set NOOFFILES = {0} where FOLDERID = {1}", NoOfFiles, FolderID);
                                    }
                                    else
                                    {
                                        sbFolderUpdateQuery.AppendFormat(@"Update ALFS_FOLDER set NOOFFILES = {0},STATUS = 'FULL' where FOLDERID = {1}", NoOfFiles, FolderID);
                                    }
                                    if ((ErrorObj = FILEDMObj.DataProvider.Execute(sbFolderUpdateQuery.ToString())) != null)
                                    {
                                        FolderPath = null;
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                        return ErrorObj;
                                    }
                                }
                                else
                                {
                                    // No folder has room, so a new one is made at the mount point
                                    // plus a fresh id, e.g. X:\Store\57, and recorded with one
                                    // file and AVAILABLE.
                                    UniqueID.Read(ref FolderID);
                                    sbFolderXml.AppendFormat(@"{0}\{1}", ActualMountPoint, FolderID);
                                    FormFolderXML(FolderID, sbFolderXml.ToString(), 1, "AVAILABLE", DateTime.Now, ActualMountPoint, FileSystemInterfaceObj, ref FolderDetails);
                                    // The folder row is written before the directory is created,
                                    // and the directory before its CreateFolder log row.
                                    if ((ErrorObj = FILEDMObj.DataProvider.CreateRecord("ALFS_FOLDER", FolderDetails)) != null)
                                    {
                                        FolderPath = null;
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                        return ErrorObj;
                                    }
                                    IFileSystemObj.CreateFolder(sbFolderXml.ToString());
                                    FolderPath = sbFolderXml.ToString();
                                    Parameters.Add(sbFolderXml.ToString());
                                    FormPamareterXML(Parameters, ref ParameterXML);
                                    FormDurableLogXML(TransactionID, "CreateFolder", FileSystemInterfaceObj, ParameterXML, "", ref DurableLogXML);
                                    if ((ErrorObj = LOGDMObj.DataProvider.CreateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
                                    {
                                        ErrorObj.TransactionId = TransactionID.ToString();
                                        return ErrorObj;
                                    }
                                }
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Monitor.Exit(Lock);
            }
        }
        #endregion
        #region Intial Function Block
        /// <summary>
        /// Static lock object shared by every instance, held by GetFolderPath and
        /// DecrementFolderCount around reading and rewriting ALFS_FOLDER counts.
        /// </summary>
        private static string Lock = "";
        /// <summary>
        /// Loads the tenant's file-system settings and builds both store interfaces. The out
        /// parameters carry the readonly fields' values, since only the constructor, which calls
        /// this, may assign those fields. Any failure, including a missing element without a
        /// fallback, is rethrown and ends the constructor.
        /// </summary>
        private OMError InitializeConfigInfo(out FileSystemInterface LocalFileSystemInterfaceObj, out FileSystemInterface RemoteFileSystemInterfaceObj, out string DefaultMediaServerUrl)
        {
            String WelbeZaXMLPath = null;
            StringBuilder sbTempPath = null;
            XmlDocument xmlDoc = null;
            String StrAssemblyName = null;
            Type AssemblyType;
            StringBuilder sbAssemblyPath = null;
            Assembly AssemblyObj = null;
            XmlNode refNode = null;
            StringBuilder sbMediaServerAssemblyPath = null;
            string MediaServerAssemblyName = null;
            string MediaServerUrl = null;
            Assembly AssemblyObj2 = null;
            LocalFileSystemInterfaceObj = null;
            RemoteFileSystemInterfaceObj = null;
            IFileSystem IFileSystemObj = null;
            IFileSystem IRemoteFileSystemObj = null;
            DefaultMediaServerUrl = null;
            try
            {
                // The installation path from the registry is used as a prefix with no separator
                // added, so it has to end in a backslash.
                WelbeZaXMLPath = Welbeza.RegistrySettings.ReadValue(@"SOFTWARE\WELBEZA", @"Installed Path");
                sbTempPath = new StringBuilder();
                sbTempPath.AppendFormat(@"{0}", Welbeza.ALCommon.GetTenantXMLPath(m_TenantName));
                xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(sbTempPath.ToString());
                // Each setting is first looked up in upper case and then in mixed case. For
                // MOUNTPOINT, OUTBOX and ASSEMBLYNAME there is no default, so a missing value
                // throws.
                if (xmlDoc.SelectNodes("CONFIGURATION/FILESYSTEM/MOUNTPOINT").Count > 0)
                {
                    MountPoint = xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/MOUNTPOINT").InnerText;
                }
                else
                {
                    MountPoint = xmlDoc.SelectSingleNode("Configuration/FileSystem/MountPoint").InnerText;
                }
                if (xmlDoc.SelectNodes("CONFIGURATION/FILESYSTEM/TYPE").Count > 0)
                {
                    FileSystemType = xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/TYPE").InnerText;
                }
                else if (xmlDoc.SelectNodes("Configuration/FileSystem/Type").Count > 0)
                {
                    FileSystemType = xmlDoc.SelectSingleNode("Configuration/FileSystem/Type").InnerText;
                }
                else
                {
                    FileSystemType = "WINDOWS";
                }
                if (xmlDoc.SelectNodes("CONFIGURATION/FILESYSTEM/MAXFILECOUNT").Count > 0)
                {
                    MaxFileCount = Convert.ToUInt64(xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/MAXFILECOUNT").InnerText);
                }
                else if (xmlDoc.SelectNodes("Configuration/FileSystem/MaxFileCount").Count > 0)
                {
                    MaxFileCount = Convert.ToUInt64(xmlDoc.SelectSingleNode("Configuration/FileSystem/MaxFileCount").InnerText);
                }
                else
                {
                    MaxFileCount = 0;
                }
                if (xmlDoc.SelectNodes("CONFIGURATION/FILESYSTEM/OUTBOX").Count > 0)
                {
                    OutBox = xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/OUTBOX").InnerText;
                }
                else
                {
                    OutBox = xmlDoc.SelectSingleNode("Configuration/FileSystem/OutBox").InnerText;
                }

                sbAssemblyPath = new StringBuilder();
                if (xmlDoc.SelectNodes("CONFIGURATION/FILESYSTEM/ASSEMBLYNAME").Count > 0)
                {
                    StrAssemblyName = xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/ASSEMBLYNAME").InnerText;
                }
                else
                {
                    StrAssemblyName = xmlDoc.SelectSingleNode("Configuration/FileSystem/AssemblyName").InnerText;
                }
                // Store assemblies live in the Binaries folder of the installation, e.g. C:\App\
                // and Fs.dll give C:\App\Binaries\Fs.dll.
                sbAssemblyPath.AppendFormat("{0}Binaries\\{1}", WelbeZaXMLPath, StrAssemblyName);
                AssemblyObj = Assembly.LoadFrom(sbAssemblyPath.ToString());
                AssemblyType = GetAssemblyType(AssemblyObj);
                // The local store is the first IFileSystem type in its assembly, created with its
                // parameterless constructor.
                IFileSystemObj = (IFileSystem)Activator.CreateInstance(AssemblyType);
                LocalFileSystemInterfaceObj = new FileSystemInterface(IFileSystemObj, false, null);
                sbMediaServerAssemblyPath = new StringBuilder();
                // A MEDIASERVER node adds a remote store: its assembly is loaded the same way, and
                // its URL becomes DefaultMediaServerUrl.
                refNode = xmlDoc.SelectSingleNode("CONFIGURATION/FILESYSTEM/MEDIASERVER");
                if (refNode != null)
                {
                    MediaServerAssemblyName = refNode.SelectSingleNode("ASSEMBLYNAME").InnerText;
                    MediaServerUrl = refNode.SelectSingleNode("MEDIASERVERURL").InnerText;
                    sbMediaServerAssemblyPath.AppendFormat("{0}Binaries\\{1}", WelbeZaXMLPath, MediaServerAssemblyName);
                    DefaultMediaServerUrl = MediaServerUrl;
                    MediaServerAssemblyName = MediaServerAssemblyName.ToUpper().Substring(0, MediaServerAssemblyName.IndexOf("."));
                    AssemblyObj2 = Assembly.LoadFrom(sbMediaServerAssemblyPath.ToString());
                    AssemblyType = GetAssemblyType(AssemblyObj2);
                    // The remote store's constructor takes the user id, the tenant name and the
                    // server URL.
                    IRemoteFileSystemObj = (IFileSystem)Activator.CreateInstance(AssemblyType, UserID, m_TenantName, MediaServerUrl);
                }
                else
                {
                    IRemoteFileSystemObj = null;
                }
                
                // The remote interface exists even without a MEDIASERVER node, holding a null
                // store and a null URL.
                RemoteFileSystemInterfaceObj = new FileSystemInterface(IRemoteFileSystemObj, true, MediaServerUrl);
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion
        #region Common Function Block
        /// <summary>
        /// Returns the first type in the assembly's GetTypes order that implements an interface
        /// named IFileSystem, matched by name. It returns null when there is none, and the
        /// following Activator.CreateInstance then throws.
        /// </summary>
        private Type GetAssemblyType(Assembly Assembly)
        {
            foreach (Type AssemblyType in Assembly.GetTypes())
            {
                if (AssemblyType.GetInterface("IFileSystem") != null)
                {
                    return AssemblyType;
                }
            }
            return null;
        }

        /// <summary>
        /// Tells PerformMediaServerOperation whether a new file id is created (COPY) or the file
        /// keeps its id (MOVE).
        /// </summary>
        private enum FileOperations
        {
            COPY = 0,
            MOVE = 1
        }

        /// <summary>
        /// Tells PerformMediaServerOperation whether to send the file to the media server or fetch
        /// it back.
        /// </summary>
        private enum MediaServerOperationType
        {
            PUSHFILETOMEDIASERVER = 0,
            PULLFILEFROMMEDIASERVER = 1
        }

        /// <summary>
        /// Pairs a store instance with whether it is the media server and the URL in use. The two
        /// instances of this class are shared by all methods, so a URL change made for one file
        /// stays in force for later ones.
        /// </summary>
        private class FileSystemInterface
        {
            public IFileSystem IFileSystemInstance;
            public bool UseMediaServer;
            private string m_MediaServerUrl;
            public string MediaServerUrl
            {
                get
                {
                    return m_MediaServerUrl;
                }
                // Setting the URL also pushes it into the store instance, when there is one, so
                // the next store call goes to that server.
                set
                {
                    if (IFileSystemInstance != null)
                    {
                        IFileSystemInstance.MediaServerUrl = value;
                    }
                    m_MediaServerUrl = value;
                }
            }

            public FileSystemInterface(IFileSystem IFileSystemObj, bool UseMediaServer, string MediaServerUrl)
            {
                this.IFileSystemInstance = IFileSystemObj;
                this.UseMediaServer = UseMediaServer;
                this.MediaServerUrl = MediaServerUrl;
            }
        }

        /// <summary>
        /// Picks the store for a node. An OnMediaServer attribute wins: true gives the remote store
        /// with DefaultMediaServerUrl, and false or an unparseable value gives the local store.
        /// Without the attribute, an ONMEDIASERVER element reading TRUE gives the remote store,
        /// aimed at the node's MEDIASERVERURL or else the default. Anything else gives the local
        /// store.
        /// </summary>
        private FileSystemInterface GetFileSystemInterface(XmlNode FileNode)
        {
            bool IsRemoteServer = false;
            if (FileNode.Attributes.GetNamedItem("OnMediaServer") != null)
            {

                bool.TryParse(FileNode.Attributes.GetNamedItem("OnMediaServer").Value, out IsRemoteServer);
                if (IsRemoteServer)
                {
                    RemoteFileSystemInterfaceObj.MediaServerUrl = DefaultMediaServerUrl;
                    return RemoteFileSystemInterfaceObj;
                }
            }
            else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && FileNode.SelectSingleNode("ONMEDIASERVER").InnerText.ToUpper() == "TRUE")
            {
                if (FileNode.SelectSingleNode("MEDIASERVERURL") != null && !string.IsNullOrEmpty(FileNode.SelectSingleNode("MEDIASERVERURL").InnerText))
                {
                    RemoteFileSystemInterfaceObj.MediaServerUrl = FileNode.SelectSingleNode("MEDIASERVERURL").InnerText;
                }
                else
                {
                    RemoteFileSystemInterfaceObj.MediaServerUrl = DefaultMediaServerUrl;
                }
                return RemoteFileSystemInterfaceObj;
            }
            return LocalFileSystemInterfaceObj;
        }

        /// <summary>
        /// With IgnoreOnMediaServerAttr set, only the ONMEDIASERVER element counts, so a node's
        /// stored location can be reached even when its attribute names the other store.
        /// </summary>
        private FileSystemInterface GetFileSystemInterface(bool IgnoreOnMediaServerAttr, XmlNode FileNode)
        {
            if (IgnoreOnMediaServerAttr)
            {
                if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && FileNode.SelectSingleNode("ONMEDIASERVER").InnerText.ToUpper() == "TRUE")
                {
                    if (FileNode.SelectSingleNode("MEDIASERVERURL") != null && !string.IsNullOrEmpty(FileNode.SelectSingleNode("MEDIASERVERURL").InnerText))
                    {
                        RemoteFileSystemInterfaceObj.MediaServerUrl = FileNode.SelectSingleNode("MEDIASERVERURL").InnerText;
                    }
                    else
                    {
                        RemoteFileSystemInterfaceObj.MediaServerUrl = DefaultMediaServerUrl;
                    }
                    return RemoteFileSystemInterfaceObj;
                }
                return LocalFileSystemInterfaceObj;
            }
            return GetFileSystemInterface(FileNode);
        }

        /// <summary>
        /// True only when the node's ONMEDIASERVER element reads TRUE in any case; the
        /// OnMediaServer attribute is not consulted.
        /// </summary>
        private bool CheckForMediaServer(XmlNode FileNode)
        {
            if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && FileNode.SelectSingleNode("ONMEDIASERVER").InnerText.ToUpper() == "TRUE")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns, and creates when missing, the shadow folder of this transaction. It sits beside
        /// the given store folder as SHADOW_FOLDER\TransactionID. Without a folder, it is placed
        /// under the installation directory's SYSYTEM_MOUNT_POINT for media-server nodes, or under
        /// MountPoint\SHADOW_FOLDER otherwise.
        /// </summary>
        private string GetShadowFolderPath(string strFolderPath, XmlNode FileNode)
        {
            string ShadowFolderPath = string.Empty;
            IFileSystem tmpFilsSystemInstance = null;
            FileSystemInterface FileSystemInterfaceObj = null;

            FileSystemInterfaceObj = GetFileSystemInterface(FileNode);
            tmpFilsSystemInstance = FileSystemInterfaceObj.IFileSystemInstance;

            if (!string.IsNullOrEmpty(strFolderPath))
            {
                // The shadow root is a sibling of the file's folder: X:\Store\42 gives
                // X:\Store\SHADOW_FOLDER.
                ShadowFolderPath = strFolderPath.Substring(0, strFolderPath.LastIndexOf(@"\")) + @"\" + this.SHADOW_FOLDER;
            }
            else
            {
                // The OnMediaServer attribute, when present, decides the fallback root before the
                // ONMEDIASERVER element is consulted.
                if (FileNode.Attributes.GetNamedItem("OnMediaServer") != null)
                {
                    bool useMediaServerAttributeValue = false;
                    bool.TryParse(FileNode.Attributes.GetNamedItem("OnMediaServer").Value, out useMediaServerAttributeValue);
                    if (useMediaServerAttributeValue)
                    {
                        ShadowFolderPath = Welbeza.ALCommon.GetInstallationDir() + this.SYSYTEM_MOUNT_POINT;
                    }
                    else
                    {
                        ShadowFolderPath = this.MountPoint + @"\" + this.SHADOW_FOLDER;
                    }
                }
                else if (FileNode.SelectSingleNode("ONMEDIASERVER") != null && FileNode.SelectSingleNode("ONMEDIASERVER").InnerText.ToUpper() == "TRUE")
                {
                    ShadowFolderPath = Welbeza.ALCommon.GetInstallationDir() + this.SYSYTEM_MOUNT_POINT;
                }
                else
                {
                    ShadowFolderPath = this.MountPoint + @"\" + this.SHADOW_FOLDER;
                }
            }

            // The root is created through the node's store when missing; a returned OMError is not
            // acted on, and exceptions are rethrown.
            if (!tmpFilsSystemInstance.IsFolderExists(ShadowFolderPath))
            {
                try
                {
                    StringCollection Parameters = new StringCollection();
                    Parameters.Clear();
                    Parameters.Add(ShadowFolderPath);
                    PerformOperation("CreateFolder", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance);
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
            }

            // Each transaction gets its own subfolder, e.g. X:\Store\SHADOW_FOLDER\7, so that
            // commit and rollback can clear one transaction's copies by removing that folder.
            ShadowFolderPath = ShadowFolderPath + @"\" + this.TransactionID;
            if (!tmpFilsSystemInstance.IsFolderExists(ShadowFolderPath))
            {
                try
                {
                    StringCollection Parameters = new StringCollection();
                    Parameters.Clear();
                    Parameters.Add(ShadowFolderPath);
                    PerformOperation("CreateFolder", Parameters, GetFileSystemInterface(FileNode).IFileSystemInstance);
                }
                catch (Exception Ex)
                {
                    throw Ex;
                }
            }
            return ShadowFolderPath;
        }

        /// <summary>
        /// Sets the STATUS and MOREINFO of one log row, found by LOGID, through the log data
        /// manager, so the change commits on its own. A failed update is returned stamped with
        /// TransactionID.
        /// </summary>
        private OMError UpdateDurableLogStatus(string LogId, string Status, string strInfo)
        {
            OMError ErrorObj = null;
            string DurableLogXML = string.Empty;

            try
            {
                FormDurableLogXMLForUpdate(Status, strInfo, ref DurableLogXML);
                if ((ErrorObj = LOGDMObj.DataProvider.AddClause("LOGID", OMFieldDataType.IntegerType, OMOperator.Equalto, LogId, OMConjunction.Or)) == null)
                {
                    if ((ErrorObj = LOGDMObj.DataProvider.UpdateRecord("ALFS_DURABLELOG", DurableLogXML)) != null)
                    {
                        ErrorObj.TransactionId = TransactionID.ToString();
                        return ErrorObj;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion       
    }
}
