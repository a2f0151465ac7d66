/*
 * Wraps a persistent key-value collection and, when certain operations fail with a
 * SerializationException or XmlException, deletes the backing file, gets a fresh collection from
 * the factory and swaps it in as m_Target. The operation then carries on against the replacement:
 * some calls retry and save, and others return a fixed fallback result. Any other exception is
 * rethrown unchanged. m_Target is the one piece of mutable state, so every later call, including
 * pass-throughs, goes to whichever instance was created last.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using Common.Logging;

namespace Ellavan.Spa.Common.Data.PersistentCollections
{
    /// <summary>
    /// Декоратор коллекции ключ—значение, способный удалить файл, приведший к исключению, и пересоздать
    /// коллекцию. Новая коллекция создается фабрикой инстансов.
    /// </summary>
    public class PersistentKeyedCollectionRecreateDecorator<TKey, TValue> : IPersistentKeyedCollection<TKey, TValue>
    {
        #region Поля и свойства

        /// <summary>
        /// Целевая коллекция, в любой операции которой могут возникать исключения
        /// </summary>
        private IPersistentKeyedCollection<TKey, TValue> m_Target;

        /// <summary>
        /// Фабрика, создающая коллекцию, подходящую для <see cref="m_Target"/>
        /// </summary>
        private readonly ICreationPolicy<IPersistentKeyedCollection<TKey, TValue>> m_StorageFactory;

        /// <summary>
        /// Имя файла в хранилище, с которым связана декорируемая коллекция
        /// </summary>
        private readonly string m_FileName;

        /// <summary>
        /// Логгер класса
        /// </summary>
        private readonly ILog _log = LogManager.GetCurrentClassLogger();

        #endregion // поля и свойства

        #region Конструкторы

        /// <summary>
        /// Создает экземпляр класса <see cref="PersistentKeyedCollectionRecreateDecorator{TKey,TValue}"/>
        /// </summary>
        /// <param name="target">Целевая коллекция</param>
        /// <param name="storageFactory">Фабрика, умеющая создать коллекцию ключ-значение</param>
        /// <param name="fileName">Файл в хранилище, с которым связана декорируемая коллекция</param>
        public PersistentKeyedCollectionRecreateDecorator(IPersistentKeyedCollection<TKey, TValue> target,
                                                          ICreationPolicy<IPersistentKeyedCollection<TKey, TValue>> storageFactory,
                                                          string fileName)
        {
            // m_Target is not readonly because RecreateTargetCollection may replace it during any
            // wrapped operation.
            m_Target = target;
            m_StorageFactory = storageFactory;
            m_FileName = fileName;
        }

        #endregion // конструкторы

        #region Реализация IPersistentKeyedCollection<TKey, TValue>

        /// <summary>
        /// Count, IsReadOnly, Keys and both enumerators forward directly with no recovery, so a
        /// serialization error raised here reaches the caller.
        /// </summary>
        public int Count
        {
            get
            {
                return m_Target.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return m_Target.IsReadOnly;
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return m_Target.Keys;
            }
        }

        public IEnumerator<SerializableKeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return m_Target.GetEnumerator();
        }

        /// <summary>
        /// On a recoverable error the item is added again to the new collection and saved at once,
        /// so the recreated file holds the item. A failure in that retry or save is not caught and
        /// propagates.
        /// </summary>
        public void Add(SerializableKeyValuePair<TKey, TValue> item)
        {
            try
            {
                m_Target.Add(item);
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                m_Target.Add(item);
                m_Target.Save();
            }
        }

        public void Clear()
        {
            try
            {
                m_Target.Clear();
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                // Clear is not re-invoked on the replacement; the recreation itself stands in for
                // clearing.
                m_Target = RecreateTargetCollection(ex);
            }
        }

        /// <summary>
        /// Contains and CopyTo do not intercept exceptions, unlike Remove and ContainsKey.
        /// </summary>
        public bool Contains(SerializableKeyValuePair<TKey, TValue> item)
        {
            return m_Target.Contains(item);
        }

        public void CopyTo(SerializableKeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            m_Target.CopyTo(array, arrayIndex);
        }

        public bool Remove(SerializableKeyValuePair<TKey, TValue> item)
        {
            try
            {
                return m_Target.Remove(item);
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // After recreation this reports true whether or not the item was ever present,
                // because the old contents are gone with the deleted file.
                return true;
            }
        }

        public void Lock()
        {
            // Lock and Unlock go to the current m_Target, so if a recreation happens between them,
            // Unlock reaches the new instance rather than the one that was locked.
            m_Target.Lock();
        }

        public void Unlock()
        {
            m_Target.Unlock();
        }

        public void Dispose()
        {
            // Only the current target is disposed.
            m_Target.Dispose();
        }

        public void Load()
        {
            try
            {
                m_Target.Load();
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                // The replacement from the factory is not loaded here; the caller continues with
                // whatever state Create returned.
                m_Target = RecreateTargetCollection(ex);
            }
        }

        public void Save()
        {
            try
            {
                m_Target.Save();
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // Save is retried exactly once on the new target, and an exception from the retry
                // propagates.
                m_Target.Save();
            }
        }

        public bool IsExists()
        {
            try
            {
                return m_Target.IsExists();
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // Reports true after recreation, treating the freshly created collection as
                // existing.
                return true;
            }
        }

        #endregion // реализация интерфейса IPersistentKeyedCollection<TKey, TValue>,

        #region Реализация IPersistentDictionary<TKey, TValue>

        public bool ContainsKey(TKey key)
        {
            try
            {
                return m_Target.ContainsKey(key);
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // A key cannot be present in a collection whose file was just deleted, so false is
                // returned.
                return false;
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            try
            {
                return m_Target.TryGetValue(key, out value);
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // The out parameter must be assigned on every path, so it gets default(TValue),
                // for example 0 for int or null for a reference type.
                value = default(TValue);
                return false;
            }
        }

        public void Add(TKey key, TValue value)
        {
            try
            {
                m_Target.Add(key, value);
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // Same retry-then-save pattern as the item overload of Add, with the same uncaught
                // second failure.
                m_Target.Add(key, value);
                m_Target.Save();
            }
        }

        public bool Remove(TKey key)
        {
            try
            {
                return m_Target.Remove(key);
            }
            catch (Exception ex)
            {
                if (!ShouldRecreate(ex))
                {
                    throw;
                }
                m_Target = RecreateTargetCollection(ex);
                // Like the item overload, this returns true after recreation regardless of whether
                // the key existed.
                return true;
            }
        }

        #endregion // реализация интерфейса IPersistentDictionary<TKey, TValue>

        #region Реализация IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Non-generic enumeration is routed through the generic GetEnumerator and so also has
            // no recovery.
            return GetEnumerator();
        }

        #endregion // реализация интерфейса IEnumerable

        #region Вспомогательные методы

        /// <summary>
        /// Проверяет, нужно ли пересоздавать коллекцию для данного исключения
        /// </summary>
        private bool ShouldRecreate(Exception ex)
        {
            // The is checks also match subclasses of these two exception types; anything else, for
            // example an IOException, makes the caller rethrow.
            if (ex is SerializationException || ex is XmlException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Создает новую коллекцию вместо старой
        /// </summary>
        private IPersistentKeyedCollection<TKey, TValue> RecreateTargetCollection(Exception ex)
        {
            // The message starts with a newline so it sits on its own line below the exception
            // logged just before it.
            string message = Environment.NewLine + "Recreate collection from " + m_FileName;
            _log.Warn(ex);
            _log.Warn(message);

            // The file is deleted before Create is called, so the factory runs with the old file
            // already gone.
            FileUtils.DeleteFile(m_FileName, true);
            return m_StorageFactory.Create();
        }

        #endregion // вспомогательные методы
    }
}
