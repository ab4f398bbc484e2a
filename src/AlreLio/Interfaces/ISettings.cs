namespace AlreLio.Interfaces
{
    /// <summary>
    /// Key and value store of the platform.
    /// </summary>
    public interface ISettings
    {
        string Get(string key, string defaultValue);

        void Set(string key, string value);
    }
}
