/*
 * Reads an application manifest, either loaded from manifest.xml in a folder or passed in already
 * parsed, and exposes its values as properties. Most properties query the document on first access
 * and cache the answer in a backing field, so later edits to the document are not seen. Missing
 * optional elements become empty strings, zero or false. The version fields are parsed together
 * once by ReadVersion. Validate and IsValid check the document against xa.xsd. The get...Section
 * methods turn the grp, roto and security-resource sections into lists of Grp, Roto and SecRsc
 * objects, skipping entries those report as empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Schema;

namespace Sage.XA
{
    class Manifest
    {
        public const string MANIFEST_FILENAME = "manifest.xml";
        const string TAG_ROOT = "xaapp";
        const string TAG_UNIQID = "uniqid";
        const string TAG_VERSION = "version";
        const string TAG_NAME = "name";
        const string TAG_ADDON = "addon";
        const string TAG_LICENSE = "license";
        const string TAG_TRIAL = "trial";
        const string TAG_MODULE = "module";
        const string TAG_APPTYPE = "apptype";
        const string TAG_ACTIVATION = "activation";
        const string TAG_MODULEID = "moduleid";
        const string TAG_MODULEVER = "modulever";
        const string TAG_REPORT = "report";
        const string TAG_DESCRIPTION = "description";
        const string TAG_EULA = "eula";
        const string TAG_XAVERSION = "xaversion";
        const string TAG_SCCHECK = "sccheck";
        const string TAG_ERRORDESCRIPTION = "licenseerror";

        /// <summary>
        /// Attribute on each addon module element that states how its version must match;
        /// ConvertMatchType maps the three values below.
        /// </summary>
        const string ATTR_MATCH = "match";
        const string ATTR_MATCHTYPE_EXACT = "exact";
        const string ATTR_MATCHTYPE_EXACTORABOVE = "exactorabove";
        const string ATTR_MATCHTYPE_EXACTORBELOW = "exactorbelow";

        /// <summary>
        /// AppType value for which ModuleID is empty and the module elements are not read.
        /// </summary>
        public const string APPTYPE_XAAPP = "xaapp";

        string uniqID;
        /// <summary>
        /// Text of the first uniqid element anywhere in the document, lower-cased. That element
        /// must exist and start with a text node, or the first read throws.
        /// </summary>
        public string UniqID
        {
            get
            {
                if (uniqID == null)
                {
                    XmlNodeList nodeList = xmlDoc.GetElementsByTagName(Manifest.TAG_UNIQID);
                    uniqID = nodeList.Item(0).FirstChild.Value.ToLower();
                }
                return uniqID;
            }
        }

        string version;

        public string Version
        {
            get
            {
                ReadVersion();
                return version;
            }
        }

        long majorVer;

        public long MajorVer
        {
            get
            {
                ReadVersion();
                return majorVer;
            }
        }

        long minorVer;

        public long MinorVer
        {
            get
            {
                ReadVersion();
                return minorVer;
            }
        }

        long build;

        public long Build
        {
            get
            {
                ReadVersion();
                return build;
            }
        }

        long revision;

        public long Revision
        {
            get
            {
                ReadVersion();
                return revision;
            }
        }
        LangDescs appNames;
        /// <summary>
        /// Each child element of xaapp/name adds one name keyed by its element name. With no name
        /// element, the empty list is still cached and returned.
        /// </summary>
        public LangDescs AppNames
        {
            get
            {
                if (appNames == null)
                {
                    appNames = new LangDescs();
                    // Only a name element directly under the root is read.
                    XmlNode nameNode = xmlDoc.SelectSingleNode(String.Format("{0}/{1}",Manifest.TAG_ROOT, Manifest.TAG_NAME));
                    if (nameNode != null)
                    {
                        foreach (XmlNode node in nameNode.ChildNodes)
                        {
                            appNames.Add(node.Name, node.InnerText);
                        }
                    }
                }
                return appNames;
            }

        }

        string license;

        /// <summary>
        /// Text of xaapp/license, or "" when absent; LicenseCheck is true only when this text is
        /// non-empty.
        /// </summary>
        public string License
        {
            get
            {
                if (license == null)
                {
                    XmlNode node = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_LICENSE));
                    if (node != null)
                    {
                        license = node.InnerText;
                    }
                    else
                    {
                        license = "";
                    }
                }
                return license;
            }
        }
        public bool LicenseCheck
        {
            get
            {
                return License.Length > 0;
            }

        }
        /// <summary>
        /// -1 marks the value as not yet read; a missing trial element caches 0.
        /// </summary>
        int trial = -1;

        /// <summary>
        /// The text is parsed with Convert.ToInt32, so non-numeric text throws. HasTrial is true
        /// only above zero: 30 gives true, 0 gives false.
        /// </summary>
        public int Trial
        {
            get
            {
                if (trial == -1)
                {
                    XmlNode node = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_TRIAL));
                    if (node != null)
                    {
                        trial = Convert.ToInt32(node.InnerText);
                    }
                    else
                    {
                        trial = 0;
                    }
                }
                return trial;
            }
        }
        public bool HasTrial
        {
            get
            {
                return Trial > 0;
            }
        }

        string eula;

        public string Eula
        {
            get
            {
                if (eula == null)
                {
                    XmlNode node = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_EULA));
                    if (node != null)
                    {
                        eula = node.InnerText;
                    }
                    else
                    {
                        eula = "";
                    }

                }
                return eula;
            }
        }

        string requireXa;

        /// <summary>
        /// Text of xaapp/xaversion, or "" when the element is absent.
        /// </summary>
        public string RequireXa
        {
            get
            {
                if (requireXa == null)
                {
                    XmlNode node = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_XAVERSION));
                    if (node != null)
                    {
                        requireXa = node.InnerText;
                    }
                    else
                    {
                        requireXa = "";
                    }

                }
                return requireXa;
            }
        }
        /// <summary>
        /// Defaults to false, so a missing sccheck element means no check.
        /// </summary>
        bool scCheck=false;

        public bool ScCheck
        {
            get
            {
                if (!scCheckRead)
                {
                    XmlNode node = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_SCCHECK));
                    if (node != null)
                    {
                        // Accepts true or false in any letter case; for any other text TryParse
                        // sets scCheck to false.
                        Boolean.TryParse(node.InnerText, out scCheck);
                    }
                    scCheckRead = true;
                }
                return scCheck;
            }
        }

        /// <summary>
        /// Needed because false is both the unread default and a valid parsed value, so scCheck
        /// alone cannot show whether the element was read.
        /// </summary>
        bool scCheckRead = false;

        string appType;

        /// <summary>
        /// The name of the first child of the first apptype element, not its text:
        /// &lt;apptype&gt;&lt;xaapp/&gt;&lt;/apptype&gt; gives "xaapp". The element must exist and
        /// have a child.
        /// </summary>
        public string AppType
        {
            get
            {
                if (appType == null)
                {
                    XmlNodeList n = xmlDoc.GetElementsByTagName(Manifest.TAG_APPTYPE);
                    appType = n.Item(0).FirstChild.Name;
                }
                return appType;
            }
        }

        string activation;

        public string Activation
        {
            get
            {
                if (activation == null)
                {
                    XmlNode node = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_ACTIVATION));
                    if (node != null)
                    {
                        // Uses the value of the first child node, normally the element's text; an
                        // element with no children gives "".
                        activation = node.FirstChild == null ? "" : node.FirstChild.Value;
                    }
                    else
                    {
                        activation = "";
                    }
                }
                return activation;
            }
        }

        /// <summary>
        /// Matching is case-sensitive, and unknown text falls back to Exact, so "ExactOrAbove" also
        /// yields Exact.
        /// </summary>
        AppRequirement.MatchType ConvertMatchType(string type)
        {
            switch (type)
            {
                case Manifest.ATTR_MATCHTYPE_EXACT:
                    return AppRequirement.MatchType.Exact;
                case Manifest.ATTR_MATCHTYPE_EXACTORABOVE:
                    return AppRequirement.MatchType.ExactOrAbove;
                case Manifest.ATTR_MATCHTYPE_EXACTORBELOW:
                    return AppRequirement.MatchType.ExactOrBelow;
            }
            return AppRequirement.MatchType.Exact;

        }
        List<AppRequirement> addOn;

        /// <summary>
        /// One requirement per xaapp/addon/module element: the module text upper-cased, plus its
        /// match type. Each module element must carry a match attribute, or building the list
        /// throws.
        /// </summary>
        public List<AppRequirement> AddOn
        {
            get
            {
                if (addOn == null)
                {
                    addOn = new List<AppRequirement>();
                    XmlNodeList nodeList = xmlDoc.SelectNodes(String.Format("{0}/{1}/{2}", Manifest.TAG_ROOT, Manifest.TAG_ADDON, Manifest.TAG_MODULE));
                    foreach(XmlNode node in nodeList)
                    {
                        addOn.Add(new AppRequirement(node.InnerText.ToUpper(), ConvertMatchType(node.Attributes[Manifest.ATTR_MATCH].InnerText)));
                    }
                }
                return addOn;
            }
        }

        string moduleID;

        /// <summary>
        /// Reads moduleid and modulever together, each from its first element anywhere in the
        /// document, but only when AppType is not xaapp. The comparison is case-sensitive, so an
        /// apptype named XAAPP still reads them, and both elements must then exist. For xaapp the
        /// ID is "".
        /// </summary>
        public string ModuleID
        {
            get
            {
                if (moduleID == null)
                {
                    if (AppType != Manifest.APPTYPE_XAAPP)
                    {
                        XmlNodeList n = xmlDoc.GetElementsByTagName(Manifest.TAG_MODULEID);
                        moduleID = n.Item(0).FirstChild == null ? "" : n.Item(0).FirstChild.Value;
                        n = xmlDoc.GetElementsByTagName(Manifest.TAG_MODULEVER);
                        moduleVer = n.Item(0).FirstChild == null ? "" : n.Item(0).FirstChild.Value;
                    }
                    else
                    {
                        moduleID = "";
                    }
                }
                return moduleID;
            }
        }

        string moduleVer;

        /// <summary>
        /// Set only as a side effect of the ModuleID getter, so it is null until ModuleID has been
        /// read, and it stays null for xaapp manifests.
        /// </summary>
        public string ModuleVer
        {
            get
            {
                return moduleVer;
            }
        }

        string reportFile;

        /// <summary>
        /// Value from the first report element anywhere in the document; unlike ModuleID, a missing
        /// element gives "" instead of throwing.
        /// </summary>
        public string ReportFile
        {
            get
            {
                if (reportFile == null)
                {
                    XmlNodeList n = xmlDoc.GetElementsByTagName(Manifest.TAG_REPORT);
                    if(n.Count>0)
                    {
                       reportFile = n.Item(0).FirstChild == null ? "" : n.Item(0).FirstChild.Value;
                    } else
                    {
                        reportFile = "";
                    }
                }
                return reportFile;
            }
        }

        LangDescs descriptionFiles;
        /// <summary>
        /// Each child of xaapp/description adds one entry keyed by its element name; empty when the
        /// element is absent.
        /// </summary>
        public LangDescs DescriptionFiles
        {
            get
            {
                if (descriptionFiles == null)
                {
                    descriptionFiles = new LangDescs();
                    XmlNode descNode = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_DESCRIPTION));
                    if (descNode != null)
                    {
                        foreach(XmlNode node in descNode.ChildNodes)
                        {
                            descriptionFiles.Add(node.Name, node.InnerText);
                        }
                    }
                }
                return descriptionFiles;
            }
        }

        LangDescs errorDescriptionFiles;
        /// <summary>
        /// Built the same way as DescriptionFiles, but from the children of xaapp/licenseerror.
        /// </summary>
        public LangDescs ErrorDescriptionFiles
        {
            get {
                if (errorDescriptionFiles == null) {
                    errorDescriptionFiles = new LangDescs();
                    XmlNode descNode = xmlDoc.SelectSingleNode(String.Format("{0}/{1}", Manifest.TAG_ROOT, Manifest.TAG_ERRORDESCRIPTION));
                    if (descNode != null) {
                        foreach (XmlNode node in descNode.ChildNodes) {
                            errorDescriptionFiles.Add(node.Name, node.InnerText);
                        }
                    }
                }
                return errorDescriptionFiles;
            }
        }


        /// <summary>
        /// The document every property and section method reads. The second constructor uses the
        /// caller's instance, so validation adds its schema to the caller's document.
        /// </summary>
        XmlDocument xmlDoc;

        /// <summary>
        /// Set only after all four version parts parse, so a failed parse is retried on the next
        /// version read.
        /// </summary>
        bool versionReady;

        public Manifest(string path)
        {
             xmlDoc = new XmlDocument();
             // With no resolver, external DTDs and entities referenced by the manifest are not
             // fetched during load.
             xmlDoc.XmlResolver = null;
             // Joins the folder with manifest.xml; load and parse errors propagate to the caller.
             xmlDoc.Load(Path.Combine(path,Manifest.MANIFEST_FILENAME));
        }

         public Manifest(XmlDocument inxmlDoc)
         {
             this.xmlDoc = inxmlDoc;
         }

         void ReadVersion()
        {
            if (!versionReady)
            {
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName(Manifest.TAG_VERSION);
                version = nodeList.Item(0).FirstChild.Value;
                string[] sp = version.Split('.');

                majorVer = Convert.ToInt64(sp[0]);
                minorVer = Convert.ToInt64(sp[1]);
                build = Convert.ToInt64(sp[2]);
                revision = Convert.ToInt64(sp[3]);
                versionReady = true;
            }
        }

        /// <summary>
        /// Outcome of the latest validation run; ValidationEventHandler clears it on any error.
        /// </summary>
        bool xmlValid = true;
        public void Validate()
        {
            // Each call adds xa.xsd from the application's startup folder to the document's schema
            // set before validating.
            xmlDoc.Schemas.Add(null, Path.Combine(Application.StartupPath,"xa.xsd"));
            // Reset first so an earlier failed run does not carry over.
            xmlValid = true;
            // Because a handler is given, schema errors and warnings go to it instead of being
            // thrown.
            xmlDoc.Validate(new ValidationEventHandler(ValidationEventHandler));
        }
        public bool IsValid()
        {
            // Re-validates on every call rather than reusing an earlier result.
            Validate();
            return xmlValid;
        }

        /// <summary>
        /// Only errors mark the document invalid; both errors and warnings are traced with the
        /// document's base URI.
        /// </summary>
        void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    xmlValid = false;
                    Trace.TraceError("Error: {0}:{1}",xmlDoc.BaseURI, e.Message);
                    break;
                case XmlSeverityType.Warning:
                    Trace.TraceWarning("Warning {0}:{1}", xmlDoc.BaseURI, e.Message);
                    break;
            }
        }


        /* Retrieve GRP elements
        */
        public List<Grp> getGRPSection()
        {
            XmlNodeList nodeList;
            List<Grp> tmpGrpList;
            Grp grp;

            tmpGrpList = new List<Grp>();
            // Only the first grp element, in document order, is used; any later grp elements are
            // ignored.
            nodeList = xmlDoc.GetElementsByTagName(Grp.TAG_GRP);
            if (nodeList.Count > 0) {
                foreach (XmlNode node in nodeList[0].ChildNodes)
                {
                    // Names are compared without regard to case; comments, whitespace and other
                    // elements among the children are skipped.
                    if (node.Name.Equals(Grp.SECTION_ITEM, StringComparison.OrdinalIgnoreCase)
                        || node.Name.Equals(Grp.SECTION_MENU, StringComparison.OrdinalIgnoreCase) 
                        || node.Name.Equals(Grp.SECTION_PROGRAM, StringComparison.OrdinalIgnoreCase))
                    {
                        grp = new Grp(node);
                        // Drops entries with no identifying value, including those whose kind was
                        // not recognised.
                        if (!grp.IsEmpty())
                        {
                            tmpGrpList.Add(grp);
                        }
                    }
                }
            }
            return tmpGrpList;
        }//end of getGRPSection function

        /*
             Retrieve ROTO section if any
        */
        public List<Roto> getROTOSection()
        {
            XmlNodeList nodeList;
            List<Roto> tmpRotoList;
            Roto roto;

            tmpRotoList = new List<Roto>();

            nodeList = xmlDoc.GetElementsByTagName(Roto.TAG_ROTO);
            if (nodeList.Count > 0) {
                // Every child node of the first roto element is handed to Roto, with no name
                // filter, and kept only if Roto reports it non-empty.
                foreach (XmlNode node in nodeList[0].ChildNodes)
                {
                    roto = new Roto(node);
                    if (!roto.IsEmpty())
                    {
                        tmpRotoList.Add(roto);
                    }
                }
            }
            return tmpRotoList;
        }//end of getROTOSection function

        /*
             Retrieve SecurityRsc section if any
        */
        public List<SecRsc> getRSCSection()
        {
            XmlNodeList nodeList;
            XmlNodeList rscNodes;
            List<SecRsc> tmpSecRscList;
            SecRsc secrsc;

            tmpSecRscList = new List<SecRsc>();

            nodeList = xmlDoc.GetElementsByTagName(SecRsc.TAG_SECRSC);
            if (nodeList.Count > 0) {
                // Only direct rsc children of the first matching element are read.
                rscNodes = nodeList[0].SelectNodes(SecRsc.TAG_RSC);
                foreach (XmlNode node in rscNodes)
                {
                    secrsc = new SecRsc(node);
                    if (!secrsc.IsEmpty())
                    {
                        tmpSecRscList.Add(secrsc);
                    }
                }
            }
            return tmpSecRscList;
        }//end of getRSCSection function

        
    }
}
