// Espace de noms de la gestion SQL du service de réplication, importé par les tâches cron ; aucun de ses types n'est appelé ici.
namespace RepGestionSQL
{
}
