using System;

namespace lansaVex
{
    /// <summary>
    /// Erreurs Avomark remontées comme métier plutôt que comme échec transitoire
    /// (refus définitif, ou échec persistant après les re-tentatives).
    /// </summary>
    internal class AvomarkErreurMetier : Exception
    {
        /// <summary>
        /// 0 means no HTTP response was received (network failure).
        /// </summary>
        internal int CodeHttp { get; private set; }

        internal AvomarkErreurMetier(string contexte, int codeHttp, string corps, Exception inner)
            : base(string.Format("Avomark {0} : HTTP {1}{2}", contexte, codeHttp,
                string.IsNullOrEmpty(corps) ? "" : " - " + corps), inner)
        {
            CodeHttp = codeHttp;
        }
    }
}
