using System;
using System.Xml;

namespace Sage.XA
{
    /// <summary>
    /// Helpers shared by the manifest readers.
    /// </summary>
    static class Util
    {
        /// <summary>
        /// Text of the child element named tag, or "" when there is none, so callers can
        /// upper-case the result without a null check.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        public static string GetOptionalNodeText(XmlNode node, string tag)
        {
            XmlNode child = node.SelectSingleNode(tag);
            return child != null ? child.InnerText : "";
        }
    }
}
