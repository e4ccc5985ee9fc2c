/*
 * Shows label print jobs in a two-column in-memory list. The constructor declares the job-name and
 * state columns and hooks Remplir, called for each row, which copies a job's Name and Etat into
 * the visible cells.
 */
using System.Collections.Generic;
using Listes;
using LoadResources;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// Liste des travaux d'impression d'étiquettes : intitulé et état ; la cellule après les colonnes
    /// porte le travail.
    /// </summary>
    public class bListEtiquette : BrowseMem<TypeEditionEtq>
    {
        public bListEtiquette()
        {
            var nom = new BColumnHeader { PosIndex = 0, Text = LoadPack.Translate("Travail"), Width = 330, ListView = this };
            var etat = new BColumnHeader { PosIndex = 1, Text = LoadPack.Translate("Etat"), Width = 290, ListView = this };
            Columns.AddRange(new BColumnHeader[] { nom, etat });
            AppelLigneParLigne += Remplir;
        }

        private void Remplir(List<TypeEditionEtq> liste, TypeEditionEtq travail, BListViewItem ligne)
        {
            ligne.data[0].donnee = travail.Name;
            ligne.data[1].donnee = travail.Etat;
            // Index Columns.Count is one past the two visible cells, so the job object stays
            // attached to its row without being displayed.
            ligne.data[Columns.Count].donnee = travail;
        }
    }
}
