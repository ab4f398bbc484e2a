/*
 * Reads Android's Java system properties http.proxyHost and http.proxyPort and returns a WebProxy
 * only when both are non-empty, otherwise null.
 */
using System;
using System.Net;
using Java.Lang;

namespace Core.Droid
{
  public class ProxyInfoProvider : AlreLio.IProxyInfoProvider
  {
    public WebProxy GetProxySettings()
    {
      string strProxyHost = JavaSystem.GetProperty("http.proxyHost");
      string strProxyPort = JavaSystem.GetProperty("http.proxyPort");
      bool isProxyHostEmptyOrNull = String.IsNullOrEmpty(strProxyHost);
      bool isProxyPortEmptyOrNull = String.IsNullOrEmpty(strProxyPort);
      // Returns null when either property is null or empty; with host h and port 8080 the proxy
      // address becomes "h:8080".
      if (isProxyHostEmptyOrNull || isProxyPortEmptyOrNull)
      {
        return null;
      }
      else
      {
        // build the proxy with host and port
        WebProxy clientProxy = new WebProxy($"{strProxyHost}:{strProxyPort}");
        return clientProxy;
      }
    }

  }

}
