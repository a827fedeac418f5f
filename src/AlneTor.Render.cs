/*
 * Builds the web part's final HTML output. After an optional early exit for trace or debug, it
 * renders the child controls and then adds scripts for printing, adding items, collapsing groups,
 * exporting and opening e-mail links. It then appends a row count, dialog and iframe helpers,
 * styles, an evaluation footer and the trace log. Most markup is collected in the lit field and
 * written once near the end, so anything written directly to the writer before that point appears
 * ahead of it. Values such as rowCount, localeString, gvOK and the feature flags are read here but
 * never assigned in this method.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections;

using System.IO;
using System.Security.Cryptography;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

namespace IxsaTra
{
    public partial class AlneTor : WebPart
    {
        protected string _SiteName = "";
        protected string _ListName = "";
        protected string _ViewName = "";
        protected string _Template = "";
        protected string _GroupBy = "";
        protected string _SortBy = "";
        protected string _AZColumn = "";
        protected string _SearchFilter = "";
        protected string _DefaultThumbnail = "";
        protected string _HeaderText = "";
        protected string _DetailView = "detailview";
        protected string _AlternateRowColor = "";
        protected bool _ShowAll = true;
        protected bool _ShowHeader = true;
        protected string _CSVSeparator = ",";
        protected string _Options = "";
        protected string _Localization = "";
        protected string _LicenseKey = "";

        /// <summary>
        /// Holds markup collected during rendering; RenderContents writes it all in one call after
        /// the child controls, the separators and the iframe script.
        /// </summary>
        private string lic = "";
        /// <summary>
        /// Written after lit, preceded by a line break, only when it is not empty.
        /// </summary>
        private string lit = "";

        /// <summary>
        /// This is static, so one value is shared by every instance in the process; MyEditor reads
        /// it for its info panel.
        /// </summary>
        public static string licenseInfo = "";

        private TextBox[] tbox = new TextBox[10];
        private string azIndex = "";
        private string azActive = "";
        private string azColumn = "";
        private string sortExp = "";
        private string sortDir = "";
        private string userName = "";
        private string listEditUrl = "";
        private string listViewUrl = "";
        private int usernameColumn = -1;
        private int presenceColumn = -1;
        private ArrayList Attachments = new ArrayList();
        private string headerText = "";
        private string searchText = "";
        private string azStyle = "";
        private string AESDImagePath = "";
        private string AESDImageColumn = "";
        private ArrayList Offices = new ArrayList();
        LinkButton lbexport = new LinkButton();
        private string idColumn = "ID";
        private string attachmentColumn = "Attachments";
        private DropDownList[] combo = new DropDownList[20];
        private bool[] comboIsLookup = new bool[20];
        private ArrayList comboValues = new ArrayList();
        private string detailViewColumn = "Last Name";
        private string picSty = "";
        private string newItemUrl = "";
        private string pictureColumnHeader = "";
        private string refreshButton = "";
        private int focusTextbox = -1;
        /// <summary>
        /// RenderContents stops early when this is below 8, so the default of 9999 lets the full
        /// render run.
        /// </summary>
        private int debug = 9999;
        private string detailPopup = "";
        private string detailPopupTemplate = "StaffDirectory.txt";
        private string azStyleActive = "";
        private string activeHover = "";
        private bool allowAttachments = true;
        private string groupBy = "";
        private bool allowGroupCollapse = true;
        private string traceLog = "";
        private string buttonStyle = "";
        private string cssStyle = "";
        private string imageLibrary = "";
        private string azSep = "";
        private string azClear = "";
        private string phoneMask = "";
        private bool enforceAZIndex = true;
        private string filterColumn = "";
        private string popupTitle = "Details";
        private bool[] comboIsJoin = new bool[30];
        private int[] comboCombi = new int[30];
        private string[] comboCombiField = new string[30];
        private string webPartID = "";
        private string fields = "";
        private string siteName = "";
        private string listName = "";
        private string searchFilter = "";

        /// <summary>
        /// A comma-separated list of ten field names, in this order.
        /// </summary>
        private string vCardMappings = "Title,FirstName,Company,JobTitle,WorkPhone,CellPhone,Email,Photo,HomePhone,Address";
        private bool showAll = true;
        private string ifr = "";
        private string myFieldValue = "";

        /// <summary>
        /// The order of output is fixed: trace lines first, then child controls, then direct writes
        /// (separators, print link, iframe script, styles), then lit, then the footer, lic and the
        /// trace log.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {

            // A disabled part renders nothing at all, not even the trace log.
            if (isDisabled) { return; }
            if (trace)
            {
                // Each entry starts with an li tag; the list is wrapped in a ul only at the end of
                // the method.
                traceLog += "<li><b>Render</b>";
                traceLog += "<li>Current userName:" + userName;
                traceLog += "<li>Page URL:" + pageURL;
                traceLog += "<li>Host:" + HttpContext.Current.Request.Url.Host;
            }

            // On this debug exit only the markup collected so far in lit is written; child
            // controls and styles are skipped.
            if (debug < 8)
            {
                lit += "<br>Render early exit";
                writer.Write(lit);
                return;
            }

            if (!string.IsNullOrEmpty(headerText))
            {
                // The [NbrRows] token is replaced with the current count; for example, "Staff:
                // [NbrRows]" with rowCount 42 becomes "Staff: 42". It is set before RenderChildren
                // so the header control shows the new text.
                headText.Text = "<p style='margin-top:2px; margin-bottom:3px'>" + headerText.Replace("[NbrRows]", rowCount.ToString()) + "</p>";
            }

            string printText, s;

            // The grid, links and helper scripts are produced only when one of these flags is set;
            // the row count and the later blocks run either way.
            if (gvOK || suppressGV)
            {
                // Ensures the child controls exist before they are rendered, in case they were not
                // created earlier in the page cycle.
                this.EnsureChildControls();
                this.RenderChildren(writer);

                if (!string.IsNullOrEmpty(refreshButton))
                {
                    lit += "<script type='text/javascript'>";
                    // This reloads the page by assigning the current address back to
                    // location.href.
                    lit += "function refreshAESDpage() {\n";
                    lit += "  u = location.href;";
                    lit += "  location.href = u;";
                    lit += "}\n";
                    lit += "</script>";
                }

                if (_PrintButton)
                {
                    if (ExportEnabled)
                    {
                        // The separator goes straight to the writer, so it appears between the
                        // export link in the children and the print link.
                        writer.Write("|&nbsp;");
                    }
                    printText = "Print Directory";
                    // The length check guarantees index 5 exists; with fewer entries the English
                    // default is kept.
                    if (this.localeString.Length > 5)
                    {
                        printText = localeString[5];
                    }

                    // The print script copies the innerHTML of the element with id AEEDgrid, so
                    // that id must exist in the rendered children.
                    writer.Write("<a class='ms-addnew' ID='print' href='javascript:printCalendar(\"AEEDgrid\");'>" + printText + "</a>&nbsp;&nbsp;");
                    // Both scripts copy the page HEAD so styles carry over and wrap the grid in an
                    // ms-WPBody div. This branch sets head and body innerHTML on the new window;
                    // the other writes one full HTML document with document.write.
                    if (chromeBrowser)
                    {
                        lit += "<script type='text/javascript'>\r\n" +
                        "                        function printCalendar(wpid) {\r\n" +
                        "                          var printingHead = '';\r\n" +
                        "                          if (document.getElementsByTagName != null) {\r\n" +
                        "                            var HeadData= document.getElementsByTagName('HEAD');\r\n" +
                        "                            if (HeadData.length > 0)\r\n" +
                        "                            printingHead += HeadData[0].innerHTML;\r\n" +
                        "                          }\r\n" +
                        "                          var printingHTML = '<body><div class=ms-WPBody>';\r\n" +
                        "                          var wpData = document.getElementById(wpid).innerHTML;\r\n" +
                        "                          printingHTML += wpData;\r\n" +
                        "                          printingHTML += '</div></body>';\r\n" +
                        "                          var printWindow = window.open('','PrintWebPart','toolbar,width=800,height=600,scrollbars,resizable,menubar');\r\n" +
                        "                          printWindow.document.head.innerHTML = printingHead;\r\n" +
                        "                          printWindow.document.body.innerHTML = printingHTML;\r\n" +
                        "                          printWindow.document.close();\r\n" +
                        "                          printWindow.focus();\r\n" +
                        "                          printWindow.print();\r\n" +
                        "                        }</script>";

                    }
                    else
                    {
                        lit += "<script type='text/javascript'>\r\n" +
                   "                        function printCalendar(wpid) {\r\n" +
                   "                          var printingHTML = '<HTML><HEAD>\\n';\r\n" +
                   "                          if (document.getElementsByTagName != null) {\r\n" +
                   "                            var HeadData= document.getElementsByTagName('HEAD');\r\n" +
                   "                            if (HeadData.length > 0)\r\n" +
                   "                            printingHTML += HeadData[0].innerHTML;\r\n" +
                   "                          }\r\n" +
                   "                          printingHTML += '\\n</HEAD><BODY>\\n';\r\n" +
                   "                          printingHTML += '<div class=ms-WPBody>';\r\n" +
                   "                          var wpData = document.getElementById(wpid).innerHTML;\r\n" +
                   "                          printingHTML += wpData;\r\n" +
                   "                          printingHTML += '</div></BODY></HTML>';\r\n" +
                   "                          var printWindow = window.open('','PrintWebPart','toolbar,width=800,height=600,scrollbars,resizable,menubar');\r\n" +
                   "                          printWindow.document.open();\r\n" +
                   "                          printWindow.document.write(printingHTML);\r\n" +
                   "                          printWindow.document.close();\r\n" +
                   "                          printWindow.focus();\r\n" +
                   "                          printWindow.print();\r\n" +
                   "                        }</script>";
                    }
                }


                // The link is shown only when the option is on and the user counts as a list
                // author.
                if (_AddNewItem && isListAuthor)
                {
                    s = "Add new item";
                    if (localeString.Length > 4)
                    {
                        s = localeString[4];
                    }
                    // The separator goes directly to the writer, while the link itself joins lit
                    // and is emitted when lit is written.
                    if (_PrintButton || ExportEnabled) writer.Write("|&nbsp;");
                    // The onclick opens the form through NewItem and returns false, so the href is
                    // followed only when that script does not run.
                    lit += "<a class='ms-addnew' ID='idHomePageNewLink' href='" + newItemUrl + "' ONCLICK=\"javascript:NewItem('"+newItemUrl+"', true);javascript:return false;\" target='_self'>" + s + "</a>";
                }

                // Groups are collapsed only on the first load, so on a postback the groups keep
                // the state the user left them in.
                if (!string.IsNullOrEmpty(groupBy) && (!this.Page.IsPostBack) && _CollapseGroups)
                {
                    // A null user agent becomes an empty string; the value is used only for the
                    // trace entry.
                    string browserDetails = (HttpContext.Current.Request.UserAgent ?? "").ToLower();
                    if (trace) traceLog += "<li>User Agent=" + browserDetails;
                    string code = "";
                    if (SP2010)
                    {
                        // For each table row marked isexp="true", the script finds the anchor in
                        // its first cell whose onclick mentions ToggleSPGridViewGroup and clicks
                        // it. It uses fireEvent where available and otherwise dispatches a
                        // synthetic mouse click.
                        code = "<script type='text/javascript'>\r\n" +
                        "                        var rows = document.getElementsByTagName('tr');\r\n" +
                        "                        var numRows = rows.length;\r\n" +
                        "                        for (var i = 0; i < numRows; ++i)\r\n" +
                        "                        {\r\n" +
                        "                            if (rows[i].getAttribute('isexp') != null && rows[i].getAttribute('isexp').toLowerCase() == 'true')\r\n" +
                        "                            {\r\n" +
                        "                                  var tag = rows[i].firstChild.firstChild;\r\n" +
                        "                                  if (tag != null && tag.tagName.toLowerCase() == 'a')\r\n" +
                        "                                  {\r\n" +
                        "//                                      if (tag.title.substring(0,15).toLowerCase() == 'expand/collapse')\r\n" +
                        "                                      var sss = tag.onclick.toString();\r\n" +
                        "\t\t\t\t                      if (sss.indexOf('ToggleSPGridViewGroup') > 0)\r\n" +
                        "                                      {\r\n" +
                        "                                        if (tag.fireEvent) \r\n" +
                        "                                            tag.fireEvent('onclick');\r\n" +
                        "                                        else\r\n" +
                        "                                        {\r\n" +
                        "                                            var mausEvent = document.createEvent('MouseEvent');\r\n" +
                        "\t\t\t\t                            mausEvent.initMouseEvent('click', true, true, window, 0, 0, 0, 0, 0, false, false, false, false, 0, null);\r\n" +
                        "                                            tag.dispatchEvent(mausEvent);\r\n" +
                        "                                        }\r\n" +
                        "                                      }\r\n" +
                        "                                  }\r\n" +
                        "                            }\r\n" +
                        "                        }\r\n" +
                        "                        </script>";
                    }
                    else
                    {
                        // This variant clicks every anchor titled "expand/collapse" and relies on
                        // fireEvent being available.
                        code = "<script type='text/javascript'>\r\n" +
                        "                        var aeRows = document.getElementsByTagName('a');\r\n" +
                        "                        var numRows = aeRows.length;\r\n" +
                        "                        for (var i=0; i<numRows; ++i) {\r\n" +
                        "                          if (aeRows[i].title.toLowerCase() == 'expand/collapse') aeRows[i].fireEvent('onclick');\r\n" +
                        "                        }</script>";
                    }
                    // Startup scripts are emitted after the form's contents, so the rows already
                    // exist when the script runs. A second registration with the same type and key
                    // is ignored.
                    this.Page.ClientScript.RegisterStartupScript(typeof(string), "collapseGroups", code);
                }

                if (ExportEnabled)
                {
                    lit += "<script type='text/javascript'>";
                    // Queues a body-load function that sets SharePoint's
                    // _spSuppressFormOnSubmitWrapper flag to true.
                    lit += "_spBodyOnLoadFunctionNames.push('supressSubmitWraper');function supressSubmitWraper(){ _spSuppressFormOnSubmitWrapper = true;}";
                    lit += "</script>";
                }

                if (encryptEmail)
                {
                    lit += "<script type='text/javascript'>";
                    lit += "function doMail(mailaddress) {";
                    lit += "var realAdr = '';";
                    lit += "  for(i=0;i<mailaddress.length;i++)  {";
                    // Each character code is increased by one, so the address passed in must have
                    // every character shifted down by one; for example, "`" becomes "a".
                    lit += "    nextchar = mailaddress.charCodeAt(i); nextchar++;";
                    lit += "    realAdr += String.fromCharCode(nextchar);";
                    lit += "  }";
                    lit += "  document.location.href = 'mailto:' + realAdr;";
                    lit += "}";
                    lit += "</script>";
                }
            }

            if (_ShowNbrOfRows)
            {
                // A configured suffix replaces the default wording; for example, a suffix of
                // "entries" with rowCount 7 gives "7 entries".
                string row = System.Configuration.ConfigurationSettings.AppSettings["AESD_RowTotal"];
                if (!string.IsNullOrEmpty(row))
                {
                    lit += "<br/>" + rowCount + " " + row;
                }
                else
                {
                    string s2 = "";
                    // Only a count of exactly 1 takes the singular form: 1 gives "1 record found",
                    // while 0 and 2 give "records".
                    if (rowCount != 1) s2 = "s";
                    lit += "<br/>" + rowCount + " record" + s2 + " found";
                }
            }

            if (SP2010)
            {
                lit += "<script type=\"text/javascript\">\n";
                lit += "function AEEDRefreshCallback(dialogResult, returnValue) {\n";
                // The page refreshes only when the dialog returns a value that is neither null nor
                // '0'.
                lit += "  if (returnValue != null && returnValue != '0') SP.UI.ModalDialog.RefreshPage(dialogResult);\n";
                lit += "};\n";
                lit += "</script>\n";
            }

            if (SPVersion == 15)
            {
                lit += "<script type=\"text/javascript\">\n";
                // Loads sp.ui.dialog.js on demand so that showModalDialog is available before it
                // is called.
                lit += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
                lit += "</script>\n";
            }

            // This script is written directly to the writer, so it comes before lit.
            if (isSPFx)
            {
                s = "<script type=\"text/javascript\">\n";
                s += "window.onload=function() {\n";
                s += "ifh = document.getElementById('" + this.ClientID + "').scrollHeight;\n";
                // Accessing window.parent.document requires the parent page to share the frame's
                // origin. The ifr value selects the iframe with id AEIF_ plus that value, which is
                // then resized to this control's scroll height.
                s += "window.parent.document.getElementById('AEIF_" + ifr + "').height = ifh};\n";
                s += "function openItem(url) {\n";
                // Replaces "&hh=0" with "%26h=" plus the measured height; for example, an ifh of
                // 640 gives "%26h=640". If the marker is absent, the URL is unchanged.
                s += "  if (ifh !='') url = url.replace('&hh=0','%26h=' + ifh);\n";
                s += "  window.location.href = url;\n";
                s += "};\n";
                s += "</script>\n";
                writer.Write(s);
            }

            // The button style becomes the body of a .AESDButton rule, while cssStyle is inserted
            // as complete CSS.
            if (!string.IsNullOrEmpty(buttonStyle)) writer.Write("<style>.AESDButton {" + buttonStyle + "}</style>");
            if (!string.IsNullOrEmpty(cssStyle)) writer.Write("<style>" + cssStyle + "</style>");

            // All markup collected in lit is emitted here, after the children and every direct
            // write above.
            writer.Write(lit);

            // The evaluation footer appears only in tile mode when Licensed is 0.
            if (isTile && Licensed == 0)
            {
                writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.torvatec.example/apps/page.asp?Q=5785' target=_blank><font color=#c00>Evaluation Version</font></a><br>" +
                "&copy; 2024 <a href='http://www.torvatec.example' target=_blank>TORVATEC ENGINEERING AG</a></div>");
            }

            if (lic != "")
            {
                writer.Write("<br>" + lic);
            }

            if (trace)
            {
                // The trace entries are collected as li items and shown in a single styled list at
                // the very bottom.
                writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + traceLog + "</ul>");
            }

            return;
        }
    } // class
}
