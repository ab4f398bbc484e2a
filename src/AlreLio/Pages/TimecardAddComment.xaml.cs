/*
 * Adds, edits or deletes one timecard comment, with its date limited to a pay period. The
 * parameterless and two-date constructors open an empty add page with Delete hidden. The
 * three-argument constructor also loads an existing comment by record ID into _TimecardComment,
 * and the editor and date picker. Save and Delete send that comment's ID, or 0 when none is
 * loaded. On success they send a "Reload" message before popping the page. Failed responses are
 * logged and reported in an alert.
 */
using System;
using System.Linq;
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace AlreLio.Pages
{
    public partial class TimecardAddComment : ContentPage
    {
        /// <summary>
        /// Set only by GetComment after a successful load, and null on an add page. Both buttons
        /// read its ID from here.
        /// </summary>
        TimecardComment _TimecardComment;

        bool isLoading;

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public TimecardAddComment()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            DeleteButton.IsVisible = false;
        }

        public TimecardAddComment(DateTime periodStartDate, DateTime periodEndDate)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            // Delete stays hidden on an add page because there is no loaded comment to remove.
            DeleteButton.IsVisible = false;
            CommentDatePicker.MinimumDate = periodStartDate;
            CommentDatePicker.MaximumDate = periodEndDate;
            // The default date is today when the period contains today. Otherwise it is the
            // period's start date, whether the period lies ahead or has ended. For a period from
            // day 1 to day 14, with today on day 20, the last branch picks day 1.
            if (periodStartDate <= DateTime.Now.Date && periodEndDate >= DateTime.Now.Date)
                CommentDatePicker.Date = DateTime.Now;
            else if (periodStartDate >= DateTime.Now.Date)
                CommentDatePicker.Date = periodStartDate;
            else if (DateTime.Now.Date >= periodEndDate)
                CommentDatePicker.Date = periodStartDate;
        }

        public TimecardAddComment(int recordID, DateTime periodStartDate, DateTime periodEndDate)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            CommentDatePicker.MinimumDate = periodStartDate;
            CommentDatePicker.MaximumDate = periodEndDate;
            if (periodStartDate <= DateTime.Now.Date && periodEndDate >= DateTime.Now.Date)
                CommentDatePicker.Date = DateTime.Now;
            else if (periodStartDate >= DateTime.Now.Date)
                CommentDatePicker.Date = periodStartDate;
            else if (DateTime.Now.Date >= periodEndDate)
                CommentDatePicker.Date = periodStartDate;

            // The loaded comment's own date replaces the default above. A recordID of zero or less
            // loads nothing, and the page then acts as an add page.
            GetComment(recordID);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Splat.LogHost.Default.Info("TCAC:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.TimeCardAddComment);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        async void SaveButton_OnClicked(object sender, EventArgs e)
        {
            if(SessionVariables.MobileUser != null)
            {
                ServiceResponse response = new ServiceResponse();
                TimeClock timeClock = new TimeClock();
                // 0 when no comment was loaded, and the same update call is made in both cases.
                int commentID = _TimecardComment != null ? _TimecardComment.TimeclockCommentID : 0;

                response = timeClock.UpdateTimeClockComment(commentID, SessionVariables.MobileUser.PersonID, CommentEditor.Text, CommentDatePicker.Date, SessionVariables.MobileUser.PersonID);

                // Only a 204 No Content response counts as saved. A 200 with a body still takes
                // the failure branch.
                if (response.ResponseStatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                {
                    await DisplayAlert("Alert", "Record Saved Successfully.", "OK");
                    // "Reload" is sent before the pop, so subscribers that listen for this sender
                    // type can refresh before the page is removed.
                    MessagingCenter.Send(this, "Reload");
                    await Navigation.PopAsync();
                }
                else
                {
                    Splat.LogHost.Default.Error(string.Format("TCAC:SAVB error {0}|{1} : {2}|{3}", response.Error, response.ResponseStatusCode, response.ErrorDescription, response.ResponseDescription));
                    await DisplayAlert("Alert", "Record Failed To Save Successfully.", "OK");
                }
            }
        }

        /// <summary>
        /// This handler is not async, so the alert and PopAsync are started but not awaited. The
        /// page may start popping while the alert is still shown.
        /// </summary>
        void DeleteButton_OnClicked(object sender, EventArgs e)
        {
            if(SessionVariables.MobileUser != null)
            {
                ServiceResponse response = new ServiceResponse();
                TimeClock timeClock = new TimeClock();
                int commentID = _TimecardComment != null ? _TimecardComment.TimeclockCommentID : 0;

                response = timeClock.DeleteTimeClockComment(commentID, SessionVariables.MobileUser.PersonID);

                // As with Save, only a 204 No Content response counts as success.
                if (response.ResponseStatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                {
                    DisplayAlert("Alert", "Record Deleted Successfully.", "OK");
                    MessagingCenter.Send(this, "Reload");
                    Navigation.PopAsync();
                }
                else
                {
                    Splat.LogHost.Default.Error(string.Format("TCAC:DELB error {0}|{1} : {2}|{3}", response.Error, response.ResponseStatusCode, response.ErrorDescription, response.ResponseDescription));
                    DisplayAlert("Alert", "Record Failed To Delete Successfully.", "OK");
                }
            }
        }

        async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            // Pops only when a TimecardAddComment is on the navigation stack. It pops the top
            // page, so this page is expected to be on top.
            var page = Navigation.NavigationStack.FirstOrDefault(x => x.GetType() == typeof(TimecardAddComment));

            if (page != null)
                await Navigation.PopAsync();
        }

        private void GetComment(int recordID)
        {
            // A recordID of zero or less makes no request and leaves _TimecardComment null.
            if(recordID > 0)
            {
                ServiceResponse response = new ServiceResponse();
                TimeClock timeClock = new TimeClock();
                TimecardComment comment = new TimecardComment();

                response = timeClock.GetTimeClockCommentByID(recordID);

                if (response.ResponseStatusCode == System.Net.HttpStatusCode.OK && response.ResponseObject != null)
                {
                    comment = (TimecardComment)response.ResponseObject;

                    _TimecardComment = comment;
                    // The comment's CreatedDate becomes the picker date. A value outside the
                    // period bounds set earlier is limited by the picker's minimum and maximum.
                    CommentDatePicker.Date = comment.CreatedDate;
                    CommentEditor.Text = comment.Comment;
                }
                else
                {
                    Splat.LogHost.Default.Error(string.Format("TCAC:GECO error {0}|{1} : {2}|{3}", response.Error, response.ResponseStatusCode, response.ErrorDescription, response.ResponseDescription));
                    // The alert is not awaited because this runs synchronously from the
                    // constructor.
                    DisplayAlert("Error Loading Page", response.ErrorDescription, "OK");
                }
            }
        }

    }
}
