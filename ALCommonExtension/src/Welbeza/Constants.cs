namespace Welbeza
{
    /// <summary>
    /// Registry names and the media-server file transfer service name read by MTOMFileTransfer.
    /// </summary>
    public class Constants
    {
        public const string REGISTRY_ROOT = "SOFTWARE\\WELBEZA";
        public const string REGISTRY_WEBSERVICES_KEY = "WebServicesInstalled";
        public const string REGISTRY_WEBSERVICES_ADDRESS = "WebServicesAddress";
        public const string REGISTRY_MEDIASERVER_KEY = "MediaServer Installed";
        public const string ALMEDIASERVERMTOMWSNAME = "ALMEDIASERVERMTOMWS";
    }
}
