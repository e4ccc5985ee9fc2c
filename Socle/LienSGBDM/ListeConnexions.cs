using RepGestionBase;

namespace LienSGBDM
{
    /// <summary>Connexions du poste à la base.</summary>
    public class ListeConnexions
    {
        public ListeConnexions(string chaineConnexion)
        {
            ChaineConnexion = chaineConnexion;
        }

        /// <summary>Chaîne de connexion PostgreSQL.</summary>
        public string ChaineConnexion { get; private set; }

        /// <summary>Nouveau contexte sur ces connexions.</summary>
        public ContexteMetier Contexte()
        {
            return new ContexteMetier(ChaineConnexion);
        }
    }
}
