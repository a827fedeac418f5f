// Stand-in for ASP.NET's WebPartManager, compiled into IxsaTra.dll: Mono has none.
// The host page holds one; the page is in edit mode when its query string says DisplayMode=Design,
// as SharePoint's edit link does.
namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode();
        public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode();

        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        public WebPartDisplayMode DisplayMode
        {
            get { return Page.Request.QueryString["DisplayMode"] == "Design" ? EditDisplayMode : BrowseDisplayMode; }
        }
    }

    public class WebPartDisplayMode
    {
    }
}
