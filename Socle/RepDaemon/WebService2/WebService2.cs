// Types du service web du service de réplication, nommés par les signatures de ClientCore.
namespace RepDaemon.WebService2
{
    public class WebApp { }
}

namespace RepDaemon.WebService2.CoreAPI.Health
{
    public class JobTaskInfo { }
}

namespace RepDaemon.WebService2.WebServiceSession
{
    public class Notification { }
}
