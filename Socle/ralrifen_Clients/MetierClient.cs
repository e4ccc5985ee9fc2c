using System;
using RepGestionBase;
using RepGestionBase.Replication;

namespace ralrifen_Clients
{
    /// <summary>
    /// Règles de gestion des clients (membres).
    /// </summary>
    public static class MetierClient
    {
        /// <summary>
        /// Fusionne le membre <paramref name="absorbe"/> dans <paramref name="garde"/> : ses cartes
        /// passent au membre gardé, il est mis en quarantaine, et la table mappage garde la trace
        /// de la fusion.
        /// </summary>
        public static void FusionUnClient(ContexteMetier ctx, long absorbe, long garde)
        {
            DateTime maintenant = DateTime.Now;
            var instructions = new Instructions();
            instructions.Add(new InsUpdateConditionMagic("carte",
                new[] { new Field("no_membre", garde), new Field("t_lastmodif", maintenant) },
                "no_membre = {0}", new[] { new Field("no_membre", absorbe) }) { Erreur = false });
            instructions.Add(new InsUpdateConditionMagic("membre",
                new[] { new Field("quarantaine", 1), new Field("t_lastmodif", maintenant) },
                "no_membre = {0}", new[] { new Field("no_membre", absorbe) }));
            instructions.Add(new InsInsertMagic("mappage", new Field("nomtable", "membre"),
                new Field("vno_interne", absorbe.ToString()), new Field("no_interne", garde), new Field("t_lastmodif", maintenant)));
            ctx.SendToReplicateur(instructions, RepCommon.Constantes.RepPriorities.UrgentConnecte, RepCommon.Constantes.JobTypes.Transactionel);
        }
    }
}
