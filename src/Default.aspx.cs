/*
 * Backs the default page, which does nothing on load; it only exposes the Debug setting as a
 * public static flag.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ws.velbeto.com
{
    public class _default : System.Web.UI.Page
    {
        public static bool isDebug = Properties.Settings.Default.Debug;
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }
}
