namespace RepGestionBase
{
    /// <summary>
    /// Contexte donné aux tâches cron par l'hôte du service de réplication.
    /// </summary>
    public class ContexteReplicateur : ContexteMetier
    {
        public ContexteReplicateur(string chaineConnexion, bool isTLR) : base(chaineConnexion)
        {
            IsTLR = isTLR;
            ProgressTraitment = new TemplateObjet.ProgressTraitment();
        }
    }
}
