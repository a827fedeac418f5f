/*
 * Holds the web part's configuration and per-request state, along with its event handlers.
 * Personalizable editor properties store their values in backing fields, and private fields hold
 * the state the row rendering code reads, such as the column arrays, list handles, version and
 * trace flags. The sort, paging, export and filter handlers do not rebind the grid; they set flags
 * such as filterSubmitted or ExportClicked and store sort and page settings for the rest of the
 * request. The sort order survives postbacks in ViewState: gv_Sorting writes it and
 * gv_PageIndexChanging reads it back, and a field connection delivers an external value into
 * myFieldValue.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.SharePoint.WebControls;

namespace IxsaTra
{
    public partial class AlneTor : WebPart
    {
        /// <summary>
        /// The protected fields back the editor properties declared below and supply their
        /// defaults; 0 for page size and thumbnail height is the unset value.
        /// </summary>
        protected bool _SearchFilterVertical = false;
        protected int _PageSize = 0;
        protected int _ThumbnailHeight = 0;
        protected bool _CollapseGroups = false;
        protected bool _PrintButton = false;
        protected bool _AddNewItem = false;
        protected bool _ExportEnabled = false;
        protected bool _ShowNbrOfRows = true;
        /// <summary>
        /// Backing value for InstallDate, which is stored with the web part but hidden from the
        /// property editor.
        /// </summary>
        protected DateTime _InstallDate = new DateTime(2012, 6, 25);
        /// <summary>
        /// The grid whose rows gv_RowDataBound renders; its AllowGrouping setting decides whether
        /// every column's cell index is shifted by one.
        /// </summary>
        private MySPGridView gridView;
        private bool gvOK = false;
        private bool trace = false;
        private LiteralControl headText;
        private LiteralControl findText;
        private int thumbHeight = 0;
        /// <summary>
        /// columns, formats, colType, lookups and styles are read at the same index during row
        /// rendering, so each must have at least as many entries as columns.
        /// </summary>
        private string[] columns;
        private string[] headers;
        private string[] formats;
        private string[] colType;
        private string[] lookups;
        /// <summary>
        /// pageURL is passed as the Source parameter of edit and detail links.
        /// </summary>
        private string pageURL = "";
        private bool showPlainEmail = false;
        /// <summary>
        /// encryptEmail makes e-mail cells use a shifted address passed to doMail instead of a
        /// mailto link.
        /// </summary>
        private bool encryptEmail = false;
        private SPSite mySite;
        private SPWeb myWeb;
        private bool myOnline = false;
        private SPList myList;
        /// <summary>
        /// localeString holds the localized UI strings; entry 2 supplies the text or icon for plain
        /// URL links.
        /// </summary>
        private string[] localeString;
        private Button FilterButton = new Button();
        private bool suppressGV = false;
        /// <summary>
        /// Comma-separated entries for the AZ index, with '$' as the first entry before the letters
        /// A to Z.
        /// </summary>
        private string azChars = "$,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z";
        private bool ExportClicked = false;
        private string[] sFilter;
        private string[] styles;
        private string[] hiddens;
        private string detailView;
        private bool detailViewPopup = false;
        private bool detailViewNoWrap = false;
        private int rowCount = 0;
        private bool SP2010 = false;
        private bool filterSubmitted = false;
        private bool isListAuthor = true;
        private bool useOrFilters = false;
        /// <summary>
        /// SPVersion selects between the version-15 and the older icon and presence markup.
        /// </summary>
        private int SPVersion;
        /// <summary>
        /// pawnID numbers presence icons across all rows and columns of one render, so it is never
        /// reset between rows.
        /// </summary>
        private int pawnID = 0;
        private bool showFolders = true;
        private bool isDisabled = false;
        private bool editButton = false;
        private bool isExternalList = false;
        private bool hasComboFilters = false;
        private bool usesAttachmentColumn = false;
        private bool fullTrace = false;
        private bool chromeBrowser = false;
        private int SPBuild = 0;
        private bool hasCascadedCombos = false;
        private int cascadedComboChanged = 0;
        private bool isTile = false;
        private bool isSPFx = false;
        private int Licensed = 8;
        /// <summary>
        /// pageSize is reapplied to the grid on every page change.
        /// </summary>
        private int pageSize = 0;
        private bool openpopup = false;
        /// <summary>
        /// The field provider of the web part connection, stored when SetConnectionInterface is
        /// called.
        /// </summary>
        IWebPartField myProvider;

        /// <summary>
        /// Each property below is Personalizable, so its value is saved with the web part instance,
        /// and WebBrowsable(true) lists it in the editor; the getter and setter only read and write
        /// the backing field, with no validation.
        /// </summary>
        [WebDescription("Enter the name of the site"),
         Personalizable,
         WebBrowsable(true),
         WebDisplayName("Site Name")]
        public string SiteName
        {
            get { return _SiteName; }
            set { _SiteName = value; }
        }

        [WebDisplayName("List Name"),
         WebDescription("Enter the name of the list"), 
         Personalizable, 
         WebBrowsable(true)]
        public string ListName
        {
            get { return _ListName; }
            set { _ListName = value; }
        }

        [WebDisplayName("View Name"),
        WebBrowsable(true),
        WebDescription("Enter the name of the List View (optional)"),
        Personalizable]
        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; }
        }

        [WebDescription("Enter the List columns (separated by semicolons) to be displayed"),
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Field Template")]
        public string Template
        {
            get { return _Template; }
            set { _Template = value; }
        }

        [WebDescription("Enter the name of the List column to be used for grouping"), 
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Group By")]
        public string GroupBy
        {
            get { return _GroupBy; }
            set { _GroupBy = value; }
        }

        [WebDescription("Enter the name of the List column to be used for default sorting"),
         WebBrowsable(true),
         Personalizable,
         WebDisplayName("Sort By")]
        public string SortBy
        {
            get { return _SortBy; }
            set { _SortBy = value; }
        }

        [WebBrowsable(true),
         Personalizable,
         WebDisplayName("AZ Index Column"),
         WebDescription("Enter the List column name for AZ filtering")]
        public string AZColumn
        {
            get { return _AZColumn; }
            set { _AZColumn = value; }
        }

        [WebDescription("Enter the List column name(s) for interactive searching"), 
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Search Box")]
        public string SearchFilter
        {
            get { return _SearchFilter; }
            set { _SearchFilter = value; }
        }

        [WebDescription("align Search Filter input boxed vertically or horizontally"),
         WebBrowsable(true),
         Personalizable,
         WebDisplayName("Align Search Filters vertically")]
        public bool SearchFilterVertical
        {
            get { return _SearchFilterVertical; }
            set { _SearchFilterVertical = value; }
        }

        [WebDescription("Enter the number of rows per page"),
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Rows per page")]
        public int PageSize
        {
            get { return _PageSize; }
            set { _PageSize = value; }
        }

        [WebDescription("Enter the height of the User's thumnail image in pixels (0=default size)"), 
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Image Height")]
        public int ThumbnailHeight
        {
            get { return _ThumbnailHeight; }
            set { _ThumbnailHeight = value; }
        }

        [WebDescription("Use the default image if no user image is available"),
         WebBrowsable(true),
         Personalizable,
         WebDisplayName("Default User Image")]
        public string DefaultThumbnail
        {
            get { return _DefaultThumbnail; }
            set { _DefaultThumbnail = value; }
        }

        [WebDescription("Enter the optional header text"), 
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Header Text")]
        public string HeaderText
        {
            get { return _HeaderText; }
            set { _HeaderText = value; }
        }

        [WebDescription("Enter the optional Detail View page URL"),
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Detail View Page")]
        public string DetailView
        {
            get { return _DetailView; }
            set { _DetailView = value; }
        }

        [WebDescription("Enter the color of alternating rows in the form of #RRGGBB or an HTML color name (leave field empty to use default color)"),
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Alternating Row Color")]
        public string AlternateRowColor
        {
            get { return _AlternateRowColor; }
            set { _AlternateRowColor = value; }
        }

        [WebDescription("Show all entries on first page visit"),
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Show all entries")]
        public bool ShowAll
        {
            get { return _ShowAll; }
            set { _ShowAll = value; }
        }

        [WebDescription("Turn column headers (column titles) on or off"), 
         WebBrowsable(true),
         Personalizable, 
         WebDisplayName("Show Column Headers")]
        public bool ShowHeader
        {
            get { return _ShowHeader; }
            set { _ShowHeader = value; }
        }

        [WebDescription("Show Groups collapsed when opening the page"), 
         WebBrowsable(true),
         Personalizable, 
         WebDisplayName("Show Groups collapsed")]
        public bool CollapseGroups
        {
            get { return _CollapseGroups; }
            set { _CollapseGroups = value; }
        }

        [WebDescription("display or hide the 'Print Directory' link"),
         WebBrowsable(true),
         Personalizable, 
         WebDisplayName("Show Print Button")]
        public bool PrintButton
        {
            get { return _PrintButton; }
            set { _PrintButton = value; }
        }

        [WebDescription("display or hide the 'Add new List Item' link"), 
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Show 'Add New Item' Button")]
        public bool AddNewItem
        {
            get { return _AddNewItem; }
            set { _AddNewItem = value; }
        }

        [WebDescription("Show/hide the Excel/CSV Export button"),
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Export to CSV")]
        public bool ExportEnabled
        {
            get { return _ExportEnabled; }
            set { _ExportEnabled = value; }
        }

        [WebDescription("Enter the desired CSV field separator character for the Export function"), 
         WebBrowsable(true), Personalizable, WebDisplayName("CSV Separator")]
        public string CSVSeparator
        {
            get { return _CSVSeparator; }
            set { _CSVSeparator = value; }
        }

        [WebDescription("Show/hide the number of selected records information"),
         WebBrowsable(true), 
         Personalizable,
         WebDisplayName("Show Nbr. of Records")]
        public bool ShowNbrOfRows
        {
            get { return _ShowNbrOfRows; }
            set { _ShowNbrOfRows = value; }
        }

        [WebDescription("Enter the localized UI strings (please see ..)"), 
         WebBrowsable(true), 
         Personalizable, 
         WebDisplayName("Localization")]
        public string Localization
        {
            get { return _Localization; }
            set { _Localization = value; }
        }

        [WebDescription("Enter additional web part options as needed"), 
         WebBrowsable(true),
         Personalizable,
         WebDisplayName("Options")]
        public string Options
        {
            get { return _Options; }
            set { _Options = value; }
        }

        [WebDescription("Enter your Product License Key"), 
         WebBrowsable(true),
         Personalizable, 
         WebDisplayName("License Key")]
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        /// <summary>
        /// WebBrowsable(false) keeps InstallDate out of the editor while it is still persisted as a
        /// personalizable value.
        /// </summary>
        [WebDisplayName("Install Date"), 
         WebBrowsable(false),
         Personalizable]
        public DateTime InstallDate
        {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }

        /// <summary>
        /// Callback for the provider's value: null and DBNull are ignored, so myFieldValue keeps
        /// its previous value; anything else is stored as its string form and traced.
        /// </summary>
        private void ReceiveField(object objField)
        {
            traceLog += "<li>ReceiveField";
            if (objField != null && !(objField is System.DBNull))
            {
                myFieldValue = objField.ToString();
                traceLog += ": Value=" + myFieldValue + "<br>";
            }

        }
        /// <summary>
        /// Consumer endpoint named 'Field', called when a connection is made. The provider is
        /// stored and asked for its value, which arrives through ReceiveField.
        /// </summary>
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            myProvider = provider;
            traceLog += "<li>SetConsumerFieldConnection";
            provider.GetFieldValue(new FieldCallback(ReceiveField));
        }

        /// <summary>
        /// Returns only one MyEditor instead of adding to the standard editor parts; its ID is
        /// derived from this part's ID, so each web part instance gets a distinct editor ID.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList arrayList = new ArrayList();

            MyEditor myedit = new MyEditor();
            myedit.ID = this.ID + "_editorPart";

            arrayList.Add(myedit);

            return new EditorPartCollection(arrayList);
        }

        /// <summary>
        /// Only sets ExportClicked; the click itself produces no output.
        /// </summary>
        void Export_Click(object sender, EventArgs e)
        {
            if (trace) traceLog += "<li>Export";
            ExportClicked = true;
        }

        /// <summary>
        /// Clicking the same column as last time flips between 'asc' and 'desc'; a different column
        /// always starts with 'asc'. Example: sorting Name twice gives asc then desc, and sorting
        /// Title next gives asc.
        /// </summary>
        private void gv_Sorting(object sender, GridViewSortEventArgs e)
        {
            if (trace) traceLog += "<li>sorting: " + e.SortExpression;
            // Sorting also sets filterSubmitted, the same flag the filter handlers set.
            filterSubmitted = true;
            try
            {
                string lastSortExpression = "";
                if (ViewState["SortExpression"] != null) lastSortExpression = ViewState["SortExpression"].ToString();

                string lastSortDirection = "asc";
                if (ViewState["SortDirection"] != null) lastSortDirection = ViewState["SortDirection"].ToString();
                if (trace) traceLog += "<li>last sorting: " + lastSortExpression + "/" + lastSortDirection;

                string newSortDirection = "asc";
                if (e.SortExpression == lastSortExpression)
                {
                    newSortDirection = (lastSortDirection == "asc") ? "desc" : "asc";
                }
                if (trace) traceLog += "/" + newSortDirection;

                // The choice is kept in ViewState for later postbacks and copied to sortExp and
                // sortDir for the current request.
                ViewState["SortExpression"] = e.SortExpression;
                ViewState["SortDirection"] = newSortDirection;

                sortExp = e.SortExpression;
                sortDir = newSortDirection;
            }
            catch (Exception ex)
            {
                // A sort error is appended to lit instead of being thrown.
                lit += "<br>Sort Error: " + ex.Message;
            }

        }

        /// <summary>
        /// Sets the requested page index, reapplies pageSize and restores the last sort from
        /// ViewState, so the new page keeps the order chosen on an earlier postback.
        /// </summary>
        protected void gv_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            if (trace) traceLog += "<li>PageIndexChanging=" + e.NewPageIndex;
            filterSubmitted = true;
            gridView.PageIndex = e.NewPageIndex;
            gridView.PageSize = pageSize;
            if (ViewState["SortExpression"] != null)
            {
                if (trace) traceLog += "<li>lastSort=" + ViewState["SortExpression"].ToString();
                sortExp = ViewState["SortExpression"].ToString();
            }
            if (ViewState["SortDirection"] != null)
            {
                if (trace) traceLog += "/" + ViewState["SortDirection"].ToString();
                sortDir = ViewState["SortDirection"].ToString();
            }
        }

        /// <summary>
        /// Changing a filter combo only sets filterSubmitted; no filtering happens in the handler
        /// itself.
        /// </summary>
        protected void ComboFilter_Changed(object sender, EventArgs e)
        {
            if (trace) traceLog += "<li>Combo changed";
            filterSubmitted = true;
        }

        /// <summary>
        /// Like the combo handler, the filter button only sets filterSubmitted.
        /// </summary>
        protected void FilterButton_Click(object sender, EventArgs e)
        {
            if (trace) traceLog += "<li>FilterButtonClicked";
            filterSubmitted = true;
        }
    }
}
