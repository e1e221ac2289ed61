// Stand-in for System.ServiceProcess.ServiceController as the Windows services (010, 014) use it: to stop their own
// service after a fatal error. Mono's ServiceController throws NotImplementedException on Stop (there is no service
// control manager), so Stop sends SIGTERM to this process, which mono-service turns into the service's OnStop and the
// end of the process (its lock file removed).
using System.Diagnostics;

namespace ServiceControllerStandIn
{
    public class ServiceController
    {
        public string ServiceName { get; private set; }

        public ServiceController(string ServiceName)
        {
            this.ServiceName = ServiceName;
        }

        public void Stop()
        {
            Process.Start("kill", "-TERM " + Process.GetCurrentProcess().Id).WaitForExit();
        }
    }
}
