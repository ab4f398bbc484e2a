/*
 * Shows the signed-in employee's profile on a read-only page. The constructor fills the labels and
 * image from one synchronous profile request keyed by the session user's PersonID. OnAppearing
 * only writes a log line and an analytics event. IsLoading raises change notices through the
 * page's own PropertyChanged event.
 */
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlreLio.Pages
{
    public partial class MyEmployeeProfile : ContentPage
    {
        bool isLoading;

        /// <summary>
        /// Setting this raises "IsLoading" through the PropertyChanged event declared below, even
        /// when the value has not changed.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public MyEmployeeProfile()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            // The profile loads inside the constructor, and GetEmployeeProfile returns its
            // response directly, so the request has finished before the new page can be pushed.
            LoadMyEmployeeProfile();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Splat.LogHost.Default.Info("MEP:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.EmployeeProfile);
        }

        private void LoadMyEmployeeProfile()
        {
            // With no signed-in user, no request is made and every label keeps the value the XAML
            // gave it.
            if(SessionVariables.MobileUser != null)
            {
                ServiceResponse response = new ServiceResponse();
                Employee employee = new Employee();
                EmployeeProfileResponse profileResponse = new EmployeeProfileResponse();

                response = employee.GetEmployeeProfile(SessionVariables.MobileUser.PersonID);

                // The labels are filled only when the status is OK and an object came back. Any
                // other status, or an OK status with no object, takes the error branch.
                if (response.ResponseStatusCode == System.Net.HttpStatusCode.OK && response.ResponseObject != null)
                {
                    profileResponse = (EmployeeProfileResponse)response.ResponseObject;

                    EmailValueLabel.Text = profileResponse.WorkEmail;
                    WorkPhoneValueLabel.Text = profileResponse.WorkPhone;
                    MobilePhoneValueLabel.Text = profileResponse.MobilePhone;
                    // Blank second and third lines are skipped, and the last line is always "City,
                    // State Zip". For example, lines "A1", blank, blank with city "C", state "S"
                    // and zip "Z" give "A1\nC, S Z".
                    string homeAddress = string.Empty;
                    homeAddress = profileResponse.HomeAddr1;
                    if (!string.IsNullOrWhiteSpace(profileResponse.HomeAddr2))
                        homeAddress += "\n" + profileResponse.HomeAddr2;
                    if (!string.IsNullOrWhiteSpace(profileResponse.HomeAddr3))
                        homeAddress += "\n" + profileResponse.HomeAddr3;
                    homeAddress += "\n" + string.Format("{0}, {1} {2}", profileResponse.HomeCity, profileResponse.StateCode, profileResponse.HomeZipCode);

                    HomeAddressValueLabel.Text = homeAddress; 
                    ProfileImage.Source = profileResponse.ImageFileSource;
                }
                else
                {
                    Splat.LogHost.Default.Error(string.Format("MEP:LMEP error {0}|{1} : {2}|{3}", response.Error, response.ResponseStatusCode, response.ErrorDescription, response.ResponseDescription));
                    // The alert is not awaited because this method is synchronous and runs from
                    // the constructor.
                    DisplayAlert("Error Loading Page", response.ErrorDescription, "OK");
                }
            }
        }
    }
}
