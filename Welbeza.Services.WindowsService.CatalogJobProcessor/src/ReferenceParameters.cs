using System;
using System.Configuration;

namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    /// <summary>
    /// How the managed media processor reaches a remote media processor, from the cataloguer's appSettings of the same
    /// names: its application server, the client certificate (common name, context, store) and whether 128-bit
    /// encryption is used (Encryptionstrength 128). Unset settings are empty.
    /// </summary>
    internal static class ReferenceParameters
    {
        public static string AppServerURL = ConfigurationManager.AppSettings["AppServerURL"];
        public static string CertificateCommonName = ConfigurationManager.AppSettings["CertificateCommonName"];
        public static string CertificateContext = ConfigurationManager.AppSettings["CertificateContext"];
        public static string StoreName = ConfigurationManager.AppSettings["StoreName"];
        public static bool Encryptionstrength = ConfigurationManager.AppSettings["Encryptionstrength"] == "128";
    }
}
