/*
 * Rewrites each cell of a bound grid row from raw list text into display HTML. For the header row
 * it applies an optional style from application settings to the header cells and their sort links.
 * For a data row it first reads the item ID from the row's last configured column, then walks the
 * configured columns in order and picks one rendering branch per column: by column identity
 * (image, detail view, username, ID, presence, attachments), or else by the cell text's shape and
 * the column's format string. The arrays columns, colType, formats, lookups and styles are all
 * indexed by the same column position, while the cell position shifts by one when grouping adds a
 * leading cell. A failure in one column is caught and appended to lit, and the remaining columns
 * still render; the trace and fullTrace flags append diagnostic HTML to traceLog.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Configuration;
using System.Resources;
using System.Globalization;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
namespace IxsaTra
{
    public partial class AlneTor : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Runs once per grid row after data binding, so the cell Text it reads is the bound,
        /// HTML-encoded field text, and whatever it writes back is rendered as raw markup. Only
        /// header and data rows are touched; footer, pager and other row types pass through
        /// unchanged.
        /// </summary>
        protected void gv_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
			if (e.Row.RowType == DataControlRowType.Header)
			{
				// The style comes from the AESD_Headerstyle application setting and is read again
				// for each header row; when the key is missing or empty the header keeps the
				// grid's own styling and no sort link is touched.
				string headerstyle = System.Configuration.ConfigurationSettings.AppSettings["AESD_Headerstyle"];
                if (!string.IsNullOrEmpty(headerstyle))
                {
                    // The index loop covers cells 0 to columns.Length-1 only, while the foreach
                    // below visits every cell of the header row.
                    for (int k = 0; k < columns.Length; k++)
                    {
                        e.Row.Cells[k].Attributes.Add("style", headerstyle);
                    }
                    // Sortable headers render a link inside the cell, so the style is set on that
                    // link as well, so that the link text carries the style and not only the cell
                    // around it.
                    foreach (TableCell theCell in e.Row.Cells)
                    {
                        if (theCell.HasControls())
                        {
                            // The direct cast expects the first child control of a header cell
                            // that has controls to be the sort LinkButton.
                            LinkButton theLink = (LinkButton)theCell.Controls[0];
                            if (theLink != null)
                            {
                                theLink.Attributes.Add("style", headerstyle);
                            }
                        }
                    }
                }
			}
            else if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // fullTrace adds a marker for each data row to traceLog and enables the detailed
                // per-column lines below; trace alone gives the shorter ID and value lines.
                if (fullTrace) { traceLog += "<li><b>RowDataBound</b>"; }
                // The item ID is taken from the last configured column before any cell is
                // rewritten; the hide-ID branch further down blanks that same cell for display.
                // Example: with five columns and no grouping, the ID is read from cell 4.
                string id = e.Row.Cells[columns.Length-1].Text;
                if (gridView.AllowGrouping)
                {
                    // Grouping puts an extra cell at the front of each data row, so every column
                    // sits one cell to the right; with five columns the ID then comes from cell 5.
                    id = e.Row.Cells[columns.Length].Text;
                }
                if (trace) { traceLog = traceLog + "<li>ID=" + id; }
                // Columns are rendered strictly in order, so when a column's template reads
                // another column's cell, columns to its left already hold rendered markup while
                // columns to its right still hold bound text.
                for (int i = 0; i < columns.Length; i++)
                {
                    // datafield stays empty except in the detail-view branch, where it tags an
                    // error message in the catch with '/detailview'.
                    string datafield = "";
                    try
                    {
                        // p is the cell index for column i: the same number without grouping and
                        // one more with it, e.g. column 2 is cell 3 when grouping is on.
                        int p = i;
                        if (gridView.AllowGrouping)
                        {
                            p = i + 1;
                        }
                        // Every data cell is vertically centered before any branch runs, including
                        // cells that stay empty or are blanked later.
                        e.Row.Cells[p].Style.Add("vertical-align", "middle");
                        if (fullTrace) { traceLog = traceLog + "<br>" + columns[i] + "/" + colType[i] ; }
                        // celltext is a working copy of the bound text; branches parse and trim it
                        // and then overwrite the cell's Text with markup built from it.
                        string celltext = e.Row.Cells[p].Text;
                        // The image column is the only branch that runs on an empty cell, so that
                        // a default thumbnail can still be shown; every other branch below
                        // requires non-empty text.
                        if (columns[i] == AESDImageColumn)
                        {
                            string pref = "";
                            // A format starting with '=detailpopup' wraps the picture in the
                            // detail popup link instead of the photo dialog. After the '=' is
                            // dropped, anything after a '/' picks the popup template, e.g.
                            // '=detailpopup/Card' gives pref 'detailpopup/Card' and template
                            // 'Card'; without '/' the default detailPopupTemplate is used.
                            if (formats[i].StartsWith("=detailpopup"))
                            {
                                pref = formats[i].Substring(1);
                                // {id} in the detailPopup pattern is filled with this row's item
                                // ID and {template} with the chosen template; the result is the
                                // rest of an opening anchor tag, so '<a ' is put in front here and
                                // the closing '</a>' is added when the cell is wrapped below.
                                string popup = detailPopup.Replace("{id}", id);
                                string template = detailPopupTemplate;
                                if (pref.Contains("/"))
                                {
                                    template = pref.Substring(pref.IndexOf("/") + 1);
                                }
                                pref = "<a "+ popup.Replace("{template}", template);
                            }
                            // '&nbsp;' is what the grid shows for an empty bound value, so it
                            // counts as no picture and falls through to the default thumbnail.
                            if (!String.IsNullOrEmpty(celltext) && celltext != "&nbsp;")
                            {
                                if (trace) { traceLog = traceLog + "<br>Picture=" + celltext; }
                                // With imageLibrary set, the cell holds a lookup value 'ID;#text'
                                // into that library; the number before ';#' selects the library
                                // item, and its FileRef field, the file's server-relative URL,
                                // becomes the image source. Example: '12;#photo.jpg' loads item 12
                                // of the library.
                                if (!string.IsNullOrEmpty(imageLibrary))
                                {
                                    //picture is an ID
                                    int pos = celltext.IndexOf(";#");
                                    // pos > 0 needs at least one character before ';#'; a value
                                    // without that separator is used directly as the image source.
                                    // A non-numeric prefix makes Int32.Parse throw, which the
                                    // per-column catch records.
                                    if (pos > 0)
                                    {
                                        celltext = celltext.Substring(0, pos);
                                        pos = Int32.Parse(celltext);
                                        SPList imlib = myWeb.Lists[imageLibrary];
                                        SPListItem dw = imlib.GetItemById(pos);
                                        celltext = dw["FileRef"].ToString();
                                        if (trace) { traceLog = traceLog + ":" + celltext; }
                                    }
                                }
                                else
                                {
                                    //picture is an URL
                                    int pos = celltext.IndexOf(",");
                                    // A URL field value has the form 'url, description'; only the
                                    // part before the first comma is kept, e.g. '/img/a.jpg,
                                    // Photo' becomes '/img/a.jpg'.
                                    if (pos >= 0)
                                    {
                                        celltext = celltext.Substring(0, pos);
                                    }
                                    // A remaining 'prefix;#value' form is reduced to the text
                                    // after the first ';#'.
                                    pos = celltext.IndexOf(";#");
                                    if (pos > 0)
                                    {
                                        celltext = celltext.Substring(celltext.IndexOf(";#") + 2);
                                    }
                                }
                                string himg = "";
                                // A thumbHeight of 0 writes no height attribute, so the image
                                // keeps its natural size; any other value is written as an
                                // attribute, e.g. 60 gives ' height=60'.
                                if (thumbHeight != 0)
                                {
                                    himg = " height=" + thumbHeight;
                                }
                                // picSty is appended verbatim inside the img tag after the height
                                // attribute.
                                e.Row.Cells[p].Text = "<img class=AESDimage border=0 src='" + celltext + "'" + himg + picSty + ">";
                                // Without a detail popup prefix, the picture gets a link that
                                // opens the image URL itself in a SharePoint modal dialog titled
                                // 'Photo'.
                                if (string.IsNullOrEmpty(pref))
                                {
                                    pref = @"<a onclick=""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + celltext + @"', title:'Photo'})}tdql1();"" href='#'>";
                                }
                            }
                            else if (!string.IsNullOrEmpty(_DefaultThumbnail))
                            {
                                // No picture in the cell: the configured default thumbnail is
                                // shown with the same height rule; without one the cell keeps its
                                // original empty text.
                                string himg = "";
                                if (thumbHeight != 0)
                                {
                                    himg = " height=" + thumbHeight;
                                }
                                e.Row.Cells[p].Text = "<img class=AESDimage src='" + _DefaultThumbnail + "' border=0" + himg + picSty + ">";
                            }
                            // The wrap runs after both picture branches, so a detailpopup prefix
                            // also wraps the default thumbnail; if neither branch ran, the prefix
                            // wraps whatever text the cell already had.
                            if (!string.IsNullOrEmpty(pref))
                            {
                                e.Row.Cells[p].Text = pref + e.Row.Cells[p].Text + "</a>";
                            }
                        }
                        else if (!string.IsNullOrEmpty(celltext))
                        {
                            // Detail-view column, used only when a detail view target is
                            // configured; datafield is set first so that an exception in this
                            // branch is tagged in the error message.
                            if (columns[i] == detailViewColumn && !string.IsNullOrEmpty(detailView))
                            {
                                datafield = "/detailview";
                                // The 'detailpopup' setting (any letter case) builds the same
                                // popup link as the image branch, always with the default
                                // template, around the untrimmed cell text.
                                if (detailView.ToLower() == "detailpopup")
                                {
                                    string popup = detailPopup.Replace("{id}", id);
                                    e.Row.Cells[p].Text = "<a " + popup.Replace("{template}", detailPopupTemplate) + celltext + "</a>";
                                }
                                else
                                {
                                    // Any other setting is either the keyword 'detailview' or
                                    // 'editview', which go to listViewUrl or listEditUrl with
                                    // '?ID=', or a custom page that gets id, list and, when
                                    // siteName is set, site parameters. Example: a custom page
                                    // with item 7 of list 'Staff' and no site gives
                                    // '<page>?id=7&list=Staff'.
                                    string url = detailView;
                                    // The Source parameter carries the current page URL; it is
                                    // only appended by the plain link at the end of this branch.
                                    string queryst = "&Source=" + pageURL;
                                    if (detailView.ToLower() == "detailview")
                                    {
                                        url = listViewUrl + "?ID=" + id;
                                    }
                                    else if (detailView.ToLower() == "editview")
                                    {
                                        url = listEditUrl + "?ID=" + id;
                                    }
                                    else
                                    {
                                        string xsite = "";
                                        if (!string.IsNullOrEmpty(siteName))
                                        {
                                            xsite = "&site=" + siteName;
                                        }
                                        url = url + "?id=" + id + "&list=" + listName + xsite;
                                    }
                                    // Lookup text 'ID;#value' is cut to the value, and where ',#'
                                    // follows at a later position only the segment after the last
                                    // ',#' is kept, so the link shows the readable part rather
                                    // than the raw encoded value.
                                    int j = celltext.IndexOf(";#");
                                    if (j > 0)
                                    {
                                        celltext = celltext.Substring(j + 2);
                                    }
                                    if (celltext.Contains(",#"))
                                    {
                                        j = celltext.LastIndexOf(",#");
                                        if (j > 0)
                                        {
                                            celltext = celltext.Substring(j + 2);
                                        }
                                    }
                                    // A format starting with '=' replaces the link text with the
                                    // literal that follows it, e.g. format '=Open' shows 'Open' on
                                    // every row while the link still targets each row's item.
                                    if (formats[i].StartsWith("="))
                                    {
                                        celltext = formats[i].Substring(1);
                                    }
                                    // In isSPFx mode the link is built from the list root folder
                                    // URL and the item ID, not from the url computed above;
                                    // openpopup selects a call to the top window's AEViewItem
                                    // function, otherwise an openItem call to the AEDetailView
                                    // layouts page.
                                    if (isSPFx)
                                    {
                                        // MakeFullUrl turns the list root folder's server-relative
                                        // URL into an absolute URL, which both script calls
                                        // receive as a string argument.
                                        string _sourceServerRelativeUrl = mySite.MakeFullUrl(myList.RootFolder.ServerRelativeUrl);
                                        if (openpopup)
                                        {
                                            string jsCmd = "window.top.AEViewItem('" + _sourceServerRelativeUrl + "'," + id + ")";
                                            e.Row.Cells[p].Text = "<a style='cursor:pointer' onclick=\"" + jsCmd + "\">" + celltext + "</a>";
                                        }
                                        else
                                        {
                                            // '&' in the page URL is written as %26 so that the
                                            // Source value stays a single parameter inside the
                                            // AEDetailView URL instead of splitting into extra
                                            // parameters.
                                            string queryS = "&Source=" + pageURL.Replace("&","%26");                                        
                                            string open = "openItem('/_layouts/15/AEDetailView.aspx?url=" + _sourceServerRelativeUrl + "&itemid=" + id + "&IsDlg=1&IsSPFx=1&ifr=" + ifr + queryS + "&hh=0');";
                                            e.Row.Cells[p].Text = "<a href='#' onclick=\"" + open + "\">" + celltext + "</a>";
                                        }
                                    }
                                    else if (detailViewPopup)
                                    {
                                        // detailViewPopup opens the url in a modal dialog titled
                                        // popupTitle plus ' - ' plus the cell text; apostrophes in
                                        // that text are replaced by %27 and encoded '&#39;' by an
                                        // acute accent, so neither ends the single-quoted
                                        // JavaScript title string.
                                        string clicky = "onclick=" + @"""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + url + "', title:'" + popupTitle + " - " + celltext.Replace("'", "%27").Replace("&#39;","´")+@"'})}tdql1();"" href=""#"">";
                                        // The edit form instead gets a fixed 'Edit' title and a
                                        // dialogReturnValueCallback that refreshes the page with
                                        // the dialog result, so a saved edit shows up in the grid.
                                        if (detailView.ToLower() == "editview")
                                        {
                                            clicky = @"onclick=""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + url + @"', title:'Edit', dialogReturnValueCallback:function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();"" href='#'>";
                                        }
                                        e.Row.Cells[p].Text = "<a " + clicky + celltext + "</a>";
                                    }
                                    else
                                    {
                                        // Plain link with the Source parameter appended; every url
                                        // built above already contains '?', so the leading '&' of
                                        // queryst continues an existing query string.
                                        e.Row.Cells[p].Text = "<a href='" + url + queryst + "'>" + celltext + "</a>";
                                    }
                                    // No-wrap keeps the detail link on one line and is applied
                                    // only in this non-SPFx, non-detailpopup path; the detailpopup
                                    // setting never reaches it.
                                    if (detailViewNoWrap)
                                    {
                                        e.Row.Cells[p].Wrap = false;
                                    }
                                }
                            }
                            else if (i == usernameColumn)
                            {
                                // usernameColumn is compared with the column index i, not with a
                                // column name. If the cell text equals userName ignoring case, the
                                // cell becomes an edit pencil linking to the item's edit form with
                                // the Source parameter; for any other user the cell is emptied, so
                                // only the row whose username column matches the current user
                                // shows the pencil.
                                if (trace) { traceLog = traceLog + "<br>Username:" + userName + "|" + celltext; }
                                if (userName.ToLower() == celltext.ToLower())
                                {
                                    string pencil = "";
                                    // Version 15 and later serve the pencil icon from the layouts
                                    // images folder; older versions get it as the embedded web
                                    // resource 'IxsaTra.edit.gif' from the assembly of this web
                                    // part's type.
                                    if (SPVersion >= 15)
                                    {
                                        pencil = "/_layouts/15/images/IxsaTra/edit.gif";
                                    }
                                    else
                                    {
                                        pencil = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "IxsaTra.edit.gif");
                                    }
                                    e.Row.Cells[p].Text = "<a href='" + listEditUrl + "?ID=" + id + "&Source=" + pageURL + "'><img src='" + pencil + "' border=0 title='edit profile..'></a>";
                                }
                                else
                                {
                                    e.Row.Cells[p].Text = "";
                                }                                
                            }
                            else if (columns[i] == idColumn && editButton)
                            {
                                // ID column with editButton on: the cell text itself is used as
                                // the item ID and the cell becomes a pencil opening the edit form
                                // in a modal dialog that refreshes the page when it closes.
                                string pencil = "";
                                if (SPVersion >= 15)
                                {
                                    pencil = "/_layouts/15/images/IxsaTra/edit.gif";
                                }
                                else
                                {
                                    pencil = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "IxsaTra.edit.gif");
                                }
                                string clicky = "onclick=" + @"""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + listEditUrl + "?ID=" + celltext + @"', title:'Edit', dialogReturnValueCallback:function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();"" href='#'>";
                                e.Row.Cells[p].Text = "<a " + clicky + "<img src='" + pencil + "' border=0 title='edit..'></a>";
                            }
                            else if (i == presenceColumn)
                            {
                                // Apostrophes get a backslash because the value is placed inside
                                // the single-quoted IMNRC argument of the markup below.
                                celltext = celltext.Replace("'", "\\'");   //escape apostrophe
                                // Pre-15 presence markup: an img whose onload handler calls IMNRC
                                // with the cell value; the value is also part of the img id with
                                // the prefix 'AEEDWP_pawn_'.
                                string showoffpawn = "<span><img border=0 height=\"12\" src=\"/_layouts/images/imnhdr.gif\" onload=\"IMNRC('" + celltext + "')\" ShowOfflinePawn=\"1\" alt=\"presence info\" id=\"AEEDWP_pawn_" + celltext + "\" >&nbsp;</span>";
                                if (SPVersion >= 15)
                                {
                                    // pawnID is a field, not a local, so it keeps counting across
                                    // all rows and the Person branch below, and each presence img
                                    // in one render gets a distinct 'imn_' id.
                                    pawnID++;
                                    showoffpawn = "<span class='ms-imnSpan'><a class='ms-imnlink ms-spimn-presenceLink' onclick='IMNImageOnClick(event);return false;' href='#'><span class='ms-spimn-presenceWrapper ms-imnImg ms-spimn-imgSize-10x10'><img name='imnmark' title='' class='ms-spimn-img ms-spimn-presence-offline-10x10x32' id='imn_" + pawnID + ",type=smtp' alt='Offline' src='/_layouts/15/images/spimn.png' sip='" + celltext + "' showofflinepawn='1'></span></a></span>";
                                }
                                // The presence markup replaces the cell text completely; the value
                                // only survives inside the attributes.
                                e.Row.Cells[p].Text = showoffpawn;
                            }
                            else if (columns[i] == attachmentColumn || colType[i] == "Attachments")
                            {
                                // Attachment column or any column typed 'Attachments': the
                                // '=detailpopup' prefix is prepared exactly as in the image branch
                                // before the attachment is looked up.
                                string pref = "";
                                if (formats[i].StartsWith("=detailpopup"))
                                {
                                    pref = formats[i].Substring(1);
                                    string popup = detailPopup.Replace("{id}", id);
                                    string template = detailPopupTemplate;
                                    if (pref.Contains("/"))
                                    {
                                        template = pref.Substring(pref.IndexOf("/") + 1);
                                    }
                                    pref = "<a "+ popup.Replace("{template}", template);
                                }
								
                                bool foundit = false;
                                // A cell value of 'True' marks an item with attachments. The
                                // Attachments collection is scanned for the first entry whose path
                                // contains '/<id>/', with slashes on both sides so that ID 7
                                // matches '.../7/a.png' but not '.../17/a.png'. Any other value
                                // skips the scan and goes straight to the default thumbnail.
                                if (celltext == "True")    //Picture => True
                                {
                                    if (trace) { traceLog = traceLog + "<br>Picture ID=" + id; }
                                    foreach (string at in Attachments)
                                    {
                                        if (at.Contains("/"+id+"/"))
                                        {
                                            string himg = "";
                                            if (thumbHeight != 0)
                                            {
                                                himg = " height=" + thumbHeight;
                                            }
                                            // Apostrophes are percent-encoded so the path cannot
                                            // end the single-quoted src attribute or the dialog
                                            // URL string.
                                            string atesc = at.Replace("'", "%27");
                                            // A PDF attachment shows a PDF icon that opens the
                                            // file in a new window and gets no photo dialog; a
                                            // detailpopup prefix, if set, still wraps the icon
                                            // link.
                                            if (at.EndsWith(".pdf"))
                                            {
                                                e.Row.Cells[p].Text = "<a href='" + atesc + "' target=_blank><img border=0 src='/_layouts/images/icpdf.png'></a>";
                                            }
                                            else
                                            {
                                                e.Row.Cells[p].Text = "<img class=AESDimage border=0 src='" + atesc + @"'" + himg + picSty + ">";
                                                if (string.IsNullOrEmpty(pref))
                                                {
                                                    // Without a detail popup prefix, an image attachment
                                                    // opens in a modal dialog titled 'Photo', the same
                                                    // as the image column.
                                                    pref = @"<a onclick=""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + atesc + @"', title:'Photo'})}tdql1();"" href='#'>";
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(pref))
                                            {
                                                e.Row.Cells[p].Text = pref + e.Row.Cells[p].Text + "</a>";
                                            }
                                            // Only the first matching attachment is rendered;
                                            // break stops the scan so later matches are ignored.
                                            foundit = true;
                                            break;
                                        }
                                    }
                                }
                                // No attachment was rendered, either because the cell was not
                                // 'True' or because no path matched: the default thumbnail is used
                                // if configured, otherwise the cell is emptied.
                                if (!foundit)
                                {
                                    if (!string.IsNullOrEmpty(_DefaultThumbnail))
                                    {
                                        string dth = _DefaultThumbnail;
                                        // '{Column}' placeholders in the default thumbnail URL are
                                        // filled with that column's cell text from the same row,
                                        // e.g. '/img/{Dept}.png' with Dept 'HR' gives
                                        // '/img/HR.png'.
                                        if (dth.Contains("{"))
                                        {
                                            for (int f = 0; f < columns.Length; f++)
                                            {
                                                if (dth.Contains("{" + columns[f] + "}"))
                                                {
                                                    // The placeholder's column gets the same grouping
                                                    // shift as p; a column to the left of the current
                                                    // one may already hold rendered markup instead of
                                                    // its bound text.
                                                    int fp = f;
                                                    if (gridView.AllowGrouping)
                                                    {
                                                        fp++;
                                                    }
                                                    dth = dth.Replace("{" + columns[f] + "}", e.Row.Cells[fp].Text);
                                                }
                                            }
                                        }
                                        string himg = "";
                                        if (thumbHeight != 0)
                                        {
                                            himg = " height=" + thumbHeight;
                                        }
                                        e.Row.Cells[p].Text = "<img border=0 src='" + dth + "' border=0" + himg + picSty + ">";
                                        if (!string.IsNullOrEmpty(pref))
                                        {
                                            e.Row.Cells[p].Text = pref + e.Row.Cells[p].Text + "</a>";
                                        }
                                    }
                                    else
                                    {
                                        e.Row.Cells[p].Text = "";
                                    }
                                }
                            }
                            else
                            {
                                    // General case: the branches below are tried in this order on
                                    // the cell text and the column format, and the first match
                                    // wins. URLs are checked first, so a URL cell never reaches
                                    // the format branches further down and is handled by its own
                                    // '=' format logic.
                                    if (celltext.Length > 7 && (celltext.Substring(0, 7) == "http://" || celltext.Substring(0, 8) == "https://" || celltext.StartsWith("file://")))
                                    {
                                        string tt = "";
                                        // A URL value 'url, description' is split at the last
                                        // comma: tt gets the description after the comma and its
                                        // following space, and celltext keeps the URL, e.g.
                                        // '<url>, Home' gives tt 'Home'.
                                        int k = celltext.LastIndexOf(",");
                                        if (k >= 0)
                                        {
                                            tt = celltext.Substring(k + 2);
                                            celltext = celltext.Substring(0, k);
                                        }

                                        // '=photo' renders the URL as an image; any other '='
                                        // format is a template in which {v} is replaced by the
                                        // URL.
                                        bool isphoto  = (formats[i] == "=photo");

                                        if (formats[i].StartsWith("=") && !isphoto) //-> Format
                                        {
                                            string addString = formats[i].Substring(1);
                                            e.Row.Cells[p].Text = addString.Replace("{v}", celltext);
                                        }
                                        else if (celltext.ToLower().EndsWith(".gif") || celltext.ToLower().EndsWith(".jpg") || celltext.ToLower().EndsWith(".png") || celltext.ToLower().EndsWith(".jpeg") || isphoto)
                                        {
                                            // URLs ending in .gif, .jpg, .png or .jpeg (any letter
                                            // case), or columns formatted '=photo', render as an
                                            // img with the thumbnail height and picSty.
                                            string himg = "";
                                            if (thumbHeight != 0)
                                            {
                                                himg = " height=" + thumbHeight;
                                            }
                                            e.Row.Cells[p].Text = "<img src='" + celltext + "'" + himg + picSty + ">";
                                        }
                                        else
                                        {
                                            // Other URLs become a link opening in a new window.
                                            // localeString[2] supplies the link content; when it
                                            // ends in .gif, .jpg or .png it is an icon, used as
                                            // the image path if it contains '/', or taken from the
                                            // layouts images folder if it is a bare file name.
                                            string text2 = localeString[2];
                                            if (text2.EndsWith(".gif") || text2.EndsWith(".jpg") || text2.EndsWith(".png"))
                                            {
                                                if (text2.Contains("/"))
                                                {
                                                    text2 = "<img src='" + text2 + "' border=0 title='visit..'>";
                                                }
                                                else
                                                {
                                                    text2 = "<img src='/_layouts/15/images/" + text2 + "' border=0 title='visit..'>";
                                                }
                                            }
                                            else
                                            {
                                                // For a text link, the URL's description replaces
                                                // the locale text unless it is empty or itself
                                                // starts with 'http'; an ellipsis is always
                                                // appended, e.g. description 'Home' shows 'Home…'.
                                                if (!string.IsNullOrEmpty(tt) && !tt.StartsWith("http"))
                                                {
                                                    text2 = tt;
                                                }
                                                text2 += "&hellip;";
                                            }
                                            e.Row.Cells[p].Text = "<a href='" + celltext + "' target=_blank>" + text2 + "</a>";
                                        }
                                    }
                                    else if (celltext.StartsWith(";#") && celltext.EndsWith(";#"))   //MLUs
                                    {
                                        // Multi-value text ';#a;#b;#' is shown one value per line:
                                        // ';#' becomes '|', the outer bars are trimmed, and the
                                        // inner ones turn into line breaks, giving 'a<br/>b'.
                                        celltext = celltext.Replace(";#", "|");
                                        celltext = celltext.Trim('|');
                                        celltext = celltext.Replace("|", "<br/>");
                                        e.Row.Cells[p].Text = celltext;
                                    }
                                    else if (celltext.Contains(",#"))   //Person or Group
                                    {
                                        // Text containing ',#' is split on commas: the first part
                                        // holds 'ID;#name' and the third part, without its first
                                        // character, becomes the presence account. Example:
                                        // '5;#Ann,#x,#acc' splits into '5;#Ann', '#x', '#acc',
                                        // giving the name 'Ann' and the account 'acc'.
                                        if (trace) { traceLog = traceLog + "<br>Person or Group=" + celltext; }
                                        string[] parts = celltext.Split(',');
                                        int pid = -1;
                                        string pname = parts[0];
                                        if (trace) { traceLog = traceLog + "<br>Person Name=" + pname; }
                                        // pname is cut to the text after ';#'; a non-numeric
                                        // prefix makes Int32.Parse throw, which the per-column
                                        // catch records.
                                        int pos = pname.IndexOf(";#");
                                        if (pos > 0)
                                        {
                                            if (trace) { traceLog = traceLog + "<br>Person ID=" + pname.Substring(0, pos); }
                                            pid = Int32.Parse(pname.Substring(0, pos));
                                            pname = pname.Substring(pos + 2);
                                            if (trace) { traceLog = traceLog + "<br>Person ID=" + pid; }

                                        }
                                        string paccname = parts[2].Substring(1);
                                        // The same two presence markups as the presence column are
                                        // built here, with the img id prefix 'AELSWP_pawn_' and
                                        // the shared pawnID counter for version 15 and later.
                                        string showoffpawn = "<span><img border=0 height=\"12\" src=\"/_layouts/images/imnhdr.gif\" onload=\"IMNRC('" + paccname + "')\" ShowOfflinePawn=\"1\" alt=\"presence info\" id=\"AELSWP_pawn_" + paccname + "\" >&nbsp;</span>";
                                        if (SPVersion >= 15)
                                        {
                                            pawnID++;
                                            showoffpawn = "<span class='ms-imnSpan'><a class='ms-imnlink ms-spimn-presenceLink' onclick='IMNImageOnClick(event);return false;' href='#'><span class='ms-spimn-presenceWrapper ms-imnImg ms-spimn-imgSize-10x10'><img name='imnmark' title='' class='ms-spimn-img ms-spimn-presence-offline-10x10x32' id='imn_" + pawnID + ",type=smtp' alt='Offline' src='/_layouts/15/images/spimn.png' sip='" + paccname + "' showofflinepawn='1'></span></a></span>";
                                        }
                                        // Any '=' format shows only the presence icon; otherwise
                                        // the icon and the name are kept on one line with nobr.
                                        if (formats[i].StartsWith("="))
                                        {
                                            e.Row.Cells[p].Text = showoffpawn;
                                        }
                                        else
                                        {
                                            e.Row.Cells[p].Text = "<nobr>" + showoffpawn + "&nbsp;" + pname + "</nobr>";
                                        }

                                    }
                                    else if (celltext.Contains("@") && celltext.Contains(".") && !celltext.Contains(" ") && celltext.Length < 50)
                                    {
                                        string emailIcon = "";
                                        if (SPVersion >= 15)
                                        {
                                            emailIcon = "/_layouts/15/images/IxsaTra/email.png";
                                        }
                                        else
                                        {
                                            emailIcon = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "IxsaTra.email.png");
                                        }
                                        string showemail = "<img src='" + emailIcon + "' hspace=9 border=0>";
                                        if (showPlainEmail)
                                        {
                                            showemail = celltext;
                                        }
                                        // With encryptEmail the mailto link is not written; each
                                        // character code is lowered by one and the result is
                                        // passed to a doMail script call, e.g. 'ab@c' becomes
                                        // '`a?b'.
                                        if (encryptEmail)
                                        {
                                            string emailA = "";
                                            for (int k = 0; k < celltext.Length; k++)
                                            {
                                                char d = celltext[k];
                                                emailA = emailA + (char)(--d);
                                            }
                                            e.Row.Cells[p].Text = "<a href='javascript:doMail(\"" + emailA + "\")'>" + showemail + "</a>";
                                        }
                                        else
                                        {
                                            e.Row.Cells[p].Text = "<a href='mailto:" + celltext + "'>" + showemail + "</a>";
                                        }
                                    }
                                    else if (i == columns.Length - 1)
                                    {   //hide ID
                                        // The last configured column holds the ID read at the top,
                                        // so its cell is blanked; this is reached only if no
                                        // earlier text-shape test matched, and with grouping p
                                        // points at the very cell the ID was read from.
                                        e.Row.Cells[p].Text = "";
                                    }
                                    else if (formats[i] == "=date")
                                    {
                                        // '=date' cuts an 'x;#' prefix and shows a parseable value
                                        // in the current culture's short date pattern ('{0:d}');
                                        // text that does not parse is left as bound.
                                        int pos = celltext.IndexOf(";#");
                                        if (pos > 0)
                                        {
                                            celltext = celltext.Substring(celltext.IndexOf(";#") + 2);
                                        }
                                        DateTime txtDT;
                                        if (DateTime.TryParse(celltext, out txtDT))
                                        {
                                            e.Row.Cells[p].Text = string.Format("{0:d}", txtDT);
                                        }
                                    }
                                    else if (formats[i] == "=verbosedate")
                                    {
                                        DateTime txtDT;
                                        if (DateTime.TryParse(celltext, out txtDT))
                                        {
                                            // '=verbosedate' shows the difference between the date
                                            // and now as text from SPUtility.TimeDeltaAsString,
                                            // with its 'No Date' result shown as 'Today';
                                            // unparseable text stays as bound.
                                            string delta = SPUtility.TimeDeltaAsString(txtDT, DateTime.Now);
                                            if (delta == "No Date")
                                            {
                                                delta = "Today";
                                            }
                                            e.Row.Cells[p].Text = delta;
                                        }
                                    }
                                    else if (formats[i] == "=vcard")
                                    {
                                        // '=vcard' ignores the cell value and renders a vCard icon
                                        // that posts back with event target '__VCARD' and the
                                        // row's item ID as the argument, then clears the
                                        // _spFormOnSubmitCalled flag and returns false to cancel
                                        // the link's navigation.
                                        string js = "onclick=\"javascript:__doPostBack('__VCARD', '" + id + "');_spFormOnSubmitCalled=false;javascript:return false;\"";
                                        e.Row.Cells[p].Text = "<a " + js + " href='#'><img src='/_layouts/15/images/IxsaTra/vcard.gif' style='vertical-align:middle' border=0 title='vCard..'></a>";
                                    }
                                    else if (formats[i] == "=base64")
                                    {
                                        // '=base64' writes the text straight into an img src, so
                                        // the cell is expected to hold a complete image source; an
                                        // empty cell ('&nbsp;') is left alone.
                                        if (celltext != "&nbsp;")
                                        {
                                            string himg = "";
                                            if (thumbHeight != 0)
                                            {
                                                himg = " height=" + thumbHeight;
                                            }
                                            e.Row.Cells[p].Text = "<img class=AESDimage border=0 src='" + celltext + "'" + himg + picSty + ">";
                                        }
                                    }
                                    else if (formats[i].StartsWith("=lookup"))
                                    {
                                        // '=lookup' turns 'ID;#text' into a link that opens
                                        // lookups[i] with that ID in a 'Details' dialog; a value
                                        // without ';#' after at least one character stays
                                        // unchanged.
                                        if (celltext != "&nbsp;")
                                        {
                                            int pos = celltext.IndexOf(";#");
                                            if (pos > 0)
                                            {
                                                string itemID = celltext.Substring(0, pos);
                                                celltext = celltext.Substring(pos + 2);
                                                // A multi-value lookup looks like '1;#A;#2;#B'.
                                                // After the first ID is cut off, 'A;#2;#B' splits on
                                                // '#' into 'A;', '2;', 'B': entry 0 is the first
                                                // title, and the following entries come in ID and
                                                // title pairs, which the loop steps through two at a
                                                // time. Result: links 'A' (ID 1) and 'B' (ID 2),
                                                // separated by ', '.
                                                if (celltext.Contains(";#"))    //MLU
                                                {
                                                    if (trace) { traceLog += "<br>MLU="; }
                                                    string[] itemIDs = celltext.Split('#');

                                                    string display = "<a " + @"onclick=""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + lookups[i] + "?ID=" + itemID + @"', title:'Details'})}tdql1();"" href=""#"">" + itemIDs[0].TrimEnd(';') + "</a>";
                                                    celltext = "";
                                                    for (int j = 1; j < itemIDs.Length; j = j + 2)
                                                    {
                                                        itemID =  itemIDs[j].TrimEnd(';', '#');
                                                        if (trace) { traceLog = traceLog + "|" + itemID; }
                                                        display = display + ", <a " + @"onclick=""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + lookups[i] + "?ID=" + itemID + @"', title:'Details'})}tdql1();"" href=""#"">" + itemIDs[j+1].TrimEnd(';') + "</a>";
                                                    }
                                                    e.Row.Cells[p].Text = display;
                                                }
                                                else
                                                {
                                                    string clicky = "onclick=" + @"""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + lookups[i] + "?ID=" + itemID + @"', title:'Details'})}tdql1();"" href=""#"">";
                                                    e.Row.Cells[p].Text = "<a " + clicky + celltext + "</a>";
                                                }
                                            }
                                        }
                                    }
                                    else if (formats[i].StartsWith("=dialog:"))
                                    {
                                        // '=dialog:' uses the rest of the format as a dialog URL
                                        // with {v} as the value, taken after any 'x;#' prefix;
                                        // text after a '|' becomes the link text. Example:
                                        // '=dialog:/p.aspx?q={v}|Open' with 'X' opens
                                        // '/p.aspx?q=X' under 'Open'.
                                        if (celltext != "&nbsp;")
                                        {
                                            int pos = celltext.IndexOf(";#");
                                            if (pos > 0)
                                            {
                                                celltext = celltext.Substring(celltext.IndexOf(";#") + 2);
                                            }
                                            string url = formats[i].Substring(8).Replace("{v}", celltext);
                                            string celltext2 = celltext;
                                            pos = url.IndexOf("|");
                                            if (pos > 0)
                                            {
                                                celltext2 = url.Substring(pos + 1);
                                                url = url.Substring(0, pos);
                                            }
                                            string clicky = "onclick=" + @"""javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + url + "', title:'" + popupTitle+@"'})}tdql1();"" href=""#"">";
                                            e.Row.Cells[p].Text = "<a " + clicky + celltext2 + "</a>";
                                        }
                                    }
                                    else if (formats[i].StartsWith("#"))
                                    {
                                        // A format starting with '#' marks a phone column:
                                        // phoneMask, when set, is a link template with {v} as the
                                        // number; otherwise a tel: link is built with spaces
                                        // removed, e.g. '012 345' links to 'tel:012345'.
                                        if (!string.IsNullOrEmpty(phoneMask))
                                        {
                                            e.Row.Cells[p].Text = "<a href='" + phoneMask.Replace("{v}", celltext) + "'>" + celltext + "</a>";
                                        }
                                        else
                                        {
                                            e.Row.Cells[p].Text = "<a href='tel:" + celltext.Replace(" ","") + "'>" + celltext + "</a>";
                                        }
                                    }
                                    else if (formats[i].StartsWith("="))
                                    {
                                        // Generic '=' template. A ';#' prefix is first cut from
                                        // the value, then special forms are converted: an image
                                        // file name becomes an img titled with the value, 'photo'
                                        // an image of the value, '@pattern' the value with regex
                                        // matches removed, '#fmt' a .NET format of the value, and
                                        // 'detailpopup[/template]' the popup link; any other text
                                        // is used as is.
                                        if (celltext != "&nbsp;")
                                        {
                                            if (trace) { traceLog = traceLog + "<br>Format (" + columns[i] + ")" + formats[i].Replace("<", "&lt;").Replace(">","&gt;") + "|" + celltext; }
                                            if (celltext.Contains(";#"))
                                            {
                                                int pos = celltext.IndexOf(";#");
                                                celltext = celltext.Substring(pos + 2);
                                            }
                                            string addString = formats[i].Substring(1);
                                            // For an image template the value appears only in the
                                            // title, through the '{v}' that is filled in below.
                                            if (addString.EndsWith(".gif") || addString.EndsWith(".jpg") || addString.EndsWith(".png") || addString.EndsWith(".jpg"))
                                            {
                                                addString = "<img src='" + addString + "' border=0 title='{v}'>";
                                            }
                                            else if (addString == "photo")
                                            {
                                                string himg = "";
                                                if (thumbHeight != 0)
                                                {
                                                    himg =  " height=" + thumbHeight;
                                                }
                                                addString = "<img class=AESDimage src='" + celltext + @"' border=0 title='Photo'" + himg + picSty + ">";
                                            }
                                            else if (addString.StartsWith("@"))        //RegExp to remove text
                                            {
                                                // '@' followed by a regular expression removes every
                                                // match from the value, e.g. '@\s*\(.*\)' turns 'Ann
                                                // (HR)' into 'Ann'.
                                                string removeTXT = addString.Substring(1);
                                                addString = System.Text.RegularExpressions.Regex.Replace(celltext, removeTXT, string.Empty);
                                            }
                                            else if (addString.StartsWith("#"))        //Formatting cells
                                            {
                                                addString = addString.Substring(1);
                                                // '#D…' parses the value as an integer and pads it,
                                                // e.g. '#D4' turns '42' into '0042'; non-integer
                                                // text is shown unchanged.
                                                if (addString.StartsWith("D"))
                                                {
                                                    int x = 0;
                                                    if (Int32.TryParse(celltext, out x))	//leading zero
                                                    {
                                                        addString = String.Format("{0:"+addString+"}", x); 
                                                    }
                                                    else
                                                    {
                                                        addString = celltext;
                                                    }
                                                }
                                                else
                                                {
                                                    // Other '#' formats try a number first, parsed with
                                                    // the invariant culture so '.' is the decimal point,
                                                    // and right-align the cell, e.g. '#N2' turns
                                                    // '1234.5' into '1,234.50' under an English culture.
                                                    // Failing that the value is tried as a date in the
                                                    // current culture; failing both it is shown as is
                                                    // and a trace line notes the error.
                                                    double y = 0;
                                                    if (double.TryParse(celltext, NumberStyles.Any ,CultureInfo.InvariantCulture, out y))
                                                    {
                                                        addString = String.Format("{0:"+addString+"}", y);
                                                        e.Row.Cells[p].HorizontalAlign = HorizontalAlign.Right;
                                                    }
                                                    else
                                                    {
                                                        DateTime z;
                                                        if (DateTime.TryParse(celltext, out z))
                                                        {
                                                            addString = String.Format("{0:" + addString + "}", z);
                                                        }
                                                        else
                                                        {
                                                            addString = celltext;
                                                            if (trace) { traceLog = traceLog + "<br># Format error: " + columns[i]; }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (addString.ToLower().StartsWith("detailpopup"))
                                            {
                                                // 'detailpopup' builds the popup link around the
                                                // value, with an optional template name after '/',
                                                // as in the image branch.
                                                string popup = detailPopup.Replace("{id}", id);
                                                string template = detailPopupTemplate;
                                                if (addString.Contains("/"))
                                                {
                                                    template = addString.Substring(addString.IndexOf("/") + 1);
                                                }
                                                addString = "<a "+ popup.Replace("{template}", template) + celltext + "</a>";
                                            }
                                            // {v} is replaced only after the special forms are
                                            // built, so the image template's title='{v}' gets the
                                            // value here as well.
                                            addString = addString.Replace("{v}", celltext);
                                            // Each '{Column}' placeholder is replaced with that
                                            // column's cell text in this row, after an 'x;#'
                                            // prefix is cut and, for URL values, the ',
                                            // description' part is removed.
                                            for (int j = 0; j < columns.Length; j++)
                                            {
                                                if (addString.Contains("{" + columns[j] + "}"))
                                                {
                                                    int p2 = j;
                                                    if (gridView.AllowGrouping)
                                                    {
                                                        p2++;
                                                    }
                                                    string celltext2 = e.Row.Cells[p2].Text;
                                                    if (celltext2.Contains(";#"))
                                                    {
                                                        int pos = celltext2.IndexOf(";#");
                                                        celltext2 = celltext2.Substring(pos + 2);
                                                    }
                                                    if (celltext2.StartsWith("http")) //-> Format
                                                    {
                                                        if (trace) { traceLog = traceLog + "<br>URL=" + celltext2; }
                                                        int t = celltext2.LastIndexOf(",");
                                                        if (t >= 0)
                                                        {
                                                            celltext2 = celltext2.Substring(0, t);
                                                        }
                                                    }
                                                    // Encoded HTML from a placeholder's cell is decoded
                                                    // back to markup so that formatted content can be
                                                    // inserted; '&quot;' becomes a single quote, not a
                                                    // double quote.
                                                    if (celltext2.Contains("&lt;"))
                                                    {
                                                        celltext2 = celltext2.Replace("&lt;", "<");
                                                        celltext2 = celltext2.Replace("&gt;", ">");
                                                        celltext2 = celltext2.Replace("&amp;", "&");
                                                        celltext2 = celltext2.Replace("&quot;", "'");
                                                    }
                                                    addString = addString.Replace("{" + columns[j] + "}", celltext2);
                                                }
                                            }
                                            e.Row.Cells[p].Text = addString;
                                        }
                                    }
                                    else if (formats[i].StartsWith("/icon="))
                                    {
                                        // '/icon=' shows an img whose source is the rest of the
                                        // format with {v} as the value, titled with the value,
                                        // e.g. '/icon=/img/{v}.png' with 'Red' gives
                                        // '/img/Red.png'.
                                        int pos = celltext.IndexOf(";#");
                                        if (pos > 0)
                                        {
                                            celltext = celltext.Substring(pos + 2);
                                        }
                                        e.Row.Cells[p].Text = "<img src='" + (formats[i].Substring(6)).Replace("{v}", celltext) + "' title='" + celltext + "'/>";
                                    }
                                    else if (celltext.StartsWith("string;#"))
                                    {
                                        // Values of the form 'string;#…' are shown as the text
                                        // after the first ';#', with '&lt;' and '&gt;' decoded so
                                        // that embedded markup renders.
                                        celltext = celltext.Replace("&lt;", "<");
                                        celltext = celltext.Replace("&gt;", ">");
                                        e.Row.Cells[p].Text = celltext.Substring(celltext.IndexOf(";#") + 2);
                                    }
                                    else if (celltext.Contains(";#") && !celltext.Contains("&lt;"))  // Lookup
                                    {
                                        // Lookup 'ID;#text' without encoded HTML: lookupId keeps
                                        // the first ID and the text after it is shown. Multi-value
                                        // text is split on '#', and every piece that does not
                                        // parse as an integer is kept as a title, so 'A;#2;#B'
                                        // shows 'A, B'.
                                        if (trace) { traceLog = traceLog + "<br>Lookup=" + celltext; }
                                        int cut = celltext.IndexOf(";#");
                                        string lookupId = celltext.Substring(0, cut);
                                        celltext = celltext.Substring(celltext.IndexOf(";#") + 2);
                                        if (celltext.Contains(";#"))    //MLU
                                        {
                                            if (trace) { traceLog += "<br>MLU "; }
                                            string[] itemIDs = celltext.Split('#');
                                            celltext = "";
                                            for (int k = 0; k < itemIDs.Length; k++)
                                            {
                                                string ii = itemIDs[k].TrimEnd(';', '#');
                                                if (trace) { traceLog = traceLog + "|" + ii; }
                                                int z = 0;
                                                if (!Int32.TryParse(ii, out z))
                                                {
                                                    if (!string.IsNullOrEmpty(celltext))
                                                    {
                                                        celltext = celltext + ", ";
                                                    }
                                                    celltext = celltext + ii;
                                                }
                                            }
                                        }
                                        // A format starting with '@' links the text to listViewUrl
                                        // with the first lookup ID; otherwise '&lt;' and '&gt;'
                                        // are decoded and the text is shown as it is.
                                        if (formats[i].StartsWith("@"))
                                        {
                                            e.Row.Cells[p].Text = "<a href='" + listViewUrl + "?ID=" + lookupId + "'>" + celltext + "</a>";
                                        }
                                        else
                                        {
                                            celltext = celltext.Replace("&lt;", "<");
                                            celltext = celltext.Replace("&gt;", ">");
                                            e.Row.Cells[p].Text = celltext;
                                        }
                                    }
                                    else
                                    {   //removing metadata filter text
                                        // Text containing '|' is split on ';', and only the
                                        // segments whose part from the '|' to the end is exactly
                                        // 37 characters long are kept, each cut off before the '|'
                                        // and rejoined with ';'; if no segment qualifies, the text
                                        // is left unchanged.
                                        if (celltext.Contains("|"))
                                        {
                                            string[] bits = celltext.Split(';');
                                            string celltext2 = "";
                                            for (int j = 0; j < bits.Length; j++)
                                            {
                                                int pos = bits[j].IndexOf("|");            
                                                if (trace) { traceLog = traceLog + "<br>filter meta check:" + (bits[j].Length - pos); }
                                                if (bits[j].Length - pos == 37) 
                                                {
													
                                                    if (!string.IsNullOrEmpty(celltext2))
                                                        celltext2 = celltext2 + ";";
                                                    celltext2 = celltext2 + bits[j].Substring(0, pos);
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(celltext2))
                                            {
                                                celltext = celltext2;
                                            }
                                        }
                                        // Encoded HTML is decoded so that rich text renders as
                                        // markup. Line breaks of any style then become '<br>',
                                        // with '\r\n' replaced first so that it yields a single
                                        // break instead of two.
                                        if (celltext.Contains("&lt;"))   // HTML
                                        {
                                            if (trace) { traceLog = traceLog + "<br>RowBound HTML=" + celltext; }
                                            celltext = celltext.Replace("&lt;", "<");
                                            celltext = celltext.Replace("&gt;", ">");
                                            celltext = celltext.Replace("&amp;", "&");
                                            celltext = celltext.Replace("&quot;", "'");
                                        }
                                        celltext = celltext.Replace("\r\n", "<br>");
                                        celltext = celltext.Replace("\r", "<br>");
                                        celltext = celltext.Replace("\n", "<br>");
                                        e.Row.Cells[p].Text = celltext;
                                    }
                            }
                            // A per-column style is applied after the branch for every non-empty
                            // cell; image-column cells and empty cells never get it.
                            if (!string.IsNullOrEmpty(styles[i]))
                            {
                                e.Row.Cells[p].Attributes.Add("style", styles[i]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception in any column is appended to lit with the column index and
                        // name, plus '/detailview' from the detail branch, and the loop moves on.
                        // Later columns of the row still render, while the failing cell keeps
                        // whatever text it had at the moment of the error.
                        lit += "<br>Row Error in column " + i + "/" + columns[i] + ": " + ex.Message + datafield;
                    }
                }
            }
        }
    }
}
