/*
 * Offers a drop-down of label formats from the etiquette table and exposes the chosen key through
 * Choix. Charger fills the list only once, either when the window handle is created or when Choix
 * is first set. It skips the row whose key equals IgnoreRef. Reading Choix returns the key of the
 * selected row, or null.
 */
using System.Drawing;
using System.Windows.Forms;
using RepGestionBase;

namespace AvTextBox
{
    /// <summary>
    /// Choix d'une ligne d'une table de référence ; Choix est la clé de la ligne choisie.
    /// </summary>
    public class AvRechFile : UserControl
    {
        /// <summary>Tables proposées.</summary>
        public enum table
        {
            /// <summary>Formats d'étiquettes.</summary>
            etiquette
        }

        private readonly ComboBox _Liste = new ComboBox { Name = "choix", Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private bool _Charge;

        public AvRechFile()
        {
            Controls.Add(_Liste);
        }

        public table TableToUse { get; set; }

        /// <summary>Taille de la fenêtre de recherche.</summary>
        public Size FormSize { get; set; }

        /// <summary>Clé à ne pas proposer.</summary>
        public string IgnoreRef { get; set; }

        private class Ligne
        {
            public string Cle;
            public string Libelle;

            public override string ToString()
            {
                return Cle + " - " + Libelle;
            }
        }

        private void Charger()
        {
            if (_Charge)
                return;
            // Because the list is filled only once, IgnoreRef must be set before the handle is
            // created or Choix is first set. Changing it later has no effect.
            _Charge = true;
            using (var ctx = new ContexteMetier())
                ctx.SqlForEach("SELECT no_etiquette::text, libelle FROM etiquette ORDER BY no_etiquette", d =>
                {
                    // Keys are compared as text, since the query casts no_etiquette to text. With
                    // IgnoreRef null, no row is skipped.
                    if (d.GetString(0) != IgnoreRef)
                        _Liste.Items.Add(new Ligne { Cle = d.GetString(0), Libelle = d.GetString(1) });
                });
        }

        /// <summary>Clé choisie ; null sans choix.</summary>
        public string Choix
        {
            get
            {
                return (_Liste.SelectedItem as Ligne)?.Cle;
            }
            set
            {
                Charger();
                // The selection is cleared first, so a value not in the list, such as null or the
                // skipped key, leaves nothing chosen and Choix then reads null.
                _Liste.SelectedIndex = -1;
                for (int i = 0; i < _Liste.Items.Count; i++)
                    if (((Ligne)_Liste.Items[i]).Cle == value)
                        _Liste.SelectedIndex = i;
            }
        }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            Charger();
        }
    }
}
