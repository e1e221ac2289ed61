// Part of the stand-in for IIS (see Program.cs): one HTTP request from HttpListener, as ASP.NET
// reads it and writes its response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web;

namespace AspNetHost
{
    /// <summary>
    /// Adapts one HttpListenerContext to ASP.NET's HttpWorkerRequest: HttpRuntime reads the
    /// request's path, headers and body through the Request overrides, and writes status, headers
    /// and body through the Response overrides straight onto the HttpListenerResponse.
    /// Content-Length and Content-Type become the response's properties rather than plain headers,
    /// and EndOfRequest closes the response, which sends it.
    /// </summary>
    public class ListenerWorkerRequest : HttpWorkerRequest
    {
        private HttpListenerContext m_Context;
        private HttpListenerRequest m_Request;
        private HttpListenerResponse m_Response;

        public ListenerWorkerRequest(HttpListenerContext Context)
        {
            m_Context = Context;
            m_Request = Context.Request;
            m_Response = Context.Response;
        }

        #region Request
        public override string GetUriPath() { return m_Request.Url.LocalPath; }
        public override string GetFilePath() { return GetUriPath(); }
        /// <summary>
        /// Path info is always empty here, unlike IIS, which splits a path such as
        /// /ALServices/X.asmx/Method into the file path /ALServices/X.asmx and the path info
        /// /Method; here the whole path is taken as the file path.
        /// </summary>
        public override string GetPathInfo() { return ""; }
        public override string GetQueryString() { return m_Request.Url.Query.TrimStart('?'); }
        public override string GetRawUrl() { return m_Request.RawUrl; }
        public override string GetHttpVerbName() { return m_Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + m_Request.ProtocolVersion; }
        public override string GetRemoteAddress() { return m_Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return m_Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return m_Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return m_Request.LocalEndPoint.Port; }
        public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }
        public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
        public override string GetFilePathTranslated() { return MapPath(GetFilePath()); }

        public override string MapPath(string VirtualPath)
        {
            string strRelative = VirtualPath.Substring(Math.Min(GetAppPath().Length, VirtualPath.Length)).TrimStart('/');
            return Path.Combine(GetAppPathTranslated(), strRelative.Replace('/', Path.DirectorySeparatorChar));
        }

        public override string GetKnownRequestHeader(int Index)
        {
            return m_Request.Headers[GetKnownRequestHeaderName(Index)];
        }

        public override string GetUnknownRequestHeader(string Name)
        {
            return m_Request.Headers[Name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> lstHeaders = new List<string[]>();
            foreach (string strName in m_Request.Headers.AllKeys)
            {
                if (GetKnownRequestHeaderIndex(strName) < 0)
                {
                    lstHeaders.Add(new string[] { strName, m_Request.Headers[strName] });
                }
            }
            return lstHeaders.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return null; }
        public override bool IsEntireEntityBodyIsPreloaded() { return false; }

        public override int ReadEntityBody(byte[] Buffer, int Size)
        {
            return ReadEntityBody(Buffer, 0, Size);
        }

        public override int ReadEntityBody(byte[] Buffer, int Offset, int Size)
        {
            return m_Request.InputStream.Read(Buffer, Offset, Size);
        }
        #endregion

        #region Response
        public override void SendStatus(int StatusCode, string StatusDescription)
        {
            m_Response.StatusCode = StatusCode;
            m_Response.StatusDescription = StatusDescription;
        }

        public override void SendKnownResponseHeader(int Index, string Value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(Index), Value);
        }

        public override void SendUnknownResponseHeader(string Name, string Value)
        {
            switch (Name.ToLowerInvariant())
            {
                case "content-length":
                    m_Response.ContentLength64 = long.Parse(Value);
                    break;
                case "content-type":
                    m_Response.ContentType = Value;
                    break;
                case "transfer-encoding":
                case "connection":
                case "keep-alive":
                case "server":
                case "date":
                    break;      // HttpListener writes these itself
                default:
                    m_Response.AddHeader(Name, Value);
                    break;
            }
        }

        public override void SendCalculatedContentLength(int ContentLength)
        {
            m_Response.ContentLength64 = ContentLength;
        }

        public override void SendResponseFromMemory(byte[] Data, int Length)
        {
            m_Response.OutputStream.Write(Data, 0, Length);
        }

        public override void SendResponseFromMemory(IntPtr Data, int Length)
        {
            byte[] arrData = new byte[Length];
            Marshal.Copy(Data, arrData, 0, Length);
            SendResponseFromMemory(arrData, Length);
        }

        public override void SendResponseFromFile(string FileName, long Offset, long Length)
        {
            using (FileStream objFile = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                SendResponseFromStream(objFile, Offset, Length);
            }
        }

        public override void SendResponseFromFile(IntPtr Handle, long Offset, long Length)
        {
            using (FileStream objFile = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(Handle, false), FileAccess.Read))
            {
                SendResponseFromStream(objFile, Offset, Length);
            }
        }

        private void SendResponseFromStream(Stream Source, long Offset, long Length)
        {
            byte[] arrBuffer = new byte[65536];
            int iRead;
            Source.Seek(Offset, SeekOrigin.Begin);
            while (Length > 0 && (iRead = Source.Read(arrBuffer, 0, (int)Math.Min(arrBuffer.Length, Length))) > 0)
            {
                m_Response.OutputStream.Write(arrBuffer, 0, iRead);
                Length -= iRead;
            }
        }

        public override void FlushResponse(bool FinalFlush)
        {
            m_Response.OutputStream.Flush();
        }

        public override void EndOfRequest()
        {
            m_Response.Close();
        }
        #endregion
    }
}
