using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlreLio.Models;
using AlreLio.BusinessLogic;

namespace AlreLio.Pages
{
	public partial class Timecards : ContentPage
	{
		// picker dictionaries
		Dictionary<int, string> yearOptions;
		/// <summary>
		/// The pickers hold only display text. These dictionaries map each key to its text, so a
		/// selection is turned back into a key through them.
		/// </summary>
		Dictionary<int, string> paySchedules;
		List<TimeCard> lstTimeCard;

		private bool isLoading;

		public bool IsLoading
		{
			get
			{
				return isLoading;
			}
			set
			{
				isLoading = value;
				RaisePropertyChanged("IsLoading");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AlreLio.Pages.Timecards"/> class.
		/// </summary>
		public Timecards()
		{
			InitializeComponent();
			// Both lookups must be filled before LoadTimecards runs. Until then
			// GetCurrentLookupValue returns 0 and no timecards are fetched.
			NavigationPage.SetBackButtonTitle(this, "Back");

			// get options for year picker
			GetYearOptions();

			// get options for paySchedule
			GetPaySchedules();

			// get and load TimeCards
			LoadTimecards();

			// subscribe to message for reloading the page after the timecard has been submitted
			MessagingCenter.Subscribe<TimecardSummary>(this, "Reload", (sender) => {
				// Only "Reload" messages from TimecardSummary trigger this. Timecards are
				// refetched with the current picker selections, and the lookups are not reloaded.
				ReloadPage();
			});
		}

		/// <summary>
		/// Description Raises the page appearing event.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// log user actions
			LogHost.Default.Info("TMCD:A");
			Analytics.TrackEvent(AnalyticsConstants.Pages.TimeCard);
		}

		/// <summary>
		/// Occurs when property changed
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Description Raises property changed
		/// </summary>
		/// <param name="propName">Propertyname</param>
		public void RaisePropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Description Timecards List View on ItemTapped
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private async void TimecardsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Taps that arrive while a push is still pending are dropped.
			if (IsLoading) return;
			IsLoading = true;

			// log user actions
			LogHost.Default.Error("TMCD:TCLV");

			TimeCard objTimecard = (TimeCard)((ListView)sender).SelectedItem;

			// With no selection or a RecordIndex of zero or less, nothing opens and no message is
			// shown.
			if (objTimecard != null && objTimecard.RecordIndex > 0)
			{
				// push next page
				await Navigation.PushAsync(new TimecardTabbedPage(
					objTimecard.RecordIndex, 
					objTimecard.PayRange,
					objTimecard.RegHours,
					objTimecard.OTHours,
					objTimecard.DTHours,
					objTimecard.PaidTimeOffHours,
					objTimecard.Submitted)
				);
			}

			IsLoading = false;
		}

		/// <summary>
		/// Description Year Picker on Selected Index Changed
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void YearPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// get timecards for the selected year
			LoadTimecards();
		}

		/// <summary>
		/// Description Pay Schedule Picker on Selected Index Changed
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void PaySchedulePicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			// get timecards for the selected pay schedule
			LoadTimecards();
		}

		/// <summary>
		/// Description Gets the year options.
		/// </summary>
		private void GetYearOptions()
		{
			// if session variable is set
			if (SessionVariables.MobileUser != null)
			{
				ServiceResponse objResponse = new ServiceResponse();
				Lookups bllLookups = new Lookups();
				DropdownDataResponse objYearResponse = new DropdownDataResponse();

				// gets year options by company id
				objResponse = bllLookups.GetYearOptions(SessionVariables.MobileUser.CompanyID);

				// if the call to get the year options is OK and returned data
				if (objResponse.ResponseStatusCode == HttpStatusCode.OK && objResponse.ResponseObject != null)
				{
					// string REST response to get object
					objYearResponse = (DropdownDataResponse)objResponse.ResponseObject;

					if (YearPicker != null)
					{
						// Only the first DropDownDetail entry is used. Its texts become the picker
						// items, and its keys are kept in yearOptions.
						foreach (KeyValuePair<int, string> pair in objYearResponse.DropDownDetail.ElementAt(0).Value)
						{
							YearPicker.Items.Add(pair.Value);
						}

						// SelectedIndex is set before yearOptions is saved below. A LoadTimecards
						// run by this index change therefore finds no year key and fetches
						// nothing.
						if (objYearResponse.DropDownDetail.ElementAt(0).Value.Count >= 1)
						{
							YearPicker.SelectedIndex = 1;
						}
						else
						{
							YearPicker.SelectedIndex = 0;
						}

						YearPicker.HorizontalOptions = LayoutOptions.FillAndExpand;

						// save dictionary
						yearOptions = objYearResponse.DropDownDetail.ElementAt(0).Value;
					}
				}
				else // display error
				{
					// log error
					LogHost.Default.Error("TMCD:GYO error " + objResponse.Error + "|" + objResponse.ResponseStatusCode + " : " + objResponse.ErrorDescription + "|" + objResponse.ResponseDescription);

					// show the error
					DisplayAlert("Error Loading Page", objResponse.ErrorDescription, "OK");
				}
			}
		}

		/// <summary>
		/// Description Gets the pay schedules.
		/// </summary>
		private void GetPaySchedules()
		{
			// if session variable is set
			if (SessionVariables.MobileUser != null)
			{
				ServiceResponse objResponse = new ServiceResponse();
				Lookups bllLookups = new Lookups();
				DropdownDataResponse objPaySchedulesResponse = new DropdownDataResponse();

				// gets pay schedules by company and person
				objResponse = bllLookups.GetPaySchedules(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID);

				// if the call to get the pay schedules is OK and returned data
				if (objResponse.ResponseStatusCode == HttpStatusCode.OK && objResponse.ResponseObject != null)
				{
					// string REST response to get object
					objPaySchedulesResponse = (DropdownDataResponse)objResponse.ResponseObject;

					if (PaySchedulePicker != null)
					{
						// Only the first DropDownDetail entry is used. Its texts become the picker
						// items, and its keys are kept in paySchedules.
						foreach (KeyValuePair<int, string> pair in objPaySchedulesResponse.DropDownDetail.ElementAt(0).Value)
						{
							PaySchedulePicker.Items.Add(pair.Value);
						}

						// SelectedIndex is set before paySchedules is saved below. A LoadTimecards
						// run by this index change therefore finds no pay schedule key and fetches
						// nothing.
						if (objPaySchedulesResponse.DropDownDetail.ElementAt(0).Value.Count >= 1)
						{
							PaySchedulePicker.SelectedIndex = 1;
						}
						else
						{
							PaySchedulePicker.SelectedIndex = 0;
						}

						PaySchedulePicker.HorizontalOptions = LayoutOptions.FillAndExpand;

						// save dictionary
						paySchedules = objPaySchedulesResponse.DropDownDetail.ElementAt(0).Value;
					}
				}
				else // display error
				{
					// log error
					LogHost.Default.Error("TMCD:GPS error " + objResponse.Error + "|" + objResponse.ResponseStatusCode + " : " + objResponse.ErrorDescription + "|" + objResponse.ResponseDescription);

					// show the error
					DisplayAlert("Error Loading Page", objResponse.ErrorDescription, "OK");
				}
			}
		}

		/// <summary>
		/// Description Loads the timecards.
		/// </summary>
		private void LoadTimecards()
		{
			// A fetch happens only when both pickers resolve to positive keys and a session user
			// exists. Otherwise the list keeps its prior contents.
			int searchYear = 0;
			int payScheduleID = 0;
			searchYear = GetCurrentLookupValue(1);
			payScheduleID = GetCurrentLookupValue(2);

			// if lookupvalues are greater than zero
			if (searchYear > 0 && payScheduleID > 0 && SessionVariables.MobileUser != null)
			{
				// The two DateTime.Now arguments and the 0 are fixed values. Only searchYear and
				// payScheduleID change with the pickers.
				ServiceResponse objResponse = new ServiceResponse();
				BusinessLogic.TimeClock bllTimeclock = new BusinessLogic.TimeClock();
				TimeCardResponse objTimeCardResponse = new TimeCardResponse();

				// gets all TimeCards by searchType
				objResponse = bllTimeclock.GetTimecards(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID, 
					DateTime.Now, DateTime.Now, 0,
					searchYear, payScheduleID);

				// if the call to get the TimeCards is OK and returned data
				if (objResponse.ResponseStatusCode == HttpStatusCode.OK && objResponse.ResponseObject != null)
				{
					// string REST response to get TimeCards object
					objTimeCardResponse = (TimeCardResponse)objResponse.ResponseObject;

					// save list
					lstTimeCard = objTimeCardResponse.Timecards;

					// assign list to the ListView
					if (TimecardsListView != null)
					{
						// The list is saved even when the view is absent; only the binding is
						// skipped.
						TimecardsListView.ItemsSource = objTimeCardResponse.Timecards;
					}
				}
				else // display error
				{
					// log error
					LogHost.Default.Error("TMCD:LTC error " + objResponse.Error + "|" + objResponse.ResponseStatusCode + " : " + objResponse.ErrorDescription + "|" + objResponse.ResponseDescription);

					// show the error
					DisplayAlert("Error Loading Page", objResponse.ErrorDescription, "OK");
				}
			}
		}

		/// <summary>
		/// Description Gets the current lookup value.
		/// </summary>
		/// <returns>The current lookup value.</returns>
		/// <param name="lookupType">Lookup type. 1 - Year, 2 - PaySchedule</param>
		private int GetCurrentLookupValue(int lookupType)
		{
			// Returns 0 for an empty picker, an unknown lookupType, a missing dictionary, or text
			// not found in it. Callers treat 0 as no selection.
			int lookupValue = 0;

			switch (lookupType)
			{
				case 1:
					// if count greater than zero
					if (YearPicker != null && YearPicker.Items.Count > 0)
					{
						// This is a reverse lookup by display text. With yearOptions {3:"2018",
						// 4:"2019"} and "2019" selected, the result is 4. Duplicate texts resolve
						// to the first matching key.
						lookupValue = (yearOptions != null && yearOptions.Values.Contains(YearPicker.Items[YearPicker.SelectedIndex]))
							? yearOptions.First(x => x.Value.Equals(YearPicker.Items[YearPicker.SelectedIndex])).Key
							: 0;
					}
					break;
				case 2:
					// if count greater than zero
					if (PaySchedulePicker != null && PaySchedulePicker.Items.Count > 0)
					{
						// This is the same reverse lookup by text, using paySchedules. Duplicate
						// texts resolve to the first matching key.
						lookupValue = (paySchedules != null && paySchedules.Values.Contains(PaySchedulePicker.Items[PaySchedulePicker.SelectedIndex]))
							? paySchedules.First(x => x.Value.Equals(PaySchedulePicker.Items[PaySchedulePicker.SelectedIndex])).Key
							: 0;
					}
					break;
			}

			return lookupValue;
		}

		/// <summary>
		/// Description Reloads the page.
		/// </summary>
		private void ReloadPage()
		{
			// reload TimeCards
			LoadTimecards();
		}
	}
}
