using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Bouton à icône du pack d'icônes de l'application (les images du pack ne sont pas livrées :
    /// le bouton garde son texte).
    /// </summary>
    public class VButton : Button
    {
        public int IconSize { get; set; }
        public string ImageFromIconPack { get; set; }
        public bool MultiLineLabel { get; set; }
    }

    public class VLabel : Label
    {
    }
}
