using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Fenêtre de l'application, avec ses bulles d'aide.
    /// </summary>
    public class VForm : Form
    {
        protected VTooltip vToolTip = new VTooltip();

        /// <summary>Ferme et libère la fenêtre, sans demande à l'utilisateur.</summary>
        public void Kill()
        {
            if (IsDisposed)
                return;
            Close();
            Dispose();
        }
    }

    /// <summary>Bulles d'aide des contrôles.</summary>
    public class VTooltip : ToolTip
    {
    }
}
