using System;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Contrôle de paramétrage d'une tâche cron : il lit et écrit le XML d'arguments de la tâche.
    /// </summary>
    public interface ICronConfControlPlus
    {
        /// <summary>Date de la dernière exécution sans erreur ; donnée avant LoadFromString.</summary>
        void SetLastExecution(DateTime LastExecution);

        void LoadFromString(string XML);

        string SaveToString();

        /// <summary>Données propres au profil utilisateur qui enregistre.</summary>
        void PostData(string NoProfil);
    }
}
