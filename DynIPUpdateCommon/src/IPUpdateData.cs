using System;
using System.Collections;
using System.Data;

namespace DynIPUpdate.Common
{
	/// <summary>
	/// Typed data set of the dynamic DNS accounts: the file the configuration tool writes and the
	/// service reads with ReadXml.
	/// </summary>
	public class IPUpdateData : DataSet
	{
		private AccountDataTable _tableAccount;

		public IPUpdateData()
		{
			this.DataSetName = "IPUpdateData";
			_tableAccount = new AccountDataTable();
			this.Tables.Add(_tableAccount);
		}

		/// <summary>
		/// The accounts
		/// </summary>
		public AccountDataTable Account
		{
			get
			{
				return _tableAccount;
			}
		}

		/// <summary>
		/// Accounts, keyed by hostname, URL template and username like the status rows
		/// </summary>
		public class AccountDataTable : DataTable, IEnumerable
		{
			public AccountDataTable() : base("Account")
			{
				Columns.Add("DnsService", typeof(string)).DefaultValue = "";
				DataColumn hostname = Columns.Add("Hostname", typeof(string));
				DataColumn username = Columns.Add("Username", typeof(string));
				Columns.Add("EncryptedPassword", typeof(string)).DefaultValue = "";
				DataColumn urlTemplate = Columns.Add("UrlTemplate", typeof(string));
				Columns.Add("IsActive", typeof(bool)).DefaultValue = true;
				Columns.Add("ForceUpdateDays", typeof(int));
				Columns.Add("UseNetworkCredentials", typeof(bool)).DefaultValue = false;
				hostname.DefaultValue = username.DefaultValue = urlTemplate.DefaultValue = "";
				this.PrimaryKey = new DataColumn[] { hostname, urlTemplate, username };
			}

			public AccountRow NewAccountRow()
			{
				return (AccountRow)this.NewRow();
			}

			public void AddAccountRow(AccountRow row)
			{
				this.Rows.Add(row);
			}

			public IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(AccountRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new AccountRow(builder);
			}
		}

		/// <summary>
		/// One dynamic DNS account
		/// </summary>
		public class AccountRow : DataRow
		{
			internal AccountRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string DnsService
			{
				get { return (string)this["DnsService"]; }
				set { this["DnsService"] = value; }
			}

			public string Hostname
			{
				get { return (string)this["Hostname"]; }
				set { this["Hostname"] = value; }
			}

			public string Username
			{
				get { return (string)this["Username"]; }
				set { this["Username"] = value; }
			}

			/// <summary>
			/// The password as <see cref="Cryptor.Encrypt"/> gives it
			/// </summary>
			public string EncryptedPassword
			{
				get { return (string)this["EncryptedPassword"]; }
				set { this["EncryptedPassword"] = value; }
			}

			public string UrlTemplate
			{
				get { return (string)this["UrlTemplate"]; }
				set { this["UrlTemplate"] = value; }
			}

			public bool IsActive
			{
				get { return (bool)this["IsActive"]; }
				set { this["IsActive"] = value; }
			}

			/// <summary>
			/// Days after which an unchanged IP is sent again; check IsForceUpdateDaysNull first
			/// </summary>
			public int ForceUpdateDays
			{
				get { return (int)this["ForceUpdateDays"]; }
				set { this["ForceUpdateDays"] = value; }
			}

			public bool UseNetworkCredentials
			{
				get { return (bool)this["UseNetworkCredentials"]; }
				set { this["UseNetworkCredentials"] = value; }
			}

			public bool IsForceUpdateDaysNull()
			{
				return this.IsNull("ForceUpdateDays");
			}
		}
	}
}
