// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init,
// Forms.Context and FormsAppCompatActivity. Forms.Init gives Xamarin.Forms its platform services on
// the phone's one main-thread loop.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(Phone.Current.Loop);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
        }

        class AndroidPlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();
            readonly MainLoop _loop;

            public AndroidPlatformServices(MainLoop loop)
            {
                _loop = loop;
            }

            public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;

            /// <summary>
            /// Fixed to Light here. On Android, Xamarin.Forms reports the device's own light or
            /// dark setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

            /// <summary>
            /// Only writes a line to the phone. On Android, Xamarin.Forms starts an activity that
            /// opens the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) => Phone.Current.Tell($">> open {uri}");

            public Ticker CreateTicker() => new LoopTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            // Android's sizes in scaled pixels.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

            // The screen is text, so views take no room and no image is ever loaded or cached.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone stand-in loads no images.");

            public void QuitApplication() => throw new NotSupportedException("The app is quit from the phone.");
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// A fixed 1080 by 1920 screen at a scale of 2.625. On Android these values are read
            /// from the device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(411.43, 731.43);

            public override double ScalingFactor => 2.625;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// Returns an empty dictionary. On Android, the platform fills it with its device text
            /// styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Drives animations from a main-loop timer, one frame each 16 ms while enabled.
        /// </summary>
        class LoopTicker : Ticker
        {
            int _run;

            protected override void EnableTimer()
            {
                int run = ++_run;
                Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (run != _run)
                        return false;
                    SendSignals(-1);
                    return true;
                });
            }

            protected override void DisableTimer() => _run++;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Hands the activity's lifecycle to the Xamarin.Forms application: start, sleep, resume and the
    /// back button.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;
        bool _paused;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Phone.Current.Show(application);
        }

        protected internal override void OnStart()
        {
            if (_started)
                return;
            _started = true;
            _application?.SendStart();
        }

        protected internal override void OnResume()
        {
            if (!_paused)
                return;
            _paused = false;
            _application?.SendResume();
        }

        protected internal override void OnPause()
        {
            _paused = true;
            _application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
