/*
 * Renders the help page and, on each load, writes the ProviderApiPath setting as text into three
 * page controls.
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
    public class help : System.Web.UI.Page
    {
        protected HtmlGenericControl l1;
        protected HtmlGenericControl l2;
        protected HtmlGenericControl l3;

        private static bool isDebug = Properties.Settings.Default.Debug;
        private static readonly ILog log = LogManager.GetLogger(typeof(help));

        protected override void OnInit(EventArgs e)
        {
        }

        // default path for provider GW
        private static string sproviderPath = ws.velbeto.com.Properties.Settings.Default.ProviderApiPath;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (isDebug) Global.GetUserIP();

            // InnerText sets text rather than markup, so the path appears literally in all three
            // controls.
            l1.InnerText = sproviderPath;
            l2.InnerText = sproviderPath;
            l3.InnerText = sproviderPath;
        }
    }
}
