// Stand-in des fichiers de licence du produit et de leur contrôle (licence.xml, keeper.xml) : il refuse
// toujours. Aucune licence n'est jamais acceptée, LoadFromDisk ne rend aucun gardien ; seul
// GetComputerID lit vraiment l'identifiant de cette machine.
using System;
using System.IO;

namespace IOLicence
{
    /// <summary>Licence du produit (stand-in : toujours refusée).</summary>
    public class IOLicence
    {
        public string LicenceID { get; private set; }

        /// <summary>Charge la licence ; le stand-in la refuse toujours.</summary>
        public void LoadLicenceFromDisk(string chemin)
        {
            throw new InvalidOperationException("Licence refusée : " + chemin);
        }
    }

    /// <summary>Attache de la licence à la machine (stand-in : aucun gardien n'est chargé).</summary>
    public class IOLicenceKeeper
    {
        public string ComputerID { get; private set; }
        public string LicenceID { get; private set; }
        public int NUR { get; private set; }

        /// <summary>Identifiant de cette machine (machine-id), vide s'il est illisible.</summary>
        public static string GetComputerID()
        {
            foreach (string f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                if (File.Exists(f))
                    return File.ReadAllText(f).Trim();
            return Environment.MachineName;
        }

        public static IOLicenceKeeper LoadFromDisk(string chemin)
        {
            return null;
        }
    }

    /// <summary>Mesure d'usage remontée au contrôle de licence (signature de ClientCore).</summary>
    public class MetricData { }
}
