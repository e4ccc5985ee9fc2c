using System.Collections.Generic;
using Parametre;
using Port;
using TemplateObjet.ParamsControl;

namespace ImpressionDirect
{
    /// <summary>
    /// Options d'impression directe du poste, lues dans les paramètres de l'utilisateur :
    /// ParamsIEltronBon (étiquettes sur l'imprimante Eltron) et ParamsIEltronPort (« IP:hôte:port »).
    /// </summary>
    public class ParamIDirect
    {
        private ParamIDirect(IParamsValues parametres)
        {
            EltronBon = parametres.GetBool("ParamsIEltronBon");
            PortEltron = TOptionPort.Parse(parametres.GetString("ParamsIEltronPort"));
        }

        /// <summary>Options actuelles de l'utilisateur.</summary>
        public static ParamIDirect OptionIDirect
        {
            get { return new ParamIDirect(CurrentUser.Params); }
        }

        /// <summary>Les étiquettes sortent sur l'imprimante Eltron plutôt qu'en planches.</summary>
        public bool EltronBon { get; private set; }

        public TOptionPort PortEltron { get; private set; }
    }

    /// <summary>Ordre d'impression Eltron : articles, nombre d'étiquettes de chacun, format.</summary>
    public class OptionBons
    {
        public enum Modes
        {
            /// <summary>Impression par article.</summary>
            IP
        }

        public List<string> Ligne { get; set; } = new List<string>();
        public Modes Mode { get; set; }
        public int Qte { get; set; }
        /// <summary>Format par défaut.</summary>
        public string No_Etiquette { get; set; }
        /// <summary>Format choisi ; prime sur No_Etiquette.</summary>
        public string PrintToEtqNo { get; set; }
    }
}
