/*
 * Schedules a database restore on a master service rather than running it. The user picks a backup
 * file and whether to retag the base. With the replication service stopped, Run copies that file
 * into the zone under a name built from the licence identifier and NUR, next to a .properties file
 * that names the restore type.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;

namespace TechUtils.Utilitaires
{
    public class RestoreBDD : IUtilitaires
    {
        private string _Filename = "";
        private bool _ReTagBase = false;

        public override string ToString()
        {
            return "Restauration de base de données";
        }

        public override Form OnUserInterfaceLaunch()
        {
            if (!Configuration.IsMasterRep)
            {
                throw new Exception("Cet utilitaire ne concerne que le service TLR. Vous semblez souhaiter l'utiliser sur un service secondaire ?!");
            }

            return new InterfaceUtiltaires.InterfaceRestauration();
        }

        public override string OnUserInterfaceLaunched(Form InterfaceUtilisateur)
        {
            InterfaceUtiltaires.InterfaceRestauration fenetre = (InterfaceUtiltaires.InterfaceRestauration)InterfaceUtilisateur;
            _Filename = fenetre.Filename;
            _ReTagBase = fenetre.ReTag;
            return base.OnUserInterfaceLaunched(InterfaceUtilisateur);
        }

        public override void Run(TemplateObjet.ProgressTraitment RestoreTraitment)
        {
            //assure que le service de réplication est éteint
            AssureRepIsNotOnline(RestoreTraitment);

            Log(string.Format("Programmation de restauration de la base de données «{0}» en cours...", Configuration.SQLServerURL.Path), LogType.Titre);

            // Needs LicenceEnvironment loaded by InitLicence; licence L1 with NUR 3 gives
            // bdd-restore-file-L1-3 in ZonePath.
            string timestream = System.IO.Path.Combine(Configuration.ZonePath, string.Format("bdd-restore-file-{0}-{1}",LicenceEnvironment.LicenceID,LicenceEnvironment.NUR));

            // File.Copy below does not overwrite, so an earlier copy is removed first.
            if (System.IO.File.Exists(timestream)) System.IO.File.Delete(timestream);
            // FileMode.Create replaces any earlier properties file.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.File.Open(timestream + ".properties", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None)))
            {
                if (_ReTagBase)  sw.WriteLine("restore-type = Standard"); else sw.WriteLine("restore-type = IsolationRestore");
            }

            Log(string.Format("Copie du fichier de restauration sur {0}", timestream), LogType.Titre);
            System.IO.File.Copy(_Filename, timestream);

            Log("Programmation terminée, lancez le service de réplication pour procéder à la restauration !", LogType.Titre);
        }

    }
}
