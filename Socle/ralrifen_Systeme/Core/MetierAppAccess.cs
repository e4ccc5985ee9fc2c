// Types de l'accès des applications, nommés par les signatures de ClientCore.
namespace ralrifen_Systeme.Core.MetierAppAccess
{
    public class AppIdResponse { }
    public class AppBindResponse { }
}
