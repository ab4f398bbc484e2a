// Stand-in for Microsoft.AppCenter (not served here): only the members the app calls.
// Start remembers that the SDK runs; Analytics and Crashes write one console line a call once it does.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static bool Started { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Started = !string.IsNullOrEmpty(appSecret);
            Console.WriteLine($"AppCenter: started ({string.Join(", ", Array.ConvertAll(services, s => s.Name))})");
        }
    }
}
