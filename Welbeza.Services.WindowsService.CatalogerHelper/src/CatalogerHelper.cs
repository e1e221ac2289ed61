using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza.Services.WindowsService.CatalogerHelper
{
    /// <summary>
    /// Logging, restart and asset-info helpers of the cataloguer. The logs go through ALCommon.WriteLog to
    /// &lt;InstallDir&gt;Logs\Cataloger\ (CatalogerLog.txt; CatalogerTrace.txt when appSetting EnableTraceLogs is TRUE).
    /// </summary>
    public static class CatalogerHelper
    {
        private static bool m_Restarting = false;

        public static void WriteLogToNTFS(string LogContent, StackTrace Trace)
        {
            ALCommon.WriteLog("", "Cataloger", "CatalogerLog", "", Trace == null ? LogContent : LogContent + Environment.NewLine + Trace.ToString());
        }

        public static void WriteTraceLogs(string LogContent, object LogObject, string MethodName)
        {
            if (string.Compare(ConfigurationManager.AppSettings["EnableTraceLogs"], "TRUE", true) == 0)
            {
                ALCommon.WriteLog("", "Cataloger", "CatalogerTrace", "", MethodName + ": " + LogContent + (LogObject == null ? "" : " " + LogObject.ToString()));
            }
        }

        /// <summary>
        /// Starts the service again once this process has ended (callers are ending it: an unhandled exception).
        /// Mono has no service control manager, so a shell waits for this process to end, removes mono-service's lock
        /// file (-l:, left behind by a process that did not stop as a service) and runs the process's command line
        /// (mono-service and its arguments) again in the same folder. Only the first call of a process does this.
        /// </summary>
        public static void Restart(string ServiceName)
        {
            StringBuilder sbArguments = new StringBuilder();
            ProcessStartInfo objStart = null;
            string[] strCommandLine = null;
            string strLockFile = "";
            lock (typeof(CatalogerHelper))
            {
                if (m_Restarting)
                {
                    return;
                }
                m_Restarting = true;
            }
            try
            {
                strCommandLine = File.ReadAllText("/proc/self/cmdline").TrimEnd('\0').Split('\0');
                foreach (string strArgument in strCommandLine)
                {
                    strLockFile = strArgument.StartsWith("-l:") ? strArgument.Substring(3) : strLockFile;
                }
                sbArguments.Append("-c \"while kill -0 $0 2>/dev/null; do sleep 1; done; rm -f \\\"$1\\\"; shift; exec \\\"$@\\\"\" ");
                sbArguments.Append(Process.GetCurrentProcess().Id).Append(" \"").Append(strLockFile.Replace("\"", "\\\"")).Append("\"");
                foreach (string strArgument in strCommandLine)
                {
                    sbArguments.Append(" \"").Append(strArgument.Replace("\"", "\\\"")).Append("\"");
                }
                objStart = new ProcessStartInfo("sh", sbArguments.ToString());
                objStart.UseShellExecute = false;
                objStart.WorkingDirectory = Environment.CurrentDirectory;
                Process.Start(objStart);
                WriteLogToNTFS("Restart of " + ServiceName + " requested.", null);
            }
            catch (Exception ex)
            {
                WriteLogToNTFS("Restart of " + ServiceName + " failed: " + ex.Message, new StackTrace(true));
            }
        }

        /// <summary>
        /// Marks the asset's processing step (an attribute of its DIGITALASSET node, as Cataloged is) and saves the
        /// job's AssetInfo document when the node is part of it, so that the mark outlives this run.
        /// </summary>
        public static void SetProcessingStatusInAssetInfo(ref CatalogerContext CatalogerContextObj, string StatusName, string StatusValue, XmlNode AssetNode)
        {
            ((XmlElement)AssetNode).SetAttribute(StatusName, StatusValue);
            if (AssetNode.OwnerDocument == CatalogerContextObj.JobInformationObj.AssetInfoDocument && !string.IsNullOrEmpty(CatalogerContextObj.JobInformationObj.JobPath))
            {
                // The cataloguer works on a clone of the asset's node: the status goes on the asset of that name in the document.
                if (AssetNode.ParentNode == null && AssetNode.SelectSingleNode("NAME") != null)
                {
                    XmlElement objAssetElement = (XmlElement)AssetNode.OwnerDocument.SelectSingleNode("//DIGITALASSET[NAME=" + ALXmlUtil.GetXpathValueString(AssetNode.SelectSingleNode("NAME").InnerText) + "]");
                    if (objAssetElement != null)
                    {
                        objAssetElement.SetAttribute(StatusName, StatusValue);
                    }
                }
                AssetNode.OwnerDocument.Save(CatalogerContextObj.JobInformationObj.JobPath + "\\AssetInfo");
            }
        }
    }
}
