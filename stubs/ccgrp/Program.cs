// Stand-in for the host desktop's ccgrp.exe, the menu compiler: it reads a grp.txt as GrpFile
// writes it and writes the entries it compiled to the output file in a plain form of its own,
// one line per entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CcGrp
{
    static class Program
    {
        static readonly Regex SectionLine = new Regex(@"^\[\s*(HEADER|MENU|ITEM|PROGRAM)\s*\]$");
        // key = "value", where the value may hold \" and \\ escapes.
        static readonly Regex KeyLine = new Regex(@"^(\w+)\s*=\s*""((?:[^""\\]|\\.)*)""$");

        static int Main(string[] args)
        {
            if (args.Length != 2)
                return Fail("usage: ccgrp GRP.TXT GRP.DAT");
            if (!File.Exists(args[0]))
                return Fail(args[0] + ": no such file");

            string[] lines = File.ReadAllLines(args[0]);
            List<string> compiled = new List<string>();
            Dictionary<string, int> counts = new Dictionary<string, int> { { "MENU", 0 }, { "ITEM", 0 }, { "PROGRAM", 0 } };
            string section = null;
            string entry = null;
            int sectionLine = 0;
            int sectionIndex = 0;
            bool hasId = false;

            for (int i = 0; i <= lines.Length; ++i)
            {
                string line = i < lines.Length ? lines[i].Trim() : null;
                if (line != null && line.Length == 0)
                    continue;
                Match start = line == null ? null : SectionLine.Match(line);
                if (line == null || start.Success)
                {
                    // The section before ends here.
                    if (section != null)
                    {
                        if (section != "HEADER" && !hasId)
                            return Fail(string.Format("{0}({1}): [ {2} ] has no id", args[0], sectionLine, section));
                        compiled[sectionIndex] = entry;
                        if (section != "HEADER")
                            counts[section]++;
                    }
                    if (line == null)
                        break;
                    section = start.Groups[1].Value;
                    entry = section;
                    sectionLine = i + 1;
                    // The entry keeps its place in the file's order; XMENU lines may come inside it.
                    sectionIndex = compiled.Count;
                    compiled.Add(null);
                    hasId = false;
                    continue;
                }

                Match pair = KeyLine.Match(line);
                if (!pair.Success)
                    return Fail(string.Format("{0}({1}): cannot parse: {2}", args[0], i + 1, lines[i]));
                string key = pair.Groups[1].Value;
                string value = Regex.Replace(pair.Groups[2].Value, @"\\(.)", "$1");
                if (key == "XMENU")
                    compiled.Add("XMENU\t" + value);
                else if (section == null)
                    return Fail(string.Format("{0}({1}): outside a section: {2}", args[0], i + 1, lines[i]));
                else
                {
                    entry += "\t" + key + "=" + value;
                    hasId |= key == "id" && value.Length > 0;
                }
            }

            File.WriteAllLines(args[1], compiled);
            Console.WriteLine("compiled {0} menus, {1} items, {2} programs", counts["MENU"], counts["ITEM"], counts["PROGRAM"]);
            return 0;
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine("ccgrp: " + message);
            return 1;
        }
    }
}
