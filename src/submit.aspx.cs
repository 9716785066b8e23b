/*
 * Takes a submit request on system/submit and sends it to the SMSC through
 * ScmKanelProxy.submitFunction. It reads the transaction id, short id, sender and recipient from
 * the query string. It decodes the sender and the message text from hex with
 * WsTools.UmgHexStringToUtf16, taking the text from the msg parameter or, when that is absent,
 * from the request body. Optional parameters override the configured defaults for protocol,
 * replace id, validity, delivery report mode, forced UTF-8 and split count. Replies are plain
 * text: OK plus the proxy's result on 200 or 202, otherwise ERROR with a code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ioClasses;
using System.IO;
using log4net;

namespace ws.velbeto.com
{
    public partial class submit : System.Web.UI.Page
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(submit));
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

            log.Info("Send submit message to SMSC");
            try 
            {
                // Stays at 500 when an exception is thrown before a later status is set, so the
                // catch at the end answers with 500.
                Response.StatusCode = 500; //default

                log.Debug("Request URL  : " + Request.RawUrl);
                log.Debug("Request Methode : " + Request.HttpMethod);
                log.Debug("Received submit message");

                log.Debug("Parsing QUERY STRING: " + Request.QueryString.ToString());
                
                String trid = Request.QueryString["trid"];
                String sid = Request.QueryString["sid"];
                String fro = Request.QueryString["fro"];
                String rec = Request.QueryString["rec"];
                
                log.Debug("Convert FROM");
                // The sender arrives hex-encoded, just like the message text.
                fro = WsTools.UmgHexStringToUtf16(fro);

                log.Debug("Request trid      : " + trid);
                log.Debug("Request sid       : " + sid);
                log.Debug("Request from      : " + fro);
                log.Debug("Request recipient : " + rec);
                
                log.Info("ShortID           : " + sid);
                log.Info("SMS Originator    : " + fro);
                
                //get message text 
                string ms = Request.QueryString["msg"];
                string rawContent = "";
                string ms16 = "";
                // Without a msg parameter, the text is read from the POST body. A read or decode
                // failure is only logged and leaves ms16 empty, and the check further down then
                // rejects the request.
                if (String.IsNullOrEmpty(ms))
                {
                    try
                    {
                        log.Debug("POST Content Message text: Binary");
                        //read post content
                        rawContent = new System.IO.StreamReader(HttpContext.Current.Request.InputStream).ReadToEnd();
                        log.Debug("Request content: " + rawContent);
                        ms16 = WsTools.UmgHexStringToUtf16(rawContent);
                    }
                    catch (Exception)
                    {
                        log.Error("Content reading not possible!");
                    }
                }
                else
                {
                    log.Debug("GET Content Message text: Binary");
                    ms16 = WsTools.UmgHexStringToUtf16(ms);
                }

                string mty = Request.QueryString["mty"];
                string rid = Request.QueryString["rid"];
                string vmi = Request.QueryString["vmi"];
                string dlr = Request.QueryString["dlr"];
                string uni = Request.QueryString["uni"];
                string spm = Request.QueryString["spm"];
                string norg = Request.QueryString["norg"];


                //options
                string protocol = "sms"; //default            
                // -1 means no replace id. It stays -1 unless rid parses to a number from 1 to 7.
                int ReplaceId = -1;
                int validMin = Properties.Settings.Default.DefaultValidMin;
                int dlvr = Properties.Settings.Default.DefaultDlr;
                bool forceUtf8 = Properties.Settings.Default.DefaultForceUtf8;
                int maxSMS = Properties.Settings.Default.DefaultMaxSplitSms;

                try {
                    if (!String.IsNullOrEmpty(mty)) {
                        //mty is set in URL
                        protocol = mty;
                    }
                    if (!String.IsNullOrEmpty(rid))
                    {
                        log.Debug("Option set replaceid: " + rid);
                                               
                        // TryParse sets ReplaceId to 0 when it fails. The range check then logs an
                        // error and turns it back to -1. So "3" stays 3, while "9" and "abc" both
                        // end as -1.
                        Int32.TryParse(rid, out ReplaceId);

                        ///<remarks>
                        ///Allowed Replace IDs for UMG to receive:
                        ///0: no replace id, ReplaceIfPresent flag is off 
                        ///1 - 7: valid replace ids ReplaceIfPresent flag is on 
                        /// </remarks>
                        if ((ReplaceId < 1) || (ReplaceId > 7))
                        {
                            if (ReplaceId != -1)
                            {
                                log.Error("Invalid replaceId, must be a value from 1 to 7!");
                            }
                            ReplaceId = -1;
                        }
                    }
                    if (!String.IsNullOrEmpty(vmi))
                    {
                        log.Debug("Option set validmin: " + vmi);
                        //ValidTimeZ. Generic constant for Validity time for message in minutes (From submit time, 
                        //integer 5-4000)" 
                        // a value that is not a number keeps the default
                        validMin = Int32.TryParse(vmi, out int vmiValue) ? vmiValue : validMin;
                    }
                    if (!string.IsNullOrEmpty(dlr))
                    {
                        //dlr : Ask for delivery report after, 0=nothing, 1=Delivered, 2=Received, 4=Undelivered 
                        //format: 16 + Ask for delivery report after, 
                        //dlr = 0 noperm, 1 = DeliveredInternal, 2 = TimedOut(Does not exist), 
                        //3 = DeliveredToPhone, 4 = DeliveredToNetwork, 5 = ConfirmedDelivered,
                        //6 = FailedNotRetrying, 7 = FailedRetrying
                        //Val ::= '0' | '1' | '2' | '3' | '4' | '5' | '6' | '7' | '16' | '17' | '18' | '19' | '20' | 
                        //'21' | '22' | '23'

                        dlvr = Int32.TryParse(dlr, out int dlrValue) ? dlrValue : dlvr;
                    }
                    // Codes 1 to 7 get 16 added, so dlr=1 is sent as 17. Zero, values from 16 to
                    // 23 and any other number pass unchanged. The configured default goes through
                    // the same step when no dlr is given.
                    if ((dlvr > 0) & (dlvr < 8)) {
                        dlvr = dlvr + 16;
                    }
                    //UNI: set charset e.g 0/10
                    if (!String.IsNullOrEmpty(uni)) {
                        log.Debug("Option set uni: " + uni);
                        // Only the exact value "1" sets forced UTF-8. Any other value keeps the
                        // configured default, even when that default is true.
                        if (uni == "1") {
                            forceUtf8 = true;
                        }
                    }
                    //spmsgs
                    if (!String.IsNullOrEmpty(spm)) {
                        // A spm value that is not a number keeps the configured split count.
                        maxSMS = Int32.TryParse(spm, out int spmValue) ? spmValue : maxSMS;
                    }
                } catch (Exception exp) {
                    // Every option read above uses TryParse or a plain assignment, so a failure
                    // here is logged and the values set so far are kept.
                    log.Error("Exception: Conversation by Option", exp);
                }


                
                // The request is rejected only when sid, fro, rec or trid is null, or when the
                // decoded text is empty. A parameter that is present but empty passes this test.
                if ((sid == null) || (fro == null) || (rec == null) || (trid == null) || (ms16 == "")) {

                    if (String.IsNullOrEmpty(sid))
                    {
                        log.Error("Parsing error: Missing Parameter: shortid");
                    }
                    if (String.IsNullOrEmpty(fro))
                    {
                        log.Error("Parsing error: Missing Parameter: from");
                    }
                    if (String.IsNullOrEmpty(rec))
                    {
                        log.Error("Parsing error: Missing Parameter: recipient");
                    }
                    if (String.IsNullOrEmpty(trid))
                    {
                        log.Error("Parsing error: Missing Parameter: trid");
                    }
                    if (String.IsNullOrEmpty(ms16))
                    {
                        log.Error("Parsing error: Missing Parameter (GET or POST): msg");
                    }
                    
                    // Answers 400 in plain text. SuppressContent after Flush stops any further
                    // output.
                    Response.StatusCode = 400;
                    Response.Write("ERROR 501");
                    Response.Flush();
                    Response.SuppressContent = true;
                    return;
                }


                int http_status = 500;
                string resPost = "";
                string statePost = "";
                

                // Every option is passed as resolved above: the query value when it was given and
                // parsed, otherwise the configured default.
                http_status = ScmKanelProxy.submitFunction(
                    rec,
                    sid,
                    fro,
                    trid,
                    ms16,
                    protocol,
                    ReplaceId,
                    validMin,
                    dlvr,
                    forceUtf8,
                    maxSMS,
                    
                    out resPost,
                    out statePost
                    );

                
                // 202 and 200 both answer with 200 and "OK" followed by the proxy's result text.
                // Every other status becomes 402.
                if ((http_status == 202) || (http_status==200)) {
                    log.Debug("Response from SMSC to UMG: OK " + resPost);
                    Response.Write("OK " + resPost);
                    Response.StatusCode = 200;
                } else {
                    log.Error("Error by SMSC connection: Res: " + statePost + " status_code: " + http_status.ToString());
                    Response.Write("ERROR 402: Router connection problem - non valid response");
                    Response.StatusCode = 402;
                }
                // A lost client is only logged; the flush below still runs.
                if (!Response.IsClientConnected) {
                    log.Error("Client is no more connected!");
                }
                Response.Flush();
                Response.SuppressContent = true;
            } catch (Exception exp) {
                log.Error("Submit Exception", exp);
                Response.Write("ERROR 500: EXCEPTION");
            }
        }
    }
}
