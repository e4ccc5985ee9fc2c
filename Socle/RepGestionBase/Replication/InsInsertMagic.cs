using System.Linq;
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>Insertion d'une ligne ; une MagicField reçoit la clé que la base donne à la ligne.</summary>
    public class InsInsertMagic : Instruction
    {
        private readonly string _Table;
        private readonly Field[] _Champs;

        public InsInsertMagic(string table, params Field[] champs)
        {
            _Table = table;
            _Champs = champs;
        }

        protected internal override void Preparer(NpgsqlCommand cmd)
        {
            cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _Table,
                string.Join(", ", _Champs.Select(f => f.Name)),
                string.Join(", ", _Champs.Select(f => f is MagicField ? "DEFAULT" : Parametre(cmd, f.Value))));
        }
    }
}
