using System;
using System.Collections.Generic;
using TemplateObjet;

namespace lansaVex
{
    /// <summary>
    /// Arguments de configuration pour la synchronisation Polaris → Avomark.
    /// </summary>
    public class CronArgsAvomark : SerializableXml<CronArgsAvomark>
    {
        // === Temporisation et limites ===
        public int DureeMaxMinutes;
        /// <summary>
        /// A value of 0 is the field's default.
        /// </summary>
        public int LimiteTest = 0;
        /// <summary>
        /// Field initializers supply the values used when the serialized file omits an element.
        /// </summary>
        public bool ModeSimulation = false;
        public bool EnvoyerCarteParSMS;

        // === Options de traitement ===
        public bool MiroirOptin = false;
        /// <summary>
        /// This option and the one above are off unless the configuration sets them.
        /// </summary>
        public bool RetirerConsentementsALaSuppression = false;

        /// <summary>1 = pourcent, 2 = montant fixe</summary>
        public int TypeBonMontant;

        /// <summary>
        /// Each of these three import filters is independent, and all are off by default.
        /// </summary>
        public bool ImporterBonsConsommes = false;
        public bool ImporterBonsExpires = false;
        public bool ImporterBonSansClient = false;

        // === Périmètre magasins ===
        public List<string> Magasins = new List<string>();

        // === Périmètre d'exécution (quoi traiter) ===

        /// <summary>Exporter les clients Polaris vers Avomark</summary>
        public bool ExportClients = true;

        /// <summary>Exporter les ventes Polaris vers Avomark</summary>
        public bool ExportVentes = true;

        /// <summary>Importer les bons depuis Avomark vers Polaris</summary>
        public bool ImportBons = true;

        // === Reprise ===
        public DateTime RepriseClients = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue is the default for every resume date, so without a stored date nothing
        /// restricts the start point.
        /// </summary>
        public DateTime RepriseVentes = DateTime.MinValue;
        public DateTime RepriseBons = DateTime.MinValue;

        // === Paramétrage des lots ===

        /// <summary>Taille des lots clients (max 1000 selon API Avomark)</summary>
        public int TailleLotClients = 200;

        /// <summary>Taille des lots ventes</summary>
        public int TailleLotVentes = 50;

        // === Paramétrage réseau ===

        /// <summary>Nombre de tentatives en cas d'erreur réseau</summary>
        public int NbRetryReseau = 5;

        /// <summary>Délai en ms entre les tentatives</summary>
        public int DelaiRetryMs = 3000;

        /// <summary>Nombre maximal d'erreurs consécutives</summary>
        public int MaxErreursConsecutives = 10;

        // === Paramétrage Avomark ===

        /// <summary>Créer automatiquement une carte virtuelle pour les nouveaux clients</summary>
        public bool CreerCarteVirtuelle = true;

        /// <summary>Type de carte par défaut (ex: onlyVirtual)</summary>
        public string TypeCarteAvomark = "onlyVirtual";

        /// <summary>Exclure les clients sans au moins email ou mobile</summary>
        public bool ExclureSansContact = true;

        /// <summary>Valeur de civilité correspondant à Homme dans Avomark</summary>
        public string CiviliteHomme = "Mr";

        /// <summary>Valeur de civilité correspondant à Femme dans Avomark</summary>
        public string CiviliteFemme = "Mme";

        /// <summary>Indicatif téléphonique par défaut quand le numéro n'en a pas (ex: 33)</summary>
        public string IndicatifParDefaut = "33";

        /// <summary>Désactiver dans Avomark les clients supprimés dans Polaris</summary>
        public bool DesactiverSupprimes = true;

        /// <summary>ID de l'opération à laquelle rattacher les opt-ins clients</summary>
        public int OperationIdDefaut = 1;

        /// <summary>Traiter les ventes des clients absents dans le lot clients</summary>
        public bool RattrapageClientVente = true;

        /// <summary>Type de bon pour les avoirs basés sur pourcentage (Polaris TypeAvoir=1)</summary>
        public int TypeBonPourcentage = 1;

        /// <summary>Préfixe du code bon pour tracer l'origine (CONCAT devant NumBon)</summary>
        public string PrefixeCodeBon = "";

        /// <summary>Quarantaine sécurité en cas de FT_NBMAX atteint</summary>
        public bool QuarantaineBonsConsommes = true;

        /// <summary>Codes statut Avomark traités comme "supprimé" (désactivation), séparés par virgule.
        /// Ex: "30,40" = programme résilié (30) et bon nul (40). Vide = ne pas différencier les statuts.</summary>
        public string StatutsNeutralisables = "";

        /// <summary>
        /// This returns a new set on every call, so callers may modify it freely. A null or empty
        /// setting gives an empty set, which per the setting's description means statuses are not
        /// distinguished.
        /// </summary>
        public HashSet<int> GetStatutsNeutralisables()
        {
            var result = new HashSet<int>();
            if (string.IsNullOrEmpty(StatutsNeutralisables))
                return result;
            // Commas, semicolons and spaces all act as separators, and empty tokens are dropped.
            // For example, "30, 40;;40" yields the tokens 30, 40 and 40.
            foreach (string s in StatutsNeutralisables.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int code;
                // Tokens that are not integers are skipped without an error. Duplicates collapse
                // in the set, so "30,x,40,40" gives {30, 40}.
                if (int.TryParse(s.Trim(), out code))
                    result.Add(code);
            }
            return result;
        }
    }
}
