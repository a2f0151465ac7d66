namespace SCMLib.EventAnalysis.Streams {
    using System.Collections.Generic;

    /// <summary>
    /// Holds a value either live or as an offset, length and bit start into a Packer buffer. The
    /// hash is taken before packing so it stays usable once the live value is dropped.
    /// </summary>
    internal unsafe class ZipObject4<T> {
        Packer<T> pa;
        int buOffset;
        int buLength;
        int buBitStart;
        bool packed = false;
        int objectHash2;
        T obj;

        public ZipObject4(T value, IEqualityComparer<T> comparer) {
            obj = value;
            
            if (comparer != null) {
                objectHash2 = comparer.GetHashCode(value);
            } else {
                // Throws NullReferenceException for a null value of a reference type when no
                // comparer is given.
                objectHash2 = value.GetHashCode();
            }
        }

        public bool IsPacked {
            get { return packed; }
        }

        public void Pack(Packer<T> packer) {
            pa = packer;
            // Pack returns the offset and sets the length and bit start; all three are needed to
            // unpack.
            buOffset = packer.Pack(obj, out buLength, out buBitStart);
            packed = true;
            // Drops the live reference so that only the packed bytes keep the data.
            obj = default(T);
        }

        public T Get() {
            if (packed) {
                return Unpack();
            }
            return obj;
        }

        public int ObjectHash {
            get {
                return objectHash2;
            }
        }

        private T Unpack() {
            return pa.Unpack(buOffset, buLength, buBitStart);
        }
    }
}
