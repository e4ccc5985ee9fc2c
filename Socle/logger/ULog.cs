/*
 * Writes timestamped log lines, each tagged with a level, both to the console and to one .log file
 * per log name. The constructor fixes the file path once, from an environment variable or else a
 * folder under the temp directory, and creates that folder. Every Info, Warning and Error overload
 * goes through Ecrire, which formats the text and writes it under a per-instance lock, so console
 * and file get the lines in the same order.
 */
using System;
using System.IO;

namespace logger
{
    /// <summary>
    /// Journal : chaque ligne est écrite sur la console et dans le fichier du journal.
    /// Le dossier des journaux est donné par POLARIS_LOGS, à défaut le dossier temporaire.
    /// </summary>
    public class ULog
    {
        private static ULog _AppLog;
        private readonly object _Verrou = new object();

        /// <summary>Journal de l'application.</summary>
        public static ULog AppLog
        {
            // Created on first read; every later read returns that same instance.
            get { return _AppLog ?? (_AppLog = new ULog("Polaris")); }
        }

        /// <summary>Chemin du fichier du journal.</summary>
        public string Chemin { get; private set; }

        public ULog(string nom)
        {
            string dossier = Environment.GetEnvironmentVariable("POLARIS_LOGS");
            if (string.IsNullOrEmpty(dossier))
                dossier = Path.Combine(Path.GetTempPath(), "polaris-logs");
            Directory.CreateDirectory(dossier);
            Chemin = Path.Combine(dossier, nom + ".log");
        }

        public void Info(string message, params object[] args) { Ecrire("INFO", null, message, args); }

        public void Warning(string message, params object[] args) { Ecrire("WARN", null, message, args); }

        public void Warning(Exception ex, string message, params object[] args) { Ecrire("WARN", ex, message, args); }

        public void Error(string message, params object[] args) { Ecrire("ERR ", null, message, args); }

        public void Error(Exception ex, string message, params object[] args) { Ecrire("ERR ", ex, message, args); }

        public void Error(Exception ex) { Ecrire("ERR ", ex, ex.Message, null); }

        private void Ecrire(string niveau, Exception ex, string message, object[] args)
        {
            // The message is used as a composite format only when arguments are passed, e.g.
            // Info("{0} ok", 3) gives "3 ok"; Error(ex) passes null, so braces in ex.Message are
            // kept as they are.
            string texte = args != null && args.Length > 0 ? string.Format(message, args) : message;
            if (ex != null)
                texte += " : " + ex;
            // Local time to the second; the level codes are all four characters ("ERR " is
            // padded), so the text starts in the same column on every line.
            string ligne = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + niveau + " " + texte;
            lock (_Verrou)
            {
                Console.WriteLine(ligne);
                File.AppendAllText(Chemin, ligne + Environment.NewLine);
            }
        }
    }
}
