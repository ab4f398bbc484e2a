/*
 * A Xamarin.Forms login page that checks the user ID and password entries, calls LoginService and
 * then either pushes a Homepage or shows a bold red message in LabelError. The page is its own
 * BindingContext, so IsLoading reaches the XAML through PropertyChanged. The message constructor
 * fills the entries from the ICredentials dependency service and can show a message at once. The
 * bool constructor only sets AttemptLogin, so that OnAppearing tries the stored credentials once.
 * SessionVariables.IsUserLoggedIn is shared state: TryLogin sets it on success, and OnAppearing
 * reads it before and after ValidateStoredCredentials.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlreLio.BusinessLogic;
using AlreLio.Interfaces;
using AlreLio.Services;
using AlreLio.ViewModels;
using Microsoft.AppCenter.Analytics;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ICredentials = AlreLio.Interfaces.ICredentials;

namespace AlreLio.Pages
{
    public partial class Login : INotifyPropertyChanged
    {
        /// <summary>
        /// Credential store resolved through DependencyService; OnAppearing resolves it again after
        /// a stored-credential login succeeds.
        /// </summary>
        private ICredentials storeService;
        private bool isLoading;

        /// <summary>
        /// Only the bool constructor sets this; OnAppearing reads it and then clears it, so the
        /// stored-credential attempt happens at most once per true value.
        /// </summary>
        public bool AttemptLogin { get; set; }
        /// <summary>
        /// Every set raises PropertyChanged, even when the value is the same; LoginButton_OnClicked
        /// also uses it to ignore taps while a login is running.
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
                this.RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public Login(string message)
        {
            this.InitializeComponent();
            // Binding to the page itself lets XAML bindings such as IsLoading resolve against this
            // instance.
            BindingContext = this;
            NavigationPage.SetBackButtonTitle(this, "Back");

            storeService = DependencyService.Get<ICredentials>();

            // The store is only read when DependencyService returned an implementation; otherwise
            // the entries keep their XAML values.
            if (storeService != null)
            {
                EntryUser.Text =storeService.UserName;
                EntryPassword.Text = storeService.Password;
            }

            // A null or empty message leaves LabelError as the XAML defines it.
            if (!string.IsNullOrEmpty(message))
            {
                FormattedString myFormattedString = new FormattedString();
                myFormattedString.Spans.Add(
                    new Span
                    {
                        Text = message,
                        ForegroundColor = Color.Red,
                        FontAttributes = FontAttributes.Bold
                    });

                LabelError.FormattedText = myFormattedString;
                LabelError.IsVisible = true;
            }
        }

        /// <summary>
        /// This constructor neither fills the entries nor resolves storeService; when attemptLogin
        /// is true, OnAppearing does that work.
        /// </summary>
        public Login(bool attemptLogin)
        {
            this.InitializeComponent();
            BindingContext = this;
            NavigationPage.SetBackButtonTitle(this, "Back");
            AttemptLogin = attemptLogin;

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            // The handler is copied to a local first, so a handler removed between the check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler changed = PropertyChanged;

            if (changed is not null)
            {
                changed(this, new PropertyChangedEventArgs(propName));
            }
        }

        async void OnSupportButtonClicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new Information());
        }

        async void LoginButton_OnClicked(object sender, EventArgs e)
        {
            // The guard drops repeat taps while TryLogin is still running.
            if (this.IsLoading)
            {
                return;
            }

            try
            {
                // The label is cleared on each attempt, so a message from an earlier attempt does
                // not stay on screen.
                LabelError.FormattedText = string.Empty;
                LabelError.IsVisible = true;
                // The user ID is checked before the password, so only the first blank field is
                // reported and focused. Whitespace-only text counts as blank.
                if (EntryUser is not null && string.IsNullOrWhiteSpace(EntryUser.Text))
                {
                    FormattedString myFormattedString = new FormattedString();
                    myFormattedString.Spans.Add(
                        new Span
                        {
                            Text = "A User ID is required.",
                            ForegroundColor = Color.Red,
                            FontAttributes = FontAttributes.Bold
                        });

                    LabelError.FormattedText = myFormattedString;
                    LabelError.IsVisible = true;
                    EntryUser.Focus();

                    return;
                }

                if (EntryPassword is not null && string.IsNullOrWhiteSpace(EntryPassword.Text))
                {                    
                    FormattedString myFormattedString = new FormattedString();
                    myFormattedString.Spans.Add(
                        new Span
                        {
                            Text = "A password is required.",
                            ForegroundColor = Color.Red,
                            FontAttributes = FontAttributes.Bold
                        });
                   
                    LabelError.FormattedText = myFormattedString;
                    LabelError.IsVisible = true;
                    EntryPassword.Focus();
                    return;
                }
            
                // TryLogin is awaited, so the busy state lasts until it has finished and its errors
                // reach the catch below.
                this.IsLoading = true;
                LoginButton.IsEnabled = false;
                // Only the user ID is logged, never the password.
                LogHost.Default.Info($"LGP:LB {EntryUser.Text}");
                await TryLogin(EntryUser.Text, EntryPassword.Text);
                this.IsLoading = false;
                LoginButton.IsEnabled = true;


            }
            catch (Exception ex)
            {
                // After an exception the busy state and the button are restored so the user can
                // try again; no message is shown on the page.
                LogHost.Default.Error($"LGP:LB {EntryUser.Text}, error: {ex.GetType().Name} {ex.Message}\n {ex.StackTrace}");
                this.IsLoading = false;
                LoginButton.IsEnabled = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LogHost.Default.Info("LGP:A");
            Analytics.TrackEvent(AnalyticsConstants.Pages.Login);

            // This runs on every appearance, including a return from a pushed page. The stored
            // credentials are only tried when no one is logged in and AttemptLogin was requested.
            if (SessionVariables.IsUserLoggedIn is false && AttemptLogin)
            {
                LoginService loginService = new LoginService();
                // The call's return value is not used; the result is read back from
                // SessionVariables.IsUserLoggedIn.
                loginService.ValidateStoredCredentials();

                if (SessionVariables.IsUserLoggedIn)
                {                    
                    storeService = DependencyService.Get<ICredentials>();
                    EntryUser.Text = storeService.UserName;
                    EntryPassword.Text = storeService.Password;

                    // The push is not awaited, and AttemptLogin is cleared right after it.
                    Navigation.PushAsync(new Homepage());
                }

                // The flag is cleared whether or not the login succeeded, so a failed
                // stored-credential attempt is not repeated the next time the page appears.
                AttemptLogin = false;
            }
        }

        /// <summary>
        /// Blank input does nothing. Otherwise the response is mapped as follows: OK logs the user
        /// in and navigates; RequestTimeout shows a no-internet message; NotAcceptable with the
        /// description "NameResolutionFailure" shows a try-again message; any other status shows
        /// ErrorDescription if it has one; a null response shows a generic message.
        /// </summary>
        private async Task TryLogin(string userName, string password)
        {
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
            {
                LoginService loginService = new LoginService();
                // Login is called without await, so the service call blocks this method until it
                // returns.
                var loginResponse = loginService.Login(userName, password);

                if (loginResponse is not null)
                {
                    if (loginResponse.ResponseStatusCode.Equals(HttpStatusCode.OK))
                    {
                        SessionVariables.IsUserLoggedIn = true;
                        LabelError.Text = "";
                        LabelError.IsVisible = false;

                        // If a Homepage is already anywhere on the navigation stack, no second one
                        // is pushed.
                        if (Navigation.NavigationStack.FirstOrDefault(x => x.GetType().Equals(typeof(Homepage))) is not null)
                        {
                            return;
                        }

                        LogHost.Default.Info("LGP:TRYL");
                        await Navigation.PushAsync(new Homepage());
                    }
                    else if (loginResponse.ResponseStatusCode.Equals(HttpStatusCode.RequestTimeout))
                    {
                        LogHost.Default.Error($"LGP:TRYL Error {userName} {loginResponse.ResponseStatusCode}|{loginResponse.Error} : {loginResponse.ResponseDescription}|{loginResponse.ErrorDescription}");
                        FormattedString myFormattedString = new FormattedString();
                        myFormattedString.Spans.Add(
                            new Span
                            {
                                Text = "The device isn't currently connected to the internet.",
                                ForegroundColor = Color.Red,
                                FontAttributes = FontAttributes.Bold
                            });

                        LabelError.FormattedText = myFormattedString;
                        LabelError.IsVisible = true;
                    }
                    else if (loginResponse.ResponseStatusCode.Equals(HttpStatusCode.NotAcceptable) 
                        && loginResponse.ResponseDescription.Equals("NameResolutionFailure"))
                    {
                        LogHost.Default.Error($"LGP:TRYL Error {userName} {loginResponse.ResponseStatusCode}|{loginResponse.Error} :" +
                            $" {loginResponse.ResponseDescription}|{loginResponse.ErrorDescription}");
                        FormattedString myFormattedString = new FormattedString();
                        myFormattedString.Spans.Add(
                            new Span
                            {
                                Text = "There was an issue logging in please try again later.",
                                ForegroundColor = Color.Red,
                                FontAttributes = FontAttributes.Bold
                            });

                        LabelError.FormattedText = myFormattedString;
                        LabelError.IsVisible = true;
                    }
                    else
                    {
                        LogHost.Default.Error($"LGP:TRYL Error {userName} {loginResponse.ResponseStatusCode}|{loginResponse.Error} : {loginResponse.ResponseDescription}|{loginResponse.ErrorDescription}");
                        // When ErrorDescription is blank, nothing is shown, and LabelError stays
                        // empty but visible as the click handler left it.
                        if (string.IsNullOrWhiteSpace(loginResponse.ErrorDescription) is false)
                        {
                            FormattedString myFormattedString = new FormattedString();
                            myFormattedString.Spans.Add(
                                new Span
                                {
                                    Text = loginResponse.ErrorDescription,
                                    ForegroundColor = Color.Red,
                                    FontAttributes = FontAttributes.Bold
                                });

                            LabelError.FormattedText = myFormattedString;
                            LabelError.IsVisible = true;
                        }
                    }                    
                    
                }
                else
                {
                    LogHost.Default.Error("LGP: TRYL " + userName + ", loginResponse is null");
                    FormattedString myFormattedString = new FormattedString();
                    myFormattedString.Spans.Add(
                        new Span
                        {
                            Text = "Unable to login. Please try again.",
                            ForegroundColor = Color.Red,
                            FontAttributes = FontAttributes.Bold
                        });

                    LabelError.FormattedText = myFormattedString;
                    LabelError.IsVisible = true;
                }
            }
        }
    }
}
