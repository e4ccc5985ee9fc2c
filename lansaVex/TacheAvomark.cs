/*
 * Runs one scheduled pass that pushes local customers and card-linked sales to a remote API and
 * pulls that API's vouchers back as local bons. Run checks its preconditions, connects, then calls
 * ExporterClients, ExporterVentes and ImporterBons in that order, each only if enabled, OR-ing
 * each returned error flag into OutArgs.IsError. Each flow walks its rows in ascending key order
 * and keeps a resume position in internaldatas through LireRef/EcrireRef. A pass cut short by the
 * time budget (FinExecution from VerifierBudget) or by too many consecutive errors therefore
 * resumes next time. Member-to-remote links live in cachemembre under three prefixes, and the
 * fields _api, _debut and _cpt are shared by all flows of one Run.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using LoadResources;
using solsaVex.ExternalApi;
using ralrifen_GestionStock.Metier.Vente;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using static solsaVex.ExternalApi.AvomarkApi;
#endregion

namespace lansaVex
{
    /// <summary>
    /// Synchronisation Avomark.
    /// 
    /// Trois flux sont traités dans le même passage :
    ///  1. Polaris &gt; Avomark : les clients, en lecture directe sur PostgreSQL pour
    ///     s'appuyer sur les index ; l'API sert à l'écriture.
    ///  2. Polaris &gt; Avomark : les ventes des cartes synchronisées.
    ///  3. Avomark &gt; Polaris : les bons de réduction, source unique, non retournée
    ///     vers Avomark.
    ///     
    /// Le lien Polaris/Avomark est porté par la table CacheMembre (préfixes
    /// avomark, avomark-carte, avomark-nocarte).
    /// Les positions des flux sont portées par la table InternalDatas.
    /// 
    /// Tâche à exécuter sur le terminal logique d'administration.
    /// </summary>
    public class TacheAvomark : CronTacheWithArgs<CronArgsAvomark>
    {
        //--------------------------------------------------------------------------------
        #region               constantes
        //--------------------------------------------------------------------------------

        /// <summary>Préfixe CacheMembre du lien avec la fiche client Avomark</summary>
        internal const string PrefixClient = "avomark";
        /// <summary>Préfixe CacheMembre du lien avec la carte de fidélité Avomark</summary>
        internal const string PrefixCarte = "avomark-carte";
        /// <summary>Préfixe CacheMembre des clients importés sans carte Avomark</summary>
        internal const string PrefixSansCarte = "avomark-nocarte";
        /// <summary>Préfixe de Bon.transac_guid des bons créés par ce connecteur</summary>
        internal const string PrefixBon = "avomark-";

        /// <summary>Clé InternalDatas de la borne de reprise du flux clients</summary>
        internal const string CleClientDate = "avomark_client_date";
        /// <summary>Clé InternalDatas de la borne de reprise du flux clients</summary>
        internal const string CleClientId = "avomark_client_id";
        /// <summary>Clé InternalDatas de la borne de reprise du contrôle de purge clients</summary>
        internal const string ClePurgeDate = "avomark_purge_date";
        /// <summary>Clé InternalDatas de la borne de reprise du flux ventes</summary>
        internal const string CleVenteDate = "avomark_vente_date";
        /// <summary>Clé InternalDatas de la borne de reprise du flux ventes</summary>
        internal const string CleVenteId = "avomark_vente_id";
        /// <summary>Clé InternalDatas de la borne de reprise du flux bons</summary>
        internal const string CleBonDate = "avomark_bon_date";
        /// <summary>Clé InternalDatas de la dernière carte balayée du flux bons</summary>
        internal const string CleBonCarte = "avomark_bon_carte";

        /// <summary>
        /// Date plancher : une borne inférieure ou égale signale une reprise complète.
        /// </summary>
        internal static readonly DateTime DatePlancher = new DateTime(1900, 1, 2);

        #endregion
        //--------------------------------------------------------------------------------
        #region               champs
        //--------------------------------------------------------------------------------

        AvomarkApi _api;
        /// <summary>
        /// UTC instant at which the current Run started; VerifierBudget measures elapsed minutes
        /// from it, so the budget covers the checks, the connection and all three flows together.
        /// </summary>
        DateTime _debut;
        /// <summary>
        /// Counters for the current pass, recreated at the start of every Run and turned into the
        /// one-line summary of OutArgs.Message by Compteurs.Resume.
        /// </summary>
        Compteurs _cpt;

        #endregion
        //--------------------------------------------------------------------------------
        #region               construction
        //--------------------------------------------------------------------------------

        public TacheAvomark()
        { }

        #endregion
        //--------------------------------------------------------------------------------
        #region               exécution
        //--------------------------------------------------------------------------------

        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            // IsError starts false so that each flow below can only raise it through |=; a failed
            // precondition sets it to true through Echec and returns before any flow runs.
            OutArgs.IsError = false;
            // Taken before the checks so a slow connection also consumes the time budget enforced
            // by VerifierBudget.
            _debut = DateTime.UtcNow;
            _cpt = new Compteurs();

            using (ctx.UseLog("Avomark"))
            {
                // The preconditions are tested in order and the first failure stops the run
                // through Echec, before any call to the remote API is made.
                if (!ctx.IsTLR)
                {
                    Echec(ctx, OutArgs, LoadPack.Translate("la tâche doit s'exécuter sur le TLR"));
                    return;
                }
                if (!AvomarkApi.IsEnabled(ctx))
                {
                    Echec(ctx, OutArgs, LoadPack.Translate("Avomark n'est pas activé (paramètre ParamsAvomarkUse)"));
                    return;
                }
                // An empty or null store list fails here; ListeMagasins can still return null
                // later if no entry parses as a number, which each flow then reports as its own
                // error.
                if (_Configuration.Magasins == null || _Configuration.Magasins.Count == 0)
                {
                    Echec(ctx, OutArgs, LoadPack.Translate("aucun magasin sélectionné"));
                    return;
                }
                // The currency is only required when voucher import is on; for example a
                // MonnaieDefaut of "", "0" or "abc" makes GetNoMonnaieDefaut return null and stops
                // the whole run, even when clients and sales are enabled too.
                if (_Configuration.ImportBons && GetNoMonnaieDefaut(ctx) == null)
                {
                    Echec(ctx, OutArgs, LoadPack.Translate("aucune monnaie par défaut n'est définie (import des bons)"));
                    return;
                }

                try
                {
                    // Any exception while building the client from the parameters or while calling
                    // Ping lands in the same catch and is reported as an authentication failure,
                    // ending the run with IsError set.
                    _api = AvomarkApi.CreateFromParams(ctx);
                    _api.Ping();
                    ctx.Logs.Info("Avomark : connexion établie");
                }
                catch (Exception ex)
                {
                    ctx.Logs.Error(ex, "Avomark : échec d'authentification");
                    Echec(ctx, OutArgs, LoadPack.Translate("échec d'authentification"));
                    return;
                }

                // Only a warning: every write site in the flows tests ModeSimulation itself and
                // logs what it would have done instead of doing it.
                if (_Configuration.ModeSimulation)
                {
                    ctx.Logs.Warning("Avomark : MODE SIMULATION, aucune écriture ne sera effectuée");
                }

                try
                {
                    // Paired with RestaureOptimisation in the finally block, so the setting is
                    // restored even when a flow throws.
                    ctx.SetOptimisation();

                    // Each flow returns true when it met an error; the |= keeps an earlier true,
                    // so an error in the client flow still marks the run even if sales and
                    // vouchers go through cleanly.
                    if (_Configuration.ExportClients)
                        OutArgs.IsError |= ExporterClients(ctx);

                    if (_Configuration.ExportVentes)
                        OutArgs.IsError |= ExporterVentes(ctx);

                    if (_Configuration.ImportBons)
                        OutArgs.IsError |= ImporterBons(ctx);
                }
                catch (FinExecution)
                {
                    ctx.Logs.Warning("Avomark : budget de temps atteint, reprise au prochain passage");
                }
                catch (Exception ex)
                {
                    ctx.Logs.Error(ex, "Avomark : arrêt sur erreur");
                    OutArgs.IsError = true;
                }
                finally
                {
                    ctx.RestaureOptimisation();
                }

                // The summary of counters is always followed by the log link; a failed run gets an
                // extra prefix in front of it.
                OutArgs.Message = _cpt.Resume() + " : " + SUlogInfo.GetUlogInfo(ctx.Logs).GetLien();
                if (OutArgs.IsError)
                    OutArgs.Message = LoadPack.Translate("Avomark terminé AVEC erreurs - ") + OutArgs.Message;
            }
        }

        /// <summary>
        /// Used only for the preconditions in Run: it logs the reason, marks the run as failed and
        /// builds a message with no counters, since no flow has run yet.
        /// </summary>
        static void Echec(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs, string raison)
        {
            ctx.Logs.Error("Avomark : " + raison);
            OutArgs.IsError = true;
            OutArgs.Message = LoadPack.Translate("Avomark : ") + raison + " : "
                + SUlogInfo.GetUlogInfo(ctx.Logs).GetLien();
        }

        /// <summary>
        /// A DureeMaxMinutes of zero or less disables the budget. With 30 and a start at 10:00:00,
        /// any call from 10:30:00 on throws FinExecution. It is called before each batch and before
        /// each record, so a record already in progress is finished before the stop.
        /// </summary>
        internal void VerifierBudget()
        {
            if (_Configuration.DureeMaxMinutes > 0
                && (DateTime.UtcNow - _debut).TotalMinutes >= _Configuration.DureeMaxMinutes)
            {
                throw new FinExecution();
            }
        }

        /// <summary>
        /// Marker exception for the time budget; the per-record catch blocks rethrow it ahead of
        /// their generic catch, so a budget stop is never counted as a record error and reaches
        /// Run.
        /// </summary>
        internal class FinExecution : Exception
        { }

        /// <summary>
        /// Plain counters incremented by the three flows; simulated creations, updates and
        /// neutralisations are counted as if they had been done.
        /// </summary>
        internal class Compteurs
        {
            public int ClientsCrees, ClientsMaj, ClientsIgnores, ClientsErreur, ClientsSansCarte;
            public int VentesCreees, VentesIgnorees, VentesErreur;
            public int BonsCrees, BonsIgnores, BonsNeutralises, BonsErreur;
            public int CartesBalayees, CartesInconnues;

            public string Resume()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(LoadPack.StringFormat("Avomark - clients {0} créés / {1} màj / {2} ignorés / {3} err",
                    ClientsCrees, ClientsMaj, ClientsIgnores, ClientsErreur));
                // The count of clients without a card only appears in the summary when at least
                // one client was marked that way in this pass.
                if (ClientsSansCarte > 0)
                    sb.Append(LoadPack.StringFormat(" ({0} sans carte)", ClientsSansCarte));
                sb.Append(LoadPack.StringFormat(" - ventes {0} / {1} ignorées / {2} err", VentesCreees, VentesIgnorees, VentesErreur));
                sb.Append(LoadPack.StringFormat(" - bons {0} créés / {1} ignorés / {2} neutralisés / {3} err",
                    BonsCrees, BonsIgnores, BonsNeutralises, BonsErreur));
                sb.Append(LoadPack.StringFormat(" - {0} cartes balayées ({1} inconnues)", CartesBalayees, CartesInconnues));
                return sb.ToString();
            }
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region               curseurs et identifiants
        //--------------------------------------------------------------------------------

        /// <summary>Instant courant de la base, avec deux minutes de recouvrement</summary>
        internal static DateTime MaintenantBase(ContexteMetier ctx)
        {
            // Database clock, truncated to the second, minus two minutes: 12:00:30.7 gives
            // 11:58:30. It becomes the next cursor after a complete walk, so rows changed during
            // the last two minutes before the walk began are read again on the next pass.
            return ctx.SqlGet<DateTime>("SELECT date_trunc('seconds', now())").AddMinutes(-2);
        }

        /// <summary>Relit une valeur de InternalDatas, créée à la première écriture</summary>
        internal static string LireRef(ContexteMetier ctx, string cle, string defaut)
        {
            // No row for the key yields null: the default is then inserted through the replicator
            // and returned, which gives the later UPDATE of EcrireRef a row to change.
            var res = ctx.SQLReader(string.Format("SELECT data_value FROM internaldatas WHERE data_name = '{0}'", cle));
            if (res == null)
            {
                ctx.SendToReplicateur(new InstSQL(string.Format("INSERT INTO internaldatas (data_name, data_value) VALUES ('{0}', '{1}')", cle, Echappe(defaut))));
                return defaut;
            }
            // The stored value is returned as is; parsing and fallbacks are left to LireRefDate
            // and LireRefLong.
            return (string)res;
        }

        /// <summary>
        /// Écrit une valeur de InternalDatas. Repliquée pour que la restauration d'un
        /// serveur conserve la borne de reprise.
        /// </summary>
        internal static void EcrireRef(ContexteMetier ctx, string cle, string valeur)
        {
            // A plain UPDATE, so it only changes an existing row; the row is created by LireRef
            // the first time its key is read.
            ctx.SendToReplicateur(new InstSQL(string.Format("UPDATE internaldatas SET data_value = '{1}' WHERE data_name = '{0}'", cle, Echappe(valeur))));
        }

        /// <summary>Relit une date, 01/01/1900 si absente ou illisible</summary>
        internal static DateTime LireRefDate(ContexteMetier ctx, string cle)
        {
            DateTime d;
            // A missing key returns the default "1900-01-01", which parses to a date not later
            // than DatePlancher (1900-01-02), so a flow that has never run starts in full resume
            // mode; unparsable text falls back to the same date.
            if (DateTime.TryParse(LireRef(ctx, cle, "1900-01-01"),
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                return d;
            }
            return new DateTime(1900, 1, 1);
        }

        /// <summary>Relit un entier</summary>
        internal static long LireRefLong(ContexteMetier ctx, string cle)
        {
            long v;
            // Missing or non-numeric text gives 0, so a keyset query restarts from ids greater
            // than 0.
            return long.TryParse(LireRef(ctx, cle, "0"), out v) ? v : 0;
        }

        internal static void EcrireRefDate(ContexteMetier ctx, string cle, DateTime date)
        {
            // The text written here must stay parseable by LireRefDate, otherwise the next read
            // falls back to 1900-01-01 and silently switches the flow to a full resume.
            EcrireRef(ctx, cle, StringSQL.FormatSQLDateTime(date));
        }

        static string Echappe(string valeur)
        {
            // Doubles single quotes for an SQL literal, so "a'b" becomes "a''b"; null becomes an
            // empty string.
            return valeur == null ? "" : valeur.Replace("'", "''");
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region               appel API avec relance
        //--------------------------------------------------------------------------------

        /// <summary>Renouvelle l'authentification et conserve le jeton de rafraîchissement</summary>
        void Reauthentifier()
        {
            // Passed as the callback of the retry helper; it authenticates again and then stores
            // the refresh token through SaveRefreshToken.
            _api.Authenticate();
            _api.SaveRefreshToken();
        }

        /// <summary>
        /// Appel d'API relancé sur les coupures réseau, avec réauthentification.
        /// </summary>
        internal T Appel<T>(ContexteMetier ctx, string contexte, Func<T> appel)
        {
            // Hands the call, a label for the log and the configured retry count and delay in
            // milliseconds to AvomarkReseau.AvecRetry together with Reauthentifier. Every API call
            // of this class goes through one of the two Appel overloads except Ping in Run and the
            // calls inside Reauthentifier.
            return AvomarkReseau.AvecRetry(appel, ctx, contexte,
                _Configuration.NbRetryReseau, _Configuration.DelaiRetryMs,
                Reauthentifier);
        }

        /// <summary>Appel d'API sans valeur de retour, relancé sur les coupures réseau</summary>
        internal void Appel(ContexteMetier ctx, string contexte, Action appel)
        {
            // Same path as the generic overload, for calls whose result is not used.
            AvomarkReseau.AvecRetry(appel, ctx, contexte,
                _Configuration.NbRetryReseau, _Configuration.DelaiRetryMs,
                Reauthentifier);
        }

        /// <summary>Liste des magasins au format SQL, ou null si elle est vide ou invalide</summary>
        internal string ListeMagasins()
        {
            // Builds the content of the SQL IN clause from the configured store ids: [" 12", "x",
            // "7"] gives "12,7". Entries that do not parse as long are dropped, and if none
            // remains the result is null, which both export flows treat as an error.
            if (_Configuration.Magasins == null || _Configuration.Magasins.Count == 0)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (string s in _Configuration.Magasins)
            {
                long id;
                if (long.TryParse((s ?? "").Trim(), out id))
                {
                    if (sb.Length > 0)
                        sb.Append(',');
                    sb.Append(id);
                }
            }
            return sb.Length == 0 ? null : sb.ToString();
        }

        /// <summary>Monnaie par défaut du poste, null si aucune</summary>
        internal static long? GetNoMonnaieDefaut(ContexteMetier ctx)
        {
            // "5" gives 5, while "", "0", "-3" or "abc" give null; Run and ImporterBons both stop
            // the voucher import on null.
            string defaut = ctx.UserParams.LocalComportement.MonnaieDefaut;
            if (string.IsNullOrEmpty(defaut)) return null;
            long v;
            return long.TryParse(defaut, out v) && v > 0 ? (long?)v : null;
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region               flux clients
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Expression de la date de modification d'un client, lisible sur la fiche,
        /// la famille client et l'adresse.
        /// </summary>
        const string ExprTRef =
            "date_trunc('seconds', GREATEST(m.t_lastmaj, m.t_lastmodif, fc.t_lastmaj, ad.t_lastmaj))";

        /// <summary>
        /// Requête des clients à exporter. Le périmètre est le magasin de la famille client.
        /// </summary>
        const string SelectClient = @"
SELECT m.no_membre, m.nom, m.prenom, m.sexe, m.mail, m.tel1, m.tel2,
       m.jj1, m.mm1, m.aa1, fc.date_create,
       ad.adresse1, ad.adresse2, ad.adresse3, ad.code_postal, ad.ville, p.pays, p.codeiso,
       EXISTS (SELECT 1 FROM clidiffusionlien cd
               WHERE cd.no_membre = m.no_membre AND cd.no_clidiffusion = 32768),
       EXISTS (SELECT 1 FROM clidiffusionlien cd
               WHERE cd.no_membre = m.no_membre AND cd.no_clidiffusion = 49152),
       (SELECT cm.cle FROM cachemembre cm
        WHERE cm.no_membre = m.no_membre AND cm.prefix = '" + PrefixClient + @"' LIMIT 1),
       (SELECT cm.cle FROM cachemembre cm
        WHERE cm.no_membre = m.no_membre AND cm.prefix = '" + PrefixCarte + @"' LIMIT 1),
       (SELECT cm.cle FROM cachemembre cm
        WHERE cm.no_membre = m.no_membre AND cm.prefix = '" + PrefixSansCarte + @"' LIMIT 1),
       {0}
FROM membre AS m
LEFT JOIN familleclient AS fc USING(no_familleclient)
LEFT JOIN adresses AS ad ON (ad.no_adresses = fc.no_adresses)
LEFT JOIN pays AS p ON (p.no_pays = ad.no_pays)
WHERE fc.no_magasin IN ({1}) AND m.quarantaine = 0 ";

        /// <summary>
        /// Parcourt les membres par clé composite (date de modification, no_membre)
        /// croissante, par lots de TailleLotClients.
        /// </summary>
        bool ExporterClients(ContexteReplicateur ctx)
        {
            // Returns true when any error occurred; the cursor keys are CleClientDate and
            // CleClientId, with the date written by EcrireRefDate and the id as plain text.
            bool erreur = false;
            string magasins = ListeMagasins();
            if (magasins == null)
            {
                // Reported as an error of the flow, without reading or changing any cursor.
                ctx.Logs.Error("Avomark clients : périmètre de magasins vide ou invalide");
                return true;
            }

            // A full resume is requested by setting RepriseClients later than the last run without
            // errors; it only applies once, since after a successful run the parameter is no
            // longer later, and a run with errors finds the cursor at the floor (pass under way)
            // or later than the request (pass finished).
            DateTime curseurAvant = LireRefDate(ctx, CleClientDate);
            // Example: the last clean run was on day D and RepriseClients is set to D+1 while the
            // cursor is at D. The cursor is later than the floor and earlier than D+1, so it is
            // reset. While the full walk is under way the cursor stays at the floor and the test
            // fails, so the reset is not repeated.
            bool reprise = _Configuration.RepriseClients > LastExecutionWithoutErrorBase
                && curseurAvant > DatePlancher && curseurAvant < _Configuration.RepriseClients;
            // Taken before the walk, so rows modified while the walk runs stay at or after the
            // final cursor and are read again next time.
            DateTime maintenant = MaintenantBase(ctx);

            if (reprise)
            {
                ctx.Logs.Info("Avomark clients : reprise complète demandée");
                // 1900-01-01 is not later than DatePlancher, so the reads just below switch to
                // full resume mode.
                EcrireRefDate(ctx, CleClientDate, new DateTime(1900, 1, 1));
                EcrireRef(ctx, CleClientId, "0");
            }

            // Read again after the optional reset, so the values used for the walk are the ones
            // just written.
            DateTime curseurDate = LireRefDate(ctx, CleClientDate);
            long curseurId = LireRefLong(ctx, CleClientId);
            // Full resume walks by no_membre alone and keeps only the id as cursor; incremental
            // mode walks by (modification time, no_membre) and keeps both.
            bool modeReprise = curseurDate <= DatePlancher;

            ctx.Logs.Info(string.Format("Avomark clients : mode {0}, reprise à ({1}, {2})",
                modeReprise ? "reprise complète" : "incrémental",
                StringSQL.FormatSQLDateTime(curseurDate), curseurId));

            // Diagnostic only in simulation: it lists the civilities the remote side accepts next
            // to the configured ones.
            if (_Configuration.ModeSimulation)
                JournaliserCivilites(ctx);

            // Deletions are only forwarded in incremental mode; during a full resume the purge
            // bound is left where it is.
            if (!modeReprise && _Configuration.DesactiverSupprimes)
                erreur |= DesactiverClientsSupprimes(ctx);

            // ParcourirClients moves the cursor through the ref parameters and returns true only
            // when the walk reached the end of the data.
            bool termine = ParcourirClients(ctx, magasins, modeReprise,
                ref curseurDate, ref curseurId, ref erreur);

            // A simulation writes no cursor, so that the next real run sends what it only read.
            if (termine && !_Configuration.ModeSimulation)
            {
                // The jump to maintenant with id 0 ends a full resume, since the date is now later
                // than the floor. In incremental mode it moves the bound past rows whose cursor
                // was kept per batch.
                EcrireRefDate(ctx, CleClientDate, maintenant);
                EcrireRef(ctx, CleClientId, "0");
                ctx.Logs.Info("Avomark clients : parcours terminé");
            }
            return erreur;
        }

        /// <summary>
        /// Journalise les civilités admises par Avomark et celles configurées.
        /// </summary>
        void JournaliserCivilites(ContexteReplicateur ctx)
        {
            // A failing call only gives a warning, so the diagnostic never stops the client flow.
            try
            {
                string brut = Appel(ctx, "GetCivilites", () => _api.GetCivilitesBrut());
                // The raw answer is cut to 1000 characters before logging.
                ctx.Logs.Info(string.Format("Avomark : civilités admises = {0}", AvomarkMapping.Tronquer(brut, 1000)));
                ctx.Logs.Info(string.Format("Avomark : civilités configurées = {0} / {1}",
                    _Configuration.CiviliteHomme, _Configuration.CiviliteFemme));
            }
            catch (Exception ex)
            {
                ctx.Logs.Warning(string.Format("Avomark : référentiel des civilités illisible ({0})", ex.Message));
            }
        }

        /// <summary>
        /// Parcours par lots. Le curseur est écrit à la fin de chaque lot. Une fiche en
        /// erreur est comptée et le parcours continue ; le comptage d'erreurs
        /// consécutives borne l'abandon.
        /// </summary>
        bool ParcourirClients(ContexteReplicateur ctx, string magasins, bool modeReprise,
            ref DateTime curseurDate, ref long curseurId, ref bool erreur)
        {
            // traites counts records for LimiteTest; consecutives counts errors since the last
            // success and is reset by every successful record.
            int traites = 0;
            int consecutives = 0;
            bool complet = false;
            // Guards against a zero or negative setting, which would fetch nothing and report the
            // walk as complete at once.
            int taille = Math.Max(1, _Configuration.TailleLotClients);

            // Reads use a separate connection obtained from ctx and disposed at the end of the
            // walk, while writes go through ctx itself.
            using (ContexteMetier lecture = ctx.GetNewConnexion())
            {
                List<LigneClient> lignes;
                do
                {
                    // Checked before each query, so a budget stop between batches leaves the
                    // cursor written after the previous batch.
                    VerifierBudget();
                    lignes = new List<LigneClient>(taille);
                    // The query is rebuilt from the updated cursor for every batch (keyset paging,
                    // no OFFSET), so rows already handled are never fetched again in the same
                    // walk.
                    string requete = ConstruireRequeteClients(magasins, modeReprise, curseurDate, curseurId, taille);
                    // The whole batch is read into memory before any record is processed.
                    lecture.SqlForEach(requete, d => lignes.Add(LigneClient.Lire(d)));

                    // An empty batch means the cursor is past the last row; the walk is complete.
                    if (lignes.Count == 0)
                    {
                        complet = true;
                        break;
                    }

                    foreach (LigneClient ligne in lignes)
                    {
                        VerifierBudget();
                        try
                        {
                            // An exception from the create, update or link calls is caught below
                            // and counted, and the walk goes on with the next record.
                            TraiterClient(ctx, ligne);
                            consecutives = 0;
                        }
                        catch (FinExecution)
                        {
                            // Rethrown so the budget stop reaches Run instead of being counted as
                            // a client error.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            ctx.Logs.Error(ex, "Avomark client " + ligne.NoMembre);
                            _cpt.ClientsErreur++;
                            erreur = true;
                            consecutives++;
                            // With MaxErreursConsecutives at 5, the fifth failure in a row ends
                            // the phase, and any success in between resets the count. With 0 or
                            // less the first failure already ends it, since 1 >= 0.
                            if (consecutives >= _Configuration.MaxErreursConsecutives)
                            {
                                ctx.Logs.Error(string.Format("Avomark clients : {0} erreurs consécutives, abandon de la phase", consecutives));
                                // The failing record that triggered the abort has not moved the
                                // cursor, so it is read again on the next pass; earlier failures
                                // of the run did move it.
                                EcrireCurseurClients(ctx, modeReprise, curseurDate, curseurId);
                                return false;
                            }
                        }

                        // Reached for successful and failed records alike, apart from the abort
                        // case above, so one bad record does not block the walk; it is retried
                        // only when its data changes again.
                        curseurId = ligne.NoMembre;
                        curseurDate = ligne.TRef;
                        traites++;

                        // LimiteTest of zero or less disables the limit; with 10 the walk stops
                        // after ten records.
                        if (_Configuration.LimiteTest > 0 && traites >= _Configuration.LimiteTest)
                        {
                            ctx.Logs.Warning(string.Format("Avomark clients : limite de test de {0} atteinte", _Configuration.LimiteTest));
                            EcrireCurseurClients(ctx, modeReprise, curseurDate, curseurId);
                            // Returning false keeps ExporterClients from moving the cursor to
                            // maintenant, so the next pass continues after the last record
                            // handled.
                            return false;
                        }
                    }

                    // The cursor is saved once per batch: after a budget stop in the middle of a
                    // batch, the records of that batch handled so far are read again. They then
                    // find their link in cachemembre and go through the update path.
                    EcrireCurseurClients(ctx, modeReprise, curseurDate, curseurId);
                }
                while (lignes.Count >= taille);
                // Reached when the loop ends on a short batch; the empty-batch case sets complet
                // before its break.
                complet = true;
            }

            return complet;
        }

        /// <summary>
        /// In full resume only the id is saved: the date stays at the floor, so the next pass also
        /// stays in full resume mode until the walk completes.
        /// </summary>
        void EcrireCurseurClients(ContexteMetier ctx, bool modeReprise, DateTime curseurDate, long curseurId)
        {
            // A simulation leaves the cursor where it was.
            if (_Configuration.ModeSimulation)
                return;
            EcrireRef(ctx, CleClientId, curseurId.ToString());
            if (!modeReprise)
                EcrireRefDate(ctx, CleClientDate, curseurDate);
        }

        static string ConstruireRequeteClients(string magasins, bool modeReprise, DateTime curseurDate, long curseurId, int taille)
        {
            // {0} appends the modification time expression as the last selected column, read as
            // TRef; {1} is the store list built by ListeMagasins.
            string colonnes = string.Format(SelectClient, ExprTRef, magasins);
            if (modeReprise)
            {
                // Full resume: order and bound on no_membre alone, so rows are visited whatever
                // their modification time.
                return colonnes + string.Format(" AND m.no_membre > {0} ORDER BY m.no_membre LIMIT {1}",
                    curseurId, taille);
            }

            string borne = StringSQL.FormatSQLDateTime(curseurDate);
            // Example with cursor (10:00:05, 42): rows modified after 10:00:05, or at 10:00:05
            // exactly with a number above 42. Rows sharing the same second are thus never skipped
            // or repeated, which needs the seconds truncation shared by the filter and the
            // ordering.
            return colonnes + string.Format(" AND ({0} > '{1}' OR ({0} = '{1}' AND m.no_membre > {2})) ORDER BY {0}, m.no_membre LIMIT {3}",
                ExprTRef, borne, curseurId, taille);
        }

        /// <summary>Crée ou met à jour un client et persiste le lien dès la réussite</summary>
        void TraiterClient(ContexteReplicateur ctx, LigneClient ligne)
        {
            // The payload is built first, since both the exportability test and the create or
            // update paths work on it.
            Customer client = ConstruireCustomer(ligne);

            string raison;
            // A record refused by the mapping is counted as ignored with a warning giving the
            // reason, and nothing is sent.
            if (!AvomarkMapping.EstExportable(client, out raison))
            {
                _cpt.ClientsIgnores++;
                ctx.Logs.Warning(string.Format("Avomark client {0} : non exportable ({1})", ligne.NoMembre, raison));
                return;
            }
            // Without e-mail and mobile, and with ExclureSansContact on, the record is counted as
            // ignored without any log.
            if (_Configuration.ExclureSansContact && string.IsNullOrEmpty(client.Email) && string.IsNullOrEmpty(client.Mobile))
            {
                _cpt.ClientsIgnores++;
                return;
            }

            // Remote id taken from the cachemembre link under PrefixClient, read by the client
            // query.
            string avomarkId = ligne.AvomarkId;

            // Sans lien en cache, le code Avomark permet de retrouver un client déjà
            // exporté, ce qui empêche de recréer un compte en doublon.
            if (string.IsNullOrEmpty(avomarkId))
                avomarkId = RetrouverParCode(ctx, ligne);

            // Still no id after the lookup by code: the member is created on the remote side.
            if (string.IsNullOrEmpty(avomarkId))
            {
                CreerClient(ctx, ligne, client);
                return;
            }

            // With an id, the record goes through the diff-based update, which may also recreate a
            // client deleted on the remote side.
            MettreAJourClient(ctx, ligne, client, avomarkId);
        }

        /// <summary>
        /// Retrouve la fiche Avomark à partir du No_Membre transmis en Code. Ne trouve
        /// pas un client jamais synchronisé.
        /// </summary>
        string RetrouverParCode(ContexteReplicateur ctx, LigneClient ligne)
        {
            // The member number is the Code sent by ConstruireCustomer, which is what makes this
            // lookup match.
            string code = ligne.NoMembre.ToString();
            var existant = Appel(ctx, "GetCustomerByCode " + code, () => _api.GetCustomerByCode(code));
            // No remote record, or one without Id, returns null and sends the member to creation.
            if (existant == null || existant.Id == null) return null;

            string id = existant.Id.Value.ToString();
            ctx.Logs.Warning(string.Format("Avomark client {0} : correspondance reconstruite depuis le code Avomark", ligne.NoMembre));

            if (!_Configuration.ModeSimulation)
            {
                // The links are written at once, so later passes read the id from cachemembre
                // instead of calling the lookup again.
                AvomarkLien.Ecrire(ctx, ligne.NoMembre, PrefixClient, id);
                // Only the first card of the remote record is linked.
                if (existant.Cards != null && existant.Cards.Length > 0)
                    AvomarkLien.Ecrire(ctx, ligne.NoMembre, PrefixCarte, existant.Cards[0]);
            }
            return id;
        }

        /// <summary>
        /// Creates the remote client, links it and, when a card was asked for, links that card or
        /// marks the member as having none.
        /// </summary>
        void CreerClient(ContexteReplicateur ctx, LigneClient ligne, Customer client)
        {
            if (_Configuration.ModeSimulation)
            {
                // In simulation the creation is only logged and counted; no card logic or link
                // write follows.
                ctx.Logs.Info(string.Format("Avomark client {0} : serait créé", ligne.NoMembre));
                _cpt.ClientsCrees++;
                return;
            }

            // A card is asked for only when CreerCarteVirtuelle is on and the member has no
            // PrefixSansCarte link, which is what CarteRefusee tests.
            bool carte = _Configuration.CreerCarteVirtuelle && !ligne.CarteRefusee;
            string typeCarte = carte ? LotCarte() : null;
            // A null typeCarte creates the client without asking for a card.
            var cree = Appel(ctx, "CreateCustomer " + ligne.NoMembre, () => _api.CreateCustomer(client, typeCarte));
            // The exception is counted as a client error by ParcourirClients; no link is written
            // for this member.
            if (cree == null || cree.Id == null)
                throw new Exception("Avomark n'a pas retourné d'identifiant pour le client " + ligne.NoMembre);

            // The link is written right after creation, so if a later step of this method fails,
            // the next pass updates the existing client instead of creating a second one.
            AvomarkLien.Ecrire(ctx, ligne.NoMembre, PrefixClient, cree.Id.Value.ToString());
            _cpt.ClientsCrees++;

            // Without a card request the work ends here; the member keeps only the client link.
            if (!carte)
                return;

            // The first non-empty card number is linked, then sent by SMS when that option is on.
            if (cree.Cards != null && cree.Cards.Length > 0 && !string.IsNullOrEmpty(cree.Cards[0]))
            {
                AvomarkLien.Ecrire(ctx, ligne.NoMembre, PrefixCarte, cree.Cards[0]);
                EnvoyerCarteSms(ctx, ligne, cree.Cards[0]);
                return;
            }

            // Tenant sans lot de carte ouvert : le client existe sans carte
            MarquerSansCarte(ctx, ligne, "aucune carte attribuée à la création (aucun lot du magasin ouvert à l'attribution automatique)");
        }

        /// <summary>
        /// Valeur attendue par CreateCustomer pour le lot de carte. "onlyPhysical" et
        /// "physicalOrVirtual" sont reconnus sans tenir compte de la casse ; toute autre
        /// valeur retombe sur "onlyVirtual".
        /// </summary>
        string LotCarte()
        {
            // Null and surrounding spaces are tolerated: " ONLYPHYSICAL " gives "onlyPhysical",
            // while null or "other" give "onlyVirtual".
            string v = (_Configuration.TypeCarteAvomark ?? "").Trim();
            if (string.Equals(v, "onlyPhysical", StringComparison.OrdinalIgnoreCase)) return "onlyPhysical";
            if (string.Equals(v, "physicalOrVirtual", StringComparison.OrdinalIgnoreCase)) return "physicalOrVirtual";
            return "onlyVirtual";
        }

        /// <summary>
        /// Envoi de la carte virtuelle par SMS au client. Best-effort : un échec est
        /// journalisé mais ne remet pas en cause l'exportation du client.
        /// </summary>
        void EnvoyerCarteSms(ContexteReplicateur ctx, LigneClient ligne, string numeroCarte)
        {
            // Nothing is sent unless EnvoyerCarteParSMS is on and a mobile number can be built.
            if (!_Configuration.EnvoyerCarteParSMS)
                return;
            // Same mobile as in the payload: Tel2 in E.164 form, otherwise Tel1.
            string mobile = ligne.MobileE164(_Configuration.IndicatifParDefaut);
            if (string.IsNullOrEmpty(mobile))
                return;
            try
            {
                // Any exception after the retries is turned into a warning, and the client stays
                // counted as created.
                Appel(ctx, "SendVirtualCard " + numeroCarte, () => _api.SendVirtualCard(numeroCarte, mobile));
            }
            catch (Exception ex)
            {
                ctx.Logs.Warning(string.Format("Avomark client {0} : envoi de la carte par SMS impossible ({1})", ligne.NoMembre, ex.Message));
            }
        }

        /// <summary>
        /// Returns true only when the remote record found by member code has at least one card,
        /// whose first number is then linked; lookup errors become a warning and return false.
        /// </summary>
        bool RattacherCarteExistante(ContexteReplicateur ctx, LigneClient ligne)
        {
            try
            {
                var fiche = Appel(ctx, "GetCustomerByCode " + ligne.NoMembre, () => _api.GetCustomerByCode(ligne.NoMembre.ToString()));
                // A remote record without cards returns false, which leads the caller to mark the
                // member as having no card.
                if (fiche != null && fiche.Cards != null && fiche.Cards.Length > 0)
                {
                    AvomarkLien.Ecrire(ctx, ligne.NoMembre, PrefixCarte, fiche.Cards[0]);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ctx.Logs.Warning(string.Format("Avomark client {0} : lecture de la carte existante impossible ({1})", ligne.NoMembre, ex.Message));
            }
            return false;
        }

        /// <summary>
        /// The PrefixSansCarte link makes CarteRefusee true on later passes, so no more card
        /// attempts are made for this member. Its sales are not exported unless RattraperCarte
        /// finds a card.
        /// </summary>
        void MarquerSansCarte(ContexteReplicateur ctx, LigneClient ligne, string detail)
        {
            _cpt.ClientsSansCarte++;
            ctx.Logs.Warning(string.Format("Avomark client {0} : Avomark refuse la carte, client exporté sans carte (ses ventes ne seront pas remontées) - {1}", ligne.NoMembre, detail));
            // The stored value is the local date of marking; only its presence is tested by the
            // client query.
            if (!_Configuration.ModeSimulation)
                AvomarkLien.Ecrire(ctx, ligne.NoMembre, PrefixSansCarte, DateTime.Now.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Reads the remote record, sends only the differing fields, and may then complete a
        /// missing card.
        /// </summary>
        void MettreAJourClient(ContexteReplicateur ctx, LigneClient ligne, Customer client, string cle)
        {
            // cle is the remote id taken from the link or rebuilt by RetrouverParCode.
            var existant = Appel(ctx, "GetCustomerById " + cle, () => _api.GetCustomerById(cle));

            // A null answer is treated as a record deleted on the remote side: the stale link is
            // removed and CreerClient writes a new one.
            if (existant == null)
            {
                // Fiche supprimée côté Avomark alors que le lien existait : on recrée
                ctx.Logs.Warning(string.Format("Avomark client {0} : identifiant {1} inconnu chez Avomark, recréation", ligne.NoMembre, cle));
                if (!_Configuration.ModeSimulation)
                    AvomarkLien.Supprimer(ctx, ligne.NoMembre, PrefixClient);
                CreerClient(ctx, ligne, client);
                return;
            }

            // Mapping unidirectionnel : aucune valeur Avomark ne remonte dans Polaris
            List<PatchOperation> patchs = AvomarkMapping.DiffPatch(existant, client, _Configuration.MiroirOptin);
            // With no difference nothing is sent and the record counts as ignored, so an unchanged
            // member replayed after a budget stop costs only one read.
            if (patchs.Count == 0)
            {
                _cpt.ClientsIgnores++;
                return;
            }

            // In simulation the update is only logged with its number of changed fields.
            if (_Configuration.ModeSimulation)
            {
                ctx.Logs.Info(string.Format("Avomark client {0} : {1} champ(s) seraient modifiés", ligne.NoMembre, patchs.Count));
                _cpt.ClientsMaj++;
                return;
            }

            // Only the field-level patch operations are sent, not the whole record.
            Appel(ctx, "UpdateCustomer " + cle, () => _api.UpdateCustomer(cle, patchs));
            // Once updated, a member without a local card link, with card creation on and not
            // marked as without card, goes through CompleterCarteManquante.
            _cpt.ClientsMaj++;

            // Complétion si le client existe mais n'a jamais obtenu de carte
            if (string.IsNullOrEmpty(ligne.AvomarkCarte) && _Configuration.CreerCarteVirtuelle && !ligne.CarteRefusee)
                CompleterCarteManquante(ctx, ligne);
        }

        /// <summary>
        /// A card already present on the remote side is linked; otherwise the member is marked as
        /// without card and no new card is asked for.
        /// </summary>
        void CompleterCarteManquante(ContexteReplicateur ctx, LigneClient ligne)
        {
            if (RattacherCarteExistante(ctx, ligne))
                return;

            MarquerSansCarte(ctx, ligne, "client existant sans carte chez Avomark");
        }

        /// <summary>
        /// Désactive chez Avomark les clients mis en quarantaine ou fusionnés dans
        /// Polaris depuis le dernier contrôle. La borne n'avance que sans erreur.
        /// </summary>
        bool DesactiverClientsSupprimes(ContexteReplicateur ctx)
        {
            // Returns true on error; the bound is ClePurgeDate, a missing key giving 1900-01-01,
            // so the first check covers every linked member.
            bool erreur = false;
            DateTime depuis = LireRefDate(ctx, ClePurgeDate);
            // Taken before both queries, so changes made during the check are still after the
            // bound next time.
            DateTime maintenant = MaintenantBase(ctx);
            string borne = StringSQL.FormatSQLDateTime(depuis);
            // Keyed by member number: a member returned by both queries is handled once, the later
            // row overwriting the earlier one.
            Dictionary<long, string> aDesactiver = new Dictionary<long, string>();

            // Linked members in quarantine whose t_lastmodif is at or after the bound.
            ctx.SqlForEach(string.Format(
@"
SELECT cm.no_membre, cm.cle
FROM cachemembre AS cm
JOIN membre AS m ON (m.no_membre = cm.no_membre)
WHERE cm.prefix = '{0}' AND m.quarantaine = 1 AND m.t_lastmodif >= '{1}'", PrefixClient, borne),
                d => aDesactiver[d.GetInt64(0)] = d.GetString(1));

            // Linked members whose number, compared as text, equals vno_interne of a mappage row
            // for table membre changed since the bound.
            ctx.SqlForEach(string.Format(
@"
SELECT cm.no_membre, cm.cle
FROM mappage AS ma
JOIN cachemembre AS cm ON (cm.no_membre::text = ma.vno_interne::text AND cm.prefix = '{0}')
WHERE ma.nomtable = 'membre' AND ma.t_lastmodif >= '{1}'", PrefixClient, borne),
                d => aDesactiver[d.GetInt64(0)] = d.GetString(1));

            // Nothing to forward: the bound moves to maintenant at once.
            if (aDesactiver.Count == 0)
            {
                EcrireRefDate(ctx, ClePurgeDate, maintenant);
                return false;
            }

            ctx.Logs.Info(string.Format("Avomark clients : {0} désactivation(s) à répercuter", aDesactiver.Count));

            foreach (KeyValuePair<long, string> kv in aDesactiver)
            {
                VerifierBudget();
                // A link with an empty remote id is skipped, since there is nothing to delete.
                if (string.IsNullOrEmpty(kv.Value))
                    continue;

                // In simulation the deletion is only logged, and no link is removed.
                if (_Configuration.ModeSimulation)
                {
                    ctx.Logs.Info(string.Format("Avomark client {0} : serait désactivé", kv.Key));
                    continue;
                }

                try
                {
                    string id = kv.Value;
                    bool retirerOptin = _Configuration.RetirerConsentementsALaSuppression;
                    // retirerOptin is passed to DeleteCustomer together with a fixed reason text.
                    Appel(ctx, "DeleteCustomer " + id, () => _api.DeleteCustomer(id, retirerOptin, "Supprime dans Polaris"));
                    // All three links are removed, so the member no longer matches the queries
                    // above or the card link read by the sales query.
                    AvomarkLien.Supprimer(ctx, kv.Key, PrefixClient);
                    AvomarkLien.Supprimer(ctx, kv.Key, PrefixCarte);
                    AvomarkLien.Supprimer(ctx, kv.Key, PrefixSansCarte);
                }
                catch (Exception ex)
                {
                    ctx.Logs.Error(ex, "Avomark client " + kv.Key + " : désactivation");
                    erreur = true;
                }
            }

            // After any error, or in simulation, the bound stays put, so all candidates are looked at
            // again on the next run; those already handled no longer have a link and are no longer
            // returned.
            if (!erreur && !_Configuration.ModeSimulation)
                EcrireRefDate(ctx, ClePurgeDate, maintenant);
            // The bound is left as is after an error, but members already handled have lost their
            // link and are not returned again.
            return erreur;
        }

        /// <summary>Construit l'objet Avomark à partir d'une ligne de base</summary>
        Customer ConstruireCustomer(LigneClient ligne)
        {
            // Builds the remote payload from one query row; texts are trimmed, cut to the mapping
            // limits or set to null when blank.
            string indicatif = _Configuration.IndicatifParDefaut;
            // A null result leaves the three birthday fields null; otherwise they are zero-padded,
            // so day 5 of month 3 gives "05" and "03".
            DateTime? naissance = AvomarkMapping.DateNaissance(ligne.Jour, ligne.Mois, ligne.Annee);

            // Code carries the member number, which RetrouverParCode and RattraperCarte use to
            // find the record again.
            Customer c = new Customer
            {
                Code = ligne.NoMembre.ToString(),
                Civility = AvomarkMapping.Civilite(ligne.Sexe, _Configuration.CiviliteHomme, _Configuration.CiviliteFemme),
                Lastname = AvomarkMapping.Tronquer(AvomarkMapping.Nom(ligne.Nom), AvomarkMapping.MaxNom),
                Firstname = AvomarkMapping.Tronquer(AvomarkMapping.Nom(ligne.Prenom), AvomarkMapping.MaxPrenom),
                Email = AvomarkMapping.Email(ligne.Mail),
                Mobile = ligne.MobileE164(indicatif),
                Phone = AvomarkMapping.ToE164(ligne.Tel1, indicatif),
                DayBirthday = naissance == null ? null : naissance.Value.Day.ToString("00"),
                MonthBirthday = naissance == null ? null : naissance.Value.Month.ToString("00"),
                YearBirthday = naissance == null ? null : naissance.Value.Year.ToString("0000"),
                EmailAuthorized = ligne.OptinMail,
                SmsAuthorized = ligne.OptinSms,
                IsActive = true,
                NoFidelity = false,
                Rgpd = ligne.OptinMail || ligne.OptinSms ? 1 : 0,
                CreatedDate = ligne.DateCreation == DateTime.MinValue ? null : AvomarkMapping.FormatDate(ligne.DateCreation),
                Address = new Address
                {
                    Address1 = AvomarkMapping.Tronquer(Vide(ligne.Adresse1), AvomarkMapping.MaxLigneAdresse),
                    Address2 = AvomarkMapping.Tronquer(Vide(ligne.Adresse2), AvomarkMapping.MaxLigneAdresse),
                    Address3 = AvomarkMapping.Tronquer(Vide(ligne.Adresse3), AvomarkMapping.MaxLigneAdresse),
                    ZipCode = Vide(ligne.CodePostal),
                    City = Vide(ligne.Ville),
                    Country = Vide(ligne.NomPays),
                    CountryIso = Vide(ligne.CodeIso2)
                }
            };

            // The payload is marked active with NoFidelity false, and Rgpd is 1 as soon as one of
            // the two opt-ins is set.
            return c;
        }

        /// <summary>
        /// "  " and null give null, and " abc " gives "abc", so blank address parts are sent as
        /// null.
        /// </summary>
        static string Vide(string valeur)
        {
            return string.IsNullOrWhiteSpace(valeur) ? null : valeur.Trim();
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region               flux bons Avomark vers Polaris
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Import des bons de réduction Avomark.
        ///
        /// Les cartes Avomark sont balayées une à une par ordre ordinal, avec reprise
        /// après la dernière carte traitée. Bon.transac_guid porte la clé de
        /// déduplication (préfixe avomark-). Un bon déjà importé est neutralisé s'il
        /// est devenu consommé chez Avomark.
        /// </summary>
        bool ImporterBons(ContexteReplicateur ctx)
        {
            // Returns true on error; the voucher cursor is the last card number handled,
            // CleBonCarte, empty meaning start from the first card.
            bool erreur = false;
            // Checked again here, since Run only checks it when ImportBons is on and this method
            // is also reached only then.
            long? noMonnaie = GetNoMonnaieDefaut(ctx);
            if (noMonnaie == null)
            {
                ctx.Logs.Error("Avomark bons : aucune monnaie par défaut définie");
                return true;
            }

            // Unlike the two export flows there is no test on the cursor: the reset happens on
            // every pass for which RepriseBons is later than LastExecutionWithoutErrorBase.
            bool reprise = _Configuration.RepriseBons > LastExecutionWithoutErrorBase;
            DateTime maintenant = MaintenantBase(ctx);

            if (reprise)
            {
                // Rebalayage complet : les doublons sont écartés par la clé de bon
                ctx.Logs.Info("Avomark bons : rebalayage complet demandé");
                // The cursor is emptied so the sweep starts from the first card; vouchers already
                // imported are found in deja and only their state is synchronised.
                EcrireRef(ctx, CleBonCarte, "");
            }

            // Reprise carte par carte : la liste est triée de façon ordinale pour
            // pouvoir la comparer avec la dernière carte balayée.
            string curseur = LireRef(ctx, CleBonCarte, "");
            // Loaded once for the pass and kept up to date in memory, so a voucher seen twice in
            // the same pass is created only once.
            Dictionary<string, BonExistant> deja = ChargerBonsExistants(ctx);
            // Card number to member number, taken from the card links.
            Dictionary<string, long> mapCartes = AvomarkLien.ChargerMapCartes(ctx);
            // Remote statuses that count as consumed, used both for the import filter and for
            // neutralisation.
            HashSet<int> statuts = _Configuration.GetStatutsNeutralisables();

            // Motifs d'écart de la passe, pour expliquer un résultat 0 bon trouvé
            var raisons = new Dictionary<string, int>(StringComparer.Ordinal);

            // A null card list gives an empty array, and the sweep then completes at once and
            // clears the cursor.
            string[] cartes = Appel(ctx, "GetCards", () => _api.GetCards()?.Select(c => c.Number).ToArray()) ?? new string[0];
            // Ordinal order matches string.CompareOrdinal in ParcourirCartes; for example "a10"
            // sorts before "a9", and a culture-aware sort could place cards on the wrong side of
            // the stored cursor.
            Array.Sort(cartes, StringComparer.Ordinal);

            ctx.Logs.Info(string.Format("Avomark bons : {0} carte(s) à balayer, {1} bon(s) déjà importé(s){2}",
                cartes.Length, deja.Count, string.IsNullOrEmpty(curseur) ? "" : ", reprise après " + curseur));

            // Returns true only when every card after the cursor was reached.
            bool complet = ParcourirCartes(ctx, cartes, curseur, deja, mapCartes, statuts, noMonnaie.Value, raisons, ref erreur);

            if (complet)
            {
                // A complete sweep clears the cursor so the next pass starts from the first card
                // again, and records its instant under CleBonDate.
                EcrireRef(ctx, CleBonCarte, "");
                EcrireRefDate(ctx, CleBonDate, maintenant);
                ctx.Logs.Info("Avomark bons : balayage terminé");
            }

            // Logs one line per skip reason with its count, which explains a pass that created no
            // voucher.
            JournaliserRaisons(ctx, raisons);
            return erreur;
        }

        /// <summary>
        /// Balaye les cartes situées après le curseur ; le curseur avance carte par carte.
        /// </summary>
        bool ParcourirCartes(ContexteReplicateur ctx, string[] cartes, string curseur,
            Dictionary<string, BonExistant> deja, Dictionary<string, long> mapCartes,
            HashSet<int> statuts, long noMonnaie, Dictionary<string, int> raisons, ref bool erreur)
        {
            // consecutives counts card failures since the last success; traites counts cards
            // handled for LimiteTest.
            int consecutives = 0;
            int traites = 0;

            for (int i = 0; i < cartes.Length; i++)
            {
                string carte = cartes[i];
                VerifierBudget();
                // Lets the progress tracker stop the sweep between two cards.
                ctx.ProgressTraitment.CancelCheck();

                // Les cartes déjà balayées sont sautées sans appel réseau
                if (!string.IsNullOrEmpty(curseur) && string.CompareOrdinal(carte, curseur) <= 0)
                    continue;

                // Only cards after the cursor are counted as swept.
                _cpt.CartesBalayees++;

                long noMembre;
                // A card without a local member gets member number 0, which TraiterVoucher refuses
                // unless ImporterBonSansClient is on.
                if (!mapCartes.TryGetValue(carte, out noMembre))
                {
                    _cpt.CartesInconnues++;
                    // Une carte sans client dans Polaris n'est pas une erreur
                    noMembre = 0;
                }

                try
                {
                    // All vouchers of the card are read in one call, the second argument being
                    // null.
                    Voucher[] vouchers = Appel(ctx, "GetVouchers " + carte, () => _api.GetVouchers(carte, null));
                    if (vouchers != null)
                    {
                        foreach (Voucher v in vouchers)
                            TraiterVoucher(ctx, v, noMembre, deja, statuts, noMonnaie, raisons);
                    }
                    // An exception from a voucher also lands in the catch below, so one bad
                    // voucher fails its whole card.
                    consecutives = 0;
                }
                catch (FinExecution)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // The cursor is not written for a failed card, but the next successful card
                    // writes its later number, so the failed card is then behind the cursor until
                    // the sweep completes and restarts from the start.
                    ctx.Logs.Error(ex, "Avomark bons : carte " + carte);
                    _cpt.BonsErreur++;
                    erreur = true;
                    consecutives++;
                    // With MaxErreursConsecutives at 3, three failing cards in a row end the
                    // phase; the cursor stays on the last successful card.
                    if (consecutives >= _Configuration.MaxErreursConsecutives)
                    {
                        // Le curseur n'avance pas sur une erreur persistante
                        ctx.Logs.Error(string.Format("Avomark bons : {0} erreurs consécutives, abandon de la phase", consecutives));
                        return false;
                    }
                    continue;
                }

                // The cursor is saved after each card, so a budget stop resumes after the last
                // card handled without calling the API again for it.
                EcrireRef(ctx, CleBonCarte, carte);
                traites++;
                // Counts cards, not vouchers; false keeps ImporterBons from clearing the cursor.
                if (_Configuration.LimiteTest > 0 && traites >= _Configuration.LimiteTest)
                {
                    ctx.Logs.Warning(string.Format("Avomark bons : limite de test de {0} carte(s) atteinte", _Configuration.LimiteTest));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reasons come from AvomarkMapping.EstImportable and from the fixed texts of
        /// TraiterVoucher.
        /// </summary>
        static void JournaliserRaisons(ContexteMetier ctx, Dictionary<string, int> raisons)
        {
            foreach (KeyValuePair<string, int> kv in raisons)
                ctx.Logs.Info(string.Format("Avomark bons : {0} bon(s) écarté(s) - {1}", kv.Value, kv.Key));
        }

        /// <summary>
        /// TryGetValue leaves n at 0 for a new reason, so its first occurrence is stored as 1.
        /// </summary>
        static void Compter(Dictionary<string, int> raisons, string raison)
        {
            int n;
            raisons.TryGetValue(raison, out n);
            raisons[raison] = n + 1;
        }

        /// <summary>
        /// A voucher is either synchronised when its key is already known, skipped with a counted
        /// reason, or created; the order of the tests decides which reason a skipped voucher gets.
        /// </summary>
        void TraiterVoucher(ContexteReplicateur ctx, Voucher voucher, long noMembre,
            Dictionary<string, BonExistant> deja, HashSet<int> statuts, long noMonnaie,
            Dictionary<string, int> raisons)
        {
            // The deduplication key; a voucher without one cannot be tracked and is skipped.
            string guid = AvomarkMapping.GuidBon(voucher);
            if (guid == null)
            {
                _cpt.BonsIgnores++;
                Compter(raisons, "ni uuid ni numéro");
                return;
            }

            BonExistant existant;
            // Known vouchers are never created again, only possibly neutralised, whatever their
            // state.
            if (deja.TryGetValue(guid, out existant))
            {
                SynchroniserEtat(ctx, voucher, existant, statuts);
                return;
            }

            string raison;
            // The filter depends on the consumed and expired options, the neutralisable statuses
            // and today's date.
            if (!AvomarkMapping.EstImportable(voucher, _Configuration.ImporterBonsConsommes, _Configuration.ImporterBonsExpires, statuts, DateTime.Today, out raison))
            {
                _cpt.BonsIgnores++;
                Compter(raisons, raison);
                return;
            }

            // Checked after importability, so a voucher that fails both is counted under the
            // importability reason.
            if (noMembre <= 0 && !_Configuration.ImporterBonSansClient)
            {
                _cpt.BonsIgnores++;
                Compter(raisons, "porteur inconnu dans Polaris");
                return;
            }

            // In simulation deja is not updated, so the same voucher met twice in the pass is
            // logged twice.
            if (_Configuration.ModeSimulation)
            {
                ctx.Logs.Info(string.Format("Avomark bon {0} : serait créé (carte {1})", voucher.Number, voucher.Card));
                _cpt.BonsCrees++;
                return;
            }

            // An exception from the save goes up to ParcourirCartes and fails the whole card.
            CreerBon(ctx, voucher, guid, noMembre, noMonnaie);
            // NoBon 0 records the creation for this pass only; SynchroniserEtat ignores entries
            // with NoBon at 0 or less, so a voucher created now is not neutralised in the same
            // pass.
            deja[guid] = new BonExistant { NoBon = 0, Actif = true };
            _cpt.BonsCrees++;
        }

        /// <summary>
        /// Création du bon local à partir du bon Avomark.
        /// </summary>
        void CreerBon(ContexteReplicateur ctx, Voucher voucher, string guid, long noMembre, long noMonnaie)
        {
            // Builds and saves one local bon; the deduplication key, dates, type, value, holder
            // and barcode are all taken from the remote voucher.
            MetierBon bon = new MetierBon();
            bon.Exterieur = true;
            // The key is passed through ctx.ALaBonneTaille with the table and column names before
            // being stored.
            bon.SetBonTransacGUID(ctx.ALaBonneTaille(guid, "bon", "transac_guid"));

            // Date d'émission : début de validité, à défaut maintenant
            DateTime dateEmis = AvomarkMapping.ParseDate(voucher.StartValidityDate) ?? DateTime.Now;
            // With no readable start of validity, the local current time is used.
            bon.SetBonDateEmis(ctx, dateEmis);

            // Only the exact, case-sensitive text "percentage" selects the percentage branch; any
            // other type is treated as an amount.
            bool pourcentage = voucher.Type == "percentage";

            // The configured integers are cast to the local bon type, one setting for each value
            // mode.
            TemplateObjet.TType_Bon typeLocal = (TemplateObjet.TType_Bon)(pourcentage
                ? _Configuration.TypeBonPourcentage : _Configuration.TypeBonMontant);

            // Un pourcentage n'est permis que sur BonCadeaux
            if (pourcentage && typeLocal != TemplateObjet.TType_Bon.TypeCadeaux)
            {
                // Whatever TypeBonPourcentage holds, a percentage voucher ends up typed
                // TypeCadeaux.
                ctx.Logs.Warning(string.Format("Avomark bon {0} : type forcé à BonCadeaux (un pourcentage n'est permis que sur ce type)", voucher.Number));
                typeLocal = TemplateObjet.TType_Bon.TypeCadeaux;
            }
            bon.SetBonTypeBon(ctx, typeLocal);

            bon.SetBonNoMonnaies(noMonnaie);
            bon.SetBonLibelle(ctx.ALaBonneTaille(AvomarkMapping.LibelleBon(voucher), "bon", "libelle"));

            if (pourcentage)
            {
                // A percentage voucher without Percentage throws here, which fails its card in
                // ParcourirCartes.
                decimal p = voucher.Percentage.Value;
                // 12.5 gives a warning but is passed on as is; 12 passes silently.
                if (p != Math.Truncate(p))
                {
                    ctx.Logs.Warning(string.Format("Avomark bon {0} : pourcentage {1} arrondi au point près par Polaris", voucher.Number, p));
                }
                bon.SetBonP100(p);
            }
            else
            {
                // Amount is read without a null check, with the same failure path as Percentage.
                bon.SetBonMontant(voucher.Amount.Value);
            }

            // Member 0, from an unknown card, leaves the bon without holder.
            if (noMembre > 0)
                bon.SetBonNoMembre(noMembre);

            // Called before the save, so the barcode is part of the same save.
            PoserCodeBarres(ctx, bon, voucher);

            // A missing or unreadable end date leaves the validity unset.
            DateTime? expire = AvomarkMapping.ParseDate(voucher.EndValidityDate);
            if (expire != null)
                bon.SetBonDateValidite(expire.Value);

            // The second argument is false here.
            bon.Sauvegarde(ctx, false);
        }

        /// <summary>
        /// Code-barres du bon, pour lecture directe en caisse. La valeur d'Avomark fait
        /// foi, précédée du préfixe configuré.
        /// </summary>
        void PoserCodeBarres(ContexteReplicateur ctx, MetierBon bon, Voucher voucher)
        {
            // Without a voucher number no barcode is set.
            if (string.IsNullOrWhiteSpace(voucher.Number))
                return;

            // The configured prefix is put in front of the trimmed number: "P" and " 123 " give
            // "P123", then sized to code.code.
            string code = _Configuration.PrefixeCodeBon + voucher.Number.Trim();
            code = ctx.ALaBonneTaille(code, "code", "code");

            // Contrôle préalable : en cas de collision, CMetier génère un code interne
            // et le bon papier imprimé ne passe pas dans le scanner
            string sql = FormatString.SqlEscape(code.Trim().TrimStart('0'));
            // The lookup trims and drops leading zeros from the candidate, so "00123" is compared
            // as "123".
            if (ctx.SqlGet<long>(string.Format("SELECT COUNT(*) FROM code AS co WHERE co.code = '{0}'", sql)) > 0)
            {
                ctx.Logs.Error(string.Format("Avomark bon {0} : code-barres déjà utilisé dans Polaris, un code interne sera généré et le bon papier Avomark ne sera pas scannable", voucher.Number));
                // On a match the bon is saved without a code from this method.
                return;
            }

            bon.SetBonCode(code);
        }

        /// <summary>
        /// Neutralisation d'un bon déjà importé devenu consommé chez Avomark (pointé
        /// ou dans un statut neutralisable).
        /// </summary>
        void SynchroniserEtat(ContexteReplicateur ctx, Voucher voucher, BonExistant existant, HashSet<int> statuts)
        {
            // Only active bons with a real local number are handled, and only when
            // QuarantaineBonsConsommes is on.
            if (!_Configuration.QuarantaineBonsConsommes || !existant.Actif || existant.NoBon <= 0)
                return;

            // Consumed means ticked off, or a status in the configured neutralisable set; a null
            // status or a null set only leaves the tick-off test.
            bool consomme = voucher.Tickoff == true
                || (voucher.Status != null && statuts != null && statuts.Contains(voucher.Status.Value));

            if (!consomme)
                return;

            if (_Configuration.ModeSimulation)
            {
                ctx.Logs.Info(string.Format("Avomark bon {0} : serait neutralisé (consommé chez Avomark)", voucher.Number));
                _cpt.BonsNeutralises++;
                return;
            }

            // Neutralisation is a quarantine instruction on the bon row, sent through the
            // replicator with high priority as an interactive job.
            Instructions instrs = new Instructions();
            instrs.Add(new InstructionQuarantaine("bon", existant.NoBon.ToString(), TypeQuarantaine.NEUTRALISE));
            ctx.SendToReplicateur(instrs, Constantes.RepPriorities.HIGH, Constantes.JobTypes.INTERACTIVE, null, false, false);
            // Marked inactive in memory, so the same key met again in this pass is not neutralised
            // twice.
            existant.Actif = false;
            _cpt.BonsNeutralises++;
            ctx.Logs.Info(string.Format("Avomark bon {0} : neutralisé, consommé chez Avomark", voucher.Number));
        }

        /// <summary>
        /// Charge les bons déjà importés, indexés par transac_guid. Un bon est actif
        /// s'il n'est ni en quarantaine ni retourné ; un bon actif prime sur un doublon.
        /// </summary>
        Dictionary<string, BonExistant> ChargerBonsExistants(ContexteMetier ctx)
        {
            // Keys are compared ordinally, as GuidBon produces them.
            Dictionary<string, BonExistant> deja = new Dictionary<string, BonExistant>(StringComparer.Ordinal);
            // Only bons whose key starts with PrefixBon are loaded; other bons never take part in
            // deduplication.
            ctx.SqlForEach(string.Format(
@"
SELECT b.transac_guid, b.no_bon, COALESCE(b.quarantaine, 0), COALESCE(b.n_retour, 0)
FROM bon AS b
WHERE b.transac_guid LIKE '{0}%'", PrefixBon),
                d =>
                {
                    string guid = d.GetString(0);
                    // Rows with an empty key are ignored.
                    if (string.IsNullOrEmpty(guid)) return;

                    // Active means quarantine and n_retour are both 0, nulls counting as 0.
                    bool actif = d.GetInt32(2) == 0 && d.GetInt32(3) == 0;
                    BonExistant prec;
                    // Once an active entry is stored for a key, later rows for it are ignored; an
                    // inactive entry is replaced by any later row. Inactive then active keeps the
                    // active one, and active then inactive also keeps the active one.
                    if (deja.TryGetValue(guid, out prec) && prec.Actif) return;
                    deja[guid] = new BonExistant { NoBon = d.GetInt64(1), Actif = actif };
                });
            return deja;
        }

        /// <summary>
        /// NoBon is 0 for a bon created in the current pass; Actif decides whether SynchroniserEtat
        /// may still neutralise it.
        /// </summary>
        class BonExistant
        {
            public long NoBon;
            public bool Actif;
        }

        /// <summary>
        /// Reference is the key without PrefixBon, Montant the rg amount of the payment row, and
        /// EstPourcentage marks a bon with a percentage.
        /// </summary>
        class BonConsomme
        {
            public string Reference;
            public bool EstPourcentage;
            public decimal Montant;
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region               flux ventes Polaris vers Avomark
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Expression de la date de modification d'une ligne de vente.
        /// </summary>
        const string ExprTRefVente = "date_trunc('seconds', l.t_lastmodif)";

        /// <summary>
        /// Requête des ventes à exporter : ventes non annulées des magasins
        /// sélectionnés, passées sur la carte d'un client.
        /// </summary>
        const string SelectVente = @"
SELECT l.no_ligvte, ca.no_membre,
       (SELECT cm.cle FROM cachemembre cm
        WHERE cm.no_membre = ca.no_membre AND cm.prefix = '" + PrefixCarte + @"' LIMIT 1),
       e.date_vte, l.heure, l.pvtttc, l.remisettc,
       {0}
FROM ligvte AS l
JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
JOIN carte  AS ca ON (ca.no_carte = l.no_carte)
WHERE e.no_magasin IN ({1})
  AND ca.no_membre IS NOT NULL
  AND l.pvtttc <> 0
  AND COALESCE(l.annulation, false) = false
  AND l.no_ligvteann IS NULL ";

        /// <summary>Lignes de détail d'une vente, avec le code de l'article</summary>
        const string SelectLigneVente = @"
SELECT d.no_detvte, d.qt_vte, d.pv, d.pvtttc, d.remise, d.remiseartttc, d.libelle,
       COALESCE(
         (SELECT co.code
          FROM article AS a2
          JOIN critcode AS cc ON (cc.no_critmod = a2.no_critmod AND cc.no_libtaille = a2.no_libtaille)
          JOIN code AS co ON (co.no_code = cc.no_code)
          WHERE a2.no_article = d.no_article AND co.type IN (0, 1, 14)
          ORDER BY co.type LIMIT 1),
         d.no_article::text)
FROM detvte AS d
WHERE d.no_ligvte = {0} AND d.qt_vte <> 0
ORDER BY d.no_detvte";

        /// <summary>
        /// Envoi des ventes. Le parcours suit (date de modification, no_ligvte)
        /// croissante, la borne est écrite ligne par ligne.
        /// </summary>
        bool ExporterVentes(ContexteReplicateur ctx)
        {
            // Returns true on error; the cursor keys are CleVenteDate and CleVenteId.
            bool erreur = false;
            string magasins = ListeMagasins();
            if (magasins == null)
            {
                // Reported as an error without reading or changing the sales cursor.
                ctx.Logs.Error("Avomark ventes : périmètre de magasins vide ou invalide");
                return true;
            }

            // A closed operation returns true without touching the cursor, so no sale is sent and
            // none is skipped.
            if (!OperationAutorisee(ctx))
                return true;

            // Same rule as for clients: the full resume applies once, even if a sale fails.
            DateTime curseurAvant = LireRefDate(ctx, CleVenteDate);
            // Same test as for clients: with RepriseVentes at D+1, the last clean run on D and the
            // cursor on D, the cursor is reset. While the walk runs, its cursor at the floor
            // prevents a second reset.
            bool reprise = _Configuration.RepriseVentes > LastExecutionWithoutErrorBase
                && curseurAvant > DatePlancher && curseurAvant < _Configuration.RepriseVentes;
            // Taken before the walk, so sale lines changed during it are picked up next time.
            DateTime maintenant = MaintenantBase(ctx);

            if (reprise)
            {
                ctx.Logs.Info("Avomark ventes : reprise complète demandée");
                EcrireRefDate(ctx, CleVenteDate, new DateTime(1900, 1, 1));
                EcrireRef(ctx, CleVenteId, "0");
            }

            DateTime curseurDate = LireRefDate(ctx, CleVenteDate);
            long curseurId = LireRefLong(ctx, CleVenteId);
            bool modeReprise = curseurDate <= DatePlancher;

            ctx.Logs.Info(string.Format("Avomark ventes : mode {0}, reprise à ({1}, {2})",
                modeReprise ? "reprise complète" : "incrémental",
                StringSQL.FormatSQLDateTime(curseurDate), curseurId));

            // Count only, logged for information; it never stops or changes the walk.
            SignalerVentesHorsPerimetre(ctx, magasins, modeReprise, curseurDate);

            // The sales cursor is written after every line inside ParcourirVentes.
            bool termine = ParcourirVentes(ctx, magasins, modeReprise, ref curseurDate, ref curseurId, ref erreur);

            if (termine && !_Configuration.ModeSimulation)
            {
                // Jumping to maintenant with id 0 ends a full resume and starts the incremental
                // bound after this walk.
                EcrireRefDate(ctx, CleVenteDate, maintenant);
                EcrireRef(ctx, CleVenteId, "0");
                ctx.Logs.Info("Avomark ventes : parcours terminé");
            }
            return erreur;
        }

        /// <summary>
        /// Vérifie que l'opération configurée est ouverte sur la boutique Avomark. Une
        /// liste vide ou illisible ne bloque pas l'envoi.
        /// </summary>
        bool OperationAutorisee(ContexteReplicateur ctx)
        {
            // The operation id sent with every purchase line is the one checked here against the
            // shop's open operations.
            int operation = _Configuration.OperationIdDefaut;
            try
            {
                Operation[] ouvertes = Appel(ctx, "GetShopOperations", () => _api.GetShopOperations());
                // An empty or null list does not block sending; only a list that lacks the
                // configured id does.
                if (ouvertes == null || ouvertes.Length == 0)
                {
                    ctx.Logs.Warning("Avomark ventes : liste des opérations vide, contrôle non effectué");
                    return true;
                }
                var ids = new List<string>();
                foreach (Operation o in ouvertes)
                {
                    if (o == null || o.Id == null) continue;
                    // Stops at the first match; entries without an Id are skipped.
                    if (o.Id.Value == operation) return true;
                    ids.Add(o.Id.Value + (string.IsNullOrEmpty(o.Label) ? "" : " (" + o.Label + ")"));
                }
                ctx.Logs.Error(string.Format("Avomark ventes : l'opération {0} n'est pas ouverte sur la boutique, toutes les ventes seraient refusées. Opérations disponibles : {1}",
                    operation, string.Join(", ", ids.ToArray())));
                // The error lists the open operations found, as "id (label)", to help correct the
                // setting.
                return false;
            }
            catch (Exception ex)
            {
                ctx.Logs.Warning(string.Format("Avomark ventes : contrôle des opérations impossible ({0})", ex.Message));
                // Any failure of the check lets the sales go out, with a warning.
                return true;
            }
        }

        /// <summary>
        /// Counts sale lines of the selected stores with no card owner, filtered like SelectVente
        /// apart from the card condition.
        /// </summary>
        void SignalerVentesHorsPerimetre(ContexteReplicateur ctx, string magasins, bool modeReprise, DateTime curseurDate)
        {
            // Compte des ventes sans carte de fidélité : hors périmètre
            try
            {
                // Incremental mode uses a plain date bound without the id tie-break, so the count
                // may include lines at the cursor second already handled.
                string borne = modeReprise ? "" :
                    string.Format(" AND {0} > '{1}'", ExprTRefVente, StringSQL.FormatSQLDateTime(curseurDate));

                long n = ctx.SqlGet<long>(string.Format(
@"
SELECT COUNT(*)
FROM ligvte AS l
JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
LEFT JOIN carte AS ca ON (ca.no_carte = l.no_carte)
WHERE e.no_magasin IN ({0})
  AND l.pvtttc <> 0
  AND COALESCE(l.annulation, false) = false
  AND l.no_ligvteann IS NULL
  AND ca.no_membre IS NULL{1}", magasins, borne));

                // Nothing is logged when the count is 0.
                if (n > 0)
                    ctx.Logs.Info(string.Format("Avomark ventes : {0} vente(s) hors périmètre (aucune carte de fidélité)", n));
            }
            catch (Exception ex)
            {
                ctx.Logs.Warning(string.Format("Avomark ventes : décompte des ventes hors périmètre impossible ({0})", ex.Message));
            }
        }

        /// <summary>
        /// Parcours par lots sur la borne composite (t_lastmodif, no_ligvte). La borne
        /// est écrite après chaque ligne.
        /// </summary>
        bool ParcourirVentes(ContexteReplicateur ctx, string magasins, bool modeReprise,
            ref DateTime curseurDate, ref long curseurId, ref bool erreur)
        {
            // Same batch walk as ParcourirClients, except that the cursor is saved after each line
            // instead of each batch.
            int traites = 0;
            int consecutives = 0;
            bool complet = false;
            // Guards against a zero or negative TailleLotVentes, which would fetch nothing and
            // report the walk complete.
            int taille = Math.Max(1, _Configuration.TailleLotVentes);

            // The reading connection is also used by TraiterVente to load detail lines and is
            // disposed after the walk.
            using (ContexteMetier lecture = ctx.GetNewConnexion())
            {
                List<LigneVente> lignes;
                do
                {
                    VerifierBudget();
                    lignes = new List<LigneVente>(taille);
                    string requete = ConstruireRequeteVentes(magasins, modeReprise, curseurDate, curseurId, taille);
                    // The batch is fully read before any line is sent.
                    lecture.SqlForEach(requete, d => lignes.Add(LigneVente.Lire(d)));

                    if (lignes.Count == 0)
                    {
                        complet = true;
                        break;
                    }

                    foreach (LigneVente ticket in lignes)
                    {
                        VerifierBudget();
                        try
                        {
                            // A 409 is handled inside TraiterVente and never reaches this catch.
                            TraiterVente(ctx, lecture, ticket);
                            consecutives = 0;
                        }
                        catch (FinExecution)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            ctx.Logs.Error(ex, "Avomark vente " + ticket.NoLigVte);
                            _cpt.VentesErreur++;
                            erreur = true;
                            consecutives++;
                            // On abort the failing line has not moved the cursor and is sent again
                            // next pass; earlier failures in the run did move it.
                            if (consecutives >= _Configuration.MaxErreursConsecutives)
                            {
                                ctx.Logs.Error(string.Format("Avomark ventes : {0} erreurs consécutives, abandon de la phase", consecutives));
                                return false;
                            }
                        }

                        // For sales the bound is written after every line, because a replayed sale
                        // is only deduplicated by Avomark (409); a simulation writes none.
                        curseurId = ticket.NoLigVte;
                        curseurDate = ticket.TRef;
                        // In full resume only the id is saved, the date staying at the floor until
                        // the walk completes.
                        if (!_Configuration.ModeSimulation)
                            EcrireRef(ctx, CleVenteId, curseurId.ToString());
                        if (!modeReprise && !_Configuration.ModeSimulation)
                            EcrireRefDate(ctx, CleVenteDate, curseurDate);

                        traites++;
                        // Returning false keeps ExporterVentes from jumping the cursor to
                        // maintenant.
                        if (_Configuration.LimiteTest > 0 && traites >= _Configuration.LimiteTest)
                        {
                            ctx.Logs.Warning(string.Format("Avomark ventes : limite de test de {0} atteinte", _Configuration.LimiteTest));
                            return false;
                        }
                    }
                }
                while (lignes.Count >= taille);
                complet = true;
            }

            return complet;
        }

        static string ConstruireRequeteVentes(string magasins, bool modeReprise, DateTime curseurDate, long curseurId, int taille)
        {
            // {0} appends the line modification time as the last column, read as TRef; {1} is the
            // store list.
            string colonnes = string.Format(SelectVente, ExprTRefVente, magasins);
            if (modeReprise)
            {
                // Full resume orders and bounds by no_ligvte alone.
                return colonnes + string.Format(" AND l.no_ligvte > {0} ORDER BY l.no_ligvte LIMIT {1}",
                    curseurId, taille);
            }

            string borne = StringSQL.FormatSQLDateTime(curseurDate);
            // Same composite bound as for clients: with cursor (10:00:05, 900), lines after
            // 10:00:05, or at 10:00:05 with a number above 900.
            return colonnes + string.Format(" AND ({0} > '{1}' OR ({0} = '{1}' AND l.no_ligvte > {2})) ORDER BY {0}, l.no_ligvte LIMIT {3}",
                ExprTRefVente, borne, curseurId, taille);
        }

        /// <summary>
        /// Composition et envoi d'un ticket. Un ticket déjà connu d'Avomark (409) est
        /// ignoré, toute autre erreur remonte.
        /// </summary>
        void TraiterVente(ContexteReplicateur ctx, ContexteMetier lecture, LigneVente ticket)
        {
            // The card comes from the card link read by SelectVente; without it RattraperCarte may
            // find one, else the sale is counted as ignored.
            string carte = ticket.CarteAvomark;
            if (string.IsNullOrEmpty(carte))
            {
                carte = RattraperCarte(ctx, ticket);
                if (string.IsNullOrEmpty(carte))
                {
                    _cpt.VentesIgnorees++;
                    return;
                }
            }

            // A sale with no detail line of non-zero quantity is ignored and not sent.
            List<Purchase> lignes = ChargerLignes(lecture, ticket.NoLigVte);
            if (lignes.Count == 0)
            {
                _cpt.VentesIgnorees++;
                return;
            }

            // Bons consommés par ce ticket, avec leur montant résolu côté local
            List<BonConsomme> bons = ChargerBonsUtilises(ctx, ticket.NoLigVte);
            // Every local voucher used on the ticket is listed; only the percentage ones change
            // the line amounts.
            var guidsBons = new List<string>();
            decimal reductionPct = 0;
            foreach (BonConsomme b in bons)
            {
                // Montant is summed only for percentage bons, into an amount that is then spread
                // over the lines.
                guidsBons.Add(b.Reference);
                if (b.EstPourcentage)
                    reductionPct += b.Montant;
            }

            // Bon en pourcentage : sa part est déduite des lignes
            if (reductionPct > 0)
            {
                // The lines' Amount values are lowered in place before the sale is built.
                DeduireBonsPourcentage(lignes, reductionPct);
                ctx.Logs.Info(string.Format("Avomark vente {0} : {1} déduit des lignes au titre des bons en pourcentage",
                    ticket.NoLigVte, reductionPct));
            }

            // The receipt number is formatted by ProcedureFormatage from the sale line number
            // alone, so a replay of the same line gives the same receipt.
            Sale vente = new Sale
            {
                Receipt = ProcedureFormatage.PFormatNF525DocumentTicket(null, null, ticket.NoLigVte),
                Date = AvomarkMapping.FormatDateRfc3339(ticket.DateVente()),
                Purchases = lignes,
                VouchersUsed = guidsBons.Count == 0 ? null : guidsBons.ToArray()
            };

            // In simulation nothing is sent and the voucher check is skipped.
            if (_Configuration.ModeSimulation)
            {
                ctx.Logs.Info(string.Format("Avomark vente {0} : serait créée sur la carte {1} ({2} ligne(s))", vente.Receipt, carte, lignes.Count));
                _cpt.VentesCreees++;
                return;
            }

            try
            {
                // Sent on the card number; ControlerBonsPointes then compares the vouchers sent
                // with the ones the answer reports.
                var cree = Appel(ctx, "CreateSale " + vente.Receipt, () => _api.CreateSale(carte, vente));
                _cpt.VentesCreees++;
                ControlerBonsPointes(ctx, vente, cree);
            }
            catch (AvomarkErreurMetier ex)
            {
                // 409 : receipt déjà enregistré, la ligne est consommée
                if (ex.CodeHttp == 409)
                {
                    // The conflicting receipt is counted as ignored and the cursor moves on
                    // normally.
                    ctx.Logs.Info(string.Format("Avomark vente {0} : déjà connue chez Avomark", vente.Receipt));
                    _cpt.VentesIgnorees++;
                    return;
                }
                // Other business errors go up to ParcourirVentes and count as sale errors.
                throw;
            }
        }

        /// <summary>
        /// Charge les lignes de détail de la vente, avec la remise de chaque ligne en
        /// pourcentage de son prix brut.
        /// </summary>
        List<Purchase> ChargerLignes(ContexteMetier lecture, long noLigVte)
        {
            // Builds one purchase per detail line; the detail columns are read by position in the
            // order of SelectLigneVente.
            var lignes = new List<Purchase>();
            lecture.SqlForEach(string.Format(SelectLigneVente, noLigVte), d =>
            {
                // The index follows the columns of SelectLigneVente; the last one is the article
                // code or, when none is found, the article number as text.
                int i = 0;
                long noDetVte = d.GetInt64(i++);
                decimal qt = d.GetDecimal(i++);
                decimal pv = d.GetDecimal(i++);
                decimal pvTtc = d.GetDecimal(i++);
                decimal remise = d.GetDecimal(i++);
                decimal remiseArt = d.GetDecimal(i++);
                string libelle = d.GetString(i++);
                string reference = d.GetString(i++);

                // Remise de la ligne et remise article, rapportées au prix brut
                decimal remiseTotale = remise + remiseArt;
                // Example: pv 20, quantity 2, remise 4 and remiseart 2 give 6 / 40 * 100 = 15.00
                // percent; a zero or negative gross value, or no discount, gives null.
                decimal brut = pv * qt;

                // Each purchase carries the configured operation id checked in OperationAutorisee.
                lignes.Add(new Purchase
                {
                    Operation = new Operation { Id = _Configuration.OperationIdDefaut },
                    Amount = pvTtc,                                          // PV final, toutes remises et TVA comprises
                    Quantity = qt,
                    PercentageDiscount = brut > 0 && remiseTotale > 0 ? Math.Round(remiseTotale / brut * 100m, 2) : (decimal?)null,
                    // Code article, à défaut le numéro de la ligne de détail
                    Item = new Item
                    {
                        Code = string.IsNullOrEmpty(reference) ? noDetVte.ToString() : reference,
                        Label = libelle
                    }
                });
            });
            return lignes;
        }

        /// <summary>
        /// Bons Avomark utilisés en règlement d'un ticket, avec leur montant et leur
        /// mode (montant ou pourcentage).
        /// </summary>
        List<BonConsomme> ChargerBonsUtilises(ContexteMetier ctx, long noLigVte)
        {
            // Returns an empty list on any read error, so the sale is then sent without vouchers
            // and without the percentage deduction.
            var bons = new List<BonConsomme>();
            try
            {
                // SUBSTRING from PrefixBon.Length + 1 strips the prefix: with an 8-character
                // prefix the reference starts at character 9. Payment rows in quarantine are left
                // out.
                ctx.SqlForEach(string.Format(
@"
SELECT SUBSTRING(b.transac_guid FROM {1}),
       CASE WHEN b.pourcentage IS NOT NULL THEN 1 ELSE 0 END,
       COALESCE(mr.rg, 0)
FROM modreg AS mr
JOIN bon AS b ON (b.no_bon = mr.no_bon)
WHERE mr.no_ligvte = {0}
  AND b.transac_guid LIKE '{2}%'
  AND COALESCE(mr.quarantaine, 0) = 0", noLigVte, PrefixBon.Length + 1, PrefixBon), d =>
                {
                    // Rows with an empty reference are skipped.
                    string guid = d.GetString(0);
                    if (string.IsNullOrEmpty(guid)) return;
                    bons.Add(new BonConsomme
                    {
                        Reference = guid,
                        EstPourcentage = d.GetInt32(1) == 1,
                        Montant = d.GetDecimal(2)
                    });
                });
            }
            catch (Exception ex)
            {
                ctx.Logs.Warning(string.Format("Avomark vente {0} : bons consommés illisibles ({1})", noLigVte, ex.Message));
            }

            return bons;
        }

        /// <summary>
        /// Déduit des lignes la part des bons en pourcentage, au prorata du montant de
        /// chaque ligne avec reliquat sur la dernière. Les Amount qui vont sous zéro
        /// sont ramenés à zéro, aucune ligne n'est supprimée.
        /// </summary>
        internal static void DeduireBonsPourcentage(List<Purchase> lignes, decimal reduction)
        {
            // Example: lines of 30, 20 and 50 with a reduction of 10 give shares of 3 and 2, and
            // the last line takes 10 - 5 = 5, so 27, 18 and 45. The remainder on the last line
            // makes the shares add up exactly to the reduction.
            if (reduction <= 0 || lignes == null || lignes.Count == 0)
                return;

            // Null amounts count as 0; a total of 0 or less leaves the lines untouched.
            decimal total = 0;
            foreach (Purchase p in lignes)
                total += p.Amount ?? 0;
            if (total <= 0)
                return;

            // A reduction above the total is capped, so at most every line goes to 0.
            if (reduction > total)
                reduction = total;

            decimal repartie = 0;
            for (int i = 0; i < lignes.Count; i++)
            {
                decimal montant = lignes[i].Amount ?? 0;
                decimal part;
                if (i == lignes.Count - 1)
                {
                    part = reduction - repartie;
                }
                else
                {
                    // Shares are rounded to 2 decimals, and the rounding difference falls on the
                    // last line.
                    part = Math.Round(reduction * montant / total, 2);
                    repartie += part;
                }
                decimal net = montant - part;
                // A negative net, possible on the last line, is set to 0 instead of being sent
                // below zero.
                lignes[i].Amount = net < 0 ? 0 : net;
            }
        }

        /// <summary>
        /// Rattrapage de la carte Avomark d'un client dont le lien manque, à partir de
        /// son code Avomark.
        /// </summary>
        string RattraperCarte(ContexteReplicateur ctx, LigneVente ticket)
        {
            // Only active with RattrapageClientVente and a real member number.
            if (!_Configuration.RattrapageClientVente || ticket.NoMembre <= 0)
                return null;

            try
            {
                var fiche = Appel(ctx, "GetCustomerByCode " + ticket.NoMembre, () => _api.GetCustomerByCode(ticket.NoMembre.ToString()));
                if (fiche != null && fiche.Cards != null && fiche.Cards.Length > 0)
                {
                    // The card link is written so later sales of the member take their card from
                    // the query; in simulation it is only returned.
                    if (!_Configuration.ModeSimulation)
                        AvomarkLien.Ecrire(ctx, ticket.NoMembre, PrefixCarte, fiche.Cards[0]);
                    return fiche.Cards[0];
                }
                // No card on the remote side: the sale is left out and the cursor still moves past
                // it.
                ctx.Logs.Warning(string.Format("Avomark vente {0} : client {1} sans carte chez Avomark, vente non exportée", ticket.NoLigVte, ticket.NoMembre));
            }
            catch (Exception ex)
            {
                // A lookup failure gives a warning and null, so the sale is counted as ignored
                // instead of as an error.
                ctx.Logs.Warning(string.Format("Avomark vente {0} : rattrapage du client {1} impossible ({2})", ticket.NoLigVte, ticket.NoMembre, ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Contrôle après création : journalise les avertissements d'Avomark et les
        /// bons envoyés qu'il n'a pas pointés.
        /// </summary>
        void ControlerBonsPointes(ContexteReplicateur ctx, Sale envoyee, Sale creee)
        {
            // Only runs when vouchers were sent; the answer is only used for warnings.
            if (envoyee.VouchersUsed == null || envoyee.VouchersUsed.Length == 0)
                return;

            if (creee == null)
            {
                ctx.Logs.Warning(string.Format("Avomark vente {0} : réponse illisible, pointage des bons non confirmé", envoyee.Receipt));
                return;
            }

            // Each warning in the answer is logged with its error number and text.
            if (creee.Warnings != null)
            {
                foreach (var w in creee.Warnings)
                {
                    ctx.Logs.Warning(string.Format("Avomark vente {0} : bon refusé - code {1} - {2}",
                        envoyee.Receipt, w.ErrorNumber, w.Value));
                }
            }

            // Comparison is ordinal on the references without prefix, as sent in VouchersUsed.
            var acceptes = new HashSet<string>(creee.VouchersUsed ?? new string[0], StringComparer.Ordinal);
            foreach (string b in envoyee.VouchersUsed)
            {
                if (!acceptes.Contains(b))
                    ctx.Logs.Warning(string.Format("Avomark vente {0} : bon {1} NON pointé chez Avomark", envoyee.Receipt, b));
            }
        }

        #endregion
        //--------------------------------------------------------------------------------
        #region               ligne source
        //--------------------------------------------------------------------------------

        /// <summary>Ligne de client lue sur la base, ordre du SELECT de SelectClient</summary>
        internal class LigneClient
        {
            /// <summary>
            /// One client query row; the field values come from the column positions read by Lire.
            /// </summary>
            public long NoMembre;
            public string Nom, Prenom, Mail, Tel1, Tel2;
            public int Sexe, Jour, Mois, Annee;
            public DateTime DateCreation;
            public string Adresse1, Adresse2, Adresse3, CodePostal, Ville, NomPays, CodeIso2;
            public bool OptinMail, OptinSms;
            public string AvomarkId, AvomarkCarte, RefusCarte;
            public DateTime TRef;

            /// <summary>
            /// True when the member has a PrefixSansCarte link, whatever its value.
            /// </summary>
            public bool CarteRefusee { get { return !string.IsNullOrEmpty(RefusCarte); } }

            /// <summary>
            /// Mobile au format E.164 (Tel2), à défaut Tel1.
            /// </summary>
            public string MobileE164(string indicatif)
            {
                // Tel2 first, then Tel1 when Tel2 gives no E.164 number.
                return AvomarkMapping.ToE164(Tel2, indicatif) ?? AvomarkMapping.ToE164(Tel1, indicatif);
            }

            public static LigneClient Lire(DataVega d)
            {
                // Reads by position: the three cachemembre subqueries give AvomarkId, AvomarkCarte
                // and RefusCarte, and the appended modification time gives TRef, so any change to
                // the SELECT needs the same change here.
                int i = 0;
                return new LigneClient
                {
                    NoMembre = d.GetInt64(i++),
                    Nom = d.GetString(i++),
                    Prenom = d.GetString(i++),
                    Sexe = d.GetInt32(i++),
                    Mail = d.GetString(i++),
                    Tel1 = d.GetString(i++),
                    Tel2 = d.GetString(i++),
                    Jour = d.GetInt32(i++),
                    Mois = d.GetInt32(i++),
                    Annee = d.GetInt32(i++),
                    DateCreation = d.GetDateTime(i++),
                    Adresse1 = d.GetString(i++),
                    Adresse2 = d.GetString(i++),
                    Adresse3 = d.GetString(i++),
                    CodePostal = d.GetString(i++),
                    Ville = d.GetString(i++),
                    NomPays = d.GetString(i++),
                    CodeIso2 = d.GetString(i++),
                    OptinMail = d.GetBoolean(i++),
                    OptinSms = d.GetBoolean(i++),
                    AvomarkId = d.GetString(i++),
                    AvomarkCarte = d.GetString(i++),
                    RefusCarte = d.GetString(i++),
                    TRef = d.GetDateTime(i++)
                };
            }
        }

        /// <summary>
        /// Ligne de vente lue sur la base, ordre du SELECT de SelectVente.
        /// </summary>
        internal class LigneVente
        {
            /// <summary>
            /// One sales query row; RemiseTtc and PvtTtc are read but the sale amounts come from
            /// the detail lines.
            /// </summary>
            public long NoLigVte;
            public long NoMembre;
            public string CarteAvomark;
            public DateTime DateVte, Heure;
            public decimal PvtTtc, RemiseTtc;
            public DateTime TRef;

            /// <summary>Instant de la vente, l'heure porte la date si renseignée</summary>
            public DateTime DateVente()
            {
                // An hour equal to DateTime.MinValue means unset, and the sale date is used
                // instead.
                return Heure != DateTime.MinValue ? Heure : DateVte;
            }

            public static LigneVente Lire(DataVega d)
            {
                // Reads by position, matching SelectVente: line number, member, card link, date,
                // hour, amounts, and the appended modification time last.
                int i = 0;
                return new LigneVente
                {
                    NoLigVte = d.GetInt64(i++),
                    NoMembre = d.GetInt64(i++),
                    CarteAvomark = d.GetString(i++),
                    DateVte = d.GetDateTime(i++),
                    Heure = d.GetDateTime(i++),
                    PvtTtc = d.GetDecimal(i++),
                    RemiseTtc = d.GetDecimal(i++),
                    TRef = d.GetDateTime(i++)
                };
            }
        }

        #endregion
    }
}
