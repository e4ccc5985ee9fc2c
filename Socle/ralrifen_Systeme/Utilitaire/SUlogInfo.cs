using logger;

namespace ralrifen_Systeme.Utilitaire
{
    /// <summary>
    /// Informations sur un journal.
    /// </summary>
    public class SUlogInfo
    {
        private readonly ULog _Log;

        private SUlogInfo(ULog log)
        {
            _Log = log;
        }

        public static SUlogInfo GetUlogInfo(ULog log)
        {
            return new SUlogInfo(log);
        }

        /// <summary>Lien vers le fichier du journal.</summary>
        public string GetLien()
        {
            return _Log.Chemin;
        }
    }
}
