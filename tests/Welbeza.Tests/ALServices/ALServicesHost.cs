/*
 * Serves as an xUnit collection fixture that runs the AspNetHost stub under mono for the
 * ALServices folder, on the port of the infrastructure service URL. It polls the WSDL until the
 * host answers and kills the process when the collection is done. Test classes marked
 * [Collection("ALServices")] share one instance of the host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace Welbeza.Tests.ALServices
{
    /// <summary>
    /// Serves the ALServices web application with stubs/AspNetHost, as a child process, on the port of Welbeza.xml's
    /// WebServicesAddress (where ALCommon.GetWebServiceURL sends the callers), while the tests of the collection run.
    /// </summary>
    public class ALServicesHost : IDisposable
    {
        private Process m_Host;

        public ALServicesHost()
        {
            // TrimEnd removes a trailing separator so that GetDirectoryName returns the parent,
            // for example "/x/Installation/" becomes "/x", which is where stubs and ALServices are
            // looked for.
            string strRoot = Path.GetDirectoryName(ALCommon.GetInstallationDir().TrimEnd('/', '\\'));
            Uri objUrl = new Uri(ALCommon.GetWebServiceURL("ALInfrastructureWS"));
            ProcessStartInfo objStart = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2}",
                Path.Combine(strRoot, "stubs", "AspNetHost", "bin", "Debug", "AspNetHost.exe"), Path.Combine(strRoot, "ALServices"), objUrl.Port));
            objStart.UseShellExecute = false;
            // MONO_IOMAP=all lets the served code's backslashed paths resolve on this file system.
            objStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_Host = Process.Start(objStart);
            // Makes up to 120 tries 500 ms apart, roughly one minute, before giving up.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    using (WebClient objClient = new WebClient())
                    {
                        // The host counts as ready once its WSDL answers, and returning here
                        // leaves the fixture with a live host.
                        objClient.DownloadString(objUrl + "?wsdl");
                        return;
                    }
                }
                catch (WebException)
                {
                    // Stops waiting as soon as the child process has died, since it will never
                    // answer.
                    if (m_Host.HasExited)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
            }
            // This is reached on timeout or after the host exits, and the host is killed before
            // throwing so no orphan process keeps the port.
            Dispose();
            throw new InvalidOperationException("ALServices did not start at " + objUrl);
        }

        public void Dispose()
        {
            // The check is there because Kill on a process that has already exited would throw.
            if (!m_Host.HasExited)
            {
                m_Host.Kill();
                m_Host.WaitForExit();
            }
        }
    }

    [CollectionDefinition("ALServices")]
    public class ALServicesCollection : ICollectionFixture<ALServicesHost>
    {
    }
}
