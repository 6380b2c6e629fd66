/*
 * Loads the client's connection settings from the appSettings section of ePOP3Client.config into
 * public properties, which keep their defaults until LoadFromFile runs. The settings form two
 * groups that match Basket's two Connect overloads: the e-PMSI address, account and optional proxy
 * on one side, and the ePOP server address, port and encryption flag on the other.
 */
using System;
using System.Configuration;
using System.IO;

namespace Quatevia.ePOP3
{
    /// <summary>
    /// Paramètres du client ePOP : connexion directe à e-PMSI (par un proxy ou non) ou par un serveur ePOP
    /// </summary>
    public class EPOPClientConfiguration
    {
        /// <summary>
        /// Fichier des paramètres, à côté du programme
        /// </summary>
        public const string NomFichier = "ePOP3Client.config";

        #region Propriétés
        public bool DirectConnect { get; set; }
        public string EpmsiURL { get; set; }
        public string EpmsiUser { get; set; }
        public string EpmsiPassword { get; set; }
        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public bool UseProxyAutentification { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public string EpopServerIP { get; set; }
        public int EpopServerPort { get; set; }
        /// <summary>
        /// With this true and a port of 8080, Basket's ePOP Connect builds an https address ending
        /// in :8080/, while false gives http.
        /// </summary>
        public bool EncryptTransmission { get; set; }
        #endregion

        /// <summary>
        /// Lit les paramètres dans la section appSettings du fichier ePOP3Client.config
        /// </summary>
        public void LoadFromFile()
        {
            ExeConfigurationFileMap fichier = new ExeConfigurationFileMap();
            // The path comes from the application base directory rather than the current
            // directory, so the file is found whichever folder the program starts in.
            fichier.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NomFichier);
            KeyValueConfigurationCollection valeurs = ConfigurationManager.OpenMappedExeConfiguration(fichier, ConfigurationUserLevel.None).AppSettings.Settings;

            // Every key must be present, since a missing one yields a null element whose Value
            // throws. Flags must read true or false in any case, and ports must be integers, for
            // both groups whatever DirectConnect says.
            DirectConnect = Convert.ToBoolean(valeurs["DirectConnect"].Value);
            EpmsiURL = valeurs["EpmsiURL"].Value;
            EpmsiUser = valeurs["EpmsiUser"].Value;
            EpmsiPassword = valeurs["EpmsiPassword"].Value;
            UseProxy = Convert.ToBoolean(valeurs["UseProxy"].Value);
            ProxyHost = valeurs["ProxyHost"].Value;
            ProxyPort = Convert.ToInt32(valeurs["ProxyPort"].Value);
            UseProxyAutentification = Convert.ToBoolean(valeurs["UseProxyAutentification"].Value);
            ProxyUser = valeurs["ProxyUser"].Value;
            ProxyPassword = valeurs["ProxyPassword"].Value;
            EpopServerIP = valeurs["EpopServerIP"].Value;
            EpopServerPort = Convert.ToInt32(valeurs["EpopServerPort"].Value);
            EncryptTransmission = Convert.ToBoolean(valeurs["EncryptTransmission"].Value);
        }
    }
}
