/*
 * Stateless helpers that normalise phone numbers and sender names into the platform's address
 * forms, convert text to and from the platform's four-hex-digits-per-code-unit encoding, and mask
 * text for log lines. Both public HTTP helpers funnel into SendHttp, which hands every response to
 * ReadResponse, including HTTP error responses. Callers therefore get a body string back rather
 * than an exception for an error status. SendMailEx and CheckValidMailDomain serve mail delivery.
 * The two readiness checks read host and port from application settings and probe them with a
 * one-second TCP connect. The only shared state is the logger.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using log4net;

namespace ioClasses
{
    /// <summary>
    /// Helpers shared by the pages: the platform's address and text encodings, plain HTTP calls to
    /// the platform, mail sending and the service checks of the health page.
    /// </summary>
    public static class WsTools
    {
        /// <summary>
        /// One logger for every helper; HTTP, mail and port-check failures are logged here and
        /// turned into return values instead of being thrown.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(WsTools));

        /// <summary>
        /// Uri.EscapeDataString percent-encodes every character outside the unreserved set, so a
        /// space becomes %20, not '+'; a null value throws ArgumentNullException.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// MSISDN without plus: separators dropped, a leading "+" or "00" removed.
        /// </summary>
        public static string getValidMsisdnNoPlus(string msisdn)
        {
            // Trims, then deletes whitespace, '-', '/', '(' and ')': " +41 79 000 00 80" becomes
            // "+41790000080"; a null msisdn throws at Trim.
            string s = Regex.Replace(msisdn.Trim(), @"[\s\-/()]", "");
            // Removes one leading '+' or one leading "00", so the example ends as "41790000080".
            return Regex.Replace(s, @"^(\+|00)", "");
        }

        /// <summary>
        /// Address as the platform keeps it: numbers as "00" + MSISDN, alphanumeric senders as
        /// GSM alphanumeric address of up to 11 characters.
        /// </summary>
        public static string getValidMsisdnOrAlphaUmg(string address)
        {
            // Any ASCII letter makes the address alphanumeric; digits with separators take the
            // number path.
            if (Regex.IsMatch(address, "[A-Za-z]"))
            {
                // Alphanumeric senders are cut to their first 11 characters and otherwise kept as
                // given, with no trimming or separator removal.
                return address.Length > 11 ? address.Substring(0, 11) : address;
            }
            // Numbers are normalised first, so "+41790000080", "0041790000080" and "41790000080"
            // all become "0041790000080".
            return "00" + getValidMsisdnNoPlus(address);
        }

        /// <summary>
        /// Platform text encoding: each UTF-16 code unit as 4 upper-case hex digits.
        /// </summary>
        public static string UnicodeToUmgHexString(string text)
        {
            // Capacity is exact: four output characters per input code unit.
            StringBuilder sb = new StringBuilder(text.Length * 4);
            foreach (char c in text)
            {
                // "X4" pads to four upper-case digits, so 'ä' (0xE4) gives "00E4"; a character
                // outside the BMP arrives as two surrogate code units and yields two groups.
                sb.Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        public static string UmgHexStringToUtf16(string hex)
        {
            // Null passes through as null; an empty string gives an empty result.
            if (hex == null) return null;
            StringBuilder sb = new StringBuilder(hex.Length / 4);
            // Reads four digits at a time; a length not divisible by 4 makes the last Substring
            // throw ArgumentOutOfRangeException, and a non-hex digit makes Convert.ToInt32 throw
            // FormatException.
            for (int i = 0; i < hex.Length; i += 4)
            {
                // Each group becomes one UTF-16 code unit, so "0048" gives 'H' and two groups
                // written from a surrogate pair rebuild the original character.
                sb.Append((char)Convert.ToInt32(hex.Substring(i, 4), 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops what a failed UTF-8 decode leaves in a text: U+FFFD and lone surrogates.
        /// </summary>
        public static string Utf8ToUnicode(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            // Uses an index rather than foreach because a valid pair consumes two positions.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A high surrogate is kept only when the next unit is a low surrogate; both are
                // then appended and ++i skips the low one so it is not judged again as lone.
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    sb.Append(c).Append(text[++i]);
                }
                else if (c != '\uFFFD' && !char.IsSurrogate(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// One-line log text: everything outside printable ASCII, and ';', written as \uXXXX.
        /// </summary>
        public static string UnicodeMaskBody(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c < ' ' || c > '~' || c == ';') sb.Append("\\u" + ((int)c).ToString("X4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static string SendHttpGet(string url, ref string state, int timeoutMs, bool flag, string user, string password)
        {
            // GET without a body; state receives the response's status name or, when no response
            // arrived, the error message.
            return SendHttp("GET", url, null, ref state, timeoutMs, user, password);
        }

        public static string SendHttpPost(string url, string content, int timeoutMs, string contentMode, bool flag, string user, string password)
        {
            // The status name lands in this local and is dropped, so the caller sees only the
            // body, which may be the error body of a failed status.
            string state = "";
            return SendHttp("POST", url, content, ref state, timeoutMs, user, password);
        }

        /// <summary>
        /// Returns the response body, or the error body of an HTTP error status; state is the
        /// status name ("OK"), or the error message when no response came.
        /// </summary>
        private static string SendHttp(string method, string url, string content, ref string state, int timeoutMs, string user, string password)
        {
            try
            {
                // WebRequest.Create throws UriFormatException for a malformed URL; only
                // WebException is caught below, so that exception reaches the caller.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = method;
                // The timeout is in milliseconds and covers GetRequestStream and GetResponse;
                // expiry surfaces as a WebException without a response.
                req.Timeout = timeoutMs;
                if (!string.IsNullOrEmpty(user))
                {
                    // Credentials go out with the first request as a Basic header, user and
                    // password joined by ':' and UTF-8 encoded before Base64; a null or empty user
                    // sends none.
                    req.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                }
                if (content != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(content);
                    req.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength is the UTF-8 byte count, not the character count, so "ä"
                    // counts 2.
                    req.ContentLength = body.Length;
                    // The request stream must be written and closed before GetResponse is called.
                    using (Stream rs = req.GetRequestStream()) { rs.Write(body, 0, body.Length); }
                }
                // Success statuses return here; for error statuses HttpWebRequest throws a
                // WebException, handled below.
                return ReadResponse((HttpWebResponse)req.GetResponse(), ref state);
            }
            catch (WebException ex)
            {
                log.Error(method + " " + url + " failed: " + ex.Message);
                // No response object means no HTTP answer came at all (timeout, refused
                // connection, failed name lookup); state and return value are then the same
                // message.
                if (ex.Response == null)
                {
                    state = ex.Message;
                    return ex.Message;
                }
                // An HTTP error status still carries a response, so its body and status name (e.g.
                // "NotFound") come back as for success; only state tells them apart.
                return ReadResponse((HttpWebResponse)ex.Response, ref state);
            }
        }

        private static string ReadResponse(HttpWebResponse resp, ref string state)
        {
            // Disposing the response closes its stream; both usings run even if ReadToEnd throws.
            using (resp)
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                // State is set before the body is read and holds the enum name, such as "OK" or
                // "BadRequest". The reader decodes UTF-8 unless a byte-order mark says otherwise,
                // whatever charset the response declares.
                state = resp.StatusCode.ToString();
                return sr.ReadToEnd();
            }
        }

        public static bool CheckValidMailDomain(string address, string dnsServer)
        {
            try
            {
                // The domain is everything after the first '@'; without '@' IndexOf gives -1 and
                // the whole address is resolved as a host name. The domain counts as valid when
                // the resolver returns at least one address.
                return Dns.GetHostAddresses(address.Substring(address.IndexOf('@') + 1)).Length > 0;
            }
            catch (Exception ex)
            {
                // Unresolvable names, an empty host and null input (failing at IndexOf) all land
                // here and count as invalid, logged at Info rather than Error.
                log.Info("Mail domain of " + address + " not resolved: " + ex.Message);
                return false;
            }
        }

        public static bool SendMailEx(string server, int port, string from, string fromDisplay, bool ssl, string to, string cc,
            string subject, string body, ref string response, bool isHtml, string replyTo)
        {
            try
            {
                // Both are disposed after sending, so each call opens and closes its own SMTP
                // connection.
                using (MailMessage mail = new MailMessage())
                using (SmtpClient client = new SmtpClient(server, port))
                {
                    // The display name is encoded as UTF-8, so non-ASCII names survive in the
                    // header.
                    mail.From = new MailAddress(from, fromDisplay, Encoding.UTF8);
                    // MailAddressCollection.Add accepts a comma-separated list; a malformed
                    // address throws FormatException here, before any connection, and ends in the
                    // generic catch.
                    mail.To.Add(to);
                    // Cc and Reply-To are optional; null or empty leaves them off.
                    if (!string.IsNullOrEmpty(cc)) mail.CC.Add(cc);
                    if (!string.IsNullOrEmpty(replyTo)) mail.ReplyToList.Add(replyTo);
                    mail.Subject = subject;
                    mail.SubjectEncoding = Encoding.UTF8;
                    mail.Body = body;
                    mail.BodyEncoding = Encoding.UTF8;
                    mail.IsBodyHtml = isHtml;
                    client.EnableSsl = ssl;
                    // Send blocks until the server accepts or refuses the message.
                    client.Send(mail);
                    // On success the response text is built here, not read from the server.
                    response = "250 mail sent to " + to;
                    return true;
                }
            }
            catch (SmtpException ex)
            {
                // SmtpException carries the server status, written as its enum name before the
                // message.
                response = ex.StatusCode + ": " + ex.Message;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad address or an unreachable server, gives just
                // the message.
                response = ex.Message;
            }
            // Both failure paths fall through to here, log and return false.
            log.Error("SendMailEx to " + to + ": " + response);
            return false;
        }

        public static bool IsLocalUmgBackendReady(bool flag)
        {
            // The setting holds host and port as "host:port".
            string hostPort = ws.velbeto.com.Properties.Settings.Default.UmgApiHostPort;
            // Splitting at the last ':' keeps the port as the final segment. Without a ':'
            // Substring gets length -1 and throws, and a non-numeric port makes int.Parse throw;
            // neither is caught here.
            int i = hostPort.LastIndexOf(':');
            return IsPortOpen(hostPort.Substring(0, i), int.Parse(hostPort.Substring(i + 1)));
        }

        public static bool IsLocalSmtpServiceRunning(bool flag)
        {
            // Readiness means only that the configured SMTP host accepts TCP connections; no SMTP
            // dialogue takes place.
            return IsPortOpen(ws.velbeto.com.Properties.Settings.Default.SmtpServer, ws.velbeto.com.Properties.Settings.Default.SmtpPort);
        }

        private static bool IsPortOpen(string host, int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Waits at most 1000 ms: Wait returns false on timeout, while a refused or
                    // unresolvable connection faults the task and Wait throws AggregateException,
                    // caught below. Disposing the client closes the probe connection.
                    return client.ConnectAsync(host, port).Wait(1000) && client.Connected;
                }
            }
            catch (Exception ex)
            {
                log.Error("Port check " + host + ":" + port + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
