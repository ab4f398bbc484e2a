/*
 * Shows one pay period's hour totals and lets the signed-in user submit that timecard. The
 * parameterized constructor stores the values, copies them into the labels, and hides the submit
 * button if the period is already submitted. Submitting splits the date range text into start and
 * end dates, asks the user to confirm, and calls SubmitTimesheet. On a NoContent reply it
 * confirms, broadcasts "Reload" through MessagingCenter and hides the button; failures and
 * cancellations are only logged.
 */
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using Splat;
using System;
using Xamarin.Forms;

namespace AlreLio.Pages
{
    public partial class TimecardSummary : ContentPage
    {
        #region Properties

        public int PayPeriodId { get; set; }

        public string DateRange { get; set; }

        public double RegularHours { get; set; }

        public double OvertimeHours { get; set; }

        public double DoubletimeHours { get; set; }

        public double PtoHours { get; set; }

        public bool IsSubmitted { get; set; }

        #endregion Properties

        #region Constructors      

        /// <summary>
        /// Leaves every property at its default, so DateRange is null and tapping submit does
        /// nothing.
        /// </summary>
        public TimecardSummary()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        public TimecardSummary(int payPeriodId, string dateRange, double regularHours, double overtimeHours, double doubletimeHours, double ptoHours, bool isSubmitted)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            this.PayPeriodId = payPeriodId;
            this.DateRange = dateRange;
            this.RegularHours = regularHours;
            this.OvertimeHours = overtimeHours;
            this.DoubletimeHours = doubletimeHours;
            this.PtoHours = ptoHours;
            this.IsSubmitted = isSubmitted;

            // The labels are filled once here from the stored values and are not touched again by
            // this class.
            DateRangeValueLabel.Text = this.DateRange;
            // Uses the current culture's default number format, so 7.5 hours shows as "7.5" or
            // "7,5" depending on the device culture.
            RegularHoursValueLabel.Text = this.RegularHours.ToString();
            OvertimeHoursValueLabel.Text = this.OvertimeHours.ToString();
            DoubletimeHoursValueLabel.Text = this.DoubletimeHours.ToString();
            PtoValueLabel.Text = this.PtoHours.ToString();

            // Hide the submit button if timecard is already submitted
            if (this.IsSubmitted)
            {
                SubmitButton.IsVisible = false;
            }
        }

        #endregion Constructors

        #region Events                 

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including a return to this page, so each visit logs once
            // and sends one analytics event.
            LogHost.Default.Info("TCSM:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.TimeCardSummary);
        }

        private async void SubmitButton_OnClicked(object sender, EventArgs e)
        {
            if (SessionVariables.MobileUser != null)
            {
                ServiceResponse objResponse = new ServiceResponse();
                TimeClock objTimeClock = new TimeClock();
                string startDate = string.Empty, endDate = string.Empty;
                string strAlert = string.Empty;

                // The handler ends silently, with no message to the user, if the range is empty or
                // has no dash, or if either part fails Helper.IsDateTime.
                if (!string.IsNullOrEmpty(DateRange) && DateRange.Contains('-'))
                {
                    // Only the first two pieces are used; trimming removes the spaces around the
                    // dash, so "A - B" gives "A" and "B".
                    string[] arrDates = DateRange.Split('-');
                    startDate = arrDates[0].Trim();
                    endDate = arrDates[1].Trim();

                    if (Helper.IsDateTime(startDate) && Helper.IsDateTime(endDate))
                    {
                        // Acknowledgement text from the user's record takes priority over the
                        // default prompt.
                        if (!string.IsNullOrWhiteSpace(SessionVariables.MobileUser.TimeCardSubmitAcknowledgement))
                            strAlert = SessionVariables.MobileUser.TimeCardSubmitAcknowledgement;
                        else
                            strAlert = "Are you sure you want to submit your timecard?";


                        var message = await DisplayAlert("Acknowledgement", strAlert, "Submit", "Cancel");
                        if (message)
                        {
                            // The same PersonID is passed twice, and the date strings are parsed
                            // with Convert.ToDateTime, which uses the current culture.
                            objResponse = objTimeClock.SubmitTimesheet(SessionVariables.MobileUser.PersonID,
                                                                        Convert.ToDateTime(startDate),
                                                                        Convert.ToDateTime(endDate),
                                                                        "TimeClock",
                                                                        SessionVariables.MobileUser.PersonID,
                                                                        0);

                            // Only 204 NoContent counts as success; any other status, even 200, is
                            // logged and the button stays visible.
                            if (objResponse.ResponseStatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                            {
                                await DisplayAlert("Alert", "Successfully Submitted.", "OK");
                                // Subscribers listening for "Reload" from this page type can
                                // refresh after a submit.
                                MessagingCenter.Send(this, "Reload");
                                SubmitButton.IsVisible = false;
                            }
                            else
                            {
                                LogHost.Default.Error($"TCSM:SUBB error {objResponse.Error}|{objResponse.ResponseStatusCode} : {objResponse.ErrorDescription}|{objResponse.ResponseDescription}");
                            }

                        }
                        else
                        {
                            // A cancelled confirmation is logged at error level even though
                            // nothing failed.
                            LogHost.Default.Error($"TCSM:SUBB Cancelled ");
                        }
                    }
                }
            }
        }

        #endregion Events
    }
}
