// Part of the stand-in for IIS (see Program.cs): lives in the ASP.NET application domain.
using System;
using System.Net;
using System.Web;

namespace AspNetHost
{
    public class Listener : MarshalByRefObject
    {
        private HttpListener m_Listener;

        public void Start(string Prefix)
        {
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
            HttpRuntime.ProcessRequest(new ListenerWorkerRequest(objContext));
        }

        // The host's domain holds this object for the life of the process.
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
