/*
 * Handles requests for unknown URLs. In debug mode it logs the raw URL and body and answers 202
 * with a page naming the HTML-encoded URL. Otherwise it answers 404 with the same status
 * description and leaves the placeholder unset.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using log4net;

namespace ws.velbeto.com
{
    public class notfound : System.Web.UI.Page
    {
        protected HtmlForm f1;
        protected Literal placeholder;

        private static readonly ILog log = LogManager.GetLogger(typeof(notfound));
        private static bool isDebug = Properties.Settings.Default.Debug;

        protected void Page_Load(object sender, EventArgs e)
        {

            if (isDebug)
            {
                Global.GetUserIP();

                string url = Request.RawUrl; // not: Request.Url.ToString()

                log.Debug("Request URL  : " + url);

                string jsonReq = "";
                // A failure reading the body is only logged, so the page still renders.
                try
                {
                    jsonReq = new System.IO.StreamReader(HttpContext.Current.Request.InputStream).ReadToEnd();
                    log.Debug("Request content: " + jsonReq);
                }
                catch (Exception ex)
                {
                    log.Error("Exception with notfound page: " + ex.Message);
                }
                // HtmlEncode turns characters such as < and & in the URL into entities, so they
                // show as text in the page.
                placeholder.Text = "This url " + HttpUtility.HtmlEncode(url) + " is not valid";

                Response.StatusCode = 202; // custom text response on browser!
                Response.StatusDescription = "This page you are searching for is not valid";
            }
            else
            {
                Response.StatusCode = 404;  // 404 custom error page not working! ???
                Response.StatusDescription = "This page you are searching for is not valid";
            }
        }
    }
}
