using System.Collections.Generic;
using System.Drawing;

namespace VReport.Formaters
{
    /// <summary>Édition mise en pages, prête à imprimer (dimensions en mm).</summary>
    public class PrintableFormater
    {
        public float LargeurPage { get; set; }
        public float HauteurPage { get; set; }
        public List<PageImprimable> Pages { get; } = new List<PageImprimable>();
    }

    public class PageImprimable
    {
        public List<CaseImprimable> Cases { get; } = new List<CaseImprimable>();
    }

    /// <summary>Une case de la page (une étiquette) et ses lignes de texte.</summary>
    public class CaseImprimable
    {
        public RectangleF Zone { get; set; }
        public string[] Lignes { get; set; }
    }
}
