using System.Collections.Generic;
using mellaNia.Common;
using RepGestionBase;

namespace mellaNia.Importateur
{
    /// <summary>Colonnes d'un fichier fournisseur.</summary>
    public enum ChampDImportation
    {
        Gencod,
        Magasin,
        qteCdeShowroom,
        qteEclatShowroom,
        dateCdeShowroom
    }

    /// <summary>Réglage d'une colonne d'import.</summary>
    public class InfoChamp
    {
        public bool Actif { get; set; }
    }

    /// <summary>Modèles de référence d'un import.</summary>
    public interface IModeleRef
    {
    }

    /// <summary>
    /// Base des importateurs de fichiers fournisseurs.
    /// </summary>
    public class Extracteur
    {
        /// <summary>Colonnes lues dans le fichier importé.</summary>
        protected Dictionary<ChampDImportation, InfoChamp> _InfoImportation = new Dictionary<ChampDImportation, InfoChamp>();

        /// <summary>Fournisseur de chaque marque, par numéro de marque.</summary>
        public Dictionary<long, GroupRef> dicMarque = new Dictionary<long, GroupRef>();

        /// <summary>Le fournisseur de la marque s'il est connu, sinon le fournisseur donné.</summary>
        public static GroupRef GetFournVsMarque(ContexteMetier ctx, GroupRef marque, GroupRef fournisseur, Dictionary<long, GroupRef> dicMarque)
        {
            GroupRef fournMarque;
            if (marque != null && marque.No.HasValue && dicMarque != null && dicMarque.TryGetValue(marque.No.Value, out fournMarque) && fournMarque != null)
                return fournMarque;
            return fournisseur;
        }
    }
}
