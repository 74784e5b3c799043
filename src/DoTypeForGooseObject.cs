/*
 * Value struct bundling the strings id, cdc, desc and fc with an XmlNode, DoTypeNode.
 */
using System.Xml;

using System.Windows.Forms;

namespace SCL_Template
{
    // DO type for GOOSE publisher
    public struct DoTypeForGooseObject
    {
        public string id;
        public string cdc;
        public string desc;
        public string fc;
        public XmlNode DoTypeNode;
    }
}
