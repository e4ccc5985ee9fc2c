/*
 * Main window of the tool. At construction it finds every concrete subclass of IUtilitaires in
 * that type's assembly, creates one instance of each to ask IsPublic, and lists the public ones
 * sorted by type name. Lancer runs a fresh instance of the chosen type against the service
 * configuration and disables the launch controls. The utility writes to the window through DoLog
 * and gives it back through DoEnd; both post to the UI thread when called from another thread.
 * SqlConnexion opens PostgreSQL connections for the utilities, and SqlDeconnexion disposes them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using NetworkLayer.Utilitaires;
using Npgsql;
using RepCommon;
using TechUtils.Utilitaires;
using VegaControl;

namespace TechUtils
{
    /// <summary>
    /// Fenêtre de TechUtils : le service choisi, la liste des utilitaires publics, le journal ; lance
    /// l'utilitaire choisi sur le service.
    /// </summary>
    public class MainForm : VForm
    {
        private readonly RepConfig _Configuration;
        private readonly Label _Service = new Label { Name = "service", Dock = DockStyle.Top, Height = 24 };
        private readonly ListBox _Utilitaires = new ListBox { Name = "utilitaires", Dock = DockStyle.Left, Width = 330 };
        private readonly ListBox _Journal = new ListBox { Name = "journal", Dock = DockStyle.Fill, HorizontalScrollbar = true };
        private readonly Button _Lancer = new Button { Name = "lancer", Text = "&Lancer", Dock = DockStyle.Right, Width = 100 };
        private readonly Button _Annuler = new Button { Name = "annuler", Text = "&Annuler", Dock = DockStyle.Right, Width = 100, Enabled = false };
        private IUtilitaires _EnCours;

        public MainForm(RepConfig configuration)
        {
            _Configuration = configuration;
            Text = "TechUtils";
            Width = 900;
            Height = 520;
            _Service.Text = "Service : " + configuration;
            // IsSubclassOf only matches class inheritance, so IUtilitaires is a base class here;
            // Activator needs a public parameterless constructor on every listed type.
            foreach (Type t in typeof(IUtilitaires).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(IUtilitaires)) && !t.IsAbstract).OrderBy(t => t.Name))
            {
                var u = (IUtilitaires)Activator.CreateInstance(t);
                if (u.IsPublic())
                    _Utilitaires.Items.Add(u);
            }
            // Docked controls are laid out from the last added to the first: the service label
            // takes the top, the button bar the bottom, the list the left edge, and the journal
            // fills what remains.
            var bas = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bas.Controls.Add(_Lancer);
            bas.Controls.Add(_Annuler);
            Controls.Add(_Journal);
            Controls.Add(_Utilitaires);
            Controls.Add(bas);
            Controls.Add(_Service);
            _Lancer.Click += (s, e) => Lancer();
            // Only the instance that is running gets the cancel request; before the first launch
            // _EnCours is null and the click does nothing.
            _Annuler.Click += (s, e) => _EnCours?.Cancel();
        }

        /// <summary>Lance l'utilitaire choisi sur le service.</summary>
        private void Lancer()
        {
            var utilitaire = _Utilitaires.SelectedItem as IUtilitaires;
            if (utilitaire == null)
                return;
            // A new instance for each run, so the instance shown in the list never carries state
            // from an earlier run.
            _EnCours = (IUtilitaires)Activator.CreateInstance(utilitaire.GetType());
            // Both stay disabled until DoEnd, so no second launch can start from the window while
            // one is running.
            _Lancer.Enabled = _Utilitaires.Enabled = false;
            _Annuler.Enabled = true;
            _EnCours.InitAndRun(this, _Configuration);
        }

        /// <summary>Ajoute une ligne au journal ; appelable depuis le traitement de fond.</summary>
        public void DoLog(string texte, IUtilitaires.LogType type)
        {
            // Indent by level: Titre flush left, Step two spaces, any other type four; e.g. Step
            // "Copie" becomes "  Copie".
            string ligne = (type == IUtilitaires.LogType.Titre ? "" : type == IUtilitaires.LogType.Step ? "  " : "    ") + texte;
            // BeginInvoke posts without waiting, so the background thread never blocks on the UI
            // thread; lines are added in the order they were posted.
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)(() => _Journal.Items.Add(ligne)));
            else
                _Journal.Items.Add(ligne);
        }

        /// <summary>Fin de l'utilitaire : la fenêtre est rendue à l'utilisateur.</summary>
        public void DoEnd()
        {
            if (InvokeRequired)
            {
                // Runs this same method again on the UI thread, where the controls may be changed.
                BeginInvoke((MethodInvoker)DoEnd);
                return;
            }
            _Lancer.Enabled = _Utilitaires.Enabled = true;
            _Annuler.Enabled = false;
        }

        /// <summary>Lignes du journal.</summary>
        public List<string> Journal
        {
            // A new list on each read, so lines logged later don't show up in it.
            get { return _Journal.Items.Cast<string>().ToList(); }
        }

        /// <summary>
        /// Connexion ouverte à la base de l'adresse ; en mode root, avec le compte administrateur de la
        /// configuration.
        /// </summary>
        public DbConnection SqlConnexion(VNWURL url, bool root)
        {
            // root changes only the credentials, to the configuration's admin account; host, port
            // and database (taken from the URL path) stay those of the address.
            var chaine = new NpgsqlConnectionStringBuilder
            {
                Host = url.Host, Port = url.Port, Database = url.Path,
                Username = root ? _Configuration.SQLAdminUser : url.User,
                Password = root ? _Configuration.SQLAdminPassword : url.Password
            };
            var connexion = new NpgsqlConnection(chaine.ConnectionString);
            // Returned already open; the caller owns it and hands it back through SqlDeconnexion,
            // which also accepts null.
            connexion.Open();
            return connexion;
        }

        public void SqlDeconnexion(DbConnection connexion)
        {
            connexion?.Dispose();
        }
    }
}
