namespace SCMLib.EventAnalysis.Streams {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Dictionary whose keys and values can be stored through a Packer instead of as live objects;
    /// a null BinaryProvider leaves that side unpacked. Only adding, lookup, enumeration and Clear
    /// are supported, and the other members throw.
    /// </summary>
    public unsafe class ZipHashtable4<T,K> : IDictionary<T,K>, IDisposable {

        Packer<T> packerKey;
        Packer<K> packerValue;
        IEqualityComparer<T> comparer1;

        Dictionary<ZipObject4<T>, ZipObject4<K>> dic;

        public ZipHashtable4(BinaryProvider<T> keyBp, BinaryProvider<K> valueBp, IEqualityComparer<T> comp) {
            if (keyBp != null) {
                packerKey = new Packer<T>(keyBp, 20, 30);
            }
            if (valueBp != null) {
                packerValue = new Packer<K>(valueBp, 20, 30);
            }
            comparer1 = comp;
            // Hashing uses the hash captured when each ZipObject4 was built, so a lookup key built
            // from the plain value finds an entry whose stored copy is packed.
            dic = new Dictionary<ZipObject4<T>, ZipObject4<K>>(new MyEqualityComparer2(comp));
            // Also resets both packers, so a new table always starts from empty packer state.
            Clear();
        }

        public void Add(T key, K value) {
            ZipObject4<T> keyZO = new ZipObject4<T>(key, comparer1);
            ZipObject4<K> valueZO = new ZipObject4<K>(value, null);

            if (packerKey != null) {
                // The Pass result replaces the unpacked wrapper built above, so the key hash comes
                // from comparer1 either way.
                keyZO = packerKey.Pass(key, comparer1);
            } else {
                keyZO = new ZipObject4<T>(key, comparer1);
            }

            if (packerValue != null) {
                valueZO = packerValue.Pass(value, null);
            } else {
                valueZO = new ZipObject4<K>(value, null);
            }

            // Throws on a duplicate key like Dictionary.Add; by then Pass may already have run for
            // both sides.
            dic.Add(keyZO, valueZO);
        }

        public bool ContainsKey(T key) {
            // A throwaway wrapper is enough for the lookup, since equality compares unpacked
            // values and the hash comes from the same comparer.
            return dic.ContainsKey(new ZipObject4<T>(key, comparer1));
        }

        public ICollection<T> Keys {
            // A live view over the inner keys; each key is unpacked again on every enumeration.
            get { return new UnzipCollection<T>(dic.Keys); }
        }

        public bool Remove(T key) {
            throw new Exception(Assignment.A);
        }

        public bool TryGetValue(T key, out K value) {
            ZipObject4<K> zio;
            if (dic.TryGetValue(new ZipObject4<T>(key, comparer1), out zio)) {
                // Unpacks on each read, so the caller gets a fresh value rather than the stored
                // one.
                value = zio.Get();
                return true;
            }
            value = default(K);
            return false;
        }

        public ICollection<K> Values {
            get { return new UnzipCollection<K>(dic.Values); }
        }

        public K this[T key] {
            get {
                // Throws KeyNotFoundException when the key is absent, as the inner dictionary
                // does.
                return dic[new ZipObject4<T>(key, comparer1)].Get();
            }
            set {
                throw new Exception(Assignment.A);
            }
        }

        public void Add(KeyValuePair<T, K> item) {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// The packers are cleared together with the dictionary so stored offsets never point into
        /// buffers that no longer belong to live entries.
        /// </summary>
        public void Clear() {
            dic.Clear();
            if (packerKey != null) {
                packerKey.Clear();
            }
            if (packerValue != null) {
                packerValue.Clear();
            }
        }

        public bool Contains(KeyValuePair<T, K> item) {
            throw new Exception(Assignment.A);
        }

        public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex) {
            throw new Exception(Assignment.A);
        }

        public int Count {
            get { return dic.Count; }
        }

        public bool IsReadOnly {
            get { throw new Exception(Assignment.A); }
        }

        public bool Remove(KeyValuePair<T, K> item) {
            throw new Exception(Assignment.A);
        }

        public IEnumerator<KeyValuePair<T, K>> GetEnumerator() {
            return new UnzipEnumerator(dic.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Zero when keys are held unpacked.
        /// </summary>
        public int PackedKeySize {
            get {
                if (packerKey != null) {
                    return packerKey.PackedSize;
                }
                return 0;
            }
        }

        public int PackedValueSize {
            get {
                if (packerValue != null) {
                    return packerValue.PackedSize;
                }
                return 0;
            }
        }

        #region IDisposable Members
        bool disposed = false;
        /// <summary>
        /// Only the packers hold disposable state; the dictionary is left for the collector.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    if (packerKey != null) {
                        packerKey.Dispose();
                    }
                    if (packerValue != null) {
                        packerValue.Dispose();
                    }
                }
                disposed = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Equality unpacks both sides, and with no comparer falls back to object.Equals. The hash
        /// has to agree with that, so every wrapper must be built with the same comparer it was
        /// stored with.
        /// </summary>
        sealed class MyEqualityComparer2 : IEqualityComparer<ZipObject4<T>> {
            IEqualityComparer<T> comparer;

            public MyEqualityComparer2(IEqualityComparer<T> comp) {
                comparer = comp;
            }

            public bool Equals(ZipObject4<T> x, ZipObject4<T> y) {
                if (comparer != null) {
                    return comparer.Equals(x.Get(), y.Get());
                }
                return object.Equals(x.Get(), y.Get());
            }

            public int GetHashCode(ZipObject4<T> obj) {
                return obj.ObjectHash;
            }
        }

        sealed class UnzipEnumerator : IEnumerator<KeyValuePair<T, K>> {
            IEnumerator<KeyValuePair<ZipObject4<T>, ZipObject4<K>>> inner;

            internal UnzipEnumerator(IEnumerator<KeyValuePair<ZipObject4<T>, ZipObject4<K>>> en) {
                inner = en;
            }

            public KeyValuePair<T, K> Current {
                get {
                    KeyValuePair<ZipObject4<T>, ZipObject4<K>> pair = inner.Current;
                    // Both key and value are unpacked for every Current read.
                    return new KeyValuePair<T, K>(pair.Key.Get(), pair.Value.Get());
                }
            }

            public void Dispose() {
                inner.Dispose();
            }

            object IEnumerator.Current {
                get { return Current; }
            }

            public bool MoveNext() {
                return inner.MoveNext();
            }

            public void Reset() {
                inner.Reset();
            }
        }

        sealed class UnzipCollection<T2> : ICollection<T2> {
            ICollection<ZipObject4<T2>> items;

            public UnzipCollection(ICollection<ZipObject4<T2>> zipped) {
                items = zipped;
            }

            public void Add(T2 item) {
                throw new NotSupportedException();
            }

            public void Clear() {
                throw new NotSupportedException();
            }

            public bool Contains(T2 item) {
                // Built with no comparer, so its hash is value.GetHashCode and the default
                // ICollection.Contains compare applies.
                return items.Contains(new ZipObject4<T2>(item, null));
            }

            public void CopyTo(T2[] array, int arrayIndex) {
                throw new NotSupportedException();
            }

            public int Count {
                get { return items.Count; }
            }

            public bool IsReadOnly {
                get { throw new NotSupportedException(); }
            }

            public bool Remove(T2 item) {
                throw new NotSupportedException();
            }

            public IEnumerator<T2> GetEnumerator() {
                IEnumerator<ZipObject4<T2>> en = items.GetEnumerator();
                while (en.MoveNext()) {
                    yield return en.Current.Get();
                }
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }
    }
}
