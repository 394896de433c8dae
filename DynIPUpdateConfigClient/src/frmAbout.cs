/*
 * A fixed About dialog showing the application's product name and version. Its one button is both
 * accept and cancel, so Enter and Esc both close it.
 */
using System;
using System.Windows.Forms;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// Shows the product's name and version.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		#region Designer declarations
		private System.Windows.Forms.Label _lblProduct;
		private System.Windows.Forms.Button _btnOK;
		#endregion

		public frmAbout()
		{
			InitializeComponent();

			_lblProduct.Text = Application.ProductName + "\r\nVersion " + Application.ProductVersion;
		}

		private void InitializeComponent()
		{
			this._lblProduct = new System.Windows.Forms.Label();
			this._btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lblProduct
			// 
			this._lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this._lblProduct.Location = new System.Drawing.Point(12, 12);
			this._lblProduct.Name = "_lblProduct";
			this._lblProduct.Size = new System.Drawing.Size(260, 48);
			// 
			// _btnOK
			// 
			this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOK.Location = new System.Drawing.Point(196, 68);
			this._btnOK.Name = "_btnOK";
			this._btnOK.Size = new System.Drawing.Size(76, 23);
			this._btnOK.TabIndex = 0;
			this._btnOK.Text = "OK";
			// 
			// frmAbout
			// 
			this.AcceptButton = this._btnOK;
			this.CancelButton = this._btnOK;
			this.ClientSize = new System.Drawing.Size(284, 103);
			this.Controls.Add(this._lblProduct);
			this.Controls.Add(this._btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
		}
	}
}
