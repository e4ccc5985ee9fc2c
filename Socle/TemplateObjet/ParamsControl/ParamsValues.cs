/*
 * Loads every name/value row of the parametres table once, at construction, into a
 * case-insensitive dictionary; the typed getters all read through GetString, so a missing name or
 * a NULL value reads as an empty string, false or 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Paramètres utilisateur, lus dans la table parametres (nom, valeur). Un paramètre absent
    /// vaut faux, 0 ou une chaîne vide.
    /// </summary>
    public class ParamsValues : IParamsValues
    {
        private readonly Dictionary<string, string> _Valeurs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ParamsValues(ContexteMetier ctx)
        {
            // A name present twice keeps the last row read, because the indexer overwrites.
            ctx.SqlForEach("SELECT nom, valeur FROM parametres", d => _Valeurs[d.GetString(0)] = d.GetString(1));
            LocalComportement = new LocalComportement { MonnaieDefaut = GetString("ParamsMonnaieDefaut") };
        }

        /// <summary>Comportement local du poste.</summary>
        public LocalComportement LocalComportement { get; private set; }

        public string GetString(string nom)
        {
            string v;
            return _Valeurs.TryGetValue(nom, out v) && v != null ? v : "";
        }

        public bool GetBool(string nom)
        {
            string v = GetString(nom).Trim();
            // Only "1" or "true" in any case count as true; "yes" or "0" give false.
            return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
        }

        public int GetInt32(string nom)
        {
            // The cast does not clamp: in an unchecked context 4294967297 keeps its low 32 bits
            // and reads as 1.
            return (int)GetInt64(nom);
        }

        public long GetInt64(string nom)
        {
            long v;
            // Text that is not a whole number, such as "12.5" or "abc", reads as 0.
            return long.TryParse(GetString(nom).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
        }
    }
}
