// Espace de noms des greffons du produit, importé par les tâches cron ; aucun de ses types n'est appelé ici.
namespace PlugIns
{
}
