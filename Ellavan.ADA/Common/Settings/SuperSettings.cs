using System.Diagnostics;

namespace Ellavan.ADA.Common.Settings
{
    /// <summary>What the current scope-item run works on.</summary>
    public class SuperSettings
    {
        public string ScopeItemName { get; private set; }

        public DataCollectionType DataCollectionType { get; private set; }

        public void Initialize(string scopeItemName, DataCollectionType dataCollectionType)
        {
            ScopeItemName = scopeItemName;
            DataCollectionType = dataCollectionType;
            Trace.TraceInformation("Run of [{0}]: {1}", scopeItemName, dataCollectionType);
        }
    }
}
