using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlreLio.BusinessLogic;
using AlreLio.Models;
using AlreLio.Models.v2;

namespace AlreLio.Pages
{
   public partial class TimeOffRequestDetail : ContentPage
   {
      private Dictionary<int, string> _requestOffTypeOptions;
      private bool isLoading;
      public bool IsLoading {
         get {
            return isLoading;
         }
         set {
            isLoading = value;
            RaisePropertyChanged("IsLoading");
         }
      }

      public TimeOffRequestDetail()
      {
         InitializeComponent();
         NavigationPage.SetBackButtonTitle(this, "Back");
         StartDatePicker.Date = DateTime.Today;
         EndDatePicker.Date = DateTime.Today;
         // The end date may never be earlier than the start; the date-selected handlers keep this
         // true afterwards.
         EndDatePicker.MinimumDate = StartDatePicker.Date;
         GetRequestOffTypes();
         PendingRequestsHeaderGrid.IsVisible = true;

         // Register to receive message from the TimeOffRequestEdit pageso that the time off type picker and comment are updated
         MessagingCenter.Subscribe<TimeOffRequestEdit, TimeOffRequest>(this, "UpdateRecord", (sender, arg) => {
            UpdateTimeOffRequestInList(arg);
         });
      }

      public TimeOffRequestDetail(int PTORequestID, DateTime RequestedDate, int PTOTypeID, float Units, string comment )
      {
         InitializeComponent();
         NavigationPage.SetBackButtonTitle(this, "Back");
         StartDatePicker.Date = DateTime.Today;
         EndDatePicker.Date = DateTime.Today;
         EndDatePicker.MinimumDate = StartDatePicker.Date;
         // The pending-requests header only applies to the new-request form, so it stays hidden in
         // the read-only view.
         PendingRequestsHeaderGrid.IsVisible = false;
         GetRequestOffTypes();

         // An existing request opens read-only. Its single date fills both pickers, and every
         // input and the add button are turned off.
         if (PTORequestID > 0)
         {
            StartDatePicker.Date = RequestedDate;
            EndDatePicker.Date = RequestedDate;

            if (PTOTypeID > 0 && _requestOffTypeOptions != null)
            {
               // The picker index is the key's position in the dictionary, which only works
               // because the picker items were added in the dictionary's own order. An unknown
               // type ID falls back to index 0.
               RequestOffTypePicker.SelectedIndex = _requestOffTypeOptions.ContainsKey(PTOTypeID) ? _requestOffTypeOptions.Keys.ToList().IndexOf(PTOTypeID) : 0;
            }

            UnitsLabel.IsVisible = true;
            // Math.Round with no mode rounds halves to even, so 6.5 shows as 6 and 7.5 as 8.
            UnitsLabel.Text = $"Units: {Math.Round(Units, 0)}";
            CommentsLabel.IsVisible = true;
            CommentEditor.IsVisible = true;
            CommentEditor.IsEnabled = false;
            CommentEditor.Text = comment;
            CommentEditor.BackgroundColor = this.BackgroundColor;

            RequestOffTypePicker.IsEnabled = false;
            StartDatePicker.IsEnabled = false;
            EndDatePicker.IsEnabled = false;
            AddDatesButton.IsVisible = false;
         }
         else
         {
            Navigation.PopAsync();
         }
      }

      protected override void OnAppearing()
      {
         base.OnAppearing();
         LogHost.Default.Info("TORD:A");
         Analytics.TrackEvent(AnalyticsConstants.Pages.TimeOffRequestDetail);
      }
      
      public event PropertyChangedEventHandler PropertyChanged;
      public void RaisePropertyChanged(string propName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
         }
      }

      private void AddDatesButton_OnClicked(object sender, EventArgs e)
      {
         LogHost.Default.Info("TORD:ADB");
         if (SessionVariables.MobileUser != null && StartDatePicker != null && EndDatePicker != null)
         {
            var startDate = this.StartDatePicker.Date;
            var endDate = this.EndDatePicker.Date;
            var dates = new List<DateTime>();
            var blackoutDates = new List<BlackoutDate>();
            var blackoutDateStrings = new List<string>();
            int requestOffTypeID = 0;
            string requestOffType = string.Empty;

            blackoutDates = GetBlackoutDates(SessionVariables.MobileUser.CompanyID, startDate, endDate);

            // The range includes both ends, so a Monday-to-Wednesday pick gives three days. A
            // blackout only matches when its Date equals the picker's midnight value exactly.
            for (var date = startDate; date <= endDate; date = date.AddDays(1))
            {
               var blacoutDate = blackoutDates.FirstOrDefault(x => x.Date == date);
               if (blacoutDate == null)
               {
                  dates.Add(date.Date);
               }
               else
               {
                  blackoutDateStrings.Add(date.ToShortDateString());
               }
            }

            // Get request off type; with no type loaded, none is selected and type ID 0 is sent
            if (RequestOffTypePicker != null && RequestOffTypePicker.SelectedIndex > -1)
            {
               requestOffType = RequestOffTypePicker.Items[RequestOffTypePicker.SelectedIndex];
               // The type ID is found by matching the picker's display text against the dictionary
               // values. If two types share a name, the first key wins, and text with no match
               // sends type ID 0.
               requestOffTypeID = _requestOffTypeOptions != null && _requestOffTypeOptions.Values.Contains(RequestOffTypePicker.Items[RequestOffTypePicker.SelectedIndex]) ?
                                                 _requestOffTypeOptions.First(x => x.Value.Equals(RequestOffTypePicker.Items[RequestOffTypePicker.SelectedIndex])).Key : 0;
            }

            foreach (var date in dates)
            {
               var objTimeOffRequest = new TimeOffRequest
               {
                  PersonID = SessionVariables.MobileUser.PersonID,
                  RequestDate = date,
                  DateRequested = DateTime.Now.Date,
                  PTOTypeID = requestOffTypeID,
                  PTOType = requestOffType,
                  Units = 8,
                  TempID = Guid.NewGuid().ToString()
               };

               _timeOffRequests.Add(objTimeOffRequest);
            }

            RequestsListView.ItemsSource = _timeOffRequests;
            SubmitRequestButton.IsVisible = _timeOffRequests.Count > 0;

            if (blackoutDateStrings.Count > 0)
            {
               var blackoutDatesString = string.Join("\n", blackoutDateStrings);
               var message = "Selected date is a blackout date:\n" + blackoutDatesString;
               // Blackout days are dropped from the list and reported, one date per line. The
               // remaining days are still added.
               DisplayAlert("Alert", message, "OK");
            }
         }
      }

      private void SubmitRequestButton_OnClicked(object sender, EventArgs e)
      {
         if (IsLoading) { return; }
         IsLoading = true;
         LogHost.Default.Info("TORD:SRB");
         Analytics.TrackEvent(AnalyticsConstants.Actions.TimeOffRequestSubmitted);
         SubmitRequests();
         IsLoading = false;
      }

      private void CancelButton_OnClicked(object sender, EventArgs e)
      {
         if (IsLoading) { return; }
         IsLoading = true;
         LogHost.Default.Info("TORD:CRB");
         Navigation.PopAsync();
         IsLoading = false;
      }

      private void StartDatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
      {
         // This keeps start on or before end. Raising the minimum stops the end picker offering
         // earlier dates.
         if (StartDatePicker.Date > EndDatePicker.Date)
         {
            EndDatePicker.Date = StartDatePicker.Date;
         }

         EndDatePicker.MinimumDate = StartDatePicker.Date;
      }

      private void EndDatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
      {
         // Here the end date was moved before the start, so the start follows it back and the
         // minimum is lowered to match.
         if (EndDatePicker.Date < StartDatePicker.Date)
         {
            StartDatePicker.Date = EndDatePicker.Date;
            EndDatePicker.MinimumDate = StartDatePicker.Date;
         }
      }

      private async void RequestsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
      {
         var response = await DisplayActionSheet("Pending Request", "Cancel", null, new[] { "Edit","Delete" });
         if (response != null)
         {
            TimeOffRequest temp = (TimeOffRequest)((ListView)sender).SelectedItem;
            if (temp != null)
            {
               switch (response)
               {
                  case "Edit":
                     await Navigation.PushAsync(new TimeOffRequestEdit(temp.PTORequestID, temp.RequestDate, temp.PTOTypeID, temp.Units, temp.Comment, temp.TempID));
                     break;
                  case "Delete":
                     RemovePendingRequestFromList(temp.TempID);
                     break;
               }
            }
         }
      }

      private void GetRequestOffTypes()
      {
         if (SessionVariables.MobileUser != null)
         {
            ServiceResponse response = new ServiceResponse();
            Lookups proxy = new Lookups();
            var requestOffTypes = new DropdownDataResponse();

            response = proxy.GetTimeOffTypes(SessionVariables.MobileUser.CompanyID, SessionVariables.MobileUser.PersonID, true);
            if (response.ResponseStatusCode == HttpStatusCode.OK && response.ResponseObject != null)
            {
               requestOffTypes = (DropdownDataResponse)response.ResponseObject;

               if (RequestOffTypePicker != null)
               {
                  foreach (var type in (requestOffTypes.DropDownDetail.Values).ElementAt(0))
                  {
                     RequestOffTypePicker.Items.Add(type.Value);
                  }

                  if ((requestOffTypes.DropDownDetail.Values).ElementAt(0).Count >= 1)
                  {
                     RequestOffTypePicker.SelectedIndex = 1;
                  }
                  else
                  {
                     RequestOffTypePicker.SelectedIndex = 0;
                  }
                  RequestOffTypePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                  // This dictionary's key order must stay aligned with the picker items added
                  // above, because the type ID is looked up both by position and by display text.
                  _requestOffTypeOptions = (requestOffTypes.DropDownDetail.Values).ElementAt(0);
               }
            }
            else
            {
               LogHost.Default.Error($"TORD:GROT error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
               DisplayAlert("Error Loading Page", response.ErrorDescription, "OK");
            }
         }
      }

      private void RemovePendingRequestFromList(string tempID)
      {
         if (!String.IsNullOrWhiteSpace(tempID) && _timeOffRequests != null)
         {
            // SingleOrDefault expects at most one row per TempID, and fresh GUIDs keep that true.
            TimeOffRequest objTimeOffRequest = _timeOffRequests.SingleOrDefault(t => t.TempID.Equals(tempID));
            if (objTimeOffRequest != null)
            {
               _timeOffRequests.Remove(objTimeOffRequest);
            }
         }
      }

      private void UpdateTimeOffRequestInList(TimeOffRequest objTimeOffRequest)
      {
         if (objTimeOffRequest != null &&
             !String.IsNullOrWhiteSpace(objTimeOffRequest.TempID) &&
             _timeOffRequests != null)
         {
            TimeOffRequest timeOffRequest = _timeOffRequests.SingleOrDefault(t => t.TempID.Equals(objTimeOffRequest.TempID));
            if (timeOffRequest != null)
            {
               timeOffRequest.PTOTypeID = objTimeOffRequest.PTOTypeID;
               timeOffRequest.PTOType = objTimeOffRequest.PTOType;
               timeOffRequest.RequestDate = objTimeOffRequest.RequestDate;
               timeOffRequest.Units = objTimeOffRequest.Units;
               timeOffRequest.Comment = objTimeOffRequest.Comment;

               // Refresh the ListView to reflect any changes
               RequestsListView.ItemsSource = null;
               RequestsListView.ItemsSource = _timeOffRequests;
            }
         }
      }

      private async void SubmitRequests()
      {
         bool errorOccurred = false;
         if (SessionVariables.MobileUser != null)
         {
            if (_timeOffRequests != null && _timeOffRequests.Count > 0)
            {
               // TempIDs are copied before the call so that removal after success does not change
               // the collection while it is being enumerated.
               var requestsToRemove = new List<String>();
               var proxy = new TimeOff();
               ApiV2ServiceResponse response;
               foreach (var request in _timeOffRequests)
               {
                  requestsToRemove.Add(request.TempID);
                  request.CompanyID = SessionVariables.MobileUser.CompanyID;
                  request.ModifiedByID = SessionVariables.MobileUser.PersonID;
                  // A null comment is sent as an empty string.
                  request.Comment = string.IsNullOrEmpty(request.Comment) ? "" : request.Comment;
               }

               // Call the API to update the record
               response = proxy.UpdateTimeOffRequestV2(_timeOffRequests.ToList());

               if (response.HttpStatusCode == (long)HttpStatusCode.OK)
               {
                  foreach (var obj in requestsToRemove)
                  {
                     RemovePendingRequestFromList(obj);
                  }
               }
               else
               {
                  LogHost.Default.Error($"TORD:SR error {response.Message}|{response.TimeOffErrorCode}");
                  errorOccurred = true;
               }
               // The service message is shown on success and on failure. The page only closes on
               // success, but ReloadRequests is sent either way.
               await DisplayAlert("Alert", response.Message, "OK");
               if (!errorOccurred)
               {
                  await Navigation.PopAsync();
               }
               MessagingCenter.Send(this, "ReloadRequests");
            }
            else
            {
               // With nothing pending, the user is told so and the page closes without calling the
               // service.
               await DisplayAlert("Alert", "There are no requests to submit.", "OK");
               await Navigation.PopAsync();
            }
         }
      }

      private List<BlackoutDate> GetBlackoutDates(int companyId, DateTime startDate, DateTime endDate)
      {
         var blackoutDates = new List<BlackoutDate>();

         if (SessionVariables.MobileUser != null)
         {
            TimeOff proxy = new TimeOff();
            ServiceResponse response = proxy.GetBlackoutDatesByDateRange(companyId, startDate, endDate);

            if (response.ResponseStatusCode == HttpStatusCode.OK && response.ResponseObject != null)
            {
               blackoutDates = ((BlackoutDateResponse)response.ResponseObject).BlackoutDates;
            }
            else
            {
               LogHost.Default.Error($"TORD:GBD error {response.Error}|{response.ResponseStatusCode} : {response.ErrorDescription}|{response.ResponseDescription}");
               DisplayAlert("Error Loading Blckout Dates", response.ErrorDescription, "OK");
            }
         }

         // On a failed lookup this is an empty list, so after the alert every date in the range is
         // treated as bookable.
         return blackoutDates;
      }

      private ObservableCollection<TimeOffRequest> _timeOffRequests = new ObservableCollection<TimeOffRequest>();
   }
}
