/*
 * Runs the two scheduled tasks end to end against the test database. Each test seeds tables with
 * SQL, serializes its argument object to XML, and hands the task's class name and the file built
 * from that XML to the example program's Cron entry. It then checks the returned flag and message
 * and re-reads the tables. Vider truncates every table the tasks touch and clears the TLR
 * environment variable before each test, so rows and the refusal setting from one test never reach
 * the next.
 */
using System;
using System.IO;
using lansaVex;
using logger;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RepGestionBase;

namespace Tests
{
    /// <summary>
    /// Tâches de contrôle des doublons et des dix ventes, lancées par la part hôte de l'exemple.
    /// </summary>
    [TestClass]
    public class TachesCronTest
    {
        /// <summary>
        /// Runs before each test; the seed inserts reuse the same ids in every test, so they rely
        /// on starting from empty tables.
        /// </summary>
        [TestInitialize]
        public void Vider()
        {
            BaseDeTest.Executer("TRUNCATE membre, familleclient, carte, mappage, entvte, ligvte, cronexecution");
            // TestTacheControleHorsTLR sets this variable to "0"; resetting it to null here keeps
            // later tests from being refused.
            Environment.SetEnvironmentVariable("POLARIS_TLR", null);
        }

        /// <summary>
        /// Only the two argument types are expected: anything that is not a CronArgsControle is
        /// cast to CronArgs10Mag, so any other type throws InvalidCastException here.
        /// </summary>
        private static CronTache.CronTacheRunOutArgs Lancer(string classe, object args)
        {
            string xml = args is CronArgsControle ? ((CronArgsControle)args).ToXml() : ((CronArgs10Mag)args).ToXml();
            // The task is chosen by its class name as a string, for example
            // "lansaVex.TacheControle", and receives the file built from the XML.
            return Exemple.Programme.Cron(classe, BaseDeTest.FichierXml(xml));
        }

        [TestMethod]
        public void TestTacheControle()
        {
            // Three cases. 101, 102 and 103 share one email and are aged by t_lastmodif (3, 2 and
            // 1 days old). 201 and 202 have the same name and the same number, once in tel1 and
            // once in tel2. 301 and 302 share a number under different names. Cards 11 and 12
            // belong to the two oldest email duplicates.
            BaseDeTest.Executer(@"INSERT INTO familleclient (no_familleclient, no_magasin) VALUES (1, 1);
INSERT INTO membre (no_membre, no_familleclient, nom, prenom, mail, tel1, tel2, t_lastmodif) VALUES
 (101, 1, 'A', 'a', 'x@test.fr', '', '', now() - interval '3 day'),
 (102, 1, 'B', 'b', 'x@test.fr', '', '', now() - interval '2 day'),
 (103, 1, 'C', 'c', 'x@test.fr', '', '', now() - interval '1 day'),
 (201, 1, 'DURAND', 'Luc', '', '0600000001', '', now() - interval '2 day'),
 (202, 1, 'DURAND', 'Luc', '', '', '0600000001', now() - interval '1 day'),
 (301, 1, 'E', 'e', '', '0600000009', '', now() - interval '2 day'),
 (302, 1, 'F', 'f', '', '0600000009', '', now() - interval '1 day');
INSERT INTO carte (no_carte, no_membre) VALUES (11, 101), (12, 102);");
            var args = new CronArgsControle { Email = true, TelNom = true, TelInvalide = true };
            args.Magasins.Add("1");

            CronTache.CronTacheRunOutArgs res = Lancer("lansaVex.TacheControle", args);

            // The flag is expected to be set when duplicates were handled; the message holds one
            // line per action and is shown if the assertion fails.
            Assert.IsTrue(res.IsError, res.Message);
            // Email duplicates are merged pairwise in age order: 101 into 102, then 102 into 103,
            // leaving 103 as the survivor.
            StringAssert.Contains(res.Message, "Fusion x@test.fr : 101 et 102");
            StringAssert.Contains(res.Message, "Fusion x@test.fr : 102 et 103");
            StringAssert.Contains(res.Message, "Fusion 0600000001 : 201 et 202");
            // The same number under different names is not merged: only the older record, 301, is
            // invalidated.
            StringAssert.Contains(res.Message, "Invalidation 0600000009 : 301");
            // Les absorbés sont en quarantaine, leurs cartes passent au plus récent, mappage garde la trace.
            Assert.AreEqual(3L, BaseDeTest.Lire("SELECT count(*) FROM membre WHERE quarantaine = 1 AND no_membre IN (101, 102, 201)"));
            // Card 11 from 101 and card 12 from 102 both end on 103, so the count is 2.
            Assert.AreEqual(2L, BaseDeTest.Lire("SELECT count(*) FROM carte WHERE no_membre = 103"));
            Assert.AreEqual(3L, BaseDeTest.Lire("SELECT count(*) FROM mappage WHERE nomtable = 'membre' AND vno_interne IN ('101', '102', '201')"));
            // Invalidation prefixes the older record's tel1 with "?!"; the newer 302 keeps the
            // plain number.
            Assert.AreEqual("?!0600000009", BaseDeTest.Lire("SELECT tel1 FROM membre WHERE no_membre = 301"));
            Assert.AreEqual("0600000009", BaseDeTest.Lire("SELECT tel1 FROM membre WHERE no_membre = 302"));

            // Un second passage ne trouve plus de doublon.
            res = Lancer("lansaVex.TacheControle", args);
            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.Contains(res.Message, "Aucun email en double");
            // The trailing newline checks that the phone line ends right there.
            StringAssert.Contains(res.Message, "Aucun téléphone en double\n");
        }

        [TestMethod]
        public void TestTacheControleHorsTLR()
        {
            BaseDeTest.Executer(@"INSERT INTO familleclient (no_familleclient, no_magasin) VALUES (1, 1);
INSERT INTO membre (no_membre, no_familleclient, nom, mail) VALUES (101, 1, 'A', 'x@test.fr'), (102, 1, 'B', 'x@test.fr');");
            // With this value the task refuses before touching data, which the quarantine count of
            // 0 below confirms.
            Environment.SetEnvironmentVariable("POLARIS_TLR", "0");
            var args = new CronArgsControle { Email = true };
            args.Magasins.Add("1");

            CronTache.CronTacheRunOutArgs res = Lancer("lansaVex.TacheControle", args);

            Assert.IsTrue(res.IsError);
            Assert.AreEqual("Tâche autorisée seulement sur TLR", res.Message);
            Assert.AreEqual(0L, BaseDeTest.Lire("SELECT count(*) FROM membre WHERE quarantaine = 1"));
        }

        [TestMethod]
        public void TestTache10Mag()
        {
            // Famille 1 : ses dix ventes sont au magasin 2 ; famille 2 : partagées entre 2 et 3 ;
            // famille 3 : dix anciennes au magasin 2, ses dix dernières au magasin 3.
            BaseDeTest.Executer(@"INSERT INTO familleclient (no_familleclient, no_magasin) VALUES (1, 1), (2, 1), (3, 1);
INSERT INTO membre (no_membre, no_familleclient, nom) VALUES (101, 1, 'A'), (201, 2, 'B'), (301, 3, 'C');
INSERT INTO carte (no_carte, no_membre) VALUES (11, 101), (21, 201), (31, 301);
INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES (1, 2, now() - interval '10 day'), (2, 3, now() - interval '10 day'),
 (3, 2, now() - interval '200 day');
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, annulation)
 SELECT g, 1, 11, false FROM generate_series(1, 10) g
 UNION ALL SELECT 100 + g, CASE WHEN g <= 5 THEN 1 ELSE 2 END, 21, false FROM generate_series(1, 10) g
 UNION ALL SELECT 300 + g, CASE WHEN g <= 10 THEN 3 ELSE 2 END, 31, false FROM generate_series(1, 20) g;");
            var args = new CronArgs10Mag();
            args.Magasins.AddRange(new[] { "1", "2", "3" });

            CronTache.CronTacheRunOutArgs res = Lancer("lansaVex.Tache10Mag", args);

            Assert.IsFalse(res.IsError, res.Message);
            // Family 1: all ten lines of card 11 are in sale 1 at store 2, so the family moves
            // from store 1 to store 2.
            Assert.AreEqual(2L, BaseDeTest.Lire("SELECT no_magasin FROM familleclient WHERE no_familleclient = 1"));
            // Family 2: its lines split 5 in sale 1 (store 2) and 5 in sale 2 (store 3); with that
            // split the family keeps store 1.
            Assert.AreEqual(1L, BaseDeTest.Lire("SELECT no_magasin FROM familleclient WHERE no_familleclient = 2"));
            Assert.AreEqual(3L, BaseDeTest.Lire("SELECT no_magasin FROM familleclient WHERE no_familleclient = 3"));
            // Two families changed, 1 and 3, which matches the count the task writes to the
            // application log file.
            StringAssert.Contains(File.ReadAllText(ULog.AppLog.Chemin), "Nombre de familles clients à mettre à jour : 2");
        }
    }
}
