using System.Linq;
using AlreLio.Interfaces;
using AlreLio.Utils;
using Xamarin.Forms;

namespace Core.Droid
{
    /// <summary>
    /// Kept through Settings: the device id, made once for the install, and the chosen API address,
    /// the first one of configuration.json until another is chosen.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        const string DEVICE_ID_KEY = "DeviceId";
        const string BASE_API_URL_KEY = "BaseApiUrl";

        public string DeviceId
        {
            get
            {
                var settings = DependencyService.Get<ISettings>();
                var deviceId = settings.Get(DEVICE_ID_KEY, null);
                if (deviceId == null)
                {
                    deviceId = InstallId.Create();
                    settings.Set(DEVICE_ID_KEY, deviceId);
                }
                return deviceId;
            }
        }

        public string BaseApiUrl
        {
            get => DependencyService.Get<ISettings>().Get(BASE_API_URL_KEY, null)
                ?? DependencyService.Get<IConfigurationService>().GetConfiguration().ApiConfiguration.FirstOrDefault()?.Url;
            set => DependencyService.Get<ISettings>().Set(BASE_API_URL_KEY, value);
        }
    }
}
