using System;
using System.Threading.Tasks;

namespace AlreLio.Interfaces
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissionService
    {
        /// <summary>
        /// Runs action once storage may be written, asking the user first when needed. showRequest
        /// explains why before the system asks again; accessError runs when it stays refused.
        /// </summary>
        Task<PermissionStatus> DoWithStoragePermissionRequest(Func<Task> action, Func<Task> showRequest, Func<Task> accessError);
    }
}
