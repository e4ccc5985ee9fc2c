using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using EditionsSpec.Etiquettes;
using ImpressionDirect;
using RepGestionBase;

namespace Port
{
    /// <summary>
    /// Port d'une imprimante d'étiquettes Eltron. Type 1 : imprimante IP (hôte et port TCP) ; 0 : non
    /// paramétré. Les étiquettes partent en langage Eltron (EPL2).
    /// </summary>
    public class TOptionPort
    {
        public const int PortIP = 1;

        /// <summary>Type du port ; 0 : aucun port paramétré.</summary>
        public int TypeDePort { get; set; }
        public string Hote { get; set; }
        public int PortTcp { get; set; }

        /// <summary>Contrôle de l'interface qui suit l'impression.</summary>
        public Control uiControl { get; set; }

        /// <summary>Titre du travail en cours.</summary>
        public string Titre { get; set; }

        /// <summary>Port décrit par « IP:hôte:port » ; autre chose donne un port non paramétré.</summary>
        public static TOptionPort Parse(string parametre)
        {
            string[] parties = (parametre ?? "").Split(':');
            int port;
            if (parties.Length == 3 && parties[0] == "IP" && parties[1] != "" && int.TryParse(parties[2], out port))
                return new TOptionPort { TypeDePort = PortIP, Hote = parties[1], PortTcp = port };
            return new TOptionPort();
        }

        public string ParamToString()
        {
            return TypeDePort == PortIP ? "IP:" + Hote + ":" + PortTcp : "";
        }

        /// <summary>
        /// Clé de la file d'impression du serveur. Une imprimante IP est partagée par tous les postes :
        /// sa clé ne dépend pas du poste <paramref name="macHash"/>.
        /// </summary>
        public string GetQueueKey(string macHash)
        {
            return ParamToString();
        }

        /// <summary>
        /// Imprime <see cref="OptionBons.Qte"/> étiquettes de chaque article de <see cref="OptionBons.Ligne"/>,
        /// avec les données de l'article, au format choisi (PrintToEtqNo, sinon No_Etiquette).
        /// </summary>
        public void PrintEtiquetteBon(ContexteMetier ctx, OptionBons options)
        {
            if (TypeDePort != PortIP)
                throw new InvalidOperationException("Port d'imprimante Eltron non paramétré");
            string noFormat = !string.IsNullOrEmpty(options.PrintToEtqNo) ? options.PrintToEtqNo : options.No_Etiquette;
            if (string.IsNullOrEmpty(noFormat))
                throw new InvalidOperationException("Aucun format d'étiquette choisi");
            Etiquette format = Etiquette.Charger(ctx, noFormat);

            var epl = new StringBuilder();
            foreach (string noArticle in options.Ligne)
            {
                ctx.ProgressTraitment?.CancelCheck();
                epl.Append(Epl(format, EtiquetteArticle.Charger(ctx, noArticle), options.Qte));
            }
            byte[] octets = Encoding.GetEncoding("iso-8859-1").GetBytes(epl.ToString());
            using (var client = new TcpClient(Hote, PortTcp))
            using (NetworkStream flux = client.GetStream())
                flux.Write(octets, 0, octets.Length);
        }

        /// <summary>Une étiquette en EPL2 (203 points par pouce, 8 points par mm), imprimée <paramref name="copies"/> fois.</summary>
        private static string Epl(Etiquette format, EtiquetteArticle article, int copies)
        {
            int largeur = (int)(format.Largeur * 8), hauteur = (int)(format.Hauteur * 8);
            string[] lignes = article.Lignes();
            return string.Format(CultureInfo.InvariantCulture,
                "\nN\nq{0}\nQ{1},24\nA16,16,0,3,1,1,N,\"{2}\"\nB16,56,0,1,2,4,64,B,\"{3}\"\nA16,{4},0,3,1,1,N,\"{5}\"\nP{6}\n",
                largeur, hauteur, Texte(lignes[0]), Texte(lignes[1]), Math.Max(150, hauteur - 40), Texte(lignes[2]), copies);
        }

        private static string Texte(string valeur)
        {
            return (valeur ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
