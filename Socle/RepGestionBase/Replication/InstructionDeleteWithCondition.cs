/*
 * Builds a DELETE of the table's rows that meet a condition, where each {n} mark becomes a
 * parameter holding the value of field n; with no fields, the condition is used as written.
 */
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>Suppression des lignes qui remplissent une condition ; {n} reçoit la valeur du champ n.</summary>
    public class InstructionDeleteWithCondition : Instruction
    {
        private readonly string _Table;
        private readonly string _Condition;
        private readonly Field[] _Args;

        public InstructionDeleteWithCondition(string table, string condition, params Field[] args)
        {
            _Table = table;
            _Condition = condition;
            _Args = args;
        }

        protected internal override void Preparer(NpgsqlCommand cmd)
        {
            // The table name goes into the text as given. Deleting no rows is not an error, since
            // Controler keeps its empty base version.
            cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1}", _Table, Condition(cmd, _Condition, _Args));
        }
    }
}
