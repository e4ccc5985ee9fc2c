// Modèles échangés avec l'API Core du service de réplication. Seule PrintTicketDemande est lue ou écrite
// par le produit ; les autres ne servent qu'aux signatures de ClientCore.
namespace ApiPolaris.Core.Models
{
    /// <summary>Demande d'un ticket de la file d'impression.</summary>
    public class PrintTicketDemande
    {
        /// <summary>Clé de l'imprimante : une file par clé.</summary>
        public string Cle { get; set; }
        public string CleLibelle { get; set; }
        /// <summary>Poste demandeur.</summary>
        public string Porteur { get; set; }
        public string Titre { get; set; }
        /// <summary>Durée de vie du ticket, en ms ; 0 : celle du serveur.</summary>
        public int TtlMs { get; set; }
    }

    public class AppInfo { }
    public class CurrentEndpointInfo { }
    public class MaintenanceJobOptions { }
    public class MaintenanceQueryResults { }
    public class LogFilter { }
    public class NF525LogFilter { }
    public class BackupInfo { }
    public class BackupOptions { }
    public class BddMaintenanceOptions { }
    public class ConnectedUserInfos { }
    public class DbInfo { }
    public class ServiceIdentity { }
    public class ArchiveNF525 { }
    public class LoginRequest { }
    public class PagedNF525LogsResults { }
    public class ProcessInfo { }
    public class SessionInfo { }
    public class EnvironmentInfos { }
    public class ServiceUsage { }
}
