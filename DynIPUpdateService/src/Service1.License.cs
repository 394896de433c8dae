using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DynIPUpdate.Service
{
	public partial class Service1
	{
		/// <summary>
		/// Validates the licence once, when the service is created; without a valid licence the
		/// service logs why and performs no updates.
		/// </summary>
		private void InitLicense()
		{
			try
			{
				_license = LicenseManager.Validate(typeof(Service1), this);
				_licenseValid = true;
			}
			catch(Exception ex)
			{
				_licenseValid = false;
				_Log.WriteEntry(ex.Message, EventLogEntryType.Error);
			}
		}
	}
}
