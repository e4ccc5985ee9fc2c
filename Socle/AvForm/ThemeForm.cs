using System.Windows.Forms;

namespace AvForm
{
    /// <summary>Fenêtre aux couleurs du thème de l'application.</summary>
    public class ThemeForm : Form
    {
    }
}
