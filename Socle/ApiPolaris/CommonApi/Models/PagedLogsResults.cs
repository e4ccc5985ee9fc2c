namespace ApiPolaris.CommonApi.Models
{
    /// <summary>Page de journaux du service (signature de ClientCore).</summary>
    public class PagedLogsResults { }
}
