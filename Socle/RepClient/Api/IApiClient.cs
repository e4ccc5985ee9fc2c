using System;

namespace RepClient.Api
{
    /// <summary>
    /// Client d'une API web du service de réplication, initialisé sur l'adresse de son API.
    /// </summary>
    public interface IApiClient
    {
        /// <summary>Chemin de l'API sous l'adresse du service (ex. /api/Core).</summary>
        string GetRootPath();

        void Init(Uri host);
    }
}
