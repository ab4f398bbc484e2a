/*
 * A page that lists the user's pay stubs for a year chosen in a picker and opens a tapped stub as
 * a PDF. The constructor fills the picker from Lookups.GetYearOptions and then loads stubs from
 * Employee.GetPayStubsByDate, starting on January 1 of the chosen year. IsLoading works as a guard
 * in two places. It is held during the picker's selection in code, so the change handler does not
 * reload, and during a PDF download, so repeated taps are ignored. Both loads do nothing when
 * SessionVariables.MobileUser is null. The year and list calls run on the UI thread; only the
 * report fetch runs through Task.Run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlreLio.BusinessLogic;
using AlreLio.Interfaces;
using AlreLio.Models;
using AlreLio.ViewModels;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlreLio.Pages
{
    public partial class PaycheckStubs : INotifyPropertyChanged
    {
        /// <summary>
        /// Maps each option key to its picker text; LoadPayStubs uses the key as the year number.
        /// It is filled only after the picker items are added.
        /// </summary>
        private Dictionary<int, string> _yearOptions;
        /// <summary>
        /// Holds the most recent list returned by GetPayStubsByDate.
        /// </summary>
        private List<PayStub> _lstPayStubs;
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
                this.RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public PaycheckStubs()
        {
            InitializeComponent();
            IsLoading = false;
            BindingContext = this;
            NavigationPage.SetBackButtonTitle(this, "Back");
            // GetYearOptions must run first: LoadPayStubs needs the picker items and _yearOptions
            // to find a year, and without them startDate stays today.
            GetYearOptions();
            LoadPayStubs();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LogHost.Default.Info("PCSB:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.PaycheckStubs);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed is not null)
            {
                changed(this, new PropertyChangedEventArgs(propName));
            }
        }

        void YearPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Reloading is skipped while IsLoading is set, which covers the selection
            // GetYearOptions makes in code and an active PDF download.
            if (IsLoading == false)
            {
                LoadPayStubs();
            }
        }
        async void PayStubListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = sender as ListView;

            if (IsLoading || listView.SelectedItem is null)
            {
                return;
            }

            try
            {
                IsLoading = true;
                Analytics.TrackEvent(AnalyticsConstants.Actions.PayStubPdfDownloaded);

                PayStub objPayStub = (PayStub)listView.SelectedItem;
                // Clearing the selection lets a later tap on the same row select it again.
                listView.SelectedItem = null;

                if (objPayStub is not null && SessionVariables.MobileUser is not null)
                {
                    Employee objEmployee = new Employee();
                    // The first delegate does the download once storage permission is available;
                    // the other two only show the permission alerts.
                    await DependencyService.Get<IPermissionService>().DoWithStoragePermissionRequest(
                        async () =>
                        {
                            ServiceResponse serviceResponse = new ServiceResponse();
                            ReportResponse reportResponse = new ReportResponse();

                            // Task.Run moves the blocking report request off the UI thread.
                            serviceResponse = await Task.Run(() =>
                                objEmployee.GetPayStubReport(objPayStub.PersonID, objPayStub.CompanyID, objPayStub.PayPeriodStart,
                                    objPayStub.PayPeriodEnd, objPayStub.Indicator, objPayStub.CheckNumber, objPayStub.PayDate, objPayStub.DataStub));

                            if (serviceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK && serviceResponse.ResponseObject is not null)
                            {
                                reportResponse = (ReportResponse)serviceResponse.ResponseObject;

                                var iFileManipulator = DependencyService.Get<IFileManipulator>();

                                // The file name is fixed, so each download replaces the previous
                                // paystub.pdf.
                                string outputPath = Path.Combine(iFileManipulator.GetMyDocumentsPath(), "paystub.pdf");
                                if (!iFileManipulator.WriteAllBytes(outputPath, reportResponse.ReportData))
                                {
                                    // A failed write clears the path, which sends control to the
                                    // error alert below.
                                    outputPath = string.Empty;
                                }

                                if (!string.IsNullOrWhiteSpace(outputPath))
                                {
                                    DependencyService.Get<IPdfViewer>().View(outputPath);
                                }
                                else
                                {
                                    await DisplayAlert("Alert", "An error occurred while submitting request(s).\nPlease review and try again.", "OK");
                                }
                            }
                            else
                            {
                                // A failed report request is only logged; the user gets no alert.
                                LogHost.Default.Error($"PCSB:PSLV error {serviceResponse.Error}|{serviceResponse.ResponseStatusCode} : {serviceResponse.ErrorDescription}|{serviceResponse.ResponseDescription}");

                            }
                        },
                        () => DisplayAlert("Storage Permission", "We require access to storage to save the PayStub PDF file", "OK"),
                        () => DisplayAlert("Storage Denied", "Could not access storage to save PDF.", "OK")
                    );
                }
            }
            finally
            {
                // IsLoading is reset even when permission is refused or the download throws.
                IsLoading = false;
            }
        }

        void GetYearOptions()
        {
            if (SessionVariables.MobileUser is not null)
            {
                ServiceResponse serviceResponse = new ServiceResponse();
                Lookups lookups = new Lookups();
                DropdownDataResponse dropdownDataResponse = new DropdownDataResponse();

                serviceResponse = lookups.GetYearOptions(SessionVariables.MobileUser.CompanyID);

                if (serviceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK && serviceResponse.ResponseObject is not null)
                {
                    dropdownDataResponse = (DropdownDataResponse)serviceResponse.ResponseObject;

                    if (YearPicker is not null)
                    {
                        // The first list in DropDownDetail is used as the year list; its values
                        // become the picker items in order.
                        foreach (KeyValuePair<int, string> yearOption in dropdownDataResponse.DropDownDetail.Values.ElementAt(0))
                        {
                            YearPicker.Items.Add(yearOption.Value);
                        }

                        // IsLoading is held around the SelectedIndex change so the change handler
                        // does not load stubs before _yearOptions is set; the constructor then
                        // calls LoadPayStubs itself.
                        IsLoading = true;
                        if (dropdownDataResponse.DropDownDetail.Values.ElementAt(0).Count >= 1)
                        {
                            YearPicker.SelectedIndex = 1;
                        }
                        else
                        {
                            YearPicker.SelectedIndex = 0;
                        }

                        IsLoading = false;
                        YearPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                        _yearOptions = dropdownDataResponse.DropDownDetail.Values.ElementAt(0);
                    }
                }
                else
                {
                    LogHost.Default.Error($"PCSB:GYO error {serviceResponse.Error}|{serviceResponse.ResponseStatusCode} : {serviceResponse.ErrorDescription}|{serviceResponse.ResponseDescription}");
                    // The alert is not awaited, so the constructor goes on while it is shown.
                    DisplayAlert("Error Loading Page", serviceResponse.ErrorDescription, "OK");
                }
            }
        }

        void LoadPayStubs()
        {
            int year = 0;
            DateTime startDate = DateTime.Today;            

            if (YearPicker is not null && YearPicker.Items.Count > 0)
            {
                // The selected text is mapped back to its key; if several keys share that text,
                // First takes the first. Example: a selected item whose entry has key K gives year
                // K, and then startDate is January 1 of K. Text that is not found gives 0, and
                // startDate stays today.
                year = _yearOptions is not null && _yearOptions.Values.Contains(YearPicker.Items[YearPicker.SelectedIndex])
                    ? _yearOptions.First(x => x.Value.Equals(YearPicker.Items[YearPicker.SelectedIndex])).Key : 0;

                if (year > 0)
                {
                    // The text reads as January 1 whether the culture puts the month or the day
                    // first; if the helper rejects it, startDate falls back to today.
                    string startDateString = string.Format("01/01/{0}", year.ToString());
                    startDate = Helper.IsDateTime(startDateString) ? Convert.ToDateTime(startDateString) : DateTime.Today;
                }
            }

            // The list is emptied before the request, so stubs from the previous year disappear
            // even if the request fails.
            PayStubListView.ItemsSource = new List<PayStub>();
            if (SessionVariables.MobileUser is not null)
            {
                ServiceResponse serviceResponse = new ServiceResponse();

                Employee employeeWebService = new Employee();
                PayStubResponse payStubResponse = new PayStubResponse();
                // Only the start date is sent; the range of stubs returned is decided by the
                // service.
                serviceResponse = employeeWebService.GetPayStubsByDate(SessionVariables.MobileUser.PersonID, startDate);

                if (serviceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK && serviceResponse.ResponseObject is not null)
                {
                    payStubResponse = (PayStubResponse)serviceResponse.ResponseObject;
                    _lstPayStubs = payStubResponse.PayStubs;

                    if (PayStubListView is not null)
                    {
                        PayStubListView.ItemsSource = payStubResponse.PayStubs;
                    }
                }
                else
                {
                    LogHost.Default.Error($"PCSB:LPS error {serviceResponse.Error}|{serviceResponse.ResponseStatusCode} : {serviceResponse.ErrorDescription}|{serviceResponse.ResponseDescription}");
                    // As in GetYearOptions, the alert is not awaited.
                    DisplayAlert("Error Loading Page", serviceResponse.ErrorDescription, "OK");
                }
            }
        }
    }
}
