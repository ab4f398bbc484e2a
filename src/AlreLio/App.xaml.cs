/*
 * Starts the app with a login page inside the custom navigation wrapper, after registering a file
 * logger in Splat's locator, and handles session timeout across sleep and resume. The static
 * SessionVariables.SessionTimedOut flag decides whether the app goes back to a fresh login page;
 * otherwise sleeping starts InactivityHandler and resuming stops it.
 */
using AlreLio.Controls;
using AlreLio.Interfaces;
using AlreLio.Pages;
using AlreLio.Services;
using Microsoft.AppCenter.Crashes;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlreLio
{
  public partial class App : Application
  {
    public App()
    {
      InitializeComponent();
      RegisterServices();

      var customNavigationPage = new CustomNavigationRenderer(new Login(true));

      MainPage = customNavigationPage;
    }

    void RegisterServices()
    {
      Splat.Locator.CurrentMutable.RegisterConstant(new Logger()
      {
        EnableAppCenterTracing = true,
        Level = LogLevel.Info,
        FileSizeLimitInMB = 0.1 //100kb
      }, typeof(ILogger));

    }

    protected override void OnStart()
    {
      base.OnStart();
    }

    protected override void OnSleep()
    {
      if (SessionVariables.SessionTimedOut)
      {
        SessionVariables.SessionTimedOut = false;
        MainPage = new CustomNavigationRenderer(new Login("Session was timed out.Please login again."));
      }
      else
      {
        InactivityHandler.Start();
      }
      base.OnSleep();
    }




    protected override void OnResume()
    {
      InactivityHandler.Stop();
      if (SessionVariables.SessionTimedOut)
      {
        // The flag is reset before the page swap so the same timeout is not acted on twice, and
        // the user is marked logged out.
        SessionVariables.SessionTimedOut = false;
        SessionVariables.IsUserLoggedIn = false;
        MainPage = new CustomNavigationRenderer(new Login("Session was timed out. Please login again."));
      }
      base.OnResume();
    }

  }
}
