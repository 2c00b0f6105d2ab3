using System;
using System.Xml;

namespace Sage.XA
{
    /// <summary>
    /// One security resource of the manifest's secrsc section: its id and its description in
    /// each language.
    /// </summary>
    class SecRsc
    {
        public const string TAG_SECRSC = "secrsc";
        public const string TAG_RSC = "rsc";
        public const string TAG_RSCID = "rscid";
        public const string TAG_DESC = "desc";

        string rscId;

        public string RscId
        {
            get { return rscId; }
        }

        LangDescs descs;

        internal LangDescs Descs
        {
            get { return descs; }
        }

        /// <summary>
        /// Builds the resource from an rsc element. The id is upper-cased, as Grp does with its
        /// ids; the children of desc are read as language code and text pairs.
        /// </summary>
        /// <param name="node"></param>
        public SecRsc(XmlNode node)
        {
            this.rscId = Util.GetOptionalNodeText(node, TAG_RSCID).ToUpper();
            this.descs = new LangDescs();
            XmlNode descNode = node.SelectSingleNode(TAG_DESC);
            if (descNode != null) {
                foreach (XmlNode n in descNode.ChildNodes) {
                    this.descs.Add(n.Name, n.InnerText);
                }
            }
        }

        /// <summary>
        /// A resource without an id is empty, so callers drop it.
        /// </summary>
        public bool IsEmpty()
        {
            return (this.rscId == null || this.rscId.Trim().Length == 0);
        }
    }
}
