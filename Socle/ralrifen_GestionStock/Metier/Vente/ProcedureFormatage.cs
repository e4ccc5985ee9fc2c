namespace ralrifen_GestionStock.Metier.Vente
{
    /// <summary>
    /// Numérotation des documents de vente.
    /// </summary>
    public static class ProcedureFormatage
    {
        /// <summary>
        /// Numéro NF525 d'un ticket : préfixe (T par défaut), poste s'il est donné, numéro du
        /// ticket sur dix chiffres. Le même ticket donne toujours le même numéro.
        /// </summary>
        public static string PFormatNF525DocumentTicket(string prefixe, string poste, long noLigVte)
        {
            return (prefixe ?? "T") + (string.IsNullOrEmpty(poste) ? "" : poste + "-") + noLigVte.ToString("D10");
        }
    }
}
