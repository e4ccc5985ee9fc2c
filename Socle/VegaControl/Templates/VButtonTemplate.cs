namespace VegaControl.Templates
{
    /// <summary>Modèles de boutons.</summary>
    public enum VButtonTemplateType
    {
        /// <summary>Bouton « Annuler » d'une fenêtre de validation.</summary>
        validationAnnulationPropertyDesign
    }

    /// <summary>Bouton dont le modèle donne le libellé, l'icône et la taille.</summary>
    public class VButtonTemplate : VButton
    {
        private VButtonTemplateType _ButtonTemplate;

        public VButtonTemplateType ButtonTemplate
        {
            get { return _ButtonTemplate; }
            set
            {
                _ButtonTemplate = value;
                Text = "Annuler";
                ImageFromIconPack = "annuler";
                Size = new System.Drawing.Size(80, 28);
            }
        }
    }
}
