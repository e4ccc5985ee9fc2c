// Espace de noms des fils de la réplication, importé par l'importateur ; aucun de ses types n'est appelé ici.
namespace RepGestionBase.Replication.Thread
{
}
