using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PritaTo.Client.Common;
using PritaTo.Client.Common.MessageContracts;
using Xunit;

namespace PritaTo.Tests.Support
{
    /// <summary>
    /// Runs the stand-in server (stubs/Server) on a free loopback port and points the
    /// WebServiceUrl setting at it for the tests of one collection; signs out before and after.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public static readonly string Root = FindRoot();

        private readonly Process _server;
        private readonly string _previousUrl;

        public StandInServer()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            Port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();

            var listening = new System.Threading.ManualResetEventSlim();
            _server = new Process
            {
                StartInfo = new ProcessStartInfo("mono", Quote(Path.Combine(Root, "stubs/Server/bin/Debug/net48/PritaToServer.exe")) + " " + Port + " " + Quote(Path.Combine(Root, "stubs/Server/users.txt")))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            // The server prints its address once it listens; its log is read and dropped.
            _server.OutputDataReceived += (sender, e) => listening.Set();
            _server.Start();
            _server.BeginOutputReadLine();
            Assert.True(listening.Wait(30000), "the stand-in server did not start");

            _previousUrl = PritaToSettings.CurrentUser.WebServiceUrl;
            PritaToSettings.CurrentUser.WebServiceUrl = Url;
            PritaToClientWrapper.ClientUserAgent = "PritaTo Tests";
            Account.ClearSession();
        }

        public int Port { get; private set; }

        /// <summary>
        /// The lines the server logs.
        /// </summary>
        public event DataReceivedEventHandler OutputReceived
        {
            add { _server.OutputDataReceived += value; }
            remove { _server.OutputDataReceived -= value; }
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>
        /// Signs in the way the password form does, leaving the session in the shared state.
        /// </summary>
        public void SignIn(string username, string password)
        {
            using (var client = new PritaToClientWrapper(new Uri(Url), username, true))
            {
                client.UsePassword(password);
                client.IsPrivateComputer = true;
                client.Users.LoginUser(new LoginUserRequest { ReturnExpiredAuthenticationMethods = true });
            }
        }

        /// <summary>
        /// Runs PritaTo.exe as a user would start it, with the browser stand-in first on PATH;
        /// returns the URLs it opened.
        /// </summary>
        public string[] RunWindowsClient(params string[] args)
        {
            var browserLog = Path.GetTempFileName();
            var start = WindowsClientStart(args);
            start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs/bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs/native/bin/libopenurl.so");
            start.EnvironmentVariables["PRITATO_BROWSER_LOG"] = browserLog;
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(120000), "PritaTo.exe did not finish");
            }
            var opened = File.ReadAllLines(browserLog);
            File.Delete(browserLog);
            return opened;
        }

        /// <summary>
        /// PritaTo.exe started through the launcher beside it, so the process carries its name.
        /// </summary>
        public static ProcessStartInfo WindowsClientStart(params string[] args)
        {
            var bin = Path.Combine(Root, "PritaTo.Windows.Client/bin/Debug/net48/");
            return new ProcessStartInfo(bin + "PritaTo", Quote(bin + "PritaTo.exe") + " " + string.Join(" ", Array.ConvertAll(args, Quote))) { UseShellExecute = false };
        }

        public void Dispose()
        {
            Account.ClearSession();
            PritaToSettings.CurrentUser.WebServiceUrl = _previousUrl;
            if (!_server.HasExited)
            {
                _server.Kill();
            }
            _server.Dispose();
        }

        private static string Quote(string arg)
        {
            return "\"" + arg + "\"";
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "PritaTo.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<StandInServer>
    {
    }
}
