/*
 * Keeps an in-memory XML document of GOOSE settings and moves values between it and three plain
 * parameter classes: general transmission timing, incoming subscribers and the FCDA objects inside
 * a subscriber's DataSet. The constructor deep-imports the node returned by WinConfig.GetGOOSE, or
 * parses a built-in template when there is none, and then lists the existing subscribers in
 * GoSubList. Read methods fill a parameter object from attributes and child elements. Save methods
 * write the values back, creating missing child elements, and most of them set IsChange. Numeric
 * readers turn missing or unparsable attributes into zero instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SCL_Template
{
    /// <summary>
    /// Holds the GOOSE transmission timing settings; ReadGenSettings resets an instance with Init
    /// and then overwrites fields from the document.
    /// </summary>
    public class GoGen_params
    {

        public GoGen_params()
        {
            Init();
        }

        /// <summary>
        /// These defaults stay in place for any TimeStrategy node missing from the document,
        /// because ReadGenSettings calls Init before reading.
        /// </summary>
        public void Init()
        {
            ucTransmStrategy = (byte)IEC_GooseType.IEC_GOOSE_Arithmetic;
            us1stInterval = 10;
            ucMultiplier = 2;
            usMaxInterval = 4 * 1000;
            ucProfNumbInt = 6;
            usProf1ThInterval = 10;
            usProf2ThInterval = 40;
            usProf3ThInterval = 100;
            usProf4ThInterval = 1 * 1000;
            usProf5ThInterval = 3 * 1000;
            usProf6ThInterval = 4 * 1000;
        }

        /// <summary>
        /// Holds an IEC_GooseType value as a byte, so the default Arithmetic is stored and written
        /// as 1.
        /// </summary>
        public byte ucTransmStrategy;	//IEC_GooseType

        public UInt16 us1stInterval;
        public byte ucMultiplier;
        public UInt16 usMaxInterval;

        public UInt16 usProf1ThInterval;
        public UInt16 usProf2ThInterval;
        public UInt16 usProf3ThInterval;
        public UInt16 usProf4ThInterval;
        public UInt16 usProf5ThInterval;
        public UInt16 usProf6ThInterval;
        public byte ucProfNumbInt;

        /// <summary>
        /// Values follow declaration order: Disabled is 0, Arithmetic is 1, Profile is 2, and these
        /// are the numbers stored in transmStrategy.
        /// </summary>
        public enum IEC_GooseType : int
        {
            IEC_GOOSE_Disabled,
            IEC_GOOSE_Arithmetic,
            IEC_GOOSE_Profile
        }

    }

    /// <summary>
    /// Holds one incoming subscriber; ReadSubscriber and SaveSubscriber map it to a Subscriber
    /// element and its Commands, GSEControl, GSE/Address and DataSet children.
    /// </summary>
    public class GoSub_params
    {

        public GoSub_params()
        {
            Init();
        }

        /// <summary>
        /// ReadSubscriber does not call Init, so any field whose element is missing keeps whatever
        /// value the caller's instance already held.
        /// </summary>
        public void Init()
        {
            Activate = 0;
            MacAddres = "01-0C-CD-01-00-00";
            AddrAppId = "0001";
            AddrVlanPrior = "0";
            AddrVlanId = "000";
            GSE_ID = "";
            GCB_Name = "";
            DataSetName = "";
            TimeOut = 4000;
            cmdAfterInit = true;
            cmdFailure = "B31=1";
            cmdSuccess = "B30=1";
            Comment = "";
            acLDevice = "AA:";
            confRev = "1";
        }

        public byte Activate;
        public String Comment;
        public String MacAddres;
        public String AddrAppId;
        public String AddrVlanPrior;
        public String AddrVlanId;
        public String GSE_ID;
        public String GCB_Name;
        public String DataSetName;
        public uint TimeOut;

        public bool cmdAfterInit;
        public string cmdFailure;
        public string cmdSuccess;
        public string acLDevice;
        public string confRev;

    }

    /// <summary>
    /// Holds one FCDA object of a subscriber's DataSet, as read by ReadObject and written by
    /// SaveObject.
    /// </summary>
    public class GoObj_params
    {

        public GoObj_params()
        {
            Init();
        }

        public void Init()
        {
            Activate = 0;
            Comment = "";
            ucIsHandled = 1;
            ObjNumber = 0;
            DoName = "";
            DaName = "";
            fc = "ST";
            cdc = "SPS";
            bType = "BOOLEAN";
            evalQuality = "Never";
            gooseType = "Cmd";
            idDev = "AA:";
            fMaxVal = 1;
            cScale = 0;
            Cmd = "";
            // Inner XML of the FCDA element; SaveObject replaces the element's children with it
            // when it is not empty.
            FcdaXml = "";
        }

        public byte Activate;
        public string Comment;
        public byte ucIsHandled;
        public UInt16 ObjNumber;
        public string DoName;
        public string DaName;
        public string fc;
        public string cdc;
        public string bType;
        public string evalQuality;
        public string gooseType;
        public string idDev;
        public float fMaxVal;
        public SByte cScale;
        public string Cmd;
        public string FcdaXml;

    }

    /// <summary>
    /// Pairs a Subscriber element with the FCDA elements found under its DataSet when the WCGOOSE
    /// constructor ran.
    /// </summary>
    public class GooseSubscriber
    {
        public XmlNode xSubscriber;
        public XmlNodeList xObjectList;

        public GooseSubscriber()
        {
            xSubscriber = null;
            xObjectList = null;
        }
    }

    /// <summary>
    /// Edits the GOOSE XML document held in xGOOSE; callers read IsChange to learn that the
    /// document was modified.
    /// </summary>
    public class WCGOOSE
    {

        public const int MaxSubItems = 32;

        protected const string PathGooseOutgoing = "GOOSE/GOOSEOutgoing";
        protected const string PathGooseIncoming = "GOOSE/GOOSEIncoming";
        protected const string PathTimeStrategy = "GOOSE/GOOSEOutgoing/TimeStrategy";
        protected const string PathGSEOut = "GOOSE/GOOSEOutgoing/GSE";

        protected const string NameAttrib_activate = "activate";

        /// <summary>
        /// Set to true by the mutating methods and never reset in this class.
        /// </summary>
        public bool IsChange;

        public XmlDocument xGOOSE;
        public List<GooseSubscriber> GoSubList;
        /// <summary>
        /// These static counters are shared by every instance and only grow, so generated DO_/DA_
        /// names stay distinct for the life of the process.
        /// </summary>
        protected static int DoNameCounter = 0;
        protected static int DaNameCounter = 0;

        /// <summary>
        /// ImportNode with deep set to true copies the WinConfig node into this document, so edits
        /// here change the copy and not the source node.
        /// </summary>
        public WCGOOSE(WinConfig WC)
        {
            IsChange = false;
            GoSubList = new List<GooseSubscriber>();
            xGOOSE = new XmlDocument();
            XmlNode xGOOSE_Node = WC.GetGOOSE();
            if (xGOOSE_Node != null)
            {
                XmlNode n = xGOOSE.ImportNode(xGOOSE_Node, true);
                xGOOSE.AppendChild(n);
            }
            else
            {
                xGOOSE.LoadXml(SCL_Template_WC.Template_WC.Get_GOOSE());
            }

            // GoSubList is built only here; later AddSubscriber and RemoveSubscriber calls change
            // the document but not this list.
            XmlNodeList xSubscribers = xGOOSE.SelectNodes("GOOSE/GOOSEIncoming/Subscriber");
            foreach (XmlNode x in xSubscribers)
            {
                GooseSubscriber sub = new GooseSubscriber();
                sub.xSubscriber = x;
                sub.xObjectList = x.SelectNodes("DataSet/FCDA");
                GoSubList.Add(sub);
            }
        }

        public XmlNode GetGooseOutgoing()
        {
            return SelectSingleNode(xGOOSE, PathGooseOutgoing);
        }

        public XmlNode GetGooseIncoming()
        {
            return SelectSingleNode(xGOOSE, PathGooseIncoming);
        }

        /// <summary>
        /// A missing or non-numeric activate attribute reads as 0 and so gives false.
        /// </summary>
        public bool ReadActivate()
        {
            XmlNode xGOOSE_Node = xGOOSE.DocumentElement;
            byte ActivateVal = GetAttrib_Byte(xGOOSE_Node, NameAttrib_activate);
            if (ActivateVal > 0)
                return true;
            return false;
        }

        /// <summary>
        /// The attribute is written as 1 or 0, and IsChange is set only when the stored value
        /// actually differs.
        /// </summary>
        public void SaveActivate(bool bActivate)
        {
            XmlNode xGOOSE_Node = xGOOSE.DocumentElement;
            byte ActivateNew = 0;
            if (bActivate)
                ActivateNew = 1;
            byte ActivateOld = GetAttrib_Byte(xGOOSE_Node, NameAttrib_activate);
            if (ActivateNew != ActivateOld)
            {
                SetAttrib(xGOOSE_Node, NameAttrib_activate, ActivateNew);
                IsChange = true;
            }
        }

        /// <summary>
        /// A node that exists but lacks an attribute yields 0, not the default. For example, an
        /// Arithmetic element without multiplier gives ucMultiplier 0 instead of 2.
        /// </summary>
        public void ReadGenSettings(ref GoGen_params GS)
        {
            GS.Init();
            XmlNode xTimeStrategy = SelectSingleNode(xGOOSE, PathTimeStrategy);
            if (xTimeStrategy != null)
            {
                GS.ucTransmStrategy = GetAttrib_Byte(xTimeStrategy, "transmStrategy");
                XmlNode xArith = SelectSingleNode(xTimeStrategy, "Arithmetic");
                if (xArith != null)
                {
                    GS.us1stInterval = GetAttrib_UI16(xArith, "firstInterval");
                    GS.ucMultiplier = GetAttrib_Byte(xArith, "multiplier");
                    GS.usMaxInterval = GetAttrib_UI16(xArith, "maxInterval");
                }
                XmlNode xProf = SelectSingleNode(xTimeStrategy, "Profile");
                if (xProf != null)
                {
                    GS.ucProfNumbInt = GetAttrib_Byte(xProf, "numbInt");
                    GS.usProf1ThInterval = GetAttrib_UI16(xProf, "int1");
                    GS.usProf2ThInterval = GetAttrib_UI16(xProf, "int2");
                    GS.usProf3ThInterval = GetAttrib_UI16(xProf, "int3");
                    GS.usProf4ThInterval = GetAttrib_UI16(xProf, "int4");
                    GS.usProf5ThInterval = GetAttrib_UI16(xProf, "int5");
                    GS.usProf6ThInterval = GetAttrib_UI16(xProf, "int6");
                }
            }
        }

        /// <summary>
        /// Always sets IsChange and goCbAdjust. Only TimeStrategy, Arithmetic and Profile elements
        /// that already exist are updated, and none are created, so values aimed at a missing
        /// element are not stored.
        /// </summary>
        public void SaveGenSettings(GoGen_params GS)
        {
            IsChange = true;
            XmlNode xGOOSE_Node = xGOOSE.DocumentElement;
            SetAttrib(xGOOSE_Node, "goCbAdjust", (byte)0x1);
            XmlNode xTimeStrategy = SelectSingleNode(xGOOSE, PathTimeStrategy);
            if (xTimeStrategy != null)
            {
                SetAttrib(xTimeStrategy, "transmStrategy", GS.ucTransmStrategy);
                XmlNode xArith = SelectSingleNode(xTimeStrategy, "Arithmetic");
                if (xArith != null)
                {
                    SetAttrib(xArith, "firstInterval", GS.us1stInterval);
                    SetAttrib(xArith, "multiplier", GS.ucMultiplier);
                    SetAttrib(xArith, "maxInterval", GS.usMaxInterval);
                }
                XmlNode xProf = SelectSingleNode(xTimeStrategy, "Profile");
                if (xProf != null)
                {
                    SetAttrib(xProf, "numbInt", GS.ucProfNumbInt);
                    SetAttrib(xProf, "int1", GS.usProf1ThInterval);
                    SetAttrib(xProf, "int2", GS.usProf2ThInterval);
                    SetAttrib(xProf, "int3", GS.usProf3ThInterval);
                    SetAttrib(xProf, "int4", GS.usProf4ThInterval);
                    SetAttrib(xProf, "int5", GS.usProf5ThInterval);
                    SetAttrib(xProf, "int6", GS.usProf6ThInterval);
                }
            }
        }

        /// <summary>
        /// Clears both outputs first, so a null item returns two empty strings; sName stays empty
        /// when there is no GSEControl child.
        /// </summary>
        public static void GetSubscriberName(XmlNode GoSubItem, ref String sName, ref String sComment)
        {
            sName = "";
            sComment = "";
            if (GoSubItem == null)
                return;
            sComment = BaseICD.GetAttrib(GoSubItem, "desc");
            XmlNode xGSEControl = GoSubItem.SelectSingleNode("GSEControl");
            if (xGSEControl != null)
            {
                sName = BaseICD.GetAttrib(xGSEControl, "name");
            }
        }

        /// <summary>
        /// Fills only the fields whose source elements exist. cmdAfterInit is true only for the
        /// text true in any letter case.
        /// </summary>
        public void ReadSubscriber(XmlNode xSubscriber, ref GoSub_params oGoSub)
        {
            oGoSub.Activate = GetAttrib_Byte(xSubscriber, NameAttrib_activate);
            oGoSub.TimeOut = GetAttrib_UI32(xSubscriber, "timeOut");
            oGoSub.Comment = BaseICD.GetAttrib(xSubscriber, "desc");
            oGoSub.cmdAfterInit = BaseICD.GetAttrib(xSubscriber, "cmdAfterInit").ToLower() == "true";

            XmlNode xCommands = SelectSingleNode(xSubscriber, "Commands");
            if (xCommands != null)
            {
                oGoSub.acLDevice = BaseICD.GetAttrib(xCommands, "idDev");
                oGoSub.cmdFailure = BaseICD.GetAttrib(xCommands, "cmdFailure");
                oGoSub.cmdSuccess = BaseICD.GetAttrib(xCommands, "cmdSuccess");
            }

            XmlNode xGSEControl = SelectSingleNode(xSubscriber, "GSEControl");
            if (xGSEControl != null)
            {
                oGoSub.GSE_ID = BaseICD.GetAttrib(xGSEControl, "appID");
                oGoSub.GCB_Name = BaseICD.GetAttrib(xGSEControl, "name");
                oGoSub.confRev = BaseICD.GetAttrib(xGSEControl, "confRev");
            }

            // Each address value is a P child whose type attribute names it, read through
            // GetAddress.
            XmlNode xAddress = SelectSingleNode(xSubscriber, "GSE/Address");
            if (xAddress != null)
            {
                oGoSub.MacAddres = GetAddress(xAddress, "MAC-Address");
                oGoSub.AddrAppId = GetAddress(xAddress, "APPID");
                oGoSub.AddrVlanPrior = GetAddress(xAddress, "VLAN-PRIORITY");
                oGoSub.AddrVlanId = GetAddress(xAddress, "VLAN-ID");
            }

            XmlNode xDataSet = SelectSingleNode(xSubscriber, "DataSet");
            if (xDataSet != null)
            {
                oGoSub.DataSetName = BaseICD.GetAttrib(xDataSet, "name");
            }

        }

        /// <summary>
        /// Detaches the element from the document; GoSubList still holds its entry.
        /// </summary>
        public void RemoveSubscriber(XmlNode xSubscriber)
        {
            IsChange = true;
            xSubscriber.ParentNode.RemoveChild(xSubscriber);
        }

        /// <summary>
        /// Requires a GOOSE/GOOSEIncoming element: the new Subscriber is appended there before
        /// SaveSubscriber fills it.
        /// </summary>
        public XmlNode AddSubscriber(GoSub_params oGoSub)
        {
            IsChange = true;

            XmlNode xSubscriber = xGOOSE.CreateElement("Subscriber");
            XmlNode xIncoming = GetGooseIncoming();
            xIncoming.AppendChild(xSubscriber);

            SaveSubscriber(xSubscriber, oGoSub);
            return xSubscriber;
        }

        /// <summary>
        /// Missing children are created by GetOrCreateNode and appended in the order Commands,
        /// GSEControl, GSE, DataSet, so a subscriber read by ReadSubscriber and saved again keeps
        /// its structure.
        /// </summary>
        public void SaveSubscriber(XmlNode xSubscriber, GoSub_params oGoSub)
        {
            IsChange = true;
            SetAttrib(xSubscriber, NameAttrib_activate, oGoSub.Activate);
            SetAttrib(xSubscriber, "timeOut", oGoSub.TimeOut);
            BaseICD.SetAttrib2(xGOOSE, xSubscriber, "desc", oGoSub.Comment);
            string sCmdAfter = "false";
            if (oGoSub.cmdAfterInit)
                sCmdAfter = "true";
            BaseICD.SetAttrib2(xGOOSE, xSubscriber, "cmdAfterInit", sCmdAfter);

            XmlNode xCommands = GetOrCreateNode(xSubscriber, "Commands");
            BaseICD.SetAttrib2(xGOOSE, xCommands, "idDev", oGoSub.acLDevice);
            BaseICD.SetAttrib2(xGOOSE, xCommands, "cmdSuccess", oGoSub.cmdSuccess);
            BaseICD.SetAttrib2(xGOOSE, xCommands, "cmdFailure", oGoSub.cmdFailure);

            XmlNode xGSEControl = GetOrCreateNode(xSubscriber, "GSEControl");
            BaseICD.SetAttrib2(xGOOSE, xGSEControl, "name", oGoSub.GCB_Name);
            BaseICD.SetAttrib2(xGOOSE, xGSEControl, "appID", oGoSub.GSE_ID);
            BaseICD.SetAttrib2(xGOOSE, xGSEControl, "confRev", oGoSub.confRev);

            XmlNode xGSE = GetOrCreateNode(xSubscriber, "GSE");
            XmlNode xAddress = GetOrCreateNode(xGSE, "Address");
            SetAddress(xAddress, "MAC-Address", oGoSub.MacAddres);
            SetAddress(xAddress, "APPID", oGoSub.AddrAppId);
            SetAddress(xAddress, "VLAN-PRIORITY", oGoSub.AddrVlanPrior);
            SetAddress(xAddress, "VLAN-ID", oGoSub.AddrVlanId);

            XmlNode xDataSet = GetOrCreateNode(xSubscriber, "DataSet");
            BaseICD.SetAttrib2(xGOOSE, xDataSet, "name", oGoSub.DataSetName);
        }

        /// <summary>
        /// Returns one more than the largest nMember in the DataSet. For example, members 1, 3 and
        /// 2 give 4, while an empty DataSet or a null subscriber gives 1. Values are parsed as
        /// bytes, so an nMember above 255 counts as 0.
        /// </summary>
        public UInt16 CalcNextNumber(XmlNode xSubscriber)
        {
            if (xSubscriber == null)
                return 1;
            UInt16 MaxIndex = 0;
            XmlNodeList xFcdaList = xSubscriber.SelectNodes("DataSet/FCDA");
            foreach (XmlNode xFcda in xFcdaList)
            {
                UInt16 NextNumber = GetAttrib_Byte(xFcda, "nMember");
                if (NextNumber > MaxIndex)
                    MaxIndex = NextNumber;
            }
            MaxIndex++;
            return MaxIndex;
        }

        /// <summary>
        /// Returns nMember as raw text and takes the description from the Command child, which is
        /// empty when that child is missing.
        /// </summary>
        public static void GetObjectName(XmlNode GoSubItem, ref String ObjNumber, ref String Comment)
        {
            ObjNumber = BaseICD.GetAttrib(GoSubItem, "nMember");
            Comment = "";
            XmlNode xComm = GoSubItem.SelectSingleNode("Command");
            if (xComm != null)
            {
                Comment = BaseICD.GetAttrib(xComm, "desc");
            }
        }

        /// <summary>
        /// A missing or non-numeric activate attribute gives 0, because the conversion exception is
        /// swallowed.
        /// </summary>
        public static int GetObjectActivate(XmlNode Fcda)
        {
            Int32 val = 0;
            try
            {
                val = Convert.ToInt32(BaseICD.GetAttrib(Fcda, NameAttrib_activate));
            }
            catch { }
            return val;
        }

        /// <summary>
        /// FcdaXml captures the whole inner XML so that SaveObject can restore the DO and Command
        /// subtree unchanged.
        /// </summary>
        public void ReadObject(XmlNode xFcda, ref GoObj_params oGoExtObj)
        {
            oGoExtObj.Activate = GetAttrib_Byte(xFcda, NameAttrib_activate);
            oGoExtObj.fc = BaseICD.GetAttrib(xFcda, "fc");
            oGoExtObj.ObjNumber = GetAttrib_Byte(xFcda, "nMember");
            oGoExtObj.evalQuality = BaseICD.GetAttrib(xFcda, "evalQuality");
            oGoExtObj.gooseType = BaseICD.GetAttrib(xFcda, "gooseType");
            oGoExtObj.FcdaXml = xFcda.InnerXml;

            XmlNode xDO = SelectSingleNode(xFcda, "DO");
            if (xDO != null)
            {
                oGoExtObj.DoName = BaseICD.GetAttrib(xDO, "name");
                oGoExtObj.cdc = BaseICD.GetAttrib(xDO, "cdc");
                oGoExtObj.DaName = BaseICD.GetAttrib(xDO, "daName");
                string bType = "";
                // bType is replaced only when a suitable descendant is found; otherwise the
                // caller's value remains.
                if (FindBType(xDO, ref bType))
                    oGoExtObj.bType = bType;
            }

            XmlNode xCommand = SelectSingleNode(xFcda, "Command");
            if (xCommand != null)
            {
                oGoExtObj.idDev = BaseICD.GetAttrib(xCommand, "idDev");
                oGoExtObj.fMaxVal = GetAttrib_Single(xCommand, "maxVal");
                oGoExtObj.cScale = GetAttrib_SByte(xCommand, "scale");
                oGoExtObj.Comment = BaseICD.GetAttrib(xCommand, "desc");
                XmlNode xCmd = SelectSingleNode(xCommand, "Cmd");
                if (xCmd != null)
                    oGoExtObj.Cmd = BaseICD.GetAttrib(xCmd, "cmd");
            }

        }

        /// <summary>
        /// An empty type or struct, in any letter case, is not treated as a basic type.
        /// </summary>
        private bool IsBType(string sType)
        {
            if (sType.ToLower() == "struct" || sType == "")
                return false;
            return true;
        }
        /// <summary>
        /// Searches depth first in document order: a node matches when its bType is a basic type
        /// and its dchg is true, and the first match ends the search.
        /// </summary>
        private bool FindBType(XmlNode xParent, ref string bType)
        {
            string s = BaseICD.GetAttrib(xParent, "bType");
            bool dchg = BaseICD.GetAttrib(xParent, "dchg").ToLower() == "true";
            if (IsBType(s))
            {
                if (dchg)
                {
                    bType = s;
                    return true;
                }
            }
            foreach (XmlNode xNext in xParent.ChildNodes)
            {
                if (FindBType(xNext, ref bType))
                    return true;
            }
            return false;
        }

        public void RemoveObject(XmlNode xFcda)
        {
            IsChange = true;
            xFcda.ParentNode.RemoveChild(xFcda);
        }

        /// <summary>
        /// Returns null and leaves IsChange untouched when the subscriber has no DataSet element.
        /// </summary>
        public XmlNode AddObject(XmlNode xSubscriber, GoObj_params oGoExtObj)
        {
            XmlNode xDataSet = SelectSingleNode(xSubscriber, "DataSet");
            if (xDataSet == null)
                return null;
            IsChange = true;
            XmlNode xFcda = xGOOSE.CreateElement("FCDA");
            xDataSet.AppendChild(xFcda);

            SaveObject(xFcda, oGoExtObj);
            return xFcda;
        }

        /// <summary>
        /// Increments both counters, so on the first call in a process the names are DO_1 and DA_1
        /// and the comment is DO_1.DA_1. pObj.cdc must be set beforehand, because it goes into the
        /// generated DO element, which has an empty daName and bType and dchg set to true.
        /// </summary>
        public void FillDaObject(ref GoObj_params pObj)
        {
            DoNameCounter++;
            DaNameCounter++;
            pObj.DoName = "DO_" + Convert.ToString(DoNameCounter);
            pObj.DaName = "DA_" + Convert.ToString(DaNameCounter);
            pObj.Comment = pObj.DoName + "." + pObj.DaName;
            string FcdaXml = "<DO name=\"{0}\" cdc=\"{1}\" daName=\"\" bType=\"\" dchg=\"true\"/>";
            pObj.FcdaXml = String.Format(FcdaXml, pObj.DoName, pObj.cdc);
        }

        /// <summary>
        /// Increments only DoNameCounter, so after mixed calls to FillObject and FillDaObject the
        /// DO and DA numbers no longer match.
        /// </summary>
        public void FillObject(DataTypeTemplates oDTT, DoTypeForGooseObject doType, ref GoObj_params pObj)
        {
            DoNameCounter++;
            pObj.cdc = doType.cdc;
            pObj.fc = doType.fc;
            pObj.DoName = "DO_" + Convert.ToString(DoNameCounter);
            pObj.DaName = "";
            pObj.Comment = doType.id + "." + pObj.DoName;
            pObj.FcdaXml = oDTT.GetDoXml(ref pObj, doType.DoTypeNode);
        }

        /// <summary>
        /// Order matters here: replacing InnerXml first discards existing children, including
        /// Command. The DO attributes are then patched, and Command and Cmd are recreated. bType is
        /// written only when DaName is set and the type is not STRUCT.
        /// </summary>
        public void SaveObject(XmlNode xFcda, GoObj_params oGoExtObj)
        {
            IsChange = true;

            SetAttrib(xFcda, NameAttrib_activate, oGoExtObj.Activate);
            BaseICD.SetAttrib2(xGOOSE, xFcda, "fc", oGoExtObj.fc);
            SetAttrib(xFcda, "nMember", oGoExtObj.ObjNumber);
            BaseICD.SetAttrib2(xGOOSE, xFcda, "evalQuality", oGoExtObj.evalQuality);
            BaseICD.SetAttrib2(xGOOSE, xFcda, "gooseType", oGoExtObj.gooseType);
            if (oGoExtObj.FcdaXml != "")
                xFcda.InnerXml = oGoExtObj.FcdaXml;

            XmlNode xDO = SelectSingleNode(xFcda, "DO");
            if (xDO != null)
            {
                BaseICD.SetAttrib2(xGOOSE, xDO, "daName", oGoExtObj.DaName);
                if (oGoExtObj.cdc != "")
                    BaseICD.SetAttrib2(xGOOSE, xDO, "cdc", oGoExtObj.cdc);
                if ((oGoExtObj.DaName != "") && (oGoExtObj.bType.ToUpper() != "STRUCT"))
                    BaseICD.SetAttrib2(xGOOSE, xDO, "bType", oGoExtObj.bType);
            }

            XmlNode xCommand = GetOrCreateNode(xFcda, "Command");
            BaseICD.SetAttrib2(xGOOSE, xCommand, "idDev", oGoExtObj.idDev);
            // Convert.ToString on a float follows the current culture and may write a comma, which
            // GetAttrib_Single accepts when reading it back.
            BaseICD.SetAttrib2(xGOOSE, xCommand, "maxVal", Convert.ToString(oGoExtObj.fMaxVal));
            BaseICD.SetAttrib2(xGOOSE, xCommand, "scale", Convert.ToString(oGoExtObj.cScale));
            BaseICD.SetAttrib2(xGOOSE, xCommand, "desc", oGoExtObj.Comment);

            XmlNode xCmd = GetOrCreateNode(xCommand, "Cmd");
            BaseICD.SetAttrib2(xGOOSE, xCmd, "cmd", oGoExtObj.Cmd);
        }

        /// <summary>
        /// Finds an outgoing GSE element by both attributes; a value containing a single quote
        /// makes the XPath invalid, and the wrapper then returns null.
        /// </summary>
        public XmlNode GetGSE(string LDevInst, string CBName)
        {
            return SelectSingleNode(xGOOSE, PathGSEOut + String.Format("[@ldInst='{0}' and @cbName='{1}']", LDevInst, CBName));
        }

        /// <summary>
        /// Returns the GSE element for the pair, appending a new one under GOOSEOutgoing if none
        /// exists. An existing element was matched on ldInst and cbName, so only a different
        /// activate value causes it to be rewritten.
        /// </summary>
        public XmlNode SetGSE(string ldInst, string cbName, bool Activate)
        {
            IsChange = true;
            XmlNode xGSE = GetGSE(ldInst, cbName);
            string ldInst_old = "";
            string cbName_old = "";
            bool Activate_old = true;
            if (xGSE == null)
            {
                XmlNode xGooseOut = GetGooseOutgoing();
                xGSE = xGOOSE.CreateElement("GSE");
                xGooseOut.AppendChild(xGSE);
            }
            else
            {
                ldInst_old = BaseICD.GetAttrib(xGSE, "ldInst");
                cbName_old = BaseICD.GetAttrib(xGSE, "cbName");
                Activate_old = GetAttrib_Bool(xGSE, NameAttrib_activate);
            }
            if ((Activate_old != Activate) || (ldInst_old != ldInst) || (cbName_old != cbName))
            {
                BaseICD.SetAttrib2(xGOOSE, xGSE, "ldInst", ldInst);
                BaseICD.SetAttrib2(xGOOSE, xGSE, "cbName", cbName);
                SetAttrib(xGSE, NameAttrib_activate, Activate);
                IsChange = true;
            }
            return xGSE;
        }

        /// <summary>
        /// Does nothing when no matching GSE element exists.
        /// </summary>
        public void RemoveGSE(string ldInst, string cbName)
        {
            XmlNode xGSE = GetGSE(ldInst, cbName);
            if (xGSE != null)
                xGSE.ParentNode.RemoveChild(xGSE);
        }

        private XmlNode SelectAddress(XmlNode xAddress, string sType)
        {
            return SelectSingleNode(xAddress, String.Format("P[@type='{0}']", sType));
        }

        /// <summary>
        /// A missing P entry reads as an empty string.
        /// </summary>
        private string GetAddress(XmlNode xAddress, string sType)
        {
            XmlNode xNext = SelectAddress(xAddress, sType);
            if (xNext != null)
                return xNext.InnerText;
            return "";
        }

        /// <summary>
        /// Creates the P element with its type attribute on first use, then overwrites its text.
        /// </summary>
        private void SetAddress(XmlNode xAddress, string sType, string sValue)
        {
            XmlNode xP = SelectAddress(xAddress, sType);
            if (xP == null)
            {
                xP = xGOOSE.CreateElement("P");
                BaseICD.SetAttrib2(xGOOSE, xP, "type", sType);
                xAddress.AppendChild(xP);
            }
            xP.InnerText = sValue;
        }

        /// <summary>
        /// sName is used both as an XPath expression and as an element name, so it must be a plain
        /// element name; a new node is appended as the last child.
        /// </summary>
        private XmlNode GetOrCreateNode(XmlNode xParent, String sName)
        {
            XmlNode xRes = SelectSingleNode(xParent, sName);
            if (xRes == null)
            {
                xRes = xGOOSE.CreateElement(sName);
                xParent.AppendChild(xRes);
            }
            return xRes;
        }

        /// <summary>
        /// Writes true as 1 and false as 0, the same form GetAttrib_Bool reads.
        /// </summary>
        private void SetAttrib(XmlNode x, string AttrName, bool AttrVal)
        {
            string sVal = "0";
            if (AttrVal)
                sVal = "1";
            BaseICD.SetAttrib2(xGOOSE, x, AttrName, sVal);
        }
        private void SetAttrib(XmlNode x, string AttrName, byte AttrVal)
        {
            BaseICD.SetAttrib2(xGOOSE, x, AttrName, Convert.ToString(AttrVal));
        }
        private void SetAttrib(XmlNode x, String AttrName, UInt16 AttrVal)
        {
            BaseICD.SetAttrib2(xGOOSE, x, AttrName, Convert.ToString(AttrVal));
        }
        private void SetAttrib(XmlNode x, String AttrName, UInt32 AttrVal)
        {
            BaseICD.SetAttrib2(xGOOSE, x, AttrName, Convert.ToString(AttrVal));
        }
        /// <summary>
        /// Only the text 1, after trimming, counts as true; true or yes read as false.
        /// </summary>
        public bool GetAttrib_Bool(XmlNode x, String sAttribName)
        {
            return BaseICD.GetAttrib(x, sAttribName).Trim() == "1";
        }
        /// <summary>
        /// A new NumberFormatInfo uses the invariant separator, a dot, so a comma is turned into a
        /// dot first and 1,5 reads as 1.5. No exception is caught here, so empty or unparsable text
        /// throws to the caller.
        /// </summary>
        public float GetAttrib_Single(XmlNode x, String sAttribName)
        {
            String s = BaseICD.GetAttrib(x, sAttribName);
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            string dec = nfi.CurrencyDecimalSeparator;
            if (s.IndexOf(",") >= 0 && dec != ",")
                s = s.Replace(",", dec);
            else if (s.IndexOf(".") >= 0 && dec != ".")
                s = s.Replace(".", dec);
            float fv = Convert.ToSingle(s, nfi);
            return fv;
        }

        /// <summary>
        /// Parses in base 10; a missing, empty, non-numeric or out-of-range value becomes 0. The
        /// UI32, Byte and SByte readers below follow the same pattern, so 300 read as a byte gives
        /// 0.
        /// </summary>
        public UInt16 GetAttrib_UI16(XmlNode x, String sAttribName)
        {
            UInt16 uiAcVal = 0;
            try
            {
                uiAcVal = Convert.ToUInt16(BaseICD.GetAttrib(x, sAttribName), 10);
            }
            catch { }
            return uiAcVal;
        }
        public UInt32 GetAttrib_UI32(XmlNode x, String sAttribName)
        {
            UInt32 uiAcVal = 0;
            try
            {
                uiAcVal = Convert.ToUInt32(BaseICD.GetAttrib(x, sAttribName), 10);
            }
            catch { }
            return uiAcVal;
        }
        public byte GetAttrib_Byte(XmlNode x, String sAttribName)
        {
            byte Val = 0;
            try
            {
                Val = Convert.ToByte(BaseICD.GetAttrib(x, sAttribName), 10);
            }
            catch { }
            return Val;
        }
        public SByte GetAttrib_SByte(XmlNode x, String sAttribName)
        {
            SByte sVal = 0;
            try
            {
                sVal = Convert.ToSByte(BaseICD.GetAttrib(x, sAttribName), 10);
            }
            catch { }
            return sVal;
        }
        /// <summary>
        /// Turns an invalid XPath expression or a null parent into a null result instead of an
        /// exception; most lookups in this class go through it.
        /// </summary>
        private XmlNode SelectSingleNode(XmlNode xParentNode, string Path)
        {
            XmlNode xNode = null;
            try
            {
                xNode = xParentNode.SelectSingleNode(Path);
            }
            catch { }
            return xNode;
        }
        private void CopyAttrib(XmlNode xFrom, XmlNode xTo, string AttrName)
        {
            BaseICD.SetAttrib2(xGOOSE, xTo, AttrName, BaseICD.GetAttrib(xFrom, AttrName));
        }

        /// <summary>
        /// Attributes with a namespace prefix are skipped; all others are copied by name and value,
        /// overwriting same-named attributes on the target.
        /// </summary>
        private void CopyAttributes(XmlNode xFrom, XmlNode xTo)
        {
            foreach (XmlAttribute xAttrib in xFrom.Attributes)
            {
                if (xAttrib.Prefix != "")
                    continue;
                BaseICD.SetAttrib2(xGOOSE, xTo, xAttrib.Name, xAttrib.Value);
            }
        }

    }
}
