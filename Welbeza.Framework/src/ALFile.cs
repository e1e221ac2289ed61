using System;
using System.IO;
using System.Xml;

namespace Welbeza.Framework
{
    /// <summary>
    /// The file helper of the engines and services: fills the FILEs of &lt;FILESYSTEM ObjectID='id'&gt; with their stored
    /// details (PATH among them) through the object manager's GetFiles; a FILE asked for with FileRequired='Yes' gets a
    /// copy of its own, under its NAME in a new folder of the temp folder, as its PATH. Null on success, the error XML
    /// otherwise.
    /// </summary>
    public class ALFile : WelbezaBase
    {
        public ALFile(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        public string GetFile(ref string FileSystemXML)
        {
            string strError = new OMInterface(UserID, CurrentLanguage, TenantName).GetFiles(ref FileSystemXML);
            XmlDocument objFilesDoc = new XmlDocument();
            if (strError != null)
            {
                return strError;
            }
            try
            {
                objFilesDoc.LoadXml(FileSystemXML);
                foreach (XmlElement objFile in objFilesDoc.SelectNodes("//FILE[translate(@FileRequired, 'yes', 'YES') = 'YES']"))
                {
                    XmlNode objPath = objFile.SelectSingleNode("PATH");
                    string strCopy = Path.Combine(Directory.CreateDirectory(Path.Combine(ALCommon.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName,
                        Path.GetFileName(objFile.SelectSingleNode("NAME").InnerText.Replace('\\', '/')));
                    File.Copy(objPath.InnerText, strCopy);
                    objPath.InnerText = strCopy;
                }
                FileSystemXML = objFilesDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return new OMError(OMErrorCodes.FILESYSTEM_FILECOPY_FAILED, ex.Message, OMErrorObjectType.FILESYSTEM, "ALFile", OMErrorType.EXCEPTION, ex, null).Serialize(true);
            }
        }
    }
}
