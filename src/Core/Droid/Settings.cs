/*
 * Stores string settings by key in the private shared-preferences file core_prefs, reopening it
 * through Forms.Context on each call.
 */
using Android.Content;
using AlreLio.Interfaces;
using Xamarin.Forms;

namespace Core.Droid
{
    public class Settings : ISettings
    {
        const string PREFS_NAME = "core_prefs";

        public string Get(string key, string defaultValue)
        {
            var preferences = Forms.Context.GetSharedPreferences(PREFS_NAME, FileCreationMode.Private);
            // Returns defaultValue when the key is absent.
            return preferences.GetString(key, defaultValue);
        }

        public void Set(string key, string value)
        {
            var preferences = Forms.Context.GetSharedPreferences(PREFS_NAME, FileCreationMode.Private);
            ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutString(key, value);
            // Commit writes to storage synchronously before Set returns.
            editor.Commit();
        }
    }
}
