using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using logger;
using Npgsql;
using RepCommon;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Contexte d'accès à la base : une connexion PostgreSQL sur POLARIS_DB, ouverte au premier usage.
    /// </summary>
    public class ContexteMetier : IDisposable
    {
        /// <summary>Chaîne de connexion par défaut, sur cette machine.</summary>
        public const string ConnexionParDefaut = "Host=127.0.0.1;Port=5432;Username=polaris;Password=polaris;Database=polaris";

        protected readonly string _ChaineConnexion;
        protected readonly NpgsqlConnection _Connexion;

        /// <summary>Chaîne de connexion de POLARIS_DB, à défaut celle de cette machine.</summary>
        public static string ChaineConnexion
        {
            get
            {
                string chaine = Environment.GetEnvironmentVariable("POLARIS_DB");
                return string.IsNullOrEmpty(chaine) ? ConnexionParDefaut : chaine;
            }
        }

        static ContexteMetier()
        {
            // Les timestamp with time zone (now()...) reviennent en heure locale, comme le code les compare aux colonnes timestamp.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public ContexteMetier() : this(ChaineConnexion) { }

        public ContexteMetier(string chaineConnexion)
        {
            _ChaineConnexion = chaineConnexion;
            _Connexion = new NpgsqlConnection(chaineConnexion);
            Logs = ULog.AppLog;
        }

        /// <summary>Vrai sur le terminal logique d'administration (TLR).</summary>
        public bool IsTLR { get; set; }

        public ULog Logs { get; set; }

        private ParamsValues _UserParams;

        /// <summary>Paramètres utilisateur (table parametres), lus au premier accès.</summary>
        public ParamsValues UserParams
        {
            get { return _UserParams ?? (_UserParams = new ParamsValues(this)); }
        }

        /// <summary>API web du service de réplication.</summary>
        public RepClient.Api.ApiClients APIs { get; } = new RepClient.Api.ApiClients();

        /// <summary>Suivi et annulation du traitement en cours.</summary>
        public ProgressTraitment ProgressTraitment { get; set; }

        /// <summary>Journal <paramref name="nom"/> pour la durée du bloc, puis retour au précédent.</summary>
        public IDisposable UseLog(string nom)
        {
            return new JournalTemporaire(this, new ULog(nom));
        }

        private class JournalTemporaire : IDisposable
        {
            private readonly ContexteMetier _Ctx;
            private readonly ULog _Precedent;

            public JournalTemporaire(ContexteMetier ctx, ULog log)
            {
                _Ctx = ctx;
                _Precedent = ctx.Logs;
                ctx.Logs = log;
            }

            public void Dispose()
            {
                _Ctx.Logs = _Precedent;
            }
        }

        /// <summary>Réglages de session pour les écritures en masse.</summary>
        public void SetOptimisation()
        {
            SQLReader("SET synchronous_commit TO off");
        }

        public void RestaureOptimisation()
        {
            SQLReader("RESET synchronous_commit");
        }

        private readonly Dictionary<string, int?> _Tailles = new Dictionary<string, int?>();

        /// <summary>Valeur coupée à la longueur de la colonne table.colonne (varchar).</summary>
        public string ALaBonneTaille(string valeur, string table, string colonne)
        {
            string cle = table + "." + colonne;
            int? taille;
            if (!_Tailles.TryGetValue(cle, out taille))
            {
                SqlForEach("SELECT character_maximum_length FROM information_schema.columns WHERE table_name = {0} AND column_name = {1}",
                    d => taille = d.Get<int?>(0), table, colonne);
                _Tailles[cle] = taille;
            }
            return valeur != null && taille.HasValue && valeur.Length > taille.Value ? valeur.Substring(0, taille.Value) : valeur;
        }

        /// <summary>Première colonne de la première ligne, convertie.</summary>
        public T SqlGet<T>(string sql)
        {
            object v = SQLReader(sql);
            return v == null ? default(T) : (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Nouveau contexte sur une seconde connexion, pour les lectures en continu.</summary>
        public virtual ContexteMetier GetNewConnexion()
        {
            return new ContexteMetier(_ChaineConnexion) { IsTLR = IsTLR, Logs = Logs, ProgressTraitment = ProgressTraitment };
        }

        /// <summary>Première colonne de la première ligne ; null sans ligne ou pour NULL.</summary>
        public object SQLReader(string sql)
        {
            using (var cmd = Commande(sql, null))
            {
                object res = cmd.ExecuteScalar();
                return res is DBNull ? null : res;
            }
        }

        /// <summary>Appelle <paramref name="ligne"/> pour chaque ligne du résultat.</summary>
        public void SQLReader(string sql, Action<DataVega> ligne)
        {
            SqlForEach(sql, ligne);
        }

        /// <summary>
        /// Appelle <paramref name="ligne"/> pour chaque ligne ; les marques {0}, {1}... de la requête
        /// reçoivent les arguments en paramètres.
        /// </summary>
        public void SqlForEach(string sql, Action<DataVega> ligne, params object[] args)
        {
            using (var cmd = Commande(sql, args))
            using (var lecteur = cmd.ExecuteReader())
            {
                var data = new DataVega(lecteur);
                while (lecteur.Read())
                    ligne(data);
            }
        }

        /// <summary>Valeurs de la première colonne.</summary>
        public List<T> SqlList<T>(string sql)
        {
            var liste = new List<T>();
            SqlForEach(sql, d => liste.Add(d.Get<T>(0)));
            return liste;
        }

        public void SendToReplicateur(Instruction instruction)
        {
            Appliquer(new[] { instruction });
        }

        public void SendToReplicateur(Instruction instruction, Constantes.RepPriorities priorite, Constantes.JobTypes type,
            object donnees = null, bool attente = false, bool silencieux = false)
        {
            Appliquer(new[] { instruction });
        }

        public void SendToReplicateur(Instructions instructions, Constantes.RepPriorities priorite, Constantes.JobTypes type,
            object donnees = null, bool attente = false, bool silencieux = false)
        {
            Appliquer(instructions);
        }

        /// <summary>Envoi par lots de <paramref name="taille"/> instructions.</summary>
        public void SendToReplicateur(int taille, Instructions instructions, Constantes.RepPriorities priorite,
            Constantes.JobTypes type, object donnees = null, bool attente = false)
        {
            var lot = new List<Instruction>();
            foreach (Instruction i in instructions)
            {
                lot.Add(i);
                if (lot.Count == taille)
                {
                    Appliquer(lot);
                    lot.Clear();
                }
            }
            if (lot.Count > 0)
                Appliquer(lot);
        }

        /// <summary>Connexion du contexte, ouverte au premier usage.</summary>
        protected NpgsqlConnection Connexion
        {
            get
            {
                if (_Connexion.State == System.Data.ConnectionState.Closed)
                    _Connexion.Open();
                return _Connexion;
            }
        }

        /// <summary>
        /// Tient lieu de la file du réplicateur : les instructions sont appliquées tout de suite,
        /// dans une transaction.
        /// </summary>
        protected virtual void Appliquer(IEnumerable<Instruction> instructions)
        {
            using (var transaction = Connexion.BeginTransaction())
            {
                foreach (Instruction i in instructions)
                {
                    using (var cmd = new NpgsqlCommand(null, _Connexion, transaction))
                    {
                        i.Preparer(cmd);
                        i.Controler(cmd.ExecuteNonQuery());
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Commande sur la connexion du contexte ; avec des arguments, les marques {n} deviennent
        /// des paramètres.
        /// </summary>
        protected NpgsqlCommand Commande(string sql, object[] args)
        {
            var cmd = new NpgsqlCommand(null, Connexion);
            cmd.CommandText = args == null || args.Length == 0 ? sql : Parametrer(cmd, sql, args);
            return cmd;
        }

        /// <summary>Remplace chaque marque {n} par un paramètre portant args[n].</summary>
        internal static string Parametrer(NpgsqlCommand cmd, string sql, object[] args)
        {
            return Regex.Replace(sql, @"\{(\d+)\}", m => AjouterParametre(cmd, args[int.Parse(m.Groups[1].Value)]));
        }

        internal static string AjouterParametre(NpgsqlCommand cmd, object valeur)
        {
            string nom = "@p" + cmd.Parameters.Count;
            NpgsqlParameter p = cmd.Parameters.AddWithValue(nom, valeur ?? DBNull.Value);
            // Un texte part sans type, comme un littéral : la base le convertit vers le type de la colonne.
            if (valeur is string)
                p.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
            return nom;
        }

        public virtual void Dispose()
        {
            _Connexion.Dispose();
        }
    }
}
