using System.Collections.Generic;

namespace Ellavan.Vma.Common.Configurations.Host
{
    /// <summary>
    /// The host's map of monitored items. Written from HostConfigurationManager, its one
    /// implementation.
    /// </summary>
    public interface IHostConfigurationManager<TKey, TItemConfiguration>
    {
        TItemConfiguration TryGetItemByFolder(string folderName);

        bool TryAddItem(TKey key, TItemConfiguration item);

        bool TryRemoveItem(TKey key);

        bool TryUpdateItem(TKey key, TItemConfiguration item);

        IEnumerable<TItemConfiguration> GetItems();

        TItemConfiguration TryGetItemByKey(TKey key);

        void Create();
    }
}
