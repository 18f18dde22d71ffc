/*
 * Code-behind for the master page, declaring the controls its markup uses: head and main content
 * placeholders, a script manager, a login view, and home and about links. Its load handler does
 * nothing.
 */
using System;
using System.Web.UI;

namespace WebApplication1
{
    public partial class SiteMaster : MasterPage
    {
        protected System.Web.UI.WebControls.ContentPlaceHolder HeadContent;
        protected System.Web.UI.ScriptManager MasterPageScriptManager;
        protected System.Web.UI.WebControls.LoginView HeadLoginView;
        protected System.Web.UI.HtmlControls.HtmlAnchor HeadHomeLink;
        protected System.Web.UI.HtmlControls.HtmlAnchor HeadAboutLink;
        protected System.Web.UI.WebControls.ContentPlaceHolder MainContent;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
