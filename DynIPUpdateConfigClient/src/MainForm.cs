/*
 * Main window of a configuration tool for the dynamic-IP update service. It edits the account list
 * that the service reads from an XML file, and it shows and toggles that Windows service's run
 * state. At construction it validates the license and falls back to a license dialog if that
 * fails. On Load it resolves the file path and service name from application settings, reads the
 * XML into a typed data set and fills the list view. Add, edit and delete act on data-set rows
 * held in each list item's Tag, so changes stay pending until a save writes the file and accepts
 * them. Closing the form or starting the service first offers to save pending changes, and a
 * two-second timer keeps the service indicators current.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.ServiceProcess;
using System.Configuration;
using System.Diagnostics;
using System.Resources;

using DynIPUpdate.Common;
using Elberen.Licensing.RequestControls;
using Elberen.Licensing.Providers;

namespace DynIPUpdate.ConfigClient
{
	/// <summary>
	/// LicenseManager.Validate in InitLicense reads this attribute to pick the provider that checks
	/// the license for this type.
	/// </summary>
	[LicenseProvider(typeof(SoftwareLicenseProvider))]
	public sealed class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Result of a successful validation; stays null when InitLicense ends unlicensed, and the
		/// form keeps running either way.
		/// </summary>
		private License _license;
		/// <summary>
		/// Full path of the account XML file, built in LoadData from the executable's directory and
		/// an app setting; empty until then.
		/// </summary>
		private string _configFilePath = "";
		/// <summary>
		/// Windows service name from app settings, opened on the local machine by CheckServiceState
		/// and ManageService.
		/// </summary>
		private string _dynIPUpdateServiceName = "";
		/// <summary>
		/// Typed account data set, created in LoadData, so members that read it assume Load has
		/// already run.
		/// </summary>
		private IPUpdateData _ipUpdateData = null;
		/// <summary>
		/// Localized message and button texts, looked up by key.
		/// </summary>
		private ResourceManager _messageResources = null;

        #region Designer declarations
		private System.Windows.Forms.Button _btnDelete;
		private System.Windows.Forms.Button _btnAdd;
        private System.Windows.Forms.Button _btnEdit;
		private System.Windows.Forms.ListView _lvAccounts;
		private System.Windows.Forms.ColumnHeader _colHostname;
        private System.Windows.Forms.ColumnHeader _colUsername;
		private System.Windows.Forms.Button _btnDebug;
		private System.Windows.Forms.ColumnHeader _colDnsService;
		private System.Windows.Forms.Button _btnManageService;
		private System.Windows.Forms.GroupBox _groupBox;
		private System.Windows.Forms.PictureBox _pbSvcStateStopped;
		private System.Windows.Forms.PictureBox _pbSvcStateRunning;
		private System.Windows.Forms.Timer _timer;
		private System.Windows.Forms.ImageList _tbImageList;
		private System.Windows.Forms.ImageList _lvImageList;
		private System.Windows.Forms.Label _lblIP1;
		private System.Windows.Forms.Label _lblIP2;
		private System.Windows.Forms.Timer _timer2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ToolStripContainer _toolStripContainer;
		private System.Windows.Forms.StatusStrip _status;
		private System.Windows.Forms.MenuStrip _mnu;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _mnuFileNew;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
		private System.Windows.Forms.ToolStripMenuItem _mnuFileSave;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem _mnuFileExit;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _mnuHelpContents;
		private System.Windows.Forms.ToolStripMenuItem _mnuHelpLicense;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem _mnuHelpAbout;
		private System.Windows.Forms.ToolStrip _tb;
		private System.Windows.Forms.ToolStripButton _tbAdd;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripButton _tbHelp;
		private System.Windows.Forms.ToolStripMenuItem _mnuToolsShowIP;
		private System.Windows.Forms.ToolStripMenuItem _mnuToolsShowStatus;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripStatusLabel _statusLabel;
		private System.ComponentModel.IContainer components;
		#endregion

		public MainForm()
		{
			InitializeComponent();

			// Must be created before InitLicense, whose final warning reads its text from these
			// resources.
			_messageResources = new ResourceManager("DynIPUpdate.ConfigClient.ResourceMessages", typeof(MainForm).Assembly);
			
			InitLicense();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		override protected void Dispose( bool disposing )
		{
			// components owns the timers and image lists created with it in InitializeComponent,
			// so disposing it stops and frees them.
			if (disposing)
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer-built layout. Edit and Delete start disabled, and the IP labels and running
		/// icon start hidden. The service-state timer ticks every 2000 ms and the IP timer after
		/// 30000 ms; neither is enabled here. The Save toolbar button is a local, reached only
		/// through its Click handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this._toolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this._status = new System.Windows.Forms.StatusStrip();
			this._statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._lvAccounts = new System.Windows.Forms.ListView();
			this._colDnsService = new System.Windows.Forms.ColumnHeader();
			this._colHostname = new System.Windows.Forms.ColumnHeader();
			this._colUsername = new System.Windows.Forms.ColumnHeader();
			this._lvImageList = new System.Windows.Forms.ImageList(this.components);
			this._btnAdd = new System.Windows.Forms.Button();
			this._btnEdit = new System.Windows.Forms.Button();
			this._btnDebug = new System.Windows.Forms.Button();
			this._btnDelete = new System.Windows.Forms.Button();
			this._groupBox = new System.Windows.Forms.GroupBox();
			this._lblIP1 = new System.Windows.Forms.Label();
			this._lblIP2 = new System.Windows.Forms.Label();
			this._pbSvcStateRunning = new System.Windows.Forms.PictureBox();
			this._btnManageService = new System.Windows.Forms.Button();
			this._pbSvcStateStopped = new System.Windows.Forms.PictureBox();
			this._mnu = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._mnuFileNew = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this._mnuFileSave = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._mnuFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._mnuToolsShowIP = new System.Windows.Forms.ToolStripMenuItem();
			this._mnuToolsShowStatus = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._mnuHelpContents = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this._mnuHelpLicense = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this._mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this._tb = new System.Windows.Forms.ToolStrip();
			this._tbAdd = new System.Windows.Forms.ToolStripButton();
			System.Windows.Forms.ToolStripButton _tbSave = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this._tbHelp = new System.Windows.Forms.ToolStripButton();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._tbImageList = new System.Windows.Forms.ImageList(this.components);
			this._timer2 = new System.Windows.Forms.Timer(this.components);
			this._toolStripContainer.BottomToolStripPanel.SuspendLayout();
			this._toolStripContainer.ContentPanel.SuspendLayout();
			this._toolStripContainer.TopToolStripPanel.SuspendLayout();
			this._toolStripContainer.SuspendLayout();
			this._status.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this._groupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbSvcStateRunning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbSvcStateStopped)).BeginInit();
			this._mnu.SuspendLayout();
			this._tb.SuspendLayout();
			this.SuspendLayout();
			// 
			// _toolStripContainer
			// 
			// 
			// _toolStripContainer.BottomToolStripPanel
			// 
			this._toolStripContainer.BottomToolStripPanel.Controls.Add(this._status);
			// 
			// _toolStripContainer.ContentPanel
			// 
			this._toolStripContainer.ContentPanel.Controls.Add(this.groupBox1);
			this._toolStripContainer.ContentPanel.Controls.Add(this._groupBox);
			this._toolStripContainer.ContentPanel.Size = new System.Drawing.Size(478, 293);
			this._toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this._toolStripContainer.LeftToolStripPanelVisible = false;
			this._toolStripContainer.Location = new System.Drawing.Point(0, 0);
			this._toolStripContainer.Name = "_toolStripContainer";
			this._toolStripContainer.RightToolStripPanelVisible = false;
			this._toolStripContainer.Size = new System.Drawing.Size(478, 364);
			this._toolStripContainer.TabIndex = 10;
			this._toolStripContainer.Text = "toolStripContainer1";
			// 
			// _toolStripContainer.TopToolStripPanel
			// 
			this._toolStripContainer.TopToolStripPanel.Controls.Add(this._mnu);
			this._toolStripContainer.TopToolStripPanel.Controls.Add(this._tb);
			// 
			// _status
			// 
			this._status.Dock = System.Windows.Forms.DockStyle.None;
			this._status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																					 this._statusLabel});
			this._status.Location = new System.Drawing.Point(0, 0);
			this._status.Name = "_status";
			this._status.Size = new System.Drawing.Size(478, 22);
			this._status.TabIndex = 0;
			// 
			// _statusLabel
			// 
			this._statusLabel.Name = "_statusLabel";
			this._statusLabel.Size = new System.Drawing.Size(42, 17);
			this._statusLabel.Text = "Ready.";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Controls.Add(this._lvAccounts);
			this.groupBox1.Controls.Add(this._btnAdd);
			this.groupBox1.Controls.Add(this._btnEdit);
			this.groupBox1.Controls.Add(this._btnDebug);
			this.groupBox1.Controls.Add(this._btnDelete);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(454, 189);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Dynamic DNS Service Accounts";
			// 
			// _lvAccounts
			// 
			this._lvAccounts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._lvAccounts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this._colDnsService,
																						  this._colHostname,
																						  this._colUsername});
			this._lvAccounts.FullRowSelect = true;
			this._lvAccounts.HideSelection = false;
			this._lvAccounts.Location = new System.Drawing.Point(6, 19);
			this._lvAccounts.MultiSelect = false;
			this._lvAccounts.Name = "_lvAccounts";
			this._lvAccounts.Size = new System.Drawing.Size(442, 135);
			this._lvAccounts.SmallImageList = this._lvImageList;
			this._lvAccounts.TabIndex = 0;
			this._lvAccounts.UseCompatibleStateImageBehavior = false;
			this._lvAccounts.View = System.Windows.Forms.View.Details;
			this._lvAccounts.DoubleClick += new System.EventHandler(this._lvAccounts_DoubleClick);
			this._lvAccounts.SelectedIndexChanged += new System.EventHandler(this._lvAccounts_SelectedIndexChanged);
			this._lvAccounts.KeyDown += new System.Windows.Forms.KeyEventHandler(this._lvAccounts_KeyDown);
			// 
			// _colDnsService
			// 
			this._colDnsService.Text = "DNS Service";
			this._colDnsService.Width = 120;
			// 
			// _colHostname
			// 
			this._colHostname.Text = "Hostname";
			this._colHostname.Width = 150;
			// 
			// _colUsername
			// 
			this._colUsername.Text = "Username";
			this._colUsername.Width = 150;
			// 
			// _lvImageList
			// 
			this._lvImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_lvImageList.ImageStream")));
			this._lvImageList.TransparentColor = System.Drawing.Color.Transparent;
			this._lvImageList.Images.SetKeyName(0, "");
			this._lvImageList.Images.SetKeyName(1, "");
			// 
			// _btnAdd
			// 
			this._btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnAdd.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnAdd.Location = new System.Drawing.Point(290, 160);
			this._btnAdd.Name = "_btnAdd";
			this._btnAdd.Size = new System.Drawing.Size(76, 23);
			this._btnAdd.TabIndex = 3;
			this._btnAdd.Text = "&Add";
			this._btnAdd.Click += new System.EventHandler(this._btnAdd_Click);
			// 
			// _btnEdit
			// 
			this._btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnEdit.Enabled = false;
			this._btnEdit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnEdit.Location = new System.Drawing.Point(372, 160);
			this._btnEdit.Name = "_btnEdit";
			this._btnEdit.Size = new System.Drawing.Size(76, 23);
			this._btnEdit.TabIndex = 4;
			this._btnEdit.Text = "&Edit";
			this._btnEdit.Click += new System.EventHandler(this._btnEdit_Click);
			// 
			// _btnDebug
			// 
			this._btnDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnDebug.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnDebug.Location = new System.Drawing.Point(126, 160);
			this._btnDebug.Name = "_btnDebug";
			this._btnDebug.Size = new System.Drawing.Size(76, 23);
			this._btnDebug.TabIndex = 5;
			this._btnDebug.Text = "Debug";
			this._btnDebug.Visible = false;
			this._btnDebug.Click += new System.EventHandler(this._btnDebug_Click);
			// 
			// _btnDelete
			// 
			this._btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnDelete.Enabled = false;
			this._btnDelete.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnDelete.Location = new System.Drawing.Point(208, 160);
			this._btnDelete.Name = "_btnDelete";
			this._btnDelete.Size = new System.Drawing.Size(76, 23);
			this._btnDelete.TabIndex = 2;
			this._btnDelete.Text = "&Delete";
			this._btnDelete.Click += new System.EventHandler(this._btnDelete_Click);
			// 
			// _groupBox
			// 
			this._groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._groupBox.BackColor = System.Drawing.Color.Transparent;
			this._groupBox.Controls.Add(this._lblIP1);
			this._groupBox.Controls.Add(this._lblIP2);
			this._groupBox.Controls.Add(this._pbSvcStateRunning);
			this._groupBox.Controls.Add(this._btnManageService);
			this._groupBox.Controls.Add(this._pbSvcStateStopped);
			this._groupBox.Location = new System.Drawing.Point(12, 207);
			this._groupBox.Name = "_groupBox";
			this._groupBox.Size = new System.Drawing.Size(454, 73);
			this._groupBox.TabIndex = 7;
			this._groupBox.TabStop = false;
			this._groupBox.Text = "Service";
			// 
			// _lblIP1
			// 
			this._lblIP1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._lblIP1.Location = new System.Drawing.Point(216, 19);
			this._lblIP1.Name = "_lblIP1";
			this._lblIP1.Size = new System.Drawing.Size(152, 23);
			this._lblIP1.TabIndex = 10;
			this._lblIP1.Text = "label2";
			this._lblIP1.Visible = false;
			// 
			// _lblIP2
			// 
			this._lblIP2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this._lblIP2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._lblIP2.Location = new System.Drawing.Point(216, 42);
			this._lblIP2.Name = "_lblIP2";
			this._lblIP2.Size = new System.Drawing.Size(152, 23);
			this._lblIP2.TabIndex = 9;
			this._lblIP2.Text = "label2";
			this._lblIP2.Visible = false;
			// 
			// _pbSvcStateRunning
			// 
			this._pbSvcStateRunning.Image = ((System.Drawing.Image)(resources.GetObject("_pbSvcStateRunning.Image")));
			this._pbSvcStateRunning.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._pbSvcStateRunning.Location = new System.Drawing.Point(6, 19);
			this._pbSvcStateRunning.Name = "_pbSvcStateRunning";
			this._pbSvcStateRunning.Size = new System.Drawing.Size(32, 32);
			this._pbSvcStateRunning.TabIndex = 8;
			this._pbSvcStateRunning.TabStop = false;
			this._pbSvcStateRunning.Visible = false;
			// 
			// _btnManageService
			// 
			this._btnManageService.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._btnManageService.Location = new System.Drawing.Point(58, 28);
			this._btnManageService.Name = "_btnManageService";
			this._btnManageService.Size = new System.Drawing.Size(112, 23);
			this._btnManageService.TabIndex = 7;
			this._btnManageService.Text = "Start Service";
			this._btnManageService.Click += new System.EventHandler(this._btnManageService_Click);
			// 
			// _pbSvcStateStopped
			// 
			this._pbSvcStateStopped.Image = ((System.Drawing.Image)(resources.GetObject("_pbSvcStateStopped.Image")));
			this._pbSvcStateStopped.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this._pbSvcStateStopped.Location = new System.Drawing.Point(6, 19);
			this._pbSvcStateStopped.Name = "_pbSvcStateStopped";
			this._pbSvcStateStopped.Size = new System.Drawing.Size(32, 32);
			this._pbSvcStateStopped.TabIndex = 6;
			this._pbSvcStateStopped.TabStop = false;
			// 
			// _mnu
			// 
			this._mnu.Dock = System.Windows.Forms.DockStyle.None;
			this._mnu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																				  this.fileToolStripMenuItem,
																				  this.toolsToolStripMenuItem,
																				  this.helpToolStripMenuItem});
			this._mnu.Location = new System.Drawing.Point(0, 0);
			this._mnu.Name = "_mnu";
			this._mnu.Size = new System.Drawing.Size(478, 24);
			this._mnu.TabIndex = 0;
			this._mnu.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
																											this._mnuFileNew,
																											this.toolStripSeparator,
																											this._mnuFileSave,
																											this.toolStripSeparator1,
																											this._mnuFileExit});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// _mnuFileNew
			// 
			this._mnuFileNew.Image = ((System.Drawing.Image)(resources.GetObject("_mnuFileNew.Image")));
			this._mnuFileNew.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._mnuFileNew.Name = "_mnuFileNew";
			this._mnuFileNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this._mnuFileNew.Size = new System.Drawing.Size(147, 22);
			this._mnuFileNew.Text = "&New";
			this._mnuFileNew.Click += new System.EventHandler(this._mnuFileNew_Click);
			// 
			// toolStripSeparator
			// 
			this.toolStripSeparator.Name = "toolStripSeparator";
			this.toolStripSeparator.Size = new System.Drawing.Size(144, 6);
			// 
			// _mnuFileSave
			// 
			this._mnuFileSave.Image = ((System.Drawing.Image)(resources.GetObject("_mnuFileSave.Image")));
			this._mnuFileSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._mnuFileSave.Name = "_mnuFileSave";
			this._mnuFileSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this._mnuFileSave.Size = new System.Drawing.Size(147, 22);
			this._mnuFileSave.Text = "&Save";
			this._mnuFileSave.Click += new System.EventHandler(this._mnuFileSave_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(144, 6);
			// 
			// _mnuFileExit
			// 
			this._mnuFileExit.Name = "_mnuFileExit";
			this._mnuFileExit.Size = new System.Drawing.Size(147, 22);
			this._mnuFileExit.Text = "E&xit";
			this._mnuFileExit.Click += new System.EventHandler(this._mnuFileExit_Click);
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
																											this._mnuToolsShowIP,
																											this._mnuToolsShowStatus});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.toolsToolStripMenuItem.Text = "&Tools";
			// 
			// _mnuToolsShowIP
			// 
			this._mnuToolsShowIP.Name = "_mnuToolsShowIP";
			this._mnuToolsShowIP.Size = new System.Drawing.Size(145, 22);
			this._mnuToolsShowIP.Text = "Show &IP";
			this._mnuToolsShowIP.Click += new System.EventHandler(this._mnuToolsShowIP_Click);
			// 
			// _mnuToolsShowStatus
			// 
			this._mnuToolsShowStatus.Name = "_mnuToolsShowStatus";
			this._mnuToolsShowStatus.Size = new System.Drawing.Size(145, 22);
			this._mnuToolsShowStatus.Text = "Show &Status";
			this._mnuToolsShowStatus.Click += new System.EventHandler(this._mnuToolsShowStatus_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
																											this._mnuHelpContents,
																											this.toolStripSeparator2,
																											this._mnuHelpLicense,
																											this.toolStripSeparator5,
																											this._mnuHelpAbout});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// _mnuHelpContents
			// 
			this._mnuHelpContents.Name = "_mnuHelpContents";
			this._mnuHelpContents.Size = new System.Drawing.Size(177, 22);
			this._mnuHelpContents.Text = "&Contents";
			this._mnuHelpContents.Click += new System.EventHandler(this._mnuHelpContents_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(174, 6);
			// 
			// _mnuHelpLicense
			// 
			this._mnuHelpLicense.Name = "_mnuHelpLicense";
			this._mnuHelpLicense.Size = new System.Drawing.Size(177, 22);
			this._mnuHelpLicense.Text = "Enter &License Code";
			this._mnuHelpLicense.Click += new System.EventHandler(this._mnuHelpLicense_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(174, 6);
			// 
			// _mnuHelpAbout
			// 
			this._mnuHelpAbout.Name = "_mnuHelpAbout";
			this._mnuHelpAbout.Size = new System.Drawing.Size(177, 22);
			this._mnuHelpAbout.Text = "&About...";
			this._mnuHelpAbout.Click += new System.EventHandler(this._mnuHelpAbout_Click);
			// 
			// _tb
			// 
			this._tb.Dock = System.Windows.Forms.DockStyle.None;
			this._tb.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																				 this._tbAdd,
																				 _tbSave,
																				 this.toolStripSeparator6,
																				 this._tbHelp});
			this._tb.Location = new System.Drawing.Point(3, 24);
			this._tb.Name = "_tb";
			this._tb.Size = new System.Drawing.Size(87, 25);
			this._tb.TabIndex = 1;
			// 
			// _tbAdd
			// 
			this._tbAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this._tbAdd.Image = ((System.Drawing.Image)(resources.GetObject("_tbAdd.Image")));
			this._tbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._tbAdd.Name = "_tbAdd";
			this._tbAdd.Size = new System.Drawing.Size(23, 22);
			this._tbAdd.Text = "&New";
			this._tbAdd.Click += new System.EventHandler(this._tbAdd_Click);
			// 
			// _tbSave
			// 
			_tbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			_tbSave.Image = ((System.Drawing.Image)(resources.GetObject("_tbSave.Image")));
			_tbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			_tbSave.Name = "_tbSave";
			_tbSave.Size = new System.Drawing.Size(23, 22);
			_tbSave.Text = "&Save";
			_tbSave.Click += new System.EventHandler(this._tbSave_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
			// 
			// _tbHelp
			// 
			this._tbHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this._tbHelp.Image = ((System.Drawing.Image)(resources.GetObject("_tbHelp.Image")));
			this._tbHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._tbHelp.Name = "_tbHelp";
			this._tbHelp.Size = new System.Drawing.Size(23, 22);
			this._tbHelp.Text = "He&lp";
			this._tbHelp.Click += new System.EventHandler(this._tbHelp_Click);
			// 
			// _timer
			// 
			this._timer.Interval = 2000;
			this._timer.Tick += new System.EventHandler(this._timer_Tick);
			// 
			// _tbImageList
			// 
			this._tbImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_tbImageList.ImageStream")));
			this._tbImageList.TransparentColor = System.Drawing.Color.Transparent;
			this._tbImageList.Images.SetKeyName(0, "");
			this._tbImageList.Images.SetKeyName(1, "");
			this._tbImageList.Images.SetKeyName(2, "");
			// 
			// _timer2
			// 
			this._timer2.Interval = 30000;
			this._timer2.Tick += new System.EventHandler(this._timer2_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(478, 364);
			this.Controls.Add(this._toolStripContainer);
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this._mnu;
			this.Name = "MainForm";
			this.Text = " Dynamic IP Update Configuration";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this._toolStripContainer.BottomToolStripPanel.ResumeLayout(false);
			this._toolStripContainer.BottomToolStripPanel.PerformLayout();
			this._toolStripContainer.ContentPanel.ResumeLayout(false);
			this._toolStripContainer.TopToolStripPanel.ResumeLayout(false);
			this._toolStripContainer.TopToolStripPanel.PerformLayout();
			this._toolStripContainer.ResumeLayout(false);
			this._toolStripContainer.PerformLayout();
			this._status.ResumeLayout(false);
			this._status.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this._groupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._pbSvcStateRunning)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbSvcStateStopped)).EndInit();
			this._mnu.ResumeLayout(false);
			this._mnu.PerformLayout();
			this._tb.ResumeLayout(false);
			this._tb.PerformLayout();
			this.ResumeLayout(false);

		}

		#region License
		private void InitLicense()
		{
			// give the licence provider a chance to verify and pay attention to the exceptions
			bool bLicensed = false;
			// Sets where the license dialog starts if validation fails: a key request by default,
			// or a license check when an existing license proved expired or invalid.
			frmLicenseRequest.LicenseRequestState licenseState = frmLicenseRequest.LicenseRequestState.LicenseKeyRequest;

			try
			{
				_license = LicenseManager.Validate(typeof(MainForm), this);
				bLicensed = true;
			}
			catch(LicenseExpiredException ex)
			{
				ShowWarning("LicenseExpiredException:" + ex.Message);

				licenseState = frmLicenseRequest.LicenseRequestState.CheckLicenseRequest;
			}
			catch(LicenseInvalidException ex)
			{
				ShowError("LicenseInvalidException:" + ex.Message);

				licenseState = frmLicenseRequest.LicenseRequestState.CheckLicenseRequest;
			}
			catch(LicenseNotFoundException)
			{
			}
			catch(ApplicationException ex)
			{
				// Shown, but the dialog still starts at the key request, like the not-found case,
				// whose catch stays silent.
				ShowError("ApplicationException:" + ex.Message);
			}

			// if we're unlicensed, force
			if(!bLicensed)
			{			
				// get config from the application settings
				string productId = ConfigurationManager.AppSettings["License.ProductId"];
				string licenseFilename = ConfigurationManager.AppSettings["License.Filename"];
				
				// no license was found, run the license dialog				
				frmLicenseRequest dlg = new frmLicenseRequest(productId, licenseFilename);
				dlg.BeginAt = licenseState;
				dlg.SoftwareProductName = ConfigurationManager.AppSettings["License.SoftwareProductName"];
				dlg.PurchaseUrl = ConfigurationManager.AppSettings["License.PurchaseUrl"];
				dlg.LicenseServiceUrl = ConfigurationManager.AppSettings["License.LicenseServiceUrl"];

				// Only an OK result counts as licensed; _license is not assigned on this path.
				if(dlg.ShowDialog(this) == DialogResult.OK)
				{
					bLicensed = true;
				}

				dlg.Dispose();
				dlg = null;
			}

			// finally, if unlicensed (the user might have cancelled out of all that), warn the user
			if(!bLicensed)
			{
				// Cancelling leaves only this warning; construction continues and the form opens.
				ShowWarning(_messageResources.GetString("MSG_NO_VALID_LICENSE_FOUND"));
			}
		}

		#endregion
			
		/// <summary>
		/// Edit and Delete are the only commands that need a selected row.
		/// </summary>
		private void EnableEditAccountCommands(bool enable)
		{
			this._btnEdit.Enabled = enable;
			this._btnDelete.Enabled = enable;
		}

		private void LoadData()
		{
			string path = this.GetType().Assembly.Location;
			// Example: with the executable in dir and the setting data.xml, the path is
			// dir\data.xml. A missing setting leaves a path ending in a backslash, which FileInfo
			// reports as not existing, so the list starts empty.
			_configFilePath = Path.GetDirectoryName(path) + "\\" + ConfigurationManager.AppSettings["DynIPUpdateSvc.IPUpdateData"];
			_dynIPUpdateServiceName = ConfigurationManager.AppSettings["DynIPUpdateSvc.ServiceName"];

			// Passing true shows an error and disables the service button if the service cannot be
			// opened.
			CheckServiceState(true);
			_timer.Enabled = true; // Timer to monitor state change
			
			_ipUpdateData = new IPUpdateData();
			FileInfo fiTest = new FileInfo(_configFilePath);
			if(fiTest.Exists)
			{
				try
				{
					_ipUpdateData.ReadXml(_configFilePath);
					// Marks the loaded rows Unchanged so that HasChanges is false right after
					// loading and closing does not prompt to save.
					_ipUpdateData.AcceptChanges();
				}
				catch(Exception ex)
				{
					// The form still opens with whatever the data set holds.
					ShowError(ex.Message);
				}
			}			

			PopulateAccounts();
		}
		
		private void PopulateAccounts()
		{
			this._lvAccounts.Items.Clear();

			// Deleted rows stay in the table until AcceptChanges, and reading their fields would
			// throw, hence the skip.
			foreach(IPUpdateData.AccountRow row in _ipUpdateData.Account)
			{
				// Only show added or unchanged rows
				if(row.RowState != DataRowState.Deleted)
				{
					// Image 0 of the list's image list marks active accounts, image 1 inactive
					// ones.
					int imgIndex = 0;
				
					if(row.IsActive)
					{
						imgIndex = 0;
					}
					else
					{
						imgIndex = 1;
					}

					// Column order matches the headers: service, hostname, username.
					string[] itemStrings = new string[3];
					itemStrings[0] = row.DnsService;
					itemStrings[1] = row.Hostname;
					itemStrings[2] = row.Username;

					ListViewItem item = new ListViewItem(itemStrings, imgIndex);
					// The row itself is the tag, so edit and delete act on the data set without a
					// lookup.
					item.Tag = row;
					this._lvAccounts.Items.Add(item);
				}
			}
			
			// The rebuilt items start unselected, so this normally disables Edit and Delete until
			// the user picks a row again.
			if(this._lvAccounts.SelectedIndices.Count > 0)
			{
				if(this._lvAccounts.SelectedIndices[0] > -1)
				{
					EnableEditAccountCommands(true);
				}
				else
				{
					EnableEditAccountCommands(false);
				}
			}
			else
			{
				EnableEditAccountCommands(false);
			}
		}

		private void EditAccount()
		{
			// Reached from the Edit button, which is enabled only with a selection, and from a
			// double-click or Return in the list.
			frmEditAccount frm = new frmEditAccount();
			// The dialog edits the row in place when OK is pressed; the changes are then pending
			// in the data set until saved.
			frm.DyIPServiceAccount = (IPUpdateData.AccountRow)this._lvAccounts.SelectedItems[0].Tag;

			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				// Rebuilds the list to show the edited values and active state.
				PopulateAccounts();
			}

			frm.Dispose();
		}

		private void DeleteAccount()
		{
			if(this._lvAccounts.SelectedIndices.Count > 0)
			{
				if(this._lvAccounts.SelectedIndices[0] > -1)
				{
					// Asks for confirmation; only Yes deletes.
					DialogResult result = MessageBox.Show(
						this,
						_messageResources.GetString("MSG_DELETE_ACCOUNT"),
						_messageResources.GetString("MSG_DELETE_ACCOUNT_TITLE"),
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question);
		

					// Delete removes a newly added row outright and marks a loaded row Deleted, so
					// the next save leaves it out.
					if(result == DialogResult.Yes)
					{
						((IPUpdateData.AccountRow)this._lvAccounts.SelectedItems[0].Tag).Delete();
						PopulateAccounts();
					}
				}
			}
		}

		private void AddAccount()
		{
			// The new row is detached: the dialog fills it, and on cancel it is dropped without
			// touching the table.
			IPUpdateData.AccountRow row = _ipUpdateData.Account.NewAccountRow();

			frmEditAccount frm = new frmEditAccount();
			frm.DyIPServiceAccount = row;

			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					// Adding to the table can throw, for example on a constraint the table
					// enforces; the error is shown and the row stays out.
					_ipUpdateData.Account.AddAccountRow(row);
					PopulateAccounts();
				}
				catch(Exception ex)
				{
					ShowError(ex.Message);
				}
			}

			frm.Dispose();
		}

		/// <summary>
		/// Returns false only when the user cancels or the write fails, which callers use to abort
		/// closing or starting the service. With no changes it returns true without asking; No
		/// keeps changes in memory but still returns true.
		/// </summary>
		private bool SaveConfig()
		{
			bool bRetval = true;

			if(_ipUpdateData.HasChanges())
			{
				DialogResult result = MessageBox.Show(
					this,
					_messageResources.GetString("MSG_SAVE_CONFIG"),
					_messageResources.GetString("MSG_SAVE_CONFIG_TITLE"),
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question);

				switch(result)
				{
					case DialogResult.No:
						bRetval = true;
						break;
					case DialogResult.Cancel:
						bRetval = false;
						break;
					case DialogResult.Yes:
						// AcceptChanges runs only after WriteXml succeeds, so if the write throws,
						// the changes stay pending and a later close prompts to save again.
						try
						{
							_ipUpdateData.WriteXml(_configFilePath);
							_ipUpdateData.AcceptChanges();
							bRetval = true;
						}
						catch(Exception ex)
						{
							ShowError(ex.Message);
							bRetval = false;
						}
						break;
				}
			}

			return bRetval;
		}

		/// <summary>
		/// Saves without asking and without checking HasChanges, so the file is rewritten even when
		/// nothing changed.
		/// </summary>
		private void SaveConfigIntern()
		{
			// WriteXml leaves out rows marked Deleted; AcceptChanges then discards them from the
			// table, only once the file is written, so a failed save leaves the changes pending.
			try
			{
				_ipUpdateData.WriteXml(_configFilePath);
				_ipUpdateData.AcceptChanges();
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private void ShowHelpContents()
		{
			try
			{
				// Opens the help file next to the executable through its shell file association; a
				// missing file surfaces as an error box.
				string path = Path.GetDirectoryName(Application.ExecutablePath) + "\\DynIPUpdateHelp.chm";
				Process.Start(path);
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Returns true when the service could be queried. Any state other than Stopped, including
		/// pending and paused states, shows the running icon and a stop label. With throwex true a
		/// failure is reported and the button disabled. The timer passes false, so a failing tick
		/// changes nothing and the button keeps its last state.
		/// </summary>
		private bool CheckServiceState(bool throwex)
		{
			bool bRet = false;
			ServiceController service = null;
			try
			{
				service = new ServiceController(_dynIPUpdateServiceName, ".");
				_groupBox.Text = service.DisplayName;
				if(service.Status.Equals(ServiceControllerStatus.Stopped))
				{
					_pbSvcStateStopped.Visible = true;
					_pbSvcStateRunning.Visible = false;

					this._btnManageService.Text = _messageResources.GetString("BTN_START_SERVICE");
					this._btnManageService.Enabled = true;
				}
				else 
				{
					_pbSvcStateStopped.Visible = false;
					_pbSvcStateRunning.Visible = true;

					this._btnManageService.Text = _messageResources.GetString("BTN_STOP_SERVICE");
					this._btnManageService.Enabled = true;
				}
							
				// Forces an immediate repaint.
				_pbSvcStateStopped.Refresh();
				_pbSvcStateRunning.Refresh();
				_btnManageService.Refresh();

				bRet = true;
			}
			catch(Exception ex)
			{
				if(throwex)
				{
					this._btnManageService.Enabled = false;
					ShowError(ex.Message);
				}
			}
			finally
			{
				// Each check opens the service anew, so its handle is released every time.
				if(service != null)
				{
					service.Dispose();
				}
			}

			return bRet;
		}

		private void ManageService()
		{
			// Disabled to block repeat clicks; the next successful timer tick enables it again
			// with the new label.
			this._btnManageService.Enabled = false;

			ServiceController service = null;
			try
			{
				service = new ServiceController(_dynIPUpdateServiceName, ".");
				if(service.Status.Equals(ServiceControllerStatus.Stopped))
				{
					// Unsaved edits are offered for saving first. Cancel or a failed write skips
					// the start, and No starts the service with the file as it is on disk.
					if(SaveConfig())
					{
						// Starting the service will read the xml configuration file!
						service.Start();
					}
				}
				else
				{
					// Start and Stop return without waiting for the state change, which the
					// two-second timer picks up.
					service.Stop();
				}
			}
			catch(Exception ex)
			{
				// Start or Stop fails, for example, without the rights to control the service
				// or while it is pending; the next timer tick re-enables the button.
				ShowError(ex.Message);
			}
			finally
			{
				if(service != null)
				{
					service.Dispose();
				}
			}
		}

		/// <summary>
		/// Error and warning boxes differ only in icon; both are owned by this form and titled with
		/// the product name.
		/// </summary>
		private void ShowError(string msg)
		{
			System.Windows.Forms.MessageBox.Show(this, msg, Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}

		private void ShowWarning(string msg)
		{
			System.Windows.Forms.MessageBox.Show(this, msg, Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		}


		#region Event Handlers
		private void _btnDelete_Click(object sender, System.EventArgs e)
		{
			DeleteAccount();
		}

		private void _btnAdd_Click(object sender, System.EventArgs e)
		{
			AddAccount();
		}

		private void _btnEdit_Click(object sender, System.EventArgs e)
		{
			EditAccount();
		}

		private void _mnuFileExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void _mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			frmAbout frm = new frmAbout();
			frm.ShowDialog(this);
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Loading waits for the Load event, so the form exists before service checks and
			// message boxes run.
			LoadData();
		}

		private void _lvAccounts_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// MultiSelect is off, so index 0 is the whole selection.
			if(this._lvAccounts.SelectedIndices.Count > 0)
			{
				if(this._lvAccounts.SelectedIndices[0] > -1)
				{
					EnableEditAccountCommands(true);
				}
				else
				{
					EnableEditAccountCommands(false);
				}
			}
			else
			{
				EnableEditAccountCommands(false);
			}
		}

		private void _btnDebug_Click(object sender, System.EventArgs e)
		{
			IPServiceData data = new IPServiceData();		
			IPServiceData.ServiceRow service = data.Service.AddServiceRow("DynDNS", "DynDNS.org" , "http://www.dyndns.org", "http://members.dyndns.org/nic/update?system=dyndns&hostname=[hostname]&myip=[ip]&wildcard=ON&mx=&backmx=NO&offline=NO", true);
			data.ReturnCode.AddReturnCodeRow("DynDNS", 0, "good", "The update was successful, and the hostname is now updated.", service);
			data.ReturnCode.AddReturnCodeRow("DynDNS", 0, "nochg", "The update changed no settings, and is considered abusive.", service);
			data.ReturnCode.AddReturnCodeRow("DynDNS", 3, "badauth", "The username or password specified are incorrect.", service);
			data.ReturnCode.AddReturnCodeRow("DynDNS", 3, "nohost", "The hostname specified does not exist (or is not in the service specified in the system parameter).", service);

			IPServiceData.ServiceRow service1 = data.Service.AddServiceRow("DtDNS", "DtDNS.com" , "http://www.dtdns.com", "http://www.dtdns.com/api/autodns.cfm?id=[hostname]&pw=[password]&ip=[ip]" , false);
			data.ReturnCode.AddReturnCodeRow("DtDNS", 0, "now points to", "The update was successful, and the hostname is now updated.", service1);

			data.AcceptChanges();
			data.WriteXml("service.xml");


			MessageBox.Show(((int)EventLogEntryType.Error).ToString() +" "+ EventLogEntryType.Error + "\r\n" +
							((int)EventLogEntryType.FailureAudit).ToString() +" "+ EventLogEntryType.FailureAudit + "\r\n" +
							((int)EventLogEntryType.Information).ToString() +" "+ EventLogEntryType.Information + "\r\n" +
							((int)EventLogEntryType.SuccessAudit).ToString() +" "+ EventLogEntryType.SuccessAudit + "\r\n" +
							((int)EventLogEntryType.Warning).ToString() +" "+ EventLogEntryType.Warning + "\r\n");
		}

		private void _lvAccounts_DoubleClick(object sender, System.EventArgs e)
		{
			EditAccount();
		}

		private void _lvAccounts_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Return edits and Delete deletes the selected account; other keys are ignored.
			if(this._lvAccounts.SelectedIndices.Count > 0)
			{
				if(this._lvAccounts.SelectedIndices[0] > -1)
				{
					switch(e.KeyCode)
					{
						case Keys.Return: // Edit
							EditAccount();
							break;

						case Keys.Delete: // Delete
							DeleteAccount();
							break;
					}
				}
			}
		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close keeps the form open with its changes still pending.
			if(!SaveConfig())
			{
				e.Cancel = true;
			}
		}

		private void _btnManageService_Click(object sender, System.EventArgs e)
		{
			ManageService();
		}

		private void _timer_Tick(object sender, System.EventArgs e)
		{
			// Runs every 2000 ms once LoadData enables the timer, with errors suppressed.
			CheckServiceState(false);
		}

		private void _mnuFileSave_Click(object sender, System.EventArgs e)
		{
			SaveConfigIntern();
		}

		private void _toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch((string)e.Button.Tag)
			{
				case "Save":
					SaveConfigIntern();
					break;
				
				case "Add":
					AddAccount();
					break;
					
				case "Delete":
					DeleteAccount();
					break;
			}
		}

		private void _mnuHelpContents_Click(object sender, System.EventArgs e)
		{
			ShowHelpContents();
		}

		private void _mnuToolsShowIP_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A failure here or in a resource lookup shows an error and leaves the labels as
				// they were.
				string ip = NetworkUtil.GetIP();
				_lblIP1.Text = _messageResources.GetString("MSG_YOUR_IP");
				_lblIP2.Text = ip;
				_lblIP1.Visible = true;
				_lblIP2.Visible = true;
				
				// Switching off and on restarts the 30000 ms countdown, so the labels stay 30
				// seconds after the latest click.
				_timer2.Enabled = false;
				_timer2.Enabled = true;
			}
			catch(Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private void _timer2_Tick(object sender, System.EventArgs e)
		{
			_lblIP1.Visible = false;
			_lblIP2.Visible = false;
			// Disabling itself makes the timer fire once per display.
			_timer2.Enabled = false;
		}

		private void _mnuToolsShowStatus_Click(object sender, System.EventArgs e)
		{
			frmShowStatus frm = new frmShowStatus();
			frm.ShowDialog(this);
		}

		private void _mnuHelpLicense_Click(object sender, System.EventArgs e)
		{
			// get config from the application settings
			string productId = ConfigurationManager.AppSettings["License.ProductId"];
			string licenseFilename = ConfigurationManager.AppSettings["License.Filename"];

			// Show license dialog				
			frmLicenseRequest dlg = new frmLicenseRequest(productId, licenseFilename);
			// Unlike InitLicense, this dialog always starts at the license check.
			dlg.BeginAt = frmLicenseRequest.LicenseRequestState.CheckLicenseRequest;
			dlg.SoftwareProductName = ConfigurationManager.AppSettings["License.SoftwareProductName"];
			dlg.PurchaseUrl = ConfigurationManager.AppSettings["License.PurchaseUrl"];
			dlg.LicenseServiceUrl = ConfigurationManager.AppSettings["License.LicenseServiceUrl"];

			if(dlg.ShowDialog(this) == DialogResult.OK)
			{
				// Shown only after the dialog returns OK.
				MessageBox.Show(this, _messageResources.GetString("MSG_LICENSE_RESTART_SERVICE"), Application.ProductName,MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			dlg.Dispose();
			dlg = null;
		}

		private void _tbAdd_Click(object sender, System.EventArgs e)
		{
			AddAccount();
		}

		private void _tbSave_Click(object sender, System.EventArgs e)
		{
			SaveConfigIntern();
		}

		private void _tbHelp_Click(object sender, System.EventArgs e)
		{
			ShowHelpContents();
		}

		private void _mnuFileNew_Click(object sender, System.EventArgs e)
		{
			// New in the File menu adds an account, the same as the Add button and the toolbar's
			// add button.
			AddAccount();		
		}
		#endregion				

	}
}
