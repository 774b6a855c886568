/*
 * Configures an HttpClientHandler to use the system's default proxy when that proxy applies to the
 * given address. If no proxy applies, or the check throws (for example on an unparseable url), the
 * handler is returned unchanged and the failure is only logged.
 */
using System;
using System.Net;
using System.Net.Http;
using Shared;

namespace Util
{
    public static class HttpClientHandlerExtensionMethods
    {
        // Sends the requests for url through the system proxy (with the user's credentials) when one is set for it.
        public static HttpClientHandler FetchHandlerWithProxyCheck(this HttpClientHandler handler, string url, ILog log)
        {
            try
            {
                var uri = new Uri(url);
                IWebProxy proxy = HttpClient.DefaultProxy;
                // A null proxy makes the comparison null rather than false, so no proxy is used. A
                // proxy that returns the address itself means a direct connection.
                Uri proxyUri = proxy?.IsBypassed(uri) == false ? proxy.GetProxy(uri) : null;
                if (proxyUri != null && proxyUri != uri)
                {
                    handler.UseProxy = true;
                    handler.DefaultProxyCredentials = CredentialCache.DefaultCredentials;
                    log?.LogDebug(typeof(HttpClientHandlerExtensionMethods), "Using proxy " + proxyUri + " for " + url);
                }
            }
            catch (Exception ex)
            {
                log?.LogException(typeof(HttpClientHandlerExtensionMethods), "Proxy check failed for " + url, ex);
            }

            return handler;
        }
    }
}
