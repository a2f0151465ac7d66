using System.Windows.Forms;

namespace sessioninterfaces.SRSConfigurationReporting
{
    /// <summary>
    /// Представляет свойства объекта SRS..
    /// </summary>
    public class ConfRepObjectProperty : IConfRepObjectProperty
    {
        private string sObjectPropertyName;
        private string sObjectOriginalPropertyName;

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepObjectProperty c заданными параметрами.
        /// </summary>
        /// <param name="sObjectOriginalPropertyName">Название атрибута объекта в AD</param>
        /// <param name="sObjectPropertyName">Название свойства объекта SRS</param>
        public ConfRepObjectProperty(string sObjectOriginalPropertyName, string sObjectPropertyName) {
            this.sObjectPropertyName     = sObjectPropertyName;
            this.sObjectOriginalPropertyName = sObjectOriginalPropertyName;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepObjectProperty
        /// </summary>
        /// <param name="sObjectPropertyName">Название свойства объекта SRS</param>
        public ConfRepObjectProperty(string sObjectPropertyName) {
            // This constructor leaves the AD attribute name null, while the parameterless one sets
            // it to an empty string, so readers of ObjectOriginalPropertyName may get either.
            this.sObjectPropertyName = sObjectPropertyName;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepObjectProperty
        /// </summary>
        public ConfRepObjectProperty() {
            // Both names start as empty strings rather than null, so a default instance can be
            // read without null checks.
            this.sObjectPropertyName = string.Empty;
            this.sObjectOriginalPropertyName = string.Empty;
        }

        /// <summary>
        /// Получает и задает название атрибута объекта в AD
        /// </summary>
        public string ObjectOriginalPropertyName {
            get {
                return this.sObjectOriginalPropertyName;
            }
            set {
                this.sObjectOriginalPropertyName = value;
            }
        }

        /// <summary>
        /// Получает и задает название свойства объекта SRS
        /// </summary>
        public string ObjectPropertyName {
            get {
                return this.sObjectPropertyName;
            }
            set {
                this.sObjectPropertyName = value;
            }
        }
    }
}
