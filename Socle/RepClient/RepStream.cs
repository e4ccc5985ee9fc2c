using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NetworkLayer.Comm;
using Newtonsoft.Json;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Connexion au port de réplication d'un service. Chaque message est une trame : sa longueur sur
    /// 4 octets (gros-boutiste) puis du JSON en UTF-8 ; la requête porte « commande », la réponse
    /// « code » et « donnees ».
    /// </summary>
    public class RepStream
    {
        private TcpClient _Client;
        private NetworkStream _Flux;

        /// <summary>Utilisateur de la session ; null avant identification.</summary>
        public RepUtilisateur CurrentUser { get; set; }

        /// <summary>Ouverture anonyme.</summary>
        public void Open(ProgressTraitment traitement, string hote, int port)
        {
            Open(traitement, hote, "", "", new OpenConfig(), port);
        }

        /// <summary>Se connecte et s'annonce ; RepGestionBase.RepException si le service refuse.</summary>
        public void Open(ProgressTraitment traitement, string hote, string utilisateur, string motDePasse, OpenConfig config, int port)
        {
            Close();
            _Client = new TcpClient(hote, port) { ReceiveTimeout = 30000 };
            _Flux = _Client.GetStream();
            RepMessage reponse = Echanger(new Dictionary<string, string> { { "commande", "hello" }, { "utilisateur", utilisateur }, { "motdepasse", motDePasse } });
            if (reponse.AnswerCode != RepMessaging.AnswerCode.GlobalOK)
                throw new RepGestionBase.RepException(reponse);
        }

        public RepMessage Send(ProgressTraitment traitement, VNWPacket requete)
        {
            traitement?.CancelCheck();
            return Echanger(new Dictionary<string, string> { { "commande", requete.Commande } });
        }

        public void Close()
        {
            _Client?.Close();
            _Client = null;
            _Flux = null;
        }

        private RepMessage Echanger(Dictionary<string, string> requete)
        {
            if (_Flux == null)
                throw new InvalidOperationException("Connexion au service non ouverte");
            byte[] corps = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(requete));
            byte[] longueur = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(corps.Length));
            _Flux.Write(longueur, 0, 4);
            _Flux.Write(corps, 0, corps.Length);
            int n = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Lire(4), 0));
            return JsonConvert.DeserializeObject<RepMessage>(Encoding.UTF8.GetString(Lire(n)));
        }

        private byte[] Lire(int n)
        {
            var tampon = new byte[n];
            for (int lu = 0; lu < n;)
            {
                int m = _Flux.Read(tampon, lu, n - lu);
                if (m == 0)
                    throw new IOException("Le service a fermé la connexion");
                lu += m;
            }
            return tampon;
        }
    }

    /// <summary>Réglages d'ouverture. La trame en clair ne porte pas de certificat à contrôler.</summary>
    public class OpenConfig
    {
        public bool ignore_certificate;
    }

    /// <summary>Réponse d'un service de réplication.</summary>
    public class RepMessage
    {
        [JsonProperty("code")] public RepMessaging.AnswerCode AnswerCode { get; set; }
        [JsonProperty("donnees")] public List<string> StringDatas { get; set; } = new List<string>();
    }

    /// <summary>Utilisateur identifié auprès du service.</summary>
    public class RepUtilisateur
    {
        /// <summary>Empreinte de la machine de l'utilisateur.</summary>
        public string macHash { get; set; }
    }
}
