/*
 * Builds a three-tab timecard page whose tabs are summary, detail and comments, added in that
 * order. The parameterized constructor hands the pay-period totals to the summary tab. It loads
 * the detail and comments tabs for the session user's PersonID only when the range yields two date
 * strings and a user is signed in; otherwise those tabs are built without arguments.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Splat;

namespace AlreLio.Pages
{
    public partial class TimecardTabbedPage : TabbedPage
    {
        public TimecardTabbedPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

			this.Children.Add(new TimecardSummary());

			this.Children.Add(new TimecardDetail());

			this.Children.Add(new TimecardComments());

		}

        public TimecardTabbedPage(int payPeriodId, string dateRange, double regularHours, double overtimeHours, double doubletimeHours, double ptoHours, bool isSubmitted)
        {
            InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, "Back");

			this.Children.Add(new TimecardSummary(payPeriodId, dateRange, regularHours, overtimeHours, doubletimeHours, ptoHours, isSubmitted));

            var startDate = string.Empty;
            var endDate = string.Empty;

            if (!string.IsNullOrWhiteSpace(dateRange) && dateRange.Contains('-'))
            {
                
				// Only the first two pieces are used, so any text after a second '-' is dropped.
				var dates = dateRange.Split('-');

				startDate = dates[0].Trim();

				endDate = dates[1].Trim();
			}

            // Checking MobileUser here keeps PersonID from being read when no user is in session.
            if (Helper.IsDateTime(startDate) && Helper.IsDateTime(endDate) && SessionVariables.MobileUser != null)
            {
                this.Children.Add(new TimecardDetail(SessionVariables.MobileUser.PersonID, Convert.ToDateTime(startDate), Convert.ToDateTime(endDate)));

                this.Children.Add(new TimecardComments(SessionVariables.MobileUser.PersonID, Convert.ToDateTime(startDate), Convert.ToDateTime(endDate)));
            }
            else
            {
				this.Children.Add(new TimecardDetail());

				this.Children.Add(new TimecardComments());
			}
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
           // Writes an info entry through Splat's default logger each time the page appears.
           LogHost.Default.Info("TCTP:A");
        }
    }
}
