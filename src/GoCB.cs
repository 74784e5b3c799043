/*
 * Holds the editable state of one GOOSE control block: the XML nodes it spans (GSE entry,
 * GSEControl, DataSet and the web-service GSE entry) plus string copies of their attributes and
 * address parameters. GoDSRow holds the six reference attributes of one FCDA data set row.
 */
namespace SCL_Template
{
    public class GoCB
    {
        public System.Xml.XmlNode GSE;
        public System.Xml.XmlNode DataSet;
        public System.Xml.XmlNode GSEControl;
        public System.Xml.XmlNode GSE_WC;
        public bool Activate;
        public string ldInst;
        public string GooseID;
        public string cbName;
        public string DSName;
        public string cbDesc;
        public string DSDesc;
        public string confRev;
        public string MacAddress;
        public string AddrAppId;
        public string AddrVLanPr;
        public string AddrVLanId;

        public GoCB()
        {
            GSE = null;
            DataSet = null;
            GSEControl = null;
            GSE_WC = null;
        }

        /// <summary>
        /// Binds the block to a GSE node and resets every other field, so filling or creating a
        /// block starts from these defaults: confRev "1", APPID "0001", VLAN priority "4" and VLAN
        /// ID "000".
        /// </summary>
        public void Init(System.Xml.XmlNode AGSE)
        {
            GSE = AGSE;
            DataSet = null;
            GSEControl = null;
            GSE_WC = null;
            Activate = true;
            ldInst = "";
            cbName = "";
            cbDesc = "";
            DSName = "";
            DSDesc = "";
            confRev = "1";
            GooseID = "";
            MacAddress = "";
            AddrAppId = "0001";
            AddrVLanPr = "4";
            AddrVLanId = "000";
        }
    }

    public class GoDSRow
    {
        public string ldInst;
        public string lnClass;
        public string lnInst;
        public string doName;
        public string daName;
        public string fc;

        public GoDSRow() {
            ldInst = "";
            lnClass = "";
            lnInst = "";
            doName = "";
            daName = "";
            fc = "";
        }

        /// <summary>
        /// Copy constructor, used where one row serves as the template for several rows that differ
        /// only in daName.
        /// </summary>
        public GoDSRow(GoDSRow Row2)
        {
            ldInst = Row2.ldInst;
            lnClass = Row2.lnClass;
            lnInst = Row2.lnInst;
            doName = Row2.doName;
            daName = Row2.daName;
            fc = Row2.fc;
        }
    }
}
