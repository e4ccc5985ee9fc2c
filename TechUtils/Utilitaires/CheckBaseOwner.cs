/*
 * Repairs the PostgreSQL accounts, ownership and privileges of the replication database. Run opens
 * a root-mode connection and creates each configured account, then re-sets its password, grants on
 * the database and creates it; executeSQL ignores every SQL error in these steps. It then hands to
 * the configured user the tables, views, materialized views, functions and aggregates of the
 * public schema that it does not own. Finally it grants full rights to that user and read rights
 * to the read-only user, on the schema's tables and on materialized views. The connection is
 * released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;

namespace TechUtils.Utilitaires
{
    public class CheckBaseOwner : IUtilitaires
    {
        public override string ToString()
        {
            return "Réparation des permissions de la base";
        }

        /// <summary>
        /// Doubles single quotes for use inside an SQL string literal, so l'abc becomes l''abc;
        /// null stays null.
        /// </summary>
        private static string EscapeLiteral(string Value)
        {
            return Value == null ? null : Value.Replace("'", "''");
        }

        /// <summary>
        /// Lists the relations of kind r, v and m in the public schema whose owner differs from the
        /// configured user, then alters each one. The current_database() filter compares with the
        /// database name from the connection URL, so when the two differ no row comes back and
        /// nothing is changed.
        /// </summary>
        private void DoCheckTableOwner()
        {
            CancelCheck();

            Log("Vérification du propriétaire des tables, des vues et des vues matérialisées...", LogType.Step);

            int TotalCount = 0;
            int ErrorCount = 0;
            int FixCount = 0;

            IDbCommand cmd = CreateQuery(string.Format(@"SELECT c.relname::information_schema.sql_identifier AS table_name, pg_get_userbyid(c.relowner) AS owner, c.relkind = 'm'::""char"" AS materialized " +
              @"FROM pg_namespace nc, pg_class c " +
              @"WHERE c.relnamespace = nc.oid AND (c.relkind = 'v'::""char"" OR c.relkind = 'r'::""char""  OR c.relkind = 'm'::""char"" ) " +
  "AND NOT pg_is_other_temp_schema(nc.oid) AND nc.nspname::information_schema.sql_identifier = 'public' "+
  "AND current_database()::information_schema.sql_identifier = '{0}'", EscapeLiteral(Configuration.SQLServerURL.Path)));

            // Changes are gathered first and applied only after the reader is closed, so no
            // command runs on the connection while the reader is still open.
            List<string> FixTables = new List<string>();

            IDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    CancelCheck();
                    TotalCount++;
                    string table_name = reader.GetString(0);
                    string owner = reader.GetString(1);
                    bool isMaterialized = reader.GetBoolean(2);
                    if (owner != Configuration.SQLServerURL.User)
                    {
                        string obj = "TABLE";
                        // Regular tables and views both keep the TABLE keyword; only materialized
                        // views get MATERIALIZED VIEW.
                        if (isMaterialized) obj = "MATERIALIZED VIEW";
                        FixTables.Add(string.Format("{0} {1}", obj, table_name));
                    }
                }
            }
            finally
            {
                reader.Close();
            }

            foreach (string tablename in FixTables)
            {
                Log(string.Format("Correction du propriétaire de «{0}», vers {1} ...", tablename, Configuration.SQLServerURL.User), LogType.Infos);
                cmd = CreateQuery(string.Format("ALTER {0} OWNER TO {1}", tablename, Configuration.SQLServerURL.User));
                // A failed ALTER is counted and logged, and the loop goes on with the next object.
                try
                {
                    cmd.ExecuteNonQuery();
                    FixCount++;
                }
                catch (Exception Ex)
                {
                    ErrorCount++;
                    Log(Ex.Message, LogType.Infos);
                }
            }

            Log(string.Format("{0} tables, vues et vues matérialisées contrôlées, {1} correction(s) effectuée(s), {2} erreur(s) de correction !", TotalCount, FixCount, ErrorCount), LogType.Infos);

        }

        /// <summary>
        /// Applies the same two-phase check as DoCheckTableOwner to the functions and aggregates of
        /// the public schema.
        /// </summary>
        private void DoCheckFunctionsOwner()
        {
            CancelCheck();

            Log("Vérification du propriétaire des fonctions...", LogType.Step);

            int TotalCount = 0;
            int ErrorCount = 0;
            int FixCount = 0;



            Npgsql.NpgsqlConnection connection = SqlConnection as Npgsql.NpgsqlConnection;

            // The regprocedure cast yields the name with its argument types, for example
            // f(integer,text), so each ALTER targets a single overload.
            string SQL = string.Format(@"SELECT f.oid::regprocedure::varchar, pg_get_userbyid(f.proowner) AS owner, f.prokind = 'a' AS aggregat " +
  "FROM pg_proc AS f LEFT JOIN pg_namespace ncf ON (ncf.oid = f.pronamespace) " +
  "WHERE ncf.nspname::information_schema.sql_identifier = 'public' AND current_database()::information_schema.sql_identifier = '{0}'", EscapeLiteral(Configuration.SQLServerURL.Path));

            // PostgreSQL 11 replaced pg_proc.proisagg with prokind, so servers older than 11, and
            // any connection that is not an NpgsqlConnection, use the proisagg form.
            if (connection == null || connection.PostgreSqlVersion.Major < 11)
            {
                SQL = string.Format(@"SELECT f.oid::regprocedure::varchar, pg_get_userbyid(f.proowner) AS owner, f.proisagg AS aggregat " +
  "FROM pg_proc AS f LEFT JOIN pg_namespace ncf ON (ncf.oid = f.pronamespace) " +
  "WHERE ncf.nspname::information_schema.sql_identifier = 'public' AND current_database()::information_schema.sql_identifier = '{0}'", EscapeLiteral(Configuration.SQLServerURL.Path));
            }

            IDbCommand cmd = CreateQuery(SQL);

            List<string> FixFunctions = new List<string>();

            IDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    CancelCheck();
                    TotalCount++;
                    string func_name = reader.GetString(0);
                    string owner = reader.GetString(1);
                    bool isAggregat = reader.GetBoolean(2);
                    if (owner != Configuration.SQLServerURL.User)
                    {
                        string obj = "FUNCTION";
                        if (isAggregat) obj = "AGGREGATE";
                        FixFunctions.Add(string.Format("{0} {1}", obj, func_name));
                    }
                }
            }
            finally
            {
                reader.Close();
            }

            foreach (string funcname in FixFunctions)
            {
                Log(string.Format("Correction du propriétaire de «{0}», vers {1} ...", funcname, Configuration.SQLServerURL.User), LogType.Infos);
                cmd = CreateQuery(string.Format("ALTER {0} OWNER TO {1}", funcname, Configuration.SQLServerURL.User));
                try
                {
                    cmd.ExecuteNonQuery();
                    FixCount++;
                }
                catch (Exception Ex)
                {
                    ErrorCount++;
                    Log(Ex.Message, LogType.Infos);
                }
            }

            Log(string.Format("{0} fonctions contrôlées, {1} correction(s) effectuée(s), {2} erreur(s) de correction !", TotalCount, FixCount, ErrorCount), LogType.Infos);

        }


        /// <summary>
        /// Grants all privileges to the configured user on every entry of the loaded Schema except
        /// views. A failed grant is logged and does not stop the loop.
        /// </summary>
        private void DoFixRights()
        {
            CancelCheck();

            Log("Attribution des droits d'écriture sur les tables...", LogType.Step);

            foreach (RepCommon.InfoTable t in Schema)
            {
                CancelCheck();
                if (t.TypeTable != RepCommon.TypeTable.View)
                {
                    ExecuteGrant(string.Format("GRANT ALL PRIVILEGES ON TABLE {0} TO {1}", t.Table, Configuration.SQLServerURL.User), t.Table);
                }
            }
        }

        /// <summary>
        /// Walks Schema in the same way as DoFixRights, but grants only SELECT, to the read-only
        /// account from SQLServerROURL.
        /// </summary>
        private void DoFixReadOnlyRights()
        {
            CancelCheck();

            Log("Attribution des droits de lecture sur les tables...", LogType.Step);

            foreach (RepCommon.InfoTable t in Schema)
            {
                CancelCheck();
                if (t.TypeTable != RepCommon.TypeTable.View)
                {
                    ExecuteGrant(string.Format("GRANT SELECT ON TABLE {0} TO {1}", t.Table, Configuration.SQLServerROURL.User), t.Table);
                }
            }
        }

        /// <summary>
        /// Materialized views are read from pg_class rather than from Schema. Each one gets full
        /// rights for the main user and SELECT for the read-only user. Names are buffered so the
        /// reader is closed before any GRANT runs.
        /// </summary>
        private void DoFixMaterializedViewsRights()
        {
            CancelCheck();

            Log("Attribution des droits sur les vues matérialisées...", LogType.Step);

            List<string> MaterViews = new List<string>();


            IDataReader reader = CreateQuery("SELECT c.relname FROM pg_class c LEFT JOIN pg_namespace n ON (n.oid = c.relnamespace) WHERE c.relkind = 'm'::\"char\" AND n.nspname = 'public'").ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    CancelCheck();
                    MaterViews.Add(reader.GetString(0));
                }
            }
            finally
            {
                reader.Close();
            }


            foreach (string viewname in MaterViews)
            {
                CancelCheck();
                ExecuteGrant(string.Format("GRANT ALL PRIVILEGES ON TABLE {0} TO {1}", viewname, Configuration.SQLServerURL.User), viewname);
                ExecuteGrant(string.Format("GRANT SELECT ON TABLE {0} TO {1}", viewname, Configuration.SQLServerROURL.User), viewname);
            }

            Log(string.Format("{0} vue(s) matérialisée(s) contrôlée(s) !", MaterViews.Count), LogType.Infos);

        }

        /// <summary>
        /// Runs one statement, logs a failure together with the relation name instead of throwing,
        /// then disposes the command.
        /// </summary>
        private void ExecuteGrant(string Query, string Relation)
        {
            IDbCommand cmd = CreateQuery(Query);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Log(string.Format("Erreur lors de l'attribution sur {0} : ", Relation) + Ex.Message, LogType.Infos);
            }
            cmd.Dispose();
        }

        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
            try
            {
                // Opens the connection in root mode and loads Schema, which the later grant steps
                // walk.
                SqlConnexion(true);

                string CreateUser = string.Format("CREATE USER {0} WITH PASSWORD '{1}';",Configuration.SQLServerURL.User, EscapeLiteral(Configuration.SQLServerURL.Password));
                string CreateROUser = string.Format("CREATE USER {0} WITH PASSWORD '{1}';", Configuration.SQLServerROURL.User, EscapeLiteral(Configuration.SQLServerROURL.Password));
                string GrantDatabase = string.Format("CREATE DATABASE {0} OWNER {1}", Configuration.SQLServerURL.Path, Configuration.SQLServerURL.User);
                string GrantAll = string.Format("GRANT ALL PRIVILEGES ON DATABASE \"{0}\" TO \"{1}\" WITH GRANT OPTION;", Configuration.SQLServerURL.Path, Configuration.SQLServerURL.User);
                executeSQL(CreateUser);
                // CREATE fails when the account already exists, and its error is ignored; the
                // ALTER form then sets the password in either case.
                executeSQL(CreateUser.Replace("CREATE", "ALTER"));

                executeSQL(CreateROUser);
                executeSQL(CreateROUser.Replace("CREATE", "ALTER"));

                // Both statements go through executeSQL, so an existing database or a refused
                // grant does not stop the run.
                executeSQL(GrantAll);
                executeSQL(GrantDatabase);

                DoCheckTableOwner();
                DoCheckFunctionsOwner();

                DoFixRights();
                DoFixReadOnlyRights();
                DoFixMaterializedViewsRights();
            }
            finally
            {
                SqlDeconnexion();
            }
            Log("Contrôle terminé !", LogType.Titre);
        }

        public void executeSQL(string Query)
        {
            // The password literal is masked before logging, so PASSWORD 'a''b' becomes PASSWORD
            // '********'; the pattern accepts doubled quotes as part of the literal.
            string LoggedQuery = Query == null ? Query : System.Text.RegularExpressions.Regex.Replace(Query, "PASSWORD '(?:[^']|'')*'", "PASSWORD '********'");
            Log(string.Format("Contrôle {0}", LoggedQuery), LogType.Infos);
            IDbCommand cmd = CreateQuery(Query);
            // Every error is swallowed, so callers cannot tell whether a statement succeeded.
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch
            {

            }
        }
    }
}
