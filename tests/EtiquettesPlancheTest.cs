/*
 * Covers label sheets shown in a preview window instead of being sent to a printer. It opens the
 * label panel on article 1 with sheet format 2, and it adds ListEdition jobs for a movement, with
 * and without Direct. Previews are found in Application.OpenForms as FenetreApercu and inspected
 * through their formatters, pages and cells. Preparer and Fermer both close any open preview, and
 * Fermer also kills the static ListEdition.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AvTextBox;
using CronDesigner.LocalControls;
using LienSGBDM.Impressions;
using Listes;
using logger;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using piu_GestionStock.Metier.Mouvement;
using VReport.Formaters;

namespace Tests
{
    /// <summary>
    /// Planches d'étiquettes sans l'Eltron : aperçu depuis le panneau d'étiquettes, impression Windows
    /// de la liste des éditions, sous Xvfb.
    /// </summary>
    [TestClass]
    public class EtiquettesPlancheTest
    {
        [TestInitialize]
        public void Preparer()
        {
            // Same article and label formats as the printer tests, with no printer rows or
            // parameters; format 2 gives 70 by 37 mm labels on a 210 mm wide page, as the
            // assertions show.
            BaseDeTest.Executer(@"TRUNCATE article, critmod, modele, critcode, code, etiquette, entmvt, ligmvt, parametres;
INSERT INTO modele VALUES (1, 'Chemise lin', '1');
INSERT INTO critmod VALUES (11, 1);
INSERT INTO article (no_article, no_critmod, no_libtaille, pv) VALUES (1, 11, 1, 39.90);
INSERT INTO critcode VALUES (11, 1, 1);
INSERT INTO code (no_code, code, type) VALUES (1, '3700000000017', 0);
INSERT INTO etiquette VALUES (1, 'Petite', 1, 1, 50, 30, 50, 30, NULL), (2, 'Planche A4', 8, 3, 70, 37, 210, 297, 'PDF');");
            FermerApercus();
        }

        [TestCleanup]
        public void Fermer()
        {
            FermerApercus();
            ListEdition.FormEdition?.Kill();
            ListEdition.FormEdition = null;
        }

        private static void FermerApercus()
        {
            // ToList copies the open previews first, because closing one changes
            // Application.OpenForms during the loop.
            foreach (FenetreApercu f in Application.OpenForms.OfType<FenetreApercu>().ToList())
                f.Close();
        }

        private static FenetreApercu Apercu()
        {
            // Returns the first open preview, or null; tests poll it and check that none opened.
            return Application.OpenForms.OfType<FenetreApercu>().FirstOrDefault();
        }

        [TestMethod]
        public void TestApercuDuPanneau()
        {
            using (Form fenetre = Exemple.Programme.Fenetre("etiquette", "1"))
            {
                fenetre.Show();
                AvRechFile format = Fenetres.Controle<AvRechFile>(fenetre, "avRechFileEtq");
                // Waits for the panel to select the model's format 1 before switching to the sheet
                // format.
                Assert.IsTrue(Fenetres.Attendre(() => format.Choix == "1"));
                format.Choix = "2";
                Fenetres.Controle<NumericUpDown>(fenetre, "vNumericUpDown1").Value = 5;
                Fenetres.Controle<Button>(fenetre, "vButtonPrint").PerformClick();

                Assert.IsTrue(Fenetres.Attendre(() => Apercu() != null));
                PrintableFormater planche = Apercu().Formaters.Single();
                Assert.AreEqual(210f, planche.LargeurPage);
                PageImprimable page = planche.Pages.Single();
                // Five labels requested give five cells on a single page.
                Assert.AreEqual(5, page.Cases.Count);
                CollectionAssert.AreEqual(new[] { "Chemise lin", "3700000000017", "39.90 EUR" }, page.Cases[0].Lignes);
                // Trois colonnes de 70 mm : la quatrième étiquette commence la deuxième ligne.
                Assert.AreEqual(70f, page.Cases[1].Zone.X);
                // Index 1 sits at x 70, one label width across, and index 3 at y 37, one label
                // height down.
                Assert.AreEqual(37f, page.Cases[3].Zone.Y);
                FermerApercus();

                // Sans format choisi : rien ne s'ouvre, l'erreur codée est journalisée.
                format.Choix = null;
                // The same button with no format chosen.
                Fenetres.Controle<Button>(fenetre, "vButtonPrint").PerformClick();
                // The result is ignored: this only gives a preview up to 1.5 s to appear before
                // the null check.
                Fenetres.Attendre(() => Apercu() != null, 1500);
                Assert.IsNull(Apercu());
                // The log path comes from ULog.AppLog.Chemin, and only the logged code text is
                // looked for.
                StringAssert.Contains(File.ReadAllText(ULog.AppLog.Chemin), "UEG_Exception 33554594");
            }
        }

        [TestMethod]
        public void TestImpressionWindowsDeLaListe()
        {
            // Movement 7 has a single line of quantity 4, and ParamsEtDefaut 2 selects the sheet
            // format.
            BaseDeTest.Executer(@"INSERT INTO parametres VALUES ('ParamsEtDefaut', '2');
INSERT INTO entmvt (no_entmvt) VALUES (7);
INSERT INTO ligmvt VALUES (1, 7, 1, 4);");
            ListEdition.FormEdition = new ListEdition();
            ListEdition edition = ListEdition.FormEdition;
            edition.Show();
            BListView liste = Fenetres.Controle<BListView>(edition, "listeAvecBouton1");

            // Travail avec aperçu : la planche du mouvement s'ouvre.
            edition.AddTypeEditionEtq(new TypeEditionEtq { typeBon = MetierMvt.TypeRealMvt.mouvements, _NoBons = new[] { "7" },
                Name = ListEdition.ComposeNom("Mouvement 7"), Etat = "En attente ..." });
            Assert.IsTrue(Fenetres.Attendre(() => Apercu() != null));
            // Four cells for the line quantity of 4, all on one page.
            Assert.AreEqual(4, Apercu().Formaters.Single().Pages.Single().Cases.Count);
            FermerApercus();

            // Travail direct : impression Windows sur l'imprimante préférée ; sans imprimante valable, rien, en silence.
            edition.AddTypeEditionEtq(new TypeEditionEtq { typeBon = MetierMvt.TypeRealMvt.mouvements, _NoBons = new[] { "7" }, Direct = true,
                Name = ListEdition.ComposeNom("Mouvement 7 direct"), Etat = "En attente ..." });
            // Matched on the end of the row name and on the state column, since names carry a
            // prefix.
            Assert.IsTrue(Fenetres.Attendre(() => liste.Items.Cast<ListViewItem>().Any(l => l.Text.EndsWith("Mouvement 7 direct") && l.SubItems[1].Text == "Impression terminée !")));
            // Another short wait, to show that a direct job opens no preview.
            Fenetres.Attendre(() => Apercu() != null, 1500);
            Assert.IsNull(Apercu());
            // Header 7's print counter reads 2 after the preview job and the direct job.
            Assert.AreEqual(2, BaseDeTest.Lire("SELECT print FROM entmvt WHERE no_entmvt = 7"));
        }
    }
}
