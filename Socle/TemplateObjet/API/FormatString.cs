using System.Text;
using System.Text.RegularExpressions;

namespace TemplateObjet.API
{
    /// <summary>
    /// Mises en forme de chaînes communes.
    /// </summary>
    public static class FormatString
    {
        /// <summary>
        /// Casse d'un prénom ou d'un nom : majuscule en tête de chaque partie (après un espace
        /// ou un trait d'union), minuscules ensuite. "de la tour" donne "De La Tour".
        /// </summary>
        public static string StylePrenom(string valeur)
        {
            if (string.IsNullOrEmpty(valeur))
                return valeur;
            var sb = new StringBuilder(valeur.Length);
            bool debut = true;
            foreach (char c in valeur)
            {
                sb.Append(debut ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
                debut = c == ' ' || c == '-';
            }
            return sb.ToString();
        }

        /// <summary>
        /// Première chaîne ni nulle ni vide du tableau ; null s'il n'y en a aucune.
        /// </summary>
        public static string PremiereChaineNonVide(string[] valeurs)
        {
            if (valeurs == null)
                return null;
            foreach (string v in valeurs)
                if (!string.IsNullOrWhiteSpace(v))
                    return v;
            return null;
        }

        /// <summary>Valeur à placer dans un littéral SQL : les apostrophes doublées.</summary>
        public static string SqlEscape(string valeur)
        {
            return valeur == null ? null : valeur.Replace("'", "''");
        }

        /// <summary>Vrai pour une adresse e-mail de forme valable (partie locale, @, domaine avec un point).</summary>
        public static bool IsMail(string valeur)
        {
            return !string.IsNullOrWhiteSpace(valeur)
                && Regex.IsMatch(valeur.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
