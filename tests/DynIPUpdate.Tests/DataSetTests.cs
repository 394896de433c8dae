using System;
using System.Data;
using System.IO;
using DynIPUpdate.Common;
using Xunit;

namespace DynIPUpdate.Tests
{
	public class DataSetTests
	{
		private static readonly string _folder = Path.GetDirectoryName(typeof(DataSetTests).Assembly.Location);

		private static IPUpdateData.AccountRow AddAccount(IPUpdateData data, string hostname)
		{
			IPUpdateData.AccountRow row = data.Account.NewAccountRow();
			row.DnsService = "DynDNS";
			row.Hostname = hostname;
			row.Username = "user";
			row.UrlTemplate = "http://127.0.0.1:18246/nic/update?hostname=[hostname]&myip=[ip]";
			data.Account.AddAccountRow(row);
			return row;
		}

		[Fact]
		public void DataSetsRoundTripThroughTheirFiles()
		{
			string file = Path.Combine(_folder, "roundtrip.xml");
			IPUpdateData accounts = new IPUpdateData();
			AddAccount(accounts, "a.example.org").ForceUpdateDays = 7;
			AddAccount(accounts, "b.example.org").IsActive = false;
			accounts.WriteXml(file);
			IPUpdateData readAccounts = new IPUpdateData();
			readAccounts.ReadXml(file);

			IPStatusData status = new IPStatusData();
			DateTime updated = new DateTime(2026, 12, 1, 8, 30, 0);
			status.Status.AddStatusRow("a.example.org", "203.0.113.7", updated, "good 203.0.113.7", "t", "user");
			status.WriteXml(file);
			IPStatusData readStatus = new IPStatusData();
			readStatus.ReadXml(file);
			File.Delete(file);

			Assert.Equal(2, readAccounts.Account.Rows.Count);
			IPUpdateData.AccountRow a = (IPUpdateData.AccountRow)readAccounts.Account.Rows[0];
			IPUpdateData.AccountRow b = (IPUpdateData.AccountRow)readAccounts.Account.Rows[1];
			Assert.Equal(7, a.ForceUpdateDays);
			Assert.True(a.IsActive);
			Assert.False(b.IsActive);
			Assert.True(b.IsForceUpdateDaysNull());
			IPStatusData.StatusRow row = readStatus.Status.FindByHostnameUrlTemplateUsername("a.example.org", "t", "user");
			Assert.Equal(updated, row.LastUpdate);
			Assert.Equal("good 203.0.113.7", row.LastResponse);
			Assert.Null(readStatus.Status.FindByHostnameUrlTemplateUsername("a.example.org", "t", "other"));
		}

		[Fact]
		public void AccountKeyRefusesASecondAccountWithTheSameHostnameTemplateAndUser()
		{
			IPUpdateData data = new IPUpdateData();
			AddAccount(data, "a.example.org");

			Assert.Throws<ConstraintException>(() => AddAccount(data, "a.example.org"));
			Assert.Single(data.Account.Rows);
		}

		[Fact]
		public void ShippedServiceFileGivesEachServiceItsReturnCodes()
		{
			IPServiceData data = new IPServiceData();
			data.ReadXml(Path.Combine(_folder, "service.xml"));

			IPServiceData.ReturnCodeRow[] codes = data.Service.FindByName("DynDNS").GetReturnCodeRows();

			Assert.Equal(new[] { "good", "nochg", "badauth", "nohost" }, Array.ConvertAll(codes, c => c.CodeValue));
			Assert.Equal((int)System.Diagnostics.EventLogEntryType.Error, codes[2].ReturnCodeType);
			Assert.Single(data.Service.FindByName("DtDNS").GetReturnCodeRows());
			Assert.Null(data.Service.FindByName("None"));
		}
	}
}
