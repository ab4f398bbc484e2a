using System;
using System.IO;
using System.Linq;
using ApiServer;
using Microsoft.AspNetCore.Builder;

namespace AlreLio.Tests
{
    /// <summary>
    /// The API server stand-in started in this process on a free loopback port, with fresh state
    /// from the seed and its own folder for uploaded log archives.
    /// </summary>
    public sealed class ApiServerOnLoopback : IDisposable
    {
        readonly WebApplication _server;

        public ApiServerOnLoopback()
        {
            LogFolder = Path.Combine(Path.GetTempPath(), "alrelio-logs-" + Guid.NewGuid().ToString("N"));
            _server = ApiServerHost.Create(new[] { "--urls", "http://127.0.0.1:0", "--logs", LogFolder });
            _server.StartAsync().GetAwaiter().GetResult();
            Url = _server.Urls.First().TrimEnd('/') + "/";
        }

        public string Url { get; }

        public string LogFolder { get; }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            if (Directory.Exists(LogFolder))
                Directory.Delete(LogFolder, true);
        }
    }
}
