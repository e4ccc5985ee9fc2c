/*
 * Searches the local drives for a PostgreSQL pg_hba.conf file and stores its full path in
 * PgHbaFound. Run first looks under Program Files\PostgreSQL and Program Files (x86)\PostgreSQL on
 * each drive. Only if both miss on every drive does it walk each drive from its root. LookForFile
 * recurses depth first and returns the first match, or an empty string.
 */
using System;
using TemplateObjet;
using System.IO;

namespace TechUtils.Utilitaires
{
    public class LookForHbaFile : IUtilitaires
    {
        /// <summary>
        /// Run only assigns this field, on the first match.
        /// </summary>
        public string PgHbaFound = "";

        public override string ToString()
        {
            return "Recherche du fichier pg_hba.conf";
        }

        public override bool IsPublic()
        {
            return false;
        }

        /// <summary>
        /// Files are compared only in directories whose last name is data, so C:\Program
        /// Files\PostgreSQL\12\data yields C:\Program Files\PostgreSQL\12\data\pg_hba.conf.
        /// Directories named Microsoft are not descended into. A drive root such as C:\ has an
        /// empty file name, so it is searched below but never matched as data.
        /// </summary>
        private string LookForFile(string Pathname, string Filename)
        {
            CancelCheck();
            if( Path.GetFileName(Pathname)== "data")
            {
                string[] Filenames = System.IO.Directory.GetFiles(Pathname);
                foreach(string fname in Filenames)
                {
                    CancelCheck();
                    if(Path.GetFileName(fname) == Filename)
                    {
                        //on l'a trouvé, mais il ne reste plus que le chemin..
                        if(Pathname.EndsWith( System.IO.Path.DirectorySeparatorChar.ToString()))                        
                            return Pathname + Filename;
                        // A separator is inserted here; a path that already ends with one was
                        // returned just above.
                        return Pathname + System.IO.Path.DirectorySeparatorChar + Filename;
                    }
                }
            }
            if (Path.GetFileName(Pathname) != "Microsoft")
            {
                string[] Subdirs = System.IO.Directory.GetDirectories(Pathname);
                foreach(string Subdir in Subdirs)
                {
                    CancelCheck();
                    string res = "";
                    try
                    {
                        // A protected subdirectory is skipped and the search goes on with its
                        // siblings.
                        res = LookForFile(Subdir, Filename);
                    }
                    catch (UnauthorizedAccessException)//dossier protégé : on passe au suivant
                    {
                    }
                    // The first non-empty result is passed up through the whole recursion and ends
                    // the search.
                    if (res != "") return res;
                }
            }
            return "";

        }

        public override void Run(TemplateObjet.ProgressTraitment Traitment)
        {
            Log(ToString() + "...", LogType.Titre);

            string[] AllDrives = System.IO.Directory.GetLogicalDrives();

            foreach (string drv in AllDrives)
            {
                string FullPath;
                //on teste sur program Files
                try
                {
                    // A missing PostgreSQL directory raises DirectoryNotFoundException, which is
                    // an IOException, so the catch below moves on to the next location.
                    FullPath = LookForFile(drv + "Program Files" + System.IO.Path.DirectorySeparatorChar + "PostgreSQL", "pg_hba.conf");
                    if (FullPath != "")
                    {
                        PgHbaFound = FullPath;
                        // break leaves the drive loop, so the x86 location and later drives are
                        // not searched.
                        break;
                    }
                }
                catch (System.IO.IOException)//pas important on suit le cours
                {

                }

                //on teste sur program Files x86
                try
                {
                    FullPath = LookForFile(drv + "Program Files (x86)" + System.IO.Path.DirectorySeparatorChar + "PostgreSQL", "pg_hba.conf");
                    if (FullPath != "")
                    {
                        PgHbaFound = FullPath;
                        break;
                    }
                }
                catch (System.IO.IOException)
                {

                }
            }

            // The full scan from each drive root runs only when the targeted locations found
            // nothing.
            if (PgHbaFound == "")
            {
                //il nous reste le mode de la galère, on doit faire le tour de tous les répertoires
                foreach (string drv in AllDrives)
                {
                    try
                    {
                        string FullPath = LookForFile(drv, "pg_hba.conf");
                        if (FullPath != "")
                        {
                            PgHbaFound = FullPath;
                            break;
                        }
                    }
                    catch (System.IO.IOException)
                    {

                    }
                }
            }

            if (PgHbaFound != "")
            {
                Log(string.Format("1 fichier trouvé dans «{0}»", PgHbaFound), LogType.Titre);
                return;
            }
            Log("Aucune correspondance trouvée", LogType.Titre);
        }
    }
}
