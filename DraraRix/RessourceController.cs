using System;

namespace DraraRix
{
    public class RessourceController
    {
        /// <summary>
        /// Finds an embedded resource by name with "DraraRix." put in front, ignoring case, so
        /// "App.ico" matches "DraraRix.App.ico". Returns null when nothing matches.
        /// </summary>
        public static System.IO.Stream GetRessource(string inName)
        {
            string[] ressources = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            bool resFound = false;
            string usedName=inName;
            for (int i = 0; i < ressources.Length; i++)
            {
                if (ressources[i].ToUpper() == ("DraraRix." + inName).ToUpper())
                {
                    resFound = true;
                    usedName = ressources[i];
                    break;
                }
            }
            if (!resFound)
            {
                return null;
            }
            System.IO.Stream objStmImage = System.Reflection.Assembly.GetExecutingAssembly().
              GetManifestResourceStream(usedName);
            return objStmImage;
        }
    }
}
