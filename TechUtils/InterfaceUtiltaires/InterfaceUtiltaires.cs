/*
 * Builds the parameter dialogs of the utilities. FenetreParametres stacks fields top to bottom
 * inside the content panel of the OK/Cancel validation window. Each subclass adds its own controls
 * in its constructor and exposes their values through read-only properties, read from the dialog
 * once the user has answered.
 */
using System.Windows.Forms;
using VegaControl;

namespace TechUtils.InterfaceUtiltaires
{
    /// <summary>Fenêtre de paramètres d'un utilitaire : les champs l'un sous l'autre, OK et Annuler.</summary>
    public class FenetreParametres : VFormValidation
    {
        /// <summary>
        /// TopDown flow puts each added control under the previous one, in the order of the
        /// Controls.Add calls.
        /// </summary>
        protected readonly FlowLayoutPanel Champs = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };

        public FenetreParametres(string titre)
        {
            Text = titre;
            Width = 460;
            Height = 200;
            // The base constructor runs first, so Champs is already in place when a subclass
            // constructor adds its controls to it.
            Contenu.Controls.Add(Champs);
        }
    }

    public class InterfaceChangementSuperviseur : FenetreParametres
    {
        private readonly CheckBox _Certificat = new CheckBox { Name = "certificat", Text = "Reconnaître le certificat du nouveau service superviseur", AutoSize = true };

        public InterfaceChangementSuperviseur() : base("Changement du service superviseur")
        {
            Champs.Controls.Add(_Certificat);
        }

        public bool ChangeCertificat
        {
            get { return _Certificat.Checked; }
        }
    }

    public class InterfaceRestauration : FenetreParametres
    {
        private readonly TextBox _Fichier = new TextBox { Name = "fichier", Width = 420 };
        /// <summary>
        /// Checked means a standard restore; unchecked means an isolated one, as the label says.
        /// </summary>
        private readonly CheckBox _ReTag = new CheckBox { Name = "retag", Text = "Restauration standard (sinon isolée)", AutoSize = true };

        public InterfaceRestauration() : base("Restauration de base de données")
        {
            // Label, path box and option are added in this order, which is also their order on
            // screen.
            Champs.Controls.Add(new Label { Text = "Fichier de sauvegarde :", AutoSize = true });
            Champs.Controls.Add(_Fichier);
            Champs.Controls.Add(_ReTag);
        }

        public string Filename
        {
            get { return _Fichier.Text; }
        }

        public bool ReTag
        {
            get { return _ReTag.Checked; }
        }
    }

    public class ReleaseChooser : FenetreParametres
    {
        private readonly TextBox _Version = new TextBox { Name = "version", Width = 200 };

        public ReleaseChooser(IOLicence.IOLicence licence) : base("Installation de versions")
        {
            Champs.Controls.Add(new Label { Text = "Version à installer :", AutoSize = true });
            Champs.Controls.Add(_Version);
        }

        public string ChoosenVersion
        {
            // Trimmed, so spaces typed around the version are dropped; an empty box gives an empty
            // string.
            get { return _Version.Text.Trim(); }
        }
    }
}
