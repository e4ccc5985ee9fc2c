using System.Collections.Generic;
using System.Linq;

namespace Listes
{
    /// <summary>
    /// Liste affichant les éléments d'une liste en mémoire : chaque ligne est remplie par
    /// l'événement AppelLigneParLigne.
    /// </summary>
    public class BrowseMem<T> : BListView
    {
        public delegate void TAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne);

        public event TAppelLigneParLigne AppelLigneParLigne;

        public List<T> Liste { get; set; } = new List<T>();

        /// <summary>Recrée toutes les lignes depuis Liste, sur le fil appelant.</summary>
        public void GeneListeNonThread()
        {
            BeginUpdate();
            Items.Clear();
            foreach (T element in Liste ?? new List<T>())
            {
                var ligne = new BListViewItem(Columns.Count + 1);
                Remplir(element, ligne);
                Items.Add(ligne);
            }
            EndUpdate();
        }

        /// <summary>Remplit à nouveau une ligne ; sans ligne, rien n'est fait.</summary>
        public void OnAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne)
        {
            if (Ligne != null)
                Remplir(DonneeDansListe, Ligne);
        }

        private void Remplir(T element, BListViewItem ligne)
        {
            AppelLigneParLigne?.Invoke(Liste, element, ligne);
            // Textes affichés dans l'ordre des colonnes, par leur PosIndex.
            string[] textes = Columns.Cast<System.Windows.Forms.ColumnHeader>()
                .Select((c, i) => ligne.data[c is BColumnHeader ? ((BColumnHeader)c).PosIndex : i].donnee)
                .Select(v => v == null ? "" : v.ToString()).ToArray();
            ligne.SubItems.Clear();
            ligne.Text = textes.Length > 0 ? textes[0] : "";
            for (int i = 1; i < textes.Length; i++)
                ligne.SubItems.Add(textes[i]);
            bool paire = ligne.Index >= 0 ? ligne.Index % 2 == 1 : Items.Count % 2 == 1;
            ligne.BackColor = paire ? BackColor_ligne2 : BackColor_ligne1;
            ligne.ForeColor = paire ? ForeColor_ligne2 : ForeColor_ligne1;
        }
    }
}
