// Stand-in for SharePoint's SPDataSource: runs the CAML of SelectCommand over the list and hands the
// rows on as a table, each field under its display name and its internal name, with ID, and
// Attachments as True/False.
using System.Collections;
using System.Data;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Scope is stored but never read by ExecuteSelect in this stub, so it has no effect on which
    /// items come back, unlike SharePoint, where the view's scope decides which folders the query
    /// reaches.
    /// </summary>
    public enum SPDataSourceMode { List }

    public class SPDataSource : DataSourceControl
    {
        private readonly SPDataSourceView view;

        public SPDataSource()
        {
            view = new SPDataSourceView(this);
        }

        public SPDataSourceMode DataSourceMode { get; set; }
        public SPList List { get; set; }
        public string SelectCommand { get; set; }

        public SPDataSourceView GetView()
        {
            return view;
        }

        protected override DataSourceView GetView(string viewName)
        {
            return view;
        }
    }

    public class SPDataSourceView : DataSourceView
    {
        private readonly SPDataSource owner;

        internal SPDataSourceView(SPDataSource owner)
            : base(owner, "")
        {
            this.owner = owner;
        }

        public SPViewScope Scope { get; set; }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            DataTable table = new DataTable();
            foreach (SPField field in owner.List.Fields)
            {
                foreach (string name in new[] { field.Title, field.InternalName })
                {
                    if (!table.Columns.Contains(name))
                    {
                        table.Columns.Add(name);
                    }
                }
            }
            foreach (SPListItem item in Caml.Select(owner.List, owner.SelectCommand ?? ""))
            {
                DataRow row = table.NewRow();
                foreach (SPField field in owner.List.Fields)
                {
                    string text = item.Text(field);
                    row[field.InternalName] = text;
                    row[field.Title] = text;
                }
                table.Rows.Add(row);
            }
            return table.DefaultView;
        }
    }
}
