// Stand-in du moteur de rendu des éditions (VReport) : il n'est pas refait. Il dessine chaque page
// d'une édition mise en pages (cadre et lignes de texte de chaque case) pour l'impression Windows
// (PrintDocument) et pour l'aperçu (VReporter.BuildAndPreview, une fenêtre qui dessine les planches).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using VegaControl;
using VReport.Formaters;

namespace VReport.Renderer
{
    /// <summary>Impression Windows d'une édition mise en pages.</summary>
    public class PrintDocument
    {
        private int _Page;

        public PrintDocument(PrintableFormater formater)
        {
            Formater = formater;
            WindowsDocument = new System.Drawing.Printing.PrintDocument();
            WindowsDocument.BeginPrint += (s, e) => _Page = 0;
            WindowsDocument.PrintPage += (s, e) =>
            {
                // Unités de l'imprimante : centièmes de pouce.
                if (Formater.Pages.Count > 0)
                    Dessiner(e.Graphics, Formater.Pages[_Page], 100f / 25.4f);
                _Page++;
                e.HasMorePages = _Page < Formater.Pages.Count;
            };
        }

        public PrintableFormater Formater { get; private set; }

        public System.Drawing.Printing.PrintDocument WindowsDocument { get; private set; }

        /// <summary>Dessine une page ; <paramref name="echelle"/> : unités du dessin par mm.</summary>
        public static void Dessiner(Graphics g, PageImprimable page, float echelle)
        {
            using (var police = new Font(FontFamily.GenericSansSerif, 3f * echelle, GraphicsUnit.World))
            using (var trait = new Pen(Color.Gray))
            {
                foreach (CaseImprimable c in page.Cases)
                {
                    RectangleF z = c.Zone;
                    g.DrawRectangle(trait, z.X * echelle, z.Y * echelle, z.Width * echelle, z.Height * echelle);
                    for (int i = 0; i < c.Lignes.Length; i++)
                        g.DrawString(c.Lignes[i], police, Brushes.Black, (z.X + 1.5f) * echelle, (z.Y + 1.5f + i * 4.5f) * echelle);
                }
            }
        }
    }
}

namespace LienSGBDM.Impressions
{
    /// <summary>Construit des éditions et en ouvre l'aperçu.</summary>
    public class VReporter
    {
        protected VReporter() { }

        public static void BuildAndPreview(VForm proprietaire, List<VReport.VReport> editions, CultureInfo culture)
        {
            var formaters = new List<PrintableFormater>();
            using (var ctx = new ContexteFrontEnd(new Traitment()))
                foreach (VReport.VReport edition in editions)
                    formaters.Add((PrintableFormater)edition.Build(ctx, culture));
            var apercu = new FenetreApercu(formaters);
            if (proprietaire != null && !proprietaire.IsDisposed)
                apercu.Show(proprietaire);
            else
                apercu.Show();
        }

        public static void BuildAndPreview(VForm proprietaire, VReport.VReport edition, CultureInfo culture)
        {
            BuildAndPreview(proprietaire, new List<VReport.VReport> { edition }, culture);
        }
    }

    /// <summary>Aperçu : les pages des éditions, l'une sous l'autre.</summary>
    public class FenetreApercu : VForm
    {
        public FenetreApercu(List<PrintableFormater> formaters)
        {
            Formaters = formaters;
            Text = "Aperçu avant impression";
            Width = 700;
            Height = 800;
            AutoScroll = true;
            var pages = new List<PageImprimable>();
            var tailles = new List<SizeF>();
            foreach (PrintableFormater f in formaters)
                foreach (PageImprimable p in f.Pages)
                {
                    pages.Add(p);
                    tailles.Add(new SizeF(f.LargeurPage, f.HauteurPage));
                }
            int y = 10;
            for (int i = 0; i < pages.Count; i++)
            {
                PageImprimable page = pages[i];
                // 3 points par mm à l'écran.
                var feuille = new Panel
                {
                    BackColor = Color.White, Location = new Point(10, y),
                    Size = new Size((int)(tailles[i].Width * 3), (int)(tailles[i].Height * 3))
                };
                feuille.Paint += (s, e) => VReport.Renderer.PrintDocument.Dessiner(e.Graphics, page, 3f);
                Controls.Add(feuille);
                y += feuille.Height + 10;
            }
        }

        public List<PrintableFormater> Formaters { get; private set; }
    }
}

namespace FicheStock.Impressions
{
    /// <summary>Le même VReporter, sous le nom que la fiche de stock emploie.</summary>
    public class VReporter : LienSGBDM.Impressions.VReporter
    {
        private VReporter() { }
    }
}
