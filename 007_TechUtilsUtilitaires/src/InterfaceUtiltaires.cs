using System.Windows.Forms;
using VegaControl;

namespace TechUtils.InterfaceUtiltaires
{
    /// <summary>Fenêtre de paramètres d'un utilitaire, avec OK et Annuler.</summary>
    public class FenetreParametres : VForm
    {
        protected readonly FlowLayoutPanel Contenu = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };

        public FenetreParametres(string titre)
        {
            Text = titre;
            Width = 460;
            Height = 200;
            var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var annuler = new Button { Name = "annuler", Text = "Annuler", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var bas = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bas.Controls.Add(ok);
            bas.Controls.Add(annuler);
            Controls.Add(Contenu);
            Controls.Add(bas);
            AcceptButton = ok;
            CancelButton = annuler;
        }
    }

    public class InterfaceChangementSuperviseur : FenetreParametres
    {
        private readonly CheckBox _Certificat = new CheckBox { Name = "certificat", Text = "Reconnaître le certificat du nouveau service superviseur", AutoSize = true };

        public InterfaceChangementSuperviseur() : base("Changement du service superviseur")
        {
            Contenu.Controls.Add(_Certificat);
        }

        public bool ChangeCertificat
        {
            get { return _Certificat.Checked; }
        }
    }

    public class InterfaceRestauration : FenetreParametres
    {
        private readonly TextBox _Fichier = new TextBox { Name = "fichier", Width = 420 };
        private readonly CheckBox _ReTag = new CheckBox { Name = "retag", Text = "Restauration standard (sinon isolée)", AutoSize = true };

        public InterfaceRestauration() : base("Restauration de base de données")
        {
            Contenu.Controls.Add(new Label { Text = "Fichier de sauvegarde :", AutoSize = true });
            Contenu.Controls.Add(_Fichier);
            Contenu.Controls.Add(_ReTag);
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
            Contenu.Controls.Add(new Label { Text = "Version à installer :", AutoSize = true });
            Contenu.Controls.Add(_Version);
        }

        public string ChoosenVersion
        {
            get { return _Version.Text.Trim(); }
        }
    }
}
