/*
 * Runs the web part's pre-render stage, which builds a filterable list grid. It first settles
 * licensing from a property, app settings, a License.txt file or, for tiles, the query string, and
 * stops with an evaluation notice when nothing grants a license. It then opens the configured
 * site, web and list, collects distinct values for the "@" combo filters and one image attachment
 * per item, and may answer a "__VCARD" postback with a vCard download. Otherwise it builds CAML
 * from grid sorting or sortby, the A-Z index, the textbox, combo and "$" filters and the view's
 * Where clause, binds it through an SPDataSource to gridView, and can stream the rows as CSV.
 * Messages gather in lit and traceLog, and myWeb and mySite opened here for siteName are released
 * in OnUnload.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Configuration;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Web.Hosting;

namespace IxsaTra
{
    public partial class AlneTor : WebPart
    {

        /// <summary>
        /// This Web Part builds and shows a dynamic combo box to filter an employee directory by Department, or Location etc.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // A disabled part leaves before any trace entry, license check or list access happens.
            if (isDisabled) { return; }
            // The A-Z ViewState value is logged here before azIndex is possibly refilled from
            // ViewState further down, so the trace shows the raw stored state.
            if (trace) { traceLog += "<li><b>OnPreRender</b><li>AZ Viewstate:" + ViewState["azIndex"]; }
            // Debug levels below 8 stop pre-render entirely and leave only this note in lit; 8 and
            // above continue, and level 10 also dumps every list field into the trace further
            // down.
            if (debug < 8) { lit += "<br>Prerender early exit"; return; }
            // focusTextbox is an index into tbox, with -1 meaning that no filter textbox receives
            // focus.
            if (focusTextbox > -1) { tbox[focusTextbox].Focus(); }

            // editMode only records that a WebPartManager exists on the page, whatever its mode;
            // DesignView is set only for the edit display mode and later forces the combos to be
            // rebound on postbacks.
            bool editMode = false;
            bool DesignView = false;
            try
            {
                WebPartManager wmgr = WebPartManager.GetCurrentWebPartManager(this.Page);
                if (wmgr != null)
                {
                    editMode = true;
                    if (wmgr.DisplayMode == WebPartManager.EditDisplayMode)
                    {
                        DesignView = true;
                    }
                }
            }
            catch (Exception ep)
            {
                // If the manager lookup throws, both flags stay false and only the message is
                // added to lit, so rendering continues as in browse mode.
                lit += "<br>Web Part Manager:" + ep.Message;
            }

            // DateTime.MinValue means no install date has been stored yet, so the first render
            // stamps the current time; tiles never stamp one because they do not use the
            // evaluation period.
            if ((InstallDate == DateTime.MinValue) && (!isTile))
            {
                InstallDate = DateTime.Now;  //Set install date to first save  
                if (editMode)
                {
                    // Marking personalization dirty is what makes the new InstallDate get saved,
                    // and it is attempted only when a WebPartManager was found.
                    SetPersonalizationDirty();
                }
            }

            // Key sources are tried in order: the _LicenseKey property, the "AESD" and then "AEWB"
            // app settings, a License.txt file, and for tiles the "lk" query string; the first
            // non-empty value wins.
            string LicenseKey = _LicenseKey;
            //Read License Key
            if (String.IsNullOrEmpty(LicenseKey))
            {
                LicenseKey = ConfigurationSettings.AppSettings["AESD"];
            }
            if (String.IsNullOrEmpty(LicenseKey))
            {
                LicenseKey = ConfigurationSettings.AppSettings["AEWB"];
            }

            if (String.IsNullOrEmpty(LicenseKey)) //try to read global shared key from file
            {
            try
            {
                // The physical _layouts path is mapped and its "\14" segment rewritten for
                // SPVersion 15 or 16, then cut at its last backslash; for example a path ending
                // "\15\TEMPLATE\LAYOUTS" gives "\15\TEMPLATE\Features\IxsaTra\License.txt".
                string licDir = HttpContext.Current.Server.MapPath("~\\_layouts");
                if (SPVersion == 15)  //for SharePoint 2013 path is different
                { licDir = licDir.Replace("\\14", "\\15"); }
                else if (SPVersion == 16) { licDir = licDir.Replace("\\14", "\\16"); }  //for SharePoint 2016
                if (trace) { traceLog += "<li>Feature Folder=" + licDir; }
                int pos = licDir.LastIndexOf("\\");
                string licFile = licDir.Substring(0, pos) + "\\Features\\IxsaTra\\License.txt";
                if (trace) { traceLog += "<br>LicFile=" + licFile; }
                // The whole file content becomes the key; a missing or unreadable file throws into
                // the empty catch below, leaving LicenseKey empty so later sources and the
                // evaluation path still apply.
                StreamReader sr = new StreamReader(licFile);
                LicenseKey = sr.ReadToEnd();
                if (trace) { traceLog += "<br>LicKey=[" + LicenseKey + "]"; }
                sr.Close();
                }
                catch { }
            }

            //for Tiles read licenses key from URL
            if ((string.IsNullOrEmpty(LicenseKey)) && (isTile))
            {
                 // Only tiles read the key from the "lk" query string, and only when every earlier
                 // source was empty.
                 LicenseKey = HttpContext.Current.Request.QueryString["lk"];
            }

            //Check License
            if (String.IsNullOrEmpty(LicenseKey))
            {
                // Without any key, tiles get no evaluation handling here, so Licensed keeps
                // whatever value it had; other parts measure evaluation days from _InstallDate.
                if (!isTile)
                {
                    // Example: installed 12 days ago gives Licensed 4 and "18 days left"; at 30
                    // days it still passes with 0 left, and from 31 days only lic is set, so
                    // Licensed stays 0 and rendering ends at the check below.
                    TimeSpan ts = DateTime.Now - _InstallDate;
                    if (ts.Days > 30)  //Eval restriction
                    {
                        lic = "30 day Evaluation period has expired!";
                    }
                    else
                    {
                        Licensed = 4;  //30 day evaluation
                        licenseInfo = "30 day Evaluation period: " + (30 - ts.Days) + " days left";
                    }
                }
            }
            else  //License Key available
            {
                try
                {
                    // lic starts out as the invalid message and is cleared only when every check
                    // below passes, so any early mismatch leaves it in place.
                    licenseInfo = ""; lic = "Invalid License Key";
                    // The key is split on '-' into at least six parts; fewer parts or a
                    // non-numeric part throw and are reported through the catch below, with
                    // Licensed left unchanged.
                    String[] privkeys = LicenseKey.Split('-');

                    if (((privkeys[0] == "AESD" && privkeys[1] == "2") || privkeys[0] == "AEWB")) //License Key
                    {
                        // Parts two to four are read as numbers; an expdays value of 11 marks an
                        // evaluation key, which skips the version checks and reports the remaining
                        // days.
                        int maxusr = int.Parse(privkeys[2]);
                        int myBuild = int.Parse(privkeys[3]);
                        int expdays = int.Parse(privkeys[4]);

                        // For SPVersion 16 the build number in the key must reach a minimum, a
                        // higher one when SPBuild exceeds 10000; otherwise lic names the missing
                        // version and the part stays unlicensed.
                        if ((SPVersion == 16) && (SPBuild > 10000) && (myBuild < 28130) && (expdays!=11)) //2019
                        {
                            lic = "No valid SP 2019 License Key";
                        }
                        else
                            if ((SPVersion == 16) && (myBuild < 27254) && (expdays != 11))  //2016
                        {
                            lic = "No valid SP 2016 License Key";
                        }

                        else
                        {
                        // A checksum computed from two key fields must equal the sixth field; on
                        // mismatch lic keeps its "Invalid License Key" text.
                        int key = (maxusr + myBuild) % 99;
                        if (key == int.Parse(privkeys[5]))
                        {
                            {
                                // Today's day count since a fixed base date is compared with the
                                // key's build field, which therefore also acts as the last valid
                                // day; for evaluation keys the difference is shown as the days
                                // left.
                                DateTime baseDate = new DateTime(1951, 10, 17);
                                TimeSpan ts = DateTime.Now - baseDate;
                                int today = ts.Days;
                                if (today <= myBuild)
                                {
                                    lic = ""; Licensed = 4;
                                    if (expdays == 11)
                                    { lic = "Evaluation copy:" + (myBuild - today) + " days left"; }
                                }
                                else
                                {
                                    lic = "Trial License has expired!";
                                }
                            }
                        }
                        }
                    }
                }
                catch
                {
                    // Any parse or index failure in the key replaces lic with this message without
                    // granting a license.
                    lic = "<br>License Key Error";
                }
            }


            //Check Licence
            if ((Licensed == 0) && (!isTile))
            {
                // With no license the evaluation notice is appended and pre-render ends, so no
                // list is opened, no combos are filled and the grid is never bound.
                lic += "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5785'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2024 <a href='http://www.vendor.example'>Example Software Ltd</a>)";
                return; //End here for evaluation version without license key
            }

            //Start Custom Logic here..
            mySite = SPContext.Current.Site;
            // The "view" query string overrides the configured _ViewName; a value in square
            // brackets is resolved again further down.
            string myView = _ViewName;
            if (HttpContext.Current.Request.QueryString["view"] != null)
            { myView = HttpContext.Current.Request.QueryString["view"]; }
            myWeb = null;
            myOnline = false;
            // vScope keeps the default scope unless a view with a files-only or recursive scope is
            // chosen below.
            SPViewScope vScope = SPViewScope.Default;
            // reason records how far list loading got (1 site, 2 views, 3 combo fill; later 20 to
            // 22 during binding) and is appended to error messages.
            int reason = 1;
            // -1 and 999 mean no combo caused the postback; they are chosen so that the later
            // "lower than this filter's index" comparisons are false for every filter.
            int cascadedNumber = -1;
            int combonumber = 999;
            bool vcard = false;
            try
            {
                // A siteName starting with "http" opens a separate SPSite and sets myOnline so
                // OnUnload disposes it; any other non-empty siteName opens a web inside the
                // current site; an empty one reuses the context web.
                if (!string.IsNullOrEmpty(siteName))
                {
                    if (siteName.StartsWith("http"))
                    {
                        myOnline = true;
                        mySite = new SPSite(siteName);
                        myWeb = mySite.OpenWeb();
                    }
                    else
                    {
                        myWeb = mySite.OpenWeb(siteName);
                    }
                }
                else
                {
                    myWeb = SPContext.Current.Web;
                }

                if (trace)
                {
                    traceLog += "<li>Site Url=" + mySite.Url;
                    traceLog += "<li>Web Url=" + myWeb.Url;
                }

                // A postback with a non-empty event argument can be a vCard request; it counts as
                // one only when the target is "__VCARD" and no filter form was submitted in the
                // same request.
                if (Page.IsPostBack && !String.IsNullOrEmpty(HttpContext.Current.Request["__EVENTARGUMENT"]))
                {
                    string eventTarget = HttpContext.Current.Request["__EVENTTARGET"];
                    if (trace) { traceLog += "<li>EventTarget=" + eventTarget; }
                    //vCard from Postback?
                    if ((eventTarget == "__VCARD") && (!filterSubmitted))
                    {
                        vcard = true;
                    }

                }

                // A vCard request skips list loading, combo filling and attachments, since the
                // vCard branch reads the single item by itself.
                if ((!vcard) && (!String.IsNullOrEmpty(listName)))
                {
                    if (Page.IsPostBack)
                    {
                        string __EVENTTARGET = HttpContext.Current.Request["__EVENTTARGET"];
                        string __EVENTARGUMENT = HttpContext.Current.Request["__EVENTARGUMENT"];
                        if (trace) { traceLog += "<li>EventTar=" + __EVENTTARGET + "<li>EventArg=" + __EVENTARGUMENT; }

                        // The posting control's number is taken from the text after "cascaded" or
                        // "combo"; for example a target ending "cascaded2" gives cascadedNumber 2,
                        // which later resets the selections of cascaded filters with higher
                        // indexes.
                        if (hasCascadedCombos)
                        {
                            if (__EVENTTARGET.Contains("cascaded"))
                            {
                                int pos = __EVENTTARGET.IndexOf("cascaded");
                                string p = __EVENTTARGET.Substring(pos + 8);
                                cascadedNumber = int.Parse(p);
                                if (trace) { traceLog += "<br>CascadedCombo ID=" + cascadedNumber; }
                            }
                            else
                                if (__EVENTTARGET.Contains("combo"))
                            {
                                int pos = __EVENTTARGET.IndexOf("combo");
                                string p = __EVENTTARGET.Substring(pos + 5);
                                combonumber = int.Parse(p);
                                if (trace) { traceLog += "<br>Combo ID=" + combonumber; }
                            }
                        }
                    }

                    // myitems is only filled when combos or the attachment column need item
                    // values; otherwise it stays null and the loop below is skipped.
                    SPListItemCollection myitems = null;
                    try
                    {
                        // The list is looked up by title; a missing list throws into the catch at
                        // the end of this block, which reports the list name and reason.
                        myList = myWeb.Lists[listName];
                        int BaseTemplate = (int)myList.BaseTemplate;
                        if (trace) { traceLog += "<li>List Type=" + BaseTemplate + "<br>List Title=" + myList.Title + "<br>List View URL=" + myList.DefaultViewUrl; }

                        // Lists with base template 109 and no configured image column fall back to
                        // the "URL Path" column.
                        if ((BaseTemplate == 109) && (string.IsNullOrEmpty(AESDImageColumn)))
                        { AESDImageColumn = "URL Path"; }  //Default Page Image Library Column

                        // Template 600 marks an external list, which later switches the ID column
                        // to BdcIdentity, adds explicit ViewFields and wraps combo values in
                        // CDATA.
                        isExternalList = (BaseTemplate == 600);

                        if (trace && !isExternalList)
                        {
                            // The attachments field's internal name is looked up only for tracing
                            // and is skipped for external lists.
                            string alc = myList.Fields[SPBuiltInFieldId.Attachments].InternalName;
                            if (trace) { traceLog += "<li>Attachment Internal Column=" + alc; }
                        }
                        if (trace) { traceLog += "<li>AESD_ImageColumn=" + AESDImageColumn; }

                        try
                        {
                            // Each form URL is built from the web URL plus the form's relative
                            // URL; if a form is missing only the trace notes it, and the URLs keep
                            // their earlier values.
                            listEditUrl = myWeb.Url + "/" + myList.Forms[PAGETYPE.PAGE_EDITFORM].Url;  //PAGE_DISPLAYFORM, PAGE_EDITFORM, PAGE_NEWFORM, PAGE_MAX
                            listViewUrl = myWeb.Url + "/" + myList.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url;
                            newItemUrl = myWeb.Url + "/" + myList.Forms[PAGETYPE.PAGE_NEWFORM].Url;
                            if (SP2010) { newItemUrl += "?Source=" + pageURL; }
                        }
                        catch (Exception epp)
                        {
                            if (trace) { traceLog += "<br>EditForm and/or DisplayForm not found!<br>" + epp.Message + "<br>" + epp.StackTrace; }
                        }

                        if (_AddNewItem)
                        {
                            // Add permission is checked only when adding new items is enabled, so
                            // isListAuthor is otherwise left as it was.
                            isListAuthor = myList.DoesUserHavePermissions(Microsoft.SharePoint.SPBasePermissions.AddListItems);
                        }

                        reason = 2;
                        if (!String.IsNullOrEmpty(myView))  //filter by view
                        {
                            // A bracketed name points at a query string parameter; for example
                            // "[v]" with "?v=Staff" selects the view "Staff".
                            if ((myView.StartsWith("[")) && (myView.EndsWith("]"))) { myView = HttpContext.Current.Request.QueryString[myView.Substring(1, myView.Length - 2)]; }  //extract view

                            SPView mview = myList.Views[myView];
                            // Reading items through the view lets its filter limit the values that
                            // appear in the combos.
                            if ((hasComboFilters) || (usesAttachmentColumn)) { myitems = myList.GetItems(mview); } //FIling Combo with new Method

                            if (trace) { traceLog += "<li>View Scope=" + mview.Scope.ToString(); }

                            // Files-only and recursive views hide folders, and their scope is kept
                            // for the SPDataSource so the grid lists items the same way.
                            if ((mview.Scope == SPViewScope.FilesOnly) || (mview.Scope == SPViewScope.Recursive))
                            {
                                showFolders = false;
                                vScope = mview.Scope;  //preserve the view scope
                            }

                        }
                        else
                        {
                            // Without a view the combos and attachments are fed from every item of
                            // the list.
                            if ((hasComboFilters) || (usesAttachmentColumn)) { myitems = myList.Items; } //Filling combo with Standard
                        }

                        if ((hasComboFilters) || (usesAttachmentColumn))
                        { //Filling Combo with FIlter values
                            try
                            {
                                reason = 3;
                                if (trace) { traceLog += "<li>Fill Combos and Attachments.."; }
                                // Each item is scanned once, and for every filter that is a combo
                                // ("@") or is joined into another combo its field value is merged
                                // into the value list of the target combo.
                                foreach (SPListItem myItem in myitems)
                                {
                                    if (!String.IsNullOrEmpty(searchFilter))
                                    {
                                        for (int i = 0; i < sFilter.Length; i++)
                                        {
                                            string cField = sFilter[i];
                                            //see if it is a combo
                                            if ((cField.StartsWith("@")) || (comboCombi[i] >= 0))
                                            {
                                                // combi is the combo whose value list receives
                                                // values: the filter itself, or for a joined filter
                                                // the combo in comboCombi[i], read from the field in
                                                // comboCombiField[i].
                                                int combi = i;
                                                if (comboCombi[i] >= 0)
                                                {
                                                    if (trace) { traceLog += "<br>Combo Combi=" + cField; }
                                                    cField = comboCombiField[i];
                                                    combi = comboCombi[i];
                                                    if (trace) { traceLog += "|" + cField; }
                                                }

                                                // The first entry of each value list is an empty
                                                // string, giving the combo a blank choice that adds
                                                // no condition.
                                                if ((comboValues[combi] as ArrayList).Count == 0) { (comboValues[combi] as ArrayList).Add(""); }  //blank entry
                                                // The first character is dropped as the "@" marker;
                                                // joined fields from comboCombiField lose their
                                                // first character the same way.
                                                cField = cField.Substring(1);  //remove "@"
                                                try
                                                {
                                                    if (myList.Fields.ContainsField(cField))
                                                    {
                                                        if (myItem[cField] != null)
                                                        {
                                                            bool addText = true;
                                                            string thisCV = myItem[cField].ToString(); //could be combo
                                                            if (fullTrace) { traceLog += "<li>Combo Value:" + thisCV; }

                                                            // The field's type is read through its internal
                                                            // name; if that lookup fails only lit notes it, and
                                                            // the value is handled as plain text.
                                                            string iName = myList.Fields[cField].InternalName;
                                                            bool isLookup = false;
                                                            try
                                                            {
                                                                isLookup = (myItem.Fields.GetFieldByInternalName(iName).Type == SPFieldType.Lookup);
                                                            }
                                                            catch (Exception e6)
                                                            {
                                                                lit += "<br>Combo isLookup failed:" + e6.Message;
                                                            }

                                                            // A multi-value lookup adds each lookup text once; a
                                                            // single lookup value such as "12;#Sales" is cut
                                                            // after ";#" to "Sales" and then added as plain text
                                                            // below.
                                                            if (isLookup)
                                                            {
                                                                if (trace) { traceLog += "<li>Combo Lookup:" + thisCV; }
                                                                SPFieldLookupValueCollection columnValue = myItem[cField] as SPFieldLookupValueCollection;
                                                                if (columnValue != null)
                                                                {
                                                                    if (trace) { traceLog += "<li>..Lookup values"; }
                                                                    foreach (SPFieldLookupValue val in columnValue)
                                                                    {
                                                                        if (trace) { traceLog += "="+val.LookupValue; }
                                                                        if (!(comboValues[combi] as ArrayList).Contains(val.LookupValue))
                                                                        { (comboValues[combi] as ArrayList).Add(val.LookupValue); }
                                                                    }
                                                                    addText = false;
                                                                }
                                                                else
                                                                {
                                                                    if (trace) { traceLog += "<li>..Single Lookup value"; }
                                                                    int pos = thisCV.IndexOf(";#");
                                                                    if (pos > 0) { thisCV = thisCV.Substring(pos + 2); }
                                                                }
                                                            }
                                                            else
                                                            if (thisCV.StartsWith(";#") && thisCV.EndsWith(";#"))
                                                            {
                                                                thisCV = thisCV.Replace(";#", "|").Trim('|');
                                                                if (trace) { traceLog += "<li>MultichoiceCombo:" + thisCV; } //simple multi choice
                                                                string[] thisCVs = thisCV.Split('|');
                                                                for (int n = 0; n < thisCVs.Length; n++)
                                                                {
                                                                    if (!(comboValues[combi] as ArrayList).Contains(thisCVs[n]))
                                                                    {
                                                                        if (trace) { traceLog += "<li>MultiChoice added to Combo:" + cField + "=" + thisCVs[n]; }
                                                                        (comboValues[combi] as ArrayList).Add(thisCVs[n]);
                                                                    }
                                                                }
                                                                addText = false;//skip this
                                                            }
                                                            else
                                                                if (thisCV.Contains(";#"))
                                                            {
                                                                // Other ";#" values are cut after their first
                                                                // marker, and the combo is flagged as lookup so its
                                                                // filter later uses Value Type "Lookup".
                                                                thisCV = thisCV.Substring(thisCV.IndexOf(";#") + 2); //take off tag
                                                                comboIsLookup[combi] = true;
                                                            }
                                                            else
                                                                if (thisCV.Contains("|"))
                                                            {

                                                                // Values with a pipe are split on ';' into parts; a
                                                                // part whose text from the pipe onward is exactly 37
                                                                // characters long is treated as a tag, and the label
                                                                // before the pipe is added.
                                                                string[] tags = thisCV.Split(';');
                                                                for (int t = 0; t < tags.Length; t++)
                                                                {

                                                                    int pos = tags[t].IndexOf("|");
                                                                    if (trace) { traceLog += "<li>Combo filter meta check:" + (tags[t].Length - pos); }
                                                                    if ((tags[t].Length - pos) == 37)  //Social meta
                                                                    {
                                                                        string tag = tags[t].Substring(0, pos);
                                                                        if (!(comboValues[combi] as ArrayList).Contains(tag))
                                                                        {//add to combo
                                                                            if (trace) { traceLog += "<li>Tag added to Combo:" + tag; }
                                                                            (comboValues[combi] as ArrayList).Add(tag);
                                                                        }
                                                                        addText = false;//skip this
                                                                    }
                                                                }
                                                            }

                                                            // Any ";#" text still left is split on '#' and
                                                            // trimmed; numeric parts are skipped, so
                                                            // "Sales;#7;#Finance" adds "Sales" and "Finance".
                                                            if (thisCV.Contains(";#"))  //display value only MultiChoice Combo
                                                            {
                                                                if (trace) { traceLog += "|MLU"; }
                                                                foreach (string s in thisCV.Split('#'))
                                                                {
                                                                    string t = s.TrimEnd(';', '#');
                                                                    if (trace) { traceLog += "<br>" + t; }
                                                                    int skip = 0;
                                                                    if (!int.TryParse(t, out skip))  //if not a number add to combo
                                                                    {
                                                                        if (!(comboValues[combi] as ArrayList).Contains(t))
                                                                        {
                                                                            if (trace) { traceLog += " ..added to Combo"; }
                                                                            (comboValues[combi] as ArrayList).Add(t);
                                                                        }
                                                                    }
                                                                }
                                                                addText = false;//skip this
                                                            }


                                                            // Plain values are added only once, keeping each
                                                            // combo's list free of duplicates before it is
                                                            // sorted.
                                                            if ((addText) && (!(comboValues[combi] as ArrayList).Contains(thisCV)))
                                                            {
                                                                if (trace) { traceLog += "<li>added to Combo:" + cField + "=" + thisCV; }
                                                                (comboValues[combi] as ArrayList).Add(thisCV);  //add entry to combo values 
                                                            }

                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (trace) { traceLog += "<li>Combo Filter not found:" + cField; }
                                                    }
                                                }
                                                catch (Exception eq)
                                                {
                                                    // A failure on one combo field stops the whole
                                                    // pre-render after the message, so neither the grid
                                                    // nor the combos are bound.
                                                    lit += "<br>Combo Fill Error (" + cField + "): " + eq.Message; if (trace) { traceLog += "<li>" + eq.StackTrace; } return;
                                                }
                                            }

                                        }
                                    }

                                    //Fill Attachments Here
                                    if ((myList.Fields.ContainsField(attachmentColumn)) && (allowAttachments))
                                    {
                                        try
                                        {
                                            if ((bool)myItem[attachmentColumn])
                                            {
                                                // Only the first attachment whose extension appears
                                                // in the image, pdf or b64 list is kept, so
                                                // Attachments gets at most one URL per item, in item
                                                // order.
                                                foreach (string fileName in myItem.Attachments)
                                                {
                                                    if (trace) { traceLog += "<li>Attachment=" + myItem.Attachments.UrlPrefix + fileName; }
                                                    string fext = fileName.Substring(fileName.LastIndexOf('.')).ToLower();
                                                    if (".bmp.gif.jpg.png.jpeg.pdf.b64".IndexOf(fext) >= 0)
                                                    { Attachments.Add(myItem.Attachments.UrlPrefix + fileName); break; }

                                                }
                                            }
                                        }
                                        catch (Exception ea)
                                        { lit += "<br>Attachment column Error: " + ea.Message; }
                                    }

                                }
                            }
                            catch (Exception e2) { lit += "<br>Search Combo Error: " + e2.Message; }

                        }
                    }
                    catch (Exception el) { lit += listName + ": Sharepoint List not found:<br>" + el.Message + "/reason=" + reason; traceLog += "<li>" + el.StackTrace; }  //end of list tray
                }
                else if (!vcard) { lit = "No Sharepoint List defined!"; }
            }
            catch (Exception ez)
            {
                // A site or web that cannot be opened ends pre-render, leaving only the site name
                // in lit and the error text in the trace.
                lit += "<br>Site not found:" + siteName; if (trace) { traceLog += "<li>" + ez.Message; }
                return;
            }

#region VCard
            //VCARD creation for contact cards
            if ((vcard) && (!filterSubmitted))  //but skip vCard for search requests
            {
                // The event argument is the item ID; vCardMappings lists column names by position:
                // last name, first name, organisation, title, work phone, cell phone, email,
                // photo, home phone and address.
                vcard = false;
                string __EVENTARGUMENT = HttpContext.Current.Request["__EVENTARGUMENT"];
                if (trace) { traceLog += "<li>EventArg=" + __EVENTARGUMENT; }
                int pos = int.Parse(__EVENTARGUMENT);
                SPListItem vcitem = myWeb.Lists[listName].GetItemById(pos);
                StringWriter vcs = new StringWriter();
                vcs.WriteLine("BEGIN:VCARD");
                vcs.WriteLine("VERSION:3.0");
                try
                {
                    string[] vcards = vCardMappings.Split(',');
                    // Last and first name are required; a missing mapping or empty value throws
                    // into the catch below, and no file is sent.
                    string lastName = vcitem[vcards[0]].ToString();
                    string firstName = vcitem[vcards[1]].ToString();
                    vcs.WriteLine("N:" + lastName + ";" + firstName + ";;");
                    vcs.WriteLine("FN:" + firstName + " " + lastName);
                    // Every mapping and its value is also written into lit, which is what the part
                    // shows if the response is not replaced.
                    for (int v = 0; v < vcards.Length; v++)
                    {
                        lit += "<li>" + v + ":" + vcards[v];
                        if ((!string.IsNullOrEmpty(vcards[v])) && (vcitem[vcards[v]] != null))
                        {
                            lit += "=" + vcitem[vcards[v]].ToString();
                        }
                    }

                    // Positions from 2 on are optional: each line is written only when the mapping
                    // exists, is not empty and the item has a value.
                    if ((vcards.Length > 2) && (!string.IsNullOrEmpty(vcards[2])) && (vcitem[vcards[2]] != null))  //Org
                    {
                        vcs.WriteLine("ORG:" + vcitem[vcards[2]].ToString());
                    }
                    if ((vcards.Length > 3) && (!string.IsNullOrEmpty(vcards[3])) && (vcitem[vcards[3]] != null))  //Title
                    {
                        vcs.WriteLine("TITLE:" + vcitem[vcards[3]].ToString());
                    }
                    if ((vcards.Length > 4) && (!string.IsNullOrEmpty(vcards[4])) && (vcitem[vcards[4]] != null))  //TEL;work
                    {
                        vcs.WriteLine("TEL;WORK;VOICE:" + vcitem[vcards[4]].ToString());
                    }
                    if ((vcards.Length > 5) && (!string.IsNullOrEmpty(vcards[5])) && (vcitem[vcards[5]] != null))  //TEL;cell
                    {
                        vcs.WriteLine("TEL;CELL;VOICE:" + vcitem[vcards[5]].ToString());
                    }
                    if ((vcards.Length > 6) && (!string.IsNullOrEmpty(vcards[6])) && (vcitem[vcards[6]] != null))  //EMAIL
                    {
                        vcs.WriteLine("EMAIL;PREF;INTERNET:" + vcitem[vcards[6]].ToString());
                    }
                    if ((vcards.Length > 7) && (!string.IsNullOrEmpty(vcards[7])) && (vcitem[vcards[7]] != null))  //IMAGE
                    {
                        // The photo text must contain "base64"; the seven characters from there
                        // are skipped, so "data:image/png;base64,iVBOR..." writes "iVBOR..." as
                        // PNG data.
                        string phot = vcitem[vcards[7]].ToString();
                        int pos2 = phot.ToLower().IndexOf("base64");
                        vcs.WriteLine("PHOTO;ENCODING=BASE64;TYPE=PNG:" + phot.Substring(pos2 + 7));
                    }

                    if ((vcards.Length > 8) && (!string.IsNullOrEmpty(vcards[8])) && (vcitem[vcards[8]] != null))  //Phone Home
                    {
                        vcs.WriteLine("TEL;HOME;VOICE:" + vcitem[vcards[8]].ToString());
                    }
                    if ((vcards.Length > 9) && (!string.IsNullOrEmpty(vcards[9])) && (vcitem[vcards[9]] != null))  //Adress
                    {
                        vcs.WriteLine("ADR;TYPE=HOME:;;" + vcitem[vcards[9]].ToString());
                    }


                    vcs.WriteLine("END:VCARD");

                    // The page output is cleared and replaced with the vCard, named from the first
                    // and last name, and the response is ended so no page markup follows.
                    this.Context.Response.ClearContent();
                    this.Context.Response.ClearHeaders();
                    this.Context.Response.Clear();
                    this.Context.Response.Charset = "";
                    this.Context.Response.ContentEncoding = System.Text.Encoding.UTF8;
                    this.Context.Response.ContentType = "text/x-vCard";
                    this.Context.Response.AddHeader("content-disposition", "attachment; filename=" + firstName + "_" + lastName + "_vCard.vcf");
                    this.Context.Response.Write(vcs.ToString());
                    this.Context.Response.Flush();
                    this.Context.Response.End();

                }
                catch (Exception elk)
                {
                    lit += "<br>VCARD Error: " + elk.Message;
                }
                // A vCard request never reaches grid binding, whether the card was sent or failed.
                return;
            }
#endregion VCard


            //Assemble Combo Values Outside of the Using Bracket
            if (!String.IsNullOrEmpty(searchFilter))
            {
                // "@" combos are bound on the first load and in edit mode; on ordinary postbacks
                // they keep their items and selection from view state.
                if ((!this.Page.IsPostBack) || (DesignView))
                {
                    for (int i = 0; i < sFilter.Length; i++)
                    {
                        string cField = sFilter[i];
                        //see if it is a combo
                        if (cField.StartsWith("@"))
                        {
                            if (trace) { traceLog += "<li>Combo DataBind:" + cField; }
                            try
                            {
                                // Sorting after assigning the data source still takes effect
                                // because items are read at DataBind; the blank entry sorts first.
                                combo[i].DataSource = (comboValues[i] as ArrayList);
                                (comboValues[i] as ArrayList).Sort();
                                combo[i].DataBind();
                            }
                            catch (Exception e1) { lit += "<br>Combo Data Bind Error: " + e1.Message; return; }
                        }

                    }
                }
            }

            if (string.IsNullOrEmpty(fields))
            {
                // Without a field template no grid columns can be built, so pre-render stops here.
                lit += "<br>Field Template: No Columns defined!"; return;
            }


            //Bind Grid View
#region Bind Grid View on PostBack
            if (suppressGV) { return; }

            // When showAll is off and filters or an A-Z column exist, the grid stays unbound until
            // a filter is submitted or export is clicked; suppressGV makes later passes return at
            // once.
            if (!showAll)
            {
                if ((!filterSubmitted) && (!ExportClicked)) //on form submit suppress computing valures
                {
                    if ((!String.IsNullOrEmpty(searchFilter)) || (!String.IsNullOrEmpty(azColumn)))
                    {
                        {   //suppress duplicate computation
                            if (trace) { traceLog += "<li>Postback suppressed"; }
                            suppressGV = true; return;
                        }
                    }
                }
            }

            // Grid columns are rebuilt on every pass from the parallel columns, headers, formats
            // and colType arrays, all indexed by i.
            gridView.Columns.Clear();

            string cols = "";
            for (int i = 0; i < columns.Length; i++)
            {
                try
                {
                    // External lists use BdcIdentity as their ID; the columns array itself is
                    // changed, so later passes already see the new name.
                    if ((isExternalList) && (columns[i] == "ID")) { idColumn = "BdcIdentity"; columns[i] = idColumn; }
                    BoundField mybf = new BoundField();
                    if (trace) { traceLog += "<li>Binding column:" + columns[i]; }
                    // The Username column and an ID column whose header just repeats its name get
                    // a blank header; blank headers are also left out of the CSV export.
                    if (columns[i] == "Username")  //override configured header for username field
                    { headers[i] = ""; usernameColumn = i; }
                    else if (columns[i] == idColumn)
                    {
                        if (headers[i] == idColumn) { headers[i] = ""; }
                    }

                    mybf.DataField = columns[i];
                    mybf.HeaderText = headers[i];
                    // Header alignment follows the text direction of the current web's locale.
                    if (SPContext.Current.Web.Locale.TextInfo.IsRightToLeft)
                    { mybf.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right; }
                    else
                    { mybf.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left; }
                    mybf.SortExpression = columns[i];

                    gridView.Columns.Add(mybf);

                    try
                    {
                        // colType holds the field type name; a failure here only reaches the
                        // trace, and the column stays in the grid.
                        colType[i] = myList.Fields.GetField(columns[i]).Type.ToString();
                        if (trace) { traceLog += "/type=" + colType[i]; }
                        lookups[i] = "";
                        if ((colType[i] == "Lookup"))
                        {
                            // For lookup columns formatted "=lookup", lookups[i] gets the display
                            // form URL of the target list; the lookup web is opened in a using
                            // block and closed again after reading it.
                            if (formats[i] == "=lookup")
                            {
                                SPFieldLookup lookup = (SPFieldLookup)myList.Fields.GetField(columns[i]);
                                if (trace) { traceLog += "<br>Lookup List=" + lookup.LookupList; }
                                if (trace) { traceLog += "<br>Lookup Web=" + lookup.LookupWebId; }
                                if (mySite == null) { mySite = SPContext.Current.Site; }
                                using (SPWeb lookupWeb = mySite.OpenWeb(lookup.LookupWebId))
                                {
                                    if (trace) { traceLog += "|" + lookupWeb.Url; }
                                    Guid lookupGuid = new Guid(lookup.LookupList);
                                    SPList lookupList = lookupWeb.Lists[lookupGuid];
                                    lookups[i] = lookupWeb.Url + "/" + lookupList.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url;
                                    if (trace) { traceLog += "<br>Lookup Form=" + lookups[i]; }
                                }
                            }
                        }
                    }
                    catch (Exception e3) { if (trace) { traceLog += "<li>List Column Type error: " + columns[i] + "/" + e3.Message; } }

                    // External lists get an explicit FieldRef per column, later sent as
                    // ViewFields.
                    if (isExternalList)
                    { cols += "<FieldRef Name=\"" + columns[i] + "\" />"; }
                }
                catch (Exception e1) { lit += "<br>List Column not found: " + columns[i]; if (trace) { traceLog += "/" + e1.Message; } return; }

            }

            //GroupBy implementation
            if (!String.IsNullOrEmpty(groupBy))
            {
                // Grouping shows groups by groupBy; the group title comes from localeString[3]
                // when at least four localized strings exist.
                gridView.AllowGrouping = true;
                gridView.AllowGroupCollapse = allowGroupCollapse;
                gridView.GroupField = groupBy;
                gridView.GroupDescriptionField = "";
                String groupBylocal = groupBy;
                if (localeString.Length > 3) { groupBylocal = localeString[3]; }
                gridView.GroupFieldDisplayName = groupBylocal;

            }

#region assemble Table
            try
            {
                if (trace) { traceLog += "<li>SPDataSource Entry"; }
                SPDataSource sds = new SPDataSource();
                sds.DataSourceMode = SPDataSourceMode.List;
                // When folders are hidden the data source view takes the scope saved from the
                // chosen view.
                if (!showFolders) { sds.GetView().Scope = vScope; }
                sds.List = myList;
                // Debug level 10 writes every field's internal name, title and value type to the
                // trace.
                if (debug == 10)
                {
                    foreach (SPField spf in myList.Fields)
                    {

                        try
                        { traceLog += "<br>" + spf.InternalName + "/" + spf.Title + "/" + spf.FieldValueType; }
                        catch (Exception e3)
                        { lit += "<br>Field error '" + spf.Title + "': " + e3.Message; }
                    }
                }

                //extract view CAML filter
                string viewCAML = "";
                // Only the inner part of the view's Where clause is kept;
                // "<Where><Eq>...</Eq></Where>" gives "<Eq>...</Eq>", later joined to the part's
                // own filter.
                if (!String.IsNullOrEmpty(myView))
                {
                    SPView aspview = myList.Views[myView];
                    string viewSchema = aspview.SchemaXml;
                    int pos = viewSchema.IndexOf("<Where>");
                    if (pos > 0)
                    {
                        int pos2 = viewSchema.IndexOf("</Where>");
                        viewCAML = viewSchema.Substring(pos + 7, pos2 - pos - 7);
                        if (trace) { viewSchema = viewCAML.Replace(">", "&gt;"); traceLog += "<li>View CAML=" + viewSchema.Replace("<", "&lt;"); }
                    }

                }

                string szOrder = "";

                //Resolve SortOrder from URL parameters
                string _sortby = _SortBy;
                if (HttpContext.Current.Request.QueryString["sortby"] != null)
                { _sortby = HttpContext.Current.Request.QueryString["sortby"]; }

                // A sort column chosen in the grid wins over the sortby parameter and _SortBy,
                // which apply only when no grid sort is set.
                if (sortExp != "")      //Sorting
                {
                    if (trace) { traceLog += "<li>Sort Expression=" + sortExp + sortDir; }  //only here when sorted
                    string ascending = "TRUE";
                    if (sortDir == "desc") { ascending = "FALSE"; }
                    string iname = myList.Fields[sortExp].InternalName;

                    // Spaces in the internal name are encoded, so "Last Name" becomes
                    // "Last_x0020_Name".
                    szOrder = "<OrderBy><FieldRef Name=\"" + iname.Replace(" ", "_x0020_") + "\" Ascending=\"" + ascending + "\"/></OrderBy>";

                }
                else
                    if (!String.IsNullOrEmpty(_sortby))
                {   //at Init apply multi-sort
                    // Entries split on ',' or ';' and each may end in "/desc"; "Title,Year/desc"
                    // sorts Title ascending, then Year descending; an unknown title throws into
                    // the Data Source Error handler.
                    szOrder = "<OrderBy>";
                    //http://server/Lists/AdvSearch/ODataPage.aspx?sortby=Title,ReleaseYear/desc,Author
                    foreach (string sortLabel in _sortby.Split(',', ';'))
                    {
                        string sLabel = sortLabel;
                        if (trace) { traceLog += "<li>sorted by=" + sLabel; }
                        string dirstr = "True";
                        if (sLabel.EndsWith("/desc"))
                        {
                            sLabel = sLabel.Replace("/desc", ""); dirstr = "False";
                        }
                        szOrder += "<FieldRef Name=\"" + myList.Fields[sLabel.Trim()].InternalName + "\" Ascending='" + dirstr + "' />";
                    }
                    szOrder += "</OrderBy>";
                    if (trace) { string exp = szOrder.Replace(">", "&gt;"); traceLog += "<li>CAML Order=" + exp.Replace("<", "&lt;"); }

                }

                //SortAZ Filter
                string szFilter = "";
                if (trace) { traceLog += "<li>AZ State:" + ViewState["azIndex"]; }
                //Re-read Index from ViewState as it is not available on initial postback
                if ((string.IsNullOrEmpty(azIndex)) && (ViewState["azIndex"] != null))
                {
                    azIndex = ViewState["azIndex"].ToString();
                    if (trace) { traceLog += "<li>AZIndex=" + azIndex; }

                }

                string szWhereAZ = "";
                if (!string.IsNullOrEmpty(azIndex))
                {

                    if (trace) { traceLog += "<li>getting azColumn Name"; }
                    string inazColumn = myList.Fields[azColumn].InternalName;
                    if (trace) { traceLog += "<li>azColumn Name=" + inazColumn; }
                    // The letter is escaped for XML and matched with BeginsWith; azIndex "M" gives
                    // a Where clause for values starting with M.
                    szWhereAZ = "<BeginsWith><FieldRef Name='" + inazColumn + "' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(azIndex) + "</Value></BeginsWith>";
                    szFilter = "<Where>" + szWhereAZ + "</Where>";
                }

                if (!String.IsNullOrEmpty(searchFilter))
                {
                    // szWhere starts as the A-Z filter; the first criterion replaces it with a
                    // bare "<Where>", so the A-Z condition is kept only when enforceAZIndex adds
                    // it back.
                    string szWhere = szFilter;
                    string logfield = "<And>";
                    if (useOrFilters) { logfield = "<Or>"; }
                    try
                    {
                        int cnter = 0;
                        for (int i = 0; i < sFilter.Length; i++)
                        {
                            string cField = sFilter[i];
                            // Contains is the default; a field ending in "%" without the "$"
                            // prefix uses BeginsWith, and the "%" is dropped from the field name.
                            String cVal = "Contains";
                            bool isCascaded = cField.StartsWith("^");
                            if ((cField.EndsWith("%")) && (!cField.StartsWith("$")))
                            {
                                cField = cField.Replace("%", "");
                                cVal = "BeginsWith";
                            }

                            if ((cField.StartsWith("@")) || (isCascaded))
                            {
                                cField = cField.Substring(1);  //remove "@"

                                //see if it is a combo
                                string selectedCVal = combo[i].SelectedValue;
                                // An empty selection adds no condition, so the blank combo entry
                                // means no filter.
                                if (!String.IsNullOrEmpty(selectedCVal))
                                {
                                    //reset lower column combos if upper one changed
                                    if (isCascaded)
                                    {
                                        // A cascaded combo below the one that posted back drops
                                        // its selection and adds no condition, so it is refilled
                                        // from the new results further down.
                                        if ((combonumber < i) || ((cascadedNumber >= 0) && (cascadedNumber < i)))
                                        {
                                            selectedCVal = "";  //reset this value as upper combo has changed
                                            if (trace) { traceLog += "<br>Resetting Cascaded Combo"; }
                                            continue;
                                        }
                                    }

                                    // External lists get the value in CDATA, splitting any "]]>"
                                    // it contains; other lists get XML-escaped text.
                                    if (isExternalList) { selectedCVal = "<![CDATA[" + selectedCVal.Replace("]]>", "]]]]><![CDATA[>") + "]]>"; }
                                    else { selectedCVal = System.Security.SecurityElement.Escape(selectedCVal); }

                                    //addNDFilter
                                    if (cnter == 0) { szWhere = "<Where>"; } cnter++;

                                    string ctype = "Text"; if (comboIsLookup[i]) { ctype = "Lookup"; }
                                    string cInternalName = myList.Fields[cField].InternalName;
                                    szWhere += logfield + "<Eq><FieldRef Name='" + cInternalName + "' /><Value Type='" + ctype + "'>" + selectedCVal + "</Value></Eq>";
                                }
                            }
                            else
                            {
                                // A "$Field=value" filter is fixed in the configuration: a leading
                                // "%" gives Contains, a trailing "%" BeginsWith, anything else Eq;
                                // for example "$Dept={d}%" matches Dept beginning with the "d"
                                // query string value.
                                if (cField.StartsWith("$")) //External Filter
                                {
                                    cField = cField.Substring(1);
                                    if (trace) { traceLog += "<li>External Filter "; }
                                    int pos = cField.IndexOf("=");
                                    if (pos > 0)
                                    {
                                        string volValue = cField.Substring(pos + 1);
                                        if (trace) { traceLog += volValue; }
                                        if (volValue.StartsWith("%")) { volValue = volValue.Replace("%", ""); }
                                        else
                                        if (volValue.EndsWith("%"))
                                        {
                                            volValue = volValue.Replace("%", "");
                                            cVal = "BeginsWith";
                                        }
                                        else
                                        {
                                            cVal = "Eq";  //full match for non % filter
                                        }

                                        cField = cField.Substring(0, pos);
                                        // "{name}" takes the value from that query string
                                        // parameter, except "{filter}", which uses myFieldValue
                                        // when it is not empty.
                                        if (volValue.StartsWith("{"))   //refer to Session Parameter
                                        {
                                            volValue = volValue.Substring(1);
                                            volValue = volValue.Replace("}", "");
                                            if (volValue == "filter")
                                            { //reserved as for Blog filter
                                                if (!string.IsNullOrEmpty(myFieldValue)) { volValue = myFieldValue; }
                                            }
                                            else
                                            { volValue = HttpContext.Current.Request.QueryString[volValue]; }

                                        }
                                        else if (volValue.StartsWith("["))  //Reference to other filter value
                                        {
                                            // "[name]" copies the value of an earlier filter: a
                                            // textbox with that name, or a combo named "@name";
                                            // the condition then uses Contains.
                                            volValue = volValue.Substring(1);
                                            volValue = volValue.Replace("]", "");  //remove brackets
                                            if (trace) { traceLog += "<li>Combi Filter:" + cField + "=" + volValue; }
                                            // Only filters before this one are searched; a textbox
                                            // match stops the search, while a combo match lets a
                                            // later match override it.
                                            for (int fl = 0; fl < i; fl++)
                                            {
                                                if (trace) { traceLog += ".." + sFilter[fl]; }
                                                if (volValue == sFilter[fl])
                                                {
                                                    volValue = tbox[fl].Text;  //get textbox value
                                                    if (trace) { traceLog += "..using " + fl + "=" + volValue; }
                                                    break;
                                                }
                                                else if ("@" + volValue == sFilter[fl])
                                                {
                                                    volValue = combo[fl].SelectedValue;  //get combo value
                                                    if (trace) { traceLog += "..using combo " + fl + "=" + volValue; }
                                                }
                                            }
                                            cVal = "Contains";
                                        }

                                        // A resolved value that is empty or missing adds no
                                        // condition for this filter.
                                        if (!String.IsNullOrEmpty(volValue))
                                        {
                                            if (cnter == 0) { szWhere = "<Where>"; } cnter++;
                                            string cInternalName = myList.Fields[cField].InternalName;
                                            szWhere += logfield + "<" + cVal + "><FieldRef Name='" + cInternalName + "' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(volValue) + "</Value></" + cVal + ">";
                                        }
                                    }
                                }
                                else   //user provided a filter
                                    if (!String.IsNullOrEmpty(tbox[i].Text))
                                {
                                    //addNDFilter
                                    if (cnter == 0) { szWhere = "<Where>"; } cnter++;
                                    string cInternalName = myList.Fields[cField].InternalName;
                                    string tval = tbox[i].Text;
                                    // A trailing "*" in a textbox gives BeginsWith and a trailing
                                    // "!" gives an exact Eq match; every "*" or "!" in the text is
                                    // removed.
                                    if (tval.EndsWith("*"))
                                    {
                                        cVal = "BeginsWith";
                                        tval = tval.Replace("*", "");
                                    }
                                    else
                                    if (tval.EndsWith("!"))
                                    {
                                        cVal = "Eq";  //full match for non *, but with !
                                        tval = tval.Replace("!", "");
                                    }
                                    szWhere += logfield + "<" + cVal + "><FieldRef Name='" + cInternalName + "' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(tval) + "</Value></" + cVal + ">";
                                }
                            }
                        }

                        // With enforceAZIndex the A-Z condition is joined as one more criterion,
                        // so it combines with the filters instead of being dropped.
                        if ((cnter > 0) && (sFilter.Length > 0))
                        {
                            if ((!String.IsNullOrEmpty(szWhereAZ)) && (enforceAZIndex)) { cnter += 1; szWhere += logfield + szWhereAZ; }
                        }

                        // Each criterion was added with an opening And or Or before it, and
                        // removing the last one balances the nesting; "<Where><And>A<And>B"
                        // becomes "<Where><And>AB" and then gets one closing tag.
                        int p = szWhere.LastIndexOf(logfield);
                        if (p > 0)
                        {
                            szWhere = szWhere.Remove(p, logfield.Length);
                        }

                        // cnter minus one closing tags are appended, so three criteria yield
                        // "<And>A<And>BC</And></And>" and a single criterion none.
                        for (int j = 0; j < (cnter - 1); j++)
                        {
                            if (useOrFilters)
                            { szWhere += "</Or>"; } //addNDFilter
                            else { szWhere += "</And>"; }
                        }

                        if (cnter > 0) { szWhere += "</Where>"; }

                    }
                    catch (Exception ex)
                    {
                        lit += "<br>Search Filter Error: " + ex.Message;
                        if (trace) { traceLog += "<li>" + ex.StackTrace; }

                        // A filter error ends pre-render before anything is bound.
                        return;
                    }


                    szFilter = szWhere;
                }

                //Mapping the CAML Filters from the view
                if (viewCAML != "") //multiple criterias, techncially add an And clause
                {
                    if (szFilter != "")
                    {
                        // "<Where>" is seven characters and "</Where>" eight, so
                        // "<Where>X</Where>" with view clause V becomes
                        // "<Where><And>VX</And></Where>".
                        szFilter = szFilter.Insert(7, "<And>" + viewCAML);
                        szFilter = szFilter.Insert(szFilter.Length - 8, "</And>");
                    }
                    else { szFilter = "<Where>" + viewCAML + "</Where>"; }
                }

                //rowlimit
                string szRowLimit = System.Configuration.ConfigurationSettings.AppSettings["AESD_RowLimit"];
                if (!string.IsNullOrEmpty(szRowLimit))
                {
                    szRowLimit = "<RowLimit>" + szRowLimit + "</RowLimit>";
                }
                if ((szOrder != "") || (szFilter != "") || (szRowLimit != "") || isExternalList)
                {
                    string szQuery = "<Query>";

                    //adding filter

                    if (szFilter != "") { szQuery += szFilter; }



                    //adding order
                    if (szOrder != "") { szQuery += szOrder; }  //use this for sorting the SPGridView

                    szQuery += "</Query>";
                    if (isExternalList) { szQuery += "<ViewFields>" + cols + "</ViewFields>"; }

                    // The select command is the Query element, for external lists followed by
                    // ViewFields, then the optional RowLimit.
                    sds.SelectCommand = szQuery + szRowLimit;

                    if (trace) { szQuery = szQuery.Replace(">", "&gt;"); traceLog += "<li>CAML=" + szQuery.Replace("<", "&lt;"); }
                }

                if (trace) { traceLog += "<li>assigning data source.."; }
                // External lists bind without the pager template.
                if (isExternalList) { gridView.PagerTemplate = null; } //no pager template for external lists
                gridView.DataSource = sds;


                if (trace) { traceLog += "<li>Databinding.."; }

                
                try
                {

                    //Get RowCount if configured
                    reason = 20;
                    // With a row count requested, paging is switched off for the first bind so
                    // Rows.Count covers every row, then switched on and the grid is bound again.
                    if ((pageSize > 0) && (_ShowNbrOfRows))
                    {
                        gridView.AllowPaging = false; //disable pager so that all rows are bound to count them
                    }
                    reason = 21;
                    gridView.DataBind();
                    reason = 22;
                    // Without a requested count and with paging on, rowCount holds only the rows
                    // of the current page.
                    rowCount = gridView.Rows.Count;
                    if ((pageSize > 0) && (_ShowNbrOfRows))
                    {
                        gridView.AllowPaging = true;
                        gridView.DataBind();
                    }
                    int grouped = 0;
                    // Grouping adds a leading column to the grid, so hidden column indexes are
                    // shifted by one.
                    if (!String.IsNullOrEmpty(groupBy))
                    {//extra column
                        grouped = 1;
                    }

                    //Bind grid to final size
                    for (int i = 0; i < hiddens.Length; i++)
                    {
                        // A hiddens entry starting with "!" hides the grid column at the same
                        // position.
                        if (hiddens[i].StartsWith("!")) { gridView.Columns[i + grouped].Visible = false; }
                        
                    }

                    // Without cascading, joined combos are bound only on the first load from their
                    // value lists, with an extra blank entry sorted to the top.
                    if ((!this.Page.IsPostBack) && (!String.IsNullOrEmpty(searchFilter)) && (!hasCascadedCombos))
                    {
                        //bind the combo if filters are not cascaded
                        for (int i = 0; i < sFilter.Length; i++)
                        {
                            //see if it is a combo
                            if (comboIsJoin[i])
                            {
                                if (trace) { traceLog += "<li>ComboJoinBind=" + sFilter[i]; }
                                (comboValues[i] as ArrayList).Add("");  //add empty value if data source becomes empty after last filter applied               
                                (comboValues[i] as ArrayList).Sort();
                                combo[i].DataSource = (comboValues[i] as ArrayList);
                                combo[i].DataBind();
                            }
                        }
                    }
                    if (hasCascadedCombos)
                    {
                        for (int i = 0; i < sFilter.Length; i++)
                        {
                            //check for cascaded combo IDs
                            if (comboIsJoin[i])
                            {

                                // The number after "cascaded" in the combo's ID orders the
                                // cascade; only combos numbered above cascadedComboChanged are
                                // refilled from the filtered data source.
                                string myID = combo[i].ID; //cascadedcombo1
                                int pos = myID.IndexOf("cascaded");
                                if (pos > 0)
                                {
                                    myID = myID.Substring(pos + 8);
                                    if (trace) { traceLog += "<li>CascadedComboDataBind=" + sFilter[i] + "|ID=" + myID; }
                                    int cascadedIndex = int.Parse(myID);
                                    if (cascadedIndex > cascadedComboChanged)
                                    {

                                        combo[i].DataSource = sds;
                                        // Both text and value come from the filter name minus its
                                        // marker character, so the combo lists values found in the
                                        // current results.
                                        combo[i].DataTextField = sFilter[i].Substring(1);
                                        combo[i].DataValueField = sFilter[i].Substring(1);
                                        combo[i].DataBind();

                                    }
                                }
                            }
                        }
                    }

                    if (trace) { traceLog += "<li>Data bound"; }
                }

                catch (Exception e6)
                {
                    // With paging, a bind failure resets to the first page and binds again, for
                    // example when a new filter leaves fewer pages than the current index.
                    if (pageSize > 0)  //catch Page Index error with filter
                    {
                        if (trace) { traceLog += "<li>PageSize exception"; }
                        gridView.PageIndex = 0;
                        gridView.DataBind();
                    }
                    else
                    {
                        // Without paging the error is shown with reason 20, 21 or 22 telling
                        // whether setup, the first bind or the row count failed.
                        lit += "<br>DataBind Error: " + e6.Message + "/reason=" + reason; return;
                    }
                }

                if (ExportClicked)
                {
                    try
                    {
                        // Export binds all rows at once by turning paging off, then replaces the
                        // page response with the CSV.
                        if (pageSize > 0) { gridView.AllowPaging = false; gridView.DataBind(); } //supress paging on export

                        Context.Response.ClearContent();
                        Context.Response.ClearHeaders();
                        Context.Response.ContentType = "plain/text"; //changed from csv as not avail download type on some ISP
                        Context.Response.AddHeader("content-disposition",
                         "attachment;filename=Export.csv");

                        // The separator setting may end in "/unicode" or "/utf-8"; then only its
                        // first character separates, so ";/utf-8" gives ";" with UTF-8 text and a
                        // byte order mark.
                        string sep = _CSVSeparator;
                        if (sep.EndsWith("/unicode"))
                        {
                            sep = sep.Substring(0, 1);
                            Context.Response.ContentEncoding = System.Text.Encoding.Unicode;
                        }
                        else if (sep.EndsWith("/utf-8"))
                        {
                            sep = sep.Substring(0, 1);
                            Context.Response.ContentType = "text/csv"; //as backup for special excel UTF-8 imports
                            Context.Response.ContentEncoding = System.Text.Encoding.UTF8;
                            //add preamble bytes as per RFC 3629 to cause excel to recognise UTF-8 encoding
                            Context.Response.BinaryWrite(System.Text.Encoding.UTF8.GetPreamble());
                        }
                        else
                        {
                            // Without a suffix the whole setting string is the separator, and the
                            // server's default encoding is used.
                            Context.Response.ContentEncoding = System.Text.Encoding.Default;
                        }

                        //eliminate header text for columns used for images
                        ArrayList av = new ArrayList();
                        bool semiadded = false;
                        foreach (DataControlField c in gridView.Columns)
                        {
                            if (c.HeaderText == pictureColumnHeader)  //avoid image holder being export
                            { av.Add(true); }
                            else if (String.IsNullOrEmpty(c.HeaderText))  //avoid blanks
                            { av.Add(true); }
                            else if (c.HeaderText.StartsWith("!"))  //avoid hidden outputs
                            { av.Add(true); }
                            else
                            {
                                // The separator is written only before the second and later
                                // values, so lines carry no leading separator.
                                if (semiadded) { Context.Response.Write(sep); }
                                Context.Response.Write(c.HeaderText);
                                semiadded = true;
                                av.Add(false);
                            }
                        }

                        Context.Response.Write("\n");
                        string aval = "";
                        foreach (GridViewRow r in gridView.Rows)
                        {
                            semiadded = false;
                            for (int i = 0; i < gridView.Columns.Count; i++)
                            {
                                if (!(bool)av[i])
                                {
                                    if (semiadded) { Context.Response.Write(sep); }
                                    aval = r.Cells[i].Text;


                                    // The separator is removed from values so it cannot split a
                                    // field, except for ";", which is handled below.
                                    if (sep != ";") { aval = aval.Replace(sep, ""); }
                                    // "&nbsp" is removed without its semicolon, so an empty cell
                                    // becomes ";", which the next line clears, and a leading ";;"
                                    // left by two of them is dropped further down.
                                    aval = aval.Replace("&nbsp", "");
                                    if (aval == ";") { aval = ""; }

                                    if (aval.Contains("mailto:"))  //remove links from export
                                    {
                                        // For a mail link only the address is kept: "<a
                                        // href='mailto:u1'>U1</a>" yields "u1", cut at the first
                                        // quote after "mailto:".
                                        int cpos = aval.IndexOf("mailto:");
                                        aval = aval.Substring(cpos + 7);
                                        cpos = aval.IndexOf("'");
                                        aval = aval.Remove(cpos);
                                    }
                                    else if ((aval.StartsWith("<a href")) || (aval.StartsWith("<a onclick")))
                                    {
                                        // Other anchors keep only the text after the first ">"
                                        // with the closing tag removed.
                                        int pos = aval.IndexOf(">");
                                        if (pos > 0)
                                        {
                                            aval = aval.Substring(pos + 1);
                                        }
                                        aval = aval.Replace("</a>", "");
                                    }
                                    if (aval.Contains("WebResource.axd?")) { aval = ""; } //avoid image frow being printed

                                    // Any remaining tags are stripped, and the text is
                                    // HTML-decoded when written.
                                    if (aval.Contains("<") && aval.Contains(">"))
                                    {
                                        aval = Regex.Replace(aval, "<[^>]*>", string.Empty); //remove HTML stuff
                                    }
                                    if (aval.StartsWith(";;"))
                                    {
                                        aval = aval.Substring(2);
                                    }

                                    Context.Response.Write(HttpUtility.HtmlDecode(aval));
                                    semiadded = true;
                                }
                            }

                            Context.Response.Write("\n");
                        }
                        // Ending the response stops the page so the grid markup is not appended to
                        // the file.
                        Context.Response.End();
                    }
                    catch (Exception e6)
                    {
                        lit += "<br>Export Error: " + e6.Message;
                    }
                }

            }
            catch (Exception ex)
            {
                lit += "<br>Data Source Error: " + ex.Message;
                if (trace) { traceLog += "<li>" + ex.StackTrace; }
                // A failure while building or binding the data source ends pre-render, and gvOK
                // stays unset.
                return;
            }

            try
            {
            //finish assembly
            gvOK = true;
            //Set Transparency for non active azIndex
            if (azActive != "")
            {
                // Each character in azChars is the ID of an A-Z LinkButton; the active letter gets
                // the active style and every other letter gets the normal one.
                if (trace) { traceLog += "<li>AZ Active:" + azActive + "/" + azIndex; }
                for (int i = 0; i < azChars.Length; i++)
                {
                    string ele = azChars[i].ToString();
                    LinkButton alb = (LinkButton)FindControl(ele);
                    if (!string.IsNullOrEmpty(azStyleActive))
                    {
                        if (ele != azActive)
                        {
                            // Custom styles are swapped as text inside each link, so azStyle and
                            // azStyleActive must appear literally in the link text.
                            alb.Text = alb.Text.Replace(azStyleActive, azStyle);
                        }
                        else
                        {
                            alb.Text = alb.Text.Replace(azStyle, azStyleActive);
                        }
                    }
                    else  //system colors
                    {
                        if (ele != azActive)
                        {
                            // Without custom styles the two built-in color codes are swapped the
                            // same way.
                            alb.Text = alb.Text.Replace("FF8A00", "0072C6");
                        }
                        else
                        {
                            alb.Text = alb.Text.Replace("0072C6", "FF8A00");
                        }
                    }
                }
            }

            }
            catch (Exception ep)
            {
                // Errors while restyling the A-Z links only add a note; the grid stays bound.
                lit += "<br>Sort Error: " + ep.Message;
            }

#endregion assemble table
#endregion bind grid view
    }

        //the web and site opened for SiteName serve the grid until the page is done with the part
        protected override void OnUnload(EventArgs e)
        {
            // Only objects opened for a siteName are disposed; with no siteName myWeb is the
            // context web, and mySite is disposed only when myOnline shows it was opened from a
            // URL.
            if ((myWeb != null) && (!string.IsNullOrEmpty(siteName)))
            {
                if (myOnline) { mySite.Dispose(); }
                myWeb.Dispose();
            }
            // The base unload runs after disposal so the part's own cleanup still happens when
            // nothing needed disposing.
            base.OnUnload(e);
        }
}
}
