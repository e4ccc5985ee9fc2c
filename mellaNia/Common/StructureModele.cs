using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace mellaNia.Common
{
    /// <summary>Référence à une ligne d'une table de Polaris (marque, fournisseur, saison...).</summary>
    public class GroupRef
    {
        public long? No { get; set; }
        public string LibellePolaris { get; set; }
    }

    /// <summary>Commande showroom d'un magasin pour une taille.</summary>
    public class CdeMagasin
    {
        public string CodeMagasin { get; set; }
        public decimal Qte { get; set; }
        /// <summary>Quantité éclatée.</summary>
        public decimal QteEcla { get; set; }
    }

    /// <summary>Une taille d'un modèle importé.</summary>
    public class structureTaille
    {
        public string Taille { get; set; }
        public decimal? PCF { get; set; }
        public decimal? Pv { get; set; }
        public decimal? PvHT { get; set; }
        public decimal? FTaille { get; set; }
        /// <summary>Commandes showroom de la taille, par code magasin.</summary>
        public Dictionary<string, CdeMagasin> _CdeMagasins { get; set; } = new Dictionary<string, CdeMagasin>();
    }

    /// <summary>
    /// Modèle lu dans un fichier fournisseur ; la table tmpmodele le garde en JSON.
    /// </summary>
    public class StructureModele
    {
        public GroupRef Fournisseur { get; set; }
        public GroupRef Classification { get; set; }
        public GroupRef Collection { get; set; }
        public GroupRef Marque { get; set; }
        public GroupRef Categorie1 { get; set; }
        public GroupRef Categorie2 { get; set; }
        public GroupRef Categorie3 { get; set; }
        public GroupRef Categorie4 { get; set; }
        public GroupRef Niveau1 { get; set; }
        public GroupRef Niveau2 { get; set; }
        public GroupRef Niveau3 { get; set; }
        public GroupRef Niveau4 { get; set; }
        public GroupRef GrilleTaille { get; set; }
        public GroupRef Pays { get; set; }
        public GroupRef Saison { get; set; }

        public string Code_Modele { get; set; }
        public string ZoneModele { get; set; }
        public string ZoneCritmod { get; set; }
        public string LibelleModele { get; set; }
        public string LibelleCritere { get; set; }
        public string Largeurs { get; set; }
        public string Hauteurs { get; set; }
        public string Longueurs { get; set; }
        public string CodeDouane { get; set; }
        public string TagCritere { get; set; }
        public string garantiedure { get; set; }
        public string garantielegale { get; set; }
        public string Indices { get; set; }
        public string Poids { get; set; }

        /// <summary>Propriétés étendues du modèle et du critère.</summary>
        public string[] ProprieteModele { get; set; } = new string[0];
        public string[] ProprieteCritmod { get; set; } = new string[0];

        public structureTaille[] Tailles { get; set; } = new structureTaille[0];

        /// <summary>Prix du modèle : coût d'achat, vente TTC, vente HT.</summary>
        public decimal? PCF { get; set; }
        public decimal? Pv { get; set; }
        public decimal? PvHT { get; set; }

        /// <summary>Vrai si une taille porte un facteur FTaille non nul.</summary>
        public bool isFTaille { get; set; }

        /// <summary>Date de précommande showroom.</summary>
        public DateTime? Dateprecde { get; set; }

        public long? No_CritMod { get; set; }
        public long? No_Modele { get; set; }

        /// <summary>Totaux des commandes showroom de toutes les tailles et tous les magasins.</summary>
        public decimal QteCde { get; set; }
        public decimal QteEclaCde { get; set; }

        /// <summary>Recalcule les totaux de commande depuis les commandes des tailles.</summary>
        public void CalculCde()
        {
            IEnumerable<CdeMagasin> cdes = (Tailles ?? new structureTaille[0])
                .SelectMany(t => t._CdeMagasins == null ? Enumerable.Empty<CdeMagasin>() : t._CdeMagasins.Values);
            QteCde = cdes.Sum(c => c.Qte);
            QteEclaCde = cdes.Sum(c => c.QteEcla);
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
