using System;
using System.Drawing.Printing;
using RepGestionBase;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Format d'étiquette (table etiquette) : planche de lignes × colonnes d'étiquettes, tailles en mm,
    /// imprimante préférée.
    /// </summary>
    public class Etiquette
    {
        public string NoEtiquette { get; set; }
        public string Libelle { get; set; }
        public int Lignes { get; set; }
        public int Colonnes { get; set; }
        public decimal Largeur { get; set; }
        public decimal Hauteur { get; set; }
        public decimal LargeurPage { get; set; }
        public decimal HauteurPage { get; set; }
        /// <summary>Nom (ou partie du nom) de l'imprimante où sortir ce format.</summary>
        public string PreferredPrinterName { get; set; }

        /// <summary>Étiquettes par planche.</summary>
        public int ParPlanche
        {
            get { return Math.Max(1, Lignes) * Math.Max(1, Colonnes); }
        }

        /// <summary>Le format <paramref name="noEtiquette"/> ; exception s'il n'existe pas.</summary>
        public static Etiquette Charger(ContexteMetier ctx, string noEtiquette)
        {
            Etiquette format = null;
            ctx.SqlForEach(@"SELECT no_etiquette, libelle, lignes, colonnes, largeur, hauteur, largeur_page, hauteur_page, imprimante
FROM etiquette WHERE no_etiquette::text = {0}", d => format = new Etiquette
            {
                NoEtiquette = d.GetInt64(0).ToString(), Libelle = d.GetString(1), Lignes = d.GetInt32(2), Colonnes = d.GetInt32(3),
                Largeur = d.GetDecimal(4), Hauteur = d.GetDecimal(5), LargeurPage = d.GetDecimal(6), HauteurPage = d.GetDecimal(7),
                PreferredPrinterName = d.GetString(8)
            }, (noEtiquette ?? "").Trim());
            if (format == null)
                throw new InvalidOperationException("Format d'étiquette introuvable : " + noEtiquette);
            return format;
        }

        /// <summary>
        /// Papier de la planche parmi ceux de l'imprimante (à 1 mm près), sinon un papier à ses
        /// dimensions ; null sans dimensions de page ou sans imprimante valable.
        /// </summary>
        public PaperSize ResolvePreferredPaperSize(PrinterSettings reglages)
        {
            if (LargeurPage <= 0 || HauteurPage <= 0 || !reglages.IsValid)
                return null;
            // Les PaperSize sont en centièmes de pouce.
            int largeur = (int)Math.Round(LargeurPage / 25.4m * 100), hauteur = (int)Math.Round(HauteurPage / 25.4m * 100);
            foreach (PaperSize papier in reglages.PaperSizes)
                if (Math.Abs(papier.Width - largeur) <= 4 && Math.Abs(papier.Height - hauteur) <= 4)
                    return papier;
            return new PaperSize(Libelle ?? "Planche", largeur, hauteur);
        }
    }

    /// <summary>Formats chargés d'une étiquette : le format normal.</summary>
    public class Etiquettes
    {
        public Etiquette Normal { get; set; }
    }
}
