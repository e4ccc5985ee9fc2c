using System;

namespace logger
{
    /// <summary>
    /// Erreur codée de l'application : son texte, traduit, est dans le pack de messages (non livré ici).
    /// </summary>
    public class UEG_Exception : Exception
    {
        public UEG_Exception(int code, object[] args) : base("UEG_Exception " + code)
        {
            Code = code;
            Args = args;
        }

        public int Code { get; private set; }

        public object[] Args { get; private set; }
    }
}
