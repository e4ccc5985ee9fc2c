namespace NetworkLayer.Comm
{
    /// <summary>Requête adressée à un service de réplication : une commande.</summary>
    public class VNWPacket
    {
        public string Commande { get; private set; }

        public static VNWPacket BuildQuery(string commande)
        {
            return new VNWPacket { Commande = commande };
        }
    }
}
