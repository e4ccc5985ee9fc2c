using System.Windows.Forms;

namespace VegaControl
{
    /// <summary>Fenêtre de saisie validée par OK (bouton « ok ») ou abandonnée par Annuler (« annuler »).</summary>
    public class VFormValidation : VForm
    {
        /// <summary>Zone des contrôles de saisie.</summary>
        protected readonly Panel Contenu = new Panel { Dock = DockStyle.Fill };

        public VFormValidation()
        {
            var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var annuler = new Button { Name = "annuler", Text = "Annuler", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var bas = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bas.Controls.Add(ok);
            bas.Controls.Add(annuler);
            Controls.Add(Contenu);
            Controls.Add(bas);
            AcceptButton = ok;
            CancelButton = annuler;
            // Une fenêtre ouverte sans ShowDialog se ferme elle-même, son DialogResult posé par le bouton.
            ok.Click += (s, e) => FermerSiNonModale();
            annuler.Click += (s, e) => FermerSiNonModale();
        }
    
        private void FermerSiNonModale()
        {
            if (!Modal)
                Close();
        }
    }
}
