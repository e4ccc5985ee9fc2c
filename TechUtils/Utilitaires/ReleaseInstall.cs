/*
 * Downloads a release chosen by the user on a master service, then restarts the replication
 * service. OnUserInterfaceLaunch refuses secondary services and opens a ReleaseChooser built from
 * the licence, and OnUserInterfaceLaunched keeps the chosen version. Run downloads that version
 * from ReleaseServerURL into the zone's updates folder, prepares its access rights, then stops and
 * starts the service.
 */
using System;
using System.Windows.Forms;
using NetworkLayer.Utilitaires;
using TemplateObjet;
using RepClient;
using RepDaemon;

namespace TechUtils.Utilitaires
{
    public class ReleaseInstall : IUtilitaires
    {
        private string _ReleaseToInstall = "";

        public override string ToString()
        {
            return "Installation de versions Polaris";
        }


        public override Form OnUserInterfaceLaunch()
        {
            if(!Configuration.IsMasterRep)
            {
                throw new Exception("Cet utilitaire ne concerne que le service TLR. Vous semblez souhaiter l'utiliser sur un service secondaire ?!");
            }

            if (Licence == null)
            {
                throw new Exception("Cet utilitaire à besoin de la licence pour fonctionner !");
            }
            

            return new InterfaceUtiltaires.ReleaseChooser(Licence);
        }

        public override string OnUserInterfaceLaunched(Form InterfaceUtilisateur)
        {
            // The chosen version is both the last part of the download URL and the file name under
            // updates.
            _ReleaseToInstall = ((InterfaceUtiltaires.ReleaseChooser)InterfaceUtilisateur).ChoosenVersion;
            return base.OnUserInterfaceLaunched(InterfaceUtilisateur);
        }


        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
            Log("Téléchargement de la version en cours", LogType.Infos);
            HttpClient httpCli = new HttpClient();
            Traitment.Stats.AddStep(new ProgressStep("Téléchargement de la version en cours", "Téléchargement de la version en cours", true));
            // The progress handler is attached only for the download and removed afterwards.
            // Removing it through a new delegate works because delegates with the same target and
            // method compare equal.
            Traitment.Stats.ChangeGeneralProgression += new ProgressStats.ChangeGeneralProgressionEventHandler(Stats_ChangeGeneralProgression);
            httpCli.Download(Traitment, Configuration.ReleaseServerURL + _ReleaseToInstall, Configuration.ZonePath.TrimEnd('\\') + "\\updates",true,10);
            RepDaemon.Utilitaires.GestionMiseAJour.PrepareACLForUpdate(Configuration.ZonePath.TrimEnd('\\') + "\\updates\\" + _ReleaseToInstall);
            Traitment.Stats.ChangeGeneralProgression -= new ProgressStats.ChangeGeneralProgressionEventHandler(Stats_ChangeGeneralProgression);
            Log("Téléchargement OK", LogType.Infos);
            string serviceName=ServiceUtils.GetRepService();
            Log("Arrêt du service", LogType.Infos);
            ServiceUtils.StopService(serviceName);
            Log("Redémarrage du service", LogType.Infos);
            ServiceUtils.StartService(serviceName);
        }

        private void Stats_ChangeGeneralProgression(ProgressStats Stats, int Percent)
        {
            Log("Téléchargement accompli à " + Percent.ToString() + "%", LogType.Infos);
        }
    }
}
