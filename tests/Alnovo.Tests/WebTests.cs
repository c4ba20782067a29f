/*
 * Drives the example web application over HTTP as an end-to-end check. ExampleSite is a class
 * fixture: it stops any running copy, deletes the site's database, plants two three-day-old temp
 * files and runs the start script on fixed ports, then runs the stop script when the WebTests
 * tests are done. Browser keeps one cookie jar per visitor, follows redirects itself, and posts
 * forms back with every hidden input of the last page, so view state and event fields travel as
 * they would in a real browser. Its helpers read values out of the last HTML with regular
 * expressions. Tests sign in as needed and use fresh random names so rows from other tests do not
 * match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Alnovo.Tests
{
    /// <summary>
    /// The example web application served by example/start on 127.0.0.1, with a new database.
    /// Old files are put in its temp folders first, for the clean-up modules to remove.
    /// </summary>
    public sealed class ExampleSite : IDisposable
    {
        /// <summary>
        /// Passed to the scripts as EXAMPLE_PORT and built into Browser's base address; the two
        /// must agree.
        /// </summary>
        public const string PORT = "8181";
        /// <summary>
        /// Five levels up from the test output folder, then into example.
        /// </summary>
        public static readonly string Dir = Path.GetFullPath(Path.Combine(TestDb.Dir, "..", "..", "..", "..", "..", "example"));
        public readonly string OldDocFile = Path.Combine(Dir, "temp", "doc", "old.txt");
        public readonly string OldViewStateFile = Path.Combine(Dir, "temp", "viewstate", "old.view_state");

        public ExampleSite()
        {
            // Stops any copy left running before the site's database file is deleted; File.Delete
            // does not throw when the file is absent.
            Run("stop");
            File.Delete(Path.Combine(Dir, "App_Data", "alnovo.db"));
            foreach (string file in new[] { OldDocFile, OldViewStateFile })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "old");
                // Dated three days back so the clean-up modules treat these files as old; W7 waits
                // for both to disappear.
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-3));
            }
            // The start script must exit with 0; a throw in the fixture constructor fails every
            // test that uses it.
            Assert.Equal(0, Run("start"));
        }

        private static int Run(string script)
        {
            // UseShellExecute must be false for EnvironmentVariables to reach the script.
            var psi = new ProcessStartInfo(Path.Combine(Dir, script)) { UseShellExecute = false };
            psi.EnvironmentVariables["EXAMPLE_PORT"] = PORT;
            // A second fixed port that the scripts read.
            psi.EnvironmentVariables["EXAMPLE_FCGI_PORT"] = "9181";
            using (var p = System.Diagnostics.Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public void Dispose()
        {
            Run("stop");
        }
    }

    /// <summary>
    /// A visitor with its own cookies, posting pages back with their hidden fields.
    /// </summary>
    public sealed class Browser
    {
        private const string BASE = "http://127.0.0.1:" + ExampleSite.PORT + "/";
        // Redirects are followed here, so the cookies of every response on the way are kept.
        private readonly HttpClient _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(3) };
        /// <summary>
        /// Html, Url and Response describe the last page read after any redirects; every call
        /// replaces them.
        /// </summary>
        public string Html;
        public string Url;
        public HttpResponseMessage Response;

        /// <summary>
        /// if_modified_since is sent as given, without header validation, for the conditional
        /// request in W6.
        /// </summary>
        public Browser Get(string url, string if_modified_since = null)
        {
            var req = new HttpRequestMessage(HttpMethod.Get, BASE + url);
            if (if_modified_since != null) req.Headers.TryAddWithoutValidation("If-Modified-Since", if_modified_since);
            // .Result blocks until the send completes; Read then follows any redirect.
            return Read(_http.SendAsync(req).Result);
        }

        public Browser Post(string url, Dictionary<string, string> fields)
        {
            // Collects the name and value of each hidden input on the current page: inputs without
            // a name are dropped, a missing value becomes empty, the first of a repeated name
            // wins, and values are HTML-decoded because they come from markup.
            var data = Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>").Cast<Match>()
                .Select(m => new { n = Attr(m.Value, "name"), v = Attr(m.Value, "value") ?? "" })
                .Where(x => x.n != null).GroupBy(x => x.n).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().v));
            // Given fields override hidden ones, so callers can set __EVENTTARGET and similar
            // fields.
            foreach (var kv in fields) data[kv.Key] = kv.Value;
            return Read(_http.PostAsync(BASE + url, new FormUrlEncodedContent(data)).Result);
        }

        private Browser Read(HttpResponseMessage response)
        {
            // Only 302 and 301 are followed, each as a GET to Location resolved against the
            // request's URI; any other status, such as 304, is kept as the response.
            while (response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.MovedPermanently)
            {
                response = _http.GetAsync(new Uri(response.RequestMessage.RequestUri, response.Headers.Location)).Result;
            }
            Response = response;
            // Path and query of the last request, for example /List.aspx after a redirect to it.
            Url = response.RequestMessage.RequestUri.PathAndQuery;
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        public Browser SignIn(string login)
        {
            // The GET loads the form's hidden fields, which the Post then sends back.
            Get("SignIn.aspx");
            return Post("SignIn.aspx", new Dictionary<string, string> { { "login_id", login }, { "sign_in", "Sign in" } });
        }

        private static string Attr(string tag, string name)
        {
            // Reads only double-quoted values and returns null when the attribute is absent.
            var m = Regex.Match(tag, name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// Value of the first input with exactly this name; null if it has no value attribute, and
        /// also null when no input matches, because the empty match has none.
        /// </summary>
        public string Input(string name) { return Attr(Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>").Value, "value"); }
        /// <summary>
        /// HTML-decoded inner text of the span with this id; empty when there is no such span.
        /// </summary>
        public string Span(string id) { return WebUtility.HtmlDecode(Regex.Match(Html, "<span id=\"" + id + "\"[^>]*>(.*?)</span>").Groups[1].Value); }
        /// <summary>
        /// Values of the options marked selected; the pattern expects selected="selected" to come
        /// right before value in the markup.
        /// </summary>
        public string[] Selected(string name) { return Regex.Matches(Select(name), "<option selected=\"selected\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray(); }
        public string[] Options(string name) { return Regex.Matches(Select(name), "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray(); }
        /// <summary>
        /// name=value for each checked input in page order; an input with no value attribute is
        /// reported as on, which is what browsers post for it.
        /// </summary>
        public string[] Checked() { return Regex.Matches(Html, "<input[^>]*checked=\"checked\"[^>]*>").Cast<Match>().Select(m => Attr(m.Value, "name") + "=" + (Attr(m.Value, "value") ?? "on")).ToArray(); }
        /// <summary>
        /// First cell of each row whose second cell is a number, such as a name followed by a
        /// price.
        /// </summary>
        public string[] GridView() { return Regex.Matches(Html, "<td>(\\w+)</td><td>[\\d.]+</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray(); }
        /// <summary>
        /// The whole select element with this name, across lines; when it is missing the result is
        /// empty, so Options and Selected return nothing.
        /// </summary>
        private string Select(string name) { return Regex.Match(Html, "<select name=\"" + Regex.Escape(name) + "\".*?</select>", RegexOptions.Singleline).Value; }
    }

    /// <summary>
    /// The Web trait lets these tests be filtered out in runs that cannot start the example site.
    /// </summary>
    [Trait("Category", "Web")]
    public class WebTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite _site;

        public WebTests(ExampleSite site) { _site = site; }

        /// <summary>
        /// w plus eight hex digits, which the \w+ patterns used on grid and list pages both match.
        /// </summary>
        private static string NewName() { return "w" + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Saves a new item from the data-entry page and gives its row_guid.
        /// </summary>
        private static string SaveItem(Browser b, Dictionary<string, string> fields)
        {
            // A fresh GET gives a new form; save is added to fields, which also changes the
            // caller's dictionary.
            b.Get("Entry.aspx");
            fields["save"] = "Save";
            b.Post("Entry.aspx", fields);
            // A failed save stops the test here, with the page's message shown in the assertion.
            Assert.Equal("Successfully saved the changes", b.Span("lbl_msg"));
            return b.Span("row_guid");
        }

        [Fact]
        public void W1_state_is_kept_across_postbacks_in_a_server_file()
        {
            var b = new Browser().SignIn("ann");
            b.Get("Entry.aspx");
            // Moves box from lst_from to lst_to with the > button.
            b.Post("Entry.aspx", new Dictionary<string, string> { { "lst_from", "box" }, { "btn_one", ">" } });
            Assert.Equal(new[] { "box" }, b.Options("lst_to"));
            // An image button posts .x and .y coordinates; after this postback lst_to still holds
            // its item.
            b.Post("Entry.aspx", new Dictionary<string, string> { { "btn_refresh.x", "1" }, { "btn_refresh.y", "1" } });
            Assert.Equal(new[] { "box" }, b.Options("lst_to"));
            // The hidden view state field is empty, so the state is not in the page; the next line
            // finds it as a server file named after the page, the user and the _vsid_ field.
            Assert.Equal("", b.Input("__VIEWSTATE"));
            Assert.True(File.Exists(Path.Combine(ExampleSite.Dir, "temp", "viewstate", "entry_aspx_ann_" + b.Input("_vsid_") + ".view_state")));
        }

        [Fact]
        public void W2_W3_a_record_is_saved_loaded_updated_and_deleted_with_the_values_of_every_control()
        {
            var b = new Browser().SignIn("ann");
            b.Get("Entry.aspx");
            // A blank name fails validation and shows the required message instead of saving.
            b.Post("Entry.aspx", new Dictionary<string, string> { { "item_name", " " }, { "save", "Save" } });
            Assert.Equal("Item name is required.", b.Span("lbl_msg"));

            string name = NewName();
            string year = (DateTime.Now.Year + 1).ToString();
            // Names with $ are the inner controls of composite controls, as the page posts them;
            // tags$0 and tags$2 are checked and tags$1 is left unchecked.
            string id = SaveItem(b, new Dictionary<string, string> {
                { "item_name", name }, { "price", "12.50" }, { "due_on", "05-Mar-2027" }, { "due_time", "14:30" }, { "category", "B" },
                { "priority", "2" }, { "op", "1" }, { "lst_unit", "pcs" }, { "tags$0", "x" }, { "tags$2", "z" }, { "size", "L" },
                { "urgent", "1" }, { "output_fmt", "2" }, { "color", "#ff0000" }, { "is_active", "on" }, { "item_note$note", "first" },
                { "start_on$ctl00", "7" }, { "start_on$ctl01", "8" }, { "start_on$ctl02", year } });
            // After saving, the same page comes back with the posted choices still selected.
            Assert.Equal(new[] { "pcs" }, b.Selected("lst_unit"));
            Assert.Equal(new[] { "7", "8", year }, new[] { "ctl00", "ctl01", "ctl02" }.Select(c => b.Selected("start_on$" + c).Single()));

            // Loading by id must put every saved value back into its control.
            b.Get("Entry.aspx?id=" + id);
            Assert.Equal(id, b.Span("row_guid"));
            Assert.Equal("Item", b.Span("title"));
            Assert.Contains("src=\"/Image.axd?id=" + id + "\"", b.Html);
            Assert.Equal(new[] { name, "12.50", "05-Mar-2027", "14:30", "#ff0000", "first" },
                new[] { "item_name", "price", "due_on", "due_time", "color", "item_note$note" }.Select(b.Input));
            Assert.Equal(new[] { "B", "2", "1" }, new[] { "category", "priority", "op" }.Select(n => b.Selected(n).Single()));
            // Checked lists inputs in page order, so this order follows the page's layout.
            Assert.Equal(new[] { "tags$0=x", "tags$2=z", "size=L", "urgent=1", "output_fmt=2", "is_active=on" }, b.Checked());
            Assert.Contains("id=\"btn_cal\"", b.Html);
            Assert.Contains("id=\"btn_color\"", b.Html);
            Assert.Contains("list_popup.showPopup('popup_anchor')", b.Html);
            Assert.Contains("name=\"btn_refresh\"", b.Html);

            // Price 13 is read back later as 13.00.
            b.Post("Entry.aspx?id=" + id, new Dictionary<string, string> { { "item_name", name + "u" }, { "price", "13" }, { "item_note$note", "second" }, { "save", "Save" } });
            Assert.Equal("Successfully saved the changes", b.Span("lbl_msg"));
            b.Get("Entry.aspx?id=" + id);
            Assert.Equal(new[] { name + "u", "13.00", "second" }, new[] { "item_name", "price", "item_note$note" }.Select(b.Input));

            // Cancel and delete both redirect to the list, which Url shows after Read has followed
            // the redirect.
            b.Post("Entry.aspx?id=" + id, new Dictionary<string, string> { { "cancel", "Cancel" } });
            Assert.Equal("/List.aspx", b.Url);
            b.Get("Entry.aspx?id=" + id);
            b.Post("Entry.aspx?id=" + id, new Dictionary<string, string> { { "delete", "Delete" } });
            Assert.Equal("/List.aspx", b.Url);
            // Autocomplete for the deleted name returns an empty body.
            Assert.Equal("", b.Get("AutoComplete.aspx?q=" + name).Html.Trim());
        }

        [Fact]
        public void W4_W5_grids_page_sort_and_remember_and_filters_select_and_are_restored()
        {
            string name = NewName();
            var b = new Browser();
            // A new visitor without cookies is sent to sign-in; after signing in, the site returns
            // to Entry.aspx, the page first asked for.
            b.Get("Entry.aspx");
            Assert.Equal("/SignIn.aspx", b.Url);
            b.Post("SignIn.aspx", new Dictionary<string, string> { { "login_id", name }, { "sign_in", "Sign in" } });
            Assert.Equal("/Entry.aspx", b.Url);
            foreach (var item in new[] { new[] { "a", "3" }, new[] { "b", "1" }, new[] { "c", "2" } })
            {
                // Three items in category A with prices 3, 1 and 2.
                SaveItem(b, new Dictionary<string, string> { { "item_name", name + item[0] }, { "price", item[1] }, { "category", "A" } });
            }
            Directory.CreateDirectory(Path.Combine(ExampleSite.Dir, "upload", "files"));
            // A file in upload/files named after this test, so its Remove link can be found on the
            // list page.
            File.WriteAllText(Path.Combine(ExampleSite.Dir, "upload", "files", name + ".txt"), "attached");

            b.Get("List.aspx");
            Assert.Contains("<TD >" + name + "a</TD>", b.Html);
            Assert.Contains("onmouseover=\"change_css('r0', 'tb_row_over');\"", b.Html);
            Assert.Contains(name + ".txt", b.Html);
            // The href is taken from the page without its leading slash, because Get adds the base
            // address.
            b.Get(Regex.Match(b.Html, "href=\"/([^\"]*remove=" + name + "\\.txt)\">Remove<").Groups[1].Value);
            Assert.DoesNotContain("upload/files/" + name + ".txt", b.Html);
            Assert.False(File.Exists(Path.Combine(ExampleSite.Dir, "upload", "files", name + ".txt")));
            // An item in category B, which the plain list page does not show, as the next
            // assertion checks.
            SaveItem(b, new Dictionary<string, string> { { "item_name", name + "d" }, { "category", "B" } });
            b.Get("List.aspx");
            Assert.DoesNotContain("<TD >" + name + "d</TD>", b.Html);

            // Filtering by name and category A leaves the three items, in name order a, b, c.
            b.Post("List.aspx", new Dictionary<string, string> { { "txt_filter", name }, { "cbo_category", "A" }, { "btn_search", "Search" } });
            Assert.Equal(new[] { name + "a", name + "b", name + "c" }, Regex.Matches(b.Html, "<TD >(w\\w+)</TD>").Cast<Match>().Select(m => m.Groups[1].Value));
            // Two sort postbacks on item_name; the pages read afterwards give c, b, a, so the
            // second sort leaves the grid descending.
            b.Post("List.aspx", new Dictionary<string, string> { { "__EVENTTARGET", "gv" }, { "__EVENTARGUMENT", "Sort$item_name" } });
            b.Post("List.aspx", new Dictionary<string, string> { { "__EVENTTARGET", "gv" }, { "__EVENTARGUMENT", "Sort$item_name" } });
            string[] first_page = b.GridView();
            // The pager drop-down's name is read from the page because the grid generates its ctl
            // number.
            string pager = Regex.Match(b.Html, "name=\"(gv\\$ctl\\d+\\$cbo_pg)\"").Groups[1].Value;
            // Setting __EVENTTARGET to the pager with the value 2 acts like choosing page 2.
            b.Post("List.aspx", new Dictionary<string, string> { { "__EVENTTARGET", pager }, { pager, "2" } });
            string[] second_page = b.GridView();
            Assert.Equal(new[] { name + "c", name + "b", name + "a" }, first_page.Concat(second_page));

            // A plain GET shows page 2 and the filter text again, so grid state and filters are
            // kept for this visitor.
            b.Get("List.aspx");
            Assert.Equal(second_page, b.GridView());
            Assert.Equal(name, b.Input("txt_filter"));
        }

        [Fact]
        public void W6_images_are_served_cached_replaced_and_refused()
        {
            string id = Guid.NewGuid().ToString();
            string folder = Path.Combine(ExampleSite.Dir, "upload", id);
            Directory.CreateDirectory(folder);
            // The stock PNG plus three extra bytes, so the served content can be told apart from
            // unknown.png.
            byte[] png = File.ReadAllBytes(Path.Combine(ExampleSite.Dir, "images", "unknown.png")).Concat(new byte[] { 1, 2, 3 }).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "photo.png"), png);

            var b = new Browser();
            b.Get("Image.axd?id=" + id);
            Assert.Equal("image/png", b.Response.Content.Headers.ContentType.MediaType);
            Assert.Equal(png, b.Response.Content.ReadAsByteArrayAsync().Result);
            // Last-Modified in format r, RFC 1123, is sent back as If-Modified-Since; an unchanged
            // file must give 304.
            string last_modified = b.Response.Content.Headers.LastModified.Value.ToString("r");
            Assert.Equal(HttpStatusCode.NotModified, b.Get("Image.axd?id=" + id, last_modified).Response.StatusCode);

            // An id with no upload folder gets the stock unknown.png instead.
            b.Get("Image.axd?id=" + Guid.NewGuid());
            Assert.Equal(File.ReadAllBytes(Path.Combine(ExampleSite.Dir, "images", "unknown.png")), b.Response.Content.ReadAsByteArrayAsync().Result);

            // An anonymous visitor gets the text access_deny, while after sign-in the same bytes
            // as from Image.axd are served.
            Assert.Equal("access_deny", b.Get("Photo.ashx?id=" + id).Html);
            Assert.Equal(png, b.SignIn("ann").Get("Photo.ashx?id=" + id).Response.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void W7_old_files_are_removed_by_the_modules()
        {
            // One request starts the site; the loop then waits up to 90 seconds for both planted
            // files to disappear.
            new Browser().Get("SignIn.aspx");
            for (int i = 0; i < 90 && (File.Exists(_site.OldDocFile) || File.Exists(_site.OldViewStateFile)); i++) Thread.Sleep(1000);
            Assert.False(File.Exists(_site.OldDocFile));
            Assert.False(File.Exists(_site.OldViewStateFile));
        }

        [Fact]
        public void W8_client_scripts_are_included_and_autocomplete_is_answered()
        {
            string name = NewName();
            var b = new Browser().SignIn("ann");
            // Two items share the random prefix so that limit=1 can be checked below.
            SaveItem(b, new Dictionary<string, string> { { "item_name", name + "1" } });
            SaveItem(b, new Dictionary<string, string> { { "item_name", name + "2" } });
            b.Get("List.aspx");
            foreach (string js in new[] { "/js/jquery-1.7.js", "/js/ui/minified/jquery.ui.core.min.js", "/js/alnovo.js", "/js/jquery.autocomplete.js" })
            {
                Assert.Contains("<script src=\"" + js, b.Html);
            }
            Assert.Contains("function ToDbl(v)", b.Html);
            Assert.Contains("function pageLoad()", b.Html);
            Assert.Contains("$(s).autocomplete('/AutoComplete.aspx'", b.Html);
            // Only the shape of the title script is checked, not the item count inside ToDbl.
            Assert.Matches("document.title = 'Items \\(' \\+ ToDbl\\('\\d+'\\)", b.Html);
            b.Post("List.aspx", new Dictionary<string, string> { { "btn_msg", "Message" } });
            // The apostrophe is escaped inside the alert's single-quoted string.
            Assert.Contains("alert('It\\'s saved');", b.Html);
            // Autocomplete answers one name per line, separated by CRLF; limit=1 returns only the
            // first of the two.
            Assert.Equal(new[] { name + "1" }, b.Get("AutoComplete.aspx?limit=1&q=" + name).Html.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Contains("$('.datepicker').datepicker(", b.Get("Entry.aspx").Html);
            Assert.Contains("<script src=\"/js/ui/jquery.ui.datepicker.js", b.Html);
            foreach (string file in new[] { "js/jquery-1.7.js", "js/ui/minified/jquery.ui.widget.min.js", "js/alnovo.js", "css/dynTb.css" })
            {
                // Static scripts and styles must be served with status 200.
                Assert.Equal(HttpStatusCode.OK, b.Get(file).Response.StatusCode);
            }
        }

        [Fact]
        public void W9_the_requested_url_is_kept_for_after_sign_in()
        {
            var b = new Browser();
            b.Get("List.aspx");
            Assert.Equal("/SignIn.aspx", b.Url);
            b.Post("SignIn.aspx", new Dictionary<string, string> { { "login_id", "ann" }, { "sign_in", "Sign in" } });
            Assert.Equal("/List.aspx", b.Url);
            Assert.Equal("127.0.0.1", b.Span("visitor"));
            Assert.Contains("<a id=\"new_item\" href=\"/Entry.aspx\">", b.Html);
        }

        [Fact]
        public void W10_lists_are_filled_from_the_database()
        {
            string name = NewName();
            var b = new Browser().SignIn("ann");
            SaveItem(b, new Dictionary<string, string> { { "item_name", name }, { "category", "B" } });
            b.Get("List.aspx");
            // The first option value is 0, placed ahead of the categories; B appears once an item
            // in B has been saved.
            Assert.Equal("0", b.Options("cbo_category")[0]);
            Assert.Contains("B", b.Options("cbo_category"));
            Assert.Contains("<table class='info'><td>filter: </td></table>", b.Html);
        }
    }
}
