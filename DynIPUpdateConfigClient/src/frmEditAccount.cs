/*
 * Edits one account row in place. Setting DyIPServiceAccount fills the controls from the row, and
 * OK writes them back into that same row, so the caller's row changes directly. The DNS service
 * list comes from the service data file named in the settings, and picking a service fills in its
 * URL template and credential flag. The password is shown decrypted and stored re-encrypted with
 * Cryptor. The property has to be set before OK is pressed, since the click handler reads the row
 * it holds.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

using DynIPUpdate.Common;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// Shows one account and, on OK, writes the edits into its row in place.
	/// </summary>
	public class frmEditAccount : System.Windows.Forms.Form
	{
		private IPUpdateData.AccountRow _account;
		private IPServiceData _ipServiceData = new IPServiceData();

		#region Designer declarations
		private System.Windows.Forms.Label _lblDnsService;
		private System.Windows.Forms.ComboBox _cbDnsService;
		private System.Windows.Forms.Label _lblHostname;
		private System.Windows.Forms.TextBox _txtHostname;
		private System.Windows.Forms.Label _lblUsername;
		private System.Windows.Forms.TextBox _txtUsername;
		private System.Windows.Forms.Label _lblPassword;
		private System.Windows.Forms.TextBox _txtPassword;
		private System.Windows.Forms.Label _lblUrlTemplate;
		private System.Windows.Forms.TextBox _txtUrlTemplate;
		private System.Windows.Forms.CheckBox _chkUseNetworkCredentials;
		private System.Windows.Forms.CheckBox _chkActive;
		private System.Windows.Forms.Label _lblForceUpdateDays;
		private System.Windows.Forms.NumericUpDown _numForceUpdateDays;
		private System.Windows.Forms.Button _btnOK;
		private System.Windows.Forms.Button _btnCancel;
		#endregion

		public frmEditAccount()
		{
			InitializeComponent();

			// The services offered are those of the service data file beside the program.
			string filename = Path.GetDirectoryName(this.GetType().Assembly.Location) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPServiceData"];
			// A missing file leaves _ipServiceData empty, so the service list offers nothing and a
			// selection never fills the template.
			if(File.Exists(filename))
			{
				_ipServiceData.ReadXml(filename);
			}
			foreach(IPServiceData.ServiceRow service in _ipServiceData.Service)
			{
				_cbDnsService.Items.Add(service.Name);
			}
		}

		private void InitializeComponent()
		{
			this._lblDnsService = new System.Windows.Forms.Label();
			this._cbDnsService = new System.Windows.Forms.ComboBox();
			this._lblHostname = new System.Windows.Forms.Label();
			this._txtHostname = new System.Windows.Forms.TextBox();
			this._lblUsername = new System.Windows.Forms.Label();
			this._txtUsername = new System.Windows.Forms.TextBox();
			this._lblPassword = new System.Windows.Forms.Label();
			this._txtPassword = new System.Windows.Forms.TextBox();
			this._lblUrlTemplate = new System.Windows.Forms.Label();
			this._txtUrlTemplate = new System.Windows.Forms.TextBox();
			this._chkUseNetworkCredentials = new System.Windows.Forms.CheckBox();
			this._chkActive = new System.Windows.Forms.CheckBox();
			this._lblForceUpdateDays = new System.Windows.Forms.Label();
			this._numForceUpdateDays = new System.Windows.Forms.NumericUpDown();
			this._btnOK = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._numForceUpdateDays)).BeginInit();
			this.SuspendLayout();
			// 
			// _lblDnsService
			// 
			this._lblDnsService.Location = new System.Drawing.Point(12, 15);
			this._lblDnsService.Name = "_lblDnsService";
			this._lblDnsService.Size = new System.Drawing.Size(110, 20);
			this._lblDnsService.Text = "DNS Service:";
			// 
			// _cbDnsService
			// 
			this._cbDnsService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbDnsService.Location = new System.Drawing.Point(128, 12);
			this._cbDnsService.Name = "_cbDnsService";
			this._cbDnsService.Size = new System.Drawing.Size(260, 21);
			this._cbDnsService.TabIndex = 0;
			this._cbDnsService.SelectedIndexChanged += new System.EventHandler(this._cbDnsService_SelectedIndexChanged);
			// 
			// _lblHostname
			// 
			this._lblHostname.Location = new System.Drawing.Point(12, 42);
			this._lblHostname.Name = "_lblHostname";
			this._lblHostname.Size = new System.Drawing.Size(110, 20);
			this._lblHostname.Text = "Hostname:";
			// 
			// _txtHostname
			// 
			this._txtHostname.Location = new System.Drawing.Point(128, 39);
			this._txtHostname.Name = "_txtHostname";
			this._txtHostname.Size = new System.Drawing.Size(260, 20);
			this._txtHostname.TabIndex = 1;
			// 
			// _lblUsername
			// 
			this._lblUsername.Location = new System.Drawing.Point(12, 68);
			this._lblUsername.Name = "_lblUsername";
			this._lblUsername.Size = new System.Drawing.Size(110, 20);
			this._lblUsername.Text = "Username:";
			// 
			// _txtUsername
			// 
			this._txtUsername.Location = new System.Drawing.Point(128, 65);
			this._txtUsername.Name = "_txtUsername";
			this._txtUsername.Size = new System.Drawing.Size(260, 20);
			this._txtUsername.TabIndex = 2;
			// 
			// _lblPassword
			// 
			this._lblPassword.Location = new System.Drawing.Point(12, 94);
			this._lblPassword.Name = "_lblPassword";
			this._lblPassword.Size = new System.Drawing.Size(110, 20);
			this._lblPassword.Text = "Password:";
			// 
			// _txtPassword
			// 
			this._txtPassword.Location = new System.Drawing.Point(128, 91);
			this._txtPassword.Name = "_txtPassword";
			this._txtPassword.PasswordChar = '*';
			this._txtPassword.Size = new System.Drawing.Size(260, 20);
			this._txtPassword.TabIndex = 3;
			// 
			// _lblUrlTemplate
			// 
			this._lblUrlTemplate.Location = new System.Drawing.Point(12, 120);
			this._lblUrlTemplate.Name = "_lblUrlTemplate";
			this._lblUrlTemplate.Size = new System.Drawing.Size(110, 20);
			this._lblUrlTemplate.Text = "URL template:";
			// 
			// _txtUrlTemplate
			// 
			this._txtUrlTemplate.Location = new System.Drawing.Point(128, 117);
			this._txtUrlTemplate.Name = "_txtUrlTemplate";
			this._txtUrlTemplate.Size = new System.Drawing.Size(260, 20);
			this._txtUrlTemplate.TabIndex = 4;
			// 
			// _chkUseNetworkCredentials
			// 
			this._chkUseNetworkCredentials.Location = new System.Drawing.Point(128, 143);
			this._chkUseNetworkCredentials.Name = "_chkUseNetworkCredentials";
			this._chkUseNetworkCredentials.Size = new System.Drawing.Size(260, 20);
			this._chkUseNetworkCredentials.TabIndex = 5;
			this._chkUseNetworkCredentials.Text = "Use network credentials";
			// 
			// _chkActive
			// 
			this._chkActive.Location = new System.Drawing.Point(128, 167);
			this._chkActive.Name = "_chkActive";
			this._chkActive.Size = new System.Drawing.Size(260, 20);
			this._chkActive.TabIndex = 6;
			this._chkActive.Text = "Active";
			// 
			// _lblForceUpdateDays
			// 
			this._lblForceUpdateDays.Location = new System.Drawing.Point(12, 195);
			this._lblForceUpdateDays.Name = "_lblForceUpdateDays";
			this._lblForceUpdateDays.Size = new System.Drawing.Size(110, 20);
			this._lblForceUpdateDays.Text = "Force update (days):";
			// 
			// _numForceUpdateDays
			// 
			this._numForceUpdateDays.Location = new System.Drawing.Point(128, 193);
			this._numForceUpdateDays.Maximum = new decimal(365);
			this._numForceUpdateDays.Name = "_numForceUpdateDays";
			this._numForceUpdateDays.Size = new System.Drawing.Size(60, 20);
			this._numForceUpdateDays.TabIndex = 7;
			// 
			// _btnOK
			// 
			this._btnOK.Location = new System.Drawing.Point(232, 228);
			this._btnOK.Name = "_btnOK";
			this._btnOK.Size = new System.Drawing.Size(76, 23);
			this._btnOK.TabIndex = 8;
			this._btnOK.Text = "OK";
			this._btnOK.Click += new System.EventHandler(this._btnOK_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(312, 228);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.Size = new System.Drawing.Size(76, 23);
			this._btnCancel.TabIndex = 9;
			this._btnCancel.Text = "Cancel";
			// 
			// frmEditAccount
			// 
			this.AcceptButton = this._btnOK;
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 263);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this._lblDnsService, this._cbDnsService, this._lblHostname, this._txtHostname,
				this._lblUsername, this._txtUsername, this._lblPassword, this._txtPassword,
				this._lblUrlTemplate, this._txtUrlTemplate, this._chkUseNetworkCredentials, this._chkActive,
				this._lblForceUpdateDays, this._numForceUpdateDays, this._btnOK, this._btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmEditAccount";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Dynamic DNS Service Account";
			((System.ComponentModel.ISupportInitialize)(this._numForceUpdateDays)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The account shown and edited
		/// </summary>
		public IPUpdateData.AccountRow DyIPServiceAccount
		{
			get
			{
				return _account;
			}
			set
			{
				_account = value;

				// The service is chosen first, so that the account's own URL template and flag
				// below win over the ones the choice fills in.
				_cbDnsService.SelectedItem = _account.DnsService;
				_txtHostname.Text = _account.Hostname;
				_txtUsername.Text = _account.Username;
				// An empty stored password, as a new row has from the column default, is shown as
				// empty without calling Decrypt.
				_txtPassword.Text = _account.EncryptedPassword.Length > 0 ? new Cryptor().Decrypt(_account.EncryptedPassword) : "";
				_txtUrlTemplate.Text = _account.UrlTemplate;
				_chkUseNetworkCredentials.Checked = _account.UseNetworkCredentials;
				_chkActive.Checked = _account.IsActive;
				// A null ForceUpdateDays shows as 0. On OK that 0 is written back as a number, so
				// the column is no longer null afterwards.
				_numForceUpdateDays.Value = _account.IsForceUpdateDaysNull() ? 0 : _account.ForceUpdateDays;
			}
		}

		private void _cbDnsService_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			IPServiceData.ServiceRow service = _ipServiceData.Service.FindByName((string)_cbDnsService.SelectedItem);
			if(service != null)
			{
				_txtUrlTemplate.Text = service.UrlTemplate;
				_chkUseNetworkCredentials.Checked = service.UseNetworkCredentials;
			}
		}

		private void _btnOK_Click(object sender, System.EventArgs e)
		{
			// An account already in the table checks its key when the edit ends; a clash with
			// another account is shown and the dialog stays open.
			bool attached = _account.RowState != System.Data.DataRowState.Detached;
			try
			{
				if(attached)
				{
					_account.BeginEdit();
				}
				// With no service chosen, an empty string is stored, matching the column default,
				// rather than null.
				_account.DnsService = _cbDnsService.SelectedItem == null ? "" : (string)_cbDnsService.SelectedItem;
				_account.Hostname = _txtHostname.Text;
				_account.Username = _txtUsername.Text;
				// Each OK encrypts the text again, so an empty password is stored as the non-empty
				// cipher text of an empty string.
				_account.EncryptedPassword = new Cryptor().Encrypt(_txtPassword.Text);
				_account.UrlTemplate = _txtUrlTemplate.Text;
				_account.UseNetworkCredentials = _chkUseNetworkCredentials.Checked;
				_account.IsActive = _chkActive.Checked;
				_account.ForceUpdateDays = (int)_numForceUpdateDays.Value;
				if(attached)
				{
					// For an attached row this is where a clash with another account's key throws,
					// so the DialogResult line below is skipped.
					_account.EndEdit();
				}
				// Setting DialogResult closes the dialog and reports OK to the caller.
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				_account.CancelEdit();
				MessageBox.Show(this, ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
	}
}
