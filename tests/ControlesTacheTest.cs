/*
 * Drives task settings dialogs opened through Exemple.Programme.Fenetre and reads their controls
 * by name through Fenetres.Controle. The avomark dialog loads a CronArgsAvomark XML file and
 * writes it back on ok, so results are checked both on the controls and on the rewritten file.
 * BaseDeTest first resets the store list and the last recorded run of the task. The pop3 dialog
 * checks an account against the server on POP3_PORT and reports through message boxes, which
 * Fenetres.Messages collects.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AvControl;
using lansaVex;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
    /// <summary>
    /// Contrôles de paramétrage des tâches, ouverts par l'hôte de l'exemple sous Xvfb.
    /// </summary>
    [TestClass]
    public class ControlesTacheTest
    {
        [TestMethod]
        public void TestParametresAvomark()
        {
            // Sets up three stores and one earlier run of lansaVex.TacheAvomark an hour ago; the
            // saved arguments below select only stores 1 and 3.
            BaseDeTest.Executer(@"TRUNCATE magasin, cronexecution;
INSERT INTO magasin VALUES (1, 'Lyon'), (2, 'Paris'), (3, 'Lille');
INSERT INTO cronexecution (tache, date_debut, iserror) VALUES ('lansaVex.TacheAvomark', now() - interval '1 hour', false);");
            // The start time is read back as the database stored it, so the later comparison uses
            // that clock.
            DateTime derniere = (DateTime)BaseDeTest.Lire("SELECT date_debut FROM cronexecution");
            // ExportClients and RepriseClients keep their defaults, which the dialog shows as
            // checked and unchecked.
            var enregistre = new CronArgsAvomark { ExportVentes = false, TypeCarteAvomark = "onlyPhysical" };
            enregistre.Magasins.AddRange(new[] { "1", "3" });
            // Written to a temporary file whose path is handed to the dialog, which reads it and
            // later rewrites it.
            string fichier = BaseDeTest.FichierXml(enregistre.ToXml());

            using (Form fenetre = Exemple.Programme.Fenetre("avomark", fichier))
            {
                fenetre.Show();
                Assert.IsFalse(Fenetres.Controle<CheckBox>(fenetre, "vChkExportVentes").Checked);
                Assert.IsTrue(Fenetres.Controle<CheckBox>(fenetre, "vChkExportClients").Checked);
                Assert.IsFalse(Fenetres.Controle<CheckBox>(fenetre, "vChkRepriseClients").Checked);
                // The store picker shows the saved selection rather than all three stores.
                CollectionAssert.AreEqual(new[] { "1", "3" }, Fenetres.Controle<AvMultiMag>(fenetre, "avMultiMag1").GetListMags());

                // Ticking client resumption and then clicking ok rewrites the file.
                Fenetres.Controle<CheckBox>(fenetre, "vChkRepriseClients").Checked = true;
                Fenetres.Controle<Button>(fenetre, "ok").PerformClick();
            }
            CronArgsAvomark relu = CronArgsAvomark.LoadFromXML(File.ReadAllText(fichier));
            // RepriseClients gets a time later than the last recorded run, while RepriseVentes,
            // left unticked, stays at DateTime.MinValue.
            Assert.IsTrue(relu.RepriseClients > derniere);
            Assert.AreEqual(DateTime.MinValue, relu.RepriseVentes);
            Assert.IsFalse(relu.ExportVentes);
            Assert.AreEqual("onlyPhysical", relu.TypeCarteAvomark);
            CollectionAssert.AreEqual(new[] { "1", "3" }, relu.Magasins);

            // Fichier illisible : valeurs par défaut, tous les magasins ; une durée éditée à la main est bornée.
            File.WriteAllText(fichier, "illisible");
            using (Form fenetre = Exemple.Programme.Fenetre("avomark", fichier))
            {
                Assert.IsTrue(Fenetres.Controle<CheckBox>(fenetre, "vChkExportVentes").Checked);
                // Without readable arguments the picker falls back to every store in the table.
                CollectionAssert.AreEqual(new[] { "1", "2", "3" }, Fenetres.Controle<AvMultiMag>(fenetre, "avMultiMag1").GetListMags());
            }
            // 20000 minutes is above the control's range, and the dialog shows 10080 minutes,
            // which is seven days.
            File.WriteAllText(fichier, new CronArgsAvomark { DureeMaxMinutes = 20000 }.ToXml());
            using (Form fenetre = Exemple.Programme.Fenetre("avomark", fichier))
                Assert.AreEqual(10080m, Fenetres.Controle<NumericUpDown>(fenetre, "vNumDureeMax").Value);
        }

        [TestMethod]
        public void TestCompteEtVerificationPop3()
        {
            // Null file argument: the dialog opens with host localhost and port 110.
            using (Form fenetre = Exemple.Programme.Fenetre("pop3", null))
            {
                fenetre.Show();
                TextBox hote = Fenetres.Controle<TextBox>(fenetre, "vTextBoxHost");
                TextBox port = Fenetres.Controle<TextBox>(fenetre, "vTextBoxPort");
                Assert.AreEqual("localhost", hote.Text);
                Assert.AreEqual("110", port.Text);
                hote.Text = "127.0.0.1";
                // The port of the test server; the user and password below are the ones it
                // accepts, as the success message shows.
                port.Text = Environment.GetEnvironmentVariable("POP3_PORT");
                Fenetres.Controle<TextBox>(fenetre, "vTextBoxUser").Text = "testeur";
                TextBox motDePasse = Fenetres.Controle<TextBox>(fenetre, "vTextBoxPass");
                motDePasse.Text = "secret-pop3";
                Button verifier = Fenetres.Controle<Button>(fenetre, "vButtonCheck");

                // Clicks and gathers message boxes until the predicate holds. In each entry, index
                // 0 holds the heading and index 1 the body, as the expected texts show.
                var messages = Fenetres.Messages(verifier.PerformClick, m => m.Count > 0);
                Assert.AreEqual("Test réussi!", messages[0][0]);
                Assert.AreEqual("Félicitations, le serveur a répondu favorablement à votre connexion !", messages[0][1]);

                // Mauvais mot de passe : l'erreur du serveur est montrée à l'utilisateur.
                motDePasse.Text = "faux";
                messages = Fenetres.Messages(verifier.PerformClick, m => m.Count > 0);
                // On refusal the heading stays the progress text, and the body carries the
                // server's -ERR reply behind the dialog's prefix.
                Assert.AreEqual("Connexion au serveur...", messages[0][0]);
                StringAssert.StartsWith(messages[0][1], "Le serveur POP3 a refusé : -ERR");

                // Port vide ou non numérique : échec avant toute connexion.
                foreach (string mauvais in new[] { "", "pop" })
                {
                    port.Text = mauvais;
                    messages = Fenetres.Messages(verifier.PerformClick, m => m.Count > 0);
                    Assert.AreEqual("Connexion au serveur...", messages[0][0]);
                    // The expected text comes from Convert.ToUInt16 on the same input, so the test
                    // follows the runtime's own FormatException message instead of hard-coding it.
                    Assert.AreEqual(Assert.ThrowsException<FormatException>(() => Convert.ToUInt16(mauvais)).Message, messages[0][1]);
                }
            }
        }
    }
}
