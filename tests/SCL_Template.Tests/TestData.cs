using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SCL_Template;

namespace SCL_Template.Tests
{
    /// <summary>
    /// Copies of the sample files in Data/, each in a new folder, loaded as the program loads them.
    /// </summary>
    static class TestData
    {
        public static string Copy(string FileName)
        {
            string Dir = Path.Combine(Path.GetTempPath(), "scl_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string Target = Path.Combine(Dir, FileName);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", FileName), Target);
            return Target;
        }

        public static UserICD Icd()
        {
            return Loaded(new UserICD());
        }

        public static Template IcdTemplate()
        {
            return Loaded(new Template());
        }

        /// <summary>
        /// IED1.icd with a copy of its IED put first, named IED2 and with LD1 renamed LD9.
        /// </summary>
        public static UserICD TwoIeds()
        {
            string File1 = Copy("IED1.icd");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(File1);
            System.Xml.XmlNode ied = doc.DocumentElement["IED"];
            System.Xml.XmlNode ied2 = ied.CloneNode(true);
            ied2.Attributes["name"].Value = "IED2";
            ied2.SelectSingleNode("*/*/*[@inst='LD1']").Attributes["inst"].Value = "LD9";
            doc.DocumentElement.InsertBefore(ied2, ied);
            doc.Save(File1);
            return Loaded(new UserICD(), File1);
        }

        private static T Loaded<T>(T icd, string FileName = null) where T : BaseICD
        {
            icd.IcdFile = FileName ?? Copy("IED1.icd");
            string Error = icd.Init();
            if (Error != "") throw new Exception(Error);
            return icd;
        }

        public static WinConfig Wc()
        {
            WinConfig wc = new WinConfig();
            wc.XmlFile = Copy("WinConfig.xml");
            string Error = wc.Init();
            if (Error != "") throw new Exception(Error);
            return wc;
        }

        public static System.Xml.XmlNode LN(BaseICD icd, string LdInst, string LnClass)
        {
            return icd.FindLNode(icd.FindDevice(LdInst), LnClass == "LLN0" ? "" : "1", LnClass);
        }

        public static System.Xml.XmlNode DOI(BaseICD icd, string LdInst, string LnClass, string Name)
        {
            return LN(icd, LdInst, LnClass).SelectSingleNode("scl:DOI[@name='" + Name + "']", icd.IcdNsMgr);
        }

        public static System.Xml.XmlNode Type(BaseICD icd, string Path)
        {
            return icd.DataTypeNode.SelectSingleNode("/" + Path, icd.IcdNsMgr);
        }
    }

    /// <summary>
    /// Answers the next Yes/No MessageBox of this thread by clicking the named button, and keeps
    /// its caption. The dialog needs a display (xvfb-run on a machine without one).
    /// </summary>
    sealed class DialogAnswer : IDisposable
    {
        private readonly Timer Clock = new Timer { Interval = 100 };
        public string Caption;

        public DialogAnswer(string Button)
        {
            Clock.Tick += (s, e) =>
            {
                Form Dialog = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (Dialog == null) return;
                Clock.Stop();
                Caption = Dialog.Text;
                Dialog.Controls.OfType<Button>().First(b => b.Text == Button).PerformClick();
            };
            Clock.Start();
        }

        public void Dispose()
        {
            Clock.Dispose();
        }
    }
}
