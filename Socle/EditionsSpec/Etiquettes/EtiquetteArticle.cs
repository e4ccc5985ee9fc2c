using System;
using System.Globalization;
using RepGestionBase;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Ce qu'une étiquette d'article porte : libellé du modèle, code-barres, prix.
    /// </summary>
    public class EtiquetteArticle
    {
        public string NoArticle { get; set; }
        public string Libelle { get; set; }
        /// <summary>Code-barres de l'article (codes de type 0, 1 ou 14) ; à défaut, son numéro.</summary>
        public string Code { get; set; }
        public decimal Prix { get; set; }

        /// <summary>Lignes imprimées sur l'étiquette.</summary>
        public string[] Lignes()
        {
            return new[] { Libelle ?? "", Code ?? "", Prix.ToString("0.00", CultureInfo.InvariantCulture) + " EUR" };
        }

        /// <summary>Les données de l'article ; exception s'il n'existe pas.</summary>
        public static EtiquetteArticle Charger(ContexteMetier ctx, string noArticle)
        {
            EtiquetteArticle article = null;
            ctx.SqlForEach(@"SELECT a.no_article, m.libelle, a.pv,
       (SELECT co.code FROM critcode AS cc JOIN code AS co ON (co.no_code = cc.no_code)
        WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille AND co.type IN (0, 1, 14)
        ORDER BY co.type LIMIT 1)
FROM article AS a
LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
LEFT JOIN modele AS m ON (m.no_modele = c.no_modele)
WHERE a.no_article::text = {0}", d => article = new EtiquetteArticle
            {
                NoArticle = d.GetInt64(0).ToString(), Libelle = d.GetString(1), Prix = d.GetDecimal(2),
                Code = d.GetString(3) ?? d.GetInt64(0).ToString()
            }, (noArticle ?? "").Trim());
            if (article == null)
                throw new InvalidOperationException("Article introuvable : " + noArticle);
            return article;
        }
    }
}
