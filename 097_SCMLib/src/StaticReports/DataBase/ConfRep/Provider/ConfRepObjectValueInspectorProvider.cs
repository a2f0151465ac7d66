/*
 * Passes every value from another provider through unchanged while reporting it to an inspector,
 * grouped into snapshots by consecutive item and computer pair. Being an iterator, it calls the
 * inspector's Start only when enumeration begins, and calls Finish and the last FinishSnapshot
 * only if enumeration runs to the end.
 */
namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
    using System;
    using System.Collections.Generic;

    using SCMLib.StaticReports.DataBase.ConfRep.Inspector;

    public class ConfRepObjectValueInspectorProvider : IConfRepObjectValueProvider
    {
        private string _activeItem;

        private string _activeName;

        /// <summary>
        /// Set once Inspect returns true, which skips Inspect for the rest of the current snapshot.
        /// </summary>
        private bool _continueSnapshot;

        private readonly IConfRepObjectValueInspector _inspector;

        private readonly IConfRepObjectValueProvider _origin;

        public ConfRepObjectValueInspectorProvider(
            IConfRepObjectValueProvider origin,
            IConfRepObjectValueInspector inspector)
        {
            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (inspector == null)
            {
                throw new ArgumentNullException(nameof(inspector));
            }

            this._origin = origin;
            this._inspector = inspector;
        }

        public IEnumerable<IConfRepObjectValue2> GetConfRepObjectValueCollection()
        {
            this._inspector.Start();

            foreach (IConfRepObjectValue2 confRepObjectValue in this._origin.GetConfRepObjectValueCollection())
            {
                string confRepItemName = confRepObjectValue.ConfRepObject.Item.Name;
                string confRepComputerName = confRepObjectValue.ConfRepObject.ComputerName;
                // String != compares ordinally and is case-sensitive, and only adjacent values are
                // grouped. For example, pairs (A,x), (A,x), (B,x), (A,x) give three snapshots.
                if (this._activeItem != confRepItemName || this._activeName != confRepComputerName)
                {
                    // Prevents FinishSnapshot from being called before the first snapshot has been
                    // started.
                    if (this._activeName != null || this._activeItem != null)
                    {
                        this._inspector.FinishSnapshot(this._activeItem, this._activeName);
                    }

                    // Records the new pair as active and resets the flag, so the first value of
                    // each snapshot is always inspected.
                    this._inspector.StartSnapshot(this._activeItem = confRepItemName, this._activeName = confRepComputerName);
                    this._continueSnapshot = false;
                }

                if (!this._continueSnapshot)
                {
                    this._continueSnapshot = this._inspector.Inspect(confRepObjectValue);
                }

                yield return confRepObjectValue;
            }

            if (this._activeName != null || this._activeItem != null)
            {
                this._inspector.FinishSnapshot(this._activeItem, this._activeName);
            }

            this._inspector.Finish();
        }
    }
}
