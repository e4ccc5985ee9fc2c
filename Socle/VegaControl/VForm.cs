using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>
    /// Fenêtre de l'application, avec ses bulles d'aide.
    /// </summary>
    public class VForm : AvForm.ThemeForm
    {
        protected VTooltip vToolTip = new VTooltip();

        /// <summary>Ferme le panneau d'outils intégré à la fenêtre ; ces fenêtres n'en ont pas.</summary>
        public void CloseIntegratedToolbox(object outil)
        {
        }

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
