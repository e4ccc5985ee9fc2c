/*
 * Opens a POP3 session and logs in: Connect wraps the TCP stream in an ASCII reader and an
 * auto-flushed CRLF writer, reads the greeting, then sends USER and PASS through Commande, which
 * writes one line and reads one reply. Reponse throws when the server closes or answers other than
 * +OK, so a refused login surfaces from Connect. Disconnect sends QUIT and closes the socket even
 * if QUIT fails.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using TemplateObjet;

namespace NetworkLayer.Utilitaires.MailClients
{
    /// <summary>
    /// Client POP3 : connexion et identification (USER / PASS), déconnexion (QUIT).
    /// </summary>
    public class Pop3MailClient
    {
        private TcpClient _Client;
        private StreamReader _Lecteur;
        private StreamWriter _Ecrivain;

        /// <summary>Se connecte à l'hôte et au port de l'adresse et s'identifie ; lève une exception si le serveur refuse.</summary>
        public void Connect(ProgressTraitment traitement, VNWURL url)
        {
            _Client = new TcpClient(url.Host, url.Port);
            _Client.ReceiveTimeout = 30000;
            NetworkStream flux = _Client.GetStream();
            _Lecteur = new StreamReader(flux, Encoding.ASCII);
            _Ecrivain = new StreamWriter(flux, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            // The greeting must be read first, or each later reply would be read one line late.
            Reponse();
            traitement?.CancelCheck();
            Commande("USER " + url.User);
            Commande("PASS " + url.Password);
        }

        /// <summary>Quitte la session et ferme la connexion.</summary>
        public void Disconnect(ProgressTraitment traitement)
        {
            if (_Client == null)
                return;
            try
            {
                Commande("QUIT");
            }
            finally
            {
                _Client.Close();
                // Cleared so that a second Disconnect returns at once.
                _Client = null;
            }
        }

        private string Commande(string ligne)
        {
            _Ecrivain.WriteLine(ligne);
            return Reponse();
        }

        private string Reponse()
        {
            string ligne = _Lecteur.ReadLine();
            if (ligne == null)
                throw new IOException("Le serveur POP3 a fermé la connexion");
            if (!ligne.StartsWith("+OK"))
                throw new Exception("Le serveur POP3 a refusé : " + ligne);
            return ligne;
        }
    }
}
