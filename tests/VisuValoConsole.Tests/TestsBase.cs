/*
 * Sets up each xunit test of the console. The static constructor starts one PlateformeEpmsi on the
 * port of the URL_INFO_EPMSI setting, fed from a temporary file that Transmissions rewrites. Each
 * test instance gets its own temporary working directory with an archives subfolder, which stays
 * the current directory until Dispose. Helpers build fixed-width TRA and STA lines, zip archive
 * pairs with their expected MD5 signature, and a configured ArchiveePmsi. While a test runs, an
 * Application.Idle handler closes open forms and records their title and text, which Messages
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using EpmsiStub;
using Quatevia.ePOP3;
using Quatevia.Lets.Metier;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisuValoConsole.Tests
{
    /// <summary>
    /// Dossier de travail propre à chaque test, stand-in e-PMSI au port des paramètres du programme, données des archives
    /// </summary>
    public abstract class TestsBase : IDisposable
    {
        #region Membres
        private static readonly string FichierEPOP = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EPOPClientConfiguration.NomFichier);
        /// <summary>
        /// Read once when the type loads, so each ParametrerEPOP call starts from the delivered
        /// content and Dispose can restore it; changes never pile up across tests.
        /// </summary>
        private static readonly string EpopOrigine = File.ReadAllText(FichierEPOP);
        /// <summary>
        /// Shared by all tests; test parallelization is disabled for the assembly, so rewriting it
        /// between tests does not race.
        /// </summary>
        private static readonly string FichierTransmissions = Path.GetTempFileName();
        protected static readonly int PortPlateforme = new Uri(ConfigurationManager.AppSettings["URL_INFO_EPMSI"]).Port;

        private readonly string _repertoireInitial = Environment.CurrentDirectory;
        /// <summary>
        /// A GUID in hex without dashes gives each test instance a distinct directory.
        /// </summary>
        protected readonly string Travail = Path.Combine(Path.GetTempPath(), "visuvalo-" + Guid.NewGuid().ToString("N"));
        protected readonly string Archives;
        private readonly List<string> _boites = new List<string>();
        #endregion

        static TestsBase()
        {
            // Runs once, before the first test; the same platform serves every test and is not
            // stopped here.
            new PlateformeEpmsi(PortPlateforme, FichierTransmissions).Demarrer();
        }

        protected TestsBase()
        {
            Archives = Path.Combine(Travail, "archives");
            Directory.CreateDirectory(Archives);
            // Relative paths used by the program now resolve inside Travail.
            Environment.CurrentDirectory = Travail;
            // Static flag, reset so a value left by an earlier test does not carry over.
            Moteur.boolPbFINESS = false;
            // Removed in Dispose; otherwise handlers from finished tests would keep closing forms
            // and filling their own lists.
            Application.Idle += FermerBoites;
        }

        public void Dispose()
        {
            Application.Idle -= FermerBoites;
            // The working directory stops being current before it is deleted recursively.
            Environment.CurrentDirectory = _repertoireInitial;
            File.WriteAllText(FichierEPOP, EpopOrigine);
            Directory.Delete(Travail, true);
        }

        #region Plateforme et connexion

        /// <summary>
        /// Transmissions connues du stand-in : FINESS;ANNEE;PERIODE;STATUT;NOM_ARCHIVE;SIGNATURE;validée
        /// </summary>
        protected static void Transmissions(params string[] lignes)
        {
            File.WriteAllLines(FichierTransmissions, lignes);
        }

        /// <summary>
        /// Change des paramètres du client ePOP livrés avec le programme : clé, valeur, clé, valeur...
        /// </summary>
        protected static void ParametrerEPOP(params string[] clesValeurs)
        {
            XDocument document = XDocument.Parse(EpopOrigine);
            // Arguments are read in pairs; Single throws if a key is absent or appears twice.
            for (int i = 0; i < clesValeurs.Length; i += 2)
                document.Descendants("add").Single(a => (string)a.Attribute("key") == clesValeurs[i]).SetAttributeValue("value", clesValeurs[i + 1]);
            document.Save(FichierEPOP);
        }

        /// <summary>
        /// Un port de cette machine où rien n'écoute
        /// </summary>
        protected static int PortFerme()
        {
            // Port 0 lets the system pick a free port; stopping the listener right away leaves
            // that port with nothing listening.
            TcpListener ecoute = new TcpListener(IPAddress.Loopback, 0);
            ecoute.Start();
            int port = ((IPEndPoint)ecoute.LocalEndpoint).Port;
            ecoute.Stop();
            return port;
        }

        #endregion

        #region Archives

        protected static string LigneTRA(int idx, string noRss, string noAdmin, string dateEntree, string ghm, string dateSortie)
        {
            // Index right-aligned in 10 characters, RSS number left-aligned in 20, 10 blanks,
            // admin number left-aligned in 20, then the last three fields as given; index 1 gives
            // nine spaces then "1". PadRight does not truncate longer values.
            return idx.ToString().PadLeft(10) + noRss.PadRight(20) + new string(' ', 10) + noAdmin.PadRight(20) + dateEntree + ghm + dateSortie;
        }

        protected static string LigneSTA(string finess, int idx, string signe)
        {
            // FINESS as given, index right-aligned in 10, 5 blanks, sign left-aligned in 20.
            return finess + idx.ToString().PadLeft(10) + new string(' ', 5) + signe.PadRight(20);
        }

        /// <summary>
        /// Écrit la paire nom.horodatage.in.zip / out.zip ; rend la signature attendue de l'out.zip : MD5 de ses fichiers
        /// par ordre de nom, sans les log.txt
        /// </summary>
        protected string CreerArchive(string nom, string horodatage, IDictionary<string, string> fichiers)
        {
            string debut = Path.Combine(Archives, nom + "." + horodatage + ".");
            // The in.zip only holds the text "in"; the entries and the signature come from
            // out.zip.
            File.WriteAllText(debut + "in.zip", "in");
            using (MD5 md5 = MD5.Create())
            using (ZipArchive zip = ZipFile.Open(debut + "out.zip", ZipArchiveMode.Create))
            {
                // Ordinal order makes entry and hash order independent of dictionary order and
                // culture.
                foreach (KeyValuePair<string, string> fichier in fichiers.OrderBy(f => f.Key, StringComparer.Ordinal))
                {
                    using (StreamWriter ecrit = new StreamWriter(zip.CreateEntry(fichier.Key).Open()))
                        ecrit.Write(fichier.Value);
                    // The default StreamWriter writes UTF-8 without a BOM, so these bytes match
                    // the entry content.
                    byte[] octets = Encoding.UTF8.GetBytes(fichier.Value);
                    // Any entry whose name ends in log.txt is still written to the zip but left
                    // out of the hash.
                    if (!fichier.Key.EndsWith("log.txt"))
                        md5.TransformBlock(octets, 0, octets.Length, null, 0);
                }
                // Closes the incremental hash so Hash can be read.
                md5.TransformFinalBlock(new byte[0], 0, 0);
                // Lowercase hex, two characters per byte: 32 characters for MD5.
                return string.Concat(md5.Hash.Select(o => o.ToString("x2")));
            }
        }

        /// <summary>
        /// Archive de deux séjours (signes SIGNE1 et SIGNE2) nommée par finess, annee et periode ; rend sa signature
        /// </summary>
        protected string CreerArchiveSejours(string finess, string annee, string periode, string horodatage)
        {
            // Finess F, annee A and periode P give the name "F.A.P" and entries such as F.A.P.sta.
            string nom = finess + "." + annee + "." + periode;
            // The log entry is skipped by the hash, so the signature depends only on the sta, tra
            // and rsa texts.
            return CreerArchive(nom, horodatage, new Dictionary<string, string>
            {
                { nom + ".sta", LigneSTA(finess, 1, "SIGNE1") + "\r\n" + LigneSTA(finess, 2, "SIGNE2") + "\r\n" },
                { nom + ".tra.txt", LigneTRA(1, "RSS1", "ADM1", "01022024", "05M09T", "05022024") + "\r\n"
                                  + LigneTRA(2, "RSS2", "ADM2", "10022024", "08C48A", "20022024") + "\r\n" },
                { nom + ".log.txt", "journal " + horodatage },
                { nom + ".rsa", "autre" },
            });
        }

        internal ArchiveePmsi NouvelleArchive()
        {
            // Static status, set on every call and seen by all ArchiveePmsi instances.
            ArchiveePmsi.StatutEtablissement = ArchiveePmsi.Statut.dgf;
            ArchiveePmsi archive = new ArchiveePmsi();
            archive.RepertoiresauvegardeArchive = Archives;
            // The trailing backslash is kept; the folder lies inside Travail, so Dispose removes
            // it.
            archive.Repertoiretmp = Path.Combine(Travail, "Temp") + "\\";
            return archive;
        }

        #endregion

        /// <summary>
        /// Ferme chaque boîte de message montrée pendant le test, pour qu'aucune ne l'arrête, et garde ses titre et texte
        /// </summary>
        private void FermerBoites(object sender, EventArgs e)
        {
            // ToList takes a snapshot, since closing forms changes OpenForms while it is being
            // enumerated.
            foreach (Form boite in Application.OpenForms.Cast<Form>().ToList())
            {
                // Recorded as "title : text", the text taken from the form's private msgbox_text
                // field.
                _boites.Add(boite.Text + " : " + boite.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(boite));
                boite.Close();
            }
        }

        /// <summary>
        /// Exécute l'action ; rend les titres et textes des boîtes de message qu'elle a montrées
        /// </summary>
        protected List<string> Messages(Action action)
        {
            // The list fills only while the action runs a message loop that goes idle, such as a
            // modal message box.
            _boites.Clear();
            action();
            // A copy, so later boxes do not change the returned list.
            return new List<string>(_boites);
        }
    }
}
