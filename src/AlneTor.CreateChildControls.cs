/*
 * Builds the web part's child controls for one request and sets the fields the rest of the class
 * reads. Settings come from web part properties, web.config appSettings, the pipe-separated
 * options string and query-string keys; later sources overwrite earlier ones. The
 * semicolon-separated field template is split into parallel per-column arrays. Controls are then
 * added in page order: an optional static header, the search hint, A–Z LinkButtons, the filter row
 * or table with its buttons, the header literal, the grid with pager and export link. The
 * detail-popup onclick markup is built last. Each stage catches its own exceptions and appends the
 * message to lit, so a failing stage does not stop the ones after it.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

//AEED v3.0.14
namespace IxsaTra
{
    public partial class AlneTor : WebPart
    {
        /// <summary>
        /// Returns before adding any control when the part is disabled by query "AEdisabled=1" or
        /// by a Title ending in "/disabled". Otherwise it fills the fields and the control tree in
        /// the order the page renders them. Settings resolved early, such as localeString, showAll
        /// and suppressGV, are read by the A–Z, filter and grid stages further down.
        /// </summary>
        protected override void CreateChildControls()
        {
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1" || Title.EndsWith("/disabled"));
            if (isDisabled)
            {
                // Nothing below runs in this case, so no control exists and every field keeps the
                // value it had before this call.
                return;
            }

            traceLog += "<li><b>CreateChildControls</b>";

            base.CreateChildControls();

            // A numeric "aedebug" value sets the debug level, e.g. "aedebug=2" gives 2. A
            // non-numeric value such as "aedebug=x" fails TryParse and leaves debug unchanged.
            string aedebug = HttpContext.Current.Request.QueryString["aedebug"];
            if (!string.IsNullOrEmpty(aedebug))
            {
                int level;
                if (Int32.TryParse(aedebug, out level)) { debug = level; }
            }

            // The prefixed ID is reused when cascaded filter combos are named, which makes their
            // IDs unique per web part instance.
            webPartID = "AESD" + ID;

            // Only the presence of the "wp" key counts here, not its value. isSPFx, by contrast,
            // needs a non-empty "ifr" value.
            isTile = HttpContext.Current.Request.QueryString["wp"] != null;
            isSPFx = !string.IsNullOrEmpty(Page.Request.QueryString["ifr"]);

            ifr = HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString["ifr"]);

            cssStyle = HttpContext.Current.Request.QueryString["css"];

            trace = Page.Request.QueryString["aetrace"] == "1";

            // The query can only turn showAll off with "showall=0"; it cannot switch it on when
            // the property is false.
            showAll = _ShowAll;
            if (HttpContext.Current.Request.QueryString["showall"] == "0")
            {
                showAll = false;
            }

            // web.config
            AESDImageColumn = ConfigurationSettings.AppSettings["AESD_ImageColumn"];
            // These web.config values are read before the options string is parsed, so a matching
            // option replaces each of them.
            AESDImagePath = ConfigurationSettings.AppSettings["AESD_ImagePath"];

            string styleImage = ConfigurationSettings.AppSettings["AESD_ImageBorder"];
            string styleHover = ConfigurationSettings.AppSettings["AESD_AZstyleHover"];
            azSep = ConfigurationSettings.AppSettings["AESD_Separator"];
            azChars = ConfigurationSettings.AppSettings["AESD_AZ"];
            // A missing or empty AESD_AZ setting falls back to the 26 capital letters. An
            // "azchars" option can still replace this afterwards.
            if (string.IsNullOrEmpty(azChars))
            {
                azChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            }
            // idColumn is replaced only by a non-empty setting, so an absent key keeps the value
            // idColumn already had.
            string w = ConfigurationSettings.AppSettings["AESD_ID"]; // v2.5.129
            if (!string.IsNullOrEmpty(w))
            {
                idColumn = w;
            }
            //2.1.510	
            string wpClass = "";
            // The attachment column is resolved in layers: the web.config value, then the
            // "attachments" query key, then an "attachments" option. If all are empty it becomes
            // "Attachments" later, before the template is parsed.
            attachmentColumn = ConfigurationSettings.AppSettings["AESD_Attachments"];
            if (HttpContext.Current.Request.QueryString["attachments"] != null)
            {
                attachmentColumn = HttpContext.Current.Request.QueryString["attachments"];
            }

            // query overrides
            openpopup = HttpContext.Current.Request.QueryString["popup"] == "1";

            // A query "options" value replaces the whole property string rather than merging with
            // it.
            string options = _Options;
            if (HttpContext.Current.Request.QueryString["options"] != null)
            {
                options = HttpContext.Current.Request.QueryString["options"];
            }
            foreach (string option in options.Split('|'))
            {
                string oName = option;
                string oValue = "";
                // Each entry splits at its first '='. "azchars=AB=C" gives name "azchars" and
                // value "AB=C". An entry with no '=' or starting with '=' keeps all its text as
                // the name and gets an empty value.
                int i2 = oName.IndexOf("=");
                if (i2 > 0)
                {
                    oValue = oName.Substring(i2 + 1);
                    oName = oName.Substring(0, i2);
                }
                // Names match case-insensitively. Unknown names and empty entries, such as the one
                // left by a trailing '|', change nothing but are still logged below.
                switch (oName.ToLower())
                {
                    case "imagecolumn":
                        AESDImageColumn = oValue;
                        break;
                    case "imagelibrary":
                        imageLibrary = oValue;
                        break;
                    case "imagepath":
                        AESDImagePath = oValue;
                        break;
                    case "imagestyle":
                        styleImage = oValue;
                        break;
                    case "hoverstyle":
                        styleHover = oValue;
                        break;
                    case "azseparator":
                        azSep = oValue;
                        break;
                    case "phone":
                        phoneMask = oValue;
                        break;
                    case "azchars":
                        azChars = oValue;
                        break;
                    case "editbutton": // 2.0.527
                        // Only the value "1" enables the edit button; any other value disables it.
                        editButton = oValue == "1";
                        break;
                    case "globalsearch":
                        // "globalsearch=1" turns enforceAZIndex off; any other value, including
                        // empty, turns it on.
                        enforceAZIndex = oValue != "1";
                        break;
                    case "idcolumn":
                        idColumn = oValue;
                        break; // v2.5.129
                    case "wpclass":
                        wpClass = oValue;
                        break; // 2.1.510	
                    case "filter": // v3.0.3
                        filterColumn = oValue;
                        break;
                    case "attachments": // v3.0.13
                        attachmentColumn = oValue;
                        break;
                    case "popuptitle": // v3.0.14
                        popupTitle = oValue;
                        break;
                    case "vcard": // v3.0.14
                        vCardMappings = oValue;
                        break;
                    case "css": //v3.0.14
                        cssStyle = oValue;
                        break;
                    // "trace=1" sets trace only and "trace=2" sets both flags. Any other value
                    // turns trace off, even if the "aetrace=1" query key had turned it on.
                    case "trace":
                        trace = oValue == "1";
                        fullTrace = oValue == "2";
                        if (fullTrace) trace = true;
                        break;
                }
                // Every entry is logged whether or not tracing is on.
                traceLog += "<li>Option " + oName + "=" + oValue;
            }

            // If any step here throws, the remaining steps of this block are skipped. For example,
            // a non-numeric "thumbnails" query makes Int32.Parse throw, which leaves the
            // SharePoint version, groupBy, localeString, picSty and CssClass unset.
            try
            {
                thumbHeight = _ThumbnailHeight;
                if (HttpContext.Current.Request.QueryString["thumbnails"] != null)
                {
                    thumbHeight = Int32.Parse(HttpContext.Current.Request.QueryString["thumbnails"]);
                }

                // Major and build come from the local farm's build version. SP2010 is true for
                // major version 14 or higher.
                SPVersion = SPFarm.Local.BuildVersion.Major;
                SPBuild = SPFarm.Local.BuildVersion.Build;
                if (trace) { traceLog += "<li>SP Version=" + SPVersion + "|Build=" + SPBuild; }
                SP2010 = SPVersion >= 14;
                if (trace) { traceLog += "<li>Postback=" + Page.IsPostBack; }
                groupBy = _GroupBy;
                if (HttpContext.Current.Request.QueryString["groupby"] != null)
                {
                    groupBy = HttpContext.Current.Request.QueryString["groupby"];
                }
                // A "/nocollapse" suffix turns off group collapsing. "Department/nocollapse"
                // yields groupBy "Department" with allowGroupCollapse false.
                if (groupBy.EndsWith("/nocollapse"))
                {
                    allowGroupCollapse = false;
                    groupBy = groupBy.Replace("/nocollapse", "");
                }

                // translations
                string locale = _Localization;
                // localeString is positional. Index 0 is the filter button caption, index 1 the
                // View All label, where '_' becomes a non-breaking space, and index 6, if present,
                // the export link text. The default list has only four entries, so the export
                // label then falls back to "Export..".
                if (string.IsNullOrEmpty(locale))
                {
                    locale = "Search;View_All;Visit;" + groupBy;
                }
                localeString = locale.Split(';');

                // "1" selects a preset silver border. Any other non-empty value is used verbatim
                // as the inline style. Empty leaves picSty as it was.
                if (styleImage == "1")
                {
                    picSty = " style='border:1px solid silver;padding:2px'";
                }
                else if (!string.IsNullOrEmpty(styleImage))
                {
                    picSty = " style='" + styleImage + "'";
                }

                // A "wpclass" option replaces the default CSS class "AESD".
                if (!string.IsNullOrEmpty(wpClass))
                {
                    CssClass = wpClass;
                }
                else
                {
                    CssClass = "AESD";
                }
            }
            catch (Exception ex)
            {
                lit += "<br>CreateChildControls Error:" + ex.Message;
            }


            // The header user agent is lower-cased, but a "useragent" query override is used as
            // given. The case-sensitive "chrome/" test therefore needs lower case in the override.
            // chromeBrowser later decides whether the filter button becomes the form's default
            // button.
            var urlAgent = (HttpContext.Current.Request.UserAgent ?? "").ToLower();
            var urlAgent2 = HttpContext.Current.Request.QueryString["useragent"];
            if (!string.IsNullOrEmpty(urlAgent2))
            {
                urlAgent = urlAgent2;
            }
            chromeBrowser = urlAgent.Contains("chrome/");
            if (trace) { traceLog += "<li>UserAgent=" + urlAgent + "|Chrome=" + chromeBrowser; }

            try
            {
                try
                {
                    // Any exception while reading or trimming the name resets userName to an empty
                    // string instead of stopping the method.
                    if (HttpContext.Current.User != null)
                    {
                        userName = HttpContext.Current.User.Identity.Name.ToString();
                    }
                    //2.0.555 trim claim
                    if (trace) { traceLog += "<li>CurrentUser=" + userName; }
                    // For a claims-style login the text after the first '|' is kept, e.g. "a|b"
                    // becomes "b".
                    if (userName.Contains("|")) // v2.5.152
                    {
                        int i = userName.IndexOf("|");
                        userName = userName.Substring(i + 1);
                    }
                }
                catch (Exception ex)
                {
                    if (trace) { traceLog += "<li>CurrentUser Error:" + ex.Message; }
                    userName = "";
                }
                // Apostrophes are percent-encoded so that no apostrophe remains to close a
                // single-quoted attribute or script string.
                pageURL = HttpContext.Current.Request.Url.PathAndQuery.Replace("'", "%27");

                detailView = _DetailView;
                if (HttpContext.Current.Request.QueryString["detailview"] != null)
                {
                    // The query value is prefixed with "detailview=" so it passes through the same
                    // name=column split as the property value.
                    detailView = "detailview=" + HttpContext.Current.Request.QueryString["detailview"];
                }
                //2.1.5.139 plain text action
                if (detailView.Contains("="))
                {
                    // The spec splits at its first '='. "Name=Title/Template=Card" gives
                    // detailView "Name" and detailViewColumn "Title/Template=Card", and the next
                    // step moves "Card" into detailPopupTemplate. The offset 10 is the length of
                    // "/Template=".
                    int chkPos = detailView.IndexOf("=");
                    detailViewColumn = detailView.Substring(chkPos + 1);
                    detailView = detailView.Substring(0, chkPos);

                    if (detailViewColumn.Contains("/Template="))
                    {
                        chkPos = detailViewColumn.IndexOf("/Template=");
                        detailPopupTemplate = detailViewColumn.Substring(chkPos + 10);
                        detailViewColumn = detailViewColumn.Substring(0, chkPos);
                    }
                }
                //2.1.5.725
                if (detailView.EndsWith("^"))
                {
                    // The '^' and "/popup" markers are tested on the part before '='.
                    // "Name^=Title" gives detailView "Name" with no-wrap on. Replace removes every
                    // occurrence, not only the trailing one.
                    detailViewNoWrap = true;
                    detailView = detailView.Replace("^", "");
                }
                //3.2.13.5
                if (detailView.EndsWith("/popup"))
                {
                    detailViewPopup = true;
                    detailView = detailView.Replace("/popup", "");
                }

                //2.1.5.25 query option
                fields = _Template;
                if (HttpContext.Current.Request.QueryString["template"] != null)
                {
                    fields = HttpContext.Current.Request.QueryString["template"];
                }

                // TrimEnd drops all trailing semicolons, so no empty final field appears after the
                // split.
                if (fields.EndsWith(";"))
                {
                    fields = fields.TrimEnd(';');
                }
                //2.1.529
                if (fields.EndsWith("/noattachments"))
                {
                    allowAttachments = false;
                    fields = fields.Replace("/noattachments", "");
                }
                //3.1.1 !MessageLinkall
                showPlainEmail = fields.Contains("/plain");
                if (showPlainEmail)
                {
                    fields = fields.Replace("/plain", "");
                }
                //3.2.28.17
                encryptEmail = fields.Contains("/encrypt");
                if (encryptEmail)
                {
                    fields = fields.Replace("/encrypt", "");
                }

                // This default applies after every source for the attachment column is empty, so
                // the Picture mapping and the usesAttachmentColumn test below always have a name
                // to compare.
                if (string.IsNullOrEmpty(attachmentColumn))
                {
                    attachmentColumn = "Attachments";
                }
                if (trace) { traceLog += "<li>Attachment Column=" + attachmentColumn; }

                // The ID column is added as a '!'-marked field unless idColumn is "none". The
                // marker is stripped from the column name below but stays on the header.
                if (idColumn != "none") // v2.5.129
                {
                    fields += ";!" + idColumn;
                }
                // The seven arrays come from the same split, so index i names the same template
                // field in each. The loop below trims columns, headers, formats and styles to
                // their own parts; hiddens, colType and lookups keep the raw entry text here.
                columns = fields.Split(';');
                headers = fields.Split(';');
                formats = fields.Split(';');
                hiddens = fields.Split(';');
                styles = fields.Split(';');
                colType = fields.Split(';');
                lookups = fields.Split(';');
               
                for (int i = 0; i < columns.Length; i++)
                {
                    if (trace) { traceLog += "<li>Field Template Column=" + columns[i]; }
                    // A ':' starts an inline style section with ',' standing for ';'.
                    // "Title:color:red,font-weight:bold" gives column "Title" and style
                    // "color:red;font-weight:bold". An entry containing "://" anywhere skips this
                    // split, so a URL is not cut at its scheme.
                    if (styles[i].Contains(":") && !styles[i].Contains("://"))
                    {
                        int chkPos = styles[i].IndexOf(":");
                        styles[i] = styles[i].Substring(chkPos + 1);
                        styles[i] = styles[i].Replace(",", ";");
                        columns[i] = columns[i].Substring(0, chkPos);
                        headers[i] = headers[i].Substring(0, chkPos);
                        formats[i] = formats[i].Substring(0, chkPos);
                    }
                    else
                    {
                        styles[i] = "";
                    }
                    // Only the column name is trimmed; headers keep any surrounding spaces.
                    columns[i] = columns[i].Trim();
                    // '@' and '#' prefixes are removed from both column and header, and TrimStart
                    // removes repeats too. A '!' prefix is removed from the column only.
                    if (columns[i].StartsWith("@")) // combo 2.5.245
                    {
                        columns[i] = columns[i].TrimStart('@');
                    }
                    if (headers[i].StartsWith("@")) // combo 2.5.245
                    {
                        headers[i] = headers[i].TrimStart('@');
                    }
                    if (columns[i].StartsWith("#"))
                    {
                        columns[i] = columns[i].TrimStart('#');
                    }
                    if (headers[i].StartsWith("#"))
                    {
                        headers[i] = headers[i].TrimStart('#');
                    }
                    if (columns[i].StartsWith("!"))
                    {
                        columns[i] = columns[i].TrimStart('!');
                    }
                    // 2.0.3
                    if (columns[i].Contains("/presence"))
                    {
                        columns[i] = columns[i].Replace("/presence", "");
                        headers[i] = "";
                        presenceColumn = i;
                    }
                    // 2.4.1.706
                    if (columns[i].Contains("/icon="))
                    {
                        int iconPos = columns[i].IndexOf("/icon=");
                        formats[i] = columns[i].Substring(iconPos);
                        columns[i] = columns[i].Substring(0, iconPos);
                        headers[i] = columns[i].Substring(0, iconPos);
                    }
                    // The format keeps its leading '=' and uses '¦' for ';', because a literal ';'
                    // would have ended the field in the template split. "Email=mailto¦x" gives
                    // format "=mailto;x" and column "Email".
                    if (columns[i].Contains("="))
                    {
                        int formatPos = columns[i].IndexOf("=");
                        formats[i] = columns[i].Substring(formatPos).Replace("¦", ";"); //v3.0.1
                        headers[i] = columns[i].Substring(0, formatPos);
                        columns[i] = columns[i].Substring(0, formatPos);
                    }
                    // "WorkPhone|Phone" gives column "WorkPhone" and header "Phone".
                    if (columns[i].Contains("|")) // name (or Role) | filter Exist:Field1, Field2...
                    {
                        int headPos = columns[i].IndexOf("|");
                        headers[i] = columns[i].Substring(headPos + 1);
                        columns[i] = columns[i].Substring(0, headPos);
                    }
                    // A "Picture" field reads from the attachment column unless the image column
                    // setting is itself "Picture". Its header is kept either way in
                    // pictureColumnHeader.
                    if (columns[i] == "Picture")
                    {
                        if (AESDImageColumn != "Picture")
                        {
                            columns[i] = attachmentColumn;
                        }
                        pictureColumnHeader = headers[i];
                    }
                    // '~' stands for ':' because ':' already starts the style section, e.g. "A~B"
                    // becomes "A:B".
                    if (columns[i].Contains("~"))
                    {
                        columns[i] = columns[i].Replace("~", ":");
                        headers[i] = headers[i].Replace("~", ":");
                    }
                    // This test runs after the Picture mapping, so a "Picture" field that was
                    // mapped also sets the flag.
                    if (columns[i] == attachmentColumn)
                    {
                        usesAttachmentColumn = true;
                    }
                    
                }

                //2.0.054.16
                suppressGV = !showAll && !Page.IsPostBack;
            }
            catch (Exception ex)
            {
                lit += "<br>Column Setup Error:" + ex.Message;
            }
            bool staticHeader = false;
            // "^Staff|Type a name" gives headerText "Staff" and searchText "Type a name". The '^'
            // makes the header static, so its literal is added here, above the filters. Otherwise
            // it is added after them.
            if (!string.IsNullOrEmpty(_HeaderText))
            {
                headerText = _HeaderText;
                int pos = headerText.IndexOf('|');
                if (pos >= 0)
                {
                    searchText = headerText.Substring(pos + 1);
                    headerText = headerText.Remove(pos);
                }
                if (headerText.StartsWith("^"))
                {
                    headerText = headerText.Substring(1);
                    headText = new LiteralControl();
                    Controls.Add(headText);
                    staticHeader = true;
                }
            }

            // findText is always added, but it holds the hint only while the grid is suppressed
            // and a hint exists.
            findText = new LiteralControl();
            if (suppressGV && !String.IsNullOrEmpty(searchText))
            {
                findText.Text = "<p style='margin-top:3px; margin-bottom:4px'>" + searchText + "</p>";
            }

            Controls.Add(findText);

            // AZ Filter
            //2.0.528
            azColumn = _AZColumn;
            if (HttpContext.Current.Request.QueryString["azcolumn"] != null)
            {
                azColumn = HttpContext.Current.Request.QueryString["azcolumn"];
            }
            if (!string.IsNullOrEmpty(azColumn))
            {
                try
                {
                    // The A–Z spec is parsed right to left, each marker cutting to the end of the
                    // string. It must therefore be written as
                    // Name[!][/clear=..][/style=..[/activestyle=..]][/hoverstyle=..]. With
                    // "/style" placed after "/hoverstyle", the hover colour would swallow the
                    // style text.
                    azColumn = azColumn.Trim(); // v2.5.105
                    //2.0.3 method for web.config
                    azStyle = ConfigurationSettings.AppSettings["AESD_AZstyle"];
                    if (string.IsNullOrEmpty(azStyle))
                    {
                        azStyle = "background-color:#0072C6;color:white;margin-right:3px;padding:3px;padding-bottom:2px";
                    }
                    //2.5.128
                    azStyleActive = ConfigurationSettings.AppSettings["AESD_AZstyleActive"]; //v3.0.1

                    if (azColumn.Contains("/hoverstyle="))
                    {
                        // 12 is the length of "/hoverstyle=".
                        int stylePos = azColumn.IndexOf("/hoverstyle=");
                        styleHover = azColumn.Substring(stylePos + 12);
                        azColumn = azColumn.Substring(0, stylePos);
                    }
                    if (azColumn.Contains("/style="))
                    {
                        int stylePos = azColumn.IndexOf("/style=");
                        // The custom style is attribute-encoded before "/activestyle=" is split
                        // out of it, so azStyleActive holds the encoded text. 7 and 13 are the
                        // marker lengths. A custom style also clears the separator.
                        azStyle = HttpUtility.HtmlAttributeEncode(azColumn.Substring(stylePos + 7));
                        azColumn = azColumn.Substring(0, stylePos);

                        azSep = ""; //v3.0.0
                        if (azStyle.Contains("/activestyle="))
                        {
                            stylePos = azStyle.IndexOf("/activestyle=");
                            azStyleActive = azStyle.Substring(stylePos + 13);
                            azStyle = azStyle.Substring(0, stylePos);
                        }
                    }
                    if (trace) { traceLog += "<li>AZ Style=" + azStyle + "/active=" + azStyleActive + "/hover=" + styleHover; }

                    if (azColumn.Contains("/clear="))
                    {
                        int clearPos = azColumn.IndexOf("/clear=");
                        // The clear label from the spec is HTML-encoded. The AESD_AZclear fallback
                        // is used as read.
                        azClear = HttpUtility.HtmlEncode(azColumn.Substring(clearPos + 7));
                        azColumn = azColumn.Substring(0, clearPos);
                    }
                    if (string.IsNullOrEmpty(azClear))
                    {
                        azClear = ConfigurationSettings.AppSettings["AESD_AZclear"];
                    }
                    // A trailing '!' preselects "A", but only while ViewState has no azIndex, so a
                    // later letter choice is kept across postbacks. With showAll, the first render
                    // instead marks "[" (View All) as active with an empty index.
                    if (azColumn.EndsWith("!")) // v2.5.105 default A-Z filter not after click
                    {
                        azColumn = azColumn.Replace("!", "");
                        if (ViewState["azIndex"] == null)
                        {
                            azIndex = "A";
                            azActive = "A";
                            ViewState["azIndex"] = azIndex;
                        }
                    }
                    else if (showAll && ViewState["azIndex"] == null)
                    {
                        azIndex = "";
                        azActive = "[";
                        ViewState["azIndex"] = azIndex;
                    }

                    //2.0.3 method for css class
                    azChars += "[";
                    if (!string.IsNullOrEmpty(azClear))
                    {
                        azChars += "]";
                    }

                    //2.0.3
                    string hover = "";
                    if (!string.IsNullOrEmpty(styleHover))
                    {
                        //2.4.3.7 Safari mouseout color
                        string styleDefault = "#0072C6";
                        // The mouse-out colour is taken from azStyle.
                        // "background-color:#123456;color:white" yields "#123456", where 17 is the
                        // length of "background-color:". If that declaration has no ';' after it,
                        // the default colour stays.
                        int chkPos = azStyle.IndexOf("background-color:");
                        if (chkPos >= 0)
                        {
                            int chkPos2 = azStyle.IndexOf(";", chkPos + 17);
                            if (chkPos2 >= 0)
                            {
                                styleDefault = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(azStyle.Substring(chkPos + 17, chkPos2 - chkPos - 17)));
                            }
                        }
                        if (trace) { traceLog += "<li>Mouseout Color=" + styleDefault; }
                        // The colours are JavaScript-encoded and then attribute-encoded because
                        // they sit inside a quoted script string within an HTML attribute.
                        styleHover = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(styleHover));
                        hover = " onmouseover=\"this.style.background='" + styleHover + "';\" onmouseout=\"this.style.background='" + styleDefault + "'\"";
                        //v3.0.1
                        string activeDefault = "#FF8A00";
                        if (!string.IsNullOrEmpty(azStyleActive))
                        {
                            // Only parts beginning exactly with "background-color:", with no
                            // leading space, are used. If several match, the last one wins; if
                            // none match, the orange default stays.
                            string[] azActiveParts = azStyleActive.Split(';');
                            for (int i = 0; i < azActiveParts.Length; i++)
                            {
                                if (azActiveParts[i].StartsWith("background-color:"))
                                {
                                    activeDefault = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(azActiveParts[i].Substring(17)));
                                }
                            }
                        }
                        activeHover = " onmouseover=\"this.style.background='" + styleHover + "';\" onmouseout=\"this.style.background='" + activeDefault + "'\"";
                    }

                    // Each character becomes one LinkButton whose ID is that character, wrapped in
                    // an inline-block div. Every button uses the same click handler, and the ID
                    // carries the chosen character.
                    for (int i = 0; i < azChars.Length; i++)
                    {
                        Controls.Add(new LiteralControl("<div style='display:inline-block;margin-top:3px;margin-bottom:4px;text-align:center'>"));
                        LinkButton azSubmit = new LinkButton();
                        azSubmit.ID = azChars[i].ToString();
                        //2.0.528;v2.5.127
                        string azDisplay = azChars[i].ToString();
                        if (azSubmit.ID == "[")
                        {
                            // For View All, "View_All" becomes "View&nbsp;All".
                            azDisplay = localeString[1].Replace("_", "&nbsp;");
                        }
                        if (azSubmit.ID == "]")
                        {
                            azDisplay = azClear;
                        }
                        azSubmit.Text = "<span class=AESDazcharacter style='" + azStyle + "'" + hover + ">&nbsp;" + azDisplay + "&nbsp;</span><span style='color:#d0d0d0'>" + azSep + "</span>";
                        azSubmit.Click += new EventHandler(azSubmit_Click);
                        azSubmit.EnableViewState = true;
                        Controls.Add(azSubmit);
                        Controls.Add(new LiteralControl("</div>"));
                    }
                }
                catch (Exception ex)
                {
                    // The short message goes to lit for display; the stack trace goes only to
                    // traceLog.
                    lit += "<br>AZ Filter Create Error: " + ex.Message;
                    traceLog += "<br><font color=red>AZ Filter Create Error:</font> " + ex.Message + "<br>" + ex.StackTrace;
                }
            }

            searchFilter = _SearchFilter;

            if (HttpContext.Current.Request.QueryString["search"] != null)
            {
                searchFilter = HttpContext.Current.Request.QueryString["search"];
            }

            // Search Filter
            if (!string.IsNullOrEmpty(searchFilter))
            {
                // "/nobutton" is removed wherever it appears but is detected only at the end. A
                // trailing "/button" forces the filter button even for a single filter; 7 is its
                // length.
                bool showFilterButton = !searchFilter.EndsWith("/nobutton");
                if (!showFilterButton)
                {
                    searchFilter = searchFilter.Replace("/nobutton", "");
                }
                bool setFirstFocus = searchFilter.EndsWith("/button");
                if (setFirstFocus)
                {
                    searchFilter = searchFilter.Substring(0, searchFilter.Length - 7);
                }
                //2.5.131.5
                buttonStyle = ConfigurationSettings.AppSettings["AESD_FilterButtonStyle"];
                // Suffixes are cut in the order /buttonstyle=, /columns=, /style=,
                // /refreshbutton=, /resetbutton=, then /OR, each from its marker to the end. So
                // they must be written in reverse:
                // filters[/OR][/resetbutton=][/refreshbutton=][/style=][/columns=][/buttonstyle=].
                // A marker at position 0 is ignored.
                int columnPos = searchFilter.IndexOf("/buttonstyle=");
                if (columnPos > 0)
                {
                    buttonStyle = searchFilter.Substring(columnPos + 13);
                    searchFilter = searchFilter.Substring(0, columnPos);
                }

                //2.8.203 paging option
                int filterColumns = 0;
                columnPos = searchFilter.IndexOf("/columns=");
                if (columnPos > 0)
                {
                    string cts = searchFilter.Substring(columnPos + 9);
                    searchFilter = searchFilter.Substring(0, columnPos);
                    // A value that is not an integer is reported in lit, and TryParse leaves
                    // filterColumns at 0, so the inline layout is used.
                    if (!Int32.TryParse(cts, out filterColumns))
                    {
                        lit += "<br>Filter Column Error: " + cts;
                    }
                }
                string filterStyle = ConfigurationSettings.AppSettings["AESD_FilterStyle"];
                if (string.IsNullOrEmpty(filterStyle))
                {
                    filterStyle = "background-color:#ececec; width:100%; padding-left:2px; margin-top:5px; margin-bottom:4px";
                }
                // The vertical or column layout replaces the configured or default style with
                // compact padding. A "/style=" suffix still overrides both and is
                // attribute-encoded.
                if (_SearchFilterVertical || filterColumns > 0)
                {
                    filterStyle = "padding:3px; margin-top:5px";
                }

                columnPos = searchFilter.IndexOf("/style=");
                if (columnPos > 0) //v3.0.0
                {
                    filterStyle = HttpUtility.HtmlAttributeEncode(searchFilter.Substring(columnPos + 7));
                    searchFilter = searchFilter.Substring(0, columnPos);
                }

                string filterTableClass = "";
                if (filterColumns > 0)
                {
                    filterTableClass = " cellpadding=4";
                }
                // Vertical and column layouts use a table, with one caption cell and one input
                // cell per filter. The inline layout uses a paragraph.
                if (_SearchFilterVertical || filterColumns > 0)
                {
                    Controls.Add(new LiteralControl("<table class=AELSsearchbox border=0" + filterTableClass + " style='" + filterStyle + "'>")); //2.0.3
                }
                else
                {
                    Controls.Add(new LiteralControl("<p class=AESDsearchbox style='" + filterStyle + "'>")); //2.0.3
                }

                bool hasFilterInputs = false;
                refreshButton = ConfigurationSettings.AppSettings["AESD_RefreshButton"];
                columnPos = searchFilter.IndexOf("/refreshbutton=");
                if (columnPos > 0)
                {
                    refreshButton = searchFilter.Substring(columnPos + 15);
                    searchFilter = searchFilter.Substring(0, columnPos);
                }
                string resetButton = ConfigurationSettings.AppSettings["AESD_ResetButton"];
                columnPos = searchFilter.IndexOf("/resetbutton=");
                if (columnPos > 0)
                {
                    resetButton = searchFilter.Substring(columnPos + 13);
                    searchFilter = searchFilter.Substring(0, columnPos);
                }
                //2.0.529
                if (searchFilter.EndsWith("/OR"))
                {
                    useOrFilters = true;
                    searchFilter = searchFilter.Replace("/OR", "");
                }
                bool firstForce = false;
                // A leading '!' on the whole filter spec makes the filter button the form's
                // default button. A second '!' after it then applies to the first filter's focus.
                if (searchFilter.StartsWith("!")) // v2.5.124
                {
                    firstForce = true;
                    searchFilter = searchFilter.Substring(1);
                }
                // Only a '^' entry after a ';' counts, so a '^' filter in first position does not
                // set hasCascadedCombos.
                hasCascadedCombos = searchFilter.Contains(";^");
                sFilter = searchFilter.Split(';');
                //2.0.054.15 plain text search box
                for (int i = 0; i < sFilter.Length; i++)
                {
                    try
                    {
                        if (_SearchFilterVertical)
                        {
                            Controls.Add(new LiteralControl("<tr><td>"));
                        }
                        else if (filterColumns > 0)
                        {
                            // With 3 columns, rows open at filters 0, 3, 6… and close after
                            // filters 2, 5, 8….
                            if (i % filterColumns == 0)
                            {
                                Controls.Add(new LiteralControl("<tr>"));
                            }
                            Controls.Add(new LiteralControl("<td>"));
                        }

                        Label filterField = new Label();

                        if (i > 0 && !_SearchFilterVertical && filterColumns == 0) //v3.0.1
                        {
                            filterField.Text = "&nbsp;&nbsp;";
                        }

                        // filter label
                        string filterLabel = sFilter[i];
                        // The combo state arrays are indexed by filter position and reset for each
                        // entry before it is parsed.
                        comboIsJoin[i] = false;
                        comboCombi[i] = -1;
                        comboCombiField[i] = "";

                        // The entry grammar is [!][@|^|$]Field|Caption[:width][!]. The trailing
                        // '!' is read first, then the leading '!', then ':width', then '|'.
                        // "!@Dept|Department:150!" gives a forced-postback, focused dropdown
                        // labelled "Department", width 150, on field "@Dept".
                        bool forcePostback = filterLabel.EndsWith("!"); // v2.5.124
                        if (forcePostback)
                        {
                            filterLabel = filterLabel.Remove(filterLabel.Length - 1, 1);
                            if (trace) { traceLog += "<li>Force Postback=" + filterLabel; }
                        }

                        bool doFocus = false;
                        if (filterLabel.StartsWith("!")) // v2.5.124
                        {
                            doFocus = true;
                            filterLabel = filterLabel.Substring(1);
                        }

                        string filterSize = "";
                        if (filterLabel.Contains(":"))
                        {
                            int filterPos = filterLabel.IndexOf(":");
                            filterSize = filterLabel.Substring(filterPos + 1);
                            filterLabel = filterLabel.Substring(0, filterPos);
                        }

                        // Without '|', the caption is the field text itself, and its '@' or '^'
                        // prefix is removed just below.
                        string fColumn = filterLabel;
                        if (fColumn.Contains("|"))
                        {
                            int fColPos = fColumn.IndexOf("|");
                            filterLabel = fColumn.Substring(0, fColPos);
                            fColumn = fColumn.Substring(fColPos + 1);
                        }

                        // sFilter keeps the field part with its type prefix. Combi matching below
                        // compares against these stored values.
                        sFilter[i] = filterLabel;

                        //v3.2.18
                        if (fColumn.EndsWith("%"))
                        {
                            fColumn = fColumn.Replace("%", "");
                        }
                        if (fColumn.ToLower() == "firstname")
                        {
                            fColumn = "First Name";
                        }
                        if (fColumn.ToLower() == "lastname")
                        {
                            fColumn = "Last Name";
                        }

                        //v3.1.2c 
                        if (fColumn.StartsWith("@") || fColumn.StartsWith("^"))
                        {
                            fColumn = fColumn.Substring(1);
                        }
                        filterField.Text += HttpUtility.HtmlEncode(fColumn) + ":&nbsp;";

                        // '$' entries get no visible caption.
                        if (!filterLabel.StartsWith("$"))
                        {
                            Controls.Add(filterField);
                        }
                        if (_SearchFilterVertical || filterColumns > 0)
                        {
                            Controls.Add(new LiteralControl("</td><td>"));
                        }

                        // One list is added per filter entry of any type, so comboValues indexes
                        // match filter positions.
                        comboValues.Add(new ArrayList());
                        //2.0.054.16

                        if (filterLabel.StartsWith("@") || filterLabel.StartsWith("^"))
                        {
                            hasComboFilters = true;
                            hasFilterInputs = true;

                            combo[i] = new DropDownList(); // 3.1.1.2
                            combo[i].ID = "AESDcombo" + i;
                            // A dropdown posts back on change when it is the only filter, is
                            // forced with '!', or any cascaded combo exists.
                            combo[i].AutoPostBack = sFilter.Length == 1 || forcePostback || hasCascadedCombos; // v2.5.124
                            if (forcePostback) // v2.5.124
                            {
                                combo[i].SelectedIndexChanged += new EventHandler(ComboFilter_Changed);
                            }
                            if (filterSize != "") // v2.5.124
                            {
                                // Int32.Parse throws on a non-numeric width. The catch below then
                                // skips this filter's remaining controls and moves on to the next
                                // entry.
                                combo[i].Width = Int32.Parse(filterSize);
                            }
                            //2.0.556 cascading combos
                            comboIsJoin[i] = filterLabel.StartsWith("^");
                            if (!comboIsJoin[i])
                            {
                                if (filterSize != "") // v2.5.124
                                {
                                    combo[i].Width = Int32.Parse(filterSize);
                                }
                            }
                            if (comboIsJoin[i] && hasCascadedCombos)
                            {
                                // Cascaded combos get IDs based on webPartID and their own
                                // data-bound and change handlers.
                                combo[i].ID = webPartID + "cascaded" + i;
                                combo[i].DataBound += new EventHandler(cascadedCombo_DataBound);
                                combo[i].SelectedIndexChanged += new EventHandler(cascadedCombo_Changed);
                            }
                            combo[i].EnableViewState = true;

                            {
                                // The first character ('@' or '^') is removed so the field name
                                // can be looked up as a query key. "?Dept=Sales" preselects
                                // "Sales" for "@Dept", switches on postback, and lets the grid
                                // render. filterSubmitted is set only on the first load.
                                filterLabel = filterLabel.Substring(1);
                                if (HttpContext.Current.Request.QueryString[filterLabel] != null)
                                {
                                    combo[i].SelectedValue = HttpContext.Current.Request.QueryString[filterLabel];
                                    combo[i].AutoPostBack = true;
                                    suppressGV = false; //2.4.130
                                    if (!Page.IsPostBack)
                                    {
                                        filterSubmitted = true; //version 1.0.22
                                    }
                                }
                            }
                            Controls.Add(combo[i]);
                            comboIsLookup[i] = false;

                        }
                        else if (filterLabel.StartsWith("$"))
                        {
                            if (filterLabel.Contains("["))
                            {
                                // A '$' entry with '[' always switches to OR filters. "$A=[B]"
                                // links this entry to the earlier filter stored as "@B". Only
                                // earlier positions are searched, so the '@' filter must come
                                // first, and the last match wins.
                                useOrFilters = true;
                                int j = filterLabel.IndexOf("=");
                                if (j > 0)
                                {
                                    string filterValue = filterLabel.Substring(j + 1);
                                    filterLabel = filterLabel.Substring(0, j);
                                    if (filterValue.StartsWith("["))
                                    {
                                        filterValue = filterValue.Substring(1);
                                        filterValue = filterValue.Replace("]", "");
                                        if (trace) { traceLog += "<li>Combi Filter:" + filterLabel + "=" + filterValue; }
                                        // struct fields: $StructStartDate=$StructEndDate[StructStartDate]
                                        for (int j2 = 0; j2 < i; j2++)
                                        {
                                            if (sFilter[j2] == "@" + filterValue)
                                            {
                                                comboCombi[i] = j2;
                                                comboCombiField[i] = filterLabel;
                                                if (trace) { traceLog += "|isCombo:" + j2 + "=" + filterLabel; }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            hasFilterInputs = true;

                            tbox[i] = new TextBox();
                            //2.0.054.16
                            if (focusTextbox == -1)
                            {
                                if (doFocus)
                                {
                                    focusTextbox = i;
                                }
                            }
                            // setting tbox ID inhibits initial focus
                            if (!string.IsNullOrEmpty(resetButton))
                            {
                                tbox[i].ID = "AESDtbox" + i; //2.4.23
                            }
                            // A single textbox filter posts back on change, so no button is needed
                            // for it.
                            tbox[i].AutoPostBack = sFilter.Length == 1;
                            tbox[i].CssClass = "ms-input";
                            tbox[i].Columns = 16;
                            if (filterSize != "") // v2.5.124
                            {
                                tbox[i].Width = Int32.Parse(filterSize);
                            }

                            // Unlike combos, the textbox query key is the caption-stripped label
                            // as is. A value there prefills the box and unsuppresses the grid.
                            if (HttpContext.Current.Request.QueryString[filterLabel] != null)
                            {
                                tbox[i].Text = HttpContext.Current.Request.QueryString[filterLabel];
                                suppressGV = false; //2.4.130
                                if (!Page.IsPostBack)
                                {
                                    filterSubmitted = true; //version 1.0.22
                                }
                            }
                            Controls.Add(tbox[i]);

                        }

                        if (_SearchFilterVertical)
                        {
                            Controls.Add(new LiteralControl("</td></tr>"));
                        }
                        else if (filterColumns > 0)
                        {
                            Controls.Add(new LiteralControl("</td>"));
                            if ((i + 1) % filterColumns == 0)
                            {
                                Controls.Add(new LiteralControl("</tr>"));
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        lit += "<br>Search Filter Create Error: " + ex.Message;
                    }
                }

                //2.5.131 button add extra cell if required
                try
                {
                    // Two empty cells per missing filter complete the last row. With 5 filters in
                    // 3 columns, 5 % 3 = 2, so one pair is added before the row closes.
                    if (filterColumns > 0 && sFilter.Length % filterColumns != 0)
                    {
                        for (int i = sFilter.Length % filterColumns; i < filterColumns; i++)
                        {
                            Controls.Add(new LiteralControl("<td>&nbsp;</td><td>&nbsp;</td>"));
                        }
                        Controls.Add(new LiteralControl("</tr>"));
                    }

                    // The Search button appears only when a textbox or dropdown exists,
                    // "/nobutton" is absent, and either several filters exist or "/button" was
                    // given.
                    if (hasFilterInputs)
                    {
                        if (showFilterButton)
                        {
                            if (sFilter.Length > 1 || setFirstFocus)
                            {
                                if (_SearchFilterVertical)
                                {
                                    Controls.Add(new LiteralControl("<tr><td colspan=2 align=right>"));
                                }
                                else if (filterColumns > 0)
                                {
                                    // The button cell spans both cells of every column, e.g. 3
                                    // columns give colspan 6.
                                    Controls.Add(new LiteralControl("<tr><td colspan=" + (filterColumns * 2) + " align=right>"));
                                }
                                Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
                                FilterButton = new Button();
                                FilterButton.ID = "FilterButton";
                                FilterButton.Text = " " + localeString[0] + " "; //v2.5.112
                                FilterButton.CssClass = "UserButton AESDButton"; //2.0.7
                                FilterButton.Click += new EventHandler(FilterButton_Click);
                                Controls.Add(FilterButton);

                                // Making the button the form default lets Enter submit through it.
                                if (firstForce || chromeBrowser) //v3.1.4-2
                                {
                                    Page.Form.DefaultButton = FilterButton.UniqueID; //2.4.19c
                                }

                                //2.0.5
                                if (!string.IsNullOrEmpty(resetButton))
                                {
                                    // The reset input runs a client function from the embedded
                                    // script resource registered next. It is shown only when a
                                    // reset label is configured.
                                    Controls.Add(new LiteralControl("&nbsp;<input class=\"UserButton AESDButton\" type=\"button\" onclick='resetAESDfilter()' value='" + HttpUtility.HtmlAttributeEncode(resetButton) + "' />"));
                                    Page.ClientScript.RegisterClientScriptResource(GetType(), "IxsaTra.reset.js"); //v2.0.007
                                }
                                //2.0.556
                                if (!string.IsNullOrEmpty(refreshButton))
                                {
                                    Controls.Add(new LiteralControl("&nbsp;<input class=\"UserButton AESDButton\" type=\"button\" onclick='refreshAESDpage()' value='" + HttpUtility.HtmlAttributeEncode(refreshButton) + "' />"));
                                }
                                if (_SearchFilterVertical || filterColumns > 0)
                                {
                                    Controls.Add(new LiteralControl("</td></tr>"));
                                }
                            }
                        }
                    }

                    if (_SearchFilterVertical || filterColumns > 0)
                    {
                        Controls.Add(new LiteralControl("</table>"));
                    }
                    else
                    {
                        Controls.Add(new LiteralControl("</p>"));
                    }

                }
                catch (Exception ex)
                {
                    lit += "<br>Search Filter Buttons Create Error: " + ex.Message;
                }
            }
            // When the header is not static, its literal is added here, after the filters and
            // above the grid.
            if (!staticHeader)
            {
                headText = new LiteralControl();
                Controls.Add(headText);
            }

            // A numeric "pagesize" query value overrides the property; a non-numeric one is
            // ignored.
            pageSize = _PageSize;
            if (HttpContext.Current.Request.QueryString["pagesize"] != null)
            {
                int size;
                if (Int32.TryParse(HttpContext.Current.Request.QueryString["pagesize"], out size)) { pageSize = size; }
            }

            // The grid exists only when not suppressed, so code that uses gridView has to allow
            // for a missing grid.
            if (!suppressGV)
            {
                try
                {
                    gridView = new MySPGridView();
                    //2.4.19d
                    gridView.EnableViewState = false;
                    gridView.AutoGenerateColumns = false;
                    gridView.AllowSorting = true;
                    gridView.Sorting += new GridViewSortEventHandler(gv_Sorting);
                    // Paging is enabled only for a positive page size. AESD_PagerPosition "1" puts
                    // the pager on top, "2" on top and bottom, and any other value leaves the
                    // default bottom position.
                    if (pageSize > 0)
                    {
                        gridView.AllowPaging = true;
                        if (ConfigurationSettings.AppSettings["AESD_PagerPosition"] == "1")
                        {
                            gridView.PagerSettings.Position = PagerPosition.Top;  //v2.4.133
                        }
                        if (ConfigurationSettings.AppSettings["AESD_PagerPosition"] == "2")
                        {
                            gridView.PagerSettings.Position = PagerPosition.TopAndBottom;  //v2.4.132
                        }
                        gridView.PageSize = pageSize;
                        gridView.PagerStyle.CssClass = "AESDpager";
                        gridView.PageIndexChanging += new GridViewPageEventHandler(gv_PageIndexChanging);
                    }
                    gridView.RowDataBound += new GridViewRowEventHandler(gv_RowDataBound);
                    gridView.RowStyle.VerticalAlign = VerticalAlign.Middle; // 2.4.132
                    if (!string.IsNullOrEmpty(_AlternateRowColor))
                    {
                        // "#f0f0f0;#ffffff" gives alternating rows #f0f0f0 and the other rows
                        // #ffffff. An unparsable colour throws, and the catch below reports it.
                        string[] altColors = _AlternateRowColor.Split(';');
                        gridView.AlternatingRowStyle.BackColor = System.Drawing.ColorTranslator.FromHtml(altColors[0]);
                        if (altColors.Length > 1)
                        {
                            gridView.RowStyle.BackColor = System.Drawing.ColorTranslator.FromHtml(altColors[1]);
                        }
                    }
                    if (!_ShowHeader)
                    {
                        gridView.ShowHeader = false;
                    }
                    // printButton
                    if (_PrintButton)
                    {
                        Controls.Add(new LiteralControl("<div id='AEEDgrid'>"));
                    }

                    Controls.Add(gridView);

                    // printButton
                    if (_PrintButton)
                    {
                        Controls.Add(new LiteralControl("</div>"));
                    }
                    if (pageSize > 0)
                    {
                        // Clearing the template makes the grid render its built-in pager.
                        gridView.PagerTemplate = null;
                    }

                    if (ExportEnabled)
                    {
                        lbexport.ID = "ExportButton";

                        string export = "Export..";
                        // The export label comes from the seventh localisation entry only when at
                        // least seven exist.
                        if (localeString.Length > 6)
                        {
                            export = localeString[6];
                        }

                        lbexport.Text = export + "&nbsp;&nbsp;";//v3.1.0.1
                        lbexport.Click += new EventHandler(Export_Click);
                        Controls.Add(lbexport);
                    }
                }
                catch (Exception ex)
                {
                    lit += "<br>GridView Create Error: " + ex.Message;
                }
            }

            // detail popup
            listName = _ListName.Trim();
            if (HttpContext.Current.Request.QueryString["list"] != null)
            {
                listName = HttpContext.Current.Request.QueryString["list"];
            }

            // {id} and {template} stay as literal placeholders in this URL.
            string detailPage = SPContext.Current.Web.Url + "/_layouts/AEDetailViewWebpart/AEDetailView.aspx?AEDVList=" + listName + "&AEDVId={id}&AEDVTemplate={template}";//v2.5.102

            siteName = _SiteName;
            if (HttpContext.Current.Request.QueryString["site"] != null) // v2.5.116
            {
                siteName = HttpContext.Current.Request.QueryString["site"];
            }
            // The site parameter is appended only when a site name was given by property or query.
            if (!string.IsNullOrEmpty(siteName)){
                detailPage += "&AEDVSite=" + siteName;
            }

            // The string ends with the closing '>' of an anchor's opening tag. It is an attribute
            // fragment that goes after "<a ", and clicking it opens the detail page in a
            // SharePoint modal dialog titled popupTitle.
            detailPopup = "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'" + detailPage + "', title:'" + popupTitle + "'})}tdql1();\" href=\"#\">"; // v2.5.134 v2.5.6.1
        }

    }
}
