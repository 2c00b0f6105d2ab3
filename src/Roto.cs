using System;
using System.Xml;

namespace Sage.XA
{
    /// <summary>
    /// Object registration entry read from XML. String setters upper-case their input, so
    /// comparisons against the TYPE_ and XAOBJ_ constants ignore the input's case.
    /// </summary>
    class Roto
    {
        public const string TAG_ROTO = "roto";
        public const string TAG_ROTOID = "rotoid";
        public const string TAG_TYPE = "type";
        public const string TAG_OBJECTNAME = "objectname";
        public const string TAG_ISSUBCLASS = "issubclass";
        public const string TAG_SUBCLASSVIEWID = "subclassviewid";

        // The Type field of the roto should take on the following values...
        public const string TYPE_COMOBJECT = "COMOBJECT";
        public const string TYPE_VIEW = "VIEW";

        // The OBJNAME field of the roto should take on the following values...
        public const string XAOBJ_AVB = "XARUN.EXE";
        /// <summary>
        /// All three object names hold the same value, so ObjName alone cannot tell AVB, RPT and
        /// EXE apart.
        /// </summary>
        public const string XAOBJ_RPT = "XARUN.EXE";
        public const string XAOBJ_EXE = "XARUN.EXE";

        private string rotoID = "";
        public string RotoID
        {
            get
            {
                return rotoID;
            }
            set
            {
                // Upper-cased on set. A null value throws.
                rotoID = value.ToUpper();
            }
        }

        private string objType = "";
        public string Type
        {
            get
            {
                return objType;
            }
            set
            {
                objType = value.ToUpper();
            }
        }

        private string objName = "";
        public string ObjName
        {
            get
            {
                return objName;
            }
            set
            {
                objName = value.ToUpper();
            }
        }

        private bool isSubClass = false;
        public bool IsSubClass
        {
            get
            {
                return isSubClass;
            }
            set
            {
                isSubClass = value;
            }
        }

        private string subClassViewID = "";
        public string SubClassViewID
        {
            get
            {
                return subClassViewID;
            }
            set
            {
                subClassViewID = value.ToUpper();
            }
        }

        /// <summary>
        /// This constructor is used to configure the roto for a grand subclasses
        /// </summary>
        /// <param name="rotoId"></param>
        /// <param name="type"></param>
        /// <param name="objName"></param>
        /// <param name="subClassViewId"></param>
        public Roto(string rotoId, string type, string objName, string subClassViewId)
        {
            RotoID = rotoId;
            Type = type;
            ObjName = objName;
            IsSubClass = true;
            SubClassViewID = subClassViewId;
        }

        /// <summary>
        /// This constructor is used if none special atttr's on the roto are needed
        /// </summary>
        /// <param name="rotoId"></param>
        /// <param name="type"></param>
        /// <param name="objName"></param>
        public Roto(string rotoId, string type, string objName)
        {
            RotoID = rotoId;
            Type = type;
            ObjName = objName;
            // SubClassViewID keeps its initial empty string.
            IsSubClass = false;
        }

        /// <summary>
        /// Constructor to create Roto from XMLNode
        /// </summary>
        /// <param name="node"></param>
        public Roto(XmlNode node)
        {
            // rotoid, type and objectname are required. SelectSingleNode returns null when the
            // element is absent, and InnerText then throws.
            RotoID = node.SelectSingleNode(TAG_ROTOID).InnerText;
            Type = node.SelectSingleNode(TAG_TYPE).InnerText;
            ObjName = node.SelectSingleNode(TAG_OBJECTNAME).InnerText;
            String tmpBool = Util.GetOptionalNodeText(node, TAG_ISSUBCLASS);
            // A missing or empty issubclass means false. Convert.ToBoolean accepts "true" or
            // "false" in any case and throws FormatException for anything else.
            IsSubClass = (tmpBool != null && tmpBool.Length > 0) ? Convert.ToBoolean(tmpBool) : false;
            SubClassViewID = Util.GetOptionalNodeText(node, TAG_SUBCLASSVIEWID);
        }

        /// <summary>
        /// Checks if roto is empty (have no real properties)
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Only RotoID decides emptiness. Type and ObjName are ignored.
            return (rotoID == null || rotoID.Length == 0);
        }
    }
}
