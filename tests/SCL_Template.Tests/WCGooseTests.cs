using System.Reflection;
using SCL_Template;
using Xunit;

namespace SCL_Template.Tests
{
    public class WCGooseTests
    {
        // Job 32
        [Fact]
        public void Goose_WithoutSection_UsesTheDefault_AndSetGooseWritesIt()
        {
            WinConfig wc = TestData.Wc();
            Assert.Null(wc.GetGOOSE());
            WCGOOSE wcg = new WCGOOSE(wc);
            GoGen_params Defaults = new GoGen_params();
            GoGen_params Read = new GoGen_params();
            Read.us1stInterval = 1;
            Read.ucProfNumbInt = 1;
            wcg.ReadGenSettings(ref Read);
            foreach (FieldInfo Field in typeof(GoGen_params).GetFields())
                Assert.Equal(Field.GetValue(Defaults), Field.GetValue(Read));
            Assert.False(wcg.ReadActivate());

            wcg.SaveActivate(true);
            Assert.True(wcg.IsChange);
            Assert.Equal("", wc.SetGoose(wcg.xGOOSE.DocumentElement));
            Assert.Equal("", wc.Save());
            WinConfig saved = new WinConfig();
            saved.XmlFile = wc.XmlFile;
            Assert.Equal("", saved.Init());
            Assert.True(new WCGOOSE(saved).ReadActivate());
        }
    }
}
