/*
 * Rewrites group header text on SharePoint grid rows when grouping is on: it takes the row's group
 * field value, strips any leading "id;#" part and HTML-encodes it, optionally prefixing the group
 * field's display name or field name. The base class builds the row first, and then only an
 * existing header is replaced.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Microsoft.SharePoint;
using System.Xml.XPath;
using System.Web;
using Microsoft.SharePoint.Utilities;
using System.Resources;
using Microsoft.SharePoint.Administration;
using System.Web.Configuration;

namespace IxsaTra
{
    public class MySPGridView : SPGridView
    {
        protected override void OnRowCreated(GridViewRowEventArgs args)
        {
            base.OnRowCreated(args);

            // Data rows leave here when grouping is off, and other row types pass but do nothing,
            // since the next check only handles data rows.
            if (args.Row.RowType == DataControlRowType.DataRow && !AllowGrouping) 
                return;

            if (args.Row.RowType == DataControlRowType.DataRow)
            {
                SPGridViewRow spGridViewRow;
                object currentGroupField = DataBinder.GetPropertyValue(args.Row.DataItem, GroupField);
                string val = string.Empty;

                if (currentGroupField == null) 
                    return;

                spGridViewRow = args.Row as SPGridViewRow;
                if (spGridViewRow == null) 
                    return;

                // Only rows whose header text is already non-null get rewritten.
                if (spGridViewRow.HeaderText != null)
                {
                        val = currentGroupField.ToString();

                        int sharpIndex = val.IndexOf(";#");

                        // "3;#Sales" gives index 1 and becomes "Sales"; a value starting with ";#"
                        // stays whole because the test is > 0.
                        if (sharpIndex > 0)
                        {
                            val = val.Substring(sharpIndex + 2);
                        }
                    
                    if (DisplayGroupFieldName)
                    {

                        if (!String.IsNullOrEmpty(GroupFieldDisplayName))
                        {
                            spGridViewRow.HeaderText = SPHttpUtility.HtmlEncode(GroupFieldDisplayName);
                        }
                        else
                        {
                            spGridViewRow.HeaderText = SPHttpUtility.HtmlEncode(GroupField);
                        }

                        // With display name "Dept" and value "Sales" the header becomes "Dept :
                        // Sales"; each part is encoded before joining.
                        spGridViewRow.HeaderText = spGridViewRow.HeaderText + " : " + SPHttpUtility.HtmlEncode(val);
                    }
                    else
                    {
                        spGridViewRow.HeaderText = SPHttpUtility.HtmlEncode(val);
                    }
                }
            }

        } 

    }
}
