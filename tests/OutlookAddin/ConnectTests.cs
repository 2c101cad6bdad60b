/*
 * These tests run the OutlookHost program under mono as a child process. The host receives a
 * command script as arguments, and the tests check the lines it prints, which start with the
 * command they report on. RunHost, shared with the other host tests, quotes each argument, waits
 * up to two minutes and returns the output split into lines. The first test needs no server; it
 * checks ribbon callbacks, the event sinks the add-in attaches and releases, the message class
 * given on delivery and the read form region. The second, in the Server collection, scripts
 * sign-in, the Options dialog and sign-out, and restores the user settings it changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PritaTo.Client.Common;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.OutlookAddin
{
    /// <summary>
    /// The add-in loaded, used and unloaded by the example Outlook host (stubs/OutlookHost).
    /// </summary>
    public class ConnectTests
    {
        [Fact]
        public void HostLoadsConnectWrapsItsWindowsAndUnloadsIt()
        {
            // The script is a flat list in which each command word is followed by its values, such
            // as recipient, subject and body after compose and header lines after deliver.
            var lines = RunHost("compose", "bob@example.org", "Hello", "Hi Bob",
                "click", "chkDisableMessageProtection",
                "deliver", "carol@example.org", "Secure", "Content-Class:urn:content-class:custom.PritaTo", "X-PritaTo-PickupID:<ABC123@x>",
                "open", "1", "quit");

            // Each of the four ribbon IDs must report that every one of its callbacks was found on
            // the add-in.
            foreach (var ribbonId in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Post.Compose" })
                Assert.Contains(lines, l => l.StartsWith("ribbon: " + ribbonId + ": ") && l.EndsWith("callbacks, all found"));
            // Composing opens inspector 1, and the add-in must have attached its inspector and
            // item sinks to it.
            Assert.Contains(lines, l => l.StartsWith("compose: inspector 1 \"Hello\"") && l.EndsWith("add-in sinks: inspector 2, item 1"));
            // After the click, the disable-protection toggle must be pressed while another control
            // reports pressed=False enabled=True.
            Assert.Contains(lines, l => l.StartsWith("click: chkDisableMessageProtection;") && l.Contains("chkDisableMessageProtection[pressed=True]") && l.Contains("pressed=False enabled=True]"));
            // The delivered item carries the custom content-class header and is expected to have
            // the add-in's own message class.
            Assert.Contains(lines, l => l.StartsWith("deliver: Inbox 1 \"Secure\"") && l.EndsWith("class IPM.Note.Custom.PritaTo"));
            Assert.Contains(lines, l => l.StartsWith("open: ") && l.Contains("page PTInspectorReadRegion (form region shown)"));
            // At quit, every event sink the add-in attached must have been released, leaving
            // counts of zero.
            Assert.Contains(lines, l => l.StartsWith("quit: ") && l.Contains("add-in sinks left: ItemSend 0, Quit 0, NewExplorer 0, NewInspector 0, explorer 0;"));
        }

        internal static string[] RunHost(params string[] args)
        {
            // Each argument is wrapped in double quotes, so values containing spaces still arrive
            // as single arguments.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(StandInServer.Root, "stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Reading stdout asynchronously before waiting keeps the host from blocking on a
                // full pipe while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), "the Outlook host did not finish");
                // Splitting on newline and trimming a trailing carriage return accepts both line
                // endings; empty lines are dropped.
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
            }
        }
    }

    /// <summary>
    /// In the example host with the stand-in server: sign-in and sign-out
    /// from the ribbon, Options and the diagnostics log mail, the outbox, the maximum message size.
    /// </summary>
    [Collection("Server")]
    public class ConnectAccountAndOptionsTests
    {
        [Fact]
        public void HostSignsInAndOutSendsTheLogFindsTheOutboxAndOverridesTheMessageSize()
        {
            // The log's length before the run marks where this run's entries begin, so only those
            // are scanned for exceptions.
            var log = new FileInfo(ErrorHandling.LogFilePath);
            long logged = log.Exists ? log.Length : 0;
            // Saved before being replaced and restored in finally, while the message-size override
            // is reset to false there.
            var lastUser = Account.LastUsedUsername;
            Account.LastUsedUsername = "alice@example.org";
            PritaToSettings.CurrentUser.OverrideMaxMessageSize = true;
            try
            {
                var lines = ConnectTests.RunHost(
                    "answer", "cbEmailAddress=alice@example.org", "txtPassword=alice-secret", "Sign in", "click", "btnSignIn",
                    "answer", "Advanced Options...", "answer", "Send diagnostics log using Microsoft Outlook", "click", "btnOptions", "send",
                    "click", "btnSignOut", "wait", "5000", "quit");

                // The add-in must have found the store's Outbox when the host started.
                Assert.Contains(lines, l => l == "start: outboxes the add-in found: Outbox");
                Assert.Contains(lines, l => l.StartsWith("click: btnSignIn;") && l.Contains("mnuAccount[label=alice@example.org]") && l.Contains("btnSignOut[visible=True]"));
                Assert.Contains(lines, l => l.StartsWith("dialog: OptionsForm"));
                Assert.Contains(lines, l => l.StartsWith("click: btnOptions;") && l.Contains("chkDisableMessageProtection[pressed=True]"));
                // The diagnostics log goes out as an ordinary mail with the log file attached and
                // lands in Sent Items.
                Assert.Contains(lines, l => l.StartsWith("send: \"PritaTo Outlook Add-in Log\" sent to support@vendor.example with 1 attachment(s) ptlog.txt;") && l.Contains("Sent Items: 1 (\"PritaTo Outlook Add-in Log\" IPM.Note)"));
                Assert.Contains(lines, l => l.StartsWith("click: btnSignOut;") && l.Contains("mnuAccount[label=Not Signed In]") && l.Contains("btnSignOut[visible=False]"));
                // With OverrideMaxMessageSize set above, the host must report the store's maximum
                // message size as 5242880 at quit.
                Assert.Contains(lines, l => l.StartsWith("quit: ") && l.Contains("add-in sinks left: ItemSend 0, Quit 0") && l.Contains("store maximum message size: 5242880"));
                // Opened with FileShare.ReadWrite so it can be read even if the log is still open
                // for writing elsewhere.
                using (var reader = new StreamReader(new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // Skips entries written before this test, so older exceptions cannot fail it.
                    reader.BaseStream.Seek(logged, SeekOrigin.Begin);
                    Assert.DoesNotContain("Exception", reader.ReadToEnd());
                }
            }
            finally
            {
                Account.LastUsedUsername = lastUser;
                PritaToSettings.CurrentUser.OverrideMaxMessageSize = false;
            }
        }
    }
}
