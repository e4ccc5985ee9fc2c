namespace RepDaemon.Impression
{
    /// <summary>État d'un ticket de la file d'impression.</summary>
    public enum EtatTicketImpression
    {
        EnAttente,
        Accorde,
        Perdu
    }

    /// <summary>Ticket de la file d'impression, tel que le serveur le transmet.</summary>
    public class PrintTicketInfo
    {
        public long NoTicket { get; set; }
        public EtatTicketImpression Etat { get; set; }
        /// <summary>Rang dans la file de l'imprimante, le porteur compris (le porteur : 1).</summary>
        public int Position { get; set; }
        public string PorteurActuel { get; set; }
        public string Cle { get; set; }
        public string CleLibelle { get; set; }
        public string Porteur { get; set; }
        public string Titre { get; set; }
        public int ExpireDansMs { get; set; }
    }
}
