/*
 * Shows a person's timecard clock entries for a date range. The three-argument constructor fetches
 * hours synchronously through TimeClock.GetHoursByPerson and binds the returned list to
 * TimeClockListView, while the parameterless constructor loads nothing. OnAppearing logs and
 * records an analytics event each time the page appears. A non-OK status or null response object
 * is logged and shown in an alert instead of filling the list.
 */
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using Splat;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AlreLio.Pages
{
    public partial class TimecardDetail : ContentPage
    {
        #region Private Variables
        /// <summary>
        /// Holds the last loaded entries, and stays null if loading failed or never ran.
        /// </summary>
        private List<TimecardClockDetail> lstTimecardClockDetail;
        #endregion

        #region Constructors
        public TimecardDetail()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");            
        }

        public TimecardDetail(int PersonID, DateTime StartDate, DateTime EndDate)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            // Runs after InitializeComponent so TimeClockListView exists when the results are
            // bound.
            GetTimecardDetails(PersonID, StartDate, EndDate);
        }
        #endregion

        #region Private Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LogHost.Default.Info("TCD:A");

            Analytics.TrackEvent(AnalyticsConstants.Pages.TimeCardDetails);
        }

        private void GetTimecardDetails(int PersonID, DateTime StartDate, DateTime EndDate)
        {
            // A PersonID of zero or less skips loading entirely, leaving the list empty with no
            // alert.
            if (PersonID > 0)
            {
                ServiceResponse userResponse = new ServiceResponse();
                TimeClock timeClock = new TimeClock();
                TimecardClockDetailResponse tcDetailResponse = new TimecardClockDetailResponse();
                userResponse = timeClock.GetHoursByPerson(PersonID, StartDate, EndDate);

                if ((userResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK) &&
                        (userResponse.ResponseObject != null))
                {
                    tcDetailResponse = (TimecardClockDetailResponse)userResponse.ResponseObject;
                    lstTimecardClockDetail = tcDetailResponse.TimecardClockDetails;

                    if (TimeClockListView != null)
                    {
                        TimeClockListView.ItemsSource = tcDetailResponse.TimecardClockDetails;
                    }
                }
                else
                {
                    LogHost.Default.Error($"TCD:GTD error {userResponse.Error}|{userResponse.ResponseStatusCode} : {userResponse.ErrorDescription}|{userResponse.ResponseDescription}");
                    // DisplayAlert's task is not awaited, so the method returns before the alert
                    // is dismissed.
                    DisplayAlert("Error Loading Page", userResponse.ErrorDescription, "OK");
                }
            }
        }
        #endregion
    }
}
