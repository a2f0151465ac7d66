/*
 * Carries one recorded change for upload: the kind of change, the property value it touched, the
 * session it belongs to and the item it concerns. The three constructors fill different subsets of
 * these, and all four can also be reassigned through the setters afterwards.
 */
using System;
using PrivaLio.DataBase;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class ConfRepChanges : IConfRepChanges
    {
        /// <summary>
        /// Builds every part in one step: the seven object and property arguments become a new
        /// ConfRepPropertyValue, the session keeps only its date, and the item keeps only its name.
        /// </summary>
        public ConfRepChanges(DateTime dtSession, string item, ChangeType ctChangeType, string sObjectType, string sObjectOriginalPropertyName, string sObjectProperty, bool isSingleValued, string sObjectGUID, string sValue, string sBeforeValue)
        {
            var propertyValue = new ConfRepPropertyValue(sObjectType, sObjectOriginalPropertyName, sObjectProperty, isSingleValued, sObjectGUID, sValue, sBeforeValue);
            ObjectChangeType = ctChangeType;
            Value = propertyValue;
            Session = new ConfRepSession { SessionDate = dtSession };
            Item = new ConfRepItem(item);
        }

        /// <summary>
        /// Sets only the change type and value, so Session and Item stay null until assigned.
        /// </summary>
        public ConfRepChanges(ChangeType ctObjectChangeType, IConfRepPropertyValue adValue)
        {
            ObjectChangeType = ctObjectChangeType;
            Value = adValue;
        }

        /// <summary>
        /// ObjectChangeType becomes the enum's zero value, and Value is an empty property value
        /// rather than null, while Session and Item stay null.
        /// </summary>
        public ConfRepChanges()
        {
            ObjectChangeType = 0;
            Value = new ConfRepPropertyValue();
        }
        #region IConfRepChanges Members

        private ChangeType objectChangeType;

        public ChangeType ObjectChangeType
        {
            get
            {
                return objectChangeType;
            }
            set
            {
                objectChangeType = value;
            }
        }

        private IConfRepPropertyValue propertyValue;

        public IConfRepPropertyValue Value
        {
            get
            {
                return propertyValue;
            }
            set
            {
                propertyValue = value;
            }
        }

        private IConfRepSession confRepSession;

        public IConfRepSession Session
        {
            get
            {
                return confRepSession;
            }
            set
            {
                confRepSession = value;
            }
        }

        private IConfRepItem confRepItem;

        public IConfRepItem Item
        {
            get
            {
                return confRepItem;
            }
            set
            {
                confRepItem = value;
            }
        }
        #endregion
    }
}
