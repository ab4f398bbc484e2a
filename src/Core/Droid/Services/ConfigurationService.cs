/*
 * Reads configuration.json from the Android assets on the first call, deserializes it with
 * Json.NET and returns the cached instance afterwards.
 */
using Newtonsoft.Json;
using System.IO;
using AlreLio;
using AlreLio.Interfaces;
using Xamarin.Forms;

namespace Core.Droid.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private Configuration _configuration;

        public Configuration GetConfiguration()
        {
            if (_configuration != null)
                return _configuration;

            using (var stream = new StreamReader(Forms.Context.Assets.Open("configuration.json")))
            {
                var confJson = stream.ReadToEnd();
                // If the file holds the JSON literal null, _configuration stays null and the file
                // is read again on the next call.
                _configuration = JsonConvert.DeserializeObject<Configuration>(confJson);
                return _configuration;
            }
        }
    }
}
