using System;
using System.Threading;

namespace TemplateObjet
{
    /// <summary>
    /// Suivi d'un traitement de fond, qui peut être annulé par l'utilisateur ou par le système.
    /// </summary>
    public class ProgressTraitment
    {
        private readonly ManualResetEvent _Annulation = new ManualResetEvent(false);

        /// <summary>Étapes affichées du traitement.</summary>
        public ProgressStats Stats { get; } = new ProgressStats();

        /// <summary>Vrai une fois le traitement annulé.</summary>
        public bool IsCanceled
        {
            get { return _Annulation.WaitOne(0); }
        }

        /// <summary>Lève OperationCanceledException si le traitement est annulé.</summary>
        public void CancelCheck()
        {
            if (IsCanceled)
                throw new OperationCanceledException("Traitement annulé");
        }

        /// <summary>Attente interrompue par une annulation (qui lève alors OperationCanceledException).</summary>
        public void CancelableSleep(int ms)
        {
            _Annulation.WaitOne(ms);
            CancelCheck();
        }

        /// <summary>Annulation demandée par l'utilisateur.</summary>
        public void UserCancel()
        {
            _Annulation.Set();
        }

        /// <summary>Annulation demandée par le système (fermeture, arrêt).</summary>
        public void SystemCancel()
        {
            _Annulation.Set();
        }
    }
}
