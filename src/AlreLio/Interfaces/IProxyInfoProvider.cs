using System.Net;

namespace AlreLio
{
    /// <summary>
    /// The device's HTTP proxy, or null when none is set.
    /// </summary>
    public interface IProxyInfoProvider
    {
        WebProxy GetProxySettings();
    }
}
