using System;
using System.Net;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// WebClient qui garde les cookies reçus et les renvoie aux requêtes suivantes.
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer Cookies { get; private set; } = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest req = base.GetWebRequest(address);
            var http = req as HttpWebRequest;
            if (http != null)
                http.CookieContainer = Cookies;
            return req;
        }
    }
}
