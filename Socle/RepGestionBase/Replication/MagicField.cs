namespace RepGestionBase.Replication
{
    /// <summary>Clé de la ligne insérée, numérotée à l'insertion.</summary>
    public class MagicField : Field
    {
        public MagicField(string name) : base(name, null)
        {
        }
    }
}
