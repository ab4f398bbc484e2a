/*
 * Reads and writes the user name and password through the ISettings service registered with
 * DependencyService. Each member looks that service up again on every call, so the service must be
 * registered before any member here is used.
 */
using AlreLio.Interfaces;
using Xamarin.Forms;

namespace Core.Droid
{
    /// <summary>
    /// The user's sign-in, kept through Settings; deleting stores nulls, which read back as null.
    /// </summary>
    public class Credentials : ICredentials
    {
        const string USER_NAME_KEY = "UserName";
        const string PASSWORD_KEY = "Password";

        public string UserName => DependencyService.Get<ISettings>().Get(USER_NAME_KEY, null);

        public string Password => DependencyService.Get<ISettings>().Get(PASSWORD_KEY, null);

        public void SaveCredentials(string userName, string password)
        {
            var settings = DependencyService.Get<ISettings>();
            settings.Set(USER_NAME_KEY, userName);
            settings.Set(PASSWORD_KEY, password);
        }

        public void DeleteCredentials()
        {
            SaveCredentials(null, null);
        }
    }
}
