/*
 * Takes an authenticated JSON request and sends its text as e-mail to one or more addresses,
 * answering with a JSON status body. Page_Load checks basic auth and reads the body in the
 * request's encoding. It takes the sender, subject, message and recipients from the body,
 * normalizes the sender, and builds the display name, sender address and reply-to from settings by
 * replacing $number with it. It can check every recipient's mail domain first, then sends one mail
 * per recipient. Bodies come from jsonHandler, each send is recorded with Global.logStat, and any
 * exception ends in a 500 JSON error.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace ws.velbeto.com
{
    public class delivermail : System.Web.UI.Page
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(delivermail));
        private static bool isDebug = Properties.Settings.Default.Debug;

        protected override void OnInit(EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Global.GetUserIP();
            
            // Starts at 500; the later branches overwrite it with 403, 400 or 200 depending on how
            // the request ends.
            Response.StatusCode = 500; // base response
            // Credentials come from the ApiAccessUser and ApiAccessPw settings; on failure the
            // body is suppressed, so the client gets a bare 403.
            if (!Global.checkBasicAuth(Properties.Settings.Default.ApiAccessUser, Properties.Settings.Default.ApiAccessPw))
            {
                Response.StatusCode = 403; // user auth fault
                Response.SuppressContent = true;
                return;
            }
            if (string.IsNullOrEmpty(HttpContext.Current.Request.Headers["Content-Type"]))
                log.Debug("Request Content-Type: EMPTY"); else log.Debug("Request Content-Type: " + HttpContext.Current.Request.Headers["Content-Type"]);

            // default
            Encoding reqEncoding = Encoding.Default;

            // overwrite request encoding setting if available
            if (HttpContext.Current.Request.ContentEncoding != null)
            {
                // Encoding.Default is used only when the request reports no content encoding; the
                // chosen encoding both decodes the body and decides whether the UTF-8 workaround
                // below runs.
                reqEncoding = HttpContext.Current.Request.ContentEncoding;
            }

            log.Debug("Request ContentEncoding: " + reqEncoding.EncodingName);
            log.Debug("Received deliver mail message");
            log.Debug("Request URL  : " + Request.RawUrl); // not: Request.Url.ToString()

            // more url parameter than controller name?
            if (this.Page.RouteData.Values.Count > 0)
            {
                // Route values mean the URL carried parameters; Server.Transfer hands such
                // requests to deliver.aspx within the same request instead of running this JSON
                // flow.
                log.Error("Parsing error: contains url parameter, redirect to parameter version");
                Server.Transfer("deliver.aspx");
                return;
            }

            try
            {
                string jsonReq = new System.IO.StreamReader(HttpContext.Current.Request.InputStream, reqEncoding).ReadToEnd();


                log.Debug("Request content: " + jsonReq);

                // An empty body is answered with 400 and submit error code 30 before any JSON
                // parsing is tried.
                if (jsonReq.Length == 0)
                {
                    log.Debug("Request content Error: <EMPTY!>");
                    Response.StatusCode = 400; // bad request
                    Response.TrySkipIisCustomErrors = true;
                    Response.Write(jsonHandler.createSubmitErrorMessage(30, "json content error", ""));
                    Response.Flush();
                    return;
                }

                // Workaround for: bad parsing encoding from request event it is set to utf-8
                //                 remove non utf-8 chars ...
                if (reqEncoding.EncodingName.Contains("UTF-8"))
                {
                    jsonReq = ioClasses.WsTools.Utf8ToUnicode(jsonReq);
                }

                // A body that is not valid JSON throws here into the outer catch and is answered
                // with 500.
                dynamic dynObj = JsonConvert.DeserializeObject(jsonReq);

                var action = (string)dynObj.action;
                var shortId = (string)dynObj.shortId;
                var from = (string)dynObj.from;
                var subject = (string)dynObj.subject;
                var message = (string)dynObj.message;
                DateTime dt = (DateTime)dynObj.timestamp;

                // !!! remove all cr el
                subject = subject.Replace("\n", " ").Replace("\r", " ").Replace("\f", " ").Replace("\t", " ").Replace("\v", " ");

                // handle target
                List<string> mailTargets;
                try
                {
                    // The to field may be a JSON array or a single string; casting a single value
                    // to JArray throws, and the catch wraps that value in a one-item list, so
                    // "to":"x" becomes ["x"].
                    mailTargets = ((JArray)dynObj.to).ToObject<List<string>>();
                }
                catch (Exception)
                {
                    // try single item
                    log.Debug("to parameter is not an array");
                    List<string> ss = new List<string>();
                    ss.Add((string)dynObj.to);
                    mailTargets = ss;
                }

                from = ioClasses.WsTools.getValidMsisdnOrAlphaUmg(from);
                // Drops the first two characters of the normalized sender and prefixes "+": a
                // returned "0041791234567" becomes "+41791234567". A result shorter than two
                // characters throws into the outer catch.
                string shortFrom = "+" + from.Substring(2, from.Length - 2);
                log.Debug("getValidMsisdnOrAlphaUmg(from): " + shortFrom);

                string mailResponse = "";


                if (subject.Length == 0)
                {
                    // Only an empty subject gets the configured default; $number in that setting
                    // is replaced by the short sender, as it is in the display name, sender
                    // address and reply-to below.
                    subject = Properties.Settings.Default.Sms2MailDefSubject.Replace("$number", shortFrom);
                }

                string fromDisplay = Properties.Settings.Default.Sms2MailFromDisplay.Replace("$number", shortFrom);
                string fromAddr = Properties.Settings.Default.SmtpFrom.Replace("$number", shortFrom);
                string replyTo = Properties.Settings.Default.Sms2MailReplyTo.Replace("$number", shortFrom);

                log.Debug("fromDisplay: " + fromDisplay);
                log.Debug("fromAddr: " + fromAddr);
                log.Debug("replyTo: " + replyTo);
                log.Debug("subject: " + subject);


                // dns check
                if (Properties.Settings.Default.MailDnsCheck)
                {
                    // All domains are checked before any mail is sent, so one invalid domain
                    // rejects the whole request with 400 and error code 10 naming that address,
                    // and no recipient gets mail.
                    foreach (string s in mailTargets)
                    {
                        if (!ioClasses.WsTools.CheckValidMailDomain(s, ""))
                        {
                            log.Info("Invalid e-mail address domain");
                            Global.logStat("S2M", shortFrom, s, 0, "invalid email domain");
                            Response.StatusCode = 400; // bad request
                            Response.TrySkipIisCustomErrors = true;
                            Response.Write(jsonHandler.createSubmitErrorMessage(10, "invalid domain", s));
                            Response.Flush();
                            return;
                        }
                    }
                }
                else log.Info("Email dns check not activated!");

                // send out to all recs; the answer is the first failure, or "mail sent" once all went out
                bool allSent = true;
                // mailResponse is passed by ref and shared across recipients, so each send
                // overwrites the text that the status check below reads.
                foreach (string s in mailTargets)
                {

                    // send out
                    if (!ioClasses.WsTools.SendMailEx(Properties.Settings.Default.SmtpServer, Properties.Settings.Default.SmtpPort, fromAddr, fromDisplay, false, s, "", subject, message, ref mailResponse, false, replyTo))
                    {
                        Global.logStat("S2M", shortFrom, s, 0, "mail not sent");

                        log.Debug("res  : " + mailResponse);
                        log.Error("Send mail function: Error: " + mailResponse);
                        // After the first failure, later failures are only logged and recorded
                        // through logStat; the body carries just the first failure, and the
                        // remaining recipients are still tried.
                        if (!allSent) continue;
                        allSent = false;
                        Response.StatusCode = 400; // bad request
                        Response.TrySkipIisCustomErrors = true;
                        // SMTP enhanced status codes of class 5.7 mark security or policy refusals
                        // and are reported as error 20; any other failure text gives error 100.
                        if (mailResponse.Contains("5.7."))
                        {
                            Response.Write(jsonHandler.createSubmitErrorMessage(20, "relay denied", mailResponse));
                        }
                        else
                        {
                            Response.Write(jsonHandler.createSubmitErrorMessage(100, "unavailable", mailResponse));
                        }
                    }
                    else
                    {
                        Global.logStat("S2M", shortFrom, s, 1, "mail sent ok");

                        log.Debug("res  : " + mailResponse);
                        log.Info("Send mail function: Successful sent to: " + s);
                    }
                }
                // 200 and the ok body are written only when no recipient failed; otherwise the 400
                // and error body from the first failure stand.
                if (allSent)
                {
                    // ok !!!
                    Response.StatusCode = 200; // all fine
                    Response.Write(jsonHandler.createOkMessage("mail sent"));
                }
                Response.Flush();
            }
            catch (Exception ex)
            {
                // Stops IIS from replacing this error body with its own custom error page; the
                // status code is set back to 500, as checkBasicAuth has set 200.
                Response.StatusCode = 500;
                Response.TrySkipIisCustomErrors = true;
                log.Error("Parsing exception", ex);
                Response.Write(jsonHandler.createErrorMessage("Parsing exception: " + ex.Message));

                Response.Flush();
                // Set after Flush, so the JSON already flushed remains sent and only later
                // output is suppressed.
                Response.SuppressContent = true;
                return;


            }

        }
    }
}
