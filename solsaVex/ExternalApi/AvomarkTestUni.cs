using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace solsaVex.ExternalApi
{
    /// <summary>
    /// Manual tests against the live loyalty service. Each test that needs credentials or a test
    /// record ends as inconclusive rather than failing when they are not configured.
    /// </summary>
    [TestClass]
    public class AvomarkTestUni
    {
        // -+-----+- POINT D'ENTREE DES TESTS -+-----+-
        // Renseigner ici les valeurs transmises par Avomark, sans toucher aux tests.
        //
        // Trois modes de connexion :
        //   1) AMORÇAGE : seul le numero de terminal est renseigne (cas d'une nouvelle
        //      installation) ; l'API recupere automatiquement le refresh_token.
        //   2) REFRESH TOKEN (mode habituel) : jeton lu dans le fichier RefreshTokenFile.
        //   3) MOT DE PASSE API : mode alternatif ; les tests concernes ci-dessous
        //      restent "non concluants" tant qu'il est vide.
        //
        // En pratique, executer TestBootstrapTerminal UNE SEULE FOIS puis conserver le
        // refresh token obtenu.

        private static readonly string Host = System.Environment.GetEnvironmentVariable("AVOMARK_HOST") ?? "https://api360.avomark.fr";

        private const string Username = "loy_exemple";
        private const string Password = "";             // mot de passe API
        private const string Terminal = "9484";

        // Jeton de renouvellement permanent.
        private const string RefreshToken = "";          // avkr_XXXXXXXXXXXX

        // Fichier dans lequel le jeton est lu et enregistre.
        private const string RefreshTokenFile = @"c:\etc\Polaris\avomark\avomark_refresh_token.txt";

        // Garde-fou de l'amorçage : passer a true UNIQUEMENT pour executer le test
        // TestBootstrapTerminal (a faire une seule fois par installation).
        private const bool AutoriserAmorcageTerminal = false;

        // Identifiants des enregistrements de test, obtenus par GetCards / SearchCustomers.
        private const string CarteTest = "";
        private const string CodeClientTest = "";

        /// <summary>Alimente AvomarkApi.RefreshTokenFilePath.</summary>
        [TestInitialize]
        public void Init()
        {
            // This must run before any test, because the token helpers read and write through this
            // static path. A test that ran without it would use whatever path an earlier test left
            // behind.
            AvomarkApi.RefreshTokenFilePath = RefreshTokenFile;
        }

        /// <summary>Refresh token : fichier, sinon vide.</summary>
        private static string LireRefreshToken()
        {
            // A missing or unreadable file comes back as an empty string rather than null, so
            // callers can test Length without a null check.
            string fichier = AvomarkApi.LoadRefreshTokenFromFile();
            return !string.IsNullOrEmpty(fichier) ? fichier : "";
        }

        /// <summary>
        /// The refresh token rotates, so losing the new value can leave the installation unable to
        /// authenticate. On a write failure the token is printed so an operator can keep it by
        /// hand.
        /// </summary>
        private static void EcrireRefreshToken(string token)
        {
            // A null or empty token is ignored so that a valid token already in the file is never
            // overwritten with nothing.
            if (string.IsNullOrEmpty(token)) { return; }
            try
            {
                AvomarkApi.SaveRefreshTokenToFile(token);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("ATTENTION : refresh token NON enregistré (" + ex.Message + ").");
                System.Console.WriteLine("Conservez-le manuellement : " + token);
            }
        }

        /// <summary>Authentification possible sans amorçage.</summary>
        private static bool AuthPossible
        {
            // This is true when either means of authentication is present: a stored refresh token,
            // or an API password. Tests check it before CreerApiAuthentifiee so they report
            // inconclusive instead of failing on missing configuration.
            get { return LireRefreshToken().Length > 0 || Password.Length > 0; }
        }

        /// <summary>Crée une instance authentifiée avec les identifiants ci-dessus.</summary>
        private static AvomarkApi CreerApiAuthentifiee()
        {
            // The token from the file is loaded before Authenticate so that the refresh-token mode
            // can be used when both modes are available.
            var api = new AvomarkApi(Host, Username, Password, Terminal) { RefreshToken = LireRefreshToken() };
            AvomarkApi.TokenResult token = api.Authenticate();
            Assert.IsNotNull(token, "L'authentification n'a pas retourné de résultat.");
            Assert.IsFalse(string.IsNullOrEmpty(token.AccessToken), "Aucun access_token retourné.");
            // The token is saved right after authenticating, because a rotated refresh token may
            // have made the one in the file invalid.
            EcrireRefreshToken(api.RefreshToken);
            return api;
        }

        // -+-----+- TEST -+-----+-
        [TestMethod]
        public void TestPing()
        {
            // No authentication happens before Ping, so this test only needs the host to be
            // reachable.
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            Assert.IsNotNull(api.Ping());
        }

        /// <summary>
        /// Amorçage automatique (cas d'une nouvelle installation, terminal inactif).
        /// Seul le numero de terminal est obligatoire. Ne pas relancer ce test :
        /// conserver la valeur du refresh token obtenue.
        /// </summary>
        [TestMethod]
        public void TestBootstrapTerminal()
        {
            // This always ends the test here, so nothing below it runs until this line is removed.
            Assert.Inconclusive("Amorçage désactivé. Cet appel ne fonctionne qu'une seule fois : "
                              + "passer AutoriserAmorcageTerminal à true uniquement quand vous êtes prêt.");
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            // The terminal number is passed both to the constructor and as an argument.
            AvomarkApi.TerminalInfo info = api.GetTerminalAutoConfiguration(Terminal);
            Assert.IsNotNull(info, "Aucune configuration retournée pour le terminal " + Terminal + ".");

            // Immediatement sauvegarde : cette valeur n'est recuperable par aucun autre appel si ce test est relance.
            EcrireRefreshToken(info.RefreshToken);

            System.Console.WriteLine("=== Amorçage terminal " + Terminal + " ===");
            System.Console.WriteLine("id             : " + info.Id);
            System.Console.WriteLine("shopId         : " + info.ShopId);
            System.Console.WriteLine("login          : " + info.Login);
            // The login, password and refresh token are printed in clear text so they can be
            // copied by hand. This output must not be kept in shared logs.
            System.Console.WriteLine("password       : " + info.Password);
            System.Console.WriteLine("refresh_token  : " + info.RefreshToken);
            System.Console.WriteLine("=== À RECOPIER MAINTENANT : le rejeu de cet appel n'est pas garanti ===");

            // Aucun refresh token ni mot de passe = terminal non active cote support :
            // il faut le signaler avec l'identifiant de terminal obtenu plus haut.
            Assert.IsTrue(!string.IsNullOrEmpty(info.RefreshToken) || !string.IsNullOrEmpty(info.Password),
                "Ni refresh token ni mot de passe retournés : le terminal n'est probablement pas "
                + "activé côté support Avomark.");
        }

        /// <summary>
        /// Le refresh token rotatif : chaque appel retourne un nouveau refresh token,
        /// le precedent est invalide. Le nouveau est ecrit dans le fichier.
        /// </summary>
        [TestMethod]
        public void TestGetTokenByRefresh()
        {
            // This mode uses only the token from the file, not the RefreshToken constant.
            string refreshToken = LireRefreshToken();
            if (refreshToken.Length == 0)
            {
                Assert.Inconclusive("Aucun refresh token. Déposez le jeton avkr_... dans le fichier : "
                                    + RefreshTokenFile);
            }

            var api = new AvomarkApi(Host, Username, Password, Terminal);
            AvomarkApi.TokenResult token = api.GetTokenByRefresh(refreshToken);
            Assert.IsNotNull(token);
            Assert.IsFalse(string.IsNullOrEmpty(token.AccessToken), "Aucun access_token retourné.");
            // The API instance keeps the access token it received, and later calls on the same
            // instance rely on it.
            Assert.AreEqual(token.AccessToken, api.AccessToken);

            // This must run before any other refresh, because the token that was just used is no
            // longer valid once a new one has been issued.
            EcrireRefreshToken(api.RefreshToken);

            System.Console.WriteLine("access_token obtenu, expire dans " + token.ExpiresIn + " s");
            // This prints true when the server rotated the token on this call.
            System.Console.WriteLine("refresh token renouvelé : " + (token.RefreshToken != refreshToken));
            System.Console.WriteLine("jeton conservé dans : " + RefreshTokenFile);
        }

        [TestMethod]
        public void TestGetToken()
        {
            // The password mode is tried only when a password is configured. Otherwise the test is
            // inconclusive and points to the refresh-token test.
            if (Password.Length == 0)
            {
                Assert.Inconclusive("Aucun mot de passe API : utiliser le mode refresh token "
                                    + "(TestGetTokenByRefresh).");
            }
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            AvomarkApi.TokenResult token = api.GetToken();
            Assert.IsNotNull(token);
            Assert.IsFalse(string.IsNullOrEmpty(token.AccessToken));
            Assert.AreEqual("Bearer", token.TokenType);
            Assert.AreEqual(token.AccessToken, api.AccessToken);
        }

        [TestMethod]
        public void TestGetShops()
        {
            if (!AuthPossible) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            AvomarkApi.Shop[] shops = api.GetShops();
            Assert.IsNotNull(shops);
        }

        [TestMethod]
        public void TestGetCards()
        {
            if (!AuthPossible) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            AvomarkApi.Card[] cards = api.GetCards();
            Assert.IsNotNull(cards);
        }

        [TestMethod]
        public void TestGetCardByNumber()
        {
            // This needs a card number taken from an earlier GetCards or SearchCustomers run.
            // Without one the test cannot check anything.
            if (!AuthPossible || CarteTest.Length == 0) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) et CarteTest pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            AvomarkApi.Card card = api.GetCardByNumber(CarteTest);
            Assert.IsNotNull(card);
            Assert.AreEqual(CarteTest, card.Number);
        }

        [TestMethod]
        public void TestGetCustomerByCode()
        {
            if (!AuthPossible || CodeClientTest.Length == 0) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) et CodeClientTest pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            AvomarkApi.CustomerCode customer = api.GetCustomerByCode(CodeClientTest);
            Assert.IsNotNull(customer);
            Assert.IsNotNull(customer.Id);
        }

        [TestMethod]
        public void TestSearchCustomers()
        {
            if (!AuthPossible) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            // Recherche volontairement generique.
            AvomarkApi.Customer[] customers = api.SearchCustomers("A", null, null, null, "1");
            Assert.IsNotNull(customers);
        }

        [TestMethod]
        public void TestParcoursClient()
        {
            if (!AuthPossible) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();

            var client = new AvomarkApi.Customer()
            {
                Civility = "Mr", Lastname = "TEST", Firstname = "Polaris",
                Mobile = "+33698765432", Email = "polaris.test@example.com",
                SmsAuthorized = true, EmailAuthorized = true, NoFidelity = false, IsActive = true, Rgpd = 1,
                Address = new AvomarkApi.Address()
                {
                    Address1 = "3 Avenue Victor Hugo", ZipCode = "33000", City = "Bordeaux", Country = "France"
                }
            };

            // Each run creates a new real customer on the service. The "onlyVirtual" argument is
            // passed through as given.
            AvomarkApi.Customer created = api.CreateCustomer(client, "onlyVirtual");
            Assert.IsNotNull(created);
            Assert.IsNotNull(created.Id);
            // The customer record stays created even when the test ends as inconclusive here.
            if (created.Cards == null || created.Cards.Length == 0)
            {
                // Client cree mais sans carte : aucun lot ouvert a l'attribution automatique (jeu de test a provisionner).
                Assert.Inconclusive("Client créé sans carte : aucun lot ouvert à l'attribution automatique.");
            }

            string createdCard = created.Cards[0];
            Assert.IsFalse(string.IsNullOrEmpty(createdCard));
            AvomarkApi.Card card = api.GetCardByNumber(createdCard);
            Assert.IsNotNull(card);
            Assert.AreEqual(createdCard, card.Number);

            // The patch changes the customer created just above, using its numeric identifier.
            // Each operation is a (verb, path, value) triple.
            api.UpdateCustomer(created.Id.Value.ToString(), new System.Collections.Generic.List<AvomarkApi.PatchOperation>()
            {
                new AvomarkApi.PatchOperation("replace", "/city", "PARIS"),
                new AvomarkApi.PatchOperation("replace", "/lastname", "TEST2")
            });
        }

        [TestMethod]
        public void TestCreationVente()
        {
            if (!AuthPossible || CarteTest.Length == 0) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) et CarteTest pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            // Each run records a new sale on the test card. The receipt number and date are fixed
            // values.
            var sale = new AvomarkApi.Sale()
            {
                Receipt = "ABC-12345678", Comment = "Vente de test Polaris",
                Date = "2026-03-15T14:32:10.000Z",
                Purchases = new System.Collections.Generic.List<AvomarkApi.Purchase>()
                {
                    new AvomarkApi.Purchase()
                    {
                        // An operation is referenced by identifier only. The id value is passed as
                        // given.
                        Operation = new AvomarkApi.Operation() { Id = 1 },
                        Amount = 15, Quantity = 2,
                        Item = new AvomarkApi.Item() { Code = "SKU-123456", Label = "T-Shirt" },
                        ItemType = new AvomarkApi.ItemType() { Code = "TEXTILE", Label = "Vêtement" }
                    }
                }
            };

            AvomarkApi.Sale created = api.CreateSale(CarteTest, sale);
            Assert.IsNotNull(created);
            Assert.IsNotNull(created.Id);

            // The sale is read back through the same card number, to check that the identifier the
            // server returned can be looked up.
            AvomarkApi.Sale found = api.GetSale(CarteTest, created.Id.Value.ToString());
            Assert.IsNotNull(found);
            Assert.AreEqual(created.Id, found.Id);
        }

        [TestMethod]
        public void TestGetVouchers()
        {
            if (!AuthPossible || CarteTest.Length == 0) { Assert.Inconclusive("Renseigner RefreshToken (ou Password) et CarteTest pour exécuter ce test."); }
            AvomarkApi api = CreerApiAuthentifiee();
            AvomarkApi.Voucher[] vouchers = api.GetVouchers(CarteTest, null);
            Assert.IsNotNull(vouchers);
        }

        /// <summary>
        /// Garde-fou : sur un site deja actif (jeton present), BootstrapIfNeeded ne
        /// doit pas declencher d'amorçage et le jeton existant doit etre charge.
        /// </summary>
        [TestMethod]
        public void TestPasDAmorcageSiJetonPresent()
        {
            // Without a stored token there is nothing to protect against, so the check below would
            // be meaningless.
            if (string.IsNullOrEmpty(AvomarkApi.LoadRefreshTokenFromFile()))
            {
                Assert.Inconclusive("Aucun jeton enregistré : rien à protéger pour ce test.");
            }
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            // BootstrapIfNeeded must return false whenever a token already exists. Bootstrapping
            // again could replace the stored token with a new one.
            Assert.IsFalse(api.BootstrapIfNeeded(),
                           "Un amorçage a été déclenché alors qu'un jeton existe déjà.");
            Assert.IsFalse(string.IsNullOrEmpty(api.RefreshToken), "Le jeton existant aurait dû être chargé.");
        }

        /// <summary>Sans refresh token et sans mot de passe : erreur explicite.</summary>
        [TestMethod]
        [ExpectedException(typeof(System.InvalidOperationException))]
        public void TestAuthenticateSansMoyen()
        {
            // The password and terminal are passed as empty strings, so no means of authentication
            // is available. The refresh token is never set on this instance.
            var api = new AvomarkApi(Host, Username, "", "");
            api.Authenticate();
        }

        [TestMethod]
        [ExpectedException(typeof(System.InvalidOperationException))]
        public void TestAppelSansToken()
        {
            var api = new AvomarkApi(Host, Username, Password, Terminal);
            // No Authenticate call is made first, so the API must throw before it sends any
            // request.
            api.GetCardByNumber("12345678911"); // Echec volontaire : aucun access_token obtenu avant cet appel.
        }
    }
}
