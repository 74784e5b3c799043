/*
 * Checks WinConfig loading, saving and the text layout it writes, its file entries, section
 * replacement, history items, board and ICD settings, the device list, and the copying of a
 * WCParams parameter file into the document. Every test uses its own copy of the sample from
 * TestData.Wc, and the expected values come from the sample files. The Node and Attr helpers run
 * plain XPath on WcXmlDoc with no namespace manager, so paths use unprefixed names.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using SCL_Template;
using Xunit;

namespace SCL_Template.Tests
{
    public class WinConfigTests
    {
        private static XmlNode Node(WinConfig wc, string Path)
        {
            return wc.WcXmlDoc.SelectSingleNode(Path);
        }

        /// <summary>
        /// Attr passes on whatever Node found, including null when the path matches nothing.
        /// </summary>
        private static string Attr(WinConfig wc, string Path, string Name)
        {
            return WinConfig.GetAttrib(Node(wc, Path), Name);
        }

        [Fact]
        public void InitAndSave_ReportErrorsAndWriteTheExpectedLayout()
        {
            WinConfig wc = new WinConfig();
            // With no file name set, Init and Save each return their own error text instead of
            // throwing.
            Assert.Equal("WinConfig file is not defined", wc.Init());
            Assert.Equal("XML file name is not defined", wc.Save());
            // The path points to a file that does not exist, and the Init error is expected to
            // contain its name.
            wc.XmlFile = Path.Combine(Path.GetTempPath(), "none_winconfig.xml");
            Assert.Contains("none_winconfig.xml", wc.Init());

            wc = TestData.Wc();
            Assert.Equal("", wc.Save());
            string Text = File.ReadAllText(wc.XmlFile);
            // Save writes a UTF-8 declaration; any leading byte-order mark is trimmed off before
            // the prefix check.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", Text.TrimStart('\uFEFF'));
            // The layout check pins tab indentation, "\n" line endings, and a file name kept in
            // CDATA on its own line.
            Assert.Contains("\t<board type=\"B1\"/>\n", Text);
            Assert.Contains("<file name=\"icd\">\n<![CDATA[IED1.icd]]>\n\t\t</file>", Text);
            // Load reads the saved text back, so the layout above has to stay parseable.
            Assert.Equal("", wc.Load());
            Assert.Equal("IED1.icd", wc.GetFile("icd"));

            // a declaration without an encoding
            File.WriteAllText(wc.XmlFile, Text.Replace(" encoding=\"UTF-8\"", ""));
            // A declaration with no encoding attribute must not stop Init or a later Save.
            Assert.Equal("", wc.Init());
            Assert.Equal("", wc.Save());
        }

        [Fact]
        public void Files_AreReadReplacedAndAdded()
        {
            WinConfig wc = TestData.Wc();
            Assert.Equal("IED1.icd", wc.GetFile("icd"));
            // A file entry that is not there reads as an empty string.
            Assert.Equal("", wc.GetFile("params"));
            wc.SetFile("icd", "IED2.icd");
            wc.SetFile("params", "<p/>");
            Assert.Equal("IED2.icd|<p/>", wc.GetFile("icd") + "|" + wc.GetFile("params"));
            // The icd entry is replaced in place and params is added, so two file elements exist.
            Assert.Equal(2, wc.WcXmlDoc.SelectNodes("winconfig/includes/file").Count);
        }

        // Writing a section twice leaves one, in its place; a file without the IEC61850 protocol is refused
        [Fact]
        public void GooseAndCli850Sections_AreReplacedNotDuplicated()
        {
            WinConfig wc = TestData.Wc();
            WCGOOSE wcg = new WCGOOSE(wc);
            // Writing the same GOOSE section twice must leave a single GOOSE element.
            Assert.Equal("", wc.SetGoose(wcg.xGOOSE.DocumentElement));
            Assert.Equal("", wc.SetGoose(wcg.xGOOSE.DocumentElement));
            Assert.Equal(1, wc.WcXmlDoc.SelectNodes("winconfig/protocol/GOOSE").Count);
            // The GOOSE section lives inside the IEC61850 protocol element.
            Assert.Same(wc.GetGOOSE().ParentNode, Node(wc, "winconfig/protocol[@type='IEC61850']"));

            WCCli850 cli = new WCCli850(wc);
            Assert.Equal("", wc.CreateCli850(cli.xCli850));
            // A second CreateCli850, even from a new WCCli850, replaces the existing cli850
            // protocol instead of adding another one.
            Assert.Equal("", wc.CreateCli850(new WCCli850(wc).xCli850));
            Assert.Equal(1, wc.WcXmlDoc.SelectNodes("winconfig/protocol[@type='cli850']").Count);
            // The cli850 protocol is expected directly after the NTP protocol.
            Assert.Equal("NTP", WinConfig.GetAttrib(wc.GetCli850().PreviousSibling, "type"));

            // Without the IEC61850 protocol, SetGoose has nowhere to put the section and returns a
            // structure error.
            Node(wc, "winconfig").RemoveChild(Node(wc, "winconfig/protocol[@type='IEC61850']"));
            Assert.StartsWith("XML-file has error in structure", wc.SetGoose(wcg.xGOOSE.DocumentElement));
        }

        // One item a day and text, with the next revision
        [Fact]
        public void RefreshHistory_AddsOneItemForEachNewText()
        {
            WinConfig wc = TestData.Wc();
            // The sample already holds one item, so repeating "Edit" on the same day adds only one
            // more, which makes two.
            wc.RefreshHistory("Edit");
            wc.RefreshHistory("Edit");
            XmlNodeList Items = wc.WcXmlDoc.SelectNodes("winconfig/Header/History/Hitem");
            Assert.Equal(2, Items.Count);
            Assert.Equal("02|" + DateTime.Today.ToString("yyyy-MM-dd") + "|SCL-Config|Edit", string.Join("|",
                WinConfig.GetAttrib(Items[1], "revision"), WinConfig.GetAttrib(Items[1], "when"), WinConfig.GetAttrib(Items[1], "who"), WinConfig.GetAttrib(Items[1], "what")));
            wc.RefreshHistory("Other");
            // The header revision follows the newest item, here "03".
            Assert.Equal("03", Attr(wc, "winconfig/Header", "revision"));
            Assert.Equal(3, wc.WcXmlDoc.SelectNodes("winconfig/Header/History/Hitem").Count);

            // a comment after the last item
            Node(wc, "winconfig/Header/History").AppendChild(wc.WcXmlDoc.CreateComment("end"));
            // "Other" is still detected as the last text even though a comment node now follows
            // the last item, so no item is added.
            wc.RefreshHistory("Other");
            Assert.Equal(3, wc.WcXmlDoc.SelectNodes("winconfig/Header/History/Hitem").Count);
            wc.RefreshHistory("Comment");
            // New text adds item 4, with revision "04".
            Assert.Equal("04", Attr(wc, "winconfig/Header/History/Hitem[4]", "revision"));
        }

        [Fact]
        public void BoardIcdAndSoftware_AreSetAndRead()
        {
            WinConfig wc = TestData.Wc();
            // The board type is trimmed and upper-cased, so " b2 " becomes "B2".
            Assert.True(wc.SetBoard(" b2 "));
            Assert.Equal("B2", Attr(wc, "winconfig/board", "type"));
            // A null description is written as an empty ied_desc.
            Assert.True(wc.SetIcd("IED1.icd", "IED1", null));
            XmlNode Params = Node(wc, "winconfig/protocol[@type='IEC61850']/params");
            Assert.Equal("IED1.icd|IED1|", string.Join("|", WinConfig.GetAttrib(Params, "icd_file_name"), WinConfig.GetAttrib(Params, "ied_name"), WinConfig.GetAttrib(Params, "ied_desc")));
            Assert.Equal("GW-1", wc.GetSoftCode());
            // With the params element removed, SetIcd has nothing to write into and returns false.
            Params.ParentNode.RemoveChild(Params);
            Assert.False(wc.SetIcd("IED1.icd", "IED1", ""));
        }

        // Disabled devices are not active; ids follow the order of the devices
        [Fact]
        public void Devices_AreAddedNumberedEnabledAndListed()
        {
            WinConfig wc = TestData.Wc();
            UserICD icd = TestData.Icd();
            // The sample has two devices, and only the one with dev_id "AA:" is active.
            Assert.Equal(2, wc.GetDevice_List().Count);
            Assert.Equal(new[] { "AA:" }, wc.GetActiveDevice_List().Select(x => WinConfig.GetAttrib(x, "dev_id")));

            // AddDevice appends a third device and takes l_device and poll_string from the LD1
            // node in the ICD.
            wc.AddDevice(wc.GetDevices(), icd.FindDevice("LD1"));
            XmlNode Added = wc.GetDevice_List()[2];
            Assert.Equal("LD1|RPS 4", Attr(wc, "winconfig/devices/device[3]/params", "l_device") + "|" + Attr(wc, "winconfig/devices/device[3]/params", "poll_string"));
            // SetDevId points the added device at LD0.
            wc.SetDevId(icd.FindDevice("LD0"), Added);
            Assert.Equal("LD0", Attr(wc, "winconfig/devices/device[3]/params", "l_device"));
            // DevIdRefresh renumbers all devices in document order, replacing the sample's "AA:".
            wc.DevIdRefresh();
            Assert.Equal(new[] { "A:", "B:", "C:" }, wc.GetDevice_List().Cast<XmlNode>().Select(x => WinConfig.GetAttrib(x, "dev_id")));
            // The third device is disabled and the second one enabled; the active list is then
            // expected as "B:" followed by "A:".
            wc.SetDeviceEnable(null, Added, false);
            wc.SetDeviceEnable(null, wc.GetDevice_List()[1], true);
            Assert.Equal(new[] { "B:", "A:" }, wc.GetActiveDevice_List().Select(x => WinConfig.GetAttrib(x, "dev_id")));
        }

        [Fact]
        public void SetParams_WriteTheParameterFileIntoWinConfig()
        {
            WinConfig wc = TestData.Wc();
            // Loading a copy of Params.xml returns no error and gives the Standard type.
            Assert.Equal("", wc.Params.Load(TestData.Copy("Params.xml")));
            Assert.Equal(WCParams.ParamType.Standard, wc.Params.Type);

            Assert.True(wc.SetInfo());
            // SetInfo writes the version and description from the parameter file, and today's date
            // as yyyyMMdd.
            Assert.Equal("3.9|Gateway|" + DateTime.Today.ToString("yyyyMMdd"),
                string.Join("|", Attr(wc, "winconfig/info", "version"), Attr(wc, "winconfig/info", "descr"), Attr(wc, "winconfig/info", "date")));
            wc.SetSoftwareDebug();
            Assert.Equal("5000", Attr(wc, "winconfig/software/debug", "mon_port"));
            Assert.True(wc.SetTcpcom());
            Assert.Equal("0|100", Attr(wc, "winconfig/protocol[@type='comserver']/params", "disabled") + "|" + Attr(wc, "winconfig/protocol[@type='comserver']/params", "tmo_wait_rsp"));
            // Each configured time server becomes its own remote_ip element, in file order.
            Assert.True(wc.SetSntp());
            Assert.Equal(new[] { "ntp1.local", "ntp2.local" },
                wc.WcXmlDoc.SelectNodes("winconfig/protocol[@type='NTP']/remote_ip").Cast<XmlNode>().Select(x => x.InnerText));
            Assert.True(wc.SetTimeSync());
            XmlNode Sync = Node(wc, "winconfig/time_sync/params");
            // Only sync_dev_2 is written, as "B:", and sync_dev_1 is expected to be left out.
            Assert.Equal("8|B:|0", string.Join("|", WinConfig.GetAttrib(Sync, "samples"), WinConfig.GetAttrib(Sync, "sync_dev_2"), WinConfig.GetAttrib(Sync, "dcf77")));
            Assert.Null(Sync.Attributes["sync_dev_1"]);
            Assert.True(wc.SetDevParams());
            Assert.Equal("COM1|30", Attr(wc, "winconfig/devices/params", "port") + "|" + Attr(wc, "winconfig/devices/params", "tmo_sbo"));
            // ip_cycle is not expected among the device parameters.
            Assert.Null(Node(wc, "winconfig/devices/params").Attributes["ip_cycle"]);

            // SetDevices adds two devices after the sample's two, and the third gets dev_id "A:"
            // with device LD0.
            Assert.True(wc.SetDevices());
            XmlNodeList Devices = wc.GetDevice_List();
            Assert.Equal(4, Devices.Count);
            Assert.Equal("A:|LD0|Control", string.Join("|", WinConfig.GetAttrib(Devices[2], "dev_id"),
                Attr(wc, "winconfig/devices/device[3]/params", "l_device"), Attr(wc, "winconfig/devices/device[3]/params", "descr")));
            Assert.Equal("a-Fendevex Device", Attr(wc, "winconfig/devices/device[4]/params", "descr"));

            Assert.True(wc.SetChanelParams());
            XmlNodeList Channels = wc.WcXmlDoc.SelectNodes("winconfig/protocol[@type='comserver']/channels/channel");
            Assert.Equal(1, Channels.Count);
            // One channel is written, with tcp state and port 2404.
            Assert.Equal("tcp|2404", WinConfig.GetAttrib(Channels[0], "state") + "|" + WinConfig.GetAttrib(Channels[0], "tcp_port"));
            // An empty LastError shows that none of the setters above recorded an error.
            Assert.Empty(wc.Params.LastError);
        }

        // A GOOSElight set leaves the channels alone; a set that failed to load writes empty values
        [Fact]
        public void SetParams_ForGooseLightOrAMissingFile()
        {
            WinConfig wc = TestData.Wc();
            // The light parameter file is written next to this test's WinConfig copy.
            string Light = Path.Combine(Path.GetDirectoryName(wc.XmlFile), "light.xml");
            File.WriteAllText(Light, "<params type=\"GOOSElight\"><channels><channel state=\"tcp\"/></channels></params>");
            Assert.Equal("", wc.Params.Load(Light));
            Assert.Equal(WCParams.ParamType.GOOSElight, wc.Params.Type);
            // SetChanelParams still succeeds for a GOOSElight set, but writes no channel.
            Assert.True(wc.SetChanelParams());
            Assert.Null(Node(wc, "winconfig/protocol[@type='comserver']/channels/channel"));

            // Loading a missing file returns an error containing its name.
            Assert.Contains("none.xml", wc.Params.Load(Path.Combine(Path.GetDirectoryName(wc.XmlFile), "none.xml")));
            // After a failed load the setters still return true: info gets empty version and
            // description, NTP gets no servers, and the device list stays at the sample's two.
            Assert.True(wc.SetInfo());
            Assert.Equal("|", Attr(wc, "winconfig/info", "version") + "|" + Attr(wc, "winconfig/info", "descr"));
            Assert.True(wc.SetSntp());
            Assert.Null(Node(wc, "winconfig/protocol[@type='NTP']/remote_ip"));
            Assert.True(wc.SetDevices());
            Assert.Equal(2, wc.GetDevice_List().Count);
        }
    }
}
