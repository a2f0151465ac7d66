using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Data
{
    /// <summary>
    /// Представляет загружающую, сохраняющую и удаляющую пары ключ-значение из базы данных коллекцию пар ключ-значение.
    /// </summary>
    /// <typeparam name="TKey">Тип ключа.</typeparam>
    /// <typeparam name="TValue">Тип значения.</typeparam>
    public abstract class PersistentKeyedCollection<TKey, TValue> : PersistentCollection<SerializableKeyValuePair<TKey, TValue>>,
                            IPersistentKeyedCollection<TKey, TValue>
    {
        protected PersistentKeyedCollection(ILockPolicy lockPolicy, IDataSetAccessor<SerializableKeyValuePair<TKey, TValue>> accessor)
            : base(lockPolicy, accessor)
        {
        }

        #region Методы

        protected abstract void AddCore(TKey key, TValue value);

        protected abstract bool ContainsKeyCore(TKey key);

        protected abstract bool RemoveCore(TKey key);

        protected abstract bool TryGetValueCore(TKey key, out TValue value);

        /// <summary>
        /// Абстрактная операция, осуществляющая получение ключей коллекции.
        /// </summary>
        /// <returns>Коллекция ключей.</returns>
        protected abstract ICollection<TKey> GetKeysCore();

        #endregion -------------------------------------------- Методы ----------------------------------------------

        #region РеализацияIPersistentKeyedCollection<TKey,TValue>

        /// <summary>
        /// Получает коллекцию ключей пар, образующих данную коллекцию ключ-значение.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return GetKeysCore(); }
        }

        /// <summary>
        /// Добавляет в коллекцию пару ключ-значение, составленную из указанных ключа и значения.
        /// </summary>
        /// <param name="key">Ключ, по которому пара должна быть доступна.</param>
        /// <param name="value">Значение, помещаемое в пару.</param>
        public void Add(TKey key, TValue value)
        {
            // The pair goes through the item overload so the base class Add path, and whatever it
            // does around AddCore, is shared by both Add forms.
            var item = new SerializableKeyValuePair<TKey, TValue>(key, value);
            Add(item);
        }

        /// <summary>
        /// Проверяет, содержит ли коллекция элемент с указанным ключом.
        /// </summary>
        /// <param name="key">Проверяемый ключ.</param>
        /// <returns>True, если пара, соответствующая указанному ключу, найдена в коллекции.</returns>
        public bool ContainsKey(TKey key)
        {
            // Key lookups go straight to the Core methods, with no extra checks at this level.
            return ContainsKeyCore(key);
        }

        /// <summary>
        /// Удаляет из коллекции пару ключ-значение, соответствующую указанному ключу.
        /// </summary>
        /// <param name="key">Ключ, по которому осущесвляется поиск пары.</param>
        /// <returns>True, если пара найдена и удалена, в противном случае - false.</returns>
        public bool Remove(TKey key)
        {
            return RemoveCore(key);
        }

        /// <summary>
        /// Реализует безопасное получение значения из пары, получаемой по данному ключу.
        /// </summary>
        /// <param name="key">Ключ, по которому осущесвляется поиск пары.</param>
        /// <param name="value">При возврате содержит значение, полученное в результате поиска пары по указанному
        /// ключу. Выдается без инициализации.</param>
        /// <returns>True, если поиск был успешным и значение найдено; в противном случае - False.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return TryGetValueCore(key, out value);
        }

        #endregion

        #region IPersistentCollection Implementation

        /// <summary>
        /// Core add operation.
        /// </summary>
        /// <param name="item">The item to add.</param>
        protected override void AddCore(SerializableKeyValuePair<TKey, TValue> item)
        {
            // The pair type is a reference type, so a null item is rejected before its Key is
            // read.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            AddCore(item.Key, item.Value);
        }


        /// <summary>
        /// Determines whether the ICollection contains a specific item.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>True if item is found in the ICollection; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
        protected override bool ContainsCore(SerializableKeyValuePair<TKey, TValue> item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            TValue storedValue;
            // A pair counts as contained only when the key exists and its stored value equals the
            // given one by the default equality of TValue; a matching key alone is not enough.
            return TryGetValue(item.Key, out storedValue)
                && EqualityComparer<TValue>.Default.Equals(item.Value, storedValue);
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from the ICollection.
        /// </summary>
        /// <param name="item">The item to remove from the ICollection.</param>
        /// <returns>true if item was successfully removed from the ICollection; otherwise, false. This method also returns false if item is not found in the original ICollection.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
        /// <exception cref="NotSupportedException">The ICollection is read-only.</exception>
        protected override bool RemoveCore(SerializableKeyValuePair<TKey, TValue> item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            bool result = false;
            TValue storedValue;
            if (TryGetValue(item.Key, out storedValue))
            {
                // The value is compared first so that a pair with the right key but a different
                // value is not removed.
                result = EqualityComparer<TValue>.Default.Equals(item.Value, storedValue);
            }
            // The short-circuit means RemoveCore runs only when both key and value matched;
            // otherwise false is returned and nothing changes.
            return result && RemoveCore(item.Key);
        }

        #endregion // IPersitentCollection implementation
    }
}
