using System;

namespace Welbeza.FileAccessLayer
{
    /// <summary>
    /// A file system FileSystemManager stores files on: the local one (018 WindowsFileSystem) or a media server's.
    /// FileSystemManager finds the implementation in the assembly the tenant XML names by this interface's name, and
    /// calls CreateFile, MoveFile, CopyFile, DeleteFile and CreateFolder also by name. Each returns null on success and
    /// the OMError otherwise.
    /// </summary>
    public interface IFileSystem
    {
        String MediaServerUrl { set; }
        OMError CreateFile(String SourcePath, String DestinationPath);
        OMError MoveFile(String SourcePath, String DestinationPath);
        OMError CopyFile(String SourcePath, String DestinationPath);
        OMError DeleteFile(String FilePath);
        bool IsFileExists(String FilePath);
        OMError CreateFolder(String FolderPath);
        bool IsFolderExists(String FolderPath);
        OMError DeleteFolder(String FolderPath);
    }
}
