/*
 * Queries the e-PMSI platform for an establishment's latest transmission and locates the matching
 * backup archive on disk. RecupereFichierValiderEPmsi first calls ChargerInfoPMSI. That method
 * connects with ePOP3 settings loaded from file, then stores the archive signature, archive name
 * and region validation flag in private fields. The three read-only properties throw until that
 * load has filled them. The archive search then returns a path prefix, or an error text starting
 * with "Erreur:" that callers test for, and exceptions pass through LotasException, whose
 * constructor throws a plain Exception carrying the context in brackets.
 */
using System;
using System.Collections;
using Quatevia.ePmsiInfo;
using Quatevia.ePOP3;
using System.Configuration;

using Quatevia.ePOP3.Tools;



namespace VisuValoConsole
{
    public class ImporterSrv
    {
        #region Membres privés
        /// <summary>
        /// Base working folder; REP_TEMP from the app settings is appended to it to form the
        /// archive's temporary folder.
        /// </summary>
        private string _repTrav;
        /// <summary>
        /// These three are filled by ChargerInfoPMSI: the region flag as "true" or "false", the
        /// archive name or "KO", and the signature from the platform.
        /// </summary>
        private string _region_validated;
        private string _nomArchivePMSI;
        private string _signatureArchivePMSI;
        #endregion


        public string RepTrav
        {
            get { return _repTrav; }
            set { _repTrav = value; }
        }
        /// <summary>
        /// Each of these getters throws while its field is null or empty, that is before
        /// ChargerInfoPMSI has run; after a load Region_validated is always "true" or "false".
        /// </summary>
        public string Region_validated
        {
            get
            {
                if (String.IsNullOrEmpty(_region_validated))
                    throw new Exception("Il faut charger les infos PMSI avec la méthode ChargerInfoPMSI");
                return _region_validated;
            }
        }

        public string NomArchivePMSI
        {
            get
            {
                if (String.IsNullOrEmpty(_nomArchivePMSI))
                    throw new Exception("Il faut charger les infos PMSI avec la méthode ChargerInfoPMSI");
                return _nomArchivePMSI;
            }
        }

        /// <summary>
        /// Replaced on every ChargerInfoPMSI call by the platform's info table; the load code
        /// allows it to be null.
        /// </summary>
        public Hashtable InfoPMSI { get; set; }

        public string SignatureArchivePMSI
        {
            get
            {
                if (String.IsNullOrEmpty(_signatureArchivePMSI))
                    throw new Exception("Il faut charger les infos PMSI avec la méthode ChargerInfoPMSI");
                return _signatureArchivePMSI;
            }
        }

        /// <summary>
        /// Returns a path prefix, "" when the signature is KO, or an "Erreur:" message for known
        /// archive errors and an unvalidated region; anything else is thrown.
        /// </summary>
        public string RecupereFichierValiderEPmsi(string finess, string annee, string periode, 
                    string statut, string dossiersauvegarde)
        {
            Archive archive = null;
            string pfichierarchive = "";

            try
            {
                // annee and periode must parse as integers. Trace: a false load throws
                // "[ChargerInfoPMSI]:Problème de connexion…", the outer catch wraps it again, and
                // the caller sees "[Erreur import données PMSI]:[ChargerInfoPMSI]:Problème de
                // connexion…".
                if (!ChargerInfoPMSI(finess, Convert.ToInt32(annee), Convert.ToInt32(periode), statut))
                    throw new LotasException("Problème de connexion à la plateforme e-PMSI, veuillez réessayer plus tard", null, "ChargerInfoPMSI");

                // A KO signature returns "" without searching; RecupArchiveEPmsi treats that like
                // an error and retries with period 0.
                if (SignatureArchivePMSI == "KO")
                    return pfichierarchive;

                archive = new Archive();
                archive.DossierSauvegarde = dossiersauvegarde;
                // If REP_TEMP is absent, concatenating null yields RepTrav alone.
                archive.RepertoireTmp = RepTrav + ConfigurationManager.AppSettings["REP_TEMP"];      //code repertoire temporaire
                try
                {
                    // These endings are handed to the archive as its filtered extensions.
                    string[] filtreext = { "err.txt", "dif.txt", "log.txt", "lamda.info" };
                    archive.ExtensionsFiltrees = filtreext;
                    pfichierarchive = archive.SearchBackUpFile(finess, annee, periode, SignatureArchivePMSI, 
                        NomArchivePMSI);

                    // An unvalidated region replaces a found path with an error text, so the
                    // archive is not used even when it is present.
                    if (Region_validated != "true")
                        pfichierarchive = "Erreur: l' " + "\u00AB" + " archive PMSI : " + NomArchivePMSI + ".*.zip" + " \u00BB" + " qui correspond à la dernière transmission e-PMSI, n'est pas validé par la région";
                }
                catch (EPmsiInfoException ex)
                {
                    string messageErreur = "";
                    // Known archive error codes become "Erreur:" texts that are returned, not
                    // thrown; the missing-archive message names the expected
                    // NomArchivePMSI.*.in.zip and .out.zip pair.
                    if (ex.CodeErreur == EPmsiInfoException.CodErreur.RepBackupVide)
                        messageErreur = "Erreur: Vous devez sélectionner le répertoire de vos " +  "\u00AB"  +  " archives PMSI " + "\u00BB" + " ";
                    else if (ex.CodeErreur == EPmsiInfoException.CodErreur.ArchiveInexistante)
                        messageErreur = "Erreur: Le dossier indiqué ne comporte aucune " +  "\u00AB"  +  " archive PMSI " + "\u00BB" + " composée de 2 fichiers nommés '" + NomArchivePMSI + ".*.in.zip' et '" + NomArchivePMSI + ".*.out.zip'";
                    else if (ex.CodeErreur == EPmsiInfoException.CodErreur.FichierArchiveInexistant ||
                        ex.CodeErreur == EPmsiInfoException.CodErreur.KitSoftExotiqueSpecifiqueColl)
                    {
                        // NomArchivePMSI is "KO" when the platform gave no archive name; the message
                        // then names none.
                        if (NomArchivePMSI != "KO")
                            messageErreur = "Erreur: Le dossier indiqué ne comporte pas l' " +  "\u00AB"  +  " archive PMSI " + "\u00BB" + " qui correspond à la dernière transmission e-PMSI : " + NomArchivePMSI + ".*.zip";
                        else
                            messageErreur = "Erreur: Le dossier indiqué ne comporte pas l' " +  "\u00AB"  +  " archive PMSI " + "\u00BB" + " qui correspond à la dernière transmission e-PMSI.";
                    }
                    else
                        messageErreur = "Erreur: " + ex.Message;

                    return messageErreur;
                }
                catch (Exception e)
                {
                    // Any other failure is rethrown with context and then wrapped again by the
                    // outer catch, giving two bracketed prefixes.
                    throw new LotasException(e.Message, e, "Import données PMSI");
                }

                // An empty result here means the search found nothing, which throws rather than
                // returning "".
                if (String.IsNullOrEmpty(pfichierarchive))
                    throw new Exception("Archive introuvable");

                return pfichierarchive;
            }
            catch (Exception ex)
            {
                throw new LotasException(ex.Message, ex, "Erreur import données PMSI");
            }
        }

        /// <summary>
        /// Returns false only when connecting or testing the ePOP3 URL fails; other failures throw
        /// through LotasException, and true means the fields below are filled.
        /// </summary>
        public bool ChargerInfoPMSI(string finess, int annee, int periode, string statut)
        {
            try
            {
                ParamInfoPMSI paraminfo = new ParamInfoPMSI();
                InfoPMSI = new Hashtable();
                paraminfo.Annee = annee;
                paraminfo.Finess = finess;
                paraminfo.Periode = periode;
                paraminfo.ChampDuPMSI = EnumParamEpmsi.ChampPMSI.ssr_smr_had_psy;

                // Only "oqn" maps to dgs; every other statut, including "dgf", maps to ars.
                if (statut == "oqn")
                {
                    paraminfo.StatutEtablissement = EnumParamEpmsi.StatutEtab.dgs;
                }
                else
                {
                    paraminfo.StatutEtablissement = EnumParamEpmsi.StatutEtab.ars;
                }

                GetInfoPMSI getInfosPMSI = new GetInfoPMSI(paraminfo);


                // Connection settings, credentials and proxy included, come from the client
                // configuration file.
                EPOPClientConfiguration clientConfigEPOP = new EPOPClientConfiguration();
                clientConfigEPOP.LoadFromFile();

                Quatevia.ePOP3.Basket ePOPClient = new Basket(String.Empty);
                try
                {
                    // DirectConnect selects a direct connection to the e-PMSI URL with optional
                    // proxy; otherwise the connection goes through the ePOP server address and
                    // port.
                    if (clientConfigEPOP.DirectConnect)
                        ePOPClient.Connect(clientConfigEPOP.EpmsiURL, clientConfigEPOP.EpmsiUser, clientConfigEPOP.EpmsiPassword, clientConfigEPOP.UseProxy,
                                        clientConfigEPOP.ProxyHost, clientConfigEPOP.ProxyPort, clientConfigEPOP.UseProxyAutentification,
                                        clientConfigEPOP.ProxyUser, clientConfigEPOP.ProxyPassword);
                    else
                        ePOPClient.Connect(clientConfigEPOP.EpopServerIP, clientConfigEPOP.EpopServerPort, clientConfigEPOP.EpmsiUser,
                                        clientConfigEPOP.EpmsiPassword, clientConfigEPOP.EncryptTransmission);

                    ePOPClient.Transmitter.TestURL();  //Teste l'URL du serveur ePop3
                }
                catch
                {
                    return false;
                }

                // The proxy is attached to the info request before InfosPMSI and SignatureArchive
                // are read.
                if (clientConfigEPOP.UseProxy)
                    getInfosPMSI.ProxyParam = Library.CreateProxy(clientConfigEPOP.UseProxy, clientConfigEPOP.ProxyHost,
                        clientConfigEPOP.ProxyPort,
                        clientConfigEPOP.UseProxyAutentification, clientConfigEPOP.ProxyUser, clientConfigEPOP.ProxyPassword);
                InfoPMSI = getInfosPMSI.InfosPMSI;
                _signatureArchivePMSI = getInfosPMSI.SignatureArchive;
                _nomArchivePMSI = string.Empty;

                // A null table or missing NOM_ARCHIVE entry sets the name to "KO", which the error
                // messages check for.
                if (InfoPMSI != null && InfoPMSI.Contains("NOM_ARCHIVE"))
                    _nomArchivePMSI = InfoPMSI["NOM_ARCHIVE"].ToString();
                else
                    _nomArchivePMSI = "KO";  // Indiquer qu'il n'y a pas d'archive
                // Defaults to "false"; every value containing the text region_validated is
                // checked, the last one wins, and it gives "true" only if that value also contains
                // "true", as in "region_validated=true".
                _region_validated = "false";

                if (InfoPMSI != null)
                {
                    foreach (System.Collections.DictionaryEntry de in InfoPMSI)
                    {
                        if (de.Value.ToString().Contains("region_validated"))
                        {
                            _region_validated = de.Value.ToString().Contains("true") ? "true" : "false";

                        }
                    }
                }
                else
                {
                    _region_validated = "false";
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new LotasException(ex.Message, ex, "ChargerInfoPMSI");
            }
        }

        /// <summary>
        /// The constructor throws a new Exception with message "[Context]:message" and the same
        /// inner exception, so that Exception, not a LotasException, is what propagates from each
        /// throw new LotasException.
        /// </summary>
        public class LotasException : Exception
        {

            public LotasException(string message, Exception innerException, string Context)
                : base(message, innerException)
            {
                throw new Exception(String.Format("[{0}]:{1}", Context, message), innerException);
            }
        }


    }
}
