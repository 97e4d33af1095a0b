/*
 * Replays the calendar's postbacks against the example site: each test fetches a page, posts its
 * hidden fields back through ExampleSite.PostBack with the scheduler as event target and a command
 * such as a navigation step or an appointment action, then checks the page that comes back. Post
 * chains these, so one response becomes the form source of the next request and carries the page
 * state forward. Input reads a named input's value to check what the form holds. The edit test
 * changes and deletes appointments in the backing store, so later requests see those changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The calendar's postback jobs, through the running example site.</summary>
    [Collection("Example site")]
    public class PostbackTests
    {
        /// <summary>
        /// The scheduler's postback name, which the page expects as the event target for its
        /// commands.
        /// </summary>
        private const string Scheduler = "Calendar1$ctl00";
        private readonly ExampleSite site;

        public PostbackTests(ExampleSite site)
        {
            this.site = site;
        }

        private static KeyValuePair<string, string> Field(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private string Post(string path, string page, string target, string argument, params KeyValuePair<string, string>[] fields)
        {
            HttpResponseMessage response = site.PostBack(path, page, target, argument, fields);
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Input(string page, string name)
        {
            // Takes the first input with exactly that name and returns its value, or an empty
            // string when there is none.
            string input = Regex.Match(page, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>").Value;
            return Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void NavigationKeepsTheDateAcrossPostbacks()
        {
            // The Calendar1$ctl01 field carries the selected date, so the month view opens on the
            // posted date instead of today.
            string page = Post("", site.Get(""), Scheduler, "Nav:SwitchToMonthView", Field("Calendar1$ctl01", "12/14/2026"));
            Assert.Equal("December 2026", ExampleSite.Header(page));
            Assert.Contains("9:00 AM 10:00 AM Project kickoff", page);

            // The page from the last response is posted back, so the next period is counted from
            // the month now shown.
            page = Post("", page, Scheduler, "Nav:NavigateToNextPeriod");
            Assert.Equal("January 2027", ExampleSite.Header(page));
            Assert.Contains("10:00 AM 11:00 AM New year planning", page);
            Assert.DoesNotContain("Project kickoff", page);

            page = Post("", page, Scheduler, "Nav:SwitchToWeekView");
            Assert.Equal("1/11/2027 - 1/15/2027", ExampleSite.Header(page));
            page = Post("", page, Scheduler, "Nav:SwitchToDayView");
            Assert.Equal("Thursday, January 14, 2027", ExampleSite.Header(page));
            page = Post("", page, Scheduler, "Nav:NavigateToPreviousPeriod");
            // In the day view the previous period is one day earlier, and the date field follows
            // the view.
            Assert.Equal("Wednesday, January 13, 2027", ExampleSite.Header(page));
            Assert.Equal("1/13/2027", Input(page, "Calendar1$ctl01"));
        }

        [Fact]
        public void TimeZoneCorrectionShiftsTheSwitchToTheDayView()
        {
            const string path = "?options=timezonecorrection=24";
            // A correction of 24 moves the day view one day later than the posted date.
            string page = Post(path, site.Get(path), Scheduler, "Nav:SwitchToDayView", Field("Calendar1$ctl01", "12/14/2026"));

            Assert.Equal("Tuesday, December 15, 2026", ExampleSite.Header(page));
        }

        [Fact]
        public void ExportAnswersACsvOfTheAppointmentsShown()
        {
            const string path = "?CalendarDate=2026-12-14&mailbox=asmith&set.CSVSeparator=;";
            HttpResponseMessage response = site.PostBack(path, site.Get(path), "Calendar1$ExportButton", "");
            // The export answer is UTF-16 text, read here with Encoding.Unicode.
            string csv = Encoding.Unicode.GetString(response.Content.ReadAsByteArrayAsync().Result);

            Assert.Equal("Export.csv", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
            // Lines are split on CRLF or LF with empty ones dropped, so four lines mean the header
            // plus the three appointments shown, separated by the configured ';'.
            string[] lines = csv.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Calendar;Start Date;End Date;Title;Location;Organizer;Attendees;Body", lines[0]);
            Assert.Contains("asmith;12/14/2026 2:00:00 PM;12/14/2026 3:30:00 PM;Budget review;Room 202;Anna Smith;\"John Doe\";Review the budget and bring the numbers.", lines);
            Assert.Equal(4, lines.Length);

            const string freeBusy = "?CalendarDate=2026-12-14&mailbox=asmith&template=";
            csv = Encoding.Unicode.GetString(site.PostBack(freeBusy, site.Get(freeBusy), "Calendar1$ExportButton", "").Content.ReadAsByteArrayAsync().Result);
            // On the free/busy path the export uses commas and leaves location, organizer,
            // attendees and body empty.
            Assert.Contains("asmith,12/14/2026 2:00:00 PM,12/14/2026 3:30:00 PM,Budget review,,,,", csv);
        }

        [Fact]
        public void ClickPostsBackWithoutTooltipPopup()
        {
            const string path = "?CalendarDate=2026-12-14&mailbox=jdoe&options=tooltip=0&AEtrace=1";
            // With the tooltip off a click posts back, and the trace shows the server's click
            // handler ran.
            string page = Post(path, site.Get(path), Scheduler, "Click:jdoe-kickoff");

            Assert.Contains("Called AppointmentClicked", page);
        }

        [Fact]
        public void EditSaveCancelAndDeleteReachExchange()
        {
            const string path = "?CalendarDate=2026-12-10&mailbox=jdoe&options=tooltip=0";
            string page = Post(path, site.Get(path), Scheduler, "Edit:jdoe-review");
            Assert.Equal("Design review", Input(page, Scheduler + "$Form$Subject"));
            Assert.Equal("Room 12", Input(page, Scheduler + "$Form$Location"));
            Assert.Equal("John Doe", Input(page, Scheduler + "$Form$Organizer"));
            Assert.Equal("Ben White", Input(page, Scheduler + "$Form$Attendees"));

            // Cancel and both saves below are posted from the same edit page, so each starts from
            // the unchanged form; a canceled typed subject must not be stored.
            string canceled = Post(path, page, Scheduler, "Cancel:jdoe-review", Field(Scheduler + "$Form$Subject", "Typed, then canceled"));
            Assert.Contains("10:00 AM 11:00 AM Design review", canceled);
            Assert.DoesNotContain("Typed, then canceled", canceled);

            // An end before the start is refused, and the error comes back in the page.
            string refused = Post(path, page, Scheduler, "Save:jdoe-review", Field(Scheduler + "$Form$StartInput", "2026-12-10 11:00"), Field(Scheduler + "$Form$EndInput", "2026-12-10 10:30"));
            Assert.Contains("Error Do Update Appointment in Exchange: EndDate is earlier than StartDate", refused);

            // The move is checked with a fresh request for the new date, since this postback's
            // answer is not read.
            Post(path, page, Scheduler, "Save:jdoe-review", Field(Scheduler + "$Form$Subject", "Design review moved"), Field(Scheduler + "$Form$Location", "Room 303"),
                Field(Scheduler + "$Form$StartInput", "2027-07-08 14:00"), Field(Scheduler + "$Form$EndInput", "2027-07-08 15:00"));
            string moved = site.Get("?CalendarDate=2027-07-08&mailbox=jdoe&options=tooltip=0");
            Assert.Contains("2:00 PM 3:00 PM Design review moved", moved);
            Assert.Contains("title=\"Design review moved\nRoom 303", moved);

            // The deleted appointment must be gone from the postback answer and from a fresh
            // request.
            page = Post(path, site.Get(path), Scheduler, "Delete:jdoe-talk");
            Assert.DoesNotContain("Lunch talk", page);
            Assert.DoesNotContain("Lunch talk", site.Get(path));
        }

        [Fact]
        public void ConnectedFilterChangesWhatIsShown()
        {
            // {filter} in a setting is replaced by the filter value from the query, here narrowing
            // the categories shown.
            Assert.DoesNotContain("Budget review", site.Get("?CalendarDate=2026-12-14&set.CategoryFilter={filter}&filter=Sales"));
            Assert.Contains("11:00 AM 12:00 PM Sales meeting", site.Get("?CalendarDate=2026-12-14&set.CategoryFilter={filter}&filter=Sales"));
            Assert.Contains("3:00 PM 4:00 PM Company meeting", site.Get("?CalendarDate=2026-12-16&mailbox=&set.PublicFolders={filter}&filter=Company/Events"));
            Assert.Equal("Tuesday, December 1, 2026", ExampleSite.Header(site.Get("?filter=2026-12-16")));

            // The filter value also fills {filter} in the title option and, on its own, selects
            // the mailbox whose appointments are shown.
            string page = site.Get("?CalendarDate=2026-12-14&filter=asmith&options=title=Calendar of {filter}");
            Assert.Contains("<h2 class=\"ms-webpart-titleText\">Calendar of asmith</h2>", page);
            Assert.Contains("2:00 PM 3:30 PM Budget review", page);
            Assert.DoesNotContain("Project kickoff", page);
        }

        [Fact]
        public void EditModeShowsTheEditorPart()
        {
            // Edit mode adds the editor part, which shows the web part's name and version.
            string page = site.Get("?edit=1");

            Assert.Contains("AE Exchange Calendar Enterprise Web Part", page);
            Assert.Contains("Version 2.0.69", page);
        }
    }
}
