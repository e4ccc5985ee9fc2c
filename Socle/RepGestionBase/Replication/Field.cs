/*
 * Immutable pair of a column name and the value that instructions place in their SQL.
 */
namespace RepGestionBase.Replication
{
    /// <summary>Colonne et valeur d'une instruction.</summary>
    public class Field
    {
        public Field(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
