namespace RepGestionBase.Replication
{
    /// <summary>Mise à jour relative d'une colonne : colonne = colonne &lt;op&gt; valeur.</summary>
    public class UField : Field
    {
        public UField(string name, object value, string op) : base(name, value)
        {
            Op = op;
        }

        public string Op { get; private set; }
    }
}
