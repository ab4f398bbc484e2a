/*
 * Edits one time-off request and hands the result back over MessagingCenter rather than to the
 * API. The constructor loads the time-off types first, filling the picker, and only then selects
 * the given type, since the selection is an index into those items. Save checks the units and
 * rebuilds a TimeOffRequest from the controls. It maps the chosen text back to its type id, sends
 * the request and pops the page.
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
    /// Changes one pending request of TimeOffRequestDetail. Save sends the changed request back
    /// under the same TempID with the "UpdateRecord" message.
    /// </summary>
    public partial class TimeOffRequestEdit : ContentPage
    {
        /// <summary>
        /// Null when no user is signed in or the types failed to load; every use checks for that.
        /// </summary>
        private Dictionary<int, string> _requestOffTypeOptions;
        private int _ptoRequestID;
        private string _tempID;

        public TimeOffRequestEdit(int PTORequestID, DateTime RequestDate, int PTOTypeID, float Units, string Comment, string TempID)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            _ptoRequestID = PTORequestID;
            _tempID = TempID;
            // Must run before the selection below, which needs the picker items this fills.
            GetRequestOffTypes();

            RequestDatePicker.Date = RequestDate;
            if (_requestOffTypeOptions != null && _requestOffTypeOptions.ContainsKey(PTOTypeID))
            {
                // Example: keys 0, 3 and 7 give picker items in that order, so PTOTypeID 7 selects
                // index 2. A type not in the list leaves the picker unselected.
                RequestOffTypePicker.SelectedIndex = _requestOffTypeOptions.Keys.ToList().IndexOf(PTOTypeID);
            }
            // Shown with the current culture's formatting; Save parses it back with float.Parse.
            UnitsEntry.Text = Units.ToString();
            CommentEditor.Text = Comment;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LogHost.Default.Info("TORE:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.TimeOffRequestEdit);
        }

        private async void SaveButton_OnClicked(object sender, EventArgs e)
        {
            LogHost.Default.Info("TORE:SB");
            if (!Helper.IsFloat(UnitsEntry.Text))
            {
                await DisplayAlert("Alert", "Units must be a number.", "OK");
                return;
            }

            // No selection gives an empty string, which matches no type below.
            string requestOffType = RequestOffTypePicker.SelectedIndex >= 0 ? RequestOffTypePicker.Items[RequestOffTypePicker.SelectedIndex] : string.Empty;
            // The type id is found by its display text. With options {0: "Select", 3: "Vacation"},
            // choosing "Vacation" gives 3, while an unmatched text gives 0. A text shared by two
            // types resolves to the first in dictionary order.
            var request = new TimeOffRequest
            {
                PTORequestID = _ptoRequestID,
                RequestDate = RequestDatePicker.Date,
                PTOTypeID = _requestOffTypeOptions != null && _requestOffTypeOptions.Values.Contains(requestOffType) ?
                            _requestOffTypeOptions.First(x => x.Value.Equals(requestOffType)).Key : 0,
                PTOType = requestOffType,
                Units = float.Parse(UnitsEntry.Text),
                Comment = CommentEditor.Text,
                TempID = _tempID
            };

            // Sent before the page is popped, with TempID telling the receiver which row to
            // replace; nothing is saved to the server here.
            MessagingCenter.Send<TimeOffRequestEdit, TimeOffRequest>(this, "UpdateRecord", request);
            await Navigation.PopAsync();
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            LogHost.Default.Info("TORE:CB");
            // Cancel sends no message, leaving the request as it was.
            await Navigation.PopAsync();
        }

        private void GetRequestOffTypes()
        {
            if (SessionVariables.MobileUser != null)
            {
                Lookups proxy = new Lookups();
                // Runs only with a signed-in user; without one the picker stays empty and the
                // options field stays null.
                ServiceResponse response = proxy.GetTimeOffTypes(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID, true);

                if (response.ResponseStatusCode == HttpStatusCode.OK && response.ResponseObject != null)
                {
                    // The picker items keep the dictionary's order, so a type's index is its key's
                    // position.
                    _requestOffTypeOptions = ((DropdownDataResponse)response.ResponseObject).DropDownDetail.Values.ElementAt(0);
                    foreach (var type in _requestOffTypeOptions)
                    {
                        RequestOffTypePicker.Items.Add(type.Value);
                    }
                }
                else
                {
                    LogHost.Default.Error($"TORE:GROT error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
                    // Not awaited, because this runs from the constructor, which cannot await.
                    DisplayAlert("Error Loading Page", response.ErrorDescription, "OK");
                }
            }
        }
    }
}
