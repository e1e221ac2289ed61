using System.ServiceProcess;

namespace Welbeza.Services.WindowsService.QueueHost
{
    static class Program
    {
        /// <summary>
        /// The service's entry point: mono-service (or the Windows service control manager) runs it.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new QueueHostService() });
            // Run returns once the service has stopped; the RabbitMQ connections of System.Messaging on Mono would
            // keep the process alive.
            System.Environment.Exit(0);
        }
    }
}
