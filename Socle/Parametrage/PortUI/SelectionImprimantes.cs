using System;
using System.Windows.Forms;
using AvForm;
using Port;
using RepGestionBase;
using VegaControl;

namespace Parametrage.PortUI
{
    /// <summary>
    /// Choix d'une imprimante d'étiquettes parmi celles de la table imprimante ; le résultat est
    /// rendu par ApresParentReactive, une fois la fenêtre propriétaire réactivée.
    /// </summary>
    public class SelectionImprimantes : VFormValidation
    {
        private readonly ListBox _Liste = new ListBox { Name = "imprimantes", Dock = DockStyle.Fill };

        public event EventHandler ApresParentReactive;

        private class Imprimante
        {
            public string Libelle;
            public string Port;

            public override string ToString()
            {
                return Libelle;
            }
        }

        public SelectionImprimantes()
        {
            Text = "Choix de l'imprimante";
            Width = 360;
            Height = 300;
            Contenu.Controls.Add(_Liste);
            using (var ctx = new ContexteMetier())
                ctx.SqlForEach("SELECT libelle, port FROM imprimante ORDER BY no_imprimante",
                    d => _Liste.Items.Add(new Imprimante { Libelle = d.GetString(0), Port = d.GetString(1) }));
        }

        /// <summary>Port de l'imprimante choisie ; non paramétré sans choix.</summary>
        public TOptionPort Port
        {
            get { return TOptionPort.Parse((_Liste.SelectedItem as Imprimante)?.Port); }
        }

        public string Libelle
        {
            get { return (_Liste.SelectedItem as Imprimante)?.Libelle; }
        }

        /// <summary>Ouvre le choix au-dessus de <paramref name="proprietaire"/>, puis lève ApresParentReactive.</summary>
        public void ShowDialog(ThemeForm proprietaire)
        {
            base.ShowDialog(proprietaire);
            ApresParentReactive?.Invoke(this, EventArgs.Empty);
        }
    }
}
