/*
 * Runs a batch of connectivity and environment checks in parallel and reports each one through
 * events. The checks are DNS lookups, TCP connects and HTTPS GETs against the service hosts and
 * S3, plus the WebView2 runtime and the Defender rule on Office child processes. Each check raises
 * a pending progress event at once, while StartTests builds its array. It then finishes on its own
 * task and reports true or false through ShowTestProgress, which logs the text and adds failures
 * to the shared _failures bag. A background task waits for all thirteen tasks, lists the failures,
 * and raises Complete with true only when none failed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace PritaTo.Client.Common.Support
{
    class NetworkDiagnostics
    {
        /// <summary>
        /// A check uses the same id for its pending message (result null) and its final one (true
        /// or false), so a listener can update one entry in place. Final results are raised from
        /// the worker tasks, so handlers may run off the caller's thread.
        /// </summary>
        public delegate void TestProgressDelegate(string id, string text, bool? result);
        public event TestProgressDelegate TestProgress;
        public delegate void CompleteDelegate(bool result);
        public event CompleteDelegate Complete;

        /// <summary>
        /// Recreated by each StartTests call and filled by several tasks at once, so it must be a
        /// concurrent collection; the order it is read in need not match the order the tests
        /// finished.
        /// </summary>
        private ConcurrentBag<string> _failures;

        public void StartTests()
        {
            _failures = new ConcurrentBag<string>();
            // Calling each helper starts its task right away, so the tests are already running
            // before the waiting task below is created.
            var tests = new[]
            {
                ResolveDNSAsync("ws.pritato.example"),
                ResolveDNSAsync("app.pritato.example"),
                ResolveDNSAsync("smtp.pritato.example"),
                ResolveDNSAsync("s3.amazonaws.com"),
                TestTCPAsync("ws.pritato.example", 443),
                TestTCPAsync("app.pritato.example", 443),
                TestTCPAsync("smtp.pritato.example", 587),
                TestTCPAsync("s3.amazonaws.com", 443),
                TestGETAsync("https://ws.pritato.example/version"),
                TestGETAsync("https://app.pritato.example/version"),
                TestGETAsync("https://s3.amazonaws.com"),
                CheckWebView2RuntimeAsync(),
                CheckOfficeChildProcessPolicyAsync()
            };
            Task.Factory.StartNew(() =>
                {
                    WriteLog("Performing network diagnostics...");
                    Task.WaitAll(tests);
                    WriteLog("Network diagnostics complete.");
                    if (_failures.Count > 0)
                    {
                        WriteLog("FAILED TESTS:");
                        foreach (var failure in _failures)
                        {
                            WriteLog("    FAILED: " + failure);
                        }
                    }
                    // Example: eleven passes and two failures log both failure texts under FAILED
                    // TESTS and raise Complete(false).
                    Complete?.Invoke(_failures.Count == 0);
                }
            );
        }

        private void ShowTestProgress(string testId, string text, bool? result)
        {
            // Only an explicit false counts as a failure; null (pending) and true are logged as
            // plain progress.
            if (result == false)
            {
                WriteLog("FAILURE: " + text);
                _failures.Add(text);
            }
            else
            {
                WriteLog(text);
            }

            TestProgress?.Invoke(testId, text, result);
        }

        private static void WriteLog(string text)
        {
            ErrorHandling.Log(text, true);
        }

        // Because the tests run so quickly, pause a bit so the user can see the progression.
        private void PauseForUserExperience()
        {
            Thread.Sleep(500);
        }

        private Task ResolveDNSAsync(string host)
        {
            var testId = "dns-" + host;
            ShowTestProgress(testId, "DNS lookup for " + host + "...", null);

            return Task.Factory.StartNew(() =>
            {
                PauseForUserExperience();

                try
                {
                    // Look up IPs
                    var hostEntry = Dns.GetHostEntry(host);
                    // An empty address list is turned into an exception so it takes the same
                    // failure path as a lookup error.
                    if (hostEntry.AddressList.Length == 0)
                    {
                        throw new Exception("No IP's returned.");
                    }

                    var ipList = string.Join(", ", hostEntry.AddressList.Select(ip => ip.ToString()));
                    ShowTestProgress(testId, "DNS lookup for " + host + " returned: " + ipList, true);
                }
                catch (Exception ex)
                {
                    ShowTestProgress(testId, "DNS lookup for " + host + " failed: " + ex.Message, false);
                }
            });
        }

        private Task TestTCPAsync(string host, int port)
        {
            var testId = "tcp-" + host + "-" + port;
            ShowTestProgress(testId, "TCP connection to " + host + ":" + port + "...", null);

            return Task.Factory.StartNew(() =>
            {
                // Pause
                PauseForUserExperience();

                try
                {
                    // Try the connection...
                    using (var client = new TcpClient())
                    {
                        // A blocking connect that sends no data; success only means the port
                        // accepted the connection, and how long an unreachable host takes to fail
                        // depends on the socket's own timeout.
                        client.Connect(host, port);
                        client.Close();
                    }
                    ShowTestProgress(testId, "TCP connection to " + host + ":" + port + " succeeded.", true);
                }
                catch (Exception ex)
                {
                    ShowTestProgress(testId, "TCP connection to " + host + ":" + port + " failed: " + ex.Message, false);
                }
            });
        }

        // Test the availability of an API in a way that makes it easy to debug.
        private Task TestGETAsync(string url)
        {
            var testId = "httpget-" + url;
            ShowTestProgress(testId, "HTTP GET " + url + "...", null);

            return Task.Factory.StartNew(() =>
            {
                // Let the user see
                PauseForUserExperience();

                try
                {
                    // Create the GET request. This works better with firewall inspectors than trying to use the WebSync client.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2 must be enabled. This is the default with .NET Framework 4.6+.
                    var req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "GET";
                    req.UserAgent = "PritaTo Network Diagnostics";
                    
                    // Read the response, we don't expect any response body content so just ignore it.
                    using (var resp = req.GetResponse())
                    using (var responseStream = resp.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        reader.ReadToEnd();
                    }

                    // We got a response, so the API is up and accepting connections.
                    ShowTestProgress(testId, "HTTP GET " + url + " succeeded. ", true);
                }
                catch (Exception ex)
                {
                    ShowTestProgress(testId, "HTTP GET " + url + " failed: " + ex.Message, false);
                }
            });
        }

        // Verify the Edge WebView2 Runtime is installed. The add-in uses WebView2 to display
        // secure messages and login screens and fails without the runtime, so report it here.
        private Task CheckWebView2RuntimeAsync()
        {
            var testId = "webview2-runtime";
            ShowTestProgress(testId, "Checking WebView2 Runtime...", null);

            return Task.Factory.StartNew(() =>
            {
                PauseForUserExperience();

                try
                {
                    // Returns null when the Edge WebView2 Runtime is not installed.
                    var version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                    // A null and an empty version are treated alike, and an exception from the
                    // lookup is also reported as a failure below.
                    if (!string.IsNullOrEmpty(version))
                    {
                        ShowTestProgress(testId, "WebView2 Runtime is installed (version " + version + ").", true);
                    }
                    else
                    {
                        ShowTestProgress(testId, "WebView2 Runtime is not installed. The add-in requires the Edge WebView2 Runtime to display secure messages and login screens.", false);
                    }
                }
                catch (Exception ex)
                {
                    ShowTestProgress(testId, "WebView2 Runtime is not available: " + ex.Message + ". The add-in requires the Edge WebView2 Runtime to display secure messages and login screens.", false);
                }
            });
        }

        // Check the Microsoft Defender rule that stops Office applications from starting child processes.
        private Task CheckOfficeChildProcessPolicyAsync()
        {
            var testId = "asr-office-child-processes";
            ShowTestProgress(testId, "Checking Office child process policy...", null);

            return Task.Factory.StartNew(() =>
            {
                PauseForUserExperience();

                try
                {
                    // The rule state decides the result: Block or Warn fails, Audit passes because
                    // it only records launches, and any other state also passes.
                    var state = AttackSurfaceReduction.GetRuleState("D4F940AB-401B-4EFC-AADC-AD5F3C50688A");
                    if (state == AttackSurfaceReduction.RuleState.Block || state == AttackSurfaceReduction.RuleState.Warn)
                    {
                        ShowTestProgress(testId, "Blocking all Office applications from creating child processes (Microsoft Defender rule set to " + state + "). Outlook cannot start the Windows Client, so sign-in falls back to a window inside Outlook. Exclude the Windows Client from the rule to restore the normal sign-in.", false);
                    }
                    else if (state == AttackSurfaceReduction.RuleState.Audit)
                    {
                        ShowTestProgress(testId, "Allowing Office applications to create child processes (Microsoft Defender rule is in Audit, so it records launches without stopping them).", true);
                    }
                    else
                    {
                        ShowTestProgress(testId, "Allowing Office applications to create child processes.", true);
                    }
                }
                catch (Exception ex)
                {
                    // Failing to read the rule state counts as a failed test, not a pass.
                    ShowTestProgress(testId, "Could not read the Office child process policy: " + ex.Message, false);
                }
            });
        }
    }
}
