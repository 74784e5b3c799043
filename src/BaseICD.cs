/*
 * Loads an SCL/ICD XML file into an XmlDocument and provides the lookups and edits used to adjust
 * its IEDs, logical devices, logical nodes, data objects, datasets and LGOS nodes. Set IcdFile,
 * then call Init. Init loads the file, registers the root namespace under the prefix "scl",
 * detaches the DataTypeTemplates section into DataTypeNode, reads the IED or IEDs, and caches the
 * LDevice list. After that, instance data is queried through IcdShort and type definitions through
 * DataTypeNode, and when the file has several IEDs the IED-scoped paths are narrowed to the
 * current IED's name. Edits that rename, add or delete a DO update the LNodeType definition as
 * well as every LN of that type, including their datasets and report controls.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

namespace SCL_Template
{
    /// <summary>
    /// Holds one loaded SCL document together with its detached type templates, the current IED,
    /// its cached logical devices and the change flag. Many query helpers catch every exception and
    /// return null, an empty string or false, so callers must treat those results as "not found or
    /// failed".
    /// </summary>
    public class BaseICD
    {
        /// <summary>
        /// Display prefixes put in front of the *_NameForView strings, so tree or log text shows
        /// the kind of each node, for example " (DOI) Pos".
        /// </summary>
        public static readonly string tagLD = " (LD) ";
        public static readonly string tagLN0 = " (LN0) ";
        public static readonly string tagLN = " (LN) ";
        public static readonly string tagDOI = " (DOI) ";
        public static readonly string tagSDI = " (SDI) ";
        public static readonly string tagDAI = " (DAI) ";

        /// <summary>
        /// Type attribute value of the SCL-level Private element that xIsSelfGOOSE looks for and
        /// SetSelfGOOSE creates.
        /// </summary>
        public static readonly string private_type_GOOSE_OUTGOING_WITH_MMS_PATH = "GOOSE_OUTGOING_WITH_MMS_PATH";
        public static readonly string prefix_GOOSE_CB_Name = "/LLN0$GO$";
        public static readonly string prefix_GOOSE_CB_DataSetName = "/LLN0$";

        /// <summary>
        /// Placeholder token inside the path templates below; GetPathForIed swaps it for an IED
        /// name predicate or removes it.
        /// </summary>
        public static readonly string IDE_NAME_FILTR = "##IDE_NAME_FILTR##";
        /// <summary>
        /// The templates are resolved through the Path_Services and Path_LDevice properties each
        /// time they are read, so the filter reflects the IED and MiltiIEDList set by the latest
        /// Init.
        /// </summary>
        private readonly string Path_Services_tpl = "/scl:SCL/scl:IED" + IDE_NAME_FILTR + "/scl:Services";
        private readonly string Path_LDevice_tpl = "/scl:SCL/scl:IED" + IDE_NAME_FILTR + "/scl:AccessPoint/scl:Server/scl:LDevice";

        /// <summary>
        /// Data object names that CheckDOName refuses to rename or delete. An LN whose lnClass is
        /// LPHD is checked against DO_LPHD_MandatoryList instead of this list.
        /// </summary>
        protected readonly string[] DO_MandatoryList = { "Mod", "Beh", "Health", "NamPlt" };
        protected readonly string[] DO_LPHD_MandatoryList = { "PhyNam", "PhyHealth", "Proxy" };

        /// <summary>
        /// Path that Load passes to XmlDocument.Load; an empty value makes Load return
        /// ErrorFileDefine's message instead of reading anything.
        /// </summary>
        public string IcdFile;
        public IedAbout IED;
        /// <summary>
        /// Filled only when the file holds more than one IED. Its emptiness is what switches
        /// IED-scoped paths between unfiltered and filtered by IED.Name.
        /// </summary>
        public List<IedAbout> MiltiIEDList;
        /// <summary>
        /// Working copy of the file; after Init it no longer contains the DataTypeTemplates
        /// section, which is kept in DataTypeNode.
        /// </summary>
        public XmlDocument IcdShort;
        /// <summary>
        /// LDevice nodes of the current IED, captured by Init; the LGOS methods read and modify
        /// DeviceList[0], so they need an Init that found at least one LDevice.
        /// </summary>
        public XmlNodeList DeviceList;
        /// <summary>
        /// Set to false by Init and Clear and to true by the Edition setter.
        /// </summary>
        public bool IsChange;
        /// <summary>
        /// The DataTypeTemplates element removed from IcdShort by Init; every LNodeType, DOType,
        /// DAType and EnumType lookup goes through this node.
        /// </summary>
        public XmlNode DataTypeNode;
        public GooseControlBlocks GoCB;
        /// <summary>
        /// Maps the "scl" prefix to the file's root namespace once Init has run; every XPath here
        /// uses that prefix, so queries made before Init fail.
        /// </summary>
        public XmlNamespaceManager IcdNsMgr;
        public string NameSpace;
        /// <summary>
        /// XML declaration found as the first child of the loaded document, or null if the file has
        /// none.
        /// </summary>
        protected XmlDeclaration IcdXmlDeclaration;

        private string GetPathForIed(string tpl)
        {
            if (MiltiIEDList.Count == 0)
            {
                return tpl.Replace(IDE_NAME_FILTR, "");
            }
            return tpl.Replace(IDE_NAME_FILTR, string.Format("[@name='{0}']", IED.Name));
        }

        private string Path_Services { get { return GetPathForIed(Path_Services_tpl); } }
        private string Path_LDevice { get { return GetPathForIed(Path_LDevice_tpl); } }

        /// <summary>
        /// Конструктор: произвольное создание ICD
        /// </summary>
        public BaseICD()
        {
            // The namespace manager is built on IcdShort's name table, and the "scl" prefix is
            // only added later by Init. MiltiIEDList starts empty, so paths stay unfiltered until
            // a multi-IED file is loaded.
            IcdNsMgr = null;
            IcdXmlDeclaration = null;
            NameSpace = "";
            IED = new IedAbout();
            IcdFile = "";
            IcdShort = new XmlDocument();
            IcdNsMgr = new XmlNamespaceManager(IcdShort.NameTable);
            DeviceList = null;
            DataTypeNode = null;
            IsChange = false;
            GoCB = new GooseControlBlocks();
            MiltiIEDList = new List<IedAbout>();
        }

        /// <summary>
        /// Sentinel that CheckLNCount returns when the user answers No in a confirmation dialog;
        /// RenameDO checks for it and turns it into a silent cancel.
        /// </summary>
        public static string ExitInfo = "Exit";

        /// <summary>
        /// Empties the document and the detached type templates and resets the IED, the file path,
        /// the change flag and the GOOSE control blocks. IcdNsMgr, MiltiIEDList and DeviceList keep
        /// their current values.
        /// </summary>
        public void Clear()
        {
            IcdShort.RemoveAll();
            if (DataTypeNode != null)
                DataTypeNode.RemoveAll();
            IED.Clear();
            IcdFile = "";
            IsChange = false;
            GoCB.Init(null);
        }

        /// <summary>
        /// Загрузить файл: обработка нажатия кнопок в окне выбора файла
        /// </summary>
        /// <returns></returns>
        public string Init()
        {
            // Load reports failure as a non-empty message; in that case nothing below runs and the
            // previous state is kept.
            string sError = this.Load();
            if (sError.Length > 0)
            {
                return sError;
            }

            try
            {
                // Only a declaration that is the very first child of the document is captured;
                // otherwise the field stays null.
                this.IcdXmlDeclaration = null;
                if (this.IcdShort.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {
                    this.IcdXmlDeclaration = (XmlDeclaration)this.IcdShort.FirstChild;
                }

                this.NameSpace = this.IcdShort.DocumentElement.NamespaceURI;
                // The prefix is bound to whatever namespace the root element uses, so files with
                // any SCL namespace URI are queried the same way.
                this.IcdNsMgr.AddNamespace("scl", this.IcdShort.DocumentElement.NamespaceURI);
                // A file without a DataTypeTemplates section yields null here, the next line
                // throws, and the catch block returns the exception message as the Init result.
                XmlNode XmlDataTypeNode = this.IcdShort.SelectSingleNode("/scl:SCL/scl:DataTypeTemplates", this.IcdNsMgr);
                // Удаление всех секций <DataTypeTemplates> из данных, ус-х в ICD
                this.DataTypeNode = XmlDataTypeNode.ParentNode.RemoveChild(XmlDataTypeNode);

                MiltiIEDList.Clear();
                XmlNodeList iedList = this.IcdShort.SelectNodes("/scl:SCL/scl:IED", this.IcdNsMgr);

                // The first IED becomes the current one. A file with a single IED leaves
                // MiltiIEDList empty, so Path_LDevice is unfiltered. A file with three IEDs puts
                // all three into the list and filters by the first IED's name.
                if (iedList.Count > 0)
                    this.IED = new IedAbout(iedList[0]);
                if (iedList.Count > 1)
                { 
                    foreach (XmlNode item in iedList)
                    {
                        IedAbout ied = new IedAbout(item);
                        MiltiIEDList.Add(ied);
                    }
                }

                // This must run after IED and MiltiIEDList are set, because Path_LDevice reads
                // both to build its filter.
                this.DeviceList = this.IcdShort.SelectNodes(this.Path_LDevice, this.IcdNsMgr);
                this.IsChange = false;
                // The GOOSE control blocks are initialised last, once the namespace, the types,
                // the IED and DeviceList are all in place.
                this.GoCB.Init(this);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is reported as its message, and the fields set
                // before the failure keep their new values.
                return ex.Message;
            }

            return "";
        }


        /// <summary>
        /// Загрузить файл: обработка нажатия кнопок в окне выбора файла
        /// </summary>
        /// <returns></returns>
        public virtual string Load()
        {
            string sError = "";
            // Overridable loading step. An empty IcdFile returns ErrorFileDefine's text, a load
            // exception returns its message, and success returns "".
            if (IcdFile.Length == 0)
            {
                return ErrorFileDefine();
            }

            try
            {
                this.IcdShort.Load(this.IcdFile);
            }
            catch (Exception ex)
            {
                sError = ex.Message;
            }

            return sError;
        }

        /// <summary>
        /// Ошибка загрузки файла
        /// </summary>
        /// <returns></returns>
        protected virtual string ErrorFileDefine()
        {
            // Message Load returns when no file path is set; derived classes may override it to
            // give their own text.
            return "ICD file is not defined";
        }

        /// <summary>
        /// Задать атрибут для элемента
        /// </summary>
        /// <param name="xn">элемент</param>
        /// <param name="an">имя атрибута</param>
        /// <param name="av">значение атрибута</param>
        /// <returns>Ok = true</returns>
        public bool SetAttrib(XmlNode xn, string an, string av)
        {
            // A null node returns false without doing anything. A missing attribute (the indexer
            // yields null or throws, both end in xa == null) is created through IcdShort and
            // appended before the value is assigned. The result is false only if that assignment
            // throws.
            if (xn == null) return false;
            XmlAttribute xa = null;
            try
            {
                xa = xn.Attributes[an];
            }
            catch { }
            if (xa == null)
            {
                xa = this.IcdShort.CreateAttribute(an);
                xn.Attributes.Append(xa);
            }
            try
            {
                xn.Attributes[an].Value = av;
            }
            catch
            {
                return false;
            }
            return true;
        }


        #region Static functions

        protected static bool ShowYesNo(string Message)
        {
            // Shows a modal Yes/No question box with the resource caption and returns true only
            // when the user picks Yes.
            return (DialogResult.Yes == MessageBox.Show(Message, SCL_Template.Resources.TemplateResource.Dlg_Question,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question));
        }

        /// <summary>
        /// Взять атрибут
        /// </summary>
        /// <param name="xn"></param>
        /// <param name="an"></param>
        /// <returns></returns>
        public static string GetAttrib(XmlNode xn, string an)
        {
            string sValue = "";
            try
            {
                // Returns "" both when the attribute is missing and when xn is null, because the
                // resulting exception is caught. Callers therefore cannot tell an absent attribute
                // from an empty one.
                sValue = xn.Attributes[an].Value;
            }
            catch { }
            return sValue;
        }

        /// <summary>
        /// Задать атрибут для XmlNode
        /// </summary>
        /// <param name="xd"></param>
        /// <param name="xn"></param>
        /// <param name="an"></param>
        /// <param name="av"></param>
        /// <returns></returns>
        public static bool SetAttrib2(XmlDocument xd, XmlNode xn, string an, string av)
        {
            // Same logic as SetAttrib, but the attribute is created by the given document, so it
            // works for nodes of other documents such as the buffer built in GetDoXml.
            if (xn == null) return false;
            XmlAttribute xa = null;
            try
            {
                xa = xn.Attributes[an];
            }
            catch { }
            if (xa == null)
            {
                xa = xd.CreateAttribute(an);
                xn.Attributes.Append(xa);
            }
            try
            {
                xn.Attributes[an].Value = av;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static string DeviceInst(XmlNode Node)
        {
            return BaseICD.GetAttrib(Node, "inst");
        }

        public static string Device_NameForView(XmlNode Node)
        {
            // For an LDevice with desc "Protection" and inst "LD0" this yields " (LD) Protection
            // (LD0)".
            return BaseICD.tagLD + BaseICD.GetAttrib(Node, "desc") + " (" + BaseICD.GetAttrib(Node, "inst") + ")";
        }

        public static string LN_NameForView(XmlNode Node)
        {
            // LN0 text shows only lnClass, while LN text adds inst. For example, an LN with desc
            // "Breaker", lnClass "XCBR" and inst "1" gives " (LN) Breaker (XCBR, 1)".
            if (Node.LocalName == "LN0")
            {
                return BaseICD.tagLN0 + BaseICD.GetAttrib(Node, "desc") + " (" + BaseICD.GetAttrib(Node, "lnClass") + ")";
            }
            else
            {
                return BaseICD.tagLN + BaseICD.GetAttrib(Node, "desc")
                    + " (" + BaseICD.GetAttrib(Node, "lnClass") + ", " + BaseICD.GetAttrib(Node, "inst") + ")";
            }
        }

        public static string DOI_NameForView(XmlNode Node)
        {
            return BaseICD.tagDOI + BaseICD.GetAttrib(Node, "name");
        }

        public static string SDI_NameForView(XmlNode Node)
        {
            return BaseICD.tagSDI + BaseICD.GetAttrib(Node, "name");
        }

        public static string DAI_NameForView(XmlNode Node)
        {
            return BaseICD.tagDAI + BaseICD.GetAttrib(Node, "name");
        }
        #endregion


        /// <summary>
        /// Signature of handlers told the new IED name after IEDRefresh has written it.
        /// </summary>
        public delegate void IEDRefreshEventHandler(string AName);

        public event IEDRefreshEventHandler IEDRefreshEvent;

        /// <summary>
        /// 10.1.3.3.2 IED Name
        /// </summary>
        /// <param name="AName"></param>
        /// <param name="ADesc"></param>
        /// <returns></returns>
        public string IEDRefresh(string AName, string ADesc)
        {
            string strErr = "";
            try
            {
                // Renames the first IED in the document, without the multi-IED filter, and updates
                // its desc, the cached IED fields and the first ConnectedAP's iedName. A missing
                // ConnectedAP only makes SetAttrib return false.
                XmlNode iedNode = IcdShort.SelectSingleNode("/scl:SCL/scl:IED", IcdNsMgr);
                SetAttrib(iedNode, "name", AName);
                SetAttrib(iedNode, "desc", ADesc);
                IED.Name = AName;
                IED.Desc = ADesc;

                XmlNode comNode = IcdShort.SelectSingleNode("/scl:SCL/scl:Communication/scl:SubNetwork/scl:ConnectedAP", IcdNsMgr);
                SetAttrib(comNode, "iedName", AName);

                // Subscribers are notified only after the XML and the cached IED have been
                // updated; an exception from a handler is caught and returned as the error text.
                if (IEDRefreshEvent != null)
                {
                    IEDRefreshEvent(AName);
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            return strErr;
        }

        #region ///// РАБОТА С ФАЙЛОМ В MEMORY /////

        public XmlNode SelectSingleNode(XmlNode xParentNode, string Path)
        {
            XmlNode xOutNode = null;
            try
            {
                // Instance wrapper that applies the "scl" namespace manager; a null parent or a
                // bad path gives null instead of an exception.
                xOutNode = xParentNode.SelectSingleNode(Path, this.IcdNsMgr);
            }
            catch { }
            return xOutNode;
        }

        public XmlNode GetCommunication()
        {
            XmlNode xCommunication = null;
            try
            {
                // The Communication section is document-wide, so no IED filter is applied.
                xCommunication = this.IcdShort.SelectSingleNode("/scl:SCL/scl:Communication", this.IcdNsMgr);
            }
            catch
            {
            }
            return xCommunication;
        }

        public XmlNode GetServer()
        {
            XmlNode xServer = null;
            try
            {
                // This path is not filtered by IED, so in a multi-IED file it returns the Server
                // of the first IED in document order.
                xServer = this.IcdShort.SelectSingleNode("/scl:SCL/scl:IED/scl:AccessPoint/scl:Server", this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return xServer;
        }

        public XmlNode GetServices()
        {
            XmlNode xServices = null;
            try
            {
                // Unlike GetServer, this uses the IED-filtered path, so it returns the Services of
                // the current IED.
                xServices = this.IcdShort.SelectSingleNode(Path_Services, this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return xServices;
        }

        public XmlNode FindDevice(string AInst)
        {
            XmlNode xDevice = null;
            try
            {
                // Appends an inst predicate to the LDevice path; for AInst "CTRL" it selects
                // ".../scl:LDevice[@inst='CTRL']" of the current IED.
                xDevice = this.IcdShort.SelectSingleNode(Path_LDevice + "[@inst='" + AInst + "']", this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return xDevice;
        }

        public XmlNodeList GetLDevice_List()
        {
            // Re-queries the LDevices on each call, so it reflects edits made after Init, unlike
            // the cached DeviceList.
            return this.IcdShort.SelectNodes(Path_LDevice, this.IcdNsMgr);
        }

        public bool HaveNodeType(string ClassName)
        {
            XmlNode xNode = null;
            try
            {
                // True when any LN of the current IED, in any of its LDevices, has the given
                // lnClass; LN0 elements are not searched.
                xNode = this.IcdShort.SelectSingleNode(Path_LDevice + "/scl:LN[@lnClass='" + ClassName + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
                return false;
            }
            return xNode != null;
        }

        public XmlNode GetLN0(XmlNode LDevice)
        {
            // Both helpers search only direct children of the given LDevice and do not catch
            // exceptions.
            return LDevice.SelectSingleNode("scl:LN0", this.IcdNsMgr);
        }

        public XmlNodeList GetLN_List(XmlNode LDevice)
        {
            return LDevice.SelectNodes("scl:LN", this.IcdNsMgr);
        }

        public XmlNode FindLNode(XmlNode UserDevice, string sInst, string sLnClass)
        {
            XmlNode LNode = null;
            string sLn = "scl:LN";
            // The class "LLN0" is stored in an LN0 element, so the element name switches to
            // scl:LN0; the inst value must still match, for example inst="" for a typical LN0.
            if (sLnClass == "LLN0")
            {
                sLn += "0";
            }
            try
            {
                LNode = UserDevice.SelectSingleNode(sLn + "[@inst='" + sInst + "' and @lnClass='" + sLnClass + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return LNode;
        }

        public XmlNode FindLNode(XmlNode UserDevice, XmlNode TemplateLNode)
        {
            XmlNode xLNode = null;
            string sLn = "scl:LN";
            // Matches a user LN to a template LN by element name, inst and lnClass, so an LN0
            // template is looked up among LN0 elements.
            if (TemplateLNode.Name == "LN0")
            {
                sLn += "0";
            }
            try
            {
                xLNode = UserDevice.SelectSingleNode(sLn + "[@inst='" + GetAttrib(TemplateLNode, "inst")
                    + "' and @lnClass='" + GetAttrib(TemplateLNode, "lnClass") + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return xLNode;
        }

        private XmlNode GetLNTypeNode(string LNodeTypeName)
        {
            XmlNode xLNodeType = null;
            try
            {
                // The LNodeType lookups are resolved against the detached DataTypeNode rather than
                // IcdShort; an error is swallowed and gives null.
                xLNodeType = this.DataTypeNode.SelectSingleNode("/scl:LNodeType[@id='" + LNodeTypeName + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
            }
            return xLNodeType;
        }

        public XmlNodeList GetDOI_List(XmlNode LN)
        {
            return LN.SelectNodes("scl:DOI", this.IcdNsMgr);
        }

        public XmlNode FindDOI(XmlNode UserLN, XmlNode TemplateDOI)
        {
            XmlNode xDOI = null;
            try
            {
                // Finds a DOI in the user LN that has the same name as the template DOI.
                xDOI = UserLN.SelectSingleNode("scl:DOI[@name='" + GetAttrib(TemplateDOI, "name") + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return xDOI;
        }

        public XmlNode FindDAI(XmlNode DOI, string DAIName)
        {
            XmlNode xDAI = null;
            try
            {
                xDAI = DOI.SelectSingleNode("scl:DAI[@name='" + DAIName + "']", this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return xDAI;
        }

        public string GetDAIVal(XmlNode DAI)
        {
            // Returns the text of a Val element only when it is the DAI's first child node; a null
            // DAI, an empty DAI or any other first child gives "".
            return (DAI != null && DAI.ChildNodes.Count > 0 && DAI.ChildNodes[0].Name == "Val") ?
                DAI.ChildNodes[0].InnerText : "";
        }

        public string GetDAIVal_for_DOI(XmlNode DOI, string DAIName)
        {
            return this.GetDAIVal(this.FindDAI(DOI, DAIName));
        }

        public bool SetDAIVal(XmlNode DAI, string Val)
        {
            XmlNode xNode = null;
            // An empty DAI gets a new Val element in the file's namespace. A DAI whose first child
            // is Val has that element overwritten. Any other first child leaves the DAI unchanged
            // and returns false.
            if (DAI.ChildNodes.Count == 0)
            {
                xNode = IcdShort.CreateElement("Val", this.NameSpace);
                DAI.AppendChild(xNode);
            }
            else if (DAI.ChildNodes[0].Name == "Val")
            {
                xNode = DAI.ChildNodes[0];
            }
            else
            {
                return false;
            }
            xNode.InnerText = Val;
            return true;
        }

        public bool SetDAIVal_for_DOI(XmlNode DOI, string DAIName, string Val)
        {
            // A missing DAI is created at the end of the DOI with the requested name and valKind
            // "Set" before the value is written, so this call never fails for lack of the DAI.
            XmlNode xNode = this.FindDAI(DOI, DAIName);
            if (xNode == null)
            {
                xNode = IcdShort.CreateElement("DAI", this.NameSpace);
                DOI.AppendChild(xNode);

                XmlAttribute xAttr = IcdShort.CreateAttribute("name");
                xAttr.Value = DAIName;
                xNode.Attributes.Append(xAttr);

                xAttr = IcdShort.CreateAttribute("valKind");
                xAttr.Value = "Set";
                xNode.Attributes.Append(xAttr);
            }
            return this.SetDAIVal(xNode, Val);
        }

        public void DelDAI(XmlNode DOI, string DAIName)
        {
            XmlNode xNode = this.FindDAI(DOI, DAIName);
            // Removes only the first DAI with that name directly under the DOI; if there is none,
            // the call does nothing.
            if (xNode != null) DOI.RemoveChild(xNode);
        }

        public XmlNode FindLNTypeDO(XmlNode xDO)
        {
            string DoName = GetAttrib(xDO, "name");
            // Maps an instance DO to its definition: the DO name is read from the node and the
            // LNodeType id from the parent LN's lnType attribute.
            if (xDO.ParentNode == null) return null;
            string lnType = GetAttrib(xDO.ParentNode, "lnType");
            return this.FindLNTypeDO(lnType, DoName);
        }

        public XmlNode FindLNTypeDO(string LNodeTypeName, string DoName)
        {
            XmlNode DO = null;
            try
            {
                // Selects the DO child with the given name inside the LNodeType with the given id;
                // if either is missing the result is null.
                DO = this.DataTypeNode.SelectSingleNode("/scl:LNodeType[@id='" + LNodeTypeName + "']"
                    + "/scl:DO[@name='" + DoName + "']", this.IcdNsMgr);
            }
            catch
            {
            }
            return DO;
        }

        public XmlNode GetDoTypeNode(string DoTypeName)
        {
            XmlNode xDoType = null;
            try
            {
                xDoType = this.DataTypeNode.SelectSingleNode("/scl:DOType[@id='" + DoTypeName + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
            }
            return xDoType;
        }

        public XmlNode GetDaTypeNode(string DaTypeName)
        {
            XmlNode xDaType = null;
            try
            {
                xDaType = this.DataTypeNode.SelectSingleNode("/scl:DAType[@id='" + DaTypeName + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
            }
            return xDaType;
        }

        public string FindDOType(XmlNode xDO)
        {
            // Returns the cdc of the DOType behind an instance DO, going DOI to LNodeType DO to
            // its type attribute to the DOType; a break at any step gives "".
            XmlNode xLNodeTypeDO = this.FindLNTypeDO(xDO);
            if (xLNodeTypeDO == null) return "";
            XmlNode xDoType = this.GetDoTypeNode(BaseICD.GetAttrib(xLNodeTypeDO, "type"));
            if (xDoType == null) return "";
            return GetAttrib(xDoType, "cdc");
        }

        public string GetDOTypeId(XmlNode xDO, string DOType)
        {
            XmlNodeList DOTypes = null;
            try
            {
                // Collects every DOType with the requested cdc; no match returns "".
                DOTypes = this.DataTypeNode.SelectNodes("/scl:DOType[@cdc='" + DOType + "']"
                    , this.IcdNsMgr);
            }
            catch
            {
            }
            if (DOTypes == null || DOTypes.Count == 0) return "";

            // Сначала ищем тот, что реагирует на выбор от клиента
            string res = "";
            // First pass prefers a type without an SBOw attribute but with a dataNs attribute, and
            // takes the first one in document order.
            foreach (XmlNode doType in DOTypes)
            {
                XmlNode DA = null;
                try
                {
                    DA = doType.SelectSingleNode("scl:DA[@name='SBOw']", this.IcdNsMgr);
                }
                catch { }
                if (DA == null)
                {
                    try
                    {
                        DA = doType.SelectSingleNode("scl:DA[@name='dataNs']", this.IcdNsMgr);
                    }
                    catch { }
                    if (DA != null)
                    {
                        res = GetAttrib(doType, "id"); break;
                    }
                }
            }
            // Fallback pass takes the first type without SBOw. If every candidate has SBOw, the
            // result stays "".
            if (res == "")
            {
                foreach (XmlNode doType in DOTypes)
                {
                    XmlNode DA = null;
                    try
                    {
                        DA = doType.SelectSingleNode("scl:DA[@name='SBOw']", this.IcdNsMgr);
                    }
                    catch { }
                    if (DA == null)
                    {
                        res = GetAttrib(doType, "id"); break;
                    }
                }

            }
            return res;
        }

        protected string XPath_DA_Atrib(string AtribName, bool NotExclude)
        {
            // Builds an XPath test for a DA child of a DOType; with NotExclude false the test is
            // wrapped in not(...) to require the DA to be absent.
            string DA = "scl:DA[@name='" + AtribName + "']";
            return NotExclude ? DA : "not(" + DA + ")";
        }

        /// <summary>
        /// Возвращает список Id для DOType для нового condition.
        /// Если список пустой, то это означает, что замена невозможна!!! 
        /// </summary>
        /// <param name="NewModel">direct-with-normal-security, sbo-with-normal-security, 
        /// direct-with-enhanced-security, sbo-with-enhanced-security</param>
        /// <param name="OldType">Предыдущий Id объекта DOType</param>
        /// <returns></returns>
        public ArrayList FindDOType_for_CtlModel(string NewModel, string OldType)
        {
            ArrayList ListIds = new ArrayList();
            // Returns an empty list when the old DOType id does not exist or the model string is
            // not one of the four handled values; the new candidates must share the old type's
            // cdc.
            XmlNode DOType = GetDoTypeNode(OldType);
            if (DOType == null) return ListIds;
            string CDC = GetAttrib(DOType, "cdc");

            string XPATH_DA_SBO = "";
            string AndStr = " and ";
            string XPATH_DA_SboClassLike = this.XPath_DA_Atrib("sboTimeout", true)
                + AndStr + this.XPath_DA_Atrib("sboClass", true);

            // Direct models only need ctlModel and Oper. SBO models also need sboTimeout, sboClass
            // and either SBO (normal security) or SBOw (enhanced).
            if (NewModel == "direct-with-normal-security")
            {
                XPATH_DA_SBO = "";
            }
            else if (NewModel == "sbo-with-normal-security")
            {
                XPATH_DA_SBO = AndStr + XPATH_DA_SboClassLike + AndStr + this.XPath_DA_Atrib("SBO", true);
            }
            else if (NewModel == "direct-with-enhanced-security")
            {
                XPATH_DA_SBO = "";
            }
            else if (NewModel == "sbo-with-enhanced-security")
            {
                XPATH_DA_SBO = AndStr + XPATH_DA_SboClassLike + AndStr + this.XPath_DA_Atrib("SBOw", true);
            }
            else
            {
                return ListIds;
            }

            XmlNodeList nodeList = null;
            try
            {
                // For cdc "SPC" and "sbo-with-enhanced-security" the query is
                // "/scl:DOType[@cdc='SPC' and scl:DA[@name='ctlModel'] and scl:DA[@name='Oper']
                // and scl:DA[@name='sboTimeout'] and scl:DA[@name='sboClass'] and
                // scl:DA[@name='SBOw']]". The result can include the old type itself.
                nodeList = this.DataTypeNode.SelectNodes("/scl:DOType[@cdc='" + CDC + "'"
                    + AndStr + this.XPath_DA_Atrib("ctlModel",true)
                    + AndStr + this.XPath_DA_Atrib("Oper", true) + XPATH_DA_SBO + "]"
                        , this.IcdNsMgr);
            }
            catch
            {
            }

            foreach (XmlNode node in nodeList)
            {
                ListIds.Add(GetAttrib(node, "id"));
            }

            return ListIds;
        }


        #endregion

        public void InitLNs(XmlNode LDevice, bool ByOneLN)
        {
            // With ByOneLN set, every LN of the device whose inst is not exactly "1" is removed;
            // LN0 is not in this list and stays. When the flag is false, nothing changes.
            if (!ByOneLN) return;
            XmlNodeList LNlist = GetLN_List(LDevice);
            foreach (XmlNode LN in LNlist)
            {
                if (GetAttrib(LN, "inst") != "1")
                {
                    LN.ParentNode.RemoveChild(LN);
                }
            }
        }

        /// <summary>
        /// Проверка имени DO для удаления
        /// </summary>
        /// <param name="xDOI">Удаляется</param>
        /// <param name="ShowDialog"></param>
        /// <returns></returns>
        public string CheckDOName(XmlNode xDOI, bool ForDelete, bool ShowDialog)
        {
            // Delete or restore variant: passes an empty new name, so the check ends in
            // CheckLNCount with "delete" when ForDelete is true and "rename" otherwise.
            return this.CheckDOName(xDOI, "", ForDelete, ShowDialog);
        }

        /// <summary>
        /// Переименование DOI (или для удаления - пока не отработан процесс расчета elimination для DS)
        /// </summary>
        /// <param name="xDOI">Переименовывается или удаляется</param>
        /// <param name="NewName"> = ""for delete</param>
        /// <returns></returns>
        public string CheckDOName(XmlNode xDOI, string NewName, bool ShowDialog)
        {
            // Rename variant: ForDelete is false, so a non-empty NewName leads to the mandatory
            // check and the duplicate-name check.
            return this.CheckDOName(xDOI, NewName, false, ShowDialog);
        }

        protected string CheckDOName(XmlNode xDOI, string NewName, bool ForDelete, bool ShowDialog)
        {
            string DOIName = GetAttrib(xDOI, "name");

            // A DOI whose DO cannot be found in the LNodeType of its parent LN is reported as a
            // template error before any other check.
            XmlNode LNodeTypeDO = this.FindLNTypeDO(xDOI);
            if (LNodeTypeDO == null)
            {
                return SCL_Template.Resources.TemplateResource.CheckDOName_ErrorTemplate; 
            }

            XmlNode xpLN = LNodeTypeDO.ParentNode;
            bool ItDo_MandatoryDO = false;
            string Name = null;

            // With an empty NewName the check uses the current name. Either name matching a
            // mandatory entry blocks the change, so "Mod" can neither be renamed nor be the target
            // of a rename.
            if (NewName == "") Name = DOIName; else Name = NewName;
            // проверка mandatory DO
            string[] DOMandatoryList = null;
            // The LNodeType's lnClass decides the mandatory list: for LPHD that is PhyNam,
            // PhyHealth and Proxy; for every other class it is Mod, Beh, Health and NamPlt.
            if (BaseICD.GetAttrib(xpLN, "lnClass") == "LPHD")
            {
                DOMandatoryList = DO_LPHD_MandatoryList;
            }
            else
            {
                DOMandatoryList = DO_MandatoryList;
            }
            foreach (string item in DOMandatoryList)
            {
                if (item == Name || item == DOIName) { ItDo_MandatoryDO = true; Name = item; break; }
            }
            if (ItDo_MandatoryDO) return string.Format(SCL_Template.Resources.TemplateResource.CheckDOName_IsMandatory ,Name);

            // An empty NewName means the DO is being deleted or checked for reuse, so the result
            // depends on how many LNs share the type and on the user's answer.
            if (NewName == "")
            {
                if (ForDelete)
                    return CheckLNCount(xDOI, "delete", ShowDialog);
                else
                    return CheckLNCount(xDOI, "rename", ShowDialog);
            }
            else
            {
                XmlNode xNewDO = null;
                try
                {
                    // A rename to a name that already exists as a DO in the same LNodeType is
                    // refused with the duplicate-name message.
                    xNewDO = xpLN.SelectSingleNode("scl:DO[@name='" + NewName + "']"
                        , this.IcdNsMgr);
                }
                catch
                {
                }
                if (xNewDO != null) return SCL_Template.Resources.TemplateResource.CheckDOName_ErrorDouble; 
            }
            return "";
        }

        /// <summary>
        /// Аннулирование з'вязків
        /// </summary>
        /// <param name="xDO">Кандидат на перейменування або видалення</param>
        /// <param name="Operation"></param>
        /// <returns></returns>
        public string CheckLNCount(XmlNode xDO, string Operation, bool ShowDialog)
        {
            // Counts the LNs of the current IED with the same lnClass and lnType as the DO's
            // parent. Because the change acts on the shared type, the user is warned when others
            // are affected. "" means go ahead and ExitInfo means the user declined.
            string lnClass = BaseICD.GetAttrib(xDO.ParentNode, "lnClass");
            string lnType = BaseICD.GetAttrib(xDO.ParentNode, "lnType");
            string sLn = "scl:LN";
            if (lnClass == "LLN0")
            {
                sLn += "0";
            }
            XmlNodeList LNs = null;
            try
            {
                // Like the other type-wide edits, the search spans every LDevice of the current
                // IED, and LLN0 is searched as LN0 elements.
                LNs = this.IcdShort.SelectNodes(Path_LDevice + "/" + sLn + "[@lnType='" + lnType
                    + "' and @lnClass='" + lnClass + "']"
                        , this.IcdNsMgr);
            }
            catch
            {
            }
            // Several LNs share the type: the message names each one as device\LN between an
            // operation-specific header and footer. An Operation other than rename, restore or
            // delete gets no header or footer.
            if (LNs != null && LNs.Count > 1)
            {
                string info = "";
                if (Operation == "rename")
                    info = SCL_Template.Resources.TemplateResource.CheckDOName_RenameList_1;
                else if (Operation == "restore")
                    info = SCL_Template.Resources.TemplateResource.CheckDOName_AddList_1;
                else if (Operation == "delete")
                    info = SCL_Template.Resources.TemplateResource.CheckDOName_DelList1;
                foreach (XmlNode LN in LNs)
                {
                    info = info + "\n" + BaseICD.Device_NameForView(LN.ParentNode) + "\\" + BaseICD.LN_NameForView(LN);
                }
                if (Operation == "rename")
                    info = info + "\n" + SCL_Template.Resources.TemplateResource.CheckDOName_RenameList_2;
                else if (Operation == "restore")
                    info = info + "\n" + SCL_Template.Resources.TemplateResource.CheckDOName_AddList_2;
                else if (Operation == "delete")
                    info = info + "\n" + SCL_Template.Resources.TemplateResource.CheckDOName_DelList2;
                // The dialog is skipped when ShowDialog is false, and then the check passes.
                if (ShowDialog && !ShowYesNo(info)) return ExitInfo;
            }
            else if (LNs != null && LNs.Count == 1)
            {
                // A single LN with this type needs no warning for a rename; restore and delete
                // still ask a simple question.
                if (Operation == "rename") return "";
                string info = "";
                if (Operation == "restore")
                    info = SCL_Template.Resources.TemplateResource.Dlg_DO_Add;
                else if (Operation == "delete")
                    info = Resources.TemplateResource.Dlg_DO_Remove;
                if (ShowDialog && !ShowYesNo(info)) return ExitInfo;
            }
            return "";
        }

        /// <summary>
        /// Сигнал используется в Dataset в объекте instance объекта LN
        /// </summary>
        /// <param name="xDO"></param>
        /// <returns></returns>
        public bool DataSetsHaveDO(XmlNode xDO)
        {
            // Looks only at datasets inside the DO's own LN and matches on doName, so a reference
            // from a dataset in another LN is not detected.
            if (xDO == null) return false;
            string DOName = BaseICD.GetAttrib(xDO, "name");
            XmlNode xLN = xDO.ParentNode;
            XmlNode FCDA = xLN.SelectSingleNode("scl:DataSet/scl:FCDA[@doName='" + DOName + "']", this.IcdNsMgr);
            // DO используется
            return FCDA != null;
        }

        public XmlNode Enum_CtlModel()
        {
            XmlNode xCtlModel = null;
            try
            {
                // The ctlModel and sboClass enumerations are looked up by their fixed ids in the
                // detached templates; null if the file lacks them.
                xCtlModel = this.DataTypeNode.SelectSingleNode("/scl:EnumType[@id='ctlModel']"
                    , this.IcdNsMgr);
            }
            catch
            {
            }
            return xCtlModel;
        }

        public XmlNode Enum_SboClass()
        {
            XmlNode xSboClass = null;
            try
            {
                xSboClass = this.DataTypeNode.SelectSingleNode("/scl:EnumType[@id='sboClass']"
                    , this.IcdNsMgr);
            }
            catch
            {
            }
            return xSboClass;
        }

        public string GetEdition(ref string sVersion, ref string sRevision, ref string sRestrictionList)
        {
            // Defaults describe a first-edition file: edition "1", version "2003", no revision and
            // no restriction list. Only version "2007" with revision "B" (compared after Trim and
            // ToUpper, so " b" counts) yields edition "2".
            string sEdition = "1";
            sVersion = "2003";
            sRevision = "";
            sRestrictionList = "";

            XmlNode SCL = null;
            try
            {
                SCL = IcdShort.SelectSingleNode("/scl:SCL", IcdNsMgr);
            }
            catch
            {
            }
            if (SCL != null)
            {
                // если атрибуты не введены, по умолчанию: 2003
                XmlAttribute a_version = (XmlAttribute)SCL.Attributes.GetNamedItem("version");
                if (a_version != null) sVersion = a_version.Value.Trim();
                // если атрибуты не введены, по умолчанию: после 2003
                XmlAttribute a_revision = (XmlAttribute)SCL.Attributes.GetNamedItem("revision");
                if (a_revision != null) sRevision = a_revision.Value.Trim().ToUpper();

                if (sVersion == "2007" && sRevision == "B")
                    sEdition = "2";

                // The text of an SCL-level Private element of type STRICTLY_LIMITED_EDITION is
                // returned trimmed as the restriction list.
                XmlNode Private = SCL.SelectSingleNode("scl:Private[@type='STRICTLY_LIMITED_EDITION']", IcdNsMgr);
                if (Private != null)
                    sRestrictionList = Private.InnerText.Trim();
            }
            return sEdition;
        }

        // 1,2003: нет аттрибутов в SCL    
        // 2007-A: No revision attribute = A -> revision = "A" = default
        // 2007-B: revision = "B"
        public string Edition
        {
            get
            {
                // Reads the edition and discards version, revision and restriction list, so the
                // result is "1" or "2".
                string sVersion = "";
                string sRevision = "";
                string sRestrictionList = "";
                return GetEdition(ref sVersion, ref sRevision, ref sRestrictionList);
            }

            set // 1 или 2
            {
                // Секция SCL
                XmlNode SCL = null;
                try
                {
                    SCL = this.IcdShort.SelectSingleNode("/scl:SCL", this.IcdNsMgr);
                }
                catch { };

                if (SCL != null)
                {
                    // Any value other than "2" is treated as edition 1 and removes the version and
                    // revision attributes instead of writing "2003".
                    if (value == "2")
                    {
                        SetAttrib(SCL, "version", "2007");
                        SetAttrib(SCL, "revision", "B");
                    }
                    else
                    {
                        ClearEdition(SCL, "revision", "version");
                    }
                    IsChange = true;
                }

                // Секция IED, родитель для секции Private (если есть)
                XmlNodeList IED = null;
                try
                {
                    IED = this.IcdShort.SelectNodes("/scl:SCL/scl:IED", this.IcdNsMgr);
                }
                catch { };

                if (IED != null && IED.Count > 0)
                {
                    // Only the first IED in the document gets the originalScl attributes,
                    // whichever IED is current.
                    XmlNode xIED = IED[0];
                    if (value == "2")
                    {
                        SetAttrib(xIED, "originalSclRevision", "A"); // иначе будет ошибка верификации
                        SetAttrib(xIED, "originalSclVersion", "2007"); // иначе будет ошибка верификации
                    }
                    else
                    {
                        ClearEdition(xIED, "originalSclRevision", "originalSclVersion");
                    }
                    IsChange = true;
                }
            }
        }

        private void ClearEdition(XmlNode xNode, string sRevision, string sVersion)
        {
            // Removes each attribute only if it is present, so calling it on a node without them
            // does nothing.
            XmlAttribute revision = (XmlAttribute)xNode.Attributes.GetNamedItem(sRevision);
            XmlAttribute version = (XmlAttribute)xNode.Attributes.GetNamedItem(sVersion);
            if (version != null)
            {
                xNode.Attributes.Remove(version);
            }
            if (revision != null)
            {
                xNode.Attributes.Remove(revision);
            }
        }

        /// <summary>
        /// Опасно !!!: удаление выполняется для все lnClass в LDevice
        /// </summary>
        /// <param name="xDOI"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public int DeleteDO(XmlNode xDOI, ref string sMessage)
        {
            // Найти DO в lnClass в lnType
            XmlNode xLNodeTypeDO = this.FindLNTypeDO(xDOI);
            // The caller must pass a DOI whose DO exists in its LN's LNodeType, since the parent
            // of the found DO is read without a null check; lnClass and the type id come from that
            // LNodeType.
            string DoName = GetAttrib(xDOI, "name");
            string LnClass = GetAttrib(xLNodeTypeDO.ParentNode, "lnClass");
            string LnType = GetAttrib(xLNodeTypeDO.ParentNode, "id");
            string sLn = "scl:LN";
            if (LnClass == "LLN0")
            {
                sLn += "0";
            }

            // Удалить DOI во всех lnClass объекта LDevice. Удаляем ссылки DS для DOI
            XmlNodeList LNodes = this.IcdShort.SelectNodes(Path_LDevice + "/" + sLn + "[@lnType='" + LnType
                + "' and @lnClass='" + LnClass + "']"
                , this.IcdNsMgr);
            // The returned count is the number of LNs sharing the type, not the number of DOIs
            // removed, because the DO definition leaves all of them.
            int Count = LNodes.Count;
            foreach (XmlNode LNode in LNodes)
            {
                XmlNodeList DOIs = LNode.SelectNodes("scl:DOI[@name='" + DoName + "']", this.IcdNsMgr);
                foreach (XmlNode DOI in DOIs)
                {
                    sMessage += SCL_Template.Resources.TemplateResource.Log_Deleted + BaseICD.DOI_NameForView(xDOI) + BaseICD.LN_NameForView(LNode)
                        + BaseICD.Device_NameForView(LNode.ParentNode) + "\r\n";
                    // Removes the DOI and its FCDA references; a dataset left empty is removed
                    // along with the report controls that use it.
                    this.RemoveDOfromDS(DOI);
                }
            }

            // Удаление DO in DataTypeTemplates
            XmlNode LNodeType = this.GetLNTypeNode(LnType);
            // The DO definition is removed last, after the instances, so every DO entry with that
            // name leaves the LNodeType.
            if (LNodeType != null)
            {
                foreach (XmlNode DO in LNodeType.SelectNodes("scl:DO[@name='" + DoName + "']", this.IcdNsMgr))
                {
                    LNodeType.RemoveChild(DO);
                }
            }
            return Count;
        }

        public void RemoveDOfromDS(XmlNode xDOI)
        {
            // FCDAs are matched on doName only, so every attribute of the DO, in every dataset of
            // this LN, loses its reference.
            string DOName = BaseICD.GetAttrib(xDOI, "name");
            XmlNode xLN = xDOI.ParentNode;
            XmlNodeList DataSets = xLN.SelectNodes("scl:DataSet", this.IcdNsMgr);
            foreach (XmlNode DataSet in DataSets)
            {
                XmlNodeList FCDAlist = DataSet.SelectNodes("scl:FCDA", this.IcdNsMgr);
                foreach (XmlNode FCDA in FCDAlist)
                {
                    if (BaseICD.GetAttrib(FCDA, "doName") == DOName)
                    {
                        DataSet.RemoveChild(FCDA);
                    }
                }
                // A dataset with no child nodes left is removed, together with every ReportControl
                // of the same LN whose datSet names it, so no control points at a missing dataset.
                if (DataSet.ChildNodes.Count == 0)
                {
                    // remove ReportControl
                    XmlNodeList RCBlist = xLN.SelectNodes("scl:ReportControl", this.IcdNsMgr);
                    foreach (XmlNode RCB in RCBlist)
                    {
                        if (BaseICD.GetAttrib(RCB, "datSet") == BaseICD.GetAttrib(DataSet, "name"))
                        {
                            xLN.RemoveChild(RCB);
                        }
                    }
                    // Dataset delete
                    xLN.RemoveChild(DataSet);
                }
            }
            // DOI delete
            xLN.RemoveChild(xDOI);
        }
        /// <summary>
        /// Find and replace
        /// </summary>
        /// <param name="xDO"></param>
        /// <param name="xTplLNode"></param>
        /// <returns></returns>
        public bool AddDOtoDS(XmlNode xDO, XmlNode xTplLNode)
        {
            // Copies the template LN's dataset membership for one new DO into the user LN. Missing
            // datasets are created, each FCDA is placed in template order, and missing report
            // controls are copied. The result is true if the template referenced the DO at least
            // once.
            bool bAdd = false;

            string sDoName = BaseICD.GetAttrib(xDO, "name");
            XmlNode xLN = xDO.ParentNode;
            XmlNodeList Secondlist_FCDAs = xTplLNode.SelectNodes("scl:DataSet/scl:FCDA[@doName='" + sDoName + "']"
                , this.IcdNsMgr);
            foreach (XmlNode Second_FCDA in Secondlist_FCDAs)
            {
                string sSecondDSname = BaseICD.GetAttrib(Second_FCDA.ParentNode, "name");
                string sSecondNextDoName;

                XmlNode FirstDataSet = xLN.SelectSingleNode("scl:DataSet[@name='" + sSecondDSname + "']"
                    , IcdNsMgr);
                // A missing dataset is imported shallowly, which keeps its attributes but not its
                // FCDAs, and is placed at the start of the LN.
                if (FirstDataSet == null)
                {
                    FirstDataSet = this.IcdShort.ImportNode(Second_FCDA.ParentNode, false);
                    xLN.InsertBefore(FirstDataSet, xLN.FirstChild);
                }
                // Find Position in FirstDataSet
                XmlNode NextSecondFCDA = Second_FCDA.NextSibling;

                // The FCDA that follows in the template gives the position; for the last FCDA
                // there is no sibling, GetAttrib returns "", and the new FCDA is appended.
                sSecondNextDoName = BaseICD.GetAttrib(NextSecondFCDA, "doName");
                XmlNode FirstFCDA = this.IcdShort.ImportNode(Second_FCDA, false);

                NextSecondFCDA = null;
                try
                {
                    NextSecondFCDA = FirstDataSet.SelectSingleNode("scl:FCDA[@doName='" + sSecondNextDoName + "']", this.IcdNsMgr);
                }
                catch { }
                // Example: template order A, B, C and user dataset A, C; adding B finds C as B's
                // template successor and inserts B before C.
                if (NextSecondFCDA == null)
                {
                    FirstDataSet.AppendChild(FirstFCDA);
                }
                else
                {
                    FirstDataSet.InsertBefore(FirstFCDA, NextSecondFCDA);
                }

                // add ReportControl
                XmlNode FirstReport = xLN.SelectSingleNode("scl:ReportControl[@datSet='" + sSecondDSname + "']",
                    this.IcdNsMgr);
                // An existing ReportControl for this dataset is kept unchanged; otherwise the
                // template's control is deep-copied and placed right after the dataset.
                if (FirstReport == null)
                {
                    XmlNode SecondReport = xTplLNode.SelectSingleNode("scl:ReportControl[@datSet='" + sSecondDSname + "']",
                    this.IcdNsMgr);
                    // A dataset with no ReportControl in the template, such as a GOOSE dataset,
                    // gets none.
                    if (SecondReport != null)
                    {
                        FirstReport = this.IcdShort.ImportNode(SecondReport, true);
                        xLN.InsertAfter(FirstReport, FirstDataSet);
                    }
                }
                bAdd = true;
            }
            return bAdd;
        }

        public bool SetDOTypeId(XmlNode xDO, string NewDOTypeId)
        {
            // Points the LNodeType's DO entry at another DOType id, which changes the type of
            // every LN using that LNodeType; false if the DO entry is missing.
            XmlNode xLNodeTypeDO = this.FindLNTypeDO(xDO);
            if (xLNodeTypeDO == null) return false;
            return SetAttrib(xLNodeTypeDO, "type", NewDOTypeId);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xDOI"></param>
        /// <param name="NewName"></param>
        /// <param name="sError"></param>
        /// <returns>Количество связей для dataset (f there is one, it's possible to replace old name)</returns>
        public int RenameDO(XmlNode xDOI, string NewName, ref string sError)
        {
            // The rename is checked with a dialog. A declined dialog returns 0 with no error text,
            // and any other check message returns -1 with that message in sError.
            sError = this.CheckDOName(xDOI, NewName, true);
            if (sError == ExitInfo) { sError = ""; return 0; }
            if (sError != "") return -1;

            string DOIName = GetAttrib(xDOI, "name");

            XmlNode xLNodeTypeDO = this.FindLNTypeDO(xDOI);
            // Change  of Template
            if (!SetAttrib(xLNodeTypeDO, "name", NewName))
            {
                sError = SCL_Template.Resources.TemplateResource.CheckDOName_ErrorTemplateChange;
                return -1;
            }


            // Once the template DO is renamed, every LN or LN0 of the same type in the current IED
            // must follow, or its DOIs and FCDAs would point at a DO that no longer exists.
            string LnClass = GetAttrib(xLNodeTypeDO.ParentNode, "lnClass");
            string LnType = GetAttrib(xLNodeTypeDO.ParentNode, "id");

            string sLn = "scl:LN";
            if (LnClass == "LLN0")
            {
                sLn += "0";
            }

            // Change dataset for same lnType and lnClass
            // Using XPathNavigator because requirement to check
            // whether a predecessor exists before using GetAttribute and SetValue methods.
            // In the case of the XmlNode API, attempting to get and set node properties that do not exist,
            // such as the PreviousSibling node or a namespace node, raises an exception.
            XPathNodeIterator LNodes = IcdShort.CreateNavigator().Select(this.Path_LDevice + "/" + sLn + "[@lnType='" + LnType
                + "' and @lnClass='" + LnClass + "']"
                , this.IcdNsMgr);
            // Returns the number of LNs sharing the type. FCDA doName and DOI name are rewritten
            // in each of them, while FCDAs in other LNs are left unchanged.
            int Count = LNodes.Count;
            foreach (XPathNavigator LNode in LNodes)
            {
                foreach (XPathNavigator FCD_DO in LNode.Select("scl:DataSet/scl:FCDA[@doName='"
                    + DOIName + "']", this.IcdNsMgr))
                {
                    // MoveToAttribute moves the navigator onto the attribute so SetValue replaces
                    // the attribute value; it returns false when the attribute is absent.
                    if (FCD_DO.MoveToAttribute("doName", string.Empty))
                    {
                        FCD_DO.SetValue(NewName);
                    }
                }
                foreach (XPathNavigator DOI in LNode.Select("scl:DOI[@name='" + DOIName + "']",
                    this.IcdNsMgr))
                {
                    if (DOI.MoveToAttribute("name", string.Empty))
                    {
                        DOI.SetValue(NewName);
                    }
                }
            }
            return Count;
        }
        /// <summary>
        /// Add new DO
        /// </summary>
        /// <param name="xLN"></param>
        /// <param name="xTemplDOI"></param>
        /// <param name="TemplateDoc"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public int AddDO(XmlNode xLN, ref XmlNode xTemplDOI, BaseICD TemplateDoc, ref string sMessage)
        {
            // Adds a DO taken from a template ICD. If the user LNodeType already defines the DO,
            // only this LN gets the DOI and 1 is returned. Otherwise the DO definition is copied
            // first, every LN of that type gets the DOI, and the LN count is returned, or -1 on a
            // template mismatch.
            string DoName = GetAttrib(xTemplDOI, "name");
            string lnType = GetAttrib(xLN, "lnType");
            // Add DO for template if not exist
            XmlNode xLNodeTypeDO = this.FindLNTypeDO(lnType, DoName);
            if (xLNodeTypeDO == null)
            {
                // Find LNodeType in UserDoc       
                XmlNode LNodeType = this.GetLNTypeNode(lnType);
                if (LNodeType == null)
                {
                    sMessage = SCL_Template.Resources.TemplateResource.CheckDOName_ErrorTemplate;
                    return -1; // не в шаблоне
                }

                // Search new DO in Template
                XmlNode TplDo = null;
                try
                {
                    // The template's detached types are queried with this document's namespace
                    // manager, so the template must use the same SCL namespace URI and must have
                    // an LNodeType with the same id.
                    TplDo = TemplateDoc.DataTypeNode.SelectSingleNode("/scl:LNodeType[@id='" + lnType
                        + "']/scl:DO[@name='" + DoName + "']", this.IcdNsMgr);
                }
                catch
                {
                }
                if (TplDo == null)
                {
                    sMessage = SCL_Template.Resources.TemplateResource.CheckDOName_ErrorTemplate;
                    return -1; // не в шаблоне
                }
                // Add DO
                // Insert new DO in UserDoc in good position
                XmlNode NewDo = this.IcdShort.ImportNode(TplDo, true);
                // The new DO goes before the DO that follows it in the template, if the user type
                // has that one; otherwise it is appended, keeping the template's DO order where
                // possible.
                XmlNode NextDo = TplDo.NextSibling;
                if (NextDo == null)
                {
                    LNodeType.AppendChild(NewDo);
                }
                else
                {
                    // NextDo in Template DataTypeTemplate => NewDo.Attr[name] = Attr in template
                    string NextDoName = GetAttrib(NextDo, "name");
                    NextDo = null;
                    try
                    {
                        NextDo = this.DataTypeNode.SelectSingleNode("/scl:LNodeType[@id='" + lnType
                            + "']/scl:DO[@name='" + NextDoName + "']", this.IcdNsMgr);
                    }
                    catch
                    {
                    }
                    if (NextDo == null)
                    {
                        LNodeType.AppendChild(NewDo);
                    }
                    else
                    {
                        LNodeType.InsertBefore(NewDo, NextDo);
                    }
                }
                string lnClass = GetAttrib(xLN, "lnClass");
                string sLn = "scl:LN";
                if (lnClass == "LLN0")
                {
                    sLn += "0";
                }
                XmlNodeList DOListForLNodes = null;
                try
                {
                    DOListForLNodes = this.IcdShort.SelectNodes(this.Path_LDevice + "/" + sLn
                        + "[@lnType='" + lnType
                        + "' and @lnClass='" + lnClass + "']"
                            , this.IcdNsMgr);
                }
                catch
                {
                }

                // Every LN sharing the type receives the DOI, because they share the new
                // definition. With a single match the passed LN is used directly, and each created
                // DOI is logged.
                int Count = DOListForLNodes.Count;
                if (Count == 1)
                {
                    this.CreateDOIfromTemplate(ref xTemplDOI, TemplateDoc, xLN);
                    sMessage += SCL_Template.Resources.TemplateResource.Log_Added + DOI_NameForView(xTemplDOI) + BaseICD.LN_NameForView(xLN)
                        + BaseICD.Device_NameForView(xLN.ParentNode) + "\r\n";
                }
                else
                {
                    foreach (XmlNode xpLn in DOListForLNodes)
                    {
                        this.CreateDOIfromTemplate(ref xTemplDOI, TemplateDoc, xpLn);
                        sMessage += SCL_Template.Resources.TemplateResource.Log_Added + DOI_NameForView(xTemplDOI) + BaseICD.LN_NameForView(xpLn)
                            + BaseICD.Device_NameForView(xpLn.ParentNode) + "\r\n";
                    }
                }
                return Count;
            }
            // else Add DO In DOI
            this.CreateDOIfromTemplate(ref xTemplDOI, TemplateDoc, xLN);
            return 1;
        }
        /// <summary>
        /// Create DO in LN for dType in LnType and add to DataSets
        /// </summary>
        /// <param name="xTemplDOI"></param>
        /// <param name="TemplateDoc"></param>
        /// <param name="xpLN"></param>
        private void CreateDOIfromTemplate(ref XmlNode xTemplDOI, BaseICD TemplateDoc, XmlNode xpLN)
        {
            // The template LN is located by the user LN's parent device inst and the LN's own inst
            // and lnClass, so the template must have matching devices and LNs.
            XmlNode TplDevice = TemplateDoc.FindDevice(DeviceInst(xpLN.ParentNode));
            XmlNode TemplateLN = TemplateDoc.FindLNode(TplDevice, xpLN);
            XmlNode TemplateDOI = TemplateDoc.FindDOI(TemplateLN, xTemplDOI);

            // The ref parameter is replaced by the imported copy, so the caller's log line and
            // later steps refer to the DOI now in this document.
            xTemplDOI = this.IcdShort.ImportNode(TemplateDOI, true);
            // The DOI is placed before the user DOI named like its template successor; otherwise
            // it is appended, giving the template's DOI order where possible.
            XmlNode xpNextDOI = TemplateDOI.NextSibling;
            if (xpNextDOI == null)
            {
                xpLN.AppendChild(xTemplDOI);
            }
            else
            {
                // NextDo in Template  => NewDo.Attr[name] = Attr in template
                string NextDOIName = GetAttrib(xpNextDOI, "name");
                xpNextDOI = null;
                try
                {
                    xpNextDOI = xpLN.SelectSingleNode("scl:DOI[@name='" + NextDOIName + "']",
                        this.IcdNsMgr);
                }
                catch
                {
                }
                if (xpNextDOI == null)
                {
                    xpLN.AppendChild(xTemplDOI);
                }
                else
                {
                    xpLN.InsertBefore(xTemplDOI, xpNextDOI);
                }
            }
            // Dataset and report control membership is copied from the template LN once the DOI is
            // in place.
            this.AddDOtoDS(xTemplDOI, TemplateLN);
        }

        public XmlNode FindLNodeMMXU(XmlNode UserDevice, string LnInst)
        {
            XmlNode LNode = null;
            try
            {
                // Same as FindLNode but fixed to lnClass MMXU, matched only on LN elements of the
                // given device.
                LNode = UserDevice.SelectSingleNode("scl:LN[@inst='" + LnInst + "' and @lnClass='MMXU']"
                    , this.IcdNsMgr);
            }
            catch
            {
                return null;
            }
            return LNode;
        }

        public XmlNodeList FillServerMMXU(string LNodeType)
        {
            XmlNodeList list = null;
            XmlNode lNodeType = this.GetLNTypeNode(LNodeType);
            if (lNodeType == null) { return list; }
            // Returns null, not an empty list, when the LNodeType id is unknown.
            list = lNodeType.SelectNodes("scl:DO", this.IcdNsMgr);
            return list;
        }


        public List<XmlNode> FillServerYLTC(string LNodeType)
        {            
            List <XmlNode> list = new List<XmlNode>();           
            XmlNode lNodeType = this.GetLNTypeNode(LNodeType);
            if (lNodeType == null) { return list; }

            // Keeps the DO entries whose DOType has cdc "BSC"; an unknown LNodeType gives an empty
            // list.
            XmlNodeList xDOList = lNodeType.SelectNodes("scl:DO", this.IcdNsMgr);
            foreach (XmlNode xDO in xDOList)
            {
                string DO_type = GetAttrib(xDO, "type");
                XmlNode DOType = null;
                try
                {
                    DOType = this.DataTypeNode.SelectSingleNode("/scl:DOType[@id='" + DO_type
                        + "' and @cdc='BSC']", this.IcdNsMgr);
                }
                catch
                {
                }
                if (DOType != null)
                {
                    list.Add(xDO);                    
                }
            }
            return list;
        }


        public XmlNode xIsSelfGOOSE()
        {
            // Returns the GOOSE marker Private element under SCL, or null when the SCL root or the
            // marker is missing.
            XmlNode xSCL = this.IcdShort.SelectSingleNode("/scl:SCL", this.IcdNsMgr);
            if(xSCL != null)
                xSCL = xSCL.SelectSingleNode("scl:Private[@type='" + private_type_GOOSE_OUTGOING_WITH_MMS_PATH + "']", this.IcdNsMgr);
            return xSCL;
        }


        public void SetSelfGOOSE()
        {
            // Adds the marker at most once, as the first child of SCL, in the file's namespace.
            if (null != xIsSelfGOOSE())
                return;

            XmlNode xSCL = this.IcdShort.SelectSingleNode("/scl:SCL", this.IcdNsMgr);
            if (xSCL != null)
            {
                XmlNode xPrivate = this.IcdShort.CreateElement("Private", this.NameSpace);
                xSCL.InsertBefore(xPrivate, xSCL.FirstChild);
                SetAttrib(xPrivate, "type", private_type_GOOSE_OUTGOING_WITH_MMS_PATH);
            }            
        }

        /// <summary>
        /// Only GOOSE!!! EXTEND DA!!!
        /// struct for doType must be equal for all LN with same doType!!!
        /// </summary>
        /// <param name="sLDevice"></param>
        /// <param name="sLnClass"></param>
        /// <param name="sLnInst"></param>
        /// <param name="oGoObj"></param>
        /// <returns></returns>
        public string GetExtendedDoType(string sLDevice, string sLnClass, string sLnInst, ref GoObj_params oGoObj)
        {
            string result = "";
            // Finds the DOType of a GOOSE data object by device inst, LN inst and class, and the
            // DO name in oGoObj, then renders it with GetDoXml; any missing step gives "".
            XmlNode devNode = this.FindDevice(sLDevice);
            if (devNode != null)
            {
                XmlNode lnNode = this.FindLNode(devNode, sLnInst, sLnClass);
                if (lnNode != null)
                {
                    XmlNode lnTypeNode = this.FindLNTypeDO(GetAttrib(lnNode, "lnType"), oGoObj.DoName);
                    if (lnTypeNode != null)
                    {
                        XmlNode doTypeNode = this.GetDoTypeNode(GetAttrib(lnTypeNode, "type"));
                        if (doTypeNode != null)
                        {
                            result = this.GetDoXml(ref oGoObj, doTypeNode);
                        }
                    }
                }
            }
            return result;
        }

        public string GetDoXml(ref GoObj_params oGoObj, XmlNode xDoType)
        {
            // Builds a standalone DO element in a separate buffer document, so nothing is added to
            // IcdShort, and returns its XML text.
            XmlDocument xDoc = new XmlDocument();
            XmlNode xDo = xDoc.CreateElement("DO");
            xDoc.AppendChild(xDo);

            BaseICD.SetAttrib2(xDoc, xDo, "name", oGoObj.DoName);

            string SC = "cdc";
            BaseICD.SetAttrib2(xDoc, xDo, SC, GetAttrib(xDoType, SC));
            BaseICD.SetAttrib2(xDoc, xDo, "daName", oGoObj.DaName);            
            string bType = "";
            // With no DaName the whole DO is exported as a Struct, expanded recursively for the
            // functional constraint in oGoObj.fc.
            if (oGoObj.DaName == "")
            {                
               BaseICD.SetAttrib2(xDoc, xDo, "bType", "Struct");

                CreateExtendedDoNew(xDoc, xDo, xDoType, oGoObj.fc, ref bType);
            }
            else
            {               
                XmlNode daNode = null;

                // DaName is split at the first dot: "stVal" gives the DA "stVal"; "Oper.ctlVal"
                // gives the DA "Oper" and the BDA "ctlVal"; "pos." gives the DA "pos" with no BDA
                // name.
                int pp = oGoObj.DaName.IndexOf(".");
                string da_name = "";
                string bda_name = "";
                if (pp < 0)
                {
                    da_name = oGoObj.DaName;
                }
                else
                {
                    da_name = oGoObj.DaName.Substring(0, pp);
                    if (pp + 1 < oGoObj.DaName.Length)
                        bda_name = oGoObj.DaName.Substring(pp + 1, oGoObj.DaName.Length - pp - 1);
                }

                try
                {
                    daNode = xDoType.SelectSingleNode(string.Format("scl:DA[@name='{0}']", da_name), IcdNsMgr);
                }
                catch { }

                string daBType = GetAttrib(daNode, "bType");
                string daType = GetAttrib(daNode, "type");
                // An Enum DA, or a DA without a type reference, takes its own bType. A structured
                // DA takes the bType of the named BDA of its DAType, or of the DAType's first
                // child node when no BDA name was given.
                if ((daBType == "Enum") || (daType == ""))
                {
                    bType = daBType;
                }
                else
                {
                    XmlNode xDoNode = null;
                    try
                    {
                        xDoNode = DataTypeNode.SelectSingleNode("/scl:DAType[@id='" + daType + "']", IcdNsMgr);
                    }
                    catch { };
                    if (xDoNode != null)
                    {
                        XmlNode bdaNode = null;
                        try
                        {
                            if (bda_name != "")
                            { 
                                bdaNode = xDoNode.SelectSingleNode(
                                    string.Format("scl:BDA[@name='{0}']", bda_name), IcdNsMgr);
                            }
                            else
                            { 
                                bdaNode = xDoNode.ChildNodes[0];
                            }                            
                        }
                        catch { }
                        if (bdaNode != null)
                        {
                            bType = GetAttrib(bdaNode, "bType");
                        }
                    }
                }

                BaseICD.SetAttrib2(xDoc, xDo, "bType", bType);
                BaseICD.SetAttrib2(xDoc, xDo, "dchg", "true");

 
                // Only this branch writes the basic type back into oGoObj; in the Struct branch
                // oGoObj.bType is left as it was.
                oGoObj.bType = bType;
                
            }

            return xDoc.DocumentElement.OuterXml;
        }

        private void CreateExtendedDoNew(XmlDocument xBufDoc, XmlNode xDo_NEW, XmlNode xDoType, string fc, ref string sCommonBType)
        {
            // Copies the child elements of a DOType or DAType into the buffer by element name and
            // name attribute, recursing into SDOs and Struct DAs. The first leaf kept sets
            // sCommonBType and gets dchg="true".
            bool bSDO_added = false;
            foreach (XmlNode xNode in xDoType.ChildNodes)
            {
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    XmlNode xDA_Old = xBufDoc.CreateElement(xNode.Name);
                    BaseICD.SetAttrib2(xBufDoc, xDA_Old, "name", GetAttrib(xNode, "name"));
                    if (xNode.Name == "SDO")
                    {
                        // Only the first SDO of a given type node is copied and expanded; each
                        // later SDO element is skipped entirely.
                        if (bSDO_added)
                            continue;

                        bSDO_added = true;
                        BaseICD.SetAttrib2(xBufDoc, xDA_Old, "bType", "Struct");

                        XmlNode xSdoType = this.GetDoTypeNode(GetAttrib(xNode, "type"));
                        this.CreateExtendedDoNew(xBufDoc, xDA_Old, xSdoType, fc, ref sCommonBType);
                    }
                    else
                    {
                        string xDA_fc = BaseICD.GetAttrib(xNode, "fc");
                        // DAs with a different functional constraint are dropped. The DA's fc is
                        // upper-cased but the parameter is not, so fc must be passed in upper
                        // case, for example "ST". BDAs have no fc and are kept.
                        if ((xDA_fc != "") && (xDA_fc.ToUpper() != fc))
                            continue;

                        string xDA_Type = GetAttrib(xNode, "bType");
                        BaseICD.SetAttrib2(xBufDoc, xDA_Old, "bType", xDA_Type);

                        // Struct-typed elements are expanded through their DAType; an unknown
                        // DAType leaves the element empty but still appended.
                        if (xDA_Type.ToUpper() == "STRUCT")
                        {
                            XmlNode xDaType = GetDaTypeNode(GetAttrib(xNode, "type"));
                            if (xDaType != null)
                                this.CreateExtendedDoNew(xBufDoc, xDA_Old, xDaType, fc, ref sCommonBType);

                        }
                        else if (sCommonBType == "")
                        {
                            // Only the first leaf in document order, across the whole recursion,
                            // is marked for data change and sets the common type, since
                            // sCommonBType is shared by reference.
                            sCommonBType = xDA_Type;
                            BaseICD.SetAttrib2(xBufDoc, xDA_Old, "dchg", "true");
                        }
                    }

                    xDo_NEW.AppendChild(xDA_Old);
                }
            }
        }

        

        public List<DoTypeForGooseObject> GetDoTypeList()
        {
            List<DoTypeForGooseObject> list = new List<DoTypeForGooseObject>();
                        
            XmlNodeList xDoTypeList = null;
            try
            {
                // Lists the DOTypes with at least one DA of fc ST or MX, recording the fc of the
                // first such DA; the others cannot be GOOSE objects here.
                xDoTypeList = this.DataTypeNode.SelectNodes("/scl:DOType", this.IcdNsMgr);
            }
            catch
            { }
            foreach (XmlNode xDoType in xDoTypeList)
            {
                XmlNode xDA = null;
                try
                {
                    xDA = xDoType.SelectSingleNode("scl:DA[@fc='ST' or @fc='MX']", this.IcdNsMgr);
                }
                catch
                { }
                if (xDA != null)
                {
                    DoTypeForGooseObject dt = new DoTypeForGooseObject();
                    dt.id = BaseICD.GetAttrib(xDoType, "id");
                    dt.cdc = BaseICD.GetAttrib(xDoType, "cdc");
                    dt.desc = BaseICD.GetAttrib(xDoType, "desc");
                    dt.fc = BaseICD.GetAttrib(xDA, "fc");
                    dt.DoTypeNode = xDoType;

                    list.Add(dt);
                }
            }
            return list;
        }

        #region GSE LGOS
        /// <summary>
        /// Вообще ошибки маловероятны !!!!
        /// </summary>
        /// <param name="instNumber"></param>
        public void AddLGOS(int instNumber)
        {
            // Adds LGOS number instNumber to the first LDevice unless it already exists. It copies
            // the LN from LGOS_Template, places it after the previous number if that one exists,
            // renumbers it, then adds any missing types.
            XmlNode LGOSinst = FindLGOSinst(instNumber);
            if (LGOSinst != null)
            {
                return;               
            }

            LGOS_Template template = new LGOS_Template();
            template.Init();
            XmlNode tpl_LNode = template.GetLnTemplate();
            XmlNode tpl_Types = template.DataTypeNode;

            XmlNode lnode = this.IcdShort.ImportNode(tpl_LNode, true);

            // Instance 1, or any number whose predecessor is missing, is appended at the end of
            // the first LDevice.
            if (instNumber == 1)
            {
                DeviceList[0].AppendChild(lnode);
            }
            else
            {
                XmlNode prevLGOS = FindLGOSinst(instNumber - 1);
                if (prevLGOS == null)
                {
                    DeviceList[0].AppendChild(lnode);
                }
                else
                {
                    DeviceList[0].InsertAfter(lnode, prevLGOS);
                }
            }

            // The template LN carries its own inst; renumbering sets inst, the FCDA lnInst values
            // and the sAddr bits to the requested number.
            SetNewInstNumber_LGOS(lnode, instNumber);

            // добавляем необходимые типы в DataTypes
            AddLGOSTypes(tpl_Types);
        }

        private XmlNode FindLGOSinst(int instNumber)
        {
            XmlNode xLGOS = null;
            try
            {
                // Searches only the first cached LDevice; the other LDevices are not checked for
                // LGOS nodes.
                xLGOS = DeviceList[0].SelectSingleNode(this.FiltrForLGOS(instNumber)
                     , this.IcdNsMgr);
            }
            catch { }

            return xLGOS;
        }

        private XmlNodeList GetLGOSlist()
        {
            XmlNodeList xList = null;
            try
            {
                xList = DeviceList[0].SelectNodes(this.FiltrForLGOS(0)
                     , this.IcdNsMgr);
            }
            catch { }

            return xList;
        }

        private void AddLGOSTypes(XmlNode xTplTypes)
        {
            // Does nothing when the file has no types loaded. Otherwise each template type with no
            // same-kind element of the same id is imported and placed after the last existing
            // element of that kind, or appended if there is none.
            if ((DataTypeNode == null) || (DataTypeNode.ChildNodes.Count == 0))
                return;

            foreach (XmlNode xTypeNode in xTplTypes.ChildNodes)
            {
                string typeName = xTypeNode.Name;

                
                XmlNode xSrc = null;
                try
                {
                    xSrc = this.DataTypeNode.SelectSingleNode("/scl:" + typeName + "[@id='" + GetAttrib(xTypeNode, "id") + "']",
                         this.IcdNsMgr);
                }
                catch { };

                if (xSrc == null)
                {
                    XmlNode xDst = this.IcdShort.ImportNode(xTypeNode, true);
                    XmlNodeList list = null;
                    try
                    {
                        list = this.DataTypeNode.SelectNodes("/scl:" + typeName,
                         this.IcdNsMgr);
                    }
                    catch { }
                    if (list == null || list.Count == 0)
                    {
                        DataTypeNode.AppendChild(xDst);
                    }
                    else
                    {
                        DataTypeNode.InsertAfter(xDst, list[list.Count - 1]);
                    }
                }

            }

        }

        public void RemoveLGOS(int instNumber)
        {

            // Removing an absent number does nothing. After a removal, each LGOS numbered at or
            // above the removed one moves down by one: with 1 to 4, removing 2 turns 3 into 2 and
            // 4 into 3.
            XmlNode LGOSinst = this.FindLGOSinst(instNumber);
            if (LGOSinst == null)
            {
                return;
            }
            DeviceList[0].RemoveChild(LGOSinst);

            
            XmlNodeList LGOS_List = GetLGOSlist();          
            int num;
            // An LGOS with an empty or non-numeric inst makes Convert.ToInt32 throw a
            // FormatException here.
            foreach (XmlNode xLNode in LGOS_List)
            {
                num = Convert.ToInt32(GetAttrib(xLNode, "inst"));
                if (num >= instNumber)
                {
                    SetNewInstNumber_LGOS(xLNode, num - 1);
                }
            }
        }

        private string FiltrForLGOS(int instNumber)
        {
            // instNumber 3 gives "scl:LN[@lnClass='LGOS' and @inst='3']"; 0 or a negative number
            // gives every LGOS.
            string res = "scl:LN[@lnClass='LGOS'";
            if (instNumber > 0)
                res = res + " and @inst='" + Convert.ToString(instNumber) + "'";
            res = res + "]";
            return res;
        }

        private void SetNewInstNumber_LGOS(XmlNode xLNode, int newInstNumber)
        {
            string newInst = Convert.ToString(newInstNumber);

            // Rewrites inst, then the lnInst of every FCDA in the LN's own datasets, then the
            // sAddr of St.stVal.
            SetAttrib(xLNode, "inst", newInst);

            XmlNodeList list = null;
            try
            {
                list = xLNode.SelectNodes("scl:DataSet/scl:FCDA", this.IcdNsMgr);
            }
            catch { }
            if (list != null)
            {
                foreach (XmlNode node in list)
                {
                    SetAttrib(node, "lnInst", newInst);
                }
            }

            XmlNode publishAttr = null;
            try
            {
                publishAttr = xLNode.SelectSingleNode("scl:DOI[@name='St']/scl:DAI[@name='stVal']", this.IcdNsMgr);
            }
            catch { }
            if (publishAttr == null)
                return;


            // sAddr is a ';'-separated list that needs at least six fields; field 5 is parsed as a
            // decimal UInt16, so a value above 65535 throws. With fewer fields, inst and FCDAs
            // still change but sAddr stays.
            string sAddr = GetAttrib(publishAttr, "sAddr");
            string[] aSaddr = sAddr.Split(';');
            if (aSaddr.Length < 6)
                return;
            // Mask 60 covers bits 2 to 5, which get (inst - 1) << 2. For inst 3 and field "4100":
            // 4100 & ~60 = 4096, then 4096 | 8 = 4104. Inst 17 gives 64 & 60 = 0, the same bits as
            // inst 1.
            uint mask = 60;
            uint AppID = Convert.ToUInt16(aSaddr[5].Trim(), 10);
            AppID &= ~mask;
            AppID |= ((uint)(newInstNumber - 1) << 2) & mask;
            aSaddr[5] = Convert.ToString(AppID);
            sAddr = String.Join(";", aSaddr);
            SetAttrib(publishAttr, "sAddr", sAddr);
        }

        public int LGOSCount()
        {
            return GetLGOSlist().Count;
        }

        public void LGOStoGoSub(int goSubCount)
        {
            // Makes the LGOS count equal goSubCount. Surplus instances are removed from the
            // highest number down, so no renumbering is needed; missing ones are added from
            // count+1 upward. Going from 4 to 2 removes 4 and then 3.
            int LgosCnt = this.LGOSCount();
            if (LgosCnt > goSubCount)
            {
                for (int i = LgosCnt; i > goSubCount; i--)
                {
                    RemoveLGOS(i);
                }
            }
            else
            {
                for (int i = LgosCnt + 1; i <= goSubCount; i++)
                {
                    AddLGOS(i);
                }
            }
        }
        #endregion

    }
}
