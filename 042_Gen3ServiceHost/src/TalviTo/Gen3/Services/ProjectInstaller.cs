/*
 * Installs the service to run as LocalSystem under the same ServiceName that Gen3ServiceHost sets
 * for itself, and declares a start dependency on the database service named in ServicesDependedOn.
 * Install tools find this class through its RunInstaller attribute.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TalviTo.Gen3.Services
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstallerGen3;
        private ServiceInstaller serviceInstallerGen3;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            this.serviceProcessInstallerGen3 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstallerGen3 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstallerGen3
            // 
            this.serviceProcessInstallerGen3.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstallerGen3.Password = null;
            this.serviceProcessInstallerGen3.Username = null;
            // 
            // serviceInstallerGen3
            // 
            this.serviceInstallerGen3.Description = "Hosts the WCF services a TalviTo Gen3 system";
            this.serviceInstallerGen3.DisplayName = "TalviTo Gen3 System Service Host";
            this.serviceInstallerGen3.ServiceName = "Gen3ServiceHost";
            this.serviceInstallerGen3.ServicesDependedOn = new string[] {"MSSQL$SQLEXPRESS"};
            this.Installers.AddRange(new System.Configuration.Install.Installer[] { 
            this.serviceProcessInstallerGen3,
            this.serviceInstallerGen3});
        }

        #endregion

    }
}
