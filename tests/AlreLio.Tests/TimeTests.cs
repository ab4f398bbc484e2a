/*
 * Each test drives the time and attendance and timecard pages with text commands against its own
 * fresh loopback server, signing a seed user in through SignInToTime. Pickers built without names
 * are reached through Pick, which reads a picker's number off the screen before picking. Reopen
 * leaves the page and enters it again, so a check reads what the server kept rather than what the
 * page still holds. Some tests dispose the server midway to check that each page alerts and stays
 * where it is. Timecard tests take a pay period from the list through JdoeTimecards and check the
 * detail and comments against it.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace AlreLio.Tests
{
    /// <summary>
    /// Time and attendance, the cost-center cascade, the IP lock, timecards and a timecard's
    /// summary, detail and comments, through the device with the seed users.
    /// </summary>
    public class TimeTests
    {
        /// <summary>
        /// The page that opens depends on the user: jdoe gets the time clock and asmith the
        /// Timecards list, as the tests below expect.
        /// </summary>
        static string SignInToTime(AppOnPhone app, string user)
        {
            app.Do("type EntryUser " + user);
            app.Do("type EntryPassword Welcome1");
            app.Do("tap Login");
            app.Do("tap \"Time and Labor Management\"");
            return app.Do("tap View/Manage Time");
        }

        /// <summary>Picks a choice in the picker (built in code, so without a name) that lists it.</summary>
        static string Pick(AppOnPhone app, string screen, string choice) =>
            app.Do($"pick {Regex.Match(screen, @"(\d+)\. picker: [^\n]*" + Regex.Escape(choice)).Groups[1].Value} {choice}");

        /// <summary>Back to the menu and in again: a new page shows the server's state.</summary>
        static string Reopen(AppOnPhone app)
        {
            // Leaving to the menu drops this page, so the page loaded next reads status and
            // selections from the server.
            app.Do("back");
            app.Do("tap \"Time and Labor Management\"");
            return app.Do("tap View/Manage Time");
        }

        [Fact]
        public void JdoeClocksInTakesABreakAndLunchAndClocksOut()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            string screen = SignInToTime(app, "jdoe");
            // The clock label ticks, so two reads more than a second apart must show different
            // times.
            string first = Regex.Match(app.Do("wait 1.1"), @"\d+:\d\d:\d\d [AP]M").Value;
            screen = app.Do("wait 1.1");
            Assert.NotEqual(first, Regex.Match(screen, @"\d+:\d\d:\d\d [AP]M").Value);
            Assert.Contains("label Current Status: Clocked Out\n", screen);
            // Since . does not match a newline, each .* stays within one line, so the three labels
            // and the three pickers must sit on consecutive lines in this order, with Site
            // unselected.
            Assert.Matches(@"label Project:\n.*label Region:\n.*label Site:\n.*picker: Select Project \| \[Payroll Upgrade\].*\n.*picker: Select Region \| \[North\] \| South\n.*picker: \[Select Site\] \| North Depot \| North Office\n", screen);

            screen = app.Do("tap \"Clock In\"");
            // A site is required, so with none picked the clock-in is refused with an alert.
            Assert.Contains("alert Alert: Unable to Clock In: / A selection must be made for Site [OK]", screen);
            app.Do("answer OK");
            // Pick matches a line such as "N. picker: ..." that lists the choice and uses N as the
            // picker's handle; Regex.Match takes the first such line, so the upper of two pickers
            // listing a choice is used.
            Pick(app, screen, "North Depot");
            screen = app.Do("tap \"Clock In\"");
            Assert.Contains("label Current Status: Clocked In\n", screen);
            // The punch label starts with today's date in invariant MM/dd/yyyy form, followed by
            // the time.
            Assert.Contains("label " + DateTime.Now.ToString("MM/dd/yyyy ", CultureInfo.InvariantCulture), screen);
            Assert.Contains("button Clock In (disabled)\n", screen);
            Assert.Contains("button Clock Out\n", screen);

            // On Break, Clock Out is disabled, and the site must be picked again before Clock In
            // ends the break.
            screen = app.Do("tap Break");
            Assert.Contains("label Current Status: On Break\n", screen);
            Assert.Contains("button Clock Out (disabled)\n", screen);
            Pick(app, screen, "North Depot");
            Assert.Contains("label Current Status: Clocked In\n", app.Do("tap \"Clock In\""));
            screen = app.Do("tap \"Clock Out\"");
            Assert.Contains("label Current Status: Clocked Out\n", screen);
            // Reopening shows that the clock-out reached the server and was not only shown on the
            // page.
            screen = Reopen(app);
            Assert.Contains("label Current Status: Clocked Out\n", screen);

            Pick(app, screen, "North Depot");
            app.Do("tap \"Clock In\"");
            // A lunch ended at once is shorter than the server's 30-minute policy, so Clock In is
            // refused and Reopen shows the lunch still open.
            screen = app.Do("tap Lunch");
            Assert.Contains("label Current Status: At Lunch\n", screen);
            Pick(app, screen, "North Depot");
            screen = app.Do("tap \"Clock In\"");
            Assert.Contains("alert Alert: Unable to Clock In: / Meal Break must be longer than 30 minutes per Shift Policy. [OK]", screen);
            app.Do("answer OK");
            Assert.Contains("label Current Status: At Lunch\n", Reopen(app));
        }

        [Fact]
        public void ABreakShowsTheDefaultCodesAndARefusedClockInLeavesItOpen()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // Pick returns the new screen, so the calls chain: region South, then South Depot from
            // the reloaded sites, before clocking in.
            Pick(app, Pick(app, SignInToTime(app, "jdoe"), "South"), "South Depot");
            app.Do("tap \"Clock In\"");
            string screen = app.Do("tap Break");
            // On break the pickers return to North with no site, not the South choices used at
            // clock-in.
            Assert.Contains("picker: Select Region | [North] | South\n", screen);
            Assert.Contains("picker: [Select Site] | North Depot | North Office\n", screen);

            // With no site picked, clocking back in from the break is refused.
            screen = app.Do("tap \"Clock In\"");

            Assert.Contains("alert Alert: Unable to Clock In: / A selection must be made for Site [OK]", screen);
            app.Do("answer OK");
            // The refused clock-in left the break open on the server, so picking a North site ends
            // it.
            screen = Reopen(app);
            Assert.Contains("label Current Status: On Break\n", screen);
            Pick(app, screen, "North Office");
            Assert.Contains("label Current Status: Clocked In\n", app.Do("tap \"Clock In\""));
        }

        [Fact]
        public void ARegionReloadsTheSitesUnderItAndTheClockInKeepsBoth()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            // Picking a region reloads the site picker with only that region's sites.
            string screen = Pick(app, SignInToTime(app, "jdoe"), "South");

            Assert.Contains("picker: [Select Site] | South Depot | South Office\n", screen);
            Pick(app, screen, "South Depot");
            app.Do("tap \"Clock In\"");
            // After reopening, the region and site come back as picked, and Select Site is no
            // longer the selection.
            screen = Reopen(app);
            Assert.Contains("label Current Status: Clocked In\n", screen);
            Assert.Contains("picker: Select Region | North | [South]\n", screen);
            Assert.Contains("picker: Select Site | [South Depot] | South Office\n", screen);
        }

        [Fact]
        public void BkimCannotPunchFromThisAddress()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            // bkim may not punch from the address this test runs at, so the page says so and
            // disables all four punch buttons.
            string screen = SignInToTime(app, "bkim");

            Assert.Contains("label Cannot Clock-In/Out from this IP Address\n", screen);
            foreach (string button in new[] { "Clock In", "Clock Out", "Break", "Lunch" })
                Assert.Contains($"button {button} (disabled)\n", screen);
        }

        [Fact]
        public void WithTheServerGoneTheTimeClockAlertsAndStaysOpen()
        {
            // The server stays out of a using block so that it can be disposed after the page has
            // loaded.
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            SignInToTime(app, "jdoe");
            server.Dispose();

            // A region pick reloads the sites from the server, which now fails with an alert.
            Assert.Contains("alert Error Loading Data: ", Pick(app, app.Screen(), "South"));
            // The sites from the first load are still listed, so North Depot can be picked before
            // Clock In is tried.
            Pick(app, app.Do("answer OK"), "North Depot");
            app.Do("answer OK");
            // Clock In fails with a general alert, and after OK the status stays Clocked Out.
            Assert.Contains("alert Alert: An error occurred while processing the request. [OK]", app.Do("tap \"Clock In\""));
            Assert.Contains("label Current Status: Clocked Out\n", app.Do("answer OK"));
            // A new page still opens, with a load error alert over it.
            string screen = Reopen(app);
            Assert.StartsWith("=== Time and Attendance ===", screen);
            Assert.Contains("alert Error Loading Page: ", screen);
        }

        [Fact]
        public void AClockOutOrBreakTheServerCannotTakeIsReported()
        {
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // The server goes away only after a successful clock-in, so the page shows Clocked In.
            Pick(app, SignInToTime(app, "jdoe"), "North Depot");
            app.Do("tap \"Clock In\"");
            server.Dispose();

            // The clock-out and break taps each fail with the same alert and leave the status at
            // Clocked In.
            foreach (string button in new[] { "\"Clock Out\"", "Break" })
            {
                Assert.Contains("alert Alert: An error occurred while processing the request. [OK]", app.Do("tap " + button));
                Assert.Contains("label Current Status: Clocked In\n", app.Do("answer OK"));
            }
        }

        /// <summary>
        /// Month/day/year with two-digit month and day in the invariant culture, the form the
        /// comments list shows.
        /// </summary>
        static string Day(DateTime date) => date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

        /// <summary>jdoe's Timecards by the Time Cards button: the row given, and its range.</summary>
        static string JdoeTimecards(AppOnPhone app, int row, out DateTime start, out DateTime end)
        {
            SignInToTime(app, "jdoe");
            // A row reads "start - end | ..."; the two \S+ groups take the dates, parsed as en-US
            // month/day/year whatever the machine's culture.
            var range = Regex.Match(app.Do("tap \"Time Cards\""), $@"row {row}: (\S+) - (\S+) \|[^\n]*");
            start = DateTime.Parse(range.Groups[1].Value, CultureInfo.GetCultureInfo("en-US"));
            end = DateTime.Parse(range.Groups[2].Value, CultureInfo.GetCultureInfo("en-US"));
            // The match stops before the newline, so callers can find the same row text again on
            // later screens.
            return range.Value;
        }

        [Fact]
        public void AsmithSeesHerTimecardsByYearAndPaySchedule()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            int year = DateTime.Today.Year;

            string screen = SignInToTime(app, "asmith");

            Assert.StartsWith("=== Timecards ===", screen);
            // asmith's time page opens straight on the Timecards list, with this year and last
            // year to choose from.
            Assert.Contains($"picker Year: Select Year | [{year}] | {year - 1}\n", screen);
            Assert.Contains("picker Pay Schedule: Select Pay Schedule | [Bi-Weekly]\n", screen);
            // The newest row of this year is kept so the test can check that it comes back after
            // the filters change.
            string newest = Regex.Match(screen, @"row 0: \d\d/\d\d/\d{4} - \d\d/\d\d/\d{4} \| Regular: \d+ \| OT: \d+\n").Value;
            Assert.NotEmpty(newest);
            // Last year's list holds a submitted period starting in July.
            screen = app.Do($"pick Year {year - 1}");
            Assert.Matches($@"row \d+: 07/\d\d/{year - 1} - \d\d/\d\d/{year - 1} \| Regular: \d+ \| OT: \d+ \| Submitted\n", screen);
            // Clearing the pay schedule, picking this year and then the schedule again shows this
            // year's rows, with none of last year's July periods.
            app.Do("pick \"Pay Schedule\" Select Pay Schedule");
            app.Do($"pick Year {year}");
            screen = app.Do("pick \"Pay Schedule\" Bi-Weekly");
            Assert.Contains(newest, screen);
            Assert.DoesNotMatch($@"07/\d\d/{year - 1}", screen);
        }

        [Fact]
        public void JdoeSubmitsATimecardAfterTheAcknowledgement()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // Row 0's text and regular hours are read from the list to check them on the timecard.
            string row = JdoeTimecards(app, 0, out _, out _);
            string regular = Regex.Match(row, @"Regular: (\d+)").Groups[1].Value;

            string screen = app.Do("row TimecardsListView 0");

            // The timecard opens on Summary, the first of three tabs.
            Assert.StartsWith("=== Timecard === tabs: [0 Summary] | 1 Detail | 2 Comments", screen);
            // The Pay Period label must show the row's range and the Regular Hours label the row's
            // count.
            Assert.Matches($@"label Pay Period\n.*label {Regex.Match(row, @"\S+ - \S+").Value}\n.*label Regular Hours\n.*label {regular}\n", screen);
            // Cancel on the acknowledgement submits nothing: back on the list, the row has no
            // Submitted status.
            Assert.Contains("alert Acknowledgement: I confirm that this timecard is accurate and complete. [Submit] [Cancel]", app.Do("tap Submit"));
            app.Do("answer Cancel");
            Assert.Contains(row + "\n", app.Do("back"));
            app.Do("row TimecardsListView 0");
            app.Do("tap Submit");
            // Submit on the acknowledgement sends it; afterwards the Submit button is gone and the
            // list row ends in Submitted.
            Assert.Contains("alert Alert: Successfully Submitted. [OK]", app.Do("answer Submit"));
            screen = app.Do("answer OK");
            Assert.DoesNotContain("button Submit", screen);
            Assert.Contains(row + " | Submitted\n", app.Do("back"));
        }

        [Fact]
        public void TheDetailTabListsThePeriodsClockDetails()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // Row 1's start and end bound the dates of the detail rows.
            JdoeTimecards(app, 1, out DateTime start, out DateTime end);
            app.Do("row TimecardsListView 1");

            string screen = app.Do("tab 1");

            // Each detail row holds date, start, end, kind and hours to two decimals; group 1
            // takes the date.
            var rows = Regex.Matches(screen, @"row \d+: (\S+) \d+:\d\d [AP]M \| \d+:\d\d [AP]M \| (Work|Break|Lunch) \| \d+\.\d\d h\n");
            Assert.NotEmpty(rows);
            // InRange is inclusive, so a row on the period's first or last day passes.
            Assert.All(rows, r => Assert.InRange(DateTime.Parse(r.Groups[1].Value, CultureInfo.GetCultureInfo("en-US")), start, end));
        }

        [Fact]
        public void WithTheServerGoneTheTimecardPagesAlertAndStayOpen()
        {
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // A comment is saved while the server is up, so the Comments tab has one to open after
            // the server is gone.
            JdoeTimecards(app, 1, out DateTime start, out _);
            app.Do("row TimecardsListView 1");
            app.Do("tab 2");
            app.Do("tap \"Add Comment\"");
            app.Do($"date CommentDatePicker {start:yyyy-MM-dd}");
            app.Do("type CommentEditor Late bus.");
            app.Do("tap Save");
            app.Do("answer OK");
            // From here every load the pages try fails.
            server.Dispose();

            // Each step moves between the timecard pages with the server gone; each must open its
            // page, and after every load error alert is answered, the same page must still be
            // showing.
            foreach (var (command, title) in new[]
            {
                ("tap \"Late bus.\"", "=== Comment ==="),
                ("back", "=== Timecard ==="),
                ("back", "=== Timecards ==="),
                ($"pick Year {start.Year - 1}", "=== Timecards ==="),
                ("row TimecardsListView 0", "=== Timecard ==="),
                ("back", "=== Timecards ==="),
                ("back", "=== Time and Attendance ==="),
                ("tap \"Time Cards\"", "=== Timecards ==="),
            })
            {
                string screen = app.Do(command);
                Assert.StartsWith(title, screen);
                // A page may raise more than one load error, so alerts are answered until none is
                // left.
                while (screen.Contains("alert Error Loading Page: "))
                    screen = app.Do("answer OK");
                Assert.StartsWith(title, screen);
            }
        }

        [Fact]
        public void ACommentIsAddedOpenedWithItsOwnDateChangedAndDeleted()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            JdoeTimecards(app, 1, out DateTime start, out _);
            app.Do("row TimecardsListView 1");
            app.Do("tab 2");
            // The comment's day is three days after the start of row 1's period.
            DateTime day = start.AddDays(3);

            app.Do("tap \"Add Comment\"");
            app.Do($"date CommentDatePicker {day:yyyy-MM-dd}");
            app.Do("type CommentEditor Covered the late shift.");
            // The saved comment is listed as date and text, with the date in the invariant
            // MM/dd/yyyy form.
            Assert.Contains("alert Alert: Record Saved Successfully. [OK]", app.Do("tap Save"));
            Assert.Contains($"{Day(day)} | Covered the late shift.\n", app.Do("answer OK"));

            // Opening the comment shows its own date and text, not the defaults of a new one.
            string screen = app.Do("tap \"Covered the late shift.\"");
            Assert.Contains($"date {day:yyyy-MM-dd}\n", screen);
            Assert.Contains("editor: Covered the late shift.\n", screen);
            // Saving an edited text keeps the date and replaces the text in the list.
            app.Do("type CommentEditor Covered the early shift.");
            app.Do("tap Save");
            Assert.Contains($"{Day(day)} | Covered the early shift.\n", app.Do("answer OK"));

            app.Do("tap \"Covered the early shift.\"");
            // Delete returns to the list with neither text left.
            Assert.DoesNotContain("Covered the", app.Do("tap Delete"));
        }
    }
}
