using System;
using RepClient;

namespace RepGestionBase
{
    /// <summary>Refus d'un service de réplication ; le texte vient de sa réponse.</summary>
    public class RepException : Exception
    {
        public RepException(RepMessage reponse)
            : base("Le service de réplication a refusé : " + string.Join(" ", reponse.StringDatas ?? new System.Collections.Generic.List<string>()))
        {
            Reponse = reponse;
        }

        public RepMessage Reponse { get; private set; }
    }
}
