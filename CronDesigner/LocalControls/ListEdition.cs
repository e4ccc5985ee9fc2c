/*
 * Queues label print jobs (TypeEditionEtq), shows them in a list control and starts them so that
 * at most one job per port runs at a time. Jobs whose printer goes through the server print queue
 * (FileImpression) first take a ticket: StartPrint registers them, polls tickets that are waiting,
 * extends tickets of running jobs and starts the ones granted. The designer timer calls CloseForm,
 * which drops finished jobs, releases their tickets, kills the form once the list is empty and
 * otherwise runs StartPrint again; AjusteCadence speeds the timer up while tickets are active. The
 * static mutex guards the list and each job's state fields. _EchangeFileEnCours keeps server
 * exchanges from overlapping, and nontime keeps the form alive while a preview or direct print is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LienSGBDM;
using LienSGBDM.Impressions;
using DesignProgress;
using Listes;
using LoadResources;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using VegaControl;
using VReport;
using VReport.Etiquette;
using VReport.Formaters;
using VReport.Renderer;
using AvForm;
using static TemplateRecord.TRecord;
using ImpressionDirect.PlanchesEtiquettes;
using solsaVex.Impression;
using ImpressionDirect;
using piu_GestionStock.Metier.Mouvement;

namespace CronDesigner.LocalControls
{
    public partial class ListEdition : VForm
    {
        /// <summary>
        /// Values stored in EtatProgression: 0 not started, 1 printing, 2 finished (printed or
        /// abandoned), 3 holding a queue ticket until the printer is granted.
        /// </summary>
        private const int ETAT_A_FAIRE = 0;
        private const int ETAT_EN_COURS = 1;
        private const int ETAT_TERMINE = 2;
        private const int ETAT_ATTENTE_IMPRIMANTE = 3;
        /// <summary>
        /// Timer periods in milliseconds: 10 s while no job holds a ticket, 1.5 s while tickets
        /// must be polled or extended.
        /// </summary>
        private const int INTERVALLE_REPOS_MS = 10000;
        private const int INTERVALLE_FILE_MS = 1500;

        /// <summary>
        /// Shared by all instances; Interlocked.Increment keeps numbers unique across concurrent
        /// callers, e.g. the first two calls give "[1] a" and "[2] b".
        /// </summary>
        static int _NoTravail = 0;
        public static string ComposeNom(string intitule)
        {
            return "[" + Interlocked.Increment(ref _NoTravail) + "] " + intitule;
        }
        /// <summary>
        /// CloseForm resets this to null when it kills the form after the list has emptied.
        /// </summary>
        public static ListEdition FormEdition = null;
        /// <summary>
        /// Backing list of jobs. It is only changed under mutex, and after each change it is
        /// assigned again to the control's Liste.
        /// </summary>
        private List<TypeEditionEtq> list = new List<TypeEditionEtq>();

        public ListEdition()
        {
            InitializeComponent();
        }
        public void AddTypeEditionEtq(TypeEditionEtq tee)
        {
            lock (mutex)
            {
                // The queue key is computed once, at add time; a null key means the job prints
                // without a ticket.
                tee.CleImprimante = CalculeCleImprimante(tee);
                list.Add(tee);
                this.listeAvecBouton1.Liste = list;
            }
            // The display is regenerated outside the lock; StartPrint may then start the job at
            // once if its port is free.
            listeAvecBouton1.GeneListeNonThread();
            StartPrint();
        }

        // Null si l'etiquette ne doit pas passer par la file : mode preparation, pas d'imprimante,
        // option Eltron BON absente ou file inactive.
        private static string CalculeCleImprimante(TypeEditionEtq tee)
        {
            if (tee.modePrepa || tee.port == null || !ImpressionDirect.ParamIDirect.OptionIDirect.EltronBon)
            {
                return null;
            }
            if (!FileImpression.EstActive(Parametre.CurrentUser.Params))
            {
                return null;
            }
            // With no replicator or no current user, an empty string is passed to GetQueueKey in
            // place of the macHash.
            var repStream = LienSGBDM.SGBDM.Replicateur;
            return tee.port.GetQueueKey(repStream != null && repStream.CurrentUser != null ? repStream.CurrentUser.macHash : "");
        }
        // Nom de port, sert de cle pour reperer les imprimantes occupees
        private static string NomPortLocal(TypeEditionEtq tee)
        {
            // Every job without a port gets the same name, "normalwindows", so such jobs also run
            // one at a time.
            return tee.port == null ? "normalwindows" : tee.port.ParamToString();
        }
        /// <summary>
        /// Periodic cleanup, driven by the timer: finished jobs are removed, and tickets they still
        /// hold are released once the lock is left. The form is killed only when nothing remains
        /// and no preview or direct print is running; otherwise scheduling runs again.
        /// </summary>
        public void CloseForm()
        {
            // Tickets a relacher sur le serveur (etiquettes terminees)
            var aLibererSurServeur = new List<TypeEditionEtq>();
            bool aRelancer = false;
            lock (mutex)
            {
                // Iterates a copy, so removing from list inside the loop cannot break the
                // enumeration.
                foreach (var t in listeAvecBouton1.Liste.ToArray())
                {
                    if (t.EtatProgression == ETAT_TERMINE)
                    {
                        if (t.NoTicket != null)
                        {
                            aLibererSurServeur.Add(t);
                        }
                        list.Remove(t);
                    }
                }
                this.listeAvecBouton1.Liste = list;
                // nontime is true while a preview or direct print started from Start's completion
                // delegate runs, so the form survives even with an empty list.
                if (list.Count == 0 && !nontime)
                {
                    FormEdition = null;
                    Kill();
                }
                else
                {
                    this.listeAvecBouton1.GeneListeNonThread();
                    aRelancer = true;
                }
            }
            // Called outside the lock; RelacheTickets takes mutex itself inside its work delegate.
            RelacheTickets(aLibererSurServeur);
            if (!aRelancer)
            {
                return;
            }
            AjusteCadence();
            StartPrint();
        }
        // Cadence du cycle file : rapide tant qu'une file d'impression est en cours, repos sinon
        private void AjusteCadence()
        {
            bool actif;
            lock (mutex)
            {
                // Example: one running job with NoTicket 42 gives 1500 ms; a list with only jobs
                // that have no ticket gives 10000 ms.
                actif = list.Any(t => t.NoTicket != null || t.EtatProgression == ETAT_ATTENTE_IMPRIMANTE);
            }
            timer1.Interval = actif ? INTERVALLE_FILE_MS : INTERVALLE_REPOS_MS;
        }
        /// <summary>
        /// Works in two phases: under the lock it sorts jobs into start now, register, poll and
        /// extend; outside the lock it starts direct jobs and performs one server exchange.
        /// Repeated calls do not start a job twice: Start moves a job out of ETAT_A_FAIRE under the
        /// lock, and a second exchange is refused while one is pending.
        /// </summary>
        public void StartPrint()
        {
            var aLancer = new List<TypeEditionEtq>();
            var aInscrire = new List<TypeEditionEtq>();
            var aSuivre = new List<TypeEditionEtq>();
            var aProlonger = new List<TypeEditionEtq>();
            lock (mutex)
            {
                // Ports occupes : une impression en cours ou en attente d'imprimante
                // bloque les suivantes sur le meme port
                var occupees = new HashSet<string>();
                // First pass: every port with a job printing or waiting for the printer is marked
                // busy.
                foreach (var tee in listeAvecBouton1.Liste)
                {
                    if (tee.EtatProgression == ETAT_EN_COURS || tee.EtatProgression == ETAT_ATTENTE_IMPRIMANTE)
                    {
                        var nom = NomPortLocal(tee);
                        if (!occupees.Contains(nom))
                        {
                            occupees.Add(nom);
                        }
                    }
                }

                // Second pass: per call, at most one not-started job per free port is picked, in
                // list order. Example: three jobs on one port, all at ETAT_A_FAIRE; the first is
                // picked and marks the port, and the other two wait for later calls. Running jobs
                // without a ticket need nothing.
                foreach (var tee in listeAvecBouton1.Liste)
                {
                    if (tee.EtatProgression == ETAT_EN_COURS)
                    {
                        if (tee.NoTicket != null)
                        {
                            aProlonger.Add(tee);
                        }
                    }
                    else if (tee.EtatProgression == ETAT_ATTENTE_IMPRIMANTE)
                    {
                        aSuivre.Add(tee);
                    }
                    else if (tee.EtatProgression == ETAT_A_FAIRE)
                    {
                        var nom = NomPortLocal(tee);
                        if (!occupees.Contains(nom))
                        {
                            occupees.Add(nom);
                            // Without a queue key the job prints at once; with one, it must
                            // register in the queue first.
                            if (tee.CleImprimante == null)
                            {
                                aLancer.Add(tee);
                            }
                            else
                            {
                                aInscrire.Add(tee);
                            }
                        }
                    }
                }
            }
            // Sans file : impression immediate
            foreach (var tee in aLancer)
            {
                Start(tee);
            }
            // No ticket work is pending, so the server is not contacted.
            if (aInscrire.Count == 0 && aSuivre.Count == 0 && aProlonger.Count == 0)
            {
                return;
            }
            // Only one exchange at a time. Jobs still at ETAT_A_FAIRE will be offered again on a
            // later call, and both the completion and the error delegates clear the flag.
            lock (mutex)
            {
                if (_EchangeFileEnCours)
                {
                    return;
                }
                _EchangeFileEnCours = true;
            }
            // Filled with jobs whose ticket is granted during the exchange; they are started in
            // the completion delegate, after the flag has been cleared.
            var accordes = new List<TypeEditionEtq>();
            LienSGBDM.SGBDM.Action(this, c =>
            {
                // Inscriptions dans la file
                foreach (var tee in aInscrire)
                {
                    // Registration may return a state that is already granted; either way the job
                    // now holds a ticket and is at ETAT_ATTENTE_IMPRIMANTE.
                    EtatFileImpression etat = FileImpression.Prendre(c, tee.CleImprimante, tee.port.ParamToString(), Environment.MachineName, tee.Name);
                    lock (mutex)
                    {
                        tee.NoTicket = etat.NoTicket;
                        tee.EtatProgression = ETAT_ATTENTE_IMPRIMANTE;
                        AppliqueEtatAttente(tee, etat, accordes);
                    }
                }
                // Etiquettes en attente : interrogation du ticket
                foreach (var tee in aSuivre)
                {
                    // Read into a local because a release elsewhere may have cleared the ticket
                    // since the jobs were sorted.
                    long? ticket = tee.NoTicket;
                    if (ticket == null)
                    {
                        continue;
                    }
                    EtatFileImpression etat = FileImpression.Interroger(c, ticket.Value);
                    lock (mutex)
                    {
                        if (etat.Perdu)
                        {
                            // Ticket expire cote serveur : l'etiquette revient a faire
                            tee.NoTicket = null;
                            // With no ticket and ETAT_A_FAIRE, the next StartPrint registers the
                            // job again and gets a fresh ticket.
                            tee.EtatProgression = ETAT_A_FAIRE;
                            tee.Etat = LoadPack.Translate("En attente ...");
                            continue;
                        }
                        AppliqueEtatAttente(tee, etat, accordes);
                    }
                }
                // Etiquettes en cours : prolongement de l'acces, detection de reprise par un autre poste
                foreach (var tee in aProlonger)
                {
                    long? ticket = tee.NoTicket;
                    // Nothing changes while the extension succeeds. When the server reports the
                    // ticket lost, NoTicket is cleared first, so no release is later sent for that
                    // ticket, and then the print is cancelled.
                    if (ticket == null || !FileImpression.Prolonger(c, ticket.Value).Perdu)
                    {
                        continue;
                    }
                    lock (mutex)
                    {
                        tee.Etat = LoadPack.Translate("Impression interrompue : imprimante reprise par un autre poste !");
                        tee.NoTicket = null;
                    }
                    tee.ProgressTraitment?.SystemCancel();
                }
            }, t =>
            {
                lock (mutex)
                {
                    // Cleared before the granted jobs start, so StartPrint, called again from
                    // Start's own delegates, can open a new exchange.
                    _EchangeFileEnCours = false;
                }
                listeAvecBouton1.GeneListeNonThread();
                AjusteCadence();
                // Granted jobs keep their ticket after Start sets ETAT_EN_COURS, so later
                // StartPrint calls place them in the extend group.
                foreach (var tee in accordes)
                {
                    Start(tee);
                }
            }, (t, ex) =>
            {
                lock (mutex)
                {
                    _EchangeFileEnCours = false;
                }
                // L'echange sera retente au cycle suivant
                return false;
            }, false);
        }
        // Etat remonte dans l'etiquette : Accorde lance l'impression, sinon libelle selon la position
        // dans la file (Perdu traite par l'appelant).
        private static void AppliqueEtatAttente(TypeEditionEtq tee, EtatFileImpression ticket, List<TypeEditionEtq> accordes)
        {
            // Granted jobs get no text and are started by the caller. Otherwise Position counts
            // the job itself: Position 4 gives 3 jobs ahead and the plural text, Position 2 gives
            // "one job ahead", and Position 1 or less gives "you are next".
            if (ticket.Accorde)
            {
                accordes.Add(tee);
                return;
            }
            int devant = ticket.Position - 1;
            if (devant > 1)
            {
                tee.Etat = LoadPack.StringFormat("En attente de l'imprimante ({0}), {1} travaux devant ...", ticket.PorteurActuel, devant);
            }
            else if (devant == 1)
            {
                tee.Etat = LoadPack.StringFormat("En attente de l'imprimante ({0}), un travail devant ...", ticket.PorteurActuel);
            }
            else
            {
                tee.Etat = LoadPack.StringFormat("En attente de l'imprimante ({0}), vous etes le suivant ...", ticket.PorteurActuel);
            }
        }
        // Relache cote serveur les tickets des etiquettes, les erreurs sont ignorees
        private static void RelacheTickets(List<TypeEditionEtq> tees)
        {
            if (tees == null || tees.Count == 0)
            {
                return;
            }
            // Owned by the main window, not by a ListEdition; the method is static, and CloseForm
            // calls it just after it may have killed the form.
            LienSGBDM.SGBDM.Action(AvForm.WindowsManager.Manager.MainWindow, c =>
            {
                foreach (var tee in tees)
                {
                    long? ticket;
                    // The ticket is read and cleared under the lock, so when two calls cover the
                    // same job, only the first one sends Relacher.
                    lock (mutex)
                    {
                        ticket = tee.NoTicket;
                        tee.NoTicket = null;
                    }
                    if (ticket != null)
                    {
                        FileImpression.Relacher(c, ticket.Value);
                    }
                }
            }, null, (t, ex) => true, false);
        }
        /// <summary>
        /// Starts one job. An invisible host form (opacity 0) owns the print action, the job is
        /// marked printing and its row refreshed. The work delegate runs the custom Impression, or
        /// builds label sheets from the bon numbers, increments their print counters and, with the
        /// Eltron option, sends each sheet to the port. The completion delegate previews or prints
        /// the other cases, marks the job finished, releases its ticket and calls StartPrint.
        /// </summary>
        public void Start(TypeEditionEtq tee)
        {
            tee.parentForm = new VForm();
            tee.parentForm.Opacity = 0.0;
            tee.parentForm.Show();
            lock (mutex)
            {
                tee.Etat = LoadPack.Translate("Impression en cours...");
                tee.EtatProgression = ETAT_EN_COURS;
            }
            // The row is found through the extra data cell at index Columns.Count, which holds the
            // job itself. It may be null, so the refresh calls below receive a row that is not
            // guaranteed to exist.
            var element = this.listeAvecBouton1.Items.Cast<BListViewItem>().FirstOrDefault(x => x.data[this.listeAvecBouton1.Columns.Count].donnee == tee);
            listeAvecBouton1.OnAppelLigneParLigne(listeAvecBouton1.Liste, tee, element);


            LienSGBDM.SGBDM.Action(tee.parentForm, (c) =>
            {
                // Kept on the job so that cancelling from the button or on losing the ticket can
                // reach this action.
                tee.ProgressTraitment = c.ProgressTraitment;

                // A custom Impression replaces the whole built-in path; the completion delegate
                // then skips the preview and only marks the job finished.
                if (tee.Impression != null)
                {
                    tee.Impression(c);
                    return;
                }

                PlancheResult[] result = null;
                List<string> mvtEtatToUpdate = new List<string>();
                // For movements, the temporary bons are turned into sheets at header level
                // (entetes) and are kept out of the print counter update below.
                if (tee.typeBon == MetierMvt.TypeRealMvt.mouvements && tee._tmpNoBons?.Length > 0)
                {
                    result = PlancheGenerator.CreatePlanchesForMvt(c, MetierMvt.TypeRealMvt.entetes, tee._tmpNoBons, tee._NoLigneBons, tee._XMLFilter, tee.args, tee.modePrepa);
                }
                if (tee._NoBons != null)
                {
                    mvtEtatToUpdate.AddRange(tee._NoBons);
                }
                if (tee._tmpNoBons != null && tee.typeBon != MetierMvt.TypeRealMvt.mouvements)
                {
                    mvtEtatToUpdate.AddRange(tee._tmpNoBons);
                }
                var instructions = new Instructions();
                // Each bon's "print" field is increased by 1 in the table matching the type:
                // entmvt for the four movement types, entcde for client orders, mvtmagasin
                // otherwise. Two bons give two updates in the same batch, and the batch is sent
                // even when it is empty.
                switch (tee.typeBon)
                {
                    case MetierMvt.TypeRealMvt.mouvements:
                    case MetierMvt.TypeRealMvt.entetes:
                    case MetierMvt.TypeRealMvt.recep:
                    case MetierMvt.TypeRealMvt.ope:
                        if (mvtEtatToUpdate != null && mvtEtatToUpdate.Count > 0)
                        {
                            foreach (var noBon in mvtEtatToUpdate)
                            {
                                instructions.Add(new InsUpdateMagic("entmvt", new Field[] { new UField("print", 1, "+") }, noBon));
                            }
                        }
                        break;
                    case MetierMvt.TypeRealMvt.commandecli:
                        if (mvtEtatToUpdate != null && mvtEtatToUpdate.Count > 0)
                        {
                            foreach (var noBon in mvtEtatToUpdate)
                            {
                                instructions.Add(new InsUpdateMagic("entcde", new Field[] { new UField("print", 1, "+") }, noBon));
                            }
                        }
                        break;
                    default:
                        if (mvtEtatToUpdate != null && mvtEtatToUpdate.Count > 0)
                        {
                            foreach (var noBon in mvtEtatToUpdate)
                            {
                                instructions.Add(new InsUpdateMagic("mvtmagasin", new Field[] { new UField("print", 1, "+") }, noBon));
                            }
                        }
                        break;
                }

                c.SendToReplicateur(100, instructions, Constantes.RepPriorities.Normal, Constantes.JobTypes.Jobs, null, false);

                // The second generation uses the job's own type and runs when there are bons, or
                // when there is only a line list or an XML filter.
                if (mvtEtatToUpdate.Count > 0 || tee._XMLFilter != null || tee._NoLigneBons != null)
                {
                    tee.pes = PlancheGenerator.CreatePlanchesForMvt(c, tee.typeBon, mvtEtatToUpdate.ToArray(), tee._NoLigneBons, tee._XMLFilter, tee.args, tee.modePrepa);
                }

                var res = new List<PlancheResult>();
                if (result != null)
                    res.AddRange(result);
                if (tee.pes != null)
                    res.AddRange(tee.pes);

                // Sheets from the header-level pass come first, followed by those from the job's
                // own type.
                tee.pes = res.ToArray();
                // Il peut arriver que result soit null si on a fait un filtre type Commandes Par Clients > Du "014 ..." À "014 ..." 
                // Pourtant il y a bien un bon de commande ... et donc au moins une étiquette.
                // Pour régler ce probleme il faudrait générer la liste des bons sélectionnés. A étudier si le cas se montre trop litigieux.
                if (tee.pes == null || tee.pes.Length == 0)
                {
                    // The exception sends control to the error delegate, which marks the job
                    // abandoned with this message.
                    throw new Exception(LoadPack.Translate("Aucune étiquette à imprimer pour cette sélection de bon !"));
                }
                if (!tee.modePrepa && ImpressionDirect.ParamIDirect.OptionIDirect.EltronBon)
                {
                    foreach (var planche in tee.pes)
                    {
                        // Checked before each sheet, so a cancel stops the print between sheets.
                        c.ProgressTraitment.CancelCheck();
                        tee.port.uiControl = this;
                        tee.port.Titre = tee.Name;
                        tee.port.PrintEtiquetteBon(c, planche.MakeEltronArgs(tee.args));
                    }
                }

            }, (t) =>
            {
                // Runs only for jobs that have no custom Impression and are neither in preparation
                // mode nor using the Eltron option. Direct is false: preview on the main window.
                // Direct is true: a nested action prints each report.
                if (tee.Impression == null && !tee.modePrepa && !ImpressionDirect.ParamIDirect.OptionIDirect.EltronBon)
                {
                    var report = new List<VReport.VReport>();
                    foreach (var planche in tee.pes)
                    {
                        report.Add(planche.PlancheEtiquette);
                    }
                    if (!tee.Direct)
                    {
                        nontime = true;
                        try
                        {
							VReporter.BuildAndPreview((VForm)AvForm.WindowsManager.Manager.MainWindow, report, LoadPack.CurrentCulture);
                        }
                        finally
                        {
                            nontime = false;
                        }
                    }
                    else
                    {
						// Set before the nested action and reset in its finally block, so
						// CloseForm cannot kill the form while the reports print.
						nontime = true;
						LienSGBDM.SGBDM.Action(FindForm(), c =>
						{
							try
							{
                                foreach (var r in report)
							    {
								    BuildAndPrintEti(c.ProgressTraitment, r, LoadPack.CurrentCulture);
							    }
							}
							finally
							{
							    nontime = false;
							}
						}, null);
					}
				}
                lock (mutex)
                {
                    tee.Etat = LoadPack.Translate("Impression terminée !");
                    tee.EtatProgression = ETAT_TERMINE;
                }
                // Refreshes the same row located at the start; the job now shows as finished, and
                // the next CloseForm removes it.
                listeAvecBouton1.OnAppelLigneParLigne(listeAvecBouton1.Liste, tee, element);
                tee.parentForm.Kill();
                tee.parentForm = null;
                // Ticket relache cote serveur des la fin de l'impression,
                // pour ne pas bloquer l'operateur d'une autre etiquette
                LibereImprimante(tee);
                StartPrint();
            }, (t, ex) =>
            {
                lock (mutex)
                {
                    // A job already marked finished keeps its text; otherwise a failed job also
                    // ends at ETAT_TERMINE, so the next CloseForm removes it like a printed one.
                    if (tee.EtatProgression != ETAT_TERMINE)
                    {
                        tee.Etat = LoadPack.StringFormat("Impression abandonnée : {0}", ex.Message);
                        tee.EtatProgression = ETAT_TERMINE;
                    }
                }
                if (element != null)
                {
                    listeAvecBouton1.OnAppelLigneParLigne(listeAvecBouton1.Liste, tee, element);
                }
                // The host form may already have been killed and cleared by the completion
                // delegate.
                if (tee.parentForm != null)
                {
                    tee.parentForm.Kill();
                    tee.parentForm = null;
                }
                // Releasing the ticket and scheduling again let the next job on this port start
                // after a failure.
                LibereImprimante(tee);
                StartPrint();
                return false;
            }, false);
        }
        // Libere le ticket de l'etiquette sur le serveur
        private void LibereImprimante(TypeEditionEtq tee)
        {
            // Checked without the lock; RelacheTickets reads the ticket again under mutex before
            // sending anything.
            if (tee.NoTicket == null)
            {
                return;
            }
            RelacheTickets(new List<TypeEditionEtq> { tee });
        }

        /// <summary>
        /// Builds a report and prints it on a Windows printer; build errors are rethrown as an
        /// exception carrying a translated prefix. When the sheet names a preferred printer, the
        /// first installed printer whose name contains it, ignoring case, is chosen; a non-empty
        /// NomImprimante then overrides it. With invalid settings nothing is printed and no error
        /// is raised.
        /// </summary>
        public static void BuildAndPrintEti(ProgressTraitment Source, VReport.VReport Report, CultureInfo RenderCulture = null, string NomImprimante = "")
        {


            if (RenderCulture == null)
                RenderCulture = LoadPack.CurrentCulture;

            PrintableFormater formater = null;
            try
            {
                formater = Report.Build(new ContexteFrontEnd(Source), RenderCulture) as PrintableFormater;
            }
            catch (Exception ex)
            {
                throw new Exception(LoadPack.Translate("Erreur lors de la génération de l'aperçu avant impression : ") + ex.Message);
            }
            var doc = new VReport.Renderer.PrintDocument(formater);

            // Parametrage imprimante générique depuis la planche d'étiquette
            var planche = formater as PlancheEtiquettesFormater;
            if (planche?.ResultDataSet.Etiquette != null)
            {
                var etq = planche.ResultDataSet.Etiquette;
                var preferredName = etq.PreferredPrinterName;
                if (!string.IsNullOrEmpty(preferredName))
                {
                    // Example: a preferred name "label" selects an installed "Office Label
                    // Printer", since the match is on a lowercase substring.
                    foreach (string installed in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    {
                        if (installed.ToLower().Contains(preferredName.ToLower()))
                        {
                            doc.WindowsDocument.PrinterSettings.PrinterName = installed;
                            break;
                        }
                    }
                }
                // The paper size is resolved against the printer chosen so far, before any
                // NomImprimante given below is applied.
                var paperSize = etq.ResolvePreferredPaperSize(doc.WindowsDocument.PrinterSettings);
                if (paperSize != null)
                {
                    doc.WindowsDocument.DefaultPageSettings.PaperSize = paperSize;
                }
            }

            if (NomImprimante != "")
            {
                doc.WindowsDocument.PrinterSettings.PrinterName = NomImprimante;
            }
            if (doc.WindowsDocument.PrinterSettings.IsValid)
            {
                doc.WindowsDocument.Print();
            }
        }
        /// <summary>
        /// Each tick runs cleanup, ticket polling and scheduling; AjusteCadence sets the period.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            CloseForm();
        }
        private void listeAvecBouton1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cancel button is only enabled while the control reports a valid selection.
            vAnnulation.Enabled = listeAvecBouton1.SelectValide();
        }
        private void vAnnulation_Click(object sender, EventArgs e)
        {
            var aLiberer = new List<TypeEditionEtq>();
            lock (mutex)
            {
                // Selected is used as an index into list, both to read the job and to remove it.
                TypeEditionEtq tee = list[listeAvecBouton1.Selected];
                if (tee.ProgressTraitment != null)
                {
                    try
                    {
                        // When UserCancel throws, the job is cancelled with SystemCancel instead.
                        tee.ProgressTraitment.UserCancel();
                    }
                    catch (Exception)
                    {
                        tee.ProgressTraitment.SystemCancel();
                    }
                }
                if (tee.NoTicket != null)
                {
                    aLiberer.Add(tee);
                }
                // The job is removed whatever its state. If it is running, its completion or error
                // delegate still runs later, for a job no longer in the list.
                list.RemoveAt(listeAvecBouton1.Selected);
                listeAvecBouton1.Liste = list;
            }
            // Releasing outside the lock, then running StartPrint, lets the next job on the freed
            // port start.
            RelacheTickets(aLiberer);
            listeAvecBouton1.GeneListeNonThread();
            StartPrint();
        }
        /// <summary>
        /// Static, so one lock is shared by all ListEdition instances; it guards the list and each
        /// job's Etat, EtatProgression and NoTicket.
        /// </summary>
        public static object mutex = new object();
        /// <summary>
        /// True while a preview or direct print runs; CloseForm does not kill the form while it is
        /// set.
        /// </summary>
        private bool nontime = false;
        /// <summary>
        /// True while a queue exchange with the server is pending; set and cleared under mutex.
        /// </summary>
        private bool _EchangeFileEnCours = false;
    }
}
