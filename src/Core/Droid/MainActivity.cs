/*
 * The Android entry activity. On creation it records itself as Current, starts Xamarin.Forms and
 * App Center, registers each platform service as a singleton, and then loads the App. Later,
 * Android's answers to permission requests pass through it to the PermissionService it registered.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AlreLio.Interfaces;
using Core.Droid;
using Core.Droid.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace AlreLio.Droid
{
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// The running activity; PermissionService hosts the system permission dialog on it.
        /// </summary>
        public static Activity Current { get; private set; }

        /// <summary>
        /// Kept as a field so that OnRequestPermissionsResult reaches the same instance that is
        /// registered as IPermissionService.
        /// </summary>
        PermissionService permissionService;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set right away, before anything below can ask PermissionService to show a dialog on
            // the running activity.
            Current = this;

            Forms.Init(this, savedInstanceState);

            var configurationService = new ConfigurationService();
            // App Center takes its key from the configuration before any service is registered.
            // This same ConfigurationService instance is registered below, so the configuration
            // comes from one object.
            AppCenter.Start(configurationService.GetConfiguration().AppCenterKey, typeof(Analytics), typeof(Crashes));

            // Every platform service is registered before the App is built: its Logger reads
            // IAppSettings.DeviceId in the constructor.
            permissionService = new PermissionService();
            DependencyService.RegisterSingleton<IConfigurationService>(configurationService);
            DependencyService.RegisterSingleton<ISettings>(new Settings());
            DependencyService.RegisterSingleton<IAppInfo>(new AppInfo());
            DependencyService.RegisterSingleton<IPermissionService>(permissionService);
            DependencyService.RegisterSingleton<IProxyInfoProvider>(new ProxyInfoProvider());
            // AppSettings looks up ISettings and IConfigurationService only when it is used, and
            // both are registered above by then.
            DependencyService.RegisterSingleton<IAppSettings>(new AppSettings());
            DependencyService.RegisterSingleton<ICredentials>(new Credentials());
            DependencyService.RegisterSingleton<IFileManipulator>(new FileManipulator());
            DependencyService.RegisterSingleton<IPdfViewer>(new PdfViewer());

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The registered PermissionService awaits this answer.
            permissionService.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
