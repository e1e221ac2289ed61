using System;

namespace Welbeza.Framework
{
    /// <summary>
    /// The file helper of the engines and services: fills the FILEs of &lt;FILESYSTEM ObjectID='id'&gt; with their stored
    /// details (PATH among them) through the object manager's GetFiles. Null on success, the error XML otherwise.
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
    }
}
