/*
 * Downloads a URL into a folder: Download creates the folder and retries Telecharger after each
 * WebException while attempts remain. Telecharger names the file from Content-Disposition through
 * NomFichier, else from the last path segment, streams the body into a ".part" file while
 * reporting each new whole percent, then moves it onto the final name.
 */
using System;
using System.IO;
using System.Net;
using TemplateObjet;

namespace NetworkLayer.Utilitaires
{
    /// <summary>Téléchargement HTTP d'un fichier dans un dossier, avec son avancement.</summary>
    public class HttpClient
    {
        /// <summary>
        /// Télécharge <paramref name="url"/> dans <paramref name="dossier"/>, sous le nom que donne le
        /// serveur (Content-Disposition), à défaut le dernier segment de l'adresse ; l'avancement passe
        /// par Stats.ChangeGeneralProgression. Un fichier présent est remplacé si <paramref name="remplacer"/> ;
        /// un échec réseau est retenté jusqu'à <paramref name="tentatives"/> fois.
        /// </summary>
        public void Download(ProgressTraitment traitement, string url, string dossier, bool remplacer, int tentatives)
        {
            Directory.CreateDirectory(dossier);
            // With tentatives = 3, tries 1 and 2 that fail wait one cancelable second and loop; on
            // try 3 the filter is false and the WebException escapes.
            for (int essai = 1; ; essai++)
            {
                try
                {
                    Telecharger(traitement, url, dossier, remplacer);
                    return;
                }
                catch (WebException) when (essai < tentatives)
                {
                    traitement.CancelableSleep(1000);
                }
            }
        }

        private static void Telecharger(ProgressTraitment traitement, string url, string dossier, bool remplacer)
        {
            using (var reponse = (HttpWebResponse)WebRequest.Create(url).GetResponse())
            {
                string nom = NomFichier(reponse.Headers["Content-Disposition"]) ?? Path.GetFileName(reponse.ResponseUri.AbsolutePath);
                string cible = Path.Combine(dossier, nom);
                // When an existing file is kept, the method returns before any of the body is
                // read.
                if (File.Exists(cible) && !remplacer)
                    return;
                long total = reponse.ContentLength, recu = 0;
                int pourcent = -1;
                using (Stream source = reponse.GetResponseStream())
                using (FileStream destination = File.Create(cible + ".part"))
                {
                    var tampon = new byte[65536];
                    for (int n; (n = source.Read(tampon, 0, tampon.Length)) > 0;)
                    {
                        traitement.CancelCheck();
                        destination.Write(tampon, 0, n);
                        recu += n;
                        // ContentLength is -1 when unknown, which keeps progress at 0; 32768 of
                        // 65536 bytes gives 50.
                        int p = total > 0 ? (int)(recu * 100 / total) : 0;
                        if (p != pourcent)
                            traitement.Stats.SetGeneralProgression(pourcent = p);
                    }
                }
                // File.Move fails on an existing target, so the old file is removed only once the
                // download is complete.
                if (File.Exists(cible))
                    File.Delete(cible);
                File.Move(cible + ".part", cible);
            }
        }

        private static string NomFichier(string disposition)
        {
            int i = disposition == null ? -1 : disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            // 9 is the length of "filename="; filename="a.zip" gives a.zip, and Path.GetFileName
            // drops any folder part.
            return i < 0 ? null : Path.GetFileName(disposition.Substring(i + 9).Trim().Trim('"'));
        }
    }
}
