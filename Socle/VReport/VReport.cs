using System.Globalization;
using RepGestionBase;

namespace VReport
{
    /// <summary>Définition d'une édition ; Build donne l'édition mise en pages.</summary>
    public abstract class VReport
    {
        public abstract object Build(ContexteMetier ctx, CultureInfo culture);
    }
}
