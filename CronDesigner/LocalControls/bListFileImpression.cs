/*
 * Defines the grid that lists label print queue jobs, one EtatFileImpression per row, under the
 * Imprimante, Travail, Poste and Etat columns. The constructor creates the four columns and gives
 * each its position, title and width. It then registers _AppelLigneParLigne as the row handler
 * that fills a row's cells from its item. The two static helpers build the printer and state
 * texts.
 */
using System.Drawing;
using System.Collections.Generic;
using Listes;
using VegaControl;
using LoadResources;
using solsaVex.Impression;

namespace CronDesigner.LocalControls
{
	/// <summary>
	/// Browse des travaux dans la file d'impression (etiquettes).
	/// </summary>
	public class bListFileImpression : BrowseMem<EtatFileImpression>
	{
		private BColumnHeader bColumnImprimante;
		private BColumnHeader bColumnTravail;
		private BColumnHeader bColumnPoste;
		private BColumnHeader bColumnEtat;

		public bListFileImpression()
		{
			bColumnImprimante = new BColumnHeader();
			bColumnTravail = new BColumnHeader();
			bColumnPoste = new BColumnHeader();
			bColumnEtat = new BColumnHeader();

			this.Columns.AddRange(
				new BColumnHeader[] { bColumnImprimante, bColumnTravail, bColumnPoste, bColumnEtat });

			InitColonne(bColumnImprimante, 0, LoadPack.Translate("Imprimante"), 190);
			InitColonne(bColumnTravail, 1, LoadPack.Translate("Travail"), 230);
			InitColonne(bColumnPoste, 2, LoadPack.Translate("Poste"), 130);
			InitColonne(bColumnEtat, 3, LoadPack.Translate("Etat"), 190);

			this.AppelLigneParLigne +=
				new BrowseMem<EtatFileImpression>.TAppelLigneParLigne(_AppelLigneParLigne);
		}

		private void InitColonne(BColumnHeader colonne, int position, string Titre, int Largeur)
		{
			colonne.AutoTrie = false;
			colonne.ColFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			colonne.ColForeColor = Color.Black;
			colonne.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			colonne.ForeColor = SystemColors.ControlText;
			colonne.IconPackImg = null;
			colonne.ListView = this;
			colonne.MargeColumn = new Rectangle(0, 0, 0, 0);
			colonne.PosIndex = position;
			colonne.Text = Titre;
			colonne.Width = Largeur;
		}

		private void _AppelLigneParLigne(List<EtatFileImpression> Liste, EtatFileImpression DonneeDansListe,
			BListViewItem Ligne)
		{
			// Cells are written in the order of the columns' PosIndex values 0 to 3, so adding or
			// reordering a column means changing both places. The fifth slot, past the four
			// columns, holds the job itself.
			int i = 0;
			Ligne.data[i++].donnee = LibelleImprimante(DonneeDansListe);
			Ligne.data[i++].donnee = DonneeDansListe.Titre;
			Ligne.data[i++].donnee = DonneeDansListe.Porteur;
			Ligne.data[i++].donnee = LibelleEtat(DonneeDansListe);
			Ligne.data[i++].donnee = DonneeDansListe;
		}

		/// <summary>Libelle descriptif quand il existe, sinon la cle.</summary>
		public static string LibelleImprimante(EtatFileImpression travail)
		{
			if(!string.IsNullOrEmpty(travail.CleLibelle))
			{
				return travail.CleLibelle;
			}
			return travail.Cle;
		}

		/// <summary>
		/// Accorde takes priority over Position, so a granted job reads as printing whatever its
		/// position. Otherwise Position 3 gives "En attente, 3 travaux devant", and a Position of 0
		/// or below gives plain "En attente".
		/// </summary>
		public static string LibelleEtat(EtatFileImpression travail)
		{
			if(travail.Accorde)
			{
				return LoadPack.Translate("Impression en cours");
			}
			if(travail.Position > 0)
			{
				return LoadPack.StringFormat("En attente, {0} travaux devant", travail.Position);
			}
			return LoadPack.Translate("En attente");
		}
	}
}
