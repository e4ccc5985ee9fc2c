/*
 * Runs the given SQL text unchanged, with no parameters and no check on the number of rows
 * touched.
 */
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>Requête SQL envoyée telle quelle.</summary>
    public class InstSQL : Instruction
    {
        private readonly string _Sql;

        public InstSQL(string sql)
        {
            _Sql = sql;
        }

        protected internal override void Preparer(NpgsqlCommand cmd)
        {
            cmd.CommandText = _Sql;
        }
    }
}
