using System.Net;

namespace Quatevia.ePOP3.Tools
{
    /// <summary>
    /// Outils du client ePOP
    /// </summary>
    public class Library
    {
        /// <summary>
        /// Crée le proxy, avec ses identifiants s'il demande une authentification ; null s'il n'est pas utilisé
        /// </summary>
        public static WebProxy CreateProxy(bool useProxy, string proxyHost, int proxyPort,
                                           bool useProxyAutentification, string proxyUser, string proxyPassword)
        {
            if (!useProxy)
                return null;

            WebProxy proxy = new WebProxy(proxyHost, proxyPort);
            if (useProxyAutentification)
                proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
            return proxy;
        }
    }
}
