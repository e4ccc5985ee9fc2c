namespace RepCommon
{
    /// <summary>Taille d'une photo d'article.</summary>
    public enum PhotoSize
    {
        thumb
    }
}
