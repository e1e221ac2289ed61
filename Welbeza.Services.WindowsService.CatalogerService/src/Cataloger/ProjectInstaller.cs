/*
 * Installer class that registers the cataloger as a Windows service. The service runs under
 * LocalSystem, starts automatically and depends on the MSMQ and W3SVC services. The constructor
 * builds both installers and adds them to Installers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Cataloger
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();

            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;            

            // 
            // serviceInstaller           
            // 
            this.serviceInstaller.ServiceName = "SAS MOM Cataloger Service";
            this.serviceInstaller.Description = "This service processes catalog jobs for each tenant.";
            string[] servicesDependedOn = { "MSMQ", "W3SVC" };
            this.serviceInstaller.ServicesDependedOn = servicesDependedOn;
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});

        }

        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
