<%@ Page Language="C#" %>
<%@ Register TagPrefix="wp" Namespace="System.Web.UI.WebControls.WebParts" Assembly="IxsaTra" %>
<%@ Register TagPrefix="ae" Namespace="IxsaTra" Assembly="IxsaTra" %>
<%-- The example site's page: it does SharePoint's part for the web part, no more. --%>
<script runat="server">
    // SharePoint connects a filter web part to the directory; here the provider hands on the
    // query string's "connected" value, a whole number as a number (as a list's ID field gives it).
    class QueryStringField : System.Web.UI.WebControls.WebParts.IWebPartField
    {
        public System.ComponentModel.PropertyDescriptor Schema
        {
            get { return null; }
        }

        public void GetFieldValue(System.Web.UI.WebControls.WebParts.FieldCallback callback)
        {
            string value = HttpContext.Current.Request.QueryString["connected"];
            int number;
            callback(int.TryParse(value, out number) ? (object)number : value);
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Directory.SetConnectionInterface(new QueryStringField());
    }

    // The tool pane is SharePoint's: in edit mode the page renders the part's editor parts itself.
    protected override void OnPreRenderComplete(EventArgs e)
    {
        base.OnPreRenderComplete(e);
        if (Manager.DisplayMode != WebPartManager.EditDisplayMode)
        {
            return;
        }
        System.IO.StringWriter text = new System.IO.StringWriter();
        foreach (Control part in Directory.CreateEditorParts())
        {
            part.RenderControl(new HtmlTextWriter(text));
        }
        ToolPane.Text = "<div class='ms-ToolPaneBody'>" + text + "</div>";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>AE Employee Directory</title>
<%-- SharePoint's page scripts keep this list of functions to run on load. --%>
<script type="text/javascript">var _spBodyOnLoadFunctionNames = [];</script>
</head>
<body>
<form id="form1" runat="server">
<wp:WebPartManager ID="Manager" runat="server" />
<ae:AlneTor ID="Directory" runat="server" ListName="Staff"
    Template="Picture;Last Name;First Name;Job Title;Department;Office;E-Mail;#Work Phone"
    HeaderText="Staff directory: [NbrRows] people" SearchFilter="Last Name;@Office" AZColumn="Last Name"
    AlternateRowColor="#f0f4f8" DefaultThumbnail="/Staff Photos/nobody.png?name={Last Name}" ThumbnailHeight="48"
    ExportEnabled="true" PrintButton="true" AddNewItem="true" />
<asp:Literal ID="ToolPane" runat="server" />
</form>
</body>
</html>
