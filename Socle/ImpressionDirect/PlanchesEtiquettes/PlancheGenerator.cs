using System.Collections.Generic;
using EditionsSpec.Etiquettes;
using LienSGBDM;
using piu_GestionStock.Metier.Mouvement;
using RepGestionBase;

namespace ImpressionDirect.PlanchesEtiquettes
{
    /// <summary>
    /// Étiquettes des documents de stock : une étiquette par unité de chaque ligne, au format par
    /// défaut de l'utilisateur (ParamsEtDefaut), une planche par document.
    /// </summary>
    public static class PlancheGenerator
    {
        /// <summary>Tables (entête, lignes) de chaque nature de document.</summary>
        private static string[] Tables(MetierMvt.TypeRealMvt type)
        {
            switch (type)
            {
                case MetierMvt.TypeRealMvt.commandecli:
                    return new[] { "entcde", "ligcde" };
                case MetierMvt.TypeRealMvt.mvtmagasin:
                    return new[] { "mvtmagasin", "ligmvtmagasin" };
                default:
                    return new[] { "entmvt", "ligmvt" };
            }
        }

        /// <summary>
        /// Planches des documents <paramref name="noBons"/> ; <paramref name="noLignes"/>, s'il est donné,
        /// restreint les lignes prises. Le filtre XML de la sélection et les arguments passent aux planches.
        /// </summary>
        public static PlancheResult[] CreatePlanchesForMvt(ContexteMetier ctx, MetierMvt.TypeRealMvt type, string[] noBons,
            string[] noLignes, string xmlFilter, object args, bool modePrepa)
        {
            string[] tables = Tables(type);
            string noFormat = ctx.UserParams.GetString("ParamsEtDefaut");
            Etiquette format = string.IsNullOrEmpty(noFormat) || noFormat == "0" ? null : Etiquette.Charger(ctx, noFormat);
            var resultats = new List<PlancheResult>();
            foreach (string noBon in noBons ?? new string[0])
            {
                var articles = new List<string>();
                ctx.SqlForEach(string.Format("SELECT no_article, qte FROM {1} WHERE no_{0}::text = {{0}} AND ({{1}}::text[] IS NULL OR no_{1}::text = ANY({{1}})) ORDER BY no_{1}",
                    tables[0], tables[1]), d =>
                    {
                        for (int i = 0; i < (int)d.GetDecimal(1); i++)
                            articles.Add(d.GetInt64(0).ToString());
                    }, noBon, noLignes);
                if (articles.Count == 0)
                    continue;
                var configuration = new ConfigurationPlanche { Format = format };
                foreach (string article in articles)
                    configuration.Etiquettes.Add(EtiquetteArticle.Charger(ctx, article));
                resultats.Add(new PlancheResult(new PlancheEtiquettes(ctx, configuration), articles, noFormat));
            }
            return resultats.ToArray();
        }
    }

    /// <summary>Planche d'un document : son édition, et ses articles pour l'imprimante Eltron.</summary>
    public class PlancheResult
    {
        private readonly List<string> _Articles;
        private readonly string _NoFormat;

        public PlancheResult(VReport.VReport planche, List<string> articles, string noFormat)
        {
            PlancheEtiquette = planche;
            _Articles = articles;
            _NoFormat = noFormat;
        }

        public VReport.VReport PlancheEtiquette { get; private set; }

        /// <summary>Ordre Eltron de la planche : une étiquette par unité.</summary>
        public OptionBons MakeEltronArgs(object args)
        {
            return new OptionBons { Ligne = new List<string>(_Articles), Mode = OptionBons.Modes.IP, Qte = 1, No_Etiquette = _NoFormat };
        }
    }
}
