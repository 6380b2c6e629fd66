/*
 * Fetches the validated e-PMSI archive for an establishment and period through ImporterSrv, unzips
 * its out.zip into the working folder, and keeps only the expected .sta and .tra.txt files.
 * RecupArchiveEPmsi drives the whole flow. When the requested period yields nothing usable it
 * falls back to period 0, then calls DezipperFichier, which reuses the shared _archive instance.
 * Both folder properties and the static StatutEtablissement must be set before calling. The FINESS
 * used in file names comes from Moteur's static state, and every failure past the user message
 * ends as a false return.
 */
using System;
using Quatevia.Lets.Metier;
using Quatevia.ePmsiInfo;
using System.IO;
using System.Windows.Forms;

namespace VisuValoConsole
{
    /// <summary>
    /// Classe permettant de récupèrer les données PMSI
    /// </summary>
    class ArchiveePmsi
    {
        #region Propriétés
        /// <summary>
        /// Backup folder holding the PMSI archives; it is passed to ImporterSrv for the search and
        /// to _archive for unzipping.
        /// </summary>
        private string _repertoiresauvegardeArchive;
        public string RepertoiresauvegardeArchive
        {
            get { return _repertoiresauvegardeArchive; }
            set { _repertoiresauvegardeArchive = value; }
        }
        /// <summary>
        /// Working folder the archive is unzipped into; paths are built by appending tmp\ directly,
        /// so it must end with a directory separator.
        /// </summary>
        private string _repertoiretmp;
        public string Repertoiretmp
        {
            get { return _repertoiretmp; }
            set { _repertoiretmp = value; }
        }
        /// <summary>
        /// Static, so it is shared by all instances; its ToString, "dgf" or "oqn", is sent to
        /// ImporterSrv as the statut.
        /// </summary>
        public static Statut StatutEtablissement { get; set; }
        #endregion

        /// <summary>
        /// Méthode permettant de dézipper un fichier
        /// </summary>
        /// <param name="nomfichier">Nom du fichier à dézipper</param>
        /// <returns>Retourne Vrai si le dézippage a réussi Faux si le dézippage échoue</returns>
        private bool DezipperFichier(string nomfichier)
        {
            // Points the shared _archive at the current folders before every unzip; any exception
            // becomes false, which RecupArchiveEPmsi turns into a false return.
            try
            {
                _archive.RepertoireTmp = Repertoiretmp;
                _archive.DossierSauvegarde = RepertoiresauvegardeArchive;
                return _archive.DezipperFichier(nomfichier);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Méthode permettant de récupèrer les fichiers à traiter dans l'archive e-Pmsi
        /// </summary>
        /// <param name="Finess">Numéro finess de l'établissement</param>
        /// <param name="Annee">Année du pmsi à traiter</param>
        /// <param name="Periode">Période (mois ou trimestrielle) du pmsi à traiter</param>
        public bool RecupArchiveEPmsi(string Finess, string Annee, string Periode)
        {
            try
            {
                string NumFiness;

                // File names to keep use Moteur.NoFinessPMSI when boolPbFINESS is set, otherwise
                // the given Finess; the platform query below still receives Finess.
                if (Moteur.boolPbFINESS)
                    NumFiness = Moteur.NoFinessPMSI;
                else
                    NumFiness = Finess;

                string fichier = string.Empty;
                string erreur = string.Empty;

                ImporterSrv importSrv = new ImporterSrv();

                importSrv.RepTrav = Repertoiretmp;

                // Yields an archive path prefix, "" when the platform signature is KO, or text
                // starting with "Erreur:"; an exception thrown here lands in the outer catch and
                // gives false.
                fichier = importSrv.RecupereFichierValiderEPmsi(Finess, Annee, Periode, StatutEtablissement.ToString(), RepertoiresauvegardeArchive);
                if (string.IsNullOrEmpty(fichier) || fichier.StartsWith("Erreur:"))
                {
                    erreur = fichier;
                    // Retries with period 0 and stores it in Periode, so a request for period 3
                    // that fails keeps files named <finess>.<annee>.0.sta; the error texts of both
                    // attempts are joined in the message shown.
                    fichier = importSrv.RecupereFichierValiderEPmsi(Finess, Annee, "0", StatutEtablissement.ToString(), RepertoiresauvegardeArchive);
                    Periode = "0";
                    if (fichier.StartsWith("Erreur:"))
                    {
                        erreur += fichier;
                    }
                    if (string.IsNullOrEmpty(fichier) || fichier.StartsWith("Erreur:"))
                    {
                        MessageBox.Show("Aucune archive exploitable n'a été trouvée ! " + erreur, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                }

                // The returned prefix gets "out.zip" appended, so only the out part of the archive
                // is unzipped; the unzip and empty-archive errors thrown inside are caught below
                // as false.
                try
                {
                    //Dézippe fichier
                    if (DezipperFichier(fichier + "out.zip") == false)
                    {
                        throw new Exception("Erreur lors de la décompression de l'archive");
                    }

                    // Lists only top-level files, so the tmp subfolder created below is never
                    // among them.
                    string[] listefichiers = Directory.GetFiles(Repertoiretmp);

                    if (listefichiers.Length == 0)
                    {
                        throw new Exception("Archive vide");
                    }

                    //Trie le tableau dans l'ordre alphabétique
                    Array.Sort(listefichiers);

                    //Crée un répertoire temporaire
                    if (Directory.Exists(Repertoiretmp + "tmp\\"))
                    {
                        // Removes any tmp folder left by an earlier run so it starts empty.
                        foreach (string fichierZip in Directory.GetFiles(Repertoiretmp + "tmp\\"))
                        {
                            File.Delete(fichierZip);
                        }
                        Directory.Delete(Repertoiretmp + "tmp\\", true);
                    }
                    Directory.CreateDirectory(Repertoiretmp + "tmp\\");

                    //Supprime les fichiers non attendus
                    foreach (string fichierZip in listefichiers)
                    {
                        FileInfo fileInfoZip = new FileInfo(fichierZip);
                        // The .sta match ignores case while the .tra.txt match below is
                        // case-sensitive; matches are copied into tmp, replacing an earlier copy,
                        // and also stay in the working folder, while every other file is deleted.
                        if (String.Compare(fileInfoZip.Name, NumFiness + "." + Annee + "." + Periode + ".sta", true) == 0)
                        {
                            if (File.Exists(Repertoiretmp + "tmp\\" + NumFiness + "." + Annee + "." + Periode + ".sta"))
                                File.Delete(Repertoiretmp + "tmp\\" + NumFiness + "." + Annee + "." + Periode + ".sta");
                            File.Copy(fichierZip, Repertoiretmp + "tmp\\" + NumFiness + "." + Annee + "." + Periode + ".sta");
                        }
                        else if (fileInfoZip.Name == NumFiness + "." + Annee + "." + Periode + ".tra.txt")
                        {
                            if (File.Exists(Repertoiretmp + "tmp\\" + NumFiness + "." + Annee + "." + Periode + ".tra.txt"))
                                File.Delete(Repertoiretmp + "tmp\\" + NumFiness + "." + Annee + "." + Periode + ".tra.txt");
                            File.Copy(fichierZip, Repertoiretmp + "tmp\\" + NumFiness + "." + Annee + "." + Periode + ".tra.txt");
                        }
                        else File.Delete(fichierZip);
                    }

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

   
        /// <summary>
        /// Single Archive instance reused for every unzip of this object; DezipperFichier resets
        /// its folders each time.
        /// </summary>
        private Quatevia.ePmsiInfo.Archive _archive = new Quatevia.ePmsiInfo.Archive();

        /// <summary>
        /// ImporterSrv maps oqn to StatutEtab.dgs and dgf to ars.
        /// </summary>
        public enum Statut {dgf, oqn}
    }
}
