// STAND-IN : la plateforme e-PMSI et le serveur ePOP sont des serveurs qui ne peuvent être joints ici.
// Ce petit serveur HTTP les remplace tous deux, sur 127.0.0.1 au port donné : il répond 200 à toute
// adresse (test de connexion TestURL, directement, par un proxy ou comme serveur ePOP) et, à une
// demande d'informations PMSI (?finess=&annee=&periode=&champ=&statut=), donne la dernière
// transmission de son fichier des transmissions, relu à chaque demande, une ligne par transmission :
//   FINESS;ANNEE;PERIODE;STATUT(ars|dgs);NOM_ARCHIVE;SIGNATURE;true|false (validée par la région)
// Il ne répond rien pour une transmission qu'il ne connaît pas.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EpmsiStub
{
    /// <summary>
    /// Stand-in HTTP de la plateforme e-PMSI et du serveur ePOP
    /// </summary>
    public class PlateformeEpmsi
    {
        #region Membres privés
        private TcpListener _ecoute;
        private string _fichierTransmissions;
        #endregion

        /// <summary>
        /// Usage : EpmsiStub.exe PORT FICHIER_TRANSMISSIONS
        /// </summary>
        static void Main(string[] args)
        {
            new PlateformeEpmsi(Convert.ToInt32(args[0]), args[1]).Demarrer();
            Console.WriteLine("Stand-in e-PMSI / ePOP à l'écoute sur http://127.0.0.1:" + args[0] + "/ (Ctrl+C pour l'arrêter)");
            Thread.Sleep(Timeout.Infinite);
        }

        public PlateformeEpmsi(int port, string fichierTransmissions)
        {
            _ecoute = new TcpListener(IPAddress.Loopback, port);
            _fichierTransmissions = fichierTransmissions;
        }

        /// <summary>
        /// Commence à répondre, sur un fil d'arrière-plan
        /// </summary>
        public void Demarrer()
        {
            _ecoute.Start();
            Thread fil = new Thread(Ecouter);
            fil.IsBackground = true;
            fil.Start();
        }

        private void Ecouter()
        {
            while (true)
            {
                using (TcpClient client = _ecoute.AcceptTcpClient())
                {
                    Repondre(client.GetStream());
                }
            }
        }

        /// <summary>
        /// Lit la demande (ligne de requête et en-têtes) et répond 200 avec les informations demandées
        /// </summary>
        private void Repondre(NetworkStream flux)
        {
            try
            {
                StreamReader lecteur = new StreamReader(flux, Encoding.ASCII);
                string[] requete = (lecteur.ReadLine() ?? string.Empty).Split(' ');
                string entete;
                while (!String.IsNullOrEmpty(entete = lecteur.ReadLine()))
                {
                }

                byte[] corps = Encoding.UTF8.GetBytes(requete.Length > 1 ? Informations(requete[1]) : string.Empty);
                byte[] debut = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                    + corps.Length + "\r\nConnection: close\r\n\r\n");
                flux.Write(debut, 0, debut.Length);
                flux.Write(corps, 0, corps.Length);
            }
            catch (IOException)
            {
                // Client parti avant la réponse
            }
        }

        /// <summary>
        /// Dernière transmission du fichier qui correspond aux paramètres de l'adresse, en lignes CLE=VALEUR
        /// </summary>
        private string Informations(string adresse)
        {
            int debutParametres = adresse.IndexOf('?');
            if (debutParametres < 0)
                return string.Empty;

            string finess = null, annee = null, periode = null, statut = null;
            foreach (string parametre in adresse.Substring(debutParametres + 1).Split('&'))
            {
                string[] cleValeur = parametre.Split('=');
                string valeur = cleValeur.Length > 1 ? Uri.UnescapeDataString(cleValeur[1]) : string.Empty;
                if (cleValeur[0] == "finess") finess = valeur;
                else if (cleValeur[0] == "annee") annee = valeur;
                else if (cleValeur[0] == "periode") periode = valeur;
                else if (cleValeur[0] == "statut") statut = valeur;
            }

            string reponse = string.Empty;
            foreach (string ligne in File.ReadAllLines(_fichierTransmissions))
            {
                string[] champs = ligne.Split(';');
                if (champs.Length >= 7 && champs[0] == finess && champs[1] == annee && champs[2] == periode && champs[3] == statut)
                    reponse = "NOM_ARCHIVE=" + champs[4] + "\nSIGNATURE=" + champs[5] + "\nVALIDATION=region_validated:" + champs[6] + "\n";
            }
            return reponse;
        }
    }
}
