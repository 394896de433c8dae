/*
 * Registers the service with installation tools, so it runs under LocalSystem, starts
 * automatically, and is named DynIPUpdateSvc.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DynIPUpdate.Service
{
 /// <summary>
 /// Zusammenfassung für ProjectInstaller.
 /// </summary>
 [RunInstaller(true)]
		public class ProjectInstaller : System.Configuration.Install.Installer
		{
			private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
			private System.ServiceProcess.ServiceInstaller serviceInstaller1;

			public ProjectInstaller()
			{
				InitializeComponent();
			}

			/// <summary>
			/// The ServiceName set here equals the one Service1 assigns itself; keep the two in
			/// step when renaming.
			/// </summary>
			private void InitializeComponent()
			{
				this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
				this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

				// 
				// Install the service to run under the LocalSystem account
				// 

				this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
				this.serviceProcessInstaller1.Password = null;
				this.serviceProcessInstaller1.Username = null;

				// 
				// Service1
				// 
				this.serviceInstaller1.DisplayName = "Dynamic IP Update Service";
				this.serviceInstaller1.ServiceName = "DynIPUpdateSvc";
				this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

				// 
				// ProjectInstaller
				// 
				this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.serviceProcessInstaller1,
																						  this.serviceInstaller1});

    
			}
		}
}
