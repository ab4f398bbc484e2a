using AlreLio.ViewModels;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;

namespace AlreLio.Pages
{
    /// <summary>
    /// The support page: device and version details, support codes and the backend choice, all
    /// from InformationViewModel.
    /// </summary>
    public partial class Information : ContentPage
    {
        public Information()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
            BindingContext = new InformationViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LogHost.Default.Info("INFP:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.Information);
        }

        void BackendListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((InformationViewModel)BindingContext).BackendItemSelectedCommand.Execute(e.Item);
        }
    }
}
