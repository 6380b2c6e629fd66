/*
 * Runs the program's Main in-process, as a command line would, and checks its exit code, what it
 * writes to standard error, the tab-separated result file and the working SQLite database left
 * afterwards. Each run declares one transmission and builds its archive first, so Main can fetch
 * the files, import them and join the stays with the valuation file.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Quatevia.Lets.Metier;
using Xunit;

namespace VisuValoConsole.Tests
{
    /// <summary>
    /// Le programme lancé par son Main, comme l'utilisateur le lance
    /// </summary>
    public class ProgrammeTests : TestsBase
    {
        /// <summary>
        /// Holds the standard error captured by the latest Lancer, and is set even when Main
        /// throws.
        /// </summary>
        private string _erreurs;

        /// <summary>
        /// Lance Main avec ces arguments ; garde ce qu'il écrit sur la sortie d'erreur
        /// </summary>
        private int Lancer(params string[] arguments)
        {
            TextWriter sortieErreur = Console.Error;
            StringWriter erreurs = new StringWriter();
            Console.SetError(erreurs);
            try
            {
                // The entry point is static, so the target is null. The argument array is wrapped
                // so that it reaches Main as its single string[] parameter instead of being spread
                // out.
                return (int)typeof(ArchiveePmsi).Assembly.EntryPoint.Invoke(null, new object[] { arguments });
            }
            finally
            {
                // Console.Error is restored in finally so that a failing run does not leave later
                // tests writing into this StringWriter.
                Console.SetError(sortieErreur);
                _erreurs = erreurs.ToString();
            }
        }

        /// <summary>
        /// Fichier de valorisation : SIGNE2, puis un signe sans séjour, puis SIGNE1
        /// </summary>
        private string EcrireValo()
        {
            string valo = Path.Combine(Travail, "valo.csv");
            // SIGN values are padded to 20 characters. INCONNU matches no stay, so the expected
            // result has no row for it.
            File.WriteAllLines(valo, new[]
            {
                "NO;IDX;SIGN;AGE;PTH;PTG;TVP;EP",
                "a;10;" + "SIGNE2".PadRight(20) + ";70;1;0;0;0",
                "b;11;" + "INCONNU".PadRight(20) + ";50;0;1;0;0",
                "c;12;" + "SIGNE1".PadRight(20) + ";81;0;0;1;1",
            });
            return valo;
        }

        private string[] ArgumentsValides()
        {
            Transmissions("123456789;2024;3;ars;123456789.2024.3;" + CreerArchiveSejours("123456789", "2024", "3", "20240410120000") + ";true");
            // The command line says dgf while the transmission says ars, which are the two names
            // of the same status.
            return new[] { "123456789", "2024", "3", "dgf", Archives, EcrireValo(), "resultat.txt" };
        }

        private List<string> TablesDeLaBase()
        {
            List<string> tables = new List<string>();
            // FailIfMissing makes a missing database throw instead of creating an empty one that
            // would let Assert.Empty pass.
            using (SQLiteConnection base_ = new SQLiteConnection("Data Source=" + Path.Combine(Travail, "visu.s3db") + ";FailIfMissing=True"))
            {
                base_.Open();
                SQLiteCommand cmd = base_.CreateCommand();
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using (SQLiteDataReader lecteur = cmd.ExecuteReader())
                    while (lecteur.Read())
                        tables.Add(lecteur.GetString(0));
            }
            return tables;
        }

        [Fact]
        public void Main_ecrit_une_ligne_par_valorisation_liee_dans_l_ordre_du_fichier_puis_vide_la_base()
        {
            Assert.Equal(0, Lancer(ArgumentsValides()));

            // Rows follow the order of the valuation file, SIGNE2 before SIGNE1. Dates turn from
            // ddMMyyyy into dd/MM/yyyy, so 01022024 becomes 01/02/2024.
            Assert.Equal(new[]
            {
                "FINESS\tNO_RSS\tNO_ADMIN\tDATE_ENT\tDATE_SOR\tGHM\tAGE\tPTH\tPTG\tTVP\tEP",
                "123456789\t" + "RSS2".PadRight(20) + "\t" + "ADM2".PadRight(20) + "\t10/02/2024\t20/02/2024\t08C48A\t70\t1\t0\t0\t0",
                "123456789\t" + "RSS1".PadRight(20) + "\t" + "ADM1".PadRight(20) + "\t01/02/2024\t05/02/2024\t05M09T\t81\t0\t0\t1\t1",
            }, File.ReadAllLines("resultat.txt"));
            Assert.Empty(TablesDeLaBase());
        }

        [Fact]
        public void Main_avec_un_FINESS_PMSI_prend_ses_fichiers_et_l_ecrit_dans_le_resultat()
        {
            File.WriteAllText("finess.txt", "987654321;111111111\r\n");
            string signature = CreerArchiveSejours("987654321", "2024", "3", "20240410120000");
            // The transmission is declared for 123456789 but names the 987654321 archive, which
            // the eighth argument selects, and every data row then starts with 987654321.
            Transmissions("123456789;2024;3;ars;987654321.2024.3;" + signature + ";true");

            Assert.Equal(0, Lancer("123456789", "2024", "3", "dgf", Archives, EcrireValo(), "resultat.txt", "987654321"));

            string[] lignes = File.ReadAllLines("resultat.txt");
            Assert.Equal(3, lignes.Length);
            Assert.All(lignes.Skip(1), ligne => Assert.StartsWith("987654321\t", ligne));
        }

        [Fact]
        public void CalculeFiness_previent_d_un_FINESS_PMSI_absent_du_fichier()
        {
            Moteur.FicFINESS = Path.Combine(Travail, "finess.txt");
            File.WriteAllText(Moteur.FicFINESS, "987654321;111111111\r\n");

            // A FINESS missing from the file produces exactly one warning message.
            Assert.Contains("ne fait pas partie de la liste des n° FINESS", Assert.Single(Messages(() => Moteur.CalculeFiness("555555555"))));
        }

        [Fact]
        public void Main_s_arrete_quand_la_plateforme_est_injoignable()
        {
            string[] arguments = ArgumentsValides();
            // Only the platform address is closed while the archive and transmission stay valid,
            // so the failure comes from the connection alone.
            ParametrerEPOP("EpmsiURL", "http://127.0.0.1:" + PortFerme() + "/");

            Assert.Equal(1, Lancer(arguments));

            Assert.Contains("Traitement arrêté", _erreurs);
            Assert.False(File.Exists("resultat.txt"));
        }

        [Fact]
        public void Main_s_arrete_quand_la_base_de_travail_ne_peut_etre_creee()
        {
            string[] arguments = ArgumentsValides();
            // A directory with the database's name blocks creation of the file, so Main stops with
            // exit code 1 and a single message.
            Directory.CreateDirectory("visu.s3db");
            int retour = 0;

            List<string> messages = Messages(() => retour = Lancer(arguments));

            Assert.Equal(1, retour);
            Assert.Contains("Problème lors de la création de la base de travail", Assert.Single(messages));
            Assert.False(File.Exists("resultat.txt"));
        }
    }
}
