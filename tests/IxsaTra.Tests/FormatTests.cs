/*
 * Checks how cells are rendered. Most tests read the raw cell HTML through Rows(page, true). The
 * template lists columns, and after = gives a format or after / an option. %23 in these queries is
 * a URL-encoded #, so %23Work Phone reaches the part as #Work Phone.
 */
using System.Collections.Generic;
using Xunit;

namespace IxsaTra.Tests
{
    // Column formats, pictures, page links.
    [Collection("site")]
    public class FormatTests
    {
        private readonly ExampleSite site;

        public FormatTests(ExampleSite site)
        {
            this.site = site;
        }

        // The HTML of the cells of the row with that ID (1 Anna Adams, 2 Ben Baker, 3 Carla Clark, ...).
        private List<string> Row(string query, int id)
        {
            // Indexing by id - 1 assumes the row with ID n is the n-th shown, which the
            // expectations here rely on. It only fits queries that neither sort nor filter.
            return ExampleSite.Rows(site.Get(query), true)[id - 1];
        }

        [Fact]
        public void StoredValuesBecomeLinksListsAndText()
        {
            List<string> anna = Row("?template=Last Name;E-Mail;%23Work Phone;Homepage;Manager;Department;Skills;Projects;Region;Notes;Hire Date=date", 1);
            Assert.StartsWith("<a href='http://127.0.0.1:", anna[0]);
            // The first column links to the item's display form, and Source carries the current
            // page with spaces encoded as %20.
            Assert.EndsWith("/Lists/Staff/DispForm.aspx?ID=1&Source=/Default.aspx?template=Last%20Name;E-Mail;%23Work%20Phone;Homepage;Manager;Department;Skills;Projects;Region;Notes;Hire%20Date=date'>Adams</a>", anna[0]);
            // The following cells are expected to render as: an icon for E-Mail, a tel: link
            // without spaces for the phone, a link with HTML-encoded text for Homepage, and a
            // presence span for Manager.
            Assert.Equal("<a href='mailto:anna.adams@contoso.example'><img src='/_layouts/15/images/IxsaTra/email.png' hspace=9 border=0></a>", anna[1]);
            Assert.Equal("<a href='tel:+41441234501'>+41 44 123 45 01</a>", anna[2]);
            Assert.Equal("<a href='http://www.contoso.example/anna' target=_blank>Anna&#39;s page&hellip;</a>", anna[3]);
            Assert.Contains("sip='dan.davis@contoso.example'", anna[4]);
            Assert.EndsWith("</span></a></span>&nbsp;Dan Davis</nobr>", anna[4]);
            // Multi-value choices are joined by <br/> and lookup values by a comma. Notes keep
            // their HTML, and the date format shows only the date.
            Assert.Equal(new[] { "Sales", "German<br/>English", "Apollo, Gemini", "Europe", "<b>Team lead</b> for the DACH region", "03/01/2015" }, anna.GetRange(5, 6));
            List<string> ben = Row("?template=Last Name;Homepage;Notes", 2);
            Assert.Equal("<a href='http://www.contoso.example/ben' target=_blank>Visit&hellip;</a>", ben[1]);
            Assert.Equal("Line one<br>Line two", ben[2]);
        }

        [Fact]
        public void FormatsOfTheTemplateShapeTheCell()
        {
            // Expected formats: lookup makes each value a dialog link to its list item. @[aeiou]
            // strips vowels, so Sales Manager becomes Sls Mngr. %230.00 gives 4.50. %23D3 leaves
            // 4.5 but pads row 2 to 003. verbosedate gives a span (11 years). {v} is the cell's
            // value and {Photo URL} another field's. /icon builds an image src from {v}. base64
            // inlines the photo. A plain or =photo URL field becomes an image of thumbnails
            // height. presence shows the presence span.
            List<string> anna = Row("?template=Last Name;Projects=lookup;Department=lookup;Job Title=@[aeiou];Rating=%230.00;Rating=%23D3;Hire Date=verbosedate;"
                + "Office={v} at {Photo URL};Office/icon=/img/{v}.png;Photo=base64;Photo URL;Photo URL=photo;Manager=presence&thumbnails=20", 1);
            Assert.Contains("/Lists/Projects/DispForm.aspx?ID=1', title:'Details'})}tdql1();\" href=\"#\">Apollo</a>, <a ", anna[1]);
            Assert.Contains("/Lists/Projects/DispForm.aspx?ID=2', title:'Details'})}tdql1();\" href=\"#\">Gemini</a>", anna[1]);
            Assert.Contains("/Lists/Departments/DispForm.aspx?ID=1', title:'Details'})}tdql1();\" href=\"#\">Sales</a>", anna[2]);
            Assert.Equal(new[] { "Sls Mngr", "4.50", "4.5", "11 years", "Zurich at http://intranet.contoso.example/photos/anna.png", "<img src='/img/Zurich.png' title='Zurich'/>" }, anna.GetRange(3, 6));
            Assert.StartsWith("<img class=AESDimage border=0 src='data:image/png;base64,iVBORw0KGgo", anna[9]);
            Assert.Equal("<img src='http://intranet.contoso.example/photos/anna.png' height=20>", anna[10]);
            Assert.Equal("<img src='http://intranet.contoso.example/photos/anna.png' height=20>", anna[11]);
            Assert.StartsWith("<span class='ms-imnSpan'>", anna[12]);
            Assert.Equal("003", Row("?template=Last Name;Rating=%23D3", 2)[1]);
        }

        [Fact]
        public void EmailAndPhoneOptions()
        {
            // /plain shows the address as the mailto link text. options=phone= replaces the tel:
            // link, with {v} as the number as stored, spaces included.
            List<string> anna = Row("?template=Last Name;E-Mail/plain;%23Work Phone&options=phone=callto:{v}", 1);
            Assert.Equal("<a href='mailto:anna.adams@contoso.example'>anna.adams@contoso.example</a>", anna[1]);
            Assert.Equal("<a href='callto:+41 44 123 45 01'>+41 44 123 45 01</a>", anna[2]);
            // /encrypt hides the address inside a doMail call, and the page includes the doMail
            // script.
            string page = site.Get("?template=Last Name;E-Mail/encrypt");
            Assert.Contains("<a href='javascript:doMail(\"`mm`-`c`lr?bnmsnrn-dw`lokd\")'>", page);
            Assert.Contains("function doMail(mailaddress)", page);
        }

        [Fact]
        public void DetailViewLinksOpenWhatTheSettingSays()
        {
            // Settings.aspx hosts parts with different detail-view settings: an edit dialog that
            // refreshes the page when closed, a detail-view page in a dialog, and a plain link to
            // another page with id, list and Source.
            string page = site.Get("Settings.aspx");
            Assert.Contains("showModalDialog({url:'http://127.0.0.1:", page);
            Assert.Contains("/Lists/Staff/EditForm.aspx?ID=1', title:'Edit', dialogReturnValueCallback:function(dialogResult){SP.UI.ModalDialog.RefreshPage(dialogResult)}})}tdql1();\" href='#'>Adams</a>", page);
            Assert.Contains("/_layouts/AEDetailViewWebpart/AEDetailView.aspx?AEDVList=Staff&AEDVId=1&AEDVTemplate=Card.txt', title:'Details'})}tdql1();\" href=\"#\">Adams</a>", page);
            Assert.Contains("<td style=\"white-space:nowrap;vertical-align:middle;\"><a href='/People.aspx?id=1&list=Staff&Source=/Settings.aspx'>Anna</a></td>", page);
            // detailview=First Name moves the link to that column, so the Last Name cell is plain
            // text.
            Assert.Equal("Adams", Row("?template=Last Name;First Name&detailview=First Name", 1)[0]);
            // Source keeps the page's other query parameters, with the apostrophe percent-encoded
            // as %27 inside the single-quoted href.
            Assert.EndsWith("&Source=/Default.aspx?template=Last%20Name&x=O%27Brien'>Adams</a>", Row("?template=Last Name&x=O'Brien", 1)[0]);
        }

        [Fact]
        public void AMalformedValueSpoilsOnlyItsCell()
        {
            // Some row's Manager value is malformed. The page is expected to report a Row Error
            // naming column 1 and the field, while all 11 rows still render and the first row's
            // manager cell stays intact.
            string page = site.Get("?template=Last Name;Manager");
            Assert.Contains("Row Error in column 1/Manager: ", page);
            Assert.Equal(11, ExampleSite.Rows(page).Count);
            Assert.EndsWith("&nbsp;Dan Davis</nobr>", ExampleSite.Rows(page, true)[0][1]);
        }

        [Fact]
        public void PicturesComeFromAttachmentsAnImageColumnOrLibrary()
        {
            string page = site.Get("?template=Picture;Last Name&thumbnails=30");
            List<List<string>> rows = ExampleSite.Rows(page, true);
            // An image attachment becomes a linked thumbnail at the thumbnails height. A row
            // without a picture gets a library placeholder with the last name in its query. A PDF
            // attachment shows the PDF icon.
            Assert.Contains("<img class=AESDimage border=0 src='http://127.0.0.1:", rows[0][0]);
            Assert.Contains("/Lists/Staff/Attachments/1/anna.png' height=30></a>", rows[0][0]);
            Assert.Equal("<img border=0 src='/Staff Photos/nobody.png?name=Baker' border=0 height=30>", rows[1][0]);
            Assert.Contains("/Lists/Staff/Attachments/3/carla.pdf' target=_blank><img border=0 src='/_layouts/images/icpdf.png'></a>", rows[2][0]);
            Assert.Contains("/Lists/Staff/Attachments/5/eva.png' height=30></a>", rows[4][0]);
            // The first single-quoted piece of the cell is the absolute href, so the test strips
            // site.Url to fetch the attachment through Send.
            Assert.Equal(200, (int)site.Send(rows[0][0].Split('\'')[1].Substring(site.Url.Length)).StatusCode);
            // imagecolumn names the field that holds the picture. Without thumbnails the height is
            // 48. With imagelibrary, the value is expected as a file in that library.
            Assert.Contains("<img class=AESDimage border=0 src='http://intranet.contoso.example/photos/dan.jpg' height=48>", Row("?template=Photo URL;Last Name&options=imagecolumn=Photo URL", 4)[0]);
            Assert.Contains("<img class=AESDimage border=0 src='/Staff Photos/dan.png' height=48>", Row("?template=Portrait;Last Name&options=imagecolumn=Portrait|imagelibrary=Staff Photos", 4)[0]);
        }

        [Fact]
        public void PrintNewItemAndEditLinks()
        {
            string page = site.Get("?template=Last Name;Username");
            Assert.Contains("<a class='ms-addnew' ID='print' href='javascript:printCalendar(\"AEEDgrid\");'>Print Directory</a>", page);
            Assert.Contains("function printCalendar(wpid)", page);
            Assert.Contains("/Lists/Staff/NewForm.aspx?Source=/Default.aspx?template=Last%20Name;Username' ONCLICK=", page);
            List<List<string>> rows = ExampleSite.Rows(page, true);
            Assert.Contains("/Lists/Staff/EditForm.aspx?ID=1&Source=/Default.aspx?template=Last%20Name;Username'><img src='/_layouts/15/images/IxsaTra/edit.gif' border=0 title='edit profile..'></a>", rows[0][1]);
            // Only the first row's Username cell holds an edit link, and the other ten cells are
            // expected to be empty.
            Assert.Equal(10, rows.FindAll(r => r[1] == "").Count);
            Assert.Equal(200, (int)site.Send("_layouts/15/images/IxsaTra/edit.gif").StatusCode);
            // options=editbutton=1 puts an edit icon in the first column of every row, and the
            // icon opens EditForm in a dialog, as checked for row 4.
            rows = ExampleSite.Rows(site.Get("?template=ID;Last Name&options=editbutton=1"), true);
            Assert.All(rows, r => Assert.Contains("<img src='/_layouts/15/images/IxsaTra/edit.gif' border=0 title='edit..'></a>", r[0]));
            Assert.Contains("/Lists/Staff/EditForm.aspx?ID=4', title:'Edit'", rows[3][0]);
        }
    }
}
