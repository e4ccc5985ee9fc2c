using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>Nature d'une mise en quarantaine (valeur de la colonne quarantaine).</summary>
    public enum TypeQuarantaine
    {
        /// <summary>Neutralisé : gardé, mais plus utilisable (1 marque une suppression).</summary>
        NEUTRALISE = 2
    }

    /// <summary>Mise en quarantaine d'une ligne par sa clé no_&lt;table&gt;.</summary>
    public class InstructionQuarantaine : Instruction
    {
        private readonly string _Table;
        private readonly long _Id;
        private readonly TypeQuarantaine _Type;

        public InstructionQuarantaine(string table, string id, TypeQuarantaine type)
        {
            _Table = table;
            _Id = long.Parse(id);
            _Type = type;
        }

        protected internal override void Preparer(NpgsqlCommand cmd)
        {
            cmd.CommandText = string.Format("UPDATE {0} SET quarantaine = {1} WHERE no_{0} = {2}", _Table,
                Parametre(cmd, (int)_Type), Parametre(cmd, _Id));
        }
    }
}
