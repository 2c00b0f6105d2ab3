using System;

namespace Sage.XA
{
#region Class
    /// <summary>
    /// Describes one installed app or module. Fields are set only by the constructors and have no
    /// setters, so an instance never changes after construction.
    /// </summary>
    class AppInfo
    {
        /// <summary>
        /// Values held in Type. The constructors accept any int and do not check it against these.
        /// </summary>
        public const int APPTYPE_XAAPP = 1;
        public const int APPTYPE_MODULE = 2;
        // AppId
        private string id;
        public string Id
        {
            get
            {
                return id;
            }
        }
        // Application Name
        private string appName;
        public string AppName
        {
            get
            {
                return appName;
            }
        }
        // Version as a string
        private string version;
        public string Version
        {
            get
            {
                return version;
            }
        }
        // Date this app is installed
        private DateTime installDate;
        public DateTime InstallDate
        {
            get
            {
                return installDate;
            }
        }
        // App desc.
        private string description;
        public string Description
        {
            get
            {
                return description;
            }
        }
        private int type;
        public int Type
        {
            get
            {
                return type;
            }
        }

        // If this is a module, what is the module ID?
        private string moduleId;
        public string ModuleId
        {
            get
            {
                return moduleId;
            }
        }
        private string moduleVer;
        public string ModuleVer
        {
            get
            {
                return moduleVer;
            }
        }

        /// <summary>
        /// Given version in form of a, b, c, d, return string representation of the version
        /// </summary>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="build"></param>
        /// <param name="revision"></param>
        /// <returns></returns>
        private string formatVersion(int major, int minor, int build, int revision)
        {
            return major.ToString() + "." + minor.ToString() + "." + build.ToString() + "." + revision.ToString();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="appName"></param>
        /// <param name="version"></param>
        /// <param name="installDate"></param>
        /// <param name="description"></param>
        /// <param name="type"></param>
        /// <param name="moduleId"></param>
        /// <param name="moduleVer"></param>
        public AppInfo(string id, string appName, string version, DateTime installDate, string description, int type,
                                string moduleId, string moduleVer)
        {
            // The version string is stored as given, with no parsing or normalizing, so Version
            // may not follow the four-part form.
            this.id = id;
            this.appName = appName;
            this.version = version;
            this.installDate = installDate;
            this.description = description;
            this.type = type;
            this.moduleId = moduleId;
            this.moduleVer = moduleVer;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="appName"></param>
        /// <param name="major"></param>
        /// <param name="minor"></param>
        /// <param name="build"></param>
        /// <param name="revision"></param>
        /// <param name="installDate"></param>
        /// <param name="description"></param>
        /// <param name="type"></param>
        /// <param name="moduleId"></param>
        /// <param name="moduleVer"></param>
        public AppInfo(string id, string appName, int major, int minor, int build, int revision, DateTime installDate, 
                string description, int type, string moduleId, string moduleVer)
        {
            this.id = id;
            this.appName = appName;
            // This constructor always produces a dotted four-part version.
            version = formatVersion(major, minor, build, revision);
            this.installDate = installDate;
            this.description = description;
            this.type = type;
            this.moduleId = moduleId;
            this.moduleVer = moduleVer;
        }
    }
#endregion    
}
