/*
 * Holds mutable run state: identifiers, paths, error text, flags, and string builders collecting
 * error, output XML and console text.
 */
using System.Text;

namespace Welbeza.MediaProcessors
{
    class CommonVariables
    {
        public string TenantName;
        public string OutputQueuePath;
        public string RequestID;

        public string ClientLogPath;

        public string ErrorXML;
        /// <summary>
        /// Capacity 200 is only an initial size; appending beyond it grows the buffer.
        /// </summary>
        public System.Text.StringBuilder sb_Error = new System.Text.StringBuilder(200);

        public System.Text.StringBuilder sb_OutputXML = new System.Text.StringBuilder(200);
        public System.Text.StringBuilder sb_ConsoleOutput = new StringBuilder();
        public bool ISClientLogAccessible = true;
        public bool IsExceptionOccured;
        public string ApplicationName = "DAMCOMPRESSION";
    }
}
