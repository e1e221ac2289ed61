using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Welbeza.Services.Plugins.ManagedPlugInsWrapper
{
    /// <summary>
    /// Uploads a folder's files to an FTP server (FtpWebRequest): into DestinationFolderName\JobName on HostName,
    /// logged in as UserName with Password.
    /// </summary>
    public class FTPClient
    {
        public string HostName;
        public string UserName;
        public string Password;
        public string DestinationFolderName;
        public string JobID;
        public string JobName;

        private List<string> m_FailedFiles = new List<string>();

        /// <summary>
        /// The names of the files the last Transfer could not upload, separated by commas.
        /// </summary>
        public string FailedFileList
        {
            get { return string.Join(",", m_FailedFiles.ToArray()); }
        }

        /// <summary>
        /// Uploads every file of SourceFolder (not its subfolders). Null when all went up, else the errors.
        /// </summary>
        public string Transfer(string SourceFolder)
        {
            string strFolderUrl = "ftp://" + HostName + "/" + (DestinationFolderName ?? "").Replace('\\', '/').Trim('/');
            string strErrors = null;

            m_FailedFiles.Clear();
            try
            {
                foreach (string strFolder in new string[] { strFolderUrl, strFolderUrl.TrimEnd('/') + "/" + JobName })
                {
                    MakeFolder(strFolder);
                }
                strFolderUrl = strFolderUrl.TrimEnd('/') + "/" + JobName;
            }
            catch (Exception ex)
            {
                return "FTP job " + JobID + ": the folder " + strFolderUrl + " could not be made: " + ex.Message;
            }
            foreach (string strFile in Directory.GetFiles(SourceFolder))
            {
                try
                {
                    FtpWebRequest objRequest = NewRequest(strFolderUrl + "/" + Uri.EscapeDataString(Path.GetFileName(strFile)), WebRequestMethods.Ftp.UploadFile);
                    using (Stream objUpload = objRequest.GetRequestStream())
                    using (FileStream objFile = File.OpenRead(strFile))
                    {
                        objFile.CopyTo(objUpload);
                    }
                    objRequest.GetResponse().Close();
                }
                catch (Exception ex)
                {
                    m_FailedFiles.Add(Path.GetFileName(strFile));
                    strErrors += "FTP job " + JobID + ": " + Path.GetFileName(strFile) + " could not be uploaded: " + ex.Message + " ";
                }
            }
            return strErrors;
        }

        /// <summary>
        /// Makes the folder. A folder already there is refused with 550, like any other failure, which then shows in
        /// the uploads.
        /// </summary>
        private void MakeFolder(string FolderUrl)
        {
            try
            {
                NewRequest(FolderUrl, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
            }
            catch (WebException ex)
            {
                if (!(ex.Response is FtpWebResponse) || ((FtpWebResponse)ex.Response).StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    throw;
                }
            }
        }

        private FtpWebRequest NewRequest(string Url, string Method)
        {
            FtpWebRequest objRequest = (FtpWebRequest)WebRequest.Create(Url);
            objRequest.Method = Method;
            objRequest.Credentials = new NetworkCredential(UserName, Password);
            objRequest.UseBinary = true;
            return objRequest;
        }
    }
}
