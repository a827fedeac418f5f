/*
 * Checks the directory page as a whole through the shared ExampleSite fixture. Each test fetches a
 * page with web part settings in the query string (template, sortby, showall, list), may post the
 * form back, and asserts on the raw HTML or on the grid cells that ExampleSite.Rows and Column
 * extract.
 */
using System.Linq;
using Xunit;

namespace IxsaTra.Tests
{
    // The directory itself.
    [Collection("site")]
    public class DirectoryTests
    {
        private readonly ExampleSite site;

        public DirectoryTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ListsThePeopleInTheTemplateColumns()
        {
            // Template entries are separated by ;. The assertions expect the style after a colon
            // on Job Title to reach its cells, and the ! on Office to keep Office out of the
            // header row.
            string page = site.Get("?template=Last Name;First Name;Job Title:color:red;!Office&sortby=Last Name");
            Assert.Contains(">Last Name</a></th>", page);
            Assert.DoesNotContain(">Office</a></th>", page);
            Assert.Matches("<td style=\"[^\"]*color:red[^\"]*\">Sales Manager</td>", page);
            // Rows skips group header rows, so column 0 is the first template column, sorted
            // ascending by Last Name.
            Assert.Equal(new[] { "Adams", "Adler", "Baker" }, ExampleSite.Column(page, 0).Take(3));
            Assert.Equal(new[] { "Adams", "Anna", "Sales Manager" }, ExampleSite.Rows(page)[0].Take(3));
            Assert.Contains("Staff directory: 11 people", page);
            Assert.Contains("<br/>11 records found", page);
            Assert.Contains("background-color:#F0F4F8", page);
        }

        [Fact]
        public void WithoutShowAllRowsWaitForASearch()
        {
            string query = "?showall=0&template=Last Name";
            string page = site.Get(query);
            Assert.Empty(ExampleSite.Rows(page));
            Assert.Contains("0 records found", page);
            // Box(page, 0) names the first text box. Posting that box as ad, together with the
            // Search button's name and value, is how the form reports a click on Search.
            page = site.Post(query, page, ExampleSite.Box(page, 0), "ad", "Directory$FilterButton", " Search ");
            Assert.Equal(new[] { "Adams", "Adler" }, ExampleSite.Column(page, 0));
        }

        [Fact]
        public void AnUnknownListGivesTheWebPartsMessage()
        {
            string page = site.Get("?list=Nope");
            Assert.Contains("Nope: Sharepoint List not found:", page);
            Assert.Empty(ExampleSite.Rows(page));
        }
    }
}
