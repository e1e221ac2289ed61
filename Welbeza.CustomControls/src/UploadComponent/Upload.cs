using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Welbeza;

namespace UploadComponent
{
    /// <summary>
    /// The files posted with the current request: those the module streamed to temp files, or else those ASP.NET read.
    /// </summary>
    public class Upload
    {
        internal const string FilesKey = "UploadComponent.Files";
        private UploadedFileCollection m_Files;

        public UploadedFileCollection Files
        {
            get
            {
                if (m_Files == null)
                {
                    HttpContext objContext = HttpContext.Current;
                    m_Files = objContext.Items[FilesKey] as UploadedFileCollection;
                    if (m_Files == null)
                    {
                        m_Files = new UploadedFileCollection();
                        for (int i = 0; i < objContext.Request.Files.Count; i++)
                        {
                            HttpPostedFile objPosted = objContext.Request.Files[i];
                            m_Files.Add(objContext.Request.Files.GetKey(i), new UploadedFile(objPosted.FileName, objPosted.ContentType, string.Empty, objPosted.ContentLength, objPosted));
                        }
                    }
                }
                return m_Files;
            }
        }

        // The module's own handler of its progress event: a note on an upload (its failure) goes to the log.
        public static void error_event(object sender, EventArgs e)
        {
            Progress objProgress = ((ProgressEventArgs)e).State;
            if (!string.IsNullOrEmpty(objProgress.Note))
            {
                ALCommon.WriteLog(string.Empty, "UploadComponent", "Upload", string.Empty, "Upload " + objProgress.ID + ": " + objProgress.Note);
            }
        }
    }

    public class UploadedFileCollection
    {
        private Dictionary<string, UploadedFile> m_Files = new Dictionary<string, UploadedFile>();

        internal void Add(string Name, UploadedFile File)
        {
            if (!m_Files.ContainsKey(Name))
            {
                m_Files.Add(Name, File);
            }
        }

        // The file posted in the input named Name; null when none was.
        public UploadedFile Get(string Name)
        {
            UploadedFile objFile;
            m_Files.TryGetValue(Name, out objFile);
            return objFile;
        }
    }

    /// <summary>
    /// One posted file: in a temp file of the module (TempFile), or held by ASP.NET (TempFile empty).
    /// </summary>
    public class UploadedFile
    {
        private string m_FileName;
        private string m_ContentType;
        private string m_TempFile;
        private long m_ContentLength;
        private HttpPostedFile m_Posted;

        internal UploadedFile(string FileName, string ContentType, string TempFile, long ContentLength, HttpPostedFile Posted = null)
        {
            m_FileName = FileName;
            m_ContentType = ContentType;
            m_TempFile = TempFile;
            m_ContentLength = ContentLength;
            m_Posted = Posted;
        }

        // False for an input the user chose no file in.
        public bool Exists
        {
            get { return m_FileName.Length > 0; }
        }

        public long ContentLength
        {
            get { return m_ContentLength; }
        }

        public string TempFile
        {
            get { return m_TempFile; }
        }

        // A file sent MacBinary-encoded (a 128-byte header, then the data fork); SaveAs writes the data fork.
        public bool MacBinary
        {
            get { return string.Equals(m_ContentType, "application/x-macbinary", StringComparison.OrdinalIgnoreCase); }
        }

        // The name the browser gave, without its folders and with the characters Windows forbids in names as '_'.
        public string WinSafeFileName
        {
            get
            {
                string strName = m_FileName.Substring(m_FileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                foreach (char chInvalid in "<>:\"|?*")
                {
                    strName = strName.Replace(chInvalid, '_');
                }
                return strName;
            }
        }

        public void SaveAs(string FilePath)
        {
            using (Stream objSource = (m_Posted != null) ? m_Posted.InputStream : File.OpenRead(m_TempFile))
            using (FileStream objTarget = new FileStream(FilePath, FileMode.Create))
            {
                long lLength = long.MaxValue;
                if (MacBinary)
                {
                    byte[] arrHeader = new byte[128];
                    objSource.Read(arrHeader, 0, 128);
                    lLength = ((long)arrHeader[83] << 24) | ((long)arrHeader[84] << 16) | ((long)arrHeader[85] << 8) | arrHeader[86];
                }
                byte[] arrBuffer = new byte[65536];
                int iRead;
                while (lLength > 0 && (iRead = objSource.Read(arrBuffer, 0, (int)Math.Min(arrBuffer.Length, lLength))) > 0)
                {
                    objTarget.Write(arrBuffer, 0, iRead);
                    lLength -= iRead;
                }
            }
        }

        // Hands the temp file over to the caller (who moves it) and returns its path.
        public string Detach()
        {
            string strTempFile = m_TempFile;
            m_TempFile = string.Empty;
            return strTempFile;
        }
    }

    public class TempFile
    {
        private static string m_TempPath;

        public static void SetTempPath(string TempPath, bool CreateDirectory)
        {
            if (CreateDirectory)
            {
                Directory.CreateDirectory(TempPath);
            }
            m_TempPath = TempPath;
        }

        // A new file name in the temp directory.
        internal static string Create()
        {
            return Path.Combine(m_TempPath, Guid.NewGuid().ToString("N") + ".upload");
        }
    }
}
