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
    /// Same flow as ScmRestProxy, except that DefaultProviderUrl can hold a {la} placeholder and
    /// request logging is gated by the Debug setting.
    /// </summary>
    public class ScmKanelProxy
    {
        private static readonly log4net.ILog log
            = log4net.LogManager.GetLogger(typeof(ScmKanelProxy));

        /// <summary>
        /// Returns the provider's statusCode from the first properties entry. The return is 401
        /// when the post fails or the reply has no statusCode, and 500 when the reply is not valid
        /// JSON.
        /// </summary>
        public static int submitFunction(string recipient, string shortid, string from, string trid, string msg, 
            string optMsgType, int optReplaceId, int optValidMin, int optDlrMask, bool optForceUtf8, int optMaxSplitSms, out string transactionRes, 
            out string res)
        {
            int ret = 500;
            transactionRes = "";
            res = "";
            //
            // Remove surrounding spaces
            // Valid format is MSISDN, no plus
            recipient = recipient.Trim();
            // recipient must not be null. The result always carries a single leading plus.
            recipient = WsTools.getValidMsisdnNoPlus(recipient);
            // Make sure plus renders proper when mapping recipient number
            if (!recipient.StartsWith("+")) recipient = "+" + recipient;

            // Construct SCMx JSON Request:

            string url = Properties.Settings.Default.DefaultProviderUrl;
            // {la} is replaced with the raw shortid before the path is appended. Here shortid is
            // not URL-encoded, unlike in the /submit segment.
            url = url.Replace("{la}", shortid);
            // This logs the request URL, even though the text says "Response".
            log.Debug("Response from SMSC: DefaultProviderUrl: " + url);
            url = url + "/submit/" + WsTools.UrlEncode(shortid);
            url = url + "/" + WsTools.UrlEncode(from)
                + "/VELBETO-ROUTER/" + WsTools.UrlEncode(trid);

            if (Properties.Settings.Default.Debug)
                log.Debug("Request to SMSC url: " + url);
            string content = jsonHandler.createSubmitMessage(msg, recipient,
                optForceUtf8, optValidMin, optDlrMask, optMsgType,
                optReplaceId, optMaxSplitSms);

            if (Properties.Settings.Default.Debug)
                log.Debug("Request to SMSC content: " + content);

            string statusDescription = "";
            // A false result returns 401 straight away, and transactionRes stays empty.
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
                // A deserialization failure, or an empty properties list in First(), goes to the
                // catch and leaves ret at 500.
                ScmJsonState oRes = JsonConvert.DeserializeObject<ScmJsonState>(res);
                if(res.Contains("statusCode"))
                {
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
                // ret remains 500 here, unlike the 401 given for a reply without statusCode.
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
            // Inbound relay to the platform. It returns 500 for missing route values or an
            // exception, 400 for an empty body, and otherwise 200 regardless of the platform's
            // reply.
            state = "";
            //
            // Get all URL variables as described per SCMx
            if (Page.RouteData.Values["shortId"] == null
                    || Page.RouteData.Values["from"] == null
                    || Page.RouteData.Values["to"] == null
                    || Page.RouteData.Values["actor"] == null
                    || Page.RouteData.Values["transaction"] == null)
            {

                // actor must be present in the route even though it is never used afterwards.
                res = "Parsing error: Missing url parameter";
                log.Error(res);
                return 500;
            }
            string shortId = Page.RouteData.Values["shortId"].ToString();
            string from = Page.RouteData.Values["from"].ToString();
            string to = Page.RouteData.Values["to"].ToString();
            string actor = Page.RouteData.Values["actor"].ToString();
            string transactionId = Page.RouteData.Values["transaction"].ToString();
            try
            {
                //
                // Handle encoding of all alpha-numeric 
                // strings part as up to 11 char GSM compatible SMSC address
                // in UMG. This instruments both U2 and SCMx to work.
                //
                to = WsTools.getValidMsisdnOrAlphaUmg(to);
                // The pool key is derived from the normalised to, so normalisation has to come
                // before the routing lookup.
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
                    foreach (string item in Properties.Settings.Default.PoolNodeRouting)
                    {
                        log.Debug("item: " + item);
                        // Field 0 before ';' is the pool number, matched whole and without
                        // plus or 00.
                        if (WsTools.getValidMsisdnNoPlus(item.Split(';')[0]) == poolMsisdnKey)
                        {
                            // Field 1 after ';' is the host:port target. A malformed entry throws,
                            // gets logged below, and the default target is kept.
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
                log.Debug("Request from SMSC path   : " + Page.Request.RawUrl);
                log.Debug("Request from SMSC content: " + userMessage);
                // An empty body returns 400 before any JSON parsing.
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
                    // Conversion is chosen by the encoding's display name containing "UTF-8".
                    userMessage = WsTools.Utf8ToUnicode(userMessage);
                }
                //
                // Decode JSON Format to UMG API Format
                // Assign EAN + MSISDNs 
                //
                dynamic RequestJson = JsonConvert.DeserializeObject(userMessage);
                // A missing message or an unconvertible timestamp throws, and the outer catch
                // turns it into 500.
                string message = RequestJson.message;
                DateTime receivedDateTimeTai = RequestJson.timestamp;
                string callURL = "";
                string requestContent = "";

                // srcAddress takes to and targetAddress takes from. The order of these two
                // parameters is what the platform receives.
                callURL = "http://"+umgApi+"/provider/api?type=inbound";
                callURL = callURL + "&srcAddress=" + WsTools.UrlEncode(to);
                callURL = callURL + "&targetAddress=" + WsTools.UrlEncode(from);
                callURL = callURL + "&msgId=" + WsTools.UrlEncode(transactionId);
                callURL = callURL + "&shortId=" + WsTools.UrlEncode(shortId);
                // The invariant culture keeps the received value the same on every host.
                callURL = callURL + "&received=" + WsTools.UrlEncode(receivedDateTimeTai.ToString(CultureInfo.InvariantCulture));
                //
                if(message.Length < 25) {
                    // OK for GET requests, short code url requests
                    callURL = callURL + "&msg=" + WsTools.UnicodeToUmgHexString(message);
                }
                else {
                    // Too long for GET requests > Use POST instead
                    requestContent = "msg=" + WsTools.UnicodeToUmgHexString(message);
                }
                log.Debug("Request URL  to UMG: " + callURL);
                log.Debug("Request POST to UMG: " + requestContent);
                //
                res = "";
                // Bodies under 25 characters are sent as a GET with msg in the query. Longer ones
                // are sent as a POST body "msg=<hex>". Both use a 5000 ms timeout.
                if (requestContent.Length == 0) {
                    res = WsTools.SendHttpGet(callURL, ref state, 5000, false, "", "");
                } else  {
                    //
                    // +MSG Only exists on request, not response here
                    res = WsTools.SendHttpPost(callURL, requestContent, 5000, "RAW", false, "", "");
                    // For POST, state mirrors the response body. For GET, state is filled through
                    // ref.
                    state = res;
                }
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is returned in res.
                res = "Parsing exception: " + e;
                log.Error(res);
                return 500;
            }
            return 200;
        }
    }
}
