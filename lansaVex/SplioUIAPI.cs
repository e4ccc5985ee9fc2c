/*
 * Calls the Splio REST API through HttpWebRequest with JSON bodies. Every request goes through
 * Envoyer, which joins the configured base URL and the path, gets a bearer token first when one is
 * needed and none is held yet, and returns the raw response text. Lire and Ecrire add the JSON
 * conversion for the typed Get and Set methods. The nested classes use the service's own field
 * names, so they serialize without any mapping.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lansaVex
{
    /// <summary>
    /// Client de l'API Splio (v3) : authentification par clé d'API, puis le jeton sur chaque appel.
    /// Un Get d'un objet absent donne null ; un Set sans clé crée l'objet, avec une clé le modifie.
    /// </summary>
    public class SplioUIAPI
    {
        /// <summary>
        /// Null properties are left out of request bodies, so a PATCH sends only the reference
        /// fields that were set; e.g. a Contact with only email set gives {"email":...}.
        /// </summary>
        private static readonly JsonSerializerSettings _Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly CronArgsSplioAPI _Args;
        private string _Token;

        public SplioUIAPI(CronArgsSplioAPI args)
        {
            _Args = args;
        }

        /// <summary>Authentification avec la clé d'API ; le jeton sert aux appels suivants.</summary>
        public string GetToken()
        {
            // Sent without a token (last argument false); otherwise Envoyer would call GetToken
            // again, which would call Envoyer in turn.
            string reponse = Envoyer("POST", "/authenticate", JsonConvert.SerializeObject(new { api_key = _Args.ApiKey }), false);
            // Replaces any token held before; later calls that need a token use this one.
            _Token = (string)JObject.Parse(reponse)["token"];
            return _Token;
        }

        /// <summary>
        /// The id is escaped, so a slash or space in it stays inside a single path segment.
        /// </summary>
        public Store GetStore(string id) { return Lire<Store>("/data/stores/" + Uri.EscapeDataString(id)); }

        public Store SetStore(Store store, string id) { return Ecrire("/data/stores", store, id); }

        public Contact GetContact(string cle) { return Lire<Contact>("/data/contacts/" + Uri.EscapeDataString(cle)); }

        public Contact SetContact(Contact contact, string cle) { return Ecrire("/data/contacts", contact, cle); }

        public Product GetProduct(string id) { return Lire<Product>("/data/products/" + Uri.EscapeDataString(id)); }

        public Product SetProduct(Product product, string id) { return Ecrire("/data/products", product, id); }

        public Order GetOrder(string id) { return Lire<Order>("/data/orders/" + Uri.EscapeDataString(id)); }

        public Order SetOrder(Order order, string id) { return Ecrire("/data/orders", order, id); }

        /// <summary>Abonne un contact à des listes ; la réponse du service.</summary>
        public object PostSubscribe(string contactId, Subscribe subscribe)
        {
            // Returns the parsed JSON as it came back (object, array or value) rather than a typed
            // class.
            return JToken.Parse(Envoyer("POST", "/data/contacts/" + Uri.EscapeDataString(contactId) + "/lists/subscribe",
                JsonConvert.SerializeObject(subscribe, _Json), true));
        }

        /// <summary>Listes de diffusion de l'univers.</summary>
        public object GetLists()
        {
            return JToken.Parse(Envoyer("GET", "/data/lists", null, true));
        }

        private T Lire<T>(string chemin) where T : class
        {
            try
            {
                // A 404 means the object doesn't exist and gives null; any other HTTP or network
                // error is passed to the caller.
                return JsonConvert.DeserializeObject<T>(Envoyer("GET", chemin, null, true));
            }
            catch (WebException we) when ((we.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        private T Ecrire<T>(string chemin, T objet, string cle)
        {
            string corps = JsonConvert.SerializeObject(objet, _Json);
            // A null key sends a POST to the collection, which creates the object; otherwise it
            // sends a PATCH to collection/key, e.g. SetStore(s, "M01") sends PATCH
            // /data/stores/M01.
            string reponse = cle == null
                ? Envoyer("POST", chemin, corps, true)
                : Envoyer("PATCH", chemin + "/" + Uri.EscapeDataString(cle), corps, true);
            // The response body is read back as the same type that was sent.
            return JsonConvert.DeserializeObject<T>(reponse);
        }

        private string Envoyer(string methode, string chemin, string corps, bool jeton)
        {
            // The token is fetched once, on the first call that needs one, and kept for the calls
            // after it.
            if (jeton && _Token == null)
                GetToken();
            // TrimEnd prevents a double slash when the configured URL ends with one, since every
            // path here starts with '/'.
            var req = (HttpWebRequest)WebRequest.Create(_Args.Url.TrimEnd('/') + chemin);
            req.Method = methode;
            req.Accept = "application/json";
            if (jeton)
                req.Headers[HttpRequestHeader.Authorization] = "Bearer " + _Token;
            if (corps != null)
            {
                // ContentLength counts UTF-8 bytes, not characters: e.g. "é" is one character but
                // two bytes.
                byte[] octets = Encoding.UTF8.GetBytes(corps);
                req.ContentType = "application/json";
                req.ContentLength = octets.Length;
                using (Stream flux = req.GetRequestStream())
                    flux.Write(octets, 0, octets.Length);
            }
            // GetResponse throws WebException for error statuses; Lire catches it when the status
            // is 404.
            using (var rep = (HttpWebResponse)req.GetResponse())
            using (var lecteur = new StreamReader(rep.GetResponseStream(), Encoding.UTF8))
                return lecteur.ReadToEnd();
        }

        // -+-----+- TYPES ECHANGES (noms JSON de Splio) -+-----+-

        public class Store
        {
            public string external_id { get; set; }
            public string name { get; set; }
        }

        public class Subscribe
        {
            public int[] list_ids { get; set; }
        }

        public class Contact
        {
            public string lastname { get; set; }
            public string firstname { get; set; }
            public string email { get; set; }
            public fields[] custom_fields { get; set; }
            public lists[] lists { get; set; }
        }

        public class fields
        {
            /// <summary>
            /// With no parameterless constructor, Json.NET builds these objects through this
            /// constructor, matching its parameters to the JSON property names.
            /// </summary>
            public fields(string id, string name, string value)
            {
                this.id = id;
                this.name = name;
                this.value = value;
            }

            public string id { get; set; }
            public string name { get; set; }
            public string value { get; set; }
        }

        public class lists
        {
            public lists(string id)
            {
                this.id = id;
            }

            public string id { get; set; }
        }

        public class Product
        {
            public string external_id { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string sku { get; set; }
            public string category { get; set; }
            public decimal price { get; set; }
        }

        public class Order
        {
            public string external_id { get; set; }
            public string contact_id { get; set; }
            public string store_external_id { get; set; }
            public string ordered_at { get; set; }
            public products[] products { get; set; }
            /// <summary>
            /// Decimal and int fields can't be null, so they are always sent, as 0 when unset, even
            /// in a PATCH.
            /// </summary>
            public decimal total_price { get; set; }
            public decimal discount_amount { get; set; }
            public decimal shipping_amount { get; set; }
            public decimal tax_amount { get; set; }
            public string sales_person { get; set; }
            public string currency { get; set; }
        }

        public class products
        {
            public string product_id { get; set; }
            public int quantity { get; set; }
            public decimal unit_price { get; set; }
            public decimal total_line_amount { get; set; }
        }
    }
}
