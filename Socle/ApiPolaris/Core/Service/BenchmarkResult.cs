namespace ApiPolaris.Core.Service
{
    /// <summary>Résultat du banc d'essai du service (signature de ClientCore).</summary>
    public class BenchmarkResult { }
}
