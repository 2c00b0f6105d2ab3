/*
 * Runs the built xaAppMgr.exe under mono, the way a user does, and checks its exit code, output
 * and error output. It also reads back the register through SQLite and the desktop files it
 * writes. xUnit makes a new instance for each test, so each test gets a fresh temporary root and
 * DATA folder, deleted in Dispose. Add-on folders are built from manifest strings: ORDERS, a trial
 * app with menus, views and a security resource, or Free, a minimal app without a licence.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Sage.XA
{
    /// <summary>
    /// The jobs, run through the built xaAppMgr.exe under mono as a user runs them, on add-on
    /// folders made here. Each test has its own DATA folder and register.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Declares a 30-day trial, one menu holding one program and one item, two views (one
        /// subclassing OE0500), one security resource, and the report and description files that
        /// Addon writes.
        /// </summary>
        const string ORDERS = @"<uniqid>Orders-Plus</uniqid><version>1.2.3.4</version>
            <name><ENG>Orders Plus</ENG></name><apptype><xaapp/></apptype>
            <license>orders-plus</license><trial>30</trial>
            <report>report.ini</report><description><ENG>desc.rtf</ENG></description>
            <grp>
              <MENU><menuid>m1</menuid><parentaccpacid>ap0000</parentaccpacid><desc><ENG>Orders menu</ENG></desc></MENU>
              <PROGRAM><file>orders.exe</file><progtype>exe</progtype><parentid>m1</parentid><rsc><rscid>opview</rscid></rsc><desc><ENG>Order entry</ENG></desc></PROGRAM>
              <ITEM><objectid>ap1234</objectid><parentid>m1</parentid><desc><ENG>Order item</ENG></desc></ITEM>
            </grp>
            <roto>
              <object><rotoid>op0001</rotoid><type>VIEW</type><objectname>op.dll</objectname></object>
              <object><rotoid>op0002</rotoid><type>VIEW</type><objectname>opsub.dll</objectname><issubclass>true</issubclass><subclassviewid>OE0500</subclassviewid></object>
            </roto>
            <secrsc><rsc><rscid>opview</rscid><desc><ENG>View orders</ENG></desc></rsc></secrsc>";

        /// <summary>
        /// A new GUID per instance keeps tests from sharing folders or a register.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "xaAppMgr.Tests", Guid.NewGuid().ToString("N"));
        readonly string data;

        public StartTests()
        {
            data = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
        }

        public void Dispose()
        {
            // The recursive delete also removes the add-on folders made under root.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A free add-on (no licence) with one menu and one EXE program under it.
        /// </summary>
        static string Free(string uniqId, string menuText)
        {
            // Has no license or trial element; the tests expect it to install with no expiry
            // printed.
            return "<uniqid>" + uniqId + "</uniqid><version>2.0.0.1</version><name><ENG>" + uniqId + "</ENG></name><apptype><xaapp/></apptype>"
                + "<grp><MENU><menuid>f1</menuid><desc><ENG>" + menuText + "</ENG></desc></MENU>"
                + "<PROGRAM><file>f.exe</file><progtype>EXE</progtype><parentid>f1</parentid><desc><ENG>Run</ENG></desc></PROGRAM></grp>";
        }

        /// <summary>
        /// Makes an add-on folder holding manifest.xml, the files that ORDERS names and a program.
        /// </summary>
        string Addon(string name, string manifest)
        {
            // Creates root/name/bin and returns root/name, so orders.exe lands in a subfolder.
            string folder = Directory.CreateDirectory(Path.Combine(root, name, "bin")).Parent.FullName;
            File.WriteAllText(Path.Combine(folder, "manifest.xml"), "<?xml version=\"1.0\"?><xaapp>" + manifest + "</xaapp>");
            File.WriteAllText(Path.Combine(folder, "desc.rtf"), @"{\rtf1\ansi Orders Plus takes your orders.\par}");
            File.WriteAllText(Path.Combine(folder, "report.ini"), "[OrdersPlus]\nreport=orders.rpt\n");
            File.WriteAllText(Path.Combine(folder, "bin", "orders.exe"), "program");
            return folder;
        }

        /// <summary>
        /// Runs xaAppMgr.exe with the arguments; returns its exit code, output and error output.
        /// </summary>
        static Tuple<int, string, string> Run(params string[] args)
        {
            // Quotes each argument, so temporary paths with spaces reach the program as one
            // argument each.
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xaAppMgr.exe") + "\" \"" + string.Join("\" \"", args) + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                string error = null;
                // Standard error is collected through events while standard output is read to the
                // end, so neither pipe can fill and stall the child; error stays null when nothing
                // arrives, hence the fallback to "".
                process.ErrorDataReceived += (s, e) => error += e.Data == null ? "" : e.Data + "\n";
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, output, error ?? "");
            }
        }

        /// <summary>
        /// Builds command, DATA, company, then the rest, the order Main expects.
        /// </summary>
        Tuple<int, string, string> Xa(string command, params string[] args)
        {
            string[] all = new string[args.Length + 3];
            all[0] = command;
            all[1] = data;
            all[2] = "ACME";
            args.CopyTo(all, 3);
            return Run(all);
        }

        /// <summary>
        /// Runs one statement on the register, opened with its key as XADB opens it.
        /// </summary>
        object Sql(string statement, string uniqId = null)
        {
            // Opens the xadb file in DATA with the same key, so the test reads the rows the
            // program wrote.
            using (SQLiteConnection cons = new SQLiteConnection("Data Source=" + Path.Combine(data, "xadb")))
            {
                cons.SetPassword(XadbKey.KEY);
                cons.Open();
                SQLiteCommand cmd = cons.CreateCommand();
                cmd.CommandText = statement;
                // @id is always bound, even as null; statements that do not use it ignore it.
                cmd.Parameters.AddWithValue("@id", uniqId);
                return cmd.ExecuteScalar();
            }
        }

        long Rows(string uniqId)
        {
            // Sums the rows keyed by the id across every table; 0 means nothing of the app is
            // left.
            return (long)Sql("SELECT (SELECT count(*) FROM GeneralAppInfo WHERE uniqID=@id) + (SELECT count(*) FROM AppLang WHERE uniqID=@id)"
                + " + (SELECT count(*) FROM CompanyAppInfo WHERE uniqID=@id) + (SELECT count(*) FROM GroupInfo WHERE uniqID=@id)"
                + " + (SELECT count(*) FROM GroupLang WHERE uniqID=@id) + (SELECT count(*) FROM MenuIDMap WHERE uniqID=@id)"
                + " + (SELECT count(*) FROM Roto WHERE uniqID=@id) + (SELECT count(*) FROM Resource WHERE uniqID=@id)"
                + " + (SELECT count(*) FROM FileInfo WHERE uniqID=@id) + (SELECT count(*) FROM ReportInfo WHERE uniqID=@id)"
                + " + (SELECT count(*) FROM entitlement WHERE ID=@id)", uniqId);
        }

        string Desktop(string file)
        {
            return File.ReadAllText(Path.Combine(data, file));
        }

        [Fact]
        public void InstallThenListShowsTheTrialAddonAndItsDesktopFiles()
        {
            // Today plus the manifest's 30 trial days.
            string expiry = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd");
            Tuple<int, string, string> install = Xa("install", Addon("orders", ORDERS));
            Assert.True(install.Item1 == 0, install.Item3);
            Assert.Contains("installed orders-plus Orders Plus 1.2.3.4 (trial)", install.Item2);
            Assert.Contains("expires " + expiry, install.Item2);

            Tuple<int, string, string> list = Xa("list");
            // The whole output is compared: no licence row, then one line for the trial app.
            Assert.Equal("licence record: no\norders-plus\tOrders Plus\t1.2.3.4\tinstalled " + DateTime.UtcNow.ToString("yyyy-MM-dd")
                + "\txaapp\ttrial expires " + expiry + "\n", list.Item2);
            Assert.Contains("Orders Plus takes your orders.", Xa("list", "orders-plus").Item2);

            string grp = Desktop("grp.dat");
            // The parentaccpacid AP0000 gives an XMENU line; ids then run from XA1100 in file
            // order (menu 1100, program 1101, item 1102).
            Assert.Contains("XMENU\tAP0000\n", grp);
            Assert.Contains("MENU\tid=XA1100\ticon=FOLDER1\ttitle=Orders menu\tcaption=Orders menu\tparent=AP0000\n", grp);
            // The EXE program gets a generated object id, XA5000, registered in roto.dat as a
            // XARUN.EXE view; the item keeps its own objectid.
            Assert.Contains("ITEM\tid=XA1101\ticon=XAAPP\ttitle=Order entry\tcaption=Order entry\tparent=XA1100\tobjectid=XA5000\trsc=OPVIEW\n", grp);
            Assert.Contains("ITEM\tid=XA1102\ticon=XAAPP\ttitle=Order item\tcaption=Order item\tparent=XA1100\tobjectid=AP1234\n", grp);
            // Plain views come first, then the generated program view, then the subclass view
            // carrying its base view id.
            Assert.Equal("\"OP0001\" \"VIEW\" \"OP.DLL\"\n\"XA5000\" \"VIEW\" \"XARUN.EXE\"\n\"OP0002\" \"VIEW\" \"OPSUB.DLL\" \"OE0500\"\n", Desktop("roto.dat"));
            Assert.Equal("\"OPVIEW\" \"View orders\"\n", Desktop("secrsc.dat"));
            Assert.Contains("[OrdersPlus]\nreport=orders.rpt\n", Desktop("xarpt.ini"));
        }

        [Fact]
        public void RemoveDeletesTheRowsFilesAndMenuEntries()
        {
            string addon = Addon("orders", ORDERS);
            Assert.Equal(0, Xa("install", addon).Item1);

            Tuple<int, string, string> remove = Xa("remove", "orders-plus");
            Assert.True(remove.Item1 == 0, remove.Item3);
            Assert.Equal(0L, Rows("orders-plus"));
            // Every file of the add-on folder is gone, the manifest included.
            Assert.Empty(Directory.GetFiles(addon, "*", SearchOption.AllDirectories));
            Assert.DoesNotContain("Orders menu", Desktop("grp.dat"));
            // With no app left, the three files are rewritten empty.
            Assert.Equal("", Desktop("roto.dat") + Desktop("secrsc.dat") + Desktop("xarpt.ini"));
            Assert.Equal("licence record: no\n", Xa("list").Item2);

            // A second remove of the same id is refused.
            Tuple<int, string, string> again = Xa("remove", "orders-plus");
            Assert.Equal(1, again.Item1);
            Assert.Contains("not installed", again.Item3);
        }

        [Fact]
        public void LicenceGateRefusesUnlicensedAddonsAndTestInstallsWithoutADeveloperLicence()
        {
            // Without the trial element ORDERS has neither an entitlement nor a trial, so it is
            // refused.
            Tuple<int, string, string> licensed = Xa("install", Addon("orders", ORDERS.Replace("<trial>30</trial>", "")));
            Assert.Equal(1, licensed.Item1);
            Assert.Contains("not licensed", licensed.Item3);

            Tuple<int, string, string> test = Xa("install", Addon("free", Free("free-app", "Free")), "test");
            Assert.Equal(1, test.Item1);
            Assert.Contains("no developer licence", test.Item3);

            // Both refusals come before any transaction, so no rows exist and grp.txt is never
            // written.
            Assert.Equal(0L, Rows("orders-plus") + Rows("free-app"));
            Assert.False(File.Exists(Path.Combine(data, "grp.txt")));
        }

        [Fact]
        public void SecondAddonGetsTheNextMenuAndObjectIds()
        {
            Assert.Equal(0, Xa("install", Addon("orders", ORDERS)).Item1);
            Tuple<int, string, string> free = Xa("install", Addon("free", Free("free-app", "Free menu")));
            Assert.True(free.Item1 == 0, free.Item3);
            Assert.DoesNotContain("expires", free.Item2);

            string grp = Desktop("grp.dat");
            // Numbering continues after the first app: 1103 and 1104, object XA5001; a menu with
            // no parentaccpacid hangs under XA0000.
            Assert.Contains("MENU\tid=XA1103\ticon=FOLDER1\ttitle=Free menu\tcaption=Free menu\tparent=XA0000\n", grp);
            Assert.Contains("ITEM\tid=XA1104\ticon=XAAPP\ttitle=Run\tcaption=Run\tparent=XA1103\tobjectid=XA5001\n", grp);
            Assert.Contains("\"XA5001\" \"VIEW\" \"XARUN.EXE\"\n", Desktop("roto.dat"));
            Assert.Contains("free-app\tfree-app\t2.0.0.1\t", Xa("list").Item2);
        }

        [Fact]
        public void AddonWithoutEnglishTextsInstallsAndLists()
        {
            // Replacing ENG> renames both opening and closing tags, so no English text exists; the
            // title, caption and listed name come out empty.
            Tuple<int, string, string> install = Xa("install", Addon("fra", Free("fra-app", "Menu").Replace("ENG>", "FRA>")));
            Assert.True(install.Item1 == 0, install.Item3);

            Assert.Contains("MENU\tid=XA1100\ticon=FOLDER1\ttitle=\tcaption=\tparent=XA0000\n", Desktop("grp.dat"));
            Assert.Contains("fra-app\t\t2.0.0.1\t", Xa("list").Item2);
        }

        [Fact]
        public void ReinstallLeavesOneSetOfRows()
        {
            string addon = Addon("orders", ORDERS);
            Assert.Equal(0, Xa("install", addon).Item1);
            long rows = Rows("orders-plus");
            Tuple<int, string, string> again = Xa("install", addon);
            Assert.True(again.Item1 == 0, again.Item3);

            Assert.Equal(rows, Rows("orders-plus"));
            // The reinstall leaves a single install-history row, which the trial check measures
            // from.
            Assert.Equal(1L, Sql("SELECT count(*) FROM InstallHistory"));
            // Splitting on the menu title leaves exactly one piece that starts with a tab, so the
            // menu appears once.
            Assert.Single(Desktop("grp.dat").Split(new[] { "title=Orders menu" }, StringSplitOptions.None), s => s.StartsWith("\t"));
        }

        [Fact]
        public void TrialOlderThanItsDaysIsRefused()
        {
            string addon = Addon("orders", ORDERS);
            Assert.Equal(0, Xa("install", addon).Item1);
            // Moves the install 31 days back, one past the trial's 30.
            Sql("UPDATE InstallHistory SET installDate = date('now', '-31 days')");

            Tuple<int, string, string> again = Xa("install", addon);
            Assert.Equal(1, again.Item1);
            Assert.Contains("no trial is left", again.Item3);
        }

        [Fact]
        public void InstallThatFailsMidwayIsRefusedAndRolledBack()
        {
            Assert.Equal(0, Xa("install", Addon("orders", ORDERS)).Item1);
            string before = Xa("list").Item2;

            // A quote in the menu text yields a grp.txt line the menu compiler cannot parse; the
            // install fails and the list is unchanged.
            Tuple<int, string, string> bad = Xa("install", Addon("bad", Free("bad-app", "Say \"hi\"")));
            Assert.Equal(1, bad.Item1);
            Assert.Contains("cannot parse: title = \"Say \"hi\"\"", bad.Item3);
            Assert.Equal(before, Xa("list").Item2);
            Assert.Equal(0L, Rows("bad-app"));

            // A description naming a missing file fails the install, and the error names that
            // file.
            Tuple<int, string, string> noDescription = Xa("install", Addon("nodesc", Free("nodesc-app", "Menu") + "<description><ENG>gone.rtf</ENG></description>"));
            Assert.Equal(1, noDescription.Item1);
            Assert.Contains("gone.rtf", noDescription.Item3);
            Assert.Equal(before, Xa("list").Item2);
            Assert.Equal(0L, Rows("nodesc-app"));
        }

        [Fact]
        public void BadArgumentsAndManifestsTheSchemaRejectsAreRefused()
        {
            Tuple<int, string, string> noUniqId = Xa("install", Addon("orders", ORDERS.Replace("<uniqid>Orders-Plus</uniqid>", "")));
            Assert.Equal(1, noUniqId.Item1);
            Assert.Contains("the manifest is not valid", noUniqId.Item3);
            // The register is never created for a manifest that fails validation.
            Assert.False(File.Exists(Path.Combine(data, "xadb")));

            // An unknown command gets the usage line on standard error.
            Tuple<int, string, string> unknown = Run("purge", data);
            Assert.Equal(1, unknown.Item1);
            Assert.StartsWith("usage:", unknown.Item3);
        }
    }
}
