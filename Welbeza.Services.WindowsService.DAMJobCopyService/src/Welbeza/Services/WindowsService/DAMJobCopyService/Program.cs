/*
 * Entry point. Before running the single DAMJobCopy service, it adds a ServicePointManager
 * callback that accepts an HTTPS server certificate only when SslPolicyErrors reports no error.
 */
using System.ServiceProcess;


using System.Net;

using System.Net.Security;

using System.Security.Cryptography.X509Certificates;



namespace Welbeza.Services.WindowsService.DAMJobCopyService
{
    static class Program
    {
        static void Main()
        {

            ServicePointManager.ServerCertificateValidationCallback +=
((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);


            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new DAMJobCopy()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
