/*
 * Checks the print queue and the Core API client against the server named by POLARIS_SERVEUR.
 * Tickets are taken and released through FileImpression on a ContexteMetier, and the tracking
 * window is shown and polled through Fenetres. ClientCore is called directly over http and https.
 * Some tests point POLARIS_SERVEUR elsewhere in the process environment, so Retablir writes back
 * the value read when the class loaded. The queue tests first release every ticket left on the
 * server, because leftover tickets would shift the counts and row positions they assert.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Listes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RepGestionBase;
using solsaVex.ClientApi.Core;
using solsaVex.Impression;
using TemplateObjet.API;

namespace Tests
{
    /// <summary>
    /// File d'impression contre le stand-in du service de réplication (POLARIS_SERVEUR) : client Core,
    /// réservation d'imprimante et fenêtre de suivi.
    /// </summary>
    [TestClass]
    public class FileImpressionTest
    {
        /// <summary>
        /// Read once, before any test changes the variable. It serves both as the base URL for
        /// ClientCore and as the value Retablir restores.
        /// </summary>
        private static readonly string Serveur = Environment.GetEnvironmentVariable("POLARIS_SERVEUR");

        [TestCleanup]
        public void Retablir()
        {
            // Runs even when an assertion has failed, so a test that stopped while pointing at an
            // unreachable address does not break the tests after it.
            Environment.SetEnvironmentVariable("POLARIS_SERVEUR", Serveur);
        }

        private static void ToutRelacher(ContexteMetier ctx)
        {
            // Lists tickets with the overload that takes no printer code, then releases each one
            // by its ticket number.
            foreach (EtatFileImpression t in FileImpression.Lister(ctx))
                FileImpression.Relacher(ctx, t.NoTicket);
        }

        [TestMethod]
        public void TestFenetreDeSuivi()
        {
            using (var ctx = new ContexteMetier())
            {
                ToutRelacher(ctx);
                // Two tickets on printer A and one on B with an empty label should give the
                // summary of three jobs on two printers. The rows are expected in submission
                // order.
                FileImpression.Prendre(ctx, "A", "Imprimante A", "POSTE1", "Travail 1");
                FileImpression.Prendre(ctx, "A", "Imprimante A", "POSTE2", "Travail 2");
                FileImpression.Prendre(ctx, "B", "", "POSTE3", "Travail 3");

                using (Form fenetre = Exemple.Programme.Fenetre("file-impression", null))
                {
                    fenetre.Show();
                    Label resume = Fenetres.Controle<Label>(fenetre, "vLabelResume");
                    BListView liste = Fenetres.Controle<BListView>(fenetre, "bListeFile");
                    // The window fills itself after Show, so the label is polled through Attendre,
                    // which keeps the message loop running while it waits.
                    Assert.IsTrue(Fenetres.Attendre(() => resume.Text == "3 travail(aux) sur 2 imprimante(s)."), resume.Text);
                    Assert.AreEqual(3, liste.Items.Count);
                    ListViewItem premier = liste.Items[0];
                    CollectionAssert.AreEqual(new[] { "Imprimante A", "Travail 1", "POSTE1", "Impression en cours" },
                        premier.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray());
                    Assert.AreEqual("En attente, 2 travaux devant", liste.Items[1].SubItems[3].Text);
                    Assert.AreEqual("B", liste.Items[2].Text);

                    // Serveur injoignable, puis de retour : la fenêtre se remet d'elle-même.
                    Environment.SetEnvironmentVariable("POLARIS_SERVEUR", "http://127.0.0.1:9");
                    // The window's own later refresh is expected to use the changed address and to
                    // report the failure in the summary, with no action from the test.
                    Assert.IsTrue(Fenetres.Attendre(() => resume.Text.StartsWith("Serveur injoignable : ")), resume.Text);
                    Environment.SetEnvironmentVariable("POLARIS_SERVEUR", Serveur);
                    // The address is restored before the queue is emptied, so the recovered window
                    // can reach the empty-queue text and an empty list.
                    ToutRelacher(ctx);
                    Assert.IsTrue(Fenetres.Attendre(() => resume.Text == "Aucune impression en cours."), resume.Text);
                    Assert.AreEqual(0, liste.Items.Count);
                }
            }
        }

        [TestMethod]
        public void TestReservation()
        {
            using (var ctx = new ContexteMetier())
            {
                ToutRelacher(ctx);
                // The queue was just emptied, so this reservation is granted at once. The last
                // argument is a wait limit in milliseconds: the 1000 used below yields "1
                // secondes" in the message.
                IDisposable premiere = FileImpression.Reserver(ctx, "R", "Imprimante R", "POSTE1", "premier", 5000);

                // Une seconde réservation attend que la première soit rendue.
                IDisposable seconde = null;
                // Reserver blocks while the printer is held, so the second request runs on its own
                // thread with its own context. The 1200 ms sleep then checks that it has not
                // returned yet.
                var attente = new Thread(() => seconde = FileImpression.Reserver(new ContexteMetier(), "R", "Imprimante R", "POSTE2", "second", 10000));
                attente.Start();
                Thread.Sleep(1200);
                Assert.IsNull(seconde);
                premiere.Dispose();
                Assert.IsTrue(attente.Join(5000));
                Assert.IsNotNull(seconde);

                // Plus longue que son délai : abandon.
                var ex = Assert.ThrowsException<Exception>(() => FileImpression.Reserver(ctx, "R", "Imprimante R", "POSTE3", "trop long", 1000));
                // POSTE2 now holds R, so a 1000 ms limit runs out, and the message names the
                // holder.
                Assert.AreEqual("Imprimante occupee par POSTE2, impression abandonnee apres 1 secondes d'attente !", ex.Message);

                // Ticket perdu au serveur pendant l'attente.
                Exception perdu = null;
                var abandon = new Thread(() =>
                {
                    try { FileImpression.Reserver(new ContexteMetier(), "R", "Imprimante R", "POSTE4", "perdu", 10000); }
                    catch (Exception e) { perdu = e; }
                });
                abandon.Start();
                Thread.Sleep(700);
                // The 700 ms pause lets POSTE4 queue its ticket. Releasing that ticket from
                // another context then makes the blocked Reserver throw.
                FileImpression.Relacher(ctx, FileImpression.Lister(ctx, "R").Single(t => t.Titre == "perdu").NoTicket);
                Assert.IsTrue(abandon.Join(5000));
                Assert.AreEqual("La demande d'impression a ete abandonnee par le serveur !", perdu.Message);
                seconde.Dispose();
                Assert.AreEqual(0, FileImpression.Lister(ctx, "R").Count);
            }
        }

        [TestMethod]
        public void TestClientCore()
        {
            // Bytes posted through the request stream must come back unchanged from the download
            // route.
            var client = new ClientCore(Serveur + "/api/Core");
            client.SetCredentials("polaris", "secret");
            byte[] envoi = { 1, 2, 3, 250 };
            client.ServicePostAppLogPropagate(a => a.RequestStream.Write(envoi, 0, envoi.Length));
            byte[] recu = null;
            client.ServiceGetDownloadAppLogs(a =>
            {
                var m = new MemoryStream();
                a.ResponseStream.CopyTo(m);
                recu = m.ToArray();
            });
            CollectionAssert.AreEqual(envoi, recu);

            // Une clé refusée et une route inconnue : ApiException avec le message du serveur.
            client.SetCredentials("polaris", "faux");
            // A refused password surfaces as an ApiException that carries the HTTP status and ends
            // with the server's text.
            var refus = Assert.ThrowsException<ApiException>(() => client.PrintQueueGetAll());
            Assert.AreEqual(HttpStatusCode.Unauthorized, refus.StatusCode);
            StringAssert.EndsWith(refus.Message, " : Identifiants refusés");
            // With a session token, a route the server does not know gives a 404 that is also
            // wrapped in ApiException.
            client.SetSessionToken("jeton-de-test");
            var inconnue = Assert.ThrowsException<ApiException>(() => client.ServiceGetIdentity());
            StringAssert.Contains(inconnue.Message, "Le serveur a renvoyé une erreur 404 : Route inconnue");
        }

        [TestMethod]
        public void TestClientCoreEnHttps()
        {
            // L'épingle sur le certificat de l'API en https du stand-in tient avec un jeton, puis avec une clé.
            var client = new ClientCore(Environment.GetEnvironmentVariable("POLARIS_SERVEUR_TLS") + "/api/Core");
            // The pin is the fingerprint given in REPDAEMON_EMPREINTE, lowered to lower case. Both
            // the token mode and the key mode must pass it.
            client.SetPinnedCertificate(Environment.GetEnvironmentVariable("REPDAEMON_EMPREINTE").ToLower());
            client.SetSessionToken("jeton-de-test");
            client.PrintQueueGetAll();
            client.SetCredentials("polaris", "secret");
            client.PrintQueueGetAll();

            // Épinglé sur un autre certificat : rien n'est envoyé, pas même sur la route de la preuve.
            client.SetPinnedCertificate("00");
            // A pin that cannot match makes even this call fail with WebException, so no
            // ApiException is built from a server reply.
            Assert.ThrowsException<WebException>(() => client.AppGetSharedKeyProof("polaris"));
        }
    }
}
