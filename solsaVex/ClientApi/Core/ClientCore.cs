/*
 * Wraps the service's Core REST routes in blocking HttpWebRequest calls that share one base URL,
 * one JSON serializer and one credential state. Init fixes the base URL and serializer, while
 * SetCredentials, SetSessionToken and SetPinnedCertificate fill _AuthInfo (the header sent with
 * each call plus the pinned thumbprint) and _AuthRequestInfo (a pending shared-key proof). Each
 * endpoint method builds its URL with GetCompleteURL, runs Authenticate first when a proof is
 * pending, configures the request, attaches the credential header, writes any body, and routes the
 * reply through HandleHttpResponse, HandleHttpResponseString, HandleHttpResponseStream or
 * HandleHttpErrors. CustomCertificateValidation, installed on these requests, accepts a server
 * certificate only through the pin or during the proof exchange, and a successful proof turns the
 * proven thumbprint into the pin. Error replies become ApiException, while failures that bring no
 * HTTP reply surface as the original WebException.
 */
#pragma warning disable 1591

namespace solsaVex.ClientApi.Core
{
	using System;
	using System.IO;
	using System.Globalization;
	using System.Text;
	using System.Net;
	using System.Collections.Generic;
	using System.Threading;
	using System.Security.Cryptography;
	using TemplateObjet.API;
	using Newtonsoft.Json;
	using Models = ApiPolaris.Core.Models;
	using Service = ApiPolaris.Core.Service;
	using Health = RepDaemon.WebService2.CoreAPI.Health;
	using MetierUt = ralrifen_Systeme.Utilitaire;
	using Session = RepDaemon.WebService2.WebServiceSession;
	using MetierBin = ralrifen_Systeme.Core.MetierAppAccess;
    using Repl = RepDaemon.Replication.Api.Models;
    using Rep = RepDaemon.RepDaemon;
    using Imp = RepDaemon.Impression;

    /// <summary>
    /// Only Authenticate takes _AuthMutex; the setters and the endpoint methods read and replace
    /// _AuthInfo and _AuthRequestInfo without it, and each endpoint copies _AuthInfo into a local
    /// once, so a single request never mixes two credentials.
    /// </summary>
    public class ClientCore : RepClient.Api.IApiClient, IDisposable
	{
		/// <summary>
		/// Set true by Init and back to false by Close, which Dispose calls.
		/// </summary>
		private bool _Inited = false;
		/// <summary>
		/// Root that relative endpoints are appended to, and the host and port the certificate
		/// validator compares against; it is null until Init, so an endpoint call before Init fails
		/// inside GetCompleteURL when it reads AbsolutePath.
		/// </summary>
		private Uri _BaseUrl;
		/// <summary>
		/// Created in Init and used for JSON query values, JSON request bodies, JSON replies and
		/// structured error bodies; it is null before Init.
		/// </summary>
		private JsonSerializer _Serializer;
		/// <summary>
		/// Binary semaphore with one slot, so only one thread at a time runs the shared-key
		/// handshake.
		/// </summary>
		private SemaphoreSlim _AuthMutex = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Sent as User-Agent on the proof request and on every endpoint request.
		/// </summary>
		private string _UserAgent = "Vega API-Rester v1";
		/// <summary>
		/// Applied to both Timeout and ReadWriteTimeout of each new request unless that call's
		/// apiArgs supplies its own; SetTimeout changes it for requests created afterwards.
		/// </summary>
		private int _DefaultTimeout = 10 * 60 * 1000; // 10m in ms = 600000ms
		/// <summary>
		/// Endpoint methods install CustomCertificateValidation only while this is true; it starts
		/// true and no member of this class assigns it again, while Authenticate installs the
		/// validator regardless of it.
		/// </summary>
		private bool _CustomCertValidation = true;

		/// <summary>
		/// Non-null means a shared-key handshake is pending and the next endpoint call runs
		/// Authenticate before sending; SetCredentials creates it, and SetSessionToken, a direct
		/// SetCredentials call or a successful Authenticate clear it.
		/// </summary>
		private AuthRequestInfo _AuthRequestInfo;
		/// <summary>
		/// Header sent with requests plus the thumbprint the validator accepts; the setters and
		/// Authenticate replace the object as a whole, and only SetPinnedCertificate edits the pin
		/// inside an existing one.
		/// </summary>
		private AuthInfo _AuthInfo;
		/// <summary>
		/// When non-null, Authenticate asks it for the proof URL in place of the default
		/// SharedKeyProof route with its guid argument.
		/// </summary>
		private AuthenticateURLGetter GetAuthenticateCallback;

		/// <summary>
		/// Header name for the "uid/secret" credential built by SetCredentials and by a successful
		/// Authenticate.
		/// </summary>
		private string _HttpHeaderApiKey = "X-API-Key";

		/// <summary>
		/// Relative endpoint names such as "App/Applications" are appended to the base URL and not
		/// to this value, so the base URL given to Init must already carry this path for them to
		/// reach these routes.
		/// </summary>
		public string GetRootPath() => "/api/Core";

		/// <summary>
		/// One header to attach to each request, holding the API key, the session token or the
		/// X-Comments binding placeholder, plus the pin used by the certificate validator.
		/// </summary>
		private class AuthInfo
		{
			public string Header;
			public string Value;
			/// <summary>
			/// Uppercase hex thumbprint that the validator accepts; null means no certificate is
			/// accepted through the pin.
			/// </summary>
			public string AuthorizedCertThumbprint;

			/// <summary>
			/// The pin defaults to null, so every caller that wants to keep an existing pin passes
			/// the previous one along explicitly.
			/// </summary>
			public AuthInfo(string header, string value, string authorizedCertThumbprint = null)
			{
				Header = header;
				Value = value;
				AuthorizedCertThumbprint = authorizedCertThumbprint;
			}
		}

		/// <summary>
		/// State of one shared-key handshake, from the SetCredentials call that creates it until
		/// Authenticate succeeds.
		/// </summary>
		private class AuthRequestInfo
		{
			/// <summary>
			/// Decoded Base64 key, used as the HMAC-SHA256 key when the server's proof is checked.
			/// </summary>
			public byte[] SharedKey;
			/// <summary>
			/// Terminal identifier, sent as the guid query argument of the proof request and later
			/// used as the first half of the key header.
			/// </summary>
			public string Guid;
			/// <summary>
			/// Not sent during the handshake; it becomes the second half of the key header once the
			/// proof succeeds.
			/// </summary>
			public string Secret;
			/// <summary>
			/// Uppercase thumbprint that the validator records during the proof request's TLS
			/// handshake; it stays null if no certificate reached the validator.
			/// </summary>
			public string CertificateThumbprint;
		}

		/// <summary>
		/// Leaves the client without base URL or serializer, so Init has to run before any endpoint
		/// method.
		/// </summary>
		public ClientCore()
		{
		}

		public ClientCore(Uri host)
			: this()
		{
			Init(host);
		}

		/// <summary>
		/// new Uri throws UriFormatException for a malformed or relative address, before Init is
		/// reached.
		/// </summary>
		public ClientCore(string host)
			: this(new Uri(host))
		{
		}

		/// <summary>
		/// Only delegates to Close, so credentials and pin are left as they were.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Clears the initialised flag and nothing else; the base URL and serializer keep their
		/// values.
		/// </summary>
		private void Close()
		{
			if (_Inited)
			{
				_Inited = false;
			}
		}

		/// <summary>
		/// Can be called again to retarget the client: Close runs first, then the base URL and a
		/// fresh serializer replace the old ones, while credentials and pin carry over unchanged.
		/// </summary>
		public void Init(Uri host)
		{
			Close();

			_BaseUrl = host;
			_Serializer = new JsonSerializer();
			// Dates go out as ISO 8601 text, both in JSON bodies and in query values that are
			// JSON-encoded.
			_Serializer.DateFormatHandling = DateFormatHandling.IsoDateFormat;
			// Properties holding their default value are still written, so a zero or false reaches
			// the server explicitly instead of being omitted.
			_Serializer.DefaultValueHandling = DefaultValueHandling.Include;

			_Inited = true;
		}

		/// <summary>
		/// Override default timeout
		/// </summary>
		/// <param name="ts">pass null to switch back to default</param>
		public void SetTimeout(TimeSpan? ts)
		{
			// Only requests created after this call pick up the new value; requests already
			// configured keep theirs.
			if (ts != null)
			{
				// Convert.ToInt32 rounds the milliseconds, so 90 seconds gives 90000, and it
				// throws OverflowException beyond int.MaxValue, about 24.8 days;
				// Timeout.InfiniteTimeSpan converts to -1, which HttpWebRequest treats as no
				// timeout.
				_DefaultTimeout = Convert.ToInt32(ts.Value.TotalMilliseconds);
			}
			else
			{
				_DefaultTimeout = 10 * 60 * 1000; // 10m in ms = 600000ms
			}
		}

		/// <summary>
		/// A session token replaces every other credential. It clears any pending shared-key proof
		/// and keeps the pinned thumbprint held by the previous AuthInfo.
		/// </summary>
		public void SetSessionToken(string token)
		{
			// Dropping the pending handshake means endpoint calls no longer run Authenticate
			// before sending.
			_AuthRequestInfo = null;
			// Every request then carries X-API-Token; a null token leaves Value null, and endpoint
			// methods send no header when the value is null.
			_AuthInfo = new AuthInfo("X-API-Token", token, _AuthInfo?.AuthorizedCertThumbprint);
		}

		/// <summary>
		/// Chooses between a direct key header and a deferred shared-key handshake; nothing goes
		/// over the network here, the handshake runs at the next endpoint call.
		/// </summary>
		public void SetCredentials(string uid, string secret, string sharedKey = null)
		{
			// Over plain http no server certificate is presented, so no thumbprint could be
			// proven; the shared key is dropped and the else branch sends uid and secret directly
			// in the key header.
			if (_BaseUrl != null && _BaseUrl.Scheme == "http")
				sharedKey = null;

			// With a shared key, the request info is stored and an earlier credential gives way to
			// the pin placeholder: the proof request accepts any certificate, so no key or token
			// may go with it. Authenticate then replaces the placeholder.
			if (sharedKey != null)
			{
				// With no earlier credential, _AuthInfo stays null and the proof request carries
				// no header at all.
				if (_AuthInfo != null)
					_AuthInfo = new AuthInfo("X-Comments", "binding", _AuthInfo.AuthorizedCertThumbprint);
				// Convert.FromBase64String throws FormatException for a key that is not valid
				// Base64.
				_AuthRequestInfo = new AuthRequestInfo()
				{
					Guid = uid,
					Secret = secret,
					SharedKey = Convert.FromBase64String(sharedKey)
				};
			}
			else
			{
				// A direct credential cancels any handshake that an earlier SetCredentials call
				// left pending.
				_AuthRequestInfo = null;
				// The key-header value is "uid/secret", for example uid "T42" with secret "s3"
				// sends "T42/s3". The pinned thumbprint held by the old AuthInfo is kept.
				_AuthInfo = new AuthInfo(_HttpHeaderApiKey, uid + "/" + secret, _AuthInfo?.AuthorizedCertThumbprint);
			}
		}

		/// <summary>
		/// This validator replaces the default chain check for every request that installs it. It
		/// approves a certificate only when the request targets the same host and port as the base
		/// URL, and only in one of two cases: on the proof route while a shared-key proof is
		/// pending, or when the certificate thumbprint equals the authorized one. Everything else
		/// is refused, including a certificate that chains to a well-known authority, so each
		/// client needs either a pin or a completed shared-key proof.
		/// </summary>
		private bool CustomCertificateValidation(object sender,
			System.Security.Cryptography.X509Certificates.X509Certificate certificate,
			System.Security.Cryptography.X509Certificates.X509Chain chain,
			System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// The callback needs the request to know which host, port and path the certificate
			// belongs to, so any sender that is not an HttpWebRequest is refused.
			HttpWebRequest request = sender as HttpWebRequest;
			// Uri.Port yields the scheme's default port when none is written, so an https base URL
			// without a port matches 443; a different host or port is refused even when the
			// certificate matches the pin.
			if (request != null && request.RequestUri.Host == _BaseUrl.Host && request.RequestUri.Port == _BaseUrl.Port)
			{
				// AuthProof est toujours en https mais les certificats ne sont pas connus à l'avance
				if (request.RequestUri.AbsolutePath == "/api/Core/App/SharedKeyProof" && _AuthRequestInfo != null)
				{
					// While a proof is pending, any certificate is accepted on the proof route
					// because the server identity is not yet known at that point. The thumbprint
					// is recorded here so that Authenticate can check it against the HMAC proof.
					// Uppercase is needed because the proof is computed over the uppercase form.
					if (_AuthRequestInfo != null)
						_AuthRequestInfo.CertificateThumbprint = certificate.GetCertHashString().ToUpper();
					// The route test compares AbsolutePath, which excludes the query string, so
					// the guid argument does not affect the match; the approval covers this TLS
					// handshake, and the recorded thumbprint is what Authenticate checks.
					return true;
				}

				// On accepte aussi le certificat autorisé (épinglé ou prouvé)
				if (_AuthInfo?.AuthorizedCertThumbprint == certificate.GetCertHashString().ToUpper())
					return true;
			}
			// Reached for another host or port, a foreign sender, or a certificate that neither
			// matches the pin nor arrives during a pending proof; the chain and sslPolicyErrors
			// arguments are never read, so a chain error alone neither grants nor blocks approval.
			return false;
		}

		/// <summary>
		/// Be sure to check that your cert is enabled for server authentication (OID 1.3.6.1.5.5.7.3.1)
		/// </summary>
		public void SetPinnedCertificate(string fingerprint)
		{
			// Uppercasing matches the form the validator compares, so "ab12…" becomes "AB12…";
			// separators such as colons or spaces are kept, so only the bare 40-character SHA-1
			// hex string that GetCertHashString returns can match. Passing null clears the pin.
			if (fingerprint != null)
				fingerprint = fingerprint.ToUpper();

			// Reading _AuthInfo once into a local means the null check and the update act on the
			// same object.
			var auth = _AuthInfo;
			// With no credential yet, a binding placeholder is created just to hold the pin, and
			// endpoint calls send X-Comments: binding until real credentials are set; otherwise
			// the pin is changed in place and the header is kept.
			if (auth == null)
				_AuthInfo = new AuthInfo("X-Comments", "binding", fingerprint);
			else
				auth.AuthorizedCertThumbprint = fingerprint;
		}

		/// <summary>
		/// Runs the shared-key handshake once: it fetches the server's proof over a connection
		/// whose certificate is accepted unchecked, verifies that proof as an HMAC of that
		/// certificate's thumbprint, and on success switches to the key header pinned to that
		/// thumbprint.
		/// </summary>
		private void Authenticate(CancellationToken ct = default(CancellationToken))
		{
			// The wait happens before the try, so a cancellation through ct throws
			// OperationCanceledException without releasing a slot that was never taken.
			_AuthMutex.Wait(ct);
			try
			{
				// Read inside the lock; a thread that queued behind a successful handshake finds
				// null here and returns without running it again.
				var info = _AuthRequestInfo;
				if (info == null)
					return;

				// The default route starts with "/", so GetCompleteURL resolves it against the
				// host root whatever the base path; guid T42 gives
				// /api/Core/App/SharedKeyProof?&guid=T42. A URL from GetAuthenticateCallback needs
				// that same path for the validator to accept the certificate without the pin.
				var request = WebRequest.CreateHttp(GetAuthenticateCallback != null ? GetAuthenticateCallback(info) : GetCompleteURL("/api/Core/App/SharedKeyProof", new QueryArg(){ Name = "guid", Value = info.Guid } ));

				// The handshake takes no apiArgs, so only _DefaultTimeout bounds it.
				request.Timeout = _DefaultTimeout;
				request.ReadWriteTimeout = _DefaultTimeout;
				request.UserAgent = _UserAgent;
				request.Accept = "application/json";
				// The connection is closed after this reply, so the next request opens a new TLS
				// connection that goes through the pin check instead of reusing this one, which
				// was accepted without it.
				request.KeepAlive = false;
				// Redirects are not followed; a 3xx reply ends in an exception rather than being
				// chased to another location.
				request.AllowAutoRedirect = false;
				// Installed unconditionally, unlike in the endpoint methods, because the validator
				// is what records the thumbprint during this request.
				request.ServerCertificateValidationCallback = CustomCertificateValidation;
				var auth = _AuthInfo;
				// During the shared-key handshake this header can only be the "binding" placeholder,
				// since SetCredentials leaves no other credential for the proof request. The key
				// header itself is only built after the proof succeeds.
				if (auth != null)
					request.Headers.Add(auth.Header, auth.Value);

				request.Method = "GET";

				string httpResponse;
				// A 4xx or 5xx status makes GetResponse throw WebException, which this method does
				// not catch, so it reaches the endpoint caller unchanged and _AuthRequestInfo
				// stays set for the next attempt.
				using (var response = request.GetResponse() as HttpWebResponse)
				{
					// Reads the body as raw text, throwing ApiException for any status other than
					// 200.
					httpResponse = HandleHttpResponseString(response);
				}

				// Covers an empty body and the JSON literal null; throwing leaves the handshake
				// pending, so the next endpoint call tries again.
				if (httpResponse == null || httpResponse == "" || httpResponse == "null")
					throw new Exception("L'identifiant n'a pas été reconnu par le service");

				// When true, the reply is the server's proof, and it must match before any
				// credential is stored.
				if (_AuthRequestInfo != null)
				{
					// Il s'agit de l'authentification SharedKey, le serveur devait renvoyer une preuve nous permettant d'obtenir les infos normales.
					if (info.CertificateThumbprint == null)
						throw new Exception("Impossible de lire le certificat distant !");

					// HMAC-SHA256 over the UTF-8 bytes of the uppercase hex thumbprint gives 32
					// bytes, whose Base64 form has 44 characters ending in a single "="; the body
					// is compared character for character, so it must be exactly that text with no
					// quotes or newline.
					using (var hash = new HMACSHA256(info.SharedKey))
					{
						// A mismatch means the certificate seen on this connection is not the one
						// the shared key vouches for; the exception stores no pin and keeps the
						// handshake pending.
						if (httpResponse != Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(info.CertificateThumbprint))))
							throw new Exception("Le certificat présenté par le service n'est pas homologué !");
					}

					// The proven thumbprint becomes the pin, so later requests to this server pass
					// through the pin branch of the validator, and the key header becomes the guid
					// and the secret joined by "/".
					_AuthInfo = new AuthInfo(_HttpHeaderApiKey, info.Guid + "/" + info.Secret, info.CertificateThumbprint);
				}

				// Fini
				_AuthRequestInfo = null;
			}
			finally
			{
				// Runs on every exit after a successful wait, including the early return and any
				// exception thrown by the handshake.
				_AuthMutex.Release();
			}
		}

		/// <summary>
		/// An endpoint without a leading slash is appended to the base URL text and keeps its path;
		/// one with a leading slash is resolved against the host root and drops the base path.
		/// </summary>
		private string GetCompleteURL(string endpoint, params QueryArg[] args)
		{
			var sb = new StringBuilder();

			// With a base path of /api/Core, "App/Binding" becomes /api/Core/App/Binding; a base
			// path that already ends in "/" gets no second slash.
			if (!endpoint.StartsWith("/"))
			{
				sb.Append(_BaseUrl);
				if (!_BaseUrl.AbsolutePath.EndsWith("/"))
					sb.Append("/");
				sb.Append(endpoint);
			}
			else
			{
				// new Uri(base, "/x") replaces the whole base path, so
				// "/api/Core/App/SharedKeyProof" lands on exactly that path whatever path the base
				// URL has.
				sb.Append(new Uri(_BaseUrl, endpoint).ToString());
			}

			// Nothing is appended when no arguments are passed, which is why endpoints without
			// query arguments end with a plain path.
			if (args != null && args.Length > 0)
			{
				// The "?" is added unless the endpoint already contains one, and each argument
				// then begins with "&", so pinCode 1234 gives App/Binding?&pinCode=1234.
				if (!endpoint.Contains("?"))
					sb.Append("?");
				foreach (QueryArg arg in args)
				{
					// Arguments with a null value are left out entirely; when every value is null,
					// the URL ends with a bare "?".
					if (arg.Value != null)
					{
						sb.Append("&");
						// Name and value are both percent-escaped, so a value "a b&c" becomes
						// "a%20b%26c" and cannot break into a second argument.
						sb.Append(Uri.EscapeDataString(arg.Name));
						sb.Append("=");
						sb.Append(Uri.EscapeDataString(arg.GetValueString(_Serializer)));
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// One name and value pair for GetCompleteURL; GetValueString decides how the value is
		/// written as text.
		/// </summary>
		protected class QueryArg
		{
			public string Name;
			public object Value;

			/// <summary>
			/// Tries the cases in a fixed order: null, string, DateTime, any non-primitive type
			/// through JSON, then primitives through invariant conversion.
			/// </summary>
			public string GetValueString(JsonSerializer serializer)
			{
				if (Value == null)
					return "";

				// Strings go out unchanged and not JSON-quoted, so "abc" stays abc before
				// escaping.
				if (Value is string)
					return Value as string;

				// A DateTime? holding a value boxes to DateTime and also lands here; the pattern
				// keeps milliseconds and appends an offset such as +02:00.
				if (Value is DateTime)
					return ((DateTime)Value).ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", DateTimeFormatInfo.InvariantInfo);

				// Non-primitive covers enums, decimal, lists and model objects, all written as
				// JSON text; a List<int> holding 1 and 2 becomes [1,2], which GetCompleteURL then
				// escapes to %5B1%2C2%5D.
				if (!Value.GetType().IsPrimitive)
				{
					var sb = new StringBuilder();
					serializer.Serialize(new StringWriter(sb), Value);
					return sb.ToString();
				}

				// Only primitive types reach this line: bool gives "True" or "False", and numbers
				// use invariant digits, so 1.5 never turns into "1,5" on a machine with another
				// culture.
				return Convert.ToString(Value, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Signature for GetAuthenticateCallback: it receives the pending handshate state and
		/// returns the full proof URL.
		/// </summary>
		private delegate string AuthenticateURLGetter(AuthRequestInfo info);

        #region Methods from SockRepls

        #region AppGetApplications

        /// <summary>
        /// Get the list of applications bound to the calling terminal
        ///
        /// Route: /api/Core/App/Applications
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Models.AppInfo> AppGetApplications(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // No query arguments, so the URL is the base path followed by App/Applications with no
            // "?".
            var url = GetCompleteURL("App/Applications");
            // A pending shared-key handshake must finish first, because the header copied further
            // down becomes the key header only after Authenticate succeeds; a failed handshake
            // throws here, before this request exists.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            // Keep-alive lets this connection be pooled and reused by later requests to the same
            // host and port.
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            // Starts from the default so that a timeout given in apiArgs can override both values
            // together below.
            request.ReadWriteTimeout = request.Timeout;
            // A zero ContinueTimeout means the request never waits for a 100 Continue reply.
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            // Redirects are not followed; a 3xx reply ends in ApiException or WebException rather
            // than being chased to another location.
            request.AllowAutoRedirect = false;
            // Installs the pin check on this request; without it the platform's default
            // certificate validation would apply instead.
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            // apiArgs overrides only the settings it carries: a Timeout applies to both timeouts,
            // and each buffering flag is copied only when present.
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            // Read once into a local after Authenticate, so this request uses the credential that
            // the handshake has just stored.
            var auth = _AuthInfo;
            // A null value, such as a session token set to null, sends no header at all, while the
            // X-Comments binding placeholder is sent like any other credential.
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                // A 4xx or 5xx status makes GetResponse throw WebException instead of returning,
                // and the catch below handles that case.
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            // Headers are captured before decoding, so XferInfo is filled even
                            // when HandleHttpResponse then throws for a non-200 status.
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // Deserializes the JSON array into the list after HandleHttpResponse has
                        // checked for status 200.
                        return HandleHttpResponse<List<Models.AppInfo>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // Turns an HTTP error reply into ApiException, which escapes from the catch; when
                // there is no reply, as on a timeout or a refused certificate, Response is null,
                // nothing is thrown there and the original WebException is rethrown.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region AppGetBinding

        /// <summary>
        /// Retrieve the GUID of the terminal corresponding to the given PIN Code and its certificate.
        ///
        /// Route: /api/Core/App/Binding
        /// </summary>
        ///
        /// <param name="pinCode">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public MetierBin.AppIdResponse AppGetBinding(string pinCode, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            var queryVars = new List<QueryArg>();
            // pinCode is the only query argument; a null pinCode is dropped, leaving App/Binding
            // followed by a bare "?".
            queryVars.Add(new QueryArg(){ Name = "pinCode", Value = pinCode });
            // A code written with a space, such as "12 34", is escaped to pinCode=12%2034.
            var url = GetCompleteURL("App/Binding", queryVars.ToArray());
            // Runs after the URL is built but before the request is created; only the credential
            // header read further down depends on it.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The binding reply is JSON read into AppIdResponse with the shared
                        // serializer.
                        return HandleHttpResponse<MetierBin.AppIdResponse>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // An error body that starts with "{" is parsed as RestApiError and its message is
                // appended; any other body is appended as raw text.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region AppPutBinding

        /// <summary>
        /// Associate the given terminal GUID with the certificate the caller presents (throws Forbidden if no client cert)
        ///
        /// Route: /api/Core/App/Binding
        /// </summary>
        ///
        /// <param name="guid">
        /// </param>
        /// <param name="sendto">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public MetierBin.AppBindResponse AppPutBinding(string guid, string sendto = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            var queryVars = new List<QueryArg>();
            // Only sendto travels in the query string; guid goes in the request body.
            queryVars.Add(new QueryArg(){ Name = "sendto", Value = sendto });
            // With sendto left null, the URL becomes App/Binding followed by a bare "?".
            var url = GetCompleteURL("App/Binding", queryVars.ToArray());
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // PUT carries a body, so Expect100Continue and SendRequestBody further down apply to
            // this call.
            request.Method = "PUT";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            // ServicePoint is shared by every request to the same host and port, so turning off
            // Expect: 100-continue here also holds for the later requests that reuse it.
            request.ServicePoint.Expect100Continue = false;
            // guid is a string, so it is sent as text/plain UTF-8 without JSON quotes, and a null
            // guid writes no bytes. Headers are added before this call because they cannot change
            // once the request stream is open. This runs outside the try, so a WebException while
            // opening the stream reaches the caller without HandleHttpErrors.
            SendRequestBody(request, guid);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply is decoded into AppBindResponse after the status check.
                        return HandleHttpResponse<MetierBin.AppBindResponse>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region AppGetCurrentEndpointInfo

        /// <summary>
        /// Get current endpoint information is PrinterType is Colis or PointDvente
        ///
        /// Route: /api/Core/App/CurrentEndpointInfo
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.CurrentEndpointInfo AppGetCurrentEndpointInfo(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments; the URL is the base path followed by App/CurrentEndpointInfo.
            var url = GetCompleteURL("App/CurrentEndpointInfo");
            // A pending handshake completes here first, so the header added below is already the
            // proven key header.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            // The connection may be pooled; this does not lead to a second certificate check on
            // the reused connection.
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                // The validator approves the certificate only by pin here, since this path is not
                // the proof route.
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            // Copied once; a concurrent SetCredentials call changes only later requests.
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON reply is read into CurrentEndpointInfo; a non-200 status throws
                        // ApiException before any decoding.
                        return HandleHttpResponse<Models.CurrentEndpointInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // HTTP error replies become ApiException here, and transport failures rethrow
                // their WebException below.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region AppGetNotifications

        /// <summary>
        /// Retrieve messages
        ///
        /// Route: /api/Core/App/Notifications
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Session.Notification> AppGetNotifications(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on App/Notifications.
            var url = GetCompleteURL("App/Notifications");
            // Authenticate runs only while a handshake is pending; once it has succeeded, this
            // test is false for every later call.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            // ReadWriteTimeout bounds each read of the reply body, while Timeout bounds
            // GetResponse itself.
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                // Only one header is ever added, so a client holds exactly one credential at a
                // time.
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            // Copies only the reply headers into the caller's XferInfo; the body
                            // is read afterwards by HandleHttpResponse.
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // A JSON array of notifications is turned into the list; an empty array
                        // gives an empty list.
                        return HandleHttpResponse<List<Session.Notification>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // Reached for 4xx and 5xx replies, which GetResponse reports by throwing.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region AppPostPushSubscription

        /// <summary>
        /// Save the subscription object
        ///
        /// Route: /api/Core/App/PushSubscription
        /// </summary>
        ///
        /// <param name="subscription">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void AppPostPushSubscription(WebPush.PushSubscription subscription, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The subscription travels in the body, so the URL has no query string.
            var url = GetCompleteURL("App/PushSubscription");
            // The handshake must precede the request because the request's credential header is
            // fixed once it has been added.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST with a JSON body built from the subscription object.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            // Turned off before the body is written, so the upload starts at once without waiting
            // for a 100 Continue reply.
            request.ServicePoint.Expect100Continue = false;
            // The subscription is not a primitive, so it is serialized as JSON in UTF-8 without a
            // byte order mark; a null subscription writes no body and only sets the JSON content
            // type.
            SendRequestBody(request, subscription);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // No result is read; HandleHttpErrors only checks that the status is 200 and
                    // otherwise turns the body into ApiException.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                // HTTP error replies become ApiException here, and failures with no reply rethrow
                // the WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region AppGetSharedKeyProof

        /// <summary>
        /// Proves that we own the shared key corresponding to the app guid given, if we do the request will succeed
        /// and the calling client cert will be associated with the app guid.
        ///
        /// Route: /api/Core/App/SharedKeyProof
        /// </summary>
        ///
        /// <param name="guid">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void AppGetSharedKeyProof(string guid, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // guid is the only query argument; T42 gives App/SharedKeyProof?&guid=T42.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "guid", Value = guid });
            var url = GetCompleteURL("App/SharedKeyProof", queryVars.ToArray());
            // Any pending handshake completes before this call, so _AuthRequestInfo is null while
            // this request runs and the validator accepts the certificate only through the pin,
            // not through the proof-route exception.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            // Redirects are not followed, so a 3xx reply from the proof route ends as an exception
            // here.
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                // The header sent is whatever credential is current, possibly the binding
                // placeholder or no header at all.
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // Only the status is checked; the proof text the server returns is not
                        // read or verified here, unlike in Authenticate.
                        HandleHttpErrors(httpResponse);
                    }
                }
            }
            catch (WebException wex)
            {
                // An error status becomes ApiException carrying the server's message; a transport
                // failure rethrows its WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region MaintenancePostPhotoRepair

        /// <summary>
        /// Enqueue a job to handle declared photos
        ///
        /// Route: /api/Core/Maintenance/PhotoRepair
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="size">
        /// </param>
        /// <param name="backupServiceUrl">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void MaintenancePostPhotoRepair(string body, RepCommon.PhotoSize size = RepCommon.PhotoSize.thumb, string backupServiceUrl = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // size is a value type, so it is always present and goes through the JSON serializer
            // because an enum is not primitive.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "size", Value = size });
            // backupServiceUrl is left out when null and escaped otherwise, so its ":" and "/"
            // become %3A and %2F.
            queryVars.Add(new QueryArg(){ Name = "backupServiceUrl", Value = backupServiceUrl });
            // With both arguments the URL reads
            // Maintenance/PhotoRepair?&size=…&backupServiceUrl=…, in the order they were added.
            var url = GetCompleteURL("Maintenance/PhotoRepair", queryVars.ToArray());
            // Completes any pending handshake before the request is built, so the photo job is
            // queued with the final credential.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST whose body is the plain string argument.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // body is a string, so it is sent verbatim as text/plain UTF-8; an empty string writes
            // zero bytes.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // The call returns normally only on status 200; any other status raises
                    // ApiException with the server's text.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region MaintenancePostQuery

        /// <summary>
        /// Execute a query on the database
        ///
        /// Route: /api/Core/Maintenance/Query
        /// </summary>
        ///
        /// <param name="jobOptions">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void MaintenancePostQuery(SendStreamCallback scriptStreamSender, Models.MaintenanceJobOptions jobOptions, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // jobOptions is a model object, so its JSON text goes in the query string, escaped; a
            // null jobOptions is left out.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "jobOptions", Value = jobOptions });
            // A jobOptions like {"A":1} appears as jobOptions=%7B%22A%22%3A1%7D.
            var url = GetCompleteURL("Maintenance/Query", queryVars.ToArray());
            // The handshake completes before the request so that the streamed upload goes out with
            // the final credential.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST whose body comes from the callback rather than from an object.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            // Switching off Expect: 100-continue lets the callback's bytes go out at once.
            request.ServicePoint.Expect100Continue = false;
            // The callback runs synchronously and writes the whole script before GetResponse is
            // called; a null callback sends no body and sets no content type. The upload is
            // chunked unless the callback sets ContentLength before it first opens RequestStream.
            SendRequestStream(request, scriptStreamSender);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // No result body is read; only a status other than 200 matters, and it raises
                    // ApiException.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                // Reached when the server rejects the script with an error status or when the
                // connection fails.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region MaintenanceGetQuery

        /// <summary>
        /// Execute a query on the database
        ///
        /// Route: /api/Core/Maintenance/Query
        /// </summary>
        ///
        /// <param name="sqlQuery">
        /// </param>
        /// <param name="page">
        /// </param>
        /// <param name="nbPerPage">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.MaintenanceQueryResults MaintenanceGetQuery(string sqlQuery, int page = 1, int nbPerPage = 100, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // All three arguments travel in the query string; sqlQuery is dropped only when null.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "sqlQuery", Value = sqlQuery });
            // page and nbPerPage are ints and always present, so the defaults produce
            // page=1&nbPerPage=100.
            queryVars.Add(new QueryArg(){ Name = "page", Value = page });
            queryVars.Add(new QueryArg(){ Name = "nbPerPage", Value = nbPerPage });
            // sqlQuery "SELECT 1" gives
            // Maintenance/Query?&sqlQuery=SELECT%201&page=1&nbPerPage=100.
            var url = GetCompleteURL("Maintenance/Query", queryVars.ToArray());
            // Completes any pending handshake so that the query runs under the key header rather
            // than the binding placeholder.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // GET on the same route that MaintenancePostQuery posts to; the method alone separates
            // the two calls.
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The paged result is decoded from JSON into MaintenanceQueryResults.
                        return HandleHttpResponse<Models.MaintenanceQueryResults>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // A rejected query comes back as an error status and is raised as ApiException
                // with the server's message.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region MaintenancePostReinitDb

        /// <summary>
        /// Reinitialize database from API context (hard reset, destructive)
        ///
        /// Route: /api/Core/Maintenance/ReinitDb
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void MaintenancePostReinitDb(string body, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // No query arguments; the body string is the only input sent.
            var url = GetCompleteURL("Maintenance/ReinitDb");
            // The handshake completes first, so this destructive call is never sent with a
            // half-built credential.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST with a text body.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            // Applies to the shared ServicePoint, not only to this request.
            request.ServicePoint.Expect100Continue = false;
            // Sent as text/plain UTF-8 verbatim; a null body writes nothing and only labels the
            // request as JSON.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // Returns normally only on status 200.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region PrintQueueGetAll

        /// <summary>
        /// Gets all tickets waiting to be printed
        ///
        /// Route: /api/Core/PrintQueue/All
        /// </summary>
        ///
        /// <param name="cle">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Imp.PrintTicketInfo> PrintQueueGetAll(string cle = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // cle is optional and dropped when null, which leaves PrintQueue/All followed by a
            // bare "?".
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "cle", Value = cle });
            // cle "A B" becomes cle=A%20B.
            var url = GetCompleteURL("PrintQueue/All", queryVars.ToArray());
            // Completes any pending handshake before the queue is read.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON array of queued tickets is decoded into the list.
                        return HandleHttpResponse<List<Imp.PrintTicketInfo>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // An error status becomes ApiException; a transport failure rethrows the
                // WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region PrintQueuePostRelease

        /// <summary>
        /// Removes ticket noTicket from the printing queue
        ///
        /// Route: /api/Core/PrintQueue/Release
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="noTicket">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public bool PrintQueuePostRelease(string body, long noTicket, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // noTicket is a long and therefore always present; 42 gives
            // PrintQueue/Release?&noTicket=42.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "noTicket", Value = noTicket });
            var url = GetCompleteURL("PrintQueue/Release", queryVars.ToArray());
            // The handshake completes first so that the release is sent with the proven
            // credential.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST whose body is the string argument and whose ticket number travels in the query.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            // Disabled before the body is written, as for every call here that sends a body.
            request.ServicePoint.Expect100Continue = false;
            // The string body goes out verbatim as text/plain UTF-8.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply must be the JSON literal true or false; any other JSON makes
                        // the deserializer throw.
                        return HandleHttpResponse<bool>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // Error replies become ApiException; anything without a reply rethrows the
                // WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region PrintQueuePostRenew

        /// <summary>
        /// Renews ticket noTicket in the printing queue with a new ttl
        ///
        /// Route: /api/Core/PrintQueue/Renew
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="noTicket">
        /// </param>
        /// <param name="ttlMs">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Imp.PrintTicketInfo PrintQueuePostRenew(string body, long noTicket, int ttlMs = 0, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // Both numbers are value types, so they are always sent, even at their defaults.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "noTicket", Value = noTicket });
            // The default ttlMs of 0 is still written, giving ttlMs=0 after noTicket.
            queryVars.Add(new QueryArg(){ Name = "ttlMs", Value = ttlMs });
            // noTicket 42 with ttlMs 5000 gives PrintQueue/Renew?&noTicket=42&ttlMs=5000.
            var url = GetCompleteURL("PrintQueue/Renew", queryVars.ToArray());
            // Any pending handshake completes before the renewal request is created.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The string body is sent verbatim; a null body writes no bytes.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The renewed ticket comes back as JSON and is decoded into
                        // PrintTicketInfo.
                        return HandleHttpResponse<Imp.PrintTicketInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region PrintQueuePostTicket

        /// <summary>
        /// Adds new ticket to printing queue with infos from demande
        ///
        /// Route: /api/Core/PrintQueue/Ticket
        /// </summary>
        ///
        /// <param name="demande">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Imp.PrintTicketInfo PrintQueuePostTicket(Models.PrintTicketDemande demande, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The demande object travels in the body, so the URL has no query string.
            var url = GetCompleteURL("PrintQueue/Ticket");
            // Runs the pending handshake first so that the header added below is final.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST with a JSON body.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // demande is serialized as JSON in UTF-8 without a byte order mark; dates inside it
            // use ISO format because of Init's settings.
            SendRequestBody(request, demande);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The created ticket is decoded from the JSON reply.
                        return HandleHttpResponse<Imp.PrintTicketInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // A refused ticket comes back as an error status and becomes ApiException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region PrintQueueGetTicket

        /// <summary>
        /// Gets ticket noTicket from the printing queue
        ///
        /// Route: /api/Core/PrintQueue/Ticket
        /// </summary>
        ///
        /// <param name="noTicket">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Imp.PrintTicketInfo PrintQueueGetTicket(long noTicket, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The ticket number is a long and always present in the query.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "noTicket", Value = noTicket });
            // noTicket 7 gives PrintQueue/Ticket?&noTicket=7 on the same route that
            // PrintQueuePostTicket posts to.
            var url = GetCompleteURL("PrintQueue/Ticket", queryVars.ToArray());
            // Completes a pending handshake so the read uses the key header.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The single ticket is decoded from JSON; a JSON null body gives a null
                        // result.
                        return HandleHttpResponse<Imp.PrintTicketInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostAppLogPropagate

        /// <summary>
        /// Propagate all the logs ( To check the logs, invoke AppLogRetrievePosition with Post the current position and put url and delta if was called before)
        ///
        /// Route: /api/Core/Service/AppLogPropagate
        /// </summary>
        ///
        /// <param name="bodyStreamSender">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public string ServicePostAppLogPropagate(SendStreamCallback bodyStreamSender, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // No query arguments; the log content is supplied by the callback.
            var url = GetCompleteURL("Service/AppLogPropagate");
            // The handshake completes before the upload starts, since the header cannot change
            // once the callback has opened the request stream.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST whose body is streamed.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The callback writes the logs synchronously before GetResponse; the body is chunked
            // unless it set ContentLength first, and a null callback sends nothing.
            SendRequestStream(request, bodyStreamSender);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // Returned as raw text without JSON decoding, so a JSON string reply keeps
                        // its surrounding quotes.
                        return HandleHttpResponseString(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // Error replies become ApiException; transport failures rethrow the WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetAppLogRetrievePosition

        /// <summary>
        /// Retrieve log position on the propagator queue
        ///
        /// Route: /api/Core/Service/AppLogRetrievePosition
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public string ServiceGetAppLogRetrievePosition(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/AppLogRetrievePosition.
            var url = GetCompleteURL("Service/AppLogRetrievePosition");
            // Runs a pending handshake before the request is created.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The position comes back as the raw body text; nothing here parses or
                        // unquotes it.
                        return HandleHttpResponseString(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // An error status becomes ApiException with the server's message.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetAppLogs

        /// <summary>
        /// Get application logs filtered with filter
        ///
        /// Route: /api/Core/Service/AppLogs
        /// </summary>
        ///
        /// <param name="page">
        /// </param>
        /// <param name="pageSize">
        /// </param>
        /// <param name="filter">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public ApiPolaris.CommonApi.Models.PagedLogsResults ServiceGetAppLogs(int page = 1, int pageSize = 1000, Models.LogFilter filter = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // page and pageSize are always sent; filter is JSON-encoded into the query and dropped
            // when null.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "page", Value = page });
            queryVars.Add(new QueryArg(){ Name = "pageSize", Value = pageSize });
            // A filter object turns into its escaped JSON text, so a large filter lengthens the
            // URL rather than the body.
            queryVars.Add(new QueryArg(){ Name = "filter", Value = filter });
            // With defaults and no filter this gives Service/AppLogs?&page=1&pageSize=1000.
            var url = GetCompleteURL("Service/AppLogs", queryVars.ToArray());
            // Completes any pending handshake before the logs are requested.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The page of logs is decoded into PagedLogsResults.
                        return HandleHttpResponse<ApiPolaris.CommonApi.Models.PagedLogsResults>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostBddBackup

        /// <summary>
        /// Request database backup immediatly (experimental)
        ///
        /// Route: /api/Core/Service/BddBackup
        /// </summary>
        ///
        /// <param name="options">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.BackupInfo ServicePostBddBackup(Models.BackupOptions options, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The options travel in the body; the URL has no query string.
            var url = GetCompleteURL("Service/BddBackup");
            // The backup request goes out only after a pending handshake has succeeded.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST with a JSON body.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // options is serialized as JSON; a null options writes no body and only sets the JSON
            // content type.
            SendRequestBody(request, options);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The backup description is decoded from the JSON reply.
                        return HandleHttpResponse<Models.BackupInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetBddCurrentBackup

        /// <summary>
        /// Get infos about current backup (experimental)
        ///
        /// Route: /api/Core/Service/BddCurrentBackup
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.BackupInfo ServiceGetBddCurrentBackup(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/BddCurrentBackup.
            var url = GetCompleteURL("Service/BddCurrentBackup");
            // Runs a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The current backup is decoded into BackupInfo; a JSON null body gives
                        // null.
                        return HandleHttpResponse<Models.BackupInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostBddMaintenance

        /// <summary>
        /// Queue a task for database maintenance (relay to generic daemon task)
        ///
        /// Route: /api/Core/Service/BddMaintenance
        /// </summary>
        ///
        /// <param name="opts">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostBddMaintenance(Models.BddMaintenanceOptions opts, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The maintenance options go in the body, so the URL carries no arguments.
            var url = GetCompleteURL("Service/BddMaintenance");
            // The handshake completes before the request is created.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // opts is serialized as JSON in UTF-8 without a byte order mark.
            SendRequestBody(request, opts);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // No body is read; the task counts as queued when the status is 200.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                // An error status becomes ApiException; a missing reply rethrows the WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetBenchmark

        /// <summary>
        /// Get CPU benchmark
        ///
        /// Route: /api/Core/Service/Benchmark
        /// </summary>
        ///
        /// <param name="nbUsers">
        /// </param>
        /// <param name="testDuration">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Service.BenchmarkResult ServiceGetBenchmark(int nbUsers = 10, int testDuration = 20, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // Both ints are always sent, so the defaults produce nbUsers=10&testDuration=20.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "nbUsers", Value = nbUsers });
            queryVars.Add(new QueryArg(){ Name = "testDuration", Value = testDuration });
            // nbUsers 4 with testDuration 60 gives Service/Benchmark?&nbUsers=4&testDuration=60.
            var url = GetCompleteURL("Service/Benchmark", queryVars.ToArray());
            // A pending handshake completes before the benchmark starts.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            // The benchmark reply has to arrive within this timeout, 600000 ms unless SetTimeout
            // or apiArgs changes it.
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The measurements are decoded into BenchmarkResult.
                        return HandleHttpResponse<Service.BenchmarkResult>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostCloseSession

        /// <summary>
        /// Close and delete the given session id from the active session list
        ///
        /// Route: /api/Core/Service/CloseSession
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="sessionId">
        /// </param>
        /// <param name="legacySession">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostCloseSession(string body, int sessionId, bool legacySession = false, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // sessionId and legacySession are value types and always sent.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "sessionId", Value = sessionId });
            // bool is primitive and written as "True" or "False", so the default gives
            // legacySession=False.
            queryVars.Add(new QueryArg(){ Name = "legacySession", Value = legacySession });
            // sessionId 12 gives Service/CloseSession?&sessionId=12&legacySession=False.
            var url = GetCompleteURL("Service/CloseSession", queryVars.ToArray());
            // Completes any pending handshake so the close request carries the proven credential.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The string body is sent verbatim as text/plain UTF-8.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // A status other than 200 raises ApiException; otherwise the session counts as
                    // closed with no further check.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetConnectedUser

        /// <summary>
        /// When authenticated as a user, give informations about the user
        ///
        /// Route: /api/Core/Service/ConnectedUser
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.ConnectedUserInfos ServiceGetConnectedUser(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/ConnectedUser.
            var url = GetCompleteURL("Service/ConnectedUser");
            // The user information depends on the credential sent, so a pending handshake
            // completes first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON reply is decoded into ConnectedUserInfos.
                        return HandleHttpResponse<Models.ConnectedUserInfos>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostControlDebug

        /// <summary>
        /// Change activity mode and debug level of a specific process (not persistent)
        ///
        /// Route: /api/Core/Service/ControlDebug
        /// </summary>
        ///
        /// <param name="traitmentId">
        /// </param>
        /// <param name="modeDebug">
        /// </param>
        /// <param name="endDate">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostControlDebug(long traitmentId, bool modeDebug, DateTime? endDate = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // modeDebug is always sent; endDate is dropped when null and otherwise formatted with
            // milliseconds and offset by GetValueString.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "modeDebug", Value = modeDebug });
            // A DateTime? with a value boxes to DateTime, so it takes the date branch rather than
            // the JSON one.
            queryVars.Add(new QueryArg(){ Name = "endDate", Value = endDate });
            // With no end date this gives Service/ControlDebug?&modeDebug=True for modeDebug true.
            var url = GetCompleteURL("Service/ControlDebug", queryVars.ToArray());
            // Runs a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            // Disabled before the body is written.
            request.ServicePoint.Expect100Continue = false;
            // traitmentId is a primitive long, so it is written as its invariant digits, 42 as the
            // two bytes "42", and no ContentType is set for it.
            SendRequestBody(request, traitmentId);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // Success is status 200 alone; no body is read.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetDbInfos

        /// <summary>
        /// Get general database informations
        ///
        /// Route: /api/Core/Service/DbInfos
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.DbInfo ServiceGetDbInfos(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/DbInfos.
            var url = GetCompleteURL("Service/DbInfos");
            // Completes a pending handshake before the request exists.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The database information is decoded into DbInfo.
                        return HandleHttpResponse<Models.DbInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetDownloadAppLogs

        /// <summary>
        /// Get application logs filtered with filter
        ///
        /// Route: /api/Core/Service/DownloadAppLogs
        /// </summary>
        ///
        /// <param name="gz">
        /// </param>
        /// <param name="filter">
        /// </param>
        /// <param name="sessionId">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServiceGetDownloadAppLogs(ReceiveStreamCallback receiveCallback, bool gz = true, Models.LogFilter filter = null, string sessionId = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // gz is always sent, as True by default; filter is JSON-encoded and sessionId escaped,
            // each dropped when null.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "gz", Value = gz });
            queryVars.Add(new QueryArg(){ Name = "filter", Value = filter });
            queryVars.Add(new QueryArg(){ Name = "sessionId", Value = sessionId });
            // With defaults this gives Service/DownloadAppLogs?&gz=True.
            var url = GetCompleteURL("Service/DownloadAppLogs", queryVars.ToArray());
            // The handshake completes before the download starts.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                // The download is accepted only from a certificate that matches the pin.
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // The callback receives the open body stream and must read it before
                    // returning, because HandleHttpResponseStream disposes it afterwards; a
                    // non-200 status throws before the callback runs.
                    HandleHttpResponseStream(httpResponse, receiveCallback, apiArgs);
                }
            }
            catch (WebException wex)
            {
                // Error statuses become ApiException; a connection failure during the download
                // rethrows the WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetDownloadNF525Archives

        /// <summary>
        /// Retrieve all NF525 archives for a given NUR
        ///
        /// Route: /api/Core/Service/DownloadNF525Archives
        /// </summary>
        ///
        /// <param name="NUR">
        /// </param>
        /// <param name="Years">
        /// </param>
        /// <param name="sessionId">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServiceGetDownloadNF525Archives(ReceiveStreamCallback receiveCallback, int NUR = -1, List<int> Years = null, string sessionId = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // NUR is an int and always sent, -1 by default; Years is JSON-encoded and sessionId
            // escaped, both dropped when null.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "NUR", Value = NUR });
            // Years holding 1 and 2 becomes Years=%5B1%2C2%5D, the escaped form of [1,2].
            queryVars.Add(new QueryArg(){ Name = "Years", Value = Years });
            queryVars.Add(new QueryArg(){ Name = "sessionId", Value = sessionId });
            // With defaults only NUR is present: Service/DownloadNF525Archives?&NUR=-1.
            var url = GetCompleteURL("Service/DownloadNF525Archives", queryVars.ToArray());
            // Any pending handshake completes before the archive request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // Status is checked first, then the archive stream is handed to the callback
                    // and closed once it returns.
                    HandleHttpResponseStream(httpResponse, receiveCallback, apiArgs);
                }
            }
            catch (WebException wex)
            {
                // An error reply is read in full for its message before ApiException is thrown.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetDownloadNF525Logs

        /// <summary>
        /// Get application logs filtered with filter
        ///
        /// Route: /api/Core/Service/DownloadNF525Logs
        /// </summary>
        ///
        /// <param name="gz">
        /// </param>
        /// <param name="filter">
        /// </param>
        /// <param name="sessionId">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServiceGetDownloadNF525Logs(ReceiveStreamCallback receiveCallback, bool gz = true, Models.NF525LogFilter filter = null, string sessionId = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // gz, filter and sessionId follow the same rules as in ServiceGetDownloadAppLogs, with
            // an NF525 filter type.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "gz", Value = gz });
            queryVars.Add(new QueryArg(){ Name = "filter", Value = filter });
            queryVars.Add(new QueryArg(){ Name = "sessionId", Value = sessionId });
            // A filter object appears as its escaped JSON text after gz=True.
            var url = GetCompleteURL("Service/DownloadNF525Logs", queryVars.ToArray());
            // Runs a pending handshake before the request is created.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // The callback consumes the log stream synchronously; it is closed as soon as
                    // the callback returns.
                    HandleHttpResponseStream(httpResponse, receiveCallback, apiArgs);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetIdentity

        /// <summary>
        /// Get service identity (ex MagPOS)
        ///
        /// Route: /api/Core/Service/Identity
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.ServiceIdentity ServiceGetIdentity(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/Identity.
            var url = GetCompleteURL("Service/Identity");
            // Completes a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The identity is decoded into ServiceIdentity.
                        return HandleHttpResponse<Models.ServiceIdentity>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetJobInfos

        /// <summary>
        /// Fetch service jobs information
        ///
        /// Route: /api/Core/Service/JobInfos
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Health.JobTaskInfo> ServiceGetJobInfos(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/JobInfos.
            var url = GetCompleteURL("Service/JobInfos");
            // The handshake, if pending, completes before this request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON array of job descriptions is decoded into the list.
                        return HandleHttpResponse<List<Health.JobTaskInfo>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetListNF525Archives

        /// <summary>
        /// Retrieve archives list
        ///
        /// Route: /api/Core/Service/ListNF525Archives
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Models.ArchiveNF525> ServiceGetListNF525Archives(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/ListNF525Archives.
            var url = GetCompleteURL("Service/ListNF525Archives");
            // Runs any pending handshake first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The archive list is decoded from a JSON array.
                        return HandleHttpResponse<List<Models.ArchiveNF525>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostLogin

        /// <summary>
        /// Authenticate user connection
        ///
        /// Route: /api/Core/Service/Login
        /// </summary>
        ///
        /// <param name="loginRequest">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.ConnectedUserInfos ServicePostLogin(Models.LoginRequest loginRequest, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The login request travels in the body, so no credentials appear in the URL.
            var url = GetCompleteURL("Service/Login");
            // Any pending shared-key handshake completes before the login is sent.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            // POST with a JSON body.
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // loginRequest is serialized as JSON in UTF-8 without a byte order mark.
            SendRequestBody(request, loginRequest);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The user information is decoded and returned; nothing from it is stored
                        // in _AuthInfo, so later requests keep sending the current header.
                        return HandleHttpResponse<Models.ConnectedUserInfos>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // A rejected login comes back as an error status and becomes ApiException with the
                // server's message.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostLogout

        /// <summary>
        /// Logout user connection
        ///
        /// Route: /api/Core/Service/Logout
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public bool ServicePostLogout(string body, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // No query arguments; the body string is the only input.
            var url = GetCompleteURL("Service/Logout");
            // Runs a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The string body goes out verbatim; a null body writes no bytes.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply must be the JSON literal true or false.
                        return HandleHttpResponse<bool>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // Error replies become ApiException; transport failures rethrow the WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostModeDebug

        /// <summary>
        /// Change activity mode and debug level (not persistent)
        ///
        /// Route: /api/Core/Service/ModeDebug
        /// </summary>
        ///
        /// <param name="endDate">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostModeDebug(DateTime endDate, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The end date travels in the body, not in the query.
            var url = GetCompleteURL("Service/ModeDebug");
            // Completes a pending handshake first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // A DateTime is not primitive, so it is serialized as a quoted ISO 8601 JSON string
            // with the JSON content type, unlike the primitive bodies sent as bare text.
            SendRequestBody(request, endDate);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // No body is read; status 200 means the mode was changed.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetNF525Logs

        /// <summary>
        /// Get application logs filtered with filter
        ///
        /// Route: /api/Core/Service/NF525Logs
        /// </summary>
        ///
        /// <param name="page">
        /// </param>
        /// <param name="pageSize">
        /// </param>
        /// <param name="filter">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.PagedNF525LogsResults ServiceGetNF525Logs(int page = 1, int pageSize = 1000, Models.NF525LogFilter filter = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // page and pageSize are always sent, and filter is JSON-encoded when non-null.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "page", Value = page });
            queryVars.Add(new QueryArg(){ Name = "pageSize", Value = pageSize });
            queryVars.Add(new QueryArg(){ Name = "filter", Value = filter });
            // With defaults this gives Service/NF525Logs?&page=1&pageSize=1000.
            var url = GetCompleteURL("Service/NF525Logs", queryVars.ToArray());
            // Any pending handshake completes first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The page is decoded into PagedNF525LogsResults.
                        return HandleHttpResponse<Models.PagedNF525LogsResults>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetNURsList

        /// <summary>
        /// Get all known NURs for this service
        ///
        /// Route: /api/Core/Service/NURsList
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Rep.NUR> ServiceGetNURsList(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/NURsList.
            var url = GetCompleteURL("Service/NURsList");
            // Runs a pending handshake before the request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON array is decoded into a list of NUR values.
                        return HandleHttpResponse<List<Rep.NUR>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostProcessCancel

        /// <summary>
        /// Stop the given js process ID, required to properly stop replications
        ///
        /// Route: /api/Core/Service/ProcessCancel
        /// </summary>
        ///
        /// <param name="id">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public bool ServicePostProcessCancel(ulong id, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The process id travels in the body; the URL has no query string.
            var url = GetCompleteURL("Service/ProcessCancel");
            // Completes a pending handshake before the cancel request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // id is a primitive ulong, written as invariant digits with no ContentType, so even
            // 18446744073709551615 goes out in full.
            SendRequestBody(request, id);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply must be the JSON literal true or false.
                        return HandleHttpResponse<bool>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                // An error reply becomes ApiException; a transport failure rethrows the
                // WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetProcessInfo

        /// <summary>
        /// Query the service for process information
        ///
        /// Route: /api/Core/Service/ProcessInfo
        /// </summary>
        ///
        /// <param name="id">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.ProcessInfo ServiceGetProcessInfo(long id, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // id is a long and always present in the query.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "id", Value = id });
            // id 42 gives Service/ProcessInfo?&id=42.
            var url = GetCompleteURL("Service/ProcessInfo", queryVars.ToArray());
            // Completes any pending handshake first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The process details are decoded into ProcessInfo.
                        return HandleHttpResponse<Models.ProcessInfo>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetRedirectToSSL

        /// <summary>
        /// Return the address the user should go to follow on this page
        ///
        /// Route: /api/Core/Service/RedirectToSSL
        /// </summary>
        ///
        /// <param name="onlyGetAddress">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public string ServiceGetRedirectToSSL(bool onlyGetAddress = false, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // onlyGetAddress is always sent, as False by default.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "onlyGetAddress", Value = onlyGetAddress });
            // With the default this gives Service/RedirectToSSL?&onlyGetAddress=False.
            var url = GetCompleteURL("Service/RedirectToSSL", queryVars.ToArray());
            // Runs a pending handshake before the request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            // Because redirects are not followed, a 3xx reply from this route is not chased; it
            // ends in an exception from this method either way.
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The address comes back as raw body text, quotes included if the server
                        // sends a JSON string.
                        return HandleHttpResponseString(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostReplayAll

        /// <summary>
        /// Mark all failed and maximum error level replications as pending
        ///
        /// Route: /api/Core/Service/ReplayAll
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public bool ServicePostReplayAll(string body, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // No query arguments; only the body string is sent.
            var url = GetCompleteURL("Service/ReplayAll");
            // A pending handshake completes before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The string body is sent verbatim as text/plain UTF-8.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply must be the JSON literal true or false.
                        return HandleHttpResponse<bool>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostReplayOperation

        /// <summary>
        /// Mark a specific error, if the error could not be retried, then a new error is thrown.
        ///
        /// Route: /api/Core/Service/ReplayOperation
        /// </summary>
        ///
        /// <param name="operationId">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public bool ServicePostReplayOperation(long operationId, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The operation id travels in the body, so the URL has no query string.
            var url = GetCompleteURL("Service/ReplayOperation");
            // Runs a pending handshake before the request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // operationId is a primitive long and written as plain digits without a ContentType.
            SendRequestBody(request, operationId);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // A true or false JSON reply is decoded; a retry refused by the server
                        // arrives as an error status and becomes ApiException instead.
                        return HandleHttpResponse<bool>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetReplicationStats

        /// <summary>
        /// Get replication informations
        ///
        /// Route: /api/Core/Service/ReplicationStats
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Repl.RepInfos ServiceGetReplicationStats(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/ReplicationStats.
            var url = GetCompleteURL("Service/ReplicationStats");
            // Completes any pending handshake first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The replication figures are decoded into RepInfos.
                        return HandleHttpResponse<Repl.RepInfos>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostRunCronTask

        /// <summary>
        /// Run an existing cron task on the host server
        ///
        /// Route: /api/Core/Service/RunCronTask
        /// </summary>
        ///
        /// <param name="noTask">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostRunCronTask(long noTask, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The task number travels in the body; there is no query string.
            var url = GetCompleteURL("Service/RunCronTask");
            // Runs a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // noTask is a primitive long and written as its invariant digits, 7 as "7", with no
            // ContentType.
            SendRequestBody(request, noTask);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // No body is read; only a status other than 200 raises ApiException.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostRunNewCronTask

        /// <summary>
        /// Create and run a new cron task on the host server
        ///
        /// Route: /api/Core/Service/RunNewCronTask
        /// </summary>
        ///
        /// <param name="definition">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostRunNewCronTask(MetierUt.CronTaskDefinition definition, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The definition travels in the body, so the URL carries no arguments.
            var url = GetCompleteURL("Service/RunNewCronTask");
            // A pending handshake completes before the task is submitted.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The definition is serialized as JSON in UTF-8 without a byte order mark.
            SendRequestBody(request, definition);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // Success is status 200 alone.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetSessions

        /// <summary>
        /// Get the list of current sessions
        ///
        /// Route: /api/Core/Service/Sessions
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<Models.SessionInfo> ServiceGetSessions(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/Sessions.
            var url = GetCompleteURL("Service/Sessions");
            // Runs any pending handshake first.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON array of sessions is decoded into the list.
                        return HandleHttpResponse<List<Models.SessionInfo>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetSystemInfos

        /// <summary>
        /// Get system informations
        ///
        /// Route: /api/Core/Service/SystemInfos
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.EnvironmentInfos ServiceGetSystemInfos(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/SystemInfos.
            var url = GetCompleteURL("Service/SystemInfos");
            // Completes a pending handshake before the request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply is decoded into EnvironmentInfos.
                        return HandleHttpResponse<Models.EnvironmentInfos>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetSystemUsage

        /// <summary>
        /// Get system informations (extended)
        ///
        /// Route: /api/Core/Service/SystemUsage
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public Models.ServiceUsage ServiceGetSystemUsage(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/SystemUsage.
            var url = GetCompleteURL("Service/SystemUsage");
            // Runs a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply is decoded into ServiceUsage.
                        return HandleHttpResponse<Models.ServiceUsage>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetTestLongStop

        /// <summary>
        /// Just return true and test that the service should be stopped, then wait until stop is received
        ///
        /// Route: /api/Core/Service/TestLongStop
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public bool ServiceGetTestLongStop(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/TestLongStop.
            var url = GetCompleteURL("Service/TestLongStop");
            // Any pending handshake completes before the request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            // The wait for the reply is bounded by this timeout, 600000 ms unless SetTimeout or
            // apiArgs sets another.
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The reply must be the JSON literal true or false.
                        return HandleHttpResponse<bool>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServicePostTestNotifications

        /// <summary>
        /// Push a test notification to the web service notification service
        ///
        /// Route: /api/Core/Service/TestNotifications
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="url">
        /// </param>
        /// <param name="limit_to_profil">
        /// </param>
        /// <param name="limit_to_no_mags">
        /// </param>
        /// <param name="limit_to_no_app_access">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void ServicePostTestNotifications(string body, string url = null, List<long> limit_to_profil = null, List<long> limit_to_no_mags = null, List<long> limit_to_no_app_access = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The parameter named url is a query value here, escaped as data, and is dropped when
            // null like the three lists.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "url", Value = url });
            // Each list is JSON-encoded, so limit_to_profil holding 3 and 7 becomes
            // limit_to_profil=%5B3%2C7%5D.
            queryVars.Add(new QueryArg(){ Name = "limit_to_profil", Value = limit_to_profil });
            queryVars.Add(new QueryArg(){ Name = "limit_to_no_mags", Value = limit_to_no_mags });
            queryVars.Add(new QueryArg(){ Name = "limit_to_no_app_access", Value = limit_to_no_app_access });
            // The built address is held in url2 because url already names the parameter.
            var url2 = GetCompleteURL("Service/TestNotifications", queryVars.ToArray());
            // Completes any pending handshake before the notification is sent.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url2);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The string body goes out verbatim as text/plain UTF-8.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // Success is status 200 alone; no body is read.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetWebAppsStatus

        /// <summary>
        /// Get web apps infos
        ///
        /// Route: /api/Core/Service/WebAppsStatus
        /// </summary>
        ///
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public List<RepDaemon.WebService2.WebApp> ServiceGetWebAppsStatus(CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // GET without arguments on Service/WebAppsStatus.
            var url = GetCompleteURL("Service/WebAppsStatus");
            // Runs a pending handshake before the request.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The JSON array is decoded into a list of WebApp.
                        return HandleHttpResponse<List<RepDaemon.WebService2.WebApp>>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region ServiceGetWebAppStatus

        /// <summary>
        /// Get web apps infos
        ///
        /// Route: /api/Core/Service/WebAppsStatus/{webAppName}
        /// </summary>
        ///
        /// <param name="webAppName">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public RepDaemon.WebService2.WebApp ServiceGetWebAppStatus(string webAppName, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // The name is escaped as a single path segment, "/" and "?" included.
            var url = GetCompleteURL($"Service/WebAppsStatus/{Uri.EscapeDataString(webAppName)}");
            // The escaped name forms the last path segment, so "a b" gives
            // Service/WebAppsStatus/a%20b, and a null name has already thrown
            // ArgumentNullException from Uri.EscapeDataString.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "GET";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    {
                        if (apiArgs != null && apiArgs.XferInfo != null)
                        {
                            FillTransferInfo(apiArgs.XferInfo, httpResponse);
                        }
                        // The single web app entry is decoded from JSON.
                        return HandleHttpResponse<RepDaemon.WebService2.WebApp>(httpResponse, apiArgs);
                    }
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region TerminalPostControleLicence

        /// <summary>
        /// Validate the licence for the given segment, throws if no licence or in warning/blocked state.
        ///
        /// Route: /api/Core/Terminal/ControleLicence
        /// </summary>
        ///
        /// <param name="body">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void TerminalPostControleLicence(string body, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // No query arguments; the body string is the only input.
            var url = GetCompleteURL("Terminal/ControleLicence");
            // Completes a pending handshake before the licence check is sent.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The string body is sent verbatim as text/plain UTF-8.
            SendRequestBody(request, body);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // A licence that fails the check comes back as an error status and is raised
                    // here as ApiException; a 200 returns normally.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion
        #region TerminalPostMetrics

        /// <summary>
        /// Send billing informations
        ///
        /// Route: /api/Core/Terminal/Metrics
        /// </summary>
        ///
        /// <param name="metrics">
        /// </param>
        /// <param name="idempotentReference">
        /// </param>
        /// <param name="ct">
        /// </param>
        /// <param name="apiArgs">
        /// Optional argument for more control on the API Call
        /// </param>
        public void TerminalPostMetrics(List<IOLicence.MetricData> metrics, string idempotentReference = null, CancellationToken ct = default(CancellationToken), RestJsonApiArgs apiArgs = null)
        {
            // idempotentReference is dropped when null and escaped otherwise; the metrics list
            // goes in the body.
            var queryVars = new List<QueryArg>();
            queryVars.Add(new QueryArg(){ Name = "idempotentReference", Value = idempotentReference });
            // A reference "r-1" gives Terminal/Metrics?&idempotentReference=r-1.
            var url = GetCompleteURL("Terminal/Metrics", queryVars.ToArray());
            // Runs a pending handshake before the request is built.
            if (_AuthRequestInfo != null) Authenticate(ct);
            var request = WebRequest.CreateHttp(url);
            request.Method = "POST";
            request.KeepAlive = true;
            request.Timeout = _DefaultTimeout;
            request.ReadWriteTimeout = request.Timeout;
            request.ContinueTimeout = 0;
            request.UserAgent = _UserAgent;
            request.Accept = "application/json";
            request.AllowAutoRedirect = false;
            if (_CustomCertValidation)
            {
                request.ServerCertificateValidationCallback = CustomCertificateValidation;
            }
            if (apiArgs != null)
            {
                if (apiArgs.Timeout.HasValue)
                {
                    request.Timeout = apiArgs.Timeout.Value;
                    request.ReadWriteTimeout = apiArgs.Timeout.Value;
                }
                if (apiArgs.AllowReadStreamBuffering.HasValue)
                {
                    request.AllowReadStreamBuffering = apiArgs.AllowReadStreamBuffering.Value;
                }
                if (apiArgs.AllowWriteStreamBuffering.HasValue)
                {
                    request.AllowWriteStreamBuffering = apiArgs.AllowWriteStreamBuffering.Value;
                }
            }
            var auth = _AuthInfo;
            if (auth?.Value != null)
            {
                request.Headers.Add(auth.Header, auth.Value);
            }
            request.ServicePoint.Expect100Continue = false;
            // The list is serialized as a JSON array in UTF-8 without a byte order mark; a null
            // list writes no body.
            SendRequestBody(request, metrics);
            try
            {
                using (var httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    if (apiArgs != null && apiArgs.XferInfo != null)
                    {
                        FillTransferInfo(apiArgs.XferInfo, httpResponse);
                    }
                    // Success is status 200 alone; no body is read.
                    HandleHttpErrors(httpResponse);
                }
            }
            catch (WebException wex)
            {
                // Error replies become ApiException; a transport failure rethrows the
                // WebException.
                HandleHttpErrors(wex.Response as HttpWebResponse);
                throw;
            }
        }

        #endregion

        #endregion


		/// <summary>
		/// Receives a SendStreamCallbackArgs from SendRequestStream and writes the body
		/// synchronously, before the endpoint calls GetResponse.
		/// </summary>
		public delegate void SendStreamCallback(SendStreamCallbackArgs args);

		/// <summary>
		/// Wraps a request whose body a callback writes; the request stream is opened only when the
		/// callback first reads RequestStream.
		/// </summary>
		public class SendStreamCallbackArgs : IDisposable
		{
			private HttpWebRequest _Request;
			/// <summary>
			/// Null until RequestStream is first read, and again after Dispose.
			/// </summary>
			private Stream _RequestStream;

			/// <summary>
			/// Gives the callback access to ContentLength and other settings, which must be set
			/// before RequestStream is first read.
			/// </summary>
			public HttpWebRequest Request
			{
				get { return _Request; }
			}

			public Stream RequestStream
			{
				get
				{
					// A callback that never reads RequestStream leaves the request without an
					// opened stream, so no body bytes are written.
					if (_RequestStream == null)
					{
						// ContentLength is -1 while unset, so the body goes out chunked; setting
						// Request.ContentLength first sends a fixed-length body of exactly that
						// many bytes.
						if (_Request.ContentLength < 0)
							_Request.SendChunked = true;
						// Headers can no longer change after the stream is opened.
						_RequestStream = _Request.GetRequestStream();
					}
					return _RequestStream;
				}
			}

			public SendStreamCallbackArgs(HttpWebRequest request)
			{
				_Request = request;
				// Overrides any content type set earlier, since each endpoint adds its headers
				// before calling SendRequestStream.
				_Request.ContentType = "application/octet-stream";
			}

			/// <summary>
			/// Closing the stream completes the upload; SendRequestStream calls this when the
			/// callback returns, so a stream reference kept by the callback is closed from then on.
			/// </summary>
			public void Dispose()
			{
				if (_RequestStream != null)
				{
					_RequestStream.Dispose();
					_RequestStream = null;
				}
			}
		}

		/// <summary>
		/// Called by HandleHttpResponseStream with the open response body, only after the status
		/// has been checked as 200.
		/// </summary>
		public delegate void ReceiveStreamCallback(ReceiveStreamCallbackArgs args);

		/// <summary>
		/// Carries the response and its body stream for the duration of one callback.
		/// </summary>
		public class ReceiveStreamCallbackArgs
		{
			private HttpWebResponse _Response;
			private Stream _ResponseStream;

			public HttpWebResponse Response
			{
				get { return _Response; }
			}

			public Stream ResponseStream
			{
				// The stream belongs to HandleHttpResponseStream, which disposes it once the
				// callback returns.
				get { return _ResponseStream; }
			}

			public ReceiveStreamCallbackArgs(HttpWebResponse response, Stream responseStream)
			{
				_Response = response;
				_ResponseStream = responseStream;
			}
		}

        #region Methods from TplBridges'class RestJsonApi



        /// <summary>
        /// Exposes only the reply headers through apiArgs.XferInfo, and only for a reply that
        /// GetResponse returned rather than threw.
        /// </summary>
        private void FillTransferInfo(RestJsonApiResponseInfo xferInfo, HttpWebResponse httpResponse)
        {
            xferInfo.Headers = httpResponse.Headers;
        }

        /// <summary>
        /// Does nothing for a null callback, so the request then goes out without a body or the
        /// octet-stream content type.
        /// </summary>
        protected void SendRequestStream(HttpWebRequest request, SendStreamCallback callback)
        {
            if (callback != null)
            {
                // The using block disposes the args whether the callback returns or throws,
                // closing any stream it opened.
                using (var args = new SendStreamCallbackArgs(request))
                {
                    callback(args);
                }
            }
        }

        /// <summary>
        /// Chooses the encoding from the runtime type of obj, in the order null, string,
        /// non-primitive, primitive, and must run after all headers are set.
        /// </summary>
        protected void SendRequestBody(HttpWebRequest request, object obj)
        {
            // A null body only labels the request as JSON; no stream is opened and no bytes are
            // written.
            if (obj == null)
            {
                request.ContentType = "application/json";
            }
            else if (obj is string)
            {
                // Strings are sent as is, not as JSON strings, so "abc" goes out as three bytes
                // without quotes.
                request.ContentType = "text/plain; charset=utf-8";
                using (var reqStream = request.GetRequestStream())
                {
                    var data = Encoding.UTF8.GetBytes(obj as string);
                    reqStream.Write(data, 0, data.Length);
                }
            }
            else if (!obj.GetType().IsPrimitive)
            {
                // Objects, lists, enums, decimals and DateTime values are sent as JSON, and a
                // DateTime becomes a quoted ISO 8601 string because of the format set in Init.
                request.ContentType = "application/json; charset=utf-8";
                // UTF8Encoding(false) writes no byte order mark, so the body starts directly with
                // the JSON text.
                using (var reqStream = request.GetRequestStream())
                using (var writer = new StreamWriter(reqStream, new UTF8Encoding(false))/* remove BOM */)
                {
                    _Serializer.Serialize(writer, obj);
                }
            }
            else
            {
                // Primitives such as int, long, ulong and bool are written as invariant text, 42
                // or True, and no ContentType is set for them.
                using (var reqStream = request.GetRequestStream())
                {
                    var data = Encoding.UTF8.GetBytes(Convert.ToString(obj, CultureInfo.InvariantCulture));
                    reqStream.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Turns any status other than 200, including other 2xx codes, into ApiException; a null
        /// response, as passed from a WebException that has no reply, returns without effect.
        /// </summary>
        private void HandleHttpErrors(HttpWebResponse httpResponse)
        {
            if (httpResponse != null)
            {
                if (httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    // The status number leads the message, so a 404 gives "Le serveur a renvoyé
                    // une erreur 404".
                    string message = String.Format("Le serveur a renvoyé une erreur {0}", (int)httpResponse.StatusCode);

                    string strResponse;
                    // The error body is read in full here, so the response stream is consumed
                    // before the exception is thrown.
                    using (var stream = httpResponse.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        strResponse = reader.ReadToEnd();
                    }

                    // Only a body whose first character is "{" counts as a structured error;
                    // leading whitespace or a JSON array falls to the raw text branch.
                    if (strResponse.StartsWith("{"/* }*/))
                    {
                        // The parsed RestApiError travels inside the ApiException, and its Message
                        // is appended after " : ".
                        RestApiError error = _Serializer.Deserialize<RestApiError>(new JsonTextReader(new StringReader(strResponse)));
                        throw new ApiException(httpResponse.StatusCode, message + " : " + error.Message, error);
                    }
                    else
                    {
                        // The raw body, possibly empty, follows the status text.
                        throw new ApiException(httpResponse.StatusCode, message + " : " + strResponse);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the body text exactly as received, without JSON decoding, after HandleHttpErrors
        /// has ensured the status is 200.
        /// </summary>
        private string HandleHttpResponseString(HttpWebResponse httpResponse, RestJsonApiArgs args = null)
        {
            HandleHttpErrors(httpResponse);

            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Checks the status first, then lends the open body stream to the callback and disposes it
        /// afterwards; a null callback just opens and closes the stream.
        /// </summary>
        private void HandleHttpResponseStream(HttpWebResponse httpResponse, ReceiveStreamCallback receiveCallback, RestJsonApiArgs args = null)
        {
            HandleHttpErrors(httpResponse);
            using (var stream = httpResponse.GetResponseStream())
            {
                if (receiveCallback != null)
                {
                    receiveCallback(new ReceiveStreamCallbackArgs(httpResponse, stream));
                }
            }
        }

        /// <summary>
        /// Checks the status, then deserializes straight from the response stream into ResponseType
        /// with the shared serializer and its settings.
        /// </summary>
        private ResponseType HandleHttpResponse<ResponseType>(HttpWebResponse httpResponse, RestJsonApiArgs args = null)
        {
            HandleHttpErrors(httpResponse);

            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(reader))
            {
                // The whole reply is read as JSON of ResponseType, so a bare true or false suits
                // the endpoints that return bool.
                return _Serializer.Deserialize<ResponseType>(jsonReader);
            }
        }

        #endregion
    }
}
#pragma warning restore 1591
