/*
 * On first load, builds a one-row table of a user ID and name, binds it to a BindExtender, and on
 * a button click passes a new User to the extender's CreateObject method. The table's column names
 * match the User property names.
 */
using System;
using BindExtenderWebControl;

namespace WebApplication1
{
    public partial class _Default : System.Web.UI.Page
    {
        protected BindExtender BindExtender1;
        protected System.Web.UI.WebControls.TextBox txtID;
        protected System.Web.UI.WebControls.TextBox txtName;
        protected System.Web.UI.WebControls.Button btnCreateObject;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The table is built and bound only on the first request. Postbacks skip this block.
            if (!this.IsPostBack)
            {

                System.Data.DataTable dt = new System.Data.DataTable();
                // Column names are spelled exactly like the User properties UserID and UserName.
                dt.Columns.Add(new System.Data.DataColumn("UserID",typeof(string)));
                dt.Columns.Add(new System.Data.DataColumn("UserName", typeof(string)));
                System.Data.DataRow dr = dt.NewRow();
                dr["UserID"] = "123";
                dr["UserName"] = "SampleUser";
                dt.Rows.Add(dr);
                BindExtender1.DataSource = dt;
                BindExtender1.DataBind();
            }
        }

        protected void btnCreateObject_Click(object sender, EventArgs e)
        {
            User user = new User();
            // The as cast yields null if CreateObject returns anything other than a User, and the
            // result replaces the instance created above.
            user = BindExtender1.CreateObject(user) as User;
        }
    }

     /// <summary>
     /// A plain holder whose two string properties read and write backing fields with no checks.
     /// </summary>
     class User
    {
        private string userID;
        private string userName;

        public string UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                this.userID = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }
    }
}
