/*
 * Command-line example that takes four paths: the input ICD and WinConfig.xml, then the two output
 * files. Both inputs are initialised in turn, and the run stops with exit code 1 as soon as an
 * Init returns a non-empty error text. A WCGOOSE built over the WinConfig is joined to the ICD's
 * GOOSE block manager before any block is created. The GOOSE document is written back and the
 * history refreshed before both documents are saved under the output names.
 */
using System;
using System.IO;
using SCL_Template;

namespace SCL_Example
{
    /// <summary>
    /// Loads an ICD file and a WinConfig.xml, joins them, adds a GOOSE control block on the first
    /// LDevice and saves both to new files.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Returns 2 for wrong arguments, 1 when a step before saving reports failure, and 0
        /// otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: SCL_Example.exe ICD WINCONFIG OUT_ICD OUT_WINCONFIG");
                return 2;
            }
            foreach (string Output in new[] { args[2], args[3] })
            {
                // Comparing full paths catches different spellings of the same file, such as
                // "a.icd" and ".\a.icd".
                if (Path.GetFullPath(Output) == Path.GetFullPath(args[0]) || Path.GetFullPath(Output) == Path.GetFullPath(args[1]))
                {
                    Console.WriteLine("The output files must not be the input files");
                    return 2;
                }
            }

            UserICD icd = new UserICD();
            icd.IcdFile = args[0];
            // Init returns "" on success and an error text otherwise.
            string R = icd.Init();
            Console.WriteLine("ICD Init: " + Result(R));
            if (R != "") return 1;
            WinConfig wc = new WinConfig();
            wc.XmlFile = args[1];
            R = wc.Init();
            Console.WriteLine("WinConfig Init: " + Result(R));
            if (R != "") return 1;

            WCGOOSE goose = new WCGOOSE(wc);
            // Joining the wrapper first lets CreateGoCB also add the block's entry to the
            // WinConfig GOOSE section.
            icd.GoCB.InitWcf(goose);
            Console.WriteLine("GOOSE control blocks of " + icd.IED.ToString() + ":");
            foreach (string Name in icd.GoCB.GetGseList())
                Console.WriteLine("  " + Name);

            GoCB cb = new GoCB();
            // Init(null) starts a block with no GSE node behind it, so every name below must be
            // set by hand.
            cb.Init(null);
            cb.ldInst = BaseICD.DeviceInst(icd.GetLDevice_List()[0]);
            // With one existing block this gives "GCB2"; a clash with an existing name is caught
            // by CheckNewNames below.
            cb.cbName = "GCB" + Convert.ToString(icd.GoCB.GseList.Count + 1);
            cb.DSName = "DS_" + cb.cbName;
            cb.GooseID = icd.IED.Name + "_" + cb.cbName;
            string Doubles = "";
            // The last argument is null because there is no existing block to leave out of the
            // check; taken names are appended to Doubles.
            if (!icd.GoCB.CheckNewNames(ref Doubles, cb.ldInst, cb.cbName, cb.DSName, null))
            {
                Console.WriteLine("CheckNewNames:\n" + Doubles);
                return 1;
            }
            // CreateGoCB takes the block by ref and fills in fields such as MacAddress.
            bool Created = icd.GoCB.CreateGoCB(ref cb);
            Console.WriteLine("CreateGoCB " + icd.GoCB.GetGseViewName(cb.cbName, cb.ldInst) + ": " + Created + ", MAC " + cb.MacAddress);
            if (!Created) return 1;

            // The edited GOOSE document must be written back before RefreshHistory and Save, or
            // the new entry would not reach the output.
            Console.WriteLine("SetGoose: " + Result(wc.SetGoose(goose.xGOOSE.DocumentElement)));
            wc.RefreshHistory("GOOSE control block " + cb.cbName + " added");
            Console.WriteLine("RefreshHistory: revision " + WinConfig.GetAttrib(wc.WcXmlDoc.SelectSingleNode("winconfig/Header"), "revision"));

            // The file path is switched only now, so Save writes to the output path and the input
            // stays as read.
            icd.IcdFile = args[2];
            Console.WriteLine("ICD Save " + args[2] + ": " + Result(icd.Save()));
            wc.XmlFile = args[3];
            Console.WriteLine("WinConfig Save " + args[3] + ": " + Result(wc.Save()));
            return 0;
        }

        static string Result(string Error)
        {
            return Error == "" ? "ok" : Error;
        }
    }
}
