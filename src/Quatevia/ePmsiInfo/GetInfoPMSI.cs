using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace Quatevia.ePmsiInfo
{
    /// <summary>
    /// Demande à la plateforme e-PMSI les informations de la dernière transmission
    /// </summary>
    public class GetInfoPMSI
    {
        #region Membres privés
        private ParamInfoPMSI _paramInfo;
        private Hashtable _infosPMSI;
        #endregion

        #region Propriétés

        /// <summary>
        /// Proxy par lequel la plateforme est jointe, aucun si null
        /// </summary>
        public IWebProxy ProxyParam { get; set; }

        /// <summary>
        /// Informations de la dernière transmission (NOM_ARCHIVE, SIGNATURE...), demandées à la première lecture
        /// </summary>
        public Hashtable InfosPMSI
        {
            get
            {
                if (_infosPMSI == null)
                    _infosPMSI = DemanderInfos();
                return _infosPMSI;
            }
        }

        /// <summary>
        /// Signature de la dernière archive transmise, "KO" si la plateforme n'en donne aucune
        /// </summary>
        public string SignatureArchive
        {
            get
            {
                if (InfosPMSI.Contains("SIGNATURE"))
                    return InfosPMSI["SIGNATURE"].ToString();
                return "KO";
            }
        }

        #endregion

        #region Constructeur

        public GetInfoPMSI(ParamInfoPMSI paramInfo)
        {
            _paramInfo = paramInfo;
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Interroge la plateforme, à l'adresse du paramètre URL_INFO_EPMSI, et lit sa réponse : une ligne CLE=VALEUR par information
        /// </summary>
        private Hashtable DemanderInfos()
        {
            string url = String.Format("{0}?finess={1}&annee={2}&periode={3}&champ={4}&statut={5}",
                ConfigurationManager.AppSettings["URL_INFO_EPMSI"], Uri.EscapeDataString(_paramInfo.Finess ?? string.Empty),
                _paramInfo.Annee, _paramInfo.Periode, _paramInfo.ChampDuPMSI, _paramInfo.StatutEtablissement);

            HttpWebRequest requete = (HttpWebRequest)WebRequest.Create(url);
            requete.Proxy = ProxyParam;

            Hashtable infos = new Hashtable();
            using (WebResponse reponse = requete.GetResponse())
            using (StreamReader lecteur = new StreamReader(reponse.GetResponseStream(), Encoding.UTF8))
            {
                string ligne;
                while ((ligne = lecteur.ReadLine()) != null)
                {
                    int egal = ligne.IndexOf('=');
                    if (egal > 0)
                        infos[ligne.Substring(0, egal)] = ligne.Substring(egal + 1);
                }
            }
            return infos;
        }

        #endregion
    }
}
