namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Paramètres d'un utilisateur ou d'un poste, lus par leur nom.
    /// </summary>
    public interface IParamsValues
    {
        bool GetBool(string nom);

        int GetInt32(string nom);

        long GetInt64(string nom);

        string GetString(string nom);
    }
}
