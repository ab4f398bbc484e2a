using System;
using System.IO;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace AlreLio.Tests
{
    /// <summary>
    /// Benefit statements, pay stubs and the storage permission they ask for; the employee
    /// directory and My Profile. Each signs in as jdoe from the seed and opens its page from the menu.
    /// </summary>
    public class DocumentsAndDirectoryTests
    {
        /// <summary>
        /// Types into the login fields by their names, taps Login, expands the menu header and taps
        /// the item, returning the screen after that last tap; the quotes keep multi-word labels as
        /// one argument.
        /// </summary>
        static string Open(AppOnPhone app, string header, string item)
        {
            app.Do("type EntryUser jdoe");
            app.Do("type EntryPassword Welcome1");
            app.Do("tap Login");
            app.Do($"tap \"{header}\"");
            return app.Do($"tap \"{item}\"");
        }

        /// <summary>
        /// The phone keeps its sdcard under its data folder, so a saved document is a plain file
        /// the test can read.
        /// </summary>
        static string Document(AppOnPhone app, string name) => Path.Combine(app.DataFolder, "sdcard", "Documents", name);

        /// <summary>
        /// Read-only mode is enough to read the document's Info.Title.
        /// </summary>
        static string PdfTitle(string path) => PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly).Info.Title;

        [Fact]
        public void BenefitStatementsSaveAndOpenThePeriodAndTotalStatementPdfsOnceStorageIsAllowed()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            int year = DateTime.Today.Year;

            // The newest period comes first: row 0 is this year and row 1 is the year before.
            string screen = Open(app, "Benefit Management", "Benefit Statements");
            Assert.Contains("button Total Rewards Statement\n", screen);
            Assert.Contains($"row 0: Standard Benefits | 01/01/{year} | - 12/31/{year}\n", screen);
            Assert.Contains($"row 1: Standard Benefits | 01/01/{year - 1} | - 12/31/{year - 1}\n", screen);

            // The first save asks for storage permission, so the system prompt shows in place of
            // the PDF.
            Assert.Contains("permission: Allow AlreLio", app.Do("row BenefitsStatementsListView 1"));
            string period = Document(app, "benefitsStatement.pdf");
            // Allowing lets the app write the file and hand it to a viewer as application/pdf.
            Assert.Contains($">> view {period} (application/pdf, ", app.Do("allow"));
            Assert.Equal("Benefit Statement", PdfTitle(period));

            string total = Document(app, "totalBenefitStatement.pdf");
            // With permission already given, the total statement saves and opens at once, with no
            // prompt.
            Assert.Contains($">> view {total} (application/pdf, ", app.Do("tap \"Total Rewards Statement\""));
            Assert.StartsWith("%PDF", File.ReadAllText(total));
            Assert.Equal("Total Rewards Statement", PdfTitle(total));
        }

        [Fact]
        public void RefusedStorageShowsStorageDeniedAndSavesNothingAndTheNextRequestExplainsFirst()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            Open(app, "Benefit Management", "Benefit Statements");

            // The first refusal ends in the Storage Denied alert, and no file is written.
            Assert.Contains("permission: Allow AlreLio", app.Do("tap \"Total Rewards Statement\""));
            Assert.Contains("alert Storage Denied: Could not access storage to save PDF. [OK]", app.Do("deny"));
            app.Do("answer OK");

            // Once storage has been refused, the next request shows the app's explanation first,
            // and the system prompt comes only after that alert is answered.
            string screen = app.Do("row BenefitsStatementsListView 0");
            Assert.Contains("alert Storage Permission: We require access to storage to save the Benefit Report [OK]", screen);
            Assert.DoesNotContain("permission:", screen);
            Assert.Contains("permission: Allow AlreLio", app.Do("answer OK"));
            // A second refusal again ends in Storage Denied, with no viewer opened and neither
            // statement written.
            screen = app.Do("deny");
            Assert.Contains("alert Storage Denied", screen);
            Assert.DoesNotContain(">> view", screen);
            Assert.False(File.Exists(Document(app, "benefitsStatement.pdf")) || File.Exists(Document(app, "totalBenefitStatement.pdf")));
        }

        [Fact]
        public void PaycheckStubsListTheChosenYearsStubsAndATappedStubOpensItsPdf()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            int year = DateTime.Today.Year;

            string screen = Open(app, "Employee Self Service", "Paycheck Stubs");
            // The picker opens on the current year, shown in brackets, and the list holds no stub
            // from the year before.
            Assert.Contains($"picker Year: Select Year | [{year}] | {year - 1}\n", screen);
            Assert.DoesNotContain($"/{year - 1} | Check", screen);

            // Picking last year reloads the list with that year's stubs only, newest first, so row
            // 0 falls in December.
            screen = app.Do($"pick YearPicker {year - 1}");
            Assert.Contains("row 0: 12/", screen);
            Assert.Contains($"/{year - 1} | Check ", screen);
            Assert.DoesNotContain($"/{year} | Check", screen);

            // The tap asks for storage permission, and allow saves paystub.pdf and opens it.
            app.Do("row PayStubListView 0");
            string stub = Document(app, "paystub.pdf");
            Assert.Contains($">> view {stub} (application/pdf, ", app.Do("allow"));
            Assert.Equal("Pay Stub", PdfTitle(stub));
        }

        [Fact]
        public void DirectorySearchesByNameDepartmentAndPositionAndOpensPhoneAndMail()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            string screen = Open(app, "Employee Self Service", "Employee Directory");
            // Both pickers start on their placeholder, followed by the seed's departments and
            // positions.
            Assert.Contains("picker Department: [Select Department] | Operations | Finance\n", screen);
            Assert.Contains("picker Position: [Select Position] | Analyst | Manager | Technician\n", screen);

            // A partial, lowercase first name still matches Alice, and her phone and email cells
            // open tel: and mailto: addresses when tapped.
            app.Do("type FirstNameEntry ali");
            screen = app.Do("tap Search");
            Assert.Contains("list, 1 rows\n       row 0: Alice | Smith | Finance | Manager | 9. 555-010-1002 (tap) | 10. alice.smith@example.com (tap)\n", screen);
            Assert.Contains(">> open tel:555-010-1002", app.Do("tap 555-010-1002"));
            Assert.Contains(">> open mailto:alice.smith@example.com", app.Do("tap alice.smith@example.com"));

            // Typing with no text clears the entry, so the next search uses the last name alone.
            app.Do("type FirstNameEntry");
            app.Do("type LastNameEntry do");
            Assert.Contains("list, 1 rows\n       row 0: Jane | Doe | Operations | Analyst |", app.Do("tap Search"));

            // With both names cleared, the department and position pickers filter alone, giving
            // the two technicians in Operations.
            app.Do("type LastNameEntry");
            app.Do("pick DepartmentPicker Operations");
            app.Do("pick PostionPicker Technician");
            screen = app.Do("tap Search");
            Assert.Contains("list, 2 rows\n       row 0: Henry | Adams | Operations | Technician |", screen);
            Assert.Contains("row 1: Brian | Kim | Operations | Technician |", screen);

            // The pickers stay set, so a first name that no one has yields an empty list.
            app.Do("type FirstNameEntry Nobody");
            Assert.Contains("list, 0 rows", app.Do("tap Search"));
        }

        [Fact]
        public void MyProfileShowsTheContactsTheHomeAddressOnItsLinesAndThePhoto()
        {
            using var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);

            string screen = Open(app, "Employee Self Service", "My Profile");

            Assert.Contains("image (stream)", screen);
            // Each value sits under its heading as the next numbered element.
            Assert.Contains("label Email\n   3. label jane.doe@example.com\n", screen);
            Assert.Contains("label Work Phone\n   5. label 555-010-1001\n", screen);
            Assert.Contains("label Mobile Phone\n   7. label 555-020-1001\n", screen);
            // The address lines show on one label, joined by " / ".
            Assert.Contains("label Home Address\n   9. label 12 Elm Street / Apt 4B / Springfield, IL 62701", screen);
        }

        [Fact]
        public void WithTheServerGoneThePayStubsDirectoryAndProfileAlertAndStayOpen()
        {
            // The server is not in a using block because it is disposed partway through, after the
            // page has opened.
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            Open(app, "Employee Self Service", "Paycheck Stubs");
            server.Dispose();

            // Each case runs its commands against the stopped server, either reloading data on an
            // open page or reopening a page from the menu, and checks only the last screen.
            foreach (var (commands, title) in new[]
            {
                (new[] { $"pick YearPicker {DateTime.Today.Year - 1}" }, "=== Paycheck Stubs ==="),
                (new[] { "back", "tap \"Employee Self Service\"", "tap \"Paycheck Stubs\"" }, "=== Paycheck Stubs ==="),
                (new[] { "back", "tap \"Employee Self Service\"", "tap \"Employee Directory\"" }, "=== Employee Directory ==="),
                (new[] { "tap Search" }, "=== Employee Directory ==="),
                (new[] { "back", "tap \"Employee Self Service\"", "tap \"My Profile\"" }, "=== My Profile ==="),
            })
            {
                string screen = "";
                foreach (string command in commands)
                    screen = app.Do(command);
                Assert.StartsWith(title, screen);
                Assert.Contains("alert Error Loading Page: ", screen);
                // A page can raise more than one such alert, so OK is answered until none is left,
                // and the page must still be the one that was opened.
                while (screen.Contains("alert Error Loading Page: "))
                    screen = app.Do("answer OK");
                Assert.StartsWith(title, screen);
            }
        }

        [Fact]
        public void AStatementThatCannotBeFetchedAlertsAndIsNeitherSavedNorOpened()
        {
            // The server is stopped after the page has loaded, so the list shows and only the
            // statement fetch fails.
            var server = new ApiServerOnLoopback();
            using var app = new AppOnPhone(server.Url);
            Open(app, "Benefit Management", "Benefit Statements");
            server.Dispose();

            app.Do("row BenefitsStatementsListView 0");
            // Storage is allowed, so the failure comes from the fetch: the app alerts, and writes
            // and opens nothing.
            string screen = app.Do("allow");

            Assert.Contains("alert Alert: An error occurred while submitting request(s).", screen);
            Assert.DoesNotContain(">> view", screen);
            Assert.False(File.Exists(Document(app, "benefitsStatement.pdf")));
        }
    }
}
