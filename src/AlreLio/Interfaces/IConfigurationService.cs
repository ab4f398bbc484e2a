namespace AlreLio.Interfaces
{
    /// <summary>
    /// Reads the configuration.json shipped with the app.
    /// </summary>
    public interface IConfigurationService
    {
        Configuration GetConfiguration();
    }
}
