using System;
using System.Net;

namespace TemplateObjet.API
{
    /// <summary>Réglages d'un appel d'API REST/JSON.</summary>
    public class RestJsonApiArgs
    {
        /// <summary>Délai de l'appel, en ms.</summary>
        public int? Timeout { get; set; }
        public bool? AllowReadStreamBuffering { get; set; }
        public bool? AllowWriteStreamBuffering { get; set; }
        /// <summary>Reçoit les informations de la réponse (en-têtes).</summary>
        public RestJsonApiResponseInfo XferInfo { get; set; }
    }

    /// <summary>Informations d'une réponse d'API.</summary>
    public class RestJsonApiResponseInfo
    {
        public WebHeaderCollection Headers { get; set; }
    }

    /// <summary>Erreur renvoyée par une API, en JSON.</summary>
    public class RestApiError
    {
        public string Message { get; set; }
    }

    /// <summary>Erreur HTTP d'une API.</summary>
    public class ApiException : Exception
    {
        public ApiException(HttpStatusCode statusCode, string message) : this(statusCode, message, null) { }

        public ApiException(HttpStatusCode statusCode, string message, RestApiError erreur) : base(message)
        {
            StatusCode = statusCode;
            Erreur = erreur;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public RestApiError Erreur { get; private set; }
    }
}
