using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RENMEMEX;
using Shared;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// For the tests that go online: starts the stand-in server (stubs/server, built with the tests) on a free loopback
    /// port, runs the install step with that port so that the program's service settings point at it, and puts the
    /// browser stand-in (stubs/browser) first on PATH, where the client's sign-in looks for the browser.
    /// On dispose it stops the server and installs the settings as the README's install step leaves them.
    /// </summary>
    public class OnlineServer : IDisposable
    {
        readonly Process _server;
        readonly List<string> _output = new List<string>();

        public OnlineServer()
        {
            Root = FindRoot();
            Port = FreePort();
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "browser") + Path.PathSeparator + path);
            Install(Port.ToString());

            // tests/bin/<Configuration>/<framework>/ -> stubs/server/bin/<Configuration>/<framework>/StubServer.dll
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.Combine(Root, "stubs", "server", "bin", output.Parent.Name, output.Name, "StubServer.dll");
            Assert.True(File.Exists(dll), "The stand-in server is not built: " + dll);

            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(dll) };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(BaseUrl);
            _server = Process.Start(start);
            _server.OutputDataReceived += (s, e) => Keep(e.Data);
            _server.ErrorDataReceived += (s, e) => Keep(e.Data);
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            WaitUntilListening();
        }

        public string Root { get; }

        public int Port { get; }

        public string BaseUrl => "http://127.0.0.1:" + Port;

        public ILog Log { get; } = new Log(Path.Combine(Path.GetTempPath(), "online-tests"), LogLevel.Warning);

        public ResourceManagerMac.ResourceManagerMac NewResourceManager()
        {
            return new ResourceManagerMac.ResourceManagerMac(Log);
        }

        /// <summary>
        /// Signs in by the browser as the program does (BrowserLoginHelper) and sets the session id the sign-in page gave.
        /// </summary>
        public async Task<Guid> SignIn(IResourceManager resourceManager)
        {
            var response = await new BrowserLoginHelper(Log, resourceManager).Login().WaitAsync(TimeSpan.FromSeconds(60));
            resourceManager.SessionID = response.SessionID;
            return response.SessionID;
        }

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit();
            }
            _server.Dispose();
            Install(null);
        }

        void Keep(string line)
        {
            if (line != null)
            {
                lock (_output)
                {
                    _output.Add(line);
                }
            }
        }

        void WaitUntilListening()
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                var limit = DateTime.UtcNow.AddSeconds(60);
                while (DateTime.UtcNow < limit && !_server.HasExited)
                {
                    try
                    {
                        using (var response = client.GetAsync(BaseUrl + "/").Result)
                        {
                            return;
                        }
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            lock (_output)
            {
                Assert.Fail("The stand-in server did not start:" + Environment.NewLine + string.Join(Environment.NewLine, _output));
            }
        }

        void Install(string port)
        {
            var start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Root, "stubs", "macOS", "install-resources.sh"));
            if (port != null)
            {
                start.ArgumentList.Add(port);
            }
            using (var process = Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, errors.Result);
            }
        }

        static string FindRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (folder != null && !File.Exists(Path.Combine(folder.FullName, "stubs", "macOS", "install-resources.sh")))
            {
                folder = folder.Parent;
            }
            Assert.NotNull(folder);
            return folder.FullName;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The tests that use the server or change the program's stored values: one after the other, after the others.
    /// </summary>
    [CollectionDefinition("Online server", DisableParallelization = true)]
    public class OnlineServerCollection : ICollectionFixture<OnlineServer>
    {
    }
}
