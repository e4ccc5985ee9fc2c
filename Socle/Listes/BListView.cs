using System;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Liste en colonnes, lignes alternées ; les lignes sont affichées dans une ListView en détails.
    /// </summary>
    public class BListView : ListView
    {
        public delegate void PSelectedIndexChanged(object sender, EventArgs e);

        /// <summary>Sélection changée.</summary>
        public new event PSelectedIndexChanged SelectedIndexChanged;

        public BListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            base.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke(this, e);
        }

        /// <summary>Indice de la ligne sélectionnée ; -1 sans sélection.</summary>
        public int Selected
        {
            get { return SelectedIndices.Count > 0 ? SelectedIndices[0] : -1; }
        }

        /// <summary>Vrai si une seule ligne est sélectionnée.</summary>
        public bool SelectValide()
        {
            return SelectedIndices.Count == 1;
        }

        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; }
        public Color ColorFondTotal { get; set; }
        public Color ColorGrille { get; set; }
        public Color ColorPreSelectFond { get; set; }
        public Color ColorSelectContour { get; set; }
        public Color ColorSelectFond { get; set; }
        public Color ColorTotal { get; set; }

        /// <summary>Boutons de la liste (cloner, créer, modifier, choisir, supprimer), facultatifs.</summary>
        public Control BClone { get; set; }
        public Control BCreer { get; set; }
        public Control BModifier { get; set; }
        public Control BSelect { get; set; }
        public Control BSupprimer { get; set; }

        public bool FenetrePop { get; set; }
        /// <summary>Masque les données personnelles.</summary>
        public bool isRGPD { get; set; }
        public bool Metro { get; set; }
        public int SelectNiveauTree { get; set; }
        public int TailleHeader { get; set; }
        public int Tailleligne { get; set; }
        public int TailleSupHeader { get; set; }
        public BColumnHeader TreeColumn { get; set; }
        public string TypeFormSaisie { get; set; }
    }

    /// <summary>Colonne d'une BListView ; PosIndex est l'indice de sa cellule dans la ligne.</summary>
    public class BColumnHeader : ColumnHeader
    {
        public bool AutoTrie { get; set; }
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Image IconPackImg { get; set; }
        public new BListView ListView { get; set; }
        public Rectangle MargeColumn { get; set; }
        public int PosIndex { get; set; }
    }

    /// <summary>Ligne d'une BListView : une cellule par colonne, plus une pour l'élément lui-même.</summary>
    public class BListViewItem : ListViewItem
    {
        public BListViewItem(int nbCellules)
        {
            data = new BListViewCell[nbCellules];
            for (int i = 0; i < nbCellules; i++)
                data[i] = new BListViewCell();
        }

        public BListViewCell[] data;
    }

    public class BListViewCell
    {
        public object donnee;
    }
}
