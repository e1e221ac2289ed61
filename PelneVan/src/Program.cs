using System.ServiceProcess;
using log4net;
using log4net.Config;



namespace PelneVan
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
                // The log4net section of PelneVan.exe.config
                XmlConfigurator.Configure();
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new PelneVanService() };
                // ServiceBase.Run blocks until the service stops, so it must be started by the
                // Service Control Manager.
                ServiceBase.Run(ServicesToRun);
        }
    }    
}
