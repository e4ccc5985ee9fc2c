using System;

namespace RepGestionBase
{
    /// <summary>
    /// Tâche planifiée exécutée par l'hôte cron du service de réplication.
    /// </summary>
    public abstract class CronTache
    {
        /// <summary>Compte rendu d'une exécution.</summary>
        public class CronTacheRunOutArgs
        {
            public bool IsError { get; set; }
            public string Message { get; set; }
        }

        protected abstract void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs);

        /// <summary>
        /// Donne à la tâche ses paramètres (XML) et la date de sa dernière exécution sans erreur.
        /// </summary>
        public virtual void Configurer(string xml, DateTime derniereExecutionSansErreur) { }

        /// <summary>Exécution par l'hôte.</summary>
        public CronTacheRunOutArgs Executer(ContexteReplicateur ctx)
        {
            var OutArgs = new CronTacheRunOutArgs();
            Run(ctx, OutArgs);
            return OutArgs;
        }
    }
}
