/*
 * Edits GOOSE control blocks in an SCL document held by a BaseICD. Init collects the GSE entries
 * under the IED's ConnectedAP into GseList, and the lookup, fill, save, create and remove methods
 * walk that list. A block spans three linked nodes: the GSE address entry, the GSEControl under
 * the device's LN0 (joined by ldInst and cbName), and the DataSet that GSEControl names through
 * datSet. FillGoCB copies these into a GoCB, and SaveGoCB writes them back. An optional WCGOOSE
 * store keeps a per-block activate flag, and save, create and remove end with RefreshActivate to
 * store the combined flag. Init must run before the other members, and CreateGoCB and RemoveGoCB
 * call it again so GseList matches the DOM.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SCL_Template
{
    public class GooseControlBlocks
    {
        /// <summary>
        /// Upper bound of the MAC suffix search in CreateGoCB; suffixes 1 up to this value are
        /// tried.
        /// </summary>
        public readonly int BlocksMaxCount = 4;

        /// <summary>
        /// GSE nodes under the current IED's ConnectedAP; null until Init finds them, and rebuilt
        /// by Init after a block is created or removed.
        /// </summary>
        public XmlNodeList GseList;

        private BaseICD Icd;

        /// <summary>
        /// Optional store of per-block activate flags; when null, FillGoCB marks blocks active and
        /// RefreshActivate does nothing.
        /// </summary>
        private WCGOOSE WcGoose;

        // DataBase Path - Template
        private readonly string Path_MacAddress = "scl:Address/scl:P[@type='MAC-Address']";
        /// <summary>
        /// These three paths are relative to the Address node: callers first locate MAC-Address
        /// from the GSE node, then use its parent for APPID and the VLAN values.
        /// </summary>
        private readonly string Path_AppId = "scl:P[@type='APPID']";
        private readonly string Path_VLanPrior = "scl:P[@type='VLAN-PRIORITY']";
        private readonly string Path_VlanId = "scl:P[@type='VLAN-ID']";

        /// <summary>
        /// Templates carry BaseICD.IDE_NAME_FILTR as a placeholder for the IED predicate; the
        /// ConnectedAP template ends in a slash so callers can append a child step directly.
        /// </summary>
        private readonly string Path_ConnectedAP_tpl = "/scl:SCL/scl:Communication/scl:SubNetwork/scl:ConnectedAP" + BaseICD.IDE_NAME_FILTR + "/";
        private readonly string Path_Services_tpl = "/scl:SCL/scl:IED" + BaseICD.IDE_NAME_FILTR + "/scl:Services";

        /// <summary>
        /// After the IED placeholder is replaced, {0} is filled with an ldInst through
        /// string.Format.
        /// </summary>
        private readonly string Path_DevGSE_tpl = "/scl:SCL/scl:IED" + BaseICD.IDE_NAME_FILTR + "/scl:AccessPoint/scl:Server/scl:LDevice[@inst='{0}']/scl:LN0/scl:GSEControl";

        public GooseControlBlocks()
        {
            GseList = null;
            Icd = null;
            WcGoose = null;
        }
                
        private string GetPathForIed(string tpl, string IedAttr)
        {
            if (Icd.MiltiIEDList.Count == 0)
            { return (tpl.Replace(BaseICD.IDE_NAME_FILTR, "")); }

            return (tpl.Replace(BaseICD.IDE_NAME_FILTR, string.Format("[@{0}='{1}']", IedAttr, Icd.IED.Name)));
        }

        /// <summary>
        /// ConnectedAP identifies its IED by iedName, while the Services and LDevice paths go
        /// through the IED element's own name attribute.
        /// </summary>
        private String Path_ConnectedAP
        {
            get { return (GetPathForIed(Path_ConnectedAP_tpl, "iedName")); }
        }

        private String Path_Services
        {
            get { return (GetPathForIed(Path_Services_tpl, "name")); }
        }

        private String Path_DevGSE
        {
            get { return (GetPathForIed(Path_DevGSE_tpl, "name")); }
        }

        /// <summary>
        /// GseList is cleared before the query, so a missing document or a failing select leaves it
        /// null; any exception from the select is swallowed.
        /// </summary>
        public void Init(BaseICD AIcd)
        {
            GseList = null;
            Icd = AIcd;
            try
            {
                if ((Icd != null) &&
                    (Icd.IcdShort != null))
                {
                    GseList = Icd.IcdShort.SelectNodes(Path_ConnectedAP + "scl:GSE", Icd.IcdNsMgr);
                }
            }
            catch { }
        }

        /// <summary>
        /// Attaches the activate-flag store that RefreshActivate, FillGoCB, SaveGoCB, CreateGoCB
        /// and RemoveGoCB consult.
        /// </summary>
        public void InitWcf(WCGOOSE AWcGoose)
        {
            WcGoose = AWcGoose;
        }

        /// <summary>
        /// Computes one overall flag and saves it even when false. It is true if any GSE has no
        /// store entry or an activated one; otherwise it is true if any subscriber is activated.
        /// Example: two blocks both stored with activate false and one active subscriber give true.
        /// </summary>
        public void RefreshActivate()
        {
            if (WcGoose == null)
            { return; }

            Boolean Activate = false;

            foreach (System.Xml.XmlNode GSE in GseList)
            {
                XmlNode GSE_WC = WcGoose.GetGSE(
                    BaseICD.GetAttrib(GSE, "ldInst"),
                    BaseICD.GetAttrib(GSE, "cbName"));
                // A block that is missing from the store counts as active, which matches the
                // default that FillGoCB gives without a store entry.
                if ( (GSE_WC == null) ||
                     (WcGoose.GetAttrib_Bool(GSE_WC, "activate")) )
                {
                    Activate = true;
                    break;
                }
            }
            // Subscribers are consulted only when no block turned out active.
            if (!Activate)
            {
                foreach (GooseSubscriber Sub in WcGoose.GoSubList)
                {
                    if (WcGoose.GetAttrib_Bool(Sub.xSubscriber, "activate"))
                    {
                        Activate = true;
                        break;
                    }
                }
            }
            WcGoose.SaveActivate(Activate);
        }

        /// <summary>
        /// Display names take the form 'cbName [ldInst]', which GetGoCB parses back.
        /// </summary>
        public List<string> GetGseList()
        {
            List<string> GseNames = new List<string>();

            foreach (System.Xml.XmlNode GSE in GseList)
            { GseNames.Add(GetGseViewName(BaseICD.GetAttrib(GSE, "cbName"),
                                          BaseICD.GetAttrib(GSE, "ldInst"))); }

            return(GseNames);
        }

        /// <summary>
        /// Returns the GSEControl nodes under the named device's LN0 for the current IED, not GSE
        /// entries from the ConnectedAP.
        /// </summary>
        public XmlNodeList GetGseListForDevice(string sDevice)
        {
            return (Icd.IcdShort.SelectNodes(string.Format(Path_DevGSE, sDevice), Icd.IcdNsMgr));
        }

        public string GetGseViewName(string GseName, string DeviceName)
        { return (GseName + " [" + DeviceName + "]"); }

        /// <summary>
        /// Parses the 'cbName [ldInst]' form, so 'CB1 [LD0]' yields CB1 and LD0. Returns null when
        /// '[' sits before index 2, when either part is empty, or when no GSE in GseList matches
        /// both the name and the device.
        /// </summary>
        public System.Xml.XmlNode GetGoCB(string GseViewName)
        {
            System.Xml.XmlNode GoCB = null;

            int x = GseViewName.IndexOf("[");
            if (x < 2)
            { return (GoCB); }
            // Using x - 1 drops the space before the bracket; the device substring assumes the
            // closing bracket is the last character and cuts it off.
            string GseName = GseViewName.Substring(0, x - 1);
            string DevName = GseViewName.Substring(x + 1, GseViewName.Length - x - 2);
            if ((GseName == "") ||
               (DevName == ""))
            { return (GoCB); }

            foreach (System.Xml.XmlNode GSE in GseList)
            {
                if ((BaseICD.GetAttrib(GSE, "cbName") == GseName) &&
                    (BaseICD.GetAttrib(GSE, "ldInst") == DevName))
                {
                    GoCB = GSE;
                    break;
                }
            }
            return (GoCB);
        }

        /// <summary>
        /// Fills oGoCB in a fixed chain: first the GSE attributes and addresses, then the device by
        /// ldInst, then its GSEControl by cbName, then the DataSet named by datSet. It returns
        /// false at the first missing link and leaves later fields at their Init values; it returns
        /// true only when all three nodes were found.
        /// </summary>
        public bool FillGoCB(ref GoCB oGoCB)
        {
            if ((oGoCB == null) ||
                (oGoCB.GSE == null))
            {
                return (false);
            }

            oGoCB.ldInst = BaseICD.GetAttrib(oGoCB.GSE, "ldInst");
            oGoCB.cbName = BaseICD.GetAttrib(oGoCB.GSE, "cbName");
            // GSE-Attributes


            System.Xml.XmlNode xAddress = oGoCB.GSE.SelectSingleNode(Path_MacAddress, Icd.IcdNsMgr);
            // The MAC entry is the required anchor; APPID and both VLAN entries are then read from
            // the same Address node and must be present there.
            if (xAddress == null)
            { return (false); }

            oGoCB.MacAddress = xAddress.InnerText;
            XmlNode xAddresses = xAddress.ParentNode;

            xAddress = xAddresses.SelectSingleNode(Path_AppId, Icd.IcdNsMgr);
            oGoCB.AddrAppId = xAddress.InnerText;

            xAddress = xAddresses.SelectSingleNode(Path_VLanPrior, Icd.IcdNsMgr);
            oGoCB.AddrVLanPr = xAddress.InnerText;

            xAddress = xAddresses.SelectSingleNode(Path_VlanId, Icd.IcdNsMgr);
            oGoCB.AddrVLanId = xAddress.InnerText;

            System.Xml.XmlNode xGoCB = Icd.FindDevice(oGoCB.ldInst);
            if (xGoCB == null)
            { return (false); }

            oGoCB.GSEControl = xGoCB.SelectSingleNode(
                                "scl:LN0/scl:GSEControl[@name='" +
                                 oGoCB.cbName + "']", Icd.IcdNsMgr);
            if (oGoCB.GSEControl == null)
            { return (false); }

            oGoCB.cbDesc = BaseICD.GetAttrib(oGoCB.GSEControl, "desc");
            oGoCB.DSName = BaseICD.GetAttrib(oGoCB.GSEControl, "datSet");
            oGoCB.GooseID = BaseICD.GetAttrib(oGoCB.GSEControl, "appID");
            oGoCB.confRev = BaseICD.GetAttrib(oGoCB.GSEControl, "confRev");
            // An empty confRev is shown as "1", the same default that Init uses.
            if (oGoCB.confRev == "")
            { oGoCB.confRev = "1"; }

            oGoCB.DataSet = xGoCB.SelectSingleNode(
                                "scl:LN0/scl:DataSet[@name='" +
                                oGoCB.DSName + "']", Icd.IcdNsMgr);
            if (oGoCB.DataSet == null)
            { return (false); }

            oGoCB.DSDesc = BaseICD.GetAttrib(oGoCB.DataSet, "desc");

            // Attributes from WebService
            if (WcGoose != null)
            {
                // Activate keeps its Init value of true when the store has no entry for this
                // block.
                oGoCB.GSE_WC = WcGoose.GetGSE(oGoCB.ldInst, oGoCB.cbName);
                if (oGoCB.GSE_WC != null)
                {
                    oGoCB.Activate = WcGoose.GetAttrib_Bool(oGoCB.GSE_WC, "activate");
                }
            }
            else
            { oGoCB.Activate = true; }

            return (true);
        } // bool FillGoCB(ref GoCB oGoCB)

        // Write GoCB Attributes into DOM
        public bool SaveGoCB(GoCB oGoCB)
        {
            // Write DataSet Attributes
            Icd.SetAttrib(oGoCB.DataSet, "desc", oGoCB.DSDesc);

            // Write GSE Attributes
            string oldDSN = BaseICD.GetAttrib(oGoCB.GSEControl, "datSet");
            // A data set rename is detected against the GSEControl's current datSet and applied to
            // both the DataSet name and the reference, so that the two stay linked.
            if (oldDSN != oGoCB.DSName)
            {
                Icd.SetAttrib(oGoCB.DataSet, "name", oGoCB.DSName);
                Icd.SetAttrib(oGoCB.GSEControl, "datSet", oGoCB.DSName);
            }
            Icd.SetAttrib(oGoCB.GSEControl, "desc", oGoCB.cbDesc);
            Icd.SetAttrib(oGoCB.GSEControl, "appID", oGoCB.GooseID);
            Icd.SetAttrib(oGoCB.GSEControl, "confRev", oGoCB.confRev);

            // A cbName rename updates both the GSEControl name and the GSE entry, because every
            // lookup joins them on cbName.
            string oldGSEN = BaseICD.GetAttrib(oGoCB.GSEControl, "name");
            if (oldGSEN != oGoCB.cbName)
            {
                Icd.SetAttrib(oGoCB.GSEControl, "name", oGoCB.cbName);
                Icd.SetAttrib(oGoCB.GSE, "cbName", oGoCB.cbName);
            }

            // Write Addresses
            System.Xml.XmlNode xAddress = oGoCB.GSE.SelectSingleNode(Path_MacAddress, Icd.IcdNsMgr);
            // Address values are written only into P elements that already exist; this method
            // creates none.
            if (xAddress != null)
            {
                xAddress.InnerText = oGoCB.MacAddress;

                // APPID - Address
                XmlNode xAddresses = xAddress.ParentNode;
                xAddress = xAddresses.SelectSingleNode(Path_AppId, Icd.IcdNsMgr);
                if (xAddress != null)
                {
                    xAddress.InnerText = oGoCB.AddrAppId;
                }

                xAddress = xAddresses.SelectSingleNode(Path_VLanPrior, Icd.IcdNsMgr);
                if (xAddress != null)
                {
                    xAddress.InnerText = oGoCB.AddrVLanPr;
                }

                xAddress = xAddresses.SelectSingleNode(Path_VlanId, Icd.IcdNsMgr);
                if (xAddress != null)
                {
                    xAddress.InnerText = oGoCB.AddrVLanId;
                }
            }

            // Change Destination LN0 Node
            string oldLDI = BaseICD.GetAttrib(oGoCB.GSE, "ldInst");
            // The old ldInst is read before the GSE attribute is overwritten below. A move puts
            // GSEControl last in the new device's LN0 and the DataSet after that LN0's last
            // DataSet. It returns false before moving anything when the device is not found.
            if (oGoCB.ldInst != oldLDI)
            {
                System.Xml.XmlNode xNewDevice = Icd.FindDevice(oGoCB.ldInst);
                
                if (xNewDevice == null)
                { return (false); }

                XmlNode xNewLN0 = xNewDevice.SelectSingleNode("scl:LN0", Icd.IcdNsMgr);
                var xNewDataSets = xNewLN0.SelectNodes("scl:DataSet", Icd.IcdNsMgr);

                if (xNewDataSets == null)
                { return (false); }

                XmlNode xOldGSEControlParent = oGoCB.GSEControl.ParentNode;

                XmlNode xRemGSEControl = xOldGSEControlParent.RemoveChild(oGoCB.GSEControl);
                oGoCB.GSEControl = xNewLN0.AppendChild(xRemGSEControl);

                XmlNode xOldDataSetParent = oGoCB.DataSet.ParentNode;
                XmlNode xRemDataSet = xOldDataSetParent.RemoveChild(oGoCB.DataSet);
                // When the new LN0 has no DataSet, the reference is null and InsertAfter places
                // the DataSet first in LN0.
                oGoCB.DataSet = xNewLN0.InsertAfter(xRemDataSet, xNewDataSets[xNewDataSets.Count - 1]);
            }
            // Change Device Proprety
            Icd.SetAttrib(oGoCB.GSE, "ldInst", oGoCB.ldInst);

            // WCF Atrributs Save
            if (WcGoose != null)
            {
                // The store entry is set under the current ldInst and cbName, and RefreshActivate
                // then recomputes the overall flag.
                oGoCB.GSE_WC = WcGoose.SetGSE(oGoCB.ldInst, oGoCB.cbName, oGoCB.Activate);
            }
            RefreshActivate();
            return (true);
        } // bool SaveGoCB(GoCB oGoCB)

        /// <summary>
        /// Reads the six FCDA reference attributes of one data set row, the reverse of AddDSRow.
        /// </summary>
        public GoDSRow GetDSRow(System.Xml.XmlNode xn)
        {
            GoDSRow dsr = new GoDSRow();
            dsr.ldInst = BaseICD.GetAttrib(xn, "ldInst");
            dsr.lnClass = BaseICD.GetAttrib(xn, "lnClass");
            dsr.lnInst = BaseICD.GetAttrib(xn, "lnInst");
            dsr.doName = BaseICD.GetAttrib(xn, "doName");
            dsr.daName = BaseICD.GetAttrib(xn, "daName");
            dsr.fc = BaseICD.GetAttrib(xn, "fc");
            return (dsr);
        }

        /// <summary>
        /// Creates the FCDA in the ICD namespace and appends it last, so rows keep the order in
        /// which they were added.
        /// </summary>
        public void AddDSRow(System.Xml.XmlNode xDS, GoDSRow dsr)
        {
            System.Xml.XmlNode xNewFCDA =
                Icd.IcdShort.CreateElement("FCDA", Icd.NameSpace);
            xDS.AppendChild(xNewFCDA);
            Icd.SetAttrib(xNewFCDA, "ldInst", dsr.ldInst);
            Icd.SetAttrib(xNewFCDA, "lnClass", dsr.lnClass);
            Icd.SetAttrib(xNewFCDA, "lnInst", dsr.lnInst);
            Icd.SetAttrib(xNewFCDA, "doName", dsr.doName);
            Icd.SetAttrib(xNewFCDA, "daName", dsr.daName);
            Icd.SetAttrib(xNewFCDA, "fc", dsr.fc);
        }

        /// <summary>
        /// Removes the FCDA children but keeps the DataSet element and its other children; returns
        /// false only if the select or a removal throws.
        /// </summary>
        public bool ClearDS(System.Xml.XmlNode xDS)
        {
            try
            {
                var xFCDAs = xDS.SelectNodes("scl:FCDA", Icd.IcdNsMgr);
                foreach (System.Xml.XmlNode xFCDA in xFCDAs)
                { xDS.RemoveChild(xFCDA); }
            }
            catch
            { return (false); }

            return (true); // Очищаем Dataset
        } // bool ClearDS(System.Xml.XmlNode xDS)

        /// <summary>
        /// Creates a block's three nodes from NewGoCB's ldInst, cbName, DSName, GooseID and address
        /// fields, which the caller sets first. The GSE entry goes after the last existing GSE, the
        /// GSEControl at the end of the device's LN0, and an empty DataSet after that LN0's last
        /// DataSet. Returns false when neither a ConnectedAP nor the device can be found.
        /// </summary>
        public bool CreateGoCB(ref GoCB NewGoCB)
        {
            // Creation GSE Node
            System.Xml.XmlNode xGSE_0 =
                Icd.IcdShort.CreateElement("GSE", Icd.NameSpace);
            System.Xml.XmlNode xGSE = null;
            // Insert GSE Node

            XmlNode xTmp;
            XmlNode xAddr;
            XmlNode xServ;

            // For the first block, the IED's Services get GOOSE (max 5) and GSESettings elements
            // if they are absent, and the new GSE is placed right after the ConnectedAP's Address
            // element.
            if (GseList.Count == 0)
            { // Create Control Block List
                xGSE = Icd.IcdShort.SelectSingleNode(Path_ConnectedAP + "scl:Address", Icd.IcdNsMgr);

                xServ = Icd.IcdShort.SelectSingleNode(Path_Services, Icd.IcdNsMgr);

                xAddr = xServ.SelectSingleNode("scl:GOOSE", Icd.IcdNsMgr);
                if (xAddr == null)
                {
                    xAddr = Icd.IcdShort.CreateElement("GOOSE", Icd.NameSpace);
                    xAddr = xServ.AppendChild(xAddr);
                    Icd.SetAttrib(xAddr, "max", "5");
                }

                xAddr = xServ.SelectSingleNode("scl:GSESettings", Icd.IcdNsMgr);
                if (xAddr == null)
                {
                    xAddr = Icd.IcdShort.CreateElement("GSESettings", Icd.NameSpace);
                    xAddr = xServ.AppendChild(xAddr);
                    Icd.SetAttrib(xAddr, "cbName", "Fix");
                    Icd.SetAttrib(xAddr, "datSet", "Fix");
                    Icd.SetAttrib(xAddr, "appID", "Conf");
                }

            }
            else
            { xGSE = GseList[GseList.Count - 1]; }

            // Reached only when there is no earlier GSE and no Address; the GSE becomes the
            // ConnectedAP's first child, or its only child.
            if (xGSE == null)
            {
                // Dropping the trailing slash selects the ConnectedAP element itself.
                xTmp = Icd.IcdShort.SelectSingleNode(Path_ConnectedAP.Substring(0, Path_ConnectedAP.Length-1), Icd.IcdNsMgr);

                if (xTmp == null)
                {
                    return (false);
                }
                if (xTmp.ChildNodes.Count == 0)
                {
                    NewGoCB.GSE = xTmp.AppendChild(xGSE_0);
                }
                else
                {
                    NewGoCB.GSE = xTmp.InsertBefore(xGSE_0, xTmp.FirstChild);
                }
            }
            else
            {
                NewGoCB.GSE = xGSE.ParentNode.InsertAfter(xGSE_0, xGSE);
            }

            // Set Properties GSE
            Icd.SetAttrib(NewGoCB.GSE, "ldInst", NewGoCB.ldInst);
            Icd.SetAttrib(NewGoCB.GSE, "cbName", NewGoCB.cbName);

            // Creation/Filling Address
            xAddr = Icd.IcdShort.CreateElement("Address", Icd.NameSpace);
            xAddr = NewGoCB.GSE.AppendChild(xAddr);

            // Підбираємо вільну мак-адресу
            string CommMac = "01-0C-CD-00-00-0";
            // Picks the lowest suffix from 1 to BlocksMaxCount that no GSE MAC in this ConnectedAP
            // uses, comparing trimmed text. For example, with suffixes 1 and 2 taken, the loop
            // stops at 3. If every suffix is taken, the loop ends on suffix 4.
            var xGseAddrs = Icd.IcdShort.SelectNodes(Path_ConnectedAP + "scl:GSE/" + Path_MacAddress, Icd.IcdNsMgr);
            if (xGseAddrs == null)
            { // Control Blocks is abcence
                NewGoCB.MacAddress = CommMac + "1";
            }
            else
            {
                for (int i = 1; i <= BlocksMaxCount; i++)
                {
                    Boolean GoFind = false;
                    NewGoCB.MacAddress = CommMac + Convert.ToString(i);
                    foreach (XmlNode xAdr in xGseAddrs)
                    {
                        if (xAdr.InnerText.Trim() == NewGoCB.MacAddress)
                        {
                            GoFind = true;
                            break;
                        }
                    }
                    if (!GoFind)
                    { break; }
                }
            }

            // P elements are written in the order MAC, APPID, VLAN priority, VLAN ID; all values
            // except the MAC come from the caller.
            CreateAddressP(xAddr, "MAC-Address", NewGoCB.MacAddress);
            CreateAddressP(xAddr, "APPID",       NewGoCB.AddrAppId);
            CreateAddressP(xAddr, "VLAN-PRIORITY", NewGoCB.AddrVLanPr);
            CreateAddressP(xAddr, "VLAN-ID",     NewGoCB.AddrVLanId);

            // Creation Dataset
            System.Xml.XmlNode xDevice = Icd.FindDevice(NewGoCB.ldInst);
            if (xDevice == null)
            { return (false); } // Device in DOM not founded

            XmlNode xLN0 = xDevice.SelectSingleNode("scl:LN0", Icd.IcdNsMgr);
            System.Xml.XmlNodeList xDataSets =
                xLN0.SelectNodes("scl:DataSet", Icd.IcdNsMgr);
            if (xDataSets == null)
            { return (false); }

            // Creation GSEControl
            System.Xml.XmlNode xNewGSEControl =
                Icd.IcdShort.CreateElement("GSEControl", Icd.NameSpace);
            // GSEControl is appended last in LN0; desc is set empty and confRev is fixed at 1,
            // whatever NewGoCB.confRev holds.
            NewGoCB.GSEControl = xLN0.AppendChild(xNewGSEControl);

            // Filling GSEControl
            Icd.SetAttrib(NewGoCB.GSEControl, "name", NewGoCB.cbName);
            Icd.SetAttrib(NewGoCB.GSEControl, "desc", "");
            Icd.SetAttrib(NewGoCB.GSEControl, "datSet", NewGoCB.DSName);
            Icd.SetAttrib(NewGoCB.GSEControl, "type", "GOOSE");
            Icd.SetAttrib(NewGoCB.GSEControl, "appID", NewGoCB.GooseID);
            Icd.SetAttrib(NewGoCB.GSEControl, "confRev", "1");

            // Creation DataSet
            System.Xml.XmlNode xNewDataSet =
                Icd.IcdShort.CreateElement("DataSet", Icd.NameSpace);
            // Placed after the last existing DataSet so data sets stay together; with none, the
            // null reference makes InsertAfter put it first in LN0.
            NewGoCB.DataSet = xLN0.InsertAfter(xNewDataSet, xDataSets[xDataSets.Count - 1]);
            Icd.SetAttrib(NewGoCB.DataSet, "name", NewGoCB.DSName);
            Icd.SetAttrib(NewGoCB.DataSet, "desc", "");

            if (WcGoose != null)
            {
                // New blocks are stored as activated.
                NewGoCB.GSE_WC = WcGoose.SetGSE(NewGoCB.ldInst, NewGoCB.cbName, true);
            }

            // Running Init again rebuilds GseList, so the new GSE is visible to lookups and to
            // RefreshActivate.
            Init(Icd);
            
            RefreshActivate();
            return (true);
        }

        /// <summary>
        /// Appends one P child with the given type and text to the Address node and returns the
        /// inserted node.
        /// </summary>
        private XmlNode CreateAddressP(XmlNode xAddress, string sType, string sInner)
        {
            XmlNode xAddrP = Icd.IcdShort.CreateElement("P", Icd.NameSpace);
            xAddrP = xAddress.AppendChild(xAddrP);
            Icd.SetAttrib(xAddrP, "type", sType);
            xAddrP.InnerText = sInner;
            return (xAddrP);
        }

        /// <summary>
        /// Takes the display name 'cbName [ldInst]', fills the block, then detaches its DataSet,
        /// GSEControl and GSE. It then drops the store entry, rebuilds GseList and recomputes the
        /// overall flag. The name must resolve and FillGoCB must reach the DataSet, because the
        /// removals use all three nodes.
        /// </summary>
        public void RemoveGoCB(string GseName)
        {
            System.Xml.XmlNode xGSE_0 = GetGoCB(GseName);
            GoCB oGoCB = new GoCB();
            oGoCB.Init(xGSE_0);
            FillGoCB(ref oGoCB);

            oGoCB.DataSet.ParentNode.RemoveChild(oGoCB.DataSet);
            oGoCB.GSEControl.ParentNode.RemoveChild(oGoCB.GSEControl);
            oGoCB.GSE.ParentNode.RemoveChild(oGoCB.GSE);

            if (WcGoose != null)
            {
                WcGoose.RemoveGSE(oGoCB.ldInst, oGoCB.cbName);
            }
            Init(Icd);
            
            RefreshActivate();
        }

        /// <summary>
        /// Returns true when neither proposed name clashes; each clash is appended to DubleNames as
        /// a text line, followed by a 'for Device Name' line. Pass xGSE_0 as null for a new block,
        /// or as the block's GSE when editing so its own nodes are not counted. DubleNames must be
        /// non-null, and any text already in it also makes the result false.
        /// </summary>
        public Boolean CheckNewNames(ref string DubleNames, string DeviceName, string GoCBName, string DataSetName, System.Xml.XmlNode xGSE_0)
        {
            // Проверка имен блока обработки GOOSE и DataSet

                string GoCB_SELECT = string.Format(
                                    Path_ConnectedAP + "scl:GSE[@cbName='{0}' and @ldInst='{1}']",
                                    GoCBName, DeviceName);
                // The data set path is relative: it is applied to the device for a new block and
                // prefixed with // for an edit.
                string DS_SELECT = string.Format(
                                    "scl:LN0/scl:DataSet[@name='{0}']",
                                    DataSetName);

                Boolean bDouble = false;
                if (xGSE_0 == null)
                {
                    // A new block clashes with any GSE that already uses this cbName on this
                    // device.
                    bDouble = (Icd.IcdShort.SelectSingleNode(GoCB_SELECT, Icd.IcdNsMgr) != null);
                }
                else // Проверяем перестановку имени на имя другого блока
                {
                    // When editing, the block's own entry may match too; any other match means a
                    // conflict.
                    foreach (System.Xml.XmlNode xGSE in Icd.IcdShort.SelectNodes(GoCB_SELECT, Icd.IcdNsMgr))
                    { bDouble = bDouble || (xGSE != xGSE_0); }
                }

                if (bDouble)
                { DubleNames = String.Format("  Control Block Name - '{0}'", GoCBName); }

                // Only the new-block branch uses this device node, querying its LN0 directly.
                System.Xml.XmlNode xDevice = Icd.FindDevice(DeviceName);

                Boolean bDSdouble = false;
                if (xGSE_0 == null)
                {
                    bDSdouble = (xDevice.SelectSingleNode(DS_SELECT, Icd.IcdNsMgr) != null);
                }
                else // Проверяем перестановку имени на имя другого блока
                {
                    // Checks data set names across the whole document, unlike the new-block case,
                    // which looks at the target device only; the block's own data set is skipped.
                    GoCB oGoCB = new GoCB();
                    oGoCB.Init(xGSE_0);
                    FillGoCB(ref oGoCB);
                    foreach (System.Xml.XmlNode xDS in Icd.IcdShort.SelectNodes("//" + DS_SELECT, Icd.IcdNsMgr))
                    { bDSdouble = bDSdouble || (xDS != oGoCB.DataSet); }
                }

                if (bDSdouble)
                {
                    if (DubleNames.Length > 0)
                    { DubleNames = DubleNames + "\n"; }

                    DubleNames = DubleNames + String.Format("  DataSet Name - '{0}'", DataSetName);
                }

                // Example: a data set clash alone gives the DataSet Name line, then a newline and
                // the 'for Device Name' line.
                if (DubleNames.Length != 0)
                {
                    DubleNames = DubleNames + "\n" + String.Format("for Device Name '{0}'", DeviceName);
                }

                if (DubleNames.Length == 0)
                {
                    return (true);
                }

            return (false);
        }

        /// <summary>
        /// Builds candidate FCDA rows for one DOI. It resolves the LN's lnType to the DO's DOType
        /// in the data type templates and keeps only the DAs named mag, stVal, q or valWtr. mag
        /// becomes one 'mag.f' row if its DAType has an f BDA, valWtr becomes one 'valWtr.' plus
        /// BDA-name row per BDA, and stVal and q are used as they are. The DOI's parent must be the
        /// LN and the LN's parent the LDevice.
        /// </summary>
        public List<GoDSRow> GetDAList(XmlNode xDOI)
        {
            List<GoDSRow> DSList = new List<GoDSRow>();
            string DOIName = BaseICD.GetAttrib(xDOI, "name");
            XmlNode xLN = xDOI.ParentNode;
            string LNClass = BaseICD.GetAttrib(xLN, "lnClass");
            string LNInst = BaseICD.GetAttrib(xLN, "inst");
            string LNType = BaseICD.GetAttrib(xLN, "lnType");
            XmlNode xDevice = xLN.ParentNode;
            string ldInst = BaseICD.GetAttrib(xDevice, "inst");

            System.Xml.XmlNode xLNode = Icd.DataTypeNode.SelectSingleNode(
                                            string.Format("/scl:LNodeType[@id='{0}' and @lnClass='{1}']/scl:DO[@name='{2}']",
                                                    LNType, LNClass, DOIName), Icd.IcdNsMgr);
            string DOType = BaseICD.GetAttrib(xLNode, "type");

            var xDAList = Icd.DataTypeNode.SelectNodes(
                                            string.Format("/scl:DOType[@id='{0}']/scl:DA", DOType), Icd.IcdNsMgr);

            // Names are compared upper-cased, so the filter matches regardless of case.
            List<string> FilterDAs = 
                new List<string> { "mag".ToUpper(), 
                                   "stVal".ToUpper(), 
                                   "q".ToUpper(),
                                   "valWtr".ToUpper()
                                };

            foreach (XmlNode xDA in xDAList)
            {
                string DaName = BaseICD.GetAttrib(xDA, "name");
                if (FilterDAs.Contains(DaName.ToUpper()))
                {
                    GoDSRow DsRow = new GoDSRow();
                    DsRow.ldInst = ldInst;
                    DsRow.lnClass = LNClass;
                    DsRow.lnInst = LNInst;
                    DsRow.doName = DOIName;
                    DsRow.daName = DaName;
                    DsRow.fc = BaseICD.GetAttrib(xDA, "fc");
                    
                    // Prefix for structured DAs, joined with the BDA name below.
                    string ThisDaName = DaName + ".";
                    if (DaName.ToUpper() == "MAG")
                    {
                        XmlNodeList xStrucDaList = GetStrucList(xDA);
                        if (xStrucDaList != null)
                        {
                            foreach (XmlNode xStrucDA in xStrucDaList)
                            {
                                string StrucDaName = BaseICD.GetAttrib(xStrucDA, "name");
                                if (StrucDaName.ToUpper() == "F")
                                {
                                    DsRow.daName = ThisDaName + StrucDaName;
                                    DSList.Add(DsRow);
                                    break;
                                }
                            }
                        }
                        // A mag whose type has no f BDA adds no row; continue also skips the plain
                        // add at the end.
                        continue;
                    }

                    if (DaName.ToUpper() == "VALWTR")
                    {
                        XmlNodeList xStrucDaList = GetStrucList(xDA);
                        if (xStrucDaList != null)
                        {
                            foreach (XmlNode xStrucDA in xStrucDaList)
                            {
                                // Each BDA gets its own copy, so the added rows do not share one
                                // object.
                                GoDSRow StrucDsRow = new GoDSRow(DsRow);
                                StrucDsRow.daName = ThisDaName + BaseICD.GetAttrib(xStrucDA, "name");
                                DSList.Add(StrucDsRow);
                            }
                        }
                        continue;
                    }

                    DSList.Add(DsRow);
                }
            }
            return (DSList);
        } // List<GoDSRow> GetDAList(XmlNode xDOI)

        // Get List of internal DAs for DAType
        private XmlNodeList GetStrucList(XmlNode xDAType)
        {
            // A DA without a type attribute has no BDAs, and null tells callers to skip the
            // expansion.
            string DataTypeID = BaseICD.GetAttrib(xDAType, "type");
            if (DataTypeID == "")
            { return (null); }

            var xStrucDaList = Icd.DataTypeNode.SelectNodes(
                                        string.Format("/scl:DAType[@id='{0}']/scl:BDA", DataTypeID), Icd.IcdNsMgr);
            return (xStrucDaList);
        } // XmlNodeList GetStrucList(XmlNode xDAType)

        /// <summary>
        /// Adds rows to the DataSet named by the GSEControl's datSet, all or nothing. A row whose
        /// lnClass, lnInst, doName and daName already appear is listed in ErrDAList; ldInst and fc
        /// are not compared. Entries already in ErrDAList also block the add. DAList must be
        /// non-empty.
        /// </summary>
        public Boolean AddDAtoDataset(List<GoDSRow> DAList, XmlNode xGSEControl, ref List<string> ErrDAList)
        {
            System.Xml.XmlNode xDataSet = 
                xGSEControl.ParentNode.SelectSingleNode(
                        string.Format("scl:DataSet[@name='{0}']",
                        BaseICD.GetAttrib(xGSEControl, "datSet")), Icd.IcdNsMgr);

            foreach (GoDSRow DSR in DAList)
            {
                var DSRow = xDataSet.SelectSingleNode(
                                string.Format("scl:FCDA[@lnClass='{0}' and @lnInst='{1}' and @doName='{2}' and @daName='{3}']",
                                        DSR.lnClass, DSR.lnInst, DSR.doName, DSR.daName), Icd.IcdNsMgr);
                if (DSRow != null)
                { ErrDAList.Add(DSR.daName); }
            }

            if (ErrDAList.Count > 0) // Есть дублированные строки в DataSet
            { return (false); }

            // When the first row's daName contains valWtr., every non-q row is followed by a copy
            // of the q row, giving valWtr.a, q, valWtr.b, q for example; otherwise rows are added
            // in list order.
            if (DAList[0].daName.ToUpper().Contains("VALWTR."))
            {
                // Quality DA Row
                GoDSRow QDSR = null;
                foreach (GoDSRow DSR in DAList)
                {
                    if (DSR.daName.ToUpper() == "Q")
                    {
                        QDSR = new GoDSRow(DSR);
                        break;
                    }
                }

                foreach (GoDSRow DSR in DAList)
                {
                    if (DSR.daName.ToUpper() != "Q")
                    { //... +Q for each DA
                        AddDSRow(xDataSet, DSR);
                        if (QDSR != null)
                        { AddDSRow(xDataSet, QDSR); }
                    }
                }

            }
            else
            {
                // Добавляем строки в DataSet
                foreach (GoDSRow DSR in DAList)
                { AddDSRow(xDataSet, DSR); }
            }
            return (true);
        }

        /// <summary>
        /// For every block that fills, this walks its data set from the last child down, so
        /// removals do not shift the indexes still to visit. It removes each FCDA whose DOI no
        /// longer exists under any IED's LDevice with that ldInst. LLN0 rows are looked up under
        /// LN0 by DO name alone, and other rows under the LN that matches lnClass and inst.
        /// </summary>
        public void RemoveDOforGOOSE()
        {
            foreach (System.Xml.XmlNode xGSE_0 in GseList)
            {
                GoCB oGoCB = new GoCB();
                oGoCB.Init(xGSE_0);
                if (FillGoCB(ref oGoCB))
                {
                    for (int i = oGoCB.DataSet.ChildNodes.Count - 1; i >= 0; i--)
                    {
                        System.Xml.XmlNode xDSRow = oGoCB.DataSet.ChildNodes[i];

                        // Children that are not FCDA elements are left in place.
                        if (xDSRow.Name != "FCDA") { continue; }

                        GoDSRow GooseDS = GetDSRow(xDSRow);

                        string DOIsel = "/scl:SCL/scl:IED/scl:AccessPoint/scl:Server/scl:LDevice[@inst='{0}']";
                        if (GooseDS.lnClass == "LLN0")
                        {
                            DOIsel = DOIsel + "/scl:LN0/scl:DOI[@name='{1}']";
                            DOIsel = string.Format(DOIsel, GooseDS.ldInst, GooseDS.doName);
                        }
                        else
                        {
                            DOIsel = DOIsel + "/scl:LN[@lnClass='{1}' and @inst='{2}']/scl:DOI[@name='{3}']";
                            DOIsel = string.Format(DOIsel, GooseDS.ldInst, GooseDS.lnClass, GooseDS.lnInst, GooseDS.doName);
                        }

                        XmlNode xDOI = Icd.IcdShort.SelectSingleNode(DOIsel, Icd.IcdNsMgr);
                        if (xDOI == null)
                        { oGoCB.DataSet.RemoveChild(xDSRow); }
                    }
                }
            }
        }
    } // public class GooseControlBlocks
}
