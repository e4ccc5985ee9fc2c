using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace Parametre
{
    /// <summary>
    /// Utilisateur connecté au poste.
    /// </summary>
    public static class CurrentUser
    {
        /// <summary>Paramètres de l'utilisateur (table parametres), lus à chaque accès.</summary>
        public static IParamsValues Params
        {
            get
            {
                using (var ctx = new ContexteMetier())
                    return ctx.UserParams;
            }
        }
    }
}
