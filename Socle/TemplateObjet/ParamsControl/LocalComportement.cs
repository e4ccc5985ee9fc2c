namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Comportement local du poste.
    /// </summary>
    public class LocalComportement
    {
        /// <summary>Numéro de la monnaie par défaut (paramètre ParamsMonnaieDefaut).</summary>
        public string MonnaieDefaut { get; set; }

        /// <summary>Type d'une propriété étendue de modèle ou de critère (paramètres Params{Mod,Crit}TypePropriete{i}).</summary>
        public enum TypePropriete
        {
            NePasTraiter = 0,
            LibelleEtendu = 1,
            Date = 2,
            TypePrestation = 3,
            Entier = 4,
            Numérique = 5,
            Table = 6,
            Booléen = 7,
            Multiple = 8
        }
    }
}
