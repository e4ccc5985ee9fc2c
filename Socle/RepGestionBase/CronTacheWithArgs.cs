using System;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Tâche planifiée avec des paramètres, chargés du XML de la tâche.
    /// </summary>
    public abstract class CronTacheWithArgs<T> : CronTache where T : SerializableXml<T>, new()
    {
        /// <summary>Paramètres de la tâche ; null si le XML est vide ou illisible.</summary>
        protected T _Configuration;

        /// <summary>Début de la dernière exécution sans erreur ; DateTime.MinValue si aucune.</summary>
        protected DateTime LastExecutionWithoutErrorBase = DateTime.MinValue;

        protected CronTacheWithArgs() { }

        public override void Configurer(string xml, DateTime derniereExecutionSansErreur)
        {
            _Configuration = SerializableXml<T>.LoadFromXML(xml);
            LastExecutionWithoutErrorBase = derniereExecutionSansErreur;
        }
    }
}
