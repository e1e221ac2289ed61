using System;
using System.IO;
using System.Xml.XPath;

namespace Welbeza
{
    /// <summary>
    /// The media processors' request log, written with ALCommon.WriteLog to
    /// &lt;InstallDir&gt;&lt;Tenant&gt;\Logs\MediaLog\&lt;Application&gt;.txt: one entry when a request is taken (its
    /// REQUESTID, when it reached the queue and when its processing began), one for each status it reaches.
    /// </summary>
    public class LogInfrastructure
    {
        public string TenantName;
        public string Application;

        public void AddMediaLog(string RequestXML, DateTime ArrivalTime, DateTime ProcessingStartTime)
        {
            XPathNavigator objRequestID = new XPathDocument(new StringReader(RequestXML)).CreateNavigator().SelectSingleNode("REQUEST/REQUESTHEADER/REQUESTID");
            XPathNavigator objSessionID = new XPathDocument(new StringReader(RequestXML)).CreateNavigator().SelectSingleNode("REQUEST/REQUESTHEADER/SESSIONID");
            ALCommon.WriteLog(TenantName, "MediaLog", Application, objSessionID == null ? "" : objSessionID.Value,
                "Request " + (objRequestID == null ? "" : objRequestID.Value) + " arrived " + ArrivalTime.ToString("s") + ", processing from " + ProcessingStartTime.ToString("s") + ".");
        }

        public void UpdateMediaLogStatus(string RequestID, string Status)
        {
            ALCommon.WriteLog(TenantName, "MediaLog", Application, "", "Request " + RequestID + ": " + Status + ".");
        }
    }
}
