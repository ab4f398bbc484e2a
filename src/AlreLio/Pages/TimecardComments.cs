using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AlreLio.Models;
using AlreLio.BusinessLogic;

namespace AlreLio.Pages
{
	public partial class TimecardComments : ContentPage
	{
		/// <summary>
		/// Holds the last successfully loaded comments. Each successful fetch replaces it; a failed
		/// fetch leaves it unchanged.
		/// </summary>
		List<TimecardComment> lstTimecardComments;

		/// <summary>
		/// Stays 0 when the page is built with the parameterless constructor. In that case
		/// GetComments fetches nothing and a reload does nothing.
		/// </summary>
		private int _PersonID;
		private DateTime _StartDate;
		private DateTime _EndDate;
		private bool isLoading;

		/// <summary>
		/// Stops a second tap from starting another navigation while one is in progress. It is
		/// cleared once PushAsync returns, not when the pushed page closes.
		/// </summary>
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
		/// Initializes a new instance of the <see cref="AlreLio.Pages.TimecardComments"/> class.
		/// </summary>
		public TimecardComments()
		{
			InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, "Back");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AlreLio.Pages.TimecardComments"/> class.
		/// </summary>
		/// <param name="PersonID">Person ID.</param>
		/// <param name="StartDate">Start date.</param>
		/// <param name="EndDate">End date.</param>
		public TimecardComments(int PersonID, DateTime StartDate, DateTime EndDate)
		{
			InitializeComponent();
			NavigationPage.SetBackButtonTitle(this, "Back");

			// ReloadComments reads these fields, so they must be set before the Reload
			// subscription can fire.
			_PersonID = PersonID;
			_StartDate = StartDate;
			_EndDate = EndDate;

			// reload page after saving a comment
			MessagingCenter.Subscribe<TimecardAddComment>(this, "Reload", (sender) => {
				// Only "Reload" messages sent by TimecardAddComment reach here. The page refetches
				// using the stored person and dates.
				ReloadComments();
			});

			// gets and loads comments
			GetComments(PersonID, StartDate, EndDate);
		}

		/// <summary>
		/// Description Raises the page appearing event.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// log user actions
			LogHost.Default.Info("TCCO:A");
			Analytics.TrackEvent(AnalyticsConstants.Pages.TimeCardComments);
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
		/// Description Adds the comment button on clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		async void AddCommentButton_OnClicked(object sender, EventArgs e)
		{
			// Taps that arrive while a push is still pending are dropped.
			if (IsLoading) return;
			IsLoading = true;

			// log user actions
			LogHost.Default.Info("TCCO:ACB");

			// push page
			await Navigation.PushAsync(new TimecardAddComment(_StartDate, _EndDate));

			IsLoading = false;
		}

		/// <summary>
		/// Description Comment on Tapped.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		async void Comment_OnTapped(object sender, EventArgs e)
		{
			if (IsLoading) return;
			IsLoading = true;

			// log user actions
			LogHost.Default.Info("TCCO:COMM");

			TimecardComment objTimecardComment = (TimecardComment)((ListView)sender).SelectedItem;

			// Only comments with a positive TimeclockCommentID open for editing. A missing
			// selection or an ID of zero or less shows the generic alert instead.
			if (objTimecardComment != null && objTimecardComment.TimeclockCommentID > 0)
			{
				// push next page
				await Navigation.PushAsync(new TimecardAddComment(objTimecardComment.TimeclockCommentID, _StartDate, _EndDate));
			}
			else // display error
			{
				// log error
				LogHost.Default.Error("TCCO:COMM objTimecardComment is null");

				await DisplayAlert("Error", "An error occurred", "Okay");
			}

			IsLoading = false;
		}

		/// <summary>
		/// Description Gets the comments given a PersonID, Startdate and Enddate.
		/// </summary>
		/// <param name="PersonID">Person ID.</param>
		/// <param name="StartDate">Start date.</param>
		/// <param name="EndDate">End date.</param>
		private void GetComments(int PersonID, DateTime StartDate, DateTime EndDate)
		{
			// A PersonID of zero or less skips the fetch, and the list keeps whatever it showed
			// before.
			if (PersonID > 0)
			{
				ServiceResponse objResponse = new ServiceResponse();
				BusinessLogic.TimeClock bllTimeclock = new BusinessLogic.TimeClock();
				TimecardCommentResponse lstCommentsResponse = new TimecardCommentResponse();

				// gets all TimecardComments by personID
				objResponse = bllTimeclock.GetCommentsByPerson(PersonID, StartDate, EndDate);

				// if the call to get the Comments is OK and returned data
				if (objResponse.ResponseStatusCode == HttpStatusCode.OK && objResponse.ResponseObject != null)
				{
					// string REST response to get TimecardComments object
					lstCommentsResponse = (TimecardCommentResponse)objResponse.ResponseObject;

					// save list
					lstTimecardComments = lstCommentsResponse.TimecardComments;

					// assign TimecardComments to the ListView
					if (CommentsListView != null)
					{
						// The list is saved even when the view is absent; only the binding is
						// skipped.
						CommentsListView.ItemsSource = lstCommentsResponse.TimecardComments;
					}
				}
				else // display error
				{
					// log error
					LogHost.Default.Error("TCCO:GCOMM error " + objResponse.Error + "|" + objResponse.ResponseStatusCode + " : " + objResponse.ErrorDescription + "|" + objResponse.ResponseDescription);

					// show the error
					DisplayAlert("Error Loading Page", objResponse.ErrorDescription, "OK");
				}
			}
		}

		/// <summary>
		/// Description Reloads the comments.
		/// </summary>
		private void ReloadComments()
		{
			// get and load comments
			GetComments(_PersonID, _StartDate, _EndDate);
		}
	}
}
