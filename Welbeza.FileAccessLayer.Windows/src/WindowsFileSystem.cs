using System;
using System.IO;

using Welbeza;
using Welbeza.IOProxy;

namespace Welbeza.FileAccessLayer
{
    /// <summary>
    /// Description:
    /// Implements IFileSystem for Windows.
    /// In this class, 
    /// FilePath is absolute path including the filename
    /// FolderPath is absolute path excluding the filename
    /// </summary>
    public class WindowsFileSystem : IFileSystem
    {
        #region Mutators

        /// <summary>
        /// Write-only; the assigned value is ignored by this file system.
        /// </summary>
        public String MediaServerUrl
        {
            set { }
        }


        #endregion
       
        #region Public interface

                
        #region Files 

        /// <summary>
        /// This function creates a file in the given destination folder by copying the source file.
        /// If the destination file already exists, it is replaced
        /// </summary>
        /// <param name="SourcePath">Full source file path with file name with extension</param>
        /// <param name="DestinationPath">Full destination file path with file name with extension</param>
        /// <returns>OMError if any</returns>
        public OMError CreateFile(String SourcePath, String DestinationPath)
        {
            OMError ReturnValue = null;

            try
            {
                //Check if destination file exists.
                // If the destination folder exists and the filename specified in path NOT present, 
                // File.Copy() will create the file.
                if (File.Exists(DestinationPath))
                {
                    File.Copy(SourcePath, DestinationPath, true);
                }
                else
                {
                    File.Copy(SourcePath, DestinationPath);
                }
            }
            catch (Exception Ex)
            {
                // All failures, including a missing source, are reported as EC_Unknown; the source
                // is not checked for existence beforehand, unlike MoveFile and CopyFile.
                ReturnValue = new OMError(OMErrorCodes.EC_Unknown, "File Creation Failed",
                    OMErrorObjectType.OMOT_FileObj, "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }

            return null;
        }


        /// <summary>
        /// This function moves a file to the specified destination. 
        /// Source file does not exist, returns OMError
        /// </summary>
        /// <param name="SourcePath">Source file</param>
        /// <param name="DestinationPath">Destination file</param>
        /// <returns>OMError if any</returns>
        public OMError MoveFile(String SourcePath, String DestinationPath)
        {
            OMError ReturnValue = null;

            try
            {
                // SourcePath Validation
                if (!File.Exists(SourcePath))
                {
                    ReturnValue = new OMError(OMErrorCodes.EC_SourceFileNotFound,
                        "File Move Failed. Source File: " + SourcePath + " not found.",
                        OMErrorObjectType.OMOT_FileObj,
                        "Windows File system", OMErrorType.VALIDATION,
                        null, null);
                    return ReturnValue;
                }

                File.Move(SourcePath, DestinationPath);
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_MoveFileFailed, "File Move Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }
            
            return null;
        }



        /// <summary>
        /// Delete given file - a read-only attribute is cleared before deleting
        /// </summary>
        /// <param name="FilePath">File path with extension</param>
        /// <returns>OMError if any</returns>
        public OMError DeleteFile(String FilePath)
        {
            OMError ReturnValue = null;

            try
            {
                //FilePath Validation
                if (!File.Exists(FilePath))
                {
                    ReturnValue = new OMError(OMErrorCodes.EC_SourceFileNotFound,
                        "File Delete Failed. Source File: " + FilePath + " not found.",
                        OMErrorObjectType.OMOT_FileObj,
                        "Windows File system", OMErrorType.VALIDATION,
                        null, null);
                    return ReturnValue;
                }

                FileInfo fileObj = new FileInfo(FilePath);
                // File.Delete throws on a read-only file, so the attribute is reset to Normal
                // first; this also clears other attributes such as hidden.
                if (fileObj.IsReadOnly)
                {
                    fileObj.Attributes = FileAttributes.Normal;
                }
                fileObj = null;

                File.Delete(FilePath); 
            }
            catch (Exception Ex)
            {
                // Exceptions during delete reuse the EC_SourceFileNotFound code but are typed
                // EXTERNAL, which sets them apart from the VALIDATION case above.
                ReturnValue = new OMError(OMErrorCodes.EC_SourceFileNotFound, "File Delete Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }
            
            return null;
        }


        /// <summary>
        /// This function copies a file to the specified destination
        /// (overwrites the file if already exists)
        /// </summary>
        /// <param name="SourcePath">Source file</param>
        /// <param name="DestinationPath">Destination file</param>
        /// <returns>OMError if any</returns>
        public OMError CopyFile(String SourcePath, String DestinationPath)
        {
            OMError ReturnValue = null;

            try
            {
                // SourcePath Validation
                if (!File.Exists(SourcePath))
                {
                    ReturnValue = new OMError(OMErrorCodes.EC_SourceFileNotFound,
                        "File Copy Failed. Source File: " + SourcePath + " not found.",
                        OMErrorObjectType.OMOT_FileObj,
                        "Windows File system", OMErrorType.VALIDATION,
                        null, null);
                    return ReturnValue;
                }

                // The overwrite flag is true, so an existing destination is replaced in one call.
                File.Copy(SourcePath, DestinationPath, true);
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_CopyFileFailed, "File Copy Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }

            return null;
        }


        /// <summary>
        /// This function determines whether a file exists at the FilePath
        /// </summary>
        /// <param name="FilePath">File path with extension</param>
        public bool IsFileExists(String FilePath)
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// This function determines the size of the file at the specified FilePath
        /// </summary>
        /// <param name="FilePath">File path with extension</param>
        /// <param name="FileSize">File size written to this variable at function exit</param>
        /// <returns>OMError if any</returns>
        public OMError GetFileSize(String FilePath, out ulong FileSize)
        {
            OMError ReturnValue = null;
            // Set before the try so the caller sees 0 when the size cannot be read;
            // FileInfo.Length throws for a missing file, which lands in the catch.
            FileSize = 0;

            try
            {
                FileInfo fileObj = new FileInfo(FilePath);
                // FileInfo.Length is a long that is never negative, so the cast to ulong keeps the
                // value.
                FileSize = (ulong)fileObj.Length;
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FileGetSize, "File GetSize Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }
            
            return null;
        }


        /// <summary>
        /// Not supported by this file system; always returns null
        /// </summary>
        public OMError RetrieveFile(String FilePath)
        {
            return null;
        }


        #endregion

        #region Folders


        /// <summary>
        /// This function creates a new Directory if the folder path does not exist 
        /// </summary>
        /// <returns>OMError if any</returns>
        public OMError CreateFolder(String FolderPath)
        {
            OMError ReturnValue = null;

            try
            {
                // Directory.CreateDirectory also creates missing parent folders and does nothing
                // if the folder already exists, so an existing path is not an error.
                Directory.CreateDirectory(FolderPath);
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderCreationFailed,
                    "Directory Creation Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }

            return null;
        }


        /// <summary>
        /// This function moves a directory from SourcePath to DestinationPath
        /// </summary>
        /// <returns>OMError if any</returns>
        public OMError MoveFolder(String SourcePath, String DestinationPath)
        {
            OMError ReturnValue = null;

            try
            {
               // Directory.Move throws if the destination already exists or lies on a different
               // volume; both cases become EC_FolderMoveFailed.
               Directory.Move(SourcePath, DestinationPath);
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderMoveFailed, "Directory Move Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }
            
            return null;
        }


        /// <summary>
        /// This function deletes a directory through SASMOMDirectory; 
        /// returns an error if the path is in the avoid delete list.
        /// For a recursive delete, use the overloaded function DeleteFolder(FolderPath, Recursive)
        /// </summary>
        /// <returns>OMError if any</returns>
        public OMError DeleteFolder(String FolderPath)
        {
            OMError ReturnValue = null;

            try
            {

                // The last Context argument names this method so the folder call can be traced to
                // its caller; the zero ids and empty strings carry no other data here.
                Context ctxt = new Context(0, 0, string.Empty, string.Empty, "Welbeza.FileAccessLayer.WindowsFileSystem.DeleteFolder(FolderPath)");
                // A false result means the folder was not deleted because its path is in the avoid
                // delete list, not that an exception occurred.
                if (false == SASMOMDirectory.DeleteFolder(FolderPath, ctxt))
                {
                    ReturnValue = new OMError(OMErrorCodes.EC_SasCheck_Folder_Path_Is_Not_Deleted,
                    "Directory path is in Avoid delete list",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.PROCESSING,
                    null, null);
                    return ReturnValue;
                }
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderDeleteFailed, "Directory Delete Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }
            
            return null;
        }

        /// <summary>
        /// Deletes a directory through SASMOMDirectory with an explicit Recursive flag; returns a
        /// PROCESSING error when the path is in the avoid delete list and an EXTERNAL error on any
        /// exception.
        /// </summary>
        public OMError DeleteFolder(String FolderPath, bool Recursive)
        {
            OMError ReturnValue = null;

            try
            {
                Context ctxt = new Context(0, 0, string.Empty, string.Empty, "Welbeza.FileAccessLayer.WindowsFileSystem.DeleteFolder(FolderPath,Recursive)");
                // Same refusal rule as the single-argument overload; Recursive is passed through
                // unchanged to SASMOMDirectory.DeleteFolder.
                if (false == SASMOMDirectory.DeleteFolder(FolderPath, Recursive, ctxt))
                {
                    ReturnValue = new OMError(OMErrorCodes.EC_SasCheck_Folder_Path_Is_Not_Deleted,
                    "Directory path in Avoid delete list",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.PROCESSING,
                    null, null);
                    return ReturnValue;
                }
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderDeleteFailed, "Directory Delete Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }

            return null;
        }

        /// <summary>
        /// This function copies a directory from SourcePath to DestinationPath
        /// </summary>
        /// <returns>OMError if any</returns>
        public OMError CopyFolder(String SourcePath, String DestinationPath)
        {
            OMError ReturnValue = null;
            DirectoryInfo di = null;
            DirectoryInfo[] tmpDirs = null;
            FileInfo[] tmpFiles = null;

            try
            {
                di = new DirectoryInfo(SourcePath);

                // Creates the destination (and any missing parents) so the file copies below have
                // a folder to write into.
                if (! Directory.Exists(DestinationPath))
                {
                    Directory.CreateDirectory(DestinationPath);
                }

                tmpFiles = di.GetFiles();
                foreach (FileInfo fi in tmpFiles)
                {
                    // File.Copy without the overwrite flag throws if the target file already
                    // exists, so copying into a folder that already holds a file of the same name
                    // fails the whole copy.
                    File.Copy(fi.FullName, DestinationPath + "\\" + fi.Name);
                }

                tmpDirs = di.GetDirectories();
                foreach (DirectoryInfo subdir in tmpDirs)
                {
                    // An error returned by the recursive call stops the copy and is passed to the
                    // caller; files copied before a failure at this level are left in place.
                    OMError SubError = CopyFolder(subdir.FullName, DestinationPath + "\\" + subdir.Name);
                    if (SubError != null)
                    {
                        return SubError;
                    }
                }
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderCopyFailed, "Directory Copy Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }
            finally
            {
                di = null;
            }
           
            return null;
        }


        /// <summary>
        /// This function determines total count of files in a given directory.
        /// </summary>
        /// <returns>OMError if any</returns>
        public OMError GetFileCount(String FolderPath, ref ulong FileCount)
        {
            OMError ReturnValue = null;
            String[] FileEntries = null;
            
            try
            {
                // Directory.GetFiles throws if the folder does not exist, which is reported as
                // EC_FolderGetFileCount.
                FileEntries = Directory.GetFiles(FolderPath);
                FileCount = Convert.ToUInt64(FileEntries.Length);
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderGetFileCount, 
                    "Directory File Count Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }

            return null;
        }

        /// <summary>
        /// Not supported by this file system; always returns null
        /// </summary>
        public OMError RetrieveAllFiles(String FolderPath)
        {
            return null;
        }


        /// <summary>
        /// Not supported by this file system; always returns null
        /// </summary>
        public OMError RetrieveFileFromFolder(String FolderPath, String FileName)
        {
            return null;
        }


        /// <summary>
        /// This function determines if the given FolderPath exists
        /// </summary>
        public bool IsFolderExists(String FolderPath)
        {
            if (Directory.Exists(FolderPath))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// This function determines the total size of all files in the folder and its subfolders
        /// </summary>
        /// <returns>OMError if any</returns>
        public OMError GetFolderSize(String FolderPath, out ulong FolderSize)
        {
            OMError ReturnValue = null;
            // Set before the try so the out parameter has a defined value of 0 when an exception
            // is caught.
            FolderSize = 0;

            try
            {
                DirectoryInfo di = new DirectoryInfo(FolderPath);
                FolderSize = GetFolderSize(di);
            }
            catch (Exception Ex)
            {
                ReturnValue = new OMError(OMErrorCodes.EC_FolderGetSize,
                    "Directory GetFolderSize Failed",
                    OMErrorObjectType.OMOT_FileObj,
                    "Windows File system", OMErrorType.EXTERNAL,
                    Ex, null);
                return ReturnValue;
            }

            return null;
        }


        #endregion

        #endregion

        #region Private helper methods


        /// <summary>
        /// Sums file lengths in this folder and all subfolders recursively. Any access error on a
        /// file or subfolder throws, and the public overload turns it into one error with
        /// FolderSize left at 0. Example: files of 100 and 50 bytes plus a subfolder holding 25
        /// bytes give 175.
        /// </summary>
        private ulong GetFolderSize(DirectoryInfo DirectoryInfoObj)
        {
            ulong FileSizeConsolidated = 0;

            foreach (FileInfo fi in DirectoryInfoObj.GetFiles())
            {
                FileSizeConsolidated += (ulong)fi.Length;
            }

            foreach (DirectoryInfo di in DirectoryInfoObj.GetDirectories())
            {
                FileSizeConsolidated += GetFolderSize(di);
            }

            return FileSizeConsolidated;

        }

        #endregion
    }
}//End of namespace
