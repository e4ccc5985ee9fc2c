/*
 * Fetches the certificate of a supervising replication service and adds it to the locally trusted
 * certificates, for a secondary service only. Before the run, OnUserInterfaceLaunch refuses master
 * services and services with no master address, and OnUserInterfaceLaunched copies the window's
 * certificate option into ChangeCertif. Run then tries the master addresses in order until one
 * returns its server information. It decodes the certificate from that reply and hands it to
 * AuthorizeCertificat, which merges it into server-keys.xml under the licence path. When the
 * option is off, Run only logs completion.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.IO;

namespace TechUtils.Utilitaires
{
    public class ChangementSuperviseur : IUtilitaires
    {

        /// <summary>
        /// Set only from the window in OnUserInterfaceLaunched; while false, Run does nothing but
        /// log completion.
        /// </summary>
        private bool ChangeCertif = false;

        public override string ToString()
        {
            return "Changement du service superviseur...";
        }

        public override Form OnUserInterfaceLaunch()
        {
            // An empty MasterAddresses is refused like a master service, since Run would then have
            // no supervisor to contact.
            if (Configuration.IsMasterRep || Configuration.MasterAddresses == "")
            {
                throw new Exception("Cet utilitaire ne concerne que les services secondaires. Vous semblez souhaiter l'utiliser sur un service TLR !");
            }

            return new InterfaceUtiltaires.InterfaceChangementSuperviseur();
        }

        public override string OnUserInterfaceLaunched(Form InterfaceUtilisateur)
        {
            InterfaceUtiltaires.InterfaceChangementSuperviseur fenetre = (InterfaceUtiltaires.InterfaceChangementSuperviseur)InterfaceUtilisateur;
            ChangeCertif = fenetre.ChangeCertificat;
            return base.OnUserInterfaceLaunched(InterfaceUtilisateur);
        }

        
        /// <summary>
        /// Merges one certificate into server-keys.xml. Existing entries are read first, or an
        /// empty collection is started when the file is absent; the new certificate is added and
        /// the whole file is rewritten with FileMode.Create, which truncates it. Any failure is
        /// rethrown as a new exception that keeps only the inner message behind a French prefix.
        /// </summary>
        protected void AuthorizeCertificat(X509Certificate2 certificate)
        {
            try
            {
                string realpath = Configuration.LicencePath;

                string SavePath = realpath + System.IO.Path.DirectorySeparatorChar + "server-keys.xml";
                
                RepClient.RepServerCerts certs = null;
                if (System.IO.File.Exists(SavePath))
                {
                    using (Stream toread = System.IO.File.Open(SavePath, FileMode.Open))
                    {
                        certs = RepClient.RepServerCerts.LoadFromXML(toread);
                        toread.Flush();
                    }
                }
                else certs = new RepClient.RepServerCerts();

                certs.Add(certificate);
                using (Stream towrite = System.IO.File.Open(SavePath, FileMode.Create))
                {
                    certs.SaveAsXML(towrite);
                    towrite.Flush();
                }
            }
            catch(Exception Ex)
            {
                throw new Exception(string.Format("Erreur durant l'autorisation du service superviseur : {0}", Ex.Message));
            }

        }

        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
           if (ChangeCertif)
            {
                Log("Obtention du nouveau certificat...", LogType.Titre);

                try
                {
                    RepClient.RepStream connector = new RepClient.RepStream();

                    X509Certificate2 RecCert = null;
                    Exception ErreurConnexion = null;

                    try
                    {
                        RepClient.OpenConfig oc = new RepClient.OpenConfig();
                        // Certificate checking is turned off for this connection, since the
                        // server's certificate is what is being fetched.
                        oc.ignore_certificate = true;

                        // Addresses are tried in order, and the first one that yields a
                        // certificate ends the loop. Each failure only replaces ErreurConnexion,
                        // so the next address still gets its turn.
                        foreach (NetworkLayer.Utilitaires.VNWURL addr in Configuration.GetMasterAddressesList())
                        {
                            try
                            {
                                Log("Connexion au service superviseur...", LogType.Step);
                                connector.Open(Traitment, addr.Host, "", "", oc, addr.Port);

                                Log("Rappatriement des informations du service..", LogType.Step);
                                RepClient.RepMessage msg = connector.Send(Traitment, NetworkLayer.Comm.VNWPacket.BuildQuery("serverinfos"));
                                // A reply other than GlobalOK becomes an exception, which the
                                // catch below handles like a connection failure.
                                if (msg.AnswerCode != RepClient.RepMessaging.AnswerCode.GlobalOK) throw new RepGestionBase.RepException(msg);

                                RepClient.RepMessaging.RepServerInfos infos = RepClient.RepMessaging.RepServerInfos.LoadFromXML(msg.StringDatas[0]);

                                Log("Certificat trouvé, décompression...", LogType.Infos);

                                // PEMCertificate holds base64 text, and the certificate is built
                                // from its decoded bytes.
                                RecCert = new X509Certificate2(Convert.FromBase64String(infos.PEMCertificate));
                                break;

                            }
                            catch (Exception ExConnexion)
                            {
                                ErreurConnexion = ExConnexion;
                            }
                        }
                    }

                    finally
                    {
                        Log("Fermeture connexion service...", LogType.Step);
                        // The single connector is closed once, after the loop, whether or not an
                        // address succeeded.
                        connector.Close();
                    }

                    // Aucun service superviseur n'a répondu : la dernière erreur est rendue.
                    if (RecCert == null)
                        throw ErreurConnexion;

                    Log("Empreinte: " + RecCert.Thumbprint, LogType.Infos);

                    Log("Sauvegarde...", LogType.Step);
                    AuthorizeCertificat(RecCert);
                    Log("Obtention terminée !", LogType.Titre);
                }
                catch (Exception Ex)
                {
                    // The error is logged here and then rethrown, so the treatment still ends in
                    // error.
                    Log("Erreur : " + Ex.Message, LogType.Infos);
                    throw;
                }

            }
            Log("Changement(s) terminé(s) !", LogType.Titre);

        }
    }
}
