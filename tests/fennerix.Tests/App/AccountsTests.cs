using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using WinForms = System.Windows.Forms;

namespace fennerix.Tests.App
{
    /// <summary>
    /// Accounts of every type: added through the account list's edit controls, opened against the
    /// stand-ins (moto for S3, the API stand-in for Brivelia's log-in), edited, saved and loaded.
    /// </summary>
    [Collection("App")]
    public class AccountsTests
    {
        static readonly string S3Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("FENNERIX_S3_PORT") ?? "80");

        [Fact]
        public void S3CompatibleV4AccountIsAddedAndOpens()
        {
            Run(() => {
                // The bucket is created before the account, so listing proves the account really
                // talks to the server. The random name keeps tests that share the server from
                // clashing.
                var bucket = CreateBucket();
                var account = AddThroughList(new AmazonS3CompatibleAccountCreator(), control => {
                    SetText(control, "endPointTextBox", S3Url);
                    SetText(control, "idTextBox", "AKIACOMPATIBLEV4");
                    SetText(control, "passwordTextBox", "compatible-v4-secret");
                    Find<WinForms.RadioButton>(control, "signatureV4RadioButton").Checked = true;
                });
                // The V4 radio button must end up as SignatureVersion 4.
                Assert.Equal(4, ((AmazonS3CompatibleAccount)account).SignatureVersion);
                Assert.Contains(bucket, OpenAndListBuckets(account));
            });
        }

        [Fact]
        public void S3CompatibleV2AccountIsAddedAndOpensAfterAnEndPointWithoutScheme()
        {
            Run(() => {
                var bucket = CreateBucket();
                var account = AddThroughList(new AmazonS3CompatibleAccountCreator(), control => {
                    SetText(control, "endPointTextBox", "127.0.0.1");
                    SetText(control, "idTextBox", "AKIACOMPATIBLEV2");
                    SetText(control, "passwordTextBox", "compatible-v2-secret");
                    Find<WinForms.RadioButton>(control, "signatureV2RadioButton").Checked = true;
                    // An end point without a scheme is refused: nothing is added and the form stays.
                    var count = Application.Instance.Accounts().Length;
                    Click(control, "saveButton");
                    Assert.Equal(count, Application.Instance.Accounts().Length);
                    Assert.True(control.Visible);
                    // Closes the message boxes the refused save left open before the form is
                    // filled again and saved by AddThroughList.
                    foreach (var alert in WinForms.Application.OpenForms.OfType<MessageBoxForm>().ToArray()) {
                        alert.Close();
                    }
                    // With an http scheme, the save that AddThroughList performs after this
                    // callback is accepted.
                    SetText(control, "endPointTextBox", S3Url);
                });
                Assert.Equal(2, ((AmazonS3CompatibleAccount)account).SignatureVersion);
                Assert.Contains(bucket, OpenAndListBuckets(account));
            });
        }

        [Fact]
        public void AmazonS3AccountIsAddedAndOpensOverHttp()
        {
            Run(() => {
                // The account reaches the stand-in only through the host names the stubs script maps.
                Assert.All(Dns.GetHostAddresses("s3.amazonaws.com"), address => Assert.True(IPAddress.IsLoopback(address), "s3.amazonaws.com must point at this machine"));
                var bucket = CreateBucket();
                var account = AddThroughList(new AmazonS3AccountCreator(), control => {
                    // Picks the first end point in the list. The http radio button must give
                    // IsSecure false, which is checked below.
                    Find<WinForms.ComboBox>(control, "endPointComboBox").SelectedIndex = 0;
                    Find<WinForms.RadioButton>(control, "httpRadioButton").Checked = true;
                    SetText(control, "idTextBox", "AKIAAMAZONS3");
                    SetText(control, "passwordTextBox", "amazon-s3-secret");
                });
                Assert.False(((AmazonS3Account)account).IsSecure);
                Assert.Contains(bucket, OpenAndListBuckets(account));
            });
        }

        [Fact]
        public void ZalralinAccountIsAddedAndOpensAtTheConfiguredEndPoint()
        {
            Run(() => {
                // The Zalralin form has no end point field, so where the account connects comes
                // from this variable, which must point at this machine.
                Assert.StartsWith("http://127.0.0.1:", Environment.GetEnvironmentVariable("FENNERIX_ZALRALIN_ENDPOINT"));
                var bucket = CreateBucket();
                var account = AddThroughList(new ZalralinAccountCreator(), control => {
                    SetText(control, "idTextBox", "AKIAZALRALIN");
                    SetText(control, "passwordTextBox", "zalralin-secret");
                });
                Assert.Contains(bucket, OpenAndListBuckets(account));
            });
        }

        [Fact]
        public void BriveliaAccountLogsInAndOpens()
        {
            Run(() => {
                Assert.StartsWith("http://127.0.0.1:", Environment.GetEnvironmentVariable("FENNERIX_API_URL"));
                var bucket = CreateBucket();
                var user = TestUser();
                var account = new BriveliaAccount(Guid.NewGuid().ToString());
                account.UserID = user.Key;
                account.EncodedPassword = EncodeDecodePassword.Encode(user.Value);
                Application.Instance.Add(account);
                Assert.Contains(bucket, OpenAndListBuckets(account));
            });
        }

        [Fact]
        public void BriveliaLogInWithAWrongPasswordReportsLoginFailed()
        {
            Run(() => {
                Assert.StartsWith("http://127.0.0.1:", Environment.GetEnvironmentVariable("FENNERIX_API_URL"));
                var account = new BriveliaAccount(Guid.NewGuid().ToString());
                account.UserID = TestUser().Key;
                account.EncodedPassword = EncodeDecodePassword.Encode("not-the-password");
                StorageError error = null;
                var done = false;
                // WaitFor keeps pumping messages while it waits, so a callback that comes through
                // the UI message loop still runs.
                account.Open(false, (item, storageError) => {
                    Assert.Null(item);
                    error = storageError;
                    done = true;
                });
                WaitFor(() => done);
                Assert.Equal(StorageErrorNS.Code.LoginFailed, error.Code);
            });
        }

        /// <summary>
        /// A pass code set in the new account's form guards editing and opening; editing without
        /// touching it keeps it, and a wrong one keeps the account closed.
        /// </summary>
        [Fact]
        public void PassCodeIsKeptOnEditAndAWrongOneKeepsTheAccountClosed()
        {
            Run(() => {
                var account = AddThroughList(new AmazonS3CompatibleAccountCreator(), control => {
                    SetText(control, "endPointTextBox", S3Url);
                    SetText(control, "idTextBox", "AKIAPASSCODE");
                    SetText(control, "passwordTextBox", "pass-code-secret");
                    Click(control, "passcodeButton");
                    var passCodeEditForm = OpenForm<PassCodeEditForm>();
                    SetText(passCodeEditForm, "passCodeTextBox", "1234");
                    // A re-entered code that differs must not be accepted: OK leaves the pass code
                    // form open.
                    SetText(passCodeEditForm, "reenterTextBox", "1235");
                    Click(passCodeEditForm, "okButton");
                    Assert.True(passCodeEditForm.Visible);
                    SetText(passCodeEditForm, "reenterTextBox", "1234");
                    Click(passCodeEditForm, "okButton");
                    // Lets the accepted form finish closing before its visibility is checked.
                    Pump();
                    Assert.False(passCodeEditForm.Visible);
                });
                // MatchesPassCode compares a plain code with the stored one for this account.
                Assert.True(AccountPassCode.MatchesPassCode("1234", account.PassCode, account));

                // Editing asks for the pass code first; the saved edit keeps it.
                var list = new AccountListForm(false);
                list.Show();
                list.Edit(account);
                var input = OpenForm<PassCodeInputForm>();
                // A wrong code keeps the input form up and must not open the edit form.
                SetText(input, "passCodeTextBox", "0000");
                Click(input, "okButton");
                Assert.True(input.Visible);
                Assert.Empty(WinForms.Application.OpenForms.OfType<AccountEditForm>());
                SetText(input, "passCodeTextBox", "1234");
                Click(input, "okButton");
                var control = OpenForm<AccountEditForm>().Controls.OfType<AccountEditControl>().Single();
                SetText(control, "nameTextBox", "renamed");
                Click(control, "saveButton");
                // Re-read by ID, so the checks see what the application holds after the save
                // rather than the earlier reference.
                account = Application.Instance.Accounts().Single(item => item.ID == account.ID);
                Assert.Equal("renamed", account.Description);
                Assert.True(AccountPassCode.MatchesPassCode("1234", account.PassCode, account));

                // Opening with a wrong pass code leaves the account unconnected; cancelling ends it.
                bool? opened = null;
                // opened stays null until the callback runs, so it tells "not finished yet" apart
                // from success or failure.
                Application.Instance.Open(account, null, false, result => opened = result);
                input = OpenForm<PassCodeInputForm>();
                SetText(input, "passCodeTextBox", "0000");
                Click(input, "okButton");
                Pump();
                Assert.True(input.Visible);
                // While the input form still waits after a wrong code, the account must not be
                // connected.
                Assert.NotEqual(AccountState.Connected, Application.Instance.AccountState(account));
                Click(input, "cancelButton");
                WaitFor(() => opened.HasValue);
                Assert.False(opened.Value);
                Assert.Equal(AccountState.Disconnected, Application.Instance.AccountState(account));
            });
        }

        [Fact]
        public void SavedAccountsOfEveryTypeLoadBackAndARemovedOneStaysGone()
        {
            // Calls ProgramRun directly instead of Run, because the application object is needed
            // to reach the main window's private fields.
            ProgramRun.Run(application => {
                // Each type is given non-default fields, such as signature 2, an initial path, a
                // pass code, plain http and AutoLogin off, so the round trip through the saved
                // settings covers them.
                var compatible = new AmazonS3CompatibleAccount(Guid.NewGuid().ToString()) { EndPoint = S3Url, SignatureVersion = 2, AccessKey = "AKIALOADCOMPATIBLE", EncodedSecretAccessKey = EncodeDecodePassword.Encode("s1"), AccountName = "compatible", InitialPath = "/b" };
                compatible.EncodedPassCode = AccountPassCode.EncodedPassCode("9876", compatible);
                var amazon = new AmazonS3Account(Guid.NewGuid().ToString()) { EndPoint = "s3-eu-west-1.amazonaws.com", IsSecure = false, AccessKeyID = "AKIALOADAMAZON", EncodedSecretAccessKey = EncodeDecodePassword.Encode("s2") };
                var zalralin = new ZalralinAccount(Guid.NewGuid().ToString()) { AccessKey = "AKIALOADZALRALIN", EncodedSecretAccessKey = EncodeDecodePassword.Encode("s3"), AccountName = "zalralin" };
                var brivelia = new BriveliaAccount(Guid.NewGuid().ToString()) { UserID = "loaded", EncodedPassword = EncodeDecodePassword.Encode("s4"), AutoLogin = false };
                // This account is saved and then removed while an account list window is open, to
                // check both lists and what gets reloaded.
                var removed = new ZalralinAccount(Guid.NewGuid().ToString()) { AccessKey = "AKIAREMOVED" };
                var accounts = new Account[] { compatible, amazon, zalralin, brivelia };
                foreach (var account in accounts.Concat(new[] { removed })) {
                    Application.Instance.Add(account);
                }
                var applicationForm = ProgramRun.Field<ApplicationForm>(application, "m_applicationForm");
                // Calls the main window's private click handler by reflection, opening the account
                // list the way its edit button does.
                typeof(ApplicationForm).GetMethod("editAccountButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(applicationForm, new object[] { null, EventArgs.Empty });
                var editListForm = ProgramRun.WaitForForm<AccountListForm>();
                Application.Instance.Remove(removed);
                // The main window's list and the open account list window follow at once, so
                // neither paints a row that is gone.
                Assert.Equal(accounts.Length, ProgramRun.Field<AccountListView>(applicationForm, "m_accountListView").VirtualListSize);
                Assert.Equal(accounts.Length, ProgramRun.Field<AccountListView>(editListForm, "m_accountListView").VirtualListSize);

                // A new Application reads the accounts back. Assert.Equal on the two ID sequences
                // checks both the order and that the removed account is gone.
                var loaded = new Application().Accounts();
                Assert.Equal(accounts.Select(item => item.ID), loaded.Select(item => item.ID));
                foreach (var account in accounts) {
                    var load = loaded.Single(item => item.ID == account.ID);
                    Assert.IsType(account.GetType(), load);
                    // Comparing ToConfig output checks that every saved field survives the reload,
                    // not just the ID.
                    Assert.Equal(account.ToConfig(), load.ToConfig());
                }
                // loaded[0] is the compatible account, because the order was checked above.
                Assert.True(AccountPassCode.MatchesPassCode("9876", loaded[0].PassCode, loaded[0]));
            });
        }

        // --- helpers ---

        /// <summary>
        /// Runs the body in one start of the program (see ProgramRun), with a settings folder of
        /// its own.
        /// </summary>
        static void Run(Action body)
        {
            // The application argument is dropped; these tests go through Application.Instance.
            ProgramRun.Run(application => body());
        }

        static void Pump()
        {
            // Ten rounds of DoEvents, each with a 10 ms sleep, take at least 100 ms. This lets
            // queued messages such as a form showing or closing be handled.
            for (var i = 0; i < 10; i++) {
                WinForms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static void WaitFor(Func<bool> done)
        {
            // After 60 seconds without done() becoming true, the assertion fails with "timed out".
            var end = DateTime.Now.AddSeconds(60);
            while (!done()) {
                Assert.True(DateTime.Now < end, "timed out");
                WinForms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Opens the new-account list, the creator's edit form in it, fills the form and saves.
        /// </summary>
        static Account AddThroughList(AccountCreator creator, Action<AccountEditControl> fill)
        {
            // IDs are taken before saving, so the new account is the single one missing from this
            // list. Single throws if the save added no account or more than one.
            var before = Application.Instance.Accounts().Select(item => item.ID).ToList();
            var list = new AccountListForm(true);
            list.Show();
            list.CreateAccount(creator);
            var editForm = OpenForm<AccountEditForm>();
            var control = editForm.Controls.OfType<AccountEditControl>().Single();
            fill(control);
            Click(control, "saveButton");
            Pump();
            // A valid save must hide the edit form.
            Assert.False(editForm.Visible);
            return Application.Instance.Accounts().Single(item => !before.Contains(item.ID));
        }

        static string[] OpenAndListBuckets(Account account)
        {
            bool? opened = null;
            Application.Instance.Open(account, null, false, result => opened = result);
            WaitFor(() => opened.HasValue);
            Assert.True(opened.Value);
            Assert.Equal(AccountState.Connected, Application.Instance.AccountState(account));
            // The names of the root item's children are what the assertions compare with the
            // created bucket name.
            return Application.Instance.RootStorageItem(account).Children.Select(item => item.Name).ToArray();
        }

        static string CreateBucket()
        {
            // 20 hexadecimal characters of a GUID give a 29-character lowercase name made only of
            // letters, digits and one hyphen.
            var name = "accounts-" + Guid.NewGuid().ToString("N").Substring(0, 20);
            using (var client = new WebClient()) {
                client.UploadString(S3Url + "/" + name, "PUT", "");
            }
            return name;
        }

        /// <summary>
        /// The first user of the API stand-in's user table: its user ID and password.
        /// </summary>
        static KeyValuePair<string, string> TestUser()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders from the test binaries until one contains
            // stubs/api/users.json. If none does, Parent becomes null and the loop throws.
            while (!File.Exists(System.IO.Path.Combine(directory.FullName, "stubs", "api", "users.json"))) {
                directory = directory.Parent;
            }
            var text = File.ReadAllText(System.IO.Path.Combine(directory.FullName, "stubs", "api", "users.json"));
            // Each pattern takes its first match in the file text. The pair belongs together only
            // when the first "password" key in the file is the first user's.
            var userID = Regex.Match(text, "\"user_id\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;
            var password = Regex.Match(text, "\"password\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;
            return new KeyValuePair<string, string>(userID, password);
        }

        static T OpenForm<T>() where T : WinForms.Form
        {
            Pump();
            // Picks the most recently opened visible form of the type. Last throws when none is
            // visible.
            return WinForms.Application.OpenForms.OfType<T>().Last(form => form.Visible);
        }

        static T Find<T>(WinForms.Control parent, string name) where T : WinForms.Control
        {
            // Searches all nested controls, and Single requires exactly one control with that
            // name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        static void SetText(WinForms.Control parent, string name, string text)
        {
            Find<WinForms.TextBox>(parent, name).Text = text;
        }

        static void Click(WinForms.Control parent, string name)
        {
            var button = Find<WinForms.Button>(parent, name);
            // PerformClick raises no click on a disabled button, so this assertion turns a silent
            // no-op into a failure.
            Assert.True(button.Enabled, name + " is enabled");
            button.PerformClick();
        }
    }
}
