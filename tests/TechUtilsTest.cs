/*
 * Drives each maintenance utility through the main window the way a user would. A test builds a
 * service configuration, opens MainForm, selects the utility by its display text, clicks the
 * launch button, answers the licence question and optionally fills the utility's own dialog. It
 * then checks the window's journal lines and the database or files. CreerBase builds one database
 * and one temporary zone directory for the whole class, so tests see each other's changes to them,
 * and Service points every configuration at both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepCommon;
using RepGestionBase;
using TechUtils;
using TechUtils.InterfaceUtiltaires;
using TechUtils.Utilitaires;

namespace Tests
{
    /// <summary>
    /// TechUtils : chaque utilitaire lancé depuis la fenêtre principale (InitAndRun), la question de
    /// licence répondue par le test, sur la base « techutils » du serveur de test.
    /// </summary>
    [TestClass]
    public class TechUtilsTest
    {
        /// <summary>
        /// The tests expect tools to see replication running on this port, since they refuse with
        /// the replication error, and stopped on PortRepFerme; the secondary service in
        /// TestChangementSuperviseur also lists this port as its supervisor address.
        /// </summary>
        private const int PortRepOuvert = 8550;
        private const int PortRepFerme = 8559;
        /// <summary>
        /// A unique temporary directory created once per class run; it is the zone path of every
        /// configuration and, through its licence subfolder, their licence path.
        /// </summary>
        private static string _Zone;

        [ClassInitialize]
        public static void CreerBase(TestContext contexte)
        {
            // Dropping first means each class run starts from a database holding only the objects
            // created below.
            BaseDeTest.Executer("DROP DATABASE IF EXISTS techutils");
            BaseDeTest.Executer("CREATE DATABASE techutils");
            // CREATE ROLE has no IF NOT EXISTS form, so a DO block checks pg_roles first; roles
            // are cluster-wide and outlive the dropped database.
            BaseDeTest.Executer("DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'autre') THEN CREATE ROLE autre; END IF; END $$");
            using (var cnx = new NpgsqlConnection(Chaine("techutils")))
            {
                cnx.Open();
                // The four objects owned by 'autre' and the two token tables owned by the
                // connecting user give the permission tool six relations and one function to
                // correct. rep_token and rep_wanted_token each get one row for the token
                // regeneration test.
                using (var cmd = new NpgsqlCommand(@"CREATE TABLE t_client (id int); CREATE TABLE t_vente (id int);
CREATE VIEW v_client AS SELECT * FROM t_client; CREATE MATERIALIZED VIEW mv_vente AS SELECT * FROM t_vente;
CREATE FUNCTION f_un() RETURNS int AS 'SELECT 1' LANGUAGE sql;
ALTER TABLE t_client OWNER TO autre; ALTER TABLE t_vente OWNER TO autre; ALTER VIEW v_client OWNER TO autre;
ALTER MATERIALIZED VIEW mv_vente OWNER TO autre; ALTER FUNCTION f_un() OWNER TO autre;
CREATE TABLE rep_token (jeton text); CREATE TABLE rep_wanted_token (jeton text);
INSERT INTO rep_token VALUES ('a'); INSERT INTO rep_wanted_token VALUES ('b');", cnx))
                    cmd.ExecuteNonQuery();
            }
            _Zone = Path.Combine(Path.GetTempPath(), "techutils-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_Zone, "licence"));
        }

        private static string Chaine(string baseDeDonnees)
        {
            // Copies the shared connection string and swaps only the database, so host and
            // credentials stay the same.
            return new NpgsqlConnectionStringBuilder(ContexteMetier.ChaineConnexion) { Database = baseDeDonnees }.ConnectionString;
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row as an object; count(*) comes
        /// back as a long, hence the 0L and 3L comparisons in the tests.
        /// </summary>
        private static object Lire(string sql)
        {
            using (var cnx = new NpgsqlConnection(Chaine("techutils")))
            {
                cnx.Open();
                using (var cmd = new NpgsqlCommand(sql, cnx))
                    return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds a configuration aimed at the techutils database: tlr sets IsMasterRep, portRep
        /// sets the listen port, and superviseurs sets the supervisor address list. The read-write
        /// and read-only URLs log in as the two roles the permission assertions check, while admin
        /// credentials are copied from the shared connection string.
        /// </summary>
        private static RepConfig Service(bool tlr, int portRep, string superviseurs = "")
        {
            var pg = new NpgsqlConnectionStringBuilder(ContexteMetier.ChaineConnexion);
            return new RepConfig
            {
                Nom = "service de test", ListenPort = portRep, IsMasterRep = tlr, MasterAddresses = superviseurs,
                SQLServerURL = new VNWURL(pg.Host, pg.Port) { User = "polaris_rw", Password = "rw-secret", Path = "techutils" },
                SQLServerROURL = new VNWURL(pg.Host, pg.Port) { User = "polaris_ro", Password = "ro-secret", Path = "techutils" },
                SQLAdminUser = pg.Username, SQLAdminPassword = pg.Password,
                LicencePath = Path.Combine(_Zone, "licence") + Path.DirectorySeparatorChar, ZonePath = _Zone,
                ReleaseServerURL = "http://127.0.0.1:8543/download.php?v="
            };
        }

        /// <summary>
        /// Lance l'utilitaire depuis la fenêtre, répond à la question de licence, puis au dialogue de l'utilitaire.
        /// Quand son Run échoue (<paramref name="echecDuRun"/>), attend aussi la boîte « Erreur » du traitement,
        /// qui s'ouvre après la réactivation du bouton.
        /// </summary>
        private static List<string> Lancer<T>(RepConfig service, string utilitaire, DialogResult licence, Action<T> dialogue,
            bool echecDuRun = false) where T : Form
        {
            using (var fenetre = new MainForm(service))
            {
                fenetre.Show();
                ListBox liste = Fenetres.Controle<ListBox>(fenetre, "utilitaires");
                // Single picks the entry by its display text and throws if none or several match,
                // so a renamed utility fails here.
                liste.SelectedItem = liste.Items.Cast<object>().Single(u => u.ToString() == utilitaire);
                Button lancer = Fenetres.Controle<Button>(fenetre, "lancer");
                Action clic = lancer.PerformClick;
                // With a dialogue, the click runs inside Modale so the utility's form of type T
                // can be filled. The wait ends once the launch button is enabled again and, for a
                // failing Run, once an "Erreur" box has also been collected, because that box
                // opens after the button comes back. The licence answer and a limit of 60000 are
                // passed along.
                var questions = Fenetres.Messages(dialogue == null ? clic : () => Fenetres.Modale(clic, dialogue), m => lancer.Enabled && (!echecDuRun || m.Any(q => q[0] == "Erreur")), 60000, licence);
                // Element 0 of each collected entry is the box caption, and the licence question
                // must be the first box shown.
                Assert.AreEqual("Attention !", questions[0][0]);
                // The journal lines are taken before the window is disposed at the end of the
                // using block.
                return fenetre.Journal;
            }
        }

        private static List<string> Lancer(RepConfig service, string utilitaire, DialogResult licence = DialogResult.Yes,
            bool echecDuRun = false)
        {
            // T is plain Form and dialogue is null, so only the click is run.
            return Lancer<Form>(service, utilitaire, licence, null, echecDuRun);
        }

        [TestMethod]
        public void TestLicenceEtMaintenance()
        {
            // Answering No to the licence question stops the run with an error line and no
            // reindexing.
            List<string> journal = Lancer(Service(true, PortRepFerme), "Maintenance de la base SQL", DialogResult.No);
            CollectionAssert.Contains(journal, "    ERR -> UEG_Exception 33554527");
            Assert.IsFalse(journal.Any(l => l.Contains("Reindexation")));

            // Answering Yes lets the run reach both tables: a reindex line for t_client and a
            // vacuum line for t_vente.
            journal = Lancer(Service(true, PortRepFerme), "Maintenance de la base SQL");
            CollectionAssert.Contains(journal, "  Reindexation de la table «t_client»...");
            CollectionAssert.Contains(journal, "  Vacuum/Analyze de la table «t_vente»...");
            Assert.IsFalse(journal.Any(l => l.Contains("Erreur") || l.Contains("ERR")), string.Join("\n", journal));
        }

        [TestMethod]
        public void TestPermissions()
        {
            List<string> journal = Lancer(Service(true, PortRepFerme), "Réparation des permissions de la base");
            // The six relations are t_client, t_vente, v_client and mv_vente owned by 'autre',
            // plus rep_token and rep_wanted_token owned by the admin user; f_un is the one
            // function.
            CollectionAssert.Contains(journal, "    6 tables, vues et vues matérialisées contrôlées, 6 correction(s) effectuée(s), 0 erreur(s) de correction !");
            CollectionAssert.Contains(journal, "    1 fonctions contrôlées, 1 correction(s) effectuée(s), 0 erreur(s) de correction !");
            // Afterwards no table, view or materialized view in public is owned by anyone but the
            // read-write role.
            Assert.AreEqual(0L, Lire("SELECT count(*) FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v', 'm') AND pg_get_userbyid(c.relowner) <> 'polaris_rw'"));
            Assert.AreEqual("polaris_rw", Lire("SELECT pg_get_userbyid(proowner) FROM pg_proc WHERE proname = 'f_un'"));
            // The read-only role gets SELECT, including on the materialized view, but not INSERT.
            Assert.AreEqual(true, Lire("SELECT has_table_privilege('polaris_ro', 't_vente', 'SELECT') AND has_table_privilege('polaris_ro', 'mv_vente', 'SELECT')"));
            Assert.AreEqual(false, Lire("SELECT has_table_privilege('polaris_ro', 't_vente', 'INSERT')"));
        }

        [TestMethod]
        public void TestExtensions()
        {
            List<string> journal = Lancer(Service(true, PortRepFerme), "Mise en place de l'extention de code pour la gestion client");
            Assert.IsFalse(journal.Any(l => l.Contains("ERR")), string.Join("\n", journal));
            // All three extensions must exist after the run.
            Assert.AreEqual(3L, Lire("SELECT count(*) FROM pg_extension WHERE extname IN ('pg_trgm', 'fuzzystrmatch', 'unaccent')"));
        }

        [TestMethod]
        public void TestRegenerationDesJetons()
        {
            // Service secondaire : refus avant de lancer ; port de réplication ouvert : refus ; fermé : jetons vidés.
            List<string> journal = Lancer(Service(false, PortRepFerme), "Regénération des jetons");
            CollectionAssert.Contains(journal, "    ERR -> Cet utilitaire ne concerne que le service TLR. Vous semblez souhaiter l'utiliser sur un service secondaire ?!");
            // echecDuRun is set because this refusal comes from the Run and is followed by an
            // Erreur box.
            journal = Lancer(Service(true, PortRepOuvert), "Regénération des jetons", echecDuRun: true);
            CollectionAssert.Contains(journal, "    ERR -> Cet utilitaire nécessite que le service de réplication soit éteint pour fonctionner !");
            // The refused run leaves the single seeded token row in place.
            Assert.AreEqual(1L, Lire("SELECT count(*) FROM rep_token"));

            // The configuration's read-write URL logs in as this role, so the role is created if
            // absent and granted rights on both token tables before the successful run.
            BaseDeTest.Executer("DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'polaris_rw') THEN CREATE ROLE polaris_rw LOGIN PASSWORD 'rw-secret'; END IF; END $$");
            using (var cnx = new NpgsqlConnection(Chaine("techutils")))
            {
                cnx.Open();
                new NpgsqlCommand("GRANT ALL ON rep_token, rep_wanted_token TO polaris_rw", cnx).ExecuteNonQuery();
            }
            journal = Lancer(Service(true, PortRepFerme), "Regénération des jetons");
            CollectionAssert.Contains(journal, "Regénération terminée !");
            // Both tables are emptied: 0 rows in rep_token plus 0 in rep_wanted_token.
            Assert.AreEqual(0L, Lire("SELECT (SELECT count(*) FROM rep_token) + (SELECT count(*) FROM rep_wanted_token)"));
        }

        [TestMethod]
        public void TestChangementSuperviseur()
        {
            List<string> journal = Lancer(Service(true, PortRepFerme), "Changement du service superviseur...");
            CollectionAssert.Contains(journal, "    ERR -> Cet utilitaire ne concerne que les services secondaires. Vous semblez souhaiter l'utiliser sur un service TLR !");

            // A secondary service whose supervisor list points at the open port, so the tool has a
            // service to reach there.
            RepConfig secondaire = Service(false, PortRepFerme, "127.0.0.1:" + PortRepOuvert);
            journal = Lancer<InterfaceChangementSuperviseur>(secondaire, "Changement du service superviseur...", DialogResult.Yes, d =>
            {
                // With 'certificat' checked, the expected results are the thumbprint line in the
                // journal and the certificate stored in server-keys.xml.
                Fenetres.Controle<CheckBox>(d, "certificat").Checked = true;
                Fenetres.Controle<Button>(d, "ok").PerformClick();
            });
            // The expected certificate is decoded from the base64 text Attendu returns, and its
            // thumbprint must appear in the journal.
            var certificat = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(Attendu()));
            CollectionAssert.Contains(journal, "    Empreinte: " + certificat.Thumbprint, string.Join("\n", journal));
            CollectionAssert.Contains(journal, "Changement(s) terminé(s) !");
            RepClient.RepServerCerts certs;
            // server-keys.xml is read from the secondary configuration's licence folder, inside
            // the class zone.
            using (Stream f = File.OpenRead(Path.Combine(secondaire.LicencePath, "server-keys.xml")))
                certs = RepClient.RepServerCerts.LoadFromXML(f);
            CollectionAssert.Contains(certs.Certificats, Attendu());
        }

        /// <summary>Le certificat du stand-in du service superviseur.</summary>
        private static string Attendu()
        {
            // Walks up from the test binaries' directory until an ancestor holds
            // stubs/repdaemon-cert.b64; Trim removes surrounding whitespace before the text is
            // decoded as base64.
            string dossier = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dossier, "stubs", "repdaemon-cert.b64")))
                dossier = Path.GetDirectoryName(dossier);
            return File.ReadAllText(Path.Combine(dossier, "stubs", "repdaemon-cert.b64")).Trim();
        }

        [TestMethod]
        public void TestInstallationVersion()
        {
            // 300000 bytes from a fixed seed, so the content is identical on every run and can be
            // compared byte for byte after the copy.
            byte[] version = new byte[300000];
            new Random(7).NextBytes(version);
            // The file is named after the version the dialog will request and placed in the folder
            // named by the TELECHARGEMENT_DOSSIER environment variable.
            File.WriteAllBytes(Path.Combine(Environment.GetEnvironmentVariable("TELECHARGEMENT_DOSSIER"), "7.2.1"), version);

            List<string> journal = Lancer<ReleaseChooser>(Service(true, PortRepFerme), "Installation de versions Polaris", DialogResult.Yes, d =>
            {
                Fenetres.Controle<TextBox>(d, "version").Text = "7.2.1";
                Fenetres.Controle<Button>(d, "ok").PerformClick();
            });
            CollectionAssert.Contains(journal, "    Téléchargement accompli à 100%", string.Join("\n", journal));
            CollectionAssert.Contains(journal, "    Redémarrage du service");
            // The installed copy must land in the zone's updates folder under the same name,
            // identical to the source bytes.
            CollectionAssert.AreEqual(version, File.ReadAllBytes(Path.Combine(_Zone, "updates", "7.2.1")));
            // The service journal is fetched from the server URL given in the environment and must
            // list the stop call before the start call.
            string services = new WebClient().DownloadString(Environment.GetEnvironmentVariable("POLARIS_SERVEUR") + "/service/journal");
            StringAssert.Contains(services, "\"PolarisReplication/stop\", \"PolarisReplication/start\"");
        }

        [TestMethod]
        public void TestRestauration()
        {
            string sauvegarde = Path.Combine(_Zone, "sauvegarde.backup");
            File.WriteAllText(sauvegarde, "dump");
            // The same dialog handler serves both runs: it fills the file path and confirms.
            Action<InterfaceRestauration> choisir = d =>
            {
                Fenetres.Controle<TextBox>(d, "fichier").Text = sauvegarde;
                Fenetres.Controle<Button>(d, "ok").PerformClick();
            };
            // Port de réplication ouvert : refus d'abord.
            List<string> journal = Lancer(Service(true, PortRepOuvert), "Restauration de base de données", DialogResult.Yes, choisir, true);
            CollectionAssert.Contains(journal, "    ERR -> Cet utilitaire nécessite que le service de réplication soit éteint pour fonctionner !");

            // Sans licence acceptée, rien n'est programmé et le journal montre l'erreur.
            journal = Lancer(Service(true, PortRepFerme), "Restauration de base de données", DialogResult.Yes, choisir, true);
            Assert.IsTrue(journal.Any(l => l.StartsWith("    ERR -> ")), string.Join("\n", journal));
            // Any file in the zone matching bdd-restore-file-* would mean the run went past the
            // error.
            Assert.IsFalse(Directory.GetFiles(_Zone, "bdd-restore-file-*").Any());
        }

        [TestMethod]
        public void TestRechercheHba()
        {
            // Uses the first logical drive as the root under which the search is expected to find
            // the file.
            string racine = Path.Combine(Directory.GetLogicalDrives()[0], "Program Files");
            string dossier = Path.Combine(racine, "PostgreSQL", "15", "data");
            string fichier = Path.Combine(dossier, "pg_hba.conf");
            // Le plus haut des dossiers que le test crée : seul lui est supprimé à la fin, avec ce qu'il contient.
            string cree = null;
            // Walks up from the data folder, stopping at the drive root, and keeps the highest
            // missing folder. If only "Program Files" exists, cree ends as its PostgreSQL
            // subfolder; if every folder exists, cree stays null.
            for (string d = dossier; d != Path.GetDirectoryName(racine) && !Directory.Exists(d); d = Path.GetDirectoryName(d))
                cree = d;
            // Records whether the file is new, so an existing pg_hba.conf is neither overwritten
            // nor deleted.
            bool fichierCree = !File.Exists(fichier);
            Directory.CreateDirectory(dossier);
            if (fichierCree)
                File.WriteAllText(fichier, "local all all trust\n");
            try
            {
                using (var fenetre = new MainForm(Service(true, PortRepFerme)))
                {
                    fenetre.Show();
                    // The utility runs directly rather than through the list; its Finished event
                    // sets the flag that Attendre polls, with a limit of 60000.
                    var recherche = new LookForHbaFile();
                    bool fini = false;
                    recherche.Finished += (s, e) => fini = true;
                    recherche.InitAndRun(fenetre, null);
                    Assert.IsTrue(Fenetres.Attendre(() => fini, 60000));
                    // The search must return exactly the file created or found at this path.
                    Assert.AreEqual(fichier, recherche.PgHbaFound);
                    CollectionAssert.Contains(fenetre.Journal, string.Format("1 fichier trouvé dans «{0}»", recherche.PgHbaFound));
                }
            }
            finally
            {
                // Deleting the highest created folder removes everything the test added beneath
                // it; when every folder already existed, only a file the test created is removed.
                if (cree != null)
                    Directory.Delete(cree, true);
                else if (fichierCree)
                    File.Delete(fichier);
            }
        }
    }
}
