using System;
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction envoyée au réplicateur : elle construit sa requête, avec ses valeurs en paramètres.
    /// </summary>
    public abstract class Instruction
    {
        /// <summary>Donne à la commande sa requête et ses paramètres.</summary>
        protected internal abstract void Preparer(NpgsqlCommand cmd);

        /// <summary>Contrôle le nombre de lignes touchées ; rien par défaut.</summary>
        protected internal virtual void Controler(int lignes) { }

        /// <summary>Nom de paramètre portant la valeur.</summary>
        protected static string Parametre(NpgsqlCommand cmd, object valeur)
        {
            return ContexteMetier.AjouterParametre(cmd, valeur);
        }

        /// <summary>Condition dont les marques {n} reçoivent la valeur du champ n.</summary>
        protected static string Condition(NpgsqlCommand cmd, string condition, Field[] args)
        {
            object[] valeurs = Array.ConvertAll(args ?? new Field[0], f => f.Value);
            return valeurs.Length == 0 ? condition : ContexteMetier.Parametrer(cmd, condition, valeurs);
        }
    }
}
