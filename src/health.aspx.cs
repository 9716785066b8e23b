/*
 * Reports service health as one plain-text line of the form flag:bool:message. The checks run in
 * this order: the configured root path, the stat log directory, the local ElasticSearch cluster
 * when enabled, the communication backend, then the local SMTP service. The first failing check
 * writes its message and ends the request. The status becomes 200 with "1:true:all services ok"
 * only when every check passes, and an unexpected exception gives 500.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using Nest;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace ws.velbeto.com
{
    public class health : System.Web.UI.Page
    {
        private static bool isDebug = Properties.Settings.Default.Debug;
        private static readonly ILog log = LogManager.GetLogger(typeof(health));

        protected override void OnInit(EventArgs e)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            if (isDebug) Global.GetUserIP();


            try
            {
                bool useElasticSearch = Properties.Settings.Default.ElasticSearchEnable;

                // 402 is the status every failed check leaves behind; only the path where all
                // checks succeed replaces it.
                Response.StatusCode = 402; // payment required (free httpd response code)

                // check path service
                if (!Directory.Exists(Properties.Settings.Default.UmgRootPath))
                {
                    log.Error("VelbeTo root path not correct: " + Properties.Settings.Default.UmgRootPath);
                    Response.Write("0:false:files or path configuration not correct");
                    Response.Flush();
                    return;
                }
                // Global.statLogPath is checked separately from the root path, so either directory
                // missing fails with the same message.
                if (!Directory.Exists(Global.statLogPath))
                {
                    log.Error("VelbeTo root path not correct or empty: " + Global.statLogPath);
                    Response.Write("0:false:files or path configuration not correct");
                    Response.Flush();
                    return;
                }
                if (isDebug) log.Debug("Files backend ok");

                // check elasticsearch service
                if (useElasticSearch)
                {
                    try
                    {
                        var node = new Uri("http://localhost:9200");

                        // ThrowExceptions makes a failed call throw instead of returning an
                        // invalid response, so connection problems land in the catch below and are
                        // reported as not connected.
                        var settings = new ConnectionSettings(node).ThrowExceptions();

                        var client = new ElasticClient(settings);

                        var resHealth = client.Cluster.Health();

                        // Only red fails; yellow and green both pass. The status name is
                        // lower-cased before comparing, so its casing does not matter.
                        if (resHealth.Status.ToString().ToLower() == "red")
                        {
                            log.Error("ElasticSearch cluster state red!");
                            Response.Write("0:false:ElasticSearch Service cluster state red");
                            Response.Flush();
                            return;
                        }
                        else if (isDebug) log.Debug("ElasticSearch checks ok");
                    }
                    catch (Exception ex)
                    {
                        log.Error("ElasticSearch Service cluster could not been connected");
                        Response.Write("0:false:ElasticSearch Service cluster could not been connected!");
                        Response.Flush();
                        log.Error("ELS connection exception: " + ex.Message);
                        return;
                    }
                }

                // check umg service
                if (ioClasses.WsTools.IsLocalUmgBackendReady(false) == true)
                {
                    if (isDebug) log.Debug("Backend checks ok");

                    // check smtp local service
                    if (ioClasses.WsTools.IsLocalSmtpServiceRunning(false) == true)
                    {
                        // all ok
                        Response.StatusCode = 200; // all good - Ok
                        if (isDebug) log.Debug("All services working");
                        Response.Write("1:true:all services ok");
                    }
                    else
                    {
                        log.Error("SMTP service not listening on port 25");
                        Response.Write("0:false:smtp service not listening on port 25");
                    }
                }
                else
                {
                    log.Error("communication service not working");
                    Response.Write("0:false:communication service not working");
                }
                // One flush covers the three outcomes of the nested checks, each of which wrote
                // exactly one line.
                Response.Flush();
            }
            catch (Exception ex)
            {
                Response.StatusCode = 500; // All bad
                log.Error("Parsing exception: " + ex.Message);
                Response.Write("0:false:Parsing exception");
                Response.Flush();
            }
        }
    }
}
