/*
 * Pairs a storage key with the accessor for the data set stored under it. Both values are set once
 * in the constructor and are read-only from outside.
 */
namespace Ellavan.Spa.Common.Data
{
    public class DataStorageItem<TKey, T, TPosition>
    {
        private TKey _key;
        private INavigableDataSetAccessor<T, TPosition> _dataSetAccessor;

        public DataStorageItem(TKey key, INavigableDataSetAccessor<T, TPosition> accessor)
        {
            Key = key;
            DataSetAccessor = accessor;
        }

        public TKey Key
        {
            get => _key;
            private set => _key = value;
        }

        public INavigableDataSetAccessor<T, TPosition> DataSetAccessor
        {
            get => _dataSetAccessor;
            private set => _dataSetAccessor = value;
        }
    }
}
