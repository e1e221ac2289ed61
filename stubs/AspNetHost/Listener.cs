// Part of the stand-in for IIS (see Program.cs): lives in the ASP.NET application domain.
using System;
using System.IO;
using System.Net;
using System.Web;

namespace AspNetHost
{
    public class Listener : MarshalByRefObject
    {
        private HttpListener m_Listener;
        private string m_SiteRoot;

        public void Start(string Prefix, string SiteRoot)
        {
            m_SiteRoot = Path.GetFullPath(SiteRoot);
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(Prefix);
            m_Listener.Start();
            m_Listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void OnRequest(IAsyncResult Result)
        {
            HttpListenerContext objContext = null;
            try
            {
                objContext = m_Listener.EndGetContext(Result);
            }
            catch (HttpListenerException)
            {
                return;             // the listener was stopped
            }
            m_Listener.BeginGetContext(OnRequest, null);
            string strPath = objContext.Request.Url.LocalPath;
            string strAppPath = HttpRuntime.AppDomainAppVirtualPath;
            if (strPath.Equals(strAppPath, StringComparison.OrdinalIgnoreCase) || strPath.StartsWith(strAppPath + "/", StringComparison.OrdinalIgnoreCase))
            {
                HttpRuntime.ProcessRequest(new ListenerWorkerRequest(objContext));
            }
            else
            {
                SendSiteFile(objContext.Response, Path.GetFullPath(Path.Combine(m_SiteRoot, strPath.TrimStart('/'))));
            }
        }

        // A static file of the site's root, as IIS serves it outside the application; 404 when there is none.
        private void SendSiteFile(HttpListenerResponse Response, string FilePath)
        {
            if (FilePath.StartsWith(m_SiteRoot, StringComparison.Ordinal) && File.Exists(FilePath))
            {
                Response.ContentType = MimeMapping.GetMimeMapping(FilePath);
                using (FileStream objFile = File.OpenRead(FilePath))
                {
                    Response.ContentLength64 = objFile.Length;
                    objFile.CopyTo(Response.OutputStream);
                }
            }
            else
            {
                Response.StatusCode = 404;
            }
            Response.Close();
        }

        // The host's domain holds this object for the life of the process.
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
