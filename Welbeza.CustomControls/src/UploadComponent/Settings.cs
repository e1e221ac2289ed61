using System;
using System.Configuration;
using Welbeza;

namespace UploadComponent
{
    /// <summary>
    /// The upload engine's settings, read once from the web application's appSettings: UploadEnableProgressBar
    /// ("false" leaves uploads to ASP.NET), UploadTempDirectory (where uploaded files stream to; default
    /// &lt;Temp&gt;Uploads) and UploadLogExceptions ("false" keeps failures out of the log).
    /// </summary>
    public class Settings
    {
        public class AdvancedSettings
        {
            public bool EnableProgressBar;
            public string TempDirectory;
            public bool LogExceptions;
        }

        public class QueryFieldsSettings
        {
            // The query fields of a request that the module streams: the upload's progress ID, and a file to dump the body into.
            public string UploadID = "UploadID";
            public string DumpPath = "DumpPath";
        }

        public class NotesSettings
        {
            public string Exception = "The upload failed: {0}";
        }

        public AdvancedSettings Advanced = new AdvancedSettings();
        public QueryFieldsSettings QueryFields = new QueryFieldsSettings();
        public NotesSettings Notes = new NotesSettings();

        private static Settings m_Current;

        public static Settings Current
        {
            get
            {
                if (m_Current == null)
                {
                    Settings objSettings = new Settings();
                    objSettings.Advanced.EnableProgressBar = ConfigurationManager.AppSettings["UploadEnableProgressBar"] != "false";
                    objSettings.Advanced.TempDirectory = ConfigurationManager.AppSettings["UploadTempDirectory"] ?? ALCommon.GetTempPath() + "Uploads";
                    objSettings.Advanced.LogExceptions = ConfigurationManager.AppSettings["UploadLogExceptions"] != "false";
                    m_Current = objSettings;
                }
                return m_Current;
            }
        }
    }
}
