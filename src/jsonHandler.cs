using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using log4net;

namespace ws.velbeto.com
{
    /// <summary>
    /// Json.NET writes these property names unchanged, so renaming one changes the field name in
    /// the JSON.
    /// </summary>
    public class ScmJsonSmsSubmit
    {
        public string msgType { get; set; }
        public int maxMsgParts { get; set; }
        public int replaceId { get; set; }
        public int dlrMask { get; set; }
        public bool unicode { get; set; }
        public int validity { get; set; }
        public IList<string> recipients { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// One per-recipient entry inside ScmJsonState.properties.
    /// </summary>
    public class ScmJsonStateProperties
    {
        public string MSISDN { get; set; }
        public string recipientTrId { get; set; }
        public string statusDetails { get; set; }
        public string statusMessage { get; set; }
        public int statusCode { get; set; }
    }
    public class ScmJsonState
    {
        public int statusCode { get; set; }
        public string statusDetails { get; set; }
        public string statusMessage { get; set; }
        public IList<ScmJsonStateProperties> properties { get; set; }
    }

    public class ScmJsonErrorMessage
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public string errorDetails { get; set; }
    }

    public class jsonHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(jsonHandler));

        public static string createSubmitErrorMessage(int erCode, string erMessage, string erDetail)
        {

            ScmJsonErrorMessage root =
                new ScmJsonErrorMessage()
                {
                    errorCode = erCode,
                    errorMessage = erMessage,
                    errorDetails = erDetail
                };

            // serialize
            string stRes = JsonConvert.SerializeObject(root, new JsonSerializerSettings()
            { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });

            log.Debug("ScmJsonErrorMessage: " + stRes);

            return stRes;
        }
        /// <summary>
        /// Always reports 500, both at top level and in one placeholder property entry with empty
        /// fields; the caller's text goes into statusMessage, and statusDetails is fixed to "tbd".
        /// </summary>
        public static string createErrorMessage(string text)
        {
            // property content 1
            ScmJsonStateProperties prop = new ScmJsonStateProperties()
            {
                MSISDN = "",
                statusCode = 500,
                recipientTrId = "",
                statusDetails = "",
                statusMessage = ""
            };
            List<ScmJsonStateProperties> lstp = new List<ScmJsonStateProperties>();
            lstp.Add(prop);

            // generate json data
            ScmJsonState root =
                new ScmJsonState()
                {
                    properties = lstp,
                    statusCode = 500,
                    statusDetails = "tbd",
                    statusMessage = text
                };

            // serialize
            string stRes = JsonConvert.SerializeObject(root, new JsonSerializerSettings()
            { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });

            log.Debug("createErrorMessage: " + stRes);

            return stRes;
        }

        /// <summary>
        /// properties is null, which Json.NET writes as "properties":null under these settings
        /// instead of leaving the field out.
        /// </summary>
        public static string createOkMessage(string text)
        {

            // generate json data
            ScmJsonState root =
                new ScmJsonState()
                {
                    properties = null,
                    statusCode = 200,
                    statusDetails = "",
                    statusMessage = text
                };

            // serialize
            string stRes = JsonConvert.SerializeObject(root, new JsonSerializerSettings()
            { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });

            log.Debug("createOkMessage: " + stRes);

            return stRes;
        }

        /// <summary>
        /// Wraps the single target in a recipients list; ForceUtf8 maps to unicode, ValidMinutes to
        /// validity and optMaxSplitSms to maxMsgParts. Unlike the other helpers, the result is not
        /// logged.
        /// </summary>
        public static string createSubmitMessage(string text, string target, bool ForceUtf8,
                                                    int ValidMinutes, int optDlrMask,
                                                    string optMsgType, int optReplaceId, int optMaxSplitSms)
        {
            // submitted
            ScmJsonSmsSubmit root =
                new ScmJsonSmsSubmit()
                {
                    msgType = optMsgType,
                    replaceId = optReplaceId,
                    maxMsgParts = optMaxSplitSms,
                    dlrMask = optDlrMask,
                    unicode = ForceUtf8,
                    validity = ValidMinutes,
                    recipients = new List<string>() { target },
                    msg = text
                };

            // serialize
            string stRes = JsonConvert.SerializeObject(root, new JsonSerializerSettings()
            { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });

            return stRes;
        }
    }
}
