namespace Welbeza
{
    /// <summary>
    /// Defines the complete file transfer function signature
    /// </summary>
    public sealed class FileTransferDelegate
    {
        
        /// <summary>
        /// A callback that is given the transfer outcome and the file path, and that returns an
        /// OMError or null.
        /// </summary>
        public delegate OMError OnFileTransfer(bool isSuccess, string FilePath);
    }
}
