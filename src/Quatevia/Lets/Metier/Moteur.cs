using System.Text;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace Quatevia.Lets.Metier
{
    public class Moteur
    {
        private static string _chaine;
        private static bool _pbFINESS;
        private static bool _Mode;
        private static string _IPE;
        private static string _noFinessPMSI;
        private static string _ficFINESS;
        private static string _ficChaine;
        private static Hashtable _finessPMSI;

        /// <summary>
        /// Get set de la chaîne
        /// </summary>
        public static string Chaine
        {
            get { return _chaine; }
            set { _chaine = value; }
        }

        /// <summary>
        /// Get set pour controler si l'on utilise FINESS ou bien un FINESS PMSI
        /// </summary>
        public static bool boolPbFINESS
        {
            get { return _pbFINESS; }
            set { _pbFINESS = value; }
        }

        /// <summary>
        /// get set du mode pour connaître l'application en cours
        /// </summary>
        public static bool Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        /// <summary>
        /// get set IPE : Identifiant de l'Entité
        /// </summary>
        public static string IPE
        {
            get { return _IPE; }
            set { _IPE = value; }
        }

        /// <summary>
        /// get set de pour le numéro de finess pmsi
        /// </summary>
        public static string NoFinessPMSI
        {
            get { return _noFinessPMSI; }
            set { _noFinessPMSI = value; }
        }

        /// <summary>
        /// Get set du FINESS
        /// </summary>
        public static string FicFINESS
        {
            get { return _ficFINESS; }
            set { _ficFINESS = value; }
        }

        /// <summary>
        /// Get set pour le contenu du fichier rechecher un chaîne
        /// </summary>
        public static string FicChaine
        {
            get { return _ficChaine; }
            set { _ficChaine = value; }
        }

        /// <summary>
        /// setter et getter pour finessPMSI
        /// </summary>
        public static Hashtable FinessPMSI
        {
            get { return Moteur._finessPMSI; }
            set { Moteur._finessPMSI = value; }
        }

        /// <summary>
        /// Loads the FINESS mapping file and sets IPE for fin. If the file does not exist, nothing
        /// changes, including NoFinessPMSI.
        /// </summary>
        public static void CalculeFiness(string fin)
        {
            try
            {
                if (File.Exists(FicFINESS))
                {
                    FinessPMSI = new Hashtable();
                    string ligne, ficF, ficP;
                    using (StreamReader sr = new StreamReader(FicFINESS, System.Text.Encoding.Default))
                    {
                        while ((ligne = sr.ReadLine()) != null)
                        {
                            // Each line needs at least 19 characters: the first nine are the key
                            // and characters 10 to 18 the value, with one separator skipped. A
                            // shorter line throws and ends the load.
                            ficF = ligne.Substring(0, 9);
                            ficP = ligne.Substring(10, 9);
                            // For a repeated key, the first line wins.
                            if (!FinessPMSI.ContainsKey(ficF))
                                FinessPMSI.Add(ficF, ficP);
                        }
                    }

                    NoFinessPMSI = fin;
                    // An fin that is not in the file makes the indexer return null, and ToString
                    // then throws, which reaches the catch below. NoFinessPMSI is already set by
                    // then.
                    IPE = FinessPMSI[fin].ToString();
                }
            }
            catch
            {
                // Every failure, including a read error or a short line, shows this same message
                // about fin not being in the list.
                string messageErreur = "Le numéro de FINESS PMSI ne fait pas partie de la liste des n° FINESS du fichier : " + FicFINESS + ". ";
                messageErreur += "Veuillez vérifier votre n° FINESS PMSI.";
                MessageBox.Show(messageErreur, "Ortho - Récupération de l'IPE ", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
