namespace AlreLio.Interfaces
{
    /// <summary>
    /// Values the app keeps between starts: the install's device id and the chosen API address.
    /// </summary>
    public interface IAppSettings
    {
        string DeviceId { get; }

        string BaseApiUrl { get; set; }
    }
}
