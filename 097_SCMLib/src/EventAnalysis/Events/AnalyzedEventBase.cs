/*
 * Generic base that wraps a raw event of type T and derives from it a change type, an object type,
 * an object path and a list of detail records. The constructor hands the event to SetEvent, which
 * stores it and then runs the subclass's AnalyzeEvent. During that analysis the subclass sets the
 * protected properties and calls AddDetails to append details.
 */
using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.EventAnalysis.Events
{
    [Serializable]
    public abstract class AnalyzedEventBase<T>
    {
        /// <summary>
        /// AnalyzeEvent is a virtual call made from the base constructor, so it runs before the
        /// derived constructor body. Any state the derived constructor assigns is not yet set
        /// during analysis.
        /// </summary>
        public AnalyzedEventBase(T ee)
        {
            SetEvent(ee);
        }

        public abstract string ObjectPath { get; }

        protected abstract void AnalyzeEvent();

        protected List<IScDetail> detailsList = new List<IScDetail>();

        public List<IScDetail> DetailsList
        {
            // Recreates the list if a subclass has set it to null, so AddDetails always has a list
            // to add to.
            get { return detailsList ?? (detailsList = new List<IScDetail>()); }
            protected set { detailsList = value; }
        }

        public T SomeEvent
        {
            get { return SomeEvent_; }
            protected set { SomeEvent_ = value; }
        }

        private T SomeEvent_;

        public ChangeType ChangeTypeValue
        {
            get { return changeTypeValue_; }
            protected set { changeTypeValue_ = value; }
        }

        public string ObjectTypeValue
        {
            get { return objectTypeValue_; }
            protected set { objectTypeValue_ = value; }
        }

        private ChangeType changeTypeValue_;
        private string objectTypeValue_;

        /// <summary>
        /// Calling this again replaces the event and reruns AnalyzeEvent. DetailsList is not
        /// cleared here, so details from the earlier event stay unless the analysis resets them.
        /// </summary>
        public void SetEvent(T ee)
        {
            SomeEvent = ee;
            AnalyzeEvent();
        }

        /// <summary>
        /// Creates a detail object for the given kind, names it, and appends it. Any ScDetailsTypes
        /// value outside the six handled throws ArgumentOutOfRangeException.
        /// </summary>
        protected virtual void AddDetails(string propname, ScDetailsTypes propValueType)
        {
            PropertyNameChange pnch;
            switch (propValueType)
            {
                case ScDetailsTypes.AttemptPropertyChange:
                    pnch = new AttemptPropertyChange();
                    break;
                case ScDetailsTypes.DynamicPropertyChange:
                    pnch = new DynamicPropertyChange();
                    break;
                case ScDetailsTypes.PropertyChange:
                    pnch = new PropertyChange();
                    break;
                case ScDetailsTypes.PropertyMultipleChange:
                    pnch = new PropertyMultipleChange();
                    break;
                case ScDetailsTypes.PropertyName:
                    pnch = new PropertyNameChange();
                    break;
                case ScDetailsTypes.PropertyNameValue:
                    pnch = new PropertyNameValue();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            pnch.Name = propname;
            // Any detail that is a PropertyChange starts with empty strings rather than null for
            // both NewValue and OldValue.
            if (pnch is PropertyChange propChange)
            {
                propChange.NewValue = string.Empty;
                propChange.OldValue = string.Empty;
            }
            DetailsList.Add(pnch);
        }

        protected virtual void AddDetails(IScDetail details)
        {
            DetailsList.Add(details);
        }
    }
}
