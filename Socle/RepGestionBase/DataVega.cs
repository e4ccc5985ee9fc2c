/*
 * Wraps an open data reader so callers read the current row's columns by index as typed values;
 * every typed accessor goes through Get, which turns a database NULL into the type's default and
 * converts other values with the invariant culture.
 */
using System;
using System.Data;

namespace RepGestionBase
{
    /// <summary>
    /// Ligne courante d'une lecture SQL. Les accesseurs rendent la valeur par défaut du type
    /// (null, 0, DateTime.MinValue, false) pour un NULL.
    /// </summary>
    public class DataVega
    {
        public DataVega(IDataReader lecteur)
        {
            DataReader = lecteur;
        }

        public IDataReader DataReader { get; private set; }

        public T Get<T>(int colonne)
        {
            object v = DataReader.GetValue(colonne);
            if (v == null || v is DBNull)
                return default(T);
            if (v is T)
                return (T)v;
            // For a nullable target such as int?, conversion aims at the underlying int, since
            // Convert.ChangeType cannot target Nullable; a stored short 5 read as int? gives 5.
            Type cible = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(v, cible, System.Globalization.CultureInfo.InvariantCulture);
        }

        public long GetInt64(int colonne) { return Get<long>(colonne); }

        public int GetInt32(int colonne) { return Get<int>(colonne); }

        public string GetString(int colonne) { return Get<string>(colonne); }

        public decimal GetDecimal(int colonne) { return Get<decimal>(colonne); }

        public DateTime GetDateTime(int colonne) { return Get<DateTime>(colonne); }

        public bool GetBoolean(int colonne) { return Get<bool>(colonne); }
    }
}
