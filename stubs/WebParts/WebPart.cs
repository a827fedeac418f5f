// Stand-in for ASP.NET's WebPart, compiled into IxsaTra.dll: Mono's own cannot host the part
// (its Direction throws, its Controls are not in the page's tree, SetPersonalizationDirty throws).
// Only what the web part calls.
using System.Threading;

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

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.PreRenderComplete += EndIfEnded;
        }

        // Mono does not always raise Response.End's abort again at the end of the catch block that
        // caught it (the part ends its downloads inside its own try/catch): end the request here, so that
        // the page does not render after the file.
        private void EndIfEnded(object sender, EventArgs e)
        {
            if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
            {
                Page.Response.End();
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
