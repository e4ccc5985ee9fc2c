using System;
using System.Linq;
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour des lignes qui remplissent une condition ; les marques {n} de la condition
    /// reçoivent les valeurs des champs de condition.
    /// </summary>
    public class InsUpdateConditionMagic : Instruction
    {
        private readonly string _Table;
        private readonly Field[] _Champs;
        private readonly string _Condition;
        private readonly Field[] _ArgsCondition;

        public InsUpdateConditionMagic(string table, Field[] champs, string condition, Field[] argsCondition)
        {
            _Table = table;
            _Champs = champs;
            _Condition = condition;
            _ArgsCondition = argsCondition;
            Erreur = true;
        }

        /// <summary>Vrai : aucune ligne mise à jour est une erreur.</summary>
        public bool Erreur { get; set; }

        protected internal override void Preparer(NpgsqlCommand cmd)
        {
            string set = string.Join(", ", _Champs.Select(f => f.Name + " = " + Parametre(cmd, f.Value)));
            cmd.CommandText = string.Format("UPDATE {0} SET {1} WHERE {2}", _Table, set, Condition(cmd, _Condition, _ArgsCondition));
        }

        protected internal override void Controler(int lignes)
        {
            if (Erreur && lignes == 0)
                throw new InvalidOperationException("Aucune ligne de " + _Table + " ne remplit la condition " + _Condition);
        }
    }
}
