/*
 * xUnit tests of WCCli850 over the cli850 section of a WinConfig, together with the UserICD
 * lookups that feed it. The first fact checks the defaults reported when the section is absent. It
 * also checks that a created section survives a save and a reload. The others build the MMXU and
 * YLTC server descriptions from the LD0 node of the client ICD. They then overwrite IED name,
 * address and originator or scale through the older SetMMXU_1 and SetYTLC_1 setters, checking
 * which values those keep.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SCL_Template;
using Xunit;

namespace SCL_Template.Tests
{
    public class Cli850Tests
    {
        [Fact]
        public void Cli850_WithoutSection_UsesTheDefault_AndCreateCli850WritesIt()
        {
            WinConfig wc = TestData.Wc();
            // A null section here means the getters below must report the built-in defaults.
            Assert.Null(wc.GetCli850());
            WCCli850 cli = new WCCli850(wc);
            string Ied = "", Ip = "", Domain = "", U = "", UScale = "", I = "", IScale = "", F = "", FScale = "", Phi = "", PhiScale = "", Q = "", QScale = "";
            cli.GetMMXU(ref Ied, ref Ip, ref Domain, ref U, ref UScale, ref I, ref IScale, ref F, ref FScale, ref Phi, ref PhiScale, ref Q, ref QScale);
            // Ied and the other scale values are left out of the join; only the listed defaults
            // are checked.
            Assert.Equal("0.0.0.0|LD0|MMXU1.PhV|1.0|MMXU1.A|MMXU1.Hz|MMXU1.PF|MMXU1.TotVAr",
                string.Join("|", Ip, Domain, U, UScale, I, F, Phi, Q));
            string Tap = "", OrIdent = "";
            cli.GetYTLC(ref Ied, ref Ip, ref Domain, ref Tap, ref OrIdent);
            Assert.Equal("ATCC1.TapChg", Tap);

            // Only the first flag is set. CreateCli850 returns "", and the new section is expected
            // to sit right after the element whose type is NTP.
            cli.SetGeneral(true, false, false, false, false, false, false);
            Assert.Equal("", wc.CreateCli850(cli.xCli850));
            Assert.Equal("NTP", WinConfig.GetAttrib(wc.GetCli850().PreviousSibling, "type"));
            Assert.Equal("", wc.Save());

            // A second WinConfig over the same file proves that the flags reached the disk. The
            // ref flags start opposite to the expected values, so each one must be overwritten.
            WinConfig saved = new WinConfig();
            saved.XmlFile = wc.XmlFile;
            Assert.Equal("", saved.Init());
            bool Using = false, Yltc = true, Interpret = true, InvPhi = true, InvCos = true, Freq = true, UsedPhi = true;
            new WCCli850(saved).GetGeneral(ref Using, ref Yltc, ref Interpret, ref InvPhi, ref InvCos, ref Freq, ref UsedPhi);
            Assert.Equal(new[] { true, false, false, false, false, false, false }, new[] { Using, Yltc, Interpret, InvPhi, InvCos, Freq, UsedPhi });
        }

        // The MMXU server built from the client ICD's MMXU node, then the old-style settings
        [Fact]
        public void Mmxu_BuiltFromTheClientIcd()
        {
            UserICD icd = TestData.Icd();
            // Instance "1" exists in LD0 and instance "3" does not, so the second lookup gives
            // null.
            XmlNode Mmxu = icd.FindLNodeMMXU(icd.FindDevice("LD0"), "1");
            Assert.Null(icd.FindLNodeMMXU(icd.FindDevice("LD0"), "3"));
            // An unknown lnType gives null. A type without the wanted objects gives an empty list,
            // as with FillServerYLTC on MMXU_T.
            Assert.Null(icd.FillServerMMXU("NONE_T"));
            // Single also proves that exactly one DO of the MMXU type has the type MV_T.
            XmlNode Hz = icd.FillServerMMXU(BaseICD.GetAttrib(Mmxu, "lnType")).Cast<XmlNode>().Single(x => BaseICD.GetAttrib(x, "type") == "MV_T");
            Assert.Empty(icd.FillServerYLTC("MMXU_T"));

            WCCli850 cli = new WCCli850(TestData.Wc());
            WCCli850.DO_MMXU Freq = new WCCli850.DO_MMXU();
            Freq.Name = "Hz";
            Freq.DoName = BaseICD.GetAttrib(Hz, "name");
            Freq.ScaleFactor = "0.01";
            Freq.DoTypeNode = icd.GetDoTypeNode("MV_T");
            // Only frequency is passed. The expected result leaves U empty and builds the domain
            // as IED name plus ldInst, "IED1LD0".
            cli.SetMMXU_2(icd, icd.FindDevice("LD0"), Mmxu, new List<WCCli850.DO_MMXU> { Freq });

            string Ied = "", Ip = "", Domain = "", U = "", UScale = "", I = "", IScale = "", F = "", FScale = "", Phi = "", PhiScale = "", Q = "", QScale = "";
            cli.GetMMXU(ref Ied, ref Ip, ref Domain, ref U, ref UScale, ref I, ref IScale, ref F, ref FScale, ref Phi, ref PhiScale, ref Q, ref QScale);
            Assert.Equal("IED1|127.0.0.1|IED1LD0|MMXU1.Hz|0.01|", string.Join("|", Ied, Ip, Domain, F, FScale, U));
            XmlNode FreqDO = cli.GetServerMMXU().SelectSingleNode("IED/AccessPoint/Server/LDevice/LN/DO[@id='Hz']");
            Assert.Equal("MV|f", BaseICD.GetAttrib(FreqDO, "cdc") + "|" + BaseICD.GetAttrib(FreqDO.SelectSingleNode("DA[@name='mag']/BDA"), "name"));

            // The older setter replaces IED, address and the frequency scale, and it returns the
            // rebuilt domain "IED7LD0" through ref. The Hz path set before is kept.
            cli.SetMMXU_1("IED7", "127.0.0.2", "1", "1", "0.1", "1", "1", ref Domain);
            cli.GetMMXU(ref Ied, ref Ip, ref Domain, ref U, ref UScale, ref I, ref IScale, ref F, ref FScale, ref Phi, ref PhiScale, ref Q, ref QScale);
            Assert.Equal("IED7|127.0.0.2|IED7LD0|MMXU1.Hz|0.1", string.Join("|", Ied, Ip, Domain, F, FScale));
        }

        [Fact]
        public void Yltc_BuiltFromTheClientIcd_KeepsTheOriginator()
        {
            UserICD icd = TestData.Icd();
            XmlNode atcc = TestData.LN(icd, "LD0", "ATCC");
            // The ATCC type yields exactly one controllable DO, TapCtl.
            List<XmlNode> TapDOs = icd.FillServerYLTC("ATCC_T");
            Assert.Equal("TapCtl", BaseICD.GetAttrib(TapDOs.Single(), "name"));
            WCCli850 cli = new WCCli850(TestData.Wc());
            cli.SetYTLC_2(icd, icd.FindDevice("LD0"), atcc, "TapCtl", icd.GetDoTypeNode("BSC_T"));

            string Ied = "", Ip = "", Domain = "", Tap = "", OrIdent = "";
            cli.GetYTLC(ref Ied, ref Ip, ref Domain, ref Tap, ref OrIdent);
            Assert.Equal("IED1|127.0.0.1|IED1LD0|ATCC1.TapCtl|", string.Join("|", Ied, Ip, Domain, Tap, OrIdent));
            // The YLTC server carries two P elements under its Address.
            Assert.Equal(2, cli.GetServerYLTC().SelectNodes("Communication/SubNetwork/ConnectedAP/Address/P").Count);
            XmlNode TapDO = cli.GetServerYLTC().SelectSingleNode("IED/AccessPoint/Server/LDevice/LN/DO");
            Assert.Equal("direct-with-normal-security|BSC", BaseICD.GetAttrib(TapDO, "ctlModel") + "|" + BaseICD.GetAttrib(TapDO, "cdc"));
            // The DO children are expected in the order valWTr, then q.
            Assert.Equal(new[] { "valWTr", "q" }, TapDO.ChildNodes.Cast<XmlNode>().Select(x => BaseICD.GetAttrib(x, "name")));

            // The originator is stored and shown by GetYTLC, while the tap path from SetYTLC_2 is
            // kept.
            cli.SetYTLC_1("IED7", "127.0.0.2", "Operator", ref Domain);
            Assert.Equal("IED7LD0", Domain);
            cli.GetYTLC(ref Ied, ref Ip, ref Domain, ref Tap, ref OrIdent);
            Assert.Equal("IED7|127.0.0.2|IED7LD0|ATCC1.TapCtl|Operator", string.Join("|", Ied, Ip, Domain, Tap, OrIdent));
        }
    }
}
