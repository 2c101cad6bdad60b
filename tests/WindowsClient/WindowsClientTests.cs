/*
 * Tests drive the Windows client in two ways: as a separate process started through the server
 * fixture with command-line arguments, and in-process through its types, with private members
 * reached by reflection. xUnit builds a new instance for each test, so the constructor signs in
 * the default account before every test; tests that need another account or no session change that
 * themselves. Process tests find the draft id in the compose URL the client opened, then load the
 * draft through Drafts with its serializer and package. Tray tests call private event handlers and
 * read the private notify icon's menu, and helpers capture opened URLs and shown dialog texts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PritaTo.Client.API;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Enums;
using PritaTo.Tests.Support;
using PritaTo.Windows.Client;
using Xunit;
using DataMessage = PritaTo.Client.Common.DataContracts.Message;

namespace PritaTo.Tests.WindowsClient
{
    /// <summary>
    /// The xUnit collection attribute gives every class in the "Server" collection the same fixture
    /// instance and keeps those classes from running in parallel with one another.
    /// </summary>
    [Collection("Server")]
    public class WindowsClientTests
    {
        private readonly StandInServer _server;

        public WindowsClientTests(StandInServer server)
        {
            _server = server;
            _server.SignIn("alice@example.org", "alice-secret");
        }

        [Fact]
        public void MailtoLinkBecomesEncryptedDraftWithEveryHeader()
        {
            var opened = _server.RunWindowsClient("mailto:bob@example.org,carol@example.org?cc=dave%40example.org&bcc=eve@example.org&subject=Hi%20there&body=Hello%20Bob");

            SecureMessageSerializer serializer;
            MemoryStream package;
            // The serializer and package are needed only when attachment bytes are read back, so
            // this test discards them.
            var draft = Drafts.Read(Drafts.IdFromComposeUrl(opened), out serializer, out package);

            // The expected array also fixes the order: To recipients first in URL order, then Cc,
            // then Bcc.
            Assert.Equal(new[] { "To bob@example.org", "To carol@example.org", "Cc dave@example.org", "Bcc eve@example.org" },
                draft.Recipients.Select(r => r.RecipientType + " " + r.EmailAddress).ToArray());
            Assert.Equal("Hi there", draft.Subject);
            Assert.Contains("Hello Bob", draft.Body);

            // Encoded separators stay inside their value, and a '+' in an address is not a space.
            draft = ReadDraft(_server.RunWindowsClient("mailto:bob+news@example.org?subject=Q%26A%2C%20part%201"));
            // Assert.Single fails unless there is exactly one recipient, and it returns that
            // recipient, so a '+' read as a space would show up in the address.
            Assert.Equal("bob+news@example.org", Assert.Single(draft.Recipients).EmailAddress);
            Assert.Equal("Q&A, part 1", draft.Subject);
        }

        [Fact]
        public void BareMailtoKeepsTheRecipientPassedAsNextArgument()
        {
            // The address comes as a separate process argument after a bare "mailto:"; the second
            // run checks that no recipient is added when none is given.
            var draft = ReadDraft(_server.RunWindowsClient("mailto:", "bob@example.org"));

            Assert.Equal("bob@example.org", Assert.Single(draft.Recipients).EmailAddress);
            Assert.Empty(ReadDraft(_server.RunWindowsClient("mailto:")).Recipients);
        }

        [Fact]
        public void PrinterAttachesTheFileToTheDraft()
        {
            // The name is fixed, so each run overwrites the same temp file.
            var file = Path.Combine(Path.GetTempPath(), "statement.pdf");
            File.WriteAllText(file, "%PDF-1.4 statement");

            SecureMessageSerializer serializer;
            MemoryStream package;
            var draft = Drafts.Read(Drafts.IdFromComposeUrl(_server.RunWindowsClient("-printer", file)), out serializer, out package);

            Assert.Equal("statement.pdf", Assert.Single(draft.Attachments).Name);
            Assert.Equal(AttachmentTransferMethod.Embedded, draft.Attachments[0].TransferMethod);
            // Index 0 selects the single attachment, and the check compares its bytes with the
            // file on disk.
            Assert.Equal(File.ReadAllBytes(file), Drafts.Attachment(serializer, package, 0));
        }

        [Fact]
        public void PrinterSendsAFileAboveThePolicyThresholdToRemoteStorage()
        {
            var file = Path.Combine(Path.GetTempPath(), "large.pdf");
            // 6 * 1024 * 1024 = 6,291,456 bytes cycling through 0..250; the test relies on this
            // size being above the policy threshold, so Remote is expected.
            var content = Enumerable.Range(0, 6 * 1024 * 1024).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(file, content);

            SecureMessageSerializer serializer;
            MemoryStream package;
            var draft = Drafts.Read(Drafts.IdFromComposeUrl(_server.RunWindowsClient("-printer", file)), out serializer, out package);

            Assert.Equal(AttachmentTransferMethod.Remote, Assert.Single(draft.Attachments).TransferMethod);
            Assert.Equal(content, Drafts.Attachment(serializer, package, 0));
        }

        [Fact]
        public void MailtoShowsTheLicenceRefusalAndSavesNoDraft()
        {
            // Switching the session to this account is what makes the licence refusal appear
            // below.
            _server.SignIn("frank@example.org", "frank-secret");
            // MailToHandler is looked up by name, and GetMethod without binding flags finds only a
            // public method; Compose is invoked as static with a null target.
            var compose = typeof(TrayContext).Assembly.GetType("PritaTo.Windows.Client.MailToHandler").GetMethod("Compose");
            string shown = null;

            // The dialog is closed automatically and its text stored in shown; an empty URL list
            // means no compose page was opened and so no draft was saved.
            var opened = BrowserLog.Capture(() => shown = Dialogs.CloseNext(() => compose.Invoke(null, new object[] { "mailto:bob@example.org?subject=Hi" })), 0);

            Assert.Equal("Your trial has ended.", shown);
            Assert.Empty(opened);
        }

        [Fact]
        public void ExitAllEndsEveryRunningCopy()
        {
            // The tray copy runs without arguments, and the five-second wait gives it time to
            // start before the check that it is still alive.
            var tray = Process.Start(StandInServer.WindowsClientStart());
            Thread.Sleep(5000);
            Assert.False(tray.HasExited);

            _server.RunWindowsClient("-exitAll");

            // WaitForExit returns false if the tray copy is still running after 10 seconds.
            Assert.True(tray.WaitForExit(10000));
        }

        [Fact]
        public void FirstRunMakesTheClientTheDefaultMailApp()
        {
            // Passing false means no exception if the key is already absent; clearing it ensures
            // the default-client setting comes from this run.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Clients\Mail", false);
            // As the installer leaves it.
            RegistryHelper.SetValue(RegistryHive.CurrentUser, PritaToSettings.KeyName, "SetAsDefaultOnFirstRun", "True");
            // These two values reproduce an installed but never-started client, so the -exitAll
            // launch is expected to do its first-run work and clear the flag.
            PritaToState.CurrentUser.IsWinClientFirstRun = true;

            _server.RunWindowsClient("-exitAll");

            Assert.True(PritaToSettings.CurrentUser.IsSetAsDefaultMapiProvider);
            Assert.False(PritaToState.CurrentUser.IsWinClientFirstRun);
        }

        [Fact]
        public void LoginLeavesTheSessionForTheNextProcess()
        {
            // With the local session cleared, a signed-in state afterwards can only come from the
            // Login process.
            Account.ClearSession();

            _server.RunWindowsClient("Login", "dave@sso.example");

            Assert.True(Account.Current.IsSignedIn);
            Assert.Equal("dave@sso.example", Account.Current.EmailAddress);
        }

        [Fact]
        public void DraftMessageSavesWhatItsComCallerGave()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "notes");
            var draft = new DraftMessage();
            // The numbers 1, 2 and 3 are expected to map to To, Cc and Bcc, as the assertion on
            // the saved draft checks.
            draft.AddRecipient("bob@example.org", 1);
            draft.AddRecipient("carol@example.org", 2);
            draft.AddRecipient("dave@example.org", 3);
            draft.SetSubject("From the API");
            draft.SetBody("Body text");
            draft.AddAttachment(file);
            draft.SetAgentName("Tests");

            var log = BrowserLog.Capture(() => Assert.True(draft.ShowCompose()));

            var saved = ReadDraft(log);
            Assert.Equal(new[] { RecipientType.To, RecipientType.Cc, RecipientType.Bcc }, saved.Recipients.Select(r => r.RecipientType).ToArray());
            Assert.Equal("From the API", saved.Subject);
            Assert.Single(saved.Attachments);
        }

        [Fact]
        public void ComBootstrapperResolvesApiAssembliesFromItsFolder()
        {
            // The assembly is loaded by its full display name, and the check is that it resolves
            // to the same file as the loaded assembly defining Account.
            Assert.True(new ComBootstrapper().IsInitialized());

            var resolved = Assembly.Load("PritaTo.Client.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0123456789abcdef");

            Assert.Equal(typeof(Account).Assembly.Location, resolved.Location);
        }

        [Fact]
        public void TrayMenuFollowsSignInAndSignOutClearsTheSession()
        {
            var tray = new TrayContext();
            Assert.Contains("Sign Out alice@example.org", MenuTexts(tray));
            Assert.Contains("Compose Secure Message", MenuTexts(tray));

            // Called while signed in, the handler signs out; "-" entries in the expected menu are
            // separators.
            Invoke(tray, "SignInOrOut");

            Assert.False(Account.Current.IsSignedIn);
            Assert.Equal(new[] { "Sign In", "-", "Advanced Options", "Contact Support", "-", "Version Information", "About PritaTo", "Exit" }, MenuTexts(tray));
            // Hiding the icon stops this test's tray icon from staying after the test.
            tray.HideMyIcon();
        }

        [Fact]
        public void TrayWebItemsOpenTheServerPages()
        {
            var tray = new TrayContext();

            var opened = BrowserLog.Capture(() =>
            {
                Invoke(tray, "ComposeNewMessage");
                Invoke(tray, "ViewInbox");
                Invoke(tray, "ViewSent");
                Invoke(tray, "ShowProfile");
                Invoke(tray, "About");
            }, 5);

            // URLs under /web/ are reduced to their path and others to host plus "/"; sorting
            // makes the check independent of opening order, with one entry per handler.
            Assert.Equal(new[] { "/web/ComposeDraft", "/web/EditProfile", "/web/Inbox", "/web/Sent", "www.secure-mail.example/" },
                opened.Select(u => u.Contains("/web/") ? new Uri(u).AbsolutePath : new Uri(u).Host + "/").OrderBy(u => u).ToArray());
            tray.HideMyIcon();
        }

        [Fact]
        public void ContactSupportDraftsToSupport()
        {
            var tray = new TrayContext();

            var draft = ReadDraft(BrowserLog.Capture(() => Invoke(tray, "ContactSupport")));

            Assert.Equal("support@vendor.example", Assert.Single(draft.Recipients).EmailAddress);
            tray.HideMyIcon();
        }

        [Fact]
        public void VersionInformationShowsTheProgramVersion()
        {
            var tray = new TrayContext();

            var shown = Dialogs.CloseNext(() => Invoke(tray, "VersionInfo"));

            // The text must match exactly, including the single "\n" before the version.
            Assert.Equal("PritaTo Client version:\n" + Application.ProductVersion, shown);
            tray.HideMyIcon();
        }

        [Fact]
        public void ExitEndsTheTrayLoop()
        {
            var tray = new TrayContext();
            var exited = false;
            EventHandler onExit = (sender, e) => exited = true;
            Application.ApplicationExit += onExit;
            var timer = new System.Windows.Forms.Timer { Interval = 500 };
            // The first timer fires shortly after the message loop starts and calls ExitNow, the
            // handler under test.
            timer.Tick += (sender, e) => { timer.Stop(); Invoke(tray, "ExitNow"); };
            var safety = new System.Windows.Forms.Timer { Interval = 20000 };
            // The safety timer ends the loop after 20 seconds so a broken ExitNow fails the test
            // instead of hanging it.
            safety.Tick += (sender, e) => { safety.Stop(); tray.ExitThread(); };
            timer.Start();
            safety.Start();

            // Application.Run blocks until the tray context's thread ends.
            Application.Run(tray);

            safety.Dispose();
            // ApplicationExit is a static event, so the handler is removed to keep it from firing
            // in later tests.
            Application.ApplicationExit -= onExit;
            Assert.True(exited);
        }

        private static DataMessage ReadDraft(string[] opened)
        {
            SecureMessageSerializer serializer;
            MemoryStream package;
            return Drafts.Read(Drafts.IdFromComposeUrl(opened), out serializer, out package);
        }

        private static void Invoke(TrayContext tray, string handler)
        {
            // Handlers take the EventHandler shape, so they get a null sender and EventArgs.Empty;
            // only non-public instance methods are searched.
            typeof(TrayContext).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { null, EventArgs.Empty });
        }

        private static string[] MenuTexts(TrayContext tray)
        {
            // The menu is read from the private _notifyIcon field, so renaming that field breaks
            // these helpers.
            var icon = (NotifyIcon)typeof(TrayContext).GetField("_notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
            return icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
        }
    }
}
