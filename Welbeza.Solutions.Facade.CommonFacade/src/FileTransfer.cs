using System;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// The facades' name for 003's FileTransferInfrastructure (files fetched from or saved to the file service).
    /// </summary>
    public class FileTransfer : FileTransferInfrastructure
    {
        public FileTransfer(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }
    }
}
