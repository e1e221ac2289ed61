using System;
using System.IO;
using System.IO.Compression;

namespace Welbeza.Services.Plugins.ManagedPlugInsWrapper
{
    /// <summary>
    /// Zip archives of folders, on System.IO.Compression. The methods answer "SUCCESS", or the failure's message.
    /// </summary>
    public class ZipWrapper
    {
        /// <summary>
        /// Whether the entries keep their paths below the source folder (true) or only their file names.
        /// </summary>
        public bool PreservePaths = true;

        /// <summary>
        /// File names left out of the archive, separated by '|'.
        /// </summary>
        public string FilesToExclude = null;

        /// <summary>
        /// How hard the entries are compressed: Store keeps them as they are, Typical and Best both use the
        /// optimal level of System.IO.Compression.
        /// </summary>
        public enum CompressionLevelEnum { Store, Fastest, Typical, Best }

        public CompressionLevelEnum CompressionLevel = CompressionLevelEnum.Best;

        /// <summary>
        /// Asks for a self-extracting archive. System.IO.Compression has no extractor stub to put in front of the
        /// archive, so a plain .zip is written either way.
        /// </summary>
        public bool CreateSEA = false;

        /// <summary>
        /// Zips the files of SourcePath and its subfolders into DestinationDirectory\ZipFileName.zip. The archive is
        /// written aside first, and an earlier archive of that name in the source folder is left out.
        /// </summary>
        public string ZipFiles(string SourcePath, string DestinationDirectory, string ZipFileName)
        {
            string strTempPath = Path.GetTempFileName();
            try
            {
                File.Delete(strTempPath);
                using (ZipArchive objArchive = ZipFile.Open(strTempPath, ZipArchiveMode.Create))
                {
                    AddFolder(objArchive, SourcePath, "", SourcePath.TrimEnd('\\', '/') == DestinationDirectory.TrimEnd('\\', '/') ? ZipFileName + ".zip" : null);
                }
                File.Copy(strTempPath, Path.Combine(DestinationDirectory, ZipFileName + ".zip"), true);
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                File.Delete(strTempPath);
            }
        }

        private void AddFolder(ZipArchive objArchive, string strFolder, string strEntryFolder, string strOwnZipName)
        {
            string strExclude = "|" + FilesToExclude + "|";
            foreach (string strFile in Directory.GetFiles(strFolder))
            {
                string strName = Path.GetFileName(strFile);
                if (strExclude.IndexOf("|" + strName + "|", StringComparison.OrdinalIgnoreCase) < 0 && !(strEntryFolder == "" && strName == strOwnZipName))
                {
                    objArchive.CreateEntryFromFile(strFile, PreservePaths ? strEntryFolder + strName : strName,
                        CompressionLevel == CompressionLevelEnum.Store ? System.IO.Compression.CompressionLevel.NoCompression
                        : CompressionLevel == CompressionLevelEnum.Fastest ? System.IO.Compression.CompressionLevel.Fastest : System.IO.Compression.CompressionLevel.Optimal);
                }
            }
            foreach (string strSubFolder in Directory.GetDirectories(strFolder))
            {
                AddFolder(objArchive, strSubFolder, strEntryFolder + Path.GetFileName(strSubFolder) + "/", strOwnZipName);
            }
        }

        /// <summary>
        /// Extracts ZipFilePath into DestinationDirectory (made if missing), overwriting files already there.
        /// </summary>
        public string UncompressZipFile(string ZipFilePath, string DestinationDirectory)
        {
            try
            {
                using (ZipArchive objArchive = ZipFile.OpenRead(ZipFilePath))
                {
                    foreach (ZipArchiveEntry objEntry in objArchive.Entries)
                    {
                        string strTarget = Path.GetFullPath(Path.Combine(DestinationDirectory, objEntry.FullName.Replace('\\', '/')));
                        if (objEntry.Name == "")
                        {
                            Directory.CreateDirectory(strTarget);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                        objEntry.ExtractToFile(strTarget, true);
                    }
                }
                return "SUCCESS";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
