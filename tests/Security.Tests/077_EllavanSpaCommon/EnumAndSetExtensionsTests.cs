using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Xunit;

namespace Security.Tests.SpaCommon
{
    public class EnumAndSetExtensionsTests
    {
        public enum Source { None = 0, Read = 1, Write = 2, Delete = 4 }

        public enum Dest { Nothing = 0, Reading = 1, Writing = 2 }

        public sealed class Item : ICloneable<Item>
        {
            public string Name;
            public int Version;

            public Item Clone() => new Item { Name = Name, Version = Version };

            public override bool Equals(object obj) => obj is Item other && other.Name == Name;

            public override int GetHashCode() => Name.GetHashCode();
        }

        [Fact]
        public void SafeCastMapsByUnderlyingValue()
        {
            Assert.Equal(Dest.Writing, Source.Write.SafeCast<Dest>());
            Assert.Throws<InvalidCastException>(() => Source.Delete.SafeCast<Dest>());
            Assert.False(Source.Delete.CanCast<Dest>());
        }

        [Fact]
        public void GetMappedValuesMapsAWholeSetOrSkipsTheUnmapped()
        {
            var source = new HashSet<Source> { Source.Read, Source.Delete };

            Assert.Equal(new HashSet<Dest> { Dest.Reading }, EnumExtensions.GetMappedValues<Source, Dest>(source, true));
            Assert.Throws<InvalidCastException>(() => EnumExtensions.GetMappedValues<Source, Dest>(source, false));
            Assert.Throws<InvalidCastException>(() => EnumExtensions.GetMappedValues<Source, Dest>());
            Assert.Equal(3, EnumExtensions.GetMappedValues<Dest, Source>().Count);
        }

        [Fact]
        public void CloneWithItemsCopiesEachItemAndKeepsTheComparer()
        {
            var original = new Item { Name = "a", Version = 1 };
            var source = new HashSet<Item> { original };

            var clone = source.CloneWithItems();

            var copy = Assert.Single(clone);
            Assert.NotSame(original, copy);
            Assert.Equal(1, copy.Version);
            Assert.Same(source.Comparer, clone.Comparer);
        }

        [Fact]
        public void AddRangeAndMergeSetAddNewItemsAndMergeEqualOnes()
        {
            var dest = new HashSet<Item> { new Item { Name = "a", Version = 1 } };
            dest.AddRange(new[] { new Item { Name = "b", Version = 1 } });

            var source = new HashSet<Item> { new Item { Name = "a", Version = 5 }, new Item { Name = "c", Version = 1 } };
            SetExtensions.MergeSet(source, dest, CreateStrategy.CreateClone, (src, existing, comparer) => existing.Version = src.Version);

            Assert.Equal(3, dest.Count);
            Assert.Equal(5, Assert.Single(dest, i => i.Name == "a").Version);
            Assert.Contains(dest, i => i.Name == "c");
        }
    }
}
