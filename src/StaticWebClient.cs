/*
 * Sends JSON over HTTP in two blocking ways that share one set of static settings: the `wr*`
 * methods build a fresh `HttpWebRequest` per call through `WrGetClient`, and the `hc*` methods
 * reuse one `HttpClient` that `hcGetClient` rebuilds once it is older than `ResetSeconds`.
 * `InitServicePoint` is meant to run first, since it sets process-wide `ServicePointManager`
 * limits and registers the service points. Every public send method reports through a bool plus
 * `out` status and content strings instead of throwing for the HTTP errors it handles. The
 * credential and header fields are read when a request or client is built, so later changes reach
 * the `hc*` path only after the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ws.velbeto.com {
    public static class StaticWebClient {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(StaticWebClient));
        private static HttpClient _singletonClient = null;
        /// <summary>
        /// Starts far in the past, so the first `hcGetClient` call always passes the age check
        /// before any client exists.
        /// </summary>
        private static DateTime created = DateTime.Parse("01-01-1970");
        /// <summary>
        /// Milliseconds; used as the request timeout on both paths and in the Keep-Alive header
        /// text.
        /// </summary>
        public static int timeout = 5000;
        public static int ResetSeconds = 60;
        public static string UserName = "";
        public static string Password = "";
        public static string BearerToken = "";
        public static string HeaderKey = "";
        public static string HeaderValue = "";
        private static string ProxyAddress = "";

        /// <summary>
        /// Applies process-wide settings, so they affect every `HttpWebRequest` in the process, not
        /// just the ones made here.
        /// </summary>
        public static void InitServicePoint(List<string> spUrls, bool ignoreCertCheck = false) {
            // Increase the max connections servicePoint
            ServicePointManager.MaxServicePoints = Properties.Settings.Default.MaxSpConections + 1;
            ServicePointManager.DefaultConnectionLimit = Properties.Settings.Default.MaxSpConections;

            // Turns TCP keep-alive on, with the first probe after 7200000 ms of idle time (two
            // hours) and probes every 10000 ms after that.
            ServicePointManager.SetTcpKeepAlive(true, 7200000, 10000);
            ServicePointManager.Expect100Continue = false;
            // Disables additional bandwidth reduction measures and increase connections handling
            ServicePointManager.UseNagleAlgorithm = false;
            if (ignoreCertCheck) {
                // Skip revocation list lookups for Http Call, certificates are still validated
                ServicePointManager.CheckCertificateRevocationList = false;
                // This callback replaces any earlier one and accepts a certificate only when
                // `sslPolicyErrors` is `None`.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
            }

            WebProxy webProxyTemp = null;
            if(ProxyAddress != "") {
                webProxyTemp = new WebProxy(ProxyAddress, true);
            }

            // Init the service points
            foreach (string l in spUrls) {
                // Registers a service point for each URL up front so the limits above apply to it;
                // a malformed URL throws `UriFormatException` out of this method and skips the
                // remaining entries.
                _ = ServicePointManager.FindServicePoint(new Uri(l), webProxyTemp);
            }
        }

        /// <summary>
        /// Returns a request with JSON content type, keep-alive, auth and the optional custom
        /// header set, or null after logging if anything throws, such as `Create` rejecting the
        /// URL; callers must check for null.
        /// </summary>
        private static HttpWebRequest WrGetClient(string url, string user = "", string password = "") {
            try {
                HttpWebRequest wReq = (HttpWebRequest)HttpWebRequest.Create(url);
                log.Debug("ServicePoint Name       : " + wReq.ServicePoint.ConnectionName);
                log.Debug("ServicePoint Connections: " + wReq.ServicePoint.CurrentConnections.ToString());
                wReq.ContentType = "application/json; charset=utf-8";
                wReq.KeepAlive = true; // the main point here is keep alive
                wReq.UserAgent = "umgtester";

                string usernameAndPass = "";
                if (UserName.Length > 0) {
                    usernameAndPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("{0}:{1}", UserName, Password)));
                }
                // Per-call credentials override the static `UserName`/`Password`; for example,
                // user "a" and password "b" encode "a:b" as "YTpi". A null password formats as
                // empty, giving "a:".
                if (user.Length > 0) {
                    usernameAndPass = Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("{0}:{1}", user, password)));
                }
                if (usernameAndPass.Length > 0) {
                    wReq.Headers.Add("Authorization", "Basic " + usernameAndPass);
                }

                if (BearerToken.Length > 0) {
                    wReq.Headers.Add("Authorization", "Bearer " + BearerToken);
                }

                // The custom header is added only when both key and value are non-empty.
                if ((HeaderKey.Length > 0 & HeaderValue.Length > 0)) {
                    wReq.Headers.Add(HeaderKey, HeaderValue);
                }
                wReq.Timeout = timeout;
                return wReq;
            } catch (Exception ex) {
                log.Error(string.Format("Get WebReques general error : {0}", ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Send get request
        /// </summary>
        /// <param name="url"></param>
        /// <param name="statusCode"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static bool wrGetJsonString(string url, out string statusCode, out string content, string user = "", string password = "") {
            // The out values start empty so callers see "" rather than a stale value when nothing
            // sets them.
            statusCode = "";
            content = "";
            try {
                HttpWebRequest tWr = WrGetClient(url, user ?? "", password);
                // No request could be built (WrGetClient has logged why)
                if (tWr == null) {
                    return false;
                }
                // `GetResponse` throws `WebException` for non-success statuses, so reaching the
                // body read means the server accepted the request.
                using (HttpWebResponse tR = (HttpWebResponse)tWr.GetResponse()) {
                    using (StreamReader tSr = new StreamReader(tR.GetResponseStream())) {
                        content = tSr.ReadToEnd();
                    }

                    // Holds the enum name, e.g. "OK", not the numeric code.
                    statusCode = tR.StatusCode.ToString();
                }

                // True only on this path; every caught failure falls through to the final `return
                // false`.
                return true;
            } catch (WebException ex) {
                log.Error("SendHttpGet EXCEPTION", ex);
                // An error response still carries a body, so it is returned in `content` with a
                // status such as "NotFound".
                if (ex.Response != null) {
                    using (HttpWebResponse tR = (HttpWebResponse)ex.Response) {
                        using(StreamReader tSr = new StreamReader(tR.GetResponseStream())) {
                            content = tSr.ReadToEnd();
                            log.Error(string.Format("WebException Content : {0}", content));
                            statusCode = tR.StatusCode.ToString();
                        }
                    }
                } else {
                    if (ex.Status == WebExceptionStatus.ProtocolError) {
                        log.Error(string.Format("WebException Code : {0}", ((HttpWebResponse)ex.Response).StatusCode));
                        log.Error(string.Format("WebException Description : {0}", ((HttpWebResponse)ex.Response).StatusDescription));
                        log.Error(string.Format("WebException ContentLength : {0}", ((HttpWebResponse)ex.Response).ContentLength));
                        statusCode = ((HttpWebResponse)ex.Response).StatusCode.ToString();
                    } else {
                        log.Error(string.Format("WebException General : {0}", ex.Message));
                        // With no response, `statusCode` holds the exception message text, so
                        // callers can't assume it is a `HttpStatusCode` name.
                        statusCode = ex.Message;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Send post request
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postString"></param>
        /// <param name="statusCode"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static bool wrPostJsonString(string url, string postString, out string statusCode, out string content, string user = "", string password = "") {
            statusCode = "";
            content = "";
            try {
                HttpWebRequest tWr = WrGetClient(url, user ?? "", password);
                // No request could be built (WrGetClient has logged why)
                if (tWr == null) {
                    return false;
                }
                // Method and `ContentLength` must be set before `GetRequestStream`, because the
                // request becomes fixed once writing starts.
                tWr.Method = "POST";
                byte[] tByteArray = Encoding.UTF8.GetBytes(postString);
                // Uses the UTF-8 byte count, not the character count: "é" is one character but two
                // bytes.
                tWr.ContentLength = tByteArray.Length;
                log.Debug("Send request");
                using (Stream tDataStream = tWr.GetRequestStream()) { tDataStream.Write(tByteArray, 0, tByteArray.Length); }
                log.Debug("Start receiving response");
                using (HttpWebResponse tR = (HttpWebResponse)tWr.GetResponse()) {
                    using (BufferedStream tBp = new BufferedStream(tR.GetResponseStream())) {
                        using (StreamReader tSr = new StreamReader(tBp)) {
                            content = tSr.ReadToEnd();
                        }
                    }

                    statusCode = tR.StatusCode.ToString();
                }
                log.Debug("End receiving response");
                return true;
            } catch (WebException ex) {
                log.Error("SendHttpGet EXCEPTION", ex);
                // Same error handling as the GET variant: the body and status come from the error
                // response when there is one.
                if (ex.Response != null) {
                    using (HttpWebResponse tR = (HttpWebResponse)ex.Response) {
                        using (StreamReader tSr = new StreamReader(tR.GetResponseStream())) {
                            content = tSr.ReadToEnd();
                            log.Error(string.Format("WebException Content : {0}", content));
                            statusCode = tR.StatusCode.ToString();
                        }
                    }
                } else {
                    if (ex.Status == WebExceptionStatus.ProtocolError) {
                        log.Error(string.Format("WebException Code : {0}", ((HttpWebResponse)ex.Response).StatusCode));
                        log.Error(string.Format("WebException Description : {0}", ((HttpWebResponse)ex.Response).StatusDescription));
                        log.Error(string.Format("WebException ContentLength : {0}", ((HttpWebResponse)ex.Response).ContentLength));
                        statusCode = ((HttpWebResponse)ex.Response).StatusCode.ToString();
                    } else {
                        log.Error(string.Format("WebException General : {0}", ex.Message));
                        statusCode = ex.Message;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the shared client, disposing it and building a new one when it is older than
        /// `ResetSeconds`. For example, with 60, a client created at 10:00:00 is reused at 10:00:59
        /// and replaced at 10:01:05. The check is strictly greater than.
        /// </summary>
        private static HttpClient hcGetClient() {
            if ((DateTime.Now - created).TotalSeconds > ResetSeconds) {
                // Renew sometimes the http connection
                if (_singletonClient != null) {
                    log.Debug("httpWebClient: Over time: Close connection");
                    // Requests still in flight on the old client are cancelled before it is
                    // disposed.
                    _singletonClient.CancelPendingRequests();
                    _singletonClient.Dispose();
                    _singletonClient = null;
                } else {
                    log.Debug("httpWebClient: Over time: Is already closed");
                }
            }

            // Init or renew the http client when necessary
            if (_singletonClient == null) {
                log.Debug("httpWebClient: Create new connection");
                HttpClientHandler httpClientHandler = new HttpClientHandler();
                if (ProxyAddress.Length > 0) {
                    // The boolean is bypass-on-local, so local addresses skip this proxy.
                    httpClientHandler.Proxy = new WebProxy(ProxyAddress, false);
                    httpClientHandler.UseProxy = true;
                } else {
                    httpClientHandler.UseProxy = false;
                }
                _singletonClient = new HttpClient(httpClientHandler);

                // The timeout is fixed when the client is created; changing `timeout` affects this
                // path only after the next rebuild.
                _singletonClient.Timeout = TimeSpan.FromMilliseconds(timeout);
                // Add headers
                _singletonClient.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
                // Sends the millisecond value as written, e.g. "timeout=5000".
                _singletonClient.DefaultRequestHeaders.Add("Keep-Alive", "timeout=" + timeout.ToString());

                // Basic Authentication
                if (UserName.Length > 0) {
                    string username = Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("{0}:{1}", UserName, Password)));
                    _singletonClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", username);
                }

                if (BearerToken.Length > 0) {
                    _singletonClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + BearerToken);
                }

                // Header Parameter
                if ((HeaderKey.Length > 0 & HeaderValue.Length > 0)) {
                    // Adds the header without format validation, so custom header names don't
                    // throw; the bool result is ignored.
                    _ = _singletonClient.DefaultRequestHeaders.TryAddWithoutValidation(HeaderKey, HeaderValue);
                }

                // Charset and Media Types
                _singletonClient.DefaultRequestHeaders.Accept.Clear();
                _singletonClient.DefaultRequestHeaders.AcceptCharset.Clear();
                _singletonClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
                _singletonClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                _singletonClient.DefaultRequestHeaders.ExpectContinue = false;
                // Set only on creation, so the age counts from when the client was built, not from
                // its last use.
                created = DateTime.Now;
            }
            return _singletonClient;
        }

        /// <summary>
        /// Blocks on `.Result`. Returns `IsSuccessStatusCode`, but the body is read for any status,
        /// so an error body still reaches `content`.
        /// </summary>
        public static bool hcGetJsonString(string url, out string statusCode, out string content) {
            statusCode = "";
            content = "";
            try {
                HttpResponseMessage resp = hcGetClient().GetAsync(url).Result;
                statusCode = resp.StatusCode.ToString();
                var respContent = resp.Content;
                content = respContent.ReadAsStringAsync().Result;
                return resp.IsSuccessStatusCode;
            } catch (Exception ex) {
                // The first two branches replace the exception text with fixed messages.
                if (ex is TaskCanceledException) {
                    // Client side connection issue
                    statusCode = "Client connection lost";
                } else if (ex is HttpRequestException) {
                    // Client side connection issue
                    statusCode = "Client webserver error";
                } else {
                    statusCode = ex.Message;
                    // A failure raised through `.Result` arrives as an `AggregateException`, so
                    // this branch reports the message of its inner exception instead of the
                    // wrapper's generic text.
                    if (ex.InnerException != null) {
                        statusCode = ex.InnerException.Message;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// POSTs through the shared client and blocks on `.Result`; success and error reporting
        /// match `hcGetJsonString`, except that failures are also logged here.
        /// </summary>
        public static bool hcPostJsonString(string url, string postString, out string statusCode, out string content) {
            statusCode = "";
            content = "";
            try {
                log.Debug("postJsonString: Get the client");
                var httpClient = hcGetClient();
                // Sends the body as UTF-8 with the Content-Type header set to application/json.
                StringContent httpContent = new StringContent(postString, Encoding.UTF8, "application/json");
                HttpResponseMessage resp = httpClient.PostAsync(url, httpContent).Result;
                statusCode = resp.StatusCode.ToString();
                var respContent = resp.Content;
                content = respContent.ReadAsStringAsync().Result;
                return resp.IsSuccessStatusCode;
            } catch (Exception ex) {
                if (ex is TaskCanceledException) {
                    // Client side connection issue
                    statusCode = "Client connection lost";
                } else if (ex is HttpRequestException) {
                    // Client side connection issue
                    statusCode = "Client webserver error";
                } else {
                    statusCode = ex.Message;
                    if (ex.InnerException != null) {
                        statusCode = ex.InnerException.Message;
                    }
                }
                // Only failures are logged on this path; a non-success status that returns
                // normally is not logged.
                log.Error("httpWebClient: statusCode: " + statusCode);
                return false;
            }
        }

    }
}
