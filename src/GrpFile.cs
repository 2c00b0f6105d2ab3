using System;
using System.Diagnostics;
using System.IO;

namespace Sage.XA
{
    /// <summary>
    /// Writes menu definitions to grp.txt, then Generate runs ccgrp.exe to compile them into
    /// grp.dat. The file is opened in the constructor.
    /// </summary>
    class GrpFile
    {
        public const String GRP_MENU_ID = "XA0000";
        public const String GRP_MENU_PARENTID = "DESKTOP";

        // Hardcoded constants
        public const string GRP_TXTNAME = "grp.txt";
        public const string GRP_DATNAME = "grp.dat";
        private const String CCGRP_NAME = "ccgrp.exe";

        private String appId;
        private String appVersion;
        private String langId;
        private TextWriter tw;
        private bool xaAppWritten;
        private string path;

        /// <summary>
        /// Constructor for the application, which can be a XAapp or a None XA App (belongs to a module eg: APS, .etc)
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appVersion"></param>
        /// <param name="langId"></param>
        /// <param name="path"></param>
        public GrpFile(string appId, string appVersion, string langId, string path)
        {
            // Values are upper-cased for the header and the program paths. A null argument throws.
            this.appId = appId.ToUpper();
            this.appVersion = appVersion.ToUpper();
            this.langId = langId.ToUpper();
            this.path = path;
            Start();
        }

        /// <summary>
        /// Add the header to the output file and add the XAmenu call.
        /// </summary>
        private void Start()
        {
            // Overwrites any existing grp.txt in path.
            tw = new StreamWriter(Path.Combine(path, GRP_TXTNAME));
            tw.WriteLine("[HEADER]");
            tw.WriteLine("application = \"{0}\"", appId);
            tw.WriteLine("version = \"{0}\"", appVersion);
            tw.WriteLine("language = \"{0}\"", langId);
            // The XMENU line must follow the header before any MENU, ITEM or PROGRAM section.
            WriteXmenu("CS0000");
        }

        /// <summary>
        /// Used to stop the dumping of output, because we now are doing another thing instead
        /// of dumping to the same file e.g. appending Group (CS0000) and Item (XA1001) to the end
        /// </summary>
        private void Stop()
        {
            // Makes sure the apps group and the app-manager item are present even when nothing
            // else was written.
            WriteXaApp();
            tw.Close();
        }
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Add Group (CS0000) XAAPP and Item(XA1001 - app manager) once only - across groups
        /// </summary>
        private void WriteXaApp()
        {
            if (!xaAppWritten)
            {
                // The flag is set before writing because WriteMenu and WriteItem call back into
                // this method. Setting it afterwards would recurse without end.
                xaAppWritten = true;
                WriteMenu(GRP_MENU_ID, Properties.Resources.AppsMenuName, "", GRP_MENU_PARENTID);
                // The app-manager item sits under CS0000, the same menu given to XMENU.
                WriteItem("XA1001", Properties.Resources.AppManagerName, "APPMGR", "CS0000", "XA1001", null);
            }
        }

        /// <summary>
        /// Write the call to the CS parent menu.
        /// </summary>
        /// <param name="xmenuId"></param>
        public void WriteXmenu(string xmenuId)
        {
            tw.WriteLine();
            tw.WriteLine("XMENU = \"{0}\"", xmenuId);
        }

        /// <summary>
        /// Write a Menu
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="parent"></param>
        public void WriteMenu(String Id, String title, String icon, String parent)
        {
            WriteXaApp();
            // An empty icon falls back to FOLDER1. A null icon throws.
            if (icon.Length == 0) { icon = "FOLDER1"; }
            tw.WriteLine();
            tw.WriteLine("[ MENU ]");
            tw.WriteLine("id = \"{0}\"", Id);
            tw.WriteLine("icon = \"{0}\"", icon);
            tw.WriteLine("title = \"{0}\"", title);
            tw.WriteLine("caption = \"{0}\"", title);
            tw.WriteLine("parent = \"{0}\"", parent);
        }

        /// <summary>
        /// Write an Item
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="parent"></param>
        /// <param name="objectId"></param>
        /// <param name="secRscs"></param>
        public void WriteItem(String id, String title, String icon, String parent, String objectId, String[] secRscs)
        {
            WriteXaApp();
            // An empty icon falls back to XAAPP. A null icon throws.
            if (icon.Length == 0) { icon = "XAAPP"; }
            tw.WriteLine();
            tw.WriteLine("[ ITEM ]");
            tw.WriteLine("id = \"{0}\"", id);
            tw.WriteLine("icon = \"{0}\"", icon);
            tw.WriteLine("title = \"{0}\"", title);
            tw.WriteLine("caption = \"{0}\"", title);
            tw.WriteLine("parent = \"{0}\"", parent);
            tw.WriteLine("objectid = \"{0}\"", objectId);
            WriteSecurityResources(secRscs);
        }

        /// <summary>
        /// Write a Program
        /// </summary>
        /// <param name="id"></param>
        /// <param name="description"></param>
        /// <param name="parent"></param>
        /// <param name="progType"></param>
        /// <param name="file"></param>
        /// <param name="secRscs"></param>
        public void WriteProgram(String id, String description, String parent, String progType, 
            String file, String[] secRscs, bool paramObjectHandle = false)
        {
            // Build cmdline, different for each type
            String cmdline = null;
            // The escaped quotes and doubled backslashes go into grp.txt literally. Example: appId
            // "AB", version "61A", file "x.exe" gives \"$pluswin$\\AB61A\\x.exe\". AVB and EXE
            // build the same line.
            switch (progType)
            {
                case Grp.TYPE_AVB:
                    cmdline = String.Format("\\\"$pluswin$\\\\{0}{1}\\\\{2}\\\"",
                                appId, appVersion, file);
                    break;

                case Grp.TYPE_EXE:
                    cmdline = String.Format("\\\"$pluswin$\\\\{0}{1}\\\\{2}\\\"",
                                appId, appVersion, file);
                    break;

                case Grp.TYPE_RPT:
                    // Runs XARPT.exe from the XA1001 folder under the app's folder and passes file
                    // as its argument.
                    cmdline = String.Format("\\\"$pluswin$\\\\{0}{1}\\\\XA1001\\\\XARPT.exe\\\" {2}",
                                appId, appVersion, file);
                    break;

                default:
                    // An unknown type is only traced. Nothing is written, not even the apps group.
                    Trace.TraceError("GrpFile:WriteProgram:Invalid type:{0}:{1}", progType, file);
                    return;
            }
            // Appended after the closing quote of the path, so it becomes a separate argument.
            if (paramObjectHandle) cmdline += " $objecthandle$";
            WriteXaApp();
            tw.WriteLine();
            tw.WriteLine("[ PROGRAM ]");
            tw.WriteLine("id = \"{0}\"", id);
            tw.WriteLine("parent = \"{0}\"", parent);
            tw.WriteLine("description = \"{0}\"", description);
            tw.WriteLine("cmdline = \"{0}\"", cmdline);
            WriteSecurityResources(secRscs);
        }

        /// <summary>
        /// Write the security resources
        /// </summary>
        /// <param name="secRscs"></param>
        private void WriteSecurityResources(String[] secRscs)
        {
            // Null or empty writes no rsc lines.
            if (secRscs != null && secRscs.Length > 0)
            {
                for (int i = 0; i < secRscs.Length; ++i)
                {
                    tw.WriteLine("rsc = \"{0}\"", secRscs[i]);
                }
            }
        }

        /// <summary>
        /// Generate a grp.dat files
        /// </summary>
        /// <returns></returns>
        public void Generate()
        {
            // The writer is closed before ccgrp reads the file. Any write after this throws
            // ObjectDisposedException.
            Stop();
      
            // Run CCGRP
            ToolLauncher tool = new ToolLauncher(CCGRP_NAME,
                String.Format("\"{0}\" \"{1}\"",
                    Path.Combine(path, GRP_TXTNAME),
                    Path.Combine(path, GRP_DATNAME)));
            tool.Run();

            // A non-zero exit raises an exception carrying the tool's output as the message.
            if (tool.ExitCode != 0)
                throw new Exception(tool.Output);
        }
    }
}
