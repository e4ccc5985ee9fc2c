// Stand-in du gestionnaire de services Windows et des droits (ACL) des fichiers, qui n'existent pas ici :
// l'arrêt et le démarrage du service de réplication sont envoyés au stand-in du service (POLARIS_SERVEUR,
// routes /service/...), qui les note ; la préparation des droits vérifie seulement que la mise à jour est là.
using System;
using System.IO;
using System.Net;

namespace RepDaemon
{
    public static class ServiceUtils
    {
        /// <summary>Nom du service de réplication.</summary>
        public static string GetRepService()
        {
            return "PolarisReplication";
        }

        public static void StopService(string nom)
        {
            Commander(nom, "stop");
        }

        public static void StartService(string nom)
        {
            Commander(nom, "start");
        }

        private static void Commander(string nom, string ordre)
        {
            using (var client = new WebClient())
                client.UploadString(RepClient.Api.ApiClients.Serveur + "/service/" + Uri.EscapeDataString(nom) + "/" + ordre, "");
        }
    }
}

namespace RepDaemon.Utilitaires
{
    public static class GestionMiseAJour
    {
        /// <summary>Droits du compte du service sur la mise à jour (ACL Windows) : ici, vérifie qu'elle existe.</summary>
        public static void PrepareACLForUpdate(string chemin)
        {
            if (!File.Exists(chemin) && !Directory.Exists(chemin))
                throw new FileNotFoundException("Mise à jour introuvable", chemin);
        }
    }
}
