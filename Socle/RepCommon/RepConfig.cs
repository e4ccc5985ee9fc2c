using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace RepCommon
{
    /// <summary>
    /// Configuration d'un service de réplication (fichier XML) : sa base, son port de réplication, ses
    /// dossiers, son rôle (TLR ou secondaire et l'adresse de ses superviseurs).
    /// </summary>
    public class RepConfig : SerializableXml<RepConfig>
    {
        /// <summary>Nom du service.</summary>
        public string Nom;
        /// <summary>Base du service (Path : nom de la base) et son utilisateur.</summary>
        public VNWURL SQLServerURL;
        /// <summary>Utilisateur en lecture seule de la base.</summary>
        public VNWURL SQLServerROURL;
        /// <summary>Compte administrateur du serveur SQL (mode root).</summary>
        public string SQLAdminUser;
        public string SQLAdminPassword;
        /// <summary>Port de réplication.</summary>
        public int ListenPort;
        /// <summary>Dossier des licences, terminé par un séparateur.</summary>
        public string LicencePath;
        /// <summary>Dossier de travail du service.</summary>
        public string ZonePath;
        /// <summary>Vrai pour le service TLR (superviseur).</summary>
        public bool IsMasterRep;
        /// <summary>Superviseurs d'un service secondaire : « hôte:port », séparés par des points-virgules.</summary>
        public string MasterAddresses = "";
        /// <summary>Adresse de téléchargement des versions, complétée par le numéro de version.</summary>
        public string ReleaseServerURL = "https://downloads.example/download.php?v=";

        public List<VNWURL> GetMasterAddressesList()
        {
            var adresses = new List<VNWURL>();
            foreach (string a in (MasterAddresses ?? "").Split(new[] { ';', ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parties = a.Trim().Split(':');
                adresses.Add(new VNWURL(parties[0], parties.Length > 1 ? int.Parse(parties[1]) : 0));
            }
            return adresses;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} sur {2}:{3}, port {4})", Nom, SQLServerURL?.Path, SQLServerURL?.Host, SQLServerURL?.Port, ListenPort);
        }
    }
}
