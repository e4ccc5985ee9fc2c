using System;
using System.Windows.Forms;
using DesignProgress;
using RepGestionBase;
using TemplateObjet;

namespace LienSGBDM
{
    /// <summary>
    /// Lien du poste avec la base et le service de réplication.
    /// </summary>
    public static class SGBDM
    {
        /// <summary>Connexions du poste à la base (POLARIS_DB).</summary>
        public static ListeConnexions ListeConnexions
        {
            get { return new ListeConnexions(ContexteMetier.ChaineConnexion); }
        }

        /// <summary>Session du poste auprès du service de réplication ; null hors session.</summary>
        public static RepClient.RepStream Replicateur { get; set; }

        /// <summary>
        /// Exécute <paramref name="action"/> en fond avec un contexte neuf, puis
        /// <paramref name="completed"/> sur le fil de <paramref name="owner"/> ; en cas d'erreur,
        /// <paramref name="error"/> dit si elle est traitée (sinon elle est affichée).
        /// </summary>
        public static void Action(Form owner, Action<ContexteFrontEnd> action, Action<Traitment> completed,
            Func<Traitment, Exception, bool> error = null, bool attendre = false)
        {
            new Traitment().OnDo((src, stats) =>
            {
                using (var c = new ContexteFrontEnd(src))
                    action(c);
            }).OnEnd((Traitment src, Exception ex, ref bool traitee) =>
            {
                if (ex == null)
                    completed?.Invoke(src);
                else
                    traitee = error != null && error(src, ex);
            }).BeginExecute(owner);
        }
    }

    /// <summary>
    /// Contexte métier du poste, attaché à un traitement de fond.
    /// </summary>
    public class ContexteFrontEnd : ContexteMetier
    {
        public ContexteFrontEnd(ProgressTraitment traitement) : base()
        {
            ProgressTraitment = traitement;
        }
    }
}
