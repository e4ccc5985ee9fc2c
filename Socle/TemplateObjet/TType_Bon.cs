namespace TemplateObjet
{
    /// <summary>
    /// Type d'un bon ; les types se lisent aussi par leur numéro.
    /// </summary>
    public enum TType_Bon
    {
        /// <summary>Bon cadeau, le seul qui admet un pourcentage.</summary>
        TypeCadeaux = 1
    }
}
