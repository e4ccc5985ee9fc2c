namespace piu_GestionStock.Metier.Mouvement
{
    /// <summary>Mouvements de stock.</summary>
    public class MetierMvt
    {
        /// <summary>Natures de documents de stock (table des entêtes : entmvt, entcde ou mvtmagasin).</summary>
        public enum TypeRealMvt
        {
            mouvements,
            entetes,
            recep,
            ope,
            commandecli,
            mvtmagasin
        }
    }
}
