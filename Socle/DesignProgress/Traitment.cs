using System;
using System.Threading;
using System.Windows.Forms;
using TemplateObjet;

namespace DesignProgress
{
    /// <summary>
    /// Traitement de fond : le corps tourne sur un fil de travail ; la fin (et l'erreur) revient sur
    /// le fil de la fenêtre propriétaire. Une erreur que la fin ne déclare pas traitée est affichée.
    /// </summary>
    public class Traitment : ProgressTraitment
    {
        public delegate void TraitmentEventHandler(Traitment Source, ProgressStats Stats);

        public delegate void TraitmentCompleteEventHandler(Traitment Source, Exception Error, ref bool ExceptionHandled);

        public event TraitmentEventHandler TraitmentProc;

        public event TraitmentCompleteEventHandler TraitmentComplete;

        /// <summary>Titre du traitement (titre des messages d'erreur).</summary>
        public string Title { get; set; }

        /// <summary>Délai avant d'afficher la progression, en ms ; -1 : jamais.</summary>
        public int QuietTime { get; set; }

        public Traitment OnDo(TraitmentEventHandler corps)
        {
            TraitmentProc += corps;
            return this;
        }

        public Traitment OnEnd(TraitmentCompleteEventHandler fin)
        {
            TraitmentComplete += fin;
            return this;
        }

        /// <summary>Lance le traitement ; la fin revient sur le fil de <paramref name="proprietaire"/> s'il en a un.</summary>
        public void BeginExecute(Form proprietaire)
        {
            var fil = new Thread(() =>
            {
                Exception erreur = null;
                try
                {
                    TraitmentProc?.Invoke(this, Stats);
                }
                catch (Exception ex)
                {
                    erreur = ex;
                }
                if (proprietaire != null && proprietaire.IsHandleCreated && !proprietaire.IsDisposed)
                {
                    try
                    {
                        proprietaire.BeginInvoke((MethodInvoker)(() => Terminer(proprietaire, erreur)));
                        return;
                    }
                    catch (InvalidOperationException)
                    {
                        // Fenêtre fermée entre-temps : la fin s'exécute ici.
                    }
                }
                Terminer(null, erreur);
            });
            fil.IsBackground = true;
            fil.Start();
        }

        private void Terminer(Form proprietaire, Exception erreur)
        {
            bool traitee = false;
            TraitmentComplete?.Invoke(this, erreur, ref traitee);
            if (erreur != null && !traitee)
                MessageBox.Show(proprietaire, erreur.Message, Title ?? "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
