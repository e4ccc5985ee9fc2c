namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Comportement local du poste.
    /// </summary>
    public class LocalComportement
    {
        /// <summary>Numéro de la monnaie par défaut (paramètre ParamsMonnaieDefaut).</summary>
        public string MonnaieDefaut { get; set; }
    }
}
