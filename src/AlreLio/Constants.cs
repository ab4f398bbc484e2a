/*
 * Holds app-wide session state and settings types. It has a 15-minute inactivity timer whose
 * handler deletes stored credentials and flips the static session flags to timed out and logged
 * out. It also holds the static SessionVariables those flags live in, the classes
 * ConfigurationService fills from configuration.json, and fixed page and action names for
 * analytics. Nothing times out until Start runs; each Start restarts the countdown, and Stop only
 * disables the current timer.
 */
using System;

namespace AlreLio
{
    /// <summary>
    /// The timer field is static, so one countdown is shared by the whole process.
    /// </summary>
    public static class InactivityHandler
    {
        /// <summary>
        /// Calling Start again stops the old timer and makes a new one, so the countdown begins
        /// again from zero.
        /// </summary>
        public static void Start()
        {
            Stop();
            inactivityTimer = new System.Timers.Timer();
            // 15 minutes is 900000 ms. System.Timers.Timer resets automatically by default, so
            // after the first timeout the handler fires again every 15 minutes until Stop.
            inactivityTimer.Interval = TimeSpan.FromMinutes(15).TotalMilliseconds;
            inactivityTimer.Elapsed += (sender, e) =>
            {
                // The handler runs on a thread-pool thread, not the UI thread, and resolves the
                // credentials service again at each firing.
                var credentialsService = Xamarin.Forms.DependencyService.Get<Interfaces.ICredentials>();
                // With no registered ICredentials implementation, the session flags are left
                // unchanged.
                if (credentialsService != null)
                {
                    credentialsService.DeleteCredentials();
                    SessionVariables.SessionTimedOut = true;
                    SessionVariables.IsUserLoggedIn = false;
                }
            };
            inactivityTimer.Enabled = true;
        }

        public static void Stop()
        {
            // Returns quietly when Start has never run.
            if (inactivityTimer == null)
                return;

            // This only disables the timer; the instance stays in the field until the next Start
            // replaces it.
            inactivityTimer.Stop();
        }

        static System.Timers.Timer inactivityTimer;
    }

    /// <summary>
    /// Process-wide static state; the inactivity timer's handler sets SessionTimedOut to true and
    /// IsUserLoggedIn to false.
    /// </summary>
    public static class SessionVariables
    {
        public static string Token { get; set; }
        public static bool IsUserLoggedIn { get; set; }

        public static Models.MobileUserResponse MobileUser { get; set; }

        public static bool SessionTimedOut { get; set; }
    }

    /// <summary>
    /// Json.NET fills these properties by name from configuration.json; a key absent from the file
    /// leaves its property null.
    /// </summary>
    public class Configuration
    {
        public string AppCenterKey { get; set; }

        public ApiConfiguration[] ApiConfiguration { get; set; }

        public ConnectionInfo ConnectionDetails { get; set; }

        /// <summary>
        /// Base address of the log collector LogUploaderService posts the log archives to.
        /// </summary>
        public string LogUploadBaseUrl { get; set; }
    }

    public class ApiConfiguration
    {
        public string Url { get; set; }

        public string Title { get; set; }
    }

    public class ConnectionInfo
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string AppName { get; set; }

    }

    /// <summary>
    /// Fixed analytics names, exposed as static get-only properties that return constant strings.
    /// </summary>
    public class AnalyticsConstants
    {
        public class Pages
        {
            public static string MainScreen => "Main Screen";

            public static string Login => "Login";

            public static string TimeAndAttendance => "Time and attendance";

            public static string EmployeeDirectory => "Employee Directory";

            public static string TimeCard => "Time Card";

            public static string TimeCardSummary => "Time Card Summary";

            public static string TimeCardDetails => "Time Card Detail";

            public static string TimeOffRequestSummary => "Time off request summary";

            public static string TimeOffRequestEdit => "Time off request edit";

            public static string TimeOffRequestDetail => "Time off request detail";

            public static string BenefitStatements => "BenefitStatements";   

            public static string Information => "Information";

            public static string EmployeeProfile => "Employee Profile";

            public static string PaycheckStubs => "Paycheck Stubs";

            public static string TimeCardAddComment => "Time Card Add Comment";

            public static string TimeCardComments => "Time Card Comments";
        }

        public class Actions
        {
            public static string ClockIn => "Clock In";

            public static string ClockOut => "Clock Out";

            public static string Break => "Break";

            public static string Lunch => "Lunch";

            public static string TimeOffRequestSubmitted => "Time Off Request Submitted";

            public static string BenefitsPdfDownloaded => "Benefits PDF Downloaded";

            public static string PayStubPdfDownloaded => "Pay Stub PDF Downloaded";

            public static string SupportCodeEntered => "Support Code Entered";

            public static string TotalBenefitsPdfDownloaded => "Total Benefits PDF Downloaded";
        }
    }

}
