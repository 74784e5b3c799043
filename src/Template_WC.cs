using System.IO;

namespace SCL_Template_WC
{
    /// <summary>
    /// Встроенные шаблоны: the text of the XML files under Templates/, embedded in the assembly.
    /// </summary>
    public static class Template_WC
    {
        /// <summary>
        /// Секция GOOSE для WinConfig.xml
        /// </summary>
        public static string Get_GOOSE()
        {
            return GetTemplate("GOOSE.xml");
        }

        /// <summary>
        /// Секция клиента IEC 61850 (cli850) для WinConfig.xml
        /// </summary>
        public static string Get_Cli850()
        {
            return GetTemplate("Cli850.xml");
        }

        /// <summary>
        /// SCL с узлом LGOS и его типами данных
        /// </summary>
        public static string Get_LGOS()
        {
            return GetTemplate("LGOS.xml");
        }

        /// <summary>
        /// SCL с обязательными (эталонными) типами данных
        /// </summary>
        public static string Get_ReferenceEd()
        {
            return GetTemplate("ReferenceEd.xml");
        }

        private static string GetTemplate(string FileName)
        {
            using (Stream TplStream = typeof(Template_WC).Assembly.GetManifestResourceStream("SCL_Template.Templates." + FileName))
            using (StreamReader TplReader = new StreamReader(TplStream))
            {
                return TplReader.ReadToEnd();
            }
        }
    }
}
