/*
 * Builds the home screen: a logo, an accordion of menu sections chosen from the signed-in user's
 * session flags, and a Support button that opens the Information page. The constructor calls
 * GetMenuItems, which creates one ListView per section and wires each list's ItemTapped to
 * OnListItemClicked. That handler maps the tapped item's DataValue to a page and pushes it.
 * IsLoading is the shared state that makes the handler ignore taps while a push is in progress.
 * OnAppearing collapses the accordion sections each time the page is shown, so coming back from a
 * pushed page shows them folded.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using AlreLio.Controls;
using Splat;

namespace AlreLio.Pages
{
    public partial class Homepage : ContentPage
    {
        /// <summary>
        /// Backing field for IsLoading; it is true from the start of a handled tap in
        /// OnListItemClicked until the navigation await finishes.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the new value
        /// equals the old one.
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
        /// Kept as a field so OnAppearing can reach the accordion's inner layout after
        /// construction.
        /// </summary>
        Accordion vAccordionControl;
        public Homepage()
        {
            InitializeComponent();
            Title = "My Homepage";
            NavigationPage.SetBackButtonTitle(this, "Back");
            Image infinityLogo = new Image()
            {
                HeightRequest = 150,
                WidthRequest = this.Bounds.Width,
                HorizontalOptions = LayoutOptions.Fill
            };
            // The user's own logo is used only when both MobileUser and its Logo are non-null; any
            // other case falls back to the bundled image file.
            if(SessionVariables.MobileUser != null && SessionVariables.MobileUser.Logo != null)
            {
                infinityLogo.Source = SessionVariables.MobileUser.LogoImageSource;
                infinityLogo.Aspect = Aspect.AspectFit;
            }
            else
            {
                infinityLogo.Source = ImageSource.FromFile("LandeLin_Logo.png");
                infinityLogo.Aspect = Aspect.AspectFit;
            }

            // The sections are built first, passed to the accordion, and DataBind is called on it
            // before it is placed in the page layout.
            List<AccordionSource> lsTest = GetMenuItems();
            vAccordionControl = new Accordion(lsTest);
            vAccordionControl.DataBind();
            Button optionsBtn = new Button
            {
                Text = "Support",
                TextColor = Color.Blue,
                FontSize = 12,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4, 0, 4, 0),
                Margin = new Thickness(12),
                HeightRequest=25,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.End,false)
            };
            optionsBtn.Clicked += OptionsButton_Clicked;
            // Children are stacked top to bottom in the order added: logo, accordion, spacer,
            // Support button.
            StackLayout vMainLayout = new StackLayout();

            vMainLayout.Children.Add(infinityLogo);
            vMainLayout.Children.Add(vAccordionControl);
            // This spacer expands vertically and takes the leftover height, which pushes the
            // Support button to the bottom of the page.
            vMainLayout.Children.Add(new BoxView { VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true ), BackgroundColor = Color.Transparent });

            vMainLayout.Children.Add(optionsBtn);

            Content = vMainLayout;
        }

        /// <summary>
        /// The handler is async void because it is an event handler. The Information page is pushed
        /// onto the navigation stack, so Back returns here.
        /// </summary>
        private async void OptionsButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Information());
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When nothing has subscribed, the event is null and no notification is sent.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        private async void OnListItemClicked(object sender, ItemTappedEventArgs e)
        {
            // This is a re-entry guard. If a second tap arrives while the first tap's PushAsync is
            // still awaited, it returns at once, so a double tap does not push two pages.
            if (IsLoading)
            {
                return;
            }
            IsLoading = true;
            // The as-cast yields null for any item that is not a MenuItemObject. The switch is
            // then skipped and only IsLoading is reset.
            var menuItem = e.Item as MenuItemObject;
            if (menuItem != null)
            {
                switch (menuItem.DataValue)
                {
                    case "ViewManageTime":
                        if (SessionVariables.MobileUser != null)
                        {
                            // For example, AllowMobilePunch false goes to Timecards, and
                            // TimeStyleID 5 goes to Timecards even when mobile punch is allowed.
                            if ((SessionVariables.MobileUser.AllowMobilePunch == false) || SessionVariables.MobileUser.TimeStyleID.Equals(5))
                            {
                                await Navigation.PushAsync(new Pages.Timecards());
                                // This break leaves the whole switch, so the TimeAndAttendance
                                // push below is skipped.
                                break;
                            }
                        }
                        // This line is reached when MobileUser is null, or when the user allows
                        // mobile punch and TimeStyleID is not 5. A DataValue that matches no case
                        // pushes nothing.
                        await Navigation.PushAsync(new Pages.TimeAndAttendance());
                        break;
                    case "ViewRequestTimeOff":
                        await Navigation.PushAsync(new Pages.TimeOffSummary());
                        break;
                    case "BenefitStatements":
                        await Navigation.PushAsync(new Pages.BenefitStatements());
                        break;
                    case "PaycheckStubs":
                        await Navigation.PushAsync(new Pages.PaycheckStubs());
                        break;
                    case "EmployeeDirectory":
                        await Navigation.PushAsync(new Pages.EmployeeDirectory());
                        break;
                    case "MyProfile":
                        await Navigation.PushAsync(new Pages.MyEmployeeProfile());
                        break;
                }
                ((ListView)sender).SelectedItem = null;
            }
            // IsLoading is cleared only after the awaited push returns, so taps are accepted again
            // from this point.
            IsLoading = false;
        }
        /// <summary>
        /// When the page is loaded, collapse all the existing Rows if found by default.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LogHost.Default.Info("HMP:A");
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AnalyticsConstants.Pages.MainScreen);
            // This walks the accordion's top-level children, where section headers sit alongside
            // their content views.
            foreach (Xamarin.Forms.View view in vAccordionControl.mMainLayout.Children)
            {
                // The exact type comparison matches AccordionButton itself and not subclasses of
                // it.
                if (view.GetType() == typeof(AlreLio.Controls.AccordionButton))
                {
                    AccordionButton btn = (AccordionButton)view;
                    btn.Expand = false;
                    // A header with no associated content only has its Expand flag reset.
                    if (btn.AssosiatedContent != null)
                    {
                        btn.AssosiatedContent.IsVisible = btn.Expand;
                    }
                }
            }
        }
        /// <summary>
        /// Builds up to three accordion sections from MobileUser flags. Each section gets its own
        /// ListView of MenuItemObject rows drawn with ListDataViewCell, with row separators hidden.
        /// Each DataValue set here matches one case in OnListItemClicked.
        /// </summary>
        List<AccordionSource> GetMenuItems()
        {
            LogHost.Default.Info("HMP:GMI");
            List<AccordionSource> content = new List<AccordionSource>();

            List<MenuItemObject> statementdata = new List<MenuItemObject>();

            // The time menu entry is offered only for time styles 2, 3 and 5.
            if (SessionVariables.MobileUser.TimeStyleID.Equals(2) || SessionVariables.MobileUser.TimeStyleID.Equals(3) || SessionVariables.MobileUser.TimeStyleID.Equals(5))
            {
                ///// Manage time event
                var manageTime = new MenuItemObject() { TextValue = "View/Manage Time", DataValue = "ViewManageTime" };
                statementdata.Add(manageTime);
                LogHost.Default.Info("HMP:GMI Added " + manageTime.DataValue);
            }
            // Time off needs the PaidTimeOff flag; it goes into the same section as the time
            // entry.
            if (SessionVariables.MobileUser.PaidTimeOff)
            {
                var requestTime = new MenuItemObject() { TextValue = "View/Request Time Off", DataValue = "ViewRequestTimeOff" };
                statementdata.Add(requestTime);
                LogHost.Default.Info("HMP:GMI " + requestTime.DataValue);
            }
            // The section is added only when it has at least one item. For example, time style 1
            // without PaidTimeOff produces no Time and Labor Management section.
            if (statementdata.Count > 0)
            {
                var statementsData = new ListView() { ItemsSource = statementdata, ItemTemplate = new DataTemplate(typeof(ListDataViewCell)) };
                statementsData.SeparatorVisibility = SeparatorVisibility.None;
                var statementsDataItem = new AccordionSource()
                {
                    HeaderText = "Time and Labor Management",
                    HeaderTextColor = (Color)Application.Current.Resources["WhiteTextColor"],
                    HeaderBackGroundColor = (Color)Application.Current.Resources["DarkGray"],
                    ContentItems = statementsData
                };
                // Taps in this list are routed to the shared handler, which uses the item's
                // DataValue to choose the page.
                statementsData.ItemTapped += OnListItemClicked;
                content.Add(statementsDataItem);
            }
            //Statement Section
            List<MenuItemObject> benstatementdata = new List<MenuItemObject>();
            // The benefit item is added when BenefitStatements or TotalBenefitsStatement is true.
            if (SessionVariables.MobileUser.BenefitStatements || SessionVariables.MobileUser.TotalBenefitsStatement)
            {
                var benefitStatements = new MenuItemObject() { TextValue = "Benefit Statements", DataValue = "BenefitStatements" };
                
                if (SessionVariables.MobileUser.BenefitStatements || SessionVariables.MobileUser.TotalBenefitsStatement)
                {
                    benstatementdata.Add(benefitStatements);
                }
                LogHost.Default.Info("HMP:GMI " + benefitStatements.DataValue);
            }
            // The Benefit Management section is omitted when neither benefit flag is set.
            if (benstatementdata.Count > 0)
            {
                var benstatementsData = new ListView() { ItemsSource = benstatementdata, ItemTemplate = new DataTemplate(typeof(ListDataViewCell)) };
                benstatementsData.SeparatorVisibility = SeparatorVisibility.None;
                var benstatementsDataItem = new AccordionSource()
                {
                    HeaderText = "Benefit Management",
                    HeaderTextColor = (Color)Application.Current.Resources["WhiteTextColor"],
                    HeaderBackGroundColor = (Color)Application.Current.Resources["DarkGray"],
                    ContentItems = benstatementsData
                };
                benstatementsData.ItemTapped += OnListItemClicked;
                content.Add(benstatementsDataItem);
            }
            //Taxes Section
            var taxdata = new List<MenuItemObject>();
            // The Employee Self Service section collects paycheck stubs and the employee
            // directory, each gated by its own flag.
            if (SessionVariables.MobileUser.PayStubs)
            {
                var taxes = new MenuItemObject() { TextValue = "Paycheck Stubs", DataValue = "PaycheckStubs" };
                taxdata.Add(taxes);
                LogHost.Default.Info("HMP:GMI " + taxes.DataValue);
            }
            if (SessionVariables.MobileUser.EmployeeDirectory)
            {
                var empdir = new MenuItemObject() { TextValue = "Employee Directory", DataValue = "EmployeeDirectory" };
                taxdata.Add(empdir);
                LogHost.Default.Info("HMP:GMI " + empdir.DataValue);
            }
            // My Profile is added unconditionally, so this last section always has at least one
            // item and is always included.
            var profile = new MenuItemObject() { TextValue = "My Profile", DataValue = "MyProfile" };
            taxdata.Add(profile);
            LogHost.Default.Info("HMP:GMI " + profile.DataValue);

            var taxesData = new ListView() { ItemsSource = taxdata, ItemTemplate = new DataTemplate(typeof(ListDataViewCell)) };
            taxesData.SeparatorVisibility = SeparatorVisibility.None;
            var taxesListItem = new AccordionSource()
            {
                HeaderText = "Employee Self Service",
                HeaderTextColor = (Color)Application.Current.Resources["WhiteTextColor"],
                HeaderBackGroundColor = (Color)Application.Current.Resources["DarkGray"],
                ContentItems = taxesData
            };
            // The wiring matches the other two sections, so every menu row in every section
            // reaches OnListItemClicked.
            taxesData.ItemTapped += OnListItemClicked;
            content.Add(taxesListItem);

            return content;
        }

        /// <summary>
        /// Builds three demonstration sections with fixed data: a roles list, a panel of static
        /// labels, and a numbered list. The tappable lists are wired to OnListItemClicked, but
        /// their DataValues match no case there, so a tap only clears the selection.
        /// </summary>
        List<AccordionSource> GetSampleData()
        {
            List<AccordionSource> content = new List<AccordionSource>();

            List<MenuItemObject> statementdata = new List<MenuItemObject>();
            // The loop creates six rows, ObjectNo-0 through ObjectNo-5, whose DataValues are "0"
            // through "5".
            for (int i = 0; i < 6; i++)
            {
                MenuItemObject pageNames =
                   new MenuItemObject()
                   {
                       TextValue = "ObjectNo-" + i,
                       DataValue = i.ToString()
                   };
                statementdata.Add(pageNames);
            }
            var statementsData = new ListView() { ItemsSource = statementdata, ItemTemplate = new DataTemplate(typeof(ListDataViewCell)) };
            statementsData.ItemTapped += OnListItemClicked;
            List<MenuItemObject> UserRoles = new List<MenuItemObject>();

            var ceo = new MenuItemObject() { TextValue = "J Sample Person", DataValue = "1" };
            UserRoles.Add(ceo);
            // Several rows share DataValue "2", so the value does not tell these rows apart.
            var mgr = new MenuItemObject() { TextValue = "Father", DataValue = "2" };
            UserRoles.Add(mgr);

            var trainer = new MenuItemObject() { TextValue = "Trainer", DataValue = "2" };
            UserRoles.Add(trainer);

            var Consult = new MenuItemObject() { TextValue = "Consultant", DataValue = "2" };
            UserRoles.Add(Consult);

            var Architect = new MenuItemObject() { TextValue = "Architect", DataValue = "2" };
            UserRoles.Add(Architect);
            var titleData = new ListView() { ItemsSource = UserRoles, ItemTemplate = new DataTemplate(typeof(ListDataViewCell)) };
            titleData.ItemTapped += OnListItemClicked;

            // This section holds plain labels rather than a list, so it has no tap handler.
            StackLayout dancer2Container = new StackLayout();
            dancer2Container.Children.Add(new Label() { Text = "Static Content:" });
            dancer2Container.Children.Add(new Label() { Text = "Name : J Sample Person" });
            dancer2Container.Children.Add(new Label() { Text = "Roles : Father,Trainer,Consultant,Architect" });

            // First shows the roles list, Second shows the label panel, and Third shows the
            // numbered list, each with its own header colours.
            var statementsDataItem = new AccordionSource()
            {
                HeaderText = "First",
                HeaderTextColor = Color.Black,
                HeaderBackGroundColor = Color.Yellow,
                ContentItems = titleData
            };
            content.Add(statementsDataItem);

            var d2 = new AccordionSource()
            {
                HeaderText = "Second ",
                HeaderTextColor = Color.White,
                HeaderBackGroundColor = Color.FromHex("#77d065"),
                ContentItems = dancer2Container
            };
            content.Add(d2);

            var d3 = new AccordionSource()
            {
                HeaderText = "Third",
                HeaderTextColor = Color.White,
                HeaderBackGroundColor = Color.Purple,
                ContentItems = statementsData
            };
            content.Add(d3);

            return content;
        }
    }
}
