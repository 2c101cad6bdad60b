using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.OutlookAddin
{
    /// <summary>
    /// Job O1: the add-in loaded, used and unloaded by the example Outlook host (stubs/OutlookHost).
    /// </summary>
    public class ConnectTests
    {
        [Fact]
        public void HostLoadsConnectWrapsItsWindowsAndUnloadsIt()
        {
            var lines = RunHost("compose", "bob@example.org", "Hello", "Hi Bob",
                "click", "chkDisableMessageProtection",
                "deliver", "carol@example.org", "Secure", "Content-Class:urn:content-class:custom.PritaTo", "X-PritaTo-PickupID:<ABC123@x>",
                "open", "1", "quit");

            foreach (var ribbonId in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Mail.Read" })
                Assert.Contains(lines, l => l.StartsWith("ribbon: " + ribbonId + ": ") && l.EndsWith("callbacks, all found"));
            Assert.Contains(lines, l => l.StartsWith("compose: inspector 1 \"Hello\"") && l.EndsWith("add-in sinks: inspector 2, item 1"));
            Assert.Contains(lines, l => l.StartsWith("click: chkDisableMessageProtection;") && l.Contains("chkDisableMessageProtection[pressed=True]") && l.Contains("pressed=False enabled=True]"));
            Assert.Contains(lines, l => l.StartsWith("deliver: Inbox 1 \"Secure\"") && l.EndsWith("class IPM.Note.Custom.PritaTo"));
            Assert.Contains(lines, l => l.StartsWith("open: ") && l.Contains("page PTInspectorReadRegion (form region shown)"));
            Assert.Contains(lines, l => l.StartsWith("quit: ") && l.Contains("add-in sinks left: ItemSend 0, Quit 0, NewExplorer 0, NewInspector 0, explorer 0;"));
        }

        private static string[] RunHost(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(StandInServer.Root, "stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), "the Outlook host did not finish");
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
            }
        }
    }
}
