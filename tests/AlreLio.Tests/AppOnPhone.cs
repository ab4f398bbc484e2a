using System;
using System.IO;
using AlreLio.Droid;
using AlreLio.Interfaces;
using Android.StandIn;
using Xamarin.Forms;
using Xunit;

// The app keeps static state (SessionVariables, Application.Current, the running phone), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlreLio.Tests
{
    /// <summary>
    /// The app started through its MainActivity on the phone stand-in, in a fresh data folder.
    /// serverUrl, when given, becomes the stored API address right after OnCreate, before any page
    /// calls a server.
    /// </summary>
    public sealed class AppOnPhone : IDisposable
    {
        readonly string _serverUrl;

        public AppOnPhone(string serverUrl = null)
        {
            _serverUrl = serverUrl;
            DataFolder = Path.Combine(Path.GetTempPath(), "alrelio-phone-" + Guid.NewGuid().ToString("N"));
            Start();
        }

        public Phone Phone { get; private set; }

        public string DataFolder { get; }

        public string Screen() => Phone.Screen();

        public string Do(string command) => Phone.Do(command);

        /// <summary>
        /// Quits the app and starts it again on the same phone, as a new process would.
        /// </summary>
        public void Restart()
        {
            Phone.Quit();
            Start();
        }

        void Start()
        {
            EndProcess();
            Phone = Phone.Start(() => new MainActivity(), DataFolder,
                _serverUrl == null ? null : () => DependencyService.Get<IAppSettings>().BaseApiUrl = _serverUrl);
        }

        /// <summary>
        /// Clears what ends with the app's process: the session and the inactivity timer that the
        /// sleep on quitting started.
        /// </summary>
        static void EndProcess()
        {
            SessionVariables.Token = null;
            SessionVariables.MobileUser = null;
            SessionVariables.IsUserLoggedIn = false;
            SessionVariables.SessionTimedOut = false;
            InactivityHandler.Stop();
        }

        public void Dispose()
        {
            Phone.Quit();
            EndProcess();
            Directory.Delete(DataFolder, true);
        }
    }
}
