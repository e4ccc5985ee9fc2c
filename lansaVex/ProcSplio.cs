/*
 * Two scheduled tasks check and correct member data for the stores listed in their configuration.
 * The first task runs only on a TLR context. It finds non-quarantined members that share an email,
 * or that share a phone together with the same name, and merges them in pairs. It then marks phone
 * numbers held by several members as invalid, and builds a report with HTML bold headings in
 * OutArgs.Message. The second task moves a client family to another store when all of its ten
 * latest sales happened there, and sends those updates to the replicator in one call.
 */
using ralrifen_Systeme.Utilitaire;
using PlugIns;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace lansaVex
{
    /// <summary>
    /// Three independent checks, each switched on by its own configuration flag, run in a fixed
    /// order over one connection: email duplicates, phone plus name duplicates, then phone-only
    /// duplicates.
    /// </summary>
    public class TacheControle : CronTacheWithArgs<CronArgsControle>
    {
        private DateTime RefDate = DateTime.MinValue;

        public TacheControle() : base() { }

        /// <summary>
        /// Any duplicate found makes the run report an error, even when every merge succeeds, so
        /// the report gets attention.
        /// </summary>
        protected override void Run(RepGestionBase.ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            // Refuses to run on any other context and returns an error message without touching
            // data.
            if (!ctx.IsTLR)
            {
                OutArgs.IsError = true;
                OutArgs.Message = "Tâche autorisée seulement sur TLR";
                return;
            }

            this.RefDate = LastExecutionWithoutErrorBase;

            if (_Configuration.SynchroTotal > RefDate)
            {
                RefDate = DateTime.Now.AddYears(-3);
            }
            else RefDate = RefDate.AddMinutes(-15);


            OutArgs.IsError = false;
            OutArgs.Message = "";

            // count is reset at the start of each phone section so each section can print its own
            // heading once. countg keeps the total across all sections and drives the final error
            // flag.
            int count = 0;
            int countg = 0;

            try
            {
                using (ContexteMetier dctx = ctx.GetNewConnexion())
                {
                    StringBuilder strb;
                    List<long> vres;

                    strb = new StringBuilder();

                    if (_Configuration.Email)
                    {
                        // Each row is one email shared by at least two non-quarantined members of
                        // the configured stores. Column 2 holds the array of their member numbers.
                        dctx.SQLReader(string.Format(@"SELECT mail, count(*), array_agg(no_membre) as no_membres
FROM membre as m 
LEFT JOIN familleclient as fc USING(no_familleclient) 
WHERE mail != '' and fc.no_magasin IN ({0}) and m.quarantaine = 0
GROUP BY mail HAVING count(*) > 1", RepCommon.StringSQL.GenerationIN(_Configuration.Magasins)), (data) =>
                            {
                                count++;
                                countg++;

                                if (count == 1)
                                {
                                    strb.AppendLine("<b>Liste des emails en double :</b>");
                                }

                                // Re-reads the grouped members sorted by t_lastmodif and then
                                // date_create, ascending, so the merge pairs follow modification
                                // order.
                                vres = ctx.SqlList<long>(string.Format(@"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE no_membre in({0}) order by m.t_lastmodif, date_create", string.Join(",", (long[])data.DataReader.GetValue(2))));

                                // Merges neighbours as a chain. For members [5, 8, 3] in sorted
                                // order, it merges 5 with 8 and then 8 with 3, which is two merges
                                // for three members.
                                for (int i = 0; i < vres.Count - 1; i++)
                                {
                                    strb.AppendLine("Fusion " + data.DataReader.GetString(0) + " : " + vres[i].ToString() + " et " + vres[i + 1].ToString());

                                    // A failed merge is written into the report and flags an
                                    // error, but the loop and later groups still run.
                                    try
                                    {
                                        ralrifen_Clients.MetierClient.FusionUnClient(ctx, vres[i], vres[i + 1]);

                                    }
                                    catch (Exception e)
                                    {

                                        strb.AppendLine("Erreur : " + e.Message);
                                        OutArgs.IsError = true;
                                    }
                                }
                            });

                        if (count > 0)
                        {
                            OutArgs.Message += strb.ToString();
                        }
                        else
                        {
                            OutArgs.Message += "Aucun email en double\n";
                        }
                    }

                    if (_Configuration.TelNom)
                    {
                        // The builder is replaced so the email report already added to
                        // OutArgs.Message is not added again.
                        strb = new StringBuilder();
                        count = 0;

                        // tel1 and tel2 are stacked with UNION ALL, so a number matches whichever
                        // slot holds it. Numbers containing '?!' are left out, so phones already
                        // invalidated by the last section are not found again.
                        dctx.SQLReader(string.Format(@"SELECT tel, count(*), array_agg(no_membre) as no_membres
FROM (SELECT tel1 as tel,no_membre, nom, prenom FROM membre as m 
LEFT JOIN familleclient as fc USING(no_familleclient) 
WHERE tel1 != '' and fc.no_magasin IN ({0}) and m.quarantaine = 0 and position('?!' in tel1) = 0
UNION ALL
SELECT tel2 as tel, no_membre, nom, prenom  FROM membre as m
LEFT JOIN familleclient as fc USING(no_familleclient) 
WHERE tel2 != '' and fc.no_magasin IN ({0}) and m.quarantaine = 0 and position('?!' in tel2) = 0) as t 
GROUP BY tel, nom, prenom  HAVING count(*) > 1", RepCommon.StringSQL.GenerationIN(_Configuration.Magasins)), (data) =>
                            {
                                count++;

                                countg++;

                                if (count == 1)
                                {
                                    strb.AppendLine("<b>Liste des téléphones en double d'un même client (nom, prénom) :</b>");
                                }

                                // A member with the same number in tel1 and tel2 gives count 2 on
                                // its own. The IN query returns that member once, so vres has one
                                // entry and the loop does nothing.
                                vres = ctx.SqlList<long>(string.Format(@"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient) WHERE no_membre in({0}) order by m.t_lastmodif, date_create", string.Join(",", (long[])data.DataReader.GetValue(2))));

                                for (int i = 0; i < vres.Count - 1; i++)
                                {
                                    strb.AppendLine("Fusion " + data.DataReader.GetString(0) + " : " + vres[i].ToString() + " et " + vres[i + 1].ToString());

                                    try
                                    {
                                        ralrifen_Clients.MetierClient.FusionUnClient(ctx, vres[i], vres[i + 1]);

                                    }
                                    catch (Exception e)
                                    {

                                        strb.AppendLine("Erreur : " + e.Message);
                                        OutArgs.IsError = true;
                                    }
                                }
                            });

                        if (count > 0)
                        {
                            OutArgs.Message += strb.ToString();
                        }
                        else
                        {
                            OutArgs.Message += "Aucun téléphone en double  d'un même client (nom, prénom)\n";
                        }

                    }


                    if (_Configuration.TelInvalide)
                    {
                        strb = new StringBuilder();
                        count = 0;
                        // Unlike the previous query, this groups by number only, so different
                        // people sharing a phone are caught here.
                        dctx.SQLReader(string.Format(@"SELECT tel, count(*), array_agg(no_membre) as no_membres
FROM (SELECT tel1 as tel,no_membre FROM membre as m 
LEFT JOIN familleclient as fc USING(no_familleclient) 
WHERE tel1 != '' and fc.no_magasin IN ({0}) and m.quarantaine = 0 and position('?!' in tel1) = 0
UNION ALL
SELECT tel2 as tel, no_membre  FROM membre as m
LEFT JOIN familleclient as fc USING(no_familleclient) 
WHERE tel2 != '' and fc.no_magasin IN ({0}) and m.quarantaine = 0 and position('?!' in tel2) = 0) as t 
GROUP BY tel  HAVING count(*) > 1", RepCommon.StringSQL.GenerationIN((_Configuration.Magasins))), (data) =>
                            {
                                count++;

                                countg++;

                                if (count == 1)
                                {
                                    strb.AppendLine("<b>Liste des téléphones en double : </b>");
                                }

                                vres = ctx.SqlList<long>(string.Format(@"SELECT no_membre FROM membre as m LEFT JOIN familleclient as fc USING(no_familleclient)  WHERE no_membre in({0}) order by m.t_lastmodif, date_create", string.Join(",", (long[])data.DataReader.GetValue(2))));


                                // Every member except the last in modification order loses the
                                // number. For sorted members [12, 40, 7], members 12 and 40 are
                                // invalidated and 7 keeps the phone.
                                for (int i = 0; i < vres.Count - 1; i++)
                                {
                                    strb.AppendLine("Invalidation " + data.DataReader.GetString(0) + " : " + vres[i].ToString());

                                    // Single quotes are doubled because the number is pasted
                                    // straight into the SQL condition as a quoted literal.
                                    string telSql = data.DataReader.GetString(0).Replace("'", "''");

                                    // The update only applies while tel1 still equals the shared
                                    // number, so a member holding it only in tel2 is left alone
                                    // here. The second update handles tel2 the same way. The new
                                    // value starts with '?!', which the queries above exclude.
                                    var ins = new InsUpdateConditionMagic("membre", new Field[] { new Field("tel1", "?!" + data.DataReader.GetString(0)) }, "tel1 = \'" + telSql + "\' and membre.no_membre = {0}", new Field[] { new Field("no_membre", vres[i]) });
                                    ins.Erreur = false;
                                    ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.UrgentConnecte, RepCommon.Constantes.JobTypes.Transactionel);

                                    ins = new InsUpdateConditionMagic("membre", new Field[] { new Field("tel2", "?!" + data.DataReader.GetString(0)) }, "tel2 = \'" + telSql + "\' and membre.no_membre = {0}", new Field[] { new Field("no_membre", vres[i]) });
                                    ins.Erreur = false;
                                    ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.UrgentConnecte, RepCommon.Constantes.JobTypes.Transactionel);

                                }
                            });

                        if (count > 0)
                        {
                            OutArgs.Message += strb.ToString();
                        }
                        else
                        {
                            OutArgs.Message += "Aucun téléphone en double\n";
                        }

                    }

                    // A run that finds duplicates is reported as failed even if every merge and
                    // invalidation was sent without error.
                    if (countg > 0)
                    {
                        OutArgs.IsError = true;
                    }
                }


            }
            catch (Exception ex)
            {

                // Catches errors from the queries themselves. Its message is added after any
                // partial report built so far.
                OutArgs.IsError = true;
                OutArgs.Message += ex.Message;
            }
        }
    }

    /// <summary>
    /// Reassigns familleclient.no_magasin to the store where a family has recently done all its
    /// buying.
    /// </summary>
    public class Tache10Mag : CronTacheWithArgs<CronArgs10Mag>
    {
        public Tache10Mag() : base() { }

        protected override void Run(RepGestionBase.ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            // Only sales from the last three years count toward choosing a store.
            DateTime RefDate = DateTime.Now.AddYears(-3);
            DateTime LastDate = LastExecutionWithoutErrorBase;

            CronArgs10Mag arg = _Configuration;

            // When arg is null, the lifted comparison is false, so the else branch runs. A full
            // sync configured after the last successful run widens the change window to three
            // years. Otherwise, one day of overlap before the last success is re-examined.
            if (arg?.SynchroTotal > LastDate)
            {
                LastDate = DateTime.Now.AddYears(-3);
            }
            else LastDate = LastDate.AddDays(-1);

            OutArgs.IsError = false;
            try
            {
                // For each family, the subquery takes its ten latest sale lines that are not
                // cancelled, from configured stores, dated after RefDate. It returns a store only if
                // all ten come from it (count > 9). The family is kept only when that store differs
                // from its current one.
                Instructions ins = new Instructions();
                // {0} is the change cutoff for card or member t_lastmodif, {1} the configured
                // stores, and {2} the sales cutoff. A family with fewer than ten matching sales
                // gets a NULL from the subquery, and NULL != no_magasin is not true, so that
                // family is skipped.
                ctx.SQLReader(string.Format(@"select distinct fc.no_familleclient, (SELECT no_magasin 
FROM (
SELECT e.no_magasin FROM carte as c 
LEFT JOIN membre as mm USING(no_membre)
LEFT JOIN ligvte as l USING(no_carte)
LEFT JOIN entvte as e USING(no_entvte)
WHERE mm.no_familleclient = fc.no_familleclient and e.no_magasin In({1}) and not l.annulation  and e.date_vte > '{2}'    
ORDER BY date_vte desc, no_ligvte desc
LIMIT 10) as v
GROUP BY no_magasin 
 HAVING count(*) > 9
) 
FROM membre as m 
LEFT JOIN familleclient as fc USING(no_familleclient) 
LEFT JOIN carte as ca USING(no_membre)
WHERE (SELECT no_magasin  as cpt
FROM (
SELECT e.no_magasin FROM carte as c 
LEFT JOIN membre as mm USING(no_membre)
LEFT JOIN ligvte as l USING(no_carte)
LEFT JOIN entvte as e USING(no_entvte)
WHERE mm.no_familleclient = fc.no_familleclient and e.no_magasin In({1}) and not l.annulation and e.date_vte > '{2}'  
ORDER BY date_vte desc, no_ligvte desc
LIMIT 10) as v
GROUP BY no_magasin 
 HAVING count(*) > 9
) != fc.no_magasin and (ca.t_lastmodif > '{0}' or m.t_lastmodif > '{0}') and m.quarantaine = 0 and ca.quarantaine = 0 ", RepCommon.StringSQL.FormatSQLDateTime(LastDate), RepCommon.StringSQL.GenerationIN(_Configuration.Magasins), RepCommon.StringSQL.FormatSQLDateTime(RefDate)), (data) =>
                {
                    // Column 0 is the family number used as the update key. Column 1 is its new
                    // store.
                    ins.Add(new InsUpdateMagic("familleclient", new Field[] { new Field("no_magasin", data.DataReader.GetInt64(1)) }, data.DataReader.GetInt64(0)));
                });


                // Logs how many updates are queued. A count of zero still reaches the send call
                // below.
                ctx.Logs.Info("Nombre de familles clients à mettre à jour : {0} ", ins.Count);

                ctx.SendToReplicateur(100, ins, RepCommon.Constantes.RepPriorities.UrgentConnecte, RepCommon.Constantes.JobTypes.Transactionel);
            }
            catch (Exception ex)
            {

                // Replaces the message instead of appending, because this task writes no report
                // text before this point.
                OutArgs.IsError = true;
                OutArgs.Message = ex.Message;
            }
        }
    }

}
