/*
 * Read-only strings describing the app build and the device it runs on.
 */
namespace AlreLio.Interfaces
{
    public interface IAppInfo
    {
        string AppVersion { get; }

        string AppId { get; }

        string OS { get; }

        string OSVersion { get; }

        string DeviceMake { get; }

        string DeviceModel { get; }
    }
}
