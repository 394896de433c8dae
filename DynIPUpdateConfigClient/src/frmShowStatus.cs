/*
 * A read-only list of the last update of each account. It is loaded once in the constructor from
 * the status file beside the program, and a missing file leaves the list empty.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

using DynIPUpdate.Common;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// Lists the last update of each account, from the status file the service writes.
	/// </summary>
	public class frmShowStatus : System.Windows.Forms.Form
	{
		#region Designer declarations
		private System.Windows.Forms.ListView _lvStatus;
		private System.Windows.Forms.ColumnHeader _colHostname;
		private System.Windows.Forms.ColumnHeader _colLastIP;
		private System.Windows.Forms.ColumnHeader _colLastUpdate;
		private System.Windows.Forms.ColumnHeader _colLastResponse;
		private System.Windows.Forms.Button _btnClose;
		#endregion

		public frmShowStatus()
		{
			InitializeComponent();

			// The name from the setting DynIPUpdateSvc.IPStatusData is joined to this assembly's
			// folder, the same way frmEditAccount finds the service data file.
			string filename = Path.GetDirectoryName(this.GetType().Assembly.Location) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPStatusData"];
			if(File.Exists(filename))
			{
				IPStatusData ipStatusData = new IPStatusData();
				ipStatusData.ReadXml(filename);
				foreach(IPStatusData.StatusRow row in ipStatusData.Status)
				{
					// LastUpdate uses DateTime.ToString, so its format follows the current
					// culture.
					_lvStatus.Items.Add(new ListViewItem(new string[] { row.Hostname, row.LastIP, row.LastUpdate.ToString(), row.LastResponse }));
				}
			}
		}

		private void InitializeComponent()
		{
			this._lvStatus = new System.Windows.Forms.ListView();
			this._colHostname = new System.Windows.Forms.ColumnHeader();
			this._colLastIP = new System.Windows.Forms.ColumnHeader();
			this._colLastUpdate = new System.Windows.Forms.ColumnHeader();
			this._colLastResponse = new System.Windows.Forms.ColumnHeader();
			this._btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lvStatus
			// 
			this._lvStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._lvStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this._colHostname,
																						this._colLastIP,
																						this._colLastUpdate,
																						this._colLastResponse});
			this._lvStatus.FullRowSelect = true;
			this._lvStatus.Location = new System.Drawing.Point(12, 12);
			this._lvStatus.Name = "_lvStatus";
			this._lvStatus.Size = new System.Drawing.Size(536, 200);
			this._lvStatus.TabIndex = 0;
			this._lvStatus.View = System.Windows.Forms.View.Details;
			this._colHostname.Text = "Hostname";
			this._colHostname.Width = 140;
			this._colLastIP.Text = "Last IP";
			this._colLastIP.Width = 100;
			this._colLastUpdate.Text = "Last Update";
			this._colLastUpdate.Width = 130;
			this._colLastResponse.Text = "Last Response";
			this._colLastResponse.Width = 160;
			// 
			// _btnClose
			// 
			this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnClose.Location = new System.Drawing.Point(472, 220);
			this._btnClose.Name = "_btnClose";
			this._btnClose.Size = new System.Drawing.Size(76, 23);
			this._btnClose.TabIndex = 1;
			this._btnClose.Text = "Close";
			// 
			// frmShowStatus
			// 
			this.AcceptButton = this._btnClose;
			this.CancelButton = this._btnClose;
			this.ClientSize = new System.Drawing.Size(560, 255);
			this.Controls.Add(this._lvStatus);
			this.Controls.Add(this._btnClose);
			this.MinimizeBox = false;
			this.Name = "frmShowStatus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Update Status";
			this.ResumeLayout(false);
		}
	}
}
