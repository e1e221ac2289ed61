/*
 * Decides whether a folder on disk may be deleted, and deletes it only when the rules allow it,
 * logging refusals and failures. DeleteFolder validates the path, asks CanFolderBeDeleted, then
 * strips trailing backslashes and calls Directory.Delete. CanFolderBeDeleted turns the path into
 * an upper-case absolute form ending in one backslash and compares it by prefix against lists of
 * FolderInfo entries. When the registry marks web services as installed, tenant mount points and
 * shadow folders come from the infrastructure web service; the AvoidFolderDeletion.xml file in the
 * installation directory is then checked as well. FolderInfo normalizes its own path, so both
 * sides of every comparison share one form.
 */
using System;
using Welbeza;
using Welbeza.WebServices.ALInfrastructureWS;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;

// DESCRIPTION   : Methods to manage folders on disk for Shadow Folder approach to folder deletion.
//                 These methods will be exposed by ALCommonExtension.dll so that AL_WSREferences.dll
//                 can use them.
//                 Methods to manage shadow folders inside FileSytem and XMLFileSystem root directories
//                 of different tenants.

namespace Welbeza.IOProxy
{
    public class SASMOMDirectory 
    {
        /// <summary>
        /// Created on first use in WriteLog and locked around creating the log folder and appending
        /// each entry.
        /// </summary>
        private static object      WriteFileLock = null;

        #region Public Methods

        /// <summary>
        /// Non-recursive form. A folder that still holds files or subfolders makes Directory.Delete
        /// throw an IOException, which the main overload logs and rethrows.
        /// </summary>
        public static bool DeleteFolder(string FolderPath, Context OperationContext)
        {
            return(DeleteFolder(FolderPath, false, OperationContext));
        }

        /// <summary>
        /// Returns true only when the folder existed, passed CanFolderBeDeleted and was removed.
        /// Returns false, with a log entry, when the rules refuse it or it no longer exists at
        /// delete time. Throws for a null or empty path, a missing folder, and any failure in the
        /// check or the delete.
        /// </summary>
        public static bool DeleteFolder(string FolderPath, bool Recursive, Context OperationContext)
        {
            bool        FolderCanBeDeleted  = false;
            string      CommonLogDetails    = null;

            // Built from the caller's text before validation, so the refusal messages and both
            // catch blocks quote the path as given, even after it is trimmed further down.
            CommonLogDetails = PrepareCommonLogDetailsString(FolderPath, Recursive);
            if (string.IsNullOrEmpty(FolderPath))
            {
                throw (new Exception("Folder path cannot be null or empty"));
            }

            // Checked on the raw path; a missing folder throws instead of returning false.
            if (!Directory.Exists(FolderPath))
            {
                throw (new DirectoryNotFoundException("Could not find a part of the path '" + FolderPath + "'"));
            }

            try
            {
                // The check normalizes a copy, so FolderPath keeps the caller's text and case.
                FolderCanBeDeleted = CanFolderBeDeleted(FolderPath, OperationContext);
            }
            catch (Exception e)
            {
                WriteLog("Exception Error Processing DeleteFolder Call: " + CommonLogDetails + "\r\n         " + e.Message, OperationContext);

                throw e;
            }

            try
            {
                if (FolderCanBeDeleted)
                {
                    // Trailing backslashes are stripped before Directory.Exists and
                    // Directory.Delete.
                    Utility.DeNormalizeFolderPath(ref FolderPath);
                    // Rechecked after trimming. If the folder disappeared after the first check,
                    // the call logs it as invalid and returns false instead of throwing.
                    if (Directory.Exists(FolderPath))
                    {
                        Directory.Delete(FolderPath, Recursive);
                        return (true);
                    }
                    else
                    {
                        WriteLog("Invalid " + CommonLogDetails, OperationContext);
                        return (false);
                    }
                }
                else
                {
                    // Refusals are logged but not thrown, so the caller sees only false.
                    WriteLog("Attempt to delete " + CommonLogDetails, OperationContext);
                    return (false);
                }
            }
            catch (Exception e)
            {
                WriteLog("Exception : Deleting " + CommonLogDetails + " \r\n         " + e.Message, OperationContext);

                throw e;
            }
        }

        /// <summary>
        /// Passes a copy to the ref overload, so the caller's string is not changed.
        /// </summary>
        public static bool CanFolderBeDeleted(string FolderPath, Context OperationContext)
        {
            return (CanFolderBeDeleted(ref FolderPath, OperationContext));
        }

        /// <summary>
        /// Starts from allowed and applies three rule sets in order. The tenant avoid list can
        /// refuse, the tenant allow list can then allow again, and the file-based avoid list has
        /// the last word. On return FolderPath holds the normalized form: "c:/data/x" becomes
        /// "C:\DATA\X\".
        /// </summary>
        public static bool CanFolderBeDeleted(ref string FolderPath, Context OperationContext)
        {
            List<FolderInfo>    AvoidDeleteFolders = null;
            List<FolderInfo>    AllowDeleteFolders = null;
            List<FolderInfo>    AvoidDeleteFolders2 = null;
            bool                CanFolderBeDeleted = true;

            try
            {
                // Slashes become backslashes before the dot-segment test, so "a/../b" is caught as
                // well.
                FolderPath = FolderPath.Replace('/', '\\');
                Utility.NormalizeFolderPath(ref FolderPath);
                // Because normalization appends a backslash, a path ending in a dot segment is
                // matched too: "C:\A\.." becomes "C:\A\..\".
                if (FolderPath.Contains("\\..\\") || FolderPath.Contains("\\.\\"))
                {
                    //Malicious path. try to hack the system by using this kind of input. Reject it.
                    throw (new Exception("Malicious Folder Path: " + FolderPath));
                }
                // Resolve relative paths and other remaining forms to the absolute path before comparing.
                FolderPath = Path.GetFullPath(FolderPath);
                // A relative input gains the current directory in that directory's own case.
                // Normalizing again restores the upper-case, backslash-terminated form that
                // FolderInfo stores.
                Utility.NormalizeFolderPath(ref FolderPath);

                //If installation linked with Web services then read all tenant setting of folder supported for deletion
                if (ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "WebServicesInstalled") == "1")
                {
                    // Any service error throws here; the outer catch logs it and rethrows, so it
                    // surfaces as an exception rather than a result.
                    ReadAllTenantFolderSettings(OperationContext, out AvoidDeleteFolders, out AllowDeleteFolders);
                    foreach (FolderInfo FolderInfoObj in AvoidDeleteFolders)
                    {
                        // The first test refuses the protected folder itself and any ancestor of
                        // it: deleting "C:\" is refused when "C:\T\MOUNT\" is listed. The second
                        // test refuses descendants only when AllowChildDeletion is false.
                        if (FolderInfoObj.FolderPath.StartsWith(FolderPath) ||
                            (FolderPath.StartsWith(FolderInfoObj.FolderPath) && (FolderInfoObj.AllowChildDeletion == false)))
                        {
                            CanFolderBeDeleted = false;
                            break;
                        }
                    }

                    foreach (FolderInfo FolderInfoObj in AllowDeleteFolders)
                    {
                        // Allows again a listed non-shadow folder itself, or any strict descendant
                        // of an entry with AllowChildDeletion. Worked case with mount point
                        // "D:\M\": "D:\M\SHADOW_FOLDER\A\" is first refused as a child of the
                        // mount point. It is allowed again as a child of the shadow folder.
                        // "D:\M\SHADOW_FOLDER\" itself stays refused because it is a shadow entry.
                        if ((FolderInfoObj.FolderPath.Equals(FolderPath) && (FolderInfoObj.IsShadowFoder == false)) ||
                            ((FolderInfoObj.FolderPath.Equals(FolderPath) == false) &&
                             (FolderPath.StartsWith(FolderInfoObj.FolderPath)) &&
                             (FolderInfoObj.AllowChildDeletion == true)))
                        {
                            CanFolderBeDeleted = true;
                        }
                    }
                }

                //Even if deletion is allowed as per the tenant setting, still need to check in the solution specific settings file.
                if (CanFolderBeDeleted)
                {
                    // Runs only while still allowed. A missing AvoidFolderDeletion.xml throws
                    // here, so even paths the tenant rules allow fail with an exception.
                    ReadAvoidDeleteFolderSettings(out AvoidDeleteFolders2);
                    foreach (FolderInfo FolderInfoObj in AvoidDeleteFolders2)
                    {
                        if (FolderInfoObj.FolderPath.StartsWith(FolderPath) ||
                            (FolderPath.StartsWith(FolderInfoObj.FolderPath) && (FolderInfoObj.AllowChildDeletion == false)))
                        {
                            CanFolderBeDeleted = false;
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog("Exception Error Processing CanFolderBeDeleted Call: " + e.Message, OperationContext);

                CanFolderBeDeleted = false;

                throw (e);
            }

            return (CanFolderBeDeleted);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Fetches the XML list of all tenants, reads the Name attribute of each TenantList/Tenant
        /// element, and adds that tenant's folders to both lists. A non-empty message from
        /// GetAllTenants is thrown as an error. A list with no tenants yields two empty lists.
        /// </summary>
        protected static void ReadAllTenantFolderSettings(Context OperationContext, 
                                                          out List<FolderInfo>    AvoidDeleteFolders,      //Contain both file system + XML file system
                                                          out List<FolderInfo>    AllowDeleteFolders)      //Shadow folders
        {
            string                          ExceptionMessage  = null;
            string                          TenantNamesXml    = null;
            string                          Message           = null;
            InfrastructureService           InfrastructureWebServiceObj = null;

            AvoidDeleteFolders = new List<FolderInfo>();
            AllowDeleteFolders = new List<FolderInfo>();

            InfrastructureWebServiceObj = new InfrastructureService();
            InfrastructureWebServiceObj.ALServiceHeaderValue = new ALServiceHeader();

            InfrastructureWebServiceObj.ALServiceHeaderValue.SessionID  = OperationContext.SessionID;
            InfrastructureWebServiceObj.ALServiceHeaderValue.UserID     = OperationContext.UserID;
            InfrastructureWebServiceObj.ALServiceHeaderValue.TenantName = OperationContext.TenantName;
            InfrastructureWebServiceObj.Url                             = ALCommon.GetWebServiceURL("ALInfrastructureWS");

            Message            = InfrastructureWebServiceObj.GetAllTenants(ref TenantNamesXml);

            // A null or empty message means success; any text is the service's error.
            if (string.IsNullOrEmpty(Message))
            {
                XPathDocument   TenantDocument = null;
                XPathNavigator  OperationList = null;
                XPathNodeIterator TenantIterator = null;


                // Parsed through a reader that skips DTDs and has no resolver.
                using (XmlReader TenantReader = XmlReader.Create(new StringReader(TenantNamesXml), CreateSafeReaderSettings()))
                {
                    TenantDocument = new XPathDocument(TenantReader);
                }
                OperationList = TenantDocument.CreateNavigator();
                TenantIterator = OperationList.Select("TenantList/Tenant");
                while (TenantIterator.MoveNext())
                {
                    //Read all the settings of a tenant.
                    //Accordingly populate the arrays
                    ReadTenantFolderSettings(TenantIterator.Current.GetAttribute("Name", ""), ref InfrastructureWebServiceObj, ref AvoidDeleteFolders, ref AllowDeleteFolders);
                }
            }
            else
            {
                ExceptionMessage = "Error Processing ReadAllTenantFolderSettings Call: " + Message;

                throw (new Exception(ExceptionMessage));
            }
        }
        /// <summary>
        /// Adds three entries for each tenant. The file-system mount point goes to the avoid list
        /// with its children protected. The XML mount point goes to the avoid list with its
        /// children deletable. MountPoint\SHADOW_FOLDER goes to the allow list as a shadow folder.
        /// The first service error throws and stops the remaining tenants. The same proxy and
        /// header serve every tenant.
        /// </summary>
        private static void ReadTenantFolderSettings(string TenantName,
                                                     ref InfrastructureService InfrastructureWebServiceObj,
                                                     ref List<FolderInfo> AvoidDeleteFolders,
                                                     ref List<FolderInfo> AllowDeleteFolders)
        {
            string MountPoint       = null;
            string XmlMountPoint    = null;
            string ShadowFolderPath = null;
            string Message          = null;
            string ExceptionMessage = null;
            
            //Get MountPoint for the tenant. MOunt Point folder is a folder that can not be deleted
            Message = InfrastructureWebServiceObj.GetTenantSetting(TenantName, "CONFIGURATION/FILESYSTEM/MOUNTPOINT", ref MountPoint);
            if (string.IsNullOrEmpty(Message))
            {
                AvoidDeleteFolders.Add(new FolderInfo(MountPoint, false));
            }
            else
            {
                ExceptionMessage = "Error Processing ReadAllTenantFolderSettings Call: " + Message;

                throw (new Exception(ExceptionMessage));
            }

            //Get Xml Mount Point for the tenant. Xml Mount Point folder is a folder that can not be deleted
            Message = InfrastructureWebServiceObj.GetTenantSetting(TenantName, "CONFIGURATION/XMLFILESYSTEM/XMLMOUNTPOINT", ref XmlMountPoint);
            if (string.IsNullOrEmpty(Message))
            {
                AvoidDeleteFolders.Add(new FolderInfo(XmlMountPoint, true));
            }
            else
            {
                ExceptionMessage = "Error Processing ReadAllTenantFolderSettings Call: " + Message;

                throw (new Exception(ExceptionMessage));
            }

            // Built from the raw mount point. FolderInfo collapses any doubled backslash, so
            // "D:\Mount\" gives "D:\MOUNT\SHADOW_FOLDER\".
            ShadowFolderPath = MountPoint + "\\SHADOW_FOLDER";
            AllowDeleteFolders.Add(new FolderInfo(ShadowFolderPath, true, true));
        }

        /// <summary>
        /// Reads each AvoidFolderDeletion/Folder element of the file in the installation's Binaries
        /// folder. Elements with an empty or absent Path are skipped. A missing or empty
        /// AllowChildDeletion means children are protected too. Throws if the file does not exist.
        /// </summary>
        protected static void ReadAvoidDeleteFolderSettings(out List<FolderInfo> AvoidDeleteFolders)
        {
            string          XmlPath       = null;
            string          FolderPath    = null;
            string          AllowChildDeletion = null;
            XPathDocument   XPathDocument = null;
            XPathNavigator  XPathNavigator = null;
            XPathNodeIterator XPathNavigatorEnumerator = null;

            AvoidDeleteFolders = new List<FolderInfo>();

            XmlPath = ALCommon.GetInstallationDir() + "Binaries\\AvoidFolderDeletion.xml";

            if (File.Exists(XmlPath))
            {
                XPathDocument = null;
                XPathNavigator = null;

                using (XmlReader SettingsReader = XmlReader.Create(XmlPath, CreateSafeReaderSettings()))
                {
                    XPathDocument = new XPathDocument(SettingsReader);
                }
                XPathNavigator = XPathDocument.CreateNavigator();
                XPathNavigatorEnumerator = XPathNavigator.Select("AvoidFolderDeletion/Folder");
                while (XPathNavigatorEnumerator.MoveNext())
                {
                    FolderPath = XPathNavigatorEnumerator.Current.GetAttribute("Path", "");
                    AllowChildDeletion = XPathNavigatorEnumerator.Current.GetAttribute("AllowChildDeletion", "");

                    if (string.IsNullOrEmpty(FolderPath) == false)
                    {
                        if (string.IsNullOrEmpty(AllowChildDeletion))
                        {
                            AvoidDeleteFolders.Add(new FolderInfo(FolderPath, false));
                        }
                        else
                        {
                            // Convert.ToBoolean accepts only "True" or "False", in any case and
                            // with surrounding whitespace. A value such as "1" throws
                            // FormatException, which aborts the whole check.
                            AvoidDeleteFolders.Add(new FolderInfo(FolderPath, Convert.ToBoolean(AllowChildDeletion)));
                        }
                    }
                }
            }
            else
            {
                string ExceptionMessage = null;
                ExceptionMessage = "Error Processing ReadAvoidDeleteFolderSettings Call: file " + XmlPath + " Not found.";

                throw (new Exception(ExceptionMessage));
            }
        }

        /// <summary>
        /// Readers built with these settings skip any DTD instead of processing it, and have no
        /// resolver, so external entities are not fetched.
        /// </summary>
        private static XmlReaderSettings CreateSafeReaderSettings()
        {
            XmlReaderSettings Settings = new XmlReaderSettings();

            Settings.DtdProcessing = DtdProcessing.Ignore;
            Settings.XmlResolver   = null;

            return (Settings);
        }

        #endregion

        #region Log Methods

        //Params to log the information.
        public static void WriteLog(string Message, Context OperationContext)
        {
            // Appends one entry to Logs\FolderDeletion under the installation directory. The file
            // is named from the process name, with dots turned into dashes, plus the current day,
            // giving one file per process per day.
            DateTime        Now      = DateTime.Now;
            string          MethodName          = null;
            string          StackTraceText      = null;
            string          ProcessName         = null;
            string          InstallationDirPath = null;
            string          LogFolderPath       = null;
            string          LogFilePath         = null;

            ProcessName         = Process.GetCurrentProcess().ProcessName;
            InstallationDirPath = ALCommon.GetInstallationDir();

            ProcessName = ProcessName.Replace(".", "-");

            LogFolderPath = InstallationDirPath + "\\Logs\\FolderDeletion";
            LogFilePath   = LogFolderPath + "\\" + ProcessName + " " + Now.ToString("dd MMM yyyy") + ".txt";

            FileStream      LogFileHandle = null;
            StreamWriter    LogFileWriter = null;
            StringBuilder   LogDetails = new StringBuilder(1024);

            try
            {
                // Skipping one frame drops WriteLog itself. Frame 1 of what remains is then the
                // caller of the method that called WriteLog, and the first line cut from the text
                // below is that direct caller.
                StackTrace      StackTrace = new StackTrace(1, true);
                StackFrame      StackFrame = null;
                MethodBase      Method = null;

                if (StackTrace != null)
                {
                    StackFrame = StackTrace.GetFrame(1);
                    Method = StackFrame.GetMethod();
                    MethodName = Method.ReflectedType + ", " + Method.ToString(); ;
                    StackTraceText = StackTrace.ToString();
                    StackTraceText = StackTraceText.Substring(StackTraceText.IndexOf("\r\n") + 2);
                }

                // A null OperationContext makes this line throw, which sends the entry to the
                // event log instead.
                LogDetails.AppendLine("Time : " + Now.ToString("HH:mm:ss:fff") +
                                      ", TenantName: " + OperationContext.TenantName +
                                      ", UserID: " + OperationContext.UserID +
                                      ", SessionID: " + OperationContext.SessionID +
                                      ", SolutionName: " + OperationContext.SolutionName);
                if (string.IsNullOrEmpty(Message) == false)
                {
                    LogDetails.AppendLine("Message: " + Message);
                }
                // A null AdditionalInformation prints as nothing after the label.
                LogDetails.AppendLine("Add-Information: " + OperationContext.AdditionalInformation);
                LogDetails.AppendLine("MethodName: " + MethodName);
                LogDetails.AppendLine("ThreadID: " + Thread.CurrentThread.ManagedThreadId.ToString());
                LogDetails.AppendLine("Stack Trace: " + StackTraceText);
                LogDetails.AppendLine("--------------------------------------");

                if (WriteFileLock == null)
                {
                    WriteFileLock = new object();
                }
                // Creating the folder, opening the file and writing the entry all happen inside
                // the lock, so threads of this process append whole entries one after another.
                lock (WriteFileLock)
                {
                    DirectoryInfo   LogFolder = new DirectoryInfo(LogFolderPath);
                    if (LogFolder.Exists == false)
                    {
                        LogFolder.Create();
                    }

                    if (File.Exists(LogFilePath))
                    {
                        LogFileHandle = new FileStream(LogFilePath, FileMode.Append);
                    }
                    else
                    {
                        LogFileHandle = new FileStream(LogFilePath, FileMode.Create);
                    }

                    LogFileWriter = new StreamWriter(LogFileHandle);
                    LogFileWriter.WriteLine(LogDetails);
                    LogFileWriter.Close();
                    LogFileHandle.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure in building or writing the entry, such as an unwritable log folder,
                // sends the message and the text gathered so far to the Windows event log. If that
                // call throws too, the exception leaves WriteLog.
                Utility.WriteEventLog("Exception in WriteLog : " + e.Message + " \r\n" + LogDetails.ToString());
            }
        }

        /// <summary>
        /// Prefix of each DeleteFolder log message; Recursive prints as True or False.
        /// </summary>
        public static string PrepareCommonLogDetailsString(string FolderPath, bool Recursive)
        {
            return "Folder: " + FolderPath + ", " +
                   "Recursive: " + Recursive;
        }

        #endregion  
    }

    //Class to define the folder. Used to create a list of avoid folders for deletion
    public class FolderInfo
    {
        /// <summary>
        /// Stored in NormalizeFolderPath form by both constructors, so prefix tests match whole
        /// segments: "C:\DATA2\" does not start with "C:\DATA\".
        /// </summary>
        public readonly string FolderPath;
        public readonly bool   AllowChildDeletion;
        /// <summary>
        /// Set only by the three-argument constructor. In CanFolderBeDeleted a shadow entry leaves
        /// its own folder refused while its children may be deleted.
        /// </summary>
        public readonly bool   IsShadowFoder;

        /// <summary>
        /// Used for avoid entries; a null path throws during normalization.
        /// </summary>
        public FolderInfo(string FolderPath, bool AllowChildDeletion)
        {
            Utility.NormalizeFolderPath(ref FolderPath);
            this.FolderPath = FolderPath;
            this.AllowChildDeletion = AllowChildDeletion;
            this.IsShadowFoder = false;
        }

        public FolderInfo(string FolderPath, bool AllowChildDeletion, bool IsShadowFoder)
        {
            Utility.NormalizeFolderPath(ref FolderPath);
            this.FolderPath = FolderPath;
            this.AllowChildDeletion = AllowChildDeletion;
            this.IsShadowFoder = IsShadowFoder;
        }
    }

    //Context Details of current folder deletion. Is used to log information about the context
    public class Context
    {
        /// <summary>
        /// Copied into the service header by ReadAllTenantFolderSettings and printed in each log
        /// entry; SolutionName appears only in the log.
        /// </summary>
        public readonly ulong   UserID;
        public readonly string  TenantName;
        public readonly string  SolutionName;
        public readonly ulong   SessionID;
        /// <summary>
        /// The only field that can change after construction. The four-argument constructor leaves
        /// it null.
        /// </summary>
        public          string  AdditionalInformation;

        public Context(ulong UserID, ulong SessionID, string TenantName, string SolutionName)
        {
            this.UserID       = UserID;
            this.SessionID    = SessionID;
            this.TenantName   = TenantName;
            this.SolutionName = SolutionName;
        }

        public Context(ulong UserID, ulong SessionID, string TenantName, string SolutionName, string AdditionalInformation)
        {
            this.UserID                = UserID;
            this.SessionID             = SessionID;
            this.TenantName            = TenantName;
            this.SolutionName          = SolutionName;
            this.AdditionalInformation = AdditionalInformation;
        }
    }

    public class Utility
    {
        /// <summary>
        /// Example: " c:\\Data\\\Sub " becomes "C:\DATA\SUB\", and "/var//data/sub" becomes
        /// "\VAR\DATA\SUB\". A UNC path such as "\\srv\share" becomes "\\SRV\SHARE\"; its leading
        /// pair of backslashes is restored after collapsing. Only spaces are trimmed.
        /// </summary>
        public static void NormalizeFolderPath(ref string FolderPath)
        {
            bool IsUNCFolder = false;

            FolderPath = FolderPath.Trim(new char[] { ' ' });

            // Tested on the trimmed input before collapsing, because afterwards the leading pair
            // would be a single backslash.
            if (FolderPath.StartsWith(@"\\"))    //Single '\' can not be used in StartWith directly. Need \\
            {
                IsUNCFolder = true;
            }

            //Make sure that the input folder path ends with 'BackSlash' and has only one 'BackSlash' at the end
            FolderPath = FolderPath + @"\";

            //Replce multiple '\' or '/' with single '\' 
            FolderPath = Regex.Replace(FolderPath, @"[\\/]+", @"\").ToUpper();

            if (IsUNCFolder)
            {
                //Add one '\' again at the start since we have eliminated multiple '\' globally in previous statement. 
                FolderPath = @"\" + FolderPath;
            }
        }

        /// <summary>
        /// Removes every trailing backslash: "C:\DATA\\" becomes "C:\DATA".
        /// </summary>
        public static void DeNormalizeFolderPath(ref string FolderPath)
        {
            //Remove all '\' from the end
            FolderPath = FolderPath.TrimEnd(new char [] { '\\' });
        }

        /// <summary>
        /// Makes sure the source is registered to the SAS MOM log, then writes the message as an
        /// Error entry. Creating or deleting an event source needs administrative rights, so this
        /// can throw under an ordinary account.
        /// </summary>
        public static void WriteEventLog(string Message)
        {
            EventLog OPSEventLog = null;
            string   LogName     = "SAS MOM";                  //Event Viewer->Applications->SAS MOM
            string   MachineName = ".";                        //refers to local machine event log.
            string   SourceName  = "SAS MOM Directory";        //Source of events.

            //---------- BEGIN SAS MOM EVENT LOG ----------
            if (EventLog.SourceExists(SourceName) == true)
            {
                string ActualLogName = null;

                ActualLogName = EventLog.LogNameFromSourceName(SourceName, MachineName);
                if (string.Compare(ActualLogName, LogName, true) != 0)
                {
                    // A source belongs to one log only, so it is deleted and recreated when it is
                    // registered elsewhere.
                    EventLog.DeleteEventSource(SourceName);
                    EventLog.CreateEventSource(SourceName, LogName);
                }
            }
            else
            {
                EventLog.CreateEventSource(SourceName, LogName);
            }
            OPSEventLog = new EventLog(LogName, MachineName, SourceName);
            // Lets the log discard its oldest entries when full instead of refusing new ones.
            OPSEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 1);
            OPSEventLog.WriteEntry(Message, EventLogEntryType.Error);
        }
    }
}
