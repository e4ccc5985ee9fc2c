using System;

namespace logger
{
    /// <summary>
    /// Erreur codée de l'application : son texte, traduit, est dans le pack de messages (non livré ici).
    /// </summary>
    public class UEG_Exception : Exception
    {
        public UEG_Exception(int code, object[] args) : this(null, code, args) { }

        /// <summary>Erreur codée causée par <paramref name="cause"/>.</summary>
        public UEG_Exception(Exception cause, int code, object[] args) : base("UEG_Exception " + code, cause)
        {
            Code = code;
            Args = args;
        }

        public int Code { get; private set; }

        public object[] Args { get; private set; }
    }
}
