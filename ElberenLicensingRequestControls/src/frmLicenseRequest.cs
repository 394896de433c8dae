/*
 * A two-step licence dialog. On load it shows the step given by BeginAt. The check step reads the
 * licence file in the program's base folder and shows its details, and its button switches to the
 * key step. In the key step the button posts the product id and the typed key to LicenseServiceUrl
 * and writes the answer as the licence file. The dialog closes with OK only if that file
 * validates; otherwise the reason stays in the message label. _state records the shown step so the
 * one Next button knows which action to take.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

using Elberen.Licensing.Providers;

namespace Elberen.Licensing.RequestControls
{
	/// <summary>
	/// Shows the installed licence, and requests a licence file for a licence key from the
	/// licence server.
	/// </summary>
	public class frmLicenseRequest : System.Windows.Forms.Form
	{
		/// <summary>
		/// The step the dialog shows
		/// </summary>
		public enum LicenseRequestState
		{
			/// <summary>The user enters a licence key, which is sent to the licence server</summary>
			LicenseKeyRequest,
			/// <summary>The installed licence and its state are shown</summary>
			CheckLicenseRequest
		}

		private string _productId;
		private string _licenseFilename;
		/// <summary>
		/// Defaults to the key step, so a caller that sets nothing gets key entry first.
		/// </summary>
		private LicenseRequestState _beginAt = LicenseRequestState.LicenseKeyRequest;
		private LicenseRequestState _state;
		private string _purchaseUrl;
		private string _licenseServiceUrl;

		#region Designer declarations
		private System.Windows.Forms.Label _lblProduct;
		private System.Windows.Forms.Label _lblInfo;
		private System.Windows.Forms.TextBox _txtLicenseKey;
		private System.Windows.Forms.Label _lblMessage;
		private System.Windows.Forms.Button _btnNext;
		private System.Windows.Forms.Button _btnPurchase;
		private System.Windows.Forms.Button _btnCancel;
		#endregion

		/// <param name="productId">The product sent with the key to the licence server</param>
		/// <param name="licenseFilename">The licence file's name beside the program</param>
		public frmLicenseRequest(string productId, string licenseFilename)
		{
			InitializeComponent();

			_productId = productId;
			_licenseFilename = licenseFilename;
		}

		private void InitializeComponent()
		{
			this._lblProduct = new System.Windows.Forms.Label();
			this._lblInfo = new System.Windows.Forms.Label();
			this._txtLicenseKey = new System.Windows.Forms.TextBox();
			this._lblMessage = new System.Windows.Forms.Label();
			this._btnNext = new System.Windows.Forms.Button();
			this._btnPurchase = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lblProduct
			// 
			this._lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this._lblProduct.Location = new System.Drawing.Point(12, 12);
			this._lblProduct.Name = "_lblProduct";
			this._lblProduct.Size = new System.Drawing.Size(376, 20);
			// 
			// _lblInfo
			// 
			this._lblInfo.Location = new System.Drawing.Point(12, 40);
			this._lblInfo.Name = "_lblInfo";
			this._lblInfo.Size = new System.Drawing.Size(376, 80);
			// 
			// _txtLicenseKey
			// 
			this._txtLicenseKey.Location = new System.Drawing.Point(12, 124);
			this._txtLicenseKey.Name = "_txtLicenseKey";
			this._txtLicenseKey.Size = new System.Drawing.Size(376, 20);
			this._txtLicenseKey.TabIndex = 0;
			// 
			// _lblMessage
			// 
			this._lblMessage.ForeColor = System.Drawing.Color.DarkRed;
			this._lblMessage.Location = new System.Drawing.Point(12, 150);
			this._lblMessage.Name = "_lblMessage";
			this._lblMessage.Size = new System.Drawing.Size(376, 60);
			// 
			// _btnNext
			// 
			this._btnNext.Location = new System.Drawing.Point(150, 218);
			this._btnNext.Name = "_btnNext";
			this._btnNext.Size = new System.Drawing.Size(130, 23);
			this._btnNext.TabIndex = 1;
			this._btnNext.Click += new System.EventHandler(this._btnNext_Click);
			// 
			// _btnPurchase
			// 
			this._btnPurchase.Location = new System.Drawing.Point(12, 218);
			this._btnPurchase.Name = "_btnPurchase";
			this._btnPurchase.Size = new System.Drawing.Size(100, 23);
			this._btnPurchase.TabIndex = 2;
			this._btnPurchase.Text = "&Purchase...";
			this._btnPurchase.Click += new System.EventHandler(this._btnPurchase_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(288, 218);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.Size = new System.Drawing.Size(100, 23);
			this._btnCancel.TabIndex = 3;
			this._btnCancel.Text = "Cancel";
			// 
			// frmLicenseRequest
			// 
			this.AcceptButton = this._btnNext;
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 253);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this._lblProduct, this._lblInfo, this._txtLicenseKey, this._lblMessage,
				this._btnNext, this._btnPurchase, this._btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLicenseRequest";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "License";
			this.Load += new System.EventHandler(this.frmLicenseRequest_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region Properties
		/// <summary>
		/// The step the dialog opens at
		/// </summary>
		public LicenseRequestState BeginAt
		{
			get { return _beginAt; }
			set { _beginAt = value; }
		}

		/// <summary>
		/// The product's name, shown at the top
		/// </summary>
		public string SoftwareProductName
		{
			get { return _lblProduct.Text; }
			set { _lblProduct.Text = value; }
		}

		/// <summary>
		/// The page the Purchase button opens
		/// </summary>
		public string PurchaseUrl
		{
			get { return _purchaseUrl; }
			set { _purchaseUrl = value; }
		}

		/// <summary>
		/// The licence server that answers a licence key with a licence file
		/// </summary>
		public string LicenseServiceUrl
		{
			get { return _licenseServiceUrl; }
			set { _licenseServiceUrl = value; }
		}
		#endregion

		private string LicenseFilePath
		{
			// Resolves against the application's base directory, not the working directory, so the
			// same file is used wherever the program is started from.
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _licenseFilename); }
		}

		/// <summary>
		/// Validates the signature and the date of a licence for the first component it lists
		/// </summary>
		private static bool ValidateLicense(SoftwareLicense license)
		{
			// A licence listing no components is validated against an empty class name.
			return license.Validate(license.Components != null && license.Components.Length > 0 ? license.Components[0].Classname : "");
		}

		private void ShowStep(LicenseRequestState state)
		{
			_state = state;
			// Clears any message from an earlier attempt whenever the step changes.
			_lblMessage.Text = "";
			_txtLicenseKey.Visible = state == LicenseRequestState.LicenseKeyRequest;

			if(state == LicenseRequestState.LicenseKeyRequest)
			{
				_lblInfo.Text = "Enter the license key you received with your purchase. It is sent to the license server, which answers with your license file.";
				_btnNext.Text = "&Request License";
				return;
			}

			_btnNext.Text = "&Enter License Key...";
			if(!File.Exists(LicenseFilePath))
			{
				_lblInfo.Text = "No license is installed.";
				return;
			}

			try
			{
				using(SoftwareLicense license = new SoftwareLicense(LicenseFilePath))
				{
					// The result is not used; the details are shown whatever it is, ending with
					// StatusMessage.
					ValidateLicense(license);
					_lblInfo.Text = "Licensee: " + license.LicenseeName + "\r\nProduct: " + license.Product
						+ "\r\nValid until: " + (license.ValidUntilSpecified ? license.ValidUntil.ToShortDateString() : "unlimited")
						+ "\r\n\r\n" + license.StatusMessage;
				}
			}
			catch(Exception ex)
			{
				// Any error while reading the file is shown in place of the details, and the
				// dialog stays at this step.
				_lblInfo.Text = "The installed license cannot be read: " + ex.Message;
			}
		}

		/// <summary>
		/// Sends product id and key to the licence server and installs the licence file it answers
		/// </summary>
		private void RequestLicense()
		{
			try
			{
				NameValueCollection values = new NameValueCollection();
				values.Add("productId", _productId);
				values.Add("licenseKey", _txtLicenseKey.Text);
				using(WebClient client = new WebClient())
				{
					// The answer replaces any licence file already there before it is validated,
					// and an answer that fails validation stays on disk.
					File.WriteAllBytes(LicenseFilePath, client.UploadValues(_licenseServiceUrl, values));
				}

				using(SoftwareLicense license = new SoftwareLicense(LicenseFilePath))
				{
					if(ValidateLicense(license))
					{
						// The only path that closes the dialog with OK.
						this.DialogResult = DialogResult.OK;
						return;
					}
					_lblMessage.Text = license.StatusMessage;
				}
			}
			catch(WebException ex)
			{
				_lblMessage.Text = ex.Message;
				// For an HTTP error with a body, that body is appended, so the server's own text
				// shows under the status.
				if(ex.Response != null)
				{
					_lblMessage.Text += "\r\n" + new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
				}
			}
			catch(Exception ex)
			{
				_lblMessage.Text = ex.Message;
			}
		}

		private void frmLicenseRequest_Load(object sender, System.EventArgs e)
		{
			// The step is chosen at load rather than in the constructor, so BeginAt set after
			// construction takes effect.
			ShowStep(_beginAt);
		}

		private void _btnNext_Click(object sender, System.EventArgs e)
		{
			// In the check step the button only moves to key entry; in the key step it sends the
			// request.
			if(_state == LicenseRequestState.CheckLicenseRequest)
			{
				ShowStep(LicenseRequestState.LicenseKeyRequest);
			}
			else
			{
				RequestLicense();
			}
		}

		private void _btnPurchase_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Any error from Process.Start, such as an unset or unopenable URL, is shown in
				// the message label instead of escaping the handler.
				Process.Start(_purchaseUrl);
			}
			catch(Exception ex)
			{
				_lblMessage.Text = ex.Message;
			}
		}
	}
}
