using System;
using System.IO;
using System.Text;
using System.Xml;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DirectoryEngine
{
    /// <summary>
    /// Moves an asset's file between this machine's vault and the media server, through 003's
    /// FileTransferInfrastructure with the media server's file transfer service (ALMEDIASERVERMTOMWS), and keeps the
    /// FILE node (PATH, ONMEDIASERVER) in step. When the media server is installed on this machine
    /// (SOFTWARE\WELBEZA "MediaServer Installed" is 1) the file stays where it is.
    /// </summary>
    public class MediaServerOperations : ALBaseEngine
    {
        public MediaServerOperations(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Sends the file at FileNode/PATH to the media server (for a tenant with none, copies it into a new temp folder);
        /// PATH becomes the file's path there and ONMEDIASERVER TRUE.
        /// </summary>
        public string PushFileToMediaServer(ref XmlNode FileNode)
        {
            ALEngineError objError = new ALEngineError();
            FileTransferInfrastructure objTransfer = null;
            string strSourcePath = null;
            string strDestinationPath = null;
            string strResult = null;
            ulong ulFolderID = 0;

            try
            {
                strSourcePath = FileNode.SelectSingleNode("PATH").InnerText;
                if (!ALCommon.IsMediaServerActivated(TenantName))
                {
                    // A tenant without a media server: a new folder of this machine's temp folder stands for it, and the
                    // file is copied there (the vault keeps its own)
                    ALCommon.GenerateUniqueID(ref ulFolderID);
                    strDestinationPath = Path.Combine(ALCommon.GetTempPath(), ulFolderID.ToString());
                    Directory.CreateDirectory(strDestinationPath);
                    strDestinationPath = Path.Combine(strDestinationPath, strSourcePath.Substring(strSourcePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
                    File.Copy(strSourcePath, strDestinationPath);
                }
                else
                {
                    objTransfer = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    objTransfer.UseMediaServer = true;
                    strResult = objTransfer.SaveFileToMediaServer(strSourcePath, ref strDestinationPath, "SOLUTION", SessionID.ToString(), UserID.ToString(), TenantName, Language);
                }
                if (!string.IsNullOrEmpty(strResult) || string.IsNullOrEmpty(strDestinationPath))
                {
                    objError.AppendError("MEDIASERVEROPERATIONS_PUSHFILE_FAILED", GetType().ToString(), "PushFileToMediaServer",
                        "The file " + strSourcePath + " was not sent to the media server. " + strResult);
                    ALCommon.WriteLog(TenantName, "DirectoryEngine", "MediaServerOperations", SessionID.ToString(), "PushFileToMediaServer failed for " + strSourcePath + ": " + strResult);
                    return objError.ErrorCollectionXML;
                }
                FileNode.SelectSingleNode("PATH").InnerText = strDestinationPath;
                SetOnMediaServer(FileNode, "TRUE");
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "PushFileToMediaServer", ex);
            }
        }

        /// <summary>
        /// Brings the file at FileNode/PATH on the media server to the same path on this machine; PATH becomes the
        /// local path and ONMEDIASERVER FALSE.
        /// </summary>
        public string PullFileFromMediaServer(ref XmlNode FileNode)
        {
            ALEngineError objError = new ALEngineError();
            FileTransferInfrastructure objTransfer = null;
            XmlDocument objFileListDoc = new XmlDocument();
            StringBuilder sbFileList = new StringBuilder();
            string strPath = null;
            string strFileListXML = null;
            string strResult = null;

            try
            {
                strPath = FileNode.SelectSingleNode("PATH").InnerText;
                if (ALCommon.ReadRegistryValue(Constants.REGISTRY_ROOT, Constants.REGISTRY_MEDIASERVER_KEY) != "1")
                {
                    sbFileList.AppendFormat("<FILECOLLECTION><FILE><SOURCEPATH>{0}</SOURCEPATH><DESTINATIONPATH>{0}</DESTINATIONPATH></FILE></FILECOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(strPath));
                    strFileListXML = sbFileList.ToString();
                    objTransfer = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, Language);
                    objTransfer.UseMediaServer = true;
                    strResult = objTransfer.GetFile(ref strFileListXML);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        objError.AppendError("MEDIASERVEROPERATIONS_PULLFILE_FAILED", GetType().ToString(), "PullFileFromMediaServer",
                            "The file " + strPath + " was not fetched from the media server. " + strResult);
                        ALCommon.WriteLog(TenantName, "DirectoryEngine", "MediaServerOperations", SessionID.ToString(), "PullFileFromMediaServer failed for " + strPath + ": " + strResult);
                        return objError.ErrorCollectionXML;
                    }
                    objFileListDoc.LoadXml(strFileListXML);
                    if (objFileListDoc.SelectSingleNode("FILECOLLECTION/FILE/NEWPATH") != null)
                    {
                        FileNode.SelectSingleNode("PATH").InnerText = objFileListDoc.SelectSingleNode("FILECOLLECTION/FILE/NEWPATH").InnerText;
                    }
                }
                SetOnMediaServer(FileNode, "FALSE");
                return null;
            }
            catch (Exception ex)
            {
                return ExceptionError(objError, "PullFileFromMediaServer", ex);
            }
        }

        private static void SetOnMediaServer(XmlNode FileNode, string Value)
        {
            XmlNode objOnMediaServer = FileNode.SelectSingleNode("ONMEDIASERVER");
            if (objOnMediaServer == null)
            {
                objOnMediaServer = FileNode.AppendChild(FileNode.OwnerDocument.CreateElement("ONMEDIASERVER"));
            }
            objOnMediaServer.InnerText = Value;
        }

        private string ExceptionError(ALEngineError Error, string FunctionName, Exception ex)
        {
            Error.AppendError("MEDIASERVEROPERATIONS_" + FunctionName.ToUpper() + "_FAILED", GetType().ToString(), FunctionName, ex, null);
            ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
            return Error.ErrorCollectionXML;
        }
    }
}
