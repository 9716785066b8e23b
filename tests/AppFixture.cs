/*
 * xUnit collection fixture that runs the whole program once for all tests of the "app" collection.
 * It finds the folder holding start.sh, launches the script with output sent to run/start.log and
 * blocks until that log says it is serving. Tests then call Send for HTTP requests with Basic
 * credentials, read stub-server records with Records, and build platform-encoded parameters with
 * Hex. Dispose sends SIGTERM to the script and waits for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wsProviderProxy.Tests
{
    /// <summary>
    /// Starts the program as start.sh does (app behind nginx, stand-ins, SMTP server) and stops it
    /// after the tests of the "app" collection.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Folder that holds start.sh; the run folder, log, records and mailbox all sit under it.
        /// </summary>
        public readonly string Root;
        public string RunDir { get { return Path.Combine(Root, "run"); } }
        private readonly Process start;
        private readonly HttpClient client = new HttpClient();

        public AppFixture()
        {
            // Starts at the test binaries' folder and climbs one parent at a time until start.sh
            // is found. TrimEnd drops a trailing '/' so GetDirectoryName returns the parent rather
            // than the same folder. With no start.sh up to the root, the path becomes null and
            // Path.Combine throws.
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "start.sh"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            string startLog = Path.Combine(RunDir, "start.log");
            // exec replaces bash with start.sh, so start.Id is the script's own process and the
            // later kill -TERM reaches it. mkdir -p runs first so the redirect into run/start.log
            // can open.
            start = Process.Start(new ProcessStartInfo("bash", "-c \"mkdir -p run && exec ./start.sh > run/start.log 2>&1\"")
                { WorkingDirectory = Root, UseShellExecute = false });
            // Polls every 500 ms for up to three minutes until the log contains "serving on"; a
            // log not yet created counts as not ready.
            for (DateTime until = DateTime.Now.AddMinutes(3); !File.Exists(startLog) || !File.ReadAllText(startLog).Contains("serving on"); Thread.Sleep(500))
            {
                // An exited script or an elapsed deadline stops the process if it is still running
                // and fails the whole collection with the log text in the message.
                if (start.HasExited || DateTime.Now > until)
                {
                    Dispose();
                    throw new InvalidOperationException("start.sh did not serve: " + File.ReadAllText(startLog));
                }
            }
        }

        public HttpResponseMessage Send(HttpMethod method, string path, string body = null, string user = "scm", string password = "scm-secret")
        {
            // Every request goes to one fixed local port, so path carries any query string.
            HttpRequestMessage req = new HttpRequestMessage(method, "http://127.0.0.1:8080" + path);
            // Passing user null sends no Authorization header, which the anonymous pages and the
            // 403 checks need.
            if (user != null)
                req.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password)));
            if (body != null) req.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // .Result blocks the test thread; one HttpClient serves all calls.
            return client.SendAsync(req).Result;
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>What a stand-in of stubs/ recorded, one JSON object a line.</summary>
        public List<JObject> Records(string stub)
        {
            string file = Path.Combine(RunDir, stub + ".jsonl");
            // A stub that recorded nothing has no file yet, which reads as an empty list; every
            // line must be a whole JSON object.
            return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToList() : new List<JObject>();
        }

        /// <summary>The platform's text encoding: 4 hex digits per UTF-16 unit.</summary>
        public static string Hex(string text)
        {
            // Built without WsTools, so the tests check the program's decoding against their own
            // encoding: "Hi" gives "00480069".
            return string.Concat(text.Select(c => ((int)c).ToString("X4")));
        }

        public void Dispose()
        {
            // Also reached from the constructor after a failed start; waits up to 30 seconds for
            // the script to exit after SIGTERM.
            if (!start.HasExited)
            {
                Process.Start("kill", "-TERM " + start.Id).WaitForExit();
                start.WaitForExit(30000);
            }
        }
    }

    /// <summary>
    /// Test classes marked [Collection("app")] share one AppFixture and, being in one collection,
    /// do not run in parallel with each other, which the test that moves the run folder relies on.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
