using System;
using System.Collections.Generic;
using TemplateObjet;

namespace lansaVex
{
    /// <summary>
    /// Arguments de la tâche de contrôle des doublons de membres.
    /// </summary>
    public class CronArgsControle : SerializableXml<CronArgsControle>
    {
        /// <summary>Synchronisation totale demandée à cette date.</summary>
        public DateTime SynchroTotal = DateTime.MinValue;

        /// <summary>Fusion des membres de même email.</summary>
        public bool Email;

        /// <summary>Fusion des membres de même téléphone, nom et prénom.</summary>
        public bool TelNom;

        /// <summary>Invalidation des téléphones partagés.</summary>
        public bool TelInvalide;

        public List<string> Magasins = new List<string>();
    }
}
