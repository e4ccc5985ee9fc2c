using System.Windows.Forms;

namespace AvForm
{
    /// <summary>
    /// Fenêtres de l'application : la fenêtre principale est la première ouverte.
    /// </summary>
    public class WindowsManager
    {
        public static WindowsManager Manager { get; } = new WindowsManager();

        /// <summary>Fenêtre principale de l'application.</summary>
        public Form MainWindow
        {
            get { return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null; }
        }
    }
}
