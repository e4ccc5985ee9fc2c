using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Attente sur une fenêtre ouverte par un test : la boucle des messages tourne jusqu'à la condition.
    /// </summary>
    internal static class Fenetres
    {
        public static bool Attendre(Func<bool> condition, int delaiMs = 10000)
        {
            var chrono = Stopwatch.StartNew();
            while (chrono.ElapsedMilliseconds < delaiMs)
            {
                Application.DoEvents();
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Le contrôle nommé, cherché dans toute la fenêtre.</summary>
        public static T Controle<T>(Control racine, string nom) where T : Control
        {
            return (T)racine.Controls.Find(nom, true)[0];
        }
    
        /// <summary>
        /// Répond <paramref name="reponse"/> aux boîtes de message qui s'ouvrent pendant <paramref name="action"/>
        /// puis l'attente de <paramref name="condition"/>, et rend leur titre et leur texte.
        /// </summary>
        public static List<string[]> Messages(Action action, Func<List<string[]>, bool> condition, int delaiMs = 15000,
            DialogResult reponse = DialogResult.OK)
        {
            var vus = new List<string[]>();
            var minuterie = new System.Windows.Forms.Timer { Interval = 100 };
            minuterie.Tick += (s, e) =>
            {
                foreach (Form f in new List<Form>(Application.OpenForms.Cast<Form>()))
                {
                    FieldInfo texte = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (texte == null)
                        continue;
                    vus.Add(new[] { f.Text, (string)texte.GetValue(f) });
                    f.DialogResult = reponse;
                }
            };
            minuterie.Start();
            try
            {
                action();
                Attendre(() => condition(vus), delaiMs);
            }
            finally
            {
                minuterie.Stop();
                minuterie.Dispose();
            }
            return vus;
        }
    
        /// <summary>
        /// Lance <paramref name="action"/> qui ouvre une fenêtre modale de type <typeparamref name="T"/>, et
        /// y répond par <paramref name="reponse"/> dès qu'elle est ouverte.
        /// </summary>
        public static void Modale<T>(Action action, Action<T> reponse) where T : Form
        {
            var minuterie = new System.Windows.Forms.Timer { Interval = 100 };
            minuterie.Tick += (s, e) =>
            {
                T modale = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (modale == null)
                    return;
                minuterie.Stop();
                reponse(modale);
            };
            minuterie.Start();
            try
            {
                action();
            }
            finally
            {
                minuterie.Stop();
                minuterie.Dispose();
            }
        }
    }
}
