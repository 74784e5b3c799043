/*
 * Runs WCGOOSE against its own copy of the sample WinConfig from TestData.Wc, so no test sees
 * another's edits. The tests cover the general settings and the activate flag, including their
 * trip through WinConfig.SetGoose, Save and a reload, subscribers with their objects, and the GSE
 * entries under the outgoing section. Parameter structs are compared field by field with
 * reflection over their public fields, so a field added to GoGen_params or GoSub_params is checked
 * without changing the tests.
 */
using System.Reflection;
using System.Xml;
using SCL_Template;
using Xunit;

namespace SCL_Template.Tests
{
    public class WCGooseTests
    {
        [Fact]
        public void Goose_WithoutSection_UsesTheDefault_AndSetGooseWritesIt()
        {
            WinConfig wc = TestData.Wc();
            // The sample file has no GOOSE section, so the WCGOOSE built next has to fall back to
            // its default settings.
            Assert.Null(wc.GetGOOSE());
            WCGOOSE wcg = new WCGOOSE(wc);
            GoGen_params Defaults = new GoGen_params();
            // Two fields are changed first, so comparing with a fresh GoGen_params shows that
            // ReadGenSettings puts the defaults back rather than leaving these values in place.
            GoGen_params Read = new GoGen_params();
            Read.us1stInterval = 1;
            Read.ucProfNumbInt = 1;
            wcg.ReadGenSettings(ref Read);
            foreach (FieldInfo Field in typeof(GoGen_params).GetFields())
                Assert.Equal(Field.GetValue(Defaults), Field.GetValue(Read));
            Assert.False(wcg.ReadActivate());

            // The in-memory xGOOSE has to be copied into the WinConfig document with SetGoose and
            // then written to disk with Save; only then does a fresh WinConfig on the same path
            // read the flag as set.
            wcg.SaveActivate(true);
            Assert.True(wcg.IsChange);
            Assert.Equal("", wc.SetGoose(wcg.xGOOSE.DocumentElement));
            Assert.Equal("", wc.Save());
            WinConfig saved = new WinConfig();
            saved.XmlFile = wc.XmlFile;
            Assert.Equal("", saved.Init());
            Assert.True(new WCGOOSE(saved).ReadActivate());
        }

        [Fact]
        public void GenSettings_AreSavedAndReadBack()
        {
            WCGOOSE wcg = new WCGOOSE(TestData.Wc());
            GoGen_params Saved = new GoGen_params();
            Saved.ucTransmStrategy = (byte)GoGen_params.IEC_GooseType.IEC_GOOSE_Profile;
            Saved.us1stInterval = 20;
            Saved.usProf6ThInterval = 5000;
            wcg.SaveGenSettings(Saved);
            // Saving a strategy with the profile type is expected to set goCbAdjust on the root
            // element to "1".
            Assert.Equal("1", BaseICD.GetAttrib(wcg.xGOOSE.DocumentElement, "goCbAdjust"));
            GoGen_params Read = new GoGen_params();
            wcg.ReadGenSettings(ref Read);
            foreach (FieldInfo Field in typeof(GoGen_params).GetFields())
                Assert.Equal(Field.GetValue(Saved), Field.GetValue(Read));
        }

        [Fact]
        public void Subscribers_AreAddedReadSavedAndRemoved()
        {
            WCGOOSE wcg = new WCGOOSE(TestData.Wc());
            GoSub_params Sub = new GoSub_params();
            Sub.GCB_Name = "IED2/LLN0$GO$GCB1";
            Sub.Comment = "Feeder 2";
            Sub.MacAddres = "01-0C-CD-01-00-07";
            Sub.cmdAfterInit = false;
            // The returned node is the handle for every later call on this subscriber.
            XmlNode xSub = wcg.AddSubscriber(Sub);

            string Name = "", Comment = "";
            // Both outputs are joined with "|" so a single assertion checks the name and the
            // comment together.
            WCGOOSE.GetSubscriberName(xSub, ref Name, ref Comment);
            Assert.Equal("IED2/LLN0$GO$GCB1|Feeder 2", Name + "|" + Comment);
            GoSub_params Read = new GoSub_params();
            wcg.ReadSubscriber(xSub, ref Read);
            foreach (FieldInfo Field in typeof(GoSub_params).GetFields())
                Assert.Equal(Field.GetValue(Sub), Field.GetValue(Read));

            Sub.TimeOut = 2000;
            Sub.MacAddres = "01-0C-CD-01-00-08";
            // Saving over an existing subscriber replaces its values; the count check shows the
            // MAC address is rewritten, not appended as a second P element.
            wcg.SaveSubscriber(xSub, Sub);
            wcg.ReadSubscriber(xSub, ref Read);
            Assert.Equal("2000|01-0C-CD-01-00-08", Read.TimeOut + "|" + Read.MacAddres);
            Assert.Equal(1, xSub.SelectNodes("GSE/Address/P[@type='MAC-Address']").Count);

            wcg.RemoveSubscriber(xSub);
            // The subscriber was the only one, so removing it must leave the incoming section with
            // no children.
            Assert.Null(wcg.GetGooseIncoming().FirstChild);
        }

        [Fact]
        public void Objects_AreNumberedAddedReadSavedAndRemoved()
        {
            WCGOOSE wcg = new WCGOOSE(TestData.Wc());
            XmlNode xSub = wcg.AddSubscriber(new GoSub_params());
            // A subscriber with no objects gets 1 as its next object number.
            Assert.Equal(1, wcg.CalcNextNumber(xSub));

            GoObj_params Obj = new GoObj_params();
            Obj.Activate = 1;
            Obj.ObjNumber = wcg.CalcNextNumber(xSub);
            Obj.fMaxVal = 2.5f;
            Obj.Cmd = "B1=1";
            // FillDaObject fills the DO and DA names used in the name and comment checks below.
            wcg.FillDaObject(ref Obj);
            XmlNode xFcda = wcg.AddObject(xSub, Obj);
            // Adding object 1 moves the next free number to 2.
            Assert.Equal(2, wcg.CalcNextNumber(xSub));
            string Number = "", Comment = "";
            WCGOOSE.GetObjectName(xFcda, ref Number, ref Comment);
            // The object's comment is expected as DoName.DaName, here "1|" followed by those two
            // names.
            Assert.Equal("1|" + Obj.DoName + "." + Obj.DaName, Number + "|" + Comment);
            Assert.Equal(1, WCGOOSE.GetObjectActivate(xFcda));

            GoObj_params Read = new GoObj_params();
            wcg.ReadObject(xFcda, ref Read);
            Assert.Equal(string.Join("|", Obj.DoName, Obj.DaName, "SPS", "BOOLEAN", "2.5", "B1=1"),
                string.Join("|", Read.DoName, Read.DaName, Read.cdc, Read.bType, Read.fMaxVal, Read.Cmd));

            Obj.DaName = "stVal";
            Obj.Activate = 0;
            wcg.SaveObject(xFcda, Obj);
            wcg.ReadObject(xFcda, ref Read);
            // After the DA is changed to stVal and the object is deactivated, the DO element still
            // reports BOOLEAN as its bType.
            Assert.Equal("stVal|0|BOOLEAN", Read.DaName + "|" + Read.Activate + "|" + BaseICD.GetAttrib(xFcda.SelectSingleNode("DO"), "bType"));
            // A Subscriber element created but never attached to the document is refused, and
            // AddObject returns null.
            Assert.Null(wcg.AddObject(wcg.xGOOSE.CreateElement("Subscriber"), Obj));

            wcg.RemoveObject(xFcda);
            // Removing the only object brings the next number back to 1.
            Assert.Equal(1, wcg.CalcNextNumber(xSub));
        }

        [Fact]
        public void GseEntries_AreSetFoundAndRemoved()
        {
            WCGOOSE wcg = new WCGOOSE(TestData.Wc());
            Assert.Null(wcg.GetGSE("LD0", "GCB1"));
            // An absent entry is created under the outgoing section, with activate written as "0".
            XmlNode Gse = wcg.SetGSE("LD0", "GCB1", false);
            Assert.Same(Gse, wcg.GetGSE("LD0", "GCB1"));
            Assert.Same(wcg.GetGooseOutgoing(), Gse.ParentNode);
            Assert.Equal("0", BaseICD.GetAttrib(Gse, "activate"));
            // Calling SetGSE again for the same device and block returns the same node and only
            // updates its activate flag.
            Assert.Same(Gse, wcg.SetGSE("LD0", "GCB1", true));
            Assert.True(wcg.GetAttrib_Bool(Gse, "activate"));
            wcg.RemoveGSE("LD0", "GCB1");
            Assert.Null(wcg.GetGSE("LD0", "GCB1"));
        }
    }
}
