/*
 * Runs MSTest checks against SplioUIAPI, with every test building its own client from one
 * CronArgsSplioAPI that is created once for the whole test assembly. Most tests call GetToken
 * first. They then read an item by identifier and, if the read returns null, create it by passing
 * null as the identifier, or else change one field and write it back under the same identifier.
 * Every catch turns an exception into Assert.Fail carrying the exception text, so a test passes
 * when no call throws. The subscribe test also fails on a null result.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using lansaVex;
using System;
using System.Linq;
using TemplateObjet.API;

namespace TestsUnitaire
{
    [TestClass]
    public class TestAPIWeb
    {
        private static NetworkLayer.Utilitaires.CookieAwareWebClient cwc = new NetworkLayer.Utilitaires.CookieAwareWebClient();

        /// <summary>
        /// Shared by every test and null until the assembly initializer runs, so each SplioUIAPI
        /// built in a test receives this same instance.
        /// </summary>
        public static CronArgsSplioAPI _CronArgsSplio = null;


        /// <summary>
        /// AssemblyInitialize runs once before any test in the assembly, so all tests reuse one
        /// configuration object instead of rebuilding it per test.
        /// </summary>
        [AssemblyInitialize()]
        public static void Classinit(TestContext context)
        {
            _CronArgsSplio = new CronArgsSplioAPI();
        }

        /// <summary>
        /// Empty cleanup: nothing is released after the tests finish.
        /// </summary>
        [AssemblyCleanup()]
        public static void EndTest()
        {
        }

        [TestMethod]
        public void Connection()
        {
            try
            {
                var api = new SplioUIAPI(_CronArgsSplio);
                api.GetToken();
            }
            catch (Exception ex)
            {
                // ex.ToString() puts the exception type, message and stack trace into the failure
                // message; ex itself goes in as a message format argument.
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestMagasin()
        {
            try
            {
                SplioUIAPI api = new SplioUIAPI(_CronArgsSplio);
                api.GetToken();
                // A null result means no store with identifier "1" was found, so the first branch
                // creates one and the second updates the existing one.
                var store = api.GetStore("1");
                if (store == null)
                {
                    store = new SplioUIAPI.Store()
                    {
                        external_id = "1",
                        name = "test"
                    };
                    // The returned store replaces the local one, but nothing checks it; only an
                    // exception fails this test.
                    store = api.SetStore(store, null);
                }
                else
                {
                    store.name = "test3";
                    // Prérequis, l'objet existe déjà, on modifie un champs modifiable
                    store = api.SetStore(store, "1");
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }
        [TestMethod]
        public void TestPostSubscribe()
        {
            try
            {
                SplioUIAPI api = new SplioUIAPI(_CronArgsSplio);
                api.GetToken();
                // The fixed contact id and list id 1 must already exist remotely for the call to
                // have something to act on.
                var contact_id = "16385";

                SplioUIAPI.Subscribe subscribe = new SplioUIAPI.Subscribe();
                subscribe.list_ids = new int[] { 1 };
                // A null return fails the test explicitly even when no exception is thrown.
                if (api.PostSubscribe(contact_id, subscribe) == null)
                    Assert.Fail("erreur");
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }
        [TestMethod]
        public void TestContact()
        {
            try
            {
                SplioUIAPI api = new SplioUIAPI(_CronArgsSplio);
                api.GetToken();
                var contact = api.GetContact("2");
                if (contact == null)
                {
                    // The new contact carries one custom field built from three string arguments,
                    // with the third matching the looked-up identifier "2".
                    contact = new SplioUIAPI.Contact()
                    {
                        lastname = "test",
                        firstname = "ftest",
                        custom_fields = new SplioUIAPI.fields[]
                        {
                            new SplioUIAPI.fields("0", "ID_POLARIS", "2")
                        }
                    };
                    contact = api.SetContact(contact, null);
                }
                else
                {
                    contact.lastname = "test3";
                    // Prérequis, l'objet existe déjà, on modifie un champs modifiable
                    contact = api.SetContact(contact, "2");
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestProduit()
        {
            // prix feeds the product price, so a freshly created product is priced at 10.
            int prix = 10;
            try
            {
                SplioUIAPI api = new SplioUIAPI(_CronArgsSplio);
                api.GetToken();
                var product = api.GetProduct("1");
                if (product == null)
                {
                    product = new SplioUIAPI.Product()
                    {
                        external_id = "1",
                        name = "produit 1",
                        description = "tu",
                        sku = "17",
                        category = "111",
                        price = prix,
                    };
                    product = api.SetProduct(product, null);
                }
                else
                {
                    product.name = "test3";
                    // Prérequis, l'objet existe déjà, on modifie un champs modifiable
                    product = api.SetProduct(product, "1");
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestOrder()
        {
            int prix = 10;
            try
            {
                SplioUIAPI api = new SplioUIAPI(_CronArgsSplio);
                api.GetToken();
                var order = api.GetOrder("1");
                if (order == null)
                {
                    order = new SplioUIAPI.Order()
                    {
                        external_id = "1",

                        contact_id = "1",
                        store_external_id = "1",
                        ordered_at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        products = new SplioUIAPI.products[]
                        {
                            new SplioUIAPI.products()
                            {
                                // With quantity 1, total_line_amount equals unit_price (10), and
                                // total_price below is also 10. The shipping amount of 7.5 and the
                                // tax amount of 2.5 are sent as separate fields and are not
                                // included in total_price.
                                product_id = "1", quantity=1, unit_price=prix, total_line_amount=prix
                            }
                        },
                        total_price = prix,
                        discount_amount = 0,
                        shipping_amount = 7.5M,
                        tax_amount = 2.5M,
                        sales_person = "vendeur",
                        currency = "EUR"
                    };
                    order = api.SetOrder(order, null);
                }
                else
                {
                    order.sales_person = "test3";
                    // Prérequis, l'objet existe déjà, on modifie un champs modifiable
                    order = api.SetOrder(order, "1");
                }
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }
        [TestMethod]
        public void TestGetClient()
        {
            try
            {

                // No GetToken call is made before this client is used, unlike the tests above.
                SplioUIAPI splio = new SplioUIAPI(_CronArgsSplio);

                // If GetContact returns null, the next line throws a NullReferenceException, which
                // the catch reports as a failure.
                var contact = splio.GetContact("testeur2@societe.example");
                contact.lists = new SplioUIAPI.lists[] { new SplioUIAPI.lists("0") };
                contact.email = "testeur3@societe.example";

                // The old address is passed as the identifier while contact.email already holds
                // the new one.
                splio.SetContact(contact, "testeur2@societe.example");
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }

        }

        [TestMethod]
        public void TestPutClient()
        {
            try
            {

                SplioUIAPI splio = new SplioUIAPI(_CronArgsSplio);

                var contact = new SplioUIAPI.Contact();
                contact.email = "testeur2@societe.example";
                contact.firstname = "jean";
                contact.lastname = "dupont";
                contact.lists = new SplioUIAPI.lists[] { new SplioUIAPI.lists("1") };

                // A null identifier, as in the create branches above. The email set on the contact
                // matches the address that TestGetClient looks up.
                contact = splio.SetContact(contact, null);
            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }

        }
        [TestMethod]
        public void TestMail()
        {
            try
            {
                // The boolean returned by IsMail is discarded, so only an exception from it can
                // fail the test.
                FormatString.IsMail("utilisateur.test.66@mail.example");
                // The MailAddress constructor throws a FormatException for a string it cannot
                // parse, and the catch turns that into a failure.
                new System.Net.Mail.MailAddress("jd.test@domaineexemplefr");


            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }

        [TestMethod]
        public void TestGetAutre()
        {
            try
            {

                SplioUIAPI splio = new SplioUIAPI(_CronArgsSplio);

                // The returned lists are not inspected; the test checks only that the call
                // completes without throwing.
                var list = splio.GetLists();

            }
            catch (Exception ex)
            {
                Assert.Fail(ex.ToString(), ex);
            }
        }


    }
}
