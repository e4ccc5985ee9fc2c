using System;
using Npgsql;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepMetier
{
    /// <summary>
    /// Bon (avoir, bon cadeau, bon de réduction) et son code-barres.
    /// </summary>
    public class MetierBon
    {
        /// <summary>Type des codes-barres de bon dans la table code.</summary>
        public const int TypeCodeBon = 5;

        private string _TransacGUID;
        private DateTime _DateEmis = DateTime.Now;
        private TType_Bon _TypeBon;
        private long _NoMonnaies;
        private string _Libelle;
        private decimal? _P100;
        private decimal _Montant;
        private long? _NoMembre;
        private string _Code;
        private DateTime? _DateValidite;

        /// <summary>Bon émis hors de Polaris.</summary>
        public bool Exterieur { get; set; }

        public void SetBonTransacGUID(string guid) { _TransacGUID = guid; }

        public void SetBonDateEmis(ContexteMetier ctx, DateTime date) { _DateEmis = date; }

        public void SetBonTypeBon(ContexteMetier ctx, TType_Bon type) { _TypeBon = type; }

        public void SetBonNoMonnaies(long noMonnaies) { _NoMonnaies = noMonnaies; }

        public void SetBonLibelle(string libelle) { _Libelle = libelle; }

        /// <summary>Pourcentage de remise, gardé au point près.</summary>
        public void SetBonP100(decimal p100) { _P100 = Math.Round(p100, MidpointRounding.AwayFromZero); }

        public void SetBonMontant(decimal montant) { _Montant = montant; }

        public void SetBonNoMembre(long noMembre) { _NoMembre = noMembre; }

        /// <summary>Code-barres du bon ; sans code, un code interne est donné à l'enregistrement.</summary>
        public void SetBonCode(string code) { _Code = code; }

        public void SetBonDateValidite(DateTime date) { _DateValidite = date; }

        /// <summary>Enregistre le bon dans la table bon, et son code-barres dans la table code.</summary>
        public void Sauvegarde(ContexteMetier ctx, bool interactif)
        {
            ctx.SendToReplicateur(new InsBon(this), RepCommon.Constantes.RepPriorities.HIGH, RepCommon.Constantes.JobTypes.Transactionel);
        }

        /// <summary>Insertion du bon puis de son code, qui prend le numéro du bon.</summary>
        private class InsBon : Instruction
        {
            private readonly MetierBon _Bon;

            public InsBon(MetierBon bon)
            {
                _Bon = bon;
            }

            protected internal override void Preparer(NpgsqlCommand cmd)
            {
                MetierBon b = _Bon;
                cmd.CommandText = string.Format(@"WITH b AS (
INSERT INTO bon (transac_guid, exterieur, date_emis, type_bon, no_monnaies, libelle, pourcentage, montant, no_membre, date_validite)
VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) RETURNING no_bon)
INSERT INTO code (code, type, no_bon) SELECT COALESCE({10}, 'BON' || no_bon), {11}, no_bon FROM b",
                    Parametre(cmd, b._TransacGUID), Parametre(cmd, b.Exterieur), Parametre(cmd, b._DateEmis), Parametre(cmd, (int)b._TypeBon),
                    Parametre(cmd, b._NoMonnaies), Parametre(cmd, b._Libelle), Parametre(cmd, b._P100), Parametre(cmd, b._Montant),
                    Parametre(cmd, b._NoMembre), Parametre(cmd, b._DateValidite), Parametre(cmd, b._Code), Parametre(cmd, TypeCodeBon));
            }
        }
    }
}
