using System;
using System.IO;

namespace Sage.XA
{
    /// <summary>
    /// Writes the report settings of all installed apps to xarpt.ini, each app's sections as its
    /// report file gives them. The file is opened in the constructor.
    /// </summary>
    class RptIniFile
    {
        // Hardcoded constants
        public const string RPTINI_NAME = "xarpt.ini";

        private TextWriter tw;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Folder in which xarpt.ini is created</param>
        public RptIniFile(string path)
        {
            // Overwrites any existing xarpt.ini in path.
            tw = new StreamWriter(Path.Combine(path, RPTINI_NAME));
        }

        public void Dispose()
        {
            tw.Close();
        }

        /// <summary>
        /// Write the content of one report file
        /// </summary>
        /// <param name="content"></param>
        public void WriteSection(String content)
        {
            tw.WriteLine(content);
        }
    }
}
