// Stand-in for the Java classes of Mono.Android that src/Core/Droid calls.
using System.Collections.Generic;

namespace Java.Lang
{
    public static class JavaSystem
    {
        // The phone has no proxy set, so http.proxyHost and http.proxyPort are absent, as on Android.
        static readonly Dictionary<string, string> Properties = new Dictionary<string, string>
        {
            { "os.name", "Linux" },
            { "line.separator", "\n" }
        };

        public static string GetProperty(string key) => Properties.TryGetValue(key, out var value) ? value : null;
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
