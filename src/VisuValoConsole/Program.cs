using System;
using System.Configuration;
using System.IO;
using Quatevia.Lets.Metier;
using Quatevia.Pmsi.Lamda.Donnees;

namespace VisuValoConsole
{
    /// <summary>
    /// Point d'entrée : récupère la dernière archive e-PMSI, la charge avec la valorisation ORTHO dans la base de travail
    /// et écrit le fichier résultat
    /// </summary>
    class Program
    {
        /// <summary>
        /// Arguments : FINESS ANNEE PERIODE STATUT DOSSIER_ARCHIVES FICHIER_VALO FICHIER_RESULTAT [FINESS_PMSI]
        /// </summary>
        /// <returns>0 si le fichier résultat est écrit, 1 sinon</returns>
        static int Main(string[] args)
        {
            if (args.Length != 7 && args.Length != 8)
            {
                Console.Error.WriteLine("Usage : VisuValoConsole.exe FINESS ANNEE PERIODE STATUT(dgf|oqn) DOSSIER_ARCHIVES FICHIER_VALO FICHIER_RESULTAT [FINESS_PMSI]");
                return 1;
            }

            try
            {
                Moteur.boolPbFINESS = args.Length == 8;
                if (Moteur.boolPbFINESS)
                {
                    Moteur.FicFINESS = ConfigurationManager.AppSettings["FIC_FINESS"];
                    Moteur.CalculeFiness(args[7]);
                }

                paramSQLite.RepTravail = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
                paramSQLite.RecalculeCheminBase();
                if (!GestionBase.CreationBase())
                    return 1;

                ArchiveePmsi archive = new ArchiveePmsi();
                archive.RepertoiresauvegardeArchive = args[4];
                archive.Repertoiretmp = paramSQLite.RepTravail + ConfigurationManager.AppSettings["REP_TEMP"];
                ArchiveePmsi.StatutEtablissement = (ArchiveePmsi.Statut)Enum.Parse(typeof(ArchiveePmsi.Statut), args[3]);
                if (!archive.RecupArchiveEPmsi(args[0], args[1], args[2]))
                {
                    Console.Error.WriteLine("Traitement arrêté : aucune archive e-PMSI n'a pu être récupérée.");
                    return 1;
                }

                // RecupArchiveEPmsi ne laisse dans tmp que le .sta et le .tra.txt de la période utilisée
                string repertoireFichiers = archive.Repertoiretmp + "tmp\\";
                GestionBase.Import_TRA(Directory.GetFiles(repertoireFichiers, "*.tra.txt")[0], "TRA");
                GestionBase.Import_STA(Directory.GetFiles(repertoireFichiers, "*.sta")[0], "STA");
                GestionBase.Import_VALO(args[5], "ORTHO");
                GestionBase.CREATE_EPMSI_LOCAL("EPMSI_LOCAL");
                GestionBase.CREATE_EPMSI_PMSI("EPMSI_PMSI");
                GestionBase.CreateResultFile(args[0], args[5], args[6]);
                GestionBase.CleanUpDB();

                Console.WriteLine("Fichier résultat écrit : " + args[6]);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Erreur : " + ex.Message);
                return 1;
            }
        }
    }
}
