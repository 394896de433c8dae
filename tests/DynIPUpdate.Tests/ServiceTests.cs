using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using DynIPUpdate.Common;
using DynIPUpdate.Service;
using Xunit;

namespace DynIPUpdate.Tests
{
	/// <summary>
	/// Runs the stand-in server of stubs/ on the tests' DynIPUpdate.CheckIPUrl, public address 203.0.113.7
	/// </summary>
	public sealed class StandIn : IDisposable
	{
		/// <summary>
		/// The test assembly's folder, shared with the programs for their account, status, lock and
		/// licence files.
		/// </summary>
		public static readonly string Folder = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
		private readonly Process _process;
		private readonly List<string> _requests = new List<string>();

		public StandIn(params string[] accounts)
		{
			// The script is found three levels above the build output. Each account argument has
			// the form user:password:hostname.
			string arguments = Path.Combine(Folder, "../../../stubs/standin_server.py") + " --port 18245 --ip 203.0.113.7";
			foreach(string account in accounts)
			{
				arguments += " --account " + account;
			}
			_process = Process.Start(new ProcessStartInfo("python3", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
			ManualResetEvent listening = new ManualResetEvent(false);
			// Every output line is kept under the lock. The first line of any kind also releases
			// the constructor, which takes it as the sign that the server is listening.
			_process.OutputDataReceived += (sender, e) => { lock(_requests) { if(e.Data != null) _requests.Add(e.Data); } listening.Set(); };
			_process.BeginOutputReadLine();
			// Waits at most ten seconds, then goes on whether or not the server printed anything.
			listening.WaitOne(10000);
		}

		/// <summary>
		/// The update requests the stand-in answered
		/// </summary>
		public List<string> Updates
		{
			get
			{
				// Gives the output reader time to deliver the line for the last request before
				// filtering.
				Thread.Sleep(200);
				lock(_requests)
				{
					// Only lines for the two services' update paths with status 200 count, one
					// line per update.
					return _requests.FindAll(r => (r.Contains("/nic/update") || r.Contains("/api/autodns.cfm")) && r.Contains("-> 200"));
				}
			}
		}

		public void SetPublicIP(string ip)
		{
			new WebClient().DownloadString("http://127.0.0.1:18245/setip?ip=" + ip);
		}

		public void Dispose()
		{
			_process.Kill();
			_process.WaitForExit();
		}
	}

	public class ServiceTests : IDisposable
	{
		private const string Template = "http://127.0.0.1:18245/nic/update?hostname=[hostname]&myip=[ip]";
		private readonly string _accountFile = Path.Combine(StandIn.Folder, "DynIPUpdateData.xml");
		private readonly string _statusFile = Path.Combine(StandIn.Folder, "DynIPUpdateStatus.xml");
		private readonly string _eventLog = Path.Combine(StandIn.Folder, "eventlog");
		/// <summary>
		/// The second account's password contains the characters &amp; and +, which must reach the
		/// server unchanged.
		/// </summary>
		private readonly StandIn _standIn = new StandIn("user:secret:a.example.org", "dt:pa&ss+w:b.example.org");

		public ServiceTests()
		{
			if(Directory.Exists(_eventLog))
			{
				Directory.Delete(_eventLog, true);
			}
			// Mono writes event log entries as files under this folder, which EventLogText reads
			// back. The folder is cleared first so that only this test's entries are found.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _eventLog);
		}

		public void Dispose()
		{
			_standIn.Dispose();
			File.Delete(_accountFile);
			File.Delete(_statusFile);
		}

		private static IPUpdateData.AccountRow AddAccount(IPUpdateData data, string hostname, string password)
		{
			IPUpdateData.AccountRow row = data.Account.NewAccountRow();
			row.DnsService = "DynDNS";
			row.Hostname = hostname;
			row.Username = "user";
			row.EncryptedPassword = new Cryptor().Encrypt(password);
			row.UrlTemplate = Template;
			row.UseNetworkCredentials = true;
			data.Account.AddAccountRow(row);
			return row;
		}

		private static Service1 NewService()
		{
			Service1 service = new Service1();
			// UpdateIP is called here without OnStart, so the error list it uses is set to an
			// empty ArrayList.
			typeof(Service1).GetField("_errorAccounts", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new ArrayList());
			return service;
		}

		/// <summary>
		/// One update pass, called behind the licence check as the service's loop calls it
		/// </summary>
		private static void Pass(Service1 service)
		{
			typeof(Service1).GetMethod("UpdateIP", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
		}

		private IPStatusData ReadStatus()
		{
			IPStatusData status = new IPStatusData();
			status.ReadXml(_statusFile);
			return status;
		}

		private string EventLogText()
		{
			string text = "";
			// Searches all subfolders and joins the text of every .log file.
			foreach(string file in Directory.GetFiles(_eventLog, "*.log", SearchOption.AllDirectories))
			{
				text += File.ReadAllText(file);
			}
			return text;
		}

		[Fact]
		public void OnePassUpdatesAnActiveAccount()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org", "secret");
			data.WriteXml(_accountFile);

			Pass(NewService());

			// One request got status 200 with a good answer. The status row, keyed by hostname,
			// template and user, holds the same address and answer.
			Assert.Single(_standIn.Updates);
			Assert.Contains("hostname=a.example.org&myip=203.0.113.7 -> 200 good 203.0.113.7", _standIn.Updates[0]);
			IPStatusData.StatusRow row = ReadStatus().Status.FindByHostnameUrlTemplateUsername("a.example.org", Template, "user");
			Assert.Equal("203.0.113.7", row.LastIP);
			Assert.Equal("good 203.0.113.7", row.LastResponse);
			Assert.Contains("The update was successful", EventLogText());
		}

		[Fact]
		public void OnePassUpdatesADtDNSAccountWithThePasswordInTheUrl()
		{
			IPUpdateData data = new IPUpdateData();
			// Both accounts switch to DtDNS, whose template carries the password in the URL
			// instead of using network credentials.
			foreach(IPUpdateData.AccountRow row in new[] { AddAccount(data, "a.example.org", "secret"), AddAccount(data, "b.example.org", "pa&ss+w") })
			{
				row.DnsService = "DtDNS";
				row.UrlTemplate = "http://127.0.0.1:18245/api/autodns.cfm?id=[hostname]&pw=[password]&ip=[ip]";
				row.UseNetworkCredentials = false;
			}
			data.WriteXml(_accountFile);

			Pass(NewService());

			Assert.Equal(2, _standIn.Updates.Count);
			Assert.Contains("id=a.example.org&pw=secret&ip=203.0.113.7 -> 200 Host a.example.org now points to 203.0.113.7.", _standIn.Updates[0]);
			// A password with characters reserved in URLs arrives whole
			Assert.Contains("-> 200 Host b.example.org now points to 203.0.113.7.", _standIn.Updates[1]);
			Assert.Contains("The update was successful", EventLogText());
		}

		[Fact]
		public void SameAddressIsSentAgainOnlyAfterForceUpdateDays()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org", "secret").ForceUpdateDays = 7;
			data.WriteXml(_accountFile);
			Service1 service = NewService();

			// The second pass finds the same address and a recent update, so only one request is
			// sent.
			Pass(service);
			Pass(service);
			Assert.Single(_standIn.Updates);

			// Backdating the last update by 8 days, past the 7 set above, makes the third pass
			// send the same address again, which is answered nochg.
			IPStatusData status = ReadStatus();
			((IPStatusData.StatusRow)status.Status.Rows[0]).LastUpdate = DateTime.Now.AddDays(-8);
			status.WriteXml(_statusFile);
			Pass(service);

			Assert.Equal(2, _standIn.Updates.Count);
			Assert.Contains("nochg 203.0.113.7", _standIn.Updates[1]);
		}

		[Fact]
		public void ErrorAnswerBlocksTheHostnameForTheFollowingPasses()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org", "wrong");
			data.WriteXml(_accountFile);
			Service1 service = NewService();

			Pass(service);
			// Even after the address changes, the second pass sends nothing for the hostname that
			// got badauth.
			_standIn.SetPublicIP("203.0.113.8");
			Pass(service);

			Assert.Single(_standIn.Updates);
			Assert.Contains("badauth", _standIn.Updates[0]);
			Assert.Contains("The username or password specified are incorrect.", EventLogText());
		}

		[Fact]
		public void InactiveAccountIsSkippedAndOldStatusRowsAreDropped()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org", "secret").IsActive = false;
			data.WriteXml(_accountFile);
			IPStatusData status = new IPStatusData();
			// Rows 31 and 29 days old: the pass drops only the older one, so the age limit lies
			// between them.
			status.Status.AddStatusRow("old.example.org", "203.0.113.1", DateTime.Now.AddDays(-31), "good", Template, "user");
			status.Status.AddStatusRow("recent.example.org", "203.0.113.1", DateTime.Now.AddDays(-29), "good", Template, "user");
			status.WriteXml(_statusFile);

			Pass(NewService());

			Assert.Empty(_standIn.Updates);
			IPStatusData after = ReadStatus();
			Assert.Single(after.Status.Rows);
			Assert.NotNull(after.Status.FindByHostnameUrlTemplateUsername("recent.example.org", Template, "user"));
		}

		[Fact]
		public void CorruptStatusFileIsDeletedAndThePassGoesOn()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org", "secret");
			data.WriteXml(_accountFile);
			// Truncated XML: the pass removes the file, carries on, and writes a fresh status row
			// with the address.
			File.WriteAllText(_statusFile, "<IPStatusData><Status>");

			Pass(NewService());

			Assert.Single(_standIn.Updates);
			Assert.Equal("203.0.113.7", ((IPStatusData.StatusRow)ReadStatus().Status.Rows[0]).LastIP);
		}

		[Fact]
		public void WithoutLicenceTheLoopLogsTheErrorInsteadOfUpdating()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org", "secret");
			data.WriteXml(_accountFile);
			Service1 service = new Service1();
			// A new Service1 reports no valid licence, because no licence file lies beside the
			// tests.
			Assert.False((bool)typeof(Service1).GetField("_licenseValid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service));

			typeof(Service1).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
			Thread.Sleep(1000);
			typeof(Service1).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

			Assert.Contains("No valid license", EventLogText());
			Assert.Empty(_standIn.Updates);
		}
	}
}
