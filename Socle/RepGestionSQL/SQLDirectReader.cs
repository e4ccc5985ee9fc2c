using System;
using LienSGBDM;
using Npgsql;
using RepGestionBase;
using TemplateObjet;

namespace RepGestionSQL
{
    /// <summary>
    /// Lecture SQL directe dans le traitement en cours : OnData reçoit une fois le lecteur ouvert.
    /// </summary>
    public class SQLDirectReader
    {
        private readonly ListeConnexions _Connexions;
        private readonly string _Sql;
        private Action<SQLDirectReader, DataVega> _SurDonnees;
        private ProgressTraitment _Traitement;

        public SQLDirectReader(ListeConnexions connexions, string sql)
        {
            _Connexions = connexions;
            _Sql = sql;
        }

        public SQLDirectReader OnData(Action<SQLDirectReader, DataVega> surDonnees)
        {
            _SurDonnees = surDonnees;
            return this;
        }

        /// <summary>Lève une exception si le traitement a été annulé.</summary>
        public void CancelCheck()
        {
            _Traitement?.CancelCheck();
        }

        public void Execute(ProgressTraitment traitement)
        {
            _Traitement = traitement;
            using (var cnx = new NpgsqlConnection(_Connexions.ChaineConnexion))
            {
                cnx.Open();
                using (var cmd = new NpgsqlCommand(_Sql, cnx))
                using (var lecteur = cmd.ExecuteReader())
                    _SurDonnees?.Invoke(this, new DataVega(lecteur));
            }
        }
    }
}
