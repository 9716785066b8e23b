/*
 * Black-box tests of the program's plain pages. Each test sends requests through AppFixture and
 * checks status and body text. Most pages are requested without credentials. The log test first
 * triggers a mail delivery so that a statistics line exists to look for.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace wsProviderProxy.Tests
{
    /// <summary>Health, help, not found, landing page and log, through the running program.</summary>
    [Collection("app")]
    public class PagesTests
    {
        private readonly AppFixture app;

        public PagesTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Health_AllServicesUp_AnswersOk()
        {
            // Health needs no credentials and answers a colon-separated status line.
            HttpResponseMessage res = app.Send(HttpMethod.Get, "/health", user: null);
            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            Assert.Equal("1:true:all services ok", AppFixture.Text(res));
        }

        [Fact]
        public void Health_RootPathMissing_Answers402()
        {
            // UmgRootPath is the run folder; without it the file check fails first
            Directory.Move(app.RunDir, app.RunDir + ".moved");
            // The run folder also holds start.log, the records and the mailbox, so the finally
            // block must restore it for later tests of the collection.
            try
            {
                HttpResponseMessage res = app.Send(HttpMethod.Get, "/health", user: null);
                // A failed check gives 402 and a body starting "0:false", against 200 and "1:true"
                // when all checks pass.
                Assert.Equal((HttpStatusCode)402, res.StatusCode);
                Assert.Equal("0:false:files or path configuration not correct", AppFixture.Text(res));
            }
            finally
            {
                Directory.Move(app.RunDir + ".moved", app.RunDir);
            }
        }

        [Fact]
        public void Help_ShowsProviderPathInThreePlaces()
        {
            string page = AppFixture.Text(app.Send(HttpMethod.Get, "/help", user: null));
            // Each of the three spans, l1 to l3, must show the provider path.
            foreach (string id in new[] { "l1", "l2", "l3" })
                Assert.Contains("id=\"" + id + "\">provider/scmrest</span>", page);
        }

        [Fact]
        public void NotFound_UnknownPath_Answers404()
        {
            // A fresh Guid ensures the path matches no page.
            Assert.Equal(HttpStatusCode.NotFound, app.Send(HttpMethod.Get, "/nope/" + Guid.NewGuid(), user: null).StatusCode);
        }

        [Fact]
        public void LandingPage_Answers200()
        {
            HttpResponseMessage res = app.Send(HttpMethod.Get, "/Default.aspx", user: null);
            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            Assert.Contains("wsProviderProxy", AppFixture.Text(res));
        }

        [Fact]
        public void Log_ShowsStatisticsLineOfMailSent()
        {
            // A unique recipient makes the expected log line match only this test's delivery.
            string to = "log-" + Guid.NewGuid().ToString("N") + "@localhost";
            app.Send(HttpMethod.Post, "/provider/scmrest/deliver",
                "{\"shortId\":\"12345\",\"from\":\"41791234567\",\"to\":\"" + to + "\",\"subject\":\"s\",\"message\":\"m\",\"timestamp\":\"2026-12-14T10:00:00Z\"}");
            HttpResponseMessage res = app.Send(HttpMethod.Get, "/log", user: null);
            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            // The sender was posted without '+', yet the log line shows it with '+'. Multiline
            // lets '$' match at each line end, and \r? allows CRLF lines.
            Assert.Matches(new Regex(";S2M;1;\\+41791234567;" + Regex.Escape(to) + ";mail sent ok\r?$", RegexOptions.Multiline), AppFixture.Text(res));
        }
    }
}
