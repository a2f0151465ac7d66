/*
 * Wraps a metastore configuration node and reads integer options from its "MetaStoreOptions"
 * child, which is looked up once when the object is built. GetMetaStoreSettings fetches the node
 * by a fixed path from the config server instance and wraps it. Only ActivityRecordCount has a
 * fallback value when the options child is missing. GetNode hands out a clone, and Dispose
 * releases both held nodes.
 */
using Ellavan.AuditCore;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class MetaStoreSettings : IACNodeCompatible
    {
        private IACNode _metaStoreNode;
        private IACNode _metaStoreOptionsNode;

        public MetaStoreSettings(IACNode node)
        {
            _metaStoreNode = node;
            Initialize();
        }

        private void Initialize()
        {
            // The lookup may yield null, and ActivityRecordCount tests for that case.
            _metaStoreOptionsNode = _metaStoreNode.CheckChildByName("MetaStoreOptions");
        }

        public int ActivityRecordCount
        {
            get
            {
                // With no options child the count falls back to 10 instead of reading an
                // attribute.
                if (null == _metaStoreOptionsNode)
                    return 10;

                return _metaStoreOptionsNode.GetAttributeInt32("ActivityRecordCount");
            }
        }

        public int AuditArchiveCopyRetryCount
        {
            get
            {
                return _metaStoreOptionsNode.GetAttributeInt32("AuditArchiveCopyRetryCount");
            }
        }
        

        public int AuditArchiveCopyRetryDelayMilliseconds
        {
            get
            {
                return _metaStoreOptionsNode.GetAttributeInt32("AuditArchiveCopyRetryDelayMilliseconds");
            }
        }

        public int AuditArchiveCopyRetryDelayMultiplier
        {
            get
            {
                return _metaStoreOptionsNode.GetAttributeInt32("AuditArchiveCopyRetryDelayMultiplier");
            }
        }

        public static MetaStoreSettings GetMetaStoreSettings()
        {
            IACNode result = ConfigServerFactory.GetInstance().RetrieveByPath(@"/SQLAnalyzer/SQLAnalyzer/MetaStore");
            return new MetaStoreSettings(result);
        }

        public IACNode GetNode()
        {
            // The clone is made with true, so callers get a copy and not the node this instance
            // later disposes.
            return _metaStoreNode.CloneNode(true);
        }

        public void Dispose()
        {
            // The options child is released before the parent node it was taken from.
            if (null != _metaStoreOptionsNode)
            {
                _metaStoreOptionsNode.Dispose();
            }
            if (null != _metaStoreNode)
            {
                _metaStoreNode.Dispose();
            }
        }
    }
}
