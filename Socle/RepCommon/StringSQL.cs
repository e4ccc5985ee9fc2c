using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RepCommon
{
    /// <summary>
    /// Mises en forme de valeurs pour les requêtes SQL écrites en texte.
    /// </summary>
    public static class StringSQL
    {
        /// <summary>Date au format SQL "yyyy-MM-dd HH:mm:ss", sans guillemets.</summary>
        public static string FormatSQLDateTime(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Contenu d'un IN (...) : les valeurs en littéraux SQL, séparées par des virgules.</summary>
        public static string GenerationIN(List<string> valeurs)
        {
            return string.Join(",", (valeurs ?? new List<string>()).Select(v => "'" + (v ?? "").Replace("'", "''") + "'"));
        }
    }
}
