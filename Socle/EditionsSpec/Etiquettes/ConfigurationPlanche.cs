using System.Collections.Generic;
using LienSGBDM;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Contenu d'une planche : son format et les étiquettes à y poser, dans l'ordre.
    /// </summary>
    public class ConfigurationPlanche
    {
        public Etiquette Format { get; set; }

        public List<EtiquetteArticle> Etiquettes { get; } = new List<EtiquetteArticle>();

        /// <summary>
        /// Étiquettes des articles <paramref name="noArticles"/>, <paramref name="quantite"/> fois chacun,
        /// au format donné. Les lignes de documents et les options ne servent pas aux articles seuls.
        /// </summary>
        public void ConstructPlancheArticle(ProgressTraitment traitement, IParamsValues parametres, ListeConnexions connexions,
            Etiquette format, string[] noArticles, string[] noLignes, string quantite, object options)
        {
            Format = format;
            int nombre = int.Parse(quantite);
            using (var ctx = connexions.Contexte())
            {
                foreach (string no in noArticles)
                {
                    traitement?.CancelCheck();
                    EtiquetteArticle article = EtiquetteArticle.Charger(ctx, no);
                    for (int i = 0; i < nombre; i++)
                        Etiquettes.Add(article);
                }
            }
        }
    }
}
