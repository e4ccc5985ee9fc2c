using VReport.Formaters;

namespace VReport.Etiquette
{
    /// <summary>Planche d'étiquettes mise en pages, avec son format.</summary>
    public class PlancheEtiquettesFormater : PrintableFormater
    {
        public ResultDataSetEtiquette ResultDataSet { get; set; }
    }

    public class ResultDataSetEtiquette
    {
        public EditionsSpec.Etiquettes.Etiquette Etiquette { get; set; }
    }
}
