/*
 * Reads an XML cleanup configuration and, for each configured temp folder, deletes files matching
 * its extension patterns whose last access is at least a given number of days old. It then cleans
 * subfolders depth-first and deletes those left empty. Main finds the configuration, collects each
 * TempFolder's attributes and avoid list, and calls CleanUpFolder only when CanFolderBeDeleted
 * approves the root. CleanUpFolder calls itself for each approved subfolder, passing the same
 * avoid list down, and uses IsDirectoryEmpty afterwards to decide on removal. Log writes one text
 * file per day, and failures that reach the outer handlers go to the Windows event log.
 */
namespace ALCleanup
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml.XPath;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    using Welbeza;
    using Welbeza.IOProxy;

    class ALCleanup
    {
        /// <summary>
        /// Created only inside CleanUpFolder's outer catch and then reused by later failures on the
        /// same instance, including recursive calls; Main's catch uses its own local EventLog
        /// instead.
        /// </summary>
        public EventLog objEventLog; 
        static void Main(string[] args)
        {
            string installtionDir = null;
            string configFilePath = null;
            string folderPath = null;
            string deleteOlderthan = null;
            string fileExt = null;
            string delComments = null;
            List<string> lst_FoldersToAvoid = null;
            ALCleanup objCln = new ALCleanup();


            try
            {
                objCln.Log("Utility started running at : " + DateTime.Now.ToLongTimeString(), "", true);
                // The callback accepts a server certificate only when there are no SSL policy
                // errors, and it applies to requests the process makes through
                // ServicePointManager.
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ServerValidateCertificate);
                // An empty or missing SHAREDDRIVEROOT setting makes the configuration path fall
                // back to the installation directory.
                string configDir = ConfigurationManager.AppSettings["SHAREDDRIVEROOT"];
                if (string.IsNullOrEmpty(configDir))
                {
                    installtionDir = ALCommon.GetInstallationDir();
                    configFilePath = installtionDir + @"Configuration\XML\ALCleanUp.xml";
                }
                else
                {
                    configFilePath = configDir + @"\Configuration\XML\ALCleanUp.xml";
                }
                // Returning here skips the closing "stopped running" log entry, because that entry
                // sits after the try block.
                if (!File.Exists(configFilePath))
                {
                    Console.WriteLine();
                    Console.WriteLine("ALCleanUp.xml could not be found on the specified path - " + configFilePath);
                    Console.WriteLine();
                    objCln.Log("ALCleanUp.xml could not be found on the specified path - " + configFilePath, "", true);
                    return;
                }
                XPathDocument doc = new XPathDocument(configFilePath);
                XPathNavigator nav = doc.CreateNavigator();

                // The double slashes match TempFolder elements at any depth under WelbeZaFolders,
                // not just direct children.
                XPathNodeIterator nodeIterator = nav.Select("ALCleanUp//WelbeZaFolders//TempFolder");
                while (nodeIterator.MoveNext())
                {
                    // GetAttribute returns an empty string for a missing attribute. An empty
                    // DeleteOlderThan therefore fails to parse in CleanUpFolder, and Main's catch
                    // then ends processing of all remaining TempFolder nodes.
                    folderPath = nodeIterator.Current.GetAttribute("Location", "");
                    deleteOlderthan = nodeIterator.Current.GetAttribute("DeleteOlderThan", "");
                    fileExt = nodeIterator.Current.GetAttribute("FileExtList", "");
                    delComments = nodeIterator.Current.GetAttribute("Comments", "");

                    // A fresh avoid list is built for each TempFolder. Entries must equal a
                    // subfolder's FullName exactly, because List.Contains compares whole strings
                    // ordinally.
                    XPathNodeIterator nodeFoldersIterator = nodeIterator.Current.Select("AVIODFOLDERLIST/AVOIDFOLDER");
                    lst_FoldersToAvoid = new List<string>();
                    while (nodeFoldersIterator.MoveNext())
                    {
                        lst_FoldersToAvoid.Add(nodeFoldersIterator.Current.Value);
                    }

                    StringBuilder xmlData = new StringBuilder(20);
                    xmlData.AppendFormat("<ADDITIONALINFO><LOCATION>{0}</LOCATION><DELETEOLDERTHAN>{1}</DELETEOLDERTHAN><FILEEXTLIST>{2}</FILEEXTLIST><COMMENTS>{3}</COMMENTS></ADDITIONALINFO>", folderPath, deleteOlderthan, fileExt, delComments);
                    Context context = new Context(0, 0, "", "ALCLEANUP", xmlData.ToString());
                    // Only the contents of the root folder are cleaned; the root itself is never
                    // deleted by this path.
                    if (SASMOMDirectory.CanFolderBeDeleted(folderPath, context))
                       objCln.CleanUpFolder(folderPath, deleteOlderthan, fileExt, delComments, lst_FoldersToAvoid);

                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes CleanUpFolder lands here and stops the loop, so later
                // TempFolder entries are not processed.
                EventLog objEventLog = new EventLog("SAS MOM");
                objEventLog.Source = "AlCleanup Utility";
                objEventLog.WriteEntry("Error in ALCleaup. \r\nMessage : " + ex.Message, EventLogEntryType.Error);
            }
            objCln.Log("Utility stopped running at : " + DateTime.Now.ToLongTimeString(), "", true);
        }

        public void CleanUpFolder(string LocationFolder, string Period, string Ext, string DelComments, List<string> lst_FoldersToAvoid)
        {
            FileInfo[] files = null;

            int i = 0;
            int j = 0;
            int k = 0;
            // This runs outside the try, so a non-numeric Period throws to the caller. For
            // example, "7" means files last accessed seven or more whole days ago.
            int days = Convert.ToInt32(Period);

            try
            {
                // For example, "*.tmp;;*.log" becomes two patterns, "*.tmp" and "*.log", because
                // empty segments are dropped. Each pattern is applied only to this folder's own
                // files. An empty Ext deletes no files here, but subfolders are still processed.
                string[] strArrExt = Ext.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (Directory.Exists(LocationFolder))
                {
                    DirectoryInfo diTemp = new DirectoryInfo(LocationFolder);
                    DirectoryInfo[] DirInfo = null;
                    try
                    {
                        // The subfolder list is taken before any files are deleted. If access is
                        // denied, the whole folder is skipped silently, with no log entry.
                        DirInfo = diTemp.GetDirectories();
                    }
                    catch (System.UnauthorizedAccessException uaex)
                    {
                        return;
                    }
                    

                    for (k = 0; k < strArrExt.Length; k++)
                    {
                        try
                        {
                            files = diTemp.GetFiles(strArrExt[k]);
                        }
                        catch (System.UnauthorizedAccessException uaex)
                        {
                            continue;
                        }

                        for (i = 0; i < files.Length; i++)
                        {
                            // TimeSpan.Days truncates. With days = 7, a file last accessed 6 days
                            // and 23 hours ago gives 6 and is kept.
                            TimeSpan diffofDt = DateTime.Now - files[i].LastAccessTime;
                            if (diffofDt.Days >= days)
                            {
                                try
                                {
                                    // The read-only flag is cleared first, because FileInfo.Delete
                                    // throws on read-only files.
                                    if (files[i].IsReadOnly == true)
                                    {
                                        FileAttributes fa = files[i].Attributes;
                                        File.SetAttributes(files[i].FullName, fa & ~FileAttributes.ReadOnly);
                                    }
                                    files[i].Delete();
                                    Log("File Deleted Sucessefully", files[i].FullName, false);
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one file is logged, and the loop moves on to
                                    // the next file.
                                    Log("Unable to delete file", ex.ToString(), false);
                                } 
                            }
                        }
                    }

                    for (j = 0; j < DirInfo.Length; j++)
                    {
                        string fullName = null;

                        try
                        {
                            fullName = DirInfo[j].FullName;
                        }
                        catch (System.UnauthorizedAccessException uaex)
                        {
                            continue;
                        }
                        // A matched avoid entry is neither cleaned nor deleted, and it is removed
                        // from the list shared by all recursion levels. Each entry is therefore
                        // honoured at most once per TempFolder.
                        if (lst_FoldersToAvoid.Count > 0 && lst_FoldersToAvoid.Contains(fullName))
                        {
                            lst_FoldersToAvoid.Remove(fullName);
                        }
                        else
                        {
                            StringBuilder xmlData = new StringBuilder(20);
                            // The context carries the original top-level settings, because Period,
                            // Ext and DelComments are passed down unchanged through the recursion.
                            xmlData.AppendFormat("<ADDITIONALINFO><LOCATION>{0}</LOCATION><DELETEOLDERTHAN>{1}</DELETEOLDERTHAN><FILEEXTLIST>{2}</FILEEXTLIST><COMMENTS>{3}</COMMENTS></ADDITIONALINFO>", LocationFolder, Period, Ext, DelComments);
                            Context context = new Context(0, 0, "", "ALCLEANUP", xmlData.ToString());
                            if (SASMOMDirectory.CanFolderBeDeleted(fullName, context))
                            {
                                // Recursing first means the emptiness check below sees what
                                // remains after the subfolder's own old files and empty children
                                // are gone.
                                CleanUpFolder(fullName, Period, Ext, DelComments, lst_FoldersToAvoid);
                                // IsDirectoryEmpty also reports true when listing is denied.
                                // Deletion is then attempted anyway, and any failure is caught and
                                // logged below.
                                bool isEmpty = IsDirectoryEmpty(fullName);
                                if (isEmpty.Equals(true))
                                {
                                    try
                                    {
                                        if ((DirInfo[j].Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                        {
                                            // The read-only attribute is cleared so the folder
                                            // deletion is not refused on that account.
                                            File.SetAttributes(DirInfo[j].FullName, DirInfo[j].Attributes & ~FileAttributes.ReadOnly);
                                        }
                                        SASMOMDirectory.DeleteFolder(DirInfo[j].FullName, context);
                                        Log("SubDirectory Deleted Sucessefully", fullName, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log("Unable to delete SubDirectory", ex.ToString(), false);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Log("Location Folder dose not exists", LocationFolder, false);
                }
            }
            catch (Exception ex)
            {
                // The event log object is created once and kept in the field, so later failures on
                // this instance reuse it.
                if (objEventLog == null)
                { 
                  objEventLog = new EventLog("SAS MOM");
                }
                objEventLog.Source = "AlCleanup Utility";
                objEventLog.WriteEntry("Error in ALCleaup. \r\nMessage : " + ex.Message, System.Diagnostics.EventLogEntryType.Error); 
            }
        }

        /// <summary>
        /// Returns true only when the folder has no files and no subfolders. It also returns true
        /// when listing subfolders is denied. Exceptions from GetFiles are not caught and reach the
        /// caller.
        /// </summary>
        public bool IsDirectoryEmpty(string DirPath)
        {
            bool result = true;

            DirectoryInfo di = new DirectoryInfo(DirPath);
            DirectoryInfo[] DirInfo = null;
            try
            {
                DirInfo = di.GetDirectories();
            }
            catch (System.UnauthorizedAccessException uaex)
            {
                return true;
            }

            if (di.GetFiles().Length == 0 && DirInfo.Length == 0)
            {
                result = true;
                return result;
            }
            else
            {
                result = false;
                return result;
            }
        }

        /// <summary>
        /// Compulsory entries are always written. Other entries are written only when the EnableLog
        /// registry value under SOFTWARE\WELBEZA is exactly "1". Exceptions are rethrown to the
        /// caller, so a logging failure inside a per-file catch escapes to CleanUpFolder's outer
        /// handler.
        /// </summary>
        private void Log(string LogComment, string LogFilePath, bool IsCompulsory)
        {
            string sFlagEnableLog = null;

            sFlagEnableLog = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "EnableLog");

            if (IsCompulsory == false)
            {
                if ((String.IsNullOrEmpty(sFlagEnableLog)) || (sFlagEnableLog != "1"))
                {
                    return;
                }
            }

            string sLogDBFolder = ALCommon.GetInstallationDir();

            sLogDBFolder += "\\Logs\\ALCleanup\\";

            if (!Directory.Exists(sLogDBFolder))
            {
                Directory.CreateDirectory(sLogDBFolder);
            }

            FileStream fs = null;
            StreamWriter textWriter = null;

            StringBuilder sbLogName = new StringBuilder();

            // The file name is the current long date followed by "_CleanupLog.txt", so all runs on
            // the same day share one file in Logs\ALCleanup under the installation directory.
            sbLogName.AppendFormat("{0}{1}_CleanupLog.txt", sLogDBFolder, DateTime.Now.ToLongDateString());

            string strLogFile = null;

            strLogFile = sbLogName.ToString();

            try
            {
                // Appending to an existing file keeps earlier entries from the same day; otherwise
                // a new file is created.
                if (File.Exists(strLogFile))
                {
                    fs = new FileStream(strLogFile, FileMode.Append);
                }
                else
                {
                    fs = new FileStream(strLogFile, FileMode.Create);
                }

                textWriter = new StreamWriter(fs);

                textWriter.WriteLine("Comment:                    " + LogComment);
                // DateTime.Now.Date has its time set to midnight, so this line records only the
                // day, not the moment of the entry.
                textWriter.WriteLine("Date:                       " + DateTime.Now.Date);

                // The FilePath line is written only when a path or detail text was supplied.
                // Compulsory start and stop entries pass an empty string and so omit it.
                if (!String.IsNullOrEmpty(LogFilePath))
                {
                    textWriter.WriteLine("FilePath:                       " + LogFilePath);
                }

                textWriter.WriteLine();
                textWriter.WriteLine("-----------------------------------------------------------");

                textWriter.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when SslPolicyErrors is None; any policy error rejects the
        /// certificate.
        /// </summary>
        private static bool ServerValidateCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslError)
        {
            return sslError == SslPolicyErrors.None;
        }
    }
}
