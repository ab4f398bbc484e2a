using System;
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
            string first = Regex.Match(app.Do("wait 1.1"), @"\d+:\d\d:\d\d [AP]M").Value;
            screen = app.Do("wait 1.1");
            Assert.NotEqual(first, Regex.Match(screen, @"\d+:\d\d:\d\d [AP]M").Value);
            Assert.Contains("label Current Status: Clocked Out\n", screen);
            Assert.Matches(@"label Project:\n.*label Region:\n.*label Site:\n.*picker: Select Project \| \[Payroll Upgrade\].*\n.*picker: Select Region \| \[North\] \| South\n.*picker: \[Select Site\] \| North Depot \| North Office\n", screen);

            screen = app.Do("tap \"Clock In\"");
            Assert.Contains("alert Alert: Unable to Clock In: / A selection must be made for Site [OK]", screen);
            app.Do("answer OK");
            Pick(app, screen, "North Depot");
            screen = app.Do("tap \"Clock In\"");
            Assert.Contains("label Current Status: Clocked In\n", screen);
            Assert.Contains("label " + DateTime.Now.ToString("MM/dd/yyyy "), screen);
            Assert.Contains("button Clock In (disabled)\n", screen);
            Assert.Contains("button Clock Out\n", screen);

            screen = app.Do("tap Break");
            Assert.Contains("label Current Status: On Break\n", screen);
            Assert.Contains("button Clock Out (disabled)\n", screen);
            Pick(app, screen, "North Depot");
            Assert.Contains("label Current Status: Clocked In\n", app.Do("tap \"Clock In\""));
            screen = app.Do("tap \"Clock Out\"");
            Assert.Contains("label Current Status: Clocked Out\n", screen);
            screen = Reopen(app);
            Assert.Contains("label Current Status: Clocked Out\n", screen);

            Pick(app, screen, "North Depot");
            app.Do("tap \"Clock In\"");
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
            Pick(app, Pick(app, SignInToTime(app, "jdoe"), "South"), "South Depot");
            app.Do("tap \"Clock In\"");
            string screen = app.Do("tap Break");
            Assert.Contains("picker: Select Region | [North] | South\n", screen);
            Assert.Contains("picker: [Select Site] | North Depot | North Office\n", screen);

            screen = app.Do("tap \"Clock In\"");

            Assert.Contains("alert Alert: Unable to Clock In: / A selection must be made for Site [OK]", screen);
            app.Do("answer OK");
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
            string screen = SignInToTime(app, "jdoe");

            screen = Pick(app, screen, "South");

            Assert.Contains("picker: [Select Site] | South Depot | South Office\n", screen);
            Pick(app, screen, "South Depot");
            app.Do("tap \"Clock In\"");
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

            string screen = SignInToTime(app, "bkim");

            Assert.Contains("label Cannot Clock-In/Out from this IP Address\n", screen);
            foreach (string button in new[] { "Clock In", "Clock Out", "Break", "Lunch" })
                Assert.Contains($"button {button} (disabled)\n", screen);
        }
    }
}
