using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>
    /// Коллекция пар ключ-значение, умеющая сохранять и загружать свои данные из постоянного хранилища
    /// </summary>
    public class PersistentDictionary<TKey, TValue> : PersistentKeyedCollection<TKey, TValue>
    {
        #region Поля и свойства

        /// <summary>
        /// Collection of items in memory.
        /// </summary>
        private readonly IDictionary<TKey, TValue> m_Items;

        private readonly bool m_IsCreateByTemp;

        #endregion Поля и свойства

        #region Конструкторы

        /// <summary>
        /// Создает экземпляр типа <see cref="PersistentDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="lockPolicy">Политика блокировки, используемая для обеспечения безопасного доступа к коллекции
        /// из нескольких потоков.</param>
        /// <param name="accessor">Аксессор доступа к данным, обеспечивающий загрузку объектов коллекции, их сохранение
        /// и удаление.</param>
        /// <param name="isCreateByTemp">True, если при сохранении не нужно предварительно удалять данные через аксессор.</param>
        /// <param name="comparer">Используемый для сравнения ключей объект или null, если будет использован объект по умолчанию,
        /// полученный вызовом <see cref="EqualityComparer{TKey}.Default"/> .</param>
        public PersistentDictionary(ILockPolicy lockPolicy, IDataSetAccessor<SerializableKeyValuePair<TKey, TValue>> accessor, bool isCreateByTemp, IEqualityComparer<TKey> comparer = null)
            : base(lockPolicy, accessor)
        {
            m_IsCreateByTemp = isCreateByTemp;
            m_Items = comparer == null
                          ? new Dictionary<TKey, TValue>()
                          : new Dictionary<TKey, TValue>(comparer);
        }

        #endregion // конструкторы

        #region Переопределенные методы базовой коллекции

        protected override ICollection<TKey> GetKeysCore()
        {
            return m_Items.Keys;
        }

        protected override void AddCore(TKey key, TValue value)
        {
            // AddOrUpdate replaces the value for an existing key instead of throwing, so adding a
            // duplicate key overwrites it.
            m_Items.AddOrUpdate(key, value);
        }

        protected override bool ContainsKeyCore(TKey key)
        {
            return m_Items.ContainsKey(key);
        }

        protected override bool RemoveCore(TKey key)
        {
            return m_Items.Remove(key);
        }

        protected override bool TryGetValueCore(TKey key, out TValue value)
        {
            return m_Items.TryGetValue(key, out value);
        }

        protected override void LoadCore()
        {
            // The loaded sequence is materialised first so that a read failure surfaces here,
            // before m_Items is replaced.
            var list =  LoadItems().ToList();

            // Assign replaces the whole in-memory content with what was loaded; items not present
            // in storage are dropped.
            m_Items.Assign(list.Select(x => new KeyValuePair<TKey, TValue>(x.Key, x.Value)));
        }

        protected override void SaveCore()
        {
            // When m_IsCreateByTemp is true the accessor is expected to write the data anew, so
            // existing data is not deleted first.
            if (!m_IsCreateByTemp)
            {
                // Without the prior delete, stored items removed from memory would remain in
                // storage after saving.
                DeleteByAccessor();
            }
            SaveItems();
        }

        protected override void ClearCore()
        {
            m_Items.Clear();
        }


        /// <summary>
        /// Copies the elements of the ICollection to an
        /// Array, starting at a particular Array index.
        /// </summary>
        /// <param name="array"> The one-dimensional Array that is the
        /// destination of the elements copied from
        /// ICollection. The Array must have zero-based
        /// indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying
        /// begins.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Either <paramref name="array"/> is null.</para>
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para>Either <paramref name="arrayIndex"/> is less than 0.</para>
        /// </exception>
        protected override void CopyToCore(SerializableKeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // A snapshot array is built so CopyTo reports argument errors the same way
            // Array.CopyTo does, e.g. 3 items into an array of length 4 at index 2 fails.
            var items = m_Items
                .Select(x => new SerializableKeyValuePair<TKey, TValue> {Key = x.Key, Value = x.Value})
                .ToArray();
            items.CopyTo(array, arrayIndex);
        }
        protected override int GetCountCore()
        {
            return m_Items.Count;
        }

        protected override bool IsReadOnlyCore()
        {
            return m_Items.IsReadOnly;
        }

        protected override IEnumerator<SerializableKeyValuePair<TKey, TValue>> GetEnumeratorCore()
        {
            // Each call yields new SerializableKeyValuePair objects, so changing a yielded item
            // does not change the dictionary.
            return
                  m_Items.Select(x => new KeyValuePair<TKey, TValue>(x.Key, x.Value))
                      .Select(x => new SerializableKeyValuePair<TKey, TValue> {Key = x.Key, Value = x.Value})
                      .GetEnumerator();
        }

        #endregion // переопределенные методы базовой коллекции
    }
}
