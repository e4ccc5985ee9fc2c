/*
 * Holds what the technical utilities share: configuration, licence, SQL connection and logging,
 * along with the driving of a single run. InitAndRun stores the configuration and loads the
 * licence when a configuration is given. It then shows the utility's optional window, passes it
 * back to OnUserInterfaceLaunched and starts a background Traitment whose procedure calls the
 * abstract Run. On completion, whether normal or failed, any error is logged, DoEnd is called on
 * the main form and Finished is raised through BeginInvoke on that form. Subclasses wrap their SQL
 * work in SqlConnexion, CreateQuery and SqlDeconnexion, and call CancelCheck between steps, which
 * defers to the running Traitment.
 */
using System;
using DesignProgress;
using RepClient;
using RepCommon;
using System.Windows.Forms;
using System.Data.Common;
using System.Data;
using IOLicence;

namespace TechUtils.Utilitaires
{
    /// <summary>
    /// Cette interface sert à créer des plugins techniques qui ne figureront pas dans le plugins d'administration !
    /// </summary>
    public abstract class IUtilitaires
    {
        /// <summary>
        /// Passed unchanged to the main form's DoLog.
        /// </summary>
        public enum LogType { Titre = 0, Step = 1, Infos = 2 };

        private Traitment _Traitment;

        protected MainForm ParentForm;
        protected RepConfig Configuration;
        protected IOLicenceKeeper LicenceEnvironment = null;
        
        /// <summary>
        /// Set by SqlConnexion and used by CreateQuery; it stays null until SqlConnexion has run.
        /// </summary>
        protected DbConnection SqlConnection;
        protected IOLicence.IOLicence Licence = new IOLicence.IOLicence();
        /// <summary>
        /// Filled by SqlConnexion with the schema read from the connection.
        /// </summary>
        protected InfoTables Schema = null;

        public abstract void Run(TemplateObjet.ProgressTraitment Traitment);

        public event EventHandler Finished;

        public virtual bool IsPublic()
        {
            return true;
        }

        /// <summary>
        /// Fonction de démarrage de votre plugin, retournez un objet form qui sera appellé avant le démarrage du traitment, pour récupérer par exemple les paramètres utilisateurs
        /// </summary>
        /// <returns>Le form contenant le sélecteur de paramètres, ou null si pas de paramètres !</returns>
        public virtual Form OnUserInterfaceLaunch()
        {
            return null;
        }
        
        /// <summary>
        /// Tries to open a replication connection to localhost on ListenPort. A UEG_Exception
        /// during the attempt still counts as online, any other exception counts as offline, and
        /// the stream is closed in every case.
        /// </summary>
        public bool IsRepOnline(TemplateObjet.ProgressTraitment TestTraitment)
        {
            RepClient.RepStream RepSt = new RepClient.RepStream();
            try
            {
                RepSt.Open(TestTraitment, "localhost", Configuration.ListenPort);
                return true;
            }
            catch(logger.UEG_Exception)
            {
                return true;
            }
            catch(Exception)
            {
                return false;
            }
            finally
            {
                RepSt.Close();
            }
        }

        public void AssureRepIsNotOnline(TemplateObjet.ProgressTraitment TestTraitment)
        {
            if (IsRepOnline(TestTraitment))
            {
                throw new Exception(LoadResources.LoadPack.Translate("Cet utilitaire nécessite que le service de réplication soit éteint pour fonctionner !"));
            }
        }

        public virtual string OnUserInterfaceLaunched(Form InterfaceUtilisateur)
        {
            return "";
        }


        /// <summary>
        /// Loads licence.xml, then keeper.xml, from LicencePath and checks that the keeper is bound
        /// to this computer and to the licence just loaded. A failure in either step is wrapped in
        /// a UEG_Exception, including the mismatch raised inside the second try.
        /// </summary>
        public void InitLicence()
        {
            string realpath = Configuration.LicencePath;
            //on charge la licence
            try
            {
                Licence.LoadLicenceFromDisk(realpath + "licence.xml");
            }
            catch (Exception _t)
            {
                throw new logger.UEG_Exception(_t, 33554527, new object[0]);
            }

            //on charge les infos de l'environnement
            try
            {
                string HDID = IOLicenceKeeper.GetComputerID();
                if (HDID == "") throw new logger.UEG_Exception(33554538, new object[0]);
                LicenceEnvironment = IOLicenceKeeper.LoadFromDisk(realpath + "keeper.xml");
                // A missing keeper, a different computer identifier or a different licence
                // identifier each reject the licence.
                if (LicenceEnvironment == null || LicenceEnvironment.ComputerID != HDID || LicenceEnvironment.LicenceID != Licence.LicenceID)
                    throw new Exception(LoadResources.LoadPack.Translate("Err. : la licence n'est pas attachée à cette machine!"));
            }
            catch (Exception _t)
            {
                throw new logger.UEG_Exception(_t, 33554535, new object[0]);
            }
        }


        public void InitAndRun(MainForm ParentForm, RepConfig Configuration)
        {
            try
            {
                this.Configuration = Configuration;
                this.ParentForm = ParentForm;

                if (Configuration != null)
                {
                    this.ParentForm.DoLog(string.Format("Lancement de l'utilitaire «{0}» sur le service «{1}»", this.ToString(), Configuration.ToString()), LogType.Titre);
                }

                try
                {
                    if (Configuration != null)
                    {
                        InitLicence();
                    }
                }
                catch (Exception E)
                {
                  // The user may go on without licence data. LicenceEnvironment is then null,
                  // which any utility that reads it has to allow for.
                  if(MessageBox.Show(E.Message + "\nSouhaitez-vous tout de même continuer sans ces paramètres ?", "Attention !", MessageBoxButtons.YesNo) ==System.Windows.Forms.DialogResult.No)
                  {
                      throw E;
                  }
                  LicenceEnvironment = null;
                }

                Form ui = OnUserInterfaceLaunch();
                if (ui != null)
                {
                    // Any answer other than OK aborts the run through the catch below, which still
                    // calls DoEnd and raises Finished.
                    if (ui.ShowDialog(ParentForm) != System.Windows.Forms.DialogResult.OK) throw new Exception("Annulation utilisateur !");
                    string rerr = OnUserInterfaceLaunched(ui);
                    // A non-empty string from OnUserInterfaceLaunched is shown as an error, but
                    // the run still starts.
                    if (rerr != "")
                    {
                        MessageBox.Show(rerr, this.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                //démarrage du traitment
                _Traitment = new Traitment();
                _Traitment.QuietTime = -1;
                _Traitment.TraitmentProc += new Traitment.TraitmentEventHandler(_Traitment_TraitmentProc);
                _Traitment.TraitmentComplete += new Traitment.TraitmentCompleteEventHandler(_Traitment_TraitmentComplete);
                // BeginExecute is not awaited here: Run executes through _Traitment_TraitmentProc,
                // and InitAndRun does not wait for it.
                _Traitment.BeginExecute(null);
            }
            catch (Exception E)
            {
                Log("ERR -> " + E.Message, LogType.Infos);
                this.ParentForm.DoEnd();
                // Finished is raised through BeginInvoke, so its handlers run on the main form's
                // thread.
                if (Finished != null) this.ParentForm.BeginInvoke(new System.Threading.ThreadStart(OnFinish)); ;

            }

        }

        /// <summary>
        /// Called when the treatment ends; Error is only logged here and never rethrown.
        /// </summary>
        void _Traitment_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error != null)
            {
                Log("ERR -> " + Error.Message, LogType.Infos);
            }
            this.ParentForm.DoEnd();
            if (Finished != null) ParentForm.BeginInvoke(new System.Threading.ThreadStart(OnFinish));
        }

        void _Traitment_TraitmentProc(Traitment Source, TemplateObjet.ProgressStats Stats)
        {
            this.Run(Source);
        }

        /// <summary>
        /// Finished is checked again because handlers may have been removed after BeginInvoke
        /// queued this call.
        /// </summary>
        private void OnFinish()
        {
            if (Finished != null) Finished.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Must run before CreateQuery or any use of Schema; it opens the connection through the
        /// main form and reloads Schema.
        /// </summary>
        protected void SqlConnexion(bool UseRootMode)
        {
            this.SqlConnection = ParentForm.SqlConnexion(Configuration.SQLServerURL, UseRootMode);
            Log("Chargement du schéma de la base...", LogType.Infos);
            Schema = RepCommon.InfoTables.GetShema(this.SqlConnection);
        }

        protected void SqlDeconnexion()
        {
            this.ParentForm.SqlDeconnexion(this.SqlConnection);
        }

        protected IDbCommand CreateQuery(string Query)
        {
            DbCommand cmd = SqlConnection.CreateCommand();
            // 3600 seconds, one hour, so long maintenance statements are not cut off by a shorter
            // timeout.
            cmd.CommandTimeout = 3600;
            cmd.CommandText = Query;
            return cmd;
        }

        protected void Log(string Txt, LogType Type)
        {
            this.ParentForm.DoLog(Txt, Type);
        }

        public void Cancel()
        {
            if (_Traitment != null) _Traitment.UserCancel();
        }

        /// <summary>
        /// Does nothing until InitAndRun has created the treatment.
        /// </summary>
        protected void CancelCheck()
        {
            if (_Traitment != null) _Traitment.CancelCheck();
        }
    }
}
