/*
 * Shows a placeholder box in the designer because the extender renders nothing visible.
 */
namespace BindExtenderWebControl
{
    using System.Web.UI.Design;

    internal class BindExtenderDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            return CreatePlaceHolderDesignTimeHtml( "数据自动绑定扩展控件。" );
        }
    }
}
