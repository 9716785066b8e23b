/*
 * Serves the end of the statistics log as plain text, built from the same STA_ file name that
 * Global.logStat writes to. ReadEndTokens does the tail read by scanning backwards from the end of
 * the file for separator bytes. A read failure, such as a missing file, gets a 500 and a short
 * error text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using log4net;

namespace ws.velbeto.com
{
    public partial class readlog : System.Web.UI.Page
    {
        private static readonly log4net.ILog log= log4net.LogManager.GetLogger(typeof(readlog));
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
            try
            {
                // the statistics log as Global.logStat writes it; its last 100 lines
                string logfile = Global.statLogPath + "\\STA_" + Global.statLogFileName;
                // 101 separators are counted because each entry ends in a line break. The 101st
                // break from the end therefore starts the last 100 lines.
                string lines = ReadEndTokens(logfile, 101, Encoding.UTF8, "\n");
                Response.StatusCode = 200;
                Response.ContentType = "text/plain";
                Response.Write(lines);
            }
            catch (Exception exp)
            {
                log.Error("Reading statistics log failed: " + exp.Message);
                Response.StatusCode = 500;
                Response.Write("ERROR: no statistics log");
            }
            Response.Flush();
        }

        /// <summary>
        /// Steps back one separator width at a time from the end of the file, counting positions
        /// whose bytes decode to tokenSeparator. At the numberOfTokens-th match it returns
        /// everything after that match. If the file has fewer matches, the whole file is returned.
        /// </summary>
        public static string ReadEndTokens(string path, long numberOfTokens, Encoding encoding, string tokenSeparator) {

            // The step size is the byte width of a newline in the given encoding: 1 for UTF-8, 2
            // for UTF-16.
            int sizeOfChar = encoding.GetByteCount("\n");
            // Only this array's length matters before the loop; every read overwrites its
            // contents.
            byte[] buffer = encoding.GetBytes(tokenSeparator);


            // read only, beside a writer that holds the file open
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Int64 tokenCount = 0;
                Int64 endPosition = fs.Length;

                // position starts at one step, so the first read covers the final separator-width
                // bytes of the file.
                for (Int64 position = sizeOfChar; position < endPosition; position += sizeOfChar)
                {
                    fs.Seek(-position, SeekOrigin.End);
                    fs.Read(buffer, 0, buffer.Length);

                    if (encoding.GetString(buffer) == tokenSeparator)
                    {
                        tokenCount++;
                        if (tokenCount == numberOfTokens)
                        {
                            // After the matching Read, the stream sits just past the separator, so
                            // this buffer holds exactly the text that follows it.
                            byte[] returnBuffer = new byte[fs.Length - fs.Position];
                            fs.Read(returnBuffer, 0, returnBuffer.Length);
                            return encoding.GetString(returnBuffer);
                        }
                    }
                }
                // handle case where number of tokens in file is less than numberOfTokens
                fs.Seek(0, SeekOrigin.Begin);
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                return encoding.GetString(buffer);
            }
        }
    }
}
