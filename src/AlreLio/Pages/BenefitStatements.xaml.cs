/*
 * Lists the signed-in user's benefit statement periods and downloads benefit reports as PDF files,
 * which it saves to the documents folder and opens in a viewer. During construction, SetDisplay
 * reads flags on the session user to decide which controls to show, and it loads the statement
 * list synchronously when statements are enabled. The button and row-tap handlers go through
 * IPermissionService, then call one of two report methods. Each report method runs the service
 * call on a background task, writes the returned bytes to a fixed file name and returns the path,
 * or an empty string on failure. IsLoading keeps a second download from starting while one is in
 * progress.
 */
using AlreLio.BusinessLogic;
using AlreLio.Interfaces;
using AlreLio.Models;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.ComponentModel;
using Splat;

namespace AlreLio.Pages
{
    public partial class BenefitStatements : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsLoading; the click and tap handlers return early while it is true.
        /// </summary>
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
                // The page is its own BindingContext, so this notification lets XAML bindings on
                // IsLoading refresh.
                RaisePropertyChanged("IsLoading");
            }
        }
        
        /// <summary>
        /// Statements from the last successful GetCoveragesRanges, also used as the list view's
        /// ItemsSource.
        /// </summary>
        private List<BenefitStatement> _lstBenefitStatement = new List<BenefitStatement>();

        public BenefitStatements()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
            IsLoading = false;
            // Binding the page to itself exposes properties such as IsLoading to the XAML.
            this.BindingContext = this;
            // Runs during construction, so the statement list is fetched once when the page is
            // built, not again in OnAppearing.
            SetDisplay();
        }
        protected override void OnAppearing()

        {
            base.OnAppearing();
            // Logs a tag and records a page-view analytics event each time the page appears.
            LogHost.Default.Info("BFSP:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.BenefitStatements);

        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private async void MyTotalBenfitsStatementButton_OnClicked(object sender, EventArgs e)
        {
            // Ignores clicks while a download is in progress.
            if (IsLoading)
            {
                return;
            }
            LogHost.Default.Info("BFSP:TBSB");
            
            // The service gets three callbacks: the download work, then two that show alerts,
            // labelled for the no-permission and error cases.
            await DependencyService.Get<IPermissionService>().DoWithStoragePermissionRequest(
          async () => // on Permission
          {
              try
              {
                  // IsLoading is set inside the callback, so it is true only during the fetch, and
                  // the finally block clears it even when the fetch throws.
                  IsLoading = true;
                  string reportFilePath = await GetMyTotalBenfitsStatementReportFile();

                  // An empty path means the request or the file write failed, so the viewer is not
                  // opened.
                  if (!string.IsNullOrWhiteSpace(reportFilePath))
                  {
                      DependencyService.Get<IPdfViewer>().View(reportFilePath);
                  }
              }
              catch (Exception ex)
              {
                  // Exceptions are logged with type, message and stack trace; no alert is shown
                  // for them.
                  LogHost.Default.Error("BFSP:exception GetMyTotalBenfitsStatementReportFile error:" +
                      ex.GetType().Name + ":" + ex.Message + "\n" + ex.StackTrace);
              }
              finally
              {
                  IsLoading = false;
              }
          }, () => // on No Permission
          {
              return this.DisplayAlert("Storage Permission", "We require access to storage to save the Benefit Statment", "OK");
          }, () => // on Error
          {
              return this.DisplayAlert("Storage Denied", "Could not access storage to save PDF.", "OK");
          }
          );
        }
        private async void BenefitsStatementsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = sender as ListView;

            // Returns early when a download is running or no row is selected.
            if (IsLoading || listView.SelectedItem == null)
            {
                return;
            }
            
            var objBenefitStatement = (BenefitStatement)listView.SelectedItem;
            // The statement is captured before the selection is cleared, which removes the row
            // highlight.
            listView.SelectedItem = null;

            if (objBenefitStatement  != null)
            {
                if (SessionVariables.MobileUser != null)
                {
                    Benefits objBenefits = new Benefits();
                    ReportResponse objReportResponse = new ReportResponse();
                    // Missing dates fall back to today, so a statement without dates is requested
                    // for a range that starts and ends today.
                    DateTime effective = objBenefitStatement.EffectiveDate ?? DateTime.Today;
                    DateTime expiration = objBenefitStatement.ExpirationDate ?? DateTime.Today;

                    

                    await DependencyService.Get<IPermissionService>().DoWithStoragePermissionRequest(
          async () => // on Permission
          {
              try
              {
                  IsLoading = true;
                  // Sends the session user's person and company IDs together with the tapped
                  // statement's package ID and DefaultBenefitStatement value.
                  string reportFilePath = await GetBenefitsStatementsReportFile(SessionVariables.MobileUser.PersonID,
                                 SessionVariables.MobileUser.CompanyID,
                                 objBenefitStatement.PackageID,
                                 effective, expiration, objBenefitStatement.DefaultBenefitStatement);

                  if (!string.IsNullOrWhiteSpace(reportFilePath))
                  {
                      DependencyService.Get<IPdfViewer>().View(reportFilePath);
                  }
              }
              catch (Exception ex)
              {
                  LogHost.Default.Error("BFSP:exeption GetBenefitsStatementsReportFile error:" +
                      ex.GetType().Name + ":" + ex.Message + "\n" + ex.StackTrace);
              }
              finally
              {
                  IsLoading = false;
              }
          }, () => // on No Permission
          {
              return this.DisplayAlert("Storage Permission", "We require access to storage to save the Benefit Report", "OK");
          }, () => // on Error
          {
              return this.DisplayAlert("Storage Denied", "Could not access storage to save PDF.", "OK");
          }
          );
                }
            }
        }
        /// <summary>
        /// With no session user nothing changes: both controls stay as the XAML defines them and no
        /// list is loaded.
        /// </summary>
        private void SetDisplay()
        {
            if (SessionVariables.MobileUser != null)
            {
                if (SessionVariables.MobileUser.TotalBenefitsStatement)
                {
                    // A blank name leaves the button with its XAML text.
                    if (!String.IsNullOrWhiteSpace(SessionVariables.MobileUser.TotalBenefitsStatementName))
                        MyTotalBenfitsStatementButton.Text = SessionVariables.MobileUser.TotalBenefitsStatementName;
                }
                else
                {
                    //hide  my total benfits statement
                    MyTotalBenfitsStatementButton.IsVisible = false;
                }
                if (SessionVariables.MobileUser.BenefitStatements)

                {
                    GetCoveragesRanges();
                }
                else
                {
                    //hide benefits statment ranges
                    BenefitsStatementsListView.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// The service call is synchronous and runs on the calling thread, which is the UI thread
        /// during construction; PersonID is sent with the flag true.
        /// </summary>
        private void GetCoveragesRanges()
        {
            if (SessionVariables.MobileUser != null)
            {
                Benefits objBenefits = new Benefits();
                ServiceResponse objBenefitStatementsResponse = new ServiceResponse();
                BenefitStatementResponse objLBenefitStatementResonse = new BenefitStatementResponse();


                objBenefitStatementsResponse = objBenefits.GetCoveragesRanges(SessionVariables.MobileUser.PersonID, true);

                if (objBenefitStatementsResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK
                        && objBenefitStatementsResponse.ResponseObject != null)
                {
                    objLBenefitStatementResonse = (BenefitStatementResponse)objBenefitStatementsResponse.ResponseObject;
                    _lstBenefitStatement = objLBenefitStatementResonse.BenefitStatements;
                    if (BenefitsStatementsListView != null)
                    {
                        BenefitsStatementsListView.ItemsSource = _lstBenefitStatement;
                    }
                }
                else
                {
                    LogHost.Default.Error(string.Format("BFSP:GCR, {0} : {1}", objBenefitStatementsResponse.ResponseStatusCode, objBenefitStatementsResponse.ResponseDescription));
                    // The alert is not awaited, so construction continues while it is shown.
                    this.DisplayAlert("Error Loading Page", objBenefitStatementsResponse.ErrorDescription, "OK");
                }
            }
        }

        /// <summary>
        /// Requests the total report with package ID 0, for a range from today to nine months
        /// ahead; AddMonths clamps the day, so a request made on the 31st ends on the last day of
        /// the target month.
        /// </summary>
        private async Task<string> GetMyTotalBenfitsStatementReportFile()
        {
            var cdslist = new List<DateTime>();
            string filePath = string.Empty;

            if (SessionVariables.MobileUser != null)
            {
                ServiceResponse objServiceResponse = null;
                Benefits objBenefits = new Benefits();
                ReportResponse objReportdata = new ReportResponse();
                DateTime EffDate = DateTime.Today;
                DateTime ExpDate = DateTime.Today.AddMonths(9); // to set for next 9 months

                // Task.Run keeps the blocking service call off the UI thread, and the await
                // resumes on the page's context before DisplayAlert is called.
                objServiceResponse =
                    await Task.Run(() => objBenefits.GetTotalBenfitsStatementReport(
                            SessionVariables.MobileUser.PersonID, SessionVariables.MobileUser.CompanyID,
                            0,
                            EffDate, ExpDate));//pkgID =0

                if (objServiceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK
                        && objServiceResponse.ResponseObject != null)
                {

                    objReportdata = (ReportResponse)objServiceResponse.ResponseObject;
                    IFileManipulator FileManipulation = DependencyService.Get<IFileManipulator>();

                    // The analytics event is recorded before the write, so it counts downloads
                    // whose file write later fails.
                    Analytics.TrackEvent(AnalyticsConstants.Actions.TotalBenefitsPdfDownloaded);
                    // Uses a fixed file name, so each download overwrites the previous total
                    // report.
                    filePath = Path.Combine(FileManipulation.GetMyDocumentsPath(), "totalBenefitStatement.pdf");
                    // A failed write clears the path so the caller skips the viewer.
                    if (!FileManipulation.WriteAllBytes(filePath, objReportdata.ReportData))
                    {
                        filePath = string.Empty;
                    }
                }
                else
                {
                    LogHost.Default.Error(string.Format("BFSP:error totalBenefitStatement.pdf, {0} : {1}", objServiceResponse.ResponseStatusCode
                        , objServiceResponse.ResponseDescription));

                    // The alert is awaited, so the empty path is returned only after the user
                    // dismisses it.
                    await this.DisplayAlert("Alert", "An error occurred while submitting request(s).\n" +
                        "Please review and try again.", "OK");
                }
            }

            // Empty when there is no session user, when the service fails, or when the write
            // fails; exceptions reach the caller's catch.
            return filePath;
        }

        /// <summary>
        /// Follows the same flow as GetMyTotalBenfitsStatementReportFile for a single statement.
        /// The IDs arrive as arguments, but the method still returns empty when the session user is
        /// null.
        /// </summary>
        private async Task<string> GetBenefitsStatementsReportFile(int personID, int companyID, int benefitsPackageID,
            DateTime effectiveDate, DateTime expirationDate, int defaultBenefitStatement)
        {

            string filePath = string.Empty;

            if (SessionVariables.MobileUser != null)
            {
                Benefits objBenefits = new Benefits();

                ServiceResponse objServiceResponse;

                ReportResponse reportResponse = new ReportResponse();

                objServiceResponse = await Task.Run(() => objBenefits.GetBenfitsStatementReport(personID, companyID, benefitsPackageID, effectiveDate, expirationDate, defaultBenefitStatement));

                if (objServiceResponse.ResponseStatusCode == System.Net.HttpStatusCode.OK
                    && objServiceResponse.ResponseObject != null)
                {
                    Analytics.TrackEvent(AnalyticsConstants.Actions.BenefitsPdfDownloaded);
                    reportResponse = (ReportResponse)objServiceResponse.ResponseObject;
                    IFileManipulator FileManipulation = DependencyService.Get<IFileManipulator>();
                    // This name is separate from the total report file, so the two downloads do
                    // not overwrite each other.
                    filePath = Path.Combine(FileManipulation.GetMyDocumentsPath(), "benefitsStatement.pdf");
                    if (!FileManipulation.WriteAllBytes(filePath, reportResponse.ReportData))
                    {
                        filePath = string.Empty;
                    }

                }
                else
                {
                    LogHost.Default.Error(string.Format("BFSP:error benefitsStatement.pdf, {0} : {1}", objServiceResponse.ResponseStatusCode, objServiceResponse.ResponseDescription));
                    await this.DisplayAlert("Alert", "An error occurred while submitting request(s).\n" +
                        "Please review and try again.", "OK");
                }
            }

            return filePath;
        }
    }
}
