/*
 * Uploads archived log files to a bulk logging endpoint. Send first rolls the live log into a
 * timestamped archive. The private method then scans the personal folder for archive files,
 * deletes all but the two with the greatest names, and posts each remaining archive as plain text.
 * It uses one HttpClient with the platform proxy and a 30-second timeout. An archive is deleted
 * only after a 200 response, so an archive that fails to upload stays on disk for a later call.
 */
using Splat;
using System;
using AlreLio.Services;
using System.Threading.Tasks;
using AlreLio.Interfaces;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.IO;
using Xamarin.Forms;
using System.Collections.Generic;

namespace AlreLio.Services
{
    public class LogUploaderService
    {
        public static async Task<bool> Send(string userId)
        {
            // Archiving first moves the current log text into an archive file, so the upload
            // includes it, and later writes start a new log file.
            Logger.ArchiveLog();
            return await SendLogsToLoggly(userId);
        }

        /// <summary>
        /// Sends out the latest log archives and deletes the older ones.
        /// </summary>
        private static async Task<bool> SendLogsToLoggly(string userId)
        {
            IAppSettings appSettings = DependencyService.Resolve<IAppSettings>();
            string installId = appSettings.DeviceId;

            LogHost.Default.Info("LogUploaderService.Send");

            var allFiles = Directory.EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal)).ToList();
            var logArchives = new List<string>();
            foreach (var fullFilePath in allFiles)
            {
                // The prefix match is ordinal and case-sensitive. Archive names end in a sortable
                // timestamp, so a descending string sort puts the newest first.
                if (Path.GetFileName(fullFilePath).StartsWith("iHRLog.Archive", StringComparison.Ordinal))
                {
                    logArchives.Add(fullFilePath);
                }
            }

            IProxyInfoProvider proxyInfoProvider = DependencyService.Resolve<IProxyInfoProvider>();
            using var httpClientHandler = new HttpClientHandler()
            {
                Proxy = proxyInfoProvider.GetProxySettings()
            };

            using var client = new HttpClient(httpClientHandler)
            {
                Timeout = new TimeSpan(0, 0, 30)
            };

            int failureCount = 0;
            int successCount = 0;

            // Example: with archives stamped 10:00, 11:00 and 12:00, the 10:00 file is deleted and
            // the other two are posted.
            IEnumerable<string> latestArchives = logArchives.OrderByDescending(f => f).Take(2);
            foreach (string path in logArchives)
            {
                // Older archives are discarded
                if (!latestArchives.Contains(path))
                {
                    File.Delete(path);
                    continue;
                }

                var logData = File.ReadAllText(path);

                // The installation id is placed in the tag segment, so uploads from one device
                // share a tag.
                string requestUrl = DependencyService.Resolve<IConfigurationService>().GetConfiguration().LogUploadBaseUrl + "bulk/LOGGLY_CUSTOMER_TOKEN/tag/ihrmobile," + installId + "/";

                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Post, requestUrl);
                    request.Content = new StringContent(logData, System.Text.Encoding.UTF8, "text/plain");
                    using var response = await client.SendAsync(request);

                    // Only exactly 200 counts as success. Any other status, even another 2xx,
                    // counts as a failure and leaves the file in place.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        File.Delete(path);
                        successCount++;
                    }
                    else
                    {
                        failureCount++;
                    }
                }
                catch (Exception e)
                {
                    // A timeout or network error counts as a failure; the archive stays on disk.
                    LogHost.Default.Error($"LUSV:Error {e.GetType().Name}: {e.Message}\n{e.StackTrace}");
                    failureCount++;
                }

            }

            LogHost.Default.Info($"Sent logs ({successCount} ok, {failureCount} failed)");
            // True when every upload received a 200 response, including when there were no
            // archives at all.
            return failureCount == 0;
        }
    }
}
