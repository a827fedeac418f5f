// Stand-in for SharePoint's SPGridView: a GridView that, with AllowGrouping, puts one leading column
// before the fields, creates its rows as SPGridViewRow, gives the first row of each run of equal
// GroupField values that value as HeaderText before the row's RowCreated handlers run, and renders a
// row that has a HeaderText below a group header row.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class SPGridView : GridView
    {
        private string lastGroup;

        public SPGridView()
        {
            DisplayGroupFieldName = true;
        }

        public bool AllowGrouping { get; set; }
        public bool AllowGroupCollapse { get; set; }
        public string GroupField { get; set; }
        public string GroupDescriptionField { get; set; }
        public string GroupFieldDisplayName { get; set; }
        public bool DisplayGroupFieldName { get; set; }

        protected override void OnDataBinding(EventArgs e)
        {
            if (AllowGrouping && (Columns.Count == 0 || !(Columns[0] is TemplateField)))
            {
                Columns.Insert(0, new TemplateField());
            }
            lastGroup = null;
            base.OnDataBinding(e);
        }

        protected override GridViewRow CreateRow(int rowIndex, int dataSourceIndex, DataControlRowType rowType, DataControlRowState rowState)
        {
            return new SPGridViewRow(rowIndex, dataSourceIndex, rowType, rowState);
        }

        protected override void OnRowCreated(GridViewRowEventArgs e)
        {
            SPGridViewRow row = e.Row as SPGridViewRow;
            if (AllowGrouping && row != null && row.RowType == DataControlRowType.DataRow && row.DataItem != null)
            {
                string group = Convert.ToString(DataBinder.GetPropertyValue(row.DataItem, GroupField));
                if (group != lastGroup)
                {
                    row.HeaderText = group;
                }
                lastGroup = group;
            }
            base.OnRowCreated(e);
        }
    }

    public class SPGridViewRow : GridViewRow
    {
        public SPGridViewRow(int rowIndex, int dataItemIndex, DataControlRowType rowType, DataControlRowState rowState)
            : base(rowIndex, dataItemIndex, rowType, rowState)
        {
        }

        public string HeaderText { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (HeaderText != null)
            {
                writer.Write("<tr class=\"ms-gb\"><td colspan=\"" + Cells.Count + "\">" + HeaderText + "</td></tr>");
            }
            base.Render(writer);
        }
    }
}
