/*
 * Rebuilds the indexes and then runs VACUUM ANALYZE on each normal table of the loaded schema,
 * over a root-mode connection. An error in either statement is logged with the table name and the
 * loop goes on.
 */
using System;
using System.Windows.Forms;
using System.Data;
using RepCommon;

namespace TechUtils.Utilitaires
{
    public class MaintenanceBase : IUtilitaires
    {
        public override string ToString()
        {
            return "Maintenance de la base SQL";
        }

        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
            try
            {
                SqlConnexion(true);

                CancelCheck();
            
                foreach (RepCommon.InfoTable t in Schema)
                {
					CancelCheck();

					// TypeTable.Normal excludes views and any other kind the schema reports.
					if (t.TypeTable == TypeTable.Normal)
                    {
                        Log(string.Format("Reindexation de la table «{0}»...", t.Table), LogType.Step);
                        IDbCommand cmd = CreateQuery(string.Format("REINDEX TABLE {0}", t.Table));
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            Log(string.Format("Erreur lors du réindex sur {0} : ", t.Table) + Ex.Message, LogType.Infos);
                        }
                        // Each command is disposed before the next one is created on the same
                        // connection.
                        cmd.Dispose();

						CancelCheck();

						Log(string.Format("Vacuum/Analyze de la table «{0}»...", t.Table), LogType.Step);
                        cmd = CreateQuery(string.Format("VACUUM ANALYZE {0}", t.Table));
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            Log(string.Format("Erreur lors du VACUUM sur {0} : ", t.Table) + Ex.Message, LogType.Infos);
                        }
                        cmd.Dispose();
                    }
                }
            }
            catch(Exception E2)
            {
                throw E2;
            }
            finally
            {
                // The connection is released even when a cancel or another exception leaves the
                // loop.
                SqlDeconnexion();
            }
        }
    }
}
