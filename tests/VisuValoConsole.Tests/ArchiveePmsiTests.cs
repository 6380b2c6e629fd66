/*
 * Exercises ArchiveePmsi.RecupArchiveEPmsi and ImporterSrv against a local HTTP server that
 * announces transmissions given as FINESS;ANNEE;PERIODE;STATUT;NOM_ARCHIVE;SIGNATURE;validated
 * lines. Each test first builds zipped archives in the backup folder and declares which one the
 * platform names. It then checks what is extracted into the tmp subfolder, or which error text
 * comes back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace VisuValoConsole.Tests
{
    /// <summary>
    /// Recherche de la dernière archive transmise, auprès du stand-in e-PMSI
    /// </summary>
    public class ArchiveePmsiTests : TestsBase
    {
        internal string[] FichiersExtraits(ArchiveePmsi archive)
        {
            // Names are sorted so that the comparison does not depend on the order in which the
            // file system lists them.
            return Directory.GetFiles(archive.Repertoiretmp + "tmp\\").Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void RecupArchiveEPmsi_ne_garde_que_le_sta_et_le_tra_de_l_archive_de_la_signature_donnee()
        {
            string ancienne = CreerArchive("123456789.2024.3", "20240301000000", new Dictionary<string, string>
            {
                { "123456789.2024.3.sta", "ancien" },
                { "123456789.2024.3.tra.txt", "ancien" },
            });
            string derniere = CreerArchiveSejours("123456789", "2024", "3", "20240410120000");
            ArchiveePmsi archive = NouvelleArchive();

            // The announced signature is the older archive's, so the first search must pick it
            // even though a later archive with the same name exists.
            Transmissions("123456789;2024;3;ars;123456789.2024.3;" + ancienne + ";true");
            Assert.True(archive.RecupArchiveEPmsi("123456789", "2024", "3"));
            Assert.Equal("ancien", File.ReadAllText(archive.Repertoiretmp + "tmp\\123456789.2024.3.tra.txt"));

            // Les fichiers de la recherche précédente sont remplacés
            Transmissions("123456789;2024;3;ars;123456789.2024.3;" + derniere + ";true");
            Assert.True(archive.RecupArchiveEPmsi("123456789", "2024", "3"));
            // Exactly two names shows that the previous extraction left nothing behind.
            Assert.Equal(new[] { "123456789.2024.3.sta", "123456789.2024.3.tra.txt" }, FichiersExtraits(archive));
            Assert.StartsWith(LigneTRA(1, "RSS1", "ADM1", "01022024", "05M09T", "05022024"), File.ReadAllText(archive.Repertoiretmp + "tmp\\123456789.2024.3.tra.txt"));
        }

        [Fact]
        public void RecupArchiveEPmsi_se_replie_sur_l_archive_annuelle_quand_la_periode_n_en_donne_pas()
        {
            Transmissions("123456789;2024;0;ars;123456789.2024.0;" + CreerArchiveSejours("123456789", "2024", "0", "20250110120000") + ";true");
            ArchiveePmsi archive = NouvelleArchive();

            // Only period 0 is declared, yet asking for period 5 succeeds and extracts the .0
            // files.
            Assert.True(archive.RecupArchiveEPmsi("123456789", "2024", "5"));

            Assert.Equal(new[] { "123456789.2024.0.sta", "123456789.2024.0.tra.txt" }, FichiersExtraits(archive));
        }

        [Fact]
        public void Une_archive_inutilisable_donne_un_texte_Erreur_que_la_boite_de_message_montre()
        {
            string signature = CreerArchiveSejours("111111111", "2024", "1", "20240210120000");
            // One archive gives three cases: a transmission not validated by the region, one
            // naming an archive absent from the folder, and one naming the existing archive with a
            // signature it does not have.
            Transmissions("111111111;2024;1;ars;111111111.2024.1;" + signature + ";false",
                          "222222222;2024;1;ars;222222222.2024.1;" + signature + ";true",
                          "333333333;2024;1;ars;111111111.2024.1;autresignature;true");
            ImporterSrv importSrv = new ImporterSrv();

            // An empty folder argument gives the folder-selection error.
            Assert.StartsWith("Erreur: Vous devez sélectionner le répertoire", importSrv.RecupereFichierValiderEPmsi("111111111", "2024", "1", "dgf", ""));
            Assert.StartsWith("Erreur: Le dossier indiqué ne comporte aucune", importSrv.RecupereFichierValiderEPmsi("222222222", "2024", "1", "dgf", Archives));
            Assert.StartsWith("Erreur: Le dossier indiqué ne comporte pas l'", importSrv.RecupereFichierValiderEPmsi("333333333", "2024", "1", "dgf", Archives));
            string nonValidee = importSrv.RecupereFichierValiderEPmsi("111111111", "2024", "1", "dgf", Archives);
            Assert.EndsWith("n'est pas validé par la région", nonValidee);

            bool recuperee = true;
            // The same unvalidated transmission makes RecupArchiveEPmsi return false and show
            // exactly one message that embeds ImporterSrv's text.
            string message = Assert.Single(Messages(() => recuperee = NouvelleArchive().RecupArchiveEPmsi("111111111", "2024", "1")));
            Assert.False(recuperee);
            Assert.Contains("Aucune archive exploitable n'a été trouvée ! " + nonValidee, message);
        }

        [Fact]
        public void ChargerInfoPMSI_teste_la_connexion_choisie_dans_les_parametres_du_client_ePOP()
        {
            string adresseFermee = "http://127.0.0.1:" + PortFerme() + "/";
            ImporterSrv importSrv = new ImporterSrv();

            ParametrerEPOP("DirectConnect", "false", "EpmsiURL", adresseFermee);
            Assert.True(importSrv.ChargerInfoPMSI("123456789", 2024, 3, "dgf"));

            ParametrerEPOP("DirectConnect", "false", "EpopServerPort", PortFerme().ToString());
            // With DirectConnect false, the ePOP server port decides the result: a closed EpmsiURL
            // above passed, but a closed server port here fails.
            Assert.False(importSrv.ChargerInfoPMSI("123456789", 2024, 3, "dgf"));

            // Une adresse de bouclage ne passe jamais par un proxy : celle-ci n'est joignable que par le proxy
            ParametrerEPOP("EpmsiURL", "http://epmsi.invalid/", "UseProxy", "true", "ProxyPort", PortPlateforme.ToString());
            // Success shows that the proxy settings are applied, since the unresolvable host can
            // be reached only through the proxy.
            Assert.True(importSrv.ChargerInfoPMSI("123456789", 2024, 3, "dgf"));
        }
    }
}
