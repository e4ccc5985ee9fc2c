/*
 * Lets the user tick several stores in a checked list filled from the magasin table. Every public
 * method first calls Charger, so the list is loaded on first use, whichever method comes first.
 * Stores are ticked and read back by their number as text. GetListMags returns the numbers of the
 * ticked rows in list order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RepGestionBase;

namespace AvControl
{
    /// <summary>
    /// Choix de plusieurs magasins (table magasin), lus à la première utilisation.
    /// </summary>
    public class AvMultiMag : UserControl
    {
        private readonly CheckedListBox _Liste = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private bool _Charge;

        public AvMultiMag()
        {
            Controls.Add(_Liste);
        }

        /// <summary>Filtre lié restreignant les magasins proposés ; aucun si null.</summary>
        public object LiaisonFiltre { get; set; }

        private class Magasin
        {
            public string No;
            public string Nom;

            public override string ToString()
            {
                return No + " - " + Nom;
            }
        }

        private void Charger()
        {
            if (_Charge)
                return;
            // The flag is set before the query runs, so a query that fails is not retried on later
            // calls and the list stays empty.
            _Charge = true;
            // Store numbers are read as integers and kept as text, the form compared with the
            // strings passed to IncludeListMags.
            using (var ctx = new ContexteMetier())
                ctx.SqlForEach("SELECT no_magasin, magasin FROM magasin ORDER BY no_magasin",
                    d => _Liste.Items.Add(new Magasin { No = d.GetInt64(0).ToString(), Nom = d.GetString(1) }));
        }

        /// <summary>Coche tous les magasins.</summary>
        public void SelectTousMagasin()
        {
            Charger();
            for (int i = 0; i < _Liste.Items.Count; i++)
                _Liste.SetItemChecked(i, true);
        }

        /// <summary>Coche les magasins de la liste (numéros).</summary>
        public void IncludeListMags(List<string> magasins)
        {
            Charger();
            // Only ticks and never unticks, so stores already ticked stay ticked. A null list
            // ticks nothing.
            for (int i = 0; i < _Liste.Items.Count; i++)
                if (magasins != null && magasins.Contains(((Magasin)_Liste.Items[i]).No))
                    _Liste.SetItemChecked(i, true);
        }

        /// <summary>Numéros des magasins cochés.</summary>
        public List<string> GetListMags()
        {
            Charger();
            return _Liste.CheckedItems.Cast<Magasin>().Select(m => m.No).ToList();
        }
    }
}
