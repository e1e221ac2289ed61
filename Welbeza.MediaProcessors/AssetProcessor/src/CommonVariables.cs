/*
 * Groups shared mutable state as public fields, so any code holding one instance reads and writes
 * the same error, output and console buffers and flags.
 */
using System.Text;

namespace Welbeza.MediaProcessors
{
    class CommonVariables
    {
        /// <summary>
        /// 200 is only an initial capacity; appending longer text grows the buffer.
        /// </summary>
        public StringBuilder sb_Error = new StringBuilder(200);
        public StringBuilder sb_OutputXML = new StringBuilder(200);
        public StringBuilder sb_ConsoleOutput = new StringBuilder();
        public bool ISClientLogAccessible = true; //Default this to true
        public bool UseFlatten = true;
        public string ApplicationName = "IMAGEMAGICK";
        /// <summary>
        /// Until assigned, this string and those below it are null.
        /// </summary>
        public string TenantName;
        public string OutputQueuePath;
        public string RequestID;
        public string ClientLogPath;
        public string ErrorXML;
        public bool IsExceptionOccured = false;
        public string IntermidiateFileName;
    }
}
