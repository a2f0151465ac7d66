using System.Collections.Generic;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Аbstract class to inherit each Win32_*** class, that we use.
    /// </summary>
    public abstract class Win32_Class
    {
        //----------------------------------
        //---класс Win32_Class---
        //Все классы-наследники должны хранить получаемые данные в наследнике IDictionary 
        //с именновением получаемых данных. Данные в классах сохраняются в "сыром" состоянии, для последующего
        //использования в репозиториях, форматирование данных/сравнение - не здесь. Данных классы должны
        //быть в точности такие же, как выбираются из WMI/AD
        //----------------------------------- 

        public const string Namespace = @"root\cimv2";
        
        /// <summary>
        /// Raw values keyed by property name. Every property shares this one store, so its keys
        /// become the record's fields.
        /// </summary>
        protected Dictionary<string, object> values =
             new Dictionary<string, object>();

        protected Win32_Class() { }
        /// <summary>
        /// Falls back to ToString() when a subclass does not override it.
        /// </summary>
        public virtual string ToEscapedString()
        {
            return ToString();
        }

        /// <summary>
        /// Needed to comfort acquisition of all fields of class
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            // Live key view in insertion order. Adding values while the keys are being enumerated
            // throws.
            get {return this.values.Keys ;}
        }

        public object this[ string n]
        {
            // Throws KeyNotFoundException for an unknown name.
            get { return this.values[ n ] ; }
        }

        /// <summary>
        /// Builds a record keyed by the escaped string. Every stored value is copied, including
        /// nulls such as "Member".
        /// </summary>
        public static explicit operator RecordBuilder(Win32_Class usr) 
        {
            RecordBuilder val = new RecordBuilder(usr.ToEscapedString());
             foreach (string pName in usr.PropertyNames)
                 val.AddProperty(pName, usr[pName]);
             return val;
        } //operator
             
    } //class
}
