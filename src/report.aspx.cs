/*
 * Handles a delivery report from the SMSC on the route with shortId, to, orig, actor and
 * transaction segments. After basic auth and a check that all five segments are present, it reads
 * the JSON body and takes from, shortId and dlrStatus from it. It maps the status to a numeric
 * code and forwards the code with an HTTP GET to the gateway at UmgApiHostPort. Accepted reports
 * are answered OK without forwarding. A reply containing NOT FOUND or DB ERROR is retried once
 * after a one-second pause, and the SMSC then gets OK either way.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ioClasses;
using System.IO;
using Newtonsoft.Json;
using log4net;

namespace ws.velbeto.com
{
    public partial class report : System.Web.UI.Page
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(report));
        private static Boolean isDebug = Properties.Settings.Default.Debug;

        protected override void OnInit(EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (isDebug)
            {
                Global.GetUserIP();
            }
            
            // Replaced by the status that checkBasicAuth sets.
            Response.StatusCode = 400;

            if (!Global.checkBasicAuth(Properties.Settings.Default.ApiAccessUser, Properties.Settings.Default.ApiAccessPw))
            {
                Response.StatusCode = 403;
                Response.Flush();
                Response.SuppressContent = true;
                return;         //not authorized 
            }
            
            log.Info("Received report message from SMSC");
            // The route values are checked before ToString is called, so a missing one gets a 400
            // instead of an exception.
            if ((this.Page.RouteData.Values["shortId"] == null) ||
                (this.Page.RouteData.Values["to"] == null) ||
                (this.Page.RouteData.Values["orig"] == null) ||
                (this.Page.RouteData.Values["actor"] == null) ||
                (this.Page.RouteData.Values["transaction"] == null)) {

                log.Error("Parsing error: Missing url parameter");
                Response.Write(jsonHandler.createErrorMessage("Parsing error: Missing url parameter"));
                Response.StatusCode = 400;
                Response.Flush();
                Response.SuppressContent = true;
                return;
            }

            string shortId          = this.Page.RouteData.Values["shortId"].ToString();
            string to               = this.Page.RouteData.Values["to"].ToString();
            string orig             = this.Page.RouteData.Values["orig"].ToString();
            string actor            = this.Page.RouteData.Values["actor"].ToString();
            string transaction      = this.Page.RouteData.Values["transaction"].ToString();

            log.Debug("Request from SMSC path   : " + Request.Path);

            try
            {
                string strJSONContent = new StreamReader(HttpContext.Current.Request.InputStream).ReadToEnd();
                
                log.Debug("Request from SMSC content: " + strJSONContent);
                // A body that contains the text EXCEPTION anywhere is treated like an empty body
                // and answered with 500.
                if ((strJSONContent.Trim() == "") || (strJSONContent.Contains("EXCEPTION"))) {
                    log.Error("POST with no content received from SMSC!");
                    Response.Write("ERROR");
                    Response.StatusCode = 500;
                    Response.Flush();
                    return;
                }
                // Starts at "2", so a body that fails to parse, or a dlrStatus not listed below,
                // is reported with the same code as expired or rejected.
                string dlr          = "2";
                string from = "";

                try {
                    dynamic data  = JsonConvert.DeserializeObject(strJSONContent);
                    string dlrStatus   = data.dlrStatus;

                    from = data.from;
                    // The route's shortId is replaced by the body's value. The body's value is
                    // what goes out as srcAddress.
                    shortId = data.shortId;
                    log.Info("JSON shortId: " + shortId);
                    log.Info("JSON dlr: " + dlrStatus);
                    log.Info("JSON From   : " + from);
                    log.Info("JSON shortId: " + shortId);

                    from = WsTools.getValidMsisdnOrAlphaUmg(from);
                    log.Debug("Fromat From : " + from);

                    // Mapping: accepted gives -1, buffered 1, delivered 0, expired and rejected 2.
                    // The comparison goes through ToLower, so "Delivered" also gives 0.
                    if (dlrStatus.ToLower() == "accepted")  { dlr = "-1"; } //dont send dlr to umg api
                    if (dlrStatus.ToLower() == "buffered")  { dlr = "1"; }
                    if (dlrStatus.ToLower() == "delivered") { dlr = "0"; }
                    if (dlrStatus.ToLower() == "expired")   { dlr = "2"; }
                    if (dlrStatus.ToLower() == "rejected")  { dlr = "2"; }

                    log.Info("Delivery dlr code: " + dlr);
                }
                catch (Exception ex)
                {
                    log.Error("POST from SMSC contains invalid JSON response! Exception: " + ex.Message);
                    log.Error("Report as non deliverd!");
                }

                
                // für accepted gibts kein placeholder, also einfach nichts tun
                if (dlr == "-1") {
                    log.Info("State: No reporting update for UMG required");
                    Response.Write(jsonHandler.createOkMessage("Message accepted"));
                    Response.StatusCode = 200;
                    Response.Flush();
                    return;
                }
                

                string state = "";
                // Only 0, 1 or 2 can reach this point, so dlr goes unencoded. For example, msgId
                // T1, orig O and delivered build
                // ...?type=report&msgId=T1&orig=O&dlr=0&srcAddress=...&targetAddress=....
                string url = "http://" + Properties.Settings.Default.UmgApiHostPort + "/provider/api?type=report";
                url = url + "&msgId=" + WsTools.UrlEncode(transaction);
                url = url + "&orig=" + WsTools.UrlEncode(orig);
                url = url + "&dlr=" + dlr;
                url = url + "&srcAddress=" + WsTools.UrlEncode(shortId);
                url = url + "&targetAddress=" + WsTools.UrlEncode(from);
                log.Debug("Request to UMG: " + url);
                // SendHttpGet fills state through the ref parameter; only "OK" counts as success.
                string res = WsTools.SendHttpGet(url, ref state, 2000, false, "", "");
                if (state == "OK") {
                    log.Info("State: " + state);
                    Response.Write(jsonHandler.createOkMessage("Message accepted"));
                    Response.StatusCode = 200;
                } else {
                    log.Info("state: " + state);
                    log.Debug("res: " + res);
                            
                    // Either reply text gets one retry after a one-second pause, with 1000 instead
                    // of 2000 as the third argument.
                    if (res.Contains("NOT FOUND") | res.Contains("DB ERROR"))
                    {
                        if (res.Contains("NOT FOUND"))
                        {
                            log.Info("ID not found, wait for replication and request again");
                        }
                        else
                        {
                            log.Error("Gateway response: " + res);
                        }
                        System.Threading.Thread.Sleep(1000);
                        res = WsTools.SendHttpGet(url, ref state, 1000, false, "", "");
                        if (state == "OK")
                        {
                            log.Debug("state: " + state);
                            Response.Write(jsonHandler.createOkMessage("Message accepted"));
                            Response.StatusCode = 200;
                            Response.Flush();
                            return;   
                        }

                        // Whatever the second reply was, the SMSC still gets 200 and a JSON OK
                        // message.
                        log.Info("Finally ID not found");
                        Response.Write(jsonHandler.createOkMessage("Message accepted"));
                        Response.StatusCode = 200;
                        Response.Flush();
                        return;
                    }
                    // Any other failed reply gets a 400 with a generic JSON error.
                    Response.Write(jsonHandler.createErrorMessage("Backend connection problem"));
                    Response.StatusCode = 400;                                
                }
                Response.Flush();
            } catch(Exception exp) {
                log.Error("Parsing exception", exp);
                log.Error("Parsing exception");
                Response.Write("ERROR");
                Response.StatusCode = 500;
                Response.Flush();
            }
        }
    }
}
