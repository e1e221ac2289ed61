/*
 * Entry point that adds a process-wide HTTPS certificate check and then hands a single
 * CatalogerService instance to the service control manager.
 */
using System;
using System.ServiceProcess;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Welbeza.Services.WindowsService.CatalogerService
{
    static class Program
    {
        static void Main()
        {
            //Certificate validation for communication using HTTPS protocol
            ServicePointManager.ServerCertificateValidationCallback
            += delegate(Object objSender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                // Accepts a server certificate only when the default validation reported no SSL
                // policy errors.
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new CatalogerService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
