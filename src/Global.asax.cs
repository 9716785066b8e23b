/*
 * Holds the application-wide setup and the helpers that the page handlers share. At start it loads
 * the log4net configuration and takes the directory and file name of the first file appender for
 * the statistics log. It then registers the URL routes and gives StaticWebClient the provider
 * credentials and the default provider URL. Pages call checkBasicAuth to gate requests, GetUserIP
 * to log the caller, and logStat to append semicolon-separated lines under one lock. statLogPath
 * and statLogFileName are set once in Application_Start; logStat and the log-reading page both use
 * them to build the same STA_ file name.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.IO;
using System.Web.Routing;
using System.Text;
using System.Linq;         
using System.Collections.Generic;
using ioClasses;
using log4net;

namespace ws.velbeto.com
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Global));
		
        /// <summary>
        /// Directory of the log4net file appender's file. It stays empty when no file appender is
        /// configured, and logStat then refuses to write.
        /// </summary>
        public static string statLogPath = "";
        /// <summary>
        /// File name of that appender's file. The statistics log uses the same name with an STA_
        /// prefix, in the same directory.
        /// </summary>
        public static string statLogFileName = "";
        private static readonly object statLogLock = new object();

        /// <summary>
        /// Compares the Authorization header with the exact string "Basic " followed by Base64 of
        /// user:password in ISO-8859-1, and sets the response status on the way: 200 on success,
        /// 403 for a missing or wrong header, 500 on an exception. Callers only read the bool, but
        /// the status they inherit comes from here.
        /// </summary>
        public static bool checkBasicAuth(string authUser, string authPw)
        {
            try
            { 
                // An empty configured user switches the check off, so the call passes whatever
                // headers the request carries.
                if (authUser.Length == 0)
                {
                    HttpContext.Current.Response.StatusCode = 200;
                    return true;
                }
                log.Debug("checkBasicAuth: authUser: " + authUser);
                // Set before the checks so that each early false return leaves 403 in place.
                HttpContext.Current.Response.StatusCode = 403;

                if (!HttpContext.Current.Request.Headers.AllKeys.Contains("Authorization"))
                {
                    HttpContext.Current.Response.Write("no authorization header found");
                    log.Debug("checkBasicAuth: No authorization header found");
                    return false;
                }

                String authHeader = HttpContext.Current.Request.Headers["Authorization"];
                log.Debug("checkBasicAuth: Authorization header received");

                if (authHeader.Length > 0)
                {
                    // The expected header value is rebuilt and compared as one whole string, so
                    // the scheme word, its case and the single space must match exactly. For user
                    // "a" and password "b", the bytes of "a:b" encode to YTpi, so only "Basic
                    // YTpi" is accepted.
                    string headerToken = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authUser + ":" + authPw));
                    if ("Basic " + headerToken != authHeader)
                    {
                        HttpContext.Current.Response.Write("invalid authorization information");
                        log.Debug("invalid authorization information");
                        return false;
                    }
                    log.Debug("checkBasicAuth: Authorization header: OK");
                    HttpContext.Current.Response.StatusCode = 200;
                    return true;
                }

                // Reached only when the header is present but empty. The status set above stays
                // 403.
                log.Debug("checkBasicAuth: Authorization header: Empty");
                return false;
            } catch (Exception exp) {
                log.Error("checkBasicAuth: Exception: " + exp);
                HttpContext.Current.Response.StatusCode = 500;
                return false;
            }
        }

        /// <summary>
        /// Builds one line of the form date;time:milliseconds;type;state;from;to;text, with the
        /// text passed through WsTools.UnicodeMaskBody, and appends it to the STA_ file in
        /// statLogPath. Returns false without writing when statLogPath is empty or when building or
        /// writing the line throws.
        /// </summary>
        public static bool logStat(string logType, string msgFrom, string msgTo, int msgState,string logtext) {
            if (statLogPath.Length == 0) {
                log.Error("statLogPath emty");
                return false;
            }
			try {
				// The backslash separator ties the path to Windows-style directories.
				String logfile = statLogPath + "\\STA_" + statLogFileName;
                log.Debug("Statistic Filename: " + logfile);
                String entry = DateTime.Now.ToString("yyyy-MM-dd;HH:mm:ss:fff;");
                entry = entry + logType + ";";
                entry = entry + msgState.ToString() + ";";
                entry = entry + msgFrom + ";";
                entry = entry + msgTo + ";";
                entry += WsTools.UnicodeMaskBody(logtext);
				// one writer at a time: a second open would fail with a sharing violation
				lock (statLogLock) {
					// The existence check and the write both sit inside the lock, so two first
					// writers cannot both try to create the file.
					if (!File.Exists(logfile)) {
						using (StreamWriter sw = File.CreateText(logfile)) {
							sw.WriteLine(entry);
						}
					}
					else {
						using (StreamWriter sw = File.AppendText(logfile)) {
							sw.WriteLine(entry);
						}
					}
				}
				return true;
			}
			catch (Exception exp) {
                log.Error("Error writing to statistics log: " + exp.Message);
                return false;
			}
        }

        /// <summary>
        /// Order matters here: log4net must be configured before the appender is looked up, because
        /// the statistics paths come from the loaded configuration.
        /// </summary>
        protected void Application_Start(Object sender, EventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            // The statistics log lies beside the log4net file appender's file
            log4net.Appender.FileAppender fileAppender = LogManager.GetRepository().GetAppenders()
                .OfType<log4net.Appender.FileAppender>().FirstOrDefault();
            // Without a file appender both statistics fields stay empty, and logStat then returns
            // false on every call.
            if (fileAppender != null)
            {
                statLogPath = Path.GetDirectoryName(fileAppender.File);
                statLogFileName = Path.GetFileName(fileAppender.File);
            }
            RegisterRoutes(RouteTable.Routes);

            StaticWebClient.UserName = Properties.Settings.Default.ProviderUser;
            StaticWebClient.Password = Properties.Settings.Default.ProviderPw;
            // The single URL has its {la} placeholder replaced by the DefaultLargeAccount setting
            // before StaticWebClient receives it.
            StaticWebClient.InitServicePoint(new List<string>() {
                Properties.Settings.Default.DefaultProviderUrl.Replace("{la}", Properties.Settings.Default.DefaultLargeAccount) });
        }

        /// <summary>
        /// Maps the report, deliver and mail routes under the configured ProviderApiPath prefix,
        /// and submit, help, log and health at fixed paths. Any other path falls to the catch-all
        /// route that is registered last.
        /// </summary>
        private void RegisterRoutes(RouteCollection routes) {
            log.Debug("Install routing");

            string providerApiPath = Properties.Settings.Default.ProviderApiPath;
            // Makes sure the prefix ends in a slash. A prefix that is then only "/" (an empty or
            // root setting) is dropped, so "api" gives "api/report/..." and "/" gives
            // "report/...".
            providerApiPath = providerApiPath.EndsWith("/") ? providerApiPath : providerApiPath + "/";
            if (providerApiPath.Length == 1)
            {
                providerApiPath = "";
            }

            routes.MapPageRoute("reportRoute", 
                providerApiPath + "report/{shortId}/{to}/{orig}/{actor}/{transaction}", 
                "~/pages/report.aspx");

            routes.MapPageRoute("deliverRoute", 
                providerApiPath + "deliver/{shortId}/{from}/{to}/{actor}/{transaction}",
                "~/pages/deliver.aspx");

            // The bare prefix plus "deliver" has no segments. It is a separate route from the
            // five-segment deliver route above.
            routes.MapPageRoute("delivermailRoute",
                providerApiPath + "deliver",
                "~/pages/delivermail.aspx");
					
            routes.MapPageRoute("submitRoute",
                "system/submit",
                "~/pages/submit.aspx");

            routes.MapPageRoute("help",
                "help",
                "~/pages/help.aspx");

            routes.MapPageRoute("logfiles",
                "log",
                "~/pages/readlog.aspx");
					
            routes.MapPageRoute("healthRoute",
                "health",
                "~/pages/health.aspx");

            // Der große Catch All Filter
            routes.MapPageRoute("defaultRoute",
                "{*path}",
                "~/pages/notfound.aspx");
        }

        public static string GetUserIP() {
            try {
                string ipList = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (!String.IsNullOrEmpty(ipList))
                {
                    log.Debug("Function: GetUserIP: Get HTTP_X_FORWARDED_FOR: " + ipList);
                    return ipList.Split(',')[0];
                }
                string s = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                log.Info("Connect: Remote IP: " + s);
                return s;
            } catch (Exception exp) {
                log.Error("Function: GetUserIP Exception: " + exp);
                return "";
            }
        }
		
		/// <summary>
		/// Calls GetUserIP only for its logging; the returned address is discarded.
		/// </summary>
		protected void Session_Start(Object sender, EventArgs e)
		{
            try {
                GetUserIP();
            } catch (Exception exp) {
                log.Error("Session_Start: Exception: " + exp.Message);
            }
        }

		/// <summary>
		/// Logs the message of the last server error and, if there is one, the message of its inner
		/// exception. The error itself is left in place.
		/// </summary>
		protected void Application_Error(object sender, EventArgs e)
		{
            try {
                Exception exc = Server.GetLastError();		
                log.Error("startup web app error: " + exc.Message);
                if (exc.InnerException != null) {
                    log.Error("startup web app error: " + exc.InnerException.Message);
                }
            } catch (Exception exp) {
                log.Error("Application_Error: Exception: " + exp.Message);
            }
        }
	}
}
