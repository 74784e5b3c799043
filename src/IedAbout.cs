using System.Xml;

namespace SCL_Template
{
    /// <summary>
    /// Plain snapshot of the header attributes of one IED element; fields are never null after
    /// construction, only empty.
    /// </summary>
    public class IedAbout
    {
        /// <summary>
        /// Имя ИЭУ
        /// Например: 7SJ801_AB
        /// </summary>
        public string Name;
        /// <summary>
        /// Описание ИЭУ
        /// </summary>
        public string Desc;
        /// <summary>
        /// Версия ИЭУ
        /// </summary>
        public string Version;
        /// <summary>
        /// Завод-производитель
        /// </summary>
        public string Manufacter;
        /// <summary>
        /// Тип (Модель) ИЭУ
        /// Например: 7SJ801_PR2.12
        /// </summary>
        public string Type;
        /// <summary>
        /// true - если документ модифицирован и требует сохранения
        /// </summary>
        public bool IsChange;

        #region Конструкторы

        /// <summary>
        /// Инициализация класса по тегу IED
        /// </summary>
        /// <param name="IedNode">Указатель на тег IED</param>
        public IedAbout(XmlNode IedNode)
        {
            // Clear runs first so that a null node or any missing attribute leaves an empty string
            // instead of null.
            Clear();
            if (IedNode == null) return;

            // An indexer on a missing attribute returns null, and reading Value then throws; each
            // try below swallows that so one absent attribute does not stop the rest.
            XmlAttributeCollection col = IedNode.Attributes;
            try
            {
                Name = col["name"].Value;
            }
            catch { }
            try
            {
                Desc = col["desc"].Value;
            }
            catch { }
            try
            {
                Version = col["configVersion"].Value;
            }
            catch { }
            try
            {
                Type = col["type"].Value;
            }
            catch { }
            try
            {
                Manufacter = col["manufacturer"].Value;
            }
            catch { }
        }
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public IedAbout()
        {
            // Same empty state as the node constructor given null.
            Clear();
        }

        #endregion

        /// <summary>
        /// Очистка полей
        /// </summary>
        public void Clear()
        {
            Name = "";
            Desc = "";
            Version = "";
            Manufacter = "";
            Type = "";
            IsChange = false;
        }

        /// <summary>
        /// Получает строковое представление объекта (для вывода в списках).
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // With empty fields this still prints the brackets and slash, for example " [\]".
            return string.Format("{0} [{1}\\{2}]", Name, Type, Manufacter);
        }
    }
}
