namespace RepCommon
{
    /// <summary>
    /// Constantes de la réplication.
    /// </summary>
    public static class Constantes
    {
        /// <summary>Priorité d'un envoi au réplicateur.</summary>
        public enum RepPriorities
        {
            UrgentConnecte,
            PRIORITY_HIGH_CRITIQUE,
            HIGH,
            MODERATE,
            Normal
        }

        /// <summary>Nature du travail envoyé au réplicateur.</summary>
        public enum JobTypes
        {
            Transactionel,
            TYPE_COMM_OPERATION_INDIVIDUELLE,
            INTERACTIVE,
            JOB_NEW,
            Jobs
        }
    }
}
