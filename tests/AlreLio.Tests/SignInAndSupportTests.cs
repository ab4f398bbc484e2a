using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Timers;
using AlreLio.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xamarin.Forms;
using Xunit;

namespace AlreLio.Tests
{
    /// <summary>
    /// Sign-in, auto sign-in, the home menu, the support page, the log and the session timeout.
    /// </summary>
    public class SignInAndSupportTests
    {
        /// <summary>
        /// Types both fields and returns the screen after Login; the password defaults to the
        /// seeded one.
        /// </summary>
        static string SignIn(AppOnPhone app, string user, string password = "Welcome1")
        {
            app.Do($"type EntryUser {user}");
            app.Do($"type EntryPassword {password}");
            return app.Do("tap Login");
        }

        /// <summary>
        /// The code takes effect on the enter command, not on typing alone.
        /// </summary>
        static string Enter(AppOnPhone app, string supportCode)
        {
            app.Do($"type SupportCodeEntry {supportCode}");
            return app.Do("enter SupportCodeEntry");
        }

        /// <summary>
        /// Reads InactivityHandler's private static inactivityTimer field by reflection, as the
        /// class does not expose it.
        /// </summary>
        static Timer InactivityTimer() =>
            (Timer)typeof(InactivityHandler).GetField("inactivityTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static Configuration LoadedConfiguration() => DependencyService.Get<IConfigurationService>().GetConfiguration();

        [Fact]
        public void SigningInAsJdoeOpensMyHomepage()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            Assert.StartsWith("=== My Homepage ===", SignIn(app, "jdoe"));
        }

        [Fact]
        public void LoginRefusesMissingFieldsAWrongPasswordAndAStoppedServer()
        {
            // The server is disposed by hand partway through, so sign-in can also be tried with no
            // server.
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            // Empty fields are caught on the page before any request is sent, the user ID first.
            Assert.Contains("label A User ID is required.\n", app.Do("tap Login"));
            app.Do("type EntryUser jdoe");
            Assert.Contains("label A password is required.\n", app.Do("tap Login"));

            string screen = SignIn(app, "jdoe", "wrong");
            Assert.StartsWith("=== Login ===", screen);
            Assert.Contains("label The user name or password is incorrect.\n", screen);
            // The error label's text is a single span coloured red.
            var error = ((NavigationPage)Application.Current.MainPage).CurrentPage.FindByName<Label>("LabelError");
            Assert.Equal(Color.Red, error.FormattedText.Spans.Single().ForegroundColor);

            // With nothing listening at the address, sign-in reports no internet connection.
            server.Dispose();
            screen = SignIn(app, "jdoe");
            Assert.StartsWith("=== Login ===", screen);
            Assert.Contains("label The device isn't currently connected to the internet.\n", screen);

            // A proxy's error page in place of the token answer.
            var proxy = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            // The proxy answers POST token with an HTML page and status 502, where a token answer
            // is expected.
            proxy.MapPost("token", () => Results.Content("<html><body>Bad Gateway</body></html>", "text/html", null, 502));
            proxy.StartAsync().Wait();
            DependencyService.Get<IAppSettings>().BaseApiUrl = proxy.Urls.First() + "/";
            screen = SignIn(app, "jdoe");
            proxy.StopAsync().Wait();
            Assert.StartsWith("=== Login ===", screen);
            // The unexpected body leaves the app on the Login page with its button, and the screen
            // holds no "has stopped" text.
            Assert.DoesNotContain("has stopped", screen);
            Assert.Contains("button Login\n", screen);
        }

        [Fact]
        public void TheStoredCredentialsSignInOnTheNextStart()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            SignIn(app, "jdoe");

            // A restart keeps the data folder, so the credentials stored at sign-in sign in again
            // without typing.
            app.Restart();

            Assert.StartsWith("=== My Homepage ===", app.Screen());
        }

        [Fact]
        public void JdoesMenuHoldsEveryItemAndEachOpensItsPage()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            string screen = SignIn(app, "jdoe");
            Assert.Contains("button Benefit Management\n", screen);
            // Menu headers start collapsed, so no item rows show.
            Assert.DoesNotContain("row 0", screen);

            screen = app.Do("tap \"Time and Labor Management\"");
            Assert.Contains("row 0: View/Manage Time\n       row 1: View/Request Time Off\n", screen);
            // Tapping an open header again collapses it.
            Assert.DoesNotContain("View/Manage Time", app.Do("tap \"Time and Labor Management\""));

            foreach (var (header, item, title) in new[]
            {
                ("Time and Labor Management", "View/Manage Time", "Time and Attendance"),
                ("Time and Labor Management", "View/Request Time Off", "Time Off"),
                ("Benefit Management", "Benefit Statements", "Benefit Statements"),
                ("Employee Self Service", "Paycheck Stubs", "Paycheck Stubs"),
                ("Employee Self Service", "Employee Directory", "Employee Directory"),
                ("Employee Self Service", "My Profile", "My Profile"),
            })
            {
                app.Do($"tap \"{header}\"");
                Assert.StartsWith($"=== {title} ===", app.Do($"tap \"{item}\""));
                screen = app.Do("back");
                Assert.StartsWith("=== My Homepage ===", screen);
                // Coming back leaves the menu collapsed again.
                Assert.DoesNotContain("row 0", screen);
            }

            Assert.StartsWith("=== Information ===", app.Do("tap Support"));
        }

        [Fact]
        public void AsmithsMenuHoldsHerItemsOnlyAndManageTimeOpensTimecards()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // asmith's menu has no Benefit Management, and both of her headers can be open at
            // once.
            Assert.DoesNotContain("Benefit Management", SignIn(app, "asmith"));

            app.Do("tap \"Time and Labor Management\"");
            string screen = app.Do("tap \"Employee Self Service\"");
            Assert.Contains("row 0: View/Manage Time\n       row 1: View/Request Time Off\n", screen);
            Assert.Contains("list, 2 rows\n       row 0: Employee Directory\n       row 1: My Profile\n", screen);

            // For her, View/Manage Time opens Timecards rather than the Time and Attendance page
            // that jdoe gets.
            Assert.StartsWith("=== Timecards ===", app.Do("tap \"View/Manage Time\""));
        }

        [Fact]
        public void BkimsTotalStatementAloneOffersBenefitStatements()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            SignIn(app, "bkim");

            app.Do("tap \"Benefit Management\"");

            Assert.StartsWith("=== Benefit Statements ===", app.Do("tap \"Benefit Statements\""));
        }

        [Fact]
        public void TheSupportPageShowsTheDeviceAndChoosesTheBackend()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // This server is started and stopped at once to get a loopback address where nothing
            // listens.
            var stopped = new ApiServerOnLoopback();
            stopped.Dispose();
            // The second backend of the list is this test's server.
            LoadedConfiguration().ApiConfiguration[1].Url = server.Url;

            string screen = app.Do("tap Support");
            // The device ID is kept to compare after the restart below; the \S+ capture takes the
            // label's text.
            string deviceId = Regex.Match(screen, @"label Device ID\n\s+\d+\. label (\S+)\n").Groups[1].Value;
            Assert.Matches(@"label App Version\n\s+\d+\. label 1\.0\n", screen);
            // The backend list stays hidden until the support code is entered.
            Assert.DoesNotContain("row 0", screen);

            // Code 11117 shows the backend list with the second entry selected, its URL matching
            // the address AppOnPhone stored, and shown in a disabled entry.
            screen = Enter(app, "11117");
            Assert.Contains("row 0: Local\n       row 1: Second | (selected)\n       row 2: Custom\n", screen);
            Assert.Contains($"entry: {server.Url} (disabled)\n", screen);
            // Choosing Custom makes the entry editable; typing the dead address and going back
            // makes sign-in fail with the no-connection message.
            screen = app.Do("row BackendListView 2");
            Assert.Contains($"row 2: Custom | (selected)\n   9. entry: {server.Url}\n", screen);
            app.Do($"type BackendUrlEntry {stopped.Url}");
            app.Do("back");
            Assert.Contains("The device isn't currently connected to the internet.", SignIn(app, "jdoe"));

            app.Do("tap Support");
            Enter(app, "11117");
            // Choosing Second again points the app back at the live server, and since the fields
            // still hold jdoe's user and password, tapping Login alone signs in.
            app.Do("row BackendListView 1");
            app.Do("back");
            Assert.StartsWith("=== My Homepage ===", app.Do("tap Login"));

            app.Do("tap Support");
            Enter(app, "11117");
            // Local shows its fixed address in a disabled entry.
            screen = app.Do("row BackendListView 0");
            Assert.Contains("row 0: Local | (selected)\n", screen);
            Assert.Contains("entry: http://localhost:5080/ (disabled)\n", screen);

            // The device ID read after a restart must equal the one kept before.
            app.Restart();
            Assert.Contains($"label {deviceId}\n", app.Do("tap Support"));
        }

        [Fact]
        public void SupportCode11121UploadsTheLogUnderACaseNumber()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            // Log uploads go to the test server, whose log folder receives the archive.
            LoadedConfiguration().LogUploadBaseUrl = server.Url;
            app.Do("tap Support");

            string screen = Enter(app, "11121");
            // The upload finishes later, so the loop waits up to 20 half-second steps, ten seconds
            // in all, for the case number to show.
            for (int i = 0; i < 20 && !screen.Contains("Case Number"); i++)
                screen = app.Do("wait 0.5");

            string caseNumber = Regex.Match(screen, @"label Case Number\n\s+\d+\. label (\S+)\n").Groups[1].Value;
            Assert.NotEmpty(caseNumber);
            // The uploaded file holds a line with the case number and the device ID.
            Assert.Contains(Directory.GetFiles(server.LogFolder), archive => File.ReadAllText(archive).Contains($"LH:PDI {caseNumber} DeviceId: "));
        }

        [Fact]
        public void FillingTheLogArchivesItAndKeepsTwoArchivesWhileOtherCodesOnlyClear()
        {
            // No server is started, because the support codes here work on local files only.
            using var app = new AppOnPhone();
            string files = Path.Combine(app.DataFolder, "files");
            app.Do("tap Support");

            // After codes 666, 55555 and 666, the files folder holds two archives of over 100 KiB
            // each and a current log of at most 100 KiB.
            Enter(app, "666");
            Enter(app, "55555");
            Enter(app, "666");

            var archives = Directory.GetFiles(files, "iHRLog.Archive.*.txt");
            Assert.Equal(2, archives.Length);
            Assert.All(archives, archive => Assert.True(new FileInfo(archive).Length > 100 * 1024));
            Assert.True(new FileInfo(Path.Combine(files, "iHRLog.txt")).Length <= 100 * 1024);

            // Another code only clears the entry and leaves the archives as they were.
            string screen = Enter(app, "1234");
            Assert.EndsWith("label Support Code\n   6. entry: \n", screen);
            Assert.Equal(2, Directory.GetFiles(files, "iHRLog.Archive.*.txt").Length);
        }

        [Fact]
        public void ThePagesLogIntoIHRLogInTheAppsFiles()
        {
            using var app = new AppOnPhone();

            // Opening Support and coming back must leave these markers in the log in this order;
            // [\s\S] lets the pattern cross lines.
            app.Do("tap Support");
            app.Do("back");

            string log = File.ReadAllText(Path.Combine(app.DataFolder, "files", "iHRLog.txt"));
            Assert.Matches(@"LGP:A[\s\S]*INFP:A[\s\S]*LGP:A", log);
        }

        [Fact]
        public void AfterFifteenMinutesAwayTheLoginPageAsksToSignInAgain()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            SignIn(app, "jdoe");
            // Sleep starts the inactivity timer.
            app.Do("sleep");

            // The fifteen minutes pass at once: the inactivity timer started by the sleep fires its
            // own handler a single time.
            var timer = InactivityTimer();
            // The timer fires once only, and at once.
            timer.AutoReset = false;
            timer.Interval = 1;
            // The handler runs on a thread-pool thread, so the test waits up to five seconds for
            // it to mark the session as timed out.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => SessionVariables.SessionTimedOut, 5000));
            string screen = app.Do("resume");

            Assert.StartsWith("=== Login ===", screen);
            Assert.Contains("label Session was timed out. Please login again.\n", screen);
            // The user ID field is left empty.
            Assert.Contains("entry User ID: \n", screen);
            // After a timeout, a restart stays on the Login page rather than signing in with the
            // stored credentials.
            app.Restart();
            Assert.StartsWith("=== Login ===", app.Screen());
        }

        [Fact]
        public void StartingTheInactivityTimerAgainStopsTheEarlierOne()
        {
            // This test runs without an app, on the static handler alone.
            InactivityHandler.Start();
            var first = InactivityTimer();

            // The second Start replaces the field, so the final Stop reaches only the newer timer;
            // the first timer being disabled shows that Start stopped it.
            InactivityHandler.Start();
            InactivityHandler.Stop();

            Assert.False(first.Enabled);
        }
    }
}
