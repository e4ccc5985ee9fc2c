using ApiPolaris.Core.Models;
using LoadResources;
using solsaVex.ClientApi.Core;
using RepDaemon.Impression;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.Threading;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace solsaVex.Impression
{
    /// <summary>
    /// Etat d'une demande dans la file d'impression, tel que le serveur le transmet.
    /// </summary>
    public sealed class EtatFileImpression
    {
        /// <summary>
        /// This is the server-side ticket number, used for polling, renewal and release.
        /// </summary>
        public long NoTicket { get; set; }
        public bool Accorde { get; set; }
        /// <summary>
        /// This is also set when the server returned no ticket at all, and the waiting loop then
        /// stops with an error.
        /// </summary>
        public bool Perdu { get; set; }
        /// <summary>
        /// The rank in the printer's queue. Afficher treats 1 as the ticket currently holding the
        /// printer.
        /// </summary>
        public int Position { get; set; }
        public string PorteurActuel { get; set; }
        public string Cle { get; set; }
        public string CleLibelle { get; set; }
        public string Porteur { get; set; }
        public string Titre { get; set; }
        public int ExpireDansMs { get; set; }
    }

    /// <summary>
    /// File d'attente des impressions, point d'acces unique.
    ///
    /// Le serveur accorde au plus un ticket par cle d'imprimante, dans l'ordre
    /// d'arrivee ; les impressions sont ainsi serialisees par imprimante.
    ///
    /// Activation : parametre utilisateur "ParamsImpFileSerialise" = True.
    /// </summary>
    public static class FileImpression
    {
        /// <summary>Case a cocher dans les parametres du poste.</summary>
        public const string PARAM_ACTIVE = "ParamsImpFileSerialise";

        /// <summary>Duree de vie d'un ticket, en secondes.</summary>
        public const string PARAM_TTL = "ParamsImpFileTtl";

        /// <summary>Duree maximale d'attente avant abandon (ms).</summary>
        public const int TIMEOUT_DEFAUT_MS = 30000;

        /// <summary>Intervalle de sondage de la file (ms).</summary>
        private const int INTERVALLE_ATTENTE_MS = 500;

        /// <summary>La file est elle activee pour ces parametres ?</summary>
        public static bool EstActive(IParamsValues paramsValues)
        {
            try
            {
                // A parameter that is missing or cannot be read counts as disabled. It never stops
                // printing.
                return paramsValues != null && paramsValues.GetBool(PARAM_ACTIVE);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool EstActive(ContexteMetier ctx) => ctx != null && FileImpression.EstActive(ctx.UserParams);

        /// <summary>
        /// Duree de vie demandee au serveur, convertie en millisecondes.
        /// </summary>
        public static int TtlMs(ContexteMetier ctx)
        {
            try
            {
                if (ctx != null && ctx.UserParams != null)
                {
                    // The parameter is in seconds. For example, 30 gives 30000 ms.
                    int s = ctx.UserParams.GetInt32(FileImpression.PARAM_TTL);
                    if (s > 0) { return s * 1000; }
                }
            }
            catch (Exception)
            {
            }

            // Zero, a negative value, or a read error all fall back to the server's default
            // lifetime.
            return 0;  // 0 = defaut serveur
        }

        // ----- Appels unitaires ---------------------------------------------------

        /// <summary>Demande un ticket. Le demandeur est place a la fin de la file.</summary>
        public static EtatFileImpression Prendre(ContexteMetier ctx, string cle, string cleLibelle, string porteur, string titre) 
        {
            var tkt = new PrintTicketDemande
            {
                Cle = cle,
                CleLibelle = cleLibelle,
                Porteur = porteur,
                Titre = titre,
                TtlMs = FileImpression.TtlMs(ctx)
            };

            // A null reply is turned into a lost ticket, so the caller's loop stops instead of
            // waiting forever.
            return Convertir(Api(ctx).PrintQueuePostTicket(tkt));
        }

        /// <summary>Etat d'un ticket (position, porteur actuel, accorde ou perdu).</summary>
        public static EtatFileImpression Interroger(ContexteMetier ctx, long noTicket)
        {
            return Convertir(Api(ctx).PrintQueueGetTicket(noTicket));
        }

        /// <summary>Prolonge le ticket : c'est le battement de cœur.</summary>
        public static EtatFileImpression Prolonger(ContexteMetier ctx, long noTicket)
        {
            // The renewal asks again for the configured lifetime, or 0 for the server default.
            return Convertir(Api(ctx).PrintQueuePostRenew(null, noTicket, FileImpression.TtlMs(ctx)));
        }

        /// <summary>Rend l'imprimante sans attendre l'expiration du ticket.</summary>
        public static bool Relacher(ContexteMetier ctx, long noTicket)
        {
            try
            {
                // Errors are logged and swallowed so that releasing, which is called from Dispose,
                // never hides the exception that caused the release.
                return Api(ctx).PrintQueuePostRelease(null, noTicket);
            }
            catch (Exception ex)
            {
                logger.ULog.AppLog.Warning(ex, "Impossible de relâcher le ticket d'impression {0}", noTicket);
                return false;
            }
        }

        /// <summary>Supervision : toutes les demandes en cours, eventuellement filtrees par cle d'imprimante.</summary>
        public static List<EtatFileImpression> Lister(ContexteMetier ctx, string cle = null)
        {
            var resultat = new List<EtatFileImpression>();
            List<PrintTicketInfo> tickets = Api(ctx).PrintQueueGetAll(cle);
            if (tickets != null)
            {
                foreach (PrintTicketInfo t in tickets)
                {
                    resultat.Add(FileImpression.Convertir(t));
                }
            }
            return resultat;
        }

        /// <summary>
        /// Affichage de l'etat d'attente sous forme d'une etape de la progression du
        /// traitement. L'etape est ajoutee une seule fois ; chaque appel du delegue
        /// retourne modifie sa description en place.
        /// </summary>
        public static Action<string> AfficheurProgression(ContexteMetier ctx, string titreEtape)
        {
            // When there is no context or no progress bar, this returns null, and callers must
            // check before calling the delegate.
            ProgressTraitment barre = ctx != null ? ctx.ProgressTraitment : null;
            if (barre == null)
            {
                return null;
            }

            ProgressStats progression = barre.Stats;

            var etape = new ProgressStep(titreEtape, "", false);
            progression.AddStep(etape);

            return delegate (string texte)
            {
                // Null text is shown as empty.
                etape.Description = texte != null ? texte : "";  // Modification de l'affichage en place
                progression.Invalidate();
            };
        }

        // ----- Attente -------------------------------------------------------------

        /// <summary>
        /// Reserve l'imprimante : demande un ticket, attend son tour, puis retourne la
        /// reservation a liberer (Dispose) une fois l'impression terminee.
        /// </summary>
        public static IDisposable Reserver(ContexteMetier ctx, string cle, string cleLibelle, string porteur, string titre, int timeoutMs = FileImpression.TIMEOUT_DEFAUT_MS)
        {
            // With no key there is no ticket, and disposing the returned reservation does nothing
            // on the server.
            if (string.IsNullOrEmpty(cle))
            {
                // Pas de cle, pas d'identification de l'imprimante : pas de file.
                return new FileImpression.Reservation(ctx, null);
            }
            
            Action<string> afficher = FileImpression.AfficheurProgression(ctx, titre);   // Traitement de l'affichage

            // Creation du ticket d'impression
            EtatFileImpression ticket = FileImpression.Prendre(ctx, cle, cleLibelle, porteur, titre);
            // The reservation is created before waiting begins, so that any exception below
            // releases the ticket instead of leaving it queued until it expires.
            var reservation = new FileImpression.Reservation(ctx, ticket.NoTicket);

            try
            {
                DateTime debutAttente = DateTime.UtcNow;

                // The state is polled every 500 ms until the server grants the ticket, marks it
                // lost, or the timeout passes.
                while (!ticket.Accorde)  // Attente de notre tour
                {
                    FileImpression.Afficher(afficher, ticket, cleLibelle);   // Rafraichissement de l'affichage

                    if (ticket.Perdu)
                    {
                        // This exception is also raised when polling returned no ticket at all.
                        throw new Exception(LoadPack.Translate("La demande d'impression a ete abandonnee par le serveur !"));
                    }

                    // The timeout is measured from the first poll, not from the request. For
                    // example, 30000 ms is reported as "30 secondes".
                    if ((DateTime.UtcNow - debutAttente).TotalMilliseconds > timeoutMs)
                    {
                        throw new Exception(LoadPack.StringFormat("Imprimante occupee par {0}, impression abandonnee apres {1} secondes d'attente !", ticket.PorteurActuel, timeoutMs / 1000));
                    }

                    if (ctx.ProgressTraitment != null)
                    {
                        // This sleep can be cancelled by the user. A cancellation goes through the
                        // catch below, which releases the ticket.
                        ctx.ProgressTraitment.CancelableSleep(FileImpression.INTERVALLE_ATTENTE_MS);
                    }
                    else
                    {
                        Thread.Sleep(FileImpression.INTERVALLE_ATTENTE_MS);
                    }

                    ticket = FileImpression.Interroger(ctx, ticket.NoTicket);
                }

                // C'est notre tour d'imprimer
                if (afficher != null) { afficher(LoadPack.Translate("Impression en cours ...")); }
                      
                int ttlMs = FileImpression.TtlMs(ctx);
                // When the server default is in use, its real value is not known here, so 60 s is
                // assumed. The heartbeat then runs every 20000 ms, which allows two missed beats
                // before the ticket expires.
                if (ttlMs <= 0) { ttlMs = 60000; }
                // The heartbeat starts only after the ticket is granted. While waiting, the
                // polling keeps the ticket alive.
                reservation.DemarreBattement(ttlMs / 3);

                return reservation;
            }
            catch (Exception)
            {
                reservation.Dispose();
                throw;
            }
        }

        /// <summary>Message d'attente selon le rang du ticket.</summary>
        private static void Afficher(Action<string> afficher, EtatFileImpression ticket, string cleLibelle)
        {
            if (afficher == null)
            {
                return;
            }

            string nom = !string.IsNullOrEmpty(cleLibelle) ? cleLibelle : LoadPack.Translate("L'imprimante");

            // This counts the jobs ahead of ours. Position 4 gives 3 jobs ahead, position 2 gives
            // "un travail", and position 1 or less gives "la suivante".
            int avant = ticket.Position - 1;
            if (avant > 1)
            {
                afficher(LoadPack.StringFormat("{0} est utilisee par {1}, {2} travaux avant le votre ...", nom, ticket.PorteurActuel, avant));
            }
            else if (avant == 1)
            {
                afficher(LoadPack.StringFormat("{0} est utilisee par {1}, un travail avant le votre ...", nom, ticket.PorteurActuel));
            }
            else
            {
                afficher(LoadPack.StringFormat("{0} est utilisee par {1}, votre impression est la suivante ...", nom, ticket.PorteurActuel));
            }
        }

        /// <summary>Client de l'API de la file d'impression.</summary>
        private static ClientCore Api(ContexteMetier ctx)
        {
            // This throws instead of returning null, so every queue call fails with the same clear
            // error when there is no server access.
            if (ctx == null || ctx.APIs == null)
            {
                throw new InvalidOperationException("Aucun accès aux API du serveur");
            }
            return ctx.APIs.GetApi<ClientCore>();
        }

        /// <summary>Traduction du type du serveur vers celui de l'appelant.</summary>
        private static EtatFileImpression Convertir(PrintTicketInfo ticket)
        {
            if (ticket == null)
            {
                // A missing ticket is reported as lost, with ticket number 0.
                return new EtatFileImpression { Perdu = true };
            }

            return new EtatFileImpression
            {
                NoTicket = ticket.NoTicket,
                Accorde = ticket.Etat == EtatTicketImpression.Accorde,
                Perdu = ticket.Etat == EtatTicketImpression.Perdu,
                Position = ticket.Position,
                PorteurActuel = ticket.PorteurActuel,
                Cle = ticket.Cle,
                CleLibelle = ticket.CleLibelle,
                Porteur = ticket.Porteur,
                Titre = ticket.Titre,
                ExpireDansMs = ticket.ExpireDansMs
            };
        }

        /// <summary>
        /// Droit accorde. Tant qu'il est vivant, un battement prolonge le ticket a
        /// intervalles reguliers ; le liberer (Dispose) relache le ticket.
        /// </summary>
        private sealed class Reservation : IDisposable
        {
            /// <summary>
            /// A null ticket number is used for the case where there is no queue. Both Dispose and
            /// the heartbeat then do nothing.
            /// </summary>
            public Reservation(ContexteMetier ctx, long? noTicket)
            {
                this._Ctx = ctx;
                this._NoTicket = noTicket;
            }

            /// <summary>Ticket d'impression associe. Nul = pas de file (aucune cle d'imprimante).</summary>
            public long? NoTicket
            {
                get
                {
                    lock (this._Mutex)
                    {
                        return this._NoTicket;
                    }
                }
            }

            /// <summary>Demarre le battement de cœur du ticket.</summary>
            public void DemarreBattement(int periodeMs)
            {
                // Pas de ticket, pas de battement
                if (this._NoTicket == null)
                {
                    return;
                }

                this._Battement = new Timer(
                    delegate (object etat)
                    {
                        // The ticket is read under the lock, so that a tick which happens during
                        // or after Dispose does not renew a ticket that has been released.
                        long? noTicket = this.NoTicket;  // Ticket encore actif ?
                        if (noTicket == null)
                        {
                            return;
                        }
                        try
                        {
                            // Renewal errors are only logged. The print job keeps going, and the
                            // ticket may expire if later beats fail too.
                            FileImpression.Prolonger(this._Ctx, noTicket.Value);
                        }
                        catch (Exception ex)
                        {
                            logger.ULog.AppLog.Warning(ex, "Battement du ticket d'impression {0} manque", noTicket.Value);
                        }
                    }, null, periodeMs, periodeMs);
            }

            /// <summary>Arrete le battement et relache le ticket.</summary>
            public void Dispose()
            {
                long? noTicket;
                Timer battement;
                // The ticket and the timer are taken and cleared under the lock, so a second call
                // to Dispose finds nothing and does not release twice.
                lock (this._Mutex)
                {
                    noTicket = this._NoTicket;
                    this._NoTicket = null;
                    battement = this._Battement;
                    this._Battement = null;
                }

                // The timer is stopped before the release, so that a late beat does not extend a
                // ticket that is being released.
                if (battement != null) { battement.Dispose(); }  // Arrete le battement de cœur du ticket

                if (noTicket != null)
                {
                    FileImpression.Relacher(this._Ctx, noTicket.Value);
                }
            }

            private readonly ContexteMetier _Ctx;
            private long? _NoTicket;
            private Timer _Battement;
            private readonly object _Mutex = new object();
        }
    }
}
