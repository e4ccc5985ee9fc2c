/*
 * Installs the pg_trgm, fuzzystrmatch and unaccent PostgreSQL extensions in the configured
 * database over a root-mode connection. IF NOT EXISTS makes each statement do nothing when the
 * extension is already present, so the run can be repeated. A failure skips the remaining
 * statements and propagates out of Run, and the connection is released in the finally block.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace TechUtils.Utilitaires
{
    public class ExtentionPg_trgm : IUtilitaires
    {
        public override string ToString()
        {
            return "Mise en place de l'extention de code pour la gestion client";
        }

        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
            try
            {
                SqlConnexion(true);

                CancelCheck();

                IDbCommand cmd = CreateQuery("CREATE EXTENSION IF NOT EXISTS pg_trgm;");
                cmd.ExecuteNonQuery();

                cmd = CreateQuery("CREATE EXTENSION IF NOT EXISTS fuzzystrmatch;");
                cmd.ExecuteNonQuery();

                cmd = CreateQuery("CREATE EXTENSION IF NOT EXISTS unaccent;");
                cmd.ExecuteNonQuery();
            }
            catch (Exception E)
            {
                throw E;
            }
            finally
            {
                SqlDeconnexion();
            }
        }
    }
}
