/*
 * Builds an UPDATE of a single row, found by its key column named no_ followed by the table name;
 * every value, key included, goes in as a command parameter, while table and column names go into
 * the text as given.
 */
using System.Linq;
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>Mise à jour d'une ligne par sa clé no_&lt;table&gt;.</summary>
    public class InsUpdateMagic : Instruction
    {
        private readonly string _Table;
        private readonly Field[] _Champs;
        private readonly object _Id;

        public InsUpdateMagic(string table, Field[] champs, long id) : this(table, champs, (object)id) { }

        /// <summary>La clé donnée en texte (numéro de document).</summary>
        public InsUpdateMagic(string table, Field[] champs, string id) : this(table, champs, (object)id) { }

        private InsUpdateMagic(string table, Field[] champs, object id)
        {
            _Table = table;
            _Champs = champs;
            _Id = id;
        }

        protected internal override void Preparer(NpgsqlCommand cmd)
        {
            // A UField makes the assignment relative: UField("stock", 3, "-") yields "stock =
            // stock - " plus the parameter instead of "stock = " plus the parameter.
            string set = string.Join(", ", _Champs.Select(f => f.Name + " = " + (f is UField ? f.Name + " " + ((UField)f).Op + " " : "") + Parametre(cmd, f.Value)));
            cmd.CommandText = string.Format("UPDATE {0} SET {1} WHERE no_{0} = {2}", _Table, set, Parametre(cmd, _Id));
        }
    }
}
