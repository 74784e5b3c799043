/*
 * Defines four BaseICD subclasses that differ in where their XML comes from and in what they do
 * with it. LGOS_Template and DataTypeTemplates override Load to parse a built-in XML string, and
 * they return the exception message instead of throwing. Template changes only the message given
 * for a missing file path. UserICD is the editable document: it hooks node change events to set
 * IsChange, New builds a file from a Template that keeps only the first LDevice, and Save
 * refreshes GOOSE data and service limits before writing. Its two prune methods drop type
 * definitions that nothing references any more.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using SCL_Template.Resources;

namespace SCL_Template
{
  /// <summary>
  /// Шаблон LGOS
  /// </summary>
  internal class LGOS_Template:BaseICD
  {
    /// <summary>
    /// An empty string means success; otherwise the parser's message is returned, so callers test
    /// the text rather than catch.
    /// </summary>
    public override string Load()
    {
      string R = "";
      try
      {
        IcdShort.LoadXml(SCL_Template_WC.Template_WC.Get_LGOS());
      }
      catch(Exception e)
      {
        R = e.Message;
      }
      return R;
    }
    /// <summary>
    /// Первый LN первого LDevice шаблона
    /// </summary>
    public XmlNode GetLnTemplate()
    {
      // Takes index 0 of both lists, so the built-in LGOS XML is expected to hold at least one
      // LDevice with at least one LN.
      return GetLN_List(GetLDevice_List()[0])[0];
    }
  }
  public class Template:BaseICD
  {
    protected override string ErrorFileDefine()
    {
      // This message is returned wherever BaseICD reports a missing path for a Template instance.
      return "ICD Template file is not defined";
    }
  }
  /// <summary>
  /// Класс - базовый для ПЕРЕДАЧИ ОБЯЗАТЕЛЬНЫХ типов данных
  /// </summary>
  public class DataTypeTemplates:BaseICD
  {
    public override string Load()
    {
      string R = "";
      try
      {
        // Same contract as LGOS_Template.Load: an empty string on success, the parse message on
        // failure.
        IcdShort.LoadXml(SCL_Template_WC.Template_WC.Get_ReferenceEd());
      }
      catch(Exception e)
      {
        R = e.Message;
      }
      return R;
    }
  }
	/// <summary>
	/// Класс для хранения и управления ДОКУМЕНТОМ описания IEC 61850
	/// </summary>
	public class UserICD:BaseICD
  {

    #region конструктор
    public UserICD():base()
    {
      // All three events share one handler, so any mutation of IcdShort after construction marks
      // the document changed. The temporary append and removal done inside Save also raise these
      // events, which is why Save resets IsChange last.
      IcdShort.NodeChanged  += new XmlNodeChangedEventHandler(IcdShort_NodeChange);
      IcdShort.NodeInserted += new XmlNodeChangedEventHandler(IcdShort_NodeChange);
      IcdShort.NodeRemoved  += new XmlNodeChangedEventHandler(IcdShort_NodeChange);
    }
    #endregion

    #region обработчики событий
    private void IcdShort_NodeChange(object sender, XmlNodeChangedEventArgs e)
    {
      IsChange = true;
    }

    #endregion

    #region Создание нового документа
    /// <summary>
    /// Создание нового документа по шаблону: остается только первый LDevice
    /// </summary>
    public string New(Template TIcd, string NewFile, bool ByOneLN)
    {
      string R = "";
      // This check runs before Clear, so an empty name leaves the current document untouched.
      if(NewFile.Length == 0) return ErrorFileDefine();
      Clear();
      // IcdFile points at the template only for Init. On failure it is cleared so that a later
      // Save cannot write over the template. On success it switches to NewFile before anything is
      // edited.
      IcdFile = TIcd.IcdFile;
      R = Init();
      if(R != "")
      {
        IcdFile = "";
        return R;
      }
      IcdFile = NewFile;
      XmlNodeList DevList = GetLDevice_List();
      // Walks backwards and stops before index 0, so only the first LDevice survives. For example,
      // with three devices, items 2 and then 1 are removed, and removing from the end keeps the
      // lower indices valid.
      for(int i = DevList.Count - 1; i > 0; i--)
      {
        XmlNode xDev = DevList.Item(i);
        xDev.ParentNode.RemoveChild(xDev);
      }
      // The remaining device is prepared with ByOneLN, and the result is written to NewFile at
      // once.
      InitLNs(DevList.Item(0), ByOneLN);
      R = Save();
      return R;
    }
    #endregion

    #region формирование DataTypes
    public void RemoveLNodeTypes(XmlNodeList DevList)
    {
      bool remov;
      string xType;
      string TypeID;
      // An LNodeType is kept when any direct child of any device in DevList names its id in
      // lnType. For example, a type referenced by one LN of the second device survives, while an
      // unreferenced type is removed.
      foreach(XmlNode xLNodeType in DataTypeNode.SelectNodes("scl:LNodeType",IcdNsMgr))
      {
        remov = true;
        TypeID = GetAttrib(xLNodeType,"id");
        foreach(XmlNode xDev in DevList)
        {
          foreach(XmlNode xLN in xDev.ChildNodes)
          {
            xType = GetAttrib(xLN,"lnType");
            if(TypeID == xType)
            {
              remov = false;
              break;
            }
          }
          if(!remov) break;
        }
        if(remov) DataTypeNode.RemoveChild(xLNodeType);
      }
    }
    public void RemoveDOTypes()
    {
      bool remov = true;
      XmlNode xDO;
      string TypeID;
      // Run this after RemoveLNodeTypes: a DOType stays only while some remaining LNodeType has a
      // DO whose type equals its id, so pruning LNodeTypes first lets their DOTypes go too.
      foreach(XmlNode xDOType in DataTypeNode.SelectNodes("scl:DOType",IcdNsMgr))
      {
        remov = true;
        TypeID = GetAttrib(xDOType,"id");
        foreach(XmlNode xLNodeType in DataTypeNode.SelectNodes("scl:LNodeType",IcdNsMgr))
        {
          xDO = xLNodeType.SelectSingleNode("scl:DO[@type='"+TypeID+"']", IcdNsMgr);
          if(xDO != null)
          {
            remov = false;
            break;
          }
        }
        if(remov) DataTypeNode.RemoveChild(xDOType);
      }
    }
    #endregion formirovanie DataTypes

    #region Сохранение файла
    /// <summary>
    /// Сохранение в связанном файле. Вызов предварительно завершенного
    /// процесса обработки файла
    /// </summary>
    public string Save()
    {
      System.Text.Encoding enc = System.Text.Encoding.UTF8;

      string R = "";
      // Without a path, nothing is touched and the ErrorFileDefine text is returned.
      if(IcdFile.Length == 0) return ErrorFileDefine();
      try
      {
        // GOOSE self-configuration runs only when GoCB has GSE entries; RemoveDOforGOOSE and the
        // service limits run on every save.
        if(GoCB.GseList != null && GoCB.GseList.Count > 0)
        {
          SetSelfGOOSE();
        }
        GoCB.RemoveDOforGOOSE();
        RefreshVerificationRules();
        // сохранение
        XmlNode SCL_doc = IcdShort.SelectSingleNode("/scl:SCL",IcdNsMgr);
        // DataTypeNode becomes the last child of SCL only for the write and is detached again
        // below. After a successful Save it is not part of the document tree.
        SCL_doc.AppendChild(DataTypeNode);
        XmlWriterSettings sett = new XmlWriterSettings();
        sett.Indent = true;
        sett.IndentChars = "\t";
        sett.OmitXmlDeclaration = false;
        sett.Encoding = enc;
        using(XmlWriter xW = XmlWriter.Create(IcdFile, sett))
        {
          IcdShort.Save(xW);
        }
        // Post-processes the written text: self-closing tags lose the space before "/>", and the
        // encoding name is upper-cased. Both replacements are global over the whole file,
        // including attribute values and text.
        string FT = File.ReadAllText(IcdFile, enc);
        FT = FT.Replace(" />", "/>");
        FT = FT.Replace("utf-8", "UTF-8");
        // Encoding.UTF8 writes a byte-order mark, both here and in the XmlWriter above.
        File.WriteAllText(IcdFile, FT, enc);
        SCL_doc.RemoveChild(DataTypeNode);
        IsChange = false;
      }
      catch(Exception e)
      {
        // Any failure, including one from the GOOSE or limit updates, comes back as text. The
        // detach and the IsChange reset after the failing step are then skipped.
        R += e.Message;
      }
      return R;
    }
    #endregion

    #region Общие методы
    /// <summary>
    /// Recomputes the Services limits from the server contents. ConfDataSet max is the DataSet
    /// count, maxAttributes is the largest FCDA count in one set, and ConfReportControl max is the
    /// sum of the RptEnabled max values. Example: sets with 3, 7 and 5 FCDAs plus RptEnabled max 4
    /// and 2 give 3, 7 and 6.
    /// </summary>
    protected void RefreshVerificationRules()
    {
      XmlNode xServer = GetServer();
      XmlNodeList dsList = xServer.SelectNodes(".//scl:DataSet", IcdNsMgr);
      int datasetsCount = dsList.Count;
      int fcdaMax = 0;
      for (int i = 0; i < datasetsCount; i++)
      {
        int countFCDA = dsList[i].SelectNodes("scl:FCDA", IcdNsMgr).Count;
        if (countFCDA > fcdaMax) fcdaMax = countFCDA;
      }
      XmlNodeList rcbList = xServer.SelectNodes(".//scl:RptEnabled", IcdNsMgr);
      int countRcbs = rcbList.Count;
      int countRcbInstances = 0;
      for (int i = 0; i < countRcbs; i++)
      {
        string strMax = GetAttrib(rcbList[i], "max");
        // An empty max adds nothing. A non-numeric max makes Convert.ToInt32 throw, which Save
        // reports as its error text.
        if (strMax != "") countRcbInstances += Convert.ToInt32(strMax, 10);
      }
      XmlNode xServices = GetServices();
      XmlNode xConfDSet = xServices.SelectSingleNode("scl:ConfDataSet", IcdNsMgr);
      SetAttrib(xConfDSet, "max", Convert.ToString(datasetsCount));
      SetAttrib(xConfDSet, "maxAttributes", Convert.ToString(fcdaMax));
      XmlNode xConfRpt = xServices.SelectSingleNode("scl:ConfReportControl", IcdNsMgr);
      SetAttrib(xConfRpt, "max", Convert.ToString(countRcbInstances));
    }
    #endregion обший
	}
}
