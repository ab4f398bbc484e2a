// Stand-in for Microsoft.AppCenter.Crashes (not served here): errors go to the console, one line each.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.Started)
                return;
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine($"Crashes: {exception.GetType().Name}: {exception.Message}{props}");
        }
    }
}
