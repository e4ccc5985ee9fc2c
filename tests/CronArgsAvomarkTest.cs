/*
 * Checks that CronArgsAvomark survives an XML round trip, that a partial document leaves missing
 * fields at their defaults, and that unreadable or empty input gives null. It also checks how the
 * StatutsNeutralisables text is split into integers.
 */
using System.Linq;
using lansaVex;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
    /// <summary>
    /// Paramètres de la tâche Avomark tels que l'hôte cron les lit et les écrit.
    /// </summary>
    [TestClass]
    public class CronArgsAvomarkTest
    {
        [TestMethod]
        public void TestAllerRetourXml()
        {
            var args = new CronArgsAvomark { ExportVentes = false, DureeMaxMinutes = 30, TypeCarteAvomark = "onlyPhysical" };
            args.Magasins.Add("2");
            args.Magasins.Add("5");
            CronArgsAvomark relu = CronArgsAvomark.LoadFromXML(args.ToXml());
            Assert.IsFalse(relu.ExportVentes);
            Assert.AreEqual(30, relu.DureeMaxMinutes);
            Assert.AreEqual("onlyPhysical", relu.TypeCarteAvomark);
            CollectionAssert.AreEqual(new[] { "2", "5" }, relu.Magasins);

            // Un élément absent du fichier garde la valeur par défaut du champ.
            CronArgsAvomark partiel = CronArgsAvomark.LoadFromXML(
                "<?xml version=\"1.0\"?><CronArgsAvomark><ImportBons>false</ImportBons></CronArgsAvomark>");
            Assert.IsFalse(partiel.ImportBons);
            Assert.IsTrue(partiel.ExportClients);
            // 200 is the field's default batch size, kept because the partial XML sets only
            // ImportBons.
            Assert.AreEqual(200, partiel.TailleLotClients);

            Assert.IsNull(CronArgsAvomark.LoadFromXML("<pas du xml"));
            Assert.IsNull(CronArgsAvomark.LoadFromXML(""));
        }

        [TestMethod]
        public void TestStatutsNeutralisables()
        {
            var args = new CronArgsAvomark { StatutsNeutralisables = "30, 40;;x,40" };
            // The input mixes commas, a semicolon pair with an empty entry, blanks, a non-number
            // and a repeated 40. The result holds 30 and 40 once each, in no checked order.
            CollectionAssert.AreEquivalent(new[] { 30, 40 }, args.GetStatutsNeutralisables().ToArray());
        }
    }
}
