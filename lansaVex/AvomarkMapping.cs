/*
 * Converts values between Norratro and Avomark without network or SQL access. It parses and
 * formats dates, cleans names, emails and phone numbers, decides whether a customer may be
 * exported or a voucher imported, and builds the replace operations for a customer update.
 * DiffPatch relies on AjoutSiDifferent and AjoutBoolSiDifferent, which both skip any field whose
 * new value is missing, so a patch never sends an empty or absent value. EstImportable reuses
 * GuidBon and ParseDate, so voucher identity and expiry follow the same rules as the rest of the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static solsaVex.ExternalApi.AvomarkApi;

namespace lansaVex
{
    /// <summary>
    /// Fonctions pures du connecteur Avomark ↔ Norratro. Aucune dépendance réseau
    /// ni SQL.
    /// </summary>
    internal static class AvomarkMapping
    {
        // Longueurs maximales Norratro : 40 / 50 pour nom / prénom,
        // 40 par ligne d'adresse.
        internal const int MaxNom = 40;
        internal const int MaxPrenom = 50;
        internal const int MaxLigneAdresse = 40;

        /// <summary>
        /// Pointer-style paths of the customer fields, used by DiffPatch as targets of replace
        /// operations; address fields sit under /address.
        /// </summary>
        private const string PathCivility = "/civility";
        private const string PathLastname = "/lastname";
        private const string PathFirstname = "/firstname";
        private const string PathEmail = "/email";
        private const string PathMobile = "/mobile";
        private const string PathPhone = "/phone";
        private const string PathDayBirthday = "/dayBirthday";
        private const string PathMonthBirthday = "/monthBirthday";
        private const string PathYearBirthday = "/yearBirthday";
        private const string PathAddress1 = "/address/address1";
        private const string PathAddress2 = "/address/address2";
        private const string PathAddress3 = "/address/address3";
        private const string PathZipCode = "/address/zipcode";
        private const string PathCity = "/address/city";
        private const string PathCountry = "/address/country";
        private const string PathIsActive = "/isActive";
        private const string PathEmailAuthorized = "/emailAuthorized";
        private const string PathSmsAuthorized = "/smsAuthorized";

        // Formats que l'API Avomark peut produire une fois désérialisés en DateTime
        // (interprétés tels quels, sans conversion de fuseau).
        private static readonly string[] FormatsAvomark =
        {
            "yyyy-MM-dd'T'HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ss.f",
            "yyyy-MM-dd'T'HH:mm:ss.ff",
            "yyyy-MM-dd'T'HH:mm:ss.fff",
            "yyyy-MM-dd'T'HH:mm:ss.fffffff",
            "yyyy-MM-dd'T'HH:mm:ssK",
            "yyyy-MM-dd'T'HH:mm:ss.fffK",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd"
        };

        /// <summary>
        /// Tries the exact formats first, then falls back to a general invariant parse that keeps
        /// kind information from a Z or offset; blank or unreadable text yields null rather than an
        /// exception.
        /// </summary>
        internal static DateTime? ParseDate(string valeur)
        {
            if (string.IsNullOrWhiteSpace(valeur))
                return null;

            DateTime date;
            if (DateTime.TryParseExact(valeur.Trim(), FormatsAvomark,
                CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return date;

            if (DateTime.TryParse(valeur.Trim(), CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out date))
                return date;

            return null;
        }

        /// <summary>
        /// Format émis vers Avomark : "yyyy-MM-dd'T'HH:mm:ss", sans décalage.
        /// </summary>
        internal static string FormatDate(DateTime? date)
        {
            if (!date.HasValue)
                return null;
            // Drops fractional seconds and ignores Kind, so a UTC value and a local one print the
            // same way, with no offset.
            return date.Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format RFC 3339 avec offset. Une date sans genre est considérée
        /// comme exprimée en heure locale du poste.
        /// </summary>
        internal static string FormatDateRfc3339(DateTime? date)
        {
            if (!date.HasValue)
                return null;
            var d = date.Value;
            // Unspecified values are marked Local before formatting, so zzz writes the machine's
            // own offset, such as +01:00 for a zone one hour ahead of UTC.
            if (d.Kind == DateTimeKind.Unspecified)
                d = DateTime.SpecifyKind(d, DateTimeKind.Local);
            return d.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Date de naissance depuis les champs Avomark (jour 1-31, mois 1-12,
        /// année). Retourne null si la combinaison est invalide ou absente.
        /// </summary>
        internal static DateTime? DateNaissance(int jour, int mois, int annee)
        {
            // Zero or negative parts, and any year before 1900, mean the birthday is absent or
            // partial.
            if (jour <= 0 || mois <= 0 || annee < 1900)
                return null;
            // Testing the month first keeps DaysInMonth from throwing; day 30 of month 2 fails
            // here because February has at most 29 days.
            if (mois > 12 || jour > DateTime.DaysInMonth(annee, mois))
                return null;
            return new DateTime(annee, mois, jour);
        }

        /// <summary>
        /// Civilité : 1 = homme, 2 = femme. Tout le reste retourne null.
        /// </summary>
        internal static string Civilite(int sexe, string homme = "Mr", string femme = "Mme")
        {
            // Only codes 1 and 2 map to a label; labels are trimmed, and a blank label gives null
            // instead of an empty civility.
            if (sexe == 1)
                return string.IsNullOrWhiteSpace(homme) ? null : homme.Trim();
            if (sexe == 2)
                return string.IsNullOrWhiteSpace(femme) ? null : femme.Trim();
            return null;
        }

        /// <summary>
        /// Nom de famille : trim puis normalisation de casse (StylePrenom).
        /// Retourne null si la valeur est vide.
        /// </summary>
        internal static string Nom(string valeur)
        {
            // The value is trimmed before the case helper runs; it is not cut to MaxNom here, so
            // Tronquer must be applied separately.
            return string.IsNullOrWhiteSpace(valeur) ? null : TemplateObjet.API.FormatString.StylePrenom(valeur.Trim());
        }

        /// <summary>
        /// Troncature au plafond de stockage Norratro.
        /// </summary>
        internal static string Tronquer(string valeur, int max)
        {
            // Null, empty and short values come back unchanged; max must not be negative, or
            // Substring throws.
            if (string.IsNullOrEmpty(valeur) || valeur.Length <= max)
                return valeur;
            // Trailing spaces left by the cut are removed, so the result can be shorter than max:
            // cutting 'ABC DEF' at 4 gives 'ABC'.
            return valeur.Substring(0, max).TrimEnd();
        }

        /// <summary>
        /// Critère d'exportabilité d'un client (sens Norratro → Avomark). Un
        /// client exportable doit au minimum porter un nom.
        /// </summary>
        internal static bool EstExportable(Customer client, out string raison)
        {
            // raison stays null when the customer passes, and names the first failed rule
            // otherwise.
            raison = null;
            if (client == null)
            {
                raison = "client nul";
                return false;
            }
            if (string.IsNullOrWhiteSpace(client.Lastname))
            {
                raison = "nom absent";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Normalise une adresse email.
        /// Vérifie la présence d'un local part + domaine avec un point.
        /// </summary>
        internal static string Email(string valeur)
        {
            if (string.IsNullOrWhiteSpace(valeur))
                return null;
            string v = valeur.Trim().ToLowerInvariant();
            int arobase = v.IndexOf('@');
            // Rejects an '@' in first or last position, which leaves no local part or no domain.
            if (arobase <= 0 || arobase == v.Length - 1)
                return null;
            // A space anywhere, or a second '@' after the first, rejects the address.
            if (v.IndexOf(' ') >= 0 || v.IndexOf('@', arobase + 1) >= 0)
                return null;
            // The search starts at the '@', so only a dot in the domain counts: 'a.b@host' is
            // rejected.
            if (v.IndexOf('.', arobase) < 0)
                return null;
            return v;
        }

        /// <summary>
        /// Normalise un téléphone au format E.164.
        /// Règles : conserve '+' initial, ne garde que les chiffres,
        /// applique le préfixe pays si le numéro est sans indicatif (commence par '0').
        /// Retourne null si le résultat est trop court / trop long ou non numérique.
        /// </summary>
        internal static string ToE164(string valeur, string indicatifPays)
        {
            if (string.IsNullOrWhiteSpace(valeur))
                return null;
            // The plus sign is read before filtering because the digit-only copy below loses it; a
            // leading '+' means the number already carries its country code.
            bool hasPlus = valeur.TrimStart().StartsWith("+");
            var sb = new System.Text.StringBuilder();
            foreach (char c in valeur)
                if (c >= '0' && c <= '9')
                    sb.Append(c);
            string digits = sb.ToString();
            if (digits.Length == 0)
                return null;

            // The country code is accepted with or without its own '+', so '+33' and '33' behave
            // alike.
            string indicatif = (indicatifPays ?? "").Trim().TrimStart('+');
            if (!hasPlus)
            {
                // Without '+': a leading '00' is an international prefix and is dropped, a single
                // '0' is replaced by the country code, and other numbers get the code prepended
                // unless they already start with it. With code 33, '06 12 34 56 78' gives the
                // digits 0612345678, then 33612345678.
                if (digits.StartsWith("00"))
                    digits = digits.Substring(2);
                else if (digits.StartsWith("0"))
                {
                    // A national number cannot be completed without a country code, so it is
                    // rejected.
                    if (indicatif.Length == 0)
                        return null;
                    digits = indicatif + digits.Substring(1);
                }
                else if (indicatif.Length > 0 && !digits.StartsWith(indicatif))
                    digits = indicatif + digits;
            }

            // The 8 to 15 digit range is checked after the country code is added; the example
            // above has 11 digits and returns +33612345678.
            if (digits.Length < 8 || digits.Length > 15)
                return null;
            return "+" + digits;
        }
        internal static string GuidBon(Voucher voucher)
        {
            if (voucher == null) return null;
            // The voucher key is the first non-empty value of Uuid and Number, trimmed and
            // preceded by TacheAvomark.PrefixBon; it is null when neither is usable.
            string uuid = TemplateObjet.API.FormatString.PremiereChaineNonVide(new[] { voucher.Uuid, voucher.Number });
            if (uuid == null) return null;
            return TacheAvomark.PrefixBon + uuid.Trim();
        }

        internal static string LibelleBon(Voucher voucher)
        {
            if (voucher == null) return "";
            // Description is preferred, then Name, then Text; a voucher with none of them, or a
            // null voucher, gets an empty label rather than null.
            string s = TemplateObjet.API.FormatString.PremiereChaineNonVide(new[] { voucher.Description, voucher.Name, voucher.Text });
            return s != null ? s.Trim() : "";
        }

        /// <summary>
        /// Critère d'importabilité d'un voucher Avomark vers Norratro :
        ///   - Tickoff=true : déjà consommé, on n'importe pas sauf option.
        ///   - Status présent dans les statuts neutralisables : jamais importé.
        ///   - EndValidityDate passée → bon expiré, on n'importe pas sauf option.
        ///   - Montant ou pourcentage strictement positif selon le type.
        /// </summary>
        internal static bool EstImportable(
            Voucher voucher, bool importerConsommes, bool importerExpires,
            HashSet<int> statutsNeutralisables, DateTime aujourdhui, out string raison)
        {
            // Checks run in a fixed order and the first failure sets raison, so a consumed voucher
            // of unknown type reports the consumption, not the type.
            raison = null;
            if (voucher == null)
            {
                raison = "voucher nul";
                return false;
            }
            if (GuidBon(voucher) == null)
            {
                raison = "ni uuid ni numéro";
                return false;
            }
            if (voucher.Tickoff == true && !importerConsommes)
            {
                raison = "déjà consommé chez Avomark";
                return false;
            }
            // A null set disables this rule, and a voucher without Status is never neutralized.
            if (statutsNeutralisables != null && voucher.Status.HasValue &&
                statutsNeutralisables.Contains(voucher.Status.Value))
            {
                raison = "statut neutralisé (" + voucher.Status.Value + ")";
                return false;
            }
            // An unreadable or missing end date counts as no expiry.
            DateTime? endDate = ParseDate(voucher.EndValidityDate);
            // Comparing dates only keeps a voucher that ends today importable; it becomes expired
            // the next day.
            if (endDate.HasValue && endDate.Value.Date < aujourdhui.Date && !importerExpires)
            {
                raison = "expiré le " + endDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                return false;
            }
            // Type is matched exactly, so 'Amount' or any other spelling falls into the
            // unknown-type branch.
            if (voucher.Type == "amount")
            {
                if (!voucher.Amount.HasValue || voucher.Amount.Value <= 0)
                {
                    raison = "montant nul ou négatif";
                    return false;
                }
            }
            else if (voucher.Type == "percentage")
            {
                if (!voucher.Percentage.HasValue || voucher.Percentage.Value <= 0)
                {
                    raison = "pourcentage nul ou négatif";
                    return false;
                }
            }
            else
            {
                raison = "type inconnu (" + (voucher.Type ?? "null") + ")";
                return false;
            }
            return true;
        }

        internal static List<PatchOperation> DiffPatch(Customer ancien, Customer nouveau,
            bool miroirOptin)
        {
            var ops = new List<PatchOperation>();
            if (nouveau == null)
                return ops;

            // L'ancien peut être null (client pas encore connu chez Avomark) :
            // ce sont alors tous les champs de « nouveau » qui partent dans le
            // patch initial.
            if (ancien == null)
                ancien = new Customer();

            AjoutSiDifferent(ops, AvomarkMapping.PathCivility,  ancien.Civility,  nouveau.Civility);
            AjoutSiDifferent(ops, AvomarkMapping.PathLastname,  ancien.Lastname,  nouveau.Lastname);
            AjoutSiDifferent(ops, AvomarkMapping.PathFirstname, ancien.Firstname, nouveau.Firstname);
            AjoutSiDifferent(ops, AvomarkMapping.PathEmail,     ancien.Email,     nouveau.Email);
            AjoutSiDifferent(ops, AvomarkMapping.PathMobile,    ancien.Mobile,    nouveau.Mobile);
            AjoutSiDifferent(ops, AvomarkMapping.PathPhone,     ancien.Phone,     nouveau.Phone);

            // Birthday parts go through Normalise first, so a null part becomes empty and is
            // skipped, and the trimmed value is the one sent.
            AjoutSiDifferent(ops, AvomarkMapping.PathDayBirthday,
                Normalise(ancien.DayBirthday), Normalise(nouveau.DayBirthday));
            AjoutSiDifferent(ops, AvomarkMapping.PathMonthBirthday,
                Normalise(ancien.MonthBirthday), Normalise(nouveau.MonthBirthday));
            AjoutSiDifferent(ops, AvomarkMapping.PathYearBirthday,
                Normalise(ancien.YearBirthday), Normalise(nouveau.YearBirthday));

            // Missing addresses become empty ones, so their fields compare as absent instead of
            // throwing.
            var adresseAncien = ancien.Address ?? new Address();
            var adresseNouveau = nouveau.Address ?? new Address();
            AjoutSiDifferent(ops, AvomarkMapping.PathAddress1,  adresseAncien.Address1,  adresseNouveau.Address1);
            AjoutSiDifferent(ops, AvomarkMapping.PathAddress2,  adresseAncien.Address2,  adresseNouveau.Address2);
            AjoutSiDifferent(ops, AvomarkMapping.PathAddress3,  adresseAncien.Address3,  adresseNouveau.Address3);
            AjoutSiDifferent(ops, AvomarkMapping.PathZipCode,   adresseAncien.ZipCode,   adresseNouveau.ZipCode);
            AjoutSiDifferent(ops, AvomarkMapping.PathCity,      adresseAncien.City,      adresseNouveau.City);
            AjoutSiDifferent(ops, AvomarkMapping.PathCountry,   adresseAncien.CountryIso, adresseNouveau.CountryIso);

            // IsActive may always be switched to false, while the two opt-in flags can be set to
            // false only when miroirOptin is true.
            AjoutBoolSiDifferent(ops, AvomarkMapping.PathIsActive, ancien.IsActive, nouveau.IsActive, true);
            AjoutBoolSiDifferent(ops, AvomarkMapping.PathEmailAuthorized,
                ancien.EmailAuthorized, nouveau.EmailAuthorized, miroirOptin);
            AjoutBoolSiDifferent(ops, AvomarkMapping.PathSmsAuthorized,
                ancien.SmsAuthorized, nouveau.SmsAuthorized, miroirOptin);

            return ops;
        }

        private static void AjoutSiDifferent(List<PatchOperation> ops, string chemin,
            string ancien, string nouveau)
        {
            // An empty new value is never sent, so a field cannot be cleared through this patch.
            if (string.IsNullOrEmpty(nouveau))
                return;
            // The comparison is trimmed and case-insensitive, so 'Dupont ' against 'DUPONT' counts
            // as unchanged and produces no operation; when an operation is sent, the new value
            // keeps its own spacing.
            if (string.Equals(Normalise(ancien), Normalise(nouveau), StringComparison.OrdinalIgnoreCase))
                return;
            ops.Add(new PatchOperation("replace", chemin, nouveau));
        }

        private static void AjoutBoolSiDifferent(List<PatchOperation> ops, string chemin,
            bool? ancien, bool? nouveau, bool autoriserPassageAFalse)
        {
            if (!nouveau.HasValue)
                return;
            // A null old value differs from true or false, so the first known value is always
            // sent.
            if (ancien == nouveau)
                return;
            // Un passage à false n'est envoyé que si l'appelant l'autorise
            // explicitement.
            if (nouveau == false && !autoriserPassageAFalse)
                return;

            ops.Add(new PatchOperation("replace", chemin, nouveau.Value ? "true" : "false"));
        }

        private static string Normalise(string valeur)
        {
            // Null becomes an empty string so that it compares equal to an empty or blank value.
            return valeur == null ? "" : valeur.Trim();
        }
    }
}
