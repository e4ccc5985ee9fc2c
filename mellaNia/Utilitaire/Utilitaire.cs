// Espace de noms des utilitaires de l'importateur, importé par IModeleNew ; aucun de ses types n'est appelé ici.
namespace mellaNia.Utilitaire
{
}
