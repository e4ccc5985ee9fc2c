using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using Listes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Parametrage.PortUI;
using piu_GestionStock.Metier.Mouvement;
using Port;
using RepGestionBase;
using solsaVex.Impression;

namespace Tests
{
    /// <summary>
    /// Étiquettes sur l'imprimante Eltron (stand-in TCP qui écrit dans IMPRIMANTE_FICHIER) : panneau
    /// d'étiquettes de la fiche de stock et liste des éditions, sous Xvfb.
    /// </summary>
    [TestClass]
    public class EtiquettesEltronTest
    {
        /// <summary>
        /// Port string in the IP:host:port form that TOptionPort.Parse reads; it is also stored in
        /// the imprimante table and in ParamsIEltronPort.
        /// </summary>
        private const string PortImprimante = "IP:127.0.0.1:9100";
        private static readonly string Fichier = Environment.GetEnvironmentVariable("IMPRIMANTE_FICHIER");

        [TestInitialize]
        public void Preparer()
        {
            // One article of model 1 priced 39.90 with barcode 3700000000017, two label formats
            // and one printer row; the two parameters give the panel its printer port.
            BaseDeTest.Executer(@"TRUNCATE article, critmod, modele, critcode, code, etiquette, imprimante, entmvt, ligmvt, parametres;
INSERT INTO modele VALUES (1, 'Chemise lin', '1');
INSERT INTO critmod VALUES (11, 1);
INSERT INTO article (no_article, no_critmod, no_libtaille, pv) VALUES (1, 11, 1, 39.90);
INSERT INTO critcode VALUES (11, 1, 1);
INSERT INTO code (no_code, code, type) VALUES (1, '3700000000017', 0);
INSERT INTO etiquette VALUES (1, 'Petite', 1, 1, 50, 30, 50, 30, NULL), (2, 'Planche A4', 8, 3, 70, 37, 210, 297, 'PDF');
INSERT INTO imprimante VALUES (1, 'Zebra comptoir', '" + PortImprimante + @"');
INSERT INTO parametres VALUES ('ParamsIEltronBon', '1'), ('ParamsIEltronPort', '" + PortImprimante + "');");
            // Empties the received data so EtiquettesImprimees counts only this test's labels.
            File.WriteAllText(Fichier, "");
            // A ticket left over from an earlier test would keep the port held and stall the jobs
            // queued here.
            using (var ctx = new ContexteMetier())
                foreach (EtatFileImpression t in FileImpression.Lister(ctx))
                    FileImpression.Relacher(ctx, t.NoTicket);
        }

        [TestCleanup]
        public void Fermer()
        {
            // FormEdition is static and outlives the test, so any open list is killed and the
            // reference cleared for the next test.
            ListEdition.FormEdition?.Kill();
            ListEdition.FormEdition = null;
        }

        /// <summary>Nombre d'étiquettes reçues par l'imprimante (somme des P de l'EPL).</summary>
        private static int EtiquettesImprimees()
        {
            // Each line made only of P and digits carries a label count, and the counts are added
            // up; for example, lines P3 and P3 give 6.
            return Regex.Matches(File.ReadAllText(Fichier), @"^P(\d+)$", RegexOptions.Multiline).Cast<Match>().Sum(m => int.Parse(m.Groups[1].Value));
        }

        private static string[] Lignes(ListEdition fenetre)
        {
            // Each row becomes "name | state" from its first two columns, so assertions can match
            // it as one string.
            return Fenetres.Controle<BListView>(fenetre, "listeAvecBouton1").Items.Cast<ListViewItem>()
                .Select(l => l.Text + " | " + l.SubItems[1].Text).ToArray();
        }

        private static Form Panneau()
        {
            // Opens the label panel for article 1 and shows it, so its controls are live for the
            // test.
            Form fenetre = Exemple.Programme.Fenetre("etiquette", "1");
            fenetre.Show();
            return fenetre;
        }

        [TestMethod]
        public void TestEtiquettesArticle()
        {
            using (Form fenetre = Panneau())
            {
                // Format par défaut : celui du modèle de l'article.
                Assert.IsTrue(Fenetres.Attendre(() => Fenetres.Controle<ComboBox>(fenetre, "choix").Text.StartsWith("1 - ")));
                // Three labels requested, checked below through the printed count.
                Fenetres.Controle<NumericUpDown>(fenetre, "vNumericUpDown1").Value = 3;
                Fenetres.Controle<Button>(fenetre, "vButtonPrint").PerformClick();

                ListEdition edition = ListEdition.FormEdition;
                Assert.IsNotNull(edition);
                // The row name begins with a bracketed number; the rows are passed as the failure
                // message to show which state was reached.
                Assert.IsTrue(Fenetres.Attendre(() => Lignes(edition).Any(l => Regex.IsMatch(l, @"^\[\d+\] Impression d'etiquette article \| Impression terminée !$"))),
                    string.Join("\n", Lignes(edition)));
                Assert.AreEqual(3, EtiquettesImprimees());
                string epl = File.ReadAllText(Fichier);
                // The printer data carries the model name, the barcode and the price with EUR,
                // each in quotes.
                StringAssert.Contains(epl, "\"Chemise lin\"");
                StringAssert.Contains(epl, "\"3700000000017\"");
                StringAssert.Contains(epl, "\"39.90 EUR\"");
                // La liste vide se ferme d'elle-même.
                Assert.IsTrue(Fenetres.Attendre(() => ListEdition.FormEdition == null, 15000));

                // Avec ParamsIEltronListe, l'imprimante est choisie d'abord.
                BaseDeTest.Executer("INSERT INTO parametres VALUES ('ParamsIEltronListe', '1')");
                // The click opens a modal SelectionImprimantes, and Fenetres.Modale answers it by
                // picking the first printer and confirming.
                Fenetres.Modale<SelectionImprimantes>(Fenetres.Controle<Button>(fenetre, "vButtonPrint").PerformClick, choix =>
                {
                    Fenetres.Controle<ListBox>(choix, "imprimantes").SelectedIndex = 0;
                    Fenetres.Controle<Button>(choix, "ok").PerformClick();
                });
                // The chosen printer's name now appears in brackets in the row, and three more
                // labels bring the total to 6.
                Assert.IsTrue(Fenetres.Attendre(() => Lignes(ListEdition.FormEdition).Any(l => l.Contains("Impression d'etiquette article [Zebra comptoir] | Impression terminée !"))));
                Assert.AreEqual(6, EtiquettesImprimees());

                // Sans port Eltron : un message, rien dans la liste.
                Fermer();
                // Fermer has just cleared the list left by the earlier prints, so the null check
                // at the end shows that this click queued nothing.
                BaseDeTest.Executer("DELETE FROM parametres WHERE nom IN ('ParamsIEltronListe', 'ParamsIEltronPort')");
                var messages = Fenetres.Messages(Fenetres.Controle<Button>(fenetre, "vButtonPrint").PerformClick, m => m.Count > 0);
                CollectionAssert.AreEqual(new[] { "Erreur de paramétrage", "Aucun port d'imprimante Eltron n'a été paramétré" }, messages[0]);
                Assert.IsNull(ListEdition.FormEdition);
            }
        }

        [TestMethod]
        public void TestFormatParDefautDeLUtilisateur()
        {
            // With ParamsEtDefaut set to 2, the panel opens on format 2 rather than the model's
            // format 1.
            BaseDeTest.Executer("INSERT INTO parametres VALUES ('ParamsEtDefaut', '2')");
            using (Form fenetre = Panneau())
                Assert.IsTrue(Fenetres.Attendre(() => Fenetres.Controle<ComboBox>(fenetre, "choix").Text == "2 - Planche A4"));

            // Article sans modèle : pas de format par défaut, et pas d'erreur.
            BaseDeTest.Executer("INSERT INTO article (no_article, no_critmod, no_libtaille, pv) VALUES (2, NULL, 1, 10)");
            Form sansModele = null;
            // The window is built inside the callback so a message box raised while it opens is
            // caught; the 3000 ms wait gives a late one time to appear.
            var messages = Fenetres.Messages(() => { sansModele = Exemple.Programme.Fenetre("etiquette", "2"); sansModele.Show(); }, m => m.Count > 0, 3000);
            using (sansModele)
            {
                // If a message did appear, its body becomes the failure text.
                Assert.AreEqual(0, messages.Count, messages.Count > 0 ? messages[0][1] : "");
                Assert.AreEqual("", Fenetres.Controle<ComboBox>(sansModele, "choix").Text);
            }
        }

        private static TypeEditionEtq Travail(string nom)
        {
            var option = new ImpressionDirect.OptionBons { Qte = 1, No_Etiquette = "1" };
            option.Ligne.Add("1");
            TOptionPort port = TOptionPort.Parse(PortImprimante);
            // ComposeNom builds the row name, and Etat is the first state the list shows.
            return new TypeEditionEtq { Direct = true, port = port, Name = ListEdition.ComposeNom(nom), Etat = "En attente ...",
                Impression = c => port.PrintEtiquetteBon(c, option) };
        }

        [TestMethod]
        public void TestFileDuServeur()
        {
            // With ParamsImpFileSerialise set, jobs pass through the FileImpression queue, as the
            // ticket counts below show.
            BaseDeTest.Executer("INSERT INTO parametres VALUES ('ParamsImpFileSerialise', '1')");
            using (var ctx = new ContexteMetier())
            {
                // Un autre poste tient l'imprimante : le travail attend son tour.
                EtatFileImpression autre = FileImpression.Prendre(ctx, PortImprimante, PortImprimante, "AUTREPOSTE", "autre");
                // The port is already held by the ticket just taken for AUTREPOSTE before any job
                // exists.
                ListEdition.FormEdition = new ListEdition();
                ListEdition edition = ListEdition.FormEdition;
                edition.Show();
                edition.AddTypeEditionEtq(Travail("premier"));
                edition.AddTypeEditionEtq(Travail("second"));
                Assert.IsTrue(Fenetres.Attendre(() => Lignes(edition).Any(l => l.EndsWith("premier | En attente de l'imprimante (AUTREPOSTE), un travail devant ..."))),
                    string.Join("\n", Lignes(edition)));
                // Two tickets on the port while no label has printed yet.
                Assert.AreEqual(2, FileImpression.Lister(ctx, PortImprimante).Count);
                Assert.AreEqual(0, EtiquettesImprimees());

                // L'autre poste rend l'imprimante : les deux travaux passent l'un après l'autre et rendent leur ticket.
                FileImpression.Relacher(ctx, autre.NoTicket);
                // Waits up to 20 seconds for both labels to print and for the port's queue to
                // empty.
                Assert.IsTrue(Fenetres.Attendre(() => EtiquettesImprimees() == 2 && FileImpression.Lister(ctx, PortImprimante).Count == 0, 20000));
                Assert.IsTrue(Fenetres.Attendre(() => ListEdition.FormEdition == null, 15000));

                // Annulation d'un travail en attente : il quitte la liste et son ticket est rendu.
                autre = FileImpression.Prendre(ctx, PortImprimante, PortImprimante, "AUTREPOSTE", "autre");
                ListEdition.FormEdition = edition = new ListEdition();
                edition.Show();
                edition.AddTypeEditionEtq(Travail("annule"));
                BListView liste = Fenetres.Controle<BListView>(edition, "listeAvecBouton1");
                Assert.IsTrue(Fenetres.Attendre(() => FileImpression.Lister(ctx, PortImprimante).Count == 2 && Lignes(edition).Any(l => l.Contains("annule | En attente de l'imprimante"))));
                // Finds the row of the job to cancel and selects it, so the cancel button acts on
                // that job.
                int rang = Array.FindIndex(Lignes(edition), l => l.Contains("annule"));
                liste.Items[rang].Selected = true;
                Fenetres.Controle<Button>(edition, "vAnnulation").PerformClick();
                // Checked right after the click, because the row goes at once, while the ticket
                // release is awaited on the next line.
                Assert.IsFalse(Lignes(edition).Any(l => l.Contains("annule")));
                Assert.IsTrue(Fenetres.Attendre(() => FileImpression.Lister(ctx, PortImprimante).Count == 1));
                FileImpression.Relacher(ctx, autre.NoTicket);
                // Releasing the other ticket prints nothing more, so the total stays at the 2 from
                // before.
                Assert.AreEqual(2, EtiquettesImprimees());
            }
        }

        [TestMethod]
        public void TestEtiquettesMouvement()
        {
            // Header 5 has lines of 2 and 1, header 6 one line of 4, and header 8 one line of 2;
            // ParamsEtDefaut picks format 1.
            BaseDeTest.Executer(@"INSERT INTO parametres VALUES ('ParamsEtDefaut', '1');
INSERT INTO entmvt (no_entmvt) VALUES (5), (6), (8);
INSERT INTO ligmvt VALUES (1, 5, 1, 2), (2, 5, 1, 1), (3, 6, 1, 4), (4, 8, 1, 2);");
            ListEdition.FormEdition = new ListEdition();
            ListEdition edition = ListEdition.FormEdition;
            edition.Show();
            // A movement job for header 5 only, with no Impression callback, so the labels come
            // from the movement lines.
            edition.AddTypeEditionEtq(new TypeEditionEtq
            {
                typeBon = MetierMvt.TypeRealMvt.mouvements, _NoBons = new[] { "5" }, port = TOptionPort.Parse(PortImprimante),
                Name = ListEdition.ComposeNom("Etiquettes du mouvement 5"), Etat = "En attente ..."
            });
            Assert.IsTrue(Fenetres.Attendre(() => Lignes(edition).Any(l => l.EndsWith("| Impression terminée !"))), string.Join("\n", Lignes(edition)));
            // 2 + 1 labels from header 5's lines. Its print counter becomes 1, while header 6
            // stays at 0.
            Assert.AreEqual(3, EtiquettesImprimees());
            Assert.AreEqual(1, BaseDeTest.Lire("SELECT print FROM entmvt WHERE no_entmvt = 5"));
            Assert.AreEqual(0, BaseDeTest.Lire("SELECT print FROM entmvt WHERE no_entmvt = 6"));

            // Un entête qui n'est que dans la liste temporaire : ses étiquettes sortent, son compteur monte.
            var entete = new TypeEditionEtq
            {
                typeBon = MetierMvt.TypeRealMvt.entetes, _tmpNoBons = new[] { "8" }, port = TOptionPort.Parse(PortImprimante),
                Name = ListEdition.ComposeNom("Etiquettes de l'entête 8"), Etat = "En attente ..."
            };
            edition.AddTypeEditionEtq(entete);
            // Waits on the job object's Etat rather than on a list row.
            Assert.IsTrue(Fenetres.Attendre(() => entete.Etat == "Impression terminée !"), entete.Etat);
            // Two more labels from header 8's single line of 2 give 5 in all.
            Assert.AreEqual(5, EtiquettesImprimees());
            Assert.AreEqual(1, BaseDeTest.Lire("SELECT print FROM entmvt WHERE no_entmvt = 8"));
        }
    }
}
