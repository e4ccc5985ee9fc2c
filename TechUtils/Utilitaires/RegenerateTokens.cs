/*
 * Empties the rep_wanted_token and rep_token tables of a master service, in that order, over a
 * non-root connection. OnUserInterfaceLaunch refuses secondary services and shows no window. Run
 * first requires the replication service to be stopped, and only deletes rows; nothing is rebuilt
 * here.
 */
using System;
using System.Windows.Forms;

namespace TechUtils.Utilitaires
{
    public class RegenerateTokens : IUtilitaires
    {
        public override string ToString()
        {
            return "Regénération des jetons";
        }

        public override Form OnUserInterfaceLaunch()
        {
            if (!Configuration.IsMasterRep)
            {
                throw new Exception("Cet utilitaire ne concerne que le service TLR. Vous semblez souhaiter l'utiliser sur un service secondaire ?!");
            }
            return null;
        }

        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
            try
            {
                AssureRepIsNotOnline(Traitment);
                SqlConnexion(false);
                Log("Destruction des jetons actuels pour regénération...", LogType.Step);
                CreateQuery("DELETE FROM rep_wanted_token").ExecuteNonQuery();
                CreateQuery("DELETE FROM rep_token").ExecuteNonQuery();
            }
            finally
            {
                SqlDeconnexion();
            }
            // Reached only when both deletions succeeded.
            Log("Regénération terminée !", LogType.Titre);
        }
    }
}
