/*
 * Looks up, replaces and removes the cachemembre rows that link a member number to an Avomark key
 * under a prefix, and indexes card keys in memory. Reads query the context directly, while writes
 * are queued to the replicator at critical priority as individual operations.
 */
using System;
using System.Collections.Generic;
using static solsaVex.ExternalApi.AvomarkApi;

namespace lansaVex
{
    /// <summary>
    /// Lecture / écriture / suppression du lien Norratro ↔ Avomark dans la table
    /// cachemembre.
    /// </summary>
    internal static class AvomarkLien
    {
        /// <summary>
        /// When several rows exist for the same member and prefix, the lowest no_cachemembre wins,
        /// so the answer stays stable.
        /// </summary>
        internal static string GetCle(RepGestionBase.ContexteMetier ctx, long noMembre, string prefix)
        {
            return (string)ctx.SQLReader(String.Format(
                "SELECT cle FROM cachemembre WHERE no_membre = {0} AND prefix = '{1}' ORDER BY no_cachemembre LIMIT 1",
                noMembre, Echapper(prefix)));
        }

        internal static void Ecrire(RepGestionBase.ContexteMetier ctx, long noMembre, string prefix, string cle)
        {
            // A null or empty key writes nothing and keeps any existing link; removal goes through
            // Supprimer.
            if (string.IsNullOrEmpty(cle))
                return;
            var instr = new RepGestionBase.Replication.Instructions();
            // Queuing the delete before the insert makes the new key replace earlier rows for this
            // member and prefix instead of adding one more.
            instr.Add(new RepGestionBase.Replication.InstructionDeleteWithCondition(
                "cachemembre", "no_membre = {0} AND prefix = '" + Echapper(prefix) + "'",
                new RepGestionBase.Replication.Field("no_membre", noMembre)));
            instr.Add(new RepGestionBase.Replication.InsInsertMagic("cachemembre",
                new RepGestionBase.Replication.Field("no_membre", noMembre),
                new RepGestionBase.Replication.Field("prefix", prefix),
                new RepGestionBase.Replication.Field("cle", cle)));
            ctx.SendToReplicateur(instr,
                RepCommon.Constantes.RepPriorities.PRIORITY_HIGH_CRITIQUE,
                RepCommon.Constantes.JobTypes.TYPE_COMM_OPERATION_INDIVIDUELLE,
                null, false);
        }

        internal static void Supprimer(RepGestionBase.ContexteMetier ctx, long noMembre, string prefix)
        {
            var instr = new RepGestionBase.Replication.Instructions();
            instr.Add(new RepGestionBase.Replication.InstructionDeleteWithCondition(
                "cachemembre", "no_membre = {0} AND prefix = '" + Echapper(prefix) + "'",
                new RepGestionBase.Replication.Field("no_membre", noMembre)));
            ctx.SendToReplicateur(instr,
                RepCommon.Constantes.RepPriorities.PRIORITY_HIGH_CRITIQUE,
                RepCommon.Constantes.JobTypes.TYPE_COMM_OPERATION_INDIVIDUELLE,
                null, false);
        }

        /// <summary>
        /// Index local des cartes Avomark déjà rapatriées (clé → no_membre).
        /// </summary>
        internal static Dictionary<string, long> ChargerMapCartes(RepGestionBase.ContexteMetier ctx)
        {
            var map = new Dictionary<string, long>(StringComparer.Ordinal);
            ctx.SqlForEach(
                "SELECT cle, no_membre FROM cachemembre WHERE prefix = {0} AND cle IS NOT NULL",
                d =>
                {
                    string cle = d.GetString(0);
                    if (String.IsNullOrEmpty(cle))
                        return;
                    // A key linked to several members keeps the first row read; the check avoids
                    // the exception Add would throw on a duplicate.
                    if (!map.ContainsKey(cle))
                        map.Add(cle, d.Get<long>(1));
                }, TacheAvomark.PrefixCarte);
            return map;
        }

        private static string Echapper(string valeur)
        {
            // Doubles backslashes and single quotes for use inside a quoted SQL literal, so d'x
            // becomes d''x; null gives an empty string.
            return (valeur ?? "").Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
