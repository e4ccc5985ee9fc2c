using System;
using ImpressionDirect.PlanchesEtiquettes;
using piu_GestionStock.Metier.Mouvement;
using Port;
using RepGestionBase;
using TemplateObjet;
using VegaControl;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// Un travail d'impression d'étiquettes de la liste des éditions. Soit Impression imprime
    /// elle-même, soit les documents (_NoBons...) donnent les planches.
    /// </summary>
    public class TypeEditionEtq
    {
        /// <summary>Intitulé affiché.</summary>
        public string Name;
        /// <summary>État affiché.</summary>
        public string Etat;
        /// <summary>0 à faire, 1 en cours, 2 terminé, 3 attente imprimante.</summary>
        public int EtatProgression;
        /// <summary>Clé de la file d'impression du serveur ; null : sans file.</summary>
        public string CleImprimante;
        /// <summary>Ticket de la file d'impression du serveur.</summary>
        public long? NoTicket;
        public TOptionPort port;
        /// <summary>Préparation : planches générées, rien n'est imprimé.</summary>
        public bool modePrepa;
        /// <summary>Impression Windows directe, sans aperçu.</summary>
        public bool Direct;
        /// <summary>Impression faite par l'appelant.</summary>
        public Action<ContexteMetier> Impression;
        /// <summary>Fenêtre invisible qui porte l'impression en cours.</summary>
        public VForm parentForm;
        public ProgressTraitment ProgressTraitment;

        /// <summary>Nature et numéros des documents dont imprimer les étiquettes.</summary>
        public MetierMvt.TypeRealMvt typeBon;
        public string[] _NoBons;
        /// <summary>Documents à passer aussi en entêtes (mouvements).</summary>
        public string[] _tmpNoBons;
        /// <summary>Lignes retenues des documents ; null : toutes.</summary>
        public string[] _NoLigneBons;
        public string _XMLFilter;
        public object args;
        /// <summary>Planches générées.</summary>
        public PlancheResult[] pes;
    }
}
