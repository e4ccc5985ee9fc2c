using TemplateObjet;

namespace RepClient.RepMessaging
{
    /// <summary>Code de réponse d'un service de réplication.</summary>
    public enum AnswerCode
    {
        GlobalOK,
        GlobalError
    }

    /// <summary>Informations d'un service de réplication, dont son certificat (DER en base 64).</summary>
    public class RepServerInfos : SerializableXml<RepServerInfos>
    {
        public string Nom;
        public string PEMCertificate;
    }
}
