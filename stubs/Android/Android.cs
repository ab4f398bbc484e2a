// Stand-in for the Android API (Mono.Android and the Android Support v4 library): only the members
// src/Core/Droid calls. They work on the running Phone: its storage folder, its manifest and its
// permission dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// These values do not describe a device in this stub. Manufacturer is a fixed string, Model is
    /// the host machine's name and VERSION.Release is the host OS version, whereas Android reports
    /// the device's own values.
    /// </summary>
    public static class Build
    {
        public static string Manufacturer => "stand-in";

        public static string Model => System.Environment.MachineName;

        public static class VERSION
        {
            public static string Release => System.Environment.OSVersion.Version.ToString();
        }
    }

    /// <summary>
    /// The shared storage is the "sdcard" folder of the phone's data folder.
    /// </summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(Phone.Current.DataFolder, "sdcard", type));
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Path => new System.Uri(_uri).LocalPath;

        public override string ToString() => _uri;
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }
    }

    /// <summary>
    /// Every context is the one app installed on the running phone.
    /// </summary>
    public abstract class Context
    {
        public string PackageName => Phone.Current.Manifest.Root.Attribute("package").Value;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        /// <summary>
        /// Kept as shared_prefs/NAME.xml in the phone's data folder, in Android's own format.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // Each call builds a new object that reads the file again. Android returns one shared
            // instance for each name.
            return new SharedPreferences(Path.Combine(Phone.Current.DataFolder, "shared_prefs", name + ".xml"));
        }

        public void StartActivity(Intent intent)
        {
            Phone.Current.StartActivity(intent);
        }

        class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            readonly string _path;
            readonly Dictionary<string, string> _values;

            public SharedPreferences(string path)
            {
                _path = path;
                _values = File.Exists(path)
                    ? XDocument.Load(path).Root.Elements("string").ToDictionary(e => e.Attribute("name").Value, e => e.Value)
                    : new Dictionary<string, string>();
            }

            public string GetString(string key, string defValue) => _values.TryGetValue(key, out var value) ? value : defValue;

            /// <summary>
            /// Edit returns this same object, so a PutString is seen by GetString at once, before
            /// Commit. On Android, an editor's changes reach the preferences only on commit or
            /// apply.
            /// </summary>
            public ISharedPreferencesEditor Edit() => this;

            // As on Android, a null value removes the key.
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                if (value == null)
                    _values.Remove(key);
                else
                    _values[key] = value;
                return this;
            }

            public bool Commit()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(new XElement("map", _values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(_path);
                // Always true, and a failed write throws here instead. Android's commit returns
                // false when the write fails.
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's assets are the Assets folder shipped beside its assembly.
    /// </summary>
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(Phone.Current.AppFolder, "Assets", fileName));
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// Knows the one installed app, from its AndroidManifest.xml.
    /// </summary>
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XElement manifest = Phone.Current.Manifest.Root;
            // Android throws PackageManager.NameNotFoundException for an unknown package. This
            // stub throws InvalidOperationException with that name in its message.
            if (manifest.Attribute("package").Value != packageName)
                throw new InvalidOperationException($"NameNotFoundException: {packageName}");
            return new PackageInfo { PackageName = packageName, VersionName = manifest.Attribute(Phone.AndroidNs + "versionName")?.Value };
        }
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; internal set; }
    }

    /// <summary>
    /// The phone calls the lifecycle methods in Android's order.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        protected internal virtual void OnStart() { }

        protected internal virtual void OnResume() { }

        protected internal virtual void OnPause() { }

        protected internal virtual void OnStop() { }

        /// <summary>
        /// Leaves the app in the background, as Android 12 does with its launcher activity.
        /// </summary>
        public virtual void OnBackPressed() => Phone.Current.MoveToBack();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return Phone.Current.Permissions.TryGetValue(permission, out var answer) && answer == Permission.Granted ? Permission.Granted : Permission.Denied;
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// True once the user has denied the permission, as Android does.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission)
        {
            // Android also answers false once the user has chosen not to be asked again. This stub
            // answers true for any stored denial.
            return Phone.Current.Permissions.TryGetValue(permission, out var answer) && answer == Permission.Denied;
        }

        /// <summary>
        /// Shows the system dialog; the answer comes back to activity.OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Phone.Current.RequestPermissions(activity, permissions, requestCode);
        }
    }
}
