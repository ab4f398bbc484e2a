using System;
using AlreLio.Interfaces;
using Splat;
using Xamarin.Forms;

namespace AlreLio.Services
{
    public static class LogHelper
    {
        /// <summary>
        /// Writes the app and device details into the log under a new case number, so support can
        /// find them in the uploaded archive, and returns that number.
        /// </summary>
        public static string PostDiagnosticInfo()
        {
            IAppInfo appInfo = DependencyService.Get<IAppInfo>();
            IAppSettings appSettings = DependencyService.Get<IAppSettings>();
            string caseNumber = DateTime.Now.ToString("yyMMdd-HHmmss");

            LogHost.Default.Info($"LH:PDI Case {caseNumber}");
            LogHost.Default.Info($"LH:PDI {caseNumber} App: {appInfo.AppId} {appInfo.AppVersion}");
            LogHost.Default.Info($"LH:PDI {caseNumber} Device: {appInfo.DeviceMake} {appInfo.DeviceModel}, {appInfo.OS} {appInfo.OSVersion}");
            LogHost.Default.Info($"LH:PDI {caseNumber} DeviceId: {appSettings.DeviceId}, Api: {appSettings.BaseApiUrl}");
            LogHost.Default.Info($"LH:PDI {caseNumber} User: {SessionVariables.MobileUser?.PersonID}, logged in: {SessionVariables.IsUserLoggedIn}");

            return caseNumber;
        }
    }
}
