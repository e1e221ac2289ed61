/*
 * Lets InstallUtil register the service. RunInstaller marks the class for discovery, and
 * InitializeComponent adds a process installer running the service under LocalSystem, so no user
 * name or password is needed. It also adds a service installer that gives the service its name and
 * description.
 */
using System.ComponentModel;

using System.Configuration.Install;

using System.ServiceProcess;



namespace Welbeza.Services.WindowsService.DAMJobCopyService
{
    /// <summary>
    ///   <para>Provides installation behaviour for the windows service using Installutil</para>
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name here must equal the one set in DAMJobCopy.InitializeComponent, or the
        /// installed entry and the running service will not match.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;
            serviceInstaller.ServiceName = "GARRETRA MOM DAM Job Copy Service";
            serviceInstaller.Description = "This service should be started if third party users are using the External MountPoint configured in the Tenant Settings to catalog their jobs.";
            Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
