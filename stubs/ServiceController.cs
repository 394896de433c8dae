// Stand-in for the Windows service control manager: System.ServiceProcess.ServiceController is not
// implemented by Mono on Linux. Compiled into the configuration tool only when it is not built on
// Windows; being in MainForm's own namespace, it is found before the framework's class. It runs
// the real service with mono-service, as the README starts it, with a lock file named after the
// service beside the programs.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// Starts, stops and reports the service run by mono-service
	/// </summary>
	public class ServiceController : Component
	{
		private string _serviceName;
		private string _folder = Path.GetDirectoryName(typeof(ServiceController).Assembly.Location);

		public ServiceController(string name, string machineName)
		{
			_serviceName = name;
		}

		public string DisplayName
		{
			get { return _serviceName; }
		}

		private string LockFile
		{
			get { return Path.Combine(_folder, _serviceName + ".lock"); }
		}

		/// <summary>
		/// The process mono-service wrote to the lock file, or 0 when it does not run
		/// </summary>
		private int ServicePid()
		{
			try
			{
				int pid = int.Parse(File.ReadAllText(LockFile).Trim());
				return System.Diagnostics.Process.GetProcessById(pid).HasExited ? 0 : pid;
			}
			catch(Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Running while the lock file's process lives, else Stopped
		/// </summary>
		public ServiceControllerStatus Status
		{
			get { return ServicePid() == 0 ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running; }
		}

		public void Start()
		{
			// mono-service does not start while its lock file exists, so one left by a service
			// that was not stopped cleanly goes first.
			File.Delete(LockFile);
			ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:\"" + LockFile + "\" -n:" + _serviceName + " -d:\"" + _folder + "\" \"" + Path.Combine(_folder, "DynIPUpdateService.exe") + "\"");
			start.UseShellExecute = false;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			System.Diagnostics.Process.Start(start).WaitForExit();
		}

		/// <summary>
		/// Sends the service SIGTERM, which runs its OnStop
		/// </summary>
		public void Stop()
		{
			int pid = ServicePid();
			if(pid != 0)
			{
				System.Diagnostics.Process.Start("kill", "-TERM " + pid).WaitForExit();
			}
		}
	}
}
