using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Quatevia.ePmsiInfo
{
    /// <summary>
    /// Archives PMSI sauvegardées par l'établissement : paires de fichiers NOM.*.in.zip et NOM.*.out.zip
    /// </summary>
    public class Archive
    {
        #region Propriétés

        /// <summary>
        /// Répertoire où l'archive est dézippée
        /// </summary>
        public string RepertoireTmp { get; set; }

        /// <summary>
        /// Répertoire des sauvegardes des archives PMSI
        /// </summary>
        public string DossierSauvegarde { get; set; }

        /// <summary>
        /// Fins de noms des fichiers de l'archive qui n'entrent pas dans sa signature
        /// </summary>
        public string[] ExtensionsFiltrees { get; set; }

        #endregion

        #region Méthodes

        /// <summary>
        /// Dézippe une archive dans RepertoireTmp, en remplaçant les fichiers déjà présents
        /// </summary>
        /// <param name="nomfichier">Chemin de l'archive, tel que SearchBackUpFile le donne</param>
        /// <returns>Vrai si le dézippage a réussi, Faux sinon</returns>
        public bool DezipperFichier(string nomfichier)
        {
            try
            {
                Directory.CreateDirectory(RepertoireTmp);
                using (ZipArchive zip = ZipFile.OpenRead(nomfichier))
                {
                    foreach (ZipArchiveEntry entree in zip.Entries)
                    {
                        if (entree.Name.Length > 0)
                            entree.ExtractToFile(Path.Combine(RepertoireTmp, entree.Name), true);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Recherche dans DossierSauvegarde l'archive nomArchive dont la signature est celle donnée par e-PMSI
        /// </summary>
        /// <param name="finess">Numéro finess de l'établissement</param>
        /// <param name="annee">Année du pmsi</param>
        /// <param name="periode">Période du pmsi</param>
        /// <param name="signature">Signature de la dernière archive transmise</param>
        /// <param name="nomArchive">Nom de la dernière archive transmise</param>
        /// <returns>Chemin de l'archive sans son "out.zip" final</returns>
        public string SearchBackUpFile(string finess, string annee, string periode, string signature, string nomArchive)
        {
            if (String.IsNullOrEmpty(DossierSauvegarde) || !Directory.Exists(DossierSauvegarde))
                throw new EPmsiInfoException("Répertoire des archives PMSI non renseigné", EPmsiInfoException.CodErreur.RepBackupVide);

            bool paireTrouvee = false;
            foreach (string fichierOut in Directory.GetFiles(DossierSauvegarde, nomArchive + ".*.out.zip"))
            {
                string debut = fichierOut.Substring(0, fichierOut.Length - "out.zip".Length);
                if (!File.Exists(debut + "in.zip"))
                    continue;

                paireTrouvee = true;
                if (CalculerSignature(fichierOut) == signature)
                    return debut;
            }

            if (!paireTrouvee)
                throw new EPmsiInfoException("Aucune archive " + nomArchive, EPmsiInfoException.CodErreur.ArchiveInexistante);
            throw new EPmsiInfoException("Aucune archive " + nomArchive + " de signature " + signature, EPmsiInfoException.CodErreur.FichierArchiveInexistant);
        }

        /// <summary>
        /// Signature d'une archive : MD5 en hexadécimal minuscule du contenu de ses fichiers pris par ordre de nom,
        /// sans ceux dont le nom finit par une des ExtensionsFiltrees
        /// </summary>
        /// <param name="fichierOut">Chemin du fichier out.zip</param>
        private string CalculerSignature(string fichierOut)
        {
            using (ZipArchive zip = ZipFile.OpenRead(fichierOut))
            using (MD5 md5 = MD5.Create())
            {
                List<ZipArchiveEntry> entrees = new List<ZipArchiveEntry>(zip.Entries);
                entrees.Sort((a, b) => String.CompareOrdinal(a.FullName, b.FullName));

                using (CryptoStream calcul = new CryptoStream(Stream.Null, md5, CryptoStreamMode.Write))
                {
                    foreach (ZipArchiveEntry entree in entrees)
                    {
                        if (ExtensionsFiltrees != null && Array.Exists(ExtensionsFiltrees, ext => entree.FullName.EndsWith(ext)))
                            continue;

                        using (Stream flux = entree.Open())
                            flux.CopyTo(calcul);
                    }
                }
                return BitConverter.ToString(md5.Hash).Replace("-", "").ToLowerInvariant();
            }
        }

        #endregion
    }
}
