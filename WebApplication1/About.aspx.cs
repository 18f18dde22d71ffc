/*
 * Code-behind for a page whose load handler does nothing.
 */
using System;
using System.Web.UI;

namespace WebApplication1
{
    public class About : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
