/*
 * Runs the TacheAvomark cron task through Exemple.Programme.Cron against the remote API at
 * AVOMARK_HOST. It checks the task's summary message and its effects: rows in cachemembre, bon and
 * code locally, and customers, sales and vouchers remotely through AvomarkApi. Preparer truncates
 * the tables involved, seeds one country, address and client family, stores the connection
 * parameters, and points the refresh-token file at a new temporary folder. Each test adds its own
 * rows, builds arguments for store 1 with Args, and runs the task once or twice to compare passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using lansaVex;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RepGestionBase;
using solsaVex.ExternalApi;

namespace Tests
{
    /// <summary>
    /// Tâche de synchronisation Avomark, lancée par la part hôte de l'exemple contre le stand-in Avomark.
    /// </summary>
    [TestClass]
    public class TacheAvomarkTest
    {
        private static readonly string Host = Environment.GetEnvironmentVariable("AVOMARK_HOST");

        [TestInitialize]
        public void Preparer()
        {
            // The Avomark parameters and ParamsMonnaieDefaut seeded here are what
            // TestConditionsDeDepart deletes or changes to provoke each start error.
            BaseDeTest.Executer(@"TRUNCATE membre, familleclient, adresses, pays, clidiffusionlien, cachemembre, internaldatas, carte,
 entvte, ligvte, detvte, article, critcode, code, modreg, bon, mappage, parametres, cronexecution;
INSERT INTO pays VALUES (1, 'FRANCE', 'FR');
INSERT INTO adresses (no_adresses, adresse1, code_postal, ville, no_pays) VALUES (1, '3 rue Haute', '69001', 'Lyon', 1);
INSERT INTO familleclient (no_familleclient, no_magasin, no_adresses) VALUES (1, 1, 1);
INSERT INTO parametres VALUES ('ParamsAvomarkUse', '1'), ('ParamsAvomarkHost', '" + Host + @"'),
 ('ParamsAvomarkLogin', 'loy_exemple'), ('ParamsAvomarkPassword', 'secret'), ('ParamsMonnaieDefaut', '1');");
            // A new folder per test, so no token file left by an earlier test is found.
            AvomarkApi.RefreshTokenFilePath = Path.Combine(Path.GetTempPath(), "avomark-" + Guid.NewGuid().ToString("N"), "jeton.txt");
            // Clearing POLARIS_TLR gives the task an environment in which it agrees to start; the
            // value "0" makes it refuse.
            Environment.SetEnvironmentVariable("POLARIS_TLR", null);
        }

        private static CronArgsAvomark Args(bool clients, bool ventes, bool bons)
        {
            var args = new CronArgsAvomark { ExportClients = clients, ExportVentes = ventes, ImportBons = bons, NbRetryReseau = 0 };
            // Store 1 matches the no_magasin of the seeded client family. With no store at all,
            // the task refuses to start.
            args.Magasins.Add("1");
            return args;
        }

        private static CronTache.CronTacheRunOutArgs Lancer(CronArgsAvomark args)
        {
            // The arguments reach the task as an XML file. The returned object carries IsError and
            // the summary Message that the tests parse.
            return Exemple.Programme.Cron("lansaVex.TacheAvomark", BaseDeTest.FichierXml(args.ToXml()));
        }

        private static AvomarkApi Api()
        {
            var api = new AvomarkApi(Host, "loy_exemple", "secret", "");
            api.GetToken();
            return api;
        }

        [TestMethod]
        public void TestExportClientsEtDesactivation()
        {
            // Member 7002 has no last name, and 7003 has neither mail nor phone. This is why the
            // run expects two created and two skipped. Only 7001 has a clidiffusionlien row.
            BaseDeTest.Executer(@"INSERT INTO membre (no_membre, no_familleclient, nom, prenom, sexe, mail, tel2) VALUES
 (7001, 1, 'martin', 'paul', 1, 'Paul@Test.fr', '0612345678'),
 (7002, 1, NULL, 'sans nom', 1, 'a@test.fr', ''),
 (7003, 1, 'sanscontact', 'x', 2, '', ''),
 (7004, 1, 'durand', 'eve', 2, 'eve@test.fr', '');
INSERT INTO clidiffusionlien VALUES (7001, 32768);");

            CronTache.CronTacheRunOutArgs res = Lancer(Args(true, false, false));

            Assert.IsFalse(res.IsError, res.Message);
            // The counts read created, updated, skipped and errors, in that order. The message
            // ends with the path of Avomark.log under POLARIS_LOGS.
            StringAssert.StartsWith(res.Message, "Avomark - clients 2 créés / 0 màj / 2 ignorés / 0 err");
            StringAssert.EndsWith(res.Message, " : " + Path.Combine(Environment.GetEnvironmentVariable("POLARIS_LOGS"), "Avomark.log"));
            AvomarkApi api = Api();
            AvomarkApi.CustomerCode martin = api.GetCustomerByCode("7001");
            // The remote customer id and its first card are cached under the prefixes "avomark"
            // and "avomark-carte". Other tests seed these same rows by hand.
            Assert.AreEqual(martin.Id.ToString(), BaseDeTest.Lire("SELECT cle FROM cachemembre WHERE no_membre = 7001 AND prefix = 'avomark'"));
            Assert.AreEqual(martin.Cards[0], BaseDeTest.Lire("SELECT cle FROM cachemembre WHERE no_membre = 7001 AND prefix = 'avomark-carte'"));
            AvomarkApi.Customer fiche = api.GetCustomerById(martin.Id.ToString());
            // Values are reshaped on export: "martin" gains a capital, the mail is lowered, and
            // the mobile's leading 0 is replaced by +33.
            Assert.AreEqual("Martin", fiche.Lastname);
            Assert.AreEqual("paul@test.fr", fiche.Email);
            Assert.AreEqual("+33612345678", fiche.Mobile);
            Assert.AreEqual(true, fiche.EmailAuthorized);
            Assert.IsNull(api.GetCustomerByCode("7002"));
            Assert.IsNull(api.GetCustomerByCode("7003"));

            // Passage suivant : un nom changé est modifié, un membre mis en quarantaine est supprimé chez Avomark.
            BaseDeTest.Executer(@"UPDATE membre SET nom = 'dupuis', t_lastmodif = now() WHERE no_membre = 7004;
UPDATE membre SET quarantaine = 1, t_lastmodif = now() WHERE no_membre = 7001;");
            // Setting t_lastmodif to now() is what brings these members back into the next
            // incremental run.
            res = Lancer(Args(true, false, false));

            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.Contains(res.Message, " / 1 màj / ");
            Assert.AreEqual("Dupuis", api.GetCustomerById(api.GetCustomerByCode("7004").Id.ToString()).Lastname);
            Assert.IsNull(api.GetCustomerById(martin.Id.ToString()));
            Assert.AreEqual(0L, BaseDeTest.Lire("SELECT count(*) FROM cachemembre WHERE no_membre = 7001"));
        }

        [TestMethod]
        public void TestExportVentes()
        {
            BaseDeTest.Executer(@"INSERT INTO membre (no_membre, no_familleclient, nom, mail) VALUES (7101, 1, 'vendu', 'vendu@test.fr');
INSERT INTO carte (no_carte, no_membre) VALUES (10, 7101);
INSERT INTO entvte VALUES (1, 1, now());
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, heure, pvtttc) VALUES (4242, 1, 10, now(), 27);
INSERT INTO article VALUES (1, 11, 1);
INSERT INTO critcode VALUES (11, 1, 1);
INSERT INTO code (no_code, code, type) VALUES (1, '3700000000017', 0);
INSERT INTO detvte VALUES (1, 4242, 1, 1, 20, 18, 2, 0, 'Chemise'), (2, 4242, 2, 1, 9, 9, 0, 0, 'Chaussettes');");

            CronTache.CronTacheRunOutArgs res = Lancer(Args(true, true, false));

            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.Contains(res.Message, " - ventes 1 / 0 ignorées / 0 err");
            string carte = (string)BaseDeTest.Lire("SELECT cle FROM cachemembre WHERE no_membre = 7101 AND prefix = 'avomark-carte'");
            // The sale was sent with receipt "T" plus line number 4242 padded to ten digits.
            // Posting that receipt again gets HTTP 409, which shows the first send arrived.
            var doublon = Assert.ThrowsException<WebException>(() => Api().CreateSale(carte, new AvomarkApi.Sale { Receipt = "T0000004242" }));
            Assert.AreEqual(HttpStatusCode.Conflict, ((HttpWebResponse)doublon.Response).StatusCode);

            // Une reprise renvoie le ticket : déjà connu (409), il est compté ignoré, pas en erreur.
            CronArgsAvomark reprise = Args(false, true, false);
            reprise.RepriseVentes = DateTime.Now.AddMinutes(1);
            res = Lancer(reprise);
            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.Contains(res.Message, " - ventes 0 / 1 ignorées / 0 err");
        }

        [TestMethod]
        public void TestImportBons()
        {
            // La carte 2000000000001 du stand-in porte un bon en montant, un en pourcentage, un expiré et un consommé.
            BaseDeTest.Executer(@"INSERT INTO membre (no_membre, no_familleclient, nom) VALUES (7201, 1, 'porteur');
INSERT INTO cachemembre (no_membre, prefix, cle) VALUES (7201, 'avomark-carte', '2000000000001');");

            CronTache.CronTacheRunOutArgs res = Lancer(Args(false, false, true));

            Assert.IsFalse(res.IsError, res.Message);
            // Of the four vouchers on the card, the amount and percentage ones are created, and
            // the expired and consumed ones are skipped.
            StringAssert.Contains(res.Message, " - bons 2 créés / 2 ignorés / 0 neutralisés / 0 err");
            // Each voucher's transac_guid is "avomark-" plus its remote id. The amount voucher
            // holds 10 in default currency 1 and no percentage.
            Assert.AreEqual(10m, BaseDeTest.Lire("SELECT montant FROM bon WHERE transac_guid = 'avomark-b0000000-0000-0000-0000-000000000001' AND pourcentage IS NULL AND no_membre = 7201 AND no_monnaies = 1"));
            Assert.AreEqual(15, BaseDeTest.Lire("SELECT pourcentage FROM bon WHERE transac_guid = 'avomark-b0000000-0000-0000-0000-000000000002'"));
            Assert.AreEqual(2L, BaseDeTest.Lire("SELECT count(*) FROM code c JOIN bon b USING (no_bon) WHERE c.code IN ('700001', '700002')"));

            // Le bon en montant est consommé chez Avomark : le passage suivant le neutralise.
            Api().CreateSale("2000000000001", new AvomarkApi.Sale
            {
                Receipt = "R-BONS", VouchersUsed = new[] { "b0000000-0000-0000-0000-000000000001" },
                Purchases = new List<AvomarkApi.Purchase>()
            });
            // Consuming voucher 1 remotely makes this run neutralise it locally. It ends with
            // quarantaine 2, while the two remaining vouchers are skipped.
            res = Lancer(Args(false, false, true));
            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.Contains(res.Message, " - bons 0 créés / 2 ignorés / 1 neutralisés / 0 err");
            Assert.AreEqual(2, BaseDeTest.Lire("SELECT quarantaine FROM bon WHERE transac_guid = 'avomark-b0000000-0000-0000-0000-000000000001'"));
        }

        /// <summary>Clients, adresse et famille modifiés il y a une demi-heure ; bornes d'il y a une heure.</summary>
        private const string DonneesAnciennes = @"UPDATE familleclient SET t_lastmaj = now() - interval '1 hour';
UPDATE adresses SET t_lastmaj = now() - interval '1 hour';
UPDATE membre SET t_lastmodif = now() - interval '30 minute', t_lastmaj = now() - interval '30 minute';
INSERT INTO internaldatas SELECT n, to_char(now() - interval '1 hour', 'YYYY-MM-DD HH24:MI:SS')
 FROM unnest(ARRAY['avomark_client_date', 'avomark_vente_date', 'avomark_purge_date']) n;";

        [TestMethod]
        public void TestSimulationPuisPassageReel()
        {
            AvomarkApi api = Api();
            // Customer 7302 exists remotely and is cached for a local member in quarantine, so a
            // real run must delete it.
            string parti = api.CreateCustomer(new AvomarkApi.Customer { Code = "7302", Lastname = "Parti" }, null).Id.ToString();
            BaseDeTest.Executer(@"INSERT INTO membre (no_membre, no_familleclient, nom, mail, quarantaine) VALUES
 (7301, 1, 'simule', 'simule@test.fr', 0), (7302, 1, 'parti', 'parti@test.fr', 1);
INSERT INTO cachemembre (no_membre, prefix, cle) VALUES (7302, 'avomark', '" + parti + @"');
INSERT INTO carte (no_carte, no_membre) VALUES (30, 7301);
INSERT INTO entvte VALUES (3, 1, now());
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, heure, pvtttc, t_lastmodif) VALUES (4343, 3, 30, now(), 12, now() - interval '30 minute');
INSERT INTO detvte VALUES (3, 4343, 1, 1, 12, 12, 0, 0, 'Ceinture');" + DonneesAnciennes);

            // La simulation lit sans écrire, ni chez Avomark ni dans les bornes de reprise.
            CronArgsAvomark simulation = Args(true, true, false);
            // The simulation still reports one creation, yet the quarantined customer must remain
            // remotely.
            simulation.ModeSimulation = true;
            CronTache.CronTacheRunOutArgs res = Lancer(simulation);
            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.StartsWith(res.Message, "Avomark - clients 1 créés");
            Assert.IsNotNull(api.GetCustomerById(parti));

            // Le passage réel qui suit envoie ce que la simulation n'a fait que lire.
            res = Lancer(Args(true, true, false));
            // The simulation left the stored boundaries at one hour ago, so the real run still
            // finds member 7301 and the sale line changed thirty minutes ago.
            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.StartsWith(res.Message, "Avomark - clients 1 créés");
            StringAssert.Contains(res.Message, " - ventes 1 / 0 ignorées / 0 err");
            Assert.IsNotNull(api.GetCustomerByCode("7301"));
            Assert.IsNull(api.GetCustomerById(parti));
        }

        [TestMethod]
        public void TestRepriseCompleteAvecUnClientEnErreur()
        {
            // L'année de naissance mal saisie met ce client en erreur à chaque passage.
            BaseDeTest.Executer(@"INSERT INTO membre (no_membre, no_familleclient, nom, mail, jj1, mm1, aa1) VALUES
 (7401, 1, 'errone', 'errone@test.fr', 1, 2, 19850), (7402, 1, 'sain', 'sain@test.fr', NULL, NULL, NULL);" + DonneesAnciennes);
            // The year 19850 in aa1 puts 7401 in error while 7402 is created, which makes the
            // whole result an error.
            CronArgsAvomark reprise = Args(true, false, false);
            reprise.RepriseClients = DateTime.Now.AddMinutes(-3);

            CronTache.CronTacheRunOutArgs res = Lancer(reprise);
            Assert.IsTrue(res.IsError, res.Message);
            StringAssert.Contains(res.Message, "clients 1 créés / 0 màj / 0 ignorés / 1 err");

            // La reprise demandée est faite : le passage suivant est incrémental, malgré l'erreur du précédent.
            res = Lancer(reprise);
            // Zero in every count means neither member is read again on this second run, including
            // the one that failed.
            Assert.IsFalse(res.IsError, res.Message);
            StringAssert.StartsWith(res.Message, "Avomark - clients 0 créés / 0 màj / 0 ignorés / 0 err");
        }

        [TestMethod]
        public void TestMaintenantBaseEnHeureLocale()
        {
            // test.sh fait tourner processus et base à l'ouest d'UTC : now() doit revenir à l'heure de DateTime.Now.
            using (var ctx = new ContexteMetier())
            {
                DateTime avant = DateTime.Now.AddSeconds(-1);
                // The two added minutes mean MaintenantBase must read about two minutes behind the
                // local clock. If DateTime.Now is 10:00:00, the returned value must fall between
                // 09:57:59 and 09:58:00.
                DateTime maintenant = TacheAvomark.MaintenantBase(ctx).AddMinutes(2);
                DateTime apres = DateTime.Now;
                Assert.IsTrue(maintenant >= avant && maintenant <= apres, maintenant.ToString("o") + " / " + apres.ToString("o"));
            }
        }

        [TestMethod]
        public void TestConditionsDeDepart()
        {
            Environment.SetEnvironmentVariable("POLARIS_TLR", "0");
            CronTache.CronTacheRunOutArgs res = Lancer(Args(true, true, true));
            Assert.IsTrue(res.IsError);
            StringAssert.StartsWith(res.Message, "Avomark : la tâche doit s'exécuter sur le TLR : ");
            Environment.SetEnvironmentVariable("POLARIS_TLR", null);

            res = Lancer(new CronArgsAvomark());
            Assert.IsTrue(res.IsError);
            StringAssert.StartsWith(res.Message, "Avomark : aucun magasin sélectionné");

            BaseDeTest.Executer("DELETE FROM parametres WHERE nom = 'ParamsMonnaieDefaut'");
            res = Lancer(Args(true, true, true));
            Assert.IsTrue(res.IsError);
            StringAssert.StartsWith(res.Message, "Avomark : aucune monnaie par défaut");

            BaseDeTest.Executer("UPDATE parametres SET valeur = 'faux' WHERE nom = 'ParamsAvomarkPassword'");
            res = Lancer(Args(true, true, false));
            Assert.IsTrue(res.IsError);
            StringAssert.StartsWith(res.Message, "Avomark : échec d'authentification");

            // The changes pile up, so each message shows which check runs first. With the currency
            // removed, a wrong password still reports an authentication failure, and with Use at
            // "0" the disabled message comes first.
            BaseDeTest.Executer("UPDATE parametres SET valeur = '0' WHERE nom = 'ParamsAvomarkUse'");
            res = Lancer(Args(true, true, false));
            Assert.IsTrue(res.IsError);
            StringAssert.StartsWith(res.Message, "Avomark : Avomark n'est pas activé");
        }
    }
}
