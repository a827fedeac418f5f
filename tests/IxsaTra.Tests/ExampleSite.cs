/*
 * Runs the example site as a shared xUnit fixture and acts as a browser against it. The
 * constructor walks up from the test binaries to the folder holding example/run.sh, picks a free
 * loopback port, starts the script on that port, and polls until the root answers 200. Dispose
 * sends TERM and waits. Send rebuilds an ASP.NET form post from a page's hidden and text inputs
 * and selected options, then overlays the caller's pairs. Get, Post and Click wrap Send and return
 * the body. Rows, Column, Box and Target extract parts of the HTML by regular expression.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace IxsaTra.Tests
{
    // Starts the example site with example/run.sh on a free loopback port, and talks to it as a browser does.
    public class ExampleSite : IDisposable
    {
        private readonly Process host;
        /// <summary>
        /// Cookies are off and redirects are not followed, so each request stands alone and a
        /// redirect shows as its own status. State between requests travels only in the posted form
        /// fields, such as view state.
        /// </summary>
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

        public ExampleSite()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory ends in a separator, so the first GetDirectoryName call only drops
            // that separator. Each later call climbs one folder.
            while (!File.Exists(Path.Combine(root, "example", "run.sh")))
            {
                root = Path.GetDirectoryName(root);
            }
            // Port 0 lets the OS choose a free port. The listener is stopped at once so that the
            // site's server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            http.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
            host = Process.Start(new ProcessStartInfo("bash", "example/run.sh " + port) { WorkingDirectory = root, UseShellExecute = false });
            // Polls once a second for up to five minutes. A refused connection surfaces from
            // .Result as an AggregateException and only means the site is not listening yet. A
            // non-200 answer also keeps the loop going. The loop gives up early if the bash
            // process has exited.
            for (DateTime end = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
            {
                try
                {
                    if (http.GetAsync(Url).Result.StatusCode == HttpStatusCode.OK)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }
                if (DateTime.Now > end || host.HasExited)
                {
                    throw new Exception("The example site did not start");
                }
            }
        }

        public string Url { get; private set; }

        public HttpResponseMessage Send(string query, string page = null, params string[] fields)
        {
            if (page == null)
            {
                return http.GetAsync(Url + query).Result;
            }
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Each hidden or text input contributes its name and HTML-decoded value, so view state
            // returns as the page sent it. An input without value= posts the empty string, and a
            // later input with the same name replaces an earlier one.
            foreach (Match input in Regex.Matches(page, "<input [^>]*type=\"(?:hidden|text)\"[^>]*>"))
            {
                Match value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                form[Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value] = HttpUtility.HtmlDecode(value.Groups[1].Value);
            }
            // A select posts its option only if the markup writes selected="selected" directly
            // before value=. Otherwise it posts the empty string.
            foreach (Match select in Regex.Matches(page, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                form[select.Groups[1].Value] = HttpUtility.HtmlDecode(option.Success ? option.Groups[1].Value : "");
            }
            // fields alternate name, value and override page values of the same name. An odd count
            // throws IndexOutOfRangeException when reading the missing last value.
            for (int i = 0; i < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            return http.PostAsync(Url + query, new FormUrlEncodedContent(form)).Result;
        }

        public string Get(string query = "")
        {
            return Send(query).Content.ReadAsStringAsync().Result;
        }

        // A click on a link that calls __doPostBack(target, argument).
        public string Click(string query, string page, string target, string argument = "")
        {
            return Send(query, page, "__EVENTTARGET", target, "__EVENTARGUMENT", argument).Content.ReadAsStringAsync().Result;
        }

        // The target of the page's __doPostBack link with that argument, e.g. Sort$Last Name.
        public static string Target(string page, string argument)
        {
            // The page HTML-encodes its script attributes, so the quotes around target and
            // argument appear as &#39;. The argument is regex-escaped before use. With no match,
            // the result is the empty string.
            return Regex.Match(page, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;" + Regex.Escape(argument) + "&#39;\\)").Groups[1].Value;
        }

        // A form post with the page's fields and these ones (name, value, ...), e.g. a button's name and value.
        public string Post(string query, string page, params string[] fields)
        {
            return Send(query, page, fields).Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // TERM goes to the bash process started in the constructor, which then gets up to 30
            // seconds to exit.
            Process.Start("kill", "-TERM " + host.Id).WaitForExit();
            host.WaitForExit(30000);
        }

        // The texts of the grid's data cells (or their HTML), a row a list, in page order.
        public static List<List<string>> Rows(string page, bool html = false)
        {
            // Only the first table whose id is Directory_ctl followed by digits is read, and
            // everything from the pager row on is cut off. Rows without a td (the header) and rows
            // whose attributes contain ms-gb (SPGridView group headers) are skipped. Without html,
            // each cell's tags are stripped, entities decoded and whitespace trimmed.
            string grid = Regex.Match(page, "<table[^>]*id=\"Directory_ctl\\d+\".*?</table>", RegexOptions.Singleline).Value;
            grid = grid.Split(new[] { "<tr class=\"AESDpager\"" }, StringSplitOptions.None)[0];
            return Regex.Matches(grid, "<tr([^>]*)>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Where(r => r.Groups[2].Value.Contains("<td") && !r.Groups[1].Value.Contains("ms-gb"))
                .Select(r => Regex.Matches(r.Groups[2].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => html ? c.Groups[1].Value : HttpUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()).ToList())
                .ToList();
        }

        // The name of the page's n-th text box.
        public static string Box(string page, int n)
        {
            // Only inputs that start with type="text" count. ElementAt throws if there are fewer
            // than n + 1 of them.
            return Regex.Matches(page, "<input type=\"text\"[^>]*name=\"([^\"]*)\"").Cast<Match>().ElementAt(n).Groups[1].Value;
        }

        // One column of the grid's rows.
        public static List<string> Column(string page, int index)
        {
            // Throws if any row has fewer than index + 1 cells.
            return Rows(page).Select(r => r[index]).ToList();
        }
    }

    /// <summary>
    /// The test classes marked [Collection("site")] share one ExampleSite, so the site starts once
    /// for them and xUnit runs those classes one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<ExampleSite>
    {
    }
}
