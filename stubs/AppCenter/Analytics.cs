// Stand-in for Microsoft.AppCenter.Analytics (not served here): events go to the console, one line each.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.Started)
                return;
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            System.Console.WriteLine($"Analytics: {name}{props}");
        }
    }
}
