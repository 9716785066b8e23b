/*
 * End-to-end tests of the relay paths. Each test sends a request through AppFixture and then reads
 * what the program passed on, from the provider and platform stub records or from mail files under
 * run/mail/new. Records accumulate across all tests sharing the fixture, so every test tags its
 * traffic with a fresh id and Record picks exactly one matching line. Provider paths use the
 * fixture's default Basic credentials, while /system/submit is called without any.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace wsProviderProxy.Tests
{
    /// <summary>
    /// Submit, deliver, report and deliver mail through the running program, read back from the
    /// stand-ins' records and the mailbox.
    /// </summary>
    [Collection("app")]
    public class RelayTests
    {
        /// <summary>
        /// Base path of the provider-facing endpoints under test.
        /// </summary>
        private const string Provider = "/provider/scmrest";
        private readonly AppFixture app;

        public RelayTests(AppFixture app)
        {
            this.app = app;
        }

        private static string NewId()
        {
            // The "N" format gives 32 lower-case hex digits without dashes, usable in paths and
            // query strings as is.
            return Guid.NewGuid().ToString("N");
        }

        private JObject Record(string stub, string key, string value)
        {
            // SelectToken takes a dotted path such as "params.msgId"; Single throws when no record
            // or several records match, so a missing or duplicated forward fails the test.
            return app.Records(stub).Single(r => (string)r.SelectToken(key) == value);
        }

        [Fact]
        public void Submit_WithOptions_PostsSubmitJsonToProvider()
        {
            string trid = NewId();
            // Sender and message are hex-encoded in the platform's form; the recipient is
            // URL-encoded with '+' and spaces to exercise normalisation.
            HttpResponseMessage res = app.Send(HttpMethod.Get, "/system/submit?trid=" + trid + "&sid=12345&fro=" + AppFixture.Hex("Velbeto")
                + "&rec=%2B41%2079%20000%2000%2081&msg=" + AppFixture.Hex("Grüezi") + "&mty=flash&rid=3&vmi=60&dlr=1&uni=1&spm=2", user: null);

            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            // The answer carries a 32-hex-digit id.
            Assert.Matches("^OK [0-9a-f]{32}$", AppFixture.Text(res));
            JObject rec = Record("provider", "trid", trid);
            // The provider base path is built from the sid parameter.
            Assert.Equal("/api-12345/e2s/v1", (string)rec["base"]);
            Assert.Equal("12345|Velbeto|VELBETO-ROUTER|velbeto", rec["shortid"] + "|" + rec["from"] + "|" + rec["actor"] + "|" + rec["user"]);
            // The query options map onto submit fields: mty to msgType, rid to replaceId, vmi to
            // validity, spm to maxMsgParts and uni to unicode. The recipient arrives as '+' plus
            // digits and the message decoded from hex; the recorded JSON serves as the failure
            // message.
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"msgType\":\"flash\",\"maxMsgParts\":2,\"replaceId\":3,\"dlrMask\":17,\"unicode\":true,"
                + "\"validity\":60,\"recipients\":[\"+41790000081\"],\"msg\":\"Grüezi\"}"), rec["submit"]), rec["submit"].ToString());
        }

        [Fact]
        public void Submit_MessageInPostBody_UsesDefaults()
        {
            string trid = NewId();
            // The message comes as a hex POST body, not as msg in the query.
            HttpResponseMessage res = app.Send(HttpMethod.Post, "/system/submit?trid=" + trid + "&sid=12345&fro=" + AppFixture.Hex("4179")
                + "&rec=0041790000082&rid=9", AppFixture.Hex("Hallo"), user: null);

            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            JToken submit = Record("provider", "trid", trid)["submit"];
            // string.Join renders JSON booleans in their .NET form, hence "False"; the expected
            // string lists message, msgType, replaceId, dlrMask, unicode, validity and
            // maxMsgParts.
            Assert.Equal("Hallo|sms|-1|18|False|240|5", string.Join("|", submit["msg"], submit["msgType"], submit["replaceId"],
                submit["dlrMask"], submit["unicode"], submit["validity"], submit["maxMsgParts"]));
        }

        [Fact]
        public void Submit_Errors()
        {
            string query = "/system/submit?trid=" + NewId() + "&sid=12345&fro=" + AppFixture.Hex("Velbeto") + "&msg=" + AppFixture.Hex("Hi");
            // Without rec the program answers 400 with the body "ERROR 501".
            HttpResponseMessage missing = app.Send(HttpMethod.Get, query, user: null);
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            Assert.Equal("ERROR 501", AppFixture.Text(missing));

            // the provider refuses a recipient that is not a number
            Assert.Equal((HttpStatusCode)402, app.Send(HttpMethod.Get, query + "&rec=abc", user: null).StatusCode);
        }

        [Fact]
        public void Deliver_LongMessageToPoolNumber_PostsToPoolNode()
        {
            string tx = NewId();
            // The test pairs a text longer than 25 characters with a pool recipient; the record
            // below shows port 8010 and a POST carrying the text.
            string message = "Grüezi, this message is longer than 25 characters";
            // Segments after deliver: shortId, sender, recipient, a fixed segment, transaction id;
            // '+' is URL-encoded.
            HttpResponseMessage res = app.Send(HttpMethod.Post, Provider + "/deliver/12345/%2B41791234567/%2B41790000080/SCM/" + tx,
                "{\"message\":\"" + message + "\",\"timestamp\":\"2026-12-14T10:00:00\"}");

            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            Assert.Contains("\"statusMessage\":\"Message accepted\"", AppFixture.Text(res));
            // The transaction id is passed on as params.msgId, which locates this test's record.
            JObject rec = Record("umg", "params.msgId", tx);
            Assert.Equal("inbound|8010|POST|" + message, rec["type"] + "|" + rec["port"] + "|" + rec["method"] + "|" + rec["text"]);
            // Both numbers arrive in the "00" form, srcAddress taken from the recipient segment
            // and targetAddress from the sender segment.
            Assert.Equal("0041790000080|0041791234567|12345", rec["params"]["srcAddress"] + "|" + rec["params"]["targetAddress"] + "|" + rec["params"]["shortId"]);
            // received is checked only for presence, not for its value.
            Assert.False(string.IsNullOrEmpty((string)rec["params"]["received"]));
        }

        [Fact]
        public void Deliver_ShortMessage_GetsDefaultNodeWithMsgInQuery()
        {
            string tx = NewId();
            // A short text with an alphanumeric sender segment.
            app.Send(HttpMethod.Post, Provider + "/deliver/12345/Velbeto/41790000099/SCM/" + tx, "{\"message\":\"Hoi zäme\",\"timestamp\":\"2026-12-14T10:00:00\"}");

            JObject rec = Record("umg", "params.msgId", tx);
            // This one reaches port 8000 as a GET with the text in the query, and the alphanumeric
            // segment stays unchanged as targetAddress.
            Assert.Equal("8000|GET|Hoi zäme|Velbeto", rec["port"] + "|" + rec["method"] + "|" + rec["text"] + "|" + rec["params"]["targetAddress"]);
        }

        [Fact]
        public void Deliver_Errors()
        {
            string path = Provider + "/deliver/12345/41791234567/41790000099/SCM/" + NewId();
            string body = "{\"message\":\"x\",\"timestamp\":\"2026-12-14T10:00:00\"}";
            // No credentials and a wrong password both give 403; valid credentials with an empty
            // body give 400.
            Assert.Equal(HttpStatusCode.Forbidden, app.Send(HttpMethod.Post, path, body, user: null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, app.Send(HttpMethod.Post, path, body, password: "wrong").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, app.Send(HttpMethod.Post, path, "").StatusCode);
            // None of the three requests may leave a platform record with this path's transaction
            // id.
            Assert.DoesNotContain(app.Records("umg"), r => path.EndsWith((string)r["params"]["msgId"]));
        }

        private HttpResponseMessage Report(string tx, string dlrStatus)
        {
            // Segments: shortId, a number, the original message id, a fixed segment, transaction
            // id. The body's shortId and from differ from the path's values, so the assertions
            // show which ones are passed on.
            return app.Send(HttpMethod.Post, Provider + "/report/12345/41790000099/ORIG-7/SCM/" + tx,
                "{\"dlrStatus\":\"" + dlrStatus + "\",\"from\":\"+41791234567\",\"shortId\":\"54321\"}");
        }

        [Fact]
        public void Report_Delivered_RelaysReportToPlatform()
        {
            string tx = NewId();
            HttpResponseMessage res = Report(tx, "Delivered");

            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            Assert.Contains("Message accepted", AppFixture.Text(res));
            JToken p = Record("umg", "params.msgId", tx)["params"];
            // Delivered maps to dlr 0; srcAddress comes from the body's shortId and targetAddress
            // from the body's from in "00" form, while orig is the path's message id.
            Assert.Equal("report|ORIG-7|0|54321|0041791234567", string.Join("|", p["type"], p["orig"], p["dlr"], p["srcAddress"], p["targetAddress"]));
        }

        [Fact]
        public void Report_DlrStatusMapping()
        {
            // Asserted mapping: buffered gives 1, expired and rejected both give 2.
            foreach (string[] c in new[] { new[] { "buffered", "1" }, new[] { "expired", "2" }, new[] { "rejected", "2" } })
            {
                string tx = NewId();
                Assert.Equal(HttpStatusCode.OK, Report(tx, c[0]).StatusCode);
                Assert.Equal(c[1], (string)Record("umg", "params.msgId", tx)["params"]["dlr"]);
            }
            string accepted = NewId();
            // accepted is answered 200 but passes nothing on to the platform.
            Assert.Equal(HttpStatusCode.OK, Report(accepted, "accepted").StatusCode);
            Assert.DoesNotContain(app.Records("umg"), r => (string)r["params"]["msgId"] == accepted);
        }

        [Fact]
        public void Report_EmptyBody_Answers500()
        {
            HttpResponseMessage res = app.Send(HttpMethod.Post, Provider + "/report/12345/1/2/SCM/" + NewId(), "");
            // An empty report body gives 500 with plain "ERROR", whereas an empty deliver body
            // gives 400.
            Assert.Equal(HttpStatusCode.InternalServerError, res.StatusCode);
            Assert.Equal("ERROR", AppFixture.Text(res));
        }

        [Fact]
        public void DeliverMail_TwoAddresses_OneMailEach()
        {
            string id = NewId();
            string[] to = { "anna-" + id + "@localhost", "ben-" + id + "@localhost" };
            // Here to is a JSON array and the subject is empty.
            HttpResponseMessage res = app.Send(HttpMethod.Post, Provider + "/deliver", "{\"shortId\":\"12345\",\"from\":\"0041791234567\",\"to\":[\""
                + to[0] + "\",\"" + to[1] + "\"],\"subject\":\"\",\"message\":\"Grüezi\",\"timestamp\":\"2026-12-14T10:00:00\"}");

            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            Assert.Equal("mail sent", (string)JObject.Parse(AppFixture.Text(res))["statusMessage"]);
            // Mail files of all tests share this folder, so only those containing this test's id
            // are taken.
            string[] mails = Directory.GetFiles(Path.Combine(app.RunDir, "mail", "new")).Select(File.ReadAllText).Where(m => m.Contains(id)).ToArray();
            Assert.Equal(2, mails.Length);
            foreach (string address in to)
            {
                // Each address gets its own mail, found by its To header.
                string mail = mails.Single(m => m.Contains("To: " + address));
                Assert.Contains("From: \"SMS\" <no-reply@relay.example>", mail);
                // Reply-To is the sender in '+' form at the relay domain.
                Assert.Contains("Reply-To: +41791234567@relay.example", mail);
                // An empty subject is replaced by "<no subject>".
                Assert.Contains("Subject: <no subject>", mail);
                // The body is checked in Base64, the transfer encoding the mail uses for this
                // non-ASCII text.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Grüezi")), mail);
            }
        }

        [Fact]
        public void DeliverMail_Errors()
        {
            HttpResponseMessage empty = app.Send(HttpMethod.Post, Provider + "/deliver", "");
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            // An empty body gives 400 with errorCode 30.
            Assert.Contains("\"errorCode\":30", AppFixture.Text(empty));

            HttpResponseMessage domain = app.Send(HttpMethod.Post, Provider + "/deliver", "{\"shortId\":\"12345\",\"from\":\"41791234567\","
                + "\"to\":\"x@nowhere.invalid\",\"subject\":\"s\",\"message\":\"m\",\"timestamp\":\"2026-12-14T10:00:00\"}");
            // The .invalid top-level domain is reserved and never resolves, giving 400 with
            // errorCode 10.
            Assert.Equal(HttpStatusCode.BadRequest, domain.StatusCode);
            Assert.Contains("\"errorCode\":10", AppFixture.Text(domain));

            // a failed first address is answered, though the later one is sent
            string later = "later-" + NewId() + "@localhost";
            // The first address has no local part.
            HttpResponseMessage failed = app.Send(HttpMethod.Post, Provider + "/deliver", "{\"shortId\":\"12345\",\"from\":\"41791234567\","
                + "\"to\":[\"@localhost\",\"" + later + "\"],\"subject\":\"s\",\"message\":\"m\",\"timestamp\":\"2026-12-14T10:00:00\"}");
            Assert.Equal(HttpStatusCode.BadRequest, failed.StatusCode);
            // errorCode 100 reports the failed address, while the mail to the later address is
            // still written.
            Assert.Equal(100, (int)JObject.Parse(AppFixture.Text(failed))["errorCode"]);
            Assert.Contains(Directory.GetFiles(Path.Combine(app.RunDir, "mail", "new")), f => File.ReadAllText(f).Contains(later));

            HttpResponseMessage noSubject = app.Send(HttpMethod.Post, Provider + "/deliver", "{\"shortId\":\"12345\",\"from\":\"41791234567\","
                + "\"to\":\"x@localhost\",\"message\":\"m\",\"timestamp\":\"2026-12-14T10:00:00\"}");
            // A missing subject field gives 500, whereas an empty subject is accepted.
            Assert.Equal(HttpStatusCode.InternalServerError, noSubject.StatusCode);
        }
    }
}
