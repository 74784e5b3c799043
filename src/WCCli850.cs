/*
 * Edits the Cli850 client section of a WinConfig document as a separate XmlDocument. The
 * constructor imports a deep copy of WC.GetCli850() or, when that is null, parses a built-in
 * default, so edits here do not modify WC's node. Two remote-server entries are handled: MMXU,
 * with up to five measured-value DOs, and YLTC, with one TapChg DO. The Get methods read
 * addresses, names and DO references into ref parameters. The _1 setters patch existing values,
 * while the _2 setters rebuild the Communication, IED and LN subtrees from a client UserICD and
 * its type definitions. Every setter raises IsChange, which only the constructor clears.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SCL_Template
{
	/// <summary>
	/// Класс для управления компонентой сервера Cli850 файла WinConfig.xml
	/// Есть возможность апгрейда в зависимости от требований
	/// 
	/// </summary>
	public class WCCli850
	{
    /// <summary>
    /// These paths are evaluated from the XmlDocument node, so the root element must be named
    /// protocol for the first three to match. PathLDevice is evaluated relative to an IED node.
    /// </summary>
    protected const string PathGeneral     = "protocol/General";
		protected const string PathMMXU     = "protocol/RemoteServers/Remote[@name='MMXU']";
    protected const string PathYLTC     = "protocol/RemoteServers/Remote[@name='YLTC']";
    protected const string PathLDevice  = "AccessPoint/Server/LDevice";
		/// <summary>
		/// Values of the DO id attribute that identify each MMXU quantity; SetMMXU_1 repeats the
		/// same ids as literals.
		/// </summary>
		protected const string DoMMXUIdU    = "Vol";
		protected const string DoMMXUIdI    = "Amp";
		protected const string DoMMXUIdF    = "Hz";
		protected const string DoMMXUIdPhi  = "PwrFact";
		protected const string DoMMXUIdQ    = "VolAmpr";
    public bool IsChange;
    public XmlDocument xCli850; //Управляемый подразд.документов в WC
		
    #region Конструктор
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="WC">Документ с параметрами</param>
    public WCCli850(WinConfig WC)
		{
      IsChange = false;
      xCli850 = new XmlDocument();
      XmlNode xServer = WC.GetCli850();
      if(xServer != null)
      {
        // ImportNode with deep=true copies the whole subtree into this document.
        XmlNode xn = xCli850.ImportNode(xServer, true);
        xCli850.AppendChild(xn);
      }
      else 
      {
        xCli850.LoadXml(SCL_Template_WC.Template_WC.Get_Cli850());
      }
		}
    #endregion
		
    #region прямой доступ к узлу MMXU
		public XmlNode GetServerMMXU()
		{
			XmlNode xServer = null;
			try
			{
        // XPath errors are swallowed, so null means either no match or a failed query.
        xServer = xCli850.SelectSingleNode(PathMMXU);
			}
			catch{}
			return xServer;
		}
		public XmlNode GetIp(XmlNode xRemote)
		{
			// Returns the P element of type IP under the remote's Address, or null when any level
			// is missing.
			return SelectSingleNode(xRemote,"Communication/SubNetwork/ConnectedAP/Address/P[@type='IP']");
		}
    public XmlNode GetNetMask(XmlNode xRemote)
    {
			return SelectSingleNode(xRemote,"Communication/SubNetwork/ConnectedAP/Address/P[@type='IP-SUBNET']");
    }
    #endregion
    #region прямой доступ к узлу сервера YLTC
    public XmlNode GetServerYLTC()
    {
      XmlNode xServer = null;
      try
      {
        xServer = xCli850.SelectSingleNode(PathYLTC);
      }
      catch{}
      return xServer;
    }
    #endregion

    #region доступ к флагам сервера MMXU
    /// <summary>
    /// The parameters keep their incoming values when General is missing, so callers should
    /// initialize them; when General exists, all seven are overwritten.
    /// </summary>
    public void GetGeneral(ref bool Using,ref bool YLTCconnected,ref bool Interpret,ref bool InvertPhi,
                                    ref bool InvertCos,ref bool UsedFreq,ref bool UsedPhi)
    {
      XmlNode Gen = null;
      try
      {
        Gen = xCli850.SelectSingleNode(PathGeneral);
      }
      catch{}
      if(Gen != null)
      {
        Using = GetFlag(Gen,"activate");
        YLTCconnected = GetFlag(Gen,"isUsedYLTC");
        Interpret = GetFlag(Gen,"phiIndCap");
        InvertPhi = GetFlag(Gen,"phiInverted");
        InvertCos = GetFlag(Gen,"cosInverted");
        UsedFreq = GetFlag(Gen,"isUsedFreq");
        UsedPhi = GetFlag(Gen,"isUsedPhi");
      }
    }
    public void SetGeneral(bool Using,bool YLTCconnected,bool Interpret,
                           bool InvertPhi,bool InvertCos,bool UsedFreq,bool UsedPhi)
    {
      // IsChange is raised even when General is missing and nothing gets written.
      IsChange = true;
      XmlNode Gen = null;
      try
      {
        Gen = xCli850.SelectSingleNode(PathGeneral);
      }
      catch{}
      if(Gen != null)
      {
        SetFlag(Gen,"activate",Using);
        SetFlag(Gen,"isUsedYLTC",YLTCconnected);
        SetFlag(Gen,"phiIndCap",Interpret);
        SetFlag(Gen,"phiInverted",InvertPhi);
        SetFlag(Gen,"cosInverted",InvertCos);
        SetFlag(Gen,"isUsedFreq",UsedFreq);
        SetFlag(Gen,"isUsedPhi",UsedPhi);
      }
    }
    protected void SetFlag(XmlNode fn,string FlagName,bool Flag)
    {
      // Flags are stored as "1" or "0". GetFlag also accepts "true" in any case, so a hand-written
      // "True" reads as set and is rewritten as "1" by the next SetGeneral.
      string Val = "0";
      if(Flag) Val = "1";
      BaseICD.SetAttrib2(xCli850,fn,FlagName,Val);
    }
    protected bool GetFlag(XmlNode fn,string FlagName)
    {
      string s = BaseICD.GetAttrib(fn,FlagName);
      return s == "1"
        || s.ToLower() == "true";
    }
    
    #endregion доступ к флагам для MMXU

    #region Получить параметры MMXU
		/// <summary>
		/// Walks the MMXU remote to its IP text, IED name, first LDevice and first LN. Each DO
		/// reference becomes prefix+lnClass+inst, then ".", then the DO name. Example: IED "IED1",
		/// inst "LD0", LN class "MMXU" inst "1" and DO name "PhV" give MMSDomain "IED1LD0" and DoU
		/// "MMXU1.PhV". All outputs are reset first, with the scales set to "1.0".
		/// </summary>
		public void GetMMXU(ref string IEDName,ref string IpAddress,ref string MMSDomain,
			ref string DoU,ref string DoUScale,ref string DoI,ref string DoIScale,
			ref string DoF,ref string DoFScale,ref string DoPhi,ref string DoPhiScale,
			ref string DoQ,ref string DoQScale)
		{
			IEDName = "";MMSDomain = "";IpAddress = "";
			DoU = "";DoI = "";DoF = ""; DoPhi = ""; DoQ = "";
			DoUScale = "1.0";DoIScale = "1.0";DoFScale = "1.0"; DoPhiScale = "1.0";
			DoQScale = "1.0";

			XmlNode xRemote = GetServerMMXU();
			if(xRemote != null)
			{
				XmlNode xn =  GetIp(xRemote);
				if(xn != null) IpAddress = xn.InnerText;
				xRemote = SelectSingleNode(xRemote,"IED");
				if(xRemote != null)
				{
					IEDName = BaseICD.GetAttrib(xRemote,"name");
					xRemote = SelectSingleNode(xRemote,PathLDevice);
					if(xRemote != null)
					{
            MMSDomain = IEDName + BaseICD.GetAttrib(xRemote,"inst");
						xRemote = SelectSingleNode(xRemote,"LN");
						string Prefix = BaseICD.GetAttrib(xRemote,"prefix")+
							BaseICD.GetAttrib(xRemote,"lnClass")+BaseICD.GetAttrib(xRemote,"inst");
						if(xRemote != null)
						{
							GetDo(xRemote,DoMMXUIdU,Prefix,ref DoU,ref DoUScale);
							GetDo(xRemote,DoMMXUIdI,Prefix,ref DoI,ref DoIScale);
							GetDo(xRemote,DoMMXUIdF,Prefix,ref DoF,ref DoFScale);
							GetDo(xRemote,DoMMXUIdPhi,Prefix,ref DoPhi,ref DoPhiScale);
							GetDo(xRemote,DoMMXUIdQ,Prefix,ref DoQ,ref DoQScale);
						}
					}
				}
			}
		}
		/// <summary>
		/// A missing DO empties DoDescr but leaves ScaleFactor as preset by the caller. An empty
		/// scaleFactor attribute also becomes "1.0".
		/// </summary>
		private void GetDo(XmlNode xDoList,string DoName,string Prefix,ref string DoDescr,ref string ScaleFactor)
		{
			DoDescr = "";
			XmlNode xn = SelectSingleNode(xDoList,"DO[@id='"+DoName+"']");
			if(xn != null)
			{
				DoDescr = Prefix+"."+BaseICD.GetAttrib(xn,"name");
        ScaleFactor = BaseICD.GetAttrib(xn, "scaleFactor");
        if (ScaleFactor.Length == 0) ScaleFactor = "1.0";
      }
		}
    #endregion

		#region установить параметры MMXU
		#region (для совместимости со старым вариантом документа)
		/// <summary>
		/// Changes only nodes that already exist: the IP text, iedName on ConnectedAP, the IED
		/// name, and the scaleFactor of each of the five DOs found by id; nothing is created.
		/// MMSDomain becomes IEDName plus the LDevice inst, or stays empty.
		/// </summary>
		public void SetMMXU_1 (string	IEDName,string IpAddress,
														string	scaleFactU,string	scaleFactI, string	scaleFactF, string	scaleFactPHI, string	scaleFactQ,
														ref string MMSDomain)
    {
      MMSDomain = ""; 
      IsChange = true;
      XmlNode xRemote = GetServerMMXU();
			if(xRemote != null)
			{
				XmlNode xn =  GetIp(xRemote);
				if(xn != null) xn.InnerText = IpAddress;
				XmlNode xConAP = SelectSingleNode(xRemote,"Communication/SubNetwork/ConnectedAP");
				if (xConAP != null) BaseICD.SetAttrib2(xCli850, xConAP, "iedName", IEDName);
				XmlNode xIED = SelectSingleNode(xRemote,"IED");
				if(xIED != null) BaseICD.SetAttrib2(xCli850, xIED, "name", IEDName);
				// If IED is missing, the helper's catch turns the null parent into a null result,
				// and MMSDomain stays empty.
				XmlNode xLDev = SelectSingleNode(xIED,PathLDevice);
				if(xLDev != null) MMSDomain = IEDName+BaseICD.GetAttrib(xLDev,"inst");

        XmlNode xLN;
        // Each path takes the first DO with that id found under the first matching LN.
        xLN = SelectSingleNode(xRemote, "IED/AccessPoint/Server/LDevice/LN/DO[@id='Vol']");
        if (xLN != null) BaseICD.SetAttrib2(xCli850, xLN, "scaleFactor", scaleFactU);
        xLN = SelectSingleNode(xRemote, "IED/AccessPoint/Server/LDevice/LN/DO[@id='Amp']");
        if (xLN != null) BaseICD.SetAttrib2(xCli850, xLN, "scaleFactor", scaleFactI);
        xLN = SelectSingleNode(xRemote, "IED/AccessPoint/Server/LDevice/LN/DO[@id='Hz']");
        if (xLN != null) BaseICD.SetAttrib2(xCli850, xLN, "scaleFactor", scaleFactF);
        xLN = SelectSingleNode(xRemote, "IED/AccessPoint/Server/LDevice/LN/DO[@id='PwrFact']");
        if (xLN != null) BaseICD.SetAttrib2(xCli850, xLN, "scaleFactor", scaleFactPHI);
        xLN = SelectSingleNode(xRemote, "IED/AccessPoint/Server/LDevice/LN/DO[@id='VolAmpr']");
        if (xLN != null) BaseICD.SetAttrib2(xCli850, xLN, "scaleFactor", scaleFactQ);
      }
    }
    #endregion
		#region (новый вариант)
    /// <summary>
    /// One requested quantity. Name is the DO id, DoName the server DO name, ScaleFactor is copied
    /// verbatim, and DoTypeNode is the DOType whose children are mirrored under the DO.
    /// </summary>
    public struct DO_MMXU
    {
      public string Name;
      public string DoName;
      public string ScaleFactor;
      public XmlNode DoTypeNode;
    }
    /// <summary>
    /// Параметры элементов
    /// </summary>
    /// <param name="ClientDoc">Документ клиента, включая DataTypes</param>
    /// <param name="xLDevice">Узел LDevice, клонируемый</param>
    /// <param name="xLNode">Узел LN, из которой формируются мгновенные значения</param>
    /// <param name="DoList">Перечень передаваемых мгновенных значений</param>
    public void SetMMXU_2(UserICD ClientDoc, XmlNode xLDevice, XmlNode xLNode, List<DO_MMXU> DoList)
    {      
      // Communication is rebuilt from the client document. The LDevice is then replaced by a
      // single fresh LN, so DOs from an earlier configuration are discarded. A repeated Name in
      // DoList reuses the DO created for its first occurrence and appends another set of children
      // to it.
      IsChange = true;
      XmlNode xServer_MMXU = GetServerMMXU();
      if (xServer_MMXU != null)
      {
        BuildCommunication(ClientDoc, xServer_MMXU);

        XmlNode xLN_Parent = BuildIED_ToLN(xLDevice, xLNode, xServer_MMXU);
        XmlNode xDO;
        XmlNode xDOType;
        foreach (DO_MMXU Doi in DoList)
        {
          xDO = SelectSingleNode(xLN_Parent, "DO[@id='" + Doi.Name + "']");
          if (xDO == null) //Если DO не существует, он создается
          {
            xDO = xCli850.CreateElement("DO");
            BaseICD.SetAttrib2(xCli850, xDO, "id", Doi.Name);
            xLN_Parent.AppendChild(xDO);
          }
          xDOType = Doi.DoTypeNode;
          BaseICD.SetAttrib2(xCli850, xDO, "name", Doi.DoName);
          CopyAttrib(xDOType, xDO, "cdc");
          BaseICD.SetAttrib2(xCli850, xDO, "scaleFactor", Doi.ScaleFactor);
          // Only children whose fc is MX, or that have no fc, are attached.
          CreateDoNew(ClientDoc,xDO, xDOType, "MX"); //xDOi - созданный узел, xDoType - образец
        }
      }
    }
    /// <summary>
    /// Recursively mirrors a DOType or DAType: each child becomes an element with the same tag and
    /// name. SDO children get bType Struct and recurse into their DOType; other children keep bType
    /// and recurse into their DAType when it is STRUCT. A child whose upper-cased fc differs from
    /// fc is built but not attached; for example, "mx" matches "MX".
    /// </summary>
    private void CreateDoNew(UserICD ClientDoc, XmlNode xDO_NEW, XmlNode xDoType, string fc)
    {
      bool IsSDO = false;
      bool Skip = false;
      XmlNode xSubType,xDOType_new;
      string FC;
      foreach (XmlNode xtn in xDoType.ChildNodes)
      {
        Skip = false;
        xSubType = xCli850.CreateElement(xtn.Name);
        CopyAttrib(xtn, xSubType, "name");
        if (xtn.Name == "SDO")
        {
          // continue also skips the append, so any SDO after the first yields no element.
          if (IsSDO) continue;
          IsSDO = true;
          BaseICD.SetAttrib2(xCli850, xSubType, "bType", "Struct");
          xDOType_new = ClientDoc.GetDoTypeNode(BaseICD.GetAttrib(xtn, "type"));
          if (xDOType_new != null) CreateDoNew(ClientDoc, xSubType, xDOType_new, fc);
        }
        else
        {
          FC = BaseICD.GetAttrib(xtn, "fc");
          if (FC != "")
          {
            if (FC.ToUpper() == fc)
              CopyAttrib(xtn, xSubType, "fc");
            else
              Skip = true;
          }
          CopyAttrib(xtn, xSubType, "bType");
          if (BaseICD.GetAttrib(xtn,"bType").ToUpper() == "STRUCT")
          {
            xDOType_new = ClientDoc.GetDaTypeNode(BaseICD.GetAttrib(xtn, "type"));
            if (xDOType_new != null) CreateDoNew(ClientDoc, xSubType, xDOType_new, fc);
          }
        }
        if (!Skip) xDO_NEW.AppendChild(xSubType);
      }
    }
		/// <summary>
		/// Assumes xLDevice sits at IED/AccessPoint/Server/LDevice: two ParentNode steps reach the
		/// AccessPoint and a third reaches the IED, and their names are copied. RemoveAll also
		/// drops the LDevice's attributes, so inst is copied afresh, and the returned LN carries
		/// the unprefixed attributes of xLN.
		/// </summary>
		private XmlNode BuildIED_ToLN(XmlNode xLDevice,XmlNode xLN,XmlNode xServer_NEW)
		{
			XmlNode xAP = xLDevice.ParentNode.ParentNode;
			XmlNode xIED = xAP.ParentNode;
			XmlNode xIED_CLON = SelectSingleNode(xServer_NEW,"IED");
			CopyAttrib(xIED,xIED_CLON,"name");
			XmlNode xAP_CLON = SelectSingleNode(xIED_CLON,"AccessPoint");
			CopyAttrib(xAP,xAP_CLON,"name");
			
			XmlNode xLD_Clon = SelectSingleNode(xAP_CLON,"Server/LDevice");
			xLD_Clon.RemoveAll();
			CopyAttrib(xLDevice,xLD_Clon,"inst");

			XmlNode xLnCLon = xCli850.CreateElement("LN");
      CopyAttributes(xLN, xLnCLon);
      xLD_Clon.AppendChild(xLnCLon);
			return xLnCLon;
		}
    /// <summary>
    /// Replaces the remote's Communication with a copy of the client's first SubNetwork, its first
    /// ConnectedAP and that AP's Address P elements, including attributes and text. A newly created
    /// Communication is placed first among the remote's children.
    /// </summary>
    private void BuildCommunication(UserICD ClientDoc, XmlNode xRemoteServer)
    {
      string NODENAME = "Communication";
      XmlNode xClientCom = ClientDoc.GetCommunication();
      XmlNode xRemoteCom = SelectSingleNode(xRemoteServer, NODENAME);
      if (xRemoteCom == null)
      {
        xRemoteCom = xCli850.CreateElement(NODENAME);
        xRemoteServer.PrependChild(xRemoteCom);
      }
      else
      {
        // RemoveAll clears the attributes of the existing Communication as well as its children.
        xRemoteCom.RemoveAll();
      }
      NODENAME = "SubNetwork";
      XmlNode xSubNetWork = xCli850.CreateElement(NODENAME);
      XmlNode xSubNetWork_src = ClientDoc.SelectSingleNode(xClientCom, "scl:" + NODENAME);
      if (xSubNetWork_src != null) CopyAttributes(xSubNetWork_src, xSubNetWork);
      xRemoteCom.AppendChild(xSubNetWork);


      NODENAME = "ConnectedAP";
      XmlNode xmlAP = ClientDoc.SelectSingleNode(xSubNetWork_src, "scl:" + NODENAME);
      XmlNode xConnAP = xCli850.CreateElement(NODENAME); //<ConnectedAP>

      if (xmlAP != null) CopyAttributes(xmlAP, xConnAP);
      xSubNetWork.AppendChild(xConnAP);

      NODENAME = "Address";
      XmlNode xAddress = xCli850.CreateElement(NODENAME); //<Address>
      
      XmlNode xCliAddr = ClientDoc.SelectSingleNode(xmlAP, "scl:" + NODENAME);
      if (xCliAddr != null)
      {
        foreach (XmlNode xp in xCliAddr.ChildNodes)
        {
          XmlNode xCreP = xCli850.CreateElement(xp.Name);
          CopyAttributes(xp, xCreP);
          xCreP.InnerText = xp.InnerText;
          xAddress.AppendChild(xCreP);
        }
      }
      xConnAP.AppendChild(xAddress);
      if (GetNetMask(xRemoteServer) == null)
      {
        XmlNode xMask = xCli850.CreateElement("P");
        XmlAttribute xA = xCli850.CreateAttribute("type");
        xA.Value = "IP-SUBNET";
        xMask.Attributes.Append(xA);
        xMask.InnerText = "255.255.255.0";
        xAddress.AppendChild(xMask);
      }
      if (GetIp(xRemoteServer) == null)
      {
        XmlNode xIP = xCli850.CreateElement("P");
        XmlAttribute xA = xCli850.CreateAttribute("type");
        xA.Value = "IP";
        xIP.Attributes.Append(xA);
        xIP.InnerText = "0.0.0.0";
        xAddress.AppendChild(xIP);
      }

    }

    #endregion
    #endregion
    #region Параметры YTLC - управление устройством регулировки РПН
    /// <summary>
    /// Follows the same walk as GetMMXU. DoTapChg is the LN reference alone when TapChg is missing,
    /// and gains "." plus the DO name otherwise; for example, class "YLTC", inst "1" and name
    /// "TapChg" give "YLTC1.TapChg".
    /// </summary>
    public void GetYTLC(ref string IEDName, ref string IpAddress, ref string MMSDomain, 
      ref string DoTapChg,ref string orIdent)
    {
      IpAddress = ""; IEDName = ""; MMSDomain = ""; DoTapChg = "";orIdent = "";
      XmlNode xRemote = GetServerYLTC();
      if (xRemote != null)
      {
        XmlNode xn = GetIp(xRemote);
        if (xn != null) IpAddress = xn.InnerText;
        xRemote = SelectSingleNode(xRemote, "IED");
        if (xRemote != null)
        {
          IEDName = BaseICD.GetAttrib(xRemote, "name");
          xRemote = SelectSingleNode(xRemote, PathLDevice);
          if (xRemote != null)
          {
            MMSDomain = IEDName + BaseICD.GetAttrib(xRemote, "inst");
            xRemote = SelectSingleNode(xRemote, "LN");
            if (xRemote != null)
            {
              DoTapChg = BaseICD.GetAttrib(xRemote, "prefix") +
                BaseICD.GetAttrib(xRemote, "lnClass") + BaseICD.GetAttrib(xRemote, "inst");
              XmlNode  xDO= SelectSingleNode(xRemote, "DO[@id='TapChg']");
              if (xDO != null)
              {
                DoTapChg = DoTapChg +"."+ BaseICD.GetAttrib(xDO, "name");
                orIdent = BaseICD.GetAttrib(xDO, "orIdent");
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// ХАЛЯВА для старого варианта для клиента YLTC
    /// </summary>
    /// <param name="IEDName"></param>
    /// <param name="IpAddress"></param>
    /// <param name="Originator"></param>
    /// <param name="MMSDomain"></param>
    public void SetYTLC_1(string IEDName, string IpAddress,string Originator, ref string MMSDomain)
    {
      // Patches only existing nodes, and Originator goes into orIdent of the TapChg DO. Unlike
      // SetMMXU_1, MMSDomain keeps its incoming value when no LDevice is found.
      IsChange = true;
      XmlNode xRemote = GetServerYLTC();
      if (xRemote != null)
      {
        XmlNode xn = GetIp(xRemote);
        if (xn != null) xn.InnerText = IpAddress;
        XmlNode xConAP = SelectSingleNode(xRemote, "Communication/SubNetwork/ConnectedAP");
        if (xConAP != null) BaseICD.SetAttrib2(xCli850, xConAP, "iedName", IEDName);
        XmlNode xIED = SelectSingleNode(xRemote, "IED");
        if (xIED != null) BaseICD.SetAttrib2(xCli850, xIED, "name", IEDName);
        XmlNode xLDev = SelectSingleNode(xIED, PathLDevice);
        if (xLDev != null) MMSDomain = IEDName + BaseICD.GetAttrib(xLDev, "inst");

        XmlNode xLN;
        xLN = SelectSingleNode(xRemote, "IED/AccessPoint/Server/LDevice/LN/DO[@id='TapChg']");
        if (xLN != null) BaseICD.SetAttrib2(xCli850, xLN, "orIdent", Originator);

      }
    }

    /// <summary>
    /// Builds the YLTC entry the way SetMMXU_2 does, with one DO of id TapChg. orCat is fixed at
    /// "3" and orIdent is cleared. ctlModel comes from the matching client DOI when one exists, and
    /// only children with fc ST, or with no fc, are attached.
    /// </summary>
    public void SetYTLC_2(UserICD ClientDoc,XmlNode xLDevice,XmlNode xLNode,string DoName,XmlNode xDoType)
    {
      IsChange = true;
      XmlNode xServer_YLTC = GetServerYLTC();
      if (xServer_YLTC != null)
      {
        BuildCommunication(ClientDoc, xServer_YLTC);
        XmlNode xLN_Parent = BuildIED_ToLN(xLDevice, xLNode, xServer_YLTC);
        XmlNode xDO = SelectSingleNode(xLN_Parent,"DO[@id='TapChg']");
        if (xDO == null )
        {
          xDO = xCli850.CreateElement("DO");
          BaseICD.SetAttrib2(xCli850, xDO, "id","TapChg");
          xLN_Parent.AppendChild(xDO);
        }   
        BaseICD.SetAttrib2(xCli850, xDO, "name", DoName);
        CopyAttrib(xDoType, xDO, "cdc");
        BaseICD.SetAttrib2(xCli850, xDO, "orCat", "3");
        BaseICD.SetAttrib2(xCli850, xDO, "orIdent", "");


        XmlNode xDOIctl = ClientDoc.SelectSingleNode(xLNode,string.Format( "scl:DOI[@name='{0}']", DoName));
        if(xDOIctl!=null)
        {
          string s = "ctlModel";
          BaseICD.SetAttrib2(xCli850,xDO,s, ClientDoc.GetDAIVal_for_DOI(xDOIctl, s));
        }

        CreateDoNew(ClientDoc, xDO, xDoType, "ST"); //xDOi - созданный узел, xDoType - образец
      }
    }
    #endregion
    #region Вспомогательные методы
    /// <summary>
    /// Any exception, such as from a null parent or a bad path, becomes null, so chained lookups
    /// can pass a null result onward. No namespace manager is supplied, so prefixed names cannot be
    /// used.
    /// </summary>
    private XmlNode SelectSingleNode(XmlNode xParentNode, string Path)
    {
			XmlNode xn = null;
			try 
			{
				xn = xParentNode.SelectSingleNode(Path);
			}
			catch{}
			return xn;
    }
    private void CopyAttrib(XmlNode xFrom, XmlNode xTo, string AttrName)
    {
      BaseICD.SetAttrib2(xCli850, xTo, AttrName, BaseICD.GetAttrib(xFrom, AttrName));
    }
    private void CopyAttributes(XmlNode xFrom, XmlNode xTo)
    {
      foreach (XmlAttribute xa in xFrom.Attributes)
      {
        // Prefixed attributes, for example xsi:type, are skipped, and only unprefixed ones are
        // copied.
        if (xa.Prefix != "") continue;
        BaseICD.SetAttrib2(xCli850, xTo, xa.Name, xa.Value);
      }
    }
    #endregion
  }
}
