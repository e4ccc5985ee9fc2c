using System;
using System.Collections.Generic;
using TemplateObjet;

namespace lansaVex
{
    /// <summary>
    /// Arguments de la tâche qui rattache une famille client au magasin de ses dix ventes.
    /// </summary>
    public class CronArgs10Mag : SerializableXml<CronArgs10Mag>
    {
        /// <summary>Synchronisation totale demandée à cette date.</summary>
        public DateTime SynchroTotal = DateTime.MinValue;

        public List<string> Magasins = new List<string>();
    }
}
