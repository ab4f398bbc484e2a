/*
 * Runs an action once write-external-storage permission is granted, asking the user through the
 * current MainActivity when it is not. RequestPermissionAsync stores a TaskCompletionSource in
 * CurrentRequest and returns its task. The activity's permission callback must then call
 * OnRequestPermissionsResult, which completes that task. One pending request is held at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.OS;
using Core.Droid;
using Application = Android.App.Application;
using Permission = Android.Content.PM.Permission;
using AlreLio.Interfaces;

namespace Core.Droid
{
    public class PermissionService : IPermissionService
    {
        private const int PermissionCode = 25;

        private TaskCompletionSource<Dictionary<string, Permission>> CurrentRequest { get; set; }

        public async Task<PermissionStatus> DoWithStoragePermissionRequest(
            Func<Task> action,
            Func<Task> showRequest,
            Func<Task> accessError)
        {
            var activity = AlreLio.Droid.MainActivity.Current;
            var status = ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.WriteExternalStorage);

            // Without an activity no dialog can be shown, so a denied status returns Denied at
            // once without calling accessError.
            if (activity == null && status == Permission.Denied)
            {
                return PermissionStatus.Denied;
            }

            if (status == Permission.Denied)
            {
                // showRequest is awaited only when Android reports that a rationale should be
                // shown, and it finishes before the system dialog opens.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.WriteExternalStorage))
                {
                    await showRequest();
                }

                var result = await RequestPermissionAsync(activity, Manifest.Permission.WriteExternalStorage);
                // If the result lacks this permission, status stays Denied and the code falls
                // through to accessError.
                if (result.ContainsKey(Manifest.Permission.WriteExternalStorage))
                    status = result[Manifest.Permission.WriteExternalStorage];
            }

            if (status == Permission.Granted)
            {
                // A null action still yields Granted.
                if (action != null)
                {
                    await action();
                }
                return PermissionStatus.Granted;
            }

            // accessError is awaited on every denied path after the activity check, so it must not
            // be null.
            await accessError();
            return PermissionStatus.Denied;
        }

        protected Task<Dictionary<string, Permission>> RequestPermissionAsync(Android.App.Activity activity, string permission)
        {
            // The source must be stored before RequestPermissions runs so the callback finds it.
            CurrentRequest = new TaskCompletionSource<Dictionary<string, Permission>>();
            ActivityCompat.RequestPermissions(activity, new[] { permission }, PermissionCode);
            return CurrentRequest.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Pairs names with results by position; a repeated name makes ToDictionary throw, and
            // SetResult throws if this source was already completed.
            var results = permissions.Zip(grantResults, (p, r) => new { p, r }).ToDictionary(i => i.p, i => i.r);
            CurrentRequest.SetResult(results);
        }
    }
}
