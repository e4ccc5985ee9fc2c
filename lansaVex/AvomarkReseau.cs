/*
 * Runs an Avomark HTTP call in a loop that catches only WebException. A first 401 or 403 calls
 * reauth once and retries without using up an attempt. A failure with no HTTP status, or with
 * status 408, 429 or 5xx, is retried after a growing pause. Anything else ends in an
 * AvomarkErreurMetier that carries the status and the start of the response body.
 */
using System;
using System.Net;
using System.IO;
using RepGestionBase;

namespace lansaVex
{
    /// <summary>
    /// Appels HTTP vers l'API Avomark avec ré-authentification sur 401/403 et
    /// re-tentative bornée avec backoff exponentiel pour les échecs temporaires
    /// (réseau, 408, 429, 5xx).
    /// </summary>
    internal static class AvomarkReseau
    {
        private const int TailleMaxCorps = 2048;

        internal static T AvecRetry<T>(Func<T> appel, ContexteMetier ctx, string contexte,
            int nbMax, int delaiMs, Action reauth)
        {
            int tentatives = 0;
            bool dejaReauthentifie = false;
            for (;;)
            {
                try
                {
                    return appel();
                }
                catch (WebException we)
                {
                    HttpWebResponse reponse = we.Response as HttpWebResponse;
                    int code = reponse != null ? (int)reponse.StatusCode : 0;
                    // A nonzero code implies a response exists, so Close below needs no null
                    // check; a second 401 or 403 is not transient and is thrown.
                    if ((code == (int)HttpStatusCode.Unauthorized || code == (int)HttpStatusCode.Forbidden)
                        && !dejaReauthentifie && reauth != null)
                    {
                        dejaReauthentifie = true;
                        ctx.Logs.Warning("Avomark {0} : HTTP {1}, ré-authentification",
                            contexte, code);
                        // The error response is closed so that its connection is not held.
                        reponse.Close();
                        reauth();
                        continue;
                    }

                    // Code 0 means the exception carried no HTTP response, such as a connection
                    // failure.
                    bool transitoire = code == 0
                        || code == (int)HttpStatusCode.RequestTimeout
                        || code == 429
                        || code >= 500;
                    if (transitoire && tentatives < nbMax)
                    {
                        // Doubling stops at 32 times the base: with delaiMs 500 the pauses are
                        // 500, 1000, 2000, 4000, 8000, then 16000 ms for each later retry.
                        int attente = delaiMs * (1 << Math.Min(tentatives, 5));
                        ctx.Logs.Warning("Avomark {0} : HTTP {1}, nouvelle tentative dans {2} ms",
                            contexte, code, attente);
                        tentatives++;
                        reponse?.Close();
                        System.Threading.Thread.Sleep(attente);
                        continue;
                    }

                    throw new AvomarkErreurMetier(contexte, code, LireCorps(reponse), we);
                }
            }
        }

        internal static void AvecRetry(Action appel, ContexteMetier ctx, string contexte,
            int nbMax, int delaiMs, Action reauth)
        {
            AvecRetry<object>(() => { appel(); return null; }, ctx, contexte, nbMax, delaiMs, reauth);
        }

        private static string LireCorps(HttpWebResponse reponse)
        {
            if (reponse == null) return null;
            try
            {
                using (Stream flux = reponse.GetResponseStream())
                {
                    if (flux == null) return null;
                    using (var lecteur = new StreamReader(flux))
                    {
                        char[] tampon = new char[TailleMaxCorps];
                        // A single read of at most TailleMaxCorps characters; any failure while
                        // reading returns null, so the HTTP error is still raised.
                        int lus = lecteur.Read(tampon, 0, tampon.Length);
                        return lus > 0 ? new string(tampon, 0, lus) : null;
                    }
                }
            }
            catch (Exception) { return null; }
        }
    }
}
