/*
 * Checks the calendar web part's rendered pages by requesting them from the shared example site
 * and matching fragments of the returned HTML. Each test builds a query string that sets the date,
 * view, mailboxes, filters, colours or options, then reads appointment lines through Subjects and
 * period titles through ExampleSite.Header. Popup goes further: it takes the page's click scripts
 * and one appointment's attributes, runs them under node with stubbed browser objects, and returns
 * the HTML the popup would show. All tests share one running site through the "Example site"
 * collection, so xUnit runs them one after another against the same server state.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Tests
{
    /// <summary>The calendar web part's viewing jobs, through the running example site.</summary>
    [Collection("Example site")]
    public class CalendarViewTests
    {
        /// <summary>
        /// The one site instance xUnit hands over from the collection fixture; a new test class
        /// object is built for each test, but the site is started only once.
        /// </summary>
        private readonly ExampleSite site;

        public CalendarViewTests(ExampleSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Takes the text after each rsAptContent marker up to the next tag, in page order, so each
        /// entry is the time range plus subject; a subject that sits behind a tag is cut short,
        /// e.g. the recurring standup yields "8:30 AM 8:45 AM " with nothing after it because its
        /// image comes first.
        /// </summary>
        private static string[] Subjects(string page)
        {
            return Regex.Matches(page, "rsAptContent\">([^<]*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void MailboxDayShowsDetailsStatusAndMailboxColours()
        {
            string page = site.Get("?CalendarDate=2026-12-14");

            Assert.Equal("Monday, December 14, 2026", ExampleSite.Header(page));
            // The private appointment shows an empty subject followed by " (private)", which
            // leaves two spaces after the end time in this detailed view.
            Assert.Equal(new[] { "8:30 AM 8:45 AM ", "9:00 AM 10:00 AM Project kickoff", "11:00 AM 12:00 PM Sales meeting", "12:00 PM 1:00 PM  (private)", "2:00 PM 3:30 PM Budget review", "4:00 PM 4:30 PM Customer call" }, Subjects(page));
            // The tooltip title puts location, organizer, attendees and body in sections separated
            // by blank lines, as raw newlines inside the attribute value.
            Assert.Contains("title=\"Room 101\n\nOrganizer:\nJohn Doe\n\nAttendees:\nAnna Smith\nBen White\nCarl Green\n\nBody:\nAgenda: scope and plan\"", page);
            Assert.Contains("<img src='/_layouts/15/images/SyriVex/recurring.gif'>Team standup", page);
            // Each appointment's colour style sits directly before its data-id, so matching both
            // pins the colour to that appointment.
            Assert.Contains("border-color:#0088FF;border-width:1px;\" data-id=\"jdoe-kickoff\"", page);
            Assert.Contains("border-color:#ED8EEE;border-width:1px;\" data-id=\"jdoe-dentist\"", page);
            Assert.Contains("border-color:#BAF2F1;border-width:1px;\" data-id=\"asmith-budget\"", page);
            Assert.DoesNotContain("Holiday party", page);

            // Mailboxes are separated by ';' and each takes name:colour|label; '#' must be sent as
            // %23, or the URL would treat the rest as a fragment.
            page = site.Get("?CalendarDate=2026-12-14&mailbox=jdoe:%23C0E0FF|John;asmith:%23FFE0C0|Anna");
            Assert.Contains("background-color:#C0E0FF;\" data-id=\"jdoe-kickoff\"", page);
            Assert.Contains("background-color:#FFE0C0;\" data-id=\"asmith-budget\"", page);
            // The legend row pairs a swatch cell in the mailbox colour with the label given after
            // the '|'.
            Assert.Contains("background-color:#C0E0FF'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;John&nbsp;", page);

            // An empty query gives a month title for today, so with no date or view given the
            // calendar opens on today's month.
            Assert.Equal(DateTime.Today.ToString("MMMM yyyy", new CultureInfo("en-US")), ExampleSite.Header(site.Get("")));
        }

        /// <summary>The inner HTML of the popup that a click on the appointment opens, from the page's
        /// own scripts run by node.</summary>
        private string Popup(string path, string id)
        {
            string page = site.Get(path);
            // Keeps only the inline scripts that define the click handlers, each followed by a
            // newline so the bodies stay separate statements once joined; the lazy match with
            // Singleline ends each at its own closing script tag.
            string scripts = string.Concat(Regex.Matches(page, "<script type=[\"']text/javascript[\"']>(function (RadScheduler_appointmentClick|OnClientAppointmentClick).*?)</script>", RegexOptions.Singleline)
                .Cast<Match>().Select(m => m.Groups[1].Value + "\n"));
            // Single fails the test when the id matches no appointment or more than one, so a
            // missing or duplicated data-id shows up here.
            string element = Regex.Matches(page, "<div class=\"rsApt [^\"]*\"( [a-z-]+=\"[^\"]*\")*>").Cast<Match>().Single(m => m.Value.Contains("data-id=\"" + id + "\"")).Value;
            // Each attribute becomes an entry of a JavaScript object literal: the value is
            // HTML-decoded and then written as a double-quoted JavaScript string, so quotes and
            // newlines in tooltips reach the script intact, e.g. 'data-id': "jdoe-kickoff".
            string attributes = string.Join(", ", Regex.Matches(element, "([a-z-]+)=\"([^\"]*)\"").Cast<Match>()
                .Select(m => "'" + m.Groups[1].Value + "': " + HttpUtility.JavaScriptStringEncode(WebUtility.HtmlDecode(m.Groups[2].Value), true)));
            string file = Path.GetTempFileName();
            // The stubs give the handler just enough to work: createElement returns an object that
            // records its appended child, and showModalDialog prints that child's innerHTML, which
            // becomes node's output. The fake appointment's getAttribute reads from the object
            // literal built above, and window exposes the handler by the name passed to
            // RadScheduler_appointmentClick.
            File.WriteAllText(file, "var document = { createElement: function () { return { style: {}, appendChild: function (c) { this.child = c; } }; } };\n" +
                "var SP = { UI: { $create_DialogOptions: function () { return {}; }, ModalDialog: { showModalDialog: function (o) { console.log(o.html.child.innerHTML); } } } };\n" +
                scripts + "var window = { OnClientAppointmentClick: OnClientAppointmentClick };\n" +
                "RadScheduler_appointmentClick({ getAttribute: function (n) { return ({ " + attributes + " })[n]; } }, 'OnClientAppointmentClick');\n");
            // Runs node from the PATH with the temporary script and reads its output as UTF-8 so
            // non-ASCII text survives.
            ProcessStartInfo info = new ProcessStartInfo("node", file) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            using (Process node = Process.Start(info))
            {
                // All output is read before waiting for exit, so a child that fills the pipe
                // cannot stall the wait.
                string html = node.StandardOutput.ReadToEnd();
                node.WaitForExit();
                File.Delete(file);
                return html;
            }
        }

        [Fact]
        public void PopupShowsTheAppointmentTextAsText()
        {
            string popup = Popup("?CalendarDate=2026-12-17&mailbox=bwhite", "bwhite-offer");
            // Only the '<' of the subject comes back escaped, which pins the exact escaping the
            // click script applies to subject text.
            Assert.Contains("<h3>10:00 AM 11:00 AM Notes on &lt;draft> offer</h3>", popup);
            // The body's link stays as markup, unlike the subject text.
            Assert.Contains("See the <a href=\"https://wiki.contoso.example/offer\">offer page</a>", popup);

            popup = Popup("?CalendarDate=2026-12-14&mailbox=jdoe", "jdoe-standup-14");
            // The recurring marker image is part of the heading markup and is not escaped.
            Assert.Contains("<h3>8:30 AM 8:45 AM <img src='/_layouts/15/images/SyriVex/recurring.gif'>Team standup</h3>", popup);
        }

        [Fact]
        public void FreeBusyOnlyTakesTheAvailabilityPath()
        {
            // An empty template with the free/busy legend option sends the request down the
            // availability path; the second mailbox has no data and must yield a message instead
            // of breaking the page.
            string page = site.Get("?CalendarDate=2026-12-14&template=&options=freebusylegend=1&mailbox=jdoe;nobody");

            Assert.Contains("9:00 AM 10:00 AM Project kickoff", Subjects(page));
            // On this path the private entry has a single space before "(private)", unlike the two
            // in the detailed view.
            Assert.Contains("12:00 PM 1:00 PM (private)", Subjects(page));
            // Here the location follows the subject after a line break inside the appointment
            // content.
            Assert.Contains("9:00 AM 10:00 AM Project kickoff<br>Room 101", page);
            Assert.Contains("class=AEEXfreebusy", page);
            Assert.Contains("nobody: No free/busy information available for this calendar.", page);
        }

        [Fact]
        public void PublicFolderCalendarsAndTheirErrors()
        {
            // An empty mailbox leaves the public folder as the only source; the folder path is
            // written with '/' in the query and reported with '\' in errors.
            Assert.Equal(new[] { "3:00 PM 4:00 PM Company meeting" }, Subjects(site.Get("?CalendarDate=2026-12-16&mailbox=&pf=Company/Events")));
            Assert.Contains("ERROR: Can't find public folder Company\\Nothing (Nothing)", site.Get("?CalendarDate=2026-12-16&mailbox=&pf=Company/Nothing"));
            Assert.Contains("ERROR: Public folder Company\\Documents is not a Calendar", site.Get("?CalendarDate=2026-12-16&mailbox=&pf=Company/Documents"));
        }

        [Theory]
        [InlineData("=Project kickoff", "Project kickoff", "Budget review")]
        [InlineData("<>Project kickoff", "Budget review", "Project kickoff")]
        [InlineData("Contains view", "Budget review", "Customer call")]
        [InlineData("Not Contains call", "Budget review", "Customer call")]
        [InlineData("Not review", "Customer call", "Budget review")]
        [InlineData("StartsWith cu", "Customer call", "Budget review")]
        [InlineData("EndsWith ing", "Sales meeting", "Project kickoff")]
        public void SubjectFilterForms(string filter, string shown, string hidden)
        {
            // Each filter is an operator followed by a value; EscapeDataString keeps '=', '<', '>'
            // and spaces from breaking the query. Matching ignores case, since "StartsWith cu"
            // keeps "Customer call".
            string[] subjects = Subjects(site.Get("?CalendarDate=2026-12-14&set.SubjectFilter=" + Uri.EscapeDataString(filter)));

            // EndsWith is used because each entry from Subjects starts with its time range.
            Assert.Contains(subjects, s => s.EndsWith(shown));
            Assert.DoesNotContain(subjects, s => s.EndsWith(hidden));
        }

        [Fact]
        public void CategoryFilterKeepsMatchingCategories()
        {
            // Exactly these two remain, in page order, so the filter drops every appointment
            // outside the category.
            Assert.Equal(new[] { "11:00 AM 12:00 PM Sales meeting", "4:00 PM 4:30 PM Customer call" }, Subjects(site.Get("?CalendarDate=2026-12-14&set.CategoryFilter=Sales")));
        }

        [Fact]
        public void SubjectAndLocationColoursWithTheirLegend()
        {
            // Each entry is subject fragment=colour, separated by ';', with '=' and '#' escaped;
            // colours with a name are written by name, so #FF0000 renders as Red and #00FF00 as
            // Lime, and the legend lists the fragment.
            string page = site.Get("?CalendarDate=2026-12-14&subjectcolors=kickoff%3D%23FF0000;Budget%3D%2300FF00");
            Assert.Contains("background-color:Red;\" data-id=\"jdoe-kickoff\"", page);
            Assert.Contains("background-color:Lime;\" data-id=\"asmith-budget\"", page);
            Assert.Contains("<td>&nbsp;kickoff&nbsp;&nbsp;</td>", page);
            // The export link appears exactly once even with a legend shown.
            Assert.Single(Regex.Matches(page, "Export\\.\\."));

            // Each entry is location|legend label=colour; the appointment in that room takes the
            // colour, and the legend shows the label instead of the location.
            page = site.Get("?CalendarDate=2026-12-14&set.LocationColors=" + Uri.EscapeDataString("Room 101|Meeting rooms=#ABCDEF"));
            Assert.Contains("background-color:#ABCDEF;\" data-id=\"bwhite-sales\"", page);
            Assert.Contains("<td>&nbsp;Meeting rooms&nbsp;&nbsp;</td>", page);
        }

        [Fact]
        public void ViewsShowTodaysPeriodWithTheTimeSettings()
        {
            CultureInfo us = new CultureInfo("en-US");
            DateTime today = DateTime.Today;
            // (7 + DayOfWeek - 1) % 7 counts days since Monday: a Sunday (0) gives 6 and a
            // Wednesday (3) gives 2.
            DateTime monday = today.AddDays(-((7 + (int)today.DayOfWeek - 1) % 7));
            // DayOfWeek already counts days since Sunday.
            DateTime sunday = today.AddDays(-(int)today.DayOfWeek);

            Assert.Equal(today.ToString("D", us), ExampleSite.Header(site.Get("?view=day")));
            // The default week view covers Monday to Friday, five days, as short dates joined by "
            // - ".
            Assert.Equal(monday.ToString("d", us) + " - " + monday.AddDays(4).ToString("d", us), ExampleSite.Header(site.Get("?view=week")));
            // First and last day of week set to 0 and 6 widen the view to Sunday through Saturday.
            Assert.Equal(sunday.ToString("d", us) + " - " + sunday.AddDays(6).ToString("d", us), ExampleSite.Header(site.Get("?view=week&firstdayofweek=0&lastdayofweek=6")));
            Assert.Equal(today.ToString("MMMM yyyy", us), ExampleSite.Header(site.Get("?CalendarPeriod=month")));
            string timeline = site.Get("?CalendarPeriod=timeline&workdaystart=7.5&workdayend=18");
            // The timeline title starts at workdaystart, 7.5 hours past midnight (7:30 AM), and
            // ends 15 hours later at 22.5 hours (10:30 PM).
            Assert.Equal(today.AddHours(7.5).ToString("g", us) + " - " + today.AddHours(22.5).ToString("g", us), ExampleSite.Header(timeline));
            string day = today.ToString("yyyy-MM-dd");
            Assert.DoesNotContain("data-start=\"" + day + " 10:00\" data-end=\"" + day + " 11:00\" data-subject=\"Test Fabrikam", timeline);

            // Suppressing the week view removes the view tabs while the day navigation stays.
            string page = site.Get("?set.SuppressWeekView=true");
            Assert.DoesNotContain("rsHeaderViews", page);
            Assert.Contains("rsNextDay", page);
        }

        [Fact]
        public void TimeZoneOffsetShiftsCachedAppointmentsOnce()
        {
            // Without the offset this appointment shows at 2:00 PM. The first request fills the
            // cache and the second reads from it; both must show 3:00 PM, so the 60-minute offset
            // is applied once and never again to cached appointments.
            const string path = "?CalendarDate=2026-12-14&mailbox=asmith&set.CacheDuration=60&set.TimeZoneOffset=60";
            Assert.Contains("3:00 PM 4:30 PM Budget review", Subjects(site.Get(path)));
            Assert.Contains("3:00 PM 4:30 PM Budget review", Subjects(site.Get(path)));
        }

        [Theory]
        [InlineData("%7Buid%7D", "Project kickoff")]
        [InlineData("%7Busermail%7D", "Project kickoff")]
        [InlineData("%7Bsiteowner%7D", "Budget review")]
        [InlineData("%7Baccountname%7D&accountname=CONTOSO%5Cbwhite", "Sales meeting")]
        [InlineData("%5BTeam%5D", "Project kickoff|Budget review")]
        [InlineData("%5B@Sales%5D", "Sales meeting|Budget review")]
        public void MailboxPlaceholdersAndGroups(string mailbox, string shown)
        {
            // Placeholders come in braces (%7B %7D) and groups in brackets (%5B %5D); the expected
            // subjects for each case are listed with '|'.
            string[] subjects = Subjects(site.Get("?CalendarDate=2026-12-14&mailbox=" + mailbox));
            string[] all = { "Project kickoff", "Budget review", "Sales meeting" };

            // Each known subject must be present exactly when it is expected, so extra mailboxes
            // fail the test as well, e.g. the Team group must show kickoff and budget but not the
            // sales meeting.
            foreach (string subject in all) Assert.Equal(shown.Contains(subject), subjects.Any(s => s.EndsWith(subject)));
        }

        [Fact]
        public void UidTakesALoginWithoutDomain()
        {
            // The login cookie carries a name with no domain part, and {uid} still resolves it to
            // that mailbox.
            Assert.Contains("9:00 AM 10:00 AM Project kickoff", Subjects(site.Get("?CalendarDate=2026-12-14&mailbox=%7Buid%7D", "jdoe")));
        }

        [Fact]
        public void EvaluationNoticeStays()
        {
            // An invalid key leaves the page in evaluation mode, with both notices shown.
            string page = site.Get("?CalendarDate=2026-12-14&set.LicenseKey=AEEX-2-1-1-1-1");
            Assert.Contains("Invalid License Key", page);
            Assert.Contains("Evaluation Version", page);

            // The example page keeps the install date SharePoint stored on the first load, 2026-12-13.
            int days = (DateTime.UtcNow - new DateTime(2026, 12, 13)).Days;
            page = site.Get("");
            Assert.Contains("Evaluation Version", page);
            // The days left count down from 30, e.g. 10 days after the install date the page reads
            // "20 days left"; after 30 it reports expiry.
            Assert.Contains(days > 30 ? "30 day Evaluation period has expired!" : "30 day Evaluation period: " + (30 - days) + " days left", page);
            // The web part's title text appears exactly when the evaluation has expired and is
            // absent while days remain.
            Assert.Equal(days > 30, page.Contains("Test Fabrikam Exchange Calendar Web Part"));
        }

        [Fact]
        public void DisabledAndTrace()
        {
            // The disable switch drops both the scheduler and the evaluation notice from the page.
            string page = site.Get("?AEdisabled=1");
            Assert.DoesNotContain("RadScheduler", page);
            Assert.DoesNotContain("Evaluation", page);

            // Trace level 1 adds the trace output and still renders the scheduler.
            Assert.Contains("<b>OnLoad:</b>", site.Get("?AEtrace=1"));
            Assert.Contains("RadScheduler_Default", site.Get("?AEtrace=1"));
            // Trace level 99 keeps the trace output but the scheduler markup is absent.
            page = site.Get("?AEtrace=99");
            Assert.Contains("<b>OnLoad:</b>", page);
            Assert.DoesNotContain("RadScheduler_Default", page);
        }

        [Fact]
        public void TileModeTakesItsCredentialsFromTheQuery()
        {
            // wp=1 selects tile mode, where user, server, domain and password come from the query;
            // the password is left open at the end so each call appends its own.
            const string tile = "?CalendarDate=2026-12-14&wp=1&user=CONTOSO%5Csvc-calendar&url=https://mail.contoso.example&domain=contoso.example&pwd=";

            // With the matching password appended ('#' escaped as %23) the appointments load.
            Assert.Contains("9:00 AM 10:00 AM Project kickoff", Subjects(site.Get(tile + "Calendar%232026")));
            string page = site.Get(tile + "wrong");
            Assert.DoesNotContain("9:00 AM 10:00 AM Project kickoff", Subjects(page));
            // A wrong password loads no appointments and shows the server's 401 answer in the
            // error text.
            Assert.Contains("Error Bulk: Get User Availability: The request failed. The remote server returned an error: (401) Unauthorized.", page);

            // Without credentials of its own, a server or mail domain in the query gets no stored ones.
            page = site.Get("?CalendarDate=2026-12-14&wp=1&AEtrace=1&set.Domain=contoso.example&url=https://mail.fabrikam.example&domain=fabrikam.example");
            // The trace shows the mailbox resolved through autodiscover under the configured
            // domain, not the one given in the query.
            Assert.Contains("MB: Autodiscover: jdoe@contoso.example", page);
        }

        [Fact]
        public void SpfxFrameGetsItsHeightScript()
        {
            // The ifr value becomes the suffix of the parent frame's id after AEIF_, and the
            // script sets that frame's height to the calendar's scrollHeight.
            Assert.Contains("window.parent.document.getElementById('AEIF_frame7').height=document.getElementById('Calendar1').scrollHeight", site.Get("?ifr=frame7"));
        }

        [Fact]
        public void AutodiscoverFindsTheServiceUrl()
        {
            string page = site.Get("?CalendarDate=2026-12-14&AEtrace=1&set.Domain=contoso.example");

            // Setting only the domain makes the web part find its service URL by autodiscover,
            // reported in the trace before the appointments load.
            Assert.Contains("Autodiscover URL found: https://mail.contoso.example/EWS/Exchange.asmx", page);
            Assert.Contains("9:00 AM 10:00 AM Project kickoff", Subjects(page));
            Assert.Contains("title=\"Room 202\n\nOrganizer:\nAnna Smith", page);
        }

        [Fact]
        public void LicencePageShowsTheEvaluation()
        {
            string page = site.Get("licence.aspx");

            Assert.Contains("<span id=\"edition\">Basic</span> (code 0)", page);
            Assert.Contains("Licence: 30 days left in the evaluation period", page);
            Assert.Contains("<span id=\"servers\">SP-WFE1</span>", page);
            // Each image on the licence page comes from WebResource.axd; its URL is fetched after
            // turning the HTML-escaped &amp; back into '&' and must answer with an image content
            // type.
            MatchCollection images = Regex.Matches(page, "src=\"(/WebResource.axd[^\"]*)\"");
            Assert.NotEmpty(images);
            foreach (Match image in images)
                Assert.StartsWith("image/", site.Send(image.Groups[1].Value.Replace("&amp;", "&")).Content.Headers.ContentType.MediaType);
        }
    }
}
