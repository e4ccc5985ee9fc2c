/*
 * Reads the names of the public schema's ordinary tables, views and materialized views from the
 * PostgreSQL catalog, in name order. GetShema runs one query on the caller's connection, which it
 * neither opens nor closes, and adds one InfoTable per result row.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace RepCommon
{
    public enum TypeTable
    {
        Normal,
        View,
        MaterializedView
    }

    /// <summary>Une table ou vue du schéma public.</summary>
    public class InfoTable
    {
        public string Table { get; set; }
        public TypeTable TypeTable { get; set; }
    }

    /// <summary>Tables et vues du schéma public d'une base.</summary>
    public class InfoTables : List<InfoTable>
    {
        public static InfoTables GetShema(DbConnection connexion)
        {
            var schema = new InfoTables();
            using (DbCommand cmd = connexion.CreateCommand())
            {
                cmd.CommandText = @"SELECT c.relname, c.relkind FROM pg_class AS c JOIN pg_namespace AS n ON (n.oid = c.relnamespace)
WHERE n.nspname = 'public' AND c.relkind IN ('r', 'v', 'm') ORDER BY c.relname";
                using (DbDataReader lecteur = cmd.ExecuteReader())
                    while (lecteur.Read())
                    {
                        // The query keeps only relkind 'r', 'v' and 'm', so any letter other than
                        // 'r' or 'v' is 'm'. For example, 'v' maps to View and 'm' to
                        // MaterializedView.
                        char genre = lecteur.GetChar(1);
                        schema.Add(new InfoTable
                        {
                            Table = lecteur.GetString(0),
                            TypeTable = genre == 'r' ? TypeTable.Normal : genre == 'v' ? TypeTable.View : TypeTable.MaterializedView
                        });
                    }
            }
            return schema;
        }
    }
}
