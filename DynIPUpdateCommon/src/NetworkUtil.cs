using System;
using System.Configuration;
using System.Net;
using System.Text.RegularExpressions;

namespace DynIPUpdate.Common
{
	/// <summary>
	/// Network helpers shared by the service and the configuration tool
	/// </summary>
	public class NetworkUtil
	{
		/// <summary>
		/// Reads this computer's public IP address from the page at the setting
		/// DynIPUpdate.CheckIPUrl
		/// </summary>
		/// <returns>The first IPv4 address in the page</returns>
		public static string GetIP()
		{
			string url = ConfigurationManager.AppSettings["DynIPUpdate.CheckIPUrl"];
			string page;
			using(WebClient client = new WebClient())
			{
				page = client.DownloadString(url);
			}

			Match match = Regex.Match(page, @"\b(?:(?:25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(?:25[0-5]|2[0-4]\d|1?\d?\d)\b");
			if(!match.Success)
			{
				throw new ApplicationException("No IP address found at " + url);
			}

			return match.Value;
		}
	}
}
