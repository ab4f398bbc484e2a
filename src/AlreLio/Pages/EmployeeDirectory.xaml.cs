/*
 * Searches the company's employee directory by first name, last name, position and department. The
 * constructor loads department and position lookups synchronously and fills two pickers with
 * names, keeping the id-to-name dictionaries. On search, each picker's selected text is mapped
 * back to an id (0 when it can't be matched), and PerformSearch binds the results to the list.
 * Tapping a phone or email label passes a tel: or mailto: URI to the platform.
 */
using AlreLio.BusinessLogic;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlreLio.Pages
{
    public partial class EmployeeDirectory : ContentPage
    {
        /// <summary>
        /// Id-to-name map for positions, taken from the lookup response; it stays null if loading
        /// fails, and the search then sends position 0.
        /// </summary>
        private Dictionary<int, string> _positions;
        /// <summary>
        /// Id-to-name map for departments; it stays null if loading fails, and the search then
        /// sends department 0.
        /// </summary>
        private Dictionary<int, string> _departments;
        private bool isLoading;

        /// <summary>
        /// Set to true around the synchronous search in the click handler, which returns early
        /// while it is true.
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

        private List<EmployeeDirectoryInfo> _EmployeeDirectoryInfoListings = new List<EmployeeDirectoryInfo>();

        public EmployeeDirectory()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
            // Departments load before positions, and each is a blocking service call made inside
            // the constructor.
            LoadDepartmentOptions();
            LoadPostionOptions();
        }
        protected override void OnAppearing()

        {
            base.OnAppearing();
            // Logs a tag and records a page-view analytics event each time the page appears.
            LogHost.Default.Info("EMPD:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.EmployeeDirectory);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        private void SearchDirectoryButton_OnClicked(object sender, EventArgs e)

        {
            string firstname = string.Empty;
            string lastname = string.Empty;
            int positionid = 0;
            int departmentid = 0;

            if (IsLoading)
            {
                return;
            }
            IsLoading = true;

            LogHost.Default.Info("EMPD:SDB");


            if (PostionPicker != null && PostionPicker.Items.Count > 0)
            {


                // The picker holds only names, so the id comes from a reverse lookup: the first
                // entry whose value equals the selected text. With {3:"Sales", 7:"Sales"}, either
                // Sales row sends 3.
                positionid = _positions != null && _positions.Values.Contains(PostionPicker.Items[PostionPicker.SelectedIndex]) ?
                    _positions.First(x => x.Value.Equals(PostionPicker.Items[PostionPicker.SelectedIndex])).Key : 0;
            }
            if (DepartmentPicker != null && DepartmentPicker.Items.Count > 0)
            {
                departmentid = _departments != null && _departments.Values.Contains(DepartmentPicker.Items[DepartmentPicker.SelectedIndex]) ?
                    _departments.First(x => x.Value.Equals(DepartmentPicker.Items[DepartmentPicker.SelectedIndex])).Key : 0;
            }
            // Entry text is passed as it is, and may be null when nothing was typed.
            if (FirstNameEntry != null)
            {
                firstname = FirstNameEntry.Text;
            }
            if (LastNameEntry != null)
            {
                lastname = LastNameEntry.Text;
            }

            // Runs synchronously, so IsLoading is cleared only after the results are bound.
            PerformSearch(firstname, lastname, positionid, departmentid);

            IsLoading = false;
        }
        private void PhoneNumber_OnTapped(object sender, EventArgs e)
        {
            // The tap gesture sits on Labels, and the label's displayed text is used as the
            // number.
            Label tappedLabel = (Label)sender;
            if (tappedLabel != null)
            {
                if (!string.IsNullOrWhiteSpace(tappedLabel.Text))
                {
                    // The text goes into the tel: URI without reformatting, and the platform
                    // handles the dialing.
                    Device.OpenUri(new Uri(string.Format("tel:{0}", tappedLabel.Text)));
                }
            }
        }
        private void Email_OnTapped(object sender, EventArgs e)
        {
            Label tappedLabel = (Label)sender;
            if (tappedLabel != null)
            {
                if (!string.IsNullOrWhiteSpace(tappedLabel.Text))
                {
                    // The label text goes into the mailto: URI as it stands.
                    Device.OpenUri(new Uri(string.Format("mailto:{0}", tappedLabel.Text)));
                }
            }
        }

        /// <summary>
        /// Uses the first dictionary in DropDownDetail as the position map, adds its names to the
        /// picker in the dictionary's enumeration order, preselects the first name and stores the
        /// map.
        /// </summary>
        private void LoadPostionOptions()
        {
            if (SessionVariables.MobileUser != null)
            {
                ServiceResponse objServiceResponse = new ServiceResponse();
                Lookups objLookups = new Lookups();
                DropdownDataResponse objDropdownDataResponse = new DropdownDataResponse();

                objServiceResponse = objLookups.GetAllCompanyPositions(SessionVariables.MobileUser.CompanyID);

                if (objServiceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK
                    && objServiceResponse.ResponseObject != null)
                {
                    objDropdownDataResponse = ((DropdownDataResponse)objServiceResponse.ResponseObject);

                    if (PostionPicker != null)
                    {
                        foreach (KeyValuePair<int, string> dropdownData in objDropdownDataResponse.DropDownDetail.Values.ElementAt(0))
                        {
                            PostionPicker.Items.Add(dropdownData.Value);
                        }
                        if (objDropdownDataResponse.DropDownDetail.Values.ElementAt(0).Count >= 0)
                        {
                            PostionPicker.SelectedIndex = 0;
                        }

                        PostionPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                        // Stored only when the picker exists, so the map and the picker items
                        // always come from the same dictionary.
                        _positions = objDropdownDataResponse.DropDownDetail.Values.ElementAt(0);
                    }
                }
                else
                {
                    LogHost.Default.Error(string.Format("EMPD:LPO {0}|{1} : {2}|{3}", objServiceResponse.ResponseStatusCode,
                        objServiceResponse.Error, objServiceResponse.ResponseDescription, objServiceResponse.ErrorDescription));
                    // The alert is not awaited, so construction continues while it is shown.
                    this.DisplayAlert("Error Loading Page", objServiceResponse.ErrorDescription, "OK");
                }
            }
        }
        /// <summary>
        /// Mirrors LoadPostionOptions for departments, using the company departments lookup.
        /// </summary>
        private void LoadDepartmentOptions()
        {
            if (SessionVariables.MobileUser != null)
            {
                ServiceResponse objServiceResponse = new ServiceResponse();
                Lookups objLookups = new Lookups();
                DropdownDataResponse objDropdownDataResponse = new DropdownDataResponse();

                objServiceResponse = objLookups.GetCompanyDepartments(SessionVariables.MobileUser.CompanyID);

                if (objServiceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK
                    && objServiceResponse.ResponseObject != null)
                {

                    objDropdownDataResponse = ((DropdownDataResponse)objServiceResponse.ResponseObject);

                    if (DepartmentPicker != null)
                    {
                        foreach (KeyValuePair<int, string> dropdownData in objDropdownDataResponse.DropDownDetail.Values.ElementAt(0))
                        {
                            DepartmentPicker.Items.Add(dropdownData.Value);
                        }
                        if (objDropdownDataResponse.DropDownDetail.Values.ElementAt(0).Count >= 0)
                        {
                            DepartmentPicker.SelectedIndex = 0;
                        }

                        DepartmentPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                        _departments = objDropdownDataResponse.DropDownDetail.Values.ElementAt(0);
                    }
                }
                else
                {
                    LogHost.Default.Error(string.Format("EMPD:LDO {0}|{1} : {2}|{3}", objServiceResponse.ResponseStatusCode,
                        objServiceResponse.Error, objServiceResponse.ResponseDescription, objServiceResponse.ErrorDescription));
                    this.DisplayAlert("Error Loading Page", objServiceResponse.ErrorDescription, "OK");
                }
            }
        }
        private void PerformSearch(string firstname, string lastname, int position, int department)
        {
            if (SessionVariables.MobileUser != null)
            {
                ServiceResponse objServiceResponse = new ServiceResponse();
                Employee objEmployee = new Employee();
                EmployeeDirectoryInfoResponse objEmployeeDirectoryInfoResponse = new EmployeeDirectoryInfoResponse();

                // The service takes department before position, the reverse of this method's
                // parameter order.
                objServiceResponse = objEmployee.GetEmployeeDirectorySearch
                    (SessionVariables.MobileUser.CompanyID, firstname, lastname, department, position);

                if (objServiceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK
                        && objServiceResponse.ResponseObject != null)
                {
                    objEmployeeDirectoryInfoResponse = (EmployeeDirectoryInfoResponse)objServiceResponse.ResponseObject;
                    if (EmployeeListView != null)
                    {
                        _EmployeeDirectoryInfoListings = objEmployeeDirectoryInfoResponse.EmployeeDirectoryListings;
                        // Replaces the list's ItemsSource; a failed search leaves the previous
                        // results on screen.
                        EmployeeListView.ItemsSource = _EmployeeDirectoryInfoListings;
                    }
                }
                else
                {
                    LogHost.Default.Error(string.Format("EMPD:PS {0}|{1} : {2}|{3}", objServiceResponse.ResponseStatusCode,
                        objServiceResponse.Error, objServiceResponse.ResponseDescription, objServiceResponse.ErrorDescription));
                    // The alert is not awaited, so the click handler returns and clears IsLoading
                    // while it is shown.
                    this.DisplayAlert("Error Loading Page", objServiceResponse.ErrorDescription, "OK");

                }
            }
        }

    }
}
