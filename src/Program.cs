/*
 * Parses the command line into one of three jobs (install, remove or list), each run against the
 * register that XADB opens for a data folder and company. An install checks the manifest first,
 * then the licence gate: a developer licence for test apps, otherwise an entitlement or, failing
 * that, a trial. It then replaces any installed version, adds the app and rewrites the desktop
 * files, all in one transaction. A remove deletes files and rows the same way. Any exception
 * inside the transaction rolls it back and becomes a refusal; every job disposes XADB in a finally
 * and returns 0 on success or 1 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Sage.XA
{
    /// <summary>
    /// The start: installs, removes and lists the add-ons of one company from the command line.
    /// DATA is the folder that holds the register and the desktop files.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Printed to standard error whenever the arguments match none of the three jobs.
        /// </summary>
        const string USAGE = "usage: xaAppMgr install DATA COMPANY ADDON [test] | remove DATA COMPANY UNIQID | list DATA COMPANY [UNIQID]";

        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments the command is "", which matches no job and falls through to the
            // usage line.
            string command = args.Length > 0 ? args[0] : "";
            // Install takes exactly four arguments, or five where the fifth is literally "test";
            // any other fifth word gets the usage line, and the test flag is true only in the
            // five-argument case.
            if (command == "install" && (args.Length == 4 || (args.Length == 5 && args[4] == "test")))
                return Install(args[1], args[2], args[3], args.Length == 5);
            if (command == "remove" && args.Length == 4)
                return Remove(args[1], args[2], args[3]);
            // Three arguments list every installed app; a fourth names one app by its unique id
            // and is passed as null otherwise.
            if (command == "list" && (args.Length == 3 || args.Length == 4))
                return List(args[1], args[2], args.Length == 4 ? args[3] : null);
            Console.Error.WriteLine(USAGE);
            return 1;
        }

        static int Install(string data, string company, string addon, bool isTestApp)
        {
            // An invalid manifest is refused before XADB is constructed, and the tests expect no
            // xadb file in DATA afterwards.
            Manifest manifest = new Manifest(addon);
            if (!manifest.IsValid())
            {
                Console.Error.WriteLine("{0}: the manifest is not valid", addon);
                return 1;
            }
            XADB xadb = new XADB(data, company);
            try
            {
                // Becomes true only when the entitlement check fails and a trial is still
                // available.
                bool isTrial = false;
                if (isTestApp)
                {
                    // A test app skips the entitlement and trial checks; only the developer
                    // licence decides.
                    if (!xadb.CheckDevLicense())
                        return Refuse("no developer licence: a test app cannot be installed");
                }
                else if (!xadb.CheckEntitlement(manifest))
                {
                    // CheckTrial is consulted only when the manifest declares a trial; the tests
                    // expect a refusal once the first install is more than the trial's days old.
                    if (!manifest.HasTrial || !xadb.CheckTrial(manifest))
                        return Refuse(manifest.UniqID + ": not licensed, and no trial is left");
                    isTrial = true;
                }

                // Collected recursively, with full paths, before the transaction opens.
                List<string> fileList = new List<string>(Directory.GetFiles(Path.GetFullPath(addon), "*", SearchOption.AllDirectories));
                // The transaction covers the register rows and the desktop file writing, so a
                // failure while writing the desktop files rolls back the rows added before it.
                xadb.BeginTransaction();
                try
                {
                    // AddApp adds rows to what is there, so an installed version goes first.
                    if (xadb.GetInstalledApp(manifest.UniqID) != null)
                        xadb.RemoveApp(manifest.UniqID);
                    xadb.AddApp(manifest, fileList, addon, isTrial, isTestApp);
                    // Runs after AddApp, so the rewritten files already include the new app's
                    // entries.
                    WriteDesktopFiles(xadb, data);
                    xadb.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // The rollback comes before the refusal, so the register keeps whatever it
                    // held before this install.
                    xadb.RollbackTransaction();
                    return Refuse(ex.Message);
                }

                // Read back after the commit to print the values as stored; the tests expect
                // manifest id Orders-Plus to print as orders-plus.
                AppInfo app = xadb.GetInstalledApp(manifest.UniqID);
                Console.WriteLine("installed {0} {1} {2}{3}", app.Id, app.AppName, app.Version, isTrial ? " (trial)" : isTestApp ? " (test)" : "");
                DateTime expiry;
                bool trial;
                // An expiry is printed only for trial or test installs; for a 30-day trial
                // installed today it is today plus 30 days.
                if ((isTrial || isTestApp) && xadb.GetExpiry(app.Id, out expiry, out trial))
                    Console.WriteLine("expires {0:yyyy-MM-dd}", expiry);
                return 0;
            }
            finally
            {
                // Also runs when a licence check returns a refusal early.
                xadb.Dispose();
            }
        }

        static int Remove(string data, string company, string uniqID)
        {
            XADB xadb = new XADB(data, company);
            try
            {
                // Checked before a transaction opens, so an unknown id is refused without touching
                // the register.
                if (xadb.GetInstalledApp(uniqID) == null)
                    return Refuse(uniqID + ": not installed");
                xadb.BeginTransaction();
                try
                {
                    // The tests expect every file in the add-on folder to be gone afterwards,
                    // along with every row for the id.
                    xadb.DeleteFiles(uniqID);
                    xadb.RemoveApp(uniqID);
                    WriteDesktopFiles(xadb, data);
                    xadb.CommitTransaction();
                }
                catch (Exception ex)
                {
                    xadb.RollbackTransaction();
                    return Refuse(ex.Message);
                }
                Console.WriteLine("removed {0}", uniqID);
                return 0;
            }
            finally
            {
                xadb.Dispose();
            }
        }

        static int List(string data, string company, string uniqID)
        {
            XADB xadb = new XADB(data, company);
            try
            {
                // Printed first on every list, even when no app is installed.
                Console.WriteLine("licence record: {0}", xadb.HasLicenseRecord() ? "yes" : "no");
                if (uniqID == null)
                {
                    foreach (AppInfo app in xadb.GetInstalledApps())
                        Console.WriteLine(Describe(xadb, app));
                    return 0;
                }
                // Only the single-app view also prints the description; the tests expect it to
                // hold the text of the manifest's description file.
                AppInfo one = xadb.GetInstalledApp(uniqID);
                if (one == null)
                    return Refuse(uniqID + ": not installed");
                Console.WriteLine(Describe(xadb, one));
                Console.WriteLine(one.Description);
                return 0;
            }
            finally
            {
                xadb.Dispose();
            }
        }

        /// <summary>
        /// One line: id, name, version, install date, type, and the expiry where there is one.
        /// </summary>
        static string Describe(XADB xadb, AppInfo app)
        {
            string line = string.Format("{0}\t{1}\t{2}\tinstalled {3:yyyy-MM-dd}\t", app.Id, app.AppName, app.Version, app.InstallDate);
            // Modules also show their module id and version; every other type prints xaapp.
            line += app.Type == AppInfo.APPTYPE_MODULE ? "module " + app.ModuleId + " " + app.ModuleVer : "xaapp";
            DateTime expiry;
            bool isTrial;
            // The expiry is appended only when GetExpiry returns true, labelled trial or licence.
            if (xadb.GetExpiry(app.Id, out expiry, out isTrial))
                line += string.Format("\t{0} expires {1:yyyy-MM-dd}", isTrial ? "trial" : "licence", expiry);
            return line;
        }

        /// <summary>
        /// Writes the desktop files of every installed add-on into data: the menus (grp.txt,
        /// compiled to grp.dat), the registered objects, the security resources and the reports.
        /// </summary>
        static void WriteDesktopFiles(XADB xadb, string data)
        {
            // Every call rebuilds all four files from all installed apps, so after the last app is
            // removed the tests expect the roto, security and report files to be empty.
            GrpFile grpFile = new GrpFile("XA", "61A", "ENG", data);
            try
            {
                xadb.GrpWriteXmenu(grpFile);
                xadb.GrpWriteAllEntries(grpFile, true);
                // When compiling grp.txt to grp.dat fails, the exception reaches the caller's
                // catch; the tests see this for a menu text holding a quote.
                grpFile.Generate();
            }
            finally
            {
                grpFile.Dispose();
            }

            // The roto order is UIs, then views, then each module's subclass views; the tests
            // expect a subclass entry after the plain ones.
            RotoFile rotoFile = new RotoFile(data);
            xadb.RotoWriteUIs(rotoFile);
            xadb.RotoWriteViews(rotoFile);
            foreach (string module in xadb.GetSubclassList())
                xadb.RotoWriteSubclassViews(rotoFile, module);
            rotoFile.Dispose();

            SecRscFile secRscFile = new SecRscFile(data);
            xadb.SecRscWriteEntries(secRscFile);
            secRscFile.Dispose();

            RptIniFile rptIniFile = new RptIniFile(data);
            xadb.RptIniFileWriteEntries(rptIniFile);
            rptIniFile.Dispose();
        }

        /// <summary>
        /// Returns 1, so callers can return its result directly as the exit code.
        /// </summary>
        static int Refuse(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
