/*
 * Checks the file downloads: CSV export and vCards. Each test loads a page, then posts it back
 * with __EVENTTARGET set to an export button or to __VCARD. It reads the answer through Send when
 * it needs headers or bytes, and through Post when text is enough.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace IxsaTra.Tests
{
    // Export to CSV, vCard.
    [Collection("site")]
    public class DownloadTests
    {
        private readonly ExampleSite site;

        public DownloadTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ExportGivesTheShownRowsAndHeadersAsCsv()
        {
            string query = "?template=Picture;Last Name;E-Mail;Homepage;Notes;!Office&search=Last Name&pagesize=2&sortby=Last Name/desc";
            // Directory$ctl01 set to a leaves the seven last names that contain an a, and
            // pagesize=2 shows two of them. The export that follows is expected to hold all seven
            // rows in the sortby order (desc), not only the shown page.
            string page = site.Post(query, site.Get(query), "Directory$ctl01", "a");
            Assert.Equal(2, ExampleSite.Rows(page).Count);
            // Send is used rather than Post because the test reads the file name from the
            // Content-Disposition header.
            HttpResponseMessage file = site.Send(query, page, "__EVENTTARGET", "Directory$ExportButton");
            Assert.Equal("Export.csv", file.Content.Headers.ContentDisposition.FileName);
            // Picture and the !Office column are expected to be absent. Homepage and Notes keep
            // only their text: the ellipsis entity is decoded, and the line break between Line one
            // and Line two disappears.
            Assert.Equal("Last Name,E-Mail,Homepage,Notes\n"
                + "Garcia,gina.garcia@contoso.example,,\n"
                + "Evans,eva.evans@contoso.example,,\n"
                + "Davis,dan.davis@contoso.example,,\n"
                + "Clark,carla.clark@contoso.example,,\n"
                + "Baker,ben.baker@contoso.example,Visit…,Line oneLine two\n"
                + "Adler,alex.adler@contoso.example,,\n"
                + "Adams,anna.adams@contoso.example,Anna's page…,Team lead for the DACH region\n", file.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TheSeparatorSettingSetsSeparatorAndEncoding()
        {
            string page = site.Get("Settings.aspx");
            // Settings.aspx hosts parts named Semicolon, Unicode and Utf8, each with its own
            // separator or encoding. All three exports are posted from the same loaded page.
            string csv = site.Post("Settings.aspx", page, "__EVENTTARGET", "Semicolon$ExportButton");
            Assert.StartsWith("Last Name;First Name;Job Title\nAdams;Anna;Sales Manager\n", csv);
            byte[] unicode = site.Send("Settings.aspx", page, "__EVENTTARGET", "Unicode$ExportButton").Content.ReadAsByteArrayAsync().Result;
            // The Unicode export is decoded as UTF-16 through Encoding.Unicode. The UTF-8 export
            // must begin with the three-byte byte order mark, followed directly by the first
            // header letter.
            Assert.StartsWith("Last Name,First Name\nAdams,Anna\n", Encoding.Unicode.GetString(unicode));
            byte[] utf8 = site.Send("Settings.aspx", page, "__EVENTTARGET", "Utf8$ExportButton").Content.ReadAsByteArrayAsync().Result;
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'L' }, utf8.Take(4));
        }

        [Fact]
        public void TheVCardLinkDownloadsThatPersonsCard()
        {
            string query = "?template=Last Name;First Name;Company=vcard";
            string page = site.Get(query);
            // Rows(page, true) keeps the cell HTML, which lets the test check the vCard link's
            // __doPostBack call with the row ID 1 as argument. The Send below replays that
            // postback by hand.
            Assert.Contains("onclick=\"javascript:__doPostBack('__VCARD', '1');", ExampleSite.Rows(page, true)[0][2]);
            HttpResponseMessage card = site.Send(query, page, "__EVENTTARGET", "__VCARD", "__EVENTARGUMENT", "1");
            Assert.Equal("text/x-vCard", card.Content.Headers.ContentType.MediaType);
            Assert.Equal("Anna_Adams_vCard.vcf", card.Content.Headers.ContentDisposition.FileName);
            // Lines are expected in this fixed order, each ending in a bare line feed. The PHOTO
            // line carries the picture as base64.
            Assert.Equal("BEGIN:VCARD\nVERSION:3.0\nN:Adams;Anna;;\nFN:Anna Adams\nORG:Contoso\nTITLE:Sales Manager\n"
                + "TEL;WORK;VOICE:+41 44 123 45 01\nTEL;CELL;VOICE:+41 79 123 45 01\nEMAIL;PREF;INTERNET:anna.adams@contoso.example\n"
                + "PHOTO;ENCODING=BASE64;TYPE=PNG:iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==\n"
                + "TEL;HOME;VOICE:+41 44 765 43 01\nADR;TYPE=HOME:;;Bahnhofstrasse 1, 8001 Zurich\nEND:VCARD\n", card.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ACardHoldsOnlyTheFieldsThePersonHas()
        {
            string query = "?template=Last Name;First Name;Company=vcard";
            // Row 6 lacks several fields that row 1 has (photo, mobile, home phone, address), and
            // its card is expected to contain no lines for them at all.
            Assert.Equal("BEGIN:VCARD\nVERSION:3.0\nN:Fischer;Felix;;\nFN:Felix Fischer\nORG:Fabrikam\nTITLE:HR Partner\n"
                + "TEL;WORK;VOICE:+41 31 123 45 06\nEMAIL;PREF;INTERNET:felix.fischer@fabrikam.example\nEND:VCARD\n",
                site.Post(query, site.Get(query), "__EVENTTARGET", "__VCARD", "__EVENTARGUMENT", "6"));
            // options=vcard= lists fields for the card, and one of them is unknown. The answer is
            // then expected to be a complete HTML page carrying a VCARD Error message, not a file.
            string page = site.Post(query + "&options=vcard=Title,FirstName,Nope", site.Get(query), "__EVENTTARGET", "__VCARD", "__EVENTARGUMENT", "6");
            Assert.Contains("<br>VCARD Error: ", page);
            Assert.Contains("</html>", page);
        }
    }
}
