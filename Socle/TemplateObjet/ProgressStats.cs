using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    /// <summary>
    /// Étapes affichées d'un traitement de fond.
    /// </summary>
    public class ProgressStats
    {
        private readonly List<ProgressStep> _Etapes = new List<ProgressStep>();

        public delegate void ChangeGeneralProgressionEventHandler(ProgressStats Stats, int Percent);

        /// <summary>Avancement général du traitement, en pourcentage.</summary>
        public event ChangeGeneralProgressionEventHandler ChangeGeneralProgression;

        public void SetGeneralProgression(int pourcentage)
        {
            ChangeGeneralProgression?.Invoke(this, pourcentage);
        }

        /// <summary>Levé quand les étapes changent ou doivent être redessinées.</summary>
        public event EventHandler Changed;

        public IList<ProgressStep> Etapes
        {
            get { lock (_Etapes) return _Etapes.ToArray(); }
        }

        public void AddStep(ProgressStep etape)
        {
            lock (_Etapes)
                _Etapes.Add(etape);
            Invalidate();
        }

        /// <summary>Demande de redessiner les étapes.</summary>
        public void Invalidate()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Une étape d'un traitement, mise à jour sur place.</summary>
    public class ProgressStep
    {
        public ProgressStep(string titre, string description, bool importante)
        {
            Titre = titre;
            Description = description;
            Importante = importante;
        }

        public string Titre { get; set; }
        public string Description { get; set; }
        /// <summary>Étape principale du traitement.</summary>
        public bool Importante { get; set; }
    }
}
