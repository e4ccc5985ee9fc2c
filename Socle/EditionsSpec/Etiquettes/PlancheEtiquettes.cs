/*
 * Turns a ConfigurationPlanche into printable pages. Build takes the configuration's format, sizes
 * the pages from it, and places each label in a cell placed by its rank on the page. With no
 * labels, it produces no page. LoadEtiquetteFormat separately reads one format through a
 * connection from the given list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using LienSGBDM;
using RepGestionBase;
using TemplateObjet;
using VReport.Etiquette;
using VReport.Formaters;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Édition d'une planche d'étiquettes : les étiquettes de la configuration posées en lignes et
    /// colonnes, de gauche à droite puis de haut en bas, une page par planche pleine.
    /// </summary>
    public class PlancheEtiquettes : VReport.VReport
    {
        private readonly ConfigurationPlanche _Configuration;

        public PlancheEtiquettes(ContexteMetier ctx, ConfigurationPlanche configuration)
        {
            _Configuration = configuration;
        }

        /// <summary>Charge le format <paramref name="noEtiquette"/> de la table etiquette.</summary>
        public static Etiquettes LoadEtiquetteFormat(ProgressTraitment traitement, ListeConnexions connexions, string noEtiquette, bool variantes)
        {
            using (var ctx = connexions.Contexte())
                return new Etiquettes { Normal = Etiquette.Charger(ctx, noEtiquette) };
        }

        public override object Build(ContexteMetier ctx, CultureInfo culture)
        {
            Etiquette format = _Configuration.Format;
            if (format == null)
                throw new InvalidOperationException("Aucun format d'étiquette pour la planche");
            var resultat = new PlancheEtiquettesFormater
            {
                LargeurPage = (float)format.LargeurPage, HauteurPage = (float)format.HauteurPage,
                ResultDataSet = new ResultDataSetEtiquette { Etiquette = format }
            };
            // Columns are kept at one or more, as ParPlanche does, so the modulo and division
            // below never use zero.
            int colonnes = Math.Max(1, format.Colonnes);
            PageImprimable page = null;
            for (int i = 0; i < _Configuration.Etiquettes.Count; i++)
            {
                // The rank restarts after every ParPlanche labels, and rank 0 opens a new page.
                // With 3 rows and 2 columns, ParPlanche is 6, so i = 6 has rank 0 and starts page
                // 2.
                int rang = i % format.ParPlanche;
                if (rang == 0)
                {
                    page = new PageImprimable();
                    resultat.Pages.Add(page);
                }
                // The column is rank % colonnes and the row is rank / colonnes, both scaled by the
                // label size. With 2 columns of 70 × 37 labels, rank 3 sits at x 70, y 37.
                page.Cases.Add(new CaseImprimable
                {
                    Zone = new RectangleF((float)format.Largeur * (rang % colonnes), (float)format.Hauteur * (rang / colonnes),
                        (float)format.Largeur, (float)format.Hauteur),
                    Lignes = _Configuration.Etiquettes[i].Lignes()
                });
            }
            return resultat;
        }
    }
}
