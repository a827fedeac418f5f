// Stand-in for ASP.NET's WebPart, compiled into IxsaTra.dll: Mono's own cannot host the part
// (its Direction throws, its Controls are not in the page's tree, SetPersonalizationDirty throws).
// Only what the web part calls.
namespace System.Web.UI.WebControls.WebParts
{
    public class WebPart : Panel, INamingContainer
    {
        private string title = "";

        public virtual string Title
        {
            get { return title; }
            set { title = value ?? ""; }
        }

        // As ASP.NET's Part does, so that post data, events and view state reach the child controls.
        public override ControlCollection Controls
        {
            get
            {
                EnsureChildControls();
                return base.Controls;
            }
        }

        public virtual EditorPartCollection CreateEditorParts()
        {
            return new EditorPartCollection();
        }

        // There is no personalization store on this host: nothing to mark.
        protected void SetPersonalizationDirty()
        {
        }
    }
}
