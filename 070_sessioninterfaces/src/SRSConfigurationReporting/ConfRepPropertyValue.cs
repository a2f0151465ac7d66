using System;
using System.Windows.Forms;


using System.Data.SqlClient;
using System.Security.Cryptography;

namespace sessioninterfaces.SRSConfigurationReporting
{
    /// <summary>
    /// Represents a combination of session, stored object type property and changed value
    /// </summary>
    public class ConfRepPropertyValue : IConfRepPropertyValue
    {
        /// <summary>
        /// Fields are typed as interfaces so the setters accept any implementation, even though the
        /// object-based constructors take only the concrete classes.
        /// </summary>
        private IConfRepSession oSession;
        private IConfRepObjectType oObjectType;
        private IConfRepObjectProperty oObjectProperty;
        private string sObjectGUID;
        private string sValue;
        private string sBeforeValue;

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepPropertyValue c заданными 
        /// свойствами: сессия, тип объекта, свойство объекта, идентификатор объекта,
        /// измененное значение и старое значение.
        /// </summary>
        /// <param name="adSession">Сессия</param>
        /// <param name="adObjectType">Тип объекта, хранимый объектом ConfRepObjectType</param>
        /// <param name="adObjectProperty">Свойство объекта</param>
        /// <param name="sObjectGUID">Идентификатор объекта</param>
        /// <param name="sValue">Измененное значение</param>
        /// <param name="sBeforeValue">Старое значение</param>
        public ConfRepPropertyValue(ConfRepSession adSession, ConfRepObjectType adObjectType, ConfRepObjectProperty adObjectProperty, string sObjectGUID, string sValue, string sBeforeValue) {
            // The passed session, type and property objects are stored as references, not copied,
            // so later changes to them show through this instance. Null arguments are accepted
            // unchecked.
            this.oSession        = adSession;
            this.oObjectType     = adObjectType;
            this.oObjectProperty = adObjectProperty;
            this.sObjectGUID     = sObjectGUID;
            this.sValue          = sValue;
            this.sBeforeValue    = sBeforeValue;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepPropertyValue c заданными 
        /// свойствами: сессия, тип объекта, свойство объекта, идентификатор объекта и
        /// измененное значение.
        /// </summary>
        /// <param name="adSession">Сессия</param>
        /// <param name="adObjectType">Тип объекта, хранимый объектом ConfRepObjectType</param>
        /// <param name="adObjectProperty">Свойство объекта</param>
        /// <param name="sObjectGUID">Идентификатор объекта</param>
        /// <param name="sValue">Измененное значение</param>
        public ConfRepPropertyValue(ConfRepSession adSession, ConfRepObjectType adObjectType, ConfRepObjectProperty adObjectProperty, string sObjectGUID, string sValue) {
            this.oSession        = adSession;
            this.oObjectType     = adObjectType;
            this.oObjectProperty = adObjectProperty;
            this.sObjectGUID     = sObjectGUID;
            this.sValue          = sValue;
            // BeforeValue is set to an empty string when no old value is given, so this path never
            // leaves it null.
            this.sBeforeValue    = string.Empty;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepPropertyValue c заданными сессией,
        /// типом объекта, свойством объекта, идентификатором объекта и измененным значением.
        /// </summary>
        /// <param name="dtSession">Сессия</param>
        /// <param name="sObjectType">Тип объекта</param>
        /// <param name="sObjectOriginalPropertyName">Оригинальное название свойства объекта, каким оно хранится в AD</param>
        /// <param name="sObjectProperty">Свойство объекта</param>
        /// <param name="sObjectGUID">Идентификатор объекта</param>
        /// <param name="sValue">Измененное значение</param>
        public ConfRepPropertyValue(DateTime dtSession, String sObjectType, String sObjectOriginalPropertyName, String sObjectProperty, String sObjectGUID, String sValue) {
            // Each call creates its own session, type and property holders. Two values built from
            // the same date therefore do not share one session object.
            ConfRepSession  aoSession        = new ConfRepSession(dtSession);
            ConfRepObjectType    aoObjectType     = new ConfRepObjectType(sObjectType);
            ConfRepObjectProperty     aoObjectProperty = new ConfRepObjectProperty(sObjectOriginalPropertyName, sObjectProperty);

            this.oSession        = aoSession;
            this.oObjectType     = aoObjectType;
            this.oObjectProperty = aoObjectProperty;
            this.sObjectGUID     = sObjectGUID;
            // sBeforeValue is not assigned here, so BeforeValue stays null. The object-based
            // five-argument constructor uses an empty string instead, so "no old value" can appear
            // as either.
            this.sValue          = sValue;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepPropertyValue c заданными сессией,
        /// типом объекта, свойством объекта, идентификатором объекта, измененным значением и старым значением.
        /// </summary>
        /// <param name="dtSession">Сессия</param>
        /// <param name="sObjectType">Тип объекта</param>
        /// <param name="sObjectOriginalPropertyName">Оригинальное название свойства объекта, каким оно хранится в AD</param>
        /// <param name="sObjectProperty">Свойство объекта</param>
        /// <param name="sObjectGUID">Идентификатор объекта</param>
        /// <param name="sValue">Измененное значение</param>
        /// <param name="sBeforeValue">Старое значение</param>
        public ConfRepPropertyValue(DateTime dtSession, String sObjectType, String sObjectOriginalPropertyName, String sObjectProperty, String sObjectGUID, String sValue, String sBeforeValue) {
            ConfRepSession  aoSession        = new ConfRepSession(dtSession);
            ConfRepObjectType    aoObjectType     = new ConfRepObjectType(sObjectType);
            ConfRepObjectProperty     aoObjectProperty = new ConfRepObjectProperty(sObjectOriginalPropertyName, sObjectProperty);

            this.oSession        = aoSession;
            this.oObjectType     = aoObjectType;
            this.oObjectProperty = aoObjectProperty;
            this.sObjectGUID     = sObjectGUID;
            this.sValue          = sValue;
            this.sBeforeValue    = sBeforeValue;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса ConfRepPropertyValue
        /// </summary>
        public ConfRepPropertyValue() {
            // Every member is non-null afterwards, and the nested holders come from their own
            // parameterless constructors.
            this.oSession        = new ConfRepSession();
            this.oObjectType     = new ConfRepObjectType();
            this.oObjectProperty = new ConfRepObjectProperty();
            this.sObjectGUID     = String.Empty;
            this.sValue          = String.Empty;
            this.sBeforeValue    = String.Empty;
        }

        /// <summary>
        /// Получает и задает сессию
        /// </summary>
        public IConfRepSession Session {
            get {
                return this.oSession;
            }
            set {
                this.oSession = value;
            }
        }

        /// <summary>
        /// Получает и задает тип объекта.
        /// </summary>
        public IConfRepObjectType ObjectType {
            get {
                return this.oObjectType;
            }
            set {
                this.oObjectType = value;
            }
        }

        /// <summary>
        /// Получает и задает свойство объекта.
        /// </summary>
        public IConfRepObjectProperty ObjectProperty {
            get {
                return this.oObjectProperty;
            }
            set {
                this.oObjectProperty = value;
            }
        }

        /// <summary>
        /// Получает и задает идентификатор объекта, свойство которого было изменено.
        /// </summary>
        public String ObjectGUID {
            get {
                return this.sObjectGUID;
            }
            set {
                this.sObjectGUID = value;
            }
        }

        /// <summary>
        /// Получает и устанавливает измененное значение.
        /// </summary>
        public string Value {
            get {
                return this.sValue;
            }
            set {
                this.sValue = value;
            }
        }

        /// <summary>
        /// Получает и устанавливает старое значение.
        /// </summary>
        public string BeforeValue {
            get {
                return this.sBeforeValue;
            }
            set {
                this.sBeforeValue = value;
            }
        }
    }
}
