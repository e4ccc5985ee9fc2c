using System;
using System.IO;
using System.Windows.Forms;
using RepGestionBase;
using RepGestionBase.Replication;

namespace Exemple
{
    /// <summary>
    /// Fait la part de l'hôte : « cron &lt;ClasseTache&gt; &lt;args.xml&gt; » exécute une tâche cron,
    /// « ui &lt;quoi&gt; [fichier] » ouvre une fenêtre ou un contrôle de la bibliothèque.
    /// </summary>
    public static class Programme
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "ui")
            {
                Form fenetre = Fenetre(args[1], args.Length > 2 ? args[2] : null);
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
            Console.Error.WriteLine("Usage : Exemple cron <ClasseTache> <args.xml>");
            Console.Error.WriteLine("        Exemple ui file-impression | ui etiquette <no_article> | ui avomark <args.xml> | ui pop3");
            return 2;
        }

        /// <summary>La fenêtre demandée, telle que l'hôte l'ouvre.</summary>
        public static Form Fenetre(string quoi, string fichier)
        {
            switch (quoi)
            {
                case "file-impression":
                    return new CronDesigner.LocalControls.FileImpressionViewer();
                case "avomark":
                    return ParametresAvomark(fichier);
                case "etiquette":
                    return FicheEtiquette(fichier);
                case "pop3":
                    var pop3 = new CronDesigner.LocalControls.SOAPImportConfigurator { Name = "pop3", Configuration = null };
                    return Hote("Compte POP3", pop3, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Le panneau d'étiquettes de la fiche de stock, comme la fiche l'ouvre : Init avec la fenêtre,
        /// puis ChangeToModele avec l'article.
        /// </summary>
        private static Form FicheEtiquette(string noArticle)
        {
            var fenetre = new VegaControl.VForm { Text = "Etiquettes de l'article " + noArticle, Width = 290, Height = 190 };
            var panneau = new FicheStock.Etiquette.EditEtiquette { Name = "etiquette", Dock = DockStyle.Fill };
            fenetre.Controls.Add(panneau);
            fenetre.Load += (s, e) =>
            {
                panneau.Init(fenetre);
                panneau.ChangeToModele(noArticle);
            };
            return fenetre;
        }

        /// <summary>
        /// Paramètres de la tâche Avomark : le contrôle reçoit la dernière exécution sans erreur puis le
        /// fichier ; OK écrit le fichier que la tâche lira.
        /// </summary>
        private static Form ParametresAvomark(string fichier)
        {
            var controle = new Splio.ArgsAvomark { Name = "avomark" };
            using (var ctx = new ContexteMetier())
                controle.SetLastExecution(DerniereExecutionSansErreur(ctx, "lansaVex.TacheAvomark"));
            controle.LoadFromString(File.Exists(fichier) ? File.ReadAllText(fichier) : null);
            return Hote("Paramètres de la tâche Avomark", controle, () => File.WriteAllText(fichier, controle.SaveToString()));
        }

        /// <summary>Fenêtre de l'hôte autour d'un contrôle, avec OK et Annuler.</summary>
        private static Form Hote(string titre, Control controle, Action surOk)
        {
            var fenetre = new HoteControle { Text = titre, Width = 760, Height = 560 };
            fenetre.Ajouter(controle);
            fenetre.FormClosing += (s, e) =>
            {
                if (fenetre.DialogResult == DialogResult.OK)
                    surOk?.Invoke();
            };
            return fenetre;
        }

        private class HoteControle : VegaControl.VFormValidation
        {
            public void Ajouter(Control controle)
            {
                controle.Dock = DockStyle.Fill;
                Contenu.Controls.Add(controle);
            }
        }

        /// <summary>Début de la dernière exécution sans erreur de la tâche ; jamais : le 01/01/1900, date « sans borne » du produit.</summary>
        public static DateTime DerniereExecutionSansErreur(ContexteMetier ctx, string classe)
        {
            DateTime derniere = new DateTime(1900, 1, 1);
            ctx.SqlForEach("SELECT max(date_debut) FROM cronexecution WHERE tache = {0} AND NOT iserror HAVING count(*) > 0",
                d => derniere = d.GetDateTime(0), classe);
            return derniere;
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
                tache.Configurer(File.ReadAllText(fichierXml), DerniereExecutionSansErreur(ctx, classe));

                DateTime debut = DateTime.Now;
                CronTache.CronTacheRunOutArgs res = tache.Executer(ctx);
                ctx.SendToReplicateur(new InsInsertMagic("cronexecution", new Field("tache", classe),
                    new Field("date_debut", debut), new Field("iserror", res.IsError), new Field("message", res.Message ?? "")));
                return res;
            }
        }
    }
}
