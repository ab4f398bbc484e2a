/*
 * Shows a year's time-off balances and requests for the signed-in user. The constructor fills the
 * year picker, loads the selected year, and subscribes to "ReloadRequests" so that a submit on
 * TimeOffRequestDetail refreshes the lists. LoadTimeOff derives the year from the picker text
 * through _yearOptions. It then asks TimeOff for the summary and, only if that succeeds, for the
 * requests, so a single error check covers both calls. Changing the year reloads, except during
 * the first selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;

namespace AlreLio.Pages
{
    /// <summary>
    /// A year's time-off balances per type and the person's requests for that year. New requests
    /// are made on TimeOffRequestDetail, which asks for a reload once it has submitted.
    /// </summary>
    public partial class TimeOffSummary : ContentPage
    {
        /// <summary>
        /// Maps a year key to its picker text. It stays null until the lookup succeeds; until then
        /// LoadTimeOff falls back to the current year.
        /// </summary>
        private Dictionary<int, string> _yearOptions;
        /// <summary>
        /// Raised while the code itself sets the first selection, so the change event that this
        /// fires does not load.
        /// </summary>
        private bool isLoading;

        public TimeOffSummary()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
            GetYearOptions();
            LoadTimeOff();

            // Subscribed in the constructor so it lasts as long as the page; the message arrives
            // from TimeOffRequestDetail after a submit.
            MessagingCenter.Subscribe<TimeOffRequestDetail>(this, "ReloadRequests", (sender) => {
                LoadTimeOff();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LogHost.Default.Info("TOSP:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.TimeOffRequestSummary);
        }

        void YearPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // GetYearOptions sets the first selection itself; the constructor loads that year.
            if (!isLoading)
            {
                LoadTimeOff();
            }
        }

        async void RequestTimeOffButton_OnClicked(object sender, EventArgs e)
        {
            LogHost.Default.Info("TOSP:RTB");
            await Navigation.PushAsync(new TimeOffRequestDetail());
        }

        async void RequestsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a TimeOffRequest are ignored.
            TimeOffRequest request = e.Item as TimeOffRequest;
            if (request != null)
            {
                LogHost.Default.Info("TOSP:RLV");
                // An existing request opens read-only.
                await Navigation.PushAsync(new TimeOffRequestDetail(request.PTORequestID, request.RequestDate, request.PTOTypeID, request.Units, request.Comment));
            }
        }

        void GetYearOptions()
        {
            if (SessionVariables.MobileUser != null)
            {
                Lookups lookups = new Lookups();
                ServiceResponse response = lookups.GetTimeOffTransactionYears(SessionVariables.MobileUser.PersonID);

                if (response.ResponseStatusCode == HttpStatusCode.OK && response.ResponseObject != null)
                {
                    // The first list in DropDownDetail holds the years; its entries become picker
                    // items in dictionary order.
                    var yearOptions = ((DropdownDataResponse)response.ResponseObject).DropDownDetail.Values.ElementAt(0);
                    foreach (KeyValuePair<int, string> yearOption in yearOptions)
                    {
                        YearPicker.Items.Add(yearOption.Value);
                    }

                    isLoading = true;
                    // Index 1 is the first entry after the key-0 "Select" entry that the lookup
                    // lists start with.
                    YearPicker.SelectedIndex = yearOptions.Count >= 1 ? 1 : 0;
                    isLoading = false;
                    YearPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                    // Kept so LoadTimeOff can turn the selected text back into its year key.
                    _yearOptions = yearOptions;
                }
                else
                {
                    LogHost.Default.Error($"TOSP:GYO error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
                    DisplayAlert("Error Loading Page", response.ErrorDescription, "OK");
                }
            }
        }

        /// <summary>
        /// Loads the balances and requests of the chosen year; with no year chosen, this year's.
        /// </summary>
        void LoadTimeOff()
        {
            int year = DateTime.Today.Year;
            // The picker text is mapped back to its key: selecting "2023" with key 2023 loads
            // 2023, while the "Select" entry with key 0 keeps the current year.
            if (YearPicker.SelectedIndex >= 0 && _yearOptions != null && _yearOptions.Values.Contains(YearPicker.Items[YearPicker.SelectedIndex]))
            {
                int key = _yearOptions.First(x => x.Value.Equals(YearPicker.Items[YearPicker.SelectedIndex])).Key;
                year = key > 0 ? key : year;
            }

            // Both lists are emptied first so that a failed load leaves no data from the previous
            // year on screen.
            BalancesListView.ItemsSource = new List<Models.TimeOffSummary>();
            RequestsListView.ItemsSource = new List<TimeOffRequest>();
            if (SessionVariables.MobileUser != null)
            {
                TimeOff timeOff = new TimeOff();

                ServiceResponse response = timeOff.GetTimeOffSummary(SessionVariables.MobileUser.PersonID, year);
                if (response.ResponseStatusCode == HttpStatusCode.OK && response.ResponseObject != null)
                {
                    BalancesListView.ItemsSource = ((TimeOffSummaryResponse)response.ResponseObject).TimeOffSummaries;

                    // Requests are fetched only after the summary succeeds; otherwise response
                    // still holds the failed summary call, which the check below reports.
                    response = timeOff.GetTimeOffRequests(SessionVariables.MobileUser.PersonID, year);
                }

                // The pattern match also rejects the summary response itself, so a summary that
                // returned 200 with no body still ends in the error branch.
                if (response.ResponseStatusCode == HttpStatusCode.OK && response.ResponseObject is TimeOffRequestResponse requests)
                {
                    RequestsListView.ItemsSource = requests.TimeOffRequests;
                }
                else
                {
                    LogHost.Default.Error($"TOSP:LTO error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
                    // Not awaited, since this can run from the constructor.
                    DisplayAlert("Error Loading Page", response.ErrorDescription, "OK");
                }
            }
        }
    }
}
