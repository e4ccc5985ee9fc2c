using System;
using System.IO;
using Npgsql;
using RepGestionBase;

namespace Tests
{
    /// <summary>
    /// Accès direct à la base de test (POLARIS_DB) pour préparer les données et relire le résultat.
    /// </summary>
    internal static class BaseDeTest
    {
        public static void Executer(string sql)
        {
            using (var cnx = new NpgsqlConnection(ContexteMetier.ChaineConnexion))
            {
                cnx.Open();
                using (var cmd = new NpgsqlCommand(sql, cnx))
                    cmd.ExecuteNonQuery();
            }
        }

        public static object Lire(string sql)
        {
            using (var cnx = new NpgsqlConnection(ContexteMetier.ChaineConnexion))
            {
                cnx.Open();
                using (var cmd = new NpgsqlCommand(sql, cnx))
                {
                    object v = cmd.ExecuteScalar();
                    return v is DBNull ? null : v;
                }
            }
        }

        /// <summary>Écrit le XML d'arguments d'une tâche dans un fichier temporaire.</summary>
        public static string FichierXml(string xml)
        {
            string chemin = Path.Combine(Path.GetTempPath(), "polaris-args-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(chemin, xml);
            return chemin;
        }
    }
}
