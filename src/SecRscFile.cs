using System;
using System.IO;

namespace Sage.XA
{
    /// <summary>
    /// Writes the security resources of all installed apps to secrsc.dat, one line per entry.
    /// The file is opened in the constructor.
    /// </summary>
    class SecRscFile
    {
        // Hardcoded constants
        public const string SECRSC_NAME = "secrsc.dat";

        private TextWriter tw;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Folder in which secrsc.dat is created</param>
        public SecRscFile(string path)
        {
            // Overwrites any existing secrsc.dat in path.
            tw = new StreamWriter(Path.Combine(path, SECRSC_NAME));
        }

        public void Dispose()
        {
            tw.Close();
        }

        /// <summary>
        /// Write a security resource
        /// </summary>
        /// <param name="rscId"></param>
        /// <param name="description"></param>
        public void WriteEntry(String rscId, String description)
        {
            tw.WriteLine("\"{0}\" \"{1}\"", rscId, description);
        }
    }
}
