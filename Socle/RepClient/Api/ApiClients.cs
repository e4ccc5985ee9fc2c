using System;

namespace RepClient.Api
{
    /// <summary>
    /// Accès aux API web du service de réplication dont l'adresse est POLARIS_SERVEUR
    /// (par défaut http://127.0.0.1:8540).
    /// </summary>
    public class ApiClients
    {
        public const string ServeurParDefaut = "http://127.0.0.1:8540";

        /// <summary>Adresse de base du service.</summary>
        public static string Serveur
        {
            get
            {
                string serveur = Environment.GetEnvironmentVariable("POLARIS_SERVEUR");
                return (string.IsNullOrEmpty(serveur) ? ServeurParDefaut : serveur).TrimEnd('/');
            }
        }

        /// <summary>Client initialisé sur l'adresse de son API.</summary>
        public T GetApi<T>() where T : IApiClient, new()
        {
            var client = new T();
            client.Init(new Uri(Serveur + client.GetRootPath()));
            return client;
        }
    }
}
