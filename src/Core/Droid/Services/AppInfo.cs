/*
 * Reports app and device details on Android. The version name and package id are read once from
 * the package manager in the constructor; OS, release, make and model come from Build.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AlreLio.Interfaces;

namespace Core.Droid.Services
{
    public class AppInfo : IAppInfo
    {
        PackageInfo _packageInfo;

        public AppInfo()
        {
            var context = Application.Context;
            // Flags 0 asks for basic package info, which includes VersionName and PackageName.
            _packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string AppVersion => _packageInfo.VersionName;

        public string AppId => _packageInfo.PackageName;

        public string OS => "Android";

        public string OSVersion => Build.VERSION.Release;

        public string DeviceMake => Build.Manufacturer;

        public string DeviceModel => Build.Model;
    }
}
