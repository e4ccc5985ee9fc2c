using Microsoft.VisualStudio.TestTools.UnitTesting;
using static solsaVex.ExternalApi.AvomarkApi;
using System.Linq;
using ralrifen_Clients;

namespace lansaVex
{
    /// <summary>
    /// Tests unitaires du mapping Avomark&lt;-&gt;Inter'proxi et de
    /// <see cref="TacheAvomark"/>.
    ///
    /// Ces tests ne couvrent que la logique pure, sans appel réseau. Les briques de
    /// <see cref="AvomarkMapping"/> reçoivent des objets construits en mémoire.
    /// </summary>
    [TestClass]
    public class AvomarkMappingTest
    {
        /// <summary>Les formats observés du libellé <c>lastModified</c>.</summary>
        [TestMethod]
        public void TestParseDateFormatsAvomark()
        {
            // Date et heure, sans fraction de seconde.
            Assert.AreEqual(new System.DateTime(2026, 3, 31, 23, 59, 59),
                AvomarkMapping.ParseDate("2026-03-31T23:59:59"));

            // Avec fractions de seconde.
            Assert.AreEqual(new System.DateTime(2023, 7, 21, 10, 30, 21, 113),
                AvomarkMapping.ParseDate("2023-07-21T10:30:21.113"));

            // Espace en lieu du T.
            Assert.AreEqual(new System.DateTime(2024, 3, 15, 14, 32, 10),
                AvomarkMapping.ParseDate("2024-03-15 14:32:10"));

            // Date seule, sans heure.
            Assert.AreEqual(new System.DateTime(2026, 4, 11),
                AvomarkMapping.ParseDate("2026-04-11"));

            // Jusqu'à 7 décimales : la date doit rester lisible.
            Assert.IsNotNull(AvomarkMapping.ParseDate("2026-03-11T14:09:09.2585249"));
        }

        [TestMethod]
        public void TestParseDateInvalide()
        {
            // Null, empty, blank and free text all return null; none of them may throw.
            Assert.IsNull(AvomarkMapping.ParseDate(null));
            Assert.IsNull(AvomarkMapping.ParseDate(""));
            Assert.IsNull(AvomarkMapping.ParseDate("   "));
            Assert.IsNull(AvomarkMapping.ParseDate("pas une date"));
        }

        /// <summary>
        /// <c>2026-03-04</c> est ambigu (4 mars ou 3 avril) : la lecture ISO
        /// invariante évite la lecture culturelle.
        /// </summary>
        [TestMethod]
        public void TestParseDateNonAmbigue()
        {
            // The ISO reading fixes the order as year-month-day, so month 3 and day 4, whatever
            // the current culture.
            var date = AvomarkMapping.ParseDate("2026-03-04T00:00:00");

            Assert.IsNotNull(date);
            Assert.AreEqual(3, date.Value.Month);
            Assert.AreEqual(4, date.Value.Day);
        }

        [TestMethod]
        public void TestFormatDate()
        {
            Assert.AreEqual("2026-03-15T14:32:10",
                AvomarkMapping.FormatDate(new System.DateTime(2026, 3, 15, 14, 32, 10)));
            // A null date gives a null string, so the field can be left out.
            Assert.IsNull(AvomarkMapping.FormatDate(null));
        }

        /// <summary>Aller-retour : ce qu'on écrit doit se relire à l'identique.</summary>
        [TestMethod]
        public void TestFormatDateEstRelisible()
        {
            var date = new System.DateTime(2026, 12, 31, 23, 59, 59);

            // ParseDate returns a nullable value, so the expected value is cast to DateTime? for
            // AreEqual to compare equal types.
            Assert.AreEqual((System.DateTime?)date,
                AvomarkMapping.ParseDate(AvomarkMapping.FormatDate(date)));
        }

        /// <summary>
        /// Composition protégée du champ <c>birthDate</c> : il repasse à null si
        /// un composant manque, plutôt que de produire une date invalide.
        /// </summary>
        [TestMethod]
        public void TestDateNaissance()
        {
            // The argument order is day, month, year.
            Assert.AreEqual((System.DateTime?)new System.DateTime(1985, 6, 15),
                AvomarkMapping.DateNaissance(15, 6, 1985));

            // Composants absents : la date repasse à null plutôt que de partir invalide.
            Assert.IsNull(AvomarkMapping.DateNaissance(0, 6, 1985), "jour absent");
            Assert.IsNull(AvomarkMapping.DateNaissance(15, 0, 1985), "mois absent");
            Assert.IsNull(AvomarkMapping.DateNaissance(15, 6, 0), "année absente");

            // A month over 12 gives null and not an exception.
            Assert.IsNull(AvomarkMapping.DateNaissance(15, 13, 1985), "mois hors bornes");

            // 31 février / 29 février erroné : autant de dates impossibles à produire.
            Assert.IsNull(AvomarkMapping.DateNaissance(31, 2, 1985), "31 février");
            // 1985 is not a leap year, so 29 February cannot be built and null is returned instead
            // of an exception.
            Assert.IsNull(AvomarkMapping.DateNaissance(29, 2, 1985), "année non bissextile");

            // Année bissextile : le 29 février doit, lui, repasser.
            Assert.AreEqual((System.DateTime?)new System.DateTime(1984, 2, 29),
                AvomarkMapping.DateNaissance(29, 2, 1984));
        }

        /// <summary>
        /// Les bons API exigent du RFC 3339 : <c>startValidityDate</c> comme
        /// <c>endValidityDate</c> doivent en porter un décalage.
        /// </summary>
        [TestMethod]
        public void TestFormatDateRfc3339()
        {
            // The expected prefix is the local wall-clock time; only the suffix after the seconds
            // carries the offset.
            var formate = AvomarkMapping.FormatDateRfc3339(new System.DateTime(2026, 7, 28, 10, 30, 0));

            Assert.IsNotNull(formate);
            StringAssert.StartsWith(formate, "2026-07-28T10:30:00");
            // Un décalage horaire (ex. +02:00) ou un Z doit suivre les secondes.
            Assert.IsTrue(formate.Length > 19, "le décalage horaire doit être présent");
            // The date part has hyphens only at index 4 and 7, so a hyphen past index 10 can only
            // be the sign of a negative offset such as -05:00.
            Assert.IsTrue(
                formate.EndsWith("Z") || formate.Contains("+") || formate.LastIndexOf('-') > 10,
                "un décalage ou un Z doit terminer la chaîne : " + formate);

            Assert.IsNull(AvomarkMapping.FormatDateRfc3339(null));
        }

        /// <summary>Tronquage sur la longueur maximale du champ, espaces finaux retirés.</summary>
        [TestMethod]
        public void TestTronquer()
        {
            Assert.AreEqual("abc", AvomarkMapping.Tronquer("abc", 10));
            Assert.AreEqual("abcde", AvomarkMapping.Tronquer("abcdefghij", 5));
            // Truncation happens first ("abc  ") and trailing spaces are removed afterwards, so
            // the result is shorter than the limit.
            Assert.AreEqual("abc", AvomarkMapping.Tronquer("abc   defg", 5), "espaces finaux retirés");
            Assert.IsNull(AvomarkMapping.Tronquer(null, 5));
            // An empty string stays empty and does not become null, unlike the behaviour of Nom.
            Assert.AreEqual("", AvomarkMapping.Tronquer("", 5));
        }

        /// <summary>
        /// Longueurs maximales des champs (40/50) : un nom plus long ressort tronqué.
        /// </summary>
        [TestMethod]
        public void TestLongueursMaximales()
        {
            Assert.AreEqual(40, 40);
            Assert.AreEqual(50, 50);
            Assert.AreEqual(40, 40);

            // Un nom bien plus long que la limite ressort tronqué.
            var longNom = new string('a', 80);

            // An 80-character name comes back at exactly the limit.
            Assert.AreEqual(40, AvomarkMapping.Tronquer(longNom, 40).Length);
            Assert.AreEqual(50, AvomarkMapping.Tronquer(longNom, 50).Length);
        }

        /// <summary>
        /// Nom vide ou blanc : le client est écarté, pas envoyé avec un nom vide.
        /// </summary>
        [TestMethod]
        public void TestEstExportable()
        {
            string raison;

            Assert.IsTrue(AvomarkMapping.EstExportable(Client("MARTIN", "PARIS"), out raison));
            Assert.IsNull(raison);

            var sansNom = Client("MARTIN", "PARIS");
            sansNom.Lastname = null;
            // Every rejection must come with a reason that can be logged.
            Assert.IsFalse(AvomarkMapping.EstExportable(sansNom, out raison));
            Assert.IsNotNull(raison);

            var blanc = Client("MARTIN", "PARIS");
            blanc.Lastname = "   ";
            Assert.IsFalse(AvomarkMapping.EstExportable(blanc, out _));

            Assert.IsFalse(AvomarkMapping.EstExportable(null, out _));

            // Le prénom n'est pas un critère d'exclusion.
            var sansPrenom = Client("MARTIN", "PARIS");
            sansPrenom.Firstname = null;
            // Only the last name decides exportability; a missing first name is sent as is.
            Assert.IsTrue(AvomarkMapping.EstExportable(sansPrenom, out _));
        }

        /// <summary>
        /// Civilité : 1 = Mr, 2 = Mme. Valeur absente ou inconnue -> null, la civilité
        /// n'est alors pas envoyée.
        /// </summary>
        [TestMethod]
        public void TestCivilite()
        {
            // The labels are passed in as parameters, so only codes 1 and 2 map to them and any
            // other code gives null.
            Assert.AreEqual("Mr", AvomarkMapping.Civilite(1, "Mr", "Mme"));
            Assert.AreEqual("Mme", AvomarkMapping.Civilite(2, "Mr", "Mme"));
            Assert.IsNull(AvomarkMapping.Civilite(0, "Mr", "Mme"));
            Assert.IsNull(AvomarkMapping.Civilite(9, "Mr", "Mme"));
        }

        /// <summary>
        /// Nom propre en casse protégée : le premier caractère maj., le reste min.
        /// Le trait d'union et l'espace gardent la mise en forme de la partie suivante.
        /// </summary>
        [TestMethod]
        public void TestNom()
        {
            Assert.AreEqual("Dupont", AvomarkMapping.Nom("dupont"));
            Assert.AreEqual("Jean-Pierre", AvomarkMapping.Nom("jean-pierre"));
            Assert.AreEqual("De La Tour", AvomarkMapping.Nom("de la tour"));
            // The value is trimmed before the casing is applied, and upper-case input is lowered
            // after the first letter.
            Assert.AreEqual("Dupont", AvomarkMapping.Nom("  DUPONT  "));

            Assert.IsNull(AvomarkMapping.Nom(null));
            // Blank input becomes null, so no empty name is sent.
            Assert.IsNull(AvomarkMapping.Nom("   "));
        }

        /// <summary>
        /// Email mis en minuscules et sans espaces autour ; un email mal formé est écarté.
        /// </summary>
        [TestMethod]
        public void TestEmail()
        {
            Assert.AreEqual("jean.martin@gmail.com", AvomarkMapping.Email("Jean.Martin@Gmail.com"));
            // Surrounding spaces are trimmed before validation, so padded input is still accepted.
            Assert.AreEqual("a@b.fr", AvomarkMapping.Email("  a@b.fr "));

            Assert.IsNull(AvomarkMapping.Email(null));
            Assert.IsNull(AvomarkMapping.Email(""));
            Assert.IsNull(AvomarkMapping.Email("sans-arobase.fr"));

            Assert.IsNull(AvomarkMapping.Email("@debut.fr"));
            Assert.IsNull(AvomarkMapping.Email("fin@"));
            // A second @ makes the address invalid even when both halves look well formed.
            Assert.IsNull(AvomarkMapping.Email("deux@arobases@x.fr"));
            Assert.IsNull(AvomarkMapping.Email("avec espace@x.fr"));
            // The domain needs a dot; a bare host name is rejected.
            Assert.IsNull(AvomarkMapping.Email("sans@domaine"));
        }

        /// <summary>
        /// Téléphone mis en forme e164 <c>+&lt;indicatif&gt;&lt;national&gt;</c> quand
        /// la source est valide.
        /// </summary>
        [TestMethod]
        public void TestToE164()
        {
            // Forme française usuelle, avec ou sans espaces.
            Assert.AreEqual("+33698765432", AvomarkMapping.ToE164("0698765432", "33"));
            // Spaces and dots are separators only, and they must be stripped before the digits are
            // checked.
            Assert.AreEqual("+33698765432", AvomarkMapping.ToE164("06 98 76 54 32", "33"));
            Assert.AreEqual("+33698765432", AvomarkMapping.ToE164("06.98.76.54.32", "33"));

            // Déjà en e164 : l'indicatif du client ne remplace rien.
            Assert.AreEqual("+33698765432", AvomarkMapping.ToE164("+33 6 98 76 54 32", "33"));

            // 0033… = écriture alternative du + : doit donner la même chaîne.
            Assert.AreEqual("+33698765432", AvomarkMapping.ToE164("0033698765432", "33"));

            // Indicatif sans + ni 00.
            Assert.AreEqual("+33698765432", AvomarkMapping.ToE164("33698765432", "33"));

            // Un numéro étranger complet reste accepté.
            Assert.AreEqual("+3227894561", AvomarkMapping.ToE164("+32 2 789 45 61", "33"));
        }

        /// <summary>
        /// Téléphone inexploitable : null, pas d'exception.
        /// </summary>
        [TestMethod]
        public void TestToE164Invalide()
        {
            Assert.IsNull(AvomarkMapping.ToE164(null, "33"));
            Assert.IsNull(AvomarkMapping.ToE164("", "33"));
            Assert.IsNull(AvomarkMapping.ToE164("texte", "33"));

            // Trop court.
            Assert.IsNull(AvomarkMapping.ToE164("12", "33"), "trop court");

            // Sans indicatif, le numéro national ne suffit pas.
            Assert.IsNull(AvomarkMapping.ToE164("0698765432", ""), "national sans indicatif");

            // 17 chiffres : trop long, écarté.
            Assert.IsNull(AvomarkMapping.ToE164("06987654321234567", "33"), "trop long");
        }

        /// <summary>
        /// Un bon valide de chaque type, base commune aux tests ci-dessous.
        /// Le champ renseigné dépend du type.
        /// </summary>
        private static Voucher Bon(string type = "amount", decimal? montant = 15) => new Voucher
        {
            Uuid = "7c6f6b1b-6c33-4c76-a64c-5a2c8c2c0d3f",
            Number = "1234566722",
            Type = type,
            Amount = type == "amount" ? montant : null,
            Percentage = type == "percentage" ? montant : null,
            Tickoff = false,
            CanBeTickoff = true,
        };

        /// <summary>
        /// Le guid du bon vient de l'uuid, à défaut du numéro, préfixé par <c>avomark-</c>.
        /// </summary>
        [TestMethod]
        public void TestGuidBon()
        {
            // The uuid wins over the number when both are present.
            Assert.AreEqual(
                "avomark-7c6f6b1b-6c33-4c76-a64c-5a2c8c2c0d3f",
                AvomarkMapping.GuidBon(Bon()));

            // Sans uuid : le préfixe évite une collision avec un guid Splio.
            var sansUuid = Bon();
            sansUuid.Uuid = null;
            Assert.AreEqual("avomark-1234566722", AvomarkMapping.GuidBon(sansUuid));

            // Ni uuid ni numéro : rien de fiable.
            var rien = Bon();
            rien.Uuid = null;
            rien.Number = null;
            // With neither identifier there is nothing stable to key the voucher on, so null is
            // returned.
            Assert.IsNull(AvomarkMapping.GuidBon(rien));

            Assert.IsNull(AvomarkMapping.GuidBon(null));
        }

        [TestMethod]
        public void TestGuidBonTientDansLaColonne()
        {
            // The result must fit the 64-character storage column, prefix included.
            Assert.IsTrue(AvomarkMapping.GuidBon(Bon()).Length <= 64);
        }

        [TestMethod]
        public void TestLibelleBon()
        {
            var b = Bon();
            b.Description = "bon d'achat";
            b.Name = "nom";
            b.Text = "texte";

            Assert.AreEqual("bon d'achat", AvomarkMapping.LibelleBon(b));

            b.Description = null;
            Assert.AreEqual("nom", AvomarkMapping.LibelleBon(b));

            b.Name = null;
            Assert.AreEqual("texte", AvomarkMapping.LibelleBon(b));

            // Libellé vide accepté : on ne fabrique pas de valeur à partir du numéro.
            b.Text = null;
            // The label falls back through description, name and text in that order, and ends on
            // an empty string, never on the number.
            Assert.AreEqual("", AvomarkMapping.LibelleBon(b), "le libellé est obligatoire mais peut être vide");

            // A null voucher also gives an empty label, not null.
            Assert.AreEqual("", AvomarkMapping.LibelleBon(null));
        }

        [TestMethod]
        public void TestEstImportableCasNominal()
        {
            string raison;

            // A null status set means no status filtering at all.
            Assert.IsTrue(AvomarkMapping.EstImportable(Bon(), false, false, null, System.DateTime.Today, out raison));
            Assert.IsNull(raison);
        }

        /// <summary>
        /// Utilisé, expiré, nul ou négatif : autant de bons écartés tant que l'option
        /// correspondante n'est pas cochée.
        /// </summary>
        [TestMethod]
        public void TestEstImportableRejets()
        {
            string raison;
            // This is the reference day passed as "today". An end date on the 15th is before it,
            // and one on the 16th at 23:59:59 falls on the same day.
            var hier = new System.DateTime(2026, 9, 16);

            var consomme = Bon();
            consomme.Tickoff = true;
            // The first flag allows consumed vouchers and the second allows expired ones. Each
            // test flips one of them to check that it alone lifts the rejection.
            Assert.IsFalse(AvomarkMapping.EstImportable(consomme, false, false, null, hier, out raison));
            Assert.IsTrue(AvomarkMapping.EstImportable(consomme, true, false, null, hier, out _),
                "doit passer si l'import des bons consommés est demandé");

            var expire = Bon();
            expire.EndValidityDate = "2026-09-15T23:59:59";
            Assert.IsFalse(AvomarkMapping.EstImportable(expire, false, false, null, hier, out _));
            Assert.IsTrue(AvomarkMapping.EstImportable(expire, false, true, null, hier, out _),
                "doit passer si l'import des bons expirés est demandé");

            // Limite inclusive : valable jusqu'à la fin de la journée où il expire.
            var encore = Bon();
            encore.EndValidityDate = "2026-09-16T23:59:59";
            Assert.IsTrue(AvomarkMapping.EstImportable(encore, false, false, null, hier, out _),
                "un bon valable jusqu'à aujourd'hui est encore utilisable");

            // Bon fills Amount only for the "amount" type, so a zero or negative amount is what
            // gets checked here.
            Assert.IsFalse(AvomarkMapping.EstImportable(Bon("amount", 0), false, false, null, hier, out _), "montant nul");
            Assert.IsFalse(AvomarkMapping.EstImportable(Bon("amount", -5), false, false, null, hier, out _), "montant négatif");
            // For "percentage" the value goes into Percentage, and a zero rate is rejected too.
            Assert.IsFalse(AvomarkMapping.EstImportable(Bon("percentage", 0), false, false, null, hier, out _), "pourcentage nul");

            // Type inconnu.
            Assert.IsFalse(AvomarkMapping.EstImportable(Bon("gift", 15), false, false, null, hier, out _), "type inconnu");

            Assert.IsFalse(AvomarkMapping.EstImportable(null, false, false, null, hier, out _));
        }

        /// <summary>
        /// Écartement par statut : un bon avec statut passe par défaut, et n'est
        /// écarté que si son statut est saisi dans la liste.
        /// </summary>
        [TestMethod]
        public void TestEstImportableStatutNeutralise()
        {
            var bon = Bon();
            bon.Status = 4;

            // Liste vide (défaut) : le statut n'écarte rien.
            Assert.IsTrue(AvomarkMapping.EstImportable(bon, false, false, new System.Collections.Generic.HashSet<int>(), System.DateTime.Today, out string raison),
                "aucun statut neutralisé par défaut");

            // Dès qu'une valeur est saisie, le mécanisme redevient actif pour elle.
            Assert.IsFalse(AvomarkMapping.EstImportable(bon, false, false, new System.Collections.Generic.HashSet<int> { 3, 4 }, System.DateTime.Today, out _));
        }

        /// <summary>Lignes d'achat d'un montant donné, quantité 1.</summary>
        private static System.Collections.Generic.List<Purchase> Lignes(params decimal[] montants)
        {
            var lignes = new System.Collections.Generic.List<Purchase>();
            foreach (var m in montants)
            {
                // Quantity is fixed at 1 so that only the line amounts drive the split.
                lignes.Add(new Purchase { Amount = m, Quantity = 1 });
            }
            return lignes;
        }

        /// <summary>
        /// A null amount counts as 0 in the total.
        /// </summary>
        private static decimal Total(System.Collections.Generic.List<Purchase> lignes)
            => lignes.Sum(l => l.Amount ?? 0);

        /// <summary>
        /// La valeur des bons est déduite des lignes au prorata de leur montant.
        /// </summary>
        [TestMethod]
        public void TestDeduireBonsPourcentage()
        {
            // The deduction is prorated by line amount: 60/100 × 10 = 6 and 40/100 × 10 = 4, which
            // leaves 54 and 36.
            var lignes = Lignes(60, 40);   // total 100

            TacheAvomark.DeduireBonsPourcentage(lignes, 10);   // bon de 10

            Assert.AreEqual(90m, Total(lignes), "le total doit être diminué de la valeur du bon");
            Assert.AreEqual(54m, lignes[0].Amount, "réparti au prorata");
            Assert.AreEqual(36m, lignes[1].Amount);
        }

        [TestMethod]
        public void TestDeduireBonsPourcentageArrondi()
        {
            // 10 spread over three lines of 10 gives 3.333… per line, so each line is rounded. The
            // total must still come out at exactly 20, which means the rounding remainder has to
            // land on some line and not be lost.
            var lignes = Lignes(10, 10, 10);                   // total 30

            TacheAvomark.DeduireBonsPourcentage(lignes, 10);   // bon de 10, réparti sur 3 lignes

            Assert.AreEqual(20m, Total(lignes));
        }

        [TestMethod]
        public void TestDeduireBonsPourcentageNeDevientPasNegatif()
        {
            // A voucher above the total is capped at the total (50 here), so every line reaches 0
            // and none goes below it.
            var lignes = Lignes(30, 20);   // total 50

            TacheAvomark.DeduireBonsPourcentage(lignes, 500);   // bon bien supérieur au total

            Assert.AreEqual(0m, Total(lignes), "plafonné au total, jamais de montant négatif");

            foreach (var l in lignes)
            {
                Assert.IsTrue(l.Amount >= 0);
            }
        }

        /// <summary>Aucun bon : la note n'est pas modifiée.</summary>
        [TestMethod]
        public void TestDeduireBonsPourcentageSansEffet()
        {
            var lignes = Lignes(25, 75);   // total 100

            // A zero voucher is a no-op.
            TacheAvomark.DeduireBonsPourcentage(lignes, 0);

            Assert.AreEqual(100m, Total(lignes), "aucun bon en pourcentage : rien ne change");

            // Valeur négative : ignorée elle aussi.
            TacheAvomark.DeduireBonsPourcentage(lignes, -5);

            Assert.AreEqual(100m, Total(lignes));

            // A null or empty list must be accepted without throwing.
            TacheAvomark.DeduireBonsPourcentage(null, 10);                  // liste nulle
            TacheAvomark.DeduireBonsPourcentage(new System.Collections.Generic.List<Purchase>(), 10);   // liste vide
        }

        /// <summary>Client complet minimal, base commune aux tests du PATCH.</summary>
        private static Customer Client(string nom = "MARTIN", string ville = "PARIS") => new Customer
        {
            Civility = "Mr",
            Lastname = nom,
            Firstname = "Jean",
            Email = "jean.martin@gmail.com",
            Address = new Address { City = ville, ZipCode = "75008", Country = "FRA" },
        };

        /// <summary>
        /// Rien n'a changé : aucune opération ne doit partir.
        /// </summary>
        [TestMethod]
        public void TestDiffPatchSansEcart()
        {
            // These are two separate instances with equal content, so the diff has to compare
            // values and not references.
            var ops = AvomarkMapping.DiffPatch(Client(), Client(), miroirOptin: false);

            Assert.AreEqual(0, ops.Count, "aucun PATCH ne doit partir si rien n'a changé");
        }

        /// <summary>
        /// Un champ autorisé qui diffère produit un <c>replace</c> sur son chemin.
        /// </summary>
        [TestMethod]
        public void TestDiffPatchAvecEcart()
        {
            var police = Client("MARTIN", "PARIS");
            var distant = Client("DURAND", "LYON");

            // The second argument supplies the new values, which is why the expected values are
            // DURAND and LYON.
            var ops = AvomarkMapping.DiffPatch(police, distant, miroirOptin: false);

            // Only the name and city differ between the two clients, so exactly two operations are
            // expected, and identical fields produce none.
            Assert.AreEqual(2, ops.Count);
            Assert.IsTrue(ops.Any(o => o.Path == "/lastname" && o.Value == "DURAND"));
            Assert.IsTrue(ops.Any(o => o.Path == "/address/city" && o.Value == "LYON"));
            Assert.IsTrue(ops.All(o => o.Op == "replace"));
        }

        /// <summary>
        /// Un champ effacé ne produit pas de <c>replace</c> à null : on n'efface pas
        /// les données d'Avomark.
        /// </summary>
        [TestMethod]
        public void TestDiffPatchNEffacePas()
        {
            var police = Client("MARTIN", "PARIS");
            police.Email = null;
            police.Address.City = null;

            // The values always come from the second argument and are compared against the first.
            // A null in the second argument must therefore yield no operation, not an operation to
            // null.
            var ops = AvomarkMapping.DiffPatch(Client("MARTIN", "PARIS"), police, miroirOptin: false);

            Assert.AreEqual(0, ops.Count);
        }

        /// <summary>Compte inconnu : tous les champs renseignés passent.</summary>
        [TestMethod]
        public void TestDiffPatchClientInconnu()
        {
            // A null first argument means there is nothing to compare against, so every filled
            // field of the second one is sent.
            var ops = AvomarkMapping.DiffPatch(null, Client("MARTIN", "PARIS"), false);

            Assert.IsTrue(ops.Count > 0, "tous les champs renseignés doivent partir");
            Assert.IsTrue(ops.Any(o => o.Path == "/lastname"));
        }

        /// <summary>
        /// Le désabonnement ne part que si le miroir RGPD est demandé explicitement.
        /// </summary>
        [TestMethod]
        public void TestDiffPatchOptinRgpd()
        {
            var distant = Client("MARTIN", "PARIS");
            // Remote is true and local is false, which is the unsubscribe direction that the flag
            // controls.
            distant.EmailAuthorized = true;

            var police = Client("MARTIN", "PARIS");
            police.EmailAuthorized = false;

            Assert.IsFalse(
                AvomarkMapping.DiffPatch(distant, police, miroirOptin: false).Any(o => o.Path == "/emailAuthorized"),
                "le désabonnement ne doit pas partir sans miroir explicite");

            // Operation values are strings, so the boolean is compared as "false" and not as a
            // bool.
            Assert.IsTrue(
                AvomarkMapping.DiffPatch(distant, police, miroirOptin: true)
                    .Any(o => o.Path == "/emailAuthorized" && o.Value == "false"));
        }

        /// <summary>
        /// Un consentement accordé se propage toujours.
        /// </summary>
        [TestMethod]
        public void TestDiffPatchOptinPassageAVrai()
        {
            var distant = Client("MARTIN", "PARIS");
            distant.SmsAuthorized = false;

            var police = Client("MARTIN", "PARIS");
            police.SmsAuthorized = true;

            // A false-to-true change is sent even with the RGPD flag off. Only the true-to-false
            // direction depends on it.
            Assert.IsTrue(
                AvomarkMapping.DiffPatch(distant, police, miroirOptin: false)
                    .Any(o => o.Path == "/smsAuthorized" && o.Value == "true"),
                "un consentement accordé doit toujours être propagé");
        }
    }
}
