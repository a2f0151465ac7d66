/*
 * Registers the program as a Windows service. RunInstaller(true) lets installer tools find the
 * class, and InitializeComponent adds a process installer and a service installer to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Ellavan.Spa.Core;

namespace Ellavan.Spa.Services.SpaService
{
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;


        public WindowsServiceInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;

            serviceInstaller.Description = string.Empty;
            serviceInstaller.DisplayName = "Ellavan Auditor " + ProductInfo.Get().SubProductName;
            serviceInstaller.ServiceName = "Ellavan Auditor " + ProductInfo.Get().SubProductName;

            Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
    }
}
