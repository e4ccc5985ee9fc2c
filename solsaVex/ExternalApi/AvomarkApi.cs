/*
 * Client for the loyalty REST service. It keeps the host, credentials and terminal, and holds the
 * current access and refresh tokens. CreateFromParams builds it from the user parameters, then
 * runs BootstrapIfNeeded, Authenticate and SaveRefreshToken in that order. Bootstrapping takes the
 * refresh token from the disk file or, failing that, from the terminal autoconfiguration; Jeton
 * stores the new access token and the rotated refresh token. Every call goes through Envoyer,
 * which returns the raw body. Lire adds JSON conversion and LireOuNull turns a 404 into null.
 * Calls that need a token fail before any request until Authenticate has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RepGestionBase;

namespace solsaVex.ExternalApi
{
    /// <summary>
    /// Client du service de fidélité Avomark (REST, JSON). Les erreurs HTTP remontent en
    /// WebException avec leur réponse.
    /// </summary>
    public class AvomarkApi
    {
        // -+-----+- PARAMETRES UTILISATEUR -+-----+-

        public const string PARAM_USE = "ParamsAvomarkUse";
        /// <summary>
        /// Keys of the user parameters that CreateFromParams reads to build the client: host,
        /// login, password and terminal.
        /// </summary>
        public const string PARAM_HOST = "ParamsAvomarkHost";
        public const string PARAM_LOGIN = "ParamsAvomarkLogin";
        public const string PARAM_PASSWORD = "ParamsAvomarkPassword";
        public const string PARAM_TERMINAL = "ParamsAvomarkTerminal";

        /// <summary>
        /// Null properties are left out of every JSON body sent by Lire and UpdateCustomer, so
        /// unset nullable fields of Customer, Sale or PatchOperation are not sent as explicit
        /// nulls.
        /// </summary>
        private static readonly JsonSerializerSettings _Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly string _Host;
        private readonly string _Username;
        private readonly string _Password;
        private readonly string _Terminal;

        public AvomarkApi(string host, string username, string password, string terminal)
        {
            _Host = (host ?? "").TrimEnd('/');
            _Username = username;
            _Password = password;
            _Terminal = terminal;
        }

        /// <summary>Jeton de renouvellement ; remplacé à chaque renouvellement (rotation).</summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Set only by Jeton. Once it is set, Envoyer sends it as a Bearer header on every request,
        /// including token and ping requests.
        /// </summary>
        public string AccessToken { get; private set; }

        // -+-----+- JETON DE RENOUVELLEMENT SUR DISQUE -+-----+-

        /// <summary>Fichier du jeton de renouvellement.</summary>
        public static string RefreshTokenFilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Polaris", "avomark", "avomark_refresh_token.txt");

        /// <summary>Jeton du fichier ; vide si le fichier est absent ou illisible.</summary>
        public static string LoadRefreshTokenFromFile()
        {
            // Any read error gives an empty string, which BootstrapIfNeeded treats as no saved
            // token. Trim removes a trailing newline left by an editor.
            try
            {
                return File.Exists(RefreshTokenFilePath) ? File.ReadAllText(RefreshTokenFilePath).Trim() : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static void SaveRefreshTokenToFile(string token)
        {
            // Creates the missing folders of the path before writing; the write replaces the whole
            // file. Unlike loading, write errors are not caught and reach the caller.
            string dossier = Path.GetDirectoryName(RefreshTokenFilePath);
            if (!string.IsNullOrEmpty(dossier))
                Directory.CreateDirectory(dossier);
            File.WriteAllText(RefreshTokenFilePath, token);
        }

        /// <summary>Enregistre le jeton de renouvellement courant.</summary>
        public void SaveRefreshToken()
        {
            // An empty token is not written, so an existing saved token is never replaced by an
            // empty file.
            if (!string.IsNullOrEmpty(RefreshToken))
                SaveRefreshTokenToFile(RefreshToken);
        }

        // -+-----+- ACTIVATION ET CREATION DEPUIS LES PARAMETRES -+-----+-

        public static bool IsEnabled(ContexteMetier ctx)
        {
            // ctx must not be null; only the PARAM_USE flag is read, with no check of the other
            // parameters.
            return ctx.UserParams.GetBool(PARAM_USE);
        }

        /// <summary>
        /// Client authentifié, d'après les paramètres utilisateur : amorçage du terminal si aucun
        /// jeton n'est enregistré, authentification, puis enregistrement du jeton renouvelé.
        /// </summary>
        public static AvomarkApi CreateFromParams(ContexteMetier ctx)
        {
            // The order matters. Bootstrapping must come first so that Authenticate can use a
            // saved token. Authenticate throws if there is neither a token nor a password. Saving
            // last keeps the token rotated by the token response, not the one used to obtain it.
            var api = new AvomarkApi(ctx.UserParams.GetString(PARAM_HOST), ctx.UserParams.GetString(PARAM_LOGIN),
                ctx.UserParams.GetString(PARAM_PASSWORD), ctx.UserParams.GetString(PARAM_TERMINAL));
            api.BootstrapIfNeeded();
            api.Authenticate();
            api.SaveRefreshToken();
            return api;
        }

        /// <summary>
        /// Charge le jeton enregistré ; sans jeton et avec un terminal, amorce le terminal et
        /// enregistre le jeton obtenu. Vrai si un amorçage a eu lieu.
        /// </summary>
        public bool BootstrapIfNeeded()
        {
            // A saved token always wins; the terminal autoconfiguration is requested only when the
            // file is missing, empty or unreadable.
            string enregistre = LoadRefreshTokenFromFile();
            if (!string.IsNullOrEmpty(enregistre))
            {
                RefreshToken = enregistre;
                return false;
            }
            if (string.IsNullOrEmpty(_Terminal))
                return false;
            // Sent with jetonRequis false, so it works before any authentication.
            TerminalInfo info = GetTerminalAutoConfiguration(_Terminal);
            // A null answer (empty body) or one without a refresh token leaves RefreshToken
            // unchanged, so Authenticate falls back to the password.
            if (info == null || string.IsNullOrEmpty(info.RefreshToken))
                return false;
            RefreshToken = info.RefreshToken;
            // Saved at once, before Authenticate rotates it; CreateFromParams saves again
            // afterwards.
            SaveRefreshToken();
            return true;
        }

        // -+-----+- AUTHENTIFICATION -+-----+-

        /// <summary>Jeton de renouvellement d'abord, sinon mot de passe.</summary>
        public TokenResult Authenticate()
        {
            // The refresh token is tried even when a password is set. If the refresh request
            // fails, its WebException propagates and the password is not tried.
            if (!string.IsNullOrEmpty(RefreshToken))
                return GetTokenByRefresh(RefreshToken);
            if (!string.IsNullOrEmpty(_Password))
                return GetToken();
            throw new InvalidOperationException("Avomark : ni jeton de renouvellement ni mot de passe pour s'authentifier");
        }

        /// <summary>Authentification par mot de passe.</summary>
        public TokenResult GetToken()
        {
            // Form body with each value escaped, so an '&' or '=' in the password stays inside its
            // field; null values are sent as empty.
            return Jeton("grant_type=password&username=" + Uri.EscapeDataString(_Username ?? "")
                + "&password=" + Uri.EscapeDataString(_Password ?? "") + "&terminal=" + Uri.EscapeDataString(_Terminal ?? ""));
        }

        /// <summary>Authentification par jeton de renouvellement ; celui-ci est remplacé par le nouveau.</summary>
        public TokenResult GetTokenByRefresh(string refreshToken)
        {
            return Jeton("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(refreshToken ?? ""));
        }

        private TokenResult Jeton(string formulaire)
        {
            // Sent without requiring a token, since this is the request that obtains one.
            var res = JsonConvert.DeserializeObject<TokenResult>(Envoyer("POST", "/oauth/token", formulaire, "application/x-www-form-urlencoded", false));
            AccessToken = res.AccessToken;
            // The access token is always replaced, but the refresh token only when the response
            // carries one. So a password grant without refresh_token keeps the previous refresh
            // token.
            if (!string.IsNullOrEmpty(res.RefreshToken))
                RefreshToken = res.RefreshToken;
            return res;
        }

        /// <summary>Configuration d'un terminal neuf (une seule fois par terminal).</summary>
        public TerminalInfo GetTerminalAutoConfiguration(string terminal)
        {
            return JsonConvert.DeserializeObject<TerminalInfo>(Envoyer("GET", "/terminals/" + Uri.EscapeDataString(terminal) + "/autoconfiguration", null, null, false));
        }

        /// <summary>Réponse du service ; avec un jeton, le contrôle aussi.</summary>
        public string Ping()
        {
            // Needs no token; if an access token is already held, it is sent and so also checked.
            return Envoyer("GET", "/ping", null, null, false);
        }

        // -+-----+- APPELS -+-----+-

        public Shop[] GetShops() { return Lire<Shop[]>("GET", "/shops", null); }

        /// <summary>Opérations ouvertes sur le magasin du terminal.</summary>
        public Operation[] GetShopOperations() { return Lire<Operation[]>("GET", "/shop/operations", null); }

        public Card[] GetCards() { return Lire<Card[]>("GET", "/cards", null); }

        public Card GetCardByNumber(string number) { return Lire<Card>("GET", "/cards/" + Uri.EscapeDataString(number), null); }

        /// <summary>Client par son code ; null s'il est inconnu.</summary>
        public CustomerCode GetCustomerByCode(string code) { return LireOuNull<CustomerCode>("/customers/code/" + Uri.EscapeDataString(code)); }

        /// <summary>Client par son identifiant ; null s'il est inconnu.</summary>
        public Customer GetCustomerById(string id) { return LireOuNull<Customer>("/customers/" + Uri.EscapeDataString(id)); }

        /// <summary>
        /// The page defaults to "1" and null filters are left out, while empty strings are still
        /// sent. For example, lastname "Durand" with a null page gives
        /// "/customers?page=1&amp;lastname=Durand".
        /// </summary>
        public Customer[] SearchCustomers(string lastname, string firstname, string email, string mobile, string page)
        {
            var sb = new StringBuilder("/customers?page=" + Uri.EscapeDataString(page ?? "1"));
            if (lastname != null) sb.Append("&lastname=" + Uri.EscapeDataString(lastname));
            if (firstname != null) sb.Append("&firstname=" + Uri.EscapeDataString(firstname));
            if (email != null) sb.Append("&email=" + Uri.EscapeDataString(email));
            if (mobile != null) sb.Append("&mobile=" + Uri.EscapeDataString(mobile));
            return Lire<Customer[]>("GET", sb.ToString(), null);
        }

        /// <summary>Création d'un client ; cardType (onlyVirtual, onlyPhysical, physicalOrVirtual) lui attribue une carte, null aucune.</summary>
        public Customer CreateCustomer(Customer customer, string cardType)
        {
            // Without a cardType the query string is left out entirely.
            return Lire<Customer>("POST", "/customers" + (cardType == null ? "" : "?cardType=" + Uri.EscapeDataString(cardType)), customer);
        }

        /// <summary>Modification d'un client par opérations JSON Patch.</summary>
        public void UpdateCustomer(string id, List<PatchOperation> operations)
        {
            // The body is the serialized list, sent as JSON Patch; the response body is read and
            // ignored. A null Value is dropped by _Json, so a "remove" operation goes out without
            // a value field.
            Envoyer("PATCH", "/customers/" + Uri.EscapeDataString(id), JsonConvert.SerializeObject(operations, _Json), "application/json-patch+json", true);
        }

        /// <summary>Désactivation d'un client.</summary>
        public void DeleteCustomer(string id, bool removeOptins, string reason)
        {
            // removeOptins is written as the literals "true" or "false"; a null reason is sent as
            // an empty parameter.
            Envoyer("DELETE", "/customers/" + Uri.EscapeDataString(id) + "?removeOptins=" + (removeOptins ? "true" : "false")
                + "&reason=" + Uri.EscapeDataString(reason ?? ""), null, null, true);
        }

        /// <summary>Envoi de la carte virtuelle par SMS.</summary>
        public void SendVirtualCard(string card, string mobile)
        {
            // Lire<object> reads and discards any response body; the request body is a single
            // "mobile" field.
            Lire<object>("POST", "/cards/" + Uri.EscapeDataString(card) + "/send", new Dictionary<string, string> { { "mobile", mobile } });
        }

        /// <summary>Civilités acceptées, en JSON brut.</summary>
        public string GetCivilitesBrut() { return Envoyer("GET", "/civilities", null, null, true); }

        /// <summary>Bons d'une carte ; <paramref name="status"/> les filtre sur un statut.</summary>
        public Voucher[] GetVouchers(string card, string status)
        {
            return Lire<Voucher[]>("GET", "/cards/" + Uri.EscapeDataString(card) + "/vouchers"
                + (status == null ? "" : "?status=" + Uri.EscapeDataString(status)), null);
        }

        /// <summary>Vente sur une carte ; un ticket déjà connu répond 409.</summary>
        public Sale CreateSale(string card, Sale sale) { return Lire<Sale>("POST", "/cards/" + Uri.EscapeDataString(card) + "/sales", sale); }

        public Sale GetSale(string card, string id)
        {
            return Lire<Sale>("GET", "/cards/" + Uri.EscapeDataString(card) + "/sales/" + Uri.EscapeDataString(id), null);
        }

        /// <summary>
        /// The body is serialized only when one is given, and a token is always required. An empty
        /// or whitespace response gives default(T), which is null for the arrays and classes used
        /// here.
        /// </summary>
        private T Lire<T>(string methode, string chemin, object corps)
        {
            string json = Envoyer(methode, chemin, corps == null ? null : JsonConvert.SerializeObject(corps, _Json), "application/json", true);
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Only a 404 becomes null. Other HTTP errors, and failures without an HTTP response (where
        /// the cast gives null), are rethrown.
        /// </summary>
        private T LireOuNull<T>(string chemin) where T : class
        {
            try
            {
                return Lire<T>("GET", chemin, null);
            }
            catch (WebException we) when ((we.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Requête HTTP ; un appel qui demande un jeton échoue sans requête s'il n'y en a pas.
        /// </summary>
        private string Envoyer(string methode, string chemin, string corps, string typeCorps, bool jetonRequis)
        {
            // Checked before the request is built, so no network call is made without a token.
            if (jetonRequis && string.IsNullOrEmpty(AccessToken))
                throw new InvalidOperationException("Avomark : aucun jeton d'accès, appeler Authenticate avant " + chemin);

            var req = (HttpWebRequest)WebRequest.Create(_Host + chemin);
            req.Method = methode;
            req.Accept = "application/json";
            if (!string.IsNullOrEmpty(AccessToken))
                req.Headers[HttpRequestHeader.Authorization] = "Bearer " + AccessToken;
            if (corps != null)
            {
                // Content-Length is the UTF-8 byte count, not the string length: "é" counts 2
                // bytes.
                byte[] octets = Encoding.UTF8.GetBytes(corps);
                req.ContentType = typeCorps;
                req.ContentLength = octets.Length;
                using (Stream flux = req.GetRequestStream())
                    flux.Write(octets, 0, octets.Length);
            }
            else if (methode != "GET" && methode != "DELETE")
                req.ContentLength = 0;

            // GetResponse throws WebException for error statuses, with the response attached,
            // which LireOuNull inspects. The body is always decoded as UTF-8.
            using (var rep = (HttpWebResponse)req.GetResponse())
            using (var lecteur = new StreamReader(rep.GetResponseStream(), Encoding.UTF8))
                return lecteur.ReadToEnd();
        }

        // -+-----+- TYPES ECHANGES -+-----+-

        public class Customer
        {
            /// <summary>
            /// The fields are nullable so that, with _Json, a customer sent to CreateCustomer
            /// carries only the fields that were set.
            /// </summary>
            [JsonProperty("id")] public long? Id { get; set; }
            [JsonProperty("code")] public string Code { get; set; }
            [JsonProperty("civility")] public string Civility { get; set; }
            [JsonProperty("lastname")] public string Lastname { get; set; }
            [JsonProperty("firstname")] public string Firstname { get; set; }
            [JsonProperty("email")] public string Email { get; set; }
            [JsonProperty("mobile")] public string Mobile { get; set; }
            [JsonProperty("phone")] public string Phone { get; set; }
            /// <summary>
            /// The birthday is exchanged as three separate strings, with no date parsing here.
            /// </summary>
            [JsonProperty("dayBirthday")] public string DayBirthday { get; set; }
            [JsonProperty("monthBirthday")] public string MonthBirthday { get; set; }
            [JsonProperty("yearBirthday")] public string YearBirthday { get; set; }
            [JsonProperty("emailAuthorized")] public bool? EmailAuthorized { get; set; }
            [JsonProperty("smsAuthorized")] public bool? SmsAuthorized { get; set; }
            [JsonProperty("isActive")] public bool? IsActive { get; set; }
            [JsonProperty("noFidelity")] public bool? NoFidelity { get; set; }
            [JsonProperty("rgpd")] public int? Rgpd { get; set; }
            [JsonProperty("createdDate")] public string CreatedDate { get; set; }
            [JsonProperty("address")] public Address Address { get; set; }
            /// <summary>
            /// Card numbers of the customer, usable with GetVouchers, CreateSale or
            /// SendVirtualCard.
            /// </summary>
            [JsonProperty("cards")] public string[] Cards { get; set; }
        }

        public class Address
        {
            [JsonProperty("address1")] public string Address1 { get; set; }
            [JsonProperty("address2")] public string Address2 { get; set; }
            [JsonProperty("address3")] public string Address3 { get; set; }
            [JsonProperty("zipcode")] public string ZipCode { get; set; }
            [JsonProperty("city")] public string City { get; set; }
            [JsonProperty("country")] public string Country { get; set; }
            [JsonProperty("countryIso")] public string CountryIso { get; set; }
        }

        /// <summary>Opération JSON Patch (RFC 6902).</summary>
        public class PatchOperation
        {
            public PatchOperation() { }

            /// <summary>
            /// Value is a string; a null Value is left out when serialized through _Json.
            /// </summary>
            public PatchOperation(string op, string path, string value)
            {
                Op = op;
                Path = path;
                Value = value;
            }

            [JsonProperty("op")] public string Op { get; set; }
            [JsonProperty("path")] public string Path { get; set; }
            [JsonProperty("value")] public string Value { get; set; }
        }

        /// <summary>
        /// Read-only result of GetVouchers; no call here sends it back.
        /// </summary>
        public class Voucher
        {
            [JsonProperty("uuid")] public string Uuid { get; set; }
            [JsonProperty("number")] public string Number { get; set; }
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("amount")] public decimal? Amount { get; set; }
            [JsonProperty("percentage")] public decimal? Percentage { get; set; }
            [JsonProperty("tickoff")] public bool? Tickoff { get; set; }
            [JsonProperty("canBeTickoff")] public bool? CanBeTickoff { get; set; }
            [JsonProperty("status")] public int? Status { get; set; }
            [JsonProperty("startValidityDate")] public string StartValidityDate { get; set; }
            [JsonProperty("endValidityDate")] public string EndValidityDate { get; set; }
            [JsonProperty("description")] public string Description { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("text")] public string Text { get; set; }
            [JsonProperty("card")] public string Card { get; set; }
        }

        /// <summary>
        /// Jeton uses only access_token and refresh_token. ExpiresIn, which is 0 when missing, is
        /// returned to the caller but never used to renew the token.
        /// </summary>
        public class TokenResult
        {
            [JsonProperty("access_token")] public string AccessToken { get; set; }
            [JsonProperty("token_type")] public string TokenType { get; set; }
            [JsonProperty("expires_in")] public int ExpiresIn { get; set; }
            [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
        }

        /// <summary>
        /// BootstrapIfNeeded uses only RefreshToken; the login and password returned here are not
        /// stored.
        /// </summary>
        public class TerminalInfo
        {
            [JsonProperty("id")] public string Id { get; set; }
            [JsonProperty("shopId")] public string ShopId { get; set; }
            [JsonProperty("login")] public string Login { get; set; }
            [JsonProperty("password")] public string Password { get; set; }
            [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
        }

        public class Shop
        {
            [JsonProperty("id")] public string Id { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
        }

        public class Card
        {
            [JsonProperty("number")] public string Number { get; set; }
        }

        /// <summary>Fiche client lue par son code.</summary>
        public class CustomerCode
        {
            [JsonProperty("id")] public long? Id { get; set; }
            [JsonProperty("cards")] public string[] Cards { get; set; }
        }

        /// <summary>
        /// Sent to CreateSale and returned by it; a null Id or Warnings is left out of the request
        /// body.
        /// </summary>
        public class Sale
        {
            [JsonProperty("id")] public long? Id { get; set; }
            [JsonProperty("receipt")] public string Receipt { get; set; }
            [JsonProperty("comment")] public string Comment { get; set; }
            [JsonProperty("date")] public string Date { get; set; }
            [JsonProperty("purchases")] public List<Purchase> Purchases { get; set; }
            [JsonProperty("vouchersUsed")] public string[] VouchersUsed { get; set; }
            /// <summary>
            /// Filled from the service response; errorNumber values are passed on as received.
            /// </summary>
            [JsonProperty("warnings")] public List<SaleWarning> Warnings { get; set; }
        }

        public class SaleWarning
        {
            [JsonProperty("errorNumber")] public int? ErrorNumber { get; set; }
            [JsonProperty("value")] public string Value { get; set; }
        }

        /// <summary>
        /// One line of a sale; the nullable amounts are left out when not set.
        /// </summary>
        public class Purchase
        {
            [JsonProperty("operation")] public Operation Operation { get; set; }
            [JsonProperty("amount")] public decimal? Amount { get; set; }
            [JsonProperty("quantity")] public decimal? Quantity { get; set; }
            [JsonProperty("percentageDiscount")] public decimal? PercentageDiscount { get; set; }
            [JsonProperty("item")] public Item Item { get; set; }
            [JsonProperty("itemType")] public ItemType ItemType { get; set; }
        }

        /// <summary>
        /// Also returned on its own by GetShopOperations; the id is an int, unlike the long ids of
        /// customers and sales.
        /// </summary>
        public class Operation
        {
            [JsonProperty("id")] public int? Id { get; set; }
            [JsonProperty("label")] public string Label { get; set; }
        }

        public class Item
        {
            [JsonProperty("code")] public string Code { get; set; }
            [JsonProperty("label")] public string Label { get; set; }
        }

        public class ItemType
        {
            [JsonProperty("code")] public string Code { get; set; }
            [JsonProperty("label")] public string Label { get; set; }
        }
    }
}
