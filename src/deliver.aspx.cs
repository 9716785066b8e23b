/*
 * Handles a deliver request on the route that carries shortId, from, to, actor and transaction. It
 * checks basic auth, logs the content type and encoding, and passes the page and the request
 * encoding to ScmKanelProxy.deliverFunction, which returns an HTTP status plus result and state
 * strings. A 200, 201 or 202 status with state OK gets a 200 JSON OK message. The same statuses
 * with any other state get a 400 backend error, and any other status is passed to the client
 * unchanged with the result text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ioClasses;
using System.Text;
using log4net;

namespace ws.velbeto.com
{
    public partial class deliver : System.Web.UI.Page
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(deliver));
        private static Boolean isDebug = Properties.Settings.Default.Debug;

        protected override void OnInit(EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Global.GetUserIP();
            // checkBasicAuth overwrites this with 200 on success, or with 403 or 500 on failure.
            Response.StatusCode = 500;

            if (!Global.checkBasicAuth(Properties.Settings.Default.ApiAccessUser, Properties.Settings.Default.ApiAccessPw))
            {
                // Forced to 403 even when checkBasicAuth set 500 after an exception. Setting
                // SuppressContent after Flush stops any later output from being sent.
                Response.StatusCode = 403;
                Response.Flush();
                Response.SuppressContent = true;
                return;         //not authorized 
            }
            
            if (String.IsNullOrEmpty(HttpContext.Current.Request.Headers["Content-Type"]))
            {
                log.Debug("Request Content-Type: EMPTY");
            }
            else 
            {
                log.Debug("Request Content-Type: " + HttpContext.Current.Request.Headers["Content-Type"]);
            }
            
            // Falls back to the system default encoding when the request reports none.
            Encoding cEncoding = System.Text.Encoding.Default;
            if (HttpContext.Current.Request.ContentEncoding != null)
            {
                cEncoding = HttpContext.Current.Request.ContentEncoding;
            }
            log.Debug("Request ContentEncoding: " + cEncoding.EncodingName);

            log.Debug("Received deliver message; parse path variables");
            log.Debug("Request URL  : " + Request.RawUrl);

            string res = "";
            string state = "";
            try
            {
                int http_status = ScmKanelProxy.deliverFunction(
                    this.Page,
                    cEncoding,
                    out res,
                    out state
                    );
                
                // Both values count: a success status together with a non-OK state is still
                // treated as a backend failure.
                if ((http_status == 200) || (http_status == 201) || (http_status==202)) {
                    if (state == "OK")
                    {
                        log.Debug("state: " + state);
                        log.Debug("res: " + res);
                        Response.StatusCode = 200;
                        Response.Write(jsonHandler.createOkMessage("Message accepted"));
                    }
                    else 
                    {
                        log.Error( "Error in UMG connection: " + res);
                        log.Error("state: " + state);
                        Response.StatusCode = 400;
                        Response.Write(jsonHandler.createErrorMessage("Backend connection problem"));
                    }
                }
                else 
                {
                    // The proxy's status is returned as it is, with res as the JSON error text.
                    Response.StatusCode = http_status;
                    Response.Write(jsonHandler.createErrorMessage(res));
                    Response.Flush();
                    Response.SuppressContent = true;
                    return;
                }
                Response.Flush();
                
            } catch (Exception exp) {
                // The status here is whatever was last set; after a successful auth check that is
                // checkBasicAuth's 200.
                log.Error("Parsing exception", exp);
                Response.Write(jsonHandler.createErrorMessage("Parsing exception: " + exp.Message));
                Response.Flush();
                Response.SuppressContent = true;
            }
        }
    }
}
