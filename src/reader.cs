using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace nrgFileRead
{
    /// <summary>
    /// File access for the data folder. Paths are returned in full, as built from the path given.
    /// </summary>
    public static class reader
    {
        /// <summary>
        /// Full paths of the files in a folder given with its trailing slash.
        /// </summary>
        public static List<string> listFiles(string folder)
        {
            return Directory.GetFiles(folder).OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Full paths of the sub-folders, without a trailing slash.
        /// </summary>
        public static List<string> listFolders(string path)
        {
            return Directory.GetDirectories(path).Select(x => x.TrimEnd('/')).OrderBy(x => x).ToList();
        }

        public static bool fileExists(string path)
        {
            return File.Exists(path);
        }

        public static void deleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// One string per line. skipHeader leaves out the ';' header line of a GPF file.
        /// </summary>
        public static List<string> loadAsciiToStringList(string path, bool skipHeader)
        {
            return File.ReadAllLines(path).Where(x => !(skipHeader && x.StartsWith(";"))).ToList();
        }
    }
}
