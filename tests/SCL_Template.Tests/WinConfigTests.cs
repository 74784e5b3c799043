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

        private static string Attr(WinConfig wc, string Path, string Name)
        {
            return WinConfig.GetAttrib(Node(wc, Path), Name);
        }

        // Job 27
        [Fact]
        public void SetParams_WriteTheParameterFileIntoWinConfig()
        {
            WinConfig wc = TestData.Wc();
            Assert.Equal("", wc.Params.Load(TestData.Copy("Params.xml")));
            Assert.Equal(WCParams.ParamType.Standard, wc.Params.Type);

            Assert.True(wc.SetInfo());
            Assert.Equal("3.9|Gateway|" + DateTime.Today.ToString("yyyyMMdd"),
                string.Join("|", Attr(wc, "winconfig/info", "version"), Attr(wc, "winconfig/info", "descr"), Attr(wc, "winconfig/info", "date")));
            wc.SetSoftwareDebug();
            Assert.Equal("5000", Attr(wc, "winconfig/software/debug", "mon_port"));
            Assert.True(wc.SetTcpcom());
            Assert.Equal("0|100", Attr(wc, "winconfig/protocol[@type='comserver']/params", "disabled") + "|" + Attr(wc, "winconfig/protocol[@type='comserver']/params", "tmo_wait_rsp"));
            Assert.True(wc.SetSntp());
            Assert.Equal(new[] { "ntp1.local", "ntp2.local" },
                wc.WcXmlDoc.SelectNodes("winconfig/protocol[@type='NTP']/remote_ip").Cast<XmlNode>().Select(x => x.InnerText));
            Assert.True(wc.SetTimeSync());
            XmlNode Sync = Node(wc, "winconfig/time_sync/params");
            Assert.Equal("8|B:|0", string.Join("|", WinConfig.GetAttrib(Sync, "samples"), WinConfig.GetAttrib(Sync, "sync_dev_2"), WinConfig.GetAttrib(Sync, "dcf77")));
            Assert.Null(Sync.Attributes["sync_dev_1"]);
            Assert.True(wc.SetDevParams());
            Assert.Equal("COM1|30", Attr(wc, "winconfig/devices/params", "port") + "|" + Attr(wc, "winconfig/devices/params", "tmo_sbo"));
            Assert.Null(Node(wc, "winconfig/devices/params").Attributes["ip_cycle"]);

            Assert.True(wc.SetDevices());
            XmlNodeList Devices = wc.GetDevice_List();
            Assert.Equal(4, Devices.Count);
            Assert.Equal("A:|LD0|Control", string.Join("|", WinConfig.GetAttrib(Devices[2], "dev_id"),
                Attr(wc, "winconfig/devices/device[3]/params", "l_device"), Attr(wc, "winconfig/devices/device[3]/params", "descr")));
            Assert.Equal("a-Fendevex Device", Attr(wc, "winconfig/devices/device[4]/params", "descr"));

            Assert.True(wc.SetChanelParams());
            XmlNodeList Channels = wc.WcXmlDoc.SelectNodes("winconfig/protocol[@type='comserver']/channels/channel");
            Assert.Equal(1, Channels.Count);
            Assert.Equal("tcp|2404", WinConfig.GetAttrib(Channels[0], "state") + "|" + WinConfig.GetAttrib(Channels[0], "tcp_port"));
            Assert.Empty(wc.Params.LastError);
        }

        // Job 27: a GOOSElight set leaves the channels alone; a set that failed to load writes empty values
        [Fact]
        public void SetParams_ForGooseLightOrAMissingFile()
        {
            WinConfig wc = TestData.Wc();
            string Light = Path.Combine(Path.GetDirectoryName(wc.XmlFile), "light.xml");
            File.WriteAllText(Light, "<params type=\"GOOSElight\"><channels><channel state=\"tcp\"/></channels></params>");
            Assert.Equal("", wc.Params.Load(Light));
            Assert.Equal(WCParams.ParamType.GOOSElight, wc.Params.Type);
            Assert.True(wc.SetChanelParams());
            Assert.Null(Node(wc, "winconfig/protocol[@type='comserver']/channels/channel"));

            Assert.Contains("none.xml", wc.Params.Load(Path.Combine(Path.GetDirectoryName(wc.XmlFile), "none.xml")));
            Assert.True(wc.SetInfo());
            Assert.Equal("|", Attr(wc, "winconfig/info", "version") + "|" + Attr(wc, "winconfig/info", "descr"));
            Assert.True(wc.SetSntp());
            Assert.Null(Node(wc, "winconfig/protocol[@type='NTP']/remote_ip"));
            Assert.True(wc.SetDevices());
            Assert.Equal(2, wc.GetDevice_List().Count);
        }
    }
}
