/*
 * Entry point: it needs exactly one argument naming an existing service configuration XML file,
 * loads it, runs the main window on it and returns 0 when the window closes. If no configuration
 * is obtained, it prints the usage and returns 2.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RepCommon;

namespace TechUtils
{
    public static class Program
    {
        /// <summary>TechUtils &lt;service.xml&gt; : la configuration du service sur lequel travailler.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            RepConfig configuration = args.Length == 1 && File.Exists(args[0]) ? RepConfig.LoadFromXML(File.ReadAllText(args[0])) : null;
            if (configuration == null)
            {
                Console.Error.WriteLine("Usage : TechUtils <service.xml> (configuration du service de réplication)");
                return 2;
            }
            Application.Run(new MainForm(configuration));
            return 0;
        }
    }
}
