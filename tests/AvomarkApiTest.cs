/*
 * Exercises the AvomarkApi client against the service at AVOMARK_HOST. It covers token issue and
 * refresh-token rotation, bootstrap with a refresh token saved to a file, the customer create,
 * patch, read and delete cycle, and sale creation with duplicate rejection. Tests that need a
 * session build their own authenticated client through ApiAuthentifiee. The static
 * RefreshTokenFilePath is set only by the bootstrap test. The service's refusals arrive as
 * WebException, and CodeHttp reads the HTTP status out of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using solsaVex.ExternalApi;

namespace Tests
{
    /// <summary>
    /// Client Avomark contre le stand-in du service (AVOMARK_HOST).
    /// </summary>
    [TestClass]
    public class AvomarkApiTest
    {
        /// <summary>
        /// Read once when the class is first used, so every test talks to the same host.
        /// </summary>
        private static readonly string Host = Environment.GetEnvironmentVariable("AVOMARK_HOST");

        /// <summary>
        /// Authenticate runs before the client is returned, so callers get an instance that already
        /// holds an access token.
        /// </summary>
        private static AvomarkApi ApiAuthentifiee()
        {
            var api = new AvomarkApi(Host, "loy_exemple", "secret", "");
            api.Authenticate();
            return api;
        }

        /// <summary>
        /// Meant for refusals that carry an HTTP reply, such as the expected 401 and 409, where
        /// e.Response is an HttpWebResponse.
        /// </summary>
        private static int CodeHttp(WebException e)
        {
            return (int)((HttpWebResponse)e.Response).StatusCode;
        }

        [TestMethod]
        public void TestAuthentificationEtRotation()
        {
            var api = new AvomarkApi(Host, "loy_exemple", "secret", "");
            AvomarkApi.TokenResult jeton = api.Authenticate();
            Assert.AreEqual("Bearer", jeton.TokenType);
            Assert.AreEqual(jeton.AccessToken, api.AccessToken);
            // Kept so it can be replayed after another client has consumed it.
            string ancien = api.RefreshToken;

            // Le jeton de renouvellement sert une fois : le nouveau le remplace, l'ancien est refusé.
            var suivante = new AvomarkApi(Host, "loy_exemple", "", "") { RefreshToken = ancien };
            // Here the secret is empty and only RefreshToken is set; the next assertion shows that
            // this path stores a new refresh token in place of the old one.
            suivante.Authenticate();
            Assert.AreNotEqual(ancien, suivante.RefreshToken);
            // The expected value keeps the JSON quotes, so Ping hands back the response body
            // without decoding it.
            Assert.AreEqual("\"pong\"", suivante.Ping());
            // Replaying the consumed token on a fresh client must end in a 401.
            var refus = Assert.ThrowsException<WebException>(() => new AvomarkApi(Host, "loy_exemple", "", "").GetTokenByRefresh(ancien));
            Assert.AreEqual(401, CodeHttp(refus));

            // A wrong secret on the GetToken path is refused with 401 too, apart from the refresh
            // path.
            refus = Assert.ThrowsException<WebException>(() => new AvomarkApi(Host, "loy_exemple", "faux", "").GetToken());
            Assert.AreEqual(401, CodeHttp(refus));
        }

        [TestMethod]
        public void TestAmorcageTerminal()
        {
            // A unique path that does not exist yet, so no saved token is found and the first call
            // must bootstrap.
            AvomarkApi.RefreshTokenFilePath = Path.Combine(Path.GetTempPath(), "avomark-" + Guid.NewGuid().ToString("N"), "jeton.txt");
            var api = new AvomarkApi(Host, "loy_exemple", "", "9484");
            // Empty secret and 9484 as fourth argument; with no file, BootstrapIfNeeded bootstraps
            // and returns true.
            Assert.IsTrue(api.BootstrapIfNeeded());
            // The token obtained was written to the file and reads back identical.
            Assert.AreEqual(api.RefreshToken, AvomarkApi.LoadRefreshTokenFromFile());

            // Un jeton enregistré est chargé, sans second amorçage.
            var seconde = new AvomarkApi(Host, "loy_exemple", "", "9484");
            // This client finds the saved file, so it returns false and takes the same token from
            // it.
            Assert.IsFalse(seconde.BootstrapIfNeeded());
            Assert.AreEqual(api.RefreshToken, seconde.RefreshToken);
            seconde.Authenticate();
            Assert.IsNotNull(seconde.AccessToken);
        }

        [TestMethod]
        public void TestParcoursClient()
        {
            AvomarkApi api = ApiAuthentifiee();
            // T plus eight hex characters from a new Guid, so reruns against the same service do
            // not collide.
            string code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The second argument picks the card kind; with onlyVirtual the customer comes back
            // with exactly one card.
            AvomarkApi.Customer cree = api.CreateCustomer(new AvomarkApi.Customer
            {
                Code = code, Lastname = "Martin", Address = new AvomarkApi.Address { City = "Lyon", ZipCode = "69001" }
            }, "onlyVirtual");
            Assert.AreEqual(1, cree.Cards.Length);

            // Two patch operations sent together, one on a top-level field and one on a nested
            // path.
            api.UpdateCustomer(cree.Id.ToString(), new List<AvomarkApi.PatchOperation>
            {
                new AvomarkApi.PatchOperation("replace", "/lastname", "Durand"),
                new AvomarkApi.PatchOperation("replace", "/address/city", "Paris")
            });
            AvomarkApi.Customer relu = api.GetCustomerById(cree.Id.ToString());
            Assert.AreEqual("Durand", relu.Lastname);
            Assert.AreEqual("Paris", relu.Address.City);
            // The zip code was not patched and keeps its created value, so replacing /address/city
            // left the rest of address as it was.
            Assert.AreEqual("69001", relu.Address.ZipCode);
            Assert.AreEqual(cree.Id, api.GetCustomerByCode(code).Id);

            // An unknown code yields null rather than an exception.
            Assert.IsNull(api.GetCustomerByCode("inconnu-" + code));
            // After deletion, lookup by id also yields null.
            api.DeleteCustomer(cree.Id.ToString(), false, "test");
            Assert.IsNull(api.GetCustomerById(cree.Id.ToString()));
        }

        [TestMethod]
        public void TestVente()
        {
            AvomarkApi api = ApiAuthentifiee();
            // The card of a fresh customer keys the sale, and the receipt is built from it, so
            // each run's receipt is new.
            string carte = api.CreateCustomer(new AvomarkApi.Customer { Lastname = "Vente" }, "onlyVirtual").Cards[0];
            var vente = new AvomarkApi.Sale
            {
                Receipt = "R-" + carte, Date = "2026-03-15T14:32:10+00:00",
                Purchases = new List<AvomarkApi.Purchase> { new AvomarkApi.Purchase { Operation = new AvomarkApi.Operation { Id = 1 }, Amount = 15, Quantity = 1 } }
            };
            AvomarkApi.Sale creee = api.CreateSale(carte, vente);
            // Reading the sale back by card and id returns the same id.
            Assert.AreEqual(creee.Id, api.GetSale(carte, creee.Id.ToString()).Id);

            // Le même ticket renvoyé : 409.
            var doublon = Assert.ThrowsException<WebException>(() => api.CreateSale(carte, vente));
            Assert.AreEqual(409, CodeHttp(doublon));
        }
    }
}
