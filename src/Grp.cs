/*
 * Models one entry of a manifest grp section: a menu, a program or an item, recorded in Section.
 * Each of the three public constructors, and the XML constructor, hands off to an Init method for
 * its kind. The Init methods upper-case the IDs and icons, store the hide and security-resource
 * arrays, and reset the descriptions. From XML, the element name picks the kind; hide IDs come
 * from hide/rotoid, security resources from rsc/rscid, and per-language descriptions from the desc
 * element's children. IsEmpty checks the field that identifies each kind, so callers can drop
 * incomplete entries.
 */
using System;

using System.Xml;

namespace Sage.XA
{
    class Grp
    {
        /// <summary>
        /// Values stored in Section; the XML constructor matches element names against them without
        /// regard to case.
        /// </summary>
        public const string SECTION_MENU = "MENU";
        public const string SECTION_PROGRAM = "PROGRAM";
        public const string SECTION_ITEM = "ITEM";
        public const string TYPE_EXE = "EXE";
        public const string TYPE_AVB = "AVB";
        public const string TYPE_RPT = "RPT";
        public const string TYPE_OCX = "OCX";
        /// <summary>
        /// Element names read from the manifest; grp is the section element whose children
        /// Manifest.getGRPSection turns into Grp objects.
        /// </summary>
        public const string TAG_GRP = "grp";
        public const string TAG_MENUID = "menuid";
        public const string TAG_PARENTID = "parentid";
        public const string TAG_PARENTACCPACID = "parentaccpacid";
        public const string TAG_PROGTYPE = "progtype";
        public const string TAG_FILE = "file";
        public const string TAG_COMMAND = "command";
        public const string TAG_ICON = "icon";
        public const string TAG_ICONOLD = "iconold";
        public const string TAG_HIDE = "hide";
        public const string TAG_ROTOID = "rotoid";
        public const string TAG_OBJECTID = "objectid";
        public const string TAG_RSC = "rsc";
        public const string TAG_RSCID = "rscid";
        public const string TAG_DESC = "desc";

        string section;

        public string Section
        {
            get { return section; }
        }
        string menuId;

        public string MenuId
        {
            get { return menuId; }
        }
        string parentId;

        public string ParentId
        {
            get { return parentId; }
        }
        string parentAccpacId;

        public string ParentAccpacId
        {
            get { return parentAccpacId; }
        }
        string file;

        public string File
        {
            get { return file; }
        }
        string programType;

        public string ProgramType
        {
            get { return programType; }
        }
        /// <summary>
        /// Upper-cased rotoid texts when read from XML; null, not an empty array, when the element
        /// has none.
        /// </summary>
        string[] hide;

        public string[] Hide
        {
            get { return hide; }
        }
        string icon;

        /// <summary>
        /// Falls back to an empty string, so menu entries, which never set an icon, read as "".
        /// </summary>
        public string Icon
        {
            get {
                if (icon != null) {
                    return icon;
                } else {
                    return "";
                }
            }
        }
        string iconOld;

        public string IconOld
        {
            get {
                if (iconOld != null)  {
                    return iconOld;
                } else {
                    return "";
                }
            }
        }
        string command;

        public string Command
        {
            get { return command; }
        }
        /// <summary>
        /// Upper-cased rscid texts when read from XML; null rather than empty when there are none.
        /// </summary>
        string[] secRsc;

        public string[] SecRsc
        {
            get { return secRsc; }
        }
        string objId;

        public string ObjId
        {
            get { return objId; }
        }

        /// <summary>
        /// Per-language descriptions keyed by language element name, filled only by the XML
        /// constructor.
        /// </summary>
        LangDescs descriptions = new LangDescs();

        internal LangDescs Descriptions
        {
            get { return descriptions; }
        }

        //for menu
        public Grp(string menuId, string parentAccpacId)
        {
            InitForMenu(menuId, parentAccpacId);
        }

        /// <summary>
        /// Both arguments are upper-cased, so neither may be null; the ID fields of the item and
        /// program kinds stay unset.
        /// </summary>
        private void InitForMenu(string menuId, string parentAccpacId)
        {
            this.section = Grp.SECTION_MENU;
            this.menuId = menuId.ToUpper();
            this.parentAccpacId = parentAccpacId.ToUpper();
            this.descriptions = new LangDescs();
        }

        public Grp(string objId, string parentId, string parentAccpacId, string icon, string iconOld, string[] hide, string[] secRsc)
        {
            InitForItem(objId, parentId, parentAccpacId, icon,  iconOld, hide, secRsc);
        }

        /// <summary>
        /// Upper-cases every string argument, so none may be null; the two arrays are stored as
        /// passed, so later changes by the caller show through.
        /// </summary>
        private void InitForItem(string objId, string parentId, string parentAccpacId, string icon, string iconOld, string[] hide, string[] secRsc)
        {
            this.section = Grp.SECTION_ITEM;
            this.objId = objId.ToUpper();
            this.parentId = parentId.ToUpper();
            this.parentAccpacId = parentAccpacId.ToUpper();
            this.icon = icon.ToUpper();
            this.iconOld = iconOld.ToUpper();
            this.hide = hide;
            this.secRsc = secRsc;
            this.descriptions = new LangDescs();
        }

        //for program
        public Grp(string file, string programType, string command, string parentId, string parentAccpacId, string icon, string iconOld, string[] hide, string[] secRsc)
        {
            InitForProgram(file, programType, command, parentId, parentAccpacId, icon, iconOld, hide, secRsc);
        }

        /// <summary>
        /// File and command keep their case while the IDs, program type and icons are upper-cased,
        /// e.g. a progtype of "exe" is stored as "EXE".
        /// </summary>
        private void InitForProgram(string file, string programType, string command, string parentId, string parentAccpacId, string icon, string iconOld, string[] hide, string[] secRsc)
        {
            this.section = Grp.SECTION_PROGRAM;
            this.file = file;
            this.programType = programType.ToUpper();
            this.command = command;
            this.parentId = parentId.ToUpper();
            this.parentAccpacId = parentAccpacId.ToUpper();
            this.icon = icon.ToUpper();
            this.iconOld = iconOld.ToUpper();
            this.hide = hide;
            this.secRsc = secRsc;
            this.descriptions = new LangDescs();
        }

        /// <summary>
        /// A menu element needs a menuid child, a program needs file and progtype, and an item
        /// needs objectid; the other values are optional. An element whose name matches no kind
        /// runs no Init, so Section stays null and IsEmpty reports the entry empty.
        /// </summary>
        public Grp(XmlNode node)
        {
            if (node.Name.ToUpper().Equals(Grp.SECTION_MENU)) {
                InitForMenu(node.SelectSingleNode(Grp.TAG_MENUID).InnerText, Util.GetOptionalNodeText(node, TAG_PARENTACCPACID));
            } else if (node.Name.Equals(Grp.SECTION_PROGRAM, StringComparison.OrdinalIgnoreCase)) {
                InitForProgram(node.SelectSingleNode(TAG_FILE).InnerText,
                                node.SelectSingleNode(TAG_PROGTYPE).InnerText,
                                Util.GetOptionalNodeText(node, TAG_COMMAND),
                                Util.GetOptionalNodeText(node, TAG_PARENTID),
                                Util.GetOptionalNodeText(node, TAG_PARENTACCPACID),
                                Util.GetOptionalNodeText(node, TAG_ICON),
                                Util.GetOptionalNodeText(node, TAG_ICONOLD),
                                GetHideIds(node),
                                GetSecurityResources(node));
            } else if (node.Name.Equals(Grp.SECTION_ITEM, StringComparison.OrdinalIgnoreCase)) {
                InitForItem(node.SelectSingleNode(TAG_OBJECTID).InnerText, 
                                Util.GetOptionalNodeText(node, TAG_PARENTID), 
                                Util.GetOptionalNodeText(node, TAG_PARENTACCPACID),
                                Util.GetOptionalNodeText(node, TAG_ICON),
                                Util.GetOptionalNodeText(node, TAG_ICONOLD),
                                GetHideIds(node), 
                                GetSecurityResources(node));
            }
            // Every element handled here must have a desc child. Each child of desc adds one
            // description keyed by its element name: <desc><ENG>Orders</ENG></desc> adds ENG with
            // text Orders.
            foreach (XmlNode n in node.SelectSingleNode(TAG_DESC).ChildNodes) {
                this.descriptions.Add(n.Name,n.InnerText);
            }
        }

        /// <summary>
        /// Collects rscid texts under rsc children of the given element, upper-cased in document
        /// order: rsc holding rscid "ab" then "cd" gives ["AB","CD"]. With no matches it returns
        /// null.
        /// </summary>
        private string[] GetSecurityResources(XmlNode node)
        {
            string[] secRsc = null;
            XmlNodeList secRscNodes = node.SelectNodes(string.Format("{0}/{1}", 
                                                        TAG_RSC, 
                                                        TAG_RSCID));
            if (secRscNodes != null && secRscNodes.Count > 0) {
                secRsc = new string[secRscNodes.Count];
                for (int count = 0; count < secRscNodes.Count; count++) {
                    secRsc[count] = secRscNodes[count].InnerText.ToUpper() ;
                }
            }
            return secRsc;
        }

        /// <summary>
        /// Works like GetSecurityResources but over hide/rotoid, again returning null when nothing
        /// matches.
        /// </summary>
        private string[] GetHideIds(XmlNode node)
        {
            string[] hide = null;
            XmlNodeList hideNodes = node.SelectNodes(string.Format("{0}/{1}", TAG_HIDE, TAG_ROTOID));
            if (hideNodes != null && hideNodes.Count > 0) {
                hide = new string[hideNodes.Count];
                for (int count = 0; count < hideNodes.Count; count++) {
                    hide[count] = hideNodes[count].InnerText.ToUpper();
                }
            }
            return hide;
        }

        /// <summary>
        /// Empty means the identifying value for the kind is null or "": menuId for menus, objId
        /// for items, file for programs. An unknown or unset section always counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            switch (this.section) {
                case Grp.SECTION_MENU:
                    return (this.menuId == null || this.menuId.Length == 0);
                case Grp.SECTION_ITEM:
                    return (this.objId == null || this.objId.Length == 0);
                case Grp.SECTION_PROGRAM:
                    return (this.file == null || this.file.Length == 0);
                default:
                    return true;
            }
        }
    }//end of Grp
}
