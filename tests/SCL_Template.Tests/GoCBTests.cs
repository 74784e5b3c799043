/*
 * xUnit tests of the GOOSE control block manager reached through UserICD.GoCB. xUnit creates a new
 * instance for each fact, so every test starts from newly loaded ICD and WinConfig fields. The
 * constructor joins a WCGOOSE to the manager, so that creating, saving and removing a block also
 * changes the block's GSE entry in the WinConfig. The helpers fill an existing block by its view
 * name "cbName [ldInst]", create and assert a new block, and fetch the LLN0 of an LDevice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SCL_Template;
using Xunit;

namespace SCL_Template.Tests
{
    public class GoCBTests
    {
        private readonly UserICD icd = TestData.Icd();
        private readonly WinConfig wc = TestData.Wc();
        private readonly WCGOOSE wcg;

        public GoCBTests()
        {
            wcg = new WCGOOSE(wc);
            // This must run before any block work, because the facts check WinConfig entries
            // through wcg.
            icd.GoCB.InitWcf(wcg);
        }

        private GoCB Filled(string ViewName)
        {
            GoCB cb = new GoCB();
            // GetGoCB gives the node for the exact view name. FillGoCB then reads addresses,
            // control block and data set into the fields.
            cb.Init(icd.GoCB.GetGoCB(ViewName));
            Assert.True(icd.GoCB.FillGoCB(ref cb));
            return cb;
        }

        private GoCB New(string LdInst, string Name, string DSName)
        {
            GoCB cb = new GoCB();
            cb.Init(null);
            cb.ldInst = LdInst;
            cb.cbName = Name;
            cb.DSName = DSName;
            cb.GooseID = "IED1_" + Name;
            // The block is passed by ref so CreateGoCB can write back values such as the assigned
            // MAC address.
            Assert.True(icd.GoCB.CreateGoCB(ref cb));
            return cb;
        }

        private XmlNode LN0(string LdInst)
        {
            return TestData.LN(icd, LdInst, "LLN0");
        }

        [Fact]
        public void GseList_NamesAndFindsTheBlocks()
        {
            // A view name must carry both the block name and its device, so a bare "GCB1" or the
            // wrong device finds nothing.
            Assert.Equal(new[] { "GCB1 [LD0]" }, icd.GoCB.GetGseList());
            Assert.Same(icd.GoCB.GseList[0], icd.GoCB.GetGoCB("GCB1 [LD0]"));
            Assert.Null(icd.GoCB.GetGoCB("GCB1 [LD1]"));
            Assert.Null(icd.GoCB.GetGoCB("GCB1"));
            Assert.Equal(1, icd.GoCB.GetGseListForDevice("LD0").Count);
            Assert.Equal(0, icd.GoCB.GetGseListForDevice("LD1").Count);
        }

        [Fact]
        public void FillGoCB_ReadsAddressesControlAndDataSet()
        {
            GoCB cb = Filled("GCB1 [LD0]");
            Assert.Equal("LD0|01-0C-CD-00-00-01|0001|4|000|DS1|IED1_GCB1|1",
                string.Join("|", cb.ldInst, cb.MacAddress, cb.AddrAppId, cb.AddrVLanPr, cb.AddrVLanId, cb.DSName, cb.GooseID, cb.confRev));
            Assert.Equal("DS1", BaseICD.GetAttrib(cb.DataSet, "name"));
            Assert.True(cb.Activate);
            // After filling from the ICD, GSE_WC is expected to stay null.
            Assert.Null(cb.GSE_WC);

            // Activate is read from the WinConfig entry: clearing it there makes the next fill
            // report false.
            wcg.SetGSE("LD0", "GCB1", false);
            Assert.False(Filled("GCB1 [LD0]").Activate);
            // Without the GSE's first child the block can no longer be filled, and FillGoCB
            // returns false.
            cb.GSE.RemoveChild(cb.GSE.FirstChild);
            Assert.False(icd.GoCB.FillGoCB(ref cb));
        }

        [Fact]
        public void CreateGoCB_AddsGseControlDataSetAndWinConfigEntry()
        {
            GoCB cb = New("LD1", "GCB2", "DS3");
            // The existing block holds address ...-01, so the new block gets ...-02.
            Assert.Equal("01-0C-CD-00-00-02", cb.MacAddress);
            Assert.Equal(new[] { "GCB1 [LD0]", "GCB2 [LD1]" }, icd.GoCB.GetGseList());
            Assert.Same(LN0("LD1"), cb.GSEControl.ParentNode);
            // The new DataSet is placed after LD1's existing DS2 in the same LLN0 as the
            // GSEControl.
            Assert.Equal("DS2", BaseICD.GetAttrib(cb.DataSet.PreviousSibling, "name"));
            Assert.Equal("GOOSE|DS3|IED1_GCB2", string.Join("|", BaseICD.GetAttrib(cb.GSEControl, "type"), BaseICD.GetAttrib(cb.GSEControl, "datSet"), BaseICD.GetAttrib(cb.GSEControl, "appID")));
            Assert.True(wcg.GetAttrib_Bool(wcg.GetGSE("LD1", "GCB2"), "activate"));
            // With a block already present, creating another adds no GOOSE entry to Services.
            Assert.Null(icd.GetServices().SelectSingleNode("scl:GOOSE", icd.IcdNsMgr));
        }

        // The first block brings the Services entries; a block takes the lowest free MAC address
        [Fact]
        public void CreateGoCB_FirstBlockAddsServices_AndTakesTheLowestFreeMac()
        {
            // Removing the only block frees address ...-01 and makes the next creation the first
            // block of the file.
            icd.GoCB.RemoveGoCB("GCB1 [LD0]");
            Assert.Equal("01-0C-CD-00-00-01", New("LD0", "GCB3", "DS3").MacAddress);
            // The first block adds GOOSE with max 5 and GSESettings with cbName Fix to Services.
            Assert.Equal("5", BaseICD.GetAttrib(icd.GetServices().SelectSingleNode("scl:GOOSE", icd.IcdNsMgr), "max"));
            Assert.Equal("Fix", BaseICD.GetAttrib(icd.GetServices().SelectSingleNode("scl:GSESettings", icd.IcdNsMgr), "cbName"));
            // The new GSE node is expected right after an Address element.
            Assert.Equal("Address", icd.GoCB.GseList[0].PreviousSibling.LocalName);
            Assert.Equal("01-0C-CD-00-00-02", New("LD0", "GCB4", "DS4").MacAddress);
            // The second block does not add a second GOOSE entry to Services.
            Assert.Equal(1, icd.GetServices().SelectNodes("scl:GOOSE", icd.IcdNsMgr).Count);
        }

        // Names, address, activate flag, and the move of GSEControl and DataSet to another LDevice
        [Fact]
        public void SaveGoCB_RenamesAndMovesTheBlock()
        {
            GoCB cb = Filled("GCB1 [LD0]");
            cb.cbName = "GCB9";
            cb.DSName = "DS9";
            cb.MacAddress = "01-0C-CD-00-00-04";
            cb.ldInst = "LD1";
            cb.Activate = false;
            // One call writes all the changed fields: names, address, device and activate flag.
            Assert.True(icd.GoCB.SaveGoCB(cb));

            Assert.Equal(new[] { "GCB9 [LD1]" }, icd.GoCB.GetGseList());
            // The union path checks that LD0's LLN0 keeps neither a GSEControl nor the DS9 data
            // set after the move.
            Assert.Null(LN0("LD0").SelectSingleNode("scl:GSEControl|scl:DataSet[@name='DS9']", icd.IcdNsMgr));
            Assert.Same(LN0("LD1"), cb.GSEControl.ParentNode);
            Assert.Equal("DS2", BaseICD.GetAttrib(cb.DataSet.PreviousSibling, "name"));
            GoCB saved = Filled("GCB9 [LD1]");
            Assert.Equal("DS9|01-0C-CD-00-00-04", saved.DSName + "|" + saved.MacAddress);
            Assert.False(saved.Activate);
            // With the only block deactivated, the WinConfig's overall activate flag reads false.
            Assert.False(wcg.ReadActivate());
        }

        [Fact]
        public void RemoveGoCB_RemovesItsNodesAndWinConfigEntry()
        {
            New("LD1", "GCB2", "DS3");
            icd.GoCB.RemoveGoCB("GCB2 [LD1]");
            Assert.Equal(new[] { "GCB1 [LD0]" }, icd.GoCB.GetGseList());
            Assert.Null(LN0("LD1").SelectSingleNode("scl:GSEControl|scl:DataSet[@name='DS3']", icd.IcdNsMgr));
            Assert.Null(wcg.GetGSE("LD1", "GCB2"));

            // with no WinConfig joined
            UserICD Alone = TestData.Icd();
            // RemoveGoCB also works when InitWcf was never called.
            Alone.GoCB.RemoveGoCB("GCB1 [LD0]");
            Assert.Empty(Alone.GoCB.GetGseList());
        }

        [Fact]
        public void CheckNewNames_ReportsTakenBlockAndDataSetNames()
        {
            string Doubles = "";
            // Both names are taken in LD0, so both are listed in this format, followed by the
            // device line.
            Assert.False(icd.GoCB.CheckNewNames(ref Doubles, "LD0", "GCB1", "DS1", null));
            Assert.Equal("  Control Block Name - 'GCB1'\n  DataSet Name - 'DS1'\nfor Device Name 'LD0'", Doubles);
            Doubles = "";
            // Block names are checked per device, so GCB1 is free in LD1; only DS2 clashes.
            Assert.False(icd.GoCB.CheckNewNames(ref Doubles, "LD1", "GCB1", "DS2", null));
            Assert.Equal("  DataSet Name - 'DS2'\nfor Device Name 'LD1'", Doubles);
            Doubles = "";
            // Passing the block's own GSE leaves it out of the check, so a block may keep its own
            // names.
            Assert.True(icd.GoCB.CheckNewNames(ref Doubles, "LD0", "GCB1", "DS1", icd.GoCB.GseList[0]));
            Assert.True(icd.GoCB.CheckNewNames(ref Doubles, "LD0", "GCB2", "DS3", null));
            Assert.Equal("", Doubles);

            // editing: a block given the name and the data set name of another block of its device
            New("LD0", "GCB2", "DS3");
            // Only GCB2 is left out of the check, so GCB1's names still clash.
            Assert.False(icd.GoCB.CheckNewNames(ref Doubles, "LD0", "GCB1", "DS1", Filled("GCB2 [LD0]").GSE));
            Assert.Equal("  Control Block Name - 'GCB1'\n  DataSet Name - 'DS1'\nfor Device Name 'LD0'", Doubles);
        }

        // The valWTr members are each followed by q, and rows already there are refused
        [Fact]
        public void DataSetRows_AreListedAddedAndCleared()
        {
            GoCB cb = Filled("GCB1 [LD0]");
            // A DOI is split into rows: the MV object gives mag.f, then q.
            Assert.Equal(new[] { "mag.f", "q" }, icd.GoCB.GetDAList(TestData.DOI(icd, "LD0", "MMXU", "Hz")).Select(x => x.daName));
            List<GoDSRow> Rows = icd.GoCB.GetDAList(TestData.DOI(icd, "LD0", "ATCC", "TapCtl"));
            Assert.Equal(new[] { "valWTr.posVal", "valWTr.transInd", "q" }, Rows.Select(x => x.daName));

            Assert.True(icd.GoCB.ClearDS(cb.DataSet));
            Assert.Equal(0, cb.DataSet.ChildNodes.Count);
            List<string> Errors = new List<string>();
            // Three rows give four FCDA. Each valWTr member is followed by its q, and the q row of
            // the list adds nothing more.
            Assert.True(icd.GoCB.AddDAtoDataset(Rows, cb.GSEControl, ref Errors));
            Assert.Equal(new[] { "valWTr.posVal", "q", "valWTr.transInd", "q" },
                cb.DataSet.ChildNodes.Cast<XmlNode>().Select(x => BaseICD.GetAttrib(x, "daName")));
            // Adding the same rows again fails, lists every refused daName in Errors and leaves
            // the four FCDA as they were.
            Assert.False(icd.GoCB.AddDAtoDataset(Rows, cb.GSEControl, ref Errors));
            Assert.Equal(new[] { "valWTr.posVal", "valWTr.transInd", "q" }, Errors);
            Assert.Equal(4, cb.DataSet.ChildNodes.Count);

            // GetDSRow reads an FCDA back into a row. AddDSRow appends it with no duplicate check,
            // so the last child equals the first.
            GoDSRow Row = icd.GoCB.GetDSRow(cb.DataSet.FirstChild);
            Assert.Equal("LD0|ATCC|1|TapCtl|ST", string.Join("|", Row.ldInst, Row.lnClass, Row.lnInst, Row.doName, Row.fc));
            icd.GoCB.AddDSRow(cb.DataSet, Row);
            Assert.Equal(cb.DataSet.FirstChild.OuterXml, cb.DataSet.LastChild.OuterXml);
        }

        [Fact]
        public void RefreshActivate_FollowsBlocksAndSubscribers()
        {
            // RefreshActivate recomputes the WinConfig flag from the blocks: true while GCB1 is
            // active, false after it is cleared.
            icd.GoCB.RefreshActivate();
            Assert.True(wcg.ReadActivate());
            wcg.SetGSE("LD0", "GCB1", false);
            icd.GoCB.RefreshActivate();
            Assert.False(wcg.ReadActivate());

            // An active subscriber turns the flag back on even though the only block is inactive.
            // The subscriber is written into the WinConfig, and a new WCGOOSE read from it is
            // joined before the refresh.
            GoSub_params Sub = new GoSub_params();
            Sub.Activate = 1;
            wcg.AddSubscriber(Sub);
            wc.SetGoose(wcg.xGOOSE.DocumentElement);
            WCGOOSE Reopened = new WCGOOSE(wc);
            icd.GoCB.InitWcf(Reopened);
            icd.GoCB.RefreshActivate();
            Assert.True(Reopened.ReadActivate());
        }
    }
}
