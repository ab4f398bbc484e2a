/*
 * Each test drives the app with text commands against its own fresh loopback server; every command
 * returns the rendered screen, which the asserts then search. The tests cover jdoe's Time Off
 * summary, reading a request, and adding, editing, deleting and submitting new ones. Every test
 * first signs in and opens the summary through OpenTimeOff, and most then fill the request page
 * through AddDates. The expected values come from the seed and from today's date. Dates go into
 * pickers as yyyy-MM-dd and are compared on screen in the short date form the rows show.
 */
using System;
using Xunit;

namespace AlreLio.Tests
{
    /// <summary>
    /// Time off as jdoe sees it from the seed: the summary by year, a request read-only, and new
    /// requests added, edited, deleted and submitted. The server's blackout dates are 12 and 19 days
    /// from today; jdoe has a pending request 30 days ahead and 24 units of Personal this year.
    /// </summary>
    public class TimeOffTests
    {
        /// <summary>
        /// Read once when the class is first used, and every expected date below is an offset from
        /// this one value.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Gives the zero-padded year-month-day form the date commands take, which is not the short
        /// date form the list rows display.
        /// </summary>
        static string Day(DateTime date) => date.ToString("yyyy-MM-dd");

        /// <summary>Signs jdoe in and opens View/Request Time Off from the menu.</summary>
        static string OpenTimeOff(AppOnPhone app)
        {
            // The steps follow the screens in order (login fields, then the menu entry, then the
            // page), and only the last screen is returned to the caller.
            app.Do("type EntryUser jdoe");
            app.Do("type EntryPassword Welcome1");
            app.Do("tap Login");
            app.Do("tap \"Time and Labor Management\"");
            return app.Do("tap \"View/Request Time Off\"");
        }

        /// <summary>Opens Request Time Off and adds the days from start to end of the type.</summary>
        static string AddDates(AppOnPhone app, DateTime start, DateTime end, string type)
        {
            // Start is set before end because the end picker follows a later start, as the
            // blackout test shows; setting them the other way round could let the start move the
            // end.
            app.Do("tap \"Request Time Off\"");
            app.Do($"date StartDatePicker {Day(start)}");
            app.Do($"date EndDatePicker {Day(end)}");
            app.Do($"pick RequestOffTypePicker {type}");
            // Returns the request page after the days are added, so callers can read its rows and
            // any blackout alert.
            return app.Do("tap \"Add Dates\"");
        }

        [Fact]
        public void TheSummaryShowsThisYearsBalancesAndRequestsAndAnotherYearsWhenPicked()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            int lastYear = Today.Year - 1;
            // Last year's seeded Sick request as a list row reads date, type, units and status,
            // with the date in the short form the list uses.
            string lastYearsSick = $"{new DateTime(lastYear, 3, 2).ToShortDateString()} | Sick | 8 | Approved";

            string screen = OpenTimeOff(app);

            Assert.StartsWith("=== Time Off ===", screen);
            // The year picker preselects the current year, shown in brackets, so the first screen
            // holds only this year's data.
            Assert.Contains($"picker Year: Select Year | [{Today.Year}] |", screen);
            Assert.Contains("Personal | Carried Forward: 0 | Accrued: 16 | Granted: 8 | Taken: 0 | Planned: 0 | Remaining: 24", screen);
            // Requests are filtered by the picked year, so last year's row stays hidden until that
            // year is picked.
            Assert.DoesNotContain(lastYearsSick, screen);

            screen = app.Do($"pick YearPicker {lastYear}");

            Assert.Contains("Sick | Carried Forward: 0 | Accrued: 48 |", screen);
            // Balances are filtered by year as well: jdoe has no Personal balance last year.
            Assert.DoesNotContain("Personal |", screen);
            Assert.Contains("row 0: " + lastYearsSick, screen);
        }

        [Fact]
        public void ATappedRequestOpensReadOnlyWithItsDateTypeUnitsAndComment()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            int lastYear = Today.Year - 1;
            OpenTimeOff(app);
            // Picking last year puts the seeded Sick request at row 0 of the list, which is the
            // row opened next.
            app.Do($"pick YearPicker {lastYear}");

            string screen = app.Do("row RequestsListView 0");

            Assert.StartsWith("=== Time Off Request ===", screen);
            // The type picker shows Sick selected and the other types disabled, so an existing
            // request cannot be changed from here.
            Assert.Contains("| [Sick] | Personal (disabled)", screen);
            Assert.Contains($"date {lastYear}-03-02 (disabled)", screen);
            Assert.Contains("label Units: 8\n", screen);
            Assert.Contains("editor: Doctor (disabled)", screen);
            Assert.DoesNotContain("Add Dates", screen);
        }

        [Fact]
        public void AddDatesListsAPendingRowPerDayAndLeavesOutBlackoutDates()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            OpenTimeOff(app);
            app.Do("tap \"Request Time Off\"");

            // The end follows a later start, and can't be moved before it.
            Assert.Contains($"date {Day(Today.AddDays(13))}\n", app.Do($"date StartDatePicker {Day(Today.AddDays(13))}").Split("label End Date")[1]);
            // Splitting on the End Date label keeps only the text after it, so this reads the end
            // picker and not the start picker; an end set two days before the start stays at the
            // start.
            Assert.Contains($"date {Day(Today.AddDays(13))}\n", app.Do($"date EndDatePicker {Day(Today.AddDays(11))}").Split("label End Date")[1]);

            // Moving the start back to day 11 keeps the end at day 13, giving days 11, 12 and 13;
            // day 12 is a blackout date, so two rows remain and the alert names the skipped day.
            app.Do($"date StartDatePicker {Day(Today.AddDays(11))}");
            string screen = app.Do("tap \"Add Dates\"");

            Assert.Contains("list, 2 rows", screen);
            Assert.Contains($"row 0: {Today.AddDays(11).ToShortDateString()} | Vacation | 8\n", screen);
            Assert.Contains($"row 1: {Today.AddDays(13).ToShortDateString()} | Vacation | 8\n", screen);
            Assert.Contains($"alert Alert: Selected date is a blackout date: / {Today.AddDays(12).ToShortDateString()} [OK]", screen);
            Assert.Contains("button Submit Request", screen);
        }

        [Fact]
        public void EditChangesAPendingRowDeleteRemovesItAndSubmitWithNoneLeftCloses()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            OpenTimeOff(app);
            // A one-day Vacation request two days ahead gives exactly one pending row to edit.
            AddDates(app, Today.AddDays(2), Today.AddDays(2), "Vacation");
            // Tapping a pending row asks what to do with it, and the following answer chooses Edit
            // or Delete.
            app.Do("row RequestsListView 0");

            string screen = app.Do("answer Edit");
            Assert.StartsWith("=== Edit Request ===", screen);
            Assert.Contains($"date {Day(Today.AddDays(2))}", screen);
            Assert.Contains("| [Vacation] |", screen);

            // A non-numeric Units value is refused at Save with an alert, and after OK the editor
            // is still open for the corrected value.
            app.Do("type UnitsEntry four");
            Assert.Contains("alert Alert: Units must be a number. [OK]", app.Do("tap Save"));
            app.Do("answer OK");
            app.Do("type UnitsEntry 4");
            app.Do("type CommentEditor Half day");
            app.Do("pick RequestOffTypePicker Sick");
            app.Do($"date RequestDatePicker {Day(Today.AddDays(3))}");
            // Saving returns to the request page with the row replaced by the new date, type,
            // units and comment.
            screen = app.Do("tap Save");

            Assert.StartsWith("=== Time Off Request ===", screen);
            Assert.Contains($"row 0: {Today.AddDays(3).ToShortDateString()} | Sick | 4 | Half day\n", screen);

            app.Do("row RequestsListView 0");
            // Delete removes the only row, leaving the list empty for the submit check.
            Assert.Contains("list, 0 rows", app.Do("answer Delete"));

            // Submitting with no rows alerts, and OK then closes the page back to the summary.
            Assert.Contains("alert Alert: There are no requests to submit. [OK]", app.Do("tap \"Submit Request\""));
            Assert.StartsWith("=== Time Off ===", app.Do("answer OK"));
        }

        [Fact]
        public void SubmitShowsTheServersMessageClosesAndTheSummaryShowsTheNewRequestsAndBalance()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // Two days of this year, clear of the seed's requests and the blackout dates.
            DateTime start = Today.AddDays(3).Year == Today.Year ? Today.AddDays(2) : Today.AddDays(-3);
            OpenTimeOff(app);
            // When today plus three days is still this year the days are two and three ahead; near
            // year end they are three and two days back, so both days stay in this year's balance.
            AddDates(app, start, start.AddDays(1), "Personal");

            // The count in the alert comes from the server's reply and covers both added days.
            Assert.Contains("alert Alert: 2 time-off request(s) submitted. [OK]", app.Do("tap \"Submit Request\""));
            string screen = app.Do("answer OK");

            Assert.StartsWith("=== Time Off ===", screen);
            Assert.Contains($"{start.ToShortDateString()} | Personal | 8 | Pending\n", screen);
            Assert.Contains($"{start.AddDays(1).ToShortDateString()} | Personal | 8 | Pending\n", screen);
            // Two 8-unit days raise Planned from 0 to 16 and lower Remaining from 24 to 8.
            Assert.Contains("Personal | Carried Forward: 0 | Accrued: 16 | Granted: 8 | Taken: 0 | Planned: 16 | Remaining: 8", screen);
        }

        [Fact]
        public void RefusalsOfTheServerShowItsMessageAndKeepTheRows()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // Thirty days ahead is the seed's pending request for jdoe, so the server refuses a
            // second request on that date.
            DateTime requested = Today.AddDays(30);
            OpenTimeOff(app);

            AddDates(app, requested, requested, "Vacation");
            string screen = app.Do("tap \"Submit Request\"");
            // The server's message writes the date as MM/dd/yyyy, unlike the short date form of
            // the rows.
            Assert.Contains($"alert Alert: Time off is already requested for {requested:MM/dd/yyyy}. [OK]", screen);
            screen = app.Do("answer OK");
            // After OK the request page stays open and the refused row is kept for another try.
            Assert.StartsWith("=== Time Off Request ===", screen);
            Assert.Contains($"row 0: {requested.ToShortDateString()} | Vacation | 8\n", screen);

            // Eight days of Personal are more than this year's 24 units and next year's 16, however
            // they fall.
            app.Do("row RequestsListView 0");
            // The refused row is deleted first so that only the eight Personal days are submitted.
            app.Do("answer Delete");
            app.Do($"date StartDatePicker {Day(Today.AddDays(1))}");
            // Days 1 to 8 miss the blackout days 12 and 19, so all eight become rows of 8 units,
            // which is 64 units in all.
            app.Do($"date EndDatePicker {Day(Today.AddDays(8))}");
            app.Do("pick RequestOffTypePicker Personal");
            app.Do("tap \"Add Dates\"");
            Assert.Contains("alert Alert: Not enough Personal balance in ", app.Do("tap \"Submit Request\""));
            screen = app.Do("answer OK");
            Assert.StartsWith("=== Time Off Request ===", screen);
            // All eight rows are kept after the refusal.
            Assert.Contains("list, 8 rows", screen);
        }

        [Fact]
        public void WithTheTypesUnloadedARequestStillOpensAndAddDatesStillAddsTheDays()
        {
            // The server is left out of a using block because it is disposed mid-test to cut the
            // app off from it.
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            OpenTimeOff(app);
            // From here every call the app makes to the server fails.
            server.Dispose();

            // Opening a seeded request needs the types from the server; without them the page
            // still opens, with an error alert over it.
            string screen = app.Do("row RequestsListView 0");
            Assert.StartsWith("=== Time Off Request ===", screen);
            Assert.Contains("alert Error Loading Page: ", screen);
            app.Do("answer OK");
            // Going back to the summary and into Request Time Off raises that page's load error,
            // which the following answer dismisses.
            app.Do("back");
            app.Do("tap \"Request Time Off\"");
            app.Do("answer OK");

            // Adding dates first tries to load blackout dates and alerts when that fails; after OK
            // the day is still added, and with the pickers left at today, row 0 is today.
            screen = app.Do("tap \"Add Dates\"");
            Assert.Contains("alert Error Loading Blckout Dates: ", screen);
            Assert.Contains($"row 0: {Today.ToShortDateString()} |", app.Do("answer OK"));
        }
    }
}
