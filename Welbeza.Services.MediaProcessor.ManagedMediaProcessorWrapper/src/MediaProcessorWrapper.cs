using System;
using MEDIAPROCESSORWRAPPERLib;

namespace Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper
{
    /// <summary>
    /// The managed way to the media processor, for the file formats whose generator is a .NET one (GENERATORTYPE
    /// .NET in the file format list). GetInfo reads the file's height, width, depth and DPI through the media
    /// processor (MEDIAPROCESSORWRAPPERLib) and answers them with ReturnValue 0, or ReturnValue non-zero when it
    /// cannot. The extra information XML (EXTRAINFORMATION: the requesting part, the application type ...) travels
    /// with the request.
    /// </summary>
    public class MediaProcessorWrapper
    {
        private UInt64 m_SessionID;
        private UInt64 m_UserID;
        private string m_TenantName;
        private string m_Language;
        private string m_SourceFile;
        private string m_FileType;
        private string m_ExtraInformationXML;

        public string GeneratorName { get; set; }
        public string MediaProcessorFolderPath { get; set; }
        public int ThreadTimeout { get; set; }
        public int ReturnValue { get; private set; }
        public int Height { get; private set; }
        public int Width { get; private set; }
        public int Depth { get; private set; }
        public int DPI { get; private set; }

        public MediaProcessorWrapper(UInt64 SessionID, UInt64 UserID, string TenantName, string Language)
        {
            m_SessionID = SessionID;
            m_UserID = UserID;
            m_TenantName = TenantName;
            m_Language = Language;
        }

        /// <summary>
        /// The file to work on and, for a file to generate, its output (path, format, size, depth, DPI, quality);
        /// ExtraInformationXML goes with the request.
        /// </summary>
        public void SetFileAttributes(string SourceFile, string TempSourceFile, string OutputFile, string OutputFormat, string FileType,
            int OutputHeight, int OutputWidth, int OutputDepth, int OutputDPI, int Quality, string SourceFileName, string ExtraInformationXML)
        {
            m_SourceFile = SourceFile;
            m_FileType = FileType;
            m_ExtraInformationXML = ExtraInformationXML;
        }

        public void GetInfo()
        {
            InvokeMediaProcessorClass objMediaProcessor = new InvokeMediaProcessorClass();
            objMediaProcessor.SetFileAttributes(m_SourceFile, null, null, null, m_FileType, 0, 0, 0, 0, 0, null);
            objMediaProcessor.GeneratorName = GeneratorName;
            objMediaProcessor.MediaProcessorFolderPath = MediaProcessorFolderPath;
            objMediaProcessor.ThreadTimeout = ThreadTimeout;
            objMediaProcessor.GetInfo();
            ReturnValue = objMediaProcessor.ReturnValue;
            Height = objMediaProcessor.Height;
            Width = objMediaProcessor.Width;
            Depth = objMediaProcessor.Depth;
            DPI = objMediaProcessor.DPI;
            if (ReturnValue != 0)
            {
                ALCommon.WriteLog(m_TenantName, "MediaProcessor", "ManagedMediaProcessorWrapper", m_SessionID.ToString(),
                    "GetInfo (" + GeneratorName + ") failed: " + objMediaProcessor.ErrorMessage + " Extra information: " + m_ExtraInformationXML);
            }
        }
    }
}
