using System;
using System.IO;

namespace Sage.XA
{
    /// <summary>
    /// Writes the registered objects (roto entries) of all installed apps to roto.dat, one line
    /// per entry. The file is opened in the constructor.
    /// </summary>
    class RotoFile
    {
        // Hardcoded constants
        public const string ROTO_NAME = "roto.dat";

        private TextWriter tw;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Folder in which roto.dat is created</param>
        public RotoFile(string path)
        {
            // Overwrites any existing roto.dat in path.
            tw = new StreamWriter(Path.Combine(path, ROTO_NAME));
        }

        public void Dispose()
        {
            tw.Close();
        }

        /// <summary>
        /// Write a COM object or a view
        /// </summary>
        /// <param name="rotoId"></param>
        /// <param name="type"></param>
        /// <param name="objName"></param>
        public void WriteEntry(String rotoId, String type, String objName)
        {
            tw.WriteLine("\"{0}\" \"{1}\" \"{2}\"", rotoId, type, objName);
        }

        /// <summary>
        /// Write a view that subclasses the view subClassViewId
        /// </summary>
        /// <param name="rotoId"></param>
        /// <param name="type"></param>
        /// <param name="objName"></param>
        /// <param name="subClassViewId"></param>
        public void WriteSubclassEntry(String rotoId, String type, String objName, String subClassViewId)
        {
            tw.WriteLine("\"{0}\" \"{1}\" \"{2}\" \"{3}\"", rotoId, type, objName, subClassViewId);
        }
    }
}
