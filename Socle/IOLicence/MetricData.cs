namespace IOLicence
{
    /// <summary>Mesure d'usage remontée au contrôle de licence (signature de ClientCore).</summary>
    public class MetricData { }
}
