/*
 * Holds one row per account with the IP last sent, when it was sent and the service's answer. Each
 * row is keyed on hostname, URL template and username, so a caller can look up the row for an
 * account and change its last IP, time and answer through the setters. New rows are added whole
 * through AddStatusRow.
 */
using System;
using System.Collections;
using System.Data;

namespace DynIPUpdate.Common
{
	/// <summary>
	/// Typed data set of the last update of each account, written by the service after each pass.
	/// </summary>
	public class IPStatusData : DataSet
	{
		private StatusDataTable _tableStatus;

		public IPStatusData()
		{
			this.DataSetName = "IPStatusData";
			_tableStatus = new StatusDataTable();
			this.Tables.Add(_tableStatus);
		}

		/// <summary>
		/// The status rows
		/// </summary>
		public StatusDataTable Status
		{
			get
			{
				return _tableStatus;
			}
		}

		/// <summary>
		/// Status rows, keyed by hostname, URL template and username
		/// </summary>
		public class StatusDataTable : DataTable, IEnumerable
		{
			public StatusDataTable() : base("Status")
			{
				DataColumn hostname = Columns.Add("Hostname", typeof(string));
				Columns.Add("LastIP", typeof(string));
				Columns.Add("LastUpdate", typeof(DateTime));
				Columns.Add("LastResponse", typeof(string));
				DataColumn urlTemplate = Columns.Add("UrlTemplate", typeof(string));
				DataColumn username = Columns.Add("Username", typeof(string));
				// The three-part key rejects a second row with the same hostname, URL template and
				// username, so Rows.Add throws a ConstraintException on such a duplicate.
				this.PrimaryKey = new DataColumn[] { hostname, urlTemplate, username };
			}

			public StatusRow AddStatusRow(string hostname, string lastIP, DateTime lastUpdate, string lastResponse, string urlTemplate, string username)
			{
				StatusRow row = (StatusRow)this.NewRow();
				// ItemArray must follow the column order set in the constructor (hostname, last
				// IP, time, answer, URL template, username), not the key order.
				row.ItemArray = new object[] { hostname, lastIP, lastUpdate, lastResponse, urlTemplate, username };
				this.Rows.Add(row);
				return row;
			}

			public StatusRow FindByHostnameUrlTemplateUsername(string hostname, string urlTemplate, string username)
			{
				// Find takes the values in PrimaryKey order (hostname, URL template, username) and
				// returns null when no row matches.
				return (StatusRow)this.Rows.Find(new object[] { hostname, urlTemplate, username });
			}

			public IEnumerator GetEnumerator()
			{
				// A foreach over the table walks its rows, which the cast in each loop treats as
				// StatusRow.
				return this.Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(StatusRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				// NewRow ends here, so the cast to StatusRow in AddStatusRow holds.
				return new StatusRow(builder);
			}
		}

		/// <summary>
		/// The last update of one account
		/// </summary>
		public class StatusRow : DataRow
		{
			internal StatusRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string Hostname
			{
				get { return (string)this["Hostname"]; }
			}

			public string LastIP
			{
				get { return (string)this["LastIP"]; }
				set { this["LastIP"] = value; }
			}

			public DateTime LastUpdate
			{
				// The cast throws if the cell holds DBNull.
				get { return (DateTime)this["LastUpdate"]; }
				set { this["LastUpdate"] = value; }
			}

			public string LastResponse
			{
				get { return (string)this["LastResponse"]; }
				set { this["LastResponse"] = value; }
			}
		}
	}
}
