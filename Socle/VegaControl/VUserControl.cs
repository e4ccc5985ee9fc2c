using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Contrôle composé de l'application.</summary>
    public class VUserControl : UserControl
    {
    }

    public class VPanel : Panel
    {
    }

    public class VGroupBox : GroupBox
    {
    }

    /// <summary>Case à cocher à icône du pack (les images du pack ne sont pas livrées).</summary>
    public class VCheckBox : CheckBox
    {
        public string ImageFromIconPack { get; set; }
    }

    public class VTextBox : TextBox
    {
        /// <summary>Garde les couleurs données, même désactivé.</summary>
        public bool ForceColor { get; set; }
    }

    public class VNumericUpDown : NumericUpDown
    {
        /// <summary>Valeur entière.</summary>
        public int ValueInt
        {
            get { return (int)Value; }
        }
    }
}
