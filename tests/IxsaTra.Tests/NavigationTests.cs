/*
 * Drives the shared ExampleSite through query strings and simulated postbacks to check the A–Z
 * index, column sorting, paging and grouping of the directory. Each test fetches a page with Get,
 * then passes that page back to Click or Post with the same query, so every postback starts from
 * the state the previous page left. xUnit does not run tests of the same "site" collection in
 * parallel, so they take turns on one site.
 */
using System.Linq;
using Xunit;

namespace IxsaTra.Tests
{
    // A–Z index, sorting, paging, grouping.
    [Collection("site")]
    public class NavigationTests
    {
        /// <summary>
        /// The template fixes the column order, so Column index 0 is Last Name, 1 First Name and 2
        /// Department.
        /// </summary>
        private const string Names = "?template=Last Name;First Name;Department&sortby=Last Name";
        private readonly ExampleSite site;

        public NavigationTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ALetterShowsTheRowsBeginningWithItUntilViewAll()
        {
            // The "/clear=Clear" part sets the label of the view-all link, which the next
            // assertions find between non-breaking spaces.
            string query = Names + "&azcolumn=Last Name/clear=Clear";
            string page = site.Get(query);
            // Before any letter is picked, all 11 rows show.
            Assert.Equal(11, ExampleSite.Rows(page).Count);
            Assert.Contains("&nbsp;Clear&nbsp;", page);
            // Clicking the A target keeps only last names starting with A.
            page = site.Click(query, page, "Directory$A");
            Assert.Equal(new[] { "Adams", "Adler" }, ExampleSite.Column(page, 0));
            // Only the chosen letter carries the highlighted style, so the B check below must fail
            // to match.
            Assert.Contains("background-color:#FF8A00;color:white;margin-right:3px;padding:3px;padding-bottom:2px'>&nbsp;A&nbsp;", page);
            Assert.DoesNotContain("FF8A00;color:white;margin-right:3px;padding:3px;padding-bottom:2px'>&nbsp;B&nbsp;", page);
            // A search postback keeps the letter filter that is already applied.
            page = site.Post(query, page, "Directory$FilterButton", " Search ");
            Assert.Equal(new[] { "Adams", "Adler" }, ExampleSite.Column(page, 0));
            // The "[" target belongs to the view-all link and brings back all 11 rows.
            page = site.Click(query, page, "Directory$[");
            Assert.Equal(11, ExampleSite.Rows(page).Count);
        }

        [Fact]
        public void IndexStylesAndClearTextKeepTheirQuotes()
        {
            string page = site.Get(Names + "&azcolumn=Last Name/clear=Don't/style=font-family:'Segoe UI'/hoverstyle=o'red");
            Assert.Contains("<span class=AESDazcharacter style='font-family:&#39;Segoe UI&#39;' onmouseover=\"this.style.background='o\\u0027red';\"", page);
            Assert.Contains("&nbsp;Don&#39;t&nbsp;", page);
        }

        [Fact]
        public void AnIndexColumnEndingInBangStartsOnA()
        {
            // A trailing "!" on the index column makes the first page open with A already
            // selected.
            Assert.Equal(new[] { "Adams", "Adler" }, ExampleSite.Column(site.Get(Names + "&azcolumn=Last Name!"), 0));
        }

        [Fact]
        public void AHeaderClickSortsAndASecondReverses()
        {
            string page = site.Get(Names);
            // Target looks up, in the current page, the postback target for the sort argument, so
            // the click matches what the header link would send.
            page = site.Click(Names, page, ExampleSite.Target(page, "Sort$First Name"), "Sort$First Name");
            Assert.Equal(new[] { "Alex", "Anna", "Ben" }, ExampleSite.Column(page, 1).Take(3));
            page = site.Click(Names, page, ExampleSite.Target(page, "Sort$First Name"), "Sort$First Name");
            // A second click on the same header reverses the order.
            Assert.Equal(new[] { "Jack", "Iris", "Hans" }, ExampleSite.Column(page, 1).Take(3));
            page = site.Click(Names, page, ExampleSite.Target(page, "Sort$Department"), "Sort$Department");
            // Switching to another header sorts that column ascending again.
            Assert.Equal("Engineering", ExampleSite.Column(page, 2).First());
        }

        [Fact]
        public void SortByOrdersByEachFieldInTurn()
        {
            string page = site.Get("?template=Last Name;Department&sortby=Department,Last Name/desc");
            // Rows group by department ascending and, within each department, by last name
            // descending; Adler, which heads the ascending grouping test, falls fourth here.
            Assert.Equal(new[] { "Garcia", "Evans", "Baker", "Adler", "Ito", "Davis" }, ExampleSite.Column(page, 0).Take(6));
        }

        [Fact]
        public void PageLinksShowTheNextRowsInTheCurrentOrder()
        {
            // pagesize=4 limits each page to four rows, and search=Last Name adds a filter box.
            string query = Names + "&pagesize=4&search=Last Name";
            string page = site.Get(query);
            Assert.Equal(new[] { "Adams", "Adler", "Baker", "Clark" }, ExampleSite.Column(page, 0));
            // The count reports every match, not just the four rows on the page.
            Assert.Contains("11 records found", page);
            page = site.Click(query, page, ExampleSite.Target(page, "Sort$First Name"), "Sort$First Name");
            // Page 2 holds rows 5 to 8 of the first-name order chosen just before, not of the
            // default last-name order.
            page = site.Click(query, page, ExampleSite.Target(page, "Page$2"), "Page$2");
            Assert.Equal(new[] { "Dan", "Eva", "Felix", "Gina" }, ExampleSite.Column(page, 1));
            page = site.Click(query, page, ExampleSite.Target(page, "Page$3"), "Page$3");
            // Searching from page 3 for "Adams" still finds the one match, so the filter is not
            // confined to that page's rows.
            page = site.Post(query, page, "Directory$ctl01", "Adams", "Directory$FilterButton", " Search ");
            Assert.Equal(new[] { "Adams" }, ExampleSite.Column(page, 0));
        }

        [Fact]
        public void GroupingPutsAHeaderRowAboveEachRun()
        {
            string page = site.Get("?template=Last Name;Department&groupby=Department&sortby=Department,Last Name");
            // The regex captures the text of each group header row; one appears per department, in
            // sort order.
            Assert.Equal(new[] { "Department : Engineering", "Department : Finance", "Department : HR", "Department : Sales" },
                System.Text.RegularExpressions.Regex.Matches(page, "<tr class=\"ms-gb\"><td colspan=\"\\d+\">([^<]*)</td>").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
            // In grouped output, the last name is the second cell of the first data row.
            Assert.Equal("Adler", ExampleSite.Rows(page)[0][1]);
        }
    }
}
