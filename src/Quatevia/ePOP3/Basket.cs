using System;
using System.Net;
using Quatevia.ePOP3.Tools;

namespace Quatevia.ePOP3
{
    /// <summary>
    /// Panier du client ePOP : sa connexion à e-PMSI, directe ou par un serveur ePOP
    /// </summary>
    public class Basket
    {
        /// <summary>
        /// Transmetteur de la connexion établie par Connect
        /// </summary>
        public Transmitter Transmitter { get; private set; }

        /// <param name="repertoire">Répertoire du panier, dont le test de connexion ne se sert pas</param>
        public Basket(string repertoire)
        {
        }

        /// <summary>
        /// Connexion directe à l'adresse e-PMSI, par le proxy s'il est utilisé
        /// </summary>
        public void Connect(string url, string utilisateur, string motDePasse, bool useProxy, string proxyHost, int proxyPort,
                            bool useProxyAutentification, string proxyUser, string proxyPassword)
        {
            Transmitter = new Transmitter(new Uri(url), new NetworkCredential(utilisateur, motDePasse),
                Library.CreateProxy(useProxy, proxyHost, proxyPort, useProxyAutentification, proxyUser, proxyPassword));
        }

        /// <summary>
        /// Connexion par le serveur ePOP à l'adresse IP et au port donnés
        /// </summary>
        public void Connect(string ip, int port, string utilisateur, string motDePasse, bool crypter)
        {
            Transmitter = new Transmitter(new Uri((crypter ? "https://" : "http://") + ip + ":" + port + "/"),
                new NetworkCredential(utilisateur, motDePasse), null);
        }
    }

    /// <summary>
    /// Transmetteur vers l'adresse de la connexion
    /// </summary>
    public class Transmitter
    {
        #region Membres privés
        private Uri _adresse;
        private ICredentials _identifiants;
        private IWebProxy _proxy;
        #endregion

        public Transmitter(Uri adresse, ICredentials identifiants, IWebProxy proxy)
        {
            _adresse = adresse;
            _identifiants = identifiants;
            _proxy = proxy;
        }

        /// <summary>
        /// Teste l'adresse de la connexion : lève une exception si elle ne répond pas 200
        /// </summary>
        public void TestURL()
        {
            HttpWebRequest requete = (HttpWebRequest)WebRequest.Create(_adresse);
            requete.Credentials = _identifiants;
            requete.Proxy = _proxy;

            using (HttpWebResponse reponse = (HttpWebResponse)requete.GetResponse())
            {
                if (reponse.StatusCode != HttpStatusCode.OK)
                    throw new WebException("Réponse " + (int)reponse.StatusCode + " de " + _adresse);
            }
        }
    }
}
