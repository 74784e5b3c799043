/*
 * xUnit tests of UserICD and Template over the test data. They cover loading and its error texts,
 * files with two IEDs, a new file made from a template, saving, type cleanup and IED renaming.
 * Further facts cover edition attributes, DAI values, and renaming, deleting and adding data
 * objects across logical nodes that share a type. The rest cover control-model types, LGOS nodes
 * and the descriptions built for GOOSE objects. Each fact loads its own data, and several of them
 * reload the saved file through a second UserICD to check what reached the disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SCL_Template;
using Xunit;

namespace SCL_Template.Tests
{
    public class IcdTests
    {
        [Fact]
        public void Init_ReadsHeaderDevicesAndGooseBlocks_AndReportsFileErrors()
        {
            UserICD icd = TestData.Icd();
            // ToString is expected to give the IED name followed by the bracketed text shown.
            Assert.Equal("IED1 [GW1\\Maker]", icd.IED.ToString());
            Assert.Equal("Test IED", icd.IED.Desc);
            // A file with a single IED leaves MiltiIEDList empty.
            Assert.Empty(icd.MiltiIEDList);
            Assert.Equal(2, icd.DeviceList.Count);
            Assert.Equal(1, icd.GoCB.GseList.Count);
            // A freshly loaded file counts as unchanged.
            Assert.False(icd.IsChange);

            // Without a file path, Init returns an error text instead of throwing; Template
            // behaves the same way.
            Assert.Equal("ICD file is not defined", new UserICD().Init());
            Assert.Equal("ICD Template file is not defined", new Template().Init());
            UserICD missing = new UserICD();
            missing.IcdFile = Path.Combine(Path.GetDirectoryName(icd.IcdFile), "none.icd");
            // The error for a missing file names that file.
            Assert.Contains("none.icd", missing.Init());
        }

        // With several IEDs the paths follow the first one
        [Fact]
        public void Init_WithTwoIeds_ListsBothAndWorksOnTheFirst()
        {
            UserICD icd = TestData.TwoIeds();
            // The list keeps file order, and IED, the one the paths work on, is the first entry.
            Assert.Equal(new[] { "IED2", "IED1" }, icd.MiltiIEDList.ConvertAll(x => x.Name));
            Assert.Equal("IED2", icd.IED.Name);
            Assert.NotNull(icd.FindDevice("LD9"));
            // LD1 belongs to the second IED, so it is not found.
            Assert.Null(icd.FindDevice("LD1"));
        }

        [Fact]
        public void New_FromTemplate_KeepsTheFirstDeviceAndItsFirstLNs()
        {
            Template tpl = TestData.IcdTemplate();
            string NewFile = Path.Combine(Path.GetDirectoryName(tpl.IcdFile), "new.icd");
            UserICD icd = new UserICD();
            // An empty path is refused before anything is written.
            Assert.Equal("ICD file is not defined", icd.New(tpl, "", true));
            Assert.Equal("", icd.New(tpl, NewFile, true));
            Assert.Equal(NewFile, icd.IcdFile);
            // Only the first LDevice, LD0, is kept, and of its MMXU nodes only instance 1.
            Assert.Equal(1, icd.GetLDevice_List().Count);
            Assert.Null(icd.FindLNodeMMXU(icd.FindDevice("LD0"), "2"));
            Assert.NotNull(icd.FindLNodeMMXU(icd.FindDevice("LD0"), "1"));
            // New writes the file itself, so nothing is pending, and the file on disk holds LD0
            // but not LD1.
            Assert.False(icd.IsChange);
            Assert.Contains("inst=\"LD0\"", File.ReadAllText(NewFile));
            Assert.DoesNotContain("inst=\"LD1\"", File.ReadAllText(NewFile));
        }

        // The saved file has the self-GOOSE marker, no FCDA of a deleted DOI in a GOOSE data set, and fresh limits
        [Fact]
        public void Save_MarksSelfGoose_DropsDeadGooseFcdas_AndCountsServices()
        {
            UserICD icd = TestData.Icd();
            string Log = "";
            // Deleting a DO marks the document changed, and a successful Save clears the mark.
            icd.DeleteDO(TestData.DOI(icd, "LD0", "GGIO", "Ind1"), ref Log);
            Assert.True(icd.IsChange);
            Assert.Equal("", icd.Save());
            Assert.False(icd.IsChange);

            UserICD saved = new UserICD();
            saved.IcdFile = icd.IcdFile;
            Assert.Equal("", saved.Init());
            // After the reload, the saved file is expected to carry the self-GOOSE marker.
            Assert.NotNull(saved.xIsSelfGOOSE());
            XmlNode ds1 = TestData.LN(saved, "LD0", "LLN0").SelectSingleNode("scl:DataSet[@name='DS1']", saved.IcdNsMgr);
            // DS1 in LD0's LLN0 loses the FCDA for Ind1 and keeps only Ind2.
            Assert.Equal(new[] { "Ind2" }, ds1.ChildNodes.Cast<XmlNode>().Select(x => BaseICD.GetAttrib(x, "doName")));
            // By contrast, the data set in LD1's LLN0 still holds one FCDA for Ind1 after the
            // save.
            Assert.Equal(1, TestData.LN(saved, "LD1", "LLN0").SelectNodes("scl:DataSet/scl:FCDA[@doName='Ind1']", saved.IcdNsMgr).Count);
            XmlNode Services = saved.GetServices();
            // The Services limits written on save are expected to be ConfDataSet max 2,
            // maxAttributes 1 and ConfReportControl max 3.
            Assert.Equal("2|1|3", string.Join("|", BaseICD.GetAttrib(Services["ConfDataSet"], "max"),
                BaseICD.GetAttrib(Services["ConfDataSet"], "maxAttributes"), BaseICD.GetAttrib(Services["ConfReportControl"], "max")));
            Assert.NotNull(TestData.Type(saved, "scl:LNodeType[@id='GGIO_T']"));
            // Save also refuses to run without a file path.
            Assert.Equal("ICD file is not defined", new UserICD().Save());
        }

        [Fact]
        public void RemoveTypes_DropsTypesNoDeviceUses()
        {
            UserICD icd = TestData.Icd();
            // The expected lists are the surviving ids in document order. The DOType cleanup runs
            // after the LNodeType cleanup, so it sees only the types still in use.
            icd.RemoveLNodeTypes(icd.GetLDevice_List());
            Assert.Equal(new[] { "LLN0_T", "GGIO_T", "CSWI_T", "MMXU_T", "ATCC_T" },
                icd.DataTypeNode.SelectNodes("/scl:LNodeType/@id", icd.IcdNsMgr).Cast<XmlNode>().Select(x => x.Value));
            icd.RemoveDOTypes();
            Assert.Equal(new[] { "INC_Mod", "SPS_T", "DPC_SBOw", "MV_T", "BSC_T" },
                icd.DataTypeNode.SelectNodes("/scl:DOType/@id", icd.IcdNsMgr).Cast<XmlNode>().Select(x => x.Value));
        }

        // On a file with two IEDs the paths follow the new name
        [Fact]
        public void IEDRefresh_RenamesTheIedAndTellsSubscribers()
        {
            UserICD icd = TestData.TwoIeds();
            string Told = null;
            // The event handler receives the new name.
            icd.IEDRefreshEvent += Name => Told = Name;
            Assert.Equal("", icd.IEDRefresh("IED9", "Renamed"));
            Assert.Equal("IED9", Told);
            XmlNode Ied = icd.IcdShort.SelectSingleNode("/scl:SCL/scl:IED", icd.IcdNsMgr);
            Assert.Equal("IED9|Renamed", BaseICD.GetAttrib(Ied, "name") + "|" + BaseICD.GetAttrib(Ied, "desc"));
            // The rename also reaches the iedName of the ConnectedAP in Communication.
            Assert.Equal("IED9", BaseICD.GetAttrib(icd.GetCommunication().SelectSingleNode("*/scl:ConnectedAP", icd.IcdNsMgr), "iedName"));
            Assert.Equal("IED9", icd.IED.Name);
            Assert.NotNull(icd.FindDevice("LD9"));
            // The renamed document is expected to save without error.
            Assert.Equal("", icd.Save());
        }

        [Fact]
        public void Edition_SetsAndClearsTheVersionAttributes()
        {
            UserICD icd = TestData.Icd();
            Assert.Equal("1", icd.Edition);
            icd.Edition = "2";
            string Version = "", Revision = "", Restrictions = "";
            // Edition 2 gives version 2007, revision B and no restrictions, and writes
            // originalSclVersion on the IED.
            Assert.Equal("2", icd.GetEdition(ref Version, ref Revision, ref Restrictions));
            Assert.Equal("2007|B|", Version + "|" + Revision + "|" + Restrictions);
            XmlNode Ied = icd.IcdShort.SelectSingleNode("/scl:SCL/scl:IED", icd.IcdNsMgr);
            Assert.Equal("2007", BaseICD.GetAttrib(Ied, "originalSclVersion"));
            // Going back to edition 1 gives version 2003 and removes originalSclRevision from the
            // IED.
            icd.Edition = "1";
            Assert.Equal("1", icd.GetEdition(ref Version, ref Revision, ref Restrictions));
            Assert.Equal("2003", Version);
            Assert.Null(Ied.Attributes["originalSclRevision"]);
        }

        [Fact]
        public void DaiValues_AreReadSetCreatedAndDeleted()
        {
            UserICD icd = TestData.Icd();
            XmlNode pos = TestData.DOI(icd, "LD0", "CSWI", "Pos");
            Assert.Equal("sbo-with-enhanced-security", icd.GetDAIVal_for_DOI(pos, "ctlModel"));
            Assert.True(icd.SetDAIVal_for_DOI(pos, "ctlModel", "direct-with-normal-security"));
            Assert.Equal("direct-with-normal-security", icd.GetDAIVal_for_DOI(pos, "ctlModel"));
            // Setting a DAI that does not exist yet creates it with valKind Set.
            Assert.True(icd.SetDAIVal_for_DOI(pos, "sboTimeout", "30"));
            Assert.Equal("30|Set", icd.GetDAIVal_for_DOI(pos, "sboTimeout") + "|" + BaseICD.GetAttrib(icd.FindDAI(pos, "sboTimeout"), "valKind"));
            icd.DelDAI(pos, "sboTimeout");
            Assert.Null(icd.FindDAI(pos, "sboTimeout"));
            // After deletion the value reads as "", not null.
            Assert.Equal("", icd.GetDAIVal_for_DOI(pos, "sboTimeout"));
        }

        [Fact]
        public void CheckRenameDeleteAddDO_WorkOnEveryLNOfTheSharedType()
        {
            UserICD icd = TestData.Icd();
            XmlNode mod = TestData.DOI(icd, "LD0", "GGIO", "Mod");
            // Mod is refused by both overloads, whether the call is a delete check or a rename to
            // Mod9.
            Assert.Equal("The data object Mod is mandatory and cannot be changed", icd.CheckDOName(mod, false, false));
            Assert.Equal("The data object Mod is mandatory and cannot be changed", icd.CheckDOName(mod, "Mod9", false));
            XmlNode ind1 = TestData.DOI(icd, "LD0", "GGIO", "Ind1");
            // A new name is checked against the whole LN type, so Ind2 clashes.
            Assert.Equal("A data object with this name already exists in the logical node type", icd.CheckDOName(ind1, "Ind2", false));
            Assert.Equal("", icd.CheckDOName(ind1, "Ind9", false));

            string Error = null;
            // The count 2 covers the GGIO DOIs in LD0 and LD1 that share GGIO_T. The type's DO and
            // LD1's FCDA are renamed too, and Error is set to "".
            Assert.Equal(2, icd.RenameDO(ind1, "Ind9", ref Error));
            Assert.Equal("", Error);
            Assert.NotNull(TestData.Type(icd, "scl:LNodeType[@id='GGIO_T']/scl:DO[@name='Ind9']"));
            Assert.NotNull(TestData.DOI(icd, "LD1", "GGIO", "Ind9"));
            Assert.NotNull(TestData.LN(icd, "LD1", "GGIO").SelectSingleNode("scl:DataSet/scl:FCDA[@doName='Ind9']", icd.IcdNsMgr));
            Assert.True(icd.DataSetsHaveDO(TestData.DOI(icd, "LD1", "GGIO", "Ind9")));

            string Log = "";
            // Deletion also reaches every LN of the shared type, and the log begins with the DOI
            // and its LN. Afterwards no DataSet remains in LD1's GGIO.
            Assert.Equal(2, icd.DeleteDO(TestData.DOI(icd, "LD0", "GGIO", "Ind9"), ref Log));
            Assert.StartsWith("Deleted: (DOI) Ind9 (LN)", Log);
            Assert.Null(TestData.DOI(icd, "LD1", "GGIO", "Ind9"));
            Assert.Null(TestData.LN(icd, "LD1", "GGIO").SelectSingleNode("scl:DataSet", icd.IcdNsMgr));
            Assert.Null(TestData.Type(icd, "scl:LNodeType[@id='GGIO_T']/scl:DO[@name='Ind9']"));

            // Ind1 comes back from the template before Ind2, with its data set and report
            Template tpl = TestData.IcdTemplate();
            XmlNode TplDOI = TestData.DOI(tpl, "LD0", "GGIO", "Ind1");
            Log = "";
            // The template DOI is passed by ref. The count is 2, and the log ends each of its two
            // lines with a newline, hence Length - 1.
            Assert.Equal(2, icd.AddDO(TestData.LN(icd, "LD0", "GGIO"), ref TplDOI, tpl, ref Log));
            Assert.Equal(2, Log.Split('\n').Length - 1);
            // The restored DO is placed before Ind2, both among the DOIs and in the type.
            Assert.Equal("Ind2", TestData.DOI(icd, "LD1", "GGIO", "Ind1").NextSibling.Attributes["name"].Value);
            Assert.Equal("Ind2", TestData.Type(icd, "scl:LNodeType[@id='GGIO_T']/scl:DO[@name='Ind1']").NextSibling.Attributes["name"].Value);
            // The restored report block for DSG is expected with RptEnabled max 2.
            Assert.Equal("2", BaseICD.GetAttrib(TestData.LN(icd, "LD1", "GGIO").SelectSingleNode("scl:ReportControl[@datSet='DSG']/scl:RptEnabled", icd.IcdNsMgr), "max"));
            Assert.True(icd.DataSetsHaveDO(TestData.DOI(icd, "LD1", "GGIO", "Ind1")));

            // a template data set with no report block
            icd.DeleteDO(TestData.DOI(icd, "LD0", "GGIO", "Ind1"), ref Log);
            XmlNode TplLN = TestData.LN(tpl, "LD1", "GGIO");
            // Removing the template's ReportControl shows that AddDO restores the data set without
            // creating a report block.
            TplLN.RemoveChild(TplLN.SelectSingleNode("scl:ReportControl", tpl.IcdNsMgr));
            TplDOI = TestData.DOI(tpl, "LD0", "GGIO", "Ind1");
            Assert.Equal(2, icd.AddDO(TestData.LN(icd, "LD0", "GGIO"), ref TplDOI, tpl, ref Log));
            Assert.True(icd.DataSetsHaveDO(TestData.DOI(icd, "LD1", "GGIO", "Ind1")));
            Assert.Null(TestData.LN(icd, "LD1", "GGIO").SelectSingleNode("scl:ReportControl", icd.IcdNsMgr));

            // Mod, the last DO of the type both LN0s share, comes back to both, logged as LN0
            icd.DeleteDO(TestData.DOI(icd, "LD0", "LLN0", "Mod"), ref Log);
            XmlNode TplMod = TestData.DOI(tpl, "LD0", "LLN0", "Mod");
            Log = "";
            // Both LN0s get Mod back, so the log again has two lines, with the LN named as shown,
            // including the two spaces.
            Assert.Equal(2, icd.AddDO(TestData.LN(icd, "LD0", "LLN0"), ref TplMod, tpl, ref Log));
            Assert.NotNull(TestData.DOI(icd, "LD1", "LLN0", "Mod"));
            Assert.Equal(2, Log.Split('\n').Length - 1);
            Assert.Contains("Mod (LN0)  (LLN0)", Log);
        }

        // A DO of a shared type asks before it is deleted; No gives ExitInfo
        [Fact]
        public void CheckDOName_ForSharedType_AsksAndHonoursNo()
        {
            UserICD icd = TestData.Icd();
            XmlNode ind1 = TestData.DOI(icd, "LD0", "GGIO", "Ind1");
            using (DialogAnswer Answer = new DialogAnswer("No"))
            {
                // Inside the using block the answer is No; the call is expected to return ExitInfo
                // under a dialog caption of Question.
                Assert.Equal(BaseICD.ExitInfo, icd.CheckDOName(ind1, true, true));
                Assert.Equal("Question", Answer.Caption);
            }
            // With the last argument false no question is asked, and the check passes with "".
            Assert.Equal("", icd.CheckDOName(ind1, true, false));
            // A bare DOI that matches nothing in the templates gets its own error text.
            Assert.Equal("The data object is not found in the data type templates",
                icd.CheckDOName(icd.IcdShort.CreateElement("DOI", icd.NameSpace), false, false));
        }
        [Fact]
        public void ControlModels_PickTypesOfTheSameCdcByTheirServices()
        {
            UserICD icd = TestData.Icd();
            XmlNode pos = TestData.DOI(icd, "LD0", "CSWI", "Pos");
            Assert.Equal("DPC", icd.FindDOType(pos));
            // A type id is picked for each cdc: DPC gives DPC_Ns, SPC gives SPC_Dir, and an
            // unknown cdc gives "".
            Assert.Equal("DPC_Ns", icd.GetDOTypeId(pos, "DPC"));
            Assert.Equal("SPC_Dir", icd.GetDOTypeId(pos, "SPC"));
            Assert.Equal("", icd.GetDOTypeId(pos, "BSC_X"));

            // The types that fit a control model are listed starting from the current type. The
            // enhanced SBO model allows only DPC_SBOw, the direct model allows three types, and
            // the normal SBO and status-only models allow none.
            Assert.Equal(new[] { "DPC_SBOw" }, icd.FindDOType_for_CtlModel("sbo-with-enhanced-security", "DPC_SBOw").Cast<string>());
            Assert.Empty(icd.FindDOType_for_CtlModel("sbo-with-normal-security", "DPC_SBOw"));
            Assert.Equal(new[] { "DPC_SBOw", "DPC_Dir", "DPC_Ns" }, icd.FindDOType_for_CtlModel("direct-with-normal-security", "DPC_SBOw").Cast<string>());
            Assert.Empty(icd.FindDOType_for_CtlModel("status-only", "DPC_SBOw"));

            // SetDOTypeId changes the DO's type in CSWI_T, so every LN of that type follows.
            Assert.True(icd.SetDOTypeId(pos, "DPC_Dir"));
            Assert.Equal("DPC_Dir", BaseICD.GetAttrib(TestData.Type(icd, "scl:LNodeType[@id='CSWI_T']/scl:DO[@name='Pos']"), "type"));
            // The ctlModel enumeration holds five values, and the last sboClass value is
            // operate-many.
            Assert.Equal(5, icd.Enum_CtlModel().ChildNodes.Count);
            Assert.Equal("operate-many", icd.Enum_SboClass().LastChild.InnerText);
        }

        [Fact]
        public void LGOStoGoSub_AddsRenumbersAndRemovesLgosNodes()
        {
            UserICD icd = TestData.Icd();
            // Three LGOS nodes are created; after RemoveLGOS(1) two remain, renumbered as
            // instances 1 and 2.
            icd.LGOStoGoSub(3);
            Assert.Equal(3, icd.LGOSCount());
            icd.RemoveLGOS(1);
            XmlNodeList lgos = icd.DeviceList[0].SelectNodes("scl:LN[@lnClass='LGOS']", icd.IcdNsMgr);
            Assert.Equal(new[] { "1", "2" }, lgos.Cast<XmlNode>().Select(x => x.Attributes["inst"].Value));
            // Each renumbered node is expected to carry its own St sAddr value.
            Assert.Equal("0;0;0;0;0;4096", lgos[0].SelectSingleNode("scl:DOI[@name='St']/scl:DAI", icd.IcdNsMgr).Attributes["sAddr"].Value);
            Assert.Equal("0;0;0;0;0;4100", lgos[1].SelectSingleNode("scl:DOI[@name='St']/scl:DAI", icd.IcdNsMgr).Attributes["sAddr"].Value);
            // The FCDA of the second node follow its new instance number.
            Assert.All(lgos[1].SelectNodes("scl:DataSet/scl:FCDA", icd.IcdNsMgr).Cast<XmlNode>(),
                x => Assert.Equal("2", x.Attributes["lnInst"].Value));
            // The shared LGOS types exist once, however many LGOS nodes use them.
            Assert.Equal(1, icd.DataTypeNode.SelectNodes("/scl:LNodeType[@id='LGOS_Type']", icd.IcdNsMgr).Count);
            Assert.Equal(1, icd.DataTypeNode.SelectNodes("/scl:DOType[@id='LGOS_SPS']", icd.IcdNsMgr).Count);

            // Asking for one node shrinks the set, and instance 1 is the one kept.
            icd.LGOStoGoSub(1);
            Assert.Equal(1, icd.LGOSCount());
            Assert.NotNull(icd.DeviceList[0].SelectSingleNode("scl:LN[@lnClass='LGOS' and @inst='1']", icd.IcdNsMgr));
        }

        [Fact]
        public void GooseObjectDescriptions_ComeFromTheReferenceTypesAndTheIcd()
        {
            DataTypeTemplates dtt = new DataTypeTemplates();
            // DataTypeTemplates initialises without a file path.
            Assert.Equal("", dtt.Init());
            List<DoTypeForGooseObject> types = dtt.GetDoTypeList();
            // The list holds four cdc entries in this order, so index 3 is the MV type, whose fc
            // is MX.
            Assert.Equal(new[] { "SPS", "DPS", "INS", "MV" }, types.Select(x => x.cdc));
            DoTypeForGooseObject mv = types[3];
            Assert.Equal("MX", mv.fc);

            GoObj_params obj = new GoObj_params();
            // FillObject fills the comment as cdc plus DO name, and FcdaXml as a DO element whose
            // mag.f has dchg set.
            new WCGOOSE(TestData.Wc()).FillObject(dtt, mv, ref obj);
            Assert.Equal("MV." + obj.DoName, obj.Comment);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(obj.FcdaXml);
            Assert.Equal("MV", doc.DocumentElement.Attributes["cdc"].Value);
            Assert.Equal("FLOAT32", doc.SelectSingleNode("DO/DA[@name='mag']/BDA[@name='f' and @dchg='true']/@bType").Value);

            UserICD icd = TestData.Icd();
            GoObj_params hz = new GoObj_params();
            hz.DoName = "Hz";
            hz.DaName = "mag.f";
            // For an existing MMXU instance, a one-element DO description is built and bType is
            // written back into the object.
            Assert.Equal("<DO name=\"Hz\" cdc=\"MV\" daName=\"mag.f\" bType=\"FLOAT32\" dchg=\"true\" />",
                icd.GetExtendedDoType("LD0", "MMXU", "1", ref hz));
            Assert.Equal("FLOAT32", hz.bType);
            hz.DaName = "";
            hz.fc = "ST";
            // With no DaName and fc ST, the DO XML built from MV_T leaves out mag.
            Assert.DoesNotContain("mag", icd.GetDoXml(ref hz, TestData.Type(icd, "scl:DOType[@id='MV_T']")));
            // MMXU instance 3 does not exist, so the description is "".
            Assert.Equal("", icd.GetExtendedDoType("LD0", "MMXU", "3", ref hz));
        }
    }
}
