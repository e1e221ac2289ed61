using System;
using System.Security;
using System.Xml;
using MEDIAPROCESSORWRAPPERLib;

namespace Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper
{
    /// <summary>
    /// The managed way to the media processor, for the file formats whose generator is a .NET one (GENERATORTYPE
    /// .NET in the file format list). GetInfo reads the file's height, width, depth and DPI through the media
    /// processor (MEDIAPROCESSORWRAPPERLib) and answers them with ReturnValue 0, or ReturnValue non-zero when it
    /// cannot. The extra information XML (EXTRAINFORMATION: the requesting part, the application type ...) travels
    /// with the request. The media processor runs in this process; when the extra information names the queue of the
    /// asset processor (UPDATEPROCESSQPATH, the cataloguer's requests), its answer goes there as the media processor
    /// sends it: the request's header, the output file with its attributes (or the error), and the extra information
    /// under JOBDETAILS with the job type and the handler (009's AssetProcessor finishes the rendition).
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
        private string m_OutputFile;
        private int m_OutputHeight;
        private int m_OutputWidth;
        private int m_Quality;
        private string m_OutputFormat;
        private string m_MediaProcessor;

        public string GeneratorName { get; set; }
        public string MediaProcessorFolderPath { get; set; }
        public int ThreadTimeout { get; set; }
        public int ReturnValue { get; private set; }
        public int Height { get; private set; }
        public int Width { get; private set; }
        public int Depth { get; private set; }
        public int DPI { get; private set; }
        // Where and how a remote media processor is reached (its application server and client certificate) and the
        // object the request is for; the media processor here runs in this process, so they are kept, not needed.
        public string AppServerURL { get; set; }
        public string CCCDName { get; set; }
        public string CertContext { get; set; }
        public string CertStore { get; set; }
        public bool Use128BitEncryption { get; set; }
        public int ObjectIDLD { get; set; }
        public int ObjectIDLH { get; set; }
        public string AssetPtr { get; set; }
        public string AlertPtr { get; set; }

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
            m_OutputFile = OutputFile;
            m_OutputHeight = OutputHeight;
            m_OutputWidth = OutputWidth;
            m_Quality = Quality;
            m_OutputFormat = OutputFormat;
        }

        /// <summary>
        /// As above, for the media processor application MediaProcessor (the file format's APPLICATIONTYPE).
        /// </summary>
        public void SetFileAttributes(string SourceFile, string TempSourceFile, string OutputFile, string OutputFormat, string FileType,
            int OutputHeight, int OutputWidth, int OutputDepth, int OutputDPI, int Quality, string SourceFileName, string ExtraInformationXML, string MediaProcessor)
        {
            SetFileAttributes(SourceFile, TempSourceFile, OutputFile, OutputFormat, FileType, OutputHeight, OutputWidth, OutputDepth, OutputDPI, Quality, SourceFileName, ExtraInformationXML);
            m_MediaProcessor = MediaProcessor;
        }

        /// <summary>
        /// Generates the preview of the source file into the output file, in the output format, through the media
        /// processor; ReturnValue 0 on success, with the preview's height, width, depth and DPI.
        /// </summary>
        public void GeneratePreviewFile()
        {
            InvokeMediaProcessorClass objMediaProcessor = new InvokeMediaProcessorClass();
            objMediaProcessor.SetFileAttributes(m_SourceFile, null, m_OutputFile, m_OutputFormat, m_FileType, m_OutputHeight, m_OutputWidth, 0, 0, m_Quality, null);
            objMediaProcessor.GeneratorName = GeneratorName;
            objMediaProcessor.ThreadTimeout = ThreadTimeout;
            objMediaProcessor.GeneratePreviewFile();
            Height = objMediaProcessor.Height;
            Width = objMediaProcessor.Width;
            Depth = objMediaProcessor.Depth;
            DPI = objMediaProcessor.DPI;
            Finish("GeneratePreviewFile (" + GeneratorName + ", " + m_MediaProcessor + ")", "GENERATEPREVIEWFILE", m_OutputFile, objMediaProcessor);
        }

        /// <summary>
        /// Generates the thumbnail of the source file into the output file through the media processor; ReturnValue 0
        /// on success.
        /// </summary>
        public void GenerateThumbnailFile()
        {
            InvokeMediaProcessorClass objMediaProcessor = new InvokeMediaProcessorClass();
            objMediaProcessor.SetFileAttributes(m_SourceFile, null, m_OutputFile, "JPEG", m_FileType, m_OutputHeight, m_OutputWidth, 0, 0, m_Quality, null);
            objMediaProcessor.GeneratorName = GeneratorName;
            objMediaProcessor.ThreadTimeout = ThreadTimeout;
            objMediaProcessor.GenerateThumbnailFile();
            Finish("GenerateThumbnailFile (" + GeneratorName + ")", "GENERATETHUMBNAILFILE", m_OutputFile, objMediaProcessor);
        }

        public void GetInfo()
        {
            InvokeMediaProcessorClass objMediaProcessor = new InvokeMediaProcessorClass();
            objMediaProcessor.SetFileAttributes(m_SourceFile, null, null, null, m_FileType, 0, 0, 0, 0, 0, null);
            objMediaProcessor.GeneratorName = GeneratorName;
            objMediaProcessor.MediaProcessorFolderPath = MediaProcessorFolderPath;
            objMediaProcessor.ThreadTimeout = ThreadTimeout;
            objMediaProcessor.GetInfo();
            Height = objMediaProcessor.Height;
            Width = objMediaProcessor.Width;
            Depth = objMediaProcessor.Depth;
            DPI = objMediaProcessor.DPI;
            Finish("GetInfo (" + GeneratorName + ")", "GETINFO", m_SourceFile, objMediaProcessor);
        }

        /// <summary>
        /// Takes the media processor's ReturnValue, logs a failure of Operation, and sends the answer for JobType on
        /// FileName (Reply).
        /// </summary>
        private void Finish(string Operation, string JobType, string FileName, InvokeMediaProcessorClass MediaProcessor)
        {
            ReturnValue = MediaProcessor.ReturnValue;
            if (ReturnValue != 0)
            {
                ALCommon.WriteLog(m_TenantName, "MediaProcessor", "ManagedMediaProcessorWrapper", m_SessionID.ToString(),
                    Operation + " failed: " + MediaProcessor.ErrorMessage + " Extra information: " + m_ExtraInformationXML);
            }
            Reply(JobType, FileName, MediaProcessor);
        }

        /// <summary>
        /// Sends the media processor's answer for JobType on FileName to the queue UPDATEPROCESSQPATH of the extra
        /// information, when it names one.
        /// </summary>
        private void Reply(string JobType, string FileName, InvokeMediaProcessorClass MediaProcessor)
        {
            XmlDocument objExtraInformation = new XmlDocument();
            XmlNode objQueuePath = null;
            string strError = null;
            if (string.IsNullOrEmpty(m_ExtraInformationXML))
            {
                return;
            }
            objExtraInformation.LoadXml(m_ExtraInformationXML);
            objQueuePath = objExtraInformation.SelectSingleNode("EXTRAINFORMATION/UPDATEPROCESSQPATH");
            if (objQueuePath == null || objQueuePath.InnerText.Length == 0)
            {
                return;
            }
            strError = new MSMQWrapper(objQueuePath.InnerText, QueueAccessMode.SendMessage).SendMessage(JobType, string.Format(
                "<REQUEST><REQUESTHEADER><USERID>{0}</USERID><SESSIONID>{1}</SESSIONID><SOLUTIONNAME>DAM</SOLUTIONNAME><TENANTNAME>{2}</TENANTNAME><LANGUAGE>{3}</LANGUAGE>" +
                "<REQUESTID>{4}</REQUESTID><REQUESTSTATUS>{5}</REQUESTSTATUS></REQUESTHEADER><INPUTXML><FILECONVERTEROUTPUT><OUTPUTLIST><OUTPUT STATUS='{5}' FILENAME='{6}' " +
                "DESTINATIONFILENAME='{6}' HEIGHT='{7}' WIDTH='{8}' DEPTH='{9}' DPI='{10}'/></OUTPUTLIST></FILECONVERTEROUTPUT>{11}</INPUTXML><EXTRAINFORMATION><JOBDETAILS>" +
                "<JOBHANDLER>AssetProcessor</JOBHANDLER><JOBTYPE>{12}</JOBTYPE>{13}</JOBDETAILS></EXTRAINFORMATION></REQUEST>", m_UserID, m_SessionID, m_TenantName, m_Language,
                Guid.NewGuid().ToString("N"), MediaProcessor.ReturnValue == 0 ? "SUCCESS" : "ERROR", SecurityElement.Escape(FileName), MediaProcessor.Height, MediaProcessor.Width,
                MediaProcessor.Depth, MediaProcessor.DPI, MediaProcessor.ReturnValue == 0 ? "" : "<ERRORXML><ERROR><MESSAGE>" + SecurityElement.Escape(MediaProcessor.ErrorMessage) +
                "</MESSAGE></ERROR></ERRORXML>", JobType, objExtraInformation.DocumentElement.InnerXml));
            if (strError != null)
            {
                ALCommon.WriteLog(m_TenantName, "MediaProcessor", "ManagedMediaProcessorWrapper", m_SessionID.ToString(), JobType + " answer not sent: " + strError);
            }
        }
    }
}
