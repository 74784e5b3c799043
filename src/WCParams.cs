/*
 * Loads a parameter XML file into a private document and answers lookups by section, either by
 * attribute name or by 1-based element position. Load must run first; until a file loads, the
 * getters find no document element and return "", 0, false or an empty list. Load reports every
 * failure as text instead of throwing, and it leaves Type at Standard when the root has no type
 * attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SCL_Template
{
    /// <summary>
    /// Набор параметров, который WinConfig переносит в WinConfig.xml.
    /// The file's root carries type="Standard" or "GOOSElight"; each child of the root is a section,
    /// its attributes are the named values and its child elements the numbered ones, counted from 1.
    /// </summary>
    public class WCParams
    {
        public enum ParamType
        {
            Standard,
            GOOSElight
        }

        public ParamType Type;
        public List<string> LastError;
        protected XmlDocument ParamDoc;

        public WCParams()
        {
            Type = ParamType.Standard;
            LastError = new List<string>();
            ParamDoc = new XmlDocument();
        }

        ///<returns>В случае удачного завершения - пустую строку, иначе текст ошибки</returns>
        public string Load(string FileName)
        {
            string Error = "";
            Type = ParamType.Standard;
            // Clearing first means a failed load leaves no sections from the previous file.
            ParamDoc.RemoveAll();
            try
            {
                ParamDoc.Load(FileName);
                // Enum.Parse is case-sensitive, so an unknown value throws; the message is
                // returned as the error, but the loaded document is kept.
                if (BaseICD.GetAttrib(ParamDoc.DocumentElement, "type") != "")
                    Type = (ParamType)Enum.Parse(typeof(ParamType), BaseICD.GetAttrib(ParamDoc.DocumentElement, "type"));
            }
            catch (Exception Ex) { Error = Ex.Message; }
            return Error;
        }

        private XmlNode GetSection(string Section)
        {
            if (ParamDoc.DocumentElement == null) return null;
            // The element indexer gives the first child element with that name, or null.
            return ParamDoc.DocumentElement[Section];
        }

        private XmlNode GetNumbered(string Section, int Index)
        {
            XmlNode xSection = GetSection(Section);
            if (xSection == null || Index < 1) return null;
            // XPath positions count from 1, so Index 2 becomes "*[2]", the second child element.
            return xSection.SelectSingleNode("*[" + Convert.ToString(Index) + "]");
        }

        public string Get(string Section, string Name)
        {
            return BaseICD.GetAttrib(GetSection(Section), Name);
        }

        public string Get(string Section, int Index)
        {
            XmlNode xElement = GetNumbered(Section, Index);
            // A missing element reads as "", the same as an element with empty text.
            return xElement == null ? "" : xElement.InnerText;
        }

        public bool IsElement(string Section, string Name)
        {
            XmlNode xSection = GetSection(Section);
            // This tests only whether the attribute exists, so an attribute with an empty value
            // counts as present even though Get returns "".
            return xSection != null && xSection.Attributes[Name] != null;
        }

        public bool IsElement(string Section, int Index)
        {
            return GetNumbered(Section, Index) != null;
        }

        public int GetElementCount(string Section)
        {
            XmlNode xSection = GetSection(Section);
            // Only element children are counted, which matches the "*" numbering used by
            // GetNumbered.
            return xSection == null ? 0 : xSection.SelectNodes("*").Count;
        }

        public SortedList GetElement(string Section, int Index)
        {
            // Keys are attribute names kept in sorted order; a missing element gives an empty
            // list, not null.
            SortedList List = new SortedList();
            XmlNode xElement = GetNumbered(Section, Index);
            if (xElement != null)
            {
                foreach (XmlAttribute xAttrib in xElement.Attributes)
                    List[xAttrib.Name] = xAttrib.Value;
            }
            return List;
        }
    }
}
