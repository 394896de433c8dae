/*
 * Drives the configuration tool's MainForm through its private controls by reflection, and answers
 * the modal dialogs it opens from a Windows Forms timer that ticks while the dialog's message loop
 * runs. Each test gets a fresh form, no account file and the design-time licence context; the
 * constructor sets these up and Dispose restores them. Field and Click reach controls by field
 * name, WithDialogs pairs dialogs with answers in the order they open, and the account helpers
 * build on both. Steps that need the licence server or the address page run inside a StandIn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DynIPUpdate.Common;
using DynIPUpdate.ConfigClient;
using Elberen.Licensing.RequestControls;
using Xunit;

namespace DynIPUpdate.Tests
{
	/// <summary>
	/// The configuration tool's jobs through MainForm and its dialogs, under the design-time
	/// licence context so that MainForm opens without the licence dialog
	/// </summary>
	public class ConfigClientTests : IDisposable
	{
		/// <summary>
		/// The form reads and writes this file beside the test assembly. Deleting it before and
		/// after each test keeps tests from seeing each other's accounts.
		/// </summary>
		private readonly string _accountFile = Path.Combine(StandIn.Folder, "DynIPUpdateData.xml");
		/// <summary>
		/// Holds the context in force before the test. Dispose restores it, and so does the one
		/// test that needs the real licence check.
		/// </summary>
		private readonly LicenseContext _context = LicenseManager.CurrentContext;
		private readonly List<Form> _dialogs = new List<Form>();
		private readonly MainForm _form;

		public ConfigClientTests()
		{
			File.Delete(_accountFile);
			// This is set before the form is built because MainForm's constructor runs the licence
			// check, as the no-licence test shows by getting its dialogs from a bare new
			// MainForm().
			LicenseManager.CurrentContext = new DesigntimeLicenseContext();
			_form = new MainForm();
			_form.Show();
		}

		public void Dispose()
		{
			// The form's timer, which checks the service state, is switched off before the form is
			// disposed.
			Field<Timer>(_form, "_timer").Enabled = false;
			_form.Dispose();
			LicenseManager.CurrentContext = _context;
			File.Delete(_accountFile);
		}

		internal static T Field<T>(object owner, string name)
		{
			// Reads a private instance field declared on the owner's own type. A misspelt name
			// makes GetField return null, and the GetValue call then throws
			// NullReferenceException.
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		internal static void Click(object owner, string button)
		{
			// Finds PerformClick by reflection, so one helper serves any component field that has
			// it, buttons and menu items alike.
			Field<Component>(owner, button).GetType().GetMethod("PerformClick").Invoke(Field<Component>(owner, button), null);
		}

		/// <summary>
		/// Runs the action; each modal dialog that opens meanwhile is collected and handed to the
		/// next answer, one more than the answers is cancelled and fails the test
		/// </summary>
		internal static List<Form> WithDialogs(Action action, params Action<Form>[] answers)
		{
			List<Form> dialogs = new List<Form>();
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			// A Windows Forms timer ticks on the UI thread's message loop, which ShowDialog keeps
			// pumping. Its handler therefore runs while action is blocked inside a modal dialog.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach(Form form in Application.OpenForms)
				{
					// Each tick takes at most one visible modal form not seen before. A dialog
					// opened by another dialog is therefore picked up on a later tick, 100 ms on.
					if(form.Modal && form.Visible && !dialogs.Contains(form))
					{
						// Once the queue is empty, a further dialog is cancelled so that action
						// can return; the count check below then fails.
						dialogs.Add(form);
						(queue.Count > 0 ? queue.Dequeue() : Answer(DialogResult.Cancel))(form);
						break;
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				// Disposing the timer stops it, so a dialog opened by a later step is not answered
				// from this call's queue.
				timer.Dispose();
			}
			// Fewer dialogs than answers fail as well: two answers with only one dialog gives
			// expected 2, actual 1.
			Assert.Equal(answers.Length, dialogs.Count);
			return dialogs;
		}

		internal static Action<Form> Answer(DialogResult result)
		{
			// Setting DialogResult on a modal form closes it, and ShowDialog returns that value.
			return form => form.DialogResult = result;
		}

		/// <summary>
		/// Builds the answer for the account dialog. It picks DynDNS, sets host and user, enters
		/// the fixed password that the duplicate test decrypts again, and presses OK.
		/// </summary>
		private static Action<Form> EnterAccount(string hostname, string username)
		{
			return form =>
			{
				Field<ComboBox>(form, "_cbDnsService").SelectedItem = "DynDNS";
				Field<TextBox>(form, "_txtHostname").Text = hostname;
				Field<TextBox>(form, "_txtUsername").Text = username;
				Field<TextBox>(form, "_txtPassword").Text = "secret";
				Click(form, "_btnOK");
			};
		}

		private ListView Accounts
		{
			get { return Field<ListView>(_form, "_lvAccounts"); }
		}

		private void AddAccount(string hostname, string username, params Action<Form>[] more)
		{
			List<Action<Form>> answers = new List<Action<Form>>(more);
			// The account dialog always opens first, so its answer goes to the front. The extra
			// answers serve the dialogs that follow it, such as an error box.
			answers.Insert(0, EnterAccount(hostname, username));
			WithDialogs(() => Click(_form, "_btnAdd"), answers.ToArray());
		}

		private void Select(int index)
		{
			Accounts.Items[index].Selected = true;
		}

		[Fact]
		public void StartWithoutLicenceShowsTheKeyStepThenTheWarning()
		{
			// Puts back the runtime context so the real licence check runs. The first dialog is
			// the licence request at the key step; cancelling it brings a second, non-licence
			// dialog, which is answered OK.
			LicenseManager.CurrentContext = _context;

			List<Form> dialogs = WithDialogs(() => new MainForm().Dispose(), Answer(DialogResult.Cancel), Answer(DialogResult.OK));

			Assert.Equal(frmLicenseRequest.LicenseRequestState.LicenseKeyRequest, ((frmLicenseRequest)dialogs[0]).BeginAt);
			Assert.IsNotType<frmLicenseRequest>(dialogs[1]);
		}

		[Fact]
		public void EnterLicenseCodeShowsTheLicenceServersRefusal()
		{
			string info = null;
			string message = null;

			using(new StandIn())
			{
				WithDialogs(() => Click(_form, "_mnuHelpLicense"), form =>
				{
					info = Field<Label>(form, "_lblInfo").Text;
					// The first Next leaves the info step for key entry; the second Next sends the
					// key.
					Click(form, "_btnNext");
					Field<TextBox>(form, "_txtLicenseKey").Text = "ABCD-1234";
					Click(form, "_btnNext");
					message = Field<Label>(form, "_lblMessage").Text;
					Click(form, "_btnCancel");
				});
			}

			Assert.Equal("No license is installed.", info);
			Assert.Contains("(403) Forbidden", message);
			// A refused key leaves no licence file behind.
			Assert.False(File.Exists(Path.Combine(StandIn.Folder, "DynIPUpdate.lic")));
		}

		[Fact]
		public void AddingTheSameAccountAgainShowsTheKeyError()
		{
			AddAccount("a.example.org", "user");
			AddAccount("b.example.org", "user");
			// The third add repeats the first hostname and user. The form shows an error box,
			// answered OK, and adds nothing, so two rows remain.
			AddAccount("a.example.org", "user", Answer(DialogResult.OK));

			Assert.Equal(2, Accounts.Items.Count);
			// The item's Tag carries the data row. The password is stored encrypted, and choosing
			// DynDNS filled in the URL template and the credentials flag.
			IPUpdateData.AccountRow row = (IPUpdateData.AccountRow)Accounts.Items[0].Tag;
			Assert.Equal("secret", new Cryptor().Decrypt(row.EncryptedPassword));
			Assert.StartsWith("http://127.0.0.1:8245/nic/update", row.UrlTemplate);
			Assert.True(row.UseNetworkCredentials);
		}

		[Fact]
		public void EditChangesTheAccountOnOKOnly()
		{
			AddAccount("a.example.org", "user");
			Select(0);

			// Cancel must leave column 1, the hostname, unchanged; the second edit, confirmed with
			// OK, replaces it.
			WithDialogs(() => Click(_form, "_btnEdit"), form => { Field<TextBox>(form, "_txtHostname").Text = "c.example.org"; Click(form, "_btnCancel"); });
			Assert.Equal("a.example.org", Accounts.Items[0].SubItems[1].Text);

			Select(0);
			WithDialogs(() => Click(_form, "_btnEdit"), form => { Field<TextBox>(form, "_txtHostname").Text = "c.example.org"; Click(form, "_btnOK"); });
			Assert.Equal("c.example.org", Accounts.Items[0].SubItems[1].Text);
		}

		[Fact]
		public void DeleteRemovesTheAccountWhenConfirmed()
		{
			AddAccount("a.example.org", "user");
			AddAccount("b.example.org", "user");
			Select(0);

			// No keeps both rows. Yes removes the selected first row, so only the second account
			// is left.
			WithDialogs(() => Click(_form, "_btnDelete"), Answer(DialogResult.No));
			Assert.Equal(2, Accounts.Items.Count);
			WithDialogs(() => Click(_form, "_btnDelete"), Answer(DialogResult.Yes));

			Assert.Single(Accounts.Items);
			Assert.Equal("b.example.org", Accounts.Items[0].SubItems[1].Text);
		}

		[Fact]
		public void SavedAccountsAreThereOnReopen()
		{
			AddAccount("a.example.org", "user");
			// A folder in the file's place makes the write fail: the error shows, the changes stay pending
			Directory.CreateDirectory(_accountFile);
			WithDialogs(() => Click(_form, "_mnuFileSave"), Answer(DialogResult.OK));
			Directory.Delete(_accountFile);
			// The failed save leaves the change unsaved, so Close asks again, and Cancel keeps the
			// form open. The save after that, with the folder gone, writes the file.
			WithDialogs(() => _form.Close(), Answer(DialogResult.Cancel));
			Click(_form, "_mnuFileSave");

			using(MainForm reopened = new MainForm())
			{
				reopened.Show();
				// The second form's timer is stopped at once, and the using block disposes the
				// form.
				Field<Timer>(reopened, "_timer").Enabled = false;
				Assert.Equal("a.example.org", Field<ListView>(reopened, "_lvAccounts").Items[0].SubItems[1].Text);
			}
		}

		[Fact]
		public void ClosingWithUnsavedChangesAsksToSave()
		{
			AddAccount("a.example.org", "user");

			// Cancel in the save question keeps the form open and writes nothing.
			WithDialogs(() => _form.Close(), Answer(DialogResult.Cancel));
			Assert.True(_form.Visible);
			Assert.False(File.Exists(_accountFile));

			Directory.CreateDirectory(_accountFile);
			// Yes tries to save onto the folder and the error box is answered OK. The form stays
			// open because the save failed.
			WithDialogs(() => _form.Close(), Answer(DialogResult.Yes), Answer(DialogResult.OK));
			Directory.Delete(_accountFile);
			Assert.True(_form.Visible);

			// With the path free, Yes saves and the form closes; the file then holds the one
			// account.
			WithDialogs(() => _form.Close(), Answer(DialogResult.Yes));
			Assert.False(_form.Visible);
			IPUpdateData saved = new IPUpdateData();
			saved.ReadXml(_accountFile);
			Assert.Single(saved.Account.Rows);
		}

		[Fact]
		public void ShowIPShowsTheAddressOrTheError()
		{
			using(new StandIn())
			{
				Click(_form, "_mnuToolsShowIP");
			}
			Assert.Equal("203.0.113.7", Field<Label>(_form, "_lblIP2").Text);

			Assert.Single(WithDialogs(() => Click(_form, "_mnuToolsShowIP"), Answer(DialogResult.OK)));
		}

		[Fact]
		public void ShowStatusListsTheStatusFile()
		{
			// Writes one status row to the file beside the programs. The dialog shows the hostname
			// in column 0, the address in column 1 and the last response in column 3.
			string statusFile = Path.Combine(StandIn.Folder, "DynIPUpdateStatus.xml");
			IPStatusData status = new IPStatusData();
			status.Status.AddStatusRow("a.example.org", "203.0.113.7", DateTime.Now, "good 203.0.113.7", "t", "user");
			status.WriteXml(statusFile);
			ListView list = null;

			WithDialogs(() => Click(_form, "_mnuToolsShowStatus"), form => { list = Field<ListView>(form, "_lvStatus"); form.Close(); });
			File.Delete(statusFile);

			Assert.Equal(new[] { "a.example.org", "203.0.113.7" }, new[] { list.Items[0].Text, list.Items[0].SubItems[1].Text });
			Assert.Equal("good 203.0.113.7", list.Items[0].SubItems[3].Text);
		}

		/// <summary>
		/// Checks the service state as the form's timer does, until the running icon shows as given
		/// </summary>
		private bool WaitForServiceState(bool running)
		{
			// The UI thread is busy in this loop, so the form's timer cannot tick.
			// CheckServiceState is therefore called by reflection after each 200 ms wait, for at
			// most 50 tries, about ten seconds.
			for(int i = 0; i < 50 && Field<PictureBox>(_form, "_pbSvcStateRunning").Visible != running; i++)
			{
				System.Threading.Thread.Sleep(200);
				_form.GetType().GetMethod("CheckServiceState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_form, new object[] { false });
			}
			return Field<PictureBox>(_form, "_pbSvcStateRunning").Visible == running;
		}

		[Fact]
		public void ServiceButtonStartsAndStopsTheService()
		{
			Button button = Field<Button>(_form, "_btnManageService");
			Assert.Equal("Start Service", button.Text);

			Click(_form, "_btnManageService");
			Assert.True(WaitForServiceState(true));
			Assert.Equal("Stop Service", button.Text);
			Assert.True(File.Exists(Path.Combine(StandIn.Folder, "DynIPUpdateSvc.lock")));

			Click(_form, "_btnManageService");
			Assert.True(WaitForServiceState(false));
			Assert.Equal("Start Service", button.Text);

			// Without mono-service on the path the start fails: the error shows and the tool stays
			string path = Environment.GetEnvironmentVariable("PATH");
			// With no mono-service on the path, starting the service fails; the form shows one
			// error box and stays open.
			Environment.SetEnvironmentVariable("PATH", "/nonexistent");
			try
			{
				WithDialogs(() => Click(_form, "_btnManageService"), Answer(DialogResult.OK));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void AboutShowsProductAndVersion()
		{
			string text = null;

			WithDialogs(() => Click(_form, "_mnuHelpAbout"), form => { text = Field<Label>(form, "_lblProduct").Text; form.Close(); });

			Assert.Equal("Dynamic IP Update\r\nVersion 1.0.0", text);
		}
	}
}
