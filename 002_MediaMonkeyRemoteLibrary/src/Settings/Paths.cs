/*
 * Builds paths under the user's application-data folder. DataFile creates the folder when it is
 * missing, while Logfolder only returns its path.
 */
using System;
using System.IO;

namespace MediaMonkey_Remote_Library.Settings
{
    /// <summary>
    /// The program's files, in the user's application-data folder.
    /// </summary>
    public static class Paths
    {
        private static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MediaMonkey Remote");

        public static string Logfolder => Path.Combine(DataFolder, "Logs");

        public static string DataFile(string name)
        {
            Directory.CreateDirectory(DataFolder);
            return Path.Combine(DataFolder, name);
        }
    }
}
