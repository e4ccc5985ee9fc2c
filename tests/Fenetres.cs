using System;
using System.Diagnostics;
using System.Threading;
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
    }
}
