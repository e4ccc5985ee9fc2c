namespace TemplateRecord
{
    /// <summary>Base des enregistrements ; ListEdition en importe les membres statiques, sans en appeler.</summary>
    public class TRecord
    {
    }
}
