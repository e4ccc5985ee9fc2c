// Espace de noms du client du service de réplication, importé par les tâches cron.
namespace RepClient
{
}
