using System.Globalization;

namespace LoadResources
{
    /// <summary>
    /// Textes de l'application dans la langue de l'utilisateur.
    /// </summary>
    public static class LoadPack
    {
        /// <summary>Culture des textes et des rendus.</summary>
        public static CultureInfo CurrentCulture
        {
            get { return CultureInfo.CurrentCulture; }
        }

        /// <summary>Texte traduit ; le texte lui-même, le pack étant celui de la langue d'origine.</summary>
        public static string Translate(string texte)
        {
            return texte;
        }

        /// <summary>Texte traduit, mis en forme avec ses arguments.</summary>
        public static string StringFormat(string format, params object[] args)
        {
            return string.Format(Translate(format), args);
        }
    }
}
