namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// Adresse d'un service : protocole, hôte, port, compte et chemin (le nom de la base pour un
    /// serveur SQL).
    /// </summary>
    public class VNWURL
    {
        public VNWURL() { }

        public VNWURL(string host, int port)
        {
            Host = host;
            Port = (ushort)port;
        }

        public string Protocol { get; set; }
        public string Host { get; set; }
        public ushort Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Path { get; set; }

        public override string ToString()
        {
            return string.Format("{0}://{1}@{2}:{3}/{4}", Protocol, User, Host, Port, Path);
        }
    }
}
