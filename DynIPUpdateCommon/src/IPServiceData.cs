using System;
using System.Collections;
using System.Data;

namespace DynIPUpdate.Common
{
	/// <summary>
	/// Typed data set of the dynamic DNS services (service.xml): each service's URL template and
	/// the return codes its update answers may hold.
	/// </summary>
	public class IPServiceData : DataSet
	{
		private ServiceDataTable _tableService;
		private ReturnCodeDataTable _tableReturnCode;

		public IPServiceData()
		{
			this.DataSetName = "IPServiceData";
			_tableService = new ServiceDataTable();
			_tableReturnCode = new ReturnCodeDataTable();
			this.Tables.Add(_tableService);
			this.Tables.Add(_tableReturnCode);
			this.Relations.Add("Service_ReturnCode", _tableService.Columns["Name"], _tableReturnCode.Columns["Service"]);
		}

		/// <summary>
		/// The services, keyed by name
		/// </summary>
		public ServiceDataTable Service
		{
			get
			{
				return _tableService;
			}
		}

		/// <summary>
		/// The return codes of all services
		/// </summary>
		public ReturnCodeDataTable ReturnCode
		{
			get
			{
				return _tableReturnCode;
			}
		}

		public class ServiceDataTable : DataTable, IEnumerable
		{
			public ServiceDataTable() : base("Service")
			{
				DataColumn name = Columns.Add("Name", typeof(string));
				Columns.Add("DisplayName", typeof(string));
				Columns.Add("HomePage", typeof(string));
				Columns.Add("UrlTemplate", typeof(string));
				Columns.Add("UseNetworkCredentials", typeof(bool));
				this.PrimaryKey = new DataColumn[] { name };
			}

			public ServiceRow AddServiceRow(string name, string displayName, string homePage, string urlTemplate, bool useNetworkCredentials)
			{
				ServiceRow row = (ServiceRow)this.NewRow();
				row.ItemArray = new object[] { name, displayName, homePage, urlTemplate, useNetworkCredentials };
				this.Rows.Add(row);
				return row;
			}

			public ServiceRow FindByName(string name)
			{
				return (ServiceRow)this.Rows.Find(name);
			}

			public IEnumerator GetEnumerator()
			{
				return this.Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(ServiceRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ServiceRow(builder);
			}
		}

		public class ReturnCodeDataTable : DataTable
		{
			public ReturnCodeDataTable() : base("ReturnCode")
			{
				Columns.Add("Service", typeof(string));
				Columns.Add("ReturnCodeType", typeof(int));
				Columns.Add("CodeValue", typeof(string));
				Columns.Add("Description", typeof(string));
			}

			/// <summary>
			/// Adds a return code; a given parent service sets the service name
			/// </summary>
			/// <param name="returnCodeType">An <see cref="System.Diagnostics.EventLogEntryType"/> value</param>
			public ReturnCodeRow AddReturnCodeRow(string service, int returnCodeType, string codeValue, string description, ServiceRow parentServiceRow)
			{
				ReturnCodeRow row = (ReturnCodeRow)this.NewRow();
				row.ItemArray = new object[] { service, returnCodeType, codeValue, description };
				if(parentServiceRow != null)
				{
					row.SetParentRow(parentServiceRow, this.DataSet.Relations["Service_ReturnCode"]);
				}
				this.Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(ReturnCodeRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ReturnCodeRow(builder);
			}
		}

		/// <summary>
		/// One dynamic DNS service
		/// </summary>
		public class ServiceRow : DataRow
		{
			internal ServiceRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string Name
			{
				get { return (string)this["Name"]; }
			}

			public string UrlTemplate
			{
				get { return (string)this["UrlTemplate"]; }
			}

			public bool UseNetworkCredentials
			{
				get { return (bool)this["UseNetworkCredentials"]; }
			}

			public ReturnCodeRow[] GetReturnCodeRows()
			{
				DataRow[] rows = this.GetChildRows("Service_ReturnCode");
				ReturnCodeRow[] returnCodes = new ReturnCodeRow[rows.Length];
				rows.CopyTo(returnCodes, 0);
				return returnCodes;
			}
		}

		/// <summary>
		/// A text that an update answer may hold, and how the service logs it
		/// </summary>
		public class ReturnCodeRow : DataRow
		{
			internal ReturnCodeRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// An <see cref="System.Diagnostics.EventLogEntryType"/> value
			/// </summary>
			public int ReturnCodeType
			{
				get { return (int)this["ReturnCodeType"]; }
			}

			public string CodeValue
			{
				get { return (string)this["CodeValue"]; }
			}

			public string Description
			{
				get { return (string)this["Description"]; }
			}
		}
	}
}
