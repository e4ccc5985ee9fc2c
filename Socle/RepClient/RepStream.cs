namespace RepClient
{
    /// <summary>
    /// Session d'un poste auprès du service de réplication.
    /// </summary>
    public class RepStream
    {
        /// <summary>Utilisateur de la session ; null avant identification.</summary>
        public RepUtilisateur CurrentUser { get; set; }
    }

    /// <summary>Utilisateur identifié auprès du service.</summary>
    public class RepUtilisateur
    {
        /// <summary>Empreinte de la machine de l'utilisateur.</summary>
        public string macHash { get; set; }
    }
}
