/*
 * Loads text files into a SQLite working database, joins the resulting tables and writes a
 * tab-separated result file. Each method opens and disposes its own connection, built from the
 * static strings in paramSQLite, so RecalculeCheminBase must have run after the working directory
 * was set. The join steps read fixed table names (ORTHO, STA, TRA, EPMSI_LOCAL, EPMSI_PMSI). The
 * imports must therefore have used those names, and the calls must run in the order imports,
 * CREATE_EPMSI_LOCAL, CREATE_EPMSI_PMSI, CreateResultFile. CleanUpDB then drops those tables.
 */
using System;
using System.Text;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace Quatevia.Pmsi.Lamda.Donnees
{
    /// <summary>
    /// Gère la base SQLite
    /// </summary>
    public class GestionBase
    {
        /// <summary>
        /// Single-character field separator used by Import_VALO; ToCharArray turns ";" into a
        /// one-element array for String.Split.
        /// </summary>
        const string delimiteur = ";";

        /// <summary>
        /// Création de la base SQLite
        /// </summary>
        public static bool CreationBase()
        {
            // Declared outside the try so the finally block can dispose whatever was created
            // before a failure.
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;

            try
            {
                //création de la base
                string connectionNewString = "Data Source= " + paramSQLite.connectionSQLiteNew;

                // Uses the New=True connection string, unlike every other method here, which uses
                // connectionSQLite.
                dbDedie = new SQLiteConnection(connectionNewString);
                // Throwaway table, created and dropped within this method.
                string NomTable = "Temp";

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                // DROP before CREATE lets the method run again even if an earlier run stopped
                // before dropping Temp.
                cmd.CommandText = "DROP TABLE IF EXISTS " + NomTable;
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE " + NomTable + " (NoId integer primary key);";
                cmd.ExecuteNonQuery();

                //Début de la transaction
                using (var transaction = dbDedie.BeginTransaction())
                {
                    // One insert inside a transaction, then a drop, so table creation, parameter
                    // binding, commit and drop must all succeed before true is returned.
                    using (var command = dbDedie.CreateCommand())
                    {
                        SQLiteParameter num = new SQLiteParameter();

                        // The "?" is positional; it binds to the single parameter added on the
                        // next line.
                        command.CommandText = "INSERT INTO " + NomTable + " (NoId) VALUES(?)";
                        command.Parameters.Add(num);

                        num.Value = 0;

                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }

                cmd.CommandText = "DROP TABLE IF EXISTS " + NomTable;
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {

                // {0} appears twice, so the message has two line breaks before the exception text.
                string messageErreur = string.Format("Problème lors de la création de la base de travail. L'erreur est la suivante : {0} {0} {1}", Environment.NewLine, ex.Message);

                System.Windows.Forms.MessageBox.Show(messageErreur, "Traiter - Initialisation : création de la base",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Warning);
                // Failures are reported to the user and turned into false here; unlike the other
                // methods, nothing is rethrown.
                return false;
            }
            finally
            {
                // The transaction and inner command are released by their using blocks; only the
                // outer command and the connection are disposed here.
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
            }
        }

        /// <summary>
        /// Import du fichier *TRA dans la base SQLite
        /// </summary>
        /// <param name="cheminFichierAImporter">Chemin du fichier à importer</param>
        /// <param name="nomTable">Nom de la table cible</param>
        public static void Import_TRA(string cheminFichierAImporter, string nomTable)
        {
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;
            // Declared outside the try so the file handle is released in finally even if parsing
            // throws mid-file.
            StreamReader srSource = null;

            try
            {
                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                // Drop-then-create replaces any earlier import into the same table. The table name
                // is concatenated into the SQL because identifiers cannot be passed as parameters.
                cmd.CommandText = "DROP TABLE IF EXISTS " + nomTable;
                cmd.ExecuteNonQuery();

                // DATE_ENT and DATE_SOR are stored as 10-character text built in the loop below,
                // not as SQLite dates.
                cmd.CommandText = "CREATE TABLE " + nomTable + " (IDX_LOCAL integer, NO_RSS varchar(20), NO_ADMIN varchar(20),DATE_ENT varchar(10),DATE_SOR varchar(10),GHM varchar(6))";
                cmd.ExecuteNonQuery();

                //Début de la transaction
                using (var transaction = dbDedie.BeginTransaction())
                {
                    using (var command = dbDedie.CreateCommand())
                    {
                        // Encoding.Default reads the file with the system's default code page.
                        srSource = new StreamReader(cheminFichierAImporter, Encoding.Default);
                        string ligne = string.Empty;

                        // One command and one set of parameters are reused for every line; only
                        // the values change per row. Parameters bind to the "?" markers in the
                        // order they are added.
                        SQLiteParameter param1 = new SQLiteParameter();
                        SQLiteParameter param2 = new SQLiteParameter();
                        SQLiteParameter param3 = new SQLiteParameter();
                        SQLiteParameter param4 = new SQLiteParameter();
                        SQLiteParameter param5 = new SQLiteParameter();
                        SQLiteParameter param6 = new SQLiteParameter();

                        command.CommandText = "INSERT INTO " + nomTable + " (IDX_LOCAL, NO_RSS, NO_ADMIN,DATE_ENT,DATE_SOR,GHM) VALUES(?,?,?,?,?,?)";
                        command.Parameters.Add(param1);
                        command.Parameters.Add(param2);
                        command.Parameters.Add(param3);
                        command.Parameters.Add(param4);
                        command.Parameters.Add(param5);
                        command.Parameters.Add(param6);

                        string dateEntreeTemp = string.Empty;
                        string dateSortieTemp = string.Empty;

                        // Each line is fixed-width and must be at least 82 characters long,
                        // otherwise Substring throws. An exception leaves the transaction
                        // uncommitted, so its using block rolls back every row; the empty table
                        // remains.
                        while ((ligne = srSource.ReadLine()) != null)
                        {
                            // Entry date is taken from offsets 60-67 and exit date from 74-81. GHM
                            // (offsets 68-73) sits between them.
                            dateEntreeTemp = ligne.Substring(60, 8);
                            dateSortieTemp = ligne.Substring(74, 8);

                            // Offsets 0-9 hold the local index. Convert.ToInt32 accepts
                            // surrounding spaces, so "      1234" gives 1234, but non-digits throw
                            // FormatException.
                            param1.Value = Convert.ToInt32(ligne.Substring(0, 10));
                            // NO_RSS (10-29) and NO_ADMIN (40-59) are kept as sliced, trailing
                            // padding included; offsets 30-39 are not read.
                            param2.Value = ligne.Substring(10, 20);
                            param3.Value = ligne.Substring(40, 20);
                            // Splits the 8 characters as 2/2/4 with slashes, e.g. "12345678"
                            // becomes "12/34/5678".
                            param4.Value = string.Format("{0}/{1}/{2}", dateEntreeTemp.Substring(0, 2), dateEntreeTemp.Substring(2, 2), dateEntreeTemp.Substring(4, 4));
                            param5.Value = string.Format("{0}/{1}/{2}", dateSortieTemp.Substring(0, 2), dateSortieTemp.Substring(2, 2), dateSortieTemp.Substring(4, 4));
                            param6.Value = ligne.Substring(68, 6);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();

                }

                // The index is built after the bulk insert, so it is not updated row by row.
                // CREATE_EPMSI_PMSI joins on IDX_LOCAL.
                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_1 ON {0}(IDX_LOCAL)", nomTable);
                cmd.ExecuteNonQuery();

            }
            catch
            {
                // Rethrows unchanged after finally has run, so the caller sees the original
                // exception.
                throw;
            }
            finally
            {
                // The connection is disposed before the reader; the two are independent, so the
                // order does not matter.
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
                if (srSource != null)
                    srSource.Dispose();
            }
        }

        /// <summary>
        /// Import du fichier *STA dans la base SQLite
        /// </summary>
        /// <param name="cheminFichierAImporter">Chemin du fichier à importer</param>
        /// <param name="nomTable">Nom de la table cible</param>
        public static void Import_STA(string cheminFichierAImporter, string nomTable)
        {
            // Same structure as Import_TRA with a two-column fixed-width layout.
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;
            StreamReader srSource = null;

            try
            {
                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                cmd.CommandText = "DROP TABLE IF EXISTS " + nomTable;
                cmd.ExecuteNonQuery();

                // SIGN is the join key later matched against ORTHO.SIGN in CREATE_EPMSI_LOCAL.
                cmd.CommandText = "CREATE TABLE " + nomTable + " (IDX_LOCAL integer, SIGN varchar(20))";
                cmd.ExecuteNonQuery();

                //Début de la transaction
                using (var transaction = dbDedie.BeginTransaction())
                {
                    using (var command = dbDedie.CreateCommand())
                    {
                        srSource = new StreamReader(cheminFichierAImporter, Encoding.Default);
                        string ligne = string.Empty;

                        SQLiteParameter param1 = new SQLiteParameter();
                        SQLiteParameter param2 = new SQLiteParameter();

                        command.CommandText = "INSERT INTO " + nomTable + " (IDX_LOCAL, SIGN) VALUES(?,?)";
                        command.Parameters.Add(param1);
                        command.Parameters.Add(param2);

                        // Lines must be at least 44 characters long. Offsets 0-8 and 19-23 are
                        // skipped.
                        while ((ligne = srSource.ReadLine()) != null)
                        {

                            // IDX_LOCAL is taken from offsets 9-18, so it is an integer read from
                            // a different position than in the TRA layout.
                            param1.Value = Convert.ToInt32(ligne.Substring(9, 10));
                            // SIGN is the raw 20-character slice, padding included.
                            // CREATE_EPMSI_LOCAL compares it as exact text, so a shorter, unpadded
                            // ORTHO value would not match.
                            param2.Value = ligne.Substring(24, 20);
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();

                }

                // Two indexes: IDX_LOCAL for the join with TRA and SIGN for the join with ORTHO.
                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_1 ON {0}(IDX_LOCAL)", nomTable);
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_2 ON {0}(SIGN)", nomTable);
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
                if (srSource != null)
                    srSource.Dispose();
            }
        }

        /// <summary>
        /// Import du fichier *VALO dans la base SQLite
        /// </summary>
        /// <param name="cheminFichierAImporter">Chemin du fichier à importer</param>
        /// <param name="nomTable">Nom de la table cible</param>
        public static void Import_VALO(string cheminFichierAImporter, string nomTable)
        {
            // Reads a semicolon-separated file instead of fixed-width lines.
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;
            StreamReader srSource = null;

            try
            {
                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                cmd.CommandText = "DROP TABLE IF EXISTS " + nomTable;
                cmd.ExecuteNonQuery();

                // NOLIG records the position of each data line in the file; CreateResultFile
                // orders its output by it.
                cmd.CommandText = "CREATE TABLE " + nomTable + " (NOLIG integer,IDX integer, SIGN varchar(20),AGE integer,PTH integer,PTG integer,TVP integer,EP integer)";
                cmd.ExecuteNonQuery();

                //Début de la transaction
                using (var transaction = dbDedie.BeginTransaction())
                {
                    using (var command = dbDedie.CreateCommand())
                    {
                        srSource = new StreamReader(cheminFichierAImporter, Encoding.Default);
                        string ligne = string.Empty;
                        // Split on this array treats each ';' as a boundary and keeps empty
                        // fields, so "a;;b" yields three values.
                        char[] delims = delimiteur.ToCharArray();

                        SQLiteParameter param1 = new SQLiteParameter();
                        SQLiteParameter param2 = new SQLiteParameter();
                        SQLiteParameter param3 = new SQLiteParameter();
                        SQLiteParameter param4 = new SQLiteParameter();
                        SQLiteParameter param5 = new SQLiteParameter();
                        SQLiteParameter param6 = new SQLiteParameter();
                        SQLiteParameter param7 = new SQLiteParameter();
                        SQLiteParameter param8 = new SQLiteParameter();

                        command.CommandText = "INSERT INTO " + nomTable + " (NOLIG,IDX,SIGN,AGE,PTH,PTG,TVP,EP) VALUES(?,?,?,?,?,?,?,?)";
                        command.Parameters.Add(param1);
                        command.Parameters.Add(param2);
                        command.Parameters.Add(param3);
                        command.Parameters.Add(param4);
                        command.Parameters.Add(param5);
                        command.Parameters.Add(param6);
                        command.Parameters.Add(param7);
                        command.Parameters.Add(param8);

                        // Counter starts at 0 and is incremented before use, so the first data
                        // line gets NOLIG 1.
                        int nolig = 0;

                        // The first line is read and discarded as a header. On an empty file this
                        // returns null and the loop does not run.
                        ligne = srSource.ReadLine();

                        while ((ligne = srSource.ReadLine()) != null)
                        {
                            nolig++;

                            // Each line needs at least 8 fields or indexing throws
                            // IndexOutOfRangeException, which rolls back the transaction. Field 0
                            // is ignored.
                            string[] valeurs = ligne.Split(delims);

                            param1.Value = nolig;
                            // IDX must be numeric text; it is later matched to IDX_EPMSI values
                            // taken from this same column.
                            param2.Value = Convert.ToInt32(valeurs[1]);
                            param3.Value = valeurs[2];
                            // AGE through EP are bound as strings; SQLite's integer column
                            // affinity stores numeric text such as "42" as the integer 42 and
                            // keeps non-numeric text as text.
                            param4.Value = valeurs[3];
                            param5.Value = valeurs[4];
                            param6.Value = valeurs[5];
                            param7.Value = valeurs[6];
                            param8.Value = valeurs[7];

                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();

                }

                // Three indexes cover the later uses: ordering by NOLIG, joining by IDX and
                // matching by SIGN.
                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_1 ON {0}(NOLIG)", nomTable);
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_2 ON {0}(IDX)", nomTable);
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_3 ON {0}(SIGN)", nomTable);
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
                if (srSource != null)
                    srSource.Dispose();
            }
        }

        /// <summary>
        /// Builds a mapping from ORTHO.IDX to STA.IDX_LOCAL by matching SIGN, replacing any
        /// existing table of the given name. The INSERT reads fixed names, so ORTHO and STA must
        /// already be loaded.
        /// </summary>
        public static void CREATE_EPMSI_LOCAL(string nomTable)
        {
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;

            try
            {

                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                cmd.CommandText = "DROP TABLE IF EXISTS " + nomTable;
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE " + nomTable + " (IDX_EPMSI integer, IDX_LOCAL integer)";
                cmd.ExecuteNonQuery();
           
                // Inner join: ORTHO rows without a SIGN in STA produce no row. A SIGN present
                // twice in STA gives each matching ORTHO row two mapping rows.
                cmd.CommandText = "INSERT INTO " + nomTable + " SELECT a.IDX,b.IDX_LOCAL FROM ORTHO a,STA b WHERE a.SIGN=b.SIGN";
                cmd.ExecuteNonQuery();

                // Both columns are indexed because CREATE_EPMSI_PMSI joins on IDX_LOCAL and the
                // result step relies on IDX_EPMSI.
                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_1 ON {0}(IDX_EPMSI)", nomTable);
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_2 ON {0}(IDX_LOCAL)", nomTable);
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
            }
        }

        /// <summary>
        /// Attaches the TRA stay fields to each IDX_EPMSI, replacing any existing table of the
        /// given name. It reads the fixed name EPMSI_LOCAL, so CREATE_EPMSI_LOCAL must have been
        /// called with that name first.
        /// </summary>
        public static void CREATE_EPMSI_PMSI(string nomTable)
        {
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;

            try
            {
                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                cmd.CommandText = "DROP TABLE IF EXISTS " + nomTable;
                cmd.ExecuteNonQuery();

                // The date columns are declared varchar(20); the 10-character values from TRA fit
                // unchanged.
                cmd.CommandText = "CREATE TABLE " + nomTable + " (IDX_EPMSI integer, NO_RSS varchar(20),NO_ADMIN varchar(20),DATE_ENT varchar(20),DATE_SOR varchar(20),GHM varchar(6))";
                cmd.ExecuteNonQuery();

                // Inner join on IDX_LOCAL: one output row per mapping row whose local index exists
                // in TRA. Duplicates multiply as in the previous join.
                cmd.CommandText = "INSERT INTO " + nomTable + " SELECT a.IDX_EPMSI,b.NO_RSS,b.NO_ADMIN,b.DATE_ENT,b.DATE_SOR,b.GHM FROM EPMSI_LOCAL a,TRA b WHERE a.IDX_LOCAL=b.IDX_LOCAL";
                cmd.ExecuteNonQuery();

                cmd.CommandText = string.Format("CREATE INDEX idx_{0}_1 ON {0}(IDX_EPMSI)", nomTable);
                cmd.ExecuteNonQuery();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
            }
        }

        /// <summary>
        /// Writes one tab-separated line per ORTHO row matched through EPMSI_PMSI, prefixed with a
        /// FINESS value, to ResultFileName, overwriting it.
        /// </summary>
        public static void CreateResultFile(string finess, string ValoFileName, string ResultFileName)
        {
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader sqlreader = null;

            try
            {
                string noFinessFichierResultat;

                // When the static flag is set, the FINESS argument is ignored and the number held
                // by Moteur is written on every line instead.
                if (Quatevia.Lets.Metier.Moteur.boolPbFINESS)
                {
                    noFinessFichierResultat = Quatevia.Lets.Metier.Moteur.NoFinessPMSI;
                }
                else
                {
                    noFinessFichierResultat = finess;
                }

                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();

                // Ordering by NOLIG makes the output follow the line order of the imported VALO
                // file. ORTHO rows without a match are absent, and rows with several matches are
                // repeated.
                cmd.CommandText = "SELECT a.NOLIG,b.NO_RSS,b.NO_ADMIN,b.DATE_ENT,b.DATE_SOR,b.GHM,a.AGE,a.PTH,a.PTG,a.TVP,a.EP FROM ORTHO a,EPMSI_PMSI b WHERE a.IDX=b.IDX_EPMSI ORDER BY a.NOLIG";
                cmd.ExecuteNonQuery();

                // The reader keeps the connection busy until it is closed at the end of the using
                // block.
                sqlreader = cmd.ExecuteReader();

                //Ecriture du fichier valo
                using (StreamWriter fichierSortieValo = new StreamWriter(ResultFileName, false, Encoding.Default))
                {
                    // Header with 11 columns, matching the 11 placeholders written per row.
                    fichierSortieValo.WriteLine("FINESS\tNO_RSS\tNO_ADMIN\tDATE_ENT\tDATE_SOR\tGHM\tAGE\tPTH\tPTG\tTVP\tEP");

                    while (sqlreader.Read())
                    {
                        // Columns are read by name. Values are written as stored, so NO_RSS and
                        // NO_ADMIN keep their fixed-width padding.
                        fichierSortieValo.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}",
                            noFinessFichierResultat, 
                            sqlreader["NO_RSS"],
                            sqlreader["NO_ADMIN"],
                            sqlreader["DATE_ENT"],
                            sqlreader["DATE_SOR"],
                            sqlreader["GHM"],
                            sqlreader["AGE"],
                            sqlreader["PTH"],
                            sqlreader["PTG"],
                            sqlreader["TVP"],
                            sqlreader["EP"]);
                    }

                    // Closed inside the using block, before finally disposes the command and
                    // connection.
                    sqlreader.Close();
                }

            }
            catch
            {
                throw;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
                if (sqlreader != null)
                    sqlreader.Dispose();
            }
        }

        /// <summary>
        /// Nettoyage de la base SQLite
        /// </summary>
        public static void CleanUpDB()
        {
            // Drops the five working tables in dependency order; these are the tables the join and
            // result steps read.
            SQLiteConnection dbDedie = null;
            SQLiteCommand cmd = null;

            try
            {
                string connectionString = "Data Source= " + paramSQLite.connectionSQLite;

                dbDedie = new SQLiteConnection(connectionString);

                dbDedie.Open();
                cmd = dbDedie.CreateCommand();
                // IF EXISTS lets cleanup run even when earlier steps failed before creating some
                // of these tables.
                cmd.CommandText = "DROP TABLE IF EXISTS EPMSI_LOCAL";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE IF EXISTS EPMSI_PMSI";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE IF EXISTS STA";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE IF EXISTS TRA";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DROP TABLE IF EXISTS ORTHO";
                cmd.ExecuteNonQuery();

            }
            catch
            {
                throw;
            }

            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbDedie != null)
                    dbDedie.Dispose();
            }
        }


    }
}
