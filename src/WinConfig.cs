using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;

namespace SCL_Template
{
    public class WinConfig
    {
        /// <summary>
        /// These XPath strings are relative to the document node. Their step names carry no prefix,
        /// so they match only elements in no namespace, and WcNsMgr, which is given no mappings in
        /// this class, does not change that.
        /// </summary>
        protected const string BoardPath =          "winconfig/board";
        protected const string IncludePath =        "winconfig/includes";
        protected const string ParamFilePath =      "winconfig/includes/file[@name='{0}']";

        /// <summary>
        /// SetGoose needs this element to exist and places the GOOSE element (GoosePath) as its
        /// child.
        /// </summary>
        protected const string ProtIecPath =        "winconfig/protocol[@type='IEC61850']";
        protected const string ProtIecParamsPath =  "winconfig/protocol[@type='IEC61850']/params";
        protected const string GoosePath =          "winconfig/protocol[@type='IEC61850']/GOOSE";

        /// <summary>
        /// The comserver parameters and the channels container both live under the comserver
        /// protocol element; NTP and cli850 are addressed as whole protocol elements.
        /// </summary>
        protected const string ProtComServerPath =  "winconfig/protocol[@type='comserver']/params";
        protected const string ChanelsPath =        "winconfig/protocol[@type='comserver']/channels";
        protected const string ProtNtpPath =        "winconfig/protocol[@type='NTP']";
        protected const string ProtCli850Path =     "winconfig/protocol[@type='cli850']";

        protected const string SoftwarePath         = "winconfig/software";
        protected const string InfoPath =           "winconfig/info";
        protected const string TimeSyncPath =       "winconfig/time_sync/params";
        /// <summary>
        /// DevicePath is the container that SetDevices appends to; DeviceListPath selects every
        /// device child of it, enabled or not.
        /// </summary>
        protected const string DevParamsPath =      "winconfig/devices/params";
        protected const string DevicePath =         "winconfig/devices";
        protected const string DeviceListPath =     "winconfig/devices/device";


        /// <summary>
        /// Path used by both Load and Save; while it is empty, both return an error message and
        /// leave the document alone.
        /// </summary>
        public string XmlFile;
         /// <summary>
         /// Source of values for the Set* methods; SetSntp, SetDevices and SetChanelParams append
         /// exception messages to its LastError list.
         /// </summary>
         public WCParams Params;
        /// <summary>
        /// The single document every method reads and modifies. Nodes passed to SetAttrib must
        /// belong to it, because new attributes are created by it.
        /// </summary>
        public XmlDocument WcXmlDoc;
        /// <summary>
        /// Built over the document's NameTable and passed to every XPath query here.
        /// </summary>
        public XmlNamespaceManager WcNsMgr;
        /// <summary>
        /// Namespace URI of the root element, filled in by Init; empty when the root has no
        /// namespace.
        /// </summary>
        public String WcNameSpace;
        /// <summary>
        /// Declaration node captured by Init. Save takes its encoding name from it, and when it is
        /// null Save uses the XmlWriter default.
        /// </summary>
        protected XmlDeclaration WcXmlDeclaration;

        public WinConfig()
        {
            this.XmlFile = "";

            this.WcXmlDoc = new XmlDocument();
            // With a null resolver, XmlDocument.Load does not fetch external resources such as a
            // referenced DTD.
            this.WcXmlDoc.XmlResolver = null;
            WcNameSpace = "";
            WcNsMgr = new XmlNamespaceManager(WcXmlDoc.NameTable);
            Params = new WCParams();

        }

        public void Clear()
        {
            // RemoveAll drops every child of the document; WcXmlDeclaration and WcNameSpace keep
            // their values until Init runs again.
            this.WcXmlDoc.RemoveAll();
            this.XmlFile = "";
        }

        public string Init()
        {
            // A load error is returned as is, before the declaration and namespace are touched.
            string Error = this.Load();
            if (Error.Length > 0) { return Error; }
            try
            {
                // Reset first so that a declaration captured from a previously loaded file is not
                // reused by Save when the new file has none.
                WcXmlDeclaration = null;
                // if a XmlDeclaration is present, the encoding will be retrieved.
                if (WcXmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {
                    WcXmlDeclaration = (XmlDeclaration)WcXmlDoc.FirstChild;
                }
                // After a successful Load the document has a root element, so DocumentElement is
                // not null here.
                WcNameSpace = WcXmlDoc.DocumentElement.NamespaceURI;
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
            return "";
        }

        public bool SetAttrib(XmlNode xn, string an, string av)
        {
            // Returns false for a null node or when the final assignment throws. Otherwise the
            // attribute is created if needed and then set, so repeated calls overwrite rather than
            // duplicate.
            if (xn == null) return false;
            XmlAttribute xSub = null;
            // An exception from the lookup is swallowed and treated like a missing attribute.
            try { xSub = xn.Attributes[an]; }
            catch { }
            if (xSub == null)
            {
                // The attribute is created by WcXmlDoc, so xn must belong to that document for
                // Append to accept it.
                xSub = WcXmlDoc.CreateAttribute(an);
                xn.Attributes.Append(xSub);
            }
            try { xn.Attributes[an].Value = av; }
            catch { return false; }
            return true;
        }

        public static string GetAttrib(XmlNode xn, string an)
        {
            // Returns an empty string when the node is null, has no attribute collection or lacks
            // the attribute, since each of those throws inside the try. An empty result therefore
            // cannot be told apart from an empty attribute value.
            string val = "";
            try
            {
                val = xn.Attributes[an].Value;
            }
            catch { }
            return val;
        }

	    ///<returns>В случае удачного завершения - пустую строку, иначе текст ошибки</returns> 
        public virtual string Load()
        {
            // XmlDocument.Load replaces the previous contents; on failure only the message is
            // returned.
            string Error = "";
            if (XmlFile.Length == 0) return "WinConfig file is not defined";
            try
            {
                WcXmlDoc.Load(XmlFile);
            }
            catch (Exception Ex) { Error = Ex.Message; }
            return Error;
        }

        ///<summary> Получить параметры любого типа</summary> 
        public string GetFile(string NodeName)
        {
            // Example: GetFile("abc") returns the text of the first child of the file element
            // named abc, which SetFile writes as a CDATA section. No match or an XPath error
            // yields an empty string.
            XmlNode NodeFile = null;
            try { NodeFile = WcXmlDoc.SelectSingleNode(string.Format(ParamFilePath, NodeName), WcNsMgr); }
            catch { return ""; }
            if (NodeFile == null) return "";
            // Relies on the matched element having a child node, as SetFile always gives it one.
            return NodeFile.FirstChild.InnerText;
        }

        public void SetFile(string NodeName, string sParam)
        {
            XmlNode NodeFile = null;
            try { NodeFile = WcXmlDoc.SelectSingleNode(string.Format(ParamFilePath, NodeName), WcNsMgr); }
            catch { }
            // For a new entry, the includes element must already exist. The file element is
            // appended to it with a name attribute, and the value goes into a CDATA child.
            if (NodeFile == null)
            {
                XmlNode NodeIncludes = WcXmlDoc.SelectSingleNode(IncludePath, WcNsMgr);
                NodeFile = WcXmlDoc.CreateElement("file");
                NodeIncludes.AppendChild(NodeFile);
                SetAttrib(NodeFile, "name", NodeName);
                XmlCDataSection NodeCData = WcXmlDoc.CreateCDataSection(sParam);
                NodeFile.AppendChild(NodeCData);
            }
            else
            {
                // For an existing entry, its first child is cast to XmlCDataSection, so it must be
                // one for the value to be replaced.
                XmlCDataSection NodeCData = (XmlCDataSection)NodeFile.FirstChild;
                NodeCData.Data = sParam;
            }
            return;
        }


        public XmlNode GetCli850()
        {
            // Null when the cli850 protocol element is missing or the query throws.
            XmlNode xCli850 = null;
            try { xCli850 = WcXmlDoc.SelectSingleNode(ProtCli850Path, WcNsMgr); }
            catch { }
            return xCli850;
        }

        public XmlNode GetGOOSE()
        {
            // Null when no GOOSE element exists under the IEC61850 protocol element or the query
            // throws.
            XmlNode xGOOSE = null;
            try { xGOOSE = WcXmlDoc.SelectSingleNode(GoosePath, WcNsMgr); }
            catch { }
            return xGOOSE;
        }

        public string SetGoose(XmlNode xGoose)
        {
            // Without the IEC61850 protocol element nothing is changed and a structure error is
            // returned.
            XmlNode xIecParams = null;
            try { xIecParams = WcXmlDoc.SelectSingleNode(ProtIecPath, WcNsMgr); }
            catch
            {
            }
            if (xIecParams == null)
                return "XML-file has error in structure\nThe node winconfig/protocol[@type='IEC61850'] is missing!";

            // The old GOOSE element is removed before the new one is imported, so if ImportNode or
            // AppendChild throws, the document is left without one.
            XmlNode xSubGOOSE = GetGOOSE();
            if (xSubGOOSE != null)
            {
                xSubGOOSE.ParentNode.RemoveChild(xSubGOOSE);
            }

            try
            {
                // The deep import copies xGoose from its own document into WcXmlDoc. The copy
                // becomes the last child of the protocol element, not necessarily where the old
                // one stood.
                XmlNode xImport = WcXmlDoc.ImportNode(xGoose, true);
                xIecParams.AppendChild(xImport);
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Places the root element of xCli850 into the configuration. An existing cli850 element is
        /// replaced at its position; otherwise the copy goes after the last winconfig/protocol
        /// element.
        /// </summary>
        public string CreateCli850(XmlDocument xCli850)
        {
            string errTitle = "Client IEC61850 error:\n";
            XmlNode xNCli850 = GetCli850();
            XmlNode xExtNode = null;
            try
            {
                if (xNCli850 == null)
                {
                    XmlNodeList xProtocols = WcXmlDoc.SelectNodes("winconfig/protocol", WcNsMgr);
                    xExtNode = xProtocols[xProtocols.Count - 1];
                }
                else
                {
                    // Anchors on the previous sibling before removing, so the new element can be
                    // inserted at the same place. If cli850 was the first child, the anchor is
                    // null and the structure error is returned after the node is already gone.
                    xExtNode = xNCli850.PreviousSibling;
                    xNCli850.ParentNode.RemoveChild(xNCli850);
                }
            }
            catch (Exception Ex)
            {
                return errTitle + Ex.Message;
            }
            if (xExtNode == null)
                return errTitle + "XML-file has error in structure\nThe before node winconfig/protocol[@type='IEC61850'] is missing!";

            // ImportNode and InsertAfter sit outside the try, so exceptions from them reach the
            // caller.
            xNCli850 = WcXmlDoc.ImportNode(xCli850.DocumentElement, true);
            xExtNode.ParentNode.InsertAfter(xNCli850, xExtNode);

            return "";
        }

        /// <summary>
        /// Bumps the Header revision and appends a history entry only when the last Hitem differs
        /// in date (today), who (SCL-Config) or the given what text. A repeat call on the same day
        /// with the same text changes nothing.
        /// </summary>
        public void RefreshHistory(string what)
        {
            XmlNode xSub = null;
            try { xSub = WcXmlDoc.SelectSingleNode("winconfig/Header", WcNsMgr); }
            catch { }
            if (xSub == null) return;
            
            // A missing revision attribute counts as 0, so the first bump writes 01.
            string revision = WinConfig.GetAttrib(xSub, "revision");
            
            if (revision == "")
                revision = "0";

            XmlNodeList xSubs = null;
            try { xSubs = WcXmlDoc.SelectNodes("winconfig/Header/History/Hitem", WcNsMgr); }
            catch { }

            // Without any existing Hitem nothing is written, not even the revision, since the new
            // entry is cloned from the last one.
            if (xSubs == null || xSubs.Count == 0) return;
            XmlNode xHistory = xSubs[0].ParentNode;
            XmlNode lastNode = xSubs[xSubs.Count - 1];

            string lastWhen = WinConfig.GetAttrib(lastNode, "when");
            string nowWhen = DateTime.Today.ToString("yyyy-MM-dd");
            string lastWho = WinConfig.GetAttrib(lastNode, "who");
            string nowWho = "SCL-Config";
            string lastWhat = WinConfig.GetAttrib(lastNode, "what");

            if (lastWhen != nowWhen || lastWho != nowWho || lastWhat != what)
            {
                // Example: revision 7 or 07 becomes 08, and 99 becomes 100, since PadLeft only
                // pads up to two characters. The text must parse as a base-10 Int16, otherwise the
                // conversion exception reaches the caller.
                revision = Convert.ToString(Convert.ToInt16(revision, 10) + 1).PadLeft(2, '0');
                SetAttrib(xSub, "revision", revision);
                // Create Hitem
                XmlNode xHitem = lastNode.Clone();
                SetAttrib(xHitem, "revision", revision);
                SetAttrib(xHitem, "when", nowWhen);
                SetAttrib(xHitem, "who", nowWho);
                SetAttrib(xHitem, "what", what);
                xHistory.AppendChild(xHitem);
            }
        }

        public string Save()
        {
            string Error = "";
            // Checked before writing, so an unset path leaves the file system untouched.
            if (XmlFile.Length == 0) return "XML file name is not defined";
            try
            {
                Encoding xmlEncoding = null;
                // if a XmlDeclaration is present, the encoding will be retrieved.
                if (WcXmlDeclaration != null && WcXmlDeclaration.Encoding != "")
                    xmlEncoding = Encoding.GetEncoding(WcXmlDeclaration.Encoding);

                XmlWriterSettings WrSettings = new XmlWriterSettings();
                WrSettings.Indent = true;
                WrSettings.IndentChars = "\t";
                WrSettings.OmitXmlDeclaration = false;
                WrSettings.NewLineChars = "\n";
                if (xmlEncoding != null) WrSettings.Encoding = xmlEncoding;

                // The document is first written with these settings, then read back as text for
                // the replacements below, then written again.
                using (XmlWriter WrTextWriter = XmlWriter.Create(XmlFile, WrSettings))
                {
                    WcXmlDoc.Save(WrTextWriter);
                }
                string strXml;
                // The file is read and rewritten with the same encoding the XmlWriter used, so the
                // text stays consistent with its declaration.
                if (xmlEncoding != null)
                    strXml = File.ReadAllText(XmlFile, xmlEncoding);
                else
                    strXml = File.ReadAllText(XmlFile);

                // These replacements run over the whole text, not just markup, so matching text
                // inside attribute values or CDATA changes too. They upper-case utf-8, drop the
                // space XmlWriter puts before self-closing tags, put a closing file tag on its own
                // line after two tabs, and start each CDATA section that directly follows a tag on
                // a new line.
                strXml = strXml.Replace("utf-8", "UTF-8");
                strXml = strXml.Replace(" />", "/>");
                strXml = strXml.Replace(">\u003C/file>", ">\n\t\t\u003C/file>");
                strXml = strXml.Replace("><![CDATA", ">\n<![CDATA");

                if (xmlEncoding != null)
                    File.WriteAllText(XmlFile, strXml, xmlEncoding);
                else
                    File.WriteAllText(XmlFile, strXml);

            }
            catch (Exception Ex) { Error = Ex.Message; }
            return Error;
        }


        public bool SetBoard(string sType)
        {
            XmlNode xBoard = null;
            try { xBoard = WcXmlDoc.SelectSingleNode(BoardPath, WcNsMgr); }
            catch { }
            if (xBoard == null) return false;

            // Example: " cpu1 " is stored as CPU1. A null type writes nothing but still returns
            // true when the board element exists.
            if (sType != null) SetAttrib(xBoard, "type", sType.Trim().ToUpper());
            return true;
        }

        public bool SetIcd(string sIcdFile, string sIedName, string sIedDesc)
        {
            XmlNode xSub = null;
            try { xSub = WcXmlDoc.SelectSingleNode(ProtIecParamsPath, WcNsMgr); }
            catch { }
            if (xSub == null) return false;
            // Each null argument leaves its attribute unchanged; an empty string is written as an
            // empty value.
            if (sIcdFile != null) SetAttrib(xSub, "icd_file_name", sIcdFile);
            if (sIedName != null) SetAttrib(xSub, "ied_name", sIedName);
            if (sIedDesc != null) SetAttrib(xSub, "ied_desc", sIedDesc);
            return true;
        }


        public string GetSoftCode()
        {

            // Empty string when the software element or its code attribute is missing.
            XmlNode xSub = null;
            try { xSub = WcXmlDoc.SelectSingleNode(SoftwarePath, WcNsMgr); }
            catch { return ""; }
            if (xSub == null) return "";
            return GetAttrib(xSub, "code");
        }

        public XmlNodeList GetDevice_List()
        {
            // There is no try here, so an XPath exception reaches the caller. The list is in
            // document order and includes disabled devices.
            return WcXmlDoc.SelectNodes(DeviceListPath, WcNsMgr);
        }

        public XmlNode GetDevices()
        {
            XmlNode xList = null;
            try { xList = WcXmlDoc.SelectSingleNode(DevicePath, WcNsMgr); }
            catch { }
            return xList;
        }

        /// <summary>
        /// Appends a new device with fixed default params, taking only l_device from the ICD
        /// device's inst attribute (empty if absent).
        /// </summary>
        public void AddDevice(XmlNode xParent, XmlNode xIcdDevice)
        {
            XmlNode xWcDev = WcXmlDoc.CreateElement("device"); // Create device
            // DevIdRefresh rewrites dev_id on every device, so this value can be replaced once it
            // runs.
            SetAttrib(xWcDev, "dev_id", "AA:");
            SetAttrib(xWcDev, "disabled", "0");
            // The device is attached to xParent before its params child is built and appended.
            xParent.AppendChild(xWcDev);
            XmlNode xWcDevPar = WcXmlDoc.CreateElement("params"); // Create params
            SetAttrib(xWcDevPar, "l_device", GetAttrib(xIcdDevice, "inst"));
            SetAttrib(xWcDevPar, "poll_string", "RPS 4");
            SetAttrib(xWcDevPar, "sim_bytes", "244");
            SetAttrib(xWcDevPar, "sec_type", "45");
            SetAttrib(xWcDevPar, "sec_offset", "18");
            SetAttrib(xWcDevPar, "msec_type", "43");
            SetAttrib(xWcDevPar, "msec_offset", "22");
            SetAttrib(xWcDevPar, "descr", "a-Fendevex Device");
            SetAttrib(xWcDevPar, "device_type", "0");
            xWcDev.AppendChild(xWcDevPar);
        }

        public System.Collections.Generic.List<XmlNode> GetActiveDevice_List()
        {
            XmlNodeList xList = GetDevice_List();
            System.Collections.Generic.List<XmlNode> xDevList =
                new System.Collections.Generic.List<XmlNode>();

            // Walks backwards, so the returned list is in reverse document order.
            for (int i = xList.Count - 1; i >= 0; i--)
            {

                XmlNode xSub = xList[i];
                string disabled = GetAttrib(xSub, "disabled");
                // A device is active when disabled is absent, empty or numerically zero (0, 0.0).
                // A non-numeric value makes Convert.ToDecimal throw to the caller.
                if ((disabled.Length == 0) || (Convert.ToDecimal(disabled) == 0))
                {
                    xDevList.Add(xSub);
                }
            }
            return xDevList;
        }

        public void DevIdRefresh()
        {
            XmlNodeList xList = GetDevice_List();
            // A lone device always gets AA:. With several devices, each gets one letter in
            // document order, e.g. three devices become A:, B:, C:, and disabled devices are
            // counted too.
            if (xList.Count == 1)
            {
                SetAttrib(xList[0], "dev_id", "AA:");
                return;
            }

            // Convert.ToChar(65) is A, and each following device takes the next character code.
            int DevId = 65;
            foreach (XmlNode xNode in xList)
            {
                SetAttrib(xNode, "dev_id", string.Format("{0}:", Convert.ToChar(DevId)));
                DevId++;
            }
        }

        public void SetDevId(XmlNode xIcdDevice, XmlNode xWcDevice)
        {
            // Updates only l_device in the params child from the ICD device's inst attribute, and
            // dev_id is left as is. Without a params child, SetAttrib receives null and nothing is
            // written.
            XmlNode xSub = xWcDevice.SelectSingleNode("params", WcNsMgr);
            SetAttrib(xSub, "l_device", GetAttrib(xIcdDevice, "inst"));
        }

        public void SetDeviceEnable(XmlNode xIcdDevice, XmlNode xWcDevice, bool Enable)
        {
            // Проверка в вышестоящей процедуре
            if (Enable)
            {
                // GetActiveDevice_List treats 0 as active, and 1 excludes the device.
                SetAttrib(xWcDevice, "disabled", "0");
            }
            else
            {
                SetAttrib(xWcDevice, "disabled", "1");
            }

        }

        public bool SetInfo()
        {
            XmlNode xInfo = null;
            try { xInfo = WcXmlDoc.SelectSingleNode(InfoPath, WcNsMgr); }
            catch { }
            if (xInfo == null) return false;

            // version and descr are always written from the info section of Params, whatever Get
            // returns. Date and time come from the local clock, e.g. 14:05 gives 1405.
            const string sec_n = "info";
            SetAttribWC_Param(xInfo, sec_n, "version");
            SetAttrib(xInfo, "date", System.DateTime.Today.ToString("yyyyMMdd"));
            SetAttrib(xInfo, "time",    System.DateTime.Now.ToString("HHmm"));
            SetAttribWC_Param(xInfo, sec_n, "descr");
            return true;
        }

        public void SetSoftwareDebug()
        {
            XmlNode xNodeSub = null;
            try
            {
                xNodeSub = WcXmlDoc.SelectSingleNode("winconfig/software/debug", WcNsMgr);
            }
            catch
            {
                return;
            }
            if (xNodeSub == null) return;

            const string sSecName = "SoftwareDebug";
            // Each value is written only if Params has it, otherwise the existing attribute is
            // left alone. A missing software/debug element makes the method do nothing.
            SetAttribWC_ParamWErr(xNodeSub, sSecName, "mon_ip");
            SetAttribWC_ParamWErr(xNodeSub, sSecName, "mon_port");
            return;
        }

        public bool SetTcpcom()
        {
            XmlNode xTcpcom = null;
            try { xTcpcom = WcXmlDoc.SelectSingleNode(ProtComServerPath, WcNsMgr); }
            catch { }
            if (xTcpcom == null) return false;
            const string sSecName = "comserver";
            // Both attributes are optional in Params; the method returns false only when the
            // comserver params element is missing.
            SetAttribWC_ParamWErr(xTcpcom, sSecName, "disabled");
            SetAttribWC_ParamWErr(xTcpcom, sSecName, "tmo_wait_rsp");
            return true;
        }

        public bool SetSntp()
        {
            XmlNode xSntp = null;
            try { xSntp = WcXmlDoc.SelectSingleNode(ProtNtpPath, WcNsMgr); }
            catch { }
            if (xSntp == null) return false;
            try
            {
                // Params entries are numbered from 1, so index i maps to entry i + 1, and absent
                // numbers are skipped.
                int NTPCount = Params.GetElementCount("NTP");
                for (int i = 0; i < NTPCount; i++)
                {
                    if (Params.IsElement("NTP", i + 1))
                    {
                        // remote_ip children are appended without removing existing ones, so each
                        // call adds to the list.
                        XmlNode xAdr = WcXmlDoc.CreateElement("remote_ip");
                        xAdr.InnerText = Params.Get("NTP", (i + 1));
                        xSntp.AppendChild(xAdr);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Children appended before the exception stay in the document.
                Params.LastError.Add(Ex.Message);
                return false;
            }
            return true;
        }

        public bool SetTimeSync()
        {
            XmlNode xTimeSync = null;
            try { xTimeSync = WcXmlDoc.SelectSingleNode(TimeSyncPath, WcNsMgr); }
            catch { }
            if (xTimeSync == null) return false;

            const string sSecName = "time_sync";
            // time_offset and attempts_period are fixed and do not come from Params; dcf77 and the
            // sync_dev_N keys are written only when present.
            SetAttrib(xTimeSync, "time_offset", "0.0001");
            SetAttribWC_Param(xTimeSync, sSecName, "scale");
            SetAttribWC_Param(xTimeSync, sSecName, "samples");
            SetAttribWC_Param(xTimeSync, sSecName, "response_timeout");
            SetAttrib(xTimeSync, "attempts_period", "16000");
            SetAttribWC_Param(xTimeSync, sSecName, "ts_strategy");
            SetAttribWC_Param(xTimeSync, sSecName, "sys_time_to_reg_period");
            SetAttribWC_ParamWErr(xTimeSync, sSecName, "dcf77");
            // Checks sync_dev_1 through sync_dev_8, and gaps are allowed.
            for (int i = 1; i <= 8; i++)
            {
                string SnDev = "sync_dev_" + Convert.ToString(i);
                if (Params.IsElement(sSecName, SnDev))
                {
                    SetAttribWC_Param(xTimeSync, sSecName, SnDev);
                }
            }
            return true;
        }


        public bool SetDevParams()
        {
            XmlNode xDevPar = null;
            try { xDevPar = WcXmlDoc.SelectSingleNode(DevParamsPath, WcNsMgr); }
            catch { }

            if (xDevPar == null) return false;
            const string sSecName = "devices_params";

            // Keys passed to SetAttribWC_Param are always written. The four passed to
            // SetAttribWC_ParamWErr (ip_cycle, tmo_change, tmo_sbo, insensitive) are written only
            // when Params has them.
            SetAttribWC_Param(xDevPar, sSecName, "port");
            SetAttribWC_Param(xDevPar, sSecName, "baud");
            SetAttribWC_Param(xDevPar, sSecName, "parity");
            SetAttribWC_Param(xDevPar, sSecName, "led_time");
            SetAttribWC_Param(xDevPar, sSecName, "poll_interval");
            SetAttribWC_Param(xDevPar, sSecName, "tmo_wait_ack");
            SetAttribWC_Param(xDevPar, sSecName, "tmo_test_link");
            SetAttribWC_Param(xDevPar, sSecName, "sync_cycle");
            SetAttribWC_Param(xDevPar, sSecName, "repeats_poll");
            SetAttribWC_Param(xDevPar, sSecName, "msec_round_down");
            SetAttribWC_ParamWErr(xDevPar, sSecName, "ip_cycle");
            SetAttribWC_ParamWErr(xDevPar, sSecName, "tmo_change");
            SetAttribWC_ParamWErr(xDevPar, sSecName, "tmo_sbo");
            SetAttribWC_ParamWErr(xDevPar, sSecName, "insensitive");
            SetAttribWC_Param(xDevPar, sSecName, "cmd_on_start");
            return true;
        }

        public bool SetDevices()
        {
            XmlNode xDevice = null;
            try { xDevice = WcXmlDoc.SelectSingleNode(DevicePath, WcNsMgr); }
            catch { }
            if (xDevice == null) return false;
            try
            {
                // Creates one device element per numbered entry, 1 to count, appended after any
                // devices already present.
                int DevicesCount = Params.GetElementCount("devices");
                for (int i = 0; i < DevicesCount; i++)
                {
                    System.Collections.SortedList xPar = Params.GetElement("devices", (i + 1));

                    XmlNode xWcDev = WcXmlDoc.CreateElement("device"); // Create device
                    // Each key falls back to the given default when the entry has no value for it,
                    // e.g. an entry without sim_bytes gets 244. device_type is always 0.
                    SetAttribWC_ElParam(xWcDev, xPar, "dev_id", "AA:");
                    xDevice.AppendChild(xWcDev);
                    XmlNode xWcDevPar = WcXmlDoc.CreateElement("params"); // Create params
                    SetAttribWC_ElParam(xWcDevPar, xPar, "l_device", "A");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "poll_string", "RPS 4");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "sim_bytes", "244");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "sec_type", "45");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "sec_offset", "18");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "msec_type", "43");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "msec_offset", "22");
                    SetAttribWC_ElParam(xWcDevPar, xPar, "descr", "a-Fendevex Device");
                    SetAttrib(xWcDevPar, "device_type", "0");
                    xWcDev.AppendChild(xWcDevPar);
                }
            }
            catch (Exception Ex)
            {
                // Devices appended before the exception stay in the document.
                Params.LastError.Add(Ex.Message);
                return false;
            }
            return true;
        }


        //service winconfig 3.9
        public bool SetChanelParams()
        {
            // For GOOSElight parameters the channels are not written at all and the call reports
            // success.
            if (Params.Type == WCParams.ParamType.GOOSElight)
                return true;


            XmlNode xChanel = null;
            try { xChanel = WcXmlDoc.SelectSingleNode(ChanelsPath, WcNsMgr); }
            catch { }
            if (xChanel == null) return false;
            try
            {
                int ChanelCount = Params.GetElementCount("channels");
                for (int i = 0; i < ChanelCount; i++)
                {
                    // A channel element is created for every entry but appended only when its
                    // state does not contain uds. An entry without a state value throws inside the
                    // try and ends the loop with false.
                    XmlNode xChanel_Param = WcXmlDoc.CreateElement("channel");
                    System.Collections.SortedList xPar = Params.GetElement("channels", (i + 1));
                    if (!((string)xPar["state"]).Contains("uds"))
                    {
                        // Only state, tcp_port, tmout_inact, port, baud, parity, xonxoff and
                        // rtscts come from the entry; the other attributes get fixed values.
                        SetAttrib(xChanel_Param, "disabled", "0");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "state");

                        SetAttrib(xChanel_Param, "ip", "0.0.0.0");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "tcp_port");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "tmout_inact");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "port");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "baud");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "parity");
                        SetAttrib(xChanel_Param, "stop_bits", "1");
                        SetAttrib(xChanel_Param, "data_bits", "8");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "xonxoff");
                        SetAttribWC_ElParam(xChanel_Param, xPar, "rtscts");
                        SetAttrib(xChanel_Param, "rtscts_inv", "0");
                        SetAttrib(xChanel_Param, "rxdtxd_inv", "0");
                        SetAttrib(xChanel_Param, "rs_mode", "RS232");
                        SetAttrib(xChanel_Param, "maxtxbytes", "0");
                        SetAttrib(xChanel_Param, "txblockms", "0");
                        SetAttrib(xChanel_Param, "local", "1");
                        xChanel.AppendChild(xChanel_Param);
                    }
                }
            }
            catch (Exception Ex)
            {
                Params.LastError.Add(Ex.Message);
                return false;
            }
            return true;
        }

        private void SetAttribWC_ElParam(XmlNode xd, System.Collections.SortedList p, string n)
        {
            // There is no default here, so a missing key passes null to SetAttrib. Values in the
            // list must be strings or the cast throws.
            SetAttrib(xd, n, (string)p[n]);
        }

        private void SetAttribWC_ElParam(XmlNode xd, System.Collections.SortedList p, string n, string def)
        {
            // The default replaces only a missing or null value; an empty string is kept and
            // written.
            string value = (string)p[n];
            if (value == null)
                value = def;
            SetAttrib(xd, n, value);
        }

        private void SetAttribWC_Param(XmlNode fn, string sec_n, string n)
        {
            // Always writes, using whatever Params.Get returns for the section and key.
            SetAttrib(fn, n, Params.Get(sec_n, n));
        }

        private void SetAttribWC_ParamWErr(XmlNode fn, string sec_n, string n)
        {
            // Skips keys Params does not have, leaving any existing attribute value untouched.
            if (Params.IsElement(sec_n, n))
                SetAttrib(fn, n, Params.Get(sec_n, n));
        }
    }
}
