// Stand-in : le type PushSubscription de la bibliothèque WebPush (notifications push du navigateur), que le
// dépôt de paquets ne sert pas ici. ClientCore ne fait que l'envoyer en JSON ; aucun de ses membres n'est appelé.
namespace WebPush
{
    public class PushSubscription { }
}
