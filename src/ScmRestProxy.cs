using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using log4net;
using Newtonsoft.Json;
using ioClasses;

namespace ws.velbeto.com
{
    /// <summary>
    /// Outbound and inbound proxy between the messaging platform and the SMS provider. Both methods
    /// are static and return an HTTP-style status code.
    /// </summary>
    public class ScmRestProxy
    {
        private static readonly log4net.ILog log
            = log4net.LogManager.GetLogger(typeof(ScmRestProxy));

        /// <summary>
        /// Posts one message to the provider and returns its status code. The return is 401 when
        /// the post fails or the reply has no statusCode, and stays 500 when the reply cannot be
        /// parsed as JSON.
        /// </summary>
        public static int submitFunction(string recipient, string shortid, string from, string trid, string msg, string optMsgType, int optReplaceId, int optValidMin, int optDlrMask, bool optForceUtf8, int optMaxSplitSms, out string transactionRes, out string res)
        {
            int ret = 500;
            transactionRes = "";
            res = "";
            //
            // Remove surrounding spaces
            // Valid format is MSISDN, no plus
            recipient = recipient.Trim();
            // The recipient must not be null, since Trim runs before any check. The plus is
            // stripped here and added again below, so "4512345678" and "+4512345678" both end up
            // as "+4512345678".
            recipient = WsTools.getValidMsisdnNoPlus(recipient);
            // Make sure plus renders proper when mapping recipient number
            if (!recipient.StartsWith("+")) recipient = "+" + recipient;

            // Construct SCMx JSON Request:

            string url = Properties.Settings.Default.DefaultProviderUrl
                + "/submit/" + WsTools.UrlEncode(shortid);
            // Path shape is /submit/{shortid}/{from}/VELBETO-ROUTER/{trid}, with each variable
            // segment URL-encoded. "VELBETO-ROUTER" sits in the position that the inbound route
            // reads as actor.
            url = url + "/" + WsTools.UrlEncode(from)
                + "/VELBETO-ROUTER/" + WsTools.UrlEncode(trid);

            string content = jsonHandler.createSubmitMessage(msg, recipient,
                optForceUtf8, optValidMin, optDlrMask, optMsgType,
                optReplaceId, optMaxSplitSms);

            string statusDescription = "";
            // A false result returns 401 at once, with res holding whatever body the call produced
            // and transactionRes left empty.
            bool result = StaticWebClient.wrPostJsonString(url, content, out statusDescription, out res, "", "");
            log.Debug("Response from SMSC: result: " + result.ToString()
                + " code: " + statusDescription + " content: " + res);
            if (!result)
            {
                ret = 401;
                return ret;
            }
            try
            {
                // The substring test runs after deserialization, so malformed JSON goes to the
                // catch and leaves ret at 500. A reply with statusCode but an empty properties
                // list also throws in First() and lands there too.
                ScmJsonState oRes = JsonConvert.DeserializeObject<ScmJsonState>(res);
                if(res.Contains("statusCode"))
                {
                    // Only the first entry in properties is read, so the status of any further
                    // recipients is dropped. The provider's own status code becomes the return
                    // value.
                    ret = oRes.properties.First().statusCode;
                    transactionRes = oRes.properties.First().recipientTrId;
                    log.Info("Transaction ID from SMSC for UMG reporting: " + transactionRes);
                }
                else
                {
                    log.Error("ERROR 401: Response JSON: No Transaction ID from SMSC");
                    ret = 401;
                    transactionRes = "";
                }
     
            }
            catch(Exception ex)
            {
                // ret keeps its initial 500 in this path, so callers see 500 rather than 401 for a
                // reply they could not parse.
                log.Error("Invalid JSON Format: No Transaction ID from SMSC");
                log.Error("Response JSON Parsing ERROR: " + ex.Message);
            }
            return ret;
        }
        //
        // Delivery Interface - UMG API
        // Form variable: DELIVER => Send SMSC receipt equal to input, waits for answer
        // Subscriber Home SMSC: +DELIVERY:<sms status>\r
        public static int deliverFunction(Page Page, System.Text.Encoding reqEnc, out string res, out string state)
        {
            //
            // Init
            res = "";
            // Relays one inbound provider message to the platform API. It returns 500 for missing
            // route values or any exception, 400 for an empty body, and 200 otherwise, whatever
            // the platform replied. That reply is passed back through res and state.
            state = "";
            //
            // Get all URL variables as described per SCMx
            if (Page.RouteData.Values["shortId"] == null
                    || Page.RouteData.Values["from"] == null
                    || Page.RouteData.Values["to"] == null
                    || Page.RouteData.Values["actor"] == null
                    || Page.RouteData.Values["transaction"] == null)
            {

                // All five route values are required, even though actor is read and never used
                // afterwards.
                res = "Parsing error: Missing url parameter";
                log.Error(res);
                return 500;
            }
            string shortId = Page.RouteData.Values["shortId"].ToString();
            string from = Page.RouteData.Values["from"].ToString();
            string to = Page.RouteData.Values["to"].ToString();
            string actor = Page.RouteData.Values["actor"].ToString();
            string transactionId = Page.RouteData.Values["transaction"].ToString();
            string callURL = "";
            string requestContent = "";
            try
            {
                //
                // Handle encoding of all alpha-numeric 
                // strings part as up to 11 char GSM compatible SMSC address
                // in UMG. This instruments both U2 and SCMx to work.
                //
                to = WsTools.getValidMsisdnOrAlphaUmg(to);
                // to and from are normalised before the pool lookup, because the routing key is
                // taken from the normalised to.
                from = WsTools.getValidMsisdnOrAlphaUmg(from);
                log.Debug("getValidMsisdnOrAlphaUmg(to)  : " + to);
                log.Debug("getValidMsisdnOrAlphaUmg(from): " + from);
                //
                // Determine which http request API to use on UMG 
                // Default to port 80:
                string umgApi = Properties.Settings.Default.UmgApiHostPort;
                //
                // But use the 4-digit port number from number pool list for requested OSE nodes.
                // This is used as pool-to-dedicated-smsc-node-routing, when so needed.
                //
                string poolMsisdnKey = WsTools.getValidMsisdnNoPlus(to);
                //
                // Use inbound routing if requested, and found on web.config:
                try
                {
                    log.Debug("Check inbound routing for pool: " + poolMsisdnKey);
                    // Each PoolNodeRouting entry is split on ';' and field 1 is taken as
                    // host:port. The first entry whose field 0, without plus or 00, is the key
                    // wins.
                    foreach (string item in Properties.Settings.Default.PoolNodeRouting)
                    {
                        log.Debug("item: " + item);
                        if (WsTools.getValidMsisdnNoPlus(item.Split(';')[0]) == poolMsisdnKey)
                        {
                            // An entry without a ';' throws IndexOutOfRange. The catch below logs
                            // it, and the default UmgApiHostPort (or any value already assigned)
                            // stays in use.
                            umgApi = item.Split(';')[1];
                            log.Debug("Found inbound routing target " + umgApi
                                        + " for pool: " + poolMsisdnKey);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("Exception in inbound routing function or web.config values: ", e);
                }
                //
                // Message:
                string userMessage = "";
                //
                // Get request stream
                // Get fully URL encoded restore on UMG Platform GW decode, UTF8 support]
                userMessage =
                    new StreamReader(HttpContext.Current.Request.InputStream, reqEnc).ReadToEnd();
                // The body is read before the length check and logged in full at debug level,
                // message text included.
                log.Debug("Request from SMSC path   : " + Page.Request.RawUrl);
                log.Debug("Request from SMSC content: " + userMessage);
                if (userMessage.Length == 0)
                {
                    res = "Request content Error: <EMPTY!>";
                    log.Debug(res);
                    return 400;
                }
                //
                // If UTF 8, the decode to normal UTF8+ASCII
                // Also executed on UMG Platform GW rest call module
                if (reqEnc.EncodingName.Contains("UTF-8"))
                {
                    // The check matches on the encoding's display name, so only encodings whose
                    // name contains "UTF-8" are converted.
                    userMessage = WsTools.Utf8ToUnicode(userMessage);
                }
                //
                // Decode JSON Format to UMG API Format
                // Assign EAN + MSISDNs 
                //
                dynamic RequestJson = JsonConvert.DeserializeObject(userMessage);
                // The body must be a JSON object with message and timestamp. A missing message
                // gives null, and message.Length then throws and returns 500. A timestamp that
                // cannot convert to DateTime also throws.
                string message = RequestJson.message;
                DateTime receivedDateTimeTai = RequestJson.timestamp;

                // Note that srcAddress is set from to and targetAddress from from, the reverse of
                // the provider's naming.
                callURL = "http://" + umgApi + "/provider/api?type=inbound";
                callURL = callURL + "&srcAddress=" + WsTools.UrlEncode(to);
                callURL = callURL + "&targetAddress=" + WsTools.UrlEncode(from);
                callURL = callURL + "&msgId=" + WsTools.UrlEncode(transactionId);
                callURL = callURL + "&shortId=" + WsTools.UrlEncode(shortId);
                // The invariant culture keeps the received value the same on every host.
                callURL = callURL + "&received=" + WsTools.UrlEncode(receivedDateTimeTai.ToString(CultureInfo.InvariantCulture));
                //
                if (message.Length < 25)
                {
                    // OK for GET requests, short code url requests
                    callURL = callURL + "&msg=" + WsTools.UnicodeToUmgHexString(message);
                }
                else
                {
                    // Too long for GET requests > Use POST instead
                    requestContent = "msg=" + WsTools.UnicodeToUmgHexString(message);
                }
                log.Debug("Request URL  to UMG: " + callURL);
                log.Debug("Request POST to UMG: " + requestContent);
                //
                res = "";
                // Messages under 25 characters go as a GET with msg in the URL. Longer ones go as
                // a POST whose raw body is "msg=<hex>", with every other parameter still in the
                // query string. Both use a 5000 ms timeout.
                if (requestContent.Length == 0)
                {
                    res = WsTools.SendHttpGet(callURL, ref state, 5000, false, "", "");
                }
                else
                {
                    //
                    // +MSG Only exists on request, not response here
                    res = WsTools.SendHttpPost(callURL, requestContent, 5000, "RAW", false, "", "");
                    // For POST, state is set to the response body. For GET, state is filled by
                    // SendHttpGet through ref.
                    state = res;
                }
            }
            catch (Exception e)
            {
                // The whole exception, stack trace included, goes into res and is returned to the
                // caller.
                res = "Parsing exception: " + e;
                log.Error(res);
                return 500;
            }
            return 200;
        }
    }
}
