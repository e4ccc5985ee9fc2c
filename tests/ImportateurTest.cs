/*
 * Checks how IModeleNew stores a StructureModele as a tmpmodele row, first through InstTmpModele
 * sent via the context, then through UpdateTmpModele. It also checks how calculFormule fills a
 * text from a template. Vider empties tmpmodele and parametres before each test, so each query can
 * read its single row without a filter. Modele builds the same fixture on every call, so each test
 * changes its own copy.
 */
using mellaNia.Common;
using mellaNia.Importateur;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json.Linq;
using RepCommon;
using RepGestionBase;

namespace Tests
{
    /// <summary>
    /// Modèles temporaires de l'importateur, sur la base de test.
    /// </summary>
    [TestClass]
    public class ImportateurTest
    {
        [TestInitialize]
        public void Vider()
        {
            BaseDeTest.Executer("TRUNCATE tmpmodele, parametres");
        }

        private static StructureModele Modele()
        {
            // Size S keeps its own Pv of 25 but shares PCF 10 with the model. Size M shares Pv 20
            // and has a non-zero FTaille. These are the values the stored JSON turns into nulls
            // and into the isFTaille flag.
            return new StructureModele
            {
                Code_Modele = "AB12", PCF = 10, Pv = 20,
                Classification = new GroupRef { No = 3 }, Collection = new GroupRef { No = 0 },
                Marque = new GroupRef { No = 7, LibellePolaris = "bleu MARINE" }, Saison = new GroupRef { LibellePolaris = "ETE" },
                ProprieteModele = new[] { "Coton bio", "true", "0" }, ProprieteCritmod = new[] { "false" },
                Tailles = new[]
                {
                    new structureTaille { Taille = "S", PCF = 10, Pv = 25, FTaille = 0 },
                    new structureTaille { Taille = "M", PCF = 12, Pv = 20, FTaille = 1.5m }
                }
            };
        }

        [TestMethod]
        public void TestInsertionEtMiseAJour()
        {
            StructureModele modele = Modele();
            // Quantities 2 and 3 for store 1 on the two sizes add up to the QteCde of 5 checked in
            // the stored JSON.
            modele.Tailles[0]._CdeMagasins.Add("1", new CdeMagasin { CodeMagasin = "1", Qte = 2 });
            modele.Tailles[1]._CdeMagasins.Add("1", new CdeMagasin { CodeMagasin = "1", Qte = 3 });
            using (var ctx = new ContexteMetier())
            {
                // GroupRef 12 is written as no_fournisseur. The fixture's Collection with No 0 is
                // stored as NULL, while Classification 3 is kept.
                ctx.SendToReplicateur(IModeleNew.InstTmpModele(ctx, modele, new GroupRef { No = 12 }, "import du jour"),
                    Constantes.RepPriorities.MODERATE, Constantes.JobTypes.JOB_NEW, null, false);

                // The cast to long follows the column type. The asserts below compare against 12L
                // and 3L for the same reason.
                long no = (long)BaseDeTest.Lire("SELECT no_tmpmodele FROM tmpmodele");
                Assert.AreEqual(12L, BaseDeTest.Lire("SELECT no_fournisseur FROM tmpmodele"));
                Assert.IsNull(BaseDeTest.Lire("SELECT no_collection FROM tmpmodele"));
                Assert.AreEqual(3L, BaseDeTest.Lire("SELECT no_classification FROM tmpmodele"));
                Assert.AreEqual("import du jour", BaseDeTest.Lire("SELECT groupinsert FROM tmpmodele WHERE dateinsert IS NOT NULL"));
                JObject json = JObject.Parse((string)BaseDeTest.Lire("SELECT modele FROM tmpmodele"));
                // Les prix d'une taille égaux à ceux du modèle sont effacés ; les autres restent.
                Assert.AreEqual(JTokenType.Null, json["Tailles"][0]["PCF"].Type);
                Assert.AreEqual(25m, (decimal)json["Tailles"][0]["Pv"]);
                Assert.AreEqual(JTokenType.Null, json["Tailles"][1]["Pv"].Type);
                Assert.IsTrue((bool)json["isFTaille"]);
                Assert.AreEqual(5m, (decimal)json["QteCde"]);

                // Mise à jour : les booléens deviennent 1/0, un libellé étendu garde son texte ou, vide, prend sa formule ;
                // le fournisseur est celui de la marque.
                BaseDeTest.Executer(@"UPDATE tmpmodele SET quarantaine = 1;
INSERT INTO parametres VALUES ('ParamsModTypePropriete1', '1'), ('ParamsModTypePropriete2', '7'), ('ParamsModTypePropriete3', '1'),
 ('ParamsModFormulePropriete3', '<Marque:upper>'), ('ParamsCritTypePropriete1', '7');");
                // With the parameters inserted just above, the first property "true" becomes "1",
                // the emptied third property is filled from its formula, and the criterion "false"
                // becomes "0".
                var importateur = new IModeleNew();
                // dicMarque maps the fixture's brand 7 to supplier 99, which replaces the supplier
                // 12 passed to UpdateTmpModele.
                importateur.dicMarque.Add(7, new GroupRef { No = 99 });
                StructureModele maj = Modele();
                // Emptying the third property lets "<Marque:upper>" fill it, so the brand label
                // "bleu MARINE" becomes "BLEU MARINE".
                maj.ProprieteModele[2] = "";
                importateur.UpdateTmpModele(ctx, no, maj, new GroupRef { No = 12 }, "mise à jour");

                json = JObject.Parse((string)BaseDeTest.Lire("SELECT modele FROM tmpmodele"));
                CollectionAssert.AreEqual(new[] { "Coton bio", "1", "BLEU MARINE" }, json["ProprieteModele"].ToObject<string[]>());
                CollectionAssert.AreEqual(new[] { "0" }, json["ProprieteCritmod"].ToObject<string[]>());
                Assert.AreEqual(99L, BaseDeTest.Lire("SELECT no_fournisseur FROM tmpmodele"));
                // The update resets the quarantaine flag that the direct UPDATE above had set to
                // 1.
                Assert.AreEqual(0, BaseDeTest.Lire("SELECT quarantaine FROM tmpmodele"));
                Assert.AreEqual("mise à jour", BaseDeTest.Lire("SELECT groupinsert FROM tmpmodele"));

                // Sans fournisseur pour la marque, le fournisseur donné reste.
                importateur.dicMarque.Clear();
                importateur.UpdateTmpModele(ctx, no, Modele(), new GroupRef { No = 12 }, "autre marque");
                Assert.AreEqual(12L, BaseDeTest.Lire("SELECT no_fournisseur FROM tmpmodele"));
            }
        }

        [TestMethod]
        public void TestCalculFormule()
        {
            StructureModele modele = Modele();
            // Both values come from the fixture: the brand label "bleu MARINE" and Code_Modele
            // "AB12". An empty or null current value lets the formula apply.
            Assert.AreEqual("BLEU MARINE AB12", IModeleNew.calculFormule("", "<Marque:upper> <Code_Modele>", modele));
            Assert.AreEqual("Bleu Marine", IModeleNew.calculFormule(null, "<Marque:title>", modele));
            // The cases option lists value and result pairs separated by "§", so season "ETE"
            // gives "Summer". The text before the tag is copied as is.
            Assert.AreEqual("Été : Summer", IModeleNew.calculFormule("", "Été : <Saison:cases:ETE§Summer§HIV§Winter>", modele));
            // ProprieteModele1 yields "Coton bio", which is element 0 of the array, so the index
            // in a formula counts from one.
            Assert.AreEqual("coton bio", IModeleNew.calculFormule("", "<ProprieteModele1:lower>", modele));
            // Une valeur déjà renseignée est gardée.
            Assert.AreEqual("déjà là", IModeleNew.calculFormule("déjà là", "<Code_Modele>", modele));
        }
    }
}
