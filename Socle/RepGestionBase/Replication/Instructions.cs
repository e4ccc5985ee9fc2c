using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    /// <summary>Suite d'instructions envoyées ensemble au réplicateur.</summary>
    public class Instructions : List<Instruction>
    {
    }
}
