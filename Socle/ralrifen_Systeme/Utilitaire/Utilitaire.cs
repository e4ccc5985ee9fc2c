// Espace de noms des utilitaires système, importé par les tâches cron.
namespace ralrifen_Systeme.Utilitaire
{
}
