// Types de la réplication, nommés par les signatures de ClientCore.
namespace RepDaemon.Replication.Api.Models
{
    public class RepInfos { }
}

namespace RepDaemon.RepDaemon
{
    public class NUR { }
}
