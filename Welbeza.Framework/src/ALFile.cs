using System;
using System.IO;
using System.Xml;

namespace Welbeza.Framework
{
    /// <summary>
    /// The file helper of the engines and services: fills the FILEs of &lt;FILESYSTEM ObjectID='id'&gt; with their stored
    /// details through the object manager's GetFiles, where a FILE asked for with FileRequired='Yes' gets a copy of its
    /// own (Retrieve). Null on success, the error XML otherwise.
    /// </summary>
    public class ALFile : WelbezaBase
    {
        public ALFile(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        public string GetFile(ref string FileSystemXML)
        {
            return new OMInterface(UserID, CurrentLanguage, TenantName).GetFiles(ref FileSystemXML);
        }

        /// <summary>
        /// Copies the stored file of a FILE (the file FILEID in the folder PATH) under its NAME into a new folder of the
        /// temp folder and hands that copy out in PATH, so that a reader may move or change it while the store keeps
        /// its own.
        /// </summary>
        internal static void Retrieve(XmlElement File)
        {
            XmlNode objPath = File.SelectSingleNode("PATH");
            XmlNode objID = File.SelectSingleNode("FILEID");
            string strCopy = Path.Combine(Directory.CreateDirectory(Path.Combine(ALCommon.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName,
                Path.GetFileName(File.SelectSingleNode("NAME").InnerText.Replace('\\', '/')));
            System.IO.File.Copy(objPath.InnerText + (objID == null ? "" : "\\" + objID.InnerText.Trim()), strCopy);
            objPath.InnerText = strCopy;
        }
    }
}
