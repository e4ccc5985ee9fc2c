using System;
using TemplateObjet;

namespace lansaVex
{
    /// <summary>
    /// Paramètres d'accès à l'API Splio.
    /// </summary>
    public class CronArgsSplioAPI : SerializableXml<CronArgsSplioAPI>
    {
        /// <summary>Adresse de l'API : SPLIO_URL s'il est posé, sinon l'adresse publique de Splio.</summary>
        public string Url = Environment.GetEnvironmentVariable("SPLIO_URL") ?? "https://api.splio.com";

        /// <summary>Clé d'API de l'univers : SPLIO_APIKEY s'il est posé.</summary>
        public string ApiKey = Environment.GetEnvironmentVariable("SPLIO_APIKEY") ?? "";
    }
}
