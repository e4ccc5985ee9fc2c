namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>Définition d'une tâche cron (signature de ClientCore).</summary>
    public class CronTaskDefinition { }
}
