/*
 * Checks settings that arrive through the query string: views that limit rows and drop-down
 * choices, reading a list from another site, the design-mode tool pane, the licence notice, the
 * pipe-separated options string, and trace, debug, disable and iframe switches. As in the
 * navigation tests, Get returns a page, and Click or Post sends that page back with the same
 * query, so each step continues the previous one.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IxsaTra.Tests
{
    // Views and other sites, tool pane, licence notice, options and diagnostics.
    [Collection("site")]
    public class SettingsTests
    {
        private readonly ExampleSite site;

        public SettingsTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void AViewRestrictsTheRowsAndTheDropDowns()
        {
            // The "@" before Office makes that search field a drop-down instead of a text box.
            string query = "?view=Sales&search=@Office&template=Last Name";
            string page = site.Get(query);
            Assert.Equal(new[] { "Adams", "Clark", "Huber" }, ExampleSite.Column(page, 0));
            // The empty first value stands for no filter; the other values are only the offices
            // found in the Sales view.
            Assert.Equal(new[] { "", "Basel", "Zurich" }, Regex.Matches(page, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { "Adams", "Huber" }, ExampleSite.Column(site.Post(query, page, "Directory$AESDcombo0", "Zurich"), 0));
            // view=[v] takes the view name from the v parameter, giving the same rows as
            // view=Sales.
            Assert.Equal(new[] { "Adams", "Clark", "Huber" }, ExampleSite.Column(site.Get("?view=[v]&v=Sales&template=Last Name"), 0));
            // aetrace=1 adds a trace list, where the Everyone view reports a recursive scope and
            // returns all 11 rows.
            string recursive = site.Get("?view=Everyone&template=Last Name&aetrace=1");
            Assert.Contains("<li>View Scope=Recursive", recursive);
            Assert.Equal(11, ExampleSite.Rows(recursive).Count);
        }

        [Fact]
        public void SiteNameReadsTheListOfAnotherWeb()
        {
            Assert.Equal(new[] { "Keller", "Lang" }, ExampleSite.Column(site.Get("?site=hr&list=Contacts&template=Last Name;First Name"), 0));
            // An unknown site name produces a notice instead of rows.
            Assert.Contains("<br>Site not found:nope", site.Get("?site=nope&list=Contacts&template=Last Name"));
        }

        [Fact]
        public void EditModeShowsTheEditorPart()
        {
            // Design mode renders the tool pane, and the version line appears only there, as the
            // last check below confirms.
            string page = site.Get("?DisplayMode=Design");
            Assert.Contains("<div class='ms-ToolPaneBody'>", page);
            Assert.Contains("AE Employee Directory Web Part", page);
            Assert.Contains("<span style='color:gray'>Version 1.2.49</span>", page);
            Assert.DoesNotContain("Version 1.2.49", site.Get());
        }

        [Fact]
        public void TheLicenceNoticeIsWhatTheCheckComputes()
        {
            // The plain page shows an expired-evaluation notice, Settings.aspx a key error, and
            // wp=1 neither.
            Assert.Contains("<br>30 day Evaluation period has expired!", site.Get());
            Assert.Contains("<br><br>License Key Error", site.Get("Settings.aspx"));
            Assert.DoesNotContain("Evaluation period", site.Get("?wp=1"));
        }

        [Fact]
        public void OptionsChangeWhatTheySay()
        {
            // The options value packs key=value pairs split by "|": azchars limits the index
            // letters, azseparator goes between them, and imagestyle, popuptitle, wpclass and css
            // change markup; {v} in the Office dialog URL takes the cell value.
            string page = site.Get("?template=Picture;Last Name;Office=dialog:http://intranet.contoso.example/office.aspx?o={v}&azcolumn=Last Name&options=azchars=ABC|azseparator=/|hoverstyle=red|wpclass=MyDir|css=td{padding:4px}|imagestyle=1|popuptitle=Info");
            // Only the three chosen letters plus the "[" view-all target remain in the index.
            Assert.Equal(new[] { "A", "B", "C", "[" }, Regex.Matches(page, "__doPostBack\\(&#39;Directory\\$(.)&#39;").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("&nbsp;B&nbsp;</span><span style='color:#d0d0d0'>/</span>", page);
            Assert.Contains("onmouseover=\"this.style.background='red';\"", page);
            Assert.Contains("<div id=\"Directory\" class=\"MyDir\">", page);
            Assert.Contains("<style>td{padding:4px}</style>", page);
            // imagestyle=1 draws pictures 48 high with a silver border.
            Assert.Contains("height=48 style='border:1px solid silver;padding:2px'>", page);
            // For one row, {v} becomes Zurich, and popuptitle becomes the dialog title.
            Assert.Contains("url:'http://intranet.contoso.example/office.aspx?o=Zurich', title:'Info'", page);
            Assert.Contains("<th align=\"left\" scope=\"col\" style=\"color:#1f3864\">", page);
            // Box returns the name of the first filter box. Without globalsearch, letter A stays
            // applied, so a search for Ito, who does not start with A, returns no rows.
            string global = "?template=Last Name&search=Last Name;First Name&azcolumn=Last Name";
            page = site.Click(global, site.Get(global), "Directory$A");
            Assert.Empty(ExampleSite.Rows(site.Post(global, page, ExampleSite.Box(page, 0), "Ito", "Directory$FilterButton", " Search ")));
            // With globalsearch=1, the search ignores the letter filter and finds Ito.
            global += "&options=globalsearch=1";
            page = site.Click(global, site.Get(global), "Directory$A");
            Assert.Equal(new[] { "Ito" }, ExampleSite.Column(site.Post(global, page, ExampleSite.Box(page, 0), "Ito", "Directory$FilterButton", " Search "), 0));
        }

        [Fact]
        public void DiagnosticsAndEarlyExits()
        {
            // aetrace=1 puts a yellow trace list in the page.
            Assert.Contains("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'><li>SetConsumerFieldConnection", site.Get("?aetrace=1"));
            // aedebug=7 exits both prerender and render early, so no rows are drawn.
            string debug = site.Get("?aedebug=7");
            Assert.Contains("<br>Prerender early exit<br>Render early exit", debug);
            Assert.Empty(ExampleSite.Rows(debug));
            // AEdisabled=1 leaves the container div empty.
            Assert.Matches("<div id=\"Directory\">\\s*</div>", site.Get("?AEdisabled=1"));
            // ifr=5 adds a script that sizes the parent frame AEIF_5. The apostrophe in x tests
            // that the detail link percent-encodes the page query, turning its "&" into %26 and
            // the quote into %27.
            string frame = site.Get("?template=Last Name&ifr=5&x=O'Brien");
            Assert.Contains("window.parent.document.getElementById('AEIF_5').height = ifh};", frame);
            Assert.Contains("onclick=\"openItem('/_layouts/15/AEDetailView.aspx?url=http://127.0.0.1:", frame);
            Assert.Contains("%26x=O%27Brien&hh=0');\">Adams</a>", frame);
        }
    }
}
