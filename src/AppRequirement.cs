/*
 * Describes a required module and how its version must match, and round-trips it through a
 * "MODULE:n" string where n is the numeric match type. FromString parses the form that ToString
 * writes.
 */
using System;
using System.Linq;

namespace Sage.XA
{
    class AppRequirement
    {
        private const char DELIM = ':';
        public enum MatchType 
        {
            Exact = 0,
            ExactOrAbove = 1,
            ExactOrBelow = 2
        }
        private string module;
        public string Module
        {
            get
            {
                return module; 
            }
        }
        private AppRequirement.MatchType type;
        public AppRequirement.MatchType Type
        {
            get
            {
                return type;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public AppRequirement(string module, AppRequirement.MatchType type)
        {
            // Upper-casing here lets modulePartOfSM compare against the upper-case prefix list; a
            // null module throws.
            this.module = module.ToUpper();
            this.type = type;
        }

        public bool modulePartOfSM
        {
            get
            {
                // Only the first two characters count, so the module must have at least two.
                return smModules.Contains(this.module.Substring(0, 2));
            }
        }

        public override string ToString()
        {
            // Format "d" writes the enum's number, so module "AP" with ExactOrAbove gives "AP:1".
            return string.Format("{0}{1}{2}", module, DELIM, type.ToString("d")); 
        }

        public static AppRequirement FromString(string input)
        {
            AppRequirement appReq = null;
            if (input != null && input.Length > 0)
            {
                string[] split = input.Split(new char[] { DELIM });
                // Input without exactly one colon gives null; for example "ap:2" becomes module AP
                // with ExactOrBelow.
                if (split.Length == 2)
                    appReq = new AppRequirement(split[0], (AppRequirement.MatchType)Enum.Parse(typeof(AppRequirement.MatchType), split[1]));
            }
            return appReq;
        }
        private static string[] smModules = {"SM", "AS", "CS", "BK", "TX", "GP"};
    }
}
