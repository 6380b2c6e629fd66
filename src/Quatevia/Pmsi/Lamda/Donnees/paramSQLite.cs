using System;

namespace Quatevia.Pmsi.Lamda.Donnees
{
    /// <summary>
    /// Gère les paramètres de la base SQLite
    /// </summary>
    public class paramSQLite
    {
        /// <summary>
        /// Variable du répertoire de travail
        /// </summary>
        static string _repTravail;

        /// <summary>
        /// Nom de la base SQLite
        /// </summary>
        public const string nomBaseSQLite = "visu.s3db";

        /// <summary>
        /// Répertoire par défaut
        /// </summary>
        public const string repBaseSQLite = @"";

        public const string actesArchive = "actesArchive";
        public const string actesNouveaux = "actesNouveaux";
        public const string actesModifies = "actesModifies";
        public const string actesComplet = "actesComplet";

        /// <summary>
        /// Variable conservant le répertoire de travail
        /// </summary>
        public static string RepTravail
        {
            get
            {
                return _repTravail;
            }
            set
            {
                _repTravail = value;
            }
        }

        /// <summary>
        /// Variable conservant le chemin de la base SQLite
        /// </summary>
        public static string baseSQLite = RepTravail + nomBaseSQLite;

        /// <summary>
        /// Variable conservant la chaîne de connexion à la base SQLite
        /// </summary>
        public static string connectionSQLite = baseSQLite + ";New=False;Compress=True;Version=3;";

        /// <summary>
        /// Variable conservant la chaîne de connexion à la base SQLite
        /// </summary>
        public static string connectionSQLiteNew = baseSQLite + ";New=True;Compress=True;Version=3;";

        /// <summary>
        /// Recalcule le chemin de la base SQLite
        /// </summary>
        /// <returns>Chemin de la base SQLite</returns>
        public static string RecalculeCheminBase()
        {
            baseSQLite = RepTravail + nomBaseSQLite;
            // Keeps both connection strings in step with the new path, and uses the same options
            // as the static initialisers.
            connectionSQLite = baseSQLite + ";New=False;Compress=True;Version=3;";
            connectionSQLiteNew = baseSQLite + ";New=True;Compress=True;Version=3;";

            return baseSQLite;
        }

        /// <summary>
        /// Gère les tables utilisées dans la base SQLite
        /// </summary>
        public class Tables
        {
            public const string TraArchive = "TraArchive";
            public const string NoRssNoLigne = "NoRssNoLigne";
            public const string FichierUM = "FichierUM";
            public const string NoAdminSejNoLigne = "NoAdminSejNoLigne ";
            public const string AnoHospModifies = "AnoHospModifies";
            public const string HospPmsiInterface = "HospPmsiInterface";
            public const string HospPmsi = "HospPmsi";
            public const string AnoModifies = "AnoModifies";
            public const string AnoArchiveComp = "AnoArchiveComp";
            public const string AnoModifiesComp = "AnoModifiesComp";
            public const string NoEntreeNoLigneMontantsArchive = "NoEntreeNoLigneMontantsArchive";
            public const string NoEntreeNoLigneMontantsComplet = "NoEntreeNoLigneMontantsComplet";
            public const string NoEntreeNoLigneMontantsNouveaux = "NoEntreeNoLigneMontantsNouveaux";
            public const string NoEntreeNoLigneMontantsModifies = "NoEntreeNoLigneMontantsModifies";
        }

        /// <summary>
        /// Gère les champs utilisés dans les tables
        /// </summary>
        public class Champs
        {
            public const int champRSAComp = 115;
            public const int champAnoComp = 29;
            public const int indexRsa = 10;
            public const int noSeqPmsi = 10;

            public const int longueurHospPmsi = 40;
        }
    }
}
