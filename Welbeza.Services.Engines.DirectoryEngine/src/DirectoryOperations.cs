using System;
using System.IO;
using Welbeza.IOProxy;
using Welbeza.WebServices.ALMTOMWS;

namespace Welbeza.Services.Engines.DirectoryEngine
{
    /// <summary>
    /// Folder and file operations on the vaults' storage. Folders and files are worked on through this machine's
    /// file system, the media server's shared folders included. With UseMediaServer, and no media server installed on
    /// this machine (SOFTWARE\WELBEZA "MediaServer Installed" not 1), whether a file or folder exists and a file's
    /// size are asked of the media server's file transfer service (ALMEDIASERVERMTOMWS), which answers for its own
    /// volume. Folders are deleted through IOProxy.SASMOMDirectory, which keeps the protected folders. Methods
    /// answering a string return null on success and error XML otherwise; an IO failure is the inner error, an
    /// OMError whose EXCEPTIONTYPE names the exception (PathTooLongException, DirectoryNotFoundException ...).
    /// </summary>
    public class DirectoryOperations : ALBaseEngine
    {
        private bool m_UseMediaServer;

        public DirectoryOperations(UInt64 UserID, string Language, string TenantName, bool UseMediaServer) : base(UserID, Language, TenantName)
        {
            m_UseMediaServer = UseMediaServer;
        }

        public bool IsFolderExists(string FolderPath)
        {
            if (AskMediaServer)
            {
                return MediaServerService().FolderExists(FolderPath);
            }
            return Directory.Exists(FolderPath);
        }

        public bool IsFileExists(string FilePath)
        {
            if (AskMediaServer)
            {
                return MediaServerService().FileExists(FilePath);
            }
            return File.Exists(FilePath);
        }

        public string GetFileSize(string FilePath, ref UInt64 FileSize)
        {
            try
            {
                if (AskMediaServer)
                {
                    FileSize = (UInt64)MediaServerService().GetFileSize(FilePath);
                }
                else
                {
                    FileSize = (UInt64)new FileInfo(FilePath).Length;
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("DIRECTORYENGINE_GETFILESIZE_FAILED", "GetFileSize", OMErrorCodes.FILESYSTEM_FILEGETSIZE_FAILED, FilePath, ex);
            }
        }

        /// <summary>
        /// The size of all the files in the folder and its sub folders.
        /// </summary>
        public string GetFolderSize(string FolderPath, ref UInt64 FolderSize)
        {
            UInt64 ulSize = 0;
            try
            {
                foreach (string strFile in Directory.GetFiles(FolderPath, "*", SearchOption.AllDirectories))
                {
                    ulSize += (UInt64)new FileInfo(strFile).Length;
                }
                FolderSize = ulSize;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("DIRECTORYENGINE_GETFOLDERSIZE_FAILED", "GetFolderSize", OMErrorCodes.FILESYSTEM_DIRGETSIZE_FAILED, FolderPath, ex);
            }
        }

        public string CreateFolder(string FolderPath)
        {
            try
            {
                Directory.CreateDirectory(FolderPath);
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("DIRECTORYENGINE_CREATEFOLDER_FAILED", "CreateFolder", OMErrorCodes.FILESYSTEM_DIRCREATION_FAILED, FolderPath, ex);
            }
        }

        public string DeleteFolder(string FolderPath)
        {
            return DeleteFolder(FolderPath, false);
        }

        /// <summary>
        /// Deletes the folder (with what it holds when Recursive) unless it is a protected folder
        /// (FILESYSTEM_DIRPATH_IN_AVOID_DELETE_LIST).
        /// </summary>
        public string DeleteFolder(string FolderPath, bool Recursive)
        {
            ALEngineError objError = null;
            try
            {
                if (!SASMOMDirectory.DeleteFolder(FolderPath, Recursive, new Context(UserID, SessionID, TenantName, SolutionName ?? "DirectoryEngine")))
                {
                    objError = new ALEngineError();
                    objError.AppendError("DIRECTORYENGINE_DELETEFOLDER_FAILED", GetType().ToString(), "DeleteFolder", null,
                        new OMError(OMErrorCodes.FILESYSTEM_DIRPATH_IN_AVOID_DELETE_LIST, "The folder " + FolderPath + " may not be deleted.", OMErrorObjectType.FILESYSTEM,
                            FolderPath, OMErrorType.ERROR, null, null).Serialize());
                    ALCommon.WriteLog(TenantName, "DirectoryEngine", "DirectoryOperations", SessionID.ToString(), "DeleteFolder refused for the protected folder " + FolderPath);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("DIRECTORYENGINE_DELETEFOLDER_FAILED", "DeleteFolder", OMErrorCodes.FILESYSTEM_DIRDELETE_FAILED, FolderPath, ex);
            }
        }

        public string MoveFile(string SourceFilePath, string DestinationFilePath)
        {
            try
            {
                File.Move(SourceFilePath, DestinationFilePath);
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("DIRECTORYENGINE_MOVEFILE_FAILED", "MoveFile", OMErrorCodes.FILESYSTEM_FILEMOVE_FAILED, SourceFilePath, ex);
            }
        }

        /// <summary>
        /// Copies the file, replacing a file already at the destination.
        /// </summary>
        public string CopyFile(string SourceFilePath, string DestinationFilePath)
        {
            try
            {
                File.Copy(SourceFilePath, DestinationFilePath, true);
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML("DIRECTORYENGINE_COPYFILE_FAILED", "CopyFile", OMErrorCodes.FILESYSTEM_FILECOPY_FAILED, SourceFilePath, ex);
            }
        }

        private bool AskMediaServer
        {
            get { return m_UseMediaServer && ALCommon.ReadRegistryValue(Constants.REGISTRY_ROOT, Constants.REGISTRY_MEDIASERVER_KEY) != "1"; }
        }

        private static ALMTOMService MediaServerService()
        {
            ALMTOMService objService = new ALMTOMService();
            objService.Url = ALCommon.GetWebServiceURL(Constants.ALMEDIASERVERMTOMWSNAME);
            return objService;
        }

        private string PrepareErrorXML(string ErrorCode, string FunctionName, OMErrorCodes FileSystemErrorCode, string Path, Exception ex)
        {
            ALEngineError objError = new ALEngineError();
            objError.AppendError(ErrorCode, GetType().ToString(), FunctionName, null,
                new OMError(FileSystemErrorCode, ex.Message, OMErrorObjectType.FILESYSTEM, Path, OMErrorType.EXCEPTION, ex, null).Serialize());
            ALCommon.WriteLog(TenantName, "DirectoryEngine", "DirectoryOperations", SessionID.ToString(), FunctionName + " failed for " + Path + ": " + ex.Message);
            return objError.ErrorCollectionXML;
        }
    }
}
