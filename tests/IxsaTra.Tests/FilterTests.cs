/*
 * Checks filtering configured in the query string. search lists text boxes, and @ and ^ turn
 * entries into drop-downs and cascaded drop-downs; $Field=value adds fixed filters. Tests post the
 * page back with box or select values set. Either the Search button's name and value go along, or
 * __EVENTTARGET names a select, which is what an auto-postback change sends. Then the tests read
 * the rows that remain.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IxsaTra.Tests
{
    // Text search, drop-down filters, cascaded drop-downs, fixed and connected filters.
    [Collection("site")]
    public class FilterTests
    {
        /// <summary>
        /// The value the Search button posts, spaces included. A button's name/value pair in the
        /// form is what ASP.NET treats as a click on it.
        /// </summary>
        private const string Search = " Search ";
        private readonly ExampleSite site;

        public FilterTests(ExampleSite site)
        {
            this.site = site;
        }

        private static string[] Options(string page, string name)
        {
            // Returns the option values in page order, including the empty first one. The pattern
            // needs name to be the select's first attribute.
            string select = Regex.Match(page, "<select name=\"" + Regex.Escape(name) + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Matches(select, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void TextSearchShowsOnlyMatchingRows()
        {
            string query = "?template=Last Name;First Name&search=Last Name";
            string page = site.Get(query);
            string box = ExampleSite.Box(page, 0);
            // Each post starts from the same first page. The expectations read as follows. A plain
            // term matches anywhere, ignoring case: AR finds two names. A trailing * anchors the
            // match at the start. A trailing ! requires the whole value: adams! finds one name,
            // adam! finds none. An empty box shows all 11 rows.
            Assert.Equal(new[] { "Clark", "Garcia" }, ExampleSite.Column(site.Post(query, page, box, "AR"), 0));
            Assert.Equal(new[] { "Adams", "Adler" }, ExampleSite.Column(site.Post(query, page, box, "a*"), 0));
            Assert.Equal(new[] { "Adams" }, ExampleSite.Column(site.Post(query, page, box, "adams!"), 0));
            Assert.Empty(ExampleSite.Rows(site.Post(query, page, box, "adam!")));
            Assert.Equal(11, ExampleSite.Rows(site.Post(query, page, box, "")).Count);
        }

        [Fact]
        public void TwoBoxesMustBothMatchUnlessOr()
        {
            string query = "?template=Last Name;First Name&search=Last Name;First Name";
            string page = site.Get(query);
            // Two boxes are combined with AND by default: Adams with Ben matches nobody, and Adams
            // with Ann matches one person. The /OR suffix appended below makes a match in either
            // box enough, so Adams and Ben give two rows.
            Assert.Empty(ExampleSite.Rows(site.Post(query, page, ExampleSite.Box(page, 0), "Adams", ExampleSite.Box(page, 1), "Ben", "Directory$FilterButton", Search)));
            Assert.Equal(new[] { "Adams" }, ExampleSite.Column(site.Post(query, page, ExampleSite.Box(page, 0), "Adams", ExampleSite.Box(page, 1), "Ann", "Directory$FilterButton", Search), 0));
            query += "/OR";
            page = site.Get(query);
            Assert.Equal(new[] { "Adams", "Baker" }, ExampleSite.Column(site.Post(query, page, ExampleSite.Box(page, 0), "Adams", ExampleSite.Box(page, 1), "Ben", "Directory$FilterButton", Search), 0));
        }

        [Fact]
        public void AQueryStringValuePrefillsItsBox()
        {
            // No template is given, so the part's own default columns apply, and the last name is
            // expected in column 1. The Last Name parameter both fills the box and filters the
            // rows in the first answer.
            string page = site.Get("?search=Last Name;First Name&Last Name=ito");
            Assert.Contains("value=\"ito\"", page);
            Assert.Equal(new[] { "Ito" }, ExampleSite.Column(page, 1));
        }

        [Fact]
        public void NoButtonLeavesTheBoxPostingBackOnChange()
        {
            // /nobutton removes the Search button, so the box itself must raise a postback from
            // its onchange handler.
            string page = site.Get("?search=Last Name/nobutton");
            Assert.DoesNotContain("FilterButton", page);
            Assert.Matches("<input[^>]*onchange=\"[^\"]*__doPostBack[^>]*name=\"" + Regex.Escape(ExampleSite.Box(page, 0)) + "\"", page);
        }

        [Fact]
        public void ResetAndRefreshButtonsBringTheirScripts()
        {
            // Options follow the field list after /. resetbutton and refreshbutton set the labels
            // of the two buttons.
            string query = "?template=Last Name&search=Last Name;First Name/resetbutton=Reset/refreshbutton=Refresh";
            string page = site.Get(query);
            Assert.Contains("onclick='resetAESDfilter()' value='Reset'", page);
            Assert.Contains("onclick='refreshAESDpage()' value='Refresh'", page);
            Assert.Contains("function refreshAESDpage()", page);
            // resetAESDfilter is not inline. The test fetches each WebResource.axd script the page
            // links, with &amp; turned back into & in the URL, and passes if any of them defines
            // the function.
            Assert.Contains(Regex.Matches(page, "<script src=\"/(WebResource.axd[^\"]*)\"").Cast<Match>(),
                script => site.Get(script.Groups[1].Value.Replace("&amp;", "&")).Contains("function resetAESDfilter()"));
            // Directory$AESDtbox0 is the posted name of the first search box.
            page = site.Post(query, page, "Directory$AESDtbox0", "Adams", "Directory$FilterButton", Search);
            Assert.Single(ExampleSite.Rows(page));
            // What resetAESDfilter() does: empty the boxes and press Search.
            Assert.Equal(11, ExampleSite.Rows(site.Post(query, page, "Directory$AESDtbox0", "", "Directory$FilterButton", Search)).Count);
            // A | after a field gives its box a label. Labels, button texts and style may hold
            // quotes and <, and all of them are expected to come out HTML-encoded.
            page = site.Get("?search=Last Name|Grade < 3;First Name/resetbutton=Don't filter/refreshbutton=Don't wait/style=font-family:'Segoe UI'");
            Assert.Contains("<p class=AESDsearchbox style='font-family:&#39;Segoe UI&#39;'><span>Grade &lt; 3:&nbsp;</span>", page);
            Assert.Contains("value='Don&#39;t filter'", page);
            Assert.Contains("value='Don&#39;t wait'", page);
        }

        [Fact]
        public void DropDownsHoldEachFieldsDistinctValues()
        {
            // @ makes a field a drop-down, and a trailing ! gives it an onchange postback, as the
            // check on combo4 shows. Multi-value fields such as Projects and Skills are split, so
            // each option is a single value. The options are expected in alphabetical order after
            // an empty first entry.
            string query = "?template=Last Name&search=@Department;@Projects;@Skills;@Region;@Office!";
            string page = site.Get(query);
            Assert.Equal(new[] { "", "Engineering", "Finance", "HR", "Sales" }, Options(page, "Directory$AESDcombo0"));
            Assert.Equal(new[] { "", "Apollo", "Gemini", "Mercury" }, Options(page, "Directory$AESDcombo1"));
            Assert.Equal(new[] { "", "Azure", "C#", "English", "Excel", "French", "German", "Italian", "Japanese", "Spanish", "SQL" }, Options(page, "Directory$AESDcombo2"));
            Assert.Equal(new[] { "", "Americas", "Asia", "Europe" }, Options(page, "Directory$AESDcombo3"));
            Assert.Matches("<select name=\"Directory\\$AESDcombo4\"[^>]*onchange=", page);
            // Each selection is posted with Search. Two drop-downs set at once must both match,
            // which leaves one row for Japanese in Asia.
            Assert.Equal(new[] { "Adams", "Clark", "Huber" }, ExampleSite.Column(site.Post(query, page, "Directory$AESDcombo0", "Sales", "Directory$FilterButton", Search), 0));
            Assert.Equal(new[] { "Adams", "Baker", "Huber" }, ExampleSite.Column(site.Post(query, page, "Directory$AESDcombo1", "Gemini", "Directory$FilterButton", Search), 0));
            Assert.Equal(new[] { "Ito" }, ExampleSite.Column(site.Post(query, page, "Directory$AESDcombo2", "Japanese", "Directory$AESDcombo3", "Asia", "Directory$FilterButton", Search), 0));
        }

        [Fact]
        public void ACascadedDropDownOffersWhatTheUpperOneLeaves()
        {
            string query = "?template=Last Name;Office;Department&search=@Office;^Department";
            string page = site.Get(query);
            // Unlike the plain drop-downs, the cascaded list is not sorted alphabetically. Its
            // posted name here is Directory$AESDDirectorycascaded1.
            Assert.Equal(new[] { "", "Sales", "Engineering", "Finance", "HR" }, Options(page, "Directory$AESDDirectorycascaded1"));
            // __EVENTTARGET naming the combo, together with its new value, mimics the onchange
            // postback. The rows filter at once without Search, and the cascaded list shrinks to
            // the departments left: Bern gives two people, in HR and Engineering.
            page = site.Post(query, page, "__EVENTTARGET", "Directory$AESDcombo0", "Directory$AESDcombo0", "Bern");
            Assert.Equal(new[] { "Fischer", "Garcia" }, ExampleSite.Column(page, 0));
            Assert.Equal(new[] { "", "HR", "Engineering" }, Options(page, "Directory$AESDDirectorycascaded1"));
            page = site.Post(query, page, "__EVENTTARGET", "Directory$AESDDirectorycascaded1", "Directory$AESDDirectorycascaded1", "HR");
            Assert.Equal(new[] { "Fischer" }, ExampleSite.Column(page, 0));
            // A Search press keeps both choices, because the posted form carries them.
            Assert.Equal(new[] { "Fischer" }, ExampleSite.Column(site.Post(query, page, "Directory$FilterButton", Search), 0));
            // HR is not among Basel's departments, and all three Basel rows are expected, so the
            // cascaded choice no longer narrows them.
            page = site.Post(query, page, "__EVENTTARGET", "Directory$AESDcombo0", "Directory$AESDcombo0", "Basel");
            Assert.Equal(new[] { "Baker", "Clark", "Ito" }, ExampleSite.Column(page, 0));
            Assert.Equal(new[] { "", "Engineering", "Sales", "Finance" }, Options(page, "Directory$AESDDirectorycascaded1"));
            // A cascade over a multi-value field is expected to split its values, listing each
            // once.
            Assert.Equal(new[] { "", "German", "English", "C#", "SQL", "French", "Excel", "Azure", "Spanish", "Italian", "Japanese" },
                Options(site.Get("?template=Last Name&search=@Office;^Skills"), "Directory$AESDDirectorycascaded1"));
        }

        [Fact]
        public void FixedAndConnectedFiltersRestrictTheRows()
        {
            // $Field=value in search adds a filter with no box. The expectations show the
            // following. Matching is exact (Bas finds nothing), and % is a wildcard at either end.
            // {o} takes the query parameter o. {filter} takes the connected value, supplied here
            // through connected=, and it also works on ID. [Last Name] takes the text typed into
            // the Last Name box.
            string names = "?template=Last Name;Office;Department&sortby=Last Name&search=Last Name;";
            Assert.Equal(new[] { "Baker", "Clark", "Ito" }, ExampleSite.Column(site.Get(names + "$Office=Basel"), 0));
            Assert.Empty(ExampleSite.Rows(site.Get(names + "$Office=Bas")));
            Assert.Equal(new[] { "Baker", "Clark", "Ito" }, ExampleSite.Column(site.Get(names + "$Office=Bas%"), 0));
            Assert.Equal(new[] { "Fischer", "Garcia" }, ExampleSite.Column(site.Get(names + "$Office=%er"), 0));
            Assert.Equal(new[] { "Fischer", "Garcia" }, ExampleSite.Column(site.Get(names + "$Office={o}&o=Bern"), 0));
            Assert.Equal(new[] { "Davis", "Ito" }, ExampleSite.Column(site.Get(names + "$Department={filter}&connected=Finance"), 0));
            Assert.Equal(new[] { "Davis" }, ExampleSite.Column(site.Get(names + "$ID={filter}&connected=4"), 0));
            // With [Last Name] the Department filter reads the Last Name box, so typing HR there
            // filters departments and returns the HR staff, not any last name.
            string query = names + "$Department=[Last Name]";
            string page = site.Get(query);
            Assert.Equal(new[] { "Fischer", "Jones" }, ExampleSite.Column(site.Post(query, page, ExampleSite.Box(page, 0), "HR", "Directory$FilterButton", Search), 0));
        }
    }
}
