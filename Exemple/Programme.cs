using System;
using System.IO;
using System.Windows.Forms;
using RepGestionBase;
using RepGestionBase.Replication;

namespace Exemple
{
    /// <summary>
    /// Fait la part de l'hôte : « cron &lt;ClasseTache&gt; &lt;args.xml&gt; » exécute une tâche cron,
    /// « ui &lt;quoi&gt; » ouvre une fenêtre ou un contrôle de la bibliothèque.
    /// </summary>
    public static class Programme
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "ui")
            {
                Form fenetre = Fenetre(args[1]);
                if (fenetre != null)
                {
                    Application.Run(fenetre);
                    return 0;
                }
            }
            if (args.Length == 3 && args[0] == "cron")
            {
                CronTache.CronTacheRunOutArgs res = Cron(args[1], args[2]);
                Console.WriteLine("IsError : " + res.IsError);
                Console.WriteLine("Message : " + res.Message);
                return res.IsError ? 1 : 0;
            }
            Console.Error.WriteLine("Usage : Exemple cron <ClasseTache> <args.xml> | Exemple ui file-impression");
            return 2;
        }

        /// <summary>La fenêtre demandée, telle que l'hôte l'ouvre.</summary>
        public static Form Fenetre(string quoi)
        {
            switch (quoi)
            {
                case "file-impression":
                    return new CronDesigner.LocalControls.FileImpressionViewer();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Crée la tâche par le nom de sa classe, lui donne ses arguments et sa dernière exécution
        /// sans erreur, l'exécute sur POLARIS_DB (TLR sauf si POLARIS_TLR vaut 0) et enregistre
        /// l'exécution.
        /// </summary>
        public static CronTache.CronTacheRunOutArgs Cron(string classe, string fichierXml)
        {
            Type type = typeof(CronTache).Assembly.GetType(classe, true);
            var tache = (CronTache)Activator.CreateInstance(type);
            bool tlr = Environment.GetEnvironmentVariable("POLARIS_TLR") != "0";
            using (var ctx = new ContexteReplicateur(ContexteMetier.ChaineConnexion, tlr))
            {
                // Jamais exécutée sans erreur : le 01/01/1900, date « sans borne » du produit.
                DateTime derniere = new DateTime(1900, 1, 1);
                ctx.SqlForEach("SELECT max(date_debut) FROM cronexecution WHERE tache = {0} AND NOT iserror HAVING count(*) > 0",
                    d => derniere = d.GetDateTime(0), classe);
                tache.Configurer(File.ReadAllText(fichierXml), derniere);

                DateTime debut = DateTime.Now;
                CronTache.CronTacheRunOutArgs res = tache.Executer(ctx);
                ctx.SendToReplicateur(new InsInsertMagic("cronexecution", new Field("tache", classe),
                    new Field("date_debut", debut), new Field("iserror", res.IsError), new Field("message", res.Message ?? "")));
                return res;
            }
        }
    }
}
